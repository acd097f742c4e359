/*
 * Runs the vendor products page: search, the product detail and pricing editor modals, the product
 * form with image upload, CSV bulk import, and the bulk and single-product price recalculation.
 * Detail and pricing editor both load an untracked copy of the product and edit a cloned
 * pricingDraft that they share, while saves reload a tracked entity from Db and write to it. Every
 * modal close adds its key to closingModals and renders, waits 200 ms, then clears state.
 * setModalOpen tells the browser whether a modal is still open. The CSV import and the product
 * save each use their own DorderexNetContext on a thread-pool task.
 */
using System.Data;
using System.Globalization;
using System.Linq.Expressions;
using System.Security.Claims;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.QuickGrid;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Dorderex.Entities.Identity;
using Dorderex.UI.Layout.Vendor;
using VendorEntity = Dorderex.Entities.Vendor;
using Dorderex.Core.Constants;
using Dorderex.Data;
using Dorderex.Data.Models.Identity;

namespace Dorderex.UI.Pages.Vendor.Pages;

[Authorize]
[Layout(typeof(VendorLayout))]
[Route("/vendor/products")]
public partial class VendorProducts:ComponentBase
{

    /// <summary>
    /// Scopes the lookup, duplicate-check and recalculation queries in this file to one vendor's
    /// rows.
    /// </summary>
    private int VendorID { get; set; }

    /// <summary>
    /// Tracks typing only: both search fields follow the input, but the grid is not reloaded until
    /// Enter or clear.
    /// </summary>
    private void HandleProductSearchChange(ChangeEventArgs e)
    {
        var value = e.Value?.ToString() ?? "";
        productsSearch = value;
        productsSearchCached = value;
    }

    /// <summary>
    /// Any key other than Enter is ignored. On Enter the cached text becomes the active search, a
    /// non-blank term goes to the recent list, and the grid reloads.
    /// </summary>
    private async Task HandleProductsSearchKeyUp(KeyboardEventArgs e)
    {
        if (e.Key != "Enter")
            return;

        var value = productsSearchCached ?? "";
        productsSearch = value;
        if (!string.IsNullOrWhiteSpace(productsSearch))
            PushRecentSearch(productsRecentSearches, productsSearch);
        if (productsGrid != null)
            await productsGrid.RefreshDataAsync();
    }

    /// <summary>
    /// Both fields are emptied before the reload so the grid data provider sees no filter.
    /// </summary>
    private async Task HandleProductsSearchClear()
    {
        productsSearchCached = "";
        productsSearch = "";
        if (productsGrid != null)
            await productsGrid.RefreshDataAsync();
    }

    /// <summary>
    /// Reads the product again with its category, subcategory and tier so the modal shows current
    /// data, not the grid row. If the product no longer exists the modal stays closed.
    /// </summary>
    private async Task OpenProductDetail(VendorProduct item)
    {
        productDetail = await Db.VendorProducts.AsNoTracking()
            .Include(p => p.VendorCategory)
            .Include(p => p.VendorSubCategory)
            .Include(p => p.VendorPriceTier)
            .FirstOrDefaultAsync(p => p.VendorProductID == item.VendorProductID);

        if (productDetail is null)
            return;

        // pricingDraft is the same field the pricing editor uses, so opening the detail replaces
        // any draft already there. Beer details are cloned only when present.
        pricingDraft = ClonePricing(productDetail);
        beerDetailsDraft = productDetail.VendorProductBeerDetails is null ? null : CloneBeerDetails(productDetail.VendorProductBeerDetails);
        isEditingDetail = false;
        isProductDetailVisible = true;

        if (jsRuntime is not null)
            await jsRuntime.InvokeVoidAsync("dorderexUi.setModalOpen", true);
    }

    /// <summary>
    /// The key stays in closingModals for the 200 ms delay so the markup can render a closing state
    /// before the modal's data is cleared.
    /// </summary>
    private async Task CloseProductDetail()
    {
        closingModals.Add("product-detail");
        StateHasChanged();

        await Task.Delay(200);

        productDetail = null;
        pricingDraft = null;
        beerDetailsDraft = null;
        isEditingDetail = false;
        isSavingDetail = false;
        closingModals.Remove("product-detail");
        isProductDetailVisible = false;
        StateHasChanged();

        // Keeps the page flagged as modal-open when the pricing editor is still showing behind the
        // detail.
        if (jsRuntime is not null)
            await jsRuntime.InvokeVoidAsync("dorderexUi.setModalOpen", productPricingEditorProduct is not null);
    }

