/*
 * Renders the owner login page for whichever public market the request's host name resolves to.
 * OnInitializedAsync resolves the market, builds the return and submit URLs from the query string,
 * maps an error code to a message, and then clears isLoading. BuildRenderTree reads that state and
 * shows one of three things: a loading card, a not-found card, or the brand header with an
 * optional alert and the form. The form is static HTML that the browser posts to LoginSubmitUrl,
 * so this component never reads the entered email or password.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;

using Dorderex.App.Services;

using Dorderex.UI.Layout.Public;

namespace Dorderex.UI.Pages.Public.Owner;

[Layout(typeof(PublicMarketLayout))]
[Route("/owner-login")]
[PublicOwnerLogin.InteractiveServerRenderModeAttribute]
public class PublicOwnerLogin : ComponentBase
{
    /// <summary>
    /// Used in OnInitializedAsync to read both the host and the query string of the current URL.
    /// </summary>
    [Inject]
    private NavigationManager Nav { get; set; } = default!;

    [Inject]
    private PublicWorkspaceResolver PublicResolver { get; set; } = default!;

    /// <summary>
    /// Set once in OnInitializedAsync and null when the host resolves to no market; BuildRenderTree
    /// treats null the same as a market without a WorkspaceId.
    /// </summary>
    private PublicWorkspaceContext? market;

    /// <summary>
    /// Starts true so the first render, which happens while ResolveAsync is still awaited, shows
    /// only the loading card.
    /// </summary>
    private bool isLoading = true;

    /// <summary>
    /// Stays null unless the error query value is one of the three known codes.
    /// </summary>
    private string? _error;

    /// <summary>
    /// Replaced by a workspace-scoped value, or by an accepted returnUrl query value, once a market
    /// resolves; otherwise it keeps this default.
    /// </summary>
    private string ReturnUrl = "/owner";
    /// <summary>
    /// Becomes the form's action, and OnInitializedAsync overwrites it in both branches with a
    /// version that carries returnUrl and errorReturnUrl.
    /// </summary>
    private string LoginSubmitUrl = "/owner/login-submit";

    /// <summary>
    /// Sequence numbers are hard-coded and kept distinct across this method and its helpers (brand
    /// 10–25, alert 27–30, form 31–38). Blazor's diff uses them to match frames between renders, so
    /// each number must stay tied to the same piece of content.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, nameof(PageTitle.ChildContent), (RenderFragment)(title =>
        {
            title.AddContent(2, "Owner Login | ");
            // The title falls back to "Vendor Market" while loading or when no market resolved.
            title.AddContent(3, market?.PublicName ?? "Vendor Market");
        }));
        builder.CloseComponent();

        if (isLoading)
        {
            builder.AddMarkupContent(4, "<div class=\"pm-card\"><p class=\"pm-muted\">Loading owner login...</p></div>");
            return;
        }

        var current = market;

        // A context without a WorkspaceId is shown as not found, just like a null result.
        if (current is null || !current.WorkspaceId.HasValue)
        {
            builder.AddMarkupContent(5,
                "<div class=\"pm-card\"><h1 class=\"pm-section-title\">Market not found</h1>\n" +
                "<p class=\"pm-muted\">This domain is not connected to a public Dorderex workspace yet.</p></div>");
            return;
        }

        builder.OpenElement(6, "section");
        builder.AddAttribute(7, "class", "pm-section public-vendor-login-page public-owner-login-page public-portal-login-page");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "pm-login-card");

        RenderBrand(builder, current);

        // _error is null for an unknown code, so an unrecognized error value shows no alert.
        if (!string.IsNullOrWhiteSpace(_error))
        {
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "pm-login-alert");
            builder.AddMarkupContent(29, "<strong>Unable to log in.</strong> ");
            builder.AddContent(30, _error);
            builder.CloseElement();
        }

        RenderForm(builder);

        builder.AddMarkupContent(40,
            "<div class=\"pm-login-note\">\n" +
            "Owner access is limited to accounts assigned to manage this market.\n" +
            "</div>");
        builder.AddMarkupContent(41,
            "<div class=\"pm-login-powered\">\n" +
            "Powered by Dorderex\n" +
            "</div>");

        builder.CloseElement();
        builder.CloseElement();
    }

    private static void RenderBrand(RenderTreeBuilder builder, PublicWorkspaceContext current)
    {
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "pm-login-brand");

        // With no logo URL, the brand falls back to a text mark built from the initials of the
        // market name.
        if (!string.IsNullOrWhiteSpace(current.LogoUrl))
        {
            builder.OpenElement(12, "img");
            builder.AddAttribute(13, "src", current.LogoUrl);
            builder.AddAttribute(14, "alt", current.PublicName + " logo");
            builder.AddAttribute(15, "class", "pm-login-logo");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "pm-login-logo-mark");
            builder.AddContent(18, GetInitials(current.PublicName));
            builder.CloseElement();
        }

        builder.OpenElement(19, "div");
        builder.AddMarkupContent(20, "<div class=\"pm-kicker\">Owner Portal</div>\n");
        builder.OpenElement(21, "h1");
        builder.AddAttribute(22, "class", "pm-title");
        builder.AddContent(23, "Owner login for ");
        builder.AddContent(24, current.PublicName);
        builder.CloseElement();
        builder.AddMarkupContent(25,
            "\n<p class=\"pm-sub\">\n" +
            "Sign in to manage checkout, vendors, inventory, locations, reports,\n" +
            "and public market settings.\n" +
            "</p>");
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderForm(RenderTreeBuilder builder)
    {
        // This is a plain HTML post rather than an EditForm. The browser sends the email, password
        // and rememberMe fields directly to LoginSubmitUrl, and none of them is bound to component
        // state.
        builder.OpenElement(31, "form");
        builder.AddAttribute(32, "method", "post");
        builder.AddAttribute(33, "action", LoginSubmitUrl);
        builder.AddAttribute(34, "class", "pm-login-form");

        builder.AddMarkupContent(35,
            "<div><label class=\"pm-login-label\" for=\"owner-email\">Email</label>\n" +
            "<input id=\"owner-email\" name=\"email\" type=\"email\" inputmode=\"email\" class=\"pm-login-input\" " +
            "placeholder=\"owner@company.com\" autocomplete=\"username\" autocapitalize=\"none\" autocorrect=\"off\" " +
            "spellcheck=\"false\" required></div>\n");

        builder.AddMarkupContent(36,
            "<div><label class=\"pm-login-label\" for=\"owner-password\">Password</label>\n" +
            "<input id=\"owner-password\" name=\"password\" type=\"password\" class=\"pm-login-input\" " +
            "placeholder=\"Your password\" autocomplete=\"current-password\" autocapitalize=\"none\" autocorrect=\"off\" " +
            "spellcheck=\"false\" required></div>\n");

        builder.AddMarkupContent(37,
            "<div class=\"pm-login-row\"><label class=\"pm-login-check\"><input name=\"rememberMe\" type=\"checkbox\" value=\"true\">\n" +
            "<span>Remember me</span></label>\n" +
            "<a href=\"/owner-forgot\" class=\"pm-login-link\">\n" +
            "Forgot password?\n" +
            "</a></div>\n");

        builder.AddMarkupContent(38,
            "<button class=\"pm-btn pm-btn-primary pm-login-submit\" type=\"submit\">\n" +
            "Log in\n" +
            "</button>");

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Only the request host decides which market is loaded.
        var domain = Nav.ToAbsoluteUri(Nav.Uri).Host;

        market = await PublicResolver.ResolveAsync(domain);

        var uri = Nav.ToAbsoluteUri(Nav.Uri);
        var query = QueryHelpers.ParseQuery(uri.Query);

        if (market?.WorkspaceId is { } workspaceId)
        {
            ReturnUrl = $"/owner?workspaceId={workspaceId}";

            // A returnUrl query value replaces the workspace-scoped default only if
            // IsSafeOwnerReturnUrl accepts it.
            if (query.TryGetValue("returnUrl", out var returnValue) &&
                IsSafeOwnerReturnUrl(returnValue.ToString()))
            {
                ReturnUrl = returnValue.ToString();
            }

            // AddQueryString URL-encodes each value, so a nested returnUrl such as
            // /owner?workspaceId=… arrives as one parameter instead of splitting at its own ? and
            // & characters.
            LoginSubmitUrl = QueryHelpers.AddQueryString(
                "/owner/login-submit",
                new Dictionary<string, string>
                {
                    ["workspaceId"] = workspaceId.ToString(),
                    ["returnUrl"] = ReturnUrl,
                    ["errorReturnUrl"] = PublicLoginUrl
                });
        }
        else
        {
            // Without a workspace, the submit URL has no workspaceId and returns to plain /owner;
            // BuildRenderTree shows the not-found card in this case, so this form is not rendered.
            LoginSubmitUrl = QueryHelpers.AddQueryString(
                "/owner/login-submit",
                new Dictionary<string, string>
                {
                    ["returnUrl"] = "/owner",
                    ["errorReturnUrl"] = PublicLoginUrl
                });
        }

        // StringValues.ToString joins repeated values with commas, so a query like
        // error=missing&error=invalid yields "missing,invalid", which matches no case and leaves
        // _error null.
        if (query.TryGetValue("error", out var errorValue))
        {
            _error = errorValue.ToString() switch
            {
                "missing" => "Enter your email address and password.",
                "invalid" => "Invalid login attempt.",
                "notowner" => "This account does not have owner access for this market.",
                _ => null
            };
        }

        // Cleared last so the next render sees the market, the URLs and the error together.
        isLoading = false;
    }

    /// <summary>
    /// Accepts only non-blank values that start with /owner (ignoring case), do not start with //,
    /// and contain no backslash; for example "/Owner/reports" passes, while "/owner\x" and "/shop"
    /// fail.
    /// </summary>
    private static bool IsSafeOwnerReturnUrl(string? returnUrl)
    {
        if (string.IsNullOrWhiteSpace(returnUrl))
            return false;

        return returnUrl.StartsWith("/owner", StringComparison.OrdinalIgnoreCase)
               && !returnUrl.StartsWith("//", StringComparison.OrdinalIgnoreCase)
               && !returnUrl.Contains('\\', StringComparison.Ordinal);
    }

    private string PublicLoginUrl
    {
        get
        {
            return "/owner-login";
        }
    }

    /// <summary>
    /// Returns the uppercased first letter of the first and last space-separated words, a single
    /// letter for a one-word name, and "M" for null or blank input; for example "Green Valley
    /// Market" gives "GM" and "harbor" gives "H".
    /// </summary>
    private static string GetInitials(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return "M";

        var parts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);

        if (parts.Length == 1)
            return parts[0][0].ToString().ToUpperInvariant();

        return $"{parts[0][0]}{parts[^1][0]}".ToUpperInvariant();
    }

    /// <summary>
    /// Applied to the page class so the page runs with interactive server rendering.
    /// </summary>
    private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }
}
