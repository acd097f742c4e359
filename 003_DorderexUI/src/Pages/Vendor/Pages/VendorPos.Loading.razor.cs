/*
 * Loads everything the vendor POS page needs before it can render. It first resolves the signed-in
 * vendor from the portal context, and sends the browser to the login page if there is none. Next
 * it gates the page on a workspace setting plus billing entitlements. It then reads workspace
 * branding, the manual card payment label, the vendor's active locations and the order-level
 * promotions that currently apply. Last, it points the shared cart at the workspace and derives
 * totals and discount state from it.
 */
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Dorderex.Core.Payments;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Layout.Vendor;
using Dorderex.UI.Services;

namespace Dorderex.UI.Pages.Vendor.Pages;

public partial class VendorPos : ComponentBase, IDisposable
{

    /// <summary>
    /// Every path clears _loading except the login redirect, which leaves the page in its loading
    /// state while the browser navigates away.
    /// </summary>
    private async Task LoadAsync()
    {
        _loading = true;
        _pageError = null;

        try
        {
            VendorPortalContext? pc = await VendorPortalContext.GetCurrentAsync();
            // An empty workspace id or a vendor id of zero or less counts as not signed in;
            // forceLoad makes a full browser reload instead of client-side routing.
            if (pc == null || pc.WorkspaceId == Guid.Empty || pc.VendorId <= 0)
            {
                Nav.NavigateTo("/vendor/login", forceLoad: true);
                return;
            }

            _workspaceId = pc.WorkspaceId;
            _vendorId = pc.VendorId;
            WorkspaceName = string.IsNullOrWhiteSpace(pc.WorkspaceName) ? "Workspace" : pc.WorkspaceName;
            VendorDisplayName = string.IsNullOrWhiteSpace(pc.VendorDisplayName) ? "Vendor" : pc.VendorDisplayName;

            // The finally block disposes this context on every exit, including the early return
            // after the plan check.
            AppDbContext db = await DbFactory.CreateDbContextAsync();
            try
            {
                // Several settings rows may exist per workspace; the most recently updated one
                // wins, and no row at all leaves POS disabled.
                AppSetting? appSetting = await db.AppSettings.AsNoTracking()
                    .Where(x => x.WorkspaceId == _workspaceId)
                    .OrderByDescending(x => x.UpdatedUtc)
                    .FirstOrDefaultAsync();
                BillingEntitlements entitle = await BillingGate.GetEntitlementsAsync(_workspaceId);
                // Both checks must pass, for example EnableVendorPos true,
                // HasMarketplaceSyncAccess false and CloudPlan.VendorPosEnabled true gives
                // enabled.
                _vendorPosEnabled = (appSetting?.EnableVendorPos ?? false) &&
                    (entitle.HasMarketplaceSyncAccess || entitle.CloudPlan.VendorPosEnabled);
                if (!_vendorPosEnabled)
                {
                    _pageError = "Vendor POS is available on the Marketplace plan.";
                    _loading = false;
                    return;
                }

                var ws = await db.Workspaces.AsNoTracking()
                    .Where(w => w.Id == _workspaceId)
                    .Select(w => new { w.Name, w.LogoUrl })
                    .FirstOrDefaultAsync();
                WorkspaceName = ws?.Name ?? WorkspaceName;
                LogoUrl = ws?.LogoUrl;
                var pubSet = await db.WorkspacePublicSettings.AsNoTracking()
                    .Where(x => x.WorkspaceId == _workspaceId)
                    .Select(x => new { x.ManualCardPaymentName })
                    .FirstOrDefaultAsync();
                ManualCardPaymentName = NormalizeManualCardPaymentName(pubSet?.ManualCardPaymentName);

                // Distinct collapses duplicate assignments of the same location. Inactive
                // locations, ended assignments and locations from other workspaces are dropped.
                _locationOptions = await db.VendorLocationAssignments
                    .Join(db.Locations, a => a.LocationId, l => l.Id, (a, l) => new { a, l })
                    .Where(x => x.a.VendorId == _vendorId && x.l.WorkspaceId == _workspaceId && x.l.IsActive
                        && (x.a.EndUtc == null || x.a.EndUtc >= DateTime.UtcNow))
                    .OrderBy(x => x.l.LocationCode)
                    .Select(x => x.l)
                    .AsNoTracking()
                    .Distinct()
                    .ToListAsync();

                // One captured instant keeps both promotion date bounds consistent.
                DateTime now = DateTime.UtcNow;
                // Only promotions without a product are kept, workspace-wide or for this vendor; a
                // null start or end date leaves that side open.
                List<DiscountPromotion> promos = await db.Set<DiscountPromotion>().AsNoTracking()
                    .Where(x => x.WorkspaceId == _workspaceId
                        && x.ProductId == null
                        && x.IsActive
                        && (x.StartsUtc == null || x.StartsUtc <= now)
                        && (x.EndsUtc == null || x.EndsUtc >= now)
                        && (x.VendorId == null || x.VendorId == _vendorId))
                    .OrderBy(x => x.Name)
                    .ToListAsync();
                AvailableDiscounts = promos;
                // With no active assigned location, the vendor counts as not set up.
                HasVendorSetup = _locationOptions.Count > 0;
                Cart.SetWorkspace(_workspaceId);
                await Cart.RefreshSettingsAsync();
                Totals = await Cart.ComputeTotalsAsync();
                DiscountPercent = Cart.DiscountPercent;
                // A zero discount leaves the input empty rather than showing 0.
                DiscountInput = DiscountPercent > 0m ? DiscountPercent : null;
                RecalcDiscountUi();
                _loading = false;
                RequestScanFocus();
            }
            finally
            {
                await db.DisposeAsync();
            }
        }
        catch (Exception ex)
        {
            // The innermost exception's message is shown as the page error.
            _pageError = ex.GetBaseException().Message;
            _loading = false;
        }
    }
}
