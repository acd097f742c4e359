/*
 * A marker on a workspace's layout, placed by X, Y and rotation. It is kept apart from Location's
 * own layout fields.
 */
namespace Dorderex.Data.Entities;

public class LayoutMarker
{
    public int Id { get; set; }
    public Guid WorkspaceId { get; set; }
    public string MarkerType { get; set; } = "";
    public string? Label { get; set; }
    public decimal LayoutX { get; set; }
    public decimal LayoutY { get; set; }
    public decimal Rotation { get; set; }
    public bool IsActive { get; set; }
}
