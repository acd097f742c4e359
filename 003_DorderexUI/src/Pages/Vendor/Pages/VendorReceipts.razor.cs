/*
 * Backs a vendor-only page that lists the signed-in vendor's sold line items, newest first,
 * filtered by a date range and free-text search. Initialization sets a 30-day window ending today
 * and takes optional search text from the "q" query parameter, then LoadAsync runs. LoadAsync
 * resolves the vendor and workspace from the portal context, queries SaleItem rows through a
 * short-lived DbContext and fills _rows. The workspace id it caches is reused by ViewReceipt when
 * it builds the receipt link. Clearing resets the filters and loads again.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;
using Dorderex.UI.Components.Shared;
using Dorderex.UI.Layout.Vendor;
using Dorderex.UI.Services;

namespace Dorderex.UI.Pages.Vendor.Pages;

[Microsoft.AspNetCore.Authorization.Authorize]
[Layout(typeof(VendorLayout))]
[Route("/vendor/receipts")]
public partial class VendorReceipts
{
    private bool _loading = true;
    private string _accessError;

    private string _search = "";

    private int _vendorId;
    private Guid _workspaceId;

    private DateTime? _fromDate;
    private DateTime? _toDate;

    /// <summary>
    /// Cleared at the start of every load, so a failed or denied load shows no rows rather than the
    /// previous results.
    /// </summary>
    private readonly List<VendorReceiptRow> _rows = new();

    [SupplyParameterFromQuery(Name = "q")]
    public string QueryText { get; set; }

    protected override async Task OnInitializedAsync()
    {
        TitleService.Set("Receipt Lookup");

        _toDate = DateTime.Today;
        // The default window covers the 30 days before today plus today itself, because the upper
        // bound is widened to the end of the day in LoadAsync.
        _fromDate = DateTime.Today.AddDays(-30);

        if (!string.IsNullOrWhiteSpace(QueryText))
        {
            _search = QueryText.Trim();
        }

        await LoadAsync();
    }

    private async Task HandleSearchKey(KeyboardEventArgs e)
    {
        // Only Enter reloads; other keys do nothing here.
        if (e.Key == "Enter")
        {
            await LoadAsync();
        }
    }

    #region VIEW RECEIPT

    private async Task ViewReceipt(long saleId)
    {
        if (saleId <= 0)
        {
            _accessError = "Unable to open receipt. The sale id was not found.";
            return;
        }

        // If no load has cached the workspace yet, it is resolved from the portal context, and
        // opening the receipt is refused if that fails.
        if (_workspaceId == Guid.Empty)
        {
            var ctx = await VendorPortalContext.GetCurrentAsync();

            if (ctx is null || ctx.WorkspaceId == Guid.Empty)
            {
                _accessError = "Unable to open receipt. Vendor workspace could not be resolved.";
                return;
            }

            _workspaceId = ctx.WorkspaceId;
        }

        Nav.NavigateTo(
            $"/vendor/receipt/{saleId}?workspaceId={_workspaceId}",
            forceLoad: false,
            replace: false);
    }

    /// <summary>
    /// Returns the url unchanged while no workspace is known. Otherwise it picks "&amp;" when the
    /// url already has a query string: "/x" becomes "/x?workspaceId=…" and "/x?a=1" becomes
    /// "/x?a=1&amp;workspaceId=…".
    /// </summary>
    private string AddWorkspaceToUrl(string url)
    {
        if (_workspaceId == Guid.Empty)
            return url;

        var separator = url.Contains('?') ? "&" : "?";
        return $"{url}{separator}workspaceId={_workspaceId}";
    }

    #endregion

    #region DATA

    private async Task LoadAsync()
    {
        LoadingState.Show("Dorderex is preparing your data.");

        _loading = true;
        _accessError = null;
        _rows.Clear();

        try
        {
            var ctx = await VendorPortalContext.GetCurrentAsync();

            // A missing context, an empty workspace or a non-positive vendor id all count as
            // having no linked vendor; the finally block still hides the overlay after this
            // return.
            if (ctx is null || ctx.WorkspaceId == Guid.Empty || ctx.VendorId <= 0)
            {
                _accessError = "No vendor account is linked to your login.";
                return;
            }

            _vendorId = ctx.VendorId;
            _workspaceId = ctx.WorkspaceId;

            var search = (_search ?? "").Trim();

            var fromUtc = _fromDate?.Date.ToUniversalTime();
            // The picked dates are read as local days. For example, a to-date of 10 March becomes
            // 10 March 23:59:59.9999999 local time, converted to UTC, so sales on that whole day
            // are included.
            var toUtc = _toDate?.Date.AddDays(1).AddTicks(-1).ToUniversalTime();

            await using var db = await DbFactory.CreateDbContextAsync();

            // The workspace is checked on both the item and its sale, so an item whose sale
            // belongs to another workspace is excluded.
            IQueryable<Dorderex.Data.Entities.SaleItem> query = db.Set<Dorderex.Data.Entities.SaleItem>()
                .AsNoTracking()
                .Where(x =>
                    x.VendorId == _vendorId &&
                    x.WorkspaceId == _workspaceId &&
                    x.Sale != null &&
                    x.Sale.WorkspaceId == _workspaceId);

            if (fromUtc.HasValue)
            {
                query = query.Where(x => x.Sale.SaleUtc >= fromUtc.Value);
            }

            if (toUtc.HasValue)
            {
                query = query.Where(x => x.Sale.SaleUtc <= toUtc.Value);
            }

            // A row matches when the text appears in the sale number, item name, barcode, lookup
            // code or payment type name. Whether case is ignored depends on how the database
            // compares strings.
            if (!string.IsNullOrWhiteSpace(search))
            {
                query = query.Where(x =>
                    (x.Sale != null && x.Sale.SaleNumber.Contains(search)) ||
                    x.NameSnapshot.Contains(search) ||
                    (x.BarcodeSnapshot != null && x.BarcodeSnapshot.Contains(search)) ||
                    (x.LookupCodeSnapshot != null && x.LookupCodeSnapshot.Contains(search)) ||
                    (x.Sale != null && x.Sale.PaymentType.ToString().Contains(search)));
            }

            // Sorting before Take keeps the 100 newest line items. A sale with several items from
            // this vendor gives several rows.
            var rows = await query
                .OrderByDescending(x => x.Sale.SaleUtc)
                .Take(100)
                .Select(x => new VendorReceiptRow
                {
                    SaleItemId = x.Id,
                    SaleId = x.SaleId,
                    SaleNumber = x.Sale != null ? x.Sale.SaleNumber : "",
                    SaleUtc = x.Sale != null ? x.Sale.SaleUtc : DateTime.UtcNow,
                    PaymentType = x.Sale != null ? x.Sale.PaymentType.ToString() : "",
                    BarcodeSnapshot = x.BarcodeSnapshot,
                    LookupCodeSnapshot = x.LookupCodeSnapshot,
                    NameSnapshot = x.NameSnapshot,
                    UnitPrice = x.UnitPrice,
                    Quantity = x.Quantity,
                    LineTotal = x.LineTotal
                })
                .ToListAsync();

            _rows.AddRange(rows);
        }
        catch (Exception ex)
        {
            _accessError = "Unable to search vendor receipts. " + ex.Message;
        }
        finally
        {
            // Runs on every path, including the early return and exceptions, so the overlay never
            // stays visible.
            LoadingState.Hide();
            _loading = false;
        }
    }

    private async Task ClearAsync()
    {
        _search = "";
        _toDate = DateTime.Today;
        _fromDate = DateTime.Today.AddDays(-30);

        await LoadAsync();
    }

    #endregion

    #region INJECTIONS

    [Inject] private VendorLoadingState LoadingState { get; set; }
    [Inject] private PageTitleService TitleService { get; set; }
    [Inject] private NavigationManager Nav { get; set; }
    [Inject] private VendorPortalContextService VendorPortalContext { get; set; }
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; }

    #endregion

    #region SMALL ROW MODEL

    /// <summary>
    /// Holds one sale item, flattened together with its sale's number, time and payment type for
    /// display.
    /// </summary>
    private sealed class VendorReceiptRow
    {
        public long SaleItemId { get; set; }
        public long SaleId { get; set; }
        public DateTime SaleUtc { get; set; }
        public string SaleNumber { get; set; } = "";
        public string PaymentType { get; set; } = "";
        public string? BarcodeSnapshot { get; set; }
        public string? LookupCodeSnapshot { get; set; }
        public string NameSnapshot { get; set; } = "";
        public decimal UnitPrice { get; set; }
        public int Quantity { get; set; }
        public decimal LineTotal { get; set; }
    }

    #endregion
}
