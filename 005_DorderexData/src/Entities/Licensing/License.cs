/*
 * A product licence owned by a workspace. It holds its key only as a hash plus the last four
 * characters, an activation cap, validity and heartbeat times, revocation details and the last
 * licence email sent. It has one optional entitlement row and a list of machine activations.
 */
namespace Dorderex.Data.Entities.Licensing;

public class License
{
    public Guid Id { get; set; }
    public Guid WorkspaceId { get; set; }
    public string? OwnerUserId { get; set; }
    public string Product { get; set; } = "";
    public string? Plan { get; set; }
    public string Status { get; set; } = "";
    public string LicenseKeyHash { get; set; } = "";
    /// <summary>
    /// Lets the key be shown in part without storing it in full.
    /// </summary>
    public string LicenseKeyLast4 { get; set; } = "";
    public int MaxActivations { get; set; }
    public DateTime? ValidUntilUtc { get; set; }
    public DateTime? LastHeartbeatUtc { get; set; }
    public DateTime? RevokedUtc { get; set; }
    public string? RevokeReason { get; set; }
    public DateTime? LastLicenseEmailSentUtc { get; set; }
    public string? LastLicenseEmailStatus { get; set; }
    public string? LastLicenseEmailTo { get; set; }
    public DateTime CreatedUtc { get; set; }
    public DateTime UpdatedUtc { get; set; }
    public LicenseEntitlement? Entitlements { get; set; }
    public List<LicenseActivation> Activations { get; set; } = new();
}
