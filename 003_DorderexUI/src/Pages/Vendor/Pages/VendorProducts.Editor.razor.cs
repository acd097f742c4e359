/*
 * Lets a vendor manage their own products within a workspace: the product editor, photo handling,
 * a barcode scanner in the browser and a CSV import preview. SaveAsync validates the form fields
 * and checks the plan's product limit. It then derives the item number and lookup code from the
 * chosen location, checks barcodes for duplicates and writes everything with a fresh context from
 * DbFactory. A photo picked through HandlePendingProductImageSelectedAsync is held in the pending
 * image fields until SaveAsync writes it under wwwroot. ConfirmDeleteAsync either deactivates or
 * removes the product held in EditTarget, and OnFileSelected turns an uploaded CSV into preview
 * rows plus overall validation flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using Dorderex.App.Services;
using Dorderex.Core.Services;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Layout.Vendor;
using Dorderex.UI.Services;

using Microsoft.JSInterop;



namespace Dorderex.UI.Pages.Vendor.Pages
{
    public partial class VendorProducts
    {
        /// <summary>
        /// Each guard below sets ProductModalErrorMessage and returns with the editor still open; a
        /// null EditTarget means create, otherwise update.
        /// </summary>
        private async Task SaveAsync()
        {
            // Clears any earlier error so the modal shows only the outcome of this attempt.
            ProductModalErrorMessage = null;

            // Must come first, because _vendorCtx is dereferenced with ! further down.
            if (!await EnsureVendorContextAsync())
            {
                ProductModalErrorMessage = "Vendor context could not be resolved.";
                return;
            }

            if (string.IsNullOrWhiteSpace(EditName))
            {
                ProductModalErrorMessage = "Product name is required.";
                return;
            }

            if (EditLocationId is null)
            {
                // With no location options at all the vendor has nothing to pick, so the message
                // points them to the market owner instead.
                ProductModalErrorMessage = LocationOptions.Count == 0
                    ? "A location is required before products can be saved. Ask the market owner to assign your booth, shelf, wall, or case location."
                    : "Location is required.";
                return;
            }

            try
            {
                await using var db = await DbFactory.CreateDbContextAsync();

                var wid = _vendorCtx!.WorkspaceId;
                var vendorId = _vendorCtx.VendorId;
                var entitlements = await BillingGate.GetEntitlementsAsync(wid);
                var plan = NormalizePlan(entitlements.MonthlyPlan);
                var maxProductsForPlan = GetVendorProductLimit(plan);

                // Only new products are counted against the limit, and only active ones, so edits
                // never hit it and a null limit skips the check; with a limit of 50, 49 active
                // products lets the 50th through while 50 blocks it.
                if (EditTarget is null && maxProductsForPlan.HasValue)
                {
                    var existingProductCount = await db.Products
                        .AsNoTracking()
                        .CountAsync(x =>
                            x.WorkspaceId == wid &&
                            x.VendorId == vendorId &&
                            x.IsActive);

                    if (existingProductCount >= maxProductsForPlan.Value)
                    {
                        ProductModalErrorMessage =
                            $"You have reached the vendor product limit of {maxProductsForPlan.Value:N0} products for this plan.";
                        return;
                    }
                }

                Product entity;
                if (EditTarget is null)
                {
                    // New rows default to taxable; the Add only tracks the row, and nothing is
                    // written until SaveChangesAsync.
                    entity = new Product
                    {
                        WorkspaceId = wid,
                        VendorId = vendorId,
                        Taxable = true,
                        CreatedUtc = DateTime.UtcNow
                    };

                    db.Products.Add(entity);
                }
                else
                {
                    // The match on workspace and vendor keeps a vendor from loading another
                    // vendor's product by id; a miss throws, and the catch at the end shows the
                    // message.
                    var p = await db.Products.FirstOrDefaultAsync(x =>
                        x.Id == EditTarget.Id &&
                        x.WorkspaceId == wid &&
                        x.VendorId == vendorId);

                    entity = p ?? throw new InvalidOperationException("Product not found.");
                }

                string? vendorItemNumber = null;
                string? lookupCode = null;

                var locationId = EditLocationId;
                var youtubeUrl = NormalizeProductVideoUrl(EditYouTubeUrl);
                // Featuring implies showing, so a featured product is always marked ShowOnline
                // even when the show box is unchecked.
                var showOnPublicProfile = EditShowOnVendorWebsite || EditFeaturedOnVendorWebsite;
                var featuredOnPublicProfile = EditFeaturedOnVendorWebsite;

                // The earlier null check means this block always runs here; without it, the item
                // number and lookup code would stay null.
                if (locationId.HasValue)
                {
                    // The location only has to belong to the workspace; archived locations are not
                    // filtered out here.
                    var location = await db.Locations
                        .AsNoTracking()
                        .FirstOrDefaultAsync(x =>
                            x.Id == locationId.Value &&
                            x.WorkspaceId == wid);

                    if (location is null)
                    {
                        ProductModalErrorMessage = "Selected location was not found.";
                        return;
                    }

                    // A blank item number gets the next sequential one for this vendor and
                    // location, such as "004". This also happens when an existing product's number
                    // is cleared in the form.
                    vendorItemNumber = string.IsNullOrWhiteSpace(EditVendorItemNumber)
                        ? await GetNextVendorItemNumberAsync(db, wid, vendorId, locationId.Value)
                        : EditVendorItemNumber.Trim();

                    // The lookup code must be unique across the whole workspace, not just this
                    // vendor; the product being edited is excluded so it does not clash with
                    // itself.
                    lookupCode = VendorTagCode.Build(location.LocationCode, vendorItemNumber);

                    var lookupExists = await db.Products
                        .AsNoTracking()
                        .AnyAsync(x =>
                            x.WorkspaceId == wid &&
                            x.LookupCode == lookupCode &&
                            (EditTarget == null || x.Id != EditTarget.Id));

                    if (lookupExists)
                    {
                        ProductModalErrorMessage = "Lookup code '" + lookupCode + "' is already assigned to another product.";
                        return;
                    }
                }

                // Fields are copied only after the lookups pass. An early return after this point
                // leaves these changes unsaved, because the context is disposed without
                // SaveChangesAsync.
                entity.Name = EditName.Trim();
                entity.Description = string.IsNullOrWhiteSpace(EditDescription) ? null : EditDescription.Trim();
                // Negative price and stock are clamped to zero, and OnHand and QuantityOnHand both
                // receive the same value.
                entity.Price = Math.Max(0, EditPrice);
                entity.OnHand = Math.Max(0, EditOnHand);
                entity.QuantityOnHand = Math.Max(0, EditOnHand);
                entity.IsActive = EditActive;
                entity.Category = NullIfBlank(EditCategory);
                entity.Subcategory = NullIfBlank(EditSubcategory);

                entity.LocationId = locationId;
                entity.VendorItemNumber = vendorItemNumber;
                entity.LookupCode = lookupCode;
                entity.YouTubeUrl = youtubeUrl;
                entity.ShowOnline = showOnPublicProfile;
                entity.IsFeatured = featuredOnPublicProfile;

                // A blank barcode is replaced by one from InternalBarcodeGenerator; a typed one is
                // trimmed and still checked for duplicates below.
                entity.Barcode = string.IsNullOrWhiteSpace(EditBarcode)
                    ? await InternalBarcodeGenerator.GenerateUniqueAsync(db, wid, 20)
                    : EditBarcode.Trim();

                // The duplicate check covers the whole workspace and excludes the product being
                // edited.
                if (!string.IsNullOrWhiteSpace(entity.Barcode))
                {
                    var barcodeExists = await db.Products
                        .AsNoTracking()
                        .AnyAsync(x =>
                            x.WorkspaceId == wid &&
                            x.Barcode == entity.Barcode &&
                            (EditTarget == null || x.Id != EditTarget.Id));

                    if (barcodeExists)
                    {
                        ProductModalErrorMessage = "Barcode '" + entity.Barcode + "' is already assigned to another product.";
                        return;
                    }
                }

                entity.UpdatedUtc = DateTime.UtcNow;

                // The removal flag comes from ClearPendingImage; a newly picked image still wins,
                // because the pending-file block below runs afterwards.
                if (_removeExistingImage)
                {
                    entity.ImageUrl = null;
                }

                // Setting EditTarget matters because SavePendingProductImageAsync reads the
                // product id from EditTarget rather than from entity.
                if (_pendingImageFile is not null)
                {
                    // A new product is saved first, so its id names the image folder.
                    if (EditTarget is null) { await db.SaveChangesAsync(); EditTarget = entity; }
                    var relative = await SavePendingProductImageAsync(_pendingImageFile, entity.Barcode);
                    entity.ImageUrl = relative;
                    entity.ImageUpdatedUtc = DateTime.UtcNow;
                }

                // For a new product with a photo this is the second save, and it stores ImageUrl;
                // otherwise it is the only save.
                await db.SaveChangesAsync();

                // Closes the editor and drops the pending image so a later edit starts clean;
                // reloading refreshes the list.
                ShowEditor = false;
                ResetPendingImageState();
                await LoadAsync();
            }
            catch (Exception ex)
            {
                // Any failure, including the "Product not found." thrown above, is shown in the
                // modal rather than propagated.
                ProductModalErrorMessage = ex.Message;
            }
        }

        /// <summary>
        /// Looks only at non-archived workspace locations. It prefers the vendor's own default
        /// location code, matched case-sensitively, then the BoothNone code, matched
        /// case-insensitively, and otherwise returns null. The sort order decides which row wins
        /// when a code appears more than once.
        /// </summary>
        private async Task<int?> GetDefaultVendorLocationIdAsync(AppDbContext db, Guid workspaceId, int vendorId)
        {
            var locations = await db.Locations
                .AsNoTracking()
                .Where(x => x.WorkspaceId == workspaceId && !x.IsArchived)
                .OrderBy(x => x.SortOrder)
                .ThenBy(x => x.Name)
                .ToListAsync();

            if (locations.Count == 0)
            {
                return null;
            }

            var own = locations.FirstOrDefault(x => x.LocationCode == VendorTagCode.OwnDefaultLocationCode(vendorId));
            if (own is not null) return own.Id;

            var booth000 = locations.FirstOrDefault(x => string.Equals(x.LocationCode, VendorTagCode.BoothNone, StringComparison.OrdinalIgnoreCase));
            if (booth000 is not null) return booth000.Id;

            return null;
        }
        /// <summary>
        /// Returns the trimmed text only when it parses as an absolute http or https URI. Blank,
        /// relative or other-scheme input becomes null, so saving with such input clears the stored
        /// video URL without an error.
        /// </summary>
        private static string? NormalizeProductVideoUrl(string? url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return null;
            }

            url = url.Trim();

            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                return null;
            }

            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            {
                return null;
            }

            return url;
        }

        /// <summary>
        /// Products that appear in sale items are deactivated instead of removed, so the sale rows
        /// keep a valid product. Products without sales are deleted along with their image folder.
        /// </summary>
        private async Task ConfirmDeleteAsync()
        {
            if (EditTarget is null)
            {
                return;
            }

            ProductModalErrorMessage = null;

            try
            {
                if (!await EnsureVendorContextAsync())
                {
                    ProductModalErrorMessage = "Vendor context could not be resolved.";
                    return;
                }

                await using var db = await DbFactory.CreateDbContextAsync();
                var wid = _vendorCtx!.WorkspaceId;
                var vendorId = _vendorCtx.VendorId;

                var entity = await db.Products
                    .FirstOrDefaultAsync(x =>
                        x.Id == EditTarget.Id &&
                        x.WorkspaceId == wid &&
                        x.VendorId == vendorId);

                if (entity is null)
                {
                    ProductModalErrorMessage = "Product not found.";
                    return;
                }

                // The product id comes from the scoped lookup above, so this check needs no
                // workspace filter of its own.
                var hasSales = await db.SaleItems
                    .AsNoTracking()
                    .AnyAsync(x => x.ProductId == entity.Id);

                // A deactivated product no longer counts toward the plan limit in SaveAsync,
                // because that count includes only active products.
                if (hasSales)
                {
                    entity.IsActive = false;
                    entity.UpdatedUtc = DateTime.UtcNow;

                    await db.SaveChangesAsync();

                    ShowDelete = false;
                    EditTarget = null;
                    await LoadAsync();
                    return;
                }

                // The folder is removed only after the database delete succeeds, so a failed
                // delete leaves the images in place.
                db.Products.Remove(entity);

                await db.SaveChangesAsync();

                // This root and the folder path must match SavePendingProductImageAsync, or the
                // cleanup would miss the stored images.
                var stageContentRoot = Env.WebRootPath;
                if (string.IsNullOrWhiteSpace(stageContentRoot))
                {
                    stageContentRoot = Path.Combine(AppContext.BaseDirectory, "wwwroot");
                }

                var productImageFolder = Path.Combine(stageContentRoot, "uploads", "products", wid.ToString(), entity.Id.ToString());
                if (Directory.Exists(productImageFolder))
                {
                    Directory.Delete(productImageFolder, true);
                }

                ShowDelete = false;
                EditTarget = null;
                await LoadAsync();
            }
            catch (DbUpdateException ex)
            {
                // The innermost exception usually carries the database provider's own text, such
                // as a constraint failure.
                var msg = ex.GetBaseException()?.Message ?? ex.InnerException?.Message ?? ex.Message;
                ProductModalErrorMessage = "Delete failed: " + msg;
            }
            catch (Exception ex)
            {
                ProductModalErrorMessage = "Delete failed: " + ex.Message;
            }
        }

        /// <summary>
        /// Takes the largest numeric item number among this vendor's products at the location,
        /// inactive ones included, adds one and pads it to three digits. For example, "001", "007",
        /// "A12" and null give "008"; non-numeric values are ignored. D3 is a minimum width, so 999
        /// is followed by "1000".
        /// </summary>
        private async Task<string> GetNextVendorItemNumberAsync(AppDbContext db, Guid workspaceId, int vendorId, int locationId)
        {
            var existing = await db.Products
                .AsNoTracking()
                .Where(x => x.WorkspaceId == workspaceId && x.VendorId == vendorId && x.LocationId == locationId)
                .Select(x => x.VendorItemNumber)
                .ToListAsync();

            var max = 0;
            foreach (var value in existing)
            {
                if (!string.IsNullOrWhiteSpace(value) && int.TryParse(value, out var parsed) && parsed > max)
                {
                    max = parsed;
                }
            }

            return (max + 1).ToString("D3");
        }

        /// <summary>
        /// Turns blank input into null and trims everything else, so empty category fields are
        /// stored as null.
        /// </summary>
        private static string? NullIfBlank(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

        private async Task HandlePendingProductImageSelectedAsync(InputFileChangeEventArgs e)
        {
            _pendingImageError = null;

            var file = e.File;
            if (file is null)
            {
                return;
            }

            _isPhotoLoading = true;
            // Renders the loading state before the potentially slow preparation starts.
            await InvokeAsync(StateHasChanged);

            try
            {
                var extension = Path.GetExtension(file.Name)?.ToLowerInvariant();
                if (string.IsNullOrWhiteSpace(extension))
                {
                    extension = file.ContentType switch
                    {
                        ProductImageContentType => ProductImageExtension,
                        "image/png" => ".png",
                        "image/webp" => ".webp",
                        _ => string.Empty
                    };
                }

                var isImageContentType = file.ContentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase);

                if (string.IsNullOrWhiteSpace(extension) || !AllowedImageExtensions.Contains(extension))
                {
                    if (!isImageContentType)
                    {
                        _pendingImageError = "Only JPG, JPEG, PNG, and WEBP images are allowed.";
                        return;
                    }
                }

                await LoadPendingImageFromBrowserFileAsync(file);
            }
            catch (Exception ex)
            {
                // A failure drops any pending file, so a stale preview can never be saved.
                _pendingImageFile = null;
                _pendingImagePreviewUrl = null;
                _pendingImageError = "Unable to preview image: " + ex.Message;
            }
            finally
            {
                // Runs on every path, including the early rejection return, so the loading
                // indicator always clears.
                _isPhotoLoading = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Only marks the stored image for removal; nothing changes in storage until SaveAsync
        /// runs.
        /// </summary>
        private void ClearPendingImage()
        {
            _pendingImageFile = null;
            _pendingImagePreviewUrl = null;
            _pendingImageError = null;
            _removeExistingImage = true;
        }

        /// <summary>
        /// Requires _vendorCtx and an EditTarget with a database id. It writes to
        /// uploads/products/{workspace}/{product}/{ticks}-{name}.jpg and returns the matching web
        /// path that SaveAsync stores in ImageUrl. The ticks prefix keeps each upload's name
        /// distinct, and earlier files in the folder are left in place.
        /// </summary>
        private async Task<string> SavePendingProductImageAsync(IBrowserFile file, string? barcode)
        {
            var stageContentRoot = Env.WebRootPath;
            if (string.IsNullOrWhiteSpace(stageContentRoot))
            {
                stageContentRoot = Path.Combine(AppContext.BaseDirectory, "wwwroot");
            }

            var folder = Path.Combine(stageContentRoot, "uploads", "products", _vendorCtx!.WorkspaceId.ToString(), EditTarget!.Id.ToString());
            Directory.CreateDirectory(folder);

            var safeNameBase = SanitizeFileNameBase(Path.GetFileNameWithoutExtension(file.Name));
            // The name falls back to the product id when sanitizing leaves nothing, and the
            // extension is always .jpg.
            var fileName = $"{DateTime.UtcNow.Ticks}-{(string.IsNullOrWhiteSpace(safeNameBase) ? EditTarget.Id.ToString() : safeNameBase)}.jpg";
            var fullPath = Path.Combine(folder, fileName);

            // A file larger than MaxImageBytes makes the stream throw, and SaveAsync's catch
            // reports it.
            await using var source = file.OpenReadStream(MaxImageBytes);
            await using (var destination = File.Create(fullPath))
            {
                await source.CopyToAsync(destination);
            }

            var relative = $"/uploads/products/{_vendorCtx.WorkspaceId}/{EditTarget.Id}/{fileName}".Replace("\\", "/");
            return relative;
        }

        /// <summary>
        /// Clicks the hidden input with id csvUpload, whose change event reaches OnFileSelected.
        /// </summary>
        private async Task TriggerFileUpload()
        {
            await JS.InvokeVoidAsync("eval", "document.getElementById('csvUpload').click()");
        }

        /// <summary>
        /// Resets the preview state, reads up to 10 MB and treats the first non-blank line as the
        /// header. Missing Name or Price headers, or an unsupported column count, make the whole
        /// file invalid, but every row is still parsed for the preview.
        /// </summary>
        private async Task OnFileSelected(InputFileChangeEventArgs e)
        {
            SelectedFile = e.File;
            CsvPreview.Clear();
            CsvValidation = new CsvValidationState();
            CsvStatusMessage = null;

            if (SelectedFile == null)
            {
                return;
            }

            try
            {
                using var reader = new StreamReader(SelectedFile.OpenReadStream(10 * 1024 * 1024));
                var content = await reader.ReadToEndAsync();
                // Each physical line is one record; ParseCsvLine handles quotes only within a
                // single line.
                var lines = content
                    .Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => x.Trim().TrimEnd('\r'))
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .ToList();

                if (lines.Count == 0)
                {
                    CsvStatusMessage = "CSV file is empty.";
                    return;
                }

                var header = ParseCsvLine(lines[0]).ToArray();
                var headerMap = BuildHeaderMap(header);

                // The first line is always taken as the header, so this flag is true whenever any
                // line exists.
                CsvValidation.HasHeader = true;
                CsvValidation.HasValidColumnCount =
                    header.Length == 3 ||
                    header.Length == 4 ||
                    header.Length == 5 ||
                    header.Length == 7;
                CsvValidation.HasNameColumn = headerMap.ContainsKey("Name");
                CsvValidation.HasPriceColumn = headerMap.ContainsKey("Price");

                if (!CsvValidation.HasValidColumnCount)
                {
                    CsvStatusMessage = "CSV loaded, but the column count is not supported. Use 3, 4, 5, or 7 columns.";
                }

                var rowNumber = 1;
                foreach (var line in lines.Skip(1))
                {
                    rowNumber++;
                    var parts = ParseCsvLine(line).ToArray();

                    // When a header name is absent, these columns fall back to fixed positions 0
                    // to 4. OnHand and IsActive have no fallback and are read only when the header
                    // names them, so a header "Price,Name" reads Price from column 0.
                    var name = GetCol(parts, headerMap, "Name", 0);
                    var barcode = GetCol(parts, headerMap, "Barcode", 1);
                    var priceRaw = GetCol(parts, headerMap, "Price", 2);
                    var category = GetCol(parts, headerMap, "Category", 3);
                    var subcategory = GetCol(parts, headerMap, "Subcategory", 4);

                    var onHandRaw = GetCol(parts, headerMap, "OnHand", -1);
                    var isActiveRaw = GetCol(parts, headerMap, "IsActive", -1);

                    var previewRow = new ProductCsvImportRowPreview
                    {
                        RowNumber = rowNumber,
                        Name = name,
                        Barcode = barcode,
                        Category = category,
                        Subcategory = subcategory,
                        IsActive = true,
                        IsValid = true
                    };

                    // Later checks overwrite Error, so a row with several problems keeps only the
                    // last message while IsValid stays false.
                    if (string.IsNullOrWhiteSpace(previewRow.Name))
                    {
                        previewRow.IsValid = false;
                        previewRow.Error = $"Row {rowNumber}: Missing product name";
                    }

                    // decimal.TryParse uses the current culture, and an empty price counts as
                    // invalid.
                    if (!decimal.TryParse(priceRaw, out var price))
                    {
                        previewRow.IsValid = false;
                        previewRow.Error = $"Row {rowNumber}: Invalid price '{priceRaw}' for '{previewRow.Name}'";
                        CsvValidation.InvalidPriceCount++;
                    }
                    else
                    {
                        previewRow.Price = Math.Max(0, price);
                    }

                    if (!string.IsNullOrWhiteSpace(onHandRaw))
                    {
                        if (int.TryParse(onHandRaw, out var onHand))
                        {
                            previewRow.OnHand = Math.Max(0, onHand);
                        }
                        else
                        {
                            previewRow.IsValid = false;
                            previewRow.Error = $"Row {rowNumber}: Invalid OnHand '{onHandRaw}' for '{previewRow.Name}'";
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(isActiveRaw))
                    {
                        // bool.TryParse accepts true or false in any case; otherwise only the
                        // exact strings "1", "yes" and "y" mean true. For example, "Yes" fails
                        // both tests and gives false.
                        previewRow.IsActive =
                            bool.TryParse(isActiveRaw, out var isActive) ? isActive :
                            (isActiveRaw == "1" || isActiveRaw == "yes" || isActiveRaw == "y");
                    }

                    if (!previewRow.IsValid)
                    {
                        CsvValidation.InvalidRows++;
                    }

                    CsvPreview.Add(previewRow);
                }

                // The file counts as valid only when the header checks pass and not a single row
                // failed.
                CsvValidation.IsValid =
                    CsvValidation.HasHeader &&
                    CsvValidation.HasValidColumnCount &&
                    CsvValidation.HasNameColumn &&
                    CsvValidation.HasPriceColumn &&
                    CsvValidation.InvalidRows == 0;

                CsvStatusMessage = CsvValidation.IsValid
                    ? $"CSV loaded successfully. {CsvPreview.Count:N0} rows ready to review."
                    : "CSV loaded, but some rows need attention.";
            }
            catch (Exception ex)
            {
                CsvStatusMessage = "CSV import failed. " + ex.GetBaseException().Message;
            }
        }

        /// <summary>
        /// Keys are trimmed, stripped of quotes and compared without regard to case; blank headers
        /// are skipped and the first of any duplicate names wins.
        /// </summary>
        private static Dictionary<string, int> BuildHeaderMap(string[] header)
        {
            var map = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            for (var i = 0; i < header.Length; i++)
            {
                var name = (header[i] ?? string.Empty).Trim().Trim('"');
                if (!string.IsNullOrWhiteSpace(name) && !map.ContainsKey(name))
                {
                    map[name] = i;
                }
            }

            return map;
        }

        /// <summary>
        /// Prefers the column the header names, then the fallback position, then an empty string.
        /// When the header index lies beyond a short row, the fallback position can supply a
        /// different column.
        /// </summary>
        private static string GetCol(string[] parts, Dictionary<string, int> headerMap, string name, int fallbackIndex)
        {
            if (headerMap.TryGetValue(name, out var idx) && idx >= 0 && idx < parts.Length)
            {
                return parts[idx].Trim();
            }

            if (fallbackIndex >= 0 && fallbackIndex < parts.Length)
            {
                return parts[fallbackIndex].Trim();
            }

            return string.Empty;
        }

        /// <summary>
        /// A quote toggles quoted mode and is not kept; a doubled quote inside quotes yields one
        /// quote character. `"Mug, large",12.50` gives "Mug, large" and "12.50". Fields are
        /// trimmed, and a trailing comma adds an empty last field.
        /// </summary>
        private static List<string> ParseCsvLine(string line)
        {
            var result = new List<string>();
            var current = new StringBuilder();
            var inQuotes = false;

            for (var i = 0; i < line.Length; i++)
            {
                var ch = line[i];

                if (ch == '"')
                {
                    if (inQuotes && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        current.Append('"');
                        i++;
                        continue;
                    }

                    inQuotes = !inQuotes;
                    continue;
                }

                if (ch == ',' && !inQuotes)
                {
                    result.Add(current.ToString().Trim());
                    current.Clear();
                    continue;
                }

                current.Append(ch);
            }

            result.Add(current.ToString().Trim());
            return result;
        }

        /// <summary>
        /// Passes the gallery input's id, so camera and gallery both target the same input element.
        /// </summary>
        private async Task OpenCameraPicker()
        {
            _pendingImageError = null;
            await JS.InvokeVoidAsync("dorderexProductPhotoCapture.startToInput", "vendorGalleryInput");
        }

        private async Task OpenGalleryPicker()
        {
            _pendingImageError = null;
            await JS.InvokeVoidAsync("eval", "document.getElementById('vendorGalleryInput')?.click()");
        }

        /// <summary>
        /// A null or blank scan result leaves the current barcode untouched; script and scan
        /// failures are shown in the modal.
        /// </summary>
        private async Task ScanBarcodeIntoEditorAsync()
        {
            try
            {
                ProductModalErrorMessage = null;
                await EnsureProductBarcodeScannerAsync();
                var scanned = await JS.InvokeAsync<string?>("dorderexProductBarcodeScanner.scan");
                if (!string.IsNullOrWhiteSpace(scanned))
                {
                    EditBarcode = scanned.Trim();
                }
            }
            catch (Exception ex)
            {
                ProductModalErrorMessage = "Barcode scan failed: " + ex.Message;
            }
        }

        /// <summary>
        /// When the scanner global is missing, it injects a script tag, trying an absolute and then
        /// a relative path. A timestamp query defeats caching, and any earlier tag is removed
        /// first. The promise resolves once scan is registered, otherwise tries the next path, and
        /// rejects when none remain; the final check throws if the scanner is still absent.
        /// </summary>
        private async Task EnsureProductBarcodeScannerAsync()
        {
            var exists = await JS.InvokeAsync<bool>("eval", "!!(window.dorderexProductBarcodeScanner && window.dorderexProductBarcodeScanner.scan)");
            if (exists)
            {
                return;
            }

            await JS.InvokeAsync<object>(
                "eval",
                "new Promise((resolve, reject) => {" +
                "const urls = ['/_content/Dorderex.UI/js/barcode.js', '_content/Dorderex.UI/js/barcode.js'];" +
                "let index = 0;" +
                "const tryNext = () => {" +
                "if (index >= urls.length) { reject(new Error('Could not load barcode scanner script from published static assets.')); return; }" +
                "const existing = document.querySelector('script[data-dorderex-product-barcode-scanner]');" +
                "if (existing) existing.remove();" +
                "const script = document.createElement('script');" +
                "script.src = urls[index++] + '?v=' + Date.now();" +
                "script.dataset.dorderexProductBarcodeScanner = 'true';" +
                "script.onload = () => window.dorderexProductBarcodeScanner && window.dorderexProductBarcodeScanner.scan ? resolve(true) : tryNext();" +
                "script.onerror = tryNext;" +
                "document.body.appendChild(script);" +
                "};" +
                "tryNext();" +
                "})");

            exists = await JS.InvokeAsync<bool>("eval", "!!(window.dorderexProductBarcodeScanner && window.dorderexProductBarcodeScanner.scan)");
            if (!exists) throw new InvalidOperationException("Barcode scanner script loaded, but the scanner was not registered.");
        }

        /// <summary>
        /// State is cleared first, so a failed preparation leaves nothing pending. The removal flag
        /// is reset and the file is stored only after PrepareAsync succeeds.
        /// </summary>
        private async Task LoadPendingImageFromBrowserFileAsync(IBrowserFile file)
        {
            _pendingImageFile = null;
            _pendingImagePreviewUrl = null;
            _pendingImageError = null;
            _isPhotoLoading = false;

            var upload = await BrowserImageUpload.PrepareAsync(file, MaxImageBytes, 1600, 1600, "product-photo");
            _removeExistingImage = false;
            _pendingImagePreviewUrl = upload.PreviewDataUrl;
            _pendingImageFile = upload.File;
        }
        /// <summary>
        /// Replaces every character other than letters, digits, '-', '.' and '_' with '-', trims
        /// '-' and '.' from both ends and caps the result at 100 characters. For example, "My Photo
        /// (1)" becomes "My-Photo--1".
        /// </summary>
        private static string SanitizeFileNameBase(string value)
        {
            var invalid = Path.GetInvalidFileNameChars();
            var builder = new StringBuilder();

            foreach (var ch in value.Trim())
            {
                builder.Append(invalid.Contains(ch) ? '-' : char.IsLetterOrDigit(ch) || ch is '-' or '.' or '_' ? ch : '-');
            }

            var sanitized = builder.ToString().Trim('-', '.');
            return sanitized.Length > 100 ? sanitized[..100] : sanitized;
        }
        private void DownloadCsvTemplate()
        {
            // forceLoad makes the browser request the file from the server instead of letting the
            // client router handle the path.
            Nav.NavigateTo("/csv/vendor-products-template.csv", forceLoad: true);
        }
    }
}
