/*
 * Renders the help center page at /help by writing the render tree by hand. Static sections are
 * constant HTML strings inserted as raw markup, while the search box and the topic grid are built
 * frame by frame. Typing in the search input writes to Query through an input binder, the
 * component re-renders, and BuildRenderTree reads FilteredItems, which narrows the fixed Items
 * list by case-insensitive substring. Each topic card takes its icon from GetIcon, keyed on the
 * item's Title, so the titles and that switch must be kept in step.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Dorderex.UI.Pages.Support.Help
{
    /// <summary>
    /// The Route attribute makes this component reachable through the router at /help; the POS
    /// guide's Back to Help and Help links point here.
    /// </summary>
    [Route("/help")]
    public class Help : ComponentBase
    {
        /// <summary>
        /// Current search text, null until the user types. It is set only by the oninput binder in
        /// BuildRenderTree and read by FilteredItems, and it is also fed back as the input's value
        /// so the box and the filter agree after each render.
        /// </summary>
        private string? Query { get; set; }

        /// <summary>
        /// One topic card: Kicker fills the badge, Title and Subtitle the card text, and Href the
        /// anchor target; Title also selects the icon in GetIcon.
        /// </summary>
        private sealed record HelpItem(
            string Kicker,
            string Title,
            string Subtitle,
            string Href
        );

        /// <summary>
        /// Fixed topic list in display order; the grid keeps this order whether filtered or not.
        /// Every Title here has a matching arm in GetIcon, so a new topic with another title
        /// renders with the fallback file icon. These strings are written with AddContent and so
        /// are HTML-encoded, unlike the markup constants below.
        /// </summary>
        private readonly List<HelpItem> Items =
        [
            new("Start", "Getting Started", "Set up Dorderex on your workstation and first register.", "/help/getting-started"),
            new("Fix", "Barcode Scanning", "Scanner setup, Enter/Tab mode, and troubleshooting.", "/help/barcode-scanning"),
            new("Inventory", "Products", "CSV imports, bulk edits, tags, and labels.", "/help/products"),
            new("Checkout", "POS", "Fast checkout flow and best practices.", "/help/pos"),

            new("Manage", "Reports", "Daily reports, PDFs, and safe deletes.", "/help/reports"),
        ];

        /// <summary>
        /// Hero block inserted verbatim with AddMarkupContent: Blazor neither parses nor encodes
        /// it, so it can hold only plain HTML and its links are ordinary anchors. The raw string
        /// literal strips indentation up to the column of the closing quotes.
        /// </summary>
        private const string HeroMarkup = """
            <section class="st-section st-section-plain">
                <div class="st-hero">
                    <div class="st-kicker">
                        <i class="bi bi-life-preserver"></i>
                        Help Center
                    </div>

                    <div class="st-hero-grid">
                        <section class="st-hero-copy">
                            <h1 class="st-hero-title">
                                Help for setup, checkout, and daily use.
                            </h1>

                            <p class="st-hero-sub">
                                Find quick help for barcode scanning, products, checkout, receipts, reports,
                                and the common setup tasks you need to run Dorderex with confidence.
                            </p>

                            <div class="st-hero-actions">
                                <a class="st-btn st-btn-primary" href="/help/getting-started">Getting Started</a>
                                <a class="st-btn st-btn-outline" href="/support">Contact Support</a>
                            </div>

                            <div class="st-hero-mini-grid">
                                <div class="st-hero-mini">
                                    <i class="bi bi-rocket-takeoff"></i>
                                    <span>Getting started</span>
                                </div>
                                <div class="st-hero-mini">
                                    <i class="bi bi-upc-scan"></i>
                                    <span>POS help</span>
                                </div>
                                <div class="st-hero-mini">
                                    <i class="bi bi-bar-chart"></i>
                                    <span>Daily reports</span>
                                </div>
                            </div>
                        </section>

                        <aside class="st-card-strong st-proof-list-card">
                            <div class="st-card-head">
                                <div class="st-card-title">Start here</div>
                                <div class="st-card-sub">
                                    Begin with the common setup guides, then move into products, scanning,
                                    POS checkout, receipts, and reports.
                                </div>
                            </div>

                            <ul class="st-feature-list">
                                <li>
                                    <span class="st-icon-box"><i class="bi bi-lightning-charge"></i></span>
                                    <span><b>Quick start</b>
                                        <small>Use Getting Started for the fastest path through setup.</small></span>
                                </li>
                                <li>
                                    <span class="st-icon-box"><i class="bi bi-upc-scan"></i></span>
                                    <span><b>Scanner help</b>
                                        <small>Review barcode scanning setup and troubleshooting.</small></span>
                                </li>
                                <li>
                                    <span class="st-icon-box"><i class="bi bi-box-seam"></i></span>
                                    <span><b>Product setup</b>
                                        <small>Learn products, tags, imports, labels, and item organization.</small></span>
                                </li>
                                <li>
                                    <span class="st-icon-box"><i class="bi bi-life-preserver"></i></span>
                                    <span><b>Support available</b>
                                        <small>Use the support page if you need help beyond the guides.</small></span>
                                </li>
                            </ul>
                        </aside>
                    </div>
                </div>
            </section>
            """;

        /// <summary>
        /// Heading for the search section, placed before the two-column grid that holds the search
        /// card and the quick links.
        /// </summary>
        private const string SearchHeadMarkup = """
            <div class="st-section-head">
                <div class="st-kicker">Search help</div>
                <h2 class="st-section-title">Find the help topic you need faster.</h2>
                <p class="st-section-sub">
                    Search the topics below or use the quick links to jump directly to the right guide.
                </p>
            </div>
            """;

        /// <summary>
        /// Second cell of the search grid; its four buttons use four of the routes found in Items
        /// but are fixed and never affected by the search.
        /// </summary>
        private const string QuickLinksMarkup = """
            <article class="st-card-accent">
                <div class="st-card-title">Quick links</div>
                <p class="st-card-sub">
                    Open the most common guides directly.
                </p>

                <div class="st-cta-actions mt-3">
                    <a class="st-btn st-btn-outline" href="/help/reports">Reports</a>
                    <a class="st-btn st-btn-outline" href="/help/barcode-scanning">Scanner</a>
                    <a class="st-btn st-btn-outline" href="/help/products">Products</a>
                    <a class="st-btn st-btn-outline" href="/help/pos">POS</a>
                </div>
            </article>
            """;

        /// <summary>
        /// Heading for the topic section, rendered above the cards produced from FilteredItems.
        /// </summary>
        private const string TopicsHeadMarkup = """
            <div class="st-section-head">
                <div class="st-kicker">Topics</div>
                <h2 class="st-section-title">Browse help by topic.</h2>
                <p class="st-section-sub">
                    These guides cover the main areas of Dorderex setup and daily use.
                </p>
            </div>
            """;

        /// <summary>
        /// Closing call-to-action panel, placed inside the shell div after the topic section.
        /// </summary>
        private const string ContactMarkup = """
            <section class="st-cta-panel">
                <div>
                    <div class="st-cta-title">Need help beyond the guides?</div>
                    <div class="st-cta-sub">
                        Contact support if you need help with setup, checkout, scanner behavior, products, or reporting.
                    </div>
                </div>

                <div class="st-cta-actions">
                    <a class="st-btn st-btn-primary" href="/support">Contact Support</a>
                    <a class="st-btn st-btn-outline" href="/help/getting-started">Getting Started</a>
                </div>
            </section>
            """;

        /// <summary>
        /// These rules style the topic card anchors built in BuildRenderTree: the link card keeps
        /// the inherited text color and loses its underline, the title span becomes a block, and
        /// the trailing label gets spacing and bold white text.
        /// </summary>
        private const string StyleMarkup = """
            <style>
                .st-help-link-card {
                    color: inherit;
                    text-decoration: none;
                }

                    .st-help-link-card:hover {
                        color: inherit;
                    }

                .st-help-card-title {
                    display: block;
                    margin-top: 10px;
                }

                .st-help-card-link {
                    display: inline-flex;
                    align-items: center;
                    gap: 6px;
                    margin-top: 12px;
                    color: #fff;
                    font-weight: 800;
                }
            </style>
            """;

        /// <summary>
        /// Builds the whole page in one pass. Each Open call must be matched by a Close in nesting
        /// order, and each integer argument is a sequence number tied to its call site; the
        /// renderer compares these between renders to match frames, so they stay literal, constant
        /// and increasing through the source.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // PageTitle sets the document title from its ChildContent fragment, which writes the
            // text with its own builder.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Help | Dorderex")));
            builder.CloseComponent();

            // Outer layout: main holds the shell div, and every section below stays inside that
            // div until the closes near the end.
            builder.OpenElement(3, "main");
            builder.AddAttribute(4, "class", "st-marketing-page");
            builder.AddAttribute(5, "role", "main");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "st-shell st-home-stack");
            builder.AddMarkupContent(8, HeroMarkup);

            // Search section: heading, then a two-column grid with the search card in one cell and
            // QuickLinksMarkup in the other.
            builder.OpenElement(9, "section");
            builder.AddAttribute(10, "class", "st-section st-section-accent");
            builder.AddMarkupContent(11, SearchHeadMarkup);
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "st-grid-2");
            builder.OpenElement(14, "article");
            builder.AddAttribute(15, "class", "st-card-flat st-card-row");
            builder.AddMarkupContent(16, "<span class=\"st-icon-box\"><i class=\"bi bi-search\"></i></span>");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "st-card-row-content");
            builder.AddMarkupContent(19, "<div class=\"st-card-title\">Search topics</div>");
            builder.AddMarkupContent(20, "<p class=\"st-card-sub\">Try scanner, products, daily reports, receipts, vendors, or POS.</p>");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "mt-3");
            builder.OpenElement(23, "input");
            builder.AddAttribute(24, "class", "st-input");
            builder.AddAttribute(25, "placeholder", "Search: scanner, products, taxes...");
            // Value and oninput together form a two-way binding: value shows the current Query,
            // and the binder writes each input event back to Query, after which ComponentBase
            // re-renders and the topic grid is rebuilt with the new filter.
            builder.AddAttribute(26, "value", BindConverter.FormatValue(Query));
            builder.AddAttribute(27, "oninput", EventCallback.Factory.CreateBinder(this, (string? value) => Query = value, Query));
            // Marks value as the attribute the oninput handler updates, so the renderer records
            // the typed text as the attribute's current value and its next diff agrees with the
            // input box.
            builder.SetUpdatesAttributeName("value");
            // These four closes end the input, the mt-3 div, the card content div and the search
            // article, in that order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            // Quick links share the grid with the search card; the next two closes end the grid
            // div and the search section.
            builder.AddMarkupContent(28, QuickLinksMarkup);
            builder.CloseElement();
            builder.CloseElement();

            // Topic section: heading, then a three-column grid with one anchor card per filtered
            // item.
            builder.OpenElement(29, "section");
            builder.AddAttribute(30, "class", "st-section st-section-surface");
            builder.AddMarkupContent(31, TopicsHeadMarkup);
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "st-grid-3");

            // Sequence numbers 34 to 52 repeat on every pass, as expected in loops, since they
            // name the code position rather than the item. No key is set, so on re-render the
            // cards are matched by their position in the sequence.
            foreach (var item in FilteredItems)
            {
                // The whole card is one anchor to item.Href, so a click anywhere on it follows the
                // guide link.
                builder.OpenElement(34, "a");
                builder.AddAttribute(35, "class", "st-card-muted st-card-row st-help-link-card");
                builder.AddAttribute(36, "href", item.Href);

                builder.OpenElement(37, "span");
                builder.AddAttribute(38, "class", "st-icon-box");
                builder.OpenElement(39, "i");
                // The icon class comes from the title, with GetIcon supplying a generic icon for
                // titles it does not list.
                builder.AddAttribute(40, "class", GetIcon(item.Title));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(41, "span");
                builder.AddAttribute(42, "class", "st-card-row-content");
                builder.OpenElement(43, "span");
                builder.AddAttribute(44, "class", "st-badge");
                // Kicker, Title and Subtitle go through AddContent, which renders them as encoded
                // text rather than markup.
                builder.AddContent(45, item.Kicker);
                builder.CloseElement();
                builder.OpenElement(46, "span");
                builder.AddAttribute(47, "class", "st-card-title st-help-card-title");
                builder.AddContent(48, item.Title);
                builder.CloseElement();
                builder.OpenElement(49, "span");
                builder.AddAttribute(50, "class", "st-card-sub");
                builder.AddContent(51, item.Subtitle);
                builder.CloseElement();
                // Static trailing label, identical on every card; it is text inside the anchor,
                // not a separate link.
                builder.AddMarkupContent(52, "<span class=\"st-help-card-link\">Open guide <i class=\"bi bi-arrow-right\"></i></span>");
                builder.CloseElement();

                // Closes the anchor opened at the start of the loop body; without it, each later
                // card would nest inside the previous one.
                builder.CloseElement();
            }

            // Closes the three-column grid, then the topic section.
            builder.CloseElement();
            builder.CloseElement();

            // Contact panel, followed by the closes for the shell div and main.
            builder.AddMarkupContent(53, ContactMarkup);
            builder.CloseElement();
            builder.CloseElement();

            // The style block is emitted after main, at the top level of the component's output.
            builder.AddMarkupContent(54, StyleMarkup);
        }

        /// <summary>
        /// Recomputed each time it is read, which happens once per render inside the foreach. A
        /// null, empty or whitespace-only Query yields the full list. Otherwise an item stays if
        /// its Title, Subtitle or Kicker contains Query, ignoring case; the text is neither trimmed
        /// nor split, so it is matched as one substring.
        /// </summary>
        private IEnumerable<HelpItem> FilteredItems
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Query))
                {
                    // Example: Query "scan" keeps only the Barcode Scanning item (its title
                    // contains Scanning, its subtitle Scanner), so one card is shown; "SCAN" gives
                    // the same result because the comparison is ordinal and ignores case.
                    return Items.Where(x =>
                        x.Title.Contains(Query, StringComparison.OrdinalIgnoreCase) ||
                        x.Subtitle.Contains(Query, StringComparison.OrdinalIgnoreCase) ||
                        x.Kicker.Contains(Query, StringComparison.OrdinalIgnoreCase)
                    );
                }

                return Items;
            }
        }

        /// <summary>
        /// Maps a topic title to a Bootstrap Icons class by exact, case-sensitive match; any other
        /// title, such as a renamed topic, falls back to the generic file icon. Example: "POS"
        /// gives bi bi-credit-card-2-front, while "Pos" gives bi bi-file-earmark-text.
        /// </summary>
        private static string GetIcon(string title) => title switch
        {
            "Getting Started" => "bi bi-rocket-takeoff",
            "Barcode Scanning" => "bi bi-upc-scan",
            "Products" => "bi bi-box-seam",
            "POS" => "bi bi-credit-card-2-front",
            "Reports" => "bi bi-bar-chart",
            _ => "bi bi-file-earmark-text"
        };
    }
}