    /// <summary>
    /// Loads an untracked copy whose Units and MinQty are the values SaveProductPricingEditor
    /// writes back later.
    /// </summary>
    private async Task OpenProductPricingEditor(VendorProduct item)
    {
        var product = await Db.VendorProducts.AsNoTracking()
            .Include(p => p.VendorCategory)
            .Include(p => p.VendorSubCategory)
            .Include(p => p.VendorPriceTier)
            .FirstOrDefaultAsync(p => p.VendorProductID == item.VendorProductID);

        if (product is null)
            return;

        pricingDraft = ClonePricing(product);
        productPricingEditorProduct = product;
        isProductPricingEditorVisible = true;

        if (jsRuntime is not null)
            await jsRuntime.InvokeVoidAsync("dorderexUi.setModalOpen", true);
    }

    /// <summary>
    /// Mirrors CloseProductDetail: delayed clear, then setModalOpen stays true only while the
    /// detail modal is still open.
    /// </summary>
    private async Task CloseProductPricingEditor()
    {
        closingModals.Add("product-pricing-editor");
        StateHasChanged();

        await Task.Delay(200);

        productPricingEditorProduct = null;
        pricingDraft = null;
        isSavingPricingEditor = false;
        closingModals.Remove("product-pricing-editor");
        isProductPricingEditorVisible = false;
        StateHasChanged();

        if (jsRuntime is not null)
            await jsRuntime.InvokeVoidAsync("dorderexUi.setModalOpen", productDetail is not null);
    }

    /// <summary>
    /// The isSavingPricingEditor flag blocks a second save while one is running. FirstAsync throws
    /// if the product was deleted after the editor opened.
    /// </summary>
    private async Task SaveProductPricingEditor()
    {
        if (pricingDraft is null || productPricingEditorProduct is null || isSavingPricingEditor)
            return;

        isSavingPricingEditor = true;
        var target = await Db.VendorProducts
            .FirstAsync(x => x.VendorProductID == productPricingEditorProduct.VendorProductID);

        // Draft prices are applied first. Units and MinQty are copied before RecalculateAllPrices
        // so the derived prices use the final unit count.
        MatchPricing(target, productPricingEditorProduct.Units, pricingDraft);
        target.Units = productPricingEditorProduct.Units;
        target.MinQty = productPricingEditorProduct.MinQty;
        target.ModifiedBy = GetCurrentUserId();
        target.ModifiedDate = DateTime.UtcNow;
        RecalculateAllPrices(target);
        await Db.SaveChangesAsync();

        // Reloads the detail only when it shows the product just saved, so an open detail modal
        // shows the new prices.
        if (productDetail?.VendorProductID == target.VendorProductID)
            productDetail = await Db.VendorProducts.AsNoTracking()
                .Include(p => p.VendorCategory)
                .Include(p => p.VendorSubCategory)
                .Include(p => p.VendorPriceTier)
                .FirstOrDefaultAsync(p => p.VendorProductID == target.VendorProductID);

        if (productsGrid != null)
            await productsGrid.RefreshDataAsync();

        // The flag is cleared before the 200 ms close so the button is usable again while the
        // modal closes.
        isSavingPricingEditor = false;
        await CloseProductPricingEditor();
    }

    /// <summary>
    /// Copies the grid row into a new ProductFormData. The beer details are cloned, so edits in the
    /// form do not change the row object. editingProductId carries the product ID into
    /// SaveProductAsync. ResetProductForm sets it back to null.
    /// </summary>
    private async Task OpenProductInventoryEditor(VendorProduct item)
    {
        productFormData = new ProductFormData
        {
            Name = item.ProductName,
            Barcode = item.Barcode,
            Sku = item.Sku,
            Brand = item.Brand,
            Units = item.Units,
            UnitPrice = item.UnitPrice,
            CaseCost = item.CaseCost,
            MinQty = item.MinQty,
            CategoryID = item.VendorCategoryID,
            SubCategoryID = item.VendorSubCategoryID,
            PriceTierID = item.VendorPriceTierID,
            WholesalePrice = item.WholesalePrice,
            IsActive = item.IsActive
        };

        beerDetailsForm = item.VendorProductBeerDetails is null ? null : CloneBeerDetails(item.VendorProductBeerDetails);

        editingProductId = item.VendorProductID;
        await OpenProductFormModal();
    }

