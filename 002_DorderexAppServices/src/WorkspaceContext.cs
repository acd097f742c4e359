/*
 * Finds the signed-in user's workspace id. It reads the NameIdentifier claim from the
 * authentication state, then looks up that user's WorkspaceId. The required variant throws when
 * any step fails. The optional variant turns every failure into null. A successful result is
 * cached on the instance, so later calls skip both the auth lookup and the database.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;

namespace Dorderex.App.Services;

public sealed class WorkspaceContext
{
    private readonly AuthenticationStateProvider _auth;
    private readonly AppDbContext _db;
    /// <summary>
    /// Set only after a non-empty id is found, so a failed attempt is retried on the next call.
    /// </summary>
    private Guid? _cachedWorkspaceId;

    public WorkspaceContext(AuthenticationStateProvider auth, AppDbContext db)
    {
        _auth = auth;
        _db = db;
    }

    public async Task<Guid> GetRequiredWorkspaceIdAsync()
    {
        if (_cachedWorkspaceId.HasValue)
            return _cachedWorkspaceId.Value;

        var state = await _auth.GetAuthenticationStateAsync();

        if (state.User is null || state.User.Identity?.IsAuthenticated != true)
            throw new InvalidOperationException("User is not authenticated.");

        var userId = state.User.FindFirstValue(ClaimTypes.NameIdentifier);

        if (string.IsNullOrWhiteSpace(userId))
            throw new InvalidOperationException("UserId claim not found.");

        var workspaceId = await _db.Users
            .AsNoTracking()
            .Where(u => u.Id == userId)
            .Select(u => u.WorkspaceId)
            .FirstOrDefaultAsync();

        // FirstOrDefaultAsync on a Guid column yields Guid.Empty when no user row matches, so this
        // check covers both an unknown user and a user with no workspace.
        if (workspaceId == Guid.Empty)
            throw new InvalidOperationException("WorkspaceId is missing for this user.");

        _cachedWorkspaceId = workspaceId;
        return workspaceId;
    }

    public async Task<Guid?> GetWorkspaceIdAsync()
    {
        try
        {
            return await GetRequiredWorkspaceIdAsync();
        }
        catch
        {
            return null;
        }
    }
}
