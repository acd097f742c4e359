/*
 * Loads the summary figures for the owner dashboard of one workspace and decides whether the user
 * should be sent to another page instead. OnInitializedAsync first checks authentication and role,
 * and sends cashiers and users without dashboard access to the POS page. It then picks a workspace
 * from the URL query, the public workspace resolver or the user's own record, and continues only
 * when that workspace matches the user's. Next it checks billing and setup, and runs count and sum
 * queries that fill the private fields read by computed properties such as NeedsAttention. The
 * loading overlay is shown at the start and hidden in a finally block, so it is cleared on every
 * exit path.
 */
using System.Security.Claims;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Identity;
using Dorderex.App.Services;
using Dorderex.Core.AppMode;
using Dorderex.Data;
using Dorderex.Data.Entities;

namespace Dorderex.UI.Pages.Owner.Pages;

[Authorize(Roles = "Admin,Manager")]
[Layout(typeof(Dorderex.UI.Layout.Owner.OwnerPortalLayout))]
[Route("/owner")]
[Route("/owner/dashboard")]
public partial class Dashboard
{
    [Inject] private PublicWorkspaceResolver PublicResolver { get; set; } = default!;
    [Inject] private Dorderex.UI.Services.VendorLoadingState LoadingState { get; set; } = default!;

    /// <summary>
    /// Starts true so the page renders in its loading state before the async initialization
    /// finishes; the finally block resets it.
    /// </summary>
    private bool _loading = true;

    private decimal TodayTotal;
    private int TodayCount;

    private int ProductCount;
    private int LowStockCount;

    private int VendorCount;
    private int LocationCount;
    private int AssignmentCount;
    private decimal VendorSalesToday;

    private int NewsletterSignupCount;
    private int ActiveNewsletterSignupCount;

    private int ContactMessageCount;
    private int NewContactMessageCount;

    private int VendorApplicationCount;
    private int NewVendorApplicationCount;

    private string PublicModeLabel = "Store";

    /// <summary>
    /// Stays true unless the workspace's public site mode is "VendorMarket", so a workspace with no
    /// public settings row counts as Store mode.
    /// </summary>
    private bool IsOwnerStorePublicMode = true;

    private PublicWorkspaceContext? PublicOwnerContext;

    private List<RecentSaleVm> RecentSales = new();

    /// <summary>
    /// One row in the recent sales list, filled by a query projection over the five newest sales.
    /// </summary>
    private sealed class RecentSaleVm
    {
        public long Id { get; set; }
        public string SaleNumber { get; set; } = "";
        public DateTime SaleUtc { get; set; }
        public int ItemCount { get; set; }
        public decimal Subtotal { get; set; }
        public decimal TaxTotal { get; set; }
        public decimal Total { get; set; }
        public decimal TipAmount { get; set; }
        public string Payment { get; set; } = "—";
    }

    protected override void OnInitialized()
    {
        TitleService.Set("Dashboard");
    }

    /// <summary>
    /// True once any vendor, location or assignment exists, so warnings about the missing pieces
    /// appear only after vendor setup has started. For example, 2 vendors and 0 locations make this
    /// true, and NeedsAttention then flags the missing locations.
    /// </summary>
    private bool HasVendorSetup => VendorCount > 0 || LocationCount > 0 || AssignmentCount > 0;

    private bool ShowPublicActivityStats => !AppMode.IsLocal;

    /// <summary>
    /// Vendor application stats appear only outside local mode and only when the public site runs
    /// as a vendor market.
    /// </summary>
    private bool ShowVendorApplicationStats => ShowPublicActivityStats && !IsOwnerStorePublicMode;

    private bool IsPublicOwnerMode => GetWorkspaceIdFromUrl() is not null || PublicOwnerContext is not null;

    private bool NeedsAttention =>
        _needsSetup ||
        ProductCount == 0 ||
        LowStockCount > 0 ||
        (HasVendorSetup && (VendorCount == 0 || LocationCount == 0 || AssignmentCount == 0));

