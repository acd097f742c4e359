/*
 * Bundles one provisioning outcome: the license, an optional plaintext key, and outcome flags.
 */
using Dorderex.Data.Entities.Licensing;

namespace Dorderex.Core.Licensing;

/// <summary>
/// As a record, equality compares all eight values.
/// </summary>
public sealed record LicenseProvisioningResult(
    License License,
    string? PlaintextKey,
    bool EmailSent,
    bool CreatedNewLicense,
    bool UpdatedExistingLicense,
    bool AppliedAddon,
    string Plan,
    string Product);
