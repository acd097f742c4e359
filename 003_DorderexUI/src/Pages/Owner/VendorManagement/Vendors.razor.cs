/*
 * Backs the owner-portal vendor management page, which only Admin and Manager roles can open. On
 * load it checks sign-in and vendor permission, works out the workspace, and counts items waiting
 * for attention. Those items are new inquiries, applications, waitlist requests and contact
 * messages, plus approved and vendor-created applications. It then turns billing entitlements into
 * feature locks and loads, or creates, the workspace's newest settings row. Two save handlers
 * write the vendor POS toggle and the manual item commission back to that same newest row. Each
 * async step shows the shared loading overlay and hides it in a finally block.
 */
using Microsoft.EntityFrameworkCore;

namespace Dorderex.UI.Pages.Owner.VendorManagement
{
    [Microsoft.AspNetCore.Authorization.Authorize(Roles = "Admin,Manager")]
    [Microsoft.AspNetCore.Components.Layout(typeof(Dorderex.UI.Layout.Owner.OwnerPortalLayout))]
    public partial class Vendors : Microsoft.AspNetCore.Components.ComponentBase
    {
        [Microsoft.AspNetCore.Components.Inject]
        private Dorderex.Core.AppMode.IAppMode AppMode { get; set; } = null!;
        [Microsoft.AspNetCore.Components.Inject]
        private PageTitleService TitleService { get; set; } = null!;
        [Microsoft.AspNetCore.Components.Inject]
        private Microsoft.AspNetCore.Components.NavigationManager Nav { get; set; } = null!;
        [Microsoft.AspNetCore.Components.Inject]
        private Dorderex.Core.Services.IBillingGate BillingGate { get; set; } = null!;
        [Microsoft.AspNetCore.Components.Inject]
        private Microsoft.EntityFrameworkCore.IDbContextFactory<Dorderex.Data.AppDbContext> DbFactory { get; set; } = null!;
        [Microsoft.AspNetCore.Components.Inject]
        private Microsoft.AspNetCore.Identity.UserManager<Dorderex.Data.ApplicationUser> UserManager { get; set; } = null!;
        [Microsoft.AspNetCore.Components.Inject]
        private Microsoft.AspNetCore.Components.Authorization.AuthenticationStateProvider AuthStateProvider { get; set; } = null!;
        /// <summary>
        /// Shared overlay: every async path here calls Show with a message and calls Hide in its
        /// finally block.
        /// </summary>
        [Microsoft.AspNetCore.Components.Inject]
        private Dorderex.UI.Services.VendorLoadingState LoadingState { get; set; } = default!;

        /// <summary>
        /// Stays true until OnInitializedAsync finishes, including when it exits early with a
        /// redirect, because the finally block clears it.
        /// </summary>
        private bool _loading = true;
        /// <summary>
        /// These counts are filled once during initialization and keep their zero defaults if a
        /// query fails before they are reached.
        /// </summary>
        private int _newInquiryCount;
        private int _newApplicationCount;
        private int _approvedApplicationCount;
        private int _vendorCreatedApplicationCount;
        private int _newContactMessageCount;
        private int _newWaitlistCount;

        private bool _canUseLayoutBoard;

        /// <summary>
        /// Holds the on-screen toggle, and is true only when the plan allows vendor POS and the
        /// stored setting is on.
        /// </summary>
        private bool EnableVendorPos;
        /// <summary>
        /// Defaults to 3.00 until settings load, which matches the value given to a settings row
        /// created during initialization.
        /// </summary>
        private decimal ManualItemExtraCommissionPercent = 3.00m;
        private bool SavingVendorPos;
        private bool SavingManualCommission;
        /// <summary>
        /// Set through SetStatus; both save handlers clear it before doing any work.
        /// </summary>
        private string? StatusMessage;
        private bool StatusIsError;
        /// <summary>
        /// Assigned during initialization; while it is still empty, BuildOwnerUrl adds nothing and
        /// both save handlers return without writing.
        /// </summary>
        private Guid _workspaceId;
        private bool _canUseVendorPos;
        private bool _canUseVendorOps;
        private bool _canUsePublicMessages;

