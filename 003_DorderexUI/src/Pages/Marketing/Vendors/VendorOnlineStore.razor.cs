/*
 * Renders a static marketing page announcing an upcoming vendor online store, using a hand-written
 * render tree instead of Razor markup. BuildRenderTree emits four things in order: a page title
 * through PageTitle, extra head tags through HeadContent, the page body as one raw HTML string,
 * and a style block for that body. All page content lives in the string constants, so changing the
 * page means editing those strings rather than component logic. The component reads no parameters
 * and keeps no state between renders.
 */
namespace Dorderex.UI.Pages.Marketing.Vendors;

using Dorderex.Core.AppMode;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

#pragma warning disable 1591

/// <summary>
/// The router matches this fixed path with no route parameters, so every request to it renders the
/// same output.
/// </summary>
[Route("/vendor-online-store")]
public class VendorOnlineStore : ComponentBase
{
    /// <summary>
    /// PageTitle sets the document title from this value, and AddContent inserts it as encoded
    /// text, so characters such as "|" or "&amp;" show up literally.
    /// </summary>
    private const string PageTitleText = "Vendor Online Store | Dorderex";

    /// <summary>
    /// Inserted unencoded inside HeadContent, so the meta description and canonical link land in
    /// the document head. The quotes are escaped for C#, and the markup must stay well-formed HTML
    /// because it is not checked.
    /// </summary>
    private const string HeadMarkup =
        "<meta name=\"description\" content=\"Learn about the upcoming Dorderex Vendor Online Store, a coming-soon upgrade for product catalog presentation and checkout support.\">\n    <link rel=\"canonical\" href=\"https://dorderex.example/vendor-online-store\">";

    /// <summary>
    /// The whole visible page: a hero with a side panel, a grid of six feature cards, and a closing
    /// call-to-action. Every class here uses the sx-vguide- prefix that StyleMarkup targets, so a
    /// renamed class needs the matching change in the styles.
    /// </summary>
    private const string MainMarkup =
        "<main class=\"sx-vguide-page\" role=\"main\"><section class=\"sx-vguide-hero\"><div class=\"sx-vguide-shell\"><div class=\"sx-vguide-grid\"><section class=\"sx-vguide-copy\"><div class=\"sx-vguide-kicker\"><i class=\"bi bi-bag-check\"></i> Vendor Online Store</div>\n                    <h1>Vendor Online Store is coming soon.</h1>\n                    <p>\n                        Vendor Online Store is not available for purchase yet. It is planned as the next upgrade path for vendors who want product catalog presentation and checkout support.\n                    </p>\n                    <div class=\"sx-vguide-actions\"><a class=\"sx-vguide-btn sx-vguide-btn-primary\" href=\"/vendor-website\">Use Vendor Website</a>\n                        <a class=\"sx-vguide-btn sx-vguide-btn-secondary\" href=\"/vendor-website\">Website Details</a></div></section>\n\n                <aside class=\"sx-vguide-panel\"><div class=\"sx-vguide-panel-title\">Coming soon</div>\n                    <ul><li>A stronger online catalog for public products.</li>\n                        <li>Featured product presentation and store layout.</li>\n                        <li>Stripe checkout support for online orders.</li></ul></aside></div></div></section>\n\n    <section class=\"sx-vguide-section\"><div class=\"sx-vguide-shell\"><div class=\"sx-vguide-card-grid\"><article class=\"sx-vguide-card\"><i class=\"bi bi-grid-3x3-gap\"></i>\n                    <h2>Product catalog</h2>\n                    <p>Vendors can present selected products online with a storefront experience instead of only a profile page.</p></article>\n\n                <article class=\"sx-vguide-card\"><i class=\"bi bi-stars\"></i>\n                    <h2>Featured products</h2>\n                    <p>Vendors can highlight the products they most want shoppers to notice first.</p></article>\n\n                <article class=\"sx-vguide-card\"><i class=\"bi bi-credit-card-2-front\"></i>\n                    <h2>Checkout support</h2>\n                    <p>Stripe checkout support is planned for vendors who are ready to accept online payments through their store.</p></article>\n\n                <article class=\"sx-vguide-card\"><i class=\"bi bi-window-sidebar\"></i>\n                    <h2>Website included</h2>\n                    <p>The online store includes the dedicated website foundation: branding, web address, profile, and contact details.</p></article>\n\n                <article class=\"sx-vguide-card\"><i class=\"bi bi-shield-check\"></i>\n                    <h2>Approved vendors only</h2>\n                    <p>Store upgrades will be built for vendors already connected to an owner marketplace and vendor portal account.</p></article>\n\n                <article class=\"sx-vguide-card\"><i class=\"bi bi-arrow-repeat\"></i>\n                    <h2>Future-ready</h2>\n                    <p>The store path keeps public products, vendor identity, and marketplace relationships aligned as the platform grows.</p></article></div></div></section>\n\n    <section class=\"sx-vguide-cta\"><div class=\"sx-vguide-shell\"><div class=\"sx-vguide-cta-card\"><div><div class=\"sx-vguide-kicker\"><i class=\"bi bi-list-check\"></i> Readiness checklist</div>\n                    <h2>Online stores will work best after the vendor profile and product data are already clean.</h2>\n                    <p>For now, vendors can prepare by keeping profiles, public products, and photos ready while online store checkout remains in development.</p></div>\n                <div class=\"sx-vguide-actions\"><a class=\"sx-vguide-btn sx-vguide-btn-primary\" href=\"/vendor-access\">Vendor Access</a>\n                    <a class=\"sx-vguide-btn sx-vguide-btn-secondary\" href=\"/pricing\">Compare Plans</a></div></div></div></section></main>\n\n";

