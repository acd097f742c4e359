/*
 * An inventory item of a workspace: name, barcode, optional lookup code and SKU, price and tax
 * flag, stock counts, online and featured flags, category, media links, and optional vendor and
 * location references.
 */
namespace Dorderex.Data.Entities;

public class Product
{
    public int Id { get; set; }
    public Guid WorkspaceId { get; set; }
    public string Name { get; set; } = "";
    public string Barcode { get; set; } = "";
    public string? LookupCode { get; set; }
    public decimal Price { get; set; }
    public bool Taxable { get; set; }
    /// <summary>
    /// OnHand and QuantityOnHand are two separate counts; nothing in this class keeps them equal.
    /// </summary>
    public int OnHand { get; set; }
    public int QuantityOnHand { get; set; }
    public bool IsActive { get; set; }
    public bool ShowOnline { get; set; }
    public bool IsFeatured { get; set; }
    public string? Category { get; set; }
    public string? Subcategory { get; set; }
    public string? Description { get; set; }
    public string? ImageUrl { get; set; }
    public DateTime? ImageUpdatedUtc { get; set; }
    public string? YouTubeUrl { get; set; }
    public int? ReorderLevel { get; set; }
    /// <summary>
    /// A null VendorId leaves the product without a vendor; LocationId works the same way for
    /// location.
    /// </summary>
    public int? VendorId { get; set; }
    public Vendor? Vendor { get; set; }
    public int? LocationId { get; set; }
    public Location? Location { get; set; }
    public string? VendorItemNumber { get; set; }
    public DateTime CreatedUtc { get; set; }
    public DateTime UpdatedUtc { get; set; }
    public string? ImageThumbUrl { get; set; }
    public string? Sku { get; set; }
}
