/*
 * Per-workspace times of the first product created, first sale completed and first receipt viewed;
 * a null means that step has no recorded time.
 */
namespace Dorderex.Data.Entities;

public class WorkspaceOnboarding
{
    public Guid WorkspaceId { get; set; }
    public DateTime? FirstProductCreatedUtc { get; set; }
    public DateTime? FirstSaleCompletedUtc { get; set; }
    public DateTime? FirstReceiptViewedUtc { get; set; }
    public DateTime CreatedUtc { get; set; }
    public DateTime UpdatedUtc { get; set; }
}
