/*
 * Payload that ActivationTokenService serializes and signs, carrying the licence id, update and
 * cloud sync flags, issue time and offline validity window.
 */
using System;

namespace Dorderex.Core.Services;

public sealed class ActivationToken
{
    public string Product { get; set; } = "Dorderex.Local";
    public Guid LicenseId { get; set; }
    public bool UpdatesEnabled { get; set; }
    public bool CloudSyncEnabled { get; set; }
    public DateTime IssuedUtc { get; set; }
    public DateTime ValidOfflineUntilUtc { get; set; }
    public string? MachineHashB64 { get; set; }
}