    private async Task OpenProductFormModal()
    {
        isProductFormVisible = true;

        if (jsRuntime is not null)
            await jsRuntime.InvokeVoidAsync("dorderexUi.setModalOpen", true);
    }

    /// <summary>
    /// Unlike the other close methods, this one always reports no open modal when it finishes.
    /// </summary>
    private async Task CloseProductFormModal()
    {
        closingModals.Add("product-form-modal");
        StateHasChanged();

        await Task.Delay(200);

        ResetProductForm();
        closingModals.Remove("product-form-modal");
        isProductFormVisible = false;
        StateHasChanged();

        if (jsRuntime is not null)
            await jsRuntime.InvokeVoidAsync("dorderexUi.setModalOpen", false);
    }

    /// <summary>
    /// The image is written to disk as soon as it is picked, before the product is saved. Its URL
    /// waits in uploadedImageUrl until SaveProduct sends it. Exceptions from SaveProductImageAsync
    /// are not caught here.
    /// </summary>
    private async Task HandleProductImageSelected(InputFileChangeEventArgs e)
    {
        if (e.File == null) return;

        uploadedImageUrl = await SaveProductImageAsync(e.File, productFormData.Barcode);
    }

    /// <summary>
    /// Names the file after the sanitized barcode, or a new GUID when that is blank. Example: a
    /// barcode that sanitizes to 7501234 with a .PNG upload becomes /uploads/products/7501234.png,
    /// because the extension is lowercased first.
    /// </summary>
    private async Task<string?> SaveProductImageAsync(IBrowserFile file, string? barcode)
    {
        var extension = Path.GetExtension(file.Name)?.ToLowerInvariant();
        if (string.IsNullOrWhiteSpace(extension) || !AllowedImageExtensions.Contains(extension))
            throw new InvalidOperationException("Only JPG, PNG, and WEBP images are supported.");

        var safeBarcode = SanitizeFileNameBase(barcode ?? "");
        if (string.IsNullOrWhiteSpace(safeBarcode))
            safeBarcode = Guid.NewGuid().ToString("N");

        var fileName = $"{safeBarcode}{extension}";
        var relativePath = $"/uploads/products/{fileName}";

        var webRootPath = Env.WebRootPath;

        // Falls back to a wwwroot folder beside the app binaries when the host gives no web root.
        if (string.IsNullOrWhiteSpace(webRootPath))
        {
            webRootPath = Path.Combine(AppContext.BaseDirectory, "wwwroot");
        }

        var uploadFolder = Path.Combine(webRootPath, "uploads", "products");

        Directory.CreateDirectory(uploadFolder);

        var destinationPath = Path.Combine(uploadFolder, fileName);

        // OpenReadStream throws when the file exceeds MaxImageBytes. The old files are still
        // in place at that point.
        await using var sourceStream = file.OpenReadStream(maxAllowedSize: MaxImageBytes);

        // Deletes every file with the same base name and any extension, so replacing a .jpg with a
        // .png leaves one image. This runs only after the size check above has passed.
        var existingFiles = Directory.GetFiles(uploadFolder, $"{safeBarcode}.*");

        foreach (var existingFile in existingFiles)
        {
            File.Delete(existingFile);
        }

        // File.Create truncates an existing file of the same name.
        await using var destinationStream = File.Create(destinationPath);

        await sourceStream.CopyToAsync(destinationStream);

        return relativePath;
    }

    /// <summary>
    /// For category 3019, any tab other than General is redirected to Details.
    /// </summary>
    private void SetProductFormTab(ProductFormTab tab)
    {
        if (productFormData.CategoryID == 3019 && tab != ProductFormTab.General)
            activeProductFormTab = ProductFormTab.Details;
        else
            activeProductFormTab = tab;
    }

