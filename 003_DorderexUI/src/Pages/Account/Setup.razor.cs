/*
 * Renders the first-run setup page at /setup inside SetupLayout. A plain HTML form collects a
 * store name plus the first admin's email, username and password, and posts them to /setup/finish.
 * OnInitializedAsync runs before rendering. It takes an error message from the "e" query key,
 * posts to /auth/clear while ignoring any failure, and then obtains an antiforgery request token
 * either from the live HttpContext or from persisted state. The browser submits the form directly,
 * so this component never receives the entered values. SetupModel only supplies the starting
 * values written into the inputs.
 */
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;

namespace Dorderex.UI.Pages.Account;

/// <summary>
/// Open without sign-in and rendered through SetupLayout rather than the default layout.
/// </summary>
[AllowAnonymous]
[Layout(typeof(SetupLayout))]
[Route("/setup")]
[RenderModeInteractiveServer]
public class Setup : ComponentBase
{
    [Inject] IAntiforgery Antiforgery { get; set; } = default!;

    [Inject] IHttpContextAccessor HttpContextAccessor { get; set; } = default!;

    [Inject] AntiforgeryStateProvider AntiforgeryState { get; set; } = default!;

    [Inject] NavigationManager Nav { get; set; } = default!;

    [Inject] HttpClient Http { get; set; } = default!;

    /// <summary>
    /// Read only when rendering, to fill the input values. Nothing writes back to it, because the
    /// form posts straight to the server.
    /// </summary>
    SetupModel Model { get; set; } = new();

    /// <summary>
    /// An empty value disables the submit button and leads to the error message at the end of
    /// OnInitializedAsync.
    /// </summary>
    string _antiToken = "";
    string? _error;

