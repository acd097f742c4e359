/*
 * One machine's activation of a licence, identified by a machine hash, with an optional label, a
 * last-seen time and a revocation time.
 */
namespace Dorderex.Data.Entities.Licensing;

public class LicenseActivation
{
    public int Id { get; set; }
    public Guid LicenseId { get; set; }
    public License? License { get; set; }
    public string MachineHash { get; set; } = "";
    public string? MachineLabel { get; set; }
    public DateTime ActivatedUtc { get; set; }
    public DateTime? LastSeenUtc { get; set; }
    public DateTime? RevokedUtc { get; set; }
}
