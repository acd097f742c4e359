/*
 * Links a vendor to a location from a start time to an optional end time, with a primary flag and
 * an optional monthly rent override.
 */
namespace Dorderex.Data.Entities;

public class VendorLocationAssignment
{
    public int Id { get; set; }
    public Guid WorkspaceId { get; set; }
    public int VendorId { get; set; }
    public Vendor? Vendor { get; set; }
    public int LocationId { get; set; }
    public Location? Location { get; set; }
    public bool IsPrimary { get; set; }
    public DateTime StartUtc { get; set; }
    public DateTime? EndUtc { get; set; }
    public decimal? MonthlyRentOverride { get; set; }
    public DateTime CreatedUtc { get; set; }
    public DateTime UpdatedUtc { get; set; }
}