    /// <summary>
    /// Every check runs before the early return, so all field errors show together. An empty string
    /// means the field is valid. Sku is optional but must be letters and digits only when given.
    /// </summary>
    private async Task SaveProduct()
    {
        if (isSavingProduct)
            return;

        ProductNameError = string.IsNullOrWhiteSpace(productFormData.Name)
            ? "Name required"
            : string.Empty;

        ProductBarcodeError = string.IsNullOrWhiteSpace(productFormData.Barcode)
            ? "Barcode required"
            : string.Empty;

        ProductSkuError = !string.IsNullOrWhiteSpace(productFormData.Sku)
            && productFormData.Sku.Any(c => !char.IsLetterOrDigit(c))
                ? "No special characters"
                : string.Empty;

        ProductBrandError = string.IsNullOrWhiteSpace(productFormData.Brand)
            ? "Brand required"
            : string.Empty;

        // When Units is valid, the units error slot holds whatever ValidateCustomColumns returns,
        // so a non-empty result also blocks the save.
        ProductUnitsError = productFormData.Units <= 0
            ? "Units must be at least 1"
            : ValidateCustomColumns();

        // The case-cost message goes into ProductApiError, the same field that later holds a
        // failed save's error.
        ProductApiError = !productFormData.CaseCost.HasValue || productFormData.CaseCost <= 0
            ? "Case cost is required and must be greater than zero."
            : string.Empty;

        if (ProductNameError.Length > 0
            || ProductBarcodeError.Length > 0
            || ProductSkuError.Length > 0
            || ProductBrandError.Length > 0
            || ProductUnitsError.Length > 0
            || ProductApiError.Length > 0)
            return;

        // Runs on a thread-pool task with its own context, disposed when the lambda ends, separate
        // from the component's Db.
        isSavingProduct = true;
        var save = await Task.Run(async () =>
        {
            await using var db = new DorderexNetContext();
            // Positional arguments: their order must match the ProductSaveRequest constructor. The
            // run of nulls fills the slots between the image URL and the beer detail fields.
            // CaseCost ?? 0m is never reached with a missing value because validation requires a
            // positive cost.
            var req = new ProductSaveRequest(
                productFormData.Name,
                productFormData.Barcode,
                productFormData.Sku,
                productFormData.Brand,
                productFormData.Units,
                productFormData.CaseCost ?? 0m,
                productFormData.SubCategoryID,
                productFormData.PriceTierID,
                productFormData.IsActive,
                productFormData.MinQty,
                GetCurrentUserId(),
                uploadedImageUrl,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                beerDetailsForm?.Detail,
                beerDetailsForm?.Tasting,
                beerDetailsForm?.Technical,
                beerDetailsForm?.Food,
                beerDetailsForm?.Service,
                beerDetailsForm?.Serving,
                beerDetailsForm?.Labeling,
                beerDetailsForm?.Packaging,
                beerDetailsForm?.Beer,
                beerDetailsForm?.Cooler,
                beerDetailsForm?.Composition,
                beerDetailsForm?.VendorBottlerId,
                beerDetailsForm?.VendorRbsId);

            return await ProductApiService.SaveProductAsync(
                db,
                VendorId,
                editingProductId,
                req);
        });

        // On failure the modal stays open with the translated error and the saving flag cleared so
        // the user can retry.
        if (!save.Success)
        {
            isSavingProduct = false;
            var err = save.Error ?? "Error al guardar producto";
            ProductApiError = ErrorTranslator.Translate(err);
            return;
        }

        ProductApiError = string.Empty;

        // On success the modal is hidden at once instead of going through the animated
        // CloseProductFormModal.
        isProductFormVisible = false;
        closingModals.Remove("product-form-modal");
        ResetProductForm();

        uploadedImageUrl = null;

        if (productsGrid is not null)
            await productsGrid.RefreshDataAsync();

        isSavingProduct = false;
    }

    /// <summary>
    /// Returns the form to a blank create state: no editing ID, fresh data, all errors empty,
    /// General tab, no pending image URL.
    /// </summary>
    private void ResetProductForm()
    {
        editingProductId = null;
        productFormData = new ProductFormData();
        beerDetailsForm = null;

        ProductNameError = string.Empty;
        ProductBarcodeError = string.Empty;
        ProductSkuError = string.Empty;
        ProductBrandError = string.Empty;
        ProductUnitsError = string.Empty;
        ProductApiError = string.Empty;
        activeProductFormTab = ProductFormTab.General;
        isSavingProduct = false;
        uploadedImageUrl = null;
    }
    private async Task RefreshProductsGrid()
    {
        if (productsGrid != null)
            await productsGrid.RefreshDataAsync();
    }

    private void PrintLabelForCurrentFilter()
    {
        OpenProductLabelPrintComingSoon();
    }

    private void OpenProductLabelPrintComingSoon()
    {
        isProductLabelPrintModalOpen = true;
    }

    private void CloseProductLabelPrintComingSoon()
    {
        isProductLabelPrintModalOpen = false;
    }

