/*
 * Renders a fixed marketing page at /features. In order, it emits a browser title, a hero section
 * with a headline, action links and a mock scan card, a grid of six feature blocks, a closing
 * call-to-action and an inline stylesheet. Nearly all of it is constant markup. The only choice
 * made at runtime is whether to add a "Get Started" link, which depends on the injected IAppMode's
 * IsLocal flag. When the link is shown, its href comes from RegisterUrl, which reads the ReturnUrl
 * field. Nothing changes that field after construction, so every render with the same IsLocal
 * value produces the same tree.
 */
using Microsoft.AspNetCore.Components;
using Dorderex.Core.AppMode;

namespace Dorderex.UI.Pages.Marketing;

/// <summary>
/// The router finds this component through the Route attribute and shows it for the /features path.
/// The component takes no parameters, so nothing in the URL changes what it renders.
/// </summary>
[Route("/features")]
public class Features : ComponentBase
{
    /// <summary>
    /// Blazor sets this property from the dependency injection container before the first render,
    /// and throws if IAppMode cannot be resolved. That is why BuildRenderTree reads AppMode.IsLocal
    /// without a null check, and why null! only quiets the nullable warning.
    /// </summary>
    [Inject]
    private IAppMode AppMode { get; set; } = null!;
    /// <summary>
    /// This is the path that the signup page receives as its returnUrl. It is private and not a
    /// parameter, so only this class decides it, and RegisterUrl is its only reader.
    /// </summary>
    private string ReturnUrl = "/onboarding";

    /// <summary>
    /// Builds the signup link for the optional "Get Started" button. It uses a fixed plan value and
    /// the escaped ReturnUrl. With the current field it returns
    /// "/signup?returnUrl=%2Fonboarding&amp;plan=growth", because EscapeDataString also encodes the
    /// slash.
    /// </summary>
    private string RegisterUrl()
    {
        // Escaping keeps ReturnUrl as one query value. If ReturnUrl held "/a?x=1&plan=basic"
        // unescaped, the extra "&plan=basic" would become a second plan parameter next to the
        // fixed one. Escaped, it stays inside returnUrl.
        return $"/signup?returnUrl={Uri.EscapeDataString(ReturnUrl)}&plan=growth";
    }

