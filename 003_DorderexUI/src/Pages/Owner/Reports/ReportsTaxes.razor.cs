/*
 * Builds an owner-only, server-interactive page that reports taxable sales and tax collected per
 * local calendar day for a date range. It can also download the same daily breakdown as CSV. The
 * filter buttons, query string and date inputs set FromDate, ToDate and the preset. LoadAsync or
 * ExportCsv then resolves the workspace and its report tier, clamps the range to that tier's
 * limit, and queries sales and taxable sale lines through a fresh database context. It folds them
 * into day rows and overall metrics. The hand-written render tree only reads that shared state,
 * and each handler wraps its work in the shared loading overlay's Show/Hide pair.
 */
using System.Globalization;
using System.Security.Claims;
using System.Text;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;

using Dorderex.Core.AppMode;
using Dorderex.Data;
using Dorderex.UI.Services;

namespace Dorderex.UI.Pages.Owner.Reports
{
    [Authorize]
    [Layout(typeof(Dorderex.UI.Layout.Owner.OwnerPortalLayout))]
    [Route("/owner/reports/taxes")]
    [InteractiveServerRenderMode]
    public class ReportsTaxes : ComponentBase
    {
        /// <summary>
        /// Upper bound on how many sales ExportCsv fetches; it is also shown in the toolbar chip
        /// when export is available.
        /// </summary>
        private const int ExportCap = 5000;

