// Stands in for Stripe billing (checkout, customer portal, Connect, session lookup, public shop checkout):
// it answers unpaid, takes no payment, writes nothing and grants nothing.

namespace Dorderex.StandIns;

public static class BillingStandIn
{
    public const string UnpaidMessage = "No payment was taken: this Stripe stand-in answers unpaid and grants nothing.";

    public static IEndpointRouteBuilder MapBillingStandIn(this IEndpointRouteBuilder app)
    {
        static IResult Page(string title, string back) => Results.Content(
            $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{title}</title><link rel=\"stylesheet\" href=\"/vendor/bootstrap/css/bootstrap.min.css\"></head>" +
            $"<body class=\"container py-5\"><h1 class=\"h4\">{title}</h1><p>{UnpaidMessage}</p><a href=\"{back}\">Back</a></body></html>",
            "text/html", statusCode: StatusCodes.Status402PaymentRequired);

        app.MapGet("/billing/start-checkout", () => Page("Checkout unpaid", "/checkout"));
        app.MapGet("/billing/start-portal", () => Page("No billing account", "/billing"));
        app.MapGet("/vendor/billing/start-portal", () => Page("No billing account", "/vendor"));
        app.MapGet("/billing/start-connect", () => Page("Stripe Connect not connected", "/billing"));
        app.MapPost("/api/stripe/connect/sync", () => Results.Text("Stripe Connect is not connected. " + UnpaidMessage, statusCode: StatusCodes.Status409Conflict));
        // Any session_id, or none, gets the same unpaid answer with no plan, email or licence key.
        // A real Stripe Checkout Session lookup reports that session's own payment status and
        // customer.
        app.MapGet("/api/stripe/session-info", (string? session_id) => Results.Json(new
        {
            SessionId = session_id ?? "", Plan = "", IsOneTimeLocal = false, CustomerEmail = (string?)null,
            PaymentStatus = "unpaid", Mode = (string?)null, LicenseKey = (string?)null, SetupComplete = false
        }));
        app.MapPost("/api/stripe/public-checkout", () => Results.Text("Online checkout is not available. " + UnpaidMessage, statusCode: StatusCodes.Status402PaymentRequired));
        return app;
    }
}
