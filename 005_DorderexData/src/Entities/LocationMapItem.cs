namespace Dorderex.Data.Entities;

/// <summary>
/// A location as the booth map shows it; built from Location rows, not stored.
/// </summary>
public class LocationMapItem
{
    public int Id { get; set; }
    public string LocationCode { get; set; } = "";
    public string? Type { get; set; }
    public string? PricingTier { get; set; }
    public decimal? WidthFeet { get; set; }
    public decimal? DepthFeet { get; set; }
    public decimal? LayoutX { get; set; }
    public decimal? LayoutY { get; set; }
    public bool IsActive { get; set; }
    public bool IsAssignedToCurrentVendor { get; set; }
    public string? VendorDisplayName { get; set; }
}
