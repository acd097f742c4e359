/*
 * Shows a price-check dialog that finds one product in the current workspace by barcode, lookup
 * code or free text, then shows its price, stock and status, or a pick list when several products
 * match. Input comes from typing followed by Enter, from an initial search passed in by the
 * parent, or from a browser-side barcode scanner reached through JavaScript interop. Each of these
 * paths ends in LookupAsync, which fills Result or Matches. BuildRenderTree then draws the body
 * from those fields, preferring Result over Matches over a no-product notice. Closing and adding
 * to a cart are handed back to the parent through callbacks, and the dialog's stylesheet is
 * emitted along with its markup.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Dorderex.Data;
using Dorderex.Data.Entities;

namespace Dorderex.UI.Components.Shared;

/// <summary>
/// Renders by overriding BuildRenderTree directly rather than through Razor markup, so every
/// element and attribute is added with a hand-picked sequence number. Those numbers must stay
/// constant for each code position, because the renderer uses them to match frames between one
/// render and the next.
/// </summary>
public class OwnerPriceCheckModal : ComponentBase
{
    /// <summary>
    /// Set by the element-reference capture on the search input during rendering. Until the first
    /// render has completed it refers to no element, which is why every FocusAsync call on it sits
    /// in a try with an empty catch.
    /// </summary>
    private ElementReference SearchInput;
    /// <summary>
    /// Carries every direct browser call here: the eval checks, the script loader and the scan call
    /// itself.
    /// </summary>
    [Inject] private IJSRuntime JS { get; set; } = default!;
    /// <summary>
    /// LookupAsync creates a new context from this factory on each call and disposes it when the
    /// lookup ends, so no context is held between events of this component.
    /// </summary>
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;

    /// <summary>
    /// Read only in OnInitializedAsync. A value passed after the dialog has been created neither
    /// changes the box nor starts a lookup.
    /// </summary>
    [Parameter] public string? InitialSearch { get; set; }
    /// <summary>
    /// Every query filters on this value. Guid.Empty makes LookupAsync stop with a message before
    /// the database is touched.
    /// </summary>
    [Parameter] public Guid WorkspaceId { get; set; }
    /// <summary>
    /// Raised by the header close button, the footer Close button and Escape in the search box. The
    /// component has no flag of its own for hiding the dialog, so it stays on screen until the
    /// parent removes it.
    /// </summary>
    [Parameter] public EventCallback OnClose { get; set; }
    /// <summary>
    /// Switches the dialog between the light op-check-public theme and the dark op-check-dorderex
    /// theme, and drops the Add column from the match table. The Add to Cart button on the result
    /// card is drawn in both modes.
    /// </summary>
    [Parameter] public bool IsPublicMode { get; set; }
    /// <summary>
    /// When true, vendor and location details are left out everywhere, through
    /// ShowVendorMarketFields.
    /// </summary>
    [Parameter] public bool IsOwnerStoreMode { get; set; }
    /// <summary>
    /// Receives only the product's barcode string, not the product. AddProductToCart skips the call
    /// when the barcode is blank or when nothing is bound.
    /// </summary>
    [Parameter] public EventCallback<string> OnAddToCart { get; set; }

    /// <summary>
    /// The one switch checked by every vendor or location element, so the match table's header
    /// cells and row cells always agree on which columns exist.
    /// </summary>
    private bool ShowVendorMarketFields => !IsOwnerStoreMode;

    /// <summary>
    /// Widths on a 12-column grid for the stat cards. Four cards at col-md-3 fill 4 × 3 = 12
    /// columns. The two cards left in owner store mode use col-md-6, so 2 × 6 = 12.
    /// </summary>
    private string StatColumnClass =>
        ShowVendorMarketFields
            ? "col-12 col-md-3"
            : "col-12 col-md-6";

    /// <summary>
    /// Current text of the search box. LookupAsync trims it before use, and SelectResult and the
    /// scanner overwrite it.
    /// </summary>
    private string Search = "";
    /// <summary>
    /// Message for the alert at the top of the body. It is blanked at the start of each lookup,
    /// each scan and each clear.
    /// </summary>
    private string? PageError;
    /// <summary>
    /// True only while LookupAsync is querying. It shows the inline loading card and disables the
    /// Scan button.
    /// </summary>
    private bool IsLoading;
    /// <summary>
    /// Tells "searched and found nothing" apart from "not searched yet". When it is true and
    /// neither Result nor Matches holds anything, the body shows the no-product card.
    /// </summary>
    private bool HasSearched;
    /// <summary>
    /// Set once the scanner global has been seen on the window, so later scans in this instance
    /// skip the eval checks.
    /// </summary>
    private bool _scannerScriptLoaded;

    /// <summary>
    /// Product shown in the detail card. When it is set, BuildRenderTree shows it instead of
    /// Matches.
    /// </summary>
    private Product? Result;
    /// <summary>
    /// Candidates from the text search, at most 25. LookupAsync replaces the list object instead of
    /// filling it, while the clear paths empty the current list.
    /// </summary>
    private List<Product> Matches = new();

    /// <summary>
    /// Drives the second, stacked dialog that shows one product image at full size.
    /// OpenImagePreview and CloseImagePreview are the only methods that write it.
    /// </summary>
    private bool ShowImagePreviewModal;
    private string? ImagePreviewUrl;
    /// <summary>
    /// Default title. CloseImagePreview restores it, and it is used when a product has a blank
    /// name.
    /// </summary>
    private string ImagePreviewTitle = "Product image";

    /// <summary>
    /// Resets the same state that OnSearchInput resets for an empty box, requests a render, then
    /// moves focus back to the input.
    /// </summary>
    private async Task ClearSearch()
    {
        Search = string.Empty;
        Result = null;
        Matches.Clear();
        HasSearched = false;
        PageError = null;

        // Goes through the dispatcher so the emptied box and the removed clear button are
        // requested before the focus call, instead of waiting for the handler to finish.
        await InvokeAsync(StateHasChanged);

        // A focus failure is swallowed, so clearing still completes.
        try
        {
            await SearchInput.FocusAsync();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Gets a code from the browser scanner and, if one comes back, runs the same lookup as
    /// pressing Enter with that code in the box.
    /// </summary>
    private async Task ScanSearchBarcodeAsync()
    {
        PageError = null;

        try
        {
            // Must come first, because the scan call below can only work once the scanner global
            // is registered on the window.
            await EnsureProductBarcodeScannerAsync();

            // Awaits the browser-side scan. Its string, possibly null, is the only input taken
            // from the scanner.
            var barcode = await JS.InvokeAsync<string?>(
                "dorderexProductBarcodeScanner.scan");

            // A null return becomes an empty string, and surrounding whitespace is cut, so "
            // 012345 " is searched as "012345".
            barcode = (barcode ?? "").Trim();

            // Nothing usable was scanned: focus returns to the input so typing can go on, and no
            // lookup runs. A failed focus here is reported through the catch below.
            if (string.IsNullOrWhiteSpace(barcode))
            {
                await SearchInput.FocusAsync();
                return;
            }

            // The scanned code replaces whatever had been typed, so the box shows exactly what was
            // looked up.
            Search = barcode;
            await LookupAsync();
        }
        catch (Exception ex)
        {
            // LookupAsync catches its own errors, so failures landing here come from loading the
            // script, the scan call or the focus call. GetBaseException reports the innermost
            // message.
            PageError = "Barcode scan failed: " + ex.GetBaseException().Message;
        }
    }

    /// <summary>
    /// Makes sure window.dorderexProductBarcodeScanner.scan exists before ScanSearchBarcodeAsync
    /// calls it. The flag caches success for this component instance only, so a new dialog checks
    /// the window again. That check is cheap when the script is already on the page.
    /// </summary>
    private async Task EnsureProductBarcodeScannerAsync()
    {
        if (_scannerScriptLoaded)
            return;

        // Checks both the global object and its scan member. The double negation turns the result
        // into a real boolean for the bool return type.
        var alreadyLoaded = await JS.InvokeAsync<bool>(
            "eval",
            "!!(window.dorderexProductBarcodeScanner && window.dorderexProductBarcodeScanner.scan)");

        // When the page already carries the scanner, only the flag is set and no script is
        // injected.
        if (alreadyLoaded)
        {
            _scannerScriptLoaded = true;
            return;
        }

        // Returns a promise, which JS interop awaits, so a rejection surfaces here as an
        // exception. With its single URL, tryNext first runs at index 0. It removes any earlier
        // tag carrying the same data attribute, then appends a new script whose src ends in ?v=
        // plus the current time, so the browser fetches it fresh, and index moves to 1. On load
        // with the global registered, the promise resolves. On load without the global, or on
        // error, tryNext finds index 1 >= 1 and rejects.
        await JS.InvokeAsync<object>(
            "eval",
            """
        new Promise((resolve, reject) => {
            const urls = ['/_content/Dorderex.UI/js/barcode.js'];
            let index = 0;

            const tryNext = () => {
                if (window.dorderexProductBarcodeScanner && window.dorderexProductBarcodeScanner.scan) {
                    resolve(true);
                    return;
                }

                if (index >= urls.length) {
                    reject(new Error('Barcode scanner script loaded, but the scanner was not registered.'));
                    return;
                }

                const existing = document.querySelector('script[data-dorderex-product-barcode-scanner]');
                if (existing) existing.remove();

                const script = document.createElement('script');
                script.src = urls[index++] + '?v=' + Date.now();
                script.dataset.dorderexProductBarcodeScanner = 'true';
                script.onload = () => {
                    if (window.dorderexProductBarcodeScanner && window.dorderexProductBarcodeScanner.scan) {
                        resolve(true);
                    } else {
                        tryNext();
                    }
                };
                script.onerror = tryNext;
                document.body.appendChild(script);
            };

            tryNext();
        })
        """);

        // Checks the window once more after loading. The flag is set only when this check
        // succeeds.
        var loaded = await JS.InvokeAsync<bool>(
            "eval",
            "!!(window.dorderexProductBarcodeScanner && window.dorderexProductBarcodeScanner.scan)");

        // Fails with the same text the loader uses when it rejects, so either path shows the same
        // message through ScanSearchBarcodeAsync.
        if (!loaded)
            throw new InvalidOperationException("Barcode scanner script loaded, but the scanner was not registered.");

        _scannerScriptLoaded = true;
    }

    /// <summary>
    /// Seeds the box from InitialSearch, trimmed, with null giving an empty box, and looks it up at
    /// once when it is not blank. A blank value leaves HasSearched false, so no empty-result notice
    /// appears on opening.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        Search = (InitialSearch ?? "").Trim();

        if (!string.IsNullOrWhiteSpace(Search))
        {
            await LookupAsync();
        }
    }

    /// <summary>
    /// Focuses the search input once, after the first render, when the element reference has been
    /// captured. Later renders do not move focus.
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
                // ignore focus failures when modal is not fully ready yet
            }
        }
    }

    /// <summary>
    /// Only forwards to the parent. No search or preview state is reset here.
    /// </summary>
    private async Task CloseAsync()
    {
        await OnClose.InvokeAsync();
    }

    /// <summary>
    /// Escape is checked first and returns, so it never also starts a lookup. Enter looks up the
    /// text that OnSearchInput has already stored. A scanner that types its digits and then Enter
    /// is therefore looked up without a click.
    /// </summary>
    private async Task HandleKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Escape")
        {
            await CloseAsync();
            return;
        }

        if (e.Key == "Enter")
        {
            await LookupAsync();
        }
    }

    /// <summary>
    /// Updates Search on each keystroke without querying. Emptying the box also wipes the result,
    /// the list, the error and the searched flag, which hides the no-product card. Any other edit
    /// leaves the last result on screen until the next lookup.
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
    /// Tries three searches in order and stops at the first one that finds something: an exact
    /// barcode or lookup-code match, then a lookup-code match with separators removed, then a
    /// substring search over several text fields. State is cleared and HasSearched is set before
    /// the blank check, so Enter in an empty box ends with the no-product card.
    /// </summary>
    private async Task LookupAsync()
    {
        PageError = null;
        Result = null;
        Matches.Clear();
        HasSearched = true;

        // Trimmed, so "  1026 " is searched as "1026".
        var term = (Search ?? "").Trim();
        if (string.IsNullOrWhiteSpace(term))
            return;

        // Guards every query below. Without a workspace the lookup stops with a message, and
        // IsLoading never becomes true.
        if (WorkspaceId == Guid.Empty)
        {
            PageError = "Workspace context could not be resolved.";
            return;
        }

        // Set before the first await, so the loading card and the disabled Scan button can appear
        // in the render that happens while the query runs.
        IsLoading = true;

        try
        {
            // A fresh context for this lookup, disposed when the method leaves, whether by return,
            // by exception or at the normal end.
            await using var db = await DbFactory.CreateDbContextAsync();

            // Exact barcode or LookupCode first
            var single = await db.Products
                .AsNoTracking()
                .Include(p => p.Location)
                .Include(p => p.Vendor)
                .FirstOrDefaultAsync(p =>
                    p.WorkspaceId == WorkspaceId &&
                    (p.Barcode == term || p.LookupCode == term));

            // The query has no ordering, so if several products share the code, the database
            // decides which one is shown. The return still passes through finally, which clears
            // IsLoading.
            if (single is not null)
            {
                Result = single;
                return;
            }

            // Exact LookupCode after removing common scanner/display formatting
            // This makes 1026 match values like 1-0-2-6.
            var compactTerm = CompactLookupCode(term);

            // A term made only of separators, such as "--", compacts to an empty string and goes
            // straight to the text search.
            if (!string.IsNullOrWhiteSpace(compactTerm))
            {
                // The two sides are normalised differently. CompactLookupCode keeps only letters
                // and digits and upper-cases them, while this query strips only hyphens and spaces
                // from the stored code before upper-casing it. For example, the term "1026" and
                // the stored "1-0-2-6" both become "1026" and match.
                var compactLookupmatch = await db.Products
                    .AsNoTracking()
                    .Include(p => p.Location)
                    .Include(p => p.Vendor)
                    .FirstOrDefaultAsync(p =>
                        p.WorkspaceId == WorkspaceId &&
                        p.LookupCode != null &&
                        p.LookupCode
                            .Replace("-", "")
                            .Replace(" ", "")
                            .ToUpper() == compactTerm);

                if (compactLookupmatch is not null)
                {
                    Result = compactLookupmatch;
                    return;
                }
            }


            // Wraps the raw term for LIKE, so it matches anywhere inside a field. A % or _ typed
            // by the user also acts as a wildcard, and whether case is ignored depends on the
            // database collation.
            var likeTerm = $"%{term}%";

            // Searches the name, barcode, lookup code, category, subcategory, vendor display name
            // and location code. The null checks keep absent optional fields and navigations out
            // of the comparison. Results are sorted by name and capped at 25, so a broad term such
            // as one letter shows only the first 25 names alphabetically.
            var matches = await db.Products
                .AsNoTracking()
                .Include(p => p.Location)
                .Include(p => p.Vendor)
                .Where(p =>
                    p.WorkspaceId == WorkspaceId &&
                    (
                        EF.Functions.Like(p.Name, likeTerm) ||
                        (p.Barcode != null && EF.Functions.Like(p.Barcode, likeTerm)) ||
                        (p.LookupCode != null && EF.Functions.Like(p.LookupCode, likeTerm)) ||
                        (p.Category != null && EF.Functions.Like(p.Category, likeTerm)) ||
                        (p.Subcategory != null && EF.Functions.Like(p.Subcategory, likeTerm)) ||
                        (p.Vendor != null && EF.Functions.Like(p.Vendor.DisplayName, likeTerm)) ||
                        (p.Location != null && EF.Functions.Like(p.Location.LocationCode, likeTerm))
                    )
                )
                .OrderBy(p => p.Name)
                .Take(25)
                .ToListAsync();

            Matches = matches;

            // A single hit goes straight to the detail card. Matches still holds that one entry,
            // but Result takes precedence when rendering.
            if (Matches.Count == 1)
            {
                Result = Matches[0];
            }
        }
        catch (Exception ex)
        {
            // Result and Matches stay empty, because they are only assigned after a query
            // succeeds. With HasSearched true, the no-product card therefore shows under the
            // alert.
            PageError = ex.GetBaseException().Message;
        }
        finally
        {
            // Runs on every exit from the try, including the early returns after an exact or
            // compact match.
            IsLoading = false;
        }
    }

    /// <summary>
    /// Hands the barcode to the parent. The buttons that call this are already disabled for a blank
    /// barcode, and this check applies the same rule to any other caller.
    /// </summary>
    private async Task AddProductToCart(string? barcode)
    {
        if (string.IsNullOrWhiteSpace(barcode))
            return;

        // HasDelegate is false when the parent bound nothing, and then the click does nothing.
        if (OnAddToCart.HasDelegate)
        {
            await OnAddToCart.InvokeAsync(barcode);
        }
    }

    /// <summary>
    /// Promotes a row of the match list to the detail card without another query, reusing the
    /// product already loaded with its location and vendor. Matches is cleared, so getting back to
    /// the list needs a new lookup.
    /// </summary>
    private void SelectResult(Product product)
    {
        Result = product;
        Matches.Clear();
        // Shows the lookup code if present, else the barcode, else the name. For example, a
        // product with no lookup code and barcode "0123" puts "0123" in the box, so a later Enter
        // finds it again through the exact-match stage.
        Search = product.LookupCode ?? product.Barcode ?? product.Name;
    }

    /// <summary>
    /// Normalises a code for the second lookup stage. Blank input gives an empty string. Otherwise
    /// every character that is not a letter or digit is dropped and the rest are upper-cased with
    /// invariant rules, so " ab-12 3 " becomes "AB123".
    /// </summary>
    private static string CompactLookupCode(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return string.Empty;

        var chars = new System.Text.StringBuilder(value.Length);
        var trimmed = value.Trim();

        for (var i = 0; i < trimmed.Length; i++)
        {
            var c = trimmed[i];

            if (char.IsLetterOrDigit(c))
                chars.Append(char.ToUpperInvariant(c));
        }

        return chars.ToString();
    }

    /// <summary>
    /// Does nothing for a blank URL, so a product without an image never opens an empty preview. A
    /// blank title falls back to the default.
    /// </summary>
    private void OpenImagePreview(string? imageUrl, string? title)
    {
        if (string.IsNullOrWhiteSpace(imageUrl))
            return;

        ImagePreviewUrl = imageUrl;
        ImagePreviewTitle = string.IsNullOrWhiteSpace(title)
            ? "Product image"
            : title;

        ShowImagePreviewModal = true;
    }

    /// <summary>
    /// Restores all three preview fields, so the next opening starts clean.
    /// </summary>
    private void CloseImagePreview()
    {
        ShowImagePreviewModal = false;
        ImagePreviewUrl = null;
        ImagePreviewTitle = "Product image";
    }

    /// <summary>
    /// Builds the output in a fixed order: the backdrop, then the dialog with its header, body and
    /// footer, then the optional image preview, and finally the stylesheet.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The backdrop has no click handler, so a click outside the dialog does not close it.
        // Closing goes through the buttons, or Escape while the search box has focus.
        builder.AddMarkupContent(0, "<div class=\"st-overlay\"></div>");

        builder.OpenElement(1, "div");
        // The theme class chosen here is what every op-check-public or op-check-dorderex rule in
        // ModalStyles depends on.
        builder.AddAttribute(2, "class", "st-modal owner-price-check-modal " + (IsPublicMode ? "op-check-public" : "op-check-dorderex"));
        builder.AddAttribute(3, "role", "dialog");
        builder.AddAttribute(4, "aria-modal", "true");
        builder.AddAttribute(5, "aria-label", "Price Check");
        // Stops clicks inside the dialog from bubbling up to elements that contain this component.
        builder.AddEventStopPropagationAttribute(6, "onclick", true);

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "st-modal-header");
        builder.AddMarkupContent(9,
            "<div><h5 class=\"st-modal-title\">Price Check</h5>" +
            "<div class=\"st-modal-subtitle\">Scan a barcode, enter a lookup code, or type a product name. Press Enter to check price and stock.</div></div>");
        builder.OpenElement(10, "button");
        builder.AddAttribute(11, "type", "button");
        builder.AddAttribute(12, "class", "st-modal-close");
        builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
        builder.AddAttribute(14, "aria-label", "Close");
        builder.AddContent(15, "✕");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "st-modal-body");

        // Shown above the search card whenever a lookup, scan or clear step left a message.
        if (!string.IsNullOrWhiteSpace(PageError))
        {
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "op-check-message error mb-3");
            builder.AddAttribute(20, "role", "alert");
            builder.AddMarkupContent(21, "<i class=\"bi bi-exclamation-triangle-fill\"></i>");
            builder.OpenElement(22, "div");
            builder.AddMarkupContent(23, "<strong>Unable to lookup.</strong>");
            builder.OpenElement(24, "span");
            // AddContent writes text, so the message is escaped instead of being parsed as markup.
            builder.AddContent(25, PageError);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "op-check-search-card");
        builder.AddMarkupContent(28,
            "<div class=\"op-check-kicker\">Product Lookup</div>" +
            "<div class=\"op-check-title\">Find a product</div>" +
            "<div class=\"op-check-sub\">Type or scan into the box below. Barcode scanners usually press Enter automatically.</div>");

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "op-check-search-row");

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "op-check-input-wrap");
        builder.AddMarkupContent(33, "<i class=\"bi bi-search op-check-icon\"></i>");

        // The value attribute is one-way. Search is written back only by OnSearchInput, so changes
        // that code makes to Search reach the box at the next render.
        builder.OpenElement(34, "input");
        builder.AddAttribute(35, "class", "form-control st-input st-input-lg op-check-input");
        builder.AddAttribute(36, "placeholder", "Scan barcode, lookup code, or search product name...");
        builder.AddAttribute(37, "value", Search);
        builder.AddAttribute(38, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSearchInput));
        builder.AddAttribute(39, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
        builder.AddAttribute(40, "autocomplete", "off");
        builder.AddAttribute(41, "spellcheck", "false");
        // Stores the rendered input for the focus calls in ClearSearch, ScanSearchBarcodeAsync and
        // OnAfterRenderAsync.
        builder.AddElementReferenceCapture(42, element => SearchInput = element);
        builder.CloseElement();

        // The clear button exists only while there is text. ModalStyles places it just left of the
        // Enter pill on wide screens.
        if (!string.IsNullOrWhiteSpace(Search))
        {
            builder.OpenElement(43, "button");
            builder.AddAttribute(44, "type", "button");
            builder.AddAttribute(45, "class", "op-check-clear-btn");
            builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearSearch));
            builder.AddAttribute(47, "aria-label", "Clear search");
            builder.AddMarkupContent(48, "<i class=\"bi bi-x-lg\"></i>");
            builder.CloseElement();
        }

        builder.AddMarkupContent(49, "<span class=\"op-check-enter-pill\"><i class=\"bi bi-arrow-return-left\"></i> Enter</span>");
        builder.CloseElement();

        builder.OpenElement(50, "button");
        builder.AddAttribute(51, "type", "button");
        builder.AddAttribute(52, "class", "st-btn st-btn-primary op-check-scan-btn");
        builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ScanSearchBarcodeAsync));
        // A false value makes Blazor leave the disabled attribute off. True blocks a second scan
        // while a lookup is still running.
        builder.AddAttribute(54, "disabled", IsLoading);
        builder.AddMarkupContent(55, "<i class=\"bi bi-upc-scan\"></i><span>Scan</span>");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        // During a lookup, Result and Matches are already cleared and HasSearched is true, so this
        // card shows together with the no-product notice until the query returns.
        if (IsLoading)
        {
            builder.AddMarkupContent(56,
                "<div class=\"st-card p-3 mb-3 op-check-inline-loading\"><i class=\"bi bi-search\"></i><span>Checking product…</span></div>");
        }

        // Priority order: a chosen product first, then the list, then the empty notice once a
        // search has run. Before any search, the body holds only the search card.
        if (Result is not null)
        {
            BuildResultCard(builder);
        }
        else if (Matches.Count > 0)
        {
            BuildMatchList(builder);
        }
        else if (HasSearched)
        {
            builder.AddMarkupContent(57,
                "<div class=\"st-card p-4 op-check-empty\"><i class=\"bi bi-search\"></i>" +
                "<div><div class=\"op-check-empty-title\">No product found.</div>" +
                "<div class=\"op-check-empty-sub\">Try scanning again, entering the exact lookup code, or searching by product name.</div></div></div>");
        }

        builder.CloseElement();

        // A second way out besides the header button; both go through CloseAsync.
        builder.OpenElement(58, "div");
        builder.AddAttribute(59, "class", "st-modal-footer");
        builder.OpenElement(60, "button");
        builder.AddAttribute(61, "type", "button");
        builder.AddAttribute(62, "class", "st-btn st-btn-outline");
        builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
        builder.AddContent(64, "Close");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        // The preview is drawn after the main dialog with its own backdrop. ModalStyles puts that
        // backdrop at z-index 1060 and the preview at 1070, both above the main dialog's 1050.
        if (ShowImagePreviewModal)
        {
            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "st-overlay op-check-image-overlay");
            // A click on the preview's backdrop closes only the preview, and the main dialog stays
            // open.
            builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseImagePreview));
            builder.CloseElement();

            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", "st-modal op-check-image-preview-modal " + (IsPublicMode ? "op-check-image-public" : "op-check-image-dorderex"));
            builder.AddAttribute(70, "role", "dialog");
            builder.AddAttribute(71, "aria-modal", "true");
            builder.AddAttribute(72, "aria-label", "Product image preview");
            // Keeps clicks on the preview itself from reaching any containing element.
            builder.AddEventStopPropagationAttribute(73, "onclick", true);

            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "st-modal-header");
            builder.OpenElement(76, "div");
            builder.OpenElement(77, "h5");
            builder.AddAttribute(78, "class", "st-modal-title");
            // Written as text, so a product name containing angle brackets shows literally.
            builder.AddContent(79, ImagePreviewTitle);
            builder.CloseElement();
            builder.AddMarkupContent(80, "<div class=\"st-modal-subtitle\">Product image preview</div>");
            builder.CloseElement();
            builder.OpenElement(81, "button");
            builder.AddAttribute(82, "type", "button");
            builder.AddAttribute(83, "class", "st-modal-close");
            builder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseImagePreview));
            builder.AddAttribute(85, "aria-label", "Close");
            builder.AddContent(86, "✕");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(87, "div");
            builder.AddAttribute(88, "class", "st-modal-body");
            if (!string.IsNullOrWhiteSpace(ImagePreviewUrl))
            {
                builder.OpenElement(89, "img");
                builder.AddAttribute(90, "src", ImagePreviewUrl);
                builder.AddAttribute(91, "alt", ImagePreviewTitle);
                builder.AddAttribute(92, "class", "op-check-image-preview-img");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        // Emitted on every render of the component, so these styles are in the page for as long as
        // the dialog is.
        builder.AddMarkupContent(93, ModalStyles);
    }

    /// <summary>
    /// Called only when Result is set, hence the null-forgiving read. Its sequence numbers run from
    /// 100 to 212, apart from the body's range and the match list's range starting at 300.
    /// </summary>
    private void BuildResultCard(RenderTreeBuilder builder)
    {
        var product = Result!;

        builder.OpenElement(100, "div");
        builder.AddAttribute(101, "class", "st-card p-3 p-lg-4 op-check-result-card");

        builder.OpenElement(102, "div");
        builder.AddAttribute(103, "class", "op-check-result-head");

        builder.OpenElement(104, "div");
        builder.AddAttribute(105, "class", "op-check-result-main");
        builder.OpenElement(106, "div");
        builder.AddAttribute(107, "class", "op-check-result-product-row");

        builder.OpenElement(108, "button");
        builder.AddAttribute(109, "type", "button");
        builder.AddAttribute(110, "class", "op-check-result-img-wrap pos-img-click");
        // The handler reads Result at click time rather than the local product, so it always uses
        // whichever product is current when clicked.
        builder.AddAttribute(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenImagePreview(Result?.ImageUrl, Result?.Name)));
        // Disabled when there is no image. In that case the button shows a placeholder icon, and
        // ModalStyles gives it the default cursor and lower opacity.
        builder.AddAttribute(112, "disabled", string.IsNullOrWhiteSpace(product.ImageUrl));
        builder.AddAttribute(113, "aria-label", "View product image");
        if (!string.IsNullOrWhiteSpace(product.ImageUrl))
        {
            builder.OpenElement(114, "img");
            builder.AddAttribute(115, "src", product.ImageUrl);
            builder.AddAttribute(116, "alt", product.Name);
            builder.AddAttribute(117, "class", "op-check-result-img");
            builder.CloseElement();
            builder.AddMarkupContent(118, "<span class=\"op-check-view-pill\"><i class=\"bi bi-arrows-fullscreen\"></i> View larger</span>");
        }
        else
        {
            builder.AddMarkupContent(119, "<div class=\"op-check-result-img-empty\"><i class=\"bi bi-image\"></i></div>");
        }
        builder.CloseElement();

        builder.OpenElement(120, "div");
        builder.AddAttribute(121, "class", "op-check-result-copy");
        builder.AddMarkupContent(122, "<div class=\"op-check-kicker\">Product Found</div>");
        builder.OpenElement(123, "div");
        builder.AddAttribute(124, "class", "op-check-product-name");
        builder.AddContent(125, product.Name);
        builder.CloseElement();

        builder.OpenElement(126, "div");
        builder.AddAttribute(127, "class", "st-product-meta mt-2");
        // Each meta span is added only when its value is present, and ModalStyles puts a bullet
        // before every span but the first, so missing fields leave no stray separators.
        if (!string.IsNullOrWhiteSpace(product.Category))
        {
            builder.OpenElement(128, "span");
            builder.AddAttribute(129, "class", "op-check-category-pill");
            builder.AddContent(130, product.Category);
            builder.CloseElement();
        }
        if (!string.IsNullOrWhiteSpace(product.Subcategory))
        {
            builder.OpenElement(131, "span");
            builder.AddAttribute(132, "class", "st-inline-muted");
            builder.AddContent(133, product.Subcategory);
            builder.CloseElement();
        }
        // Location and vendor appear in the meta line only when vendor and market fields are shown
        // and the value is present.
        if (ShowVendorMarketFields && !string.IsNullOrWhiteSpace(product.Location?.LocationCode))
        {
            builder.OpenElement(134, "span");
            builder.AddAttribute(135, "class", "st-inline-muted");
            builder.AddContent(136, "Location: ");
            builder.AddContent(137, product.Location.LocationCode);
            builder.CloseElement();
        }
        if (ShowVendorMarketFields && !string.IsNullOrWhiteSpace(product.Vendor?.DisplayName))
        {
            builder.OpenElement(138, "span");
            builder.AddAttribute(139, "class", "st-inline-muted");
            builder.AddContent(140, "Vendor: ");
            builder.AddContent(141, product.Vendor.DisplayName);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(142, "div");
        builder.AddAttribute(143, "class", "op-check-price-card");
        builder.AddMarkupContent(144, "<div class=\"op-check-price-label\">Price</div>");
        builder.OpenElement(145, "div");
        builder.AddAttribute(146, "class", "op-check-price");
        // "C" formats with the current culture's currency symbol and decimal places; for example,
        // 4.5 under an en-US culture becomes $4.50.
        builder.AddContent(147, product.Price.ToString("C"));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        // Always holds the On Hand and Status cards, plus the Location and Vendor cards outside
        // owner store mode. StatColumnClass gives each card the width that fills the row.
        builder.OpenElement(148, "div");
        builder.AddAttribute(149, "class", "row g-3 mt-1");

        builder.OpenElement(150, "div");
        builder.AddAttribute(151, "class", StatColumnClass);
        builder.OpenElement(152, "div");
        builder.AddAttribute(153, "class", "st-card op-check-stat");
        builder.AddMarkupContent(154, "<div class=\"op-check-stat-icon\"><i class=\"bi bi-boxes\"></i></div>");
        builder.OpenElement(155, "div");
        builder.AddAttribute(156, "class", "op-check-stat-copy");
        builder.AddMarkupContent(157, "<div class=\"op-check-stat-label\">On Hand</div>");
        builder.OpenElement(158, "div");
        builder.AddAttribute(159, "class", "op-check-stat-value");
        builder.AddContent(160, product.OnHand);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(161, "div");
        builder.AddAttribute(162, "class", StatColumnClass);
        builder.OpenElement(163, "div");
        builder.AddAttribute(164, "class", "st-card op-check-stat");
        builder.AddMarkupContent(165, "<div class=\"op-check-stat-icon\"><i class=\"bi bi-check-circle\"></i></div>");
        builder.OpenElement(166, "div");
        builder.AddAttribute(167, "class", "op-check-stat-copy");
        builder.AddMarkupContent(168, "<div class=\"op-check-stat-label\">Status</div>");
        builder.OpenElement(169, "div");
        builder.AddAttribute(170, "class", "op-check-stat-value");
        // IsActive chooses between two fixed badges. The theme colours for both come from
        // ModalStyles.
        if (product.IsActive)
            builder.AddMarkupContent(171, "<span class=\"st-badge st-badge-ok\">Active</span>");
        else
            builder.AddMarkupContent(172, "<span class=\"st-badge st-badge-danger\">Inactive</span>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        if (ShowVendorMarketFields)
        {
            builder.OpenElement(173, "div");
            builder.AddAttribute(174, "class", StatColumnClass);
            builder.OpenElement(175, "div");
            builder.AddAttribute(176, "class", "st-card op-check-stat");
            builder.AddMarkupContent(177, "<div class=\"op-check-stat-icon\"><i class=\"bi bi-geo-alt\"></i></div>");
            builder.OpenElement(178, "div");
            builder.AddAttribute(179, "class", "op-check-stat-copy");
            builder.AddMarkupContent(180, "<div class=\"op-check-stat-label\">Location</div>");
            builder.OpenElement(181, "div");
            builder.AddAttribute(182, "class", "op-check-stat-value small");
            // An em dash is shown when the product has no location, so the card never shows an
            // empty value.
            builder.AddContent(183, product.Location?.LocationCode ?? "—");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(184, "div");
            builder.AddAttribute(185, "class", StatColumnClass);
            builder.OpenElement(186, "div");
            builder.AddAttribute(187, "class", "st-card op-check-stat");
            builder.AddMarkupContent(188, "<div class=\"op-check-stat-icon\"><i class=\"bi bi-shop\"></i></div>");
            builder.OpenElement(189, "div");
            builder.AddAttribute(190, "class", "op-check-stat-copy");
            builder.AddMarkupContent(191, "<div class=\"op-check-stat-label\">Vendor</div>");
            builder.OpenElement(192, "div");
            builder.AddAttribute(193, "class", "op-check-stat-value small");
            // Same fallback for a product without a vendor.
            builder.AddContent(194, product.Vendor?.DisplayName ?? "—");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();

        builder.OpenElement(195, "div");
        builder.AddAttribute(196, "class", "op-check-code-row mt-3");
        // Each code pill is drawn only when its code is present, so a product with neither leaves
        // this row empty.
        if (!string.IsNullOrWhiteSpace(product.LookupCode))
        {
            builder.OpenElement(197, "span");
            builder.AddAttribute(198, "class", "op-check-code-pill");
            builder.AddMarkupContent(199, "<i class=\"bi bi-tag\"></i> Lookup: ");
            builder.AddContent(200, product.LookupCode);
            builder.CloseElement();
        }
        if (!string.IsNullOrWhiteSpace(product.Barcode))
        {
            builder.OpenElement(201, "span");
            builder.AddAttribute(202, "class", "op-check-code-pill");
            builder.AddMarkupContent(203, "<i class=\"bi bi-upc\"></i> Barcode: ");
            builder.AddContent(204, product.Barcode);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(205, "div");
        builder.AddAttribute(206, "class", "opc-product-actions");
        builder.OpenElement(207, "button");
        builder.AddAttribute(208, "type", "button");
        builder.AddAttribute(209, "class", "st-btn st-btn-primary opc-add-btn");
        // Reads Result when clicked, like the image button. It is disabled when the product has no
        // barcode, because the cart callback receives only the barcode.
        builder.AddAttribute(210, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddProductToCart(Result?.Barcode)));
        builder.AddAttribute(211, "disabled", string.IsNullOrWhiteSpace(product.Barcode));
        builder.AddMarkupContent(212, "<i class=\"bi bi-cart-plus\"></i><span>Add to Cart</span>");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// The table body is built inside DorderexTable's ChildContent fragment. It uses its own sequence
    /// range, starting at 300, so its numbers stay apart from the result card's range.
    /// </summary>
    private void BuildMatchList(RenderTreeBuilder builder)
    {
        builder.OpenElement(300, "div");
        builder.AddAttribute(301, "class", "st-card p-3 p-lg-4");
        builder.AddMarkupContent(302,
            "<div class=\"op-check-title-sm\">Select a product</div>" +
            "<div class=\"st-muted mb-3\">Multiple products matched your search. Choose one to view price and stock.</div>");

        builder.OpenElement(303, "div");
        builder.AddAttribute(304, "class", "op-check-table-scroll");
        builder.OpenComponent<DorderexTable>(305);
        // The fragment runs whenever DorderexTable renders its child content, and it reads Matches
        // and the mode flags at that moment.
        builder.AddAttribute(306, "ChildContent", (RenderFragment)(table =>
        {
            table.OpenElement(307, "thead");
            table.OpenElement(308, "tr");
            table.AddMarkupContent(309, "<th style=\"width:88px;\">Image</th><th>Product</th>");
            // Header cells are added under the same two flags as the row cells below, so the
            // columns line up. With vendor fields shown outside public mode there are eight:
            // Image, Product, Vendor, Location, Price, Stock, Status and the Add column. Owner
            // store mode outside public mode gives six.
            if (ShowVendorMarketFields)
            {
                table.AddMarkupContent(310, "<th>Vendor</th><th>Location</th>");
            }
            table.AddMarkupContent(311, "<th class=\"text-end\">Price</th><th class=\"text-end\">Stock</th><th>Status</th>");
            if (!IsPublicMode)
            {
                table.AddMarkupContent(312, "<th style=\"width:160px;\"></th>");
            }
            table.CloseElement();
            table.CloseElement();

            table.OpenElement(313, "tbody");
            // Rows reuse the same sequence numbers on each pass. With no keys set, the renderer
            // matches rows by position between renders.
            foreach (var p in Matches)
            {
                table.OpenElement(314, "tr");
                table.AddAttribute(315, "class", "op-check-match-row");
                // A click anywhere on the row selects it. The foreach variable is fresh on each
                // pass, so each row's lambda keeps its own product.
                table.AddAttribute(316, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectResult(p)));

                table.OpenElement(317, "td");
                table.OpenElement(318, "button");
                table.AddAttribute(319, "type", "button");
                table.AddAttribute(320, "class", "op-check-table-img-wrap pos-img-click");
                table.AddAttribute(321, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenImagePreview(p.ImageUrl, p.Name)));
                // Stops the image click from reaching the row, so opening the preview does not
                // also select the product.
                table.AddEventStopPropagationAttribute(322, "onclick", true);
                table.AddAttribute(323, "disabled", string.IsNullOrWhiteSpace(p.ImageUrl));
                table.AddAttribute(324, "aria-label", "View product image");
                if (!string.IsNullOrWhiteSpace(p.ImageUrl))
                {
                    table.OpenElement(325, "img");
                    table.AddAttribute(326, "src", p.ImageUrl);
                    table.AddAttribute(327, "alt", p.Name);
                    table.AddAttribute(328, "class", "op-check-table-img");
                    table.CloseElement();
                }
                else
                {
                    table.AddMarkupContent(329, "<div class=\"op-check-table-img-empty\"><i class=\"bi bi-image\"></i></div>");
                }
                table.CloseElement();
                table.CloseElement();

                table.OpenElement(330, "td");
                table.OpenElement(331, "div");
                table.AddAttribute(332, "class", "fw-semibold");
                table.AddContent(333, p.Name);
                table.CloseElement();
                table.OpenElement(334, "div");
                table.AddAttribute(335, "class", "st-inline-muted");
                // Shows the lookup code, else the barcode, else nothing.
                table.AddContent(336, p.LookupCode ?? p.Barcode ?? "");
                table.CloseElement();
                table.CloseElement();

                if (ShowVendorMarketFields)
                {
                    table.OpenElement(337, "td");
                    table.AddContent(338, p.Vendor?.DisplayName ?? "—");
                    table.CloseElement();
                    table.OpenElement(339, "td");
                    // Em dashes fill cells with no vendor or location, so the column count stays
                    // the same.
                    table.AddContent(340, p.Location?.LocationCode ?? "—");
                    table.CloseElement();
                }

                table.OpenElement(341, "td");
                table.AddAttribute(342, "class", "text-end");
                table.AddContent(343, p.Price.ToString("C"));
                table.CloseElement();

                table.OpenElement(344, "td");
                table.AddAttribute(345, "class", "text-end");
                table.AddContent(346, p.OnHand);
                table.CloseElement();

                table.OpenElement(347, "td");
                if (p.IsActive)
                    table.AddMarkupContent(348, "<span class=\"st-badge st-badge-ok\">Active</span>");
                else
                    table.AddMarkupContent(349, "<span class=\"st-badge st-badge-danger\">Inactive</span>");
                table.CloseElement();

                // In public mode the Add cell is left out, matching the missing header cell.
                if (!IsPublicMode)
                {
                    table.OpenElement(350, "td");
                    table.AddAttribute(351, "class", "text-end");
                    table.OpenElement(352, "button");
                    table.AddAttribute(353, "type", "button");
                    table.AddAttribute(354, "class", "st-btn st-btn-primary opc-add-btn");
                    // Keeps the Add click from also selecting the row through the row's own click
                    // handler.
                    table.AddEventStopPropagationAttribute(355, "onclick", true);
                    // Captures this row's barcode. Rows without a barcode have the button disabled
                    // and never reach AddProductToCart.
                    table.AddAttribute(356, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddProductToCart(p.Barcode)));
                    table.AddAttribute(357, "disabled", string.IsNullOrWhiteSpace(p.Barcode));
                    table.AddMarkupContent(358, "<i class=\"bi bi-cart-plus\"></i><span>Add</span>");
                    table.CloseElement();
                    table.CloseElement();
                }

                table.CloseElement();
            }
            table.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Stylesheet for both dialogs: dark defaults shared with op-check-dorderex, light overrides
    /// under op-check-public, and narrow-screen rules at 900px and 575.98px that stack the search
    /// row and the result head into one column. Some selectors are declared more than once. By the
    /// CSS cascade the later rule wins where specificity is equal, and the !important marks let the
    /// public theme override the shared dark rules that come before them.
    /// </summary>
    private const string ModalStyles = """
<style>
.owner-price-check-modal { width: min(1040px, calc(100vw - 32px)); max-width: 1040px; max-height: calc(100vh - 32px); display: flex; flex-direction: column; overflow: hidden; z-index: 1050; margin-top: -34px; }
.op-check-search-card { padding: 16px; border-radius: 18px; border: 1px solid rgba(56,189,248,.22); background: linear-gradient(135deg, rgba(56,189,248,.14), rgba(255,255,255,.035)), rgba(255,255,255,.03); margin-bottom: 14px; }
.op-check-message { display: flex; align-items: flex-start; gap: .75rem; padding: .9rem 1rem; border-radius: 16px; font-weight: 800; line-height: 1.42; box-shadow: 0 14px 30px rgba(2,6,23,.18); }
.op-check-message i { flex: 0 0 auto; margin-top: .1rem; }
.op-check-message strong { display: block; font-weight: 950; margin-bottom: .12rem; }
.op-check-message span { display: block; }
.op-check-message.error { border: 1px solid rgba(248,113,113,.34); background: linear-gradient(135deg, rgba(239,68,68,.18), rgba(127,29,29,.10)); color: #fee2e2; }
.op-check-message.error i { color: #fecaca; }
.owner-price-check-modal.op-check-public .op-check-message.error { border-color: rgba(220,38,38,.24); background: linear-gradient(135deg, rgba(254,226,226,.98), rgba(255,247,247,.96)); color: #991b1b; box-shadow: 0 12px 28px rgba(127,29,29,.10); }
.owner-price-check-modal.op-check-public .op-check-message.error i { color: #dc2626; }
.op-check-kicker { color: #7dd3fc; font-size: .78rem; font-weight: 900; text-transform: uppercase; letter-spacing: .08em; margin-bottom: 6px; }
.op-check-title { color: #fff; font-size: 1.2rem; font-weight: 950; line-height: 1.1; margin-bottom: 6px; }
.op-check-title-sm { color: #fff; font-size: 1rem; font-weight: 950; line-height: 1.1; margin-bottom: 6px; }
.op-check-sub { color: rgba(234,242,255,.70); font-weight: 740; line-height: 1.45; margin-bottom: 12px; }
.op-check-input-wrap { position: relative; }
.op-check-search-row { display: grid; grid-template-columns: minmax(0, 1fr) auto; gap: 10px; align-items: center; }
.op-check-scan-btn { min-height: 52px; display: inline-flex; align-items: center; justify-content: center; gap: .45rem; white-space: nowrap; }
.owner-price-check-modal.op-check-public .op-check-scan-btn { background: linear-gradient(180deg, #2563eb, #1d4ed8) !important; border: 1px solid rgba(29,78,216,.82) !important; color: #ffffff !important; -webkit-text-fill-color: #ffffff !important; box-shadow: 0 12px 26px rgba(37,99,235,.22) !important; }
.owner-price-check-modal.op-check-public .op-check-scan-btn i,
.owner-price-check-modal.op-check-public .op-check-scan-btn span { color: #ffffff !important; -webkit-text-fill-color: #ffffff !important; }
.op-check-icon { position: absolute; left: 15px; top: 50%; transform: translateY(-50%); color: rgba(234,242,255,.58); pointer-events: none; }
.op-check-input { padding-left: 44px; padding-right: 105px; min-height: 52px; font-weight: 850; }
.op-check-enter-pill { position: absolute; right: 10px; top: 50%; transform: translateY(-50%); display: inline-flex; align-items: center; gap: 6px; border-radius: 999px; border: 1px solid rgba(56,189,248,.24); background: rgba(56,189,248,.10); color: #dbeafe; font-size: .78rem; font-weight: 900; padding: 6px 10px; white-space: nowrap; }
.op-check-inline-loading { display: inline-flex; align-items: center; gap: 10px; padding: .78rem 1rem; border-radius: 14px; border: 1px solid rgba(56,189,248,.26); background: linear-gradient(135deg, rgba(56,189,248,.16), rgba(37,99,235,.08)); color: #ffffff; font-weight: 950; box-shadow: 0 10px 24px rgba(2,6,23,.18); }
.op-check-inline-loading i { color: #e0f2fe; font-size: .95rem; }
.owner-price-check-modal.op-check-public .op-check-inline-loading { background: linear-gradient(135deg, rgba(14,165,233,.10), rgba(255,255,255,.96)); border-color: rgba(14,165,233,.22); color: #0f172a; box-shadow: 0 10px 24px rgba(15,23,42,.08); }
.owner-price-check-modal.op-check-public .op-check-inline-loading i { color: #0369a1; }
.op-check-result-card { border-color: rgba(56,189,248,.18); }
.op-check-result-head { display: grid; grid-template-columns: minmax(0, 1fr) 230px; gap: 16px; align-items: stretch; }
.op-check-result-main { min-width: 0; }
.op-check-result-product-row { display: flex; align-items: center; gap: 16px; min-width: 0; }
.op-check-result-copy { min-width: 0; }
.op-check-result-img-wrap { width: 112px; height: 112px; flex: 0 0 112px; border-radius: 20px; overflow: hidden; border: 1px solid rgba(148,163,184,.22); background: rgba(15,23,42,.72); display: inline-flex; align-items: center; justify-content: center; }
.op-check-result-img { width: 100%; height: 100%; object-fit: cover; display: block; }
.op-check-result-img-empty { width: 100%; height: 100%; display: inline-flex; align-items: center; justify-content: center; color: rgba(226,232,240,.54); background: rgba(255,255,255,.035); font-size: 1.8rem; }
.op-check-product-name { color: #fff; font-size: clamp(1.35rem, 2.2vw, 1.9rem); font-weight: 950; line-height: 1.08; overflow-wrap: anywhere; }
.op-check-price-card { border-radius: 18px; border: 1px solid rgba(56,189,248,.24); background: linear-gradient(135deg, rgba(56,189,248,.16), rgba(56,189,248,.07)); padding: 16px; display: flex; flex-direction: column; justify-content: center; }
.op-check-price-label,
.op-check-stat-label { color: rgba(234,242,255,.62); font-size: .76rem; font-weight: 900; text-transform: uppercase; letter-spacing: .06em; margin-bottom: 6px; }
.op-check-price { color: #fff; font-size: 2rem; font-weight: 950; line-height: 1; }
.op-check-stat { display: flex; align-items: center; gap: 14px; padding: 16px; background: rgba(255,255,255,.045); border: 1px solid rgba(148,163,184,.14); border-radius: 18px; min-height: 92px; }
.op-check-stat-icon { width: 52px; height: 52px; flex: 0 0 52px; border-radius: 16px; display: inline-flex; align-items: center; justify-content: center; background: linear-gradient(135deg, rgba(56,189,248,.24), rgba(37,99,235,.20)); border: 1px solid rgba(125,211,252,.34); color: #ffffff; font-size: 1.15rem; box-shadow: 0 10px 24px rgba(2,6,23,.24); }
.op-check-stat-copy { display: flex; flex-direction: column; justify-content: center; min-width: 0; }
.op-check-stat-label { color: rgba(226,232,240,.82); font-size: .76rem; font-weight: 900; text-transform: uppercase; letter-spacing: .06em; margin-bottom: 4px; }
.op-check-stat-value { color: #fff; font-size: 1.2rem; font-weight: 950; line-height: 1.1; }
.op-check-stat-value.small { font-size: 1.05rem; overflow-wrap: anywhere; }
.op-check-code-row { display: flex; flex-wrap: wrap; gap: 10px; }
.op-check-code-pill { display: inline-flex; align-items: center; gap: 8px; padding: .58rem .82rem; border-radius: 999px; background: rgba(255,255,255,.06); border: 1px solid rgba(255,255,255,.08); color: #dbeafe; font-weight: 750; }
.op-check-match-row { cursor: pointer; }
.op-check-match-row:hover { background: rgba(255,255,255,.04); }
.op-check-table-img-wrap { width: 62px; height: 62px; border-radius: 16px; overflow: hidden; border: 1px solid rgba(148,163,184,.22); background: rgba(15,23,42,.72); display: inline-flex; align-items: center; justify-content: center; }
.op-check-table-img { width: 100%; height: 100%; object-fit: cover; display: block; }
.op-check-table-img-empty { width: 100%; height: 100%; display: inline-flex; align-items: center; justify-content: center; color: rgba(226,232,240,.48); background: rgba(255,255,255,.035); font-size: 1.2rem; }
.pos-img-click { border: 0; padding: 0; cursor: zoom-in; }
.pos-img-click:disabled { cursor: default; opacity: .72; }
.op-check-empty { display: flex; align-items: flex-start; gap: 14px; border-color: rgba(245,158,11,.24); background: rgba(245,158,11,.08); }
.op-check-empty i { color: #fdecc8; font-size: 1.3rem; margin-top: 2px; }
.op-check-empty-title { color: #fff; font-weight: 950; margin-bottom: 4px; }
.op-check-empty-sub { color: rgba(234,242,255,.72); font-weight: 740; line-height: 1.45; }
.op-check-table-scroll { max-height: 320px; overflow-y: auto; overflow-x: hidden; padding-right: 4px; }
.op-check-table-scroll::-webkit-scrollbar { width: 8px; }
.op-check-table-scroll::-webkit-scrollbar-thumb { background: rgba(255,255,255,.15); border-radius: 8px; }
.st-product-meta { display: flex; flex-wrap: wrap; gap: 8px 14px; align-items: center; }
.st-product-meta > span { display: inline-flex; align-items: center; white-space: nowrap; }
.st-inline-muted { overflow-wrap: anywhere; }
.st-product-meta > span:not(:first-child)::before { content: "•"; margin-right: 8px; color: rgba(234,242,255,.35); }
.st-overlay { position: fixed; inset: 0; z-index: 1040; background: rgba(10, 18, 32, 0.55); backdrop-filter: blur(10px); -webkit-backdrop-filter: blur(10px); }
.op-check-image-overlay { z-index: 1060; background: rgba(2, 6, 23, .72); }
.op-check-image-preview-modal { width: min(820px, calc(100vw - 48px)); max-width: 820px; max-height: calc(100dvh - 104px); top: 96px !important; transform: translateX(-50%) !important; z-index: 1070; overflow: hidden; }
.op-check-image-preview-img { width: 100%; max-height: calc(100dvh - 246px); object-fit: contain; border-radius: 18px; border: 1px solid rgba(148,163,184,.25); background: rgba(15,23,42,.9); display: block; }
@media (max-width: 900px) {
    .op-check-search-row { grid-template-columns: 1fr; }
    .op-check-scan-btn { width: 100%; }
    .op-check-result-head { grid-template-columns: 1fr; }
    .op-check-result-product-row { align-items: flex-start; }
    .op-check-input { padding-right: 16px; }
    .op-check-enter-pill { position: static; transform: none; margin-top: 10px; width: fit-content; }
}
@media (max-width: 575.98px) {
    .owner-price-check-modal { width: calc(100vw - 16px); max-height: calc(100dvh - 16px); }
    .op-check-result-product-row { flex-direction: column; }
    .op-check-result-img-wrap { width: 100%; height: 220px; flex-basis: auto; }
}
.owner-price-check-modal.op-check-dorderex { background: linear-gradient(135deg, rgba(15,23,42,.98), rgba(17,24,39,.96)), radial-gradient(circle at top left, rgba(56,189,248,.14), transparent 36%); border: 1px solid rgba(148,163,184,.18); color: #eaf2ff; }
.owner-price-check-modal.op-check-public { background: linear-gradient(135deg, rgba(255,255,255,.98), rgba(248,250,252,.96)); border: 1px solid rgba(15,23,42,.10); color: #0f172a; box-shadow: 0 28px 80px rgba(15,23,42,.24); }
.owner-price-check-modal.op-check-public .st-modal-title,
.owner-price-check-modal.op-check-public .op-check-title,
.owner-price-check-modal.op-check-public .op-check-title-sm,
.owner-price-check-modal.op-check-public .op-check-product-name,
.owner-price-check-modal.op-check-public .op-check-price,
.owner-price-check-modal.op-check-public .op-check-stat-value,
.owner-price-check-modal.op-check-public .op-check-empty-title { color: #0f172a; }
.owner-price-check-modal.op-check-public .st-modal-subtitle,
.owner-price-check-modal.op-check-public .op-check-sub,
.owner-price-check-modal.op-check-public .st-muted,
.owner-price-check-modal.op-check-public .st-inline-muted,
.owner-price-check-modal.op-check-public .op-check-empty-sub { color: #475569; }
.owner-price-check-modal.op-check-public .op-check-kicker { color: #0369a1; }
.owner-price-check-modal.op-check-public .op-check-search-card { border-color: rgba(14,165,233,.22); background: linear-gradient(135deg, rgba(14,165,233,.10), rgba(255,255,255,.86)), #f8fafc; }
.owner-price-check-modal.op-check-public .op-check-result-card,
.owner-price-check-modal.op-check-public .op-check-stat,
.owner-price-check-modal.op-check-public .st-card { background: #ffffff; border-color: rgba(15,23,42,.10); }
.owner-price-check-modal.op-check-public .op-check-price-card { background: linear-gradient(135deg, rgba(14,165,233,.12), rgba(255,255,255,.95)); border-color: rgba(14,165,233,.24); }
.owner-price-check-modal.op-check-public .op-check-price-label,
.owner-price-check-modal.op-check-public .op-check-stat-label { color: #64748b; }
.owner-price-check-modal.op-check-public .op-check-code-pill { background: #f1f5f9; border-color: rgba(15,23,42,.10); color: #0f172a; }
.owner-price-check-modal.op-check-public .op-check-icon { color: #64748b; }
.owner-price-check-modal.op-check-public .op-check-enter-pill { background: #e0f2fe; border-color: rgba(14,165,233,.28); color: #075985; }
.owner-price-check-modal.op-check-public .op-check-result-img-wrap,
.owner-price-check-modal.op-check-public .op-check-table-img-wrap { background: #f8fafc; border-color: rgba(15,23,42,.12); }
.owner-price-check-modal.op-check-public .op-check-result-img-empty,
.owner-price-check-modal.op-check-public .op-check-table-img-empty { background: #f1f5f9; color: #64748b; }
.op-check-result-img-wrap,
.op-check-table-img-wrap { position: relative; }
.op-check-view-pill { position: absolute; left: 50%; bottom: .5rem; transform: translateX(-50%); display: inline-flex; align-items: center; gap: .35rem; padding: .35rem .6rem; border-radius: 999px; border: 1px solid rgba(255,255,255,.28); background: rgba(15,23,42,.82); color: #fff; font-size: .72rem; font-weight: 900; white-space: nowrap; box-shadow: 0 10px 22px rgba(0,0,0,.28); }
.op-check-table-view-icon { position: absolute; right: .28rem; bottom: .28rem; width: 24px; height: 24px; border-radius: 999px; display: inline-flex; align-items: center; justify-content: center; background: rgba(15,23,42,.82); color: #fff; font-size: .78rem; border: 1px solid rgba(255,255,255,.24); }
.pos-img-click:hover .op-check-view-pill,
.pos-img-click:hover .op-check-table-view-icon { background: rgba(14,165,233,.92); border-color: rgba(255,255,255,.45); }
.owner-price-check-modal { color: #e5eefc; }
.owner-price-check-modal .st-modal-header { border-bottom: 1px solid rgba(148,163,184,.16); }
.owner-price-check-modal .st-modal-footer { border-top: 1px solid rgba(148,163,184,.16); }
.owner-price-check-modal .st-muted,
.owner-price-check-modal .st-inline-muted,
.owner-price-check-modal .op-check-sub,
.owner-price-check-modal .op-check-empty-sub,
.owner-price-check-modal .st-modal-subtitle { color: rgba(226,232,240,.84) !important; }
.owner-price-check-modal .op-check-price-label,
.owner-price-check-modal .op-check-stat-label { color: rgba(226,232,240,.78) !important; }
.owner-price-check-modal .st-btn-outline { background: rgba(255,255,255,.06); border-color: rgba(148,163,184,.34); color: #fff; font-weight: 850; }
.owner-price-check-modal .st-btn-outline:hover { background: rgba(56,189,248,.16); border-color: rgba(125,211,252,.52); color: #fff; }
.owner-price-check-modal .op-check-input { background: rgba(15,23,42,.82); border: 1px solid rgba(148,163,184,.26); color: #fff; }
.owner-price-check-modal .op-check-input::placeholder { color: rgba(226,232,240,.46); }
.owner-price-check-modal .op-check-stat,
.owner-price-check-modal .op-check-result-card { border: 1px solid rgba(148,163,184,.16); }
.owner-price-check-modal tbody tr { color: #e5eefc; }
.owner-price-check-modal tbody tr:hover { background: rgba(255,255,255,.06); }
.owner-price-check-modal .st-modal-close { width: 42px; height: 42px; border-radius: 999px; background: rgba(15,23,42,.82); border: 1px solid rgba(148,163,184,.28); color: #ffffff; display: inline-flex; align-items: center; justify-content: center; font-size: 1rem; font-weight: 900; transition: all .18s ease; }
.owner-price-check-modal .st-modal-close:hover { color: #fff; transform: scale(1.04); }
.owner-price-check-modal.op-check-public { color: #0f172a; }
.owner-price-check-modal.op-check-public .st-modal-title,
.owner-price-check-modal.op-check-public .op-check-title,
.owner-price-check-modal.op-check-public .op-check-title-sm,
.owner-price-check-modal.op-check-public .op-check-product-name,
.owner-price-check-modal.op-check-public .op-check-price,
.owner-price-check-modal.op-check-public .op-check-stat-value,
.owner-price-check-modal.op-check-public tbody tr,
.owner-price-check-modal.op-check-public td,
.owner-price-check-modal.op-check-public th { color: #0f172a !important; }
.owner-price-check-modal.op-check-public .st-muted,
.owner-price-check-modal.op-check-public .st-inline-muted,
.owner-price-check-modal.op-check-public .op-check-sub,
.owner-price-check-modal.op-check-public .op-check-empty-sub,
.owner-price-check-modal.op-check-public .st-modal-subtitle,
.owner-price-check-modal.op-check-public .op-check-price-label,
.owner-price-check-modal.op-check-public .op-check-stat-label { color: #475569 !important; }
.owner-price-check-modal.op-check-public .st-btn-outline { background: #fff; border-color: rgba(15,23,42,.16); color: #0f172a; }
.owner-price-check-modal.op-check-public .st-btn-outline:hover { background: #f8fafc; border-color: rgba(14,165,233,.36); color: #0369a1; }
.owner-price-check-modal.op-check-public .op-check-input { background: #fff; border: 1px solid rgba(15,23,42,.12); color: #0f172a; }
.owner-price-check-modal.op-check-public .op-check-input::placeholder { color: #64748b; }
.owner-price-check-modal.op-check-public tbody tr:hover { background: rgba(14,165,233,.06); }
.owner-price-check-modal.op-check-public .op-check-stat-icon { background: linear-gradient(135deg, rgba(14,165,233,.18), rgba(59,130,246,.16)); border-color: rgba(14,165,233,.28); color: #0369a1; box-shadow: none; }
.owner-price-check-modal.op-check-public .op-check-stat-label { color: #64748b; }
.owner-price-check-modal .st-badge-ok { background: rgba(22, 163, 74, .18); border: 1px solid rgba(34, 197, 94, .34); color: #dcfce7; font-weight: 900; box-shadow: inset 0 1px 0 rgba(255,255,255,.04); }
.owner-price-check-modal .st-badge-danger { background: rgba(220, 38, 38, .16); border: 1px solid rgba(248, 113, 113, .32); color: #fee2e2; font-weight: 900; }
.owner-price-check-modal.op-check-public .st-badge-ok { background: rgba(22, 163, 74, .12); border: 1px solid rgba(22, 163, 74, .24); color: #166534; }
.owner-price-check-modal.op-check-public .st-badge-danger { background: rgba(220, 38, 38, .10); border: 1px solid rgba(220, 38, 38, .18); color: #991b1b; }
.op-check-category-pill { display: inline-flex; align-items: center; border-radius: 999px; padding: .38rem .72rem; background: rgba(56,189,248,.14); border: 1px solid rgba(56,189,248,.26); color: #e0f2fe; font-size: .76rem; font-weight: 900; line-height: 1; }
.owner-price-check-modal.op-check-public .op-check-category-pill { background: rgba(14,165,233,.10); border-color: rgba(14,165,233,.22); color: #075985; }
.owner-price-check-modal.op-check-dorderex .op-check-result-card { background: radial-gradient(circle at top left, rgba(56,189,248,.10), transparent 34%), linear-gradient(135deg, rgba(15,23,42,.92), rgba(17,24,39,.88)); border: 1px solid rgba(148,163,184,.18); box-shadow: 0 18px 44px rgba(2,6,23,.22); }
.owner-price-check-modal.op-check-dorderex .op-check-price-card { background: linear-gradient(135deg, rgba(56,189,248,.18), rgba(37,99,235,.10)); border: 1px solid rgba(125,211,252,.28); }
.owner-price-check-modal.op-check-dorderex .op-check-result-img-wrap { background: rgba(15,23,42,.82); border-color: rgba(148,163,184,.24); }
.owner-price-check-modal.op-check-public .op-check-result-card { background: radial-gradient(circle at top left, rgba(14,165,233,.08), transparent 34%), linear-gradient(135deg, #ffffff, #f8fafc); border: 1px solid rgba(15,23,42,.10); box-shadow: 0 18px 42px rgba(15,23,42,.10); }
.owner-price-check-modal.op-check-public .op-check-result-product-row { color: #0f172a; }
.owner-price-check-modal.op-check-public .op-check-product-name { color: #0f172a !important; }
.owner-price-check-modal.op-check-public .op-check-price-card { background: linear-gradient(135deg, rgba(14,165,233,.10), rgba(255,255,255,.96)); border: 1px solid rgba(14,165,233,.22); box-shadow: inset 0 1px 0 rgba(255,255,255,.80); }
.owner-price-check-modal.op-check-public .op-check-price-label { color: #64748b !important; }
.owner-price-check-modal.op-check-public .op-check-price { color: #0f172a !important; }
.owner-price-check-modal.op-check-public .op-check-result-img-wrap { background: #f8fafc; border-color: rgba(15,23,42,.12); box-shadow: 0 10px 26px rgba(15,23,42,.08); }
.owner-price-check-modal.op-check-public .op-check-result-img-empty { background: #f1f5f9; color: #64748b; }
.owner-price-check-modal.op-check-public .st-product-meta > span:not(:first-child)::before { color: rgba(71,85,105,.42); }
.owner-price-check-modal.op-check-public .op-check-code-pill { background: #f8fafc; border-color: rgba(15,23,42,.12); color: #334155; }
.owner-price-check-modal.op-check-public .op-check-category-pill { background: rgba(14,165,233,.10); border-color: rgba(14,165,233,.24); color: #075985; }
.op-check-image-preview-modal { width: min(820px, calc(100vw - 48px)); max-width: 820px; max-height: calc(100dvh - 104px); top: 96px !important; transform: translateX(-50%) !important; z-index: 1070; overflow: hidden; border-radius: 24px; }
.op-check-image-preview-modal.op-check-image-dorderex { background: radial-gradient(circle at top left, rgba(56,189,248,.14), transparent 34%), linear-gradient(135deg, rgba(15,23,42,.98), rgba(17,24,39,.96)); border: 1px solid rgba(148,163,184,.18); color: #eaf2ff; }
.op-check-image-preview-modal.op-check-image-dorderex .st-modal-title { color: #fff; }
.op-check-image-preview-modal.op-check-image-dorderex .st-modal-subtitle { color: rgba(226,232,240,.78); }
.op-check-image-preview-modal.op-check-image-dorderex .op-check-image-preview-img { background: rgba(15,23,42,.92); border: 1px solid rgba(148,163,184,.24); }
.op-check-image-preview-modal.op-check-image-public { background: radial-gradient(circle at top left, rgba(14,165,233,.10), transparent 34%), linear-gradient(135deg, #ffffff, #f8fafc); border: 1px solid rgba(15,23,42,.12); color: #0f172a; box-shadow: 0 34px 90px rgba(15,23,42,.24); }
.op-check-image-preview-modal.op-check-image-public .st-modal-title { color: #0f172a; }
.op-check-image-preview-modal.op-check-image-public .st-modal-subtitle { color: #475569; }
.op-check-image-preview-modal.op-check-image-public .st-modal-header { border-bottom: 1px solid rgba(15,23,42,.10); }
.op-check-image-preview-modal.op-check-image-public .st-modal-close { background: #fff; border: 1px solid rgba(15,23,42,.16); color: #0f172a; }
.op-check-image-preview-modal.op-check-image-public .st-modal-close:hover { background: #fee2e2; border-color: rgba(220,38,38,.30); color: #991b1b; }
.op-check-image-preview-modal.op-check-image-public .op-check-image-preview-img { background: #f8fafc; border: 1px solid rgba(15,23,42,.12); }
.op-check-image-preview-img { width: 100%; max-height: calc(100dvh - 246px); object-fit: contain; border-radius: 18px; display: block; }
.owner-price-check-modal .op-check-table-scroll { border-radius: 18px; border: 1px solid rgba(148,163,184,.16); overflow: auto; background: rgba(15,23,42,.42); }
.owner-price-check-modal .op-check-table-scroll table { width: 100%; border-collapse: separate; border-spacing: 0; }
.owner-price-check-modal .op-check-table-scroll thead th { background: rgba(15,23,42,.88) !important; color: #eaf2ff !important; font-size: .74rem; font-weight: 950; text-transform: uppercase; letter-spacing: .075em; padding: .82rem .85rem; border-bottom: 1px solid rgba(148,163,184,.18) !important; white-space: nowrap; }
.owner-price-check-modal .op-check-table-scroll tbody td { color: rgba(234,242,255,.92) !important; font-weight: 820; padding: .78rem .85rem; border-top: 1px solid rgba(148,163,184,.10) !important; vertical-align: middle; }
.owner-price-check-modal .op-check-table-scroll tbody tr { background: rgba(255,255,255,.025); }
.owner-price-check-modal .op-check-table-scroll tbody tr:nth-child(even) { background: rgba(255,255,255,.045); }
.owner-price-check-modal .op-check-table-scroll tbody tr:hover { background: rgba(56,189,248,.10) !important; }
.owner-price-check-modal .op-check-table-scroll .fw-semibold { color: #ffffff; font-weight: 950 !important; }
.owner-price-check-modal .op-check-table-scroll .st-inline-muted { color: rgba(226,232,240,.70) !important; font-weight: 750; }
.owner-price-check-modal.op-check-public .op-check-table-scroll { background: #ffffff; border-color: rgba(15,23,42,.10); box-shadow: 0 14px 34px rgba(15,23,42,.08); }
.owner-price-check-modal.op-check-public .op-check-table-scroll thead th { background: #f1f5f9 !important; color: #334155 !important; border-bottom: 1px solid rgba(15,23,42,.10) !important; }
.owner-price-check-modal.op-check-public .op-check-table-scroll tbody td { color: #0f172a !important; border-top: 1px solid rgba(15,23,42,.08) !important; }
.owner-price-check-modal.op-check-public .op-check-table-scroll tbody tr { background: #ffffff; }
.owner-price-check-modal.op-check-public .op-check-table-scroll tbody tr:nth-child(even) { background: #f8fafc; }
.owner-price-check-modal.op-check-public .op-check-table-scroll tbody tr:hover { background: rgba(14,165,233,.075) !important; }
.owner-price-check-modal.op-check-public .op-check-table-scroll .fw-semibold { color: #0f172a !important; }
.owner-price-check-modal.op-check-public .op-check-table-scroll .st-inline-muted { color: #64748b !important; }
.op-check-input-wrap { position: relative; }
.op-check-clear-btn { position: absolute; right: 86px; top: 50%; transform: translateY(-50%); width: 34px; height: 34px; border-radius: 999px; border: 1px solid rgba(148,163,184,.20); background: rgba(15,23,42,.62); color: rgba(226,232,240,.82); display: inline-flex; align-items: center; justify-content: center; transition: all .18s ease; z-index: 2; margin-right: 7px; }
.op-check-clear-btn:hover { background: rgba(239,68,68,.16); border-color: rgba(248,113,113,.42); color: #fff; }
.owner-price-check-modal.op-check-public .op-check-clear-btn { background: #fff; border-color: rgba(15,23,42,.12); color: #475569; box-shadow: 0 6px 18px rgba(15,23,42,.06); margin-right: 7px; }
.owner-price-check-modal.op-check-public .op-check-clear-btn:hover { background: #fee2e2; border-color: rgba(220,38,38,.24); color: #991b1b; }
@media (max-width: 900px) {
    .op-check-clear-btn { right: 12px; top: 14px; transform: none; }
}
.opc-product-actions { display: flex; align-items: center; gap: .65rem; margin-top: 1rem; }
.opc-add-btn { min-height: 42px; font-weight: 800; border-radius: 12px; padding: .7rem 1rem; display: inline-flex; align-items: center; gap: .55rem; }
.opc-add-btn i { font-size: .95rem; }
.owner-price-check-modal.op-check-public .opc-add-btn { background: linear-gradient(180deg, #2563eb, #1d4ed8) !important; border: 1px solid rgba(29,78,216,.86) !important; color: #ffffff !important; -webkit-text-fill-color: #ffffff !important; box-shadow: 0 12px 26px rgba(37,99,235,.22) !important; opacity: 1 !important; }
.owner-price-check-modal.op-check-public .opc-add-btn:hover,
.owner-price-check-modal.op-check-public .opc-add-btn:focus,
.owner-price-check-modal.op-check-public .opc-add-btn:focus-visible { background: linear-gradient(180deg, #1d4ed8, #1e40af) !important; border-color: rgba(30,64,175,.92) !important; color: #ffffff !important; -webkit-text-fill-color: #ffffff !important; box-shadow: 0 14px 30px rgba(37,99,235,.28) !important; }
.owner-price-check-modal.op-check-public .opc-add-btn i,
.owner-price-check-modal.op-check-public .opc-add-btn span { color: #ffffff !important; -webkit-text-fill-color: #ffffff !important; }
</style>
""";
}
