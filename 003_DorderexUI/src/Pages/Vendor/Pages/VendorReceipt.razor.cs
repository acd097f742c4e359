/*
 * Loads one completed sale for the signed-in vendor and renders it as a printable receipt,
 * building the Blazor render tree by hand instead of from markup. OnParametersSetAsync clears all
 * state, resolves the vendor portal context (sending the user to login if it is missing), then
 * reads the sale with only this vendor's items, the newest settings row and the workspace through
 * a short-lived DbContext. BuildRenderTree wraps BuildPageContent in VendorPage, and the content
 * shows an error, a not-found note, a missing-settings note or the full receipt, depending on
 * IsLoading, PageError, Sale and Settings. Computed properties derive quantities, subtotal,
 * discount, address lines and grouped receipt rows from the loaded items each time they are read.
 * PrintAsync opens the browser print dialog, and the inline print styles hide everything marked
 * no-print.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Components.Shared;
using Dorderex.UI.Layout.Vendor;
using Dorderex.UI.Services;
using System.Linq.Expressions;

namespace Dorderex.UI.Pages.Vendor.Pages;

/// <summary>
/// Requires an authenticated user; the route only matches when the segment after /vendor/receipt/
/// parses as a long, which is then bound to SaleId.
/// </summary>
[Authorize]
[Layout(typeof(VendorPosLayout))]
[Route("/vendor/receipt/{SaleId:long}")]
public class VendorReceipt : ComponentBase
{
    [Inject] private VendorLoadingState LoadingState { get; set; } = default!;
    [Inject] private PageTitleService TitleService { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    /// <summary>
    /// Supplies the workspace and vendor identity that scope every query in OnParametersSetAsync.
    /// </summary>
    [Inject] private VendorPortalContextService VendorPortalContext { get; set; } = default!;
    /// <summary>
    /// A factory, not a single context, so each load creates its own context and disposes it when
    /// that load ends instead of holding one for the component's lifetime.
    /// </summary>
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;

    /// <summary>
    /// Bound from the route; each change re-runs OnParametersSetAsync, which resets and reloads
    /// everything.
    /// </summary>
    [Parameter] public long SaleId { get; set; }

    /// <summary>
    /// Starts true so the first render, before loading finishes, shows only the hero and none of
    /// the not-found or missing-settings messages, because those branches all require loading to be
    /// over.
    /// </summary>
    private bool IsLoading = true;
    /// <summary>
    /// True only while PrintAsync is running; it disables the Print button and changes its label.
    /// </summary>
    private bool IsPrinting;
    /// <summary>
    /// Holds the innermost exception message from a failed load and takes precedence over every
    /// other state in the content branches.
    /// </summary>
    private string? PageError;
    /// <summary>
    /// Copied from the portal context; used both in the filtered Include and in the settings and
    /// workspace queries.
    /// </summary>
    private int VendorId;
    private Guid WorkspaceId;
    /// <summary>
    /// Fallback label used when the portal context gives no display name.
    /// </summary>
    private string VendorDisplayName = "Vendor";
    /// <summary>
    /// The sale's items, already limited to this vendor and workspace by the query. Every quantity,
    /// subtotal and receipt row is computed from this list, and an empty list keeps printing
    /// disabled.
    /// </summary>
    private List<SaleItem> VendorItems = new();

    /// <summary>
    /// Stays null after loading when the sale is not in this workspace or has none of this vendor's
    /// items, which selects the not-found message.
    /// </summary>
    private Sale? Sale;
    /// <summary>
    /// Newest AppSetting row for the workspace; null selects the missing-settings message even when
    /// the sale loaded.
    /// </summary>
    private AppSetting? Settings;
    /// <summary>
    /// Supplies the logo, the header fallback name and the address lines. It may be null, so every
    /// read uses null-conditional access.
    /// </summary>
    private Workspace? Workspace;

    /// <summary>
    /// Emitted as raw markup at the top of every render. The print media block hides .no-print
    /// elements and strips backgrounds, borders and padding from the wrappers, so only the receipt
    /// box prints, in dark text on white.
    /// </summary>
    private const string ReceiptStyles = """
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

    .pg-hero-top {
        display: flex;
        flex-wrap: wrap;
        justify-content: space-between;
        align-items: center;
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

    .pg-hero-actions {
        display: flex;
        flex-wrap: wrap;
        gap: 10px;
        align-items: center;
        justify-content: flex-end;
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

    .st-divider {
        height: 1px;
        background: rgba(255,255,255,0.12);
        margin: 14px 0;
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

    .rc-metrics {
        display: grid;
        grid-template-columns: repeat(4, minmax(0, 1fr));
        gap: 10px;
        margin-bottom: 14px;
    }

    .rc-metric-card {
        border-radius: 16px;
        border: 1px solid var(--st-border);
        background: rgba(255,255,255,0.05);
        padding: 14px 16px;
        min-width: 0;
    }

    .rc-metric-label {
        font-size: .78rem;
        font-weight: 900;
        color: rgba(234,242,255,.72);
        letter-spacing: .08em;
        text-transform: uppercase;
        margin-bottom: 6px;
    }

    .rc-metric-value {
        font-size: 1.2rem;
        font-weight: 950;
        color: #fff;
        line-height: 1.1;
    }

    .rc-receipt-stage {
        border-radius: 18px;
        border: 1px solid rgba(255,255,255,0.10);
        background: radial-gradient(circle at top right, rgba(56,189,248,0.08), transparent 32%), linear-gradient(180deg, rgba(255,255,255,0.03), rgba(255,255,255,0.02));
        padding: 18px;
    }

    .rc-receipt-stage-top {
        display: flex;
        flex-wrap: wrap;
        justify-content: space-between;
        align-items: center;
        gap: 12px;
        margin-bottom: 14px;
    }

    .rc-receipt-stage-title {
        color: #fff;
        font-weight: 950;
        font-size: 1.02rem;
        margin: 0;
    }

    .rc-receipt-stage-sub {
        color: rgba(234,242,255,.68);
        font-size: .92rem;
        font-weight: 760;
        line-height: 1.4;
        margin-top: 4px;
    }

    .rc-tag {
        display: inline-flex;
        align-items: center;
        gap: 8px;
        padding: 6px 10px;
        border-radius: 999px;
        border: 1px solid rgba(255,255,255,0.16);
        background: rgba(255,255,255,0.06);
        color: rgba(234,242,255,0.92);
        font-weight: 900;
        font-size: .8rem;
        white-space: nowrap;
    }

    .rc-receipt-wrap {
        display: flex;
        justify-content: center;
        align-items: flex-start;
        width: 100%;
        border-radius: 18px;
        background: linear-gradient(180deg, rgba(2,6,23,.72), rgba(15,23,42,.82));
        border: 1px solid rgba(255,255,255,.08);
        padding: 24px 16px;
    }

    .receipt-box {
        width: 380px;
        max-width: 100%;
        background: radial-gradient(circle at top left, rgba(56,189,248,0.08), transparent 45%), rgba(255,255,255,0.02) !important;
        color: var(--st-text) !important;
        border-radius: 16px;
        border: 1px solid rgba(255,255,255,0.12);
        padding: 24px 20px;
        box-shadow: none;
    }

        .receipt-box * {
            color: inherit;
        }

    .receipt-header {
        text-align: center;
        font-weight: 950;
        font-size: 1.05rem;
        letter-spacing: .03em;
        color: #fff !important;
    }

    .receipt-sub {
        text-align: center;
        font-size: .85rem;
        font-weight: 700;
        color: var(--st-muted) !important;
    }

    .receipt-divider {
        border-top: 1px dashed rgba(255,255,255,0.18);
        margin: 12px 0;
    }

    .receipt-row {
        display: flex;
        justify-content: space-between;
        gap: 12px;
        padding: 2px 0;
    }

    .receipt-item {
        font-weight: 900;
        color: #fff !important;
    }

    .receipt-qty,
    .receipt-line-meta {
        color: var(--st-muted) !important;
        font-weight: 700;
    }

    .receipt-money {
        font-weight: 950;
        color: #fff !important;
        white-space: nowrap;
        text-align: right;
    }

    .receipt-total-row {
        display: flex;
        justify-content: space-between;
        font-size: 1.1rem;
        font-weight: 950;
        color: #fff !important;
    }

    .receipt-footer {
        text-align: center;
        font-size: .82rem;
        font-weight: 700;
        color: var(--st-muted) !important;
        margin-top: 6px;
    }

    .receipt-logo {
        display: block;
        margin: 0 auto 12px;
        width: auto;
        max-width: min(68%, 200px);
        max-height: clamp(44px, 10vw, 70px);
        object-fit: contain;
    }

    .receipt-line-meta {
        margin-top: 2px;
        color: #555;
        font-size: .82rem;
        line-height: 1.25;
        font-weight: 700;
    }

    @media (max-width: 980px) {
        .rc-metrics {
            grid-template-columns: repeat(2, minmax(0, 1fr));
        }
    }

    @media (max-width: 767.98px) {
        .pg-hero-copy {
            flex: 1 1 100%;
        }

        .pg-hero-actions {
            width: 100%;
            justify-content: flex-start;
        }

        .rc-metrics {
            grid-template-columns: 1fr;
        }

        .rc-receipt-wrap {
            padding: 14px 8px;
        }

        .receipt-box {
            width: 100%;
            max-width: 100%;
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
        .st-section,
        .rc-receipt-stage,
        .rc-receipt-wrap {
            margin: 0 !important;
            padding: 0 !important;
            background: transparent !important;
            border: 0 !important;
            box-shadow: none !important;
        }

        .receipt-box {
            background: #fff !important;
            color: #111 !important;
            border: 0 !important;
            box-shadow: none !important;
        }

        .receipt-divider {
            border-top: 1px dashed #999 !important;
        }

        .receipt-item,
        .receipt-money,
        .receipt-total-row {
            color: #000 !important;
        }

        .receipt-qty,
        .receipt-line-meta,
        .receipt-sub,
        .receipt-footer {
            color: #333 !important;
        }
    }

    /* =========================================================
       Public Vendor Page Style Fix
       Use on: discounts, lookup, receipt, receipts
       ========================================================= */

    .db-shell,
    .vendor-public-page,
    .st-card,
    .st-section,
    .vd-panel,
    .vd-stat,
    .st-vendor-storebar,
    .rc-metric-card,
    .rc-receipt-stage,
    .receipt-box {
        color: rgba(234,242,255,.92);
    }

    /* Main surfaces */
    .st-card,
    .st-section,
    .vd-panel,
    .vd-stat,
    .st-vendor-storebar,
    .rc-metric-card,
    .rc-receipt-stage,
    .receipt-box,
    .vendor-lookup-help-card,
    .vendor-lookup-price-card,
    .vendor-lookup-stat {
        background: linear-gradient(180deg, rgba(15,23,42,.98), rgba(15,23,42,.94)) !important;
        border: 1px solid rgba(148,163,184,.22) !important;
        box-shadow: 0 18px 42px rgba(0,0,0,.22);
    }

    /* Primary text */
    .st-title,
    .st-modal-title,
    .vd-panel-title,
    .vd-stat-value,
    .vd-name,
    .vd-value,
    .vendor-lookup-product-name,
    .vendor-lookup-help-title,
    .vendor-lookup-price,
    .vendor-lookup-stat-value,
    .vendor-lookup-empty-title,
    .rc-metric-value,
    .rc-receipt-stage-title,
    .receipt-header,
    .receipt-item,
    .receipt-money,
    .receipt-total-row,
    .fw-bold,
    .fw-semibold,
    strong {
        color: #ffffff !important;
    }

    /* Muted/sub text */
    .st-muted,
    .st-help,
    .st-modal-subtitle,
    .vd-sub,
    .vd-muted,
    .vd-panel-sub,
    .vendor-lookup-help-sub,
    .vendor-lookup-empty-sub,
    .vendor-lookup-price-label,
    .vendor-lookup-stat-label,
    .rc-metric-label,
    .rc-receipt-stage-sub,
    .pg-sub,
    .pg-meta-text,
    .receipt-sub,
    .receipt-qty,
    .receipt-line-meta,
    .receipt-footer {
        color: rgba(203,213,225,.78) !important;
    }

    /* Buttons */
    .st-btn-primary {
        background: linear-gradient(135deg, #2563eb, #0891b2) !important;
        border-color: rgba(125,211,252,.55) !important;
        color: #ffffff !important;
    }

    .st-btn-outline {
        background: rgba(15,23,42,.76) !important;
        border: 1px solid rgba(125,211,252,.36) !important;
        color: rgba(224,242,254,.95) !important;
    }

        .st-btn-outline:hover {
            background: rgba(56,189,248,.14) !important;
            border-color: rgba(125,211,252,.62) !important;
            color: #ffffff !important;
        }

    /* Inputs */
    .st-input,
    .st-select,
    .form-control,
    .form-select {
        background: rgba(15,23,42,.94) !important;
        border: 1px solid rgba(148,163,184,.28) !important;
        color: rgba(248,250,252,.96) !important;
    }

        .st-input::placeholder,
        .form-control::placeholder {
            color: rgba(203,213,225,.58) !important;
        }

        .form-select option,
        .st-select option {
            background: #0f172a;
            color: #f8fafc;
        }

    .st-label,
    label {
        color: rgba(226,232,240,.90) !important;
        font-weight: 850;
    }

    /* Tables */
    table,
    .table {
        --bs-table-bg: transparent;
        --bs-table-color: rgba(234,242,255,.92);
        --bs-table-border-color: rgba(148,163,184,.20);
        --bs-table-striped-bg: rgba(255,255,255,.035);
        --bs-table-hover-bg: rgba(56,189,248,.08);
        color: rgba(234,242,255,.92) !important;
    }

    thead th {
        background: rgba(30,41,59,.98) !important;
        color: rgba(226,232,240,.94) !important;
        border-bottom: 1px solid rgba(148,163,184,.26) !important;
        font-weight: 900;
    }

    tbody td {
        color: rgba(234,242,255,.90) !important;
        border-top: 1px solid rgba(148,163,184,.16) !important;
    }

    tbody tr:hover td {
        background: rgba(56,189,248,.07) !important;
    }

    /* Badges / pills */
    .st-badge,
    .vd-badge,
    .rc-tag,
    .st-vendor-storebar-pill,
    .vendor-lookup-code-pill,
    .vendor-lookup-enter-pill {
        color: rgba(248,250,252,.94) !important;
        border: 1px solid rgba(148,163,184,.24) !important;
        background: rgba(15,23,42,.76) !important;
    }

    .st-badge-ok,
    .vd-badge-active {
        background: rgba(34,197,94,.16) !important;
        border-color: rgba(134,239,172,.32) !important;
        color: rgba(220,252,231,.96) !important;
    }

    .st-badge-warn {
        background: rgba(245,158,11,.16) !important;
        border-color: rgba(251,191,36,.36) !important;
        color: rgba(254,243,199,.96) !important;
    }

    .st-badge-danger,
    .vd-alert.bad {
        background: rgba(239,68,68,.16) !important;
        border-color: rgba(252,165,165,.36) !important;
        color: rgba(254,226,226,.96) !important;
    }

    /* Empty and alert states */
    .st-empty,
    .vd-empty,
    .vendor-lookup-empty {
        background: rgba(15,23,42,.76) !important;
        border: 1px dashed rgba(148,163,184,.32) !important;
        color: rgba(203,213,225,.82) !important;
    }

    /* Modal */
    .st-modal {
        background: linear-gradient(180deg, rgba(15,23,42,.99), rgba(15,23,42,.96)) !important;
        border: 1px solid rgba(148,163,184,.24) !important;
        color: rgba(234,242,255,.92) !important;
    }

    .st-modal-header,
    .st-modal-footer {
        border-color: rgba(148,163,184,.18) !important;
    }

    /* Bootstrap overrides */
    .text-dark {
        color: rgba(248,250,252,.94) !important;
    }

    .text-muted {
        color: rgba(203,213,225,.76) !important;
    }
</style>
""";

    /// <summary>
    /// Gates both the button's disabled state and the guard at the top of PrintAsync: loading must
    /// be done, no print in progress, sale and settings present, and at least one vendor item.
    /// </summary>
    private bool IsReadyToPrint =>
        !IsLoading &&
        !IsPrinting &&
        Sale != null &&
        Settings != null &&
        VendorItems.Count > 0;

    /// <summary>
    /// The current-time fallback only matters when read with no sale. The content reads it only
    /// when Sale is non-null.
    /// </summary>
    private DateTime SaleUtc => Sale?.SaleUtc ?? DateTime.UtcNow;

    /// <summary>
    /// SpecifyKind relabels the stored ticks as UTC without shifting them, so ToLocalTime always
    /// converts into the local zone of the process running the component, whatever Kind the value
    /// came back with.
    /// </summary>
    private DateTime SaleLocal =>
        DateTime.SpecifyKind(SaleUtc, DateTimeKind.Utc).ToLocalTime();

    /// <summary>
    /// Items with zero or negative quantity count as one. Example: quantities 2, 0 and 3 give 2 + 1
    /// + 3 = 6.
    /// </summary>
    private int VendorItemQty =>
        VendorItems.Sum(x => x.Quantity > 0 ? x.Quantity : 1);

    /// <summary>
    /// Uses the stored line total when it is positive, otherwise unit price times quantity with the
    /// same one-minimum rule. Example: a line total of 0 with unit price 4.50 and quantity 2
    /// contributes 9.00.
    /// </summary>
    private decimal RawVendorSubtotal =>
        VendorItems.Sum(x => x.LineTotal > 0
            ? x.LineTotal
            : x.UnitPrice * (x.Quantity > 0 ? x.Quantity : 1));

    /// <summary>
    /// Sale.Subtotal is the sale's own stored subtotal, not a sum of the filtered items; it falls
    /// back to the raw vendor sum only when no sale is loaded.
    /// </summary>
    private decimal SaleSubtotal => Sale?.Subtotal ?? RawVendorSubtotal;

    /// <summary>
    /// The discount is the gap between the summed vendor lines and the stored subtotal, clamped at
    /// zero. Example: raw 50.00 and sale subtotal 45.00 give 5.00. If the stored subtotal is equal
    /// or higher, the result is 0 and the discount row is hidden.
    /// </summary>
    private decimal VendorDiscountAmount =>
        Math.Max(0m, RawVendorSubtotal - SaleSubtotal);

    private decimal VendorSubtotal => SaleSubtotal;

    /// <summary>
    /// CleanLine turns null into an empty string and trims it, so the IsNullOrWhiteSpace checks in
    /// the content decide whether each address row appears.
    /// </summary>
    private string ReceiptBusinessLine1 => CleanLine(Workspace?.AddressLine1);
    private string ReceiptBusinessLine2 => CleanLine(Workspace?.AddressLine2);

    /// <summary>
    /// Joins the city/state/zip text and the phone with a bullet, leaving out whichever part is
    /// blank. Example: city Riverton, state NV, zip 12345 and phone 555-0100 give "Riverton, NV
    /// 12345 • 555-0100"; with no phone, only "Riverton, NV 12345".
    /// </summary>
    private string ReceiptBusinessLine3
    {
        get
        {
            var city = CleanLine(Workspace?.City);
            var state = CleanLine(Workspace?.State);
            var zip = CleanLine(Workspace?.PostalCode);
            var phone = CleanLine(Workspace?.Phone);

            var cityState = BuildCityStateZip(city, state, zip);
            var lines = new List<string>();

            if (!string.IsNullOrWhiteSpace(cityState))
                lines.Add(cityState);

            if (!string.IsNullOrWhiteSpace(phone))
                lines.Add(phone);

            // Returns an empty string when both parts are blank, which suppresses the third
            // address row on the receipt.
            return string.Join(" • ", lines);
        }
    }

    /// <summary>
    /// One printed receipt row after grouping; Meta stays null when the group has no location code,
    /// lookup code or manual flag.
    /// </summary>
    private sealed class ReceiptLineVm
    {
        public string Name { get; set; } = "";
        public int Qty { get; set; }
        public decimal LineTotal { get; set; }
        public string? Meta { get; set; }
    }

    /// <summary>
    /// Groups items that share name, barcode, unit price, location, lookup code and manual flag, so
    /// repeats of the same product merge into one row. Items with the same name but a different
    /// price or location stay separate rows. Rows are sorted by name with the default string
    /// comparer, and the whole list is rebuilt on every read.
    /// </summary>
    private List<ReceiptLineVm> ReceiptLines =>
        VendorItems
            .GroupBy(i => new
            {
                i.NameSnapshot,
                i.BarcodeSnapshot,
                i.UnitPrice,
                i.LocationId,
                i.LookupCodeSnapshot,
                i.IsManualVendorItem
            })
            .Select(g =>
            {
                // Uses the same quantity and total rules as VendorItemQty and RawVendorSubtotal.
                // Each item lands in exactly one group, so the row totals add up to the Subtotal
                // printed below them.
                var qty = g.Sum(x => x.Quantity > 0 ? x.Quantity : 1);
                var lineTotal = g.Sum(x => x.LineTotal > 0
                    ? x.LineTotal
                    : x.UnitPrice * (x.Quantity > 0 ? x.Quantity : 1));

                // Takes the first non-blank location code in the group. Location was loaded
                // through ThenInclude, and because LocationId is part of the key, the items in a
                // group point at the same location.
                var locationText = g
                    .Where(x => x.Location != null && !string.IsNullOrWhiteSpace(x.Location.LocationCode))
                    .Select(x => x.Location!.LocationCode)
                    .FirstOrDefault();

                // Meta parts keep a fixed order: location code, lookup code, then the manual
                // marker. Example: location A3, lookup 1042 and manual flag give "A3 • 1042 •
                // Manual vendor item".
                var meta = new List<string>();

                if (!string.IsNullOrWhiteSpace(locationText))
                    meta.Add(locationText!);

                if (!string.IsNullOrWhiteSpace(g.Key.LookupCodeSnapshot))
                    meta.Add(g.Key.LookupCodeSnapshot!);

                if (g.Key.IsManualVendorItem)
                    meta.Add("Manual vendor item");

                return new ReceiptLineVm
                {
                    Name = g.Key.NameSnapshot,
                    Qty = qty,
                    LineTotal = lineTotal,
                    Meta = meta.Count == 0 ? null : string.Join(" • ", meta)
                };
            })
            .OrderBy(x => x.Name)
            .ToList();

    /// <summary>
    /// Every sequence number is a literal tied to its call site so the renderer can match frames
    /// between renders. Computed or reordered numbers would break that diffing, and numbers
    /// repeating inside loops is expected.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // PageTitle sets the browser document title from its child content.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Vendor Receipt | Dorderex")));
        builder.CloseComponent();

        builder.AddMarkupContent(3, "\r\n\r\n");
        // A plain style element is not scoped to this component, so these rules apply to the whole
        // document while the page is shown.
        builder.AddMarkupContent(4, ReceiptStyles);

        builder.OpenComponent<VendorPage>(5);
        // The title and subtitle are left empty because this page draws its own hero section.
        builder.AddComponentParameter(6, "PublicMode", true);
        builder.AddComponentParameter(7, "Title", "");
        builder.AddComponentParameter(8, "Subtitle", "");
        // Passed as a delegate, so BuildPageContent runs when VendorPage renders its child content
        // and reads this component's fields at that time.
        builder.AddAttribute(9, "ChildContent", (RenderFragment)BuildPageContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Always renders the hero first; the branch chain after it picks exactly one of error, not
    /// found, missing settings or the full receipt, and renders nothing further while loading.
    /// </summary>
    private void BuildPageContent(RenderTreeBuilder content)
    {
        content.OpenElement(10, "div");
        content.AddAttribute(11, "class", "vendor-public-page");

        content.OpenElement(12, "section");
        // The hero carries no-print, so the buttons and sale summary are hidden when printing.
        content.AddAttribute(13, "class", "pg-section pg-hero no-print");

        content.OpenElement(14, "div");
        content.AddAttribute(15, "class", "pg-hero-top");
        content.AddMarkupContent(16, "<div class=\"pg-hero-copy\"><p class=\"pg-sub\">\r\n                            Review the completed vendor POS sale and print a receipt without leaving checkout.\n                        </p></div>\r\n\r\n                    ");

        content.OpenElement(17, "div");
        content.AddAttribute(18, "class", "pg-hero-actions");

        content.OpenElement(19, "button");
        content.AddAttribute(20, "class", "st-btn st-btn-outline");
        // Creating the callback with this as receiver makes the component re-render after the
        // handler starts awaiting and again when it completes, which is what shows the Printing...
        // state.
        content.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PrintAsync));
        // A false value makes Blazor leave the disabled attribute out, so the button is enabled
        // only when IsReadyToPrint is true.
        content.AddAttribute(22, "disabled", !IsReadyToPrint);
        content.AddMarkupContent(23, "<i class=\"bi bi-printer me-2\"></i>\r\n                            ");
        content.AddContent(24, IsPrinting ? "Printing..." : "Print");
        content.CloseElement();

        content.AddMarkupContent(25, "\r\n\r\n                        ");
        content.AddMarkupContent(26, "<a class=\"st-btn st-btn-primary\" href=\"/vendor/pos\"><i class=\"bi bi-plus-circle me-2\"></i>\n                            New Sale\n                        </a>");
        content.CloseElement();
        content.CloseElement();

        content.AddMarkupContent(27, "\r\n\r\n                ");

        content.OpenElement(28, "div");
        content.AddAttribute(29, "class", "pg-hero-meta");
        // The summary line appears only once a sale has loaded, so it is absent during loading and
        // on the not-found and error states.
        if (Sale != null)
        {
            content.OpenElement(30, "div");
            content.AddAttribute(31, "class", "pg-meta-text");
            content.AddMarkupContent(32, "\r\n                            Sale ");
            content.OpenElement(33, "strong");
            content.AddContent(34, "#");
            content.AddContent(35, Sale.SaleNumber);
            content.CloseElement();
            content.AddMarkupContent(36, " • ");
            // Month names and the AM/PM designator come from the current culture.
            content.AddContent(37, SaleLocal.ToString("MMM d, yyyy • h:mm tt"));
            content.AddMarkupContent(38, " • ");
            content.AddContent(39, PaymentLabel(Sale));
            content.CloseElement();
        }
        content.CloseElement();
        content.CloseElement();

        // The error check comes first, so a failed load never falls through to the not-found text,
        // even though Sale is null in both cases.
        if (!string.IsNullOrWhiteSpace(PageError))
        {
            content.OpenElement(40, "div");
            content.AddAttribute(41, "class", "st-error");
            content.AddContent(42, PageError);
            content.CloseElement();
        }
        else if (!IsLoading && Sale == null)
        {
            // Echoes the requested id so the user can see which sale failed to match this
            // workspace and vendor.
            content.OpenElement(43, "div");
            content.AddAttribute(44, "class", "st-empty");
            content.AddMarkupContent(45, "\r\n                    Vendor receipt not found for sale ID ");
            content.AddContent(46, SaleId);
            content.AddMarkupContent(47, ".\r\n                ");
            content.CloseElement();
        }
        else if (!IsLoading && Settings == null)
        {
            // The receipt needs settings for its header and footer text, so a missing settings row
            // blocks the whole receipt even when the sale itself loaded.
            content.AddMarkupContent(48, "<div class=\"st-empty\">\r\n                    Receipt settings are missing for this workspace.\r\n                </div>");
        }
        else if (!IsLoading)
        {
            // Reaching this branch means both Sale and Settings are non-null, because the earlier
            // branches caught each null case once loading was over.
            var sale = Sale!;
            var settings = Settings!;

            content.OpenElement(49, "div");
            content.AddAttribute(50, "class", "rc-metrics no-print");

            content.OpenElement(51, "div");
            content.AddAttribute(52, "class", "rc-metric-card");
            content.AddMarkupContent(53, "<div class=\"rc-metric-label\">Sale Number</div>\r\n                        ");
            content.OpenElement(54, "div");
            content.AddAttribute(55, "class", "rc-metric-value");
            content.AddContent(56, "#");
            content.AddContent(57, sale.SaleNumber);
            content.CloseElement();
            content.CloseElement();

            content.AddMarkupContent(58, "\r\n\r\n                    ");

            content.OpenElement(59, "div");
            content.AddAttribute(60, "class", "rc-metric-card");
            content.AddMarkupContent(61, "<div class=\"rc-metric-label\">Vendor</div>\r\n                        ");
            content.OpenElement(62, "div");
            content.AddAttribute(63, "class", "rc-metric-value");
            content.AddContent(64, VendorDisplayName);
            content.CloseElement();
            content.CloseElement();

            content.AddMarkupContent(65, "\r\n\r\n                    ");

            content.OpenElement(66, "div");
            content.AddAttribute(67, "class", "rc-metric-card");
            content.AddMarkupContent(68, "<div class=\"rc-metric-label\">Items</div>\r\n                        ");
            content.OpenElement(69, "div");
            content.AddAttribute(70, "class", "rc-metric-value");
            content.AddContent(71, VendorItemQty);
            content.CloseElement();
            content.CloseElement();

            content.AddMarkupContent(72, "\r\n\r\n                    ");

            content.OpenElement(73, "div");
            content.AddAttribute(74, "class", "rc-metric-card");
            content.AddMarkupContent(75, "<div class=\"rc-metric-label\">Receipt Total</div>\r\n                        ");
            content.OpenElement(76, "div");
            content.AddAttribute(77, "class", "rc-metric-value");
            // Shows the sale's stored total rather than anything recomputed from the vendor items.
            content.AddContent(78, sale.Total.ToString("C"));
            content.CloseElement();
            content.CloseElement();

            content.CloseElement();

            content.AddMarkupContent(79, "<div class=\"st-divider no-print\"></div>");

            content.OpenElement(80, "div");
            content.AddAttribute(81, "class", "st-section rc-receipt-stage");
            content.AddMarkupContent(82, "<div class=\"rc-receipt-stage-top no-print\"><div><div class=\"rc-receipt-stage-title\">Vendor Receipt Preview</div>\r\n                            <div class=\"rc-receipt-stage-sub\">\r\n                                This receipt shows the completed vendor POS sale with discount, tax, tip, and final total.\r\n                            </div></div>\r\n\r\n                        <div class=\"rc-tag\"><i class=\"bi bi-check-circle\"></i>\r\n                            Ready to print\r\n                        </div></div>\r\n\r\n                    ");

            content.OpenElement(83, "div");
            content.AddAttribute(84, "class", "rc-receipt-wrap");

            content.OpenElement(85, "div");
            content.AddAttribute(86, "class", "receipt-box");

            // The logo appears only when the workspace has a non-blank LogoUrl, which is used as
            // the image source unchanged.
            if (!string.IsNullOrWhiteSpace(Workspace?.LogoUrl))
            {
                content.OpenElement(87, "img");
                content.AddAttribute(88, "src", Workspace!.LogoUrl);
                content.AddAttribute(89, "alt", "Business logo");
                content.AddAttribute(90, "class", "receipt-logo");
                content.CloseElement();
            }

            content.OpenElement(91, "div");
            content.AddAttribute(92, "class", "receipt-header");
            // Prefers the configured receipt header and falls back to the workspace name; when
            // both are missing, null content renders nothing.
            content.AddContent(93, !string.IsNullOrWhiteSpace(settings.ReceiptHeader) ? settings.ReceiptHeader : Workspace?.Name);
            content.CloseElement();

            // Each business line renders only when it is non-blank after trimming, so a workspace
            // with no address shows just the header.
            if (!string.IsNullOrWhiteSpace(ReceiptBusinessLine1))
            {
                content.OpenElement(94, "div");
                content.AddAttribute(95, "class", "receipt-sub");
                content.AddContent(96, ReceiptBusinessLine1);
                content.CloseElement();
            }

            if (!string.IsNullOrWhiteSpace(ReceiptBusinessLine2))
            {
                content.OpenElement(97, "div");
                content.AddAttribute(98, "class", "receipt-sub");
                content.AddContent(99, ReceiptBusinessLine2);
                content.CloseElement();
            }

            if (!string.IsNullOrWhiteSpace(ReceiptBusinessLine3))
            {
                content.OpenElement(100, "div");
                content.AddAttribute(101, "class", "receipt-sub");
                content.AddContent(102, ReceiptBusinessLine3);
                content.CloseElement();
            }

            content.OpenElement(103, "div");
            content.AddAttribute(104, "class", "receipt-sub");
            content.AddContent(105, SaleLocal.ToString("MMM d, yyyy • h:mm tt"));
            content.CloseElement();

            content.AddMarkupContent(106, "\r\n                            ");

            content.OpenElement(107, "div");
            content.AddAttribute(108, "class", "receipt-sub");
            content.AddContent(109, "Vendor: ");
            content.AddContent(110, VendorDisplayName);
            content.CloseElement();

            content.AddMarkupContent(111, "\r\n\r\n                            <div class=\"receipt-divider\"></div>\r\n\r\n                            ");

            content.OpenElement(112, "div");
            content.AddAttribute(113, "class", "receipt-row");
            content.AddMarkupContent(114, "<div class=\"receipt-qty\">Transaction</div>\r\n                                ");
            content.OpenElement(115, "div");
            content.AddAttribute(116, "class", "receipt-money");
            content.AddContent(117, sale.SaleNumber);
            content.CloseElement();
            content.CloseElement();

            content.AddMarkupContent(118, "\r\n\r\n                            ");

            content.OpenElement(119, "div");
            content.AddAttribute(120, "class", "receipt-row");
            content.AddMarkupContent(121, "<div class=\"receipt-qty\">Payment</div>\n                                ");
            content.OpenElement(122, "div");
            content.AddAttribute(123, "class", "receipt-money");
            content.AddContent(124, PaymentLabel(sale));
            content.CloseElement();
            content.CloseElement();

            // The reference row appears only when the sale records an external payment reference.
            if (!string.IsNullOrWhiteSpace(sale.ExternalPaymentReference))
            {
                content.OpenElement(125, "div");
                content.AddAttribute(126, "class", "receipt-row");
                content.AddMarkupContent(127, "<div class=\"receipt-qty\">Reference</div>\n                                    ");
                content.OpenElement(128, "div");
                content.AddAttribute(129, "class", "receipt-money");
                content.AddContent(130, sale.ExternalPaymentReference);
                content.CloseElement();
                content.CloseElement();
            }

            // The per-payment breakdown appears only for split payments, matching the "Split"
            // label from PaymentLabel. Ordering by Id keeps the rows in a stable order across
            // renders.
            if (sale.Payments.Count > 1)
            {
                foreach (var payment in sale.Payments.OrderBy(x => x.Id))
                {
                    content.OpenElement(131, "div");
                    content.AddAttribute(132, "class", "receipt-row");
                    content.OpenElement(133, "div");
                    content.AddAttribute(134, "class", "receipt-qty");
                    content.AddContent(135, payment.PaymentType);
                    content.CloseElement();
                    content.AddMarkupContent(136, "\n                                        ");
                    content.OpenElement(137, "div");
                    content.AddAttribute(138, "class", "receipt-money");
                    content.AddContent(139, payment.Amount.ToString("C"));
                    content.CloseElement();
                    content.CloseElement();
                }
            }

            content.AddMarkupContent(140, "<div class=\"receipt-divider\"></div>");

            // Reading ReceiptLines here runs the full grouping once, and the loop then enumerates
            // that one list.
            foreach (var line in ReceiptLines)
            {
                content.OpenElement(141, "div");
                content.AddAttribute(142, "class", "receipt-row");

                content.OpenElement(143, "div");
                content.AddAttribute(144, "style", "min-width:0;");
                content.OpenElement(145, "span");
                content.AddAttribute(146, "class", "receipt-item");
                content.AddContent(147, line.Name);
                content.CloseElement();
                content.AddMarkupContent(148, "\r\n                                        ");
                content.OpenElement(149, "span");
                content.AddAttribute(150, "class", "receipt-qty");
                content.AddContent(151, " x ");
                content.AddContent(152, line.Qty);
                content.CloseElement();

                if (!string.IsNullOrWhiteSpace(line.Meta))
                {
                    content.OpenElement(153, "div");
                    content.AddAttribute(154, "class", "receipt-line-meta");
                    content.AddContent(155, line.Meta);
                    content.CloseElement();
                }
                content.CloseElement();

                content.AddMarkupContent(156, "\r\n\r\n                                    ");

                content.OpenElement(157, "div");
                content.AddAttribute(158, "class", "receipt-money");
                content.AddContent(159, line.LineTotal.ToString("C"));
                content.CloseElement();

                content.CloseElement();
            }

            content.AddMarkupContent(160, "<div class=\"receipt-divider\"></div>\r\n\r\n                            ");

            content.OpenElement(161, "div");
            content.AddAttribute(162, "class", "receipt-row");
            content.AddMarkupContent(163, "<div class=\"receipt-qty\">Subtotal</div>\r\n                                ");
            content.OpenElement(164, "div");
            content.AddAttribute(165, "class", "receipt-money");
            // Subtotal shows the summed vendor lines before discount. The discount row then
            // accounts for the gap to the sale's stored subtotal, while tax, tip and total come
            // straight from the sale.
            content.AddContent(166, RawVendorSubtotal.ToString("C"));
            content.CloseElement();
            content.CloseElement();

            // The discount row is left out when the computed discount is zero.
            if (VendorDiscountAmount > 0m)
            {
                content.OpenElement(167, "div");
                content.AddAttribute(168, "class", "receipt-row");
                content.AddMarkupContent(169, "<div class=\"receipt-qty\">Discount</div>\r\n                                    ");
                content.OpenElement(170, "div");
                content.AddAttribute(171, "class", "receipt-money");
                content.AddContent(172, "-");
                content.AddContent(173, VendorDiscountAmount.ToString("C"));
                content.CloseElement();
                content.CloseElement();
            }

            content.OpenElement(174, "div");
            content.AddAttribute(175, "class", "receipt-row");
            content.AddMarkupContent(176, "<div class=\"receipt-qty\">Tax</div>\r\n                                ");
            content.OpenElement(177, "div");
            content.AddAttribute(178, "class", "receipt-money");
            content.AddContent(179, sale.TaxTotal.ToString("C"));
            content.CloseElement();
            content.CloseElement();

            // The tip row is left out unless the sale has a positive tip.
            if (sale.TipAmount > 0m)
            {
                content.OpenElement(180, "div");
                content.AddAttribute(181, "class", "receipt-row");
                content.AddMarkupContent(182, "<div class=\"receipt-qty\">Tip</div>\r\n                                    ");
                content.OpenElement(183, "div");
                content.AddAttribute(184, "class", "receipt-money");
                content.AddContent(185, sale.TipAmount.ToString("C"));
                content.CloseElement();
                content.CloseElement();
            }

            content.OpenElement(186, "div");
            content.AddAttribute(187, "class", "receipt-total-row");
            content.AddMarkupContent(188, "<div>Total</div>\r\n                                ");
            content.OpenElement(189, "div");
            content.AddContent(190, sale.Total.ToString("C"));
            content.CloseElement();
            content.CloseElement();

            content.AddMarkupContent(191, "\r\n\r\n                            <div class=\"receipt-divider\"></div>\r\n\r\n                            ");

            content.OpenElement(192, "div");
            content.AddAttribute(193, "class", "receipt-footer");
            // Falls back to a fixed thank-you line when the settings footer is blank.
            content.AddContent(194, !string.IsNullOrWhiteSpace(settings.ReceiptFooter) ? settings.ReceiptFooter : "Thank you!");
            content.CloseElement();

            // These three closes end the receipt box, the receipt wrapper and the receipt stage,
            // in that order.
            content.CloseElement();
            content.CloseElement();
            content.CloseElement();
        }

        // Closes the outer vendor-public-page div opened at the start of the content.
        content.CloseElement();
    }

    /// <summary>
    /// Runs on first load and again whenever SaleId changes. Everything is cleared first so data
    /// from a previous sale is never shown while the new one loads.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        IsLoading = true;
        PageError = null;
        Sale = null;
        Settings = null;
        Workspace = null;
        VendorItems = new();

        try
        {
            var portal = await VendorPortalContext.GetCurrentAsync();

            // A missing context, an empty workspace id or a non-positive vendor id forces a full
            // page load of the login route. The early return still passes through finally, so
            // IsLoading becomes false.
            if (portal == null || portal.WorkspaceId == Guid.Empty || portal.VendorId <= 0)
            {
                Nav.NavigateTo("/vendor/login", forceLoad: true);
                return;
            }

            WorkspaceId = portal.WorkspaceId;
            VendorId = portal.VendorId;
            VendorDisplayName = string.IsNullOrWhiteSpace(portal.VendorDisplayName)
                ? "Vendor"
                : portal.VendorDisplayName!;

            // The context is disposed when the method leaves this scope, and every query uses
            // AsNoTracking because the page only reads.
            await using var db = await DbFactory.CreateDbContextAsync();

            // The filtered Include loads only the items belonging to this workspace and vendor,
            // while Payments are loaded unfiltered. The sale itself must also match the workspace,
            // so an id from another workspace returns null.
            var sale = await db.Sales
                .AsNoTracking()
                .Include(s => s.Payments)
                .Include(s => s.Items.Where(i => i.WorkspaceId == WorkspaceId && i.VendorId == VendorId))
                    .ThenInclude(i => i.Location)
                .FirstOrDefaultAsync(s => s.Id == SaleId && s.WorkspaceId == WorkspaceId);

            Sale = sale;

            // A sale with none of this vendor's items is treated the same as a missing sale, so
            // the not-found message shows.
            if (Sale == null || Sale.Items.Count == 0)
            {
                Sale = null;
                return;
            }

            VendorItems = Sale.Items.ToList();

            // Several settings rows can exist for a workspace; the one with the latest UpdatedUtc
            // wins.
            var settings = await db.AppSettings
                .AsNoTracking()
                .Where(x => x.WorkspaceId == WorkspaceId)
                .OrderByDescending(x => x.UpdatedUtc)
                .FirstOrDefaultAsync();

            Settings = settings;

            // A missing workspace row does not stop the receipt; it just renders without logo,
            // fallback name or address lines.
            var ws = await db.Workspaces
                .AsNoTracking()
                .FirstOrDefaultAsync(w => w.Id == WorkspaceId);

            Workspace = ws;
        }
        catch (Exception ex)
        {
            // GetBaseException reaches the innermost exception, so the user sees its message
            // rather than an outer wrapper's.
            PageError = ex.GetBaseException().Message;
        }
        finally
        {
            // Runs on every exit path, including the early returns for missing context and missing
            // sale.
            IsLoading = false;
        }
    }

    /// <summary>
    /// Marks printing in progress, yields so the UI can update, then asks the browser to print.
    /// </summary>
    private async Task PrintAsync()
    {
        // Repeats the button's condition, so a click that arrives after the state has changed does
        // nothing.
        if (!IsReadyToPrint)
            return;

        IsPrinting = true;

        try
        {
            // Yielding lets the event's first re-render show Printing... and disable the button
            // before the print dialog blocks the page.
            await Task.Yield();
            await JS.InvokeVoidAsync("window.print");
        }
        finally
        {
            // Clears the flag even when the interop call throws; the exception still propagates to
            // the caller.
            IsPrinting = false;
        }
    }

    private static string CleanLine(string? s)
    {
        s = (s ?? "").Trim();
        return s;
    }

    /// <summary>
    /// Builds the city/state/zip text from already-trimmed parts. With all three blank it returns
    /// an empty string, and the zip is appended with a single space only when present.
    /// </summary>
    private static string BuildCityStateZip(string city, string state, string zip)
    {
        if (string.IsNullOrWhiteSpace(city) &&
            string.IsNullOrWhiteSpace(state) &&
            string.IsNullOrWhiteSpace(zip))
            return "";

        // City and state together get a comma: "Riverton", "NV", "12345" gives "Riverton, NV
        // 12345", and without a zip it gives "Riverton, NV".
        if (!string.IsNullOrWhiteSpace(city) && !string.IsNullOrWhiteSpace(state))
            return $"{city}, {state}{(string.IsNullOrWhiteSpace(zip) ? "" : " " + zip)}";

        // City without state drops the comma: "Riverton" and "12345" give "Riverton 12345".
        if (!string.IsNullOrWhiteSpace(city))
            return $"{city}{(string.IsNullOrWhiteSpace(zip) ? "" : " " + zip)}";

        // State without city: "NV" and "12345" give "NV 12345".
        if (!string.IsNullOrWhiteSpace(state))
            return $"{state}{(string.IsNullOrWhiteSpace(zip) ? "" : " " + zip)}";

        // Only the zip can be non-blank here, because the all-blank case returned earlier.
        return zip;
    }

    /// <summary>
    /// Picks the payment label in order of precedence: "Split" for more than one payment, then the
    /// formatted provider, then the first payment's type, the sale's PaymentMethod, and finally the
    /// sale's PaymentType.
    /// </summary>
    private static string PaymentLabel(Sale sale)
    {
        // When Payments is null the lifted comparison is false, so the check falls through to the
        // provider.
        if (sale.Payments?.Count > 1)
            return "Split";

        if (!string.IsNullOrWhiteSpace(sale.PaymentProvider))
            return FormatPaymentProvider(sale.PaymentProvider);

        // With no payments, FirstOrDefault yields null and the chain falls to PaymentMethod, then
        // to the sale's PaymentType.
        return sale.Payments?.FirstOrDefault()?.PaymentType.ToString()
            ?? sale.PaymentMethod
            ?? sale.PaymentType.ToString();
    }

    /// <summary>
    /// Trims the provider and spaces out two known names; the match is exact and case-sensitive,
    /// and any other value comes back trimmed but otherwise unchanged.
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
}
