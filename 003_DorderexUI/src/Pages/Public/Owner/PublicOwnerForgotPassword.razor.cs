/*
 * Renders an owner password-reset form for the market matched to the request host, and submits it
 * as a plain HTML post to /auth/forgot-password rather than handling it in the component.
 * OnInitializedAsync resolves the market from the host and builds the return URL from its
 * workspace id. It copies error, msg and email from the query string into fields, obtains an
 * antiforgery token, and only then clears isLoading. BuildRenderTree reads those fields to show a
 * loading card, a not-found card, or the form with the token and return URL as hidden inputs.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Dorderex.App.Services;
using Dorderex.Core.AppMode;
using Dorderex.UI.Layout.Public;

namespace Dorderex.UI.Pages.Public.Owner
{
    /// <summary>
    /// AllowAnonymous lets signed-out owners reach the page. The nested
    /// InteractiveServerModeAttribute at the end of the class supplies the render mode in this
    /// attribute list.
    /// </summary>
    [AllowAnonymous]
    [Layout(typeof(PublicMarketLayout))]
    [Route("/owner-forgot")]
    [PublicOwnerForgotPassword.InteractiveServerMode]
    public class PublicOwnerForgotPassword : ComponentBase
    {
        [Inject] private PublicWorkspaceResolver PublicResolver { get; set; } = default!;
        [Inject] private IAppMode AppMode { get; set; } = default!;
        [Inject] private IAntiforgery Antiforgery { get; set; } = default!;
        [Inject] private IHttpContextAccessor HttpContextAccessor { get; set; } = default!;
        [Inject] private AntiforgeryStateProvider AntiforgeryState { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;

        private PublicWorkspaceContext? market;

        /// <summary>
        /// Starts true, so any render before OnInitializedAsync finishes shows only the title and
        /// the loading card.
        /// </summary>
        private bool isLoading = true;
        /// <summary>
        /// Default value for the hidden returnUrl input. OnInitializedAsync replaces it once a
        /// workspace resolves, so workspace 42 gives /owner?workspaceId=42.
        /// </summary>
        private string ReturnUrl = "/owner";

        private string _email = "";
        private string? _error;
        private string? _msg;
        private string _antiToken = "";

        private string LoginUrl => $"/owner-login?email={Uri.EscapeDataString(_email)}";

        /// <summary>
        /// Each literal sequence number must stay unique and fixed in source order, because the
        /// renderer diffs frames by these numbers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The title is emitted before the loading and not-found checks, so every state gets a
            // tab title. It falls back to Vendor Market while market is null.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(2, "Owner Forgot Password | ");
                title.AddContent(3, market?.PublicName ?? "Vendor Market");
            }));
            builder.CloseComponent();

            if (isLoading)
            {
                builder.AddMarkupContent(4, "<div class=\"pm-card\"><p class=\"pm-muted\">Loading password reset...</p></div>");
                return;
            }

            // Covers both a host that resolved to nothing and a market without a workspace id, so
            // the form never renders without a workspace-specific return URL.
            if (market is null || !market.WorkspaceId.HasValue)
            {
                builder.AddMarkupContent(5,
                    "<div class=\"pm-card\"><h1 class=\"pm-section-title\">Market not found</h1>" +
                    "<p class=\"pm-muted\">This domain is not connected to a public Dorderex workspace yet.</p></div>");
                return;
            }

            builder.OpenElement(6, "section");
            builder.AddAttribute(7, "class", "pm-section public-vendor-login-page");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "pm-login-card");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "pm-login-brand");

            // A blank LogoUrl falls back to a text mark from GetInitials instead of an img with an
            // empty src.
            if (!string.IsNullOrWhiteSpace(market.LogoUrl))
            {
                builder.OpenElement(12, "img");
                builder.AddAttribute(13, "src", market.LogoUrl);
                builder.AddAttribute(14, "alt", market.PublicName + " logo");
                builder.AddAttribute(15, "class", "pm-login-logo");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "pm-login-logo-mark");
                builder.AddContent(18, GetInitials(market.PublicName));
                builder.CloseElement();
            }

            builder.AddMarkupContent(19,
                "<div><div class=\"pm-kicker\"><i class=\"bi bi-shield-lock\"></i> Owner Password Reset</div>" +
                "<h1 class=\"pm-title\">Forgot your owner password?</h1>" +
                "<p class=\"pm-sub\">Enter your owner email and we’ll send a password reset link for your market owner account.</p></div>");
            builder.CloseElement();

            if (!string.IsNullOrWhiteSpace(_msg))
            {
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "pm-login-alert pm-login-alert-success");
                builder.AddContent(22, _msg);
                builder.CloseElement();
            }

            if (!string.IsNullOrWhiteSpace(_error))
            {
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "pm-login-alert");
                // The error from the query string is added with AddContent, so it is HTML-encoded
                // rather than inserted as markup.
                builder.AddMarkupContent(25, "<strong>Unable to send reset link.</strong> ");
                builder.AddContent(26, _error);
                builder.CloseElement();
            }

            // In local mode this notice appears, and the email input and submit button below get
            // disabled set to true. When the value is false, Blazor omits the attribute entirely.
            if (AppMode.IsLocal)
            {
                builder.AddMarkupContent(27,
                    "<div class=\"pm-login-alert pm-login-alert-info\">" +
                    "Local install: password reset by email is not available. Reset the owner password from the local admin tools." +
                    "</div>");
            }

            // This is a native post, not a Blazor event handler, so submitting leaves the page
            // through a full request to that endpoint.
            builder.OpenElement(28, "form");
            builder.AddAttribute(29, "method", "post");
            builder.AddAttribute(30, "action", "/auth/forgot-password");
            builder.AddAttribute(31, "autocomplete", "on");
            builder.AddAttribute(32, "class", "pm-login-form");

            builder.OpenElement(33, "input");
            builder.AddAttribute(34, "type", "hidden");
            builder.AddAttribute(35, "name", "__RequestVerificationToken");
            builder.AddAttribute(36, "value", _antiToken);
            builder.CloseElement();
            builder.AddMarkupContent(37, " ");

            builder.OpenElement(38, "input");
            builder.AddAttribute(39, "type", "hidden");
            builder.AddAttribute(40, "name", "returnUrl");
            builder.AddAttribute(41, "value", ReturnUrl);
            builder.CloseElement();
            builder.AddMarkupContent(42, " ");

            builder.OpenElement(43, "div");
            builder.AddMarkupContent(44, "<label class=\"pm-login-label\">Owner email</label> ");
            builder.OpenElement(45, "input");
            builder.AddAttribute(46, "class", "pm-login-input");
            builder.AddAttribute(47, "name", "email");
            builder.AddAttribute(48, "placeholder", "owner@company.com");
            // Prefilled from the email query value, so a redirect back to this page keeps what the
            // user typed.
            builder.AddAttribute(49, "value", _email);
            builder.AddAttribute(50, "required");
            builder.AddAttribute(51, "type", "email");
            builder.AddAttribute(52, "inputmode", "email");
            builder.AddAttribute(53, "autocomplete", "email");
            builder.AddAttribute(54, "disabled", AppMode.IsLocal);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(55, " ");

            builder.OpenElement(56, "button");
            builder.AddAttribute(57, "class", "pm-btn pm-btn-primary pm-forgot-submit");
            builder.AddAttribute(58, "type", "submit");
            builder.AddAttribute(59, "disabled", AppMode.IsLocal);
            builder.AddMarkupContent(60, "Send reset link");
            builder.CloseElement();
            builder.AddMarkupContent(61, " ");

            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "pm-forgot-links");
            builder.OpenElement(64, "a");
            builder.AddAttribute(65, "href", LoginUrl);
            builder.AddAttribute(66, "class", "pm-login-link");
            builder.AddMarkupContent(67, "Back to owner login");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.AddMarkupContent(68, " ");

            builder.AddMarkupContent(69,
                "<div class=\"pm-login-note\">" +
                "Password reset links are sent only to emails connected to an owner account for this market." +
                "</div> ");
            builder.AddMarkupContent(70, "<div class=\"pm-login-powered\">Powered by Dorderex</div>");

            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            // The host of the absolute URI selects the market, so one route serves a different
            // market per domain.
            market = await PublicResolver.ResolveAsync(Nav.ToAbsoluteUri(Nav.Uri).Host);

            if (market?.WorkspaceId is not null)
                ReturnUrl = $"/owner?workspaceId={market.WorkspaceId.Value}";

            // A value is copied only when it is non-blank. With ?error= and nothing after it,
            // _error stays null and no error alert renders.
            var qs = QueryHelpers.ParseQuery(Nav.ToAbsoluteUri(Nav.Uri).Query);

            if (qs.TryGetValue("error", out var e) && !string.IsNullOrWhiteSpace(e))
                _error = e.ToString();

            if (qs.TryGetValue("msg", out var m) && !string.IsNullOrWhiteSpace(m))
                _msg = m.ToString();

            if (qs.TryGetValue("email", out var email) && !string.IsNullOrWhiteSpace(email))
                _email = email.ToString();

            // The token comes from the live HTTP request when one is available, otherwise from the
            // state carried over from prerendering. Without a token, initialization fails outright
            // instead of rendering a form that would be rejected.
            var ctx = HttpContextAccessor.HttpContext;

            // GetAndStoreTokens can add a cookie header, which is only possible before the
            // response has started. Otherwise the token comes from AntiforgeryStateProvider.
            if (ctx is not null && !ctx.Response.HasStarted)
            {
                _antiToken = Antiforgery.GetAndStoreTokens(ctx).RequestToken
                    ?? throw new InvalidOperationException("Unable to generate antiforgery token.");
            }
            else
            {
                _antiToken = AntiforgeryState.GetAntiforgeryToken()?.Value
                    ?? throw new InvalidOperationException("Unable to generate antiforgery token.");
            }

            // Cleared last, so the form is never built with an empty token. If either throw above
            // fires, isLoading stays true.
            isLoading = false;
        }

        /// <summary>
        /// Builds a mark from the first letters of the first and last space-separated words. Acme
        /// Fresh Market gives AM, acme gives A, and a blank name gives M. Only spaces split words,
        /// so hyphenated names stay one word.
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
        /// Its only job is to return InteractiveServer, so the component can declare that render
        /// mode as a class attribute.
        /// </summary>
        private sealed class InteractiveServerModeAttribute : RenderModeAttribute
        {
            public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
        }
    }
}
