/*
 * Blazor layout that wraps every vendor page in a shell with a collapsible sidebar, a topbar
 * showing a title and subtitle picked from the current path, a "More" menu, the page body and an
 * optional loading overlay. On initialization and on every navigation it runs the same chain:
 * fetch the vendor context, decide whether the request is in the public-branded portal, pick the
 * support link, then decide whether POS is offered. The order matters because each step reads
 * state the one before it set. Branded mode switches CSS classes, the kicker text, the loading
 * style, and adds a workspaceId query parameter to the account and POS links. Dispose removes both
 * event subscriptions and cancels pending database queries.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Dorderex.App.Services;
using Dorderex.Core.Services;
using Dorderex.Data;
using Dorderex.UI.Components.Shared;
using Dorderex.UI.Services;

namespace Dorderex.UI.Layout.Vendor;

public partial class VendorLayout : LayoutComponentBase, IDisposable
{
    /// <summary>
    /// Shared loading state: OnChange is subscribed in OnInitializedAsync, and IsLoading and
    /// Message are read on each render to show or hide the overlay.
    /// </summary>
    [Inject] private VendorLoadingState LoadingState { get; set; } = default!;
    /// <summary>
    /// Supplies per-workspace entitlements, which LoadVendorSettingsAsync combines with the
    /// workspace settings to decide whether POS is shown.
    /// </summary>
    [Inject] private IBillingGate BillingGate { get; set; } = default!;
    /// <summary>
    /// Each load opens its own short-lived context with await using, so the separate loads never
    /// share one DbContext instance.
    /// </summary>
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
    /// <summary>
    /// Maps the request host to a public workspace; LoadPublicPortalContextAsync uses it to detect
    /// the branded portal by domain.
    /// </summary>
    [Inject] private PublicWorkspaceResolver PublicResolver { get; set; } = default!;
    /// <summary>
    /// Source of the current vendor context; a null result means there is no vendor, which turns
    /// off branded mode and POS.
    /// </summary>
    [Inject] private VendorPortalContextService VendorPortalContext { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;

    /// <summary>
    /// Mobile sidebar state; the toggles keep it and the More menu from being open together, and
    /// OnLocationChanged resets it.
    /// </summary>
    private bool IsMobileNavOpen;
    private bool IsMobileMoreMenuOpen;
    /// <summary>
    /// Desktop collapse state; unlike the mobile flags it is not reset on navigation, so it lasts
    /// for the layout's lifetime.
    /// </summary>
    private bool IsVendorNavCollapsed;
    /// <summary>
    /// Stays false until LoadVendorSettingsAsync succeeds with both the setting and an entitlement;
    /// it decides whether the POS links render as live links.
    /// </summary>
    private bool VendorPosEnabled;
    /// <summary>
    /// The type is written fully qualified because inside this class the simple name
    /// VendorPortalContext binds to the injected property of that name, not to the type.
    /// </summary>
    private Dorderex.UI.Services.VendorPortalContext? _vendorCtx;

    /// <summary>
    /// Reset to "/support" at the start of each LoadSupportHrefAsync call, and replaced with a
    /// mailto link only in the branded portal when the workspace has an inquiry email.
    /// </summary>
    private string SupportHref = "/support";

    /// <summary>
    /// These defaults are overwritten before the first render, because OnInitializedAsync calls
    /// UpdatePageMeta before its first await.
    /// </summary>
    private string PageTitle { get; set; } = "Dashboard";
    private string PageSubtitle { get; set; } = "Manage your products, locations, sales, and account details.";

    /// <summary>
    /// Its token is passed to every database query, so Dispose can cancel queries still running
    /// after the layout goes away; it is created once and never replaced.
    /// </summary>
    private CancellationTokenSource _cts = new();

    /// <summary>
    /// Exact-path lookup that ignores case, so "/VENDOR/Products" finds the Products entry. Paths
    /// not listed here fall through to the prefix rules in UpdatePageMeta.
    /// </summary>
    private static readonly Dictionary<string, (string Title, string Subtitle)> PageMeta = new(StringComparer.OrdinalIgnoreCase)
    {
        ["/vendor"] = ("Dashboard", "See your products, assigned locations, sales activity, and quick vendor actions."),
        ["/vendor/dashboard"] = ("Dashboard", "See your products, assigned locations, sales activity, and quick vendor actions."),

        ["/vendor/products"] = ("Products", "Manage your product list, pricing, barcodes, and inventory details."),
        ["/vendor/products/new"] = ("New Product", "Create a product for your vendor inventory with pricing and item details."),

        ["/vendor/public-profile"] = ("Public Profile", "Manage how your vendor profile appears on the public market website."),
        ["/vendor/website"] = ("Website", "Manage your dedicated online storefront content, catalog visibility, and contact options."),
        ["/vendor/analytics"] = ("Analytics", "Review vendor website readiness, public product coverage, and sales activity."),
        ["/vendor/events"] = ("Events", "Publish events for your public vendor profile and vendor website."),

        ["/vendor/locations"] = ("Locations", "View your assigned booths, shelves, spaces, and location details."),
        ["/vendor/sales"] = ("Sales", "Review your recent sales, receipt details, and transaction activity."),
        ["/vendor/payouts"] = ("Payouts", "Review your earnings, payout summaries, and vendor payment details."),
        ["/vendor/account"] = ("Account", "Manage your vendor account details, sign-in settings, and access information."),
        ["/vendor/pos"] = ("POS", "Scan, sell, and manage checkout for your vendor inventory.")
    };

    /// <summary>
    /// Builds the markup by hand. The sequence numbers are fixed literals, so the renderer can
    /// match the same element across renders, and the frames inside conditional blocks get their
    /// own numbers so that showing or hiding them does not misalign their siblings.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Outer shell div; it stays open until the second-to-last CloseElement, after the main
        // area and the loading overlay.
        builder.OpenElement(0, "div");
        // Example: branded and collapsed gives "st-vendor-shell st-vendor-shell-public
        // is-vendor-nav-collapsed"; the public class is the scope that most PublicThemeStyles
        // rules select on.
        builder.AddAttribute(1, "class", "st-vendor-shell " + (IsPublicBrandedPortal ? "st-vendor-shell-public" : "st-vendor-shell-dorderex") + " " + (IsVendorNavCollapsed ? "is-vendor-nav-collapsed" : ""));

        // The overlay is always in the DOM and becomes visible only through the "show" class;
        // clicking it closes the mobile sidebar.
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "st-vendor-mobile-overlay " + (IsMobileNavOpen ? "show" : ""));
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseMobileNav));
        builder.CloseElement();

        // On small screens the "is-open" class slides the sidebar in; the same aside is used for
        // the desktop layout.
        builder.OpenElement(5, "aside");
        builder.AddAttribute(6, "class", "st-vendor-sidebar " + (IsMobileNavOpen ? "is-open" : ""));

        // The aria-label, title and icon all flip together with the collapse flag, and
        // aria-expanded is the inverse of IsVendorNavCollapsed.
        builder.OpenElement(7, "button");
        builder.AddAttribute(8, "type", "button");
        builder.AddAttribute(9, "class", "st-vendor-sidebar-collapse");
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleVendorNavCollapsed));
        builder.AddAttribute(11, "aria-label", IsVendorNavCollapsed ? "Expand navigation" : "Collapse navigation");
        builder.AddAttribute(12, "aria-expanded", !IsVendorNavCollapsed);
        builder.AddAttribute(13, "title", IsVendorNavCollapsed ? "Expand navigation" : "Collapse navigation");
        builder.OpenElement(14, "i");
        builder.AddAttribute(15, "class", "bi " + (IsVendorNavCollapsed ? "bi-chevron-double-right" : "bi-chevron-double-left"));
        builder.CloseElement();
        builder.CloseElement();

        // Close button shown at the top of the mobile sidebar; it calls the same handler as the
        // overlay.
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "st-vendor-sidebar-mobile-top");
        builder.OpenElement(18, "button");
        builder.AddAttribute(19, "type", "button");
        builder.AddAttribute(20, "class", "st-vendor-sidebar-close");
        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseMobileNav));
        builder.AddAttribute(22, "aria-label", "Close navigation");
        builder.AddMarkupContent(23, "<i class=\"bi bi-x-lg\"></i>");
        builder.CloseElement();
        builder.CloseElement();

        // The nav menu gets a callback that closes both mobile menus when a link is used, the
        // collapse flag, and a workspace id that is null outside the branded portal, so its links
        // carry the workspace only there.
        builder.OpenComponent<VendorNavMenu>(24);
        builder.AddComponentParameter(25, "OnNavigate", EventCallback.Factory.Create(this, HandleVendorNavNavigate));
        builder.AddComponentParameter(26, "IsCollapsed", IsVendorNavCollapsed);
        builder.AddComponentParameter(27, "WorkspaceId", WorkspaceIdForLinks);
        builder.CloseComponent();

        builder.CloseElement();

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "st-vendor-main");

        builder.OpenElement(30, "header");
        builder.AddAttribute(31, "class", "st-vendor-topbar");

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "st-vendor-topbar-left");

        // Hamburger button; aria-expanded mirrors IsMobileNavOpen so screen readers see the
        // sidebar state.
        builder.OpenElement(34, "button");
        builder.AddAttribute(35, "type", "button");
        builder.AddAttribute(36, "class", "st-vendor-topbar-menu");
        builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleMobileNav));
        builder.AddAttribute(38, "aria-label", "Open navigation");
        builder.AddAttribute(39, "aria-expanded", IsMobileNavOpen);
        builder.AddMarkupContent(40, "<i class=\"bi bi-list\"></i>");
        builder.CloseElement();

        builder.OpenElement(41, "div");
        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "st-vendor-topbar-kicker");
        // IsPublicBrandedPortal is only true when _vendorCtx is non-null, so the branded branch
        // can read the workspace name; otherwise the kicker is a fixed label.
        builder.AddContent(44, IsPublicBrandedPortal ? _vendorCtx?.WorkspaceName + " Vendor Portal" : "Vendor Portal");
        builder.CloseElement();
        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "st-vendor-topbar-title");
        builder.AddContent(47, PageTitle);
        builder.CloseElement();
        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "st-vendor-topbar-subtitle");
        builder.AddContent(50, PageSubtitle);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "class", "st-vendor-topbar-right");

        // The desktop POS call-to-action is left out entirely when POS is off, unlike the More
        // menu, which shows a disabled entry instead.
        if (VendorPosEnabled)
        {
            builder.OpenElement(53, "a");
            builder.AddAttribute(54, "class", "st-vendor-topbar-cta");
            // WithWorkspace adds the workspaceId query parameter only in the branded portal;
            // otherwise the plain path is used.
            builder.AddAttribute(55, "href", WithWorkspace("/vendor/pos"));
            builder.AddMarkupContent(56, "<i class=\"bi bi-upc-scan me-2\"></i>POS");
            builder.CloseElement();
        }

        builder.OpenElement(57, "a");
        builder.AddAttribute(58, "class", "st-vendor-topbar-link st-vendor-topbar-link-utility");
        builder.AddAttribute(59, "href", WithWorkspace("/vendor/account"));
        builder.AddMarkupContent(60, "<i class=\"bi bi-person-circle me-2\"></i>Account");
        builder.CloseElement();

        // Desktop log-out link is static markup and never gets a workspaceId, because sign-out is
        // not workspace-scoped here.
        builder.AddMarkupContent(61, "<a class=\"st-vendor-topbar-link st-vendor-topbar-link-desktop\" href=\"/signout\"><i class=\"bi bi-box-arrow-right me-2\"></i>Log out</a>");

        builder.OpenElement(62, "div");
        builder.AddAttribute(63, "class", "st-vendor-topbar-more");

        builder.OpenElement(64, "button");
        builder.AddAttribute(65, "type", "button");
        builder.AddAttribute(66, "class", "st-vendor-topbar-link st-vendor-topbar-more-btn");
        builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleMobileMoreMenu));
        builder.AddAttribute(68, "aria-label", "Open more menu");
        builder.AddAttribute(69, "aria-expanded", IsMobileMoreMenuOpen);
        builder.AddMarkupContent(70, "<i class=\"bi bi-three-dots\"></i>");
        builder.AddMarkupContent(71, "<span>More</span>");
        builder.CloseElement();

        // The menu's elements exist only while the flag is true, so closing it removes them from
        // the DOM rather than hiding them with CSS.
        if (IsMobileMoreMenuOpen)
        {
            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "st-vendor-topbar-more-menu");

            // With POS enabled the entry is a real link that also closes the menu on click.
            if (VendorPosEnabled)
            {
                builder.OpenElement(74, "a");
                builder.AddAttribute(75, "class", "st-vendor-topbar-more-link st-vendor-topbar-more-link-cta");
                builder.AddAttribute(76, "href", WithWorkspace("/vendor/pos"));
                builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseMobileMoreMenu));
                builder.AddMarkupContent(78, "<i class=\"bi bi-upc-scan\"></i>");
                builder.AddMarkupContent(79, "<span>POS</span>");
                builder.CloseElement();
            }
            else
            {
                // A div rather than a link, with inline reduced opacity and pointer-events off, so
                // the POS entry stays visible but cannot be activated.
                builder.AddMarkupContent(80, "<div class=\"st-vendor-topbar-more-link st-vendor-topbar-more-link-cta\" style=\"opacity:.55; pointer-events:none;\"><i class=\"bi bi-upc-scan\"></i><span>POS</span></div>");
            }

            builder.OpenElement(81, "a");
            builder.AddAttribute(82, "class", "st-vendor-topbar-more-link");
            builder.AddAttribute(83, "href", WithWorkspace("/vendor/account"));
            builder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseMobileMoreMenu));
            builder.AddMarkupContent(85, "<i class=\"bi bi-person-circle\"></i>");
            builder.AddMarkupContent(86, "<span>Account</span>");
            builder.CloseElement();

            builder.OpenElement(87, "a");
            builder.AddAttribute(88, "class", "st-vendor-topbar-more-link");
            // Either "/support" or a mailto link, depending on what LoadSupportHrefAsync found for
            // the branded workspace.
            builder.AddAttribute(89, "href", SupportHref);
            builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseMobileMoreMenu));
            builder.AddMarkupContent(91, "<i class=\"bi bi-life-preserver\"></i>");
            builder.AddMarkupContent(92, "<span>Support</span>");
            builder.CloseElement();

            // Sign-out from the menu also closes the menu on click, matching the other entries.
            builder.OpenElement(93, "a");
            builder.AddAttribute(94, "class", "st-vendor-topbar-more-link");
            builder.AddAttribute(95, "href", "/signout");
            builder.AddAttribute(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseMobileMoreMenu));
            builder.AddMarkupContent(97, "<i class=\"bi bi-box-arrow-right\"></i>");
            builder.AddMarkupContent(98, "<span>Log out</span>");
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Any click inside the page content closes the More menu, via HandleContentClick; the
        // maintenance banner sits above the routed body on every vendor page.
        builder.OpenElement(99, "main");
        builder.AddAttribute(100, "class", "st-vendor-content");
        builder.AddAttribute(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleContentClick));
        builder.OpenComponent<MaintenanceBanner>(102);
        builder.CloseComponent();
        builder.AddContent(103, Body);
        builder.CloseElement();

        // Shown only while a page has marked loading; the layout re-renders for these changes
        // through HandleLoadingChanged.
        if (LoadingState.IsLoading)
        {
            builder.OpenComponent<DorderexLoadingOverlay>(104);
            builder.AddComponentParameter(105, "Message", LoadingState.Message);
            // In the branded portal the overlay gets "st-loading-public"; otherwise it gets an
            // empty class.
            builder.AddComponentParameter(106, "CssClass", LoadingCssClass);
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();

        // Both style blocks are emitted on every render, in both modes. Most PublicThemeStyles
        // rules only match under st-vendor-shell-public, but its POS call-to-action and
        // no-movement rules, and the shadow and filter reset for everything under st-vendor-shell,
        // apply in either mode.
        builder.AddMarkupContent(107, TopbarStyles);
        builder.AddMarkupContent(108, PublicThemeStyles);
    }

    /// <summary>
    /// Runs the load chain in dependency order: the vendor context first, then branded-portal
    /// detection, then the support link, which needs the branded flag, then the POS settings, which
    /// need the context.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Subscribed before any await, so loading changes raised during the initial loads still
        // trigger a re-render.
        LoadingState.OnChange += HandleLoadingChanged;

        // Runs synchronously before the first await, so the first render already shows the right
        // title for the current path.
        UpdatePageMeta();

        // Exceptions here are not caught in this method, unlike the same call in
        // OnLocationChanged, which falls back to null.
        _vendorCtx = await VendorPortalContext.GetCurrentAsync();
        // Must follow the context fetch, because it compares the resolved workspace against
        // _vendorCtx.WorkspaceId.
        await LoadPublicPortalContextAsync();

        // Must follow branded-portal detection, because it returns early unless
        // IsPublicBrandedPortal is true.
        await LoadSupportHrefAsync();

        await LoadVendorSettingsAsync();

        // Subscribed only after the initial loads finish, so the reload in OnLocationChanged
        // handles only navigations that happen after initialization.
        Nav.LocationChanged += OnLocationChanged;
    }

    /// <summary>
    /// The event can fire from code outside the renderer's context; InvokeAsync runs
    /// StateHasChanged on the renderer's dispatcher, and the returned task is not awaited.
    /// </summary>
    private void HandleLoadingChanged()
    {
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// POS is enabled only when the newest settings row for the workspace turns it on and the
    /// billing entitlements allow it, through either marketplace sync access or the cloud plan. Any
    /// exception, including cancellation after Dispose, leaves it off.
    /// </summary>
    private async Task LoadVendorSettingsAsync()
    {
        try
        {
            // Fetches the context again when it is null, for example after OnLocationChanged fell
            // back to null because the fetch failed.
            if (_vendorCtx == null)
                _vendorCtx = await VendorPortalContext.GetCurrentAsync();

            if (_vendorCtx == null)
            {
                VendorPosEnabled = false;
                return;
            }

            // Scoped to this call and disposed when the method exits, whether it returns or
            // throws.
            await using var db = await DbFactory.CreateDbContextAsync(_cts.Token);

            // Takes the most recently updated settings row for the workspace; when there is no
            // row, settings is null and the ?? false below turns POS off.
            var settings = await db.AppSettings
                .AsNoTracking()
                .Where(x => x.WorkspaceId == _vendorCtx.WorkspaceId)
                .OrderByDescending(x => x.UpdatedUtc)
                .FirstOrDefaultAsync(_cts.Token);

            var billing = await BillingGate.GetEntitlementsAsync(
                _vendorCtx.WorkspaceId);

            // Example: EnableVendorPos true, no marketplace sync, and a cloud plan with
            // VendorPosEnabled true gives true; with EnableVendorPos false the result is false
            // whatever the billing says.
            VendorPosEnabled =
                (settings?.EnableVendorPos ?? false) &&
                (
                    billing.HasMarketplaceSyncAccess ||
                    billing.CloudPlan.VendorPosEnabled
                );
        }
        catch
        {
            // Covers failures in the settings query, the billing call, and the context fetch
            // inside this method.
            VendorPosEnabled = false;
        }
    }

    /// <summary>
    /// Event handlers must return void, so this is async void. It closes both mobile menus,
    /// recomputes the title, repeats the initialization load chain in the same order, and then
    /// re-renders.
    /// </summary>
    private async void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        // Both mobile menus close on any navigation, so neither stays open over the newly shown
        // page.
        IsMobileNavOpen = false;
        IsMobileMoreMenuOpen = false;
        UpdatePageMeta();
        try
        {
            // A failed fetch becomes null rather than escaping, which makes the following loads
            // treat the request as non-branded and turn POS off.
            _vendorCtx = await VendorPortalContext.GetCurrentAsync();
        }
        catch
        {
            _vendorCtx = null;
        }
        await LoadPublicPortalContextAsync();

        await LoadSupportHrefAsync();

        await LoadVendorSettingsAsync();

        // The LocationChanged event may be raised outside the renderer's dispatcher, so the
        // re-render is marshalled with InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Opening the sidebar closes the More menu so at most one is open; closing the sidebar leaves
    /// the More menu as it is.
    /// </summary>
    private void ToggleMobileNav()
    {
        IsMobileNavOpen = !IsMobileNavOpen;
        if (IsMobileNavOpen)
        {
            IsMobileMoreMenuOpen = false;
        }
    }

    private void CloseMobileNav()
    {
        IsMobileNavOpen = false;
    }

    /// <summary>
    /// Flips only the desktop collapsed state; nothing here stores it, so a new layout instance
    /// starts expanded.
    /// </summary>
    private void ToggleVendorNavCollapsed()
    {
        IsVendorNavCollapsed = !IsVendorNavCollapsed;
    }

    /// <summary>
    /// Mirror of ToggleMobileNav: opening the More menu closes the sidebar.
    /// </summary>
    private void ToggleMobileMoreMenu()
    {
        IsMobileMoreMenuOpen = !IsMobileMoreMenuOpen;
        if (IsMobileMoreMenuOpen)
        {
            IsMobileNavOpen = false;
        }
    }

    /// <summary>
    /// Passed to VendorNavMenu as its OnNavigate callback; it closes both mobile menus when a nav
    /// link is used.
    /// </summary>
    private Task HandleVendorNavNavigate()
    {
        CloseMobileNav();
        CloseMobileMoreMenu();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns a Task so it can serve both as an EventCallback handler and as a direct call from
    /// HandleVendorNavNavigate.
    /// </summary>
    private Task CloseMobileMoreMenu()
    {
        IsMobileMoreMenuOpen = false;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Only the More menu is closed by content clicks; the mobile sidebar is closed by its overlay,
    /// its close button, or navigation.
    /// </summary>
    private void HandleContentClick()
    {
        if (IsMobileMoreMenuOpen)
        {
            IsMobileMoreMenuOpen = false;
        }
    }

    /// <summary>
    /// In the branded portal, support goes to the market's inquiry email when it has one.
    /// </summary>
    private async Task LoadSupportHrefAsync()
    {
        // Resetting first means that leaving the branded portal, or a workspace with no email,
        // falls back to "/support" rather than keeping a previous mailto.
        SupportHref = "/support";
        if (!IsPublicBrandedPortal || _vendorCtx == null)
            return;

        // On any failure the catch leaves the "/support" value that was just set.
        try
        {
            await using var db = await DbFactory.CreateDbContextAsync(_cts.Token);
            // Reads only the inquiry email column for the vendor's workspace; a missing workspace
            // row gives null.
            var email = await db.Workspaces.AsNoTracking()
                .Where(x => x.Id == _vendorCtx.WorkspaceId)
                .Select(x => x.PublicInquiryEmail)
                .FirstOrDefaultAsync(_cts.Token);

            // A null, empty or whitespace-only email keeps "/support"; otherwise, for an email
            // "x@y" the link becomes "mailto:x@y".
            if (!string.IsNullOrWhiteSpace(email))
                SupportHref = $"mailto:{email}";
        }
        catch
        {
        }
    }

    /// <summary>
    /// Marks the request as branded by domain when the host of the current URL resolves to the same
    /// workspace the vendor belongs to. Example: host resolves to workspace A and the vendor is in
    /// A gives true; vendor in B, or an unresolved host, gives false.
    /// </summary>
    private async Task LoadPublicPortalContextAsync()
    {
        // Reset before the lookup so a failed or mismatched resolution never keeps a previous true
        // value.
        IsResolvedPublicWorkspace = false;

        try
        {
            // Only the host name is passed to the resolver; the port, path and query are not.
            var publicCtx = await PublicResolver.ResolveAsync(
                Nav.ToAbsoluteUri(Nav.Uri).Host);

            // The pattern fails when publicCtx is null or its WorkspaceId has no value, and the
            // comparison fails when _vendorCtx is null, so each of these cases yields false.
            IsResolvedPublicWorkspace =
                publicCtx?.WorkspaceId is Guid workspaceId &&
                _vendorCtx?.WorkspaceId == workspaceId;
        }
        catch
        {
            IsResolvedPublicWorkspace = false;
        }
    }

    /// <summary>
    /// Example: Nav.Uri ".../vendor/products/42?tab=1" gives "vendor/products/42?tab=1", then
    /// "/vendor/products/42", which is not an exact key, so the products prefix rule sets
    /// "Products". Exact keys win over prefixes, and anything unmatched gets the generic portal
    /// title.
    /// </summary>
    private void UpdatePageMeta()
    {
        // The base-relative path has no leading slash; trimming slashes and adding one produces
        // the "/..." form used as PageMeta keys.
        var path = "/" + Nav.ToBaseRelativePath(Nav.Uri).Trim('/');
        // Removes the query string and fragment so "?workspaceId=..." and "#..." do not stop an
        // exact match.
        path = path.Split('?', '#')[0];

        // The app root becomes "/vendor", so it gets the Dashboard title.
        if (string.IsNullOrWhiteSpace(path) || path == "/")
            path = "/vendor";

        if (PageMeta.TryGetValue(path, out var meta))
        {
            PageTitle = meta.Title;
            PageSubtitle = meta.Subtitle;
            return;
        }

        // The prefix rules give detail pages such as "/vendor/products/{id}" their section's
        // title; "/vendor/products/new" never reaches here because it is an exact key.
        if (path.StartsWith("/vendor/products/", StringComparison.OrdinalIgnoreCase))
        {
            PageTitle = "Products";
            PageSubtitle = "Manage your product list, pricing, barcodes, and inventory details.";
            return;
        }

        if (path.StartsWith("/vendor/locations/", StringComparison.OrdinalIgnoreCase))
        {
            PageTitle = "Locations";
            PageSubtitle = "View your assigned booths, shelves, spaces, and location details.";
            return;
        }

        if (path.StartsWith("/vendor/sales/", StringComparison.OrdinalIgnoreCase))
        {
            PageTitle = "Sales";
            PageSubtitle = "Review your recent sales, receipt details, and transaction activity.";
            return;
        }

        if (path.StartsWith("/vendor/account/", StringComparison.OrdinalIgnoreCase))
        {
            PageTitle = "Account";
            PageSubtitle = "Manage your vendor account details, sign-in settings, and access information.";
            return;
        }

        // This prefix has no trailing slash, so "/vendor/pos" and paths below it, such as
        // "/vendor/pos/...", all get the POS title.
        if (path.StartsWith("/vendor/pos", StringComparison.OrdinalIgnoreCase))
        {
            PageTitle = "POS";
            PageSubtitle = "Scan, sell, and manage checkout for your vendor inventory.";
            return;
        }

        // Fallback for vendor paths with no exact key or prefix rule, for example sub-pages of
        // profile, website, analytics, events or payouts.
        PageTitle = "Vendor Portal";
        PageSubtitle = "Manage your products, locations, sales, and account details.";
    }

    /// <summary>
    /// Removes both event subscriptions so the services no longer call into this component, then
    /// cancels any database queries still running through _cts.
    /// </summary>
    public void Dispose()
    {
        LoadingState.OnChange -= HandleLoadingChanged;
        Nav.LocationChanged -= OnLocationChanged;

        try
        {
            // Cancel runs before Dispose so pending queries see cancellation; the empty catch
            // ignores exceptions such as ObjectDisposedException if the source was already
            // disposed.
            _cts.Cancel();
            _cts.Dispose();
        }
        catch { }
    }

    /// <summary>
    /// Gives the loading overlay a branded variant class only in the public portal.
    /// </summary>
    private string LoadingCssClass =>
        IsPublicBrandedPortal
            ? "st-loading-public"
            : "";

    /// <summary>
    /// A case-insensitive substring check anywhere in the relative URL, query included; the value
    /// is neither parsed nor compared with the vendor's workspace.
    /// </summary>
    private bool HasWorkspaceIdInUrl =>
        Nav.ToBaseRelativePath(Nav.Uri).Contains("workspaceId=", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Set only by LoadPublicPortalContextAsync, and reset to false at the start of each call.
    /// </summary>
    private bool IsResolvedPublicWorkspace { get; set; }

    /// <summary>
    /// Recomputed on every read. Branded mode needs a vendor context and either a workspaceId
    /// marker in the URL or a host that resolved to the vendor's own workspace.
    /// </summary>
    private bool IsPublicBrandedPortal =>
        _vendorCtx != null && (HasWorkspaceIdInUrl || IsResolvedPublicWorkspace);

    /// <summary>
    /// Gives VendorNavMenu the workspace id only in branded mode, and null otherwise.
    /// </summary>
    private Guid? WorkspaceIdForLinks =>
        IsPublicBrandedPortal ? _vendorCtx?.WorkspaceId : null;

    /// <summary>
    /// Example: "/vendor/pos" becomes "/vendor/pos?workspaceId={id}", and "/vendor/x?a=1" becomes
    /// "/vendor/x?a=1&amp;workspaceId={id}". The Guid uses its default hyphenated format, and
    /// outside branded mode the URL is returned unchanged.
    /// </summary>
    private string WithWorkspace(string url)
    {
        if (!IsPublicBrandedPortal || _vendorCtx == null)
            return url;

        var joiner = url.Contains('?') ? "&" : "?";
        return $"{url}{joiner}workspaceId={_vendorCtx.WorkspaceId}";
    }

    /// <summary>
    /// Unscoped CSS for the topbar: the yellow POS call-to-action with its hover and .disabled
    /// states, and overrides that stop topbar links and buttons from shifting on hover by forcing
    /// transform, translate and vertical margins to none.
    /// </summary>
    private const string TopbarStyles = """
<style>
    .st-vendor-topbar-cta {
        display: inline-flex;
        align-items: center;
        justify-content: center;
        padding: .6rem .95rem;
        border-radius: 12px;
        font-weight: 800;
        color: #2a1a00;
        text-decoration: none;
        border: 1px solid rgba(255, 193, 7, .38);
        background: #fbbf24;
        box-shadow: none;
        transition: all .15s ease;
    }

        .st-vendor-topbar-cta:hover {
            transform: none;
            background: #f59e0b;
            box-shadow: none;
            color: #1a1200;
        }

        .st-vendor-topbar-cta.disabled {
            opacity: .55;
            pointer-events: none;
        }

        .st-vendor-topbar-cta,
        .st-vendor-topbar-cta:hover {
            transform: none !important;
        }

    .st-vendor-topbar-more-link,
    .st-vendor-topbar-more-link:hover,
    .st-vendor-topbar-more-link:focus,
    .st-vendor-topbar-more-link:active {
        transform: none !important;
    }

    .st-vendor-topbar-more-menu .st-vendor-topbar-more-link,
    .st-vendor-topbar-more-menu .st-vendor-topbar-more-link:hover,
    .st-vendor-topbar-more-menu .st-vendor-topbar-more-link:focus,
    .st-vendor-topbar-more-menu .st-vendor-topbar-more-link:active,
    .st-vendor-topbar-more-menu .st-vendor-topbar-more-link:hover i,
    .st-vendor-topbar-more-menu .st-vendor-topbar-more-link:hover span {
        transform: none !important;
        translate: none !important;
    }

    .st-vendor-topbar-more-menu .st-vendor-topbar-more-link {
        transition: background-color .15s ease, border-color .15s ease, color .15s ease, box-shadow .15s ease !important;
    }

    .st-vendor-topbar a,
    .st-vendor-topbar button,
    .st-vendor-topbar-more-menu a,
    .st-vendor-topbar-more-menu button,
    .st-vendor-topbar-more-link,
    .st-vendor-topbar-more-link *,
    .st-vendor-topbar-more-btn,
    .st-vendor-topbar-more-btn *,
    .st-vendor-topbar-link,
    .st-vendor-topbar-link * {
        transform: none !important;
        translate: none !important;
        top: auto !important;
        margin-top: 0 !important;
        margin-bottom: 0 !important;
        box-sizing: border-box;
    }

    .st-vendor-topbar-more-link,
    .st-vendor-topbar-link,
    .st-vendor-topbar-more-btn {
        border: 1px solid transparent !important;
        transition: background-color .15s ease, border-color .15s ease, color .15s ease, box-shadow .15s ease !important;
    }

        .st-vendor-topbar-more-link:hover,
        .st-vendor-topbar-link:hover,
        .st-vendor-topbar-more-btn:hover {
            transform: none !important;
            translate: none !important;
            margin-top: 0 !important;
            margin-bottom: 0 !important;
        }
</style>
""";

    /// <summary>
    /// Light theme for the branded portal. Most rules are scoped to .st-vendor-shell-public and use
    /// !important to override page-level colors for text, cards, tables, inputs, buttons, tabs,
    /// badges, empty states and modals. The POS call-to-action, the no-movement rules, and the
    /// removal of shadows and filters under .st-vendor-shell are unscoped and apply in both modes.
    /// </summary>
    private const string PublicThemeStyles = """
<style>
    /* =========================================================
       Public-Branded Vendor Portal Theme
       Scope: .st-vendor-shell-public
       ========================================================= */

    .st-vendor-shell-public {
        background: #f8fafc !important;
        color: #0f172a !important;
    }

        .st-vendor-shell-public .st-vendor-main,
        .st-vendor-shell-public .st-vendor-content {
            background: transparent !important;
        }

        .st-vendor-shell-public .st-vendor-sidebar {
            background: rgba(255,255,255,.96) !important;
            border-right: 1px solid rgba(148,163,184,.22) !important;
            box-shadow: none !important;
        }

        .st-vendor-shell-public .st-vendor-topbar {
            background: rgba(255,255,255,.94) !important;
            border-bottom: 1px solid rgba(148,163,184,.22) !important;
            box-shadow: none !important;
        }

        .st-vendor-shell-public .st-vendor-topbar-kicker {
            color: #2563eb !important;
        }

        .st-vendor-shell-public .st-vendor-topbar-title,
        .st-vendor-shell-public .st-vendor-page-title {
            color: #0f172a !important;
        }

        .st-vendor-shell-public .st-vendor-topbar-subtitle,
        .st-vendor-shell-public .st-vendor-page-subtitle {
            color: #475569 !important;
        }

        .st-vendor-shell-public .st-vendor-topbar-link {
            color: #0f172a !important;
            background: #ffffff !important;
            border: 1px solid rgba(148,163,184,.28) !important;
        }

            .st-vendor-shell-public .st-vendor-topbar-link:hover {
                background: rgba(37,99,235,.08) !important;
                color: #0f172a !important;
            }

        /* =========================================================
       Inner Page Wrapper
       ========================================================= */

        .st-vendor-shell-public .st-vendor-page,
        .st-vendor-shell-public .st-vendor-content {
            color: #0f172a !important;
        }

        .st-vendor-shell-public .st-vendor-page-head {
            margin-bottom: 16px;
        }

        .st-vendor-shell-public .st-vendor-page-body {
            color: #0f172a !important;
        }

        /* =========================================================
       Text
       ========================================================= */

        .st-vendor-shell-public .st-vendor-content h1,
        .st-vendor-shell-public .st-vendor-content h2,
        .st-vendor-shell-public .st-vendor-content h3,
        .st-vendor-shell-public .st-vendor-content h4,
        .st-vendor-shell-public .st-vendor-content h5,
        .st-vendor-shell-public .st-vendor-content h6,
        .st-vendor-shell-public .st-vendor-content strong,
        .st-vendor-shell-public .st-vendor-content .fw-bold,
        .st-vendor-shell-public .st-vendor-content .fw-semibold,
        .st-vendor-shell-public .st-vendor-content .st-title,
        .st-vendor-shell-public .st-vendor-content .pg-title,
        .st-vendor-shell-public .st-vendor-content .pg-section-title,
        .st-vendor-shell-public .st-vendor-content .st-section-title,
        .st-vendor-shell-public .st-vendor-content .st-product-name,
        .st-vendor-shell-public .st-vendor-content .vp-sales-main,
        .st-vendor-shell-public .st-vendor-content .vp-sales-strong,
        .st-vendor-shell-public .st-vendor-content .vp-sales-stat-value,
        .st-vendor-shell-public .st-vendor-content .vp-stat-value,
        .st-vendor-shell-public .st-vendor-content .vp-selected-value,
        .st-vendor-shell-public .st-vendor-content .vp-location-kv strong,
        .st-vendor-shell-public .st-vendor-content .rc-metric-value,
        .st-vendor-shell-public .st-vendor-content .rc-receipt-stage-title,
        .st-vendor-shell-public .st-vendor-content .receipt-header,
        .st-vendor-shell-public .st-vendor-content .receipt-item,
        .st-vendor-shell-public .st-vendor-content .receipt-money,
        .st-vendor-shell-public .st-vendor-content .receipt-total-row {
            color: #0f172a !important;
        }

        .st-vendor-shell-public .st-vendor-content .st-muted,
        .st-vendor-shell-public .st-vendor-content .st-help,
        .st-vendor-shell-public .st-vendor-content .text-muted,
        .st-vendor-shell-public .st-vendor-content .pg-sub,
        .st-vendor-shell-public .st-vendor-content .st-inline-muted,
        .st-vendor-shell-public .st-vendor-content .st-product-desc,
        .st-vendor-shell-public .st-vendor-content .st-barcode-text,
        .st-vendor-shell-public .st-vendor-content .vp-sales-sub,
        .st-vendor-shell-public .st-vendor-content .vp-sales-muted,
        .st-vendor-shell-public .st-vendor-content .vp-sales-stat-sub,
        .st-vendor-shell-public .st-vendor-content .vp-stat-help,
        .st-vendor-shell-public .st-vendor-content .vp-map-subtitle,
        .st-vendor-shell-public .st-vendor-content .vp-selected-subtitle,
        .st-vendor-shell-public .st-vendor-content .vp-request-subtitle,
        .st-vendor-shell-public .st-vendor-content .vp-location-subtitle,
        .st-vendor-shell-public .st-vendor-content .vp-location-section-subtitle,
        .st-vendor-shell-public .st-vendor-content .vp-location-notes-text,
        .st-vendor-shell-public .st-vendor-content .vp-request-hint,
        .st-vendor-shell-public .st-vendor-content .receipt-sub,
        .st-vendor-shell-public .st-vendor-content .receipt-qty,
        .st-vendor-shell-public .st-vendor-content .receipt-line-meta,
        .st-vendor-shell-public .st-vendor-content .receipt-footer,
        .st-vendor-shell-public .st-vendor-content .rc-metric-label,
        .st-vendor-shell-public .st-vendor-content .rc-receipt-stage-sub {
            color: #475569 !important;
        }

        .st-vendor-shell-public .st-vendor-content .st-label,
        .st-vendor-shell-public .st-vendor-content label,
        .st-vendor-shell-public .st-vendor-content .vp-sales-stat-label,
        .st-vendor-shell-public .st-vendor-content .vp-stat-label,
        .st-vendor-shell-public .st-vendor-content .vp-selected-label,
        .st-vendor-shell-public .st-vendor-content .vp-request-label,
        .st-vendor-shell-public .st-vendor-content .vp-location-notes-label {
            color: #64748b !important;
            font-weight: 850;
        }

        /* =========================================================
       Cards / Panels
       ========================================================= */

        .st-vendor-shell-public .st-vendor-content .st-card,
        .st-vendor-shell-public .st-vendor-content .st-card-strong,
        .st-vendor-shell-public .st-vendor-content .st-section,
        .st-vendor-shell-public .st-vendor-content .vd-panel,
        .st-vendor-shell-public .st-vendor-content .vd-stat,
        .st-vendor-shell-public .st-vendor-content .vp-sales-grid,
        .st-vendor-shell-public .st-vendor-content .vp-sales-sidecard,
        .st-vendor-shell-public .st-vendor-content .vp-map-card,
        .st-vendor-shell-public .st-vendor-content .vp-location-card,
        .st-vendor-shell-public .st-vendor-content .vp-selected-card,
        .st-vendor-shell-public .st-vendor-content .vp-request-card,
        .st-vendor-shell-public .st-vendor-content .vp-stat-card,
        .st-vendor-shell-public .st-vendor-content .vp-location-summary-card,
        .st-vendor-shell-public .st-vendor-content .rc-metric-card,
        .st-vendor-shell-public .st-vendor-content .rc-receipt-stage,
        .st-vendor-shell-public .st-vendor-content .receipt-box,
        .st-vendor-shell-public .st-vendor-content .st-csvhelp {
            background: #ffffff !important;
            color: #0f172a !important;
            border: 1px solid rgba(148,163,184,.26) !important;
            box-shadow: none !important;
        }

        /* Store bar */
        .st-vendor-shell-public .st-vendor-content .st-vendor-storebar {
            background: #ffffff !important;
            border: 1px solid rgba(148,163,184,.26) !important;
            box-shadow: none !important;
        }

        .st-vendor-shell-public .st-vendor-content .st-vendor-storebar-kicker {
            color: #2563eb !important;
        }

        .st-vendor-shell-public .st-vendor-content .st-vendor-storebar-name {
            color: #0f172a !important;
        }

        /* =========================================================
       Tables
       ========================================================= */

        .st-vendor-shell-public .st-vendor-content table,
        .st-vendor-shell-public .st-vendor-content .table,
        .st-vendor-shell-public .st-vendor-content .st-table,
        .st-vendor-shell-public .st-vendor-content .vp-sales-table {
            background: #ffffff !important;
            color: #0f172a !important;
            --bs-table-bg: #ffffff !important;
            --bs-table-color: #0f172a !important;
            --bs-table-border-color: #e2e8f0 !important;
            --bs-table-striped-bg: #f8fafc !important;
            --bs-table-hover-bg: rgba(37,99,235,.045) !important;
        }

            .st-vendor-shell-public .st-vendor-content table thead th,
            .st-vendor-shell-public .st-vendor-content .table thead th,
            .st-vendor-shell-public .st-vendor-content .st-table thead th,
            .st-vendor-shell-public .st-vendor-content .vp-sales-table thead th {
                background: #f1f5f9 !important;
                color: #334155 !important;
                border-bottom: 1px solid rgba(148,163,184,.32) !important;
                font-weight: 950 !important;
            }

            .st-vendor-shell-public .st-vendor-content table tbody td,
            .st-vendor-shell-public .st-vendor-content .table tbody td,
            .st-vendor-shell-public .st-vendor-content .st-table tbody td,
            .st-vendor-shell-public .st-vendor-content .vp-sales-table tbody td {
                color: #0f172a !important;
                border-color: #e2e8f0 !important;
            }

        .st-vendor-shell-public .st-vendor-content tbody tr:hover td {
            background: rgba(37,99,235,.045) !important;
        }

        /* =========================================================
       Inputs
       ========================================================= */

        .st-vendor-shell-public .st-vendor-content input:not([type="checkbox"]):not([type="radio"]),
        .st-vendor-shell-public .st-vendor-content select,
        .st-vendor-shell-public .st-vendor-content textarea,
        .st-vendor-shell-public .st-vendor-content .st-input,
        .st-vendor-shell-public .st-vendor-content .st-select,
        .st-vendor-shell-public .st-vendor-content .form-control,
        .st-vendor-shell-public .st-vendor-content .form-select,
        .st-vendor-shell-public .st-vendor-content .vp-request-input,
        .st-vendor-shell-public .st-vendor-content .vp-request-textarea {
            color: #0f172a !important;
            -webkit-text-fill-color: #0f172a !important;
            background: #ffffff !important;
            border: 1px solid rgba(148,163,184,.36) !important;
        }

            .st-vendor-shell-public .st-vendor-content input:not([type="checkbox"]):not([type="radio"])::placeholder,
            .st-vendor-shell-public .st-vendor-content textarea::placeholder,
            .st-vendor-shell-public .st-vendor-content .form-control::placeholder {
                color: #64748b !important;
                -webkit-text-fill-color: #64748b !important;
            }

        .st-vendor-shell-public .st-vendor-content input[type="checkbox"],
        .st-vendor-shell-public .st-vendor-content input[type="radio"],
        .st-vendor-shell-public .st-vendor-content .form-check-input {
            width: 1.05rem;
            height: 1.05rem;
            flex: 0 0 auto;
            border: 1px solid #94a3b8 !important;
            background-color: #ffffff !important;
            color: initial !important;
            -webkit-text-fill-color: initial !important;
            opacity: 1 !important;
            cursor: pointer;
        }

        .st-vendor-shell-public .st-vendor-content input[type="checkbox"]:checked,
        .st-vendor-shell-public .st-vendor-content input[type="radio"]:checked,
        .st-vendor-shell-public .st-vendor-content .form-check-input:checked {
            background-color: #2563eb !important;
            border-color: #2563eb !important;
        }

            .st-vendor-shell-public .st-vendor-content select option,
            .st-vendor-shell-public .st-vendor-content .form-select option,
            .st-vendor-shell-public .st-vendor-content .st-select option {
                background: #ffffff;
                color: #0f172a;
            }

        /* =========================================================
       Buttons
       ========================================================= */

        .st-vendor-shell-public .st-vendor-content .st-btn,
        .st-vendor-shell-public .st-vendor-content a.st-btn,
        .st-vendor-shell-public .st-vendor-content button.st-btn {
            color: #0f172a !important;
            background: #ffffff !important;
            border: 1px solid rgba(148,163,184,.38) !important;
            box-shadow: none !important;
            transform: none !important;
        }

            .st-vendor-shell-public .st-vendor-content .st-btn:hover,
            .st-vendor-shell-public .st-vendor-content a.st-btn:hover,
            .st-vendor-shell-public .st-vendor-content button.st-btn:hover {
                color: #0f172a !important;
                background: rgba(37,99,235,.08) !important;
                border-color: rgba(37,99,235,.34) !important;
                transform: none !important;
            }

        .st-vendor-shell-public .st-vendor-content .st-btn-primary,
        .st-vendor-shell-public .st-vendor-content button.st-btn-primary,
        .st-vendor-shell-public .st-vendor-content a.st-btn-primary {
            color: #ffffff !important;
            background: #2563eb !important;
            border-color: #2563eb !important;
            box-shadow: none !important;
        }

            .st-vendor-shell-public .st-vendor-content .st-btn-primary *,
            .st-vendor-shell-public .st-vendor-content button.st-btn-primary *,
            .st-vendor-shell-public .st-vendor-content a.st-btn-primary * {
                color: #ffffff !important;
            }

        .st-vendor-shell-public .st-vendor-content .st-btn:disabled,
        .st-vendor-shell-public .st-vendor-content button:disabled {
            opacity: .62 !important;
            color: #64748b !important;
            background: #f1f5f9 !important;
            border-color: #cbd5e1 !important;
        }

        .st-vendor-shell-public .st-vendor-content .st-icon-btn {
            background: #ffffff !important;
            color: #0f172a !important;
            border: 1px solid rgba(148,163,184,.32) !important;
        }

            .st-vendor-shell-public .st-vendor-content .st-icon-btn *,
            .st-vendor-shell-public .st-vendor-content .st-icon-btn i {
                color: #0f172a !important;
            }

    /* POS topbar CTA stays yellow */
    .st-vendor-topbar-cta {
        display: inline-flex;
        align-items: center;
        justify-content: center;
        padding: .6rem .95rem;
        border-radius: 12px;
        font-weight: 800;
        color: #2a1a00 !important;
        text-decoration: none;
        border: 1px solid rgba(255,193,7,.38);
        background: #fbbf24;
        box-shadow: none;
        transform: none !important;
    }

        .st-vendor-topbar-cta:hover {
            background: #f59e0b;
            color: #1a1200 !important;
            transform: none !important;
        }

    /* =========================================================
       Tabs
       ========================================================= */

    .st-vendor-shell-public .st-tabs {
        display: inline-flex;
        gap: 6px;
        padding: 6px;
        border-radius: 14px;
        background: #ffffff;
        border: 1px solid rgba(148,163,184,.28);
    }

    .st-vendor-shell-public .st-tab {
        appearance: none;
        border: 1px solid transparent;
        background: transparent;
        color: #475569 !important;
        font-weight: 900;
        font-size: .9rem;
        padding: .55rem .9rem;
        border-radius: 10px;
        cursor: pointer;
        transition: background-color .15s ease, border-color .15s ease, color .15s ease;
    }

        .st-vendor-shell-public .st-tab:hover {
            background: rgba(37,99,235,.08);
            color: #0f172a !important;
        }

        .st-vendor-shell-public .st-tab.active {
            background: #2563eb !important;
            color: #ffffff !important;
            border-color: #2563eb !important;
        }

    /* =========================================================
       Badges / Pills / Chips
       ========================================================= */

    .st-vendor-shell-public .st-vendor-content .st-badge,
    .st-vendor-shell-public .st-vendor-content .vd-badge,
    .st-vendor-shell-public .st-vendor-content .rc-tag,
    .st-vendor-shell-public .st-vendor-content .st-filter-summary-inner,
    .st-vendor-shell-public .st-vendor-content .st-vendor-storebar-pill,
    .st-vendor-shell-public .st-vendor-content .st-vendor-storebar-badge,
    .st-vendor-shell-public .st-vendor-content .vp-map-chip,
    .st-vendor-shell-public .st-vendor-content .vp-legend-chip,
    .st-vendor-shell-public .st-vendor-content .vp-location-code,
    .st-vendor-shell-public .st-vendor-content .vp-sales-payment,
    .st-vendor-shell-public .st-vendor-content .vp-location-summary-row,
    .st-vendor-shell-public .st-vendor-content .vp-selected-item {
        color: #0f172a !important;
        background: #f8fafc !important;
        border: 1px solid rgba(148,163,184,.28) !important;
    }

    .st-vendor-shell-public .st-vendor-content .st-badge-ok,
    .st-vendor-shell-public .st-vendor-content .vd-badge-active,
    .st-vendor-shell-public .st-vendor-content .vp-location-status.available,
    .st-vendor-shell-public .st-vendor-content .vp-location-status.assigned {
        color: #14532d !important;
        background: rgba(34,197,94,.14) !important;
        border-color: rgba(34,197,94,.28) !important;
    }

    .st-vendor-shell-public .st-vendor-content .st-badge-warn,
    .st-vendor-shell-public .st-vendor-content .vp-location-status.reserved {
        color: #78350f !important;
        background: rgba(245,158,11,.16) !important;
        border-color: rgba(245,158,11,.28) !important;
    }

    .st-vendor-shell-public .st-vendor-content .st-badge-danger,
    .st-vendor-shell-public .st-vendor-content .vp-location-status.occupied {
        color: #7f1d1d !important;
        background: rgba(239,68,68,.14) !important;
        border-color: rgba(239,68,68,.28) !important;
    }

    /* =========================================================
       Empty / Alert States
       ========================================================= */

    .st-vendor-shell-public .st-vendor-content .st-empty,
    .st-vendor-shell-public .st-vendor-content .vd-empty,
    .st-vendor-shell-public .st-vendor-content .vp-sales-empty,
    .st-vendor-shell-public .st-vendor-content .vp-locations-empty,
    .st-vendor-shell-public .st-vendor-content .st-vendor-empty,
    .st-vendor-shell-public .st-vendor-content .vp-selected-empty {
        color: #475569 !important;
        background: #ffffff !important;
        border: 1px dashed rgba(148,163,184,.34) !important;
    }

    .st-vendor-shell-public .st-vendor-content .st-error,
    .st-vendor-shell-public .st-vendor-content .vd-alert.bad {
        color: #7f1d1d !important;
        background: rgba(239,68,68,.10) !important;
        border: 1px solid rgba(239,68,68,.28) !important;
    }

    /* =========================================================
       Modals
       ========================================================= */

    .st-vendor-shell-public .st-modal {
        background: #ffffff !important;
        color: #0f172a !important;
        border: 1px solid rgba(148,163,184,.24) !important;
    }

    .st-vendor-shell-public .st-modal-title {
        color: #0f172a !important;
    }

    .st-vendor-shell-public .st-modal-subtitle {
        color: #475569 !important;
    }

    .st-vendor-shell-public .st-modal-header,
    .st-vendor-shell-public .st-modal-footer,
    .st-vendor-shell-public .st-product-editor-footer {
        background: #ffffff !important;
        border-color: rgba(148,163,184,.22) !important;
    }

   
    /* =========================================================
       No hover movement in vendor shell
       ========================================================= */

    .st-vendor-topbar a,
    .st-vendor-topbar button,
    .st-vendor-topbar-more-menu a,
    .st-vendor-topbar-more-menu button,
    .st-vendor-topbar-more-link,
    .st-vendor-topbar-more-link *,
    .st-vendor-topbar-more-btn,
    .st-vendor-topbar-more-btn *,
    .st-vendor-topbar-link,
    .st-vendor-topbar-link * {
        transform: none !important;
        translate: none !important;
        top: auto !important;
        margin-top: 0 !important;
        margin-bottom: 0 !important;
        box-sizing: border-box;
    }

    .st-vendor-topbar-more-link,
    .st-vendor-topbar-link,
    .st-vendor-topbar-more-btn {
        transition: background-color .15s ease, border-color .15s ease, color .15s ease, box-shadow .15s ease !important;
    }

    .st-vendor-shell *,
    .st-vendor-shell *::before,
    .st-vendor-shell *::after {
        box-shadow: none !important;
        text-shadow: none !important;
        filter: none !important;
        backdrop-filter: none !important;
    }

</style>
""";
}
