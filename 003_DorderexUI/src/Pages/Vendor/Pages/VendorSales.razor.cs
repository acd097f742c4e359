/*
 * Shows one vendor's sales lines as a page built directly in BuildRenderTree. On start it looks up
 * the current vendor and workspace and loads their sale lines into _rows in a single query. It
 * also works out today, week and month totals from those rows. Every other view is worked out in
 * memory from FilteredRows, which applies the toolbar's date, payment and search filters: the
 * grid, the two toolbar totals, the top-products card and the payment-mix card all read it on each
 * render. Changing a filter runs no new query; the bound value changes and the component
 * re-renders over the rows it already has. A missing vendor link or a load failure sets
 * _accessError, and that warning then replaces the whole page body.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Components.Shared;
using Dorderex.UI.Layout.Vendor;
using Dorderex.UI.Services;

namespace Dorderex.UI.Pages.Vendor.Pages;

/// <summary>
/// The page lives at /vendor/sales inside the vendor layout and needs an authenticated user. Markup
/// is emitted by hand with fixed sequence literals. Blazor's differ uses these numbers to match
/// nodes between renders, so each call site must keep a stable number.
/// </summary>
[Layout(typeof(VendorLayout))]
[Route("/vendor/sales")]
[Authorize]
public sealed class VendorSales : ComponentBase
{
    /// <summary>
    /// Shown at the start of LoadAsync and hidden in its finally block. The overlay therefore
    /// clears on success, on a missing vendor link and on an exception alike.
    /// </summary>
    [Inject] private VendorLoadingState LoadingState { get; set; } = default!;
    [Inject] private PageTitleService TitleService { get; set; } = default!;
    /// <summary>
    /// Supplies the vendor and workspace ids for the signed-in user. A null result is treated as
    /// "no vendor linked".
    /// </summary>
    [Inject] private VendorPortalContextService VendorPortalContext { get; set; } = default!;
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;

    /// <summary>
    /// True while LoadAsync runs. Set back to false in its finally block.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// When non-blank, RenderContent shows only this message and skips the toolbar, cards and grid.
    /// LoadAsync clears it at the start of each load.
    /// </summary>
    private string? _accessError;

    /// <summary>
    /// Every loaded sale line for the current vendor and workspace. Only LoadAsync writes to it;
    /// filters read it through FilteredRows and never change it.
    /// </summary>
    private readonly List<VendorSaleRow> _rows = new();

    /// <summary>
    /// Copied from the portal context before the query runs. The query needs both values to be set.
    /// </summary>
    private int? _currentVendorId;
    private Guid _currentWorkspaceId;

    /// <summary>
    /// Bound to the toolbar controls. _dateFilter holds one of the option values today, 7, 30,
    /// month or all, and starts on the last-30-days option. _paymentFilter is either all or a
    /// PaymentType enum name.
    /// </summary>
    private string _search = "";
    private string _dateFilter = "30";
    private string _paymentFilter = "all";

    /// <summary>
    /// Period totals for the summary cards, filled by ComputeSummaryCards from all loaded rows.
    /// They ignore the toolbar filters.
    /// </summary>
    private decimal _todayTotal;
    private int _todayQty;

    private decimal _weekTotal;
    private int _weekQty;

    private decimal _monthTotal;
    private int _monthQty;

    /// <summary>
    /// Written as raw markup on every render by BuildRenderTree. The rules style the vp-sales
    /// classes that the render methods below emit.
    /// </summary>
    private const string StyleMarkup = """
        <style>
            .vp-sales-toolbar .st-card,
            .vp-sales-grid,
            .vp-sales-summary .st-card,
            .vp-sales-sidecard {
                border: 1px solid rgba(255,255,255,.10);
                background: linear-gradient(180deg, rgba(255,255,255,.035), rgba(255,255,255,.02));
                box-shadow: 0 18px 36px rgba(0,0,0,.18);
            }

            .vp-sales-toolbar .st-card,
            .vp-sales-summary .st-card,
            .vp-sales-sidecard {
                border-radius: 18px;
            }

            .vp-sales-grid {
                border-radius: 22px;
                overflow: hidden;
            }

            .vp-sales-toolbar .st-card {
                display: flex;
                flex-direction: column;
                justify-content: center;
            }

            .vp-sales-toolbar .st-input {
                width: 100%;
                max-width: 100%;
                display: block;
            }

            .vp-sales-search-input {
                max-width: 100%;
                font-size: .93rem;
            }

            @media (min-width: 992px) {
                .vp-sales-search-input {
                    max-width: 390px;
                }
            }

            .vp-sales-toolbar select.st-input {
                color-scheme: dark;
                background-color: rgba(255,255,255,.05);
                color: rgba(234,242,255,.94);
            }

                .vp-sales-toolbar select.st-input option {
                    background: #0f172a;
                    color: rgba(234,242,255,.94);
                }

            .vp-sales-stat {
                display: flex;
                flex-direction: column;
                justify-content: center;
                min-height: 100%;
            }

            .vp-sales-stat-label {
                color: rgba(234,242,255,.62);
                font-size: .78rem;
                font-weight: 900;
                letter-spacing: .06em;
                text-transform: uppercase;
                margin-bottom: 6px;
            }

            .vp-sales-stat-value {
                color: #fff;
                font-size: 1.4rem;
                font-weight: 950;
                line-height: 1;
            }

            .vp-sales-stat-sub {
                color: rgba(234,242,255,.66);
                font-size: .9rem;
                font-weight: 700;
                margin-top: 6px;
            }

            .vp-sales-empty {
                display: grid;
                place-items: center;
                gap: 10px;
                min-height: 220px;
                text-align: center;
                color: rgba(234,242,255,.72);
                font-weight: 760;
            }

                .vp-sales-empty i {
                    font-size: 2rem;
                    color: rgba(56,189,248,.9);
                }

            .vp-sales-table {
                margin-bottom: 0;
                --bs-table-bg: transparent;
                --bs-table-color: rgba(234,242,255,.88);
                --bs-table-border-color: rgba(255,255,255,.08);
                --bs-table-striped-bg: rgba(255,255,255,.02);
                --bs-table-hover-bg: rgba(255,255,255,.03);
            }

                .vp-sales-table thead th {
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

                .vp-sales-table tbody td {
                    padding: 14px 16px;
                    vertical-align: middle;
                    border-top: 1px solid rgba(255,255,255,.06);
                }

            .vp-sales-main {
                color: #fff;
                font-weight: 900;
                line-height: 1.15;
                margin-bottom: 4px;
            }

            .vp-sales-sub {
                color: rgba(234,242,255,.64);
                font-size: .9rem;
                font-weight: 700;
                line-height: 1.35;
            }

            .vp-sales-muted {
                color: rgba(234,242,255,.72);
                font-weight: 700;
            }

            .vp-sales-strong {
                color: #fff;
                font-weight: 900;
            }

            .vp-sales-payment {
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

            .vp-sales-kv {
                display: grid;
                gap: 10px;
            }

                .vp-sales-kv > div {
                    display: flex;
                    justify-content: space-between;
                    gap: 14px;
                    padding: 10px 0;
                    border-top: 1px solid rgba(255,255,255,.07);
                }

                    .vp-sales-kv > div:first-child {
                        border-top: 0;
                        padding-top: 0;
                    }

                .vp-sales-kv span {
                    color: rgba(234,242,255,.78);
                    font-weight: 750;
                }

                .vp-sales-kv strong {
                    color: #fff;
                    font-weight: 900;
                    text-align: right;
                }

            @media (max-width: 767.98px) {
                .vp-sales-stat-value {
                    font-size: 1.25rem;
                }

                .vp-sales-kv > div {
                    flex-direction: column;
                    gap: 4px;
                }

                .vp-sales-kv strong {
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
        </style>
        """;

    /// <summary>
    /// Enum names serve as both the value and the label of the payment options. Row PaymentType
    /// comes from the same enum's ToString, so MatchesPaymentFilter can compare plain strings.
    /// </summary>
    private static List<string> PaymentTypes =>
        Enum.GetNames(typeof(PaymentType)).ToList();

    /// <summary>
    /// Recomputed on every access. It filters _rows by date, then payment, then search, and sorts
    /// newest first with SaleId as the tie-breaker. Lines of one sale share both keys, so they end
    /// up next to each other. Callers that need it more than once per render store it in a local.
    /// </summary>
    private List<VendorSaleRow> FilteredRows =>
        _rows
            .Where(MatchesDateFilter)
            .Where(MatchesPaymentFilter)
            .Where(MatchesSearch)
            .OrderByDescending(x => x.SaleUtc)
            .ThenByDescending(x => x.SaleId)
            .ToList();

    /// <summary>
    /// Groups the filtered lines by name snapshot, so lines with the same name count as one product
    /// whatever their ProductId. Only the five highest totals are kept, with quantity breaking
    /// ties. Example: A 2 at $3, A 1 at $3 and B 1 at $10 give B $10/1 qty, then A $9/3 qty.
    /// </summary>
    private List<TopProductRow> TopProducts =>
        FilteredRows
            .GroupBy(x => x.NameSnapshot)
            .Select(g => new TopProductRow
            {
                Name = g.Key,
                Quantity = g.Sum(x => x.Quantity),
                Total = g.Sum(x => x.LineTotal)
            })
            .OrderByDescending(x => x.Total)
            .ThenByDescending(x => x.Quantity)
            .Take(5)
            .ToList();

    /// <summary>
    /// Totals per payment type over the filtered lines, largest total first. Count is the number of
    /// sale lines, not distinct sales: one cash sale with three items adds 3 to Cash.
    /// </summary>
    private List<PaymentSummaryRow> PaymentSummary =>
        FilteredRows
            .GroupBy(x => x.PaymentType)
            .Select(g => new PaymentSummaryRow
            {
                PaymentType = g.Key,
                Count = g.Count(),
                Total = g.Sum(x => x.LineTotal)
            })
            .OrderByDescending(x => x.Total)
            .ToList();

    /// <summary>
    /// Emits the browser title, the style block and the VendorPage shell with an empty Title and
    /// Subtitle. The body itself is handed to the shell as ChildContent.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "My Sales | Dorderex")));
        builder.CloseComponent();

        builder.AddMarkupContent(4, StyleMarkup);

        builder.OpenComponent<VendorPage>(5);
        builder.AddComponentParameter(6, "Title", "");
        builder.AddComponentParameter(7, "Subtitle", "");
        // RenderContent is passed as a method group, so it runs whenever VendorPage renders its
        // child content and reads the fields' current values at that moment.
        builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderContent);
        builder.CloseComponent();
    }

    private void RenderContent(RenderTreeBuilder builder)
    {
        // An access or load error shows a single warning card and returns early, so no filter or
        // grid output is built.
        if (!string.IsNullOrWhiteSpace(_accessError))
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "st-card p-4");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "alert alert-warning mb-0");
            builder.AddContent(13, _accessError);
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        // Sections render in page order. Each call opens and closes its own elements, so
        // reordering these calls only moves whole blocks.
        RenderToolbar(builder);
        RenderSummaryCards(builder);
        RenderSalesGrid(builder);
        RenderSideCards(builder);
    }

    /// <summary>
    /// Builds the search box, the date and payment selects, and two stat cards. The stat values
    /// come from the filtered rows, so these two follow the filters, while the period cards below
    /// do not.
    /// </summary>
    private void RenderToolbar(RenderTreeBuilder builder)
    {
        // Stored once so the two stat sums below don't each re-run the filters and sort.
        var filtered = FilteredRows;

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "row g-3 mb-3 vp-sales-toolbar");

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "col-12 col-lg-4");
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "st-card p-3 h-100");
        builder.AddMarkupContent(20, "<label class=\"st-label mb-2\">Search sales</label>");
        builder.OpenElement(21, "input");
        builder.AddAttribute(22, "class", "st-input vp-sales-search-input");
        builder.AddAttribute(23, "placeholder", "Search by sale number, product, barcode, or payment type");
        // Expanded form of two-way binding. The binder writes the typed text into _search on every
        // keystroke, the event re-renders the component, and FilteredRows re-runs with the new
        // term.
        builder.AddAttribute(24, "value", BindConverter.FormatValue(_search));
        builder.AddAttribute(25, "oninput", EventCallback.Factory.CreateBinder(this, value => _search = value, _search));
        // Tells the renderer that the preceding event updates the value attribute, so the typed
        // text isn't overwritten while the user edits.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(27, "<div class=\"mt-3\"><a class=\"st-btn st-btn-outline\" href=\"/vendor/receipts\"><i class=\"bi bi-search me-2\"></i>\r\n                                Receipt Lookup\r\n                            </a></div>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "col-12 col-md-6 col-lg-2");
        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "st-card p-3 h-100");
        builder.AddMarkupContent(33, "<label class=\"st-label mb-2\">Date range</label>");
        builder.OpenElement(34, "select");
        builder.AddAttribute(35, "class", "st-input");
        builder.AddAttribute(36, "value", BindConverter.FormatValue(_dateFilter));
        // Uses onchange, so the date range applies once a new option is picked.
        builder.AddAttribute(37, "onchange", EventCallback.Factory.CreateBinder(this, value => _dateFilter = value, _dateFilter));
        builder.SetUpdatesAttributeName("value");
        // Each AddOption call uses three sequence numbers, sequence to sequence+2. That is why
        // these literals step by four: the ranges must not overlap.
        AddOption(builder, 38, "today", "Today");
        AddOption(builder, 42, "7", "Last 7 days");
        AddOption(builder, 46, "30", "Last 30 days");
        AddOption(builder, 50, "month", "This month");
        AddOption(builder, 54, "all", "All time");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(58, "div");
        builder.AddAttribute(59, "class", "col-12 col-md-6 col-lg-2");
        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "st-card p-3 h-100");
        builder.AddMarkupContent(62, "<label class=\"st-label mb-2\">Payment</label>");
        builder.OpenElement(63, "select");
        builder.AddAttribute(64, "class", "st-input");
        builder.AddAttribute(65, "value", BindConverter.FormatValue(_paymentFilter));
        builder.AddAttribute(66, "onchange", EventCallback.Factory.CreateBinder(this, value => _paymentFilter = value, _paymentFilter));
        builder.SetUpdatesAttributeName("value");
        AddOption(builder, 67, "all", "All payment types");
        // The loop passes the same base 70 on every pass. Repeating one source location's sequence
        // numbers inside a loop is the usual Blazor pattern.
        foreach (var paymentType in PaymentTypes)
        {
            AddOption(builder, 70, paymentType, paymentType);
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(74, "div");
        builder.AddAttribute(75, "class", "col-12 col-md-6 col-lg-2");
        builder.OpenElement(76, "div");
        builder.AddAttribute(77, "class", "st-card p-3 h-100 vp-sales-stat");
        builder.AddMarkupContent(78, "<div class=\"vp-sales-stat-label\">Sales total</div>");
        builder.OpenElement(79, "div");
        builder.AddAttribute(80, "class", "vp-sales-stat-value");
        // The "C" format uses the current culture's currency symbol and decimals.
        builder.AddContent(81, filtered.Sum(x => x.LineTotal).ToString("C"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(83, "div");
        builder.AddAttribute(84, "class", "col-12 col-md-6 col-lg-2");
        builder.OpenElement(85, "div");
        builder.AddAttribute(86, "class", "st-card p-3 h-100 vp-sales-stat");
        builder.AddMarkupContent(87, "<div class=\"vp-sales-stat-label\">Items sold</div>");
        builder.OpenElement(88, "div");
        builder.AddAttribute(89, "class", "vp-sales-stat-value");
        builder.AddContent(90, filtered.Sum(x => x.Quantity));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Writes one option element. The value attribute is what the select binder stores in the bound
    /// field; text is only the visible label.
    /// </summary>
    private static void AddOption(RenderTreeBuilder builder, int sequence, string value, string text)
    {
        builder.OpenElement(sequence, "option");
        builder.AddAttribute(sequence + 1, "value", value);
        builder.AddContent(sequence + 2, text);
        builder.CloseElement();
    }

    /// <summary>
    /// Bases 93, 107 and 121 are 14 apart because RenderPeriodCard uses sequence through
    /// sequence+13.
    /// </summary>
    private void RenderSummaryCards(RenderTreeBuilder builder)
    {
        builder.OpenElement(91, "div");
        builder.AddAttribute(92, "class", "row g-3 mb-3 vp-sales-summary");
        // These cards show the precomputed period fields, not FilteredRows, so they stay the same
        // whatever filters are picked.
        RenderPeriodCard(builder, 93, "Today", _todayTotal, _todayQty);
        RenderPeriodCard(builder, 107, "This week", _weekTotal, _weekQty);
        RenderPeriodCard(builder, 121, "This month", _monthTotal, _monthQty);
        builder.CloseElement();
    }

    /// <summary>
    /// One card with a label, a currency total and an item count. Example: quantity 4 renders as "4
    /// item(s) sold".
    /// </summary>
    private static void RenderPeriodCard(RenderTreeBuilder builder, int sequence, string label, decimal total, int quantity)
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "col-12 col-md-4");
        builder.OpenElement(sequence + 2, "div");
        builder.AddAttribute(sequence + 3, "class", "st-card p-3 h-100 vp-sales-stat");
        builder.OpenElement(sequence + 4, "div");
        builder.AddAttribute(sequence + 5, "class", "vp-sales-stat-label");
        builder.AddContent(sequence + 6, label);
        builder.CloseElement();
        builder.OpenElement(sequence + 7, "div");
        builder.AddAttribute(sequence + 8, "class", "vp-sales-stat-value");
        builder.AddContent(sequence + 9, total.ToString("C"));
        builder.CloseElement();
        builder.OpenElement(sequence + 10, "div");
        builder.AddAttribute(sequence + 11, "class", "vp-sales-stat-sub");
        builder.AddContent(sequence + 12, quantity);
        builder.AddContent(sequence + 13, " item(s) sold");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders either an empty-state message or a table with one row per filtered sale line, newest
    /// first, following FilteredRows' order.
    /// </summary>
    private void RenderSalesGrid(RenderTreeBuilder builder)
    {
        var filtered = FilteredRows;

        builder.OpenElement(134, "div");
        builder.AddAttribute(135, "class", "st-card p-0 overflow-hidden vp-sales-grid");

        // Filters that exclude everything, and a vendor with no sales, both land here.
        if (!filtered.Any())
        {
            builder.AddMarkupContent(136, "<div class=\"p-4\"><div class=\"vp-sales-empty\"><i class=\"bi bi-receipt\"></i>\r\n                            <div>No sales found for the selected filters.</div></div></div>");
        }
        else
        {
            builder.OpenElement(137, "div");
            builder.AddAttribute(138, "class", "table-responsive");
            builder.OpenElement(139, "table");
            builder.AddAttribute(140, "class", "table align-middle mb-0 vp-sales-table");
            // The header is static markup, so its cells must be kept in the same order as the td
            // blocks built per row below.
            builder.AddMarkupContent(141,
                "<thead><tr>" +
                "<th style=\"min-width:150px;\">Date</th>" +
                "<th style=\"min-width:130px;\">Sale #</th>" +
                "<th style=\"min-width:240px;\">Product</th>" +
                "<th style=\"min-width:130px;\">Barcode</th>" +
                "<th style=\"min-width:120px;\">Payment</th>" +
                "<th class=\"text-end\" style=\"min-width:90px;\">Qty</th>" +
                "<th class=\"text-end\" style=\"min-width:110px;\">Unit</th>" +
                "<th class=\"text-end\" style=\"min-width:120px;\">Line Total</th>" +
                "</tr></thead>");

            builder.OpenElement(142, "tbody");
            foreach (var row in filtered)
            {
                // SaleUtc is shifted to the time zone of the machine running this code.
                // ToLocalTime treats a DateTime of unspecified kind as UTC.
                var localTime = row.SaleUtc.ToLocalTime();

                builder.OpenElement(143, "tr");

                builder.OpenElement(144, "td");
                builder.OpenElement(145, "div");
                builder.AddAttribute(146, "class", "vp-sales-main");
                builder.AddContent(147, localTime.ToString("MMM d, yyyy"));
                builder.CloseElement();
                builder.OpenElement(149, "div");
                builder.AddAttribute(150, "class", "vp-sales-sub");
                builder.AddContent(151, localTime.ToString("h:mm tt"));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(153, "td");
                builder.OpenElement(154, "span");
                builder.AddAttribute(155, "class", "vp-sales-strong");
                builder.AddContent(156, row.SaleNumber);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(158, "td");
                builder.OpenElement(159, "div");
                builder.AddAttribute(160, "class", "vp-sales-main");
                builder.AddContent(161, row.NameSnapshot);
                builder.CloseElement();
                // The lookup line appears only for a non-blank lookup code, so product cells can
                // differ in height.
                if (!string.IsNullOrWhiteSpace(row.LookupCodeSnapshot))
                {
                    builder.OpenElement(162, "div");
                    builder.AddAttribute(163, "class", "vp-sales-sub");
                    builder.AddContent(164, "Lookup: ");
                    builder.AddContent(165, row.LookupCodeSnapshot);
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(167, "td");
                builder.OpenElement(168, "span");
                builder.AddAttribute(169, "class", "vp-sales-muted");
                // Blank or whitespace barcodes show a dash instead of an empty cell.
                builder.AddContent(170, !string.IsNullOrWhiteSpace(row.BarcodeSnapshot) ? row.BarcodeSnapshot : "—");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(172, "td");
                builder.OpenElement(173, "span");
                builder.AddAttribute(174, "class", "vp-sales-payment");
                // PaymentType is already the enum name string taken from the query.
                builder.AddContent(175, row.PaymentType);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(177, "td");
                builder.AddAttribute(178, "class", "text-end");
                builder.OpenElement(179, "span");
                builder.AddAttribute(180, "class", "vp-sales-strong");
                builder.AddContent(181, row.Quantity);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(183, "td");
                builder.AddAttribute(184, "class", "text-end");
                builder.OpenElement(185, "span");
                builder.AddAttribute(186, "class", "vp-sales-muted");
                builder.AddContent(187, row.UnitPrice.ToString("C"));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(189, "td");
                builder.AddAttribute(190, "class", "text-end");
                builder.OpenElement(191, "span");
                builder.AddAttribute(192, "class", "vp-sales-strong");
                builder.AddContent(193, row.LineTotal.ToString("C"));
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
    /// Two cards built from the same filtered set as the grid: top products on the left, payment
    /// mix on the right.
    /// </summary>
    private void RenderSideCards(RenderTreeBuilder builder)
    {
        builder.OpenElement(194, "div");
        builder.AddAttribute(195, "class", "row g-3 mt-1");

        // Each of TopProducts and PaymentSummary re-runs FilteredRows when read.
        var topProducts = TopProducts;
        builder.OpenElement(196, "div");
        builder.AddAttribute(197, "class", "col-12 col-xl-6");
        builder.OpenElement(198, "div");
        builder.AddAttribute(199, "class", "st-card p-3 p-lg-4 vp-sales-sidecard");
        builder.AddMarkupContent(200, "<div class=\"st-title h6 mb-3\">Top products</div>");
        // Empty whenever the filters match no rows, not only when the vendor has never sold.
        if (!topProducts.Any())
        {
            builder.AddMarkupContent(201, "<div class=\"st-muted\">No product sales yet.</div>");
        }
        else
        {
            builder.OpenElement(202, "div");
            builder.AddAttribute(203, "class", "vp-sales-kv");
            foreach (var product in topProducts)
            {
                builder.OpenElement(204, "div");
                builder.OpenElement(205, "span");
                builder.AddContent(206, product.Name);
                builder.CloseElement();
                builder.OpenElement(208, "strong");
                builder.AddContent(209, product.Total.ToString("C"));
                // The separator is a fixed literal, so adding it as markup is equivalent to adding
                // text.
                builder.AddMarkupContent(210, " · ");
                builder.AddContent(211, product.Quantity);
                builder.AddContent(212, " qty");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Same pattern as the top-products card above, grouped by payment type instead of name.
        var paymentSummary = PaymentSummary;
        builder.OpenElement(214, "div");
        builder.AddAttribute(215, "class", "col-12 col-xl-6");
        builder.OpenElement(216, "div");
        builder.AddAttribute(217, "class", "st-card p-3 p-lg-4 vp-sales-sidecard");
        builder.AddMarkupContent(218, "<div class=\"st-title h6 mb-3\">Payment mix</div>");
        if (!paymentSummary.Any())
        {
            builder.AddMarkupContent(219, "<div class=\"st-muted\">No payment data yet.</div>");
        }
        else
        {
            builder.OpenElement(220, "div");
            builder.AddAttribute(221, "class", "vp-sales-kv");
            foreach (var payment in paymentSummary)
            {
                builder.OpenElement(222, "div");
                builder.OpenElement(223, "span");
                builder.AddContent(224, payment.PaymentType);
                builder.CloseElement();
                builder.OpenElement(226, "strong");
                builder.AddContent(227, payment.Total.ToString("C"));
                builder.AddMarkupContent(228, " · ");
                builder.AddContent(229, payment.Count);
                builder.AddContent(230, " sale line(s)");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Blazor calls OnInitialized before this, so the title is set before loading starts. LoadAsync
    /// already fills the period totals on success. The second ComputeSummaryCards call recomputes
    /// from _rows, which yields zeros if the load returned early or failed.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadAsync();
        ComputeSummaryCards();
    }

    /// <summary>
    /// Puts "Sales" in the shared title service, separate from the browser tab title set in
    /// BuildRenderTree.
    /// </summary>
    protected override void OnInitialized()
        => TitleService.Set("Sales");

    /// <summary>
    /// Resets state, resolves the vendor context, queries that vendor's sale lines into _rows and
    /// computes the period totals. Failures end up in _accessError rather than propagating.
    /// </summary>
    private async Task LoadAsync()
    {
        LoadingState.Show("Dorderex is preparing your data.");
        _loading = true;
        _accessError = null;
        // Clearing first means a repeated load replaces the list instead of appending duplicates.
        _rows.Clear();

        try
        {
            var ctx = await VendorPortalContext.GetCurrentAsync();
            // Returning here still runs the finally block, so the overlay hides and the warning
            // shows with no rows.
            if (ctx is null)
            {
                _accessError = "No vendor account is linked to your login.";
                return;
            }

            _currentVendorId = ctx.VendorId;
            _currentWorkspaceId = ctx.WorkspaceId;

            // A fresh context comes from the factory for each load and is disposed asynchronously
            // when the try block exits.
            await using var db = await DbFactory.CreateDbContextAsync();

            // Keeps only lines whose item matches the vendor and workspace and whose parent sale
            // exists in the same workspace. The Where already requires a Sale, so the fallback
            // branches in the projection never apply to returned rows. AsNoTracking skips change
            // tracking for these read-only projections.
            var rows = await db.Set<SaleItem>()
                .AsNoTracking()
                .Where(x => x.VendorId == _currentVendorId!.Value
                         && x.WorkspaceId == _currentWorkspaceId
                         && x.Sale != null
                         && x.Sale.WorkspaceId == _currentWorkspaceId)
                .Select(x => new VendorSaleRow
                {
                    SaleItemId = x.Id,
                    SaleId = x.SaleId,
                    SaleNumber = x.Sale != null ? x.Sale.SaleNumber : "",
                    SaleUtc = x.Sale != null ? x.Sale.SaleUtc : DateTime.UtcNow,
                    PaymentType = x.Sale != null ? x.Sale.PaymentType.ToString() : "",
                    ProductId = x.ProductId,
                    BarcodeSnapshot = x.BarcodeSnapshot,
                    NameSnapshot = x.NameSnapshot,
                    UnitPrice = x.UnitPrice,
                    Taxable = x.Taxable,
                    Quantity = x.Quantity,
                    LineTotal = x.LineTotal,
                    LookupCodeSnapshot = x.LookupCodeSnapshot,
                    CommissionPercentSnapshot = x.CommissionPercentSnapshot
                })
                .OrderByDescending(x => x.SaleUtc)
                .ToListAsync();

            // Period totals are computed only after the rows are in place, since they read _rows.
            _rows.AddRange(rows);
            ComputeSummaryCards();
        }
        catch (Exception ex)
        {
            _accessError = $"Unable to load vendor sales. {ex.Message}";
        }
        finally
        {
            LoadingState.Hide();
            _loading = false;
        }
    }

    /// <summary>
    /// Buckets every loaded row into today, the week starting Sunday and the calendar month,
    /// comparing UTC calendar dates. Example: on Wednesday the 10th (UTC), the week covers the 7th
    /// onward and the month covers the 1st onward.
    /// </summary>
    private void ComputeSummaryCards()
    {
        var now = DateTime.UtcNow;
        var today = now.Date;
        var weekStart = StartOfWeek(today, DayOfWeek.Sunday);
        var monthStart = new DateTime(now.Year, now.Month, 1);

        // The week and month sets only have a lower bound, and today is inside both. A sale made
        // today therefore adds to all three cards.
        var todayRows = _rows.Where(x => x.SaleUtc.Date == today).ToList();
        var weekRows = _rows.Where(x => x.SaleUtc.Date >= weekStart).ToList();
        var monthRows = _rows.Where(x => x.SaleUtc.Date >= monthStart).ToList();

        _todayTotal = todayRows.Sum(x => x.LineTotal);
        _todayQty = todayRows.Sum(x => x.Quantity);

        _weekTotal = weekRows.Sum(x => x.LineTotal);
        _weekQty = weekRows.Sum(x => x.Quantity);

        _monthTotal = monthRows.Sum(x => x.LineTotal);
        _monthQty = monthRows.Sum(x => x.Quantity);
    }

    /// <summary>
    /// A blank or whitespace search matches every row. Otherwise a row matches when any of five
    /// fields contains the text, ignoring case. The term is not trimmed, so "ab " must match the
    /// trailing space too.
    /// </summary>
    private bool MatchesSearch(VendorSaleRow x)
    {
        if (string.IsNullOrWhiteSpace(_search))
            return true;

        // The null-conditional operators make a null barcode or lookup code count as no match
        // instead of throwing.
        return x.SaleNumber.Contains(_search, StringComparison.OrdinalIgnoreCase)
            || x.NameSnapshot.Contains(_search, StringComparison.OrdinalIgnoreCase)
            || (x.BarcodeSnapshot?.Contains(_search, StringComparison.OrdinalIgnoreCase) ?? false)
            || (x.LookupCodeSnapshot?.Contains(_search, StringComparison.OrdinalIgnoreCase) ?? false)
            || x.PaymentType.Contains(_search, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// "all" passes everything. Otherwise the row's enum name must equal the selected option,
    /// ignoring case.
    /// </summary>
    private bool MatchesPaymentFilter(VendorSaleRow x)
    {
        if (_paymentFilter == "all")
            return true;

        return string.Equals(x.PaymentType, _paymentFilter, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Reads the clock for every row it tests. Ranges compare UTC calendar dates and are inclusive
    /// of today. "7" goes back six days, so seven calendar days in all: on the 10th it keeps the
    /// 4th onward. "30" likewise keeps thirty days. Unknown values fall through to "all".
    /// </summary>
    private bool MatchesDateFilter(VendorSaleRow x)
    {
        var now = DateTime.UtcNow;
        var saleDate = x.SaleUtc.Date;

        return _dateFilter switch
        {
            "today" => saleDate == now.Date,
            "7" => saleDate >= now.Date.AddDays(-6),
            "30" => saleDate >= now.Date.AddDays(-29),
            "month" => saleDate >= new DateTime(now.Year, now.Month, 1),
            "all" => true,
            _ => true
        };
    }

    /// <summary>
    /// Flat projection of one sale line plus its parent sale's number, time and payment type. The
    /// *Snapshot fields are copied from the sale line as stored, not looked up from the product.
    /// </summary>
    private sealed class VendorSaleRow
    {
        public long SaleItemId { get; set; }
        public long SaleId { get; set; }
        public string SaleNumber { get; set; } = "";
        public DateTime SaleUtc { get; set; }
        public string PaymentType { get; set; } = "";
        public int? ProductId { get; set; }

        public string BarcodeSnapshot { get; set; } = "";
        public string NameSnapshot { get; set; } = "";

        public decimal UnitPrice { get; set; }
        public bool Taxable { get; set; }
        public int Quantity { get; set; }
        public decimal LineTotal { get; set; }

        public string? LookupCodeSnapshot { get; set; }
        public decimal? CommissionPercentSnapshot { get; set; }
    }

    /// <summary>
    /// Aggregate used only by the top-products card. Name is the grouped name snapshot.
    /// </summary>
    private sealed class TopProductRow
    {
        public string Name { get; set; } = "";
        public int Quantity { get; set; }
        public decimal Total { get; set; }
    }

    /// <summary>
    /// Aggregate used only by the payment-mix card. Count is sale lines, not sales.
    /// </summary>
    private sealed class PaymentSummaryRow
    {
        public string PaymentType { get; set; } = "";
        public int Count { get; set; }
        public decimal Total { get; set; }
    }

    /// <summary>
    /// Steps back to the most recent startOfWeek day, including date itself. Adding 7 keeps the
    /// difference non-negative before the modulo. Example with Sunday as the start: Wednesday gives
    /// (7+3)%7 = 3, so go back 3 days; Sunday gives 0, so it stays.
    /// </summary>
    private static DateTime StartOfWeek(DateTime date, DayOfWeek startOfWeek)
    {
        int diff = (7 + (date.DayOfWeek - startOfWeek)) % 7;
        return date.AddDays(-1 * diff).Date;
    }
}
