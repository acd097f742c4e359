namespace Dorderex.Data.Entities;

/// <summary>
/// One payment toward a sale, by kind and amount; a sale holds a list of these in Payments.
/// </summary>
public class SalePayment
{
    public long Id { get; set; }
    public long SaleId { get; set; }
    public Sale? Sale { get; set; }
    public Guid WorkspaceId { get; set; }
    public Workspace? Workspace { get; set; }
    public PaymentType PaymentType { get; set; }
    public decimal Amount { get; set; }
    public DateTime CreatedUtc { get; set; }
}
