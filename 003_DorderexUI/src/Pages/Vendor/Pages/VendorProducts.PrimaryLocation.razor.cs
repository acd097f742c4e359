/*
 * Finds a vendor's primary location in a workspace by joining its unexpired location assignments
 * to active locations in that workspace and picking one by rule. Alongside this it keeps the
 * cascaded authentication state, billing entitlements and the product list as component state.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.EntityFrameworkCore;
using Dorderex.Core.Payments;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Layout.Vendor;

namespace Dorderex.UI.Pages.Vendor.Pages;

/// <summary>
/// Vendor product catalog.
/// </summary>
public partial class VendorProducts : ComponentBase
{
    private async Task<int?> TryGetPrimaryLocationIdAsync(Guid workspaceId, int vendorId, AppDbContext db)
    {
        // Sorting by IsPrimary first, then newest StartUtc, then LocationCode means that if
        // several assignments are flagged primary, the most recently started one is chosen. An
        // EndUtc equal to the current time still counts as current.
        var rows = await db.Set<VendorLocationAssignment>()
            .Join(db.Locations,
                a => a.LocationId,
                l => l.Id,
                (a, l) => new { a, l })
            .Where(x =>
                x.a.WorkspaceId == workspaceId &&
                x.a.VendorId == vendorId &&
                (x.a.EndUtc == null || x.a.EndUtc >= DateTime.UtcNow) &&
                x.l.WorkspaceId == workspaceId &&
                x.l.IsActive)
            .OrderByDescending(x => x.a.IsPrimary)
            .ThenByDescending(x => x.a.StartUtc)
            .ThenBy(x => x.l.LocationCode)
            .Select(x => new { x.a.LocationId, x.a.IsPrimary })
            .AsNoTracking()
            .ToListAsync();

        if (rows.Count == 0) return null;

        // 1) Prefer explicitly marked primary location
        var primary = rows.FirstOrDefault(x => x.IsPrimary);
        // For example, two unflagged rows return null, while a single unflagged row returns its
        // LocationId.
        if (primary is not null)
            return primary.LocationId;

        // 2) Else only if there is exactly one assigned location, it is the primary
        if (rows.Count == 1)
            return rows[0].LocationId;

        // 3) Ambiguous when multiple and none flagged as primary
        return null;
    }



    [CascadingParameter] public AuthenticationState AuthState { get; set; } = default!;
    private BillingEntitlements? _entitlements;
    private List<Product> _items = new();
}
