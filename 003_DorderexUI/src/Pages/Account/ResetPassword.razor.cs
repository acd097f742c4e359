/*
 * Renders the password-reset page at /reset and prepares the values that a plain HTML form posts
 * to /auth/reset-password. OnInitialized reads error, msg, returnUrl, userId and token from the
 * query string and decodes the token. It marks the link invalid when the id or token is blank, and
 * it obtains an antiforgery request token. BuildRenderTree then reads those fields to decide what
 * to show. The browser submits the form directly, so this component never handles the new
 * password. In local mode the form is replaced by a notice and one link back to login.
 */
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Dorderex.Core.AppMode;

namespace Dorderex.UI.Pages.Account;

/// <summary>
/// Reachable without sign-in. Interactive server rendering means OnInitialized can run once during
/// prerender and again when the circuit starts, which is why the antiforgery lookup has two paths.
/// </summary>
[AllowAnonymous]
[Route("/reset")]
[RenderModeInteractiveServer]
public class ResetPassword : ComponentBase
{
    [Inject] IAppMode AppMode { get; set; } = default!;

    [Inject] AntiforgeryStateProvider AntiforgeryState { get; set; } = default!;

    [Inject] IAntiforgery Antiforgery { get; set; } = default!;

    [Inject] IHttpContextAccessor HttpContextAccessor { get; set; } = default!;

    [Inject] NavigationManager Nav { get; set; } = default!;

    /// <summary>
    /// Both messages are shown only when not blank. _error can also be overwritten at the end of
    /// OnInitialized when no antiforgery token is available.
    /// </summary>
    string? _error;
    string? _msg;
    /// <summary>
    /// Defaults to /login. A query value replaces it only if it passes the local-path check in
    /// OnInitialized.
    /// </summary>
    string ReturnUrl = "/login";
    /// <summary>
    /// Stays empty when no token can be obtained, which keeps the submit button disabled.
    /// </summary>
    string _antiToken = "";

    /// <summary>
    /// userId and the decoded token are sent back in hidden fields. _invalidLink is true when
    /// either is blank after parsing.
    /// </summary>
    string _userId = "";
    string _token = "";
    bool _invalidLink;

    /// <summary>
    /// The whole return path is escaped so it survives as one query value. For example,
    /// /orders?id=5 becomes /login?returnUrl=%2Forders%3Fid%3D5.
    /// </summary>
    string LoginUrl => "/login?returnUrl=" + Uri.EscapeDataString(ReturnUrl);

    string ForgotUrl => "/forgot?returnUrl=" + Uri.EscapeDataString(ReturnUrl);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed constants, and each conditional branch has its own range.
        // This lets Blazor's diff match frames correctly when the branches shown change between
        // renders.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, "Reset Password | Dorderex");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");

