/*
 * Runs the checkout side of the point-of-sale page. It scans item numbers into the current user's
 * cart, checks the payment type and amounts, records the sale through the sale service, shows a
 * receipt, and resets the page for the next sale. Cart data is kept by the cart service and loaded
 * into Cart, and RecomputeTotals and BuildViewLines then derive Totals and the shown lines from
 * it. Completing a sale takes two calls in order: CompleteInternalAsync checks the cart and opens
 * the complete modal with a prefilled amount and tip, then ConfirmCompleteAsync checks again,
 * records the sale and calls ClearPosCartAfterPaymentAsync. Helpers at the end work out the
 * workspace, owner and assignments for a sale and pick its active global promotion.
 */
using System.Globalization;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.EntityFrameworkCore;
using Dorderex.Data.Common.Settings;
using Dorderex.Data.Data;
using Dorderex.Data.Entities;
using Dorderex.Data.Services.Products;
using Dorderex.Data.Services.Market;
using Dorderex.Data.Services.Sales;
using Dorderex.Data.Services.Identity;
using Dorderex.Data.Services.Imports;
using Dorderex.Data.Services.Locations;
using Dorderex.UI.Common.Auth;
using Dorderex.UI.Layout.Owner;
using Dorderex.UI.Components.Shared;

namespace Dorderex.UI.Pages.Owner.Pages
{
    [Authorize(Roles = "Admin,Manager,Cashier")]
    [Layout(typeof(OwnerPosLayout))]
    [Route("/owner/pos")]
    public partial class Pos : IDisposable
    {
        /// <summary>
        /// Clears the last-scan feedback pair; the rest of this file also clears LastScannedLine
        /// and _lastFound together.
        /// </summary>
        private void ClearLastScannedLine()
        {
            LastScannedLine = null;
            _lastFound = false;
        }

        /// <summary>
        /// Does its work only while the cart is empty, so a sale already in progress keeps its tax
        /// rate. It puts the stored default into the current user's cart first, then writes the
        /// same value back to the settings row.
        /// </summary>
        private async Task ResetSalesTaxRateForNewSaleAsync()
        {
            if (CartLinesAll.Count > 0)
                return;

            // The default is the rate stored for the workspace (or the first BusinessSettings row),
            // 8 when there is none; Math.Max keeps it at zero or above.
            await using var taxDb = await _dbFactory.CreateDbContextAsync();
            var storedTax = _effectiveWorkspaceId.HasValue
                ? await taxDb.Set<WorkspaceSetting>().Where(x => x.WorkspaceId == _effectiveWorkspaceId.Value).Select(x => (decimal?)x.TaxRate).FirstOrDefaultAsync()
                : await taxDb.Set<BusinessSettings>().Select(x => (decimal?)x.TaxRate).FirstOrDefaultAsync();
            // Worked values: a stored rate of null gives 8, a stored 6.5 stays 6.5, and a stored
            // -1 becomes 0.
            var defaultTax = Math.Max(0m, storedTax ?? 8m);

            // The cart is built with a null argument here but saved with _workspaceId.
            var cart = await _cartService.BuildForCurrentUserAsync(null);
            cart.TaxRate = defaultTax;
            await _cartService.SaveForCurrentUserAsync(cart, _workspaceId);

            // The settings write-back is best effort: the empty catch swallows any exception, and
            // by then the cart already holds the rate.
            try
            {
                var db = await _dbFactory.CreateDbContextAsync();

                if (_effectiveWorkspaceId.HasValue)
                {
                    var wsSettings = await db.Set<WorkspaceSetting>()
                        .FirstOrDefaultAsync(x => x.WorkspaceId == _effectiveWorkspaceId.Value);

                    // When no settings row exists, nothing is created and only the cart keeps the
                    // default rate.
                    if (wsSettings != null)
                    {
                        wsSettings.TaxRate = defaultTax;
                        // Only the workspace settings row gets an UpdatedAt stamp, in UTC; the
                        // BusinessSettings row below gets only the rate.
                        wsSettings.UpdatedAt = DateTime.UtcNow;
                        await db.SaveChangesAsync();
                    }
                }
                else
                {
                    var ownerSettings = await db.Set<BusinessSettings>().FirstOrDefaultAsync();

                    if (ownerSettings != null)
                    {
                        ownerSettings.TaxRate = defaultTax;
                        await db.SaveChangesAsync();
                    }
                }
            }
            catch
            {
                // New sale UI should not fail just because the default tax save failed.
            }
        }

