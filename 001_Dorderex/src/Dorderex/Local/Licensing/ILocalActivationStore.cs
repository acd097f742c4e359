/*
 * Persists one local activation record, which can be loaded (possibly null), saved or cleared.
 */
namespace Dorderex.Local.Licensing;

public interface ILocalActivationStore
{
    Task<LocalActivationRecord?> LoadAsync(CancellationToken cancellationToken = default);
    Task SaveAsync(LocalActivationRecord record, CancellationToken cancellationToken = default);
    Task ClearAsync(CancellationToken cancellationToken = default);
}
