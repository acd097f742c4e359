/*
 * Renders the owner-portal vendor list for a single workspace and lets managers add, edit, delete
 * and invite vendors, mark monthly rent as paid or undo it, and copy public profile links.
 * OnInitializedAsync redirects away when the app runs locally, when the user is anonymous, or when
 * the user lacks vendor permission. Otherwise LoadAsync resolves the workspace and reads the
 * plan's vendor limit and feature flags. It then fills any missing public slugs and derives this
 * month's payments and the set of overdue vendors. Rent changes use short-lived contexts from the
 * factory, while SaveAsync and DeleteAsync run on the injected context inside one transaction, so
 * a vendor row and its linked portal account commit or roll back together. Every successful change
 * ends by calling LoadAsync, which rebuilds the list and all the counters derived from it.
 */
using System.Collections.Generic;
using System.Security.Claims;
using System.Text;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Dorderex.Core.AppMode;
using Dorderex.Core.Payments;
using Dorderex.Core.Services;
using Dorderex.Data;
using Dorderex.Data.Billing;
using Dorderex.Data.Entities;
using Dorderex.Data.Services;
using Dorderex.UI.Layout.Owner;
using Dorderex.UI.Services;

namespace Dorderex.UI.Pages.Owner.VendorManagement;

using Vendor = Dorderex.Data.Entities.Vendor;

