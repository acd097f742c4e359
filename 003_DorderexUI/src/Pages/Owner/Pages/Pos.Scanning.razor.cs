/*
 * Handles the point-of-sale page's scan input, payment selection, split payments, tips, cart line
 * display and keyboard focus, using JavaScript interop where the browser is needed. Keyboard
 * Enter, phone scanning and camera scanning all lead to AddBarcodeAsync, which asks Cart to add
 * the code, recomputes Totals and sets the shared _status message. The keyboard and phone paths
 * first open the quick-key modal when the code equals QuickKeyCode. Handlers share the IsBusy and
 * IsCompleting guards and do not move focus themselves; they call RequestScanFocus, and
 * OnAfterRenderAsync focuses the scan box once loading is done and no modal is open.
 * OnPaymentTypeChanged maps the selected mode string to a PaymentType and resets or keeps the
 * split rows that CanCompletePayment checks.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Dorderex.App;
using Dorderex.App.Services;
using Dorderex.Data.Entities;

namespace Dorderex.UI.Pages.Owner.Pages
{
    public partial class Pos
    {
        private string ScanPlaceholder => "ENTER TAG, SCAN BARCODE, OR LOOKUP CODE...";

        private string ScanHelpText => "Enter a tag, scan a barcode, or type a lookup code and press Enter.";

        /// <summary>
        /// The first StatusMsg argument marks the message as an error; each message is stamped with
        /// the current UTC time.
        /// </summary>
        private void SetStatusOk(string text) => _status = new StatusMsg(false, text, DateTime.UtcNow);
        private void SetStatusBad(string text) => _status = new StatusMsg(true, text, DateTime.UtcNow);

        /// <summary>
        /// Besides the message, this hides the not-found actions and forgets the last scanned line,
        /// so each scan starts from a blank status area.
        /// </summary>
        private void ClearStatus()
        {
            _status = null;
            ShowNotFoundActions = false;
            LastScannedLine = null;
        }

        private bool IsBusyOverlay => IsCompleting;
        private string OverlayTitle => "Completing sale…";
        private string OverlaySubtitle => "Writing receipt and saving transaction. Please wait.";

        private string SelectedPaymentTypeValue => SelectedPaymentMode;

        /// <summary>
        /// Square manual mode is shown under ManualCardPaymentName; any mode string not matched
        /// exactly shows "Payment not selected".
        /// </summary>
        private string PaymentTypeDisplay => SelectedPaymentMode switch
        {
            PaymentModeCash => PaymentModeCash,
            PaymentModeSquareManual => ManualCardPaymentName,
            PaymentModeOther => PaymentModeOther,
            PaymentModeSplit => PaymentModeSplit,
            _ => "Payment not selected"
        };

        /// <summary>
        /// Split detection reads the mapped enum, while the two checks below compare the raw mode
        /// string ignoring case.
        /// </summary>
        private bool IsSplitPayment => SelectedPaymentType == PaymentType.Split;

        private bool IsSquareManualPayment =>
            string.Equals(SelectedPaymentMode, PaymentModeSquareManual, StringComparison.OrdinalIgnoreCase);

        private bool IsOtherManualPayment =>
            string.Equals(SelectedPaymentMode, PaymentModeOther, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Sums every split row and rounds to cents with banker's rounding, e.g. a raw sum of
        /// 10.125 becomes 10.12.
        /// </summary>
        private decimal SplitPaidTotal =>
            Math.Round(SplitPayments.Sum(x => x.Amount), 2, MidpointRounding.ToEven);

        /// <summary>
        /// Goes negative on overpayment: total 50.00 with rows 30.00 and 25.00 gives -5.00.
        /// </summary>
        private decimal SplitRemaining =>
            Math.Round(Totals.Total - SplitPaidTotal, 2, MidpointRounding.ToEven);

        /// <summary>
        /// A split sale can complete only when at least one row is positive and the rows add up to
        /// the total exactly. Both shortfall and overpayment block completion.
        /// </summary>
        private bool CanCompletePayment
        {
            get
            {
                if (SelectedPaymentType is null)
                    return false;

                if (IsSplitPayment)
                    return SplitPayments.Any(x => x.Amount > 0) && SplitRemaining == 0;

                return true;
            }
        }

        /// <summary>
        /// Every change clears ExternalPaymentReference. An unrecognised value sets the type to
        /// null and resets the split rows, but leaves Cart.PaymentType as it was. Non-split types
        /// also get fresh split rows, so earlier amounts do not carry over. Choosing Split keeps
        /// any rows already present.
        /// </summary>
        private void OnPaymentTypeChanged(ChangeEventArgs e)
        {
            var raw = e.Value?.ToString() ?? "";

            SelectedPaymentMode = raw;
            ExternalPaymentReference = "";

            // This match is exact and case-sensitive against the mode constants.
            SelectedPaymentType = raw switch
            {
                PaymentModeCash => PaymentType.Cash,
                PaymentModeSquareManual => PaymentType.Square,
                PaymentModeOther => PaymentType.Other,
                PaymentModeSplit => PaymentType.Split,
                _ => null
            };

            if (SelectedPaymentType is null)
            {
                SplitPayments = CreateSplitPaymentLines();
                return;
            }

            Cart.PaymentType = SelectedPaymentType.Value;

            if (SelectedPaymentType == PaymentType.Split)
            {
                EnsureSplitRows();
                return;
            }

            SplitPayments = CreateSplitPaymentLines();
        }

        /// <summary>
        /// Bad text becomes 0 and negatives are clamped to 0. The value is then rounded to cents
        /// with banker's rounding, so "12.345" is stored as 12.34. Parsing uses the current
        /// culture's number format.
        /// </summary>
        private void OnSplitPaymentAmountChanged(PaymentType paymentType, ChangeEventArgs e)
        {
            // Makes sure the rows exist before looking one up, so an edit made while the list is
            // empty is not lost.
            EnsureSplitRows();

            // Rows exist only for Cash, Square and Other, so any other payment type is ignored
            // here.
            var line = SplitPayments.FirstOrDefault(x => x.PaymentType == paymentType);
            if (line is null)
                return;

            if (!decimal.TryParse(e.Value?.ToString(), out var value))
                value = 0m;

            if (value < 0m)
                value = 0m;

            line.Amount = Math.Round(value, 2, MidpointRounding.ToEven);
        }

        /// <summary>
        /// Rebuilds only when the list is empty, so amounts already typed are kept.
        /// </summary>
        private void EnsureSplitRows()
        {
            if (SplitPayments.Count == 0)
                SplitPayments = CreateSplitPaymentLines();
        }

        /// <summary>
        /// Builds one row each for Cash, Square and Other; Split itself never has a row.
        /// </summary>
        private static List<SplitPaymentLine> CreateSplitPaymentLines()
        {
            return new List<SplitPaymentLine>
    {
        new(PaymentType.Cash),
        new(PaymentType.Square),
        new(PaymentType.Other)
    };
        }

        /// <summary>
        /// True when either the loaded market or the local flag says owner-store mode.
        /// </summary>
        private bool IsOwnerStoreMode => Market?.IsOwnerStoreMode == true || _isOwnerStoreMode;

        /// <summary>
        /// Does nothing for a blank URL; a blank title falls back to "Product image".
        /// </summary>
        private void OpenImagePreview(string? imageUrl, string? title)
        {
            if (string.IsNullOrWhiteSpace(imageUrl))
                return;

            ImagePreviewUrl = imageUrl;
            ImagePreviewTitle = string.IsNullOrWhiteSpace(title) ? "Product image" : title;
            ShowImagePreviewModal = true;
        }

        /// <summary>
        /// Resets the preview to its defaults and asks for scan focus, which is applied on the next
        /// render.
        /// </summary>
        private async Task CloseImagePreview()
        {
            ShowImagePreviewModal = false;
            ImagePreviewUrl = null;
            ImagePreviewTitle = "Product image";
            RequestScanFocus();
            await InvokeAsync(StateHasChanged);
        }

        private void ClearLastScannedLine()
        {
            LastScannedLine = null;
        }

        /// <summary>
        /// Case-insensitive match on "OwnerStore"; null gives false.
        /// </summary>
        private static bool IsOwnerStoreModeValue(string? publicSiteMode)
        {
            return string.Equals(publicSiteMode, "OwnerStore", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Stays empty until vendor setup exists, a location is chosen, a vendor item number is
        /// typed and the location is found in _locationOptions. Only then does it ask
        /// VendorTagCode.Build for the code.
        /// </summary>
        private string NewProductLookupCodePreview
        {
            get
            {
                if (!HasVendorSetup)
                    return "";

                if (NewProductLocationId == null || string.IsNullOrWhiteSpace(NewProductVendorItemNumber))
                    return "";

                var location = _locationOptions.FirstOrDefault(x => x.Id == NewProductLocationId.Value);
                if (location == null)
                    return "";

                return VendorTagCode.Build(location.LocationCode, NewProductVendorItemNumber);
            }
        }


        /// <summary>
        /// ImageUrl hands back StorageKey unchanged.
        /// </summary>
        private sealed record LineImageRow(int ProductId, string? StorageKey, string? Barcode)
        {
            public string? ImageUrl => StorageKey;
        }

        /// <summary>
        /// Build a unified list of cart lines for display.
        /// Products come from Cart.Lines, manual rows come from Cart.ManualLines.
        /// </summary>
        private List<UiLine> CartLinesAll => BuildLines();

        /// <summary>
        /// Product rows are keyed "P:" plus the product id. Manual rows are keyed "M:" plus their
        /// Guid in "N" format, which is 32 hex digits with no hyphens. A product with no image of
        /// its own takes one from _productImageMap if present.
        /// </summary>
        private List<UiLine> BuildLines()
        {
            var list = new List<UiLine>();

            foreach (var x in Cart.Lines)
            {
                list.Add(new UiLine
                {
                    Key = "P:" + x.ProductId,
                    IsManual = false,
                    ProductId = x.ProductId,
                    ManualKey = null,
                    Name = x.Name,
                    Barcode = x.Barcode,
                    UnitPrice = x.UnitPrice,
                    Quantity = x.Quantity,
                    AddedUtc = x.AddedUtc,
                    Taxable = x.Taxable,
                    VendorName = x.VendorName,
                    LocationCode = x.LocationCode,
                    LookupCode = x.LookupCode,
                    ImageUrl = !string.IsNullOrWhiteSpace(x.ImageUrl)
                        ? x.ImageUrl
                        : (_productImageMap.TryGetValue(x.ProductId, out var u) ? u : null)
                });
            }

            // Manual rows have an empty barcode, no lookup code and no image.
            foreach (var m in Cart.ManualLines)
            {
                list.Add(new UiLine
                {
                    Key = "M:" + m.Key.ToString("N"),
                    IsManual = true,
                    IsManualVendorItem = m.IsManualVendorItem,
                    ProductId = null,
                    ManualKey = m.Key,
                    Name = m.Description,
                    Barcode = "",
                    UnitPrice = m.UnitPrice,
                    Quantity = m.Quantity,
                    AddedUtc = m.AddedUtc,
                    Taxable = m.Taxable,
                    VendorName = m.VendorName,
                    LocationCode = m.LocationCode,
                    LookupCode = null
                });
            }

            // Newest first by AddedUtc, so FirstOrDefault gives the most recently added line;
            // LastScannedLine relies on this. The sort is stable, so on equal times product rows
            // stay ahead of manual rows.
            return list.OrderByDescending(x => x.AddedUtc).ToList();
        }

        /// <summary>
        /// Manual rows show "Vendor item" or "Owner item" plus any location code. Product rows show
        /// the lookup code, or the barcode only when there is no lookup code, then location and
        /// vendor. For example lookup "A1-100", location "A1" and vendor "Vendor" give "A1-100 • A1
        /// • Vendor".
        /// </summary>
        private string GetCartLineMeta(UiLine line)
        {
            if (line.IsManual)
            {
                var manualParts = new List<string>
        {
            line.IsManualVendorItem ? "Vendor item" : "Owner item"
        };

                if (!string.IsNullOrWhiteSpace(line.LocationCode))
                    manualParts.Add(line.LocationCode!);

                return string.Join(" • ", manualParts);
            }

            var parts = new List<string>();

            if (!string.IsNullOrWhiteSpace(line.LookupCode))
                parts.Add(line.LookupCode!);
            else if (!string.IsNullOrWhiteSpace(line.Barcode))
                parts.Add(line.Barcode!);

            if (!string.IsNullOrWhiteSpace(line.LocationCode))
                parts.Add(line.LocationCode!);

            if (!string.IsNullOrWhiteSpace(line.VendorName))
                parts.Add(line.VendorName!);

            return parts.Count == 0 ? "" : string.Join(" • ", parts);
        }

        /// <summary>
        /// Rebuilt from the combined cart on each read, in the same newest-first order.
        /// </summary>
        private List<ReceiptLine> ReceiptLines => CartLinesAll
            .Select(l => new ReceiptLine(l.Name, l.Quantity, l.LineSubtotal))
            .ToList();

        /// <summary>
        /// Only sets a flag; OnAfterRenderAsync does the focusing after the next render.
        /// </summary>
        private void RequestScanFocus()
        {
            _focusScanRequested = true;
        }

        /// <summary>
        /// Any open modal stops automatic scan focus and triggers the leave warning.
        /// </summary>
        private bool AnyModalOpen =>
            ShowReceipt || ShowPriceCheckModal || ShowImagePreviewModal || ShowAddModal || ShowManualAddModal ||
            ShowQuickKeyModal || ShowTipModal || ShowCameraScanner || ShowConfirmNewSale || ShowDiscountModal;

        /// <summary>
        /// No warning while a sale is completing; otherwise a non-empty cart or an open modal
        /// triggers one.
        /// </summary>
        private bool ShouldWarnBeforeLeavingPos =>
            !IsCompleting && (Cart.Lines.Count > 0 || Cart.ManualLines.Count > 0 || AnyModalOpen);

        /// <summary>
        /// Shows the browser's confirm dialog, worded by whether the cart has items; choosing
        /// cancel blocks the navigation.
        /// </summary>
        private async Task ConfirmLeavingPosAsync(LocationChangingContext context)
        {
            if (!ShouldWarnBeforeLeavingPos)
                return;

            var message = Cart.Lines.Count > 0 || Cart.ManualLines.Count > 0
                ? "You have items in the POS cart. Leave this page anyway?"
                : "A POS window is still open. Leave this page anyway?";

            var leave = await JS.InvokeAsync<bool>("confirm", message);

            if (!leave)
                context.PreventNavigation();
        }

        private void OpenTipModal()
        {
            // A zero or negative tip shows as an empty input rather than 0.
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
            // An empty input saves a zero tip; totals are recomputed before the modal closes.
            Cart.SetTip(TipInput ?? 0m);
            Totals = await Cart.ComputeTotalsAsync();
            ShowTipModal = false;

            RequestScanFocus();
            await InvokeAsync(StateHasChanged);
        }

        private async Task ApplyTipAmount(decimal amount)
        {
            Cart.SetTip(amount);
            TipInput = Cart.TipAmount <= 0 ? null : Cart.TipAmount;
            Totals = await Cart.ComputeTotalsAsync();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// pct is a fraction applied to the summed line subtotals of products and manual rows, not
        /// to Totals. The result is rounded half away from zero, so 47.50 × 0.15 = 7.125 becomes
        /// 7.13.
        /// </summary>
        private async Task ApplyTipPercent(decimal pct)
        {
            var subtotal = Cart.Lines.Sum(x => x.LineSubtotal)
                         + Cart.ManualLines.Sum(x => x.LineSubtotal);

            var tip = Math.Round(subtotal * pct, 2, MidpointRounding.AwayFromZero);

            Cart.SetTip(tip);
            TipInput = Cart.TipAmount <= 0 ? null : Cart.TipAmount;
            Totals = await Cart.ComputeTotalsAsync();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Any refresh failure is swallowed so the page keeps working.
        /// </summary>
        private async Task RefreshSetupStatusAsync()
        {
            try
            {
                await SetupStatus.RefreshAsync();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Uses the stPos focus helper when the JS probe succeeded, and installs the kiosk refocus
        /// handler once. If JS is not ready or throws, it falls back to Blazor's element focus.
        /// Errors from that fallback are ignored too.
        /// </summary>
        private async Task FocusScanAsync()
        {
            try
            {
                if (_jsReady)
                {
                    await JS.InvokeVoidAsync("stPos.focusScan", "barcodeInput");

                    if (!_kioskInstalled)
                    {
                        await JS.InvokeVoidAsync("stPos.installKioskRefocus", "barcodeInput");
                        _kioskInstalled = true;
                    }

                    return;
                }
            }
            catch
            {
                // fall through to Blazor focus
            }

            try
            {
                await _barcodeRef.FocusAsync();
            }
            catch
            {
            }
        }

        /// <summary>
        /// On first render, the JS probe, device detection and kiosk install are each wrapped
        /// separately, so any failure leaves desktop and no-JS defaults. Pending focus requests are
        /// then served. The last block focuses the scan box after every render once loading is done
        /// and no modal is open, whether or not a request is pending.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                try
                {
                    _jsReady = await JS.InvokeAsync<bool>("stPos.ready");
                }
                catch
                {
                    _jsReady = false;
                }

                try
                {
                    if (_jsReady)
                    {
                        var ua = await JS.InvokeAsync<string>("stPos.getUserAgent");
                        // Plain substring checks; any user agent without these words counts as not
                        // mobile, and a null result lands in the catch below.
                        IsMobileDevice = ua.Contains("Android") || ua.Contains("iPhone") || ua.Contains("iPad");
                    }
                    else
                    {
                        IsMobileDevice = false;
                    }
                }
                catch
                {
                    IsMobileDevice = false;
                }

                try
                {
                    if (_jsReady && !_kioskInstalled)
                    {
                        await JS.InvokeVoidAsync("stPos.installKioskRefocus", "barcodeInput");
                        _kioskInstalled = true;
                    }
                }
                catch
                {
                }
            }

            // The flag is cleared only when focus can actually be applied, so a request made while
            // a modal is open waits for it to close.
            if (_focusScanRequested && !_loading && string.IsNullOrWhiteSpace(_pageError) && !AnyModalOpen)
            {
                _focusScanRequested = false;
                await FocusScanAsync();
            }

            // Focuses the manual-add location field only while that modal is showing.
            if (_focusManualLocationRequested && ShowManualAddModal)
            {
                _focusManualLocationRequested = false;
                try
                {
                    await _manualLocationRef.FocusAsync();
                }
                catch
                {
                }
            }

            // Focuses the quick-key description once the quick-key modal has rendered.
            if (_focusQuickKeyRequested && ShowQuickKeyModal)
            {
                _focusQuickKeyRequested = false;
                try
                {
                    await _quickKeyDescRef.FocusAsync();
                }
                catch
                {
                }
            }

            // Unlike the request check above, this does not look at _pageError.
            if (!_loading && !AnyModalOpen)
            {
                await FocusScanAsync();
            }
        }

        /// <summary>
        /// Ignored while busy or completing. An empty or cancelled scan just asks for scan focus
        /// again. Failures are shown using the innermost exception's message.
        /// </summary>
        private async Task ScanBarcodeWithPhoneAsync()
        {
            if (IsBusy || IsCompleting)
                return;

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

                // Clears the text box so typed input is not reused after a phone scan.
                Barcode = "";

                // The quick-key code opens the manual entry modal instead of a product lookup.
                if (string.Equals(code, QuickKeyCode, StringComparison.OrdinalIgnoreCase))
                {
                    OpenQuickKeyModal();
                    return;
                }

                await AddBarcodeAsync(code);
            }
            catch (Exception ex)
            {
                SetStatusBad("Barcode scan failed: " + ex.GetBaseException().Message);
                RequestScanFocus();
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Once the scanner is known to be registered, later calls return at once. Otherwise a
        /// script tag is injected with a timestamp query to bypass caching, after removing any
        /// earlier tag carrying the same data attribute. The promise resolves when the scanner
        /// object appears and rejects when the URL list runs out.
        /// </summary>
        private async Task EnsureProductBarcodeScannerAsync()
        {
            if (_productScannerScriptLoaded)
                return;

            var exists = await JS.InvokeAsync<bool>(
                "eval",
                "!!(window.dorderexProductBarcodeScanner && window.dorderexProductBarcodeScanner.scan)");

            if (exists)
            {
                _productScannerScriptLoaded = true;
                return;
            }

            // The scanner lives in the Dorderex.UI RCL, so load it from the RCL static asset path.
            await JS.InvokeAsync<object>(
                "eval",
                @"new Promise((resolve, reject) => {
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
        })");

            // Checks registration again after loading and throws if the global is still missing;
            // the phone-scan handler reports that as a failed scan.
            var loaded = await JS.InvokeAsync<bool>(
                "eval",
                "!!(window.dorderexProductBarcodeScanner && window.dorderexProductBarcodeScanner.scan)");

            if (!loaded)
                throw new InvalidOperationException("Barcode scanner script loaded, but the scanner was not registered.");

            _productScannerScriptLoaded = true;
        }

        /// <summary>
        /// The modal is shown and rendered before the camera starts, so the JS side has its
        /// container. One DotNetObjectReference is created and reused, and JS uses it to call
        /// OnCameraScan. A start failure leaves the modal open with an error message.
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

        private async Task CloseCameraScanner()
        {
            ShowCameraScanner = false;
            // Stop errors are ignored so the modal always closes.
            try { await JS.InvokeVoidAsync("stCameraScanner.stop"); } catch { }
            RequestScanFocus();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Called from JS with the decoded code. It closes the scanner and stops the camera before
        /// lookup, and ignores blank codes. Codes are passed straight to AddBarcodeAsync, without
        /// the QuickKeyCode check the keyboard and phone paths make.
        /// </summary>
        [JSInvokable]
        public async Task OnCameraScan(string code)
        {
            ShowCameraScanner = false;
            try { await JS.InvokeVoidAsync("stCameraScanner.stop"); } catch { }
            await InvokeAsync(StateHasChanged);

            code = (code ?? "").Trim();
            if (!string.IsNullOrWhiteSpace(code))
                await AddBarcodeAsync(code);
        }

        protected override void OnInitialized()
        {
            TitleService.Set("POS");
        }

        /// <summary>
        /// Acts only on Enter, and only when not busy or completing and a workspace is set; an
        /// empty Guid means none.
        /// </summary>
        private async Task OnKeyDown(KeyboardEventArgs e)
        {
            if (e.Key != "Enter")
                return;

            if (IsBusy || IsCompleting)
                return;

            if (_workspaceId == Guid.Empty)
                return;

            var scanned = (Barcode ?? "").Trim();
            if (string.IsNullOrWhiteSpace(scanned))
                return;

            // Clears and re-renders the box before the lookup, so the field is empty while the
            // cart call is awaited.
            Barcode = "";
            await InvokeAsync(StateHasChanged);

            if (string.Equals(scanned, QuickKeyCode, StringComparison.OrdinalIgnoreCase))
            {
                OpenQuickKeyModal();
                return;
            }

            await AddBarcodeAsync(scanned);
        }

        /// <summary>
        /// Resets the quick-key form. The location is preselected only when exactly one option
        /// exists, and focus on the description field is requested for after render.
        /// </summary>
        private void OpenQuickKeyModal()
        {
            ClearStatus();
            QuickKeyError = null;
            QuickKeyDesc = "";
            QuickKeyPrice = 0m;
            QuickKeyQty = 1;
            QuickKeyLocationId = _locationOptions.Count == 1 ? _locationOptions[0].Id : null;
            ShowQuickKeyModal = true;
            _focusQuickKeyRequested = true;
            StateHasChanged();
        }

        /// <summary>
        /// Clears the message after two seconds only if it is still this same success text. A newer
        /// message, or any error set in the meantime, stays.
        /// </summary>
        private async Task SetStatusOkAutoClear(string text)
        {
            _status = new StatusMsg(false, text, DateTime.UtcNow);
            StateHasChanged();

            await Task.Delay(2000);

            if (_status?.Text == text && !_status.IsBad)
            {
                _status = null;
                StateHasChanged();
            }
        }

        private async Task CloseQuickKeyModal()
        {
            QuickKeyError = null;
            ShowQuickKeyModal = false;
            RequestScanFocus();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Checks description, then price, then quantity, returning early with an error; the
        /// finally block still clears IsBusy and restores focus. Vendor details are looked up only
        /// when vendor setup exists and a location is chosen. Otherwise the line is an owner item
        /// with no vendor fields. Quick-key lines are always taxable.
        /// </summary>
        private async Task AddQuickKeyLine()
        {
            if (IsBusy || IsCompleting)
                return;

            try
            {
                IsBusy = true;
                QuickKeyError = null;

                var desc = (QuickKeyDesc ?? "").Trim();
                if (string.IsNullOrWhiteSpace(desc))
                {
                    QuickKeyError = "Description is required.";
                    try { await _quickKeyDescRef.FocusAsync(); } catch { }
                    return;
                }

                if (QuickKeyPrice <= 0m)
                {
                    QuickKeyError = "Price must be greater than 0.";
                    try { await _quickKeyPriceRef.FocusAsync(); } catch { }
                    return;
                }

                if (QuickKeyQty < 1)
                {
                    QuickKeyError = "Quantity must be at least 1.";
                    return;
                }

                int? locationId = null;
                string? locationCode = null;
                int? vendorId = null;
                string? vendorName = null;
                decimal? standardCommissionPercent = null;
                decimal? noUploadExtraCommissionPercent = null;

                if (HasVendorSetup && QuickKeyLocationId.HasValue)
                {
                    var vendor = await ResolveVendorFromLocationAsync(QuickKeyLocationId.Value);
                    if (vendor is null)
                    {
                        QuickKeyError = "Selected location was not found.";
                        return;
                    }

                    locationId = QuickKeyLocationId.Value;
                    locationCode = vendor.LocationCode;
                    vendorId = vendor.VendorId;
                    vendorName = vendor.VendorName;
                    standardCommissionPercent = vendor.StandardCommissionPercent;
                    noUploadExtraCommissionPercent = vendor.NoUploadExtraCommissionPercent;
                }

                // The workspace is set on the cart before the manual line is added.
                Cart.SetWorkspace(_workspaceId);

                await Cart.AddManualLineAsync(new ManualCartLineInput
                {
                    VendorId = vendorId,
                    VendorName = vendorName,
                    LocationId = locationId,
                    LocationCode = locationCode,
                    Description = desc,
                    UnitPrice = QuickKeyPrice,
                    Quantity = QuickKeyQty,
                    Taxable = true,
                    IsManualVendorItem = vendorId.HasValue,
                    StandardCommissionPercent = standardCommissionPercent,
                    NoUploadExtraCommissionPercent = noUploadExtraCommissionPercent
                });

                ShowQuickKeyModal = false;
                QuickKeyError = null;
                // CartLinesAll is newest first, so this picks the line with the latest AddedUtc.
                LastScannedLine = CartLinesAll.FirstOrDefault();

                // Awaited here, so the totals recompute and the IsBusy reset wait out the
                // two-second status delay.
                await SetStatusOkAutoClear("Quick key item added to cart.");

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
        /// Enter does nothing while the description is blank, moves to the price field while the
        /// price is not positive, and otherwise submits.
        /// </summary>
        private async Task OnQuickKeyFieldKeyDown(KeyboardEventArgs e)
        {
            if (e.Key != "Enter")
                return;

            if (!ShowQuickKeyModal)
                return;

            if (string.IsNullOrWhiteSpace(QuickKeyDesc))
                return;

            if (QuickKeyPrice <= 0m)
            {
                try { await _quickKeyPriceRef.FocusAsync(); } catch { }
                return;
            }

            await AddQuickKeyLine();
        }

        /// <summary>
        /// On success it flashes the box, plays the success sound and marks the newest line. On
        /// failure it plays the error sound and shows the not-found actions. The new-product form
        /// is filled with the scanned code, and the manual-entry fields are reset.
        /// </summary>
        private async Task AddBarcodeAsync(string scanned)
        {
            IsBusy = true;
            ClearStatus();

            try
            {
                var (ok, message) = await Cart.AddByBarcodeAsync(scanned);

                if (ok)
                {
                    await FlashScanAsync(true);
                    await JS.InvokeVoidAsync("Dorderex.audio.success");
                    LastScannedLine = CartLinesAll.FirstOrDefault();
                    // Not awaited, so totals are recomputed right away while the two-second clear
                    // runs on its own.
                    _ = SetStatusOkAutoClear(message);
                }
                else
                {
                    await FlashScanAsync(false);
                    await JS.InvokeVoidAsync("Dorderex.audio.error");
                    SetStatusBad(message);

                    ShowNotFoundActions = true;
                    NewProductBarcode = scanned;
                    NewProductName = "";
                    NewProductPrice = 0m;
                    NewProductTaxable = true;
                    NewProductLocationId = null;
                    NewProductVendorItemNumber = "";

                    ManualDesc = "";
                    ManualPrice = 0m;
                    ManualQty = 1;
                    ManualLocationId = null;
                }

                // Totals and the discount display are refreshed after both success and failure.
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
    }
}
