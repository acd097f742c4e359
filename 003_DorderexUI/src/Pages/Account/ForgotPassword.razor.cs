/*
 * Renders the password-reset request page as a plain HTML form that posts an email address and a
 * return path to /auth/forgot-password. OnInitialized runs first. It fills the component's fields
 * from the query string (error, msg, returnUrl, email) and mints an antiforgery token.
 * BuildRenderTree then draws banners, the prefilled email and the hidden inputs from those fields.
 * In local mode the form is still shown, but its input and button are disabled and the sign-up
 * link is hidden.
 */
using System;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Dorderex.Core.AppMode;

namespace Dorderex.UI.Pages.Account;

/// <summary>
/// Reachable without sign-in. The private nested attribute at the end of the class sets its render
/// mode to InteractiveServer.
/// </summary>
[AllowAnonymous]
[Route("/forgot")]
[InteractiveServerMode]
public class ForgotPassword : ComponentBase
{
    [Inject] private IAppMode AppMode { get; set; } = default!;
    [Inject] private IAntiforgery Antiforgery { get; set; } = default!;
    [Inject] private IHttpContextAccessor HttpContextAccessor { get; set; } = default!;
    [Inject] private AntiforgeryStateProvider AntiforgeryState { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;

    /// <summary>
    /// Default target for the Back to login link and the posted returnUrl. OnInitialized replaces
    /// it only with a query value that passes its local-path check.
    /// </summary>
    private string ReturnUrl = "/login";
    private string? _error;
    private string? _msg;
    private string _email = "";
    /// <summary>
    /// Antiforgery request token written into the hidden __RequestVerificationToken input. The form
    /// is a raw HTML post rather than an EditForm, so that field has to be emitted by hand.
    /// </summary>
    private string _antiToken = "";

    private string LoginUrl =>
        $"/login?returnUrl={Uri.EscapeDataString(ReturnUrl)}&email={Uri.EscapeDataString(_email)}";

    /// <summary>
    /// Sign-up link through pricing, rendered only outside local mode.
    /// </summary>
    private string PricingUrl =>
        $"/pricing?intent=signup&returnUrl={Uri.EscapeDataString(ReturnUrl)}";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Forgot Password | Dorderex")));
        builder.CloseComponent();

        builder.OpenElement(4, "main");
        builder.AddAttribute(5, "class", "st-marketing-page st-auth-page");
        builder.AddAttribute(6, "role", "main");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "st-auth-shell");

        builder.OpenElement(9, "section");
        builder.AddAttribute(10, "class", "st-card-strong st-auth-card");
        builder.AddMarkupContent(11, "<div class=\"st-kicker\"><i class=\"bi bi-key\"></i>\r\n                Password Reset\r\n            </div>\r\n\r\n            ");
        builder.AddMarkupContent(12, "<h1 class=\"st-auth-title\">Forgot your password?</h1>\r\n\r\n            ");
        builder.AddMarkupContent(13, "<p class=\"st-auth-sub\">\r\n                Enter your email and Dorderex will send a password reset link for cloud accounts.\r\n            </p>");

