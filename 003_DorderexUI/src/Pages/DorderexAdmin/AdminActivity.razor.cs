/*
 * Loads up to 500 of the newest activity log entries into flat rows once, when the component
 * initializes, and then filters them in memory for display. LoadAsync fills the rows and builds
 * the action and entity option lists from that same loaded set, so the options reflect only those
 * rows. FilteredRows is recomputed on each access and requires the search text and both filters to
 * match.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;

namespace Dorderex.UI.Pages.DorderexAdmin;

public partial class AdminActivity : ComponentBase
{
    /// <summary>
    /// Starts true because Blazor can render once before the awaited load in OnInitializedAsync
    /// finishes.
    /// </summary>
    private bool isLoading = true;

    /// <summary>
    /// An empty or whitespace-only value means no filtering by that criterion.
    /// </summary>
    private string search = "";
    private string actionFilter = "";
    private string entityFilter = "";

    private List<ActivityRow> rows = new();
    private List<string> actionOptions = new();
    private List<string> entityOptions = new();

    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;

    private IEnumerable<ActivityRow> FilteredRows
    {
        get
        {
            // A row passes the search if any text column contains it, ignoring case, and a null
            // column counts as no match; for example, "inv" matches the ActionType
            // "CreateInvoice". The action and entity filters instead need an exact, case-sensitive
            // match.
            return rows.Where(x =>
                (string.IsNullOrWhiteSpace(search) ||
                    x.ActionType.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    x.EntityType.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    x.Summary.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                    (x.ActorName?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false) ||
                    (x.WorkspaceName?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false) ||
                    (x.EntityId?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false) ||
                    (x.DetailsJson?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false)) &&
                (string.IsNullOrWhiteSpace(actionFilter) || x.ActionType == actionFilter) &&
                (string.IsNullOrWhiteSpace(entityFilter) || x.EntityType == entityFilter));
        }
    }

    protected override async Task OnInitializedAsync()
    {
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        isLoading = true;

        // A new context is created for each load and disposed when the method ends, and
        // AsNoTracking makes the rows read-only snapshots.
        await using var db = await DbFactory.CreateDbContextAsync();

        // Sorting newest-first before Take(500) means older entries are never loaded, searched or
        // filterable.
        rows = await db.ActivityLogs
            .AsNoTracking()
            .Include(x => x.Workspace)
            .OrderByDescending(x => x.CreatedUtc)
            .Take(500)
            .Select(x => new ActivityRow
            {
                Id = x.Id,
                CreatedUtc = x.CreatedUtc,
                WorkspaceId = x.WorkspaceId,
                WorkspaceName = x.Workspace != null ? x.Workspace.Name : null,
                ActorUserId = x.ActorUserId,
                ActorName = x.ActorName,
                ActionType = x.ActionType,
                EntityType = x.EntityType,
                EntityId = x.EntityId,
                Summary = x.Summary,
                DetailsJson = x.DetailsJson
            })
            .ToListAsync();

        // Blank action types are left out of the options, but rows with a blank type still show
        // when no filter is set.
        actionOptions = rows.Select(x => x.ActionType)
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Distinct()
            .OrderBy(x => x)
            .ToList();

        entityOptions = rows.Select(x => x.EntityType)
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Distinct()
            .OrderBy(x => x)
            .ToList();

        // If the query throws, this line is not reached and isLoading stays true.
        isLoading = false;
    }

    private static string FormatDate(DateTime value)
    {
        // ToLocalTime uses the process's time zone, and the format gives an abbreviated month, an
        // unpadded day and a 12-hour time with AM/PM.
        return value.ToLocalTime().ToString("MMM d, yyyy h:mm tt");
    }

    /// <summary>
    /// Holds a flat copy of each log entry, with the workspace reduced to its name.
    /// </summary>
    private sealed class ActivityRow
    {
        public long Id { get; set; }
        public DateTime CreatedUtc { get; set; }
        public Guid WorkspaceId { get; set; }
        public string? WorkspaceName { get; set; }
        public string? ActorUserId { get; set; }
        public string? ActorName { get; set; }
        public string ActionType { get; set; } = "";
        public string EntityType { get; set; } = "";
        public string? EntityId { get; set; }
        public string Summary { get; set; } = "";
        public string? DetailsJson { get; set; }
    }
}
