/*
 * Holds one point-of-sale cart entry: product identity, price and quantity, an optional vendor and
 * location, and commission percentages captured when the line was created; CartTotals carries a
 * cart's subtotal, tax and total.
 */
namespace Dorderex.Core.POS;

public sealed class CartLine
{
    public int ProductId { get; init; }
    public string Name { get; init; } = "";
    public string Barcode { get; init; } = "";
    public decimal UnitPrice { get; set; }
    public int Quantity { get; set; } = 1;
    public bool Taxable { get; init; }

    public int? VendorId { get; init; }
    public string? VendorName { get; init; }

    public int? LocationId { get; init; }
    public string? LocationCode { get; init; }

    public string? LookupCode { get; init; }
    public string? ImageUrl { get; init; }

    public decimal? StandardCommissionPercentSnapshot { get; init; }  // global/default
    public decimal? NoUploadExtraCommissionPercentSnapshot { get; init; } // extra
    public decimal? TotalCommissionPercentSnapshot { get; init; } // standard + extra

    /// <summary>
    /// Exposes only the combined percentage, while the standard and extra parts stay readable
    /// separately.
    /// </summary>
    public decimal? CommissionPercentSnapshot
        => TotalCommissionPercentSnapshot;

    public bool IsManualVendorItem { get; init; }

    public DateTime AddedUtc { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Rounds to cents with ties away from zero, so 3 units at 1.115 give 3.345 and become 3.35,
    /// where banker's rounding would give 3.34.
    /// </summary>
    public decimal LineSubtotal => Math.Round(UnitPrice * Quantity, 2, MidpointRounding.AwayFromZero);
}

public readonly record struct CartTotals(decimal Subtotal, decimal Tax, decimal Total);
