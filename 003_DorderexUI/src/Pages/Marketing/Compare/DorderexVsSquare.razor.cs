/*
 * Renders the public comparison page between Dorderex and Square, with the same layout as the
 * Shopify POS page. It writes a PageTitle, a main element with four fixed HTML sections, a
 * call-to-action panel and a trailing style block for the comparison table. Rendering is one
 * synchronous pass with no lifecycle overrides, so the page has no loading state. The injected
 * IAppMode is the only input: when IsLocal is true, the second action points to a local download
 * start page instead of a hosted signup link.
 */
#pragma warning disable 1591

namespace Dorderex.UI.Pages.Marketing.Compare
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Dorderex.Core.AppMode;

    /// <summary>
    /// This literal path has no parameters, so the page renders the same content for every visit
    /// except for the IsLocal switch.
    /// </summary>
    [Route("/compare/dorderex-vs-square")]
    public class DorderexVsSquare : ComponentBase
    {
        /// <summary>
        /// The framework sets this property before the first render. The null! initializer exists
        /// only for nullable analysis, and an unregistered IAppMode makes component creation fail.
        /// </summary>
        [Inject]
        private IAppMode AppMode { get; set; } = null!;
        /// <summary>
        /// Sequence numbers are fixed literals, 0 through 22, that rise in source order so the
        /// renderer can pair frames across renders. Adding a frame means giving it a new number in
        /// order, never a computed or repeated one.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<PageTitle>(0);
            // The title text is passed to PageTitle as its ChildContent fragment on a separate
            // builder, and it becomes the browser tab title.
            __builder.AddAttribute(1, "ChildContent", (RenderFragment)((__builder2) =>
            {
                __builder2.AddContent(2, "Dorderex vs Square | Dorderex");
            }
            ));
            __builder.CloseComponent();
            // Line breaks only, with no effect on layout.
            __builder.AddMarkupContent(3, "\r\n\r\n");
            // main and the st-shell div are opened as elements because the conditional CTA lies
            // inside them. Everything fixed between them is emitted as single raw markup blocks.
            __builder.OpenElement(4, "main");
            __builder.AddAttribute(5, "class", "st-marketing-page");
            __builder.AddAttribute(6, "role", "main");
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "st-shell st-home-stack");
            // Markup blocks go into the page as unencoded HTML and are diffed as one unit. Edit
            // them as HTML strings, keeping escaped quotes and line breaks intact. The hero links
            // to /compare, /pricing and /features.
            __builder.AddMarkupContent(9, "<section class=\"st-section st-section-plain\"><div class=\"st-hero\"><div class=\"st-kicker\"><i class=\"bi bi-lightning-charge-fill\"></i>\r\n                    Vendor-ready retail system\r\n                </div>\r\n\r\n                <div class=\"st-hero-grid\"><section class=\"st-hero-copy\"><h1 class=\"st-hero-title\">\r\n                            Compare Dorderex and Square. Keep checkout fast and workflows flexible.\r\n                        </h1>\r\n\r\n                        <p class=\"st-hero-sub\">\r\n                            Dorderex is built for flea markets, vendor malls, pop-up shops, and independent retailers\r\n                            that need fast checkout, barcode inventory, vendor workflows, offline-first selling,\r\n                            and flexible local or cloud setup.\r\n                        </p>\r\n\r\n                        <div class=\"st-hero-actions\"><a class=\"st-btn st-btn-outline\" href=\"/compare\">Back to Compare</a>\r\n                            <a class=\"st-btn st-btn-primary\" href=\"/pricing\">See Dorderex Pricing</a>\r\n                            <a class=\"st-btn st-btn-outline\" href=\"/features\">Explore Features</a></div>\r\n\r\n                        <div class=\"st-hero-mini-grid\"><div class=\"st-hero-mini\"><i class=\"bi bi-lightning-charge\"></i>\r\n                                <span>Fast checkout</span></div>\r\n\r\n                            <div class=\"st-hero-mini\"><i class=\"bi bi-shop\"></i>\r\n                                <span>Vendor support</span></div>\r\n\r\n                            <div class=\"st-hero-mini\"><i class=\"bi bi-grid-3x3-gap\"></i>\r\n                                <span>POS comparison</span></div></div></section>\r\n\r\n                    <aside class=\"st-card-strong st-proof-list-card\"><div class=\"st-card-head\"><div class=\"st-card-title\">Quick takeaway</div>\r\n                            <div class=\"st-card-sub\">\r\n                                Square is stronger for payment processing. Dorderex focuses on fast checkout, inventory, and flexible workflows.\r\n                            </div></div>\r\n\r\n                        <ul class=\"st-feature-list\"><li><span class=\"st-icon-box\"><i class=\"bi bi-credit-card\"></i></span>\r\n                                <span><b>Square is payments-led</b>\r\n                                    <small>Best when quick onboarding and integrated payments are the main priority.</small></span></li>\r\n\r\n                            <li><span class=\"st-icon-box\"><i class=\"bi bi-box-seam\"></i></span>\r\n                                <span><b>Dorderex is workflow-led</b>\r\n                                    <small>Better when inventory, barcode checkout, and control matter more.</small></span></li>\r\n\r\n                            <li><span class=\"st-icon-box\"><i class=\"bi bi-wifi-off\"></i></span>\r\n                                <span><b>Built for offline reliability</b>\r\n                                    <small>Designed for retail environments where internet access is not guaranteed.</small></span></li>\r\n\r\n                            <li><span class=\"st-icon-box\"><i class=\"bi bi-bullseye\"></i></span>\r\n                                <span><b>Best fit</b>\r\n                                    <small>Retailers who want a system shaped around how they operate.</small></span></li></ul></aside></div></div></section>\r\n\r\n        \r\n        ");
            __builder.AddMarkupContent(10, "<section class=\"st-section st-section-accent\"><div class=\"st-section-head\"><div class=\"st-kicker\">Best for</div>\r\n                <h2 class=\"st-section-title\">Who each one fits best.</h2>\r\n                <p class=\"st-section-sub\">\r\n                    Square and Dorderex both support in-person selling, but they are built around different priorities:\r\n                    quick payments-first setup versus flexible retail workflow control.\r\n                </p></div>\r\n\r\n            <div class=\"st-grid-2\"><article class=\"st-card-muted st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-credit-card\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Choose Square if</div>\r\n                        <p class=\"st-card-sub\">\r\n                            You want fast onboarding, simple setup, built-in payments, and a general-purpose\r\n                            selling tool centered around the Square ecosystem.\r\n                        </p></div></article>\r\n\r\n                <article class=\"st-card-accent st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-stars\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Choose Dorderex if</div>\r\n                        <p class=\"st-card-sub\">\r\n                            You want barcode-driven retail workflow, local reliability, inventory control,\r\n                            vendor-ready tools, and more flexibility outside a locked payments ecosystem.\r\n                        </p></div></article></div></section>\r\n\r\n        \r\n        ");
            // The three-column table uses the cv-table-wrap and cv-table classes from the style
            // block at sequence 22. The class names here and there must stay in step.
            __builder.AddMarkupContent(11, "<section class=\"st-section st-section-surface\"><div class=\"st-section-head\"><div class=\"st-kicker\">Feature comparison</div>\r\n                <h2 class=\"st-section-title\">How Dorderex compares to Square.</h2>\r\n                <p class=\"st-section-sub\">\r\n                    Use this as a practical comparison of payment approach, retail workflow, offline flexibility,\r\n                    and long-term operating style.\r\n                </p></div>\r\n\r\n            <div class=\"cv-table-wrap\"><table class=\"cv-table\"><thead><tr><th>Category</th>\r\n                            <th>Dorderex</th>\r\n                            <th>Square</th></tr></thead>\r\n                    <tbody><tr><td>Primary model</td>\r\n                            <td>Software-led retail POS with local and offline-first flexibility</td>\r\n                            <td>Cloud-connected POS with integrated payments</td></tr>\r\n                        <tr><td>Payment approach</td>\r\n                            <td>More flexible setup options</td>\r\n                            <td>Centered on the Square payments ecosystem</td></tr>\r\n                        <tr><td>Operational focus</td>\r\n                            <td>Barcode checkout, inventory control, vendor-ready workflows</td>\r\n                            <td>Fast setup and general-purpose selling tools</td></tr>\r\n                        <tr><td>Offline-first approach</td>\r\n                            <td>Built around local-first and more flexible day-to-day retail operation</td>\r\n                            <td>Limited offline support with more sync constraints</td></tr>\r\n                        <tr><td>Best fit</td>\r\n                            <td>Businesses wanting adaptability, inventory control, and retail workflow depth</td>\r\n                            <td>Businesses wanting simplicity, speed, and payments integration</td></tr>\r\n                        <tr><td>Long-term style</td>\r\n                            <td>Flexible and configurable</td>\r\n                            <td>More tied to one vendor ecosystem</td></tr></tbody></table></div></section>\r\n\r\n        \r\n        ");
            __builder.AddMarkupContent(12, "<section class=\"st-section st-section-dark\"><div class=\"st-section-head\"><div class=\"st-kicker\">Quick take</div>\r\n                <h2 class=\"st-section-title\">The practical difference.</h2>\r\n                <p class=\"st-section-sub\">\r\n                    Choose based on whether you want payments-first simplicity or software flexibility and retail-first control.\r\n                </p></div>\r\n\r\n            <div class=\"st-grid-3\"><article class=\"st-card-accent st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-box-seam\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Why choose Dorderex</div>\r\n                        <p class=\"st-card-sub\">\r\n                            Better for businesses that want barcode inventory, structured retail workflow,\r\n                            and offline-first selling.\r\n                        </p></div></article>\r\n\r\n                <article class=\"st-card-muted st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-credit-card\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Why choose Square</div>\r\n                        <p class=\"st-card-sub\">\r\n                            Better for businesses that prefer fast onboarding, simple setup,\r\n                            and tightly integrated payments.\r\n                        </p></div></article>\r\n\r\n                <article class=\"st-card-muted st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-shop\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Bottom line</div>\r\n                        <p class=\"st-card-sub\">\r\n                            Square is payments-first. Dorderex is retail-workflow-first.\r\n                        </p></div></article></div></section>\r\n\r\n        \r\n        ");
            // The CTA section and action div stay open as elements so the mode-dependent button
            // can be added inside them after the fixed Pricing link.
            __builder.OpenElement(13, "section");
            __builder.AddAttribute(14, "class", "st-cta-panel");
            __builder.AddMarkupContent(15, "<div><div class=\"st-cta-title\">Want a POS built for real retail workflows?</div>\r\n                <div class=\"st-cta-sub\">\r\n                    Explore Dorderex pricing, features, and deployment options to see what fits your business best.\r\n                </div></div>\r\n\r\n            ");
            __builder.OpenElement(16, "div");
            __builder.AddAttribute(17, "class", "st-cta-actions");
            __builder.AddMarkupContent(18, "<a class=\"st-btn st-btn-primary\" href=\"/pricing\">Pricing</a>");
            // When not local, a Start Growth link sends the visitor to /pricing with intent, plan
            // and returnUrl query values. When local, sequence 20 emits a link to
            // /download/local/start. Each render emits exactly one of the two frames, so switching
            // modes swaps the whole button.
            if (!AppMode.IsLocal)
            {
                __builder.AddMarkupContent(19, "<a class=\"st-btn st-btn-outline\" href=\"/pricing?intent=signup&plan=growth&returnUrl=/pos\">\r\n                        Start Growth\r\n                    </a>");
            }
            else
            {
                // Unlike the Shopify POS page, which falls back to Features, the local-mode button
                // here leads to the local download start page.
                __builder.AddMarkupContent(20, "<a class=\"st-btn st-btn-outline\" href=\"/download/local/start\">\r\n                        Download Local\r\n                    </a>");
            }
            // These close, in order, the st-cta-actions div, the st-cta-panel section, the
            // st-shell div and main. Each must match the Open calls above at the same depth, or
            // the style block and later content end up nested in the wrong parent.
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            // Line breaks between main and the style block.
            __builder.AddMarkupContent(21, "\r\n\r\n");
            // The style element follows main, but its rules reach every .cv-table in the document
            // while the page is shown. The 760px minimum width combined with overflow-x auto on
            // the wrapper makes narrower screens scroll the table sideways. For example, a
            // 375px-wide view keeps all three 760px-wide columns readable and scrollable inside
            // the rounded wrapper. The last-row rule removes the bottom cell border so it does not
            // sit on top of the table's own border.
            __builder.AddMarkupContent(22, "<style>\r\n    .cv-table-wrap {\r\n        width: 100%;\r\n        overflow-x: auto;\r\n        border-radius: 18px;\r\n    }\r\n\r\n    .cv-table {\r\n        width: 100%;\r\n        min-width: 760px;\r\n        border-collapse: separate;\r\n        border-spacing: 0;\r\n        overflow: hidden;\r\n        border: 1px solid rgba(255,255,255,.10);\r\n        border-radius: 18px;\r\n        background: rgba(255,255,255,.03);\r\n    }\r\n\r\n        .cv-table th,\r\n        .cv-table td {\r\n            padding: 14px 16px;\r\n            border-bottom: 1px solid rgba(255,255,255,.10);\r\n            text-align: left;\r\n            vertical-align: top;\r\n        }\r\n\r\n        .cv-table th {\r\n            color: #fff;\r\n            font-weight: 900;\r\n            background: rgba(255,255,255,.08);\r\n        }\r\n\r\n        .cv-table td {\r\n            color: rgba(234,242,255,.74);\r\n            font-weight: 750;\r\n            line-height: 1.5;\r\n            background: rgba(255,255,255,.025);\r\n        }\r\n\r\n        .cv-table tr:last-child td {\r\n            border-bottom: 0;\r\n        }\r\n</style>");
        }
    }
}
#pragma warning restore 1591
