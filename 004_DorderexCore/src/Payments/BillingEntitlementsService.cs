/*
 * BillingEntitlements is an immutable snapshot of a workspace's billing state whose stored flags
 * and dates are set by whoever builds it; only the marketplace-sync, vendor-management, cloud-plan
 * and local-only properties are computed here. Those read MonthlyPlan in two ways: NormalizePlan
 * maps legacy and alias spellings for the sync check, while
 * PlanEntitlements.GetCloudPlanEntitlements matches only trimmed, lowercased exact names and falls
 * back to the essential tier's limits.
 */
using System;

namespace Dorderex.Core.Payments
{
    public sealed record BillingEntitlements
    {
        public Guid WorkspaceId { get; init; }
        public DateTime UtcNow { get; init; }

        // Trial
        public DateTime? TrialEndsUtc { get; init; }
        public bool IsTrialActive { get; init; }
        public int? TrialDaysLeft { get; init; }

        public string? MonthlyPlan { get; init; }

        // Subscription
        public DateTime? PaidThruUtc { get; init; }
        public bool HasActiveSubscription { get; init; }
        public int? PaidDaysLeft { get; init; }

        // Grace
        public DateTime? GraceUntilUtc { get; init; }
        public bool IsInGrace { get; init; }

        public bool HasLocalLicense { get; init; }
        public bool HasLicenseUpdates { get; init; }
        public DateTime? UpdatesUntilUtc { get; init; }
        public bool AreUpdatesActive { get; init; }

        public bool HasCloudSync { get; init; }
        public DateTime? CloudSyncPaidThruUtc { get; init; }
        public bool IsCloudSyncActive { get; init; }

        // Convenience (“can the app unlock full features?”)
        public bool HasAnyAccess { get; init; }

        /// <summary>
        /// True when cloud sync is active, or when MonthlyPlan normalizes to one of three sync plan
        /// keys; e.g. "Local_Sync" becomes "local-sync" and then "local-marketplace-sync", giving
        /// access even without cloud sync.
        /// </summary>
        public bool HasMarketplaceSyncAccess
        {
            get
            {
                if (IsCloudSyncActive)
                    return true;

                var plan = NormalizePlan(MonthlyPlan);

                return plan == "local-marketplace-sync"
                    || plan == "marketplace-connection"
                    || plan == "local-plus-marketplace";
            }
        }

        /// <summary>
        /// Every result GetCloudPlanEntitlements returns, the fallback included, sets
        /// VendorPortalEnabled to true, so as written this property is true for any MonthlyPlan.
        /// </summary>
        public bool HasVendorManagementAccess =>
            HasMarketplaceSyncAccess || PlanEntitlements.GetCloudPlanEntitlements(MonthlyPlan).VendorPortalEnabled;

        /// <summary>
        /// Built fresh from the raw MonthlyPlan without NormalizePlan, so an alias such as "pro"
        /// yields the essential tier rather than growth.
        /// </summary>
        public PlanEntitlements CloudPlan => PlanEntitlements.GetCloudPlanEntitlements(MonthlyPlan);
        /// <summary>
        /// True for a workspace relying only on its local license: no active subscription and no
        /// marketplace sync from either cloud sync or the plan.
        /// </summary>
        public bool IsLocalOnlyWithoutMarketplaceSync => HasLocalLicense && !HasActiveSubscription && !HasMarketplaceSyncAccess;

        /// <summary>
        /// Trims, lowercases and turns underscores into hyphens before matching, so the spaced
        /// aliases match only with literal spaces; null becomes empty, and unmatched values pass
        /// through unchanged for the comparisons above.
        /// </summary>
        private static string NormalizePlan(string? plan)
        {
            var p = (plan ?? "").Trim().ToLowerInvariant().Replace("_", "-");

            return p switch
            {
                "starter" => "essential",
                "pro" => "growth",
                "business" => "marketplace",

                "marketplace sync" => "local-marketplace-sync",
                "marketplace-sync" => "local-marketplace-sync",
                "sync" => "local-marketplace-sync",
                "local sync" => "local-marketplace-sync",
                "local-sync" => "local-marketplace-sync",
                "local marketplace sync" => "local-marketplace-sync",
                "local-marketplace-sync" => "local-marketplace-sync",


                "marketplace-connection" => "marketplace-connection",
                "local-marketplace-connection" => "marketplace-connection",
                "connected-marketplace-services" => "marketplace-connection",
                "local-connected" => "marketplace-connection",

                "local-plus-marketplace" => "local-plus-marketplace",

                _ => p
            };
        }
    }

    /// <summary>
    /// Limits and feature switches for a cloud plan tier; it is mutable, but
    /// GetCloudPlanEntitlements returns a new instance each call, so changing one result does not
    /// affect another.
    /// </summary>
    public class PlanEntitlements
    {
        public int MaxVendors { get; set; }
        public int MaxProducts { get; set; }
        public int MaxUsers { get; set; }
        public bool VendorPortalEnabled { get; set; }
        public bool PublicStorefrontEnabled { get; set; }
        public bool BoothMapsEnabled { get; set; }
        public bool ReportsEnabled { get; set; }
        public bool ApplicationsEnabled { get; set; }
        public bool ContactMessagesEnabled { get; set; }
        public bool VendorPosEnabled { get; set; }

        public string PlanKey { get; set; } = "essential";

        /// <summary>
        /// Matching ignores only surrounding whitespace and case: "Growth " gives growth, while
        /// null, empty, "pro", underscored or any other name falls to the essential tier with 10
        /// vendors, 1000 products and 3 users; only marketplace enables vendor POS.
        /// </summary>
        public static PlanEntitlements GetCloudPlanEntitlements(string? monthlyPlan)
        {
            return (monthlyPlan ?? "").Trim().ToLowerInvariant() switch
            {
                "growth" => new PlanEntitlements
                {
                    PlanKey = "growth",
                    MaxVendors = 25,
                    MaxProducts = 5000,
                    MaxUsers = 10,
                    VendorPortalEnabled = true,
                    PublicStorefrontEnabled = true,
                    BoothMapsEnabled = true,
                    ReportsEnabled = true,
                    ApplicationsEnabled = true,
                    ContactMessagesEnabled = true,
                    VendorPosEnabled = false
                },

                "marketplace" => new PlanEntitlements
                {
                    PlanKey = "marketplace",
                    MaxVendors = 250,
                    MaxProducts = 75000,
                    MaxUsers = 50,
                    VendorPortalEnabled = true,
                    PublicStorefrontEnabled = true,
                    BoothMapsEnabled = true,
                    ReportsEnabled = true,
                    ApplicationsEnabled = true,
                    ContactMessagesEnabled = true,
                    VendorPosEnabled = true
                },

                _ => new PlanEntitlements
                {
                    PlanKey = "essential",
                    MaxVendors = 10,
                    MaxProducts = 1000,
                    MaxUsers = 3,
                    VendorPortalEnabled = true,
                    PublicStorefrontEnabled = true,
                    BoothMapsEnabled = true,
                    ReportsEnabled = true,
                    ApplicationsEnabled = true,
                    ContactMessagesEnabled = true,
                    VendorPosEnabled = false
                }
            };
        }
    }
}
