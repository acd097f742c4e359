/*
 * Renders an owner page that totals sales per local calendar day over a chosen date range, with
 * summary cards, a day-by-day table (cards on narrow screens) and a CSV download. The range state
 * lives in FromDate, ToDate and _range: the preset buttons and Apply/Clear change it and mirror it
 * into the URL query, and ReadRangeFromQuery reads that query back on first load. LoadAsync and
 * ExportCsv each open their own database context, look up the workspace from the signed-in user
 * when it isn't cached, recompute the billing tier, clamp the range to that tier's limit and then
 * query sales between the UTC bounds of the local days. LoadAsync fills the metric fields and Rows
 * that BuildRenderTree draws, while ExportCsv builds the same daily grouping from at most
 * ExportCap sales and hands the text to a JavaScript download function.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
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
using Dorderex.UI.Components.Shared;
using Dorderex.UI.Layout.Owner;
using Dorderex.UI.Services;

namespace Dorderex.UI.Pages.Owner.Reports;

/// <summary>
/// Only authenticated users reach the page. GetWorkspaceIdAsync depends on that when it reads the
/// user's NameIdentifier claim and looks the user up.
/// </summary>
[Authorize]
[Layout(typeof(OwnerPortalLayout))]
[Route("/owner/reports/daily")]
[ReportsDaily.InteractiveServerRenderMode]
public class ReportsDaily : ComponentBase
{
    /// <summary>
    /// Upper bound on the number of sales one CSV export reads. It is shown in the toolbar chip and
    /// quoted in the truncation message.
    /// </summary>
    private const int ExportCap = 5000;

    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IAppMode AppMode { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;

    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = null!;
    [Inject] private AuthenticationStateProvider AuthProvider { get; set; } = null!;
    /// <summary>
    /// Shared loading overlay. Every handler pairs Show with Hide in a finally block, so the
    /// overlay clears even when the work throws.
    /// </summary>
    [Inject] private VendorLoadingState LoadingState { get; set; } = null!;

    /// <summary>
    /// While true, it disables the preset, refresh, filter and export buttons and swaps the
    /// breakdown for a loading placeholder.
    /// </summary>
    private bool IsLoading;
    /// <summary>
    /// Blocks a second export from starting while one is running and switches the export button
    /// label.
    /// </summary>
    private bool IsExporting;

    /// <summary>
    /// PageError takes precedence over InfoMessage in the message area. Both are cleared at the
    /// start of each load and each export.
    /// </summary>
    private string? PageError;
    private string? InfoMessage;

    /// <summary>
    /// Guid.Empty means the workspace hasn't been looked up yet. LoadAsync and ExportCsv check this
    /// before querying, so the user lookup happens once per component instance.
    /// </summary>
    private Guid WorkspaceId;



    /// <summary>
    /// Local calendar days, inclusive at both ends. The default covers today and the six days
    /// before it, seven days in total, which is the same span the Last7 preset sets.
    /// </summary>
    private DateTime FromDate = DateTime.Today.AddDays(-6);
    private DateTime ToDate = DateTime.Today;

    /// <summary>
    /// Totals for the whole range, computed in the database by LoadAsync and reset to zero when a
    /// load fails.
    /// </summary>
    private int MetricsCount;
    private decimal MetricsRevenue;
    private decimal MetricsAverage;

    /// <summary>
    /// Starts at Starter and is recomputed from billing on every load and every export. Until the
    /// first load finishes, MaxRangeDays therefore reads 7.
    /// </summary>
    private ReportTier Tier = ReportTier.Starter;

    /// <summary>
    /// Filled by LoadAsync newest day first. The desktop table and the mobile card list both
    /// iterate this same list.
    /// </summary>
    private readonly List<RowVm> Rows = new();

    /// <summary>
    /// Internal reporting tiers. DetermineTierFromBilling maps several billing plan names onto
    /// these three values.
    /// </summary>
    private enum ReportTier
    {
        Starter = 0,
        Pro = 1,
        Business = 2
    }

    private sealed class RowVm
    {
        public DateTime Date { get; set; }   // LOCAL day
        public int Count { get; set; }
        public decimal Revenue { get; set; }
        public decimal Average { get; set; }
    }

    /// <summary>
    /// Placing this attribute on the component supplies its render mode directly.
    /// </summary>
    private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }

    /// <summary>
    /// True in local mode or when the resolved tier is one of the listed values. It gates the
    /// export button, the toolbar chip, and ExportCsv itself through its early return.
    /// </summary>
    private bool CanExportCsv =>
    AppMode.IsLocal ||
    Tier is ReportTier.Starter or ReportTier.Pro or ReportTier.Business;

    /// <summary>
    /// Tooltip for the export button, chosen by the same conditions as CanExportCsv and then by
    /// AppMode.IsLocal.
    /// </summary>
    private string ExportButtonTitle =>
        CanExportCsv
            ? "Export daily totals to CSV."
            : AppMode.IsLocal
                ? "Activate a qualifying local license to unlock CSV export."
                : "CSV export is included with Essential and higher.";

    /// <summary>
    /// Inclusive day limit per tier, read by EnforceTierConstraints and by the help text. The
    /// default arm covers Business.
    /// </summary>
    private int MaxRangeDays =>
        Tier switch
        {
            ReportTier.Starter => 7,
            ReportTier.Pro => 365,
            _ => 730
        };

    /// <summary>
    /// Reflects FromDate and ToDate as they currently stand. It shows dates typed into the inputs
    /// before Apply, and the clamped range once a load has written it back.
    /// </summary>
    private string RangeLabel => $"{FromDate:MMM d, yyyy} → {ToDate:MMM d, yyyy}";

    /// <summary>
    /// Injected as raw markup on every render. The dark palette applies by default, and selectors
    /// prefixed with .owner-public-shell or .st-owner-shell-public switch the cards, chips and text
    /// to a light palette when the page sits inside such a container. The summary grid drops from
    /// three columns to two below 980px. Below 768px it drops to one column, the table wrapper is
    /// hidden and the mobile card list is shown.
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

                .st-input::placeholder {
                    color: rgba(234,242,255,0.62) !important;
                    font-weight: 700;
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

            .rp-info {
                border-radius: 14px;
                border: 1px solid rgba(56,189,248,0.30);
                background: rgba(56,189,248,0.10);
                color: #dbf5ff;
                padding: 12px 14px;
                font-weight: 750;
                margin-bottom: 14px;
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

            .rp-mobile-cards {
                display: none;
            }

            .rp-mobile-card {
                border-radius: 16px;
                border: 1px solid rgba(255,255,255,.10);
                background: rgba(255,255,255,.04);
                padding: 14px;
            }

            .rp-mobile-card + .rp-mobile-card {
                margin-top: 10px;
            }

            .rp-mobile-date {
                color: #fff;
                font-weight: 950;
                margin-bottom: 10px;
            }

            .rp-mobile-grid {
                display: grid;
                gap: 8px;
            }

            .rp-mobile-row {
                display: flex;
                justify-content: space-between;
                gap: 12px;
                color: rgba(234,242,255,.72);
                font-weight: 780;
            }

                .rp-mobile-row strong {
                    color: #fff;
                    font-variant-numeric: tabular-nums;
                }

            .rp-muted-note {
                color: rgba(234,242,255,.62);
                font-size: .88rem;
                font-weight: 800;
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

            .owner-public-shell .owner-reports-daily-page .rp-section,
            .st-owner-shell-public .owner-reports-daily-page .rp-section,
            .owner-public-shell .owner-reports-daily-page .rp-summary-card,
            .st-owner-shell-public .owner-reports-daily-page .rp-summary-card,
            .owner-public-shell .owner-reports-daily-page .rp-range-chip,
            .st-owner-shell-public .owner-reports-daily-page .rp-range-chip {
                background: #ffffff !important;
                border: 1px solid #d7dee8 !important;
                color: #0f172a !important;
                box-shadow: none !important;
            }

            .owner-public-shell .owner-reports-daily-page .rp-section-title,
            .st-owner-shell-public .owner-reports-daily-page .rp-section-title,
            .owner-public-shell .owner-reports-daily-page .rp-summary-value,
            .st-owner-shell-public .owner-reports-daily-page .rp-summary-value,
            .owner-public-shell .owner-reports-daily-page .rp-range-chip-value,
            .st-owner-shell-public .owner-reports-daily-page .rp-range-chip-value,
            .owner-public-shell .owner-reports-daily-page .rp-mobile-date,
            .st-owner-shell-public .owner-reports-daily-page .rp-mobile-date,
            .owner-public-shell .owner-reports-daily-page .rp-mobile-row strong,
            .st-owner-shell-public .owner-reports-daily-page .rp-mobile-row strong {
                color: #0f172a !important;
                -webkit-text-fill-color: #0f172a !important;
            }

            .owner-public-shell .owner-reports-daily-page .rp-section-sub,
            .st-owner-shell-public .owner-reports-daily-page .rp-section-sub,
            .owner-public-shell .owner-reports-daily-page .rp-muted-note,
            .st-owner-shell-public .owner-reports-daily-page .rp-muted-note,
            .owner-public-shell .owner-reports-daily-page .rp-summary-label,
            .st-owner-shell-public .owner-reports-daily-page .rp-summary-label,
            .owner-public-shell .owner-reports-daily-page .rp-range-chip-label,
            .st-owner-shell-public .owner-reports-daily-page .rp-range-chip-label,
            .owner-public-shell .owner-reports-daily-page .rp-mobile-row,
            .st-owner-shell-public .owner-reports-daily-page .rp-mobile-row {
                color: #334155 !important;
                -webkit-text-fill-color: #334155 !important;
                opacity: 1 !important;
            }

            .owner-public-shell .owner-reports-daily-page .rp-mobile-card,
            .st-owner-shell-public .owner-reports-daily-page .rp-mobile-card {
                background: #ffffff !important;
                border: 1px solid #d7dee8 !important;
                box-shadow: none !important;
            }

            .owner-public-shell .owner-reports-daily-page .rp-empty,
            .st-owner-shell-public .owner-reports-daily-page .rp-empty {
                background: #f8fafc !important;
                border-color: #cbd5e1 !important;
                color: #334155 !important;
                -webkit-text-fill-color: #334155 !important;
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

                .rp-table-wrap {
                    display: none;
                }

                .rp-mobile-cards {
                    display: block;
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
    /// Builds the page by hand with a RenderTreeBuilder. Each sequence number is tied to one source
    /// position so the renderer can match frames between renders, and elements inside loops reuse
    /// the same numbers on every iteration. Every OpenElement or OpenComponent must be closed in
    /// matching order, otherwise the later markup nests under the wrong parent.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // The title text goes in as the ChildContent fragment of PageTitle, which sets the browser
        // document title.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, "Daily Sales Report | Dorderex");
        }));
        builder.CloseComponent();

        builder.AddMarkupContent(4, PageStyles);

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "db-shell owner-reports-daily-page");

        // Hero
        builder.OpenElement(7, "section");
        builder.AddAttribute(8, "class", "rp-hero");
        builder.AddMarkupContent(9, "<a class=\"rp-back-link\" href=\"/owner/reports\"><i class=\"bi bi-arrow-left\"></i> <span>Back to Reports</span></a> ");

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "rp-hero-top");

        builder.OpenElement(12, "div");
        builder.OpenElement(13, "p");
        builder.AddAttribute(14, "class", "rp-page-sub");
        builder.AddMarkupContent(15, " Sales totals grouped by day for the selected date range. ");
        // Only the subtitle text depends on AppMode.IsLocal. The sales queries further down do not
        // branch on it.
        if (AppMode.IsLocal)
            builder.AddMarkupContent(16, "<span> Local reporting runs against your local database for fast, offline-first access.</span>");
        else
            builder.AddMarkupContent(17, "<span> Cloud reporting includes synced activity across connected devices.</span>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "rp-range-chip");
        builder.AddMarkupContent(21, "<span class=\"rp-range-chip-label\">Selected Range</span> ");
        builder.OpenElement(22, "span");
        builder.AddAttribute(23, "class", "rp-range-chip-value");
        builder.AddContent(24, RangeLabel);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        // Toolbar
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "rp-toolbar");

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "rp-preset-group");

        builder.OpenElement(30, "button");
        // A preset button gets the active class when _range matches it, so the highlight follows
        // SetRange, the query string and SyncPresetFromDates.
        builder.AddAttribute(31, "class", "st-btn st-btn-outline " + (_range == RangePreset.Today ? "active" : ""));
        // SetRange changes the dates and the URL but runs no query. The breakdown reflects the new
        // dates only after Apply, Refresh or a fresh page load runs LoadAsync.
        builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetRange(RangePreset.Today)));
        builder.AddAttribute(33, "disabled", IsLoading);
        builder.AddMarkupContent(34, " Today ");
        builder.CloseElement();

        builder.OpenElement(36, "button");
        builder.AddAttribute(37, "class", "st-btn st-btn-outline " + (_range == RangePreset.Last7 ? "active" : ""));
        builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetRange(RangePreset.Last7)));
        builder.AddAttribute(39, "disabled", IsLoading);
        builder.AddMarkupContent(40, " Last 7 ");
        builder.CloseElement();

        builder.OpenElement(42, "button");
        builder.AddAttribute(43, "class", "st-btn st-btn-outline " + (_range == RangePreset.MonthToDate ? "active" : ""));
        builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetRange(RangePreset.MonthToDate)));
        builder.AddAttribute(45, "disabled", IsLoading);
        builder.AddMarkupContent(46, " MTD ");
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "rp-toolbar-actions");

        builder.OpenElement(50, "button");
        builder.AddAttribute(51, "class", "st-btn st-btn-outline");
        builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportCsv));
        // Export is disabled while a load or an export is running, and whenever CanExportCsv is
        // false.
        builder.AddAttribute(53, "disabled", !CanExportCsv || IsExporting || IsLoading);
        builder.AddAttribute(54, "title", ExportButtonTitle);
        builder.AddMarkupContent(55, "<i class=\"bi bi-download\"></i> ");
        builder.OpenElement(56, "span");
        builder.AddContent(57, IsExporting ? "Exporting..." : "Export CSV");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(59, "button");
        builder.AddAttribute(60, "class", "st-btn st-btn-outline");
        // Reload reruns LoadAsync with the current dates and leaves the URL and the preset
        // untouched.
        builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Reload));
        builder.AddAttribute(62, "disabled", IsLoading);
        builder.AddMarkupContent(63, "<i class=\"bi bi-arrow-clockwise\"></i> ");
        builder.OpenElement(64, "span");
        builder.AddContent(65, IsLoading ? "Loading..." : "Refresh");
        builder.CloseElement();
        builder.CloseElement();

        // N0 formats the cap with the current culture's group separator, for example 5,000 under
        // an English culture.
        if (CanExportCsv)
        {
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "rp-meta-chip");
            builder.AddMarkupContent(68, "<i class=\"bi bi-file-earmark-arrow-down\"></i> ");
            builder.OpenElement(69, "span");
            builder.AddContent(70, "Exports up to ");
            builder.AddContent(71, ExportCap.ToString("N0"));
            builder.AddContent(72, " rows");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(73,
                "<div class=\"rp-meta-chip\"><i class=\"bi bi-lock\"></i> <span>CSV export is included with Essential and higher " +
                "<a class=\"rp-quiet-link ms-1\" href=\"/checkout\">Upgrade</a></span></div>");
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Messages
        if (!string.IsNullOrWhiteSpace(PageError))
        {
            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "rp-error");
            builder.AddContent(76, PageError);
            builder.CloseElement();
        }
        else if (!string.IsNullOrWhiteSpace(InfoMessage))
        {
            builder.OpenElement(77, "div");
            builder.AddAttribute(78, "class", "rp-info");
            builder.AddContent(79, InfoMessage);
            builder.CloseElement();
        }

        // Filters
        builder.OpenElement(80, "div");
        builder.AddAttribute(81, "class", "st-section");

        builder.OpenElement(82, "div");
        builder.AddAttribute(83, "class", "row g-3 align-items-end");

        builder.OpenElement(84, "div");
        builder.AddAttribute(85, "class", "col-12 col-md-3");
        builder.AddMarkupContent(86, "<div class=\"st-form-label\">From</div> ");
        builder.OpenElement(87, "input");
        builder.AddAttribute(88, "class", "form-control st-input");
        builder.AddAttribute(89, "type", "date");
        // yyyy-MM-dd under the invariant culture is the value format an HTML date input uses, so
        // the formatting here and the parsing in the binder must keep that pattern.
        builder.AddAttribute(90, "value", BindConverter.FormatValue(FromDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        // The binder only assigns FromDate. Nothing reloads until Apply, and clamping to the tier
        // limit happens later, inside LoadAsync.
        builder.AddAttribute(91, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => FromDate = value, FromDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        // Marks value as the attribute the onchange binder updates, as @bind does, so the renderer
        // treats the browser's edited value as current.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(93, "div");
        builder.AddAttribute(94, "class", "col-12 col-md-3");
        builder.AddMarkupContent(95, "<div class=\"st-form-label\">To</div> ");
        builder.OpenElement(96, "input");
        builder.AddAttribute(97, "class", "form-control st-input");
        builder.AddAttribute(98, "type", "date");
        builder.AddAttribute(99, "value", BindConverter.FormatValue(ToDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.AddAttribute(100, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => ToDate = value, ToDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(102, "div");
        builder.AddAttribute(103, "class", "col-12 col-md-6 d-flex gap-2 flex-wrap justify-content-md-end");

        builder.OpenElement(104, "button");
        builder.AddAttribute(105, "class", "st-btn st-btn-primary");
        // Apply highlights a preset if the typed dates match one, writes the URL and then loads.
        builder.AddAttribute(106, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyFilters));
        builder.AddAttribute(107, "disabled", IsLoading);
        builder.AddMarkupContent(108, "<i class=\"bi bi-funnel\"></i> ");
        builder.AddMarkupContent(109, "<span>Apply</span>");
        builder.CloseElement();

        builder.OpenElement(111, "button");
        builder.AddAttribute(112, "class", "st-btn st-btn-outline");
        // Clear restores the Last7 preset and its dates, whatever the tier.
        builder.AddAttribute(113, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearFilters));
        builder.AddAttribute(114, "disabled", IsLoading);
        builder.AddMarkupContent(115, "<i class=\"bi bi-x-circle\"></i> ");
        builder.AddMarkupContent(116, "<span>Clear</span>");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(118, "div");
        builder.AddAttribute(119, "class", "st-help mt-2");
        builder.AddMarkupContent(120, " Max range: ");
        builder.OpenElement(121, "strong");
        builder.AddAttribute(122, "style", "color:#fff;");
        // Shows the current tier's limit. Before the first load ends, Tier is still Starter, so
        // this reads 7.
        builder.AddContent(123, MaxRangeDays);
        builder.AddContent(124, " days");
        builder.CloseElement();
        builder.AddMarkupContent(125, ". Daily totals are grouped by your ");
        builder.AddMarkupContent(126, "<strong style=\"color:#fff;\">local day</strong>, not UTC. ");
        builder.CloseElement();

        builder.CloseElement();

        // Summary cards
        builder.OpenElement(128, "div");
        builder.AddAttribute(129, "class", "rp-summary");

        builder.OpenElement(130, "div");
        builder.AddAttribute(131, "class", "rp-summary-card");
        builder.OpenElement(132, "div");
        builder.AddAttribute(133, "class", "rp-summary-top");
        builder.OpenElement(134, "div");
        builder.AddMarkupContent(135, "<div class=\"rp-summary-label\">Transactions</div> ");
        builder.OpenElement(136, "div");
        builder.AddAttribute(137, "class", "rp-summary-value");
        // N0 and C use the current culture, so the digit separators and currency symbol follow it.
        builder.AddContent(138, MetricsCount.ToString("N0"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(140, "<div class=\"rp-summary-icon\"><i class=\"bi bi-receipt\"></i></div>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(142, "div");
        builder.AddAttribute(143, "class", "rp-summary-card");
        builder.OpenElement(144, "div");
        builder.AddAttribute(145, "class", "rp-summary-top");
        builder.OpenElement(146, "div");
        builder.AddMarkupContent(147, "<div class=\"rp-summary-label\">Revenue</div> ");
        builder.OpenElement(148, "div");
        builder.AddAttribute(149, "class", "rp-summary-value");
        builder.AddContent(150, MetricsRevenue.ToString("C"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(152, "<div class=\"rp-summary-icon\"><i class=\"bi bi-cash-stack\"></i></div>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(154, "div");
        builder.AddAttribute(155, "class", "rp-summary-card");
        builder.OpenElement(156, "div");
        builder.AddAttribute(157, "class", "rp-summary-top");
        builder.OpenElement(158, "div");
        builder.AddMarkupContent(159, "<div class=\"rp-summary-label\">Avg Ticket</div> ");
        builder.OpenElement(160, "div");
        builder.AddAttribute(161, "class", "rp-summary-value");
        builder.AddContent(162, MetricsAverage.ToString("C"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(164, "<div class=\"rp-summary-icon\"><i class=\"bi bi-graph-up-arrow\"></i></div>");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        // Daily breakdown
        builder.OpenElement(166, "div");
        builder.AddAttribute(167, "class", "rp-section");

        builder.OpenElement(168, "div");
        builder.AddAttribute(169, "class", "rp-section-head");
        builder.AddMarkupContent(170,
            "<div><div class=\"rp-section-title\">Daily Breakdown</div> " +
            "<div class=\"rp-section-sub\">Revenue and transaction counts grouped by calendar day for the selected range.</div></div> ");
        builder.OpenElement(171, "div");
        builder.AddAttribute(172, "class", "rp-muted-note");
        // Counts days that had sales, not individual sales. A day without sales produces no row.
        builder.AddContent(173, Rows.Count);
        builder.AddContent(174, " row");
        builder.AddContent(175, Rows.Count == 1 ? "" : "s");
        builder.CloseElement();
        builder.CloseElement();

        // While loading, the placeholder replaces both the table and the cards, whatever Rows
        // currently holds.
        if (IsLoading)
        {
            builder.AddMarkupContent(176, "<div class=\"rp-empty\"><i class=\"bi bi-hourglass-split me-2\"></i> Loading report... </div>");
        }
        else if (Rows.Count == 0)
        {
            builder.AddMarkupContent(177, "<div class=\"rp-empty\"><i class=\"bi bi-inbox me-2\"></i> No results for the selected filters. </div>");
        }
        else
        {
            // The table and the card list are both emitted every time. The media query in
            // PageStyles shows one and hides the other according to viewport width.
            builder.OpenElement(178, "div");
            builder.AddAttribute(179, "class", "rp-table-wrap");
            builder.OpenComponent<DorderexTable>(180);
            builder.AddAttribute(181, "ChildContent", (RenderFragment)(table =>
            {
                table.AddMarkupContent(182,
                    "<colgroup><col style=\"width: 220px;\"> <col style=\"width: 180px;\"> " +
                    "<col style=\"width: 200px;\"> <col style=\"width: 200px;\"></colgroup> ");
                table.AddMarkupContent(183,
                    "<thead><tr><th><i class=\"bi bi-calendar3 me-1\"></i>Date</th> " +
                    "<th class=\"rp-num\">Transactions</th> " +
                    "<th class=\"rp-num\">Revenue</th> " +
                    "<th class=\"rp-num\">Avg Ticket</th></tr></thead> ");

                table.OpenElement(184, "tbody");
                foreach (var row in Rows)
                {
                    table.OpenElement(185, "tr");

                    table.OpenElement(186, "td");
                    table.AddContent(187, row.Date.ToString("MMM d, yyyy"));
                    table.CloseElement();

                    table.OpenElement(189, "td");
                    table.AddAttribute(190, "class", "rp-num");
                    table.AddContent(191, row.Count.ToString("N0"));
                    table.CloseElement();

                    table.OpenElement(193, "td");
                    table.AddAttribute(194, "class", "rp-num");
                    table.AddContent(195, row.Revenue.ToString("C"));
                    table.CloseElement();

                    table.OpenElement(197, "td");
                    table.AddAttribute(198, "class", "rp-num");
                    table.AddContent(199, row.Average.ToString("C"));
                    table.CloseElement();

                    table.CloseElement();
                }
                table.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(200, "div");
            builder.AddAttribute(201, "class", "rp-mobile-cards");
            // Mirrors the table rows as cards for the narrow layout, using the same values and
            // formats.
            foreach (var card in Rows)
            {
                builder.OpenElement(202, "article");
                builder.AddAttribute(203, "class", "rp-mobile-card");

                builder.OpenElement(204, "div");
                builder.AddAttribute(205, "class", "rp-mobile-date");
                builder.AddContent(206, card.Date.ToString("MMM d, yyyy"));
                builder.CloseElement();

                builder.OpenElement(208, "div");
                builder.AddAttribute(209, "class", "rp-mobile-grid");

                builder.OpenElement(210, "div");
                builder.AddAttribute(211, "class", "rp-mobile-row");
                builder.AddMarkupContent(212, "<span>Transactions</span>");
                builder.OpenElement(213, "strong");
                builder.AddContent(214, card.Count.ToString("N0"));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(216, "div");
                builder.AddAttribute(217, "class", "rp-mobile-row");
                builder.AddMarkupContent(218, "<span>Revenue</span>");
                builder.OpenElement(219, "strong");
                builder.AddContent(220, card.Revenue.ToString("C"));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(222, "div");
                builder.AddAttribute(223, "class", "rp-mobile-row");
                builder.AddMarkupContent(224, "<span>Avg Ticket</span>");
                builder.OpenElement(225, "strong");
                builder.AddContent(226, card.Average.ToString("C"));
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Runs once when the component starts. It reads from, to and preset from the URL before the
    /// first load, so a reloaded or shared link restores the range. LoadAsync catches its own
    /// failures, so the finally block mainly guarantees the overlay is hidden.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        LoadingState.Show("Dorderex is preparing your daily report.");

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
    /// Refreshes with the dates already in the fields. The surrounding Show/Hide pair keeps the
    /// overlay in step with the load.
    /// </summary>
    private async Task Reload()
    {
        LoadingState.Show("Refreshing daily report.");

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
    /// SyncPresetFromDates runs before UpdateUrl, so the preset written to the URL matches the
    /// dates being applied. The URL receives the dates as typed, before LoadAsync clamps them, so a
    /// too-long range in the link is clamped again on every load.
    /// </summary>
    private async Task ApplyFilters()
    {
        LoadingState.Show("Applying report filters.");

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
    /// Resets the preset, both dates and the URL together, then loads the seven-day default.
    /// </summary>
    private async Task ClearFilters()
    {
        LoadingState.Show("Clearing report filters.");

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
    /// The preset buttons. UpdateUrl and ReadRangeFromQuery map these to the query values today,
    /// last7 and mtd.
    /// </summary>
    private enum RangePreset
    {
        Today,
        Last7,
        MonthToDate
    }

    /// <summary>
    /// Decides which preset button is highlighted and what UpdateUrl writes as the preset
    /// parameter. Queries never read it, only FromDate and ToDate.
    /// </summary>
    private RangePreset _range = RangePreset.Last7;

    /// <summary>
    /// Sets the preset and its dates, then rewrites the URL. For example, if today is the 15th,
    /// MonthToDate gives From on the 1st, a 15-day range. On the Starter tier the next load clamps
    /// From to the 9th so the range fits in 7 days.
    /// </summary>
    private void SetRange(RangePreset preset)
    {
        _range = preset;

        switch (preset)
        {
            case RangePreset.Today:
                FromDate = DateTime.Today;
                ToDate = DateTime.Today;
                break;

            case RangePreset.Last7:
                FromDate = DateTime.Today.AddDays(-6);
                ToDate = DateTime.Today;
                break;

            case RangePreset.MonthToDate:
                FromDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                ToDate = DateTime.Today;
                break;
        }

        UpdateUrl();
    }

    /// <summary>
    /// Each date is parsed with DateTime.TryParse under the current culture, and only its date part
    /// is kept. A missing or unparseable value leaves the field's default. A recognised preset only
    /// sets the highlighted button and never changes the dates; an unrecognised one keeps the
    /// current _range. Without a preset parameter, the preset is inferred from the dates.
    /// </summary>
    private void ReadRangeFromQuery()
    {
        // Nav.Uri is already absolute, and ToAbsoluteUri turns it into a Uri whose Query property
        // gives the raw query string for parsing.
        var uri = Nav.ToAbsoluteUri(Nav.Uri);
        var q = QueryHelpers.ParseQuery(uri.Query);
        {
            if (q.TryGetValue("from", out var v) && DateTime.TryParse(v.ToString(), out var d))
                FromDate = d.Date;

            if (q.TryGetValue("to", out var v2) && DateTime.TryParse(v2.ToString(), out var d2))
                ToDate = d2.Date;

            if (q.TryGetValue("preset", out var preset))
            {
                var p = preset.ToString().Trim().ToLowerInvariant();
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
                SyncPresetFromDates();
            }
        }
    }

    /// <summary>
    /// Checks Today, then Last7, then MonthToDate, and the first match wins. On the 7th of a month,
    /// Last7 and MonthToDate produce the same dates and Last7 is chosen. On the 1st, Today wins
    /// over MonthToDate. If nothing matches, _range keeps its earlier value.
    /// </summary>
    private void SyncPresetFromDates()
    {
        if (FromDate.Date == DateTime.Today && ToDate.Date == DateTime.Today)
            _range = RangePreset.Today;
        else if (FromDate.Date == DateTime.Today.AddDays(-6) && ToDate.Date == DateTime.Today)
            _range = RangePreset.Last7;
        else if (FromDate.Date == new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1)
                 && ToDate.Date == DateTime.Today)
            _range = RangePreset.MonthToDate;
    }

    /// <summary>
    /// Writes the current preset and dates into the query string. The route stays the same and
    /// forceLoad is false, so the same component instance stays alive. The query is read back only
    /// when the page is loaded afresh.
    /// </summary>
    private void UpdateUrl()
    {
        var presetValue =
            _range switch
            {
                RangePreset.Today => "today",
                RangePreset.Last7 => "last7",
                RangePreset.MonthToDate => "mtd",
                _ => "last7"
            };

        // Dates are written as yyyy-MM-dd, a form ReadRangeFromQuery's TryParse accepts.
        var url = QueryHelpers.AddQueryString("/owner/reports/daily", new Dictionary<string, string?>
        {
            ["preset"] = presetValue,
            ["from"] = FromDate.ToString("yyyy-MM-dd"),
            ["to"] = ToDate.ToString("yyyy-MM-dd")
        });

        // Replace so Back doesn't trap the user on every click.
        Nav.NavigateTo(url, forceLoad: false, replace: true);

    }

    /// <summary>
    /// Runs in this order: workspace, tier, optional tier default range, clamp, UTC window, then
    /// queries. Tier must be resolved before EnforceTierConstraints because MaxRangeDays reads it.
    /// IsLoading is set first so the next render disables the buttons while the awaits run.
    /// </summary>
    private async Task LoadAsync(bool resetDatesToTier = false)
    {
        IsLoading = true;
        PageError = null;
        InfoMessage = null;

        try
        {
            // A fresh context from the factory for each load, disposed when the method leaves.
            // Concurrent events on the same circuit therefore never share a context.
            await using var db = await DbFactory.CreateDbContextAsync();

            if (WorkspaceId == Guid.Empty)
                WorkspaceId = await GetWorkspaceIdAsync(db);

            Tier = await ResolveReportTierAsync(db, WorkspaceId);

            if (resetDatesToTier)
                ApplyDefaultRangeForTier();

            EnforceTierConstraints();

            // Converts the inclusive local days into a half-open UTC window.
            var (fromUtc, toUtcExclusive) = ToUtcRange(FromDate, ToDate);

            // The workspace and time-window filter shared by the three queries below. Each
            // terminal call (count, sum, list) runs as its own database query.
            var baseQ = db.Sales
                .AsNoTracking()
                .Where(x => x.WorkspaceId == WorkspaceId)
                .Where(x => x.SaleUtc >= fromUtc && x.SaleUtc < toUtcExclusive);

            var totalRows = await baseQ.CountAsync();

            MetricsCount = totalRows;

            // The nullable cast together with ?? 0m yields zero revenue for a range without sales.
            MetricsRevenue = await baseQ.SumAsync(x => (decimal?)x.Total) ?? 0m;
            // Rounded to cents, for example 100.00 over 3 sales gives 33.33. Math.Round without a
            // mode rounds midpoints to even, so 2.125 becomes 2.12.
            MetricsAverage = MetricsCount > 0 ? Math.Round(MetricsRevenue / MetricsCount, 2) : 0m;

            Rows.Clear();

            // Reads every matching SaleUtc/Total pair into memory, because the day grouping
            // depends on a local-time conversion done in .NET, not in SQL. The amount read grows
            // with the range length and the sales volume.
            var saleDates = await baseQ
                .Select(x => new
                {
                    x.SaleUtc,
                    x.Total
                })
                .ToListAsync();

            // Groups by the local date of each sale. For example, in a UTC+2 zone a sale at 23:30
            // UTC lands on the next local day at 01:30. The rows are then sorted newest day first.
            var grouped = saleDates
                .GroupBy(value => ToLocal(value.SaleUtc).Date)
                .Select(group => new RowVm
                {
                    Date = group.Key,
                    Count = group.Count(),
                    Revenue = group.Sum(x => x.Total),
                    Average = group.Count() == 0
                        ? 0m
                        : Math.Round(group.Sum(x => x.Total) / group.Count(), 2)
                })
                .OrderByDescending(x => x.Date)
                .ToList();

            Rows.AddRange(grouped);

            // The empty-range note shows in the message area while the breakdown shows its own
            // empty placeholder.
            if (Rows.Count == 0)
                InfoMessage = "No sales found for this range.";
        }
        catch (Exception ex)
        {
            // The raw exception message is shown. Rows and metrics are zeroed so the figures from
            // the previous range don't appear next to the error.
            PageError = ex.Message;
            Rows.Clear();
            MetricsCount = 0;
            MetricsRevenue = 0m;
            MetricsAverage = 0m;
        }
        finally
        {
            // Cleared in finally so the buttons re-enable whether the load succeeds or fails.
            IsLoading = false;
        }
    }

    /// <summary>
    /// Repeats the load's workspace, tier and clamp steps on its own context, so the export
    /// reflects current billing and the clamped dates. It never reads Rows.
    /// </summary>
    private async Task ExportCsv()
    {
        // Early return for a click that arrives while an export is running or export isn't
        // allowed.
        if (!CanExportCsv || IsExporting) return;

        LoadingState.Show("Exporting daily report.");
        // Set after Show, and both are undone in the outer finally, which runs even when the inner
        // catch has handled a failure.
        IsExporting = true;
        try
        {
            PageError = null;
            InfoMessage = null;

            try
            {
                await using var db = await DbFactory.CreateDbContextAsync();

                if (WorkspaceId == Guid.Empty)
                    WorkspaceId = await GetWorkspaceIdAsync(db);

                Tier = await ResolveReportTierAsync(db, WorkspaceId);
                EnforceTierConstraints();

                var (fromUtc, toUtcExclusive) = ToUtcRange(FromDate, ToDate);

                var baseQ = db.Sales
                    .AsNoTracking()
                    .Where(x => x.WorkspaceId == WorkspaceId)
                    .Where(x => x.SaleUtc >= fromUtc && x.SaleUtc < toUtcExclusive);

                // Counts first so a truncation note can be set. If a later step fails, that note
                // is hidden behind PageError.
                var total = await baseQ.CountAsync();
                if (total > ExportCap)
                    InfoMessage = $"Export created, but limited to {ExportCap:n0} rows. Narrow filters to export more.";

                // Newest sales come first and Take keeps only ExportCap of them. When the range
                // holds more, the oldest days are missing or totalled from part of their sales.
                // For example, with 6,000 sales the oldest 1,000 are not included.
                var saleDates = await baseQ
                    .OrderByDescending(x => x.SaleUtc)
                    .Select(x => new
                    {
                        x.SaleUtc,
                        x.Total
                    })
                    .Take(ExportCap)
                    .ToListAsync();

                // Same grouping and rounding as LoadAsync, applied only to the sales read above.
                var grouped = saleDates
                    .GroupBy(x => ToLocal(x.SaleUtc).Date)
                    .Select(g => new
                    {
                        Date = g.Key,
                        Count = g.Count(),
                        Revenue = g.Sum(x => x.Total),
                        Average = g.Count() == 0
                            ? 0m
                            : Math.Round(g.Sum(x => x.Total) / g.Count(), 2)
                    })
                    .OrderByDescending(x => x.Date)
                    .ToList();

                // Header and one line per day. The invariant culture gives a dot decimal and no
                // group separators, and the fields are dates and numbers, so none need quoting.
                var sb = new StringBuilder();
                sb.AppendLine("Date,Transactions,Revenue,AvgTicket");

                foreach (var r in grouped)
                {
                    sb.Append(r.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)).Append(',');
                    sb.Append(r.Count.ToString(CultureInfo.InvariantCulture)).Append(',');
                    // Two fixed decimals, for example 1234.5 is written as 1234.50.
                    sb.Append(r.Revenue.ToString("0.00", CultureInfo.InvariantCulture)).Append(',');
                    sb.AppendLine(r.Average.ToString("0.00", CultureInfo.InvariantCulture));
                }

                // Stamped to the minute in local time, so two exports in the same minute get the
                // same name.
                var fileName = $"dorderex-daily-sales-{DateTime.Now:yyyyMMdd-HHmm}.csv";
                // Passes the file name, MIME type and content to a global JavaScript function by
                // that name. If the call fails, InvokeVoidAsync throws and the message lands in
                // PageError.
                await JS.InvokeVoidAsync(
                    "dorderexDownloadTextFile",
                    fileName,
                    "text/csv;charset=utf-8",
                    sb.ToString());
            }
            catch (Exception ex)
            {
                // Failures only set PageError. Rows and metrics from the last load stay as they
                // were.
                PageError = ex.Message;
            }
        }
        finally
        {
            IsExporting = false;
            LoadingState.Hide();
        }
    }

    // ----------------------------
    // Tier logic (kept local report)
    // ----------------------------

    private void ApplyDefaultRangeForTier()
    {
        // Starter gets 7 inclusive days, Pro and Business get 30 (today and the 29 days before).
        // LoadAsync calls this only when resetDatesToTier is true, and the clamp runs afterwards.
        ToDate = DateTime.Today;
        FromDate = Tier switch
        {
            ReportTier.Starter => DateTime.Today.AddDays(-6),
            ReportTier.Pro => DateTime.Today.AddDays(-29),
            ReportTier.Business => DateTime.Today.AddDays(-29),
            _ => DateTime.Today.AddDays(-6)
        };
    }

    /// <summary>
    /// The start is the From day's local midnight, and the end is the local midnight after the To
    /// day, so the whole To day is included. In a UTC+2 zone, for example, a local 00:00 becomes
    /// 22:00 UTC on the previous day. It uses the time zone of the process running this code, so on
    /// a daylight-saving change day the window spans 23 or 25 hours.
    /// </summary>
    private static (DateTime fromUtc, DateTime toUtcExclusive) ToUtcRange(DateTime fromLocalDate, DateTime toLocalDate)
    {
        var fromLocal = fromLocalDate.Date;
        var toLocalExclusive = toLocalDate.Date.AddDays(1);

        var fromUtc = DateTime.SpecifyKind(fromLocal, DateTimeKind.Local).ToUniversalTime();
        var toUtc = DateTime.SpecifyKind(toLocalExclusive, DateTimeKind.Local).ToUniversalTime();

        return (fromUtc, toUtc);
    }

    /// <summary>
    /// A reversed range collapses to the single From day. A range longer than the tier limit keeps
    /// ToDate and moves FromDate. For example, on Starter, day 1 to day 20 is 20 days, more than 7,
    /// so From becomes day 14. Because this writes the fields, the inputs and range label show the
    /// clamped dates after the load.
    /// </summary>
    private void EnforceTierConstraints()
    {
        if (ToDate.Date < FromDate.Date)
            ToDate = FromDate.Date;

        var days = (ToDate.Date - FromDate.Date).Days + 1;
        if (days > MaxRangeDays)
            FromDate = ToDate.Date.AddDays(-(MaxRangeDays - 1));
    }

    /// <summary>
    /// Resolves the workspace through the signed-in user's row. FirstAsync throws when no user
    /// matches the claim, and the caller's catch turns that into PageError.
    /// </summary>
    private async Task<Guid> GetWorkspaceIdAsync(AppDbContext db)
    {
        var auth = await AuthProvider.GetAuthenticationStateAsync();
        var uid = auth.User.FindFirstValue(System.Security.Claims.ClaimTypes.NameIdentifier)!;

        var u = await db.Users.AsNoTracking()
            .FirstAsync(x => x.Id == uid);

        return u.WorkspaceId;
    }

    /// <summary>
    /// Forces the kind to UTC so the value is always converted from UTC into the process's local
    /// zone, whatever kind it was read with.
    /// </summary>
    private static DateTime ToLocal(DateTime utc) =>
        DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime();

    /// <summary>
    /// Checks in order and returns at the first hit. An active paid plan maps by name. An unexpired
    /// trial gives Pro. A local license, license updates, or an unexpired updates date gives Pro.
    /// Active cloud sync gives Pro. Anything else gives Starter.
    /// </summary>
    private static ReportTier DetermineTierFromBilling(WorkspaceBilling b)
    {
        var now = DateTime.UtcNow;

        // A paid plan counts only when it has a name and either its paid-through date or its grace
        // date is still in the future, both compared in UTC.
        var hasPaidCloud =
            !string.IsNullOrWhiteSpace(b.MonthlyPlan) &&
            ((b.PaidThruUtc.HasValue && b.PaidThruUtc.Value > now) ||
             (b.GraceUntilUtc.HasValue && b.GraceUntilUtc.Value > now));

        if (hasPaidCloud)
        {
            var paidTier = (b.MonthlyPlan ?? "").Trim().ToLowerInvariant();

            // The plan name is matched case-insensitively after trimming. An unrecognised name
            // falls back to Starter.
            return paidTier switch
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

        if (b.TrialEndsUtc.HasValue && b.TrialEndsUtc.Value > now)
            return ReportTier.Pro;

        if (b.HasLocalLicense || b.HasLicenseUpdates ||
            (b.UpdatesUntilUtc.HasValue && b.UpdatesUntilUtc.Value > now))
            return ReportTier.Pro;

        // Cloud sync with no paid-through date counts as active, the same as one whose date is
        // still ahead.
        if (b.HasCloudSync &&
            (!b.CloudSyncPaidThruUtc.HasValue || b.CloudSyncPaidThruUtc.Value > now))
            return ReportTier.Pro;

        return ReportTier.Starter;
    }

    /// <summary>
    /// The license check runs before the billing row is used, and when it passes the result is Pro
    /// whatever the billing says, including a Business plan. A workspace without a billing row
    /// resolves to Starter.
    /// </summary>
    private static async Task<ReportTier> ResolveReportTierAsync(AppDbContext db, Guid workspaceId)
    {
        var b = await db.WorkspaceBilling.AsNoTracking()
            .FirstOrDefaultAsync(x => x.WorkspaceId == workspaceId);

        if (await HasMarketplaceSyncLicenseAsync(db, workspaceId))
            return ReportTier.Pro;

        return b is null
            ? ReportTier.Starter
            : DetermineTierFromBilling(b);
    }

    /// <summary>
    /// Returns false for an unresolved workspace without touching the database. Otherwise it asks
    /// whether any active local-product license for the workspace has cloud sync enabled and an
    /// expiry that is missing or still in the future. It returns the EF task directly without
    /// awaiting it.
    /// </summary>
    private static Task<bool> HasMarketplaceSyncLicenseAsync(AppDbContext db, Guid workspaceId)
    {
        if (workspaceId == Guid.Empty)
            return Task.FromResult(false);

        var now = DateTime.UtcNow;

        return db.Licenses.AsNoTracking()
            .AnyAsync(l =>
                l.WorkspaceId == workspaceId &&
                l.Product == "Dorderex.Local" &&
                l.Status == "Active" &&
                l.Entitlements != null &&
                l.Entitlements.CloudSyncEnabled &&
                (
                    !l.Entitlements.CloudSyncUntilUtc.HasValue ||
                    l.Entitlements.CloudSyncUntilUtc.Value > now
                ));
    }
}
