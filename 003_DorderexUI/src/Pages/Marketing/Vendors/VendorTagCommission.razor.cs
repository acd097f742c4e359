/*
 * Renders a static marketing page that explains a commission rule which favours vendor items
 * uploaded before checkout over items typed in at the register. All content comes from three
 * string constants: a title handed to the PageTitle component, an HTML body and a style block. One
 * BuildRenderTree override writes them out in that order as render frames. Nothing is bound to
 * data or state, so every render produces the same frames. The commission wording on the page is
 * fixed text, not computed values. Class names in the markup and selectors in the styles have to
 * be kept in step by hand.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Dorderex.UI.Pages.Marketing.Vendors
{
    /// <summary>
    /// Blazor's router finds components that carry this attribute in the assemblies it scans, and
    /// renders this one when the browser path matches the template. The template has no parameters
    /// or constraints, so only this exact path matches; the router compares paths
    /// case-insensitively. The class derives straight from ComponentBase and builds its own render
    /// tree, so everything it outputs is defined in this file. The paths inside the markup, such as
    /// the link back to the vendor tag system page, are plain anchors and are not checked against
    /// any route.
    /// </summary>
    [Route("/vendor-tag-system/commission")]
    public class VendorTagCommission : ComponentBase
    {
        /// <summary>
        /// This value is passed as text content, not as markup, so the renderer HTML-encodes it.
        /// Any angle brackets or ampersands in it would therefore show literally in the browser
        /// tab. PageTitle hands the text to a HeadOutlet, so the tab title changes only in an app
        /// that renders one; without a HeadOutlet this constant has no visible effect. Because it
        /// is a const, every render and every visitor gets the same title.
        /// </summary>
        private const string PageTitleText = "Vendor Tag Commission Model | Dorderex";

        /// <summary>
        /// This is a C# raw string literal. The whitespace in front of the closing triple quote is
        /// stripped from every line, so each content line must be indented at least that far or the
        /// file will not compile. The renderer emits the string verbatim as one markup frame and
        /// never parses or encodes it, so it must be well-formed HTML by itself; an unclosed tag
        /// would swallow the style frame that follows. The sections run in this order: hero,
        /// uploaded-versus-manual comparison, example policy, benefits and closing call to action.
        /// </summary>
        private const string PageMarkup = """
            <main class="sx-commission-page" role="main"><section class="sx-commission-hero"><div class="sx-commission-glow sx-commission-glow-one"></div>
                    <div class="sx-commission-glow sx-commission-glow-two"></div>

                    <div class="sx-commission-shell"><div class="sx-commission-grid"><section class="sx-commission-copy"><div class="sx-commission-kicker"><i class="bi bi-percent"></i>
                                    Commission Advantage
                                </div>

                                <h1>Reward vendors who make checkout easier.</h1>

                                <p>
                                    When vendors upload items before checkout, your team spends less time manually entering tags.
                                    Dorderex helps you support a cleaner commission model around that workflow.
                                </p>

                                <div class="sx-commission-actions"><a class="sx-commission-btn sx-commission-btn-primary" href="/pricing?intent=signup&plan=marketplace">
                                        View Pricing
                                    </a>

                                    <a class="sx-commission-btn sx-commission-btn-secondary" href="/vendor-tag-system">
                                        Vendor Tag System
                                    </a></div>

                                <div class="sx-commission-proof"><span><i class="bi bi-check2"></i> Uploaded items</span>
                                    <span><i class="bi bi-check2"></i> Manual-entry tracking</span>
                                    <span><i class="bi bi-check2"></i> Cleaner payouts</span></div></section>

                            <aside class="sx-commission-preview" aria-label="Commission preview"><div class="sx-commission-card"><div class="sx-commission-card-top"><div><div class="sx-commission-label">Commission Rule</div>
                                            <div class="sx-commission-title">Uploaded vs Manual</div></div>
                                        <span class="sx-commission-pill">Flexible</span></div>

                                    <div class="sx-commission-line sx-commission-good"><div><strong>Uploaded item</strong>
                                            <span>Vendor entered before checkout</span></div>
                                        <b>Standard</b></div>

                                    <div class="sx-commission-line sx-commission-warn"><div><strong>Manual item</strong>
                                            <span>Cashier enters at checkout</span></div>
                                        <b>Extra</b></div>

                                    <div class="sx-commission-note"><i class="bi bi-calculator"></i>
                                        Use commission rules to encourage vendors to upload inventory early.
                                    </div></div></aside></div></div></section>

                <section class="sx-commission-main"><div class="sx-commission-shell"><div class="sx-commission-compare-grid"><article class="sx-commission-compare-card sx-commission-muted"><div class="sx-commission-tag sx-commission-tag-warn">
                                    Higher manual work
                                </div>

                                <h2>No-upload vendor item</h2>

                                <p>
                                    The vendor brings tagged items, but the item was not entered into Dorderex ahead of time.
                                    The owner or cashier must manually enter details at checkout.
                                </p>

                                <ul><li>More manual entry</li>
                                    <li>More chance of mistakes</li>
                                    <li>Slower checkout</li>
                                    <li>Less immediate vendor visibility</li></ul></article>

                            <article class="sx-commission-compare-card sx-commission-strong"><div class="sx-commission-tag sx-commission-tag-ok">
                                    Lower manual work
                                </div>

                                <h2>Uploaded vendor item</h2>

                                <p>
                                    The vendor enters the item in the portal before the sale. At checkout, the owner scans
                                    or types the tag and Dorderex matches it automatically.
                                </p>

                                <ul><li>Faster checkout</li>
                                    <li>Cleaner reporting</li>
                                    <li>Real-time vendor visibility</li>
                                    <li>Better commission transparency</li></ul></article></div></div></section>

                <section class="sx-policy-section"><div class="sx-commission-shell"><div class="sx-policy-card"><div><div class="sx-commission-kicker"><i class="bi bi-chat-square-text"></i>
                                    Example Policy
                                </div>

                                <h2>Make the rule simple for vendors to understand.</h2>

                                <p>
                                    Vendors who enter items into Dorderex before checkout receive standard commission processing.
                                    Items not entered ahead of time may receive an additional manual-entry commission because staff
                                    must enter product, price, vendor, and tag details at the register.
                                </p></div>

                            <div class="sx-policy-mini-grid"><div><strong>Standard commission</strong>
                                    <span>Uploaded vendor inventory</span></div>

                                <div><strong>Additional commission</strong>
                                    <span>Manual/no-upload items</span></div>

                                <div><strong>Vendor incentive</strong>
                                    <span>Upload items early</span></div></div></div></div></section>

                <section class="sx-commission-benefits"><div class="sx-commission-shell"><div class="sx-benefit-grid"><article class="sx-benefit-card"><div class="sx-benefit-icon"><i class="bi bi-chat-square-text"></i></div>
                                <h2>Clear expectations</h2>
                                <p>Vendors understand why uploading inventory before checkout matters.</p></article>

                            <article class="sx-benefit-card"><div class="sx-benefit-icon"><i class="bi bi-receipt-cutoff"></i></div>
                                <h2>Better records</h2>
                                <p>Sales stay tied to item, vendor, location, receipt, and commission details.</p></article>

                            <article class="sx-benefit-card"><div class="sx-benefit-icon"><i class="bi bi-people"></i></div>
                                <h2>Less owner work</h2>
                                <p>The more vendors participate, the less your register team has to type manually.</p></article></div></div></section>

                <section class="sx-commission-cta"><div class="sx-commission-shell"><div class="sx-commission-cta-card"><div><div class="sx-commission-kicker"><i class="bi bi-lightning-charge"></i>
                                    Better vendor habits
                                </div>

                                <h2>Use commission rules to encourage uploaded inventory.</h2>

                                <p>
                                    Give vendors a reason to enter items before checkout and give yourself cleaner sales,
                                    commission, and payout records.
                                </p></div>

                            <div class="sx-commission-cta-actions"><a class="sx-commission-btn sx-commission-btn-primary" href="/pricing?intent=signup&plan=marketplace">
                                    View Pricing
                                </a>

                                <a class="sx-commission-btn sx-commission-btn-secondary" href="/vendor-tag-system/vendors">
                                    See Vendor Benefits
                                </a></div></div></div></section></main>


            """;

        /// <summary>
        /// These rules target the class names in PageMarkup and are emitted as a plain style
        /// element, not through CSS isolation. Several rule pairs have equal specificity, so source
        /// order decides which one wins. The later .sx-benefit-grid rule turns the shared
        /// two-column grid into three columns. The later .sx-commission-muted li::before replaces
        /// the check mark with a dash on the no-upload card. The media blocks sit last so that
        /// their one-column layouts win at 991.98px wide and below. Width example: at a 1000px
        /// viewport the shell is min(1180, 1000 - 36) = 964px, and at 1400px it is capped at
        /// 1180px.
        /// </summary>
        private const string PageStyles = """
            <style>
                .sx-commission-page {
                    min-height: 100vh;
                    overflow: hidden;
                    background: radial-gradient(circle at 12% 12%, rgba(73, 161, 255, .22), transparent 30rem), radial-gradient(circle at 86% 18%, rgba(52, 211, 153, .13), transparent 28rem), linear-gradient(180deg, #06111f 0%, #081827 52%, #050d18 100%);
                    color: #fff;
                }

                .sx-commission-shell {
                    width: min(1180px, calc(100% - 36px));
                    margin: 0 auto;
                }

                .sx-commission-hero {
                    position: relative;
                    min-height: calc(100vh - 88px);
                    display: flex;
                    align-items: center;
                    padding: 56px 0;
                }

                .sx-commission-glow {
                    position: absolute;
                    border-radius: 999px;
                    filter: blur(10px);
                    pointer-events: none;
                }

                .sx-commission-glow-one {
                    width: 340px;
                    height: 340px;
                    left: -120px;
                    top: 80px;
                    background: rgba(73, 161, 255, .16);
                }

                .sx-commission-glow-two {
                    width: 420px;
                    height: 420px;
                    right: -150px;
                    bottom: 20px;
                    background: rgba(52, 211, 153, .10);
                }

                .sx-commission-grid {
                    position: relative;
                    z-index: 1;
                    display: grid;
                    grid-template-columns: minmax(0, 1.05fr) minmax(360px, .78fr);
                    gap: 34px;
                    align-items: center;
                }

                .sx-commission-copy {
                    max-width: 790px;
                }

                .sx-commission-kicker {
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

                .sx-commission-hero h1 {
                    margin: 20px 0 0;
                    color: #fff;
                    font-size: clamp(3.2rem, 6.7vw, 6.5rem);
                    line-height: .9;
                    letter-spacing: -.08em;
                    font-weight: 950;
                }

                .sx-commission-hero p {
                    max-width: 700px;
                    margin: 24px 0 0;
                    color: rgba(234, 242, 255, .78);
                    font-size: clamp(1.08rem, 1.6vw, 1.28rem);
                    line-height: 1.7;
                }

                .sx-commission-actions,
                .sx-commission-cta-actions {
                    display: flex;
                    flex-wrap: wrap;
                    gap: 12px;
                    margin-top: 32px;
                }

                .sx-commission-btn {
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

                    .sx-commission-btn:hover {
                        transform: translateY(-1px);
                        text-decoration: none;
                    }

                .sx-commission-btn-primary {
                    color: #fff;
                    border: 1px solid rgba(147, 197, 253, .48);
                    background: linear-gradient(135deg, #2563eb, #0ea5e9);
                    box-shadow: 0 18px 34px rgba(37, 99, 235, .25);
                }

                .sx-commission-btn-secondary {
                    color: #dbeafe;
                    border: 1px solid rgba(147, 197, 253, .25);
                    background: rgba(15, 23, 42, .58);
                }

                    .sx-commission-btn-secondary:hover {
                        color: #fff;
                        border-color: rgba(147, 197, 253, .55);
                        background: rgba(37, 99, 235, .16);
                    }

                .sx-commission-proof {
                    display: flex;
                    flex-wrap: wrap;
                    gap: 10px;
                    margin-top: 24px;
                }

                    .sx-commission-proof span {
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

                    .sx-commission-proof i {
                        color: #86efac;
                    }

                .sx-commission-card {
                    border-radius: 30px;
                    padding: 18px;
                    border: 1px solid rgba(148, 197, 255, .22);
                    background: radial-gradient(circle at top right, rgba(73, 161, 255, .22), transparent 42%), linear-gradient(180deg, rgba(15, 42, 68, .94), rgba(7, 24, 40, .96));
                    box-shadow: 0 34px 90px rgba(0,0,0,.38), inset 0 1px 0 rgba(255,255,255,.06);
                }

                .sx-commission-card-top,
                .sx-commission-line {
                    display: flex;
                    align-items: center;
                    justify-content: space-between;
                    gap: 14px;
                }

                .sx-commission-label {
                    color: rgba(234, 242, 255, .58);
                    font-size: .78rem;
                    font-weight: 850;
                    text-transform: uppercase;
                    letter-spacing: .09em;
                }

                .sx-commission-title {
                    color: #fff;
                    font-size: 1.45rem;
                    font-weight: 950;
                }

                .sx-commission-pill {
                    padding: 7px 10px;
                    border-radius: 999px;
                    border: 1px solid rgba(134, 239, 172, .28);
                    background: rgba(34, 197, 94, .14);
                    color: #bbf7d0;
                    font-size: .78rem;
                    font-weight: 900;
                }

                .sx-commission-line {
                    margin-top: 14px;
                    padding: 16px;
                    border-radius: 18px;
                    border: 1px solid rgba(255,255,255,.08);
                    background: rgba(255,255,255,.055);
                }

                    .sx-commission-line strong {
                        display: block;
                        color: #fff;
                    }

                    .sx-commission-line span {
                        display: block;
                        margin-top: 2px;
                        color: rgba(234,242,255,.58);
                        font-size: .84rem;
                        font-weight: 700;
                    }

                    .sx-commission-line b {
                        white-space: nowrap;
                        font-size: .82rem;
                    }

                .sx-commission-good b {
                    color: #bbf7d0;
                }

                .sx-commission-warn b {
                    color: #fde68a;
                }

                .sx-commission-note {
                    display: flex;
                    align-items: center;
                    gap: 10px;
                    min-height: 54px;
                    margin-top: 14px;
                    padding: 0 14px;
                    border-radius: 18px;
                    border: 1px solid rgba(147, 197, 253, .22);
                    background: rgba(2, 6, 23, .34);
                    color: rgba(234, 242, 255, .76);
                    font-weight: 800;
                }

                    .sx-commission-note i {
                        color: #93c5fd;
                        font-size: 1.2rem;
                    }

                .sx-commission-main,
                .sx-policy-section,
                .sx-commission-benefits {
                    padding: 0 0 32px;
                }

                .sx-commission-compare-grid,
                .sx-benefit-grid {
                    display: grid;
                    grid-template-columns: repeat(2, minmax(0, 1fr));
                    gap: 14px;
                }

                .sx-benefit-grid {
                    grid-template-columns: repeat(3, minmax(0, 1fr));
                }

                .sx-commission-compare-card,
                .sx-benefit-card,
                .sx-policy-card {
                    padding: 22px;
                    border-radius: 26px;
                    border: 1px solid rgba(148, 197, 255, .18);
                    background: rgba(15, 42, 68, .72);
                    box-shadow: 0 18px 42px rgba(0,0,0,.20);
                }

                .sx-commission-strong {
                    background: radial-gradient(circle at top right, rgba(73, 161, 255, .18), transparent 36%), rgba(15, 42, 68, .86);
                    border-color: rgba(147, 197, 253, .34);
                }

                .sx-commission-tag {
                    display: inline-flex;
                    width: fit-content;
                    padding: 7px 10px;
                    border-radius: 999px;
                    font-size: .78rem;
                    font-weight: 900;
                    text-transform: uppercase;
                    letter-spacing: .08em;
                }

                .sx-commission-tag-warn {
                    color: #fde68a;
                    border: 1px solid rgba(245,158,11,.25);
                    background: rgba(245,158,11,.10);
                }

                .sx-commission-tag-ok {
                    color: #bbf7d0;
                    border: 1px solid rgba(34,197,94,.25);
                    background: rgba(34,197,94,.10);
                }

                .sx-commission-compare-card h2,
                .sx-benefit-card h2,
                .sx-policy-card h2 {
                    margin: 16px 0 0;
                    color: #fff;
                    font-size: 1.45rem;
                    font-weight: 950;
                    letter-spacing: -.035em;
                }

                .sx-policy-card h2 {
                    font-size: clamp(2rem, 4vw, 3.5rem);
                    line-height: .96;
                    letter-spacing: -.055em;
                }

                .sx-commission-compare-card p,
                .sx-benefit-card p,
                .sx-policy-card p {
                    margin: 12px 0 0;
                    color: rgba(234,242,255,.70);
                    line-height: 1.6;
                }

                .sx-commission-compare-card ul {
                    list-style: none;
                    margin: 18px 0 0;
                    padding: 0;
                    display: grid;
                    gap: 10px;
                }

                .sx-commission-compare-card li {
                    position: relative;
                    padding-left: 24px;
                    color: rgba(234,242,255,.76);
                    font-weight: 750;
                }

                    .sx-commission-compare-card li::before {
                        content: "✓";
                        position: absolute;
                        left: 0;
                        color: #86efac;
                        font-weight: 950;
                    }

                .sx-commission-muted li::before {
                    content: "–";
                    color: rgba(234,242,255,.45);
                }

                .sx-policy-card {
                    display: grid;
                    grid-template-columns: minmax(0, 1.05fr) minmax(320px, .75fr);
                    gap: 24px;
                    align-items: center;
                    background: radial-gradient(circle at top right, rgba(73, 161, 255, .16), transparent 36%), rgba(15, 42, 68, .78);
                }

                .sx-policy-mini-grid {
                    display: grid;
                    gap: 10px;
                }

                    .sx-policy-mini-grid div {
                        padding: 14px;
                        border-radius: 18px;
                        border: 1px solid rgba(255,255,255,.08);
                        background: rgba(255,255,255,.055);
                    }

                    .sx-policy-mini-grid strong {
                        display: block;
                        color: #fff;
                    }

                    .sx-policy-mini-grid span {
                        display: block;
                        margin-top: 2px;
                        color: rgba(234,242,255,.60);
                        font-size: .84rem;
                        font-weight: 700;
                    }

                .sx-benefit-icon {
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

                .sx-commission-cta {
                    padding: 0 0 56px;
                }

                .sx-commission-cta-card {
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

                .sx-commission-cta h2 {
                    max-width: 760px;
                    margin: 16px 0 0;
                    color: #fff;
                    font-size: clamp(2rem, 4vw, 4rem);
                    line-height: .96;
                    letter-spacing: -.055em;
                    font-weight: 950;
                }

                .sx-commission-cta p {
                    max-width: 680px;
                    margin: 16px 0 0;
                    color: rgba(234, 242, 255, .72);
                    line-height: 1.65;
                    font-size: 1.05rem;
                }

                .sx-commission-cta-actions {
                    margin-top: 0;
                    flex-shrink: 0;
                    justify-content: flex-end;
                }

                @media (max-width: 991.98px) {
                    .sx-commission-hero {
                        min-height: auto;
                        padding-top: 34px;
                    }

                    .sx-commission-grid,
                    .sx-commission-compare-grid,
                    .sx-benefit-grid,
                    .sx-policy-card {
                        grid-template-columns: 1fr;
                    }

                    .sx-commission-preview {
                        max-width: 560px;
                    }

                    .sx-commission-cta-card {
                        flex-direction: column;
                        align-items: flex-start;
                    }
                }

                @media (max-width: 767.98px) {
                    .sx-commission-shell {
                        width: min(100% - 24px, 1180px);
                    }

                    .sx-commission-hero h1 {
                        font-size: clamp(3rem, 18vw, 4.75rem);
                    }

                    .sx-commission-actions,
                    .sx-commission-cta-actions {
                        width: 100%;
                    }

                    .sx-commission-btn {
                        width: 100%;
                    }

                    .sx-commission-card,
                    .sx-commission-cta-card {
                        border-radius: 24px;
                    }
                }
            </style>
            """;

        /// <summary>
        /// This override is the component's only render logic. It writes frames directly with
        /// hand-picked sequence numbers. The diffing algorithm pairs old and new frames by
        /// sequence, so these literals must stay fixed at each call site; renumbering them makes
        /// frames look new, and they get rebuilt. There are no branches or loops, and every input
        /// is a constant, so each render emits identical frames and a re-render finds nothing to
        /// change in the DOM.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // This opens a child component frame for PageTitle. The attribute added on the next
            // line attaches to this component only because it comes directly after the open call.
            // RenderTreeBuilder throws if an attribute is added after any non-attribute frame, so
            // no content may be inserted between this call and AddAttribute.
            builder.OpenComponent<PageTitle>(0);
            // This supplies the title as the ChildContent fragment of PageTitle, and the cast
            // gives the lambda the RenderFragment type that this parameter expects. The lambda
            // does not run here. It runs when PageTitle renders, against that component's own
            // builder, which is why its sequence number 2 does not collide with the outer frames.
            // AddContent writes a text frame, so the title is encoded as text rather than inserted
            // as HTML.
            builder.AddAttribute(1, nameof(PageTitle.ChildContent), (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, PageTitleText)));
            // This closes the PageTitle frame. Every OpenComponent needs a matching close before
            // any sibling frame; otherwise the markup frames below would be counted inside the
            // component's frame range rather than as its siblings.
            builder.CloseComponent();
            // This inserts two line breaks as markup between the title component and the page
            // body. They produce only whitespace text nodes in the DOM, ahead of the block-level
            // main element.
            builder.AddMarkupContent(3, "\r\n\r\n");
            // This writes the whole page body as a single markup frame. The renderer treats that
            // frame as one opaque unit, so Blazor cannot attach event handlers or bindings to
            // anything inside it, and the anchors behave as ordinary links. Any interactive
            // element added to this page has to be built with builder calls, not placed inside the
            // constant.
            builder.AddMarkupContent(4, PageMarkup);
            // The style element comes last, but that does not limit it to the content before or
            // after it: its rules apply to the whole document. Because this component renders the
            // element, the rules exist only while the page is mounted. While mounted, they also
            // style any other element on the page that uses the same sx- class names.
            builder.AddMarkupContent(5, PageStyles);
        }
    }
}
