/*
 * Loads and saves a workspace's receipt header and footer on a Blazor settings page. On
 * initialization it reads an onboarding flag from the query string, then loads the newest settings
 * row for the signed-in user's workspace. Each value is kept twice, as an editable copy and a
 * saved copy, so the page can detect unsaved edits and reset them. Saving trims and caps the text,
 * then updates the remembered row, the newest workspace row, or a newly created one, and refreshes
 * setup status. One cancellation source is created at initialization and cancelled on disposal.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.EntityFrameworkCore;
using Dorderex.App.Services;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Services;

namespace Dorderex.UI.Pages.Account.Settings
{
    public partial class SettingsReceipts : ComponentBase, IDisposable
    {
        private bool IsLoading = false;
        private bool IsSaving = false;

        [Inject] private SetupStatusService SetupStatus { get; set; } = default!;

        private Guid _workspaceId;
        /// <summary>
        /// Zero means no settings row is known yet, so SaveAsync falls back to a lookup by
        /// workspace.
        /// </summary>
        private int _appSettingsId;

        private decimal TaxRatePercent = 0m;
        private string? ReceiptHeader = null;
        private string? ReceiptFooter = null;

        /// <summary>
        /// Saved copies hold the last values loaded or stored; HasUnsavedChanges compares against
        /// them and ResetForm restores them.
        /// </summary>
        private string? SavedReceiptHeader = null;
        private string? SavedReceiptFooter = null;

        private string? FlashMessage = null;

        [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;
        [Inject] private Microsoft.AspNetCore.Identity.UserManager<Dorderex.Data.ApplicationUser> UserManager { get; set; } = default!;
        [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; } = default!;
        [Inject] private VendorLoadingState LoadingState { get; set; } = default!;

        private CancellationTokenSource? _cts;
        private bool IsOnboarding = false;

        /// <summary>
        /// Trimmed values are compared with null read as empty, so null vs "" or "Hi " vs "Hi"
        /// count as unchanged; ordinal comparison makes a case change count as an edit.
        /// </summary>
        private bool HasUnsavedChanges =>
      !string.Equals(
          NormalizeForCompare(ReceiptHeader),
          NormalizeForCompare(SavedReceiptHeader),
          StringComparison.Ordinal)
      || !string.Equals(
          NormalizeForCompare(ReceiptFooter),
          NormalizeForCompare(SavedReceiptFooter),
          StringComparison.Ordinal);

        protected override async Task OnInitializedAsync()
        {
            // Any earlier source is disposed before it is replaced.
            _cts?.Dispose();
            _cts = new CancellationTokenSource();
            IsOnboarding = GetIsOnboarding();

            IsLoading = true;
            LoadingState.Show("Dorderex is preparing your receipt settings.");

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
        /// True only for a query value from=start in any letter case, such as ?from=START.
        /// </summary>
        private bool GetIsOnboarding()
        {
            var abs = Nav.ToAbsoluteUri(Nav.Uri);
            var query = QueryHelpers.ParseQuery(abs.Query);

            return query.TryGetValue("from", out var from)
                && string.Equals(from.ToString(), "start", StringComparison.OrdinalIgnoreCase);
        }

        private async Task LoadAsync()
        {
            FlashMessage = null;

            var authState = await AuthStateProvider.GetAuthenticationStateAsync();
            var user = await UserManager.GetUserAsync(authState.User);

            // With no resolved user the fields keep their defaults and the page goes to login.
            if (user is null)
            {
                Nav.NavigateTo("/login", forceLoad: false, replace: false);
                return;
            }

            _workspaceId = user.WorkspaceId;

            await using var db = await DbFactory.CreateDbContextAsync(_cts?.Token ?? default);

            // If a workspace has several rows, the one with the latest UpdatedUtc wins. Tracking
            // is off because this copy is only read.
            var settings = await db.AppSettings
                .AsNoTracking()
                .Where(x => x.WorkspaceId == _workspaceId)
                .OrderByDescending(x => x.UpdatedUtc)
                .FirstOrDefaultAsync();

            // With no row the id stays 0, header and footer stay null and the tax rate is 0.
            _appSettingsId = settings?.Id ?? 0;

            TaxRatePercent = settings?.TaxRatePercent ?? 0m;
            ReceiptHeader = settings?.ReceiptHeader;
            ReceiptFooter = settings?.ReceiptFooter;

            SavedReceiptHeader = settings?.ReceiptHeader;
            SavedReceiptFooter = settings?.ReceiptFooter;
        }

        private async Task SaveAsync()
        {
            // Blocks a second save while one runs, and any save before loading ends.
            if (IsSaving || IsLoading) return;

            LoadingState.Show("Saving receipt settings.");
            IsSaving = true;
            FlashMessage = null;

            try
            {
                // Clean trims, turns blank text into null and cuts longer text, so a 130-character
                // header keeps its first 120.
                var normalizedHeader = Clean(ReceiptHeader, 120);
                var normalizedFooter = Clean(ReceiptFooter, 160);

                await using var db = await DbFactory.CreateDbContextAsync(_cts?.Token ?? default);

                AppSetting? entity = null;

                // The remembered id is tried first; if that row is gone, the next query takes the
                // newest row for the workspace.
                if (_appSettingsId > 0)
                {
                    entity = await db.AppSettings
                        .FirstOrDefaultAsync(
                            x => x.Id == _appSettingsId
                        );
                }

                if (entity == null)
                {
                    entity = await db.AppSettings
                        .Where(x => x.WorkspaceId == _workspaceId)
                        .OrderByDescending(x => x.UpdatedUtc)
                        .FirstOrDefaultAsync();
                }

                if (entity == null)
                {
                    // A new row takes the tax rate read at load time, 0 if none, plus fixed
                    // defaults; blank text is stored as "".
                    entity = new AppSetting
                    {
                        WorkspaceId = _workspaceId,
                        TaxRatePercent = TaxRatePercent,

                        ReceiptHeader = normalizedHeader ?? "",
                        ReceiptFooter = normalizedFooter ?? "",

                        InventoryEntryMode = "Manual",
                        NoUploadExtraCommissionPercent = 0m,

                        UpdatedUtc = DateTime.UtcNow
                    };

                    db.AppSettings.Add(entity);
                }
                else
                {
                    // For an existing row only header, footer and timestamp change; the tax rate
                    // is left as stored.
                    entity.ReceiptHeader = normalizedHeader ?? "";
                    entity.ReceiptFooter = normalizedFooter ?? "";
                    entity.UpdatedUtc = DateTime.UtcNow;
                }

                await db.SaveChangesAsync();

                // After SaveChanges a new row's Id holds its generated key, so later saves update
                // that row. Copying the stored text into both copies shows the trimmed form and
                // clears HasUnsavedChanges.
                _appSettingsId = entity.Id;
                TaxRatePercent = entity.TaxRatePercent;
                ReceiptHeader = entity.ReceiptHeader;
                ReceiptFooter = entity.ReceiptFooter;

                SavedReceiptHeader = entity.ReceiptHeader;
                SavedReceiptFooter = entity.ReceiptFooter;

                SetupStatus.Invalidate();
                await SetupStatus.RefreshAsync();

                FlashMessage = "Receipt settings saved.";
            }
            catch (Exception ex)
            {
                // Saved copies stay untouched on failure, so pending edits still count as unsaved.
                FlashMessage = "Save failed: " + ex.GetBaseException().Message;
            }
            finally
            {
                IsSaving = false;
                LoadingState.Hide();
                // Re-renders so the flash message and cleared busy state appear.
                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task CompleteStepAsync()
        {
            LoadingState.Show("Completing receipt setup.");

            try
            {
                await SaveAsync();

                // After a successful save both copies match, so an onboarding user moves on; a
                // failed save that left edits pending keeps the user here.
                if (!HasUnsavedChanges && IsOnboarding)
                {
                    Nav.NavigateTo("/onboarding", forceLoad: false, replace: false);
                }
            }
            finally
            {
                LoadingState.Hide();
            }
        }

        private void ResetForm()
        {
            ReceiptHeader = SavedReceiptHeader;
            ReceiptFooter = SavedReceiptFooter;
            FlashMessage = null;
        }

        private static string NormalizeForCompare(string? value)
        {
            return value?.Trim() ?? string.Empty;
        }

        private static string? Clean(string? s, int max)
        {
            s = (s ?? "").Trim();
            if (s.Length == 0) return null;
            return s.Length <= max ? s : s.Substring(0, max);
        }
        /// <summary>
        /// Cancel and Dispose each swallow errors, and the field is nulled so later token reads
        /// fall back to default.
        /// </summary>
        public void Dispose()
        {
            try { _cts?.Cancel(); } catch { }
            try { _cts?.Dispose(); } catch { }
            _cts = null;
        }
    }
}
