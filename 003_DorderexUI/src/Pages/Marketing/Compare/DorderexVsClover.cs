/*
 * Renders a single head-to-head comparison page out of four fixed sections: a hero, a two-card fit
 * summary, a six-row feature table and a three-card closing take. The call-to-action panel and its
 * IAppMode branch work exactly as on the overview page, but the sequence numbers here end at 20
 * because there is one section fewer. The style block emitted last defines only the cv- table
 * classes, which the feature table needs to lay out. Nothing is kept between renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Dorderex.Core.AppMode;

namespace Dorderex.UI.Pages.Marketing.Compare;

/// <summary>
/// Routable page for "/compare/dorderex-vs-clover", linked from the Compare overview card. Its
/// structure mirrors Compare: title, main with stacked sections, a mode-dependent CTA, then styles
/// outside main.
/// </summary>
[Route("/compare/dorderex-vs-clover")]
public class DorderexVsClover : ComponentBase
{
    /// <summary>
    /// Injected before the first render, and only IsLocal is read. If no IAppMode is registered,
    /// the component cannot be created.
    /// </summary>
    [Inject]
    private IAppMode AppMode { get; set; }

    /// <summary>
    /// Sequence numbers 0 through 20 apply only within this component, so they need not line up
    /// with the overview page's numbers. Each must stay a unique literal in ascending source order
    /// for Blazor's diff to match frames.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // This sets the browser tab title through PageTitle's ChildContent fragment, which has its
        // own builder and sequence space.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Dorderex vs Clover | Dorderex")));
        builder.CloseComponent();

        // The main element and the shell div remain open through the four sections and the
        // call-to-action panel, until the CloseElement calls.
        builder.OpenElement(3, "main");
        builder.AddAttribute(4, "class", "st-marketing-page");
        builder.AddAttribute(5, "role", "main");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "st-shell st-home-stack");

        // Each constant is inserted as raw, unencoded HTML and kept as one undiffed frame. The
        // call order is the display order: hero, fit summary, feature table, closing take.
        builder.AddMarkupContent(8, HeroMarkup);
        builder.AddMarkupContent(9, ComparisonSummaryMarkup);
        builder.AddMarkupContent(10, ComparisonTableMarkup);
        builder.AddMarkupContent(11, WhyDorderexMarkup);

        // The call-to-action panel is built from frames so that its button row can vary with the
        // app mode. The text comes first, then the actions div.
        builder.OpenElement(12, "section");
        builder.AddAttribute(13, "class", "st-cta-panel");
        builder.AddMarkupContent(14, CtaTextMarkup);
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "st-cta-actions");
        // This primary button appears in both modes. Its label is shorter than the one on the
        // overview page, but the target is the same.
        builder.AddMarkupContent(17, "<a class=\"st-btn st-btn-primary\" href=\"/pricing\">Pricing</a>");

        // Only one of the two buttons is emitted. Sequence 18 is the signup link used when IsLocal
        // is false, and 19 is the download link used when it is true. Keeping the two numbers
        // distinct lets the diff replace one frame with the other cleanly.
        if (!AppMode.IsLocal)
        {
            builder.AddMarkupContent(18, StartGrowthMarkup);
        }
        else
        {
            builder.AddMarkupContent(19, DownloadLocalMarkup);
        }

        // These calls close the actions div, the call-to-action section, the shell div and main,
        // in that order. This leaves the style block outside main at the root of the component.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The styles are not scoped, so the cv- rules reach every element with those classes while
        // this page is in the document.
        builder.AddMarkupContent(20, StyleMarkup);
    }

    /// <summary>
    /// The first hero button links back to "/compare", the overview page whose card leads here. The
    /// closing delimiter's eight-space indentation is stripped from every line of this raw string.
    /// </summary>
    private const string HeroMarkup = """
        <section class="st-section st-section-plain">
            <div class="st-hero">
                <div class="st-kicker">
                    <i class="bi bi-lightning-charge-fill"></i>
                    Vendor-ready retail system
                </div>

                <div class="st-hero-grid">
                    <section class="st-hero-copy">
                        <h1 class="st-hero-title">
                            Compare Dorderex and Clover. Keep checkout fast and workflows flexible.
                        </h1>

                        <p class="st-hero-sub">
                            Dorderex is built for flea markets, vendor malls, pop-up shops, and independent retailers
                            that need fast checkout, barcode inventory, vendor workflows, offline-first selling,
                            and flexible local or cloud setup.
                        </p>

                        <div class="st-hero-actions">
                            <a class="st-btn st-btn-outline" href="/compare">Back to Compare</a>
                            <a class="st-btn st-btn-primary" href="/pricing">See Dorderex Pricing</a>
                            <a class="st-btn st-btn-outline" href="/features">Explore Features</a>
                        </div>

                        <div class="st-hero-mini-grid">
                            <div class="st-hero-mini">
                                <i class="bi bi-lightning-charge"></i>
                                <span>Fast checkout</span>
                            </div>

                            <div class="st-hero-mini">
                                <i class="bi bi-shop"></i>
                                <span>Vendor support</span>
                            </div>

                            <div class="st-hero-mini">
                                <i class="bi bi-grid-3x3-gap"></i>
                                <span>POS comparison</span>
                            </div>
                        </div>
                    </section>

                    <aside class="st-card-strong st-proof-list-card">
                        <div class="st-card-head">
                            <div class="st-card-title">Quick takeaway</div>
                            <div class="st-card-sub">
                                Clover is stronger for packaged hardware. Dorderex focuses on fast checkout,
                                inventory, and flexible workflows.
                            </div>
                        </div>

                        <ul class="st-feature-list">
                            <li>
                                <span class="st-icon-box"><i class="bi bi-display"></i></span>
                                <span>
                                    <b>Clover is hardware-led</b>
                                    <small>Best when a packaged device ecosystem is the priority.</small>
                                </span>
                            </li>

                            <li>
                                <span class="st-icon-box"><i class="bi bi-sliders"></i></span>
                                <span>
                                    <b>Dorderex is software-led</b>
                                    <small>Better when flexibility and workflow control matter more.</small>
                                </span>
                            </li>

                            <li>
                                <span class="st-icon-box"><i class="bi bi-upc-scan"></i></span>
                                <span>
                                    <b>Dorderex fits barcode retail</b>
                                    <small>Designed around checkout speed, products, labels, inventory, and reporting.</small>
                                </span>
                            </li>

                            <li>
                                <span class="st-icon-box"><i class="bi bi-bullseye"></i></span>
                                <span>
                                    <b>Best fit</b>
                                    <small>Retailers who care more about adaptability than a locked hardware ecosystem.</small>
                                </span>
                            </li>
                        </ul>
                    </aside>
                </div>
            </div>
        </section>
        """;

    // ================= COMPARISON SUMMARY =================
    private const string ComparisonSummaryMarkup = """
        <section class="st-section st-section-accent">
            <div class="st-section-head">
                <div class="st-kicker">Best for</div>
                <h2 class="st-section-title">Who each one fits best.</h2>
                <p class="st-section-sub">
                    Clover and Dorderex are both POS options, but they solve different problems.
                    The better choice depends on whether you prefer a packaged device setup or a more flexible retail workflow.
                </p>
            </div>

            <div class="st-grid-2">
                <article class="st-card-muted st-card-row">
                    <span class="st-icon-box"><i class="bi bi-display"></i></span>
                    <div class="st-card-row-content">
                        <div class="st-card-title">Choose Clover if</div>
                        <p class="st-card-sub">
                            You want dedicated POS devices, a hardware-centered checkout package,
                            and a more structured terminal-style experience.
                        </p>
                    </div>
                </article>

                <article class="st-card-accent st-card-row">
                    <span class="st-icon-box"><i class="bi bi-stars"></i></span>
                    <div class="st-card-row-content">
                        <div class="st-card-title">Choose Dorderex if</div>
                        <p class="st-card-sub">
                            You want software flexibility, barcode-driven checkout, offline-first operation,
                            inventory control, and a setup that adapts to the business.
                        </p>
                    </div>
                </article>
            </div>
        </section>
        """;

    // ================= COMPARISON TABLE =================
    private const string ComparisonTableMarkup = """
        <section class="st-section st-section-surface">
            <div class="st-section-head">
                <div class="st-kicker">Feature comparison</div>
                <h2 class="st-section-title">How Dorderex compares to Clover.</h2>
                <p class="st-section-sub">
                    Use this as a quick practical comparison of setup model, hardware approach, workflow focus, and long-term fit.
                </p>
            </div>

            <div class="cv-table-wrap">
                <table class="cv-table">
                    <thead>
                        <tr>
                            <th>Category</th>
                            <th>Dorderex</th>
                            <th>Clover</th>
                        </tr>
                    </thead>
                    <tbody>
                        <tr>
                            <td>Primary model</td>
                            <td>Software-led retail POS with local and offline-first flexibility</td>
                            <td>Device-centered POS ecosystem</td>
                        </tr>
                        <tr>
                            <td>Hardware approach</td>
                            <td>More flexible deployment options</td>
                            <td>Dedicated device lineup such as Flex, Mini, and Station</td>
                        </tr>
                        <tr>
                            <td>Operational focus</td>
                            <td>Barcode checkout, inventory control, vendor-ready workflows</td>
                            <td>Packaged hardware and payment terminal experience</td>
                        </tr>
                        <tr>
                            <td>Offline-first approach</td>
                            <td>Built around local-first and more flexible day-to-day retail operation</td>
                            <td>More tied to the Clover device ecosystem</td>
                        </tr>
                        <tr>
                            <td>Best fit</td>
                            <td>Businesses wanting adaptability, inventory control, and local-first operation</td>
                            <td>Businesses wanting a prebuilt hardware ecosystem</td>
                        </tr>
                        <tr>
                            <td>Long-term style</td>
                            <td>Flexible and configurable</td>
                            <td>Structured around Clover hardware and environment</td>
                        </tr>
                    </tbody>
                </table>
            </div>
        </section>
        """;

    // ================= WHY DORDEREX =================
    private const string WhyDorderexMarkup = """
        <section class="st-section st-section-dark">
            <div class="st-section-head">
                <div class="st-kicker">Quick take</div>
                <h2 class="st-section-title">The practical difference.</h2>
                <p class="st-section-sub">
                    The decision comes down to whether you want hardware packaging and device standardization,
                    or software flexibility and local-first control.
                </p>
            </div>

            <div class="st-grid-3">
                <article class="st-card-accent st-card-row">
                    <span class="st-icon-box"><i class="bi bi-lightning-charge"></i></span>
                    <div class="st-card-row-content">
                        <div class="st-card-title">Why choose Dorderex</div>
                        <p class="st-card-sub">
                            Better for businesses that want control, flexibility, inventory depth,
                            and offline-first operation.
                        </p>
                    </div>
                </article>

                <article class="st-card-muted st-card-row">
                    <span class="st-icon-box"><i class="bi bi-receipt"></i></span>
                    <div class="st-card-row-content">
                        <div class="st-card-title">Why choose Clover</div>
                        <p class="st-card-sub">
                            Better for businesses that prefer a dedicated device-first POS experience
                            with a more packaged setup.
                        </p>
                    </div>
                </article>

                <article class="st-card-muted st-card-row">
                    <span class="st-icon-box"><i class="bi bi-shop"></i></span>
                    <div class="st-card-row-content">
                        <div class="st-card-title">Bottom line</div>
                        <p class="st-card-sub">
                            Choose based on whether your priority is a hardware ecosystem or a flexible retail workflow.
                        </p>
                    </div>
                </article>
            </div>
        </section>
        """;

    // ================= FINAL CTA =================
    private const string CtaTextMarkup = """
            <div>
                <div class="st-cta-title">Want a more flexible retail POS setup?</div>
                <div class="st-cta-sub">
                    Explore Dorderex pricing, features, and local deployment options to see what fits your business best.
                </div>
            </div>
        """;

    /// <summary>
    /// Shown when IsLocal is false. Its text matches the overview page's constant of the same name,
    /// so a change to the signup route or its query parameters has to be made in both classes to
    /// keep the pages consistent.
    /// </summary>
    private const string StartGrowthMarkup = """
                    <a class="st-btn st-btn-outline"
                       href="/pricing?intent=signup&plan=growth&returnUrl=/pos">
                        Start Growth
                    </a>
        """;

    /// <summary>
    /// Shown when IsLocal is true. Like the signup constant, this text also appears in the overview
    /// page and would need the same edit there.
    /// </summary>
    private const string DownloadLocalMarkup = """
                    <a class="st-btn st-btn-outline" href="/download/local/start">
                        Download Local
                    </a>
        """;

    /// <summary>
    /// The wrapper lets the table scroll sideways. With min-width at 760px, on a 400px-wide
    /// viewport the table keeps its 760px width and scrolls inside the wrapper instead of squeezing
    /// its three columns. border-collapse is set to separate because border-radius has no effect on
    /// a collapsed table border. overflow hidden then clips the cell backgrounds at the rounded
    /// corners. The last row drops its bottom border so it does not sit against the table's outer
    /// border.
    /// </summary>
    private const string StyleMarkup = """
<style>
    .cv-table-wrap {
        width: 100%;
        overflow-x: auto;
        border-radius: 18px;
    }

    .cv-table {
        width: 100%;
        min-width: 760px;
        border-collapse: separate;
        border-spacing: 0;
        overflow: hidden;
        border: 1px solid rgba(255,255,255,.10);
        border-radius: 18px;
        background: rgba(255,255,255,.03);
    }

        .cv-table th,
        .cv-table td {
            padding: 14px 16px;
            border-bottom: 1px solid rgba(255,255,255,.10);
            text-align: left;
            vertical-align: top;
        }

        .cv-table th {
            color: #fff;
            font-weight: 900;
            background: rgba(255,255,255,.08);
        }

        .cv-table td {
            color: rgba(234,242,255,.74);
            font-weight: 750;
            line-height: 1.5;
            background: rgba(255,255,255,.025);
        }

        .cv-table tr:last-child td {
            border-bottom: 0;
        }
</style>
""";
}