        [Inject] private NavigationManager Nav { get; set; } = default!;
        [Inject] private IAppMode AppMode { get; set; } = default!;
        [Inject] private IJSRuntime JS { get; set; } = default!;
        /// <summary>
        /// Each load and export creates its own short-lived context from this factory and disposes
        /// it at the end, so no context is held across event handlers.
        /// </summary>
        [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
        [Inject] private AuthenticationStateProvider AuthProvider { get; set; } = default!;

        /// <summary>
        /// Shared overlay state; every handler that calls Show calls Hide in a finally block, so an
        /// exception cannot leave the overlay visible.
        /// </summary>
        [Inject] private VendorLoadingState LoadingState { get; set; } = default!;

        /// <summary>
        /// Local mode enables export regardless of tier; otherwise the current Tier must match one
        /// of the listed values.
        /// </summary>
        private bool CanExportCsv =>
            AppMode.IsLocal || Tier is ReportTier.Starter or ReportTier.Pro or ReportTier.Business;

        /// <summary>
        /// Picks the export button tooltip: a plan hint in cloud mode, a license hint in local
        /// mode, and a plain description when export is allowed.
        /// </summary>
        private string ExportButtonTitle
        {
            get
            {
                if (!CanExportCsv)
                {
                    if (!AppMode.IsLocal)
                        return "CSV export is included with Essential and higher.";

                    return "Activate a qualifying local license to unlock CSV export.";
                }

                return "Export tax report to CSV.";
            }
        }

        /// <summary>
        /// While true, the filter, preset and refresh buttons are disabled and the breakdown shows
        /// a loading panel instead of the table.
        /// </summary>
        private bool IsLoading;
        private bool IsExporting;
        /// <summary>
        /// RenderMessages shows PageError in preference to InfoMessage; both are cleared at the
        /// start of each load and export.
        /// </summary>
        private string? PageError;
        private string? InfoMessage;

        /// <summary>
        /// Guid.Empty means the workspace is not resolved yet; the first load or export fills it
        /// from the signed-in user and later calls reuse it.
        /// </summary>
        private Guid WorkspaceId = Guid.Empty;
        /// <summary>
        /// Defaults to seven days counting today: today minus 6 through today. This matches the
        /// Last7 preset that _range starts with.
        /// </summary>
        private DateTime FromDate = DateTime.Today.AddDays(-6);
        private DateTime ToDate = DateTime.Today;

        /// <summary>
        /// Highlights one preset button and becomes the "preset" query value; it can keep a stale
        /// value when the dates match no preset.
        /// </summary>
        private RangePreset _range = RangePreset.Last7;

        /// <summary>
        /// Whole-range totals for the summary cards; LoadAsync resets them to zero and "0.00%"
        /// whenever it finds no sales or fails.
        /// </summary>
        private decimal MetricsTax = 0;
        private decimal MetricsTaxable = 0;
        private string MetricsEffectiveRate = "0.00%";

        /// <summary>
        /// Starts at Starter, so MaxRangeDays is 7 until the first load resolves the real tier.
        /// </summary>
        private ReportTier Tier = ReportTier.Starter;

        /// <summary>
        /// Filled in descending date order by LoadAsync. The list instance never changes; it is
        /// cleared and refilled so rendering always sees one collection.
        /// </summary>
        private readonly List<RowVm> Rows = new();

        /// <summary>
        /// Inclusive day count allowed per tier. Any tier other than Starter or Pro gets 730, which
        /// is the Business value.
        /// </summary>
        private int MaxRangeDays => Tier switch
        {
            ReportTier.Starter => 7,
            ReportTier.Pro => 365,
            _ => 730
        };

        /// <summary>
        /// Formatted with the current culture, so month names follow the server thread's culture.
        /// </summary>
        private string RangeLabel => $"{FromDate:MMM d, yyyy} → {ToDate:MMM d, yyyy}";

        /// <summary>
        /// Raw style block emitted as markup on every render; it defines the rp-, st- and db-
        /// classes used by the elements below.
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
        </style>
        """;

        /// <summary>
        /// Top-level render. Each helper gets its own sequence number and opens a region, so
        /// numbering inside a helper starts from 0 without clashing with its siblings.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sets the browser tab title through the framework's PageTitle component, passing the
            // text as its ChildContent fragment.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Taxes Report | Dorderex")));
            builder.CloseComponent();

            builder.AddMarkupContent(2, PageStyles);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "db-shell");

            // The order here is the visual order: hero and toolbar, messages, date filters,
            // summary cards, then the daily table.
            RenderHero(builder, 5);
            RenderMessages(builder, 6);
            RenderFilters(builder, 7);
            RenderSummary(builder, 8);
            RenderBreakdown(builder, 9);

            builder.CloseElement();
        }

        /// <summary>
        /// Renders the back link, description, selected-range chip and a toolbar with presets,
        /// export, refresh and either the export-cap chip or an upgrade notice.
        /// </summary>
        private void RenderHero(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "rp-hero");
            builder.AddMarkupContent(2, "<a class=\"rp-back-link\" href=\"/owner/reports\"><i class=\"bi bi-arrow-left\"></i> <span>Back to Reports</span></a>");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "rp-hero-top");

            builder.OpenElement(5, "div");
            builder.OpenElement(6, "p");
            builder.AddAttribute(7, "class", "rp-page-sub");
            builder.AddContent(8, "Tax collected and taxable sales totals grouped by day for the selected date range.");
            // The two branches use different sequence numbers (9 and 10), so the diff treats the
            // local and cloud sentences as distinct frames.
            if (AppMode.IsLocal)
                builder.AddMarkupContent(9, "<span> Local reporting runs against your local database for fast, offline-first access.</span>");
            else
                builder.AddMarkupContent(10, "<span> Cloud reporting includes synced activity across connected devices.</span>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "rp-range-chip");
            builder.AddMarkupContent(13, "<span class=\"rp-range-chip-label\">Selected Range</span>");
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "rp-range-chip-value");
            builder.AddContent(16, RangeLabel);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "rp-toolbar");

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "rp-preset-group");
            RenderPresetButton(builder, 21, RangePreset.Today, "Today");
            RenderPresetButton(builder, 22, RangePreset.Last7, "Last 7");
            RenderPresetButton(builder, 23, RangePreset.MonthToDate, "MTD");
            builder.CloseElement();

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "rp-toolbar-actions");

            builder.OpenElement(26, "button");
            builder.AddAttribute(27, "class", "st-btn st-btn-outline");
            // ExportCsv is bound as an async callback; the component re-renders after it
            // completes, which updates the button label and messages.
            builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportCsv));
            // The button is disabled when export is not allowed, an export is running, or a load
            // is in progress. ExportCsv also re-checks the first two itself.
            builder.AddAttribute(29, "disabled", !CanExportCsv || IsExporting || IsLoading);
            builder.AddAttribute(30, "title", ExportButtonTitle);
            builder.AddMarkupContent(31, "<i class=\"bi bi-download\"></i>");
            builder.OpenElement(32, "span");
            builder.AddContent(33, IsExporting ? "Exporting..." : "Export CSV");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(34, "button");
            builder.AddAttribute(35, "class", "st-btn st-btn-outline");
            builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Reload));
            builder.AddAttribute(37, "disabled", IsLoading);
            builder.AddMarkupContent(38, "<i class=\"bi bi-arrow-clockwise\"></i>");
            builder.OpenElement(39, "span");
            builder.AddContent(40, IsLoading ? "Loading..." : "Refresh");
            builder.CloseElement();
            builder.CloseElement();

            // Only one of these two branches renders per pass, and each uses its own sequence
            // numbers (41–47 versus 48).
            if (CanExportCsv)
            {
                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "rp-meta-chip");
                builder.AddMarkupContent(43, "<i class=\"bi bi-file-earmark-arrow-down\"></i>");
                builder.OpenElement(44, "span");
                builder.AddContent(45, "Exports up to ");
                builder.AddContent(46, ExportCap.ToString("N0"));
                builder.AddContent(47, " rows");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(48, "<div class=\"rp-meta-chip\"><i class=\"bi bi-lock\"></i> <span>CSV export is included with Essential and higher <a class=\"rp-quiet-link ms-1\" href=\"/checkout\">Upgrade</a></span></div>");
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// Each preset button gets its own region, so the inner sequence numbers 0–5 repeat safely
        /// across the three calls.
        /// </summary>
        private void RenderPresetButton(RenderTreeBuilder builder, int sequence, RangePreset preset, string label)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            // Adds the "active" class only to the button whose preset equals _range, so one button
            // at most is highlighted.
            builder.AddAttribute(1, "class", "st-btn st-btn-outline " + (_range == preset ? "active" : ""));
            builder.AddAttribute(2, "type", "button");
            // The lambda captures this call's preset argument, so each button passes its own value
            // to SetRange.
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetRange(preset)));
            builder.AddAttribute(4, "disabled", IsLoading);
            builder.AddContent(5, label);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Shows at most one banner, with the error taking precedence over the info message;
        /// whitespace-only text counts as empty.
        /// </summary>
        private void RenderMessages(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);

            if (!string.IsNullOrWhiteSpace(PageError))
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "rp-error");
                builder.AddContent(2, PageError);
                builder.CloseElement();
            }
            else if (!string.IsNullOrWhiteSpace(InfoMessage))
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "rp-info");
                builder.AddContent(5, InfoMessage);
                builder.CloseElement();
            }

            builder.CloseRegion();
        }

        /// <summary>
        /// Renders the From and To date inputs, the Apply and Clear buttons, and a help line
        /// showing the tier's maximum range.
        /// </summary>
        private void RenderFilters(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "st-section");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row g-3 align-items-end");

            // The setters only assign the field; nothing reloads until Apply or Refresh runs
            // LoadAsync, which then clamps the range.
            RenderDateInput(builder, 4, "From", FromDate, value => FromDate = value);
            RenderDateInput(builder, 5, "To", ToDate, value => ToDate = value);

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "col-12 col-md-6 d-flex gap-2 flex-wrap justify-content-md-end");

            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "class", "st-btn st-btn-primary");
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyFilters));
            builder.AddAttribute(11, "disabled", IsLoading);
            builder.AddMarkupContent(12, "<i class=\"bi bi-funnel\"></i> <span>Apply</span>");
            builder.CloseElement();

            builder.OpenElement(13, "button");
            builder.AddAttribute(14, "class", "st-btn st-btn-outline");
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearFilters));
            builder.AddAttribute(16, "disabled", IsLoading);
            builder.AddMarkupContent(17, "<i class=\"bi bi-x-circle\"></i> <span>Clear</span>");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "st-help");
            builder.AddContent(20, "Max range: ");
            builder.OpenElement(21, "strong");
            builder.AddAttribute(22, "style", "color:#fff;");
            // Reflects the Tier from the last load, so before the first load finishes it shows the
            // Starter value of 7.
            builder.AddContent(23, MaxRangeDays);
            builder.AddContent(24, " days");
            builder.CloseElement();
            builder.AddMarkupContent(25, ". “Taxable sales” is calculated from receipt lines where <strong style=\"color:#fff;\">Taxable = true</strong>.");
            builder.CloseElement();

            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// Hand-written equivalent of a two-way date binding: it formats the value in and parses
        /// onchange back through the supplied setter.
        /// </summary>
        private void RenderDateInput(RenderTreeBuilder builder, int sequence, string label, DateTime value, Action<DateTime> setter)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12 col-md-3");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "st-form-label");
            builder.AddContent(4, label);
            builder.CloseElement();
            builder.OpenElement(5, "input");
            builder.AddAttribute(6, "class", "form-control st-input");
            builder.AddAttribute(7, "type", "date");
            // The invariant yyyy-MM-dd form is what an HTML date input expects, regardless of
            // server culture.
            builder.AddAttribute(8, "value", BindConverter.FormatValue(value, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            // The binder parses the posted string with the same format and culture. On success it
            // calls the setter and re-renders the component.
            builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder(this, setter, value, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            // Tells the renderer that this onchange handler updates "value", so the browser's
            // edited value is kept in sync during diffing.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Three cards: currency totals formatted with the current culture, and the effective rate
        /// string already formatted by LoadAsync.
        /// </summary>
        private void RenderSummary(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rp-summary");
            RenderSummaryCard(builder, 2, "Tax Collected", MetricsTax.ToString("C"), "bi-percent");
            RenderSummaryCard(builder, 3, "Taxable Sales", MetricsTaxable.ToString("C"), "bi-receipt");
            RenderSummaryCard(builder, 4, "Effective Rate", MetricsEffectiveRate, "bi-calculator");
            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// Static because it only writes the passed values; the icon name is inserted into raw
        /// markup, so it must be a trusted class name such as the literals used above.
        /// </summary>
        private static void RenderSummaryCard(RenderTreeBuilder builder, int sequence, string label, string value, string icon)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rp-summary-card");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "rp-summary-top");
            builder.OpenElement(4, "div");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "rp-summary-label");
            builder.AddContent(7, label);
            builder.CloseElement();
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "rp-summary-value");
            builder.AddContent(10, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(11, $"<div class=\"rp-summary-icon\"><i class=\"bi {icon}\"></i></div>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders the breakdown header with a row count, then a loading panel, an empty panel or
        /// the table. Loading is checked first, so stale Rows are hidden during a reload.
        /// </summary>
        private void RenderBreakdown(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "rp-section");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "rp-section-head");
            builder.AddMarkupContent(4, "<div><div class=\"rp-section-title\">Daily Tax Breakdown</div><div class=\"rp-section-sub\">Daily taxable sales, tax collected, and effective tax rate for the selected range.</div></div>");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "rp-muted-note");
            // Pluralises the count: 1 gives "1 row", while 0 or 3 give "0 rows" or "3 rows".
            builder.AddContent(7, Rows.Count);
            builder.AddContent(8, " row");
            builder.AddContent(9, Rows.Count == 1 ? "" : "s");
            builder.CloseElement();
            builder.CloseElement();

            if (IsLoading)
            {
                builder.AddMarkupContent(10, "<div class=\"rp-empty\"><i class=\"bi bi-hourglass-split me-2\"></i> Loading report...</div>");
            }
            else if (Rows.Count == 0)
            {
                builder.AddMarkupContent(11, "<div class=\"rp-empty\"><i class=\"bi bi-inbox me-2\"></i> No results for the selected filters.</div>");
            }
            else
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "rp-table-wrap");
                // The table component receives RenderTableContent as its child fragment and hosts
                // the colgroup, header and body it writes.
                builder.OpenComponent<Dorderex.UI.Components.Shared.DorderexTable>(14);
                builder.AddAttribute(15, "ChildContent", (RenderFragment)RenderTableContent);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// Writes one body row per RowVm, in the order LoadAsync left them (newest day first).
        /// </summary>
        private void RenderTableContent(RenderTreeBuilder table)
        {
            table.AddMarkupContent(0,
                "<colgroup><col style=\"width: 220px;\"><col style=\"width: 180px;\"><col style=\"width: 220px;\"><col style=\"width: 220px;\"><col style=\"width: 180px;\"></colgroup>");
            table.AddMarkupContent(1,
                "<thead><tr><th><i class=\"bi bi-calendar3 me-1\"></i>Date</th><th class=\"rp-num\">Transactions</th><th class=\"rp-num\">Taxable Sales</th><th class=\"rp-num\">Tax Collected</th><th class=\"rp-num\">Effective Rate</th></tr></thead>");

            table.OpenElement(2, "tbody");
            // The same sequence numbers are reused on every iteration; the diff matches rows by
            // position because no keys are set.
            foreach (var row in Rows)
            {
                table.OpenElement(3, "tr");

                table.OpenElement(4, "td");
                table.AddContent(5, row.Date.ToString("MMM d, yyyy"));
                table.CloseElement();

                table.OpenElement(6, "td");
                table.AddAttribute(7, "class", "rp-num");
                table.AddContent(8, row.Transactions.ToString("N0"));
                table.CloseElement();

                table.OpenElement(9, "td");
                table.AddAttribute(10, "class", "rp-num");
                table.AddContent(11, row.TaxableSales.ToString("C"));
                table.CloseElement();

                table.OpenElement(12, "td");
                table.AddAttribute(13, "class", "rp-num");
                table.AddContent(14, row.TaxCollected.ToString("C"));
                table.CloseElement();

                table.OpenElement(15, "td");
                table.AddAttribute(16, "class", "rp-num");
                // Already a formatted percentage string, built with the invariant culture in
                // LoadAsync.
                table.AddContent(17, row.EffectiveRate);
                table.CloseElement();

                table.CloseElement();
            }
            table.CloseElement();
        }

        /// <summary>
        /// First load: dates and preset come from the query string before LoadAsync runs, so a
        /// shared or refreshed URL reproduces the range.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            LoadingState.Show("Dorderex is preparing your tax report.");
            try
            {
                // Must run before LoadAsync, because the load clamps and queries whatever FromDate
                // and ToDate hold at that point.
                ReadRangeFromQuery();
                await LoadAsync(resetDatesToTier: false);
            }
            finally
            {
                LoadingState.Hide();
            }
        }

        /// <summary>
        /// Re-runs the query for the current dates without touching the URL or the preset.
        /// </summary>
        private async Task Reload()
        {
            LoadingState.Show("Refreshing tax report.");
            try
            {
                await LoadAsync(resetDatesToTier: false);
            }
            finally
            {
                LoadingState.Hide();
            }
        }

        /// <summary>
        /// Apply path: derive the preset from the edited dates, write them to the URL, then load.
        /// The URL holds the dates as entered, before LoadAsync clamps them.
        /// </summary>
        private async Task ApplyFilters()
        {
            LoadingState.Show("Applying tax report filters.");
            try
            {
                // If the edited dates match no preset, the previous preset value is kept and is
                // also what UpdateUrl writes.
                SyncPresetFromDates();
                UpdateUrl();
                await LoadAsync(resetDatesToTier: false);
            }
            finally
            {
                LoadingState.Hide();
            }
        }

        /// <summary>
        /// Resets to the seven-day default (today minus 6 through today), records it in the URL and
        /// reloads.
        /// </summary>
        private async Task ClearFilters()
        {
            LoadingState.Show("Clearing tax report filters.");
            try
            {
                _range = RangePreset.Last7;
                FromDate = DateTime.Today.AddDays(-6);
                ToDate = DateTime.Today;
                UpdateUrl();
                await LoadAsync(resetDatesToTier: false);
            }
            finally
            {
                LoadingState.Hide();
            }
        }

        /// <summary>
        /// Sets the dates for a preset and updates the URL only. The displayed rows change on the
        /// next load, not here.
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
                // Month to date starts on the first of the current month; on the first of the
                // month, From and To are both today.
                FromDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                ToDate = DateTime.Today;
            }

            UpdateUrl();
        }

        /// <summary>
        /// Restores dates and preset from "from", "to" and "preset" query values. Values that fail
        /// to parse leave the field defaults in place.
        /// </summary>
        private void ReadRangeFromQuery()
        {
            var uri = Nav.ToAbsoluteUri(Nav.Uri);
            var q = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(uri.Query);

            // TryParse uses the current culture; the yyyy-MM-dd form written by UpdateUrl parses
            // in common cultures. Any time part is dropped by .Date.
            if (q.TryGetValue("from", out var fromRaw) && DateTime.TryParse(fromRaw.ToString(), out var from))
                FromDate = from.Date;

            if (q.TryGetValue("to", out var toRaw) && DateTime.TryParse(toRaw.ToString(), out var to))
                ToDate = to.Date;

            // An explicit preset wins over matching by dates and does not change the dates. An
            // unknown value keeps the current _range.
            if (q.TryGetValue("preset", out var presetRaw))
            {
                var preset = presetRaw.ToString().Trim().ToLowerInvariant();
                _range = preset switch
                {
                    "today" => RangePreset.Today,
                    "last7" => RangePreset.Last7,
                    "mtd" => RangePreset.MonthToDate,
                    _ => _range
                };
                // Returning here skips SyncPresetFromDates, so a preset given in the URL is not
                // overridden by the dates.
                return;
            }

            // With no preset in the URL, infer it from the dates. If they match no preset, _range
            // stays at its Last7 default.
            SyncPresetFromDates();
        }

        /// <summary>
        /// Checks the three presets in order and sets the first that matches exactly, comparing
        /// date parts only. If none matches, _range is left unchanged.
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

            {
                // Month to date requires From to be day 1 of the current month; on the first of
                // the month the Today check above has already matched.
                if (FromDate.Date == new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1) &&
                    ToDate.Date == DateTime.Today)
                {
                    _range = RangePreset.MonthToDate;
                }
            }
        }

        /// <summary>
        /// Writes preset, from and to into the page's own query string so the range can be shared
        /// or restored by ReadRangeFromQuery.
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

            // AddQueryString URL-encodes the values; the dates use yyyy-MM-dd so they round-trip
            // through ReadRangeFromQuery.
            var url = Microsoft.AspNetCore.WebUtilities.QueryHelpers.AddQueryString(
                "/owner/reports/taxes",
                new Dictionary<string, string?>
                {
                    ["preset"] = preset,
                    ["from"] = FromDate.ToString("yyyy-MM-dd"),
                    ["to"] = ToDate.ToString("yyyy-MM-dd")
                });

            // replace: true avoids a new history entry per change; forceLoad: false keeps the
            // current interactive session instead of reloading the page.
            Nav.NavigateTo(url, forceLoad: false, replace: true);
        }

        /// <summary>
        /// Loads the report. It resolves the workspace and tier, optionally resets the range to the
        /// tier maximum, clamps the range, then fetches sales and taxable line totals and fills
        /// Rows and the metrics.
        /// </summary>
        private async Task LoadAsync(bool resetDatesToTier)
        {
            IsLoading = true;
            PageError = null;
            InfoMessage = null;

            try
            {
                // Disposed when the method exits, including on the early return and on exceptions.
                await using var db = await DbFactory.CreateDbContextAsync();

                // Done once per component; if no user record matches, FirstAsync throws and the
                // catch below shows the message.
                if (WorkspaceId == Guid.Empty)
                    WorkspaceId = await GetWorkspaceIdAsync(db);

                // Tier is resolved before any date logic, because MaxRangeDays depends on it.
                Tier = await ResolveReportTierAsync(db, WorkspaceId);

                // When requested, the range becomes the full tier window ending today. For Pro,
                // From becomes today minus 364, which is 365 days inclusive.
                if (resetDatesToTier)
                {
                    ToDate = DateTime.Today;
                    FromDate = DateTime.Today.AddDays(-(MaxRangeDays - 1));
                }

                // Clamps the fields themselves, so the inputs and range chip show the adjusted
                // range after the load.
                EnforceTierConstraints();

                // Turns the inclusive local dates into a half-open UTC window, which the filter
                // below uses with >= and <.
                var (fromUtc, toUtcExclusive) = ToUtcRange(FromDate, ToDate);

                // Only the workspace and the time window filter the query; no cap applies here,
                // unlike in ExportCsv.
                var salesBase = db.Sales.AsNoTracking()
                    .Where(s => s.WorkspaceId == WorkspaceId)
                    .Where(s => s.SaleUtc >= fromUtc && s.SaleUtc < toUtcExclusive);

                // Projects just the fields needed, so the grouping and summing below run in memory
                // on small objects.
                var sales = await salesBase
                    .Select(s => new
                    {
                        s.Id,
                        s.SaleUtc,
                        s.TaxTotal
                    })
                    .ToListAsync();

                // An empty range clears earlier results and shows an info banner; finally still
                // resets IsLoading.
                if (sales.Count == 0)
                {
                    Rows.Clear();
                    MetricsTax = 0;
                    MetricsTaxable = 0;
                    MetricsEffectiveRate = "0.00%";
                    InfoMessage = "No sales found for this range.";
                    return;
                }

                // The fetched sale ids feed the SQL IN filter below, so taxable totals are fetched
                // only for these sales.
                var saleIds = sales.Select(x => x.Id).ToList();

                // Sums LineTotal of lines marked Taxable, one total per sale. The nullable cast
                // lets a NULL SUM from the database become 0 through ?? instead of failing to
                // materialize.
                var taxableBySaleRows = await db.SaleItems.AsNoTracking()
                    .Where(x => x.WorkspaceId == WorkspaceId)
                    .Where(x => x.Taxable)
                    .Where(x => saleIds.Contains(x.SaleId))
                    .GroupBy(x => x.SaleId)
                    .Select(g => new
                    {
                        SaleId = g.Key,
                        TaxableSales = g.Sum(x => (decimal?)x.LineTotal) ?? 0m
                    })
                    .ToListAsync();

                // Sale ids are unique after GroupBy, so ToDictionary cannot hit a duplicate key.
                var taxableMap = taxableBySaleRows.ToDictionary(x => x.SaleId, x => x.TaxableSales);

                var joined = sales.Select(s =>
                {
                    // Sales with no taxable lines are absent from the map; TryGetValue then leaves
                    // taxable at 0.
                    taxableMap.TryGetValue(s.Id, out var taxable);
                    return new
                    {
                        s.SaleUtc,
                        s.TaxTotal,
                        TaxableSales = taxable
                    };
                }).ToList();

                // Cleared only after both queries succeed. On failure the catch clears it instead.
                Rows.Clear();

                // Buckets sales by the calendar day of their time in the server's local zone, so a
                // sale late at night in UTC may count toward the neighbouring local day.
                var grouped = joined
                    .GroupBy(x => ToLocal(x.SaleUtc).Date)
                    .Select(g =>
                    {
                        var tx = g.Count();
                        var taxable = g.Sum(x => x.TaxableSales);
                        var tax = g.Sum(x => x.TaxTotal);
                        // A day with no taxable sales gets a rate of 0 rather than dividing by
                        // zero. For example, tax 8.25 on taxable 100 gives 0.0825, shown as about
                        // 8.25 percent.
                        var rate = taxable <= 0 ? 0 : tax / taxable;

                        return new RowVm
                        {
                            Date = g.Key,
                            Transactions = tx,
                            TaxableSales = taxable,
                            TaxCollected = tax,
                            EffectiveRate = rate.ToString("P2", CultureInfo.InvariantCulture)
                        };
                    })
                    .OrderByDescending(x => x.Date)
                    .ToList();

                Rows.AddRange(grouped);

                // Range totals come from all joined sales rather than from the rounded display
                // rows. The overall rate is total tax over total taxable sales, not an average of
                // daily rates.
                MetricsTax = joined.Sum(x => x.TaxTotal);
                MetricsTaxable = joined.Sum(x => x.TaxableSales);
                MetricsEffectiveRate = (MetricsTaxable <= 0 ? 0 : MetricsTax / MetricsTaxable)
                    .ToString("P2", CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                // Any failure (missing user, database error) surfaces as the exception message and
                // resets the table and metrics to their empty state.
                PageError = ex.Message;
                Rows.Clear();
                MetricsTax = 0;
                MetricsTaxable = 0;
                MetricsEffectiveRate = "0.00%";
            }
            finally
            {
                // Always cleared, so the buttons re-enable even after the early return or an
                // error.
                IsLoading = false;
            }
        }

        /// <summary>
        /// Builds the daily breakdown for the current range as CSV and hands it to the browser as a
        /// download. Unlike LoadAsync, it caps the sales fetched and keeps rates numeric.
        /// </summary>
        private async Task ExportCsv()
        {
            // Guards against a click while disabled or a second export starting before the first
            // finishes.
            if (!CanExportCsv || IsExporting)
                return;

            // Show is called after the guard, so the early return never leaves an unmatched Show.
            LoadingState.Show("Exporting tax report.");
            IsExporting = true;
            PageError = null;
            InfoMessage = null;

            try
            {
                await using var db = await DbFactory.CreateDbContextAsync();

                if (WorkspaceId == Guid.Empty)
                    WorkspaceId = await GetWorkspaceIdAsync(db);

                // Re-resolves the tier so the clamp below uses current billing rather than the
                // value from the last load.
                Tier = await ResolveReportTierAsync(db, WorkspaceId);

                // Can move FromDate or ToDate, and the on-screen fields change with it even though
                // Rows is not reloaded.
                EnforceTierConstraints();

                var (fromUtc, toUtcExclusive) = ToUtcRange(FromDate, ToDate);

                var salesQuery = db.Sales.AsNoTracking()
                    .Where(s => s.WorkspaceId == WorkspaceId)
                    .Where(s => s.SaleUtc >= fromUtc && s.SaleUtc < toUtcExclusive);

                // The full count is taken before Take, so the cap notice below can tell whether
                // sales were left out.
                var total = await salesQuery.CountAsync();

                // Newest sales first, then at most ExportCap of them. When the cap bites, the
                // oldest sales are dropped, and the oldest day in the file may include only part
                // of its sales.
                var sales = await salesQuery
                    .OrderByDescending(s => s.SaleUtc)
                    .Select(s => new
                    {
                        s.Id,
                        s.SaleUtc,
                        s.TaxTotal
                    })
                    .Take(ExportCap)
                    .ToListAsync();

                // Sets the notice without stopping the export; the ??= below keeps this message
                // instead of overwriting it.
                if (total > ExportCap)
                    InfoMessage = $"Export created, but limited to {ExportCap:n0} rows. Narrow filters to export more.";

                if (sales.Count == 0)
                {
                    // Keeps any message already set and returns before any download; finally still
                    // clears IsExporting and hides the overlay.
                    InfoMessage ??= "No sales found for this range.";
                    return;
                }

                var saleIds = sales.Select(s => s.Id).ToList();
                var taxableBySaleRows = await db.SaleItems.AsNoTracking()
                    .Where(x => x.WorkspaceId == WorkspaceId)
                    .Where(x => x.Taxable)
                    .Where(x => saleIds.Contains(x.SaleId))
                    .GroupBy(x => x.SaleId)
                    .Select(g => new
                    {
                        SaleId = g.Key,
                        TaxableSales = g.Sum(x => (decimal?)x.LineTotal) ?? 0m
                    })
                    .ToListAsync();

                var taxableMap = taxableBySaleRows.ToDictionary(x => x.SaleId, x => x.TaxableSales);

                var joined = sales.Select(s =>
                {
                    taxableMap.TryGetValue(s.Id, out var taxable);
                    return new
                    {
                        s.SaleUtc,
                        s.TaxTotal,
                        TaxableSales = taxable
                    };
                }).ToList();

                // Same per-day grouping and zero-taxable rule as LoadAsync, but EffectiveRate
                // stays a decimal so the CSV can use its own format.
                var grouped = joined
                    .GroupBy(x => ToLocal(x.SaleUtc).Date)
                    .Select(g =>
                    {
                        var tx = g.Count();
                        var taxable = g.Sum(x => x.TaxableSales);
                        var tax = g.Sum(x => x.TaxTotal);
                        // Same guard as in LoadAsync: a day with no taxable sales gets a rate of 0
                        // instead of a division by zero.
                        var rate = taxable <= 0 ? 0 : tax / taxable;

                        return new
                        {
                            Date = g.Key,
                            Transactions = tx,
                            TaxableSales = taxable,
                            TaxCollected = tax,
                            EffectiveRate = rate
                        };
                    })
                    .OrderByDescending(x => x.Date)
                    .ToList();

                // Fields are dates and numbers only, so none need CSV quoting or escaping.
                var sb = new StringBuilder();
                sb.AppendLine("Date,Transactions,TaxableSales,TaxCollected,EffectiveRate");

                foreach (var row in grouped)
                {
                    // Invariant ISO dates and numbers keep the file independent of server culture,
                    // such as a comma decimal separator that would split fields.
                    sb.Append(row.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)).Append(',');
                    sb.Append(row.Transactions.ToString(CultureInfo.InvariantCulture)).Append(',');
                    sb.Append(row.TaxableSales.ToString("0.00", CultureInfo.InvariantCulture)).Append(',');
                    sb.Append(row.TaxCollected.ToString("0.00", CultureInfo.InvariantCulture)).Append(',');
                    // The rate is written as a fraction, not a percentage: 0.0825 rather than 8.25
                    // percent.
                    sb.AppendLine(row.EffectiveRate.ToString("0.0000", CultureInfo.InvariantCulture));
                }

                // Named from the server's local time to the minute, so two exports in the same
                // minute get the same name.
                var fileName = $"dorderex-taxes-{DateTime.Now:yyyyMMdd-HHmm}.csv";

                // Calls a browser-side function by name with the file name, MIME type and full
                // text. An interop failure is caught below and shown as PageError.
                await JS.InvokeVoidAsync(
                    "dorderexDownloadTextFile",
                    fileName,
                    "text/csv;charset=utf-8",
                    sb.ToString());
            }
            catch (Exception ex)
            {
                // Shows the failure message; Rows and the metrics from the last load stay as they
                // were.
                PageError = ex.Message;
            }
            finally
            {
                // Cleared before Hide so the export button is usable again whichever path ended
                // the export.
                IsExporting = false;
                LoadingState.Hide();
            }
        }

        /// <summary>
        /// Converts an inclusive local date range to a half-open UTC window. For example, From and
        /// To both set to day D give D 00:00 local up to D+1 00:00 local. In a zone at UTC−5 that
        /// is 05:00 UTC on D to 05:00 UTC on D+1.
        /// </summary>
        private static (DateTime fromUtc, DateTime toUtcExclusive) ToUtcRange(DateTime fromLocalDate, DateTime toLocalDate)
        {
            var fromLocal = fromLocalDate.Date;
            var toLocalExclusive = toLocalDate.Date.AddDays(1);

            // SpecifyKind marks the value as local, so ToUniversalTime applies the server's zone
            // offset, including any daylight-saving offset in effect on that date.
            var fromUtc = DateTime.SpecifyKind(fromLocal, DateTimeKind.Local).ToUniversalTime();
            var toUtcExclusive = DateTime.SpecifyKind(toLocalExclusive, DateTimeKind.Local).ToUniversalTime();

            return (fromUtc, toUtcExclusive);
        }

        /// <summary>
        /// Treats stored sale times as UTC whatever their Kind, then shifts them into the server's
        /// local zone for day grouping.
        /// </summary>
        private static DateTime ToLocal(DateTime utc)
            => DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime();

        /// <summary>
        /// Orders and limits the range in place: a reversed range collapses to the From day, and an
        /// overlong range keeps To and moves From forward.
        /// </summary>
        private void EnforceTierConstraints()
        {
            // For example, From D and To D−3 becomes From D and To D, which is one day.
            if (ToDate.Date < FromDate.Date)
                ToDate = FromDate.Date;

            // Inclusive count. On Starter (7 days), From D−10 to To D gives 11 days, so From
            // becomes D−6.
            var days = (ToDate.Date - FromDate.Date).Days + 1;
            if (days > MaxRangeDays)
                FromDate = ToDate.Date.AddDays(-(MaxRangeDays - 1));
        }

        /// <summary>
        /// Looks up the signed-in user's record by the NameIdentifier claim and returns its
        /// workspace. FirstAsync throws if no record matches, and callers turn that into PageError.
        /// </summary>
        private async Task<Guid> GetWorkspaceIdAsync(AppDbContext db)
        {
            var authState = await AuthProvider.GetAuthenticationStateAsync();
            var uid = authState.User.FindFirstValue(ClaimTypes.NameIdentifier);

            var u = await db.Users.AsNoTracking().FirstAsync(x => x.Id == uid);

            return u.WorkspaceId;
        }

        /// <summary>
        /// A qualifying local license with cloud sync returns Pro before billing is considered.
        /// Otherwise a workspace with no billing row is Starter, and one with a row is mapped by
        /// DetermineTierFromBilling.
        /// </summary>
        private static async Task<ReportTier> ResolveReportTierAsync(AppDbContext db, Guid workspaceId)
        {
            // The billing row is read before the license check, so this query runs even when the
            // license check then decides the tier.
            var b = await db.WorkspaceBilling
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.WorkspaceId == workspaceId);

            // Because this check comes first, such a license yields Pro even if billing alone
            // would map to Business.
            if (await HasMarketplaceSyncLicenseAsync(db, workspaceId))
                return ReportTier.Pro;

            return b is null ? ReportTier.Starter : DetermineTierFromBilling(b);
        }

        /// <summary>
        /// True when the workspace has an active local-product license whose entitlements enable
        /// cloud sync, and that sync has no end time or ends after now.
        /// </summary>
        private static Task<bool> HasMarketplaceSyncLicenseAsync(AppDbContext db, Guid workspaceId)
        {
            // An unresolved workspace never matches, so no query is sent for it.
            if (workspaceId == Guid.Empty)
                return Task.FromResult(false);

            var now = DateTime.UtcNow;

            // The whole condition is inside AnyAsync, so it is evaluated by the database and only
            // a yes/no result comes back.
            return db.Licenses
                .AsNoTracking()
                .AnyAsync(l =>
                    l.WorkspaceId == workspaceId &&
                    l.Product == "Dorderex.Local" &&
                    l.Status == "Active" &&
                    l.Entitlements != null &&
                    l.Entitlements.CloudSyncEnabled &&
                    (!l.Entitlements.CloudSyncUntilUtc.HasValue || l.Entitlements.CloudSyncUntilUtc.Value > now));
        }

        /// <summary>
        /// Maps a billing row to a tier. A monthly plan counts only while paid or in grace; without
        /// one, any active one-time entitlement gives Pro, and otherwise the result is Starter.
        /// </summary>
        private static ReportTier DetermineTierFromBilling(Dorderex.Data.Entities.WorkspaceBilling b)
        {
            var now = DateTime.UtcNow;

            // A named plan alone is not enough: PaidThruUtc or GraceUntilUtc must also be in the
            // future. If both are past, the one-time checks below decide.
            var hasMonthlyActive =
                !string.IsNullOrWhiteSpace(b.MonthlyPlan) &&
                ((b.PaidThruUtc.HasValue && b.PaidThruUtc.Value > now) ||
                 (b.GraceUntilUtc.HasValue && b.GraceUntilUtc.Value > now));

            if (hasMonthlyActive)
            {
                // Normalised with trim and lower case, so " Pro " and "PRO" both match "pro".
                var plan = (b.MonthlyPlan ?? "").Trim().ToLowerInvariant();

                // Two names map to each tier. Unrecognised plan names fall back to Starter even
                // while the plan is active.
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

            // Flags count on their own, dated entitlements only while in the future, and cloud
            // sync counts when it has no paid-through date or one after now.
            var anyOneTimeActive =
                (b.TrialEndsUtc.HasValue && b.TrialEndsUtc.Value > now) ||
                b.HasLocalLicense ||
                b.HasLicenseUpdates ||
                (b.UpdatesUntilUtc.HasValue && b.UpdatesUntilUtc.Value > now) ||
                (b.HasCloudSync && (!b.CloudSyncPaidThruUtc.HasValue || b.CloudSyncPaidThruUtc.Value > now));

            if (anyOneTimeActive)
                return ReportTier.Pro;

            return ReportTier.Starter;
        }

        /// <summary>
        /// Preset ranges selectable from the toolbar; they serialize to "today", "last7" and "mtd"
        /// in the URL.
        /// </summary>
        private enum RangePreset
        {
            Today,
            Last7,
            MonthToDate
        }

        /// <summary>
        /// Report tiers that control MaxRangeDays and export eligibility.
        /// </summary>
        private enum ReportTier
        {
            Starter,
            Pro,
            Business
        }

        /// <summary>
        /// One display row of the daily table. EffectiveRate is stored preformatted because the
        /// table shows it as-is.
        /// </summary>
        private sealed class RowVm
        {
            public DateTime Date { get; set; }
            public int Transactions { get; set; }
            public decimal TaxableSales { get; set; }
            public decimal TaxCollected { get; set; }
            public string EffectiveRate { get; set; } = "0.00%";
        }

        /// <summary>
        /// Nested attribute type that the [InteractiveServerRenderMode] on this component resolves
        /// to; it selects interactive server rendering for the page.
        /// </summary>
        private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
        {
            public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
        }
    }
}
