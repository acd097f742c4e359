/*
 * Shows one vendor payout statement and its saved line items on a server-interactive page routed
 * by a numeric statement id. On first initialization, LoadAsync resolves the current vendor
 * context. It then reads the statement and its lines without change tracking, both filtered by
 * that context's workspace and vendor, and stores the results in fields alongside IsLoading and
 * ErrorMessage. BuildRenderTree reads those fields to choose between a loading card, an error
 * card, a not-found card or the full statement view. The full view is built by small helpers that
 * each wrap their output in a render-tree region, so each restarts its sequence numbers at zero
 * while staying stable across renders.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Layout.Vendor;
using Dorderex.UI.Services;

namespace Dorderex.UI.Pages.Vendor.Payouts
{
    /// <summary>
    /// Requires an authenticated user, renders inside the vendor layout, and runs with interactive
    /// server rendering through the nested attribute declared at the bottom of the class. The long
    /// constraint means a path such as /vendor/payouts/abc does not match this route.
    /// </summary>
    [Authorize]
    [Layout(typeof(VendorLayout))]
    [Route("/vendor/payouts/{Id:long}")]
    [VendorPayoutStatementDetail.InteractiveServerRenderMode]
    public class VendorPayoutStatementDetail : ComponentBase
    {
        /// <summary>
        /// Bound from the {Id:long} route segment. LoadAsync uses it as the statement key only
        /// together with the current vendor's workspace and vendor ids, so an id belonging to
        /// another vendor yields the not-found error.
        /// </summary>
        [Parameter]
        public long Id { get; set; }

        [Inject]
        private NavigationManager Nav { get; set; } = default!;

        /// <summary>
        /// Supplies the workspace and vendor ids that scope both queries in LoadAsync.
        /// </summary>
        [Inject]
        private VendorPortalContextService VendorPortalContext { get; set; } = default!;

        /// <summary>
        /// A factory rather than a shared context, so LoadAsync creates and disposes its own
        /// context for each load.
        /// </summary>
        [Inject]
        private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;

        /// <summary>
        /// Starts true so the render that happens while OnInitializedAsync is still awaiting shows
        /// the loading card instead of the not-found card. LoadAsync's finally block clears it
        /// whether loading succeeded, returned early or threw.
        /// </summary>
        private bool IsLoading = true;
        /// <summary>
        /// Set by LoadAsync on a failed or empty load. BuildRenderTree checks it before Statement,
        /// so an error wins even when Statement was already assigned.
        /// </summary>
        private string? ErrorMessage;

        /// <summary>
        /// Null until a statement matching Id, workspace and vendor is found. RenderHero also reads
        /// it to choose between the period subtitle and the generic one.
        /// </summary>
        private VendorPayoutStatement? Statement;
        /// <summary>
        /// Starts empty rather than null so RenderLinesPanel can test Count before any load.
        /// LoadAsync clears it and then replaces it with the query result.
        /// </summary>
        private List<VendorPayoutStatementLine> Lines = new();

        /// <summary>
        /// Emitted as raw markup on every render. The ps-status modifiers draft, finalized, paid
        /// and cancelled are the classes GetStatusClass returns. The media queries collapse the
        /// five-column summary grid to two columns at 1100px and one at 700px, and the two-panel
        /// detail grid to one column at 1100px.
        /// </summary>
        private const string PageStyles = """
            <style>
                .db-shell {
                    width: 100%;
                    max-width: 1440px;
                    margin: 0 auto;
                }

                .ps-shell {
                    display: flex;
                    flex-direction: column;
                    gap: 18px;
                }

                .pg-hero {
                    padding: 4px 0 2px;
                    margin-bottom: 2px;
                }

                .pg-back-link {
                    display: inline-flex;
                    align-items: center;
                    gap: .55rem;
                    color: rgba(226,236,255,.78);
                    font-weight: 800;
                    text-decoration: none;
                    font-size: .95rem;
                    margin-bottom: 10px;
                }

                    .pg-back-link:hover {
                        color: #fff;
                    }

                .pg-title {
                    margin: 0 0 6px;
                    color: #fff;
                    font-weight: 950;
                    font-size: clamp(1.8rem, 2.8vw, 2.35rem);
                    line-height: 1.03;
                    letter-spacing: -.02em;
                }

                .pg-sub {
                    margin: 0;
                    color: rgba(234,242,255,.72);
                    font-weight: 700;
                    line-height: 1.55;
                    max-width: 78ch;
                }

                .st-card {
                    border: 1px solid rgba(255,255,255,.08);
                    background: linear-gradient(180deg, rgba(255,255,255,.04), rgba(255,255,255,.025)), rgba(12,16,24,.92);
                    border-radius: 22px;
                    box-shadow: 0 24px 60px rgba(0,0,0,.28);
                }

                .ps-head {
                    display: flex;
                    justify-content: space-between;
                    align-items: flex-start;
                    gap: 16px;
                    flex-wrap: wrap;
                    padding: 18px;
                }

                .ps-title {
                    margin: 0 0 6px;
                    color: #fff;
                    font-size: 1.1rem;
                    font-weight: 950;
                }

                .ps-meta {
                    color: rgba(234,242,255,.70);
                    font-weight: 700;
                    line-height: 1.55;
                }

                .ps-status {
                    display: inline-flex;
                    align-items: center;
                    gap: .45rem;
                    padding: .55rem .8rem;
                    border-radius: 999px;
                    font-size: .78rem;
                    font-weight: 900;
                    letter-spacing: .02em;
                    text-transform: uppercase;
                    border: 1px solid rgba(255,255,255,.10);
                    background: rgba(255,255,255,.06);
                    color: #eef4ff;
                }

                    .ps-status.draft {
                        background: rgba(108,150,255,.12);
                        border-color: rgba(108,150,255,.20);
                    }

                    .ps-status.finalized {
                        background: rgba(245,158,11,.12);
                        border-color: rgba(245,158,11,.22);
                        color: #fdecc8;
                    }

                    .ps-status.paid {
                        background: rgba(46,160,67,.14);
                        border-color: rgba(46,160,67,.24);
                        color: #dff6e5;
                    }

                    .ps-status.cancelled {
                        background: rgba(220,77,77,.14);
                        border-color: rgba(220,77,77,.24);
                        color: #ffe1e1;
                    }

                .ps-summary-grid {
                    display: grid;
                    grid-template-columns: repeat(5, minmax(0,1fr));
                    gap: 14px;
                }

                .ps-summary-card {
                    padding: 18px;
                }

                .ps-summary-label {
                    color: rgba(234,242,255,.68);
                    font-size: .8rem;
                    font-weight: 800;
                    letter-spacing: .02em;
                    text-transform: uppercase;
                    margin-bottom: 8px;
                }

                .ps-summary-value {
                    color: #fff;
                    font-size: clamp(1.2rem, 2vw, 1.8rem);
                    font-weight: 950;
                    line-height: 1.05;
                    letter-spacing: -.02em;
                }

                .ps-summary-sub {
                    margin-top: 8px;
                    color: rgba(234,242,255,.66);
                    font-weight: 700;
                    font-size: .92rem;
                }

                .ps-summary-card.net {
                    border: 1px solid rgba(140,190,255,.22);
                    background: linear-gradient(180deg, rgba(126,176,255,.10), rgba(255,255,255,.03)), rgba(12,16,24,.95);
                }

                .ps-grid {
                    display: grid;
                    grid-template-columns: 1.15fr .85fr;
                    gap: 16px;
                }

                .ps-panel {
                    padding: 18px;
                }

                .ps-panel-title {
                    margin: 0 0 4px;
                    color: #fff;
                    font-size: 1.05rem;
                    font-weight: 900;
                }

                .ps-panel-sub {
                    margin: 0 0 14px;
                    color: rgba(234,242,255,.68);
                    font-weight: 700;
                }

                .ps-table-wrap {
                    overflow-x: auto;
                }

                .ps-table {
                    width: 100%;
                    border-collapse: collapse;
                }

                    .ps-table th {
                        text-align: left;
                        color: rgba(234,242,255,.70);
                        font-size: .78rem;
                        font-weight: 900;
                        text-transform: uppercase;
                        letter-spacing: .03em;
                        padding: 0 0 12px;
                        border-bottom: 1px solid rgba(255,255,255,.08);
                    }

                    .ps-table td {
                        color: #f3f6fc;
                        font-weight: 700;
                        padding: 13px 0;
                        border-bottom: 1px solid rgba(255,255,255,.06);
                        vertical-align: top;
                    }

                .ps-muted {
                    color: rgba(234,242,255,.62);
                    font-weight: 700;
                }

                .ps-kv {
                    display: grid;
                    gap: 10px;
                }

                .ps-kv-row {
                    display: flex;
                    align-items: center;
                    justify-content: space-between;
                    gap: 14px;
                    padding: 10px 0;
                    border-bottom: 1px solid rgba(255,255,255,.06);
                }

                .ps-kv-key {
                    color: rgba(234,242,255,.68);
                    font-weight: 800;
                }

                .ps-kv-value {
                    color: #fff;
                    font-weight: 900;
                }

                .ps-kv-row.total .ps-kv-key,
                .ps-kv-row.total .ps-kv-value {
                    color: #fff;
                    font-size: 1.03rem;
                }

                .ps-empty,
                .ps-loading {
                    padding: 28px 18px;
                    text-align: center;
                    color: rgba(234,242,255,.70);
                    font-weight: 700;
                }

                .ps-note {
                    margin-top: 12px;
                    color: rgba(234,242,255,.62);
                    font-size: .92rem;
                    font-weight: 700;
                    line-height: 1.55;
                }

                @media (max-width: 1100px) {
                    .ps-summary-grid {
                        grid-template-columns: repeat(2, minmax(0,1fr));
                    }

                    .ps-grid {
                        grid-template-columns: 1fr;
                    }
                }

                @media (max-width: 700px) {
                    .ps-summary-grid {
                        grid-template-columns: 1fr;
                    }

                    .ps-head {
                        padding: 16px;
                    }
                }
            </style>
            """;

        /// <summary>
        /// Sequence numbers here are fixed literals because Blazor's diff matches frames by
        /// sequence. Each branch uses its own numbers, so switching from loading to loaded is
        /// treated as different content rather than an edited frame.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The title text is supplied as the PageTitle component's child content.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Payout Statement | Dorderex Vendor")));
            builder.CloseComponent();

            // Styles are added ahead of the shell, so they are present in every state, including
            // loading.
            builder.AddMarkupContent(3, PageStyles);

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "db-shell");
            builder.OpenElement(6, "section");
            builder.AddAttribute(7, "class", "ps-shell");

            // The hero renders in every state, including loading and error.
            RenderHero(builder, 8);

            // The states are checked in this order: loading, error text, missing statement, then
            // the full view. For example, if the statement loads but the lines query throws, both
            // Statement and ErrorMessage are set. The error card then shows, while the hero above
            // it still shows the statement period.
            if (IsLoading)
            {
                builder.AddMarkupContent(9, "<section class=\"st-card\"><div class=\"ps-loading\">Loading payout statement...</div></section>");
            }
            else if (!string.IsNullOrWhiteSpace(ErrorMessage))
            {
                builder.OpenElement(10, "section");
                builder.AddAttribute(11, "class", "st-card");
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "ps-empty");
                // AddContent renders ErrorMessage as text, so exception text from LoadAsync is
                // encoded rather than parsed as markup.
                builder.AddContent(14, ErrorMessage);
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (Statement is null)
            {
                // Reached when loading finished with no error text and no statement. LoadAsync
                // sets an error message on its own not-found path, so that path shows the error
                // card instead.
                builder.AddMarkupContent(15, "<section class=\"st-card\"><div class=\"ps-empty\">Statement not found.</div></section>");
            }
            else
            {
                // Each of the three sections opens its own region under a distinct outer sequence
                // number.
                RenderStatementHeader(builder, 16, Statement);
                RenderSummaryGrid(builder, 17, Statement);
                RenderDetailGrid(builder, 18, Statement);
            }

            // Closes the ps-shell section and then the db-shell div opened above.
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the back link, title and subtitle. OpenRegion gives the helper its own sequence
        /// space, so its inner numbers start at 0 without clashing with the caller's.
        /// </summary>
        private void RenderHero(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "pg-hero");
            builder.AddMarkupContent(2, "<a class=\"pg-back-link\" href=\"/vendor/payouts\"><i class=\"bi bi-arrow-left\"></i>\r\n                <span>Back to Payouts</span></a>\r\n\r\n            ");
            builder.AddMarkupContent(3, "<h1 class=\"pg-title\">Payout Statement</h1>");

            // Statement is still null while loading and on error paths that return before the
            // statement query succeeds, so those states get the generic subtitle.
            if (Statement is not null)
            {
                builder.OpenElement(4, "p");
                builder.AddAttribute(5, "class", "pg-sub");
                builder.AddContent(6, "Review the official payout record for ");
                // Period dates go through FormatDate, which does not convert to local time, unlike
                // the created, finalized and paid timestamps.
                builder.AddContent(7, FormatDate(Statement.PeriodStartUtc));
                builder.AddContent(8, " - ");
                builder.AddContent(9, FormatDate(Statement.PeriodEndUtc));
                builder.AddContent(10, ".");
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(11, "<p class=\"pg-sub\">Review your finalized payout record details.</p>");
            }

            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// Renders the statement number, period, lifecycle timestamps and a status pill.
        /// </summary>
        private void RenderStatementHeader(RenderTreeBuilder builder, int sequence, VendorPayoutStatement statement)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "st-card");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "ps-head");

            builder.OpenElement(4, "div");
            builder.OpenElement(5, "h2");
            builder.AddAttribute(6, "class", "ps-title");
            builder.AddContent(7, statement.StatementNumber);
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "ps-meta");

            builder.OpenElement(10, "div");
            builder.AddContent(11, "Period: ");
            builder.AddContent(12, FormatDate(statement.PeriodStartUtc));
            builder.AddContent(13, " - ");
            builder.AddContent(14, FormatDate(statement.PeriodEndUtc));
            builder.CloseElement();

            builder.OpenElement(15, "div");
            builder.AddContent(16, "Created: ");
            builder.AddContent(17, FormatLocalDateTime(statement.CreatedUtc));
            builder.CloseElement();

            // The finalized and paid rows appear only when their timestamps are set. A statement
            // with neither shows just the period and creation time.
            if (statement.FinalizedUtc.HasValue)
            {
                builder.OpenElement(18, "div");
                builder.AddContent(19, "Finalized: ");
                builder.AddContent(20, FormatLocalDateTime(statement.FinalizedUtc.Value));
                builder.CloseElement();
            }

            if (statement.PaidUtc.HasValue)
            {
                builder.OpenElement(21, "div");
                builder.AddContent(22, "Paid: ");
                builder.AddContent(23, FormatLocalDateTime(statement.PaidUtc.Value));
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(24, "div");
            // The class and icon come from the normalized status, while the label below shows
            // Status exactly as stored; the CSS uppercases that label on screen.
            builder.AddAttribute(25, "class", GetStatusClass(statement.Status));
            builder.OpenElement(26, "i");
            builder.AddAttribute(27, "class", GetStatusIcon(statement.Status));
            builder.CloseElement();
            builder.OpenElement(28, "span");
            builder.AddContent(29, statement.Status);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// Five cards in a fixed order. Only the net payout card adds the net modifier, which gives
        /// it a highlighted border and background.
        /// </summary>
        private static void RenderSummaryGrid(RenderTreeBuilder builder, int sequence, VendorPayoutStatement statement)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ps-summary-grid");

            // Each value is pre-formatted with Money, which uses the current culture's currency
            // format.
            RenderSummaryCard(builder, 2, "st-card ps-summary-card", "Gross Sales", Money(statement.GrossSales), "Snapshot total for this statement");
            RenderSummaryCard(builder, 3, "st-card ps-summary-card", "Commission", Money(statement.CommissionTotal), "Commission withheld");
            RenderSummaryCard(builder, 4, "st-card ps-summary-card", "Deductions", Money(statement.DeductionTotal), "Rent and other fees");
            RenderSummaryCard(builder, 5, "st-card ps-summary-card", "Credits", Money(statement.CreditTotal), "Credits applied back");
            RenderSummaryCard(builder, 6, "st-card ps-summary-card net", "Net Payout", Money(statement.NetPayout), "Official statement total");

            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// Shared card layout of label, large value and subtitle. The value arrives already
        /// formatted as text.
        /// </summary>
        private static void RenderSummaryCard(RenderTreeBuilder builder, int sequence, string cssClass, string label, string value, string subtitle)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", cssClass);

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "ps-summary-label");
            builder.AddContent(4, label);
            builder.CloseElement();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "ps-summary-value");
            builder.AddContent(7, value);
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "ps-summary-sub");
            builder.AddContent(10, subtitle);
            builder.CloseElement();

            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// Places the lines panel and the totals panel in the two-column ps-grid layout.
        /// </summary>
        private void RenderDetailGrid(RenderTreeBuilder builder, int sequence, VendorPayoutStatement statement)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ps-grid");

            RenderLinesPanel(builder, 2);
            RenderTotalsPanel(builder, 3, statement);

            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// Reads the Lines field rather than a parameter, so it shows whatever LoadAsync last
        /// stored.
        /// </summary>
        private void RenderLinesPanel(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "st-card ps-panel");
            builder.AddMarkupContent(2, "<h2 class=\"ps-panel-title\">Statement Lines</h2>");
            builder.AddMarkupContent(3, "<p class=\"ps-panel-sub\">This breakdown is pulled from the saved statement record, not from live recalculation.</p>");

            // An empty list shows a message instead of a table with only headers.
            if (Lines.Count == 0)
            {
                builder.AddMarkupContent(4, "<div class=\"ps-empty\">No line items are available for this statement.</div>");
            }
            else
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "ps-table-wrap");
                builder.OpenElement(7, "table");
                builder.AddAttribute(8, "class", "ps-table");
                builder.AddMarkupContent(9, "<thead><tr><th>Date</th><th>Type</th><th>Description</th><th class=\"text-end\">Amount</th></tr></thead>");
                builder.OpenElement(10, "tbody");

                // Sorts by SortOrder and then EntryUtc, the same order the query used. Rows inside
                // the loop reuse the same sequence numbers on every iteration, which Blazor allows
                // for repeated content.
                foreach (var line in Lines.OrderBy(x => x.SortOrder).ThenBy(x => x.EntryUtc))
                {
                    builder.OpenElement(11, "tr");

                    builder.OpenElement(12, "td");
                    // The entry time is converted to local time before being formatted as a date
                    // only, so an entry near midnight UTC can show the previous or next day.
                    builder.AddContent(13, line.EntryUtc.ToLocalTime().ToString("MMM d, yyyy"));
                    builder.CloseElement();

                    builder.OpenElement(14, "td");
                    builder.AddContent(15, line.Type);
                    builder.CloseElement();

                    builder.OpenElement(16, "td");
                    builder.OpenElement(17, "div");
                    builder.AddContent(18, line.Description);
                    builder.CloseElement();

                    // The reference row appears when either id is present. Each id gets its own
                    // span, so a line with only SaleItemId shows just "Line #" and its number.
                    if (line.SaleId.HasValue || line.SaleItemId.HasValue)
                    {
                        builder.OpenElement(19, "div");
                        builder.AddAttribute(20, "class", "ps-muted");

                        if (line.SaleId.HasValue)
                        {
                            builder.OpenElement(21, "span");
                            builder.AddContent(22, "Sale #");
                            // The nullable id is passed as an object, so the number's text is
                            // rendered.
                            builder.AddContent(23, line.SaleId);
                            builder.CloseElement();
                        }

                        if (line.SaleItemId.HasValue)
                        {
                            builder.OpenElement(24, "span");
                            builder.AddAttribute(25, "class", "ms-2");
                            builder.AddContent(26, "Line #");
                            builder.AddContent(27, line.SaleItemId);
                            builder.CloseElement();
                        }

                        builder.CloseElement();
                    }

                    builder.CloseElement();

                    builder.OpenElement(28, "td");
                    builder.AddAttribute(29, "class", "text-end");
                    builder.AddContent(30, Money(line.Amount));
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// Shows stored totals as a ledger: commission and deductions get a leading minus sign
        /// added here, and credits are shown as they are. Net payout is the stored NetPayout value,
        /// not recomputed from the rows above. For example, with CommissionTotal 12.50 under an
        /// en-US culture, the row reads -$12.50.
        /// </summary>
        private static void RenderTotalsPanel(RenderTreeBuilder builder, int sequence, VendorPayoutStatement statement)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "st-card ps-panel");
            builder.AddMarkupContent(2, "<h2 class=\"ps-panel-title\">Summary</h2>");
            builder.AddMarkupContent(3, "<p class=\"ps-panel-sub\">Official statement totals for this payout record.</p>");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "ps-kv");

            RenderKeyValueRow(builder, 6, "ps-kv-row", "Gross sales", Money(statement.GrossSales));
            RenderKeyValueRow(builder, 7, "ps-kv-row", "Less commission", "-" + Money(statement.CommissionTotal));
            RenderKeyValueRow(builder, 8, "ps-kv-row", "Less deductions", "-" + Money(statement.DeductionTotal));
            RenderKeyValueRow(builder, 9, "ps-kv-row", "Plus credits", Money(statement.CreditTotal));
            RenderKeyValueRow(builder, 10, "ps-kv-row total", "Net payout", Money(statement.NetPayout));

            builder.CloseElement();

            // The payment note block renders only when the method or the reference has
            // non-whitespace text. Each line inside is then tested on its own.
            if (!string.IsNullOrWhiteSpace(statement.PaymentMethod) || !string.IsNullOrWhiteSpace(statement.PaymentReference))
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "ps-note");

                if (!string.IsNullOrWhiteSpace(statement.PaymentMethod))
                {
                    builder.OpenElement(13, "div");
                    builder.AddContent(14, "Payment method: ");
                    builder.AddContent(15, statement.PaymentMethod);
                    builder.CloseElement();
                }

                if (!string.IsNullOrWhiteSpace(statement.PaymentReference))
                {
                    builder.OpenElement(16, "div");
                    builder.AddContent(17, "Reference: ");
                    builder.AddContent(18, statement.PaymentReference);
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            // Notes go in a separate note block after the payment details and render as plain
            // text.
            if (!string.IsNullOrWhiteSpace(statement.Notes))
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "ps-note");
                builder.AddContent(21, statement.Notes);
                builder.CloseElement();
            }

            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// Renders a key cell and a value cell. Passing "ps-kv-row total" enlarges both, which is
        /// used for the net payout row.
        /// </summary>
        private static void RenderKeyValueRow(RenderTreeBuilder builder, int sequence, string cssClass, string key, string value)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", cssClass);

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "ps-kv-key");
            builder.AddContent(4, key);
            builder.CloseElement();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "ps-kv-value");
            builder.AddContent(7, value);
            builder.CloseElement();

            builder.CloseElement();

            builder.CloseRegion();
        }

        /// <summary>
        /// Loads only here, on first initialization. Blazor renders the loading state at the first
        /// await and renders again once this task completes.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadAsync();
        }

        private async Task LoadAsync()
        {
            // Resets all state first, so a repeated call never shows stale data while it runs.
            IsLoading = true;
            ErrorMessage = null;

            Statement = null;
            Lines.Clear();

            try
            {
                // Any exception from here on, including database errors, is caught below and
                // turned into ErrorMessage.
                var ctx = await VendorPortalContext.GetCurrentAsync();

                // Stops before touching the database when there is no context, no workspace id, or
                // a vendor id that is zero or negative.
                if (ctx is null || ctx.WorkspaceId == Guid.Empty || ctx.VendorId <= 0)
                {
                    ErrorMessage = "Vendor context could not be loaded.";
                    return;
                }

                // await using disposes the context when the method exits, including the early
                // return and exception paths. AsNoTracking keeps the loaded entities detached, so
                // they stay readable for rendering after disposal.
                await using var db = await DbFactory.CreateDbContextAsync();

                // Matching on workspace and vendor as well as Id makes another vendor's statement
                // indistinguishable from a missing one.
                Statement = await db.VendorPayoutStatements
                    .AsNoTracking()
                    .FirstOrDefaultAsync(x =>
                        x.Id == Id &&
                        x.WorkspaceId == ctx.WorkspaceId &&
                        x.VendorId == ctx.VendorId);

                if (Statement is null)
                {
                    // Shown through the error card, since BuildRenderTree checks ErrorMessage
                    // before Statement.
                    ErrorMessage = "Statement not found or you do not have access to it.";
                    return;
                }

                // Lines are filtered by the statement id and again by workspace and vendor, then
                // ordered by SortOrder, with EntryUtc breaking ties.
                Lines = await db.VendorPayoutStatementLines
                    .AsNoTracking()
                    .Where(x =>
                        x.VendorPayoutStatementId == Statement.Id &&
                        x.WorkspaceId == ctx.WorkspaceId &&
                        x.VendorId == ctx.VendorId)
                    .OrderBy(x => x.SortOrder)
                    .ThenBy(x => x.EntryUtc)
                    .ToListAsync();
            }
            catch (Exception ex)
            {
                // The exception message is appended to the text shown to the user. State set
                // before the throw, such as Statement, is kept.
                ErrorMessage = "Unable to load payout statement. " + ex.Message;
            }
            finally
            {
                // Runs on every exit path, including the early returns, so the loading card never
                // stays up after a load ends.
                IsLoading = false;
            }
        }

        /// <summary>
        /// Formats the stored value with no time-zone conversion, as an abbreviated month, a day
        /// without a leading zero and a four-digit year.
        /// </summary>
        private static string FormatDate(DateTime value)
            => value.ToString("MMM d, yyyy");

        /// <summary>
        /// ToLocalTime uses the time zone of the process running the component, which under
        /// interactive server rendering is the server. A value whose Kind is Unspecified is treated
        /// as UTC.
        /// </summary>
        private static string FormatLocalDateTime(DateTime value)
            => value.ToLocalTime().ToString("MMM d, yyyy h:mm tt");

        /// <summary>
        /// Uses the current culture's currency format; for example, 1234.5 becomes $1,234.50 under
        /// en-US.
        /// </summary>
        private static string Money(decimal value)
            => value.ToString("C");

        /// <summary>
        /// Trims and lowercases before matching, so " Paid " maps to "ps-status paid". Null, empty
        /// or unrecognised values fall back to the bare ps-status class.
        /// </summary>
        private static string GetStatusClass(string? status)
        {
            var normalized = (status ?? "").Trim().ToLowerInvariant();

            return normalized switch
            {
                "draft" => "ps-status draft",
                "finalized" => "ps-status finalized",
                "paid" => "ps-status paid",
                "cancelled" => "ps-status cancelled",
                _ => "ps-status"
            };
        }

        /// <summary>
        /// Uses the same normalization as GetStatusClass, so the icon and the pill colour always
        /// come from the same matched case. Unrecognised statuses get a generic document icon.
        /// </summary>
        private static string GetStatusIcon(string? status)
        {
            var normalized = (status ?? "").Trim().ToLowerInvariant();

            return normalized switch
            {
                "draft" => "bi bi-pencil-square",
                "finalized" => "bi bi-check2-circle",
                "paid" => "bi bi-cash-coin",
                "cancelled" => "bi bi-x-circle",
                _ => "bi bi-file-earmark-text"
            };
        }

        /// <summary>
        /// Lets the component declare interactive server rendering as an attribute. It is applied
        /// to the class above under its shortened name, InteractiveServerRenderMode.
        /// </summary>
        private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
        {
            public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
        }
    }
}
