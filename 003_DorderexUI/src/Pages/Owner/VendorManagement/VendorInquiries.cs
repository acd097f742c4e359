/*
 * Shows the booth inquiries stored for the signed-in user's workspace as an interactive
 * server-rendered page, open only to the Admin or Manager roles. On start it either redirects away
 * in local app mode or loads every inquiry for the workspace once into Items. Search text and the
 * status filter are then applied in memory on each render, through FilteredItems and
 * MatchesFilters. Row buttons and the detail dialog call UpdateStatus, which saves the new status
 * through a fresh database context, reloads the whole list and points an open dialog at the
 * reloaded record. Status strings pass through NormalizeStatus wherever they are counted, filtered
 * or shown, so blank or unrecognised values read as New.
 */
using Microsoft.AspNetCore.Authorization;
using System.Security.Claims;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Dorderex.Core.AppMode;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Layout.Owner;
using Dorderex.UI.Services;
using Dorderex.UI.Components.Shared;

namespace Dorderex.UI.Pages.Owner.VendorManagement
{
    /// <summary>
    /// The comma-separated role list admits a user in either role. Anyone else is refused by the
    /// framework's authorization before this component runs.
    /// </summary>
    [Authorize(Roles = "Admin,Manager")]
    [Route("/owner/vendors/inquiries")]
    [Layout(typeof(OwnerPortalLayout))]
    [VendorInquiries.InteractiveServerRenderMode]
    public class VendorInquiries : ComponentBase
    {
        [Inject] private NavigationManager Nav { get; set; } = default!;
        [Inject] private IAppMode AppMode { get; set; } = default!;
        [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; } = default!;
        /// <summary>
        /// Each load and each update creates its own short-lived context and disposes it at the
        /// end. A single context held for the life of a long-lived interactive component would
        /// otherwise keep tracking entities across unrelated calls.
        /// </summary>
        [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
        /// <summary>
        /// Shared loading indicator. Every Show call here is paired with a Hide in a finally block,
        /// so the indicator is cleared even when the work throws or returns early.
        /// </summary>
        [Inject] private VendorLoadingState LoadingState { get; set; } = default!;

        /// <summary>
        /// Holds every inquiry for the workspace, newest first. Each LoadAsync replaces the whole
        /// list, so references taken earlier (such as ViewTarget) go stale after a reload. The
        /// summary cards count this full list, not the filtered view.
        /// </summary>
        private List<PublicBoothInquiry> Items = new();

        /// <summary>
        /// Starts true because the first render can happen while OnInitializedAsync is still
        /// awaiting. Without it, that first render would show the "No inquiries found" state
        /// instead of the loading placeholder.
        /// </summary>
        private bool IsLoading = true;

        /// <summary>
        /// Holds either an exception message or the not-found text from UpdateStatus. LoadAsync and
        /// UpdateStatus both clear it before they start.
        /// </summary>
        private string? PageError;
        /// <summary>
        /// Success text set by UpdateStatus. LoadAsync does not clear it, so the message survives
        /// the reload that follows a successful update.
        /// </summary>
        private string? PageStatus;

        /// <summary>
        /// Bound on the input event, so the filtered list is recomputed after every keystroke
        /// rather than only when the field loses focus.
        /// </summary>
        private string SearchText = "";
        /// <summary>
        /// Holds "All" or one of the three canonical status names offered by the select element.
        /// </summary>
        private string StatusFilter = "All";

        /// <summary>
        /// The dialog renders only when this flag is true and ViewTarget is not null. Clearing
        /// either one hides the dialog.
        /// </summary>
        private bool ShowViewer;
        /// <summary>
        /// Refers to an element of Items. After a reload, UpdateStatus replaces it with the
        /// matching new instance, or with null if that record is gone.
        /// </summary>
        private PublicBoothInquiry? ViewTarget;

        /// <summary>
        /// Recomputed on every access, with no caching. One render reads it once for the empty
        /// check and again for the row loop. Example: with StatusFilter "Contacted" and three of
        /// ten items normalising to Contacted, both reads return those three items in Items order.
        /// </summary>
        private List<PublicBoothInquiry> FilteredItems =>
            Items.Where(MatchesFilters).ToList();

        /// <summary>
        /// Raw style block emitted as markup on every render. The rules target this page's class
        /// names; the shared st- classes used below only get page-specific extras here.
        /// </summary>
        private const string PageStyles = """
            <style>
                .db-shell {
                    width: 100%;
                    max-width: 1475px;
                    margin: 0 auto;
                }

                .pg-hero {
                    padding: 4px 0 2px;
                    margin-bottom: 14px;
                }

                .pg-hero-row {
                    display: flex;
                    align-items: flex-start;
                    justify-content: space-between;
                    gap: 16px;
                    flex-wrap: wrap;
                }

                .pg-hero-left {
                    display: flex;
                    flex-direction: column;
                    gap: 6px;
                    max-width: 760px;
                }

                .pg-sub {
                    margin: 0;
                    color: rgba(234,242,255,.72);
                    font-weight: 760;
                    line-height: 1.5;
                    max-width: 74ch;
                }

                .vm-back-link {
                    display: inline-flex;
                    align-items: center;
                    gap: .4rem;
                    text-decoration: none;
                    color: rgba(234,242,255,.60);
                    font-size: .88rem;
                    font-weight: 800;
                    transition: color .15s ease, transform .15s ease;
                }

                    .vm-back-link i {
                        font-size: .85rem;
                        opacity: .75;
                        transition: transform .15s ease;
                    }

                    .vm-back-link:hover {
                        color: #fff;
                    }

                        .vm-back-link:hover i {
                            transform: translateX(-2px);
                            opacity: 1;
                        }

                .as-summary {
                    display: grid;
                    grid-template-columns: repeat(4, 1fr);
                    gap: 10px;
                    margin-bottom: 14px;
                }

                .as-summary-card {
                    border-radius: 16px;
                    background: rgba(255,255,255,0.05);
                    border: 1px solid rgba(255,255,255,0.12);
                    padding: 12px;
                }

                .as-summary-label {
                    font-size: .75rem;
                    font-weight: 900;
                    color: rgba(234,242,255,.60);
                    text-transform: uppercase;
                }

                .as-summary-value {
                    font-size: 1.2rem;
                    font-weight: 950;
                    color: #fff;
                }

                .iq-filter-card {
                    padding: 14px;
                    margin-bottom: 14px;
                    border-radius: 16px;
                }

                .iq-filter-row {
                    display: flex;
                    gap: 10px;
                    align-items: end;
                    flex-wrap: wrap;
                }

                .iq-filter-col {
                    min-width: 180px;
                    flex: 1 1 220px;
                }

                .as-empty,
                .iq-empty {
                    border-radius: 16px;
                    border: 1px solid rgba(255,255,255,0.12);
                    background: rgba(255,255,255,0.04);
                    padding: 18px;
                }

                .iq-empty-title {
                    color: #fff;
                    font-weight: 900;
                    margin-bottom: 4px;
                }

                .iq-empty-sub {
                    color: rgba(234,242,255,.70);
                    font-weight: 760;
                    line-height: 1.45;
                }

                .as-row-main {
                    font-weight: 900;
                    color: #fff;
                }

                .as-row-sub {
                    font-size: .9rem;
                    color: rgba(234,242,255,.65);
                    margin-top: 4px;
                    line-height: 1.35;
                }

                .iq-location {
                    color: #fff;
                    font-weight: 900;
                    line-height: 1.2;
                }

                .iq-message {
                    color: rgba(234,242,255,.78);
                    font-weight: 760;
                    line-height: 1.4;
                    max-width: 34ch;
                }

                .as-actions,
                .as-actions-icons {
                    display: inline-flex;
                    gap: 6px;
                    justify-content: flex-end;
                    flex-wrap: nowrap;
                    white-space: nowrap;
                    align-items: center;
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
                }

                    .st-icon-btn:hover {
                        background: rgba(255,255,255,0.07);
                        border-color: rgba(56,189,248,0.35);
                        color: #fff;
                        transform: translateY(-1px);
                    }

                    .st-icon-btn i {
                        font-size: .95rem;
                        line-height: 1;
                    }

                .st-icon-btn-info {
                    border-color: rgba(56,189,248,0.22);
                    background: rgba(56,189,248,0.10);
                    color: rgba(224,242,254,0.96);
                }

                .st-icon-btn-ok {
                    border-color: rgba(34,197,94,0.26);
                    background: rgba(34,197,94,0.12);
                    color: rgba(220,252,231,0.96);
                }

                .st-icon-btn-danger {
                    border-color: rgba(248,113,113,0.26);
                    background: rgba(127,29,29,0.22);
                    color: rgba(254,226,226,0.96);
                }

                .iq-alert {
                    border-radius: 14px;
                    border: 1px solid rgba(56,189,248,.22);
                    background: rgba(56,189,248,.08);
                    padding: 12px 14px;
                    margin-bottom: 14px;
                }

                .iq-alert-title {
                    color: rgba(234,242,255,.95);
                    font-weight: 900;
                    margin-bottom: 4px;
                }

                .iq-alert-text {
                    color: rgba(234,242,255,.75);
                    font-weight: 760;
                    line-height: 1.45;
                }

                .st-form-alert {
                    border: 1px solid rgba(239, 68, 68, 0.35);
                    background: rgba(239, 68, 68, 0.08);
                    border-radius: 10px;
                    padding: 12px 14px;
                    margin-bottom: 14px;
                }

                .st-form-alert-title {
                    font-weight: 900;
                    color: rgba(234, 242, 255, 0.95);
                    font-size: 0.95rem;
                    margin-bottom: 4px;
                }

                .st-form-alert-text {
                    color: rgba(234, 242, 255, 0.75);
                    font-weight: 700;
                    font-size: 0.9rem;
                }

                .iq-detail-grid {
                    display: grid;
                    grid-template-columns: repeat(2, minmax(0, 1fr));
                    gap: 12px;
                }

                .iq-detail-card {
                    border-radius: 14px;
                    border: 1px solid rgba(255,255,255,.10);
                    background: rgba(255,255,255,.04);
                    padding: 12px 14px;
                }

                .iq-detail-label {
                    color: rgba(234,242,255,.60);
                    font-size: .76rem;
                    font-weight: 900;
                    text-transform: uppercase;
                    letter-spacing: .06em;
                    margin-bottom: 6px;
                }

                .iq-detail-value {
                    color: #fff;
                    font-weight: 850;
                    line-height: 1.4;
                    word-break: break-word;
                }

                .iq-detail-span {
                    grid-column: 1 / -1;
                }

                .iq-message-full {
                    white-space: pre-wrap;
                    color: rgba(234,242,255,.84);
                    font-weight: 760;
                    line-height: 1.55;
                }

                .st-select {
                    background-color: rgba(255,255,255,0.04) !important;
                    color: #fff !important;
                    border: 1px solid rgba(255,255,255,0.14) !important;
                    box-shadow: none !important;
                }

                    .st-select:focus {
                        border-color: rgba(56,189,248,0.35) !important;
                        outline: none;
                    }

                    .st-select option {
                        background-color: #0f172a;
                        color: #fff;
                    }

                @media (max-width: 980px) {
                    .as-summary {
                        grid-template-columns: repeat(2, 1fr);
                    }
                }

                @media (max-width: 900px) {
                    .iq-detail-grid {
                        grid-template-columns: 1fr;
                    }
                }

                @media (max-width: 560px) {
                    .as-summary {
                        grid-template-columns: 1fr;
                    }
                }
            </style>

            """;

        /// <summary>
        /// Builds the page by hand in this order: the title, the style block, a shell div holding
        /// the hero, the summary cards, the filters, the alerts and then the loading, empty or
        /// table state, and finally the detail dialog outside the shell. Sequence numbers are fixed
        /// literals so the renderer can match frames between renders when diffing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // Passes the title text as the component's child content, so the browser tab title
            // follows this page.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.AddContent(2, "Booth Inquiries | Dorderex");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n\r\n");
            // Inserted unencoded, so the style tag reaches the document as real markup rather than
            // escaped text.
            builder.AddMarkupContent(4, PageStyles);

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "db-shell owner-inquiries-page");
            // Static hero markup with a back link to the vendor management page. Plain links like
            // this leave interactive handling of the navigation to the framework.
            builder.AddMarkupContent(7, "<section class=\"pg-hero\"><div class=\"pg-hero-row\"><div class=\"pg-hero-left\"><a class=\"vm-back-link\" href=\"/owner/vendors\"><i class=\"bi bi-arrow-left\"></i>\r\n                    <span>Back to Vendor Management</span></a>\r\n\r\n                <p class=\"pg-sub\">\r\n                    Review booth requests from your public map, track follow-up status,\r\n                    and convert qualified inquiries into vendors.\r\n                </p></div></div></section>\r\n\r\n    ");

