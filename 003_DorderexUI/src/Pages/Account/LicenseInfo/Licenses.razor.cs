/*
 * Code-behind for the signed-in user's license page. On first load it decides whether local
 * downloads are allowed, then reads the user's licenses, with their entitlements and activations,
 * into view rows. Deactivation marks one of the user's activations as revoked, saves the change
 * and reloads the rows. Busy and Error expose the load state to the page.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Dorderex.Data;
using Dorderex.Data.Entities.Licensing;
using Dorderex.UI.Components.Shared;


namespace Dorderex.UI.Pages.Account.LicenseInfo;

[Authorize]
[Route("/account/licenses")]
public partial class Licenses
{
    [Inject] private AppDbContext Db { get; set; } = default!;
    [Inject] private UserManager<ApplicationUser> UserManager { get; set; } = default!;
    [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;

    private bool Busy;
    private string? Error;
    private List<LicenseView>? LicensesAssigned;
    private bool _canDownloadLocal = false;
    /// <summary>
    /// Counts only non-revoked activations, and treats a null list as zero. For example, two
    /// licenses with 2 and 1 active activations give 3.
    /// </summary>
    private int TotalActiveActivations =>
        LicensesAssigned == null ? 0 : LicensesAssigned.Sum(l => l.ActiveActivations?.Count ?? 0);

    protected override async Task OnInitializedAsync()
    {
        // The gate and the refresh each look up the current user on their own, so a signed-out
        // user leaves the gate false and gets the refresh error.
        await LoadGateAsync();
        await RefreshAsync();
    }

    private async Task<ApplicationUser?> GetCurrentUserAsync()
    {
        var auth = await AuthStateProvider.GetAuthenticationStateAsync();
        // Returns null for an unauthenticated principal. Callers treat null as nothing to load or
        // change.
        if (auth.User?.Identity?.IsAuthenticated != true) return null;

        return await UserManager.GetUserAsync(auth.User);
    }

    private async Task LoadGateAsync()
    {
        var user = await GetCurrentUserAsync();
        if (user == null) return;
        // Becomes true only when the user owns at least one license whose Product is
        // "Dorderex.Local" and whose Status is "Active".
        _canDownloadLocal = await HasActiveLocalLicenseAsync(user.Id);
    }

    private async Task RefreshAsync()
    {
        Busy = true;
        Error = null;

        try
        {
            var user = await GetCurrentUserAsync();
            if (user == null)
            {
                Error = "Not signed in.";
                return;
            }

            // Reads without tracking because the rows are only displayed. The Include calls load
            // entitlements and activations in the same query.
            var licenses = await Db.Licenses
                .AsNoTracking()
                .Where(l => l.OwnerUserId == user.Id)
                .Include(l => l.Entitlements)
                .Include(l => l.Activations)
                .ToListAsync();

            // ActiveActivations keeps only activations whose RevokedUtc is null, so revoked ones
            // disappear from the view.
            LicensesAssigned = licenses.Select(l => new LicenseView
            {
                Id = l.Id,
                Product = l.Product,
                Status = l.Status,
                LicenseKeyLast4 = l.LicenseKeyLast4,
                MaxActivations = l.MaxActivations,
                Entitlements = l.Entitlements,
                ActiveActivations = l.Activations?.Where(a => a.RevokedUtc == null).ToList()
            }).ToList();
        }
        catch (Exception ex)
        {
            // The exception message is shown as is, and LicensesAssigned keeps whatever it held
            // before.
            Error = ex.Message;
        }
        finally
        {
            Busy = false;
        }
    }

    private async Task DeactivateAsync(int activationId)
    {
        var user = await GetCurrentUserAsync();
        if (user == null) return;

        // This requires tracking for update
        var act = await Db.LicenseActivations
            .Include(a => a.License)
            .FirstOrDefaultAsync(a => a.Id == activationId && a.License.OwnerUserId == user.Id);

        // The query also matches on the owner, so a null result covers both an unknown id and
        // another user's activation. In either case nothing changes.
        if (act == null) return;

        // Revocation is soft: the row stays and only gets a UTC timestamp, which the refresh then
        // filters out.
        act.RevokedUtc = DateTime.UtcNow;
        await Db.SaveChangesAsync();

        await RefreshAsync();
    }

    private async Task<bool> HasActiveLocalLicenseAsync(string userId)
    {
        return await Db.Set<License>().AnyAsync(l =>
            l.OwnerUserId == userId &&
            l.Product == "Dorderex.Local" &&
            l.Status == "Active");
    }

    /// <summary>
    /// Products without a mapping are shown by their raw product string.
    /// </summary>
    private static string GetProductDisplayName(string product) =>
        product switch
        {
            "Dorderex.Local" => "Dorderex Local License",
            _ => product
        };

    private sealed class LicenseView
    {
        public Guid Id { get; set; }
        public string Product { get; set; } = "";
        public string Status { get; set; } = "";
        public string LicenseKeyLast4 { get; set; } = "";
        public int MaxActivations { get; set; }
        public LicenseEntitlement? Entitlements { get; set; }
        public List<LicenseActivation>? ActiveActivations { get; set; }
    }

    /// <summary>
    /// Converts to the process's local time zone. A null value renders as a dash.
    /// </summary>
    private static string FormatLocal(DateTime? utc)
        => utc.HasValue ? utc.Value.ToLocalTime().ToString("MMM d, yyyy • h:mm tt") : "—";
}
