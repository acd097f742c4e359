/*
 * A visitor's enquiry about a booth. The booth label and market name are copied in as snapshots,
 * and LocationId is a bare optional id with no navigation property.
 */
namespace Dorderex.Data.Entities;

public class PublicBoothInquiry
{
    public int Id { get; set; }
    public Guid WorkspaceId { get; set; }
    public int? LocationId { get; set; }
    public string? BoothLabelSnapshot { get; set; }
    public string? MarketNameSnapshot { get; set; }
    public string Name { get; set; } = "";
    public string? BusinessName { get; set; }
    public string Email { get; set; } = "";
    public string? Phone { get; set; }
    public string? Message { get; set; }
    public string Status { get; set; } = "";
    public DateTime CreatedUtc { get; set; }
}
