/*
 * Builds an owner-facing product sales report. For the signed-in user's workspace it sums
 * sale-item snapshots within a local date range, shows three totals and a list of products ranked
 * by revenue, and can download the grouped rows as CSV. The date, top and search inputs write
 * straight into private filter fields, and the URL query mirrors the preset and dates so
 * ReadRangeFromQuery can restore them on first load. LoadAsync and ExportCsv each open their own
 * DbContext, resolve the workspace once, re-resolve the report tier on every call, and then build
 * the same filtered, grouped query. BuildRenderTree writes all markup by hand from these fields,
 * so any change to them shows on the next render.
 */
using System.Globalization;
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Dorderex.Core.AppMode;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.Data.Entities.Licensing;
using Dorderex.UI.Layout.Owner;
using Dorderex.UI.Services;

namespace Dorderex.UI.Pages.Owner.Reports
{
    /// <summary>
    /// Routable page at /owner/reports/products that needs an authenticated user, is drawn inside
    /// the owner portal layout, and runs in interactive server mode through the nested attribute
    /// declared at the end of the class, so the click and change handlers below run on the server.
    /// </summary>
    [Authorize]
    [Layout(typeof(OwnerPortalLayout))]
    [Route("/owner/reports/products")]
    [ReportsProducts.InteractiveServerRenderModeAttribute]
    public class ReportsProducts : ComponentBase
    {
        /// <summary>
        /// AppMode.IsLocal picks the subtitle text and, on its own, unlocks CSV export whatever the
        /// billing tier is.
        /// </summary>
        [Inject] private IAppMode AppMode { get; set; } = default!;
        /// <summary>
        /// Used only to hand the finished CSV text to a browser-side download function.
        /// </summary>
        [Inject] private IJSRuntime JS { get; set; } = default!;
        /// <summary>
        /// Reads the starting query string and rewrites it through UpdateUrl whenever the range
        /// changes.
        /// </summary>
        [Inject] private NavigationManager Nav { get; set; } = default!;

        /// <summary>
        /// A factory rather than one shared context, so each load or export gets a short-lived
        /// context that is disposed at the end of that call.
        /// </summary>
        [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
        /// <summary>
        /// Supplies the user principal whose NameIdentifier claim is used to look up the workspace.
        /// </summary>
        [Inject] private AuthenticationStateProvider AuthProvider { get; set; } = default!;
        /// <summary>
        /// Shared overlay; each public action calls Show first and Hide in a finally block, so the
        /// overlay is cleared even when the action throws or returns early.
        /// </summary>
        [Inject] private VendorLoadingState LoadingState { get; set; } = default!;

        /// <summary>
        /// Upper bound on grouped rows written to one CSV file. It is also shown to the user in the
        /// toolbar chip.
        /// </summary>
        private const int ExportCap = 5000;

        // Filters
        private RangePreset _range = RangePreset.Last7;
        /// <summary>
        /// Today minus six days, together with ToDate set to today, gives seven calendar days
        /// counting both ends, which is what the Last7 preset means. These initializers read
        /// DateTime.Today once, when the component is constructed.
        /// </summary>
        private DateTime FromDate = DateTime.Today.AddDays(-6);
        private DateTime ToDate = DateTime.Today;
        /// <summary>
        /// Bound on every keystroke by the search box, but it only takes effect when LoadAsync or
        /// ExportCsv next runs.
        /// </summary>
        private string Search = "";
        /// <summary>
        /// Number of grouped rows LoadAsync fetches. The select offers 25, 50 or 100, and
        /// ClearFilters resets it to 25.
        /// </summary>
        private int TopN = 25;

        // State
        private bool IsLoading;
        /// <summary>
        /// Set for the whole duration of ExportCsv. It blocks a second export from starting while
        /// one is in progress and swaps the button label to Exporting.
        /// </summary>
        private bool IsExporting;
        /// <summary>
        /// When both messages are set, the markup shows only PageError. Each load or export clears
        /// both before it starts.
        /// </summary>
        private string? PageError;
        private string? InfoMessage;

        /// <summary>
        /// Kept as a single readonly instance and refilled in place. It is cleared before each
        /// query and again on error, so rows never mix results from two loads.
        /// </summary>
        private readonly List<RowVm> Rows = new();

        // Metrics
        private int MetricsDistinct;
        /// <summary>
        /// Summed over every matching sale item, not just the TopN rows, so these totals can be
        /// larger than the sum of the table.
        /// </summary>
        private int MetricsQty;
        private decimal MetricsRevenue;

        // Scope
        private Guid WorkspaceId;

        // Premium gating:
        private ReportTier Tier;

        /// <summary>
        /// True in local mode or for any of the three tier values. Both the button's disabled state
        /// and the guard at the top of ExportCsv depend on it.
        /// </summary>
        private bool CanExportCsv =>
          AppMode.IsLocal ||
          Tier is ReportTier.Starter or ReportTier.Pro or ReportTier.Business;

        /// <summary>
        /// Tooltip on the export button. Outside local mode it names the plan that unlocks export,
        /// and in local mode it points to license activation.
        /// </summary>
        private string ExportButtonTitle =>
          CanExportCsv
            ? "Export product performance to CSV."
            : (!AppMode.IsLocal
                ? "CSV export is included with Essential and higher."
                : "Activate a qualifying local license to unlock CSV export.");

        /// <summary>
        /// Formats both ends with the current culture's month abbreviation in the MMM d, yyyy
        /// pattern, joined by an arrow, for the Selected Range chip.
        /// </summary>
        private string RangeLabel =>
          $"{FromDate:MMM d, yyyy} → {ToDate:MMM d, yyyy}";

        /// <summary>
        /// The query is read before the first load so that a URL carrying from, to or preset
        /// decides which dates the initial report uses.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Show is paired with the Hide in the finally block below.
            LoadingState.Show("Dorderex is preparing your product report.");

            try
            {
                ReadRangeFromQuery();
                await LoadAsync();
            }
            finally
            {
                LoadingState.Hide();
            }
        }

        /// <summary>
        /// Reruns LoadAsync with whatever filter values are currently bound, without touching the
        /// URL or the preset.
        /// </summary>
        private async Task Reload()
        {
            LoadingState.Show("Refreshing product report.");

            try
            {
                await LoadAsync();
            }
            finally
            {
                LoadingState.Hide();
            }
        }

