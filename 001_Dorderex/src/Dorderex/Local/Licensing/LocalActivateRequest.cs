namespace Dorderex.Local.Licensing;

/// <summary>
/// Payload asking the licence server to activate a key on this machine.
/// </summary>
public sealed record LocalActivateRequest(
    string LicenseKey,
    string MachineFingerprint,
    string MachineLabel,
    string AppVersion
);
