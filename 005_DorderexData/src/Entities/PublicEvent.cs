/*
 * An event a workspace lists, optionally tied to a vendor. It has a required start, an optional
 * end, and separate IsPublic and IsActive flags.
 */
namespace Dorderex.Data.Entities;

public class PublicEvent
{
    public int Id { get; set; }
    public Guid WorkspaceId { get; set; }
    public int? VendorId { get; set; }
    public Vendor? Vendor { get; set; }
    public string Title { get; set; } = "";
    public string? Description { get; set; }
    public string? LocationText { get; set; }
    public string? ImageUrl { get; set; }
    public DateTime StartsUtc { get; set; }
    public DateTime? EndsUtc { get; set; }
    public bool IsPublic { get; set; }
    public bool IsActive { get; set; }
    public DateTime? UpdatedUtc { get; set; }
}
