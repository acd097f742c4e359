/*
 * Serves a static buying guide for barcode scanners, labels, label printers and receipt printers,
 * rendered in interactive server mode. BuildRenderTree sets the tab title and head tags, then
 * opens a main element and a shell div. It drops five fixed HTML blocks into the shell in order:
 * hero, affiliate notice, quick setup, recommended setups and closing call to action. All
 * navigation is done by plain anchors inside those blocks, pointing to the recommended picks,
 * pricing and affiliate disclosure routes. No injected service, state or event handler is
 * involved, so every render produces the same tree.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Dorderex.UI.Pages.Marketing.Affiliate;

/// <summary>
/// The route attribute maps this class to its path without a .razor template. The nested attribute
/// applied below sets the render mode.
/// </summary>
[Route("/barcode-supplies")]
[BarcodeSupplies.InteractiveServerRenderModeAttribute]
public class BarcodeSupplies : ComponentBase
{
    /// <summary>
    /// This markup goes into the document head through HeadContent. The raw string literal drops
    /// the indentation up to its closing quotes.
    /// </summary>
    private const string HeadMarkup = """
        <meta name="description" content="Recommended barcode labels, printers, and USB barcode scanners for Dorderex. Simple buying guide for small retail and pop-up sellers.">
        <link rel="canonical" href="https://dorderex.example/barcode-supplies">
        """;

    /// <summary>
    /// AddMarkupContent inserts this block unencoded, which is why the hero text writes the
    /// ampersand in "Plug &amp;amp; play" as an entity. Its two anchors lead to the recommended
    /// picks and pricing routes, which the last two blocks repeat.
    /// </summary>
    private const string HeroSection = """
        <section class="st-section st-section-plain">
            <div class="st-hero">
                <div class="st-kicker"><i class="bi bi-upc-scan"></i>
                    Barcode Supplies
                </div>

                <div class="st-hero-grid">
                    <section class="st-hero-copy">
                        <h1 class="st-hero-title">
                            The essential hardware for faster checkout and accurate inventory.
                        </h1>

                        <p class="st-hero-sub">
                            Dorderex works best with simple, reliable tools for small retail, pop-up shops, vendor markets,
                            seasonal sellers, and independent businesses that need barcode scanning, labels, printers,
                            receipts, and practical checkout hardware without complicated setup.
                        </p>

                        <div class="st-hero-actions">
                            <a class="st-btn st-btn-primary" href="/barcode-supplies/recommended">View Recommended Picks</a>
                            <a class="st-btn st-btn-outline" href="/pricing">View Pricing</a>
                        </div>

                        <div class="st-hero-mini-grid">
                            <div class="st-hero-mini"><i class="bi bi-lightning-charge"></i>
                                <span>Fast checkout</span></div>

                            <div class="st-hero-mini"><i class="bi bi-usb-symbol"></i>
                                <span>Plug &amp; play</span></div>

                            <div class="st-hero-mini"><i class="bi bi-tags"></i>
                                <span>Barcode labels</span></div>
                        </div>
                    </section>

                    <aside class="st-card-strong st-proof-list-card">
                        <div class="st-card-head">
                            <div class="st-card-title">Quick summary</div>
                            <div class="st-card-sub">
                                Start simple. A USB scanner and barcode labels will handle most checkout and inventory workflows.
                            </div>
                        </div>

                        <ul class="st-feature-list">
                            <li>
                                <span class="st-icon-box"><i class="bi bi-upc-scan"></i></span>
                                <span>
                                    <b>Scanner</b>
                                    <small>The fastest way to ring up items and reduce manual lookup.</small>
                                </span>
                            </li>

                            <li>
                                <span class="st-icon-box"><i class="bi bi-tags"></i></span>
                                <span>
                                    <b>Labels</b>
                                    <small>Useful for custom products, vendor items, bins, and internal SKUs.</small>
                                </span>
                            </li>

                            <li>
                                <span class="st-icon-box"><i class="bi bi-printer"></i></span>
                                <span>
                                    <b>Label printer</b>
                                    <small>Helpful for shelves, backstock, vendor products, and inventory organization.</small>
                                </span>
                            </li>

                            <li>
                                <span class="st-icon-box"><i class="bi bi-receipt"></i></span>
                                <span>
                                    <b>Receipt printer</b>
                                    <small>Optional for customers who expect printed receipts at checkout.</small>
                                </span>
                            </li>
                        </ul>
                    </aside>
                </div>
            </div>
        </section>
        """;

    /// <summary>
    /// The anchor points to the route served by AffiliateDisclosure. Renaming that route means
    /// editing this string and the matching anchor in RecommendedSection.
    /// </summary>
    private const string DisclosureSection = """
        <section class="st-section st-section-accent">
            <article class="st-card-flat st-card-row">
                <span class="st-icon-box"><i class="bi bi-info-circle"></i></span>
                <div class="st-card-row-content">
                    <div class="st-card-title">Affiliate disclosure</div>
                    <p class="st-card-sub">
                        Some links may be affiliate links. We may earn a commission at no extra cost to you.
                        See <a href="/affiliate-disclosure">full disclosure</a>.
                    </p>
                </div>
            </article>
        </section>
        """;

    /// <summary>
    /// Four cards sit in a two-column grid. The same four items appear, in the same order, in the
    /// hero's summary list, so wording changes usually belong in both.
    /// </summary>
    private const string QuickSetupSection = """
        <section class="st-section st-section-surface">
            <div class="st-section-head">
                <div class="st-kicker">Quick guide</div>
                <h2 class="st-section-title">What you need to get started.</h2>
                <p class="st-section-sub">
                    You do not need a complicated retail hardware setup to use Dorderex effectively.
                    Start with the basics, then add printers only when they help your workflow.
                </p>
            </div>

            <div class="st-grid-2">
                <article class="st-card-muted st-card-row">
                    <span class="st-icon-box"><i class="bi bi-upc-scan"></i></span>
                    <div class="st-card-row-content">
                        <div class="st-card-title">USB barcode scanner</div>
                        <p class="st-card-sub">
                            Plug it in and start scanning immediately. This is the single biggest speed improvement at checkout.
                        </p>
                    </div>
                </article>

                <article class="st-card-muted st-card-row">
                    <span class="st-icon-box"><i class="bi bi-tags"></i></span>
                    <div class="st-card-row-content">
                        <div class="st-card-title">Barcode labels</div>
                        <p class="st-card-sub">
                            Useful for custom items, booth inventory, vendor products, or anything without a manufacturer barcode.
                        </p>
                    </div>
                </article>

                <article class="st-card-muted st-card-row">
                    <span class="st-icon-box"><i class="bi bi-printer"></i></span>
                    <div class="st-card-row-content">
                        <div class="st-card-title">Label printer</div>
                        <p class="st-card-sub">
                            Optional, but helpful when you need clean labels for shelves, bins, vendor spaces, or internal inventory.
                        </p>
                    </div>
                </article>

                <article class="st-card-muted st-card-row">
                    <span class="st-icon-box"><i class="bi bi-receipt"></i></span>
                    <div class="st-card-row-content">
                        <div class="st-card-title">Receipt printer</div>
                        <p class="st-card-sub">
                            Optional, but useful if customers expect printed receipts or you want a traditional checkout setup.
                        </p>
                    </div>
                </article>
            </div>
        </section>
        """;

    /// <summary>
    /// Three setup tiers build on each other: scanner plus labels, then a label printer, then a
    /// receipt printer. Numbered circle icons mark the order, and the st-grid-3 class lays them out
    /// in three columns.
    /// </summary>
    private const string RecommendedSection = """
        <section class="st-section st-section-dark">
            <div class="st-section-head">
                <div class="st-kicker">Recommended</div>
                <h2 class="st-section-title">Hardware that works well with Dorderex.</h2>
                <p class="st-section-sub">
                    These setups are built around practical selling environments like pop-up shops,
                    vendor booths, flea markets, seasonal stands, and small retail counters.
                </p>
            </div>

            <div class="st-grid-3">
                <article class="st-card-accent st-card-row">
                    <span class="st-icon-box"><i class="bi bi-1-circle"></i></span>
                    <div class="st-card-row-content">
                        <div class="st-card-title">Best starting setup</div>
                        <p class="st-card-sub">
                            USB scanner plus barcode labels. Lowest cost, fastest setup, and easiest to use for most sellers.
                        </p>
                    </div>
                </article>

                <article class="st-card-accent st-card-row">
                    <span class="st-icon-box"><i class="bi bi-2-circle"></i></span>
                    <div class="st-card-row-content">
                        <div class="st-card-title">Growing inventory</div>
                        <p class="st-card-sub">
                            Add a label printer when you need your own SKU, shelf, bin, or vendor labels.
                        </p>
                    </div>
                </article>

                <article class="st-card-accent st-card-row">
                    <span class="st-icon-box"><i class="bi bi-3-circle"></i></span>
                    <div class="st-card-row-content">
                        <div class="st-card-title">Full retail setup</div>
                        <p class="st-card-sub">
                            Scanner, label printer, and receipt printer for a complete checkout station.
                        </p>
                    </div>
                </article>
            </div>

            <div class="st-cta-actions">
                <a class="st-btn st-btn-primary" href="/barcode-supplies/recommended">View Recommended Picks</a>
                <a class="st-btn st-btn-outline" href="/affiliate-disclosure">Affiliate Disclosure</a>
            </div>
        </section>
        """;

    /// <summary>
    /// The closing call to action is a single markup string because it holds only anchors. By
    /// contrast, AffiliateDisclosure builds its CTA from frames to attach a click handler.
    /// </summary>
    private const string FinalCtaSection = """
        <section class="st-cta-panel">
            <div>
                <div class="st-cta-title">Set up your hardware and start selling faster.</div>
                <div class="st-cta-sub">
                    Get the right tools for faster checkout, better inventory tracking, and smoother day-to-day selling.
                </div>
            </div>

            <div class="st-cta-actions">
                <a class="st-btn st-btn-primary" href="/barcode-supplies/recommended">See Recommended Picks</a>
                <a class="st-btn st-btn-outline" href="/pricing">View Pricing</a>
            </div>
        </section>
        """;

    /// <summary>
    /// Sequence numbers 0 to 15 are fixed literals in source order, so the diff can match frames
    /// between renders. Each content block is one markup frame, so only the main element and shell
    /// div need explicit closing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // This uses AddMarkupContent rather than AddContent, so the title is parsed as HTML
        // instead of being encoded as text. A bare & followed by a space is read by the HTML
        // parser as a literal ampersand.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddMarkupContent(2, "Barcode Supplies for Dorderex | Labels, Printers & Scanners")));
        builder.CloseComponent();

        // HeadContent moves the meta description and canonical link into the document head,
        // outside main.
        builder.OpenComponent<HeadContent>(3);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(head => head.AddMarkupContent(5, HeadMarkup)));
        builder.CloseComponent();

        // The main element opened here stays open until the final CloseElement.
        builder.OpenElement(6, "main");
        builder.AddAttribute(7, "class", "st-marketing-page");
        builder.AddAttribute(8, "role", "main");

        // The shell div holds all five blocks as direct children, in the order of the
        // AddMarkupContent calls below.
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "st-shell st-home-stack");

        // HERO
        builder.AddMarkupContent(11, HeroSection);

        // DISCLOSURE
        builder.AddMarkupContent(12, DisclosureSection);

        // QUICK SETUP
        builder.AddMarkupContent(13, QuickSetupSection);

        // RECOMMENDED OPTIONS
        builder.AddMarkupContent(14, RecommendedSection);

        // FINAL CTA
        builder.AddMarkupContent(15, FinalCtaSection);

        // This closes the shell div first and then main, reversing the order in which they were
        // opened.
        builder.CloseElement();
        builder.CloseElement();
    }

    private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }
}
