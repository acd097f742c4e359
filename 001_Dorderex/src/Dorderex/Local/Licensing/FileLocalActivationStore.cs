/*
 * Persists the single activation record as JSON at one path, which is resolved to an absolute path
 * once at construction. Loading returns null when the file is absent, saving overwrites the file,
 * and clearing deletes it.
 */
using System.Text.Json;
using Microsoft.Extensions.Configuration;

namespace Dorderex.Local.Licensing;

/// <summary>
/// Keeps the activation record as a JSON file at the "Licensing:ActivationStorePath" setting.
/// </summary>
public sealed class FileLocalActivationStore : ILocalActivationStore
{
    private readonly string _path;

    /// <summary>
    /// A missing setting fails at construction, not on first use. A relative path is resolved
    /// against the current working directory.
    /// </summary>
    public FileLocalActivationStore(IConfiguration cfg)
        => _path = Path.GetFullPath(cfg["Licensing:ActivationStorePath"] ?? throw new InvalidOperationException("Licensing:ActivationStorePath missing"));

    public async Task<LocalActivationRecord?> LoadAsync(CancellationToken cancellationToken = default)
    {
        if (!File.Exists(_path))
            return null;

        await using var stream = File.OpenRead(_path);
        return await JsonSerializer.DeserializeAsync<LocalActivationRecord>(stream, cancellationToken: cancellationToken);
    }

    public async Task SaveAsync(LocalActivationRecord record, CancellationToken cancellationToken = default)
    {
        // Creates the parent folder on the first save, and File.Create then truncates any earlier
        // record.
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        await using var stream = File.Create(_path);
        await JsonSerializer.SerializeAsync(stream, record, cancellationToken: cancellationToken);
    }

    public Task ClearAsync(CancellationToken cancellationToken = default)
    {
        // File.Delete does not throw when the file is already gone, so clearing twice is harmless.
        File.Delete(_path);
        return Task.CompletedTask;
    }
}
