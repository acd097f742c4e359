/*
 * Renders the public vendor forgot-password page for the market that matches the request host, as
 * an interactive server component. OnInitializedAsync resolves the market, builds the workspace
 * return URL, copies error, msg and email from the query string, gets an antiforgery request token
 * and only then clears isLoading. BuildRenderTree reads those fields to choose between a loading
 * card, a not-found card and the form. The form posts as a plain HTML post to
 * /auth/forgot-password with the token, return URL and email, so this component never sends the
 * reset itself. When AppMode reports a local install, the email field and submit button render
 * disabled.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Authorization;

using Microsoft.AspNetCore.Http.Extensions;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;

using System;

using Dorderex.App.Services;
using Dorderex.Core.AppMode;
using Dorderex.UI.Layout.Public;

using System.Threading.Tasks;
using Microsoft.Extensions.Primitives;

namespace Dorderex.UI.Pages.Public.Vendor;

/// <summary>
/// The nested attribute class selects interactive server rendering, so initialization can run
/// during prerender with a live HttpContext and again on the circuit without one. AllowAnonymous
/// keeps the page reachable before login.
/// </summary>
[PublicVendorForgotPassword.InteractiveServerRenderModeAttribute]
[Layout(typeof(PublicMarketLayout))]
[AllowAnonymous]
[Route("/vendor-forgot")]
public class PublicVendorForgotPassword : ComponentBase
{
    [Inject] private PublicWorkspaceResolver PublicResolver { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IAppMode AppMode { get; set; } = default!;
    [Inject] private IAntiforgery Antiforgery { get; set; } = default!;
    [Inject] private IHttpContextAccessor HttpContextAccessor { get; set; } = default!;
    /// <summary>
    /// Gives back the token persisted from prerendering when no HttpContext is available, or when
    /// its response has already started.
    /// </summary>
    [Inject] private AntiforgeryStateProvider AntiforgeryState { get; set; } = default!;

    /// <summary>
    /// Stays null until OnInitializedAsync resolves it, and stays null for a host with no public
    /// workspace, which selects the not-found card.
    /// </summary>
    private PublicWorkspaceContext? market;
    /// <summary>
    /// Starts true so the first render shows the loading card, not a not-found card drawn before
    /// the market lookup finishes.
    /// </summary>
    private bool isLoading = true;

    /// <summary>
    /// Posted back as the returnUrl field; it keeps "/vendor" unless a workspace id is resolved.
    /// </summary>
    private string ReturnUrl = "/vendor";
    /// <summary>
    /// Both come straight from the query string, and each shows only when it is not blank; _error
    /// uses the red alert and _msg the green one.
    /// </summary>
    private string? _error;
    private string? _msg;

    /// <summary>
    /// Prefills the email input from the query string, and is also carried into LoginUrl so the
    /// address survives a move between the two pages.
    /// </summary>
    private string _email = "";
    private string _antiToken = "";

    /// <summary>
    /// Raw style markup is added as the last frame of every branch, including the loading and
    /// not-found states.
    /// </summary>
    private const string PageStyles = """
<style>
    .public-vendor-login-page {
        width: 100%;
        max-width: 640px !important;
        margin-inline: auto;
    }

    .pm-login-card {
        border-radius: 30px;
        padding: clamp(1.5rem, 4vw, 2.75rem);
        border: 1px solid rgba(148, 163, 184, .22);
        background: radial-gradient(circle at top left, rgba(59, 130, 246, .16), transparent 34%), rgba(255,255,255,.94);
        box-shadow: 0 24px 70px rgba(15, 23, 42, .12);
    }

    .pm-login-brand {
        display: flex;
        gap: 1rem;
        align-items: flex-start;
        margin-bottom: 1.35rem;
    }

    .pm-login-logo,
    .pm-login-logo-mark {
        width: 64px;
        height: 64px;
        border-radius: 18px;
        flex: 0 0 auto;
    }

    .pm-login-logo {
        object-fit: cover;
        background: #fff;
        border: 1px solid rgba(148, 163, 184, .28);
        box-shadow: 0 14px 35px rgba(15, 23, 42, .12);
    }

    .pm-login-logo-mark {
        display: flex;
        align-items: center;
        justify-content: center;
        background: linear-gradient(135deg, #2563eb, #1e3a8a);
        color: #fff;
        font-weight: 950;
        font-size: 1.1rem;
        box-shadow: 0 14px 35px rgba(15, 23, 42, .16);
    }

    .pm-login-alert {
        margin: 1rem 0;
        padding: .9rem 1rem;
        border-radius: 16px;
        border: 1px solid rgba(248, 113, 113, .34);
        background: rgba(254, 226, 226, .72);
        color: #7f1d1d;
        font-weight: 800;
        line-height: 1.45;
    }

    .pm-login-alert-success {
        border-color: rgba(34,197,94,.24);
        background: rgba(34,197,94,.10);
        color: #166534;
    }

    .pm-login-alert-info {
        border-color: rgba(37,99,235,.20);
        background: rgba(37,99,235,.08);
        color: #1e3a8a;
    }

    .pm-login-form {
        display: grid;
        gap: 1rem;
        margin-top: 1.25rem;
    }

    .pm-login-label {
        display: block;
        margin-bottom: .4rem;
        color: #0f172a;
        font-size: .86rem;
        font-weight: 900;
    }

    .pm-login-input {
        width: 100%;
        min-height: 48px;
        border-radius: 15px;
        border: 1px solid rgba(148, 163, 184, .32);
        background: rgba(255, 255, 255, .92);
        color: #0f172a;
        padding: .75rem .9rem;
        font-weight: 750;
        outline: none;
    }

        .pm-login-input:focus {
            border-color: rgba(37, 99, 235, .45);
            box-shadow: 0 0 0 .22rem rgba(37, 99, 235, .11);
        }

    .pm-forgot-submit {
        width: 100%;
        justify-content: center;
        margin-top: .35rem;
    }

    .pm-forgot-links {
        display: flex;
        justify-content: flex-start;
        margin-top: .25rem;
    }

    .pm-login-link {
        color: #2563eb;
        font-weight: 900;
        text-decoration: none;
    }

        .pm-login-link:hover {
            color: #1d4ed8;
            text-decoration: underline;
        }

    .pm-login-note {
        margin-top: 1rem;
        padding: 1rem;
        border-radius: 18px;
        border: 1px solid rgba(148, 163, 184, .22);
        background: rgba(15, 23, 42, .035);
        color: rgba(51, 65, 85, .9);
        font-weight: 750;
        line-height: 1.45;
    }

    .pm-login-powered {
        margin-top: 1rem;
        text-align: center;
        color: rgba(100, 116, 139, .78);
        font-size: .78rem;
        font-weight: 850;
    }

    @media (max-width: 575.98px) {
        .pm-login-brand {
            flex-direction: column;
        }
    }
</style>
""";

    /// <summary>
    /// Sequence numbers are fixed literals, one per source position, so the renderer can match
    /// frames between renders; adding an element means picking numbers that do not clash with the
    /// existing ones.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Emits the normal PageTitle component.
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);

        __builder.AddAttribute(1, "ChildContent",
            (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
            {
                __builder2.AddContent(2, "Forgot Password | ");
                // Falls back to a generic label while market is null, which covers the loading
                // pass.
                __builder2.AddContent(3, market?.PublicName ?? "Vendor Market");
            }));

        __builder.CloseComponent();

        // Branch order matters: the not-found check is reached only after loading ends, so a slow
        // lookup never flashes "Market not found".
        if (isLoading)
        {
            __builder.AddMarkupContent(4, "<div class=\"pm-card\"><p class=\"pm-muted\">Loading password reset...</p></div>");
        }
        else if (market == null || !market.WorkspaceId.HasValue)
        {
            __builder.AddMarkupContent(5,
                "<div class=\"pm-card\"><h1 class=\"pm-section-title\">Market not found</h1>\r\n" +
                "        <p class=\"pm-muted\">This domain is not connected to a public Dorderex workspace yet.</p></div>");
        }
        else
        {
            __builder.OpenElement(6, "section");
            __builder.AddAttribute(7, "class", "pm-section public-vendor-login-page");

            __builder.OpenElement(8, "div");
            __builder.AddAttribute(9, "class", "pm-login-card");

            __builder.OpenElement(10, "div");
            __builder.AddAttribute(11, "class", "pm-login-brand");

            // With a blank LogoUrl, a badge of initials from the public name replaces the image.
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

            __builder.AddMarkupContent(19,
                "<div><div class=\"pm-kicker\"><i class=\"bi bi-key\"></i> Password Reset</div>" +
                "<h1 class=\"pm-title\">Forgot your password?</h1>" +
                "<p class=\"pm-sub\">Enter your email and we’ll send a password reset link for your vendor account.</p></div>");
            __builder.CloseElement();

            if (!string.IsNullOrWhiteSpace(_msg))
            {
                __builder.OpenElement(20, "div");
                __builder.AddAttribute(21, "class", "pm-login-alert pm-login-alert-success");
                __builder.AddContent(22, _msg);
                __builder.CloseElement();
            }

            if (!string.IsNullOrWhiteSpace(_error))
            {
                __builder.OpenElement(23, "div");
                __builder.AddAttribute(24, "class", "pm-login-alert");
                __builder.AddMarkupContent(25, "<strong>Unable to send reset link.</strong> ");
                // AddContent emits the query-string text as encoded text, while the fixed prefix
                // above goes in as markup.
                __builder.AddContent(26, _error);
                __builder.CloseElement();
            }

            // The notice only explains the disabled controls below; the form itself still renders.
            if (AppMode.IsLocal)
            {
                __builder.AddMarkupContent(27,
                    "<div class=\"pm-login-alert pm-login-alert-info\">" +
                    "Local install: password reset by email is not available. Ask the market owner or an admin to reset your password." +
                    "</div>");
            }

            // Native form post: submitting leaves the interactive circuit and sends the browser to
            // the endpoint as a normal request.
            __builder.OpenElement(28, "form");
            __builder.AddAttribute(29, "method", "post");
            __builder.AddAttribute(30, "action", "/auth/forgot-password");
            __builder.AddAttribute(31, "autocomplete", "on");
            __builder.AddAttribute(32, "class", "pm-login-form");

            __builder.OpenElement(33, "input");
            __builder.AddAttribute(34, "type", "hidden");
            // "__RequestVerificationToken" is the default form field name that ASP.NET Core
            // antiforgery validation reads, so the posted token matches the cookie stored by
            // GetAndStoreTokens.
            __builder.AddAttribute(35, "name", "__RequestVerificationToken");
            __builder.AddAttribute(36, "value", _antiToken);
            __builder.CloseElement();
            __builder.AddMarkupContent(37, "\r\n                ");

            __builder.OpenElement(38, "input");
            __builder.AddAttribute(39, "type", "hidden");
            __builder.AddAttribute(40, "name", "returnUrl");
            __builder.AddAttribute(41, "value", ReturnUrl);
            __builder.CloseElement();
            __builder.AddMarkupContent(42, "\r\n\r\n                ");

            __builder.OpenElement(43, "div");
            __builder.AddMarkupContent(44, "<label class=\"pm-login-label\">Email</label>\r\n                    ");
            __builder.OpenElement(45, "input");
            __builder.AddAttribute(46, "class", "pm-login-input");
            __builder.AddAttribute(47, "name", "email");
            __builder.AddAttribute(48, "placeholder", "you@company.com");
            __builder.AddAttribute(49, "value", _email);
            // An attribute added without a value renders as a bare boolean attribute, so the
            // browser requires a value before it submits.
            __builder.AddAttribute(50, "required");
            __builder.AddAttribute(51, "type", "email");
            __builder.AddAttribute(52, "inputmode", "email");
            __builder.AddAttribute(53, "autocomplete", "email");
            // A false bool leaves out the disabled attribute entirely; only a true value renders
            // it.
            __builder.AddAttribute(54, "disabled", AppMode.IsLocal);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(55, "\r\n\r\n                ");

            __builder.OpenElement(56, "button");
            __builder.AddAttribute(57, "class", "pm-btn pm-btn-primary pm-forgot-submit");
            __builder.AddAttribute(58, "type", "submit");
            __builder.AddAttribute(59, "disabled", AppMode.IsLocal);
            __builder.AddMarkupContent(60, "\r\n                    Send reset link\r\n                ");
            __builder.CloseElement();
            __builder.AddMarkupContent(61, "\r\n\r\n                ");

            __builder.OpenElement(62, "div");
            __builder.AddAttribute(63, "class", "pm-forgot-links");
            __builder.OpenElement(64, "a");
            // Links to the login page with the current email so the user does not retype it.
            __builder.AddAttribute(65, "href", LoginUrl);
            __builder.AddAttribute(66, "class", "pm-login-link");
            __builder.AddMarkupContent(67, "\r\n                        Back to vendor login\r\n                    ");
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.CloseElement();
            __builder.AddMarkupContent(68, "\r\n\r\n            ");
            __builder.AddMarkupContent(69,
                "<div class=\"pm-login-note\">Password reset links are sent to the email connected to your vendor login.</div>\r\n\r\n            ");
            __builder.AddMarkupContent(70, "<div class=\"pm-login-powered\">Powered by Dorderex</div>");

            __builder.CloseElement();
            __builder.CloseElement();
        }

        __builder.AddMarkupContent(71, PageStyles);
    }

    private string LoginUrl => "/vendor-login?email=" + Uri.EscapeDataString(_email);

    protected override async Task OnInitializedAsync()
    {
        // The lookup uses only the host of the current absolute URI, so scheme, port and path have
        // no effect on which market is chosen.
        market = await PublicResolver.ResolveAsync(Nav.ToAbsoluteUri(Nav.Uri).Host);

        if (market?.WorkspaceId.HasValue == true)
        {
            // With workspace id 42 this yields "/vendor?workspaceId=42".
            ReturnUrl = $"/vendor?workspaceId={market.WorkspaceId.Value}";
        }

        var uri = Nav.ToAbsoluteUri(Nav.Uri);
        var query = QueryHelpers.ParseQuery(uri.Query);

        // StringValues may hold several values for one key; ToString joins them with commas, so
        // "?error=a&error=b" shows "a,b".
        if (query.TryGetValue("error", out StringValues err) && !string.IsNullOrWhiteSpace(err))
        {
            _error = err.ToString();
        }

        if (query.TryGetValue("msg", out StringValues msg) && !string.IsNullOrWhiteSpace(msg))
        {
            _msg = msg.ToString();
        }

        if (query.TryGetValue("email", out StringValues emailInput) && !string.IsNullOrWhiteSpace(emailInput))
        {
            _email = emailInput.ToString();
        }

        // Tokens are issued from the live HTTP request during prerender; the interactive pass,
        // which has none, takes the token carried over from prerendering.
        var httpCtx = HttpContextAccessor.HttpContext;

        // If the HttpContext is missing, or its response has started, and no persisted token
        // exists either, initialization throws instead of rendering a form whose post would fail.
        _antiToken = (httpCtx is not null && !httpCtx.Response.HasStarted
                ? Antiforgery.GetAndStoreTokens(httpCtx).RequestToken
                : AntiforgeryState.GetAntiforgeryToken()?.Value)
            ?? throw new InvalidOperationException("Unable to generate antiforgery token.");

        // Cleared last, so the form only renders once the market, return URL and token are all
        // set.
        isLoading = false;
    }

    /// <summary>
    /// Splits only on spaces and skips empty entries; blank names give "M", one word gives its
    /// first letter and two or more give the first letters of the first and last words.
    /// </summary>
    private static string GetInitials(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return "M";

        var parts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);

        if (parts.Length == 1)
            return parts[0][0].ToString().ToUpperInvariant();

        // "green valley market" yields "GM", because the middle word is skipped and the result is
        // upper-cased invariantly.
        return $"{parts[0][0]}{parts[^1][0]}".ToUpperInvariant();
    }

    /// <summary>
    /// Supplies the InteractiveServer render mode through a custom attribute applied to the
    /// enclosing page.
    /// </summary>
    private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }
}
