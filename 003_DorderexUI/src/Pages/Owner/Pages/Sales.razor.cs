/*
 * Shows the sales list for the signed-in user's workspace at /owner/sales, with a filter bar for
 * dates, payment type and search, three summary figures, a paged table with a mobile card layout,
 * CSV export and a delete-sale dialog. On start it checks authentication and permission, looks up
 * the workspace id from the NameIdentifier claim and resolves a report tier from the workspace's
 * billing row. It then sets the date window from that tier and loads the first page. Each load,
 * export and delete opens its own short-lived DbContext from the factory and reuses the cached
 * workspace id. Loads and exports also resolve the tier again and clamp the filters before
 * building the same filtered query. Component fields carry filter values, page position, metrics
 * and dialog state between the handlers and BuildRenderTree, which reads them to draw the page.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Layout.Owner;
using Dorderex.UI.Services;
using Dorderex.Core.AppMode;
using Dorderex.UI.Components.Shared;
using Dorderex.UI.Security;
using System.Globalization;
using System.Security.Claims;
using System.Text;

namespace Dorderex.UI.Pages.Owner.Pages;

/// <summary>
/// Only users in the Admin or Manager role reach the component, and OnInitializedAsync adds its own
/// authentication and permission checks with redirects. The render-mode attribute refers to the
/// nested attribute class at the end of this class, so handlers and rendering run on the server.
/// Every DateTime.Now, ToLocalTime and local-midnight calculation here therefore uses the server's
/// clock and time zone, not the browser's.
/// </summary>
[Authorize(Roles = "Admin,Manager")]
[Authorize(Roles = "Admin,Manager")]
[Layout(typeof(OwnerPortalLayout))]
[Route("/owner/sales")]
[Sales.InteractiveServerRenderMode]
public class Sales : ComponentBase
{
    /// <summary>
    /// Starts true so the first render, before OnInitializedAsync finishes, shows only the empty
    /// page shell, because BuildRenderTree draws the hero, filters and results only when this is
    /// false. LoadAsync sets it from its reset argument and clears it in its finally block.
    /// OnInitializedAsync clears it itself when no workspace is found. If the user is redirected
    /// before loading, it stays true.
    /// </summary>
    protected bool IsLoading { get; set; } = true;

    [Inject] public IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
    [Inject] public Microsoft.AspNetCore.Components.Authorization.AuthenticationStateProvider AuthProvider { get; set; } = default!;
    [Inject] public IJSRuntime JS { get; set; } = default!;
    [Inject] public NavigationManager Nav { get; set; } = default!;
    /// <summary>
    /// Shared loading indicator. The filter and paging handlers call Show with a message before
    /// their awaited work and Hide in a finally block, so the indicator is dismissed even when the
    /// work throws.
    /// </summary>
    [Inject] private VendorLoadingState LoadingState { get; set; } = default!;
    [Inject] private PageTitleService TitleService { get; set; } = default!;

    /// <summary>
    /// Set for the whole of ExportCsv and reset in its finally block. ExportCsv returns at once
    /// while it is true, and the export button is disabled and relabelled from it, so a second
    /// click during an export does nothing.
    /// </summary>
    protected bool IsExporting { get; set; }
    /// <summary>
    /// True only while ConfirmDeleteSaleAsync runs. Opening or closing the delete dialog is ignored
    /// while it is set, and the delete, close and cancel buttons in the table, cards and dialog
    /// render disabled, so the pending sale cannot be swapped or dismissed mid-delete.
    /// </summary>
    protected bool IsDeleting { get; set; }
    protected bool ShowDeleteSaleModal { get; set; }
    /// <summary>
    /// The row whose Delete button was clicked. The dialog renders only while this is non-null and
    /// ShowDeleteSaleModal is true. It points at a SaleRow object that was in Rows, so it keeps its
    /// values after a reload clears and refills the list.
    /// </summary>
    protected SaleRow? PendingDeleteSale { get; set; }
    protected string? InfoMessage { get; set; }
    /// <summary>
    /// Workspace id of the signed-in user, filled by OnInitializedAsync and reused by LoadAsync,
    /// ExportCsv and ConfirmDeleteSaleAsync. Each of those falls back to GetWorkspaceIdAsync and
    /// stores the result when this is still null. Every sales, product, payout and billing query in
    /// this class is scoped by it.
    /// </summary>
    private Guid? _workspaceId;

    /// <summary>
    /// Upper bound on rows pulled into one CSV export. ExportCsv counts the full match first, takes
    /// at most this many of the newest sales, and sets InfoMessage when the count is larger. With
    /// 7,200 matching sales, the file holds the 5,000 newest.
    /// </summary>
    protected const int ExportCap = 5000;

    /// <summary>
    /// True while LoadAsync runs with reset false, which covers page moves and the reload after a
    /// delete. Unlike IsLoading, it leaves the results on screen and only disables the four pager
    /// buttons and, in cloud mode, the export button.
    /// </summary>
    protected bool IsPaging { get; set; }
    protected string? PageError { get; set; }

    // Filters
    protected DateTime FromDate { get; set; }
    protected DateTime ToDate { get; set; }
    /// <summary>
    /// Empty means no payment filter. Otherwise it holds a PaymentType name taken from the select's
    /// option values. LoadAsync and ExportCsv parse it case-insensitively and drop the filter
    /// silently when the text does not parse.
    /// </summary>
    protected string PaymentFilter { get; set; } = "";
    /// <summary>
    /// Updated on every keystroke but read only when LoadAsync or ExportCsv runs, so typing does
    /// not query the database until Apply, Refresh or a page move. A value that parses as a long
    /// searches by Id; any other text is a substring search across four text columns.
    /// </summary>
    protected string Search { get; set; } = "";

    // Pagination
    protected int PageIndex { get; set; } = 0;
    /// <summary>
    /// Count of all sales matching the current filters, not just the current page. LoadAsync sets
    /// it, and PagerText and MetricsCount read it.
    /// </summary>
    protected int TotalCount { get; set; } = 0;
    /// <summary>
    /// Never below 1, even with no matches, so PageIndex can be clamped to TotalPages - 1 without
    /// going negative.
    /// </summary>
    protected int TotalPages { get; set; } = 1;
    /// <summary>
    /// Rows per page for the Skip and Take in LoadAsync and for the ranges shown by PagerText.
    /// </summary>
    protected const int PageSize = 25;

    /// <summary>
    /// Current page of results. The list instance never changes: LoadAsync clears and refills it,
    /// and BuildRenderTree draws both the table and the mobile cards from it.
    /// </summary>
    protected List<SaleRow> Rows { get; } = new();

    /// <summary>
    /// With a single page both are false, which disables all four pager buttons and makes
    /// FirstPage, PrevPage, NextPage and LastPage return without loading. With three pages, index 0
    /// allows only forward moves and index 2 only backward ones.
    /// </summary>
    protected bool CanGoPrev => PageIndex > 0 && TotalPages > 1;
    protected bool CanGoNext => PageIndex < (TotalPages - 1) && TotalPages > 1;

    /// <summary>
    /// Example with TotalCount 51 and PageSize 25: PageIndex 0 gives "Showing 1–25 of 51", and
    /// PageIndex 2 gives "Showing 51–51 of 51" because Math.Min caps the upper bound at the total.
    /// </summary>
    protected string PagerText =>
        TotalCount <= 0
            ? "Showing 0 results."
            : $"Showing {(PageIndex * PageSize) + 1:n0}–{Math.Min((PageIndex + 1) * PageSize, TotalCount):n0} of {TotalCount:n0} transactions";

    /// <summary>
    /// Flat copy of a sale used for display only. LoadAsync fills it inside the database query, so
    /// only these columns are read and no Sale entity is tracked. A delete works from its Id, and
    /// the dialog reads the other fields for its summary.
    /// </summary>
    protected sealed class SaleRow
    {
        public long Id { get; set; }
        public string SaleNumber { get; set; } = "";
        public DateTime SaleUtc { get; set; }
        /// <summary>
        /// Chooses the badge colour through PaymentBadgeClass and is the last fallback for the
        /// badge text in PaymentDisplayLabel.
        /// </summary>
        public PaymentType PaymentType { get; set; }

        // New payment transparency fields
        public string PaymentMethod { get; set; } = "Cash";
        /// <summary>
        /// When not blank, it takes priority over PaymentMethod for the badge text and is passed
        /// through FormatPaymentProvider.
        /// </summary>
        public string? PaymentProvider { get; set; }
        public string? ExternalPaymentReference { get; set; }

        public decimal Subtotal { get; set; }
        public decimal TaxTotal { get; set; }
        public decimal Total { get; set; }
    }

    // Metrics for current filter (no pagination)
    protected int MetricsCount { get; set; }
    protected decimal MetricsTotal { get; set; }
    protected decimal MetricsAvg { get; set; }

    /// <summary>
    /// Text naming the pending sale in the dialog and in the delete message. A blank SaleNumber
    /// falls back to the numeric id: a sale with Id 42 and no number reads "Sale ID 42", while
    /// number A100 reads "Sale #A100". With nothing pending it is just "sale".
    /// </summary>
    protected string PendingDeleteSaleLabel =>
        PendingDeleteSale is null
            ? "sale"
            : string.IsNullOrWhiteSpace(PendingDeleteSale.SaleNumber)
                ? $"Sale ID {PendingDeleteSale.Id}"
                : $"Sale #{PendingDeleteSale.SaleNumber}";

    /// <summary>
    /// Reporting level derived from workspace billing by DetermineTierFromBilling. It sets
    /// MaxRangeDays to 7, 365 or 730 days, and sets the badge text and colour.
    /// </summary>
    protected enum ReportTier { Essential, Growth, Marketplace }
    /// <summary>
    /// Essential until OnInitializedAsync resolves the tier. LoadAsync and ExportCsv resolve it
    /// again on each run, so a billing change is picked up without reloading the page.
    /// </summary>
    protected ReportTier Tier { get; set; } = ReportTier.Essential;

    // Date caps by plan
    protected int MaxRangeDays => Tier switch
    {
        ReportTier.Essential => 7,
        ReportTier.Growth => 365,
        _ => 365 * 2
    };

    /// <summary>
    /// Gate for the payment select and its query filter, listed per tier. CanSearch reuses it, so
    /// search and payment filtering are enabled or disabled together.
    /// </summary>
    protected bool CanFilterPayment => Tier is ReportTier.Essential or ReportTier.Growth or ReportTier.Marketplace;
    protected bool CanSearch => CanFilterPayment;

    /// <summary>
    /// Checked both by the export button's disabled state and at the top of ExportCsv, so the
    /// handler refuses an export on its own, apart from the button.
    /// </summary>
    protected bool CanExportCsv => AppMode.IsLocal || Tier is ReportTier.Essential or ReportTier.Growth or ReportTier.Marketplace;

    /// <summary>
    /// Supplies IsLocal, which picks the Local or Cloud wording in labels and messages, and which
    /// lets CanExportCsv allow export whatever the tier.
    /// </summary>
    [Inject] private IAppMode AppMode { get; set; } = default!;
    protected string ModeLabel => AppMode.IsLocal ? "Local" : "Cloud";

    // Display-friendly tier label for the UI badge.
    protected string TierLabel => Tier switch
    {
        ReportTier.Essential => $"{ModeLabel} • Essential",
        ReportTier.Growth => $"{ModeLabel} • Growth",
        _ => $"{ModeLabel} • Marketplace"
    };

    /// <summary>
    /// Short description of the tier's limits. MaxRangeDays is read when the property is read, so
    /// Growth yields "365 days • filters • search • export".
    /// </summary>
    protected string TierSummary => Tier switch
    {
        ReportTier.Essential => $"{MaxRangeDays} days • totals only",
        ReportTier.Growth => $"{MaxRangeDays} days • filters • search • export",
        ReportTier.Marketplace => $"{MaxRangeDays} days • advanced reporting • export"
    };

    /// <summary>
    /// Class string for a tier badge: one tier colour class plus a mode accent, for example
    /// "tier-growth tier-cloud" for Growth in cloud mode. Both classes are defined in PageStyles.
    /// </summary>
    protected string TierCssClass
    {
        get
        {
            // Preserve the existing tier colors; just add a cloud/local accent.
            var baseClass = Tier switch
            {
                ReportTier.Essential => "tier-essential",
                ReportTier.Growth => "tier-growth",
                _ => "tier-marketplace"
            };
            return baseClass + (AppMode.IsLocal ? " tier-local" : " tier-cloud");
        }
    }

    /// <summary>
    /// Runs synchronously before OnInitializedAsync. It sets the title through TitleService, and
    /// the paired LoadingState calls leave the indicator hidden when it returns.
    /// </summary>
    protected override void OnInitialized()
    {
        TitleService.Set("Sales");
        LoadingState.Show("Dorderex is preparing your sales.");
        LoadingState.Hide();
    }

    /// <summary>
    /// Startup order: authenticate and authorise, set a first date window, find the workspace,
    /// resolve the tier, apply the tier's window and messaging, then load the first page. Each
    /// early return leaves nothing loaded. The finally block hides the loading indicator in every
    /// case, including redirects and exceptions.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        LoadingState.Show("Dorderex is preparing your sales.");
        try
        {
            var authState = await AuthProvider.GetAuthenticationStateAsync();
            var user = authState.User;

            // A missing user or identity counts as unauthenticated, because the null-conditional
            // chain then yields null, which is not true. forceLoad makes the browser do a full
            // page request to the login route instead of a client-side navigation.
            if (user?.Identity?.IsAuthenticated != true)
            {
                Nav.NavigateTo("/login", forceLoad: true);
                return;
            }

            // Users who pass the role attribute but fail this permission check are sent to
            // /owner/pos instead of seeing the sales list.
            if (!DorderexPermissions.CanViewSalesArea(user))
            {
                Nav.NavigateTo("/owner/pos", forceLoad: true);
                return;
            }

            // First seven-day window. ApplyTierDefaults below replaces both dates once the tier is
            // known.
            var today = DateTime.Now.Date;
            ToDate = today;
            FromDate = today.AddDays(-7);

            // This context serves only the workspace lookup and tier resolution. LoadAsync opens
            // its own, so nothing is shared between the two.
            await using var db = await DbFactory.CreateDbContextAsync();
            _workspaceId = await GetWorkspaceIdAsync(db);

            // Without a workspace no query can be scoped, so loading stops here with an error.
            // Clearing IsLoading lets the page render that error instead of staying blank.
            if (_workspaceId is null)
            {
                IsLoading = false;
                PageError = "Workspace could not be determined for this user.";
                return;
            }

            // Resolved from the workspace's billing row. A workspace with no billing row is
            // treated as Essential.
            Tier = await ResolveReportTierAsync(db, _workspaceId.Value);

            // The tier must be set first because ApplyTierDefaults reads MaxRangeDays, and the
            // resulting dates must exist before LoadAsync builds its query. With Essential, the
            // window becomes today and the six days before it.
            ApplyTierDefaults();
            SetLockedMessaging();
            await LoadAsync(reset: true);
        }
        finally
        {
            LoadingState.Hide();
        }
    }

    protected string? LockedMessage { get; set; }
    /// <summary>
    /// Handler for the Apply button. Resetting to page 0 is needed because new filters can match
    /// far fewer sales, and LoadAsync would otherwise only clamp the old index down to the last
    /// page. reset true hides the results while the query runs.
    /// </summary>
    private async Task ApplyFilters()
    {
        LoadingState.Show("Applying sales filters...");
        try
        {
            PageIndex = 0;
            await LoadAsync(reset: true);
        }
        finally
        {
            LoadingState.Hide();
        }
    }

    /// <summary>
    /// Restores an unfiltered view. The dates set here span eight calendar days, from today minus
    /// seven through today. Under Essential's seven-day cap, EnforceTierConstraints inside
    /// LoadAsync moves FromDate one day forward, to today minus six, before querying.
    /// </summary>
    private async Task ClearFilters()
    {
        LoadingState.Show("Clearing sales filters...");
        try
        {
            Search = "";
            PaymentFilter = "";
            FromDate = DateTime.Today.AddDays(-7);
            ToDate = DateTime.Today;
            PageIndex = 0;
            await LoadAsync(reset: true);
        }
        finally
        {
            LoadingState.Hide();
        }
    }

    /// <summary>
    /// Handler for the Refresh button. It reruns the query with the current filters and page index,
    /// and LoadAsync clamps the index if that page no longer exists.
    /// </summary>
    private async Task Reload()
    {
        LoadingState.Show("Dorderex is preparing your sales.");
        try
        {
            await LoadAsync(reset: true);
        }
        finally
        {
            LoadingState.Hide();
        }
    }

    /// <summary>
    /// Page moves use reset false, so the results stay visible and only the pager is disabled while
    /// loading. Each handler checks CanGoPrev or CanGoNext first, so a click that arrives after the
    /// page count changed does nothing.
    /// </summary>
    private async Task FirstPage()
    {
        if (!CanGoPrev) return;
        LoadingState.Show("Loading sales page...");
        try
        {
            PageIndex = 0;
            await LoadAsync(reset: false);
        }
        finally
        {
            LoadingState.Hide();
        }
    }

    /// <summary>
    /// Steps back one page. The guard ensures PageIndex is above 0 before the decrement.
    /// </summary>
    private async Task PrevPage()
    {
        if (!CanGoPrev) return;
        LoadingState.Show("Loading sales page...");
        try
        {
            PageIndex -= 1;
            await LoadAsync(reset: false);
        }
        finally
        {
            LoadingState.Hide();
        }
    }

    /// <summary>
    /// Steps forward one page. The guard ensures PageIndex is below TotalPages - 1, so it can never
    /// pass the last page.
    /// </summary>
    private async Task NextPage()
    {
        if (!CanGoNext) return;
        LoadingState.Show("Loading sales page...");
        try
        {
            PageIndex += 1;
            await LoadAsync(reset: false);
        }
        finally
        {
            LoadingState.Hide();
        }
    }

    /// <summary>
    /// Jumps to TotalPages - 1 as last computed by LoadAsync. With 51 sales that is index 2, which
    /// holds only sale 51.
    /// </summary>
    private async Task LastPage()
    {
        if (!CanGoNext) return;
        LoadingState.Show("Loading sales page...");
        try
        {
            PageIndex = TotalPages - 1;
            await LoadAsync(reset: false);
        }
        finally
        {
            LoadingState.Hide();
        }
    }

    /// <summary>
    /// Clamps the requested index into 0 to TotalPages - 1 before loading, and skips the query when
    /// the result equals the current page. With three pages, a request for 9 becomes 2 and a
    /// request for -4 becomes 0. It returns LoadAsync's task directly and does not touch
    /// LoadingState.
    /// </summary>
    private Task GoToPage(int pageIndex)
    {
        if (pageIndex < 0) pageIndex = 0;
        if (pageIndex > (TotalPages - 1)) pageIndex = Math.Max(0, TotalPages - 1);
        if (pageIndex == PageIndex) return Task.CompletedTask;

        PageIndex = pageIndex;
        return LoadAsync(reset: false);
    }

    /// <summary>
    /// Counts today as one day of the allowance. Essential (7) sets FromDate six days before today,
    /// Growth (365) sets it 364 days before, and Marketplace (730) sets it 729 days before. Called
    /// once during startup, after the tier is resolved.
    /// </summary>
    private void ApplyTierDefaults()
    {
        // Default window is the full range allowed by the tier.
        var today = DateTime.Now.Date;
        ToDate = today;
        FromDate = today.AddDays(-(MaxRangeDays - 1));

        // Clear advanced filters when the tier doesn't allow them.
        if (!CanFilterPayment) PaymentFilter = "";
        if (!CanSearch) Search = "";
    }

    /// <summary>
    /// Fills LockedMessage from the tier and mode: Essential and Growth get a note, and any other
    /// tier clears it. Called at startup and again by each load and export after the tier is
    /// resolved again.
    /// </summary>
    private void SetLockedMessaging()
    {
        if (Tier == ReportTier.Essential)
        {
            LockedMessage = AppMode.IsLocal
                ? "Filters, search, and export are available with Essential and higher."
                : "Filters, search, and export are available with Essential and higher.";
            return;
        }

        if (Tier == ReportTier.Growth)
        {
            LockedMessage = AppMode.IsLocal
                ? "Growth reports are enabled."
                : "Marketplace unlocks deeper analytics.";
            return;
        }

        LockedMessage = null;
    }

    /// <summary>
    /// Makes the current filter values valid for the tier before each query. A To date earlier than
    /// the From date is pulled up to From, which gives a one-day range. Then a range longer than
    /// MaxRangeDays keeps ToDate and moves FromDate forward.
    /// </summary>
    private void EnforceTierConstraints()
    {
        // Ensure ranges can’t exceed the tier max.
        if (ToDate.Date < FromDate.Date)
            ToDate = FromDate.Date;

        // Inclusive day count: From and To on the same day gives 1. Under Essential, From today
        // minus 10 and To today gives 11 days, which is above 7, so From becomes today minus 6.
        var days = (ToDate.Date - FromDate.Date).Days + 1;
        if (days > MaxRangeDays)
        {
            // Clamp the FromDate forward
            FromDate = ToDate.Date.AddDays(-(MaxRangeDays - 1));
        }

        // Clear advanced filters when the tier doesn't allow them.
        if (!CanFilterPayment) PaymentFilter = "";
        if (!CanSearch) Search = "";
    }

    /// <summary>
    /// Maps the signed-in user to a workspace through the NameIdentifier claim and the Users table.
    /// Returns null when the claim is missing or blank, or when no user row has that id. Callers
    /// treat null as a hard stop.
    /// </summary>
    private async Task<Guid?> GetWorkspaceIdAsync(AppDbContext db)
    {
        var authState = await AuthProvider.GetAuthenticationStateAsync();
        var uid = authState.User.FindFirstValue(ClaimTypes.NameIdentifier);
        if (string.IsNullOrWhiteSpace(uid)) return null;

        // Projecting to Guid? makes a missing user row come back as null, which is the value every
        // caller tests for.
        return await db.Users.AsNoTracking()
            .Where(x => x.Id == uid)
            .Select(x => (Guid?)x.WorkspaceId)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Main query for the on-screen list. It resolves the workspace and tier again, clamps the
    /// filters, builds a filtered query over the local-day window, then counts, sums and fetches
    /// one page from it. reset true is for fresh searches and hides the results while running;
    /// false is for page moves and keeps them visible. Any exception is caught and its message
    /// shown through PageError, and both busy flags are cleared in finally.
    /// </summary>
    private async Task LoadAsync(bool reset)
    {
        IsLoading = reset;
        IsPaging = !reset;
        // Clearing both messages first means an old error or info line never outlives the next
        // load. A caller that wants a message after loading must set it after this returns, as
        // ConfirmDeleteSaleAsync does.
        PageError = null;
        InfoMessage = null;

        try
        {
            // A fresh context per load keeps each query independent of earlier loads and of the
            // delete handler's context. It is disposed when the method returns.
            await using var db = await DbFactory.CreateDbContextAsync();

            var wid = _workspaceId ?? await GetWorkspaceIdAsync(db);
            if (wid is null)
            {
                PageError = "Workspace could not be determined for this user.";
                return;
            }

            // Stored so later handlers skip the user lookup.
            _workspaceId = wid.Value;

            // Resolved on each load so the range cap and filter gates follow the workspace's
            // current billing, not the value seen at startup.
            Tier = await ResolveReportTierAsync(db, wid.Value);

            // Keep UI notes in sync with effective tier (Local vs Cloud).
            SetLockedMessaging();
            // Must run before the UTC window is computed, because it may move FromDate or ToDate
            // and clear filters the tier does not allow.
            EnforceTierConstraints();

            // Normalize date range (inclusive). Use local dates, then convert to UTC window.
            var fromLocal = DateTime.SpecifyKind(FromDate.Date, DateTimeKind.Local);
            // The window runs from local midnight at the start of FromDate to local midnight after
            // ToDate. The query tests >= the start and < the end, so every sale on the last day is
            // included and none from the next. With a server clock five hours behind UTC, one day
            // picked in both fields covers 05:00 UTC that day up to 05:00 UTC the next day.
            var toLocal = DateTime.SpecifyKind(ToDate.Date.AddDays(1), DateTimeKind.Local);

            var fromUtc = fromLocal.ToUniversalTime();
            var toUtc = toLocal.ToUniversalTime();

            // Base query shared by the count, the sum and the page fetch. The workspace condition
            // keeps other workspaces' sales out of every figure on the page.
            IQueryable<Sale> q = db.Sales.AsNoTracking()
                .Where(s => s.WorkspaceId == wid.Value && s.SaleUtc >= fromUtc && s.SaleUtc < toUtc);

            // ignoreCase lets "card" match as well as "Card". Text that does not parse leaves the
            // query unfiltered instead of failing.
            if (CanFilterPayment &&
                !string.IsNullOrWhiteSpace(PaymentFilter) &&
                Enum.TryParse<PaymentType>(PaymentFilter, ignoreCase: true, out var p))
            {
                q = q.Where(s => s.PaymentType == p);
            }

            if (CanSearch && !string.IsNullOrWhiteSpace(Search))
            {
                var s = Search.Trim();
                // A search that parses as a long is an exact Id match and skips the text columns,
                // so 1042 finds the sale with Id 1042 but not a sale number containing 1042. Other
                // text is trimmed and matched as a substring of the sale number, payment method,
                // provider or external reference. Null columns become empty strings, which a
                // non-blank search never matches.
                if (long.TryParse(s, out var id))
                    q = q.Where(x => x.Id == id);
                else
                    q = q.Where(x =>
                        (x.SaleNumber ?? "").Contains(s) ||
                        (x.PaymentMethod ?? "").Contains(s) ||
                        (x.PaymentProvider ?? "").Contains(s) ||
                        (x.ExternalPaymentReference ?? "").Contains(s));
            }

            // Count for pagination
            TotalCount = await q.CountAsync();
            // Pages are rounded up, with at least one: 0 matches gives 1 page, 50 gives 2, and 51
            // gives 3.
            TotalPages = Math.Max(1, (int)Math.Ceiling(TotalCount / (double)PageSize));

            MetricsCount = TotalCount;
            // Summing through decimal? lets an empty match produce null, which becomes 0, instead
            // of failing on a non-nullable sum over no rows. The metrics cover all matching sales,
            // not only the visible page.
            MetricsTotal = await q.SumAsync(x => (decimal?)x.Total) ?? 0;
            // Average ticket rounded to two places: three sales totalling 100.00 give 33.33. With
            // no sales it is 0, which avoids a division by zero.
            MetricsAvg = MetricsCount > 0
                ? Math.Round(MetricsTotal / MetricsCount, 2)
                : 0m;

            // Pulls an out-of-range index back into range when the match count shrank, for example
            // after a delete or a Refresh. On index 4 with only 2 pages left, it becomes 1.
            if (PageIndex > (TotalPages - 1))
                PageIndex = Math.Max(0, TotalPages - 1);

            // Cleared before the page query is awaited, so if that query throws, the list stays
            // empty and the error is shown instead of the previous page's rows.
            Rows.Clear();

            // Newest first. Skip and Take read one page starting at PageIndex * 25, so index 2
            // skips 50 rows and returns up to 25. The projection into SaleRow runs in the query,
            // so only these columns are read. A null sale number becomes empty, which
            // PendingDeleteSaleLabel later turns into the "Sale ID" form.
            var pageRows = await q
                .OrderByDescending(x => x.SaleUtc)
                .Skip(PageIndex * PageSize)
                .Take(PageSize)
                .Select(x => new SaleRow
                {
                    Id = x.Id,
                    SaleNumber = x.SaleNumber ?? "",
                    SaleUtc = x.SaleUtc,
                    PaymentType = x.PaymentType,
                    PaymentMethod = x.PaymentMethod,
                    PaymentProvider = x.PaymentProvider,
                    ExternalPaymentReference = x.ExternalPaymentReference,
                    Subtotal = x.Subtotal,
                    TaxTotal = x.TaxTotal,
                    Total = x.Total
                })
                .ToListAsync();

            Rows.AddRange(pageRows);
        }
        catch (Exception ex)
        {
            // Any failure in the load is reported as the exception's message in the status line
            // above the results.
            PageError = ex.Message;
        }
        finally
        {
            // Cleared on every path, including the early return for a missing workspace, so the
            // page is never left hidden or the pager disabled after a failed load.
            IsLoading = false;
            IsPaging = false;
        }
    }

    /// <summary>
    /// Builds a CSV of all sales matching the current filters, up to ExportCap rows, and passes it
    /// to the browser through JS interop. It repeats LoadAsync's workspace, tier and filter steps
    /// against its own context. It reads the filter fields as they stand at click time, which may
    /// differ from the ones the visible list was loaded with. Errors go to PageError.
    /// </summary>
    protected async Task ExportCsv()
    {
        if (!CanExportCsv) return;
        if (IsExporting) return; // prevent double-click / double instance

        // Set before the first await, so a second click arriving while the query runs sees it and
        // returns.
        IsExporting = true;
        PageError = null;
        InfoMessage = null;

        try
        {
            // Safety cap so we never create a 3GB file or freeze the app.
            await using var db = await DbFactory.CreateDbContextAsync();

            // Without a workspace the export ends with no file and no message.
            var wid = _workspaceId ?? await GetWorkspaceIdAsync(db);
            if (wid is null) return;

            _workspaceId = wid.Value;

            // Resolving the tier and clamping here means an export never covers more days than the
            // tier allows, whatever dates are in the inputs.
            Tier = await ResolveReportTierAsync(db, wid.Value);
            SetLockedMessaging();
            EnforceTierConstraints();

            // Normalize date range (inclusive)
            var fromLocal = DateTime.SpecifyKind(FromDate.Date, DateTimeKind.Local);
            var toLocal = DateTime.SpecifyKind(ToDate.Date.AddDays(1), DateTimeKind.Local);

            var fromUtc = fromLocal.ToUniversalTime();
            var toUtc = toLocal.ToUniversalTime();

            // Same base query, payment filter and search rules as LoadAsync. Keeping the two the
            // same is what makes the file match the on-screen count and totals for the same
            // filters.
            IQueryable<Sale> q = db.Sales.AsNoTracking()
                .Where(s => s.WorkspaceId == wid.Value && s.SaleUtc >= fromUtc && s.SaleUtc < toUtc);

            if (CanFilterPayment &&
                !string.IsNullOrWhiteSpace(PaymentFilter) &&
                Enum.TryParse<PaymentType>(PaymentFilter, ignoreCase: true, out var p))
            {
                q = q.Where(s => s.PaymentType == p);
            }

            if (CanSearch && !string.IsNullOrWhiteSpace(Search))
            {
                var s = Search.Trim();
                if (long.TryParse(s, out var id))
                    q = q.Where(x => x.Id == id);
                else
                    q = q.Where(x =>
                        (x.SaleNumber ?? "").Contains(s) ||
                        (x.PaymentMethod ?? "").Contains(s) ||
                        (x.PaymentProvider ?? "").Contains(s) ||
                        (x.ExternalPaymentReference ?? "").Contains(s));
            }

            // Counted before Take so the cap message can tell when rows were dropped. The count
            // itself is not capped.
            var exportCount = await q.CountAsync();

            // Newest first, like the on-screen list, so a capped export keeps the most recent
            // sales. The payment type becomes its name, the same text the payment select uses.
            var rows = await q
                .OrderByDescending(x => x.SaleUtc)
                .Select(x => new
                {
                    x.Id,
                    SaleNumber = x.SaleNumber ?? "",
                    x.SaleUtc,
                    Payment = x.PaymentType.ToString(),
                    x.PaymentMethod,
                    x.PaymentProvider,
                    x.ExternalPaymentReference,
                    x.Subtotal,
                    Tax = x.TaxTotal,
                    x.Total
                })
                .Take(ExportCap)
                .ToListAsync();

            // Only a notice: the download still goes ahead with the first 5,000 rows.
            if (exportCount > ExportCap)
                InfoMessage = $"Export created, but limited to {ExportCap:n0} rows. Narrow filters to export more.";

            // Build CSV
            var sb = new StringBuilder();
            // The header order must match the ten values appended for each row below. The
            // ExternalReference column carries ExternalPaymentReference and the Tax column carries
            // TaxTotal.
            sb.AppendLine("Id,SaleNumber,SaleUtc,Payment,PaymentMethod,PaymentProvider,ExternalReference,Subtotal,Tax,Total");

            foreach (var r in rows)
            {
                // Each field passes through Csv for quoting and is followed by a comma, except
                // Total, which ends the line. Numbers and dates use the invariant culture, so
                // decimal points and digits do not vary with the server's regional settings.
                sb.Append(Csv(r.Id.ToString(CultureInfo.InvariantCulture))).Append(',');
                sb.Append(Csv(r.SaleNumber)).Append(',');
                // The round-trip "O" format keeps the full stored time with fractional seconds.
                // The value is written as stored, with no conversion to local time, unlike the
                // dates shown on screen.
                sb.Append(Csv(r.SaleUtc.ToString("O", CultureInfo.InvariantCulture))).Append(',');
                sb.Append(Csv(r.Payment)).Append(',');
                sb.Append(Csv(r.PaymentMethod)).Append(',');
                sb.Append(Csv(r.PaymentProvider)).Append(',');
                sb.Append(Csv(r.ExternalPaymentReference)).Append(',');
                // Money is written with exactly two decimals and no currency symbol or grouping,
                // so 1234.5 becomes 1234.50 and stays a single field.
                sb.Append(Csv(r.Subtotal.ToString("0.00", CultureInfo.InvariantCulture))).Append(',');
                sb.Append(Csv(r.Tax.ToString("0.00", CultureInfo.InvariantCulture))).Append(',');
                sb.AppendLine(Csv(r.Total.ToString("0.00", CultureInfo.InvariantCulture)));
            }

            // Named from the server's local time to the minute, so two exports in the same minute
            // get the same name.
            var fileName = $"dorderex-sales-{DateTime.Now:yyyyMMdd-HHmm}.csv";

            // JS interop will download the file
            await JS.InvokeVoidAsync("dorderexDownloadTextFile", fileName, "text/csv;charset=utf-8", sb.ToString());
        }
        catch (Exception ex)
        {
            // Failures from the query or the interop call are shown through PageError.
            PageError = ex.Message;
        }
        finally
        {
            IsExporting = false;
        }
    }

    /// <summary>
    /// Quotes a field only when it contains a double quote, comma, carriage return or line feed,
    /// and doubles any quote inside: a"b,c becomes "a""b,c". Null becomes an empty field, and plain
    /// text passes through unchanged. It is static and reads no page state.
    /// </summary>
    internal static string Csv(string? v)
    {
        if (v is null) return "";
        if (v.Contains('"') || v.Contains(',') || v.Contains('\n') || v.Contains('\r'))
            return "\"" + v.Replace("\"", "\"\"") + "\"";
        return v;
    }

    /// <summary>
    /// Starts the delete flow for a row. It clears status messages so the dialog does not open next
    /// to an old error, then records the row and opens the dialog. Ignored while a delete is
    /// running.
    /// </summary>
    protected void OpenDeleteSaleModal(SaleRow row)
    {
        if (IsDeleting) return;

        PageError = null;
        InfoMessage = null;

        PendingDeleteSale = row;
        ShowDeleteSaleModal = true;
    }

    /// <summary>
    /// Dismisses the dialog from the backdrop, the close button or Cancel. It is ignored while a
    /// delete is in progress, so the pending sale stays set until ConfirmDeleteSaleAsync finishes.
    /// </summary>
    protected void CloseDeleteSaleModal()
    {
        if (IsDeleting) return;

        ShowDeleteSaleModal = false;
        PendingDeleteSale = null;
    }

    /// <summary>
    /// Deletes the pending sale in one database transaction. It refuses sales that appear on a
    /// vendor payout statement line, adds each product line's quantity back to that product's
    /// OnHand, removes the sale, commits, then reloads the current page. On success the dialog
    /// closes and an info message names the sale. On a refusal or an exception, the dialog stays
    /// open and PageError is set.
    /// </summary>
    protected async Task ConfirmDeleteSaleAsync()
    {
        if (IsDeleting) return;
        if (PendingDeleteSale is null) return;

        PageError = null;
        InfoMessage = null;

        // Id and label are taken before any await, so the messages and the query refer to the sale
        // chosen when Delete was pressed, whatever later happens to PendingDeleteSale.
        var saleId = PendingDeleteSale.Id;
        var label = PendingDeleteSaleLabel;

        // Set only after the null checks, so a call with no pending sale returns without locking
        // the dialog.
        IsDeleting = true;

        try
        {
            await using var db = await DbFactory.CreateDbContextAsync();

            var wid = _workspaceId ?? await GetWorkspaceIdAsync(db);
            if (wid is null)
            {
                PageError = "Workspace could not be determined for this user.";
                return;
            }

            _workspaceId = wid.Value;

            // Checked before the transaction starts and without tracking. A sale referenced by any
            // payout statement line in this workspace is left untouched, and the user is told to
            // deal with the statement first.
            var inPayout = await db.VendorPayoutStatementLines
                .AsNoTracking()
                .AnyAsync(x => x.WorkspaceId == wid.Value && x.SaleId == saleId);

            if (inPayout)
            {
                PageError = "This sale is included in a vendor payout statement. Remove or cancel that payout statement before deleting the sale.";
                return;
            }

            // The inventory updates and the removal are saved by one SaveChangesAsync inside this
            // transaction. If the method leaves before CommitAsync, disposing the transaction
            // through await using rolls it back.
            await using var tx = await db.Database.BeginTransactionAsync();

            // Loaded with tracking, with Items for the stock restore and Payments alongside. It is
            // scoped by workspace, so an id from another workspace is reported as not found.
            var sale = await db.Sales
                .Include(x => x.Items)
                .Include(x => x.Payments)
                .FirstOrDefaultAsync(x => x.WorkspaceId == wid.Value && x.Id == saleId);

            // Covers a sale removed elsewhere since the page loaded. The open transaction is
            // rolled back when it is disposed.
            if (sale is null)
            {
                PageError = "Sale was not found or has already been deleted.";
                return;
            }

            // Restore inventory for product-backed sale lines only.
            // Custom/open-ring lines have no ProductId and should not affect stock.
            var productQty = sale.Items
                .Where(x => x.ProductId.HasValue)
                .GroupBy(x => x.ProductId!.Value)
                .Select(g => new
                {
                    ProductId = g.Key,
                    Quantity = g.Sum(x => x.Quantity > 0 ? x.Quantity : 1)
                })
                .ToList();

            // Quantities are first summed per product, so several lines of one product cost a
            // single lookup. A line with quantity 0 or less counts as 1: lines of 2 and 0 for the
            // same product restore 3 units.
            if (productQty.Count > 0)
            {
                var productIds = productQty.Select(x => x.ProductId).ToList();

                // Fetched with tracking and restricted to this workspace, so the OnHand changes
                // below are written by the same SaveChangesAsync as the removal.
                var products = await db.Products
                    .Where(x => x.WorkspaceId == wid.Value && productIds.Contains(x.Id))
                    .ToListAsync();

                foreach (var restore in productQty)
                {
                    var product = products.FirstOrDefault(x => x.Id == restore.ProductId);
                    // A product that no longer exists, or that belongs to another workspace, is
                    // skipped, and the sale is still deleted.
                    if (product is null) continue;

                    // Stock is added back, and UpdatedUtc records the change in UTC.
                    product.OnHand += restore.Quantity;
                    product.UpdatedUtc = DateTime.UtcNow;
                }
            }

            // Remove marks the sale for deletion. SaveChangesAsync writes it together with the
            // product updates, and CommitAsync makes both permanent at once.
            db.Sales.Remove(sale);
            await db.SaveChangesAsync();
            await tx.CommitAsync();

            InfoMessage = $"{label} was deleted and inventory was restored.";

            // If the deleted sale was the only row on a later page, step back one page so the
            // reload shows the previous page. With 51 sales on index 2, deleting the 51st leaves
            // 50 and index 1.
            if (Rows.Count == 1 && PageIndex > 0)
                PageIndex -= 1;

            // Reloads with reset false, so the list stays visible while the counts and metrics
            // refresh.
            await LoadAsync(reset: false);
            // Set again after LoadAsync because LoadAsync clears InfoMessage when it starts;
            // without this line the confirmation would be lost in the reload.
            InfoMessage = $"{label} was deleted and inventory was restored.";

            // The dialog is closed only here, on success. Failures leave it open with the same
            // sale still selected.
            ShowDeleteSaleModal = false;
            PendingDeleteSale = null;
        }
        catch (Exception ex)
        {
            // GetBaseException walks down to the innermost exception, so a database failure
            // wrapped by the save call shows the underlying message instead of the wrapper's.
            PageError = ex.GetBaseException().Message;
        }
        finally
        {
            // Released on every path, so the delete buttons and the dialog controls are enabled
            // again.
            IsDeleting = false;
        }
    }

    // Centralized tier resolution — single source of truth
    private static ReportTier DetermineTierFromBilling(WorkspaceBilling b)
    {
        // Tier rules are checked in order and the first match wins: an active or grace-period paid
        // plan, then a running trial, then a local license or update entitlement, then unexpired
        // cloud sync, then a few plan names, and otherwise Essential. All date checks compare
        // against this one UTC instant, so they cannot disagree across a boundary mid-call.
        var now = DateTime.UtcNow;

        // Active paid subscription always wins
        if (!string.IsNullOrWhiteSpace(b.MonthlyPlan) &&
            ((b.PaidThruUtc != null && b.PaidThruUtc.Value > now) ||
             (b.GraceUntilUtc != null && b.GraceUntilUtc.Value > now)))
        {
            // Only the exact names essential, growth and marketplace are recognised here, after
            // trimming and lowercasing; "Growth " maps to Growth. Any other plan text during a
            // paid period gives Essential without reaching the later checks. A Marketplace plan
            // whose PaidThruUtc has passed but whose GraceUntilUtc is still ahead counts as active
            // and gives Marketplace.
            return (b.MonthlyPlan ?? "").Trim().ToLowerInvariant() switch
            {
                "essential" => ReportTier.Essential,
                "growth" => ReportTier.Growth,
                "marketplace" => ReportTier.Marketplace,
                _ => ReportTier.Essential
            };
        }

        // Within trial window → generous Growth access
        if (b.TrialEndsUtc != null && b.TrialEndsUtc.Value > now)
            return ReportTier.Growth;

        // Local license or active update entitlement → Growth
        if (b.HasLocalLicense || b.HasLicenseUpdates ||
            (b.UpdatesUntilUtc != null && b.UpdatesUntilUtc.Value > now))
            return ReportTier.Growth;

        // Cloud sync entitlement that hasn't lapsed → Growth
        if (b.HasCloudSync)
        {
            // A null paid-through date is treated as open-ended, so cloud sync with no end date
            // gives Growth. A past date falls through to the next check.
            if (b.CloudSyncPaidThruUtc == null || b.CloudSyncPaidThruUtc.Value > now)
                return ReportTier.Growth;
        }

        // Fallback to plan string for legacy / edge cases
        var plan = NormalizePlan(b.MonthlyPlan);
        // NormalizePlan folds case, spacing and underscores first, so Local_Marketplace_Sync
        // arrives here as local-marketplace-sync. Only these three normalised values give Growth
        // in this fallback.
        if (plan == "local-marketplace-sync" ||
            plan == "marketplace-connection" ||
            plan == "local-plus-marketplace")
            return ReportTier.Growth;

        // Reached by workspaces with no recognised plan, no entitlement and no unexpired dates.
        return ReportTier.Essential;
    }

    // Sales-specific resolver uses the shared tier logic
    private static async Task<ReportTier> ResolveReportTierAsync(AppDbContext db, Guid workspaceId)
    {
        // The first matching billing row is used. A workspace with no row gets Essential without
        // calling DetermineTierFromBilling.
        var b = await db.WorkspaceBilling.AsNoTracking()
            .FirstOrDefaultAsync(x => x.WorkspaceId == workspaceId);

        return b == null ? ReportTier.Essential : DetermineTierFromBilling(b);
    }

    // Gracefully handles old or mixed plan strings
    private static string NormalizePlan(string? plan)
    {
        // Trims, lowercases and turns underscores into hyphens before matching, so Local_Connected
        // becomes local-connected and then marketplace-connection. Spaces are not converted, which
        // is why the spaced forms have their own entries. Unlisted names come back in this
        // normalised form.
        var p = (plan ?? "").Trim().ToLowerInvariant().Replace("_", "-");
        return p switch
        {
            "starter" => "essential",
            "pro" => "growth",
            "business" => "marketplace",

            "marketplace sync" => "local-marketplace-sync",
            "marketplace-sync" => "local-marketplace-sync",
            "local marketplace sync" => "local-marketplace-sync",
            "local-marketplace-sync" => "local-marketplace-sync",

            "marketplace-connection" => "marketplace-connection",
            "local-marketplace-connection" => "marketplace-connection",
            "connected-marketplace-services" => "marketplace-connection",
            "local-connected" => "marketplace-connection",

            "local-plus-marketplace" => "local-plus-marketplace",

            _ => p
        };
    }

    /// <summary>
    /// Stored times are treated as UTC whatever their Kind, then converted to the server's local
    /// zone. SpecifyKind is needed because ToLocalTime returns a value already marked Local
    /// unchanged.
    /// </summary>
    protected static DateTime ToLocal(DateTime utc) =>
        DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime();

    /// <summary>
    /// Cash and Card get their own badge styles, and every other PaymentType shares st-badge-other
    /// from PageStyles.
    /// </summary>
    protected static string PaymentBadgeClass(PaymentType t)
    {
        return t switch
        {
            PaymentType.Cash => "st-badge-cash",
            PaymentType.Card => "st-badge-card",
            _ => "st-badge-other"
        };
    }

    /// <summary>
    /// Badge text order: a non-blank provider, formatted; else a non-blank payment method; else the
    /// PaymentType name. A sale with method "Card" and no provider shows "Card".
    /// </summary>
    protected static string PaymentDisplayLabel(SaleRow row)
    {
        if (!string.IsNullOrWhiteSpace(row.PaymentProvider))
            return FormatPaymentProvider(row.PaymentProvider);

        if (!string.IsNullOrWhiteSpace(row.PaymentMethod))
            return row.PaymentMethod;

        return row.PaymentType.ToString();
    }

    /// <summary>
    /// Two known provider codes gain a space between their words. Any other provider is returned
    /// trimmed and otherwise unchanged.
    /// </summary>
    protected static string FormatPaymentProvider(string provider)
    {
        return provider.Trim() switch
        {
            "SquareManual" => "Square Manual",
            "SquareTerminal" => "Square Terminal",
            _ => provider.Trim()
        };
    }

    /// <summary>
    /// Hand-written render tree: every Open call is paired with a Close, and the sequence numbers
    /// are fixed per source position so the renderer can diff one render against the next. Inside
    /// the loops the same numbers repeat on each pass. Everything inside the outer div is skipped
    /// while IsLoading is true, and the delete dialog is drawn after that div whenever it is open.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Sales | Dorderex")));
        builder.CloseComponent();

        // The page's stylesheet is written as raw markup on each render, ahead of the content it
        // styles.
        builder.AddMarkupContent(3, PageStyles);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "db-shell owner-sales-page");

        // Hero, filters, metrics and results render only once loading is done, so during a reset
        // load the shell div is empty.
        if (!IsLoading)
        {
            // Hero
            builder.OpenElement(6, "section");
            builder.AddAttribute(7, "class", "pg-section pg-hero pg-hero-compact");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "pg-hero-top pg-hero-top-compact");
            builder.AddMarkupContent(10, "<div class=\"pg-hero-copy\"><p class=\"pg-sub pg-sub-compact\">Review transactions, filter by date, payment type, or search by sale number.</p></div>");
            builder.AddMarkupContent(11, "<a class=\"st-btn st-btn-outline\" href=\"/owner/receipts\"><i class=\"bi bi-search me-2\"></i> Receipt Lookup</a>");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "pg-hero-actions pg-hero-actions-compact");

            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "class", "st-btn st-btn-outline");
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportCsv));
            // Export is disabled when CanExportCsv is false or an export is running, and, in cloud
            // mode only, while a load or page move is running. The tooltip gets text only when
            // CanExportCsv is false.
            builder.AddAttribute(17, "disabled", !CanExportCsv || IsExporting || (!AppMode.IsLocal && (IsLoading || IsPaging)));
            builder.AddAttribute(18, "title", !CanExportCsv
                ? (AppMode.IsLocal ? "Included with Essential and higher." : "CSV export is included with Essential and higher.")
                : "");
            builder.AddMarkupContent(19, "<i class=\"bi bi-download me-2\"></i> ");
            builder.AddContent(20, IsExporting ? "Exporting..." : "Export CSV");
            builder.CloseElement();

            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "class", "st-btn st-btn-outline");
            builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Reload));
            // Disabled only by IsLoading; page moves leave Refresh enabled.
            builder.AddAttribute(24, "disabled", IsLoading);
            builder.AddMarkupContent(25, "<i class=\"bi bi-arrow-clockwise me-2\"></i> ");
            builder.AddContent(26, IsLoading ? "Loading..." : "Refresh");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Filters
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "st-section mb-3");
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "row g-2 st-filters-row");

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "col-md-3");
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "st-field");
            builder.AddMarkupContent(35, "<label class=\"st-form-label\">From</label>");
            builder.OpenElement(36, "input");
            builder.AddAttribute(37, "class", "form-control st-input");
            builder.AddAttribute(38, "type", "date");
            // Two-way date binding written by hand. The value is formatted as yyyy-MM-dd, the form
            // a date input expects, and the onchange binder parses the same format back into
            // FromDate. SetUpdatesAttributeName tells the renderer that the input's own edits
            // change "value", so later renders compare against the browser's current value. A
            // change only updates the field; the list reloads on Apply.
            builder.AddAttribute(39, "value", BindConverter.FormatValue(FromDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.AddAttribute(40, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => FromDate = value, FromDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "st-field-help");
            builder.AddContent(43, "Max range: ");
            builder.AddContent(44, MaxRangeDays);
            builder.AddContent(45, " days.");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "col-md-3");
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "st-field");
            builder.AddMarkupContent(50, "<label class=\"st-form-label\">To</label>");
            builder.OpenElement(51, "input");
            builder.AddAttribute(52, "class", "form-control st-input");
            builder.AddAttribute(53, "type", "date");
            builder.AddAttribute(54, "value", BindConverter.FormatValue(ToDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            // Same binding for ToDate. A To date earlier than From is corrected by
            // EnforceTierConstraints at the next load, not here.
            builder.AddAttribute(55, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => ToDate = value, ToDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(56, "<div class=\"st-field-help\">&nbsp;</div>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "col-md-3");
            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "st-field");
            builder.AddMarkupContent(61, "<label class=\"st-form-label\">Payment</label>");
            builder.OpenElement(62, "select");
            builder.AddAttribute(63, "class", "form-select st-select");
            builder.AddAttribute(64, "disabled", !CanFilterPayment);
            // The first option has an empty value and stands for All, matching PaymentFilter's
            // empty default. Each PaymentType name follows as both value and text, which is the
            // form the query's Enum.TryParse reads back.
            builder.AddAttribute(65, "value", BindConverter.FormatValue(PaymentFilter));
            builder.AddAttribute(66, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => PaymentFilter = value ?? "", PaymentFilter));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(67, "option");
            builder.AddAttribute(68, "value");
            builder.AddContent(69, "All");
            builder.CloseElement();
            foreach (var type in Enum.GetValues<PaymentType>())
            {
                builder.OpenElement(70, "option");
                builder.AddAttribute(71, "value", type.ToString());
                builder.AddContent(72, type.ToString());
                builder.CloseElement();
            }
            builder.CloseElement();
            if (!CanFilterPayment)
            {
                builder.OpenElement(73, "div");
                builder.AddAttribute(74, "class", "st-field-help");
                builder.AddContent(75, AppMode.IsLocal ? "Included with Essential and higher." : "Payment filtering is included with Essential and higher.");
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(76, "<div class=\"st-field-help\">&nbsp;</div>");
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(77, "div");
            builder.AddAttribute(78, "class", "col-md-3");
            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "st-field");
            builder.AddMarkupContent(81, "<label class=\"st-form-label\">Search</label>");
            builder.OpenElement(82, "input");
            builder.AddAttribute(83, "class", "form-control st-input");
            builder.AddAttribute(84, "placeholder", "Sale # or ID...");
            builder.AddAttribute(85, "disabled", !CanSearch);
            builder.AddAttribute(86, "value", BindConverter.FormatValue(Search));
            // Bound on oninput, so Search follows each keystroke, unlike the dates and the payment
            // select, which update on change. No query runs until Apply.
            builder.AddAttribute(87, "oninput", EventCallback.Factory.CreateBinder(this, (string? value) => Search = value ?? "", Search));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            if (!CanSearch)
            {
                builder.OpenElement(88, "div");
                builder.AddAttribute(89, "class", "st-field-help");
                builder.AddContent(90, AppMode.IsLocal ? "Included with Essential and higher." : "Search is included with Essential and higher.");
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(91, "<div class=\"st-field-help\">&nbsp;</div>");
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(92, "div");
            builder.AddAttribute(93, "class", "d-flex gap-2 mt-3 flex-wrap");
            builder.OpenElement(94, "button");
            builder.AddAttribute(95, "class", "st-btn st-btn-primary");
            builder.AddAttribute(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyFilters));
            builder.AddAttribute(97, "disabled", IsLoading);
            builder.AddMarkupContent(98, "Apply");
            builder.CloseElement();
            builder.OpenElement(99, "button");
            builder.AddAttribute(100, "class", "st-btn st-btn-outline");
            builder.AddAttribute(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearFilters));
            builder.AddAttribute(102, "disabled", IsLoading);
            builder.AddMarkupContent(103, "Clear");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(104, "<div class=\"st-help\">Tip: If results look empty, widen the date range (up to your plan’s limit).</div>");
            builder.CloseElement();

            // Summary
            builder.OpenElement(105, "div");
            builder.AddAttribute(106, "class", "sales-summary");

            builder.OpenElement(107, "div");
            builder.AddAttribute(108, "class", "sales-summary-card");
            builder.AddMarkupContent(109, "<div class=\"sales-summary-label\">Transactions</div>");
            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "class", "sales-summary-value");
            // Count of all matching sales, not the number of rows on this page.
            builder.AddContent(112, MetricsCount);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(113, "div");
            builder.AddAttribute(114, "class", "sales-summary-card");
            builder.AddMarkupContent(115, "<div class=\"sales-summary-label\">Gross Sales</div>");
            builder.OpenElement(116, "div");
            builder.AddAttribute(117, "class", "sales-summary-value");
            // The "C" format uses the current culture, so the currency symbol and separators
            // follow that culture's settings.
            builder.AddContent(118, MetricsTotal.ToString("C"));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(119, "div");
            builder.AddAttribute(120, "class", "sales-summary-card");
            builder.AddMarkupContent(121, "<div class=\"sales-summary-label\">Avg Ticket</div>");
            builder.OpenElement(122, "div");
            builder.AddAttribute(123, "class", "sales-summary-value");
            builder.AddContent(124, MetricsAvg.ToString("C"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            builder.AddMarkupContent(125, "<div class=\"st-divider\"></div>");

            // Only one of these four renders, in this order: an error, an info message, the empty
            // notice, or the results with table, cards and pager.
            if (!string.IsNullOrWhiteSpace(PageError))
            {
                builder.OpenElement(126, "div");
                builder.AddAttribute(127, "class", "st-error");
                builder.AddContent(128, PageError);
                builder.CloseElement();
            }
            else if (!string.IsNullOrWhiteSpace(InfoMessage))
            {
                builder.OpenElement(129, "div");
                builder.AddAttribute(130, "class", "st-info");
                builder.AddContent(131, InfoMessage);
                builder.CloseElement();
            }
            else if (Rows.Count == 0)
            {
                builder.AddMarkupContent(132, "<div class=\"st-empty\">No sales found for the selected filters.</div>");
            }
            else
            {
                // Desktop table
                builder.OpenElement(133, "div");
                builder.AddAttribute(134, "class", "sales-table-wrap");
                // DorderexTable receives the table class, and the header and body markup as child
                // content.
                builder.OpenComponent<DorderexTable>(135);
                builder.AddComponentParameter(136, "TableClass", "owner-sales-table");
                builder.AddAttribute(137, "ChildContent", (RenderFragment)(table =>
                {
                    table.AddMarkupContent(138, "<thead><tr><th>Date</th><th>Sale #</th><th class=\"sales-id-col\">ID</th><th class=\"col-pay\">Payment</th><th class=\"col-num\">Subtotal</th><th class=\"col-num\">Tax</th><th class=\"col-num\">Total</th><th class=\"col-action\">Actions</th></tr></thead>");
                    table.OpenElement(139, "tbody");
                    // Each row reuses the same sequence numbers; the values are recomputed on
                    // every render.
                    foreach (var row in Rows)
                    {
                        table.OpenElement(140, "tr");

                        table.OpenElement(141, "td");
                        table.AddAttribute(142, "class", "sales-date-cell");
                        table.OpenElement(143, "div");
                        table.AddAttribute(144, "class", "sale-date-main");
                        // Date and time are shown in the server's local zone through ToLocal,
                        // split into a date line and a time line.
                        table.AddContent(145, ToLocal(row.SaleUtc).ToString("MMM d, yyyy"));
                        table.CloseElement();
                        table.OpenElement(146, "div");
                        table.AddAttribute(147, "class", "sale-date-sub");
                        table.AddContent(148, ToLocal(row.SaleUtc).ToString("h:mm tt"));
                        table.CloseElement();
                        table.CloseElement();

                        table.OpenElement(149, "td");
                        table.AddAttribute(150, "class", "sales-number-cell");
                        table.AddContent(151, row.SaleNumber);
                        table.CloseElement();

                        table.OpenElement(152, "td");
                        table.AddAttribute(153, "class", "sales-id-cell");
                        table.AddContent(154, row.Id);
                        table.CloseElement();

                        table.OpenElement(155, "td");
                        table.AddAttribute(156, "class", "col-pay");
                        table.OpenElement(157, "span");
                        table.AddAttribute(158, "class", "st-badge " + PaymentBadgeClass(row.PaymentType));
                        table.AddContent(159, PaymentDisplayLabel(row));
                        table.CloseElement();
                        table.OpenElement(160, "div");
                        table.AddAttribute(161, "class", "sale-date-sub");
                        table.AddContent(162, "Method: ");
                        table.AddContent(163, row.PaymentMethod);
                        table.CloseElement();
                        if (!string.IsNullOrWhiteSpace(row.ExternalPaymentReference))
                        {
                            table.OpenElement(164, "div");
                            table.AddAttribute(165, "class", "sale-date-sub");
                            table.AddContent(166, "Ref: ");
                            table.AddContent(167, row.ExternalPaymentReference);
                            table.CloseElement();
                        }
                        table.CloseElement();

                        table.OpenElement(168, "td");
                        table.AddAttribute(169, "class", "col-num");
                        table.AddContent(170, row.Subtotal.ToString("C"));
                        table.CloseElement();

                        table.OpenElement(171, "td");
                        table.AddAttribute(172, "class", "col-num");
                        table.AddContent(173, row.TaxTotal.ToString("C"));
                        table.CloseElement();

                        table.OpenElement(174, "td");
                        table.AddAttribute(175, "class", "col-num");
                        table.AddContent(176, row.Total.ToString("C"));
                        table.CloseElement();

                        table.OpenElement(177, "td");
                        table.AddAttribute(178, "class", "col-action");
                        table.OpenElement(179, "a");
                        table.AddAttribute(180, "class", "st-icon-btn st-icon-btn-outline");
                        // The receipt link puts the numeric sale id in the path.
                        table.AddAttribute(181, "href", $"/receipt/{row.Id}");
                        table.AddAttribute(182, "title", "View receipt");
                        table.AddAttribute(183, "aria-label", "View receipt");
                        table.AddMarkupContent(184, "<i class=\"bi bi-receipt\"></i>");
                        table.CloseElement();
                        table.OpenElement(185, "button");
                        table.AddAttribute(186, "type", "button");
                        table.AddAttribute(187, "class", "st-icon-btn st-icon-btn-danger ms-1");
                        // The lambda captures this pass's row, so each button opens the dialog for
                        // its own sale.
                        table.AddAttribute(188, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenDeleteSaleModal(row)));
                        table.AddAttribute(189, "disabled", IsDeleting);
                        table.AddAttribute(190, "title", "Delete sale");
                        table.AddAttribute(191, "aria-label", "Delete sale");
                        table.AddMarkupContent(192, "<i class=\"bi bi-trash\"></i>");
                        table.CloseElement();
                        table.CloseElement();

                        table.CloseElement();
                    }
                    table.CloseElement();
                }));
                builder.CloseComponent();
                builder.CloseElement();

                // Mobile cards
                builder.OpenElement(193, "div");
                // The table and these cards are both rendered from the same Rows. PageStyles hides
                // the table and shows the cards at widths up to 767.98px, so each layout needs its
                // own receipt and delete controls.
                builder.AddAttribute(194, "class", "sales-mobile-cards");
                foreach (var row in Rows)
                {
                    builder.OpenElement(195, "article");
                    builder.AddAttribute(196, "class", "sales-mobile-card");

                    builder.OpenElement(197, "div");
                    builder.AddAttribute(198, "class", "sales-mobile-card-head");
                    builder.OpenElement(199, "div");
                    builder.OpenElement(200, "div");
                    builder.AddAttribute(201, "class", "sales-mobile-number");
                    builder.AddContent(202, row.SaleNumber);
                    builder.CloseElement();
                    builder.OpenElement(203, "div");
                    builder.AddAttribute(204, "class", "sale-date-sub");
                    builder.AddContent(205, "ID ");
                    builder.AddContent(206, row.Id);
                    builder.AddContent(207, " - ");
                    builder.AddContent(208, ToLocal(row.SaleUtc).ToString("MMM d, yyyy h:mm tt"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(209, "span");
                    builder.AddAttribute(210, "class", "st-badge " + PaymentBadgeClass(row.PaymentType));
                    builder.AddContent(211, PaymentDisplayLabel(row));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(212, "div");
                    builder.AddAttribute(213, "class", "sale-date-sub");
                    builder.AddMarkupContent(214, "Payment Method: ");
                    builder.AddContent(215, row.PaymentMethod);
                    // The provider is added only when set; the method line is always shown.
                    if (!string.IsNullOrWhiteSpace(row.PaymentProvider))
                    {
                        builder.OpenElement(216, "span");
                        builder.AddContent(217, " - Provider: ");
                        builder.AddContent(218, FormatPaymentProvider(row.PaymentProvider));
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    if (!string.IsNullOrWhiteSpace(row.ExternalPaymentReference))
                    {
                        builder.OpenElement(219, "div");
                        builder.AddAttribute(220, "class", "sale-date-sub");
                        builder.AddContent(221, "Reference: ");
                        builder.AddContent(222, row.ExternalPaymentReference);
                        builder.CloseElement();
                    }

                    builder.OpenElement(223, "div");
                    builder.AddAttribute(224, "class", "sales-mobile-grid");

                    builder.OpenElement(225, "div");
                    builder.AddAttribute(226, "class", "sales-mobile-stat");
                    builder.AddMarkupContent(227, "<div class=\"sales-mobile-label\">Subtotal</div>");
                    builder.OpenElement(228, "div");
                    builder.AddAttribute(229, "class", "sales-mobile-value");
                    builder.AddContent(230, row.Subtotal.ToString("C"));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(231, "div");
                    builder.AddAttribute(232, "class", "sales-mobile-stat");
                    builder.AddMarkupContent(233, "<div class=\"sales-mobile-label\">Tax</div>");
                    builder.OpenElement(234, "div");
                    builder.AddAttribute(235, "class", "sales-mobile-value");
                    builder.AddContent(236, row.TaxTotal.ToString("C"));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(237, "div");
                    builder.AddAttribute(238, "class", "sales-mobile-stat");
                    builder.AddMarkupContent(239, "<div class=\"sales-mobile-label\">Total</div>");
                    builder.OpenElement(240, "div");
                    builder.AddAttribute(241, "class", "sales-mobile-value sales-mobile-total");
                    builder.AddContent(242, row.Total.ToString("C"));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();

                    builder.OpenElement(243, "div");
                    builder.AddAttribute(244, "class", "sales-mobile-actions");
                    builder.OpenElement(245, "a");
                    builder.AddAttribute(246, "class", "st-btn st-btn-outline");
                    builder.AddAttribute(247, "href", $"/receipt/{row.Id}");
                    builder.AddMarkupContent(248, "<i class=\"bi bi-receipt me-2\"></i> Receipt");
                    builder.CloseElement();
                    builder.OpenElement(249, "button");
                    builder.AddAttribute(250, "type", "button");
                    builder.AddAttribute(251, "class", "st-btn st-btn-outline st-mobile-delete-sale");
                    builder.AddAttribute(252, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenDeleteSaleModal(row)));
                    builder.AddAttribute(253, "disabled", IsDeleting);
                    builder.AddMarkupContent(254, "<i class=\"bi bi-trash me-2\"></i> Delete");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }
                builder.CloseElement();

                // Pager
                builder.OpenElement(255, "div");
                builder.AddAttribute(256, "class", "st-pager");
                builder.OpenElement(257, "div");
                builder.AddAttribute(258, "class", "st-pager-info");
                builder.AddContent(259, PagerText);
                builder.CloseElement();

                builder.OpenElement(260, "div");
                builder.AddAttribute(261, "class", "st-pager-btns");

                builder.OpenElement(262, "button");
                builder.AddAttribute(263, "class", "st-btn st-btn-outline");
                builder.AddAttribute(264, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FirstPage));
                // Disabled when no move is possible or a page load is already running, so clicks
                // cannot stack page changes.
                builder.AddAttribute(265, "disabled", !CanGoPrev || IsPaging);
                builder.AddMarkupContent(266, "First");
                builder.CloseElement();

                builder.OpenElement(267, "button");
                builder.AddAttribute(268, "class", "st-btn st-btn-outline");
                builder.AddAttribute(269, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PrevPage));
                builder.AddAttribute(270, "disabled", !CanGoPrev || IsPaging);
                builder.AddMarkupContent(271, "Prev");
                builder.CloseElement();

                builder.OpenElement(272, "span");
                builder.AddAttribute(273, "class", "tier-pill tier-essential");
                builder.AddAttribute(274, "style", "opacity:.95;");
                builder.AddMarkupContent(275, "Page ");
                // PageIndex is zero-based and shown one-based, so index 0 reads "Page 1 of 3".
                builder.AddContent(276, PageIndex + 1);
                builder.AddContent(277, " of ");
                builder.AddContent(278, TotalPages);
                builder.CloseElement();

                builder.OpenElement(279, "button");
                builder.AddAttribute(280, "class", "st-btn st-btn-outline");
                builder.AddAttribute(281, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPage));
                builder.AddAttribute(282, "disabled", !CanGoNext || IsPaging);
                builder.AddMarkupContent(283, "Next");
                builder.CloseElement();

                builder.OpenElement(284, "button");
                builder.AddAttribute(285, "class", "st-btn st-btn-outline");
                builder.AddAttribute(286, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LastPage));
                builder.AddAttribute(287, "disabled", !CanGoNext || IsPaging);
                builder.AddMarkupContent(288, "Last");
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
        }

        builder.CloseElement();

        // Rendered outside the shell div, so the dialog can appear even while the main content is
        // hidden during a load.
        if (ShowDeleteSaleModal && PendingDeleteSale is not null)
        {
            var pending = PendingDeleteSale;

            builder.OpenElement(289, "div");
            builder.AddAttribute(290, "class", "st-overlay");
            // Clicking the backdrop uses the same handler as Cancel, which does nothing during a
            // delete.
            builder.AddAttribute(291, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDeleteSaleModal));
            builder.CloseElement();

            builder.OpenElement(292, "div");
            builder.AddAttribute(293, "class", "st-modal st-modal-danger sales-delete-modal");
            builder.AddAttribute(294, "role", "dialog");
            builder.AddAttribute(295, "aria-modal", "true");
            builder.AddAttribute(296, "aria-label", "Delete sale");

            builder.OpenElement(297, "div");
            builder.AddAttribute(298, "class", "st-modal-header");
            builder.AddMarkupContent(299, "<div><h5 class=\"st-modal-title text-danger\">Delete Sale</h5><div class=\"st-modal-subtitle\">Review this sale before permanently deleting it.</div></div>");
            builder.OpenElement(300, "button");
            builder.AddAttribute(301, "type", "button");
            builder.AddAttribute(302, "class", "st-modal-close");
            builder.AddAttribute(303, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDeleteSaleModal));
            builder.AddAttribute(304, "disabled", IsDeleting);
            builder.AddAttribute(305, "aria-label", "Close");
            builder.AddMarkupContent(306, "X");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(307, "div");
            builder.AddAttribute(308, "class", "st-modal-body");
            builder.AddMarkupContent(309, "<div class=\"sales-delete-warning\"><i class=\"bi bi-exclamation-triangle-fill\"></i><div>This will remove the saved receipt and restore inventory for product-backed items. This cannot be undone.</div></div>");

            builder.OpenElement(310, "div");
            builder.AddAttribute(311, "class", "sales-delete-detail");

            builder.OpenElement(312, "div");
            builder.AddAttribute(313, "class", "sales-delete-detail-row");
            builder.AddMarkupContent(314, "<span>Sale</span>");
            builder.OpenElement(315, "strong");
            // Uses PendingDeleteSaleLabel, the same text that appears in the success message.
            builder.AddContent(316, PendingDeleteSaleLabel);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(317, "div");
            builder.AddAttribute(318, "class", "sales-delete-detail-row");
            builder.AddMarkupContent(319, "<span>Date</span>");
            builder.OpenElement(320, "strong");
            builder.AddContent(321, ToLocal(pending.SaleUtc).ToString("MMM d, yyyy h:mm tt"));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(322, "div");
            builder.AddAttribute(323, "class", "sales-delete-detail-row");
            builder.AddMarkupContent(324, "<span>Payment</span>");
            builder.OpenElement(325, "strong");
            builder.AddContent(326, PaymentDisplayLabel(pending));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(327, "div");
            builder.AddAttribute(328, "class", "sales-delete-detail-row");
            builder.AddMarkupContent(329, "<span>Payment Method</span>");
            builder.OpenElement(330, "strong");
            builder.AddContent(331, pending.PaymentMethod);
            builder.CloseElement();
            builder.CloseElement();

            if (!string.IsNullOrWhiteSpace(pending.ExternalPaymentReference))
            {
                builder.OpenElement(332, "div");
                builder.AddAttribute(333, "class", "sales-delete-detail-row");
                builder.AddMarkupContent(334, "<span>Reference</span>");
                builder.OpenElement(335, "strong");
                builder.AddContent(336, pending.ExternalPaymentReference);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(337, "div");
            builder.AddAttribute(338, "class", "sales-delete-detail-row");
            builder.AddMarkupContent(339, "<span>Total</span>");
            builder.OpenElement(340, "strong");
            builder.AddContent(341, pending.Total.ToString("C"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(342, "div");
            builder.AddAttribute(343, "class", "st-modal-footer");
            builder.OpenElement(344, "button");
            builder.AddAttribute(345, "type", "button");
            builder.AddAttribute(346, "class", "st-btn st-btn-outline");
            builder.AddAttribute(347, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDeleteSaleModal));
            builder.AddAttribute(348, "disabled", IsDeleting);
            builder.AddMarkupContent(349, "Cancel");
            builder.CloseElement();
            builder.OpenElement(350, "button");
            builder.AddAttribute(351, "type", "button");
            builder.AddAttribute(352, "class", "st-btn st-btn-danger");
            // Runs ConfirmDeleteSaleAsync. The label switches to "Deleting..." while IsDeleting is
            // true.
            builder.AddAttribute(353, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmDeleteSaleAsync));
            builder.AddAttribute(354, "disabled", IsDeleting);
            builder.AddMarkupContent(355, "<i class=\"bi bi-trash me-2\"></i> ");
            builder.AddContent(356, IsDeleting ? "Deleting..." : "Delete Sale");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
    }

    /// <summary>
    /// Used on the class as Sales.InteractiveServerRenderMode, since C# lets an attribute drop its
    /// Attribute suffix. It makes the page an interactive server component.
    /// </summary>
    private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }

    /// <summary>
    /// Stylesheet for this page. It holds the responsive rules that swap the table and the cards,
    /// the badge and tier colours, the dialog, and a light variant under owner-public-shell.
    /// BuildRenderTree writes it out as markup.
    /// </summary>
    private const string PageStyles = """
<style>
    .db-shell {
        width: 100%;
        max-width: 1475px;
        margin: 0 auto;
    }

    .pg-section + .pg-section {
        margin-top: 18px;
    }

    .pg-hero {
        padding: 0;
        margin-bottom: 10px;
    }

    .pg-hero-compact {
        padding: 0;
        margin-bottom: 10px;
    }

    .pg-hero-top {
        display: flex;
        flex-wrap: wrap;
        justify-content: space-between;
        align-items: center;
        gap: 12px;
    }

    .pg-hero-top-compact {
        gap: 12px;
    }

    .pg-hero-copy {
        flex: 1 1 520px;
        min-width: 0;
    }

    .pg-sub {
        margin: 0;
        color: rgba(234,242,255,.72);
        font-weight: 760;
        line-height: 1.5;
        max-width: 70ch;
    }

    .pg-sub-compact {
        font-size: .98rem;
        max-width: 62ch;
    }

    .pg-hero-actions {
        display: flex;
        flex-wrap: wrap;
        gap: 10px;
        align-items: center;
        justify-content: flex-end;
    }

    .pg-hero-actions-compact {
        flex: 0 0 auto;
    }

    .pg-hero-meta {
        margin-top: 10px;
    }

    .pg-meta-text {
        color: rgba(234,242,255,.65);
        font-weight: 750;
        font-size: .9rem;
    }

    .st-section {
        border-radius: 16px;
        border: 1px solid var(--st-border);
        background: rgba(255,255,255,0.05);
        padding: 14px 16px;
    }

    .st-form-label {
        font-size: .78rem;
        font-weight: 900;
        color: rgba(234,242,255,0.72);
        letter-spacing: .08em;
        text-transform: uppercase;
        margin-bottom: 6px;
    }

    .st-help {
        font-size: .9rem;
        color: var(--st-muted);
        margin-top: 8px;
        font-weight: 650;
    }

    .st-divider {
        height: 1px;
        background: rgba(255,255,255,0.12);
        margin: 14px 0;
    }

    .st-input, .st-select {
        background: rgba(255,255,255,0.06);
        border: 1px solid rgba(255,255,255,0.18);
        color: rgba(234,242,255,0.98) !important;
        caret-color: rgba(234,242,255,0.98) !important;
        border-radius: 12px;
        height: 42px;
        font-weight: 800;
        letter-spacing: .01em;
        box-shadow: none;
    }

        .st-input[type="date"] {
            -webkit-text-fill-color: rgba(234,242,255,0.98) !important;
        }

        .st-input::placeholder {
            color: rgba(234,242,255,0.62) !important;
            font-weight: 700;
        }

        .st-select option {
            background: #020617;
            color: #f8fafc;
        }

        .st-input:focus, .st-select:focus {
            border-color: rgba(56,189,248,0.90);
            box-shadow: 0 0 0 .15rem rgba(56,189,248,.25);
            background: rgba(255,255,255,0.07);
        }

    .st-filters-row {
        align-items: flex-start !important;
    }

    .st-field {
        display: flex;
        flex-direction: column;
        min-width: 0;
    }

    .st-field-help {
        min-height: 18px;
        margin-top: 6px;
        color: rgba(234,242,255,0.62);
        font-weight: 800;
        font-size: .86rem;
    }

    .st-table-wrap {
        border-radius: 14px;
        border: 1px solid var(--st-border);
        overflow: hidden;
        background: rgba(255,255,255,0.02);
    }

    .st-table {
        width: 100%;
        border-collapse: collapse;
        color: var(--st-text);
        font-size: .95rem;
        table-layout: fixed;
        min-width: 980px;
    }

    .sales-table-wrap,
    .sales-table-wrap .table-responsive {
        width: 100%;
        max-width: 100%;
        overflow-x: hidden;
    }

    .owner-sales-table {
        min-width: 0 !important;
        table-layout: auto;
    }

    .owner-sales-table th,
    .owner-sales-table td {
        padding: 13px 12px;
    }

    .owner-sales-table .sales-date-cell {
        min-width: 138px;
        white-space: normal;
    }

    .owner-sales-table .sales-number-cell {
        max-width: 150px;
        overflow: hidden;
        text-overflow: ellipsis;
        white-space: nowrap;
        font-family: ui-monospace, SFMono-Regular, Menlo, Consolas, monospace;
    }

    .owner-sales-table .sales-id-col,
    .owner-sales-table .sales-id-cell {
        width: 1%;
        white-space: nowrap;
    }

    .owner-sales-table .col-pay {
        width: 108px;
        white-space: nowrap;
    }

    .owner-sales-table .col-num {
        white-space: nowrap;
    }

    .sales-mobile-cards {
        display: none;
    }

    .sales-mobile-card {
        display: grid;
        gap: 12px;
        border-radius: 16px;
        border: 1px solid rgba(255,255,255,.10);
        background: rgba(255,255,255,.04);
        padding: 14px;
    }

    .sales-mobile-card-head {
        display: flex;
        align-items: flex-start;
        justify-content: space-between;
        gap: 12px;
    }

    .sales-mobile-number {
        color: #fff;
        font-family: ui-monospace, SFMono-Regular, Menlo, Consolas, monospace;
        font-weight: 950;
        line-height: 1.2;
        word-break: break-word;
    }

    .sales-mobile-grid {
        display: grid;
        grid-template-columns: repeat(2, minmax(0, 1fr));
        gap: 10px;
    }

    .sales-mobile-stat {
        border-radius: 12px;
        background: rgba(255,255,255,.035);
        padding: 10px;
    }

    .sales-mobile-label {
        color: rgba(234,242,255,.58);
        font-size: .75rem;
        font-weight: 900;
        letter-spacing: .06em;
        text-transform: uppercase;
    }

    .sales-mobile-value {
        margin-top: 3px;
        color: rgba(248,250,252,.96);
        font-weight: 900;
        line-height: 1.2;
        font-variant-numeric: tabular-nums;
    }

    .sales-mobile-total {
        color: #fff;
        font-size: 1.12rem;
    }

    .sales-mobile-actions {
        display: flex;
        gap: 8px;
        flex-wrap: wrap;
        justify-content: flex-end;
    }

        .st-table thead {
            background: rgba(255,255,255,0.08);
        }

            .st-table thead th,
            .st-table tbody td {
                padding: 12px 14px;
                border-bottom: 0;
                border-top: 0;
                overflow: hidden;
                text-overflow: ellipsis;
                white-space: nowrap;
                vertical-align: middle;
            }

            .st-table thead th {
                text-align: left;
                color: #ffffff;
                font-weight: 950;
                letter-spacing: .02em;
                border-bottom: 1px solid var(--st-border);
            }

        .st-table tbody td {
            color: #ffffff;
            font-weight: 850;
            border-top: 1px solid rgba(255,255,255,0.12);
        }

        .st-table tbody tr:nth-child(even) {
            background: rgba(255,255,255,0.03);
        }

        .st-table tbody tr:hover {
            background: rgba(56,189,248,0.08);
        }

    .col-num {
        text-align: right !important;
        font-weight: 950 !important;
        font-variant-numeric: tabular-nums;
    }

    .col-action {
        text-align: center !important;
    }

    .col-pay {
        text-align: left !important;
    }

    .sale-date-main {
        font-weight: 900;
        line-height: 1.1;
    }

    .sale-date-sub {
        font-size: .82rem;
        color: rgba(234,242,255,0.55);
        line-height: 1.1;
        margin-top: 2px;
        font-weight: 750;
    }

    .st-badge {
        display: inline-flex;
        align-items: center;
        gap: 8px;
        padding: 5px 10px;
        border-radius: 999px;
        font-weight: 950;
        font-size: .78rem;
        border: 1px solid rgba(255,255,255,0.16);
        background: rgba(255,255,255,0.06);
        color: var(--st-text);
        justify-content: flex-start;
        min-width: 0;
    }

    .st-badge-cash {
        background: rgba(132,204,22,0.14);
        border-color: rgba(132,204,22,0.28);
        color: #eaffc7;
    }

    .st-badge-card {
        background: rgba(56,189,248,0.16);
        border-color: rgba(56,189,248,0.30);
        color: #dbf5ff;
    }

    .st-badge-other {
        background: rgba(245,158,11,0.14);
        border-color: rgba(245,158,11,0.28);
        color: #fff1cf;
    }

    .st-empty {
        padding: 16px;
        border-radius: 16px;
        border: 1px dashed rgba(255,255,255,0.22);
        background: rgba(255,255,255,0.05);
        color: var(--st-muted);
        font-weight: 700;
    }

    .st-error {
        border-radius: 14px;
        border: 1px solid rgba(239,68,68,0.35);
        background: rgba(239,68,68,0.10);
        color: #ffd4d4;
        padding: 12px 14px;
        font-weight: 750;
    }

    .btn-view {
        border-radius: 999px !important;
        font-weight: 950 !important;
        background: rgba(255,255,255,0.05) !important;
        border: 1px solid var(--st-border) !important;
        color: var(--st-text) !important;
        height: 34px !important;
        padding: 0 12px !important;
        display: inline-flex !important;
        align-items: center !important;
        justify-content: center !important;
        text-decoration: none !important;
    }

        .btn-view:hover {
            background: rgba(255,255,255,0.12) !important;
            color: #fff !important;
        }

    .tier-pill {
        display: inline-flex;
        align-items: center;
        gap: 8px;
        padding: 6px 10px;
        border-radius: 999px;
        border: 1px solid rgba(255,255,255,0.16);
        background: rgba(255,255,255,0.06);
        color: rgba(234,242,255,0.92);
        font-weight: 950;
        font-size: .82rem;
        letter-spacing: .02em;
        white-space: nowrap;
    }

    .tier-essential {
        border-color: rgba(148,163,184,0.25);
    }

    .tier-growth {
        border-color: rgba(56,189,248,0.35);
        background: rgba(56,189,248,0.12);
    }

    .tier-marketplace {
        border-color: rgba(132,204,22,0.35);
        background: rgba(132,204,22,0.10);
    }

    .lock-note {
        border-radius: 14px;
        border: 1px solid rgba(56,189,248,0.22);
        background: rgba(56,189,248,0.08);
        padding: 10px 12px;
        color: rgba(234,242,255,0.88);
        font-weight: 750;
    }

        .lock-note a {
            color: #dbf5ff;
            font-weight: 950;
            text-decoration: none;
        }

            .lock-note a:hover {
                text-decoration: underline;
            }

    .tier-local {
        box-shadow: 0 0 0 2px rgba(245,158,11,0.10) inset;
    }

    .tier-cloud {
        box-shadow: 0 0 0 2px rgba(56,189,248,0.08) inset;
    }

    .st-pager {
        display: flex;
        align-items: center;
        justify-content: space-between;
        gap: 12px;
        margin-top: 12px;
        flex-wrap: wrap;
    }

    .st-pager-info {
        color: rgba(234,242,255,0.72);
        font-weight: 800;
        font-size: .92rem;
    }

    .st-pager-btns {
        display: flex;
        gap: 8px;
        flex-wrap: wrap;
    }

    .st-info {
        border-radius: 14px;
        border: 1px solid rgba(56,189,248,0.30);
        background: rgba(56,189,248,0.10);
        color: #dbf5ff;
        padding: 12px 14px;
        font-weight: 750;
    }

    .st-input:disabled,
    .st-select:disabled {
        background: rgba(255,255,255,0.06) !important;
        color: rgba(234,242,255,0.65) !important;
        -webkit-text-fill-color: rgba(234,242,255,0.65) !important;
        opacity: 1 !important;
        cursor: not-allowed;
    }

    .st-icon-btn {
        width: 34px;
        height: 34px;
        min-width: 34px;
        border-radius: 10px;
        padding: 0;
        display: inline-flex;
        align-items: center;
        justify-content: center;
        border: 1px solid rgba(255,255,255,0.14);
        background: rgba(255,255,255,0.04);
        color: rgba(234,242,255,0.92);
        transition: all .15s ease;
        text-decoration: none;
    }

        .st-icon-btn:hover {
            background: rgba(255,255,255,0.07);
            border-color: rgba(56,189,248,0.35);
            color: #fff;
            transform: translateY(-1px);
            text-decoration: none;
        }

        .st-icon-btn i {
            font-size: .95rem;
            line-height: 1;
        }

    .st-icon-btn-outline {
        border-color: rgba(255,255,255,0.14);
    }

    .st-mobile-delete-sale {
        border-color: rgba(248,113,113,.34) !important;
        color: #fecaca !important;
        background: rgba(239,68,68,.10) !important;
    }

        .st-mobile-delete-sale:hover {
            border-color: rgba(248,113,113,.58) !important;
            color: #ffffff !important;
            background: rgba(239,68,68,.20) !important;
        }

    .st-icon-btn-danger {
        border-color: rgba(248,113,113,.34);
        color: #fecaca;
        background: rgba(239,68,68,.10);
    }

        .st-icon-btn-danger:hover {
            border-color: rgba(248,113,113,.58);
            color: #ffffff;
            background: rgba(239,68,68,.20);
        }

    @media (max-width: 1199.98px) {
        .owner-sales-table .sales-id-col,
        .owner-sales-table .sales-id-cell {
            display: none;
        }
    }

    @media (max-width: 767.98px) {
        .pg-hero-top,
        .pg-hero-top-compact {
            align-items: flex-start;
            gap: 10px;
        }

        .pg-hero-copy {
            flex: 1 1 100%;
        }

        .pg-hero-actions,
        .pg-hero-actions-compact {
            width: 100%;
            justify-content: flex-start;
        }

        .sales-table-wrap {
            display: none;
        }

        .sales-mobile-cards {
            display: grid;
            gap: 12px;
        }

        .sales-mobile-grid {
            grid-template-columns: 1fr;
        }
    }

    .sales-loading-shell {
        display: grid;
        gap: 18px;
    }

    .sales-loading-note {
        display: flex;
        align-items: center;
        gap: 10px;
        margin-bottom: 2px;
        color: rgba(234,242,255,.78);
        font-weight: 800;
        letter-spacing: .01em;
    }

    .sales-loading-dot {
        width: 10px;
        height: 10px;
        border-radius: 999px;
        background: rgba(56,189,248,.95);
        box-shadow: 0 0 0 0 rgba(56,189,248,.45);
        animation: sales-loading-pulse 1.5s ease-in-out infinite;
        flex: 0 0 auto;
    }

    @keyframes sales-loading-pulse {
        0% {
            transform: scale(.95);
            box-shadow: 0 0 0 0 rgba(56,189,248,.45);
        }

        70% {
            transform: scale(1);
            box-shadow: 0 0 0 10px rgba(56,189,248,0);
        }

        100% {
            transform: scale(.95);
            box-shadow: 0 0 0 0 rgba(56,189,248,0);
        }
    }

    .sales-loading-note-sub {
        color: rgba(234,242,255,.58);
        font-weight: 700;
        font-size: .92rem;
        margin-left: 4px;
    }

    .sales-loading-panel {
        border-radius: 22px;
        border: 1px solid rgba(255,255,255,.10);
        background: rgba(255,255,255,.03);
        padding: 18px;
        box-shadow: 0 16px 34px rgba(0,0,0,.16);
    }

    .sales-skel {
        position: relative;
        overflow: hidden;
        border-radius: 14px;
        background: rgba(255,255,255,.06);
    }

        .sales-skel::after {
            content: "";
            position: absolute;
            inset: 0;
            transform: translateX(-100%);
            background: linear-gradient( 90deg, transparent 0%, rgba(255,255,255,.08) 45%, rgba(255,255,255,.16) 50%, rgba(255,255,255,.08) 55%, transparent 100% );
            animation: sales-skel-shimmer 1.35s infinite;
        }

    @keyframes sales-skel-shimmer {
        100% {
            transform: translateX(100%);
        }
    }

    .sales-skel-hero {
        display: flex;
        justify-content: space-between;
        align-items: flex-start;
        gap: 14px;
        flex-wrap: wrap;
    }

    .sales-skel-copy {
        display: grid;
        gap: 10px;
        min-width: 0;
        flex: 1 1 420px;
    }

    .sales-skel-actions {
        display: flex;
        gap: 10px;
        flex-wrap: wrap;
    }

    .sales-skel-line-lg {
        width: min(520px, 100%);
        height: 14px;
        border-radius: 999px;
    }

    .sales-skel-line-md {
        width: min(360px, 82%);
        height: 12px;
        border-radius: 999px;
    }

    .sales-skel-btn {
        width: 118px;
        height: 40px;
        border-radius: 12px;
    }

    .sales-skel-meta {
        margin-top: 12px;
        width: min(360px, 100%);
        height: 12px;
        border-radius: 999px;
    }

    .sales-skel-filters {
        display: grid;
        grid-template-columns: repeat(4, 1fr);
        gap: 12px;
        margin-bottom: 14px;
    }

    .sales-skel-filter {
        width: 100%;
        height: 44px;
        border-radius: 12px;
    }

    .sales-skel-filter-actions {
        display: flex;
        gap: 10px;
        flex-wrap: wrap;
        margin-bottom: 10px;
    }

    .sales-skel-help {
        width: min(420px, 100%);
        height: 12px;
        border-radius: 999px;
    }

    .sales-skel-metrics {
        display: grid;
        grid-template-columns: repeat(3, 1fr);
        gap: 12px;
    }

    .sales-skel-card {
        border-radius: 18px;
        border: 1px solid rgba(255,255,255,.08);
        background: rgba(255,255,255,.025);
        padding: 16px;
    }

    .sales-skel-card-label {
        width: 96px;
        height: 12px;
        margin-bottom: 12px;
    }

    .sales-skel-card-value {
        width: 88px;
        height: 28px;
    }

    .sales-skel-table {
        display: grid;
        gap: 10px;
    }

    .sales-skel-table-head,
    .sales-skel-table-row {
        display: grid;
        grid-template-columns: 1.2fr 1.2fr .6fr 1fr .9fr .8fr .9fr .6fr;
        gap: 10px;
    }

    .sales-skel-cell {
        height: 14px;
        border-radius: 999px;
    }

    .sales-skel-table-head .sales-skel-cell {
        height: 12px;
        opacity: .9;
    }

    .sales-skel-table-row {
        padding: 12px 0;
        border-top: 1px solid rgba(255,255,255,.06);
    }

    .sales-skel-pager {
        display: flex;
        justify-content: space-between;
        align-items: center;
        gap: 12px;
        margin-top: 14px;
        flex-wrap: wrap;
    }

    .sales-skel-pager-info {
        width: 180px;
        height: 12px;
        border-radius: 999px;
    }

    .sales-skel-pager-btns {
        display: flex;
        gap: 8px;
        flex-wrap: wrap;
    }

    .sales-skel-pill {
        width: 120px;
        height: 36px;
        border-radius: 999px;
    }

    @media (max-width: 1199.98px) {
        .sales-skel-filters {
            grid-template-columns: repeat(2, 1fr);
        }
    }

    @media (max-width: 767.98px) {
        .sales-skel-hero {
            align-items: stretch;
        }

        .sales-skel-actions {
            width: 100%;
        }

        .sales-skel-filters,
        .sales-skel-metrics {
            grid-template-columns: 1fr;
        }

        .sales-skel-table-head,
        .sales-skel-table-row {
            grid-template-columns: repeat(2, 1fr);
        }
    }

    .st-import-overlay {
        position: fixed;
        inset: 0;
        z-index: 1200;
        background: rgba(5, 8, 14, 0.72);
        backdrop-filter: blur(4px);
        display: flex;
        align-items: center;
        justify-content: center;
        padding: 24px;
    }

    .st-import-overlay-card {
        width: min(460px, 100%);
        padding: 24px 22px;
        border-radius: 24px;
        background: linear-gradient(180deg, rgba(18,24,38,.98), rgba(11,15,25,.98));
        border: 1px solid rgba(255,255,255,.08);
        box-shadow: 0 28px 80px rgba(0,0,0,.46);
        text-align: center;
    }

    .st-import-overlay-spinner {
        width: 52px;
        height: 52px;
        border-radius: 50%;
        border: 4px solid rgba(255,255,255,.12);
        border-top-color: rgba(186,208,255,.95);
        margin: 0 auto 14px;
        animation: st-import-spin .9s linear infinite;
    }

    @keyframes st-import-spin {
        to {
            transform: rotate(360deg);
        }
    }

    .st-import-overlay-title {
        color: #fff;
        font-size: 1.15rem;
        font-weight: 950;
        margin-bottom: .35rem;
    }

    .st-import-overlay-sub {
        color: rgba(223,234,255,.72);
        font-weight: 760;
        line-height: 1.55;
    }

    .sales-lock-wrap {
        display: flex;
        align-items: center;
    }

    .sales-lock-note {
        display: inline-flex;
        align-items: center;
        gap: 8px;
        padding: 6px 10px;
        border-radius: 999px;
        font-size: .78rem;
        font-weight: 900;
        border: 1px solid rgba(245,158,11,.22);
        background: rgba(245,158,11,.10);
        color: #fdecc8;
    }

        .sales-lock-note i {
            font-size: .85rem;
        }

    .sales-lock-link {
        margin-left: 6px;
        color: #fdecc8;
        font-weight: 950;
        text-decoration: none;
    }

        .sales-lock-link:hover {
            text-decoration: underline;
        }

    .sales-summary {
        display: grid;
        grid-template-columns: repeat(3, 1fr);
        gap: 10px;
        margin-bottom: 14px;
    }

    .sales-summary-card {
        border-radius: 16px;
        padding: 12px;
        background: rgba(255,255,255,0.05);
        border: 1px solid rgba(255,255,255,0.12);
    }

    .sales-summary-label {
        font-size: .75rem;
        font-weight: 900;
        text-transform: uppercase;
        letter-spacing: .03em;
        color: rgba(234,242,255,.60);
    }

    .sales-summary-value {
        font-size: 1.2rem;
        font-weight: 950;
        line-height: 1.15;
        color: #fff;
    }

    /* Public-facing owner mode */
    .owner-public-shell .sales-summary-card {
        background: #ffffff !important;
        border: 1px solid #d7dee8 !important;
        box-shadow: none !important;
    }

    .owner-public-shell .sales-summary-label {
        color: #334155 !important;
        -webkit-text-fill-color: #334155 !important;
    }

    .owner-public-shell .sales-summary-value {
        color: #0f172a !important;
        -webkit-text-fill-color: #0f172a !important;
    }

    .owner-public-shell .sales-mobile-card {
        background: #ffffff !important;
        border: 1px solid #d7dee8 !important;
        box-shadow: none !important;
    }

    .owner-public-shell .sales-mobile-stat {
        background: #f8fafc !important;
        border: 1px solid #e2e8f0 !important;
    }

    .owner-public-shell .sales-mobile-number,
    .owner-public-shell .sales-mobile-value,
    .owner-public-shell .sales-mobile-total {
        color: #0f172a !important;
        -webkit-text-fill-color: #0f172a !important;
    }

    .owner-public-shell .sales-mobile-label {
        color: #334155 !important;
        -webkit-text-fill-color: #334155 !important;
        opacity: 1 !important;
    }

    .sales-delete-modal {
        width: min(520px, calc(100vw - 28px));
    }

    .sales-delete-warning {
        display: flex;
        gap: 12px;
        align-items: flex-start;
        border-radius: 16px;
        border: 1px solid rgba(248,113,113,.30);
        background: rgba(239,68,68,.10);
        color: #fecaca;
        padding: 14px;
        font-weight: 800;
        line-height: 1.45;
    }

        .sales-delete-warning i {
            color: #fca5a5;
            font-size: 1.25rem;
            line-height: 1.2;
        }

    .sales-delete-detail {
        display: grid;
        gap: 8px;
        margin-top: 12px;
        border-radius: 14px;
        border: 1px solid rgba(255,255,255,.10);
        background: rgba(255,255,255,.04);
        padding: 12px;
    }

    .sales-delete-detail-row {
        display: flex;
        align-items: center;
        justify-content: space-between;
        gap: 12px;
        color: rgba(234,242,255,.78);
        font-weight: 800;
    }

        .sales-delete-detail-row strong {
            color: #ffffff;
            font-weight: 950;
            text-align: right;
        }

    .owner-public-shell .sales-delete-warning {
        background: #fff1f2 !important;
        border-color: rgba(220,38,38,.24) !important;
        color: #7f1d1d !important;
    }

        .owner-public-shell .sales-delete-warning i {
            color: #dc2626 !important;
        }

    .owner-public-shell .sales-delete-detail {
        background: #f8fafc !important;
        border-color: #e2e8f0 !important;
    }

    .owner-public-shell .sales-delete-detail-row {
        color: #475569 !important;
    }

        .owner-public-shell .sales-delete-detail-row strong {
            color: #0f172a !important;
        }

    .owner-public-shell .st-icon-btn-danger {
        border-color: rgba(220,38,38,.26) !important;
        background: #fff1f2 !important;
        color: #b91c1c !important;
        -webkit-text-fill-color: #b91c1c !important;
    }

        .owner-public-shell .st-icon-btn-danger:hover {
            border-color: rgba(220,38,38,.42) !important;
            background: #fee2e2 !important;
            color: #7f1d1d !important;
            -webkit-text-fill-color: #7f1d1d !important;
        }

    .owner-public-shell .st-mobile-delete-sale {
        border-color: rgba(220,38,38,.26) !important;
        background: #fff1f2 !important;
        color: #b91c1c !important;
        -webkit-text-fill-color: #b91c1c !important;
    }

        .owner-public-shell .st-mobile-delete-sale:hover {
            border-color: rgba(220,38,38,.42) !important;
            background: #fee2e2 !important;
            color: #7f1d1d !important;
            -webkit-text-fill-color: #7f1d1d !important;
        }

    @media (max-width: 980px) {
        .sales-summary {
            grid-template-columns: repeat(2, 1fr);
        }
    }

    @media (max-width: 560px) {
        .sales-summary {
            grid-template-columns: 1fr;
        }
    }
</style>
""";
}
