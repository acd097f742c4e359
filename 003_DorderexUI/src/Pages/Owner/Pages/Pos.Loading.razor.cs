/*
 * Loads everything the POS page needs when it first renders. It shows a loading overlay, then
 * checks in order: sign-in, POS permission, the user record, that the user has a workspace, that
 * the URL workspace matches it, billing access (outside local mode) and setup completion. A failed
 * check redirects with a full page reload, except a missing workspace, which shows an error on the
 * page. When every check passes, one database context reads branding, public settings, currently
 * assigned vendors and locations, and active order-level discounts. The cart is then bound to the
 * workspace and totals are computed.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Dorderex.App.Services;
using Dorderex.Core.Licensing;
using Dorderex.Core.POS;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Layout.Owner;
using Dorderex.UI.Security;
using Dorderex.UI.Services;
using System.Linq;
using System.Security.Claims;

namespace Dorderex.UI.Pages.Owner.Pages;

public partial class Pos : ComponentBase, IDisposable
{
    protected override async Task OnInitializedAsync()
    {
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        Market = await PublicResolver.ResolveAsync();
        // State is reset before any check, so a reload clears an error left by an earlier run.
        _loading = true;
        _pageError = null;
        LoadingState.Show("Dorderex is preparing your data.");

        try
        {
            var auth = await AuthStateProvider.GetAuthenticationStateAsync();
            var principal = auth.User;

            if (principal?.Identity?.IsAuthenticated != true)
            {
                Nav.NavigateTo("/login", forceLoad: true);
                return;
            }

            if (!Dorderex.UI.Security.DorderexPermissions.CanUsePos(principal))
            {
                Nav.NavigateTo(BuildOwnerUrl("/owner"), forceLoad: true);
                return;
            }

            var user = await UserManager.GetUserAsync(auth.User);
            if (user is null)
            {
                Nav.NavigateTo("/login", forceLoad: true);
                return;
            }

            if (user.WorkspaceId == Guid.Empty)
            {
                // Unlike the redirect branches, this one stays on the page, so it clears _loading
                // itself to let the message render.
                _pageError =
                    "Your account is not attached to a workspace yet. Go to Start to finish setup.";
                _loading = false;
                return;
            }

            // A workspace id in the URL takes precedence; without one the user's own id is used,
            // so the mismatch check below passes.
            _workspaceId = GetWorkspaceIdFromUrl() ?? user.WorkspaceId;
            if (_workspaceId != user.WorkspaceId)
            {
                Nav.NavigateTo("/owner", forceLoad: true);
                return;
            }

            if (!AppMode.IsLocal)
            {
                if (!await BillingGate.HasAccessAsync(_workspaceId))
                {
                    Nav.NavigateTo(BuildOwnerUrl("/billing"), forceLoad: true);
                    return;
                }
            }

            // The cached setup status is invalidated before it is read, so onboarding finished
            // moments ago counts as complete.
            await SetupStatus.InvalidateAndRefreshAsync();
            if (!SetupStatus.IsSetupComplete)
            {
                Nav.NavigateTo(BuildOwnerUrl("/onboarding"), forceLoad: true);
                return;
            }

            await using var db = await DbFactory.CreateDbContextAsync();

            var ws = await db.Workspaces
                .Where(w => w.Id == _workspaceId)
                .Select(w => new { w.Name, w.LogoUrl })
                .FirstOrDefaultAsync();

            // A missing workspace row falls back to the label "Workspace" and a null logo.
            WorkspaceName = ws?.Name ?? "Workspace";
            LogoUrl = ws?.LogoUrl;

            var publicSettings = await db.WorkspacePublicSettings
                .AsNoTracking()
                .Where(x => x.WorkspaceId == _workspaceId)
                .Select(x => new { x.PublicSiteMode, x.ManualCardPaymentName })
                .FirstOrDefaultAsync();

            _isOwnerStoreMode = IsOwnerStoreModeValue(publicSettings?.PublicSiteMode);
            ManualCardPaymentName = NormalizeManualCardPaymentName(publicSettings?.ManualCardPaymentName);

            // Load assigned vendor and location IDs for filtering POS visibility
            var assignedVendorIds = await db.VendorLocationAssignments
                .AsNoTracking()
                .Where(x => x.WorkspaceId == _workspaceId && (x.EndUtc == null || x.EndUtc > DateTime.UtcNow))
                .Select(x => x.VendorId)
                .Distinct()
                .ToListAsync();

            // Location ids are gathered separately from vendor ids, so a vendor and a location can
            // both be listed even when no single assignment pairs them.
            var assignedLocationIds = await db.VendorLocationAssignments
                .AsNoTracking()
                .Where(x => x.WorkspaceId == _workspaceId && (x.EndUtc == null || x.EndUtc > DateTime.UtcNow))
                .Select(x => x.LocationId)
                .Distinct()
                .ToListAsync();

            // A vendor is offered only if it is active and has an assignment with no end date or
            // an end date still in the future.
            _vendorOptions = await db.Vendors
                .AsNoTracking()
                .Where(x => x.WorkspaceId == _workspaceId && x.IsActive && assignedVendorIds.Contains(x.Id))
                .OrderBy(x => x.DisplayName)
                .ToListAsync();

            _locationOptions = await db.Locations
                .AsNoTracking()
                .Where(x => x.WorkspaceId == _workspaceId && x.IsActive && assignedLocationIds.Contains(x.Id))
                .OrderBy(x => x.LocationCode)
                .ToListAsync();

            // One timestamp is used for both date bounds; a null start or end leaves that side
            // open, and a null ProductId limits the list to discounts not tied to a product.
            var now = DateTime.UtcNow;
            AvailableDiscounts = await db.Set<DiscountPromotion>()
                .AsNoTracking()
                .Where(x => x.WorkspaceId == _workspaceId)
                .Where(x => x.ProductId == null)
                .Where(x => x.IsActive)
                .Where(x => x.StartsUtc == null || x.StartsUtc <= now)
                .Where(x => x.EndsUtc == null || x.EndsUtc >= now)
                .OrderBy(x => x.Name)
                .ToListAsync();

            // Both lists must be non-empty; for example, 2 vendors and 0 locations gives false.
            HasVendorSetup = _vendorOptions.Count > 0 && _locationOptions.Count > 0;

            // The cart is bound to this workspace before its settings are refreshed and its totals
            // computed.
            Cart.SetWorkspace(_workspaceId);
            await Cart.RefreshSettingsAsync();
            Totals = await Cart.ComputeTotalsAsync();

            _loading = false;

            // Only reached on success, after _loading is cleared, so the scan input is focused on
            // a loaded page.
            RequestScanFocus();
        }
        finally
        {
            // Runs on every exit from the try, including the early redirect returns and
            // exceptions, so the overlay never stays up.
            LoadingState.Hide();
        }
    }
}
