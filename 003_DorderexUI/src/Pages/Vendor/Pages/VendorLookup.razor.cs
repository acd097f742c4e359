/*
 * Lets a signed-in vendor, or a visitor in a public market workspace, find an active product by a
 * typed or scanned barcode or lookup code, quick-add a new product, and attach a photo to the
 * product that was found. Initialization picks the mode. If a public workspace resolves, search
 * covers every vendor in that workspace; otherwise the vendor context and the vendor's active
 * assigned locations are loaded. Every search runs through LookupAsync, which tries an exact code
 * match, then a compacted lookup-code match, then a capped substring search, and uses a version
 * counter to drop results from searches that a newer one has replaced. A photo moves through a
 * pending state: it is prepared in the browser, previewed, then written under the web root and
 * recorded on the product.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Components.Shared;
using Dorderex.UI.Layout.Vendor;
using Dorderex.UI.Services;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace Dorderex.UI.Pages.Vendor.Pages
{
    [Microsoft.AspNetCore.Authorization.Authorize]
    [Layout(typeof(VendorLayout))]
    public partial class VendorLookup : ComponentBase
    {
        [Inject] private IWebHostEnvironment Env { get; set; } = default!;
        [Inject] private Microsoft.JSInterop.IJSRuntime JS { get; set; } = default!;
        [Inject] private Dorderex.App.Services.PublicWorkspaceResolver PublicResolver { get; set; } = default!;
        [Inject] private VendorLoadingState LoadingState { get; set; } = default!;
        [Inject] private PageTitleService TitleService { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;
        [Inject] private VendorPortalContextService VendorPortalContext { get; set; } = default!;
        [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;

        /// <summary>
        /// Set only in vendor mode and left null in public mode, so quick add reaches its context
        /// check and stops there when the page is public.
        /// </summary>
        private VendorPortalContext? _vendorCtx;
        private ElementReference SearchInput;

        private string Search = "";
        private string? PageError;

        private bool IsLoading;
        private bool HasSearched;
        /// <summary>
        /// Each LookupAsync increments this and keeps its own copy; after every awaited query a run
        /// whose copy no longer matches returns early, so a slow query for 'abc' cannot overwrite
        /// results already shown for a later 'abcd'.
        /// </summary>
        private int _lookupVersion;

        /// <summary>
        /// Holds the substring hits of the last search, at most 25, while Result is the single
        /// selected product that photo saving acts on.
        /// </summary>
        private List<Product> Matches = new();
        private Product? Result;
        /// <summary>
        /// Picker options are the vendor's distinct active assigned locations sorted by code; the
        /// default is the primary assignment's location, or the only option when exactly one
        /// exists.
        /// </summary>
        private List<Location> _locationOptions = new();
        private Location? _defaultVendorLocation;

        private bool _isPublicMode;
        private Guid? _publicWorkspaceId;

        /// <summary>
        /// Quick-add form state; the starting values here (on hand 1, taxable true) are the same
        /// ones ResetQuickAdd restores after a successful add.
        /// </summary>
        private string NewName = "";
        private decimal NewPrice;
        private int NewOnHand = 1;
        private string? NewBarcode;
        private string? NewLookupCode;
        private string? NewCategory;
        private int? NewLocationId;
        private bool NewTaxable = true;

        /// <summary>
        /// Checked when a file is picked and again when it is saved; the save check has no
        /// content-type fallback, so it is the stricter of the two.
        /// </summary>
        private static readonly string[] AllowedImageExtensions =
        {
            ".jpg",
            ".jpeg",
            ".png",
            ".webp"
        };

        private const long MaxImageBytes = 2 * 1024 * 1024; // 2MB
        private const int MaxImageDimension = 900;
        private const string ProductImageContentType = "image/jpeg";
        private const string ProductImageExtension = ".jpg";

        /// <summary>
        /// Holds the prepared file and its data-URL preview between picking and saving;
        /// ClearPendingImage resets all four fields together.
        /// </summary>
        private IBrowserFile? _pendingImageFile;
        private string? _pendingImagePreviewUrl;
        private string? _pendingImageError;
        private bool _isPhotoLoading;

        /// <summary>
        /// Carries both success text and, through SetPhotoError, error text, so an error replaces
        /// any earlier success message.
        /// </summary>
        private string? PhotoMessage;

        /// <summary>
        /// Wraps a byte array that has already been read so it can be passed anywhere an
        /// IBrowserFile is expected; Size is stored as given rather than taken from the array
        /// length.
        /// </summary>
        private sealed class InMemoryBrowserFile : IBrowserFile
        {
            private readonly byte[] _bytes;

            public InMemoryBrowserFile(string name, string contentType, long size, byte[] bytes)
            {
                Name = name;
                ContentType = contentType;
                Size = size;
                _bytes = bytes;
                LastModified = DateTimeOffset.UtcNow;
            }

            public DateTimeOffset LastModified { get; }
            public string Name { get; }
            public long Size { get; }
            public string ContentType { get; }

            public Stream OpenReadStream(long maxAllowedSize = 512 * 1024, CancellationToken cancellationToken = default)
            {
                // Applies the same size limit a browser file would: a reported Size of 3,000,000
                // against the default 524,288 throws before any stream is created.
                if (Size > maxAllowedSize)
                {
                    throw new IOException($"File size {Size} exceeds the allowed size of {maxAllowedSize} bytes.");
                }

                // Each call returns a new stream over the same array, so the content can be read
                // more than once.
                return new MemoryStream(_bytes);
            }
        }

        /// <summary>
        /// Picks the mode once per component instance: a public workspace returns early without
        /// loading locations, and an invalid vendor context sends the browser to the vendor login
        /// instead.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            var publicContext = await PublicResolver.ResolveAsync();

            if (publicContext?.WorkspaceId is not null)
            {
                _publicWorkspaceId = publicContext.WorkspaceId;
                _isPublicMode = true;
                return;
            }
            else
            {
                _vendorCtx = await VendorPortalContext.GetCurrentAsync();
            }
            if (_vendorCtx is null || _vendorCtx.WorkspaceId == Guid.Empty || _vendorCtx.VendorId <= 0)
            {
                // Passing true forces a full page load rather than client-side navigation, so the
                // page stops here without loading any data.
                Nav.NavigateTo("/vendor/login", true);
                return;
            }
            await using var db = await DbFactory.CreateDbContextAsync();

            // Keeps assignments for this workspace and vendor that have no end time or end now or
            // later, on an active location in the same workspace; the sort puts primary
            // assignments first, then the newest start, then location code.
            var assignedLocations = await db.VendorLocationAssignments
                .AsNoTracking()
                .Join(
                    db.Locations,
                    a => a.LocationId,
                    l => l.Id,
                    (a, l) => new { Assignment = a, Location = l })
                .Where(x =>
                    x.Assignment.WorkspaceId == _vendorCtx.WorkspaceId &&
                    x.Assignment.VendorId == _vendorCtx.VendorId &&
                    (x.Assignment.EndUtc == null || x.Assignment.EndUtc >= DateTime.UtcNow) &&
                    x.Location.WorkspaceId == _vendorCtx.WorkspaceId &&
                    x.Location.IsActive)
                .OrderByDescending(x => x.Assignment.IsPrimary)
                .ThenByDescending(x => x.Assignment.StartUtc)
                .ThenBy(x => x.Location.LocationCode)
                .ToListAsync();

            // A location assigned more than once is listed once, then the list is re-sorted by
            // code for the picker, so the assignment order above only matters when choosing the
            // default below.
            _locationOptions = assignedLocations
                .Select(x => x.Location)
                .GroupBy(l => l.Id)
                .Select(x => x.First())
                .OrderBy(l => l.LocationCode)
                .ToList();

            // The first primary in the sorted list wins, which is the primary with the latest
            // start; with no primary and locations A and B the default is null, and with only A it
            // is A.
            _defaultVendorLocation =
                assignedLocations.FirstOrDefault(x => x.Assignment.IsPrimary)?.Location
                ?? (_locationOptions.Count == 1 ? _locationOptions[0] : null);

            // Preselects the default in the quick-add picker; null leaves the picker unset.
            NewLocationId = _defaultVendorLocation?.Id;
        }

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
                    // Ignore focus failures during prerender/interactive transition.
                }
            }
        }

        /// <summary>
        /// Enter runs a lookup for any non-blank term, even one shorter than the three characters
        /// the live input handler requires.
        /// </summary>
        private async Task HandleKeyDown(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
            {
                await LookupAsync();
            }
        }

        /// <summary>
        /// Makes sure the scanner script is loaded, asks it for a barcode, and then searches for
        /// that barcode; a blank or cancelled scan leaves the current search and results as they
        /// are.
        /// </summary>
        private async Task ScanSearchBarcodeAsync()
        {
            PageError = null;

            try
            {
                IsLoading = true;

                await EnsureProductBarcodeScannerAsync();

                var barcode = await JS.InvokeAsync<string?>(
                    "dorderexProductBarcodeScanner.scan");

                if (string.IsNullOrWhiteSpace(barcode))
                {
                    // Returning here still runs the finally block, so IsLoading is cleared.
                    return;
                }

                // The scanned value replaces the search text so the input shows what was looked
                // up, and LookupAsync reads it from Search.
                Search = barcode.Trim();
                await LookupAsync();
            }
            catch (Exception ex)
            {
                // Script load failures are reported here as well, because the loading promise
                // below rejects once both paths fail.
                PageError = "Barcode scan failed: " + ex.Message;
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Loads the scanner script only when its global scan function is missing, then checks
        /// again that the function was registered.
        /// </summary>
        private async Task EnsureProductBarcodeScannerAsync()
        {
            var exists = await JS.InvokeAsync<bool>(
                "eval",
                "!!(window.dorderexProductBarcodeScanner && window.dorderexProductBarcodeScanner.scan)");

            if (exists)
            {
                return;
            }

            // The promise tries an absolute path and then a relative one. Before each try it
            // removes any script tagged by an earlier attempt and adds a timestamp query so the
            // browser fetches the script again. It resolves once the global scan function exists
            // and rejects after both paths are used up.
            await JS.InvokeAsync<object>(
                "eval",
                @"new Promise((resolve, reject) => {
                    const urls = [
                        '/_content/Dorderex.UI/js/barcode.js',
                        '_content/Dorderex.UI/js/barcode.js'
                    ];

                    let index = 0;

                    const tryNext = () => {
                        if (index >= urls.length) {
                            reject(new Error('Could not load barcode scanner script from published static assets.'));
                            return;
                        }

                        const existing = document.querySelector('script[data-dorderex-product-barcode-scanner]');
                        if (existing) {
                            existing.remove();
                        }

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

                        script.onerror = () => {
                            tryNext();
                        };

                        document.body.appendChild(script);
                    };

                    tryNext();
                })");

            var loaded = await JS.InvokeAsync<bool>(
                "eval",
                "!!(window.dorderexProductBarcodeScanner && window.dorderexProductBarcodeScanner.scan)");

            // Reached when the promise settled but the global still lacks scan, so the caller
            // receives a clear error instead of a failed invoke later.
            if (!loaded)
            {
                throw new InvalidOperationException("Barcode scanner script loaded, but the scanner was not registered.");
            }
        }

        /// <summary>
        /// Handles live typing: clearing the box resets results and HasSearched so the page returns
        /// to its not-yet-searched state, while a trimmed term shorter than 3 characters, such as
        /// 'ab', updates Search but runs no query.
        /// </summary>
        private async Task OnSearchInput(ChangeEventArgs e)
        {
            Search = e.Value?.ToString() ?? "";

            if (string.IsNullOrWhiteSpace(Search))
            {
                Result = null;
                Matches.Clear();
                HasSearched = false;
                ResetPendingImageState();
                return;
            }

            if (Search.Trim().Length >= 3)
            {
                await LookupAsync();
            }
        }

        /// <summary>
        /// Searches in three stages and stops at the first that finds something: exact barcode or
        /// lookup code, then lookup code with separators removed, then a substring search across
        /// several text fields.
        /// </summary>
        private async Task LookupAsync()
        {
            var lookupVersion = ++_lookupVersion;
            PageError = null;
            Result = null;
            Matches.Clear();
            // Any pending photo belongs to the previous Result, so it is dropped before results
            // change.
            ResetPendingImageState();
            // Set even when the term turns out blank, so a blank Enter still counts as a search.
            HasSearched = true;

            var term = (Search ?? "").Trim();
            if (string.IsNullOrWhiteSpace(term))
            {
                return;
            }

            Guid workspaceId;
            // Stays null in public mode; the queries check _isPublicMode first, so the vendor
            // filter only applies in vendor mode.
            int? vendorId = null;

            if (_isPublicMode)
            {
                if (_publicWorkspaceId is null || _publicWorkspaceId == Guid.Empty)
                {
                    PageError = "Public market context could not be resolved.";
                    return;
                }

                workspaceId = _publicWorkspaceId.Value;
            }
            else
            {
                if (_vendorCtx is null || _vendorCtx.WorkspaceId == Guid.Empty || _vendorCtx.VendorId <= 0)
                {
                    PageError = "Vendor context could not be resolved.";
                    return;
                }

                workspaceId = _vendorCtx.WorkspaceId;
                vendorId = _vendorCtx.VendorId;
                // The shared loading overlay is used only in vendor mode, and the finally block
                // hides it under the same condition.
                LoadingState.Show("Dorderex is preparing your data.");
            }

            IsLoading = true;
            try
            {
                await using var db = await DbFactory.CreateDbContextAsync();

                // Used only by stage two; a term with no letters or digits, such as '---',
                // compacts to empty and skips that stage.
                var compactTerm = CompactLookupCode(term);

                // Stage one needs an exact, uncompacted equality with the trimmed term on either
                // the barcode or the lookup code.
                var exact = await db.Products
                    .AsNoTracking()
                    .Include(p => p.Location)
                    .FirstOrDefaultAsync(p =>
                        p.WorkspaceId == workspaceId &&
                        p.IsActive &&
                        (_isPublicMode || p.VendorId == vendorId) &&
                        (p.Barcode == term || p.LookupCode == term));

                // A newer lookup started while this query was running, so its results take
                // precedence and this run stops.
                if (lookupVersion != _lookupVersion) return;

                if (exact != null)
                {
                    ApplyLocationFallback(exact);
                    Result = exact;
                    return;
                }

                if (!string.IsNullOrWhiteSpace(compactTerm))
                {
                    // Removes only hyphens and spaces from the stored code and upper-cases it,
                    // while the term loses every non letter-or-digit character: typing 'ab-12 3'
                    // finds a stored 'AB 12-3', but a stored code with other symbols such as '/'
                    // can only be found by stage one or three.
                    var normalizedExact = await db.Products
                        .AsNoTracking()
                        .Include(p => p.Location)
                        .FirstOrDefaultAsync(p =>
                            p.WorkspaceId == workspaceId &&
                            p.IsActive &&
                            (_isPublicMode || p.VendorId == vendorId) &&
                            p.LookupCode != null &&
                            p.LookupCode
                                .Replace("-", "")
                                .Replace(" ", "")
                                .ToUpper() == compactTerm);

                    if (lookupVersion != _lookupVersion) return;

                    if (normalizedExact != null)
                    {
                        ApplyLocationFallback(normalizedExact);
                        Result = normalizedExact;
                        return;
                    }
                }

                // Stage three matches the term as a substring of name, barcode, lookup code,
                // category or subcategory, sorted by name and capped at 25 rows.
                var matches = await db.Products
                    .AsNoTracking()
                    .Include(p => p.Location)
                    .Where(p =>
                        p.WorkspaceId == workspaceId &&
                        (_isPublicMode || p.VendorId == vendorId) &&
                        p.IsActive &&
                        (
                            p.Name.Contains(term) ||
                            (p.Barcode != null && p.Barcode.Contains(term)) ||
                            (p.LookupCode != null && p.LookupCode.Contains(term)) ||
                            (p.Category != null && p.Category.Contains(term)) ||
                            (p.Subcategory != null && p.Subcategory.Contains(term)))
                )
                    .OrderBy(p => p.Name)
                    .Take(25)
                    .ToListAsync();
                if (lookupVersion != _lookupVersion) return;
                Matches = matches;
                // Products without a location show the vendor's default location instead; see
                // ApplyLocationFallback.
                foreach (var match in Matches)
                {
                    ApplyLocationFallback(match);
                }

                // A single hit is selected right away, but it also stays in Matches.
                if (Matches.Count == 1)
                {
                    Result = Matches[0];
                }
            }
            catch (Exception ex)
            {
                // Only the current lookup may report an error, so a stale run's failure does not
                // replace the page's message.
                if (lookupVersion == _lookupVersion) PageError = ex.GetBaseException().Message;
            }
            finally
            {
                if (!_isPublicMode)
                {
                    LoadingState.Hide();
                }
                IsLoading = false;
            }
        }

        /// <summary>
        /// Selecting from the list clears the other matches and any pending photo; the search box
        /// then shows the lookup code, else the barcode, else the name.
        /// </summary>
        private void SelectResult(Product product)
        {
            Result = product;
            Matches.Clear();
            ResetPendingImageState();
            Search = product.LookupCode ?? product.Barcode ?? product.Name;
        }

        /// <summary>
        /// Validates the form, ensures a unique barcode and lookup code, saves the product, and
        /// then looks it up by its barcode so it becomes the selected Result.
        /// </summary>
        private async Task QuickAddProductAsync()
        {
            PageError = null;
            PhotoMessage = null;

            // Public mode never sets _vendorCtx, so quick add always ends here in that mode.
            if (_vendorCtx is null || _vendorCtx.WorkspaceId == Guid.Empty || _vendorCtx.VendorId <= 0)
            {
                PageError = "Vendor context could not be resolved.";
                return;
            }

            var name = (NewName ?? "").Trim();
            var barcode = string.IsNullOrWhiteSpace(NewBarcode) ? null : NewBarcode.Trim();
            var lookupCode = string.IsNullOrWhiteSpace(NewLookupCode) ? null : NewLookupCode.Trim();

            if (string.IsNullOrWhiteSpace(name))
            {
                PageError = "Product name is required.";
                return;
            }

            // Zero is allowed; only negative prices are rejected.
            if (NewPrice < 0)
            {
                PageError = "Price cannot be negative.";
                return;
            }

            IsLoading = true;
            try
            {
                await using var db = await DbFactory.CreateDbContextAsync();

                // Barcode is optional. If blank, generate an internal barcode.
                if (string.IsNullOrWhiteSpace(barcode))
                {
                    // A blank barcode gets a generated one that is unique within the workspace, so
                    // the duplicate check below passes for it.
                    barcode = await GenerateUniqueInternalBarcodeAsync(db);
                }

                // Uniqueness covers the whole workspace, including other vendors' and inactive
                // products, so a barcode used by any of them is refused.
                var barcodeExists = await db.Products.AnyAsync(p =>
                    p.WorkspaceId == _vendorCtx.WorkspaceId &&
                    p.Barcode == barcode);

                if (barcodeExists)
                {
                    PageError = "A product with that barcode already exists.";
                    return;
                }

                if (!string.IsNullOrWhiteSpace(lookupCode))
                {
                    // Same workspace-wide rule as for barcodes, checked only when a lookup code
                    // was entered.
                    var lookupCodeExists = await db.Products.AnyAsync(p =>
                        p.WorkspaceId == _vendorCtx.WorkspaceId &&
                        p.LookupCode == lookupCode);

                    if (lookupCodeExists)
                    {
                        PageError = "A product with that lookup code already exists.";
                        return;
                    }
                }

                // The chosen location is used only if it is one of the vendor's options; otherwise
                // the default is used, which can be null and leave the product without a location.
                var quickAddLocationId =
                    NewLocationId.HasValue && _locationOptions.Any(x => x.Id == NewLocationId.Value)
                        ? NewLocationId
                        : _defaultVendorLocation?.Id;

                // OnHand and QuantityOnHand are both set from the single form value.
                var product = new Product
                {
                    WorkspaceId = _vendorCtx.WorkspaceId,
                    VendorId = _vendorCtx.VendorId,
                    LocationId = quickAddLocationId,
                    Name = name,
                    Barcode = barcode,
                    LookupCode = lookupCode,
                    Category = string.IsNullOrWhiteSpace(NewCategory) ? null : NewCategory.Trim(),
                    Price = NewPrice,
                    OnHand = NewOnHand,
                    QuantityOnHand = NewOnHand,
                    Taxable = NewTaxable,
                    IsActive = true,
                    ShowOnline = true,
                    CreatedUtc = DateTime.UtcNow,
                    UpdatedUtc = DateTime.UtcNow
                };

                db.Products.Add(product);
                await db.SaveChangesAsync();

                // Setting Search to the saved barcode lets LookupAsync's exact stage find the new
                // product, which becomes the selected Result.
                Search = barcode;
                ResetQuickAdd();
                PhotoMessage = "Product added. Barcode: " + barcode;

                await LookupAsync();
            }
            catch (Exception ex)
            {
                PageError = "Unable to add product. " + ex.GetBaseException().Message;
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Restores the form's starting values, including the default location, after a successful
        /// add.
        /// </summary>
        private void ResetQuickAdd()
        {
            NewName = "";
            NewPrice = 0;
            NewOnHand = 1;
            NewBarcode = null;
            NewLookupCode = null;
            NewCategory = null;
            NewTaxable = true;

            NewLocationId = _defaultVendorLocation?.Id;
        }

        /// <summary>
        /// Only fills in a product that has no location; the products were loaded without tracking,
        /// and this code never saves the change.
        /// </summary>
        private void ApplyLocationFallback(Product product)
        {
            if (product.LocationId is null && _defaultVendorLocation != null)
            {
                product.LocationId = _defaultVendorLocation.Id;
                product.Location = _defaultVendorLocation;
            }
        }

        /// <summary>
        /// Asks the internal barcode generator for this workspace's next seed and formats it with
        /// the workspace id.
        /// </summary>
        private async Task<string> GenerateInternalBarcodeAsync(AppDbContext db)
        {
            if (_vendorCtx is null || _vendorCtx.WorkspaceId == Guid.Empty)
                throw new InvalidOperationException("Vendor context could not be resolved.");

            var workspaceId = _vendorCtx.WorkspaceId;

            var seed = await Dorderex.App.Services.InternalBarcodeGenerator
                .GetNextSeedAsync(db, _vendorCtx.WorkspaceId);

            return Dorderex.App.Services.InternalBarcodeGenerator
                .Format(workspaceId, seed);
        }

        /// <summary>
        /// Tries up to maxAttempts candidates (5 by default) and returns the first one no product
        /// in the workspace uses; if all are taken it throws, and quick add shows that as its
        /// error.
        /// </summary>
        private async Task<string> GenerateUniqueInternalBarcodeAsync(AppDbContext db, int maxAttempts = 5)
        {
            for (var attempt = 0; attempt < maxAttempts; attempt++)
            {
                var candidate = await GenerateInternalBarcodeAsync(db);

                var exists = await db.Products
                    .AsNoTracking()
                    .AnyAsync(p =>
                        p.WorkspaceId == _vendorCtx!.WorkspaceId &&
                        p.Barcode == candidate);

                if (!exists)
                {
                    return candidate;
                }
            }

            throw new InvalidOperationException("Unable to generate a unique internal barcode.");
        }

        /// <summary>
        /// Clicks the hidden gallery input through JS, and the selection then reaches
        /// HandlePendingProductImageSelectedAsync.
        /// </summary>
        private async Task OpenVendorLookupGalleryPicker()
        {
            _pendingImageError = null;
            PhotoMessage = null;

            await JS.InvokeVoidAsync("eval", "document.getElementById('vendorLookupGalleryInput')?.click()");
        }

        private async Task OpenVendorLookupCameraPicker()
        {
            _pendingImageError = null;
            PhotoMessage = null;

            // Targets the same input element id as the gallery picker.
            await JS.InvokeVoidAsync("dorderexProductPhotoCapture.startToInput", "vendorLookupGalleryInput");
        }

        /// <summary>
        /// Checks the picked file's type, then prepares it as the pending image with a preview; any
        /// failure clears the pending image and shows the error.
        /// </summary>
        private async Task HandlePendingProductImageSelectedAsync(InputFileChangeEventArgs e)
        {
            _pendingImageError = null;
            PhotoMessage = null;

            var file = e.File;
            if (file is null) return;

            _isPhotoLoading = true;
            // Renders the loading state before the upload work begins, because this handler awaits
            // before it returns.
            await InvokeAsync(StateHasChanged);

            try
            {
                // Takes the extension from the file name, and only when the name has none, maps a
                // known image content type to one.
                var ext = Path.GetExtension(file.Name)?.ToLowerInvariant();
                if (string.IsNullOrWhiteSpace(ext))
                {
                    ext = file.ContentType switch
                    {
                        ProductImageContentType => ProductImageExtension,
                        "image/png" => ".png",
                        "image/webp" => ".webp",
                        _ => ""
                    };
                }

                // A file passes when its extension is allowed or, failing that, its content type
                // starts with image/: 'photo.heic' typed image/heic passes here, while 'notes.txt'
                // typed text/plain is rejected.
                var isImage = file.ContentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase);
                if (string.IsNullOrWhiteSpace(ext) || !AllowedImageExtensions.Contains(ext))
                {
                    if (!isImage)
                    {
                        SetPhotoError("Only JPG, JPEG, PNG, and WEBP images are allowed.");
                        return;
                    }
                }

                await LoadPendingImageFromBrowserFileAsync(file);
            }
            catch (Exception ex)
            {
                _pendingImageFile = null;
                _pendingImagePreviewUrl = null;
                SetPhotoError("Unable to preview image: " + ex.Message);
            }
            finally
            {
                _isPhotoLoading = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task LoadPendingImageFromBrowserFileAsync(IBrowserFile file)
        {
            // Clears the previous pending image first, so a failed preparation leaves nothing
            // pending.
            _pendingImageFile = null;
            _pendingImagePreviewUrl = null;
            _pendingImageError = null;

            // Passes the 2 MB limit, 1600 by 1600 bounds and a fallback name, then keeps the
            // returned preview URL and prepared file.
            var prepared = await Dorderex.UI.Services.BrowserImageUpload.PrepareAsync(
                file,
                MaxImageBytes,
                maxWidth: 1600,
                maxHeight: 1600,
                fallbackName: "product-photo");

            _pendingImagePreviewUrl = prepared.PreviewDataUrl;
            _pendingImageFile = prepared.File;
        }

        /// <summary>
        /// Works only in vendor mode with a selected product, a pending image and a product
        /// barcode. It writes the file, records its URL on the vendor's own product, then clears
        /// the page for the next scan.
        /// </summary>
        private async Task SaveProductPhotoAsync()
        {
            if (_isPublicMode)
            {
                SetPhotoError("Photos can be added from the vendor portal.");
                return;
            }
            if (Result is null || _pendingImageFile is null)
            {
                SetPhotoError("Take or choose a photo before saving.");
                return;
            }

            if (_vendorCtx is null || _vendorCtx.WorkspaceId == Guid.Empty || _vendorCtx.VendorId <= 0)
            {
                SetPhotoError("Vendor context could not be resolved.");
                return;
            }

            // The barcode becomes the stored file name, so a product without one cannot get a
            // photo.
            var barcode = (Result.Barcode ?? "").Trim();
            if (string.IsNullOrWhiteSpace(barcode))
            {
                SetPhotoError("This product needs a barcode before saving a photo.");
                return;
            }

            IsLoading = true;

            try
            {
                await using var db = await DbFactory.CreateDbContextAsync();

                // Reloads the product with tracking, filtered by this vendor, so the update
                // touches only the vendor's own product and not the copy read for display.
                var product = await db.Products
                    .FirstOrDefaultAsync(x =>
                        x.WorkspaceId == _vendorCtx.WorkspaceId &&
                        x.VendorId == _vendorCtx.VendorId &&
                        x.Id == Result.Id);

                if (product is null)
                {
                    SetPhotoError("Product was not found for this vendor.");
                    return;
                }

                var imageUrl = await SavePendingProductImageAsync(
                    product.WorkspaceId,
                    product.Id,
                    barcode,
                    _pendingImageFile);

                product.ImageUrl = imageUrl;
                // The old thumbnail URL is cleared because it no longer matches the new image.
                product.ImageThumbUrl = null;
                product.ImageUpdatedUtc = DateTime.UtcNow;
                product.UpdatedUtc = DateTime.UtcNow;

                await db.SaveChangesAsync();

                Result.ImageUrl = imageUrl;

                ClearPendingImage();

                PhotoMessage = "Product photo saved.";

                // Prepare for the next scanned item.
                Search = "";
                Result = null;
                Matches.Clear();
                HasSearched = false;

                // Refocuses the search box after a 40 ms pause, through the component's
                // dispatcher, ready for the next scan.
                await InvokeAsync(async () =>
                {
                    await Task.Delay(40);
                    await SearchInput.FocusAsync();
                });
            }
            catch (Exception ex)
            {
                SetPhotoError(ex.GetBaseException().Message);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Replaces the product's photo file and returns its root-relative URL, of the form
        /// /uploads/products/{workspace}/{product}/{barcode}{ext}.
        /// </summary>
        private async Task<string> SavePendingProductImageAsync(
            Guid workspaceId,
            int productId,
            string barcode,
            IBrowserFile file)
        {
            var ext = Path.GetExtension(file.Name)?.ToLowerInvariant();

            // Unlike the pick-time check there is no content-type fallback here, so a prepared
            // file whose name lacks an allowed extension is refused at save time.
            if (string.IsNullOrWhiteSpace(ext) || !AllowedImageExtensions.Contains(ext))
            {
                throw new InvalidOperationException("Only JPG, JPEG, PNG, and WEBP images are allowed.");
            }

            var webRoot = Env.WebRootPath;

            if (string.IsNullOrWhiteSpace(webRoot))
            {
                // Falls back to a wwwroot folder under the app's base directory when the host
                // reports no web root.
                webRoot = Path.Combine(AppContext.BaseDirectory, "wwwroot");
            }

            Directory.CreateDirectory(webRoot);

            var folder = Path.Combine(
                webRoot,
                "uploads",
                "products",
                workspaceId.ToString(),
                productId.ToString());

            Directory.CreateDirectory(folder);

            // Deletes every existing file in the product's folder, so it holds only the latest
            // photo even when the barcode or extension changes.
            foreach (var oldFile in Directory.GetFiles(folder))
            {
                File.Delete(oldFile);
            }

            var safeBarcode = SanitizeFileNameBase(barcode);
            var fileName = safeBarcode + ext;
            var fullPath = Path.Combine(folder, fileName);

            // The read is limited to MaxImageBytes, so a larger prepared file throws before
            // anything is written.
            await using var readStream = file.OpenReadStream(MaxImageBytes);
            await using var fileStream = new FileStream(fullPath, FileMode.Create, FileAccess.Write, FileShare.None);
            await readStream.CopyToAsync(fileStream);

            return $"/uploads/products/{workspaceId}/{productId}/{fileName}";
        }

        private void ClearPendingImage()
        {
            _pendingImageFile = null;
            _pendingImagePreviewUrl = null;
            _pendingImageError = null;
            _isPhotoLoading = false;
        }

        private void ResetPendingImageState()
        {
            ClearPendingImage();
            PhotoMessage = null;
        }

        private void SetPhotoError(string message)
        {
            _pendingImageError = message;
            PhotoMessage = message;
        }

        /// <summary>
        /// Trims the value, keeps only letters and digits, and upper-cases them: ' ab-12 3 '
        /// becomes 'AB123'; null or whitespace gives an empty string.
        /// </summary>
        private static string CompactLookupCode(string? value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            var chars = value
                .Trim()
                .Where(ch => char.IsLetterOrDigit(ch))
                .Select(char.ToUpperInvariant)
                .ToArray();

            return new string(chars);
        }
        
        /// <summary>
        /// Builds a file name from the barcode. Characters the OS forbids become '-', as does
        /// anything other than a letter, digit, '-', '.' or '_'. Leading and trailing '-' and '.'
        /// are trimmed, so '12/34 ab' becomes '12-34-ab'. An empty result becomes 'product', and
        /// names are cut to 100 characters.
        /// </summary>
        private static string SanitizeFileNameBase(string value)
        {
            var invalid = Path.GetInvalidFileNameChars();
            var sb = new StringBuilder();

            foreach (var ch in value.Trim())
            {
                if (invalid.Contains(ch))
                {
                    sb.Append('-');
                    continue;
                }

                sb.Append(char.IsLetterOrDigit(ch) || ch == '-' || ch == '.' || ch == '_'
                    ? ch
                    : '-');
            }

            var safe = sb.ToString().Trim('-', '.');

            if (string.IsNullOrWhiteSpace(safe))
            {
                safe = "product";
            }

            return safe.Length <= 100 ? safe : safe[..100];
        }

        /// <summary>
        /// Public visitors go to the public product list, and vendors go to their own product page.
        /// </summary>
        private void GoToVendorProducts()
        {
            if (_isPublicMode)
            {
                Nav.NavigateTo("/products");
                return;
            }

            Nav.NavigateTo("/vendor/products");
        }
    }
}
