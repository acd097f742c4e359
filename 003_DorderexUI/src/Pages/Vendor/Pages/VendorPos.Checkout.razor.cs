/*
 * Implements the checkout side of the vendor point-of-sale page: manual and quick-key lines, tips,
 * discounts, split or single payment, sale completion, new-sale reset, and phone or camera barcode
 * scanning through JavaScript interop. Most handlers return early while IsBusy or IsCompleting is
 * set. They point the cart at the current workspace, change CartService, then refresh Totals
 * through Cart.ComputeTotalsAsync and RecalcDiscountUi so the page fields match the cart. Complete
 * copies payment tracking fields onto the cart, builds payment drafts, asks the cart to finish the
 * sale and then navigates to the receipt. Camera scans come back from JavaScript through a
 * DotNetObjectReference, which Dispose releases.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Dorderex.App.Services;
using Dorderex.Core;
using Dorderex.Core.POS;
using Dorderex.Core.Services;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Layout.Vendor;
using Dorderex.UI.Services;

namespace Dorderex.UI.Pages.Vendor.Pages
{
    public partial class VendorPos : ComponentBase, IDisposable
    {
        /// <summary>
        /// Guid.Empty means no workspace is loaded, and Complete returns at once in that state.
        /// </summary>
        private Guid _workspaceId = Guid.Empty;
        private bool _loading = true;
        private string WorkspaceName = "Workspace";
        private string VendorDisplayName = "Vendor";

        private List<Location> _locationOptions = new();

        private string Barcode = "";

        private string ScanFlashClass = "";

        /// <summary>
        /// An empty or unrecognised mode falls through to the cash branch of
        /// ApplyExternalPaymentTrackingToCart.
        /// </summary>
        private string? SelectedPaymentMode = "";
        private string ExternalPaymentReference = "";
        /// <summary>
        /// Becomes Cart.PaymentProvider for the manual card mode; NormalizeManualCardPaymentName
        /// falls back to the same text when given a blank name.
        /// </summary>
        private string ManualCardPaymentName = "Square Manual";

        private string QuickKeyDesc = "";
        private int QuickKeyQty = 1;

        /// <summary>
        /// Holds one editable amount per payment type; Complete drops zero-amount lines, and
        /// ConfirmNewSale replaces the whole list.
        /// </summary>
        private List<SplitPaymentLine> SplitPayments = CreateSplitPaymentLines();

        private List<DiscountPromotion> AvailableDiscounts = new();
        private DateTime ReceiptUtc = DateTime.UtcNow;

        private string NewProductBarcode = "";
        private string NewProductName = "";
        private bool NewProductTaxable = true;
        private string NewProductVendorItemNumber = "";

        private string? ManualDesc = "";
        private int ManualQty = 1;

        /// <summary>
        /// Snapshot of the cart totals, refreshed after each cart change; Complete uses
        /// Totals.Total as the single payment amount, so it must be current before a sale
        /// completes.
        /// </summary>
        private CartTotals Totals = new(0, 0, 0);

        [Inject] private VendorLoadingState LoadingState { get; set; } = default!;
        [Inject] private PageTitleService TitleService { get; set; } = default!;
        [Inject] private IBillingGate BillingGate { get; set; } = default!;
        [Inject] private VendorPortalContextService VendorPortalContext { get; set; } = default!;
        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;
        [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
        [Inject] private CartService Cart { get; set; } = default!;
        [Inject] private Microsoft.AspNetCore.Components.Authorization.AuthenticationStateProvider AuthStateProvider { get; set; } = default!;
        /// <summary>
        /// Predicate that matches the location whose Id equals NewProductLocationId.Value.
        /// </summary>
        private bool IsNewProductLocation(Location x) {
  return x.Id == NewProductLocationId.Value;
}
/// <summary>
/// Checks location, price, quantity and description in that order and stops at the first failure,
/// setting VendorItemError. Only a valid line gets its location code and commission percents from
/// ResolveVendorFromLocationAsync before it is added as a taxable manual vendor item.
/// </summary>
private async Task AddManualLine()
        {
            // Re-entry guard, so a double click cannot add the line twice or add it while a sale
            // is completing.
            if (IsBusy || IsCompleting) return;

            try
            {
                IsBusy = true;
                VendorItemError = null;

                // Location is required here, unlike the quick-key path, because the location code
                // and both commission percents come from it.
                if (!ManualLocationId.HasValue)
                {
                    VendorItemError = "Location / Booth is required.";

                    // Any exception from the focus call is ignored so that the validation message
                    // still stands and the method returns normally.
                    try
                    {
                        await _manualLocationRef.FocusAsync();
                    }
                    catch
                    {
                    }

                    return;
                }

                if (ManualPrice <= 0m)
                {
                    VendorItemError = "Price must be greater than 0.";
                    return;
                }

                if (ManualQty < 1)
                {
                    VendorItemError = "Quantity must be at least 1.";
                    return;
                }

                // A null description becomes empty, and trimming first means a description of only
                // spaces fails the next check.
                var desc = (ManualDesc ?? "").Trim();

                if (string.IsNullOrWhiteSpace(desc))
                {
                    VendorItemError = "Description is required.";

                    try
                    {
                        await _manualDescRef.FocusAsync();
                    }
                    catch
                    {
                    }

                    return;
                }

                // Returns null for an unknown location, which aborts the add before the cart is
                // touched.
                var derivedInfo = await ResolveVendorFromLocationAsync(ManualLocationId.Value);

                if (derivedInfo == null)
                {
                    VendorItemError = "Selected location was not found.";
                    return;
                }

                // The workspace is set before each cart write so the line is recorded against the
                // workspace this page loaded.
                Cart.SetWorkspace(_workspaceId);

                await Cart.AddManualLineAsync(new ManualCartLineInput
                {
                    VendorId = _vendorId,
                    VendorName = VendorDisplayName,

                    LocationId = ManualLocationId.Value,
                    LocationCode = derivedInfo.LocationCode,

                    Description = desc,
                    UnitPrice = ManualPrice,
                    Quantity = ManualQty,
                    Taxable = true,

                    IsManualVendorItem = true,

                    StandardCommissionPercent = derivedInfo.StandardCommissionPercent,
                    NoUploadExtraCommissionPercent = derivedInfo.NoUploadExtraCommissionPercent
                });

                // The modal closes only after a successful add; every validation failure returns
                // earlier and leaves it open with its error.
                ShowManualAddModal = false;
                VendorItemError = null;
                SetStatusOk("Vendor item added to cart.");

                // The new line changes the subtotal, so the totals and the displayed discount
                // amount are both recomputed.
                Totals = await Cart.ComputeTotalsAsync();
                RecalcDiscountUi();
            }
            finally
            {
                // The finally block also runs after the early validation returns, so the busy flag
                // clears and focus goes back to the scan field in every case.
                IsBusy = false;
                RequestScanFocus();
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Enter submits the quick-key form only while its modal is shown; every other key is
        /// ignored.
        /// </summary>
        private async Task OnQuickKeyFieldKeyDown(KeyboardEventArgs e)
        {
            if (e.Key != "Enter")
                return;

            if (!ShowQuickKeyModal)
                return;

            await AddQuickKeyLine();
        }

        /// <summary>
        /// Same flow as AddManualLine, except the description is checked first and the location is
        /// optional. Without a location, the line carries null location id, location code and
        /// commission percents.
        /// </summary>
        private async Task AddQuickKeyLine()
        {
            if (IsBusy || IsCompleting) return;

            try
            {
                IsBusy = true;
                QuickKeyError = null;

                var desc = (QuickKeyDesc ?? "").Trim();

                if (string.IsNullOrWhiteSpace(desc))
                {
                    QuickKeyError = "Description is required.";

                    try
                    {
                        await _quickKeyDescRef.FocusAsync();
                    }
                    catch
                    {
                    }

                    return;
                }

                if (QuickKeyPrice <= 0m)
                {
                    QuickKeyError = "Price must be greater than 0.";
                    return;
                }

                if (QuickKeyQty < 1)
                {
                    QuickKeyError = "Quantity must be at least 1.";
                    return;
                }

                int? locationId = null;
                string? locationCode = null;
                decimal? stdPct = null;
                decimal? noUploadPct = null;

                // A chosen location that cannot be resolved still aborts with an error. Leaving
                // the location empty is allowed.
                if (QuickKeyLocationId.HasValue)
                {
                    var info = await ResolveVendorFromLocationAsync(QuickKeyLocationId.Value);

                    if (info == null)
                    {
                        QuickKeyError = "Selected location was not found.";
                        return;
                    }

                    locationId = QuickKeyLocationId.Value;
                    locationCode = info.LocationCode;
                    stdPct = info.StandardCommissionPercent;
                    noUploadPct = info.NoUploadExtraCommissionPercent;
                }

                Cart.SetWorkspace(_workspaceId);

                await Cart.AddManualLineAsync(new ManualCartLineInput
                {
                    VendorId = _vendorId,
                    VendorName = VendorDisplayName,

                    LocationId = locationId,
                    LocationCode = locationCode,

                    Description = desc,
                    UnitPrice = QuickKeyPrice,
                    Quantity = QuickKeyQty,

                    Taxable = true,
                    IsManualVendorItem = true,

                    StandardCommissionPercent = stdPct,
                    NoUploadExtraCommissionPercent = noUploadPct
                });

                ShowQuickKeyModal = false;
                QuickKeyError = null;

                SetStatusOk("Quick key item added to cart.");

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
        /// Guards run in order: workspace loaded, not busy, cart not empty, payment type chosen.
        /// Only the missing payment type reports a status; the other guards return silently.
        /// </summary>
        private async Task Complete()
        {
            if (_workspaceId == Guid.Empty) return;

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

            // Method, provider, reference and "Paid" status are written to the cart before the
            // payment drafts, and the flags are still unset here, so a failed split check leaves
            // them written without locking the page.
            ApplyExternalPaymentTrackingToCart();
            Cart.PaymentType = SelectedPaymentType.Value;

            if (IsSplitPayment)
            {
                // Only positive amounts become drafts; for example, split lines of 30, 20 and 0
                // give two drafts.
                var payments = SplitPayments
                    .Where(x => x.Amount > 0)
                    .Select(x => new SalePaymentDraft(x.PaymentType, x.Amount))
                    .ToList();

                if (payments.Count == 0)
                {
                    SetStatusBad("Enter at least one split payment amount.");
                    RequestScanFocus();
                    return;
                }

                // The sale proceeds only when SplitRemaining is exactly zero; any leftover amount
                // is shown as currency in the message.
                if (SplitRemaining != 0)
                {
                    SetStatusBad($"Split payments must equal the sale total. Remaining {SplitRemaining:C}.");
                    RequestScanFocus();
                    return;
                }

                Cart.SetPaymentDrafts(payments);
            }
            else
            {
                // A non-split sale records one draft of the selected type for the full
                // Totals.Total.
                Cart.SetPaymentDrafts(new[]
                {
                    new SalePaymentDraft(SelectedPaymentType.Value, Totals.Total)
                });
            }

            // The busy flags are set only after validation passes, so the early returns above
            // never need to reset them.
            IsCompleting = true;
            IsBusy = true;
            ClearStatus();

            try
            {
                Cart.SetWorkspace(_workspaceId);

                // The current authenticated user is attached as cashier just before completion, so
                // it reflects the sign-in state at that moment.
                Cart.Cashier = (await AuthStateProvider.GetAuthenticationStateAsync()).User;
                var (ok, err, saleId) = await Cart.CompleteSaleAsync();

                // Success needs both ok and a sale id; a failure with blank error text gets a
                // generic message instead.
                if (!ok || saleId == null)
                {
                    SetStatusBad(string.IsNullOrWhiteSpace(err)
                        ? "Complete Sale failed (no details returned)."
                        : err);
                    return;
                }

                SetStatusOk("Sale completed.");

                ShowDiscountModal = false;
                // Discount fields are read back from the cart after completion so the page shows
                // whatever discount state the cart kept.
                DiscountPercent = Cart.DiscountPercent;
                DiscountInput = DiscountPercent;
                DiscountAmount = 0m;

                // The completion sound is optional; a missing or failing script function does not
                // undo the completed sale.
                try
                {
                    await JS.InvokeVoidAsync("Dorderex.audio.completeSale");
                }
                catch
                {
                }

                // Opens the receipt for the new sale id without forcing a full page reload.
                Nav.NavigateTo($"/vendor/receipt/{saleId.Value}", false);
            }
            catch (Exception ex)
            {
                // Walks the InnerException chain to the deepest cause; a wrapped exception two
                // levels deep shows the innermost message, while the full exception text goes to
                // the browser console.
                var realException = ex;

                while (realException.InnerException != null)
                    realException = realException.InnerException;

                SetStatusBad("Complete Sale error: " + realException.Message);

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
                // Runs after success, failure and navigation alike, clearing both flags and
                // refreshing totals from the cart.
                IsBusy = false;
                IsCompleting = false;
                Totals = await Cart.ComputeTotalsAsync();
                RecalcDiscountUi();
                RequestScanFocus();
            }
        }

        /// <summary>
        /// An empty cart is reset straight away; otherwise the confirmation dialog is shown and
        /// ConfirmNewSale runs only if the user confirms.
        /// </summary>
        private async Task NewSale()
        {
            if (IsBusy || IsCompleting) return;

            if (CartLinesAll.Count == 0)
            {
                await ConfirmNewSale();
                return;
            }

            ShowConfirmNewSale = true;
            await InvokeAsync(StateHasChanged);
        }

        private void CancelConfirmNewSale()
        {
            ShowConfirmNewSale = false;
            RequestScanFocus();
        }

        /// <summary>
        /// Clears the cart, then sets the workspace again, and resets payment selection, split
        /// lines, discount, tip, status and the barcode field so nothing from the previous sale
        /// carries over.
        /// </summary>
        private async Task ConfirmNewSale()
        {
            ShowConfirmNewSale = false;

            Cart.Clear();
            Cart.SetWorkspace(_workspaceId);

            SelectedPaymentType = null;
            SelectedPaymentMode = "";
            ExternalPaymentReference = "";
            SplitPayments = CreateSplitPaymentLines();

            DiscountPercent = 0m;
            DiscountInput = null;
            DiscountAmount = 0m;
            TipInput = null;

            ClearStatus();
            Barcode = "";

            Totals = await Cart.ComputeTotalsAsync();
            await InvokeAsync(StateHasChanged);
            RequestScanFocus();
        }

        /// <summary>
        /// Maps the UI payment mode onto the cart's tracking fields. The manual card mode stores
        /// "Card" with the configured provider name; the other and split modes store the mode
        /// constant as both method and provider; anything else is recorded as cash with no
        /// reference.
        /// </summary>
        private void ApplyExternalPaymentTrackingToCart()
        {
            // A blank reference is stored as null, not as an empty string, and other references
            // are trimmed.
            var reference = string.IsNullOrWhiteSpace(ExternalPaymentReference)
                ? null
                : ExternalPaymentReference.Trim();

            switch (SelectedPaymentMode)
            {
                case PaymentModeSquareManual:
                    Cart.PaymentMethod = "Card";
                    Cart.PaymentProvider = ManualCardPaymentName;
                    Cart.ExternalPaymentReference = reference;
                    break;

                case PaymentModeOther:
                    Cart.PaymentMethod = PaymentModeOther;
                    Cart.PaymentProvider = PaymentModeOther;
                    Cart.ExternalPaymentReference = reference;
                    break;

                case PaymentModeSplit:
                    Cart.PaymentMethod = PaymentModeSplit;
                    Cart.PaymentProvider = PaymentModeSplit;
                    Cart.ExternalPaymentReference = reference;
                    break;

                default:
                    Cart.PaymentMethod = PaymentModeCash;
                    Cart.PaymentProvider = PaymentModeCash;
                    Cart.ExternalPaymentReference = null;
                    break;
            }

            // Set for every mode, including the cash fallback.
            Cart.PaymentStatus = "Paid";
        }

        /// <summary>
        /// Trims the name and keeps at most 80 characters, so a 100-character name is cut to its
        /// first 80; a null or blank value gives the default label.
        /// </summary>
        private static string NormalizeManualCardPaymentName(string? value)
        {
            var name = string.IsNullOrWhiteSpace(value) ? null : value.Trim();

            if (!string.IsNullOrWhiteSpace(name))
                return name.Length > 80 ? name[..80] : name;

            return "Square Manual";
        }

        private void OpenTipModal()
        {
            // A tip of zero or less shows as an empty input rather than 0.
            TipInput = Cart.TipAmount <= 0 ? null : Cart.TipAmount;
            ShowTipModal = true;
            StateHasChanged();
        }

        private async Task CloseTipModal()
        {
            ShowTipModal = false;
            RequestScanFocus();
            await InvokeAsync(StateHasChanged);
        }

        private async Task SaveTipFromInput()
        {
            // An empty tip input clears the tip by setting it to zero.
            Cart.SetTip(TipInput ?? 0m);
            Totals = await Cart.ComputeTotalsAsync();

            ShowTipModal = false;
            await InvokeAsync(StateHasChanged);
            RequestScanFocus();
        }

        private async Task ApplyTipAmount(decimal amount)
        {
            Cart.SetTip(amount);
            TipInput = Cart.TipAmount <= 0 ? null : Cart.TipAmount;
            Totals = await Cart.ComputeTotalsAsync();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// pct is a fraction, not percentage points: 0.15 on a subtotal of 40.00 gives a tip of
        /// 6.00. The subtotal adds scanned and manual line subtotals, before any discount.
        /// </summary>
        private async Task ApplyTipPercent(decimal pct)
        {
            var subtotal = Cart.Lines.Sum(x => x.LineSubtotal) + Cart.ManualLines.Sum(x => x.LineSubtotal);

            // Two-decimal rounding away from zero, so 12.345 becomes 12.35.
            var tipAmount = Math.Round(subtotal * pct, 2, MidpointRounding.AwayFromZero);

            Cart.SetTip(tipAmount);
            TipInput = Cart.TipAmount <= 0 ? null : Cart.TipAmount;
            Totals = await Cart.ComputeTotalsAsync();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Loads the modal from the cart's current percent, showing an empty input when no discount
        /// is set.
        /// </summary>
        private void OpenDiscountModal()
        {
            DiscountPercent = Cart.DiscountPercent;
            DiscountInput = DiscountPercent > 0 ? DiscountPercent : null;

            RecalcDiscountUi();
            ShowDiscountModal = true;
            StateHasChanged();
        }

        private async Task CloseDiscountModal()
        {
            ShowDiscountModal = false;
            RequestScanFocus();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Promotions tied to this page's vendor; the next property keeps promotions that have no
        /// VendorId.
        /// </summary>
        private IEnumerable<DiscountPromotion> VendorDiscounts =>
            AvailableDiscounts.Where(x => x.VendorId == _vendorId);

        private IEnumerable<DiscountPromotion> OwnerDiscounts =>
            AvailableDiscounts.Where(x => x.VendorId == null);

        /// <summary>
        /// Any promotion whose VendorId differs from this vendor, including null-vendor promotions,
        /// gets the second style.
        /// </summary>
        private string GetDiscountButtonClass(DiscountPromotion d)
        {
            return d.VendorId == _vendorId
                ? "pos-discount-choice pos-discount-choice-vendor"
                : "pos-discount-choice pos-discount-choice-owner";
        }

        /// <summary>
        /// A typed percent clears any selected promotion id. The local fields are read back from
        /// Cart.DiscountPercent rather than from the input, so the page shows what the cart stored.
        /// </summary>
        private async Task SaveDiscountFromInput()
        {
            var pct = DiscountInput ?? 0m;

            SelectedDiscountId = null;
            Cart.SetDiscountPercent(pct);
            DiscountPercent = Cart.DiscountPercent;
            DiscountInput = DiscountPercent > 0 ? DiscountPercent : null;

            Totals = await Cart.ComputeTotalsAsync();
            RecalcDiscountUi();

            ShowDiscountModal = false;
            await InvokeAsync(StateHasChanged);
            RequestScanFocus();
        }

        /// <summary>
        /// Unlike SaveDiscountFromInput, this keeps SelectedDiscountId and leaves the modal open.
        /// </summary>
        private async Task ApplyDiscountPercent(decimal pct)
        {
            Cart.SetDiscountPercent(pct);
            DiscountPercent = Cart.DiscountPercent;
            DiscountInput = DiscountPercent > 0 ? DiscountPercent : null;

            Totals = await Cart.ComputeTotalsAsync();
            RecalcDiscountUi();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Derives the shown discount amount from the cart. For example, 12.5 percent of 80.00
        /// gives 10.00, and 150 percent of 20.00 is capped at 20.00. A zero or negative percent or
        /// subtotal gives 0.
        /// </summary>
        private void RecalcDiscountUi()
        {
            var subtotal = Cart.Lines.Sum(x => x.LineSubtotal) + Cart.ManualLines.Sum(x => x.LineSubtotal);

            DiscountPercent = Cart.DiscountPercent;

            if (DiscountPercent <= 0 || subtotal <= 0)
            {
                DiscountAmount = 0m;
                return;
            }

            DiscountAmount = Math.Round(subtotal * (DiscountPercent / 100m), 2, MidpointRounding.AwayFromZero);

            if (DiscountAmount > subtotal)
                DiscountAmount = subtotal;
        }

        /// <summary>
        /// The overlay is shown and rendered before the scanner starts. The .NET reference is
        /// created once and reused so JavaScript can call OnCameraScan; any start failure becomes
        /// CameraError.
        /// </summary>
        private async Task OpenCameraScanner()
        {
            ShowCameraScanner = true;
            CameraError = null;
            await InvokeAsync(StateHasChanged);

            try
            {
                _dotNetRef ??= DotNetObjectReference.Create(this);
                await JS.InvokeVoidAsync("stCameraScanner.start", _dotNetRef);
            }
            catch
            {
                CameraError = "Camera scanner is not registered.";
            }
        }

        /// <summary>
        /// Loads the phone scanner if needed and waits for a code. A blank result only returns
        /// focus to the scan field; a code equal to QuickKeyCode, ignoring case, opens the
        /// quick-key modal instead of adding a product.
        /// </summary>
        private async Task ScanBarcodeWithPhoneAsync()
        {
            if (IsBusy || IsCompleting) return;

            try
            {
                await EnsureProductBarcodeScannerAsync();

                var code = await JS.InvokeAsync<string?>("dorderexProductBarcodeScanner.scan");
                code = (code ?? "").Trim();

                if (string.IsNullOrWhiteSpace(code))
                {
                    RequestScanFocus();
                    return;
                }

                Barcode = "";

                if (string.Equals(code, QuickKeyCode, StringComparison.OrdinalIgnoreCase))
                {
                    OpenQuickKeyModal();
                    return;
                }

                await AddBarcodeAsync(code);
            }
            catch (Exception ex)
            {
                // Reports the base exception message, including errors from loading or registering
                // the scanner script.
                SetStatusBad("Barcode scan failed: " + ex.GetBaseException().Message);
                RequestScanFocus();
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Loads the scanner script at most once per component. It first checks for the global
        /// scanner; otherwise it injects a script tag with a timestamp query, removing any earlier
        /// tag, and resolves once the global appears or rejects when the URL list runs out. The
        /// flag is set only after a final check passes, so a failed load is retried on the next
        /// scan.
        /// </summary>
        private async Task EnsureProductBarcodeScannerAsync()
        {
            if (_productScannerScriptLoaded)
                return;

            var scriptAlreadyLoaded = await JS.InvokeAsync<bool>(
                "eval",
                "!!(window.dorderexProductBarcodeScanner && window.dorderexProductBarcodeScanner.scan)");

            if (scriptAlreadyLoaded)
            {
                _productScannerScriptLoaded = true;
                return;
            }

            var script = @"
new Promise((resolve, reject) => {

    const urls = [
        '/_content/Dorderex.UI/js/barcode.js'
    ];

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
        if (existing)
            existing.remove();

        const scriptElement = document.createElement('script');

        scriptElement.src =
            urls[index++] +
            '?v=' +
            Date.now();

        scriptElement.dataset.dorderexProductBarcodeScanner = 'true';

        scriptElement.onload = () => {

            if (window.dorderexProductBarcodeScanner &&
                window.dorderexProductBarcodeScanner.scan) {
                resolve(true);
            }
            else {
                tryNext();
            }
        };

        scriptElement.onerror = tryNext;

        document.body.appendChild(scriptElement);
    };

    tryNext();

})
";

            // eval returns the script's Promise, which interop awaits, so a rejection surfaces
            // here as an exception.
            await JS.InvokeAsync<object>(
                "eval",
                script);

            // Checked again after loading so that a resolved load without a registered scanner
            // still fails with a clear error.
            var ok = await JS.InvokeAsync<bool>(
                "eval",
                "!!(window.dorderexProductBarcodeScanner && window.dorderexProductBarcodeScanner.scan)");

            if (!ok)
            {
                throw new InvalidOperationException(
                    "Barcode scanner script loaded, but the scanner was not registered.");
            }

            _productScannerScriptLoaded = true;
        }

        /// <summary>
        /// Hides the overlay even if stopping the camera throws.
        /// </summary>
        private async Task CloseCameraScanner()
        {
            ShowCameraScanner = false;

            try
            {
                await JS.InvokeVoidAsync("stCameraScanner.stop");
            }
            catch
            {
            }

            RequestScanFocus();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Called from JavaScript with a detected code. It hides the overlay and stops the camera
        /// before adding the item; blank or null codes are ignored.
        /// </summary>
        [JSInvokable]
        public async Task OnCameraScan(string code)
        {
            ShowCameraScanner = false;

            try
            {
                await JS.InvokeVoidAsync("stCameraScanner.stop");
            }
            catch
            {
            }

            await InvokeAsync(StateHasChanged);

            var normalized = (code ?? "").Trim();

            if (!string.IsNullOrWhiteSpace(normalized))
            {
                await AddBarcodeAsync(normalized);
            }
        }

        /// <summary>
        /// Cancels and disposes the flash timer token and releases the JavaScript reference; each
        /// of these may be null if it was never created.
        /// </summary>
        public void Dispose()
        {
            _flashCts?.Cancel();
            _flashCts?.Dispose();
            _dotNetRef?.Dispose();
        }

        /// <summary>
        /// Status message with the UTC time it was set.
        /// </summary>
        private sealed record StatusMsg(bool IsBad, string Text, DateTime SetUtc);
        /// <summary>
        /// One split line; the payment type is fixed when the line is created, and only the amount
        /// is editable.
        /// </summary>
        private sealed class SplitPaymentLine
        {
            public SplitPaymentLine(PaymentType paymentType)
            {
                PaymentType = paymentType;
            }

            public PaymentType PaymentType { get; }
            public decimal Amount { get; set; }
        }

    }
}
