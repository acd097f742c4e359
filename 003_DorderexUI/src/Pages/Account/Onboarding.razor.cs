/*
 * Renders the owner setup checklist, showing store settings, first product and an optional test
 * sale as progress and step cards. OnInitializedAsync first checks that the signed-in user is an
 * Admin or Manager, then asks SetupStatusService to refresh and copies its flags into private
 * fields through ApplyFromService. If setup is already complete, it redirects to the dashboard.
 * BuildRenderTree reads only those fields, and the service's Changed event re-runs
 * ApplyFromService on the renderer thread so the page follows later status changes. Dispose
 * removes that event handler.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Dorderex.UI.Layout.Owner;
using Dorderex.App.Services;

namespace Dorderex.UI.Pages.Account
{
    /// <summary>
    /// Two routes reach this component, and it requires an authenticated user. The nested attribute
    /// declared at the bottom of the class sets interactive server rendering, so the Changed event
    /// subscription and StateHasChanged work over a live circuit.
    /// </summary>
    [Authorize]
    [Layout(typeof(OwnerPortalLayout))]
    [Route("/onboarding")]
    [Route("/owner/onboarding")]
    [Onboarding.InteractiveServerRenderMode]
    public class Onboarding : ComponentBase, IDisposable
    {
        // Scoped CSS marker shared with the component's isolated stylesheet.
        private const string Scope = "b-7bj0kqgift";

        /// <summary>
        /// Used only to redirect to the dashboard once the service reports setup complete.
        /// </summary>
        [Inject] private NavigationManager Nav { get; set; } = default!;
        /// <summary>
        /// Read once in OnInitializedAsync to decide _canManage.
        /// </summary>
        [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; } = default!;
        /// <summary>
        /// This is the single source of the step flags. The component subscribes to its Changed
        /// event and must unsubscribe in Dispose.
        /// </summary>
        [Inject] private SetupStatusService SetupStatus { get; set; } = default!;

        /// <summary>
        /// Starts true so the first render, which happens before the awaited auth and status calls
        /// finish, shows the loading overlay. Every exit path of OnInitializedAsync sets it to
        /// false, and OnSetupStatusChanged ignores events while it is still true.
        /// </summary>
        private bool _loading = true;
        /// <summary>
        /// Stays false until the role check passes. Because BuildRenderTree tests it before
        /// _loadError, a non-manager never sees the setup content or any load error.
        /// </summary>
        private bool _canManage;

        private bool _settingsComplete;
        private bool _hasProducts;
        private bool _hasFirstSale;
        /// <summary>
        /// Copied from the service's IsSetupComplete rather than computed from the other flags.
        /// When true during the initial load it triggers the dashboard redirect, and afterwards it
        /// shows the ready panel and pill.
        /// </summary>
        private bool _setupComplete;

        /// <summary>
        /// Only ever 0, 50 or 100. It is set in ApplyFromService from the number of required steps
        /// done.
        /// </summary>
        private int _progressPercent;
        /// <summary>
        /// Matches the zero-steps note in ApplyFromService, so the text is consistent before any
        /// status has been applied.
        /// </summary>
        private string _progressNote = "Start with store, tax, and receipt settings.";
        /// <summary>
        /// Mirrors _settingsComplete. It decides whether the product step is locked or shows its
        /// link.
        /// </summary>
        private bool _canOpenStep2;
        /// <summary>
        /// Set only when RefreshSetupAsync throws something other than a NavigationException. Any
        /// non-blank value switches the page to the error panel.
        /// </summary>
        private string? _loadError;

        /// <summary>
        /// The branches are tested in priority order: loading, then access, then load error, then
        /// the setup view. Each branch sits in its own region so that its inner sequence numbers
        /// restart at 0 without clashing with those of the outer tree.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Get Started | Dorderex")));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "st-owner-page");
            // The name-only overload adds Scope as a valueless attribute. That marker is what lets
            // the isolated stylesheet rules match this element, and the same marker is written
            // literally into every markup string below.
            builder.AddAttribute(5, Scope);

            if (_loading)
            {
                builder.OpenRegion(6);
                RenderLoading(builder);
                builder.CloseRegion();
            }
            else if (!_canManage)
            {
                builder.OpenRegion(7);
                RenderAccessRequired(builder);
                builder.CloseRegion();
            }
            else if (!string.IsNullOrWhiteSpace(_loadError))
            {
                builder.OpenRegion(8);
                RenderLoadError(builder);
                builder.CloseRegion();
            }
            else
            {
                builder.OpenRegion(9);
                RenderSetup(builder);
                builder.CloseRegion();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Static markup that depends on no state, so it can be written as one raw markup block.
        /// </summary>
        private static void RenderLoading(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0,
                "<div class=\"st-owner-loading-overlay\" role=\"status\" aria-live=\"polite\" aria-busy=\"true\" b-7bj0kqgift>" +
                "<div class=\"st-owner-loading-card\" b-7bj0kqgift>" +
                "<div class=\"st-owner-loading-spinner\" b-7bj0kqgift></div>\r\n" +
                "<div class=\"st-owner-loading-title\" b-7bj0kqgift>Loading setup status…</div>\r\n" +
                "<div class=\"st-owner-loading-sub\" b-7bj0kqgift>\r\nDorderex is checking your store settings, products, and setup progress.\r\n</div>" +
                "</div></div>");
        }

        /// <summary>
        /// Shown for any user who fails the role check in OnInitializedAsync, including an
        /// unauthenticated one.
        /// </summary>
        private static void RenderAccessRequired(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0,
                "<section class=\"st-owner-panel st-owner-panel-warning\" b-7bj0kqgift>" +
                "<div class=\"st-owner-card-row\" b-7bj0kqgift>" +
                "<span class=\"st-owner-icon st-owner-icon-warning\" b-7bj0kqgift><i class=\"bi bi-exclamation-triangle\" b-7bj0kqgift></i></span>\r\n\r\n" +
                "<div b-7bj0kqgift><h1 class=\"st-owner-alert-title\" b-7bj0kqgift>Setup access required</h1>\r\n" +
                "<p class=\"st-owner-alert-text\" b-7bj0kqgift>\r\nOnly Admin or Manager accounts can complete setup.\r\n</p></div>" +
                "</div></section>");
        }

        /// <summary>
        /// Built with elements rather than one markup string so that _loadError, which includes an
        /// exception message, goes through AddContent and is written as encoded text instead of raw
        /// HTML.
        /// </summary>
        private void RenderLoadError(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "st-owner-panel st-owner-panel-warning");
            builder.AddAttribute(2, Scope);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "st-owner-card-row");
            builder.AddAttribute(5, Scope);
            builder.AddMarkupContent(6,
                "<span class=\"st-owner-icon st-owner-icon-warning\" b-7bj0kqgift><i class=\"bi bi-exclamation-triangle\" b-7bj0kqgift></i></span>\r\n\r\n");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, Scope);
            builder.AddMarkupContent(9, "<h1 class=\"st-owner-alert-title\" b-7bj0kqgift>Unable to load setup progress</h1>\r\n");

            builder.OpenElement(10, "p");
            builder.AddAttribute(11, "class", "st-owner-alert-text");
            builder.AddAttribute(12, Scope);
            builder.AddContent(13, _loadError);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Shows the progress panel, three metric cards, the step checklist and, when
        /// _setupComplete is true, a ready panel. That panel is normally seen only when the status
        /// turns complete through the Changed event, because the initial load redirects instead.
        /// </summary>
        private void RenderSetup(RenderTreeBuilder builder)
        {
            builder.OpenRegion(0);
            RenderProgressPanel(builder);
            builder.CloseRegion();

            builder.OpenElement(1, "section");
            builder.AddAttribute(2, "class", "st-owner-grid-3");
            builder.AddAttribute(3, Scope);
            // The sequence numbers 4, 5 and 6 become the region numbers inside RenderMetric. This
            // keeps the three calls distinct even though each one uses the same inner sequences
            // 0–14.
            RenderMetric(builder, 4, "Core Settings",
                _settingsComplete ? "Configured" : "Needs attention",
                "Store info, tax setup, and receipt text.");
            RenderMetric(builder, 5, "Inventory",
                _hasProducts ? "Added" : "Missing",
                "Add at least one item before using checkout.");
            RenderMetric(builder, 6, "Recommended Check",
                _hasFirstSale ? "Complete" : "Not run",
                "Optional, but useful for verifying totals and receipts.");
            builder.CloseElement();

            builder.OpenRegion(7);
            RenderChecklist(builder);
            builder.CloseRegion();

            if (_setupComplete)
            {
                builder.AddMarkupContent(8,
                    "<section class=\"st-owner-panel st-owner-panel-accent\" b-7bj0kqgift>" +
                    "<div class=\"st-owner-page-head\" b-7bj0kqgift>" +
                    "<div b-7bj0kqgift><h2 class=\"st-owner-panel-title\" b-7bj0kqgift>You’re ready to go.</h2>\r\n" +
                    "<p class=\"st-owner-panel-sub\" b-7bj0kqgift>\r\nYour core setup is finished. You can head to the dashboard, manage products, or open POS when you’re ready.\r\n</p></div>\r\n\r\n" +
                    "<div class=\"st-owner-actions\" b-7bj0kqgift><a class=\"st-btn st-btn-primary\" href=\"/owner\" b-7bj0kqgift>Go to Dashboard</a>\r\n" +
                    "<a class=\"st-btn st-btn-outline\" href=\"/owner/pos\" b-7bj0kqgift>Open POS</a></div>" +
                    "</div></section>");
            }
        }

        /// <summary>
        /// Both the percentage text and the fill width come from _progressPercent. For example,
        /// with only settings done the label reads "50%" and the fill style is "width:50%;".
        /// </summary>
        private void RenderProgressPanel(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "st-owner-panel st-owner-panel-accent");
            builder.AddAttribute(2, Scope);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "st-owner-page-head");
            builder.AddAttribute(5, Scope);
            builder.AddMarkupContent(6,
                "<div b-7bj0kqgift><h1 class=\"st-owner-page-title\" b-7bj0kqgift>Finish setup and get ready to sell.</h1>\r\n" +
                "<p class=\"st-owner-page-sub\" b-7bj0kqgift>\r\nComplete your core setup in order. Start with store, tax, and receipt settings, then add your first product.\r\n</p></div>\r\n\r\n");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "st-owner-progress-card");
            builder.AddAttribute(9, Scope);

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "st-owner-progress-label");
            builder.AddAttribute(12, Scope);
            builder.AddMarkupContent(13, "<span b-7bj0kqgift>Setup Progress</span>\r\n");
            builder.OpenElement(14, "strong");
            builder.AddAttribute(15, Scope);
            builder.AddContent(16, _progressPercent);
            builder.AddContent(17, "%");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "st-owner-progress-bar");
            builder.AddAttribute(20, Scope);
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "st-owner-progress-fill");
            builder.AddAttribute(23, "style", $"width:{_progressPercent}%;");
            builder.AddAttribute(24, Scope);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "st-owner-progress-note");
            builder.AddAttribute(27, Scope);
            builder.AddContent(28, _progressNote);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The caller's sequence opens a region, so every call can reuse the fixed inner numbers
        /// 0–14. The label, value and description are added as text content, not markup.
        /// </summary>
        private static void RenderMetric(RenderTreeBuilder builder, int sequence, string label, string value, string description)
        {
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "article");
            builder.AddAttribute(1, "class", "st-owner-metric");
            builder.AddAttribute(2, Scope);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "st-owner-metric-label");
            builder.AddAttribute(5, Scope);
            builder.AddContent(6, label);
            builder.CloseElement();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "st-owner-metric-value");
            builder.AddAttribute(9, Scope);
            builder.AddContent(10, value);
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "st-owner-card-sub");
            builder.AddAttribute(13, Scope);
            builder.AddContent(14, description);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The ready pill appears only when the service reports setup complete. The three step
        /// cards are each wrapped in a region so that each step method can number its frames from
        /// 0.
        /// </summary>
        private void RenderChecklist(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "st-owner-panel");
            builder.AddAttribute(2, Scope);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "st-owner-panel-head");
            builder.AddAttribute(5, Scope);
            builder.AddMarkupContent(6,
                "<div b-7bj0kqgift><h2 class=\"st-owner-panel-title\" b-7bj0kqgift>Setup checklist</h2>\r\n" +
                "<p class=\"st-owner-panel-sub\" b-7bj0kqgift>\r\nComplete step 1 first. Step 2 unlocks after your core settings are finished.\r\n</p></div>");
            if (_setupComplete)
            {
                builder.AddMarkupContent(7,
                    "<span class=\"st-owner-ready-pill\" b-7bj0kqgift><i class=\"bi bi-check-circle\" b-7bj0kqgift></i>\r\nCore setup complete\r\n</span>");
            }
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "st-owner-grid-3");
            builder.AddAttribute(10, Scope);

            builder.OpenRegion(11);
            RenderSettingsStep(builder);
            builder.CloseRegion();

            builder.OpenRegion(12);
            RenderProductStep(builder);
            builder.CloseRegion();

            builder.OpenRegion(13);
            RenderTestSaleStep(builder);
            builder.CloseRegion();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The step number turns into a check mark and the card gains the "done" class once
        /// settings are complete. The link always goes to the settings page, and only its label
        /// changes.
        /// </summary>
        private void RenderSettingsStep(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "article");
            // When settings are incomplete, the class value ends with a trailing space, for
            // example "st-owner-step-card ".
            builder.AddAttribute(1, "class", "st-owner-step-card " + (_settingsComplete ? "done" : ""));
            builder.AddAttribute(2, Scope);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "st-owner-card-row");
            builder.AddAttribute(5, Scope);

            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "st-owner-step-number");
            builder.AddAttribute(8, Scope);
            builder.AddContent(9, _settingsComplete ? "✓" : "1");
            builder.CloseElement();

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "st-owner-card-row-content");
            builder.AddAttribute(12, Scope);
            builder.AddMarkupContent(13,
                "<div class=\"st-owner-step-title-row\" b-7bj0kqgift><div class=\"st-owner-card-title\" b-7bj0kqgift>Configure store, taxes, and receipts</div>\r\n" +
                "<span class=\"st-owner-step-badge required\" b-7bj0kqgift>Required</span></div>\r\n\r\n" +
                "<p class=\"st-owner-card-sub\" b-7bj0kqgift>\r\nSave your business details, tax setup, and receipt text so checkout is ready.\r\n</p>\r\n\r\n");

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "st-owner-step-status");
            builder.AddAttribute(16, Scope);
            builder.AddMarkupContent(17, "\r\nStatus: ");
            builder.OpenElement(18, "strong");
            builder.AddAttribute(19, Scope);
            builder.AddContent(20, _settingsComplete ? "Complete" : "Not completed yet");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "st-owner-step-actions");
            builder.AddAttribute(23, Scope);
            builder.OpenElement(24, "a");
            builder.AddAttribute(25, "class", "st-btn st-btn-primary");
            builder.AddAttribute(26, "href", "/owner/settings?from=start");
            builder.AddAttribute(27, Scope);
            builder.AddContent(28, _settingsComplete ? "Review Settings" : "Start Setup");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// The card is locked until settings are complete. While it is locked, both the status text
        /// and the link are replaced by static markup, with a "Locked" span in place of the link.
        /// </summary>
        private void RenderProductStep(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "article");
            // Both flags are joined with fixed spaces, so with no product and settings incomplete
            // the class becomes "st-owner-step-card  locked", with two spaces, which still parses
            // as two classes.
            builder.AddAttribute(1, "class", "st-owner-step-card " + (_hasProducts ? "done" : "") + " " + (!_canOpenStep2 ? "locked" : ""));
            builder.AddAttribute(2, Scope);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "st-owner-card-row");
            builder.AddAttribute(5, Scope);

            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "st-owner-step-number");
            builder.AddAttribute(8, Scope);
            builder.AddContent(9, _hasProducts ? "✓" : "2");
            builder.CloseElement();

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "st-owner-card-row-content");
            builder.AddAttribute(12, Scope);
            builder.AddMarkupContent(13,
                "<div class=\"st-owner-step-title-row\" b-7bj0kqgift><div class=\"st-owner-card-title\" b-7bj0kqgift>Add your first product</div>\r\n" +
                "<span class=\"st-owner-step-badge required\" b-7bj0kqgift>Required</span></div>\r\n\r\n" +
                "<p class=\"st-owner-card-sub\" b-7bj0kqgift>\r\nCreate at least one product so inventory and checkout are ready to use.\r\n</p>");

            // The locked message and the status line use different sequence numbers (14 versus
            // 15–21), so the diff treats them as separate frames when the lock state flips.
            if (!_canOpenStep2)
            {
                builder.AddMarkupContent(14,
                    "<div class=\"st-owner-step-status\" b-7bj0kqgift>\r\nFinish <strong b-7bj0kqgift>store, tax, and receipt setup</strong> first to unlock this step.\r\n</div>");
            }
            else
            {
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "st-owner-step-status");
                builder.AddAttribute(17, Scope);
                builder.AddMarkupContent(18, "\r\nStatus: ");
                builder.OpenElement(19, "strong");
                builder.AddAttribute(20, Scope);
                builder.AddContent(21, _hasProducts ? "Complete" : "Waiting for first product");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "st-owner-step-actions");
            builder.AddAttribute(24, Scope);
            if (_canOpenStep2)
            {
                builder.OpenElement(25, "a");
                builder.AddAttribute(26, "class", "st-btn st-btn-primary");
                builder.AddAttribute(27, "href", "/owner/products?from=start");
                builder.AddAttribute(28, Scope);
                builder.AddContent(29, _hasProducts ? "Manage Products" : "Add Product");
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(30, "<span class=\"st-btn st-btn-outline disabled\" b-7bj0kqgift>Locked</span>");
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// This step never locks, and its number stays "3" even when done. Only the "done" class
        /// and the status text reflect _hasFirstSale, and the link always opens POS.
        /// </summary>
        private void RenderTestSaleStep(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "article");
            builder.AddAttribute(1, "class", "st-owner-step-card optional " + (_hasFirstSale ? "done" : ""));
            builder.AddAttribute(2, Scope);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "st-owner-card-row");
            builder.AddAttribute(5, Scope);
            builder.AddMarkupContent(6, "<span class=\"st-owner-step-number\" b-7bj0kqgift>3</span>\r\n\r\n");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "st-owner-card-row-content");
            builder.AddAttribute(9, Scope);
            builder.AddMarkupContent(10,
                "<div class=\"st-owner-step-title-row\" b-7bj0kqgift><div class=\"st-owner-card-title\" b-7bj0kqgift>Run a test sale</div>\r\n" +
                "<span class=\"st-owner-step-badge optional\" b-7bj0kqgift>Recommended</span></div>\r\n\r\n" +
                "<p class=\"st-owner-card-sub\" b-7bj0kqgift>\r\nRing up a quick test transaction to confirm subtotal, tax, and receipt output look right.\r\n</p>\r\n\r\n");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "st-owner-step-status");
            builder.AddAttribute(13, Scope);
            builder.AddMarkupContent(14, "\r\nStatus: ");
            builder.OpenElement(15, "strong");
            builder.AddAttribute(16, Scope);
            builder.AddContent(17, _hasFirstSale ? "Completed" : "Recommended before launch");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(18,
                "<div class=\"st-owner-step-actions\" b-7bj0kqgift><a class=\"st-btn st-btn-outline\" href=\"/owner/pos\" b-7bj0kqgift>\r\nOpen POS\r\n</a></div>");

            builder.CloseElement();
        }

        /// <summary>
        /// The handler is attached before the role check, so it is also attached for users who are
        /// refused. Dispose removes it in both cases.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Subscribe so the checklist updates whenever the setup status changes.
            SetupStatus.Changed += OnSetupStatusChanged;

            var state = await AuthStateProvider.GetAuthenticationStateAsync();
            var user = state.User;

            // Access needs both an authenticated identity and either role. A missing Identity
            // counts as not authenticated.
            _canManage =
                user.Identity?.IsAuthenticated == true &&
                (user.IsInRole("Admin") || user.IsInRole("Manager"));

            if (!_canManage)
            {
                _loading = false;
                return;
            }

            try
            {
                // This refresh may redirect through NavigateTo when setup is already complete.
                await RefreshSetupAsync();
            }
            catch (NavigationException)
            {
                // Rethrown so that a NavigationException raised by the redirect in
                // RefreshSetupAsync is not turned into a load error message.
                throw;
            }
            catch (Exception ex)
            {
                _loadError = "We couldn't load your setup progress right now. " + ex.Message;
            }
            finally
            {
                // This runs on success, on error and on a rethrown navigation exception, so the
                // page never stays stuck on the loading overlay.
                _loading = false;
            }
        }

        /// <summary>
        /// It must run after the role check. It forces the service to reload, copies the fresh
        /// flags, then sends a finished user to the dashboard.
        /// </summary>
        private async Task RefreshSetupAsync()
        {
            await SetupStatus.InvalidateAndRefreshAsync(CancellationToken.None);
            ApplyFromService();

            if (_setupComplete)
            {
                // With replace set to true, the dashboard replaces this page in the browser
                // history, so Back does not return to onboarding.
                Nav.NavigateTo("/owner/dashboard", forceLoad: false, replace: true);
            }
        }

        /// <summary>
        /// This is the single place the service's flags become render state. Both the initial load
        /// and every Changed event go through it.
        /// </summary>
        private void ApplyFromService()
        {
            _settingsComplete = SetupStatus.SettingsComplete;
            _hasProducts = SetupStatus.HasProducts;
            _hasFirstSale = SetupStatus.HasFirstSale;
            _setupComplete = SetupStatus.IsSetupComplete;

            // Step 2 unlocks as soon as settings are complete, whether or not products already
            // exist.
            _canOpenStep2 = _settingsComplete;

            // Only the two required steps are counted, so the test sale never affects the
            // percentage.
            var completed = 0;
            if (_settingsComplete) completed++;
            if (_hasProducts) completed++;

            // This turns the count into the bar's width. For example, settings done and no
            // products gives completed = 1 and therefore 50%, and both steps done gives 100%.
            _progressPercent = completed switch
            {
                <= 0 => 0,
                1 => 50,
                _ => 100
            };

            // With settings done and no products, completed is 1 and _hasProducts is false, which
            // picks the "Step 1 is complete" note. With both steps done, the note depends only on
            // _hasFirstSale.
            _progressNote = completed switch
            {
                <= 0 => "Start with store, tax, and receipt settings.",
                1 when !_hasProducts => "Step 1 is complete. Add your first product to finish setup.",
                _ => _hasFirstSale
                    ? "Everything looks ready, including your test sale check."
                    : "Core setup is done. A test sale is recommended before launch."
            };
        }

        /// <summary>
        /// The event can be raised from outside the renderer's context, so the work is handed to
        /// InvokeAsync and not awaited. While the initial load is still running the event is
        /// ignored, because OnInitializedAsync applies the fresh state itself when it finishes.
        /// </summary>
        private void OnSetupStatusChanged()
        {
            // Update on the renderer thread.
            _ = InvokeAsync(() =>
            {
                if (_loading) return Task.CompletedTask;

                try
                {
                    ApplyFromService();
                    // This is required because a change that comes through an event does not
                    // trigger a render on its own.
                    StateHasChanged();
                }
                catch
                {
                    // ignore if the circuit is gone
                }

                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Detaching the handler stops the service from calling back into this component after it
        /// has been removed.
        /// </summary>
        public void Dispose()
        {
            SetupStatus.Changed -= OnSetupStatusChanged;
        }

        /// <summary>
        /// Applied at the top of the class. It makes the component render with the interactive
        /// server mode.
        /// </summary>
        private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
        {
            public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
        }
    }
}
