/*
 * Update and cloud sync rights for one licence. It has no Id of its own; LicenseId ties it to
 * License's single Entitlements reference.
 */
namespace Dorderex.Data.Entities.Licensing;

public class LicenseEntitlement
{
    public Guid LicenseId { get; set; }
    public License? License { get; set; }
    public bool UpdatesEnabled { get; set; }
    public bool CloudSyncEnabled { get; set; }
    public DateTime? CloudSyncUntilUtc { get; set; }
    public DateTime CreatedUtc { get; set; }
    public DateTime UpdatedUtc { get; set; }
}
