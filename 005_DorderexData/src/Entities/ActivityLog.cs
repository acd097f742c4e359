/*
 * One workspace-scoped activity entry: who acted (optional user id and name), the action type, the
 * optional entity it touched, a summary, optional details and the time.
 */
namespace Dorderex.Data.Entities;

public class ActivityLog
{
    public long Id { get; set; }
    public Guid WorkspaceId { get; set; }
    public Workspace? Workspace { get; set; }
    public string? ActorUserId { get; set; }
    public string? ActorName { get; set; }
    public string ActionType { get; set; } = "";
    public string? EntityType { get; set; }
    public string? EntityId { get; set; }
    public string Summary { get; set; } = "";
    /// <summary>
    /// Free-form JSON text; nothing here checks its shape.
    /// </summary>
    public string? DetailsJson { get; set; }
    public DateTime CreatedUtc { get; set; }
}