        /// <summary>
        /// Runs when the user clicks Apply and commits the bound filter fields to the URL and the
        /// data.
        /// </summary>
        private async Task ApplyFilters()
        {
            LoadingState.Show("Applying product report filters.");

            try
            {
                // The preset has to be synced before UpdateUrl, because UpdateUrl writes _range
                // into the query. Otherwise dates typed by hand would be stored under whatever
                // preset was highlighted before.
                SyncPresetFromDates();
                UpdateUrl();
                await LoadAsync();
            }
            finally
            {
                LoadingState.Hide();
            }
        }

        /// <summary>
        /// Puts every filter back to its field default: an empty search, top 25, and a Last7 range
        /// ending today.
        /// </summary>
        private async Task ClearFilters()
        {
            LoadingState.Show("Clearing product report filters.");

            try
            {
                Search = "";
                TopN = 25;

                _range = RangePreset.Last7;
                FromDate = DateTime.Today.AddDays(-6);
                ToDate = DateTime.Today;

                UpdateUrl();
                await LoadAsync();
            }
            finally
            {
                LoadingState.Hide();
            }
        }

        /// <summary>
        /// Changes only the dates, the highlighted preset and the URL. The table and totals keep
        /// showing the previous results until ApplyFilters or Reload calls LoadAsync.
        /// </summary>
        private void SetRange(RangePreset preset)
        {
            _range = preset;

            if (preset == RangePreset.Today)
            {
                FromDate = DateTime.Today;
                ToDate = DateTime.Today;
            }
            else if (preset == RangePreset.Last7)
            {
                FromDate = DateTime.Today.AddDays(-6);
                ToDate = DateTime.Today;
            }
            else
            {
                // MonthToDate starts on the first day of the current month, so on the first of the
                // month it covers just that one day.
                FromDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                ToDate = DateTime.Today;
            }

            UpdateUrl();
        }

        /// <summary>
        /// Restores filter state from the current URL. It is called only from OnInitializedAsync.
        /// </summary>
        private void ReadRangeFromQuery()
        {
            var uri = Nav.ToAbsoluteUri(Nav.Uri);
            var q = QueryHelpers.ParseQuery(uri.Query);

            // Values that fail to parse are ignored and the field default stays. Taking .Date
            // drops any time part, so a value that includes a clock time still selects the whole
            // day.
            if (q.TryGetValue("from", out var fromVal) && DateTime.TryParse(fromVal.ToString(), out var f))
                FromDate = f.Date;

            if (q.TryGetValue("to", out var toVal) && DateTime.TryParse(toVal.ToString(), out var t))
                ToDate = t.Date;

            // A preset in the query only controls which button is highlighted. The dates
            // themselves come only from from and to, or from the field defaults.
            if (q.TryGetValue("preset", out var p))
            {
                // Trimming and lowercasing means Today, LAST7 and " mtd " are all recognized. Any
                // other value leaves _range as it was.
                var s = p.ToString().Trim().ToLowerInvariant();
                _range = s switch
                {
                    "today" => RangePreset.Today,
                    "last7" => RangePreset.Last7,
                    "mtd" => RangePreset.MonthToDate,
                    _ => _range
                };
            }
            else
            {
                // With no preset in the query, the highlight is worked out from the dates that
                // were just read.
                SyncPresetFromDates();
            }
        }

        /// <summary>
        /// Checks the dates against the three presets in order and highlights the first match. If
        /// none matches, _range keeps its previous value rather than being reset.
        /// </summary>
        private void SyncPresetFromDates()
        {
            var today = DateTime.Today;

            if (FromDate.Date == today && ToDate.Date == today)
            {
                _range = RangePreset.Today;
                return;
            }

            // For example, with From six days before today and To today, this branch sets Last7.
            if (FromDate.Date == today.AddDays(-6) && ToDate.Date == today)
            {
                _range = RangePreset.Last7;
                return;
            }

            var mtdFrom = new DateTime(today.Year, today.Month, 1);
            // On the first of the month this test and the Today test both match the same dates,
            // and the earlier Today check takes priority.
            if (FromDate.Date == mtdFrom && ToDate.Date == today)
            {
                _range = RangePreset.MonthToDate;
            }
        }

        /// <summary>
        /// Writes the current preset and dates into the query string. It is the counterpart of
        /// ReadRangeFromQuery.
        /// </summary>
        private void UpdateUrl()
        {
            // The default arm means an out-of-range enum value is written as last7, so the URL
            // always holds a preset the reader understands.
            var preset = _range switch
            {
                RangePreset.Today => "today",
                RangePreset.Last7 => "last7",
                RangePreset.MonthToDate => "mtd",
                _ => "last7"
            };

            var qp = new Dictionary<string, string?>
            {
                ["preset"] = preset,
                ["from"] = FromDate.ToString("yyyy-MM-dd"),
                ["to"] = ToDate.ToString("yyyy-MM-dd")
            };

            var url = QueryHelpers.AddQueryString("/owner/reports/products", qp);
            // Setting replace to true overwrites the current history entry, so changing filters
            // does not add Back-button steps. Setting forceLoad to false keeps the navigation
            // inside the running app.
            Nav.NavigateTo(url, forceLoad: false, replace: true);
        }

