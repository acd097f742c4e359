/*
 * Blazor page where a signed-in owner views and saves the workspace's tax rate and whether tax
 * applies. On start it reads the newest AppSettings row for the user's workspace into editable
 * fields plus matching "saved" copies. SaveAsync checks the input, updates or inserts that row,
 * copies the stored values back into the form, and clears the setup-status and cart settings
 * caches. CompleteStepAsync wraps the save and, during onboarding, moves on to the receipts page.
 * One CancellationTokenSource gives the token to each database context and is cancelled on
 * dispose.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.WebUtilities;
using Dorderex.Data.Entities;
using Dorderex.Data;
using Dorderex.App.Services;
using Dorderex.UI.Layout.Owner;
using Dorderex.UI.Services;

namespace Dorderex.UI.Pages.Account.Settings
{

    [Authorize]
    [Layout(typeof(OwnerPortalLayout))]
    [Route("/owner/settings/taxes")]
    public partial class SettingsTaxes : ComponentBase, IDisposable
    {
        [Inject] private CartService Cart { get; set; } = null!;
        [Inject] private SetupStatusService SetupStatus { get; set; } = null!;
        [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = null!;
        [Inject] private NavigationManager Nav { get; set; } = null!;
        [Inject] private UserManager<ApplicationUser> UserManager { get; set; } = null!;
        [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; } = null!;
        [Inject] private VendorLoadingState LoadingState { get; set; } = null!;

        /// <summary>
        /// IsLoading and IsSaving let SaveAsync turn away a second call while a load or save is
        /// still running.
        /// </summary>
        private bool IsLoading = false;
        private bool IsSaving = false;

        private Guid _workspaceId;
        /// <summary>
        /// Zero means no settings row was found at load. SaveAsync then falls back to looking the
        /// row up by workspace.
        /// </summary>
        private int _appSettingsId;

        private decimal TaxRatePercent = 0m;
        /// <summary>
        /// The Saved* fields hold the last loaded or stored values. HasUnsavedChanges compares
        /// against them and ResetForm restores from them.
        /// </summary>
        private decimal SavedTaxRatePercent = 0m;
        private bool TaxDisabled = false;
        private bool SavedTaxDisabled = false;
        private bool IsTaxConfigured = false;
        private bool SavedIsTaxConfigured = false;
        /// <summary>
        /// The receipt, inventory and commission values are written only when SaveAsync inserts a
        /// new row, so that row starts with the loaded values. Updates leave them untouched in the
        /// database.
        /// </summary>
        private string? ReceiptHeader = "";
        private string? ReceiptFooter = "";
        private string InventoryEntryMode = "Manual";
        private decimal NoUploadExtraCommissionPercent = 0m;

        private string? FlashMessage;
        private bool FlashIsError;

        private string? TaxError;

        private bool IsOnboarding = false;

        private CancellationTokenSource? _cts;
        /// <summary>
        /// Carries the onboarding marker on to the next page, so the receipts page sees the same
        /// "from=start" query.
        /// </summary>
        private string OnboardingQs => IsOnboarding ? "?from=start" : "";

        /// <summary>
        /// Only the rate and the disabled flag count as edits. IsTaxConfigured is not compared.
        /// </summary>
        private bool HasUnsavedChanges =>
            TaxRatePercent != SavedTaxRatePercent ||
            TaxDisabled != SavedTaxDisabled;

        protected override async Task OnInitializedAsync()
        {
            // Disposes any earlier source before creating a new one, so load and save share one
            // fresh token.
            _cts?.Dispose();
            _cts = new CancellationTokenSource();

            IsOnboarding = GetIsOnboarding();

            // Each Show is matched by a Hide in the finally block, so the overlay clears even if
            // loading throws.
            IsLoading = true;
            LoadingState.Show("Dorderex is preparing your tax settings.");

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

        private bool GetIsOnboarding()
        {
            // For example, "?from=start" and "?from=START" both give true. A missing or different
            // "from" value gives false.
            var q = QueryHelpers.ParseQuery(Nav.ToAbsoluteUri(Nav.Uri).Query);

            return q.TryGetValue("from", out var v) &&
                   string.Equals(v.ToString(), "start", StringComparison.OrdinalIgnoreCase);
        }

        private async Task LoadAsync()
        {
            FlashMessage = null;
            FlashIsError = false;
            TaxError = null;

            var authState = await AuthStateProvider.GetAuthenticationStateAsync();
            var user = await UserManager.GetUserAsync(authState.User);

            // With no user the method returns before reading settings, so every field keeps its
            // default.
            if (user is null)
            {
                Nav.NavigateTo("/login", forceLoad: false);
                return;
            }

            _workspaceId = user.WorkspaceId;

            // If _cts is null, the default token is used and the call cannot be cancelled.
            await using var db = await DbFactory.CreateDbContextAsync(_cts?.Token ?? default);

            // A workspace can have several rows. The one with the latest UpdatedUtc wins, and
            // SaveAsync's fallback uses the same ordering.
            var appsettings = await db.AppSettings
                .AsNoTracking()
                .Where(x => x.WorkspaceId == _workspaceId)
                .OrderByDescending(x => x.UpdatedUtc)
                .FirstOrDefaultAsync();

            _appSettingsId = appsettings?.Id ?? 0;

            TaxRatePercent = appsettings?.TaxRatePercent ?? 0m;
            SavedTaxRatePercent = TaxRatePercent;

            IsTaxConfigured = appsettings?.IsTaxConfigured ?? false;
            SavedIsTaxConfigured = IsTaxConfigured;

            // Tax shows as disabled only for a configured row with ApplyTax false. A row that was
            // never configured shows tax enabled even if ApplyTax is false.
            TaxDisabled = appsettings != null && appsettings.IsTaxConfigured && !appsettings.ApplyTax;
            SavedTaxDisabled = TaxDisabled;

            ReceiptHeader = appsettings?.ReceiptHeader ?? "";
            ReceiptFooter = appsettings?.ReceiptFooter ?? "";
            NoUploadExtraCommissionPercent = appsettings?.NoUploadExtraCommissionPercent ?? 0m;
            InventoryEntryMode = appsettings?.InventoryEntryMode ?? "Manual";
        }

        private async Task SaveAsync()
        {
            if (IsSaving || IsLoading) return;

            LoadingState.Show("Saving tax settings.");

            IsSaving = true;
            FlashMessage = null;
            FlashIsError = false;
            TaxError = null;

            try
            {
                // The checks run in order and do not depend on each other. An enabled rate of 0
                // fails here. A rate of 30 fails the range check below even when tax is disabled,
                // and so does a negative rate.
                if (!TaxDisabled && TaxRatePercent <= 0m)
                {
                    TaxError = "Tax rate must be greater than 0 when tax is enabled.";
                    FlashMessage = "Fix the highlighted fields and try again.";
                    FlashIsError = true;
                    return;
                }

                if (TaxRatePercent < 0m || TaxRatePercent > 25m)
                {
                    TaxError = "Tax must be between 0 and 25.";
                    FlashMessage = "Fix the highlighted fields and try again.";
                    FlashIsError = true;
                    return;
                }

                // A disabled tax is stored as rate 0 with ApplyTax false. For example, 8% entered
                // and disabled saves 0, and the form then shows 0.
                var taxToSave = TaxDisabled ? 0m : TaxRatePercent;
                var applyTaxToSave = !TaxDisabled;

                await using var db = await DbFactory.CreateDbContextAsync(_cts?.Token ?? default);

                AppSetting? entity = null;

                // The row remembered from load is tried first. If it is gone, the newest row for
                // the workspace is used instead.
                if (_appSettingsId > 0)
                {
                    entity = await db.AppSettings
                        .FirstOrDefaultAsync(x => x.Id == _appSettingsId);
                }

                entity ??= await db.AppSettings
                    .Where(x => x.WorkspaceId == _workspaceId)
                    .OrderByDescending(x => x.UpdatedUtc)
                    .FirstOrDefaultAsync();

                if (entity is null)
                {
                    // A new row is marked as configured and takes its non-tax fields from what was
                    // loaded, with "Manual" used when the entry mode is blank.
                    entity = new AppSetting
                    {
                        WorkspaceId = _workspaceId,
                        TaxRatePercent = taxToSave,
                        IsTaxConfigured = true,
                        ApplyTax = applyTaxToSave,
                        ReceiptHeader = ReceiptHeader ?? "",
                        ReceiptFooter = ReceiptFooter ?? "",
                        InventoryEntryMode = string.IsNullOrWhiteSpace(InventoryEntryMode) ? "Manual" : InventoryEntryMode,
                        NoUploadExtraCommissionPercent = NoUploadExtraCommissionPercent,
                        UpdatedUtc = DateTime.UtcNow
                    };
                    db.AppSettings.Add(entity);
                }
                else
                {
                    // For an existing row only the tax fields and the timestamp change.
                    entity.TaxRatePercent = taxToSave;
                    entity.IsTaxConfigured = true;
                    entity.ApplyTax = applyTaxToSave;
                    entity.UpdatedUtc = DateTime.UtcNow;
                }

                await db.SaveChangesAsync();

                // After SaveChangesAsync, Entity Framework fills in the generated key of a newly
                // inserted row, so later saves update it directly.
                _appSettingsId = entity.Id;

                // Copying the stored values back makes the form match the database, so
                // HasUnsavedChanges is false after a successful save.
                TaxRatePercent = entity.TaxRatePercent;
                SavedTaxRatePercent = entity.TaxRatePercent;

                IsTaxConfigured = entity.IsTaxConfigured;
                SavedIsTaxConfigured = entity.IsTaxConfigured;

                TaxDisabled = !entity.ApplyTax;
                SavedTaxDisabled = TaxDisabled;

                ReceiptHeader = entity.ReceiptHeader;
                ReceiptFooter = entity.ReceiptFooter;
                NoUploadExtraCommissionPercent = entity.NoUploadExtraCommissionPercent;
                InventoryEntryMode = entity.InventoryEntryMode;

                // The cache is invalidated before the refresh, so the setup status is rebuilt from
                // the new values. The cart also drops its cached settings.
                SetupStatus.Invalidate();
                Cart.InvalidateSettingsCache();
                await SetupStatus.RefreshAsync();

                FlashMessage = "Tax settings saved.";
                FlashIsError = false;
            }
            catch (Exception ex)
            {
                // Shows the innermost exception's message, which usually holds the database error
                // rather than a wrapper.
                FlashMessage = $"Save failed: {ex.GetBaseException().Message}";
                FlashIsError = true;
            }
            finally
            {
                IsSaving = false;
                LoadingState.Hide();
                // Triggers a re-render on the component's dispatcher once the flags and messages
                // are final.
                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task CompleteStepAsync()
        {
            // SaveAsync shows and hides its own message inside this one. This outer Hide runs
            // last.
            LoadingState.Show("Completing tax setup.");

            try
            {
                await SaveAsync();

                // Validation failures and exceptions in SaveAsync set FlashIsError. Navigation
                // happens only in onboarding and only when the form matches what was saved.
                if (!FlashIsError && !HasUnsavedChanges && IsOnboarding)
                {
                    Nav.NavigateTo("/owner/settings/receipts" + OnboardingQs, forceLoad: false);
                }
            }
            finally
            {
                LoadingState.Hide();
            }
        }

        /// <summary>
        /// Restores only the tax fields and clears the messages. Nothing is read again from the
        /// database.
        /// </summary>
        private void ResetForm()
        {
            TaxRatePercent = SavedTaxRatePercent;
            TaxDisabled = SavedTaxDisabled;
            IsTaxConfigured = SavedIsTaxConfigured;

            FlashMessage = null;
            FlashIsError = false;
            TaxError = null;
        }

        public void Dispose()
        {
            // Any exception from cancelling or disposing is swallowed, so Dispose itself never
            // throws.
            try { _cts?.Cancel(); } catch { }
            try { _cts?.Dispose(); } catch { }
            _cts = null;
        }
    }
}
