/*
 * Heartbeat payload with the license id, machine fingerprint and app version.
 */
namespace Dorderex.Local.Licensing;

public sealed record LocalHeartbeatRequest(
    Guid LicenseId,
    string MachineFingerprint,
    string AppVersion
);