        /// <summary>
        /// Refreshes the totals and the top-product rows from the database. It never throws: any
        /// failure ends up as PageError with the rows and totals zeroed, and IsLoading is always
        /// cleared in the finally block.
        /// </summary>
        private async Task LoadAsync()
        {
            // While IsLoading is true the preset, refresh, apply and clear buttons are disabled,
            // and the table area shows a loading placeholder.
            IsLoading = true;
            PageError = null;
            InfoMessage = null;

            try
            {
                // The context is disposed when the method exits, after all four queries below have
                // run on it.
                await using var db = await DbFactory.CreateDbContextAsync();

                // Resolve workspace & plan tier
                if (WorkspaceId == Guid.Empty)
                    WorkspaceId = await GetWorkspaceIdAsync(db);

                // The tier is read again on every load, so a billing change shows on the next
                // refresh without reopening the page.
                Tier = await ResolveReportTierAsync(db, WorkspaceId);

                // Normalize dates
                if (ToDate.Date < FromDate.Date)
                    ToDate = FromDate.Date;

                // All comparisons below use UTC bounds built from local whole days, with the upper
                // bound excluded.
                var (fromUtc, toUtcExclusive) = ToUtcRange(FromDate, ToDate);

                // The query is only composed here. Each awaited call below sends its own SQL built
                // from this same filter.
                var baseItems = db.SaleItems
                    .AsNoTracking()
                    .Where(x => x.WorkspaceId == WorkspaceId)
                    .Where(x => x.Sale.SaleUtc >= fromUtc && x.Sale.SaleUtc < toUtcExclusive);

                // Search
                if (!string.IsNullOrWhiteSpace(Search))
                {
                    var s = Search.Trim();
                    // A row matches when its name or its barcode contains the trimmed text.
                    // Barcodes that are null are checked first so that only stored barcodes are
                    // searched.
                    baseItems = baseItems.Where(x =>
                        x.NameSnapshot.Contains(s) ||
                        (x.BarcodeSnapshot != null && x.BarcodeSnapshot.Contains(s)));
                }

                // ---------- Metrics ----------
                MetricsQty = await baseItems.SumAsync(x => (int?)x.Quantity) ?? 0;
                // Casting to a nullable type lets an empty match set come back as null, and the ??
                // turns that null into 0 instead of failing.
                MetricsRevenue = await baseItems.SumAsync(x => (decimal?)x.LineTotal) ?? 0m;

                // Distinct items measured by snapshot pairs (Barcode|Name)
                MetricsDistinct = await baseItems
                    .Select(x => (x.BarcodeSnapshot ?? "") + "|" + x.NameSnapshot)
                    .Distinct()
                    .CountAsync();

                // ---------- Top products ----------
                Rows.Clear();

                // Each distinct name and barcode pair becomes one row, so the same name sold under
                // two barcodes appears as two rows.
                var grouped = baseItems
                    .GroupBy(x => new { x.NameSnapshot, x.BarcodeSnapshot })
                    .Select(g => new RowVm
                    {
                        Name = g.Key.NameSnapshot,
                        Barcode = g.Key.BarcodeSnapshot ?? "",
                        Qty = g.Sum(x => x.Quantity),
                        Revenue = g.Sum(x => x.LineTotal),
                        AvgPrice =
                            g.Sum(x => x.Quantity) == 0
                                ? 0
                                : Math.Round(g.Sum(x => x.LineTotal) / g.Sum(x => x.Quantity), 2)
                    })
                    .OrderByDescending(x => x.Revenue)
                    .ThenBy(x => x.Name);

                // Sorting by name after revenue gives a fixed order among rows with equal revenue,
                // so Take returns the same rows on each load.
                var list = await grouped.Take(TopN).ToListAsync();
                Rows.AddRange(list);

                // This message is shown only when there is no PageError, because the markup checks
                // the error first.
                if (Rows.Count == 0)
                    InfoMessage = "No product sales found for this range.";
            }
            catch (Exception ex)
            {
                // The exception message is shown to the user as is, and nothing is retried.
                PageError = ex.Message;
                Rows.Clear();

                // The totals are zeroed together with the rows so the cards never show numbers
                // from an earlier, successful load next to an error.
                MetricsDistinct = 0;
                MetricsQty = 0;
                MetricsRevenue = 0m;
            }
            finally
            {
                IsLoading = false;
            }
        }

        // -------- Helpers --------

        private async Task<Guid> GetWorkspaceIdAsync(AppDbContext db)
        {
            // The workspace comes from the database record of the user named by the NameIdentifier
            // claim. The claim itself is not used as the workspace.
            var authState = await AuthProvider.GetAuthenticationStateAsync();
            var uid = authState.User.FindFirstValue(System.Security.Claims.ClaimTypes.NameIdentifier);

            // FirstAsync throws when no user row matches. The exception propagates to the calling
            // method, which turns it into PageError.
            var u = await db.Users
                .AsNoTracking()
                .FirstAsync(x => x.Id == uid);

            return u.WorkspaceId;
        }

        /// <summary>
        /// Maps a billing row to a report tier, checking in order: an active cloud plan, then a
        /// cloud trial, then local license flags, then cloud sync, with Starter as the fallback.
        /// </summary>
        private static ReportTier DetermineTierFromBilling(WorkspaceBilling b)
        {
            // Every expiry below is compared with this one UTC instant, and an expiry equal to now
            // counts as lapsed.
            var now = DateTime.UtcNow;

            // 1) Cloud plan if active
            var hasCloudPlan =
                !string.IsNullOrWhiteSpace(b.MonthlyPlan) &&
                ((b.PaidThruUtc.HasValue && b.PaidThruUtc.Value > now) ||
                 (b.GraceUntilUtc.HasValue && b.GraceUntilUtc.Value > now));

            // A plan counts only while it is paid through, or within grace, after now. A named
            // plan whose dates have both passed falls through to the trial checks.
            if (hasCloudPlan)
            {
                // Case and surrounding spaces are ignored, so " Growth " maps to Pro. Any plan
                // name not listed maps to Starter.
                var plan = (b.MonthlyPlan ?? "").Trim().ToLowerInvariant();
                return plan switch
                {
                    "starter" => ReportTier.Starter,
                    "essential" => ReportTier.Starter,
                    "pro" => ReportTier.Pro,
                    "growth" => ReportTier.Pro,
                    "business" => ReportTier.Business,
                    "marketplace" => ReportTier.Business,
                    _ => ReportTier.Starter
                };
            }

            // 2) Cloud Trial
            if (b.TrialEndsUtc.HasValue && b.TrialEndsUtc.Value > now)
                return ReportTier.Pro;

            // 3) Local features
            if (b.HasLocalLicense || b.HasLicenseUpdates || (b.UpdatesUntilUtc.HasValue && b.UpdatesUntilUtc.Value > now))
                return ReportTier.Pro;

            // Cloud sync with no paid-through date counts as active, while one with a past date
            // does not grant Pro.
            if (b.HasCloudSync &&
                (!b.CloudSyncPaidThruUtc.HasValue || b.CloudSyncPaidThruUtc.Value > now))
            {
                return ReportTier.Pro;
            }

            return ReportTier.Starter;
        }

        /// <summary>
        /// Fetches the billing row first, but a matching sync license returns Pro without the row
        /// being consulted.
        /// </summary>
        private static async Task<ReportTier> ResolveReportTierAsync(AppDbContext db, Guid workspaceId)
        {
            var b = await db.WorkspaceBilling
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.WorkspaceId == workspaceId);

            if (await HasMarketplaceSyncLicenseAsync(db, workspaceId))
                return ReportTier.Pro;

            // A workspace with no billing row gets Starter.
            return b is null ? ReportTier.Starter : DetermineTierFromBilling(b);
        }

