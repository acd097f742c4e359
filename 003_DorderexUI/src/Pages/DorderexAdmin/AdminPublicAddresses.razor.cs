/*
 * Admin page that lists every workspace with a public subdomain slug and lets an admin confirm it
 * or move it back to reserved. LoadAsync joins the public settings to their workspaces, drops rows
 * with no slug, and sorts them for display. SetActiveAsync changes one settings row, saves it,
 * then calls LoadAsync so the list shows the new state. Each operation opens and disposes its own
 * database context from the factory.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;
using Dorderex.Data.Entities;

namespace Dorderex.UI.Pages.DorderexAdmin;

[Authorize]
[Layout(typeof(Dorderex.UI.Layout.Admin.DorderexAdminLayout))]
[Route("/dorderex-admin/public-addresses")]
public partial class AdminPublicAddresses : ComponentBase
{
    /// <summary>
    /// The factory gives each load or update a short-lived context rather than one context held for
    /// the page's lifetime.
    /// </summary>
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;

    private bool IsLoading = true;
    private string? Message;
    private bool IsError;

    private List<AddressRow> Addresses = new();

    private sealed class AddressRow
    {
        public int SettingsId { get; set; }
        public Guid WorkspaceId { get; set; }
        public string WorkspaceName { get; set; } = "";
        public string? Slug { get; set; }
        public string PublicSiteMode { get; set; } = "VendorMarket";
        public bool IsActive { get; set; }
        public DateTime? RequestedUtc { get; set; }

        /// <summary>
        /// A slug of "acme" shows as "acme.dorderex.com"; a null or whitespace slug shows a dash.
        /// </summary>
        public string PublicAddress =>
            string.IsNullOrWhiteSpace(Slug)
                ? "—"
                : Slug + ".dorderex.com";
    }

    protected override async Task OnInitializedAsync()
    {
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        IsLoading = true;

        await using var db = await DbFactory.CreateDbContextAsync();

        Addresses = await (
            from s in db.WorkspacePublicSettings.AsNoTracking()
            join w in db.Workspaces.AsNoTracking()
                on s.WorkspaceId equals w.Id
            select new AddressRow
            {
                SettingsId = s.Id,
                WorkspaceId = w.Id,
                WorkspaceName = w.Name ?? "Unnamed Workspace",
                Slug = s.DorderexSubdomainSlug,
                PublicSiteMode = s.PublicSiteMode ?? "VendorMarket",
                IsActive = s.DorderexSubdomainActive,
                RequestedUtc = s.DorderexSubdomainRequestedUtc
            })
            .Where(x => x.Slug != null && x.Slug != "")
            .OrderBy(x => x.IsActive)
            .ThenByDescending(x => x.RequestedUtc)
            .ToListAsync();

        IsLoading = false;
    }

    private async Task SetActiveAsync(int settingsId, bool active)
    {
        try
        {
            await using var db = await DbFactory.CreateDbContextAsync();

            var settings = await db.WorkspacePublicSettings
                .FirstOrDefaultAsync(x => x.Id == settingsId);

            if (settings is null)
            {
                Message = "Public site settings were not found.";
                IsError = true;
                return;
            }

            settings.DorderexSubdomainActive = active;
            // Moving back to reserved clears the activation time rather than keeping the old one.
            settings.DorderexSubdomainActivatedUtc = active ? DateTime.UtcNow : null;
            settings.UpdatedUtc = DateTime.UtcNow;

            await db.SaveChangesAsync();

            Message = active
                ? "Dorderex public address confirmed."
                : "Dorderex public address moved back to reserved.";

            IsError = false;

            // The list is reloaded only after a successful save; the not-found path returns early
            // without reloading.
            await LoadAsync();
        }
        catch (Exception ex)
        {
            // GetBaseException reports the innermost error, such as the database error wrapped
            // inside a save exception.
            Message = "Update failed: " + ex.GetBaseException().Message;
            IsError = true;
        }
    }

    private static string FormatDate(DateTime? value)
    {
        if (value is null)
            return "—";

        return value.Value.ToLocalTime().ToString("MMM d, yyyy h:mm tt");
    }
}
