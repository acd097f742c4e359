/*
 * Renders the vendor sign-in page as a plain HTML form that posts to a separate login endpoint
 * instead of handling the submit in a component event. On load, the component reads `email` and
 * `error` from the current URL's query string, which lets a failed submit land back here with the
 * address refilled and a message shown. The render tree mixes fixed markup constants with a few
 * dynamic parts: the page title, the optional alert and the email input.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Dorderex.UI.Layout.Vendor;
using Microsoft.AspNetCore.Identity;
using Dorderex.Data;
using Microsoft.Extensions.Primitives;
using Microsoft.AspNetCore.WebUtilities;

namespace Dorderex.UI.Pages.Vendor.Account
{
    /// <summary>
    /// The route, anonymous access, vendor auth layout and interactive server render mode are all
    /// set here. The render mode comes from the private nested attribute declared at the end of
    /// this class.
    /// </summary>
    [AllowAnonymous]
    [Route("/vendor/login")]
    [Layout(typeof(VendorAuthLayout))]
    [InteractiveServerRenderMode]
    public class VendorLogin : ComponentBase
    {
        /// <summary>
        /// The `returnUrl` value is a path that has its own query, percent-encoded so it stays a
        /// single parameter. `errorReturnUrl` points back to this route, where `OnInitialized`
        /// reads the `error` and `email` values.
        /// </summary>
        private const string LoginAction =
            "/vendor/login-submit?returnUrl=/starting.html%3Ftarget%3D%2Fvendor%26mode%3Dsignin&errorReturnUrl=/vendor/login";

        /// <summary>
        /// These constants are inserted with `AddMarkupContent`, so they are emitted as raw HTML
        /// without encoding. Only fixed text belongs in them, never user input.
        /// </summary>
        private const string LogoMarkup =
            "<div class=\"st-auth-logo-wrap st-auth-logo-vendor\"><img src=\"_content/Dorderex.UI/images/branding/logos/dorderex-logo-silver-border.png\" alt=\"Dorderex\" class=\"st-auth-logo\"></div>\r\n\r\n        ";

        private const string HeaderMarkup =
            "<div class=\"st-auth-page-title\"><div class=\"st-auth-page-kicker\"><i class=\"bi bi-shop\"></i> Vendor Portal</div>\r\n            <h1 class=\"st-auth-page-heading\">Vendor access</h1>\r\n            <p class=\"st-auth-page-sub\">\r\n                Sign in to manage your booth, products, and sales activity.\r\n            </p></div>\r\n\r\n        ";

        private const string PasswordMarkup =
            "<div class=\"mb-3\"><label class=\"st-label form-label\">Password</label>\r\n                    <input name=\"password\" type=\"password\" class=\"form-control st-input\" placeholder=\"Your password\" autocomplete=\"current-password\"></div>\r\n\r\n                ";

        private const string OptionsMarkup =
            "<div class=\"st-auth-row\"><div class=\"form-check m-0\"><input id=\"vendorRememberMe\" name=\"rememberMe\" type=\"checkbox\" value=\"true\" class=\"form-check-input\">\r\n\r\n                        <label for=\"vendorRememberMe\" class=\"form-check-label st-auth-check\">\r\n                            Remember me\r\n                        </label></div>\r\n\r\n                    <a href=\"/forgot\" class=\"st-link\">\r\n                        Forgot password?\r\n                    </a></div>\r\n\r\n                ";

        private const string SubmitMarkup =
            "<button class=\"st-btn st-btn-primary w-100 mt-2\" type=\"submit\">\r\n                    Log in\r\n                </button>";

        private const string LinksMarkup =
            "<div class=\"st-auth-links\"><a href=\"/vendor-portal\" class=\"st-link st-auth-inline-link\"><i class=\"bi bi-arrow-left-circle\"></i>\r\n                    <span>Back to Vendor Portal</span></a>                \r\n\r\n                <span class=\"st-auth-links-sep\">•</span>\r\n\r\n                <a href=\"/login\" class=\"st-link st-auth-inline-link\"><i class=\"bi bi-person-circle\"></i>\r\n                    <span>Owner login</span></a></div>\r\n\r\n            ";

        private const string NoteMarkup =
            "<div class=\"st-auth-note\">\r\n                Vendor access must be assigned by the store or market owner.\r\n            </div>";

        [Inject] private NavigationManager Nav { get; set; } = default!;
        [Inject] private UserManager<ApplicationUser> UserManager { get; set; } = default!;
        [Inject] private SignInManager<ApplicationUser> SignInManager { get; set; } = default!;

        private string? _error;
        private string? _email;

        /// <summary>
        /// Reads the query once, when the component is set up. Later navigation to the same
        /// component with a different query won't re-run this method.
        /// </summary>
        protected override void OnInitialized()
        {
            var uri = Nav.ToAbsoluteUri(Nav.Uri);
            var q = QueryHelpers.ParseQuery(uri.Query);

            // If `email` is absent, `_email` stays null and the input renders without a prefilled
            // value.
            if (q.TryGetValue("email", out StringValues email))
                _email = email.ToString();

            if (q.TryGetValue("error", out StringValues err))
            {
                // Only the three known codes produce a message. For example, `?error=invalid`
                // yields "Invalid login attempt.", while an unknown code or an empty value maps to
                // null, so no alert is shown.
                _error = err.ToString() switch
                {
                    "missing" => "Enter your email address and password.",
                    "invalid" => "Invalid login attempt.",
                    "notvendor" => "This account does not have vendor portal access.",
                    _ => null
                };
            }
        }

        /// <summary>
        /// The sequence numbers are fixed literals in source order, including those inside the
        /// conditional alert block. Keeping them constant lets the renderer diff consecutive
        /// renders correctly, so they shouldn't be computed or reordered.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // `PageTitle` takes its text through a `ChildContent` fragment. That fragment has its
            // own sequence space.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Vendor Login | Dorderex")));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n\r\n");

            builder.OpenElement(4, "main");
            builder.AddAttribute(5, "class", "st-marketing-page st-auth-page st-auth-page-vendor");
            builder.AddAttribute(6, "role", "main");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "st-auth-shell");
            builder.AddMarkupContent(9, LogoMarkup);
            builder.AddMarkupContent(10, HeaderMarkup);

            builder.OpenElement(11, "section");
            builder.AddAttribute(12, "class", "st-card-strong st-auth-card");

            // The alert block only exists when `_error` holds a mapped message. When it is
            // skipped, sequence numbers 13–17 are simply absent from that render.
            if (!string.IsNullOrEmpty(_error))
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "st-alert st-alert-danger mb-3");
                builder.AddAttribute(15, "role", "alert");
                builder.AddMarkupContent(16, "<strong>Unable to log in.</strong> ");
                // `AddContent` HTML-encodes the message, unlike the raw markup fragments around
                // it.
                builder.AddContent(17, _error);
                builder.CloseElement();
            }

            // A native POST sends `email`, `password` and `rememberMe` by their `name` attributes.
            // The checkbox is only sent when it is ticked, with the value `true`.
            builder.OpenElement(18, "form");
            builder.AddAttribute(19, "method", "post");
            builder.AddAttribute(20, "action", LoginAction);

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "mb-3");
            builder.AddMarkupContent(23, "<label class=\"st-label form-label\">Email</label>\n                    ");
            builder.OpenElement(24, "input");
            builder.AddAttribute(25, "name", "email");
            builder.AddAttribute(26, "class", "form-control st-input");
            builder.AddAttribute(27, "placeholder", "you@company.com");
            builder.AddAttribute(28, "autocomplete", "username");
            // A null `_email` causes the attribute to be omitted, so the field starts empty.
            builder.AddAttribute(29, "value", _email);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(30, "\r\n\r\n                ");
            builder.AddMarkupContent(31, PasswordMarkup);
            builder.AddMarkupContent(32, OptionsMarkup);
            builder.AddMarkupContent(33, SubmitMarkup);
            // Closes the form. The password, options and submit markup above are therefore inside
            // it and get submitted with it.
            builder.CloseElement();

            builder.AddMarkupContent(34, "\r\n\r\n            ");
            builder.AddMarkupContent(35, LinksMarkup);
            builder.AddMarkupContent(36, NoteMarkup);
            // Closes the section card, after the links and note that sit below the form.
            builder.CloseElement();

            // Closes the shell div and then `main`, matching the `OpenElement` calls in reverse
            // order.
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Supplies `RenderMode.InteractiveServer` through the `[InteractiveServerRenderMode]`
        /// attribute on this class.
        /// </summary>
        private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
        {
            public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
        }
    }
}