    /// <summary>
    /// Covers the same conditions as NeedsAttention, so it is empty exactly when NeedsAttention is
    /// false. When several conditions hold, the first match wins: with 0 products and 3 low-stock
    /// items, only the product message is shown.
    /// </summary>
    private string NeedsAttentionText
    {
        get
        {
            if (ProductCount == 0)
                return "You do not have any products yet. Add your first product before you start scanning sales.";

            if (_needsSetup)
                return "Tax and receipt settings are not fully configured yet. Review setup before you start selling.";

            if (HasVendorSetup && VendorCount == 0)
                return "You do not have any vendors yet. Add vendors before setting up vendor-tag inventory and reports.";

            if (HasVendorSetup && LocationCount == 0)
                return "You do not have any locations yet. Add booths, shelves, walls, or cases before assigning vendor items.";

            if (HasVendorSetup && AssignmentCount == 0)
                return "You have vendors and locations, but no assignments yet. Link vendors to locations for cleaner vendor management.";

            // Pluralizes by count: 1 gives "1 low-stock item", 3 gives "3 low-stock items".
            if (LowStockCount > 0)
                return $"You have {LowStockCount} low-stock item{(LowStockCount == 1 ? "" : "s")} that may need attention.";

            return "";
        }
    }

    /// <summary>
    /// Returns null when the workspaceId parameter is missing, cannot be parsed or is Guid.Empty.
    /// Repeated parameters are joined with commas by StringValues.ToString, so they fail to parse
    /// and also give null.
    /// </summary>
    private Guid? GetWorkspaceIdFromUrl()
    {
        var uri = Nav.ToAbsoluteUri(Nav.Uri);
        var query = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(uri.Query);

        if (query.TryGetValue("workspaceId", out var raw) &&
            Guid.TryParse(raw.ToString(), out var workspaceId) &&
            workspaceId != Guid.Empty)
        {
            return workspaceId;
        }

        return null;
    }

    /// <summary>
    /// Carries the current workspace id into a redirect target, appending with '&amp;' when the
    /// path already has a query. For example, "/owner/pos" becomes
    /// "/owner/pos?workspaceId=&lt;id&gt;". Before PublicOwnerContext is resolved, only the id from
    /// the URL can be used.
    /// </summary>
    private string BuildOwnerUrl(string path)
    {
        var workspaceId = GetWorkspaceIdFromUrl() ?? PublicOwnerContext?.WorkspaceId;

        if (workspaceId is null || workspaceId == Guid.Empty)
            return path;

        var separator = path.Contains('?') ? "&" : "?";
        return $"{path}{separator}workspaceId={workspaceId}";
    }

