/*
 * Serves a static marketing page at one route that describes the vendor website upgrade.
 * BuildRenderTree writes four pieces in a fixed order: the browser tab title, head tags
 * (description and canonical link), the page body as one raw HTML block, and a style block. All
 * content comes from three constant strings, so every render produces the same output and the
 * component keeps no state between renders. Sequence numbers are fixed literals, which lets
 * Blazor's diff match frames across renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Dorderex.UI.Pages.Marketing.Vendors;

/// <summary>
/// The router finds this component through the RouteAttribute and serves it at this path. Because
/// no parameters are declared, the path carries no route values.
/// </summary>
[Route("/vendor-website")]
public class VendorWebsite : ComponentBase
{
    /// <summary>
    /// Set by the framework's injection before the first render. The default! initializer only
    /// silences the nullable warning until injection assigns the property.
    /// </summary>
    [Inject] private Core.AppMode.IAppMode AppMode { get; set; } = default!;

    /// <summary>
    /// Inserted as raw markup into the document head through HeadContent below, so any tag syntax
    /// here reaches the browser unchanged and is not encoded.
    /// </summary>
    private const string HeadMarkup =
        "<meta name=\"description\" content=\"Learn how Dorderex vendors can upgrade from an included public profile to a dedicated vendor website with branding, photos, links, contact options, and a shareable web address.\">\n" +
        "    <link rel=\"canonical\" href=\"https://marketplace.example/vendor-website\">";

    /// <summary>
    /// The whole visible page as one raw HTML string, rendered by a single AddMarkupContent call.
    /// Blazor treats a markup frame as one opaque unit, so nothing inside it can bind to C# state
    /// or event handlers, and any change here means editing HTML text directly. Every class uses
    /// the sx-vguide- prefix because StyleMarkup below is a global style element and not scoped
    /// CSS. The hero holds copy and a side panel, and the card grid holds six articles.
    /// </summary>
    private const string PageMarkup =
        "<main class=\"sx-vguide-page\" role=\"main\"><section class=\"sx-vguide-hero\"><div class=\"sx-vguide-shell\"><div class=\"sx-vguide-grid\"><section class=\"sx-vguide-copy\"><div class=\"sx-vguide-kicker\"><i class=\"bi bi-window-sidebar\"></i> Vendor Website</div>\n" +
        "                    <h1>A dedicated website for vendors who want more than a profile.</h1>\n" +
        "                    <p>\n" +
        "                        Every approved vendor can start with a public profile. Vendors who want their own shareable web presence can upgrade to a dedicated website from the vendor portal.\n" +
        "                    </p>\n" +
        "                    <div class=\"sx-vguide-actions\"><a class=\"sx-vguide-btn sx-vguide-btn-primary\" href=\"/pricing#vendor-online-store\">See Website Pricing</a>\n" +
        "                        <a class=\"sx-vguide-btn sx-vguide-btn-secondary\" href=\"/vendor-online-store\">Online Store Coming Soon</a></div></section>\n" +
        "\n" +
        "                <aside class=\"sx-vguide-panel\"><div class=\"sx-vguide-panel-title\">Website upgrade includes</div>\n" +
        "                    <ul><li>Dedicated vendor website and shareable web address.</li>\n" +
        "                        <li>Logo, banner, business profile, photos, and social links.</li>\n" +
        "                        <li>Contact options for shoppers who discover the vendor online.</li></ul></aside></div></div></section>\n" +
        "\n" +
        "    <section class=\"sx-vguide-section\"><div class=\"sx-vguide-shell\"><div class=\"sx-vguide-card-grid\"><article class=\"sx-vguide-card\"><i class=\"bi bi-person-lines-fill\"></i>\n" +
        "                    <h2>Public profile first</h2>\n" +
        "                    <p>Included profiles help shoppers find vendors on the market website without requiring a separate paid vendor site.</p></article>\n" +
        "\n" +
        "                <article class=\"sx-vguide-card\"><i class=\"bi bi-image\"></i>\n" +
        "                    <h2>Branding and photos</h2>\n" +
        "                    <p>Vendors can show their logo, banner, story, product style, social links, and preferred contact details.</p></article>\n" +
        "\n" +
        "                <article class=\"sx-vguide-card\"><i class=\"bi bi-link-45deg\"></i>\n" +
        "                    <h2>Shareable web address</h2>\n" +
        "                    <p>A dedicated website gives vendors a cleaner link for business cards, social bios, booth signage, and repeat shoppers.</p></article>\n" +
        "\n" +
        "                <article class=\"sx-vguide-card\"><i class=\"bi bi-shop-window\"></i>\n" +
        "                    <h2>Market connection</h2>\n" +
        "                    <p>The vendor website still starts from an approved vendor account connected to the owner marketplace.</p></article>\n" +
        "\n" +
        "                <article class=\"sx-vguide-card\"><i class=\"bi bi-box-seam\"></i>\n" +
        "                    <h2>Optional products</h2>\n" +
        "                    <p>Public products can support browsing and discovery when the vendor or market wants to show inventory online.</p></article>\n" +
        "\n" +
        "                <article class=\"sx-vguide-card\"><i class=\"bi bi-arrow-up-right-circle\"></i>\n" +
        "                    <h2>Store upgrade path</h2>\n" +
        "                    <p>Online store checkout is coming soon. For now, vendors can use the website tier for a dedicated public web presence.</p></article></div></div></section>\n" +
        "\n" +
        "    <section class=\"sx-vguide-cta\"><div class=\"sx-vguide-shell\"><div class=\"sx-vguide-cta-card\"><div><div class=\"sx-vguide-kicker\"><i class=\"bi bi-credit-card\"></i> Upgrade path</div>\n" +
        "                    <h2>Vendors activate website upgrades from their vendor portal.</h2>\n" +
        "                    <p>Owners provide vendor access first. Once the vendor account exists, the vendor can choose whether a dedicated website makes sense for their business.</p></div>\n" +
        "                <div class=\"sx-vguide-actions\"><a class=\"sx-vguide-btn sx-vguide-btn-primary\" href=\"/vendor-access\">Vendor Access</a>\n" +
        "                    <a class=\"sx-vguide-btn sx-vguide-btn-secondary\" href=\"/vendor/login\">Vendor Login</a></div></div></div></section></main>\n" +
        "\n";

    /// <summary>
    /// A global style element that styles only sx-vguide- classes. The shell width is min(1180px,
    /// calc(100% - 36px)): a 1000px viewport gives 964px, and a 1400px viewport is capped at
    /// 1180px. The h1 size clamp(3rem, 6vw, 5.8rem) gives 60px (3.75rem at a 16px root) on a 1000px
    /// viewport. The card grid uses three columns, so the six cards form two rows of three. At
    /// 900px or narrower, both two-column grids and the card grid collapse to one column. At 560px
    /// or narrower, the shell gutter shrinks to 24px and buttons stretch to full width.
    /// </summary>
    private const string StyleMarkup =
        "<style>\n" +
        "    .sx-vguide-page {\n" +
        "        min-height: 100vh;\n" +
        "        overflow: hidden;\n" +
        "        background: radial-gradient(circle at 12% 12%, rgba(73, 161, 255, .22), transparent 30rem), radial-gradient(circle at 86% 18%, rgba(52, 211, 153, .13), transparent 28rem), linear-gradient(180deg, #06111f 0%, #081827 52%, #050d18 100%);\n" +
        "        color: #fff;\n" +
        "    }\n" +
        "\n" +
        "    .sx-vguide-shell {\n" +
        "        width: min(1180px, calc(100% - 36px));\n" +
        "        margin: 0 auto;\n" +
        "    }\n" +
        "\n" +
        "    .sx-vguide-hero {\n" +
        "        padding: 72px 0 44px;\n" +
        "    }\n" +
        "\n" +
        "    .sx-vguide-grid,\n" +
        "    .sx-vguide-cta-card {\n" +
        "        display: grid;\n" +
        "        grid-template-columns: minmax(0, 1.05fr) minmax(320px, .7fr);\n" +
        "        gap: 28px;\n" +
        "        align-items: center;\n" +
        "    }\n" +
        "\n" +
        "    .sx-vguide-kicker {\n" +
        "        display: inline-flex;\n" +
        "        align-items: center;\n" +
        "        gap: 8px;\n" +
        "        width: fit-content;\n" +
        "        padding: 8px 12px;\n" +
        "        border-radius: 999px;\n" +
        "        border: 1px solid rgba(147, 197, 253, .26);\n" +
        "        background: rgba(73, 161, 255, .12);\n" +
        "        color: #bfdbfe;\n" +
        "        font-size: .78rem;\n" +
        "        font-weight: 900;\n" +
        "        letter-spacing: .12em;\n" +
        "        text-transform: uppercase;\n" +
        "    }\n" +
        "\n" +
        "    .sx-vguide-copy h1 {\n" +
        "        margin: 20px 0 0;\n" +
        "        max-width: 860px;\n" +
        "        font-size: clamp(3rem, 6vw, 5.8rem);\n" +
        "        line-height: .92;\n" +
        "        letter-spacing: -.06em;\n" +
        "        font-weight: 950;\n" +
        "    }\n" +
        "\n" +
        "    .sx-vguide-copy p,\n" +
        "    .sx-vguide-cta p {\n" +
        "        max-width: 720px;\n" +
        "        margin: 22px 0 0;\n" +
        "        color: rgba(234, 242, 255, .78);\n" +
        "        font-size: 1.08rem;\n" +
        "        line-height: 1.7;\n" +
        "    }\n" +
        "\n" +
        "    .sx-vguide-actions {\n" +
        "        display: flex;\n" +
        "        flex-wrap: wrap;\n" +
        "        gap: 12px;\n" +
        "        margin-top: 28px;\n" +
        "    }\n" +
        "\n" +
        "    .sx-vguide-btn {\n" +
        "        display: inline-flex;\n" +
        "        align-items: center;\n" +
        "        justify-content: center;\n" +
        "        min-height: 50px;\n" +
        "        padding: 0 22px;\n" +
        "        border-radius: 999px;\n" +
        "        text-decoration: none;\n" +
        "        font-weight: 900;\n" +
        "    }\n" +
        "\n" +
        "    .sx-vguide-btn-primary {\n" +
        "        color: #fff;\n" +
        "        border: 1px solid rgba(147, 197, 253, .48);\n" +
        "        background: linear-gradient(135deg, #2563eb, #0ea5e9);\n" +
        "    }\n" +
        "\n" +
        "    .sx-vguide-btn-secondary {\n" +
        "        color: #dbeafe;\n" +
        "        border: 1px solid rgba(147, 197, 253, .25);\n" +
        "        background: rgba(15, 23, 42, .58);\n" +
        "    }\n" +
        "\n" +
        "    .sx-vguide-panel,\n" +
        "    .sx-vguide-card,\n" +
        "    .sx-vguide-cta-card {\n" +
        "        border: 1px solid rgba(148, 197, 255, .18);\n" +
        "        background: rgba(15, 42, 68, .72);\n" +
        "        box-shadow: 0 28px 70px rgba(0,0,0,.24);\n" +
        "    }\n" +
        "\n" +
        "    .sx-vguide-panel {\n" +
        "        border-radius: 28px;\n" +
        "        padding: 24px;\n" +
        "    }\n" +
        "\n" +
        "    .sx-vguide-panel-title {\n" +
        "        color: #fff;\n" +
        "        font-size: 1.35rem;\n" +
        "        font-weight: 950;\n" +
        "    }\n" +
        "\n" +
        "    .sx-vguide-panel li {\n" +
        "        margin-top: 12px;\n" +
        "        color: rgba(234,242,255,.76);\n" +
        "        line-height: 1.55;\n" +
        "    }\n" +
        "\n" +
        "    .sx-vguide-section,\n" +
        "    .sx-vguide-cta {\n" +
        "        padding: 42px 0;\n" +
        "    }\n" +
        "\n" +
        "    .sx-vguide-card-grid {\n" +
        "        display: grid;\n" +
        "        grid-template-columns: repeat(3, minmax(0, 1fr));\n" +
        "        gap: 16px;\n" +
        "    }\n" +
        "\n" +
        "    .sx-vguide-card {\n" +
        "        border-radius: 22px;\n" +
        "        padding: 22px;\n" +
        "    }\n" +
        "\n" +
        "    .sx-vguide-card i {\n" +
        "        color: #93c5fd;\n" +
        "        font-size: 1.65rem;\n" +
        "    }\n" +
        "\n" +
        "    .sx-vguide-card h2,\n" +
        "    .sx-vguide-cta h2 {\n" +
        "        margin: 14px 0 0;\n" +
        "        color: #fff;\n" +
        "        font-size: 1.28rem;\n" +
        "        font-weight: 950;\n" +
        "    }\n" +
        "\n" +
        "    .sx-vguide-card p {\n" +
        "        margin: 10px 0 0;\n" +
        "        color: rgba(234,242,255,.72);\n" +
        "        line-height: 1.65;\n" +
        "    }\n" +
        "\n" +
        "    .sx-vguide-cta-card {\n" +
        "        border-radius: 30px;\n" +
        "        padding: 28px;\n" +
        "    }\n" +
        "\n" +
        "    @media (max-width: 900px) {\n" +
        "        .sx-vguide-grid,\n" +
        "        .sx-vguide-cta-card,\n" +
        "        .sx-vguide-card-grid {\n" +
        "            grid-template-columns: 1fr;\n" +
        "        }\n" +
        "    }\n" +
        "\n" +
        "    @media (max-width: 560px) {\n" +
        "        .sx-vguide-shell {\n" +
        "            width: min(100% - 24px, 1180px);\n" +
        "        }\n" +
        "\n" +
        "        .sx-vguide-copy h1 {\n" +
        "            font-size: clamp(2.45rem, 13vw, 3.7rem);\n" +
        "        }\n" +
        "\n" +
        "        .sx-vguide-btn {\n" +
        "            width: 100%;\n" +
        "        }\n" +
        "    }\n" +
        "</style>";

    /// <summary>
    /// Overrides rendering by hand rather than with Razor markup. The order of frames is the order
    /// of output: title and head components first, then the body markup, then the style block after
    /// it. Browsers apply a style element found in the body to the whole document, so placing it
    /// last still styles the page above it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // PageTitle passes its child content to the app's HeadOutlet, so the title changes only
        // where the app renders a HeadOutlet.
        builder.OpenComponent<PageTitle>(0);
        // ChildContent is the parameter name PageTitle expects for its inner content. The lambda's
        // builder writes into the child fragment, but the sequence numbers still follow on from
        // the outer ones.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            // AddContent encodes the text, so characters such as the vertical bar or an ampersand
            // would be shown literally and not parsed as markup.
            title.AddContent(2, "Vendor Website | Dorderex");
        }));
        // Must pair with OpenComponent above. A missing or extra Close call leaves the render tree
        // unbalanced, and the framework then throws.
        builder.CloseComponent();
        // These blank-line markup frames only add whitespace between the head components and the
        // body. They affect text nodes and not layout.
        builder.AddMarkupContent(3, "\n\n");

        // HeadContent also depends on a HeadOutlet. It adds the description and canonical tags to
        // the document head instead of placing them where this component renders.
        builder.OpenComponent<HeadContent>(4);
        // Uses the same ChildContent pattern as the title. The inner builder receives HeadMarkup
        // as one markup frame.
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(head =>
        {
            // AddMarkupContent is used here, and not AddContent, so that the meta and link tags
            // are parsed as elements; AddContent would encode them and show them as text.
            head.AddMarkupContent(6, HeadMarkup);
        }));
        // Closes the HeadContent component opened at sequence 4, which keeps the tree balanced
        // before the body frames that follow.
        builder.CloseComponent();
        // Separating whitespace, like the frame after the title, so the rendered source keeps
        // blank lines between sections.
        builder.AddMarkupContent(7, "\n\n");

        // Sequence 8 is constant, and the string never changes, so after the first render the diff
        // finds no change here.
        builder.AddMarkupContent(8, PageMarkup);
        // Emitted after the page markup as a sibling frame, so the style element lands in the body
        // next to the main element and not in the head.
        builder.AddMarkupContent(9, StyleMarkup);
    }
}