        /// <summary>
        /// Reads workspaceId from the current query string and returns null when it is missing, not
        /// a GUID, or Guid.Empty, so the caller falls back to the user's workspace; for example,
        /// "?workspaceId=abc" yields null.
        /// </summary>
        private Guid? GetWorkspaceIdFromUrl()
        {
            var uri = Nav.ToAbsoluteUri(Nav.Uri);
            var query = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(uri.Query);

            if (query.TryGetValue("workspaceId", out var value)
                && Guid.TryParse(value.ToString(), out var workspaceId)
                && workspaceId != Guid.Empty)
            {
                return workspaceId;
            }

            return null;
        }

        /// <summary>
        /// Appends the current workspace to an owner path, using "&amp;" when the path already has
        /// a query; for example, "/owner/pos" becomes "/owner/pos?workspaceId=&lt;id&gt;", and the
        /// path is returned unchanged while _workspaceId is empty.
        /// </summary>
        private string BuildOwnerUrl(string path)
        {
            if (_workspaceId == Guid.Empty)
                return path;

            var separator = path.Contains('?', StringComparison.Ordinal) ? "&" : "?";
            return $"{path}{separator}workspaceId={_workspaceId}";
        }
        /// <summary>
        /// Runs its checks in order: signed in, permitted to manage vendors, user record found, and
        /// workspace matching the user. Each failed check does a full-reload redirect and returns
        /// before any database work.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            LoadingState.Show("Dorderex is preparing your vendor management.");
            try
            {
                var authState = await AuthStateProvider.GetAuthenticationStateAsync();
                var principal = authState.User;

                // A null principal or identity counts the same as not authenticated.
                if (principal?.Identity?.IsAuthenticated != true)
                {
                    Nav.NavigateTo("/login", true);
                    return;
                }

                if (!Dorderex.UI.Security.DorderexPermissions.CanManageVendors(principal))
                {
                    Nav.NavigateTo(BuildOwnerUrl("/owner/pos"), true);
                    return;
                }

                var user = await UserManager.GetUserAsync(principal);

                if (user is null)
                {
                    Nav.NavigateTo("/owner", true);
                    return;
                }

                // A valid URL workspace wins over the user's own, but the next check rejects it
                // unless it equals the user's workspace, so a mismatch sends the user to /owner.
                _workspaceId = GetWorkspaceIdFromUrl() ?? user.WorkspaceId;

                if (_workspaceId == Guid.Empty || _workspaceId != user.WorkspaceId)
                {
                    Nav.NavigateTo("/owner", true);
                    return;
                }

                // One context serves all the counts and the settings lookup, and it is disposed
                // when the try block ends.
                await using var db = await DbFactory.CreateDbContextAsync();

                // Status values are compared as exact strings, so "new" in another case would not
                // be counted.
                _newInquiryCount = await db.PublicBoothInquiries
                    .CountAsync(x =>
                        x.WorkspaceId == _workspaceId
                        && x.Status == "New");

                _newApplicationCount = await db.VendorApplications
                    .CountAsync(x =>
                        x.WorkspaceId == _workspaceId
                        && x.Status == "New");

                _newWaitlistCount = await db.VendorWaitlistRequests.CountAsync(x => x.WorkspaceId == _workspaceId && x.Status == "New");

                _approvedApplicationCount = await db.VendorApplications
                    .CountAsync(x =>
                        x.WorkspaceId == _workspaceId
                        && x.Status == "Approved");

                _vendorCreatedApplicationCount = await db.VendorApplications
                    .CountAsync(x =>
                        x.WorkspaceId == _workspaceId
                        && x.Status == "Vendor Created");

                _newContactMessageCount = await db.PublicContactMessages
                    .CountAsync(x =>
                        x.WorkspaceId == _workspaceId
                        && x.Status == "New");

                var entitlements = await BillingGate.GetEntitlementsAsync(_workspaceId);
                ApplyPlanLocks(entitlements);

                // If a workspace has several settings rows, the one with the latest UpdatedUtc is
                // used; the save handlers pick the row the same way.
                var settings = await db.AppSettings
                        .OrderByDescending(x => x.UpdatedUtc)
                        .FirstOrDefaultAsync(x => x.WorkspaceId == _workspaceId);

                // When no row exists, a default row is saved at once, so the commission shown is
                // 3.00 and later saves update this row.
                if (settings is null)
                {
                    settings = new Dorderex.Data.Entities.AppSetting
                    {
                        WorkspaceId = _workspaceId,
                        TaxRatePercent = 0m,
                        ReceiptHeader = "",
                        ReceiptFooter = "",
                        InventoryEntryMode = "",
                        NoUploadExtraCommissionPercent = 3.00m,
                        UpdatedUtc = DateTime.UtcNow
                    };

                    db.AppSettings.Add(settings);
                    await db.SaveChangesAsync();
                }

                // The stored flag is masked by the plan, so a locked plan always shows POS as off.
                EnableVendorPos = _canUseVendorPos && settings.EnableVendorPos;
                ManualItemExtraCommissionPercent = settings.NoUploadExtraCommissionPercent;
            }
            catch
            {
                // Any failure during loading resets the locks: local mode still unlocks vendor
                // operations and the layout board, while POS and public messages are turned off.
                // Counts gathered before the failure are kept.
                _canUseVendorOps = AppMode.IsLocal;
                _canUseLayoutBoard = AppMode.IsLocal;
                _canUseVendorPos = false;
                _canUsePublicMessages = false;
                SetStatus("Unable to load vendor settings.", isError: true);
            }
            finally
            {
                _loading = false;
                LoadingState.Hide();
            }
        }
        /// <summary>
        /// Blazor calls OnInitialized before OnInitializedAsync, so the title is set before any
        /// awaited work.
        /// </summary>
        protected override void OnInitialized() => TitleService.Set("Vendor Management");
        /// <summary>
        /// Local mode unlocks vendor operations and the layout board whatever the plan. Vendor POS
        /// and public messages need marketplace sync access or the matching cloud-plan flag, and
        /// local mode alone never enables them.
        /// </summary>
        private void ApplyPlanLocks(Dorderex.Core.Payments.BillingEntitlements entitlements)
        {
            var marketplaceSync = entitlements.HasMarketplaceSyncAccess;
            var cloudPlan = entitlements.CloudPlan;

            _canUseVendorOps = AppMode.IsLocal
                               || marketplaceSync
                               || cloudPlan.VendorPortalEnabled;

            _canUseLayoutBoard = AppMode.IsLocal
                                 || marketplaceSync
                                 || cloudPlan.BoothMapsEnabled;

            _canUseVendorPos = marketplaceSync || cloudPlan.VendorPosEnabled;
            _canUsePublicMessages = marketplaceSync || cloudPlan.ContactMessagesEnabled;
        }
        /// <summary>
        /// Trims and lower-cases the input, then maps known aliases to one of four canonical plan
        /// keys; null, blank or unknown input gives "". For example, " Pro " gives "growth" and
        /// "Local Connected" gives "local-marketplace-sync".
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

