/*
 * Renders the signed-in user's account page and runs its account actions. OnInitializedAsync reads
 * the auth state and loads the Identity user, the workspace row and the billing and licence
 * records. ComputeAccessBadgeAsync turns those into an access label, a badge class and a hint, all
 * kept in fields. BuildRenderTree then draws only from those fields, choosing either a narrow
 * cashier view or the full owner view. The password and delete forms bind to two private model
 * instances, and their handlers set busy flags and a single toast. The export serialises workspace
 * data to JSON and passes it to a JavaScript helper that the page itself writes into its markup.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Dorderex.Core.AppMode;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.Data.Entities.Licensing;
using Dorderex.UI.Services;
using Dorderex.Core.Services;
using Dorderex.UI.Layout.Owner;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.JSInterop;

namespace Dorderex.UI.Pages.Account;

/// <summary>
/// The attribute keeps anonymous users off the route. OnInitializedAsync still checks the principal
/// itself and sends a missing or unauthenticated user to /login with a full reload.
/// </summary>
[Authorize]
[Layout(typeof(OwnerPortalLayout))]
[Route("/account")]
public class Account : ComponentBase
{
    /// <summary>
    /// Sets the layout-level title in OnInitialized, which the framework runs before
    /// OnInitializedAsync.
    /// </summary>
    [Inject] private PageTitleService TitleService { get; set; } = default!;
    /// <summary>
    /// Used for two browser calls: the POST that refreshes the sign-in after a password change, and
    /// the stDownload helper used by the export.
    /// </summary>
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    /// <summary>
    /// Each method that queries opens and disposes its own context from this factory. The component
    /// never holds one DbContext across events or renders.
    /// </summary>
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
    /// <summary>
    /// Injected here, but the shown handlers never call it. Sign-out goes through /logout, because
    /// a circuit cannot change the auth cookie.
    /// </summary>
    [Inject] private SignInManager<ApplicationUser> SignInManager { get; set; } = default!;
    /// <summary>
    /// Does the Identity work: looking up the user by id, changing and checking passwords, and
    /// deleting the user.
    /// </summary>
    [Inject] private UserManager<ApplicationUser> UserManager { get; set; } = default!;
    [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; } = default!;
    /// <summary>
    /// IsLocal decides how access is worked out in ComputeAccessBadgeAsync. It also hides the
    /// Manage Billing button.
    /// </summary>
    [Inject] private IAppMode AppMode { get; set; } = default!;
    /// <summary>
    /// Used only to resolve ILocalAccessStatusService optionally. If that service is not
    /// registered, GetService returns null and local access counts as absent.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = default!;
    /// <summary>
    /// Shown at the start of OnInitializedAsync and hidden in its finally block, so the overlay
    /// clears even when loading throws or redirects.
    /// </summary>
    [Inject] private VendorLoadingState LoadingState { get; set; } = default!;
    /// <summary>
    /// True when the billing row has a local licence but no paid or grace period and no active
    /// Sync. When true, it hides Workspace Settings and Manage Billing. It stays false for
    /// cashiers, because detection runs only in the non-cashier branch.
    /// </summary>
    private bool _isLocalOnlyPortalUser;

    /// <summary>
    /// Starts true so the loaded view is not drawn before initialisation finishes.
    /// NavigateWithLoadingAsync sets it back to true to blank the content while the page navigates
    /// away.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Holds the message of any exception thrown during initialisation. When set, the render shows
    /// only this alert and nothing else.
    /// </summary>
    private string? _pageError;

    /// <summary>
    /// Null until FindByIdAsync returns the user. Null also routes the render to the "User not
    /// found" alert, and every action handler returns early when it is null.
    /// </summary>
    private ApplicationUser? _user;
    private string? _workspaceName;
    /// <summary>
    /// Guid.Empty means no workspace is assigned. The details row then shows a dash, and the
    /// billing lookups are skipped.
    /// </summary>
    private Guid _workspaceId = Guid.Empty;
    private string? _userId;
    private string? _userName;

    /// <summary>
    /// Copied from Workspaces.SelectedPlan. It is the last fallback for both the plan label and the
    /// badge class.
    /// </summary>
    private string? _workspacePlan;
    /// <summary>
    /// In hosted mode it is the plan of the newest active local licence with a non-blank plan. In
    /// local mode it is copied from _workspacePlan when still null.
    /// </summary>
    private string? _localLicensePlan;
    private DateTime? _workspaceCreatedUtc;

    /// <summary>
    /// Each busy flag disables its button and swaps its label while an async handler runs. The
    /// handler's finally block clears it.
    /// </summary>
    private bool _busyPw;
    private bool _busyDel;
    private bool _busyExport;
    private bool _busySignOut;

    private bool _delArmed;

    /// <summary>
    /// Only one message is shown at a time. Each new Toast call overwrites the previous text, and
    /// handlers clear it to null when they start.
    /// </summary>
    private string? _toast;
    /// <summary>
    /// Appended to "ac-alert" as a CSS modifier. The values used here are "ok", "warn" and "bad",
    /// each of which has a matching rule in PageStyles.
    /// </summary>
    private string _toastKind = "";

    /// <summary>
    /// Read from the "Cashier" role claim. When true, the page shows the reduced cashier view and
    /// skips all billing and licence lookups.
    /// </summary>
    private bool _isCashier;
    /// <summary>
    /// True for the Admin or Manager role. Only these users see the Workspace Settings and Manage
    /// Billing buttons.
    /// </summary>
    private bool _canManageWorkspace;

    /// <summary>
    /// These defaults stay on screen only until the cashier branch or ComputeAccessBadgeAsync
    /// overwrites them.
    /// </summary>
    private string _accessLabel = "Unknown";
    private string _accessBadgeClass = "warn";
    /// <summary>
    /// Set only by ComputeAccessBadgeAsync. It drives the local-licence notice, the highlight panel
    /// and the plan label.
    /// </summary>
    private bool _hasActiveLocalLicense;
    private string? _accessHint;
    /// <summary>
    /// True when billing shows a Sync plan or a paid cloud-sync add-on, or, in hosted mode, when an
    /// active local licence carries a cloud-sync entitlement.
    /// </summary>
    private bool _hasMarketplaceConnection;

    /// <summary>
    /// Builds the plan text from the licence and Sync flags, falling back along local plan, then
    /// workspace plan, then a fixed basic id. For example, an active licence with both plans null
    /// gives "Local Basic", or "Local Basic + Sync" when Sync is active. With neither flag set, a
    /// workspace plan of "pro" gives "Growth" and a null plan gives "No plan".
    /// </summary>
    private string EffectiveAccountPlanLabel
    {
        get
        {
            if (_hasActiveLocalLicense && _hasMarketplaceConnection)
            {
                return FormatPlanName(_localLicensePlan ?? _workspacePlan ?? "license-local-basic") + " + Sync";
            }

            if (_hasActiveLocalLicense)
            {
                return FormatPlanName(_localLicensePlan ?? _workspacePlan ?? "license-local-basic");
            }

            if (_hasMarketplaceConnection)
            {
                // With Sync but no local licence, the label ignores the workspace plan entirely.
                return "Sync";
            }

            return FormatPlanName(_workspacePlan);
        }
    }

    /// <summary>
    /// Alias of _hasActiveLocalLicense. When true, the back-to-dashboard link is replaced by a
    /// note, and the owner view gains the highlight panel.
    /// </summary>
    private bool ShowLocalLicenseNotice => _hasActiveLocalLicense;

    /// <summary>
    /// Builds the render tree by hand. Each sequence number belongs to one fixed position in this
    /// code, so the diffing stays stable. Regions and fragments restart their numbering at 0.
    /// Exactly one of three states renders: the error alert, the missing-user alert, or the loaded
    /// view once _loading is false. The shell div and the download script are emitted in every
    /// state.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // The PageTitle component takes its text as a child fragment. The literal sets the browser
        // tab title.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Account | Dorderex")));
        builder.CloseComponent();

        // The style block is written into the component's own markup on every render. The page
        // depends on no separate stylesheet for these classes.
        builder.AddMarkupContent(3, PageStyles);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "db-shell vendor-public-page");

        // The error check comes first, so a failed load shows its message even if _user was
        // already set before the exception.
        if (!string.IsNullOrWhiteSpace(_pageError))
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "ac-alert bad");
            builder.AddContent(8, _pageError);
            builder.CloseElement();
        }
        else if (_user is null)
        {
            builder.AddMarkupContent(9, "<div class=\"ac-alert bad\">User not found. Please log in again.</div>");
        }
        else if (!_loading)
        {
            builder.OpenElement(10, "section");
            builder.AddAttribute(11, "class", "pg-hero");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "pg-hero-top");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "pg-hero-main");

            // A user with an active local licence sees the notice about adding Sync instead of the
            // back link to the dashboard.
            if (!ShowLocalLicenseNotice)
            {
                builder.OpenElement(16, "button");
                builder.AddAttribute(17, "type", "button");
                builder.AddAttribute(18, "class", "pg-back-link border-0 bg-transparent p-0");
                // Creating the callback with this as receiver makes the component re-render after
                // the handler, which matters because NavigateWithLoadingAsync changes _loading.
                builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToDashboard));
                builder.AddMarkupContent(20, "<i class=\"bi bi-arrow-left\"></i>\n<span>Back to Dashboard</span>");
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(21, "<div class=\"ac-note\" style=\"margin-bottom:10px;\">\n    You’re using <strong>Dorderex Local</strong>. Add Sync to enable web access, vendor portals, public pages, sync, and connected cloud tools.\n</div>");
            }

            builder.OpenElement(22, "div");
            builder.OpenElement(23, "p");
            builder.AddAttribute(24, "class", "pg-sub");
            // Cashiers get a shorter subtitle, matching the reduced set of cards shown to them.
            if (_isCashier)
            {
                builder.AddMarkupContent(25, "<span>Update your password and review your account access.</span>");
            }
            else
            {
                builder.AddMarkupContent(26, "<span>Manage your sign-in, security, and account actions.</span>");
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "pg-hero-actions");
            builder.OpenElement(29, "span");
            // The badge class is concatenated onto the base pill class. For example, "plan-trial"
            // gives the class string "ac-pill plan-trial", styled in PageStyles.
            builder.AddAttribute(30, "class", "ac-pill " + _accessBadgeClass);
            builder.AddContent(31, _accessLabel);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The toast is rendered only inside the loaded view, so a message set while the page
            // is in an error state is not shown.
            if (!string.IsNullOrWhiteSpace(_toast))
            {
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "ac-alert " + _toastKind);
                builder.AddContent(34, _toast);
                builder.CloseElement();
            }

            // The cashier view holds just the access card, showing email, the access pill and any
            // hint, plus the password card. It has no delete form, no workspace actions and no
            // export button.
            if (_isCashier)
            {
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "ac-wrap-narrow");

                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "class", "ac-card");
                builder.AddMarkupContent(39, CardHead("Account", "Your current access and sign-in details."));
                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "ac-meta");
                BuildRow(builder, 42, "Email", _user.Email);
                BuildAccessRow(builder, 43);
                builder.CloseElement();
                if (!string.IsNullOrWhiteSpace(_accessHint))
                {
                    builder.OpenElement(44, "div");
                    builder.AddAttribute(45, "class", "ac-note");
                    builder.AddAttribute(46, "style", "margin-top:12px;");
                    builder.AddContent(47, _accessHint);
                    builder.CloseElement();
                }
                builder.CloseElement();

                // The method group is cast to RenderFragment so the password card renders as its
                // own fragment. Its internal sequence numbers then start from 0, separate from
                // this builder.
                builder.AddContent(48, (RenderFragment)BuildPasswordCard);
                builder.CloseElement();
            }
            else
            {
                // The highlight panel appears only in the owner view. Its pills and the
                // sync-status block both follow _hasMarketplaceConnection.
                if (ShowLocalLicenseNotice)
                {
                    builder.OpenElement(49, "div");
                    builder.AddAttribute(50, "class", "ac-local-highlight");
                    builder.AddMarkupContent(51, "<div class=\"ac-local-highlight-head\"><div class=\"ac-local-highlight-icon\"><i class=\"bi bi-pc-display\"></i></div>\n<div><div class=\"ac-local-highlight-title\">Local license active</div>\n<div class=\"ac-local-highlight-sub\">\n    This account has access to Dorderex Local. Local runs the core market system on your device. Sync adds web access, vendor portals, public pages, sync, and connected cloud tools.\n</div></div></div>");
                    builder.OpenElement(52, "div");
                    builder.AddAttribute(53, "class", "ac-local-highlight-pills");
                    builder.AddMarkupContent(54, "<span class=\"ac-pill ok\"><i class=\"bi bi-check-circle-fill\"></i>\n    Local license active\n</span>");
                    if (_hasMarketplaceConnection)
                    {
                        builder.AddMarkupContent(55, "<span class=\"ac-pill plan-marketplace-sync\"><i class=\"bi bi-cloud-check\"></i>\n    Sync active\n</span>");
                    }
                    else
                    {
                        builder.AddMarkupContent(56, "<span class=\"ac-pill warn\"><i class=\"bi bi-plug\"></i>\n    Sync not active\n</span>");
                    }
                    builder.CloseElement();
                    if (_hasMarketplaceConnection)
                    {
                        builder.AddMarkupContent(57, "<div class=\"ac-sync-status\"><div class=\"ac-sync-status-icon\"><i class=\"bi bi-cloud-check\"></i></div>\n<div><div class=\"ac-sync-status-title\">Sync active</div>\n<div class=\"ac-sync-status-sub\">\n    Your local market is connected to Dorderex web services. Sales, products, vendors, inventory, and settings can sync with your connected web account.\n</div></div></div>");
                    }
                    builder.CloseElement();
                }

                // The two-column grid: details, password and delete on the left, workspace actions
                // on the right. Below 991.98px wide, PageStyles collapses it to one column.
                builder.OpenElement(58, "div");
                builder.AddAttribute(59, "class", "ac-grid");

                builder.OpenElement(60, "div");

                builder.OpenElement(61, "div");
                builder.AddAttribute(62, "class", "ac-card");
                builder.AddMarkupContent(63, CardHead("Account Details", "Basic information for your sign-in and workspace access."));
                builder.OpenElement(64, "div");
                builder.AddAttribute(65, "class", "ac-meta");
                BuildRow(builder, 66, "Email", _user.Email);
                // User id and username are shown as raw values. A null username falls back to a
                // dash, and a missing workspace name falls back to the word "Workspace".
                BuildRow(builder, 67, "User ID", _userId);
                BuildRow(builder, 68, "Username", _userName ?? "—");
                BuildRow(builder, 69, "Workspace", _workspaceName ?? "Workspace");
                BuildRow(builder, 70, "Workspace ID", _workspaceId == Guid.Empty ? "—" : _workspaceId.ToString());
                // Uses the same label logic as the badge, so the Plan row and the access pill
                // agree whenever the badge was set from EffectiveAccountPlanLabel.
                BuildRow(builder, 71, "Plan", EffectiveAccountPlanLabel);
                if (_workspaceCreatedUtc.HasValue)
                {
                    // Converted with ToLocalTime, so the date reflects the time zone of the
                    // machine running this code. It is formatted like "Jan 5, 2024".
                    BuildRow(builder, 72, "Created", _workspaceCreatedUtc.Value.ToLocalTime().ToString("MMM d, yyyy"));
                }
                // Repeats the hero's access pill as a row, so the details card reads on its own.
                BuildAccessRow(builder, 73);
                builder.CloseElement();
                // The hint comes from ComputeAccessBadgeAsync and can be null, for example when
                // local mode finds the licence service missing. In that case no note div is drawn.
                if (!string.IsNullOrWhiteSpace(_accessHint))
                {
                    builder.OpenElement(74, "div");
                    builder.AddAttribute(75, "class", "ac-note");
                    builder.AddAttribute(76, "style", "margin-top:12px;");
                    builder.AddContent(77, _accessHint);
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.AddContent(78, (RenderFragment)BuildPasswordCard);

                builder.OpenElement(79, "div");
                builder.AddAttribute(80, "class", "ac-card ac-card-danger");
                builder.AddMarkupContent(81, CardHead("Delete Account", "This removes your login. This action cannot be undone."));
                // States that only the login is removed, matching DeleteAccountAsync, which
                // deletes the Identity user and touches no workspace rows.
                builder.AddMarkupContent(82, "<div class=\"ac-note ac-note-danger\" style=\"margin-bottom:12px;\">\n    Deleting your account removes your login. Workspace data may remain unless the workspace itself is deleted separately.\n</div>");
                // OnValidSubmit fires only after the DataAnnotations rules on DeleteAccountModel
                // pass, meaning both fields are non-empty. DeleteAccountAsync then applies the
                // stricter checks.
                builder.OpenComponent<EditForm>(83);
                builder.AddComponentParameter(84, "Model", _del);
                builder.AddComponentParameter(85, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, DeleteAccountAsync));
                // The form's child content is a fragment taking the EditContext. Numbering
                // restarts at 0 inside it.
                builder.AddComponentParameter(86, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    form.OpenComponent<DataAnnotationsValidator>(0);
                    form.CloseComponent();
                    form.OpenComponent<ValidationSummary>(1);
                    form.CloseComponent();

                    form.OpenElement(2, "div");
                    form.AddAttribute(3, "class", "ac-form-grid");

                    // The setter lambda writes the typed value back to _del. The expression lets
                    // the validator and the message link errors to ConfirmText.
                    BuildField(form, 4, "Type DELETE", _del.ConfirmText, value => _del.ConfirmText = value, () => _del.ConfirmText,
                        placeholder: "DELETE",
                        helpMarkup: "<div class=\"ac-help\">To confirm, type <span class=\"ac-kbd\">DELETE</span>.</div>");
                    BuildField(form, 5, "Password", _del.Password, value => _del.Password = value, () => _del.Password,
                        type: "password",
                        placeholder: "Your current password");

                    form.OpenElement(6, "div");
                    form.AddAttribute(7, "class", "ac-actions");
                    form.OpenElement(8, "button");
                    form.AddAttribute(9, "class", "st-btn st-btn-outline");
                    form.AddAttribute(10, "type", "button");
                    // type="button" keeps this toggle from submitting the form. It arms or disarms
                    // delete without running validation.
                    form.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleDeleteArmed));
                    form.AddContent(12, _delArmed ? "Cancel" : "I understand");
                    form.CloseElement();
                    form.OpenElement(13, "button");
                    form.AddAttribute(14, "class", "st-btn st-btn-primary");
                    form.AddAttribute(15, "type", "submit");
                    // The submit stays disabled until delete is armed and while a delete is
                    // running. Blazor leaves out the disabled attribute when the value is false.
                    form.AddAttribute(16, "disabled", !_delArmed || _busyDel);
                    form.AddContent(17, _busyDel ? "Deleting..." : "Delete Account");
                    form.CloseElement();
                    form.CloseElement();

                    form.CloseElement();
                }));
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();

                builder.OpenElement(87, "div");
                builder.OpenElement(88, "div");
                builder.AddAttribute(89, "class", "ac-card");
                builder.AddMarkupContent(90, CardHead("Workspace Actions", "Common account and workspace actions for this user."));
                builder.OpenElement(91, "div");
                builder.AddAttribute(92, "class", "ac-stack");
                // Admins and Managers pass this outer check. The inner conditions then hide each
                // button by licence state or app mode.
                if (_canManageWorkspace)
                {
                    // Workspace Settings is hidden when an active local licence exists or the user
                    // counts as local-only. The repeated role check does not change the result.
                    if (_canManageWorkspace && !_hasActiveLocalLicense && !_isLocalOnlyPortalUser)
                    {
                        builder.OpenElement(93, "button");
                        builder.AddAttribute(94, "type", "button");
                        builder.AddAttribute(95, "class", "st-btn st-btn-outline");
                        builder.AddAttribute(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToWorkspaceSettings));
                        builder.AddMarkupContent(97, "<i class=\"bi bi-sliders me-2\"></i>Workspace Settings\n");
                        builder.CloseElement();
                    }

                    // Billing management is offered only when the app is not in local mode and the
                    // user is not local-only.
                    if (!AppMode.IsLocal && !_isLocalOnlyPortalUser)
                    {
                        builder.OpenElement(98, "button");
                        builder.AddAttribute(99, "type", "button");
                        builder.AddAttribute(100, "class", "st-btn st-btn-outline");
                        builder.AddAttribute(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToBilling));
                        builder.AddMarkupContent(102, "<i class=\"bi bi-credit-card-2-front me-2\"></i>Manage Billing\n");
                        builder.CloseElement();
                    }
                }
                // The export button is outside the role check, so every non-cashier owner view
                // shows it. It is disabled while an export runs.
                builder.OpenElement(103, "button");
                builder.AddAttribute(104, "class", "st-btn st-btn-primary");
                builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportMyDataAsync));
                builder.AddAttribute(106, "disabled", _busyExport);
                builder.AddMarkupContent(107, "<i class=\"bi bi-download me-2\"></i>");
                builder.AddContent(108, _busyExport ? "Preparing..." : "Download My Data");
                builder.CloseElement();
                builder.CloseElement();
                // The note lists the same sections ExportMyDataAsync builds into its payload.
                builder.AddMarkupContent(109, "<div class=\"ac-note\" style=\"margin-top:12px;\">\n    Your export includes user profile details, workspace info, counts, billing summary, and recent sales.\n</div>");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
        }

        builder.CloseElement();

        // Carries the stDownload function that ExportMyDataAsync invokes by name through JS
        // interop. It is emitted after the content on every render, whatever the page state.
        builder.AddMarkupContent(110, DownloadScript);
    }

    /// <summary>
    /// Inserts title and subtitle into raw markup without encoding. Every caller here passes fixed
    /// literals.
    /// </summary>
    private static string CardHead(string title, string subtitle)
    {
        return $"<div class=\"ac-card-head\"><div><div class=\"ac-card-title\">{title}</div>\n<div class=\"ac-card-sub\">{subtitle}</div></div></div>";
    }

    /// <summary>
    /// Wraps the row in a region so its inner sequence numbers 0 to 5 cannot clash with the
    /// caller's numbering. The label goes in as markup, while the value goes through AddContent and
    /// is HTML-encoded. A null value renders as empty text.
    /// </summary>
    private static void BuildRow(RenderTreeBuilder builder, int sequence, string label, string? value)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ac-row");
        builder.AddMarkupContent(2, $"<div class=\"ac-k\">{label}</div>\n");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "ac-v");
        builder.AddContent(5, value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Same row layout as BuildRow, but the value cell holds the access pill built from the current
    /// badge class and label.
    /// </summary>
    private void BuildAccessRow(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ac-row");
        builder.AddMarkupContent(2, "<div class=\"ac-k\">Access</div>\n");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "ac-v");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "ac-pill " + _accessBadgeClass);
        builder.AddContent(7, _accessLabel);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Shared by the cashier and owner views. The form binds to the single _pw instance, so typed
    /// values carry over if the view changes.
    /// </summary>
    private void BuildPasswordCard(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ac-card");
        builder.AddMarkupContent(2, CardHead("Change Password", "Use your current password to set a new one."));
        builder.OpenComponent<EditForm>(3);
        builder.AddComponentParameter(4, "Model", _pw);
        // Runs only after ChangePasswordModel validation passes: all three fields are required,
        // the new password is at least 8 characters, and the confirmation matches.
        builder.AddComponentParameter(5, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, ChangePasswordAsync));
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment<EditContext>)(context => form =>
        {
            form.OpenComponent<DataAnnotationsValidator>(0);
            form.CloseComponent();
            form.OpenComponent<ValidationSummary>(1);
            form.CloseComponent();

            form.OpenElement(2, "div");
            form.AddAttribute(3, "class", "ac-form-grid");

            // Each field binds to one property of _pw. The expression links validation messages to
            // that property.
            BuildField(form, 4, "Current Password", _pw.CurrentPassword, value => _pw.CurrentPassword = value, () => _pw.CurrentPassword, type: "password");
            BuildField(form, 5, "New Password", _pw.NewPassword, value => _pw.NewPassword = value, () => _pw.NewPassword, type: "password");
            BuildField(form, 6, "Confirm New Password", _pw.ConfirmNewPassword, value => _pw.ConfirmNewPassword = value, () => _pw.ConfirmNewPassword, type: "password");

            form.OpenElement(7, "div");
            form.AddAttribute(8, "class", "ac-actions");
            form.OpenElement(9, "button");
            form.AddAttribute(10, "class", "st-btn st-btn-primary");
            form.AddAttribute(11, "type", "submit");
            form.AddAttribute(12, "disabled", _busyPw);
            form.AddContent(13, _busyPw ? "Updating..." : "Update Password");
            form.CloseElement();
            form.OpenElement(14, "button");
            form.AddAttribute(15, "class", "st-btn st-btn-outline");
            form.AddAttribute(16, "type", "button");
            // Clear is disabled during an update, so the fields cannot be wiped while
            // ChangePasswordAsync is reading them.
            form.AddAttribute(17, "disabled", _busyPw);
            // ResetPasswordForm empties the three fields and shows a warning toast. No validation
            // runs, because the button is type="button".
            form.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetPasswordForm));
            form.AddContent(19, "Clear");
            form.CloseElement();
            form.CloseElement();

            form.AddMarkupContent(20, "<div class=\"ac-help\">\n    Tip: after changing your password, you’ll stay signed in.\n</div>");

            form.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders one labelled InputText with two-way binding and its ValidationMessage. InputText
    /// needs the ValueExpression to find its field in the EditContext, and ValidationMessage uses
    /// the same expression so errors appear under the right input. The optional type, placeholder
    /// and help markup are added only when non-null, at fixed sequence numbers that are skipped
    /// otherwise.
    /// </summary>
    private void BuildField(
        RenderTreeBuilder builder,
        int sequence,
        string label,
        string value,
        Action<string> setValue,
        Expression<Func<string>> valueExpression,
        string? type = null,
        string? placeholder = null,
        string? helpMarkup = null)
    {
        // A region gives every field its own 0-based numbering, so the form can call this several
        // times with sequence 4, 5 and 6.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        // The label is interpolated as raw markup. All callers pass fixed text.
        builder.AddMarkupContent(1, $"<div class=\"ac-label\">{label}</div>\n");
        builder.OpenComponent<InputText>(2);
        builder.AddComponentParameter(3, "class", "ac-input");
        if (type is not null)
        {
            builder.AddComponentParameter(4, "type", type);
        }
        if (placeholder is not null)
        {
            builder.AddComponentParameter(5, "placeholder", placeholder);
        }
        builder.AddComponentParameter(6, "Value", value);
        // The callback runs the caller's setter and then re-renders this component, keeping the
        // model and the input in step.
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.AddComponentParameter(8, "ValueExpression", valueExpression);
        builder.CloseComponent();
        // The generic argument matches the string field type, and For uses the same expression as
        // the input.
        builder.OpenComponent<ValidationMessage<string>>(9);
        builder.AddComponentParameter(10, "For", valueExpression);
        builder.CloseComponent();
        if (helpMarkup is not null)
        {
            builder.AddMarkupContent(11, helpMarkup);
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Initialisation runs in a fixed order. First the auth check and the roles, then the user,
    /// then either the cashier defaults or the workspace row followed by the access computation.
    /// Any exception goes to _pageError, and the finally block always ends loading.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Showing the overlay before the first await keeps it up through the first render, while
        // the fields are still empty.
        LoadingState.Show("Dorderex is preparing your account.");

        try
        {
            var authState = await AuthStateProvider.GetAuthenticationStateAsync();
            var principal = authState.User;

            // A missing principal or one not authenticated causes a full reload to /login. The
            // return still passes through finally, so the overlay is hidden.
            if (principal is null || principal.Identity?.IsAuthenticated is not true)
            {
                Nav.NavigateTo("/login", forceLoad: true);
                return;
            }

            // Roles are read from the principal's claims, not from the database. A role change
            // shows here only once the user's claims are reissued.
            _isCashier = authState.User.IsInRole("Cashier");
            _canManageWorkspace = authState.User.IsInRole("Admin") || authState.User.IsInRole("Manager");

            // The NameIdentifier claim holds the Identity user id used by FindByIdAsync. A blank
            // value is treated like being signed out.
            var userId = authState.User.FindFirstValue(System.Security.Claims.ClaimTypes.NameIdentifier);
            if (string.IsNullOrWhiteSpace(userId))
            {
                Nav.NavigateTo("/login", forceLoad: true);
                return;
            }

            // This context serves only the workspace query below. UserManager and the helper
            // methods use their own stores or contexts.
            await using var db = await DbFactory.CreateDbContextAsync();

            _user = await UserManager.FindByIdAsync(userId);

            // A user deleted elsewhere while still signed in lands here and is sent back to
            // /login.
            if (_user is null)
            {
                Nav.NavigateTo("/login", forceLoad: true);
                return;
            }

            _userId = _user.Id;
            _userName = _user.UserName;
            _workspaceId = _user.WorkspaceId;

            // Cashiers get a fixed "Cashier" badge and skip every workspace, billing and licence
            // query.
            if (_isCashier)
            {
                _accessLabel = "Cashier";
                _accessBadgeClass = "ok";
                _accessHint = "Limited account access.";
            }
            else
            {
                // Runs before the workspace lookup and uses its own context. The result only hides
                // buttons in the owner view.
                _isLocalOnlyPortalUser = await DetectLocalOnlyPortalUserAsync(_user.WorkspaceId);

                if (_user.WorkspaceId != Guid.Empty)
                {
                    // Reads just three columns without tracking. A missing row leaves name, plan
                    // and created date null, and the render has fallbacks for each.
                    var ws = await db.Workspaces.AsNoTracking()
                        .Where(w => w.Id == _user.WorkspaceId)
                        .Select(w => new { w.Name, w.SelectedPlan, w.CreatedUtc })
                        .FirstOrDefaultAsync();

                    if (ws is not null)
                    {
                        _workspaceName = ws.Name;
                        _workspacePlan = ws.SelectedPlan;
                        _workspaceCreatedUtc = ws.CreatedUtc;
                    }
                }

                // Must run after _workspacePlan is set, because the badge and label fall back to
                // it. It also reads _user for the licence queries.
                await ComputeAccessBadgeAsync(_user.WorkspaceId);
            }
        }
        catch (Exception ex)
        {
            // Only the exception message is kept. The render then shows it alone in place of the
            // page.
            _pageError = ex.Message;
        }
        finally
        {
            // Runs on success, on failure and on the early redirect returns alike, so the page
            // never stays in the loading state.
            _loading = false;
            LoadingState.Hide();
        }
    }

    protected override void OnInitialized()
    {
        // Runs before OnInitializedAsync, so the layout title is set even if the async load later
        // fails.
        TitleService.Set("Account");
    }

    /// <summary>
    /// Reports a workspace whose billing row has a local licence but no paid, grace or Sync access.
    /// For example, HasLocalLicense true, PaidThruUtc in the past, no grace date, MonthlyPlan
    /// "essential" and HasCloudSync false returns true. A missing workspace or billing row returns
    /// false.
    /// </summary>
    private async Task<bool> DetectLocalOnlyPortalUserAsync(Guid workspaceId)
    {
        if (workspaceId == Guid.Empty)
        {
            return false;
        }

        await using var db = await DbFactory.CreateDbContextAsync();

        var billing = await db.Set<WorkspaceBilling>()
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.WorkspaceId == workspaceId);

        if (billing is null)
        {
            return false;
        }

        // Either date still in the future counts as paid access. Both comparisons use UTC,
        // matching the stored *Utc values.
        var now = DateTime.UtcNow;
        var paidActive = (billing.PaidThruUtc.HasValue && billing.PaidThruUtc.Value > now)
            || (billing.GraceUntilUtc.HasValue && billing.GraceUntilUtc.Value > now);

        var marketplaceActive = IsMarketplaceSyncActive(billing, now);

        // All three conditions must hold. A paid or Sync-active workspace is never local-only,
        // even when it also holds a local licence.
        return billing.HasLocalLicense && !paidActive && !marketplaceActive;
    }

    /// <summary>
    /// Sets the access badge class, label, hint and the licence and Sync flags. It resets the flags
    /// first so nothing carries over from an earlier call. Local app mode takes its own branch and
    /// returns. Hosted mode combines billing dates, Sync and licence rows in a fixed order of
    /// priority.
    /// </summary>
    private async Task ComputeAccessBadgeAsync(Guid workspaceId)
    {
        _accessHint = null;
        _hasActiveLocalLicense = false;
        _hasMarketplaceConnection = false;

        // In local mode, the local access service alone decides whether a licence is active.
        // Billing is read only to detect Sync.
        if (AppMode.IsLocal)
        {
            await using var localDb = await DbFactory.CreateDbContextAsync();

            // With no workspace there is nothing to query, so the billing row is null and Sync
            // counts as inactive.
            var ctx = workspaceId == Guid.Empty
                ? null
                : await localDb.Set<WorkspaceBilling>()
                    .AsNoTracking()
                    .FirstOrDefaultAsync(x => x.WorkspaceId == workspaceId);

            var marketplaceBilling = ctx;
            _hasMarketplaceConnection = marketplaceBilling is not null && IsMarketplaceSyncActive(marketplaceBilling, DateTime.UtcNow);

            // Fills the local plan from the workspace plan only when nothing set it earlier. It
            // feeds both the badge class and the plan label.
            _localLicensePlan ??= _workspacePlan;

            // A missing service or a false result both lead to the "Not activated" badge.
            var localAccessService = Services.GetService(typeof(ILocalAccessStatusService)) as ILocalAccessStatusService;
            var hasLocalAccess = localAccessService is not null
                && await localAccessService.HasLocalAccessAsync();

            if (hasLocalAccess)
            {
                _hasActiveLocalLicense = true;
                // Sync wins the badge colour. Otherwise the plan decides it; for example
                // "license-local" maps to "plan-local".
                _accessBadgeClass = _hasMarketplaceConnection
                    ? "plan-marketplace-sync"
                    : GetPlanBadgeClass(_localLicensePlan ?? _workspacePlan);
                // The label is read after _hasActiveLocalLicense is set to true, so it takes the
                // licence branches of EffectiveAccountPlanLabel.
                _accessLabel = EffectiveAccountPlanLabel;
                _accessHint = _hasMarketplaceConnection
                    ? "This device has an active local license with Sync enabled."
                    : "This device has an active local license.";
            }
            else
            {
                _accessBadgeClass = "warn";
                _accessLabel = "Not activated";
                _accessHint = "Enter and activate a valid local license key on this device.";
            }

            // Returning here keeps the hosted billing logic from overwriting the local result.
            return;
        }

        await using var db = await DbFactory.CreateDbContextAsync();

        // Taken once, so every date comparison below uses the same instant.
        var now = DateTime.UtcNow;

        WorkspaceBilling? billing = null;
        if (workspaceId != Guid.Empty)
        {
            var ctx = await db.Set<WorkspaceBilling>()
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.WorkspaceId == workspaceId);

            billing = ctx;
        }

        // Billing decides Sync first. The licence query below runs only when this is false,
        // because || short-circuits before the await.
        _hasMarketplaceConnection = billing is not null && IsMarketplaceSyncActive(billing, now);

        if (_user is not null)
        {
            _hasMarketplaceConnection = _hasMarketplaceConnection
                || await HasMarketplaceSyncLicenseAsync(db, _user.Id, _user.WorkspaceId, now);
        }

        // && binds tighter than ||, so this reads as (paid-through in the future) or (grace in the
        // future). A null billing row fails both patterns.
        bool paidActive = billing is { PaidThruUtc: { } a } && a > now
            || billing is { GraceUntilUtc: { } b } && b > now;

        // A blank or whitespace plan counts as no monthly plan. That changes the label to "Active"
        // and the badge to "plan-none".
        var hasMonthlyPlan = billing is not null && !string.IsNullOrWhiteSpace(billing.MonthlyPlan);
        // The billing flag alone is enough to count a local licence, even when no licence row
        // matches below.
        var hasLocalByBilling = billing?.HasLocalLicense == true;

        var localPlans = new List<string>();

        if (_user is not null)
        {
            // Collects the plans of active local-product licences owned by the user or tied to
            // their workspace, newest first. The workspace match is added only when the user has a
            // workspace.
            localPlans = await db.Set<License>()
                .AsNoTracking()
                .Where(l =>
                    (l.OwnerUserId == _user.Id || (_user.WorkspaceId != Guid.Empty && l.WorkspaceId == _user.WorkspaceId)) &&
                    l.Product == "Dorderex.Local" &&
                    l.Status == "Active")
                .OrderByDescending(l => l.CreatedUtc)
                .Select(l => l.Plan)
                .ToListAsync();

            // Takes the newest non-blank plan. If every plan is blank or none were found, the
            // earlier value is kept.
            _localLicensePlan = localPlans.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x))
                ?? _localLicensePlan;
        }

        // Either source counts. An active licence row with a blank plan still sets the flag.
        _hasActiveLocalLicense = hasLocalByBilling || localPlans.Count > 0;

        // The branches run in priority order: paid or grace, then Sync, then local licence, then
        // intro access, then the fallbacks. A workspace with both a paid period and Sync therefore
        // shows the paid plan, not Sync.
        if (paidActive)
        {
            // The plan is trimmed before use. For example, " growth " gives the badge
            // "plan-growth" and the label "Growth plan". With no plan, "Active" maps to
            // "plan-none".
            var displayPlan = hasMonthlyPlan ? billing!.MonthlyPlan!.Trim() : "Active";
            _accessBadgeClass = GetPlanBadgeClass(displayPlan);
            _accessLabel = hasMonthlyPlan
                ? $"{FormatPlanName(displayPlan)} plan"
                : "Active";

            // The paid-through date takes precedence over grace when both are in the future. The
            // last branch is reached only if neither date is still ahead of now.
            if (billing?.PaidThruUtc is { } paidThru && paidThru > now)
            {
                _accessHint = $"Paid through {paidThru.ToLocalTime():MMM d, yyyy}.";
            }
            else if (billing?.GraceUntilUtc is { } grace && grace > now)
            {
                _accessHint = $"In grace period until {grace.ToLocalTime():MMM d, yyyy}.";
            }
            else
            {
                _accessHint = "Billing is active.";
            }
        }
        else if (_hasMarketplaceConnection)
        {
            _accessBadgeClass = "plan-marketplace-connection";
            // A workspace with both Sync and a local licence shows the combined label, such as
            // "Local Vendor Market + Sync". With Sync alone it shows plain "Sync".
            _accessLabel = _hasActiveLocalLicense ? EffectiveAccountPlanLabel : "Sync";
            _accessHint = "Sync is active. Vendor management, public site tools, connected operations, and web access are available for this workspace.";
        }
        else if (_hasActiveLocalLicense)
        {
            // With no local plan, the workspace plan decides the colour. A plan missing from the
            // map gets "plan-none".
            _accessBadgeClass = GetPlanBadgeClass(_localLicensePlan ?? _workspacePlan);
            _accessLabel = EffectiveAccountPlanLabel;
            _accessHint = "This account has an active Dorderex Local license. Add Sync to unlock web access, vendor portals, public pages, and connected operations.";
        }
        else
        {
            // Intro access applies only when nothing above matched and the trial end date is still
            // in the future.
            if (billing?.TrialEndsUtc is { } te && te > now)
            {
                _accessBadgeClass = "plan-trial";
                _accessLabel = "Intro access";
                _accessHint = $"Intro access ends {te.ToLocalTime():MMM d, yyyy}.";
            }
            else
            {
                // These fallbacks explain why there is no access: no workspace, no billing row, or
                // a billing row with nothing active.
                if (workspaceId == Guid.Empty)
                {
                    _accessLabel = "No workspace";
                    _accessBadgeClass = "warn";
                    _accessHint = "No workspace is assigned to this user.";
                }
                else if (billing is null)
                {
                    _accessLabel = "Unknown";
                    _accessBadgeClass = "warn";
                    _accessHint = "Billing record not found.";
                }
                else
                {
                    _accessBadgeClass = "bad";
                    _accessLabel = "No access";
                    _accessHint = "No active subscription or local license.";
                }
            }
        }
    }

    /// <summary>
    /// A Sync plan name alone is enough, with no date checked for it. Otherwise the cloud-sync
    /// add-on must be enabled and paid through a future date. For example, MonthlyPlan
    /// "Local_Marketplace_Sync" normalises to "local-marketplace-sync" and returns true.
    /// </summary>
    private static bool IsMarketplaceSyncActive(WorkspaceBilling billing, DateTime now)
    {
        return IsMarketplaceConnectionPlan(billing.MonthlyPlan)
            || (billing.HasCloudSync && billing.CloudSyncPaidThruUtc.HasValue && billing.CloudSyncPaidThruUtc.Value > now);
    }

    /// <summary>
    /// A licence grants Sync when it is an active Dorderex.Local licence with cloud sync enabled. A
    /// null CloudSyncUntilUtc counts as no expiry.
    /// </summary>
    private static Task<bool> HasMarketplaceSyncLicenseAsync(AppDbContext db, string userId, Guid workspaceId, DateTime now)
    {
        // With no user id and no workspace there is nothing to match, so this returns a completed
        // false without querying.
        if (string.IsNullOrWhiteSpace(userId) && workspaceId == Guid.Empty)
        {
            return Task.FromResult(false);
        }

        // Returns the query task directly without awaiting. EF translates the whole predicate,
        // including the nullable expiry test, into a single existence query.
        return db.Set<License>()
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
    /// Normalises the plan by trimming, lowercasing and turning underscores into hyphens before the
    /// match, so "Marketplace_Connection" and "marketplace-connection" are treated the same.
    /// </summary>
    private static bool IsMarketplaceConnectionPlan(string? plan)
    {
        if (string.IsNullOrWhiteSpace(plan))
        {
            return false;
        }

        return plan.Trim().ToLowerInvariant().Replace("_", "-") switch
        {
            "marketplace-sync" => true,
            "local-marketplace-sync" => true,
            "marketplace-connection" => true,
            "local-marketplace-connection" => true,
            "connected-marketplace-services" => true,
            "local-connected" => true,
            "local-plus-marketplace" => true,
            _ => false
        };
    }

    /// <summary>
    /// Maps stored plan ids to display names, treating older ids as aliases; for example "pro"
    /// becomes "Growth" and "business" becomes "Marketplace". Matching is trimmed and
    /// case-insensitive, but underscores are not normalised. An unknown value is returned trimmed
    /// in its original case, so "Custom " shows as "Custom".
    /// </summary>
    private static string FormatPlanName(string? plan)
    {
        if (string.IsNullOrWhiteSpace(plan))
        {
            return "No plan";
        }

        return plan.Trim().ToLowerInvariant() switch
        {
            "essential" => "Essential",
            "growth" => "Growth",
            "marketplace" => "Marketplace",
            "starter" => "Essential",
            "pro" => "Growth",
            "business" => "Marketplace",
            "license-local" => "Local Basic",
            "license-local-basic" => "Local Basic",
            "local basic" => "Local Basic",
            "local-basic" => "Local Basic",
            "license-local-vendor-market" => "Local Vendor Market",
            "local vendor market" => "Local Vendor Market",
            "local-vendor-market" => "Local Vendor Market",
            "marketplace sync" => "Sync",
            "marketplace-sync" => "Sync",
            "local-marketplace-sync" => "Sync",
            "marketplace-connection" => "Sync",
            "local-marketplace-connection" => "Sync",
            "connected-marketplace-services" => "Sync",
            "local-connected" => "Sync",
            "local-plus-marketplace" => "Local Vendor Market + Sync",
            _ => plan.Trim()
        };
    }

    /// <summary>
    /// Sets _loading and re-renders so the loaded view disappears at once. Yielding gives that
    /// queued render a chance to go out before NavigateTo. With forceLoad true, the browser does a
    /// full reload, which is how /logout gets to change the cookie.
    /// </summary>
    private async Task NavigateWithLoadingAsync(string url, string message, bool forceLoad = false)
    {
        _loading = true;
        await InvokeAsync(StateHasChanged);
        await Task.Yield();

        Nav.NavigateTo(url, forceLoad);
    }
    /// <summary>
    /// The three page links navigate inside the app without a reload.
    /// </summary>
    private Task GoToDashboard() => NavigateWithLoadingAsync("/owner/dashboard", "Opening dashboard.", false);
    private Task GoToWorkspaceSettings() => NavigateWithLoadingAsync("/owner/settings", "Opening workspace settings.", false);
    private Task GoToBilling() => NavigateWithLoadingAsync("/billing", "Opening billing.", false);

    /// <summary>
    /// Only sets the two fields. The re-render comes from the event callback that called the
    /// handler.
    /// </summary>
    private void Toast(string message, string kind)
    {
        _toast = message;
        _toastKind = kind;
    }

    /// <summary>
    /// Also called after a successful change. The "Password updated." toast that follows replaces
    /// this method's warning.
    /// </summary>
    private void ResetPasswordForm()
    {
        _pw.CurrentPassword = "";
        _pw.NewPassword = "";
        _pw.ConfirmNewPassword = "";
        Toast("Cleared password fields.", "warn");
    }

    /// <summary>
    /// Changes the password through Identity, asks the browser to refresh the sign-in cookie, then
    /// clears the form. Validation errors from Identity and thrown exceptions both end up as a
    /// "bad" toast.
    /// </summary>
    private async Task ChangePasswordAsync()
    {
        if (_user is null) return;

        _busyPw = true;
        // Clears any old message so only this attempt's outcome is shown.
        _toast = null;

        try
        {
            // Identity checks the current password and applies its own password rules here, on top
            // of the 8-character minimum in the model.
            var res = await UserManager.ChangePasswordAsync(_user, _pw.CurrentPassword, _pw.NewPassword);
            if (!res.Succeeded)
            {
                // Joins every Identity error description with spaces, for example "Incorrect
                // password." plus a policy message as one line. An empty join falls back to a
                // generic text.
                var msg = string.Join(" ", res.Errors.Select(e => e.Description));
                Toast(msg.Length > 0 ? msg : "Password update failed.", "bad");
                return;
            }

            // Changing the password updates the security stamp. Refreshing the sign-in reissues
            // the cookie so the current session stays valid, as the help text promises; the circuit
            // has no response to carry a cookie, so the browser asks for it.
            await JS.InvokeVoidAsync("fetch", "/auth/refresh-signin", new { method = "POST" });

            // Clears the fields only after the change and the refresh both succeed. A failure
            // keeps what the user typed.
            ResetPasswordForm();
            Toast("Password updated.", "ok");
        }
        catch (Exception ex)
        {
            // An exception from Identity or from the interop call is shown as its message. The
            // fields are left as typed.
            Toast(ex.Message, "bad");
        }
        finally
        {
            _busyPw = false;
        }
    }

    /// <summary>
    /// Maps a plan to one of the plan-* pill classes defined in PageStyles. Matching is trimmed and
    /// case-insensitive, with no underscore normalisation. For example "Starter" gives
    /// "plan-essential", and "marketplace-sync" is not in the map, so it gives "plan-none".
    /// </summary>
    private static string GetPlanBadgeClass(string? plan)
    {
        if (string.IsNullOrWhiteSpace(plan))
            return "plan-none";

        return plan.Trim().ToLowerInvariant() switch
        {
            "marketplace" => "plan-marketplace",
            "business" => "plan-marketplace",
            "growth" => "plan-growth",
            "pro" => "plan-growth",
            "essential" => "plan-essential",
            "starter" => "plan-essential",
            "local license" => "plan-local",
            "local" => "plan-local",
            "trial" => "plan-trial",
            "marketplace-connection" => "plan-marketplace-connection",
            "local-marketplace-connection" => "plan-marketplace-connection",
            "local-marketplace-sync" => "plan-marketplace-sync",
            "connected-marketplace-services" => "plan-marketplace-connection",
            "local-connected" => "plan-marketplace-connection",
            "local-plus-marketplace" => "plan-local-marketplace",
            "license-local" => "plan-local",
            "license-local-vendor-market" => "plan-local",
            _ => "plan-none"
        };
    }

    /// <summary>
    /// Arming only opens the gate. Disarming also wipes both delete fields, so a later re-arm
    /// starts with an empty form.
    /// </summary>
    private void ToggleDeleteArmed()
    {
        _delArmed = !_delArmed;

        if (!_delArmed)
        {
            _del.ConfirmText = "";
            _del.Password = "";
            Toast("Delete cancelled.", "warn");
        }
        else
        {
            Toast("Delete armed. Type DELETE and enter your password to proceed.", "warn");
        }
    }

    /// <summary>
    /// Deletes the Identity user after four checks in order: the form is armed, the text reads
    /// DELETE, the password is correct, and Identity succeeds. Only then does it redirect through
    /// /logout. Any failed step leaves the user signed in and shows a toast.
    /// </summary>
    private async Task DeleteAccountAsync()
    {
        if (_user is null) return;

        // The submit is already disabled while unarmed. This check also covers a submit that
        // arrives without the button.
        if (!_delArmed)
        {
            Toast("Click “I understand” first.", "warn");
            return;
        }

        _busyDel = true;
        _toast = null;

        try
        {
            // The text is trimmed, then compared case-sensitively. " DELETE " passes, but "delete"
            // fails.
            if (!string.Equals((_del.ConfirmText ?? "").Trim(), "DELETE", StringComparison.Ordinal))
            {
                Toast("Confirmation text must be exactly DELETE.", "bad");
                return;
            }

            // Checks the password again even though the user is signed in, so a left-open session
            // cannot delete the account without it.
            var okPw = await UserManager.CheckPasswordAsync(_user, _del.Password);
            if (!okPw)
            {
                Toast("Password is incorrect.", "bad");
                return;
            }

            // Removes only the Identity user record. Workspace rows are not touched here.
            var del = await UserManager.DeleteAsync(_user);
            if (!del.Succeeded)
            {
                var msg = string.Join(" ", del.Errors.Select(e => e.Description));
                Toast(msg.Length > 0 ? msg : "Delete failed.", "bad");
                return;
            }

            // Signing out happens only after the delete succeeded, through /logout: a circuit cannot
            // change the auth cookie. forceLoad reloads the app, so no circuit state survives.
            await NavigateWithLoadingAsync("/logout?returnUrl=/signup", "Redirecting.", forceLoad: true);
        }
        catch (Exception ex)
        {
            // The message of a thrown exception is shown. If the user was already deleted, the
            // redirect did not run.
            Toast(ex.Message, "bad");
        }
        finally
        {
            // Also reached after the redirect starts, so the button does not stay stuck in
            // "Deleting..." if the page stays open.
            _busyDel = false;
        }
    }

    /// <summary>
    /// Signs out through a full reload to /logout, the same route the delete flow uses.
    /// </summary>
    private async Task SignOutAsync()
    {
        _busySignOut = true;
        _toast = null;

        try
        {
            await NavigateWithLoadingAsync("/logout", "Signing out.", forceLoad: true);
        }
        catch (Exception ex)
        {
            Toast(ex.Message, "bad");
        }
        finally
        {
            _busySignOut = false;
        }
    }

    /// <summary>
    /// Gathers the user, workspace, billing, counts and 50 newest sales, serialises them as
    /// indented JSON, and hands them to the browser as base64 for download. Any exception becomes a
    /// "bad" toast, and _busyExport is cleared in finally.
    /// </summary>
    private async Task ExportMyDataAsync()
    {
        if (_user is null) return;

        // Refuses cashiers even when the handler is invoked directly. The cashier view has no
        // export button.
        if (_isCashier)
        {
            Toast("This action is not available for Cashier accounts.", "warn");
            return;
        }

        _busyExport = true;
        _toast = null;

        try
        {
            await using var db = await DbFactory.CreateDbContextAsync();

            // With no workspace, the workspace and billing sections are left null and serialise as
            // JSON null.
            var ws = _user.WorkspaceId == Guid.Empty
                ? null
                : await db.Workspaces.AsNoTracking().FirstOrDefaultAsync(w => w.Id == _user.WorkspaceId);

            // Two separate COUNT queries over the user's workspace id. They count all rows, not
            // just the 50 sales exported below.
            var productsCount = await db.Products.AsNoTracking().Where(p => p.WorkspaceId == _user.WorkspaceId).CountAsync();
            var salesCount = await db.Sales.AsNoTracking().Where(s => s.WorkspaceId == _user.WorkspaceId).CountAsync();

            // Newest sales first, limited to 50. Only the listed columns are selected, so line
            // items and other sale fields are not included.
            var recentSales = await db.Sales.AsNoTracking()
                .Where(s => s.WorkspaceId == _user.WorkspaceId)
                .OrderByDescending(s => s.SaleUtc)
                .Take(50)
                .Select(s => new
                {
                    s.Id,
                    s.SaleNumber,
                    s.SaleUtc,
                    s.PaymentType,
                    s.Subtotal,
                    s.TaxTotal,
                    s.Total
                })
                .ToListAsync();

            var billing = _user.WorkspaceId == Guid.Empty
                ? null
                : await db.Set<WorkspaceBilling>().AsNoTracking().FirstOrDefaultAsync(x => x.WorkspaceId == _user.WorkspaceId);

            // An anonymous object whose property names become the JSON keys exactly as written.
            // recentSales is included under its own variable name.
            var payload = new
            {
                exportedUtc = DateTime.UtcNow,
                app = "Dorderex",
                user = new
                {
                    id = _user.Id,
                    email = _user.Email,
                    phone = _user.PhoneNumber,
                    workspaceId = _user.WorkspaceId
                },
                workspace = ws is null ? null : new
                {
                    id = ws.Id,
                    name = ws.Name,
                    selectedPlan = ws.SelectedPlan,
                    isSetupComplete = ws.IsSetupComplete,
                    setupCompletedUtc = ws.SetupCompletedUtc
                },
                billing = billing is null ? null : new
                {
                    trialEndsUtc = billing.TrialEndsUtc,
                    monthlyPlan = billing.MonthlyPlan,
                    paidThruUtc = billing.PaidThruUtc,
                    graceUntilUtc = billing.GraceUntilUtc,
                    hasLocalLicense = billing.HasLocalLicense,
                    hasLicenseUpdates = billing.HasLicenseUpdates,
                    updatesUntilUtc = billing.UpdatesUntilUtc,
                    hasCloudSync = billing.HasCloudSync,
                    cloudSyncPaidThruUtc = billing.CloudSyncPaidThruUtc
                },
                counts = new
                {
                    products = productsCount,
                    sales = salesCount,
                    recentSales = recentSales.Count
                },
                recentSales
            };

            // Indented output keeps the downloaded file readable. Default options leave property
            // names as written.
            var json = JsonSerializer.Serialize(payload, new JsonSerializerOptions { WriteIndented = true });
            // Base64 lets the UTF-8 bytes pass through JS interop as one string. stDownload
            // decodes them with atob before building the Blob.
            var base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

            var safeEmail = (_user.Email ?? "user").Replace("@", "_at_").Replace(".", "_");
            // The timestamp is in UTC. Example: "Dorderex_export_user_20240105_143000.json" for
            // 14:30:00 UTC.
            var filename = $"Dorderex_export_{safeEmail}_{DateTime.UtcNow:yyyyMMdd_HHmmss}.json";

            // Calls the stDownload function defined in DownloadScript, passing the file name, the
            // MIME type and the base64 content.
            await JS.InvokeVoidAsync("stDownload", filename, "application/json", base64);

            Toast("Export downloaded.", "ok");
        }
        catch (Exception ex)
        {
            Toast(ex.Message, "bad");
        }
        finally
        {
            _busyExport = false;
        }
    }

    /// <summary>
    /// Validation rules for the password form. EditForm checks them before ChangePasswordAsync
    /// runs, and Identity may apply further rules of its own.
    /// </summary>
    private sealed class ChangePasswordModel
    {
        [Required]
        public string CurrentPassword { get; set; } = "";

        [Required]
        [MinLength(8)]
        public string NewPassword { get; set; } = "";

        /// <summary>
        /// Compare checks this field against NewPassword, so "abcdefgh" and "abcdefgH" fail with
        /// the custom message.
        /// </summary>
        [Required]
        [Compare(nameof(NewPassword), ErrorMessage = "Passwords do not match.")]
        public string ConfirmNewPassword { get; set; } = "";
    }

    /// <summary>
    /// Both fields are only required here. The exact DELETE text and the password check are
    /// enforced in DeleteAccountAsync.
    /// </summary>
    private sealed class DeleteAccountModel
    {
        [Required]
        public string ConfirmText { get; set; } = "";

        [Required]
        public string Password { get; set; } = "";
    }

    /// <summary>
    /// Readonly keeps the same instance as the EditForm Model for the component's whole life, so
    /// EditForm keeps its EditContext and validation state across renders.
    /// </summary>
    private readonly ChangePasswordModel _pw = new();
    private readonly DeleteAccountModel _del = new();

    /// <summary>
    /// Decodes the base64 string to bytes and wraps them in a Blob with the given type, or
    /// application/octet-stream if none is given. It clicks a temporary anchor with the download
    /// attribute, removes the anchor, and revokes the object URL after 5 seconds so the download
    /// can start first. Failures are logged and reported with an alert.
    /// </summary>
    private const string DownloadScript = """
<script>
    window.stDownload = (filename, contentType, base64) => {
        try {
            const bytes = Uint8Array.from(atob(base64), c => c.charCodeAt(0));
            const blob = new Blob([bytes], { type: contentType || "application/octet-stream" });
            const url = URL.createObjectURL(blob);

            const a = document.createElement("a");
            a.href = url;
            a.download = filename || "download";
            document.body.appendChild(a);
            a.click();
            a.remove();

            setTimeout(() => URL.revokeObjectURL(url), 5000);
        } catch (e) {
            console.error("stDownload failed", e);
            alert("Download failed. See console for details.");
        }
    };
</script>
""";

    /// <summary>
    /// Styles for this page: the hero, cards, rows, form inputs, alerts, and the plan-* pill
    /// classes that GetPlanBadgeClass returns. A media query collapses the grid below 991.98px. It
    /// also carries skeleton rules, dark overrides shared with vendor pages, and light-theme
    /// overrides for the sync-status block.
    /// </summary>
    private const string PageStyles = """
<style>
    .db-shell {
        width: 100%;
        max-width: 1475px;
        margin: 0 auto;
    }

    .pg-hero {
        padding: 4px 0 2px;
        margin-bottom: 14px;
    }

    .pg-hero-top {
        display: flex;
        flex-wrap: wrap;
        justify-content: space-between;
        align-items: flex-start;
        gap: 14px;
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

    .pg-title {
        margin: 0 0 5px;
        color: #fff;
        font-weight: 950;
        letter-spacing: -.02em;
        font-size: clamp(1.8rem, 2.9vw, 2.35rem);
        line-height: 1.05;
    }

    .pg-sub {
        margin: 0;
        color: rgba(234,242,255,.72);
        font-weight: 760;
        line-height: 1.5;
        max-width: 74ch;
    }

    .pg-hero-actions {
        display: flex;
        flex-wrap: wrap;
        gap: 10px;
        align-items: center;
    }

    .ac-pill {
        display: inline-flex;
        align-items: center;
        gap: 6px;
        padding: 7px 11px;
        border-radius: 999px;
        font-size: .8rem;
        font-weight: 900;
        border: 1px solid rgba(255,255,255,.12);
        background: rgba(255,255,255,.06);
        color: #fff;
        white-space: nowrap;
    }

        .ac-pill.ok {
            border-color: rgba(34,197,94,0.28);
            background: rgba(34,197,94,0.12);
            color: #dcfce7;
        }

        .ac-pill.warn {
            border-color: rgba(245,158,11,0.28);
            background: rgba(245,158,11,0.12);
            color: #fdecc8;
        }

        .ac-pill.bad {
            border-color: rgba(239,68,68,0.28);
            background: rgba(239,68,68,0.12);
            color: #ffd4d4;
        }

    .ac-alert {
        border-radius: 14px;
        padding: 12px 14px;
        font-weight: 760;
        margin-bottom: 14px;
    }

        .ac-alert.ok {
            border: 1px solid rgba(34,197,94,0.30);
            background: rgba(34,197,94,0.10);
            color: #dcfce7;
        }

        .ac-alert.warn {
            border: 1px solid rgba(245,158,11,0.30);
            background: rgba(245,158,11,0.10);
            color: #fdecc8;
        }

        .ac-alert.bad {
            border: 1px solid rgba(239,68,68,0.35);
            background: rgba(239,68,68,0.10);
            color: #ffd4d4;
        }

    .ac-grid {
        display: grid;
        grid-template-columns: minmax(0, 1.12fr) minmax(320px, .88fr);
        gap: 14px;
    }

    .ac-wrap-narrow {
        max-width: 760px;
    }

    .ac-card {
        border-radius: 18px;
        border: 1px solid rgba(255,255,255,0.10);
        background: rgba(255,255,255,0.04);
        padding: 16px;
        margin-bottom: 14px;
        box-shadow: 0 10px 26px rgba(0,0,0,.14);
    }

    .ac-card-danger {
        border-color: rgba(239,68,68,0.20);
        background: rgba(239,68,68,0.06);
    }

    .ac-card-head {
        display: flex;
        flex-wrap: wrap;
        justify-content: space-between;
        align-items: flex-start;
        gap: 10px;
        margin-bottom: 12px;
    }

    .ac-card-title {
        font-weight: 950;
        font-size: 1.02rem;
        color: #fff;
        margin-bottom: 4px;
    }

    .ac-card-sub {
        color: rgba(234,242,255,.68);
        font-size: .92rem;
        font-weight: 760;
        line-height: 1.4;
    }

    .ac-meta {
        display: grid;
        gap: 10px;
    }

    .ac-row {
        display: flex;
        align-items: flex-start;
        justify-content: space-between;
        gap: 14px;
        padding: 10px 0;
        border-bottom: 1px solid rgba(255,255,255,0.08);
    }

        .ac-row:last-child {
            border-bottom: 0;
            padding-bottom: 0;
        }

    .ac-k {
        color: rgba(234,242,255,.60);
        font-size: .82rem;
        font-weight: 900;
        text-transform: uppercase;
        letter-spacing: .06em;
        min-width: 110px;
    }

    .ac-v {
        color: #fff;
        font-weight: 850;
        text-align: right;
        min-width: 0;
        word-break: break-word;
    }

    .ac-divider {
        height: 1px;
        background: rgba(255,255,255,0.10);
        margin: 14px 0;
    }

    .ac-form-grid {
        display: grid;
        gap: 12px;
    }

    .ac-label {
        font-size: .78rem;
        font-weight: 900;
        color: rgba(234,242,255,0.72);
        letter-spacing: .08em;
        text-transform: uppercase;
        margin-bottom: 6px;
    }

    .ac-input {
        background: rgba(255,255,255,0.06);
        border: 1px solid rgba(255,255,255,0.18);
        color: rgba(234,242,255,0.98) !important;
        caret-color: rgba(234,242,255,0.98) !important;
        border-radius: 12px;
        min-height: 42px;
        font-weight: 800;
        letter-spacing: .01em;
        box-shadow: none;
        width: 100%;
        padding: .625rem .875rem;
    }

        .ac-input::placeholder {
            color: rgba(234,242,255,0.62) !important;
            font-weight: 700;
        }

        .ac-input:focus {
            outline: none;
            border-color: rgba(56,189,248,0.90);
            box-shadow: 0 0 0 .15rem rgba(56,189,248,.25);
            background: rgba(255,255,255,0.07);
        }

    .ac-help {
        font-size: .9rem;
        color: var(--st-muted);
        font-weight: 650;
        line-height: 1.45;
    }

    .ac-actions {
        display: flex;
        flex-wrap: wrap;
        gap: 10px;
    }

    .ac-stack {
        display: grid;
        gap: 10px;
    }

    .ac-note {
        border-radius: 12px;
        border: 1px solid rgba(255,255,255,0.10);
        background: rgba(255,255,255,0.04);
        color: rgba(234,242,255,.78);
        padding: 12px;
        font-weight: 760;
        line-height: 1.45;
    }

    .ac-note-danger {
        border-color: rgba(239,68,68,0.22);
        background: rgba(239,68,68,0.08);
        color: rgba(255,210,210,0.96);
    }

    .ac-kbd {
        display: inline-block;
        padding: 2px 8px;
        border-radius: 8px;
        border: 1px solid rgba(255,255,255,.16);
        background: rgba(255,255,255,.06);
        color: #fff;
        font-size: .82rem;
        font-weight: 900;
    }

    .validation-message {
        color: #ffd4d4;
        font-size: .86rem;
        font-weight: 700;
        margin-top: 6px;
        display: block;
    }

    .validation-summary-errors {
        border-radius: 12px;
        border: 1px solid rgba(239,68,68,0.30);
        background: rgba(239,68,68,0.10);
        color: #ffd4d4;
        padding: 10px 12px;
        font-weight: 700;
        margin-bottom: 10px;
    }

        .validation-summary-errors ul {
            margin: 0;
            padding-left: 1.2rem;
        }

    @media (max-width: 991.98px) {
        .ac-grid {
            grid-template-columns: 1fr;
        }

        .ac-row {
            flex-direction: column;
            align-items: flex-start;
        }

        .ac-v {
            text-align: left;
        }
    }

    .ac-local-highlight {
        border: 1px solid rgba(59,130,246,0.34);
        background: linear-gradient(180deg, rgba(59,130,246,0.16), rgba(59,130,246,0.08));
        color: #eaf2ff;
        border-radius: 18px;
        padding: 16px;
        margin-bottom: 14px;
        box-shadow: 0 14px 34px rgba(0,0,0,.16);
    }

    .ac-local-highlight-head {
        display: flex;
        align-items: flex-start;
        gap: 12px;
        margin-bottom: 8px;
    }

    .ac-local-highlight-icon {
        width: 42px;
        height: 42px;
        border-radius: 14px;
        display: inline-flex;
        align-items: center;
        justify-content: center;
        background: rgba(255,255,255,.10);
        border: 1px solid rgba(255,255,255,.14);
        color: #fff;
        font-size: 1.15rem;
        flex: 0 0 42px;
    }

    .ac-local-highlight-title {
        margin: 0;
        color: #fff;
        font-weight: 950;
        font-size: 1.02rem;
        line-height: 1.2;
    }

    .ac-local-highlight-sub {
        margin: 4px 0 0;
        color: rgba(234,242,255,.82);
        font-weight: 760;
        line-height: 1.5;
    }

    .ac-local-highlight-pills {
        display: flex;
        flex-wrap: wrap;
        gap: 8px;
        margin-top: 12px;
    }

    .ac-loading-shell {
        display: grid;
        gap: 18px;
    }

    .ac-loading-note {
        display: flex;
        align-items: center;
        gap: 10px;
        margin-bottom: 2px;
        color: rgba(234,242,255,.78);
        font-weight: 800;
        letter-spacing: .01em;
    }

    .ac-loading-dot {
        width: 10px;
        height: 10px;
        border-radius: 999px;
        background: rgba(56,189,248,.95);
        box-shadow: 0 0 0 0 rgba(56,189,248,.45);
        animation: ac-loading-pulse 1.5s ease-in-out infinite;
        flex: 0 0 auto;
    }

    @keyframes ac-loading-pulse {
        0% {
            transform: scale(.95);
            box-shadow: 0 0 0 0 rgba(56,189,248,.45);
        }

        70% {
            transform: scale(1);
            box-shadow: 0 0 0 10px rgba(56,189,248,0);
        }

        100% {
            transform: scale(.95);
            box-shadow: 0 0 0 0 rgba(56,189,248,0);
        }
    }

    .ac-loading-note-sub {
        color: rgba(234,242,255,.58);
        font-weight: 700;
        font-size: .92rem;
        margin-left: 4px;
    }

    .ac-loading-panel {
        border-radius: 22px;
        border: 1px solid rgba(255,255,255,.10);
        background: rgba(255,255,255,.03);
        padding: 18px;
        box-shadow: 0 16px 34px rgba(0,0,0,.16);
    }

    .ac-skel {
        position: relative;
        overflow: hidden;
        border-radius: 14px;
        background: rgba(255,255,255,.06);
    }

        .ac-skel::after {
            content: "";
            position: absolute;
            inset: 0;
            transform: translateX(-100%);
            background: linear-gradient( 90deg, transparent 0%, rgba(255,255,255,.08) 45%, rgba(255,255,255,.16) 50%, rgba(255,255,255,.08) 55%, transparent 100% );
            animation: ac-skel-shimmer 1.35s infinite;
        }

    @keyframes ac-skel-shimmer {
        100% {
            transform: translateX(100%);
        }
    }

    .ac-skel-hero {
        display: flex;
        justify-content: space-between;
        align-items: flex-start;
        gap: 14px;
        flex-wrap: wrap;
    }

    .ac-skel-hero-main {
        display: grid;
        gap: 10px;
        min-width: 0;
        flex: 1 1 520px;
    }

    .ac-skel-line-sm {
        width: 140px;
        height: 12px;
        border-radius: 999px;
    }

    .ac-skel-line-md {
        width: min(420px, 90%);
        height: 12px;
        border-radius: 999px;
    }

    .ac-skel-line-lg {
        width: min(560px, 100%);
        height: 14px;
        border-radius: 999px;
    }

    .ac-skel-pill {
        width: 118px;
        height: 34px;
        border-radius: 999px;
    }

    .ac-skel-grid {
        display: grid;
        grid-template-columns: minmax(0, 1.12fr) minmax(320px, .88fr);
        gap: 14px;
    }

    .ac-skel-stack {
        display: grid;
        gap: 14px;
    }

    .ac-skel-card {
        border-radius: 18px;
        border: 1px solid rgba(255,255,255,.08);
        background: rgba(255,255,255,.025);
        padding: 16px;
    }

    .ac-skel-head {
        display: flex;
        justify-content: space-between;
        align-items: flex-start;
        gap: 10px;
        margin-bottom: 12px;
    }

    .ac-skel-head-copy {
        display: grid;
        gap: 8px;
        width: 100%;
    }

    .ac-skel-title {
        width: 150px;
        height: 14px;
        border-radius: 999px;
    }

    .ac-skel-sub {
        width: min(320px, 100%);
        height: 12px;
        border-radius: 999px;
    }

    .ac-skel-row {
        display: flex;
        justify-content: space-between;
        gap: 14px;
        padding: 10px 0;
        border-top: 1px solid rgba(255,255,255,.08);
    }

        .ac-skel-row:first-of-type {
            border-top: 0;
            padding-top: 0;
        }

    .ac-skel-key {
        width: 90px;
        height: 12px;
        border-radius: 999px;
    }

    .ac-skel-val {
        width: 160px;
        height: 14px;
        border-radius: 999px;
        margin-left: auto;
    }

    .ac-skel-note {
        margin-top: 12px;
        width: 100%;
        height: 52px;
        border-radius: 12px;
    }

    .ac-skel-form {
        display: grid;
        gap: 12px;
    }

    .ac-skel-field {
        display: grid;
        gap: 6px;
    }

    .ac-skel-label {
        width: 120px;
        height: 11px;
        border-radius: 999px;
    }

    .ac-skel-input {
        width: 100%;
        height: 42px;
        border-radius: 12px;
    }

    .ac-skel-actions {
        display: flex;
        gap: 10px;
        flex-wrap: wrap;
    }

    .ac-skel-btn {
        width: 132px;
        height: 40px;
        border-radius: 12px;
    }

    .ac-skel-help {
        width: min(320px, 100%);
        height: 12px;
        border-radius: 999px;
    }

    @media (max-width: 991.98px) {
        .ac-skel-grid {
            grid-template-columns: 1fr;
        }

        .ac-skel-row {
            flex-direction: column;
            align-items: flex-start;
        }

        .ac-skel-val {
            margin-left: 0;
        }
    }

    /* =========================================================
       Public Vendor Page Style Fix
       Use on: discounts, lookup, receipt, receipts
       ========================================================= */

    .db-shell,
    .vendor-public-page,
    .st-card,
    .st-section,
    .vd-panel,
    .vd-stat,
    .st-vendor-storebar,
    .rc-metric-card,
    .rc-receipt-stage,
    .receipt-box {
        color: rgba(234,242,255,.92);
    }

    /* Main surfaces */
    .st-card,
    .st-section,
    .vd-panel,
    .vd-stat,
    .st-vendor-storebar,
    .rc-metric-card,
    .rc-receipt-stage,
    .receipt-box,
    .vendor-lookup-help-card,
    .vendor-lookup-price-card,
    .vendor-lookup-stat {
        background: linear-gradient(180deg, rgba(15,23,42,.98), rgba(15,23,42,.94)) !important;
        border: 1px solid rgba(148,163,184,.22) !important;
        box-shadow: 0 18px 42px rgba(0,0,0,.22);
    }

    /* Primary text */
    .st-title,
    .st-modal-title,
    .vd-panel-title,
    .vd-stat-value,
    .vd-name,
    .vd-value,
    .vendor-lookup-product-name,
    .vendor-lookup-help-title,
    .vendor-lookup-price,
    .vendor-lookup-stat-value,
    .vendor-lookup-empty-title,
    .rc-metric-value,
    .rc-receipt-stage-title,
    .receipt-header,
    .receipt-item,
    .receipt-money,
    .receipt-total-row,
    .fw-bold,
    .fw-semibold,
    strong {
        color: #ffffff !important;
    }

    /* Muted/sub text */
    .st-muted,
    .st-help,
    .st-modal-subtitle,
    .vd-sub,
    .vd-muted,
    .vd-panel-sub,
    .vendor-lookup-help-sub,
    .vendor-lookup-empty-sub,
    .vendor-lookup-price-label,
    .vendor-lookup-stat-label,
    .rc-metric-label,
    .rc-receipt-stage-sub,
    .pg-sub,
    .pg-meta-text,
    .receipt-sub,
    .receipt-qty,
    .receipt-line-meta,
    .receipt-footer {
        color: rgba(203,213,225,.78) !important;
    }

    /* Buttons */
    .st-btn-primary {
        background: linear-gradient(135deg, #2563eb, #0891b2) !important;
        border-color: rgba(125,211,252,.55) !important;
        color: #ffffff !important;
    }

    .st-btn-outline {
        background: rgba(15,23,42,.76) !important;
        border: 1px solid rgba(125,211,252,.36) !important;
        color: rgba(224,242,254,.95) !important;
    }

        .st-btn-outline:hover {
            background: rgba(56,189,248,.14) !important;
            border-color: rgba(125,211,252,.62) !important;
            color: #ffffff !important;
        }

    /* Inputs */
    .st-input,
    .st-select,
    .form-control,
    .form-select {
        background: rgba(15,23,42,.94) !important;
        border: 1px solid rgba(148,163,184,.28) !important;
        color: rgba(248,250,252,.96) !important;
    }

        .st-input::placeholder,
        .form-control::placeholder {
            color: rgba(203,213,225,.58) !important;
        }

        .form-select option,
        .st-select option {
            background: #0f172a;
            color: #f8fafc;
        }

    .st-label,
    label {
        color: rgba(226,232,240,.90) !important;
        font-weight: 850;
    }

    /* Tables */
    table,
    .table {
        --bs-table-bg: transparent;
        --bs-table-color: rgba(234,242,255,.92);
        --bs-table-border-color: rgba(148,163,184,.20);
        --bs-table-striped-bg: rgba(255,255,255,.035);
        --bs-table-hover-bg: rgba(56,189,248,.08);
        color: rgba(234,242,255,.92) !important;
    }

    thead th {
        background: rgba(30,41,59,.98) !important;
        color: rgba(226,232,240,.94) !important;
        border-bottom: 1px solid rgba(148,163,184,.26) !important;
        font-weight: 900;
    }

    tbody td {
        color: rgba(234,242,255,.90) !important;
        border-top: 1px solid rgba(148,163,184,.16) !important;
    }

    tbody tr:hover td {
        background: rgba(56,189,248,.07) !important;
    }

    /* Badges / pills */
    .st-badge,
    .vd-badge,
    .rc-tag,
    .st-vendor-storebar-pill,
    .vendor-lookup-code-pill,
    .vendor-lookup-enter-pill {
        color: rgba(248,250,252,.94) !important;
        border: 1px solid rgba(148,163,184,.24) !important;
        background: rgba(15,23,42,.76) !important;
    }

    .st-badge-ok,
    .vd-badge-active {
        background: rgba(34,197,94,.16) !important;
        border-color: rgba(134,239,172,.32) !important;
        color: rgba(220,252,231,.96) !important;
    }

    .st-badge-warn {
        background: rgba(245,158,11,.16) !important;
        border-color: rgba(251,191,36,.36) !important;
        color: rgba(254,243,199,.96) !important;
    }

    .st-badge-danger,
    .vd-alert.bad {
        background: rgba(239,68,68,.16) !important;
        border-color: rgba(252,165,165,.36) !important;
        color: rgba(254,226,226,.96) !important;
    }

    /* Empty and alert states */
    .st-empty,
    .vd-empty,
    .vendor-lookup-empty {
        background: rgba(15,23,42,.76) !important;
        border: 1px dashed rgba(148,163,184,.32) !important;
        color: rgba(203,213,225,.82) !important;
    }

    /* Modal */
    .st-modal {
        background: linear-gradient(180deg, rgba(15,23,42,.99), rgba(15,23,42,.96)) !important;
        border: 1px solid rgba(148,163,184,.24) !important;
        color: rgba(234,242,255,.92) !important;
    }

    .st-modal-header,
    .st-modal-footer {
        border-color: rgba(148,163,184,.18) !important;
    }

    /* Bootstrap overrides */
    .text-dark {
        color: rgba(248,250,252,.94) !important;
    }

    .text-muted {
        color: rgba(203,213,225,.76) !important;
    }

    .ac-pill.plan-marketplace-sync,
    .ac-pill.plan-marketplace-connection,
    .ac-pill.plan-local-marketplace {
        border-color: rgba(168,85,247,.34);
        background: rgba(168,85,247,.14);
        color: #f3e8ff;
    }

    .ac-pill.plan-local,
    .ac-pill.plan-local-vendor-market {
        border-color: rgba(34,197,94,.30);
        background: rgba(34,197,94,.12);
        color: #dcfce7;
    }

    .ac-pill.plan-essential {
        border-color: rgba(148,163,184,.30);
        background: rgba(148,163,184,.12);
        color: #e5e7eb;
    }

    .ac-pill.plan-growth {
        border-color: rgba(34,197,94,.30);
        background: rgba(34,197,94,.12);
        color: #dcfce7;
    }

    .ac-pill.plan-marketplace {
        border-color: rgba(168,85,247,.34);
        background: rgba(168,85,247,.14);
        color: #f3e8ff;
    }

    .ac-pill.plan-trial {
        border-color: rgba(56,189,248,.34);
        background: rgba(56,189,248,.12);
        color: #e0f2fe;
    }


    /* Default Dorderex dark theme */
    .ac-sync-status {
        display: flex;
        gap: 12px;
        margin-top: 14px;
        padding: 13px 14px;
        border-radius: 16px;
        border: 1px solid rgba(168,85,247,.34);
        background: linear-gradient(180deg, rgba(168,85,247,.16), rgba(168,85,247,.10));
    }

    .ac-sync-status-icon {
        width: 38px;
        height: 38px;
        border-radius: 12px;
        display: inline-flex;
        align-items: center;
        justify-content: center;
        background: rgba(168,85,247,.20);
        border: 1px solid rgba(168,85,247,.34);
        color: #d8b4fe;
        flex: 0 0 auto;
    }

    .ac-sync-status-title {
        color: #ffffff !important;
        font-weight: 950;
        margin-bottom: 2px;
    }

    .ac-sync-status-sub {
        color: rgba(234,242,255,.90) !important;
        font-weight: 760;
        line-height: 1.55;
    }

    /* Public owner/light theme override */
    .owner-public-shell .ac-sync-status,
    .public-login-shell .ac-sync-status {
        border-color: rgba(168,85,247,.24) !important;
        background: #faf5ff !important;
    }

    .owner-public-shell .ac-sync-status-icon,
    .public-login-shell .ac-sync-status-icon {
        background: #f3e8ff !important;
        border-color: #e9d5ff !important;
        color: #7c3aed !important;
    }

    .owner-public-shell .ac-sync-status-title,
    .public-login-shell .ac-sync-status-title {
        color: #1e293b !important;
    }

    .owner-public-shell .ac-sync-status-sub,
    .public-login-shell .ac-sync-status-sub {
        color: #475569 !important;
    }
</style>
""";
}