    /// <summary>
    /// The grid reloads after the label type changes.
    /// </summary>
    private async Task SetLabelPrintTypeAndRefresh(LabelPrintType type)
    {
        selectedLabelPrintType = type;

        if (productsGrid is not null)
            await productsGrid.RefreshDataAsync();
    }

    /// <summary>
    /// Input is capped at 10 MB. The whole file is read into memory so the header line can be
    /// inspected before parsing.
    /// </summary>
    private async Task HandleCsvFileSelected(InputFileChangeEventArgs e)
    {
        if (e.File is null) return;

        csvImportResult = null;
        isImportingCsv = true;

        try
        {
            List<CsvRow> rows;
            using (var stream = e.File.OpenReadStream(maxAllowedSize: 10 * 1024 * 1024))
            {
                using var reader = new StreamReader(stream);

                var content = await reader.ReadToEndAsync();
                // Picks the delimiter that splits the header into the most fields. Example:
                // "Name;Brand;Sku" gives 3 for ';' and 1 for the others, so ';' wins. On a tie
                // MaxBy keeps the first in array order, so a one-column header falls back to ','.
                var firstLine = content.Split('\n')[0].TrimEnd('\r');
                var separators = new[] { ',', ';', '\t', '|' };
                var counts = separators.ToDictionary(s => s, s => firstLine.Split(s).Length);
                var delimiter = counts.MaxBy(kv => kv.Value).Key;

                using var csv = new CsvReader(new StringReader(content), new CsvConfiguration(CultureInfo.InvariantCulture)
                {
                    Delimiter = delimiter.ToString()
                });
                rows = csv.GetRecords<CsvRow>().ToList();
            }

            // The import runs inside the try, so its database errors also end up as the single
            // "Error reading CSV" message.
            await ImportProductsAndInventoryAsync(rows);
        }
        catch (Exception ex)
        {
            csvImportResult = new CsvImportResult
            {
                Errors = [$"Error reading CSV: {ex.Message}"]
            };
        }
        finally
        {
            isImportingCsv = false;
        }
    }

