/*
 * Maps plan codes to vendor limits, product limits and display names. Every lookup first passes
 * the code through Normalize, so older plan names resolve to the current ones.
 */
namespace Dorderex.Data.Billing;

/// <summary>
/// Per-plan limits as the pricing and checkout pages state them; 0 or null means no limit.
/// </summary>
public static class PlanLimits
{
    /// <summary>
    /// Null becomes empty, then the code is trimmed and lowercased. Starter, pro and business
    /// become essential, growth and marketplace, and any other value passes through unchanged. For
    /// example, " Pro " gives growth.
    /// </summary>
    private static string Normalize(string? plan) => (plan ?? "").Trim().ToLowerInvariant() switch
    {
        "starter" => "essential",
        "pro" => "growth",
        "business" => "marketplace",
        var p => p
    };

    /// <summary>
    /// An unknown or empty code gives 0. For example, "business" normalizes to marketplace and
    /// gives 250.
    /// </summary>
    public static int GetVendorLimit(string? planCode) => Normalize(planCode) switch
    {
        "essential" => 10,
        "growth" => 25,
        "marketplace" => 250,
        _ => 0
    };

    public static int? GetVendorProductLimit(string? plan) => Normalize(plan) switch
    {
        "essential" => 100,
        "growth" => 200,
        "marketplace" => 300,
        _ => null
    };

    /// <summary>
    /// "local-marketplace-sync" has a display name here, but it falls to the defaults (0 and null)
    /// in the two limit lookups.
    /// </summary>
    public static string GetDisplayName(string? planCode) => Normalize(planCode) switch
    {
        "essential" => "Essential",
        "growth" => "Growth",
        "marketplace" => "Marketplace",
        "local-marketplace-sync" => "Local Vendor Market + Sync",
        _ => "Current"
    };
}