    /// <summary>
    /// Writes the whole page as a flat sequence of render tree frames. Every OpenElement or
    /// OpenComponent must be matched by a CloseElement or CloseComponent in reverse order, or the
    /// tree is malformed. The integer passed to each call is a sequence number that stays fixed for
    /// that call site. The diff uses it to match frames between renders, so the numbers must stay
    /// constant and rise in source order, even inside the conditional block.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // PageTitle sets the document title. Its text is passed as the ChildContent render
        // fragment, not as a plain attribute.
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
        // The fragment writes through its own builder, __builder2. Its sequence number 2 belongs
        // to that fragment's call site and does not clash with the outer numbering.
        __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.AddContent(2, "Features | Dorderex");
        }
        ));
        __builder.CloseComponent();
        // This literal whitespace only reproduces the spacing between blocks in the markup and has
        // no visual effect.
        __builder.AddMarkupContent(3, "\r\n\r\n");
        // The main element wraps every section below. It is closed near the end, just before the
        // trailing whitespace and the style block, so the stylesheet sits outside it.
        __builder.OpenElement(4, "main");
        __builder.AddAttribute(5, "class", "sx-features-page");
        __builder.AddAttribute(6, "role", "main");
        // The hero section opens here and is closed by the third of the three CloseElement calls
        // after the preview card, after the shell and grid that nest inside it.
        __builder.OpenElement(7, "section");
        __builder.AddAttribute(8, "class", "sx-features-hero");
        // Both glow divs are decorative. The stylesheet positions them absolutely, and
        // pointer-events: none stops them from catching clicks meant for the buttons they overlap.
        __builder.AddMarkupContent(9, "<div class=\"sx-features-glow sx-features-glow-one\"></div>\r\n        <div class=\"sx-features-glow sx-features-glow-two\"></div>\r\n\r\n        ");
        __builder.OpenElement(10, "div");
        __builder.AddAttribute(11, "class", "sx-features-shell");
        // In the hero, this grid places the copy column beside the preview aside. The stylesheet
        // collapses it to one column on narrow screens.
        __builder.OpenElement(12, "div");
        __builder.AddAttribute(13, "class", "sx-features-grid");
        // The copy column holds the kicker, headline, intro text, action links and proof chips. It
        // is closed right after the proof chips, before the aside opens.
        __builder.OpenElement(14, "section");
        __builder.AddAttribute(15, "class", "sx-features-copy");
        __builder.AddMarkupContent(16, "<div class=\"sx-features-kicker\"><i class=\"bi bi-lightning-charge-fill\"></i>\r\n                        Dorderex Features\r\n                    </div>\r\n\r\n                    ");
        __builder.AddMarkupContent(17, "<h1>\r\n                        Everything your vendor market needs to sell, track, and grow.\r\n                    </h1>\r\n\r\n                    ");
        __builder.AddMarkupContent(18, "<p>\r\n                        One checkout for vendors, products, booths, barcodes, QR codes, receipts, and payout review.\r\n                    </p>\r\n\r\n                    ");
        // The action row is opened as an element, not written as one markup string, because one of
        // its children is conditional. The two links before the condition are always present.
        __builder.OpenElement(19, "div");
        __builder.AddAttribute(20, "class", "sx-features-actions");
        __builder.AddMarkupContent(21, "<a class=\"sx-features-btn sx-features-btn-primary\" href=\"/vendor-market-pos\">\r\n                            Vendor Market POS\r\n                        </a>\r\n\r\n                        ");
        __builder.AddMarkupContent(22, "<a class=\"sx-features-btn sx-features-btn-secondary\" href=\"/pricing\">\r\n                            View Pricing\r\n                        </a>");
        // In local mode, the row shows only the POS and pricing links. In any other mode, a third
        // link leads to signup. IsLocal is read on each render, but nothing here triggers a
        // re-render, so the flag's value at render time decides the result.
        if (!AppMode.IsLocal) {
            __builder.OpenElement(23, "a");
            __builder.AddAttribute(24, "class", "sx-features-btn sx-features-btn-secondary");
            // The href is recomputed on every render through RegisterUrl. With the current field
            // this is always "/signup?returnUrl=%2Fonboarding&plan=growth".
            __builder.AddAttribute(25, "href", RegisterUrl());
            __builder.AddMarkupContent(26, "\r\n                                Get Started\r\n                            ");
            // This CloseElement sits inside the if, so the optional anchor is opened and closed
            // only when it is emitted. The open and close calls stay balanced in both branches.
            __builder.CloseElement();
        }
        // Closes the action row. This happens whether or not the optional link was added.
        __builder.CloseElement();
        __builder.AddMarkupContent(27, "\r\n\r\n                    ");
        // The proof chips are static text. Their check icons are colored green by the
        // ".sx-features-proof i" rule.
        __builder.AddMarkupContent(28, "<div class=\"sx-features-proof\"><span><i class=\"bi bi-check2\"></i> Vendor tracking</span>\r\n                        <span><i class=\"bi bi-check2\"></i> Barcode + QR ready</span>\r\n                        <span><i class=\"bi bi-check2\"></i> Booth-aware checkout</span></div>");
        __builder.CloseElement();
        __builder.AddMarkupContent(29, "\r\n\r\n                ");
        // The preview card is a static mock-up of a scan result. The QR block is sixteen empty
        // spans, which the stylesheet sets into a four-column grid, dimming the 2nd, 7th, 9th and
        // 14th spans. The barcode bars take their widths from the inline styles. Both blocks carry
        // aria-hidden, so screen readers skip them as pure decoration.
        __builder.AddMarkupContent(30, "<aside class=\"sx-features-preview\"><div class=\"sx-feature-card\"><div class=\"sx-feature-card-top\"><div><div class=\"sx-feature-label\">Scan Ready</div>\r\n                                <div class=\"sx-feature-title\">A-11-100</div></div>\r\n                            <span class=\"sx-feature-pill\">Matched</span></div>\r\n\r\n                        <div class=\"sx-code-wrap\"><div class=\"sx-qr\" aria-hidden=\"true\"><span></span><span></span><span></span><span></span>\r\n                                <span></span><span></span><span></span><span></span>\r\n                                <span></span><span></span><span></span><span></span>\r\n                                <span></span><span></span><span></span><span></span></div>\r\n\r\n                            <div class=\"sx-barcode\" aria-hidden=\"true\"><span style=\"width:4px\"></span>\r\n                                <span style=\"width:2px\"></span>\r\n                                <span style=\"width:8px\"></span>\r\n                                <span style=\"width:3px\"></span>\r\n                                <span style=\"width:5px\"></span>\r\n                                <span style=\"width:2px\"></span>\r\n                                <span style=\"width:9px\"></span>\r\n                                <span style=\"width:3px\"></span>\r\n                                <span style=\"width:6px\"></span>\r\n                                <span style=\"width:2px\"></span>\r\n                                <span style=\"width:5px\"></span>\r\n                                <span style=\"width:7px\"></span></div></div>\r\n\r\n                        <div class=\"sx-feature-product\"><div><strong>Vintage Table Lamp</strong>\r\n                                <span>Vendor A · Booth 11</span></div>\r\n                            <b>$42.00</b></div>\r\n\r\n                        <div class=\"sx-feature-match\"><i class=\"bi bi-upc-scan\"></i>\r\n                            Scan barcode, QR code, lookup code, or vendor tag.\r\n                        </div></div></aside>");
        // Closes the hero grid, then the shell, then the hero section, in reverse order of
        // opening.
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(31, "\r\n\r\n    ");
        // The six feature blocks are one fixed markup string. The stylesheet lays them out in
        // three equal columns on wide screens and in a single column at 991.98px wide or less.
        __builder.AddMarkupContent(32, "<section class=\"sx-features-main\"><div class=\"sx-features-shell\"><div class=\"sx-feature-block-grid\"><article class=\"sx-feature-block\"><div class=\"sx-feature-icon\"><i class=\"bi bi-cart-check\"></i></div>\r\n                    <h2>POS checkout</h2>\r\n                    <p>\r\n                        Ring up products from multiple vendors in one cart and keep each sale connected to the right seller.\r\n                    </p></article>\r\n\r\n                <article class=\"sx-feature-block\"><div class=\"sx-feature-icon\"><i class=\"bi bi-people\"></i></div>\r\n                    <h2>Vendor management</h2>\r\n                    <p>\r\n                        Manage vendors, booth assignments, products, sales, and vendor visibility from one workspace.\r\n                    </p></article>\r\n\r\n                <article class=\"sx-feature-block\"><div class=\"sx-feature-icon\"><i class=\"bi bi-upc-scan\"></i></div>\r\n                    <h2>Barcode + QR support</h2>\r\n                    <p>\r\n                        Use barcodes, QR codes, lookup codes, or vendor tags to speed up checkout and reduce manual work.\r\n                    </p></article>\r\n\r\n                <article class=\"sx-feature-block\"><div class=\"sx-feature-icon\"><i class=\"bi bi-map\"></i></div>\r\n                    <h2>Booths and layouts</h2>\r\n                    <p>\r\n                        Track vendor spaces, booths, shelves, cases, and market layouts visually.\r\n                    </p></article>\r\n\r\n                <article class=\"sx-feature-block\"><div class=\"sx-feature-icon\"><i class=\"bi bi-globe\"></i></div>\r\n                    <h2>Public market pages</h2>\r\n                    <p>\r\n                        Show vendors, products, and booth maps from a clean public-facing market site.\r\n                    </p></article>\r\n\r\n                <article class=\"sx-feature-block\"><div class=\"sx-feature-icon\"><i class=\"bi bi-cash-coin\"></i></div>\r\n                    <h2>Reports and payouts</h2>\r\n                    <p>\r\n                        Review receipts, vendor sales, commissions, daily totals, and payout details faster.\r\n                    </p></article></div></div></section>\r\n\r\n    ");
        // The call-to-action is a verbatim string, so its attribute quotes are doubled. It links
        // to /pricing and /demo without any mode check, unlike the hero's signup link.
        __builder.AddMarkupContent(33, @"<section class=""sx-features-cta""><div class=""sx-features-shell""><div class=""sx-features-cta-card""><div><div class=""sx-features-kicker""><i class=""bi bi-shop""></i>
                        Built for multi-vendor retail
                    </div>

                    <h2>Run checkout, vendors, booths, and payouts from one system.</h2>

                    <p>
                        Start simple with POS checkout, then add vendor tools, public pages, layouts, and sync as your market grows.
                    </p></div>

                <div class=""sx-features-cta-actions""><a class=""sx-features-btn sx-features-btn-primary"" href=""/pricing"">
                        See Plans
                    </a>

                    <a class=""sx-features-btn sx-features-btn-secondary"" href=""/demo"">
                        View Demo
                    </a></div></div></div></section>");
        // Closes main, the last element still open, so the open and close calls balance before the
        // stylesheet is written.
        __builder.CloseElement();
        __builder.AddMarkupContent(34, "\r\n\r\n");
        // The style element is part of the rendered output, not a scoped stylesheet. Its rules
        // apply to the whole document while the page is shown, so the "sx-" class names must not
        // collide with those on other pages. Two media queries adapt the layout. At 991.98px wide
        // or less, the grids become one column and the call-to-action card stacks vertically. At
        // 767.98px wide or less, the buttons stretch to full width and the card corners shrink.
        __builder.AddMarkupContent(35, @"<style>
    .sx-features-page {
        min-height: 100vh;
        overflow: hidden;
        background: radial-gradient(circle at 12% 12%, rgba(73, 161, 255, .22), transparent 30rem), radial-gradient(circle at 86% 18%, rgba(52, 211, 153, .13), transparent 28rem), linear-gradient(180deg, #06111f 0%, #081827 52%, #050d18 100%);
        color: #fff;
    }

    .sx-features-shell {
        width: min(1180px, calc(100% - 36px));
        margin: 0 auto;
    }

    .sx-features-hero {
        position: relative;
        min-height: calc(100vh - 88px);
        display: flex;
        align-items: center;
        padding: 56px 0;
    }

    .sx-features-glow {
        position: absolute;
        border-radius: 999px;
        filter: blur(10px);
        pointer-events: none;
    }

    .sx-features-glow-one {
        width: 340px;
        height: 340px;
        left: -120px;
        top: 80px;
        background: rgba(73, 161, 255, .16);
    }

    .sx-features-glow-two {
        width: 420px;
        height: 420px;
        right: -150px;
        bottom: 20px;
        background: rgba(52, 211, 153, .10);
    }

    .sx-features-grid {
        position: relative;
        z-index: 1;
        display: grid;
        grid-template-columns: minmax(0, 1.05fr) minmax(360px, .78fr);
        gap: 34px;
        align-items: center;
    }

    .sx-features-copy {
        max-width: 780px;
    }

    .sx-features-kicker {
        display: inline-flex;
        align-items: center;
        gap: 8px;
        width: fit-content;
        padding: 8px 12px;
        border-radius: 999px;
        border: 1px solid rgba(147, 197, 253, .26);
        background: rgba(73, 161, 255, .12);
        color: #bfdbfe;
        font-size: .78rem;
        font-weight: 900;
        letter-spacing: .12em;
        text-transform: uppercase;
    }

    .sx-features-hero h1 {
        margin: 20px 0 0;
        color: #fff;
        font-size: clamp(3.2rem, 6.7vw, 6.5rem);
        line-height: .9;
        letter-spacing: -.08em;
        font-weight: 950;
    }

    .sx-features-hero p {
        max-width: 690px;
        margin: 24px 0 0;
        color: rgba(234, 242, 255, .78);
        font-size: clamp(1.08rem, 1.6vw, 1.28rem);
        line-height: 1.7;
    }

    .sx-features-actions,
    .sx-features-cta-actions {
        display: flex;
        flex-wrap: wrap;
        gap: 12px;
        margin-top: 32px;
    }

    .sx-features-btn {
        display: inline-flex;
        align-items: center;
        justify-content: center;
        min-height: 50px;
        padding: 0 22px;
        border-radius: 999px;
        text-decoration: none;
        font-weight: 900;
        transition: transform .16s ease, border-color .16s ease, background .16s ease;
    }

        .sx-features-btn:hover {
            transform: translateY(-1px);
            text-decoration: none;
        }

    .sx-features-btn-primary {
        color: #fff;
        border: 1px solid rgba(147, 197, 253, .48);
        background: linear-gradient(135deg, #2563eb, #0ea5e9);
        box-shadow: 0 18px 34px rgba(37, 99, 235, .25);
    }

    .sx-features-btn-secondary {
        color: #dbeafe;
        border: 1px solid rgba(147, 197, 253, .25);
        background: rgba(15, 23, 42, .58);
    }

        .sx-features-btn-secondary:hover {
            color: #fff;
            border-color: rgba(147, 197, 253, .55);
            background: rgba(37, 99, 235, .16);
        }

    .sx-features-proof {
        display: flex;
        flex-wrap: wrap;
        gap: 10px;
        margin-top: 24px;
    }

        .sx-features-proof span {
            display: inline-flex;
            align-items: center;
            gap: 6px;
            min-height: 34px;
            padding: 7px 12px;
            border-radius: 999px;
            border: 1px solid rgba(255, 255, 255, .10);
            background: rgba(255, 255, 255, .055);
            color: rgba(234, 242, 255, .78);
            font-size: .88rem;
            font-weight: 750;
        }

        .sx-features-proof i {
            color: #86efac;
        }

    .sx-feature-card {
        position: relative;
        overflow: hidden;
        border-radius: 30px;
        padding: 18px;
        border: 1px solid rgba(148, 197, 255, .22);
        background: radial-gradient(circle at top right, rgba(73, 161, 255, .22), transparent 42%), linear-gradient(180deg, rgba(15, 42, 68, .94), rgba(7, 24, 40, .96));
        box-shadow: 0 34px 90px rgba(0, 0, 0, .38), inset 0 1px 0 rgba(255,255,255,.06);
    }

    .sx-feature-card-top,
    .sx-feature-product {
        display: flex;
        align-items: center;
        justify-content: space-between;
        gap: 14px;
    }

    .sx-feature-label {
        color: rgba(234, 242, 255, .58);
        font-size: .78rem;
        font-weight: 850;
        text-transform: uppercase;
        letter-spacing: .09em;
    }

    .sx-feature-title {
        margin-top: 2px;
        color: #fff;
        font-size: 1.55rem;
        font-weight: 950;
        letter-spacing: -.025em;
    }

    .sx-feature-pill {
        padding: 7px 10px;
        border-radius: 999px;
        border: 1px solid rgba(134, 239, 172, .28);
        background: rgba(34, 197, 94, .14);
        color: #bbf7d0;
        font-size: .78rem;
        font-weight: 900;
    }

    .sx-code-wrap {
        margin-top: 18px;
        padding: 20px;
        border-radius: 24px;
        background: rgba(255,255,255,.94);
        box-shadow: 0 18px 42px rgba(0,0,0,.24);
    }

    .sx-qr {
        display: grid;
        grid-template-columns: repeat(4, 1fr);
        gap: 7px;
        max-width: 170px;
        margin: 0 auto 18px;
    }

        .sx-qr span {
            aspect-ratio: 1;
            border-radius: 5px;
            background: #07111f;
        }

            .sx-qr span:nth-child(2),
            .sx-qr span:nth-child(7),
            .sx-qr span:nth-child(9),
            .sx-qr span:nth-child(14) {
                opacity: .35;
            }

    .sx-barcode {
        height: 46px;
        display: flex;
        justify-content: center;
        align-items: stretch;
        gap: 3px;
    }

        .sx-barcode span {
            display: block;
            background: #07111f;
            border-radius: 2px;
        }

    .sx-feature-product {
        margin-top: 16px;
        padding: 14px;
        border-radius: 18px;
        border: 1px solid rgba(255, 255, 255, .08);
        background: rgba(255, 255, 255, .055);
    }

        .sx-feature-product strong {
            display: block;
            color: #fff;
        }

        .sx-feature-product span {
            display: block;
            margin-top: 2px;
            color: rgba(234, 242, 255, .56);
            font-size: .84rem;
            font-weight: 700;
        }

        .sx-feature-product b {
            color: #fff;
            white-space: nowrap;
        }

    .sx-feature-match {
        display: flex;
        align-items: center;
        gap: 10px;
        min-height: 50px;
        margin-top: 14px;
        padding: 0 14px;
        border-radius: 18px;
        border: 1px solid rgba(147, 197, 253, .22);
        background: rgba(2, 6, 23, .34);
        color: rgba(234, 242, 255, .76);
        font-weight: 800;
    }

        .sx-feature-match i {
            color: #93c5fd;
            font-size: 1.2rem;
        }

    .sx-features-main {
        padding: 0 0 32px;
    }

    .sx-feature-block-grid {
        display: grid;
        grid-template-columns: repeat(3, minmax(0, 1fr));
        gap: 14px;
    }

    .sx-feature-block {
        min-height: 100%;
        padding: 22px;
        border-radius: 26px;
        border: 1px solid rgba(148, 197, 255, .18);
        background: rgba(15, 42, 68, .72);
        box-shadow: 0 18px 42px rgba(0,0,0,.20);
    }

    .sx-feature-icon {
        width: 44px;
        height: 44px;
        display: inline-flex;
        align-items: center;
        justify-content: center;
        margin-bottom: 18px;
        border-radius: 16px;
        border: 1px solid rgba(147, 197, 253, .22);
        background: rgba(73, 161, 255, .12);
        color: #bfdbfe;
        font-size: 1.25rem;
    }

    .sx-feature-block h2 {
        margin: 0;
        color: #fff;
        font-size: 1.35rem;
        font-weight: 950;
        letter-spacing: -.035em;
    }

    .sx-feature-block p {
        margin: 10px 0 0;
        color: rgba(234, 242, 255, .70);
        line-height: 1.6;
    }

    .sx-features-cta {
        padding: 0 0 56px;
    }

    .sx-features-cta-card {
        display: flex;
        align-items: center;
        justify-content: space-between;
        gap: 28px;
        padding: clamp(28px, 5vw, 52px);
        border-radius: 32px;
        border: 1px solid rgba(73, 161, 255, .22);
        background: radial-gradient(circle at top right, rgba(73, 161, 255, .18), transparent 36%), linear-gradient(180deg, rgba(12, 30, 50, .92), rgba(8, 20, 35, .96));
        box-shadow: 0 24px 60px rgba(0, 0, 0, .26), inset 0 1px 0 rgba(255, 255, 255, .05);
    }

    .sx-features-cta h2 {
        max-width: 760px;
        margin: 16px 0 0;
        color: #fff;
        font-size: clamp(2rem, 4vw, 4rem);
        line-height: .96;
        letter-spacing: -.055em;
        font-weight: 950;
    }

    .sx-features-cta p {
        max-width: 680px;
        margin: 16px 0 0;
        color: rgba(234, 242, 255, .72);
        line-height: 1.65;
        font-size: 1.05rem;
    }

    .sx-features-cta-actions {
        margin-top: 0;
        flex-shrink: 0;
        justify-content: flex-end;
    }

    @media (max-width: 991.98px) {
        .sx-features-hero {
            min-height: auto;
            padding-top: 34px;
        }

        .sx-features-grid,
        .sx-feature-block-grid {
            grid-template-columns: 1fr;
        }

        .sx-features-preview {
            max-width: 560px;
        }

        .sx-features-cta-card {
            flex-direction: column;
            align-items: flex-start;
        }

        .sx-features-cta-actions {
            justify-content: flex-start;
        }
    }

    @media (max-width: 767.98px) {
        .sx-features-shell {
            width: min(100% - 24px, 1180px);
        }

        .sx-features-hero h1 {
            font-size: clamp(3rem, 18vw, 4.75rem);
        }

        .sx-features-actions,
        .sx-features-cta-actions {
            width: 100%;
        }

        .sx-features-btn {
            width: 100%;
        }

        .sx-feature-card,
        .sx-features-cta-card {
            border-radius: 24px;
        }

        .sx-code-wrap {
            padding: 16px;
        }
    }
</style>");
    }
}
