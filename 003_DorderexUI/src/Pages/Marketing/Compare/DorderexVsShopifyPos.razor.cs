/*
 * Renders the public comparison page between Dorderex and Shopify POS at a fixed route.
 * BuildRenderTree writes everything in one pass: a PageTitle component, then a main element
 * holding four fixed HTML sections (hero, fit cards, comparison table, quick take), then a
 * call-to-action panel, then a style block for the table. The only runtime input is the injected
 * IAppMode, whose IsLocal flag is read on every render and picks the second call-to-action button.
 * Elements are opened and closed in strict nesting order, so each Open call needs its matching
 * Close at the same depth.
 */
#pragma warning disable 1591

namespace Dorderex.UI.Pages.Marketing.Compare
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Dorderex.Core.AppMode;

    /// <summary>
    /// The router matches this literal path only, and it has no route parameters, so no component
    /// state comes from the URL.
    /// </summary>
    [Route("/compare/dorderex-vs-shopify-pos")]
    public class DorderexVsShopifyPos : ComponentBase
    {
        /// <summary>
        /// Dependency injection fills this property after construction and before any render, so
        /// BuildRenderTree can read it directly. The null! initializer only silences nullable
        /// warnings, and the property would still be null if read in a constructor. If no IAppMode
        /// service is registered, creating the component fails instead of rendering with a null
        /// value.
        /// </summary>
        [Inject]
        private IAppMode AppMode { get; set; } = null!;
        /// <summary>
        /// Each frame carries a literal sequence number that the renderer uses to pair frames
        /// between renders. The numbers rise in source order from 0 to 22, including both arms of
        /// the IsLocal branch. They must not be computed or reused, or diffing matches the wrong
        /// frames.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<PageTitle>(0);
            // PageTitle receives its text as a ChildContent fragment. The lambda writes into its
            // own builder, and the text becomes the browser tab title while this page is shown.
            __builder.AddAttribute(1, "ChildContent", (RenderFragment)((__builder2) =>
            {
                __builder2.AddContent(2, "Dorderex vs Shopify POS | Dorderex");
            }
            ));
            __builder.CloseComponent();
            // Holds only line breaks between the title component and main, and it does not affect
            // layout.
            __builder.AddMarkupContent(3, "\r\n\r\n");
            // main and the shell div are built as real elements, not markup strings, because they
            // stay open around the CTA panel, whose content changes with IsLocal. Their fixed
            // children are emitted as whole markup blocks.
            __builder.OpenElement(4, "main");
            __builder.AddAttribute(5, "class", "st-marketing-page");
            __builder.AddAttribute(6, "role", "main");
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "st-shell st-home-stack");
            // A markup block is inserted as raw HTML without encoding, and diffing treats it as
            // one unit. To change the copy, edit the escaped HTML string itself, keeping its
            // quotes and line breaks valid. The hero's three links go to /compare, /pricing and
            // /features.
            __builder.AddMarkupContent(9, "<section class=\"st-section st-section-plain\"><div class=\"st-hero\"><div class=\"st-kicker\"><i class=\"bi bi-lightning-charge-fill\"></i>\r\n                    Vendor-ready retail system\r\n                </div>\r\n\r\n                <div class=\"st-hero-grid\"><section class=\"st-hero-copy\"><h1 class=\"st-hero-title\">\r\n                            Compare Dorderex and Shopify POS. Keep checkout fast and workflows flexible.\r\n                        </h1>\r\n\r\n                        <p class=\"st-hero-sub\">\r\n                            Dorderex is built for flea markets, vendor malls, pop-up shops, and independent retailers\r\n                            that need fast checkout, barcode inventory, vendor workflows, offline-first selling,\r\n                            and flexible local or cloud setup.\r\n                        </p>\r\n\r\n                        <div class=\"st-hero-actions\"><a class=\"st-btn st-btn-outline\" href=\"/compare\">Back to Compare</a>\r\n                            <a class=\"st-btn st-btn-primary\" href=\"/pricing\">See Dorderex Pricing</a>\r\n                            <a class=\"st-btn st-btn-outline\" href=\"/features\">Explore Features</a></div>\r\n\r\n                        <div class=\"st-hero-mini-grid\"><div class=\"st-hero-mini\"><i class=\"bi bi-lightning-charge\"></i>\r\n                                <span>Fast checkout</span></div>\r\n\r\n                            <div class=\"st-hero-mini\"><i class=\"bi bi-shop\"></i>\r\n                                <span>Vendor support</span></div>\r\n\r\n                            <div class=\"st-hero-mini\"><i class=\"bi bi-grid-3x3-gap\"></i>\r\n                                <span>POS comparison</span></div></div></section>\r\n\r\n                    <aside class=\"st-card-strong st-proof-list-card\"><div class=\"st-card-head\"><div class=\"st-card-title\">Quick takeaway</div>\r\n                            <div class=\"st-card-sub\">\r\n                                Shopify is stronger for ecommerce platforms. Dorderex focuses on fast checkout, inventory, and flexible workflows.\r\n                            </div></div>\r\n\r\n                        <ul class=\"st-feature-list\"><li><span class=\"st-icon-box\"><i class=\"bi bi-bag\"></i></span>\r\n                                <span><b>Shopify is commerce-led</b>\r\n                                    <small>Best when online selling and Shopify operations are already central.</small></span></li>\r\n\r\n                            <li><span class=\"st-icon-box\"><i class=\"bi bi-shop\"></i></span>\r\n                                <span><b>Dorderex is retail-floor led</b>\r\n                                    <small>Better when in-person checkout, stock control, and speed matter most.</small></span></li>\r\n\r\n                            <li><span class=\"st-icon-box\"><i class=\"bi bi-upc-scan\"></i></span>\r\n                                <span><b>Built for barcode workflows</b>\r\n                                    <small>Use scanning, product lookup, labels, and inventory reporting.</small></span></li>\r\n\r\n                            <li><span class=\"st-icon-box\"><i class=\"bi bi-bullseye\"></i></span>\r\n                                <span><b>Best fit</b>\r\n                                    <small>Retailers who want a dedicated POS instead of a broader ecommerce platform.</small></span></li></ul></aside></div></div></section>\r\n\r\n        \r\n        ");
            __builder.AddMarkupContent(10, "<section class=\"st-section st-section-accent\"><div class=\"st-section-head\"><div class=\"st-kicker\">Best for</div>\r\n                <h2 class=\"st-section-title\">Who each one fits best.</h2>\r\n                <p class=\"st-section-sub\">\r\n                    Shopify POS and Dorderex both support in-person selling, but they are built around different priorities:\r\n                    ecommerce platform alignment versus flexible retail-floor operations.\r\n                </p></div>\r\n\r\n            <div class=\"st-grid-2\"><article class=\"st-card-muted st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-bag-check\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Choose Shopify POS if</div>\r\n                        <p class=\"st-card-sub\">\r\n                            Your business already runs on Shopify and you want your in-person sales connected\r\n                            closely to Shopify catalog, orders, channels, and ecommerce workflows.\r\n                        </p></div></article>\r\n\r\n                <article class=\"st-card-accent st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-stars\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Choose Dorderex if</div>\r\n                        <p class=\"st-card-sub\">\r\n                            You want retail flexibility, barcode-driven inventory, vendor-ready workflows,\r\n                            offline-first operation, and a POS built around how you sell day to day.\r\n                        </p></div></article></div></section>\r\n\r\n        \r\n        ");
            // The table depends on the cv-table-wrap and cv-table classes defined in the style
            // block at the end of this method. Renaming a class here without renaming it there
            // removes the table's borders, padding and horizontal scrolling.
            __builder.AddMarkupContent(11, "<section class=\"st-section st-section-surface\"><div class=\"st-section-head\"><div class=\"st-kicker\">Feature comparison</div>\r\n                <h2 class=\"st-section-title\">How Dorderex compares to Shopify POS.</h2>\r\n                <p class=\"st-section-sub\">\r\n                    Use this as a practical comparison of setup model, platform approach, workflow focus, and long-term fit.\r\n                </p></div>\r\n\r\n            <div class=\"cv-table-wrap\"><table class=\"cv-table\"><thead><tr><th>Category</th>\r\n                            <th>Dorderex</th>\r\n                            <th>Shopify POS</th></tr></thead>\r\n                    <tbody><tr><td>Primary model</td>\r\n                            <td>Software-led retail POS with local and offline-first flexibility</td>\r\n                            <td>POS tied into a broader Shopify commerce ecosystem</td></tr>\r\n                        <tr><td>Platform approach</td>\r\n                            <td>Built around in-store retail workflow and POS control</td>\r\n                            <td>Built to extend the Shopify ecommerce platform into in-person selling</td></tr>\r\n                        <tr><td>Operational focus</td>\r\n                            <td>Barcode checkout, inventory control, vendor-ready workflows</td>\r\n                            <td>Omnichannel selling tied to Shopify catalog, orders, and channels</td></tr>\r\n                        <tr><td>Offline-first approach</td>\r\n                            <td>Built around local-first and more flexible day-to-day retail operation</td>\r\n                            <td>More dependent on the broader Shopify platform structure</td></tr>\r\n                        <tr><td>Best fit</td>\r\n                            <td>Businesses wanting adaptability, inventory control, and retail workflow flexibility</td>\r\n                            <td>Businesses already committed to Shopify for ecommerce and operations</td></tr>\r\n                        <tr><td>Long-term style</td>\r\n                            <td>Flexible and configurable</td>\r\n                            <td>Structured around the Shopify ecosystem</td></tr></tbody></table></div></section>\r\n\r\n        \r\n        ");
            __builder.AddMarkupContent(12, "<section class=\"st-section st-section-dark\"><div class=\"st-section-head\"><div class=\"st-kicker\">Quick take</div>\r\n                <h2 class=\"st-section-title\">The practical difference.</h2>\r\n                <p class=\"st-section-sub\">\r\n                    Choose based on whether you want ecommerce-platform alignment or a more flexible retail-first POS system.\r\n                </p></div>\r\n\r\n            <div class=\"st-grid-3\"><article class=\"st-card-accent st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-lightning-charge\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Why choose Dorderex</div>\r\n                        <p class=\"st-card-sub\">\r\n                            Better for retailers that want control, flexibility, inventory depth,\r\n                            and a POS built around the sales floor.\r\n                        </p></div></article>\r\n\r\n                <article class=\"st-card-muted st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-cart\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Why choose Shopify POS</div>\r\n                        <p class=\"st-card-sub\">\r\n                            Better for businesses that want their POS experience closely tied\r\n                            to Shopify’s larger commerce platform.\r\n                        </p></div></article>\r\n\r\n                <article class=\"st-card-muted st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-shop\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Bottom line</div>\r\n                        <p class=\"st-card-sub\">\r\n                            Shopify POS extends Shopify commerce. Dorderex is built for practical retail-floor operations.\r\n                        </p></div></article></div></section>\r\n\r\n        \r\n        ");
            // The CTA section and its action div are opened as elements because the second button
            // varies. The Pricing link at sequence 18 is rendered first in both modes.
            __builder.OpenElement(13, "section");
            __builder.AddAttribute(14, "class", "st-cta-panel");
            __builder.AddMarkupContent(15, "<div><div class=\"st-cta-title\">Need a more flexible retail POS setup?</div>\r\n                <div class=\"st-cta-sub\">\r\n                    Explore Dorderex pricing, features, and deployment options to see what fits your business best.\r\n                </div></div>\r\n\r\n            ");
            __builder.OpenElement(16, "div");
            __builder.AddAttribute(17, "class", "st-cta-actions");
            __builder.AddMarkupContent(18, "<a class=\"st-btn st-btn-primary\" href=\"/pricing\">Pricing</a>");
            // In hosted mode (IsLocal false), the second button is a Start Growth link to /pricing
            // carrying intent, plan and returnUrl query values. Only one of sequences 19 and 20 is
            // emitted per render, so a mode change replaces the button instead of patching its
            // text.
            if (!AppMode.IsLocal)
            {
                __builder.AddMarkupContent(19, "<a class=\"st-btn st-btn-outline\" href=\"/pricing?intent=signup&plan=growth&returnUrl=/pos\">\r\n                        Start Growth\r\n                    </a>");
            }
            else
            {
                // In local mode, the signup link gives way to a plain Features link, the same
                // target as the hero's Explore Features button.
                __builder.AddMarkupContent(20, "<a class=\"st-btn st-btn-outline\" href=\"/features\">Features</a>");
            }
            // These four closes end, in order, the st-cta-actions div, the st-cta-panel section,
            // the st-shell div and main. Dropping or reordering one leaves the tree unbalanced and
            // nests the style block in the wrong parent.
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            // Only line breaks separate main from the style block.
            __builder.AddMarkupContent(21, "\r\n\r\n");
            // The style element sits after main, yet its rules apply to every .cv-table in the
            // document while this page is shown. min-width 760px together with overflow-x auto on
            // the wrapper means that on a 375px-wide viewport the table keeps its 760px width and
            // scrolls sideways inside the rounded wrapper, instead of squeezing its three columns.
            // The last-row rule removes the bottom border so it does not double the table's outer
            // border.
            __builder.AddMarkupContent(22, "<style>\r\n    .cv-table-wrap {\r\n        width: 100%;\r\n        overflow-x: auto;\r\n        border-radius: 18px;\r\n    }\r\n\r\n    .cv-table {\r\n        width: 100%;\r\n        min-width: 760px;\r\n        border-collapse: separate;\r\n        border-spacing: 0;\r\n        overflow: hidden;\r\n        border: 1px solid rgba(255,255,255,.10);\r\n        border-radius: 18px;\r\n        background: rgba(255,255,255,.03);\r\n    }\r\n\r\n        .cv-table th,\r\n        .cv-table td {\r\n            padding: 14px 16px;\r\n            border-bottom: 1px solid rgba(255,255,255,.10);\r\n            text-align: left;\r\n            vertical-align: top;\r\n        }\r\n\r\n        .cv-table th {\r\n            color: #fff;\r\n            font-weight: 900;\r\n            background: rgba(255,255,255,.08);\r\n        }\r\n\r\n        .cv-table td {\r\n            color: rgba(234,242,255,.74);\r\n            font-weight: 750;\r\n            line-height: 1.5;\r\n            background: rgba(255,255,255,.025);\r\n        }\r\n\r\n        .cv-table tr:last-child td {\r\n            border-bottom: 0;\r\n        }\r\n</style>");
        }
    }
}
#pragma warning restore 1591