            // Four counter cards computed from the full Items list, so they stay the same while
            // the user types a search. Example: statuses null, "new", "Contacted", "Archived" and
            // "converted" give Total 5, New 3, Contacted 1 and Converted 1.
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "as-summary");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "as-summary-card");
            builder.AddMarkupContent(12, "<div class=\"as-summary-label\">Total</div>\r\n            ");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "as-summary-value");
            builder.AddContent(15, Items.Count);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(16, "\r\n\r\n        ");

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "as-summary-card");
            builder.AddMarkupContent(19, "<div class=\"as-summary-label\">New</div>\r\n            ");
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "as-summary-value");
            // Normalising before comparing puts blank and unrecognised statuses into the New
            // count, matching how rows are badged and filtered.
            builder.AddContent(22, Items.Count(x => NormalizeStatus(x.Status) == "New"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(23, "\r\n\r\n        ");

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "as-summary-card");
            builder.AddMarkupContent(26, "<div class=\"as-summary-label\">Contacted</div>\r\n            ");
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "as-summary-value");
            builder.AddContent(29, Items.Count(x => NormalizeStatus(x.Status) == "Contacted"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(30, "\r\n\r\n        ");

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "as-summary-card");
            builder.AddMarkupContent(33, "<div class=\"as-summary-label\">Converted</div>\r\n            ");
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "as-summary-value");
            builder.AddContent(36, Items.Count(x => NormalizeStatus(x.Status) == "Converted"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.AddMarkupContent(37, "\r\n\r\n    ");

            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "st-card iq-filter-card");
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "iq-filter-row");

            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "iq-filter-col");
            builder.AddMarkupContent(44, "<div class=\"st-label\">Search</div>\r\n                ");
            builder.OpenElement(45, "input");
            builder.AddAttribute(46, "class", "form-control st-input");
            builder.AddAttribute(47, "placeholder", "Search name, email, business, booth, or market");
            // Two-way binding by hand: the value is formatted for display, and the binder writes
            // each input event back into SearchText. SetUpdatesAttributeName tells the renderer
            // that the browser may change "value" itself, so the renderer keeps the two in step.
            builder.AddAttribute(48, "value", BindConverter.FormatValue(SearchText));
            builder.AddAttribute(49, "oninput", EventCallback.Factory.CreateBinder(this, new Action<string>(value => SearchText = value), SearchText));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(50, "\r\n\r\n            ");

            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "iq-filter-col");
            builder.AddAttribute(53, "style", "max-width: 220px;");
            builder.AddMarkupContent(54, "<div class=\"st-label\">Status</div>\r\n                ");
            builder.OpenElement(55, "select");
            builder.AddAttribute(56, "class", "form-select st-select");
            builder.AddAttribute(57, "value", BindConverter.FormatValue(StatusFilter));
            // Same binding pattern as the search box, but it fires on change, so StatusFilter
            // updates once a new option is picked.
            builder.AddAttribute(58, "onchange", EventCallback.Factory.CreateBinder(this, new Action<string>(value => StatusFilter = value), StatusFilter));
            builder.SetUpdatesAttributeName("value");

            // The option values are exactly the strings NormalizeStatus returns, plus "All", which
            // MatchesFilters treats as no status restriction.
            builder.OpenElement(59, "option");
            builder.AddAttribute(60, "value", "All");
            builder.AddContent(61, "All");
            builder.CloseElement();
            builder.AddMarkupContent(62, "\r\n                    ");

            builder.OpenElement(63, "option");
            builder.AddAttribute(64, "value", "New");
            builder.AddContent(65, "New");
            builder.CloseElement();
            builder.AddMarkupContent(66, "\r\n                    ");

            builder.OpenElement(67, "option");
            builder.AddAttribute(68, "value", "Contacted");
            builder.AddContent(69, "Contacted");
            builder.CloseElement();
            builder.AddMarkupContent(70, "\r\n                    ");

            builder.OpenElement(71, "option");
            builder.AddAttribute(72, "value", "Converted");
            builder.AddContent(73, "Converted");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The success and error alerts are independent. If the reload after a successful
            // update fails, both appear: the status message from UpdateStatus and the error set
            // inside LoadAsync.
            if (!string.IsNullOrWhiteSpace(PageStatus))
            {
                builder.OpenElement(74, "div");
                builder.AddAttribute(75, "class", "iq-alert");
                builder.AddMarkupContent(76, "<div class=\"iq-alert-title\">Booth Inquiries</div>\r\n            ");
                builder.OpenElement(77, "div");
                builder.AddAttribute(78, "class", "iq-alert-text");
                builder.AddContent(79, PageStatus);
                builder.CloseElement();
                builder.CloseElement();
            }

            if (!string.IsNullOrWhiteSpace(PageError))
            {
                builder.OpenElement(80, "div");
                builder.AddAttribute(81, "class", "st-form-alert");
                builder.AddAttribute(82, "role", "alert");
                builder.AddMarkupContent(83, "<div class=\"st-form-alert-title\">Unable to load inquiries</div>\r\n            ");
                builder.OpenElement(84, "div");
                builder.AddAttribute(85, "class", "st-form-alert-text");
                builder.AddContent(86, PageError);
                builder.CloseElement();
                builder.CloseElement();
            }

            // Loading takes priority over everything else. Otherwise an empty filtered result
            // shows a message, and only a non-empty result renders the table.
            if (IsLoading)
            {
                builder.AddMarkupContent(87, "<div class=\"iq-empty\"><div class=\"iq-empty-title\">Loading inquiries…</div>\r\n            <div class=\"iq-empty-sub\">\r\n                Dorderex is preparing your booth inquiry records.\r\n            </div></div>");
            }
            else if (FilteredItems.Count == 0)
            {
                builder.OpenElement(88, "div");
                builder.AddAttribute(89, "class", "iq-empty");
                builder.AddMarkupContent(90, "<div class=\"iq-empty-title\">No inquiries found</div>\r\n            ");
                builder.OpenElement(91, "div");
                builder.AddAttribute(92, "class", "iq-empty-sub");
                // Tells the two empty cases apart: an empty workspace gets the "will appear here"
                // text, while a non-empty list hidden by filters gets the hint to change them.
                builder.AddContent(93, Items.Count == 0
                    ? "Booth inquiries from your public map will appear here."
                    : "Try changing the search text or status filter.");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // The table component receives the header and body rows as child content; this
                // page renders all its columns and rows.
                builder.OpenComponent<DorderexTable>(94);
                builder.AddAttribute(95, "ChildContent", (RenderFragment)(tableBuilder =>
                {
                    // The header carries the same responsive visibility classes as the matching
                    // body cells, so hidden columns drop out of the header and the rows together.
                    tableBuilder.AddMarkupContent(96, "<thead><tr><th>Name</th>\r\n                    <th class=\"d-none d-lg-table-cell\">Business</th>\r\n                    <th>Location</th>\r\n                    <th class=\"d-none d-xl-table-cell\">Message</th>\r\n                    <th>Status</th>\r\n                    <th class=\"d-none d-lg-table-cell\">Date</th>\r\n                    <th class=\"text-end\" style=\"width:150px;\">Actions</th></tr></thead>\r\n\r\n            ");
                    tableBuilder.OpenElement(97, "tbody");

                    // Each pass has its own item variable, so the click lambdas below capture that
                    // row's inquiry. Sequence numbers repeat on every row, which is the normal
                    // pattern for loops in a render tree.
                    foreach (var item in FilteredItems)
                    {
                        // Converted with the process's local time zone, which under server
                        // interactivity is the server's, not the viewer's.
                        var createdLocal = item.CreatedUtc.ToLocalTime();

                        tableBuilder.OpenElement(98, "tr");

                        tableBuilder.OpenElement(99, "td");
                        tableBuilder.OpenElement(100, "div");
                        tableBuilder.AddAttribute(101, "class", "as-row-main");
                        // Blank values get placeholder text, and non-blank values are trimmed by
                        // DisplayOrFallback before display.
                        tableBuilder.AddContent(102, DisplayOrFallback(item.Name, "No Name"));
                        tableBuilder.CloseElement();
                        tableBuilder.AddMarkupContent(103, "\r\n                            ");
                        tableBuilder.OpenElement(104, "div");
                        tableBuilder.AddAttribute(105, "class", "as-row-sub");
                        tableBuilder.AddContent(106, DisplayOrFallback(item.Email, "No Email"));
                        tableBuilder.CloseElement();

                        // The phone line is skipped entirely when blank, whereas a blank email
                        // still shows its "No Email" placeholder.
                        if (!string.IsNullOrWhiteSpace(item.Phone))
                        {
                            tableBuilder.OpenElement(107, "div");
                            tableBuilder.AddAttribute(108, "class", "as-row-sub");
                            tableBuilder.AddContent(109, item.Phone);
                            tableBuilder.CloseElement();
                        }

                        tableBuilder.CloseElement();
                        tableBuilder.AddMarkupContent(110, "\r\n\r\n                        ");

                        tableBuilder.OpenElement(111, "td");
                        // Bootstrap display classes hide this cell below the large breakpoint and
                        // show it as a table cell from there up.
                        tableBuilder.AddAttribute(112, "class", "d-none d-lg-table-cell");
                        tableBuilder.OpenElement(113, "div");
                        tableBuilder.AddAttribute(114, "class", "as-row-main");
                        tableBuilder.AddContent(115, DisplayOrFallback(item.BusinessName, "—"));
                        tableBuilder.CloseElement();
                        tableBuilder.CloseElement();
                        tableBuilder.AddMarkupContent(116, "\r\n\r\n                        ");

                        tableBuilder.OpenElement(117, "td");
                        tableBuilder.OpenElement(118, "div");
                        tableBuilder.AddAttribute(119, "class", "iq-location");
                        // The booth and market columns show the snapshot values stored on the
                        // inquiry itself, so this view reads no other tables.
                        tableBuilder.AddContent(120, DisplayOrFallback(item.BoothLabelSnapshot, "Booth not set"));
                        tableBuilder.CloseElement();
                        tableBuilder.AddMarkupContent(121, "\r\n                            ");
                        tableBuilder.OpenElement(122, "div");
                        tableBuilder.AddAttribute(123, "class", "as-row-sub");
                        tableBuilder.AddContent(124, DisplayOrFallback(item.MarketNameSnapshot, "Market not set"));
                        tableBuilder.CloseElement();
                        tableBuilder.CloseElement();
                        tableBuilder.AddMarkupContent(125, "\r\n\r\n                        ");

                        tableBuilder.OpenElement(126, "td");
                        // Visible only from the extra-large breakpoint up.
                        tableBuilder.AddAttribute(127, "class", "d-none d-xl-table-cell");
                        tableBuilder.OpenElement(128, "div");
                        tableBuilder.AddAttribute(129, "class", "iq-message");
                        // Shows at most 80 characters; GetMessagePreview works out the cut.
                        tableBuilder.AddContent(130, GetMessagePreview(item.Message));
                        tableBuilder.CloseElement();
                        tableBuilder.CloseElement();
                        tableBuilder.AddMarkupContent(131, "\r\n\r\n                        ");

                        tableBuilder.OpenElement(132, "td");
                        tableBuilder.OpenElement(133, "span");
                        // The badge class and label both come from the normalised status. Example:
                        // a stored "CONVERTED" renders as "Converted" with the ok badge class.
                        tableBuilder.AddAttribute(134, "class", "st-badge " + GetStatusClass(item.Status));
                        tableBuilder.AddContent(135, NormalizeStatus(item.Status));
                        tableBuilder.CloseElement();
                        tableBuilder.CloseElement();
                        tableBuilder.AddMarkupContent(136, "\r\n\r\n                        ");

                        tableBuilder.OpenElement(137, "td");
                        tableBuilder.AddAttribute(138, "class", "d-none d-lg-table-cell");
                        tableBuilder.OpenElement(139, "div");
                        tableBuilder.AddAttribute(140, "class", "as-row-main");
                        // Date and time are split over two lines with fixed format patterns; the
                        // AM/PM designator comes from the current culture.
                        tableBuilder.AddContent(141, createdLocal.ToString("M/d/yyyy"));
                        tableBuilder.CloseElement();
                        tableBuilder.AddMarkupContent(142, "\r\n                            ");
                        tableBuilder.OpenElement(143, "div");
                        tableBuilder.AddAttribute(144, "class", "as-row-sub");
                        tableBuilder.AddContent(145, createdLocal.ToString("h:mm tt"));
                        tableBuilder.CloseElement();
                        tableBuilder.CloseElement();
                        tableBuilder.AddMarkupContent(146, "\r\n\r\n                        ");

                        tableBuilder.OpenElement(147, "td");
                        tableBuilder.AddAttribute(148, "class", "text-end");
                        tableBuilder.OpenElement(149, "div");
                        tableBuilder.AddAttribute(150, "class", "as-actions as-actions-icons");

                        tableBuilder.OpenElement(151, "button");
                        tableBuilder.AddAttribute(152, "type", "button");
                        tableBuilder.AddAttribute(153, "class", "st-icon-btn");
                        tableBuilder.AddAttribute(154, "title", "View inquiry");
                        tableBuilder.AddAttribute(155, "aria-label", "View inquiry");
                        // Opens the dialog on this row's inquiry object, with no database read;
                        // the dialog shows whatever Items held at the last load.
                        tableBuilder.AddAttribute(156, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => View(item)));
                        tableBuilder.AddMarkupContent(157, "<i class=\"bi bi-eye\"></i>");
                        tableBuilder.CloseElement();
                        tableBuilder.AddMarkupContent(158, "\r\n\r\n                                ");

                        tableBuilder.OpenElement(159, "button");
                        tableBuilder.AddAttribute(160, "type", "button");
                        tableBuilder.AddAttribute(161, "class", "st-icon-btn st-icon-btn-info");
                        tableBuilder.AddAttribute(162, "title", "Mark contacted");
                        tableBuilder.AddAttribute(163, "aria-label", "Mark contacted");
                        // Passes a literal status name, so stored values written from this page
                        // are always canonically cased. Neither this button nor the one below can
                        // return an inquiry to New.
                        tableBuilder.AddAttribute(164, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UpdateStatus(item, "Contacted")));
                        tableBuilder.AddMarkupContent(165, "<i class=\"bi bi-telephone\"></i>");
                        tableBuilder.CloseElement();
                        tableBuilder.AddMarkupContent(166, "\r\n\r\n                                ");

                        tableBuilder.OpenElement(167, "button");
                        tableBuilder.AddAttribute(168, "type", "button");
                        tableBuilder.AddAttribute(169, "class", "st-icon-btn st-icon-btn-ok");
                        tableBuilder.AddAttribute(170, "title", "Mark converted");
                        tableBuilder.AddAttribute(171, "aria-label", "Mark converted");
                        tableBuilder.AddAttribute(172, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UpdateStatus(item, "Converted")));
                        tableBuilder.AddMarkupContent(173, "<i class=\"bi bi-check-circle\"></i>");
                        tableBuilder.CloseElement();

                        tableBuilder.CloseElement();
                        tableBuilder.CloseElement();
                        tableBuilder.CloseElement();
                    }

                    tableBuilder.CloseElement();
                }));
                builder.CloseComponent();
            }

            builder.CloseElement();

            // Rendered after the shell div closes, so the overlay and dialog are siblings of the
            // page content. Both flags are checked so a stale flag alone cannot show an empty
            // dialog.
            if (ShowViewer && ViewTarget != null)
            {
                // The overlay has no handler of its own; the dialog closes only through the close
                // button.
                builder.AddMarkupContent(174, "<div class=\"st-overlay\"></div>");
                builder.OpenElement(175, "div");
                builder.AddAttribute(176, "class", "st-modal");
                builder.AddAttribute(177, "role", "dialog");
                builder.AddAttribute(178, "aria-modal", "true");

                builder.OpenElement(179, "div");
                builder.AddAttribute(180, "class", "st-modal-header");
                builder.AddMarkupContent(181, "<div><h5 class=\"st-modal-title\">Booth Inquiry</h5>\r\n                <div class=\"st-modal-subtitle\">\r\n                    Review inquiry details and update follow-up status.\r\n                </div></div>\r\n\r\n            ");
                builder.OpenElement(182, "button");
                builder.AddAttribute(183, "type", "button");
                builder.AddAttribute(184, "class", "st-modal-close");
                // CloseViewer resets both dialog fields, so the next View call starts clean.
                builder.AddAttribute(185, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseViewer));
                builder.AddAttribute(186, "aria-label", "Close");
                builder.AddMarkupContent(187, "✕");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(188, "\r\n\r\n        ");

                builder.OpenElement(189, "div");
                builder.AddAttribute(190, "class", "st-modal-body");
                builder.OpenElement(191, "div");
                builder.AddAttribute(192, "class", "iq-detail-grid");

                builder.OpenElement(193, "div");
                builder.AddAttribute(194, "class", "iq-detail-card");
                builder.AddMarkupContent(195, "<div class=\"iq-detail-label\">Name</div>\r\n                    ");
                builder.OpenElement(196, "div");
                builder.AddAttribute(197, "class", "iq-detail-value");
                // Inside the dialog every blank field shows a dash, unlike the table's more
                // specific placeholders.
                builder.AddContent(198, DisplayOrFallback(ViewTarget.Name, "—"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(199, "\r\n\r\n                ");

                builder.OpenElement(200, "div");
                builder.AddAttribute(201, "class", "iq-detail-card");
                builder.AddMarkupContent(202, "<div class=\"iq-detail-label\">Status</div>\r\n                    ");
                builder.OpenElement(203, "div");
                builder.AddAttribute(204, "class", "iq-detail-value");
                builder.OpenElement(205, "span");
                builder.AddAttribute(206, "class", "st-badge " + GetStatusClass(ViewTarget.Status));
                builder.AddContent(207, NormalizeStatus(ViewTarget.Status));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(208, "\r\n\r\n                ");

                builder.OpenElement(209, "div");
                builder.AddAttribute(210, "class", "iq-detail-card");
                builder.AddMarkupContent(211, "<div class=\"iq-detail-label\">Email</div>\r\n                    ");
                builder.OpenElement(212, "div");
                builder.AddAttribute(213, "class", "iq-detail-value");
                builder.AddContent(214, DisplayOrFallback(ViewTarget.Email, "—"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(215, "\r\n\r\n                ");

                builder.OpenElement(216, "div");
                builder.AddAttribute(217, "class", "iq-detail-card");
                builder.AddMarkupContent(218, "<div class=\"iq-detail-label\">Phone</div>\r\n                    ");
                builder.OpenElement(219, "div");
                builder.AddAttribute(220, "class", "iq-detail-value");
                builder.AddContent(221, DisplayOrFallback(ViewTarget.Phone, "—"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(222, "\r\n\r\n                ");

                builder.OpenElement(223, "div");
                builder.AddAttribute(224, "class", "iq-detail-card");
                builder.AddMarkupContent(225, "<div class=\"iq-detail-label\">Business Name</div>\r\n                    ");
                builder.OpenElement(226, "div");
                builder.AddAttribute(227, "class", "iq-detail-value");
                builder.AddContent(228, DisplayOrFallback(ViewTarget.BusinessName, "—"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(229, "\r\n\r\n                ");

                builder.OpenElement(230, "div");
                builder.AddAttribute(231, "class", "iq-detail-card");
                builder.AddMarkupContent(232, "<div class=\"iq-detail-label\">Submitted</div>\r\n                    ");
                builder.OpenElement(233, "div");
                builder.AddAttribute(234, "class", "iq-detail-value");
                // Same local-time conversion as the table rows, with date and time joined into one
                // value.
                builder.AddContent(235, ViewTarget.CreatedUtc.ToLocalTime().ToString("M/d/yyyy h:mm tt"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(236, "\r\n\r\n                ");

                builder.OpenElement(237, "div");
                builder.AddAttribute(238, "class", "iq-detail-card");
                builder.AddMarkupContent(239, "<div class=\"iq-detail-label\">Booth</div>\r\n                    ");
                builder.OpenElement(240, "div");
                builder.AddAttribute(241, "class", "iq-detail-value");
                builder.AddContent(242, DisplayOrFallback(ViewTarget.BoothLabelSnapshot, "—"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(243, "\r\n\r\n                ");

                builder.OpenElement(244, "div");
                builder.AddAttribute(245, "class", "iq-detail-card");
                builder.AddMarkupContent(246, "<div class=\"iq-detail-label\">Market</div>\r\n                    ");
                builder.OpenElement(247, "div");
                builder.AddAttribute(248, "class", "iq-detail-value");
                builder.AddContent(249, DisplayOrFallback(ViewTarget.MarketNameSnapshot, "—"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(250, "\r\n\r\n                ");

                builder.OpenElement(251, "div");
                // The extra class makes the message card span both grid columns, and the media
                // rule turns the grid into one column below 900px.
                builder.AddAttribute(252, "class", "iq-detail-card iq-detail-span");
                builder.AddMarkupContent(253, "<div class=\"iq-detail-label\">Message</div>\r\n                    ");
                builder.OpenElement(254, "div");
                builder.AddAttribute(255, "class", "iq-message-full");
                // The full message is shown untrimmed in length, and its style preserves line
                // breaks. Only blank messages are replaced, with the explanatory text.
                builder.AddContent(256, DisplayOrFallback(ViewTarget.Message, "No message was submitted."));
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(257, "\r\n\r\n        ");

                builder.OpenElement(258, "div");
                builder.AddAttribute(259, "class", "st-modal-footer");

                builder.OpenElement(260, "button");
                builder.AddAttribute(261, "type", "button");
                builder.AddAttribute(262, "class", "st-btn st-btn-outline");
                // These buttons act on whatever ViewTarget holds. After a successful update the
                // dialog stays open and shows the reloaded record with its new badge.
                builder.AddAttribute(263, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UpdateStatusFromViewer("Contacted")));
                builder.AddMarkupContent(264, "\r\n                Mark Contacted\r\n            ");
                builder.CloseElement();
                builder.AddMarkupContent(265, "\r\n\r\n            ");

                builder.OpenElement(266, "button");
                builder.AddAttribute(267, "type", "button");
                builder.AddAttribute(268, "class", "st-btn st-btn-primary");
                builder.AddAttribute(269, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UpdateStatusFromViewer("Converted")));
                builder.AddMarkupContent(270, "\r\n                Mark Converted\r\n            ");
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Wraps the whole start-up in Show/Hide so the shared indicator is cleared whether loading
        /// succeeds, fails or is skipped by the redirect.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            LoadingState.Show("Dorderex is preparing your booth inquiries.");

            try
            {
                // In local mode this page is not used. NavigateTo with forceLoad true performs a
                // full browser load of /owner, and the return skips LoadAsync while the finally
                // block still runs.
                if (AppMode.IsLocal)
                {
                    Nav.NavigateTo("/owner", true);
                    return;
                }

                await LoadAsync();
            }
            finally
            {
                LoadingState.Hide();
            }
        }

        /// <summary>
        /// Replaces Items with a fresh query result and manages IsLoading and PageError around it.
        /// Its own catch means callers never see a load exception; they see PageError and an empty
        /// list instead.
        /// </summary>
        private async Task LoadAsync()
        {
            IsLoading = true;
            PageError = null;

            try
            {
                // The context is disposed asynchronously when the method leaves this scope,
                // including on the exception path.
                await using var db = await DbFactory.CreateDbContextAsync();

                // Reads the user id from the name-identifier claim of the current authentication
                // state.
                var uid = (await AuthStateProvider.GetAuthenticationStateAsync()).User.FindFirstValue(ClaimTypes.NameIdentifier);
                // Looks up only the workspace id of the user row with that id. If no row matches,
                // FirstOrDefaultAsync yields the default value of the workspace id's type.
                var workspaceId = await db.Users.Where(x => x.Id == uid).Select(x => x.WorkspaceId).FirstOrDefaultAsync();

                // The workspace's inquiries are read in one query, newest first. Search and status
                // filtering then run in memory on every render.
                Items = await db.PublicBoothInquiries
                    .Where(x => x.WorkspaceId == workspaceId)
                    .OrderByDescending(x => x.CreatedUtc)
                    .ToListAsync();
            }
            catch (Exception ex)
            {
                // Shows the innermost exception's message, which is usually the most specific one.
                // Items is emptied so the counts and table do not show data left over from before
                // the failure.
                PageError = ex.GetBaseException().Message;
                Items = new List<PublicBoothInquiry>();
            }
            finally
            {
                // Cleared in every case so the page leaves the loading state even after an error.
                IsLoading = false;
            }
        }

        /// <summary>
        /// Applies the status filter first and returns early on a mismatch. It then matches the
        /// trimmed search text against seven text fields. Both comparisons ignore case.
        /// </summary>
        private bool MatchesFilters(PublicBoothInquiry item)
        {
            var normalizedStatus = NormalizeStatus(item.Status);

            // "All" skips the status check. Otherwise the item's normalised status must equal the
            // filter, so an "Archived" row appears under New.
            if (!string.Equals(StatusFilter, "All", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(normalizedStatus, StatusFilter, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // Trimmed so stray spaces do not block a match. Example: "  smith " becomes "smith"
            // and matches the name "John Smith".
            var search = (SearchText ?? "").Trim();

            // Empty or whitespace-only search text matches every item that passed the status
            // check.
            if (string.IsNullOrWhiteSpace(search))
            {
                return true;
            }

            // Short-circuits on the first field that contains the text, so the order only affects
            // how much work is done, not the result.
            return Contains(item.Name, search) ||
                   Contains(item.Email, search) ||
                   Contains(item.Phone, search) ||
                   Contains(item.BusinessName, search) ||
                   Contains(item.MarketNameSnapshot, search) ||
                   Contains(item.BoothLabelSnapshot, search) ||
                   Contains(item.Message, search);
        }

        /// <summary>
        /// Blank fields never match, which keeps a null field from throwing and keeps whitespace
        /// from matching a blank field.
        /// </summary>
        private static bool Contains(string? source, string search)
        {
            return !string.IsNullOrWhiteSpace(source) &&
                   source.Contains(search, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Writes the new status through a fresh context and then reloads the whole list rather
        /// than patching the item in memory. On the way it sets a success or error message and
        /// keeps an open dialog pointed at current data.
        /// </summary>
        private async Task UpdateStatus(PublicBoothInquiry item, string status)
        {
            PageStatus = null;
            PageError = null;
            // Indicator shown for the whole update, including the reload; the finally block hides
            // it on every exit.
            LoadingState.Show("Updating booth inquiry...");

            try
            {
                await using var db = await DbFactory.CreateDbContextAsync();

                // Loads a tracked copy by primary key in this context. The item passed in came
                // from an already disposed context, so changes made to it would not be saved.
                var entity = await db.PublicBoothInquiries.FindAsync(item.Id);

                if (entity == null)
                {
                    // Covers a record deleted since the last load. The return still runs the
                    // finally block and leaves Items unchanged.
                    PageError = "Inquiry was not found.";
                    return;
                }

                // Only this one property is changed on the tracked entity, so the save writes just
                // the status.
                entity.Status = status;
                await db.SaveChangesAsync();

                // Example: an inquiry named " Jane Doe " marked "Converted" gives "Jane Doe marked
                // converted.", and a blank name gives "Inquiry marked converted.".
                PageStatus = $"{DisplayOrFallback(entity.Name, "Inquiry")} marked {status.ToLowerInvariant()}.";

                // Reloads every inquiry so counts, filters and badges reflect the saved value. Any
                // load error is handled inside LoadAsync and shown as PageError.
                await LoadAsync();

                // After the reload, ViewTarget points at an old instance. It is swapped for the
                // new one with the same id, or becomes null if that id vanished, which hides the
                // dialog.
                if (ShowViewer && ViewTarget?.Id == item.Id)
                {
                    ViewTarget = Items.FirstOrDefault(x => x.Id == item.Id);
                }
            }
            catch (Exception ex)
            {
                // Catches failures from the lookup or the save. Items is left as it was, because
                // the reload did not run.
                PageError = ex.GetBaseException().Message;
            }
            finally
            {
                LoadingState.Hide();
            }
        }

        /// <summary>
        /// The dialog's entry point; the null guard covers a click arriving after the dialog has
        /// already been closed.
        /// </summary>
        private async Task UpdateStatusFromViewer(string status)
        {
            if (ViewTarget == null)
            {
                return;
            }

            await UpdateStatus(ViewTarget, status);
        }

        /// <summary>
        /// Only sets the two dialog fields; the event callback re-renders the component afterwards,
        /// which opens the dialog.
        /// </summary>
        private void View(PublicBoothInquiry item)
        {
            ViewTarget = item;
            ShowViewer = true;
        }

        /// <summary>
        /// Clears both fields so no stale inquiry is held while the dialog is closed.
        /// </summary>
        private void CloseViewer()
        {
            ShowViewer = false;
            ViewTarget = null;
        }

        /// <summary>
        /// Maps any stored value to one of three display names. Blank and unrecognised values
        /// become "New", and matching ignores case. Examples: "contacted" becomes "Contacted" and
        /// "Pending" becomes "New".
        /// </summary>
        private static string NormalizeStatus(string? status)
        {
            if (string.IsNullOrWhiteSpace(status))
            {
                return "New";
            }

            if (string.Equals(status, "Contacted", StringComparison.OrdinalIgnoreCase))
            {
                return "Contacted";
            }

            if (string.Equals(status, "Converted", StringComparison.OrdinalIgnoreCase))
            {
                return "Converted";
            }

            return "New";
        }

        /// <summary>
        /// Picks the badge class from the normalised status, so raw values that differ only by case
        /// get the same class.
        /// </summary>
        private static string GetStatusClass(string? status)
        {
            return NormalizeStatus(status) switch
            {
                "New" => "st-badge-warn",
                "Contacted" => "st-badge-info",
                "Converted" => "st-badge-ok",
                _ => "st-badge-muted"
            };
        }

        /// <summary>
        /// Trims non-blank values. Example: "  Acme  " becomes "Acme", while null, "" or "   "
        /// return the fallback.
        /// </summary>
        private static string DisplayOrFallback(string? value, string fallback)
        {
            return string.IsNullOrWhiteSpace(value)
                ? fallback
                : value.Trim();
        }

        /// <summary>
        /// Returns a dash for blank messages, otherwise the trimmed text cut to 80 characters with
        /// "..." appended. Example: a 95-character message yields its first 80 characters plus
        /// "...", 83 in total, while an 80-character message comes back unchanged.
        /// </summary>
        private static string GetMessagePreview(string? message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return "—";
            }

            var trimmed = message.Trim();

            return trimmed.Length <= 80
                ? trimmed
                : trimmed[..80] + "...";
        }

        /// <summary>
        /// Lets the class-level attribute select interactive server rendering; Mode returns the
        /// framework's InteractiveServer instance.
        /// </summary>
        private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
        {
            public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
        }
    }
}
