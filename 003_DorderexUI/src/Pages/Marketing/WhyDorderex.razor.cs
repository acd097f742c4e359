/*
 * Renders a static marketing page at a fixed route by building the render tree by hand in C#
 * rather than from Razor markup. BuildRenderTree emits, in order, a page title, a head script
 * holding schema.org FAQ structured data, a large constant block of page HTML, and a constant
 * style block. Only the structured data is computed at render time: the FAQ list property feeds
 * FaqJsonLd, which maps each item into nested dictionaries and serializes them to JSON. The
 * component has no fields and no parameters, so every render produces the same output.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Text.Json;

namespace Dorderex.UI.Pages.Marketing
{
    /// <summary>
    /// The router matches this path to the class through RouteAttribute. Links elsewhere that point
    /// to this page must use exactly this path.
    /// </summary>
    [Route("/why-dorderex")]
    public class WhyDorderex : ComponentBase
    {
        /// <summary>
        /// Sequence numbers 0 to 11 are literal constants that rise in source order. The diffing
        /// step uses them to pair each frame with the same frame from the previous render, so a new
        /// frame needs its own number and existing numbers should not be reused or reordered. The
        /// numbers inside the two child fragments continue the count rather than starting again at
        /// zero.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // PageTitle takes its text from a ChildContent fragment rather than an attribute. The
            // fragment therefore receives its own builder, named title, and writes the text into
            // that builder.
            builder.OpenComponent<PageTitle>(0);
            // The cast is needed because AddAttribute accepts an object value. Without it the
            // lambda has no delegate type, and RenderFragment is the type that ChildContent
            // expects.
            builder.AddAttribute(1, nameof(PageTitle.ChildContent), (RenderFragment)(title =>
            {
                // AddContent with a plain string HTML-encodes the text, so the pipe character and
                // any other special characters in the title appear literally.
                title.AddContent(2, "Why Dorderex | Dorderex");
            }));
            // Every OpenComponent must be matched by CloseComponent before the next sibling frame.
            // Otherwise the frames that follow would be nested inside PageTitle.
            builder.CloseComponent();
            // These are literal line breaks between blocks. They add whitespace text nodes only,
            // with no visible effect, and keep sequence number 3 in use.
            builder.AddMarkupContent(3, "\r\n\r\n");

            // HeadContent places its child content in the document head rather than at this spot
            // in the body. This is where search engines look for the JSON-LD script.
            builder.OpenComponent<HeadContent>(4);
            // This fragment builds a single script element, opened, filled and closed inside the
            // lambda, so it leaves no element open for the outer builder.
            builder.AddAttribute(5, nameof(HeadContent.ChildContent), (RenderFragment)(head =>
            {
                // OpenElement and CloseElement must pair up inside this fragment, because the
                // fragment's builder is separate from the outer one.
                head.OpenElement(6, "script");
                // The type application/ld+json makes the browser treat the script as data and
                // never run it. Crawlers read it as JSON-LD structured data.
                head.AddAttribute(7, "type", "application/ld+json");
                head.AddContent(8, new MarkupString(FaqJsonLd));
                // This closes the script element. The fragment adds nothing else to the head.
                head.CloseElement();
            }));
            // This closes HeadContent. The page markup that follows goes back into the normal body
            // flow.
            builder.CloseComponent();
            // These are more whitespace-only line breaks between the head block and the page body.
            builder.AddMarkupContent(9, "\r\n\r\n");

            // AddMarkupContent inserts the constant as raw HTML without encoding. Entities in
            // PageMarkup such as &amp; must therefore already be written in encoded form.
            builder.AddMarkupContent(10, PageMarkup);
            // The style block goes out as raw markup after the page HTML, so it is a style element
            // inside the body rather than in the head. Its rules apply to the whole document while
            // this component is shown, and its selectors match only the sx-why and sx-compare
            // class names used in PageMarkup.
            builder.AddMarkupContent(11, PageStyles);
        }

        /// <summary>
        /// This is an expression-bodied property, so each read builds a new list of the six items.
        /// Items appear in the JSON-LD in the order listed here. This text exists only in the
        /// structured data, since PageMarkup holds no FAQ section, so editing an answer changes
        /// nothing visible on the page.
        /// </summary>
        private IReadOnlyList<FaqItem> FaqItems => new List<FaqItem>
        {
            new(
                Question: "Is Dorderex only for vendor markets?",
                Answer:
                "No. Dorderex is built especially for vendor markets, antique malls, flea markets, consignment stores, thrift stores, seasonal retail, and other businesses that need barcode POS, inventory, and vendor tracking."
            ),
            new(
                Question: "Can I check out items from multiple vendors?",
                Answer:
                "Yes. Dorderex allows items from multiple vendors to be sold in one checkout while keeping each item connected to the correct vendor and sale record."
            ),
            new(
                Question: "Can vendors have their own login?",
                Answer:
                "Yes. Growth and Marketplace plans include vendor portal access so vendors can manage their own products and view relevant sales information."
            ),
            new(
                Question: "Does Dorderex track commissions?",
                Answer:
                "Yes. Dorderex keeps vendor sales and commission details connected so payout review is easier and less dependent on spreadsheets."
            ),
            new(
                Question: "Does Dorderex process card payments?",
                Answer:
                "No. Dorderex is designed to work alongside your existing card terminal or payment processor."
            ),
            new(
                Question: "Is Dorderex subscription-only?",
                Answer:
                "No. Dorderex offers cloud plans and local license options."
            )
        };

        private string FaqJsonLd =>
            JsonSerializer.Serialize(new Dictionary<string, object>
            {
                ["@context"] = "https://schema.org",
                ["@type"] = "FAQPage",
                ["mainEntity"] = FaqItems.Select(x => new Dictionary<string, object>
                {
                    ["@type"] = "Question",
                    ["name"] = x.Question,
                    ["acceptedAnswer"] = new Dictionary<string, object>
                    {
                        ["@type"] = "Answer",
                        ["text"] = x.Answer
                    }
                })
            });

        /// <summary>
        /// This is a positional record whose two properties are the constructor parameters. The
        /// named arguments in FaqItems bind to these names, so renaming a parameter also means
        /// updating each entry in that list.
        /// </summary>
        private sealed record FaqItem(
            string Question,
            string Answer
        );

        /// <summary>
        /// This is a raw string literal whose closing delimiter sits at column zero. No indentation
        /// is stripped, and each line keeps its leading spaces, which HTML ignores. The sample sale
        /// rows are fixed text: the total of $88.50 is 42.00 + 28.00 + 18.50 typed by hand, so
        /// changing a row price also means updating the total. The bi classes only name icons, and
        /// the rules here style just the boxes and colours around them.
        /// </summary>
        private const string PageMarkup = """
<main class="sx-why-page" role="main"><section class="sx-why-hero"><div class="sx-why-glow sx-why-glow-one"></div>
        <div class="sx-why-glow sx-why-glow-two"></div>

        <div class="sx-why-shell"><div class="sx-why-grid"><section class="sx-why-copy"><div class="sx-why-kicker"><i class="bi bi-stars"></i>
                        Built for Vendor Markets
                    </div>

                    <h1>Run your entire vendor market from one platform.</h1>

                    <p>
                        Dorderex is an all-in-one platform designed for vendor markets, antique malls, flea markets,
                        consignment stores, thrift stores, and seasonal retail. Manage vendors, booths, products,
                        inventory, sales, receipts, commissions, and public marketplace pages from one connected system.
                    </p>

                    <div class="sx-why-actions"><a class="sx-why-btn sx-why-btn-primary" href="/features">Explore Features</a>
                        <a class="sx-why-btn sx-why-btn-secondary" href="/pricing">See Pricing</a></div>

                    <div class="sx-why-proof"><span><i class="bi bi-check2"></i> Vendor POS</span>
                        <span><i class="bi bi-check2"></i> Booth &amp; Vendor Management</span>
                        <span><i class="bi bi-check2"></i> Inventory &amp; Barcode Tracking</span>
                        <span><i class="bi bi-check2"></i> Vendor Websites</span>
                        <span><i class="bi bi-check2"></i> Marketplace Ready</span>
                        <span><i class="bi bi-check2"></i> Sales &amp; Commission Reports</span></div></section>

                <aside class="sx-why-preview"><div class="sx-why-card"><div class="sx-why-card-top"><div><div class="sx-why-label">Multi-vendor checkout</div>
                                <div class="sx-why-title">One sale. Every vendor tracked.</div></div>
                            <span class="sx-why-pill">Connected</span></div>

                        <div class="sx-why-sale-list"><div class="sx-why-sale-row"><div><strong>Vintage Lamp</strong>
                                    <span>Vendor A · Booth 12</span></div>
                                <b>$42.00</b></div>

                            <div class="sx-why-sale-row"><div><strong>Handmade Sign</strong>
                                    <span>Vendor C · Wall 4</span></div>
                                <b>$28.00</b></div>

                            <div class="sx-why-sale-row"><div><strong>Antique Bowl</strong>
                                    <span>Vendor B · Case 2</span></div>
                                <b>$18.50</b></div></div>

                        <div class="sx-why-total"><span>Total sale</span>
                            <strong>$88.50</strong></div></div></aside></div></div></section>

    <section class="sx-why-main"><div class="sx-why-shell"><div class="sx-why-block-grid"><article class="sx-why-block"><div class="sx-why-icon"><i class="bi bi-cart-check"></i></div>
                    <h2>One checkout for every vendor</h2>
                    <p>
                        Sell products from multiple vendors in one cart while keeping every item connected to the right seller,
                        booth, receipt, and sale record.
                    </p></article>

                <article class="sx-why-block"><div class="sx-why-icon"><i class="bi bi-shop"></i></div>
                    <h2>Vendor management built in</h2>
                    <p>
                        Manage vendors, products, applications, assignments, sales, commissions, and payout review without
                        depending on scattered spreadsheets.
                    </p></article>

                <article class="sx-why-block"><div class="sx-why-icon"><i class="bi bi-map"></i></div>
                    <h2>Booth and location tracking</h2>
                    <p>
                        Organize booths, shelves, cases, tables, walls, rooms, and shared selling spaces so every item has a clear location.
                    </p></article>

                <article class="sx-why-block"><div class="sx-why-icon"><i class="bi bi-upc-scan"></i></div>
                    <h2>Barcode and tag ready</h2>
                    <p>
                        Use barcodes, QR codes, lookup codes, or vendor tags to speed up checkout and reduce manual entry mistakes.
                    </p></article>

                <article class="sx-why-block"><div class="sx-why-icon"><i class="bi bi-globe"></i></div>
                    <h2>Public market pages</h2>
                    <p>
                        Give your market a public-facing site with products, vendor listings, booth maps, applications, and contact details.
                    </p></article>

                <article class="sx-why-block"><div class="sx-why-icon"><i class="bi bi-cash-coin"></i></div>
                    <h2>Sales and commission reports</h2>
                    <p>
                        Review sales by vendor, track commission details, and make payout review faster with connected sale history.
                    </p></article></div></div></section>

    <section class="sx-why-compare"><div class="sx-why-shell"><div class="sx-why-compare-grid"><article class="sx-compare-card sx-compare-muted"><h2>Typical POS</h2>
                    <ul><li>Built for one store owner</li>
                        <li>Vendor tracking handled manually</li>
                        <li>Booth maps managed separately</li>
                        <li>Payout review depends on spreadsheets</li>
                        <li>Public vendor pages usually require another tool</li></ul></article>

                <article class="sx-compare-card sx-compare-strong"><h2>Dorderex</h2>
                    <ul><li>Built for many vendors under one market</li>
                        <li>One checkout across multiple sellers</li>
                        <li>Booth, location, and product tracking</li>
                        <li>Sales and commission reporting</li>
                        <li>Public marketplace pages included</li></ul></article></div></div></section>

    <section class="sx-why-cta"><div class="sx-why-shell"><div class="sx-why-cta-card"><div><div class="sx-why-kicker"><i class="bi bi-shop"></i>
                        Built for vendor-based retail
                    </div>

                    <h2>Stop forcing a basic POS to run a vendor market.</h2>

                    <p>
                        Dorderex keeps checkout, vendors, booths, products, receipts, commissions, reports, and public market pages connected
                        so you can run the business with less manual work.
                    </p></div>

                <div class="sx-why-cta-actions"><a class="sx-why-btn sx-why-btn-primary" href="/pricing">See Plans</a>
                    <a class="sx-why-btn sx-why-btn-secondary" href="/features">Explore Features</a></div></div></div></section></main>


""";

        /// <summary>
        /// These are global rules emitted as a style element. A later rule with the same selector
        /// weight overrides an earlier one. For example, the second .sx-why-compare-grid rule turns
        /// the shared three-column grid into two columns, and .sx-compare-muted li::before replaces
        /// the check mark with a dash. The hero heading uses clamp: at a 1000px viewport, 6.4vw is
        /// 64px, or 4rem at a 16px root, which falls between 3.1rem and 6.3rem. Below 991.98px all
        /// grids drop to one column and the CTA card stacks. Below 767.98px the buttons stretch to
        /// full width.
        /// </summary>
        private const string PageStyles = """
<style>
    .sx-why-page {
        min-height: 100vh;
        overflow: hidden;
        background: radial-gradient(circle at 12% 12%, rgba(73, 161, 255, .22), transparent 30rem), radial-gradient(circle at 86% 18%, rgba(52, 211, 153, .13), transparent 28rem), linear-gradient(180deg, #06111f 0%, #081827 52%, #050d18 100%);
        color: #fff;
    }

    .sx-why-shell {
        width: min(1180px, calc(100% - 36px));
        margin: 0 auto;
    }

    .sx-why-hero {
        position: relative;
        min-height: calc(100vh - 88px);
        display: flex;
        align-items: center;
        padding: 56px 0;
    }

    .sx-why-glow {
        position: absolute;
        border-radius: 999px;
        filter: blur(10px);
        pointer-events: none;
    }

    .sx-why-glow-one {
        width: 340px;
        height: 340px;
        left: -120px;
        top: 80px;
        background: rgba(73, 161, 255, .16);
    }

    .sx-why-glow-two {
        width: 420px;
        height: 420px;
        right: -150px;
        bottom: 20px;
        background: rgba(52, 211, 153, .10);
    }

    .sx-why-grid {
        position: relative;
        z-index: 1;
        display: grid;
        grid-template-columns: minmax(0, 1.05fr) minmax(360px, .78fr);
        gap: 34px;
        align-items: center;
    }

    .sx-why-copy {
        max-width: 800px;
    }

    .sx-why-kicker {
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

    .sx-why-hero h1 {
        margin: 20px 0 0;
        color: #fff;
        font-size: clamp(3.1rem, 6.4vw, 6.3rem);
        line-height: .9;
        letter-spacing: -.08em;
        font-weight: 950;
    }

    .sx-why-hero p {
        max-width: 760px;
        margin: 24px 0 0;
        color: rgba(234, 242, 255, .78);
        font-size: clamp(1.08rem, 1.6vw, 1.28rem);
        line-height: 1.7;
    }

    .sx-why-actions,
    .sx-why-cta-actions {
        display: flex;
        flex-wrap: wrap;
        gap: 12px;
        margin-top: 32px;
    }

    .sx-why-btn {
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

        .sx-why-btn:hover {
            transform: translateY(-1px);
            text-decoration: none;
        }

    .sx-why-btn-primary {
        color: #fff;
        border: 1px solid rgba(147, 197, 253, .48);
        background: linear-gradient(135deg, #2563eb, #0ea5e9);
        box-shadow: 0 18px 34px rgba(37, 99, 235, .25);
    }

    .sx-why-btn-secondary {
        color: #dbeafe;
        border: 1px solid rgba(147, 197, 253, .25);
        background: rgba(15, 23, 42, .58);
    }

    .sx-why-proof {
        display: flex;
        flex-wrap: wrap;
        gap: 10px;
        margin-top: 24px;
    }

        .sx-why-proof span {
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

        .sx-why-proof i {
            color: #86efac;
        }

    .sx-why-card {
        border-radius: 30px;
        padding: 18px;
        border: 1px solid rgba(148, 197, 255, .22);
        background: radial-gradient(circle at top right, rgba(73, 161, 255, .22), transparent 42%), linear-gradient(180deg, rgba(15, 42, 68, .94), rgba(7, 24, 40, .96));
        box-shadow: 0 34px 90px rgba(0, 0, 0, .38), inset 0 1px 0 rgba(255,255,255,.06);
    }

    .sx-why-card-top,
    .sx-why-sale-row,
    .sx-why-total {
        display: flex;
        align-items: center;
        justify-content: space-between;
        gap: 14px;
    }

    .sx-why-label {
        color: rgba(234, 242, 255, .58);
        font-size: .78rem;
        font-weight: 850;
        text-transform: uppercase;
        letter-spacing: .09em;
    }

    .sx-why-title {
        color: #fff;
        font-size: 1.45rem;
        line-height: 1.1;
        font-weight: 950;
    }

    .sx-why-pill {
        padding: 7px 10px;
        border-radius: 999px;
        border: 1px solid rgba(134, 239, 172, .28);
        background: rgba(34, 197, 94, .14);
        color: #bbf7d0;
        font-size: .78rem;
        font-weight: 900;
    }

    .sx-why-sale-list {
        display: grid;
        gap: 10px;
        margin-top: 18px;
    }

    .sx-why-sale-row,
    .sx-why-total {
        padding: 14px;
        border-radius: 18px;
        border: 1px solid rgba(255,255,255,.08);
        background: rgba(255,255,255,.055);
    }

        .sx-why-sale-row strong {
            display: block;
            color: #fff;
        }

        .sx-why-sale-row span {
            display: block;
            margin-top: 2px;
            color: rgba(234,242,255,.58);
            font-size: .84rem;
            font-weight: 700;
        }

        .sx-why-sale-row b,
        .sx-why-total strong {
            color: #fff;
            white-space: nowrap;
        }

    .sx-why-total {
        margin-top: 14px;
        background: linear-gradient(135deg, rgba(37, 99, 235, .25), rgba(14, 165, 233, .12));
    }

        .sx-why-total span {
            color: rgba(234,242,255,.70);
            font-weight: 850;
        }

        .sx-why-total strong {
            font-size: 1.8rem;
            letter-spacing: -.045em;
        }

    .sx-why-main,
    .sx-why-compare {
        padding: 0 0 32px;
    }

    .sx-why-block-grid,
    .sx-why-compare-grid {
        display: grid;
        grid-template-columns: repeat(3, minmax(0, 1fr));
        gap: 14px;
    }

    .sx-why-compare-grid {
        grid-template-columns: repeat(2, minmax(0, 1fr));
    }

    .sx-why-block,
    .sx-compare-card {
        padding: 22px;
        border-radius: 26px;
        border: 1px solid rgba(148, 197, 255, .18);
        background: rgba(15, 42, 68, .72);
        box-shadow: 0 18px 42px rgba(0,0,0,.20);
    }

    .sx-compare-strong {
        background: radial-gradient(circle at top right, rgba(73, 161, 255, .18), transparent 36%), rgba(15, 42, 68, .86);
        border-color: rgba(147, 197, 253, .34);
    }

    .sx-why-icon {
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

    .sx-why-block h2,
    .sx-compare-card h2 {
        margin: 0;
        color: #fff;
        font-size: 1.35rem;
        font-weight: 950;
        letter-spacing: -.035em;
    }

    .sx-why-block p {
        margin: 10px 0 0;
        color: rgba(234,242,255,.70);
        line-height: 1.6;
    }

    .sx-compare-card ul {
        list-style: none;
        margin: 18px 0 0;
        padding: 0;
        display: grid;
        gap: 10px;
    }

    .sx-compare-card li {
        position: relative;
        padding-left: 24px;
        color: rgba(234,242,255,.76);
        font-weight: 750;
    }

        .sx-compare-card li::before {
            content: "✓";
            position: absolute;
            left: 0;
            color: #86efac;
            font-weight: 950;
        }

    .sx-compare-muted li::before {
        content: "–";
        color: rgba(234,242,255,.45);
    }

    .sx-why-cta {
        padding: 0 0 56px;
    }

    .sx-why-cta-card {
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

    .sx-why-cta h2 {
        max-width: 760px;
        margin: 16px 0 0;
        color: #fff;
        font-size: clamp(2rem, 4vw, 4rem);
        line-height: .96;
        letter-spacing: -.055em;
        font-weight: 950;
    }

    .sx-why-cta p {
        max-width: 680px;
        margin: 16px 0 0;
        color: rgba(234, 242, 255, .72);
        line-height: 1.65;
        font-size: 1.05rem;
    }

    .sx-why-cta-actions {
        margin-top: 0;
        flex-shrink: 0;
        justify-content: flex-end;
    }

    @media (max-width: 991.98px) {
        .sx-why-hero {
            min-height: auto;
            padding-top: 34px;
        }

        .sx-why-grid,
        .sx-why-block-grid,
        .sx-why-compare-grid {
            grid-template-columns: 1fr;
        }

        .sx-why-preview {
            max-width: 560px;
        }

        .sx-why-cta-card {
            flex-direction: column;
            align-items: flex-start;
        }
    }

    @media (max-width: 767.98px) {
        .sx-why-shell {
            width: min(100% - 24px, 1180px);
        }

        .sx-why-hero h1 {
            font-size: clamp(3rem, 18vw, 4.75rem);
        }

        .sx-why-actions,
        .sx-why-cta-actions {
            width: 100%;
        }

        .sx-why-btn {
            width: 100%;
        }

        .sx-why-card,
        .sx-why-cta-card {
            border-radius: 24px;
        }
    }
</style>
""";
    }
}
