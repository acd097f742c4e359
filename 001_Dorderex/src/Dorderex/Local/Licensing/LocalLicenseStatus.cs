namespace Dorderex.Local.Licensing;

/// <summary>
/// This device's licence state as the activation page and the access check read it.
/// </summary>
public sealed class LocalLicenseStatus
{
    public bool IsActivated { get; init; }
    public bool IsUsable { get; init; }
    public string? Product { get; init; }
    public bool UpdatesEnabled { get; init; }
    public bool CloudSyncEnabled { get; init; }
    public DateTime? ValidOfflineUntilUtc { get; init; }
    public string? Message { get; init; }
}