[Authorize(Roles = "Admin,Manager")]
[Layout(typeof(OwnerPortalLayout))]
[Route("/owner/vendors/list")]
public partial class VendorsList : ComponentBase
{
    [Inject] private IAppMode AppMode { get; set; } = default!;
    [Inject] private IBillingGate BillingGate { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private RoleManager<IdentityRole> RoleManager { get; set; } = default!;
    [Inject] private UserManager<ApplicationUser> UserManager { get; set; } = default!;
    [Inject] private IEmailSender EmailSender { get; set; } = default!;
    [Inject] private IVendorInviteService VendorInviteService { get; set; } = default!;
    [Inject] private AuthenticationStateProvider AuthProvider { get; set; } = default!;
    /// <summary>
    /// Supplies a fresh context for each load and rent operation; each method disposes its context
    /// when it finishes.
    /// </summary>
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
    // The context UserManager writes through, so portal-account changes share the vendor's transaction.
    [Inject] private AppDbContext Db { get; set; } = default!;
    /// <summary>
    /// Shared overlay state; each async operation shows it with a message and hides it in a finally
    /// block.
    /// </summary>
    [Inject] private VendorLoadingState LoadingState { get; set; } = default!;

    /// <summary>
    /// PageError holds page-level failures and ModalError holds failures inside the editor; each
    /// operation clears the one it may set before it starts.
    /// </summary>
    private string? PageError;
    private string? ModalError;

    /// <summary>
    /// The workspace's vendors ordered by display name, replaced on every LoadAsync; the counters
    /// below all read from this list.
    /// </summary>
    private List<Vendor> Items = new();
    private bool IsLoading = true;

    /// <summary>
    /// EditTarget null means the editor is adding a vendor, otherwise it edits that vendor; the
    /// Edit* fields are form copies and reach the entity only in SaveAsync.
    /// </summary>
    private bool ShowEditor;
    private string EditEditorTab = "details";
    private Vendor? EditTarget;

    private string EditDisplayName = "";
    private string? EditBusinessName;
    private string? EditEmail;
    private string? EditPhone;
    private decimal EditCommissionPercent;
    private decimal? EditMonthlyRent;
    private string? EditNotes;
    private bool EditIsActive = true;

    private string? EditPublicSlug;
    private bool EditVendorWebsiteEnabled;
    private bool EditVendorWebsiteAllowed;
    private DateTime? EditVendorWebsitePaidThruDate;
    private string? EditVendorWebsiteTitle;
    private string? EditVendorWebsiteTagline;
    private string? EditVendorWebsiteHeroImageUrl;
    private string? EditVendorWebsitePrimaryColor;
    private string? EditVendorWebsiteAccentColor;
    private bool EditVendorWebsiteShowProducts = true;
    private bool EditVendorWebsiteShowContactForm = true;
    private bool EditVendorWebsiteShowPhone = true;
    private bool EditVendorWebsiteShowEmail = true;
    private string? EditVendorWebsiteFacebookUrl;
    private string? EditVendorWebsiteInstagramUrl;
    private string? EditVendorWebsiteTikTokUrl;
    private string? EditVendorWebsiteYouTubeUrl;

    /// <summary>
    /// Honoured only when adding a vendor and only when the plan allows portal access; SaveAsync
    /// forces it off otherwise.
    /// </summary>
    private bool EditCreatePortalAccess;
    private string EditTemporaryPassword = "";

    private bool ShowDeleteConfirm;
    private Vendor? DeleteTarget;
    private string? DeleteError;

    /// <summary>
    /// Also receives the message shown after a profile link is copied.
    /// </summary>
    private string? InviteStatus;
    private string? InviteLink;
    private bool InviteLinkBoxVisible;

    private string? RentStatus;

    private bool _canCreateVendorPortalAccess = false;

    private bool ShowRentHistory;
    private Vendor? RentHistoryTarget;
    private List<VendorRentPayment> RentHistoryItems = new();
    private string? RentHistoryError;
    private bool IsRentHistoryLoading;

    /// <summary>
    /// Keyed by vendor id and holding one payment per vendor for the current UTC month;
    /// OverdueVendorIds holds vendors with an unpaid earlier month.
    /// </summary>
    private Dictionary<int, VendorRentPayment> CurrentMonthRentPayments = new();
    private HashSet<int> OverdueVendorIds = new();
    /// <summary>
    /// Display name shown until LoadAsync replaces it with the plan's real name.
    /// </summary>
    private string CurrentPlanName = "Essential";

    /// <summary>
    /// A value of zero or less means no limit to VendorLimitReached and to the check in SaveAsync.
    /// </summary>
    private int VendorLimit;
    private string? WorkspacePublicSlug;

    private bool _canUseVendorOps;

    private string DeleteTargetName =>
        DeleteTarget?.DisplayName ?? "";

    private string RentHistoryTargetName =>
        RentHistoryTarget?.DisplayName ?? "Vendor";

    /// <summary>
    /// Returns the current instant; callers read only Year and Month, so each read reflects the
    /// month at the moment of reading.
    /// </summary>
    private DateTime CurrentMonthUtc =>
        DateTime.UtcNow;

    private string CurrentMonthLabel =>
        new DateTime(CurrentMonthUtc.Year, CurrentMonthUtc.Month, 1)
            .ToString("MMMM yyyy");

    private int CurrentMonthPaidCount =>
        CurrentMonthRentPayments.Count;

    /// <summary>
    /// Null rent counts as zero, so only vendors with positive rent are counted.
    /// </summary>
    private int RentEligibleVendorCount =>
        Items.Count(x => (x.MonthlyRent ?? 0m) > 0m);

    private decimal CollectedThisMonthTotal =>
        CurrentMonthRentPayments.Values.Sum(x => x.AmountPaid);

    /// <summary>
    /// Rent-paying vendors with no payment this month; for example, 3 vendors with rent and 1 paid
    /// gives 2.
    /// </summary>
    private int DueThisMonthCount =>
        Items.Count(x =>
            (x.MonthlyRent ?? 0m) > 0m &&
            !CurrentMonthRentPayments.ContainsKey(x.Id));

    private int OverdueVendorCount =>
        OverdueVendorIds.Count;

    private int ActiveVendorCount =>
        Items.Count(x => x.IsActive);

    /// <summary>
    /// With a limit of 10 and 10 active vendors this is true; with a limit of 0 it is always false.
    /// </summary>
    private bool VendorLimitReached =>
        VendorLimit > 0 && ActiveVendorCount >= VendorLimit;

    /// <summary>
    /// Floors at zero, so a limit of 0 reports 0 slots remaining.
    /// </summary>
    private int VendorSlotsRemaining =>
        Math.Max(VendorLimit - ActiveVendorCount, 0);

    /// <summary>
    /// Reads the workspaceId query value and returns null when it is missing, not a GUID, or the
    /// empty GUID; GetWorkspaceIdAsync checks it against the user's own workspace before it is
    /// used.
    /// </summary>
    private Guid? GetWorkspaceIdFromUrl()
    {
        var uri = Nav.ToAbsoluteUri(Nav.Uri);
        var query = QueryHelpers.ParseQuery(uri.Query);

        if (query.TryGetValue("workspaceId", out var raw) &&
            Guid.TryParse(raw.ToString(), out var workspaceId) &&
            workspaceId != Guid.Empty)
            return workspaceId;

        return null;
    }

    /// <summary>
    /// Keeps the workspace in owner redirects, for example "/owner" becomes
    /// "/owner?workspaceId=&lt;id&gt;"; it always appends with "?", so the path passed in must have
    /// no query of its own.
    /// </summary>
    private string BuildOwnerUrl(string path)
    {
        var workspaceId = GetWorkspaceIdFromUrl();

        if (!workspaceId.HasValue || workspaceId.Value == Guid.Empty)
            return path;

        return $"{path}?workspaceId={workspaceId.Value}";
    }

    private void NavigateToCheckout()
    {
        // The return URL is escaped so its own workspaceId query stays inside the returnUrl value;
        // forceLoad performs a full page load.
        Nav.NavigateTo(BuildOwnerUrl("/checkout") + "?returnUrl=" + Uri.EscapeDataString(BuildOwnerUrl("/owner/vendors/list")), forceLoad: true);
    }

    /// <summary>
    /// Gates link copying: the vendor must be active, have its public profile enabled, and have a
    /// non-blank slug.
    /// </summary>
    private static bool CanViewPublicProfile(Vendor vendor) =>
        vendor.IsActive &&
        vendor.PublicProfileEnabled &&
        !string.IsNullOrWhiteSpace(vendor.PublicSlug);

    private static string BuildVendorPublicProfileUrl(Vendor vendor)
    {
        // Returns "#" as a placeholder when there is no slug; the absolute builder passes "#"
        // through unchanged.
        return !string.IsNullOrWhiteSpace(vendor.PublicSlug)
            ? "/vendors/" + vendor.PublicSlug
            : "#";
    }

    private string BuildVendorPublicProfileAbsoluteUrl(Vendor vendor)
    {
        var url = BuildVendorPublicProfileUrl(vendor);
        if (url == "#")
            return url;

        var baseUri = new Uri(Nav.BaseUri);
        return new Uri(baseUri, url.TrimStart('/')).ToString();
    }

    private async Task CopyVendorProfileLinkAsync(Vendor vendor)
    {
        if (!CanViewPublicProfile(vendor))
            return;

        // Calls the browser clipboard API through JS interop; the status text is set only after
        // the call completes.
        await JS.InvokeVoidAsync("navigator.clipboard.writeText", BuildVendorPublicProfileAbsoluteUrl(vendor));
        InviteStatus = "Public profile link copied.";
    }

    /// <summary>
    /// Falls back to the literal "workspace" when LoadAsync found no workspace or subdomain slug.
    /// </summary>
    private string WorkspaceSubdomainSlug =>
        !string.IsNullOrWhiteSpace(WorkspacePublicSlug) ? WorkspacePublicSlug! : "workspace";

    /// <summary>
    /// The workspace slug becomes the subdomain and the vendor slug a path segment; a blank vendor
    /// slug gives an empty string.
    /// </summary>
    private string BuildBasicProfilePreviewUrl(string vendorSlug)
    {
        if (string.IsNullOrWhiteSpace(vendorSlug))
            return "";

        return $"https://{WorkspaceSubdomainSlug}.dorderex.com/vendors/{vendorSlug}";
    }

    /// <summary>
    /// The vendor slug becomes an extra subdomain level before the workspace slug, for example
    /// vendor "bobs-jams" under workspace "market" gives host "bobs-jams.market." followed by the
    /// fixed domain.
    /// </summary>
    private string BuildVendorWebsitePreviewUrl(string vendorSlug)
    {
        if (string.IsNullOrWhiteSpace(vendorSlug))
            return "";

        return $"https://{vendorSlug}.{WorkspaceSubdomainSlug}.dorderex.com";
    }

    /// <summary>
    /// The checks run in order: local mode goes to the owner home, anonymous users go to login, and
    /// users without vendor permission go to the POS page. The finally block hides the loader on
    /// every path, redirects included.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        LoadingState.Show("Dorderex is preparing your vendors.");

        try
        {
            if (AppMode.IsLocal)
            {
                Nav.NavigateTo(BuildOwnerUrl("/owner"), forceLoad: true);
                return;
            }

            var auth = await AuthProvider.GetAuthenticationStateAsync();
            var user = auth.User;

            if (user?.Identity?.IsAuthenticated != true)
            {
                Nav.NavigateTo("/login", forceLoad: true);
                return;
            }

            if (!Dorderex.UI.Security.DorderexPermissions.CanManageVendors(user))
            {
                Nav.NavigateTo(BuildOwnerUrl("/owner/pos"), forceLoad: true);
                return;
            }

            await LoadAsync();
        }
        finally
        {
            LoadingState.Hide();
        }
    }