        /// <summary>
        /// Returns the AnyAsync task directly instead of awaiting it. The empty-Guid check skips
        /// the database round trip when no workspace has been resolved.
        /// </summary>
        private static Task<bool> HasMarketplaceSyncLicenseAsync(AppDbContext db, Guid workspaceId)
        {
            if (workspaceId == Guid.Empty)
                return Task.FromResult(false);

            var now = DateTime.UtcNow;

            // A license counts only if it belongs to this workspace, has the listed product and
            // Active status, has entitlements with cloud sync turned on, and has either no sync
            // end date or one that is still in the future.
            return db.Licenses
                .AsNoTracking()
                .AnyAsync(l =>
                    l.WorkspaceId == workspaceId &&
                    l.Product == "Dorderex.Local" &&
                    l.Status == "Active" &&
                    l.Entitlements != null &&
                    l.Entitlements.CloudSyncEnabled &&
                    (!l.Entitlements.CloudSyncUntilUtc.HasValue ||
                     l.Entitlements.CloudSyncUntilUtc.Value > now));
        }

        /// <summary>
        /// Turns two local calendar days into a half-open UTC interval: local midnight at the start
        /// of the first day, up to but not including local midnight after the last day. With local
        /// time at UTC+2, a single-day range starts at 22:00 UTC on the day before.
        /// </summary>
        private static (DateTime fromUtc, DateTime toUtcExclusive) ToUtcRange(DateTime fromLocalDate, DateTime toLocalDate)
        {
            var fromLocal = fromLocalDate.Date;
            // Adding one day makes the upper bound exclusive, so sales late on the last day are
            // included without any end-of-day arithmetic.
            var toLocal = toLocalDate.Date.AddDays(1);

            // Each bound is converted on its own, so a daylight-saving change inside the range
            // shifts only the bound it affects.
            var fromUtc = DateTime.SpecifyKind(fromLocal, DateTimeKind.Local).ToUniversalTime();
            var toUtcExclusive = DateTime.SpecifyKind(toLocal, DateTimeKind.Local).ToUniversalTime();

            return (fromUtc, toUtcExclusive);
        }

        /// <summary>
        /// Builds a CSV of up to ExportCap grouped rows using the filters currently bound,
        /// including any not yet applied, and hands it to the browser for download.
        /// </summary>
        private async Task ExportCsv()
        {
            // Returns without showing the overlay when export is locked or already running, so
            // Show and Hide stay paired.
            if (!CanExportCsv || IsExporting)
                return;

            LoadingState.Show("Exporting product report.");
            IsExporting = true;
            PageError = null;
            InfoMessage = null;

            try
            {
                await using var db = await DbFactory.CreateDbContextAsync();

                if (WorkspaceId == Guid.Empty)
                    WorkspaceId = await GetWorkspaceIdAsync(db);

                Tier = await ResolveReportTierAsync(db, WorkspaceId);

                // This repeats the CanExportCsv test using the freshly resolved tier. The return
                // still runs the finally block, which resets IsExporting and hides the overlay.
                if (!(AppMode.IsLocal || Tier is ReportTier.Starter or ReportTier.Pro or ReportTier.Business))
                    return;

                // Uses the same normalization as LoadAsync, so an inverted range exports just the
                // From day.
                if (ToDate.Date < FromDate.Date)
                    ToDate = FromDate.Date;

                var (fromUtc, toUtcExclusive) = ToUtcRange(FromDate, ToDate);

                var baseItems = db.SaleItems
                    .AsNoTracking()
                    .Where(x => x.WorkspaceId == WorkspaceId)
                    .Where(x => x.Sale.SaleUtc >= fromUtc && x.Sale.SaleUtc < toUtcExclusive);

                if (!string.IsNullOrWhiteSpace(Search))
                {
                    var s = Search.Trim();
                    baseItems = baseItems.Where(x =>
                        x.NameSnapshot.Contains(s) ||
                        (x.BarcodeSnapshot != null && x.BarcodeSnapshot.Contains(s)));
                }

                // This grouping and ordering match LoadAsync, so the first TopN rows of the export
                // are the rows shown on screen for the same filters.
                var grouped = baseItems
                    .GroupBy(x => new { x.NameSnapshot, x.BarcodeSnapshot })
                    .Select(g => new RowVm
                    {
                        Name = g.Key.NameSnapshot,
                        Barcode = g.Key.BarcodeSnapshot ?? "",
                        Qty = g.Sum(x => x.Quantity),
                        Revenue = g.Sum(x => x.LineTotal),
                        AvgPrice =
                            g.Sum(x => x.Quantity) == 0
                                ? 0
                                : Math.Round(g.Sum(x => x.LineTotal) / g.Sum(x => x.Quantity), 2)
                    })
                    .OrderByDescending(x => x.Revenue)
                    .ThenBy(x => x.Name);

                // The count is a separate query over the groups and is used only to tell whether
                // the export was cut short.
                var totalMatchingRows = await grouped.CountAsync();
                var list = await grouped.Take(ExportCap).ToListAsync();

                // For example, with 6,200 matching groups the file holds the first 5,000 by
                // revenue, and this message explains the cut.
                if (totalMatchingRows > ExportCap)
                {
                    InfoMessage = $"Export created, but limited to {ExportCap:n0} rows. " +
                                  "Narrow filters to export more.";
                }

                var sb = new System.Text.StringBuilder();
                // The header names line up with the five values appended for each row below.
                sb.AppendLine("Item,Barcode,Units,Revenue,AvgPrice");

                foreach (var r in list)
                {
                    sb.Append(Csv(r.Name)).Append(',');
                    sb.Append(Csv(r.Barcode)).Append(',');
                    // Invariant culture keeps a dot as the decimal point and drops group
                    // separators whatever the server culture is, so 1234.5 is written as 1234.50.
                    sb.Append(r.Qty.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append(',');
                    sb.Append(r.Revenue.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)).Append(',');
                    sb.AppendLine(r.AvgPrice.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
                }

                // The timestamp in the filename uses server local time down to the minute.
                var filename = $"dorderex-product-performance-{DateTime.Now:yyyyMMdd-HHmm}.csv";
                // Passes the filename, a UTF-8 CSV MIME type and the whole text to the browser
                // function named dorderexDownloadTextFile. Any failure in that call is caught
                // below as PageError.
                await JS.InvokeVoidAsync("dorderexDownloadTextFile", filename, "text/csv;charset=utf-8", sb.ToString());
            }
            catch (Exception ex)
            {
                PageError = ex.Message;
            }
            finally
            {
                IsExporting = false;
                LoadingState.Hide();
            }
        }

        /// <summary>
        /// Always wraps the value in double quotes and doubles any quote inside it, so commas and
        /// quotes in product names do not split the field. For example, Say "hi" becomes "Say
        /// ""hi""". A null value becomes an empty quoted field.
        /// </summary>
        private static string Csv(string value)
        {
            var v = value ?? string.Empty;
            v = v.Replace("\"", "\"\"");
            return $"\"{v}\"";
        }

        // -------- Markup --------

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed for each source position rather than computed, which lets
            // the renderer match elements between renders. Each OpenElement or OpenComponent needs
            // a matching Close, and a missing one would nest the rest of the page wrongly.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Product Performance | Dorderex")));
            builder.CloseComponent();

            // The style block is injected as raw markup on every render, just before the page
            // shell.
            builder.AddMarkupContent(3, PageStyles);

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "db-shell");

