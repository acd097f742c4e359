/*
 * Manages the workspace and billing rows created at signup. CreateWorkspaceShellAsync adds a
 * workspace and its billing row in one transaction and returns the new id.
 * FinalizeWorkspaceForSignupAsync requires that the user's WorkspaceId already equal that id; it
 * then rewrites the name, the plan and the billing. DeleteWorkspaceShellAsync removes both rows.
 * Plan strings are mapped to canonical names through aliases, and an unrecognized plan becomes
 * empty, meaning no selected plan. All methods share the injected AppDbContext and its change
 * tracker.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;
using Dorderex.Data.Entities;

namespace Dorderex.App.Services;

/// <summary>
/// Provisions a workspace + ApplicationUser association used by multi‑tenant Dorderex.
/// </summary>
public sealed class WorkspaceProvisioningService
{
    private readonly AppDbContext _db;
    private readonly UserManager<ApplicationUser> _users;

    public WorkspaceProvisioningService(AppDbContext db, UserManager<ApplicationUser> users)
    {
        _db = db;
        _users = users;
    }

    /// <summary>
    /// Creates the tenant row and its initial billing row.
    /// </summary>
    public async Task<Guid> CreateWorkspaceShellAsync(string workspaceName, string plan)
    {
        // Plan is normalized before validation, so " Pro " becomes "growth".
        plan = NormalizePlan(plan);
        workspaceName = (workspaceName ?? string.Empty).Trim();
        // Length is checked after trimming: "  A " becomes "A", which has length 1 and throws.
        if (workspaceName.Length < 2 || workspaceName.Length > 120)
            throw new InvalidOperationException("Business name must be 2–120 characters.");

        // An unknown plan such as "enterprise" is downgraded to empty rather than rejected, and is
        // stored as a null SelectedPlan.
        if (!IsKnownPlan(plan))
            plan = "";

        // Both saves run in one transaction, so if the billing insert fails, the workspace insert
        // is not committed.
        await using var tx = await _db.Database.BeginTransactionAsync();

        var nowUtc = DateTime.UtcNow;
        var ws = new Workspace
        {
            Id = Guid.NewGuid(),
            Name = workspaceName,
            CreatedUtc = nowUtc,
            SelectedPlan = string.IsNullOrWhiteSpace(plan) ? null : plan,
            IsSetupComplete = false,
            SetupCompletedUtc = null
        };

        _db.Workspaces.Add(ws);
        await _db.SaveChangesAsync();

        // trialEligible is false, so no trial end date is set at creation.
        var billing = BuildInitialBilling(ws.Id, plan, trialEligible: false);
        _db.WorkspaceBilling.Add(billing);
        await _db.SaveChangesAsync();

        await tx.CommitAsync();
        return ws.Id;
    }

    public async Task DeleteWorkspaceShellAsync(Guid workspaceId)
    {
        // A missing workspace returns quietly, so repeated deletes do nothing.
        var ws = await _db.Workspaces.SingleOrDefaultAsync(x => x.Id == workspaceId);
        if (ws is null)
            return;

        // Billing and workspace removals go out in the same save.
        var wb = await _db.WorkspaceBilling.SingleOrDefaultAsync(x => x.WorkspaceId == workspaceId);
        if (wb is not null)
            _db.WorkspaceBilling.Remove(wb);

        _db.Workspaces.Remove(ws);
        await _db.SaveChangesAsync();
    }

    public async Task FinalizeWorkspaceForSignupAsync(
        string userId,
        Guid workspaceId,
        string workspaceName,
        string plan)
    {
        plan = NormalizePlan(plan);
        workspaceName = (workspaceName ?? string.Empty).Trim();
        if (workspaceName.Length < 2 || workspaceName.Length > 120)
            throw new InvalidOperationException("Business name must be 2–120 characters.");

        if (!IsKnownPlan(plan))
            plan = "";

        await using var tx = await _db.Database.BeginTransactionAsync();

        var ws = await _db.Workspaces.SingleOrDefaultAsync(x => x.Id == workspaceId);
        if (ws is null)
            throw new InvalidOperationException("Workspace shell not found.");

        var appUser = await _users.FindByIdAsync(userId)
                      ?? throw new InvalidOperationException("User not found.");
        // Stops a user from finalizing a workspace they are not attached to.
        if (appUser.WorkspaceId != workspaceId)
            throw new InvalidOperationException("User is not attached to the expected workspace.");

        ws.Name = workspaceName;
        ws.SelectedPlan = string.IsNullOrWhiteSpace(plan) ? null : plan;

        // Creates the billing row if it does not exist; otherwise the plan is re-applied to the
        // existing row.
        var billing = await _db.WorkspaceBilling.SingleOrDefaultAsync(x => x.WorkspaceId == workspaceId);
        if (billing is null)
        {
            billing = BuildInitialBilling(workspaceId, plan, trialEligible: false);
            _db.WorkspaceBilling.Add(billing);
        }
        else
        {
            ApplyPlanToBilling(billing, plan, trialEligible: false);
            billing.UpdatedUtc = DateTime.UtcNow;
        }

        await _db.SaveChangesAsync();
        await tx.CommitAsync();
    }

    /// <summary>
    /// Trims, lowercases and turns underscores into hyphens, then maps aliases. For example,
    /// "License_Local" becomes "license-local", then "local"; "ADDON_UPDATES" becomes "updates".
    /// Unmatched values are returned unchanged for IsKnownPlan to reject.
    /// </summary>
    private static string NormalizePlan(string? plan)
    {
        var p = (plan ?? string.Empty).Trim().ToLowerInvariant();
        p = p.Replace("_", "-");

        if (p == "starter")
            p = "essential";
        if (p == "pro")
            p = "growth";
        if (p == "business")
            p = "marketplace";

        if (p is "local-license" or "license" or "license-local" or "license-local-basic" or "license-local-vendor-market" or "local-vendor-market")
            p = "local";
        if (p is "marketplace-connection" or "local-marketplace-connection" or "local-plus-marketplace")
            p = "local-marketplace-sync";
        if (p == "license-updates")
            p = "updates";
        if (p == "addon-updates")
            p = "updates";

        return p;
    }

    /// <summary>
    /// Empty is listed, so "no plan" passes as known.
    /// </summary>
    private static bool IsKnownPlan(string? plan) =>
        plan is "essential" or "growth" or "marketplace" or "local" or "local-marketplace-sync" or "updates" or "";

    private static WorkspaceBilling BuildInitialBilling(Guid workspaceId, string plan, bool trialEligible)
    {
        var now = DateTime.UtcNow;
        var b = new WorkspaceBilling
        {
            WorkspaceId = workspaceId,
            CreatedUtc = now,
            UpdatedUtc = now
        };
        ApplyPlanToBilling(b, plan, trialEligible);
        return b;
    }

    /// <summary>
    /// Monthly plans (including empty) set MonthlyPlan, clear the license and update fields, and
    /// leave the paid-through and grace dates as they are. License-type plans clear every listed
    /// billing field. Any other value leaves the row unchanged.
    /// </summary>
    private static void ApplyPlanToBilling(WorkspaceBilling b, string? plan, bool trialEligible)
    {
        var now = DateTime.UtcNow;
        var p = (plan ?? string.Empty).Trim().ToLowerInvariant();
        p = NormalizePlan(p);

        // Trials apply only to growth: true with "pro" stays true, but true with "essential"
        // becomes false.
        trialEligible = trialEligible && p == "growth";

        if (p is "" or "essential" or "growth" or "marketplace")
        {
            b.MonthlyPlan = p is "essential" or "growth" or "marketplace" ? p : null;
            if (trialEligible)
                b.TrialEndsUtc = b.TrialEndsUtc ?? now.AddDays(14);
            else
                b.TrialEndsUtc = null;

            b.HasLocalLicense = false;
            b.HasLicenseUpdates = false;
            b.UpdatesUntilUtc = null;
            return;
        }

        if (p is "local" or "local-marketplace-sync" or "updates")
        {
            b.MonthlyPlan = null;
            b.PaidThruUtc = null;
            b.GraceUntilUtc = null;
            b.TrialEndsUtc = null;
            b.HasLocalLicense = false;
            b.HasLicenseUpdates = false;
            b.UpdatesUntilUtc = null;
            b.HasCloudSync = false;
            b.CloudSyncPaidThruUtc = null;
        }
    }

    private static DateTime MaxUtc(DateTime? a, DateTime b) =>
        a is { } x && x > b ? x : b;
}
