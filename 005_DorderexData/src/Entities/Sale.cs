/*
 * A sale in a workspace, identified by SaleNumber. It holds the payment kind and text method,
 * provider details, payment status and money totals, along with its line items and payments.
 */
namespace Dorderex.Data.Entities;

public class Sale
{
    public long Id { get; set; }
    public Guid WorkspaceId { get; set; }
    public Workspace? Workspace { get; set; }
    public string SaleNumber { get; set; } = "";
    public DateTime SaleUtc { get; set; }
    public PaymentType PaymentType { get; set; }
    public string PaymentMethod { get; set; } = "";
    public string? PaymentProvider { get; set; }
    public string? ExternalPaymentReference { get; set; }
    public DateTime? PaidUtc { get; set; }
    public string PaymentStatus { get; set; } = "";
    public decimal Subtotal { get; set; }
    public decimal TaxTotal { get; set; }
    public decimal TipAmount { get; set; }
    /// <summary>
    /// Stored, not computed; nothing here checks it against Subtotal, TaxTotal and TipAmount.
    /// </summary>
    public decimal Total { get; set; }
    public List<SaleItem> Items { get; set; } = new();
    public List<SalePayment> Payments { get; set; } = new();
}
