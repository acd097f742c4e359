/*
 * Renders a fixed marketing page for a vendor-market checkout product at one route, with no
 * parameters, injected services, state or event handlers. Two string constants hold everything
 * visible: one is the HTML body and the other a style element whose class selectors target that
 * body's sx-vpos- classes. The render method emits a page title component first, then writes both
 * constants into the render tree as raw markup, body before styles. Nothing in the component
 * varies between renders, so changing the page means editing the constants and keeping the class
 * names in the markup and the selectors in the styles in step.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Dorderex.UI.Pages.Marketing.Vendors
{
    /// <summary>
    /// The route template has no parameters, so only this exact path activates the component and it
    /// receives no route values. Links to this page from anywhere else must use the same literal
    /// path.
    /// </summary>
    [Route("/vendor-market-pos")]
    public class VendorMarketPos : ComponentBase
    {
        /// <summary>
        /// Raw string literal: the text between the triple-quote lines is taken verbatim, so the
        /// double quotes in attributes need no escaping, and because the closing delimiter sits at
        /// column zero no leading indentation is trimmed. The figures are fixed text, not computed.
        /// The two sale rows read $42.00 and $28.00, and the total is written separately as $70.00,
        /// so changing one price means editing the total by hand to keep 42 + 28 = 70. The QR block
        /// holds exactly 16 spans and the barcode 12 spans with inline widths. Both are aria-hidden
        /// and purely decorative.
        /// </summary>
        private const string PageMarkup = """
<main class="sx-vpos-page" role="main"><section class="sx-vpos-hero"><div class="sx-vpos-glow sx-vpos-glow-one"></div>
        <div class="sx-vpos-glow sx-vpos-glow-two"></div>

        <div class="sx-vpos-shell"><div class="sx-vpos-grid"><section class="sx-vpos-copy"><div class="sx-vpos-kicker"><i class="bi bi-shop-window"></i>
                        Vendor Market POS
                    </div>

                    <h1>One checkout for every vendor.</h1>

                    <p>
                        Scan items, track vendors, connect booth locations, and review payouts without splitting sales
                        across spreadsheets or separate checkout workflows.
                    </p>

                    <div class="sx-vpos-actions"><a href="/signup?plan=growth" class="sx-vpos-btn sx-vpos-btn-primary">
                            Start Growth
                        </a>

                        <a href="/pricing" class="sx-vpos-btn sx-vpos-btn-secondary">
                            View Pricing
                        </a></div>

                    <div class="sx-vpos-proof"><span><i class="bi bi-check2"></i> Flea markets</span>
                        <span><i class="bi bi-check2"></i> Vendor malls</span>
                        <span><i class="bi bi-check2"></i> Antique malls</span></div></section>

                <aside class="sx-vpos-preview" aria-label="Vendor market checkout preview"><div class="sx-vpos-card"><div class="sx-vpos-card-top"><div><div class="sx-vpos-label">Checkout Ready</div>
                                <div class="sx-vpos-title">Vendor Sale</div></div>
                            <span class="sx-vpos-pill">Live</span></div>

                        <div class="sx-vpos-scan"><i class="bi bi-upc-scan"></i>
                            <span>Scan barcode, QR code, lookup code, or vendor tag</span></div>

                        <div class="sx-vpos-code-wrap"><div class="sx-vpos-qr" aria-hidden="true"><span></span><span></span><span></span><span></span>
                                <span></span><span></span><span></span><span></span>
                                <span></span><span></span><span></span><span></span>
                                <span></span><span></span><span></span><span></span></div>

                            <div class="sx-vpos-barcode" aria-hidden="true"><span style="width:4px"></span>
                                <span style="width:2px"></span>
                                <span style="width:8px"></span>
                                <span style="width:3px"></span>
                                <span style="width:5px"></span>
                                <span style="width:2px"></span>
                                <span style="width:9px"></span>
                                <span style="width:3px"></span>
                                <span style="width:6px"></span>
                                <span style="width:2px"></span>
                                <span style="width:5px"></span>
                                <span style="width:7px"></span></div></div>

                        <div class="sx-vpos-sale-list"><div class="sx-vpos-sale-row"><div><strong>Vintage Lamp</strong>
                                    <span>Vendor A · Booth 12</span></div>
                                <b>$42.00</b></div>

                            <div class="sx-vpos-sale-row"><div><strong>Handmade Sign</strong>
                                    <span>Vendor C · Wall 4</span></div>
                                <b>$28.00</b></div></div>

                        <div class="sx-vpos-total"><span>Total</span>
                            <strong>$70.00</strong></div></div></aside></div></div></section>

    <section class="sx-vpos-main"><div class="sx-vpos-shell"><div class="sx-vpos-block-grid"><article class="sx-vpos-block"><div class="sx-vpos-icon"><i class="bi bi-person-badge"></i></div>
                    <h2>Vendor-aware checkout</h2>
                    <p>
                        Every sale line can stay connected to the right vendor, booth, location, and product.
                    </p></article>

                <article class="sx-vpos-block"><div class="sx-vpos-icon"><i class="bi bi-upc-scan"></i></div>
                    <h2>Scan fast</h2>
                    <p>
                        Use barcodes, QR codes, lookup codes, or vendor tags to keep checkout moving.
                    </p></article>

                <article class="sx-vpos-block"><div class="sx-vpos-icon"><i class="bi bi-cash-coin"></i></div>
                    <h2>Cleaner payouts</h2>
                    <p>
                        Vendor sales, receipts, commissions, and payout review stay organized after checkout.
                    </p></article></div></div></section>

    <section class="sx-vpos-compare"><div class="sx-vpos-shell"><div class="sx-vpos-compare-grid"><article class="sx-vpos-compare-card sx-vpos-muted"><h2>Without Dorderex</h2>
                    <ul><li>Manual vendor tracking</li>
                        <li>Separate sales or spreadsheets</li>
                        <li>Harder payout review</li>
                        <li>Slower checkout lines</li></ul></article>

                <article class="sx-vpos-compare-card sx-vpos-strong"><h2>With Dorderex</h2>
                    <ul><li>One checkout across vendors</li>
                        <li>Vendor and booth attribution</li>
                        <li>Connected receipts and reporting</li>
                        <li>Cleaner payout workflow</li></ul></article></div></div></section>

    <section class="sx-vpos-cta"><div class="sx-vpos-shell"><div class="sx-vpos-cta-card"><div><div class="sx-vpos-kicker"><i class="bi bi-lightning-charge"></i>
                        Built for busy counters
                    </div>

                    <h2>Run your vendor market from one checkout.</h2>

                    <p>
                        Start with Growth for vendors, booths, checkout, receipts, and payout review.
                    </p></div>

                <div class="sx-vpos-cta-actions"><a href="/signup?plan=growth" class="sx-vpos-btn sx-vpos-btn-primary">
                        Start Growth
                    </a>

                    <a href="/pricing" class="sx-vpos-btn sx-vpos-btn-secondary">
                        View Pricing
                    </a></div></div></div></section></main>


""";

        /// <summary>
        /// This is emitted as an ordinary style element, so its rules are not scoped to this
        /// component, and the sx-vpos- prefix is what keeps them from matching other markup.
        /// Several rules rely on source order at equal specificity. The compare grid first shares
        /// the three-column rule and is then set to two columns. The CTA actions reset the shared
        /// 32px top margin to 0. The muted card's dash replaces the check mark. The 4-column QR
        /// grid turns 16 spans into a 4 by 4 square, with spans 2, 7, 9 and 14 dimmed, so adding or
        /// removing spans shifts that pattern.
        /// </summary>
        private const string PageStyles = """
<style>
    .sx-vpos-page {
        min-height: 100vh;
        overflow: hidden;
        background: radial-gradient(circle at 12% 12%, rgba(73, 161, 255, .22), transparent 30rem), radial-gradient(circle at 86% 18%, rgba(52, 211, 153, .13), transparent 28rem), linear-gradient(180deg, #06111f 0%, #081827 52%, #050d18 100%);
        color: #fff;
    }

    .sx-vpos-shell {
        width: min(1180px, calc(100% - 36px));
        margin: 0 auto;
    }

    .sx-vpos-hero {
        position: relative;
        min-height: calc(100vh - 88px);
        display: flex;
        align-items: center;
        padding: 56px 0;
    }

    .sx-vpos-glow {
        position: absolute;
        border-radius: 999px;
        filter: blur(10px);
        pointer-events: none;
    }

    .sx-vpos-glow-one {
        width: 340px;
        height: 340px;
        left: -120px;
        top: 80px;
        background: rgba(73, 161, 255, .16);
    }

    .sx-vpos-glow-two {
        width: 420px;
        height: 420px;
        right: -150px;
        bottom: 20px;
        background: rgba(52, 211, 153, .10);
    }

    .sx-vpos-grid {
        position: relative;
        z-index: 1;
        display: grid;
        grid-template-columns: minmax(0, 1.05fr) minmax(360px, .78fr);
        gap: 34px;
        align-items: center;
    }

    .sx-vpos-copy {
        max-width: 780px;
    }

    .sx-vpos-kicker {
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

    .sx-vpos-hero h1 {
        margin: 20px 0 0;
        color: #fff;
        font-size: clamp(3.3rem, 7vw, 6.8rem);
        line-height: .88;
        letter-spacing: -.08em;
        font-weight: 950;
    }

    .sx-vpos-hero p {
        max-width: 700px;
        margin: 24px 0 0;
        color: rgba(234, 242, 255, .78);
        font-size: clamp(1.08rem, 1.6vw, 1.28rem);
        line-height: 1.7;
    }

    .sx-vpos-actions,
    .sx-vpos-cta-actions {
        display: flex;
        flex-wrap: wrap;
        gap: 12px;
        margin-top: 32px;
    }

    .sx-vpos-btn {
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

        .sx-vpos-btn:hover {
            transform: translateY(-1px);
            text-decoration: none;
        }

    .sx-vpos-btn-primary {
        color: #fff;
        border: 1px solid rgba(147, 197, 253, .48);
        background: linear-gradient(135deg, #2563eb, #0ea5e9);
        box-shadow: 0 18px 34px rgba(37, 99, 235, .25);
    }

    .sx-vpos-btn-secondary {
        color: #dbeafe;
        border: 1px solid rgba(147, 197, 253, .25);
        background: rgba(15, 23, 42, .58);
    }

    .sx-vpos-proof {
        display: flex;
        flex-wrap: wrap;
        gap: 10px;
        margin-top: 24px;
    }

        .sx-vpos-proof span {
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

        .sx-vpos-proof i {
            color: #86efac;
        }

    .sx-vpos-card {
        border-radius: 30px;
        padding: 18px;
        border: 1px solid rgba(148, 197, 255, .22);
        background: radial-gradient(circle at top right, rgba(73, 161, 255, .22), transparent 42%), linear-gradient(180deg, rgba(15, 42, 68, .94), rgba(7, 24, 40, .96));
        box-shadow: 0 34px 90px rgba(0,0,0,.38), inset 0 1px 0 rgba(255,255,255,.06);
    }

    .sx-vpos-card-top,
    .sx-vpos-sale-row,
    .sx-vpos-total {
        display: flex;
        align-items: center;
        justify-content: space-between;
        gap: 14px;
    }

    .sx-vpos-label {
        color: rgba(234, 242, 255, .58);
        font-size: .78rem;
        font-weight: 850;
        text-transform: uppercase;
        letter-spacing: .09em;
    }

    .sx-vpos-title {
        color: #fff;
        font-size: 1.45rem;
        font-weight: 950;
    }

    .sx-vpos-pill {
        padding: 7px 10px;
        border-radius: 999px;
        border: 1px solid rgba(134, 239, 172, .28);
        background: rgba(34, 197, 94, .14);
        color: #bbf7d0;
        font-size: .78rem;
        font-weight: 900;
    }

    .sx-vpos-scan {
        display: flex;
        align-items: center;
        gap: 10px;
        min-height: 54px;
        margin-top: 18px;
        padding: 0 14px;
        border-radius: 18px;
        border: 1px solid rgba(147, 197, 253, .22);
        background: rgba(2, 6, 23, .34);
        color: rgba(234, 242, 255, .76);
        font-weight: 800;
    }

        .sx-vpos-scan i {
            color: #93c5fd;
            font-size: 1.2rem;
        }

    .sx-vpos-code-wrap {
        margin-top: 14px;
        padding: 16px;
        border-radius: 22px;
        background: rgba(255,255,255,.94);
        box-shadow: 0 18px 42px rgba(0,0,0,.24);
    }

    .sx-vpos-qr {
        display: grid;
        grid-template-columns: repeat(4, 1fr);
        gap: 6px;
        max-width: 128px;
        margin: 0 auto 14px;
    }

        .sx-vpos-qr span {
            aspect-ratio: 1;
            border-radius: 4px;
            background: #07111f;
        }

            .sx-vpos-qr span:nth-child(2),
            .sx-vpos-qr span:nth-child(7),
            .sx-vpos-qr span:nth-child(9),
            .sx-vpos-qr span:nth-child(14) {
                opacity: .35;
            }

    .sx-vpos-barcode {
        height: 38px;
        display: flex;
        justify-content: center;
        align-items: stretch;
        gap: 3px;
    }

        .sx-vpos-barcode span {
            display: block;
            background: #07111f;
            border-radius: 2px;
        }

    .sx-vpos-sale-list {
        display: grid;
        gap: 10px;
        margin-top: 14px;
    }

    .sx-vpos-sale-row,
    .sx-vpos-total {
        padding: 14px;
        border-radius: 18px;
        border: 1px solid rgba(255,255,255,.08);
        background: rgba(255,255,255,.055);
    }

        .sx-vpos-sale-row strong {
            display: block;
            color: #fff;
        }

        .sx-vpos-sale-row span {
            display: block;
            margin-top: 2px;
            color: rgba(234,242,255,.58);
            font-size: .84rem;
            font-weight: 700;
        }

        .sx-vpos-sale-row b,
        .sx-vpos-total strong {
            color: #fff;
            white-space: nowrap;
        }

    .sx-vpos-total {
        margin-top: 14px;
        background: linear-gradient(135deg, rgba(37, 99, 235, .25), rgba(14, 165, 233, .12));
    }

        .sx-vpos-total span {
            color: rgba(234,242,255,.70);
            font-weight: 850;
        }

        .sx-vpos-total strong {
            font-size: 1.8rem;
            letter-spacing: -.045em;
        }

    .sx-vpos-main,
    .sx-vpos-compare {
        padding: 0 0 32px;
    }

    .sx-vpos-block-grid,
    .sx-vpos-compare-grid {
        display: grid;
        grid-template-columns: repeat(3, minmax(0, 1fr));
        gap: 14px;
    }

    .sx-vpos-compare-grid {
        grid-template-columns: repeat(2, minmax(0, 1fr));
    }

    .sx-vpos-block,
    .sx-vpos-compare-card {
        padding: 22px;
        border-radius: 26px;
        border: 1px solid rgba(148, 197, 255, .18);
        background: rgba(15, 42, 68, .72);
        box-shadow: 0 18px 42px rgba(0,0,0,.20);
    }

    .sx-vpos-strong {
        background: radial-gradient(circle at top right, rgba(73, 161, 255, .18), transparent 36%), rgba(15, 42, 68, .86);
        border-color: rgba(147, 197, 253, .34);
    }

    .sx-vpos-icon {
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

    .sx-vpos-block h2,
    .sx-vpos-compare-card h2 {
        margin: 0;
        color: #fff;
        font-size: 1.35rem;
        font-weight: 950;
        letter-spacing: -.035em;
    }

    .sx-vpos-block p {
        margin: 10px 0 0;
        color: rgba(234,242,255,.70);
        line-height: 1.6;
    }

    .sx-vpos-compare-card ul {
        list-style: none;
        margin: 18px 0 0;
        padding: 0;
        display: grid;
        gap: 10px;
    }

    .sx-vpos-compare-card li {
        position: relative;
        padding-left: 24px;
        color: rgba(234,242,255,.76);
        font-weight: 750;
    }

        .sx-vpos-compare-card li::before {
            content: "✓";
            position: absolute;
            left: 0;
            color: #86efac;
            font-weight: 950;
        }

    .sx-vpos-muted li::before {
        content: "–";
        color: rgba(234,242,255,.45);
    }

    .sx-vpos-cta {
        padding: 0 0 56px;
    }

    .sx-vpos-cta-card {
        display: flex;
        align-items: center;
        justify-content: space-between;
        gap: 28px;
        padding: clamp(28px, 5vw, 52px);
        border-radius: 32px;
        border: 1px solid rgba(73, 161, 255, .22);
        background: radial-gradient(circle at top right, rgba(73, 161, 255, .18), transparent 36%), linear-gradient(180deg, rgba(12, 30, 50, .92), rgba(8, 20, 35, .96));
        box-shadow: 0 24px 60px rgba(0,0,0,.26), inset 0 1px 0 rgba(255,255,255,.05);
    }

    .sx-vpos-cta h2 {
        max-width: 760px;
        margin: 16px 0 0;
        color: #fff;
        font-size: clamp(2rem, 4vw, 4rem);
        line-height: .96;
        letter-spacing: -.055em;
        font-weight: 950;
    }

    .sx-vpos-cta p {
        max-width: 680px;
        margin: 16px 0 0;
        color: rgba(234, 242, 255, .72);
        line-height: 1.65;
        font-size: 1.05rem;
    }

    .sx-vpos-cta-actions {
        margin-top: 0;
        flex-shrink: 0;
        justify-content: flex-end;
    }

    @media (max-width: 991.98px) {
        .sx-vpos-hero {
            min-height: auto;
            padding-top: 34px;
        }

        .sx-vpos-grid,
        .sx-vpos-block-grid,
        .sx-vpos-compare-grid {
            grid-template-columns: 1fr;
        }

        .sx-vpos-preview {
            max-width: 560px;
        }

        .sx-vpos-cta-card {
            flex-direction: column;
            align-items: flex-start;
        }
    }

    @media (max-width: 767.98px) {
        .sx-vpos-shell {
            width: min(100% - 24px, 1180px);
        }

        .sx-vpos-hero h1 {
            font-size: clamp(3rem, 18vw, 4.75rem);
        }

        .sx-vpos-actions,
        .sx-vpos-cta-actions {
            width: 100%;
        }

        .sx-vpos-btn {
            width: 100%;
        }

        .sx-vpos-card,
        .sx-vpos-cta-card {
            border-radius: 24px;
        }
    }
</style>
""";

        /// <summary>
        /// Each call writes the same frames in the same order, so after the first render the diff
        /// finds nothing to change. The sequence numbers 0 to 5 are literal constants that increase
        /// in source order. The diff uses them to match frames between renders, so they must stay
        /// fixed literals rather than computed values. Any frame inserted later needs its own
        /// unique number that keeps the order increasing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // PageTitle is the framework component from the Web namespace that sets the browser
            // document title. Its content goes to the document head through the framework's head
            // outlet rather than into this page's own markup, so it adds nothing visible inside
            // the page body.
            builder.OpenComponent<PageTitle>(0);
            // The title text is passed as the ChildContent parameter, a RenderFragment lambda that
            // receives its own builder. The cast is what lets the lambda be stored as that
            // delegate type. Its sequence number 2 belongs to the nested fragment's own frame
            // list, not to this method's frames. AddContent encodes its text, so the vertical bar
            // and spaces appear literally in the title.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Vendor Market POS | Dorderex")));
            // This closes the component frame opened above. The markup frames that follow would
            // otherwise be recorded as children of PageTitle instead of as its siblings.
            builder.CloseComponent();
            // Adds two CRLF line breaks as a markup frame. This is only whitespace between the
            // title component, which renders nothing in place, and the page content.
            builder.AddMarkupContent(3, "\r\n\r\n");
            // AddMarkupContent inserts the string as raw HTML without encoding, unlike AddContent,
            // so the constant's tags become real elements. The whole constant is recorded as a
            // single frame, and the diff compares it as one string. Because the value is const,
            // later renders leave this block of the DOM untouched. Any edit to the constant
            // replaces the whole block rather than patching individual elements.
            builder.AddMarkupContent(4, PageMarkup);
            // The style element is added after the page content as a sibling, and the browser
            // applies its rules to the whole document wherever the element sits. Because it is
            // part of this component's output, it is removed along with the page when the router
            // navigates away. The sx-vpos- rules therefore apply only while this page is rendered.
            builder.AddMarkupContent(5, PageStyles);
        }
    }
}