    /// <summary>
    /// Looks up the signed-in user's row by the name-identifier claim. A URL workspace is returned
    /// only when it equals the user's own workspace, otherwise the result is null; with no URL
    /// workspace, the user's workspace is returned. Callers treat null as "Workspace not found".
    /// </summary>
    private async Task<Guid?> GetWorkspaceIdAsync(AppDbContext db)
    {
        var urlWorkspaceId = GetWorkspaceIdFromUrl();

        var auth = await AuthProvider.GetAuthenticationStateAsync();
        var uid = auth.User.FindFirstValue(ClaimTypes.NameIdentifier);
        if (string.IsNullOrWhiteSpace(uid)) return null;

        var row = await db.Users.AsNoTracking().FirstOrDefaultAsync(x => x.Id == uid);
        if (urlWorkspaceId.HasValue)
            return row?.WorkspaceId == urlWorkspaceId.Value ? urlWorkspaceId : null;

        return row?.WorkspaceId;
    }

    private VendorRentPayment? GetCurrentMonthRentPayment(int vendorId)
    {
        return CurrentMonthRentPayments.TryGetValue(vendorId, out var payment)
            ? payment
            : null;
    }

    /// <summary>
    /// Gives each slugless vendor a slug that is unique within the list passed in, which LoadAsync
    /// fills with the whole workspace. A collision adds a numeric suffix, so two vendors named
    /// "Bob's Jams" become "bob-s-jams" and "bob-s-jams-2". It saves only when at least one slug
    /// was assigned.
    /// </summary>
    private static async Task EnsureVendorPublicSlugsAsync(AppDbContext db, Guid workspaceId, List<Vendor> vendors)
    {
        // Existing slugs are trimmed and lowercased, and the set also compares without case, so
        // "Market" and "market" count as the same slug.
        var usedSlugs = vendors
            .Where(x => !string.IsNullOrWhiteSpace(x.PublicSlug))
            .Select(x => x.PublicSlug!.Trim().ToLowerInvariant())
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        var changed = false;

        foreach (var vendor in vendors.Where(x => string.IsNullOrWhiteSpace(x.PublicSlug)))
        {
            // Falls back from display name to business name to "vendor-{Id}"; a name made only of
            // punctuation cleans to empty and also falls back to the id form.
            var baseSlug = MakeSlug(vendor.DisplayName ?? vendor.BusinessName ?? $"vendor-{vendor.Id}");
            if (string.IsNullOrWhiteSpace(baseSlug))
                baseSlug = $"vendor-{vendor.Id}";

            var slug = baseSlug;
            var n = 2;

            while (usedSlugs.Contains(slug))
                slug = TrimSlug($"{baseSlug}-{n++}");

            vendor.PublicSlug = slug;
            // The vendors were loaded with tracking in LoadAsync, so these edits are saved by
            // SaveChangesAsync below.
            vendor.UpdatedUtc = DateTime.UtcNow;
            usedSlugs.Add(slug);
            changed = true;
        }

        if (changed)
            await db.SaveChangesAsync();
    }

    /// <summary>
    /// Keeps lowercase letters and digits, turns each run of other characters into one dash, never
    /// starts with a dash, and trims a trailing one. For example, "Joe's Café &amp; Co!" becomes
    /// "joe-s-café-co", because char.IsLetterOrDigit accepts accented letters.
    /// </summary>
    private static string MakeSlug(string value)
    {
        var sb = new StringBuilder();
        var lastDash = false;

        foreach (var c in (value ?? "").Trim().ToLowerInvariant())
        {
            if (char.IsLetterOrDigit(c))
            {
                sb.Append(c);
                lastDash = false;
            }
            else if (!lastDash && sb.Length > 0)
            {
                sb.Append('-');
                lastDash = true;
            }
        }

        return TrimSlug(sb.ToString().Trim('-'));
    }

    private static string TrimSlug(string value) =>
        value.Length <= 60 ? value : value[..60].TrimEnd('-');

    /// <summary>
    /// Trims the value, returns null when it is blank, and otherwise truncates to maxLength; a
    /// 200-character title with a limit of 160 keeps its first 160 characters.
    /// </summary>
    private static string? Clean(string? value, int maxLength)
    {
        value = (value ?? "").Trim();

        if (string.IsNullOrWhiteSpace(value))
            return null;

        return value.Length <= maxLength
            ? value
            : value[..maxLength];
    }

    /// <summary>
    /// Accepts only "#" followed by 3 or 6 hex digits, so "#2563eb" and "#fff" are kept while
    /// "blue" or "#12345" become null.
    /// </summary>
    private static string? CleanColor(string? value)
    {
        value = (value ?? "").Trim();

        if (string.IsNullOrWhiteSpace(value))
            return null;

        return value.Length is 4 or 7 &&
               value[0] == '#' &&
               value.Skip(1).All(Uri.IsHexDigit)
            ? value
            : null;
    }

    private string ToLocalDateText(DateTime utc)
    {
        // Converts using the server process's local time zone, not the browser's.
        return utc.ToLocalTime().ToString("M/d/yyyy");
    }

    private static string GetMonthYearLabel(int year, int month)
    {
        return new DateTime(year, month, 1).ToString("MMMM yyyy");
    }

