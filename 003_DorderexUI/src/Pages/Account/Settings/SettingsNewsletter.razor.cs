/*
 * Renders an owner-portal page that lists one workspace's newsletter signups, filters and searches
 * them, and switches each signup between active and inactive. OnInitializedAsync shows a loading
 * overlay and calls LoadAsync, which checks sign-in and role, finds the user's workspace, requires
 * marketplace-sync access, loads the signups and stores a last-viewed time in SystemSettings.
 * BuildRenderTree takes summary counts from the full list, and the table and mobile cards from
 * FilteredSignups. Row buttons call SetActiveAsync, which saves the change, reruns LoadAsync and
 * sets the status message shown as an alert.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Components.Shared;
using Dorderex.UI.Layout.Owner;
using Dorderex.UI.Services;
using Dorderex.UI.Security;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Components.Web;
using System.Security.Claims;

namespace Dorderex.UI.Pages.Account.Settings
{
    /// <summary>
    /// Declares the roles allowed for this route. LoadAsync runs its own check at runtime and
    /// redirects instead of failing. The InteractiveServerMode attribute, defined at the end of
    /// this class, sets the render mode to interactive server, so event handlers such as the search
    /// input and the row buttons run.
    /// </summary>
    [Authorize(Roles = "Admin,Manager")]
    [Route("/owner/newsletter")]
    [Layout(typeof(OwnerPortalLayout))]
    [InteractiveServerMode]
    public class SettingsNewsletter : ComponentBase
    {
        /// <summary>
        /// Supplies per-workspace entitlements. LoadAsync reads its marketplace-sync flag and
        /// monthly plan name to decide whether the page shows data or redirects to billing.
        /// </summary>
        [Inject] private Dorderex.Core.Services.IBillingGate BillingGate { get; set; } = default!;
        /// <summary>
        /// Shared loading overlay. OnInitializedAsync shows it before loading and hides it in its
        /// finally block, so it is also hidden after a redirect or an exception.
        /// </summary>
        [Inject] private VendorLoadingState LoadingState { get; set; } = default!;
        [Inject] private PageTitleService TitleService { get; set; } = default!;
        [Inject] NavigationManager Nav { get; set; } = default!;
        [Inject] UserManager<ApplicationUser> UserManager { get; set; } = default!;
        [Inject] AuthenticationStateProvider AuthStateProvider { get; set; } = default!;
        /// <summary>
        /// LoadAsync and SetActiveAsync each create their own context from this factory and dispose
        /// it with await using, so no context lasts beyond one operation.
        /// </summary>
        [Inject] IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;

        /// <summary>
        /// Stays true until the first LoadAsync finishes, whether it succeeds or not. While it is
        /// true the table shows a loading row and no mobile cards are built. Nothing sets it back
        /// to true, so reloads after a toggle keep the current rows on screen.
        /// </summary>
        private bool IsLoading = true;
        /// <summary>
        /// Set by LoadAsync from the signed-in user's account. SetActiveAsync adds it to its
        /// lookup, so a button can only change a signup that belongs to this workspace.
        /// </summary>
        private Guid WorkspaceId;
        /// <summary>
        /// Feeds the search box's value and is rewritten on each keystroke by OnSearchInput.
        /// FilteredSignups trims it before matching, so leading or trailing spaces do not change
        /// the results.
        /// </summary>
        private string? SearchText = "";
        /// <summary>
        /// Expected to hold one of the option values "active", "all" or "inactive". FilteredSignups
        /// treats any value other than "active" or "inactive" as all rows. It starts at "active",
        /// so inactive subscribers are hidden until the user picks another filter.
        /// </summary>
        private string FilterMode = "active";
        /// <summary>
        /// Text for the alert banner. LoadAsync and SetActiveAsync clear it at the start of each
        /// run, and MessageIsError chooses the bad (red) or ok (green) style.
        /// </summary>
        private string? Message;
        private bool MessageIsError;

        /// <summary>
        /// Full, unfiltered list for the workspace, newest first. Each LoadAsync that reaches the
        /// query replaces it as a whole. It stays empty if the first load stops early.
        /// </summary>
        private List<NewsletterSignup> Signups = new();

        /// <summary>
        /// These counts use the full list, not the filtered view, so they do not follow the search
        /// or the status filter. For 5 loaded rows with 3 active they read 5, 3 and 2.
        /// </summary>
        private int TotalCount => Signups.Count;
        private int ActiveCount => Signups.Count(x => x.IsActive);
        private int InactiveCount => Signups.Count(x => !x.IsActive);

        /// <summary>
        /// Page-level CSS, emitted as raw markup on every render. The rules under
        /// .owner-public-shell .owner-newsletter-page switch cards, inputs, tables, pills and
        /// mobile cards to a light palette; they depend on the root div carrying
        /// owner-newsletter-page. At widths up to 560px the media query hides the element with
        /// newsletter-table-wrap and shows newsletter-mobile-cards. Both layouts are in the DOM and
        /// the CSS decides which one is visible.
        /// </summary>
        private const string PageStyles = """
            <style>
                .db-shell {
                    max-width: 1475px;
                    margin: 0 auto;
                }

                .pg-sub {
                    color: rgba(234,242,255,.7);
                    font-weight: 760;
                }

                .pg-hero {
                    margin-bottom: 14px;
                }

                .pg-hero-top {
                    display: flex;
                    justify-content: space-between;
                    gap: 12px;
                    flex-wrap: wrap;
                }

                .pg-hero-main {
                    display: flex;
                    flex-direction: column;
                    gap: 10px;
                    min-width: 0;
                }

                .pg-back-link {
                    display: inline-flex;
                    align-items: center;
                    gap: 8px;
                    width: fit-content;
                    color: rgba(234,242,255,.82);
                    text-decoration: none;
                    font-weight: 800;
                    font-size: .95rem;
                    transition: color .18s ease, transform .18s ease;
                }

                    .pg-back-link:hover {
                        color: #fff;
                        transform: translateX(-1px);
                    }

                    .pg-back-link i {
                        font-size: .95rem;
                    }

                .ss-card {
                    border-radius: 16px;
                    background: rgba(255,255,255,.05);
                    border: 1px solid rgba(255,255,255,.12);
                    padding: 16px;
                    box-shadow: 0 10px 26px rgba(0,0,0,.14);
                }

                .ss-title {
                    font-weight: 900;
                    color: #fff;
                }

                .ss-sub {
                    color: rgba(234,242,255,.68);
                }

                .ss-input,
                .form-control.ss-input,
                .form-select.ss-input {
                    background: rgba(255,255,255,.06) !important;
                    border: 1px solid rgba(255,255,255,.18) !important;
                    color: #fff !important;
                    border-radius: 12px;
                    min-height: 42px;
                    font-weight: 800;
                    box-shadow: none;
                }

                    .ss-input:focus {
                        border-color: rgba(56,189,248,.90) !important;
                        box-shadow: 0 0 0 .15rem rgba(56,189,248,.25) !important;
                        background: rgba(255,255,255,.07) !important;
                    }

                .ss-table-wrap {
                    border-radius: 14px;
                    overflow: hidden;
                    border: 1px solid rgba(255,255,255,.10);
                }

                .ss-table {
                    margin-bottom: 0;
                    color: rgba(234,242,255,.84);
                }

                    .ss-table thead th {
                        background: rgba(255,255,255,.05);
                        color: rgba(234,242,255,.62);
                        border-bottom: 1px solid rgba(255,255,255,.12);
                        font-size: .76rem;
                        font-weight: 950;
                        text-transform: uppercase;
                        letter-spacing: .06em;
                        padding: 12px 14px;
                        white-space: nowrap;
                    }

                    .ss-table tbody td {
                        background: transparent;
                        color: rgba(234,242,255,.84);
                        border-top: 1px solid rgba(255,255,255,.08);
                        padding: 12px 14px;
                        font-weight: 760;
                    }

                    .ss-table strong {
                        color: #fff;
                    }

                .ss-pill {
                    display: inline-flex;
                    align-items: center;
                    border-radius: 999px;
                    padding: 5px 9px;
                    font-size: .78rem;
                    font-weight: 950;
                    white-space: nowrap;
                    background: rgba(148,163,184,.12);
                    border: 1px solid rgba(148,163,184,.22);
                    color: #e2e8f0;
                }

                    .ss-pill.ok {
                        background: rgba(34,197,94,.12);
                        border-color: rgba(34,197,94,.26);
                        color: #dcfce7;
                    }

                .ss-empty {
                    padding: 24px;
                    text-align: center;
                    color: rgba(234,242,255,.68);
                    font-weight: 850;
                }

                .ss-alert {
                    border-radius: 16px;
                    padding: 12px 14px;
                    font-weight: 900;
                    color: #fff;
                }

                    .ss-alert.success {
                        border: 1px solid rgba(34,197,94,.28);
                        background: rgba(34,197,94,.10);
                        color: #dcfce7;
                    }

                    .ss-alert.error {
                        border: 1px solid rgba(239,68,68,.32);
                        background: rgba(239,68,68,.10);
                        color: #fee2e2;
                    }

                .owner-public-shell .owner-newsletter-page .ss-card,
                .owner-public-shell .owner-newsletter-page .ss-table-wrap {
                    background: #ffffff !important;
                    border: 1px solid #d7dee8 !important;
                    color: #0f172a !important;
                    box-shadow: none !important;
                }

                .owner-public-shell .owner-newsletter-page .ss-title,
                .owner-public-shell .owner-newsletter-page .ss-table strong {
                    color: #0f172a !important;
                }

                .owner-public-shell .owner-newsletter-page .ss-sub,
                .owner-public-shell .owner-newsletter-page .ss-empty {
                    color: #475569 !important;
                }

                .owner-public-shell .owner-newsletter-page .ss-input {
                    background: #ffffff !important;
                    border: 1px solid #94a3b8 !important;
                    color: #020617 !important;
                    -webkit-text-fill-color: #020617 !important;
                }

                .owner-public-shell .owner-newsletter-page .ss-table thead th {
                    background: #e8eef6 !important;
                    color: #111827 !important;
                    border-bottom: 1px solid #cbd5e1 !important;
                }

                .owner-public-shell .owner-newsletter-page .ss-table tbody td {
                    background: #ffffff !important;
                    color: #1e293b !important;
                    border-top: 1px solid #e2e8f0 !important;
                }

                .owner-public-shell .owner-newsletter-page .ss-table tbody tr:nth-child(even) td {
                    background: #f8fafc !important;
                }

                .owner-public-shell .owner-newsletter-page .ss-pill {
                    background: #f1f5f9 !important;
                    border: 1px solid #cbd5e1 !important;
                    color: #475569 !important;
                }

                    .owner-public-shell .owner-newsletter-page .ss-pill.ok {
                        background: #dcfce7 !important;
                        border-color: #86efac !important;
                        color: #166534 !important;
                    }

                .us-summary {
                    display: grid;
                    grid-template-columns: repeat(3, minmax(0, 1fr));
                    gap: 10px;
                    margin-bottom: 14px;
                }

                .us-summary-card,
                .us-card {
                    border-radius: 18px;
                    background: rgba(255,255,255,0.05);
                    border: 1px solid rgba(255,255,255,0.12);
                    box-shadow: 0 10px 26px rgba(0,0,0,.14);
                }

                .us-summary-card {
                    padding: 12px 14px;
                }

                .us-summary-label {
                    font-size: .76rem;
                    font-weight: 900;
                    color: rgba(234,242,255,.60);
                    text-transform: uppercase;
                    letter-spacing: .06em;
                    margin-bottom: 6px;
                }

                .us-summary-value {
                    font-size: 1.18rem;
                    font-weight: 950;
                    color: #fff;
                    line-height: 1.1;
                }

                .us-summary-sub,
                .us-card-sub {
                    color: rgba(234,242,255,.68);
                    font-weight: 760;
                    font-size: .9rem;
                    line-height: 1.35;
                }

                .us-card {
                    padding: 16px;
                }

                .us-card-title {
                    font-weight: 950;
                    color: #fff;
                    font-size: 1.05rem;
                    margin-bottom: 4px;
                }

                .us-alert {
                    margin-bottom: 12px;
                    border-radius: 14px;
                    padding: 11px 12px;
                    font-weight: 850;
                }

                    .us-alert.ok {
                        border: 1px solid rgba(132,204,22,0.35);
                        background: rgba(132,204,22,0.08);
                        color: rgba(234,242,255,0.95);
                    }

                    .us-alert.bad {
                        border: 1px solid rgba(239,68,68,0.35);
                        background: rgba(239,68,68,0.08);
                        color: rgba(234,242,255,0.95);
                    }

                .us-pill {
                    display: inline-flex;
                    align-items: center;
                    justify-content: center;
                    min-height: 28px;
                    padding: 5px 10px;
                    border-radius: 999px;
                    font-size: .82rem;
                    font-weight: 900;
                    white-space: nowrap;
                }

                    .us-pill.info {
                        color: rgba(220,244,255,0.98);
                        background: rgba(56,189,248,0.12);
                        border: 1px solid rgba(56,189,248,0.22);
                    }

                    .us-pill.ok {
                        color: rgba(220,252,231,0.98);
                        background: rgba(34,197,94,0.12);
                        border: 1px solid rgba(34,197,94,0.22);
                    }

                    .us-pill.bad {
                        color: rgba(254,226,226,0.98);
                        background: rgba(239,68,68,0.12);
                        border: 1px solid rgba(239,68,68,0.22);
                    }

                .st-tablewrap {
                    overflow-x: auto;
                    overflow-y: hidden;
                    -webkit-overflow-scrolling: touch;
                    scrollbar-width: none;
                }

                    .st-tablewrap::-webkit-scrollbar {
                        height: 0;
                        width: 0;
                        display: none;
                    }

                    .st-tablewrap table {
                        min-width: 980px;
                    }

                .newsletter-mobile-cards {
                    display: none;
                }

                .newsletter-mobile-card {
                    display: grid;
                    gap: 12px;
                    border-radius: 16px;
                    border: 1px solid rgba(255,255,255,.10);
                    background: rgba(255,255,255,.04);
                    padding: 14px;
                }

                .newsletter-mobile-head {
                    display: flex;
                    align-items: flex-start;
                    justify-content: space-between;
                    gap: 12px;
                }

                .newsletter-mobile-email {
                    color: #fff;
                    font-weight: 950;
                    line-height: 1.2;
                    word-break: break-word;
                }

                .newsletter-mobile-grid {
                    display: grid;
                    grid-template-columns: repeat(2, minmax(0, 1fr));
                    gap: 10px;
                }

                .newsletter-mobile-stat {
                    border-radius: 12px;
                    background: rgba(255,255,255,.035);
                    padding: 10px;
                }

                .newsletter-mobile-label {
                    color: rgba(234,242,255,.58);
                    font-size: .75rem;
                    font-weight: 900;
                    letter-spacing: .06em;
                    text-transform: uppercase;
                }

                .newsletter-mobile-value {
                    margin-top: 3px;
                    color: rgba(248,250,252,.96);
                    font-weight: 900;
                    line-height: 1.2;
                    word-break: break-word;
                }

                .newsletter-mobile-actions {
                    display: flex;
                    justify-content: flex-end;
                }

                .owner-public-shell .owner-newsletter-page .newsletter-mobile-card {
                    background: #ffffff !important;
                    border: 1px solid #d7dee8 !important;
                    box-shadow: none !important;
                }

                .owner-public-shell .owner-newsletter-page .newsletter-mobile-stat {
                    background: #f8fafc !important;
                    border: 1px solid #e2e8f0 !important;
                }

                .owner-public-shell .owner-newsletter-page .newsletter-mobile-email,
                .owner-public-shell .owner-newsletter-page .newsletter-mobile-value {
                    color: #0f172a !important;
                    -webkit-text-fill-color: #0f172a !important;
                }

                .owner-public-shell .owner-newsletter-page .newsletter-mobile-label {
                    color: #334155 !important;
                    -webkit-text-fill-color: #334155 !important;
                }

                .st-search-wrap {
                    position: relative;
                }

                    .st-search-wrap input {
                        padding-right: 42px;
                    }

                .st-search-clear {
                    position: absolute;
                    top: 50%;
                    right: 10px;
                    transform: translateY(-50%);
                    z-index: 2;
                    width: 30px;
                    height: 30px;
                    border-radius: 8px;
                    display: flex;
                    align-items: center;
                    justify-content: center;
                    border: 1px solid rgba(255,255,255,0.14);
                    background: rgba(255,255,255,0.05);
                    color: rgba(234,242,255,0.85);
                }

                    .st-search-clear:hover {
                        background: rgba(255,255,255,0.08);
                        border-color: rgba(56,189,248,0.35);
                        color: #fff;
                    }

                @media (max-width: 560px) {
                    .us-summary {
                        grid-template-columns: 1fr;
                    }

                    .newsletter-table-wrap {
                        display: none;
                    }

                    .newsletter-mobile-cards {
                        display: grid;
                        gap: 12px;
                    }

                    .newsletter-mobile-grid {
                        grid-template-columns: 1fr;
                    }
                }
            </style>
            """;

        /// <summary>
        /// Fixed header with a back link to /owner/settings. It holds no bound values, so it is
        /// added as plain markup.
        /// </summary>
        private const string HeroMarkup =
            "<section class=\"pg-hero\"><div class=\"pg-hero-top\"><div class=\"pg-hero-main\">" +
            "<a class=\"pg-back-link\" href=\"/owner/settings\"><i class=\"bi bi-arrow-left\"></i> <span>Back to Settings</span></a>" +
            "<div class=\"pg-sub\">Manage visitors who signed up from your public market website.</div>" +
            "</div></div></section>";

        /// <summary>
        /// Seven column headers. The placeholder rows in RenderTableContent use colspan="7" and
        /// each data row emits seven cells, so adding or removing a column here means changing
        /// both.
        /// </summary>
        private const string TableHeadMarkup =
            "<thead><tr>" +
            "<th style=\"width:26%;\">Email</th>" +
            "<th style=\"width:18%;\">Name</th>" +
            "<th style=\"width:14%;\">Phone</th>" +
            "<th style=\"width:14%;\">Source</th>" +
            "<th style=\"width:10%;\">Status</th>" +
            "<th style=\"width:14%;\">Signed Up</th>" +
            "<th class=\"text-end\" style=\"width:80px;\">Actions</th>" +
            "</tr></thead>";

        /// <summary>
        /// Builds the page by hand with sequence numbers. Each number must stay the same for its
        /// source position across renders, because the diff matches frames by sequence. Helper
        /// methods receive one number and open a region, so their own numbering can restart at 0
        /// without clashing with this method's numbers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // The PageTitle child content is a separate fragment with its own builder, so its
            // sequence 0 does not depend on the outer numbering.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Newsletter | Dorderex")));
            builder.CloseComponent();

            builder.AddMarkupContent(2, PageStyles);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "db-shell owner-newsletter-page");
            builder.AddMarkupContent(5, HeroMarkup);

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "us-summary");
            RenderSummaryCard(builder, 8, "Total Signups", TotalCount, "All newsletter records");
            RenderSummaryCard(builder, 9, "Active", ActiveCount, "Currently subscribed");
            RenderSummaryCard(builder, 10, "Inactive", InactiveCount, "Unsubscribed or deactivated");
            builder.CloseElement();

            // Only a non-blank Message produces the banner. Setting Message to null removes it on
            // the next render.
            if (!string.IsNullOrWhiteSpace(Message))
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "us-alert " + (MessageIsError ? "bad" : "ok"));
                builder.AddContent(13, Message);
                builder.CloseElement();
            }

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "us-card p-3");

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "d-flex flex-wrap justify-content-between align-items-start gap-2 mb-2");
            builder.AddMarkupContent(18,
                "<div><div class=\"us-card-title\">Newsletter Signups</div>" +
                "<div class=\"us-card-sub\">Search by name, email, phone, or source.</div></div>");
            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "us-pill info");
            // Count() runs the whole filter, search and sort chain. FilteredSignups is not cached,
            // so the table and the mobile cards below run it again.
            builder.AddContent(21, FilteredSignups.Count());
            builder.AddContent(22, " shown");
            builder.CloseElement();
            builder.CloseElement();

            RenderFilters(builder, 23);

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "st-tablewrap newsletter-table-wrap");
            // DorderexTable receives RenderTableContent as its child fragment, and the header,
            // tbody and rows are built there.
            builder.OpenComponent<DorderexTable>(26);
            builder.AddAttribute(27, "ChildContent", (RenderFragment)RenderTableContent);
            builder.CloseComponent();
            builder.CloseElement();

            // Mobile cards are emitted only after loading ends and when at least one row passes
            // the filters. The loading and empty-state rows exist only in the table branch.
            if (!IsLoading && FilteredSignups.Any())
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "newsletter-mobile-cards");

                // Every card uses sequence 30. RenderMobileCard opens a region at that number so
                // its inner frames keep their own numbering. With no @key, cards are matched by
                // position when the list changes.
                foreach (var item in FilteredSignups)
                {
                    RenderMobileCard(builder, 30, item);
                }

                builder.CloseElement();
            }

            // Closes the us-card container first, then the db-shell root div opened at sequence 3.
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Draws one tile with a label, a value and a subtitle. It reads only its arguments, and
        /// the region lets all three calls in BuildRenderTree reuse the inner sequences 0 to 10.
        /// </summary>
        private static void RenderSummaryCard(RenderTreeBuilder builder, int sequence, string label, int value, string sub)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "us-summary-card");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "us-summary-label");
            builder.AddContent(4, label);
            builder.CloseElement();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "us-summary-value");
            builder.AddContent(7, value);
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "us-summary-sub");
            builder.AddContent(10, sub);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds the search box and the status select. The input's value comes from SearchText and
        /// its oninput handler writes back through OnSearchInput, so the list refilters on each
        /// keystroke rather than when the box loses focus.
        /// </summary>
        private void RenderFilters(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row g-2 mb-3");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-md");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "st-search-wrap st-search-wrap-lg");

            builder.OpenElement(6, "input");
            builder.AddAttribute(7, "class", "form-control st-input st-input-lg");
            builder.AddAttribute(8, "placeholder", "Search name, email, phone, or source...");
            builder.AddAttribute(9, "value", SearchText);
            // The callback is created with this component as its receiver, so the component
            // re-renders after the handler and FilteredSignups reflects the new text.
            builder.AddAttribute(10, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSearchInput));
            builder.CloseElement();

            // The clear button appears only while the box holds non-blank text. Spaces alone do
            // not show it, which matches the trimmed search that ignores them.
            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                builder.OpenElement(11, "button");
                builder.AddAttribute(12, "type", "button");
                builder.AddAttribute(13, "class", "st-search-clear");
                builder.AddAttribute(14, "title", "Clear");
                builder.AddAttribute(15, "aria-label", "Clear search");
                builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearSearch));
                builder.AddMarkupContent(17, "<i class=\"bi bi-x-lg\"></i>");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "col-md-auto");
            builder.OpenElement(20, "select");
            builder.AddAttribute(21, "class", "form-select st-select");
            // FormatValue and CreateBinder together form a two-way binding: the binder assigns the
            // chosen option's value to FilterMode. The null-forgiving operator assumes the select
            // always posts a value.
            builder.AddAttribute(22, "value", BindConverter.FormatValue(FilterMode));
            builder.AddAttribute(23, "onchange", EventCallback.Factory.CreateBinder(this, value => FilterMode = value!, FilterMode));
            // Tells the renderer that onchange updates the element's value attribute, so the diff
            // does not overwrite the value the browser already shows.
            builder.SetUpdatesAttributeName("value");

            builder.OpenElement(24, "option");
            builder.AddAttribute(25, "value", "active");
            builder.AddContent(26, "Active");
            builder.CloseElement();

            builder.OpenElement(27, "option");
            builder.AddAttribute(28, "value", "all");
            builder.AddContent(29, "All");
            builder.CloseElement();

            builder.OpenElement(30, "option");
            builder.AddAttribute(31, "value", "inactive");
            builder.AddContent(32, "Inactive");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Fills the DorderexTable with the fixed header and one of three tbody states. While
        /// IsLoading it shows a loading row. When the filtered view is empty, including after
        /// LoadAsync stopped early, it shows a not-found row. Otherwise it writes one row per
        /// filtered signup.
        /// </summary>
        private void RenderTableContent(RenderTreeBuilder table)
        {
            table.AddMarkupContent(0, TableHeadMarkup);
            table.OpenElement(1, "tbody");

            if (IsLoading)
            {
                table.AddMarkupContent(2, "<tr><td colspan=\"7\" class=\"st-muted\" style=\"padding:14px;\">Loading newsletter signups...</td></tr>");
            }
            else if (!FilteredSignups.Any())
            {
                table.AddMarkupContent(3, "<tr><td colspan=\"7\" class=\"st-muted\" style=\"padding:14px;\">No newsletter signups found.</td></tr>");
            }
            else
            {
                foreach (var item in FilteredSignups)
                {
                    // All rows share sequence numbers 4 to 20 and are matched by position between
                    // renders.
                    table.OpenElement(4, "tr");

                    table.OpenElement(5, "td");
                    table.OpenElement(6, "strong");
                    table.AddContent(7, item.Email);
                    table.CloseElement();
                    table.CloseElement();

                    table.OpenElement(8, "td");
                    // The ?? operator replaces only null with an em dash. An empty string stays an
                    // empty cell; the same holds for phone and source.
                    table.AddContent(9, item.Name ?? "—");
                    table.CloseElement();

                    table.OpenElement(10, "td");
                    table.AddContent(11, item.Phone ?? "—");
                    table.CloseElement();

                    table.OpenElement(12, "td");
                    table.AddContent(13, item.Source ?? "—");
                    table.CloseElement();

                    table.OpenElement(14, "td");
                    RenderStatusPill(table, 15, item.IsActive);
                    table.CloseElement();

                    table.OpenElement(16, "td");
                    // Same timestamp format as the Signed Up field on the mobile card.
                    table.AddContent(17, FormatSignedUp(item.CreatedUtc));
                    table.CloseElement();

                    table.OpenElement(18, "td");
                    table.AddAttribute(19, "class", "text-end");
                    // The button's label, style and action depend on the row's current status.
                    RenderActionButton(table, 20, item);
                    table.CloseElement();

                    table.CloseElement();
                }
            }

            table.CloseElement();
        }

        /// <summary>
        /// Mobile version of one table row. It shows the email with a status pill, a grid of name,
        /// phone, source and signup time, and the same toggle button. It uses the table's null
        /// placeholder and date format, so both layouts show the same text.
        /// </summary>
        private void RenderMobileCard(RenderTreeBuilder builder, int sequence, NewsletterSignup item)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "article");
            builder.AddAttribute(1, "class", "newsletter-mobile-card");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "newsletter-mobile-head");
            builder.OpenElement(4, "div");
            builder.AddMarkupContent(5, "<div class=\"newsletter-mobile-label\">Email</div>");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "newsletter-mobile-email");
            builder.AddContent(8, item.Email);
            builder.CloseElement();
            builder.CloseElement();
            RenderStatusPill(builder, 9, item.IsActive);
            builder.CloseElement();

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "newsletter-mobile-grid");
            RenderMobileStat(builder, 12, "Name", item.Name ?? "—");
            RenderMobileStat(builder, 13, "Phone", item.Phone ?? "—");
            RenderMobileStat(builder, 14, "Source", item.Source ?? "—");
            RenderMobileStat(builder, 15, "Signed Up", FormatSignedUp(item.CreatedUtc));
            builder.CloseElement();

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "newsletter-mobile-actions");
            RenderActionButton(builder, 18, item);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// One label/value cell in the mobile card grid. Values arrive already formatted.
        /// </summary>
        private static void RenderMobileStat(RenderTreeBuilder builder, int sequence, string label, string value)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "newsletter-mobile-stat");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "newsletter-mobile-label");
            builder.AddContent(4, label);
            builder.CloseElement();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "newsletter-mobile-value");
            builder.AddContent(7, value);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Emits one fixed span: "Active" with the ok style or "Inactive" with the bad style.
        /// </summary>
        private static void RenderStatusPill(RenderTreeBuilder builder, int sequence, bool isActive)
        {
            builder.AddMarkupContent(sequence, isActive
                ? "<span class=\"us-pill ok\">Active</span>"
                : "<span class=\"us-pill bad\">Inactive</span>");
        }

        /// <summary>
        /// Renders the toggle for one row. An inactive signup gets Reactivate with primary styling
        /// and an active one gets Deactivate with outline styling. A click passes the opposite of
        /// the current status to SetActiveAsync.
        /// </summary>
        private void RenderActionButton(RenderTreeBuilder builder, int sequence, NewsletterSignup item)
        {
            // Copies the id and the target status into locals, so the click lambda keeps the
            // values seen at render time.
            var id = item.Id;
            var activate = !item.IsActive;

            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", activate
                ? "st-btn st-btn-primary st-btn-sm"
                : "st-btn st-btn-outline st-btn-sm");
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetActiveAsync(id, activate)));
            builder.AddContent(4, activate ? "Reactivate" : "Deactivate");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Converts the stored value to the server process's local time zone, then formats it as
        /// abbreviated month, unpadded day, four-digit year and 12-hour time with AM/PM.
        /// DateTime.ToLocalTime treats a value of Unspecified kind as UTC and leaves a Local value
        /// unchanged.
        /// </summary>
        private static string FormatSignedUp(DateTime createdUtc)
            => createdUtc.ToLocalTime().ToString("MMM d, yyyy h:mm tt");

        /// <summary>
        /// A null event value becomes an empty string, so SearchText is not null after typing.
        /// </summary>
        private void OnSearchInput(ChangeEventArgs e)
        {
            SearchText = e.Value?.ToString() ?? "";
        }

        /// <summary>
        /// Clearing the text also removes the clear button on the next render and shows every row
        /// the status filter allows.
        /// </summary>
        private void ClearSearch()
        {
            SearchText = "";
        }

        /// <summary>
        /// Builds a deferred query over the in-memory Signups list. It applies the status filter
        /// first, then a case-insensitive substring search across email, name, phone and source,
        /// then sorts newest first. For example, with FilterMode "active" and search " smith ", the
        /// text is trimmed to "smith" and only active rows with "smith" in any of the four fields
        /// remain. Each access enumerates Signups again.
        /// </summary>
        private IEnumerable<NewsletterSignup> FilteredSignups
        {
            get
            {
                IEnumerable<NewsletterSignup> rows = Signups;

                rows = FilterMode switch
                {
                    "active" => rows.Where(x => x.IsActive),
                    "inactive" => rows.Where(x => !x.IsActive),
                    _ => rows
                };

                var search = SearchText?.Trim();

                if (!string.IsNullOrWhiteSpace(search))
                {
                    rows = rows.Where(x =>
                        Contains(x.Email, search) ||
                        Contains(x.Name, search) ||
                        Contains(x.Phone, search) ||
                        Contains(x.Source, search));
                }

                // Sorting here makes the view's order depend only on CreatedUtc, whatever order
                // Signups holds.
                return rows.OrderByDescending(x => x.CreatedUtc);
            }
        }

        /// <summary>
        /// Runs once when the component initialises. It sets the page title, shows the overlay and
        /// wraps the load in try/finally, so IsLoading drops and the overlay hides even when
        /// LoadAsync redirects or throws. An exception is not caught here and still propagates
        /// after the finally block.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            TitleService.Set("Newsletter");

            LoadingState.Show("Dorderex is loading newsletter signups.");

            try
            {
                await LoadAsync();
            }
            finally
            {
                IsLoading = false;
                LoadingState.Hide();
            }
        }

        /// <summary>
        /// Access check and loader, also rerun after each toggle. In order it clears the message,
        /// requires an authenticated user, requires the settings permission or the Admin or Manager
        /// role, finds the user's workspace, requires marketplace-sync access, loads the signups
        /// and stamps the last-viewed setting. Each early exit either redirects or sets an error
        /// message, and leaves Signups as it was.
        /// </summary>
        private async Task LoadAsync()
        {
            Message = null;
            MessageIsError = false;

            // The principal comes from the authentication state provider. UserManager.GetUserAsync
            // later maps it to the stored account.
            var authState = await AuthStateProvider.GetAuthenticationStateAsync();
            var principal = authState.User;

            if (principal?.Identity?.IsAuthenticated != true)
            {
                // forceLoad makes a full browser request to /login instead of client-side
                // navigation.
                Nav.NavigateTo("/login", forceLoad: true);
                return;
            }

            // Access passes when any one holds: the settings permission helper, the Admin role or
            // the Manager role. Otherwise the user is sent to /owner/pos.
            if (!Dorderex.UI.Security.DorderexPermissions.CanManageSettings(principal) &&
                !principal.IsInRole("Admin") &&
                !principal.IsInRole("Manager"))
            {
                Nav.NavigateTo("/owner/pos", forceLoad: true);
                return;
            }

            var user = await UserManager.GetUserAsync(principal);

            // A missing account or an empty workspace id ends the load with an error banner. The
            // list stays empty and WorkspaceId is not set.
            if (user is null || user.WorkspaceId == Guid.Empty)
            {
                Message = "No workspace is attached to this account.";
                MessageIsError = true;
                return;
            }

            WorkspaceId = user.WorkspaceId;
            var entitlements = await BillingGate.GetEntitlementsAsync(WorkspaceId);
            // Reduces the billing plan name to one of a few fixed keys, or to an empty string when
            // the name is not recognised.
            var plan = NormalizePlan(entitlements.MonthlyPlan);

            await using var db = await DbFactory.CreateDbContextAsync();

            // Three sources can grant access, checked left to right with short-circuiting: the
            // billing flag, a qualifying license, or a recognised plan. The license query runs
            // only when the billing flag is false. For example, a plan stored as "Pro" normalises
            // to "growth" and passes even without the flag or a license.
            var hasMarketplaceSync =
                entitlements.HasMarketplaceSyncAccess ||
                await HasLocalMarketplaceSyncAsync(db, user.Id, WorkspaceId) ||
                plan is "essential" or "growth" or "marketplace" or "local-marketplace-sync";

            // Without marketplace sync the page sends the user to /billing and loads no rows.
            if (!hasMarketplaceSync)
            {
                Nav.NavigateTo("/billing", forceLoad: true);
                return;
            }

            // This read uses no tracking because the rows are only displayed. Changes go through
            // SetActiveAsync, which runs its own tracked query.
            Signups = await db.NewsletterSignups
                .AsNoTracking()
                .Where(x => x.WorkspaceId == WorkspaceId)
                .OrderByDescending(x => x.CreatedUtc)
                .ToListAsync();

            // Runs after the signups load, and again on each reload after a toggle, so the stored
            // time matches the latest load.
            await MarkNewsletterViewedAsync(db, WorkspaceId);
        }

        /// <summary>
        /// Settings key for one workspace. The N format writes the GUID as 32 hex digits without
        /// hyphens, giving one key per workspace.
        /// </summary>
        private static string NewsletterLastViewedKey(Guid workspaceId)
            => $"newsletter:last-viewed:{workspaceId:N}";

        /// <summary>
        /// Updates or inserts the last-viewed time: it changes the existing SystemSettings row for
        /// the key, or adds a new one, then saves. The value uses the round-trip O format, which
        /// keeps full precision and the UTC marker, so it parses back to the same instant.
        /// </summary>
        private static async Task MarkNewsletterViewedAsync(AppDbContext db, Guid workspaceId)
        {
            var now = DateTime.UtcNow;
            var key = NewsletterLastViewedKey(workspaceId);
            var value = now.ToString("O");

            var setting = await db.SystemSettings
                .FirstOrDefaultAsync(x => x.Key == key);

            // The first visit for a workspace creates the row with equal created and updated
            // times. Later visits change only Value and UpdatedUtc.
            if (setting is null)
            {
                db.SystemSettings.Add(new SystemSetting
                {
                    Key = key,
                    Value = value,
                    CreatedUtc = now,
                    UpdatedUtc = now
                });
            }
            else
            {
                setting.Value = value;
                setting.UpdatedUtc = now;
            }

            await db.SaveChangesAsync();
        }

        /// <summary>
        /// Maps plan names to the keys the access check uses. Input is trimmed, lowercased
        /// invariantly and has underscores replaced by hyphens before matching. So "
        /// Local_Marketplace_Connection " becomes "local-marketplace-connection" and then
        /// "local-marketplace-sync". Null, blank and unlisted names return an empty string, which
        /// matches none of the plans that grant access.
        /// </summary>
        private static string NormalizePlan(string? plan)
        {
            var normalized = (plan ?? "")
                .Trim()
                .ToLowerInvariant()
                .Replace("_", "-");

            // Both spaced and hyphenated spellings are listed because only underscores are
            // rewritten; spaces stay as they are.
            return normalized switch
            {
                "starter" => "essential",
                "pro" => "growth",
                "business" => "marketplace",
                "essential" => "essential",
                "growth" => "growth",
                "marketplace" => "marketplace",
                "marketplace connection" => "local-marketplace-sync",
                "marketplace-connection" => "local-marketplace-sync",
                "local marketplace connection" => "local-marketplace-sync",
                "local-marketplace-connection" => "local-marketplace-sync",
                "connected marketplace services" => "local-marketplace-sync",
                "connected-marketplace-services" => "local-marketplace-sync",
                "local connected" => "local-marketplace-sync",
                "local-connected" => "local-marketplace-sync",
                "local plus marketplace" => "local-marketplace-sync",
                "local-plus-marketplace" => "local-marketplace-sync",
                "local-marketplace-sync" => "local-marketplace-sync",
                _ => ""
            };
        }

        /// <summary>
        /// Checks for a license that grants cloud sync to either the user or the workspace. It
        /// returns the AnyAsync task without awaiting it, so the query runs against the caller's
        /// context. That context must stay undisposed until the task finishes.
        /// </summary>
        private static Task<bool> HasLocalMarketplaceSyncAsync(
            AppDbContext db,
            string? userId,
            Guid workspaceId)
        {
            // With neither a user id nor a workspace id there is nothing to match, so the database
            // is not queried.
            if (string.IsNullOrWhiteSpace(userId) && workspaceId == Guid.Empty)
                return Task.FromResult(false);

            // Taken once, so every candidate license is compared against the same instant.
            var now = DateTime.UtcNow;

            // A license counts when it belongs to the user or the workspace, is an active
            // "Dorderex.Local" license, and has cloud sync enabled. A null CloudSyncUntilUtc means
            // no expiry. A date counts only if it is still in the future.
            return db.Set<Dorderex.Data.Entities.Licensing.License>()
                .AsNoTracking()
                .AnyAsync(l =>
                    (l.OwnerUserId == userId || (workspaceId != Guid.Empty && l.WorkspaceId == workspaceId))
                    && l.Product == "Dorderex.Local"
                    && l.Status == "Active"
                    && l.Entitlements != null
                    && l.Entitlements.CloudSyncEnabled
                    && (!l.Entitlements.CloudSyncUntilUtc.HasValue || l.Entitlements.CloudSyncUntilUtc.Value > now));
        }

        /// <summary>
        /// Changes one signup's status, then reloads. This lookup is tracked, unlike the one in
        /// LoadAsync, so SaveChangesAsync writes the change. An id not found in the current
        /// workspace returns without a message.
        /// </summary>
        private async Task SetActiveAsync(int id, bool active)
        {
            Message = null;
            MessageIsError = false;

            try
            {
                await using var db = await DbFactory.CreateDbContextAsync();

                var signup = await db.NewsletterSignups
                    .FirstOrDefaultAsync(x => x.Id == id && x.WorkspaceId == WorkspaceId);

                if (signup is null)
                    return;

                signup.IsActive = active;
                // Deactivating stamps the unsubscribe time and reactivating clears it. For rows
                // changed here, UnsubscribedUtc is set only while IsActive is false.
                signup.UnsubscribedUtc = active ? null : DateTime.UtcNow;

                await db.SaveChangesAsync();

                // The reload replaces Signups and the counts, and it also clears Message. The
                // success text is therefore set after it, and only if the reload did not end with
                // an error.
                await LoadAsync();

                if (!MessageIsError)
                {
                    Message = active
                        ? "Subscriber reactivated."
                        : "Subscriber deactivated.";
                }
            }
            catch (Exception ex)
            {
                // GetBaseException returns the innermost exception, so an error wrapped by Entity
                // Framework shows the inner exception's message rather than the wrapper's.
                Message = "Update failed: " + ex.GetBaseException().Message;
                MessageIsError = true;
            }
        }

        /// <summary>
        /// Null, empty or whitespace-only fields never match. Otherwise the check is an ordinal,
        /// case-insensitive substring match, so "SMITH" finds "j.smith".
        /// </summary>
        private static bool Contains(string? value, string search)
        {
            return !string.IsNullOrWhiteSpace(value) &&
                   value.Contains(search, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Lets the page declare its render mode as an attribute that returns InteractiveServer. C#
        /// allows it to be applied as [InteractiveServerMode], without the Attribute suffix.
        /// </summary>
        private sealed class InteractiveServerModeAttribute : RenderModeAttribute
        {
            public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
        }
    }
}
