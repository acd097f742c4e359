namespace Dorderex.Data.Entities;

/// <summary>
/// The next sale sequence number for one workspace on one sale date.
/// </summary>
public class SaleNumberCounter
{
    public Guid WorkspaceId { get; set; }
    public DateTime SaleDateUtc { get; set; }
    public int NextSequence { get; set; }
    public DateTime UpdatedUtc { get; set; }
}
