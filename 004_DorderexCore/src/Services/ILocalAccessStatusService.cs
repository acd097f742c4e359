/*
 * Declares an async, cancellable check of whether local access is granted.
 */
namespace Dorderex.Core.Services;

public interface ILocalAccessStatusService
{
    Task<bool> HasLocalAccessAsync(CancellationToken ct = default);
}
