/*
 * Lets a signed-in owner edit their workspace's store details: name, phone, Facebook link, public
 * hours and postal address. On init it checks the query string for onboarding mode. It then loads
 * the user's workspace without tracking into an editable model and a separate snapshot copy.
 * Saving trims and caps each field, validates the name and copies the values onto a tracked
 * entity. After the write it refreshes setup status and takes a new snapshot. Comparing the model
 * with the snapshot drives unsaved-change detection and reset, and in onboarding mode a successful
 * step moves on to the tax settings page.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Primitives;
using Dorderex.App.Services;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Layout.Owner;
using Dorderex.UI.Services;

namespace Dorderex.UI.Pages.Account.Settings
{
    [Authorize]
    [Layout(typeof(OwnerPortalLayout))]
    public partial class SettingsStore : ComponentBase, IDisposable
    {
        [Inject] private SetupStatusService SetupStatus { get; set; } = default!;
        [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;
        [Inject] private Microsoft.AspNetCore.Identity.UserManager<ApplicationUser> UserManager { get; set; } = default!;
        [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; } = default!;
        /// <summary>
        /// Each Show call in this class is paired with a Hide in a finally block, including the
        /// nested pair when CompleteStepAsync calls SaveAsync.
        /// </summary>
        [Inject] private VendorLoadingState LoadingState { get; set; } = default!;

        /// <summary>
        /// Both flags gate SaveAsync so a save cannot start while loading or while another save is
        /// running.
        /// </summary>
        private bool IsLoading = false;
        private bool IsSaving = false;

        /// <summary>
        /// Set only once the user has a non-empty workspace id; stays Guid.Empty if loading stopped
        /// early.
        /// </summary>
        private Guid _workspaceId;
        /// <summary>
        /// The form edits this instance; the snapshot holds the last loaded or saved values. Both
        /// start empty and equal, so nothing counts as unsaved before a load.
        /// </summary>
        private Workspace WorkspaceModel = new();
        private Workspace WorkspaceSnapshot = new();

        private string? FlashMessage;
        private bool FlashIsError;

        private string? StoreNameError;

        /// <summary>
        /// Appended to the next-step URL so the onboarding flag carries forward.
        /// </summary>
        private string OnboardingQs => IsOnboarding ? "?from=start" : "";

        /// <summary>
        /// Only the name decides the status; the other fields are optional.
        /// </summary>
        private string StoreStatusText =>
            string.IsNullOrWhiteSpace(WorkspaceModel.Name)
                ? "Needs Attention"
                : "Configured";

        private bool HasUnsavedChanges => !WorkspaceEqual(WorkspaceModel, WorkspaceSnapshot);

        private bool IsOnboarding;

        /// <summary>
        /// Its token is passed only to DbContext creation, not to the queries or SaveChangesAsync.
        /// </summary>
        private CancellationTokenSource? _cts;

        protected override async Task OnInitializedAsync()
        {
            _cts?.Dispose();
            _cts = new CancellationTokenSource();

            // Read before loading so the flag is ready for the first render.
            IsOnboarding = GetIsOnboarding();

            IsLoading = true;
            LoadingState.Show("Dorderex is preparing your store settings.");

            // The finally block clears the loading state even if LoadAsync throws.
            try { await LoadAsync(); }
            finally
            {
                IsLoading = false;
                LoadingState.Hide();
            }
        }

        private bool GetIsOnboarding()
        {
            var absolute = Nav.ToAbsoluteUri(Nav.Uri);
            var qs = QueryHelpers.ParseQuery(absolute.Query);
            // Matches case-insensitively, so "?from=Start" counts. A repeated key joins to
            // "start,x" and does not match.
            return qs.TryGetValue("from", out var from) &&
                   string.Equals(from.ToString(), "start", StringComparison.OrdinalIgnoreCase);
        }

        private async Task LoadAsync()
        {
            FlashMessage = null;
            FlashIsError = false;
            ClearValidation();

            var authState = await AuthStateProvider.GetAuthenticationStateAsync();
            if (authState.User?.Identity?.IsAuthenticated != true)
            {
                Nav.NavigateTo("/login", forceLoad: false, replace: false);
                return;
            }

            // Can still be null for an authenticated principal whose user record no longer
            // resolves, so that case is redirected as well.
            var user = await UserManager.GetUserAsync(authState.User);
            if (user is null)
            {
                Nav.NavigateTo("/login", forceLoad: false, replace: false);
                return;
            }

            // The model stays empty and the error flash explains why the form has nothing to show.
            if (user.WorkspaceId == Guid.Empty)
            {
                FlashMessage = "No workspace is attached to this account yet.";
                FlashIsError = true;
                return;
            }

            _workspaceId = user.WorkspaceId;

            await using var db = await DbFactory.CreateDbContextAsync(_cts?.Token ?? default);

            // Read-only here because the values are copied into a fresh, detached model below.
            var w = await db.Workspaces
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Id == _workspaceId);

            if (w is null)
            {
                FlashMessage = "Workspace not found.";
                FlashIsError = true;
                return;
            }

            WorkspaceModel = new Workspace
            {
                Id = w.Id,
                Name = w.Name,
                Phone = w.Phone,
                FacebookUrl = w.FacebookUrl,
                PublicHours = w.PublicHours,
                AddressLine1 = w.AddressLine1,
                AddressLine2 = w.AddressLine2,
                City = w.City,
                State = w.State,
                PostalCode = w.PostalCode,
                Country = w.Country
            };

            // A separate clone, so edits to the model never reach the snapshot.
            WorkspaceSnapshot = CloneWorkspace(WorkspaceModel);
        }

        private async Task SaveAsync()
        {
            if (IsSaving || IsLoading) return;

            LoadingState.Show("Saving store settings.");
            IsSaving = true;
            FlashMessage = null;
            FlashIsError = false;

            ClearValidation();

            try
            {
                // Runs before validation and changes the bound model itself, so the trimmed values
                // appear in the form even when validation fails. For example, "  Corner Shop  "
                // becomes "Corner Shop", and a name of only spaces becomes null and fails the
                // required check.
                NormalizeWorkspace();

                if (!Validate())
                {
                    FlashMessage = "Fix the highlighted fields and try again.";
                    FlashIsError = true;
                    return;
                }

                await using var db = await DbFactory.CreateDbContextAsync(_cts?.Token ?? default);

                // Tracked this time, so the assignments below are written by SaveChangesAsync.
                var w = await db.Workspaces.FirstOrDefaultAsync(x => x.Id == _workspaceId);
                if (w is null)
                {
                    FlashMessage = "Workspace not found.";
                    FlashIsError = true;
                    return;
                }

                w.Name = WorkspaceModel.Name;
                w.Phone = WorkspaceModel.Phone;
                w.FacebookUrl = WorkspaceModel.FacebookUrl;
                w.PublicHours = WorkspaceModel.PublicHours;
                w.AddressLine1 = WorkspaceModel.AddressLine1;
                w.AddressLine2 = WorkspaceModel.AddressLine2;
                w.City = WorkspaceModel.City;
                w.State = WorkspaceModel.State;
                w.PostalCode = WorkspaceModel.PostalCode;
                w.Country = WorkspaceModel.Country;

                await db.SaveChangesAsync();

                // Runs only after a successful write; the cached status is invalidated before
                // being refreshed.
                SetupStatus.Invalidate();
                await SetupStatus.RefreshAsync();

                // Re-snapshot so HasUnsavedChanges reads false and ResetForm returns to the saved
                // values.
                WorkspaceSnapshot = CloneWorkspace(WorkspaceModel);

                FlashMessage = "Store settings saved.";
                FlashIsError = false;
            }
            catch (Exception ex)
            {
                // Takes the innermost exception's message. The snapshot is left as it was, so the
                // edits still count as unsaved.
                FlashMessage = "Save failed: " + ex.GetBaseException().Message;
                FlashIsError = true;
            }
            finally
            {
                IsSaving = false;
                LoadingState.Hide();
                // Re-renders on every path, including the validation and not-found early returns.
                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task CompleteStepAsync()
        {
            LoadingState.Show("Completing store setup.");
            try
            {
                await SaveAsync();

                // Navigation depends only on the state SaveAsync leaves behind: no error flash and
                // the model matching the snapshot mean the save went through.
                if (!FlashIsError && !HasUnsavedChanges && IsOnboarding)
                    Nav.NavigateTo("/owner/settings/taxes" + OnboardingQs, forceLoad: false, replace: false);
            }
            finally
            {
                LoadingState.Hide();
            }
        }

        private void ResetForm()
        {
            // Discards edits by cloning the snapshot back, so later edits cannot change the
            // snapshot.
            WorkspaceModel = CloneWorkspace(WorkspaceSnapshot);
            FlashMessage = null;
            FlashIsError = false;
            ClearValidation();
        }

        /// <summary>
        /// Overlong values are cut silently rather than rejected, for example City at 80 characters
        /// and PostalCode at 20.
        /// </summary>
        private void NormalizeWorkspace()
        {
            WorkspaceModel.Name = Clean(WorkspaceModel.Name, 80);
            WorkspaceModel.Phone = Clean(WorkspaceModel.Phone, 32);
            WorkspaceModel.FacebookUrl = Clean(WorkspaceModel.FacebookUrl, 300);
            WorkspaceModel.PublicHours = Clean(WorkspaceModel.PublicHours, 500);

            WorkspaceModel.AddressLine1 = Clean(WorkspaceModel.AddressLine1, 120);
            WorkspaceModel.AddressLine2 = Clean(WorkspaceModel.AddressLine2, 120);
            WorkspaceModel.City = Clean(WorkspaceModel.City, 80);
            WorkspaceModel.State = Clean(WorkspaceModel.State, 40);
            WorkspaceModel.PostalCode = Clean(WorkspaceModel.PostalCode, 20);
            WorkspaceModel.Country = Clean(WorkspaceModel.Country, 60);
        }

        /// <summary>
        /// Only the store name is checked; StoreNameError is the one field message the form shows.
        /// </summary>
        private bool Validate()
        {
            var ok = true;

            if (string.IsNullOrWhiteSpace(WorkspaceModel.Name))
            {
                StoreNameError = "Store name is required.";
                ok = false;
            }
            else if (WorkspaceModel.Name.Length > 80)
            {
                StoreNameError = "Keep Store Name under 80 characters.";
                ok = false;
            }

            return ok;
        }

        private void ClearValidation()
        {
            StoreNameError = null;
        }

        // ---------------- Helpers ----------------
        private static bool WorkspaceEqual(Workspace a, Workspace b)
        {
            // Null and empty compare equal, so a field that Clean turns from "" to null is not
            // flagged as changed. The comparison is case-sensitive and ignores Id.
            return string.Equals(a.Name ?? "", b.Name ?? "", StringComparison.Ordinal)
                && string.Equals(a.Phone ?? "", b.Phone ?? "", StringComparison.Ordinal)
                && string.Equals(a.FacebookUrl ?? "", b.FacebookUrl ?? "", StringComparison.Ordinal)
                && string.Equals(a.PublicHours ?? "", b.PublicHours ?? "", StringComparison.Ordinal)
                && string.Equals(a.AddressLine1 ?? "", b.AddressLine1 ?? "", StringComparison.Ordinal)
                && string.Equals(a.AddressLine2 ?? "", b.AddressLine2 ?? "", StringComparison.Ordinal)
                && string.Equals(a.City ?? "", b.City ?? "", StringComparison.Ordinal)
                && string.Equals(a.State ?? "", b.State ?? "", StringComparison.Ordinal)
                && string.Equals(a.PostalCode ?? "", b.PostalCode ?? "", StringComparison.Ordinal)
                && string.Equals(a.Country ?? "", b.Country ?? "", StringComparison.Ordinal);
        }

        /// <summary>
        /// Copies the same fields as the mapping in LoadAsync, so a new editable field must be
        /// added to both, to WorkspaceEqual and to the save assignments.
        /// </summary>
        private static Workspace CloneWorkspace(Workspace w) => new()
        {
            Id = w.Id,
            Name = w.Name,
            Phone = w.Phone,
            FacebookUrl = w.FacebookUrl,
            PublicHours = w.PublicHours,
            AddressLine1 = w.AddressLine1,
            AddressLine2 = w.AddressLine2,
            City = w.City,
            State = w.State,
            PostalCode = w.PostalCode,
            Country = w.Country
        };

        private static string? Clean(string? s, int max)
        {
            // Example: ("  abcd ", 3) trims to "abcd", which is longer than 3, so the result is
            // "abc"; ("   ", 10) returns null.
            s = (s ?? "").Trim();
            if (s.Length == 0) return null;
            if (s.Length > max) return s.Substring(0, max);
            return s;
        }
        public void Dispose()
        {
            // Cancel comes before Dispose, and any exception is ignored. Nulling the field turns a
            // second Dispose into a no-op.
            try { _cts?.Cancel(); } catch { }
            try { _cts?.Dispose(); } catch { }
            _cts = null;
        }
    }
}
