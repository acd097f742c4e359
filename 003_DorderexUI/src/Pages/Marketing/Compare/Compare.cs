/*
 * Renders the compare overview page as a hand-built Blazor render tree, without Razor markup.
 * BuildRenderTree sets the browser title through PageTitle, then opens a main element and an inner
 * shell div. It inserts five fixed HTML sections from string constants as raw markup, then a
 * call-to-action panel whose second button depends on the injected IAppMode. A style block for the
 * page's own cmp- classes is emitted last, after main has closed. Nothing is stored between
 * renders, so the output changes only with AppMode.IsLocal.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Dorderex.Core.AppMode;

namespace Dorderex.UI.Pages.Marketing.Compare;

/// <summary>
/// The Route attribute makes the component reachable at "/compare". The class has no parameters and
/// no lifecycle overrides, so every render builds the same tree apart from the one mode-dependent
/// button.
/// </summary>
[Route("/compare")]
public class Compare : ComponentBase
{
    /// <summary>
    /// Blazor fills this from dependency injection before the first render. If no IAppMode service
    /// is registered, creating the component throws and the page cannot render. Only IsLocal is
    /// read from it.
    /// </summary>
    [Inject]
    private IAppMode AppMode { get; set; }

    /// <summary>
    /// The renderer calls this on each render. The integers passed to the builder (0 through 21)
    /// are sequence numbers. Blazor's diff uses them to match frames between renders, so each one
    /// should stay a fixed literal, unique in this method and rising in source order. A new frame
    /// needs its own number, never one computed at run time.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // PageTitle sets the browser tab title. Its text is handed over as a RenderFragment
        // through the ChildContent attribute, and that fragment writes into its own builder, where
        // the 2 is used.
        builder.OpenComponent<PageTitle>(0);
        // Casting the lambda to RenderFragment is needed because AddAttribute takes an object
        // value, and a bare lambda has no type to convert to.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Compare POS Systems | Dorderex")));
        builder.CloseComponent();

        // The main element and the shell div opened next stay open until the first four
        // CloseElement calls below. Everything up to the call-to-action panel therefore nests
        // inside both.
        builder.OpenElement(3, "main");
        builder.AddAttribute(4, "class", "st-marketing-page");
        builder.AddAttribute(5, "role", "main");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "st-shell st-home-stack");

        // AddMarkupContent inserts the string as raw HTML without encoding. Blazor keeps it as a
        // single markup frame and does not diff inside it, so each section behaves as static
        // content. The order of these five calls is the order in which the sections appear on the
        // page.
        builder.AddMarkupContent(8, HeroMarkup);
        builder.AddMarkupContent(9, ComparisonLinksMarkup);
        builder.AddMarkupContent(10, StandsOutMarkup);
        builder.AddMarkupContent(11, FitGuideMarkup);
        builder.AddMarkupContent(12, QuickComparisonMarkup);

        // The call-to-action panel is built from frames rather than one string, because its button
        // row has to change with the app mode. It holds a text block followed by a div of action
        // buttons.
        builder.OpenElement(13, "section");
        builder.AddAttribute(14, "class", "st-cta-panel");
        builder.AddMarkupContent(15, CtaTextMarkup);
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "st-cta-actions");
        // The primary pricing button appears in both modes. It uses an ordinary escaped string
        // literal, so its inner quotes are written as \".
        builder.AddMarkupContent(18, "<a class=\"st-btn st-btn-primary\" href=\"/pricing\">See Pricing</a>");

        // Exactly one secondary button is added. For example, with IsLocal false, sequence 19 adds
        // the signup link. With IsLocal true, sequence 20 adds the download link. The two branches
        // use different sequence numbers, so the diff sees them as different frames and does not
        // treat one as an edit of the other.
        if (!AppMode.IsLocal)
        {
            builder.AddMarkupContent(19, StartGrowthMarkup);
        }
        else
        {
            builder.AddMarkupContent(20, DownloadLocalMarkup);
        }

        // These four calls close, in reverse order of opening, the actions div, the call-to-action
        // section, the shell div and main. Dropping one would leave an element open and place the
        // style block inside it.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The style element is added at the root of the component, after main. It is not scoped,
        // so while the page is shown its rules apply to any element in the document with these
        // class names.
        builder.AddMarkupContent(21, StyleMarkup);
    }

    /// <summary>
    /// This and the other markup constants are C# raw string literals. The closing delimiter's
    /// indentation, eight spaces here, is removed from every line. Each content line must begin
    /// with at least that same whitespace, or the code does not compile. Quotes inside need no
    /// escaping. Each constant holds one complete section element, so a constant can be moved or
    /// removed together with its AddMarkupContent call without breaking the HTML nesting.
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
                            Compare POS systems without losing sight of how your business actually sells.
                        </h1>

                        <p class="st-hero-sub">
                            Dorderex is built for flea markets, vendor malls, pop-up shops, and independent retailers
                            that need fast checkout, barcode inventory, vendor workflows, offline-first selling,
                            and flexible local or cloud setup.
                        </p>

                        <div class="st-hero-actions">
                            <a class="st-btn st-btn-outline" href="/features">Explore Features</a>
                            <a class="st-btn st-btn-primary" href="/pricing">View Pricing</a>
                            <a class="st-btn st-btn-outline" href="/demo">View Demo</a>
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
                            <div class="st-card-title">Why compare first</div>
                            <div class="st-card-sub">
                                Different POS systems are built for different priorities. Dorderex focuses on fast checkout,
                                inventory, and flexible workflows.
                            </div>
                        </div>

                        <ul class="st-feature-list">
                            <li>
                                <span class="st-icon-box"><i class="bi bi-signpost-split"></i></span>
                                <span>
                                    <b>Know the tradeoffs</b>
                                    <small>Compare software model, payments, inventory, hardware, and flexibility.</small>
                                </span>
                            </li>

                            <li>
                                <span class="st-icon-box"><i class="bi bi-upc-scan"></i></span>
                                <span>
                                    <b>Focus on checkout speed</b>
                                    <small>Barcode scanning, lookup codes, and manual entry matter in busy selling environments.</small>
                                </span>
                            </li>

                            <li>
                                <span class="st-icon-box"><i class="bi bi-diagram-3"></i></span>
                                <span>
                                    <b>Look at vendor workflows</b>
                                    <small>Vendor spaces, sales assignment, and reporting are not standard in every POS.</small>
                                </span>
                            </li>

                            <li>
                                <span class="st-icon-box"><i class="bi bi-bullseye"></i></span>
                                <span>
                                    <b>Choose the right fit</b>
                                    <small>Dorderex fits best when flexibility, inventory, and practical retail workflows matter.</small>
                                </span>
                            </li>
                        </ul>
                    </aside>
                </div>
            </div>
        </section>
        """;

    // ================= COMPARISON LINKS =================
    private const string ComparisonLinksMarkup = """
        <section class="st-section st-section-accent">
            <div class="st-section-head">
                <div class="st-kicker">Popular comparisons</div>
                <h2 class="st-section-title">Choose a comparison page.</h2>
                <p class="st-section-sub">
                    Compare setup model, inventory workflow, payment flexibility, vendor support,
                    hardware expectations, and long-term fit.
                </p>
            </div>

            <div class="st-grid-3">
                <a class="st-card-accent st-card-row cmp-link-card" href="/compare/dorderex-vs-square">
                    <span class="cmp-logo-box">SQ</span>
                    <div class="st-card-row-content">
                        <div class="st-card-title">Dorderex vs Square</div>
                        <p class="st-card-sub">
                            Compare offline flexibility, payment processor control, and inventory depth.
                        </p>
                        <span class="cmp-read-link">Read comparison →</span>
                    </div>
                </a>

                <a class="st-card-muted st-card-row cmp-link-card" href="/compare/dorderex-vs-shopify-pos">
                    <span class="cmp-logo-box cmp-logo-purple">SP</span>
                    <div class="st-card-row-content">
                        <div class="st-card-title">Dorderex vs Shopify POS</div>
                        <p class="st-card-sub">
                            Compare a retail-focused POS with Shopify’s ecommerce-centered ecosystem.
                        </p>
                        <span class="cmp-read-link">Read comparison →</span>
                    </div>
                </a>

                <a class="st-card-muted st-card-row cmp-link-card" href="/compare/dorderex-vs-clover">
                    <span class="cmp-logo-box cmp-logo-green">CL</span>
                    <div class="st-card-row-content">
                        <div class="st-card-title">Dorderex vs Clover</div>
                        <p class="st-card-sub">
                            Compare flexible software deployment with hardware-led POS setups.
                        </p>
                        <span class="cmp-read-link">Read comparison →</span>
                    </div>
                </a>
            </div>
        </section>
        """;

    // ================= WHY DORDEREX STANDS OUT =================
    private const string StandsOutMarkup = """
        <section class="st-section st-section-surface">
            <div class="st-section-head">
                <div class="st-kicker">Why Dorderex stands out</div>
                <h2 class="st-section-title">Dorderex focuses on practical retail workflows.</h2>
                <p class="st-section-sub">
                    Many POS systems are optimized around payments, ecommerce, or bundled hardware.
                    Dorderex is built around fast checkout, usable inventory, vendor workflows, and setup flexibility.
                </p>
            </div>

            <div class="st-grid-3">
                <article class="st-card-muted st-card-row">
                    <span class="st-icon-box"><i class="bi bi-wifi-off"></i></span>
                    <div class="st-card-row-content">
                        <div class="st-card-title">Offline-first approach</div>
                        <p class="st-card-sub">
                            Keep selling when internet access is unstable or unavailable with local-first options.
                        </p>
                    </div>
                </article>

                <article class="st-card-muted st-card-row">
                    <span class="st-icon-box"><i class="bi bi-box-seam"></i></span>
                    <div class="st-card-row-content">
                        <div class="st-card-title">Inventory-centered workflow</div>
                        <p class="st-card-sub">
                            Barcode scanning, item tracking, labels, product counts, and sales history stay connected.
                        </p>
                    </div>
                </article>

                <article class="st-card-muted st-card-row">
                    <span class="st-icon-box"><i class="bi bi-shop"></i></span>
                    <div class="st-card-row-content">
                        <div class="st-card-title">Vendor-ready setup</div>
                        <p class="st-card-sub">
                            Support vendor assignments, vendor sales, shared spaces, and vendor portal workflows.
                        </p>
                    </div>
                </article>
            </div>
        </section>
        """;

    // ================= FIT GUIDE =================
    private const string FitGuideMarkup = """
        <section class="st-section st-section-dark">
            <div class="st-section-head">
                <div class="st-kicker">Quick fit guide</div>
                <h2 class="st-section-title">Who Dorderex fits best.</h2>
                <p class="st-section-sub">
                    Dorderex is strongest when checkout speed, inventory organization, and selling-space flexibility
                    are more important than being locked into one payments or hardware ecosystem.
                </p>
            </div>

            <div class="st-grid-2">
                <article class="st-card-accent st-card-row">
                    <span class="st-icon-box"><i class="bi bi-check2-circle"></i></span>
                    <div class="st-card-row-content">
                        <div class="st-card-title">A strong fit for</div>

                        <ul class="st-feature-list mt-3 cmp-fit-list">
                            <li>
                                <span class="st-num">1</span>
                                <span>
                                    <b>Flea markets and vendor malls</b>
                                    <small>Manage vendors, spaces, sales, and product workflows.</small>
                                </span>
                            </li>
                            <li>
                                <span class="st-num">2</span>
                                <span>
                                    <b>Pop-up and seasonal sellers</b>
                                    <small>Use a practical POS that can fit temporary selling setups.</small>
                                </span>
                            </li>
                            <li>
                                <span class="st-num">3</span>
                                <span>
                                    <b>Barcode-based checkout counters</b>
                                    <small>Scan, sell, and track without unnecessary POS complexity.</small>
                                </span>
                            </li>
                        </ul>
                    </div>
                </article>

                <article class="st-card-muted st-card-row">
                    <span class="st-icon-box"><i class="bi bi-dash-circle"></i></span>
                    <div class="st-card-row-content">
                        <div class="st-card-title">May be less ideal if</div>

                        <ul class="st-feature-list mt-3 cmp-fit-list">
                            <li>
                                <span class="st-num">1</span>
                                <span>
                                    <b>You want built-in card processing</b>
                                    <small>Dorderex records sales but does not replace your payment terminal.</small>
                                </span>
                            </li>
                            <li>
                                <span class="st-num">2</span>
                                <span>
                                    <b>You are ecommerce-first</b>
                                    <small>Shopify-style tools may fit better if online selling is the main priority.</small>
                                </span>
                            </li>
                            <li>
                                <span class="st-num">3</span>
                                <span>
                                    <b>You want a locked hardware ecosystem</b>
                                    <small>Dorderex is designed for flexible hardware and setup choices.</small>
                                </span>
                            </li>
                        </ul>
                    </div>
                </article>
            </div>
        </section>
        """;

    // ================= QUICK COMPARISON =================
    private const string QuickComparisonMarkup = """
        <section class="st-section st-section-surface">
            <div class="st-section-head">
                <div class="st-kicker">At a glance</div>
                <h2 class="st-section-title">Different systems solve different problems.</h2>
                <p class="st-section-sub">
                    The best POS is not always the biggest platform. It is the one that matches how your business actually sells.
                </p>
            </div>

            <div class="st-grid-4">
                <article class="st-card-muted st-card-row">
                    <span class="st-icon-box"><i class="bi bi-credit-card"></i></span>
                    <div class="st-card-row-content">
                        <div class="st-card-title">Square</div>
                        <p class="st-card-sub">
                            Strong payment ecosystem and simple counter checkout.
                        </p>
                    </div>
                </article>

                <article class="st-card-muted st-card-row">
                    <span class="st-icon-box"><i class="bi bi-bag"></i></span>
                    <div class="st-card-row-content">
                        <div class="st-card-title">Shopify POS</div>
                        <p class="st-card-sub">
                            Strong fit when ecommerce and online store workflows come first.
                        </p>
                    </div>
                </article>

                <article class="st-card-muted st-card-row">
                    <span class="st-icon-box"><i class="bi bi-display"></i></span>
                    <div class="st-card-row-content">
                        <div class="st-card-title">Clover</div>
                        <p class="st-card-sub">
                            Hardware-led POS setup with bundled devices and payment workflows.
                        </p>
                    </div>
                </article>

                <article class="st-card-accent st-card-row">
                    <span class="st-icon-box"><i class="bi bi-stars"></i></span>
                    <div class="st-card-row-content">
                        <div class="st-card-title">Dorderex</div>
                        <p class="st-card-sub">
                            Practical checkout, inventory, vendor workflows, and local or cloud flexibility.
                        </p>
                    </div>
                </article>
            </div>
        </section>
        """;

    // ================= FINAL CTA =================
    private const string CtaTextMarkup = """
            <div>
                <div class="st-cta-title">See pricing and choose the setup that fits your business.</div>
                <div class="st-cta-sub">
                    Pick cloud for hosted access and flexibility, or choose local for one-time offline ownership.
                </div>
            </div>
        """;

    /// <summary>
    /// This is the signup button, used only when IsLocal is false. It sends the visitor to the
    /// pricing page with intent, plan and returnUrl query parameters. Its content lines keep twelve
    /// spaces after the eight-space strip, which HTML ignores.
    /// </summary>
    private const string StartGrowthMarkup = """
                    <a class="st-btn st-btn-outline"
                       href="/pricing?intent=signup&plan=growth&returnUrl=/pos">
                        Start Growth
                    </a>
        """;

    /// <summary>
    /// This is the download button, used only when IsLocal is true. It points to the local download
    /// start route.
    /// </summary>
    private const string DownloadLocalMarkup = """
                    <a class="st-btn st-btn-outline" href="/download/local/start">
                        Download Local
                    </a>
        """;

    /// <summary>
    /// The closing delimiter sits at column zero, so no indentation is stripped and the CSS keeps
    /// its source layout. The cmp-link-card rules remove the link color and underline from the
    /// anchor cards. The cmp-logo-purple and cmp-logo-green rules come after cmp-logo-box and have
    /// the same single-class specificity. On an element that carries both classes, for example the
    /// second card's badge with "cmp-logo-box cmp-logo-purple", the later background therefore wins
    /// over the default gradient. Reordering these rules would undo that.
    /// </summary>
    private const string StyleMarkup = """
<style>
    .cmp-link-card {
        text-decoration: none;
        color: inherit;
    }

        .cmp-link-card:hover {
            color: inherit;
            text-decoration: none;
        }

    .cmp-logo-box {
        width: 46px;
        height: 46px;
        border-radius: 14px;
        display: inline-flex;
        align-items: center;
        justify-content: center;
        flex: 0 0 auto;
        color: #fff;
        font-weight: 950;
        letter-spacing: .02em;
        border: 1px solid rgba(255,255,255,.14);
        background: linear-gradient(135deg, rgba(56,189,248,.28), rgba(20,184,166,.16));
        box-shadow: inset 0 1px 0 rgba(255,255,255,.08);
    }

    .cmp-logo-purple {
        background: linear-gradient(135deg, rgba(139,92,246,.30), rgba(99,102,241,.18));
    }

    .cmp-logo-green {
        background: linear-gradient(135deg, rgba(34,197,94,.28), rgba(16,185,129,.18));
    }

    .cmp-read-link {
        display: inline-flex;
        margin-top: 10px;
        color: #fff;
        font-weight: 900;
        font-size: .92rem;
    }

    .cmp-fit-list {
        margin-bottom: 0;
    }
</style>
""";
}
