/*
 * Declares per-workspace billing operations: starting a trial (14 days by default), applying a
 * chosen plan code, testing access and reading entitlements.
 */
using Dorderex.Core.Payments;

namespace Dorderex.Core.Services;

public interface IBillingGate
{
    Task EnsureTrialStartedAsync(Guid workspaceId, int trialDays = 14);

    Task ApplyPlanSelectionAsync(Guid workspaceId, string planCode);

    Task<bool> HasAccessAsync(Guid workspaceId);

    Task<BillingEntitlements> GetEntitlementsAsync(Guid workspaceId);
}