        // Banner text comes only from the msg and error query values, so a redirect to this page
        // carrying them is what shows a result.
        if (!string.IsNullOrWhiteSpace(_msg))
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "st-form-alert st-form-alert-success mb-3");
            builder.AddContent(16, _msg);
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(_error))
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "st-form-alert st-form-alert-error mb-3");
            builder.AddContent(19, _error);
            builder.CloseElement();
        }

        // Local installs get a notice instead of working reset; the same flag disables the email
        // input and the submit button below and hides the Create account link.
        if (AppMode.IsLocal)
        {
            builder.AddMarkupContent(20, "<div class=\"st-form-alert st-form-alert-info mb-3\">\r\n                    Local install: password reset by email is not available. Ask an Admin to reset your password in Settings.\r\n                </div>");
        }

        builder.OpenElement(21, "form");
        builder.AddAttribute(22, "method", "post");
        builder.AddAttribute(23, "action", "/auth/forgot-password");
        builder.AddAttribute(24, "autocomplete", "on");

        builder.OpenElement(25, "input");
        builder.AddAttribute(26, "type", "hidden");
        builder.AddAttribute(27, "name", "__RequestVerificationToken");
        // Filled in OnInitialized, which throws instead of letting the page render with a null
        // token.
        builder.AddAttribute(28, "value", _antiToken);
        builder.CloseElement();

        builder.OpenElement(30, "input");
        builder.AddAttribute(31, "type", "hidden");
        builder.AddAttribute(32, "name", "returnUrl");
        builder.AddAttribute(33, "value", ReturnUrl);
        builder.CloseElement();

        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "mb-3");
        builder.AddMarkupContent(37, "<label class=\"st-label form-label\">Email</label>\r\n                    ");
        builder.OpenElement(38, "input");
        builder.AddAttribute(39, "class", "form-control st-input");
        builder.AddAttribute(40, "name", "email");
        builder.AddAttribute(41, "placeholder", "you@company.com");
        builder.AddAttribute(42, "value", _email);
        builder.AddAttribute(43, "required");
        builder.AddAttribute(44, "type", "email");
        builder.AddAttribute(45, "inputmode", "email");
        builder.AddAttribute(46, "autocomplete", "email");
        // Blazor omits a boolean attribute whose value is false, so in cloud mode the input
        // renders enabled.
        builder.AddAttribute(47, "disabled", AppMode.IsLocal);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(49, "button");
        builder.AddAttribute(50, "class", "st-btn st-btn-primary w-100");
        builder.AddAttribute(51, "type", "submit");
        builder.AddAttribute(52, "disabled", AppMode.IsLocal);
        builder.AddMarkupContent(53, "\r\n                    Send reset link\r\n                ");
        builder.CloseElement();

        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "st-auth-links");
        builder.OpenElement(57, "a");
        builder.AddAttribute(58, "class", "st-link");
        builder.AddAttribute(59, "href", LoginUrl);
        builder.AddContent(60, "Back to login");
        builder.CloseElement();

        if (!AppMode.IsLocal)
        {
            builder.OpenElement(61, "a");
            builder.AddAttribute(62, "class", "st-link");
            builder.AddAttribute(63, "href", PricingUrl);
            builder.AddContent(64, "Create account");
            builder.CloseElement();
        }

        builder.CloseElement();

        builder.CloseElement(); // form
        builder.CloseElement(); // section
        builder.CloseElement(); // div.st-auth-shell
        builder.CloseElement(); // main
    }

    protected override void OnInitialized()
    {
        var uri = Nav.ToAbsoluteUri(Nav.Uri);
        var q = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(uri.Query);

        if (q.TryGetValue("error", out var e) && !string.IsNullOrWhiteSpace(e))
            _error = e.ToString();

        if (q.TryGetValue("msg", out var m) && !string.IsNullOrWhiteSpace(m))
            _msg = m.ToString();

        if (q.TryGetValue("returnUrl", out var r) && !string.IsNullOrWhiteSpace(r))
        {
            var s = r.ToString();
            if (s.StartsWith("/", StringComparison.OrdinalIgnoreCase) &&
                !s.StartsWith("//", StringComparison.OrdinalIgnoreCase) &&
                !s.StartsWith("/\\", StringComparison.Ordinal))
                ReturnUrl = s;
        }

        // Prefills the email field with the query value exactly as given.
        if (q.TryGetValue("email", out var email) && !string.IsNullOrWhiteSpace(email))
        {
            _email = email.ToString();
        }

        // The token is minted from the live HTTP request during the prerender pass; the
        // interactive pass, which has none, takes the token carried over from prerendering.
        var ctx = HttpContextAccessor.HttpContext;

        // New tokens can be stored in cookies only while a live request exists and its response
        // has not started; otherwise the token persisted by AntiforgeryStateProvider is used. If
        // both paths yield null, InvalidOperationException is thrown.
        _antiToken = (ctx is not null && !ctx.Response.HasStarted
                ? Antiforgery.GetAndStoreTokens(ctx).RequestToken
                : AntiforgeryState.GetAntiforgeryToken()?.Value)
            ?? throw new InvalidOperationException("Unable to generate antiforgery token.");
    }

    /// <summary>
    /// Maps the [InteractiveServerMode] attribute on the class to RenderMode.InteractiveServer.
    /// </summary>
    private sealed class InteractiveServerModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }
}
