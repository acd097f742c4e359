/*
 * Renders the POS help guide at /help/pos as a fixed page made of a document title plus one
 * constant block of HTML. Nothing in it depends on state, parameters or events, so every render
 * produces the same output and a re-render changes nothing in the page. The markup links back to
 * /help and to the scanner guide, and sends the Open POS and Products buttons to /login with a
 * returnUrl query value naming the page to reach.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Dorderex.UI.Pages.Support.Help
{
    /// <summary>
    /// The Route attribute registers the component with the router at /help/pos; the Help page's
    /// POS topic card and POS quick link use this same path, so changing it means changing those
    /// hrefs as well.
    /// </summary>
    [Route("/help/pos")]
    public class POS : ComponentBase
    {
        /// <summary>
        /// Entire page body, including the main element and the shell div, in one raw string
        /// literal with indentation stripped up to the closing quotes. AddMarkupContent inserts it
        /// as HTML without treating it as Razor, so event attributes or directives written here
        /// would have no Blazor effect. Order: hero with actions and a four-step aside, a one-line
        /// flow callout, a Workflow section of four numbered cards each with three steps and an
        /// alert, then a call-to-action panel. In the login links %2F is an encoded slash, so
        /// returnUrl carries /pos or /products as one query value.
        /// </summary>
        private const string PageMarkup = """
            <main class="st-marketing-page" role="main">
                <div class="st-shell st-home-stack">
                    <section class="st-section st-section-plain">
                        <div class="st-hero">
                            <div class="st-kicker">
                                <i class="bi bi-credit-card-2-front"></i>
                                POS
                            </div>

                            <div class="st-hero-grid">
                                <section class="st-hero-copy">
                                    <h1 class="st-hero-title">
                                        Run fast, clean checkout.
                                    </h1>

                                    <p class="st-hero-sub">
                                        Add items, confirm totals, take payment, and move to the next customer quickly.
                                        The goal is speed with accuracy.
                                    </p>

                                    <div class="st-hero-actions">
                                        <a class="st-btn st-btn-outline" href="/help">Back to Help</a>
                                        <a class="st-btn st-btn-outline" href="/help/barcode-scanning">Scanner Setup</a>
                                        <a class="st-btn st-btn-primary" href="/login?returnUrl=%2Fpos">Open POS</a>
                                    </div>

                                    <div class="st-hero-mini-grid">
                                        <div class="st-hero-mini">
                                            <i class="bi bi-lightning-charge"></i>
                                            <span>Fast checkout</span>
                                        </div>
                                        <div class="st-hero-mini">
                                            <i class="bi bi-upc-scan"></i>
                                            <span>Scanner ready</span>
                                        </div>
                                        <div class="st-hero-mini">
                                            <i class="bi bi-check2-circle"></i>
                                            <span>Clean workflow</span>
                                        </div>
                                    </div>
                                </section>

                                <aside class="st-card-strong st-proof-list-card">
                                    <div class="st-card-head">
                                        <div class="st-card-title">Fastest flow</div>
                                        <div class="st-card-sub">
                                            Keep checkout simple and repeatable so every transaction stays quick.
                                        </div>
                                    </div>

                                    <ul class="st-feature-list">
                                        <li>
                                            <span class="st-icon-box"><i class="bi bi-arrow-right"></i></span>
                                            <span><b>Scan or enter item</b>
                                                <small>Use barcode or manual entry.</small></span>
                                        </li>
                                        <li>
                                            <span class="st-icon-box"><i class="bi bi-check2"></i></span>
                                            <span><b>Confirm total</b>
                                                <small>Review cart and totals quickly.</small></span>
                                        </li>
                                        <li>
                                            <span class="st-icon-box"><i class="bi bi-credit-card"></i></span>
                                            <span><b>Take payment</b>
                                                <small>Use your existing terminal.</small></span>
                                        </li>
                                        <li>
                                            <span class="st-icon-box"><i class="bi bi-arrow-repeat"></i></span>
                                            <span><b>Next customer</b>
                                                <small>Reset and continue immediately.</small></span>
                                        </li>
                                    </ul>
                                </aside>
                            </div>
                        </div>
                    </section>

                    <section class="st-section st-section-accent">
                        <article class="st-card-accent st-card-row">
                            <span class="st-icon-box"><i class="bi bi-lightning-charge"></i></span>

                            <div class="st-card-row-content">
                                <div class="st-card-title">Fastest checkout flow</div>
                                <p class="st-card-sub">
                                    Scan or enter item → confirm total → take payment → move to next customer.
                                </p>
                            </div>
                        </article>
                    </section>

                    <section class="st-section st-section-surface">
                        <div class="st-section-head">
                            <div class="st-kicker">Workflow</div>
                            <h2 class="st-section-title">Daily checkout flow</h2>
                            <p class="st-section-sub">
                                Follow this pattern to keep checkout fast and consistent.
                            </p>
                        </div>

                        <div class="st-grid-2">
                            <article class="st-card-muted st-card-row">
                                <span class="st-num">1</span>

                                <div class="st-card-row-content">
                                    <div class="st-card-title">Fast Checkout</div>
                                    <p class="st-card-sub">Normal sales flow</p>

                                    <ul class="st-feature-list mt-3">
                                        <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><small>Click input once</small></span></li>
                                        <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><small>Scan or enter items</small></span></li>
                                        <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><small>Confirm total → payment</small></span></li>
                                    </ul>

                                    <div class="st-alert st-alert-info mt-3">
                                        Keep the cursor active for speed.
                                    </div>
                                </div>
                            </article>

                            <article class="st-card-muted st-card-row">
                                <span class="st-num">2</span>

                                <div class="st-card-row-content">
                                    <div class="st-card-title">Adjust Cart</div>
                                    <p class="st-card-sub">Fix mistakes quickly</p>

                                    <ul class="st-feature-list mt-3">
                                        <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><small>Remove or adjust items</small></span></li>
                                        <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><small>Manual entry if needed</small></span></li>
                                        <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><small>Apply discounts if needed</small></span></li>
                                    </ul>

                                    <div class="st-alert st-alert-warning mt-3">
                                        Check <a href="/login?returnUrl=%2Fproducts">Products</a> if items are missing.
                                    </div>
                                </div>
                            </article>

                            <article class="st-card-muted st-card-row">
                                <span class="st-num">3</span>

                                <div class="st-card-row-content">
                                    <div class="st-card-title">Receipts</div>
                                    <p class="st-card-sub">Keep output clean</p>

                                    <ul class="st-feature-list mt-3">
                                        <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><small>Configure header and footer</small></span></li>
                                        <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><small>Keep branding simple</small></span></li>
                                        <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><small>Run a sample test sale</small></span></li>
                                    </ul>

                                    <div class="st-alert st-alert-info mt-3">
                                        Short receipts create cleaner output.
                                    </div>
                                </div>
                            </article>

                            <article class="st-card-muted st-card-row">
                                <span class="st-num">4</span>

                                <div class="st-card-row-content">
                                    <div class="st-card-title">Review & Refunds</div>
                                    <p class="st-card-sub">After-sale checks</p>

                                    <ul class="st-feature-list mt-3">
                                        <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><small>Use Sales to review or refund</small></span></li>
                                        <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><small>Check taxes</small></span></li>
                                        <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><small>Review reports</small></span></li>
                                    </ul>

                                    <div class="st-alert st-alert-warning mt-3">
                                        Verify tax and product settings.
                                    </div>
                                </div>
                            </article>
                        </div>
                    </section>

                    <section class="st-cta-panel">
                        <div>
                            <div class="st-cta-title">Test a full checkout.</div>
                            <div class="st-cta-sub">
                                Run a complete sale from start to finish to confirm everything works smoothly.
                            </div>
                        </div>

                        <div class="st-cta-actions">
                            <a class="st-btn st-btn-primary" href="/login?returnUrl=%2Fpos">Open POS</a>
                            <a class="st-btn st-btn-outline" href="/login?returnUrl=%2Fproducts">Products</a>
                            <a class="st-btn st-btn-outline" href="/help">Help</a>
                        </div>
                    </section>
                </div>
            </main>
            """;

        /// <summary>
        /// Emits two top-level frames, the PageTitle component and the markup block. The sequence
        /// numbers 0 to 3 are literals tied to their call sites, as the renderer's diffing
        /// requires; because PageMarkup is const, the markup frame holds the same string on every
        /// render and the diff finds nothing to update.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // PageTitle receives only its ChildContent attribute here, so the title text is its
            // only input.
            builder.OpenComponent<PageTitle>(0);
            // ChildContent is a RenderFragment lambda with its own builder; the text "POS |
            // Dorderex Help" is written there as plain content, and the sequence number 2 belongs
            // to that fragment rather than to this method's frames. The title differs from the
            // Help page's "Help | Dorderex".
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "POS | Dorderex Help")));
            builder.CloseComponent();

            // Added after the title component closes, so the markup is a sibling of PageTitle
            // rather than its content, and the main element inside the string is the page's
            // outermost visible element.
            builder.AddMarkupContent(3, PageMarkup);
        }
    }
}
