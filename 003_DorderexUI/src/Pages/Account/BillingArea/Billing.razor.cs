/*
 * Renders the admin-only /billing page for the signed-in user's workspace. It shows billing
 * entitlements, Stripe Connect status and local license devices, and offers the related actions.
 * OnInitializedAsync reads the query string and checks the user, then calls LoadEntitlementsAsync
 * to fill the workspace id, entitlements and Stripe flags in shared fields. For online installs
 * that hold a local license, RefreshLicensesAsync then loads device activations. Action handlers
 * either do a full-page navigation to server endpoints or POST to API routes and reload the
 * fields. The label, price and CSS helpers all pass plan names through NormalizeLocalPlan first,
 * so spelling variants resolve to one canonical key.
 */
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.EntityFrameworkCore;
using Dorderex.App.Services;
using Dorderex.Core.AppMode;


using Dorderex.Core.Payments;
using Dorderex.Core.Services;
using Dorderex.Data;
using Dorderex.Data.Entities.Licensing;
using Dorderex.UI.Layout.Owner;
using Dorderex.UI.Security;
using Dorderex.UI.Services;

namespace Dorderex.UI.Pages.Account.BillingArea
{
    [Authorize(Roles = "Admin")]
    [Layout(typeof(OwnerPortalLayout))]
    [Route("/billing")]
    public partial class Billing : ComponentBase
    {
        [Inject] private SystemSettingsService SystemSettings { get; set; } = default!;

        [Inject] private PageTitleService TitleService { get; set; } = default!;

