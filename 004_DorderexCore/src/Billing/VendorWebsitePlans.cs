/*
 * Maps plan strings, including alternate and older alias spellings, onto two canonical vendor
 * website plan IDs, then derives price, display name and space type from that ID. Every query
 * method calls Normalize first, so callers can pass raw stored or user-entered values. Any value
 * that does not normalize to the Pro ID, including null or unknown text, gets Starter pricing, the
 * "Vendor Website" name and the VendorWebsite space type.
 */
using Dorderex.Core.Spaces;

namespace Dorderex.Core.Billing;

public static class VendorWebsitePlans
{
    public const string StarterPlanId = "vendor-website-starter";
    public const string ProPlanId = "vendor-website-pro";

    public const decimal StarterMonthlyPrice = 9m;
    public const decimal ProMonthlyPrice = 19m;

    public static readonly string[] StarterIncludes =
    {
        "Dedicated vendor website",
        "Shareable web address",
        "Business profile",
        "Photos",
        "Social links",
        "Contact information"
    };

    public static readonly string[] ProIncludes =
    {
        "Everything in Vendor Website",
        "Product catalog",
        "Online store presentation",
        "Stripe checkout support",
        "Future custom domain support"
    };

    /// <summary>
    /// Trims the input, lowercases it with the invariant culture and turns underscores into hyphens
    /// before matching aliases. For example, " Vendor_Website_Plus " becomes "vendor-website-plus"
    /// and then ProPlanId. Null becomes an empty string, which matches no alias and is returned
    /// as-is.
    /// </summary>
    public static string Normalize(string? plan)
    {
        var value = (plan ?? "").Trim().ToLowerInvariant().Replace("_", "-");

        return value switch
        {
            "vendor-store-starter" => StarterPlanId,
            "vendor-online-store-starter" => StarterPlanId,
            "vendor-website" => StarterPlanId,
            "vendor-website-basic" => StarterPlanId,

            "vendor-store-pro" => ProPlanId,
            "vendor-online-store" => ProPlanId,
            "vendor-online-store-pro" => ProPlanId,
            "vendor-website-plus" => ProPlanId,

            _ => value
        };
    }

    public static bool IsVendorWebsitePlan(string? plan)
    {
        var normalized = Normalize(plan);

        // Returns true only when the input normalizes to one of the two canonical IDs, so
        // unrelated plan codes return false.
        return normalized == StarterPlanId || normalized == ProPlanId;
    }

    public static bool IsProPlan(string? plan)
    {
        return Normalize(plan) == ProPlanId;
    }

    public static decimal GetMonthlyPrice(string? plan)
    {
        return Normalize(plan) == ProPlanId
            ? ProMonthlyPrice
            : StarterMonthlyPrice;
    }

    public static string GetDisplayName(string? plan)
    {
        return Normalize(plan) switch
        {
            ProPlanId => "Vendor Online Store",
            StarterPlanId => "Vendor Website",
            _ => "Vendor Website"
        };
    }

    public static SpaceType GetSpaceType(string? plan)
    {
        return Normalize(plan) == ProPlanId
            ? SpaceType.VendorWebsitePro
            : SpaceType.VendorWebsite;
    }
}