    /// <summary>
    /// Clears PageError and resolves the workspace; when there is none, it empties the list, the
    /// payments and the overdue set. Otherwise it loads plan data, slugs, vendors and payments on
    /// one context, so that slug fixes save through the context that loaded the vendors. Any
    /// exception becomes PageError, and IsLoading is cleared in every case.
    /// </summary>
    private async Task LoadAsync()
    {
        IsLoading = true;
        PageError = null;

        try
        {
            await using var db = await DbFactory.CreateDbContextAsync();

            var wid = await GetWorkspaceIdAsync(db);
            if (wid is null)
            {
                PageError = "Workspace not found.";
                Items = new();
                CurrentMonthRentPayments = new();
                OverdueVendorIds = new();
                return;
            }

            var entitlements = await BillingGate.GetEntitlementsAsync(wid.Value);
            // Marketplace sync access overrides the monthly plan code; PlanLimits then maps the
            // chosen code to a display name and a vendor limit.
            var planCode = entitlements.HasMarketplaceSyncAccess
                ? "local-marketplace-sync"
                : entitlements.MonthlyPlan;

            CurrentPlanName = PlanLimits.GetDisplayName(planCode);
            VendorLimit = PlanLimits.GetVendorLimit(planCode);
            // Both flags come from the same plan check.
            _canUseVendorOps = IsEssentialGrowthMarketplaceOrSync(entitlements);
            _canCreateVendorPortalAccess = IsEssentialGrowthMarketplaceOrSync(entitlements);

            WorkspacePublicSlug = await db.Workspaces
                .AsNoTracking()
                .Where(x => x.Id == wid.Value)
                .Select(x => x.PublicSlug)
                .FirstOrDefaultAsync();

            var profileSubdomain = await db.WorkspacePublicSettings
                .AsNoTracking()
                .Where(x => x.WorkspaceId == wid.Value)
                .Select(x => x.DorderexSubdomainSlug)
                .FirstOrDefaultAsync();

            // A non-blank subdomain from public settings replaces the workspace's own slug in
            // preview URLs.
            if (!string.IsNullOrWhiteSpace(profileSubdomain))
                WorkspacePublicSlug = profileSubdomain;

            // Loaded with tracking so EnsureVendorPublicSlugsAsync can save changes to these same
            // entities.
            Items = await db.Vendors
                .Where(x => x.WorkspaceId == wid.Value)
                .OrderBy(x => x.DisplayName)
                .ToListAsync();

            await EnsureVendorPublicSlugsAsync(db, wid.Value, Items);

            var currentYear = CurrentMonthUtc.Year;
            var currentMonth = CurrentMonthUtc.Month;

            // Fetches every rent payment in the workspace for all months; the current-month map
            // and the per-vendor period sets are both built in memory from this list.
            var currentMonthPayments = await db.VendorRentPayments
                .AsNoTracking()
                .Where(x => x.WorkspaceId == wid.Value)
                .ToListAsync();

            // When a vendor has several rows for this month, the one with the latest PaidUtc is
            // kept, so ToDictionary sees one entry per vendor.
            CurrentMonthRentPayments = currentMonthPayments
                .Where(x => x.Year == currentYear && x.Month == currentMonth)
                .GroupBy(x => x.VendorId)
                .Select(g => g.OrderByDescending(x => x.PaidUtc).First())
                .ToDictionary(x => x.VendorId, x => x);

            // Period keys pad the year to four digits and the month to two, so month 3 of year Y
            // becomes "Y-03"; the overdue loop below builds keys the same way.
            var paymentPeriodsByVendor = currentMonthPayments
                .GroupBy(x => x.VendorId)
                .ToDictionary(
                    g => g.Key,
                    g => g.Select(x => $"{x.Year:D4}-{x.Month:D2}").ToHashSet());

            OverdueVendorIds = new HashSet<int>();

            var currentVendorMonthStartUtc = GetMonthStartUtc(currentYear, currentMonth);

            // A vendor is overdue when it has positive rent, a known creation time and a start
            // month before this one, and any month from its start month through last month has no
            // payment. The current month never counts. For example, a vendor created three months
            // ago with payments for only the first two months is overdue because last month is
            // missing.
            foreach (var vendor in Items)
            {
                if ((vendor.MonthlyRent ?? 0m) <= 0m)
                    continue;

                var vendorCreatedUtc = GetVendorCreatedUtc(vendor);
                if (vendorCreatedUtc is null)
                    continue;

                // Normalizing to the first of the creation month means a vendor created mid-month
                // owes that whole month.
                var vendorStartUtc = new DateTime(vendorCreatedUtc.Value.Year, vendorCreatedUtc.Value.Month, 1, 0, 0, 0, DateTimeKind.Utc);

                if (vendorStartUtc >= currentVendorMonthStartUtc)
                    continue;

                paymentPeriodsByVendor.TryGetValue(vendor.Id, out var paidPeriods);
                paidPeriods ??= new HashSet<string>();

                var hasMissingPastMonth = false;

                // Stops at the first missing month, since one gap is enough to mark the vendor
                // overdue.
                foreach (var (periodYear, periodMonth) in EnumerateMonthsInclusive(vendorStartUtc, currentVendorMonthStartUtc.AddMonths(-1)))
                {
                    var periodKey = $"{periodYear:D4}-{periodMonth:D2}";

                    if (!paidPeriods.Contains(periodKey))
                    {
                        hasMissingPastMonth = true;
                        break;
                    }
                }

                if (hasMissingPastMonth)
                    OverdueVendorIds.Add(vendor.Id);
            }
        }
        catch (Exception ex)
        {
            // Shows the innermost exception message; any fields already assigned before the
            // failure keep their new values.
            PageError = ex.GetBaseException().Message;
        }
        finally
        {
            IsLoading = false;
        }
    }

    private static DateTime GetMonthStartUtc(int year, int month)
    {
        return new DateTime(year, month, 1, 0, 0, 0, DateTimeKind.Utc);
    }

    /// <summary>
    /// Yields each year and month from the start's month to the end's month inclusive, crossing
    /// year boundaries, so November to January gives three entries. It yields nothing when the
    /// start month is after the end month.
    /// </summary>
    private static IEnumerable<(int Year, int Month)> EnumerateMonthsInclusive(DateTime startUtc, DateTime endUtc)
    {
        var cursor = new DateTime(startUtc.Year, startUtc.Month, 1, 0, 0, 0, DateTimeKind.Utc);
        var end = new DateTime(endUtc.Year, endUtc.Month, 1, 0, 0, 0, DateTimeKind.Utc);

        while (cursor <= end)
        {
            yield return (cursor.Year, cursor.Month);
            cursor = cursor.AddMonths(1);
        }
    }

    /// <summary>
    /// Sync access always passes; otherwise the trimmed, lowercased plan code must be in the list,
    /// and a null or unknown code fails.
    /// </summary>
    private static bool IsEssentialGrowthMarketplaceOrSync(BillingEntitlements entitlements)
    {
        if (entitlements.HasMarketplaceSyncAccess)
            return true;

        return (entitlements.MonthlyPlan ?? "").Trim().ToLowerInvariant() switch
        {
            "starter" => true,
            "essential" => true,
            "pro" => true,
            "business" => true,
            "growth" => true,
            "marketplace" => true,
            "local-marketplace-sync" => true,
            _ => false
        };
    }

