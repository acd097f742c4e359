/*
 * Keeps per-workspace billing state in WorkspaceBilling rows and turns it into entitlements. Each
 * method opens its own DbContext from the factory. EnsureTrialStartedAsync and
 * ApplyPlanSelectionAsync write the row. GetEntitlementsAsync reads it together with active
 * "Dorderex.Local" licence records, and HasAccessAsync just returns that result's HasAnyAccess.
 * Incoming plan codes pass through NormalizePlan, so only six codes ever reach the row.
 */
using Microsoft.EntityFrameworkCore;
using Dorderex.Core.Payments;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.Data.Entities.Licensing;
using System;
using System.Threading.Tasks;

namespace Dorderex.Core.Services;

public sealed class BillingGate : IBillingGate
{
    private readonly IDbContextFactory<AppDbContext> _dbFactory;

    public BillingGate(IDbContextFactory<AppDbContext> dbFactory)
        => _dbFactory = dbFactory;

    /// <summary>
    /// A trial is set only when none exists, so repeated calls never extend it. For example,
    /// trialDays 14 at 10:00 on day one gives a trial end of 10:00 on day fifteen.
    /// </summary>
    public async Task EnsureTrialStartedAsync(Guid workspaceId, int trialDays = 14)
    {
        await using var db = await _dbFactory.CreateDbContextAsync();

        var now = DateTime.UtcNow;

        var row = await db.WorkspaceBilling
            .SingleOrDefaultAsync(x => x.WorkspaceId == workspaceId);

        if (row is null)
        {
            row = new WorkspaceBilling
            {
                WorkspaceId = workspaceId,
                TrialEndsUtc = now.AddDays(trialDays),
                CreatedUtc = now,
                UpdatedUtc = now
            };
            db.WorkspaceBilling.Add(row);
            await db.SaveChangesAsync();
            return;
        }

        // A row can exist without a trial end, for example one created by ApplyPlanSelectionAsync,
        // and it gets one here.
        if (!row.TrialEndsUtc.HasValue)
        {
            row.TrialEndsUtc = now.AddDays(trialDays);
            row.UpdatedUtc = now;
            await db.SaveChangesAsync();
        }
    }

    public async Task ApplyPlanSelectionAsync(Guid workspaceId, string planCode)
    {
        var normalizedPlan = NormalizePlan(planCode);
        // Unknown plan codes normalize to "" and are dropped before any database work, so nothing
        // is written.
        if (string.IsNullOrWhiteSpace(normalizedPlan)) return;

        await using var db = await _dbFactory.CreateDbContextAsync();

        var now = DateTime.UtcNow;

        var row = await db.WorkspaceBilling
            .SingleOrDefaultAsync(x => x.WorkspaceId == workspaceId);

        if (row is null)
        {
            // A row created here has no trial end; only EnsureTrialStartedAsync sets one.
            row = new WorkspaceBilling
            {
                WorkspaceId = workspaceId,
                CreatedUtc = now,
                UpdatedUtc = now
            };
            db.WorkspaceBilling.Add(row);
        }

        var localMonthlyPlan =
            normalizedPlan is "essential" or "growth" or "marketplace";
        var localPerpetualPlan =
            normalizedPlan is "local" or "local-marketplace-sync";
        var licenseUpdatesPlan = normalizedPlan == "updates";

        // Monthly and perpetual plans exclude each other, so choosing either clears both before
        // one is set. "updates" leaves them as they are. Cloud sync and update flags are never
        // cleared here.
        if (localMonthlyPlan || localPerpetualPlan)
        {
            row.MonthlyPlan = null;
            row.HasLocalLicense = false;
        }

        if (localMonthlyPlan)
        {
            row.MonthlyPlan = normalizedPlan;
        }
        else if (localPerpetualPlan)
        {
            row.HasLocalLicense = true;
            if (normalizedPlan == "local-marketplace-sync")
            {
                row.HasCloudSync = true;
                // Renewal stacks from the later of now and the current paid-through date. Paid
                // through three months ahead becomes fifteen months ahead. If the date has lapsed
                // or is null, it becomes one year from now.
                row.CloudSyncPaidThruUtc = Max(now, row.CloudSyncPaidThruUtc).AddYears(1);
            }
        }
        else if (licenseUpdatesPlan)
        {
            row.HasLicenseUpdates = true;
            // Uses the same stacking rule as cloud sync, so early renewal adds a full year on top
            // of the remaining time.
            row.UpdatesUntilUtc = Max(now, row.UpdatesUntilUtc).AddYears(1);
        }

        row.UpdatedUtc = now;
        await db.SaveChangesAsync();
    }

