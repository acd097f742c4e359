/*
 * A contact form message sent to a workspace, with a free-text status and an optional update time.
 */
namespace Dorderex.Data.Entities;

public class PublicContactMessage
{
    public int Id { get; set; }
    public Guid WorkspaceId { get; set; }
    public string Name { get; set; } = "";
    public string Email { get; set; } = "";
    public string? Phone { get; set; }
    public string? Subject { get; set; }
    public string Message { get; set; } = "";
    public string Status { get; set; } = "";
    public DateTime CreatedUtc { get; set; }
    public DateTime? UpdatedUtc { get; set; }
}
