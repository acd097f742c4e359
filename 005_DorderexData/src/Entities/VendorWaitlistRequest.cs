/*
 * A request to join the vendor waitlist. It has the same contact and business fields as
 * VendorApplication, but a preferred booth type and no update time.
 */
namespace Dorderex.Data.Entities;

public class VendorWaitlistRequest
{
    public int Id { get; set; }
    public Guid WorkspaceId { get; set; }
    public string ContactName { get; set; } = "";
    public string? BusinessName { get; set; }
    public string Email { get; set; } = "";
    public string? Phone { get; set; }
    public string? Category { get; set; }
    public string? ProductsSold { get; set; }
    public string? PreferredBoothType { get; set; }
    public DateTime? PreferredStartDate { get; set; }
    public string? WebsiteOrSocial { get; set; }
    public string? Notes { get; set; }
    public string Status { get; set; } = "";
    public DateTime CreatedUtc { get; set; }
}
