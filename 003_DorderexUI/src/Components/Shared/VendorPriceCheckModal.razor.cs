/*
 * Shows a modal price check that looks up one vendor's product by barcode, lookup code or text and
 * renders its price, stock, status and location. Input arrives in three ways: typing then Enter, a
 * JavaScript barcode scanner, or InitialSearch at initialization. Each path sets Search and calls
 * LookupAsync, which fills Result or Matches and sets HasSearched. BuildRenderTree reads those
 * fields to choose which card to draw. The vendor's default location is loaded once during
 * initialization, before any lookup, so ApplyLocationFallback can fill in products that have no
 * location of their own. The markup is built by hand with fixed sequence numbers, and a style
 * block is emitted on every render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Dorderex.Data;
using Dorderex.Data.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Dorderex.UI.Components.Shared
{
    /// <summary>
    /// Nothing here hides the dialog, so the parent decides when it is shown and must remove it
    /// when OnClose fires.
    /// </summary>
    public class VendorPriceCheckModal : ComponentBase
    {
        /// <summary>
        /// Read only in OnInitializedAsync, where it is trimmed into Search and looked up if
        /// non-blank. Later changes to this parameter don't trigger another lookup.
        /// </summary>
        [Parameter]
        public string InitialSearch { get; set; }

        /// <summary>
        /// Together with VendorId it scopes every product and location query. Guid.Empty makes
        /// LookupAsync report "Vendor context could not be resolved." and leaves the default
        /// location null.
        /// </summary>
        [Parameter]
        public Guid WorkspaceId { get; set; }

        /// <summary>
        /// Must be positive; zero or a negative value is handled the same way as an empty
        /// WorkspaceId.
        /// </summary>
        [Parameter]
        public int VendorId { get; set; }

        /// <summary>
        /// Raised by both the header ✕ button and the footer Close button through CloseAsync.
        /// </summary>
        [Parameter]
        public EventCallback OnClose { get; set; }

        /// <summary>
        /// Only adds the st-public-modal class to the dialog, which switches the embedded styles to
        /// a light palette through !important overrides.
        /// </summary>
        [Parameter]
        public bool IsPublicMode { get; set; }

        /// <summary>
        /// Used only to load and call the scanner script; focusing goes through
        /// ElementReference.FocusAsync instead.
        /// </summary>
        [Inject]
        private IJSRuntime JS { get; set; }

        /// <summary>
        /// Each lookup and the location load create their own short-lived context and dispose it,
        /// so no context is shared between overlapping event handlers.
        /// </summary>
        [Inject]
        private IDbContextFactory<AppDbContext> DbFactory { get; set; }

        /// <summary>
        /// Filled by the element capture in BuildRenderTree, so it is only usable after the first
        /// render. OnAfterRenderAsync and the empty-scan path focus it.
        /// </summary>
        private ElementReference SearchInput;

        /// <summary>
        /// Mirrors the input box one way: oninput writes it, and the value attribute writes it back
        /// on render. This is how SelectResult and a scan replace the text shown.
        /// </summary>
        private string Search = "";
        /// <summary>
        /// When non-blank, the alert block renders above the search card. Every lookup and every
        /// scan clears it first.
        /// </summary>
        private string PageError;
        /// <summary>
        /// True only while LookupAsync awaits the database. It shows the "Checking product…" strip
        /// and disables the Scan button.
        /// </summary>
        private bool IsLoading;
        /// <summary>
        /// Separates "not searched yet" from "searched and found nothing", so the empty-result card
        /// only appears after a lookup. Clearing the box resets it.
        /// </summary>
        private bool HasSearched;

        /// <summary>
        /// The single chosen product; when set, it takes precedence over Matches in rendering.
        /// </summary>
        private Product Result;
        /// <summary>
        /// Holds up to 25 candidates from the text search. LookupAsync replaces the list object
        /// rather than filling it, so a reference to an older list won't see new results.
        /// </summary>
        private List<Product> Matches = new();

        /// <summary>
        /// Location shown for products that have none of their own; null when none is resolved or
        /// the load failed.
        /// </summary>
        private Location _defaultVendorLocation;

        /// <summary>
        /// Caches a successful scanner check so later scans skip the JavaScript probes. This
        /// component never sets it back to false.
        /// </summary>
        private bool _scannerScriptLoaded;

        /// <summary>
        /// Sequence numbers are literal and unique across this method and the two card builders:
        /// BuildResultCard uses 57–132 and BuildMatchesCard uses 133–165, which is why the
        /// empty-state card jumps to 166. New elements need numbers that don't collide with these,
        /// so the diffing can match frames between renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The overlay is a sibling of the dialog, not its parent, and has no click handler
            // here, so clicking it doesn't close the modal.
            builder.AddMarkupContent(0, "<div class=\"st-overlay\"></div>\n\n");

            builder.OpenElement(1, "div");
            // When IsPublicMode is false this leaves a trailing space in the class list, which
            // browsers ignore.
            builder.AddAttribute(2, "class", "st-modal vendor-price-check-modal " + (IsPublicMode ? "st-public-modal" : ""));
            builder.AddAttribute(3, "role", "dialog");
            builder.AddAttribute(4, "aria-modal", "true");
            builder.AddAttribute(5, "aria-label", "Price Check");
            // Stops click events raised inside the dialog from bubbling up to elements that
            // enclose this component.
            builder.AddEventStopPropagationAttribute(6, "onclick", true);

            // Header
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "st-modal-header");
            builder.AddMarkupContent(9,
                "<div><h5 class=\"st-modal-title\">Price Check</h5>\n" +
                "<div class=\"st-modal-subtitle\">\n" +
                "Scan a barcode, enter a lookup code, or type a product name. Press Enter to check price and stock.\n" +
                "</div></div>\n");
            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "type", "button");
            builder.AddAttribute(12, "class", "st-modal-close");
            // Both close buttons share CloseAsync, so close logic added there covers the header
            // and the footer alike.
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
            builder.AddAttribute(14, "aria-label", "Close");
            builder.AddMarkupContent(15, "\n✕\n");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(16, "\n\n");

            // Body
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "st-modal-body");

            // A whitespace-only error counts as none. The message goes through AddContent, so it
            // is rendered as text, not markup.
            if (!string.IsNullOrWhiteSpace(PageError))
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "vendor-price-check-message error mb-3");
                builder.AddAttribute(21, "role", "alert");
                builder.AddMarkupContent(22, "<i class=\"bi bi-exclamation-triangle-fill\"></i>\n");
                builder.OpenElement(23, "div");
                builder.AddMarkupContent(24, "<strong>Unable to lookup.</strong>\n");
                builder.OpenElement(25, "span");
                builder.AddContent(26, PageError);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Search card
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "vendor-price-check-search-card");
            builder.AddMarkupContent(29, "<div class=\"vendor-price-check-kicker\">Product Lookup</div>\n");
            builder.AddMarkupContent(30, "<div class=\"vendor-price-check-title\">Find a product</div>\n");
            builder.AddMarkupContent(31,
                "<div class=\"vendor-price-check-sub\">\n" +
                "Type or scan into the box below. Barcode scanners usually press Enter automatically.\n" +
                "</div>\n\n");

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "vendor-price-check-search-row");

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "vendor-price-check-input-wrap");
            builder.AddMarkupContent(36, "<i class=\"bi bi-search vendor-price-check-icon\"></i>\n\n");
            builder.OpenElement(37, "input");
            builder.AddAttribute(38, "class", "form-control st-input st-input-lg vendor-price-check-input");
            builder.AddAttribute(39, "placeholder", "Scan barcode, lookup code, or search product name...");
            // One-way value: the box shows whatever Search holds at render time, including text
            // set by SelectResult or a scan.
            builder.AddAttribute(40, "value", Search);
            // Fires on each keystroke, so Search already holds the full text when Enter reaches
            // HandleKeyDown.
            builder.AddAttribute(41, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSearchInput));
            builder.AddAttribute(42, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
            builder.AddAttribute(43, "autocomplete", "off");
            builder.AddAttribute(44, "spellcheck", "false");
            // Runs on every render, which keeps SearchInput pointing at the live element.
            builder.AddElementReferenceCapture(45, value => SearchInput = value);
            builder.CloseElement();
            builder.AddMarkupContent(46, "\n\n");
            builder.AddMarkupContent(47,
                "<span class=\"vendor-price-check-enter-pill\"><i class=\"bi bi-arrow-return-left\"></i>\n" +
                "Enter\n" +
                "</span>");
            builder.CloseElement();

            builder.AddMarkupContent(48, "\n\n");

            builder.OpenElement(49, "button");
            builder.AddAttribute(50, "type", "button");
            builder.AddAttribute(51, "class", "st-btn st-btn-primary vendor-price-check-scan-btn");
            builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ScanSearchBarcodeAsync));
            // Blocks a second scan while a lookup is running; a false value leaves the attribute
            // out entirely.
            builder.AddAttribute(53, "disabled", IsLoading);
            builder.AddMarkupContent(54, "<i class=\"bi bi-upc-scan\"></i>\n");
            builder.AddMarkupContent(55, "<span>Scan</span>");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // Renders alongside the cards below. LookupAsync clears Result and Matches and sets
            // HasSearched before loading, so the "No vendor product found." card also shows while
            // the query runs.
            if (IsLoading)
            {
                builder.AddMarkupContent(56,
                    "<div class=\"st-card p-3 mb-3 vendor-price-check-inline-loading\"><i class=\"bi bi-search\"></i>\n" +
                    "<span>Checking product…</span></div>");
            }

            // Precedence is Result, then Matches, then the empty state. A single text match is
            // also left in Matches by LookupAsync, but it still shows as the full result card.
            if (Result != null)
            {
                BuildResultCard(builder);
            }
            else if (Matches.Count > 0)
            {
                BuildMatchesCard(builder);
            }
            else if (HasSearched)
            {
                // Also appears after a failed query, because Result and Matches are cleared and
                // HasSearched stays true. It appears too after Enter on an empty box.
                builder.AddMarkupContent(166,
                    "<div class=\"st-card p-4 vendor-price-check-empty\"><i class=\"bi bi-search\"></i>\n" +
                    "<div><div class=\"vendor-price-check-empty-title\">No vendor product found.</div>\n" +
                    "<div class=\"vendor-price-check-empty-sub\">\n" +
                    "Try scanning again, entering the exact lookup code, or searching by product name.\n" +
                    "</div></div></div>");
            }

            builder.CloseElement();

            builder.AddMarkupContent(167, "\n\n");

            // Footer
            builder.OpenElement(168, "div");
            builder.AddAttribute(169, "class", "st-modal-footer");
            builder.OpenElement(170, "button");
            builder.AddAttribute(171, "type", "button");
            builder.AddAttribute(172, "class", "st-btn st-btn-outline");
            builder.AddAttribute(173, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
            builder.AddMarkupContent(174, "\nClose\n");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            builder.AddMarkupContent(175, "\n\n");
            // The whole stylesheet is emitted as a style element on every render. Its class
            // selectors apply to the whole document, not just this component.
            builder.AddMarkupContent(176, ModalStyles);
        }

        /// <summary>
        /// Assumes Result is non-null; it is only called from BuildRenderTree after that check.
        /// </summary>
        private void BuildResultCard(RenderTreeBuilder builder)
        {
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "st-card p-3 p-lg-4 vendor-price-check-result-card");

            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "vendor-price-check-result-head");

            builder.OpenElement(61, "div");
            builder.AddMarkupContent(62, "<div class=\"vendor-price-check-kicker\">Product Found</div>\n");
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "vendor-price-check-product-name");
            // Product text fields go through AddContent, so names and codes are HTML-encoded.
            builder.AddContent(65, Result.Name);
            builder.CloseElement();
            builder.AddMarkupContent(66, "\n\n");

            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "st-product-meta mt-2");
            if (!string.IsNullOrWhiteSpace(Result.Category))
            {
                builder.OpenElement(69, "span");
                builder.AddAttribute(70, "class", "st-badge st-badge-ok");
                builder.AddContent(71, Result.Category);
                builder.CloseElement();
            }
            if (!string.IsNullOrWhiteSpace(Result.Subcategory))
            {
                builder.OpenElement(72, "span");
                builder.AddAttribute(73, "class", "st-inline-muted");
                builder.AddContent(74, Result.Subcategory);
                builder.CloseElement();
            }
            // The location code can come from the product's own location or from the vendor
            // default set by ApplyLocationFallback, and the two look the same on screen.
            if (!string.IsNullOrWhiteSpace(Result.Location?.LocationCode))
            {
                builder.OpenElement(75, "span");
                builder.AddAttribute(76, "class", "st-inline-muted");
                builder.AddContent(77, "Location: ");
                builder.AddContent(78, Result.Location.LocationCode);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(79, "\n\n");

            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "class", "vendor-price-check-price-card");
            builder.AddMarkupContent(82, "<div class=\"vendor-price-check-price-label\">Price</div>\n");
            builder.OpenElement(83, "div");
            builder.AddAttribute(84, "class", "vendor-price-check-price");
            // "C" formats with the current culture's currency symbol and decimals; for example,
            // 4.5 becomes "$4.50" under en-US.
            builder.AddContent(85, Result.Price.ToString("C"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            builder.AddMarkupContent(86, "\n\n");

            // Stats
            builder.OpenElement(87, "div");
            builder.AddAttribute(88, "class", "vendor-price-check-stat-grid mt-3");

            builder.OpenElement(89, "div");
            builder.AddAttribute(90, "class", "st-card vendor-price-check-stat");
            builder.OpenElement(91, "div");
            builder.AddAttribute(92, "class", "vendor-price-check-stat-row");
            builder.AddMarkupContent(93, "<div class=\"vendor-price-check-stat-icon\"><i class=\"bi bi-boxes\"></i></div>\n\n");
            builder.OpenElement(94, "div");
            builder.AddMarkupContent(95, "<div class=\"vendor-price-check-stat-label\">On Hand</div>\n");
            builder.OpenElement(96, "div");
            builder.AddAttribute(97, "class", "vendor-price-check-stat-value");
            builder.AddContent(98, Result.OnHand);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(99, "\n\n");

            builder.OpenElement(100, "div");
            builder.AddAttribute(101, "class", "st-card vendor-price-check-stat");
            builder.OpenElement(102, "div");
            builder.AddAttribute(103, "class", "vendor-price-check-stat-row");
            builder.AddMarkupContent(104, "<div class=\"vendor-price-check-stat-icon\"><i class=\"bi bi-check-circle\"></i></div>\n\n");
            builder.OpenElement(105, "div");
            builder.AddMarkupContent(106, "<div class=\"vendor-price-check-stat-label\">Status</div>\n");
            builder.OpenElement(107, "div");
            builder.AddAttribute(108, "class", "vendor-price-check-stat-value");
            if (Result.IsActive)
                builder.AddMarkupContent(109, "<span class=\"st-badge st-badge-ok\">Active</span>");
            else
                builder.AddMarkupContent(110, "<span class=\"st-badge st-badge-danger\">Inactive</span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(111, "\n\n");

            builder.OpenElement(112, "div");
            builder.AddAttribute(113, "class", "st-card vendor-price-check-stat");
            builder.OpenElement(114, "div");
            builder.AddAttribute(115, "class", "vendor-price-check-stat-row");
            builder.AddMarkupContent(116, "<div class=\"vendor-price-check-stat-icon\"><i class=\"bi bi-geo-alt\"></i></div>\n\n");
            builder.OpenElement(117, "div");
            builder.AddMarkupContent(118, "<div class=\"vendor-price-check-stat-label\">Location</div>\n");
            builder.OpenElement(119, "div");
            builder.AddAttribute(120, "class", "vendor-price-check-stat-value small");
            // Falls back to an em dash when neither the product nor the vendor default supplies a
            // location. The meta row above omits the item instead.
            builder.AddContent(121, Result.Location?.LocationCode ?? "—");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            builder.AddMarkupContent(122, "\n\n");

            // Codes
            builder.OpenElement(123, "div");
            builder.AddAttribute(124, "class", "vendor-price-check-code-row mt-3");
            // Each code pill is left out when its value is blank, so this row can render empty.
            if (!string.IsNullOrWhiteSpace(Result.LookupCode))
            {
                builder.OpenElement(125, "span");
                builder.AddAttribute(126, "class", "vendor-price-check-code-pill");
                builder.AddMarkupContent(127, "<i class=\"bi bi-tag\"></i>\nLookup: ");
                builder.AddContent(128, Result.LookupCode);
                builder.CloseElement();
            }
            if (!string.IsNullOrWhiteSpace(Result.Barcode))
            {
                builder.OpenElement(129, "span");
                builder.AddAttribute(130, "class", "vendor-price-check-code-pill");
                builder.AddMarkupContent(131, "<i class=\"bi bi-upc\"></i>\nBarcode: ");
                builder.AddContent(132, Result.Barcode);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Shows Matches as clickable rows inside the shared table component. It is called only
        /// when Result is null and Matches is non-empty.
        /// </summary>
        private void BuildMatchesCard(RenderTreeBuilder builder)
        {
            builder.OpenElement(133, "div");
            builder.AddAttribute(134, "class", "st-card p-3 p-lg-4");
            builder.AddMarkupContent(135, "<div class=\"vendor-price-check-title-sm\">Select a product</div>\n");
            builder.AddMarkupContent(136,
                "<div class=\"st-muted mb-3\">\n" +
                "Multiple products matched your search. Choose one to view price and stock.\n" +
                "</div>\n\n");

            builder.OpenElement(137, "div");
            builder.AddAttribute(138, "class", "vendor-price-check-table-scroll");

            builder.OpenComponent<DorderexTable>(139);
            // Rows are built in a RenderFragment passed as ChildContent. The fragment gets its own
            // builder, so its sequence numbers only need to be unique within it.
            builder.AddAttribute(140, "ChildContent", (RenderFragment)(table =>
            {
                table.AddMarkupContent(141,
                    "<thead><tr><th>Product</th>\n" +
                    "<th class=\"text-end\">Price</th>\n" +
                    "<th class=\"text-end\">Stock</th>\n" +
                    "<th>Status</th></tr></thead>\n");

                table.OpenElement(142, "tbody");

                // Every row reuses the same sequence numbers, which is the usual pattern for
                // repeated content in a loop.
                foreach (var p in Matches)
                {
                    table.OpenElement(143, "tr");
                    table.AddAttribute(144, "class", "vendor-price-check-match-row");
                    // foreach declares a fresh p on each iteration, so each row's handler selects
                    // its own product.
                    table.AddAttribute(145, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectResult(p)));

                    table.OpenElement(146, "td");
                    table.OpenElement(147, "div");
                    table.AddAttribute(148, "class", "fw-semibold");
                    table.AddContent(149, p.Name);
                    table.CloseElement();
                    table.AddMarkupContent(150, "\n");
                    table.OpenElement(151, "div");
                    table.AddAttribute(152, "class", "st-inline-muted");
                    // Shows the lookup code, otherwise the barcode. An empty-string lookup code
                    // still wins over a barcode, because only null falls through.
                    table.AddContent(153, p.LookupCode ?? p.Barcode ?? "");
                    table.CloseElement();
                    table.CloseElement();

                    table.AddMarkupContent(154, "\n");

                    table.OpenElement(155, "td");
                    table.AddAttribute(156, "class", "text-end");
                    table.AddContent(157, p.Price.ToString("C"));
                    table.CloseElement();

                    table.AddMarkupContent(158, "\n");

                    table.OpenElement(159, "td");
                    table.AddAttribute(160, "class", "text-end");
                    table.AddContent(161, p.OnHand);
                    table.CloseElement();

                    table.AddMarkupContent(162, "\n");

                    table.OpenElement(163, "td");
                    if (p.IsActive)
                        table.AddMarkupContent(164, "<span class=\"st-badge st-badge-ok\">Active</span>");
                    else
                        table.AddMarkupContent(165, "<span class=\"st-badge st-badge-danger\">Inactive</span>");
                    table.CloseElement();

                    table.CloseElement();
                }

                table.CloseElement();
            }));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Only the scanner setup and the scan call can throw into this catch; LookupAsync reports
        /// its own errors through PageError.
        /// </summary>
        private async Task ScanSearchBarcodeAsync()
        {
            PageError = null;

            try
            {
                // Loads the scanner script on first use. A failure throws and is shown as "Barcode
                // scan failed: …".
                await EnsureProductBarcodeScannerAsync();

                // The JavaScript result arrives as a string, and null is turned into an empty
                // string on the next step.
                var code = await JS.InvokeAsync<string>("dorderexProductBarcodeScanner.scan");

                code = (code ?? "").Trim();

                // An empty scan leaves Search and any earlier result untouched and just returns
                // focus to the box.
                if (string.IsNullOrWhiteSpace(code))
                {
                    await SearchInput.FocusAsync();
                    return;
                }

                // Setting Search before LookupAsync makes the box show the scanned code on the
                // next render.
                Search = code;
                await LookupAsync();
            }
            catch (Exception ex)
            {
                // GetBaseException unwraps nested exceptions, so the innermost message is the one
                // shown.
                PageError = "Barcode scan failed: " + ex.GetBaseException().Message;
            }
        }

        /// <summary>
        /// Probes for the scanner global and injects the script only if it is missing. It then
        /// probes again and throws if the global still isn't there. Success is cached in
        /// _scannerScriptLoaded.
        /// </summary>
        private async Task EnsureProductBarcodeScannerAsync()
        {
            if (_scannerScriptLoaded)
                return;

            // The probe is a JavaScript expression run through the eval global. The double
            // negation makes it yield a strict boolean that deserializes to bool.
            var alreadyLoaded = await JS.InvokeAsync<bool>(
                "eval",
                "!!(window.dorderexProductBarcodeScanner && window.dorderexProductBarcodeScanner.scan)");

            if (alreadyLoaded)
            {
                _scannerScriptLoaded = true;
                return;
            }

            // The promise resolves once the global and its scan function exist, and rejects when
            // the URL list runs out; a rejection surfaces in .NET as a JSException. Each attempt
            // removes any earlier tagged script element and appends a fresh one with a timestamp
            // query, so the browser fetches the file again. An onload that doesn't register the
            // global, or an onerror, moves on to the next URL; with one URL that means a single
            // attempt.
            await JS.InvokeAsync<object>(
                "eval",
                "new Promise((resolve, reject) => {" +
                "const urls = ['/_content/Dorderex.UI/js/barcode.js'];" +
                "let index = 0;" +
                "const tryNext = () => {" +
                "if (window.dorderexProductBarcodeScanner && window.dorderexProductBarcodeScanner.scan) { resolve(true); return; }" +
                "if (index >= urls.length) { reject(new Error('Barcode scanner script loaded, but the scanner was not registered.')); return; }" +
                "const existing = document.querySelector('script[data-dorderex-product-barcode-scanner]');" +
                "if (existing) existing.remove();" +
                "const script = document.createElement('script');" +
                "script.src = urls[index++] + '?v=' + Date.now();" +
                "script.dataset.dorderexProductBarcodeScanner = 'true';" +
                "script.onload = () => { if (window.dorderexProductBarcodeScanner && window.dorderexProductBarcodeScanner.scan) resolve(true); else tryNext(); };" +
                "script.onerror = tryNext;" +
                "document.body.appendChild(script);" +
                "};" +
                "tryNext();" +
                "})");

            // Checks again after the promise settles, in case the load finished without
            // registering the global.
            var loaded = await JS.InvokeAsync<bool>(
                "eval",
                "!!(window.dorderexProductBarcodeScanner && window.dorderexProductBarcodeScanner.scan)");

            if (!loaded)
                throw new InvalidOperationException("Barcode scanner script loaded, but the scanner was not registered.");

            _scannerScriptLoaded = true;
        }

        /// <summary>
        /// The default location is loaded first so that a lookup from InitialSearch already gets
        /// the location fallback. The component can render while these awaits are pending, so the
        /// loading strip can appear during that initial lookup.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadDefaultVendorLocationAsync();
            // Trims InitialSearch and turns null into empty, so a blank value starts the modal
            // idle with HasSearched false.
            Search = (InitialSearch ?? "").Trim();

            if (!string.IsNullOrWhiteSpace(Search))
            {
                await LookupAsync();
            }
        }

        /// <summary>
        /// Focusing only on the first render keeps later re-renders from pulling focus back. Any
        /// error from the focus call is ignored, so rendering carries on.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    await SearchInput.FocusAsync();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The component doesn't hide itself; hiding it is left to the parent handling OnClose.
        /// </summary>
        private async Task CloseAsync()
        {
            await OnClose.InvokeAsync();
        }

        private async Task HandleKeyDown(KeyboardEventArgs e)
        {
            // Escape is consumed here without closing or clearing anything.
            if (e.Key == "Escape")
                return;

            // Other keys are ignored. Scanners that end their input with Enter trigger a lookup
            // this way.
            if (e.Key == "Enter")
            {
                await LookupAsync();
            }
        }

        /// <summary>
        /// Typing doesn't search. Only a blank box resets the view, hiding any result, match list,
        /// empty card and error.
        /// </summary>
        private void OnSearchInput(ChangeEventArgs e)
        {
            Search = e.Value?.ToString() ?? "";

            if (string.IsNullOrWhiteSpace(Search))
            {
                Result = null;
                Matches.Clear();
                HasSearched = false;
                PageError = null;
            }
        }

        /// <summary>
        /// Clears the previous state, then tries three stages within the given workspace and
        /// vendor, stopping at the first that finds something. The stages are: an exact barcode or
        /// lookup code; a lookup code compared with hyphens and spaces removed; then a LIKE search
        /// over name, codes and categories. Each product found gets the default-location fallback
        /// before it is stored.
        /// </summary>
        private async Task LookupAsync()
        {
            PageError = null;
            Result = null;
            Matches.Clear();
            // Set before the blank and context checks, so Enter on an empty box shows the "No
            // vendor product found." card.
            HasSearched = true;

            var term = (Search ?? "").Trim();

            if (string.IsNullOrWhiteSpace(term))
                return;

            // These checks run before IsLoading is set, so the early returns need no reset.
            if (WorkspaceId == Guid.Empty || VendorId <= 0)
            {
                PageError = "Vendor context could not be resolved.";
                return;
            }

            // The UI can render while the query is awaited, showing the loading strip. The finally
            // block resets the flag, including after the early returns inside the try.
            IsLoading = true;

            try
            {
                // await using disposes the context when the method leaves, including through the
                // early returns.
                await using var db = await DbFactory.CreateDbContextAsync();

                // AsNoTracking leaves the entities detached, so ApplyLocationFallback's changes
                // stay in memory, and nothing here saves them. There is no ordering, so if several
                // products share the term as barcode or lookup code, the database picks which one
                // is returned. The trimmed term is compared as typed.
                var exact = await db.Products
                    .AsNoTracking()
                    .Include(p => p.Location)
                    .FirstOrDefaultAsync(p =>
                        p.WorkspaceId == WorkspaceId &&
                        p.VendorId == VendorId &&
                        (p.Barcode == term || p.LookupCode == term));

                if (exact != null)
                {
                    ApplyLocationFallback(exact);
                    Result = exact;
                    return;
                }

                // Example: a typed "ab-12 3" gives "AB123". A stored lookup code "AB-12 3" becomes
                // "AB123" after the query's Replace and ToUpper calls, and matches. A term made
                // only of punctuation compacts to empty and skips this stage.
                var compactTerm = CompactLookupCode(term);

                if (!string.IsNullOrWhiteSpace(compactTerm))
                {
                    // The stored side drops only hyphens and spaces, while CompactLookupCode drops
                    // every non-alphanumeric character from the term. So a stored code such as
                    // "AB.123" does not match the term "AB123" here.
                    var compactExact = await db.Products
                        .AsNoTracking()
                        .Include(p => p.Location)
                        .FirstOrDefaultAsync(p =>
                            p.WorkspaceId == WorkspaceId &&
                            p.VendorId == VendorId &&
                            p.LookupCode != null &&
                            p.LookupCode.Replace("-", "").Replace(" ", "").ToUpper() == compactTerm);

                    if (compactExact != null)
                    {
                        ApplyLocationFallback(compactExact);
                        Result = compactExact;
                        return;
                    }
                }

                // The term is wrapped in % without escaping, so a % or _ typed in the box acts as
                // a LIKE wildcard.
                var likeTerm = "%" + term + "%";

                // Optional columns are null-checked before LIKE, and Name is matched without a
                // check. Results are ordered by name and capped at 25, and any further matches are
                // not shown.
                Matches = await db.Products
                    .AsNoTracking()
                    .Include(p => p.Location)
                    .Where(p =>
                        p.WorkspaceId == WorkspaceId &&
                        p.VendorId == VendorId &&
                        (EF.Functions.Like(p.Name, likeTerm) ||
                         (p.Barcode != null && EF.Functions.Like(p.Barcode, likeTerm)) ||
                         (p.LookupCode != null && EF.Functions.Like(p.LookupCode, likeTerm)) ||
                         (p.Category != null && EF.Functions.Like(p.Category, likeTerm)) ||
                         (p.Subcategory != null && EF.Functions.Like(p.Subcategory, likeTerm))))
                    .OrderBy(p => p.Name)
                    .Take(25)
                    .ToListAsync();

                foreach (var product in Matches)
                {
                    ApplyLocationFallback(product);
                }

                // A single text match is shown directly as the result. It also stays in Matches,
                // which doesn't affect rendering because Result is drawn first.
                if (Matches.Count == 1)
                {
                    Result = Matches[0];
                }
            }
            catch (Exception ex)
            {
                // Any failure, from the database or elsewhere, is shown as its innermost message,
                // and Result and Matches stay cleared.
                PageError = ex.GetBaseException().Message;
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Called from a match row. It clears the list so the result card shows, and puts the
        /// product's lookup code, barcode or name (the first non-null) in the box, so a later Enter
        /// searches for that value.
        /// </summary>
        private void SelectResult(Product product)
        {
            ApplyLocationFallback(product);
            Result = product;
            Matches.Clear();
            Search = product.LookupCode ?? product.Barcode ?? product.Name;
        }

        /// <summary>
        /// Runs only from OnInitializedAsync, so a later change to WorkspaceId or VendorId doesn't
        /// reload it.
        /// </summary>
        private async Task LoadDefaultVendorLocationAsync()
        {
            _defaultVendorLocation = null;

            if (WorkspaceId == Guid.Empty || VendorId <= 0)
                return;

            try
            {
                await using var db = await DbFactory.CreateDbContextAsync();

                // Keeps this vendor's assignments that have no end or end now or later, joined to
                // active locations in the same workspace. The ordering puts primary ones first,
                // then the latest start, then location code.
                var assignments =
                    await (from a in db.VendorLocationAssignments
                           join l in db.Locations on a.LocationId equals l.Id
                           where a.WorkspaceId == WorkspaceId
                              && a.VendorId == VendorId
                              && (a.EndUtc == null || a.EndUtc >= DateTime.UtcNow)
                              && l.WorkspaceId == WorkspaceId
                              && l.IsActive
                           orderby a.IsPrimary descending,
                                   a.StartUtc descending,
                                   l.LocationCode
                           select new
                           {
                               Assignment = a,
                               Location = l
                           })
                          .AsNoTracking()
                          .ToListAsync();

                // Takes the first primary assignment, which the ordering makes the primary with
                // the latest start. Without a primary, a default exists only when exactly one
                // assignment remains; two non-primary assignments give null, and those products
                // show "—".
                _defaultVendorLocation =
                    assignments.FirstOrDefault(x => x.Assignment.IsPrimary)?.Location
                    ?? (assignments.Count == 1 ? assignments[0].Location : null);
            }
            catch
            {
                // A failed query leaves no default location rather than stopping initialization.
                _defaultVendorLocation = null;
            }
        }

        /// <summary>
        /// Fills in only products with no LocationId of their own. The product object is changed in
        /// place, so the change shows wherever that instance is rendered, both in the match table
        /// and in the result card.
        /// </summary>
        private void ApplyLocationFallback(Product product)
        {
            if (product.LocationId.HasValue || _defaultVendorLocation == null)
                return;

            product.LocationId = _defaultVendorLocation.Id;
            product.Location = _defaultVendorLocation;
        }

        /// <summary>
        /// Keeps letters and digits, uppercased with the invariant culture, and drops everything
        /// else; " x-9/b " becomes "X9B". Null, empty or whitespace input gives an empty string.
        /// </summary>
        private static string CompactLookupCode(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return string.Empty;

            // The capacity is the input length, which is the most the result can need.
            var sb = new StringBuilder(value.Length);

            foreach (var ch in value.Trim())
            {
                if (char.IsLetterOrDigit(ch))
                    sb.Append(char.ToUpperInvariant(ch));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Raw string literal holding the component's stylesheet. Later rules override earlier ones
        /// of equal specificity, so the second .vendor-price-check-result-head block's 24px gap
        /// wins over the first block's 16px. The overlay's z-index of 1040 keeps it under the
        /// dialog's 1050. Below 900px wide, the search row, result head and stat grid collapse to
        /// one column. The st-public-modal rules use !important to override the default colors.
        /// </summary>
        private const string ModalStyles = """
        <style>
            .vendor-price-check-modal {
                width: min(980px, calc(100vw - 32px));
                max-width: 980px;
                max-height: calc(100vh - 32px);
                display: flex;
                flex-direction: column;
                overflow: hidden;
                z-index: 1050;
                margin-top: -8px;
                margin-bottom: auto;
            }

                .vendor-price-check-modal .st-modal-body {
                    overflow: visible;
                }

            .vendor-price-check-message {
                display: flex;
                align-items: flex-start;
                gap: .75rem;
                padding: .9rem 1rem;
                border-radius: 16px;
                font-weight: 800;
                line-height: 1.42;
                box-shadow: 0 14px 30px rgba(2,6,23,.18);
            }

                .vendor-price-check-message i {
                    flex: 0 0 auto;
                    margin-top: .1rem;
                }

                .vendor-price-check-message strong {
                    display: block;
                    font-weight: 950;
                    margin-bottom: .12rem;
                }

                .vendor-price-check-message span {
                    display: block;
                }

                .vendor-price-check-message.error {
                    border: 1px solid rgba(248,113,113,.34);
                    background: linear-gradient(135deg, rgba(239,68,68,.18), rgba(127,29,29,.10));
                    color: #fee2e2;
                }

                    .vendor-price-check-message.error i {
                        color: #fecaca;
                    }

            .vendor-price-check-search-card {
                padding: 16px;
                border-radius: 18px;
                border: 1px solid rgba(127,179,255,.18);
                background: linear-gradient(135deg, rgba(72,124,255,.14), rgba(72,124,255,.06)), rgba(255,255,255,.03);
                margin-bottom: 14px;
            }

            .vendor-price-check-kicker {
                color: #8fbcff;
                font-size: .78rem;
                font-weight: 800;
                text-transform: uppercase;
                letter-spacing: .08em;
                margin-bottom: 6px;
            }

            .vendor-price-check-title {
                color: #fff;
                font-size: 1.2rem;
                font-weight: 950;
                line-height: 1.1;
                margin-bottom: 6px;
            }

            .vendor-price-check-title-sm {
                color: #fff;
                font-size: 1rem;
                font-weight: 950;
                line-height: 1.1;
                margin-bottom: 6px;
            }

            .vendor-price-check-sub {
                color: rgba(234,242,255,.70);
                font-weight: 740;
                line-height: 1.45;
                margin-bottom: 12px;
            }

            .vendor-price-check-input-wrap {
                position: relative;
            }

            .vendor-price-check-search-row {
                display: grid;
                grid-template-columns: minmax(0, 1fr) auto;
                gap: 10px;
                align-items: center;
            }

            .vendor-price-check-scan-btn {
                min-height: 52px;
                display: inline-flex;
                align-items: center;
                justify-content: center;
                gap: .45rem;
                white-space: nowrap;
            }

            .vendor-price-check-icon {
                position: absolute;
                left: 15px;
                top: 50%;
                transform: translateY(-50%);
                color: rgba(234,242,255,.58);
                pointer-events: none;
            }

            .vendor-price-check-input {
                padding-left: 44px;
                padding-right: 105px;
                min-height: 52px;
                font-weight: 850;
            }

            .vendor-price-check-enter-pill {
                position: absolute;
                right: 10px;
                top: 50%;
                transform: translateY(-50%);
                display: inline-flex;
                align-items: center;
                gap: 6px;
                border-radius: 999px;
                border: 1px solid rgba(127,179,255,.24);
                background: rgba(72,124,255,.12);
                color: #dbe7ff;
                font-size: .78rem;
                font-weight: 900;
                padding: 6px 10px;
                white-space: nowrap;
            }

            .vendor-price-check-inline-loading {
                display: inline-flex;
                align-items: center;
                gap: 10px;
                color: rgba(234,242,255,.78);
                font-weight: 850;
                border-color: rgba(127,179,255,.18);
                background: rgba(72,124,255,.08);
            }

                .vendor-price-check-inline-loading i {
                    color: #8fbcff;
                }

            .vendor-price-check-result-card {
                border-color: rgba(127,179,255,.18);
            }

            .vendor-price-check-result-head {
                display: grid;
                grid-template-columns: minmax(0, 1fr) 230px;
                gap: 16px;
                align-items: stretch;
            }

            .vendor-price-check-product-name {
                color: #fff;
                font-size: clamp(1.35rem, 2.2vw, 1.9rem);
                font-weight: 950;
                line-height: 1.08;
            }

            .vendor-price-check-price-card {
                border-radius: 18px;
                border: 1px solid rgba(127,179,255,.24);
                background: linear-gradient(135deg, rgba(72,124,255,.16), rgba(72,124,255,.07));
                padding: 16px;
                display: flex;
                flex-direction: column;
                justify-content: center;
            }

            .vendor-price-check-price-label,
            .vendor-price-check-stat-label {
                color: rgba(234,242,255,.62);
                font-size: .76rem;
                font-weight: 900;
                text-transform: uppercase;
                letter-spacing: .06em;
                margin-bottom: 6px;
            }

            .vendor-price-check-price {
                color: #fff;
                font-size: 2rem;
                font-weight: 950;
                line-height: 1;
            }

            .vendor-price-check-stat {
                padding: 14px;
                background: rgba(255,255,255,.04);
                min-height: 100%;
            }

            .vendor-price-check-stat-icon {
                width: 38px;
                height: 38px;
                border-radius: 12px;
                display: inline-flex;
                align-items: center;
                justify-content: center;
                background: rgba(72,124,255,.12);
                border: 1px solid rgba(127,179,255,.20);
                color: #dbe7ff;
                margin-bottom: 10px;
            }

            .vendor-price-check-stat-value {
                color: #fff;
                font-size: 1.45rem;
                font-weight: 950;
                line-height: 1.1;
            }

                .vendor-price-check-stat-value.small {
                    font-size: 1.1rem;
                }

            .vendor-price-check-code-row {
                display: flex;
                flex-wrap: wrap;
                gap: 10px;
            }

            .vendor-price-check-code-pill {
                display: inline-flex;
                align-items: center;
                gap: 8px;
                padding: .58rem .82rem;
                border-radius: 999px;
                background: rgba(255,255,255,.06);
                border: 1px solid rgba(255,255,255,.08);
                color: #dbe7ff;
                font-weight: 750;
            }

            .vendor-price-check-match-row {
                cursor: pointer;
            }

                .vendor-price-check-match-row:hover {
                    background: rgba(255,255,255,.04);
                }

            .vendor-price-check-table-scroll {
                max-height: 320px;
                overflow-y: auto;
                overflow-x: hidden;
                padding-right: 4px;
            }

                .vendor-price-check-table-scroll::-webkit-scrollbar {
                    width: 8px;
                }

                .vendor-price-check-table-scroll::-webkit-scrollbar-thumb {
                    background: rgba(255,255,255,.15);
                    border-radius: 8px;
                }

            .vendor-price-check-empty {
                display: flex;
                align-items: flex-start;
                gap: 14px;
                border-color: rgba(245,158,11,.24);
                background: rgba(245,158,11,.08);
            }

                .vendor-price-check-empty i {
                    color: #fdecc8;
                    font-size: 1.3rem;
                    margin-top: 2px;
                }

            .vendor-price-check-empty-title {
                color: #fff;
                font-weight: 950;
                margin-bottom: 4px;
            }

            .vendor-price-check-empty-sub {
                color: rgba(234,242,255,.72);
                font-weight: 740;
                line-height: 1.45;
            }

            .st-overlay {
                position: fixed;
                inset: 0;
                z-index: 1040;
                backdrop-filter: blur(6px);
                -webkit-backdrop-filter: blur(6px);
                background: rgba(10, 18, 32, 0.55);
            }

            @media (max-width: 900px) {
                .vendor-price-check-search-row {
                    grid-template-columns: 1fr;
                }

                .vendor-price-check-scan-btn {
                    width: 100%;
                }

                .vendor-price-check-result-head {
                    grid-template-columns: 1fr;
                }

                .vendor-price-check-input {
                    padding-right: 16px;
                }

                .vendor-price-check-enter-pill {
                    position: static;
                    transform: none;
                    margin-top: 10px;
                    width: fit-content;
                }
            }

            @media (max-width: 575.98px) {
                .vendor-price-check-modal {
                    width: calc(100vw - 16px);
                    max-height: calc(100dvh - 16px);
                    margin-top: 12px;
                }
            }

            .vendor-price-check-result-head {
                display: grid;
                grid-template-columns: minmax(0, 1fr) 230px;
                gap: 24px;
                align-items: stretch;
            }

                .vendor-price-check-result-head > div:first-child {
                    min-width: 0;
                }

            .st-product-meta {
                display: flex;
                flex-wrap: wrap;
                align-items: center;
                gap: 8px 12px;
            }

                .st-product-meta > span {
                    display: inline-flex;
                    align-items: center;
                    white-space: nowrap;
                }

            .vendor-price-check-price-card {
                min-width: 230px;
                flex-shrink: 0;
            }

            @media (max-width: 900px) {
                .vendor-price-check-result-head {
                    grid-template-columns: 1fr;
                }

                .vendor-price-check-price-card {
                    min-width: 0;
                    width: 100%;
                }
            }

            .st-product-meta > span:not(:first-child)::before {
                content: "•";
                margin-right: 8px;
                color: rgba(234,242,255,.35);
            }

            .st-inline-muted {
                overflow-wrap: anywhere;
            }

            /* Price Check Modal - Public Mode */

            .st-public-modal {
                background: #ffffff !important;
                color: #0f172a !important;
                border: 1px solid rgba(148,163,184,.28) !important;
                box-shadow: 0 20px 50px rgba(15,23,42,.12) !important;
            }

                .st-public-modal .st-modal-header {
                    background: #ffffff !important;
                    border-bottom: 1px solid rgba(148,163,184,.22) !important;
                }

                .st-public-modal .st-modal-title {
                    color: #0f172a !important;
                }

                .st-public-modal .st-modal-subtitle {
                    color: #64748b !important;
                }

                .st-public-modal .st-modal-body {
                    background: #ffffff !important;
                }

                .st-public-modal .vendor-price-check-message.error {
                    border-color: rgba(220,38,38,.24);
                    background: linear-gradient(135deg, rgba(254,226,226,.98), rgba(255,247,247,.96));
                    color: #991b1b;
                    box-shadow: 0 12px 28px rgba(127,29,29,.10);
                }

                    .st-public-modal .vendor-price-check-message.error i {
                        color: #dc2626;
                    }

                .st-public-modal .st-input,
                .st-public-modal .form-control {
                    background: #ffffff !important;
                    color: #0f172a !important;
                    border: 1px solid rgba(148,163,184,.36) !important;
                }

                    .st-public-modal .st-input::placeholder {
                        color: #64748b !important;
                    }

                .st-public-modal .st-card {
                    background: #ffffff !important;
                    color: #0f172a !important;
                    border: 1px solid rgba(148,163,184,.24) !important;
                }

                .st-public-modal .st-badge {
                    background: rgba(37,99,235,.1) !important;
                    color: #1d4ed8 !important;
                    border-color: rgba(37,99,235,.25) !important;
                }

                .st-public-modal .st-modal-footer {
                    background: #ffffff !important;
                    border-top: 1px solid rgba(148,163,184,.22) !important;
                }

                .st-public-modal .st-btn-outline {
                    border-color: rgba(148,163,184,.36) !important;
                    color: #0f172a !important;
                }

                .st-public-modal .st-btn-primary {
                    background: #2563eb !important;
                    color: #ffffff !important;
                }

            .vendor-price-check-stat-grid {
                display: grid;
                grid-template-columns: repeat(3, minmax(0, 1fr));
                gap: 12px;
            }

            .vendor-price-check-stat-row {
                display: flex;
                align-items: flex-start;
                gap: 12px;
            }

            .st-public-modal .vendor-price-check-search-card {
                background: linear-gradient(135deg, rgba(37,99,235,.10), rgba(37,99,235,.04)) !important;
                border: 1px solid rgba(37,99,235,.18) !important;
            }

            .st-public-modal .vendor-price-check-kicker {
                color: #2563eb !important;
            }

            .st-public-modal .vendor-price-check-title,
            .st-public-modal .vendor-price-check-title-sm,
            .st-public-modal .vendor-price-check-product-name,
            .st-public-modal .vendor-price-check-price,
            .st-public-modal .vendor-price-check-stat-value,
            .st-public-modal .vendor-price-check-empty-title {
                color: #0f172a !important;
            }

            .st-public-modal .vendor-price-check-sub,
            .st-public-modal .vendor-price-check-price-label,
            .st-public-modal .vendor-price-check-stat-label,
            .st-public-modal .vendor-price-check-empty-sub,
            .st-public-modal .st-muted,
            .st-public-modal .st-inline-muted {
                color: #475569 !important;
            }

            .st-public-modal .vendor-price-check-icon {
                color: #94a3b8 !important;
            }

            .st-public-modal .vendor-price-check-enter-pill {
                background: rgba(37,99,235,.08) !important;
                border: 1px solid rgba(37,99,235,.18) !important;
                color: #2563eb !important;
            }

            .st-public-modal .vendor-price-check-price-card {
                background: linear-gradient(135deg, rgba(37,99,235,.10), rgba(37,99,235,.04)) !important;
                border: 1px solid rgba(37,99,235,.18) !important;
            }

            .st-public-modal .vendor-price-check-stat {
                background: #f8fafc !important;
                border: 1px solid rgba(148,163,184,.24) !important;
            }

            .st-public-modal .vendor-price-check-stat-icon {
                background: rgba(37,99,235,.10) !important;
                border: 1px solid rgba(37,99,235,.18) !important;
                color: #2563eb !important;
            }

            .st-public-modal .vendor-price-check-code-pill {
                background: #f8fafc !important;
                border: 1px solid rgba(148,163,184,.28) !important;
                color: #334155 !important;
            }

            .st-public-modal .st-product-meta > span:not(:first-child)::before {
                color: rgba(100,116,139,.45) !important;
            }

            @media (max-width: 900px) {
                .vendor-price-check-stat-grid {
                    grid-template-columns: 1fr;
                }
            }
        </style>
        """;
    }
}
