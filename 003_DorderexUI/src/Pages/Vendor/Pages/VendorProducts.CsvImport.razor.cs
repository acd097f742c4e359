/*
 * Imports products into the vendor's catalog from a CSV file that has already been parsed into
 * preview rows and validated. ImportCsvAsync runs only when the vendor context resolves, the
 * preview has rows and CsvValidation.IsValid is true. It then checks the plan's product limit and
 * removes barcode and lookup-code duplicates against the workspace. It adds every accepted row in
 * one database context and commits them with a single SaveChangesAsync. After a successful save it
 * clears the preview, validation state and selected file, then calls LoadAsync. The nested classes
 * hold preview and validation data, wrap uploaded bytes as a browser file, and set the page's
 * interactive server render mode.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Dorderex.App.Services;
using Dorderex.Data.Entities;
using Dorderex.Core.Labels;
using Dorderex.Core.Services;
using Dorderex.UI.Layout.Vendor;
using Dorderex.UI.Services;
using Dorderex.Data;

namespace Dorderex.UI.Pages.Vendor.Pages;

[VendorProducts.InteractiveServerRenderMode]
public partial class VendorProducts : ComponentBase
{
    [Inject] private IWebHostEnvironment Env { get; set; } = default!;
    [Inject] private IBillingGate BillingGate { get; set; } = default!;
    [Inject] private VendorLoadingState LoadingState { get; set; } = null!;
    [Inject] private PageTitleService TitleService { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private VendorPortalContextService VendorPortalContext { get; set; } = null!;
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;

    private readonly HashSet<int> SelectedProductIds = new();
    private readonly Dictionary<int, int> _labelCopies = new();
    private int DefaultCopies = 1;

    private string EditYouTubeUrl = "";
    private BarcodeLabelOptions LabelOptions = new()
    {
        LabelWidthIn = 2.0m,
        LabelHeightIn = 1.0m,
        Columns = 3,
        GapIn = 0.10m,
        ShowName = true,
        ShowPrice = true,
        BarcodeHeightPx = 42,
        FontSizePx = 10
    };

    private List<Product> All = new();
    private List<Product> Filtered = new();
    private List<Product> PageItems = new();
    private List<Location> LocationOptions = new();

    private bool IsLoading = true;

    private string Search = "";
    private string Sort = "name";
    private string CategoryFilter = "";
    private string SubcategoryFilter = "";
    private string LocationFilter = "";
    private string StatusFilter = "";
    private string FeaturedFilter = "";
    private string OnlineFilter = "";
    private int Page = 1;

    private string EditName = "";
    private string EditDescription = "";
    private string EditBarcode = "";
    private bool EditActive = true;
    private string EditCategory = "";
    private string EditSubcategory = "";
    private string EditVendorItemNumber = "";

    private List<ProductCsvImportRowPreview> CsvPreview = new();
    private CsvValidationState CsvValidation = new();
    private List<string> CategoryOptions = new();
    private List<string> SubcategoryOptions = new();
    private List<string> AllSubcategoryOptions = new();

    private string CurrentPlan = "";

    private static readonly string[] AllowedImageExtensions = { ".jpg", ".jpeg", ".png", ".webp" };

    /// <summary>
    /// Wraps a byte array as an IBrowserFile so content already in memory can be passed where a
    /// browser upload is expected; LastModified is the construction time, not the file's own
    /// timestamp.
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

        /// <summary>
        /// Checks the declared Size, not the array length, against the limit, which defaults to
        /// 512,000 bytes; a 600,000-byte file read with the default throws IOException. Each call
        /// returns a fresh MemoryStream over the same array, so the content can be read more than
        /// once.
        /// </summary>
        public Stream OpenReadStream(long maxAllowedSize = 512_000, CancellationToken cancellationToken = default)
        {
            if (Size > maxAllowedSize)
                throw new IOException($"File size {Size} exceeds the allowed size of {maxAllowedSize} bytes.");

            return new MemoryStream(_bytes);
        }
    }

    /// <summary>
    /// One parsed CSV row shown before import; ImportCsvAsync uses only rows whose IsValid is true,
    /// and RowNumber and Error are for display.
    /// </summary>
    private sealed class ProductCsvImportRowPreview
    {
        public int RowNumber { get; set; }
        public string Name { get; set; } = "";
        public string Barcode { get; set; } = "";
        public string Category { get; set; } = "";
        public string Subcategory { get; set; } = "";
        public decimal Price { get; set; }
        public int OnHand { get; set; }
        public bool IsActive { get; set; }
        public bool IsValid { get; set; }
        public string Error { get; set; } = "";
    }

    /// <summary>
    /// Summary of the CSV checks; ImportCsvAsync reads only IsValid, and the other flags and counts
    /// explain why that is false.
    /// </summary>
    private sealed class CsvValidationState
    {
        public bool HasHeader { get; set; }
        public bool HasValidColumnCount { get; set; }
        public bool HasNameColumn { get; set; }
        public bool HasPriceColumn { get; set; }
        public int InvalidPriceCount { get; set; }
        public int InvalidRows { get; set; }
        public bool IsValid { get; set; }
    }

    /// <summary>
    /// Applies the interactive server render mode through the attribute placed on VendorProducts.
    /// </summary>
    private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }

    /// <summary>
    /// The guards run in order and each writes its own CsvStatusMessage and returns before any
    /// database work.
    /// </summary>
    private async Task ImportCsvAsync()
    {
        if (!await EnsureVendorContextAsync())
        {
            CsvStatusMessage = "Vendor context could not be resolved.";
            return;
        }

        if (!CsvPreview.Any())
        {
            CsvStatusMessage = "Load a CSV file first.";
            return;
        }

        // The whole file is refused when validation fails, even though rows are also filtered one
        // by one below.
        if (!CsvValidation.IsValid)
        {
            CsvStatusMessage = "Fix CSV issues before importing.";
            return;
        }

        // Set only after the guards and inside the try, so the finally block clears it on every
        // path, including the early returns below.
        IsImportingCsv = true;
        CsvStatusMessage = null;

        try
        {
            // All new products are added to this one context and committed together at the end, so
            // an exception before that point saves none of them.
            await using var db = await DbFactory.CreateDbContextAsync();

            var wid = _vendorCtx.WorkspaceId;
            var vendorId = _vendorCtx.VendorId;
            var ent = await BillingGate.GetEntitlementsAsync(wid);
            var plan = NormalizePlan(ent.MonthlyPlan);
            // A null limit means the plan has no cap, and the slot check below is skipped.
            var limit = GetVendorProductLimit(plan);

            var validRows = CsvPreview.Where(x => x.IsValid).ToList();
            if (validRows.Count == 0)
            {
                CsvStatusMessage = "No valid rows were found to import.";
                return;
            }

            // Only active products of this vendor count toward the limit, while barcode uniqueness
            // below spans the whole workspace.
            var currentProductCount = await db.Products
                .AsNoTracking()
                .CountAsync(x => x.WorkspaceId == wid && x.VendorId == vendorId && x.IsActive);

            if (limit is not null)
            {
                // The check is all or nothing. With a limit of 50 and 47 active products, 3 slots
                // remain, so 5 valid rows are refused outright. With 52 active products, Math.Max
                // gives 0 and the import is blocked.
                var remainingSlots = Math.Max(0, limit.Value - currentProductCount);

                if (remainingSlots <= 0)
                {
                    CsvStatusMessage = "Import blocked. This vendor has reached the product limit for the current plan.";
                    return;
                }

                if (validRows.Count > remainingSlots)
                {
                    CsvStatusMessage =
                        $"This import has {validRows.Count:N0} valid products, but this vendor only has room for {remainingSlots:N0} more product(s) on this plan.";
                    return;
                }
            }

            var existingBarcodes = await db.Products
                .AsNoTracking()
                .Where(p => p.WorkspaceId == wid &&
                            p.Barcode != null &&
                            p.Barcode != "")
                .Select(p => p.Barcode!)
                .ToListAsync();

            // Trimmed and compared case-insensitively, so "ab12 " in the database blocks "AB12" in
            // the file.
            var seenBarcodes = new HashSet<string>(
                existingBarcodes.Select(x => x.Trim()),
                StringComparer.OrdinalIgnoreCase);

            var existingLookupCodes = await db.Products
                .AsNoTracking()
                .Where(p => p.WorkspaceId == wid &&
                            p.LookupCode != null &&
                            p.LookupCode != "")
                .Select(p => p.LookupCode!)
                .ToListAsync();

            var seenLookupCodes = new HashSet<string>(
                existingLookupCodes.Select(x => x.Trim()),
                StringComparer.OrdinalIgnoreCase);

            Location? selectedLocation = null;
            // A location is optional; when one is chosen it must belong to this workspace and be
            // active, otherwise nothing is imported.
            if (CsvImportLocationId is not null)
            {
                selectedLocation = await db.Locations
                    .AsNoTracking()
                    .FirstOrDefaultAsync(x =>
                        x.Id == CsvImportLocationId.Value &&
                        x.WorkspaceId == wid &&
                        x.IsActive);

                if (selectedLocation is null)
                {
                    CsvStatusMessage = "Selected location was not found or is inactive.";
                    return;
                }
            }

            // The seed is read once, then advanced locally for every generated barcode; the while
            // loop skips any generated value already taken.
            _importBarcodeSeed = await InternalBarcodeGenerator.GetNextSeedAsync(db, wid);
            var imported = 0;
            var skippedDuplicates = 0;
            var skippedInvalid = 0;
            var nextItemNumber = 0;

            foreach (var row in validRows)
            {
                // Surrounding quotes are stripped after trimming, so a name of only quotes becomes
                // empty and counts as invalid rather than duplicate.
                var name = (row.Name ?? "").Trim().Trim('"');
                if (string.IsNullOrWhiteSpace(name))
                {
                    skippedInvalid++;
                    continue;
                }

                string barcode;
                if (!string.IsNullOrWhiteSpace(row.Barcode))
                {
                    barcode = row.Barcode.Trim();
                    // Add returns false when the barcode exists in the workspace or appeared
                    // earlier in this file, so the later row is skipped as a duplicate.
                    if (!seenBarcodes.Add(barcode))
                    {
                        skippedDuplicates++;
                        continue;
                    }
                }
                else
                {
                    barcode = InternalBarcodeGenerator.Format(wid, _importBarcodeSeed++);
                    while (!seenBarcodes.Add(barcode))
                        barcode = InternalBarcodeGenerator.Format(wid, _importBarcodeSeed++);
                }

                var category = NullIfBlank(row.Category);
                var subcategory = NullIfBlank(row.Subcategory);

                string? vendorItemNumber = null;
                string? lookupCode = null;
                if (selectedLocation is not null)
                {
                    // The next item number is fetched once, on the first row that needs it, then
                    // incremented in memory. "D3" pads 7 to "007", while 1000 stays "1000". A
                    // number is used up even when its lookup code turns out to be a duplicate and
                    // the row is skipped.
                    if (nextItemNumber == 0) nextItemNumber = int.Parse(await GetNextVendorItemNumberAsync(db, wid, vendorId, selectedLocation.Id));
                    vendorItemNumber = (nextItemNumber++).ToString("D3");
                    lookupCode = VendorTagCode.Build(selectedLocation.LocationCode, vendorItemNumber);
                    if (!seenLookupCodes.Add(lookupCode))
                    {
                        skippedDuplicates++;
                        continue;
                    }
                }

                // A negative on-hand value is stored as zero, and a negative price is likewise
                // raised to zero.
                var initialQty = Math.Max(0, row.OnHand);
                var entity = new Product
                {
                    WorkspaceId = wid,
                    VendorId = vendorId,
                    Name = name,
                    Barcode = barcode,
                    Price = Math.Max(0m, row.Price),
                    Category = category,
                    Subcategory = subcategory,
                    OnHand = initialQty,
                    QuantityOnHand = initialQty,
                    IsActive = row.IsActive,
                    ShowOnline = true,
                    Taxable = true,
                    LocationId = selectedLocation?.Id,
                    VendorItemNumber = vendorItemNumber,
                    LookupCode = lookupCode,
                    CreatedUtc = DateTime.UtcNow,
                    UpdatedUtc = DateTime.UtcNow
                };

                db.Products.Add(entity);
                imported++;
            }

            // Single commit for the whole batch; nothing added above reaches the database before
            // this call.
            await db.SaveChangesAsync();

            CsvStatusMessage = $"Import complete. Imported {imported:N0} products. Skipped {skippedDuplicates:N0} duplicates.";
            if (skippedInvalid > 0)
                CsvStatusMessage += $" Skipped {skippedInvalid:N0} invalid rows.";

            // The preview is cleared only after a successful save, so importing again requires
            // loading a file again.
            CsvPreview.Clear();
            CsvValidation = new CsvValidationState();
            SelectedFile = null;

            await LoadAsync();
        }
        catch (Exception ex)
        {
            // GetBaseException surfaces the innermost error, such as a database exception wrapped
            // by Entity Framework, instead of the outer wrapper's message.
            CsvStatusMessage = "CSV import failed. " + ex.GetBaseException().Message;
        }
        finally
        {
            IsImportingCsv = false;
        }
    }
}
