/*
 * The workspace record that other entities point at through WorkspaceId. It holds the name, chosen
 * plan and setup state, public slug, contact and address details, and public inquiry settings. It
 * also holds online checkout and Stripe connected-account flags, plus billing fields from the
 * owner email to the trial and period end dates.
 */
namespace Dorderex.Data.Entities;

public class Workspace
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public DateTime CreatedUtc { get; set; }
    public string? SelectedPlan { get; set; }
    public bool IsSetupComplete { get; set; }
    public DateTime? SetupCompletedUtc { get; set; }
    public string? PublicSlug { get; set; }
    public string? LogoUrl { get; set; }
    public string? Phone { get; set; }
    public string? FacebookUrl { get; set; }
    public string? PublicHours { get; set; }
    public string? AddressLine1 { get; set; }
    public string? AddressLine2 { get; set; }
    public string? City { get; set; }
    public string? State { get; set; }
    public string? PostalCode { get; set; }
    public string? Country { get; set; }
    public string? PublicInquiryEmail { get; set; }
    public string? PublicInquiryPhone { get; set; }
    public string? PublicInquiryInstructions { get; set; }
    public bool EnablePublicInquiryForm { get; set; }
    public bool OnlineCheckoutEnabled { get; set; }
    public string? StripeConnectedAccountId { get; set; }
    public bool StripeChargesEnabled { get; set; }
    public bool StripePayoutsEnabled { get; set; }
    public bool StripeDetailsSubmitted { get; set; }
    public string? OwnerEmail { get; set; }
    public string? BillingStatus { get; set; }
    /// <summary>
    /// WorkspaceBilling has its own StripeCustomerId and StripeSubscriptionId fields; nothing here
    /// keeps the two in step.
    /// </summary>
    public string? StripeCustomerId { get; set; }
    public string? StripeSubscriptionId { get; set; }
    public DateTime? TrialEndsUtc { get; set; }
    public DateTime? CurrentPeriodEndsUtc { get; set; }
}
