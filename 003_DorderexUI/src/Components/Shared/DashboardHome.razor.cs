/*
 * Loads the dashboard figures for the signed-in user's workspace when the component initializes.
 * It looks up the user's workspace id, asks the billing gate whether that workspace has access
 * (redirecting to billing if not) and whether it is local-only without marketplace sync, then runs
 * count and sum queries limited to that workspace. The results go into private fields that the
 * markup reads. The early returns and the query block's finally clear _loading, but the billing
 * redirect leaves it set.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.EntityFrameworkCore;
using Dorderex.Core.Services;
using Dorderex.Data;
using Dorderex.Data.Entities;
using System.Data;
using System.Security.Claims;

namespace Dorderex.UI.Components.Shared
{
    public partial class DashboardHome
    {
        [Inject] private IBillingGate BillingGate { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;
        [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
        [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; } = default!;

        /// <summary>
        /// Starts true so the page shows its loading state until initialization finishes.
        /// </summary>
        private bool _loading = true;
        private bool _needsSetup;
        /// <summary>
        /// When true, _needsSetup stays false, so the setup prompt is suppressed.
        /// </summary>
        private bool _isLocalLicenseOnlyWithoutSync;

        private decimal TodayTotal = 0m;
        private int TodayCount = 0;
        private int ProductCount = 0;
        private int LowStockCount = 0;
        private int VendorCount = 0;
        private int LocationCount = 0;
        private int AssignmentCount = 0;
        private decimal VendorSalesToday = 0m;

        private List<RecentSaleVm> RecentSales = new();

        /// <summary>
        /// True if any vendor, location or active assignment exists; all three must be zero for it
        /// to be false.
        /// </summary>
        private bool HasVendorSetup =>
            VendorCount > 0 || LocationCount > 0 || AssignmentCount > 0;

        protected override async Task OnInitializedAsync()
        {
            var auth = await AuthStateProvider.GetAuthenticationStateAsync();
            // A user who is not signed in gets a dashboard with every count left at zero.
            if (auth.User?.Identity?.IsAuthenticated != true)
            {
                _loading = false;
                return;
            }

            var userId = auth.User.FindFirstValue(ClaimTypes.NameIdentifier);
            if (string.IsNullOrWhiteSpace(userId))
            {
                _loading = false;
                return;
            }

            // This context lives until the method returns, because await using is scoped to the
            // whole method body.
            await using var scopedDb = await DbFactory.CreateDbContextAsync();

            var userWorkspace = await scopedDb.Users
                .AsNoTracking()
                .Where(u => u.Id == userId)
                .Select(u => new { u.WorkspaceId })
                .SingleOrDefaultAsync();

            // SingleOrDefaultAsync returns null when no user row matches, and an empty Guid is
            // treated as no workspace assigned.
            if (userWorkspace == null || userWorkspace.WorkspaceId == Guid.Empty)
            {
                _loading = false;
                return;
            }

            var workspaceId = userWorkspace.WorkspaceId;

            var hasAccess = await BillingGate.HasAccessAsync(workspaceId);
            if (!hasAccess)
            {
                // Escaping turns "/dashboard" into "%2Fdashboard" inside the query string, and
                // forceLoad makes the browser do a full page load.
                var returnUrl = Uri.EscapeDataString("/dashboard");
                Nav.NavigateTo($"/billing?returnUrl={returnUrl}", forceLoad: true);
                return;
            }

            var entitlements = await BillingGate.GetEntitlementsAsync(workspaceId);
            _isLocalLicenseOnlyWithoutSync = entitlements.IsLocalOnlyWithoutMarketplaceSync;

            try
            {
                // "Today" is the server's local calendar day, turned into a half-open UTC range;
                // with the server at UTC+2, local midnight becomes 22:00 UTC the previous day.
                var now = DateTime.Now;
                var todayStartLocal = now.Date;
                var tomorrowStartLocal = todayStartLocal.AddDays(1);

                var fromUtc = DateTime.SpecifyKind(todayStartLocal, DateTimeKind.Local).ToUniversalTime();
                var toUtc = DateTime.SpecifyKind(tomorrowStartLocal, DateTimeKind.Local).ToUniversalTime();

                await using var db = await DbFactory.CreateDbContextAsync();

                // The cast to decimal? makes a sum over zero rows come back as null, which the ??
                // turns into 0.
                TodayTotal = await db.Sales
                    .Where(s => s.WorkspaceId == workspaceId && s.SaleUtc >= fromUtc && s.SaleUtc < toUtc)
                    .SumAsync(s => (decimal?)s.Total) ?? 0m;

                TodayCount = await db.Sales
                    .CountAsync(s => s.WorkspaceId == workspaceId && s.SaleUtc >= fromUtc && s.SaleUtc < toUtc);

                ProductCount = await db.Products
                    .CountAsync(p => p.WorkspaceId == workspaceId);

                VendorCount = await db.Vendors
                    .CountAsync(v => v.WorkspaceId == workspaceId);

                LocationCount = await db.Locations
                    .CountAsync(l => l.WorkspaceId == workspaceId);

                // Counts only assignments that have no end time or whose end is not yet past.
                AssignmentCount = await db.VendorLocationAssignments
                    .CountAsync(a =>
                        a.WorkspaceId == workspaceId &&
                        (a.EndUtc == null || a.EndUtc >= DateTime.UtcNow));

                // Sums the line totals of today's sale items that are attributed to a vendor;
                // items with a null VendorId are left out.
                VendorSalesToday = await db.SaleItems
                    .Where(i =>
                        i.WorkspaceId == workspaceId &&
                        i.VendorId != null &&
                        i.Sale != null &&
                        i.Sale.SaleUtc >= fromUtc &&
                        i.Sale.SaleUtc < toUtc)
                    .SumAsync(i => (decimal?)i.LineTotal) ?? 0m;

                // Products with a ReorderLevel of 0 or below are not tracked. With a level of 5,
                // an OnHand of 4 counts as low and 5 does not.
                LowStockCount = await db.Products
                    .CountAsync(p =>
                        p.WorkspaceId == workspaceId &&
                        p.ReorderLevel > 0 &&
                        p.OnHand < p.ReorderLevel);

                // Because && short-circuits, the AnyAsync query is skipped entirely for local-only
                // licenses.
                _needsSetup = !_isLocalLicenseOnlyWithoutSync &&
                              !await db.AppSettings.AsNoTracking()
                                  .AnyAsync(a => a.WorkspaceId == workspaceId);

                // Takes the five newest sales from any date, not just today. ItemCount sums the
                // quantities, so lines of 2 and 3 give 5, and a sale with no items gives 0.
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
                        ItemCount = db.SaleItems
                            .Where(i => i.SaleId == s.Id)
                            .Sum(i => (int?)i.Quantity) ?? 0,
                        Subtotal = s.Subtotal,
                        TaxTotal = s.TaxTotal,
                        Total = s.Total,
                        TipAmount = s.TipAmount,
                        Payment = s.PaymentType.ToString()
                    })
                    .ToListAsync();
            }
            finally
            {
                // Clears the loading flag even when one of the queries throws.
                _loading = false;
            }
        }

        /// <summary>
        /// Matching is a case-insensitive substring test, so " Credit Card " gets the card badge. A
        /// value containing both "cash" and "card" gets the cash badge, because cash is checked
        /// first.
        /// </summary>
        private static string PaymentBadgeClass(string payment)
        {
            if (payment == null) return "st-badge-other";

            var p = payment.Trim().ToLowerInvariant();
            if (p.Contains("cash")) return "st-badge-cash";
            if (p.Contains("card")) return "st-badge-card";
            return "st-badge-other";
        }

        /// <summary>
        /// Payment defaults to "—", but the recent-sales query always sets it from PaymentType.
        /// </summary>
        private sealed class RecentSaleVm
        {
            public long Id { get; set; }
            public string SaleNumber { get; set; } = "";
            public DateTime SaleUtc { get; set; }
            public int ItemCount { get; set; } = 0;
            public decimal Subtotal { get; set; }
            public decimal TaxTotal { get; set; }
            public decimal Total { get; set; }
            public decimal TipAmount { get; set; }
            public string Payment { get; set; } = "—";
        }
    }
}