            // Hero
            builder.OpenElement(6, "section");
            builder.AddAttribute(7, "class", "rp-hero");
            builder.AddMarkupContent(8, "<a class=\"rp-back-link\" href=\"/owner/reports\"><i class=\"bi bi-arrow-left\"></i> <span>Back to Reports</span></a>");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "rp-hero-top");

            builder.OpenElement(11, "div");
            builder.OpenElement(12, "p");
            builder.AddAttribute(13, "class", "rp-page-sub");
            builder.AddContent(14, "Top sellers and revenue by product for the selected date range.");
            // The subtitle text depends on whether the app is running in local mode or against the
            // cloud.
            if (AppMode.IsLocal)
                builder.AddMarkupContent(15, "<span> Local reporting runs directly from your installed database.</span>");
            else
                builder.AddMarkupContent(16, "<span> Cloud reporting includes synced sales activity across connected devices.</span>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "rp-range-chip");
            builder.AddMarkupContent(19, "<span class=\"rp-range-chip-label\">Selected Range</span>");
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "rp-range-chip-value");
            builder.AddContent(22, RangeLabel);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // Toolbar
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "rp-toolbar");

            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "rp-preset-group");

            builder.OpenElement(27, "button");
            // The active class highlights the button that matches _range, which is why
            // SyncPresetFromDates matters for what the user sees.
            builder.AddAttribute(28, "class", "st-btn st-btn-outline " + (_range == RangePreset.Today ? "active" : ""));
            builder.AddAttribute(29, "type", "button");
            // Calling SetRange only updates the dates and the URL. The user still has to click
            // Apply or Refresh to load new data.
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetRange(RangePreset.Today)));
            builder.AddAttribute(31, "disabled", IsLoading);
            builder.AddContent(32, "Today");
            builder.CloseElement();

            builder.OpenElement(33, "button");
            builder.AddAttribute(34, "class", "st-btn st-btn-outline " + (_range == RangePreset.Last7 ? "active" : ""));
            builder.AddAttribute(35, "type", "button");
            builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetRange(RangePreset.Last7)));
            builder.AddAttribute(37, "disabled", IsLoading);
            builder.AddContent(38, "Last 7");
            builder.CloseElement();

            builder.OpenElement(39, "button");
            builder.AddAttribute(40, "class", "st-btn st-btn-outline " + (_range == RangePreset.MonthToDate ? "active" : ""));
            builder.AddAttribute(41, "type", "button");
            builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetRange(RangePreset.MonthToDate)));
            builder.AddAttribute(43, "disabled", IsLoading);
            builder.AddContent(44, "MTD");
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "rp-toolbar-actions");

            builder.OpenElement(47, "button");
            builder.AddAttribute(48, "class", "st-btn st-btn-outline");
            builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportCsv));
            // The button is disabled when export is locked, while a load is running, and while an
            // export is already in progress.
            builder.AddAttribute(50, "disabled", !CanExportCsv || IsLoading || IsExporting);
            builder.AddAttribute(51, "title", ExportButtonTitle);
            builder.AddMarkupContent(52, "<i class=\"bi bi-download\"></i> ");
            builder.OpenElement(53, "span");
            builder.AddContent(54, IsExporting ? "Exporting..." : "Export CSV");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(55, "button");
            builder.AddAttribute(56, "class", "st-btn st-btn-outline");
            builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Reload));
            builder.AddAttribute(58, "disabled", IsLoading);
            builder.AddMarkupContent(59, "<i class=\"bi bi-arrow-clockwise\"></i> ");
            builder.OpenElement(60, "span");
            builder.AddContent(61, IsLoading ? "Loading..." : "Refresh");
            builder.CloseElement();
            builder.CloseElement();

            // Shows the row limit when export is allowed. Otherwise it shows a lock notice with a
            // link to checkout.
            if (CanExportCsv)
            {
                builder.OpenElement(62, "div");
                builder.AddAttribute(63, "class", "rp-meta-chip");
                builder.AddMarkupContent(64, "<i class=\"bi bi-file-earmark-arrow-down\"></i> ");
                builder.OpenElement(65, "span");
                builder.AddContent(66, "Exports up to ");
                builder.AddContent(67, ExportCap.ToString("N0"));
                builder.AddContent(68, " rows");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(69,
                    "<div class=\"rp-meta-chip\"><i class=\"bi bi-lock\"></i> <span>CSV export is included with Essential and higher " +
                    "<a class=\"rp-quiet-link ms-1\" href=\"/checkout\">Upgrade</a></span></div>");
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Messages
            if (!string.IsNullOrWhiteSpace(PageError))
            {
                builder.OpenElement(70, "div");
                builder.AddAttribute(71, "class", "rp-error");
                builder.AddContent(72, PageError);
                builder.CloseElement();
            }
            else if (!string.IsNullOrWhiteSpace(InfoMessage))
            {
                builder.OpenElement(73, "div");
                builder.AddAttribute(74, "class", "rp-info");
                builder.AddContent(75, InfoMessage);
                builder.CloseElement();
            }

            // Filters
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "st-section");

            builder.OpenElement(78, "div");
            builder.AddAttribute(79, "class", "row g-3 align-items-end");

            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "class", "col-12 col-md-3");
            builder.AddMarkupContent(82, "<div class=\"st-form-label\">From</div>");
            builder.OpenElement(83, "input");
            builder.AddAttribute(84, "class", "form-control st-input");
            builder.AddAttribute(85, "type", "date");
            // The date input's value uses yyyy-MM-dd with invariant culture, the pattern the HTML
            // date control expects. The binder below parses the same pattern back into FromDate.
            builder.AddAttribute(86, "value", BindConverter.FormatValue(FromDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.AddAttribute(87, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => FromDate = value, FromDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            // Marks value as the attribute that the binder updates, so the renderer keeps the DOM
            // value and the field in step.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(88, "div");
            builder.AddAttribute(89, "class", "col-12 col-md-3");
            builder.AddMarkupContent(90, "<div class=\"st-form-label\">To</div>");
            builder.OpenElement(91, "input");
            builder.AddAttribute(92, "class", "form-control st-input");
            builder.AddAttribute(93, "type", "date");
            builder.AddAttribute(94, "value", BindConverter.FormatValue(ToDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.AddAttribute(95, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => ToDate = value, ToDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(96, "div");
            builder.AddAttribute(97, "class", "col-12 col-md-2");
            builder.AddMarkupContent(98, "<div class=\"st-form-label\">Top</div>");
            builder.OpenElement(99, "select");
            builder.AddAttribute(100, "class", "form-select st-select");
            builder.AddAttribute(101, "value", BindConverter.FormatValue(TopN, (CultureInfo?)null));
            // The binder parses the chosen option string back into an int, so TopN is always one
            // of the offered values.
            builder.AddAttribute(102, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => TopN = value, TopN, (CultureInfo?)null));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(103, "option");
            builder.AddAttribute(104, "value", "25");
            builder.AddContent(105, "Top 25");
            builder.CloseElement();
            builder.OpenElement(106, "option");
            builder.AddAttribute(107, "value", "50");
            builder.AddContent(108, "Top 50");
            builder.CloseElement();
            builder.OpenElement(109, "option");
            builder.AddAttribute(110, "value", "100");
            builder.AddContent(111, "Top 100");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(112, "div");
            builder.AddAttribute(113, "class", "col-12 col-md-4");
            builder.AddMarkupContent(114, "<div class=\"st-form-label\">Search</div>");
            builder.OpenElement(115, "input");
            builder.AddAttribute(116, "class", "form-control st-input");
            builder.AddAttribute(117, "placeholder", "Product name or barcode");
            builder.AddAttribute(118, "value", BindConverter.FormatValue(Search, (CultureInfo?)null));
            // Binding on oninput updates Search on every keystroke, but the text is only used when
            // Apply or Refresh runs the query.
            builder.AddAttribute(119, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => Search = value, Search, (CultureInfo?)null));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(120, "div");
            builder.AddAttribute(121, "class", "col-12 d-flex gap-2 flex-wrap justify-content-md-end");

            builder.OpenElement(122, "button");
            builder.AddAttribute(123, "class", "st-btn st-btn-primary");
            builder.AddAttribute(124, "type", "button");
            builder.AddAttribute(125, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyFilters));
            builder.AddAttribute(126, "disabled", IsLoading);
            builder.AddMarkupContent(127, "<i class=\"bi bi-funnel\"></i> <span>Apply</span>");
            builder.CloseElement();

            builder.OpenElement(128, "button");
            builder.AddAttribute(129, "class", "st-btn st-btn-outline");
            builder.AddAttribute(130, "type", "button");
            builder.AddAttribute(131, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearFilters));
            builder.AddAttribute(132, "disabled", IsLoading);
            builder.AddMarkupContent(133, "<i class=\"bi bi-x-circle\"></i> <span>Clear</span>");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(134, "<div class=\"st-help\">Tip: Manual POS lines are included because this report reads receipt snapshots stored on sale items.</div>");
            builder.CloseElement();

            // Summary cards
            builder.OpenElement(135, "div");
            builder.AddAttribute(136, "class", "rp-summary");

            builder.OpenElement(137, "div");
            builder.AddAttribute(138, "class", "rp-summary-card");
            builder.OpenElement(139, "div");
            builder.AddAttribute(140, "class", "rp-summary-top");
            builder.OpenElement(141, "div");
            builder.AddMarkupContent(142, "<div class=\"rp-summary-label\">Distinct Items</div>");
            builder.OpenElement(143, "div");
            builder.AddAttribute(144, "class", "rp-summary-value");
            // The N0 format adds group separators using the current culture. The Revenue card
            // below uses the culture's currency format.
            builder.AddContent(145, MetricsDistinct.ToString("N0"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(146, "<div class=\"rp-summary-icon\"><i class=\"bi bi-box-seam\"></i></div>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(147, "div");
            builder.AddAttribute(148, "class", "rp-summary-card");
            builder.OpenElement(149, "div");
            builder.AddAttribute(150, "class", "rp-summary-top");
            builder.OpenElement(151, "div");
            builder.AddMarkupContent(152, "<div class=\"rp-summary-label\">Units Sold</div>");
            builder.OpenElement(153, "div");
            builder.AddAttribute(154, "class", "rp-summary-value");
            builder.AddContent(155, MetricsQty.ToString("N0"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(156, "<div class=\"rp-summary-icon\"><i class=\"bi bi-upc-scan\"></i></div>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(157, "div");
            builder.AddAttribute(158, "class", "rp-summary-card");
            builder.OpenElement(159, "div");
            builder.AddAttribute(160, "class", "rp-summary-top");
            builder.OpenElement(161, "div");
            builder.AddMarkupContent(162, "<div class=\"rp-summary-label\">Revenue</div>");
            builder.OpenElement(163, "div");
            builder.AddAttribute(164, "class", "rp-summary-value");
            builder.AddContent(165, MetricsRevenue.ToString("C"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(166, "<div class=\"rp-summary-icon\"><i class=\"bi bi-cash-stack\"></i></div>");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // Top products
            builder.OpenElement(167, "div");
            builder.AddAttribute(168, "class", "rp-section");

            builder.OpenElement(169, "div");
            builder.AddAttribute(170, "class", "rp-section-head");
            builder.AddMarkupContent(171,
                "<div><div class=\"rp-section-title\">Top Products</div>" +
                "<div class=\"rp-section-sub\">Products ranked by revenue for the selected range.</div></div>");
            builder.OpenElement(172, "div");
            builder.AddAttribute(173, "class", "rp-muted-note");
            // Counts only the rows in the current list, and adds the s for any count other than
            // one, so 0 shows as 0 results.
            builder.AddContent(174, Rows.Count);
            builder.AddContent(175, " result");
            builder.AddContent(176, Rows.Count == 1 ? "" : "s");
            builder.CloseElement();
            builder.CloseElement();

            // Loading takes priority over the empty state, so a refresh that has not finished
            // never shows the no-results text.
            if (IsLoading)
            {
                builder.AddMarkupContent(177, "<div class=\"rp-empty\"><i class=\"bi bi-hourglass-split me-2\"></i> Loading report...</div>");
            }
            else if (Rows.Count == 0)
            {
                builder.AddMarkupContent(178, "<div class=\"rp-empty\"><i class=\"bi bi-inbox me-2\"></i> No results found for the selected filters.</div>");
            }
            else
            {
                builder.OpenElement(179, "div");
                builder.AddAttribute(180, "class", "rp-table-wrap");
                builder.OpenElement(181, "table");
                builder.AddAttribute(182, "class", "rp-table");
                builder.AddMarkupContent(183,
                    "<colgroup><col style=\"width:420px;\"><col style=\"width:200px;\"><col style=\"width:140px;\">" +
                    "<col style=\"width:170px;\"><col style=\"width:170px;\"></colgroup>");
                builder.AddMarkupContent(184,
                    "<thead><tr><th><i class=\"bi bi-box me-1\"></i>Item</th>" +
                    "<th><i class=\"bi bi-upc me-1\"></i>Barcode</th>" +
                    "<th class=\"rp-num\">Units</th>" +
                    "<th class=\"rp-num\">Revenue</th>" +
                    "<th class=\"rp-num\">Avg Price</th></tr></thead>");

                builder.OpenElement(185, "tbody");
                // Rows reuse the same sequence numbers on every pass of the loop, and the renderer
                // diffs them by their position in the list.
                foreach (var row in Rows)
                {
                    builder.OpenElement(186, "tr");

                    builder.OpenElement(187, "td");
                    builder.OpenElement(188, "div");
                    builder.AddAttribute(189, "class", "rp-name-cell");
                    builder.AddMarkupContent(190, "<span class=\"rp-name-dot\"></span>");
                    builder.OpenElement(191, "span");
                    builder.AddAttribute(192, "class", "rp-name-text");
                    builder.AddContent(193, row.Name);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(194, "td");
                    builder.AddAttribute(195, "class", "rp-code");
                    // Rows with no barcode, which were null in the database, show a dash instead
                    // of an empty cell.
                    builder.AddContent(196, string.IsNullOrWhiteSpace(row.Barcode) ? "-" : row.Barcode);
                    builder.CloseElement();

                    builder.OpenElement(197, "td");
                    builder.AddAttribute(198, "class", "rp-num");
                    builder.AddContent(199, row.Qty.ToString("N0"));
                    builder.CloseElement();

                    builder.OpenElement(200, "td");
                    builder.AddAttribute(201, "class", "rp-num");
                    builder.AddContent(202, row.Revenue.ToString("C"));
                    builder.CloseElement();

                    builder.OpenElement(203, "td");
                    builder.AddAttribute(204, "class", "rp-num");
                    builder.AddContent(205, row.AvgPrice.ToString("C"));
                    builder.CloseElement();

                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// A verbatim string, so each quote inside the CSS is written as two double quotes. It is
        /// emitted through AddMarkupContent in BuildRenderTree.
        /// </summary>
        private const string PageStyles = @"<style>
    .db-shell {
        width: 100%;
        max-width: 1475px;
        margin: 0 auto;
    }

    .rp-hero {
        padding: 4px 0 2px;
        margin-bottom: 14px;
    }

    .rp-hero-top {
        display: flex;
        flex-wrap: wrap;
        justify-content: space-between;
        align-items: flex-start;
        gap: 14px;
        margin-bottom: 14px;
    }

    .rp-page-title {
        margin: 0 0 5px;
        color: #fff;
        font-weight: 950;
        letter-spacing: -.02em;
        font-size: clamp(1.8rem, 2.9vw, 2.35rem);
        line-height: 1.05;
    }

    .rp-page-sub {
        margin: 0;
        color: rgba(234,242,255,.72);
        font-weight: 760;
        line-height: 1.5;
        max-width: 78ch;
    }

    .rp-range-chip {
        display: inline-flex;
        flex-direction: column;
        gap: 4px;
        padding: 10px 12px;
        border-radius: 16px;
        border: 1px solid rgba(255,255,255,0.12);
        background: rgba(255,255,255,0.04);
        min-width: 210px;
    }

    .rp-range-chip-label {
        color: rgba(234,242,255,.58);
        font-size: .76rem;
        font-weight: 900;
        text-transform: uppercase;
        letter-spacing: .06em;
    }

    .rp-range-chip-value {
        color: #fff;
        font-weight: 900;
        font-size: .96rem;
        line-height: 1.2;
    }

    .rp-toolbar {
        display: flex;
        flex-wrap: wrap;
        justify-content: space-between;
        align-items: center;
        gap: 12px;
        margin-bottom: 14px;
    }

    .rp-preset-group {
        display: flex;
        flex-wrap: wrap;
        gap: 8px;
    }

    .rp-toolbar-actions {
        display: flex;
        flex-wrap: wrap;
        gap: 8px;
        align-items: center;
        justify-content: flex-end;
    }

    .rp-meta-chip {
        display: inline-flex;
        align-items: center;
        gap: 8px;
        padding: 9px 12px;
        border-radius: 999px;
        background: rgba(255,255,255,0.06);
        border: 1px solid rgba(255,255,255,0.12);
        color: rgba(234,242,255,.78);
        font-size: .9rem;
        font-weight: 800;
        white-space: nowrap;
    }

    .rp-summary {
        display: grid;
        grid-template-columns: repeat(3, minmax(0, 1fr));
        gap: 10px;
        margin-bottom: 14px;
    }

    .rp-summary-card {
        border-radius: 16px;
        background: rgba(255,255,255,0.05);
        border: 1px solid rgba(255,255,255,0.12);
        padding: 12px 14px;
        box-shadow: 0 10px 26px rgba(0,0,0,.14);
        min-width: 0;
    }

    .rp-summary-top {
        display: flex;
        justify-content: space-between;
        align-items: flex-start;
        gap: 10px;
    }

    .rp-summary-label {
        font-size: .76rem;
        font-weight: 900;
        color: rgba(234,242,255,.60);
        text-transform: uppercase;
        letter-spacing: .06em;
        margin-bottom: 6px;
    }

    .rp-summary-value {
        font-size: 1.24rem;
        font-weight: 950;
        color: #fff;
        line-height: 1.1;
    }

    .rp-summary-icon {
        width: 42px;
        height: 42px;
        border-radius: 12px;
        display: inline-flex;
        align-items: center;
        justify-content: center;
        background: rgba(56,189,248,.10);
        border: 1px solid rgba(56,189,248,.18);
        color: rgba(224,242,254,.96);
        font-size: 1.05rem;
        flex: 0 0 auto;
    }

    .rp-section {
        border-radius: 18px;
        border: 1px solid rgba(255,255,255,0.08);
        background: rgba(255,255,255,0.03);
        padding: 14px;
        margin-bottom: 14px;
    }

    .rp-section-head {
        display: flex;
        flex-wrap: wrap;
        justify-content: space-between;
        align-items: flex-start;
        gap: 10px;
        margin-bottom: 12px;
    }

    .rp-section-title {
        font-weight: 950;
        font-size: 1.02rem;
        color: #fff;
        margin-bottom: 4px;
    }

    .rp-section-sub {
        color: rgba(234,242,255,.68);
        font-size: .92rem;
        font-weight: 760;
        line-height: 1.4;
    }

    .rp-muted-note {
        color: rgba(234,242,255,.62);
        font-size: .88rem;
        font-weight: 800;
    }

    .st-section {
        border-radius: 16px;
        border: 1px solid var(--st-border);
        background: rgba(255,255,255,0.05);
        padding: 14px 16px;
        margin-bottom: 14px;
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
        margin-top: 10px;
        font-weight: 650;
    }

    .st-input,
    .st-select {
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

        .st-input[type=""date""] {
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

        .st-input:focus,
        .st-select:focus {
            border-color: rgba(56,189,248,0.90);
            box-shadow: 0 0 0 .15rem rgba(56,189,248,.25);
            background: rgba(255,255,255,0.07);
        }

    .st-btn.active {
        border-color: rgba(56,189,248,0.65) !important;
        background: rgba(56,189,248,0.12) !important;
    }

    .rp-error {
        border-radius: 14px;
        border: 1px solid rgba(239,68,68,0.35);
        background: rgba(239,68,68,0.10);
        color: #ffd4d4;
        padding: 12px 14px;
        font-weight: 750;
        margin-bottom: 14px;
    }

    .rp-info {
        border-radius: 14px;
        border: 1px solid rgba(56,189,248,0.30);
        background: rgba(56,189,248,0.10);
        color: #dbf5ff;
        padding: 12px 14px;
        font-weight: 750;
        margin-bottom: 14px;
    }

    .rp-empty {
        padding: 16px;
        border-radius: 16px;
        border: 1px dashed rgba(255,255,255,0.22);
        background: rgba(255,255,255,0.05);
        color: var(--st-muted);
        font-weight: 700;
    }

    .rp-table-wrap {
        border-radius: 16px;
        border: 1px solid var(--st-border);
        overflow: hidden;
        background: rgba(255,255,255,0.02);
    }

    .rp-table {
        width: 100%;
        border-collapse: collapse;
        color: var(--st-text);
        font-size: .95rem;
        table-layout: fixed;
    }

        .rp-table thead {
            background: rgba(255,255,255,0.08);
        }

            .rp-table thead th,
            .rp-table tbody td {
                padding: 12px 14px;
                overflow: hidden;
                text-overflow: ellipsis;
                white-space: nowrap;
                vertical-align: middle;
            }

            .rp-table thead th {
                text-align: left;
                color: #ffffff;
                font-weight: 950;
                letter-spacing: .02em;
                border-bottom: 1px solid var(--st-border);
            }

        .rp-table tbody td {
            color: #ffffff;
            font-weight: 850;
            border-top: 1px solid rgba(255,255,255,0.12);
        }

        .rp-table tbody tr:nth-child(even) {
            background: rgba(255,255,255,0.03);
        }

        .rp-table tbody tr:hover {
            background: rgba(56,189,248,0.08);
        }

    .rp-code {
        font-family: ui-monospace, SFMono-Regular, Menlo, Monaco, Consolas, ""Liberation Mono"", ""Courier New"", monospace;
    }

    .rp-name-cell {
        display: flex;
        align-items: center;
        gap: 10px;
        min-width: 0;
    }

    .rp-name-dot {
        width: 10px;
        height: 10px;
        border-radius: 999px;
        background: rgba(56,189,248,0.9);
        flex: 0 0 auto;
        box-shadow: 0 0 0 4px rgba(56,189,248,0.14);
    }

    .rp-name-text {
        min-width: 0;
        overflow: hidden;
        text-overflow: ellipsis;
        white-space: nowrap;
    }

    .rp-num {
        text-align: right !important;
        font-weight: 950 !important;
        font-variant-numeric: tabular-nums;
    }

    .rp-quiet-link {
        color: #93c5fd;
        font-weight: 800;
        text-decoration: none;
    }

        .rp-quiet-link:hover {
            color: #dbeafe;
            text-decoration: underline;
        }

    @media (max-width: 980px) {
        .rp-summary {
            grid-template-columns: repeat(2, minmax(0, 1fr));
        }
    }

    @media (max-width: 767.98px) {
        .rp-summary {
            grid-template-columns: 1fr;
        }

        .rp-toolbar {
            flex-direction: column;
            align-items: stretch;
        }

        .rp-toolbar-actions {
            justify-content: flex-start;
        }
    }

    .rp-back-link {
        display: inline-flex;
        align-items: center;
        gap: .4rem;
        text-decoration: none;
        color: rgba(234,242,255,.60);
        font-size: .88rem;
        font-weight: 800;
        transition: color .15s ease, transform .15s ease;
        margin-bottom: 6px;
    }

        .rp-back-link i {
            font-size: .85rem;
            opacity: .75;
            transition: transform .15s ease;
        }

        .rp-back-link:hover {
            color: #fff;
        }

            .rp-back-link:hover i {
                transform: translateX(-2px);
                opacity: 1;
            }
</style>";

        /// <summary>
        /// Projection target for the grouped query, filled by EF from each group. Barcode holds an
        /// empty string where the snapshot was null.
        /// </summary>
        private sealed class RowVm
        {
            public string Name { get; set; } = "";
            public string Barcode { get; set; } = "";
            public int Qty { get; set; }
            public decimal Revenue { get; set; }
            public decimal AvgPrice { get; set; }
        }

        /// <summary>
        /// Identifies which quick range button is highlighted. UpdateUrl and ReadRangeFromQuery map
        /// these values to and from the strings today, last7 and mtd.
        /// </summary>
        private enum RangePreset
        {
            Today = 0,
            Last7 = 1,
            MonthToDate = 2
        }

        /// <summary>
        /// The three report levels that DetermineTierFromBilling and ResolveReportTierAsync can
        /// return. CanExportCsv accepts all three of them.
        /// </summary>
        private enum ReportTier
        {
            Starter = 0,
            Pro = 1,
            Business = 2
        }

        /// <summary>
        /// Nested attribute applied to the page class. It returns the InteractiveServer render mode
        /// so the component runs interactively on the server.
        /// </summary>
        private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
        {
            public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
        }
    }
}
