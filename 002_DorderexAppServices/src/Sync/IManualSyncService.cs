/*
 * Contract for probing web reachability and running a workspace's manual sync, both cancellable.
 */
namespace Dorderex.App.Services.Sync;

public interface IManualSyncService
{
    Task<bool> CanReachWebAsync(CancellationToken cancellationToken = default);
    Task<ManualSyncResult> RunManualSyncAsync(Guid workspaceId, CancellationToken cancellationToken = default);
}
