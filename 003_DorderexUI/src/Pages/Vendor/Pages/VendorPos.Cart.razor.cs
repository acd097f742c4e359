/*
 * Runs the cart side of the vendor POS screen. It handles payment mode selection and split tender
 * checks, merges scanned product lines and manual lines into one list with the newest first, and
 * adds items when Enter is pressed in the scan box. It also changes line quantities through
 * prefixed string keys, opens and closes modals, and creates products or manual items from the
 * not-found flow. Every action that changes the cart recomputes Totals through
 * Cart.ComputeTotalsAsync and then calls RecalcDiscountUi. Focus requests are only flags here;
 * OnAfterRenderAsync acts on them after the next render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Dorderex.App.Services;
using Dorderex.Core.POS;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Services;

namespace Dorderex.UI.Pages.Vendor.Pages;

public partial class VendorPos : ComponentBase, IDisposable
{
    private string SelectedPaymentTypeValue =>
    SelectedPaymentMode;

    /// <summary>
    /// An empty or unrecognised mode string falls through to "Payment not selected", so the label
    /// never shows a raw mode value.
    /// </summary>
    private string PaymentTypeDisplay =>
    SelectedPaymentMode switch
    {
        PaymentModeCash => "Cash",
        PaymentModeSquareManual => ManualCardPaymentName,
        PaymentModeOther => "Other",
        PaymentModeSplit => "Split",
        _ => "Payment not selected"
    };

    private void OnPaymentTypeChanged(ChangeEventArgs e)
    {
        var value = e.Value?.ToString() ?? "";
        SelectedPaymentMode = value;
        // The external reference is cleared on every change of mode, so a reference typed for one
        // tender is not carried into another.
        ExternalPaymentReference = "";

        SelectedPaymentType = value switch
        {
            PaymentModeCash => PaymentType.Cash,
            PaymentModeSquareManual => PaymentType.SquareManual,
            PaymentModeOther => PaymentType.Other,
            PaymentModeSplit => PaymentType.Split,
            _ => null
        };

        // An unrecognised value leaves SelectedPaymentType null and resets the split rows, but
        // Cart.PaymentType keeps whatever it held before.
        if (SelectedPaymentType is null)
        {
            SplitPayments = CreateSplitPaymentLines();
            return;
        }

        Cart.PaymentType = SelectedPaymentType.Value;

        // Choosing Split keeps any existing split amounts because EnsureSplitRows only builds rows
        // when the list is empty; every other known mode replaces the rows with fresh ones.
        if (SelectedPaymentType.Value == PaymentType.Split)
        {
            EnsureSplitRows();
            return;
        }

        SplitPayments = CreateSplitPaymentLines();
    }

    private bool IsSplitPayment =>
        SelectedPaymentType is PaymentType.Split;

    private bool IsSquareManualPayment =>
        string.Equals(SelectedPaymentMode, PaymentModeSquareManual, StringComparison.OrdinalIgnoreCase);

    private bool IsOtherManualPayment =>
        string.Equals(SelectedPaymentMode, PaymentModeOther, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Rounds to 2 decimals with banker's rounding. SplitRemaining is derived from this sum and can
    /// go negative when the tenders exceed the total.
    /// </summary>
    private decimal SplitPaidTotal =>
        Math.Round(SplitPayments.Sum(x => x.Amount), 2, MidpointRounding.ToEven);

    private decimal SplitRemaining =>
        Math.Round(Totals.Total - SplitPaidTotal, 2, MidpointRounding.ToEven);

    private bool CanCompletePayment
    {
        get
        {
            if (SelectedPaymentType is null)
            {
                return false;
            }

            if (IsSplitPayment)
            {
                // A split sale needs at least one positive tender and an exact match to the total.
                // For a total of 25.00, cash 10.00 plus card 15.00 gives a remaining of 0, so the
                // sale can complete; cash 10.00 plus card 16.00 gives -1.00, so it is blocked.
                return SplitPayments.Any(x => x.Amount > 0m) && SplitRemaining == 0m;
            }

            return true;
        }
    }

    private void OnSplitPaymentAmountChanged(PaymentType paymentType, ChangeEventArgs e)
    {
        // Rows are created first so that an amount typed before any rows exist still has a line to
        // land on.
        EnsureSplitRows();

        var line = SplitPayments.FirstOrDefault(x => x.PaymentType == paymentType);
        // A payment type with no row, such as Split itself, is ignored.
        if (line is null)
        {
            return;
        }

        // Unparseable input and negative input both become 0. decimal.TryParse uses the current
        // culture, so the decimal separator follows the browser or server culture.
        if (!decimal.TryParse(e.Value?.ToString(), out var amount))
        {
            amount = 0m;
        }

        if (amount < 0m)
        {
            amount = 0m;
        }

        // Banker's rounding to cents: 1.005 becomes 1.00 and 1.015 becomes 1.02.
        line.Amount = Math.Round(amount, 2, MidpointRounding.ToEven);
    }

    private void EnsureSplitRows()
    {
        if (SplitPayments.Count == 0)
        {
            SplitPayments = CreateSplitPaymentLines();
        }
    }

    /// <summary>
    /// One row per concrete tender; Split is never a row of its own.
    /// </summary>
    private static List<SplitPaymentLine> CreateSplitPaymentLines()
    {
        return
        [
            new SplitPaymentLine(PaymentType.Cash),
            new SplitPaymentLine(PaymentType.SquareManual),
            new SplitPaymentLine(PaymentType.Other)
        ];
    }

    private string ScanPlaceholder => "ENTER TAG, SCAN BARCODE, OR LOOKUP CODE...";
    private string ScanHelpText => "Enter a tag, scan a barcode, or type a lookup code and press Enter.";

    private bool IsBusyOverlay => IsCompleting;
    private string OverlayTitle => "Completing sale…";
    private string OverlaySubtitle => "Writing receipt and saving transaction. Please wait.";

    /// <summary>
    /// Any open modal suppresses the automatic scan-box focus in OnAfterRenderAsync and also
    /// triggers the leave-page warning.
    /// </summary>
    private bool AnyModalOpen =>
        ShowReceipt || ShowAddModal || ShowManualAddModal || ShowQuickKeyModal || ShowTipModal || ShowCameraScanner || ShowConfirmNewSale || ShowPriceCheckModal || ShowDiscountModal;

    /// <summary>
    /// No warning is raised while a sale is completing, so navigation after completion is not held
    /// up by the cart that is about to be cleared.
    /// </summary>
    private bool ShouldWarnBeforeLeavingPos =>
        !IsCompleting && (Cart.Lines.Count > 0 || Cart.ManualLines.Count > 0 || AnyModalOpen);

    /// <summary>
    /// Uses the browser's confirm dialog; if the user cancels, navigation is stopped through the
    /// LocationChangingContext. The message depends on whether the cart holds lines or only a modal
    /// is open.
    /// </summary>
    private async Task ConfirmLeavingPosAsync(LocationChangingContext context)
    {
        if (!ShouldWarnBeforeLeavingPos)
            return;

        var leave = await JS.InvokeAsync<bool>(
            "confirm",
            Cart.Lines.Count > 0 || Cart.ManualLines.Count > 0
                ? "You have items in the POS cart. Leave this page anyway?"
                : "A POS window is still open. Leave this page anyway?");

        if (!leave)
            context.PreventNavigation();
    }

    private string NewProductLookupCodePreview
    {
        get
        {
            // The preview stays empty until vendor setup exists, a location is chosen, an item
            // number is typed and the location is found among the loaded options.
            if (!HasVendorSetup)
                return "";

            if (!NewProductLocationId.HasValue || string.IsNullOrWhiteSpace(NewProductVendorItemNumber))
                return "";

            var location = _locationOptions.FirstOrDefault(x => x.Id == NewProductLocationId.Value);
            if (location is null)
                return "";

            return VendorTagCode.Build(location.LocationCode, NewProductVendorItemNumber);
        }
    }



    // ===== POS LINES (single list) =====
    private List<UiLine> CartLinesAll => BuildLines();

    /// <summary>
    /// Builds a new list on every read of CartLinesAll. Product keys are "P:" plus the product id;
    /// manual keys are "M:" plus the Guid in "N" format, which is 32 hex digits with no hyphens.
    /// IncAny, DecAny and RemoveAny parse these keys back.
    /// </summary>
    private List<UiLine> BuildLines()
    {
        var lines = new List<UiLine>();

        foreach (var l in Cart.Lines)
        {
            lines.Add(new UiLine
            {
                Key = "P:" + l.ProductId,
                IsManual = false,
                ProductId = l.ProductId,
                Name = l.Name,
                Barcode = l.Barcode,
                UnitPrice = l.UnitPrice,
                Quantity = l.Quantity,
                AddedUtc = l.AddedUtc,
                Taxable = l.Taxable,
                VendorName = l.VendorName,
                LocationCode = l.LocationCode,
                LookupCode = l.LookupCode
            });
        }

        foreach (var m in Cart.ManualLines)
        {
            lines.Add(new UiLine
            {
                Key = "M:" + m.Key.ToString("N"),
                IsManual = true,
                ManualKey = m.Key,
                Name = m.Description,
                Barcode = "",
                UnitPrice = m.UnitPrice,
                Quantity = m.Quantity,
                AddedUtc = m.AddedUtc,
                Taxable = m.Taxable,
                VendorName = m.VendorName,
                LocationCode = m.LocationCode
            });
        }

        // Sorting by AddedUtc descending puts the most recently added item at the top, whether it
        // is a product line or a manual line.
        return lines.OrderByDescending(x => x.AddedUtc).ToList();
    }

    // receipt lines should be based on what's actually in the cart, not Totals.Lines
    private List<ReceiptLine> ReceiptLines =>
        CartLinesAll
            .Select(l => new ReceiptLine(l.Name, l.Quantity, l.LineSubtotal))
            .ToList();

    // ===== STATUS =====
    private string GetCartLineMeta(UiLine line)
    {
        // Manual lines show "Vendor item" and the location. Product lines prefer the lookup code
        // over the barcode, then add the location and vendor name. For lookup code A12001,
        // location A12 and vendor North, the result is "A12001 • A12 • North".
        if (line.IsManual)
        {
            var parts = new List<string> { "Vendor item" };

            if (!string.IsNullOrWhiteSpace(line.LocationCode))
                parts.Add(line.LocationCode!);

            return string.Join(" • ", parts);
        }

        var values = new List<string>();

        if (!string.IsNullOrWhiteSpace(line.LookupCode))
            values.Add(line.LookupCode!);
        else if (!string.IsNullOrWhiteSpace(line.Barcode))
            values.Add(line.Barcode!);

        if (!string.IsNullOrWhiteSpace(line.LocationCode))
            values.Add(line.LocationCode!);

        if (!string.IsNullOrWhiteSpace(line.VendorName))
            values.Add(line.VendorName!);

        return values.Count == 0 ? "" : string.Join(" • ", values);
    }

    /// <summary>
    /// The first argument marks the message as an error (true) or success (false), and the UTC time
    /// is stored with the text.
    /// </summary>
    private void SetStatusOk(string text) => _status = new StatusMsg(false, text, DateTime.UtcNow);
    private void SetStatusBad(string text) => _status = new StatusMsg(true, text, DateTime.UtcNow);
    private void ClearStatus()
    {
        _status = null;
        // Clearing the status also hides the not-found actions, so they disappear as soon as the
        // next scan starts.
        ShowNotFoundActions = false;
    }

    /// <summary>
    /// Only sets a flag. OnAfterRenderAsync focuses the box once loading is done, there is no page
    /// error and no modal is open.
    /// </summary>
    private void RequestScanFocus() => _focusScanRequested = true;

    protected override async Task OnInitializedAsync()
    {
        await LoadAsync();
    }

    /// <summary>
    /// Blazor runs OnInitialized before OnInitializedAsync, so the title is set before LoadAsync
    /// starts.
    /// </summary>
    protected override void OnInitialized()
        => TitleService.Set("POS");

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Detect JS readiness
            try
            {
                // If the stPos helper is missing or throws, _jsReady stays false. Later focus
                // calls then fall back to the element reference.
                var ready = await JS.InvokeAsync<bool>("stPos.ready");
                _jsReady = ready;
            }
            catch { _jsReady = false; }

            // Mobile detect
            try
            {
                if (_jsReady)
                {
                    var ua = await JS.InvokeAsync<string>("stPos.getUserAgent");
                    // Mobile detection is a plain substring check on the user agent for Android,
                    // iPhone or iPad.
                    IsMobileDevice = ua.Contains("Android") || ua.Contains("iPhone") || ua.Contains("iPad");
                }
                else IsMobileDevice = false;
            }
            catch { IsMobileDevice = false; }

            // Install kiosk refocus
            try
            {
                // _kioskInstalled ensures the refocus handler is installed only once for the
                // barcodeInput element, whether here or in FocusScanAsync.
                if (_jsReady && !_kioskInstalled)
                {
                    await JS.InvokeVoidAsync("stPos.installKioskRefocus", "barcodeInput");
                    _kioskInstalled = true;
                }
            }
            catch { }
        }

        // Only focus scan if no modal is open
        if (_focusScanRequested && !_loading && string.IsNullOrWhiteSpace(_pageError) && !AnyModalOpen)
        {
            // The flag is cleared before awaiting, so a render triggered during the focus call
            // does not focus a second time.
            _focusScanRequested = false;
            await FocusScanAsync();
        }

        // Focus requests for modal inputs run only while their modal is rendered. Errors are
        // swallowed because the element may not exist yet.
        if (_focusManualLocationRequested && ShowManualAddModal)
        {
            _focusManualLocationRequested = false;
            try { await _manualLocationRef.FocusAsync(); } catch { }
        }

        if (_focusQuickKeyRequested && ShowQuickKeyModal)
        {
            _focusQuickKeyRequested = false;
            try { await _quickKeyDescRef.FocusAsync(); } catch { }
        }
    }

    private async Task FocusScanAsync()
    {
        try
        {
            // The JS helper is preferred and also installs the kiosk refocus if that is still
            // missing. If JS is not ready or the call throws, the code falls through to focusing
            // _barcodeRef directly.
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
        catch { }

        try { await _barcodeRef.FocusAsync(); } catch { }
    }

    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        // Only Enter submits, which is what barcode scanners send after a code.
        if (e.Key != "Enter") return;          // keep the existing scanner/Enter behavior
        if (IsBusy || IsCompleting) return;
        // Without a workspace there is nothing to look items up against, so the keystroke is
        // dropped.
        if (_workspaceId == Guid.Empty) return;

        var scanned = (Barcode ?? "").Trim();
        if (string.IsNullOrWhiteSpace(scanned)) return;

        // The box is cleared and re-rendered before the lookup, so the next scan starts on an
        // empty input even while this one is still loading.
        Barcode = "";
        await InvokeAsync(StateHasChanged);

        // The quick key code is matched case-insensitively and opens the quick key modal instead
        // of running a lookup.
        if (string.Equals(scanned, QuickKeyCode, StringComparison.OrdinalIgnoreCase))
        {
            OpenQuickKeyModal();
            return;
        }

        await AddBarcodeAsync(scanned);
    }

    private void OpenManualAddModal()
    {
        VendorItemError = null;

        ManualDesc = "";
        ManualPrice = 0m;
        ManualQty = 1;

        // A location is preselected only when exactly one exists; otherwise the user must pick
        // one.
        ManualLocationId = _locationOptions.Count == 1 ? _locationOptions[0].Id : null;

        ShowManualAddModal = true;
        _focusManualLocationRequested = true;
        StateHasChanged();
    }

    private void OpenManualAddModalPrefill()
    {
        OpenManualAddModal();
    }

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

    private async Task CloseManualAddModal()
    {
        VendorItemError = null;
        ShowManualAddModal = false;
        RequestScanFocus();
        await InvokeAsync(StateHasChanged);
    }

    private void OpenQuickKeyModal()
    {
        QuickKeyError = null;

        QuickKeyDesc = "";
        QuickKeyPrice = 0m;
        QuickKeyQty = 1;

        QuickKeyLocationId = _locationOptions.Count == 1 ? _locationOptions[0].Id : null;

        ShowQuickKeyModal = true;
        _focusQuickKeyRequested = true;
        StateHasChanged();
    }

    private async Task CloseQuickKeyModal()
    {
        QuickKeyError = null;
        ShowQuickKeyModal = false;
        RequestScanFocus();
        await InvokeAsync(StateHasChanged);
    }

    private async Task AddBarcodeAsync(string scanned)
    {
        IsBusy = true;
        ClearStatus();

        try
        {
            // The workspace is set on the cart before the lookup, so the add is made against the
            // current workspace.
            Cart.SetWorkspace(_workspaceId);

            var (ok, msg) = await Cart.AddByBarcodeForVendorAsync(_workspaceId, _vendorId, scanned);

            if (ok)
            {
                await FlashScanAsync(ok: true);

                // success beep
                try { await JS.InvokeVoidAsync("Dorderex.audio.success"); } catch { }
                SetStatusOk(msg);
            }
            else
            {
                await FlashScanAsync(ok: false);

                // error beep
                try { await JS.InvokeVoidAsync("Dorderex.audio.error"); } catch { }

                SetStatusBad(msg);
                ShowNotFoundActions = true;

                // On a miss, the scanned barcode is kept for the Add New Product modal and the
                // other new-product and manual fields are reset, with the location preselected
                // only when exactly one exists.
                NewProductBarcode = scanned;
                NewProductName = "";
                NewProductPrice = 0m;
                NewProductTaxable = true;
                NewProductLocationId = _locationOptions.Count == 1 ? _locationOptions[0].Id : null;
                NewProductVendorItemNumber = "";
                ManualDesc = "";
                ManualPrice = 0m;
                ManualQty = 1;
                ManualLocationId = _locationOptions.Count == 1 ? _locationOptions[0].Id : null;
            }

            // Totals are recomputed after a hit or a miss, so the display matches the cart either
            // way.
            Totals = await Cart.ComputeTotalsAsync();
            RecalcDiscountUi();
        }
        finally
        {
            // Because this runs in finally, the busy state is cleared and scan focus is requested
            // even if the lookup throws.
            IsBusy = false;
            RequestScanFocus();
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task FlashScanAsync(bool ok)
    {
        // Cancelling the earlier flash makes its pending delay throw into the catch, so the older
        // flash cannot clear the class set by this newer one.
        _flashCts?.Cancel();
        _flashCts = new CancellationTokenSource();
        var token = _flashCts.Token;

        ScanFlashClass = ok ? "scan-flash" : "scan-flash-bad";
        await InvokeAsync(StateHasChanged);

        try
        {
            // The flash class stays for 90 ms, then is removed with a second render.
            await Task.Delay(90, token);
            ScanFlashClass = "";
            await InvokeAsync(StateHasChanged);
        }
        catch { }
    }

    private async Task IncAny(string key)
    {
        if (IsBusy || IsCompleting) return;

        // The text after "P:" must be an integer product id, or int.Parse throws. A key with
        // neither prefix changes nothing but still recomputes totals.
        if (key.StartsWith("P:"))
        {
            var pid = int.Parse(key[2..]);
            Cart.Increment(pid);
        }
        else if (key.StartsWith("M:"))
        {
            var k = ParseManualKey(key);
            Cart.IncrementManual(k);
        }

        Totals = await Cart.ComputeTotalsAsync();
        RecalcDiscountUi();
        await InvokeAsync(StateHasChanged);
    }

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
            var k = ParseManualKey(key);
            Cart.DecrementManual(k);
        }

        Totals = await Cart.ComputeTotalsAsync();
        RecalcDiscountUi();
        await InvokeAsync(StateHasChanged);
    }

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
            var k = ParseManualKey(key);
            Cart.RemoveManual(k);
        }

        Totals = await Cart.ComputeTotalsAsync();
        RecalcDiscountUi();
        await InvokeAsync(StateHasChanged);
    }

    private static Guid ParseManualKey(string key)
    {
        var raw = key[2..]; // after "M:"
        // ParseExact with "N" matches the format written by BuildLines; any other format throws
        // FormatException.
        return Guid.ParseExact(raw, "N"); // we build "M:" + Guid.ToString("N")
    }

    // ===== RECEIPT MODAL =====
    private void ShowReceiptPreview()
    {
        // The receipt timestamp is set before the empty check, so it also updates on a rejected
        // preview.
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

    // ===== Add New Product modal =====

    private void OpenAddModal()
    {
        // Only location and item number are reset here. The barcode, name and price prepared by
        // the not-found flow in AddBarcodeAsync are kept.
        NewProductLocationId = _locationOptions.Count == 1 ? _locationOptions[0].Id : null;

        NewProductVendorItemNumber = "";

        ShowAddModal = true;
        StateHasChanged();
    }

    private async Task CloseAddModal()
    {
        ShowAddModal = false;
        RequestScanFocus();
        await InvokeAsync(StateHasChanged);
    }

    private async Task<DerivedVendorInfo?> ResolveVendorFromLocationAsync(int locationId)
    {
        // Each call opens its own context, which await using disposes; no-tracking reads keep the
        // lookup read-only.
        await using var db = await DbFactory.CreateDbContextAsync();

        // Three checks must all pass, or null is returned: the location is active in this
        // workspace, this vendor is assigned to it, and the vendor is active.
        var location = await db.Locations
            .AsNoTracking()
            .FirstOrDefaultAsync(x =>
                x.Id == locationId &&
                x.WorkspaceId == _workspaceId &&
                x.IsActive);

        if (location is null)
            return null;

        var assignment = await db.VendorLocationAssignments
            .AsNoTracking()
            .FirstOrDefaultAsync(x =>
                x.WorkspaceId == _workspaceId &&
                x.LocationId == locationId &&
                x.VendorId == _vendorId);

        if (assignment is null)
            return null;

        var vendor = await db.Vendors
            .AsNoTracking()
            .FirstOrDefaultAsync(x =>
                x.Id == assignment.VendorId &&
                x.WorkspaceId == _workspaceId &&
                x.IsActive);

        if (vendor is null)
            return null;

        // Uses the most recently updated settings row for the workspace. With no row, the extra
        // commission is 0.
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

    private static string FormatPosDiscountValue(DiscountPromotion d)
    {
        // "percent" is matched after trimming and lowercasing. A value of 15.00 shows as "15%" and
        // 12.5 as "12.5%"; any other type is formatted as currency in the current culture.
        var type = (d.DiscountType ?? "").Trim().ToLowerInvariant();
        if (type == "percent")
            return $"{d.Value:0.##}%";

        return d.Value.ToString("C");
    }

    private async Task ApplySavedDiscount(DiscountPromotion d)
    {
        var type = (d.DiscountType ?? "").Trim().ToLowerInvariant();

        // The subtotal is taken from the cart lines themselves, so the conversion uses the amounts
        // as they are now. An empty or zero cart returns before the discount is selected.
        var runningSubtotal = Cart.Lines.Sum(x => x.LineSubtotal) + Cart.ManualLines.Sum(x => x.LineSubtotal);
        if (runningSubtotal <= 0m)
            return;

        // A fixed amount becomes a percentage of the subtotal, capped at the subtotal and rounded
        // to 4 places. With a subtotal of 40.00, 10.00 off gives 25.0000 percent, and 50.00 off is
        // capped at 100 percent.
        decimal percent = type == "percent"
            ? d.Value
            : Math.Round((Math.Min(d.Value, runningSubtotal) / runningSubtotal) * 100m, 4, MidpointRounding.AwayFromZero);

        SelectedDiscountId = d.Id;
        await ApplyDiscountPercent(percent);
    }

    // ===== Save New Product (POS inline modal) =====

    private async Task SaveNewProduct()
    {
        // Two paths depend on the barcode. An empty barcode adds a manual item tagged with the
        // lookup code; a non-empty barcode creates a product and adds it to the cart.
        VendorItemError = null;

        var bc = (NewProductBarcode ?? "").Trim();
        var name = (NewProductName ?? "").Trim();

        if (!NewProductLocationId.HasValue)
        {
            VendorItemError = "Location is required.";
            return;
        }

        // The location must resolve to this vendor before either path runs, and its location code
        // forms the start of the tag.
        var derived = await ResolveVendorFromLocationAsync(NewProductLocationId.Value);

        if (derived is null)
        {
            VendorItemError = "Selected location is not valid for this vendor.";
            return;
        }

        var vendorItemNumber = NewProductVendorItemNumber?.Trim();

        // On the manual path, the item number is optional and only its length is checked; the
        // barcode path below also requires it to be three digits.
        if (!string.IsNullOrWhiteSpace(vendorItemNumber) && vendorItemNumber.Length != 3)
        {
            VendorItemError = "Vendor item number must be 3 digits.";
            return;
        }

        // The tag is the location code followed by the item number, so A12 and 007 give A12007;
        // without an item number, the tag is just the location code.
        var tagInput = derived.LocationCode + (vendorItemNumber ?? "");

        if (string.IsNullOrWhiteSpace(bc))
        {
            // The lookup code is checked for availability before the manual item is added, and the
            // returned message is shown on failure.
            var available = await Cart.IsLookupCodeAvailableAsync(_workspaceId, tagInput);
            if (!available.Ok)
            {
                VendorItemError = available.Message;
                return;
            }

            var (okManual, msgManual) = await Cart.AddManualItemForVendorAsync(
                _workspaceId,
                _vendorId,
                name,
                NewProductPrice,
                NewProductTaxable,
                tagInput);

            if (!okManual)
            {
                VendorItemError = msgManual;
                return;
            }

            // Success closes the modal, clears the item number and hides the not-found actions. It
            // then recomputes totals and requests scan focus, the same steps as the product path
            // below.
            ShowAddModal = false;
            NewProductVendorItemNumber = null;
            ShowNotFoundActions = false;

            try { await JS.InvokeVoidAsync("Dorderex.audio.success"); } catch { }
            SetStatusOk(msgManual);

            Totals = await Cart.ComputeTotalsAsync();
            RecalcDiscountUi();
            RequestScanFocus();
            await InvokeAsync(StateHasChanged);
            return;
        }

        if (string.IsNullOrWhiteSpace(name))
        {
            VendorItemError = "Description is required.";
            return;
        }

        if (NewProductVendorItemNumber is null || NewProductVendorItemNumber.Trim().Length != 3 || !NewProductVendorItemNumber.Trim().All(char.IsDigit))
        {
            VendorItemError = "Vendor item number 3 digits required.";
            return;
        }

        // The barcode is checked for uniqueness in the workspace before the product is created.
        var barcodeAvailable = await Cart.IsBarcodeAvailableAsync(_workspaceId, bc);
        if (!barcodeAvailable.Ok)
        {
            VendorItemError = barcodeAvailable.Message;
            return;
        }

        var (ok, msg) = await Cart.CreateProductAndAddToCartAsync(
            _workspaceId,
            _vendorId,
            bc,
            name,
            NewProductPrice,
            NewProductTaxable,
            tagInput);

        if (ok)
        {
            ShowAddModal = false;
            NewProductVendorItemNumber = null;
            ShowNotFoundActions = false;

            try { await JS.InvokeVoidAsync("Dorderex.audio.success"); } catch { }
            SetStatusOk(msg);

            Totals = await Cart.ComputeTotalsAsync();
            RecalcDiscountUi();
            RequestScanFocus();
            await InvokeAsync(StateHasChanged);
            return;
        }

        // On failure the modal stays open and the message from the create call is shown inline.
        VendorItemError = msg;
        return;
    }
}
