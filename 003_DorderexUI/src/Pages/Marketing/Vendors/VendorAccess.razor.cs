/*
 * Renders a static marketing page about vendor access at a fixed route, built entirely from
 * constant strings. BuildRenderTree sets the browser title through PageTitle, pushes a meta
 * description and canonical link into the document head through HeadContent, and then emits the
 * page body and its style block as raw markup. None of the output depends on component state or
 * parameters, so every render produces the same frames.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Dorderex.Core.AppMode;

namespace Dorderex.UI.Pages.Marketing.Vendors
{
    /// <summary>
    /// Blazor's router matches this exact path to the component; no route parameters are declared,
    /// so BuildRenderTree receives no per-request input.
    /// </summary>
    [Route("/vendor-access")]
    public class VendorAccess : ComponentBase
    {
        /// <summary>
        /// Passed as plain text content into PageTitle, so the renderer HTML-encodes it rather than
        /// treating it as markup.
        /// </summary>
        private const string PageTitleText = "Vendor Access | Dorderex";

        /// <summary>
        /// Inserted as raw markup inside HeadContent, so it is not encoded and must already be
        /// well-formed HTML; the embedded quotes are escaped only for the C# string literal.
        /// </summary>
        private const string HeadMarkup = "<meta name=\"description\" content=\"See what vendors can access in Dorderex, including products, sales visibility, assigned spaces, public profile tools, and optional website or online store upgrades.\">\n    <link rel=\"canonical\" href=\"https://dorderex.com/vendor-access\">";

        /// <summary>
        /// The whole body is a single markup frame, so Blazor treats it as one opaque block and
        /// never diffs the elements inside it; editing the page means editing this string. Its
        /// links are root-relative paths resolved against the site's base address.
        /// </summary>
        private const string PageMarkup = "<main class=\"sx-vguide-page\" role=\"main\"><section class=\"sx-vguide-hero\"><div class=\"sx-vguide-shell\"><div class=\"sx-vguide-grid\"><section class=\"sx-vguide-copy\"><div class=\"sx-vguide-kicker\"><i class=\"bi bi-person-check\"></i> Vendor Access</div>\n                    <h1>What vendors can do inside Dorderex.</h1>\n                    <p>\n                        Give vendors useful access to products, sales activity, assigned spaces, and public-facing tools while owners keep control over the market workspace.\n                    </p>\n                    <div class=\"sx-vguide-actions\"><a class=\"sx-vguide-btn sx-vguide-btn-primary\" href=\"/vendor-portal\">Vendor Portal</a>\n                        <a class=\"sx-vguide-btn sx-vguide-btn-secondary\" href=\"/pricing#vendor-online-store\">Website Upgrades</a></div></section>\n\n                <aside class=\"sx-vguide-panel\"><div class=\"sx-vguide-panel-title\">Access stays owner-controlled</div>\n                    <ul><li>Owners invite vendors and manage account access.</li>\n                        <li>Vendor records stay tied to locations, products, and sales.</li>\n                        <li>Public profile, website, and store options can grow over time.</li></ul></aside></div></div></section>\n\n    <section class=\"sx-vguide-section\"><div class=\"sx-vguide-shell\"><div class=\"sx-vguide-card-grid\"><article class=\"sx-vguide-card\"><i class=\"bi bi-box-seam\"></i>\n                    <h2>Products and inventory</h2>\n                    <p>Vendors can maintain product details, pricing, photos, active status, and public visibility for their own items.</p></article>\n\n                <article class=\"sx-vguide-card\"><i class=\"bi bi-receipt\"></i>\n                    <h2>Sales visibility</h2>\n                    <p>Vendors can review activity tied to their products so owners field fewer manual sales update requests.</p></article>\n\n                <article class=\"sx-vguide-card\"><i class=\"bi bi-geo-alt\"></i>\n                    <h2>Assigned spaces</h2>\n                    <p>Products can stay connected to booths, shelves, cases, walls, or other vendor selling locations.</p></article>\n\n                <article class=\"sx-vguide-card\"><i class=\"bi bi-globe2\"></i>\n                    <h2>Public profile</h2>\n                    <p>Approved vendors can show a logo, banner, description, links, contact details, and optional public products.</p></article>\n\n                <article class=\"sx-vguide-card\"><i class=\"bi bi-window-sidebar\"></i>\n                    <h2>Website upgrade</h2>\n                    <p>Vendors who want a dedicated web presence can upgrade from the vendor portal after they have access.</p></article>\n\n                <article class=\"sx-vguide-card\"><i class=\"bi bi-bag-check\"></i>\n                    <h2>Online store upgrade</h2>\n                    <p>Online store checkout is coming soon for vendors who need product presentation and online selling.</p></article></div></div></section>\n\n    <section class=\"sx-vguide-cta\"><div class=\"sx-vguide-shell\"><div class=\"sx-vguide-cta-card\"><div><div class=\"sx-vguide-kicker\"><i class=\"bi bi-diagram-3\"></i> Suggested path</div>\n                    <h2>Start with vendor portal access, then let vendors upgrade when they are ready.</h2>\n                    <p>Vendor access is the foundation. Public profiles and vendor websites build on top of that account relationship, with online stores coming soon.</p></div>\n                <div class=\"sx-vguide-actions\"><a class=\"sx-vguide-btn sx-vguide-btn-primary\" href=\"/pricing\">See Plans</a>\n                    <a class=\"sx-vguide-btn sx-vguide-btn-secondary\" href=\"/vendor-online-store\">Online Store Details</a></div></div></div></section></main>\n\n";

        /// <summary>
        /// Emitted as an ordinary style element rather than isolated component CSS, so its rules
        /// apply page-wide and rely on the sx-vguide- class prefix to avoid clashing with other
        /// styles. Below 900px the two-column hero, the call-to-action card and the three-column
        /// card grid all collapse to one column. Below 560px the shell margins shrink, the heading
        /// scales down and the buttons stretch to full width.
        /// </summary>
        private const string StyleMarkup = "<style>\n    .sx-vguide-page {\n        min-height: 100vh;\n        overflow: hidden;\n        background: radial-gradient(circle at 12% 12%, rgba(73, 161, 255, .22), transparent 30rem), radial-gradient(circle at 86% 18%, rgba(52, 211, 153, .13), transparent 28rem), linear-gradient(180deg, #06111f 0%, #081827 52%, #050d18 100%);\n        color: #fff;\n    }\n\n    .sx-vguide-shell {\n        width: min(1180px, calc(100% - 36px));\n        margin: 0 auto;\n    }\n\n    .sx-vguide-hero {\n        padding: 72px 0 44px;\n    }\n\n    .sx-vguide-grid,\n    .sx-vguide-cta-card {\n        display: grid;\n        grid-template-columns: minmax(0, 1.05fr) minmax(320px, .7fr);\n        gap: 28px;\n        align-items: center;\n    }\n\n    .sx-vguide-kicker {\n        display: inline-flex;\n        align-items: center;\n        gap: 8px;\n        width: fit-content;\n        padding: 8px 12px;\n        border-radius: 999px;\n        border: 1px solid rgba(147, 197, 253, .26);\n        background: rgba(73, 161, 255, .12);\n        color: #bfdbfe;\n        font-size: .78rem;\n        font-weight: 900;\n        letter-spacing: .12em;\n        text-transform: uppercase;\n    }\n\n    .sx-vguide-copy h1 {\n        margin: 20px 0 0;\n        max-width: 820px;\n        font-size: clamp(3rem, 6vw, 5.8rem);\n        line-height: .92;\n        letter-spacing: -.06em;\n        font-weight: 950;\n    }\n\n    .sx-vguide-copy p,\n    .sx-vguide-cta p {\n        max-width: 720px;\n        margin: 22px 0 0;\n        color: rgba(234, 242, 255, .78);\n        font-size: 1.08rem;\n        line-height: 1.7;\n    }\n\n    .sx-vguide-actions {\n        display: flex;\n        flex-wrap: wrap;\n        gap: 12px;\n        margin-top: 28px;\n    }\n\n    .sx-vguide-btn {\n        display: inline-flex;\n        align-items: center;\n        justify-content: center;\n        min-height: 50px;\n        padding: 0 22px;\n        border-radius: 999px;\n        text-decoration: none;\n        font-weight: 900;\n    }\n\n    .sx-vguide-btn-primary {\n        color: #fff;\n        border: 1px solid rgba(147, 197, 253, .48);\n        background: linear-gradient(135deg, #2563eb, #0ea5e9);\n    }\n\n    .sx-vguide-btn-secondary {\n        color: #dbeafe;\n        border: 1px solid rgba(147, 197, 253, .25);\n        background: rgba(15, 23, 42, .58);\n    }\n\n    .sx-vguide-panel,\n    .sx-vguide-card,\n    .sx-vguide-cta-card {\n        border: 1px solid rgba(148, 197, 255, .18);\n        background: rgba(15, 42, 68, .72);\n        box-shadow: 0 28px 70px rgba(0,0,0,.24);\n    }\n\n    .sx-vguide-panel {\n        border-radius: 28px;\n        padding: 24px;\n    }\n\n    .sx-vguide-panel-title {\n        color: #fff;\n        font-size: 1.35rem;\n        font-weight: 950;\n    }\n\n    .sx-vguide-panel ul,\n    .sx-vguide-card-grid {\n        margin-top: 18px;\n    }\n\n    .sx-vguide-panel li {\n        margin-top: 12px;\n        color: rgba(234,242,255,.76);\n        line-height: 1.55;\n    }\n\n    .sx-vguide-section,\n    .sx-vguide-cta {\n        padding: 42px 0;\n    }\n\n    .sx-vguide-card-grid {\n        display: grid;\n        grid-template-columns: repeat(3, minmax(0, 1fr));\n        gap: 16px;\n    }\n\n    .sx-vguide-card {\n        border-radius: 22px;\n        padding: 22px;\n    }\n\n    .sx-vguide-card i {\n        color: #93c5fd;\n        font-size: 1.65rem;\n    }\n\n    .sx-vguide-card h2,\n    .sx-vguide-cta h2 {\n        margin: 14px 0 0;\n        color: #fff;\n        font-size: 1.28rem;\n        font-weight: 950;\n    }\n\n    .sx-vguide-card p {\n        margin: 10px 0 0;\n        color: rgba(234,242,255,.72);\n        line-height: 1.65;\n    }\n\n    .sx-vguide-cta-card {\n        border-radius: 30px;\n        padding: 28px;\n    }\n\n    @media (max-width: 900px) {\n        .sx-vguide-grid,\n        .sx-vguide-cta-card,\n        .sx-vguide-card-grid {\n            grid-template-columns: 1fr;\n        }\n    }\n\n    @media (max-width: 560px) {\n        .sx-vguide-shell {\n            width: min(100% - 24px, 1180px);\n        }\n\n        .sx-vguide-copy h1 {\n            font-size: clamp(2.45rem, 13vw, 3.7rem);\n        }\n\n        .sx-vguide-btn {\n            width: 100%;\n        }\n    }\n</style>";

        [Inject]
        private IAppMode AppMode { get; set; } = null!;

        /// <summary>
        /// Writes the render tree by hand instead of through a Razor template. Each frame uses a
        /// literal sequence number tied to its position in this method; the diffing step pairs
        /// frames across renders by those numbers, so they must stay constant, and computing them
        /// at run time would break that pairing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The title fragment uses AddContent, so PageTitleText is emitted as encoded text;
            // sequence 2 is its frame inside the fragment's own builder.
            RenderFragment titleContent = title => title.AddContent(2, PageTitleText);
            // AddMarkupContent inserts HeadMarkup unencoded, so the meta and link tags arrive as
            // real head elements.
            RenderFragment headContent = head => head.AddMarkupContent(6, HeadMarkup);

            // PageTitle sets the document title from its ChildContent; the Open and Close calls
            // must pair, or the frames that follow would be nested inside this component.
            builder.OpenComponent<PageTitle>(0);
            // The attribute name comes from nameof, so renaming the parameter on PageTitle becomes
            // a compile error rather than an attribute that is silently ignored.
            builder.AddAttribute(1, nameof(PageTitle.ChildContent), titleContent);
            builder.CloseComponent();
            // Adds only whitespace between the components and has no visible effect on layout.
            builder.AddMarkupContent(3, "\n\n");

            // HeadContent hands its child content to the app's HeadOutlet, which places it in the
            // document head rather than at this point in the body.
            builder.OpenComponent<HeadContent>(4);
            builder.AddAttribute(5, nameof(HeadContent.ChildContent), headContent);
            builder.CloseComponent();
            builder.AddMarkupContent(7, "\n\n");

            // The body markup is emitted before the styles. Both are raw markup, so the style
            // element lands in the body after the main element instead of in the head.
            builder.AddMarkupContent(8, PageMarkup);
            // The style element comes last. Because the first paint uses the rules in it, removing
            // or moving it changes how the page looks.
            builder.AddMarkupContent(9, StyleMarkup);
        }
    }
}
