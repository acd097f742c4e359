/*
 * Renders the owner settings hub. On initialization it checks the signed-in user, role, workspace
 * and billing access, and redirects when any check fails. It then reads sync history, license
 * state, workspace details, the newest settings row and product, sale, location and newsletter
 * counts into page fields. Computed properties turn those fields into status labels, completion
 * flags and a continue link that walk a new owner through store, tax, receipt and product setup,
 * while plan entitlements and an active local license with cloud sync decide which public-facing
 * features unlock. A cancellation source created at initialization is cancelled on disposal so
 * pending database reads stop.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Dorderex.App.Services;
using Dorderex.App.Services.Sync;
using Dorderex.Core.AppMode;
using Dorderex.Core.Payments;
using Dorderex.Core.Services;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI;
using Dorderex.UI.Layout.Owner;
using Dorderex.UI.Security;
using Dorderex.UI.Services;

namespace Dorderex.UI.Pages.Account.Settings
{
    [Authorize(Roles = "Admin,Manager")]
    [Layout(typeof(OwnerPortalLayout))]
    [Microsoft.AspNetCore.Components.Route("/owner/settings")]
    public partial class SettingsHub : Microsoft.AspNetCore.Components.ComponentBase, IDisposable
    {
        [Inject] private PageTitleService TitleService { get; set; } = default!;
        [Inject] private IBillingGate BillingGate { get; set; } = default!;
        [Inject] private System.IServiceProvider Services { get; set; } = default!;
        [Inject] private SetupStatusService SetupStatus { get; set; } = default!;
        [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;
        [Inject] private UserManager<ApplicationUser> UserManager { get; set; } = default!;
        [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; } = default!;
        [Inject] private IAppMode AppMode { get; set; } = default!;
        [Inject] private VendorLoadingState LoadingState { get; set; } = default!;

        /// <summary>
        /// Detached copy of the workspace row filled by LoadAsync; it starts empty so the name,
        /// logo and slug checks read as not set until loading succeeds.
        /// </summary>
        private Workspace WorkspaceModel = new();
        /// <summary>
        /// Settings for the workspace; when no row exists LoadAsync substitutes unsaved defaults,
        /// so this is not null after a completed load.
        /// </summary>
        private AppSetting Model = new();
        /// <summary>
        /// Holds at most the five most recently started sync runs for the workspace.
        /// </summary>
        private List<SyncHistory> RecentSyncHistory = [];

        // Plan locks
        private bool CanUsePublicBoothPreview;
        /// <summary>
        /// Set from the plan by ApplyPlanLocks and forced true by a local license with cloud sync;
        /// CanUsePublicBoothPreview is copied from it.
        /// </summary>
        private bool HasVendorPlanAccess;
        private bool IsLoading = false;
        /// <summary>
        /// Created in OnInitializedAsync and cancelled in Dispose; its token is passed to most
        /// database reads in LoadAsync so they stop when the page goes away.
        /// </summary>
        private CancellationTokenSource? _cts;
        private bool IsOnboarding;
        /// <summary>
        /// Stays empty until LoadAsync finds the user's workspace; manual sync and the workspace
        /// queries use it.
        /// </summary>
        private Guid _workspaceId = Guid.Empty;
        private bool HasVendorLayout;

        /// <summary>
        /// Message shown when loading fails or no workspace is found; FlashIsError marks it as an
        /// error.
        /// </summary>
        private string? FlashMessage;
        private bool FlashIsError;

        private bool CanDownloadLocal;
        private string? DownloadLockedMessage;

        private bool HasProducts;
        private bool HasSales;
        private bool CanUsePublicSite;
        private bool IsSyncing;
        private string? SyncMessage;
        private bool SyncWasError;
        private DateTime? LastSyncUtc;
        /// <summary>
        /// No message gives the info class; otherwise SyncWasError picks error or success.
        /// </summary>
        private string SyncMessageClass =>
            string.IsNullOrWhiteSpace(SyncMessage)
                ? "info"
                : (SyncWasError ? "error" : "success");

        /// <summary>
        /// Converts the stored UTC time to the running process's local time and shows abbreviated
        /// month, day, year and 12-hour time.
        /// </summary>
        private string LastSyncText =>
            LastSyncUtc.HasValue
                ? $"Last synced {LastSyncUtc.Value.ToLocalTime():MMM d, yyyy h:mm tt}"
                : "Not synced yet";

        /// <summary>
        /// The IsSyncing guard makes repeated clicks during an active run do nothing.
        /// </summary>
        private async Task RunManualSyncAsync()
        {
            if (IsSyncing)
                return;

            IsSyncing = true;
            SyncMessage = null;
            SyncWasError = false;

            // The overlay is shown before the try so the finally block hides it even when the
            // service call throws.
            LoadingState.Show("Dorderex is syncing your local data through Sync.");

            try
            {
                // Resolved on demand because the service may not be registered; a missing
                // registration sends the browser to the local download start with a full reload
                // and records an error message.
                var manualSync = Services.GetService<IManualSyncService>();

                if (manualSync is null)
                {
                    SyncWasError = true;
                    Nav.NavigateTo("/download/local/start", forceLoad: true);
                    SyncMessage = "Manual sync is only available in Dorderex Local.";
                    return;
                }

                // The result supplies the completion time, a success flag, the counts pushed and a
                // message; on failure the service's own message is shown.
                var result = await manualSync.RunManualSyncAsync(_workspaceId);

                LastSyncUtc = result.CompletedUtc;
                SyncWasError = !result.Success;

                SyncMessage = result.Success
                    ? $"Sync completed. {result.ProductsPushed} products and {result.SalesPushed} sales were sent to your connected Dorderex web account."
                    : result.Message;
            }
            finally
            {
                IsSyncing = false;
                LoadingState.Hide();
                // Re-renders through the component dispatcher because state changed after awaits
                // and the finally block just cleared the syncing flag.
                await InvokeAsync(StateHasChanged);
            }
        }
        /// <summary>
        /// Singular wording is used only for exactly one; zero reads "0 new signups".
        /// </summary>
        private string NewNewsletterSignupLabel =>
            NewNewsletterSignupCount == 1
                ? "1 new signup"
                : $"{NewNewsletterSignupCount} new signups";

        /// <summary>
        /// True when any public-facing feature is unlocked; it chooses which local-mode message is
        /// shown.
        /// </summary>
        private bool HasMarketplaceSyncForLocal =>
            CanUsePublicSite || CanUseNewsletter || CanUsePublicBoothPreview;

        /// <summary>
        /// Looks for an active local product license with cloud sync enabled and either no end time
        /// or an end after now, matched by owner user id or by workspace. The workspace match is
        /// skipped when workspaceId is empty, so an empty id only matches through the owner. With
        /// both identifiers missing it returns false without querying.
        /// </summary>
        private static Task<bool> HasLocalMarketplaceSyncAsync(AppDbContext db, string userId, Guid workspaceId)
        {
            if (string.IsNullOrWhiteSpace(userId) && workspaceId == Guid.Empty)
                return Task.FromResult(false);

            var now = DateTime.UtcNow;

            return db.Set<Dorderex.Data.Entities.Licensing.License>()
                .AsNoTracking()
                .AnyAsync(l =>
                    (l.OwnerUserId == userId || (workspaceId != Guid.Empty && l.WorkspaceId == workspaceId)) &&
                    l.Product == "Dorderex.Local" &&
                    l.Status == "Active" &&
                    l.Entitlements != null &&
                    l.Entitlements.CloudSyncEnabled &&
                    (l.Entitlements.CloudSyncUntilUtc == null || l.Entitlements.CloudSyncUntilUtc > now));
        }

        private bool ShouldLockPublicFacingSettings => AppMode.IsLocal;

        private string PublicFacingLocalMessage =>
            HasMarketplaceSyncForLocal
                ? "Configure this in your Dorderex web login. Sync will send local data to the connected web account, but public and vendor-facing settings should be managed online."
                : "Public and vendor-facing settings require Sync and should be configured from your Dorderex web login.";

        /// <summary>
        /// Returns the badge class for a setup card: ok when complete, pending otherwise.
        /// </summary>
        private string StatusClass(bool isComplete) =>
            isComplete ? "st-status st-status-ok" : "st-status st-status-pending";


        /// <summary>
        /// Resolved on every access; null when the update service is not registered.
        /// </summary>
        private Dorderex.App.Services.AppUpdateService? Updates =>
            Services.GetService<Dorderex.App.Services.AppUpdateService>();
        private string WorkspaceNameOrFallback =>
            !string.IsNullOrWhiteSpace(WorkspaceModel?.Name)
                ? WorkspaceModel!.Name
                : "Store name not set";

        private string StoreStatusText =>
            !string.IsNullOrWhiteSpace(WorkspaceModel?.Name)
                ? "Configured"
                : "Not set";

        private bool BrandingComplete =>
            !string.IsNullOrWhiteSpace(WorkspaceModel?.LogoUrl);

        private string BrandingStatusText =>
            BrandingComplete
                ? "Configured"
                : "Not set";

        private string BrandingStatusSubtext =>
            BrandingComplete
                ? "Business logo uploaded"
                : "No logo uploaded yet";

        private string TaxStatusText =>
            TaxConfiguredSaved
                ? "Configured"
                : "Not set";

        private string ReceiptStatusText =>
            !string.IsNullOrWhiteSpace(Model?.ReceiptHeader)
                ? "Configured"
                : "Not set";

        /// <summary>
        /// Tax configured but switched off shows "Tax not applied"; otherwise the rate shows up to
        /// two decimals, e.g. 8.250 gives 8.25% and 7 gives 7%.
        /// </summary>
        private string TaxRatePreview =>
            TaxConfiguredSaved
                ? (TaxDisabled ? "Tax not applied" : $"{Model!.TaxRatePercent:0.##}%")
                : "Not configured yet";

        private string ReceiptHeaderPreview =>
            !string.IsNullOrWhiteSpace(Model?.ReceiptHeader)
                ? Model!.ReceiptHeader!
                : "Not configured yet";

        private bool TaxConfiguredSaved =>
            Model is not null && Model.IsTaxConfigured;

        private bool TaxDisabled =>
            Model is not null && Model.IsTaxConfigured && !Model.ApplyTax;

        private bool StoreComplete =>
            !string.IsNullOrWhiteSpace(WorkspaceModel?.Name);

        /// <summary>
        /// Tax is complete once saved and either switched off or given a rate above 0 and at most
        /// 25. E.g. 8.25 passes, while 0 or 30 with tax on fails and keeps step 1 open.
        /// </summary>
        private bool TaxComplete =>
            Model is not null &&
            Model.IsTaxConfigured &&
            (
                !Model.ApplyTax ||
                (Model.ApplyTax && Model.TaxRatePercent > 0 && Model.TaxRatePercent <= 25)
            );

        private bool ReceiptComplete =>
            !string.IsNullOrWhiteSpace(Model?.ReceiptHeader);

        private bool PublicBoothPreviewReady =>
            !string.IsNullOrWhiteSpace(WorkspaceModel?.PublicSlug);

        /// <summary>
        /// Checks run in order: no slug, inquiry form on, a direct email or phone, and otherwise
        /// the slug text itself is returned.
        /// </summary>
        private string PublicBoothPreviewSubtext
        {
            get
            {
                if (string.IsNullOrWhiteSpace(WorkspaceModel?.PublicSlug))
                    return "Public booth preview not configured yet.";

                if (WorkspaceModel!.EnablePublicInquiryForm)
                    return "Public booth preview and vendor inquiry form are enabled.";

                if (!string.IsNullOrWhiteSpace(WorkspaceModel?.PublicInquiryEmail) ||
                    !string.IsNullOrWhiteSpace(WorkspaceModel?.PublicInquiryPhone))
                    return "Public booth preview is ready with direct contact options.";

                return WorkspaceModel.PublicSlug!;
            }
        }

        private string PublicBoothPreviewQuickSubtext
        {
            get
            {
                if (string.IsNullOrWhiteSpace(WorkspaceModel?.PublicSlug))
                    return "Slug, link, and inquiry settings";

                if (WorkspaceModel!.EnablePublicInquiryForm)
                    return "Preview link and vendor inquiry form ready";

                return "Preview link and vendor contact settings";
            }
        }

        private bool Step1Complete =>
            StoreComplete && TaxComplete && ReceiptComplete;

        private bool Step2Complete =>
            HasProducts;

        /// <summary>
        /// The label tracks the first unfinished step, and ContinueRoute points at the matching
        /// page.
        /// </summary>
        private string ContinueButtonText
        {
            get
            {
                if (!Step1Complete)
                    return "Continue step 1";

                if (!Step2Complete)
                    return "Continue step 2";

                return "Go to POS";
            }
        }

        /// <summary>
        /// Walks the step 1 checks in order, then products, and returns the first incomplete page.
        /// During onboarding the from=start marker is kept, e.g. /owner/settings/taxes?from=start.
        /// When everything is done it goes to the point of sale page without the marker.
        /// </summary>
        private string ContinueRoute
        {
            get
            {
                if (!StoreComplete)
                    return WithOnboarding("/owner/settings/store");

                if (!TaxComplete)
                    return WithOnboarding("/owner/settings/taxes");

                if (!ReceiptComplete)
                    return WithOnboarding("/owner/settings/receipts");

                if (!Step2Complete)
                    return WithOnboarding("/owner/products");

                return "/owner/pos";
            }
        }

        /// <summary>
        /// Replaces any earlier cancellation source before loading. IsLoading and the overlay are
        /// reset in finally, so a failed load never leaves the page blocked.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            _cts?.Dispose();
            _cts = new CancellationTokenSource();

            IsOnboarding = GetIsOnboardingFromQuery();
            IsLoading = true;
            LoadingState.Show("Dorderex is preparing your settings.");
            try
            {
                await LoadAsync();
            }
            finally
            {
                IsLoading = false;
                LoadingState.Hide();
            }
            TitleService.Set("Settings");
        }

        /// <summary>
        /// Reads the from parameter of the current absolute URL; only the value start, in any
        /// letter case, marks onboarding, e.g. ?from=START.
        /// </summary>
        private bool GetIsOnboardingFromQuery()
        {
            var uri = Nav.ToAbsoluteUri(Nav.Uri);
            var query = QueryHelpers.ParseQuery(uri.Query);

            return query.TryGetValue("from", out var fromValue) &&
                   string.Equals(fromValue.ToString(), "start", StringComparison.OrdinalIgnoreCase);
        }

        private string WithOnboarding(string path)
        {
            if (!IsOnboarding) return path;
            return QueryHelpers.AddQueryString(path, "from", "start");
        }

        /// <summary>
        /// Runs the access checks in order: signed in, allowed role, user record, attached
        /// workspace, then billing access in web mode only. Each failed check ends the load with a
        /// redirect or a flash message. After entitlements and setup status it reads workspace data
        /// through a fresh context. Any exception becomes a flash message with the innermost
        /// exception's text, leaving fields as far as they had been set.
        /// </summary>
        private async Task LoadAsync()
        {
            FlashMessage = null;
            FlashIsError = false;

            try
            {
                var auth = await AuthStateProvider.GetAuthenticationStateAsync();

                // Unauthenticated users go to login without a full reload.
                if (auth.User?.Identity?.IsAuthenticated != true)
                {
                    Nav.NavigateTo("/login", forceLoad: false, replace: false);
                    return;
                }

                var principal = auth.User;

                // The user passes if the settings permission check or either role holds; otherwise
                // they are sent to the point of sale page.
                if (!principal.CanManageSettings() &&
                    !principal.IsInRole("Admin") &&
                    !principal.IsInRole("Manager"))
                {
                    Nav.NavigateTo("/owner/pos", forceLoad: true);
                    return;
                }

                var user = await UserManager.GetUserAsync(auth.User);

                if (user is null)
                {
                    Nav.NavigateTo("/login", forceLoad: false, replace: false);
                    return;
                }

                // An empty workspace id stops the load with an error message rather than a
                // redirect.
                if (user.WorkspaceId == Guid.Empty)
                {
                    FlashMessage = "No workspace is attached to this account yet.";
                    FlashIsError = true;
                    return;
                }

                _workspaceId = user.WorkspaceId;

                // Local mode skips the billing access check but still reads entitlements.
                if (!AppMode.IsLocal)
                {
                    var hasAccess = await BillingGate.HasAccessAsync(_workspaceId);

                    if (!hasAccess)
                    {
                        Nav.NavigateTo("/billing", forceLoad: true);
                        return;
                    }
                }

                var entitlements = await BillingGate.GetEntitlementsAsync(_workspaceId);

                // Plan locks are applied early so the flags have values even if a later step
                // returns or throws; they are recomputed after the database reads.
                ApplyPlanLocks(entitlements);
                CanUsePublicBoothPreview = HasVendorPlanAccess;

                await SetupStatus.InvalidateAndRefreshAsync();

                // Unfinished setup redirects to onboarding only in web mode, outside the
                // onboarding flow, and for plans that neither include marketplace sync nor are
                // local-only without it.
                if (!SetupStatus.IsSetupComplete &&
                    !IsOnboarding &&
                    !AppMode.IsLocal &&
                    !entitlements.HasMarketplaceSyncAccess &&
                    !entitlements.IsLocalOnlyWithoutMarketplaceSync)
                {
                    Nav.NavigateTo("/onboarding", forceLoad: true);
                    return;
                }

                // The context comes from the factory and belongs to this call; await using
                // disposes it when LoadAsync returns, including on early returns.
                await using var db = await DbFactory.CreateDbContextAsync(_cts?.Token ?? CancellationToken.None);

                RecentSyncHistory = await db.SyncHistory
                    .AsNoTracking()
                    .Where(x => x.WorkspaceId == _workspaceId)
                    .OrderByDescending(x => x.StartedUtc)
                    .Take(5)
                    .ToListAsync(_cts?.Token ?? CancellationToken.None);

                // Taken from the five loaded runs only: the latest completion time among
                // successful ones, or null when none of them succeeded.
                LastSyncUtc = RecentSyncHistory
                    .Where(x => x.Status == "Success" && x.CompletedUtc != null)
                    .Select(x => x.CompletedUtc)
                    .OrderByDescending(x => x)
                    .FirstOrDefault();

                // Any active local license allows the download; the marketplace sync check below
                // also needs the cloud sync entitlement.
                var hasActiveLocalLicense = await HasActiveLocalLicenseAsync(db, user.Id, _workspaceId);

                CanDownloadLocal = hasActiveLocalLicense;
                var hasLocalMarketplaceSync = await HasLocalMarketplaceSyncAsync(db, user.Id, _workspaceId);

                DownloadLockedMessage = CanDownloadLocal
                    ? null
                    : "No active Dorderex Local license was found on this account.";

                var w = await db.Workspaces
                    .AsNoTracking()
                    .FirstOrDefaultAsync(x => x.Id == _workspaceId, _cts?.Token ?? CancellationToken.None);

                if (w is null)
                {
                    FlashMessage = "Workspace not found.";
                    FlashIsError = true;
                    return;
                }

                // Copies only the fields the hub shows into a new object; other workspace fields
                // keep their defaults.
                WorkspaceModel = new Workspace
                {
                    Id = w.Id,
                    Name = w.Name,
                    Phone = w.Phone,
                    AddressLine1 = w.AddressLine1,
                    AddressLine2 = w.AddressLine2,
                    City = w.City,
                    State = w.State,
                    PostalCode = w.PostalCode,
                    Country = w.Country,
                    PublicSlug = w.PublicSlug,
                    PublicInquiryEmail = w.PublicInquiryEmail,
                    PublicInquiryPhone = w.PublicInquiryPhone,
                    EnablePublicInquiryForm = w.EnablePublicInquiryForm,
                    PublicInquiryInstructions = w.PublicInquiryInstructions,
                    LogoUrl = w.LogoUrl
                };

                // If several settings rows exist for the workspace, the most recently updated one
                // wins.
                var s = await db.AppSettings
                    .AsNoTracking()
                    .Where(x => x.WorkspaceId == _workspaceId)
                    .OrderByDescending(x => x.UpdatedUtc)
                    .FirstOrDefaultAsync(_cts?.Token ?? CancellationToken.None);

                // Missing settings become an unsaved default with tax marked unconfigured, so
                // TaxComplete stays false until tax is saved even though ApplyTax defaults to on.
                // Null receipt texts become empty strings.
                Model = s is not null
                    ? new AppSetting
                    {
                        Id = s.Id,
                        WorkspaceId = s.WorkspaceId,
                        TaxRatePercent = s.TaxRatePercent,
                        IsTaxConfigured = s.IsTaxConfigured,
                        ApplyTax = s.ApplyTax,
                        ReceiptHeader = s.ReceiptHeader ?? "",
                        ReceiptFooter = s.ReceiptFooter ?? "",
                        UpdatedUtc = s.UpdatedUtc
                    }
                    : new AppSetting
                    {
                        WorkspaceId = _workspaceId,
                        TaxRatePercent = 0,
                        IsTaxConfigured = false,
                        ApplyTax = true,
                        ReceiptHeader = "",
                        ReceiptFooter = "",
                        UpdatedUtc = DateTime.UtcNow
                    };

                HasProducts = await db.Products
                    .AsNoTracking()
                    .AnyAsync(x => x.WorkspaceId == _workspaceId, _cts?.Token ?? CancellationToken.None);

                HasSales = await db.Sales
                    .AsNoTracking()
                    .AnyAsync(x => x.WorkspaceId == _workspaceId, _cts?.Token ?? CancellationToken.None);

                // Any location in the workspace counts as having a vendor layout.
                HasVendorLayout = await db.Locations
                    .AsNoTracking()
                    .AnyAsync(x => x.WorkspaceId == _workspaceId, _cts?.Token ?? CancellationToken.None);

                NewNewsletterSignupCount = await GetNewNewsletterSignupCountAsync(db, _workspaceId);

                // Recomputes the plan flags before the license override below; the override has to
                // follow this call or it would be undone.
                ApplyPlanLocks(entitlements);

                if (hasLocalMarketplaceSync)
                {
                    HasVendorPlanAccess = true;
                    CanUsePublicSite = true;
                    CanUseNewsletter = true;
                }

                // Copied last so it reflects the license override.
                CanUsePublicBoothPreview = HasVendorPlanAccess;
            }
            catch (Exception ex)
            {
                FlashMessage = "Load failed: " + ex.GetBaseException().Message;
                FlashIsError = true;
            }
        }

        private bool CanUseNewsletter;
        private int NewNewsletterSignupCount;

        /// <summary>
        /// Key of the system setting that stores when newsletter signups were last viewed; the
        /// workspace id is formatted as 32 hex digits without hyphens.
        /// </summary>
        private static string NewsletterLastViewedKey(Guid workspaceId)
            => $"newsletter:last-viewed:{workspaceId:N}";

        /// <summary>
        /// Counts the workspace's newsletter signups created strictly after the last-viewed time.
        /// When the setting is missing or does not parse, every signup for the workspace is
        /// counted.
        /// </summary>
        private static async Task<int> GetNewNewsletterSignupCountAsync(AppDbContext db, Guid workspaceId)
        {
            var key = NewsletterLastViewedKey(workspaceId);

            var raw = await db.SystemSettings
                .AsNoTracking()
                .Where(x => x.Key == key)
                .Select(x => x.Value)
                .FirstOrDefaultAsync();

            DateTime? lastViewedUtc = null;
            if (DateTime.TryParse(raw, null, System.Globalization.DateTimeStyles.RoundtripKind, out var parsed))
            {
                // A time without zone information is treated as UTC, and one with an offset or
                // local kind is converted to UTC, so the comparison with CreatedUtc lines up.
                lastViewedUtc = parsed.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(parsed, DateTimeKind.Utc) : parsed.ToUniversalTime();
            }

            var signupsQuery = db.NewsletterSignups
                .AsNoTracking()
                .Where(x => x.WorkspaceId == workspaceId);

            if (lastViewedUtc is not null)
            {
                signupsQuery = signupsQuery
                    .Where(x => x.CreatedUtc > lastViewedUtc.Value);
            }

            return await signupsQuery.CountAsync();
        }

        /// <summary>
        /// All three flags share one rule: marketplace sync access, or a normalized plan of
        /// essential, growth, marketplace or local-marketplace-sync. The local and updates plans
        /// and unknown values unlock none of them.
        /// </summary>
        private void ApplyPlanLocks(BillingEntitlements entitlements)
        {
            var normalizedPlan = NormalizePlan(entitlements.MonthlyPlan);

            HasVendorPlanAccess =
                entitlements.HasMarketplaceSyncAccess ||
                normalizedPlan == "essential" ||
                normalizedPlan == "growth" ||
                normalizedPlan == "marketplace" ||
                normalizedPlan == "local-marketplace-sync";
            CanUsePublicSite =
                entitlements.HasMarketplaceSyncAccess ||
                normalizedPlan == "essential" ||
                normalizedPlan == "growth" ||
                normalizedPlan == "marketplace" ||
                normalizedPlan == "local-marketplace-sync";
            CanUseNewsletter =
                entitlements.HasMarketplaceSyncAccess ||
                normalizedPlan == "essential" ||
                normalizedPlan == "growth" ||
                normalizedPlan == "marketplace" ||
                normalizedPlan == "local-marketplace-sync";
        }

        /// <summary>
        /// Trims, lowercases and turns underscores into hyphens before matching, so "
        /// Local_Connected " becomes local-connected and maps to local-marketplace-sync. Spaces are
        /// not replaced, which is why spaced and hyphenated spellings both appear. Starter, pro and
        /// business map to essential, growth and marketplace, and anything unmatched, including
        /// null, returns an empty string.
        /// </summary>
        private static string NormalizePlan(string? plan)
        {
            var value = (plan ?? string.Empty).Trim().ToLowerInvariant().Replace("_", "-");

            return value switch
            {
                "starter" => "essential",
                "pro" => "growth",
                "business" => "marketplace",

                "essential" => "essential",
                "growth" => "growth",
                "marketplace" => "marketplace",

                "marketplace connection" => "local-marketplace-sync",
                "marketplace-connection" => "local-marketplace-sync",
                "local marketplace connection" => "local-marketplace-sync",
                "local-marketplace-connection" => "local-marketplace-sync",
                "connected marketplace services" => "local-marketplace-sync",
                "connected-marketplace-services" => "local-marketplace-sync",
                "local connected" => "local-marketplace-sync",
                "local-connected" => "local-marketplace-sync",
                "local plus marketplace" => "local-marketplace-sync",
                "local-plus-marketplace" => "local-marketplace-sync",
                "local-marketplace-sync" => "local-marketplace-sync",

                "license-local" => "local",
                "local-license" => "local",
                "license-local-basic" => "local",
                "license" => "local",
                "local vendor market" => "local",
                "local-vendor-market" => "local",
                "license-local-vendor-market" => "local",

                "license-updates" => "updates",
                "addon-updates" => "updates",
                "updates" => "updates",

                _ => ""
            };
        }

        /// <summary>
        /// Uses the same owner-or-workspace match as HasLocalMarketplaceSyncAsync but only needs an
        /// active local product license, with no sync entitlement.
        /// </summary>
        private static Task<bool> HasActiveLocalLicenseAsync(AppDbContext db, string userId, Guid workspaceId)
        {
            if (string.IsNullOrWhiteSpace(userId) && workspaceId == Guid.Empty)
                return Task.FromResult(false);

            return db.Set<Dorderex.Data.Entities.Licensing.License>()
                .AsNoTracking()
                .AnyAsync(l =>
                    (l.OwnerUserId == userId || (workspaceId != Guid.Empty && l.WorkspaceId == workspaceId)) &&
                    l.Product == "Dorderex.Local" &&
                    l.Status == "Active");
        }

        /// <summary>
        /// Does nothing while no active local license was found; otherwise it does a full reload to
        /// the download start route.
        /// </summary>
        private void DownloadLocal()
        {
            if (!CanDownloadLocal)
                return;

            Nav.NavigateTo("/download/local/start", forceLoad: true);
        }

        /// <summary>
        /// Blazor runs this before OnInitializedAsync, so the title is set before the load starts
        /// awaiting; the async path sets it again after loading.
        /// </summary>
        protected override void OnInitialized()
        {
            TitleService.Set("Settings");
        }

        /// <summary>
        /// Cancels pending reads that use the token, then disposes the source, swallowing
        /// exceptions so teardown continues. Clearing the field makes later token lookups fall back
        /// to CancellationToken.None.
        /// </summary>
        public void Dispose()
        {
            try { _cts?.Cancel(); } catch { }
            try { _cts?.Dispose(); } catch { }
            _cts = null;
        }
    }
}
