/*
 * Blazor server page where a workspace's admins and managers edit the public storefront settings
 * kept in WorkspacePublicSettings and in a few Workspace columns. OnInitializedAsync calls
 * LoadAsync, which resolves the user and workspace, derives plan flags from billing entitlements
 * or an active local license, makes sure a settings row and subdomain slug exist, and builds Model
 * plus a separate Snapshot copy. The hand-built render tree binds inputs straight to Model, and
 * HasUnsavedChanges compares Model with Snapshot on each render. SaveAsync checks the slug, writes
 * through a fresh DbContext and then calls LoadAsync again; FlashMessage and FlashIsError carry
 * status for every operation.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Security;
using Dorderex.UI.Services;

namespace Dorderex.UI.Pages.Account.Settings
{
    /// <summary>
    /// Only users in the Admin or Manager role reach this route. GetCurrentUserAsync also requires
    /// DorderexPermissions.CanManageSettings, so a user must pass both checks before any data
    /// loads.
    /// </summary>
    [Microsoft.AspNetCore.Authorization.Authorize(Roles = "Admin,Manager")]
    [Microsoft.AspNetCore.Components.Route("/owner/settings/public-site")]
    [Microsoft.AspNetCore.Components.Layout(typeof(Layout.Owner.OwnerPortalLayout))]
    [InteractiveServerRenderMode]
    public class SettingsPublicSite : Microsoft.AspNetCore.Components.ComponentBase
    {
        [Microsoft.AspNetCore.Components.Inject] private IJSRuntime JS { get; set; } = default!;
        [Microsoft.AspNetCore.Components.Inject] private Microsoft.AspNetCore.Hosting.IWebHostEnvironment Env { get; set; } = default!;
        [Microsoft.AspNetCore.Components.Inject] private PageTitleService TitleService { get; set; } = default!;
        [Microsoft.AspNetCore.Components.Inject] private NavigationManager Nav { get; set; } = default!;
        [Microsoft.AspNetCore.Components.Inject] private Dorderex.Core.Services.IBillingGate BillingGate { get; set; } = default!;
        /// <summary>
        /// Each load, save and domain operation creates its own short-lived context from this
        /// factory and disposes it with await using, so no context is shared between UI events on
        /// this long-lived component.
        /// </summary>
        [Microsoft.AspNetCore.Components.Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
        [Microsoft.AspNetCore.Components.Inject] private Microsoft.AspNetCore.Identity.UserManager<ApplicationUser> UserManager { get; set; } = default!;
        [Microsoft.AspNetCore.Components.Inject] private Microsoft.AspNetCore.Components.Authorization.AuthenticationStateProvider AuthStateProvider { get; set; } = default!;
        /// <summary>
        /// Every async operation pairs Show with Hide in a finally block, so the overlay is hidden
        /// even when the work throws. SaveAsync and the domain methods return before calling Show
        /// when their plan gate fails.
        /// </summary>
        [Microsoft.AspNetCore.Components.Inject] private VendorLoadingState LoadingState { get; set; } = default!;

        /// <summary>
        /// Starts true so the first render, before LoadAsync completes, shows only the hero and any
        /// flash. The lock card or the form appears once LoadAsync's finally block clears it.
        /// </summary>
        private bool IsLoading = true;
        private bool IsSaving;
        /// <summary>
        /// Recomputed on each render by comparing Model with Snapshot field by field. Snapshot is
        /// replaced only inside LoadAsync, so edits stay flagged until a successful save reloads
        /// both; a failed save leaves the badge showing.
        /// </summary>
        private bool HasUnsavedChanges =>
            !PublicSiteEqual(Model, Snapshot);

        /// <summary>
        /// The three plan flags stay false until LoadAsync sets them. If LoadAsync returns before
        /// computing them, as it does for a missing user or a workspace mismatch, they remain false
        /// and the page shows the upgrade card instead of the form.
        /// </summary>
        private bool CanUsePublicSite;
        private bool CanUseVendorMarketMode;
        private bool CanUseCustomDomains;
        /// <summary>
        /// Cached result of IsStripeCheckoutReady for the loaded workspace. The Features tab uses
        /// it to disable the checkout toggle, and the sidebar uses it to report checkout as
        /// Disabled.
        /// </summary>
        private bool StripeCheckoutReady;
        /// <summary>
        /// Holds setup, branding, contact or features. RenderFormContent compares it with exact
        /// string equality, so any other value renders the tab strip with no tab body.
        /// </summary>
        private string ActiveTab = "setup";
        /// <summary>
        /// Set by LoadAsync from the query string or the user's record, then used as the scope for
        /// every query, insert, slug uniqueness check and upload folder. It stays Guid.Empty when
        /// LoadAsync exits before resolving it.
        /// </summary>
        private Guid WorkspaceId;
        private string WorkspaceName = "Vendor Market";
        /// <summary>
        /// Text read by AddDomainAsync. NormalizeHost turns it into a bare hostname, and a
        /// successful add resets it to an empty string.
        /// </summary>
        private string? NewDomain;
        private string? FlashMessage;
        private bool FlashIsError;
        /// <summary>
        /// Hold the data URL produced while an image is being prepared, so the picker can show it
        /// at once. AddImageField prefers these over the saved Model URLs. A successful upload and
        /// the Remove actions set them back to null, so the display falls back to Model.LogoUrl or
        /// Model.HeroImageUrl.
        /// </summary>
        private string? LogoPreviewUrl;
        private string? HeroPreviewUrl;
        /// <summary>
        /// 5 * 1024 * 1024 = 5,242,880 bytes. The same cap is passed to image preparation and to
        /// OpenReadStream, which throws past it, and it is also the explicit size test in
        /// SaveBrandImageAsync, whose message prints it as 5 MB.
        /// </summary>
        private const long MaxBrandImageBytes = 5 * 1024 * 1024;
        /// <summary>
        /// Passed to SetKey on each InputFile. Assigning a new Guid makes Blazor discard and
        /// recreate that input, which clears the browser's selected file after an upload or a
        /// removal.
        /// </summary>
        private Guid LogoInputKey = Guid.NewGuid();
        private Guid HeroInputKey = Guid.NewGuid();
        /// <summary>
        /// Only the exact, case-sensitive value OwnerStore gets the Owner Store label. Every other
        /// mode string, including an empty one, is labelled Vendor Market.
        /// </summary>
        private string ModeLabel =>
            Model.PublicSiteMode == "OwnerStore" ? "Owner Store" : "Vendor Market";

        /// <summary>
        /// Normalizes the slug on each read, so the host shown matches what SaveAsync would store.
        /// Example: ' My Market ' is trimmed and lowercased to 'my market', and the space becomes a
        /// dash, giving 'my-market' plus the fixed suffix. The value is empty when no slug has been
        /// entered.
        /// </summary>
        private string PublicSiteHost =>
            !string.IsNullOrWhiteSpace(Model.DorderexSubdomainSlug)
                ? NormalizeSubdomainSlug(Model.DorderexSubdomainSlug) + ".dorderex.com"
                : "";

        private string PublicSiteUrl =>
            !string.IsNullOrWhiteSpace(PublicSiteHost)
                ? "https://" + PublicSiteHost
                : "";

        /// <summary>
        /// The header link and the open and copy buttons all depend on this. An address that is
        /// reserved but not yet marked active renders as a disabled span with disabled buttons, and
        /// CopyUrl and OpenUrl return without doing anything.
        /// </summary>
        private bool CanOpenPublicSite =>
            Model.DorderexSubdomainActive && !string.IsNullOrWhiteSpace(PublicSiteUrl);
        /// <summary>
        /// Model is the editable copy bound to the form. Snapshot is a separate clone taken at load
        /// time and used only for the unsaved-changes test. The two must be different instances, or
        /// HasUnsavedChanges would always be false.
        /// </summary>
        private PublicSiteModel Model = new();
        /// <summary>
        /// Domain rows for the current workspace, primary first and then by hostname. Each call to
        /// LoadAsync refreshes the list.
        /// </summary>
        private List<WorkspaceDomain> Domains = new();
        private PublicSiteModel Snapshot = new();

        /// <summary>
        /// Checkout counts as ready only when charges and payouts are both enabled and a connected
        /// account id is present. LoadAsync and SaveAsync both gate OnlineCheckoutEnabled on this.
        /// </summary>
        private static bool IsStripeCheckoutReady(Workspace workspace)
        {
            return workspace.StripeChargesEnabled &&
                   workspace.StripePayoutsEnabled &&
                   !string.IsNullOrWhiteSpace(workspace.StripeConnectedAccountId);
        }

        private void SetActiveTab(string tab) => ActiveTab = tab;

        /// <summary>
        /// Sets the page title and shows the loading overlay before the first data load. The
        /// finally block hides the overlay even if LoadAsync throws past its own catch.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            TitleService.Set("Public Site");
            LoadingState.Show("Dorderex is preparing your public site settings.");

            try
            {
                await LoadAsync();
            }
            finally
            {
                LoadingState.Hide();
            }
        }

        /// <summary>
        /// Clears only the in-memory Model URL and the preview. The uploaded file stays on disk,
        /// and the stored settings keep the old URL until SaveAsync writes null through Clean. The
        /// new input key resets the file picker.
        /// </summary>
        private void RemoveLogo()
        {
            Model.LogoUrl = null;
            LogoPreviewUrl = null;
            LogoInputKey = Guid.NewGuid();
            FlashMessage = "Logo removed. Save public site to apply the change.";
            FlashIsError = false;
        }

        /// <summary>
        /// Same pattern as RemoveLogo, for the hero image. The change lives only in Model until a
        /// save writes it.
        /// </summary>
        private void RemoveHeroImage()
        {
            Model.HeroImageUrl = null;
            HeroPreviewUrl = null;
            HeroInputKey = Guid.NewGuid();
            FlashMessage = "Hero image removed. Save public site to apply the change.";
            FlashIsError = false;
        }

        /// <summary>
        /// Rebuilds all page state from the database: user and workspace, plan flags, Model,
        /// Snapshot, StripeCheckoutReady and Domains. It runs at startup and again after each save
        /// or domain change. FlashMessage is set to null at the start, so a caller that wants a
        /// message to stay visible must set it after this call returns, as SaveAsync does.
        /// Exceptions are caught and shown as a flash, and IsLoading is cleared on every path.
        /// </summary>
        private async Task LoadAsync()
        {
            IsLoading = true;
            FlashMessage = null;

            try
            {
                // A null result means GetCurrentUserAsync has already navigated away or set an
                // error flash, so nothing else is loaded.
                ApplicationUser? user = await GetCurrentUserAsync();
                if (user == null)
                {
                    return;
                }

                // A workspace id in the query must match the user's own workspace. The check is
                // skipped when the user has no workspace (Guid.Empty). For example, a user with
                // workspace A who opens ?workspaceId=B is refused, while a user with no workspace
                // who opens the same link loads B.
                var urlWorkspaceId = GetWorkspaceIdFromUrl();
                if (urlWorkspaceId.HasValue &&
                    user.WorkspaceId != Guid.Empty &&
                    urlWorkspaceId.Value != user.WorkspaceId)
                {
                    FlashMessage = "You do not have access to that workspace.";
                    FlashIsError = true;
                    return;
                }

                // The query value wins when present; otherwise the user's workspace is used.
                // GetCurrentUserAsync has already made sure at least one of them is non-empty.
                WorkspaceId = urlWorkspaceId ?? user.WorkspaceId;

                // Plan names from billing are mapped to canonical names; for example 'Pro' becomes
                // 'growth' and 'Starter' becomes 'essential'. An unknown or null plan becomes an
                // empty string, which matches none of the checks below.
                var entitlements = await BillingGate.GetEntitlementsAsync(WorkspaceId);
                var normalizedPlan = NormalizePlan(entitlements.MonthlyPlan);

                await using var db = await DbFactory.CreateDbContextAsync();
                // Because || short-circuits, the license query runs only when billing does not
                // already grant marketplace sync. Either source alone unlocks all three features
                // below.
                var hasLocalMarketplaceSync =
                    entitlements.HasMarketplaceSyncAccess ||
                    await HasLocalMarketplaceSyncAsync(db, user.Id, WorkspaceId);

                // The public site and Vendor Market mode use the same conditions, while custom
                // domains need a narrower set. Example: a 'starter' plan without sync normalizes
                // to essential, which enables the public site and Vendor Market but not custom
                // domains.
                CanUsePublicSite =
                    hasLocalMarketplaceSync ||
                    normalizedPlan == "essential" ||
                    normalizedPlan == "growth" ||
                    normalizedPlan == "marketplace" ||
                    normalizedPlan == "local-marketplace-sync";

                CanUseVendorMarketMode =
                    hasLocalMarketplaceSync ||
                    normalizedPlan == "essential" ||
                    normalizedPlan == "growth" ||
                    normalizedPlan == "marketplace" ||
                    normalizedPlan == "local-marketplace-sync";

                CanUseCustomDomains =
                    hasLocalMarketplaceSync ||
                    normalizedPlan == "marketplace" ||
                    normalizedPlan == "local-marketplace-sync";

                // Read without tracking because here it only supplies display values and checkout
                // readiness. EnsureIncludedDorderexAddressAsync loads its own tracked copy when it
                // needs to write.
                var workspace = await db.Workspaces
                    .AsNoTracking()
                    .FirstOrDefaultAsync(x => x.Id == WorkspaceId);

                if (workspace == null)
                {
                    FlashMessage = "Workspace not found.";
                    FlashIsError = true;
                    return;
                }

                // A null workspace name falls back to the same default text that
                // EnsureIncludedDorderexAddressAsync uses for a new row's public name.
                WorkspaceName = workspace.Name ?? "Vendor Market";

                // Runs before the settings query so that any row or slug it creates or repairs is
                // visible to that query. As a result, the defaults branch below is reached mainly
                // when the plan does not allow the public site.
                if (CanUsePublicSite)
                {
                    await EnsureIncludedDorderexAddressAsync(db, workspace);
                }
                var settings = await db.WorkspacePublicSettings
                    .AsNoTracking()
                    .FirstOrDefaultAsync(x => x.WorkspaceId == WorkspaceId);

                // With no stored row, the model gets defaults, including a slug generated from the
                // workspace name and a RequestedUtc of now. With a row, it copies the stored
                // values and repairs a blank mode and a blank payment name. In both branches
                // phone, social link and hours come from the Workspace, not the settings row.
                // Checkout is true only when the workspace flag is set and Stripe is ready.
                Model = settings == null
                    ? new PublicSiteModel
                    {
                        PublicName = WorkspaceName,
                        PublicTagline = "Browse products before you visit.",
                        PublicSiteMode = "OwnerStore",
                        VendorDirectoryEnabled = false,
                        PublicMapEnabled = false,
                        DorderexSubdomainSlug = GenerateSlug(WorkspaceName),
                        DorderexSubdomainActive = false,
                        DorderexSubdomainRequestedUtc = DateTime.UtcNow,
                        PublicInventoryEnabled = true,
                        ShowEventsOnHome = false,
                        ManualCardPaymentName = "Square Manual",
                        OnlineCheckoutEnabled = workspace.OnlineCheckoutEnabled && IsStripeCheckoutReady(workspace),
                        ShowPoweredByDorderex = true,
                        Phone = workspace.Phone,
                        FacebookUrl = workspace.FacebookUrl,
                        PublicHours = workspace.PublicHours,
                    }
                    : new PublicSiteModel
                    {
                        Id = settings.Id,
                        PublicName = settings.PublicName,
                        PublicTagline = settings.PublicTagline,
                        LogoUrl = settings.LogoUrl,
                        HeroImageUrl = settings.HeroImageUrl,
                        PrimaryColor = settings.PrimaryColor,
                        AccentColor = settings.AccentColor,
                        PublicSiteMode = string.IsNullOrWhiteSpace(settings.PublicSiteMode)
                            ? "OwnerStore"
                            : settings.PublicSiteMode,
                        DorderexSubdomainSlug = settings.DorderexSubdomainSlug,
                        DorderexSubdomainActive = settings.DorderexSubdomainActive,
                        DorderexSubdomainRequestedUtc = settings.DorderexSubdomainRequestedUtc,
                        DorderexSubdomainActivatedUtc = settings.DorderexSubdomainActivatedUtc,
                        PublicInventoryEnabled = settings.PublicInventoryEnabled,
                        ShowEventsOnHome = settings.ShowEventsOnHome,
                        ManualCardPaymentName = NormalizeManualCardPaymentName(settings.ManualCardPaymentName),
                        OnlineCheckoutEnabled = workspace.OnlineCheckoutEnabled && IsStripeCheckoutReady(workspace),
                        VendorDirectoryEnabled = settings.VendorDirectoryEnabled,
                        PublicMapEnabled = settings.PublicMapEnabled,
                        ShowPoweredByDorderex = settings.ShowPoweredByDorderex,
                        Phone = workspace.Phone,
                        FacebookUrl = workspace.FacebookUrl,
                        PublicHours = workspace.PublicHours,
                    };
                // Checkout readiness is also kept in its own field for rendering. The model flag
                // is forced off when Stripe is not ready, so the toggle cannot start checked.
                StripeCheckoutReady = IsStripeCheckoutReady(workspace);

                if (!StripeCheckoutReady)
                {
                    Model.OnlineCheckoutEnabled = false;
                }
                // This runs before the Snapshot is taken. A workspace that lost Vendor Market
                // access has its mode switched to OwnerStore in both Model and Snapshot, so the
                // downgrade is not reported as an unsaved change; it reaches the database on the
                // next save.
                EnsureAllowedPublicSiteMode();

                Snapshot = ClonePublicSite(Model);

                // Descending order on IsPrimary puts the primary domain first, since true sorts
                // after false; hostnames then sort alphabetically.
                Domains = await db.WorkspaceDomains
                    .AsNoTracking()
                    .Where(x => x.WorkspaceId == WorkspaceId)
                    .OrderByDescending(x => x.IsPrimary)
                    .ThenBy(x => x.Hostname)
                    .ToListAsync();
            }
            catch (Exception ex)
            {
                // GetBaseException returns the innermost exception, so the flash shows the
                // underlying database or network message rather than a wrapper.
                FlashMessage = "Load failed: " + ex.GetBaseException().Message;
                FlashIsError = true;
            }
            finally
            {
                IsLoading = false;
            }
        }
        /// <summary>
        /// Bound to the Vendor Market radio. Without the plan flag it falls back to Owner Store and
        /// explains why with a non-error flash. With the flag, choosing this mode also turns the
        /// vendor directory and the map on, overwriting any earlier toggle values.
        /// </summary>
        private void SetVendorMarketMode()
        {
            if (!CanUseVendorMarketMode)
            {
                SetOwnerStoreMode();
                FlashMessage = "Vendor Market mode is available with Essential, Growth, Marketplace, or Sync.";
                FlashIsError = false;
                return;
            }

            Model.PublicSiteMode = "VendorMarket";
            Model.VendorDirectoryEnabled = true;
            Model.PublicMapEnabled = true;
        }

        /// <summary>
        /// Owner Store mode turns both vendor-only toggles off in the model. SaveAsync separately
        /// forces them off in storage whenever the saved mode is OwnerStore.
        /// </summary>
        private void SetOwnerStoreMode()
        {
            Model.PublicSiteMode = "OwnerStore";
            Model.VendorDirectoryEnabled = false;
            Model.PublicMapEnabled = false;
        }
        /// <summary>
        /// Compares case-insensitively, so a stored 'vendormarket' is also reset to OwnerStore when
        /// the plan no longer allows it. Called from LoadAsync before the snapshot is taken and
        /// from SaveAsync before the mode is written.
        /// </summary>
        private void EnsureAllowedPublicSiteMode()
        {
            if (!CanUseVendorMarketMode && string.Equals(Model.PublicSiteMode, "VendorMarket", StringComparison.OrdinalIgnoreCase))
            {
                SetOwnerStoreMode();
            }
        }
        /// <summary>
        /// Copies all twenty-two properties into a new instance. They are strings, bools, an int
        /// and nullable DateTimes, so the clone shares no mutable state with the source. A property
        /// added to PublicSiteModel must also be added here and in PublicSiteEqual, or its edits
        /// will not count as unsaved.
        /// </summary>
        private static PublicSiteModel ClonePublicSite(PublicSiteModel m) => new()
        {
            Id = m.Id,
            PublicName = m.PublicName,
            PublicTagline = m.PublicTagline,
            LogoUrl = m.LogoUrl,
            HeroImageUrl = m.HeroImageUrl,
            PrimaryColor = m.PrimaryColor,
            AccentColor = m.AccentColor,
            PublicSiteMode = m.PublicSiteMode,
            DorderexSubdomainSlug = m.DorderexSubdomainSlug,
            DorderexSubdomainActive = m.DorderexSubdomainActive,
            DorderexSubdomainRequestedUtc = m.DorderexSubdomainRequestedUtc,
            DorderexSubdomainActivatedUtc = m.DorderexSubdomainActivatedUtc,
            PublicInventoryEnabled = m.PublicInventoryEnabled,
            ShowEventsOnHome = m.ShowEventsOnHome,
            ManualCardPaymentName = m.ManualCardPaymentName,
            OnlineCheckoutEnabled = m.OnlineCheckoutEnabled,
            VendorDirectoryEnabled = m.VendorDirectoryEnabled,
            PublicMapEnabled = m.PublicMapEnabled,
            ShowPoweredByDorderex = m.ShowPoweredByDorderex,
            Phone = m.Phone,
            FacebookUrl = m.FacebookUrl,
            PublicHours = m.PublicHours
        };

        /// <summary>
        /// Treats null and empty strings as equal and compares strings ordinally, so null versus ''
        /// matches but 'Red' versus 'red' does not. Id and the two subdomain timestamps are not
        /// compared, so changes to them never raise the unsaved-changes badge.
        /// </summary>
        private static bool PublicSiteEqual(PublicSiteModel a, PublicSiteModel b)
            => string.Equals(a.PublicName ?? "", b.PublicName ?? "", StringComparison.Ordinal)
               && string.Equals(a.PublicTagline ?? "", b.PublicTagline ?? "", StringComparison.Ordinal)
               && string.Equals(a.LogoUrl ?? "", b.LogoUrl ?? "", StringComparison.Ordinal)
               && string.Equals(a.HeroImageUrl ?? "", b.HeroImageUrl ?? "", StringComparison.Ordinal)
               && string.Equals(a.PrimaryColor ?? "", b.PrimaryColor ?? "", StringComparison.Ordinal)
               && string.Equals(a.AccentColor ?? "", b.AccentColor ?? "", StringComparison.Ordinal)
               && string.Equals(a.PublicSiteMode ?? "", b.PublicSiteMode ?? "", StringComparison.Ordinal)
               && string.Equals(a.DorderexSubdomainSlug ?? "", b.DorderexSubdomainSlug ?? "", StringComparison.Ordinal)
               && a.DorderexSubdomainActive == b.DorderexSubdomainActive
               && a.PublicInventoryEnabled == b.PublicInventoryEnabled
               && a.ShowEventsOnHome == b.ShowEventsOnHome
               && string.Equals(a.ManualCardPaymentName ?? "", b.ManualCardPaymentName ?? "", StringComparison.Ordinal)
               && a.OnlineCheckoutEnabled == b.OnlineCheckoutEnabled
               && a.VendorDirectoryEnabled == b.VendorDirectoryEnabled
               && a.PublicMapEnabled == b.PublicMapEnabled
               && a.ShowPoweredByDorderex == b.ShowPoweredByDorderex
               && string.Equals(a.Phone ?? "", b.Phone ?? "", StringComparison.Ordinal)
               && string.Equals(a.FacebookUrl ?? "", b.FacebookUrl ?? "", StringComparison.Ordinal)
               && string.Equals(a.PublicHours ?? "", b.PublicHours ?? "", StringComparison.Ordinal);
        /// <summary>
        /// Bound to the EditForm's OnValidSubmit. It checks the requested slug, loads or creates
        /// the tracked settings row, copies cleaned Model values into that row and into the tracked
        /// Workspace, saves both in one SaveChangesAsync, and then reloads. Any failed check
        /// returns early with an error flash and leaves the database untouched. Once Show has run,
        /// the finally block resets IsSaving and hides the overlay on every path.
        /// </summary>
        private async Task SaveAsync()
        {
            if (!CanUsePublicSite)
            {
                return;
            }
            LoadingState.Show("Saving public site settings.");
            IsSaving = true;
            FlashMessage = null;

            try
            {
                await using var db = await DbFactory.CreateDbContextAsync();

                // Example: 'Main St. Market!' is lowercased, and the space, dot and bang become
                // dashes ('main-st--market-'); the double dash then collapses and the ends are
                // trimmed, giving 'main-st-market'.
                var requestedSlug = NormalizeSubdomainSlug(Model.DorderexSubdomainSlug);

                if (string.IsNullOrWhiteSpace(requestedSlug))
                {
                    FlashMessage = "Enter a public site address.";
                    FlashIsError = true;
                    return;
                }

                // Length is tested after normalization. 'a!b' becomes 'a-b' and passes, while 'ab'
                // fails; '!!' normalizes to empty and was already caught above.
                if (requestedSlug.Length < 3)
                {
                    FlashMessage = "Public site address must be at least 3 characters.";
                    FlashIsError = true;
                    return;
                }

                if (IsReservedSubdomain(requestedSlug))
                {
                    FlashMessage = "That public site address is reserved. Choose another name.";
                    FlashIsError = true;
                    return;
                }

                var settings = await db.WorkspacePublicSettings
                    .FirstOrDefaultAsync(x => x.WorkspaceId == WorkspaceId);

                // Once Dorderex has confirmed the public address, the owner cannot
                // change it from their side. They may edit branding, contact,
                // tagline, visibility settings, etc.
                if (settings != null && settings.DorderexSubdomainActive)
                {
                    // When the stored row is active, its slug replaces whatever the model holds,
                    // so the owner's edits to the address are ignored. A null stored slug leaves
                    // the edited value in place.
                    requestedSlug = settings.DorderexSubdomainSlug ?? requestedSlug;
                }

                // The slug must be free in both tables, ignoring rows that belong to this
                // workspace. The second query runs only when the first finds no clash.
                var slugTaken = await db.WorkspacePublicSettings
                    .AnyAsync(x =>
                        x.WorkspaceId != WorkspaceId &&
                        x.DorderexSubdomainSlug == requestedSlug);

                if (!slugTaken)
                {
                    slugTaken = await db.Workspaces
                        .AnyAsync(x =>
                            x.Id != WorkspaceId &&
                            x.PublicSlug == requestedSlug);
                }

                if (slugTaken)
                {
                    FlashMessage = "That public site address is already taken.";
                    FlashIsError = true;
                    return;
                }

                // A new row is added to the context here, but it is not written until
                // SaveChangesAsync below, after all its fields are filled in.
                if (settings == null)
                {
                    settings = new WorkspacePublicSettings
                    {
                        WorkspaceId = WorkspaceId,
                        CreatedUtc = DateTime.UtcNow
                    };

                    db.WorkspacePublicSettings.Add(settings);
                }

                // Captured before the slug is overwritten. For a newly created row it is null, so
                // the comparison below treats the first save as a change and stamps RequestedUtc.
                var previousDorderexSubdomainSlug = settings.DorderexSubdomainSlug;

                // PublicName is trimmed to an empty string rather than null. The optional text
                // fields go through Clean and become null when blank.
                settings.PublicName = (Model.PublicName ?? "").Trim();
                settings.PublicTagline = Clean(Model.PublicTagline);
                settings.LogoUrl = Clean(Model.LogoUrl);
                settings.HeroImageUrl = Clean(Model.HeroImageUrl);
                settings.PrimaryColor = Clean(Model.PrimaryColor);
                settings.AccentColor = Clean(Model.AccentColor);
                EnsureAllowedPublicSiteMode();

                // NormalizeMode stores only the canonical spellings VendorMarket or OwnerStore. A
                // VendorMarket choice without the plan flag is saved as OwnerStore even if the
                // model still holds it.
                settings.PublicSiteMode = NormalizeMode(Model.PublicSiteMode, CanUseVendorMarketMode);
                settings.DorderexSubdomainSlug = requestedSlug;

                // Any change of slug, compared case-insensitively, puts the address back in the
                // reserved state: inactive, with a fresh RequestedUtc and no activation time.
                // Saving the same slug again keeps the existing activation.
                if (!string.Equals(previousDorderexSubdomainSlug, requestedSlug, StringComparison.OrdinalIgnoreCase))
                {
                    settings.DorderexSubdomainActive = false;
                    settings.DorderexSubdomainRequestedUtc = DateTime.UtcNow;
                    settings.DorderexSubdomainActivatedUtc = null;
                }

                settings.PublicInventoryEnabled = Model.PublicInventoryEnabled;
                settings.ShowEventsOnHome = Model.ShowEventsOnHome;
                settings.ManualCardPaymentName = NormalizeManualCardPaymentName(Model.ManualCardPaymentName);

                // In Owner Store mode the vendor directory and map are stored as off regardless of
                // the model's toggles. Only Vendor Market mode saves them as chosen.
                if (settings.PublicSiteMode == "OwnerStore")
                {
                    settings.VendorDirectoryEnabled = false;
                    settings.PublicMapEnabled = false;
                }
                else
                {
                    settings.VendorDirectoryEnabled = Model.VendorDirectoryEnabled;
                    settings.PublicMapEnabled = Model.PublicMapEnabled;
                }

                settings.ShowPoweredByDorderex = Model.ShowPoweredByDorderex;
                settings.UpdatedUtc = DateTime.UtcNow;

                // Loaded with tracking so the same SaveChangesAsync commits it along with the
                // settings row. PublicSlug is kept equal to the saved slug; contact fields are
                // trimmed and cut to 32, 300 and 500 characters; and checkout stays off unless
                // this workspace passes IsStripeCheckoutReady. A missing workspace row is skipped
                // without a message.
                var workspace = await db.Workspaces
                    .FirstOrDefaultAsync(x => x.Id == WorkspaceId);

                if (workspace != null)
                {
                    workspace.PublicSlug = requestedSlug;
                    workspace.Phone = Clean(Model.Phone, 32);
                    workspace.FacebookUrl = Clean(Model.FacebookUrl, 300);
                    workspace.PublicHours = Clean(Model.PublicHours, 500);
                    workspace.OnlineCheckoutEnabled = Model.OnlineCheckoutEnabled && IsStripeCheckoutReady(workspace);
                }

                // One call commits the settings insert or update and the workspace update
                // together. A constraint failure here surfaces as the DbUpdateException handled
                // below.
                await db.SaveChangesAsync();

                // The reload refreshes Model and Snapshot from the saved values, which clears the
                // unsaved badge. LoadAsync sets FlashMessage to null, so the success message is
                // set only after it returns.
                await LoadAsync();

                FlashMessage = "Public site settings saved.";
                FlashIsError = false;
            }
            catch (DbUpdateException dbEx)
            {
                FlashMessage = "Save failed: " +
                    dbEx.GetBaseException().Message;
                FlashIsError = true;
            }
            catch (Exception ex)
            {
                FlashMessage = "Save failed: " + ex.GetBaseException().Message;
                FlashIsError = true;
            }
            finally
            {
                IsSaving = false;
                LoadingState.Hide();
            }
        }

        /// <summary>
        /// Does nothing unless the address is active and a URL is given. It copies through the
        /// browser clipboard API via JS interop, and StateHasChanged queues a render so the flash
        /// appears.
        /// </summary>
        private async Task CopyUrl(string url)
        {
            if (!CanOpenPublicSite || string.IsNullOrWhiteSpace(url))
            {
                return;
            }

            await JS.InvokeVoidAsync("navigator.clipboard.writeText", url);
            FlashMessage = "Public URL copied.";
            FlashIsError = false;
            StateHasChanged();
        }

        /// <summary>
        /// Opens the URL in a new browser tab through window.open, behind the same guard as
        /// CopyUrl.
        /// </summary>
        private async Task OpenUrl(string url)
        {
            if (!CanOpenPublicSite || string.IsNullOrWhiteSpace(url))
            {
                return;
            }

            await JS.InvokeVoidAsync("open", url, "_blank");
        }
        private async Task AddDomainAsync()
        {
            if (!CanUseCustomDomains)
            {
                FlashMessage = "Custom domains are available on Marketplace and Sync.";
                FlashIsError = true;
                return;
            }
            LoadingState.Show("Adding custom domain.");

            try
            {
                var host = NormalizeHost(NewDomain);

                if (string.IsNullOrWhiteSpace(host))
                {
                    FlashMessage = "Enter a valid domain.";
                    FlashIsError = true;
                    return;
                }

                if (host.EndsWith(".dorderex.com", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(host, "dorderex.com", StringComparison.OrdinalIgnoreCase))
                {
                    FlashMessage = "For a Dorderex address, use the Included Dorderex address box above and enter only the slug, like 'marketname'. Custom domains are only for domains you own, like example.com.";
                    FlashIsError = true;
                    return;
                }

                await using var db = await DbFactory.CreateDbContextAsync();

                // Checked across all workspaces, not just this one, so a hostname can belong to
                // only one workspace.
                var exists = await db.WorkspaceDomains
                    .AnyAsync(x => x.Hostname == host);

                if (exists)
                {
                    FlashMessage = "That domain is already connected to a workspace.";
                    FlashIsError = true;
                    return;
                }

                // Tests for any existing domain of the workspace, primary or not. As a result,
                // only the first domain a workspace adds is marked primary.
                var hasPrimary = await db.WorkspaceDomains
                    .AnyAsync(x => x.WorkspaceId == WorkspaceId);

                db.WorkspaceDomains.Add(new WorkspaceDomain
                {
                    WorkspaceId = WorkspaceId,
                    Hostname = host,
                    IsPrimary = !hasPrimary,
                    IsVerified = false,
                    CreatedUtc = DateTime.UtcNow
                });

                await db.SaveChangesAsync();

                NewDomain = "";
                FlashMessage = "Custom domain added. Manual Dorderex hosting setup is still required.";
                FlashIsError = false;

                await LoadAsync();
            }
            catch (Exception ex)
            {
                FlashMessage = "Domain add failed: " + ex.GetBaseException().Message;
                FlashIsError = true;
            }
            finally
            {
                LoadingState.Hide();
            }
        }

        /// <summary>
        /// Loads all domains of the workspace, sets IsPrimary to true on the row whose Id matches
        /// and to false on all others, so at most one stays primary. An id that matches no row of
        /// this workspace leaves none of them primary.
        /// </summary>
        private async Task MakePrimaryAsync(int id)
        {
            if (!CanUseCustomDomains)
            {
                return;
            }
            LoadingState.Show("Updating primary domain.");

            try
            {
                await using var db = await DbFactory.CreateDbContextAsync();

                var all = await db.WorkspaceDomains
                    .Where(x => x.WorkspaceId == WorkspaceId)
                    .ToListAsync();

                foreach (var d in all)
                    d.IsPrimary = d.Id == id;

                await db.SaveChangesAsync();
                await LoadAsync();
            }
            finally
            {
                LoadingState.Hide();
            }
        }

        /// <summary>
        /// The lookup includes the workspace id, so an id from another workspace matches nothing
        /// and nothing is deleted. LoadAsync runs either way to refresh the list.
        /// </summary>
        private async Task RemoveDomainAsync(int id)
        {
            if (!CanUseCustomDomains)
            {
                return;
            }
            LoadingState.Show("Removing custom domain.");

            try
            {
                await using var db = await DbFactory.CreateDbContextAsync();

                var domain = await db.WorkspaceDomains
                    .FirstOrDefaultAsync(x => x.Id == id && x.WorkspaceId == WorkspaceId);

                if (domain != null)
                {
                    db.WorkspaceDomains.Remove(domain);
                    await db.SaveChangesAsync();
                }

                await LoadAsync();
            }
            finally
            {
                LoadingState.Hide();
            }
        }
        /// <summary>
        /// Returns the signed-in user, or null after handling the reason. Unauthenticated users go
        /// to /login, and users without settings permission go to /owner/pos with a full page load.
        /// A missing account, or an account with no workspace and no workspace id in the query,
        /// produces an error flash.
        /// </summary>
        private async Task<ApplicationUser?> GetCurrentUserAsync()
        {
            var auth = await AuthStateProvider.GetAuthenticationStateAsync();

            if (auth.User?.Identity?.IsAuthenticated != true)
            {
                Nav.NavigateTo("/login", false);
                return null;
            }

            if (!DorderexPermissions.CanManageSettings(auth.User))
            {
                Nav.NavigateTo("/owner/pos", forceLoad: true);
                return null;
            }
            var user = await UserManager.GetUserAsync(auth.User);

            if (user == null)
            {
                FlashMessage = "No user account was found.";
                FlashIsError = true;
                return null;
            }

            var queryWorkspaceId = GetWorkspaceIdFromUrl();
            if (user.WorkspaceId == Guid.Empty && queryWorkspaceId == null)
            {
                FlashMessage = "No workspace is attached to this account yet.";
                FlashIsError = true;
                return null;
            }

            return user;
        }

        /// <summary>
        /// Prepares the chosen file through BrowserImageUpload, shows its preview at once, and then
        /// writes it with SaveBrandImageAsync. On success, Model.LogoUrl points at the new file,
        /// the preview is cleared and the picker is reset. On a null result, the preview and the
        /// flash set by SaveBrandImageAsync stay in place. Exceptions from preparation are shown
        /// with their own message, not the base exception's.
        /// </summary>
        private async Task UploadLogoAsync(Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs e)
        {
            LoadingState.Show("Uploading public site logo.");

            try
            {
                var prepared = await BrowserImageUpload.PrepareAsync(e.File, MaxBrandImageBytes, 900, 900, "public-logo");
                LogoPreviewUrl = prepared.PreviewDataUrl;
                var url = await SaveBrandImageAsync(prepared.File, "logo");
                if (!string.IsNullOrWhiteSpace(url))
                {
                    Model.LogoUrl = url;
                    LogoPreviewUrl = null;
                    LogoInputKey = Guid.NewGuid();
                }
            }
            catch (Exception ex)
            {
                FlashMessage = "Logo upload failed: " + ex.Message;
                FlashIsError = true;
            }
            finally
            {
                LoadingState.Hide();
            }
        }

        /// <summary>
        /// Same flow as UploadLogoAsync, for the hero image, with different preparation arguments
        /// and the 'hero' file name prefix.
        /// </summary>
        private async Task UploadHeroAsync(Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs e)
        {
            LoadingState.Show("Uploading public site hero image.");

            try
            {
                var prepared = await BrowserImageUpload.PrepareAsync(e.File, MaxBrandImageBytes, 2200, 1400, "public-hero");
                HeroPreviewUrl = prepared.PreviewDataUrl;
                var url = await SaveBrandImageAsync(prepared.File, "hero");
                if (!string.IsNullOrWhiteSpace(url))
                {
                    Model.HeroImageUrl = url;
                    HeroPreviewUrl = null;
                    HeroInputKey = Guid.NewGuid();
                }

            }
            catch (Exception ex)
            {
                FlashMessage = "Hero image upload failed: " + ex.Message;
                FlashIsError = true;
            }
            finally
            {
                LoadingState.Hide();
            }
        }
        /// <summary>
        /// Makes sure a workspace that may use the public site has a settings row with a name, a
        /// mode and a reserved subdomain slug, and that Workspace.PublicSlug matches that slug.
        /// Changes go through tracked entities on the caller's context and are saved only when
        /// something changed, so a complete row costs only the reads. It never sets the address
        /// active.
        /// </summary>
        private async Task EnsureIncludedDorderexAddressAsync(AppDbContext db, Workspace workspace)
        {
            // Load a tracked workspace so changes made here can be saved.
            var trackedWorkspace = await db.Workspaces
                .FirstOrDefaultAsync(x => x.Id == workspace.Id);

            if (trackedWorkspace == null)
                return;

            // The parameter is replaced with the tracked copy, so every later write, including
            // PublicSlug, goes to an entity the context will save.
            workspace = trackedWorkspace;
            var settings = await db.WorkspacePublicSettings
                .FirstOrDefaultAsync(x => x.WorkspaceId == workspace.Id);

            // Hostnames are fetched first and mapped in memory, primary first and then
            // alphabetically. The first one that is a single-label subdomain of the built-in
            // suffix and not reserved is kept. Example: a primary row 'market.example.com' and a
            // second row 'oldfair' under the built-in suffix give null for the first and 'oldfair'
            // for the second.
            var legacyDomainSlug = (await db.WorkspaceDomains
                    .AsNoTracking()
                    .Where(x => x.WorkspaceId == workspace.Id)
                    .OrderByDescending(x => x.IsPrimary)
                    .ThenBy(x => x.Hostname)
                    .Select(x => x.Hostname)
                    .ToListAsync())
                .Select(ExtractDorderexSubdomainSlug)
                .FirstOrDefault(x => !string.IsNullOrWhiteSpace(x) && !IsReservedSubdomain(x!));

            var changed = false;

            // A missing row is created with the same defaults as the no-row branch of LoadAsync,
            // except that no slug is set yet; the blank-slug step below fills it in.
            if (settings == null)
            {
                settings = new WorkspacePublicSettings
                {
                    WorkspaceId = workspace.Id,
                    PublicName = workspace.Name ?? "Vendor Market",
                    PublicTagline = "Browse products before you visit.",
                    PublicSiteMode = "OwnerStore",
                    PublicInventoryEnabled = true,
                    ShowEventsOnHome = false,
                    ManualCardPaymentName = "Square Manual",
                    VendorDirectoryEnabled = false,
                    PublicMapEnabled = false,
                    ShowPoweredByDorderex = true,
                    DorderexSubdomainActive = false,
                    DorderexSubdomainRequestedUtc = DateTime.UtcNow,
                    CreatedUtc = DateTime.UtcNow,
                    UpdatedUtc = DateTime.UtcNow
                };

                db.WorkspacePublicSettings.Add(settings);
                changed = true;
            }

            // Keep public settings valid and usable without activating
            // the public address.
            if (string.IsNullOrWhiteSpace(settings.PublicName))
            {
                settings.PublicName = workspace.Name ?? "Vendor Market";
                changed = true;
            }

            // A blank mode is repaired to OwnerStore, together with its vendor-only toggles.
            if (string.IsNullOrWhiteSpace(settings.PublicSiteMode))
            {
                settings.PublicSiteMode = "OwnerStore";
                settings.VendorDirectoryEnabled = false;
                settings.PublicMapEnabled = false;
                changed = true;
            }

            // Preference order for a missing slug: a slug recovered from an existing domain under
            // the built-in suffix, then the workspace's PublicSlug, then one generated from the
            // name. GenerateAvailableSubdomainSlugAsync normalizes the choice and adds a number if
            // it is taken. Through ??=, RequestedUtc keeps any earlier value.
            if (string.IsNullOrWhiteSpace(settings.DorderexSubdomainSlug))
            {
                var preferredSlug = legacyDomainSlug
                    ?? workspace.PublicSlug
                    ?? GenerateSlug(workspace.Name);

                settings.DorderexSubdomainSlug = await GenerateAvailableSubdomainSlugAsync(
                    db,
                    preferredSlug,
                    workspace.Id);

                settings.DorderexSubdomainActive = false;
                settings.DorderexSubdomainRequestedUtc ??= DateTime.UtcNow;
                settings.DorderexSubdomainActivatedUtc = null;
                settings.UpdatedUtc = DateTime.UtcNow;
                changed = true;
            }

            // Mirrors the slug onto the workspace. Because the test ignores case, a PublicSlug
            // that differs only in case is left as it is.
            if (!string.Equals(
                    workspace.PublicSlug,
                    settings.DorderexSubdomainSlug,
                    StringComparison.OrdinalIgnoreCase))
            {
                workspace.PublicSlug = settings.DorderexSubdomainSlug;
                changed = true;
            }

            if (changed)
            {
                await db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Reads the whole file, up to the image cap, into memory and returns it as a base64 data
        /// URL using the content type the browser reported. A null file gives null.
        /// </summary>
        private static async Task<string?> GetPreviewDataUrlAsync(Microsoft.AspNetCore.Components.Forms.IBrowserFile? file)
        {
            if (file == null)
                return null;

            await using var stream = file.OpenReadStream(MaxBrandImageBytes);
            await using var ms = new MemoryStream();
            await stream.CopyToAsync(ms);

            var base64 = Convert.ToBase64String(ms.ToArray());
            return $"data:{file.ContentType};base64,{base64}";
        }

        /// <summary>
        /// Writes an image to the web root under uploads/public-branding/&lt;workspace id&gt; and
        /// returns its site-relative URL, or returns null after setting an error flash. Checks run
        /// in order: a file is present, its lowercased extension is png, jpg, jpeg or webp, and its
        /// size is above zero and at most the cap. The file name is the prefix, a new Guid and the
        /// original extension, for example 'logo-&lt;32 hex digits&gt;.png'. Any exception becomes
        /// an 'Upload failed' flash with the base message.
        /// </summary>
        private async Task<string?> SaveBrandImageAsync(
            Microsoft.AspNetCore.Components.Forms.IBrowserFile? file,
            string prefix)
        {
            FlashMessage = null;

            try
            {
                if (file == null)
                {
                    FlashMessage = "No image file was selected.";
                    FlashIsError = true;
                    return null;
                }

                // The extension comes from the browser-supplied name, so 'Logo.PNG' is accepted as
                // '.png'. A name without an extension yields an empty string and is rejected.
                var originalExt = Path.GetExtension(file.Name).ToLowerInvariant();

                var allowed = new[] { ".png", ".jpg", ".jpeg", ".webp" };

                if (!allowed.Contains(originalExt))
                {
                    FlashMessage = "Only PNG, JPG, JPEG, or WEBP images are allowed.";
                    FlashIsError = true;
                    return null;
                }

                if (file.Size <= 0)
                {
                    FlashMessage = "The selected image appears to be empty.";
                    FlashIsError = true;
                    return null;
                }

                if (file.Size > MaxBrandImageBytes)
                {
                    // Example: a 7,340,032-byte file is 7,340,032 / 1024 / 1024 = 7.00 MB, and
                    // with the F0 format the cap prints as 5 MB.
                    var uploadedMb = file.Size / 1024d / 1024d;
                    FlashMessage =
                        $"That image is too large ({uploadedMb:F2} MB). " +
                        $"Please upload an image smaller than {MaxBrandImageBytes / 1024d / 1024d:F0} MB. " +
                        $"Recommended: optimized JPG or WEBP images.";
                    FlashIsError = true;
                    return null;
                }

                var webRoot = Env.WebRootPath;

                // When the host has no web root configured, this falls back to a wwwroot folder
                // under the content root; the directory calls below create it if needed.
                if (string.IsNullOrWhiteSpace(webRoot))
                {
                    webRoot = Path.Combine(Env.ContentRootPath, "wwwroot");
                }

                if (string.IsNullOrWhiteSpace(webRoot))
                {
                    FlashMessage = "Upload failed: Web root path could not be resolved.";
                    FlashIsError = true;
                    return null;
                }

                Directory.CreateDirectory(webRoot);

                // WorkspaceId formatted with 'N' gives 32 hex digits with no hyphens, so each
                // workspace gets its own folder. The returned URL uses the same format, so it
                // points into this folder.
                var folder = Path.Combine(
                    webRoot,
                    "uploads",
                    "public-branding",
                    WorkspaceId.ToString("N"));

                Directory.CreateDirectory(folder);

                var fileName = $"{prefix}-{Guid.NewGuid():N}{originalExt}";

                var filePath = Path.Combine(folder, fileName);

                await using var sourceStream = file.OpenReadStream(MaxBrandImageBytes);
                // FileMode.CreateNew throws if the file already exists instead of overwriting it.
                // Since each name contains a fresh Guid, that happens only on a collision, and the
                // catch below reports it. OpenReadStream enforces the same byte cap while
                // streaming.
                await using var targetStream = new FileStream(filePath, FileMode.CreateNew, FileAccess.Write, FileShare.None);
                await sourceStream.CopyToAsync(targetStream);

                if (!File.Exists(filePath))
                {
                    FlashMessage = "Upload failed: file was not created at " + filePath;
                    FlashIsError = true;
                    return null;
                }

                var publicUrl =
                    $"/uploads/public-branding/{WorkspaceId:N}/{fileName}";

                FlashMessage =
                    "Image uploaded. Save public site to apply it. Local path: " +
                    filePath;
                FlashIsError = false;

                return publicUrl;
            }
            catch (Exception ex)
            {
                FlashMessage = "Upload failed: " +
                    ex.GetBaseException().Message;

                FlashIsError = true;
                return null;
            }
        }

        /// <summary>
        /// Trims and lowercases the name, then maps each accepted alias onto one of four canonical
        /// names: starter to essential, pro to growth, business to marketplace, and the sync and
        /// connection spellings, with spaces or dashes, to local-marketplace-sync. Example: '
        /// Marketplace Sync ' gives 'local-marketplace-sync'. Null and unknown names give an empty
        /// string, which grants nothing in LoadAsync.
        /// </summary>
        private static string NormalizePlan(string? plan)
        {
            return (plan ?? "").Trim().ToLowerInvariant() switch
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
        /// Returns VendorMarket only when the flag allows it and the mode matches
        /// case-insensitively. Every other input, including null, gives OwnerStore.
        /// </summary>
        private static string NormalizeMode(string? mode, bool canUseVendorMarketMode)
        {
            if (canUseVendorMarketMode &&
                string.Equals(mode, "VendorMarket", StringComparison.OrdinalIgnoreCase))
                return "VendorMarket";

            return "OwnerStore";
        }

        /// <summary>
        /// Trims the text and turns null, empty or whitespace-only values into null, so optional
        /// columns store null rather than blanks.
        /// </summary>
        private static string? Clean(string? value)
        {
            value = value?.Trim();
            return string.IsNullOrWhiteSpace(value) ? null : value;
        }

        /// <summary>
        /// Cuts after trimming: a 40-character phone keeps its first 32 characters, and a blank
        /// value still becomes null.
        /// </summary>
        private static string? Clean(string? value, int maxLength)
        {
            value = Clean(value);
            if (value == null) return null;
            return value.Length <= maxLength ? value : value[..maxLength];
        }

        /// <summary>
        /// Trims, caps at 80 characters and falls back to the default payment name when the result
        /// is blank, so the stored name is never empty.
        /// </summary>
        private static string NormalizeManualCardPaymentName(string? value)
        {
            var cleaned = Clean(value, 80);
            return string.IsNullOrWhiteSpace(cleaned) ? "Square Manual" : cleaned;
        }

        private static string NormalizeHost(string? value)
        {
            value = (value ?? "").Trim().ToLowerInvariant();
            value = value.Replace("https://", "").Replace("http://", "");

            var slash = value.IndexOf('/');

            if (slash >= 0)
                value = value[..slash];

            return value.Trim();
        }

        /// <summary>
        /// Looks for an active local-product license that belongs to the user, or to the workspace
        /// when a workspace id is given. Its entitlements must have cloud sync on and either no end
        /// date or one still in the future. The current time is read once, so the query compares
        /// against a single instant. With neither a user id nor a workspace id it returns false
        /// without querying.
        /// </summary>
        private static Task<bool> HasLocalMarketplaceSyncAsync(AppDbContext db, string? userId, Guid workspaceId)
        {
            if (string.IsNullOrWhiteSpace(userId) && workspaceId == Guid.Empty)
                return Task.FromResult(false);

            var now = DateTime.UtcNow;

            return db.Set<Data.Entities.Licensing.License>()
                .AsNoTracking()
                .AnyAsync(l =>
                    (l.OwnerUserId == userId || (workspaceId != Guid.Empty && l.WorkspaceId == workspaceId)) &&
                    l.Product == "Dorderex.Local" &&
                    l.Status == "Active" &&
                    l.Entitlements != null &&
                    l.Entitlements.CloudSyncEnabled &&
                    (!l.Entitlements.CloudSyncUntilUtc.HasValue || l.Entitlements.CloudSyncUntilUtc.Value > now));
        }
        /// <summary>
        /// Returns the slug part of a host directly under the built-in suffix, or null. The bare
        /// base domain, its www host and any host with more than one label before the suffix give
        /// null. Example: a host of 'fair' followed by the suffix, in any case and with or without
        /// a scheme, gives 'fair', while 'a.b' followed by the suffix gives null. Reserved names
        /// are filtered out by the caller.
        /// </summary>
        private static string? ExtractDorderexSubdomainSlug(string? value)
        {
            var host = NormalizeHost(value);

            if (!host.EndsWith(".dorderex.com", StringComparison.OrdinalIgnoreCase)
                || string.Equals(host, "dorderex.com", StringComparison.OrdinalIgnoreCase)
                || string.Equals(host, "www.dorderex.com", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            // The range operator removes the suffix's characters from the end of the normalized
            // host, leaving only the label in front of it.
            var prefix = host[..^".dorderex.com".Length];
            if (prefix.Contains('.', StringComparison.Ordinal))
            {
                return null;
            }

            return NormalizeSubdomainSlug(prefix);
        }

        /// <summary>
        /// Lowercases and trims, replaces each character that is not a letter or digit with a dash,
        /// collapses runs of dashes and strips leading and trailing dashes. It then caps the result
        /// at 80 characters and trims dashes again after the cut. char.IsLetterOrDigit also accepts
        /// non-ASCII letters, so 'Café' becomes 'café'. Null or all-symbol input gives an empty
        /// string.
        /// </summary>
        private static string NormalizeSubdomainSlug(string? value)
        {
            value = (value ?? "").Trim().ToLowerInvariant();

            var chars = value.Select(c =>
                char.IsLetterOrDigit(c) ? c : '-').ToArray();

            var slug = new string(chars);

            while (slug.Contains("--"))
                slug = slug.Replace("--", "-");

            slug = slug.Trim('-');

            if (slug.Length > 80)
                slug = slug[..80].Trim('-');

            return slug;
        }

        /// <summary>
        /// Normalizes the seed and substitutes 'market' when the result is empty, shorter than
        /// three characters or reserved; GenerateSlug('market') normalizes to 'market'. The base is
        /// cut to 72 characters so that even the longest numbered form, base plus '-100', stays
        /// within the 80-character slug limit. It then tries the base, base-2, and so on up to
        /// base-100, returning the first one not used by another workspace's settings or
        /// PublicSlug.
        /// </summary>
        private static async Task<string> GenerateAvailableSubdomainSlugAsync(
            AppDbContext db,
            string seed,
            Guid workspaceId)
        {
            var baseSlug = NormalizeSubdomainSlug(seed);

            if (string.IsNullOrWhiteSpace(baseSlug) ||
                baseSlug.Length < 3 ||
                IsReservedSubdomain(baseSlug))
            {
                baseSlug = GenerateSlug("market");
            }

            if (baseSlug.Length > 72)
                baseSlug = baseSlug[..72].Trim('-');

            for (var i = 0; i < 100; i++)
            {
                var candidate = i == 0 ? baseSlug : $"{baseSlug}-{i + 1}";

                var settingsTaken = await db.WorkspacePublicSettings
                    .AsNoTracking()
                    .AnyAsync(x =>
                        x.WorkspaceId != workspaceId &&
                        x.DorderexSubdomainSlug == candidate);

                if (!settingsTaken)
                {
                    var workspaceTaken = await db.Workspaces
                        .AsNoTracking()
                        .AnyAsync(x =>
                            x.Id != workspaceId &&
                            x.PublicSlug == candidate);

                    if (!workspaceTaken)
                        return candidate;
                }
            }

            // If all hundred candidates are taken, this returns 'market-' plus the first ten hex
            // digits of a new Guid, which is 7 + 10 = 17 characters. This last value is not
            // checked against the database.
            return $"market-{Guid.NewGuid():N}".Substring(0, 17);
        }
        /// <summary>
        /// Reads a workspaceId query parameter from the current URL. A missing or unparsable value,
        /// or Guid.Empty, yields null, so the caller falls back to the user's own workspace.
        /// </summary>
        private Guid? GetWorkspaceIdFromUrl()
        {
            var uri = Nav.ToAbsoluteUri(Nav.Uri);
            var query = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(uri.Query);

            if (query.TryGetValue("workspaceId", out var rawWorkspaceId) &&
                Guid.TryParse(rawWorkspaceId.ToString(), out var workspaceId) &&
                workspaceId != Guid.Empty)
            {
                return workspaceId;
            }

            return null;
        }

        /// <summary>
        /// Exact, case-insensitive match against a fixed list, so 'Admin' is reserved but 'admin-2'
        /// and 'myshop' are not. The array is rebuilt on each call.
        /// </summary>
        private static bool IsReservedSubdomain(string slug)
        {
            return new[]
            {
                "www",
                "app",
                "admin",
                "dorderex-admin",
                "api",
                "billing",
                "checkout",
                "login",
                "register",
                "support",
                "help",
                "status",
                "mail",
                "email",
                "ftp",
                "cdn",
                "static",
                "assets",
                "dorderex",
                "owner",
                "vendor",
                "vendors",
                "shop",
                "map",
                "pricing",
                "account"
            }.Contains(slug, StringComparer.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Returns the normalized value when anything survives normalization; otherwise it returns
        /// 'market-' plus ten random hex digits. Example: 'Blue Ridge' gives 'blue-ridge', while
        /// '!!!' or null gives a random name. Uniqueness is not checked here.
        /// </summary>
        private static string GenerateSlug(string? value)
        {
            var normalized = NormalizeSubdomainSlug(value);

            if (!string.IsNullOrWhiteSpace(normalized))
                return normalized;

            var suffix = Guid.NewGuid().ToString("N")[..10];
            return "market-" + suffix;
        }

        /// <summary>
        /// Builds the placeholder shown when no logo is set: 'M' for a blank name, the first letter
        /// of a single word, or the first letters of the first and last words. Example: 'Blue Ridge
        /// Market' gives 'BM'. Words are split on spaces only.
        /// </summary>
        private static string GetInitials(string? name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return "M";

            var parts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length == 1)
                return parts[0][..1].ToUpperInvariant();

            return (parts[0][..1] + parts[^1][..1]).ToUpperInvariant();
        }

        /// <summary>
        /// The markup is built by hand with RenderTreeBuilder. Sequence numbers are fixed per
        /// source position so Blazor's diff can match frames between renders, and each helper opens
        /// its own region so its numbering starts again at 0. Neither the lock card nor the form is
        /// rendered while IsLoading is true; once loading is done, the plan flag chooses between
        /// them.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Public Site | Dorderex")));
            builder.CloseComponent();

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "db-shell public-site-page");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "ps-shell");

            builder.OpenRegion(6);
            RenderHero(builder);
            builder.CloseRegion();

            // The flash renders above the content whenever FlashMessage is non-blank, and
            // FlashIsError picks the error or success style.
            if (!string.IsNullOrWhiteSpace(FlashMessage))
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "ps-flash " + (FlashIsError ? "is-error" : "is-ok"));
                builder.AddContent(9, FlashMessage);
                builder.CloseElement();
            }

            if (!IsLoading)
            {
                if (!CanUsePublicSite)
                {
                    // Shown instead of the form whenever the plan flag is off, including after a
                    // load that stopped before computing it.
                    builder.AddMarkupContent(10,
                        "<div class=\"ps-card p-4\"><div class=\"ps-lock-icon\"><i class=\"bi bi-lock-fill\"></i></div>" +
                        "<h2 class=\"ps-title\">Public Site is included with Essential and higher</h2>" +
                        "<p class=\"ps-sub\">Create a public-facing product catalog, vendor directory, booth map, and public Dorderex address.</p>" +
                        "<div class=\"d-flex flex-wrap gap-2 mt-3\"><a class=\"st-btn st-btn-primary\" href=\"/pricing\"><i class=\"bi bi-stars me-2\"></i>View plans</a> " +
                        "<a class=\"st-btn st-btn-outline\" href=\"/account/billing\">Manage billing</a></div></div>");
                }
                else
                {
                    builder.OpenElement(11, "div");
                    builder.AddAttribute(12, "class", "row g-3");
                    builder.OpenElement(13, "div");
                    builder.AddAttribute(14, "class", "col-12 col-xl-8");
                    builder.OpenComponent<EditForm>(15);
                    builder.AddAttribute(16, "id", "publicSiteForm");
                    builder.AddAttribute(17, nameof(EditForm.Model), Model);
                    // A valid submit of this form runs SaveAsync. The hero's submit button, which
                    // sits outside the form, reaches it through the form id publicSiteForm.
                    builder.AddAttribute(18, nameof(EditForm.OnValidSubmit), EventCallback.Factory.Create<EditContext>(this, SaveAsync));
                    // The EditContext argument is ignored; the tab content reads and writes Model
                    // directly.
                    builder.AddAttribute(19, nameof(EditForm.ChildContent), (RenderFragment<EditContext>)(_ => RenderFormContent));
                    builder.CloseComponent();
                    builder.CloseElement();

                    builder.OpenRegion(20);
                    RenderSidebar(builder);
                    builder.CloseRegion();

                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            builder.CloseElement();
            // The style block is written as markup after the shell on every render.
            builder.AddMarkupContent(21, PageStyles);
        }

        /// <summary>
        /// Renders the header with the back link and the action area. The unsaved badge and the
        /// Save button appear only when the plan allows the public site, and the badge is hidden
        /// while saving. The Open Public Site link appears only when the address is active. The
        /// Save button targets the EditForm through the HTML form attribute, so it submits the same
        /// form as the bottom button.
        /// </summary>
        private void RenderHero(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "pg-hero");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "pg-hero-top");
            builder.AddMarkupContent(4,
                "<div class=\"pg-hero-main\"><a class=\"pg-back-link\" href=\"/owner/settings\"><i class=\"bi bi-arrow-left\"></i> <span>Back to Settings</span></a>" +
                "<p class=\"pg-sub\">Configure your public product catalog, storefront mode, branding, and included Dorderex public address.</p></div>");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "pg-hero-actions");

            if (CanUsePublicSite && HasUnsavedChanges && !IsSaving)
            {
                builder.AddMarkupContent(7, "<div class=\"ps-unsaved\"><i class=\"bi bi-exclamation-circle\"></i> <span>Unsaved changes</span></div>");
            }

            if (CanUsePublicSite && CanOpenPublicSite)
            {
                builder.OpenElement(8, "a");
                builder.AddAttribute(9, "class", "st-btn st-btn-outline");
                builder.AddAttribute(10, "href", PublicSiteUrl);
                builder.AddAttribute(11, "target", "_blank");
                builder.AddAttribute(12, "rel", "noopener noreferrer");
                builder.AddMarkupContent(13, "<i class=\"bi bi-box-arrow-up-right me-2\"></i> Open Public Site");
                builder.CloseElement();
            }

            if (CanUsePublicSite)
            {
                builder.OpenElement(14, "button");
                builder.AddAttribute(15, "class", "st-btn st-btn-primary");
                builder.AddAttribute(16, "type", "submit");
                builder.AddAttribute(17, "form", "publicSiteForm");
                builder.AddAttribute(18, "disabled", IsSaving);
                builder.AddMarkupContent(19, "<i class=\"bi bi-floppy me-2\"></i>");
                builder.AddContent(20, IsSaving ? "Saving..." : "Save Public Site");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Only the active tab's fields are rendered, but Model keeps the values of hidden tabs, so
        /// a save writes every tab. The tab buttons have type=button, so switching tabs does not
        /// submit the form.
        /// </summary>
        private void RenderFormContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "ps-tabs");
            builder.AddAttribute(3, "role", "tablist");
            builder.AddAttribute(4, "aria-label", "Public site settings sections");
            AddTabButton(builder, 5, "setup", "bi-sliders", "Setup");
            AddTabButton(builder, 6, "branding", "bi-palette", "Branding");
            AddTabButton(builder, 7, "contact", "bi-chat-square-text", "Contact");
            AddTabButton(builder, 8, "features", "bi-toggles2", "Features");
            builder.CloseElement();

            if (ActiveTab == "setup")
            {
                builder.OpenRegion(9);
                RenderSetupTab(builder);
                builder.CloseRegion();
            }

            if (ActiveTab == "branding")
            {
                builder.OpenRegion(10);
                RenderBrandingTab(builder);
                builder.CloseRegion();
            }

            if (ActiveTab == "contact")
            {
                builder.OpenRegion(11);
                RenderContactTab(builder);
                builder.CloseRegion();
            }

            if (ActiveTab == "features")
            {
                builder.OpenRegion(12);
                RenderFeaturesTab(builder);
                builder.CloseRegion();
            }

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "d-flex justify-content-end gap-2");
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "type", "submit");
            builder.AddAttribute(17, "class", "st-btn st-btn-primary");
            builder.AddAttribute(18, "disabled", IsSaving);
            if (IsSaving)
            {
                builder.AddMarkupContent(19, "<span>Saving...</span>");
            }
            else
            {
                builder.AddMarkupContent(20, "<span><i class=\"bi bi-check2 me-2\"></i>Save public site</span>");
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders the mode picker and the subdomain address card. Without the plan flag, the
        /// Vendor Market radio is disabled and styled as disabled. Both radios are checked by exact
        /// comparison of the mode string. The slug input is disabled once the address is active,
        /// which matches SaveAsync keeping the stored slug in that case.
        /// </summary>
        private void RenderSetupTab(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ps-card p-3 p-lg-4 mb-3");
            builder.AddMarkupContent(2,
                "<div class=\"ps-card-head\"><div><div class=\"ps-title\">Public site mode</div>" +
                "<div class=\"ps-sub\">Choose whether this public site behaves like a multi-vendor market or a simple owner store.</div></div></div>");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "ps-mode-grid mt-3");

            builder.OpenElement(5, "label");
            builder.AddAttribute(6, "class", "ps-mode " + (Model.PublicSiteMode == "VendorMarket" ? "active" : "") + " " + (CanUseVendorMarketMode ? "" : "is-disabled"));
            builder.AddAttribute(7, "aria-disabled", !CanUseVendorMarketMode);
            builder.OpenElement(8, "input");
            builder.AddAttribute(9, "type", "radio");
            builder.AddAttribute(10, "name", "siteMode");
            builder.AddAttribute(11, "value", "VendorMarket");
            builder.AddAttribute(12, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetVendorMarketMode));
            builder.AddAttribute(13, "disabled", !CanUseVendorMarketMode);
            builder.AddAttribute(14, "checked", Model.PublicSiteMode == "VendorMarket");
            builder.CloseElement();
            builder.AddMarkupContent(15, "<span class=\"ps-mode-icon\"><i class=\"bi bi-shop-window\"></i></span>");
            builder.OpenElement(16, "span");
            builder.AddMarkupContent(17, "<strong>Vendor Market</strong>");
            builder.OpenElement(18, "small");
            builder.AddContent(19, CanUseVendorMarketMode
                ? "Vendors, booths, directory, map, and product catalog."
                : "Available with Essential, Growth, Marketplace, or Sync.");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(20, "label");
            builder.AddAttribute(21, "class", "ps-mode " + (Model.PublicSiteMode == "OwnerStore" ? "active" : ""));
            builder.OpenElement(22, "input");
            builder.AddAttribute(23, "type", "radio");
            builder.AddAttribute(24, "name", "siteMode");
            builder.AddAttribute(25, "value", "OwnerStore");
            builder.AddAttribute(26, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetOwnerStoreMode));
            builder.AddAttribute(27, "checked", Model.PublicSiteMode == "OwnerStore");
            builder.CloseElement();
            builder.AddMarkupContent(28,
                "<span class=\"ps-mode-icon\"><i class=\"bi bi-bag\"></i></span>" +
                "<span><strong>Owner Store</strong> <small>Simple public product catalog for a single store owner.</small></span>");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "ps-card p-3 p-lg-4 mb-3");
            builder.AddMarkupContent(31,
                "<div class=\"ps-title\">Included Dorderex address</div>" +
                "<div class=\"ps-sub mb-3\">This is the built-in Dorderex subdomain for your public site. Enter only the first part, such as <strong>marketname</strong>, and Dorderex will create <strong>marketname.dorderex.com</strong>.</div>");

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "ps-subdomain-row");
            // Passing Model.DorderexSubdomainActive as a non-null bool means the disabled
            // attribute is always written, as true or false.
            AddTextInput(builder, 34, Model.DorderexSubdomainSlug, value => Model.DorderexSubdomainSlug = value, () => Model.DorderexSubdomainSlug, "marketname", Model.DorderexSubdomainActive);
            builder.AddMarkupContent(35, "<span class=\"ps-subdomain-suffix\">.dorderex.com</span>");
            builder.CloseElement();

            if (!string.IsNullOrWhiteSpace(Model.DorderexSubdomainSlug))
            {
                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "ps-domain-meta mt-2");
                builder.AddMarkupContent(38, "<span>Public address:</span>");
                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "ps-public-link-wrap");

                // An active address renders as a link that opens in a new tab; a reserved one
                // renders the same host in a span marked disabled.
                if (CanOpenPublicSite)
                {
                    builder.OpenElement(41, "a");
                    builder.AddAttribute(42, "class", "ps-public-link");
                    builder.AddAttribute(43, "href", PublicSiteUrl);
                    builder.AddAttribute(44, "target", "_blank");
                    builder.AddAttribute(45, "rel", "noopener noreferrer");
                    builder.AddMarkupContent(46, "<i class=\"bi bi-globe2\"></i> ");
                    builder.OpenElement(47, "strong");
                    builder.AddContent(48, PublicSiteHost);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(49, "span");
                    builder.AddAttribute(50, "class", "ps-public-link is-disabled");
                    builder.AddAttribute(51, "aria-disabled", "true");
                    builder.AddMarkupContent(52, "<i class=\"bi bi-globe2\"></i> ");
                    builder.OpenElement(53, "strong");
                    builder.AddContent(54, PublicSiteHost);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                AddIconButton(builder, 55, "Open in new tab", "bi-box-arrow-up-right", () => OpenUrl(PublicSiteUrl));
                AddIconButton(builder, 56, "Copy URL", "bi-copy", () => CopyUrl(PublicSiteUrl));

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(57, "div");
            // The status reads Confirmed only when the active flag is set; otherwise it shows the
            // reserved state that is waiting on setup.
            builder.AddAttribute(58, "class", "ps-domain-status mt-2 " + (Model.DorderexSubdomainActive ? "is-active" : "is-pending"));
            if (Model.DorderexSubdomainActive)
            {
                builder.AddMarkupContent(59, "<span><i class=\"bi bi-check-circle me-1\"></i> Confirmed</span>");
            }
            else
            {
                builder.AddMarkupContent(60, "<span><i class=\"bi bi-hourglass-split me-1\"></i> Reserved — waiting on Dorderex setup</span>");
            }
            builder.CloseElement();

            if (Model.DorderexSubdomainActive)
            {
                builder.AddMarkupContent(61, "<div class=\"ps-domain-meta mt-2\">Your public address has been confirmed by Dorderex and can no longer be changed from this page.</div>");
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Binds the name, the tagline and both colour fields as plain text inputs. The image
        /// fields show the in-progress preview first and the saved URL otherwise. Uploads and
        /// removals change only Model, so they count as unsaved until a save.
        /// </summary>
        private void RenderBrandingTab(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ps-card p-3 p-lg-4 mb-3");
            builder.AddMarkupContent(2,
                "<div class=\"ps-title\">Branding</div>" +
                "<div class=\"ps-sub mb-3\">These values control the public-facing name, tagline, logo, hero image, and colors.</div>");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "row g-3");

            AddTextField(builder, 5, "col-12 col-md-6", "Public name", Model.PublicName, value => Model.PublicName = value!, () => Model.PublicName);
            AddTextField(builder, 6, "col-12 col-md-6", "Public tagline", Model.PublicTagline, value => Model.PublicTagline = value, () => Model.PublicTagline);

            AddImageField(builder, 7, "Logo", UploadLogoAsync, LogoInputKey, LogoPreviewUrl ?? Model.LogoUrl,
                "ps-image-preview", "Logo preview", RemoveLogo, "Remove logo");
            AddImageField(builder, 8, "Hero image", UploadHeroAsync, HeroInputKey, HeroPreviewUrl ?? Model.HeroImageUrl,
                "ps-image-preview ps-image-preview-wide", "Hero preview", RemoveHeroImage, "Remove hero image");

            AddTextField(builder, 9, "col-12 col-md-6", "Primary color", Model.PrimaryColor, value => Model.PrimaryColor = value, () => Model.PrimaryColor, "#2563eb");
            AddTextField(builder, 10, "col-12 col-md-6", "Accent color", Model.AccentColor, value => Model.AccentColor = value, () => Model.AccentColor, "#38bdf8");

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Binds the phone, social link and hours fields. The textarea needs Value, ValueChanged
        /// and ValueExpression together, as all InputBase components do. Lengths are not limited in
        /// the form; SaveAsync cuts them to 32, 300 and 500 characters.
        /// </summary>
        private void RenderContactTab(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ps-card p-3 p-lg-4 mb-3");
            builder.AddMarkupContent(2,
                "<div class=\"ps-title\">Public contact, hours, and social</div>" +
                "<div class=\"ps-sub mb-3\">These details appear on the public home page and footer for this store or market.</div>");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "row g-3");

            AddTextField(builder, 5, "col-12 col-md-6", "Public phone", Model.Phone, value => Model.Phone = value, () => Model.Phone,
                "(555) 555-5555", "Shown in the Visit section and public footer.");
            AddTextField(builder, 6, "col-12 col-md-6", "Facebook URL", Model.FacebookUrl, value => Model.FacebookUrl = value, () => Model.FacebookUrl,
                "https://facebook.com/yourpage", "Adds a Facebook link to the public footer.");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "col-12");
            builder.AddMarkupContent(9, "<label class=\"st-label\">Public hours</label>");
            builder.OpenComponent<InputTextArea>(10);
            builder.AddAttribute(11, "class", "st-input");
            builder.AddAttribute(12, "rows", "4");
            builder.AddAttribute(13, "placeholder", "Mon-Sat 10 AM - 6 PM\nSun 12 PM - 5 PM");
            builder.AddAttribute(14, nameof(InputTextArea.Value), Model.PublicHours);
            builder.AddAttribute(15, nameof(InputTextArea.ValueChanged), EventCallback.Factory.Create<string?>(this, value => Model.PublicHours = value));
            builder.AddAttribute(16, nameof(InputTextArea.ValueExpression), (Expression<Func<string?>>)(() => Model.PublicHours));
            builder.CloseComponent();
            builder.AddMarkupContent(17, "<div class=\"ps-field-help\">Shown under Visit the store/market on the public home page and in the footer.</div>");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders the feature toggles and the manual card payment name. Checkout is disabled until
        /// Stripe is ready, and the vendor directory and map toggles are disabled in Owner Store
        /// mode, which matches what SaveAsync stores. The checkout description is built inline
        /// because its text depends on StripeCheckoutReady.
        /// </summary>
        private void RenderFeaturesTab(RenderTreeBuilder builder)
        {
            var ownerStore = Model.PublicSiteMode == "OwnerStore";

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ps-card p-3 p-lg-4 mb-3");
            builder.AddMarkupContent(2,
                "<div class=\"ps-title\">Public features</div>" +
                "<div class=\"ps-sub mb-3\">Control which public sections are available for this workspace.</div>");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "ps-toggle-list");

            AddToggle(builder, 5, "ps-toggle", null, Model.PublicInventoryEnabled,
                value => Model.PublicInventoryEnabled = value, () => Model.PublicInventoryEnabled,
                Describe("Public inventory", "Show products marked as public online."));

            AddToggle(builder, 6, "ps-toggle", null, Model.ShowEventsOnHome,
                value => Model.ShowEventsOnHome = value, () => Model.ShowEventsOnHome,
                Describe("Homepage events", "Show upcoming public events on the public homepage after featured products."));

            AddToggle(builder, 7, "ps-toggle " + (!StripeCheckoutReady ? "is-muted" : ""), !StripeCheckoutReady, Model.OnlineCheckoutEnabled,
                value => Model.OnlineCheckoutEnabled = value, () => Model.OnlineCheckoutEnabled,
                description =>
                {
                    description.OpenElement(0, "span");
                    description.AddMarkupContent(1, "<strong>Online checkout</strong>");
                    description.OpenElement(2, "small");
                    if (StripeCheckoutReady)
                    {
                        description.AddMarkupContent(3, "<span>Show cart actions and let shoppers pay through Stripe.</span>");
                    }
                    else
                    {
                        description.AddMarkupContent(4, "<span>Connect Stripe in Billing before enabling public checkout.</span>");
                    }
                    description.CloseElement();
                    description.CloseElement();
                });

            AddToggle(builder, 8, "ps-toggle " + (ownerStore ? "is-muted" : ""), ownerStore, Model.VendorDirectoryEnabled,
                value => Model.VendorDirectoryEnabled = value, () => Model.VendorDirectoryEnabled,
                Describe("Vendor directory", "Used for Vendor Market mode."));

            AddToggle(builder, 9, "ps-toggle " + (ownerStore ? "is-muted" : ""), ownerStore, Model.PublicMapEnabled,
                value => Model.PublicMapEnabled = value, () => Model.PublicMapEnabled,
                Describe("Public map", "Show public booth/location map."));

            AddToggle(builder, 10, "ps-toggle", null, Model.ShowPoweredByDorderex,
                value => Model.ShowPoweredByDorderex = value, () => Model.ShowPoweredByDorderex,
                Describe("Show Powered by Dorderex", "Display a small footer credit on the public site."));

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "ps-card p-3 p-lg-4 mb-3");
            builder.AddMarkupContent(13,
                "<div class=\"ps-title\">POS manual card payment</div>" +
                "<div class=\"ps-sub mb-3\">Name the outside card processor shown in POS checkout, receipts, and sales history.</div>");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "row g-3");
            AddTextField(builder, 16, "col-12 col-lg-6", "Payment name", Model.ManualCardPaymentName,
                value => Model.ManualCardPaymentName = value!, () => Model.ManualCardPaymentName,
                "Square Manual", "Examples: Square Manual, Clover, Card Terminal, Other Card.");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders a read-only summary from the current Model, which may include unsaved edits,
        /// plus a fixed note about custom domains. Checkout reads Enabled only when both the model
        /// flag and StripeCheckoutReady are true. Vendors and Map read Hidden in Owner Store mode
        /// whatever their toggles say.
        /// </summary>
        private void RenderSidebar(RenderTreeBuilder builder)
        {
            var ownerStore = Model.PublicSiteMode == "OwnerStore";

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12 col-xl-4");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "ps-card p-3 p-lg-4 mb-3");
            builder.AddMarkupContent(4,
                "<div class=\"ps-title\">Preview</div>" +
                "<div class=\"ps-sub mb-3\">Current public site setup.</div>");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "ps-preview");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "ps-preview-logo");
            // Without a logo URL, the preview shows initials from GetInitials instead of an image.
            if (!string.IsNullOrWhiteSpace(Model.LogoUrl))
            {
                builder.OpenElement(9, "img");
                builder.AddAttribute(10, "src", Model.LogoUrl);
                builder.AddAttribute(11, "alt", Model.PublicName + " logo");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(12, "span");
                builder.AddContent(13, GetInitials(Model.PublicName));
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "ps-preview-name");
            builder.AddContent(17, Model.PublicName);
            builder.CloseElement();
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "ps-preview-sub");
            builder.AddContent(20, Model.PublicTagline);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "ps-mini-list mt-3");
            AddSummaryRow(builder, 23, "Mode", ModeLabel);
            AddSummaryRow(builder, 24, "Public address", string.IsNullOrWhiteSpace(Model.DorderexSubdomainSlug) ? "Not set" : PublicSiteHost);
            AddSummaryRow(builder, 25, "Status", Model.DorderexSubdomainActive ? "Confirmed" : "Reserved");
            AddSummaryRow(builder, 26, "Inventory", Model.PublicInventoryEnabled ? "Enabled" : "Disabled");
            AddSummaryRow(builder, 27, "Homepage events", Model.ShowEventsOnHome ? "Enabled" : "Hidden");
            AddSummaryRow(builder, 28, "Checkout", Model.OnlineCheckoutEnabled && StripeCheckoutReady ? "Enabled" : "Disabled");
            AddSummaryRow(builder, 29, "Public hours", string.IsNullOrWhiteSpace(Model.PublicHours) ? "Not set" : "Set");
            AddSummaryRow(builder, 30, "Facebook", string.IsNullOrWhiteSpace(Model.FacebookUrl) ? "Not set" : "Set");
            AddSummaryRow(builder, 31, "Vendors", ownerStore ? "Hidden" : Model.VendorDirectoryEnabled ? "Enabled" : "Disabled");
            AddSummaryRow(builder, 32, "Map", ownerStore ? "Hidden" : Model.PublicMapEnabled ? "Enabled" : "Disabled");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(33,
                "<div class=\"ps-card p-3 p-lg-4\"><div class=\"ps-card-head\"><div><div class=\"ps-title\">Custom website address</div>" +
                "<div class=\"ps-sub\">Your public site already includes a free Dorderex address. Most stores and vendor markets can use that address without buying or connecting a separate domain.</div></div></div>" +
                "<div class=\"ps-coming-soon-box mt-3\"><div class=\"ps-coming-soon-icon\"><i class=\"bi bi-globe2\"></i></div>" +
                "<div><strong>Custom domains are coming later</strong> <span>In a future update, Dorderex may allow you to connect your own domain, such as yourstore.com or yourmarket.com. For now, use your included Dorderex address above.</span></div></div></div>");

            builder.CloseElement();
        }

        /// <summary>
        /// Each tab button gets its own region so its inner sequence numbers can restart at 0. The
        /// lambda captures the tab name, and Blazor re-renders after the click to show the chosen
        /// tab.
        /// </summary>
        private void AddTabButton(RenderTreeBuilder builder, int sequence, string tab, string icon, string label)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", "ps-tab " + (ActiveTab == tab ? "active" : ""));
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetActiveTab(tab)));
            builder.AddMarkupContent(4, $"<i class=\"bi {icon}\"></i> {label}");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The button is disabled whenever CanOpenPublicSite is false, which mirrors the guard
        /// inside CopyUrl and OpenUrl.
        /// </summary>
        private void AddIconButton(RenderTreeBuilder builder, int sequence, string title, string icon, Func<Task> onClick)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "ps-icon-btn");
            builder.AddAttribute(2, "type", "button");
            builder.AddAttribute(3, "title", title);
            builder.AddAttribute(4, "disabled", !CanOpenPublicSite);
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddMarkupContent(6, $"<i class=\"bi {icon}\"></i>");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders an InputText bound through the value, setter and expression triple; InputBase
        /// components need ValueExpression to identify the field. The placeholder and disabled
        /// attributes are added only when supplied. That leaves gaps in the sequence numbers, which
        /// Blazor allows as long as they stay ascending.
        /// </summary>
        private void AddTextInput(
            RenderTreeBuilder builder,
            int sequence,
            string? value,
            Action<string?> setValue,
            Expression<Func<string?>> valueExpression,
            string? placeholder = null,
            bool? disabled = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<InputText>(0);
            builder.AddAttribute(1, "class", "st-input");
            if (placeholder != null)
            {
                builder.AddAttribute(2, "placeholder", placeholder);
            }
            if (disabled.HasValue)
            {
                builder.AddAttribute(3, "disabled", disabled.Value);
            }
            builder.AddAttribute(4, nameof(InputText.Value), value);
            builder.AddAttribute(5, nameof(InputText.ValueChanged), EventCallback.Factory.Create<string?>(this, setValue));
            builder.AddAttribute(6, nameof(InputText.ValueExpression), valueExpression);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Wraps AddTextInput in a column with a label and an optional help line. The label and
        /// help are inserted as raw markup, so any HTML in them is rendered as HTML rather than
        /// shown as text.
        /// </summary>
        private void AddTextField(
            RenderTreeBuilder builder,
            int sequence,
            string columnClass,
            string label,
            string? value,
            Action<string?> setValue,
            Expression<Func<string?>> valueExpression,
            string? placeholder = null,
            string? help = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", columnClass);
            builder.AddMarkupContent(2, $"<label class=\"st-label\">{label}</label>");
            AddTextInput(builder, 3, value, setValue, valueExpression, placeholder);
            if (help != null)
            {
                builder.AddMarkupContent(4, $"<div class=\"ps-field-help\">{help}</div>");
            }
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders a file input that accepts the same four extensions SaveBrandImageAsync checks.
        /// It is keyed by inputKey, so a new key recreates it. The preview and the remove button
        /// appear only when a preview data URL or a saved URL exists.
        /// </summary>
        private void AddImageField(
            RenderTreeBuilder builder,
            int sequence,
            string label,
            Func<InputFileChangeEventArgs, Task> onChange,
            Guid inputKey,
            string? previewSource,
            string previewClass,
            string previewAlt,
            Action onRemove,
            string removeLabel)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12 col-md-6");
            builder.AddMarkupContent(2, $"<label class=\"st-label\">{label}</label>");
            builder.OpenComponent<InputFile>(3);
            builder.AddAttribute(4, nameof(InputFile.OnChange), EventCallback.Factory.Create<InputFileChangeEventArgs>(this, onChange));
            builder.AddAttribute(5, "accept", ".png,.jpg,.jpeg,.webp");
            builder.SetKey(inputKey);
            builder.CloseComponent();

            if (!string.IsNullOrWhiteSpace(previewSource))
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "ps-image-preview-actions mt-2");
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", previewClass);
                builder.OpenElement(10, "img");
                builder.AddAttribute(11, "src", previewSource);
                builder.AddAttribute(12, "alt", previewAlt);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(13, "button");
                builder.AddAttribute(14, "class", "ps-remove-image-btn");
                builder.AddAttribute(15, "type", "button");
                builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onRemove));
                builder.AddMarkupContent(17, $"<i class=\"bi bi-trash3 me-1\"></i> {removeLabel}");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders an InputCheckbox inside a label, so clicking the description also toggles it. A
        /// null disabled leaves the attribute off; true or false writes it.
        /// </summary>
        private void AddToggle(
            RenderTreeBuilder builder,
            int sequence,
            string cssClass,
            bool? disabled,
            bool value,
            Action<bool> setValue,
            Expression<Func<bool>> valueExpression,
            RenderFragment description)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "label");
            builder.AddAttribute(1, "class", cssClass);
            builder.OpenComponent<InputCheckbox>(2);
            if (disabled.HasValue)
            {
                builder.AddAttribute(3, "disabled", disabled.Value);
            }
            builder.AddAttribute(4, nameof(InputCheckbox.Value), value);
            builder.AddAttribute(5, nameof(InputCheckbox.ValueChanged), EventCallback.Factory.Create<bool>(this, setValue));
            builder.AddAttribute(6, nameof(InputCheckbox.ValueExpression), valueExpression);
            builder.CloseComponent();
            builder.AddContent(7, description);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds a description fragment made of a bold title and small text, both inserted as raw
        /// markup.
        /// </summary>
        private static RenderFragment Describe(string title, string text) =>
            description => description.AddMarkupContent(0, $"<span><strong>{title}</strong> <small>{text}</small></span>");

        /// <summary>
        /// The label goes in as raw markup, while the value is added with AddContent and is
        /// therefore HTML-encoded.
        /// </summary>
        private static void AddSummaryRow(RenderTreeBuilder builder, int sequence, string label, string? value)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddMarkupContent(1, $"<span>{label}</span>");
            builder.OpenElement(2, "strong");
            builder.AddContent(3, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// A raw string literal holding the page's CSS. BuildRenderTree appends it after the page
        /// shell on every render.
        /// </summary>
        private const string PageStyles = """
            <style>
                .db-shell {
                    width: 100%;
                    max-width: 1475px;
                    margin: 0 auto;
                }

                .ps-shell {
                    display: flex;
                    flex-direction: column;
                    gap: 16px;
                }

                .pg-hero {
                    padding: 4px 0 2px;
                    margin-bottom: 4px;
                }

                .pg-hero-top {
                    display: flex;
                    flex-wrap: wrap;
                    justify-content: space-between;
                    align-items: flex-start;
                    gap: 14px;
                }

                .pg-sub {
                    margin: 0;
                    color: rgba(234,242,255,.72);
                    font-weight: 760;
                    line-height: 1.5;
                    max-width: 82ch;
                }

                .pg-hero-actions {
                    display: flex;
                    flex-wrap: wrap;
                    gap: 10px;
                    align-items: center;
                }

                .ps-card {
                    border-radius: 18px;
                    border: 1px solid rgba(255,255,255,.10);
                    background: linear-gradient(180deg, rgba(255,255,255,.055), rgba(255,255,255,.035));
                    box-shadow: 0 16px 34px rgba(2,6,23,.16);
                }

                .ps-tabs {
                    display: flex;
                    flex-wrap: wrap;
                    gap: 8px;
                    margin-bottom: 12px;
                }

                .ps-tab {
                    display: inline-flex;
                    align-items: center;
                    gap: 8px;
                    min-height: 42px;
                    border-radius: 999px;
                    border: 1px solid rgba(255,255,255,.12);
                    background: rgba(255,255,255,.045);
                    color: rgba(234,242,255,.78);
                    font-weight: 900;
                    padding: 0 14px;
                }

                    .ps-tab:hover,
                    .ps-tab:focus-visible,
                    .ps-tab.active {
                        border-color: rgba(56,189,248,.34);
                        background: rgba(56,189,248,.12);
                        color: #fff;
                    }

                .ps-field-help {
                    margin-top: 6px;
                    color: rgba(234,242,255,.62);
                    font-size: .86rem;
                    font-weight: 760;
                    line-height: 1.35;
                }

                .owner-public-shell .public-site-page .ps-field-help,
                .public-login-shell .public-site-page .ps-field-help,
                .st-owner-shell-public .public-site-page .ps-field-help {
                    color: #334155 !important;
                    -webkit-text-fill-color: #334155 !important;
                    opacity: 1 !important;
                    font-weight: 820 !important;
                }

                .owner-public-shell .public-site-page .ps-sub,
                .public-login-shell .public-site-page .ps-sub,
                .st-owner-shell-public .public-site-page .ps-sub {
                    color: #475569 !important;
                    -webkit-text-fill-color: #475569 !important;
                    opacity: 1 !important;
                }

                .ps-title {
                    color: #fff;
                    font-size: 1.05rem;
                    font-weight: 950;
                    margin-bottom: 4px;
                }

                .ps-sub {
                    color: rgba(234,242,255,.70);
                    font-size: .95rem;
                    font-weight: 760;
                    line-height: 1.45;
                }

                .ps-flash {
                    border-radius: 16px;
                    padding: 12px 14px;
                    font-weight: 900;
                    border: 1px solid rgba(255,255,255,.12);
                }

                    .ps-flash.is-ok {
                        background: rgba(132,204,22,.08);
                        border-color: rgba(132,204,22,.35);
                        color: rgba(240,253,244,.96);
                    }

                    .ps-flash.is-error {
                        background: rgba(239,68,68,.08);
                        border-color: rgba(239,68,68,.35);
                        color: #fee2e2;
                    }

                .ps-lock-icon {
                    width: 56px;
                    height: 56px;
                    border-radius: 18px;
                    display: grid;
                    place-items: center;
                    background: rgba(245,158,11,.12);
                    border: 1px solid rgba(245,158,11,.22);
                    color: #fdecc8;
                    font-size: 1.35rem;
                    margin-bottom: 14px;
                }

                .ps-mode-grid {
                    display: grid;
                    grid-template-columns: repeat(2, minmax(0, 1fr));
                    gap: 12px;
                }

                .ps-mode {
                    display: flex;
                    gap: 12px;
                    align-items: flex-start;
                    border-radius: 16px;
                    border: 1px solid rgba(255,255,255,.10);
                    background: rgba(255,255,255,.035);
                    padding: 14px;
                    cursor: pointer;
                }

                    .ps-mode.active {
                        border-color: rgba(56,189,248,.30);
                        background: rgba(56,189,248,.10);
                    }

                    .ps-mode.is-disabled {
                        opacity: .62;
                        cursor: not-allowed;
                    }

                        .ps-mode.is-disabled * {
                            cursor: not-allowed;
                        }

                    .ps-mode input {
                        margin-top: 5px;
                    }

                .ps-mode-icon {
                    width: 38px;
                    height: 38px;
                    border-radius: 13px;
                    display: grid;
                    place-items: center;
                    background: rgba(56,189,248,.10);
                    border: 1px solid rgba(56,189,248,.18);
                    color: rgba(224,242,254,.96);
                    flex: 0 0 auto;
                }

                .ps-mode strong,
                .ps-toggle strong {
                    display: block;
                    color: #fff;
                    font-weight: 950;
                }

                .ps-mode small,
                .ps-toggle small {
                    display: block;
                    color: rgba(234,242,255,.68);
                    font-weight: 760;
                    margin-top: 2px;
                }

                .ps-toggle-list {
                    display: grid;
                    gap: 10px;
                }

                .ps-toggle {
                    display: flex;
                    gap: 12px;
                    align-items: flex-start;
                    border-radius: 14px;
                    border: 1px solid rgba(255,255,255,.10);
                    background: rgba(255,255,255,.035);
                    padding: 12px;
                }

                    .ps-toggle input {
                        margin-top: 5px;
                    }

                    .ps-toggle.is-muted {
                        opacity: .6;
                    }

                .ps-subdomain-row {
                    display: flex;
                    align-items: stretch;
                    gap: 0;
                }

                    .ps-subdomain-row .st-input {
                        border-top-right-radius: 0;
                        border-bottom-right-radius: 0;
                    }

                        .ps-subdomain-row .st-input:disabled {
                            opacity: .76;
                            cursor: not-allowed;
                        }

                .ps-subdomain-suffix {
                    min-height: 42px;
                    display: inline-flex;
                    align-items: center;
                    padding: 0 14px;
                    border: 1px solid rgba(255,255,255,.12);
                    border-left: 0;
                    border-radius: 0 12px 12px 0;
                    background: rgba(255,255,255,.05);
                    color: rgba(234,242,255,.84);
                    font-weight: 900;
                    white-space: nowrap;
                }

                .ps-domain-status {
                    display: inline-flex;
                    align-items: center;
                    border-radius: 999px;
                    padding: 7px 11px;
                    font-size: .86rem;
                    font-weight: 900;
                }

                    .ps-domain-status.is-active {
                        background: rgba(34,197,94,.10);
                        border: 1px solid rgba(34,197,94,.25);
                        color: #bbf7d0;
                    }

                    .ps-domain-status.is-pending {
                        background: rgba(245,158,11,.10);
                        border: 1px solid rgba(245,158,11,.25);
                        color: #fde68a;
                    }

                .ps-preview {
                    display: flex;
                    align-items: center;
                    gap: 12px;
                    border-radius: 16px;
                    border: 1px solid rgba(255,255,255,.10);
                    background: rgba(255,255,255,.04);
                    padding: 12px;
                }

                .ps-preview-logo {
                    width: 50px;
                    height: 50px;
                    border-radius: 16px;
                    display: grid;
                    place-items: center;
                    overflow: hidden;
                    background: linear-gradient(135deg, #0f172a, #2563eb);
                    color: #fff;
                    font-weight: 950;
                }

                    .ps-preview-logo img {
                        width: 100%;
                        height: 100%;
                        object-fit: contain;
                        background: rgba(255,255,255,.05);
                    }

                .ps-preview-name {
                    color: #fff;
                    font-weight: 950;
                }

                .ps-preview-sub {
                    color: rgba(234,242,255,.68);
                    font-weight: 760;
                    font-size: .9rem;
                }

                .ps-mini-list {
                    display: grid;
                    gap: 8px;
                }

                    .ps-mini-list div {
                        display: flex;
                        justify-content: space-between;
                        gap: 12px;
                        border-bottom: 1px solid rgba(255,255,255,.08);
                        padding-bottom: 8px;
                    }

                    .ps-mini-list span {
                        color: rgba(234,242,255,.65);
                        font-weight: 800;
                    }

                    .ps-mini-list strong {
                        color: #fff;
                        font-weight: 950;
                        text-align: right;
                        word-break: break-word;
                    }

                .ps-domain-add {
                    display: flex;
                    gap: 8px;
                }

                .ps-domain-list {
                    display: grid;
                    gap: 8px;
                }

                .ps-domain-row {
                    display: flex;
                    justify-content: space-between;
                    gap: 12px;
                    align-items: center;
                    border-radius: 14px;
                    border: 1px solid rgba(255,255,255,.10);
                    background: rgba(255,255,255,.035);
                    padding: 10px 12px;
                }

                    .ps-domain-row strong {
                        color: #fff;
                    }

                .ps-domain-meta {
                    color: rgba(234,242,255,.62);
                    font-size: .85rem;
                    font-weight: 800;
                }

                .ps-domain-actions {
                    display: flex;
                    gap: 8px;
                }

                .ps-link-btn {
                    border: 0;
                    background: transparent;
                    color: rgba(224,242,254,.96);
                    font-weight: 900;
                    padding: 4px;
                }

                    .ps-link-btn.danger {
                        color: #fecaca;
                    }

                .ps-empty {
                    color: rgba(234,242,255,.65);
                    font-weight: 800;
                }

                .ps-upgrade-box {
                    display: grid;
                    gap: 12px;
                    border-radius: 16px;
                    border: 1px solid rgba(255,255,255,.10);
                    background: rgba(255,255,255,.035);
                    padding: 12px;
                }

                    .ps-upgrade-box strong {
                        display: block;
                        color: #fff;
                        font-weight: 950;
                        margin-bottom: 2px;
                    }

                    .ps-upgrade-box span {
                        color: rgba(234,242,255,.68);
                        font-weight: 760;
                        line-height: 1.4;
                    }

                .pg-hero-main {
                    display: flex;
                    flex-direction: column;
                    gap: 10px;
                    min-width: 0;
                }

                .pg-back-link {
                    display: inline-flex;
                    align-items: center;
                    gap: 8px;
                    width: fit-content;
                    color: rgba(234,242,255,.82);
                    text-decoration: none;
                    font-weight: 800;
                    font-size: .95rem;
                    transition: color .18s ease, transform .18s ease;
                }

                    .pg-back-link:hover {
                        color: #fff;
                        transform: translateX(-1px);
                    }

                    .pg-back-link i {
                        font-size: .95rem;
                    }

                .ps-unsaved {
                    display: inline-flex;
                    align-items: center;
                    gap: 8px;
                    border-radius: 999px;
                    padding: 8px 12px;
                    background: rgba(245,158,11,.10);
                    border: 1px solid rgba(245,158,11,.22);
                    color: rgba(253,230,138,.96);
                    font-weight: 850;
                    font-size: .88rem;
                }

                .ps-public-link-wrap {
                    display: flex;
                    align-items: center;
                    gap: 8px;
                    flex-wrap: wrap;
                    margin-top: 6px;
                }

                .ps-public-link {
                    display: inline-flex;
                    align-items: center;
                    gap: 8px;
                    min-height: 42px;
                    padding: 0 14px;
                    border-radius: 12px;
                    border: 1px solid rgba(56,189,248,.22);
                    background: rgba(56,189,248,.08);
                    color: #dbeafe;
                    text-decoration: none;
                    font-weight: 900;
                    transition: background .18s ease, border-color .18s ease, transform .18s ease;
                }

                    .ps-public-link:hover {
                        background: rgba(56,189,248,.14);
                        border-color: rgba(56,189,248,.34);
                        color: #fff;
                        transform: translateY(-1px);
                    }

                    .ps-public-link i {
                        color: #7dd3fc;
                    }

                    .ps-public-link.is-disabled {
                        cursor: not-allowed;
                        opacity: .62;
                        transform: none;
                    }

                .ps-icon-btn {
                    width: 42px;
                    height: 42px;
                    border-radius: 12px;
                    border: 1px solid rgba(255,255,255,.12);
                    background: rgba(255,255,255,.05);
                    color: rgba(234,242,255,.88);
                    display: inline-flex;
                    align-items: center;
                    justify-content: center;
                    transition: background .18s ease, border-color .18s ease, color .18s ease, transform .18s ease;
                }

                    .ps-icon-btn:hover {
                        background: rgba(255,255,255,.10);
                        border-color: rgba(255,255,255,.22);
                        color: #fff;
                        transform: translateY(-1px);
                    }

                    .ps-icon-btn:disabled {
                        cursor: not-allowed;
                        opacity: .5;
                        transform: none;
                    }

                .ps-image-preview {
                    width: 96px;
                    height: 96px;
                    border-radius: 16px;
                    overflow: hidden;
                    border: 1px solid rgba(255,255,255,.12);
                    background: #fff;
                    display: flex;
                    align-items: center;
                    justify-content: center;
                }

                .ps-image-preview-wide {
                    width: 100%;
                    max-width: 360px;
                    height: 140px;
                    background: #fff;
                }

                .ps-image-preview img {
                    width: 100%;
                    height: 100%;
                    object-fit: contain;
                    background: #fff;
                }

                .ps-image-preview:not(.ps-image-preview-wide) img {
                    object-fit: contain;
                }

                @media (max-width: 780px) {
                    .ps-mode-grid {
                        grid-template-columns: 1fr;
                    }

                    .ps-domain-add,
                    .ps-domain-row,
                    .ps-subdomain-row {
                        flex-direction: column;
                        align-items: stretch;
                    }

                        .ps-subdomain-row .st-input {
                            border-radius: 12px 12px 0 0;
                        }

                    .ps-subdomain-suffix {
                        border-left: 1px solid rgba(255,255,255,.12);
                        border-top: 0;
                        border-radius: 0 0 12px 12px;
                    }
                }

                .ps-image-preview-actions {
                    display: grid;
                    gap: 10px;
                    width: fit-content;
                }

                .ps-remove-image-btn {
                    width: fit-content;
                    border: 1px solid rgba(220,38,38,.28);
                    background: rgba(254,242,242,.96);
                    color: #991b1b !important;
                    -webkit-text-fill-color: #991b1b !important;
                    border-radius: 12px;
                    padding: 8px 11px;
                    font-size: .86rem;
                    font-weight: 950;
                    box-shadow: 0 6px 14px rgba(15,23,42,.08);
                }

                    .ps-remove-image-btn i {
                        color: #b91c1c !important;
                        -webkit-text-fill-color: #b91c1c !important;
                    }

                .ps-coming-soon-box {
                    display: flex;
                    gap: 12px;
                    align-items: flex-start;
                    border-radius: 16px;
                    border: 1px solid rgba(56,189,248,.22);
                    background: rgba(56,189,248,.08);
                    padding: 14px;
                }

                .ps-coming-soon-icon {
                    width: 42px;
                    height: 42px;
                    border-radius: 14px;
                    display: grid;
                    place-items: center;
                    background: rgba(56,189,248,.12);
                    border: 1px solid rgba(56,189,248,.24);
                    color: #7dd3fc;
                    flex: 0 0 auto;
                    font-size: 1.05rem;
                }

                .ps-coming-soon-box strong {
                    display: block;
                    color: #f8fafc !important;
                    -webkit-text-fill-color: #f8fafc !important;
                    font-weight: 950;
                    margin-bottom: 4px;
                }

                .ps-coming-soon-box span {
                    display: block;
                    color: rgba(226,232,240,.86) !important;
                    -webkit-text-fill-color: rgba(226,232,240,.86) !important;
                    font-weight: 760;
                    line-height: 1.45;
                }

                .owner-public-shell .ps-coming-soon-box,
                .public-login-shell .ps-coming-soon-box {
                    border-color: rgba(59,130,246,.22) !important;
                    background: linear-gradient(180deg, rgba(248,250,252,.98), rgba(241,245,249,.96)) !important;
                    box-shadow: 0 10px 22px rgba(15,23,42,.08);
                }

                .owner-public-shell .ps-coming-soon-icon,
                .public-login-shell .ps-coming-soon-icon {
                    background: rgba(37,99,235,.10) !important;
                    border-color: rgba(37,99,235,.20) !important;
                    color: #2563eb !important;
                }

                .owner-public-shell .ps-coming-soon-box strong,
                .public-login-shell .ps-coming-soon-box strong {
                    color: #0f172a !important;
                    -webkit-text-fill-color: #0f172a !important;
                }

                .owner-public-shell .ps-coming-soon-box span,
                .public-login-shell .ps-coming-soon-box span {
                    color: #334155 !important;
                    -webkit-text-fill-color: #334155 !important;
                }

                .db-shell .ps-remove-image-btn:hover {
                    color: #ffffff;
                    background: #fff;
                    border-color: rgba(248,113,113,.42);
                }

                .owner-public-shell .ps-remove-image-btn:hover {
                    color: #ffffff;
                    background: rgba(248,113,113,.14);
                    border-color: rgba(248,113,113,.42);
                }

                .public-login-shell .ps-remove-image-btn {
                    color: #b91c1c !important;
                    border-color: rgba(220,38,38,.22) !important;
                    background: rgba(220,38,38,.08) !important;
                }

                .public-login-shell .ps-remove-image-btn {
                    color: #b91c1c !important;
                    -webkit-text-fill-color: #b91c1c !important;
                    border-color: rgba(220,38,38,.22) !important;
                    background: rgba(254,242,242,.96) !important;
                }

                    .public-login-shell .ps-remove-image-btn i {
                        color: #b91c1c !important;
                        -webkit-text-fill-color: #b91c1c !important;
                    }
            </style>
            """;

        /// <summary>
        /// Form-side copy of the public settings, merged from WorkspacePublicSettings and Workspace
        /// columns. LoadAsync sets the vendor toggles explicitly in both of its branches, so the
        /// true defaults for VendorDirectoryEnabled and PublicMapEnabled do not reach a loaded
        /// page. A new property needs matching changes in LoadAsync, ClonePublicSite,
        /// PublicSiteEqual and SaveAsync.
        /// </summary>
        private sealed class PublicSiteModel
        {
            public int Id { get; set; }
            public string PublicName { get; set; } = "";
            public string? PublicTagline { get; set; }
            public string? LogoUrl { get; set; }
            public string? HeroImageUrl { get; set; }
            public string? PrimaryColor { get; set; }
            public string? AccentColor { get; set; }
            public string PublicSiteMode { get; set; } = "OwnerStore";
            public string? DorderexSubdomainSlug { get; set; }
            public bool DorderexSubdomainActive { get; set; }
            public DateTime? DorderexSubdomainRequestedUtc { get; set; }
            public DateTime? DorderexSubdomainActivatedUtc { get; set; }
            public bool PublicInventoryEnabled { get; set; } = true;
            public bool ShowEventsOnHome { get; set; }
            public string ManualCardPaymentName { get; set; } = "Square Manual";
            public bool OnlineCheckoutEnabled { get; set; }
            public bool VendorDirectoryEnabled { get; set; } = true;
            public bool PublicMapEnabled { get; set; } = true;
            public bool ShowPoweredByDorderex { get; set; } = true;
            public string? Phone { get; set; }
            public string? FacebookUrl { get; set; }
            public string? PublicHours { get; set; }
        }

        /// <summary>
        /// Nested RenderModeAttribute whose Mode returns RenderMode.InteractiveServer.
        /// </summary>
        private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
        {
            public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
        }
    }
}
