/*
 * One newsletter subscriber of a workspace, with both an IsActive flag and an optional
 * UnsubscribedUtc time.
 */
namespace Dorderex.Data.Entities;

public class NewsletterSignup
{
    public int Id { get; set; }
    public Guid WorkspaceId { get; set; }
    public string? Name { get; set; }
    public string Email { get; set; } = "";
    public string? Phone { get; set; }
    public string? Source { get; set; }
    public bool IsActive { get; set; }
    public DateTime? UnsubscribedUtc { get; set; }
    public DateTime CreatedUtc { get; set; }
}
