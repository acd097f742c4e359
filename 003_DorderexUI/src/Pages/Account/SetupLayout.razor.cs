/*
 * Wraps pages that choose it, such as Setup, in a centered column with a logo header, an intro
 * line and a body slot where the page's Body renders. A style block emitted after the wrapper
 * holds this layout's CSS. It includes rules under .st-setup-body that restyle the auth page,
 * shell and card classes used inside it, so the card sits in the same 620px column. Below a
 * viewport width of 720px, those widths switch to full width.
 */
using Microsoft.AspNetCore.Components.Rendering;

namespace Dorderex.UI.Pages.Account;

public class SetupLayout : global::Microsoft.AspNetCore.Components.LayoutComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "main");
        __builder.AddAttribute(1, "class", "st-setup-layout");
        __builder.AddAttribute(2, "role", "main");

        // The logo links back to /setup. Its image is served from the _content/Dorderex.UI static
        // web asset path.
        __builder.AddMarkupContent(3, "<div class=\"st-setup-header\"><a href=\"/setup\" class=\"st-setup-logo-link\" aria-label=\"Dorderex home\"><img src=\"_content/Dorderex.UI/images/branding/logos/dorderex-logo-silver-border.png\" class=\"st-setup-logo\" alt=\"Dorderex\"></a></div>\r\n\r\n    ");

        __builder.AddMarkupContent(4, "<div class=\"st-setup-intro\"><div class=\"st-setup-divider\"></div>\r\n        <div class=\"st-setup-instructions\">\r\n            Complete the initial setup to configure your store and create the first admin account.\r\n        </div></div>\r\n\r\n    ");

        __builder.OpenElement(5, "div");
        __builder.AddAttribute(6, "class", "st-setup-body");
        // Body is the content of the routed page. Setup's own main element and card render inside
        // this div, which is why the scoped rules below target them.
        __builder.AddContent(7, Body);
        __builder.CloseElement();

        __builder.CloseElement();

        __builder.AddMarkupContent(8, "\r\n\r\n");
        // The styles cap the header, intro, body and card at 620px, remove the auth page's padding
        // and minimum height inside the body, and pull the card up by 8px. The media query widens
        // all of them to 100% on narrow screens.
        __builder.AddMarkupContent(9, "<style>\r\n    .st-setup-layout {\r\n        min-height: 100vh;\r\n        display: flex;\r\n        flex-direction: column;\r\n        align-items: center;\r\n        padding: 14px 16px 16px;\r\n        box-sizing: border-box;\r\n        overflow-x: hidden;\r\n    }\r\n\r\n    .st-setup-header {\r\n        width: 100%;\r\n        max-width: 620px;\r\n        margin: 0 auto 6px;\r\n    }\r\n\r\n    .st-setup-logo-link {\r\n        display: block;\r\n        width: 100%;\r\n    }\r\n\r\n    .st-setup-logo {\r\n        width: 100%;\r\n        height: auto;\r\n        display: block;\r\n        border-radius: 14px;\r\n    }\r\n\r\n    .st-setup-intro {\r\n        width: 100%;\r\n        max-width: 620px;\r\n        margin: 0 auto 6px;\r\n        display: flex;\r\n        flex-direction: column;\r\n        align-items: center; /* this is the key fix */\r\n        text-align: center;\r\n    }\r\n\r\n    .st-setup-divider {\r\n        height: 1px;\r\n        width: 100%;\r\n        max-width: 520px; /* slightly narrower = visually centered */\r\n        margin: 6px auto 10px;\r\n        background: linear-gradient( 90deg, transparent, rgba(255,255,255,.25), transparent );\r\n    }\r\n\r\n    .st-setup-instructions {\r\n        font-size: 0.95rem;\r\n        color: var(--st-text-muted);\r\n        line-height: 1.35;\r\n        margin: 0;\r\n    }\r\n\r\n    .st-setup-body {\r\n        width: 100%;\r\n        max-width: 620px;\r\n        margin: 0 auto;\r\n    }\r\n\r\n        .st-setup-body .st-auth-page {\r\n            min-height: auto;\r\n            padding: 0;\r\n        }\r\n\r\n        .st-setup-body .st-auth-shell {\r\n            width: 100%;\r\n            max-width: 620px;\r\n            margin: 0 auto;\r\n        }\r\n\r\n        .st-setup-body .st-auth-card {\r\n            width: 100%;\r\n            max-width: 620px;\r\n            margin: -8px auto 0; /* pull it up slightly */\r\n            padding-top: 10px;\r\n            box-sizing: border-box;\r\n        }\r\n\r\n    @media (max-width: 720px) {\r\n        .st-setup-layout {\r\n            padding: 12px 14px 14px;\r\n        }\r\n\r\n        .st-setup-header,\r\n        .st-setup-intro,\r\n        .st-setup-body,\r\n        .st-setup-body .st-auth-shell,\r\n        .st-setup-body .st-auth-card {\r\n            max-width: 100%;\r\n        }\r\n\r\n        .st-setup-intro {\r\n            margin-bottom: 8px;\r\n        }\r\n\r\n        .st-setup-body .st-auth-card {\r\n            padding-top: 12px;\r\n        }\r\n    }\r\n</style>");
    }
}
