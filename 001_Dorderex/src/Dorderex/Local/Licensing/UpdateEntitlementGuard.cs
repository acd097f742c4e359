/*
 * Refuses updates when they are disabled, allows them when there is no end date, and otherwise
 * requires the end to be after the current UTC time.
 */
namespace Dorderex.Local.Licensing;

public static class UpdateEntitlementGuard
{
    public static bool CanUpdate(bool updatesEnabled, DateTime? updatesUntilUtc)
    {
        if (!updatesEnabled)
            return false;

        if (!updatesUntilUtc.HasValue)
            return true;

        return updatesUntilUtc.Value > DateTime.UtcNow;
    }
}
