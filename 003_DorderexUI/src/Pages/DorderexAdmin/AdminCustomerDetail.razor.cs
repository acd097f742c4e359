/*
 * Loads one workspace's details by the GUID in the route and renders them as an admin page with
 * counts, workspace facts, public site settings, users with their roles and custom domains.
 * OnInitializedAsync reads everything once, through a short-lived database context, into private
 * fields. BuildRenderTree draws only from those fields. SetPublicAddressStatusAsync is the only
 * write: it flips the hosted subdomain's active flag on the public settings row and then mirrors
 * the result in memory. IsLoading, Error and SuccessMessage are shared by all three, and any
 * non-empty Error hides every section below the heading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;
using Dorderex.UI.Layout.Admin;

namespace Dorderex.UI.Pages.DorderexAdmin
{
    /// <summary>
    /// The ':guid' route constraint means a path segment that does not parse as a GUID does not
    /// match this page, so WorkspaceId always holds a parsed GUID. The render mode attribute is the
    /// nested class defined further down; it gives the page a live server circuit so the button's
    /// onclick handler can run.
    /// </summary>
    [Authorize]
    [Layout(typeof(DorderexAdminLayout))]
    [Route("/dorderex-admin/customer/{WorkspaceId:guid}")]
    [InteractiveServerMode]
    public class AdminCustomerDetail : ComponentBase
    {
        /// <summary>
        /// Bound from the route segment and used as the filter in every query in
        /// OnInitializedAsync.
        /// </summary>
        [Parameter]
        public Guid WorkspaceId { get; set; }

        /// <summary>
        /// Fills the display fields in a fixed order: workspace, counts, public settings, domains,
        /// then users. Each step only assigns fields, so a failure partway leaves the earlier
        /// fields set, but Error then hides them all at render time.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                // The factory gives this call its own context, disposed when the try block exits.
                // A server-side component lives across many events, so it does not hold one
                // long-lived context.
                await using var db = await DbFactory.CreateDbContextAsync();

                var workspace = await db.Workspaces
                    .AsNoTracking()
                    .FirstOrDefaultAsync(x => x.Id == WorkspaceId);

                // An unknown id is reported through Error rather than thrown. The return still
                // runs the finally block, so IsLoading is cleared and the error box replaces the
                // loading card.
                if (workspace == null)
                {
                    Error = "Workspace was not found.";
                    return;
                }

                WorkspaceName = workspace.Name;
                Plan = workspace.SelectedPlan;
                CreatedUtc = workspace.CreatedUtc;

                // The three counts are awaited one after another because a single EF Core context
                // does not allow overlapping operations.
                UserCount = await db.Users.CountAsync(x => x.WorkspaceId == WorkspaceId);
                ProductCount = await db.Products.CountAsync(x => x.WorkspaceId == WorkspaceId);
                VendorCount = await db.Vendors.CountAsync(x => x.WorkspaceId == WorkspaceId);

                // A missing settings row is allowed. PublicSettingsId then stays null, the public
                // fields stay at their defaults and the toggle button is never rendered.
                var publicSettings = await db.WorkspacePublicSettings
                    .AsNoTracking()
                    .FirstOrDefaultAsync(x => x.WorkspaceId == WorkspaceId);

                if (publicSettings != null)
                {
                    PublicSettingsId = publicSettings.Id;
                    PublicName = publicSettings.PublicName;
                    PublicSiteMode = publicSettings.PublicSiteMode;
                    PublicAddressActive = publicSettings.DorderexSubdomainActive;

                    // A null, empty or whitespace slug leaves PublicAddress at its dash
                    // placeholder. The renderer reads that placeholder as "no address requested".
                    if (!string.IsNullOrWhiteSpace(publicSettings.DorderexSubdomainSlug))
                    {
                        // The address is the slug followed by a fixed domain suffix; for example,
                        // slug "acme" becomes "acme" plus that suffix.
                        PublicAddress = publicSettings.DorderexSubdomainSlug + ".dorderex.example";
                    }
                }

                // Ordering descending by the boolean puts primary domains first, then hostnames
                // run alphabetically. For example, primary b.com with a.com and c.com gives b.com,
                // a.com, c.com. Projecting into DomainRow inside the query fetches only those
                // three columns.
                Domains = await db.WorkspaceDomains
                    .AsNoTracking()
                    .Where(x => x.WorkspaceId == WorkspaceId)
                    .OrderByDescending(x => x.IsPrimary)
                    .ThenBy(x => x.Hostname)
                    .Select(x => new DomainRow
                    {
                        Hostname = x.Hostname,
                        IsPrimary = x.IsPrimary,
                        IsVerified = x.IsVerified
                    })
                    .ToListAsync();

                // Loaded as full tracked-free entities rather than projected, because
                // UserManager.GetRolesAsync needs the user object.
                var users = await db.Users
                    .AsNoTracking()
                    .Where(x => x.WorkspaceId == WorkspaceId)
                    .OrderBy(x => x.Email)
                    .ToListAsync();

                // One role lookup is awaited per user, so load time grows with the number of users
                // in the workspace.
                foreach (var user in users)
                {
                    var roles = await UserManager.GetRolesAsync(user);

                    // A null email becomes an empty string. Roles are joined with ", ", so
                    // ["Admin", "Staff"] becomes "Admin, Staff", and a user with no roles shows a
                    // dash.
                    Users.Add(new UserRow
                    {
                        Email = user.Email ?? "",
                        EmailConfirmed = user.EmailConfirmed,
                        Roles = roles.Any() ? string.Join(", ", roles) : "—"
                    });
                }
            }
            catch (Exception ex)
            {
                // GetBaseException walks InnerException to the innermost exception, so a wrapped
                // database error shows the database's own message rather than the wrapper's.
                Error = ex.GetBaseException().Message;
            }
            finally
            {
                // This runs on success, on the not-found return and on exceptions, so the page
                // never stays on the loading card.
                IsLoading = false;
            }
        }

        /// <summary>
        /// Called only from the button, which passes the opposite of the current flag. The method
        /// persists the change first and updates the in-memory flag only after the save succeeds,
        /// so the pill never shows an unsaved state.
        /// </summary>
        private async Task SetPublicAddressStatusAsync(bool active)
        {
            // With no settings row loaded there is nothing to update. This returns before clearing
            // the messages, so existing messages stay on screen.
            if (!PublicSettingsId.HasValue)
            {
                return;
            }

            // Both messages are cleared first, so the page shows only the outcome of this click.
            Error = null;
            SuccessMessage = null;

            try
            {
                await using var db = await DbFactory.CreateDbContextAsync();

                // This query is tracked, unlike the loading queries, so the property changes below
                // are detected by SaveChangesAsync.
                var row = await db.WorkspacePublicSettings
                    .FirstOrDefaultAsync(x => x.Id == PublicSettingsId.Value);

                // Covers a settings row removed after the page loaded. Error is set, so the next
                // render hides the detail sections.
                if (row == null)
                {
                    Error = "Public site settings were not found.";
                    return;
                }

                row.DorderexSubdomainActive = active;
                // Activation records the current UTC time. Moving back to pending clears the
                // activation time rather than keeping the old one.
                row.DorderexSubdomainActivatedUtc = active ? DateTime.UtcNow : null;
                row.UpdatedUtc = DateTime.UtcNow;

                // If this throws, the catch sets Error and PublicAddressActive keeps its previous
                // value.
                await db.SaveChangesAsync();

                PublicAddressActive = active;
                SuccessMessage = active
                    ? "Dorderex public address confirmed."
                    : "Dorderex public address moved back to pending.";
            }
            catch (Exception ex)
            {
                // The prefix tells this failure apart from a load failure. Because Error is now
                // non-empty, the body sections are hidden until the page is reloaded.
                Error = "Unable to update public address status. " + ex.GetBaseException().Message;
            }
        }

        /// <summary>
        /// Builds the markup by hand. Each sequence number is a constant for its source position
        /// and is reused on every loop pass, which is what Blazor's diffing expects. New calls need
        /// fresh constants, not computed or shared ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Customer Detail | Dorderex Admin")));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "sx-admin-shell");

            builder.OpenElement(5, "section");
            builder.AddAttribute(6, "class", "sx-admin-head");
            builder.OpenElement(7, "div");
            builder.AddMarkupContent(8, "<a class=\"sx-back\" href=\"/dorderex-admin/customers\"><i class=\"bi bi-arrow-left\"></i> Customers</a>");
            builder.OpenElement(9, "h1");
            // WorkspaceName is null while loading or when the workspace was not found, so the
            // heading falls back to fixed text.
            builder.AddContent(10, WorkspaceName ?? "Customer Detail");
            builder.CloseElement();
            builder.AddMarkupContent(11, "<p>Workspace overview, users, public site, domains, and operational counts.</p>");
            builder.CloseElement();
            builder.CloseElement();

            // Loading and error are mutually exclusive here. The success message below is checked
            // separately, so it can appear next to either state.
            if (IsLoading)
            {
                builder.AddMarkupContent(12, "<div class=\"sx-card p-4\">Loading customer...</div>");
            }
            else if (!string.IsNullOrWhiteSpace(Error))
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "sx-flash is-error");
                builder.AddContent(15, Error);
                builder.CloseElement();
            }

            if (!string.IsNullOrWhiteSpace(SuccessMessage))
            {
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "sx-flash is-ok");
                builder.AddContent(18, SuccessMessage);
                builder.CloseElement();
            }

            // Everything below the heading needs both a finished load and an empty Error, so a
            // failed toggle also hides the loaded data.
            if (!IsLoading && string.IsNullOrWhiteSpace(Error))
            {
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "sx-stat-grid");
                // Each tuple gives the label, the value and a note for one stat card. All four
                // cards share sequence numbers 22 to 29.
                foreach (var (label, value, note) in new[]
                {
                    ("Plan", DisplayPlan(Plan), "Selected workspace plan"),
                    ("Users", UserCount.ToString(), "Accounts tied to workspace"),
                    ("Products", ProductCount.ToString(), "Inventory records"),
                    ("Vendors", VendorCount.ToString(), "Vendor records")
                })
                {
                    builder.OpenElement(22, "div");
                    builder.AddAttribute(23, "class", "sx-stat-card");
                    builder.OpenElement(24, "span");
                    builder.AddContent(25, label);
                    builder.CloseElement();
                    builder.OpenElement(26, "strong");
                    builder.AddContent(27, value);
                    builder.CloseElement();
                    builder.OpenElement(28, "small");
                    builder.AddContent(29, note);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(30, "div");
                builder.AddAttribute(31, "class", "sx-grid mt-3");

                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "sx-card p-3 p-lg-4");
                builder.AddMarkupContent(34, "<h2>Workspace</h2>");
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "sx-mini-list");
                // WorkspaceName can only be null here if the stored name is null, because the
                // not-found case sets Error and skips this block.
                foreach (var (label, value) in new[]
                {
                    ("Workspace ID", WorkspaceId.ToString()),
                    ("Name", WorkspaceName),
                    ("Plan", DisplayPlan(Plan)),
                    ("Created", FormatDate(CreatedUtc))
                })
                {
                    builder.OpenElement(37, "div");
                    builder.OpenElement(38, "span");
                    builder.AddContent(39, label);
                    builder.CloseElement();
                    builder.OpenElement(40, "strong");
                    builder.AddContent(41, value);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "sx-card p-3 p-lg-4");
                builder.AddMarkupContent(44, "<h2>Public Site</h2>");
                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "sx-mini-list");
                // PublicAddress never needs a fallback here because it starts as the dash
                // placeholder.
                foreach (var (label, value) in new[]
                {
                    ("Public name", PublicName ?? "—"),
                    ("Mode", PublicSiteMode ?? "—"),
                    ("Dorderex address", PublicAddress)
                })
                {
                    builder.OpenElement(47, "div");
                    builder.OpenElement(48, "span");
                    builder.AddContent(49, label);
                    builder.CloseElement();
                    builder.OpenElement(50, "strong");
                    builder.AddContent(51, value);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.OpenElement(52, "div");
                builder.AddMarkupContent(53, "<span>Status</span>");
                builder.OpenElement(54, "strong");
                // There are three states. Confirmed follows the active flag alone. Reserved means
                // a slug exists but is not active. Not requested means there is no slug.
                if (PublicAddressActive)
                {
                    builder.AddMarkupContent(55, "<span class=\"sx-pill is-active\">Confirmed</span>");
                }
                else if (PublicAddress != "—")
                {
                    builder.AddMarkupContent(56, "<span class=\"sx-pill is-pending\">Reserved</span>");
                }
                else
                {
                    builder.AddMarkupContent(57, "<span class=\"sx-pill is-muted\">Not requested</span>");
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // The toggle appears only when a settings row exists and it has a slug, which
                // matches the guard at the top of SetPublicAddressStatusAsync.
                if (PublicSettingsId.HasValue && PublicAddress != "—")
                {
                    // Computed at render time and captured by the lambda. A click therefore
                    // requests the opposite of what was shown: an inactive address is confirmed,
                    // and an active one goes back to pending.
                    var makeActive = !PublicAddressActive;

                    builder.OpenElement(58, "div");
                    builder.AddAttribute(59, "class", "sx-actions mt-3");
                    builder.OpenElement(60, "button");
                    builder.AddAttribute(61, "class", makeActive ? "sx-btn sx-btn-primary" : "sx-btn sx-btn-outline");
                    builder.AddAttribute(62, "type", "button");
                    // Passing this as the receiver makes the component re-render when the
                    // handler's task completes, which shows the new pill and message.
                    builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetPublicAddressStatusAsync(makeActive)));
                    builder.AddContent(64, makeActive ? "Confirm Public Address" : "Mark Pending");
                    builder.CloseElement();
                    builder.AddMarkupContent(65, "<a class=\"sx-btn sx-btn-outline\" href=\"/dorderex-admin/public-addresses\">Manage All</a>");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(66, "div");
                builder.AddAttribute(67, "class", "sx-grid mt-3");

                builder.OpenElement(68, "div");
                builder.AddAttribute(69, "class", "sx-card p-3 p-lg-4");
                builder.AddMarkupContent(70, "<h2>Users</h2>");
                // Users starts as an empty list, so this check never meets null and a workspace
                // without users shows the empty note.
                if (!Users.Any())
                {
                    builder.AddMarkupContent(71, "<div class=\"sx-empty\">No users found.</div>");
                }
                else
                {
                    builder.OpenElement(72, "div");
                    builder.AddAttribute(73, "class", "sx-table-wrap");
                    builder.OpenElement(74, "table");
                    builder.AddAttribute(75, "class", "sx-table");
                    builder.AddMarkupContent(76, "<thead><tr><th>Email</th><th>Confirmed</th><th>Roles</th></tr></thead>");
                    builder.OpenElement(77, "tbody");
                    foreach (var user in Users)
                    {
                        builder.OpenElement(78, "tr");
                        builder.OpenElement(79, "td");
                        builder.AddContent(80, user.Email);
                        builder.CloseElement();
                        builder.OpenElement(81, "td");
                        builder.AddContent(82, user.EmailConfirmed ? "Yes" : "No");
                        builder.CloseElement();
                        builder.OpenElement(83, "td");
                        builder.AddContent(84, user.Roles);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(85, "div");
                builder.AddAttribute(86, "class", "sx-card p-3 p-lg-4");
                builder.AddMarkupContent(87, "<h2>Custom Domains</h2>");
                // Domains is replaced by the query result, which is an empty list when there are
                // no rows, so this check is safe after a successful load.
                if (!Domains.Any())
                {
                    builder.AddMarkupContent(88, "<div class=\"sx-empty\">No custom domains added.</div>");
                }
                else
                {
                    builder.OpenElement(89, "div");
                    builder.AddAttribute(90, "class", "sx-domain-list");
                    foreach (var domain in Domains)
                    {
                        builder.OpenElement(91, "div");
                        builder.AddAttribute(92, "class", "sx-domain-row");
                        builder.OpenElement(93, "div");
                        builder.OpenElement(94, "strong");
                        builder.AddContent(95, domain.Hostname);
                        builder.CloseElement();
                        builder.OpenElement(96, "span");
                        // The verification text always appears, and primary domains also get a
                        // suffix; for example, a verified primary domain reads "Verified ·
                        // Primary".
                        builder.AddContent(97, domain.IsVerified ? "Verified" : "Not verified");
                        if (domain.IsPrimary)
                        {
                            builder.AddMarkupContent(98, " · Primary");
                        }
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();

            // The style block is emitted after the shell on every render, so the page carries its
            // own CSS, which sets, among other things, the two-column grids that collapse to one
            // column at narrow widths.
            builder.AddMarkupContent(99, PageStyles);
        }

        /// <summary>
        /// Starts true so the first render, which happens before the first await in
        /// OnInitializedAsync completes, shows the loading card.
        /// </summary>
        private bool IsLoading = true;
        /// <summary>
        /// Any non-whitespace value hides the body sections. Both the loader and the toggle write
        /// to this field.
        /// </summary>
        private string Error;

        private string WorkspaceName;
        private string Plan;
        private DateTime? CreatedUtc;

        private int UserCount;
        private int ProductCount;
        private int VendorCount;

        /// <summary>
        /// Null means no public settings row was found. This field gates both the toggle button and
        /// SetPublicAddressStatusAsync.
        /// </summary>
        private int? PublicSettingsId;
        private string PublicName;
        private string PublicSiteMode;
        /// <summary>
        /// The dash doubles as the "no slug" marker. Checks at render time compare against this
        /// exact string, so changing the placeholder means changing those comparisons too.
        /// </summary>
        private string PublicAddress = "—";
        /// <summary>
        /// Reflects the persisted flag and is updated only after a successful save.
        /// </summary>
        private bool PublicAddressActive;

        /// <summary>
        /// Filled only when the load succeeds, so after an error the list may be partial, but it is
        /// not rendered then.
        /// </summary>
        private List<UserRow> Users = new();
        private List<DomainRow> Domains = new();

        /// <summary>
        /// Set only by a successful toggle and cleared at the start of the next one.
        /// </summary>
        private string SuccessMessage;

        /// <summary>
        /// Null, empty or whitespace plans show "None"; any other value shows as stored.
        /// </summary>
        private static string DisplayPlan(string plan)
        {
            return string.IsNullOrWhiteSpace(plan) ? "None" : plan;
        }

        /// <summary>
        /// A missing date shows a dash. Otherwise the value is converted with ToLocalTime, which
        /// treats an unspecified-kind value as UTC and uses the server's time zone, then formatted
        /// as abbreviated month, unpadded day, year and 12-hour time with AM/PM.
        /// </summary>
        private static string FormatDate(DateTime? value)
        {
            if (!value.HasValue)
            {
                return "—";
            }

            return value.Value.ToLocalTime().ToString("MMM d, yyyy h:mm tt");
        }

        /// <summary>
        /// A display-only row built in OnInitializedAsync. Roles is already joined into one string,
        /// so the table cell needs no further formatting.
        /// </summary>
        private sealed class UserRow
        {
            public string Email { get; set; } = "";
            public bool EmailConfirmed { get; set; }
            public string Roles { get; set; } = "";
        }

        /// <summary>
        /// A display-only projection of a domain row, filled directly by the query.
        /// </summary>
        private sealed class DomainRow
        {
            public string Hostname { get; set; } = "";
            public bool IsPrimary { get; set; }
            public bool IsVerified { get; set; }
        }

        /// <summary>
        /// Lets the page declare interactive server rendering through an attribute. Without an
        /// interactive mode, the toggle button's click handler would not run.
        /// </summary>
        private sealed class InteractiveServerModeAttribute : RenderModeAttribute
        {
            public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
        }

        /// <summary>
        /// Used only to read role names for each loaded user.
        /// </summary>
        [Inject]
        private UserManager<Dorderex.Data.ApplicationUser> UserManager { get; set; }

        /// <summary>
        /// Every operation creates and disposes its own context through this factory instead of
        /// sharing one.
        /// </summary>
        [Inject]
        private IDbContextFactory<AppDbContext> DbFactory { get; set; }

        /// <summary>
        /// A raw string literal, so the CSS quotes and braces need no escaping. Some selectors such
        /// as .sx-btn are declared twice, and the later rule adds to the earlier one.
        /// </summary>
        private const string PageStyles = """
            <style>
                .sx-admin-shell {
                    width: 100%;
                    max-width: 1475px;
                    margin: 0 auto;
                    padding-bottom: 28px;
                }

                .sx-admin-head {
                    margin-bottom: 16px;
                }

                    .sx-admin-head h1 {
                        color: #fff;
                        font-weight: 950;
                        margin: 10px 0 4px;
                    }

                    .sx-admin-head p {
                        color: rgba(234,242,255,.68);
                        font-weight: 760;
                        margin: 0;
                    }

                .sx-back {
                    display: inline-flex;
                    align-items: center;
                    gap: 8px;
                    color: rgba(234,242,255,.82);
                    text-decoration: none;
                    font-weight: 900;
                }

                    .sx-back:hover {
                        color: #fff;
                    }

                .sx-grid {
                    display: grid;
                    grid-template-columns: repeat(2, minmax(0, 1fr));
                    gap: 12px;
                }

                .sx-stat-grid {
                    display: grid;
                    grid-template-columns: repeat(4, minmax(0, 1fr));
                    gap: 12px;
                }

                .sx-card,
                .sx-stat-card {
                    border-radius: 18px;
                    border: 1px solid rgba(255,255,255,.10);
                    background: linear-gradient(180deg, rgba(255,255,255,.055), rgba(255,255,255,.035));
                    box-shadow: 0 16px 34px rgba(2,6,23,.14);
                }

                    .sx-card h2 {
                        color: #fff;
                        font-size: 1.08rem;
                        font-weight: 950;
                        margin: 0 0 14px;
                    }

                .sx-stat-card {
                    padding: 18px;
                    display: grid;
                    gap: 4px;
                }

                    .sx-stat-card span,
                    .sx-stat-card small {
                        color: rgba(234,242,255,.68);
                        font-weight: 800;
                    }

                    .sx-stat-card strong {
                        color: #fff;
                        font-size: 1.65rem;
                        font-weight: 950;
                        line-height: 1.1;
                    }

                .sx-mini-list {
                    display: grid;
                    gap: 9px;
                }

                    .sx-mini-list div {
                        display: flex;
                        justify-content: space-between;
                        gap: 14px;
                        padding-bottom: 9px;
                        border-bottom: 1px solid rgba(255,255,255,.08);
                    }

                    .sx-mini-list span {
                        color: rgba(234,242,255,.66);
                        font-weight: 800;
                    }

                    .sx-mini-list strong {
                        color: #fff;
                        font-weight: 950;
                        text-align: right;
                        word-break: break-word;
                    }

                .sx-pill {
                    display: inline-flex;
                    border-radius: 999px;
                    padding: 6px 10px;
                    font-weight: 950;
                    font-size: .84rem;
                }

                    .sx-pill.is-active {
                        background: rgba(34,197,94,.13);
                        border: 1px solid rgba(34,197,94,.32);
                        color: #bbf7d0;
                    }

                    .sx-pill.is-pending {
                        background: rgba(245,158,11,.13);
                        border: 1px solid rgba(245,158,11,.32);
                        color: #fde68a;
                    }

                    .sx-pill.is-muted {
                        background: rgba(148,163,184,.10);
                        border: 1px solid rgba(148,163,184,.22);
                        color: #cbd5e1;
                    }

                .sx-btn {
                    display: inline-flex;
                    align-items: center;
                    justify-content: center;
                    border-radius: 12px;
                    padding: 9px 13px;
                    font-weight: 950;
                    text-decoration: none;
                }

                .sx-btn-outline {
                    background: rgba(255,255,255,.04);
                    border: 1px solid rgba(255,255,255,.16);
                    color: rgba(234,242,255,.92);
                }

                .sx-flash {
                    border-radius: 16px;
                    padding: 12px 14px;
                    margin-bottom: 12px;
                    font-weight: 950;
                }

                    .sx-flash.is-error {
                        background: rgba(239,68,68,.10);
                        color: #fecaca;
                    }

                .sx-table-wrap {
                    overflow-x: auto;
                }

                .sx-table {
                    width: 100%;
                    border-collapse: collapse;
                }

                    .sx-table th {
                        color: rgba(234,242,255,.62);
                        font-size: .78rem;
                        text-transform: uppercase;
                        letter-spacing: .04em;
                        padding: 10px;
                        border-bottom: 1px solid rgba(255,255,255,.10);
                    }

                    .sx-table td {
                        color: #fff;
                        padding: 11px 10px;
                        border-bottom: 1px solid rgba(255,255,255,.08);
                        vertical-align: middle;
                        font-weight: 780;
                    }

                .sx-domain-list {
                    display: grid;
                    gap: 8px;
                }

                .sx-domain-row {
                    border-radius: 14px;
                    border: 1px solid rgba(255,255,255,.10);
                    background: rgba(255,255,255,.035);
                    padding: 12px;
                }

                    .sx-domain-row strong {
                        display: block;
                        color: #fff;
                        font-weight: 950;
                    }

                    .sx-domain-row span,
                    .sx-empty {
                        color: rgba(234,242,255,.66);
                        font-weight: 780;
                    }

                @media (max-width: 950px) {
                    .sx-grid,
                    .sx-stat-grid {
                        grid-template-columns: 1fr;
                    }
                }

                .sx-actions {
                    display: flex;
                    flex-wrap: wrap;
                    gap: 8px;
                }

                .sx-btn {
                    border: 0;
                }

                .sx-btn-primary {
                    background: linear-gradient(135deg, #2563eb, #38bdf8);
                    color: #fff;
                }

                .sx-flash.is-ok {
                    background: rgba(34,197,94,.10);
                    color: #bbf7d0;
                }
            </style>
            """;
    }
}
