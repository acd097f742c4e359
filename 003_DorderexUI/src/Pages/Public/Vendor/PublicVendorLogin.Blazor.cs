/*
 * Renders the public vendor login page for the market that matches the request host, as an
 * interactive server component. OnInitializedAsync resolves the market, builds a return URL, folds
 * it and the page's own URL into the form's submit address, turns a known error code from the
 * query string into a message and then clears isLoading. BuildRenderTree shows a loading card, a
 * not-found card or the login form based on those fields. The email, password and rememberMe
 * inputs are fixed markup posted as a plain HTML post to /vendor/login-submit, so the credentials
 * never reach this component's state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;

using Microsoft.AspNetCore.Http.Extensions;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;

using System;

using System.Collections.Generic;
using Dorderex.App.Services;
using Dorderex.UI.Layout.Public;

using System.Threading.Tasks;
using Microsoft.Extensions.Primitives;

namespace Dorderex.UI.Pages.Public.Vendor;

/// <summary>
/// The nested attribute selects interactive server rendering; the page routes at /vendor-login,
/// where the forgot-password page's back link points.
/// </summary>
[PublicVendorLogin.InteractiveServerRenderModeAttribute]
[Layout(typeof(PublicMarketLayout))]
[Route("/vendor-login")]
public class PublicVendorLogin : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private PublicWorkspaceResolver PublicResolver { get; set; } = default!;

    private PublicWorkspaceContext? market;
    private bool isLoading = true;

    /// <summary>
    /// Stays "/vendor" when no workspace id is resolved; otherwise it names the workspace, for
    /// example "/vendor?workspaceId=42".
    /// </summary>
    private string ReturnUrl = "/vendor";
    /// <summary>
    /// Holds the bare endpoint until OnInitializedAsync adds the redirect query, so the form action
    /// is only complete after loading.
    /// </summary>
    private string LoginSubmitUrl = "/vendor/login-submit";
    /// <summary>
    /// Holds only text mapped from a known code, never the raw query value.
    /// </summary>
    private string? _error;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Emits the normal PageTitle component.
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);

        __builder.AddAttribute(1, "ChildContent",
            (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
            {
                __builder2.AddContent(2, "Vendor Login | ");
                __builder2.AddContent(3, market?.PublicName ?? "Vendor Market");
            }));

        __builder.CloseComponent();

        // Loading state
        if (isLoading)
        {
            __builder.AddMarkupContent(4, "<div class=\"pm-card\"><p class=\"pm-muted\">Loading vendor login...</p></div>");
        }
        else
        {

            // Missing workspace/domain state
            if (market == null || !market.WorkspaceId.HasValue)
            {
                __builder.AddMarkupContent(5,
                    "<div class=\"pm-card\"><h1 class=\"pm-section-title\">Market not found</h1>\r\n" +
                    "        <p class=\"pm-muted\">This domain is not connected to a public Dorderex workspace yet.</p></div>");
            }
            else
            {
                // Normal public vendor login page
                __builder.OpenElement(6, "section");
                // The extra portal class sits beside the vendor login class so either set of
                // styles can target the section.
                __builder.AddAttribute(7, "class", "pm-section public-vendor-login-page public-portal-login-page");

                __builder.OpenElement(8, "div");
                __builder.AddAttribute(9, "class", "pm-login-card");

                __builder.OpenElement(10, "div");
                __builder.AddAttribute(11, "class", "pm-login-brand");

                if (!string.IsNullOrWhiteSpace(market.LogoUrl))
                {
                    __builder.OpenElement(12, "img");
                    __builder.AddAttribute(13, "src", market.LogoUrl);
                    __builder.AddAttribute(14, "alt", market.PublicName + " logo");
                    __builder.AddAttribute(15, "class", "pm-login-logo");
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(16, "div");
                    __builder.AddAttribute(17, "class", "pm-login-logo-mark");
                    __builder.AddContent(18, GetInitials(market.PublicName));
                    __builder.CloseElement();
                }

                __builder.OpenElement(19, "div");
                __builder.AddMarkupContent(20, "<div class=\"pm-kicker\">Vendor Portal</div>\r\n                    ");
                __builder.OpenElement(21, "h1");
                __builder.AddAttribute(22, "class", "pm-title");
                __builder.AddContent(23, "Vendor login for ");
                // The market name is added as encoded text inside the heading, unlike the fixed
                // markup around it.
                __builder.AddContent(24, market.PublicName);
                __builder.CloseElement();
                __builder.AddMarkupContent(25, "\r\n\r\n                    ");
                __builder.AddMarkupContent(26,
                    "<p class=\"pm-sub\">Sign in to manage your products, view receipts, check assigned locations, " +
                    "and access vendor tools for this market.</p>");
                __builder.CloseElement();
                __builder.CloseElement();

                if (!string.IsNullOrWhiteSpace(_error))
                {
                    __builder.OpenElement(27, "div");
                    __builder.AddAttribute(28, "class", "pm-login-alert");
                    __builder.AddMarkupContent(29, "<strong>Unable to log in.</strong> ");
                    __builder.AddContent(30, _error);
                    __builder.CloseElement();
                }

                __builder.OpenElement(31, "form");
                __builder.AddAttribute(32, "method", "post");
                // A native post leaves the circuit; the endpoint receives the query-carried
                // redirect targets together with the form fields.
                __builder.AddAttribute(33, "action", LoginSubmitUrl);
                __builder.AddAttribute(34, "class", "pm-login-form");
                // Inputs are static markup with no binding, so typed values exist only in the
                // browser until submit.
                __builder.AddMarkupContent(35,
                    "<div><label class=\"pm-login-label\" for=\"vendor-email\">Email</label>\n" +
                    "                    <input id=\"vendor-email\" name=\"email\" type=\"email\" inputmode=\"email\" class=\"pm-login-input\" placeholder=\"you@company.com\" autocomplete=\"username\" autocapitalize=\"none\" autocorrect=\"off\" spellcheck=\"false\" required></div>\n\n                ");
                __builder.AddMarkupContent(36,
                    "<div><label class=\"pm-login-label\" for=\"vendor-password\">Password</label>\n" +
                    "                    <input id=\"vendor-password\" name=\"password\" type=\"password\" class=\"pm-login-input\" placeholder=\"Your password\" autocomplete=\"current-password\" autocapitalize=\"none\" autocorrect=\"off\" spellcheck=\"false\" required></div>\r\n\r\n                ");
                __builder.AddMarkupContent(37,
                    "<div class=\"pm-login-row\"><label class=\"pm-login-check\"><input name=\"rememberMe\" type=\"checkbox\" value=\"true\">\r\n" +
                    "                        <span>Remember me</span></label>\r\n\r\n" +
                    "                    <a href=\"/vendor-forgot\" class=\"pm-login-link\">Forgot password?</a></div>\r\n\r\n                ");
                __builder.AddMarkupContent(38,
                    "<button class=\"pm-btn pm-btn-primary pm-login-submit\" type=\"submit\">Log in</button>");
                __builder.CloseElement();

                __builder.AddMarkupContent(39, "\r\n\r\n            ");
                __builder.AddMarkupContent(40,
                    "<div class=\"pm-login-note\">Vendor access must be assigned by the store or market owner.</div>\r\n\r\n            ");
                __builder.AddMarkupContent(41, "<div class=\"pm-login-powered\">Powered by Dorderex</div>");

                __builder.CloseElement();
                __builder.CloseElement();
            }

        }
    }

    /// <summary>
    /// Order matters: ReturnUrl must be final before LoginSubmitUrl captures it, and isLoading is
    /// cleared only after both are set.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        market = await PublicResolver.ResolveAsync(Nav.ToAbsoluteUri(Nav.Uri).Host);

        if (market?.WorkspaceId.HasValue == true)
        {
            ReturnUrl = $"/vendor?workspaceId={market.WorkspaceId.Value}";
        }

        // AddQueryString URL-encodes each value, so "/vendor?workspaceId=42" is sent as one
        // returnUrl parameter, and its "?" and "=" cannot split into extra parameters.
        LoginSubmitUrl = QueryHelpers.AddQueryString(
            "/vendor/login-submit",
            new Dictionary<string, string?>
            {
                ["returnUrl"] = ReturnUrl,
                ["errorReturnUrl"] = PublicLoginUrl
            });

        var uri = Nav.ToAbsoluteUri(Nav.Uri);
        var query = QueryHelpers.ParseQuery(uri.Query);

        if (query.TryGetValue("error", out StringValues err))
        {
            // Only the codes "missing", "invalid" and "notvendor" produce a message; any other
            // value, including an empty one, maps to null and shows no alert.
            _error = err.ToString() switch
            {
                "missing" => "Enter your email address and password.",
                "invalid" => "Invalid login attempt.",
                "notvendor" => "This account does not have vendor portal access.",
                _ => null
            };
        }

        isLoading = false;
    }

    /// <summary>
    /// Gives the address the submit endpoint redirects to on failure, rebuilt from the current
    /// request each time it is read.
    /// </summary>
    private string PublicLoginUrl
    {
        get
        {
            var uri = Nav.ToAbsoluteUri(Nav.Uri);

            // Keep localhost local.
            if (uri.Host.Equals("localhost", StringComparison.OrdinalIgnoreCase) ||
                uri.Host.Equals("127.0.0.1", StringComparison.OrdinalIgnoreCase) ||
                uri.Host.EndsWith(".localhost", StringComparison.OrdinalIgnoreCase))
            {
                return "/vendor-login";
            }

            // Elsewhere the scheme and authority (host plus any non-default port) of the current
            // request are kept, giving an absolute URL back to this page on the same market
            // domain.
            return uri.Scheme + "://" + uri.Authority + "/vendor-login";
        }
    }

    /// <summary>
    /// Same rules as on the forgot-password page: blank names give "M", one word its first letter,
    /// several words the first letters of the first and last word.
    /// </summary>
    private static string GetInitials(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return "M";

        var parts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);

        if (parts.Length == 1)
            return parts[0][0].ToString().ToUpperInvariant();

        return $"{parts[0][0]}{parts[^1][0]}".ToUpperInvariant();
    }

    /// <summary>
    /// Supplies the InteractiveServer render mode for the enclosing page through a custom
    /// attribute.
    /// </summary>
    private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }
}
