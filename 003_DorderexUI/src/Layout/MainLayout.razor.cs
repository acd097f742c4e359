/*
 * Drives the layout's nav bar, trial banner, paywall and onboarding prompts by loading the
 * signed-in user's workspace entitlements and redirecting between web and portal routes.
 * OnInitialized starts the auth, setup-status, trial and access loads in parallel. Each later
 * navigation runs a debounced refresh that reloads access, handles the return from checkout, and
 * refreshes setup status and trial state. The loads write shared fields such as _entitlements,
 * _hasAccess and _accessLoaded, which the Show/Can/Is predicates read on every render. The
 * navigation refresh and the post-checkout retry each own a CancellationTokenSource that a newer
 * run, or Dispose, cancels.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;

using System;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;

using Dorderex.App.Services;
using Dorderex.Core.AppMode;
using Dorderex.Core.Services;
using Dorderex.Data;

namespace Dorderex.UI.Layout
{
    public partial class MainLayout : IDisposable
    {
        /// <summary>
        /// Injected by the renderer before OnInitialized runs; the default! initializers only
        /// silence nullable warnings until then.
        /// </summary>
        [Inject] private IJSRuntime JS { get; set; } = default!;
        [Inject] private NavigationManager Navigation { get; set; } = default!;
        [Inject] private SetupStatusService SetupStatus { get; set; } = default!;
        [Inject] private IAppMode AppMode { get; set; } = default!;
        [Inject] private IBillingGate BillingGate { get; set; } = default!;
        [Inject] private AuthenticationStateProvider AuthProvider { get; set; } = default!;
        /// <summary>
        /// A factory rather than one shared context, so the trial and access loads, which can
        /// overlap, each open and dispose their own short-lived context.
        /// </summary>
        [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;

        /// <summary>
        /// Whether the collapsible mobile menu is expanded; ToggleNav flips it, CloseNav clears it
        /// and NavCollapseClass reads it.
        /// </summary>
        private bool isNavOpen;

        private CancellationTokenSource _authCts = new CancellationTokenSource();
        /// <summary>
        /// Owns the current navigation refresh; OnLocationChanged cancels and replaces it on each
        /// route change, so only the latest refresh keeps running.
        /// </summary>
        private CancellationTokenSource? _navRefreshCts;
        /// <summary>
        /// Owns the current post-checkout retry loop; a new retry cancels the previous one, and its
        /// token is linked with the navigation token so either can stop the loop.
        /// </summary>
        private CancellationTokenSource? _accessRetryCts;

        /// <summary>
        /// Adding show expands the collapse element; both strings keep the same base classes, so
        /// only visibility changes.
        /// </summary>
        private string NavCollapseClass => isNavOpen ? "collapse navbar-collapse show st-navbar-collapse" : "collapse navbar-collapse st-navbar-collapse";

        /// <summary>
        /// Set only by LoadTrialAsync, which also uses it as a throttle flag: a non-null value
        /// within 10 seconds of the last load skips reloading.
        /// </summary>
        private Dorderex.Core.Payments.BillingEntitlements? TrialEntitlements;
        /// <summary>
        /// Set only by LoadAccessAsync; null means cloud access is unknown or denied, and in cloud
        /// mode HasCloudWebAccess and IsLocalOnlyPortalUser then both return false.
        /// </summary>
        private Dorderex.Core.Payments.BillingEntitlements? _entitlements;

        /// <summary>
        /// Both flags are derived together from TrialEntitlements and reset to false on every early
        /// exit or error in LoadTrialAsync.
        /// </summary>
        private bool ShowTrialBanner;
        private bool TrialIsExpired;

        /// <summary>
        /// MinValue makes the first throttle check fail, so the first trial load always queries.
        /// </summary>
        private DateTime _trialLastLoadedUtc = DateTime.MinValue;

        /// <summary>
        /// Updated only when access is actually resolved (entitlements, local mode or admin), so
        /// anonymous or missing-workspace results are not throttled and query again on the next
        /// call.
        /// </summary>
        private DateTime _accessLastLoadedUtc = DateTime.MinValue;
        /// <summary>
        /// Mirrors the entitlements' HasAnyAccess; _accessLoaded records that some access check
        /// finished, and ShowCloudPaywallUi waits on it so the paywall does not appear before the
        /// first load.
        /// </summary>
        private bool _hasAccess;
        private bool _accessLoaded;

        /// <summary>
        /// Picks the post-checkout branch in the navigation refresh; matches /billing/success and
        /// anything after it, case-insensitively.
        /// </summary>
        private static bool IsPostCheckoutPath(string path)
            => path.StartsWith("/billing/success", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Subscriptions come first, so a change raised during the initial loads is not missed. The
        /// four loads are fired without awaiting and run concurrently, so the first render happens
        /// before any of them finish and each re-renders when done.
        /// </summary>
        protected override void OnInitialized()
        {
            SetupStatus.Changed += OnSetupChanged;
            Navigation.LocationChanged += OnLocationChanged;

            // Eligibility for onboarding lock/pill
            _ = SetupStatus.RefreshAsync();

            // Billing banner (fast + safe)
            _ = LoadTrialAsync();

            // HARD PAYWALL (server-side)
            _ = LoadAccessAsync();

            // Sets _isAuthenticated, which ShowAuthenticatedAppNav and RobotsContent read; until
            // it completes, both treat the visitor as anonymous.
            _ = LoadAuthAsync();
        }
        private bool _isAuthenticated;
        /// <summary>
        /// Reads the auth state once at startup; any error leaves the user treated as anonymous
        /// instead of failing initialization.
        /// </summary>
        private async Task LoadAuthAsync()
        {
            try
            {
                var auth = await AuthProvider.GetAuthenticationStateAsync();
                _isAuthenticated = auth.User?.Identity?.IsAuthenticated == true;
                // An admin landing on the root path is sent to the admin area; replace: true swaps
                // the history entry, so Back does not return to the root and redirect again.
                if (_isAuthenticated && IsDorderexAdminPrincipal(auth.User) &&
                    CurrentPath().Equals("/", StringComparison.OrdinalIgnoreCase))
                {
                    Navigation.NavigateTo("/dorderex-admin", forceLoad: false, replace: true);
                    return;
                }
                // Goes through InvokeAsync because the continuation after the await may not resume
                // on the renderer's context.
                await InvokeAsync(StateHasChanged);
            }
            catch
            {
                _isAuthenticated = false;
            }
        }
        /// <summary>
        /// The Changed event may be raised outside the renderer's context, so the re-render is
        /// marshalled through InvokeAsync and the returned task is discarded.
        /// </summary>
        private void OnSetupChanged()
            => _ = InvokeAsync(StateHasChanged);

        /// <summary>
        /// Cancels without throwing whether the source is null, already cancelled or already
        /// disposed, so callers can use it on a field in any state.
        /// </summary>
        private static void SafeCancel(CancellationTokenSource? cts)
        {
            if (cts is null) return;

            try
            {
                if (!cts.IsCancellationRequested)
                    cts.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // Already disposed; ignore.
            }
        }

        /// <summary>
        /// Takes the field by ref so it is set to null even if Dispose throws; a later SafeCancel
        /// on that field then returns at once instead of touching a disposed source.
        /// </summary>
        private static void SafeDispose(ref CancellationTokenSource? cts)
        {
            if (cts is null) return;

            try
            {
                cts.Dispose();
            }
            catch (ObjectDisposedException)
            {
                // Already disposed; ignore.
            }
            finally
            {
                cts = null;
            }
        }

        /// <summary>
        /// Paywall banner for cloud mode. It is hidden in the admin area, for admins, and for
        /// local-license-only users, who go to the portal instead. Otherwise it shows once an
        /// access check has finished without finding a subscription or active trial.
        /// </summary>
        private bool ShowCloudPaywallUi()
        {
            if (AppMode.IsLocal) return false;
            if (CurrentPath().StartsWith("/dorderex-admin", StringComparison.OrdinalIgnoreCase))
                return false;
            if (CurrentUserIsDorderexAdmin())
                return false;
            return !IsLocalOnlyPortalUser() && _accessLoaded && !HasCloudWebAccess();
        }
        /// <summary>
        /// Cloud onboarding prompt for a signed-in, provisioned user whose workspace has a
        /// subscription or active trial but whose setup is incomplete. Example: a new trial
        /// workspace with setup unfinished shows it; the same workspace without a trial gets the
        /// paywall instead.
        /// </summary>
        private bool ShowCloudOnboardingUi()
        {
            if (AppMode.IsLocal) return false;

            return !IsLocalOnlyPortalUser()
                && SetupStatus.IsLoaded
                && SetupStatus.IsAuthed
                && SetupStatus.IsProvisioned
                && HasCloudWebAccess()
                && !SetupStatus.IsSetupComplete;
        }
        /// <summary>
        /// Each route change restarts one refresh pipeline. It cancels the previous run, waits 250
        /// ms, and reloads access. It then handles redirects and post-checkout state, refreshes
        /// setup status on app routes, and reloads the trial banner.
        /// </summary>
        private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
        {
            // Cancel prior refresh (prevents overlapping network calls)
            SafeCancel(_navRefreshCts);
            // The old source is disposed only after Cancel, so its pending delay or query observes
            // cancellation first.
            SafeDispose(ref _navRefreshCts);

            // Create a new CTS for this navigation
            _navRefreshCts = new CancellationTokenSource();
            // Captured now, so the lambda keeps this navigation's token even after a later
            // navigation replaces the field.
            var token = _navRefreshCts.Token;

            // Runs on the renderer's context, so the StateHasChanged calls inside are allowed; the
            // task is discarded and its errors are swallowed below.
            _ = InvokeAsync(async () =>
            {
                try
                {
                    // Small debounce to avoid bursts during fast route transitions
                    await Task.Delay(250, token);

                    // A new navigation during the wait cancels this token, so with several quick
                    // route changes only the last reaches the loads. This call is not forced, so
                    // the 2-second access throttle also applies.
                    await LoadAccessAsync(token);

                    // Read after the load because LoadAccessAsync may already have navigated
                    // elsewhere.
                    var path = CurrentPath();

                    // Customer desktop installs should not be pulled into web dashboard routes.
                    if (IsLocalOnlyPortalUser() && IsWebAppPath(path))
                    {
                        // forceLoad fetches the page from the server instead of routing inside the
                        // circuit; this branch also skips the trial load below.
                        Navigation.NavigateTo("/account", forceLoad: true);
                        return;
                    }
                    else if (IsPostCheckoutPath(path))
                    {
                        // Forced, so the 2-second throttle cannot keep the entitlements read
                        // before checkout; setup status is invalidated and refreshed for the same
                        // reason.
                        await LoadAccessAsync(token, force: true);
                        await SetupStatus.InvalidateAndRefreshAsync(token);

                        // Polling starts only when there is still no cloud access; a
                        // local-license-only result needs none.
                        if (!HasCloudWebAccess() && !IsLocalOnlyPortalUser())
                        {
                            // /billing/success starts with /billing, so the redirect rules in
                            // LoadAccessAsync leave the user on this page while polling runs.
                            await RetryAccessAfterCheckoutAsync(token);
                        }
                    }
                    else if (
                        path.StartsWith("/onboarding", StringComparison.OrdinalIgnoreCase) ||
                        path.StartsWith("/pos", StringComparison.OrdinalIgnoreCase) ||
                        path.StartsWith("/owner", StringComparison.OrdinalIgnoreCase) ||
                        path.StartsWith("/sales", StringComparison.OrdinalIgnoreCase) ||
                        path.StartsWith("/receipt", StringComparison.OrdinalIgnoreCase) ||
                        path.StartsWith("/settings", StringComparison.OrdinalIgnoreCase) ||
                        path.StartsWith("/billing", StringComparison.OrdinalIgnoreCase)
                    )
                    {
                        // Setup status is refreshed only on these routes; the onboarding lock and
                        // prompts depend on it.
                        await SetupStatus.RefreshAsync(token);
                    }

                    await LoadTrialAsync(token);

                    // Reached only when every step above finished without cancellation; the
                    // local-only redirect branch returns before it.
                    StateHasChanged();
                }
                catch (TaskCanceledException)
                {
                    // Navigation happened again; ignore.
                }
                catch
                {
                    // Ignore; don't block UI
                }
            });
        }
        /// <summary>
        /// Awaitable form of the admin check; any error reading the auth state counts as not an
        /// admin.
        /// </summary>
        private async Task<bool> CurrentUserIsDorderexAdminAsync()
        {
            try
            {
                var auth = await AuthProvider.GetAuthenticationStateAsync();
                return IsDorderexAdminPrincipal(auth.User);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Synchronous form for render-time predicates; it waits on the auth-state task with
        /// GetAwaiter().GetResult(), and any error counts as not an admin.
        /// </summary>
        private bool CurrentUserIsDorderexAdmin()
        {
            try
            {
                var auth = AuthProvider.GetAuthenticationStateAsync().GetAwaiter().GetResult();
                return IsDorderexAdminPrincipal(auth.User);
            }
            catch
            {
                return false;
            }
        }

        private static bool IsDorderexAdminPrincipal(System.Security.Claims.ClaimsPrincipal? user)
        {
            // Admin status comes from the DorderexAdmin role, or from the email claim or the
            // identity name matching the support address.
            if (user?.Identity?.IsAuthenticated != true) return false;
            // The earlier check guarantees the user and its identity are non-null here, so the
            // role and claim lookups need no null guards.
            if (user.IsInRole("DorderexAdmin")) return true;
            return IsSupportAdminEmail(user.FindFirst(
                "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress")?.Value)
                || IsSupportAdminEmail(user.Identity?.Name);
        }

        /// <summary>
        /// Null becomes an empty string and surrounding whitespace is trimmed before a
        /// case-insensitive comparison, so null or blank input never matches.
        /// </summary>
        private static bool IsSupportAdminEmail(string? email)
            => string.Equals((email ?? "").Trim(), "support@retailsuite.example", StringComparison.OrdinalIgnoreCase);
        /// <summary>
        /// Polls access up to five times, 1500 ms apart, after returning from checkout, and stops
        /// early once access is confirmed. Five failed passes spend 7.5 seconds in delays, then
        /// re-render with whatever state was last loaded.
        /// </summary>
        private async Task RetryAccessAfterCheckoutAsync(CancellationToken token)
        {
            // Only one retry loop runs at a time; a second post-checkout navigation cancels the
            // first.
            SafeCancel(_accessRetryCts);
            SafeDispose(ref _accessRetryCts);
            _accessRetryCts = new CancellationTokenSource();

            // The linked token is cancelled by either a newer navigation or a newer retry loop;
            // using disposes the link when the loop exits.
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(token, _accessRetryCts.Token);
            var ct = linked.Token;

            for (var i = 0; i < 5; i++)
            {
                ct.ThrowIfCancellationRequested();

                // force is false, so a pass within 2 seconds of the last successful load returns
                // without querying. Just after the forced load, the first two passes (about 0 s
                // and 1.5 s) do nothing, and the third, at about 3 s, queries again.
                await LoadAccessAsync(ct, force: false);

                // Stops once the latest check has finished and any of the three measures shows
                // access, including a local license.
                if (_accessLoaded && (_hasAccess || IsLocalOnlyPortalUser() || HasCloudWebAccess()))
                {
                    StateHasChanged();
                    return;
                }

                // Webhook may not have fired yet. Retry for a short period.
                await Task.Delay(1500, ct);
            }

            StateHasChanged();
        }

        /// <summary>
        /// Same test as IsPostCheckoutPath, applied to the current URI instead of a given path.
        /// </summary>
        private bool IsBillingSuccessPage()
            => CurrentPath().StartsWith("/billing/success", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Resolves the user's workspace from the Users table, reads its billing entitlements and
        /// derives the banner flags. It clears all three banner fields when local mode, an
        /// anonymous user, an admin, a missing user id or a missing workspace rules the banner out.
        /// </summary>
        private async Task LoadTrialAsync(CancellationToken ct = default)
        {
            try
            {
                if (AppMode.IsLocal)
                {
                    ShowTrialBanner = false;
                    TrialEntitlements = null;
                    TrialIsExpired = false;
                    return;
                }

                // Simple throttle to prevent spam loops
                if ((DateTime.UtcNow - _trialLastLoadedUtc).TotalSeconds < 10 &&
                    TrialEntitlements != null)
                    return;

                // The 10-second throttle only applies after a successful load, since
                // TrialEntitlements stays null on every other exit. Example: a navigation 4
                // seconds after a load reuses it; one after 11 seconds queries again.
                var auth = await AuthProvider.GetAuthenticationStateAsync();
                var user = auth.User;

                if (user?.Identity?.IsAuthenticated != true)
                {
                    ShowTrialBanner = false;
                    TrialEntitlements = null;
                    TrialIsExpired = false;
                    return;
                }

                if (IsDorderexAdminPrincipal(auth.User))
                {
                    ShowTrialBanner = false;
                    TrialEntitlements = null;
                    TrialIsExpired = false;
                    return;
                }

                var userId = user.FindFirstValue(
                    "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier");

                if (string.IsNullOrWhiteSpace(userId))
                {
                    ShowTrialBanner = false;
                    TrialEntitlements = null;
                    TrialIsExpired = false;
                    return;
                }

                // A fresh context for this call, disposed asynchronously when the method exits.
                await using var db = await DbFactory.CreateDbContextAsync(ct);

                // A missing user row yields Guid.Empty, which the next check treats as no
                // workspace.
                var workspaceId = (await db.Users
                        .AsNoTracking()
                        .FirstOrDefaultAsync(x => x.Id == userId, ct))
                    ?.WorkspaceId ?? Guid.Empty;

                if (workspaceId == Guid.Empty)
                {
                    ShowTrialBanner = false;
                    TrialEntitlements = null;
                    TrialIsExpired = false;
                    return;
                }

                var ent = await BillingGate.GetEntitlementsAsync(workspaceId);

                TrialEntitlements = ent;
                // The timestamp is set only here, so the throttle never applies after an early
                // exit.
                _trialLastLoadedUtc = DateTime.UtcNow;

                var hasTrial = ent.TrialEndsUtc.HasValue;
                // Expired means a trial end exists but the trial is inactive and neither a
                // subscription nor a local license has taken over. Example: trial end set, trial
                // inactive, no subscription, no license gives expired and banner true; an active
                // subscription turns both false.
                TrialIsExpired = hasTrial && !ent.IsTrialActive && !ent.HasActiveSubscription && !ent.HasLocalLicense;

                // Only show while trial is active or after it expires, until paid or locally licensed.
                ShowTrialBanner = hasTrial && !ent.HasLocalLicense && !ent.HasActiveSubscription &&
                                  (ent.IsTrialActive || TrialIsExpired);
            }
            catch (TaskCanceledException)
            {
                // ignore
            }
            catch
            {
                // Any other failure hides the banner rather than keeping stale trial state.
                ShowTrialBanner = false;
                TrialEntitlements = null;
                TrialIsExpired = false;
            }
        }

        /// <summary>
        /// Sets the access fields read by the paywall and nav predicates, and enforces the paywall
        /// with redirects. Cloud users are resolved to a workspace and its entitlements. Every path
        /// that finishes sets _accessLoaded so the paywall can render.
        /// </summary>
        private async Task LoadAccessAsync(CancellationToken ct = default, bool force = false)
        {
            try
            {
                if (AppMode.IsLocal)
                {
                    _entitlements = null;
                    // In local mode, access follows SetupStatus's activation state and no
                    // entitlements are loaded.
                    _hasAccess = !SetupStatus.IsActivationRequired;
                    _accessLoaded = true;
                    _accessLastLoadedUtc = DateTime.UtcNow;
                    StateHasChanged();
                    return;
                }

                // Forced calls from the post-checkout path skip this throttle. Example: two
                // non-forced calls 1 second apart after a successful load run only one query.
                if (!force)
                {
                    // Throttle to prevent request spam during rapid navigation
                    if ((DateTime.UtcNow - _accessLastLoadedUtc).TotalSeconds < 2 && _accessLoaded)
                        return;
                }

                // The throttle counts only from a resolved load, because the anonymous and
                // missing-workspace branches below leave _accessLastLoadedUtc unchanged.
                var auth = await AuthProvider.GetAuthenticationStateAsync();
                var user = auth.User;

                if (user?.Identity?.IsAuthenticated != true)
                {
                    _entitlements = null;
                    _hasAccess = false;
                    _accessLoaded = true;
                    StateHasChanged();
                    return;
                }

                // Admins get access without entitlements; on the root path they are sent to the
                // admin area, replacing the history entry.
                if (IsDorderexAdminPrincipal(auth.User))
                {
                    _entitlements = null;
                    _hasAccess = true;
                    _accessLoaded = true;
                    _accessLastLoadedUtc = DateTime.UtcNow;

                    if (CurrentPath().Equals("/", StringComparison.OrdinalIgnoreCase))
                    {
                        Navigation.NavigateTo("/dorderex-admin", forceLoad: false, replace: true);
                        return;
                    }

                    StateHasChanged();
                    return;
                }

                var userId = user.FindFirstValue(
                    "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier");

                if (string.IsNullOrWhiteSpace(userId))
                {
                    _entitlements = null;
                    _hasAccess = false;
                    _accessLoaded = true;
                    StateHasChanged();
                    return;
                }

                await using var db = await DbFactory.CreateDbContextAsync(ct);

                // Same lookup as in LoadTrialAsync; a missing user row yields Guid.Empty and
                // denies access.
                var workspaceId = (await db.Users
                        .AsNoTracking()
                        .FirstOrDefaultAsync(x => x.Id == userId, ct))
                    ?.WorkspaceId ?? Guid.Empty;

                if (workspaceId == Guid.Empty)
                {
                    _entitlements = null;
                    _hasAccess = false;
                    _accessLoaded = true;
                    StateHasChanged();
                    return;
                }

                var ent = await BillingGate.GetEntitlementsAsync(workspaceId);
                _entitlements = ent;
                // _hasAccess follows HasAnyAccess, while the redirects below test
                // HasCloudWebAccess and IsLocalOnlyPortalUser against the _entitlements just
                // stored.
                _hasAccess = ent.HasAnyAccess;
                _accessLoaded = true;
                _accessLastLoadedUtc = DateTime.UtcNow;

                // The rules below test the path at load time; a navigation during the awaits gets
                // its own refresh.
                var path = CurrentPath();

                if (AppMode.IsLocal)
                {
                    StateHasChanged();
                    return;
                }

                // Local-only desktop customers get account portal surfaces, not cloud web workspace.
                if (IsLocalOnlyPortalUser() && IsWebAppPath(path))
                {
                    // Local-license-only users on any web app route are sent to /account with a
                    // full page load; portal routes such as /billing are not web app paths and
                    // stay put.
                    Navigation.NavigateTo("/account", forceLoad: true);
                    return;
                }

                // HARD PAYWALL ENFORCEMENT:
                // No active subscription/trial => dashboard is not accessible.
                if (!HasCloudWebAccess() && !IsLocalOnlyPortalUser()
                    && (path.Equals("/owner", StringComparison.OrdinalIgnoreCase) || path.StartsWith("/owner/", StringComparison.OrdinalIgnoreCase)
                        || path.Equals("/", StringComparison.OrdinalIgnoreCase)))
                {
                    // The owner dashboard and root routes send users with neither a subscription
                    // nor an active trial to checkout.
                    Navigation.NavigateTo("/checkout", forceLoad: true);
                    return;
                }

                // Any other route outside checkout, billing, pricing, onboarding, account and
                // support also sends such users to checkout. Example: /reports redirects, while
                // /pricing and /billing/success stay.
                if (!HasCloudWebAccess() && !IsLocalOnlyPortalUser() && !(path.StartsWith("/checkout", StringComparison.OrdinalIgnoreCase)
                        || path.StartsWith("/billing", StringComparison.OrdinalIgnoreCase)
                        || path.StartsWith("/pricing", StringComparison.OrdinalIgnoreCase)
                        || path.StartsWith("/onboarding", StringComparison.OrdinalIgnoreCase)
                        || path.StartsWith("/account", StringComparison.OrdinalIgnoreCase)
                        || path.StartsWith("/support", StringComparison.OrdinalIgnoreCase)))
                {
                    Navigation.NavigateTo("/checkout", forceLoad: true);
                    return;
                }

            }
            catch (TaskCanceledException)
            {
                // ignore
            }
            catch
            {
                // Hard fail closed: if we cannot verify access, deny access.
                _entitlements = null;
                _hasAccess = false;
                // _accessLoaded is still set, so the paywall appears instead of waiting on a load
                // that failed.
                _accessLoaded = true;
            }

            // Reached after the catches and after a cloud load that did not redirect; the local,
            // admin, anonymous and redirect branches return before it.
            StateHasChanged();
        }

        /// <summary>
        /// In local mode, access means activation is not required. In cloud mode it needs a current
        /// subscription or an active trial on the last loaded entitlements, so a local license
        /// alone gives false.
        /// </summary>
        private bool HasCloudWebAccess()
        {
            if (AppMode.IsLocal)
                return !SetupStatus.IsActivationRequired;

            if (_entitlements is null) return false;
            return _entitlements.HasActiveSubscription || _entitlements.IsTrialActive;
        }

        /// <summary>
        /// True only for cloud users whose sole entitlement is a local license; such users are kept
        /// on portal routes. Example: license yes, subscription no, trial inactive gives true; an
        /// active trial makes it false.
        /// </summary>
        private bool IsLocalOnlyPortalUser()
        {
            if (AppMode.IsLocal) return false;
            if (_entitlements is null) return false;

            return _entitlements.HasLocalLicense
                && !_entitlements.HasActiveSubscription
                && !_entitlements.IsTrialActive;
        }

        /// <summary>
        /// Account, billing, support, download and sign-out routes, matched by case-insensitive
        /// prefix, so subpaths such as /account/profile also count.
        /// </summary>
        private bool IsPortalOnlyPath(string path)
            => path.StartsWith("/account", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/billing", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/support", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/download", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/downloads", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/signout", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Routes of the cloud web workspace: the root matches only exactly, the rest by
        /// case-insensitive prefix, so /owner also covers /owner/pos.
        /// </summary>
        private bool IsWebAppPath(string path)
            => path.Equals("/", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/owner", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/onboarding", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/products", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/vendors", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/locations", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/vendor-assignments", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/sales", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/reports", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/pos", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/settings", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/help", StringComparison.OrdinalIgnoreCase);

        // Centralized: which surfaces count as "reserved" for active account menu state.
        private bool IsAccountAreaActive()
        {
            // /vendor is compared exactly and /vendor/ by prefix, so vendor account pages count
            // while /vendors and /vendor-portal do not.
            var path = CurrentPath();
            return path.StartsWith("/account", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/billing", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/settings", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/download", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/downloads", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/support", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/onboarding", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/activate", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/checkout", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/vendor/account", StringComparison.OrdinalIgnoreCase)
                || path.Equals("/vendor", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/vendor/", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The setup lock holds once setup status has loaded for a signed-in, provisioned user
        /// whose setup is incomplete; before the status loads there is no lock.
        /// </summary>
        private bool IsSetupLockActive()
        {
            return SetupStatus.IsLoaded
                   && SetupStatus.IsAuthed
                   && SetupStatus.IsProvisioned
                   && !SetupStatus.IsSetupComplete;
        }

        /// <summary>
        /// Unsubscribes first so no handler runs on a disposed component, then cancels and disposes
        /// both loop sources so any pending delay or query stops.
        /// </summary>
        public void Dispose()
        {
            SetupStatus.Changed -= OnSetupChanged;
            Navigation.LocationChanged -= OnLocationChanged;

            SafeCancel(_navRefreshCts);
            SafeDispose(ref _navRefreshCts);

            SafeCancel(_accessRetryCts);
            SafeDispose(ref _accessRetryCts);

            _authCts.Cancel();
            _authCts.Dispose();
        }

        /// <summary>
        /// Only flips the flag; the re-render comes from the event handler that called it.
        /// </summary>
        private void ToggleNav() => isNavOpen = !isNavOpen;

        /// <summary>
        /// Re-renders only if the menu was open, so calling it on every link click costs nothing
        /// while closed.
        /// </summary>
        private void CloseNav()
        {
            if (isNavOpen)
            {
                isNavOpen = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Calls the page's stScrollTop function and swallows every failure, including a lost
        /// circuit or a cancelled call.
        /// </summary>
        private async Task ScrollTop()
        {
            try
            {
                await JS.InvokeVoidAsync("stScrollTop");
            }
            catch (JSDisconnectedException)
            {
                // Circuit already gone – safe to ignore
            }
            catch (TaskCanceledException)
            {
                // Navigation/UI lifecycle cancelled the JS task – safe to ignore
            }
            catch
            {
                // Absolute last-resort guard – never allow JS failure
                // to propagate into Blazor lifecycle
            }
        }


        /// <summary>
        /// Builds the app-relative path by removing the base URI, minus its trailing slash, from
        /// the full URI. Example: the base followed by owner gives /owner, and the bare base gives
        /// an empty string, turned into /. Query and fragment stay in the result, so Equals("/")
        /// does not match a root URL with a query string.
        /// </summary>
        private string CurrentPath()
        {
            var baseUri = Navigation.BaseUri.TrimEnd('/');
            var rel = Navigation.Uri.Replace(baseUri, "");
            if (string.IsNullOrEmpty(rel)) rel = "/";
            if (!rel.StartsWith("/")) rel = "/" + rel;
            return rel;
        }
        /// <summary>
        /// Signed-in users never get indexable pages; anonymous visitors get index, follow only on
        /// public marketing routes.
        /// </summary>
        private string RobotsContent
        {
            get
            {
                if (_isAuthenticated)
                    return "noindex, nofollow";

                var path = CurrentPath();
                if (!IsPublicMarketingPath(path))
                    return "noindex, nofollow";

                return "index, follow";
            }
        }
        /// <summary>
        /// The root matches exactly and every other route by case-insensitive prefix, so subpaths
        /// such as /help/topic are also public.
        /// </summary>
        private static bool IsPublicMarketingPath(string path)
            => path.Equals("/", StringComparison.OrdinalIgnoreCase)
               || path.StartsWith("/features", StringComparison.OrdinalIgnoreCase)
               || path.StartsWith("/marketplace", StringComparison.OrdinalIgnoreCase)
               || path.StartsWith("/vendor-tag-system", StringComparison.OrdinalIgnoreCase)
               || path.StartsWith("/why-dorderex", StringComparison.OrdinalIgnoreCase)
               || path.StartsWith("/pricing", StringComparison.OrdinalIgnoreCase)
               || path.StartsWith("/demo", StringComparison.OrdinalIgnoreCase)
               || path.StartsWith("/solutions", StringComparison.OrdinalIgnoreCase)
               || path.StartsWith("/compare", StringComparison.OrdinalIgnoreCase)
               || path.StartsWith("/industries", StringComparison.OrdinalIgnoreCase)
               || path.StartsWith("/hardware", StringComparison.OrdinalIgnoreCase)
               || path.StartsWith("/help", StringComparison.OrdinalIgnoreCase)
               || path.StartsWith("/status", StringComparison.OrdinalIgnoreCase)
               || path.StartsWith("/about", StringComparison.OrdinalIgnoreCase)
               || path.StartsWith("/privacy", StringComparison.OrdinalIgnoreCase)
               || path.StartsWith("/terms", StringComparison.OrdinalIgnoreCase)
               || path.StartsWith("/refunds", StringComparison.OrdinalIgnoreCase)
               || path.StartsWith("/affiliate-disclosure", StringComparison.OrdinalIgnoreCase)
               || path.StartsWith("/fireworks-inventory-software", StringComparison.OrdinalIgnoreCase)
               || path.StartsWith("/small-business-barcode-inventory", StringComparison.OrdinalIgnoreCase)
               || path.StartsWith("/simple-pos-with-barcode-scanner", StringComparison.OrdinalIgnoreCase)
               || path.StartsWith("/pop-up-retail-inventory-tool", StringComparison.OrdinalIgnoreCase)
               || path.StartsWith("/thrift-store-inventory-software", StringComparison.OrdinalIgnoreCase)
               || path.StartsWith("/consignment-store-pos", StringComparison.OrdinalIgnoreCase)
               || path.StartsWith("/antique-mall-pos-system", StringComparison.OrdinalIgnoreCase)
               || path.StartsWith("/flea-market-vendor-software", StringComparison.OrdinalIgnoreCase)
               || path.StartsWith("/dorderex-local", StringComparison.OrdinalIgnoreCase)
               || path.StartsWith("/download", StringComparison.OrdinalIgnoreCase)
               || path.StartsWith("/local-license", StringComparison.OrdinalIgnoreCase)
               || path.StartsWith("/barcode-supplies", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Reads the assembly's informational version attribute on each access; a value such as
        /// 1.2.3 renders as v1.2.3, and a missing or blank one as v?.
        /// </summary>
        private string AppVersion
        {
            get
            {
                // Informational version if present, otherwise "v?".
                var asm = GetType().Assembly;

                var info = asm
                    .GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false)
                    .OfType<AssemblyInformationalVersionAttribute>()
                    .FirstOrDefault()?.InformationalVersion;

                if (!string.IsNullOrWhiteSpace(info))
                    return $"v{info}";

                return "v?";
            }
        }
        /// <summary>
        /// Highlights the More menu for the secondary marketing, vendor, download and support
        /// routes, all matched by case-insensitive prefix.
        /// </summary>
        private bool IsMarketingMoreActive()
        {
            var path = CurrentPath();

            return path.StartsWith("/vendor-tag-system", StringComparison.OrdinalIgnoreCase)
                   || path.StartsWith("/vendor-portal", StringComparison.OrdinalIgnoreCase)
                   || path.StartsWith("/vendor-access", StringComparison.OrdinalIgnoreCase)
                   || path.StartsWith("/vendor-website", StringComparison.OrdinalIgnoreCase)
                   || path.StartsWith("/vendor-online-store", StringComparison.OrdinalIgnoreCase)
                   || path.StartsWith("/marketplace", StringComparison.OrdinalIgnoreCase)
                   || path.StartsWith("/barcode-supplies", StringComparison.OrdinalIgnoreCase)
                   || path.StartsWith("/dorderex-local", StringComparison.OrdinalIgnoreCase)
                   || path.StartsWith("/download", StringComparison.OrdinalIgnoreCase)
                   || path.StartsWith("/local-license", StringComparison.OrdinalIgnoreCase)
                   || path.StartsWith("/about", StringComparison.OrdinalIgnoreCase)
                   || path.StartsWith("/help", StringComparison.OrdinalIgnoreCase)
                   || path.StartsWith("/support", StringComparison.OrdinalIgnoreCase)
                   || path.StartsWith("/status", StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// The Complete setup link is hidden in the admin area, until setup status has loaded for a
        /// signed-in provisioned user, and once setup is complete. Otherwise local mode needs
        /// HasLocalAccess and cloud mode needs a subscription or active trial.
        /// </summary>
        private bool CanShowCompleteSetup()
        {
            if (CurrentPath().StartsWith("/dorderex-admin", StringComparison.OrdinalIgnoreCase))
                return false;
            if (!SetupStatus.IsLoaded || !SetupStatus.IsAuthed || !SetupStatus.IsProvisioned)
                return false;

            if (SetupStatus.IsSetupComplete)
                return false;

            if (AppMode.IsLocal)
                return SetupStatus.HasLocalAccess;

            return HasCloudWebAccess();
        }

        /// <summary>
        /// Local installs that still need activation; while this holds, CanUseAppNav returns false.
        /// </summary>
        private bool IsLocalActivationPending()
            => AppMode.IsLocal
               && SetupStatus.IsLoaded
               && SetupStatus.IsAuthed
               && SetupStatus.IsProvisioned
               && SetupStatus.IsActivationRequired;

        /// <summary>
        /// App nav needs access and no active setup lock. Example: a cloud trial user with setup
        /// incomplete gets false until setup completes. In local mode, HasCloudWebAccess reduces to
        /// activation not being required.
        /// </summary>
        private bool CanUseAppNav()
        {
            if (IsLocalActivationPending())
                return false;
            if (IsLocalOnlyPortalUser())
                return false;

            // Local: HasAccess from setup refresh; cloud: HasCloudWebAccess.
            return HasCloudWebAccess() && !IsSetupLockActive();
        }

        /// <summary>
        /// Only local mode can hide the link, and only while activation is pending.
        /// </summary>
        private bool HideCompleteSetupLink()
        {
            if (!AppMode.IsLocal)
                return false;

            return ShowLocalActivationUi();
        }

        /// <summary>
        /// Same conditions as IsLocalActivationPending, used here to show the activation prompt.
        /// </summary>
        private bool ShowLocalActivationUi()
            => AppMode.IsLocal
               && SetupStatus.IsLoaded
               && SetupStatus.IsAuthed
               && SetupStatus.IsProvisioned
               && SetupStatus.IsActivationRequired;

        /// <summary>
        /// Local onboarding prompt: provisioned installs with local access whose setup is
        /// incomplete.
        /// </summary>
        private bool ShowLocalOnboardingUi()
            => AppMode.IsLocal
               && SetupStatus.IsLoaded
               && SetupStatus.IsAuthed
               && SetupStatus.IsProvisioned
               && SetupStatus.HasLocalAccess
               && !SetupStatus.IsSetupComplete;

        /// <summary>
        /// Uses the flag set by LoadAuthAsync, so the nav stays hidden until that load completes;
        /// local-license-only users and Vendor-role users get no app nav either.
        /// </summary>
        private bool ShowAuthenticatedAppNav()
        {
            if (!_isAuthenticated)
                return false;
            if (IsLocalOnlyPortalUser())
                return false;

            return !CurrentUserIsVendor();
        }

        private bool CurrentUserIsVendor()
        {
            try
            {
                // Same blocking read as CurrentUserIsDorderexAdmin. A failure counts as not a
                // vendor.
                var auth = AuthProvider.GetAuthenticationStateAsync().GetAwaiter().GetResult();
                return auth.User?.IsInRole("Vendor") == true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The root counts as the owner dashboard; /owner/pos matches both this and IsPosActive.
        /// </summary>
        private bool IsOwnerDashboardActive()
        {
            var path = CurrentPath();
            return path.Equals("/owner", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/owner/", StringComparison.OrdinalIgnoreCase)
                || path.Equals("/", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// POS routes exist both at top level and under /owner; each form matches exactly or by
        /// subpath, so /posters does not match.
        /// </summary>
        private bool IsPosActive()
        {
            var path = CurrentPath();
            return path.Equals("/pos", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/pos/", StringComparison.OrdinalIgnoreCase)
                || path.Equals("/owner/pos", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/owner/pos/", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Exact, case-insensitive match against the current path, for nav links that should not
        /// highlight on subpaths.
        /// </summary>
        private bool IsExactActive(string path)
            => CurrentPath().Equals(path, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Prefix match, so a link for /settings also highlights on pages under /settings/.
        /// </summary>
        private bool IsPrefixActive(string prefix)
            => CurrentPath().StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
    }
}