    /// <summary>
    /// Category, subcategory and tier lookups are keyed by uppercased name for case-insensitive
    /// matching. Two names that are equal after uppercasing make ToDictionaryAsync throw.
    /// </summary>
    private async Task ImportProductsAndInventoryAsync(List<CsvRow> rows)
    {
        var result = new CsvImportResult { Total = rows.Count };

        var catMap = await Db.VendorCategories
            .Where(c => c.VendorID == VendorID)
            .ToDictionaryAsync(c => c.VendorCategoryName.ToUpper(), c => c.VendorCategoryID);
        var subCatMap = await Db.VendorSubCategories
            .Where(s => s.VendorID == VendorID)
            .ToDictionaryAsync(s => s.VendorSubCategoryName.ToUpper(), s => s.VendorSubCategoryID);
        var tierMap = await Db.VendorPriceTiers
            .Where(t => t.VendorID == VendorID)
            .ToDictionaryAsync(t => t.PriceTierName.ToUpper(), t => t.VendorPriceTierID);

        // Existing SKUs and barcodes are compared case-insensitively. Each accepted row adds its
        // values to these sets, so a repeat later in the same file is also caught.
        var existingSkus = (await Db.VendorProducts
                .Where(p => p.VendorID == VendorID && p.Sku != null)
                .Select(p => p.Sku!)
                .ToListAsync())
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        var existingBarcodes = (await Db.VendorProducts
                .Where(p => p.VendorID == VendorID && p.Barcode != null)
                .Select(p => p.Barcode!)
                .ToListAsync())
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        var products = new List<VendorProduct>();

        for (int i = 0; i < rows.Count; i++)
        {
            var row = rows[i];
            // Reports spreadsheet-style row numbers: the header is row 1, so the first record (i =
            // 0) is row 2.
            var rowNum = i + 2;

            var errors = ValidateCsvRow(row, rowNum, existingSkus, existingBarcodes,
                catMap, subCatMap, tierMap, out var resolvedCatId, out var resolvedSubCatId, out var resolvedTierId);

            if (errors.Count > 0)
            {
                result.Skipped++;
                result.Errors.AddRange(errors);
                continue;
            }

            // Values are registered only after validation passes, so a rejected row does not block
            // a later row with the same SKU or barcode.
            if (!string.IsNullOrWhiteSpace(row.Sku)) existingSkus.Add(row.Sku);
            if (!string.IsNullOrWhiteSpace(row.Barcode)) existingBarcodes.Add(row.Barcode);

            // Unparseable or non-positive Units become 1, and MinQty defaults to 1. SearchName
            // joins name and brand in upper case: "Lager" and "Acme" give "LAGER ACME", and a
            // missing brand leaves a trailing space. UnitCost is case cost over units: "24.00"
            // with "12" gives 2.00. Decimals parse with the invariant culture.
            var product = new VendorProduct
            {
                VendorID = VendorID,
                ProductName = row.Name?.Trim()!,
                SearchName = (row.Name?.Trim() + " " + row.Brand?.Trim()).ToUpperInvariant(),
                Barcode = string.IsNullOrWhiteSpace(row.Barcode) ? null : row.Barcode.Trim(),
                Sku = string.IsNullOrWhiteSpace(row.Sku) ? null : row.Sku.Trim(),
                Brand = string.IsNullOrWhiteSpace(row.Brand) ? null : row.Brand.Trim(),
                Units = Math.Max(int.TryParse(row.Units, out var u) ? u : 1, 1),
                VendorCategoryID = resolvedCatId,
                VendorSubCategoryID = resolvedSubCatId,
                VendorPriceTierID = resolvedTierId,
                MinQty = decimal.TryParse(row.MinQty, NumberStyles.Any, CultureInfo.InvariantCulture, out var mq) ? mq : 1,
                IsActive = true,
                UnitCost = decimal.TryParse(row.CaseCost, NumberStyles.Any, CultureInfo.InvariantCulture, out var uc) ? uc / Math.Max(int.TryParse(row.Units, out var uu) ? uu : 1, 1) : null,
                CaseCost = decimal.TryParse(row.CaseCost, NumberStyles.Any, CultureInfo.InvariantCulture, out var cc) ? cc : null,
                UnitPrice = decimal.TryParse(row.UnitPrice, NumberStyles.Any, CultureInfo.InvariantCulture, out var up) ? up : null,
                WholesalePrice = decimal.TryParse(row.WholesalePrice, NumberStyles.Any, CultureInfo.InvariantCulture, out var wp) ? wp : null,
                PriceA = decimal.TryParse(row.PriceA, NumberStyles.Any, CultureInfo.InvariantCulture, out var pa) ? pa : null,
                PriceB = decimal.TryParse(row.PriceB, NumberStyles.Any, CultureInfo.InvariantCulture, out var pb) ? pb : null,
                PriceC = decimal.TryParse(row.PriceC, NumberStyles.Any, CultureInfo.InvariantCulture, out var pc) ? pc : null,
                PriceD = decimal.TryParse(row.PriceD, NumberStyles.Any, CultureInfo.InvariantCulture, out var pd) ? pd : null,
                PriceE = decimal.TryParse(row.PriceE, NumberStyles.Any, CultureInfo.InvariantCulture, out var pe) ? pe : null,
                PriceF = decimal.TryParse(row.PriceF, NumberStyles.Any, CultureInfo.InvariantCulture, out var pf) ? pf : null,
                CreatedBy = GetCurrentUserId(),
                CreatedDate = DateTime.UtcNow
            };

            // Derived prices are computed before the batch is saved.
            RecalculateAllPrices(product);
            products.Add(product);
        }

        // The whole batch goes in one SaveChanges on a separate context. An exception there
        // reaches the catch in HandleCsvFileSelected.
        if (products.Count > 0)
            await Task.Run(() =>
            {
                using var db = new DorderexNetContext();
                db.VendorProducts.AddRange(products);
                db.SaveChanges();
            });

        // Imported counts only valid rows. Total minus Imported equals Skipped.
        result.Imported = products.Count;
        csvImportResult = result;

        if (productsGrid != null)
            await productsGrid.RefreshDataAsync();

        StateHasChanged();
    }

    /// <summary>
    /// Loads every product of the vendor as tracked entities, runs each through
    /// RecalculateProductPrice, then saves once. The count is the number of loaded products,
    /// whether or not a price changed.
    /// </summary>
    private async Task RecalculateOriginalPricesAsync()
    {

        if (!await jsRuntime.InvokeAsync<bool>(
            "confirm",
            "Are you sure you want to recalculate the original product prices?"))
        {
            return;
        }

        var products = await Db.VendorProducts
            .Where(p => p.VendorID == VendorID)
            .ToListAsync();

        var updatedCount = 0;

        foreach (var product in products)
        {
            // For a user other than the system account, this goes through RestoreOriginalPricing,
            // which saves and shows its own alert for each product.
            await RecalculateProductPrice(product);

            updatedCount++;
        }

        await Db.SaveChangesAsync();
        await RefreshProductsGrid();

        await jsRuntime.InvokeVoidAsync(
            "alert",
            $"Original prices were recalculated. Updated Products: {updatedCount}");
    }

