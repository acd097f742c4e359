/*
 * Two mutable data shapes for a cart line that has a description and price but no product
 * reference. ManualCartLineInput holds the entered values. ManualCartLine adds a Key and a total
 * commission percent and computes its own subtotal. In both, Quantity defaults to 1, Taxable to
 * true and AddedUtc to the construction time.
 */
namespace Dorderex.App.Services;

public sealed class ManualCartLineInput
{
    public string Description { get; set; } = "";
    public decimal UnitPrice { get; set; }
    public int Quantity { get; set; } = 1;
    public bool Taxable { get; set; } = true;

    public int? VendorId { get; set; }
    public string? VendorName { get; set; }
    public int? LocationId { get; set; }
    public string? LocationCode { get; set; }
    public bool IsManualVendorItem { get; set; }
    public decimal? StandardCommissionPercent { get; set; }
    public decimal? NoUploadExtraCommissionPercent { get; set; }
    public DateTime AddedUtc { get; set; } = DateTime.UtcNow;
}
public sealed class ManualCartLine
{
    public Guid Key { get; set; }
    public string Description { get; set; } = "";
    public decimal UnitPrice { get; set; }
    public int Quantity { get; set; } = 1;
    public bool Taxable { get; set; } = true;
    public DateTime AddedUtc { get; set; } = DateTime.UtcNow;

    public int? VendorId { get; set; }
    public string? VendorName { get; set; }
    public int? LocationId { get; set; }
    public string? LocationCode { get; set; }
    public bool IsManualVendorItem { get; set; }
    public decimal? StandardCommissionPercent { get; set; }
    public decimal? NoUploadExtraCommissionPercent { get; set; }
    public decimal? TotalCommissionPercent { get; set; }

    /// <summary>
    /// Rounds half away from zero to cents, so 3 × 0.125 = 0.375 gives 0.38; Quantity is not
    /// checked here, so a zero or negative quantity gives a zero or negative subtotal.
    /// </summary>
    public decimal LineSubtotal => decimal.Round(UnitPrice * Quantity, 2, MidpointRounding.AwayFromZero);
}
