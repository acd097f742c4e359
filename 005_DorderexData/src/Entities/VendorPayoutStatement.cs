/*
 * A vendor's payout statement for one period. It carries a number and status, totals for gross
 * sales, commission, deductions and credits, and the net payout. It also records who created,
 * finalized and paid it, with payment details, and holds its lines.
 */
namespace Dorderex.Data.Entities;

public class VendorPayoutStatement
{
    public long Id { get; set; }
    public Guid WorkspaceId { get; set; }
    public int VendorId { get; set; }
    public DateTime PeriodStartUtc { get; set; }
    public DateTime PeriodEndUtc { get; set; }
    public string StatementNumber { get; set; } = "";
    public string Status { get; set; } = "";
    public decimal GrossSales { get; set; }
    public decimal CommissionTotal { get; set; }
    public decimal DeductionTotal { get; set; }
    public decimal CreditTotal { get; set; }
    /// <summary>
    /// Stored alongside the other totals; nothing here computes it from them.
    /// </summary>
    public decimal NetPayout { get; set; }
    public string? Notes { get; set; }
    public DateTime CreatedUtc { get; set; }
    public string? CreatedByUserId { get; set; }
    public DateTime? FinalizedUtc { get; set; }
    public string? FinalizedByUserId { get; set; }
    public DateTime? PaidUtc { get; set; }
    public string? PaymentMethod { get; set; }
    public string? PaymentReference { get; set; }
    public string? PaidByUserId { get; set; }
    public List<VendorPayoutStatementLine> Lines { get; set; } = new();
}