    public async Task<bool> HasAccessAsync(Guid workspaceId)
    {
        var entitlements = await GetEntitlementsAsync(workspaceId);
        return entitlements.HasAnyAccess;
    }

    public async Task<BillingEntitlements> GetEntitlementsAsync(Guid workspaceId)
    {
        await using var db = await _dbFactory.CreateDbContextAsync();

        var now = DateTime.UtcNow;

        var row = await db.WorkspaceBilling
            .AsNoTracking()
            .SingleOrDefaultAsync(x => x.WorkspaceId == workspaceId);

        // Active "Dorderex.Local" licence records grant access even without any billing row.
        var hasActiveLocalLicense = await db.Licenses
            .AsNoTracking()
            .AnyAsync(l =>
                l.WorkspaceId == workspaceId &&
                l.Product == "Dorderex.Local" &&
                l.Status == "Active");

        // A licence grants cloud sync when its entitlements enable it and either have no end date
        // or an end date still in the future.
        var localMarketplaceEntitlementSync = await db.Licenses
            .AsNoTracking()
            .AnyAsync(l =>
                l.WorkspaceId == workspaceId &&
                l.Product == "Dorderex.Local" &&
                l.Status == "Active" &&
                l.Entitlements != null &&
                l.Entitlements.CloudSyncEnabled &&
                (!l.Entitlements.CloudSyncUntilUtc.HasValue || l.Entitlements.CloudSyncUntilUtc.Value > now));

        if (row is null)
        {
            // No billing row yet: there is no trial (or paid access) unless a local perpetual licence exists.
            return new BillingEntitlements
            {
                WorkspaceId = workspaceId,
                UtcNow = now,

                TrialEndsUtc = null,
                IsTrialActive = false,
                TrialDaysLeft = null,

                MonthlyPlan = localMarketplaceEntitlementSync
                    ? "local-marketplace-sync"
                    : null,
                PaidThruUtc = null,
                HasActiveSubscription = false,
                PaidDaysLeft = null,

                GraceUntilUtc = null,
                IsInGrace = false,

                HasLocalLicense = hasActiveLocalLicense,

                HasLicenseUpdates = false,
                UpdatesUntilUtc = null,
                AreUpdatesActive = false,

                HasCloudSync = localMarketplaceEntitlementSync,
                CloudSyncPaidThruUtc = null,
                IsCloudSyncActive = localMarketplaceEntitlementSync,

                HasAnyAccess = hasActiveLocalLicense
            };
        }

        // Every expiry check uses a strict "> now", so access ends at the exact stored instant.
        var isTrialActive = row.TrialEndsUtc.HasValue && row.TrialEndsUtc.Value > now;
        var hasPaid = row.PaidThruUtc.HasValue && row.PaidThruUtc.Value > now;
        // Grace counts only while there is no paid access. A grace date beyond a valid paid date
        // is reported as not in grace.
        var isInGrace = !hasPaid && row.GraceUntilUtc.HasValue && row.GraceUntilUtc.Value > now;

        var effectiveHasLocalLicenseFromLegacyRow = row.HasLocalLicense || hasActiveLocalLicense;
        var isCloudSyncActive =
            localMarketplaceEntitlementSync ||
            (row.HasCloudSync && row.CloudSyncPaidThruUtc.HasValue && row.CloudSyncPaidThruUtc.Value > now);
        var effectiveHasCloudSync = row.HasCloudSync || localMarketplaceEntitlementSync;
        // Active cloud sync implies updates, both in the flag and in AreUpdatesActive.
        var effectiveHasLicenseUpdates = row.HasLicenseUpdates || isCloudSyncActive;

        var areUpdatesActive =
            isCloudSyncActive ||
            (row.HasLicenseUpdates && row.UpdatesUntilUtc.HasValue && row.UpdatesUntilUtc.Value > now);
        // Cloud sync and updates alone never grant access. The row's HasLocalLicense grants it
        // even without any active licence record.
        var hasAnyServiceAccess =
            isTrialActive ||
            hasPaid ||
            isInGrace ||
            row.HasLocalLicense ||
            hasActiveLocalLicense;

        return new BillingEntitlements
        {
            WorkspaceId = workspaceId,
            UtcNow = now,

            TrialEndsUtc = row.TrialEndsUtc,
            IsTrialActive = isTrialActive,
            TrialDaysLeft = DaysLeft(row.TrialEndsUtc, now),

            MonthlyPlan = row.MonthlyPlan,
            PaidThruUtc = row.PaidThruUtc,
            HasActiveSubscription = hasPaid,
            PaidDaysLeft = DaysLeft(row.PaidThruUtc, now),

            GraceUntilUtc = row.GraceUntilUtc,
            IsInGrace = isInGrace,

            HasLocalLicense = effectiveHasLocalLicenseFromLegacyRow,

            HasLicenseUpdates = effectiveHasLicenseUpdates,
            UpdatesUntilUtc = row.UpdatesUntilUtc,
            AreUpdatesActive = areUpdatesActive,

            HasCloudSync = effectiveHasCloudSync,
            CloudSyncPaidThruUtc = row.CloudSyncPaidThruUtc,
            IsCloudSyncActive = isCloudSyncActive,

            HasAnyAccess = hasAnyServiceAccess
        };
    }