    protected override async Task OnInitializedAsync()
    {
        _loading = true;
        LoadingState.Show("Dorderex is preparing your data.");

        try
        {
            var auth = await AuthStateProvider.GetAuthenticationStateAsync();

            var user = auth.User;
            // Redirects use forceLoad true, which reloads the whole page rather than navigating
            // client-side.
            if (user?.Identity?.IsAuthenticated != true)
            {
                Nav.NavigateTo("/login", true);
                return;
            }

            // Cashiers are tested before the general dashboard permission. Both checks send the
            // user to the POS page.
            if (Dorderex.UI.Security.DorderexPermissions.IsCashier(user))
            {
                Nav.NavigateTo(BuildOwnerUrl("/owner/pos"), true);
                return;
            }

            if (!Dorderex.UI.Security.DorderexPermissions.CanAccessOwnerDashboard(user))
            {
                Nav.NavigateTo(BuildOwnerUrl("/owner/pos"), true);
                return;
            }

            // The NameIdentifier claim is the key used to find the user's row and, through it,
            // their own workspace.
            var userId = user.FindFirstValue(ClaimTypes.NameIdentifier);
            if (string.IsNullOrWhiteSpace(userId))
            {
                Nav.NavigateTo("/login", true);
                return;
            }


            await using var userDb = await DbFactory.CreateDbContextAsync();


            var workspaceProfile = await userDb.Users
                .AsNoTracking()
                .Where(u => u.Id == userId)
                .Select(u => new { u.WorkspaceId })
                .SingleOrDefaultAsync();

            // A signed-in user with no matching user row is sent to the owner login page.
            if (workspaceProfile is null)
            {
                Nav.NavigateTo("/owner-login", true);
                return;
            }

            PublicOwnerContext = await PublicResolver.ResolveAsync();

            // Precedence is URL query first, then the resolved public workspace, then the user's
            // own workspace.
            var workspaceId =
                GetWorkspaceIdFromUrl()
                ?? PublicOwnerContext?.WorkspaceId
                ?? workspaceProfile.WorkspaceId;

            if (workspaceId == Guid.Empty)
            {
                return;
            }

            // When the chosen workspace is empty or differs from the user's own, the method
            // returns without loading anything. All counters stay at their zero defaults, so data
            // is loaded only for the user's own workspace.
            if (workspaceId != workspaceProfile.WorkspaceId)
            {
                return;
            }

            // The billing check runs only outside local mode. The return URL is escaped so its own
            // '?' and '&' stay inside a single returnUrl parameter.
            if (!AppMode.IsLocal)
            {
                var hasAccess = await BillingGate.HasAccessAsync(workspaceId);
                if (!hasAccess)
                {
                    var ret = Uri.EscapeDataString(BuildOwnerUrl("/owner/dashboard"));
                    Nav.NavigateTo($"/billing?returnUrl={ret}", true);
                    return;
                }
            }

            var entitlements = await BillingGate.GetEntitlementsAsync(workspaceId);
            // Local-only licenses without marketplace sync skip both the onboarding redirect below
            // and the setup warning computed later.
            _isLocalLicenseOnlyWithoutSync = entitlements.IsLocalOnlyWithoutMarketplaceSync;

            // Refreshes setup status before IsSetupComplete is read, so the value is not stale.
            await SetupStatus.InvalidateAndRefreshAsync();
            if (!SetupStatus.IsSetupComplete && !_isLocalLicenseOnlyWithoutSync)
            {
                Nav.NavigateTo(BuildOwnerUrl("/onboarding"), true);
                return;
            }


            // Today is taken as local midnight to next local midnight, converted to UTC, and used
            // as the half-open range [fromUtc, toUtc). For example, with the process clock at
            // UTC+2, the range starts at 22:00 UTC on the previous day.
            var todayLocal = DateTime.Now.Date;
            var tomorrowLocal = todayLocal.AddDays(1);

            var fromUtc = DateTime.SpecifyKind(todayLocal, DateTimeKind.Local).ToUniversalTime();
            var toUtc = DateTime.SpecifyKind(tomorrowLocal, DateTimeKind.Local).ToUniversalTime();


            await using var db = await DbFactory.CreateDbContextAsync();

            var publicSettings = await db.WorkspacePublicSettings
                .AsNoTracking()
                .Where(x => x.WorkspaceId == workspaceId)
                .Select(x => x.PublicSiteMode)
                .FirstOrDefaultAsync();

            IsOwnerStorePublicMode = !string.Equals(publicSettings, "VendorMarket", StringComparison.OrdinalIgnoreCase);
            PublicModeLabel = IsOwnerStorePublicMode ? "Store" : "Vendor Market";

            // Public-activity counts are queried only outside local mode. In local mode they stay
            // 0, which matches ShowPublicActivityStats hiding them.
            if (!AppMode.IsLocal)
            {
                NewsletterSignupCount = await db.NewsletterSignups
                    .CountAsync(x => x.WorkspaceId == workspaceId);

                ActiveNewsletterSignupCount = await db.NewsletterSignups
                    .CountAsync(x =>
                        x.WorkspaceId == workspaceId &&
                        x.IsActive &&
                        x.UnsubscribedUtc == null);

                ContactMessageCount = await db.PublicContactMessages
                    .CountAsync(x => x.WorkspaceId == workspaceId);

                NewContactMessageCount = await db.PublicContactMessages
                    .CountAsync(x =>
                        x.WorkspaceId == workspaceId &&
                        x.Status == "New");

                // Vendor applications are counted only in vendor market mode.
                if (!IsOwnerStorePublicMode)
                {
                    VendorApplicationCount = await db.VendorApplications
                        .CountAsync(x => x.WorkspaceId == workspaceId);

                    NewVendorApplicationCount = await db.VendorApplications
                        .CountAsync(x =>
                            x.WorkspaceId == workspaceId &&
                            x.Status == "New");
                }
            }

            // Today’s sales
            TodayTotal = await db.Sales
                .Where(s => s.WorkspaceId == workspaceId
                            && s.SaleUtc >= fromUtc
                            && s.SaleUtc < toUtc)
                .SumAsync(s => (decimal?)s.Total) ?? 0m;

            // Uses the same half-open window as the total above, so a sale exactly at next
            // midnight counts for tomorrow.
            TodayCount = await db.Sales
                .CountAsync(s => s.WorkspaceId == workspaceId
                                 && s.SaleUtc >= fromUtc
                                 && s.SaleUtc < toUtc);


            ProductCount = await db.Products
                .CountAsync(p => p.WorkspaceId == workspaceId);

            VendorCount = await db.Vendors
                .CountAsync(v => v.WorkspaceId == workspaceId);

            LocationCount = await db.Locations
                .CountAsync(l => l.WorkspaceId == workspaceId);

            // An assignment counts as active when it has no end time or its end time has not yet
            // passed.
            AssignmentCount = await db.VendorLocationAssignments
                .CountAsync(a =>
                    a.WorkspaceId == workspaceId &&
                    (a.EndUtc == null || a.EndUtc >= DateTime.UtcNow));

            // Sums only line items tagged with a vendor and filters them by their parent sale's
            // time. The cast to decimal? turns an empty set into null, which becomes 0 instead of
            // failing.
            VendorSalesToday = await db.SaleItems
                .Where(i => i.WorkspaceId == workspaceId
                            && i.VendorId != null
                            && i.Sale != null
                            && i.Sale.SaleUtc >= fromUtc
                            && i.Sale.SaleUtc < toUtc)
                .SumAsync(i => (decimal?)i.LineTotal) ?? 0m;

            // Low stock
            LowStockCount = await db.Products
                .CountAsync(p => p.WorkspaceId == workspaceId
                                 && p.ReorderLevel > 0
                                 && p.OnHand < p.ReorderLevel);

            // Always false for local-only licenses. Otherwise it is true when the workspace has no
            // AppSettings row at all.
            _needsSetup = _isLocalLicenseOnlyWithoutSync
                ? false
                : !await db.AppSettings.AsNoTracking()
                    .AnyAsync(a => a.WorkspaceId == workspaceId);


            // Takes the five newest sales in the workspace. ItemCount adds up item quantities
            // rather than counting lines: lines with quantities 3 and 1 give 4. A sale with no
            // items gives 0 through the nullable sum.
            RecentSales = await db.Sales
                .AsNoTracking()
                .Where(s => s.WorkspaceId == workspaceId)
                .OrderByDescending(s => s.SaleUtc)
                .Take(5)
                .Select(s => new RecentSaleVm
                {
                    Id = s.Id,
                    SaleNumber = s.SaleNumber,
                    SaleUtc = s.SaleUtc,
                    Subtotal = s.Subtotal,
                    TaxTotal = s.TaxTotal,
                    Total = s.Total,
                    TipAmount = s.TipAmount,
                    Payment = s.PaymentType.ToString(),
                    ItemCount = db.SaleItems
                        .Where(i => i.SaleId == s.Id)
                        .Sum(i => (int?)i.Quantity) ?? 0
                })
                .ToListAsync();

        }
        finally
        {
            // Runs on every early return above as well, so the overlay never stays visible.
            LoadingState.Hide();
            _loading = false;
        }
    }

    /// <summary>
    /// Maps a payment name to a badge CSS class with a case-insensitive substring test, checking
    /// "cash" before "card". For example, "CreditCard" gives the card class, and null or blank
    /// input gives the other class.
    /// </summary>
    private static string PaymentBadgeClass(string payment)
    {
        if (string.IsNullOrWhiteSpace(payment))
            return "st-badge-other";

        var value = payment.Trim().ToLowerInvariant();

        if (value.Contains("cash")) return "st-badge-cash";
        if (value.Contains("card")) return "st-badge-card";

        return "st-badge-other";
    }

    /// <summary>
    /// Both flags are set during OnInitializedAsync. _needsSetup feeds NeedsAttention and
    /// NeedsAttentionText.
    /// </summary>
    private bool _needsSetup;
    private bool _isLocalLicenseOnlyWithoutSync;

    [Inject] private PageTitleService TitleService { get; set; } = default!;
    [Inject] private Dorderex.App.Services.SetupStatusService SetupStatus { get; set; } = default!;
    [Inject] private Dorderex.Core.Services.IBillingGate BillingGate { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
    [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; } = default!;

    [Inject] private IAppMode AppMode { get; set; } = default!;
}