                "license-local" => "license-local-vendor-market",
                "local" => "license-local-vendor-market",
                "local license" => "license-local-vendor-market",
                "local vendor market" => "license-local-vendor-market",
                "local-vendor-market" => "license-local-vendor-market",
                "license-local-vendor-market" => "license-local-vendor-market",

                "marketplace sync" => "local-marketplace-sync",
                "marketplace-sync" => "local-marketplace-sync",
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

                _ => ""
            };
        }
        /// <summary>
        /// The message and its error flag are always set together, so a success message never keeps
        /// an earlier error flag.
        /// </summary>
        private void SetStatus(string message, bool isError = false)
        {
            StatusMessage = message;
            StatusIsError = isError;
        }

        /// <summary>
        /// On an existing row this writes only the POS flag and timestamp. A newly created row also
        /// takes the current on-screen commission value.
        /// </summary>
        private async Task SaveVendorPosSettingAsync()
        {
            if (_workspaceId == Guid.Empty)
                return;

            // Refuses when the plan lacks vendor POS, shows the reason, and leaves the database
            // untouched.
            if (!_canUseVendorPos)
            {
                SetStatus("Vendor POS is available on the Marketplace plan.", isError: true);
                return;
            }

            LoadingState.Show("Saving vendor POS setting...");
            try
            {
                SavingVendorPos = true;
                StatusMessage = null;

                await using var db = await DbFactory.CreateDbContextAsync();

                var settings = await db.AppSettings
                    .OrderByDescending(x => x.UpdatedUtc)
                    .FirstOrDefaultAsync(x => x.WorkspaceId == _workspaceId);

                if (settings is null)
                {
                    settings = new Dorderex.Data.Entities.AppSetting
                    {
                        WorkspaceId = _workspaceId,
                        TaxRatePercent = 0m,
                        ReceiptHeader = "",
                        ReceiptFooter = "",
                        InventoryEntryMode = "",
                        NoUploadExtraCommissionPercent = ManualItemExtraCommissionPercent,
                        EnableVendorPos = EnableVendorPos,
                        UpdatedUtc = DateTime.UtcNow
                    };

                    db.AppSettings.Add(settings);
                }
                else
                {
                    settings.EnableVendorPos = EnableVendorPos;
                    settings.UpdatedUtc = DateTime.UtcNow;
                }

                await db.SaveChangesAsync();
                SetStatus("Vendor POS setting saved.");
            }
            catch (Exception ex)
            {
                // Shows the innermost exception's message, which for a failed save is usually the
                // database error rather than the outer wrapper.
                SetStatus(ex.GetBaseException().Message, isError: true);
            }
            finally
            {
                LoadingState.Hide();
                // Cleared after the overlay hides, on success and on failure alike.
                SavingVendorPos = false;
            }
        }

        /// <summary>
        /// Saves the extra commission for manual items to the newest settings row, and also saves
        /// the POS toggle when the plan allows it.
        /// </summary>
        private async Task SaveManualItemCommissionAsync()
        {
            if (_workspaceId == Guid.Empty)
                return;

            LoadingState.Show("Saving manual item commission...");
            try
            {
                SavingManualCommission = true;
                StatusMessage = null;

                // Negative values are rejected before any database access; the return inside try
                // still runs the finally block, so the overlay and busy flag are cleared.
                if (ManualItemExtraCommissionPercent < 0m)
                {
                    SetStatus("Extra commission cannot be negative.", isError: true);
                    return;
                }

                // Rounds to two decimals with midpoints away from zero, and writes the result back
                // so the screen shows the stored value; for example, 3.125 becomes 3.13.
                ManualItemExtraCommissionPercent = Math.Round(
                    ManualItemExtraCommissionPercent,
                    2,
                    MidpointRounding.AwayFromZero);

                await using var db = await DbFactory.CreateDbContextAsync();

                var settings = await db.AppSettings
                    .OrderByDescending(x => x.UpdatedUtc)
                    .FirstOrDefaultAsync(x => x.WorkspaceId == _workspaceId);

                if (settings is null)
                {
                    settings = new Dorderex.Data.Entities.AppSetting
                    {
                        WorkspaceId = _workspaceId,
                        TaxRatePercent = 0m,
                        ReceiptHeader = "",
                        ReceiptFooter = "",
                        InventoryEntryMode = "",
                        EnableVendorPos = _canUseVendorPos && EnableVendorPos,
                        NoUploadExtraCommissionPercent = ManualItemExtraCommissionPercent,
                        UpdatedUtc = DateTime.UtcNow
                    };

                    db.AppSettings.Add(settings);
                }
                else
                {
                    settings.NoUploadExtraCommissionPercent = ManualItemExtraCommissionPercent;
                    // On a locked plan, EnableVendorPos is forced to false during initialization,
                    // so skipping this write keeps an earlier stored "on" value from being
                    // overwritten.
                    if (_canUseVendorPos)
                        settings.EnableVendorPos = EnableVendorPos;
                    settings.UpdatedUtc = DateTime.UtcNow;
                }

                await db.SaveChangesAsync();
                // Success message is set only after SaveChangesAsync returns.
                SetStatus("Global manual item commission setting saved.");
            }
            catch (Exception ex)
            {
                SetStatus(ex.GetBaseException().Message, isError: true);
            }
            finally
            {
                LoadingState.Hide();
                SavingManualCommission = false;
            }
        }
    }
}