    private static DateTime? GetVendorCreatedUtc(Vendor vendor)
    {
        // A default CreatedUtc is treated as unknown, which excludes the vendor from the overdue
        // check.
        return vendor.CreatedUtc == default ? null : vendor.CreatedUtc;
    }

    private void OpenAdd()
    {
        // Uses the in-memory active count; SaveAsync checks the limit again against the database.
        if (VendorLimitReached)
        {
            PageError = $"Your current plan allows up to {VendorLimit} vendors. Upgrade to add more vendors.";
            return;
        }

        EditCreatePortalAccess = false;

        if (!_canCreateVendorPortalAccess)
            EditCreatePortalAccess = false;
        ModalError = null;
        EditTarget = null;

        EditDisplayName = "";
        EditBusinessName = "";
        EditEmail = "";
        EditPhone = "";
        EditCommissionPercent = 0m;
        EditMonthlyRent = null;
        EditNotes = "";
        EditIsActive = true;

        // Restores the website defaults, whose colours pass CleanColor, so a new vendor saves with
        // those colours unless they are changed.
        ResetVendorWebsiteEditor();

        EditCreatePortalAccess = false;
        EditTemporaryPassword = "";
        EditEditorTab = "details";
        ShowEditor = true;
    }

    /// <summary>
    /// Copies the vendor into the form fields without changing the entity. Portal creation is
    /// turned off because SaveAsync creates accounts only for new vendors, and the paid-through
    /// value keeps only its date.
    /// </summary>
    private void OpenEdit(Vendor v)
    {
        ModalError = null;
        EditTarget = v;

        EditDisplayName = v.DisplayName;
        EditBusinessName = v.BusinessName;
        EditEmail = v.Email;
        EditPhone = v.Phone;
        EditCommissionPercent = v.CommissionPercent;
        EditMonthlyRent = v.MonthlyRent;
        EditNotes = v.Notes;
        EditIsActive = v.IsActive;

        EditPublicSlug = v.PublicSlug;
        EditVendorWebsiteEnabled = v.VendorWebsiteEnabled;
        EditVendorWebsiteAllowed = v.VendorWebsiteAllowed;
        EditVendorWebsitePaidThruDate = v.VendorWebsitePaidThruUtc?.Date;
        EditVendorWebsiteTitle = v.VendorWebsiteTitle;
        EditVendorWebsiteTagline = v.VendorWebsiteTagline;
        EditVendorWebsiteHeroImageUrl = v.VendorWebsiteHeroImageUrl;
        EditVendorWebsitePrimaryColor = v.VendorWebsitePrimaryColor;
        EditVendorWebsiteAccentColor = v.VendorWebsiteAccentColor;
        EditVendorWebsiteShowProducts = v.VendorWebsiteShowProducts;
        EditVendorWebsiteShowContactForm = v.VendorWebsiteShowContactForm;
        EditVendorWebsiteShowPhone = v.VendorWebsiteShowPhone;
        EditVendorWebsiteShowEmail = v.VendorWebsiteShowEmail;
        EditVendorWebsiteFacebookUrl = v.VendorWebsiteFacebookUrl;
        EditVendorWebsiteInstagramUrl = v.VendorWebsiteInstagramUrl;
        EditVendorWebsiteTikTokUrl = v.VendorWebsiteTikTokUrl;
        EditVendorWebsiteYouTubeUrl = v.VendorWebsiteYouTubeUrl;

        EditCreatePortalAccess = false;
        EditTemporaryPassword = "";
        EditEditorTab = "details";
        ShowEditor = true;
    }

    private void SetEditorTab(string tab)
    {
        // Unknown tab names fall back to "details", so the editor always shows one of the three
        // known tabs.
        EditEditorTab = tab switch
        {
            "portal" => "portal",
            "notes" => "notes",
            _ => "details",
        };
    }

    private string EditorTabClass(string tab) =>
        EditEditorTab == tab ? "ov-editor-tab is-active" : "ov-editor-tab";

    private void ResetVendorWebsiteEditor()
    {
        EditPublicSlug = null;
        EditVendorWebsiteEnabled = false;
        EditVendorWebsiteAllowed = false;
        EditVendorWebsitePaidThruDate = null;
        EditVendorWebsiteTitle = null;
        EditVendorWebsiteTagline = null;
        EditVendorWebsiteHeroImageUrl = null;
        EditVendorWebsitePrimaryColor = "#2563eb";
        EditVendorWebsiteAccentColor = "#0f172a";
        EditVendorWebsiteShowProducts = true;
        EditVendorWebsiteShowContactForm = true;
        EditVendorWebsiteShowPhone = true;
        EditVendorWebsiteShowEmail = true;
        EditVendorWebsiteFacebookUrl = null;
        EditVendorWebsiteInstagramUrl = null;
        EditVendorWebsiteTikTokUrl = null;
        EditVendorWebsiteYouTubeUrl = null;
    }

    /// <summary>
    /// Leaves the Edit* fields as they are; OpenAdd and OpenEdit overwrite them on the next open.
    /// </summary>
    private void CloseEditor()
    {
        ModalError = null;
        ShowEditor = false;
    }

    private void AskDelete(Vendor v)
    {
        DeleteError = null;
        DeleteTarget = v;
        ShowDeleteConfirm = true;
    }

    private void CloseDeleteConfirm()
    {
        DeleteError = null;
        DeleteTarget = null;
        ShowDeleteConfirm = false;
    }

    /// <summary>
    /// Opens the modal in a loading state before querying, then loads at most 24 payments, newest
    /// first by year, month and paid time. A missing workspace or a query failure is shown inside
    /// the modal.
    /// </summary>
    private async Task OpenRentHistoryAsync(Vendor vendor)
    {
        RentHistoryTarget = vendor;
        RentHistoryError = null;
        IsRentHistoryLoading = true;
        RentHistoryItems = new();
        ShowRentHistory = true;
        LoadingState.Show("Loading vendor data...");

        try
        {
            await using var db = await DbFactory.CreateDbContextAsync();

            var wid = await GetWorkspaceIdAsync(db);
            if (wid is null)
            {
                RentHistoryError = "Workspace not found.";
                return;
            }

            RentHistoryItems = await db.VendorRentPayments
                .AsNoTracking()
                .Where(x => x.WorkspaceId == wid.Value && x.VendorId == vendor.Id)
                .OrderByDescending(x => x.Year)
                .ThenByDescending(x => x.Month)
                .ThenByDescending(x => x.PaidUtc)
                .Take(24)
                .ToListAsync();
        }
        catch (Exception ex)
        {
            RentHistoryError = ex.GetBaseException().Message;
        }
        finally
        {
            LoadingState.Hide();
            IsRentHistoryLoading = false;
        }
    }

