/*
 * A routed Blazor settings page for the owner portal that edits a workspace's public slug and its
 * public inquiry contact fields. On first render it checks the signed-in user, finds their
 * workspace, and checks billing and licensing access, sending users without access back to the
 * general settings page. It then copies the editable fields into a form model and a separate
 * snapshot. Save trims and validates the model, turns the slug into its slug form, checks that no
 * other workspace uses that slug, and writes the fields to a freshly loaded entity. Reset restores
 * the form from the snapshot, and the same Slugify routine drives slug generation, normalization,
 * validation and the preview links.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Dorderex.Core.Payments;
using Dorderex.Core.Services;
using Dorderex.Data;
using Dorderex.UI.Layout.Owner;
using Dorderex.UI.Services;
using System.Security.Claims;
using System.Globalization;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;

namespace Dorderex.UI.Pages.Account.Settings;

[Authorize]
[Route("/owner/settings/public-review")]
[Layout(typeof(OwnerPortalLayout))]
public partial class SettingsPublicReview : ComponentBase, IDisposable
{
    /// <summary>
    /// Supplies the billing entitlements used only by the access check.
    /// </summary>
    [Inject] private IBillingGate BillingGate { get; set; } = default!;
    /// <summary>
    /// A factory instead of one shared context: load, access check and save each create and dispose
    /// their own context, so no tracked entities carry over between operations.
    /// </summary>
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private UserManager<ApplicationUser> UserManager { get; set; } = default!;
    [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; } = default!;
    /// <summary>
    /// Each Show call here is paired with a Hide in a finally block, so the overlay is cleared even
    /// when the work throws.
    /// </summary>
    [Inject] private VendorLoadingState LoadingState { get; set; } = default!;

    /// <summary>
    /// The form binds to this detached copy, which is never attached to a context; Save copies its
    /// fields onto a separately loaded tracked entity.
    /// </summary>
    private Dorderex.Data.Entities.Workspace WorkspaceModel =
        new Dorderex.Data.Entities.Workspace();

    /// <summary>
    /// Set by LoadAsync; when the check fails, the page navigates away before any workspace data is
    /// loaded.
    /// </summary>
    private bool _canUsePublicBoothPreview;
    private bool _redirecting;

    // Separate snapshot so reset does not clobber edits until saved.
    private Dorderex.Data.Entities.Workspace WorkspaceSnapshot =
        new Dorderex.Data.Entities.Workspace();

    /// <summary>
    /// These two flags combine in IsBusy, and Save returns at once while either is set, so a repeat
    /// click during a load or save does nothing.
    /// </summary>
    private bool IsLoading;
    private bool IsSaving;

    /// <summary>
    /// Stays Guid.Empty until LoadAsync has resolved the user's workspace.
    /// </summary>
    private Guid _workspaceId;

    private string? FlashMessage;
    private bool FlashIsError;

    /// <summary>
    /// Per-field messages; ClearValidation resets all four at the start of load, save, reset,
    /// generate and normalize.
    /// </summary>
    private string? SlugError;
    private string? InquiryEmailError;
    private string? InquiryPhoneError;
    private string? InquiryInstructionsError;

    /// <summary>
    /// Created fresh in OnInitializedAsync and cancelled in Dispose; its token is passed only to
    /// CreateDbContextAsync, not to the queries themselves.
    /// </summary>
    private CancellationTokenSource? _cts;

    private bool IsBusy
        => IsLoading || IsSaving;

    /// <summary>
    /// Pass-through properties read WorkspaceModel at the time of access, so they keep working
    /// after ResetForm replaces the model instance.
    /// </summary>
    private string? WorkspacePublicSlug
    {
        get => WorkspaceModel.PublicSlug;
        set => WorkspaceModel.PublicSlug = value;
    }

    private string? WorkspacePublicInquiryEmail
    {
        get => WorkspaceModel.PublicInquiryEmail;
        set => WorkspaceModel.PublicInquiryEmail = value;
    }

    private string? WorkspacePublicInquiryPhone
    {
        get => WorkspaceModel.PublicInquiryPhone;
        set => WorkspaceModel.PublicInquiryPhone = value;
    }

    private string? WorkspacePublicInquiryInstructions
    {
        get => WorkspaceModel.PublicInquiryInstructions;
        set => WorkspaceModel.PublicInquiryInstructions = value;
    }

    /// <summary>
    /// Grants access when the workspace id is set and any one of these holds: billing reports
    /// marketplace sync, a qualifying license exists, or the normalized plan is one of four names.
    /// For example, a plan of "Pro" normalizes to "growth" and returns true. An empty id returns
    /// false before billing is contacted.
    /// </summary>
    private async Task<bool> CheckPublicBoothPreviewAccessAsync(Guid workspaceId, string userId)
    {
        if (workspaceId == Guid.Empty)
        {
            return false;
        }

        BillingEntitlements entitlements = await BillingGate
            .GetEntitlementsAsync(workspaceId);

        string plan = NormalizePlan(entitlements.MonthlyPlan);

        await using var db = await DbFactory.CreateDbContextAsync(_cts?.Token ?? CancellationToken.None);

        // The || short-circuits, so the license query runs only when billing does not already
        // report marketplace sync.
        bool hasLocalMarketplaceSync =
            entitlements.HasMarketplaceSyncAccess ||
            await HasLocalMarketplaceSyncAsync(db, userId, workspaceId);

        return hasLocalMarketplaceSync ||
               plan == "essential" ||
               plan == "growth" ||
               plan == "marketplace" ||
               plan == "local-marketplace-sync";
    }

    /// <summary>
    /// Trims, lowercases and turns underscores into dashes, then maps aliases onto canonical names;
    /// unknown or null input gives "". For example, "Marketplace_Sync" becomes "marketplace-sync"
    /// and then "local-marketplace-sync". Spaces are not converted, which is why spaced forms are
    /// listed separately.
    /// </summary>
    private static string NormalizePlan(string? plan)
    {
        return (plan ?? "")
            .Trim()
            .ToLowerInvariant()
            .Replace("_", "-") switch
        {
            "starter" => "essential",
            "pro" => "growth",
            "business" => "marketplace",
            "essential" => "essential",
            "growth" => "growth",
            "marketplace" => "marketplace",
            "marketplace sync" => "local-marketplace-sync",
            "marketplace-sync" => "local-marketplace-sync",
            "local-marketplace-sync" => "local-marketplace-sync",
            "marketplace connection" => "local-marketplace-sync",
            "marketplace-connection" => "local-marketplace-sync",
            "local marketplace connection" => "local-marketplace-sync",
            "local-marketplace-connection" => "local-marketplace-sync",
            _ => ""
        };
    }

    /// <summary>
    /// True when a license owned by the user or tied to the workspace is active, belongs to the
    /// named product, and has cloud sync enabled with no end date or one still in the future. It
    /// only short-circuits to false when both the user id and the workspace id are missing.
    /// </summary>
    private static Task<bool> HasLocalMarketplaceSyncAsync(
        AppDbContext db,
        string userId,
        Guid workspaceId)
    {
        if (string.IsNullOrWhiteSpace(userId) &&
            workspaceId == Guid.Empty)
        {
            return Task.FromResult(false);
        }

        // The time is taken once, so the translated query compares every row against the same UTC
        // instant.
        DateTime now = DateTime.UtcNow;

        return db.Set<Dorderex.Data.Entities.Licensing.License>()
            .AsNoTracking()
            .AnyAsync(l =>
                (
                    l.OwnerUserId == userId ||
                    (workspaceId != Guid.Empty && l.WorkspaceId == workspaceId)
                ) &&
                l.Product == "Dorderex.Local" &&
                l.Status == "Active" &&
                l.Entitlements != null &&
                l.Entitlements.CloudSyncEnabled &&
                (
                    !l.Entitlements.CloudSyncUntilUtc.HasValue ||
                    l.Entitlements.CloudSyncUntilUtc.Value > now
                ));
    }

    /// <summary>
    /// Any earlier token source is disposed before it is replaced. The loading flag and overlay are
    /// cleared in finally even if LoadAsync throws.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _cts?.Dispose();
        _cts = new CancellationTokenSource();

        IsLoading = true;
        LoadingState.Show("Dorderex is preparing your workspace settings.");

        try
        {
            await LoadAsync();
        }
        finally
        {
            IsLoading = false;
            LoadingState.Hide();
        }
    }

    /// <summary>
    /// The steps run in order: authentication, user lookup, workspace id, access check, then the
    /// workspace fetch. Any early return leaves WorkspaceModel and WorkspaceSnapshot as the empty
    /// instances from field initialization.
    /// </summary>
    private async Task LoadAsync()
    {
        FlashMessage = null;
        FlashIsError = false;
        ClearValidation();

        AuthenticationState authState =
            await AuthStateProvider.GetAuthenticationStateAsync();

        ClaimsPrincipal principal = authState.User;

        // An anonymous or missing principal goes to the login page without a full reload.
        if (principal is null || principal.Identity?.IsAuthenticated != true)
        {
            Nav.NavigateTo("/login", forceLoad: false, replace: false);
            return;
        }

        ApplicationUser? user =
            await UserManager.GetUserAsync(authState.User);

        if (user is null)
        {
            Nav.NavigateTo("/login", forceLoad: false, replace: false);
            return;
        }

        // A missing workspace is reported on the page rather than redirected, so the user stays on
        // the form with an error.
        if (user.WorkspaceId == Guid.Empty)
        {
            FlashMessage = "No workspace is attached to this account yet.";
            FlashIsError = true;
            return;
        }

        _workspaceId = user.WorkspaceId;

        _canUsePublicBoothPreview =
            await CheckPublicBoothPreviewAccessAsync(_workspaceId, user.Id);

        if (!_canUsePublicBoothPreview)
        {
            _redirecting = true;
            // forceLoad makes this a full browser reload of the general settings page.
            Nav.NavigateTo("/owner/settings", forceLoad: true);
            return;
        }

        await using var db =
            await DbFactory.CreateDbContextAsync(
                _cts?.Token ?? CancellationToken.None);

        // The query is read-only because the values are only copied into the detached form model.
        var workspace =
            await db.Workspaces
                .AsNoTracking()
                .FirstOrDefaultAsync(
                    x => x.Id == _workspaceId);

        if (workspace is null)
        {
            FlashMessage = "Workspace not found.";
            FlashIsError = true;
            return;
        }

        WorkspaceModel =
            new Dorderex.Data.Entities.Workspace
            {
                Id = workspace.Id,
                Name = workspace.Name,
                PublicSlug = workspace.PublicSlug,
                PublicInquiryEmail = workspace.PublicInquiryEmail,
                PublicInquiryPhone = workspace.PublicInquiryPhone,
                EnablePublicInquiryForm = workspace.EnablePublicInquiryForm,
                PublicInquiryInstructions = workspace.PublicInquiryInstructions
            };

        // The snapshot is a separate clone, so later edits to the form model do not change what
        // Reset restores.
        WorkspaceSnapshot =
            CloneWorkspace(WorkspaceModel);
    }

    /// <summary>
    /// Order matters here: clean, validate, slugify, check uniqueness, load the tracked entity,
    /// write the fields, save, and only then refresh the snapshot.
    /// </summary>
    private async Task Save()
    {
        if (IsBusy)
            return;

        LoadingState.Show("Saving workspace settings.");
        IsSaving = true;

        FlashMessage = null;
        FlashIsError = false;
        ClearValidation();

        try
        {
            // Each value is trimmed, blank becomes null, and long input is cut to its limit: 120
            // for the slug, 160 for the email, 40 for the phone and 500 for the instructions.
            WorkspaceModel.PublicSlug =
                Clean(WorkspaceModel.PublicSlug, 120);

            WorkspaceModel.PublicInquiryEmail =
                Clean(WorkspaceModel.PublicInquiryEmail, 160);

            WorkspaceModel.PublicInquiryPhone =
                Clean(WorkspaceModel.PublicInquiryPhone, 40);

            WorkspaceModel.PublicInquiryInstructions =
                Clean(WorkspaceModel.PublicInquiryInstructions, 500);

            // Validate receives the cleaned but not yet slugified slug and runs Slugify on it
            // internally.
            if (!Validate())
            {
                FlashMessage = "Fix the highlighted fields and try again.";
                FlashIsError = true;
                return;
            }

            string normalized =
                Slugify(WorkspaceModel.PublicSlug);

            // The model is updated to the stored form, so the page shows exactly what will be
            // saved.
            WorkspaceModel.PublicSlug = normalized;

            await using var db =
               await DbFactory.CreateDbContextAsync(
                   _cts?.Token ?? CancellationToken.None);

            // The current workspace is excluded, so saving a workspace's own slug again does not
            // count as a conflict.
            bool slugExists =
                await db.Workspaces
                    .AsNoTracking()
                    .AnyAsync(
                        x => x.PublicSlug == normalized &&
                             x.Id != _workspaceId);

            if (slugExists)
            {
                SlugError = $"The slug '{normalized}' is already in use.";
                FlashMessage = "Fix the highlighted fields and try again.";
                FlashIsError = true;
                return;
            }

            // This lookup is tracked, without AsNoTracking, so the assignments below are written
            // by SaveChangesAsync.
            var workspace =
                await db.Workspaces
                    .FirstOrDefaultAsync(
                        x => x.Id == _workspaceId);

            if (workspace is null)
            {
                FlashMessage = "Workspace not found.";
                FlashIsError = true;
                return;
            }

            // Only the public fields are written; Name is never saved from this page.
            workspace.PublicSlug =
                normalized;

            workspace.PublicInquiryEmail =
                WorkspaceModel.PublicInquiryEmail;

            workspace.PublicInquiryPhone =
                WorkspaceModel.PublicInquiryPhone;

            workspace.EnablePublicInquiryForm =
                WorkspaceModel.EnablePublicInquiryForm;

            workspace.PublicInquiryInstructions =
                WorkspaceModel.PublicInquiryInstructions;

            await db.SaveChangesAsync();

            // The snapshot is refreshed only after a successful save, so Reset afterwards returns
            // to the saved values.
            WorkspaceSnapshot =
                CloneWorkspace(WorkspaceModel);

            FlashMessage =
                "Workspace settings saved.";

            FlashIsError = false;
            return;
        }
        catch (Exception ex)
        {
            FlashMessage =
                $"Save failed: {ex.Message}";

            FlashIsError = true;
        }
        finally
        {
            IsSaving = false;
            LoadingState.Hide();
        }
    }

    /// <summary>
    /// Cloning, rather than assigning the snapshot itself, keeps later form edits from changing the
    /// snapshot.
    /// </summary>
    private void ResetForm()
    {
        LoadingState.Show("Resetting workspace settings.");

        try
        {
            WorkspaceModel =
                CloneWorkspace(WorkspaceSnapshot);

            FlashMessage = null;
            FlashIsError = false;
            ClearValidation();
        }
        finally
        {
            LoadingState.Hide();
        }
    }

    /// <summary>
    /// Builds the slug from the workspace name. For example, "Café Market!" becomes "cafe-market".
    /// </summary>
    private void GenerateSlugFromName()
    {
        LoadingState.Show("Generating public slug.");

        try
        {
            FlashMessage = null;
            FlashIsError = false;
            ClearValidation();

            WorkspaceModel.PublicSlug =
                Slugify(WorkspaceModel.Name);
        }
        finally
        {
            LoadingState.Hide();
        }
    }

    private void NormalizeSlug()
    {
        LoadingState.Show("Normalizing public slug.");

        try
        {
            FlashMessage = null;
            FlashIsError = false;
            ClearValidation();

            WorkspaceModel.PublicSlug =
                Slugify(WorkspaceModel.PublicSlug);
        }
        finally
        {
            LoadingState.Hide();
        }
    }

    /// <summary>
    /// Only the first failing slug rule is reported. For example, "ab" fails the minimum length,
    /// while "a b" becomes "a-b" and passes. "straße" keeps "ß" after Slugify and fails the pattern
    /// check. The email field is optional and checked only when it has a value.
    /// </summary>
    private bool Validate()
    {
        bool ok = true;

        string normalized =
            Slugify(WorkspaceModel.PublicSlug);

        if (string.IsNullOrWhiteSpace(normalized))
        {
            SlugError =
                "Public slug is required.";

            ok = false;
        }
        else if (normalized.Length < 3)
        {
            SlugError =
                "Public slug must be at least 3 characters.";

            ok = false;
        }
        else if (normalized.Length > 120)
        {
            SlugError =
                "Keep public slug under 120 characters.";

            ok = false;
        }
        else if (!IsValidSlug(normalized))
        {
            SlugError =
                "Use only lowercase letters, numbers, and dashes.";

            ok = false;
        }

        if (!string.IsNullOrWhiteSpace(WorkspaceModel.PublicInquiryEmail) &&
            !IsValidEmail(WorkspaceModel.PublicInquiryEmail))
        {
            InquiryEmailError =
                "Enter a valid public inquiry email.";

            ok = false;
        }

        if (!string.IsNullOrWhiteSpace(WorkspaceModel.PublicInquiryPhone) &&
            WorkspaceModel.PublicInquiryPhone.Length > 40)
        {
            InquiryPhoneError =
                "Keep public inquiry phone under 40 characters.";

            ok = false;
        }

        if (!string.IsNullOrWhiteSpace(WorkspaceModel.PublicInquiryInstructions) &&
            WorkspaceModel.PublicInquiryInstructions.Length > 500)
        {
            InquiryInstructionsError =
                "Keep inquiry instructions under 500 characters.";

            ok = false;
        }

        return ok;
    }

    private void ClearValidation()
    {
        SlugError = null;
        InquiryEmailError = null;
        InquiryPhoneError = null;
        InquiryInstructionsError = null;
    }

    /// <summary>
    /// Builds an absolute link from the app's base URI. With no slug it returns the literal text
    /// "{slug}" as a placeholder, because doubled braces in an interpolated string produce single
    /// braces.
    /// </summary>
    private string GetPreviewUrl()
    {
        string slug = Slugify(WorkspaceModel.PublicSlug);

        if (string.IsNullOrWhiteSpace(slug))
        {
            return $"{Nav.BaseUri.TrimEnd('/')}/map/{{slug}}";
        }

        return $"{Nav.BaseUri.TrimEnd('/')}/map/{slug}";
    }

    /// <summary>
    /// Builds a relative path; an empty slug gives "/map/".
    /// </summary>
    private string GetPublicMapUrl()
    {
        string slug = Slugify(WorkspaceModel.PublicSlug);
        return $"/map/{slug}";
    }

    /// <summary>
    /// Copies the same seven fields that LoadAsync copies. A field added to one list but not the
    /// other would be lost on Reset.
    /// </summary>
    private static Dorderex.Data.Entities.Workspace CloneWorkspace(Dorderex.Data.Entities.Workspace w)
        => new()
        {
            Id = w.Id,
            Name = w.Name,
            PublicSlug = w.PublicSlug,
            PublicInquiryEmail = w.PublicInquiryEmail,
            PublicInquiryPhone = w.PublicInquiryPhone,
            EnablePublicInquiryForm = w.EnablePublicInquiryForm,
            PublicInquiryInstructions = w.PublicInquiryInstructions
        };

    /// <summary>
    /// For example, "  abcdef  " with max 3 gives "abc", and an all-whitespace or null string gives
    /// null.
    /// </summary>
    private static string? Clean(string? s, int max)
    {
        s = (s ?? "").Trim();

        if (s.Length == 0)
            return null;

        return s.Length <= max
            ? s
            : s[..max];
    }

    private static bool IsValidSlug(string value)
    {
        // Runs of ASCII lowercase letters and digits joined by single dashes, with no dash at the
        // start or end.
        return Regex.IsMatch(value, "^[a-z0-9]+(?:-[a-z0-9]+)*$");
    }

    /// <summary>
    /// Parsing with MailAddress throws on malformed input, and the catch turns any exception into
    /// false.
    /// </summary>
    private static bool IsValidEmail(string value)
    {
        try
        {
            _ = new MailAddress(value);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Lowercases and strips accents, keeps letters and digits, replaces each run of any other
    /// characters with one dash, and then trims dashes from the ends. For example, "  Hello,
    /// World!! " gives "hello-world". char.IsLetterOrDigit also keeps non-ASCII letters, which
    /// IsValidSlug later rejects.
    /// </summary>
    private static string Slugify(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return "";

        string normalized = RemoveDiacritics(value.Trim().ToLowerInvariant());

        var sb =
            new StringBuilder();

        bool lastWasDash = false;

        foreach (char c in normalized)
        {
            if (char.IsLetterOrDigit(c))
            {
                sb.Append(c);
                lastWasDash = false;
            }
            else if (!lastWasDash)
            {
                sb.Append('-');
                lastWasDash = true;
            }
        }

        string result = sb.ToString().Trim('-');

        while (result.Contains("--"))
            result = result.Replace("--", "-");

        return result;
    }

    /// <summary>
    /// FormD splits accented letters into a base letter plus combining marks. The marks are dropped
    /// and the rest is recomposed with FormC, so "é" becomes "e".
    /// </summary>
    private static string RemoveDiacritics(string value)
    {
        string normalized = value.Normalize(NormalizationForm.FormD);

        var sb = new StringBuilder();

        foreach (char c in normalized)
        {
            UnicodeCategory category =
                CharUnicodeInfo.GetUnicodeCategory(c);

            if (category != UnicodeCategory.NonSpacingMark)
            {
                sb.Append(c);
            }
        }

        return sb
            .ToString()
            .Normalize(NormalizationForm.FormC);
    }

    /// <summary>
    /// Cancels and disposes the token source, ignoring any exception, then clears the field so a
    /// second Dispose does nothing.
    /// </summary>
    public void Dispose()
    {
        try
        {
            _cts?.Cancel();
        }
        catch
        {
        }

        try
        {
            _cts?.Dispose();
        }
        catch
        {
        }

        _cts = null;
    }
}
