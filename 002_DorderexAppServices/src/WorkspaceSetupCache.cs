/*
 * Keeps each workspace's setup state in memory for 20 seconds, keyed by its id. GetAsync runs the
 * evaluator only when no entry exists, and Invalidate removes the entry so the next read evaluates
 * again.
 */
using Microsoft.Extensions.Caching.Memory;
using Dorderex.Core.Setup;

namespace Dorderex.App.Services;

public sealed class WorkspaceSetupCache
{
    private readonly IMemoryCache _cache;
    private readonly WorkspaceSetupEvaluator _eval;

    public WorkspaceSetupCache(IMemoryCache cache, WorkspaceSetupEvaluator eval)
    {
        _cache = cache;
        _eval = eval;
    }

    private static string Key(Guid workspaceId) => $"setup:{workspaceId:N}";

    public async Task<WorkspaceSetupState> GetAsync(Guid workspaceId, CancellationToken ct = default)
    {
        return (await _cache.GetOrCreateAsync(Key(workspaceId), async entry =>
        {
            entry.AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(20);
            // The first caller's token governs the evaluation that fills the cache for everyone.
            return await _eval.EvaluateAsync(workspaceId, ct);
        }))!;
    }

    public void Invalidate(Guid workspaceId)
    {
        _cache.Remove(Key(workspaceId));
    }
}
