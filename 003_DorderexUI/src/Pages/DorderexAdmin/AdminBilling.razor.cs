/*
 * Loads every workspace once, when the component initializes, into an in-memory list of billing
 * rows. Search and the plan and status filters then run over that list locally, with no further
 * database queries. Row actions use JS interop to open dashboard pages in a new browser tab or to
 * copy a value to the clipboard. Helper methods format the dates and status badges.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Dorderex.Data;

namespace Dorderex.UI.Pages.DorderexAdmin;

public partial class AdminBilling : ComponentBase
{
    [Inject] private IJSRuntime JS { get; set; } = default!;

    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;

    private bool isLoading = true;

    /// <summary>
    /// An empty or whitespace value disables that criterion.
    /// </summary>
    private string search = "";
    private string planFilter = "";
    private string statusFilter = "";

    private List<BillingRow> rows = new();

    /// <summary>
    /// Re-evaluated on every access, with no caching. Search matches name, email or either id
    /// case-insensitively, and null fields never match. Plan and status need exact, case-sensitive
    /// equality, so search "acme" matches "ACME Corp" but plan "essential" misses "Essential".
    /// </summary>
    private IEnumerable<BillingRow> FilteredRows =>
        rows.Where(x =>
            (string.IsNullOrWhiteSpace(search)
             || x.WorkspaceName.Contains(search, StringComparison.OrdinalIgnoreCase)
             || (x.OwnerEmail?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false)
             || (x.StripeCustomerId?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false)
             || (x.StripeSubscriptionId?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false))
            && (string.IsNullOrWhiteSpace(planFilter) || x.PlanName == planFilter)
            && (string.IsNullOrWhiteSpace(statusFilter) || x.BillingStatus == statusFilter));

    protected override async Task OnInitializedAsync()
    {
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // If the query throws, the method exits before the final assignment, so the flag stays
        // true.
        isLoading = true;

        // Each load gets its own context from the factory, disposed when the method ends.
        await using var db = await DbFactory.CreateDbContextAsync();

        // The rows are read-only projections, so tracking is skipped. Null plan and status become
        // "Essential" and "Unknown" inside the query, so the filters and badge classes see those
        // values.
        rows = await db.Workspaces
            .AsNoTracking()
            .OrderBy(x => x.Name)
            .Select(x => new BillingRow
            {
                WorkspaceId = x.Id,
                WorkspaceName = x.Name,
                OwnerEmail = x.OwnerEmail,
                PlanName = x.SelectedPlan ?? "Essential",
                BillingStatus = x.BillingStatus ?? "Unknown",
                StripeCustomerId = x.StripeCustomerId,
                StripeSubscriptionId = x.StripeSubscriptionId,
                TrialEndsUtc = x.TrialEndsUtc,
                CurrentPeriodEndsUtc = x.CurrentPeriodEndsUtc
            })
            .ToListAsync();

        isLoading = false;
    }

    private async Task OpenStripeCustomerAsync(string? customerId)
    {
        // A blank id returns without any JS call.
        if (string.IsNullOrWhiteSpace(customerId)) return;

        await JS.InvokeVoidAsync("open", $"https://dashboard.stripe.com/customers/{customerId}", "_blank");
    }

    private async Task OpenStripeSubscriptionAsync(string? subscriptionId)
    {
        if (string.IsNullOrWhiteSpace(subscriptionId)) return;

        await JS.InvokeVoidAsync("open", $"https://dashboard.stripe.com/subscriptions/{subscriptionId}", "_blank");
    }

    private async Task CopyAsync(string? value)
    {
        // Blank values are ignored instead of being copied.
        if (string.IsNullOrWhiteSpace(value)) return;

        await JS.InvokeVoidAsync("navigator.clipboard.writeText", value);
    }

    private static string FormatDate(DateTime? value)
    {
        if (value == null) return "—";

        // Converts using the local time zone of the process running the component.
        var local = value.Value.ToLocalTime();

        return local.ToString("MMM d, yyyy");
    }

    private static string GetBillingStatusClass(string status)
    {
        // Any unlisted status, including the "Unknown" fallback, falls to "is-muted".
        return status switch
        {
            "Active" => "is-active",
            "Trialing" => "is-info",
            "PastDue" => "is-pending",
            "Canceled" => "is-danger",
            "Incomplete" => "is-pending",
            _ => "is-muted"
        };
    }

    /// <summary>
    /// The defaults match the fallbacks used in the query.
    /// </summary>
    private sealed class BillingRow
    {
        public Guid WorkspaceId { get; set; }
        public string WorkspaceName { get; set; } = "";
        public string? OwnerEmail { get; set; }
        public string PlanName { get; set; } = "Essential";
        public string BillingStatus { get; set; } = "Unknown";
        public string? StripeCustomerId { get; set; }
        public string? StripeSubscriptionId { get; set; }
        public DateTime? TrialEndsUtc { get; set; }
        public DateTime? CurrentPeriodEndsUtc { get; set; }
    }
}
