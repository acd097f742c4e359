/*
 * Local license lifecycle: read status, activate with a key and optional machine label, refresh,
 * send heartbeats, or clear.
 */
namespace Dorderex.Local.Licensing;

public interface ILocalLicenseRuntime
{
    Task<LocalLicenseStatus> GetStatusAsync(CancellationToken cancellationToken = default);

    Task<LocalLicenseStatus> ActivateAsync(
        string licenseKey,
        string? machineLabel,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Refresh and heartbeat report success as a bool instead of returning a status.
    /// </summary>
    Task<bool> TryRefreshAsync(CancellationToken cancellationToken = default);

    Task<bool> SendHeartbeatAsync(CancellationToken cancellationToken = default);

    Task ClearAsync(CancellationToken cancellationToken = default);
}
