/*
 * Renders a vendor report for the signed-in user's workspace, totalling each vendor's sales,
 * commission, rent and net payout over a chosen local date range. The range is held in FromDate,
 * ToDate and _range. It is seeded from the query string on first load, changed by the preset
 * buttons or the date inputs, and written back to the URL by UpdateUrl. LoadAsync resolves the
 * workspace, queries vendors and sale items through a fresh DbContext, aggregates them in memory
 * into Rows, and records failures in PageError. BuildRenderTree reads Rows, IsLoading and the
 * message fields on every render, and each user action wraps its work in the shared
 * VendorLoadingState overlay.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Dorderex.Data;
using Dorderex.UI.Components.Shared;
using Dorderex.UI.Layout.Owner;
using Dorderex.UI.Services;
using System.Globalization;
using System.Security.Claims;

namespace Dorderex.UI.Pages.Owner.Reports;


/// <summary>
/// The page requires an authenticated user, renders inside the owner layout at a fixed route, and
/// uses interactive server rendering through the nested attribute below, so click and change
/// handlers run on the server.
/// </summary>
[Authorize]
[Layout(typeof(OwnerPortalLayout))]
[Route("/owner/reports/vendors")]
[ReportsVendors.InteractiveServerMode]
public class ReportsVendors : ComponentBase
{
    // Services
    [Inject] private NavigationManager Nav { get; set; } = default!;
    /// <summary>
    /// Supplies the current user's claims. GetWorkspaceIdAsync reads the NameIdentifier claim from
    /// it to find the workspace.
    /// </summary>
    [Inject] private AuthenticationStateProvider AuthProvider { get; set; } = default!;
    /// <summary>
    /// A new context is created for each LoadAsync call and disposed when that call ends, so no
    /// tracked entities outlive one report run.
    /// </summary>
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
    /// <summary>
    /// Shared overlay service. Every entry point pairs Show with Hide in a finally block, so the
    /// overlay is dismissed even when a step throws.
    /// </summary>
    [Inject] private VendorLoadingState LoadingState { get; set; } = default!;

    // State
    private readonly List<RowVm> Rows = new();

    /// <summary>
    /// Set by LoadAsync when the workspace is missing or an exception occurs. When it is not blank,
    /// it is shown instead of InfoMessage.
    /// </summary>
    private string? PageError;
    /// <summary>
    /// Set only when the range has no matching sale items. It is cleared together with PageError at
    /// the start of each load.
    /// </summary>
    private string? InfoMessage;
    /// <summary>
    /// True while LoadAsync runs. It disables every button and replaces the table with a loading
    /// placeholder.
    /// </summary>
    private bool IsLoading;

    // Dates
    private DateTime FromDate = DateTime.Today.AddDays(-6);
    /// <summary>
    /// Together with FromDate, this defaults to the last seven days including today, the same range
    /// that ClearFilters and the Last7 preset set. Only the date part is used; LoadAsync widens
    /// this end date to the next local midnight for the query.
    /// </summary>
    private DateTime ToDate = DateTime.Today;

    // Toggle
    private RangePreset _range = RangePreset.Last7;

    /// <summary>
    /// Formatted with the current culture, so month names follow the server's culture settings.
    /// </summary>
    private string RangeLabel => $"{FromDate:MMM d, yyyy} → {ToDate:MMM d, yyyy}";

    /// <summary>
    /// A stylesheet emitted as one markup frame on every render. The string is constant, so the
    /// diff leaves it unchanged between renders.
    /// </summary>
    private const string PageStyles = """
    <style>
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

        .rp-summary {
            display: grid;
            grid-template-columns: repeat(4, minmax(0, 1fr));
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

        .st-input {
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

            .st-input:focus {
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
            overflow-x: auto;
        }

            .rp-table-wrap table tbody tr:hover {
                background: rgba(255,255,255,0.04);
            }

            .rp-table-wrap table th,
            .rp-table-wrap table td {
                vertical-align: middle;
            }

        .rp-num {
            text-align: right !important;
            font-weight: 950 !important;
            font-variant-numeric: tabular-nums;
        }

        .rp-note {
            color: rgba(234,242,255,.70);
            font-weight: 760;
            font-size: .92rem;
        }

        .rp-vendor-cell {
            display: flex;
            align-items: center;
            gap: 10px;
            min-width: 0;
        }

        .rp-vendor-dot {
            width: 10px;
            height: 10px;
            border-radius: 999px;
            background: rgba(56,189,248,0.9);
            flex: 0 0 auto;
            box-shadow: 0 0 0 4px rgba(56,189,248,0.14);
        }

        .rp-vendor-name {
            min-width: 0;
            overflow: hidden;
            text-overflow: ellipsis;
            white-space: nowrap;
            font-weight: 900;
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
    </style>
    """;

    /// <summary>
    /// Builds the page in render tree order: title, styles, hero, an error or info banner, filters,
    /// four summary cards, then the vendor section. Sequence numbers must stay fixed for each call
    /// site so diffing can match frames. Each helper is wrapped in OpenRegion so it can number its
    /// own frames from zero without clashing with the caller's numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Vendor Reports | Dorderex")));
        builder.CloseComponent();

        builder.AddMarkupContent(3, PageStyles);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "db-shell");

        builder.OpenRegion(6);
        RenderHero(builder);
        builder.CloseRegion();

        // PageError takes precedence over InfoMessage, so at most one banner shows. After a
        // successful load both are null.
        if (!string.IsNullOrWhiteSpace(PageError))
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "rp-error");
            builder.AddContent(9, PageError);
            builder.CloseElement();
        }
        else if (!string.IsNullOrWhiteSpace(InfoMessage))
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "rp-info");
            builder.AddContent(12, InfoMessage);
            builder.CloseElement();
        }

        builder.OpenRegion(13);
        RenderFilters(builder);
        builder.CloseRegion();

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "rp-summary");

        builder.OpenRegion(16);
        // Totals are recomputed from Rows on every render. With no rows, each sum is zero and is
        // formatted as currency in the current culture.
        RenderSummaryCard(builder, "Vendors", Rows.Count.ToString("N0"), "bi-people");
        builder.CloseRegion();

        builder.OpenRegion(17);
        RenderSummaryCard(builder, "Gross Sales", Rows.Sum(x => x.GrossSales).ToString("C"), "bi-cash-stack");
        builder.CloseRegion();

        builder.OpenRegion(18);
        RenderSummaryCard(builder, "Commission", Rows.Sum(x => x.CommissionAmount).ToString("C"), "bi-percent");
        builder.CloseRegion();

        builder.OpenRegion(19);
        RenderSummaryCard(builder, "Net Payout", Rows.Sum(x => x.NetPayout).ToString("C"), "bi-wallet2");
        builder.CloseRegion();

        builder.CloseElement();

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "rp-section");

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "rp-section-head");
        builder.AddMarkupContent(24,
            "<div><div class=\"rp-section-title\">Vendor Performance</div>" +
            "<div class=\"rp-section-sub\">Gross sales, commission, rent, and estimated vendor payout for the selected range.</div></div>");
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "rp-muted-note");
        // The count and the suffix are separate text frames, so the plural s appears whenever the
        // count is not exactly one, including zero.
        builder.AddContent(27, Rows.Count);
        builder.AddContent(28, " vendor");
        builder.AddContent(29, Rows.Count == 1 ? "" : "s");
        builder.CloseElement();
        builder.CloseElement();

        // The loading check comes first because LoadAsync clears Rows before querying. Without it,
        // the empty message would show during a load.
        if (IsLoading)
        {
            builder.AddMarkupContent(30, "<div class=\"rp-empty\"><i class=\"bi bi-hourglass-split me-2\"></i> Loading report...</div>");
        }
        else if (Rows.Count == 0)
        {
            builder.AddMarkupContent(31, "<div class=\"rp-empty\"><i class=\"bi bi-inbox me-2\"></i> No vendor sales found for this range.</div>");
        }
        else
        {
            builder.OpenRegion(32);
            RenderVendorTable(builder);
            builder.CloseRegion();
        }

        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Renders the back link, the selected-range chip bound to RangeLabel, the three preset buttons
    /// and the Refresh button. Refresh reloads with the current dates without touching the URL.
    /// </summary>
    private void RenderHero(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "rp-hero");
        builder.AddMarkupContent(2, "<a class=\"rp-back-link\" href=\"/owner/reports\"><i class=\"bi bi-arrow-left\"></i> <span>Back to Reports</span></a>");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "rp-hero-top");
        builder.AddMarkupContent(5, "<div><p class=\"rp-page-sub\">Gross sales, commissions, rent, and estimated vendor payout for the selected date range.</p></div>");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "rp-range-chip");
        builder.AddMarkupContent(8, "<span class=\"rp-range-chip-label\">Selected Range</span>");
        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "rp-range-chip-value");
        builder.AddContent(11, RangeLabel);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "rp-toolbar");

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "rp-preset-group");
        builder.OpenRegion(16);
        RenderPresetButton(builder, RangePreset.Today, "Today");
        builder.CloseRegion();
        builder.OpenRegion(17);
        RenderPresetButton(builder, RangePreset.Last7, "Last 7");
        builder.CloseRegion();
        builder.OpenRegion(18);
        RenderPresetButton(builder, RangePreset.MonthToDate, "MTD");
        builder.CloseRegion();
        builder.CloseElement();

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "rp-toolbar-actions");
        builder.OpenElement(21, "button");
        builder.AddAttribute(22, "class", "st-btn st-btn-outline");
        builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RefreshAsync));
        // Blazor omits the disabled attribute when the value is false, so the button is disabled
        // only while a load is in progress.
        builder.AddAttribute(24, "disabled", IsLoading);
        builder.AddMarkupContent(25, "<i class=\"bi bi-arrow-clockwise\"></i> ");
        builder.OpenElement(26, "span");
        builder.AddContent(27, IsLoading ? "Loading..." : "Refresh");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Emits one preset button and adds the active class when _range matches. The lambda captures
    /// the preset parameter of each call, so each button passes its own value to SetRange.
    /// </summary>
    private void RenderPresetButton(RenderTreeBuilder builder, RangePreset preset, string text)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "class", "st-btn st-btn-outline " + (_range == preset ? "active" : ""));
        builder.AddAttribute(2, "type", "button");
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetRange(preset)));
        builder.AddAttribute(4, "disabled", IsLoading);
        builder.AddContent(5, text);
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the From and To date inputs plus the Run Report and Clear buttons. The inputs use
    /// manual two-way binding. The value attribute is formatted as yyyy-MM-dd in the invariant
    /// culture, the format HTML date inputs use, and the onchange binder parses that same format
    /// back into the field.
    /// </summary>
    private void RenderFilters(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "st-section");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "row g-3 align-items-end");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "col-12 col-md-3");
        builder.AddMarkupContent(6, "<div class=\"st-form-label\">From</div>");
        builder.OpenElement(7, "input");
        builder.AddAttribute(8, "class", "form-control st-input");
        builder.AddAttribute(9, "type", "date");
        builder.AddAttribute(10, "value", BindConverter.FormatValue(FromDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        // The binder only assigns FromDate. The report does not reload until Run Report, Refresh
        // or Clear is pressed.
        builder.AddAttribute(11, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => FromDate = value, FromDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        // Marks value as the attribute this change event updates, so the renderer keeps the
        // element's live value in step with the bound field.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "col-12 col-md-3");
        builder.AddMarkupContent(14, "<div class=\"st-form-label\">To</div>");
        builder.OpenElement(15, "input");
        builder.AddAttribute(16, "class", "form-control st-input");
        builder.AddAttribute(17, "type", "date");
        builder.AddAttribute(18, "value", BindConverter.FormatValue(ToDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.AddAttribute(19, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => ToDate = value, ToDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "col-12 col-md-6 d-flex gap-2 flex-wrap justify-content-md-end");

        builder.OpenElement(22, "button");
        builder.AddAttribute(23, "class", "st-btn st-btn-primary");
        builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyFilters));
        builder.AddAttribute(25, "disabled", IsLoading);
        builder.AddMarkupContent(26, "<i class=\"bi bi-funnel\"></i> <span>Run Report</span>");
        builder.CloseElement();

        builder.OpenElement(27, "button");
        builder.AddAttribute(28, "class", "st-btn st-btn-outline");
        builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearFilters));
        builder.AddAttribute(30, "disabled", IsLoading);
        builder.AddMarkupContent(31, "<i class=\"bi bi-x-circle\"></i> <span>Clear</span>");
        builder.CloseElement();

        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(32, "<div class=\"st-help\">Tip: Commission uses the item snapshot percent when available, otherwise the vendor’s current commission rate.</div>");

        builder.CloseElement();
    }

    /// <summary>
    /// Static helper that uses no component state. Label and icon are placed straight into markup
    /// strings, while value is added through AddContent as text.
    /// </summary>
    private static void RenderSummaryCard(RenderTreeBuilder builder, string label, string value, string icon)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "rp-summary-card");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "rp-summary-top");
        builder.OpenElement(4, "div");
        builder.AddMarkupContent(5, $"<div class=\"rp-summary-label\">{label}</div>");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "rp-summary-value");
        builder.AddContent(8, value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(9, $"<div class=\"rp-summary-icon\"><i class=\"bi {icon}\"></i></div>");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders Rows inside the shared DorderexTable component with fixed column widths. The loop
    /// body reuses the same sequence numbers for every row, which the diff treats as repeated
    /// frames of one loop.
    /// </summary>
    private void RenderVendorTable(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "rp-table-wrap");

        builder.OpenComponent<DorderexTable>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(table =>
        {
            table.AddMarkupContent(0,
                "<colgroup><col style=\"width: 340px;\"><col style=\"width: 220px;\"><col style=\"width: 220px;\">" +
                "<col style=\"width: 180px;\"><col style=\"width: 220px;\"></colgroup>");
            table.AddMarkupContent(1,
                "<thead><tr><th><i class=\"bi bi-person-vcard me-1\"></i>Vendor</th>" +
                "<th class=\"rp-num\">Gross Sales</th><th class=\"rp-num\">Commission</th>" +
                "<th class=\"rp-num\">Rent</th><th class=\"rp-num\">Net</th></tr></thead>");

            table.OpenElement(2, "tbody");
            // Rows is already sorted by vendor name in LoadAsync, so the table keeps that order.
            foreach (var row in Rows)
            {
                table.OpenElement(3, "tr");

                table.OpenElement(4, "td");
                table.OpenElement(5, "div");
                table.AddAttribute(6, "class", "rp-vendor-cell");
                table.AddMarkupContent(7, "<span class=\"rp-vendor-dot\"></span>");
                table.OpenElement(8, "span");
                table.AddAttribute(9, "class", "rp-vendor-name");
                table.AddContent(10, row.VendorName);
                table.CloseElement();
                table.CloseElement();
                table.CloseElement();

                table.OpenElement(11, "td");
                table.AddAttribute(12, "class", "rp-num");
                table.AddContent(13, row.GrossSales.ToString("C"));
                table.CloseElement();

                table.OpenElement(14, "td");
                table.AddAttribute(15, "class", "rp-num");
                table.AddContent(16, row.CommissionAmount.ToString("C"));
                table.CloseElement();

                table.OpenElement(17, "td");
                table.AddAttribute(18, "class", "rp-num");
                table.AddContent(19, row.RentAmount.ToString("C"));
                table.CloseElement();

                table.OpenElement(20, "td");
                table.AddAttribute(21, "class", "rp-num");
                table.AddContent(22, row.NetPayout.ToString("C"));
                table.CloseElement();

                table.CloseElement();
            }
            table.CloseElement();
        }));
        builder.CloseComponent();

        // States the formula LoadAsync applies to each row: NetPayout equals GrossSales minus
        // CommissionAmount minus RentAmount.
        builder.AddMarkupContent(4, "<div class=\"rp-note mt-2\">Net payout is calculated as gross sales minus commission and rent.</div>");

        builder.CloseElement();
    }

    /// <summary>
    /// First load reads the range from the query string and then loads the report. The finally
    /// block hides the overlay whether or not parsing or loading throws.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        LoadingState.Show("Dorderex is preparing your vendor report.");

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
    /// Run Report first works out which preset button matches the typed dates, then writes the
    /// range to the URL, then reloads. This order matters because UpdateUrl serialises the preset
    /// that SyncPresetFromDates has just set.
    /// </summary>
    private async Task ApplyFilters()
    {
        LoadingState.Show("Running vendor report.");

        try
        {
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
    /// Resets to the default last-seven-days range, matching the field initialisers, then updates
    /// the URL and reloads.
    /// </summary>
    private async Task ClearFilters()
    {
        LoadingState.Show("Clearing vendor report filters.");

        try
        {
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
    /// Sets the dates for a preset and replaces the URL, but does not call LoadAsync, so the table
    /// keeps the previous results until Run Report or Refresh. Any value other than Today or Last7
    /// falls through to month-to-date, which runs from the first of the current month to today.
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
            // Last 7 includes today, so today minus six days spans seven calendar days.
            FromDate = DateTime.Today.AddDays(-6);
            ToDate = DateTime.Today;
        }
        else
        {
            FromDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            ToDate = DateTime.Today;
        }

        UpdateUrl();
    }

    /// <summary>
    /// Reads from, to and preset from the current URL. Dates are parsed with DateTime.TryParse in
    /// the current culture and only their date part is kept; a missing or unparsable value leaves
    /// the field's existing value. A preset value only picks the highlighted button and never
    /// recomputes dates, so preset=today with other dates shows Today as active over a different
    /// range.
    /// </summary>
    private void ReadRangeFromQuery()
    {
        var q = QueryHelpers.ParseQuery(Nav.ToAbsoluteUri(Nav.Uri).Query);

        if (q.TryGetValue("from", out var fromVal) &&
            DateTime.TryParse(fromVal.ToString(), out var fromDt))
            FromDate = fromDt.Date;

        if (q.TryGetValue("to", out var toVal) &&
            DateTime.TryParse(toVal.ToString(), out var toDt))
            ToDate = toDt.Date;

        if (q.TryGetValue("preset", out var presetVal))
        {
            var p = presetVal.ToString().Trim().ToLowerInvariant();
            // Unrecognised preset text keeps the current _range, which on first load is the Last7
            // default.
            _range = p switch
            {
                "today" => RangePreset.Today,
                "last7" => RangePreset.Last7,
                "mtd" => RangePreset.MonthToDate,
                _ => _range
            };
        }
        else
        {
            // With no preset in the URL, the highlighted button is inferred from the parsed dates
            // instead.
            SyncPresetFromDates();
        }
    }

    /// <summary>
    /// Sets _range to the first preset whose dates equal FromDate and ToDate, checked in the order
    /// Today, Last7, MonthToDate. On the first day of a month, month-to-date and Today cover the
    /// same single day, so Today is chosen. If none matches, _range keeps its previous value.
    /// </summary>
    private void SyncPresetFromDates()
    {
        if (FromDate.Date == DateTime.Today && ToDate.Date == DateTime.Today)
        {
            _range = RangePreset.Today;
            return;
        }

        if (FromDate.Date == DateTime.Today.AddDays(-6) && ToDate.Date == DateTime.Today)
        {
            _range = RangePreset.Last7;
            return;
        }

        if (FromDate.Date == new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1) &&
            ToDate.Date == DateTime.Today)
        {
            _range = RangePreset.MonthToDate;
        }
    }

    /// <summary>
    /// Reloads with the current dates and leaves the URL and the highlighted preset unchanged.
    /// </summary>
    private async Task RefreshAsync()
    {
        LoadingState.Show("Refreshing vendor report.");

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
    /// Writes preset, from and to into the query string. It navigates with replace, so no new
    /// browser history entry is added, and with forceLoad false, so the page is not fully reloaded.
    /// For example, the default range produces preset=last7, with to set to today and from set six
    /// days earlier, both as yyyy-MM-dd.
    /// </summary>
    private void UpdateUrl()
    {
        var preset = _range switch
        {
            RangePreset.Today => "today",
            RangePreset.Last7 => "last7",
            RangePreset.MonthToDate => "mtd",
            _ => "last7"
        };

        // AddQueryString URL-encodes each value and appends them to the fixed route path.
        var url = QueryHelpers.AddQueryString(
            "/owner/reports/vendors",
            new Dictionary<string, string?>
            {
                ["preset"] = preset,
                ["from"] = FromDate.ToString("yyyy-MM-dd"),
                ["to"] = ToDate.ToString("yyyy-MM-dd")
            });

        Nav.NavigateTo(url, forceLoad: false, replace: true);
    }

    /// <summary>
    /// Finds the workspace by looking up the user row whose Id equals the NameIdentifier claim.
    /// Returns null when the claim is missing or blank or no user matches, and LoadAsync reports
    /// each of these as Workspace not found.
    /// </summary>
    private async Task<Guid?> GetWorkspaceIdAsync(AppDbContext db)
    {
        var auth = await AuthProvider.GetAuthenticationStateAsync();
        var uid = auth.User.FindFirstValue(ClaimTypes.NameIdentifier);
        if (string.IsNullOrWhiteSpace(uid)) return null;

        return (await db.Users.AsNoTracking().FirstOrDefaultAsync(x => x.Id == uid))?.WorkspaceId;
    }

    /// <summary>
    /// Clears the messages and Rows, then rebuilds them. All database work and aggregation sit
    /// inside one try, so an exception becomes PageError instead of propagating to the event
    /// handler. The finally block resets IsLoading on every path, including the early returns.
    /// </summary>
    private async Task LoadAsync()
    {
        IsLoading = true;
        PageError = null;
        InfoMessage = null;

        // Cleared before querying, so a failed or empty load never shows rows from the previous
        // range.
        Rows.Clear();

        try
        {
            await using var db = await DbFactory.CreateDbContextAsync();

            var wid = await GetWorkspaceIdAsync(db);
            if (wid is null)
            {
                PageError = "Workspace not found.";
                return;
            }

            // A reversed range collapses to a single day by moving ToDate up to FromDate. The new
            // value also appears in the To input on the next render.
            if (ToDate.Date < FromDate.Date)
                ToDate = FromDate.Date;

            // Converts the local calendar bounds to UTC using the server's local time zone. The
            // upper bound is the local midnight after ToDate and is compared with less-than in the
            // query. So a range from the 3rd to the 5th covers local midnight of the 3rd up to,
            // but not including, local midnight of the 6th.
            var fromUtc = DateTime.SpecifyKind(FromDate.Date, DateTimeKind.Local).ToUniversalTime();
            var toUtc = DateTime.SpecifyKind(ToDate.Date.AddDays(1), DateTimeKind.Local).ToUniversalTime();

            // Vendors for the workspace are loaded once and indexed by Id. They supply the
            // fallback commission rate, the rent and the display name.
            var vendors = await db.Vendors.AsNoTracking()
                .Where(x => x.WorkspaceId == wid.Value)
                .ToListAsync();

            var vendorMap = vendors.ToDictionary(v => v.Id);

            // Fetches only sale items that have a vendor and a parent sale inside the UTC window.
            // Each item is projected to the five fields the aggregation needs, and the grouping
            // then runs in memory.
            var rows = await db.SaleItems.AsNoTracking()
                .Where(x =>
                    x.WorkspaceId == wid.Value &&
                    x.VendorId != null &&
                    x.Sale != null &&
                    x.Sale.SaleUtc >= fromUtc &&
                    x.Sale.SaleUtc < toUtc)
                .Select(x => new
                {
                    VendorId = x.VendorId!.Value,
                    x.LineTotal,
                    x.CommissionAmountSnapshot,
                    x.TotalCommissionPercentSnapshot,
                    x.CommissionPercentSnapshot
                })
                .ToListAsync();

            // An empty result is reported as info rather than an error, and the empty-state
            // placeholder also shows because Rows stays empty.
            if (rows.Count == 0)
            {
                InfoMessage = "No vendor sales found for this range.";
                return;
            }

            var grouped = rows
                .GroupBy(x => x.VendorId)
                .Select(g =>
                {
                    decimal commission = 0m;

                    // A stored commission amount on an item is used as is. Otherwise the percent
                    // comes from the total percent snapshot, then the item percent snapshot, then
                    // the vendor's current rate, and the line's commission is rounded to two
                    // places with midpoints away from zero. For example, LineTotal 19.99 at 15
                    // percent gives 2.9985, which rounds to 3.00. Items with no percent anywhere
                    // add nothing.
                    foreach (var item in g)
                    {
                        if (item.CommissionAmountSnapshot is not null)
                        {
                            commission += item.CommissionAmountSnapshot.Value;
                            continue;
                        }

                        var percent = item.TotalCommissionPercentSnapshot
                                      ?? item.CommissionPercentSnapshot
                                      ?? (vendorMap.TryGetValue(item.VendorId, out var vendor) ? vendor.CommissionPercent : null);

                        if (percent is not null)
                            commission += Math.Round(item.LineTotal * (percent.Value / 100m), 2, MidpointRounding.AwayFromZero);
                    }

                    // GrossSales sums LineTotal over every item of the vendor, including items
                    // that added no commission.
                    return new
                    {
                        VendorId = g.Key,
                        GrossSales = g.Sum(x => x.LineTotal),
                        CommissionAmount = commission
                    };
                })
                .Select(g =>
                {
                    // The whole MonthlyRent is subtracted once per vendor whatever the range
                    // length. A vendor missing from the list gets zero rent and a name built from
                    // its Id. For example, gross 1000.00, commission 150.00 and rent 200.00 give a
                    // net of 650.00; net goes below zero when rent exceeds what remains.
                    var vendor = vendors.FirstOrDefault(v => v.Id == g.VendorId);
                    var rent = vendor?.MonthlyRent ?? 0m;

                    return new RowVm
                    {
                        VendorId = g.VendorId,
                        VendorName = vendor?.DisplayName ?? $"Vendor #{g.VendorId}",
                        GrossSales = g.GrossSales,
                        CommissionAmount = g.CommissionAmount,
                        RentAmount = rent,
                        NetPayout = g.GrossSales - g.CommissionAmount - rent
                    };
                })
                .ToList();

            // Only vendors with at least one sale item in the range appear, since rows are built
            // from the grouped items rather than from the vendor list.
            Rows.AddRange(grouped.OrderBy(x => x.VendorName));
        }
        catch (Exception ex)
        {
            // GetBaseException unwraps to the innermost exception, so the banner shows the root
            // message rather than a wrapper's.
            PageError = ex.GetBaseException().Message;
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Flat view model for one table row. NetPayout is stored already computed rather than derived
    /// at render time.
    /// </summary>
    private sealed class RowVm
    {
        public int VendorId { get; set; }
        public string VendorName { get; set; } = "";
        public decimal GrossSales { get; set; }
        public decimal CommissionAmount { get; set; }
        public decimal RentAmount { get; set; }
        public decimal NetPayout { get; set; }
    }

    /// <summary>
    /// Render mode attribute applied to the page class, which fixes the page to interactive server
    /// rendering.
    /// </summary>
    private sealed class InteractiveServerModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }

    /// <summary>
    /// The highlighted quick range. The lowercase query values today, last7 and mtd map to these
    /// members in ReadRangeFromQuery and UpdateUrl.
    /// </summary>
    private enum RangePreset
    {
        Today,
        Last7,
        MonthToDate
    }
}
