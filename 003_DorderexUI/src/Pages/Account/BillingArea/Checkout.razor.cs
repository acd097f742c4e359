/*
 * Decides which plans the signed-in user may buy on a checkout page, picks a starting selection,
 * and sends the chosen plan to the server-side start-checkout endpoint. On initialization it reads
 * the user's workspace billing row to find the current plan and local-license state, then looks up
 * an active vendor record tied to the user, and only then reads `plan` and `returnUrl` from the
 * query string. These facts put the page into one of three modes: vendor checkout (vendor website
 * plans only), local-only (one-time licenses first, then Sync and Updates add-ons), or the default
 * cloud subscription tiers. `NormalizePlan` turns aliases into the canonical keys used by
 * `PlanInfo` and by every plan check. `IsAllowedCheckoutPlan` reads the mode fields, so those
 * fields must be set before it decides defaults, card state and the final navigation.
 */
namespace Dorderex.UI.Pages.Account.BillingArea
{
    using System.Security.Claims;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Authorization;
    using Microsoft.AspNetCore.WebUtilities;
    using Microsoft.EntityFrameworkCore;
    using Dorderex.Core.AppMode;
    using Dorderex.Data;

    public partial class Checkout
    {

        /// <summary>
        /// Nullable and dereferenced with `!` only inside try blocks, so a missing factory throws
        /// there and is caught, leaving the default field values.
        /// </summary>
        [Inject] private IDbContextFactory<AppDbContext>? DbFactory { get; set; }

        [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; } = default!;
        [Inject] private IAppMode AppMode { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;

        /// <summary>
        /// Replaced only by a query `returnUrl` that passes `IsSafeAppRelative`, and forwarded
        /// unchanged to the start-checkout endpoint.
        /// </summary>
        private string _returnUrl = "/onboarding";
        /// <summary>
        /// Set just before navigating away so a second `StartCheckout` call does nothing;
        /// `SelectPlan` and `OnComingSoonClicked` clear it.
        /// </summary>
        private bool _busy = false;
        private string? _error;
        private string? _selectionMessage;
        /// <summary>
        /// Canonical plan key of the current selection; every assignment stores either a
        /// `NormalizePlan` result or a literal canonical key, which lets `PlanLabel` look it up
        /// without normalizing.
        /// </summary>
        private string? _plan;
        private bool _localOnlyMode;
        /// <summary>
        /// Starts true and only becomes false when the matched vendor has `VendorWebsiteAllowed`
        /// off; it affects nothing but the error text in `StartCheckout`.
        /// </summary>
        private bool _vendorWebsiteAllowed = true;

        /// <summary>
        /// Canonical key of what the workspace already owns, or null; `LoadCurrentPlanAsync` sets
        /// it first and the vendor loader may fill it only while it is still null.
        /// </summary>
        private string? _currentPlan;
        private string? _currentPlanLabel;
        /// <summary>
        /// Copied from the billing row's `HasLocalLicense`; forced to false if loading fails.
        /// </summary>
        private bool _hasLocalLicense;

        /// <summary>
        /// True when the page sells only vendor website plans; computed once in
        /// `OnInitializedAsync` and read by `IsAllowedCheckoutPlan`.
        /// </summary>
        private bool _vendorCheckoutMode;
        private bool _isVendorOnlyUser;
        /// <summary>
        /// Id of the active, website-allowed vendor linked to the user; null disables both vendor
        /// website plans in `IsAllowedCheckoutPlan`.
        /// </summary>
        private int? _vendorId;

        /// <summary>
        /// Set once during initialization from the request host and query; only `CheckoutPageClass`
        /// reads it.
        /// </summary>
        private bool IsPublicOwnerContext;

        private string CheckoutPageClass
        {
            get
            {
                if (!IsPublicOwnerContext)
                {
                    return "";
                }

                return "checkout-public-page";
            }
        }

        /// <summary>
        /// True when the workspace is in local-only mode but has no license yet, so only a one-time
        /// license may be bought; used to pick the error wording in `StartCheckout`.
        /// </summary>
        private bool IsInitialLocalCheckout
        {
            get
            {
                return _localOnlyMode && !_hasLocalLicense;
            }
        }

        /// <summary>
        /// Display data keyed by canonical plan key. `local` and `license-local-basic` carry
        /// identical entries, so either key renders Local Basic. A key missing here makes
        /// `PlanCard` render nothing and makes the label properties fall back to their defaults.
        /// </summary>
        private static readonly Dictionary<string, (string Name, string Price, string Sub, string[] Tags)> PlanInfo = new()
        {
            ["essential"] = ("Essential", "$79 / month", "Full Dorderex cloud tools for smaller vendor markets at starter capacity.", new[] { "Up to 10 vendors", "1,000 products", "100 products per vendor", "3 users" }),
            ["growth"] = ("Growth", "$129 / month", "Full Dorderex cloud tools for active vendor markets that need more room to grow.", new[] { "Up to 25 vendors", "5,000 products", "200 products per vendor", "10 users" }),
            ["marketplace"] = ("Marketplace", "$299 / month", "Full Dorderex cloud tools for established vendor markets with the largest online capacity.", new[] { "Up to 250 vendors", "75,000 products", "300 products per vendor", "50 users", "Vendor POS" }),
            ["local"] = ("Local Basic", "$999 one-time", "One-time Windows license for offline POS, local inventory, sales tracking, barcode workflows, and local database control.", new[] { "One-time", "Unlimited products", "Offline-first" }),
            ["license-local-basic"] = ("Local Basic", "$999 one-time", "One-time Windows license for offline POS, local inventory, sales tracking, barcode workflows, and local database control.", new[] { "One-time", "Unlimited products", "Offline-first" }),
            ["license-local-vendor-market"] = ("Local Vendor Market", "$1,199 one-time", "One-time Windows license for vendor-focused local operations, including offline POS, inventory, barcode workflows, vendor management, and market operations.", new[] { "One-time", "Unlimited products", "Vendor market" }),
            ["local-marketplace-sync"] = ("Sync", "$199 / month", "Connect Dorderex Local to your online Dorderex account so products, vendors, sales, inventory, settings, public pages, and vendor portals can stay aligned.", new[] { "Monthly", "Unlimited products", "Vendor POS" }),
            ["updates"] = ("Yearly Updates", "$199 / year", "Optional continued access to updates, fixes, improvements, and new Dorderex Local releases.", new[] { "Yearly", "Updates", "Support" }),
            ["vendor-website-starter"] = ("Vendor Website", "$15 / month", "Dedicated vendor website with a shareable web address, business profile, photos, social links, and contact options.", new[] { "Monthly", "Vendor upgrade", "Website" }),
            ["vendor-website-pro"] = ("Vendor Online Store", "Coming soon", "Vendor online store with product catalog presentation and Stripe checkout support is not available yet.", new[] { "Coming soon", "Vendor upgrade", "Online store" }),
        };


        /// <summary>
        /// Null or unknown `_plan` gives "Select a plan" here and a dash for the price.
        /// </summary>
        private string PlanLabel => _plan is not null && PlanInfo.TryGetValue(_plan, out var x) ? x.Name : "Select a plan";
        private string PlanPriceLabel => _plan is not null && PlanInfo.TryGetValue(_plan, out var x) ? x.Price : "—";
        /// <summary>
        /// True for the three cloud tiers and both vendor website plans; Sync and Updates are not
        /// included in this set.
        /// </summary>
        private bool IsMonthly =>
            NormalizePlan(_plan) is "essential" or "growth" or "marketplace" or "vendor-website-starter" or "vendor-website-pro";

        /// <summary>
        /// Post-payment status text per canonical plan; any plan not listed, including an empty
        /// selection, gets the generic "Access enabled".
        /// </summary>
        private string AfterPaymentLabel
        {
            get
            {
                return NormalizePlan(_plan) switch
                {
                    "essential" or "growth" or "marketplace" => "Subscription active",
                    "local-marketplace-sync" => "Sync active",
                    "updates" => "Local updates active",
                    "vendor-website-starter" => "Vendor website active",
                    "vendor-website-pro" => "Online store coming soon",
                    "local" or "license-local-basic" or "license-local-vendor-market" => "Local enabled",
                    _ => "Access enabled",
                };
            }
        }

        /// <summary>
        /// Checks run in order: no selection first, then an already-owned plan, then the per-plan
        /// headline, so an owned plan never shows its "selected" text.
        /// </summary>
        private string SummaryHeadline
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_plan))
                {
                    return "Select a plan to continue";
                }

