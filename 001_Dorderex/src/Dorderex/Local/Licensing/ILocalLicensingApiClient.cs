/*
 * Sends activation and heartbeat requests to the licensing service; only activation returns a
 * response.
 */
namespace Dorderex.Local.Licensing;

public interface ILocalLicensingApiClient
{
    Task<LocalActivateResponse> ActivateAsync(
        LocalActivateRequest request,
        CancellationToken cancellationToken = default);

    Task HeartbeatAsync(
        LocalHeartbeatRequest request,
        CancellationToken cancellationToken = default);
}
