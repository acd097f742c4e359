/*
 * Renders one sale as a printable receipt page for a signed-in user. On every parameter change,
 * OnParametersSetAsync works out which workspace the viewer may see from the URL query and the
 * user's account. It then loads the sale with its items, payments and item locations, the newest
 * receipt settings, the workspace details and vendor names, and records when a receipt was first
 * viewed. BuildRenderTree shows one of five states: error, loading, not found, missing settings or
 * the full receipt. RenderReceipt builds the receipt from the loaded fields and from ReceiptLines,
 * which groups items. The shared loading overlay is shown at the start and hidden when loading
 * ends, and the hero buttons open the browser print dialog or go to the POS.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Dorderex.App.Services;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Layout.Owner;
using Dorderex.UI.Services;

namespace Dorderex.UI.Pages.Owner.Pages
{
    [Authorize]
    [Layout(typeof(OwnerPosLayout))]
    [Route("/receipt/{SaleId:long}")]
    public partial class Receipt : ComponentBase
    {
        /// <summary>
        /// Reports whether the request comes through a public-facing workspace. Its result is
        /// stored in Market, which picks the page skin and decides whether the new-sale link
        /// carries a workspace id.
        /// </summary>
        [Inject] private PublicWorkspaceResolver PublicResolver { get; set; } = default!;
        /// <summary>
        /// Shared overlay state. OnInitialized, OnParametersSetAsync and GoToNewSale show it; only
        /// the finally block of OnParametersSetAsync hides it.
        /// </summary>
        [Inject] private VendorLoadingState LoadingState { get; set; } = default!;
        [Inject] private PageTitleService TitleService { get; set; } = default!;
        /// <summary>
        /// Used only to load the signed-in user's account, which supplies the cashier name and the
        /// user's own workspace id.
        /// </summary>
        [Inject] private Microsoft.AspNetCore.Identity.UserManager<Dorderex.Data.ApplicationUser> UserManager { get; set; } = default!;
        [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; } = default!;
        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;
        /// <summary>
        /// Each load opens its own short-lived context. MarkFirstReceiptViewedAsync opens a second
        /// one, so its tracked write stays apart from the read-only sale queries.
        /// </summary>
        [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
        /// <summary>
        /// Asked to recompute after the onboarding row is saved, so setup progress picks up the
        /// viewed receipt.
        /// </summary>
        [Inject] private SetupStatusService SetupStatus { get; set; } = default!;

        /// <summary>
        /// Route value taken from the URL. A sale with this id is returned only when it also
        /// belongs to the workspace resolved during loading.
        /// </summary>
        [Parameter] public long SaleId { get; set; }

        /// <summary>
        /// True while the browser print call runs. It disables the print button and changes its
        /// label to "Printing...".
        /// </summary>
        private bool IsPrinting;
        /// <summary>
        /// Starts true, so the first render shows the loading message before OnParametersSetAsync
        /// finishes. It is set back to true on every parameter change.
        /// </summary>
        private bool IsLoading = true;
        /// <summary>
        /// Comes from the user signed in when the page loads, not from the sale record. It keeps
        /// the default when nobody is signed in or the account lookup throws.
        /// </summary>
        private string CashierName = "Cashier";
        /// <summary>
        /// Holds the message of an exception thrown while loading. When set, it takes priority over
        /// every other state in BuildRenderTree.
        /// </summary>
        private string? PageError = null;

        /// <summary>
        /// The two class sets differ only in the skin class, which selects one of the two colour
        /// sections in ReceiptStyles.
        /// </summary>
        private string PageCssClass =>
            IsPublicFacing
                ? "db-shell owner-receipts-page receipt-public-skin"
                : "db-shell owner-receipts-page receipt-dorderex-skin";
        /// <summary>
        /// Maps vendor id to display name for the vendors on this sale's items. It is rebuilt on
        /// each load and read by ReceiptLines for each line's meta text. An id missing from the map
        /// gives a line with no vendor name.
        /// </summary>
        private Dictionary<int, string> VendorNameMap = new();

        /// <summary>
        /// Sale, Settings and Workspace are cleared at the start of each load and filled in that
        /// order. A null Sale after loading means either no such sale or no accessible workspace.
        /// </summary>
        private Sale? Sale;
        private Dorderex.Data.Entities.AppSetting? Settings;
        private Workspace? Workspace;

        /// <summary>
        /// Result of public workspace resolution. It is null when the resolver finds nothing or
        /// throws.
        /// </summary>
        private PublicWorkspaceContext? Market;
        private bool IsPublicFacing => Market is not null;
        /// <summary>
        /// Controls both the print button's disabled state and the check at the top of PrintAsync.
        /// Printing is therefore possible only once a full receipt, with both sale and settings, is
        /// on screen.
        /// </summary>
        private bool IsReadyToPrint => !IsLoading && !IsPrinting && Sale is not null && Settings is not null;

        /// <summary>
        /// The workspace the sale must belong to. Guid.Empty means access could not be established,
        /// and the load stops before any query runs.
        /// </summary>
        private Guid _workspaceId;

        /// <summary>
        /// Uses the current time only when no sale is loaded, so the date formatting never works on
        /// a missing value.
        /// </summary>
        private DateTime SaleUtc => Sale?.SaleUtc ?? DateTime.UtcNow;

        /// <summary>
        /// The stored value is tagged as UTC before ToLocalTime. That way it is converted even if
        /// it was read with Local kind, which ToLocalTime would leave unchanged. The conversion
        /// uses the time zone of the process running this component.
        /// </summary>
        private DateTime SaleLocal =>
            DateTime.SpecifyKind(SaleUtc, DateTimeKind.Utc).ToLocalTime();

        /// <summary>
        /// Address lines are trimmed, and a blank or missing field becomes an empty string.
        /// RenderReceipt checks for that empty string and skips the line.
        /// </summary>
        private string ReceiptBusinessLine1 => CleanLine(Workspace?.AddressLine1);
        private string ReceiptBusinessLine2 => CleanLine(Workspace?.AddressLine2);

        /// <summary>
        /// Shows the overlay for the first render. OnParametersSetAsync shows it again because it
        /// runs on every SaleId change, not only the first.
        /// </summary>
        protected override void OnInitialized()
        {
            LoadingState.Show("Dorderex is preparing your receipt.");
        }

        /// <summary>
        /// Third address line: the combined city, state and postal code, then the phone. Example:
        /// "Springfield, IL 62701" plus a phone number gives "Springfield, IL 62701 • " followed by
        /// the number. With no address parts only the phone remains, and with nothing at all the
        /// result is empty and RenderReceipt does not print it.
        /// </summary>
        private string ReceiptBusinessLine3
        {
            get
            {
                var city = CleanLine(Workspace?.City);
                var state = CleanLine(Workspace?.State);
                var zip = CleanLine(Workspace?.PostalCode);
                var phone = CleanLine(Workspace?.Phone);

                var parts = new List<string>();

                var cityStateZip = BuildCityStateZip(city, state, zip);
                if (!string.IsNullOrWhiteSpace(cityStateZip)) parts.Add(cityStateZip);
                if (!string.IsNullOrWhiteSpace(phone)) parts.Add(phone);

                // Joining an empty list gives an empty string, so a bullet appears only when both
                // parts are present.
                return string.Join(" • ", parts);
            }
        }

        /// <summary>
        /// True when any item carries a vendor id. It adds the vendor notice under the header and
        /// allows per-line vendor meta to print.
        /// </summary>
        private bool IsVendorReceipt =>
            Sale?.Items?.Any(x => x.VendorId.HasValue) == true;

        /// <summary>
        /// One printed line, made from a group of matching sale items.
        /// </summary>
        private sealed class ReceiptLineVm
        {
            public string Name { get; set; } = "";
            public string? Barcode { get; set; }
            public int Qty { get; set; }
            public decimal LineTotal { get; set; }
            /// <summary>
            /// The vendor name, location code and manual-item marker joined by bullets, or null
            /// when none of them apply.
            /// </summary>
            public string? VendorMeta { get; set; }
            public string? LookupCode { get; set; }
            public string? LocationCode { get; set; }
            public bool IsManualVendorItem { get; set; }
        }

        /// <summary>
        /// Recomputed on every read. Items are grouped by name, barcode, unit price, vendor,
        /// location, lookup code and manual flag. The same product sold at two prices or from two
        /// locations therefore stays on separate lines. The groups are then sorted by name.
        /// </summary>
        private List<ReceiptLineVm> ReceiptLines =>
            Sale?.Items == null
                ? new()
                : Sale.Items
                    .GroupBy(i => new { i.NameSnapshot, i.BarcodeSnapshot, i.UnitPrice, i.VendorId, i.LocationId, i.LookupCodeSnapshot, i.IsManualVendorItem })
                    .Select(g =>
                    {
                        // A quantity of zero or less counts as one. Example: two Coffee rows at
                        // 3.00 with quantities 2 and 0 give a line quantity of 2 + 1 = 3.
                        var qty = g.Sum(x => x.Quantity <= 0 ? 1 : x.Quantity);
                        // A positive stored line total is used as it is; otherwise the total is
                        // rebuilt as unit price times the adjusted quantity. In the same example,
                        // stored totals 6.00 and 0 give 6.00 + 3.00 × 1 = 9.00.
                        var total = g.Sum(x => x.LineTotal > 0 ? x.LineTotal : x.UnitPrice * (x.Quantity <= 0 ? 1 : x.Quantity));

                        string? vendorName = null;
                        // Vendor names come from VendorNameMap, so they appear only after
                        // OnParametersSetAsync has loaded them for this sale.
                        if (g.Key.VendorId is int vid && VendorNameMap.TryGetValue(vid, out var name))
                            vendorName = name;

                        // Location is filled only because of the ThenInclude in the sale query.
                        // The group uses the first non-blank code among its items.
                        var locationCode = g.Select(x => x.Location?.LocationCode)
                            .Where(x => !string.IsNullOrWhiteSpace(x))
                            .Distinct()
                            .FirstOrDefault();

                        var metaParts = new List<string>();
                        if (!string.IsNullOrWhiteSpace(vendorName)) metaParts.Add(vendorName!);
                        if (!string.IsNullOrWhiteSpace(locationCode)) metaParts.Add(locationCode!);
                        // Example meta: a vendor name, a location code and the manual flag give
                        // "name • code • Manual vendor item". A line with none of the three gets
                        // null and prints no meta row.
                        if (g.Key.IsManualVendorItem) metaParts.Add("Manual vendor item");

                        return new ReceiptLineVm
                        {
                            Name = g.Key.NameSnapshot,
                            Barcode = g.Key.BarcodeSnapshot,
                            Qty = qty,
                            LineTotal = total,
                            VendorMeta = metaParts.Count == 0 ? null : string.Join(" • ", metaParts),
                            LookupCode = g.Key.LookupCodeSnapshot,
                            LocationCode = locationCode,
                            IsManualVendorItem = g.Key.IsManualVendorItem
                        };
                    })
                    .OrderBy(x => x.Name)
                    .ToList();

        /// <summary>
        /// Runs on first load and again whenever SaleId changes. It clears every loaded field
        /// first, so the previous sale does not show while the new one loads. Each early return
        /// still passes through the finally block, which ends loading and hides the overlay.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            IsLoading = true;
            PageError = null;
            Sale = null;
            Settings = null;
            Workspace = null;
            // A fresh map replaces the previous sale's vendors even when the new sale has none.
            VendorNameMap = new();

            LoadingState.Show("Dorderex is preparing your receipt.");
            try
            {
                // A resolver failure does not stop the load; Market becomes null and the page uses
                // the non-public skin.
                try
                {
                    Market = await PublicResolver.ResolveAsync();
                }
                catch
                {
                    Market = null;
                }

                try
                {
                    // The URL's workspace id is only a starting point; for a signed-in user, that
                    // user's account decides below.
                    _workspaceId = GetWorkspaceIdFromUrl() ?? Guid.Empty;

                    var auth = await AuthStateProvider.GetAuthenticationStateAsync();
                    // For a signed-in user, a missing URL id is replaced by the user's own
                    // workspace. A URL id that differs from the user's workspace is cleared, so
                    // the sale is not loaded for a workspace other than theirs. Example: a URL
                    // with workspace A and a user in workspace B gives Guid.Empty, and the page
                    // shows not found. With no authenticated user, the URL id is kept as it is.
                    if (auth.User?.Identity?.IsAuthenticated == true)
                    {
                        var u = await UserManager.GetUserAsync(auth.User);
                        CashierName = u?.UserName ?? auth.User.Identity?.Name ?? "Cashier";

                        if (_workspaceId == Guid.Empty)
                            _workspaceId = u?.WorkspaceId ?? Guid.Empty;
                        else if (_workspaceId != (u?.WorkspaceId ?? Guid.Empty))
                            _workspaceId = Guid.Empty;
                    }
                }
                catch
                {
                    // Any failure while looking up the user drops both the name and the workspace,
                    // which ends the load at the next check.
                    CashierName = "Cashier";
                    _workspaceId = Guid.Empty;
                }

                // No workspace means no queries run. Sale stays null, and after the finally block
                // the page shows the not-found state.
                if (_workspaceId == Guid.Empty)
                    return;

                // The context is disposed when this method leaves, including on the early returns
                // below.
                await using var db = await DbFactory.CreateDbContextAsync();

                // Read-only query for the sale with its payments, its items and each item's
                // location. Filtering by both id and workspace means a real sale id from another
                // workspace returns nothing.
                Sale = await db.Sales
                    .AsNoTracking()
                    .Include(s => s.Payments)
                    .Include(s => s.Items)
                        .ThenInclude(i => i.Location)
                    .FirstOrDefaultAsync(s => s.Id == SaleId && s.WorkspaceId == _workspaceId);

                // Not found. Settings also stays null, but BuildRenderTree checks Sale first and
                // shows the not-found message.
                if (Sale is null)
                {
                    return;
                }

                // A workspace may have several settings rows; the one updated most recently is
                // used. If there is none, Settings stays null and the page asks the user to set up
                // receipt settings.
                Settings = await db.AppSettings
                    .AsNoTracking()
                    .Where(x => x.WorkspaceId == Sale.WorkspaceId)
                    .OrderByDescending(x => x.UpdatedUtc)
                    .FirstOrDefaultAsync();

                // Supplies the logo and address lines. If the workspace is missing, those parts
                // are left out of the receipt.
                Workspace = await db.Workspaces
                    .AsNoTracking()
                    .FirstOrDefaultAsync(w => w.Id == Sale.WorkspaceId);

                // Distinct vendor ids found on the items. An empty list skips the vendor query and
                // leaves the map empty.
                var vendorIds = Sale.Items
                    .Where(x => x.VendorId.HasValue)
                    .Select(x => x.VendorId!.Value)
                    .Distinct()
                    .ToList();

                if (vendorIds.Count > 0)
                {
                    // Filtered by the sale's workspace as well as by id, so a vendor id alone does
                    // not bring in a name from another workspace.
                    VendorNameMap = await db.Vendors
                        .AsNoTracking()
                        .Where(v => v.WorkspaceId == Sale.WorkspaceId && vendorIds.Contains(v.Id))
                        .ToDictionaryAsync(v => v.Id, v => v.DisplayName);
                }

                // Onboarding is marked only when a full receipt will render, meaning both the sale
                // and the settings exist.
                if (Settings != null)
                    await MarkFirstReceiptViewedAsync(Sale.WorkspaceId);
            }
            catch (Exception ex)
            {
                // The raw exception message is shown in the error box, replacing all other page
                // states.
                PageError = ex.Message;
            }
            finally
            {
                IsLoading = false;
                LoadingState.Hide();
            }
        }

        /// <summary>
        /// Shows the overlay and forces a render, then yields so the overlay reaches the browser
        /// before navigation begins.
        /// </summary>
        private async Task GoToNewSale()
        {
            LoadingState.Show("Opening POS.");
            await InvokeAsync(StateHasChanged);
            await Task.Yield();

            // On a public-facing domain, the sale's workspace id is added to the query string.
            // Otherwise the plain POS route is used; in both cases the current entry stays in
            // browser history.
            if (IsPublicFacing && Sale != null)
            {
                Nav.NavigateTo($"/owner/pos?workspaceId={Sale.WorkspaceId}", forceLoad: false, replace: false);
                return;
            }

            Nav.NavigateTo("/owner/pos", forceLoad: false, replace: false);
        }

        /// <summary>
        /// Records the first time a receipt was viewed for a workspace, creating the onboarding row
        /// if there is none. Once FirstReceiptViewedUtc is set it keeps its value, while UpdatedUtc
        /// changes on every call. All failures are swallowed so the receipt still renders,
        /// including the exception SingleOrDefaultAsync throws when more than one row matches.
        /// </summary>
        private async Task MarkFirstReceiptViewedAsync(Guid workspaceId)
        {
            try
            {
                await using var db = await DbFactory.CreateDbContextAsync();

                var row = await db.WorkspaceOnboardings
                    .SingleOrDefaultAsync(x => x.WorkspaceId == workspaceId);

                if (row == null)
                {
                    row = new WorkspaceOnboarding
                    {
                        WorkspaceId = workspaceId,
                        CreatedUtc = DateTime.UtcNow
                    };
                    // The new row is added to the context here and inserted by the
                    // SaveChangesAsync call below.
                    db.WorkspaceOnboardings.Add(row);
                }

                // Only the first view sets this timestamp; later views leave it as it is.
                if (row.FirstReceiptViewedUtc == null)
                    row.FirstReceiptViewedUtc = DateTime.UtcNow;

                row.UpdatedUtc = DateTime.UtcNow;

                // The save and the refresh are guarded separately, so a failed save still lets the
                // setup status refresh run.
                try { await db.SaveChangesAsync(); } catch { }
                try { await SetupStatus.InvalidateAndRefreshAsync(); } catch { }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads workspaceId from the current URL's query string. A missing, unparsable or all-zero
        /// value gives null. A repeated key joins its values with a comma, which does not parse as
        /// a Guid and also gives null.
        /// </summary>
        private Guid? GetWorkspaceIdFromUrl()
        {
            var uri = Nav.ToAbsoluteUri(Nav.Uri);
            var query = QueryHelpers.ParseQuery(uri.Query);

            if (query.TryGetValue("workspaceId", out var value) &&
                Guid.TryParse(value.ToString(), out var wsId) &&
                wsId != Guid.Empty)
            {
                return wsId;
            }

            return null;
        }

        /// <summary>
        /// Does nothing unless the receipt is fully ready. The yield lets Blazor re-render with the
        /// button disabled and labelled "Printing..." before the browser print dialog opens. The
        /// flag is cleared in finally even if the JS call throws.
        /// </summary>
        private async Task PrintAsync()
        {
            if (!IsReadyToPrint) return;

            IsPrinting = true;
            try
            {
                await Task.Yield();
                await JS.InvokeVoidAsync("window.print");
            }
            finally
            {
                IsPrinting = false;
            }
        }

        /// <summary>
        /// Trims the text and turns null into an empty string, so callers can test with
        /// IsNullOrWhiteSpace or join values without null checks.
        /// </summary>
        private static string CleanLine(string? s)
        {
            s = (s ?? "").Trim();
            return s.Length == 0 ? "" : s;
        }

        /// <summary>
        /// Formats whichever of city, state and postal code are present. All three give
        /// "Springfield, IL 62701"; city and code give "Springfield 62701"; state and code give "IL
        /// 62701". A code alone gives just the code, and none of them gives an empty string.
        /// </summary>
        private static string BuildCityStateZip(string city, string state, string zip)
        {
            if (string.IsNullOrWhiteSpace(city) && string.IsNullOrWhiteSpace(state) && string.IsNullOrWhiteSpace(zip))
                return "";

            if (!string.IsNullOrWhiteSpace(city) && !string.IsNullOrWhiteSpace(state))
            {
                var z = string.IsNullOrWhiteSpace(zip) ? "" : " " + zip;
                return $"{city}, {state}{z}";
            }

            if (!string.IsNullOrWhiteSpace(city))
            {
                var z = string.IsNullOrWhiteSpace(zip) ? "" : " " + zip;
                return $"{city}{z}";
            }

            if (!string.IsNullOrWhiteSpace(state))
                return string.IsNullOrWhiteSpace(zip) ? state : $"{state} {zip}";

            return zip;
        }

        /// <summary>
        /// Picks one payment label. More than one payment record gives "Split". Otherwise a
        /// non-blank provider is used, then the first payment's type, then the sale's payment
        /// method text, then the sale's own payment type. A null Payments collection makes the
        /// count test false instead of throwing.
        /// </summary>
        private static string PaymentLabel(Sale sale)
        {
            if (sale.Payments?.Count > 1) return "Split";
            if (!string.IsNullOrWhiteSpace(sale.PaymentProvider))
                return FormatPaymentProvider(sale.PaymentProvider);

            return sale.Payments?.FirstOrDefault()?.PaymentType.ToString()
                   ?? sale.PaymentMethod
                   ?? sale.PaymentType.ToString();
        }

        /// <summary>
        /// Adds a space to the two known provider codes. Any other value is trimmed but otherwise
        /// shown unchanged.
        /// </summary>
        private static string FormatPaymentProvider(string provider)
        {
            return provider.Trim() switch
            {
                "SquareManual" => "Square Manual",
                "SquareTerminal" => "Square Terminal",
                _ => provider.Trim()
            };
        }

        /// <summary>
        /// Abbreviated month, day and year, then 12-hour time with AM/PM, formatted with the
        /// current culture.
        /// </summary>
        private const string ReceiptDateFormat = "MMM d, yyyy • h:mm tt";
        /// <summary>
        /// Dashed separator between receipt sections, inserted as raw markup.
        /// </summary>
        private const string ReceiptDividerMarkup = "<div class=\"receipt-divider\"></div>";

        /// <summary>
        /// Added as raw markup on every render. The base rules set out the page and the fixed-width
        /// white receipt box. The two skin sections recolour the page to match the class from
        /// PageCssClass. Below 980px the metric grid drops to two columns, and below 768px to one.
        /// The print rules hide every no-print element and remove frames and padding, so only the
        /// receipt box prints, at full width.
        /// </summary>
        private const string ReceiptStyles = """
            <style>
                .db-shell.owner-receipts-page {
                    width: 100%;
                    max-width: 1475px;
                    margin: 0 auto 28px;
                }

                .owner-receipts-page .pg-section + .pg-section {
                    margin-top: 18px;
                }

                .owner-receipts-page .pg-hero {
                    padding: 0;
                    margin-bottom: 10px;
                }

                .owner-receipts-page .pg-hero-top {
                    display: flex;
                    flex-wrap: wrap;
                    justify-content: space-between;
                    align-items: center;
                    gap: 12px;
                }

                .owner-receipts-page .pg-hero-copy {
                    flex: 1 1 520px;
                    min-width: 0;
                }

                .owner-receipts-page .pg-title {
                    margin: 0 0 5px;
                    font-weight: 950;
                    letter-spacing: -.02em;
                    font-size: clamp(1.7rem, 2.8vw, 2.25rem);
                    line-height: 1.05;
                }

                .owner-receipts-page .pg-sub {
                    margin: 0;
                    font-weight: 760;
                    line-height: 1.5;
                    max-width: 70ch;
                }

                .owner-receipts-page .pg-hero-actions {
                    display: flex;
                    flex-wrap: wrap;
                    gap: 10px;
                    align-items: center;
                    justify-content: flex-end;
                }

                .owner-receipts-page .pg-hero-meta {
                    margin-top: 10px;
                }

                .owner-receipts-page .pg-meta-text {
                    font-weight: 750;
                    font-size: .9rem;
                }

                .owner-receipts-page .st-divider {
                    height: 1px;
                    margin: 14px 0;
                }

                .owner-receipts-page .st-empty,
                .owner-receipts-page .st-error,
                .owner-receipts-page .st-info {
                    border-radius: 16px;
                    padding: 14px 16px;
                    font-weight: 750;
                    line-height: 1.45;
                }

                .owner-receipts-page .rc-metrics {
                    display: grid;
                    grid-template-columns: repeat(4, minmax(0, 1fr));
                    gap: 10px;
                    margin-bottom: 14px;
                }

                .owner-receipts-page .rc-metric-card {
                    border-radius: 16px;
                    padding: 14px 16px;
                    min-width: 0;
                }

                .owner-receipts-page .rc-metric-label {
                    font-size: .78rem;
                    font-weight: 900;
                    letter-spacing: .08em;
                    text-transform: uppercase;
                    margin-bottom: 6px;
                }

                .owner-receipts-page .rc-metric-value {
                    font-size: 1.2rem;
                    font-weight: 950;
                    line-height: 1.1;
                }

                .owner-receipts-page .rc-receipt-stage {
                    border-radius: 18px;
                    padding: 18px;
                }

                .owner-receipts-page .rc-receipt-stage-top {
                    display: flex;
                    flex-wrap: wrap;
                    justify-content: space-between;
                    align-items: center;
                    gap: 12px;
                    margin-bottom: 14px;
                }

                .owner-receipts-page .rc-receipt-stage-title {
                    font-weight: 950;
                    font-size: 1.02rem;
                    margin: 0;
                }

                .owner-receipts-page .rc-receipt-stage-sub {
                    font-size: .92rem;
                    font-weight: 760;
                    line-height: 1.4;
                    margin-top: 4px;
                }

                .owner-receipts-page .rc-receipt-wrap {
                    display: flex;
                    justify-content: center;
                    align-items: flex-start;
                    width: 100%;
                    border-radius: 18px;
                    padding: 24px 16px;
                }

                .owner-receipts-page .rc-tag {
                    display: inline-flex;
                    align-items: center;
                    gap: 8px;
                    padding: 6px 10px;
                    border-radius: 999px;
                    font-weight: 900;
                    font-size: .8rem;
                    white-space: nowrap;
                }

                .owner-receipts-page .receipt-box {
                    width: 380px;
                    max-width: 100%;
                    background: #fff;
                    color: #111827;
                    border-radius: 18px;
                    border: 1px solid rgba(15,23,42,0.08);
                    padding: 24px 20px;
                }

                .owner-receipts-page .receipt-logo {
                    display: block;
                    margin: 0 auto 12px;
                    width: auto;
                    max-width: min(68%, 200px);
                    max-height: clamp(44px, 10vw, 70px);
                    object-fit: contain;
                }

                .owner-receipts-page .receipt-header {
                    text-align: center;
                    font-size: 1.08rem;
                    font-weight: 950;
                    letter-spacing: .02em;
                    margin-bottom: 4px;
                    color: #111827;
                }

                .owner-receipts-page .receipt-sub {
                    text-align: center;
                    font-size: .9rem;
                    color: #4b5563;
                    margin-bottom: 2px;
                    line-height: 1.35;
                    font-weight: 700;
                }

                .owner-receipts-page .receipt-divider {
                    border-top: 1px dashed #9ca3af;
                    margin: 12px 0;
                }

                .owner-receipts-page .receipt-row {
                    display: flex;
                    justify-content: space-between;
                    align-items: flex-start;
                    gap: 12px;
                    margin: 6px 0;
                }

                .owner-receipts-page .receipt-item {
                    color: #111827;
                    font-weight: 850;
                    line-height: 1.25;
                    word-break: break-word;
                }

                .owner-receipts-page .receipt-qty {
                    color: #4b5563;
                    font-size: .88rem;
                    font-weight: 750;
                }

                .owner-receipts-page .receipt-money {
                    color: #111827;
                    font-weight: 950;
                    white-space: nowrap;
                    text-align: right;
                }

                .owner-receipts-page .receipt-total-row {
                    display: flex;
                    justify-content: space-between;
                    align-items: center;
                    margin-top: 8px;
                    color: #111827;
                    font-size: 1.05rem;
                    font-weight: 950;
                }

                .owner-receipts-page .receipt-footer {
                    text-align: center;
                    font-size: .92rem;
                    color: #374151;
                    margin-top: 8px;
                    line-height: 1.4;
                    font-weight: 750;
                }

                /* Dorderex owner portal skin */
                .receipt-dorderex-skin .pg-title,
                .receipt-dorderex-skin .rc-metric-value,
                .receipt-dorderex-skin .rc-receipt-stage-title {
                    color: #fff !important;
                }

                .receipt-dorderex-skin .pg-sub,
                .receipt-dorderex-skin .pg-meta-text,
                .receipt-dorderex-skin .rc-metric-label,
                .receipt-dorderex-skin .rc-receipt-stage-sub {
                    color: rgba(234,242,255,.70) !important;
                }

                .receipt-dorderex-skin .rc-metric-card,
                .receipt-dorderex-skin .rc-receipt-stage {
                    border: 1px solid var(--st-border);
                    background: rgba(255,255,255,0.05);
                    box-shadow: none;
                }

                .receipt-dorderex-skin .rc-receipt-wrap {
                    background: rgba(255,255,255,0.02);
                    border: 1px solid var(--st-border);
                }

                .receipt-dorderex-skin .st-divider {
                    background: rgba(255,255,255,0.12);
                }

                .receipt-dorderex-skin .st-empty {
                    border: 1px dashed rgba(255,255,255,0.22);
                    background: rgba(255,255,255,0.05);
                    color: rgba(234,242,255,.72);
                }

                .receipt-dorderex-skin .st-error {
                    border: 1px solid rgba(239,68,68,0.35);
                    background: rgba(239,68,68,0.10);
                    color: #ffd4d4;
                }

                .receipt-dorderex-skin .rc-tag {
                    background: rgba(132,204,22,0.14);
                    border: 1px solid rgba(132,204,22,0.28);
                    color: #eaffc7;
                }

                .receipt-dorderex-skin .receipt-box {
                    box-shadow: none !important;
                }

                .owner-receipts-page .receipt-new-sale-btn,
                .owner-receipts-page .receipt-new-sale-btn:hover,
                .owner-receipts-page .receipt-new-sale-btn:focus-visible {
                    background: #1d4ed8 !important;
                    border: 1px solid #1d4ed8 !important;
                    color: #ffffff !important;
                    -webkit-text-fill-color: #ffffff !important;
                    box-shadow: none !important;
                    text-shadow: none !important;
                }

                    .owner-receipts-page .receipt-new-sale-btn:hover,
                    .owner-receipts-page .receipt-new-sale-btn:focus-visible {
                        background: #1e40af !important;
                        border-color: #1e40af !important;
                    }

                    .owner-receipts-page .receipt-new-sale-btn i,
                    .owner-receipts-page .receipt-new-sale-btn span {
                        color: #ffffff !important;
                        -webkit-text-fill-color: #ffffff !important;
                        text-shadow: none !important;
                    }

                /* Public-domain owner portal skin */
                .receipt-public-skin {
                    padding-bottom: 32px;
                }

                    .receipt-public-skin .pg-hero {
                        border-radius: 26px;
                        border: 1px solid rgba(148,163,184,.24);
                        background: radial-gradient(circle at top left, rgba(37,99,235,.13), transparent 34%), rgba(255,255,255,.94);
                        box-shadow: 0 18px 46px rgba(15,23,42,.10);
                        padding: 20px;
                        margin-bottom: 16px;
                    }

                    .receipt-public-skin .pg-title,
                    .receipt-public-skin .rc-receipt-stage-title,
                    .receipt-public-skin .rc-metric-value {
                        color: #0f172a !important;
                    }

                    .receipt-public-skin .pg-sub,
                    .receipt-public-skin .pg-meta-text,
                    .receipt-public-skin .rc-receipt-stage-sub {
                        color: #475569 !important;
                    }

                    .receipt-public-skin .rc-metric-label {
                        color: #64748b !important;
                    }

                    .receipt-public-skin .rc-metric-card,
                    .receipt-public-skin .rc-receipt-stage {
                        border: 1px solid rgba(148,163,184,.24);
                        background: rgba(255,255,255,.94);
                        box-shadow: 0 14px 38px rgba(15,23,42,.08);
                    }

                    .receipt-public-skin .rc-receipt-wrap {
                        background: linear-gradient(180deg, rgba(226,232,240,.75), rgba(241,245,249,.9));
                        border: 1px solid rgba(148,163,184,.24);
                    }

                    .receipt-public-skin .st-divider {
                        background: rgba(148,163,184,.28);
                    }

                    .receipt-public-skin .st-empty {
                        border: 1px dashed rgba(148,163,184,.40);
                        background: rgba(248,250,252,.92);
                        color: #475569;
                    }

                    .receipt-public-skin .st-error {
                        border: 1px solid rgba(248,113,113,.34);
                        background: rgba(254,226,226,.72);
                        color: #7f1d1d;
                    }

                    .receipt-public-skin .rc-tag {
                        border: 1px solid rgba(34,197,94,.24);
                        background: rgba(34,197,94,.10);
                        color: #166534;
                    }

                    .receipt-public-skin .receipt-box {
                        box-shadow: 0 20px 46px rgba(15,23,42,.16);
                    }

                    .receipt-public-skin .st-btn-outline {
                        background: rgba(255,255,255,.85);
                        border-color: rgba(148,163,184,.34);
                        color: #0f172a;
                    }

                @media (max-width: 980px) {
                    .owner-receipts-page .rc-metrics {
                        grid-template-columns: repeat(2, minmax(0, 1fr));
                    }
                }

                @media (max-width: 767.98px) {
                    .owner-receipts-page .pg-hero-top {
                        align-items: flex-start;
                        gap: 10px;
                    }

                    .owner-receipts-page .pg-hero-copy {
                        flex: 1 1 100%;
                    }

                    .owner-receipts-page .pg-hero-actions {
                        width: 100%;
                        justify-content: flex-start;
                    }

                    .owner-receipts-page .rc-metrics {
                        grid-template-columns: 1fr;
                    }

                    .owner-receipts-page .rc-receipt-stage-top {
                        align-items: flex-start;
                    }

                    .owner-receipts-page .rc-receipt-wrap {
                        padding: 14px 8px;
                    }

                    .owner-receipts-page .receipt-box {
                        width: 100%;
                        border-radius: 16px;
                    }
                }

                @media print {
                    .no-print {
                        display: none !important;
                    }

                    body {
                        background: #fff !important;
                    }

                    .db-shell,
                    .rc-receipt-stage,
                    .rc-receipt-wrap {
                        margin: 0 !important;
                        padding: 0 !important;
                        background: transparent !important;
                        border: 0 !important;
                        box-shadow: none !important;
                    }

                    .receipt-box {
                        width: 100% !important;
                        max-width: 100% !important;
                        box-shadow: none !important;
                        border: 0 !important;
                        border-radius: 0 !important;
                        padding: 0 !important;
                    }
                }
            </style>
            """;

        /// <summary>
        /// Sequence numbers are fixed literals so Blazor's diff stays stable between renders.
        /// States are checked in order: error, loading, sale not found, missing settings, then the
        /// full receipt. The title, styles and hero render in every state.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sets the browser tab title through the framework's PageTitle component.
            RenderFragment titleContent = title => title.AddContent(0, "Receipt | Dorderex");
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", titleContent);
            builder.CloseComponent();

            builder.AddMarkupContent(2, ReceiptStyles);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", PageCssClass);

            // Rendered before any state check, so the print and new-sale buttons are always
            // available; print stays disabled until the receipt is ready.
            RenderHero(builder, 5);

            if (!string.IsNullOrWhiteSpace(PageError))
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "st-error");
                builder.AddContent(8, PageError);
                builder.CloseElement();
            }
            else if (IsLoading)
            {
                // Shown from the first render until the finally block of OnParametersSetAsync
                // clears IsLoading.
                builder.AddMarkupContent(9, "<div class=\"st-empty\">Loading receipt...</div>");
            }
            else if (Sale is null)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "st-empty");
                builder.AddContent(12, "Receipt not found for sale ID ");
                // Shows the route id the viewer asked for. This state also covers a workspace
                // mismatch, because that load ends with Sale still null.
                builder.AddContent(13, SaleId);
                builder.AddContent(14, ".");
                builder.CloseElement();
            }
            else if (Settings is null)
            {
                // Settings are missing. The links to receipt settings and the POS carry no-print,
                // so a printout would show only the message.
                builder.AddMarkupContent(15,
                    "<div class=\"st-empty\">Receipt settings are missing. Set your receipt header and footer first." +
                    "<div class=\"d-flex gap-2 flex-wrap mt-3 no-print\">" +
                    "<a class=\"st-btn st-btn-primary\" href=\"/owner/settings/receipts\">Receipt Settings</a> " +
                    "<a class=\"st-btn st-btn-outline\" href=\"/owner/pos\">Back to POS</a>" +
                    "</div></div>");
            }
            else
            {
                RenderReceipt(builder, 16, Sale, Settings);
            }

            builder.CloseElement();
        }

        /// <summary>
        /// A region restarts sequence numbering at zero, so the hero's numbers cannot clash with
        /// the caller's. The whole section carries no-print and is hidden when printing.
        /// </summary>
        private void RenderHero(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "pg-section pg-hero no-print");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "pg-hero-top");
            builder.AddMarkupContent(4, "<div class=\"pg-hero-copy\"><h1 class=\"pg-title\">Receipt</h1></div>");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "pg-hero-actions");

            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "class", "st-btn st-btn-outline");
            // The callback is tied to this component, so Blazor re-renders it after PrintAsync
            // runs.
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PrintAsync));
            // Disabled until IsReadyToPrint. The same check inside PrintAsync covers a click that
            // arrives before the re-render.
            builder.AddAttribute(10, "disabled", !IsReadyToPrint);
            builder.AddMarkupContent(11, "<i class=\"bi bi-printer me-2\"></i> ");
            builder.AddContent(12, IsPrinting ? "Printing..." : "Print");
            builder.CloseElement();

            builder.OpenElement(13, "button");
            builder.AddAttribute(14, "type", "button");
            builder.AddAttribute(15, "class", "st-btn st-btn-primary receipt-new-sale-btn");
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToNewSale));
            builder.AddMarkupContent(17, "<i class=\"bi bi-plus-circle me-2\"></i> <span>New Sale</span>");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "pg-hero-meta");
            // The meta line appears only once a sale is loaded. It uses the same local date and
            // payment label as the receipt body.
            if (Sale is not null)
            {
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "pg-meta-text");
                builder.AddContent(22, "Sale ");
                builder.OpenElement(23, "strong");
                builder.AddContent(24, $"#{Sale.SaleNumber}");
                builder.CloseElement();
                builder.AddContent(25, " • ");
                builder.AddContent(26, SaleLocal.ToString(ReceiptDateFormat));
                builder.AddContent(27, " • ");
                builder.AddContent(28, PaymentLabel(Sale));
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// Places the metric cards and preview header, both screen-only, around the printable
        /// receipt box. Business details come from Workspace and the address properties, the header
        /// and footer from settings, and the item lines from ReceiptLines.
        /// </summary>
        private void RenderReceipt(RenderTreeBuilder builder, int sequence, Sale sale, Dorderex.Data.Entities.AppSetting settings)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rc-metrics no-print");
            AddMetricCard(builder, 2, "Sale Number", $"#{sale.SaleNumber}");
            // Currency amounts use the "C" format, which follows the current culture's currency
            // symbol and decimals.
            AddMetricCard(builder, 3, "Subtotal", sale.Subtotal.ToString("C"));
            AddMetricCard(builder, 4, "Tax", sale.TaxTotal.ToString("C"));
            AddMetricCard(builder, 5, "Total", sale.Total.ToString("C"));
            builder.CloseElement();

            builder.AddMarkupContent(6, "<div class=\"st-divider no-print\"></div>");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "rc-receipt-stage");
            builder.AddMarkupContent(9,
                "<div class=\"rc-receipt-stage-top no-print\">" +
                "<div><div class=\"rc-receipt-stage-title\">Receipt Preview</div>" +
                "<div class=\"rc-receipt-stage-sub\">Customer-facing receipt layout ready for printing.</div></div>" +
                "<div class=\"rc-tag\"><i class=\"bi bi-check-circle\"></i> Ready to print</div>" +
                "</div>");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "rc-receipt-wrap");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "receipt-box");

            // The logo is added only when the workspace has a non-blank URL.
            if (!string.IsNullOrWhiteSpace(Workspace?.LogoUrl))
            {
                builder.OpenElement(14, "img");
                builder.AddAttribute(15, "src", Workspace!.LogoUrl);
                builder.AddAttribute(16, "alt", "Business logo");
                builder.AddAttribute(17, "class", "receipt-logo");
                builder.CloseElement();
            }

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "receipt-header");
            // The header text comes straight from the loaded settings row.
            builder.AddContent(20, settings.ReceiptHeader);
            builder.CloseElement();

            if (!string.IsNullOrWhiteSpace(ReceiptBusinessLine1)) AddReceiptSub(builder, 21, ReceiptBusinessLine1);
            if (!string.IsNullOrWhiteSpace(ReceiptBusinessLine2)) AddReceiptSub(builder, 22, ReceiptBusinessLine2);
            if (!string.IsNullOrWhiteSpace(ReceiptBusinessLine3)) AddReceiptSub(builder, 23, ReceiptBusinessLine3);

            // The date line always prints, even when no address lines do.
            AddReceiptSub(builder, 24, SaleLocal.ToString(ReceiptDateFormat));

            // Printed once per receipt when any item has a vendor id.
            if (IsVendorReceipt)
                AddReceiptSub(builder, 25, "Vendor sale details included");

            builder.AddMarkupContent(26, ReceiptDividerMarkup);

            // The sale number doubles as the transaction id. The cashier shown is the viewer
            // resolved during loading.
            AddReceiptRow(builder, 27, "Transaction", sale.SaleNumber);
            AddReceiptRow(builder, 28, "Cashier", CashierName);
            AddReceiptRow(builder, 29, "Payment", PaymentLabel(sale));

            // An external payment reference is printed only when one is stored.
            if (!string.IsNullOrWhiteSpace(sale.ExternalPaymentReference))
                AddReceiptRow(builder, 30, "Reference", sale.ExternalPaymentReference);

            // For split payments, each payment is listed by type and amount in id order, below the
            // "Split" label printed above.
            if (sale.Payments.Count > 1)
            {
                foreach (var payment in sale.Payments.OrderBy(x => x.Id))
                    AddReceiptRow(builder, 31, payment.PaymentType.ToString(), payment.Amount.ToString("C"));
            }

            builder.AddMarkupContent(32, ReceiptDividerMarkup);

            // Each grouped line shows the name and quantity on the left and the line total on the
            // right.
            foreach (var line in ReceiptLines)
            {
                builder.OpenElement(33, "div");
                builder.AddAttribute(34, "class", "receipt-row");

                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "style", "min-width:0;");

                builder.OpenElement(37, "span");
                builder.AddAttribute(38, "class", "receipt-item");
                builder.AddContent(39, line.Name);
                builder.CloseElement();

                builder.OpenElement(40, "span");
                builder.AddAttribute(41, "class", "receipt-qty");
                builder.AddContent(42, " x ");
                builder.AddContent(43, line.Qty);
                builder.CloseElement();

                // Vendor meta prints only on vendor receipts and only for lines that have it.
                if (IsVendorReceipt && !string.IsNullOrWhiteSpace(line.VendorMeta))
                {
                    builder.OpenElement(44, "div");
                    builder.AddAttribute(45, "class", "receipt-sub");
                    builder.AddAttribute(46, "style", "text-align:left; margin-bottom:0;");
                    builder.AddContent(47, line.VendorMeta);
                    builder.CloseElement();
                }

                builder.CloseElement();

                builder.OpenElement(48, "div");
                builder.AddAttribute(49, "class", "receipt-money");
                builder.AddContent(50, line.LineTotal.ToString("C"));
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.AddMarkupContent(51, ReceiptDividerMarkup);

            // The discount is worked out here, not read from storage: the sum of stored line
            // totals minus the sale subtotal, rounded to cents. This sum uses the stored LineTotal
            // values without the zero-total fallback that ReceiptLines applies. Example: line
            // totals summing to 25.00 with a subtotal of 22.50 give 2.50, printed as Subtotal
            // $25.00 and Discount -$2.50.
            var itemsTotal = sale.Items.Sum(x => x.LineTotal);
            var discount = Math.Round(itemsTotal - sale.Subtotal, 2, MidpointRounding.AwayFromZero);

            if (discount > 0)
            {
                AddReceiptRow(builder, 52, "Subtotal", itemsTotal.ToString("C"));
                AddReceiptRow(builder, 53, "Discount", "-" + discount.ToString("C"));
            }
            else
            {
                // A zero or negative difference shows only the sale's stored subtotal, with no
                // discount row.
                AddReceiptRow(builder, 54, "Subtotal", sale.Subtotal.ToString("C"));
            }

            AddReceiptRow(builder, 55, "Tax", sale.TaxTotal.ToString("C"));

            // A tip row is added only for a positive tip.
            if (sale.TipAmount > 0)
                AddReceiptRow(builder, 56, "Tip", sale.TipAmount.ToString("C"));

            // The total is the sale's stored total; it is not recomputed from the rows above.
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "receipt-total-row");
            builder.AddMarkupContent(59, "<div>Total</div>");
            builder.OpenElement(60, "div");
            builder.AddContent(61, sale.Total.ToString("C"));
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(62, ReceiptDividerMarkup);

            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "receipt-footer");
            // A blank footer in settings falls back to a default thank-you line.
            builder.AddContent(65, !string.IsNullOrWhiteSpace(settings.ReceiptFooter) ? settings.ReceiptFooter : "Thank you!");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// Each card is its own region, so a caller uses one sequence number per card while the
        /// inner numbers stay fixed.
        /// </summary>
        private static void AddMetricCard(RenderTreeBuilder builder, int sequence, string label, string? value)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rc-metric-card");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "rc-metric-label");
            builder.AddContent(4, label);
            builder.CloseElement();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "rc-metric-value");
            builder.AddContent(7, value);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Label on the left in the muted style, value on the right in the money style. Used for
        /// both text rows and amount rows.
        /// </summary>
        private static void AddReceiptRow(RenderTreeBuilder builder, int sequence, string label, string? value)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "receipt-row");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "receipt-qty");
            builder.AddContent(4, label);
            builder.CloseElement();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "receipt-money");
            builder.AddContent(7, value);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// A centred secondary line under the receipt header, wrapped in its own region like the
        /// other helpers.
        /// </summary>
        private static void AddReceiptSub(RenderTreeBuilder builder, int sequence, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "receipt-sub");
            builder.AddContent(2, text);
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
