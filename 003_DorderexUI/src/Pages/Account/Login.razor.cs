/*
 * Renders the sign-in page and a conditional form for resending the confirmation email. The
 * framework supplies the query values (ReturnUrl, email, msg, error, needsConfirm), and
 * OnInitialized copies them into private state that BuildRenderTree draws banners, prefills and
 * links from. The main form is a plain HTML post to /auth/login. The second form appears only in
 * cloud mode when needsConfirm is "1"; it posts back to this component, binds its field to Resend
 * and runs ResendConfirmation. ResendConfirmation looks up the user, creates an email confirmation
 * token and mails a link built by BuildConfirmUrl. Every outgoing link and hidden field uses
 * SafeReturnUrl, which SanitizeReturnUrl restricts to local paths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Dorderex.Core.AppMode;
using Dorderex.Core.Services;
using Dorderex.Data;

namespace Dorderex.UI.Pages.Account;

/// <summary>
/// Open to anonymous users. The nested InteractiveServerModeAttribute sets the render mode to
/// InteractiveServer.
/// </summary>
[AllowAnonymous]
[Route("/login")]
[InteractiveServerMode]
public class Login : ComponentBase
{
    /// <summary>
    /// Page-scoped CSS, emitted as a raw style block at the very end of the render tree.
    /// </summary>
    private const string LoginStyles = """
        <style>
            .st-login-wrap {
                min-height: 100vh;
                display: flex;
                align-items: flex-start;
                justify-content: center;
                padding: 72px 20px 20px;
                background: radial-gradient(circle at top center, rgba(37,131,255,.10), transparent 34%), linear-gradient(180deg, var(--st-bg), #081c2f);
            }

            .st-login-shell-simple {
                width: 100%;
                max-width: 430px;
            }

            .st-login-card {
                padding: 28px;
            }

            .st-login-brand {
                display: flex;
                align-items: center;
                gap: 12px;
                margin-bottom: 22px;
            }

            .st-login-logo {
                width: 48px;
                height: 48px;
                border-radius: 14px;
                display: grid;
                place-items: center;
                background: rgba(37,131,255,.14);
                color: #fff;
                font-size: 1.2rem;
            }

            .st-login-brand-text {
                color: #fff;
                font-size: 1.3rem;
                font-weight: 950;
                letter-spacing: -.03em;
            }

            .st-login-title {
                margin: 0 0 6px;
                color: #fff;
                font-size: 1.9rem;
                font-weight: 950;
                letter-spacing: -.03em;
            }

            .st-login-form-head {
                margin-bottom: 18px;
            }

            .st-login-mode {
                margin-bottom: 16px;
            }

            .st-login-label {
                color: var(--st-text-soft);
                font-weight: 800;
                font-size: .9rem;
                margin-bottom: 6px;
            }

            .st-login-row {
                display: flex;
                align-items: center;
                justify-content: space-between;
                gap: 12px;
            }

            .st-login-tip {
                color: var(--st-text-muted);
                text-align: center;
            }

            .st-login-card .form-check-label {
                color: var(--st-text-soft);
            }

            @media (max-width: 640px) {
                .st-login-wrap {
                    padding: 34px 12px 12px;
                }

                .st-login-card {
                    padding: 22px;
                }

                .st-login-title {
                    font-size: 1.65rem;
                }
            }
        </style>
        """;

    [CascadingParameter] private HttpContext? HttpContext { get; set; }

    /// <summary>
    /// Each of these is bound from the query key of the same name. ForgotPassword's LoginUrl, for
    /// example, supplies returnUrl and email.
    /// </summary>
    [SupplyParameterFromQuery] public string? ReturnUrl { get; set; }
    [SupplyParameterFromQuery] public string? email { get; set; }

    /// <summary>
    /// Bound from posted fields prefixed "Resend.", here Resend.Email from the resend form. Without
    /// a post it stays a new model with an empty Email.
    /// </summary>
    [SupplyParameterFromForm] public ResendModel Resend { get; set; } = new();

    [SupplyParameterFromQuery] public string? msg { get; set; }
    [SupplyParameterFromQuery] public string? error { get; set; }
    [SupplyParameterFromQuery] public string? needsConfirm { get; set; }

    /// <summary>
    /// Falls back to /onboarding when ReturnUrl is missing or not a local path, so every link and
    /// hidden field built from it gets a local target.
    /// </summary>
    private string SafeReturnUrl =>
        SanitizeReturnUrl(ReturnUrl) ?? "/onboarding";

    private string CreateAccountUrl =>
        $"/pricing?intent=signup&returnUrl={Uri.EscapeDataString(SafeReturnUrl)}";

    /// <summary>
    /// Trimmed query email, or empty. It prefills the login field and the resend form and is passed
    /// on to the forgot-password page.
    /// </summary>
    private string PrefillEmail =>
        (email ?? "").Trim();

    private string ForgotUrl =>
        $"/forgot?returnUrl={Uri.EscapeDataString(SafeReturnUrl)}&email={Uri.EscapeDataString(PrefillEmail)}";

    [Inject] private ILogger<Login> Logger { get; set; } = default!;
    [Inject] private UserManager<ApplicationUser> UserManager { get; set; } = default!;
    /// <summary>
    /// IEmailSender is looked up from here at call time, so the page still renders on a host where
    /// none is registered.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = default!;
    [Inject] private IConfiguration Config { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IAppMode AppMode { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Log in | Dorderex")));
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "st-login-wrap");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "st-login-shell-simple");

        builder.OpenElement(8, "section");
        builder.AddAttribute(9, "class", "st-card st-login-card");
        builder.AddMarkupContent(10, "<div class=\"st-login-brand\"><div class=\"st-login-logo\"><i class=\"bi bi-upc-scan\"></i></div>\r\n\r\n                <div class=\"st-login-brand-text\">\r\n                    Dorderex\r\n                </div></div>\r\n\r\n            ");
        builder.AddMarkupContent(11, "<div class=\"st-login-form-head\"><h1 class=\"st-login-title\">Log in</h1>\r\n\r\n                <p class=\"st-card-sub\">\r\n                    Access your workspace.\r\n                </p></div>");

        if (AppMode.IsLocal)
        {
            builder.AddMarkupContent(12, "<div class=\"st-alert st-alert-success st-login-mode\" role=\"status\"><div class=\"st-card-sub\">\r\n                        Local install\r\n                    </div></div>");
        }
        else
        {
            builder.AddMarkupContent(13, "<div class=\"st-alert st-alert-info st-login-mode\" role=\"status\"><div class=\"st-card-sub\">\r\n                        Cloud account\r\n                    </div></div>");
        }

        if (!string.IsNullOrWhiteSpace(_msg))
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "st-alert st-alert-success mb-3");
            builder.AddContent(16, _msg);
            builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(_error))
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "st-alert st-alert-danger mb-3");
            builder.AddAttribute(19, "role", "alert");
            builder.AddContent(20, _error);
            builder.CloseElement();
        }

        builder.OpenElement(21, "form");
        builder.AddAttribute(22, "method", "post");
        builder.AddAttribute(23, "action", "/auth/login");

        // Renders the hidden antiforgery field, so the /auth/login post carries a request token.
        builder.OpenComponent<AntiforgeryToken>(24);
        builder.CloseComponent();

        builder.OpenElement(26, "input");
        builder.AddAttribute(27, "type", "hidden");
        builder.AddAttribute(28, "name", "returnUrl");
        // The post receives the sanitized target, never the raw query value.
        builder.AddAttribute(29, "value", SafeReturnUrl);
        builder.CloseElement();

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "mb-3");
        builder.AddMarkupContent(33, "<label class=\"st-login-label form-label\">\r\n                        Email\r\n                    </label>\r\n\r\n                    ");
        builder.OpenElement(34, "input");
        builder.AddAttribute(35, "class", "form-control st-input");
        builder.AddAttribute(36, "name", "email");
        builder.AddAttribute(37, "value", PrefillEmail);
        builder.AddAttribute(38, "placeholder", "you@company.com");
        builder.AddAttribute(39, "autocomplete", "username");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(41, "<div class=\"mb-3\"><label class=\"st-login-label form-label\">\r\n                        Password\r\n                    </label>\r\n\r\n                    <input class=\"form-control st-input\" name=\"password\" type=\"password\" placeholder=\"Password\" autocomplete=\"current-password\"></div>\r\n\r\n                ");

        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "st-login-row mb-3");
        // A checked box posts rememberMe=true; an unchecked box sends no field at all.
        builder.AddMarkupContent(44, "<div class=\"form-check\"><input id=\"rememberMe\" class=\"form-check-input\" type=\"checkbox\" name=\"rememberMe\" value=\"true\" checked>\r\n\r\n                        <label for=\"rememberMe\" class=\"form-check-label\">\r\n                            Remember me\r\n                        </label></div>");

        if (!AppMode.IsLocal)
        {
            builder.OpenElement(45, "a");
            builder.AddAttribute(46, "class", "small st-link");
            builder.AddAttribute(47, "href", ForgotUrl);
            builder.AddMarkupContent(48, "\r\n                            Forgot password?\r\n                        ");
            builder.CloseElement();
        }

        builder.CloseElement();

        builder.OpenElement(50, "button");
        builder.AddAttribute(51, "class", "st-btn st-btn-primary w-100");
        builder.AddAttribute(52, "type", "submit");
        // _busy is true only while ResendConfirmation runs.
        builder.AddAttribute(53, "disabled", _busy);
        builder.AddMarkupContent(54, "\r\n                    Log in\r\n                ");
        builder.CloseElement();

        builder.CloseElement(); // form

        // The resend form posts back to this page; its fields bind to Resend, and the onchange
        // binder keeps Resend.Email current once the page is interactive.
        if (_needsConfirm && !AppMode.IsLocal)
        {
            builder.OpenElement(64, "form");
            builder.AddAttribute(65, "method", "post");
            builder.AddAttribute(66, "class", "mt-3");
            // ResendConfirmation handles the submit once the page is interactive.
            builder.AddAttribute(67, "onsubmit", EventCallback.Factory.Create(this, ResendConfirmation));
            // Names the form "resend". Blazor uses that name to route a posted submission of this
            // form to its onsubmit handler and to fill the Resend model.
            builder.AddNamedEvent("onsubmit", "resend");
            builder.OpenComponent<AntiforgeryToken>(68);
            builder.CloseComponent();
            builder.OpenElement(69, "input");
            builder.AddAttribute(70, "class", "form-control st-input mb-2");
            // The name must match the Resend parameter and its Email property, or form binding
            // leaves Resend.Email empty.
            builder.AddAttribute(71, "name", "Resend.Email");
            builder.AddAttribute(72, "value", Resend.Email);
            builder.AddAttribute(73, "onchange", EventCallback.Factory.CreateBinder(this, v => Resend.Email = v, Resend.Email));
            builder.AddAttribute(74, "placeholder", "you@company.com");
            builder.CloseElement();
            builder.OpenElement(75, "button");
            builder.AddAttribute(76, "class", "st-btn st-btn-outline w-100");
            builder.AddAttribute(77, "type", "submit");
            builder.AddAttribute(78, "disabled", _busy);
            builder.AddMarkupContent(79, "\r\n                    Resend confirmation email\r\n                ");
            builder.CloseElement();
            builder.CloseElement(); // resend form
        }

        // The sign-up link is cloud-only, like the forgot-password link above.
        if (!AppMode.IsLocal)
        {
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "small mt-3 st-login-tip");
            builder.AddMarkupContent(57, "\r\n                    Need an account?\r\n                    ");
            builder.OpenElement(58, "a");
            builder.AddAttribute(59, "class", "st-link");
            builder.AddAttribute(60, "href", CreateAccountUrl);
            builder.AddMarkupContent(61, "\r\n                        View pricing\r\n                    ");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement(); // section
        builder.CloseElement(); // div.st-login-shell-simple
        builder.CloseElement(); // div.st-login-wrap

        // Appended after all markup, so the styles apply to the whole page.
        builder.AddMarkupContent(63, LoginStyles);
    }

    protected override void OnInitialized()
    {
        // Whitespace-only query values become null, so no empty banner renders.
        _error = string.IsNullOrWhiteSpace(error) ? null : error;
        _msg = string.IsNullOrWhiteSpace(msg) ? null : msg;
        // Only the exact string "1" shows the resend form; values such as "true" leave it hidden.
        _needsConfirm = needsConfirm == "1";

        // Form binding has already run at this point. A posted Resend.Email is kept, and only an
        // empty one is replaced by the query email.
        if (string.IsNullOrWhiteSpace(Resend.Email))
            Resend.Email = PrefillEmail;
    }

    /// <summary>
    /// Every early return still passes through finally, which clears _busy. Each outcome is
    /// reported through _msg or _error, and nothing is rethrown to the caller.
    /// </summary>
    private async Task ResendConfirmation()
    {
        // Clears earlier banners so that only this attempt's outcome shows.
        _error = null;
        _msg = null;
        _busy = true;

        try
        {
            if (AppMode.IsLocal)
            {
                _msg = "Local mode does not require email confirmation.";
                return;
            }

            // GetService returns null when no IEmailSender is registered; that case becomes a
            // message instead of an exception.
            var emailSender = Services.GetService<IEmailSender>();
            if (emailSender is null)
            {
                _error = "Email sending is not configured on this host.";
                return;
            }

            var e = (Resend.Email ?? "").Trim();
            if (string.IsNullOrWhiteSpace(e))
            {
                _error = "Enter your email to resend confirmation.";
                return;
            }

            var user = await UserManager.FindByEmailAsync(e);

            // Avoid user enumeration
            if (user is null)
            {
                _msg = "If an account exists, a confirmation email has been sent.";
                return;
            }

            // An already-confirmed account gets no mail, and clearing _needsConfirm hides the
            // resend form on the next render.
            if (await UserManager.IsEmailConfirmedAsync(user))
            {
                _msg = "Your email is already confirmed. Please log in.";
                _needsConfirm = false;
                return;
            }

            var token = await UserManager.GenerateEmailConfirmationTokenAsync(user);
            // The token is Base64Url-encoded from its UTF-8 bytes so it can travel in a query
            // string without + or / characters. The /auth/confirm-email handler must reverse this
            // encoding before confirming.
            var encoded = WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(token));

            // The current sanitized return path goes into the link as its returnUrl value.
            var confirmUrl = BuildConfirmUrl(user.Id, encoded, SafeReturnUrl);

            // The mail goes to the trimmed address as typed, which matched the account through
            // FindByEmailAsync.
            await emailSender.SendAsync(
                e,
                "Confirm your Dorderex email",
                $"""
                    <p>Confirm your email to activate your Dorderex account.</p>
                    <p><a href="{confirmUrl}">Confirm email</a></p>
                    <p>If you did not request this, you can ignore this email.</p>
                """,
                null);

            _msg = "Confirmation email sent. Check your inbox.";
            // Keeps the resend form visible, so the user can ask again.
            _needsConfirm = true;
        }
        catch (Exception ex)
        {
            // Any failure from UserManager or the sender is logged, and the user sees only a
            // generic message.
            Logger.LogError(ex, "ResendConfirmation failed.");
            _error = "Unable to resend confirmation email. Please try again.";
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// Uses App:BaseUrl from configuration when it is set, because the link is opened from an email
    /// rather than from this session; otherwise it uses NavigationManager.BaseUri. Trailing slashes
    /// are trimmed before the path is appended, so a base ending in "/" does not produce "//auth".
    /// AddQueryString URL-encodes each value, so returnUrl /onboarding becomes %2Fonboarding.
    /// </summary>
    private string BuildConfirmUrl(string userId, string encodedToken, string returnUrl)
    {
        var baseUrl = (Config["App:BaseUrl"] ?? "").Trim();
        if (string.IsNullOrWhiteSpace(baseUrl))
            baseUrl = Nav.BaseUri.TrimEnd('/');

        baseUrl = baseUrl.TrimEnd('/');

        var endpoint = baseUrl + "/auth/confirm-email";

        var qs = new Dictionary<string, string?>
        {
            ["userId"] = userId,
            ["token"] = encodedToken,
            ["returnUrl"] = returnUrl
        };

        return QueryHelpers.AddQueryString(endpoint, qs);
    }

    /// <summary>
    /// Model for the resend form. Its annotations declare Email as required and shaped like an
    /// email address.
    /// </summary>
    public sealed class ResendModel
    {
        [Required]
        [EmailAddress]
        public string Email { get; set; } = "";
    }

    private static string? SanitizeReturnUrl(string? returnUrl)
    {
        if (string.IsNullOrWhiteSpace(returnUrl))
            return null;

        if (returnUrl.StartsWith("/", StringComparison.OrdinalIgnoreCase) &&
            !returnUrl.StartsWith("//", StringComparison.OrdinalIgnoreCase) &&
            !returnUrl.StartsWith("/\\", StringComparison.OrdinalIgnoreCase))
        {
            return returnUrl;
        }

        return null;
    }

    /// <summary>
    /// Maps the [InteractiveServerMode] attribute on the class to RenderMode.InteractiveServer.
    /// </summary>
    private sealed class InteractiveServerModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }

    private bool _rememberMe = true;
    private string? _error;
    private string? _msg;

    /// <summary>
    /// Set from the needsConfirm query value or by ResendConfirmation; it decides whether the
    /// resend form renders.
    /// </summary>
    private bool _needsConfirm;
    /// <summary>
    /// True only while ResendConfirmation runs. It disables both submit buttons.
    /// </summary>
    private bool _busy;
}
