/*
 * Cart-editing, modal and checkout handlers for the point-of-sale page component. Cart rows are
 * identified by string keys: "P:" plus a product id, or "M:" plus a manual line GUID. Each key
 * routes to the matching Cart operation, after which totals are recomputed, the discount display
 * is recalculated and the page re-renders. The add-product, manual vendor item, price check and
 * receipt dialogs share page fields and return focus to the scan input when they close. IsBusy and
 * IsCompleting are shared guards that stop cart edits, saves and checkout from overlapping, and
 * each is cleared in a finally block.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Dorderex.App.Services;
using Dorderex.Core.POS;
using Dorderex.Core.Services;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Layout.Owner;
using Dorderex.UI.Services;

namespace Dorderex.UI.Pages.Owner.Pages;

public partial class Pos : ComponentBase, IDisposable
{
    /// <summary>
    /// Shows a green or red scan flash by setting a CSS class, then clears it after 90 ms. A newer
    /// call cancels the older call's pending clear, so rapid scans never blank a flash that was
    /// just set.
    /// </summary>
    private async Task FlashScanAsync(bool ok)
    {
        // Cancelling the previous token makes the earlier Task.Delay throw. Its catch then ends
        // that call without resetting ScanFlashClass.
        _flashCts?.Cancel();
        _flashCts = new CancellationTokenSource();
        var token = _flashCts.Token;

        ScanFlashClass = ok ? "scan-flash" : "scan-flash-bad";

        await InvokeAsync(StateHasChanged);

        try
        {
            // If a newer flash cancels this token, the delay throws and control jumps to the empty
            // catch, leaving the newer class in place.
            await Task.Delay(90, token);

            ScanFlashClass = "";
            await InvokeAsync(StateHasChanged);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Routes by key prefix. For example, "P:42" increments product 42, and "M:" plus a 32-digit
    /// GUID increments that manual line. A key with any other prefix changes nothing but still
    /// refreshes totals. int.Parse throws if the text after "P:" is not numeric.
    /// </summary>
    private async Task IncAny(string key)
    {
        // Edits are ignored while a save or sale completion is running, so the cart cannot change
        // underneath them.
        if (IsBusy || IsCompleting) return;

        if (key.StartsWith("P:"))
        {
            var pid = int.Parse(key[2..]);
            Cart.Increment(pid);
        }
        else if (key.StartsWith("M:"))
        {
            var lid = ParseManualKey(key);
            Cart.IncrementManual(lid);
        }

        // Totals are recomputed from the cart after every change so that the displayed total and
        // the discount values follow the new quantities.
        Totals = await Cart.ComputeTotalsAsync();
        RecalcDiscountUi();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Same key routing as IncAny, but decrements. How a line at quantity 1 behaves is decided by
    /// the cart.
    /// </summary>
    private async Task DecAny(string key)
    {
        if (IsBusy || IsCompleting) return;

        if (key.StartsWith("P:"))
        {
            var pid = int.Parse(key[2..]);
            Cart.Decrement(pid);
        }
        else if (key.StartsWith("M:"))
        {
            var lid = ParseManualKey(key);
            Cart.DecrementManual(lid);
        }

        Totals = await Cart.ComputeTotalsAsync();
        RecalcDiscountUi();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Same key routing as IncAny, but removes the whole product or manual line.
    /// </summary>
    private async Task RemoveAny(string key)
    {
        if (IsBusy || IsCompleting) return;

        if (key.StartsWith("P:"))
        {
            var pid = int.Parse(key[2..]);
            Cart.Remove(pid);
        }
        else if (key.StartsWith("M:"))
        {
            var lid = ParseManualKey(key);
            Cart.RemoveManual(lid);
        }

        Totals = await Cart.ComputeTotalsAsync();
        RecalcDiscountUi();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Strips the two-character "M:" prefix and parses the rest as a GUID in the 32-hex-digit "N"
    /// format with no hyphens. Any other format throws FormatException.
    /// </summary>
    private static Guid ParseManualKey(string key)
    {
        var s = key[2..];
        return Guid.ParseExact(s, "N");
    }

    private void ShowReceiptPreview()
    {
        // The timestamp is set before the empty check, so a rejected preview still updates
        // ReceiptUtc.
        ReceiptUtc = DateTime.UtcNow;

        if (CartLinesAll.Count == 0)
        {
            SetStatusBad("Cart is empty. Scan an item or add a manual item.");
            return;
        }

        ShowReceipt = true;
        StateHasChanged();
    }

    private async Task CloseReceipt()
    {
        ShowReceipt = false;
        RequestScanFocus();
        await InvokeAsync(StateHasChanged);
    }

    // Add Product modal handlers
    private void OpenAddModal()
    {
        // Resets the location, vendor item number, photo and error only. Name, barcode, price and
        // taxable keep whatever values they already hold.
        NewProductError = null;
        NewProductLocationId = null;
        NewProductVendorItemNumber = "";
        NewProductImageFile = null;
        NewProductImageError = null;
        _isNewProductPhotoLoading = false;
        ShowAddModal = true;
        StateHasChanged();
    }

    /// <summary>
    /// Clearing the image here discards any photo picked but not saved, so it does not reappear on
    /// the next open.
    /// </summary>
    private async Task CloseAddModal()
    {
        ShowAddModal = false;
        NewProductError = null;
        ClearNewProductImage();
        RequestScanFocus();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Resolves vendor details for a location in three lookups, all scoped to the current
    /// workspace: an active location, then an assignment with no end or an end in the future, then
    /// an active vendor. A miss at any step returns null. The extra no-upload commission comes from
    /// the most recently updated settings row and is 0 when no such row exists.
    /// </summary>
    private async Task<DerivedVendorInfo?> ResolveVendorFromLocationAsync(int locationId)
    {
        await using var db = await DbFactory.CreateDbContextAsync();

        var location = await db.Locations
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Id == locationId && x.WorkspaceId == _workspaceId && x.IsActive);

        if (location == null)
            return null;

        var assignment = await db.VendorLocationAssignments
            .AsNoTracking()
            .FirstOrDefaultAsync(x =>
                x.WorkspaceId == _workspaceId &&
                x.LocationId == locationId &&
                (x.EndUtc == null || x.EndUtc > DateTime.UtcNow));

        if (assignment == null)
            return null;

        var vendor = await db.Vendors
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Id == assignment.VendorId && x.WorkspaceId == _workspaceId && x.IsActive);

        if (vendor == null)
            return null;

        var settings = await db.AppSettings
            .AsNoTracking()
            .Where(x => x.WorkspaceId == _workspaceId)
            .OrderByDescending(x => x.UpdatedUtc)
            .FirstOrDefaultAsync();

        return new DerivedVendorInfo
        {
            VendorId = vendor.Id,
            VendorName = vendor.DisplayName,
            LocationCode = location.LocationCode,
            StandardCommissionPercent = vendor.CommissionPercent,
            NoUploadExtraCommissionPercent = settings?.NoUploadExtraCommissionPercent ?? 0m
        };
    }

    /// <summary>
    /// No explicit StateHasChanged call is made here. Blazor re-renders after a UI event handler
    /// completes.
    /// </summary>
    private void OpenPriceCheckModal()
    {
        ShowPriceCheckModal = true;
    }

    private async Task ClosePriceCheckModal()
    {
        ShowPriceCheckModal = false;
        RequestScanFocus();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Formats a discount for display. A type of "percent", trimmed and in any case, shows as a
    /// percentage, so 12.5 gives "12.5%" and 10 gives "10%". Every other type, including null, is
    /// shown as currency in the current culture.
    /// </summary>
    private static string FormatPosDiscountValue(DiscountPromotion d)
    {
        var t = (d.DiscountType ?? "").Trim().ToLowerInvariant();
        if (t == "percent") return $"{d.Value:0.##}%";
        return d.Value.ToString("C");
    }

    /// <summary>
    /// A blank barcode returns before the dialog is hidden, so the price check stays open.
    /// Otherwise the dialog closes and the normal barcode-add path runs.
    /// </summary>
    private async Task AddPriceCheckProductToCart(string barcode)
    {
        if (string.IsNullOrWhiteSpace(barcode))
            return;

        ShowPriceCheckModal = false;

        await AddBarcodeAsync(barcode);

        RequestScanFocus();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Converts a saved promotion into a percent discount on the combined product and manual
    /// subtotal. A subtotal of zero or less returns without selecting the promotion.
    /// </summary>
    private async Task ApplySavedDiscount(DiscountPromotion d)
    {
        var t = (d.DiscountType ?? "").Trim().ToLowerInvariant();
        var subtotal = Cart.Lines.Sum(x => x.LineSubtotal) + Cart.ManualLines.Sum(x => x.LineSubtotal);

        if (subtotal <= 0)
            return;

        // Store percent internally, but for fixed amount discounts compute the equivalent percent.
        var pct = t == "percent"
            ? d.Value
            : Math.Round(Math.Min(d.Value, subtotal) / subtotal * 100m, 4, MidpointRounding.AwayFromZero);

        SelectedDiscountId = d.Id;

        await ApplyDiscountPercent(pct);
    }

    private async Task OpenNewProductCameraPicker()
    {
        NewProductImageError = null;
        // Passes the id of the gallery file input to the page script, which delivers the captured
        // photo through that same input.
        await JS.InvokeVoidAsync("dorderexProductPhotoCapture.startToInput", "posNewProductGalleryInput");
    }

    private async Task OpenNewProductGalleryPicker()
    {
        // Clicks the hidden file input from script, which opens the device's file picker.
        await JS.InvokeVoidAsync("eval", "document.getElementById('posNewProductGalleryInput')?.click()");
    }

    /// <summary>
    /// Accepts a file when its content type starts with "image/" or its extension is in the list,
    /// so either condition alone is enough. A rejected file also clears any photo selected earlier.
    /// </summary>
    private async Task HandleNewProductImageSelectedAsync(InputFileChangeEventArgs e)
    {
        NewProductImageError = null;

        var file = e.File;
        if (file is null)
        {
            return;
        }

        var ext = Path.GetExtension(file.Name).ToLowerInvariant();

        if (!file.ContentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase) &&
            ext != ".jpg" &&
            ext != ".jpeg" &&
            ext != ".png" &&
            ext != ".webp" &&
            ext != ".heic" &&
            ext != ".heif")
        {
            NewProductImageFile = null;
            NewProductImageError = "Only JPG, JPEG, PNG, WEBP, HEIC, and HEIF images are allowed.";
            return;
        }

        NewProductImageFile = file;
        _isNewProductPhotoLoading = false;
        await InvokeAsync(StateHasChanged);
    }

    private void ClearNewProductImage()
    {
        NewProductImageFile = null;
        NewProductImageError = null;
        _isNewProductPhotoLoading = false;
    }

    private async Task<string?> SaveNewProductImageAsync(IBrowserFile imageFile)
    {
        // Prepares the browser file under the byte limit and the maximum width and height before
        // anything is written to disk.
        var prepared = await BrowserImageUpload.PrepareAsync(
            imageFile,
            MaxNewProductImageBytes,
            MaxPosProductImageDimension,
            MaxPosProductImageDimension,
            "product-photo");

        var ext = Path.GetExtension(prepared.File.Name).ToLowerInvariant();
        // Only these four extensions are kept. Anything else is saved with ".jpg".
        if (ext != ".jpg" && ext != ".jpeg" && ext != ".png" && ext != ".webp")
            ext = ".jpg";

        var productsFolder = Path.Combine(Env.WebRootPath, "uploads", "products");
        if (!Directory.Exists(productsFolder))
            Directory.CreateDirectory(productsFolder);

        // A random GUID file name keeps uploads from overwriting each other. The returned path is
        // relative to the web root so it can be stored as the image URL.
        var fileName = $"{Guid.NewGuid():N}{ext}";
        var savePath = Path.Combine(productsFolder, fileName);

        // The same byte limit is passed here; reading a stream larger than that limit throws.
        await using var stream = prepared.File.OpenReadStream(MaxNewProductImageBytes);
        await using var fileStream = File.Create(savePath);
        await stream.CopyToAsync(fileStream);

        return "/uploads/products/" + fileName;
    }

    /// <summary>
    /// Runs without being awaited after a product is created. It saves the file, sets the product's
    /// image and timestamps through its own context, then refreshes images. Any exception is
    /// swallowed, so the product simply stays without an image. InvokeAsync is needed because this
    /// may finish after the originating handler has returned.
    /// </summary>
    private async Task AttachNewProductImageAfterSaveAsync(int productId, IBrowserFile imageFile)
    {
        try
        {
            var imageUrl = await SaveNewProductImageAsync(imageFile);

            if (string.IsNullOrWhiteSpace(imageUrl))
                return;

            await using var db = await DbFactory.CreateDbContextAsync();

            var product = await db.Products
                .FirstOrDefaultAsync(x => x.WorkspaceId == _workspaceId && x.Id == productId);

            if (product is null)
                return;

            product.ImageUrl = imageUrl;
            product.ImageUpdatedUtc = DateTime.UtcNow;
            product.UpdatedUtc = DateTime.UtcNow;

            await db.SaveChangesAsync();

            await RefreshProductImagesAsync();
            await InvokeAsync(StateHasChanged);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Checks run in this order: name, barcode, price, vendor and lookup code, duplicate barcode,
    /// plan limit. Only after all pass is the product inserted, the setup state updated and the
    /// product added to the cart. Every early return still reaches finally, which clears IsBusy and
    /// re-renders. The dialog stays open on any error because ShowAddModal is cleared only on
    /// success.
    /// </summary>
    private async Task SaveNewProduct()
    {
        // With no workspace, the method returns before IsBusy is set, so nothing re-renders.
        if (_workspaceId == Guid.Empty)
            return;

        IsBusy = true;

        try
        {
            NewProductError = null;

            var name = (NewProductName ?? "").Trim();
            var barcode = (NewProductBarcode ?? "").Trim();

            if (string.IsNullOrWhiteSpace(name))
            {
                NewProductError = "Enter a product name.";
                return;
            }

            if (string.IsNullOrWhiteSpace(barcode))
            {
                NewProductError = "Barcode is required.";
                return;
            }

            if (NewProductPrice < 0)
            {
                NewProductError = "Price must be 0 or greater.";
                return;
            }

            int? vendorId = null;
            int? locationId = null;
            string? vendorItemNumber = null;
            string? lookupCode = null;

            // Captured before ClearNewProductImage nulls the field on success, so the background
            // attach still receives the file.
            var imageFileToAttach = NewProductImageFile;
            var savedProductId = 0;

            // Vendor fields are filled only when vendor setup exists and a location was chosen.
            // Otherwise the product is saved with no vendor, location or lookup code.
            if (HasVendorSetup && NewProductLocationId.HasValue)
            {
                var vendorInfo = await ResolveVendorFromLocationAsync(NewProductLocationId.Value);

                if (vendorInfo == null)
                {
                    NewProductError = "That location is not assigned to an active vendor.";
                    return;
                }

                vendorId = vendorInfo.VendorId;
                locationId = NewProductLocationId.Value;
                vendorItemNumber = string.IsNullOrWhiteSpace(NewProductVendorItemNumber) ? null : NewProductVendorItemNumber.Trim();

                // A lookup code is built only when a vendor item number was entered, and it must
                // be unique within the workspace.
                if (!string.IsNullOrWhiteSpace(vendorItemNumber))
                {
                    lookupCode = VendorTagCode.Build(vendorInfo.LocationCode, vendorItemNumber);

                    await using var dupDb = await DbFactory.CreateDbContextAsync();
                    var lookupExists = await dupDb.Products
                        .AsNoTracking()
                        .AnyAsync(x => x.WorkspaceId == _workspaceId && x.LookupCode == lookupCode);

                    if (lookupExists)
                    {
                        NewProductError = $"Lookup code '{lookupCode}' already exists.";
                        return;
                    }
                }
            }

            await using var db = await DbFactory.CreateDbContextAsync();

            // Barcode must be unique (scanner lookup)
            var exists = await db.Products.AnyAsync(p =>
                p.WorkspaceId == _workspaceId && p.Barcode == barcode);

            if (exists)
            {
                NewProductError = "That barcode already exists in your inventory.";
                return;
            }

            // Only active products count toward the plan limit. For example, with a limit of 100
            // and 100 active products, the new product is rejected.
            var productLimit = (await BillingGate.GetEntitlementsAsync(_workspaceId)).CloudPlan.MaxProducts;
            var activeProductCount = await db.Products
                .AsNoTracking()
                .CountAsync(p => p.WorkspaceId == _workspaceId && p.IsActive);

            if (activeProductCount >= productLimit)
            {
                NewProductError = $"Your current plan allows up to {productLimit:N0} products. Upgrade to add more products.";
                return;
            }

            // New products start with zero on hand, active and shown online. The image is attached
            // later by the background task.
            var product = new Product
            {
                WorkspaceId = _workspaceId,

                Name = name,
                Barcode = barcode,
                Price = NewProductPrice,
                Taxable = NewProductTaxable,

                OnHand = 0,
                IsActive = true,
                ShowOnline = true,

                VendorId = vendorId,
                LocationId = locationId,
                VendorItemNumber = vendorItemNumber,
                LookupCode = lookupCode,

                ImageUrl = null,
                ImageUpdatedUtc = null,

                CreatedUtc = DateTime.UtcNow,
                UpdatedUtc = DateTime.UtcNow
            };

            db.Products.Add(product);
            await db.SaveChangesAsync();
            savedProductId = product.Id;

            await MarkFirstProductCreatedAsync(_workspaceId);
            await RefreshSetupStatusAsync();

            // Add this product into the cart
            await Cart.AddByBarcodeAsync(barcode);

            ShowAddModal = false;
            ClearNewProductImage();
            ClearStatus();
            if (imageFileToAttach != null && savedProductId > 0)
            {
                // The discard assignment starts the upload without awaiting it, so the status
                // message and totals update without waiting on the file write.
                _ = AttachNewProductImageAfterSaveAsync(savedProductId, imageFileToAttach);
            }
            await SetStatusOkAutoClear("Added to inventory and cart.");
            Totals = await Cart.ComputeTotalsAsync();
            RecalcDiscountUi();
        }
        finally
        {
            IsBusy = false;
            RequestScanFocus();
            await InvokeAsync(StateHasChanged);
        }
    }

    // manual vendor item modal handlers
    private void OpenManualAddModal()
    {
        // Vendor items need a vendor assigned to a location, so this path refuses to open without
        // one. A location is preselected only when exactly one option exists.
        if (!HasVendorSetup)
        {
            SetStatusBad("Assign an active vendor to a location before adding vendor items.");
            return;
        }

        VendorItemError = null;
        ManualDesc = "";
        ManualPrice = 0m;
        ManualQty = 1;

        ManualLocationId = _locationOptions.Count == 1 ? _locationOptions[0].Id : null;

        ManualMissingScanCode = null;

        ShowManualAddModal = true;
        _focusManualLocationRequested = true;
        StateHasChanged();
    }

    private void OpenManualAddModalPrefill()
    {
        // A non-blank barcode in the add-product form opens the vendor item dialog as a
        // missing-scan case. That path does not repeat the HasVendorSetup check.
        if (!string.IsNullOrWhiteSpace(NewProductBarcode))
        {
            OpenManualAddModalForMissingScan(NewProductBarcode);
            return;
        }

        OpenManualAddModal();
    }

    private void OpenManualAddModalForMissingScan(string scanned)
    {
        VendorItemError = null;
        ManualDesc = "";
        ManualPrice = 0m;
        ManualQty = 1;

        ManualLocationId = _locationOptions.Count == 1 ? _locationOptions[0].Id : null;

        // Stores the trimmed scanned code, or null when it is blank.
        ManualMissingScanCode = string.IsNullOrWhiteSpace(scanned) ? null : scanned.Trim();

        ShowManualAddModal = true;
        _focusManualLocationRequested = true;
        StateHasChanged();
    }

    private async Task CloseManualAddModal()
    {
        VendorItemError = null;
        ShowManualAddModal = false;
        ManualMissingScanCode = null;
        RequestScanFocus();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Validates in this order: location, description, price greater than 0, quantity at least 1.
    /// Focus moves to the location or description field when that field fails, and focus errors are
    /// ignored. The vendor is resolved from the location. The line is always taxable and carries
    /// the vendor's commission percentages.
    /// </summary>
    private async Task AddManualLine()
    {
        if (IsBusy || IsCompleting) return;

        try
        {
            IsBusy = true;
            VendorItemError = null;

            if (!ManualLocationId.HasValue)
            {
                VendorItemError = "Location / Booth is required.";

                try
                {
                    await _manualLocationRef.FocusAsync();
                }
                catch { }

                return;
            }

            var desc = (ManualDesc ?? "").Trim();
            if (string.IsNullOrWhiteSpace(desc))
            {
                VendorItemError = "Description is required.";

                try
                {
                    await _manualDescRef.FocusAsync();
                }
                catch { }

                return;
            }

            if (ManualPrice <= 0)
            {
                VendorItemError = "Price must be greater than 0.";
                return;
            }

            if (ManualQty < 1)
            {
                VendorItemError = "Quantity must be at least 1.";
                return;
            }

            var vendor = await ResolveVendorFromLocationAsync(ManualLocationId.Value);
            if (vendor == null)
            {
                VendorItemError = "Selected location was not found.";
                return;
            }

            await Cart.AddManualLineAsync(new ManualCartLineInput
            {
                VendorId = vendor.VendorId,
                VendorName = vendor.VendorName,
                LocationId = ManualLocationId.Value,
                LocationCode = vendor.LocationCode,
                Description = desc,
                UnitPrice = ManualPrice,
                Quantity = ManualQty,
                Taxable = true,
                IsManualVendorItem = true,
                StandardCommissionPercent = vendor.StandardCommissionPercent,
                NoUploadExtraCommissionPercent = vendor.NoUploadExtraCommissionPercent
            });

            ShowManualAddModal = false;
            VendorItemError = null;
            ManualMissingScanCode = null;

            // The first entry of CartLinesAll becomes the last scanned line.
            LastScannedLine = CartLinesAll.FirstOrDefault();

            await SetStatusOkAutoClear("Vendor item added to cart.");

            Totals = await Cart.ComputeTotalsAsync();
            RecalcDiscountUi();
        }
        finally
        {
            IsBusy = false;
            RequestScanFocus();
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Needs a workspace, no running action, a non-empty cart and a payment type. For a split
    /// payment, at least one amount must be positive and SplitRemaining must be exactly zero. For
    /// example, a $30 total split as $10 cash and $20 card passes, and a $0 entry is dropped from
    /// the drafts. A single payment becomes one draft for Totals.Total.
    /// </summary>
    private async Task Complete()
    {
        if (_workspaceId == Guid.Empty)
            return;

        if (IsCompleting || IsBusy)
            return;

        if (CartLinesAll.Count == 0)
            return;

        if (SelectedPaymentType == null)
        {
            SetStatusBad("Payment type must be selected before completing the sale.");
            RequestScanFocus();
            return;
        }

        ApplyExternalPaymentTrackingToCart();
        Cart.PaymentType = SelectedPaymentType.Value;

        if (IsSplitPayment)
        {
            if (!SplitPayments.Any(x => x.Amount > 0))
            {
                SetStatusBad("Enter at least one split payment amount.");
                RequestScanFocus();
                return;
            }

            if (SplitRemaining != 0m)
            {
                SetStatusBad($"Split payments must equal the sale total. Remaining {SplitRemaining:C}.");
                RequestScanFocus();
                return;
            }

            Cart.SetPaymentDrafts(
                SplitPayments
                    .Where(x => x.Amount > 0m)
                    .Select(x => new SalePaymentDraft(x.PaymentType, x.Amount)));
        }
        else
        {
            Cart.SetPaymentDrafts(new[]
            {
                new SalePaymentDraft(SelectedPaymentType.Value, Totals.Total)
            });
        }

        // Both flags are set before any awaited work, so the cart-edit handlers and a repeated
        // Complete are ignored until finally clears them.
        IsCompleting = true;
        IsBusy = true;
        ClearStatus();

        try
        {
            // The signed-in user from the authentication state is recorded on the sale as the
            // cashier.
            Cart.Cashier = (await AuthStateProvider.GetAuthenticationStateAsync()).User;
            var (ok, err, saleId) = await Cart.CompleteSaleAsync();

            // A failure, or success with no sale id, shows the error. The finally block still
            // refreshes totals from the cart.
            if (!ok || saleId == null)
            {
                SetStatusBad(string.IsNullOrWhiteSpace(err)
                    ? "Complete Sale failed (no details returned)."
                    : err);
                return;
            }

            await MarkFirstSaleCompletedAsync(_workspaceId);
            await RefreshSetupStatusAsync();
            await SetStatusOkAutoClear("Sale completed.");

            // reset discount UI
            ShowDiscountModal = false;
            // The discount fields are re-read from the cart after completion instead of keeping
            // the old page values.
            DiscountPercent = Cart.DiscountPercent;
            DiscountInput = DiscountPercent;
            DiscountAmount = 0m;

            await JS.InvokeVoidAsync("Dorderex.audio.completeSale");

            Nav.NavigateTo(BuildOwnerUrl($"/receipt/{saleId}"));
        }
        catch (Exception ex)
        {
            // Walks to the innermost exception for the status message and writes the full
            // exception to the browser console. A failure of that console call is ignored.
            var inner = ex;
            while (inner.InnerException != null)
                inner = inner.InnerException;

            SetStatusBad("Complete Sale error: " + inner.Message);

            try
            {
                await JS.InvokeVoidAsync("console.error", ex.ToString());
            }
            catch
            {
            }
        }
        finally
        {
            // Runs after navigation as well as after errors, recomputing totals from whatever the
            // cart now holds.
            IsBusy = false;
            IsCompleting = false;
            Totals = await Cart.ComputeTotalsAsync();
            RecalcDiscountUi();
            RequestScanFocus();
            await InvokeAsync(StateHasChanged);
        }
    }
}
