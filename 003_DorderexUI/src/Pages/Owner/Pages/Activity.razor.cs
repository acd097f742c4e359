/*
 * Displays a workspace's activity log as a filterable table for a signed-in owner. Loading happens
 * once when the component initialises and again whenever Search, Apply or Reset is clicked. Each
 * load runs through LoadAsync, which resolves the current user's workspace, builds one query from
 * the Search, ActionFilter and FromDate fields and replaces Logs. BuildRenderTree then renders
 * from Logs, so the metric counts and the table always describe the same in-memory list. Typing in
 * the filter inputs only updates the fields; nothing is re-queried until a button calls LoadAsync.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Components.Shared;
using Dorderex.UI.Layout.Owner;
using Dorderex.UI.Services;

namespace Dorderex.UI.Pages.Owner.Pages
{
    /// <summary>
    /// The page requires an authenticated user and renders inside the owner portal layout at a
    /// fixed route.
    /// </summary>
    [Authorize]
    [Layout(typeof(OwnerPortalLayout))]
    [Route("/owner/activity")]
    public class Activity : ComponentBase
    {
        [Inject]
        private UserManager<ApplicationUser> UserManager { get; set; } = null!;

        [Inject]
        private AuthenticationStateProvider AuthStateProvider { get; set; } = null!;

        [Inject]
        private PageTitleService TitleService { get; set; } = null!;

        [Inject]
        private IDbContextFactory<AppDbContext> DbFactory { get; set; } = null!;

        [Inject]
        private VendorLoadingState LoadingState { get; set; } = null!;

        /// <summary>
        /// Filter state bound two-way to the inputs. An empty string or a null date means that
        /// filter is not applied.
        /// </summary>
        private string Search = "";
        private string ActionFilter = "";
        private DateTime? FromDate;
        /// <summary>
        /// Starts empty so the first render, before loading finishes, shows the empty-state message
        /// rather than failing.
        /// </summary>
        private List<ActivityLog> Logs = new();

        /// <summary>
        /// Emitted as raw markup on every render. It defines the page's layout classes and the
        /// per-entity badge colours that GetEntityBadgeClass chooses between.
        /// </summary>
        private const string PageStyles = @"<style>
    .db-shell {
        width: 100%;
        max-width: 1475px;
        margin: 0 auto;
    }

    .db-section + .db-section {
        margin-top: 18px;
    }

    .db-panel {
        border-radius: 22px;
        border: 1px solid rgba(255,255,255,.10);
        background: rgba(255,255,255,.03);
        padding: 18px;
    }

    .db-panel-head {
        display: flex;
        flex-wrap: wrap;
        justify-content: space-between;
        align-items: end;
        gap: 10px;
        margin-bottom: 12px;
    }

    .db-panel-title {
        margin: 0 0 4px;
        color: #fff;
        font-weight: 900;
        font-size: 1.08rem;
    }

    .db-panel-sub {
        margin: 0;
        color: rgba(234,242,255,.66);
        font-weight: 740;
        line-height: 1.4;
    }

    .db-hero {
        padding: 0;
    }

    .db-hero-compact {
        padding: 0 0 2px;
        margin-bottom: 2px;
    }

    .db-hero-top {
        display: flex;
        flex-wrap: wrap;
        justify-content: space-between;
        align-items: center;
        gap: 14px;
    }

    .db-hero-copy {
        flex: 1 1 520px;
        min-width: 0;
    }

    .db-sub {
        margin: 0;
        color: rgba(234,242,255,.72);
        font-weight: 760;
        line-height: 1.5;
        max-width: 70ch;
    }

    .db-sub-compact {
        font-size: .98rem;
        max-width: 62ch;
    }

    .db-hero-actions {
        display: flex;
        flex-wrap: wrap;
        gap: 10px;
        align-items: center;
        justify-content: flex-end;
    }

    .db-metric-grid {
        display: grid;
        grid-template-columns: repeat(4, 1fr);
        gap: 12px;
    }

    .db-metric {
        display: block;
        text-decoration: none;
        border-radius: 18px;
        border: 1px solid rgba(255,255,255,.10);
        background: rgba(255,255,255,.035);
        padding: 16px;
        min-height: 100%;
    }

    .db-metric-label {
        color: rgba(234,242,255,.66);
        font-weight: 760;
        margin-bottom: 6px;
    }

    .db-metric-value {
        color: #fff;
        font-weight: 950;
        font-size: 1.55rem;
        line-height: 1.1;
    }

    .activity-filter-grid {
        display: grid;
        grid-template-columns: minmax(240px, 1.4fr) minmax(180px, .75fr) minmax(160px, .7fr) auto;
        gap: 10px;
        align-items: end;
    }

    .activity-filter-group {
        display: grid;
        gap: 6px;
    }

    .activity-filter-label {
        color: rgba(234,242,255,.62);
        font-size: .76rem;
        font-weight: 900;
        letter-spacing: .06em;
        text-transform: uppercase;
    }

    .activity-table-wrap {
        overflow-x: auto;
    }

    .activity-date-main {
        color: #fff;
        font-weight: 800;
        white-space: nowrap;
    }

    .activity-date-sub {
        color: rgba(234,242,255,.58);
        font-size: .88rem;
        font-weight: 700;
        white-space: nowrap;
    }

    .activity-actor {
        color: #fff;
        font-weight: 850;
    }

    .activity-summary {
        color: rgba(234,242,255,.78);
        font-weight: 740;
        line-height: 1.4;
    }

    .activity-empty {
        border-radius: 18px;
        border: 1px dashed rgba(255,255,255,.12);
        background: rgba(255,255,255,.025);
        padding: 28px;
        color: rgba(234,242,255,.70);
        font-weight: 760;
        text-align: center;
    }

    .activity-badge {
        display: inline-flex;
        align-items: center;
        justify-content: center;
        border-radius: 999px;
        padding: .36rem .65rem;
        font-size: .76rem;
        font-weight: 900;
        border: 1px solid rgba(255,255,255,.10);
        background: rgba(255,255,255,.05);
        color: rgba(234,242,255,.88);
        white-space: nowrap;
    }

    .activity-badge-product {
        color: #d9f5ff;
        background: rgba(56,189,248,.14);
        border-color: rgba(56,189,248,.24);
    }

    .activity-badge-sale {
        color: #dcfce7;
        background: rgba(34,197,94,.14);
        border-color: rgba(34,197,94,.24);
    }

    .activity-badge-vendor {
        color: #ede9fe;
        background: rgba(168,85,247,.14);
        border-color: rgba(168,85,247,.24);
    }

    @media (max-width: 991.98px) {
        .db-metric-grid {
            grid-template-columns: repeat(2, 1fr);
        }

        .activity-filter-grid {
            grid-template-columns: 1fr 1fr;
        }
    }

    @media (max-width: 575.98px) {
        .db-metric-grid,
        .activity-filter-grid {
            grid-template-columns: 1fr;
        }

        .db-hero-actions {
            width: 100%;
            justify-content: flex-start;
        }
    }
</style>";

        /// <summary>
        /// Builds the markup by hand with fixed sequence numbers. Blazor diffs renders by these
        /// numbers, so each one must stay constant for its position; reordering or reusing them
        /// across different elements breaks incremental updates.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // The title text is a RenderFragment passed as the PageTitle component's child
            // content.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
                title.AddContent(2, "Activity Log | Dorderex")));
            builder.CloseComponent();

            builder.AddMarkupContent(3, PageStyles);

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "db-shell vendor-public-page");

            // Header with actions
            builder.OpenElement(6, "section");
            builder.AddAttribute(7, "class", "db-section db-hero db-hero-compact");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "db-hero-top");
            // The hero copy is static, so it is added as one markup block instead of
            // element-by-element.
            builder.AddMarkupContent(10,
                "<div class=\"db-hero-copy\"><p class=\"db-sub db-sub-compact\">" +
                "Track product changes, sales edits, vendor updates, and workspace activity for better accountability." +
                "</p></div>");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "db-hero-actions");

            builder.OpenElement(13, "button");
            builder.AddAttribute(14, "type", "button");
            builder.AddAttribute(15, "class", "st-btn st-btn-outline");
            // Reset clears all three filters and reloads. See ResetFilters.
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetFilters));
            builder.AddMarkupContent(17, "<i class=\"bi bi-arrow-counterclockwise me-2\"></i> Reset");
            builder.CloseElement();

            builder.OpenElement(18, "button");
            builder.AddAttribute(19, "type", "button");
            builder.AddAttribute(20, "class", "st-btn st-btn-primary");
            // This header Search button and the Apply button further down both call SearchAsync.
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SearchAsync));
            builder.AddMarkupContent(22, "<i class=\"bi bi-search me-2\"></i> Search");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Metrics
            builder.OpenElement(23, "section");
            builder.AddAttribute(24, "class", "db-section");
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "db-metric-grid");
            // The metrics count only the rows already loaded, which are capped at 200 by
            // LoadAsync, so they describe visible records and not workspace totals. The entity
            // counts use a case-insensitive match through IsEntity.
            RenderMetric(builder, 27, "Visible Records", Logs.Count);
            RenderMetric(builder, 28, "Product Events", Logs.Count(x => IsEntity(x, "Product")));
            RenderMetric(builder, 29, "Sale Events", Logs.Count(x => IsEntity(x, "Sale")));
            RenderMetric(builder, 30, "Vendor Events", Logs.Count(x => IsEntity(x, "Vendor")));
            builder.CloseElement();
            builder.CloseElement();

            // Filters
            builder.OpenElement(31, "section");
            builder.AddAttribute(32, "class", "db-section db-panel");
            builder.AddMarkupContent(33,
                "<div class=\"db-panel-head\"><div><h2 class=\"db-panel-title\">Filters</h2>" +
                "<p class=\"db-panel-sub\">Search activity by user, action, entity, summary, or date.</p></div></div>");

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "activity-filter-grid");

            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "activity-filter-group");
            builder.AddMarkupContent(38, "<label class=\"activity-filter-label\">Search</label>");
            builder.OpenElement(39, "input");
            builder.AddAttribute(40, "class", "form-control st-input");
            builder.AddAttribute(41, "placeholder", "Search activity...");
            // The value is formatted from the field on each render, and oninput writes each
            // keystroke back to Search without triggering a query.
            builder.AddAttribute(42, "value", BindConverter.FormatValue(Search));
            builder.AddAttribute(43, "oninput", EventCallback.Factory.CreateBinder(this, value => Search = value, Search));
            // Tells the renderer that the preceding binder updates the value attribute, so the
            // diff keeps the browser's current input value in step with the field.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "activity-filter-group");
            builder.AddMarkupContent(46, "<label class=\"activity-filter-label\">Entity</label>");
            builder.OpenElement(47, "select");
            builder.AddAttribute(48, "class", "form-select st-select");
            builder.AddAttribute(49, "value", BindConverter.FormatValue(ActionFilter));
            // The selected entity is stored in ActionFilter. Despite the name, LoadAsync compares
            // it against EntityType, not ActionType.
            builder.AddAttribute(50, "onchange", EventCallback.Factory.CreateBinder(this, value => ActionFilter = value, ActionFilter));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(51, "option");
            // An option whose value attribute carries no text. Selecting it binds an empty
            // ActionFilter, which LoadAsync treats as no entity filter.
            builder.AddAttribute(52, "value");
            builder.AddContent(53, "All entities");
            builder.CloseElement();
            builder.OpenElement(54, "option");
            builder.AddAttribute(55, "value", "Product");
            builder.AddContent(56, "Product");
            builder.CloseElement();
            builder.OpenElement(57, "option");
            builder.AddAttribute(58, "value", "Sale");
            builder.AddContent(59, "Sale");
            builder.CloseElement();
            builder.OpenElement(60, "option");
            builder.AddAttribute(61, "value", "Vendor");
            builder.AddContent(62, "Vendor");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "activity-filter-group");
            builder.AddMarkupContent(65, "<label class=\"activity-filter-label\">From Date</label>");
            builder.OpenElement(66, "input");
            builder.AddAttribute(67, "type", "date");
            builder.AddAttribute(68, "class", "form-control st-input");
            // Date inputs exchange values as yyyy-MM-dd. The invariant culture keeps parsing and
            // formatting independent of the server's culture, and an empty or unparseable input
            // leaves FromDate null.
            builder.AddAttribute(69, "value", BindConverter.FormatValue(FromDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.AddAttribute(70, "onchange", EventCallback.Factory.CreateBinder(
                this, value => FromDate = value, FromDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "activity-filter-group");
            // A non-breaking-space label keeps the Apply button aligned with the labelled inputs
            // in the grid.
            builder.AddMarkupContent(73, "<label class=\"activity-filter-label\">&nbsp;</label>");
            builder.OpenElement(74, "button");
            builder.AddAttribute(75, "class", "st-btn st-btn-primary w-100");
            builder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SearchAsync));
            builder.AddMarkupContent(77, "<i class=\"bi bi-search me-2\"></i> Apply");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // Records
            builder.OpenElement(78, "section");
            builder.AddAttribute(79, "class", "db-section db-panel");
            builder.AddMarkupContent(80,
                "<div class=\"db-panel-head\"><div><h2 class=\"db-panel-title\">Activity records</h2>" +
                "<p class=\"db-panel-sub\">Latest workspace activity, newest first.</p></div></div>");

            // Shown both before the first load completes and when the filters match nothing.
            if (Logs.Count == 0)
            {
                builder.AddMarkupContent(81,
                    "<div class=\"activity-empty\">No activity found for the current filters.</div>");
            }
            else
            {
                builder.OpenElement(82, "div");
                builder.AddAttribute(83, "class", "activity-table-wrap");
                // The rows are passed to DorderexTable as its child content, so that component
                // supplies the table wrapper.
                builder.OpenComponent<DorderexTable>(84);
                builder.AddAttribute(85, "ChildContent", (RenderFragment)RenderRows);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders one metric tile. The caller's sequence number opens a region, which gives the
        /// inner numbers 0 to 5 their own scope, so the four calls can reuse them without clashing.
        /// </summary>
        private static void RenderMetric(RenderTreeBuilder builder, int sequence, string label, int value)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "db-metric");
            builder.AddMarkupContent(2, "<div class=\"db-metric-label\">" + label + "</div>");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "db-metric-value");
            builder.AddContent(5, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders the header and one row per loaded log, in the order LoadAsync returned them. The
        /// same sequence numbers repeat on every loop iteration, which Blazor allows for repeated
        /// sibling elements.
        /// </summary>
        private void RenderRows(RenderTreeBuilder table)
        {
            table.AddMarkupContent(0,
                "<thead><tr>" +
                "<th style=\"width: 170px;\">Date</th>" +
                "<th style=\"width: 180px;\">User</th>" +
                "<th style=\"width: 130px;\">Entity</th>" +
                "<th style=\"width: 150px;\">Action</th>" +
                "<th>Details</th>" +
                "</tr></thead>");

            table.OpenElement(1, "tbody");

            foreach (var log in Logs)
            {
                // CreatedUtc is converted to the time zone of the process running the component
                // before the date and time are formatted. Both formats use the current culture.
                var local = log.CreatedUtc.ToLocalTime();

                table.OpenElement(2, "tr");

                table.OpenElement(3, "td");
                table.OpenElement(4, "div");
                table.AddAttribute(5, "class", "activity-date-main");
                table.AddContent(6, local.ToString("MMM d, yyyy"));
                table.CloseElement();
                table.OpenElement(7, "div");
                table.AddAttribute(8, "class", "activity-date-sub");
                table.AddContent(9, local.ToString("h:mm tt"));
                table.CloseElement();
                table.CloseElement();

                table.OpenElement(10, "td");
                table.OpenElement(11, "div");
                table.AddAttribute(12, "class", "activity-actor");
                // Logs with a missing or blank actor are labelled "System".
                table.AddContent(13, string.IsNullOrWhiteSpace(log.ActorName) ? "System" : log.ActorName);
                table.CloseElement();
                table.CloseElement();

                table.OpenElement(14, "td");
                table.OpenElement(15, "span");
                // Unknown entity types get only the base badge class, because GetEntityBadgeClass
                // returns an empty string for them.
                table.AddAttribute(16, "class", "activity-badge " + GetEntityBadgeClass(log.EntityType));
                table.AddContent(17, log.EntityType);
                table.CloseElement();
                table.CloseElement();

                table.OpenElement(18, "td");
                table.OpenElement(19, "span");
                table.AddAttribute(20, "class", "activity-badge");
                table.AddContent(21, log.ActionType);
                table.CloseElement();
                table.CloseElement();

                table.OpenElement(22, "td");
                table.OpenElement(23, "div");
                table.AddAttribute(24, "class", "activity-summary");
                table.AddContent(25, log.Summary);
                table.CloseElement();
                table.CloseElement();

                table.CloseElement();
            }

            table.CloseElement();
        }

        /// <summary>
        /// Sets the page title and loads the first batch of logs while the shared loading overlay
        /// is shown.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            TitleService.Set("Activity Log");
            LoadingState.Show("Dorderex is preparing your activity log.");

            try
            {
                await LoadAsync();
            }
            finally
            {
                // Runs in finally so the overlay is hidden even when loading throws. Otherwise it
                // would stay on screen.
                LoadingState.Hide();
            }
        }

        /// <summary>
        /// Replaces Logs with the newest matching entries, at most 200, for the current user's
        /// workspace. All active filters are combined with AND. The caller re-renders afterwards,
        /// and each call overwrites the previous result.
        /// </summary>
        private async Task LoadAsync()
        {
            // A fresh context per load, disposed when the method exits, keeps concurrent button
            // clicks from sharing one context.
            await using var db = await DbFactory
                .CreateDbContextAsync();

            var workspaceId =
                await GetCurrentWorkspaceIdAsync();

            // An empty id covers an unauthenticated user or no matching user record. In that case
            // the list is cleared and no query runs.
            if (workspaceId == Guid.Empty)
            {
                Logs = new List<ActivityLog>();
                return;
            }

            // No-tracking because the rows are only displayed. The workspace restriction is
            // applied first, so the optional filters below can only narrow it.
            var q = db.Set<ActivityLog>()
                .AsNoTracking()
                .Where(x =>
                    x.WorkspaceId == workspaceId);

            if (!string.IsNullOrWhiteSpace(Search))
            {
                // Trimmed once and captured in a local, so the query uses that value rather than
                // reading the field. Case sensitivity of Contains depends on the database's
                // comparison rules.
                var search = Search.Trim();

                q = q.Where(x =>
                    x.Summary.Contains(search) ||
                    x.EntityType.Contains(search) ||
                    x.ActionType.Contains(search) ||
                    (x.ActorName != null &&
                     x.ActorName.Contains(search))
                );
            }

            // An exact match on EntityType, run by the database. The metric counts compare
            // case-insensitively in memory instead.
            if (!string.IsNullOrWhiteSpace(ActionFilter))
            {
                q = q.Where(x =>
                    x.EntityType == ActionFilter
                );
            }

            if (FromDate.HasValue)
            {
                // The picked date arrives with an unspecified kind, so ToUniversalTime treats it
                // as local midnight. For example, on a host at UTC+2, local midnight becomes 22:00
                // UTC on the previous day, so entries from that local day onward are included.
                var utc = FromDate.Value
                    .Date
                    .ToUniversalTime();

                q = q.Where(x =>
                    x.CreatedUtc >= utc
                );
            }

            // Sorting happens before Take, so the cap keeps the 200 most recent matches rather
            // than an arbitrary 200.
            Logs = await q
                .OrderByDescending(x => x.CreatedUtc)
                .Take(200)
                .ToListAsync();
        }

        // Reset filters
        private async Task ResetFilters()
        {
            // Shows the overlay, clears all three filters and reloads. Because the bound inputs
            // render from the fields, they also clear on the next render.
            LoadingState.Show("Resetting activity filters...");

            try
            {
                // The fields are cleared before LoadAsync, since that method reads them when it
                // builds the query.
                Search = "";
                ActionFilter = "";
                FromDate = null;

                await LoadAsync();
            }
            finally
            {
                LoadingState.Hide();
            }
        }

        /// <summary>
        /// Reloads using the filter values already bound from the inputs, under a loading overlay
        /// that is always hidden afterwards.
        /// </summary>
        private async Task SearchAsync()
        {
            LoadingState.Show("Searching activity log...");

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
        /// Returns the signed-in user's workspace id, or Guid.Empty when there is no authenticated
        /// user or UserManager finds no user for the principal. LoadAsync relies on Guid.Empty as
        /// its signal to skip the query.
        /// </summary>
        private async Task<Guid> GetCurrentWorkspaceIdAsync()
        {
            var auth = await AuthStateProvider.GetAuthenticationStateAsync();

            // Comparing against true treats a null user or null identity the same as a signed-out
            // user.
            if (auth.User?.Identity?.IsAuthenticated != true)
                return Guid.Empty;

            // Looks up the stored user record for the current principal, which is where
            // WorkspaceId comes from.
            var user = await UserManager.GetUserAsync(auth.User);
            return user?.WorkspaceId ?? Guid.Empty;
        }

        /// <summary>
        /// An in-memory, case-insensitive, culture-independent equality check used by the metric
        /// counts. For example, "product" and "Product" both count as Product events.
        /// </summary>
        private static bool IsEntity(ActivityLog log, string entity)
        {
            return string.Equals(
                log.EntityType,
                entity,
                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Maps an entity type to its badge colour class. Null is treated as empty, and surrounding
        /// whitespace and case are ignored, so " Sale " yields activity-badge-sale. Anything else
        /// yields an empty string.
        /// </summary>
        private static string GetEntityBadgeClass(string entity)
        {
            return (entity ?? "").Trim().ToLowerInvariant() switch
            {
                "product" => "activity-badge-product",
                "sale" => "activity-badge-sale",
                "vendor" => "activity-badge-vendor",
                _ => ""
            };
        }
    }
}