    /// <summary>
    /// Rounds up to whole days. 36 hours left gives 1.5, which becomes 2. One second left gives 1.
    /// Exactly now or past gives 0, and no date gives null.
    /// </summary>
    private static int? DaysLeft(DateTime? untilUtc, DateTime nowUtc)
    {
        if (!untilUtc.HasValue) return null;
        var remaining = untilUtc.Value - nowUtc;
        if (remaining.TotalSeconds <= 0) return 0;
        return (int)Math.Ceiling(remaining.TotalDays);
    }

    /// <summary>
    /// A null b yields a, so a missing stored date counts as now.
    /// </summary>
    private static DateTime Max(DateTime a, DateTime? b)
        => (b.HasValue && b.Value > a) ? b.Value : a;

    /// <summary>
    /// Trims, lowercases and turns underscores into hyphens before matching aliases. For example, "
    /// Local_Sync " becomes "local-sync", which then maps to "local-marketplace-sync".
    /// </summary>
    private static string NormalizePlan(string? plan)
    {
        var code = (plan ?? "").Trim().ToLowerInvariant();
        code = code.Replace("_", "-");

        // Legacy compatibility: older rows / clients may still submit Starter/Pro/Business.
        if (code == "starter") code = "essential";
        if (code == "pro") code = "growth";
        if (code == "business") code = "marketplace";

        // Alias groups run in sequence and none maps into another group's inputs, so their order
        // does not change the result.
        if (code is
            "local-license" or
            "license" or
            "license-local" or
            "license-local-basic" or
            "license-local-vendor-market" or
            "local-vendor-market")
        {
            code = "local";
        }

        if (code is
            "marketplace-connection" or
            "local-marketplace-connection" or
            "local-plus-marketplace" or
            "sync" or
            "local-sync")
        {
            code = "local-marketplace-sync";
        }

        if (code == "license-updates")
            code = "updates";

        if (code == "addon-updates")
            code = "updates";

        // Anything outside these six codes returns "", which callers treat as "ignore".
        var allowed =
            code is "essential" or
            "growth" or
            "marketplace" or
            "local" or
            "local-marketplace-sync" or
            "updates";

        return allowed ? code : "";
    }
}
