/*
 * A support request with name, email, subject, category and message. Unlike most entities, its
 * user and workspace ids are optional.
 */
namespace Dorderex.Data.Entities.Support;

public class SupportMessage
{
    public int Id { get; set; }
    public string? UserId { get; set; }
    public Guid? WorkspaceId { get; set; }
    public string Name { get; set; } = "";
    public string Email { get; set; } = "";
    public string Subject { get; set; } = "";
    public string? Category { get; set; }
    public string Message { get; set; } = "";
    public string Status { get; set; } = "";
    public DateTime CreatedUtc { get; set; }
}
