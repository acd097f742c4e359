/*
 * Renders the vendor portal's side navigation by building the Blazor render tree by hand: a style
 * block, a brand header, a workspace card, four collapsible link sections and a footer. On
 * initialization, and again whenever parameters arrive with a WorkspaceId, LoadVendorContextAsync
 * copies the current vendor context, the newest workspace settings row and the billing
 * entitlements into private fields that the render helpers read. Those fields decide whether the
 * POS link appears and whether Analytics and Events show a lock badge. When a WorkspaceId is set
 * and the current URL already holds a workspaceId query value, the menu switches to a branded look
 * and every link it builds keeps that query value. Section buttons flip private flags, and a click
 * on any link or on the brand raises OnNavigate to the parent.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Dorderex.Core.Payments;
using Dorderex.Core.Services;
using Dorderex.Data;
using Dorderex.UI.Services;

namespace Dorderex.UI.Layout.Vendor;

/// <summary>
/// Written as a plain ComponentBase rather than through Razor markup, so every element, attribute
/// and child component is emitted by explicit builder calls. The sequence numbers in
/// BuildRenderTree must stay constant for each call site so that Blazor's diffing can match
/// elements across renders.
/// </summary>
public class VendorNavMenu : ComponentBase
{
    /// <summary>
    /// Emitted as raw markup at the top of every render. The rules under .st-vendor-nav-public only
    /// take effect when the root div carries that class, which happens in branded mode. Link rules
    /// match on an href substring, so they still apply after WithWorkspace appends a query string;
    /// for example "/vendor/pos?workspaceId=..." still matches [href*="/vendor/pos"].
    /// </summary>
    private const string NavStyles = """
    <style>
        /* POS = blue by default (stands out) */
        .st-vendor-nav-link[href*="/vendor/pos"] {
            color: #49a1ff;
            font-weight: 600;
        }

            .st-vendor-nav-link[href*="/vendor/pos"] i {
                color: #49a1ff;
            }

            .st-vendor-nav-link[href*="/vendor/pos"]:hover {
                background: rgba(34,197,94,.14);
                color: #22c55e;
            }

                .st-vendor-nav-link[href*="/vendor/pos"]:hover i {
                    color: #22c55e;
                }

            .st-vendor-nav-link[href*="/vendor/pos"].active {
                color: inherit;
                background: var(--st-nav-active-bg);
            }

        /* Public-site branded vendor portal mode */
        .st-vendor-brand-public {
            display: flex;
            align-items: center;
            gap: .75rem;
            width: 100%;
            text-decoration: none;
            color: inherit;
        }

            .st-vendor-brand-public:hover {
                text-decoration: none;
                color: inherit;
            }

        .st-vendor-public-logo {
            width: 42px;
            height: 42px;
            border-radius: 12px;
            object-fit: cover;
            border: 1px solid rgba(148, 163, 184, .28);
            background: rgba(255,255,255,.75);
            box-shadow: none;
            flex: 0 0 auto;
        }

        .st-vendor-public-logo-mark {
            width: 42px;
            height: 42px;
            border-radius: 12px;
            display: inline-flex;
            align-items: center;
            justify-content: center;
            font-weight: 950;
            letter-spacing: .02em;
            color: #ffffff;
            background: #2563eb;
            border: 1px solid rgba(255,255,255,.22);
            box-shadow: none;
            flex: 0 0 auto;
        }

        .st-vendor-public-brand-text {
            min-width: 0;
            display: flex;
            flex-direction: column;
            gap: 2px;
            line-height: 1.1;
        }

        .st-vendor-public-brand-name {
            color: #0f172a;
            font-size: .95rem;
            font-weight: 950;
            white-space: nowrap;
            overflow: hidden;
            text-overflow: ellipsis;
            max-width: 178px;
        }

        .st-vendor-public-brand-sub {
            color: rgba(71, 85, 105, .92);
            font-size: .73rem;
            font-weight: 850;
            letter-spacing: .06em;
            text-transform: uppercase;
        }

        .st-vendor-powered {
            display: flex;
            align-items: center;
            gap: 9px;
            margin: .9rem .15rem 0;
            padding: .72rem .82rem;
            border-radius: 14px;
            border: 1px solid rgba(148, 163, 184, .16);
            background: rgba(15, 23, 42, .28);
            color: rgba(226, 232, 240, .74);
            font-size: .76rem;
            font-weight: 850;
        }

            .st-vendor-powered i {
                color: #7fb3ff;
                font-size: .95rem;
            }

            .st-vendor-powered strong {
                display: block;
                color: rgba(248, 250, 252, .90);
                font-size: .78rem;
                line-height: 1.15;
            }

            .st-vendor-powered span {
                display: block;
                color: inherit;
                line-height: 1.2;
            }

        .st-vendor-nav-public .st-vendor-workspace-card {
            background: rgba(248, 250, 252, .95);
            border: 1px solid rgba(148, 163, 184, .20);
            box-shadow: none;
        }

        .st-vendor-nav-public .st-vendor-workspace-label {
            color: rgba(71, 85, 105, .74);
        }

        .st-vendor-nav-public .st-vendor-workspace-name {
            color: #0f172a;
        }

        .st-vendor-nav-public .st-vendor-workspace-vendor {
            color: rgba(51, 65, 85, .88);
        }

        .st-vendor-nav-public .st-vendor-nav-link {
            color: rgba(30, 41, 59, .90);
        }

            .st-vendor-nav-public .st-vendor-nav-link i {
                color: rgba(37, 99, 235, .90);
            }

            .st-vendor-nav-public .st-vendor-nav-link:hover {
                background: rgba(37, 99, 235, .08);
                color: #0f172a;
            }

            .st-vendor-nav-public .st-vendor-nav-link.active {
                background: rgba(37, 99, 235, .12);
                color: #0f172a;
                border-color: rgba(37, 99, 235, .20);
            }

        .st-vendor-nav-public .st-vendor-powered {
            background: rgba(248, 250, 252, .95);
            border-color: rgba(148, 163, 184, .22);
            color: rgba(71, 85, 105, .80);
        }

            .st-vendor-nav-public .st-vendor-powered strong {
                color: #0f172a;
            }

        .st-vendor-nav-link.locked {
            opacity: .74;
        }

        .st-vendor-nav-lock {
            margin-left: auto;
            display: inline-flex;
            align-items: center;
            gap: 4px;
            padding: .16rem .38rem;
            border-radius: 999px;
            font-size: .66rem;
            font-weight: 950;
            letter-spacing: .04em;
            text-transform: uppercase;
            color: rgba(234, 242, 255, .74);
            background: rgba(255, 255, 255, .06);
            border: 1px solid rgba(255, 255, 255, .10);
        }

        .st-vendor-nav-public .st-vendor-nav-lock {
            color: #475569;
            background: #f8fafc;
            border-color: #e2e8f0;
        }

        .st-vendor-nav-section {
            width: 100%;
            border: 0;
            background: transparent;
            display: flex;
            align-items: center;
            justify-content: space-between;
            gap: .75rem;
            padding: 12px 10px 6px;
            margin: 0;
            color: rgba(148, 163, 184, .82);
            font-size: .68rem;
            font-weight: 950;
            letter-spacing: .08em;
            text-transform: uppercase;
            cursor: pointer;
        }

        .st-vendor-nav-section:hover {
            color: rgba(234, 242, 255, .94);
        }

        .st-vendor-nav-section i {
            font-size: .76rem;
            opacity: .86;
        }

        .st-vendor-nav-public .st-vendor-nav-section {
            color: rgba(71, 85, 105, .72);
        }

        .st-vendor-nav-public .st-vendor-nav-section:hover {
            color: #0f172a;
        }

        .st-vendor-nav-link[href*="/vendor/analytics"] i,
        .st-vendor-nav-link[href*="/vendor/events"] i {
            color: #8fbcff;
        }

        .st-vendor-nav-link[href*="/vendor/analytics"]:hover,
        .st-vendor-nav-link[href*="/vendor/events"]:hover {
            background: rgba(72, 124, 255, .14);
            color: #ffffff;
        }

            .st-vendor-nav-link[href*="/vendor/analytics"]:hover i,
            .st-vendor-nav-link[href*="/vendor/events"]:hover i {
                color: #ffffff;
            }

        .st-vendor-nav-public .st-vendor-nav-link[href*="/vendor/analytics"] i,
        .st-vendor-nav-public .st-vendor-nav-link[href*="/vendor/events"] i {
            color: #2563eb;
        }

        .st-vendor-nav-public .st-vendor-nav-link[href*="/vendor/analytics"]:hover,
        .st-vendor-nav-public .st-vendor-nav-link[href*="/vendor/events"]:hover {
            background: rgba(37, 99, 235, .08);
            color: #0f172a;
        }

            .st-vendor-nav-public .st-vendor-nav-link[href*="/vendor/analytics"]:hover i,
            .st-vendor-nav-public .st-vendor-nav-link[href*="/vendor/events"]:hover i {
                color: #1d4ed8;
            }
    </style>
    """;

    /// <summary>
    /// Raised by HandleNavigate on every link and brand click, so the parent can react after a
    /// navigation choice.
    /// </summary>
    [Parameter]
    public EventCallback OnNavigate { get; set; }

    /// <summary>
    /// When true, every section renders its links whatever the state of its open flag.
    /// </summary>
    [Parameter]
    public bool IsCollapsed { get; set; }

    /// <summary>
    /// A parameter, but LoadVendorContextAsync may also assign it from the loaded context when the
    /// URL already names a workspace. The value appended to links is this property, not the query
    /// value in the URL.
    /// </summary>
    [Parameter]
    public Guid? WorkspaceId { get; set; }

    [Inject]
    private IBillingGate BillingGate { get; set; } = default!;

    [Inject]
    private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;

    [Inject]
    private VendorPortalContextService VendorPortalContext { get; set; } = default!;

    [Inject]
    private NavigationManager Nav { get; set; } = default!;

    /// <summary>
    /// Starts at the same fallback text that LoadVendorContextAsync restores on a null context, a
    /// blank name or any exception, so the brand and the card always have text to show.
    /// </summary>
    private string WorkspaceName = "Dorderex Workspace";
    private string? WorkspaceLogoUrl;
    private string? VendorName;

    /// <summary>
    /// Both stay false until a load succeeds and are reset to false on every failure path, so the
    /// POS link stays hidden and the lock badges stay visible by default.
    /// </summary>
    private bool VendorPosEnabled;
    private bool VendorWebsiteActive;

    /// <summary>
    /// None of these are set before a toggle click, so every section starts closed unless
    /// IsCollapsed is true.
    /// </summary>
    private bool IsOverviewOpen;
    private bool IsInventoryOpen;
    private bool IsPublicPresenceOpen;
    private bool IsOperationsOpen;

    /// <summary>
    /// Needs both a WorkspaceId and "workspaceId=" somewhere in the current relative URL. A
    /// WorkspaceId alone, with a URL of "vendor/products", keeps the default look.
    /// </summary>
    private bool IsPublicBrandedPortal
        => WorkspaceId.HasValue && UrlHasWorkspaceId();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Markup content with a null class attribute is omitted by Blazor, so outside branded mode
        // the root div renders with no class at all.
        builder.AddMarkupContent(0, NavStyles);

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", IsPublicBrandedPortal ? "st-vendor-nav-public" : null);

        BuildBrand(builder, 3);
        BuildWorkspaceCard(builder, 4);

        builder.OpenElement(5, "nav");
        builder.AddAttribute(6, "class", "st-vendor-nav");

        // Each toggle passes a section key that ToggleSection must recognise; a key it does not
        // list renders a button that changes nothing.
        BuildSectionToggle(builder, 7, "overview", "Overview", IsOverviewOpen);

        // The OR with IsCollapsed means that a collapsed menu lists every link even though each
        // chevron still shows its section's open flag.
        if (IsOverviewOpen || IsCollapsed)
        {
            BuildNavLink(builder, 8, "/vendor", "bi-speedometer2", "Dashboard", NavLinkMatch.All);

            // The POS link only exists when LoadVendorContextAsync found both the workspace
            // setting and a qualifying entitlement.
            if (VendorPosEnabled)
            {
                BuildNavLink(builder, 9, "/vendor/pos", "bi-upc-scan", "POS");
            }
        }

        BuildSectionToggle(builder, 10, "inventory", "Inventory", IsInventoryOpen);

        if (IsInventoryOpen || IsCollapsed)
        {
            BuildNavLink(builder, 11, "/vendor/products", "bi-box-seam", "Products");
            BuildNavLink(builder, 12, "/vendor/discounts", "bi-percent", "Discounts");
        }

        BuildSectionToggle(builder, 13, "public", "Public Presence", IsPublicPresenceOpen);

        if (IsPublicPresenceOpen || IsCollapsed)
        {
            BuildNavLink(builder, 14, "/vendor/public-profile", "bi-globe2", "Public Profile");
            BuildNavLink(builder, 15, "/vendor/website", "bi-window", "Website");
            // Passing lockTitle makes BuildNavLink add a tooltip and, while the vendor website is
            // not active, a "Locked" badge. The href is still set either way, so only the styling
            // and the badge change.
            BuildNavLink(builder, 16, "/vendor/analytics", "bi-graph-up-arrow", "Analytics",
                lockTitle: "Vendor analytics unlocks with an active vendor website.");
            BuildNavLink(builder, 17, "/vendor/events", "bi-calendar-event", "Events",
                lockTitle: "Vendor events unlock with an active vendor website.");
        }

        BuildSectionToggle(builder, 18, "operations", "Operations", IsOperationsOpen);

        if (IsOperationsOpen || IsCollapsed)
        {
            BuildNavLink(builder, 19, "/vendor/locations", "bi-grid-3x3-gap", "Locations");
            BuildNavLink(builder, 20, "/vendor/sales", "bi-receipt", "Sales");
            BuildNavLink(builder, 21, "/vendor/receipts", "bi-search", "Receipts");
            BuildNavLink(builder, 22, "/vendor/payouts", "bi-cash-stack", "Payouts");
        }

        // Closes the nav element. The footer below sits outside the nav but inside the root div
        // that the next CloseElement ends.
        builder.CloseElement();

        builder.AddMarkupContent(23,
            "<div class=\"st-vendor-powered\"><i class=\"bi bi-stars\"></i>\n" +
            "<div><strong>Powered by Dorderex</strong>\n" +
            "<span>Vendor tools for markets and shops</span></div></div>");

        builder.CloseElement();
    }

    /// <summary>
    /// The region gives the helper its own sequence range starting at 0, so its numbers cannot
    /// collide with those of the caller. The whole brand is one anchor back to the dashboard,
    /// carrying the workspace query value when needed.
    /// </summary>
    private void BuildBrand(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "st-vendor-brand-wrap");

        builder.OpenElement(2, "a");
        builder.AddAttribute(3, "href", WithWorkspace("/vendor"));
        builder.AddAttribute(4, "class", IsPublicBrandedPortal ? "st-vendor-brand-public" : "st-vendor-brand");
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleNavigate));

        // In branded mode the workspace identity replaces the product logo: an image when a logo
        // URL is present, otherwise an initials tile built by GetInitials, followed by the name
        // and a fixed subtitle.
        if (IsPublicBrandedPortal)
        {
            if (!string.IsNullOrWhiteSpace(WorkspaceLogoUrl))
            {
                builder.OpenElement(6, "img");
                builder.AddAttribute(7, "src", WorkspaceLogoUrl);
                builder.AddAttribute(8, "alt", WorkspaceName + " logo");
                builder.AddAttribute(9, "class", "st-vendor-public-logo");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "st-vendor-public-logo-mark");
                builder.AddContent(12, GetInitials(WorkspaceName));
                builder.CloseElement();
            }

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "st-vendor-public-brand-text");

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "st-vendor-public-brand-name");
            builder.AddContent(17, WorkspaceName);
            builder.CloseElement();

            builder.AddMarkupContent(18, "<div class=\"st-vendor-public-brand-sub\">Vendor Portal</div>");

            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(19,
                "<img src=\"_content/Dorderex.UI/images/branding/logos/dorderex-logo-silver-border.png\" alt=\"Dorderex\" class=\"st-vendor-logo\">");
        }

        // Two closes end the anchor and then the wrapper div, which is the reverse of the order in
        // which they were opened.
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseRegion();
    }

    /// <summary>
    /// The label text changes with the mode, and the vendor line is skipped completely when
    /// LoadVendorContextAsync left VendorName null for a blank display name.
    /// </summary>
    private void BuildWorkspaceCard(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "st-vendor-workspace-card");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "st-vendor-workspace-label");
        builder.AddContent(4, IsPublicBrandedPortal ? "Current Market" : "Vendor Workspace");
        builder.CloseElement();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "st-vendor-workspace-name");
        builder.AddContent(7, WorkspaceName);
        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(VendorName))
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "st-vendor-workspace-vendor");
            builder.AddContent(10, VendorName);
            builder.CloseElement();
        }

        builder.CloseElement();

        builder.CloseRegion();
    }

    /// <summary>
    /// The label goes into raw markup, which is fine because every caller passes a fixed literal.
    /// The chevron reflects isOpen only, so a collapsed menu can show a down chevron over links
    /// that are visible.
    /// </summary>
    private void BuildSectionToggle(RenderTreeBuilder builder, int sequence, string section, string label, bool isOpen)
    {
        builder.OpenRegion(sequence);

        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "st-vendor-nav-section");
        // Creating the callback with this as its receiver makes Blazor re-render the component
        // after ToggleSection runs, which is how a flipped flag shows up without an explicit
        // StateHasChanged.
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleSection(section)));
        builder.AddMarkupContent(4, $"<span>{label}</span>\n");

        builder.OpenElement(5, "i");
        builder.AddAttribute(6, "class", "bi " + (isOpen ? "bi-chevron-up" : "bi-chevron-down"));
        builder.CloseElement();

        builder.CloseElement();

        builder.CloseRegion();
    }

    private void BuildNavLink(
        RenderTreeBuilder builder,
        int sequence,
        string url,
        string icon,
        string label,
        NavLinkMatch match = NavLinkMatch.Prefix,
        string? lockTitle = null)
    {
        // The badge depends on two things: the caller marked the link as gated, and the vendor
        // website is not active. A gated link on an active site keeps its tooltip but loses the
        // badge and the locked class.
        var showLock = lockTitle is not null && !VendorWebsiteActive;

        builder.OpenRegion(sequence);

        // Class, href, title and onclick are not declared parameters of NavLink. NavLink captures
        // unmatched attributes and applies them to the anchor it renders, while ActiveClass and
        // Match drive its highlighting.
        builder.OpenComponent<NavLink>(0);
        builder.AddComponentParameter(1, "class", showLock ? "st-vendor-nav-link locked" : "st-vendor-nav-link");
        builder.AddComponentParameter(2, "ActiveClass", "active");
        builder.AddComponentParameter(3, "href", WithWorkspace(url));
        // Prefix is the default, so "/vendor/products" also highlights on deeper routes below it.
        // The dashboard passes All so that it does not light up on every "/vendor/..." page.
        builder.AddComponentParameter(4, "Match", match);

        if (lockTitle is not null)
        {
            builder.AddComponentParameter(5, "title", lockTitle);
        }

        builder.AddComponentParameter(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleNavigate));
        // The fragment captures showLock, icon and label from this call and gets its own builder,
        // so the sequence numbers 8 and 9 only need to be unique inside it.
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(content =>
        {
            content.AddMarkupContent(8, $"<i class=\"bi {icon}\"></i>\n<span>{label}</span>");

            if (showLock)
            {
                content.AddMarkupContent(9,
                    "<span class=\"st-vendor-nav-lock\"><i class=\"bi bi-lock-fill\"></i>\nLocked\n</span>");
            }
        }));
        builder.CloseComponent();

        builder.CloseRegion();
    }

    /// <summary>
    /// Runs once before the first OnParametersSetAsync. When a WorkspaceId is bound from the start,
    /// the context is therefore loaded twice during the first render cycle.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {

        await LoadVendorContextAsync();
    }

    /// <summary>
    /// Reloads on every parameter update that includes a WorkspaceId, so a change of workspace
    /// refreshes the name, logo and feature flags. Without a WorkspaceId, only the initial load is
    /// kept.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (WorkspaceId.HasValue)
        {
            await LoadVendorContextAsync();
        }
    }

    /// <summary>
    /// The match is a plain case-insensitive substring test on the base-relative URL, so the key
    /// counts anywhere in the path or the query, with any value or none.
    /// </summary>
    private bool UrlHasWorkspaceId()
        => Nav.ToBaseRelativePath(Nav.Uri).Contains("workspaceId=", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Returns the URL unchanged outside branded mode. Otherwise it picks the separator from the
    /// URL itself: "/vendor" becomes "/vendor?workspaceId=&lt;id&gt;", while a URL that already
    /// holds '?' gets "&amp;workspaceId=&lt;id&gt;".
    /// </summary>
    private string WithWorkspace(string url)
    {
        if (!WorkspaceId.HasValue || !IsPublicBrandedPortal)
        {
            return url;
        }

        var separator = url.Contains('?') ? "&" : "?";
        return $"{url}{separator}workspaceId={WorkspaceId.Value}";
    }

    /// <summary>
    /// A parent that binds no callback leaves HasDelegate false, and the click then only performs
    /// the link's own navigation.
    /// </summary>
    private async Task HandleNavigate()
    {
        if (OnNavigate.HasDelegate)
        {
            await OnNavigate.InvokeAsync();
        }
    }

    /// <summary>
    /// Each key flips only its own flag, so several sections can be open at once. An unknown key
    /// falls through and changes nothing.
    /// </summary>
    private void ToggleSection(string section)
    {
        switch (section)
        {
            case "overview":
                IsOverviewOpen = !IsOverviewOpen;
                break;

            case "inventory":
                IsInventoryOpen = !IsInventoryOpen;
                break;

            case "public":
                IsPublicPresenceOpen = !IsPublicPresenceOpen;
                break;

            case "operations":
                IsOperationsOpen = !IsOperationsOpen;
                break;
        }
    }

    /// <summary>
    /// Fills every field that the render helpers read. The null-context branch and the catch block
    /// both reset the same five fields to their defaults, so a failure part-way through never
    /// leaves a half-loaded mix visible.
    /// </summary>
    private async Task LoadVendorContextAsync()
    {
        try
        {
            var ctx = await VendorPortalContext.GetCurrentAsync();

            if (ctx is null)
            {
                WorkspaceName = "Dorderex Workspace";
                WorkspaceLogoUrl = null;
                VendorName = null;
                VendorPosEnabled = false;
                VendorWebsiteActive = false;
                return;
            }

            WorkspaceName = string.IsNullOrWhiteSpace(ctx.WorkspaceName)
                ? "Dorderex Workspace"
                : ctx.WorkspaceName;

            WorkspaceLogoUrl = ctx.Workspace?.LogoUrl;

            VendorName = string.IsNullOrWhiteSpace(ctx.VendorDisplayName)
                ? null
                : ctx.VendorDisplayName;

            // Active means enabled, and either with no paid-through date or with one not yet
            // passed. For example, enabled with a paid-through time one hour ago gives false, so
            // Analytics and Events show the lock.
            VendorWebsiteActive =
                ctx.Vendor.VendorWebsiteEnabled &&
                (!ctx.Vendor.VendorWebsitePaidThruUtc.HasValue ||
                 ctx.Vendor.VendorWebsitePaidThruUtc.Value >= DateTime.UtcNow);

            // Adopts the context's workspace only when the URL already names one and no parameter
            // supplied it. This turns on branded mode and makes WithWorkspace start appending the
            // id. The catch block does not reset this value.
            if (!WorkspaceId.HasValue && UrlHasWorkspaceId())
            {
                WorkspaceId = ctx.WorkspaceId;
            }

            // A fresh context from the factory is used for this one query and disposed at the end
            // of the try block. The menu never holds a long-lived context.
            await using var db = await DbFactory.CreateDbContextAsync();

            // Several settings rows may exist for one workspace; only the most recently updated
            // one counts, and it is read without change tracking. When no row exists, settings is
            // null.
            var settings = await db.AppSettings
                .AsNoTracking()
                .Where(x => x.WorkspaceId == ctx.WorkspaceId)
                .OrderByDescending(x => x.UpdatedUtc)
                .FirstOrDefaultAsync();

            var entitlements = await BillingGate.GetEntitlementsAsync(ctx.WorkspaceId);

            // Both conditions must hold: the workspace setting must be on, with a missing row
            // counting as off, and the billing entitlements must grant either marketplace sync
            // access or POS on the cloud plan. For example, a setting that is on under a plan that
            // grants neither still hides the POS link.
            VendorPosEnabled = (settings?.EnableVendorPos ?? false) &&
                               (entitlements.HasMarketplaceSyncAccess || entitlements.CloudPlan.VendorPosEnabled);
        }
        catch
        {
            WorkspaceName = "Dorderex Workspace";
            WorkspaceLogoUrl = null;
            VendorName = null;
            VendorPosEnabled = false;
            VendorWebsiteActive = false;
        }
    }

    /// <summary>
    /// A blank name gives "S". A single word gives its first letter, so "harbor" becomes "H".
    /// Otherwise the first letters of the first and last words are used, so "North Market Hall"
    /// becomes "NH". Splitting happens on spaces only, with empty entries dropped, so repeated
    /// spaces do not produce empty words.
    /// </summary>
    private static string GetInitials(string name)
    {
        if (string.IsNullOrWhiteSpace(name)) return "S";

        var parts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);

        if (parts.Length == 1)
        {
            return parts[0][0].ToString().ToUpperInvariant();
        }

        return $"{parts[0][0]}{parts[^1][0]}".ToUpperInvariant();
    }
}