    /// <summary>
    /// Same flow, limited to products in the tier chosen in productsTierFilter.
    /// </summary>
    private async Task RecalculateOriginalPricesSelectedAsync()
    {

        if (!await jsRuntime.InvokeAsync<bool>(
            "confirm",
            "Are you sure you want to recalculate the original product prices?"))
        {
            return;
        }

        var products = await Db.VendorProducts
            .Where(p =>
                p.VendorID == VendorID
                && p.VendorPriceTierID == productsTierFilter)
            .ToListAsync();

        var updatedCount = 0;

        foreach (var product in products)
        {
            await RecalculateProductPrice(product);

            updatedCount++;
        }

        await Db.SaveChangesAsync();
        await RefreshProductsGrid();

        await jsRuntime.InvokeVoidAsync(
            "alert",
            $"Original prices were recalculated. Updated Products: {updatedCount}");
    }

    /// <summary>
    /// Same flow, limited to the filtered tier and to products whose InventoryOnHand is not zero.
    /// </summary>
    private async Task RecalculateOriginalPricesQuantityAsync()
    {

        if (!await jsRuntime.InvokeAsync<bool>(
            "confirm",
            "Are you sure you want to recalculate the original product prices?"))
        {
            return;
        }

        var products = await Db.VendorProducts
            .Where(p =>
                p.VendorID == VendorID
                && p.VendorPriceTierID == productsTierFilter
                && p.InventoryOnHand != 0)
            .ToListAsync();

        var updatedCount = 0;

        foreach (var product in products)
        {
            await RecalculateProductPrice(product);

            updatedCount++;
        }

        await Db.SaveChangesAsync();
        await RefreshProductsGrid();

        await jsRuntime.InvokeVoidAsync(
            "alert",
            $"Original prices were recalculated. Updated Products: {updatedCount}");
    }

    /// <summary>
    /// Uses the same tier and nonzero-inventory filter as RecalculateOriginalPricesQuantityAsync.
    /// </summary>
    private async Task RecalculateOriginalPricesSelectedAndQuantityAsync()
    {

        if (!await jsRuntime.InvokeAsync<bool>(
            "confirm",
            "Are you sure you want to recalculate the original product prices?"))
        {
            return;
        }

        var products = await Db.VendorProducts
            .Where(p =>
                p.VendorID == VendorID
                && p.VendorPriceTierID == productsTierFilter
                && p.InventoryOnHand != 0)
            .ToListAsync();

        var updatedCount = 0;

        foreach (var product in products)
        {

            await RecalculateProductPrice(product);

            updatedCount++;
        }

        await Db.SaveChangesAsync();
        await RefreshProductsGrid();

        await jsRuntime.InvokeVoidAsync(
            "alert",
            $"Original prices were recalculated. Updated Products: {updatedCount}");
    }

    /// <summary>
    /// The system account applies the current pricingDraft and recalculates in memory, leaving the
    /// save to the caller. Every other user goes through RestoreOriginalPricing, which also saves.
    /// </summary>
    private async Task RecalculateProductPrice(VendorProduct? product)
    {
        if (string.Equals(
                CurrentUserEmail,
                DorderexDefaults.SystemEmail,
                StringComparison.OrdinalIgnoreCase))
        {

            if (product is not null)
            {
                MatchPricing(product, product.Units, pricingDraft);
                RecalculateAllPrices(product);
            }

        }
        else
        {
            await RestoreOriginalPricing(product);
        }
    }
    /// <summary>
    /// Asks for confirmation only while a detail is open. Without one, detailId is null and
    /// RestoreOriginalPricing returns at once. The product is loaded tracked, so the later
    /// SaveChangesAsync persists it.
    /// </summary>
    private async Task RestoreOriginalPricingClick()
    {
        if (productDetail is not null)
        {

            if (!await jsRuntime.InvokeAsync<bool>("confirm", "This product will be restored to its original values, continue?"))
            {
                return;
            }
        }

        var detailId = productDetail?.VendorProductID;
        await RestoreOriginalPricing(detailId is null ? null : await Db.VendorProducts.FirstOrDefaultAsync(p => p.VendorProductID == detailId));
    }