    /// <summary>
    /// Emitted inside the body after the main content instead of in the head, yet it still styles
    /// the whole document. The 3-column card grid and the 2-column hero and CTA layouts collapse to
    /// one column at 900px or narrower. At 560px or narrower the shell margin shrinks and buttons
    /// stretch to full width.
    /// </summary>
    private const string StyleMarkup =
        "<style>\n    .sx-vguide-page {\n        min-height: 100vh;\n        overflow: hidden;\n        background: radial-gradient(circle at 12% 12%, rgba(73, 161, 255, .22), transparent 30rem), radial-gradient(circle at 86% 18%, rgba(52, 211, 153, .13), transparent 28rem), linear-gradient(180deg, #06111f 0%, #081827 52%, #050d18 100%);\n        color: #fff;\n    }\n\n    .sx-vguide-shell {\n        width: min(1180px, calc(100% - 36px));\n        margin: 0 auto;\n    }\n\n    .sx-vguide-hero {\n        padding: 72px 0 44px;\n    }\n\n    .sx-vguide-grid,\n    .sx-vguide-cta-card {\n        display: grid;\n        grid-template-columns: minmax(0, 1.05fr) minmax(320px, .7fr);\n        gap: 28px;\n        align-items: center;\n    }\n\n    .sx-vguide-kicker {\n        display: inline-flex;\n        align-items: center;\n        gap: 8px;\n        width: fit-content;\n        padding: 8px 12px;\n        border-radius: 999px;\n        border: 1px solid rgba(147, 197, 253, .26);\n        background: rgba(73, 161, 255, .12);\n        color: #bfdbfe;\n        font-size: .78rem;\n        font-weight: 900;\n        letter-spacing: .12em;\n        text-transform: uppercase;\n    }\n\n    .sx-vguide-copy h1 {\n        margin: 20px 0 0;\n        max-width: 860px;\n        font-size: clamp(3rem, 6vw, 5.8rem);\n        line-height: .92;\n        letter-spacing: -.06em;\n        font-weight: 950;\n    }\n\n    .sx-vguide-copy p,\n    .sx-vguide-cta p {\n        max-width: 720px;\n        margin: 22px 0 0;\n        color: rgba(234, 242, 255, .78);\n        font-size: 1.08rem;\n        line-height: 1.7;\n    }\n\n    .sx-vguide-actions {\n        display: flex;\n        flex-wrap: wrap;\n        gap: 12px;\n        margin-top: 28px;\n    }\n\n    .sx-vguide-btn {\n        display: inline-flex;\n        align-items: center;\n        justify-content: center;\n        min-height: 50px;\n        padding: 0 22px;\n        border-radius: 999px;\n        text-decoration: none;\n        font-weight: 900;\n    }\n\n    .sx-vguide-btn-primary {\n        color: #fff;\n        border: 1px solid rgba(147, 197, 253, .48);\n        background: linear-gradient(135deg, #2563eb, #0ea5e9);\n    }\n\n    .sx-vguide-btn-secondary {\n        color: #dbeafe;\n        border: 1px solid rgba(147, 197, 253, .25);\n        background: rgba(15, 23, 42, .58);\n    }\n\n    .sx-vguide-panel,\n    .sx-vguide-card,\n    .sx-vguide-cta-card {\n        border: 1px solid rgba(148, 197, 255, .18);\n        background: rgba(15, 42, 68, .72);\n        box-shadow: 0 28px 70px rgba(0,0,0,.24);\n    }\n\n    .sx-vguide-panel {\n        border-radius: 28px;\n        padding: 24px;\n    }\n\n    .sx-vguide-panel-title {\n        color: #fff;\n        font-size: 1.35rem;\n        font-weight: 950;\n    }\n\n    .sx-vguide-panel li {\n        margin-top: 12px;\n        color: rgba(234,242,255,.76);\n        line-height: 1.55;\n    }\n\n    .sx-vguide-section,\n    .sx-vguide-cta {\n        padding: 42px 0;\n    }\n\n    .sx-vguide-card-grid {\n        display: grid;\n        grid-template-columns: repeat(3, minmax(0, 1fr));\n        gap: 16px;\n    }\n\n    .sx-vguide-card {\n        border-radius: 22px;\n        padding: 22px;\n    }\n\n    .sx-vguide-card i {\n        color: #93c5fd;\n        font-size: 1.65rem;\n    }\n\n    .sx-vguide-card h2,\n    .sx-vguide-cta h2 {\n        margin: 14px 0 0;\n        color: #fff;\n        font-size: 1.28rem;\n        font-weight: 950;\n    }\n\n    .sx-vguide-card p {\n        margin: 10px 0 0;\n        color: rgba(234,242,255,.72);\n        line-height: 1.65;\n    }\n\n    .sx-vguide-cta-card {\n        border-radius: 30px;\n        padding: 28px;\n    }\n\n    @media (max-width: 900px) {\n        .sx-vguide-grid,\n        .sx-vguide-cta-card,\n        .sx-vguide-card-grid {\n            grid-template-columns: 1fr;\n        }\n    }\n\n    @media (max-width: 560px) {\n        .sx-vguide-shell {\n            width: min(100% - 24px, 1180px);\n        }\n\n        .sx-vguide-copy h1 {\n            font-size: clamp(2.45rem, 13vw, 3.7rem);\n        }\n\n        .sx-vguide-btn {\n            width: 100%;\n        }\n    }\n</style>";

