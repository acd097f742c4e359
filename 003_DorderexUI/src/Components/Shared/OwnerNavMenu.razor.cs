/*
 * Draws the owner and staff side navigation by building the render tree by hand. On initialization
 * it reads the signed-in user and derives role flags, then refreshes setup status. It then works
 * out the workspace's edition from the database: plan name, local licence, public site mode and
 * billing. Finally it opens the sections that match the current URL. Each link is drawn as either
 * a live NavLink or a disabled, locked entry, decided by permission checks that an unfinished
 * setup overrides. Setup-status changes and every navigation re-run part of that work, and Dispose
 * detaches both event handlers.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Dorderex.App.Services;
using Dorderex.Core.AppMode;
using Dorderex.Data;
using Dorderex.UI.Security;

namespace Dorderex.UI.Components.Shared
{
    public class OwnerNavMenu : ComponentBase, IDisposable
    {
        /// <summary>
        /// When true, every section's links render whatever that section's open flag says, while
        /// the toggle buttons still show their own chevrons.
        /// </summary>
        [Parameter]
        public bool IsCollapsed { get; set; }

        [Inject]
        private IAppMode AppMode { get; set; } = default!;

        [Inject]
        private SetupStatusService SetupStatus { get; set; } = default!;

        [Inject]
        private AuthenticationStateProvider AuthStateProvider { get; set; } = default!;

        [Inject]
        private NavigationManager Nav { get; set; } = default!;

        /// <summary>
        /// A new context is created and disposed on each edition lookup, because that lookup runs
        /// again on every navigation.
        /// </summary>
        [Inject]
        private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;

        /// <summary>
        /// Assigned once in OnInitializedAsync; until then every CanSee check returns false because
        /// each one starts by testing for null.
        /// </summary>
        private ClaimsPrincipal? _user;

        /// <summary>
        /// Computed once from the user at initialization; of these three, only IsCashier changes
        /// what BuildRenderTree draws.
        /// </summary>
        private bool IsAdmin;
        private bool IsManager;
        private bool IsCashier;
        /// <summary>
        /// The open flags are overwritten by SyncExpandedSections during initialization, after
        /// every setup change and after every navigation, so a manual toggle lasts only until the
        /// next of those events.
        /// </summary>
        private bool IsToolsOpen;
        private bool IsSystemOpen;
        private bool IsMainOpen = true;
        private bool IsOpsOpen = true;

        /// <summary>
        /// Edition flags filled by ResolveLocalEditionAsync; IsVendorMarketMode defaults to true,
        /// so a workspace with no public settings row still counts as vendor-market mode.
        /// </summary>
        private bool IsLocalVendorMarket;
        private bool IsVendorMarketMode = true;
        private bool HasMarketplaceConnection;
        private bool IsLocalLicenseOnlyWithoutSync;

        /// <summary>
        /// Raw string appended as markup at the end of each render so the styles travel with the
        /// component; its last rule hides the version footer when an ancestor carries the collapsed
        /// class.
        /// </summary>
        private const string NavStyles = """
<style>
    .st-owner-nav-compact {
        overflow: visible;
    }

        .st-owner-nav-compact .st-owner-nav-link {
            min-height: 38px;
            padding-top: 8px;
            padding-bottom: 8px;
        }

            .st-owner-nav-compact .st-owner-nav-link span {
                font-size: .92rem;
            }

    .st-owner-nav-section-toggle {
        width: 100%;
        border: 0;
        background: transparent;
        color: rgba(234,242,255,.58);
        display: flex;
        align-items: center;
        justify-content: space-between;
        gap: .75rem;
        padding: 12px 10px 6px;
        font-size: .72rem;
        font-weight: 950;
        letter-spacing: .08em;
        text-transform: uppercase;
        cursor: pointer;
    }

        .st-owner-nav-section-toggle:hover {
            color: rgba(234,242,255,.9);
        }

        .st-owner-nav-section-toggle i {
            font-size: .78rem;
            opacity: .82;
        }

    .st-owner-nav-link-locked {
        align-items: flex-start;
        padding-top: 10px;
        padding-bottom: 10px;
    }

    .st-owner-nav-copy {
        display: flex;
        flex-direction: column;
        gap: 2px;
        min-width: 0;
    }

    .st-owner-nav-note {
        font-size: .68rem;
        font-weight: 800;
        line-height: 1.2;
        color: rgba(96, 165, 250, .82);
        letter-spacing: .01em;
    }

    .st-owner-nav-version {
        margin: 14px 10px 0;
        padding-top: 12px;
        border-top: 1px solid rgba(148,163,184,.14);
        color: rgba(148,163,184,.48);
        font-size: .68rem;
        font-weight: 800;
        letter-spacing: .05em;
        text-transform: uppercase;
        user-select: none;
    }

    .st-owner-nav-version span {
        display: inline-flex;
        align-items: center;
        min-height: 18px;
    }

    .is-owner-nav-collapsed .st-owner-nav-version {
        opacity: 0;
        height: 0;
        margin: 0;
        padding: 0;
        border: 0;
        overflow: hidden;
        pointer-events: none;
    }
</style>
""";

        /// <summary>
        /// Appended after the label of every disabled entry so a locked link looks different from a
        /// live one.
        /// </summary>
        private const string LockIconMarkup =
            "<i class=\"bi bi-lock-fill st-owner-nav-lock ms-auto\"></i>";

        /// <summary>
        /// Hosted mode follows the workspace's public site mode, while local mode follows the
        /// edition; for example, a local install on a basic plan hides vendor tools even if its
        /// site mode is VendorMarket.
        /// </summary>
        private bool ShouldShowVendorMarketOwnerTools
        {
            get
            {
                if (!AppMode.IsLocal)
                {
                    return IsVendorMarketMode;
                }

                return IsLocalVendorMarket;
            }
        }

        /// <summary>
        /// Gives a leading-slash path with no trailing slash: a URI ending in "owner/pos/" becomes
        /// "/owner/pos", and the app root becomes "/".
        /// </summary>
        private string CurrentPath =>
            "/" + Nav.ToBaseRelativePath(Nav.Uri).Trim('/');

        private string LockedNavTitle =>
            "Complete setup to unlock this feature.";

        /// <summary>
        /// Reflection runs on each render against the assembly that holds this component; an
        /// informational version X is shown as "vX", and a missing or blank attribute gives "v?".
        /// </summary>
        private string AppVersion
        {
            get
            {
                var informational = GetType().Assembly
                    .GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false)
                    .OfType<AssemblyInformationalVersionAttribute>()
                    .FirstOrDefault()?.InformationalVersion;

                if (!string.IsNullOrWhiteSpace(informational))
                {
                    return $"v{informational}";
                }

                return "v?";
            }
        }

        /// <summary>
        /// Used only for the locked vendor entry: the setup lock message wins, a local install
        /// without the vendor market edition gets its own explanation, and any other case falls
        /// back to the setup message.
        /// </summary>
        private string VendorNavTitle
        {
            get
            {
                if (IsSetupLockActive)
                {
                    return LockedNavTitle;
                }

                if (AppMode.IsLocal && !IsLocalVendorMarket)
                {
                    return "Vendor management is available with Local Vendor Market.";
                }

                return LockedNavTitle;
            }
        }

        /// <summary>
        /// True only when status has loaded and the account is authenticated and provisioned but
        /// not finished with setup; before loading, or for unprovisioned accounts, links are gated
        /// by permissions alone.
        /// </summary>
        private bool IsSetupLockActive =>
            SetupStatus.IsLoaded
            && SetupStatus.IsAuthed
            && SetupStatus.IsProvisioned
            && !SetupStatus.IsSetupComplete;

        /// <summary>
        /// Sequence numbers are fixed literals for each call site, and the two branches use
        /// separate ranges (0–5 and 10–29), so the diff can tell the layouts apart; they must stay
        /// constant and never be computed at runtime.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Staff with the cashier role get a single POS link, which is still locked while the
            // setup lock is active.
            if (IsCashier)
            {
                builder.OpenElement(0, "nav");
                builder.AddAttribute(1, "class", "st-owner-nav st-owner-nav-compact");
                builder.AddAttribute(2, "aria-label", "Staff navigation");
                builder.AddMarkupContent(3, "<div class=\"st-owner-nav-section-label\">Checkout</div>");
                RenderNavItem(builder, 4, CanSeePosNav(), "/owner/pos", "bi-upc-scan", "POS", "st-owner-nav-pos", NavLinkMatch.Prefix);
                builder.CloseElement();
                RenderVersion(builder, 5);
            }
            else
            {
                builder.OpenElement(10, "nav");
                builder.AddAttribute(11, "class", "st-owner-nav st-owner-nav-compact");
                builder.AddAttribute(12, "aria-label", "Owner navigation");

                RenderSectionToggle(builder, 13, "main", "Main", IsMainOpen);
                if (IsMainOpen || IsCollapsed)
                {
                    // Passing true as canSee keeps the setup link clickable while every other
                    // gated link is locked.
                    if (IsSetupLockActive)
                    {
                        RenderNavItem(builder, 14, true, "/onboarding", "bi-exclamation-triangle-fill", "Complete Setup", "st-owner-nav-setup", NavLinkMatch.Prefix);
                    }

                    RenderNavItem(builder, 15, CanSeeDashboardNav(), "/owner", "bi-grid-1x2", "Dashboard", "", NavLinkMatch.All);
                    RenderNavItem(builder, 16, CanSeePosNav(), "/owner/pos", "bi-upc-scan", "POS", "st-owner-nav-pos", NavLinkMatch.Prefix);
                    RenderNavItem(builder, 17, CanSeeProductsNav(), "/owner/products", "bi-box-seam", "Products", "", NavLinkMatch.Prefix);

                    // Sales and Receipts share one permission result, so they are always both live
                    // or both locked.
                    var canSeeSales = CanSeeSalesNav();
                    RenderNavItem(builder, 18, canSeeSales, "/owner/sales", "bi-receipt", "Sales", "", NavLinkMatch.Prefix);
                    RenderNavItem(builder, 19, canSeeSales, "/owner/receipts", "bi-search", "Receipts", "", NavLinkMatch.Prefix);
                }

                RenderSectionToggle(builder, 20, "ops", "Operations", IsOpsOpen);
                if (IsOpsOpen || IsCollapsed)
                {
                    // When vendor tools do not apply, no vendor entry is drawn at all; when they
                    // apply but the user cannot use them, a locked entry with an explanatory title
                    // takes its place.
                    if (ShouldShowVendorMarketOwnerTools)
                    {
                        if (CanSeeVendorNav())
                        {
                            RenderNavItem(builder, 21, true, "/owner/vendors", "bi-people", "Vendor Management", "", NavLinkMatch.Prefix);
                        }
                        else
                        {
                            RenderLockedVendorNav(builder, 22);
                        }
                    }

                    RenderNavItem(builder, 23, CanSeeReportsNav(), "/owner/reports", "bi-bar-chart", "Reports", "", NavLinkMatch.Prefix);

                    // Events appears only in hosted mode.
                    if (!AppMode.IsLocal)
                    {
                        RenderNavItem(builder, 24, CanSeeEventsNav(), "/owner/events", "bi-calendar-event", "Events", "", NavLinkMatch.Prefix);
                    }
                }

                RenderSectionToggle(builder, 25, "tools", "Tools", IsToolsOpen);
                if (IsToolsOpen || IsCollapsed)
                {
                    RenderNavItem(builder, 26, CanSeeDiscountsNav(), "/owner/discounts", "bi-percent", "Discounts", "", NavLinkMatch.Prefix);
                }

                RenderSectionToggle(builder, 27, "system", "System", IsSystemOpen);
                if (IsSystemOpen || IsCollapsed)
                {
                    RenderNavItem(builder, 28, CanSeeSettingsNav(), "/owner/settings", "bi-gear", "Settings", "", NavLinkMatch.Prefix);
                }

                builder.CloseElement();
                RenderVersion(builder, 29);
            }

            // Added after the nav and version footer in both branches, at a sequence number
            // neither branch uses.
            builder.AddMarkupContent(30, NavStyles);
        }

        /// <summary>
        /// The region gives the inner numbers 0–6 their own scope, so every toggle can reuse them
        /// while the caller's sequence keeps toggles apart. A click runs ToggleSection with the
        /// section key, and the EventCallback bound to this component re-renders afterwards, which
        /// flips the chevron.
        /// </summary>
        private void RenderSectionToggle(RenderTreeBuilder builder, int sequence, string section, string label, bool isOpen)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", "st-owner-nav-section-toggle");
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleSection(section)));
            builder.AddMarkupContent(4, $"<span>{label}</span>\n");
            builder.OpenElement(5, "i");
            builder.AddAttribute(6, "class", "bi " + (isOpen ? "bi-chevron-up" : "bi-chevron-down"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds one entry, either a NavLink that gets the "active" class when the current URL
        /// fits href under the given match mode, or a disabled div with the setup title and lock
        /// icon. Inside the region the link branch uses 0–6 and the div branch uses 7–12, so
        /// switching between them never reuses a number.
        /// </summary>
        private void RenderNavItem(
            RenderTreeBuilder builder,
            int sequence,
            bool canSee,
            string href,
            string icon,
            string label,
            string extraClass,
            NavLinkMatch match)
        {
            // For example, the extra class "st-owner-nav-pos" gives "st-owner-nav-link
            // st-owner-nav-pos", and the locked form adds " disabled" to that.
            var linkClass = string.IsNullOrEmpty(extraClass)
                ? "st-owner-nav-link"
                : "st-owner-nav-link " + extraClass;

            builder.OpenRegion(sequence);

            if (canSee)
            {
                builder.OpenComponent<NavLink>(0);
                builder.AddComponentParameter(1, "class", linkClass);
                builder.AddComponentParameter(2, "ActiveClass", "active");
                builder.AddComponentParameter(3, "href", href);
                builder.AddComponentParameter(4, "Match", match);
                builder.AddComponentParameter(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (Action)HandleNavClick));
                // The NavLink's child content is the icon followed by the label, matching the
                // markup of the locked form.
                builder.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
                {
                    content.AddMarkupContent(0, $"<i class=\"bi {icon}\"></i>\n");
                    content.AddMarkupContent(1, $"<span>{label}</span>");
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", linkClass + " disabled");
                builder.AddAttribute(9, "aria-disabled", "true");
                builder.AddAttribute(10, "title", LockedNavTitle);
                builder.AddMarkupContent(11, $"<i class=\"bi {icon}\"></i>\n");
                builder.AddMarkupContent(12, $"<span>{label}</span>\n{LockIconMarkup}");
                builder.CloseElement();
            }

            builder.CloseRegion();
        }

        /// <summary>
        /// Differs from a locked RenderNavItem in its title, which comes from VendorNavTitle, and
        /// in the extra wrapper and locked class, which top-align the label beside the lock icon.
        /// </summary>
        private void RenderLockedVendorNav(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "st-owner-nav-link disabled st-owner-nav-link-locked");
            builder.AddAttribute(2, "aria-disabled", "true");
            builder.AddAttribute(3, "title", VendorNavTitle);
            builder.AddMarkupContent(4, "<i class=\"bi bi-people\"></i>\n");
            builder.AddMarkupContent(5, $"<div class=\"st-owner-nav-copy\"><span>Vendor Management</span></div>\n{LockIconMarkup}");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The version goes in through AddContent as text, not markup, and the same string is
        /// reused in the hover title.
        /// </summary>
        private void RenderVersion(RenderTreeBuilder builder, int sequence)
        {
            var version = AppVersion;

            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "st-owner-nav-version");
            builder.AddAttribute(2, "title", "Dorderex version " + version);
            builder.OpenElement(3, "span");
            builder.AddContent(4, version);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The user must be set before the edition lookup, which returns early without one. Setup
        /// status is refreshed before the first render so the lock reflects current state. Handlers
        /// are attached last, once the state they rely on exists.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            var auth = await AuthStateProvider.GetAuthenticationStateAsync();
            _user = auth.User;

            IsAdmin = DorderexPermissions.IsAdmin(_user);
            IsManager = DorderexPermissions.IsManager(_user);
            IsCashier = DorderexPermissions.IsCashier(_user);
            await SetupStatus.RefreshAsync();
            await ResolveLocalEditionAsync();
            SyncExpandedSections();

            SetupStatus.Changed += OnSetupChanged;
            Nav.LocationChanged += OnLocationChanged;
        }

        /// <summary>
        /// Every run starts from the default flags, so values from an earlier navigation never
        /// carry over. Flags are built up from the plan name, then in local mode the licence, then
        /// public settings and billing, and any exception puts all four back to their defaults.
        /// </summary>
        private async Task ResolveLocalEditionAsync()
        {
            try
            {
                IsLocalVendorMarket = false;
                HasMarketplaceConnection = false;
                IsLocalLicenseOnlyWithoutSync = false;
                IsVendorMarketMode = true;

                // Without a user or a name-identifier claim the defaults stand, which means no
                // vendor market edition and vendor-market mode on.
                if (_user == null)
                    return;

                var userId = _user.FindFirstValue(ClaimTypes.NameIdentifier);
                if (string.IsNullOrWhiteSpace(userId))
                    return;

                await using var db = await DbFactory.CreateDbContextAsync();

                // An inner join, so a user with no matching workspace row yields null here, which
                // later becomes an empty plan name.
                var workspaceInfo = await (
                    from user in db.Users.AsNoTracking()
                    join ws in db.Workspaces.AsNoTracking()
                        on user.WorkspaceId equals ws.Id
                    where user.Id == userId
                    select new
                    {
                        WorkspaceId = user.WorkspaceId,
                        SelectedPlan = ws.SelectedPlan
                    })
                    .FirstOrDefaultAsync();

                // Trimmed and lower-cased before matching; for example, " Local-Vendor-Market "
                // becomes "local-vendor-market" and sets IsLocalVendorMarket.
                var selectedPlan = workspaceInfo?.SelectedPlan?.Trim().ToLowerInvariant() ?? "";

                IsLocalVendorMarket =
                    selectedPlan == "license-local-vendor-market"
                    || selectedPlan == "local-vendor-market"
                    || selectedPlan == "local vendor market"
                    || selectedPlan == "vendor-market";

                HasMarketplaceConnection =
                    selectedPlan == "marketplace-connection"
                    || selectedPlan == "local-marketplace-connection"
                    || selectedPlan == "local-marketplace-sync"
                    || selectedPlan == "connected-marketplace-services"
                    || selectedPlan == "local-connected"
                    || selectedPlan == "local-plus-marketplace";

                if (AppMode.IsLocal)
                {
                    var localWorkspaceId = workspaceInfo?.WorkspaceId ?? Guid.Empty;

                    // In local mode the newest active Dorderex.Local licence, owned by the user or
                    // by their workspace, can add vendor market or sync on top of the plan. The
                    // workspace condition is skipped when no workspace id was found, so only the
                    // owner match applies then.
                    var localLicense = await db.Licenses
                        .AsNoTracking()
                        .Where(x =>
                            (x.OwnerUserId == userId || (localWorkspaceId != Guid.Empty && x.WorkspaceId == localWorkspaceId))
                            && x.Product == "Dorderex.Local"
                            && x.Status == "Active")
                        .OrderByDescending(x => x.CreatedUtc)
                        .Select(x => new
                        {
                            x.Plan,
                            HasSync =
                                x.Entitlements != null
                                && x.Entitlements.CloudSyncEnabled
                                && (
                                    x.Entitlements.CloudSyncUntilUtc == null
                                    || x.Entitlements.CloudSyncUntilUtc.Value > DateTime.UtcNow
                                )
                        })
                        .FirstOrDefaultAsync();

                    // The licence can only add to the plan-derived flags, never clear them. For
                    // example, a licence plan "Vendor_Market" normalizes to
                    // "license-local-vendor-market" and turns vendor market on, and an unexpired
                    // cloud-sync entitlement turns on the marketplace connection.
                    if (localLicense != null)
                    {
                        IsLocalVendorMarket =
                            IsLocalVendorMarket
                            || NormalizeLocalLicensePlan(localLicense.Plan) == "license-local-vendor-market";

                        HasMarketplaceConnection =
                            HasMarketplaceConnection
                            || localLicense.HasSync;
                    }
                }

                // Public settings and billing are read only when a workspace id was found.
                if (workspaceInfo?.WorkspaceId is Guid workspaceId && workspaceId != Guid.Empty)
                {
                    // Only the most recently updated settings row counts; a blank or missing mode,
                    // or "VendorMarket" in any case, keeps vendor-market mode, and any other value
                    // turns it off, which hides vendor tools in hosted mode.
                    var publicSettings = await db.WorkspacePublicSettings.AsNoTracking()
                        .Where(x => x.WorkspaceId == workspaceId)
                        .OrderByDescending(x => x.UpdatedUtc)
                        .Select(x => x.PublicSiteMode)
                        .FirstOrDefaultAsync();

                    IsVendorMarketMode =
                        string.IsNullOrWhiteSpace(publicSettings)
                        || string.Equals(publicSettings, "VendorMarket", StringComparison.OrdinalIgnoreCase);

                    var billing = await db.Set<Dorderex.Data.Entities.WorkspaceBilling>().AsNoTracking()
                        .FirstOrDefaultAsync(x => x.WorkspaceId == workspaceId);

                    if (billing != null)
                    {
                        var now = DateTime.UtcNow;

                        // Needs a monthly plan name and at least one of paid-through, grace or
                        // trial still in the future; for example, a plan with an expired
                        // paid-through date but a grace date tomorrow counts as subscribed.
                        var hasSubscription =
                            !string.IsNullOrWhiteSpace(billing.MonthlyPlan)
                            && (
                                (billing.PaidThruUtc != null && billing.PaidThruUtc > now)
                                || (billing.GraceUntilUtc != null && billing.GraceUntilUtc > now)
                                || (billing.TrialEndsUtc != null && billing.TrialEndsUtc > now)
                            );

                        // Set when the monthly plan name is one of the marketplace plans, or when
                        // the cloud-sync flag is on with an unexpired cloud-sync paid-through
                        // date.
                        var billingHasMarketplaceConnection =
                            IsMarketplaceConnectionPlan(billing.MonthlyPlan)
                            || (
                                billing.HasCloudSync
                                && billing.CloudSyncPaidThruUtc != null
                                && billing.CloudSyncPaidThruUtc > now
                            );

                        HasMarketplaceConnection =
                            HasMarketplaceConnection
                            || billingHasMarketplaceConnection;

                        // Only billing values feed this flag: it is true when the workspace has a
                        // local licence, no active subscription and no billing-based marketplace
                        // connection, so a licence's own sync entitlement does not clear it.
                        IsLocalLicenseOnlyWithoutSync =
                            billing.HasLocalLicense
                            && !hasSubscription
                            && !billingHasMarketplaceConnection;

                    }
                }
            }
            catch
            {
                // The exception is swallowed, and the menu renders with the same defaults as a
                // user who has no workspace.
                IsLocalVendorMarket = false;
                HasMarketplaceConnection = false;
                IsLocalLicenseOnlyWithoutSync = false;
                IsVendorMarketMode = true;
            }
        }

        /// <summary>
        /// Null or blank gives false; otherwise the value is trimmed, lower-cased and has
        /// underscores turned into hyphens before matching, so "Local_Marketplace_Sync" matches
        /// "local-marketplace-sync".
        /// </summary>
        private static bool IsMarketplaceConnectionPlan(string? plan)
        {
            if (string.IsNullOrWhiteSpace(plan))
            {
                return false;
            }

            return plan.Trim().ToLowerInvariant().Replace("_", "-") switch
            {
                "marketplace-sync" => true,
                "local-marketplace-sync" => true,
                "marketplace-connection" => true,
                "local-marketplace-connection" => true,
                "connected-marketplace-services" => true,
                "local-connected" => true,
                "local-plus-marketplace" => true,
                _ => false
            };
        }

        /// <summary>
        /// An unknown key changes nothing; the re-render after a click comes from the
        /// EventCallback, not from this method.
        /// </summary>
        private void ToggleSection(string section)
        {
            switch (section)
            {
                case "main":
                    IsMainOpen = !IsMainOpen;
                    break;

                case "ops":
                    IsOpsOpen = !IsOpsOpen;
                    break;

                case "tools":
                    IsToolsOpen = !IsToolsOpen;
                    break;

                case "system":
                    IsSystemOpen = !IsSystemOpen;
                    break;
            }
        }

        /// <summary>
        /// Every CanSee method follows the same pattern: a user must exist, the permission check
        /// must pass, and the setup lock must be off. Events, Discounts and Settings all depend on
        /// the settings permission.
        /// </summary>
        private bool CanSeeDashboardNav()
        {
            return _user != null
                && DorderexPermissions.CanAccessOwnerDashboard(_user)
                && CanUseLockedOwnerNav();
        }

        private bool CanSeePosNav()
        {
            return _user != null
                && DorderexPermissions.CanUsePos(_user)
                && CanUseLockedOwnerNav();
        }

        private bool CanSeeProductsNav()
        {
            return _user != null
                && DorderexPermissions.CanManageProducts(_user)
                && CanUseLockedOwnerNav();
        }

        private bool CanSeeSalesNav()
        {
            return _user != null
                && DorderexPermissions.CanViewSalesArea(_user)
                && CanUseLockedOwnerNav();
        }

        /// <summary>
        /// The checks run in order with early returns, so a missing user, vendor tools not
        /// applying, or a local install without the vendor market edition each refuse before
        /// permissions are checked.
        /// </summary>
        private bool CanSeeVendorNav()
        {
            if (_user == null)
            {
                return false;
            }

            if (!ShouldShowVendorMarketOwnerTools)
            {
                return false;
            }

            if (AppMode.IsLocal && !IsLocalVendorMarket)
            {
                return false;
            }

            return DorderexPermissions.CanManageVendors(_user)
                && CanUseLockedOwnerNav();
        }

        private bool CanSeeReportsNav()
        {
            return _user != null
                && DorderexPermissions.CanViewReports(_user)
                && CanUseLockedOwnerNav();
        }

        private bool CanSeeEventsNav()
        {
            return _user != null
                && DorderexPermissions.CanManageSettings(_user)
                && CanUseLockedOwnerNav();
        }

        private bool CanSeeActivityNav()
        {
            return _user != null
                && DorderexPermissions.CanManageSettings(_user)
                && CanUseLockedOwnerNav();
        }

        private bool CanSeeDiscountsNav()
        {
            return _user != null
                && DorderexPermissions.CanManageSettings(_user)
                && CanUseLockedOwnerNav();
        }

        private bool CanSeeSettingsNav()
        {
            return _user != null
                && DorderexPermissions.CanManageSettings(_user)
                && CanUseLockedOwnerNav();
        }

        /// <summary>
        /// Every gated link goes through this check, so while the setup lock is active all of them
        /// render locked and only the Complete Setup link stays live.
        /// </summary>
        private bool CanUseLockedOwnerNav()
        {
            return !IsSetupLockActive;
        }

        /// <summary>
        /// Maps known aliases to one of two canonical plan names after trimming, lower-casing and
        /// turning underscores into hyphens. For example, "Local_Basic" becomes "local-basic" and
        /// then "license-local-basic", and anything unrecognized gives an empty string.
        /// </summary>
        private static string NormalizeLocalLicensePlan(string? plan)
        {
            return (plan ?? "").Trim().ToLowerInvariant().Replace("_", "-") switch
            {
                "license-local-vendor-market" => "license-local-vendor-market",
                "local-vendor-market" => "license-local-vendor-market",
                "local vendor market" => "license-local-vendor-market",
                "vendor-market" => "license-local-vendor-market",
                "license-local-basic" => "license-local-basic",
                "local-basic" => "license-local-basic",
                "local basic" => "license-local-basic",
                "license-local" => "license-local-basic",
                "local" => "license-local-basic",
                _ => ""
            };
        }

        /// <summary>
        /// Re-opens sections from the URL but does not re-run the edition lookup. The change can
        /// arrive outside the renderer's context, so StateHasChanged is marshalled through
        /// InvokeAsync.
        /// </summary>
        private void OnSetupChanged()
        {
            SyncExpandedSections();
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// The event delegate returns void, so this handler is async void. It re-queries the
        /// database on every navigation before re-syncing sections and re-rendering.
        /// </summary>
        private async void OnLocationChanged(object? sender, LocationChangedEventArgs e)
        {
            await ResolveLocalEditionAsync();
            SyncExpandedSections();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Each section is opened exactly when the current path belongs to it, and all others are
        /// closed. For example, "/owner/pos/checkout" opens only Main. "/owner" itself must match
        /// exactly, so an unlisted path such as "/owner/other" opens no section.
        /// </summary>
        private void SyncExpandedSections()
        {
            var path = CurrentPath;

            IsMainOpen =
                path.Equals("/owner", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/owner/pos", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/owner/products", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/owner/sales", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/owner/receipts", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/receipt", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/onboarding", StringComparison.OrdinalIgnoreCase);

            IsOpsOpen =
                path.StartsWith("/owner/vendors", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/owner/locations", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/owner/reports", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/owner/events", StringComparison.OrdinalIgnoreCase);

            IsToolsOpen =
                path.StartsWith("/owner/activity", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/owner/discounts", StringComparison.OrdinalIgnoreCase);

            IsSystemOpen =
                path.StartsWith("/owner/settings", StringComparison.OrdinalIgnoreCase);
        }

        private void HandleNavClick()
        {
        }

        /// <summary>
        /// Removes the two handlers attached in OnInitializedAsync; without this, the services
        /// would keep the disposed component alive and keep calling its handlers.
        /// </summary>
        public void Dispose()
        {
            SetupStatus.Changed -= OnSetupChanged;
            Nav.LocationChanged -= OnLocationChanged;
        }
    }
}
