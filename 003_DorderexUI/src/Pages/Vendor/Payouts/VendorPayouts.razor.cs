/*
 * Renders a vendor's payout page. The page has a date-range toolbar, five summary cards, a list of
 * recent payout statements, a chronological table of estimate lines and a calculation breakdown.
 * LoadAsync is the single data path: it resets every total, resolves the current vendor context,
 * queries sale items, payout adjustments and statements through a fresh database context, and
 * stores the results in fields. The render methods only read those fields. The preset select, the
 * This Month button and the Refresh button all end in LoadAsync. Editing a date field only updates
 * that field, and the page reloads when Refresh is clicked.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Components.Shared;
using Dorderex.UI.Layout.Vendor;
using Dorderex.UI.Services;
using System.Linq;
using System.Linq.Expressions;

namespace Dorderex.UI.Pages.Vendor.Payouts
{
    /// <summary>
    /// The page is routed at /vendor/payouts, requires an authenticated user, renders inside
    /// VendorLayout and runs in interactive server mode through the nested attribute, which lets
    /// the onclick and onchange handlers below reach the server.
    /// </summary>
    [Authorize]
    [Microsoft.AspNetCore.Components.Layout(typeof(VendorLayout))]
    [Route("/vendor/payouts")]
    [VendorPayouts.InteractiveServerModeAttribute]
    public class VendorPayouts : ComponentBase
    {
        /// <summary>
        /// Shared by the page's own overlay and by the injected VendorLoadingState, so both loading
        /// indicators show the same text.
        /// </summary>
        private const string LoadingMessage = "Dorderex is preparing your data.";

        /// <summary>
        /// Each Value here must match a case label in OnPresetChangedAsync, or selecting it falls
        /// through to the default branch and reloads without changing the dates. Array order is the
        /// order of the options in the select.
        /// </summary>
        private static readonly (string Value, string Text)[] PresetOptions =
        {
            ("this-month", "This Month"),
            ("last-month", "Last Month"),
            ("last-30", "Last 30 Days"),
            ("custom", "Custom")
        };

        /// <summary>
        /// Raw style block emitted as markup on every render. Because it sits at a fixed sequence
        /// number with constant text, the renderer's diff treats it as unchanged after the first
        /// render. It also styles the overlay classes and the custom select arrow used by the
        /// toolbar.
        /// </summary>
        private const string PageStyles = """
            <style>
                .vp-payout-toolbar .st-card,
                .vp-payout-grid,
                .vp-payout-summary .st-card,
                .vp-payout-sidecard {
                    border: 1px solid rgba(255,255,255,.10);
                    background: linear-gradient(180deg, rgba(255,255,255,.035), rgba(255,255,255,.02));
                    box-shadow: 0 18px 36px rgba(0,0,0,.18);
                }

                .vp-payout-toolbar .st-card,
                .vp-payout-summary .st-card,
                .vp-payout-sidecard {
                    border-radius: 18px;
                }

                .vp-payout-grid {
                    border-radius: 22px;
                    overflow: hidden;
                }

                .vp-payout-toolbar .st-card {
                    display: flex;
                    flex-direction: column;
                    justify-content: center;
                }

                .vp-payout-toolbar .st-input,
                .vp-payout-toolbar .st-select {
                    width: 100%;
                    max-width: 100%;
                    display: block;
                }

                .vp-payout-toolbar select.st-input,
                .vp-payout-toolbar select.st-select {
                    color-scheme: dark;
                    background-color: rgba(255,255,255,.05);
                    color: rgba(234,242,255,.94);
                }

                .vp-payout-toolbar select.st-input option,
                .vp-payout-toolbar select.st-select option {
                    background: #0f172a;
                    color: rgba(234,242,255,.94);
                }

                .vp-payout-toolbar button.st-btn.st-btn-primary:hover,
                .vp-payout-toolbar button.st-btn.st-btn-primary:focus-visible,
                .vp-payout-toolbar button.st-btn.st-btn-primary:hover span,
                .vp-payout-toolbar button.st-btn.st-btn-primary:focus-visible span,
                .vp-payout-toolbar button.st-btn.st-btn-primary:hover i.bi,
                .vp-payout-toolbar button.st-btn.st-btn-primary:focus-visible i.bi,
                .st-vendor-shell-public .vp-payout-toolbar button.st-btn.st-btn-primary:hover,
                .st-vendor-shell-public .vp-payout-toolbar button.st-btn.st-btn-primary:focus-visible,
                .st-vendor-shell-public .vp-payout-toolbar button.st-btn.st-btn-primary:hover span,
                .st-vendor-shell-public .vp-payout-toolbar button.st-btn.st-btn-primary:focus-visible span,
                .st-vendor-shell-public .vp-payout-toolbar button.st-btn.st-btn-primary:hover i.bi,
                .st-vendor-shell-public .vp-payout-toolbar button.st-btn.st-btn-primary:focus-visible i.bi {
                    color: #0f172a !important;
                    -webkit-text-fill-color: #0f172a !important;
                    opacity: 1 !important;
                }

                .vp-payout-stat {
                    display: flex;
                    flex-direction: column;
                    justify-content: center;
                    min-height: 100%;
                }

                .vp-payout-stat-label {
                    color: rgba(234,242,255,.62);
                    font-size: .78rem;
                    font-weight: 900;
                    letter-spacing: .06em;
                    text-transform: uppercase;
                    margin-bottom: 6px;
                }

                .vp-payout-stat-value {
                    color: #fff;
                    font-size: 1.4rem;
                    font-weight: 950;
                    line-height: 1;
                }

                .vp-payout-stat-sub {
                    color: rgba(234,242,255,.66);
                    font-size: .9rem;
                    font-weight: 700;
                    margin-top: 6px;
                }

                .vp-payout-stat.net {
                    border: 1px solid rgba(140,190,255,.22);
                    background: linear-gradient(180deg, rgba(126,176,255,.10), rgba(255,255,255,.03)), rgba(12,16,24,.95);
                }

                .vp-payout-empty {
                    display: grid;
                    place-items: center;
                    gap: 10px;
                    min-height: 220px;
                    text-align: center;
                    color: rgba(234,242,255,.72);
                    font-weight: 760;
                }

                .vp-payout-empty i {
                    font-size: 2rem;
                    color: rgba(56,189,248,.9);
                }

                .vp-payout-table {
                    margin-bottom: 0;
                    --bs-table-bg: transparent;
                    --bs-table-color: rgba(234,242,255,.88);
                    --bs-table-border-color: rgba(255,255,255,.08);
                    --bs-table-striped-bg: rgba(255,255,255,.02);
                    --bs-table-hover-bg: rgba(255,255,255,.03);
                }

                .vp-payout-table thead th {
                    color: rgba(234,242,255,.66);
                    font-size: .78rem;
                    font-weight: 900;
                    letter-spacing: .06em;
                    text-transform: uppercase;
                    border-bottom: 1px solid rgba(255,255,255,.10);
                    padding: 14px 16px;
                    background: rgba(255,255,255,.025);
                    white-space: nowrap;
                }

                .vp-payout-table tbody td {
                    padding: 14px 16px;
                    vertical-align: middle;
                    border-top: 1px solid rgba(255,255,255,.06);
                }

                .vp-payout-main {
                    color: #fff;
                    font-weight: 900;
                    line-height: 1.15;
                    margin-bottom: 4px;
                }

                .vp-payout-sub {
                    color: rgba(234,242,255,.64);
                    font-size: .9rem;
                    font-weight: 700;
                    line-height: 1.35;
                }

                .vp-payout-muted {
                    color: rgba(234,242,255,.72);
                    font-weight: 700;
                }

                .vp-payout-strong {
                    color: #fff;
                    font-weight: 900;
                }

                .vp-payout-badge {
                    display: inline-flex;
                    align-items: center;
                    justify-content: center;
                    padding: .38rem .68rem;
                    border-radius: 999px;
                    font-size: .78rem;
                    font-weight: 850;
                    letter-spacing: .01em;
                    color: rgba(234,242,255,.84);
                    background: rgba(255,255,255,.06);
                    border: 1px solid rgba(255,255,255,.10);
                }

                .vp-payout-badge.estimated {
                    background: rgba(108,150,255,.12);
                    border-color: rgba(108,150,255,.20);
                }

                .vp-payout-kv {
                    display: grid;
                    gap: 10px;
                }

                .vp-payout-kv > div {
                    display: flex;
                    justify-content: space-between;
                    gap: 14px;
                    padding: 10px 0;
                    border-top: 1px solid rgba(255,255,255,.07);
                }

                .vp-payout-kv > div:first-child {
                    border-top: 0;
                    padding-top: 0;
                }

                .vp-payout-kv span {
                    color: rgba(234,242,255,.78);
                    font-weight: 750;
                }

                .vp-payout-kv strong {
                    color: #fff;
                    font-weight: 900;
                    text-align: right;
                }

                .vp-payout-note {
                    margin-top: 12px;
                    color: rgba(234,242,255,.62);
                    font-size: .92rem;
                    font-weight: 700;
                    line-height: 1.55;
                }

                .vp-payout-clickable-row {
                    cursor: pointer;
                }

                .vp-payout-clickable-row:hover td {
                    background: rgba(255,255,255,.02);
                }

                @media (max-width: 767.98px) {
                    .vp-payout-stat-value {
                        font-size: 1.25rem;
                    }

                    .vp-payout-kv > div {
                        flex-direction: column;
                        gap: 4px;
                    }

                    .vp-payout-kv strong {
                        text-align: left;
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
                    animation: st-spin .9s linear infinite;
                }

                @keyframes st-spin {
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

                /* Fix dropdown arrow alignment */
                .vp-payout-toolbar select.st-input {
                    appearance: none;
                    -webkit-appearance: none;
                    -moz-appearance: none;
                    padding-right: 38px; /* creates space for arrow */
                    background-position: right 12px center;
                    background-repeat: no-repeat;
                    background-size: 12px;
                    /* custom arrow */
                    background-image: url("data:image/svg+xml,%3Csvg xmlns='http://www.w3.org/2000/svg' fill='%23eaf2ff' viewBox='0 0 20 20'%3E%3Cpath d='M5.5 7l4.5 4 4.5-4'/%3E%3C/svg%3E");
                }
            </style>
            """;

        /// <summary>
        /// True only while LoadAsync runs. It shows the overlay, disables Refresh and switches the
        /// button label to "Refreshing...".
        /// </summary>
        private bool IsLoading = false;
        /// <summary>
        /// Starts as "this-month" so the select agrees with the initial DateFrom and DateTo values
        /// below.
        /// </summary>
        private string SelectedPreset = "this-month";
        /// <summary>
        /// Local calendar date of the first day of the current month, such as the 1st when today is
        /// the 15th. LoadAsync uses it as the inclusive lower bound.
        /// </summary>
        private DateTime DateFrom = new(DateTime.Today.Year, DateTime.Today.Month, 1);
        /// <summary>
        /// Inclusive end date as the user sees it. LoadAsync turns it into an exclusive bound by
        /// adding one day.
        /// </summary>
        private DateTime DateTo = DateTime.Today;
        /// <summary>
        /// Sum of the selected vendor's sale line totals in the range. It is reset to zero at the
        /// start of every load, so an early return leaves the cards at zero.
        /// </summary>
        private decimal GrossSales = 0m;
        private decimal CommissionTotal = 0m;
        /// <summary>
        /// Sum of positive adjustment amounts, meaning deductions.
        /// </summary>
        private decimal RentAndFeesTotal = 0m;
        /// <summary>
        /// Sum of the absolute values of negative adjustment amounts, meaning credits, so it is
        /// displayed as a positive number.
        /// </summary>
        private decimal CreditsTotal = 0m;
        /// <summary>
        /// Computed last in LoadAsync from the four totals above. Example: 1000 gross, 150
        /// commission, 200 rent, 25 credits gives 675.
        /// </summary>
        private decimal NetPayout = 0m;
        /// <summary>
        /// Count of distinct sale ids, not of line items. Three items from one sale count as one
        /// sale.
        /// </summary>
        private int SalesCount = 0;

        /// <summary>
        /// Estimate lines built by LoadAsync in insertion order: sale and commission rows first,
        /// then adjustments. RenderEstimate sorts them by date when drawing.
        /// </summary>
        private List<StatementRowVm> StatementRows = new();
        /// <summary>
        /// Replaced by a new list on each successful load. It holds at most the 20 newest
        /// statements for the vendor and ignores the selected date range.
        /// </summary>
        private List<VendorPayoutStatement> Statements = new();

        [Inject] private VendorLoadingState LoadingState { get; set; } = default!;

        /// <summary>
        /// Top-level render with three parts: the browser title, the VendorPage shell wrapping all
        /// page content, and the loading overlay.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Payouts | Dorderex Vendor")));
            builder.CloseComponent();

            // The style markup is placed before the shell so the classes exist when the shell's
            // content renders.
            builder.AddMarkupContent(2, PageStyles);

            builder.OpenComponent<VendorPage>(3);
            // An empty Title is passed and only the subtitle describes the page. The browser title
            // comes from PageTitle above.
            builder.AddComponentParameter(4, "Title", "");
            builder.AddComponentParameter(5, "Subtitle", "Review your sales, commission, booth rent, and other deductions for the selected payout period.");
            // The content is supplied as a method group, so RenderPageContent runs with the
            // shell's builder each time the shell renders its child content.
            builder.AddComponentParameter(6, "ChildContent", (RenderFragment)RenderPageContent);
            builder.CloseComponent();

            // The overlay is added after the shell so it stacks over the page while LoadAsync is
            // running.
            if (IsLoading)
            {
                builder.OpenComponent<DorderexLoadingOverlay>(7);
                builder.AddComponentParameter(8, "Message", LoadingMessage);
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Each section is wrapped in its own region. This gives each helper a separate
        /// sequence-number space, so the helpers can reuse numbers from 0 without clashing in the
        /// diff.
        /// </summary>
        private void RenderPageContent(RenderTreeBuilder builder)
        {
            builder.OpenRegion(0);
            RenderToolbar(builder);
            builder.CloseRegion();

            builder.OpenRegion(1);
            RenderSummaryCards(builder);
            builder.CloseRegion();

            builder.OpenRegion(2);
            RenderStatements(builder);
            builder.CloseRegion();

            // Row that places the estimate table (7 of 12 columns on extra-large screens) beside
            // the breakdown card (5 of 12).
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "row g-3 mt-1");

            builder.OpenRegion(5);
            RenderEstimate(builder);
            builder.CloseRegion();

            builder.OpenRegion(6);
            RenderBreakdown(builder);
            builder.CloseRegion();

            builder.CloseElement();
        }

        /// <summary>
        /// Builds the four toolbar columns: the preset select, the From and To date fields, and the
        /// action buttons.
        /// </summary>
        private void RenderToolbar(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row g-3 mb-3 vp-payout-toolbar");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-12 col-lg-3");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "st-card p-3 h-100");
            builder.AddMarkupContent(6, "<label class=\"st-label mb-2\">Preset</label>");
            builder.OpenElement(7, "select");
            builder.AddAttribute(8, "class", "st-input");
            // The displayed value is SelectedPreset formatted by BindConverter, which is the same
            // pairing that two-way binding uses.
            builder.AddAttribute(9, "value", BindConverter.FormatValue(SelectedPreset));
            // The binder converts the posted option value to a string, stores it and then
            // recomputes the dates and reloads. The trailing SelectedPreset argument is the
            // current value the binder uses for conversion.
            builder.AddAttribute(10, "onchange", EventCallback.Factory.CreateBinder(this, async (string? value) =>
            {
                // A null value becomes an empty string, which hits the default branch in
                // OnPresetChangedAsync: the dates are kept and the data still reloads.
                SelectedPreset = value ?? string.Empty;
                await OnPresetChangedAsync();
            }, SelectedPreset));
            // Marks value as the attribute the binder updates. Later renders then reconcile
            // against what the browser already holds and do not overwrite a user's in-progress
            // change.
            builder.SetUpdatesAttributeName("value");

            // The same sequence numbers repeat on each loop pass. This is allowed because the
            // options are siblings generated from a fixed array.
            foreach (var (value, text) in PresetOptions)
            {
                builder.OpenElement(11, "option");
                builder.AddAttribute(12, "value", value);
                builder.AddContent(13, text);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenRegion(14);
            // The setter lambda only assigns the field. The expression lambda identifies the field
            // for InputDate. Neither one triggers a reload.
            RenderDateField(builder, "From", DateFrom, value => DateFrom = value, () => DateFrom);
            builder.CloseRegion();

            builder.OpenRegion(15);
            RenderDateField(builder, "To", DateTo, value => DateTo = value, () => DateTo);
            builder.CloseRegion();

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "col-12 col-lg-3");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "h-100 d-flex align-items-center justify-content-center");
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "d-flex gap-2 flex-wrap justify-content-center");

            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "class", "st-btn st-btn-outline");
            // Resets both the preset and the dates to the current month, then reloads, even if the
            // select already shows "this-month".
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SetThisMonthAsync));
            builder.AddMarkupContent(25, "<i class=\"bi bi-calendar3\"></i> <span>This Month</span>");
            builder.CloseElement();

            builder.OpenElement(26, "button");
            builder.AddAttribute(27, "class", "st-btn st-btn-primary");
            // Reloads with the current DateFrom and DateTo. This is the only way custom date edits
            // take effect.
            builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            // Disabling the button while IsLoading is true prevents a second overlapping click
            // from this button during a load.
            builder.AddAttribute(29, "disabled", IsLoading);
            builder.AddMarkupContent(30, "<i class=\"bi bi-arrow-repeat\"></i> ");
            builder.OpenElement(31, "span");
            builder.AddContent(32, IsLoading ? "Refreshing..." : "Refresh");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Shared by the From and To fields. It renders one labelled card holding an InputDate
        /// bound through the given setter and expression.
        /// </summary>
        private void RenderDateField(RenderTreeBuilder builder, string label, DateTime value, Action<DateTime> setValue, Expression<Func<DateTime>> valueExpression)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12 col-md-6 col-lg-3");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "st-card p-3 h-100");

            builder.OpenElement(4, "label");
            builder.AddAttribute(5, "class", "st-label mb-2");
            builder.AddContent(6, label);
            builder.CloseElement();

            builder.OpenComponent<InputDate<DateTime>>(7);
            builder.AddComponentParameter(8, "class", "st-input");
            builder.AddComponentParameter(9, "Value", value);
            // The callback is created with this component as receiver, so after the setter runs
            // the page re-renders and shows the new date in the estimate header.
            builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, setValue));
            // InputBase components require ValueExpression to identify the bound field, which is
            // why each caller passes a lambda that returns the same field it sets.
            builder.AddComponentParameter(11, "ValueExpression", valueExpression);
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Five cards in one row. Sequence numbers 2 to 6 are handed to RenderStatCard, which opens
        /// a region at each one.
        /// </summary>
        private void RenderSummaryCards(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row g-3 mb-3 vp-payout-summary");

            // The subtitle is a render fragment so that the numeric count and the text can be
            // added as separate content nodes.
            RenderStatCard(builder, 2, "st-card p-3 h-100 vp-payout-stat", "Gross Sales", Money(GrossSales), sub =>
            {
                sub.AddContent(0, SalesCount);
                sub.AddContent(1, " sale(s) in selected period");
            });

            RenderStatCard(builder, 3, "st-card p-3 h-100 vp-payout-stat", "Commission", Money(CommissionTotal),
                sub => sub.AddContent(0, "Platform / booth commission withheld"));

            RenderStatCard(builder, 4, "st-card p-3 h-100 vp-payout-stat", "Rent / Fees", Money(RentAndFeesTotal),
                sub => sub.AddContent(0, "Rent and other deductions"));

            RenderStatCard(builder, 5, "st-card p-3 h-100 vp-payout-stat", "Credits", Money(CreditsTotal),
                sub => sub.AddContent(0, "Credits applied back to you"));

            // The extra "net" class gives this card the highlighted border and background from
            // PageStyles. The badge marks the figure as an estimate.
            RenderStatCard(builder, 6, "st-card p-3 h-100 vp-payout-stat net", "Estimated Net Payout", Money(NetPayout),
                sub => sub.AddMarkupContent(0, "<span class=\"vp-payout-badge estimated\"><i class=\"bi bi-info-circle\"></i> <span>Estimated</span></span>"));

            builder.CloseElement();
        }

        /// <summary>
        /// Static helper. Opening a region at the caller's sequence lets every card use the same
        /// internal numbers, 0 to 12, without clashing with the other cards.
        /// </summary>
        private static void RenderStatCard(RenderTreeBuilder builder, int sequence, string cardClass, string label, string value, RenderFragment subContent)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12 col-md-6 col-xl");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", cardClass);

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "vp-payout-stat-label");
            builder.AddContent(6, label);
            builder.CloseElement();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "vp-payout-stat-value");
            builder.AddContent(9, value);
            builder.CloseElement();

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "vp-payout-stat-sub");
            // The subContent fragment is rendered inside the sub div with the same builder at this
            // position.
            builder.AddContent(12, subContent);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// Statements card. Its header is always shown, followed by either an empty-state message
        /// or a table of Statements.
        /// </summary>
        private void RenderStatements(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "st-card p-0 overflow-hidden vp-payout-grid mb-3");
            builder.AddMarkupContent(2, "<div class=\"p-3 p-lg-4\"><div class=\"st-title h6 mb-1\">Statements</div><div class=\"st-muted mb-3\">Official payout records will appear here as they are created and finalized.</div></div>");

            // No statements gives the empty state. This also occurs when LoadAsync returned early
            // for a missing vendor context.
            if (Statements.Count == 0)
            {
                builder.AddMarkupContent(3, "<div class=\"p-4 pt-0\"><div class=\"vp-payout-empty\"><i class=\"bi bi-wallet2\"></i><div>No payout statements are available yet.</div></div></div>");
            }
            else
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "table-responsive");
                builder.OpenElement(6, "table");
                builder.AddAttribute(7, "class", "table align-middle mb-0 vp-payout-table");
                builder.AddMarkupContent(8, "<thead><tr><th style=\"min-width:170px;\">Statement</th><th style=\"min-width:220px;\">Period</th><th style=\"min-width:130px;\">Status</th><th class=\"text-end\" style=\"min-width:130px;\">Net Payout</th></tr></thead>");
                builder.OpenElement(9, "tbody");

                // Rows keep the query order, newest CreatedUtc first.
                foreach (var statement in Statements)
                {
                    builder.OpenElement(10, "tr");
                    builder.AddAttribute(11, "class", "vp-payout-clickable-row");
                    // A C# foreach gives each iteration its own statement variable, so each row's
                    // click handler opens that row's own Id.
                    builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenStatement(statement.Id)));

                    builder.OpenElement(13, "td");
                    builder.OpenElement(14, "div");
                    builder.AddAttribute(15, "class", "vp-payout-main");
                    builder.AddContent(16, statement.StatementNumber);
                    builder.CloseElement();
                    builder.OpenElement(17, "div");
                    builder.AddAttribute(18, "class", "vp-payout-sub");
                    // The creation time is converted from UTC to server-local time before
                    // formatting.
                    builder.AddContent(19, statement.CreatedUtc.ToLocalTime().ToString("MMM d, yyyy"));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(20, "td");
                    builder.OpenElement(21, "div");
                    builder.AddAttribute(22, "class", "vp-payout-muted");
                    // Period start and end are formatted directly with no ToLocalTime call, unlike
                    // the creation date above.
                    builder.AddContent(23, statement.PeriodStartUtc.ToString("MMM d, yyyy"));
                    builder.AddContent(24, " - ");
                    builder.AddContent(25, statement.PeriodEndUtc.ToString("MMM d, yyyy"));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(26, "td");
                    builder.OpenElement(27, "span");
                    builder.AddAttribute(28, "class", "vp-payout-badge");
                    // The status text is shown as stored, inside a neutral badge.
                    builder.AddContent(29, statement.Status);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(30, "td");
                    builder.AddAttribute(31, "class", "text-end");
                    builder.OpenElement(32, "span");
                    builder.AddAttribute(33, "class", "vp-payout-strong");
                    // Money formats with the current culture's currency pattern.
                    builder.AddContent(34, Money(statement.NetPayout));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Estimate card: a period header plus one table row per StatementRowVm, ordered by date.
        /// </summary>
        private void RenderEstimate(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12 col-xl-7");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "st-card p-3 p-lg-4 vp-payout-sidecard");
            builder.AddMarkupContent(4, "<div class=\"st-title h6 mb-1\">Payout Estimate</div>");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "st-muted mb-3");
            builder.AddContent(7, "Period: ");
            // The header reads the current date fields. After editing a date without Refresh, it
            // shows the new range while the rows still come from the previous load.
            builder.AddContent(8, DateFrom.ToString("MMM d, yyyy"));
            builder.AddContent(9, " - ");
            builder.AddContent(10, DateTo.ToString("MMM d, yyyy"));
            builder.CloseElement();

            // Empty when no sale items or adjustments matched, or when LoadAsync exited early.
            if (StatementRows.Count == 0)
            {
                builder.AddMarkupContent(11, "<div class=\"vp-payout-empty\"><i class=\"bi bi-receipt\"></i><div>No payout activity was found for this date range.</div></div>");
            }
            else
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "table-responsive");
                builder.OpenElement(14, "table");
                builder.AddAttribute(15, "class", "table align-middle mb-0 vp-payout-table");
                builder.AddMarkupContent(16, "<thead><tr><th style=\"min-width:150px;\">Date</th><th style=\"min-width:130px;\">Type</th><th style=\"min-width:260px;\">Description</th><th class=\"text-end\" style=\"min-width:120px;\">Amount</th></tr></thead>");
                builder.OpenElement(17, "tbody");

                // OrderBy is a stable sort, so rows with the same timestamp keep insertion order:
                // a sale row stays before its commission row, and both stay before adjustments
                // dated the same instant.
                foreach (var row in StatementRows.OrderBy(x => x.DateUtc))
                {
                    builder.OpenElement(18, "tr");

                    builder.OpenElement(19, "td");
                    builder.OpenElement(20, "div");
                    builder.AddAttribute(21, "class", "vp-payout-main");
                    builder.AddContent(22, row.DateUtc.ToLocalTime().ToString("MMM d, yyyy"));
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(23, "td");
                    builder.OpenElement(24, "span");
                    builder.AddAttribute(25, "class", "vp-payout-badge");
                    builder.AddContent(26, row.Type);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(27, "td");
                    builder.OpenElement(28, "div");
                    builder.AddAttribute(29, "class", "vp-payout-main");
                    builder.AddContent(30, row.Description);
                    builder.CloseElement();
                    // The second line is skipped when Subtext is null or whitespace.
                    if (!string.IsNullOrWhiteSpace(row.Subtext))
                    {
                        builder.OpenElement(31, "div");
                        builder.AddAttribute(32, "class", "vp-payout-sub");
                        builder.AddContent(33, row.Subtext);
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    builder.OpenElement(34, "td");
                    builder.AddAttribute(35, "class", "text-end");
                    builder.OpenElement(36, "span");
                    builder.AddAttribute(37, "class", "vp-payout-strong");
                    // Amounts already carry their sign. Sales are positive, and commissions and
                    // deductions are negative, so Money shows deductions as negative currency.
                    builder.AddContent(38, Money(row.Amount));
                    builder.CloseElement();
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
        /// Breakdown card listing the same five totals as the summary cards, in the order NetPayout
        /// is computed.
        /// </summary>
        private void RenderBreakdown(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12 col-xl-5");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "st-card p-3 p-lg-4 vp-payout-sidecard");
            builder.AddMarkupContent(4, "<div class=\"st-title h6 mb-1\">Summary</div><div class=\"st-muted mb-3\">How this payout estimate is calculated.</div>");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "vp-payout-kv");
            RenderSummaryLine(builder, 7, "Gross sales", Money(GrossSales));
            // The minus sign is added as text in front of the formatted positive total, because
            // CommissionTotal is stored as a positive sum.
            RenderSummaryLine(builder, 8, "Less commission", "-" + Money(CommissionTotal));
            RenderSummaryLine(builder, 9, "Less rent / fees", "-" + Money(RentAndFeesTotal));
            // Credits are stored as a positive magnitude, so no sign is added.
            RenderSummaryLine(builder, 10, "Plus credits", Money(CreditsTotal));
            RenderSummaryLine(builder, 11, "Estimated payout", Money(NetPayout));
            builder.CloseElement();

            // Static explanatory note. The embedded line breaks and spaces are part of the markup
            // string and collapse as whitespace in the browser.
            builder.AddMarkupContent(12, "<div class=\"vp-payout-note\">\r\n                        This page currently shows an estimated payout. Finalized and paid payout records will appear here once payout approval and payment tracking are enabled.\r\n                    </div>");

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Static helper that renders one label/value pair. The region at the caller's sequence
        /// isolates its internal numbers 0 to 4, so five lines can share them.
        /// </summary>
        private static void RenderSummaryLine(RenderTreeBuilder builder, int sequence, string label, string value)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.OpenElement(1, "span");
            builder.AddContent(2, label);
            builder.CloseElement();
            builder.OpenElement(3, "strong");
            builder.AddContent(4, value);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// Blazor calls this after OnInitialized, so the title is already set when the first load
        /// runs.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadAsync();
        }

        /// <summary>
        /// The page title is set synchronously so the layout can show it before any data has
        /// loaded.
        /// </summary>
        protected override void OnInitialized()
        {
            TitleService.Set("Payouts");
        }

        /// <summary>
        /// Maps the selected preset to a local date range and always reloads afterwards, including
        /// for "custom".
        /// </summary>
        private async Task OnPresetChangedAsync()
        {
            switch (SelectedPreset)
            {
                case "this-month":
                    // First day of the current month up to today. On the 15th this covers the 1st
                    // to the 15th.
                    DateFrom = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                    DateTo = DateTime.Today;
                    break;

                case "last-month":
                    // Example: today March 15 gives a first of this month of March 1, so the range
                    // runs from February 1 to February 28, or 29 in a leap year. Going back one
                    // day from the first handles month lengths.
                    var firstOfThisMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                    var firstOfLastMonth = firstOfThisMonth.AddMonths(-1);
                    var lastOfLastMonth = firstOfThisMonth.AddDays(-1);
                    DateFrom = firstOfLastMonth;
                    DateTo = lastOfLastMonth;
                    break;

                case "last-30":
                    // Going back 29 days and including today gives 30 calendar days. Today March
                    // 31 gives March 2 to March 31.
                    DateFrom = DateTime.Today.AddDays(-29);
                    DateTo = DateTime.Today;
                    break;

                case "custom":
                // Custom and unrecognised values leave DateFrom and DateTo as the user set them.
                default:
                    break;
            }

            await LoadAsync();
        }

        /// <summary>
        /// Makes the select show "this-month" again and recomputes the range from today, so it also
        /// corrects a stale range left over from an earlier day.
        /// </summary>
        private async Task SetThisMonthAsync()
        {
            SelectedPreset = "this-month";
            DateFrom = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            DateTo = DateTime.Today;
            await LoadAsync();
        }

        /// <summary>
        /// Rebuilds every displayed figure. It resets state, resolves the vendor, loads sale items
        /// and adjustments in the inclusive local date range, loads recent statements and computes
        /// the net payout.
        /// </summary>
        private async Task LoadAsync()
        {
            // Both the shared loading service and the local flag are set before any await, so the
            // overlay and the disabled button appear at the first render that follows.
            LoadingState.Show(LoadingMessage);
            IsLoading = true;

            // The finally block hides both loading indicators on every exit: success, the early
            // return below, or an exception from the queries.
            try
            {
                // All totals are zeroed first, so an early return or a thrown query leaves zeros
                // and never leaves figures from the previous range.
                GrossSales = 0m;
                CommissionTotal = 0m;
                RentAndFeesTotal = 0m;
                CreditsTotal = 0m;
                NetPayout = 0m;
                SalesCount = 0;

                // Statements is cleared here and reassigned later. An exit before that point
                // leaves it empty.
                StatementRows.Clear();
                Statements.Clear();

                var ctx = await VendorPortalContext.GetCurrentAsync();
                // There is no vendor context, or it has an empty workspace id or a vendor id of
                // zero or less. The page then stays empty and no database work runs.
                if (ctx is null || ctx.WorkspaceId == Guid.Empty || ctx.VendorId <= 0)
                    return;

                // The range is half-open: From at midnight inclusive, up to midnight after To
                // exclusive. To = March 15 becomes less than March 16 00:00, so sales at any time
                // on the 15th are included.
                var fromUtc = DateFrom.Date;
                var toUtcExclusive = DateTo.Date.AddDays(1);

                // A new context per load from the factory. It is disposed when the method exits,
                // which avoids sharing one context across concurrent component events.
                await using var db = await DbFactory.CreateDbContextAsync();

                // Joins each sale item to its sale to get the sale timestamp. Items are filtered
                // by the item's workspace and vendor and by the sale time, and only the four
                // values used below are projected.
                var saleItemQuery = db.SaleItems
                    .Join(db.Sales,
                          i => i.SaleId,
                          s => s.Id,
                          (i, s) => new { i, s })
                    .Where(x =>
                        x.i.WorkspaceId == ctx.WorkspaceId &&
                        x.i.VendorId == ctx.VendorId &&
                        x.s.SaleUtc >= fromUtc &&
                        x.s.SaleUtc < toUtcExclusive)
                    .Select(x => new
                    {
                        SaleDateUtc = x.s.SaleUtc,
                        SaleId = x.s.Id,
                        LineAmount = x.i.LineTotal,
                        CommissionAmount = x.i.CommissionAmountSnapshot ?? 0m
                    });

                // The query runs once, and the totals and rows below are computed in memory from
                // this list.
                var saleItems = await saleItemQuery.ToListAsync();

                GrossSales = saleItems.Sum(x => x.LineAmount);
                CommissionTotal = saleItems.Sum(x => x.CommissionAmount);
                // Distinct sale ids, so a sale with several items from this vendor counts once.
                SalesCount = saleItems.Select(x => x.SaleId).Distinct().Count();

                // Each item produces one positive Sale row, plus at most one negative Commission
                // row.
                foreach (var item in saleItems)
                {
                    StatementRows.Add(new StatementRowVm
                    {
                        DateUtc = item.SaleDateUtc,
                        Type = "Sale",
                        Description = "Vendor sale",
                        Subtext = "Gross sale amount",
                        Amount = item.LineAmount
                    });

                    // Only positive commissions get a row. A zero or negative snapshot still
                    // enters CommissionTotal but adds no line to the table.
                    if (item.CommissionAmount > 0)
                    {
                        StatementRows.Add(new StatementRowVm
                        {
                            DateUtc = item.SaleDateUtc,
                            Type = "Commission",
                            Description = "Commission withheld",
                            Subtext = "Automatically calculated from sale",
                            Amount = -item.CommissionAmount
                        });
                    }
                }

                // Non-archived adjustments for this vendor with an effective date in the same
                // half-open range, sorted by date.
                var adjustments = await db.VendorPayoutAdjustments
                    .Where(x => x.WorkspaceId == ctx.WorkspaceId &&
                                x.VendorId == ctx.VendorId &&
                                !x.IsArchived &&
                                x.EffectiveDateUtc >= fromUtc &&
                                x.EffectiveDateUtc < toUtcExclusive)
                    .OrderBy(x => x.EffectiveDateUtc)
                    .ToListAsync();

                foreach (var adj in adjustments)
                {
                    // Sign convention: a positive adjustment amount is a deduction and a negative
                    // one is a credit. The row shows the negated amount, so +50 appears as -50 and
                    // -20 appears as +20. An amount of exactly zero is labelled Deduction.
                    StatementRows.Add(new StatementRowVm
                    {
                        DateUtc = adj.EffectiveDateUtc,
                        Type = adj.Type,
                        Description = string.IsNullOrWhiteSpace(adj.Note) ? adj.Type : adj.Note,
                        Subtext = adj.Amount >= 0 ? "Deduction" : "Credit",
                        Amount = -adj.Amount
                    });
                }

                // Only strictly positive amounts count. With adjustments of +50, +30 and -20, this
                // gives 80.
                RentAndFeesTotal = adjustments.Where(x => x.Amount > 0).Sum(x => x.Amount);
                // The same example gives credits of 20. A zero amount is counted in neither total.
                CreditsTotal = adjustments.Where(x => x.Amount < 0).Sum(x => Math.Abs(x.Amount));

                // The 20 most recently created statements for the vendor, across all dates. They
                // are not limited by the selected range.
                Statements = await db.VendorPayoutStatements
                    .Where(x => x.WorkspaceId == ctx.WorkspaceId && x.VendorId == ctx.VendorId)
                    .OrderByDescending(x => x.CreatedUtc)
                    .Take(20)
                    .ToListAsync();

                // Gross minus both kinds of withholding plus credits. This matches the order of
                // the breakdown lines.
                NetPayout = GrossSales - CommissionTotal - RentAndFeesTotal + CreditsTotal;
            }
            finally
            {
                // Runs after the try body, so the flag is false before the render that follows the
                // handler's completion.
                LoadingState.Hide();
                IsLoading = false;
            }
        }

        /// <summary>
        /// Navigates to the statement detail route with the numeric id in the path.
        /// </summary>
        private void OpenStatement(long statementId)
        {
            Nav.NavigateTo($"/vendor/payouts/{statementId}");
        }

        /// <summary>
        /// Current-culture currency format. For example, 1234.5 becomes $1,234.50 under an en-US
        /// culture, and negatives follow that culture's negative pattern.
        /// </summary>
        private static string Money(decimal value) => value.ToString("C");

        /// <summary>
        /// One line in the estimate table. DateUtc is converted to local time at render, and Amount
        /// is already signed for display.
        /// </summary>
        private sealed class StatementRowVm
        {
            public DateTime DateUtc { get; set; }
            public string Type { get; set; } = "";
            public string Description { get; set; } = "";
            public string? Subtext { get; set; }
            public decimal Amount { get; set; }
        }

        /// <summary>
        /// Applying this attribute to the page puts it in interactive server render mode, which the
        /// event handlers and the two-way select binding need in order to run.
        /// </summary>
        private sealed class InteractiveServerModeAttribute : RenderModeAttribute
        {
            public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
        }

        /// <summary>
        /// Sets the page title from OnInitialized.
        /// </summary>
        [Inject] private PageTitleService TitleService { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;
        /// <summary>
        /// Resolves the signed-in vendor's workspace and vendor ids at the start of every load.
        /// </summary>
        [Inject] private VendorPortalContextService VendorPortalContext { get; set; } = default!;
        /// <summary>
        /// Creates a fresh AppDbContext for each LoadAsync call.
        /// </summary>
        [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
    }
}