                if (IsCurrentPlan(_plan))
                {
                    return "This is your current plan";
                }

                return NormalizePlan(_plan) switch
                {
                    "essential" => "Essential subscription selected",
                    "growth" => "Growth subscription selected",
                    "marketplace" => "Marketplace subscription selected",
                    "local-marketplace-sync" => "Sync subscription selected",
                    "local" or "license-local-basic" => "One-time Local Basic selected",
                    "license-local-vendor-market" => "One-time Local Vendor Market selected",
                    "updates" => "Updates subscription selected",
                    "vendor-website-starter" => "Vendor Website selected",
                    "vendor-website-pro" => "Vendor Online Store coming soon",
                    _ => "Checkout ready",
                };
            }
        }

        /// <summary>
        /// Monthly plans plus the yearly `updates` plan; for example, `updates` counts as recurring
        /// here but `IsMonthlyPlan` returns false for it.
        /// </summary>
        private static bool IsRecurringPlan(string? plan)
        {
            var normalized = NormalizePlan(plan);
            return normalized is "essential" or "growth" or "marketplace" or "local-marketplace-sync" or "vendor-website-starter" or "updates" or "vendor-website-pro";
        }

        private static bool IsMonthlyPlan(string? plan)
        {
            var normalized = NormalizePlan(plan);
            return normalized is "essential" or "growth" or "marketplace" or "local-marketplace-sync" or "vendor-website-starter" or "vendor-website-pro";
        }

        private static bool IsYearlyPlan(string? plan)
        {
            var normalized = NormalizePlan(plan);
            return normalized is "updates";
        }

        /// <summary>
        /// The three one-time license keys; `SelectPlan` uses this so a local-only workspace
        /// without a license can pick nothing else.
        /// </summary>
        private static bool IsOneTimePlan(string? plan)
        {
            var normalized = NormalizePlan(plan);
            return normalized is "local" or "license-local-basic" or "license-local-vendor-market";
        }

        /// <summary>
        /// Follows the same three-step order as `SummaryHeadline` so the headline and subline
        /// always describe the same case.
        /// </summary>
        private string SummarySubline
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_plan))
                {
                    return "Choose an option on the left to review your order and continue.";
                }

                if (IsCurrentPlan(_plan))
                {
                    return "You already have this plan. Choose a different option to continue checkout.";
                }

                return NormalizePlan(_plan) switch
                {
                    "essential" => "Best for smaller vendor markets that want the full Dorderex cloud toolkit at a starter capacity.",
                    "growth" => "Best for active vendor markets that want the same Dorderex cloud toolkit with higher vendor and product limits.",
                    "marketplace" => "Best for established vendor markets that want the same Dorderex cloud toolkit with the largest online capacity.",
                    "local-marketplace-sync" => "Best for local installs that need Sync, vendor portals, public pages, and vendor POS.",
                    "local" or "license-local-basic" => "Best for a one-time Windows local install with offline POS, inventory, barcode workflows, and local database control.",
                    "license-local-vendor-market" => "Best for vendor-focused local operations, including offline POS, inventory, barcode workflows, vendor management, and market operations.",
                    "updates" => "Adds 12 months of updates, fixes, improvements, and new Dorderex Local releases.",
                    "vendor-website-starter" => "Adds a dedicated vendor website with a shareable address, profile, photos, social links, and contact options.",
                    "vendor-website-pro" => "Online store checkout is coming soon and is not available for purchase yet.",
                    _ => "Review the selection, then continue to secure payment.",
                };
            }
        }



        /// <summary>
        /// The order matters: billing state and vendor context load before the query is read,
        /// because mode detection and defaulting both depend on `_currentPlan`, `_hasLocalLicense`
        /// and `_vendorId`.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            var absoluteUri = Nav.ToAbsoluteUri(Nav.Uri);

            // Local app mode leaves this page with a full reload before any database read or query
            // parsing takes place.
            if (AppMode.IsLocal)
            {
                Nav.NavigateTo("/owner/dashboard", forceLoad: true);
                return;
            }

            // The public styling applies when the host contains the public site name, or on
            // localhost when the query carries `public=1`.
            IsPublicOwnerContext =
                absoluteUri.Host.Contains("publicsite.example", StringComparison.OrdinalIgnoreCase)
                || (absoluteUri.Host.Contains("localhost", StringComparison.OrdinalIgnoreCase)
                    && absoluteUri.Query.Contains("public=1", StringComparison.OrdinalIgnoreCase));

            // Current plan loads first because the vendor loader only fills `_currentPlan` and
            // `_currentPlanLabel` when this step left them null.
            await LoadCurrentPlanAsync();
            await LoadVendorCheckoutContextAsync();

            var qs = QueryHelpers.ParseQuery(absoluteUri.Query);

            // A rejected `returnUrl` is ignored silently and `_returnUrl` keeps its default.
            if (qs.TryGetValue("returnUrl", out var returnUrlValue))
            {
                var candidateReturnUrl = returnUrlValue.ToString();

                if (IsSafeAppRelative(candidateReturnUrl))
                {
                    _returnUrl = candidateReturnUrl;
                }
            }

            // An unrecognised plan value is dropped, leaving `_plan` null so the mode defaults
            // below pick one.
            if (qs.TryGetValue("plan", out var planValue))
            {
                var normalizedPlan = NormalizePlan(planValue.ToString());

                if (IsCheckoutPlan(normalizedPlan))
                {
                    _plan = normalizedPlan;
                }
            }
            // Vendor mode comes either from a requested vendor website plan or from a linked,
            // website-allowed vendor whose user holds neither the Admin nor the Manager role.
            _vendorCheckoutMode = IsVendorWebsitePlan(_plan) || (_vendorId.HasValue && _isVendorOnlyUser);
            var localOnlyResult = await DetectLocalOnlyModeAsync();
            // A local-only plan in the query forces local-only mode even without a license. For
            // example, `?plan=updates` with no license sets the mode, and the branch below then
            // replaces the selection with `license-local-basic`.
            _localOnlyMode = localOnlyResult || IsLocalOnlyPlan(_plan);
            // Vendor mode overrides local-only mode, so a vendor never sees local cards.
            if (_vendorCheckoutMode)
            {
                _localOnlyMode = false;

                // Any missing, non-vendor or disallowed selection becomes the starter website;
                // `vendor-website-pro` is never allowed, so it is always replaced. When
                // `_vendorId` is null the starter is still disallowed, and `StartCheckout` refuses
                // it.
                if (string.IsNullOrWhiteSpace(_plan) || !IsVendorWebsitePlan(_plan) || !IsAllowedCheckoutPlan(_plan))
                {
                    _plan = "vendor-website-starter";
                }
            }
            else
            if (_localOnlyMode)
            {
                // Without a license, the first purchase is always Local Basic, whatever the query
                // asked for.
                if (!_hasLocalLicense)
                {
                    _plan = "license-local-basic";
                }
                else if (string.IsNullOrWhiteSpace(_plan) || !IsLocalOnlyPlan(_plan) || NormalizePlan(_plan) is "local" or "license-local-basic" or "license-local-vendor-market")
                {
                    // With a license held, a one-time or non-local selection becomes Sync, or
                    // Updates if Sync is already current. If both are current it still falls back
                    // to Sync, which `IsAllowedCheckoutPlan` then rejects.
                    _plan = FirstNonCurrentPlan(new[]
                    {
                        "local-marketplace-sync",
                        "updates",
                    }) ?? "local-marketplace-sync";
                }
            }
            else if (string.IsNullOrWhiteSpace(_plan) || !IsAllowedCheckoutPlan(_plan))
            {
                // Picks the first tier not already owned. For example, a workspace on `essential`
                // with no valid query plan gets `growth`; if all three tiers are disallowed it
                // falls back to `essential`.
                _plan = FirstNonCurrentPlan(new[]
                {
                    "essential",
                    "growth",
                    "marketplace",
                }) ?? "essential";
            }

            // No selection message is shown for an owned plan; the summary properties explain that
            // case instead.
            _selectionMessage = IsCurrentPlan(_plan)
                ? null
                : BuildSelectionMessage(_plan);
            _error = null;
        }

        /// <summary>
        /// Fills `_currentPlan`, `_currentPlanLabel` and `_hasLocalLicense` from the user's
        /// workspace billing row; an anonymous user or missing rows leave all three unset.
        /// </summary>
        private async Task LoadCurrentPlanAsync()
        {
            try
            {
                var authState = await AuthStateProvider.GetAuthenticationStateAsync();
                var userId = authState.User.FindFirstValue(ClaimTypes.NameIdentifier);

                if (string.IsNullOrWhiteSpace(userId))
                {
                    return;
                }

                await using var db = await DbFactory!.CreateDbContextAsync();

                var data = await db.Users
                    .AsNoTracking()
                    .Where(x => x.Id == userId)
                    .Join(db.Workspaces.AsNoTracking(), user => user.WorkspaceId, ws => ws.Id, (user, ws) => new { user.WorkspaceId, ws.SelectedPlan })
                    .FirstOrDefaultAsync();

                // `Guid.Empty` is treated the same as no workspace.
                if (data is null || data.WorkspaceId == Guid.Empty)
                {
                    return;
                }

                // Reads the first billing row for the workspace, untracked, since the page only
                // reads it.
                var wb = await db.Set<Dorderex.Data.Entities.WorkspaceBilling>()
                    .AsNoTracking()
                    .FirstOrDefaultAsync(x => x.WorkspaceId == data.WorkspaceId);

                if (wb is null)
                {
                    return;
                }

                var now = DateTime.UtcNow;
                // A subscription counts as live only if `MonthlyPlan` is set and at least one of
                // the paid-through, grace or trial end times is still in the future.
                var isSubscription = !string.IsNullOrWhiteSpace(wb.MonthlyPlan) &&
                    ((wb.PaidThruUtc.HasValue && wb.PaidThruUtc.Value > now) ||
                     (wb.GraceUntilUtc.HasValue && wb.GraceUntilUtc.Value > now) ||
                     (wb.TrialEndsUtc.HasValue && wb.TrialEndsUtc.Value > now));

                _hasLocalLicense = wb.HasLocalLicense;
                var isUpdates = wb.HasLicenseUpdates && wb.UpdatesUntilUtc.HasValue && wb.UpdatesUntilUtc.Value > now;
                var isSync = wb.HasCloudSync && wb.CloudSyncPaidThruUtc.HasValue && wb.CloudSyncPaidThruUtc.Value > now;

                // Precedence is subscription, then Sync, then Updates, then the bare license. For
                // example, a licensed workspace with paid Sync reports `local-marketplace-sync`,
                // not `local`.
                if (isSubscription)
                {
                    // Normalized so that legacy stored names such as `pro` compare equal to
                    // `growth`.
                    _currentPlan = NormalizePlan(wb.MonthlyPlan);
                }
                else if (isSync)
                {
                    _currentPlan = "local-marketplace-sync";
                }
                else if (isUpdates)
                {
                    _currentPlan = "updates";
                }
                else if (wb.HasLocalLicense)
                {
                    _currentPlan = "local";
                }
                else
                {
                    _currentPlan = null;
                }

                // The label stays null when the current key has no `PlanInfo` entry.
                _currentPlanLabel = !string.IsNullOrWhiteSpace(_currentPlan) && PlanInfo.TryGetValue(_currentPlan, out var current)
                    ? current.Name
                    : null;
            }
            catch
            {
                // Any failure in the lookup resets all three fields, so the page behaves as if
                // nothing is owned.
                _currentPlan = null;
                _currentPlanLabel = null;
                _hasLocalLicense = false;
            }
        }

        /// <summary>
        /// Works out `_isVendorOnlyUser`, `_vendorId` and `_vendorWebsiteAllowed`, and may mark a
        /// paid vendor website as the current plan.
        /// </summary>
        private async Task LoadVendorCheckoutContextAsync()
        {
            try
            {
                var authState = await AuthStateProvider.GetAuthenticationStateAsync();
                var userId = authState.User.FindFirstValue(ClaimTypes.NameIdentifier);

                // Computed before the user id check, so it is set even when the principal has no
                // `NameIdentifier` claim.
                _isVendorOnlyUser =
                    (authState.User.Identity?.IsAuthenticated ?? false)
                    && !authState.User.IsInRole("Admin")
                    && !authState.User.IsInRole("Manager");

                if (string.IsNullOrWhiteSpace(userId))
                {
                    return;
                }

                await using var db = await DbFactory!.CreateDbContextAsync();

                var user = await db.Users
                    .AsNoTracking()
                    .Where(x => x.Id == userId)
                    .Select(x => x.Email)
                    .FirstOrDefaultAsync();

                // Matches an active vendor either by user id or by the user's email, trimmed and
                // compared case-insensitively; when several match, the first by `DisplayName`
                // wins.
                var vendor = await db.Vendors
                    .AsNoTracking()
                    .Where(x =>
                        x.IsActive
                        && (
                            x.UserId == userId
                            || (
                                !string.IsNullOrWhiteSpace(user)
                                && x.Email != null
                                && x.Email.ToLower() == user!.Trim().ToLower()
                            )
                        ))
                    .OrderBy(x => x.DisplayName)
                    .Select(x => new
                    {
                        x.Id,
                        x.VendorWebsiteAllowed,
                        x.VendorWebsiteEnabled,
                        x.VendorWebsitePaidThruUtc,
                    })
                    .FirstOrDefaultAsync();

                if (vendor is not null)
                {
                    _vendorId = vendor.Id;

                    // A vendor that is not allowed a website loses its id here, so both website
                    // plans become disallowed and vendor mode cannot come from the vendor-only
                    // path.
                    if (!vendor.VendorWebsiteAllowed)
                    {
                        _vendorWebsiteAllowed = false;
                        _vendorId = null;
                    }
                    else
                    {
                        _vendorWebsiteAllowed = true;

                        // A paid, enabled website counts as current only when the billing lookup
                        // found no other current plan.
                        if (vendor.VendorWebsiteEnabled
                            && vendor.VendorWebsitePaidThruUtc.HasValue
                            && vendor.VendorWebsitePaidThruUtc.Value > DateTime.UtcNow
                            && _currentPlan is null)
                        {
                            _currentPlan = "vendor-website-starter";
                        }

                        // The label is checked on its own, so an empty label can take the website
                        // name even when `_currentPlan` was set earlier.
                        if (_currentPlanLabel is null
                            && vendor.VendorWebsiteEnabled
                            && vendor.VendorWebsitePaidThruUtc.HasValue
                            && vendor.VendorWebsitePaidThruUtc.Value > DateTime.UtcNow)
                        {
                            _currentPlanLabel = PlanInfo["vendor-website-starter"].Name;
                        }
                    }
                }
            }
            catch
            {
                // On failure, vendor plans become unavailable but the error text does not claim
                // the owner refused them.
                _vendorId = null;
                _vendorWebsiteAllowed = true;
            }
        }

        /// <summary>
        /// Returns true only for a workspace that holds a local license with no future
        /// paid-through, grace or trial time. Unlike `LoadCurrentPlanAsync`, it does not require
        /// `MonthlyPlan` to be set, and it reads the same rows again with its own context.
        /// </summary>
        private async Task<bool> DetectLocalOnlyModeAsync()
        {
            try
            {
                var authState = await AuthStateProvider.GetAuthenticationStateAsync();

                if (!(authState.User?.Identity?.IsAuthenticated ?? false))
                {
                    return false;
                }

                var userId = authState.User.FindFirstValue(ClaimTypes.NameIdentifier);

                if (string.IsNullOrWhiteSpace(userId))
                {
                    return false;
                }

                await using var db = await DbFactory!.CreateDbContextAsync();

                var data = await db.Users
                    .AsNoTracking()
                    .Where(x => x.Id == userId)
                    .Select(x => new { x.Id, x.WorkspaceId })
                    .FirstOrDefaultAsync();

                if (data is null || data.WorkspaceId == Guid.Empty)
                {
                    return false;
                }

                var wb = await db.Set<Dorderex.Data.Entities.WorkspaceBilling>()
                    .AsNoTracking()
                    .FirstOrDefaultAsync(x => x.WorkspaceId == data.WorkspaceId);

                if (wb is null)
                {
                    return false;
                }

                var now = DateTime.UtcNow;
                var isActiveSubscription =
                    (wb.PaidThruUtc.HasValue && wb.PaidThruUtc.Value > now) ||
                    (wb.GraceUntilUtc.HasValue && wb.GraceUntilUtc.Value > now) ||
                    (wb.TrialEndsUtc.HasValue && wb.TrialEndsUtc.Value > now);

                return wb.HasLocalLicense && !isActiveSubscription;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Shows a fixed error, clears the selection message and releases `_busy`; the `plan`
        /// argument does not affect the result.
        /// </summary>
        private void OnComingSoonClicked(string plan)
        {
            _error = "Sync is available from the local add-ons checkout.";
            _selectionMessage = null;
            _busy = false;
            StateHasChanged();
        }

        /// <summary>
        /// Renders one selectable card for a plan key; it renders nothing in local-only mode for
        /// non-local plans or for keys with no `PlanInfo` entry.
        /// </summary>
        RenderFragment PlanCard(string plan) => builder =>
        {
            var normalized = NormalizePlan(plan);

            if (_localOnlyMode && !IsLocalOnlyPlan(normalized))
            {
                return;
            }

            if (!PlanInfo.TryGetValue(normalized, out var info))
            {
                return;
            }

            var isSelected = string.Equals(_plan, normalized, StringComparison.OrdinalIgnoreCase);
            var isCurrent = IsCurrentPlan(normalized);
            // Only the `local` card gets the "Owned" treatment, because `_hasLocalLicense` can be
            // true while `_currentPlan` is an add-on such as Sync.
            var ownsLocalPurchase = normalized == "local" && _hasLocalLicense;
            // A card is disabled when it is already owned, is the owned local license, or fails
            // the same allow rule that `StartCheckout` applies.
            var isDisabled = isCurrent || ownsLocalPurchase || !IsAllowedCheckoutPlan(normalized);

            // Sequence numbers come from a counter that restarts at zero for each card.
            var i = 0;

            builder.OpenElement(i++, "button");
            builder.AddAttribute(i++, "type", "button");
            builder.AddAttribute(i++, "class", $"st-checkout-option {(isSelected ? "selected" : "")} {(isDisabled ? "disabled" : "")} {(isCurrent ? "current" : "")}");
            builder.AddAttribute(i++, "disabled", isDisabled);

            // Disabled cards get no click handler, so `SelectPlan` is reached only for allowed
            // plans.
            if (!isDisabled)
            {
                builder.AddAttribute(i++, "onclick", EventCallback.Factory.Create(this, () => SelectPlan(normalized)));
            }

            builder.OpenElement(i++, "div");
            builder.AddAttribute(i++, "class", "st-checkout-option-top");

            builder.OpenElement(i++, "div");
            builder.AddAttribute(i++, "class", "st-checkout-option-name");
            builder.AddContent(i++, info.Name);
            builder.CloseElement();

            if (isCurrent || ownsLocalPurchase)
            {
                builder.OpenElement(i++, "span");
                builder.AddAttribute(i++, "class", "st-checkout-current-pill");
                // Shows "Owned" when the local license is held but is not the current plan;
                // otherwise shows "Current plan".
                builder.AddContent(i++, ownsLocalPurchase && !isCurrent ? "Owned" : "Current plan");
                builder.CloseElement();
            }

            builder.CloseElement();

            builder.OpenElement(i++, "div");
            builder.AddAttribute(i++, "class", "st-checkout-option-price");
            builder.AddContent(i++, info.Price);
            builder.CloseElement();

            builder.OpenElement(i++, "div");
            builder.AddAttribute(i++, "class", "st-checkout-option-sub");
            builder.AddContent(i++, info.Sub);
            builder.CloseElement();

            builder.OpenElement(i++, "div");
            builder.AddAttribute(i++, "class", "st-checkout-tags");

            foreach (var tag in info.Tags ?? Array.Empty<string>())
            {
                // A "Coming soon" tag always gets the warning style; every other tag is
                // highlighted only on the selected card.
                var tagClass = tag.Contains("Coming soon", StringComparison.OrdinalIgnoreCase)
                    ? "st-checkout-tag warn"
                    : $"st-checkout-tag {(isSelected ? "good" : "")}";

                builder.OpenElement(i++, "span");
                builder.AddAttribute(i++, "class", tagClass);
                builder.AddContent(i++, tag);
                builder.CloseElement();
            }

            builder.CloseElement();

            builder.CloseElement();
        };

        /// <summary>
        /// Describes a tier change only between the three cloud tiers, ranked 1 to 3. For example,
        /// current `growth` (2) with target `marketplace` (3) gives an upgrade message naming both
        /// labels; any other pair gives null.
        /// </summary>
        private string? ChangePlanMessage
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_currentPlan) || string.IsNullOrWhiteSpace(_plan))
                {
                    return null;
                }

                var current = NormalizePlan(_currentPlan);
                var target = NormalizePlan(_plan);

                if (current == target)
                {
                    return "This is your current plan.";
                }

                var tiers = new Dictionary<string, int>
                {
                    ["essential"] = 1,
                    ["growth"] = 2,
                    ["marketplace"] = 3,
                };

                if (!tiers.ContainsKey(current) || !tiers.ContainsKey(target))
                {
                    return null;
                }

                if (tiers[target] > tiers[current])
                {
                    return $"You will be upgrading from {_currentPlanLabel} to {PlanLabel}.";
                }

                if (tiers[target] < tiers[current])
                {
                    return $"You will be downgrading from {_currentPlanLabel} to {PlanLabel}.";
                }

                return null;
            }
        }

        /// <summary>
        /// Trims, lowercases and turns underscores into hyphens, then maps aliases to canonical
        /// keys. For example, " Vendor_Online_Store " becomes `vendor-online-store` and then
        /// `vendor-website-pro`. Null or blank input gives an empty string, and unknown values pass
        /// through in their cleaned form.
        /// </summary>
        private static string NormalizePlan(string? plan)
        {
            var value = (plan ?? "").Trim().ToLowerInvariant();

            if (string.IsNullOrWhiteSpace(value))
            {
                return "";
            }

            value = value.Replace("_", "-");

            return value switch
            {
                "starter" => "essential",
                "pro" => "growth",
                "business" => "marketplace",
                "license-local" => "license-local-basic",
                "local-license" => "license-local-basic",
                "license-local-basic" => "license-local-basic",
                "license" => "local",
                "license-local-vendor-market" => "license-local-vendor-market",
                "local-vendor-market" => "license-local-vendor-market",
                "vendor-website" => "vendor-website-starter",
                "vendor-website-basic" => "vendor-website-starter",
                "vendor-website-starter" => "vendor-website-starter",
                "vendor-online-store-starter" => "vendor-website-starter",
                "vendor-store-starter" => "vendor-website-starter",
                "vendor-online-store" => "vendor-website-pro",
                "vendor-website-pro" => "vendor-website-pro",
                "vendor-online-store-pro" => "vendor-website-pro",
                "vendor-website-plus" => "vendor-website-pro",
                "vendor-store-pro" => "vendor-website-pro",
                "marketplace-connection" => "local-marketplace-sync",
                "local-marketplace-connection" => "local-marketplace-sync",
                "local-plus-marketplace" => "local-marketplace-sync",
                "local plus marketplace" => "local-marketplace-sync",
                "license-updates" => "updates",
                "addon-updates" => "updates",
                "update-license" => "updates",
                _ => value
            };
        }

        /// <summary>
        /// The set of keys this page recognizes as purchasable; `OnInitializedAsync` ignores a
        /// query plan outside it.
        /// </summary>
        private static bool IsCheckoutPlan(string? plan)
        {
            var normalized = NormalizePlan(plan);

            return normalized is "essential" or "growth" or "marketplace" or "local" or "license-local-basic" or "license-local-vendor-market" or "local-marketplace-sync" or "vendor-website-starter" or "updates" or "vendor-website-pro";
        }

        /// <summary>
        /// Rules are applied in order: owned plans are refused, unknown keys are refused, and the
        /// coming-soon store is refused. Website plans depend only on `_vendorId`, vendor mode
        /// refuses everything else, and local-only mode allows only licenses before one is held and
        /// only add-ons after. Otherwise only the cloud tiers pass.
        /// </summary>
        private bool IsAllowedCheckoutPlan(string? plan)
        {
            if (IsCurrentPlan(NormalizePlan(plan)))
            {
                return false;
            }
            var normalized = NormalizePlan(plan);

            if (!IsCheckoutPlan(normalized))
            {
                return false;
            }

            if (normalized == "vendor-website-pro")
            {
                return false;
            }

            // Website plans pass whenever a vendor id exists, even outside vendor mode.
            if (IsVendorWebsitePlan(normalized))
            {
                return _vendorId.HasValue;
            }

            if (_vendorCheckoutMode)
            {
                return false;
            }

            // Example: with a license held, `updates` passes but `license-local-vendor-market`
            // fails; with no license held, the opposite is true.
            if (_localOnlyMode)
            {
                if (!_hasLocalLicense)
                {
                    return normalized is "local" or "license-local-basic" or "license-local-vendor-market";
                }

                if (normalized is "local" or "license-local-basic" or "license-local-vendor-market")
                {
                    return false;
                }

                return IsLocalOnlyPlan(normalized);
            }

            return normalized is "essential" or "growth" or "marketplace";
        }

        private static bool IsVendorWebsitePlan(string? plan)
        {
            var normalized = NormalizePlan(plan);

            return normalized is "vendor-website-starter" or "vendor-website-pro";
        }

        private static bool IsLocalOnlyPlan(string? plan)
        {
            var normalized = NormalizePlan(plan);

            return normalized is "local" or "license-local-basic" or "license-local-vendor-market" or "updates" or "local-marketplace-sync";
        }

        /// <summary>
        /// Returns false whenever nothing is owned, so an empty selection never counts as current.
        /// </summary>
        private bool IsCurrentPlan(string? plan)
        {
            var normalized = NormalizePlan(plan);

            return !string.IsNullOrWhiteSpace(_currentPlan)
                && string.Equals(_currentPlan, normalized, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the first candidate that passes `IsAllowedCheckoutPlan`, not merely the first
        /// one that is not owned; returns null when none pass.
        /// </summary>
        private string? FirstNonCurrentPlan(IEnumerable<string> plans)
        {
            foreach (var plan in plans)
            {
                if (IsAllowedCheckoutPlan(plan))
                {
                    return plan;
                }
            }

            return null;
        }

        private static bool IsSafeAppRelative(string? candidate)
        {
            return !string.IsNullOrWhiteSpace(candidate)
                && candidate.StartsWith("/", StringComparison.OrdinalIgnoreCase)
                && !candidate.StartsWith("//", StringComparison.OrdinalIgnoreCase)
                && !candidate.StartsWith("/\\", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Re-checks the owned and local-only rules before changing the selection; vendor and tier
        /// rules rely on `PlanCard` leaving disallowed cards without a click handler.
        /// </summary>
        private void SelectPlan(string plan)
        {
            var normalized = NormalizePlan(plan);

            if (IsCurrentPlan(normalized))
            {
                return;
            }

            if (_localOnlyMode && !IsLocalOnlyPlan(normalized))
            {
                return;
            }

            if (_localOnlyMode && !_hasLocalLicense && !IsOneTimePlan(normalized))
            {
                return;
            }

            // With a license held, the `local` key cannot be chosen again.
            if (_localOnlyMode && _hasLocalLicense && normalized == "local")
            {
                return;
            }

            _plan = normalized;
            _selectionMessage = BuildSelectionMessage(_plan);
            _error = null;
            _busy = false;
            StateHasChanged();
        }

        /// <summary>
        /// Refuses to proceed while busy, for an owned plan, or for a disallowed plan, setting an
        /// error each time; otherwise it marks the page busy and does a full-page navigation.
        /// </summary>
        private Task StartCheckout()
        {
            if (_busy)
            {
                return Task.CompletedTask;
            }

            var selectedPlan = NormalizePlan(_plan);

            if (IsCurrentPlan(selectedPlan))
            {
                _error = "You already have this plan. Choose a different option to continue.";
                _selectionMessage = null;
                return Task.CompletedTask;
            }

            if (!IsAllowedCheckoutPlan(selectedPlan))
            {
                // The wording depends on the mode: vendor mode states whether the owner allowed
                // websites at all, and local-only mode separates a first license purchase from
                // add-ons.
                _error = _vendorCheckoutMode
                    ? (_vendorWebsiteAllowed
                        ? "Please select a vendor upgrade to continue."
                        : "This market owner has not allowed a dedicated vendor website for this vendor account yet.")
                    : (_localOnlyMode
                        ? (IsInitialLocalCheckout
                            ? "Please purchase Local first. Sync and Updates can be added after Local is active."
                            : "Please select a local add-on to continue.")
                        : "Please select a different plan to continue.");
                _selectionMessage = null;
                return Task.CompletedTask;
            }

            _busy = true;
            _error = null;

            // The normalized plan is sent, so aliases never reach the endpoint; `AddQueryString`
            // URL-encodes both values.
            var qs = new Dictionary<string, string?>
            {
                ["plan"] = selectedPlan,
                ["returnUrl"] = _returnUrl
            };

            var url = QueryHelpers.AddQueryString("/billing/start-checkout", qs);

            Nav.NavigateTo(url, forceLoad: true);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns null for an empty or unknown plan, which hides the selection message.
        /// </summary>
        private static string? BuildSelectionMessage(string? plan)
        {
            return NormalizePlan(plan) switch
            {
                "essential" => "Essential is selected at $79/month with the full Dorderex cloud toolkit, up to 10 vendors, 1,000 total products, 100 products per vendor, and 3 users.",
                "growth" => "Growth is selected at $129/month with the full Dorderex cloud toolkit, up to 25 vendors, 5,000 total products, 200 products per vendor, 10 users, and a monthly plan.",
                "marketplace" => "Marketplace is selected at $299/month with the full Dorderex cloud toolkit, up to 250 vendors, 75,000 total products, 300 products per vendor, 50 users, and Vendor POS.",
                "local-marketplace-sync" => "Sync is selected at $199/month. Best for connecting a local install to Sync, vendor portals, public pages, and vendor POS.",
                "local" or "license-local-basic" => "Local Basic is selected at $999 one-time. This is for offline POS, local inventory, sales tracking, barcode workflows, and local database control.",
                "license-local-vendor-market" => "Local Vendor Market is selected at $1,199 one-time. This is for vendor-focused local operations with offline POS, inventory, barcode workflows, vendor management, and market operations.",
                "updates" => "Yearly Updates is selected at $199/year. This keeps your local install current with updates, fixes, improvements, and new Dorderex Local releases.",
                "vendor-website-starter" => "Vendor Website is selected at $15/month. This adds a dedicated vendor website with a shareable address, profile, photos, social links, and contact options.",
                "vendor-website-pro" => "Vendor Online Store is coming soon and is not available for purchase yet.",
                _ => null
            };
        }
    }
}
