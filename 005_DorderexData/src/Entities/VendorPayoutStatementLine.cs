/*
 * One line of a payout statement, with a type, description and amount. It can point back to a
 * sale, a sale item or a payout adjustment, and is ordered by SortOrder.
 */
namespace Dorderex.Data.Entities;

public class VendorPayoutStatementLine
{
    public long Id { get; set; }
    public long VendorPayoutStatementId { get; set; }
    public Guid WorkspaceId { get; set; }
    public int VendorId { get; set; }
    public DateTime EntryUtc { get; set; }
    public string Type { get; set; } = "";
    public string Description { get; set; } = "";
    public decimal Amount { get; set; }
    public long? SaleId { get; set; }
    public long? SaleItemId { get; set; }
    public int? VendorPayoutAdjustmentId { get; set; }
    public int SortOrder { get; set; }
}