    /// <summary>
    /// Resets every history field so the next open starts empty.
    /// </summary>
    private void CloseRentHistory()
    {
        ShowRentHistory = false;
        RentHistoryTarget = null;
        RentHistoryError = null;
        IsRentHistoryLoading = false;
        RentHistoryItems = new();
    }

    /// <summary>
    /// Requires, in this order, an active vendor, an email address and no linked portal user. It
    /// then creates an invite token, emails an HTML and a plain-text version, and also shows the
    /// link so it can be copied. Any exception becomes the status text.
    /// </summary>
    private async Task SendInviteAsync(Vendor vendor)
    {
        InviteStatus = null;
        InviteLink = null;
        InviteLinkBoxVisible = false;
        LoadingState.Show("Sending vendor invite...");

        try
        {
            if (!vendor.IsActive)
            {
                InviteStatus = "Vendor must be active before portal access can be created.";
                return;
            }

            if (string.IsNullOrWhiteSpace(vendor.Email))
            {
                InviteStatus = "Vendor must have an email address before sending an invite.";
                return;
            }

            if (!string.IsNullOrWhiteSpace(vendor.UserId))
            {
                InviteStatus = $"{vendor.DisplayName} already has portal access linked.";
                return;
            }

            var invite = await VendorInviteService.CreateInviteAsync(vendor, vendor.Email);
            // Trimming the base URI's trailing slash avoids a double slash, and the token is
            // escaped for use as a query value.
            var inviteUrl = $"{Nav.BaseUri.TrimEnd('/')}/vendor/accept-invite?token={Uri.EscapeDataString(invite.Token)}";

            await EmailSender.SendAsync(
                vendor.Email,
                "Set up your vendor portal access",
                BuildVendorInviteEmailHtml(vendor, inviteUrl),
                BuildVendorInviteEmailText(vendor, inviteUrl));

            InviteStatus = $"Portal invite emailed to {vendor.Email}.";
            InviteLink = inviteUrl;
            InviteLinkBoxVisible = true;
        }
        catch (Exception ex)
        {
            InviteStatus = ex.GetBaseException().Message;
        }
        finally
        {
            LoadingState.Hide();
        }
    }

    private static string BuildVendorInviteEmailHtml(Vendor vendor, string inviteUrl)
    {
        // The name and URL are HTML-encoded because they are placed into markup; the plain-text
        // body uses them as they are.
        var name = System.Net.WebUtility.HtmlEncode(vendor.DisplayName);
        var url = System.Net.WebUtility.HtmlEncode(inviteUrl);

        return
            $"<div style=\"font-family:Arial,sans-serif;line-height:1.55;color:#0f172a;\">" +
            $"<h2 style=\"margin:0 0 12px;\">Vendor portal invite</h2>" +
            $"<p>Hello {name},</p>" +
            $"<p>You have been invited to set up access to the vendor portal.</p>" +
            $"<p><a href=\"{url}\" style=\"display:inline-block;padding:12px 16px;border-radius:10px;background:#2563eb;color:#fff;text-decoration:none;font-weight:700;\">Create vendor access</a></p>" +
            $"<p>If the button does not work, copy and paste this link into your browser:</p>" +
            $"<p><a href=\"{url}\">{url}</a></p>" +
            $"<p>This invite expires in 7 days.</p>" +
            $"</div>";
    }

    private static string BuildVendorInviteEmailText(Vendor vendor, string inviteUrl)
    {
        return
            $"Hello {vendor.DisplayName},\n\n" +
            "You have been invited to set up access to the vendor portal.\n\n" +
            $"Create access: {inviteUrl}\n\n" +
            "This invite expires in 7 days.";
    }

    /// <summary>
    /// Requires positive rent and allows one payment per vendor per month. An existing record is
    /// reported and no new row is added. After a change the list reloads, and an open history modal
    /// for the same vendor is refreshed.
    /// </summary>
    private async Task MarkRentPaidAsync(Vendor vendor)
    {
        RentStatus = null;
        PageError = null;
        LoadingState.Show("Updating vendor data...");

        try
        {
            await using var db = await DbFactory.CreateDbContextAsync();

            var wid = await GetWorkspaceIdAsync(db);
            if (wid is null)
            {
                RentStatus = "Workspace not found.";
                return;
            }

            if ((vendor.MonthlyRent ?? 0m) <= 0m)
            {
                RentStatus = $"{vendor.DisplayName} does not have a monthly rent amount set.";
                return;
            }

            var year = CurrentMonthUtc.Year;
            var month = CurrentMonthUtc.Month;

            var existing = await db.VendorRentPayments.FirstOrDefaultAsync(x =>
                x.WorkspaceId == wid.Value &&
                x.VendorId == vendor.Id &&
                x.Year == year &&
                x.Month == month);

            if (existing is not null)
            {
                RentStatus = $"{vendor.DisplayName} is already marked paid for {CurrentMonthLabel}.";
                // Reloads even when nothing changed, so the page shows the record that already
                // exists.
                await LoadAsync();

                if (ShowRentHistory && RentHistoryTarget?.Id == vendor.Id)
                    await OpenRentHistoryAsync(vendor);

                return;
            }

            db.VendorRentPayments.Add(new VendorRentPayment
            {
                VendorId = vendor.Id,
                WorkspaceId = wid.Value,
                Year = year,
                Month = month,
                AmountPaid = vendor.MonthlyRent ?? 0m,
                PaidUtc = DateTime.UtcNow,
                Notes = null
            });

            await db.SaveChangesAsync();
            await LoadAsync();

            if (ShowRentHistory && RentHistoryTarget?.Id == vendor.Id)
                await OpenRentHistoryAsync(vendor);

            RentStatus = $"{vendor.DisplayName} marked paid for {CurrentMonthLabel}.";
        }
        catch (Exception ex)
        {
            PageError = ex.GetBaseException().Message;
        }
        finally
        {
            LoadingState.Hide();
        }
    }

