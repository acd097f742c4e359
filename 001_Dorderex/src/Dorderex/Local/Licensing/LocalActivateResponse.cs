namespace Dorderex.Local.Licensing;

/// <summary>
/// The licence server's answer to an activation; a refusal has Success false and the server's message.
/// </summary>
public sealed class LocalActivateResponse
{
    public bool Success { get; set; }
    public string? Message { get; set; }
    public Guid LicenseId { get; set; }
    public string? Product { get; set; }
    public bool UpdatesEnabled { get; set; }
    public DateTime? UpdatesUntilUtc { get; set; }
    public bool CloudSyncEnabled { get; set; }
    public DateTime? ValidOfflineUntilUtc { get; set; }
}
