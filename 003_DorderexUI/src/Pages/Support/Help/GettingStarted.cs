/*
 * Renders a help page at /help/getting-started that lists five setup steps as cards, with a search
 * box that narrows the list as the user types. Steps rebuilds the step data on each read,
 * FilteredSteps narrows it by the current Query, and BuildRenderTree walks the result to emit one
 * card per step. Query is the only state: the input's oninput binder writes it, and the re-render
 * that follows reads it back through FilteredSteps. Links to the POS and product pages go through
 * the login route with an encoded returnUrl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Dorderex.UI.Pages.Support.Help
{
    [Route("/help/getting-started")]
    public class GettingStarted : ComponentBase
    {
        /// <summary>
        /// Both hrefs point at login with a URL-encoded return path, where %2F is an encoded slash,
        /// so after sign-in the user lands on /products or /pos. The step bullets spell out the
        /// same two URLs inline rather than using these constants, so a change here does not reach
        /// the step cards.
        /// </summary>
        private const string ProductsHref = "/login?returnUrl=%2Fproducts";
        private const string PosHref = "/login?returnUrl=%2Fpos";

        /// <summary>
        /// Starts empty so the first render shows every step. Only the search input's binder writes
        /// it.
        /// </summary>
        private string Query { get; set; } = "";

        /// <summary>
        /// View model for one step card. Number is only shown as the badge and plays no part in
        /// ordering, since cards appear in list position.
        /// </summary>
        private sealed class StepVm
        {
            public int Number { get; set; }
            public string Title { get; set; } = "";
            public string Subtitle { get; set; } = "";
            /// <summary>
            /// Because this property is get-only, the collection initializers in Steps add into
            /// this existing list rather than replacing it. Bullet strings are rendered as raw
            /// markup, so they may hold HTML such as anchor tags.
            /// </summary>
            public List<string> Bullets { get; } = new();
            /// <summary>
            /// Has no default, so it can be null. The filter and the renderer both check it with
            /// IsNullOrWhiteSpace before use, and a blank note suppresses the info box.
            /// </summary>
            public string FooterNote { get; set; }
        }

        /// <summary>
        /// Expression-bodied, so each read builds a new list of five new StepVm objects. Nothing
        /// changed on a returned step carries over to the next render. The order written here is
        /// the display order.
        /// </summary>
        private List<StepVm> Steps => new()
        {
            new StepVm
            {
                Number = 1,
                Title = "Install & Open",
                Subtitle = "Local or cloud setup",
                Bullets =
                {
                    "Install the app or sign in to your account.",
                    "Complete the basic setup steps first."
                },
                FooterNote = "Keep the first setup simple so you can get to checkout faster."
            },
            new StepVm
            {
                Number = 2,
                Title = "Add Items",
                Subtitle = "Names, prices, and barcodes",
                Bullets =
                {
                    "Go to <a href='/login?returnUrl=%2Fproducts'>Products</a>.",
                    "Add your items with names, prices, and barcodes if available."
                },
                FooterNote = "You can always clean up categories, labels, and details later."
            },
            new StepVm
            {
                Number = 3,
                Title = "Checkout Flow",
                Subtitle = "Scan or manual entry",
                Bullets =
                {
                    "Use a scanner if you want the fastest workflow.",
                    "Manual entry still works if you are not ready for barcode scanning yet."
                },
                FooterNote = "A scanner with Enter enabled usually gives the fastest checkout flow."
            },
            new StepVm
            {
                Number = 4,
                Title = "Run Sale",
                Subtitle = "Complete checkout",
                Bullets =
                {
                    "Open <a href='/login?returnUrl=%2Fpos'>POS</a>.",
                    "Add items to the cart.",
                    "Complete checkout and print or view the receipt."
                },
                FooterNote = "Run a small test sale first before using it live."
            },
            new StepVm
            {
                Number = 5,
                Title = "Review",
                Subtitle = "Verify results",
                Bullets =
                {
                    "Check reports after the sale.",
                    "Confirm inventory updated correctly."
                },
                FooterNote = "This is the fastest way to confirm your setup is working the way you expect."
            }
        };

        private IEnumerable<StepVm> FilteredSteps
        {
            get
            {
                // A null, empty or whitespace-only query shows all five steps. A query with text
                // is not trimmed, so leading or trailing spaces become part of what must match.
                if (string.IsNullOrWhiteSpace(Query)) return Steps;

                // Runs a case-insensitive substring match over the title, subtitle, every bullet
                // and the footer note, and a step is kept if any one of them matches. Bullets are
                // searched as raw markup, so link attributes count too. For example, "pos" matches
                // only step 4, whose bullet holds both "%2Fpos" and "POS". "href" matches steps 2
                // and 4, because only their bullets carry anchor tags. "scanner" matches only step
                // 3, through a bullet and its footer note.
                return Steps.Where(s =>
                    s.Title.Contains(Query, StringComparison.OrdinalIgnoreCase) ||
                    s.Subtitle.Contains(Query, StringComparison.OrdinalIgnoreCase) ||
                    s.Bullets.Any(b => b.Contains(Query, StringComparison.OrdinalIgnoreCase)) ||
                    (!string.IsNullOrWhiteSpace(s.FooterNote) &&
                     s.FooterNote.Contains(Query, StringComparison.OrdinalIgnoreCase)));
            }
        }

        /// <summary>
        /// Builds the page from top to bottom: the title, a hero with action buttons and a side
        /// card, the search card, the filtered step grid, and a closing call-to-action panel. Each
        /// OpenElement or OpenComponent must be matched by a CloseElement or CloseComponent in the
        /// same order, or the nesting breaks. The integer sequence numbers let the renderer diff
        /// successive renders. They stay fixed per source position, which is why the loop bodies
        /// reuse the same numbers on every iteration.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // PageTitle sets the browser document title. Its text is supplied as a ChildContent
            // fragment written through a separate nested builder.
            __builder.OpenComponent<PageTitle>(0);
            __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(2, "Getting Started | Dorderex Help");
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(3, "\r\n\r\n");
            __builder.OpenElement(4, "main");
            __builder.AddAttribute(5, "class", "st-marketing-page");
            __builder.AddAttribute(6, "role", "main");
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "st-shell st-home-stack");
            __builder.OpenElement(9, "section");
            __builder.AddAttribute(10, "class", "st-section st-section-plain");
            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "class", "st-hero");
            __builder.AddMarkupContent(13, "<div class=\"st-kicker\"><i class=\"bi bi-rocket-takeoff\"></i>\r\n                    Getting Started\r\n                </div>\r\n\r\n                ");
            __builder.OpenElement(14, "div");
            __builder.AddAttribute(15, "class", "st-hero-grid");
            __builder.OpenElement(16, "section");
            __builder.AddAttribute(17, "class", "st-hero-copy");
            __builder.AddMarkupContent(18, "<h1 class=\"st-hero-title\">\r\n                            Set up and run your first sale.\r\n                        </h1>\r\n\r\n                        ");
            __builder.AddMarkupContent(19, "<p class=\"st-hero-sub\">\r\n                            Start simple: add products, choose scan or manual entry,\r\n                            open POS, and complete your first checkout.\r\n                        </p>\r\n\r\n                        ");
            __builder.OpenElement(20, "div");
            __builder.AddAttribute(21, "class", "st-hero-actions");
            __builder.AddMarkupContent(22, "<a class=\"st-btn st-btn-outline\" href=\"/help\">Back to Help</a>\r\n                            ");
            __builder.AddMarkupContent(23, "<a class=\"st-btn st-btn-outline\" href=\"/help/barcode-scanning\">Scanner Setup</a>\r\n                            ");
            __builder.OpenElement(24, "a");
            __builder.AddAttribute(25, "class", "st-btn st-btn-primary");
            // The hero's primary button uses PosHref, so the user passes through login before
            // reaching POS.
            __builder.AddAttribute(26, "href", PosHref);
            __builder.AddContent(27, "Open POS");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(28, "\r\n\r\n                        ");
            __builder.AddMarkupContent(29, "<div class=\"st-hero-mini-grid\"><div class=\"st-hero-mini\"><i class=\"bi bi-lightning-charge\"></i>\r\n                                <span>Quick start</span></div>\r\n\r\n                            <div class=\"st-hero-mini\"><i class=\"bi bi-box-seam\"></i>\r\n                                <span>Products</span></div>\r\n\r\n                            <div class=\"st-hero-mini\"><i class=\"bi bi-receipt\"></i>\r\n                                <span>POS workflow</span></div></div>");
            __builder.CloseElement();
            __builder.AddMarkupContent(30, "\r\n\r\n                    ");
            // The side card is fixed markup and does not change with Query. Only the step grid
            // below responds to the search.
            __builder.AddMarkupContent(31, "<aside class=\"st-card-strong st-proof-list-card\"><div class=\"st-card-head\"><div class=\"st-card-title\">Best first path</div>\r\n                            <div class=\"st-card-sub\">\r\n                                Add products, open POS, and complete a test sale before moving into advanced setup.\r\n                            </div></div>\r\n\r\n                        <ul class=\"st-feature-list\"><li><span class=\"st-icon-box\"><i class=\"bi bi-1-circle\"></i></span>\r\n                                <span><b>Keep setup simple</b>\r\n                                    <small>Start with only the products and prices needed for a test sale.</small></span></li>\r\n\r\n                            <li><span class=\"st-icon-box\"><i class=\"bi bi-upc-scan\"></i></span>\r\n                                <span><b>Scanner optional</b>\r\n                                    <small>Manual entry still works if barcode scanning is not ready yet.</small></span></li>\r\n\r\n                            <li><span class=\"st-icon-box\"><i class=\"bi bi-receipt\"></i></span>\r\n                                <span><b>Run one test sale</b>\r\n                                    <small>Confirm totals, receipts, and sales history before daily use.</small></span></li>\r\n\r\n                            <li><span class=\"st-icon-box\"><i class=\"bi bi-clipboard-check\"></i></span>\r\n                                <span><b>Review results</b>\r\n                                    <small>Check reports and inventory after the test sale.</small></span></li></ul></aside>");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(32, "\r\n\r\n        \r\n        ");
            __builder.OpenElement(33, "section");
            __builder.AddAttribute(34, "class", "st-section st-section-accent");
            __builder.AddMarkupContent(35, "<div class=\"st-section-head\"><div class=\"st-kicker\">Search steps</div>\r\n                <h2 class=\"st-section-title\">Find the setup step you need.</h2>\r\n                <p class=\"st-section-sub\">\r\n                    Search filters the steps below so you can jump to products, scanner setup, checkout, or review.\r\n                </p></div>\r\n\r\n            ");
            __builder.OpenElement(36, "article");
            __builder.AddAttribute(37, "class", "st-card-flat st-card-row");
            __builder.AddMarkupContent(38, "<span class=\"st-icon-box\"><i class=\"bi bi-search\"></i></span>\r\n\r\n                ");
            __builder.OpenElement(39, "div");
            __builder.AddAttribute(40, "class", "st-card-row-content");
            __builder.AddMarkupContent(41, "<div class=\"st-card-title\">Search getting started steps</div>\r\n                    ");
            __builder.AddMarkupContent(42, "<p class=\"st-card-sub\">\r\n                        Try products, scanner, POS, checkout, sale, or review.\r\n                    </p>\r\n\r\n                    ");
            __builder.OpenElement(43, "div");
            __builder.AddAttribute(44, "class", "mt-3");
            __builder.OpenElement(45, "input");
            __builder.AddAttribute(46, "class", "st-input");
            __builder.AddAttribute(47, "placeholder", "Search: products, scanner, POS...");
            // Writes Query into the input's value on each render, which keeps the box in step with
            // the component's state.
            __builder.AddAttribute(48, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(Query, null));
            // Fires on every keystroke, because it uses oninput rather than onchange, and assigns
            // the typed text to Query. The event callback on this component then triggers a
            // re-render, which reruns FilteredSteps so the grid updates while the user types.
            __builder.AddAttribute(49, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => Query = __value, Query));
            // Marks value as the attribute this event updates. This stops the renderer from
            // overwriting the user's in-progress text with a stale value during the next diff.
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(50, "\r\n\r\n                    ");
            __builder.AddMarkupContent(51, "<p class=\"st-card-sub mt-2\">\r\n                        Filters the steps below while you type.\r\n                    </p>");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(52, "\r\n\r\n        \r\n        ");
            __builder.OpenElement(53, "section");
            __builder.AddAttribute(54, "class", "st-section st-section-surface");
            __builder.AddMarkupContent(55, "<div class=\"st-section-head\"><div class=\"st-kicker\">Setup steps</div>\r\n                <h2 class=\"st-section-title\">From first login to first sale.</h2>\r\n                <p class=\"st-section-sub\">\r\n                    Follow these steps in order for the fastest path to a working checkout flow.\r\n                </p></div>\r\n\r\n            ");
            __builder.OpenElement(56, "div");
            __builder.AddAttribute(57, "class", "st-grid-2");
            // Emits one card per matching step, in list order. If nothing matches, the grid div is
            // emitted empty and no "no results" message is shown.
            foreach (var step in FilteredSteps)
            {
                // Each card holds the number badge on the left, with the title, subtitle, bullet
                // list and optional footer note stacked in the content column.
                __builder.OpenElement(58, "article");
                __builder.AddAttribute(59, "class", "st-card-muted st-card-row");
                __builder.OpenElement(60, "span");
                __builder.AddAttribute(61, "class", "st-num");
                __builder.AddContent(62, step.Number);
                __builder.CloseElement();
                __builder.AddMarkupContent(63, "\r\n\r\n                        ");
                __builder.OpenElement(64, "div");
                __builder.AddAttribute(65, "class", "st-card-row-content");
                __builder.OpenElement(66, "div");
                __builder.AddAttribute(67, "class", "st-card-title");
                __builder.AddContent(68, step.Title);
                __builder.CloseElement();
                __builder.AddMarkupContent(69, "\r\n                            ");
                __builder.OpenElement(70, "p");
                __builder.AddAttribute(71, "class", "st-card-sub");
                __builder.AddContent(72, step.Subtitle);
                __builder.CloseElement();
                __builder.AddMarkupContent(73, "\r\n\r\n                            ");
                __builder.OpenElement(74, "ul");
                __builder.AddAttribute(75, "class", "st-feature-list mt-3");
                // Renders the bullets in their stored order, one list item each, with a check
                // icon.
                foreach (var bullet in step.Bullets)
                {
                    __builder.OpenElement(76, "li");
                    __builder.AddMarkupContent(77, "<span class=\"st-icon-box\"><i class=\"bi bi-check2\"></i></span>\r\n                                        ");
                    __builder.OpenElement(78, "span");
                    __builder.OpenElement(79, "small");
                    // The cast to MarkupString inserts the text as HTML rather than escaped text.
                    // That is what makes the anchor tags in the bullets of steps 2 and 4 render as
                    // clickable links.
                    __builder.AddContent(80, (Microsoft.AspNetCore.Components.MarkupString)bullet);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                // Skips the info box when the note is null, empty or whitespace. Every step
                // defined above has a note, so all five currently show one.
                if (!string.IsNullOrWhiteSpace(step.FooterNote))
                {
                    __builder.OpenElement(81, "div");
                    __builder.AddAttribute(82, "class", "st-alert st-alert-info mt-3");
                    // Footer notes are also inserted as markup, so any HTML placed in a note would
                    // be rendered rather than shown literally.
                    __builder.AddContent(83, (Microsoft.AspNetCore.Components.MarkupString)step.FooterNote);
                    __builder.CloseElement();
                }
                // Closes the content column and then the card article, in that order, to match the
                // two elements opened for this step.
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(84, "\r\n\r\n        \r\n        ");
            __builder.OpenElement(85, "section");
            __builder.AddAttribute(86, "class", "st-cta-panel");
            __builder.AddMarkupContent(87, "<div><div class=\"st-cta-title\">Run your first real sale.</div>\r\n                <div class=\"st-cta-sub\">\r\n                    Test checkout end to end so you can confirm products, totals,\r\n                    receipts, and inventory updates all work smoothly.\r\n                </div></div>\r\n\r\n            ");
            __builder.OpenElement(88, "div");
            __builder.AddAttribute(89, "class", "st-cta-actions");
            __builder.OpenElement(90, "a");
            __builder.AddAttribute(91, "class", "st-btn st-btn-primary");
            // The closing panel reuses PosHref, so this button goes to the same login-then-POS
            // route as the hero button.
            __builder.AddAttribute(92, "href", PosHref);
            __builder.AddContent(93, "Open POS");
            __builder.CloseElement();
            __builder.AddMarkupContent(94, "\r\n                ");
            __builder.OpenElement(95, "a");
            __builder.AddAttribute(96, "class", "st-btn st-btn-outline");
            // ProductsHref sends the user through login and returns them to /products. This is the
            // same destination as the inline link in step 2.
            __builder.AddAttribute(97, "href", ProductsHref);
            __builder.AddContent(98, "Products");
            __builder.CloseElement();
            __builder.AddMarkupContent(99, "\r\n                ");
            __builder.AddMarkupContent(100, "<a class=\"st-btn st-btn-outline\" href=\"/help\">Help</a>");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            // Closes the outer shell div and the main element opened at the top of the page. The
            // close calls before it each end the CTA panel's action group and the panel itself.
            __builder.CloseElement();
        }
    }
}
