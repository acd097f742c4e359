/*
 * A hostname a workspace uses, with primary and verified flags, free-text status and SSL status,
 * notes and the last check time.
 */
namespace Dorderex.Data.Entities;

public class WorkspaceDomain
{
    public int Id { get; set; }
    public Guid WorkspaceId { get; set; }
    public Workspace? Workspace { get; set; }
    public string Hostname { get; set; } = "";
    public bool IsPrimary { get; set; }
    public bool IsVerified { get; set; }
    public string? Status { get; set; }
    public string? SslStatus { get; set; }
    public string? Notes { get; set; }
    public DateTime? LastCheckedUtc { get; set; }
    public DateTime CreatedUtc { get; set; }
    public DateTime UpdatedUtc { get; set; }
}
