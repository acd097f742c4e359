/*
 * Defines a routable Blazor page that renders a fixed marketing page about local licensing. The
 * page is made of a page title, head metadata, one large block of static HTML and a style block.
 * BuildRenderTree emits these in a single pass with no state, parameters or event handlers, so
 * every render produces the same tree. The render mode is chosen by a private nested attribute
 * that selects interactive server rendering, and the route attribute maps the page to its URL.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Dorderex.UI.Pages.Local;

/// <summary>
/// The route attribute makes the router pick this component for the /local-license path. The
/// attribute below it refers to the nested class at the bottom, because C# resolves an attribute
/// name by appending the Attribute suffix.
/// </summary>
[Route("/local-license")]
[LocalLicense.RenderModeInteractiveServer]
public class LocalLicense : ComponentBase
{
    /// <summary>
    /// Builds the whole UI on the builder passed in. Each Open/Add call carries a sequence number
    /// that must stay constant per call site and rise in source order, since the diffing algorithm
    /// pairs frames between renders by these numbers. Reusing or reordering them would make the
    /// renderer mismatch frames. Numbers run from 0 to 9 across the method body and both child
    /// lambdas, e.g. 2 inside the first lambda and 6 inside the second.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // PageTitle sets the browser tab title. Its text is passed as a ChildContent render
        // fragment, which is why the attribute value is a lambda rather than a string.
        __builder.OpenComponent<PageTitle>(0);
        __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
        {
            // AddContent HTML-encodes its text, so the pipe and any markup characters appear
            // literally in the title.
            __builder2.AddContent(2, "Dorderex Local License | Offline POS Licensing");
        }
        ));
        // CloseComponent must pair with the OpenComponent above, and all attributes for that
        // component have to be added between the two calls.
        __builder.CloseComponent();
        // Whitespace between the components is kept as its own markup frame. It changes nothing
        // visible but still takes a sequence number.
        __builder.AddMarkupContent(3, "\r\n\r\n");
        // HeadContent renders its child markup into the document head through the head outlet, not
        // at this position in the body. Here it supplies the meta description and the canonical
        // link.
        __builder.OpenComponent<HeadContent>(4);
        __builder.AddAttribute(5, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
        {
            // AddMarkupContent inserts the string as raw HTML without encoding. The backslash
            // escapes exist only for the C# string literal and do not appear in the output HTML.
            __builder2.AddMarkupContent(6, "<meta name=\"description\" content=\"Dorderex Local licensing for offline-first POS and inventory software. One-time local license with optional annual updates and support.\">\r\n    <link rel=\"canonical\" href=\"https://pos-site.example/local-license\">");
        }
        ));
        __builder.CloseComponent();
        __builder.AddMarkupContent(7, "\r\n\r\n");
        // The whole visible page is one static markup frame, so Blazor treats it as a single unit
        // and never diffs inside it. Changing any text, price or link means editing this string
        // while keeping its C# escapes intact. The license option cards, price labels and action
        // buttons use the local-license and license-price classes that are styled in the next
        // frame.
        __builder.AddMarkupContent(8, "<main class=\"st-marketing-page\" role=\"main\"><div class=\"st-shell st-home-stack\"><section class=\"st-section st-section-plain\"><div class=\"st-hero\"><div class=\"st-kicker\"><i class=\"bi bi-key\"></i>\r\n                    Local License\r\n                </div>\r\n\r\n                <div class=\"st-hero-grid\"><section class=\"st-hero-copy\"><h1 class=\"st-hero-title\">\r\n                            Local licensing for offline-first checkout.\r\n                        </h1>\r\n\r\n                        <p class=\"st-hero-sub\">\r\n                            Dorderex Local is intended for independent locations that want installed POS software,\r\n                            local checkout, barcode inventory, and an ownership-style license.\r\n                        </p>\r\n\r\n                        <div class=\"st-hero-actions\"><a class=\"st-btn st-btn-primary\" href=\"/download\">Download Local</a>\r\n                            <a class=\"st-btn st-btn-outline\" href=\"/support\">Contact Support</a></div></section>\r\n\r\n                    <aside class=\"st-card-strong local-license-summary\"><div class=\"st-card-title\">Local license options</div>\r\n\r\n                        <div class=\"local-license-option\"><div class=\"local-license-top\"><div><div class=\"local-license-label\">Local Basic</div>\r\n                                    <div class=\"local-license-desc\">\r\n                                        Offline-first POS for one independent location.\r\n                                    </div></div>\r\n\r\n                                <div class=\"license-price\">$999</div></div>\r\n\r\n                            <ul class=\"local-license-mini-list\"><li>POS checkout</li>\r\n                                <li>Inventory management</li>\r\n                                <li>Barcode support</li>\r\n                                <li>Offline operation</li></ul></div>\r\n\r\n                        <div class=\"st-divider\"></div>\r\n\r\n                        <div class=\"local-license-option\"><div class=\"local-license-top\"><div><div class=\"local-license-label\">Local Vendor Market</div>\n                                    <div class=\"local-license-desc\">\r\n                                        Built for flea markets, vendor malls, and shared retail.\r\n                                    </div></div>\r\n\r\n                                <div class=\"license-price\">$1,199</div></div>\r\n\r\n                            <ul class=\"local-license-mini-list\"><li>Vendor management</li>\r\n                                <li>Booth assignments</li>\r\n                                <li>Layout tools</li>\r\n                                <li>Vendor reporting</li></ul></div>\r\n\r\n                        <div class=\"st-divider\"></div>\r\n\r\n                        <div class=\"local-license-support\"><div class=\"license-price-small\">$199/year</div>\n                            <p class=\"st-card-sub\">\r\n                                Optional updates and support\r\n                            </p></div>\r\n\r\n                        <div class=\"local-license-actions\"><a class=\"st-btn st-btn-primary w-100\" href=\"/download\">\r\n                                Download Local\r\n                            </a>\r\n\r\n                            <a class=\"st-btn st-btn-outline w-100\" href=\"/pricing#local-licenses\">\r\n                                Compare Pricing\r\n                            </a></div></aside></div></div></section>\r\n\r\n        <section class=\"st-section st-section-surface\"><div class=\"st-section-head\"><div class=\"st-kicker\">What is included</div>\r\n                <h2 class=\"st-section-title\">Built for one independent local operation.</h2>\r\n                <p class=\"st-section-sub\">\r\n                    Local licensing should stay simple and easy to understand.\r\n                </p></div>\r\n\r\n            <div class=\"st-grid-3\"><article class=\"st-card-muted st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-pc-display\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Local install</div>\r\n                        <p class=\"st-card-sub\">Install and run Dorderex from a local Windows environment.</p></div></article>\r\n\r\n                <article class=\"st-card-muted st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-upc-scan\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">POS and inventory</div>\r\n                        <p class=\"st-card-sub\">Checkout, barcode scanning, products, receipts, and sales history.</p></div></article>\r\n\r\n                <article class=\"st-card-muted st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-wifi-off\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Offline-first</div>\r\n                        <p class=\"st-card-sub\">Designed for checkout when internet access is unreliable.</p></div></article></div></section>\r\n\r\n        <section class=\"st-section st-section-accent\"><div class=\"st-section-head\"><div class=\"st-kicker\">Important positioning</div>\r\n                <h2 class=\"st-section-title\">Local is not a cheaper cloud plan.</h2>\r\n                <p class=\"st-section-sub\">\r\n                    Local is for independent local operation. Cloud is for hosted access, vendor portals, public pages, and connected workflows.\r\n                </p></div>\r\n\r\n            <div class=\"st-grid-2\"><article class=\"st-card-flat\"><div class=\"st-card-title\">Choose Local when you need:</div>\r\n                    <ul class=\"st-feature-list mt-3\"><li><span class=\"st-icon-box\"><i class=\"bi bi-check2\"></i></span><span><b>Offline-first checkout</b><small>Dependable on-site operation.</small></span></li>\r\n                        <li><span class=\"st-icon-box\"><i class=\"bi bi-check2\"></i></span><span><b>Installed software</b><small>Run on your local Windows setup.</small></span></li>\r\n                        <li><span class=\"st-icon-box\"><i class=\"bi bi-check2\"></i></span><span><b>Single-location use</b><small>Best for one local operation.</small></span></li></ul></article>\r\n\r\n                <article class=\"st-card-flat\"><div class=\"st-card-title\">Choose Cloud when you need:</div>\r\n                    <ul class=\"st-feature-list mt-3\"><li><span class=\"st-icon-box\"><i class=\"bi bi-check2\"></i></span><span><b>Remote access</b><small>Access through the web.</small></span></li>\r\n                        <li><span class=\"st-icon-box\"><i class=\"bi bi-check2\"></i></span><span><b>Vendor portals</b><small>Let vendors access supported features.</small></span></li>\r\n                        <li><span class=\"st-icon-box\"><i class=\"bi bi-check2\"></i></span><span><b>Public pages</b><small>Market-facing online pages on supported plans.</small></span></li></ul></article></div></section></div></main>\r\n\r\n");
        // The inline style block is emitted into the body on each render. Its selectors are global
        // rather than scoped to this component, so they apply to any element on the page that has
        // these class names. For .license-price and .license-price-small, the second rule of each
        // pair comes later, so under the CSS cascade its font-size wins. For example,
        // .license-price ends at clamp(2rem, 4vw, 3rem), while margin-top: 18px survives from the
        // first rule because the second rule does not set it. At widths up to 767.98px, the media
        // query stacks .local-license-top vertically, so each price drops below its label.
        __builder.AddMarkupContent(9, "<style>\r\n    .license-price {\r\n        color: #fff;\r\n        font-size: clamp(2.4rem, 6vw, 4rem);\r\n        font-weight: 950;\r\n        letter-spacing: -.05em;\r\n        line-height: 1;\r\n        margin-top: 18px;\r\n    }\r\n\r\n    .license-price-small {\r\n        color: #fff;\r\n        font-size: clamp(1.8rem, 4vw, 2.5rem);\r\n        font-weight: 950;\r\n        letter-spacing: -.04em;\r\n        line-height: 1;\r\n    }\r\n\r\n    .license-price {\r\n        color: #fff;\r\n        font-size: clamp(2rem, 4vw, 3rem);\r\n        font-weight: 950;\r\n        letter-spacing: -.05em;\r\n        line-height: 1;\r\n    }\r\n\r\n    .license-price-small {\r\n        color: #fff;\r\n        font-size: clamp(1.5rem, 3vw, 2rem);\r\n        font-weight: 950;\r\n        letter-spacing: -.04em;\r\n        line-height: 1;\r\n    }\r\n\r\n    .local-license-summary {\r\n        display: flex;\r\n        flex-direction: column;\r\n        gap: 18px;\r\n    }\r\n\r\n    .local-license-option {\r\n        display: flex;\r\n        flex-direction: column;\r\n        gap: 14px;\r\n    }\r\n\r\n    .local-license-top {\r\n        display: flex;\r\n        align-items: flex-start;\r\n        justify-content: space-between;\r\n        gap: 18px;\r\n    }\r\n\r\n    .local-license-label {\r\n        color: #fff;\r\n        font-size: 1.15rem;\r\n        font-weight: 950;\r\n        letter-spacing: -.03em;\r\n    }\r\n\r\n    .local-license-desc {\r\n        margin-top: 6px;\r\n        color: rgba(226,232,240,.72);\r\n        line-height: 1.5;\r\n        font-size: .95rem;\r\n    }\r\n\r\n    .local-license-mini-list {\r\n        list-style: none;\r\n        margin: 0;\r\n        padding: 0;\r\n        display: grid;\r\n        gap: 8px;\r\n    }\r\n\r\n        .local-license-mini-list li {\r\n            position: relative;\r\n            padding-left: 22px;\r\n            color: rgba(226,232,240,.78);\r\n            font-weight: 760;\r\n            line-height: 1.45;\r\n        }\r\n\r\n            .local-license-mini-list li::before {\r\n                content: \"?\";\r\n                position: absolute;\r\n                left: 0;\r\n                top: 0;\r\n                color: #86efac;\r\n                font-weight: 950;\r\n            }\r\n\r\n    .local-license-support {\r\n        display: flex;\r\n        flex-direction: column;\r\n        gap: 6px;\r\n    }\r\n\r\n    .local-license-actions {\r\n        display: grid;\r\n        gap: 10px;\r\n    }\r\n\r\n    @media (max-width: 767.98px) {\r\n        .local-license-top {\r\n            flex-direction: column;\r\n        }\r\n    }\r\n</style>");
    }

    /// <summary>
    /// This nested attribute sets the page's render mode. RenderModeAttribute requires an override
    /// of Mode, and making the class private and sealed limits its use to this page.
    /// </summary>
    private sealed class RenderModeInteractiveServerAttribute : RenderModeAttribute
    {
        /// <summary>
        /// InteractiveServer runs the component on the server and sends UI updates over a live
        /// connection after prerendering. Because the page has no handlers, this setting affects
        /// only how the page is hosted, not what it shows.
        /// </summary>
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }
}
