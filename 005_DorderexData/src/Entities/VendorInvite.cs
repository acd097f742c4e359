/*
 * An invite token for one vendor, with an optional email, an expiry time and an optional
 * acceptance time; IVendorInviteService creates these and looks them up.
 */
namespace Dorderex.Data.Entities;

public class VendorInvite
{
    public int Id { get; set; }
    public Guid WorkspaceId { get; set; }
    public int VendorId { get; set; }
    public Vendor? Vendor { get; set; }
    public string? Email { get; set; }
    public string Token { get; set; } = "";
    public DateTime ExpiresUtc { get; set; }
    public DateTime? AcceptedUtc { get; set; }
    public DateTime CreatedUtc { get; set; }
}