    /// <summary>
    /// The helpers use separate sequence ranges: Navigation uses 0–2, the separator uses 3 and
    /// Layout uses 4–66. No two frames share a number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        Navigation(__builder);
        __builder.AddMarkupContent(3, "\r\n\r\n");
        Layout(__builder);
    }

    void Navigation(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<PageTitle>(0);
        __builder.AddAttribute(1, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.AddContent(2, "Setup | Dorderex");
        }
        ));
        __builder.CloseComponent();
    }

    void Layout(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(4, "main");
        __builder.AddAttribute(5, "class", "st-auth-page");
        __builder.AddAttribute(6, "role", "main");

        __builder.OpenElement(7, "div");
        __builder.AddAttribute(8, "class", "st-auth-shell");

        __builder.OpenElement(9, "section");
        __builder.AddAttribute(10, "class", "st-card-strong st-auth-card");
        __builder.AddMarkupContent(11, "<div class=\"st-kicker\"><i class=\"bi bi-building\"></i>\r\n                Setup\r\n            </div>\r\n\r\n            ");
        __builder.AddMarkupContent(12, "<h1 class=\"st-auth-title\">Set up Dorderex</h1>\r\n\r\n            ");
        __builder.AddMarkupContent(13, "<p class=\"st-auth-sub\">\r\n                Create your store and your first admin account.\r\n            </p>");

        // The alert shows either the "e" query text or the antiforgery failure message, whichever
        // was set last in OnInitializedAsync.
        if (!string.IsNullOrWhiteSpace(_error))
        {
            __builder.OpenElement(14, "div");
            __builder.AddAttribute(15, "class", "st-alert st-alert-danger mb-3");
            __builder.AddAttribute(16, "role", "alert");
            __builder.AddContent(17, _error);
            __builder.CloseElement();
        }

        __builder.OpenElement(18, "form");
        __builder.AddAttribute(19, "method", "post");
        __builder.AddAttribute(20, "action", "/setup/finish");
        __builder.AddAttribute(21, "autocomplete", "off");

        // ASP.NET Core antiforgery validation reads the request token from this default form field
        // name when /setup/finish is posted.
        __builder.OpenElement(22, "input");
        __builder.AddAttribute(23, "type", "hidden");
        __builder.AddAttribute(24, "name", "__RequestVerificationToken");
        __builder.AddAttribute(25, "value", _antiToken);
        __builder.CloseElement();

        __builder.AddMarkupContent(26, "\r\n\r\n                \r\n                ");
        __builder.OpenElement(27, "div");
        __builder.AddAttribute(28, "class", "mb-3");
        __builder.AddMarkupContent(29, "<label class=\"st-label form-label\">Store name</label>\r\n                    ");
        __builder.OpenElement(30, "input");
        __builder.AddAttribute(31, "class", "form-control st-input");
        __builder.AddAttribute(32, "name", "StoreName");
        // Shows "My Store" from SetupModel unless the model changes. The required, minlength and
        // maxlength limits are checked by the browser.
        __builder.AddAttribute(33, "value", Model.StoreName);
        __builder.AddAttribute(34, "required");
        __builder.AddAttribute(35, "minlength", "2");
        __builder.AddAttribute(36, "maxlength", "120");
        __builder.AddAttribute(37, "autocomplete", "organization");
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.AddMarkupContent(38, "\r\n\r\n                \r\n                ");
        __builder.OpenElement(39, "div");
        __builder.AddAttribute(40, "class", "st-form-row-2");

        __builder.OpenElement(41, "div");
        __builder.AddMarkupContent(42, "<label class=\"st-label form-label\">Admin email</label>\r\n                        ");
        __builder.OpenElement(43, "input");
        __builder.AddAttribute(44, "class", "form-control st-input");
        __builder.AddAttribute(45, "name", "Email");
        // Email starts empty, so the user must type it. type="email" lets the browser check the
        // format before posting.
        __builder.AddAttribute(46, "value", Model.Email);
        __builder.AddAttribute(47, "required");
        __builder.AddAttribute(48, "type", "email");
        __builder.AddAttribute(49, "autocomplete", "email");
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.AddMarkupContent(50, "\r\n\r\n                    ");
        __builder.OpenElement(51, "div");
        __builder.AddMarkupContent(52, "<label class=\"st-label form-label\">Admin username</label>\r\n                        ");
        __builder.OpenElement(53, "input");
        __builder.AddAttribute(54, "class", "form-control st-input");
        __builder.AddAttribute(55, "name", "Username");
        // Prefilled with "admin" from SetupModel and limited to at least three characters in the
        // browser.
        __builder.AddAttribute(56, "value", Model.Username);
        __builder.AddAttribute(57, "required");
        __builder.AddAttribute(58, "minlength", "3");
        __builder.AddAttribute(59, "autocomplete", "username");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.AddMarkupContent(60, "\r\n\r\n                \r\n                ");
        // The password inputs are static markup without bound values, so they are never prefilled
        // and their field names match what the POST body carries.
        __builder.AddMarkupContent(61, "<div class=\"st-form-row-2 mt-3\"><div><label class=\"st-label form-label\">Password</label>\r\n                        <input class=\"form-control st-input\" type=\"password\" name=\"Password\" required minlength=\"8\" autocomplete=\"new-password\"></div>\r\n\r\n                    <div><label class=\"st-label form-label\">Confirm password</label>\r\n                        <input class=\"form-control st-input\" type=\"password\" name=\"ConfirmPassword\" required minlength=\"8\" autocomplete=\"new-password\"></div></div>\r\n\r\n                ");

        __builder.OpenElement(62, "button");
        __builder.AddAttribute(63, "class", "st-btn st-btn-primary w-100 mt-3");
        __builder.AddAttribute(64, "type", "submit");
        // Submit is disabled only when no antiforgery token could be obtained. No other field
        // state affects it.
        __builder.AddAttribute(65, "disabled", string.IsNullOrWhiteSpace(_antiToken));
        __builder.AddMarkupContent(66, "\r\n                    Finish setup\r\n                ");
        __builder.CloseElement();

        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        var query = QueryHelpers.ParseQuery(Nav.ToAbsoluteUri(Nav.Uri).Query);

        // This page reads its message from the short key "e", unlike the reset page, which uses
        // "error".
        if (query.TryGetValue("e", out var e))
        {
            _error = e.ToString();
        }

        try
        {
            // Posts to /auth/clear with no body. Any exception is swallowed so the setup form
            // still renders and the token step below still runs.
            await Http.PostAsync("/auth/clear", null);
        }
        catch { }

        var http = HttpContextAccessor.HttpContext;

        // The token is issued while a live HttpContext exists. With no context it is read from the
        // state persisted during prerendering; if none exists the token stays empty, the submit
        // button stays disabled and the error below is shown.
        if (http is not null)
        {
            var set = Antiforgery.GetAndStoreTokens(http);
            _antiToken = set.RequestToken ?? "";
        }
        else
        {
            _antiToken = AntiforgeryState.GetAntiforgeryToken()?.Value ?? "";
        }

        // This replaces any message taken from the "e" query key, because the form cannot be
        // submitted without the token.
        if (string.IsNullOrWhiteSpace(_antiToken))
        {
            _error = "Unable to load setup form. Refresh and try again.";
        }
    }

    /// <summary>
    /// Holds only the starting input values: a store name of "My Store", an empty email and a
    /// username of "admin".
    /// </summary>
    sealed class SetupModel
    {
        public string StoreName { get; set; } = "My Store";
        public string Email { get; set; } = "";
        public string Username { get; set; } = "admin";
    }
}
