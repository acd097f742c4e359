namespace Dorderex.Local.Licensing;

/// <summary>
/// What the licence server granted on the last successful activation; kept to report status offline and to refresh.
/// </summary>
public sealed class LocalActivationRecord
{
    public Guid LicenseId { get; set; }
    public string LicenseKey { get; set; } = "";
    public string? Product { get; set; }
    public bool UpdatesEnabled { get; set; }
    public DateTime? UpdatesUntilUtc { get; set; }
    public bool CloudSyncEnabled { get; set; }
    public DateTime? ValidOfflineUntilUtc { get; set; }
    public string? MachineLabel { get; set; }
}