        /// <summary>
        /// Only the Enter key submits the typed item number; every other key returns without doing
        /// anything.
        /// </summary>
        private async Task OnKeyDown(KeyboardEventArgs e)
        {
            if (e.Key != "Enter")
                return;

            await AddBarcodeAsync();
        }

        /// <summary>
        /// The input is trimmed, and a blank input only moves focus back to the box. A code the
        /// vendor check flags goes to the manual-add modal. Any other code is added through the
        /// cart service with quantity 1. Every path past the blank check clears Barcode, refocuses
        /// and re-renders, including the catch path.
        /// </summary>
        private async Task AddBarcodeAsync()
        {
            var code = (Barcode ?? "").Trim();
            if (string.IsNullOrWhiteSpace(code))
            {
                await FocusBarcodeAsync();
                return;
            }

            try
            {
                var db = await _dbFactory.CreateDbContextAsync();

                // A non-null result sends the code down the manual path. The scan lookup starts
                // first, so the modal opens with startScanLookup false and the lookup is not
                // started twice.
                var missing = await GetVendorMissingScanItemAsync(db, code);
                if (missing != null)
                {
                    StartManualScanLookup(code);
                    OpenManualAddModal(startScanLookup: false, missing);
                    Barcode = "";
                    await FocusBarcodeAsync();
                    await InvokeAsync(StateHasChanged);
                    return;
                }

                // Each scan adds a quantity of 1 to the cart for the current workspace.
                var result = await _cartService.AddByBarcodeDetailedAsync(code, 1, _workspaceId);

                if (!result.Success)
                {
                    _lastFound = false;
                    LastScannedLine = null;
                    _status = null;

                    var missingName = (code ?? "").Trim();
                    // An EmptyBarcode reason or a blank code gives the prompt text. Otherwise the
                    // code is named: scanning 12345 shows "Not found — Item # 12345 was not found
                    // in this vendor's item catalog...".
                    var friendlyReason =
                        result.Reason == AddByBarcodeFailReason.EmptyBarcode || string.IsNullOrWhiteSpace(missingName)
                            ? "Scan or type an item # first, then try again."
                            : $"Item # {missingName} was not found in this vendor's item catalog. Open the vendor item catalog, scan/create it, then try again.";

                    await ShowStatusAsync($"Not found — {friendlyReason}", isBad: true);
                    // The not-found action buttons stay hidden, because the message itself tells
                    // the user where to go.
                    ShowNotFoundActions = false;

                    Barcode = "";
                    await FocusBarcodeAsync();
                    await InvokeAsync(StateHasChanged);
                    return;
                }

                Barcode = "";

                _lastFound = true;
                // The feedback line is the first non-manual entry in CartLinesAll, so which line
                // it shows depends on the order CartLinesAll returns.
                LastScannedLine = CartLinesAll.FirstOrDefault(x => !x.IsManual);

                await ShowStatusAsync("Added — scan next item", isBad: false);

                ShowNotFoundActions = false;
                await FocusBarcodeAsync();
                await InvokeAsync(StateHasChanged);
            }
            catch
            {
                // Any exception from the vendor check or the cart add ends up here and shows as
                // "Not found — <code>", without the reason text.
                _lastFound = false;
                LastScannedLine = null;
                ShowNotFoundActions = false;

                var missing = (code ?? "").Trim();
                await ShowStatusAsync($"Not found — {missing}", isBad: true);

                Barcode = "";
                await FocusBarcodeAsync();
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Cart is reloaded first because Totals and the view lines are both derived from it;
        /// rebuilding them before the reload would show the old cart.
        /// </summary>
        private async Task RefreshCartTotalsAsync()
        {
            Cart = await _cartService.BuildForCurrentUserAsync(_workspaceId);
            RecomputeTotals();
            BuildViewLines();

            // When the saved payment type is blank, the page falls back to cash.
            PaymentType = string.IsNullOrWhiteSpace(Cart.PaymentType)
                ? PaymentTypeCash
                : Cart.PaymentType;
        }

        /// <summary>
        /// Cart totals are recalculated on every read instead of using the Totals field.
        /// </summary>
        private decimal DiscountAmount =>
            Cart.CalculateCartTotals().DiscountAmount;

        /// <summary>
        /// First phase of completion. A code still in the barcode box is added before anything
        /// else, so an item number typed but not entered is not lost. If the cart is still empty
        /// afterwards, it stops without a new message, since AddBarcodeAsync already set one.
        /// </summary>
        private async Task CompleteInternalAsync()
        {
            var code = (Barcode ?? "").Trim();
            if (!string.IsNullOrWhiteSpace(code))
            {
                await AddBarcodeAsync();
                if (CartLinesAll.Count == 0) return;
            }

            Cart = await _cartService.BuildForCurrentUserAsync(_workspaceId);

            if (CartLinesAll.Count == 0)
            {
                await ShowStatusAsync("Add an item to the cart before completing.", isBad: true);
                return;
            }

            // A blank result from normalization means no usable payment type, so the user is sent
            // back to the payment selector.
            var normalizedPaymentType = NormalizePaymentType(PaymentType);

            if (string.IsNullOrWhiteSpace(normalizedPaymentType))
            {
                await ShowStatusAsync("Select a payment type before completing the sale.", isBad: true);
                await FocusPaymentTypeAsync();
                return;
            }

            // Split amounts are read from the cart only when the normalized type is the split
            // type; otherwise the empty list totals 0. That can never match, because a total of 0
            // or below is rejected first. Example: a receipt of $25.00 passes with splits 10 + 15
            // and fails with 10 + 10, and the message shows both amounts in DetectedCulture
            // currency.
            if (IsSplitPayment)
            {
                var splits = normalizedPaymentType == PaymentTypeSplit
                    ? Cart.GetSplitPayments()
                    : new List<SaleSplitPayment>();

                var splitTotal = splits.Sum(x => x.Amount);
                var receiptTotal = Totals.Total;

                if (receiptTotal <= decimal.Zero)
                {
                    await ShowStatusAsync("Split payment cannot complete because the receipt total is $0.00.", isBad: true);
                    await FocusPaymentTypeAsync();
                    return;
                }

                // The split total must equal the receipt total exactly, with no rounding
                // allowance.
                if (splitTotal != receiptTotal)
                {
                    await ShowStatusAsync(
                        $"Split payments must equal the receipt total ({receiptTotal.ToString("C", DetectedCulture)}). Current split total is {splitTotal.ToString("C", DetectedCulture)}.",
                        isBad: true);

                    await FocusPaymentTypeAsync();
                    return;
                }
            }

            // For manual card payments, the amount is set to the receipt total and the tip to 0.
            // This branch returns before PaymentType takes the normalized value and before
            // CompleteReference is cleared, so a reference already typed is kept for the modal.
            if (IsManualCardPayment)
            {
                var expectedReceiptTotal = Totals.Total;

                if (expectedReceiptTotal <= 0)
                {
                    await ShowStatusAsync(
                        "Confirmed payment cannot complete because the receipt total is $0.00.",
                        isBad: true);

                    await FocusPaymentTypeAsync();
                    return;
                }

                CompleteAmount = expectedReceiptTotal;
                CompleteTip = 0m;

                OpenCompleteModal(expectedReceiptTotal);
                Busy = false;
                return;
            }

            // For every other payment type, the modal opens with the reference cleared, the amount
            // set to the receipt total, and a negative cart tip shown as 0.
            PaymentType = normalizedPaymentType;

            CompleteReference = "";
            CompleteAmount = Totals.Total;
            CompleteTip = Cart.TipAmount < 0m ? 0m : Cart.TipAmount;

            OpenCompleteModal(Totals.Total);

            Busy = false;
        }

        /// <summary>
        /// Second phase, run from the complete modal. Busy blocks a second run while this one is
        /// awaiting, and the finally block resets Busy and re-renders on every exit, early returns
        /// included. The cart is reloaded so the checks run against the stored cart, not the page's
        /// copy.
        /// </summary>
        private async Task ConfirmCompleteAsync()
        {
            if (Busy) return;
            Busy = true;

            try
            {
                Cart = await _cartService.BuildForCurrentUserAsync(_workspaceId);

                var normalizedPaymentType = NormalizePaymentType(PaymentType);

                if (string.IsNullOrWhiteSpace(normalizedPaymentType))
                {
                    await ShowStatusAsync("Select a payment type before completing the sale.", isBad: true);
                    await FocusPaymentTypeAsync();
                    return;
                }

                Cart.PaymentType = normalizedPaymentType;
                PaymentType = normalizedPaymentType;

                // Negative amounts and tips are clamped to 0, and the reference is trimmed and cut
                // to 120 characters.
                var safeAmount = CompleteAmount < decimal.Zero ? decimal.Zero : CompleteAmount;
                var safeTip = CompleteTip < decimal.Zero ? decimal.Zero : CompleteTip;
                var externalReference = (CompleteReference ?? "").Trim();
                if (externalReference.Length > 120)
                    externalReference = externalReference[..120];

                // A Square confirmation needs a reference. Any other confirmation needs either a
                // reference or an amount equal to the total. After that, the amount is set to the
                // total and the tip to 0. Example: no reference, amount 20 and total 25 is
                // rejected; with reference "A1" it passes and the amount becomes 25.
                if (IsSquareManualPayment || IsOtherManualPayment)
                {
                    if ((IsSquareManualPayment && externalReference.Length <= 0)
                        || (IsOtherManualPayment && externalReference.Length <= 0 && CompleteAmount != Totals.Total))
                    {
                        await ShowStatusAsync("Confirmed payment requires the payment amount to match the receipt total.", isBad: true);
                        return;
                    }

                    safeAmount = Totals.Total;
                    safeTip = 0m;
                }

                // For cash, the page's stored cash received must cover the amount, and the stored
                // change must equal max(0, received − amount). Example: received 50 against 42.50
                // requires change of exactly 7.50.
                if (normalizedPaymentType == PaymentTypeCash)
                {
                    if (_lastCashReceived < safeAmount)
                    {
                        await ShowStatusAsync(
                            $"Cash received must be at least the amount applied ({safeAmount.ToString("C", DetectedCulture)}).",
                            isBad: true);
                        return;
                    }

                    if (_lastCashChange != Math.Max(decimal.Zero, _lastCashReceived - safeAmount))
                    {
                        await ShowStatusAsync(
                            "Cash change did not recalculate correctly. Please review the payment amount and try again.",
                            isBad: true);
                        return;
                    }
                }

                SaveSale sale;

                if (IsSplitPayment)
                {
                    // The split editor's paid amount plus the amount remaining must still equal
                    // CompleteAmount. Example: 30 paid + 0 remaining against 30 passes. Otherwise
                    // the modal closes and the user has to start completion again.
                    var splitEditorTotal = SplitPaidTotal + SplitRemaining;
                    if (splitEditorTotal != CompleteAmount)
                    {
                        await ShowStatusAsync(
                            "Split payments changed. Please reopen the split payment window and complete the sale again.",
                            isBad: true);

                        CloseCompleteModal();
                        StateHasChanged();
                        return;
                    }

                    // The tip goes into the cart before RecomputeTotals, so the recomputed Totals
                    // reflect it and the zero-total check sees the final figure.
                    Cart.TipAmount = safeTip;
                    RecomputeTotals();

                    if (Totals.Total <= decimal.Zero)
                    {
                        await ShowStatusAsync("Split payment cannot complete because the receipt total is $0.00.", isBad: true);
                        await FocusPaymentTypeAsync();
                        return;
                    }

                    sale = await _saleService.CompleteCurrentUserSplitSaleFromCartAsync(Cart, safeTip, _workspaceId);
                }
                else
                {
                    var expectedSingleAmount = safeAmount;

                    Cart.TipAmount = safeTip;
                    RecomputeTotals();

                    if (Totals.Total <= decimal.Zero)
                    {
                        await ShowStatusAsync("Sale cannot complete because the total is $0.00.", isBad: true);
                        await FocusPaymentTypeAsync();
                        return;
                    }

                    // After the tip is applied, cash below the new total is refused. Example: a
                    // total that rises to 42.50 with the tip is refused when the amount applied is
                    // 40.
                    if (normalizedPaymentType == PaymentTypeCash && Totals.Total > safeAmount)
                    {
                        await ShowStatusAsync(
                            $"Cash applied cannot be less than the minimum amount due ({Totals.Total.ToString("C", DetectedCulture)}).",
                            isBad: true);

                        await FocusPaymentTypeAsync();
                        return;
                    }

                    // Manual confirmations are set again to the recomputed total with no tip, and
                    // the cart is recomputed so the amount and Totals agree before the sale is
                    // recorded.
                    if (IsSquareManualPayment || IsOtherManualPayment)
                    {
                        safeAmount = Totals.Total;
                        safeTip = 0m;

                        Cart.TipAmount = safeTip;
                        RecomputeTotals();
                    }

                    sale = await _saleService.CompleteCurrentUserSaleFromCartAsync(
                        Cart,
                        normalizedPaymentType,
                        _workspaceId,
                        safeAmount,
                        safeTip,
                        externalReference);
                }

                // Receipt fields are copied from the sale the service returns; only the workspace
                // name and payment display text come from the page.
                _receiptPayload = sale;
                ReceiptUtc = sale.CompletedAt.UtcDateTime;
                ReceiptSubtotal = sale.Subtotal;
                ReceiptTax = sale.Tax;
                ReceiptTotal = sale.Total;
                ReceiptWorkspaceName = WorkspaceName;
                ReceiptPaymentType = PaymentTypeDisplay;

                // The reference stored by the service takes priority; when it is blank, the
                // trimmed local reference is used.
                var recordedReference = string.IsNullOrWhiteSpace(sale.ExternalPaymentReference)
                    ? externalReference
                    : sale.ExternalPaymentReference;

                // Square gives "<name>; reference: X", another manual payment gives "Payment
                // reference: X", and anything else, or a blank reference, gives an empty note.
                ReceiptExternalPaymentNote =
                    IsSquareManualPayment && !string.IsNullOrWhiteSpace(recordedReference)
                        ? $"{ManualCardPaymentName}; reference: {recordedReference}"
                        : IsOtherManualPayment && !string.IsNullOrWhiteSpace(recordedReference)
                            ? $"Payment reference: {recordedReference}"
                            : "";

                // ClearPosCartAfterPaymentAsync empties ReceiptExternalPaymentNote at its end, so
                // the note is saved here and put back afterwards for the receipt shown next.
                var receiptNote = ReceiptExternalPaymentNote;
                await ClearPosCartAfterPaymentAsync(
                    $"Sale complete — {normalizedPaymentType}");
                ReceiptExternalPaymentNote = receiptNote;

                // ShowReceipt is set after the clear, because the clear sets it to false.
                CloseCompleteModal();
                ShowReceipt = true;
            }
            finally
            {
                Busy = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Tries to write the receipt payment note onto the stored sale, then clears the cart or
        /// carts and resets every checkout field for the next sale. A failure while saving the note
        /// is swallowed, so the cart is still cleared.
        /// </summary>
        private async Task ClearPosCartAfterPaymentAsync(string? successMessage = null)
        {
            // ReceiptId is the sale id as text, or empty when there is no payload or the id is not
            // positive; an empty id skips the note write entirely.
            var saleId = _receiptPayload?.Id ?? 0;
            ReceiptId = saleId > 0 ? saleId.ToString() : "";

            string? previousNote = null;

            try
            {
                var trimmedReceiptId = ReceiptId?.Trim();

                if (!string.IsNullOrWhiteSpace(trimmedReceiptId))
                {
                    var db = await _dbFactory.CreateDbContextAsync();

                    // Reflection checks which of the members Id, SaleNumber and Code exist on
                    // SaveSale, and that decides how the sale is matched in the last branch below.
                    var idField = typeof(SaveSale).GetField("Id");
                    var numberField = typeof(SaveSale).GetField("SaleNumber");
                    var codeField = typeof(SaveSale).GetField("Code");

                    IReadOnlyList<SaveSale> latestSales;

                    // With an effective workspace, the match is the sale id inside that workspace.
                    if (_effectiveWorkspaceId.HasValue)
                    {
                        latestSales = await db.Sales
                            .Where(x => x.Id == saleId && x.WorkspaceId == _effectiveWorkspaceId.Value)
                            .OrderByDescending(x => x.CompletedAt)
                            .Take(100)
                            .ToListAsync();
                    }
                    else if (_currentIsManager == true)
                    {
                        // Managers without a workspace match the sale id where CompletedAt has the
                        // same day, month and year as the current UTC date.
                        var now = DateTime.UtcNow;

                        latestSales = await db.Sales
                            .Where(x => x.Id == saleId && x.CompletedAt.Day == now.Day && x.CompletedAt.Month == now.Month && x.CompletedAt.Year == now.Year)
                            .OrderByDescending(x => x.CompletedAt)
                            .Take(100)
                            .ToListAsync();
                    }
                    else
                    {
                        // Other users try, in order: a Guid Id, a SaleNumber, an int Id, and
                        // finally their employee Code. Text that does not parse becomes Guid.Empty
                        // or 0.
                        var me = await _userService.GetCurrentEmployeeAsync();

                        if (idField != null && idField.FieldType == typeof(Guid))
                        {
                            var targetId = Guid.TryParse(trimmedReceiptId, out var parsedId)
                                ? parsedId
                                : Guid.Empty;

                            latestSales = await db.Sales
                                .Where(x => ((Guid)idField.GetValue(x)!) == targetId)
                                .OrderByDescending(x => x.CompletedAt)
                                .Take(1)
                                .ToListAsync();
                        }
                        else
                        {
                            var targetInt = int.TryParse(trimmedReceiptId, out var parsedInt) ? parsedInt : 0;

                            if (numberField != null)
                            {
                                latestSales = await db.Sales
                                    .Where(x => ((int)numberField.GetValue(x)!) == targetInt)
                                    .OrderByDescending(x => x.CompletedAt)
                                    .Take(1)
                                    .ToListAsync();
                            }
                            else if (idField != null)
                            {
                                latestSales = await db.Sales
                                    .Where(x => ((int)idField.GetValue(x)!) == targetInt)
                                    .OrderByDescending(x => x.CompletedAt)
                                    .Take(1)
                                    .ToListAsync();
                            }
                            else
                            {
                                IQueryable<SaveSale> qCode = db.Sales
                                    .Where(x => codeField != null && ((string)codeField.GetValue(x)!) == me!.Code)
                                    .OrderByDescending(x => x.CompletedAt);

                                latestSales = await qCode.Take(1).ToListAsync();
                            }
                        }

                        // When the current employee is known, the results are narrowed to that
                        // employee's sales.
                        latestSales = latestSales
                            .Where(x => me is null || x.EmployeeId == me.Id)
                            .ToList();
                    }

                    var latest = latestSales.FirstOrDefault();

                    // The note is written through a writable property if there is one, otherwise
                    // through a public field of the same name.
                    var prop = typeof(SaveSale).GetProperty("ExternalPaymentNote");
                    if (prop != null && prop.CanWrite)
                    {
                        previousNote = prop.GetValue(latest ?? new SaveSale()) as string;
                        prop.SetValue(latest ?? new SaveSale(), ReceiptExternalPaymentNote);

                        await db.SaveChangesAsync();
                    }
                    else
                    {
                        var field = typeof(SaveSale).GetField("ExternalPaymentNote");
                        if (field != null)
                        {
                            previousNote = field.GetValue(latest ?? new SaveSale()) as string;
                            field.SetValue(latest ?? new SaveSale(), ReceiptExternalPaymentNote);
                            await db.SaveChangesAsync();
                        }
                    }
                }
            }
            catch
            {
                // Ignore note save issues; sale completion still worked.
            }

            // The user's cart is cleared whether or not the note was saved.
            await _cartService.ClearForCurrentUserAsync();

            // Sales reps and cashiers with no workspace id, who are not managers, also clear the
            // sales cart for the workspace found from the HTTP context or, failing that, local
            // storage.
            if (_workspaceId == Guid.Empty &&
                (_authState.IsSalesRep || _authState.IsCashier) &&
                _currentIsManager != true)
            {
                var uiWorkspaceId =
                    WorkspaceResolver.Resolve(Http)
                    ?? LocalStorageWorkspaceResolver.Read(_js);

                await _cartService.ClearSalesCartAsync(uiWorkspaceId);
            }

            Cart = await _cartService.BuildForCurrentUserAsync();

            _lastFound = false;
            LastScannedLine = null;
            // The status shows the given message, or "Sale complete — <payment display>" when none
            // is given.
            _status = new UiStatus(
                string.IsNullOrWhiteSpace(successMessage)
                    ? $"Sale complete — {PaymentTypeDisplay}"
                    : successMessage,
                isBad: false);
            ShowNotFoundActions = false;
            Barcode = "";

            // The next sale starts on cash only when the cleared cart reports cash; any other
            // value starts it on Square.
            PaymentType = string.Equals(Cart.PaymentType, PaymentTypeCash, StringComparison.OrdinalIgnoreCase)
                ? PaymentTypeCash
                : PaymentTypeSquare;

            CompleteAmount = 0m;
            CompleteTip = 0m;
            CompleteReference = "";
            CompleteError = null;

            RecomputeTotals();
            BuildViewLines();

            // Receipt state is cleared here; ConfirmCompleteAsync then restores the note and sets
            // ShowReceipt after this returns.
            ReceiptExternalPaymentNote = "";
            _receiptPayload = null;
            ShowReceipt = false;

            DiscountPercent = 0m;
            DiscountInput = 0m;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// A cart that still has lines opens a confirmation instead of clearing. The overlay is
        /// rendered before the clearing starts, and finally always hides it by resetting Busy.
        /// </summary>
        private async Task NewSale()
        {
            if (Busy) return;

            if (CartLinesAll.Count > 0)
            {
                await OpenNewSaleConfirmAsync();
                return;
            }

            Busy = true;
            OverlayTitle = "Starting a fresh sale...";
            OverlaySubtitle = "Clearing cart and manual lines";
            await InvokeAsync(StateHasChanged);

            try
            {
                // The server-side cart is cleared first, then the browser's localStorage copies of
                // the cart, manual lines, last scan, found flag and payment type.
                await _cartApi.ClearAsync();

                await _js.InvokeVoidAsync("localStorage.removeItem", "st_cart_v1");
                await _js.InvokeVoidAsync("localStorage.removeItem", "st_manual_lines_v1");
                await _js.InvokeVoidAsync("localStorage.removeItem", "st_last_scanned_line_v1");
                await _js.InvokeVoidAsync("localStorage.removeItem", "st_found_v1");
                await _js.InvokeVoidAsync("localStorage.removeItem", "st_payment_type_v1");

                // This branch is reached only with CartLinesAll empty, which is the condition the
                // tax reset needs before it does anything.
                await ResetSalesTaxRateForNewSaleAsync();
                HasVendorSetup = await _vendorService.HasActiveVendorForWorkspaceAsync(_workspaceId);
                Cart = await _cartService.BuildForCurrentUserAsync();

                _lastFound = false;
                LastScannedLine = null;

                _status = null;
                ShowNotFoundActions = false;
                Barcode = "";

                RecomputeTotals();
                BuildViewLines();

                _receiptPayload = null;
                ShowReceipt = false;

                // The cashier name is the employee's full name, else the signed-in email, else
                // "Current user".
                var me = (await _userService.GetCurrentEmployeeAsync())?.FullName
                         ?? _authState.Email
                         ?? "Current user";
                CashierName = me;

                PaymentType = PaymentTypeCash;

                DiscountPercent = 0m;
                DiscountInput = 0m;

                // A stored logo URL is cleared both on the page and from its localStorage key.
                if (!string.IsNullOrWhiteSpace(LogoUrl))
                {
                    LogoUrl = "";
                    await _js.InvokeVoidAsync("localStorage.removeItem", "st_logo_url");
                }

                await FocusBarcodeAsync();
            }
            finally
            {
                Busy = false;
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Removes a line by key and reloads totals. If the line count did not drop, it reloads
        /// once more. Busy is reset in finally, but this method does not re-render.
        /// </summary>
        private async Task RemoveAny(string key)
        {
            if (Busy) return;
            Busy = true;

            try
            {
                int beforeCount = CartLinesAll.Count;

                await _cartApi.RemoveItemAsync(key);
                await RefreshCartTotalsAsync();

                if (CartLinesAll.Count >= beforeCount)
                    await RefreshCartTotalsAsync();

                await FocusBarcodeAsync();
            }
            finally
            {
                Busy = false;
            }
        }

        /// <summary>
        /// The scanner panel is shown and rendered before the script starts, so its markup is on
        /// the page when the video id and the barcode input id are passed in. When start returns
        /// false, the focused element is scrolled to the middle of the view.
        /// </summary>
        private async Task ScanBarcodeWithPhoneAsync()
        {
            CameraError = null;
            ShowCameraScanner = true;
            StateHasChanged();

            var ok = await _js.InvokeAsync<bool>("stPosBarcode.start", CameraVideoId, "barcodeInput");

            if (!ok)
            {
                await _js.InvokeVoidAsync(
                    "eval",
                    "const r=document.activeElement; if(r){ r.scrollIntoView({behavior:'smooth', block:'center', inline:'nearest'}); }"
                );
            }
        }

        /// <summary>
        /// Returns null when there is no business context, when no promotion matches, or when the
        /// cart is below the promotion's minimum.
        /// </summary>
        private async Task<Dorderex.Data.Entities.DiscountPromotion?> GetActivePromotionForSaleAsync(SaleBusinessContext? businessContext)
        {
            if (businessContext is null)
                return null;

            var db = await _dbFactory.CreateDbContextAsync();

            // The sale's workspace's active global promotion with the largest DiscountValue is
            // chosen. Its date window is checked against the current UTC time.
            var promotion = await db.DiscountPromotions
                .AsNoTracking()
                .Where(x =>
                    x.WorkspaceId == businessContext.WorkspaceId &&
                    x.IsActive &&
                    x.IsGloballyDiscounted &&
                    x.StartDate <= DateTime.UtcNow &&
                    (x.EndDate == null || x.EndDate >= DateTime.UtcNow))
                .OrderByDescending(x => x.DiscountValue)
                .FirstOrDefaultAsync();

            // Example: a minimum of 50 with a subtotal of 40 shows the message and returns null. A
            // minimum of 0, or no promotion at all, skips the check.
            var minimumOrder = promotion?.MinimumOrderAmount ?? 0m;
            var currentSubtotal = Cart?.CalculateCartTotals().Subtotal ?? 0m;

            if (minimumOrder > 0m && currentSubtotal < minimumOrder)
            {
                await ShowStatusAsync(
                    $"Cart must be at least {minimumOrder.ToString("C", CultureInfo.CurrentCulture)} for the globally discounted item.",
                    isBad: true);

                return null;
            }

            return promotion;
        }

        /// <summary>
        /// The workspace id comes from the effective id, then the HTTP resolver, then local
        /// storage.
        /// </summary>
        private async Task<SaleBusinessContext?> GetSaleBusinessContextAsync()
        {
            var workspaceId =
                _effectiveWorkspaceId
                ?? WorkspaceResolver.Resolve(Http)
                ?? LocalStorageWorkspaceResolver.Read(_js);

            if (_authState.RoleCode.Equals("Owner", StringComparison.OrdinalIgnoreCase))
            {
                // Owners need a resolved owner id. They get the workspace that matches both owner
                // and id, or, if none does, their own workspace ordered primary first, then lowest
                // SortOrder, then most recently updated.
                var ownerId = _context.TryResolve();
                if (ownerId == null)
                    return null;

                var db = await _dbFactory.CreateDbContextAsync();

                var ownerWorkspace = await db.Workspaces
                    .AsNoTracking()
                    .Where(x =>
                        x.BusinessOwnerId == ownerId.Value &&
                        (workspaceId == null || x.Id == workspaceId.Value))
                    .FirstOrDefaultAsync()
                    ?? await db.Workspaces
                        .AsNoTracking()
                        .Where(x => x.BusinessOwnerId == ownerId.Value)
                        .OrderByDescending(x => x.IsPrimary)
                        .ThenBy(x => x.SortOrder)
                        .ThenByDescending(x => x.UpdatedAt)
                        .FirstOrDefaultAsync();

                if (ownerWorkspace is null)
                    return null;

                // The owner workspace link supplies the assigned owner user id, trimmed, or null
                // when it is blank or there is no link.
                var link = await db.OwnerWorkspaceLinks
                    .AsNoTracking()
                    .Where(x => x.OwnerUserId == ownerId.Value && x.WorkspaceId == ownerWorkspace.Id)
                    .FirstOrDefaultAsync();

                return new SaleBusinessContext
                {
                    WorkspaceId = ownerWorkspace.Id,
                    BusinessOwnerId = ownerWorkspace.BusinessOwnerId,
                    AssignedOwnerUserId = string.IsNullOrWhiteSpace(link?.AssignedOwnerUserId) ? null : link!.AssignedOwnerUserId!.Trim(),
                    AssignedCashierUserId = null,
                    AssignedTableId = null,
                    SourceType = "OwnerStore",
                    WorkOrderId = null
                };
            }

            // Non-owners need a workspace id and a real user id; an id equal to Guid.Empty counts
            // as no user.
            if (workspaceId is null)
                return null;

            var userId = _authState.CurrentUserId.ToString();
            if (string.IsNullOrWhiteSpace(userId)
                || string.Equals(userId, Guid.Empty.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var context = await _context.ResolveWorkspaceAsync(workspaceId.Value);
            if (context is null)
                return null;

            var workspace = await _context.ResolveAccessibleWorkspaceAsync(workspaceId.Value);
            // The workspace must resolve as accessible and have a positive business owner id.
            if (workspace is null || workspace.BusinessOwnerId <= 0)
                return null;

            var workspaceContext = new WorkspaceContext(_authState);

            var currentIsManager = await workspaceContext.IsCurrentUserManagerForWorkspaceAsync(
                workspaceId.Value,
                workspace.BusinessOwnerId);

            var isBusinessOwner = await workspaceContext.IsCurrentBusinessOwnerAsync(
                workspaceId.Value,
                workspace.BusinessOwnerId);

            // Managers and business owners get no cashier or table assignment; other users get
            // their user code and the table assigned in the context.
            var isManager = currentIsManager || isBusinessOwner;
            var currentUserCode = await workspaceContext.GetCurrentUserCodeAsync();

            return new SaleBusinessContext
            {
                WorkspaceId = workspaceId.Value,
                BusinessOwnerId = workspace.BusinessOwnerId,
                AssignedOwnerUserId = null,
                AssignedCashierUserId = isManager ? null : currentUserCode,
                AssignedTableId = isManager ? null : context.AssignedTableId,
                SourceType = context.IsPublicWorkspace
                    ? "PublicWorkspace"
                    : context.IsVendorWorkspace
                        ? "VendorWorkspace"
                        : context.IsOwnerStoreWorkspace
                            ? "OwnerStore"
                            : "PrivateWorkspace",
                WorkOrderId = null
            };
        }

        /// <summary>
        /// The Owner role, matched without regard to case, gets the owner-store lane; every other
        /// role gets the public storefront.
        /// </summary>
        private SaleStorefrontContext GetSaleStorefrontContext()
        {
            return _authState.RoleCode.Equals("Owner", StringComparison.OrdinalIgnoreCase)
                ? SaleStorefrontContext.OwnerStoreLane
                : SaleStorefrontContext.PublicStorefront;
        }
    }
}
