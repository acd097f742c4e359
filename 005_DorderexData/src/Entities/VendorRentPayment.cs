/*
 * A vendor's rent payment for one year and month, with the amount paid, the payment time and
 * notes.
 */
namespace Dorderex.Data.Entities;

public class VendorRentPayment
{
    public int Id { get; set; }
    public Guid WorkspaceId { get; set; }
    public int VendorId { get; set; }
    public int Year { get; set; }
    public int Month { get; set; }
    public decimal AmountPaid { get; set; }
    public DateTime PaidUtc { get; set; }
    public string? Notes { get; set; }
}
