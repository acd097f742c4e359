/*
 * Blazor page that lets a signed-in owner search their workspace's sales by a date range and free
 * text. It shows the newest 100 matches, split into pages of 25 in memory. Initialization first
 * resolves the workspace id from the signed-in user, then reads the workspace's public site mode,
 * and only then runs a first search; that mode decides whether vendor and location names are
 * searched. SearchAsync is the one query path used by the initial load, the Enter key and
 * ClearAsync. It rebuilds Results and resets to page one, and every paging property derives from
 * Results alone.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Layout.Owner;
using Dorderex.UI.Services;

namespace Dorderex.UI.Pages.Owner.Pages;

[Authorize]
[Layout(typeof(OwnerPortalLayout))]
[Route("/owner/receipts")]
public partial class LookupReceipts : ComponentBase
{
    [Inject] private UserManager<ApplicationUser> UserManager { get; set; } = null!;
    [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private PageTitleService TitleService { get; set; } = null!;
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = null!;
    [Inject] private VendorLoadingState LoadingState { get; set; } = null!;

    /// <summary>
    /// Read from the "q" query string value only once, at initialization, where it pre-fills the
    /// trimmed search text.
    /// </summary>
    [SupplyParameterFromQuery(Name = "q")]
    public string? QueryText { get; set; }

    /// <summary>
    /// Paging happens in memory over Results, which the query caps at 100 rows, so there are at
    /// most four pages.
    /// </summary>
    private const int ReceiptPageSize = 25;

    private DateTime? FromDate;
    private DateTime? ToDate;
    private string SearchText = "";

    private bool IsLoading;
    private bool HasSearched;
    private string? PageError;

    private int CurrentPage = 1;
    private List<ReceiptSearchVm> Results = new();

    private Guid _workspaceId;
    private bool IsOwnerStoreMode;

    /// <summary>
    /// Example: 60 results give ceil(60 / 25) = 3 pages; with no results it still reports 1 page,
    /// so NextPage cannot advance.
    /// </summary>
    private int TotalPages => Results.Count == 0
        ? 1
        : (int)Math.Ceiling((double)Results.Count / ReceiptPageSize);

    /// <summary>
    /// Example: page 3 of 60 results gives PageStart (2 * 25) + 1 = 51 and PageEnd min(75, 60) =
    /// 60; with no results both are 0.
    /// </summary>
    private int PageStart =>
        Results.Count == 0 ? 0 : ((CurrentPage - 1) * ReceiptPageSize) + 1;

    private int PageEnd =>
        Math.Min(CurrentPage * ReceiptPageSize, Results.Count);

    private IEnumerable<ReceiptSearchVm> PagedResults =>
        Results
            .Skip((CurrentPage - 1) * ReceiptPageSize)
            .Take(ReceiptPageSize);

    /// <summary>
    /// The placeholder mirrors which fields the text filter in SearchAsync matches in each mode.
    /// </summary>
    private string ReceiptSearchPlaceholder
        => IsOwnerStoreMode
            ? "Sale #, barcode, lookup code, product..."
            : "Sale #, barcode, lookup code, product, vendor, location...";

    protected override async Task OnInitializedAsync()
    {
        TitleService.Set("Receipt Lookup");

        ToDate = DateTime.Today;
        FromDate = DateTime.Today.AddDays(-30);

        if (!string.IsNullOrWhiteSpace(QueryText))
        {
            SearchText = QueryText.Trim();
        }

        // The order matters: LoadPublicSiteModeAsync returns early while _workspaceId is still
        // empty, and SearchAsync reports an error in that case.
        _workspaceId = await ResolveWorkspaceIdAsync();
        await LoadPublicSiteModeAsync();

        await SearchAsync();
    }

    private async Task HandleSearchKey(KeyboardEventArgs e)
    {
        if (e.Key == "Enter")
        {
            await SearchAsync();
        }
    }

    private async Task SearchAsync()
    {
        IsLoading = true;
        HasSearched = true;
        PageError = null;
        // Results are cleared up front, so a failed query or an unresolved workspace leaves no
        // stale rows on screen.
        Results.Clear();

        LoadingState.Show("Dorderex is preparing your receipts.");

        try
        {
            await using var db = await DbFactory.CreateDbContextAsync();

            // This check sits inside the try, so the finally block still hides the loading overlay
            // on this early return.
            if (_workspaceId == Guid.Empty)
            {
                PageError = "Workspace context could not be resolved.";
                return;
            }

            var search = (SearchText ?? "").Trim();

            // The picked dates are treated as local calendar days, so the start of the range is
            // local midnight converted to UTC.
            DateTime? fromUtc = FromDate.HasValue
                ? FromDate.Value.Date.ToUniversalTime()
                : null;

            // The end of the range is inclusive through the last tick of the chosen day. For
            // example, a ToDate of 10 March becomes 23:59:59.9999999 local time on 10 March, then
            // UTC.
            DateTime? toUtc = ToDate.HasValue
                ? ToDate.Value.Date.AddDays(1).AddTicks(-1).ToUniversalTime()
                : null;

            // Vendor and Location are loaded with the items because both the non-owner-store text
            // filter and VendorSummary read them.
            var q = db.Sales
                .AsNoTracking()
                .Where(s => s.WorkspaceId == _workspaceId)
                .Include(s => s.Items)
                    .ThenInclude(i => i.Vendor)
                .Include(s => s.Items)
                    .ThenInclude(i => i.Location)
                .AsQueryable();

            if (fromUtc.HasValue)
                q = q.Where(s => s.SaleUtc >= fromUtc.Value);

            if (toUtc.HasValue)
                q = q.Where(s => s.SaleUtc <= toUtc.Value);

            if (!string.IsNullOrWhiteSpace(search))
            {
                // In owner-store mode, vendor display names and location codes are left out of the
                // match.
                if (IsOwnerStoreMode)
                {
                    q = q.Where(s =>
                        s.SaleNumber.Contains(search) ||
                        s.PaymentType.ToString().Contains(search) ||
                        s.Items.Any(i =>
                            (i.NameSnapshot != null && i.NameSnapshot.Contains(search)) ||
                            (i.BarcodeSnapshot != null && i.BarcodeSnapshot.Contains(search)) ||
                            (i.LookupCodeSnapshot != null && i.LookupCodeSnapshot.Contains(search))));
                }
                else
                {
                    q = q.Where(s =>
                        s.SaleNumber.Contains(search) ||
                        s.PaymentType.ToString().Contains(search) ||
                        s.Items.Any(i =>
                            (i.NameSnapshot != null && i.NameSnapshot.Contains(search)) ||
                            (i.BarcodeSnapshot != null && i.BarcodeSnapshot.Contains(search)) ||
                            (i.LookupCodeSnapshot != null && i.LookupCodeSnapshot.Contains(search)) ||
                            (i.Vendor != null && i.Vendor.DisplayName.Contains(search)) ||
                            (i.Location != null && i.Location.LocationCode.Contains(search))));
                }
            }

            // Matches are sorted newest first and cut to 100 before paging, so older matches past
            // that count are never listed.
            var rows = await q
                .OrderByDescending(s => s.SaleUtc)
                .Take(100)
                .ToListAsync();

            Results = rows.Select(s =>
            {
                // This takes up to three distinct, non-blank vendor names, in the order the items
                // come.
                var vendors = s.Items
                    .Where(i => i.Vendor != null)
                    .Select(i => i.Vendor!.DisplayName)
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .Distinct()
                    .Take(3)
                    .ToList();

                // With no vendor names the summary is a dash. A trailing " +" is added when the
                // items carry more than three distinct VendorId values; for example, four vendors
                // show "A, B, C +".
                var vendorSummary = vendors.Count == 0
                    ? "—"
                    : string.Join(", ", vendors) +
                      (s.Items.Select(i => i.VendorId).Distinct().Count() > 3 ? " +" : "");

                // SaleUtc is marked as UTC before conversion to local time. In ItemCount, a
                // quantity of zero or less counts as one item.
                return new ReceiptSearchVm
                {
                    SaleId = s.Id,
                    SaleNumber = s.SaleNumber,
                    SaleLocal = DateTime.SpecifyKind(s.SaleUtc, DateTimeKind.Utc).ToLocalTime(),
                    PaymentType = s.PaymentType.ToString(),
                    Total = s.Total,
                    ItemCount = s.Items.Sum(i => i.Quantity > 0 ? i.Quantity : 1),
                    VendorSummary = vendorSummary
                };
            }).ToList();
            // Each new search returns to the first page.
            CurrentPage = 1;
        }
        catch (Exception ex)
        {
            // The exception message is shown as the page error, and Results stays empty.
            PageError = ex.Message;
        }
        finally
        {
            LoadingState.Hide();
            IsLoading = false;
        }
    }

    /// <summary>
    /// These are the same default values that OnInitializedAsync sets.
    /// </summary>
    private async Task ClearAsync()
    {
        SearchText = "";
        ToDate = DateTime.Today;
        FromDate = DateTime.Today.AddDays(-30);
        await SearchAsync();
    }

    private void PreviousPage()
    {
        if (CurrentPage > 1)
            CurrentPage--;
    }

    private void NextPage()
    {
        if (CurrentPage < TotalPages)
            CurrentPage++;
    }

    /// <summary>
    /// Matching ignores case and surrounding whitespace. Any value other than cash or card gets the
    /// "other" badge.
    /// </summary>
    private static string PaymentBadgeClass(string paymentType)
    {
        return paymentType.Trim().ToLowerInvariant() switch
        {
            "cash" => "st-badge-cash",
            "card" => "st-badge-card",
            _ => "st-badge-other"
        };
    }

    /// <summary>
    /// A URL workspaceId is returned only when it equals the user's own id, so the result is always
    /// the user's workspace, or Guid.Empty when there is no user.
    /// </summary>
    private async Task<Guid> ResolveWorkspaceIdAsync()
    {
        var authState = await AuthStateProvider.GetAuthenticationStateAsync();
        var user = await UserManager.GetUserAsync(authState.User);
        var userWorkspaceId = user?.WorkspaceId ?? Guid.Empty;

        var fromUrl = GetWorkspaceIdFromUrl();
        if (fromUrl.HasValue && fromUrl.Value == userWorkspaceId)
            return fromUrl.Value;

        return userWorkspaceId;
    }

    /// <summary>
    /// A missing settings row yields a null mode, which is not OwnerStore. Any exception also falls
    /// back to the full search.
    /// </summary>
    private async Task LoadPublicSiteModeAsync()
    {
        if (_workspaceId == Guid.Empty)
            return;

        try
        {
            await using var db = await DbFactory.CreateDbContextAsync();

            var mode = await db.WorkspacePublicSettings
                .AsNoTracking()
                .Where(x => x.WorkspaceId == _workspaceId)
                .Select(x => x.PublicSiteMode)
                .FirstOrDefaultAsync();

            IsOwnerStoreMode = string.Equals(mode, "OwnerStore", StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            IsOwnerStoreMode = false;
        }
    }

    /// <summary>
    /// Returns null when the workspaceId parameter is absent, cannot be parsed as a Guid, or is the
    /// empty Guid.
    /// </summary>
    private Guid? GetWorkspaceIdFromUrl()
    {
        var uri = Nav.ToAbsoluteUri(Nav.Uri);
        var query = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(uri.Query);

        if (query.TryGetValue("workspaceId", out var workspaceIdValue) &&
            Guid.TryParse(workspaceIdValue.ToString(), out var workspaceId) &&
            workspaceId != Guid.Empty)
        {
            return workspaceId;
        }

        return null;
    }

    /// <summary>
    /// Appends the resolved workspaceId to a link; while the workspace is unknown, the path is
    /// returned unchanged.
    /// </summary>
    private string BuildOwnerUrl(string path)
    {
        if (_workspaceId == Guid.Empty)
            return path;

        return Microsoft.AspNetCore.WebUtilities.QueryHelpers.AddQueryString(
            path,
            "workspaceId",
            _workspaceId.ToString());
    }

    /// <summary>
    /// One row of the results table, built from a Sale and its items in SearchAsync.
    /// </summary>
    private sealed class ReceiptSearchVm
    {
        public long SaleId { get; set; }
        public string SaleNumber { get; set; } = "";
        public DateTime SaleLocal { get; set; }
        public string VendorSummary { get; set; } = "—";
        public string PaymentType { get; set; } = "";
        public int ItemCount { get; set; }
        public decimal Total { get; set; }
    }
}
