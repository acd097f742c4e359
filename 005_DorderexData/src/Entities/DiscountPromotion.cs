/*
 * A named discount in a workspace, optionally narrowed to a vendor or a product, switched by
 * IsActive and an optional start and end window.
 */
namespace Dorderex.Data.Entities;

public class DiscountPromotion
{
    public int Id { get; set; }
    public Guid WorkspaceId { get; set; }
    public int? VendorId { get; set; }
    public int? ProductId { get; set; }
    public Product? Product { get; set; }
    public string Name { get; set; } = "";
    /// <summary>
    /// Free text; how Value is read depends on this string, and no set of types is fixed here.
    /// </summary>
    public string DiscountType { get; set; } = "";
    public decimal Value { get; set; }
    public bool IsActive { get; set; }
    public DateTime? StartsUtc { get; set; }
    public DateTime? EndsUtc { get; set; }
    public DateTime CreatedUtc { get; set; }
}
