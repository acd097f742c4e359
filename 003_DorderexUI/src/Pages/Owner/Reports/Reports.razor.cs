/*
 * Renders the owner portal's reports landing page. It always links to the daily report and links
 * to the vendor report only when the workspace qualifies. OnInitializedAsync makes that decision
 * from the signed-in user. In local app mode it checks local licences and the workspace's plan; in
 * hosted mode it checks billing entitlements and then the public-site mode, and writes the results
 * into the component's flags. BuildRenderTree draws only the empty shell while _loading is true
 * and adds the report sections once initialization has finished, so the flags must be set before
 * _loading is cleared. A shared VendorLoadingState overlay is shown for the whole check.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Dorderex.Core.AppMode;
using Dorderex.Core.Payments;
using Dorderex.Core.Services;
using Dorderex.Data;
using Dorderex.UI.Layout.Owner;
using Dorderex.UI.Services;


namespace Dorderex.UI.Pages.Owner.Reports;

/// <summary>
/// Only authenticated users reach this route; the owner layout and the render mode are also set
/// here as attributes on the class.
/// </summary>
[Authorize]
[Layout(typeof(OwnerPortalLayout))]
[Route("/owner/reports")]
[Reports.InteractiveServerRenderModeAttribute]
public class Reports : ComponentBase
{
    [Inject] private IAppMode AppMode { get; set; } = default!;
    [Inject] private PageTitleService TitleService { get; set; } = default!;
    [Inject] private IBillingGate BillingGate { get; set; } = default!;
    /// <summary>
    /// The factory lets each query method create and dispose its own short-lived context instead of
    /// holding one for the life of the component.
    /// </summary>
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;    
    [Inject] private UserManager<ApplicationUser> UserManager { get; set; } = default!;
    [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; } = default!;
    /// <summary>
    /// Shared overlay state; Show is called at the start of initialization and Hide in its finally
    /// block, so every path, including an exception, clears it.
    /// </summary>
    [Inject] private VendorLoadingState LoadingState { get; set; } = default!;


    /// <summary>
    /// Starts true so the first render, which happens at the first await of OnInitializedAsync,
    /// shows only the empty shell rather than a Daily-only list that might then gain a Vendors
    /// link.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Forced true in local mode and otherwise set by ApplyPlanLocks from the same plan rule as
    /// _showVendorReports; stays false when no user or workspace is found in hosted mode.
    /// </summary>
    private bool _canUseAdvancedReports = false;
    /// <summary>
    /// Drives both the Vendors link and the "Daily, Vendors" summary text; false until
    /// initialization shows the workspace qualifies.
    /// </summary>
    private bool _showVendorReports = false;

    /// <summary>
    /// Raw string literal emitted verbatim through AddMarkupContent on every render, so it is not
    /// escaped and its class names must match those written into the markup strings below; the
    /// media queries collapse the summary and link grids to one column below 980px wide.
    /// </summary>
    private const string PageStyles = """
        <style>
            .db-shell {
                width: 100%;
                max-width: 1475px;
                margin: 0 auto;
            }

            .rp-shell {
                display: flex;
                flex-direction: column;
                gap: 16px;
            }

            .pg-hero {
                padding: 4px 0 2px;
                margin-bottom: 4px;
            }

            .pg-title {
                margin: 0 0 6px;
                color: #fff;
                font-weight: 950;
                font-size: clamp(1.8rem, 2.8vw, 2.35rem);
                line-height: 1.04;
            }

            .pg-sub {
                margin: 0;
                color: rgba(234,242,255,.72);
                font-weight: 760;
                line-height: 1.55;
                max-width: 76ch;
            }

            .rp-summary {
                display: grid;
                grid-template-columns: repeat(3, minmax(0, 1fr));
                gap: 10px;
            }

            .rp-summary-card,
            .rp-card,
            .rp-link-card {
                border-radius: 18px;
                border: 1px solid rgba(255,255,255,.10);
                background: linear-gradient(180deg, rgba(255,255,255,.055), rgba(255,255,255,.035));
                box-shadow: 0 16px 34px rgba(2,6,23,.16);
            }

            .rp-summary-card {
                padding: 12px 14px;
            }

            .rp-summary-label {
                color: rgba(234,242,255,.60);
                font-size: .76rem;
                font-weight: 900;
                text-transform: uppercase;
                letter-spacing: .06em;
                margin-bottom: 6px;
            }

            .rp-summary-value {
                font-size: 1.12rem;
                font-weight: 950;
                color: #fff;
                line-height: 1.15;
            }

            .rp-summary-sub {
                color: rgba(234,242,255,.68);
                font-size: .9rem;
                font-weight: 760;
                line-height: 1.35;
                margin-top: 4px;
            }

            .rp-card {
                padding: 16px;
            }

            .rp-title {
                color: #fff;
                font-size: 1.05rem;
                font-weight: 950;
                margin-bottom: 4px;
            }

            .rp-sub {
                color: rgba(234,242,255,.70);
                font-size: .95rem;
                font-weight: 760;
                line-height: 1.45;
            }

            .rp-grid {
                display: grid;
                grid-template-columns: repeat(2, minmax(0, 1fr));
                gap: 12px;
                margin-top: 14px;
            }

            .rp-link-card {
                display: flex;
                align-items: center;
                gap: 12px;
                padding: 14px;
                text-decoration: none;
                color: rgba(234,242,255,.94);
                transition: transform .15s ease, background .15s ease, border-color .15s ease;
            }

                .rp-link-card:hover {
                    background: rgba(255,255,255,.06);
                    border-color: rgba(255,255,255,.14);
                }

            .rp-link-ico {
                width: 44px;
                height: 44px;
                border-radius: 14px;
                display: flex;
                align-items: center;
                justify-content: center;
                background: rgba(56,189,248,.10);
                border: 1px solid rgba(56,189,248,.18);
                font-size: 1.15rem;
                flex: 0 0 auto;
            }

            .rp-link-title {
                font-weight: 950;
                color: #fff;
                margin-bottom: 2px;
            }

            .rp-link-sub {
                color: rgba(234,242,255,.68);
                font-size: .92rem;
                font-weight: 760;
                line-height: 1.35;
            }

            .rp-note {
                border-radius: 14px;
                border: 1px solid rgba(255,255,255,.10);
                background: rgba(255,255,255,.04);
                padding: 12px 14px;
                color: rgba(234,242,255,.74);
                font-weight: 760;
                line-height: 1.45;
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
                margin-bottom: 6px;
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

            @media (max-width: 980px) {
                .rp-summary, .rp-grid

            {
                grid-template-columns: 1fr;
            }

            }

            .rp-loading-shell {
                display: grid;
                gap: 18px;
            }

            .rp-loading-note {
                display: flex;
                align-items: center;
                gap: 10px;
                color: rgba(234,242,255,.78);
                font-weight: 800;
            }

            .rp-loading-dot {
                width: 10px;
                height: 10px;
                border-radius: 999px;
                background: rgba(56,189,248,.95);
                animation: rp-loading-pulse 1.5s ease-in-out infinite;
            }

            @keyframes rp-loading-pulse {
                0% {
                    transform: scale(.95);
                    opacity: .6;
                }

                50% {
                    transform: scale(1);
                    opacity: 1;
                }

                100% {
                    transform: scale(.95);
                    opacity: .6;
                }
            }

            .rp-loading-panel {
                border-radius: 22px;
                border: 1px solid rgba(255,255,255,.10);
                background: rgba(255,255,255,.03);
                padding: 18px;
            }

            .rp-skel {
                position: relative;
                overflow: hidden;
                border-radius: 14px;
                background: rgba(255,255,255,.06);
            }

                .rp-skel::after {
                    content: "";
                    position: absolute;
                    inset: 0;
                    transform: translateX(-100%);
                    background: linear-gradient( 90deg, transparent 0%, rgba(255,255,255,.08) 45%, rgba(255,255,255,.16) 50%, rgba(255,255,255,.08) 55%, transparent 100% );
                    animation: rp-skel-shimmer 1.35s infinite;
                }

            @keyframes rp-skel-shimmer {
                100% {
                    transform: translateX(100%);
                }
            }

            .rp-skel-line-lg {
                height: 14px;
                width: min(560px, 100%);
                border-radius: 999px;
            }

            .rp-skel-line-md {
                height: 12px;
                width: min(360px, 82%);
                border-radius: 999px;
            }

            .rp-skel-summary {
                display: grid;
                grid-template-columns: repeat(3, minmax(0, 1fr));
                gap: 10px;
            }

            .rp-skel-summary-card {
                height: 92px;
            }

            .rp-skel-link {
                height: 72px;
            }

            @media (max-width: 980px) {
                .rp-skel-summary,
                .rp-grid {
                    grid-template-columns: 1fr;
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
                animation: st-import-spin .9s linear infinite;
            }

            @keyframes st-import-spin {
                to

            {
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

            .rp-link-card.is-disabled {
                opacity: .72;
                cursor: not-allowed;
                pointer-events: none;
                border-color: rgba(255,255,255,.08);
                background: linear-gradient(180deg, rgba(255,255,255,.03), rgba(255,255,255,.025));
            }

            .rp-link-ico.locked {
                background: rgba(245,158,11,.10);
                border: 1px solid rgba(245,158,11,.18);
                color: #fdecc8;
            }

            .rp-link-note {
                margin-top: 6px;
                display: inline-flex;
                align-items: center;
                gap: 6px;
                padding: 5px 9px;
                border-radius: 999px;
                font-size: .78rem;
                font-weight: 900;
                border: 1px solid rgba(245,158,11,.22);
                background: rgba(245,158,11,.10);
                color: #fdecc8;
            }
        </style>


        """;

    /// <summary>
    /// Sequence numbers are hard-coded and must stay constant for each source position, because the
    /// renderer diffs successive trees by them; new elements need numbers that keep this increasing
    /// order rather than values computed at runtime.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // The PageTitle component sets the browser tab text; this is separate from TitleService,
        // which is set in OnInitializedAsync.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Reports | Dorderex")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");
        // The styles are part of the component output, so they are present on every render,
        // including the loading shell.
        builder.AddMarkupContent(4, PageStyles);

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "db-shell");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "rp-shell");

        // While loading, only the two wrapper divs render; they stay in place so the sections
        // appear inside the same containers once _loading turns false.
        if (!_loading)
        {
            BuildReportSections(builder);
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the hero text, three summary cards and the report link grid; the middle summary card
    /// and the Vendors link are the only state-dependent parts, and the rest is fixed markup.
    /// </summary>
    private void BuildReportSections(RenderTreeBuilder builder)
    {
        // Static HTML is written as markup strings, so quotes are escaped for C# and the
        // whitespace inside them is part of the output.
        builder.AddMarkupContent(9,
            "<section class=\"pg-hero\"><p class=\"pg-sub\">\n                    Open the daily and vendor reports you need for launch.\n                </p></section>");

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "rp-summary");
        builder.AddMarkupContent(12,
            "<div class=\"rp-summary-card\"><div class=\"rp-summary-label\">Area</div>\r\n" +
            "                    <div class=\"rp-summary-value\">Reports</div>\r\n" +
            "                    <div class=\"rp-summary-sub\">All reporting tools in one place</div></div>\r\n\r\n                ");

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "rp-summary-card");
        builder.AddMarkupContent(15, "<div class=\"rp-summary-label\">Includes</div>\n                    ");
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "rp-summary-value");
        // AddContent writes a text node, not markup, so this value is HTML-encoded; with
        // _showVendorReports true it reads "Daily, Vendors", otherwise "Daily".
        builder.AddContent(18, _showVendorReports ? "Daily, Vendors" : "Daily");
        builder.CloseElement();
        builder.AddMarkupContent(19, "\n                    ");
        builder.AddMarkupContent(20, "<div class=\"rp-summary-sub\">Focused launch reporting</div>");
        builder.CloseElement();

        builder.AddMarkupContent(21, "\r\n\r\n                ");
        builder.AddMarkupContent(22,
            "<div class=\"rp-summary-card\"><div class=\"rp-summary-label\">Use This For</div>\r\n" +
            "                    <div class=\"rp-summary-value\">Operational insight</div>\r\n" +
            "                    <div class=\"rp-summary-sub\">Review performance and trends faster</div></div>");
        // Closes the rp-summary grid, whose children are the three summary cards.
        builder.CloseElement();

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "rp-card");
        builder.AddMarkupContent(25, "<div class=\"rp-title\">Sections</div>\r\n                ");
        builder.AddMarkupContent(26, "<div class=\"rp-sub\">Choose a report category below.</div>\r\n\r\n                ");

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "rp-grid");
        // The Daily link is always present, whatever the plan or app mode.
        builder.AddMarkupContent(29,
            "<a class=\"rp-link-card\" href=\"/owner/reports/daily\"><div class=\"rp-link-ico\"><i class=\"bi bi-calendar3\"></i></div>\n" +
            "                        <div><div class=\"rp-link-title\">Daily</div>\r\n" +
            "                            <div class=\"rp-link-sub\">Review sales and activity by day</div></div>\r\n" +
            "                        <i class=\"bi bi-chevron-right ms-auto\"></i></a>");

        // The Vendors link keeps its own fixed sequence number whether or not it is emitted, so
        // toggling it does not shift the numbering of surrounding content.
        if (_showVendorReports)
        {
            builder.AddMarkupContent(30,
                "<a class=\"rp-link-card\" href=\"/owner/reports/vendors\"><div class=\"rp-link-ico\"><i class=\"bi bi-cash-stack\"></i></div>\r\n" +
                "                            <div><div class=\"rp-link-title\">Vendors</div>\r\n" +
                "                                <div class=\"rp-link-sub\">Review vendor sales, commission, and payout reporting</div></div>\r\n" +
                "                            <i class=\"bi bi-chevron-right ms-auto\"></i></a>");
        }

        // Closes the rp-grid and then the rp-card, in that order.
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Blazor renders once at the first await and again after this task completes; the second
    /// render is the first to show the sections.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        TitleService.Set("Reports");

        // Shown before any await so the overlay covers the authentication lookup and the database
        // queries.
        LoadingState.Show("Dorderex is preparing your reports.");

        try
        {
            var auth = await AuthStateProvider.GetAuthenticationStateAsync();
            // Resolves the user from the authentication principal; a null result is handled below
            // and leaves the vendor flag false in both modes.
            var user = await UserManager.GetUserAsync(auth.User);

            // Local mode skips billing entirely: advanced reports are always on, and the Vendors
            // link depends only on licences and the workspace plan.
            if (AppMode.IsLocal)
            {
                _canUseAdvancedReports = true;

                // The && chain short-circuits, so the licence query runs only for a found user
                // with a non-empty workspace id.
                var hasLocalVendorMarketAccess =
                    user is not null
                    && user.WorkspaceId != Guid.Empty
                    && await HasLocalVendorMarketAccessAsync(user.Id, user.WorkspaceId);

                _showVendorReports = hasLocalVendorMarketAccess;
                // Returning from inside try still runs the finally block, so the overlay is hidden
                // and _loading cleared on this path too.
                return;
            }

            // With no user or an empty workspace id, both flags keep their false defaults and the
            // page shows only the Daily link.
            if (user is not null && user.WorkspaceId != Guid.Empty)
            {
                var entitlements = await BillingGate.GetEntitlementsAsync(user.WorkspaceId);
                // ApplyPlanLocks may turn the Vendors link on; the site-mode check below can only
                // turn it back off, never on.
                ApplyPlanLocks(entitlements);

                if (_showVendorReports)
                {
                    // Queried only when the plan already allows vendor reports, which saves a
                    // database round trip otherwise.
                    _showVendorReports = await IsVendorMarketModeAsync(user.WorkspaceId);
                }
            }
        }
        finally
        {
            // Runs on success, early return or exception; an exception still propagates
            // afterwards, but the overlay is not left on screen.
            _loading = false;
            LoadingState.Hide();
        }
    }

    /// <summary>
    /// Both flags get the same value: true if the entitlements report marketplace sync access, or
    /// if the normalized plan is one of the listed ids. For example, "Pro" normalizes to "growth"
    /// and qualifies. "local" normalizes to "license-local-vendor-market", which is not in the
    /// list, so it qualifies only through HasMarketplaceSyncAccess.
    /// </summary>
    private void ApplyPlanLocks(BillingEntitlements entitlements)
    {
        var normalized = NormalizePlan(entitlements.MonthlyPlan);
        var hasMarketplaceAccess = entitlements.HasMarketplaceSyncAccess;

        _canUseAdvancedReports =
            hasMarketplaceAccess
            || normalized is "essential" or "growth" or "marketplace" or "local-marketplace-sync" or "marketplace-connection" or "local-plus-marketplace";

        _showVendorReports =
            hasMarketplaceAccess
            || normalized is "essential" or "growth" or "marketplace" or "local-marketplace-sync" or "marketplace-connection" or "local-plus-marketplace";
    }

    /// <summary>
    /// Returns true when the workspace's newest public-settings row by UpdatedUtc has
    /// PublicSiteMode "VendorMarket" in any casing. It also returns true when the mode is null or
    /// blank, or when there is no row at all, since FirstOrDefaultAsync then yields null. So a
    /// workspace that never saved settings keeps its Vendors link.
    /// </summary>
    private async Task<bool> IsVendorMarketModeAsync(Guid workspaceId)
    {
        await using var db = await DbFactory.CreateDbContextAsync();

        // When a workspace has several settings rows, only the newest is read, and older rows with
        // a different mode are ignored.
        var mode = await db.WorkspacePublicSettings
            .AsNoTracking()
            .Where(x => x.WorkspaceId == workspaceId)
            .OrderByDescending(x => x.UpdatedUtc)
            .Select(x => x.PublicSiteMode)
            .FirstOrDefaultAsync();

        return string.IsNullOrWhiteSpace(mode)
               || string.Equals(mode, "VendorMarket", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Checks the newest active local licence first and falls back to the workspace's selected
    /// plan; either one normalizing to "license-local-vendor-market" grants access.
    /// </summary>
    private async Task<bool> HasLocalVendorMarketAccessAsync(string userId, Guid workspaceId)
    {
        await using var db = await DbFactory.CreateDbContextAsync();

        // A licence counts if it belongs to this user or to this workspace, so a licence held by
        // the owner on another workspace still applies here. Only the newest active "Dorderex.Local"
        // licence is read; an older vendor-market licence is ignored when a newer one of another
        // plan exists.
        var latestLocalLicensePlan = await db.Licenses
                                         .AsNoTracking()
                                         .Where(x =>
                                             (x.OwnerUserId == userId || x.WorkspaceId == workspaceId)
                                             && x.Product == "Dorderex.Local"
                                             && x.Status == "Active")
                                         .OrderByDescending(x => x.CreatedUtc)
                                         .Select(x => x.Plan)
                                         .FirstOrDefaultAsync();

        // A newest licence of another plan, or no licence at all, normalizes to "" and falls
        // through to the workspace plan check.
        if (NormalizeLocalLicensePlan(latestLocalLicensePlan) == "license-local-vendor-market")
        {
            return true;
        }

        // FirstOrDefaultAsync yields null when the workspace row does not exist, and
        // NormalizeLocalLicensePlan turns that into "", so the method returns false.
        var currentWorkspacePlan = await db.Workspaces
                                       .AsNoTracking()
                                       .Where(x => x.Id == workspaceId)
                                       .Select(x => x.SelectedPlan)
                                       .FirstOrDefaultAsync();

        return NormalizeLocalLicensePlan(currentWorkspacePlan) == "license-local-vendor-market";
    }

    /// <summary>
    /// Trims, lowercases with the invariant culture and turns underscores into hyphens before
    /// matching, so "Local_Vendor_Market " becomes "local-vendor-market" and maps to the canonical
    /// id. Spaces are not converted, so only the exact spaced form listed matches. Any other input,
    /// including null, returns "".
    /// </summary>
    private static string NormalizeLocalLicensePlan(string? plan)
    {
        return (plan ?? "")
            .Trim()
            .ToLowerInvariant()
            .Replace("_", "-") switch
        {
            "license-local-vendor-market" => "license-local-vendor-market",
            "local-vendor-market" => "license-local-vendor-market",
            "local vendor market" => "license-local-vendor-market",
            "vendor-market" => "license-local-vendor-market",
            _ => ""
        };
    }

    /// <summary>
    /// Maps alternate plan names to canonical ids after trimming and lowercasing, so "business" is
    /// treated exactly like "marketplace". Unlike NormalizeLocalLicensePlan, it does not convert
    /// underscores, so "local_vendor_market" returns "". Unmatched input, including null, returns
    /// "", which ApplyPlanLocks does not treat as a qualifying plan.
    /// </summary>
    private static string NormalizePlan(string? plan)
    {
        var p = (plan ?? "").Trim().ToLowerInvariant();

        return p switch
        {
            "starter" => "essential",
            "pro" => "growth",
            "business" => "marketplace",

            "essential" => "essential",
            "growth" => "growth",
            "marketplace" => "marketplace",

            "license-local" => "license-local-vendor-market",
            "local" => "license-local-vendor-market",
            "local license" => "license-local-vendor-market",
            "local-vendor-market" => "license-local-vendor-market",
            "license-local-vendor-market" => "license-local-vendor-market",

            "marketplace-connection" => "marketplace-connection",
            "marketplace-sync" => "local-marketplace-sync",
            "local-marketplace-sync" => "local-marketplace-sync",
            "local-marketplace-connection" => "marketplace-connection",

            "connected-marketplace-services" => "marketplace-connection",
            "local-connected" => "marketplace-connection",

            "local-plus-marketplace" => "local-plus-marketplace",

            _ => ""
        };
    }

    /// <summary>
    /// Nested RenderModeAttribute subclass that lets the class attribute list name a fixed render
    /// mode; the framework reads its Mode property to choose interactive server rendering.
    /// </summary>
    private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
    {
        /// <summary>
        /// Returns the shared RenderMode.InteractiveServer instance, which has prerendering enabled
        /// by default.
        /// </summary>
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }
}