    /// <summary>
    /// The framework fills this from dependency injection before the first render. The default!
    /// initializer only silences the nullable warning and does not supply a value.
    /// </summary>
    [Inject] IAppMode AppMode { get; set; } = default!;

    /// <summary>
    /// Sequence numbers 0 through 9 are fixed literals, one for each call site, so the renderer can
    /// match frames between renders. They have to stay constant and in increasing source order if
    /// calls are added or moved.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // PageTitle owns the document title only while this component is rendered. Navigating away
        // lets the next page's PageTitle take over.
        builder.OpenComponent<PageTitle>(0);
        // ChildContent is passed as a RenderFragment lambda that receives its own builder. Its
        // sequence number 2 continues the outer numbering instead of restarting, which is allowed
        // because the numbering only has to be unique and ordered within the method.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, PageTitleText)));
        builder.CloseComponent();
        // Plain whitespace between siblings, given its own sequence number so the diff sees a
        // stable frame.
        builder.AddMarkupContent(3, "\n\n");

        // HeadContent moves its child content into the head outlet, so the meta tags leave the
        // body and join the document head.
        builder.OpenComponent<HeadContent>(4);
        // AddMarkupContent writes HeadMarkup as raw HTML, not encoded text. That lets the meta and
        // link tags render as elements.
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(head => head.AddMarkupContent(6, HeadMarkup)));
        builder.CloseComponent();
        builder.AddMarkupContent(7, "\n\n");

        // The body markup goes in as a single raw frame. Later renders compare it as one unit
        // rather than as individual elements, which fits here because the content never changes.
        builder.AddMarkupContent(8, MainMarkup);
        // Written after the main element so the styles come with the page content. They disappear
        // from the document when this component is no longer rendered.
        builder.AddMarkupContent(9, StyleMarkup);
    }
}