        [Inject] private HttpClient Http { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;
        /// <summary>
        /// Supplies the BillingEntitlements record that almost every label and branch on this page
        /// reads.
        /// </summary>
        [Inject] private IBillingGate BillingGate { get; set; } = default!;
        /// <summary>
        /// Each loading method creates its own context and disposes it with await using when it
        /// finishes.
        /// </summary>
        [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;

        [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; } = default!;
        [Inject] private IAppMode AppMode { get; set; } = default!;

        /// <summary>
        /// Shared overlay; each Show in this page is matched by a Hide in a finally block, so it
        /// closes even on errors.
        /// </summary>
        [Inject] private VendorLoadingState LoadingState { get; set; } = default!;

        /// <summary>
        /// Stays true until the finally block of OnInitializedAsync runs, including after redirects
        /// and errors.
        /// </summary>
        private bool _loading = true;
        /// <summary>
        /// Set by every action. Only SyncStripeStatus resets it, because the navigation actions
        /// leave the page with a full reload.
        /// </summary>
        private bool _busy;

        private bool _sendingLicenseEmail;
        private bool _licenseEmailOk;

        private bool _loadingLicenses;
        /// <summary>
        /// Holds the activation being deactivated; while it has a value, further DeactivateAsync
        /// calls return at once.
        /// </summary>
        private int? _deactivatingActivationId;

        private string? _error;
        private string? _licenseEmailMessage;
        private string? _licenseDeviceError;

        /// <summary>
        /// Starts as an empty instance so the labels can render before loading finishes;
        /// LoadEntitlementsAsync replaces it.
        /// </summary>
        private BillingEntitlements _entitlements = new();
        /// <summary>
        /// Stays null unless RefreshLicensesAsync succeeds, which never happens in local mode
        /// because that call is skipped there.
        /// </summary>
        private List<LicenseView>? _licensesAssigned;

        /// <summary>
        /// Replaced only by a returnUrl query value that passes IsSafeAppRelative.
        /// </summary>
        private string _returnUrl = "/owner";
        /// <summary>
        /// In local mode this comes from the workspace's SelectedPlan. Online, it comes from the
        /// newest license with a non-blank plan. Labels fall back to license-local-basic when it is
        /// null.
        /// </summary>
        private string? _localLicensePlan;
        private bool _stripeConnected;
        private bool _stripeChargesEnabled;
        private bool _stripePayoutsEnabled;
        private bool _stripeDetailsSubmitted;
        private bool _onlineCheckoutEnabled;

        private bool _publicProductCheckoutEnabled;

        /// <summary>
        /// Set when the query carries a non-blank session_id, which turns on the reload loop in
        /// OnInitializedAsync.
        /// </summary>
        private bool _cameFromStripe;
        private string? _sessionId;

        /// <summary>
        /// Guid.Empty means the workspace is not loaded or the user row has none; resend and
        /// license refresh return early in that case.
        /// </summary>
        private Guid _workspaceId;

        private bool _showResendLicenseModal;

        private bool IsLocalLicenseUser =>
    _entitlements.IsLocalOnlyWithoutMarketplaceSync;

        /// <summary>
        /// Counts unrevoked activations across all loaded licenses. For example, two licenses with
        /// 2 and 1 active devices give 3; a null list gives 0.
        /// </summary>
        private int TotalActiveActivations =>
            _licensesAssigned?.Sum(l => l.ActiveActivations?.Count ?? 0) ?? 0;

        /// <summary>
        /// With no known local plan, DisplayPlanName maps the fallback key, so this reads "Local
        /// Basic + Sync".
        /// </summary>
        private string LocalSyncModeLabel =>
            $"{DisplayPlanName(_localLicensePlan ?? "license-local-basic")} + Sync";

        /// <summary>
        /// Checks a local license plus Sync first in both modes. Local mode otherwise always shows
        /// "Local Install". Online, it checks in order: trial, Sync, monthly plan, local license,
        /// any access. For example, an online workspace with only a local license and
        /// _localLicensePlan "local-vendor-market" shows "Local Vendor Market".
        /// </summary>
        private string StatusLabel
        {
            get
            {
                if (_entitlements.HasLocalLicense && _entitlements.HasMarketplaceSyncAccess)
                    return LocalSyncModeLabel;

                if (!AppMode.IsLocal)
                {
                    if (_entitlements.IsTrialActive)
                        return "Intro access";

                    if (_entitlements.HasMarketplaceSyncAccess)
                        return "Sync";

                    if (!string.IsNullOrWhiteSpace(_entitlements.MonthlyPlan))
                        return DisplayPlanName(_entitlements.MonthlyPlan);

                    if (_entitlements.HasLocalLicense)
                        return DisplayPlanName(_localLicensePlan ?? _entitlements.MonthlyPlan ?? "license-local-basic");

                    return _entitlements.HasAnyAccess ? "Active" : "Inactive";
                }

                return "Local Install";
            }
        }

        /// <summary>
        /// Unlike StatusLabel, this ignores the trial. In local mode it shows the plan name instead
        /// of "Local Install", and it ends in an em dash rather than Active or Inactive.
        /// </summary>
        private string CurrentModeLabel
        {
            get
            {
                if (_entitlements.HasLocalLicense && _entitlements.HasMarketplaceSyncAccess)
                    return LocalSyncModeLabel;

                if (AppMode.IsLocal)
                    return DisplayPlanName(_localLicensePlan ?? "license-local-basic");

                if (_entitlements.HasMarketplaceSyncAccess)
                    return "Sync";

                if (!string.IsNullOrWhiteSpace(_entitlements.MonthlyPlan))
                    return DisplayPlanName(_entitlements.MonthlyPlan);

                if (_entitlements.HasLocalLicense)
                    return DisplayPlanName(_localLicensePlan ?? "license-local-basic");

                return "—";
            }
        }

        /// <summary>
        /// Converts the UTC end time to local time and formats it as abbreviated month, day and
        /// year; shows an em dash when there is no trial date.
        /// </summary>
        private string TrialEndsLabel
            => _entitlements.TrialEndsUtc?.ToLocalTime().ToString("MMM d, yyyy") ?? "—";

        private string PaidThruLabel
            => _entitlements.PaidThruUtc?.ToLocalTime().ToString("MMM d, yyyy") ?? "—";

        /// <summary>
        /// Does nothing while a send is running or before a workspace is known, so the dialog can't
        /// stack a second request.
        /// </summary>
        private void OpenResendLicenseModal()
        {
            if (_sendingLicenseEmail || _workspaceId == Guid.Empty)
                return;

            _showResendLicenseModal = true;
        }

        private void CloseResendLicenseModal()
        {
            // While the email request is running the dialog ignores close requests, so it stays
            // open until the send finishes.
            if (_sendingLicenseEmail)
                return;

            _showResendLicenseModal = false;
        }

        private async Task ConfirmResendLicenseEmailAsync()
        {
            // Hides the dialog before sending; the result is reported through _licenseEmailMessage
            // instead.
            _showResendLicenseModal = false;
            await ResendLicenseEmailAsync();
        }

        protected override async Task OnInitializedAsync()
        {

            LoadingState.Show("Dorderex is preparing your billing.");

            try
            {
                // Parses the query from the absolute form of the current URI so that returnUrl and
                // session_id can be read.
                var qs = QueryHelpers.ParseQuery(Nav.ToAbsoluteUri(Nav.Uri).Query);

                if (qs.TryGetValue("returnUrl", out var returnUrlValue))
                {
                    var candidate = returnUrlValue.ToString();
                    if (IsSafeAppRelative(candidate))
                        _returnUrl = candidate;
                }

                // The session_id is present when the page is reached back from a Stripe flow; any
                // non-blank value counts.
                if (qs.TryGetValue("session_id", out var sidValue) && !string.IsNullOrWhiteSpace(sidValue))
                {
                    _sessionId = sidValue.ToString();
                    _cameFromStripe = true;
                }

                var authState = await AuthStateProvider.GetAuthenticationStateAsync();
                var user = authState.User;

                if (user?.Identity?.IsAuthenticated != true)
                {
                    // Unauthenticated users go to login with /billing as the return target.
                    // forceLoad makes this a full page load.
                    Nav.NavigateTo($"/login?returnUrl={Uri.EscapeDataString("/billing")}", forceLoad: true);
                    return;
                }

                // A second gate beyond the Admin role attribute; users without billing permission
                // are sent to the owner POS page.
                if (!DorderexPermissions.CanManageBilling(user))
                {
                    Nav.NavigateTo("/owner/pos", forceLoad: true);
                    return;
                }

                // The NameIdentifier claim is the user id that LoadEntitlementsAsync uses to find
                // the workspace.
                var userId = user.FindFirstValue(ClaimTypes.NameIdentifier);
                if (string.IsNullOrWhiteSpace(userId))
                {
                    _error = "User ID missing.";
                    return;
                }

                await LoadEntitlementsAsync(userId);

                // An online workspace with no access at all goes straight to checkout with the
                // validated return URL. Local mode is never redirected here.
                if (!AppMode.IsLocal && !_entitlements.HasAnyAccess)
                {
                    var checkoutParams = new Dictionary<string, string?>
                    {
                        ["returnUrl"] = _returnUrl
                    };

                    var checkoutUrl = QueryHelpers.AddQueryString("/checkout", checkoutParams);
                    Nav.NavigateTo(checkoutUrl, forceLoad: true);
                    return;
                }

                // Devices are listed only online, and only for workspaces that hold a local
                // license.
                if (!AppMode.IsLocal && _entitlements.HasLocalLicense)
                {
                    await RefreshLicensesAsync();
                }

                // Re-reads entitlements three times, 900 ms apart (about 2.7 s in total), so
                // billing changes stored after the first load show up without a manual refresh.
                if (_cameFromStripe)
                {
                    for (var i = 0; i < 3; i++)
                    {
                        await Task.Delay(900);
                        await LoadEntitlementsAsync(userId);

                        if (!AppMode.IsLocal && _entitlements.HasLocalLicense)
                        {
                            await RefreshLicensesAsync();
                        }

                        // Renders after each pass so the page updates while the loop is still
                        // running.
                        StateHasChanged();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, from the database or the gate, becomes a page-level message instead
                // of breaking the component.
                _error = $"Billing load error: {ex.Message}";
            }
            finally
            {
                // Runs on every exit path, including the redirect and early-return branches, so
                // the spinner and overlay always clear.
                _loading = false;
                LoadingState.Hide();
                StateHasChanged();
            }
        }

        protected override void OnInitialized()
        {
            // Runs before OnInitializedAsync, so the title is set before any awaits.
            TitleService.Set("Billing");
        }

        /// <summary>
        /// Reads the checkout flag, then the user's workspace id, the gate's entitlements, the
        /// local plan (local mode only) and the Stripe flags, all into fields. If no workspace is
        /// found it sets _error and returns, leaving the earlier entitlements and flags as they
        /// were.
        /// </summary>
        private async Task LoadEntitlementsAsync(string userId)
        {
            _publicProductCheckoutEnabled =
                await SystemSettings.IsPublicProductCheckoutEnabledAsync();

            await using var db = await DbFactory.CreateDbContextAsync();

            // FirstOrDefaultAsync yields Guid.Empty when no user row matches, which the next check
            // treats as missing.
            _workspaceId = await db.Users
                .AsNoTracking()
                .Where(x => x.Id == userId)
                .Select(x => x.WorkspaceId)
                .FirstOrDefaultAsync();

            if (_workspaceId == Guid.Empty)
            {
                _error = "No workspace found for this user.";
                return;
            }

            _entitlements = await BillingGate.GetEntitlementsAsync(_workspaceId);

            // Only local mode reads the plan from the workspace row; online, RefreshLicensesAsync
            // derives it from the licenses.
            if (AppMode.IsLocal)
            {
                _localLicensePlan = await db.Workspaces
                    .AsNoTracking()
                    .Where(x => x.Id == _workspaceId)
                    .Select(x => x.SelectedPlan)
                    .FirstOrDefaultAsync();
            }

            var stripeState = await db.Workspaces
                .AsNoTracking()
                .Where(x => x.Id == _workspaceId)
                .Select(x => new
                {
                    x.StripeConnectedAccountId,
                    x.StripeChargesEnabled,
                    x.StripePayoutsEnabled,
                    x.StripeDetailsSubmitted,
                    x.OnlineCheckoutEnabled
                })
                .FirstOrDefaultAsync();

            // If the workspace row is missing, the Stripe flags keep their earlier values, which
            // are false on first load.
            if (stripeState != null)
            {
                // Counts as connected whenever a non-blank connected account id is stored,
                // whatever the charge or payout flags say.
                _stripeConnected = !string.IsNullOrWhiteSpace(stripeState.StripeConnectedAccountId);
                _stripeChargesEnabled = stripeState.StripeChargesEnabled;
                _stripePayoutsEnabled = stripeState.StripePayoutsEnabled;
                _stripeDetailsSubmitted = stripeState.StripeDetailsSubmitted;
                _onlineCheckoutEnabled = stripeState.OnlineCheckoutEnabled;
            }


        }

        /// <summary>
        /// Hands off to the server endpoint with a full reload. _busy is never reset here because
        /// the page is left.
        /// </summary>
        private void ConnectStripe()
        {
            _busy = true;
            _error = null;

            Nav.NavigateTo("/billing/start-connect", true);
        }

        /// <summary>
        /// POSTs to the sync endpoint and shows the raw response body as the error if the call
        /// fails. On success it reads the user id again and reloads entitlements and Stripe flags,
        /// then always clears _busy.
        /// </summary>
        private async Task SyncStripeStatus()
        {
            _busy = true;
            _error = null;

            try
            {
                var resp = await Http.PostAsync("/api/stripe/connect/sync", content: null);
                if (!resp.IsSuccessStatusCode)
                {
                    _error = await resp.Content.ReadAsStringAsync();
                    return;
                }

                var authState = await AuthStateProvider.GetAuthenticationStateAsync();
                var userId = authState.User.FindFirstValue(ClaimTypes.NameIdentifier);
                if (!string.IsNullOrWhiteSpace(userId))
                    await LoadEntitlementsAsync(userId);
            }
            catch (Exception ex)
            {
                _error = "Could not refresh Stripe status. " + ex.Message;
            }
            finally
            {
                _busy = false;
            }
        }

        /// <summary>
        /// Loads the workspace's Active Dorderex.Local licenses, newest first, with their
        /// entitlements and activations. It maps them into LicenseView rows with a normalized plan,
        /// keeping only unrevoked activations ordered by last seen. On failure the previous list
        /// stays and a device error is shown.
        /// </summary>
        private async Task RefreshLicensesAsync()
        {
            if (_workspaceId == Guid.Empty)
                return;

            LoadingState.Show("Refreshing license devices.");
            _loadingLicenses = true;
            _licenseDeviceError = null;

            try
            {
                await using var db = await DbFactory.CreateDbContextAsync();

                var licenses = await db.Licenses
                    .AsNoTracking()
                    .Include(l => l.Entitlements)
                    .Include(l => l.Activations)
                    .Where(l =>
                        l.WorkspaceId == _workspaceId
                        && l.Product == "Dorderex.Local"
                        && l.Status == "Active")
                    .OrderByDescending(l => l.CreatedUtc)
                    .ToListAsync();

                _licensesAssigned = licenses.Select(l => new LicenseView
                {
                    Id = l.Id,
                    Product = l.Product,
                    Plan = NormalizeLocalPlan(l.Plan),
                    Status = l.Status,
                    LicenseKeyLast4 = l.LicenseKeyLast4,
                    MaxActivations = l.MaxActivations,
                    Entitlements = l.Entitlements,
                    ActiveActivations = l.Activations?
                        .Where(a => a.RevokedUtc == null)
                        .OrderByDescending(a => a.LastSeenUtc)
                        .ToList()
                }).ToList();

                // Normalization turns a blank plan into "", so the filter skips it and the newest
                // license with a real plan wins; the result is null if none has one.
                _localLicensePlan = _licensesAssigned
                    .Select(x => x.Plan)
                    .FirstOrDefault(x => !string.IsNullOrWhiteSpace(x));
            }
            catch (Exception ex)
            {
                _licenseDeviceError = "Could not load license devices. " + ex.Message;
            }
            finally
            {
                _loadingLicenses = false;
                LoadingState.Hide();
                StateHasChanged();
            }
        }

        /// <summary>
        /// For a local-license holder, the plan asked for is "updates" when Sync already exists,
        /// otherwise "local-marketplace-sync". Everyone else gets no preferred plan. Checkout
        /// always returns to /billing.
        /// </summary>
        private void GoToCheckout()
        {
            _busy = true;
            _error = null;
            _licenseEmailMessage = null;

            string? preferredPlan;

            if (_entitlements.HasLocalLicense)
            {
                preferredPlan = _entitlements.HasMarketplaceSyncAccess
                    ? "updates"
                    : "local-marketplace-sync";
            }
            else
            {

                preferredPlan = null;
            }

            var p = new Dictionary<string, string?>
            {
                ["plan"] = preferredPlan,
                ["returnUrl"] = "/billing"
            };

            Nav.NavigateTo(QueryHelpers.AddQueryString("/checkout", p), true);
        }

        /// <summary>
        /// Returns a completed task so it can be used as an async handler; the real work is the
        /// full-page move to the portal start endpoint.
        /// </summary>
        private Task OpenPortal()
        {

            _busy = true;
            _error = null;
            _licenseEmailMessage = null;

            var url = QueryHelpers.AddQueryString("/billing/start-portal", new Dictionary<string, string?>
            {
                ["returnUrl"] = "/billing"
            });

            Nav.NavigateTo(url, forceLoad: true);
            return Task.CompletedTask;
        }
        /// <summary>
        /// Guards against overlap and a missing workspace. Local mode only shows a message pointing
        /// online and makes no request. Online, it POSTs to the resend route and uses a non-blank
        /// response body as the message for both success and failure, with fixed text as fallback.
        /// On success it reloads the license list.
        /// </summary>
        private async Task ResendLicenseEmailAsync()
        {
            if (_sendingLicenseEmail || _workspaceId == Guid.Empty)
                return;

            if (AppMode.IsLocal)
            {
                _licenseEmailOk = false;
                _licenseEmailMessage = "License key email recovery is managed online. Open billing on Dorderex.com to request a new key.";
                return;
            }

            LoadingState.Show("Emailing new license key.");

            _sendingLicenseEmail = true;
            _licenseEmailMessage = null;
            _licenseEmailOk = false;
            _error = null;

            try
            {
                var authState = await AuthStateProvider.GetAuthenticationStateAsync();
                // A missing claim becomes an empty string, so the blank check below covers both
                // cases.
                var me = authState.User.FindFirstValue(ClaimTypes.NameIdentifier) ?? "";

                if (string.IsNullOrWhiteSpace(me))
                {
                    _licenseEmailOk = false;
                    _licenseEmailMessage = "You must be signed in to email a new license key.";
                    return;
                }

                var response = await Http.PostAsync($"/api/licensing/resend/workspace/{_workspaceId}", content: null);
                var body = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    _licenseEmailOk = false;
                    _licenseEmailMessage = string.IsNullOrWhiteSpace(body)
                        ? "Could not email a new license key."
                        : body;
                    return;
                }

                _licenseEmailOk = true;
                _licenseEmailMessage = string.IsNullOrWhiteSpace(body)
                    ? "A new license key was created and emailed to the owner account. Use the newest email going forward."
                    : body;

                // Calls RefreshLicensesAsync, which shows and hides its own overlay before this
                // method's finally hides the outer one.
                await RefreshLicensesAsync();
            }
            catch (InvalidOperationException ex)
            {
                _licenseEmailOk = false;
                _licenseEmailMessage = ex.Message;
            }
            catch (Exception ex)
            {
                _licenseEmailOk = false;
                _licenseEmailMessage = "Could not email a new license key. " + ex.Message;
            }
            finally
            {
                _sendingLicenseEmail = false;
                LoadingState.Hide();
                // Marshals the render through InvokeAsync before updating the UI.
                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Only one deactivation runs at a time. A failed call reports the server's reason through
        /// ReadApiMessage; a successful one reloads the license list so the device disappears.
        /// </summary>
        private async Task DeactivateAsync(int activationId)
        {
            if (_deactivatingActivationId.HasValue)
                return;

            LoadingState.Show("Deactivating license device.");

            _deactivatingActivationId = activationId;
            _licenseDeviceError = null;

            try
            {
                var resp = await Http.PostAsync($"/api/licensing/deactivate/{activationId}", content: null);
                var body = await resp.Content.ReadAsStringAsync();

                if (!resp.IsSuccessStatusCode)
                {
                    _licenseDeviceError = "Could not deactivate device. " + ReadApiMessage(body);
                    return;
                }

                await RefreshLicensesAsync();
            }
            catch (Exception ex)
            {
                _licenseDeviceError = "Could not deactivate device. " + ex.Message;
            }
            finally
            {
                _deactivatingActivationId = null;
                LoadingState.Hide();
                StateHasChanged();
            }
        }

        /// <summary>
        /// Blank bodies get fixed text. Otherwise the body is parsed as JSON with case-insensitive
        /// names, and a non-blank message field is returned. For example,
        /// {"ok":false,"message":"Not found"} gives "Not found". Invalid JSON or an empty message
        /// falls back to the trimmed raw body.
        /// </summary>
        private static string ReadApiMessage(string body)
        {
            if (string.IsNullOrWhiteSpace(body))
                return "The server did not return a reason.";

            try
            {
                var parsed = JsonSerializer.Deserialize<ApiMessageResponse>(
                    body,
                    new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                if (!string.IsNullOrWhiteSpace(parsed?.Message))
                    return parsed.Message;
            }
            catch
            {
            }

            return body.Trim();
        }

        /// <summary>
        /// Uses the same precedence as the status labels. A monthly plan is named here only while
        /// HasActiveSubscription is true, so a lapsed plan falls through to the license or "No
        /// active access" lines.
        /// </summary>
        private string GetPlanHeadline()
        {
            if (_entitlements.HasLocalLicense && _entitlements.HasMarketplaceSyncAccess)
                return LocalSyncModeLabel + " active";

            if (AppMode.IsLocal)
            {
                if (!_entitlements.HasLocalLicense)
                    return "Local install";

                return DisplayPlanName(_localLicensePlan ?? "license-local-basic") + " active";
            }

            if (_entitlements.IsTrialActive)
                return "Intro access active";

            if (_entitlements.HasActiveSubscription && !string.IsNullOrWhiteSpace(_entitlements.MonthlyPlan))
                return DisplayPlanName(_entitlements.MonthlyPlan) + " plan active";

            if (_entitlements.HasLocalLicense)
                return DisplayPlanName(_localLicensePlan ?? "license-local-basic") + " active";

            return "No active access";
        }

        /// <summary>
        /// Gives a sentence describing the current access. The limits text matches the lowercased
        /// MonthlyPlan without normalizing it, so aliases such as "starter" get the generic portal
        /// sentence.
        /// </summary>
        private string GetPlanSubline()
        {
            if (_entitlements.HasLocalLicense && _entitlements.HasMarketplaceSyncAccess)
                return "Local install with Sync enabled.";

            if (AppMode.IsLocal)
            {
                if (!_entitlements.HasLocalLicense)
                    return "This local install has not been activated yet.";

                return "This device is running Dorderex Local.";
            }

            if (_entitlements.IsTrialActive)
                return "Intro access ends " + TrialEndsLabel + ". Choose a plan anytime.";

            if (_entitlements.HasActiveSubscription)
            {
                return _entitlements.MonthlyPlan?.ToLowerInvariant() switch
                {
                    "essential" =>
                        "Up to 10 vendors, 1,000 total products, 100 products per vendor, and 3 users.",
                    "growth" =>
                        "Up to 25 vendors, 5,000 total products, 200 products per vendor, and 10 users.",
                    "marketplace" =>
                        "Up to 250 vendors, 75,000 total products, 300 products per vendor, 50 users, and Vendor POS.",
                    _ =>
                        "Manage billing, invoices, and plan changes from the portal."
                };
            }

            if (_entitlements.HasLocalLicense)
            {
                if (!_entitlements.HasLicenseUpdates)
                    return "Local install. Add updates anytime.";

                return "Local install with updates enabled.";
            }

            return "Choose a plan to get started.";
        }

        /// <summary>
        /// Local mode always shows "Managed online". Online, the monthly plan is normalized before
        /// pricing: for example, "Pro" becomes "growth" and then "$129/mo", and an unknown plan
        /// shows its display name. A local license shows the Sync price, or a one-time price that
        /// depends on the vendor market plan.
        /// </summary>
        private string GetBillingAmountLabel()
        {
            if (AppMode.IsLocal)
                return "Managed online";

            if (_entitlements.IsTrialActive)
                return "Intro access";

            if (!string.IsNullOrWhiteSpace(_entitlements.MonthlyPlan))
            {
                return NormalizeLocalPlan(_entitlements.MonthlyPlan) switch
                {
                    "essential" => "$79/mo",
                    "growth" => "$129/mo",
                    "marketplace" => "$299/mo",
                    "local-marketplace-sync" => "$199/mo",
                    _ => DisplayPlanName(_entitlements.MonthlyPlan)
                };
            }

            if (_entitlements.HasLocalLicense)
            {
                if (_entitlements.HasMarketplaceSyncAccess)
                    return "$199/mo";

                return NormalizeLocalPlan(_localLicensePlan) == "license-local-vendor-market"
                    ? "$1,199 one-time"
                    : "$999 one-time";
            }

            return "—";
        }

        /// <summary>
        /// Returns the CSS class for the status pill, following the same precedence as the status
        /// labels. A monthly plan takes its badge class, and any remaining access defaults to the
        /// growth style.
        /// </summary>
        private string GetStatusPillClass()
        {
            if (_entitlements.HasLocalLicense && _entitlements.HasMarketplaceSyncAccess)
                return "plan-marketplace";

            if (AppMode.IsLocal)
                return "plan-local";

            if (_entitlements.IsTrialActive)
                return "plan-trial";

            if (!string.IsNullOrWhiteSpace(_entitlements.MonthlyPlan))
                return GetPlanBadgeClass(_entitlements.MonthlyPlan);

            if (_entitlements.HasMarketplaceSyncAccess)
                return "plan-marketplace";

            if (_entitlements.HasLocalLicense)
                return "plan-local";

            if (_entitlements.HasAnyAccess)
                return "plan-growth";

            return "plan-none";
        }

        /// <summary>
        /// Blank or unrecognized plans get plan-none. For example, "Business" normalizes to
        /// "marketplace" and gets plan-marketplace.
        /// </summary>
        private static string GetPlanBadgeClass(string? plan)
        {
            if (string.IsNullOrWhiteSpace(plan))
                return "plan-none";

            return NormalizeLocalPlan(plan) switch
            {
                "marketplace" => "plan-marketplace",
                "business" => "plan-marketplace",
                "growth" => "plan-growth",
                "pro" => "plan-growth",
                "essential" => "plan-essential",
                "starter" => "plan-essential",
                "license-local-basic" => "plan-local-basic",
                "license-local-vendor-market" => "plan-local-vendor-market",
                "license-local" => "plan-local-basic",
                "local" => "plan-local-basic",
                "local license" => "plan-local-basic",
                "local-marketplace-sync" => "plan-marketplace",
                _ => "plan-none"
            };
        }

        /// <summary>
        /// Known keys map to fixed names, and a blank plan gives an em dash. Any other plan returns
        /// its original text trimmed, keeping its casing. For example, "  Enterprise " gives
        /// "Enterprise", and "LOCAL-SYNC" gives "Sync".
        /// </summary>
        private static string DisplayPlanName(string? plan)
        {
            return NormalizeLocalPlan(plan) switch
            {
                "essential" => "Essential",
                "growth" => "Growth",
                "marketplace" => "Marketplace",
                "license-local" => "Local Basic",
                "license-local-basic" => "Local Basic",
                "license-local-vendor-market" => "Local Vendor Market",
                "local-marketplace-sync" => "Sync",
                "" => "—",
                _ => plan?.Trim() ?? "—"
            };
        }

        /// <summary>
        /// Trims and lowercases the plan, then folds spelling variants into a canonical key; null
        /// becomes "", and unknown values pass through lowercased. Note that "local license" maps
        /// to the vendor market key, not basic.
        /// </summary>
        private static string NormalizeLocalPlan(string? plan)
        {
            var value = (plan ?? "").Trim().ToLowerInvariant();

            return value switch
            {

                "" => "",

                "starter" => "essential",
                "pro" => "growth",
                "business" => "marketplace",

                // Local base license names
                    "license-local" or
                    "license-local-basic" => "license-local-basic",

                "local license" or
                "local-license" or
                "local vendor market" or
                "local-vendor-market" or
                "license-local-vendor-market" => "license-local-vendor-market",

                // Local + Marketplace Sync names.
                "marketplace sync" or
                "marketplace-sync" or
                "sync" or
                "local sync" or
                "local-sync" or
                "local marketplace sync" or
                "local-marketplace-sync" or
                "marketplace connection" or
                "marketplace-connection" or
                "local marketplace connection" or
                "local-marketplace-connection" or
                "connected marketplace services" or
                "connected-marketplace-services" or
                "local connected" or
                "local-connected" or
                "local plus marketplace" or
                "local-plus-marketplace" => "local-marketplace-sync",

                _ => value
            };
        }

        /// <summary>
        /// Uses the plan's display name when there is a plan, and falls back to the product name
        /// when the plan is blank.
        /// </summary>
        private static string GetLicenseDisplayName(LicenseView license)
        {
            var planName = DisplayPlanName(license.Plan);

            if (!string.IsNullOrWhiteSpace(license.Plan) && planName != "—")
                return planName;

            return GetProductDisplayName(license.Product);
        }

        private static string GetProductDisplayName(string? product)
        {
            // The product match ignores case; other products show as stored, and null shows as
            // empty.
            return string.Equals(product, "Dorderex.Local", StringComparison.OrdinalIgnoreCase)
                ? "Dorderex Local"
                : product ?? "";
        }

        /// <summary>
        /// Shows date and 12-hour time in local time, or an em dash when the value is null.
        /// </summary>
        private static string FormatLocal(DateTime? utc)
            => utc.HasValue ? utc.Value.ToLocalTime().ToString("MMM d, yyyy • h:mm tt") : "—";

        /// <summary>
        /// Accepts only paths starting with a single slash. Prefixes "//" and "/\" are rejected
        /// because browsers treat them as links to another host. For example, "/owner/pos" passes
        /// but "//other" does not.
        /// </summary>
        private static bool IsSafeAppRelative(string? candidate)
        {
            if (string.IsNullOrWhiteSpace(candidate))
                return false;

            return candidate.StartsWith("/", StringComparison.OrdinalIgnoreCase)
                   && !candidate.StartsWith("//", StringComparison.OrdinalIgnoreCase)
                   && !candidate.StartsWith("/\\", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Shape used by ReadApiMessage to parse error bodies; only Message is read.
        /// </summary>
        private sealed class ApiMessageResponse
        {
            public bool Ok { get; set; }
            public string Message { get; set; } = "";
        }

        /// <summary>
        /// Flattened view of a license for the device list; ActiveActivations holds only unrevoked
        /// activations, ordered by last seen.
        /// </summary>
        private sealed class LicenseView
        {
            public Guid Id { get; set; }
            public string Product { get; set; } = "";
            public string Plan { get; set; } = "";
            public string Status { get; set; } = "";
            public string LicenseKeyLast4 { get; set; } = "";
            public int MaxActivations { get; set; }
            public LicenseEntitlement? Entitlements { get; set; }
            public List<LicenseActivation>? ActiveActivations { get; set; }
        }
    }
}