    /// <summary>
    /// Removes one current-month payment found for the vendor; when none exists it reloads and
    /// reports that there was nothing to undo.
    /// </summary>
    private async Task UndoRentPaidAsync(Vendor vendor)
    {
        RentStatus = null;
        PageError = null;
        LoadingState.Show("Updating vendor data...");

        try
        {
            await using var db = await DbFactory.CreateDbContextAsync();

            var wid = await GetWorkspaceIdAsync(db);
            if (wid is null)
            {
                RentStatus = "Workspace not found.";
                return;
            }

            var year = CurrentMonthUtc.Year;
            var month = CurrentMonthUtc.Month;

            var existing = await db.VendorRentPayments.FirstOrDefaultAsync(x =>
                x.WorkspaceId == wid.Value &&
                x.VendorId == vendor.Id &&
                x.Year == year &&
                x.Month == month);

            if (existing is null)
            {
                RentStatus = $"{vendor.DisplayName} does not have a current month rent payment to undo.";
                await LoadAsync();

                if (ShowRentHistory && RentHistoryTarget?.Id == vendor.Id)
                    await OpenRentHistoryAsync(vendor);

                return;
            }

            db.VendorRentPayments.Remove(existing);
            await db.SaveChangesAsync();
            await LoadAsync();

            if (ShowRentHistory && RentHistoryTarget?.Id == vendor.Id)
                await OpenRentHistoryAsync(vendor);

            RentStatus = $"{vendor.DisplayName} rent payment was removed for {CurrentMonthLabel}.";
        }
        catch (Exception ex)
        {
            PageError = ex.GetBaseException().Message;
        }
        finally
        {
            LoadingState.Hide();
        }
    }

    /// <summary>
    /// Runs on the injected context inside a transaction. It confirms the vendor and any linked
    /// account belong to this workspace, removes the vendor, then deletes the account through
    /// UserManager. A failed account delete rolls back so the vendor row is restored. Only after
    /// commit does the dialog close and the list reload.
    /// </summary>
    private async Task DeleteAsync()
    {
        DeleteError = null;

        var db = Db;
        await using var tx = await db.Database.BeginTransactionAsync();

        try
        {
            // Shown inside try so the finally block hides it on every early return; those returns
            // leave the transaction uncommitted when it is disposed.
            LoadingState.Show("Deleting vendor data...");

            if (DeleteTarget is null)
                return;

            var wid = await GetWorkspaceIdAsync(db);
            if (wid is null)
            {
                DeleteError = "Workspace not found.";
                return;
            }

            var entity = await db.Vendors.FirstOrDefaultAsync(x => x.Id == DeleteTarget.Id && x.WorkspaceId == wid.Value);
            if (entity is null)
            {
                DeleteError = "Vendor was not found.";
                return;
            }

            ApplicationUser? linkedUser = null;

            if (!string.IsNullOrWhiteSpace(entity.UserId))
            {
                linkedUser = await UserManager.FindByIdAsync(entity.UserId!);

                // A linked account in another workspace stops the delete before anything is
                // removed; a linked id with no matching user does not block it, and only the
                // vendor is deleted.
                if (linkedUser is not null && linkedUser.WorkspaceId != wid.Value)
                {
                    DeleteError = "Linked portal account does not belong to this workspace.";
                    return;
                }
            }

            db.Vendors.Remove(entity);
            await db.SaveChangesAsync();

            if (linkedUser is not null)
            {
                var deleteUserResult = await UserManager.DeleteAsync(linkedUser);

                if (!deleteUserResult.Succeeded)
                {
                    DeleteError = string.Join(" ", deleteUserResult.Errors.Select(x => x.Description));
                    await tx.RollbackAsync();
                    return;
                }
            }

            await tx.CommitAsync();

            ShowDeleteConfirm = false;
            DeleteTarget = null;

            await LoadAsync();
        }
        catch (Exception ex)
        {
            // The rollback has its own try block so a failure there does not replace the original
            // error message.
            try { await tx.RollbackAsync(); } catch { }
            DeleteError = ex.GetBaseException().Message;
        }
        finally
        {
            LoadingState.Hide();
        }
    }

