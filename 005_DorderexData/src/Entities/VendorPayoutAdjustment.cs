/*
 * A dated amount adjusting a vendor's payout, with a free-text Type, a note and an archive flag;
 * statement lines can point back to one.
 */
namespace Dorderex.Data.Entities;

public class VendorPayoutAdjustment
{
    public int Id { get; set; }
    public Guid WorkspaceId { get; set; }
    public int VendorId { get; set; }
    public DateTime EffectiveDateUtc { get; set; }
    public string Type { get; set; } = "";
    public string? Note { get; set; }
    public decimal Amount { get; set; }
    public bool IsArchived { get; set; }
    public DateTime CreatedUtc { get; set; }
}
