/*
 * One line of a sale, optionally linked to a product, vendor and location. It copies the barcode,
 * name, lookup code, price and commission figures as snapshots, so the line keeps the values it
 * was sold with.
 */
namespace Dorderex.Data.Entities;

public class SaleItem
{
    public long Id { get; set; }
    public long SaleId { get; set; }
    public Sale? Sale { get; set; }
    public Guid WorkspaceId { get; set; }
    public Workspace? Workspace { get; set; }
    public int? ProductId { get; set; }
    public Product? Product { get; set; }
    public int? VendorId { get; set; }
    public Vendor? Vendor { get; set; }
    public int? LocationId { get; set; }
    public Location? Location { get; set; }
    public string BarcodeSnapshot { get; set; } = "";
    public string NameSnapshot { get; set; } = "";
    public string? LookupCodeSnapshot { get; set; }
    public int Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public bool Taxable { get; set; }
    /// <summary>
    /// Stored, not computed here from Quantity and UnitPrice.
    /// </summary>
    public decimal LineTotal { get; set; }
    public decimal? CommissionPercentSnapshot { get; set; }
    public decimal? StandardCommissionPercentSnapshot { get; set; }
    public decimal? NoUploadExtraCommissionPercentSnapshot { get; set; }
    /// <summary>
    /// Four commission percents and one commission amount are kept as separate nullable snapshots;
    /// this class does not combine them.
    /// </summary>
    public decimal? TotalCommissionPercentSnapshot { get; set; }
    public decimal? CommissionAmountSnapshot { get; set; }
    public bool IsManualVendorItem { get; set; }
}
