/*
 * A booth or space in a workspace: its code, type, pricing tier, default rent, size in feet, notes
 * and sort order. It also holds a set of layout fields for placing and styling it on a map, plus
 * active, archived and ShowOnMap flags.
 */
namespace Dorderex.Data.Entities;

public class Location
{
    public int Id { get; set; }
    public Guid WorkspaceId { get; set; }
    public string LocationCode { get; set; } = "";
    public string? Name { get; set; }
    public string? Type { get; set; }
    public string? PricingTier { get; set; }
    public decimal? DefaultMonthlyRent { get; set; }
    public decimal? WidthFeet { get; set; }
    public decimal? DepthFeet { get; set; }
    public string? Notes { get; set; }
    public int? SortOrder { get; set; }
    public bool IsActive { get; set; }
    public bool IsArchived { get; set; }
    public decimal? LayoutX { get; set; }
    public decimal? LayoutY { get; set; }
    public decimal? LayoutWidth { get; set; }
    public decimal? LayoutHeight { get; set; }
    public string? LayoutShape { get; set; }
    public string? LayoutColorHex { get; set; }
    public string? LayoutLabel { get; set; }
    public string? LayoutStatus { get; set; }
    public int? LayoutSortOrder { get; set; }
    public bool ShowOnMap { get; set; }
    public DateTime CreatedUtc { get; set; }
    public DateTime UpdatedUtc { get; set; }
    /// <summary>
    /// Derived, not stored: null unless both dimensions are set. For example, 10 by 12 gives 120.
    /// </summary>
    public decimal? SquareFeet => WidthFeet is null || DepthFeet is null ? null : WidthFeet * DepthFeet;
}