        builder.OpenElement(4, "main");
        builder.AddAttribute(5, "class", "st-marketing-page st-auth-page");
        builder.AddAttribute(6, "role", "main");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "st-auth-shell");

        builder.OpenElement(9, "section");
        builder.AddAttribute(10, "class", "st-card-strong st-auth-card");
        builder.AddMarkupContent(11, "<div class=\"st-kicker\"><i class=\"bi bi-shield-lock\"></i>\r\n                Password Reset\r\n            </div>\r\n\r\n            ");
        builder.AddMarkupContent(12, "<h1 class=\"st-auth-title\">Set a new password.</h1>\r\n\r\n            ");
        builder.AddMarkupContent(13, "<p class=\"st-auth-sub\">\r\n                Choose a new password for your Dorderex account.\r\n            </p>");

        if (!string.IsNullOrWhiteSpace(_msg))
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "st-form-alert st-form-alert-success mb-3");
            // AddContent writes the query text as a text node, so it appears as literal text
            // rather than markup.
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

        // This check and the one below are complementary. Local mode shows this notice and then
        // the else-branch link; every other mode shows the form.
        if (AppMode.IsLocal)
        {
            builder.AddMarkupContent(20, "<div class=\"st-form-alert st-form-alert-info mb-3\">\r\n                    Local install: password reset by email is not available.\r\n                </div>");
        }

        if (!AppMode.IsLocal)
        {
            builder.OpenElement(21, "form");
            builder.AddAttribute(22, "method", "post");
            builder.AddAttribute(23, "action", "/auth/reset-password");

            // ASP.NET Core antiforgery validation looks for the request token under this default
            // form field name.
            builder.OpenElement(24, "input");
            builder.AddAttribute(25, "type", "hidden");
            builder.AddAttribute(26, "name", "__RequestVerificationToken");
            builder.AddAttribute(27, "value", _antiToken);
            builder.CloseElement();
            builder.AddMarkupContent(28, "\r\n                    ");

            // returnUrl, userId and the decoded token travel as hidden inputs so the POST handler
            // receives everything from the reset link.
            builder.OpenElement(29, "input");
            builder.AddAttribute(30, "type", "hidden");
            builder.AddAttribute(31, "name", "returnUrl");
            builder.AddAttribute(32, "value", ReturnUrl);
            builder.CloseElement();
            builder.AddMarkupContent(33, "\r\n                    ");

            builder.OpenElement(34, "input");
            builder.AddAttribute(35, "type", "hidden");
            builder.AddAttribute(36, "name", "userId");
            builder.AddAttribute(37, "value", _userId);
            builder.CloseElement();
            builder.AddMarkupContent(38, "\r\n                    ");

            builder.OpenElement(39, "input");
            builder.AddAttribute(40, "type", "hidden");
            builder.AddAttribute(41, "name", "token");
            builder.AddAttribute(42, "value", _token);
            builder.CloseElement();
            builder.AddMarkupContent(43, "\r\n\r\n                    ");

            // These password inputs are static markup with no bound value, so re-renders never
            // fill them. The required and minlength rules are checked by the browser before
            // posting.
            builder.AddMarkupContent(44, "<div class=\"mb-3\"><label class=\"st-label form-label\">New password</label>\r\n                        <input class=\"form-control st-input\" name=\"password\" type=\"password\" required minlength=\"8\" autocomplete=\"new-password\"></div>\r\n\r\n                    ");
            builder.AddMarkupContent(45, "<div class=\"mb-3\"><label class=\"st-label form-label\">Confirm password</label>\r\n                        <input class=\"form-control st-input\" name=\"confirmPassword\" type=\"password\" required minlength=\"8\" autocomplete=\"new-password\"></div>\r\n\r\n                    ");

            builder.OpenElement(46, "button");
            builder.AddAttribute(47, "class", "st-btn st-btn-primary w-100");
            builder.AddAttribute(48, "type", "submit");
            // Blazor leaves out the disabled attribute when the value is false. Submit is blocked
            // when the link is invalid or no antiforgery token was obtained.
            builder.AddAttribute(49, "disabled", _invalidLink || string.IsNullOrWhiteSpace(_antiToken));
            builder.AddMarkupContent(50, "\r\n                        Update password\r\n                    ");
            builder.CloseElement();

            // The invalid-link alert is drawn under the button and is separate from any _error
            // text shown above the form.
            if (_invalidLink)
            {
                builder.AddMarkupContent(51, "<div class=\"st-form-alert st-form-alert-error mt-3\">\r\n                            Invalid or expired reset link.\r\n                        </div>");
            }

            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "st-auth-links");

            builder.OpenElement(54, "a");
            builder.AddAttribute(55, "class", "st-link");
            builder.AddAttribute(56, "href", LoginUrl);
            builder.AddContent(57, "Login");
            builder.CloseElement();
            builder.AddMarkupContent(58, "\r\n                        ");

            builder.OpenElement(59, "a");
            builder.AddAttribute(60, "class", "st-link");
            builder.AddAttribute(61, "href", ForgotUrl);
            builder.AddContent(62, "New link");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "st-auth-links");

            builder.OpenElement(65, "a");
            builder.AddAttribute(66, "class", "st-link");
            builder.AddAttribute(67, "href", LoginUrl);
            builder.AddContent(68, "Back to login");
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // ToAbsoluteUri yields the full URI, so Query carries its leading "?", which ParseQuery
        // accepts.
        var query = QueryHelpers.ParseQuery(Nav.ToAbsoluteUri(Nav.Uri).Query);

        if (query.TryGetValue("error", out var e))
        {
            _error = e.ToString();
        }

        if (query.TryGetValue("msg", out var m))
        {
            _msg = m.ToString();
        }

        if (query.TryGetValue("returnUrl", out var r))
        {
            var returnUrl = r.ToString();

            // Only a single leading slash counts as a local path. /orders is kept, while
            // //host/path and /\host are rejected and ReturnUrl stays /login.
            if (returnUrl.StartsWith("/") && !returnUrl.StartsWith("//") && !returnUrl.StartsWith("/\\"))
            {
                ReturnUrl = returnUrl;
            }
        }

        if (query.TryGetValue("userId", out var userId))
        {
            _userId = userId.ToString();
        }

        if (query.TryGetValue("token", out var token))
        {
            try
            {
                // The token arrives base64url-encoded and is turned back into its UTF-8 text
                // before it is placed in the hidden field.
                _token = System.Text.Encoding.UTF8.GetString(
                    WebEncoders.Base64UrlDecode(token!));
            }
            catch
            {
                // If the value is not valid base64url, the raw query text is used unchanged.
                _token = token!;
            }
        }

        // This is evaluated after decoding. For example, userId present but token missing gives
        // true, which disables submit and shows the invalid-link alert.
        _invalidLink = string.IsNullOrWhiteSpace(_userId)
            || string.IsNullOrWhiteSpace(_token);

        var http = HttpContextAccessor.HttpContext;

        // HttpContext is present only while the page is rendered within a request. Without it the
        // token is read from the state persisted during prerendering; if none exists the hidden
        // field stays empty and submit stays disabled.
        if (http is not null)
        {
            var set = Antiforgery.GetAndStoreTokens(http);
            _antiToken = set.RequestToken ?? "";
        }
        else
        {
            _antiToken = AntiforgeryState.GetAntiforgeryToken()?.Value ?? "";
        }

        // This replaces any error taken from the query string, because the form cannot be
        // submitted without the token.
        if (string.IsNullOrWhiteSpace(_antiToken))
        {
            _error = "Unable to load reset form. Refresh and try again.";
        }
    }
}