    /// <summary>
    /// Validates the form, checks slug uniqueness and, when adding, the vendor limit and portal
    /// prerequisites. It then creates or loads the vendor, copies the cleaned fields onto it, and
    /// saves and commits in one transaction. The editor closes and the list reloads only after
    /// commit; any error rolls back and appears in ModalError.
    /// </summary>
    private async Task SaveAsync()
    {
        ModalError = null;

        var db = Db;
        await using var tx = await db.Database.BeginTransactionAsync();

        try
        {
            LoadingState.Show("Saving vendor data...");

            var wid = await GetWorkspaceIdAsync(db);
            if (wid is null)
            {
                ModalError = "Workspace not found.";
                return;
            }

            // Reads the plan again from billing instead of the page fields, so the limit check
            // uses current entitlements.
            var entitlements = await BillingGate.GetEntitlementsAsync(wid.Value);
            var planCode = entitlements.HasMarketplaceSyncAccess
                ? "local-marketplace-sync"
                : entitlements.MonthlyPlan;

            var currentPlanName = PlanLimits.GetDisplayName(planCode);
            var vendorLimit = PlanLimits.GetVendorLimit(planCode);

            var name = (EditDisplayName ?? "").Trim();

            if (string.IsNullOrWhiteSpace(name))
            {
                ModalError = "Display Name is required.";
                return;
            }

            var email = string.IsNullOrWhiteSpace(EditEmail) ? null : EditEmail.Trim();
            // Builds the slug from the entered value, or from the name when none is entered; an
            // entered value that cleans to empty, such as "!!!", falls back to the name.
            var publicSlug = MakeSlug(string.IsNullOrWhiteSpace(EditPublicSlug) ? name : EditPublicSlug!);
            if (string.IsNullOrWhiteSpace(publicSlug)) publicSlug = MakeSlug(name);

            var editTargetId = EditTarget?.Id;
            // Looks for the slug in the same workspace, ignoring the vendor being edited so it can
            // keep its own slug.
            var slugTaken = await db.Vendors
                .AsNoTracking()
                .AnyAsync(x =>
                    x.WorkspaceId == wid.Value &&
                    x.PublicSlug == publicSlug &&
                    (!editTargetId.HasValue || x.Id != editTargetId.Value));

            if (slugTaken)
            {
                ModalError = "That public slug is already used by another vendor.";
                return;
            }

            // Forces portal creation off when the plan disallows it, whatever the form sent.
            if (!_canCreateVendorPortalAccess)
                EditCreatePortalAccess = false;

            // Every portal prerequisite is checked before any row is written: email, temporary
            // password, email not already in use, and a Vendor role, which is created if it is
            // missing.
            if (EditTarget is null && EditCreatePortalAccess)
            {
                if (string.IsNullOrWhiteSpace(email))
                {
                    ModalError = "Email is required when creating vendor portal access.";
                    return;
                }

                if (string.IsNullOrWhiteSpace(EditTemporaryPassword))
                {
                    ModalError = "Temporary Password is required when creating vendor portal access.";
                    return;
                }

                var existingUser = await UserManager.FindByEmailAsync(email);
                if (existingUser is not null)
                {
                    ModalError = "That email is already being used by another account.";
                    return;
                }

                if (!await RoleManager.RoleExistsAsync("Vendor"))
                {
                    var roleResult = await RoleManager.CreateAsync(new IdentityRole("Vendor"));
                    if (!roleResult.Succeeded)
                    {
                        ModalError = string.Join(" ", roleResult.Errors.Select(x => x.Description));
                        return;
                    }
                }
            }

            Vendor entity;

            if (EditTarget is null)
            {
                // Counts active vendors in the database, and the limit applies only when the new
                // vendor is active; with a limit of 10 and 10 active, a new active vendor is
                // blocked but an inactive one is allowed.
                var activeVendorCount = await db.Vendors
                    .CountAsync(x => x.WorkspaceId == wid.Value && x.IsActive);

                if (EditIsActive &&
                    vendorLimit > 0 &&
                    activeVendorCount >= vendorLimit)
                {
                    ModalError = $"Your current plan allows up to {vendorLimit} vendors. Upgrade to add more vendors.";
                    await tx.RollbackAsync();
                    return;
                }

                entity = new Vendor
                {
                    WorkspaceId = wid.Value,
                    CreatedUtc = DateTime.UtcNow
                };

                if (EditCreatePortalAccess)
                {
                    // The trimmed email serves as both user name and email; the account is marked
                    // confirmed and has lockout enabled.
                    var user = new ApplicationUser
                    {
                        UserName = email!.Trim(),
                        Email = email!.Trim(),
                        WorkspaceId = wid.Value,
                        EmailConfirmed = true,
                        LockoutEnabled = true
                    };

                    // Identity's password rules apply to the temporary password; their error
                    // descriptions are joined into ModalError and the transaction is rolled back.
                    var createUserResult = await UserManager.CreateAsync(user, EditTemporaryPassword);
                    if (!createUserResult.Succeeded)
                    {
                        ModalError = string.Join(" ", createUserResult.Errors.Select(x => x.Description));
                        await tx.RollbackAsync();
                        return;
                    }

                    var addToRoleResult = await UserManager.AddToRoleAsync(user, "Vendor");
                    if (!addToRoleResult.Succeeded)
                    {
                        ModalError = string.Join(" ", addToRoleResult.Errors.Select(x => x.Description));
                        await tx.RollbackAsync();
                        return;
                    }

                    // Links the vendor to the new account by id; both are saved under the same
                    // transaction.
                    entity.UserId = user.Id;
                }

                db.Vendors.Add(entity);
            }
            else
            {
                // FirstAsync throws when the vendor no longer exists in this workspace; the catch
                // below turns that into a modal error.
                entity = await db.Vendors.FirstAsync(x => x.Id == EditTarget.Id && x.WorkspaceId == wid.Value);
            }

            entity.DisplayName = name;
            entity.BusinessName = string.IsNullOrWhiteSpace(EditBusinessName) ? null : EditBusinessName.Trim();
            entity.Email = email;
            entity.Phone = string.IsNullOrWhiteSpace(EditPhone) ? null : EditPhone.Trim();
            // Commission is clamped to 0–100, so 150 becomes 100 and -5 becomes 0; monthly rent is
            // stored exactly as entered.
            entity.CommissionPercent = Math.Clamp(EditCommissionPercent, 0m, 100m);
            entity.MonthlyRent = EditMonthlyRent;
            entity.Notes = string.IsNullOrWhiteSpace(EditNotes) ? null : EditNotes.Trim();
            entity.IsActive = EditIsActive;
        entity.PublicSlug = publicSlug;
        entity.VendorWebsiteEnabled = EditVendorWebsiteEnabled;
        entity.VendorWebsiteAllowed = EditVendorWebsiteAllowed;
        // Stores only the date part of the paid-through value.
        entity.VendorWebsitePaidThruUtc = EditVendorWebsitePaidThruDate?.Date;
        // Website text is trimmed and capped at fixed lengths, and blank values become null.
        entity.VendorWebsiteTitle = Clean(EditVendorWebsiteTitle, 160);
        entity.VendorWebsiteTagline = Clean(EditVendorWebsiteTagline, 220);
        entity.VendorWebsiteHeroImageUrl = Clean(EditVendorWebsiteHeroImageUrl, 500);
        // A colour that is not valid hex is stored as null rather than rejected.
        entity.VendorWebsitePrimaryColor = CleanColor(EditVendorWebsitePrimaryColor);
        entity.VendorWebsiteAccentColor = CleanColor(EditVendorWebsiteAccentColor);
        entity.VendorWebsiteShowProducts = EditVendorWebsiteShowProducts;
        entity.VendorWebsiteShowContactForm = EditVendorWebsiteShowContactForm;
        entity.VendorWebsiteShowPhone = EditVendorWebsiteShowPhone;
        entity.VendorWebsiteShowEmail = EditVendorWebsiteShowEmail;
        entity.VendorWebsiteFacebookUrl = Clean(EditVendorWebsiteFacebookUrl, 300);
        entity.VendorWebsiteInstagramUrl = Clean(EditVendorWebsiteInstagramUrl, 300);
        entity.VendorWebsiteTikTokUrl = Clean(EditVendorWebsiteTikTokUrl, 300);
        entity.VendorWebsiteYouTubeUrl = Clean(EditVendorWebsiteYouTubeUrl, 300);
        entity.UpdatedUtc = DateTime.UtcNow;

            // Saving before commit means the commit covers both the vendor row and any new account
            // created through UserManager.
            await db.SaveChangesAsync();
            await tx.CommitAsync();

            ShowEditor = false;
            await LoadAsync();
        }
        catch (Exception ex)
        {
            try { await tx.RollbackAsync(); } catch { }
            ModalError = ex.GetBaseException().Message;
        }
        finally
        {
            LoadingState.Hide();
        }
    }
}
