/*
 * One sync run of a workspace: status, start and optional end time, a message, and counts of
 * products pushed, sales pushed and records pulled.
 */
namespace Dorderex.Data.Entities;

public class SyncHistory
{
    public int Id { get; set; }
    public Guid WorkspaceId { get; set; }
    public string Status { get; set; } = "";
    public DateTime StartedUtc { get; set; }
    public DateTime? CompletedUtc { get; set; }
    public string? Message { get; set; }
    public int ProductsPushed { get; set; }
    public int SalesPushed { get; set; }
    public int RecordsPulled { get; set; }
}
