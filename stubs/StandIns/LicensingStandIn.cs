// Stands in for the Dorderex licence server (/api/licensing/*): it always refuses, whatever the key or request.
public static class LicensingStandIn
{
    public const string RefusalMessage = "The licence server refused this request: this stand-in accepts no licence key.";

    public static IEndpointRouteBuilder MapLicensingStandIn(this IEndpointRouteBuilder app)
    {
        var refuse = () => Results.Json(new { success = false, message = RefusalMessage }, statusCode: StatusCodes.Status403Forbidden);
        app.MapPost("/api/licensing/activate", refuse);
        app.MapPost("/api/licensing/heartbeat", refuse);
        app.MapPost("/api/licensing/deactivate/{activationId}", refuse);
        app.MapPost("/api/licensing/resend/workspace/{id}", () => Results.Text(RefusalMessage, statusCode: StatusCodes.Status403Forbidden));
        return app;
    }
}
