/*
 * Recomputes the cached setup state under a semaphore, so refreshes run one at a time. A refresh
 * is skipped when the state is loaded and the last one was within MinRefreshInterval, unless a
 * forced refresh is pending. Otherwise it reads local access, the signed-in user and their
 * workspace, evaluates setup progress, syncs the workspace's completion flag, and stores the
 * result through Set.
 */
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;

namespace Dorderex.App.Services;

public sealed partial class SetupStatusService
{
    /// <summary>
    /// Reloads auth, provisioning, local access and setup progress; throttled unless invalidated.
    /// </summary>
    public async Task RefreshAsync(CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct);
        try
        {
            var now = DateTime.UtcNow;
            // An unloaded state or a pending forced refresh always reloads, whatever the interval.
            if (!_forceNextRefresh && IsLoaded && now - _lastRefreshUtc < MinRefreshInterval)
                return;

            // The flag is cleared and the timestamp taken before loading, so a refresh that throws
            // still counts toward the interval.
            _forceNextRefresh = false;
            _lastRefreshUtc = now;

            var hasLocalAccess = await GetLocalAccessAsync(ct);
            var user = (await _auth.GetAuthenticationStateAsync()).User;
            var userId = user.FindFirstValue(ClaimTypes.NameIdentifier);

            // Signed-out users still get the local access result.
            if (user.Identity?.IsAuthenticated != true || string.IsNullOrWhiteSpace(userId))
            {
                Set(false, false, hasLocalAccess, Guid.Empty, false, false, false, true, true, 0);
                return;
            }

            await using var db = await _dbFactory.CreateDbContextAsync(ct);
            var workspaceId = await db.Users.AsNoTracking()
                .Where(u => u.Id == userId)
                .Select(u => u.WorkspaceId)
                .FirstOrDefaultAsync(ct);
            var ws = workspaceId == Guid.Empty ? null : await db.Workspaces.FirstOrDefaultAsync(w => w.Id == workspaceId, ct);

            if (ws is null)
            {
                Set(true, false, hasLocalAccess, Guid.Empty, false, false, false, false, true, 0);
                return;
            }

            var state = await new WorkspaceSetupEvaluator(db).EvaluateAsync(ws.Id, ct);
            // The progress percent counts three steps with integer division: two done gives 66,
            // and all three give 100.
            var done = (state.SettingsComplete ? 1 : 0) + (state.HasProducts ? 1 : 0) + (state.HasFirstSale ? 1 : 0);

            // Settings and a product are required; the first sale is only recommended (onboarding).
            var complete = state.SettingsComplete && state.HasProducts;
            await SyncWorkspaceSetupCompletionAsync(db, ws, complete, ct);

            Set(true, true, hasLocalAccess, ws.Id, state.SettingsComplete, state.HasProducts, state.HasFirstSale,
                complete || ws.IsSetupComplete, true, done * 100 / 3);
        }
        finally
        {
            // Released in finally, so an exception or an early return never leaves the gate held.
            _gate.Release();
        }
    }
}
