/*
 * Backs the vendor analytics page. On initialization it sets the page title, then resolves the
 * current vendor portal context to get the workspace and vendor ids and decide whether analytics
 * are unlocked. When they are unlocked, it opens a short-lived database context, counts products
 * and public events, and reads the last thirty days of sale items, which it totals and ranks in
 * memory. A shared loading overlay stays visible for the whole load, and any failure becomes the
 * `_accessError` text.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Layout.Vendor;
using Dorderex.UI.Services;

namespace Dorderex.UI.Pages.Vendor.Pages;

[Authorize]
[Layout(typeof(VendorLayout))]
[Route("/vendor/analytics")]
public partial class VendorAnalytics
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private VendorLoadingState LoadingState { get; set; } = default!;
    [Inject] private PageTitleService TitleService { get; set; } = default!;
    [Inject] private VendorPortalContextService VendorPortalContext { get; set; } = default!;
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;

    private string? _accessError;
    private Guid _workspaceId;
    private int _vendorId;
    private bool _loading = true;

    private bool IsAnalyticsUnlocked;
    private int _productCount;
    private int _publicProductCount;
    private int _featuredProductCount;
    private int _productsWithImages;
    private int _publicEventCount;
    private int _upcomingEventCount;
    private int _unitsLast30Days;
    private decimal _salesLast30Days;
    private List<TopProductMetric> _topProducts = [];
    private bool _hasLogo;
    private bool _hasBanner;

    /// <summary>
    /// Guards the zero case to avoid dividing by zero. With 2 of 3 products imaged, 66.67 rounds to
    /// "67%".
    /// </summary>
    private string ImageCoverageLabel => _productCount == 0
        ? "0%"
        : $"{Math.Round((decimal)_productsWithImages / _productCount * 100m, 0)}%";

    private bool IsPublicBrandedPortal =>
        _workspaceId != Guid.Empty &&
        Nav.ToBaseRelativePath(Nav.Uri).Contains("workspaceId=", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Adds workspaceId only when the current URL already carries it and an id is known. For
    /// example, "/a" becomes "/a?workspaceId=…" and "/a?x=1" becomes "/a?x=1&amp;workspaceId=…".
    /// </summary>
    private string WithWorkspace(string url)
    {
        if (!IsPublicBrandedPortal) return url;
        var joiner = url.Contains('?') ? "&" : "?";
        return $"{url}{joiner}workspaceId={_workspaceId}";
    }

    protected override async Task OnInitializedAsync()
    {
        TitleService.Set("Analytics");
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Resets the flags so that a repeated load does not show a stale error.
        _loading = true;
        _accessError = null;
        LoadingState.Show("Dorderex is preparing your analytics.");

        try
        {
            var context = await VendorPortalContext.GetCurrentAsync();
            // Returning here still runs the finally block, so the overlay is hidden.
            if (context is null)
            {
                _accessError = "No vendor account is linked to your login yet.";
                return;
            }

            _workspaceId = context.WorkspaceId;
            _vendorId = context.VendorId;
            // A null paid-through date counts as no expiry, and the check uses UTC on both sides.
            IsAnalyticsUnlocked = context.Vendor.VendorWebsiteEnabled &&
                                  (context.Vendor.VendorWebsitePaidThruUtc is null ||
                                   context.Vendor.VendorWebsitePaidThruUtc >= DateTime.UtcNow);
            _hasLogo = !string.IsNullOrWhiteSpace(context.Vendor.LogoUrl);
            _hasBanner = !string.IsNullOrWhiteSpace(context.Vendor.BannerImageUrl) ||
                         !string.IsNullOrWhiteSpace(context.Vendor.VendorWebsiteHeroImageUrl);

            // Locked vendors keep every metric at zero with an empty list, but the logo and banner
            // flags are already set.
            if (!IsAnalyticsUnlocked)
                return;

            // The context is disposed when the try block exits, and each load gets its own
            // context.
            await using var db = await DbFactory.CreateDbContextAsync();

            // The instant is captured once, so the upcoming-event filter and the thirty-day window
            // share the same reference time.
            var now = DateTime.UtcNow;
            var thirtyDaysAgo = now.AddDays(-30);

            // The queries run one after another because a single DbContext cannot run overlapping
            // operations. Each one is scoped to this workspace, this vendor and active rows.
            _productCount = await db.Products.AsNoTracking()
                .CountAsync(x => x.WorkspaceId == _workspaceId && x.VendorId == _vendorId && x.IsActive);

            _publicProductCount = await db.Products.AsNoTracking()
                .CountAsync(x => x.WorkspaceId == _workspaceId && x.VendorId == _vendorId && x.IsActive && x.ShowOnline);

            _featuredProductCount = await db.Products.AsNoTracking()
                .CountAsync(x => x.WorkspaceId == _workspaceId && x.VendorId == _vendorId && x.IsActive && x.IsFeatured);

            _productsWithImages = await db.Products.AsNoTracking()
                .CountAsync(x => x.WorkspaceId == _workspaceId && x.VendorId == _vendorId && x.IsActive &&
                                 x.ImageUrl != null && x.ImageUrl != "");

            _publicEventCount = await db.PublicEvents.AsNoTracking()
                .CountAsync(x => x.WorkspaceId == _workspaceId && x.VendorId == _vendorId && x.IsActive && x.IsPublic);

            _upcomingEventCount = await db.PublicEvents.AsNoTracking()
                .CountAsync(x => x.WorkspaceId == _workspaceId && x.VendorId == _vendorId && x.IsActive && x.IsPublic &&
                                 x.StartsUtc >= now);

            // Only three columns are fetched. Items without a Sale are excluded, and the sums
            // below run in memory on this list.
            var recentItems = await db.SaleItems.AsNoTracking()
                .Where(x => x.WorkspaceId == _workspaceId && x.VendorId == _vendorId && x.Sale != null &&
                            x.Sale.SaleUtc >= thirtyDaysAgo)
                .Select(x => new
                {
                    x.NameSnapshot,
                    x.Quantity,
                    x.LineTotal
                })
                .ToListAsync();

            _salesLast30Days = recentItems.Sum(x => x.LineTotal);
            _unitsLast30Days = recentItems.Sum(x => x.Quantity);
            // Blank name snapshots merge under "Product". Groups are ranked by revenue, with units
            // breaking ties, so A (3 units, 30) ranks below B (5 units, 30).
            _topProducts = recentItems
                .GroupBy(x => string.IsNullOrWhiteSpace(x.NameSnapshot) ? "Product" : x.NameSnapshot)
                .Select(g => new TopProductMetric(g.Key, g.Sum(x => x.Quantity), g.Sum(x => x.LineTotal)))
                .OrderByDescending(x => x.Total)
                .ThenByDescending(x => x.Units)
                .Take(5)
                .ToList();
        }
        catch (Exception ex)
        {
            // The exception message is shown to the user after the generic prefix.
            _accessError = $"Unable to load analytics. {ex.Message}";
        }
        finally
        {
            LoadingState.Hide();
            _loading = false;
        }
    }

    private sealed record TopProductMetric(string Name, int Units, decimal Total);
}