    /// <summary>
    /// Unit price is cost per unit times a markup chosen by tier and category. A missing case cost
    /// counts as 0, and Units of 0 or less count as 1. Example: CaseCost 24, Units 12, tier 2,
    /// category 3020 gives 2 × 1.35 = 2.70.
    /// </summary>
    private async Task RestoreOriginalPricing(VendorProduct? product)
    {
        if (product is null)
            return;

        try
        {
            var caseCost = product.CaseCost ?? 0;
            var sourceUnits = product.Units > 0 ? product.Units : 1;

            var costPerUnit = caseCost / sourceUnits;

            int priceTierId = product.VendorPriceTierID;

            int categoryId = product.VendorCategoryID;

            // Stays 0 for any tier and category pair not listed below, which sets UnitPrice to 0.
            decimal originalPriceMarkup = 0M;

            if (priceTierId == 4 && categoryId == 3019) { originalPriceMarkup = 1.25m; }
            if (priceTierId == 4 && categoryId == 3020) { originalPriceMarkup = 1.30m; }
            if (priceTierId == 1 && categoryId == 3019) { originalPriceMarkup = 1.25m; }
            if (priceTierId == 1 && categoryId == 3020) { originalPriceMarkup = 1.30m; }
            if (priceTierId == 2 && categoryId == 3019) { originalPriceMarkup = 1.30m; }
            if (priceTierId == 2 && categoryId == 3020) { originalPriceMarkup = 1.35m; }
            if (priceTierId == 3 && categoryId == 3019) { originalPriceMarkup = 1.35m; }
            if (priceTierId == 3 && categoryId == 3020) { originalPriceMarkup = 1.40m; }
            if (priceTierId == 5 && categoryId == 3019) { originalPriceMarkup = 1.40m; }
            if (priceTierId == 5 && categoryId == 3020) { originalPriceMarkup = 1.45m; }
            if (priceTierId == 6 && categoryId == 3019) { originalPriceMarkup = 1.45m; }
            if (priceTierId == 6 && categoryId == 3020) { originalPriceMarkup = 1.50m; }
            if (priceTierId == 7 && categoryId == 3019) { originalPriceMarkup = 1.50m; }
            if (priceTierId == 7 && categoryId == 3020) { originalPriceMarkup = 1.55m; }
            if (priceTierId == 8 && categoryId == 3019) { originalPriceMarkup = 1.55m; }
            if (priceTierId == 8 && categoryId == 3020) { originalPriceMarkup = 1.60m; }

            // A brand containing the listed text, in any case, gets 1.25 whatever its tier and
            // category.
            if (!string.IsNullOrWhiteSpace(product.Brand) &&
                product.Brand.ToLower().Contains("sol house"))
            {
                originalPriceMarkup = 1.25m;
            }

            var priceUnit = costPerUnit * originalPriceMarkup;

            product.UnitPrice = priceUnit;

            // When a pricing draft is open, its values are applied after UnitPrice is set, and
            // RecalculateAllPrices then derives the remaining prices.
            if (pricingDraft is not null)
            { 
                MatchPricing(product, product.Units, pricingDraft);
            }

            RecalculateAllPrices(product);

            await Db.SaveChangesAsync();

            // When a detail is open, it is replaced with a fresh read of the product just
            // restored.
            if (productDetail is not null)
                productDetail = await Db.VendorProducts
                    .AsNoTracking()
                    .Include(p => p.VendorCategory)
                    .Include(p => p.VendorSubCategory)
                    .Include(p => p.VendorPriceTier)
                    .FirstOrDefaultAsync(p => p.VendorProductID == product.VendorProductID);

            await RefreshProductsGrid();

            // Shows the raw decimal without currency formatting.
            await jsRuntime.InvokeVoidAsync(
                "alert",
                $"Original price was restored. New Unit Price: {priceUnit}");
        }
        catch (Exception ex)
        {
            await jsRuntime.InvokeVoidAsync(
                "alert",
                $"The original price could not be restored. {ex.Message}");
        }
    }

    /// <summary>
    /// Names the page's three tabs: product list, inventory and CSV import.
    /// </summary>
    private enum ProductsTab
    {
        Products,
        Inventory,
        Csv,
    }

    /// <summary>
    /// Label formats that SetLabelPrintTypeAndRefresh stores before reloading the grid.
    /// </summary>
    private enum LabelPrintType
    {
        Barcode,
        Qr,
    }
}
