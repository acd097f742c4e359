/*
 * Resolves the signed-in user to an active vendor and its workspace, then flattens both into a
 * context object for the vendor portal. A caller gets null when the user is not authenticated, has
 * no NameIdentifier claim, or matches no active vendor. An optional workspaceId query parameter
 * narrows which vendor is chosen. Each call opens its own DbContext and reads without tracking, so
 * the returned entities are detached.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;
using Dorderex.Data.Entities;

namespace Dorderex.UI.Services;

public sealed class VendorPortalContextService
{
    private readonly IDbContextFactory<AppDbContext> _dbFactory;
    private readonly AuthenticationStateProvider _authProvider;
    private readonly NavigationManager _nav;

    public VendorPortalContextService(
        IDbContextFactory<AppDbContext> dbFactory,
        AuthenticationStateProvider authProvider,
        NavigationManager nav)
    {
        _dbFactory = dbFactory;
        _authProvider = authProvider;
        _nav = nav;
    }

    public async Task<VendorPortalContext?> GetCurrentAsync(CancellationToken ct = default)
    {
        var auth = await _authProvider.GetAuthenticationStateAsync();
        var user = auth.User;

        if (user.Identity?.IsAuthenticated != true)
        {
            return null;
        }

        var userId = user.FindFirstValue(ClaimTypes.NameIdentifier);
        if (string.IsNullOrWhiteSpace(userId))
        {
            return null;
        }

        // Read from the current URL before the database work, so the chosen vendor follows the
        // page being viewed.
        var requestedWorkspaceId = GetRequestedWorkspaceId();

        // The context is disposed when this method returns; only the detached entities and copied
        // values outlive it.
        await using var db = await _dbFactory.CreateDbContextAsync(ct);

        var identityUser = await db.Users
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Id == userId, ct);

        // Null when the user row is missing or has no email, which skips the email match below.
        var loginEmail = identityUser?.Email?.Trim();

        var vendor = await ResolveVendorAsync(db, userId, loginEmail, requestedWorkspaceId, ct);

        // Vendor users must be linked to a vendor profile.
        if (vendor is null)
        {
            return null;
        }

        // A missing workspace still yields a context, with the name "Store" and empty location
        // fields.
        var workspace = await db.Set<Workspace>()
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Id == vendor.WorkspaceId, ct);

        return new VendorPortalContext
        {
            UserId = userId,
            LoginEmail = loginEmail,
            VendorId = vendor.Id,
            VendorDisplayName = vendor.DisplayName,
            VendorBusinessName = vendor.BusinessName,
            VendorEmail = vendor.Email,
            WorkspaceId = vendor.WorkspaceId,
            WorkspaceName = workspace?.Name ?? "Store",
            WorkspaceCity = workspace?.City,
            WorkspaceState = workspace?.State,
            WorkspaceCountry = workspace?.Country,
            Vendor = vendor,
            Workspace = workspace
        };
    }

    /// <summary>
    /// A missing or malformed value, such as "?workspaceId=abc", gives null and means no workspace
    /// filter; repeated values are joined with commas and therefore fail to parse too.
    /// </summary>
    private Guid? GetRequestedWorkspaceId()
    {
        var uri = _nav.ToAbsoluteUri(_nav.Uri);
        var query = QueryHelpers.ParseQuery(uri.Query);

        return query.TryGetValue("workspaceId", out var raw) && Guid.TryParse(raw.ToString(), out var workspaceId)
            ? workspaceId
            : null;
    }

    /// <summary>
    /// Tries the vendor linked by user id first, then an active vendor whose email matches the
    /// login email; both steps respect the requested workspace.
    /// </summary>
    private static async Task<Vendor?> ResolveVendorAsync(
        AppDbContext db,
        string userId,
        string? loginEmail,
        Guid? requestedWorkspaceId,
        CancellationToken ct)
    {
        var vendorsByUser = db.Set<Vendor>()
            .AsNoTracking()
            .Where(x => x.UserId == userId && x.IsActive);

        if (requestedWorkspaceId.HasValue)
        {
            // With a workspace requested, a vendor in another workspace is never returned, even if
            // the user has one there.
            vendorsByUser = vendorsByUser.Where(x => x.WorkspaceId == requestedWorkspaceId.Value);
        }

        // Ordering by DisplayName gives a stable pick when a user has several active vendors.
        var vendor = await vendorsByUser
            .OrderBy(x => x.DisplayName)
            .FirstOrDefaultAsync(ct);

        if (vendor is not null)
        {
            return vendor;
        }

        // Optional recovery by matching the login email to vendor.Email.
        // This only applies to vendor rows that are active.
        if (!string.IsNullOrWhiteSpace(loginEmail))
        {
            // Both sides are lowercased so the email match ignores case.
            var normalizedLoginEmail = loginEmail.Trim().ToLower();

            var vendorsByEmail = db.Set<Vendor>()
                .AsNoTracking()
                .Where(x => x.Email != null
                            && x.Email.ToLower() == normalizedLoginEmail
                            && x.IsActive);

            if (requestedWorkspaceId.HasValue)
            {
                vendorsByEmail = vendorsByEmail.Where(x => x.WorkspaceId == requestedWorkspaceId.Value);
            }

            vendor = await vendorsByEmail
                .OrderBy(x => x.DisplayName)
                .FirstOrDefaultAsync(ct);

            if (vendor is not null)
            {
                return vendor;
            }
        }

        return null;
    }
}

/// <summary>
/// Flat copy of vendor and workspace details, with the entities kept alongside; the "Vendor" and
/// "Store" defaults apply when no value is assigned.
/// </summary>
public sealed class VendorPortalContext
{
    public string UserId { get; set; } = "";
    public string? LoginEmail { get; set; }
    public int VendorId { get; set; }
    public string VendorDisplayName { get; set; } = "Vendor";
    public string? VendorBusinessName { get; set; }
    public string? VendorEmail { get; set; }
    public Guid WorkspaceId { get; set; }
    public string WorkspaceName { get; set; } = "Store";
    public string? WorkspaceCity { get; set; }
    public string? WorkspaceState { get; set; }
    public string? WorkspaceCountry { get; set; }
    public Vendor? Vendor { get; set; }
    public Workspace? Workspace { get; set; }
}
