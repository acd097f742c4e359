/*
 * Holds the state and helper methods behind the point-of-sale page: workspace identity, scan
 * input, payment selection, discount and new-product form fields, plus the logic that applies a
 * discount to the cart, resets for a new sale, copies the chosen payment mode onto the cart, and
 * records onboarding milestones. Most methods change shared fields and CartService state, then
 * render through InvokeAsync(StateHasChanged). Discount handling depends on order: the
 * pre-discount subtotal is summed from the cart lines, and only then are totals computed, because
 * the computed Subtotal already has the discount taken off.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.WebUtilities;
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

using Vendor = Dorderex.Data.Entities.Vendor;

public partial class Pos : ComponentBase, IDisposable
{
    /// <summary>
    /// Guid.Empty means no workspace is known yet. ApplyDiscountPercent then does nothing, and
    /// BuildOwnerUrl returns paths without a query string.
    /// </summary>
    private Guid _workspaceId = Guid.Empty;
    /// <summary>
    /// While true, HandleGlobalClick ignores clicks and does not pull focus back to the scanner.
    /// </summary>
    private bool _loading = true;

    [Inject] private IWebHostEnvironment Env { get; set; } = default!;
    [Inject] private VendorLoadingState LoadingState { get; set; } = default!;
    [Inject] private PublicWorkspaceResolver PublicResolver { get; set; } = default!;
    [Inject] private PageTitleService TitleService { get; set; } = default!;
    [Inject] private SetupStatusService SetupStatus { get; set; } = default!;

    [Inject] private UserManager<ApplicationUser> UserManager { get; set; } = default!;
    [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; } = default!;

    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
    [Inject] private IBillingGate BillingGate { get; set; } = default!;
    [Inject] private CartService Cart { get; set; } = default!;
    [Inject] private Dorderex.Core.AppMode.IAppMode AppMode { get; set; } = default!;

    private string WorkspaceName = "Workspace";

    private List<Vendor> _vendorOptions = [];
    private List<Location> _locationOptions = [];

    private string? Barcode = "";
    private string? ScanFlashClass = "";
    private string? SelectedPaymentMode = "";
    private string? ExternalPaymentReference = "";
    /// <summary>
    /// Becomes Cart.PaymentProvider when the Square manual mode is chosen.
    /// NormalizeManualCardPaymentName falls back to this same text.
    /// </summary>
    private string ManualCardPaymentName = "Square Manual";
    /// <summary>
    /// ExecuteNewSaleAsync replaces this with a fresh list, so amounts from a previous sale never
    /// carry over.
    /// </summary>
    private List<SplitPaymentLine> SplitPayments = CreateSplitPaymentLines();

    /// <summary>
    /// Replaced by Cart.ComputeTotalsAsync. Its Subtotal is the discounted figure, not the sum of
    /// the lines.
    /// </summary>
    private CartTotals Totals = new(0, 0, 0);

    private string NewProductBarcode = "";
    private string NewProductName = "";
    private bool NewProductTaxable = true;
    private string NewProductVendorItemNumber = "";

    private string QuickKeyDesc = "";
    private int QuickKeyQty = 1;

    private List<DiscountPromotion> AvailableDiscounts = [];

    /// <summary>
    /// Creates or updates the workspace's onboarding row. Using SingleOrDefaultAsync means two rows
    /// for one workspace would throw instead of picking one.
    /// </summary>
    private async Task MarkFirstSaleCompletedAsync(Guid workspaceId)
    {
        await using var db = await DbFactory.CreateDbContextAsync();

        var row = await db.WorkspaceOnboardings
            .SingleOrDefaultAsync(x => x.WorkspaceId == workspaceId);

        if (row == null)
        {
            row = new WorkspaceOnboarding
            {
                WorkspaceId = workspaceId,
                FirstSaleCompletedUtc = DateTime.UtcNow,
                CreatedUtc = DateTime.UtcNow,
                UpdatedUtc = DateTime.UtcNow
            };

            db.WorkspaceOnboardings.Add(row);
        }
        else
        {
            // Keeps the earliest first-sale time, so later sales only move UpdatedUtc.
            if (row.FirstSaleCompletedUtc == null)
                row.FirstSaleCompletedUtc = DateTime.UtcNow;

            row.UpdatedUtc = DateTime.UtcNow;
        }

        await db.SaveChangesAsync();
    }

    private void OpenDiscountModal()
    {
        // Seeds the input with the applied percent, so the modal opens showing the current
        // discount rather than a stale entry.
        DiscountInput = DiscountPercent;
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
    /// ApplyDiscountPercent renders in its finally block while the modal is still open. This second
    /// render shows the modal closed.
    /// </summary>
    private async Task SaveDiscountFromInput()
    {
        await ApplyDiscountPercent(DiscountInput);
        ShowDiscountModal = false;
        RequestScanFocus();
        await InvokeAsync(StateHasChanged);
    }

    // Recompute percent display based on current subtotal & cart discount
    private void RecalcDiscountUi()
    {
        // A zero or negative percent skips the line sums and reports no discount amount.
        if (DiscountPercent <= 0m)
        {
            DiscountAmount = 0m;
            return;
        }

        // Subtotal BEFORE discount = Cart.Subtotal + discountAmount
        var computedSubtotal =
            Cart.Lines.Sum(x => x.LineSubtotal)
            + Cart.ManualLines.Sum(x => x.LineSubtotal);

        // after totals are computed, Subtotal will reflect the discount
        DiscountAmount = Math.Round(computedSubtotal - Totals.Subtotal, 2, MidpointRounding.AwayFromZero);
        // The amount is the line-sum subtotal minus the discounted Totals.Subtotal, so Totals must
        // already be recomputed. For example, lines summing to 50.00 with a Subtotal of 45.00 give
        // 5.00. A negative difference shows as 0.
        if (DiscountAmount < 0) DiscountAmount = 0;
    }

    private async Task ApplyDiscountPercent(decimal pct)
    {
        // Without a workspace the discount is ignored entirely, and DiscountInput is left
        // unchanged too.
        if (_workspaceId == Guid.Empty) return;

        // Clamps to the 0–100 range, so 150 becomes 100 and -5 becomes 0 before the cart sees it.
        if (pct < 0) pct = 0;
        if (pct > 100) pct = 100;

        // While IsBusy is set, NewSale and ConfirmNewSale refuse to run. The finally block clears
        // it even if computing totals throws.
        IsBusy = true;
        try
        {
            // Capture subtotal BEFORE discount
            var preSubtotal =
                Cart.Lines.Sum(x => x.LineSubtotal)
                + Cart.ManualLines.Sum(x => x.LineSubtotal);

            // The echoed input is rounded to the cart's four places away from zero, so 12.34565 shows
            // as 12.3457 and saving it again takes off the same amount. The cart rounds the clamped
            // value itself.
            DiscountInput = Math.Round(pct, 4, MidpointRounding.AwayFromZero);

            Cart.SetDiscountPercent(pct);
            // Reads the percent back from the cart, so the page shows the value the cart actually
            // applied after its own rounding.
            DiscountPercent = Cart.DiscountPercent;

            // IMPORTANT:
            // CartTotals.Subtotal is already the DISCOUNTED subtotal
            Totals = await Cart.ComputeTotalsAsync();
            RecalcDiscountUi();

            // Amount = difference between pre-discount and discounted subtotal
            DiscountAmount = Math.Round(
                preSubtotal - Totals.Subtotal,
                2,
                MidpointRounding.AwayFromZero);

            // Same clamp as in RecalcDiscountUi. It guards a pre-discount sum that ends up below
            // the computed subtotal.
            if (DiscountAmount < 0) DiscountAmount = 0;
        }
        finally
        {
            IsBusy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task HandleGlobalClick(MouseEventArgs e)
    {
        // Clicks do nothing while the page loads or shows an error, so focus is not forced onto a
        // scanner input.
        if (_loading || !string.IsNullOrWhiteSpace(_pageError))
            return;

        // Do not steal focus if a modal is open
        if (AnyModalOpen)
            return;

        // In iOS / standard PWA mode, keep scanner input focused
        RequestScanFocus();

        await InvokeAsync(StateHasChanged);
    }

    private sealed record StatusMsg(bool IsBad, string Text, DateTime SetUtc);

    private string ImagePreviewTitle = "Product image";

    private string ManualDesc = "";
    private int ManualQty = 1;

    private Dictionary<int, string> _productImageMap = [];

    /// <summary>
    /// Returns null when workspaceId is missing, is not a GUID, or is the empty GUID. For example,
    /// "?workspaceId=abc" yields null.
    /// </summary>
    private Guid? GetWorkspaceIdFromUrl()
    {
        var uri = Nav.ToAbsoluteUri(Nav.Uri);
        var query = QueryHelpers.ParseQuery(uri.Query);

        if (query.TryGetValue("workspaceId", out var rawWsId) &&
            Guid.TryParse(rawWsId.ToString(), out var parsed) &&
            parsed != Guid.Empty)
        {
            return parsed;
        }

        return null;
    }

    private async Task OpenLastScannedImagePreview()
    {
        // The preview needs both a last scanned line and a non-blank image URL. Otherwise nothing
        // opens.
        if (LastScannedLine is null || string.IsNullOrWhiteSpace(LastScannedLine.ImageUrl))
            return;

        ImagePreviewUrl = LastScannedLine.ImageUrl!;
        // A blank product name falls back to the generic title.
        ImagePreviewTitle = string.IsNullOrWhiteSpace(LastScannedLine.Name) ? "Product image" : LastScannedLine.Name;
        ShowImagePreviewModal = true;

        await InvokeAsync(StateHasChanged);
    }

    private string BuildOwnerUrl(string path)
    {
        if (_workspaceId == Guid.Empty) return path;

        // For example, "/owner/products" becomes "/owner/products?workspaceId=" followed by the
        // GUID.
        return $"{path}?workspaceId={_workspaceId}";
    }

    /// <summary>
    /// Same upsert as MarkFirstSaleCompletedAsync, but for the first-product timestamp, which is
    /// also set only once.
    /// </summary>
    private async Task MarkFirstProductCreatedAsync(Guid workspaceId)
    {
        await using var db = await DbFactory.CreateDbContextAsync();

        var row = await db.WorkspaceOnboardings
            .SingleOrDefaultAsync(x => x.WorkspaceId == workspaceId);

        if (row == null)
        {
            row = new WorkspaceOnboarding
            {
                WorkspaceId = workspaceId,
                FirstProductCreatedUtc = DateTime.UtcNow,
                CreatedUtc = DateTime.UtcNow,
                UpdatedUtc = DateTime.UtcNow
            };

            db.WorkspaceOnboardings.Add(row);
        }
        else
        {
            if (row.FirstProductCreatedUtc == null)
                row.FirstProductCreatedUtc = DateTime.UtcNow;

            row.UpdatedUtc = DateTime.UtcNow;
        }

        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Set once when the component is created. Nothing in this file refreshes it.
    /// </summary>
    private DateTime ReceiptUtc = DateTime.UtcNow;

    private async Task NewSale()
    {
        if (IsBusy || IsCompleting) return;

        // A non-empty cart is not cleared straight away. The confirmation flag is raised, and
        // ConfirmNewSale performs the reset.
        if (CartLinesAll.Count > 0)
        {
            ShowConfirmNewSale = true;
            await InvokeAsync(StateHasChanged);
            return;
        }

        await ExecuteNewSaleAsync();
    }

    private async Task ConfirmNewSale()
    {
        // Rechecks the busy flags because a sale may have started between showing the prompt and
        // confirming it.
        if (IsBusy || IsCompleting) return;

        ShowConfirmNewSale = false;
        await ExecuteNewSaleAsync();
    }

    private async Task CancelConfirmNewSale()
    {
        ShowConfirmNewSale = false;
        RequestScanFocus();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Resets the cart, payment choice, split lines, discount fields, scan box, status and last
    /// scanned line as one step.
    /// </summary>
    private async Task ExecuteNewSaleAsync()
    {
        Cart.Clear();

        SelectedPaymentType = null;
        SelectedPaymentMode = "";
        ExternalPaymentReference = "";
        SplitPayments = CreateSplitPaymentLines();

        DiscountPercent = 0m;
        DiscountAmount = 0m;
        DiscountInput = 0m;
        ShowDiscountModal = false;

        Barcode = "";

        ClearStatus();
        
        LastScannedLine = null;

        // Recomputes totals from the now-empty cart, so the display shows zeros rather than the
        // previous sale.
        Totals = await Cart.ComputeTotalsAsync();

        RequestScanFocus();
        await InvokeAsync(StateHasChanged);
    }

    private void ApplyExternalPaymentTrackingToCart()
    {
        // A blank reference is stored as null. Anything else is trimmed.
        var reference = string.IsNullOrWhiteSpace(ExternalPaymentReference)
            ? null
            : ExternalPaymentReference.Trim();

        // An empty or unrecognised mode falls through to cash, and cash always clears the external
        // reference.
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

            case PaymentModeCash:
            default:
                Cart.PaymentMethod = PaymentModeCash;
                Cart.PaymentProvider = PaymentModeCash;
                Cart.ExternalPaymentReference = null;
                break;
        }

        // Every mode, including split, marks the cart as Paid.
        Cart.PaymentStatus = "Paid";
    }

    /// <summary>
    /// Trims the name, uses the default when it is null or blank, and cuts it to 80 characters, so
    /// a 100-character name keeps its first 80.
    /// </summary>
    private static string NormalizeManualCardPaymentName(string? value)
    {
        var s = string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        if (string.IsNullOrWhiteSpace(s)) return "Square Manual";
        return s.Length > 80 ? s[..80] : s;
    }

    private record ReceiptLine(string Name, int Qty, decimal LineTotal);

    /// <summary>
    /// One display row for the cart. It covers both catalog lines with a ProductId and manual lines
    /// keyed by ManualKey, and IsManual tells them apart.
    /// </summary>
    private sealed class UiLine
    {
        public string Key { get; init; } = "";
        public bool IsManual { get; init; }

        public bool IsManualVendorItem { get; init; }

        public int? ProductId { get; init; }
        public Guid? ManualKey { get; init; }

        public string Name { get; init; } = "";
        public string Barcode { get; init; } = "";
        public string? VendorName { get; init; }
        public string? LocationCode { get; init; }
        public decimal UnitPrice { get; init; }
        public int Quantity { get; init; }
        public DateTime AddedUtc { get; init; }
        public bool Taxable { get; init; }

        /// <summary>
        /// Rounds each line to cents, half away from zero. For example, 3 × 1.335 = 4.005 becomes
        /// 4.01.
        /// </summary>
        public decimal LineSubtotal => Math.Round(UnitPrice * Quantity, 2, MidpointRounding.AwayFromZero);

        // used for modal preview
        public string? LookupCode { get; init; }
        public string? ImageUrl { get; init; }
    }

    /// <summary>
    /// The payment type is fixed when the line is created. Only the amount is edited afterwards.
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

    private sealed class DerivedVendorInfo
    {
        public int VendorId { get; init; }
        public string VendorName { get; init; } = "";
        public string LocationCode { get; init; } = "";
        public decimal StandardCommissionPercent { get; init; }
        public decimal NoUploadExtraCommissionPercent { get; init; }
    }

    public void Dispose()
    {
        // Cancelling stops any pending flash work. Exceptions from Cancel and from disposing the
        // .NET reference are swallowed, so disposal always finishes.
        try { _flashCts?.Cancel(); } catch { /* ignore */ }
        _flashCts?.Dispose();

        try { _dotNetRef?.Dispose(); } catch { /* ignore */ }
    }

}
