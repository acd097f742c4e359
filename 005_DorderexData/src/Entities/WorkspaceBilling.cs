/*
 * Billing state for a workspace, keyed by WorkspaceId with no Id of its own. It covers the monthly
 * plan; trial, paid-thru and grace dates; local licence, update and cloud sync rights with their
 * end dates; and Stripe ids.
 */
namespace Dorderex.Data.Entities;

public class WorkspaceBilling
{
    public Guid WorkspaceId { get; set; }
    public string? MonthlyPlan { get; set; }
    public DateTime? TrialEndsUtc { get; set; }
    public DateTime? PaidThruUtc { get; set; }
    public DateTime? GraceUntilUtc { get; set; }
    public bool HasLocalLicense { get; set; }
    public bool HasLicenseUpdates { get; set; }
    public DateTime? UpdatesUntilUtc { get; set; }
    public bool HasCloudSync { get; set; }
    public DateTime? CloudSyncPaidThruUtc { get; set; }
    public string? StripeCustomerId { get; set; }
    public string? StripeSubscriptionId { get; set; }
    public DateTime CreatedUtc { get; set; }
    public DateTime UpdatedUtc { get; set; }
}
