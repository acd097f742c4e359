/*
 * Builds an interactive server page that lists vendor-to-location assignments for the signed-in
 * user's workspace and lets users add, edit and delete them in modal dialogs. OnInitializedAsync
 * sends local-mode, signed-out and unpermitted users elsewhere, then LoadAsync fills the vendor,
 * location and assignment lists. BuildRenderTree draws the page from that state, and button
 * handlers flip the ShowEditor and ShowDeleteConfirm flags and the Edit* form fields. SaveAsync
 * and DeleteAsync each open a fresh database context, scope every query by the workspace from
 * GetWorkspaceIdAsync, write, then reload everything through LoadAsync. After a save, vendor
 * products with no location are moved to the vendor's current default location.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Components.Shared;
using Dorderex.UI.Layout.Owner;
using Dorderex.UI.Security;
using Dorderex.Core.AppMode;
using Dorderex.UI.Services;

namespace Dorderex.UI.Pages.Owner.VendorManagement
{
    using Vendor = Dorderex.Data.Entities.Vendor;

    /// <summary>
    /// The page answers at /owner/vendor-assignments inside the owner portal layout, and only users
    /// in the Admin or Manager role may reach it. OnInitializedAsync adds a further permission
    /// check after that.
    /// </summary>
    [Microsoft.AspNetCore.Authorization.Authorize(Roles = "Admin,Manager")]
    [Layout(typeof(OwnerPortalLayout))]
    [Route("/owner/vendor-assignments")]
    [VendorAssignments.InteractiveServerRenderModeAttribute]
    public class VendorAssignments : ComponentBase
    {
        /// <summary>
        /// Services injected by the framework. DbFactory is used to create a short-lived context
        /// for each load, save or delete, so no context outlives one operation.
        /// </summary>
        [Inject] private IAppMode AppMode { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;
        [Inject] private AuthenticationStateProvider AuthProvider { get; set; } = default!;
        [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
        /// <summary>
        /// Shown at the start of initialization, save and delete, and hidden in their finally
        /// blocks, so it is cleared on every exit path, including early returns and redirects.
        /// </summary>
        [Inject] private VendorLoadingState LoadingState { get; set; } = default!;

        /// <summary>
        /// Rows loaded by LoadAsync with Vendor and Location included. They are read without
        /// tracking, so they are only for display and are never attached for writing.
        /// </summary>
        private List<VendorLocationAssignment> Items = new();
        /// <summary>
        /// Vendors and locations of the workspace, used both to fill the editor's dropdowns and to
        /// decide whether assignments can be created at all.
        /// </summary>
        private List<Vendor> VendorOptions = new();
        private List<Location> LocationOptions = new();

        /// <summary>
        /// PageError shows in the banner above the page content, and ModalError shows inside the
        /// editor; a null or whitespace value hides each one.
        /// </summary>
        private string? PageError;
        private string? ModalError;

        /// <summary>
        /// Starts true so the first render, before LoadAsync finishes, shows the loading text
        /// rather than the empty state.
        /// </summary>
        private bool IsLoading = true;

        private bool ShowEditor;
        /// <summary>
        /// Null means the editor is adding a new row. Otherwise it holds the listed row being
        /// edited, and SaveAsync uses only its Id to re-read the row from the database.
        /// </summary>
        private VendorLocationAssignment? EditTarget;

        /// <summary>
        /// Form fields bound to the editor inputs. OpenAdd and OpenEdit set them, and SaveAsync
        /// reads them; CloseEditor leaves them as they are.
        /// </summary>
        private int? EditVendorId;
        private int? EditLocationId;
        private DateTime EditStartDate = DateTime.Today;
        private DateTime? EditEndDate;
        private decimal? EditMonthlyRentOverride;
        private bool EditIsPrimary = true;

        /// <summary>
        /// State of the delete dialog. AskDelete fills it, and CloseDeleteConfirm or a successful
        /// delete clears it.
        /// </summary>
        private bool ShowDeleteConfirm;
        private VendorLocationAssignment? DeleteTarget;
        private string? DeleteError;

        /// <summary>
        /// Label for the delete dialog, such as a vendor name and a location code joined by an
        /// arrow. It relies on the Vendor and Location navigations that LoadAsync includes, and a
        /// missing navigation leaves that side blank.
        /// </summary>
        private string DeleteTargetLabel =>
            DeleteTarget is null
                ? ""
                : $"{DeleteTarget.Vendor?.DisplayName} → {DeleteTarget.Location?.LocationCode}";

        /// <summary>
        /// Looks up the chosen location id in LocationOptions. A null id, or an id that is not in
        /// the list, gives null, and then no location details box is drawn.
        /// </summary>
        private Location? SelectedLocation =>
            EditLocationId.HasValue
                ? LocationOptions.FirstOrDefault(x => x.Id == EditLocationId.Value)
                : null;

        /// <summary>
        /// Rent shown in the editor. The override wins, then the selected location's default, then
        /// zero. For example, with no override and a default of 250 it shows 250 in the current
        /// culture's currency format.
        /// </summary>
        private string EffectiveRentPreview =>
            (EditMonthlyRentOverride ?? SelectedLocation?.DefaultMonthlyRent ?? 0m)
            .ToString("C");

        /// <summary>
        /// Any non-null override, zero included, counts as an override here, which matches the
        /// Override label in the table rows.
        /// </summary>
        private string EffectiveRentSourceText =>
            EditMonthlyRentOverride is not null
                ? "Using assignment override."
                : "Using location default rent.";

        /// <summary>
        /// Style rules emitted as raw markup on every render so they apply as a style element on
        /// the page. The media queries step the summary grid from five columns to three, two and
        /// then one as the width falls past 1100, 980 and 560 pixels. Under 576 pixels the editor
        /// becomes a near full-screen sheet.
        /// </summary>
        private const string PageStyles = "<style>\r\n    .db-shell {\r\n        width: 100%;\r\n        max-width: 1475px;\r\n        margin: 0 auto;\r\n    }\r\n\r\n    .pg-hero {\r\n        padding: 4px 0 2px;\r\n        margin-bottom: 14px;\r\n    }   \r\n\r\n    .pg-title {\r\n        margin: 0 0 5px;\r\n        color: #fff;\r\n        font-weight: 950;\r\n        font-size: clamp(1.7rem, 2.8vw, 2.25rem);\r\n        line-height: 1.05;\r\n    }\r\n\r\n    .pg-sub {\r\n        margin: 0;\r\n        color: rgba(234,242,255,.72);\r\n        font-weight: 760;\r\n        line-height: 1.5;\r\n        max-width: 74ch;\r\n    }\r\n\r\n    .pg-hero-actions {\r\n        display: flex;\r\n        flex-wrap: wrap;\r\n        gap: 10px;\r\n        align-items: center;\r\n    }\r\n\r\n    .as-summary {\r\n        display: grid;\r\n        grid-template-columns: repeat(5, 1fr);\r\n        gap: 10px;\r\n        margin-bottom: 14px;\r\n    }\r\n\r\n    .as-summary-card {\r\n        border-radius: 16px;\r\n        background: rgba(255,255,255,0.05);\r\n        border: 1px solid rgba(255,255,255,0.12);\r\n        padding: 12px;\r\n    }\r\n\r\n    .as-summary-label {\r\n        font-size: .75rem;\r\n        font-weight: 900;\r\n        color: rgba(234,242,255,.60);\r\n        text-transform: uppercase;\r\n    }\r\n\r\n    .as-summary-value {\r\n        font-size: 1.2rem;\r\n        font-weight: 950;\r\n        color: #fff;\r\n    }\r\n\r\n    .as-empty {\r\n        border-radius: 16px;\r\n        border: 1px solid rgba(255,255,255,0.12);\r\n        background: rgba(255,255,255,0.04);\r\n        padding: 18px;\r\n    }\r\n\r\n    .as-row-main {\r\n        font-weight: 900;\r\n        color: #fff;\r\n    }\r\n\r\n    .as-row-sub {\r\n        font-size: .9rem;\r\n        color: rgba(234,242,255,.65);\r\n        margin-top: 4px;\r\n    }\r\n\r\n    .as-meta {\r\n        display: flex;\r\n        flex-wrap: wrap;\r\n        gap: 6px;\r\n        margin-top: 6px;\r\n    }\r\n\r\n    .as-pill {\r\n        display: inline-flex;\r\n        align-items: center;\r\n        padding: 4px 8px;\r\n        border-radius: 999px;\r\n        border: 1px solid rgba(255,255,255,0.12);\r\n        background: rgba(255,255,255,0.05);\r\n        color: rgba(234,242,255,0.85);\r\n        font-size: .78rem;\r\n        font-weight: 800;\r\n    }\r\n\r\n    .as-actions {\r\n        display: inline-flex;\r\n        flex-wrap: wrap;\r\n        gap: 8px;\r\n        justify-content: flex-end;\r\n    }\r\n\r\n    .as-modal-grid .st-label {\r\n        margin-bottom: 6px;\r\n    }\r\n\r\n    .as-check {\r\n        display: flex;\r\n        align-items: center;\r\n        gap: 10px;\r\n        margin-top: 6px;\r\n    }\r\n\r\n        .as-check label {\r\n            margin: 0;\r\n            font-weight: 800;\r\n            cursor: pointer;\r\n        }\r\n\r\n        .as-check input {\r\n            cursor: pointer;\r\n        }\r\n\r\n    .st-form-alert {\r\n        border: 1px solid rgba(239, 68, 68, 0.35);\r\n        background: rgba(239, 68, 68, 0.08);\r\n        border-radius: 10px;\r\n        padding: 12px 14px;\r\n    }\r\n\r\n    .st-form-alert-title {\r\n        font-weight: 900;\r\n        color: rgba(234, 242, 255, 0.95);\r\n        font-size: 0.95rem;\r\n        margin-bottom: 4px;\r\n    }\r\n\r\n    .st-form-alert-text {\r\n        color: rgba(234, 242, 255, 0.75);\r\n        font-weight: 700;\r\n        font-size: 0.9rem;\r\n    }\r\n\r\n    .st-delete-box {\r\n        border-radius: 14px;\r\n        border: 1px solid rgba(239,68,68,0.26);\r\n        background: rgba(239,68,68,0.08);\r\n        padding: 14px;\r\n    }\r\n\r\n    .st-delete-name {\r\n        font-weight: 900;\r\n        color: rgba(234,242,255,0.95);\r\n        margin-bottom: 4px;\r\n    }\r\n\r\n    .as-help-box {\r\n        border-radius: 12px;\r\n        border: 1px solid rgba(56,189,248,0.18);\r\n        background: rgba(56,189,248,0.07);\r\n        padding: 12px 14px;\r\n        margin-top: 12px;\r\n    }\r\n\r\n    .as-help-title {\r\n        color: #fff;\r\n        font-weight: 900;\r\n        margin-bottom: 4px;\r\n    }\r\n\r\n    .as-help-text {\r\n        color: rgba(234,242,255,.75);\r\n        font-weight: 760;\r\n        line-height: 1.45;\r\n    }\r\n\r\n    .as-actions-icons {\r\n        display: inline-flex;\r\n        gap: 6px;\r\n        justify-content: flex-end;\r\n        flex-wrap: nowrap;\r\n        white-space: nowrap;\r\n    }\r\n\r\n    .st-icon-btn {\r\n        width: 34px;\r\n        height: 34px;\r\n        min-width: 34px;\r\n        border-radius: 10px;\r\n        padding: 0;\r\n        display: inline-flex;\r\n        align-items: center;\r\n        justify-content: center;\r\n        border: 1px solid rgba(255,255,255,0.14);\r\n        background: rgba(255,255,255,0.04);\r\n        color: rgba(234,242,255,0.92);\r\n        transition: all .15s ease;\r\n    }\r\n\r\n        .st-icon-btn:hover {\r\n            background: rgba(255,255,255,0.07);\r\n            border-color: rgba(56,189,248,0.35);\r\n            color: #fff;\r\n            transform: translateY(-1px);\r\n        }\r\n\r\n        .st-icon-btn i {\r\n            font-size: .95rem;\r\n            line-height: 1;\r\n        }\r\n\r\n    .st-icon-btn-outline {\r\n        border-color: rgba(255,255,255,0.14);\r\n    }\r\n\r\n    .st-icon-btn-danger {\r\n        border-color: rgba(248,113,113,0.26);\r\n        background: rgba(127,29,29,0.22);\r\n        color: rgba(254,226,226,0.96);\r\n    }\r\n\r\n        .st-icon-btn-danger:hover {\r\n            border-color: rgba(248,113,113,0.40);\r\n            background: rgba(127,29,29,0.32);\r\n            color: #fff;\r\n        }\r\n\r\n    @media (max-width: 1100px) {\r\n        .as-summary\r\n\r\n    {\r\n        grid-template-columns: repeat(3, 1fr);\r\n    }\r\n\r\n    }\r\n\r\n    @media (max-width: 980px) {\r\n        .as-summary\r\n\r\n    {\r\n        grid-template-columns: repeat(2, 1fr);\r\n    }\r\n\r\n    }\r\n\r\n    @media (max-width: 767.98px) {\r\n        .pg-hero-actions\r\n\r\n    {\r\n        width: 100%;\r\n    }\r\n\r\n    }\r\n\r\n    @media (max-width: 560px) {\r\n        .as-summary\r\n\r\n    {\r\n        grid-template-columns: 1fr;\r\n    }\r\n\r\n    }\r\n\r\n    .vm-back-link {\r\n        display: inline-flex;\r\n        align-items: center;\r\n        gap: .4rem;\r\n        text-decoration: none;\r\n        color: rgba(234,242,255,.60);\r\n        font-size: .88rem;\r\n        font-weight: 800;\r\n        transition: color .15s ease, transform .15s ease;\r\n    }\r\n\r\n        .vm-back-link i {\r\n            font-size: .85rem;\r\n            opacity: .75;\r\n            transition: transform .15s ease;\r\n        }\r\n\r\n        .vm-back-link:hover {\r\n            color: #fff;\r\n        }\r\n\r\n            .vm-back-link:hover i {\r\n                transform: translateX(-2px);\r\n                opacity: 1;\r\n            }\r\n\r\n    .pg-hero-row {\r\n        display: flex;\r\n        align-items: flex-start;\r\n        justify-content: space-between;\r\n        gap: 16px;\r\n        flex-wrap: wrap;\r\n    }\r\n\r\n    .pg-hero-left {\r\n        display: flex;\r\n        flex-direction: column;\r\n        gap: 6px;\r\n        max-width: 760px;\r\n    }\r\n\r\n    .pg-hero-actions {\r\n        display: flex;\r\n        align-items: center;\r\n        gap: 10px;\r\n        flex-wrap: wrap;\r\n    }\r\n\r\n    /* Assignment modal - match product modal mobile behavior */\r\n    .as-assignment-editor-header {\r\n        flex: 0 0 auto;\r\n    }\r\n\r\n    .as-assignment-editor-modal {\r\n        position: fixed;\r\n        top: clamp(20px, 5vh, 70px);\r\n        left: 50%;\r\n        transform: translateX(-50%);\r\n        margin: 0;\r\n        width: min(920px, calc(100vw - 40px));\r\n        max-width: 920px;\r\n        max-height: calc(100vh - 40px);\r\n        display: flex;\r\n        flex-direction: column;\r\n        overflow: hidden;\r\n        padding: 0 !important;\r\n    }\r\n\r\n    .as-assignment-editor-body {\r\n        flex: 1 1 auto;\r\n        overflow-y: auto;\r\n        overflow-x: hidden;\r\n        min-height: 0;\r\n        padding-bottom: 12px;\r\n        -webkit-overflow-scrolling: touch;\r\n    }\r\n\r\n    .as-assignment-editor-footer {\r\n        flex: 0 0 auto;\r\n        display: flex;\r\n        justify-content: flex-end;\r\n        gap: 10px;\r\n        margin: 0 !important;\r\n        padding: 12px 14px;\r\n        background: rgba(10,18,38,0.98);\r\n        backdrop-filter: blur(6px);\r\n        border-top: 1px solid var(--st-border, rgba(255,255,255,.10));\r\n    }\r\n\r\n        .as-assignment-editor-footer .st-btn {\r\n            margin-bottom: 0 !important;\r\n        }\r\n\r\n    @media (max-width: 575.98px) {\r\n        .as-assignment-editor-modal\r\n\r\n    {\r\n        top: 8px !important;\r\n        left: 50% !important;\r\n        bottom: 0 !important;\r\n        width: calc(100vw - 16px) !important;\r\n        max-width: calc(100vw - 16px) !important;\r\n        height: calc(100dvh - 8px) !important;\r\n        max-height: none !important;\r\n        transform: translateX(-50%) !important;\r\n        border-radius: 18px 18px 0 0 !important;\r\n        padding: 0 !important;\r\n        margin: 0 !important;\r\n        overflow: hidden !important;\r\n    }\r\n\r\n    .as-assignment-editor-footer {\r\n        display: flex;\r\n        gap: 8px;\r\n        padding: 12px !important;\r\n    }\r\n\r\n        .as-assignment-editor-footer .st-btn {\r\n            flex: 1 1 0;\r\n            width: 100% !important;\r\n            justify-content: center;\r\n            margin: 0 !important;\r\n        }\r\n\r\n    }\r\n</style>\r\n\r\n";

        /// <summary>
        /// Sequence numbers are fixed per source position, and each helper uses its own range: hero
        /// 7–19, summary 21–56, content 57–147, editor 148–303, delete dialog 304–348. New elements
        /// need numbers that do not collide with these. The dialogs are added after the shell div
        /// closes, so they sit outside it, and each appears only while its Show flag is set.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // Sets the document title through the framework's PageTitle component.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Vendor Assignments | Dorderex")));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n\r\n");
            builder.AddMarkupContent(4, PageStyles);

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "db-shell");
            RenderHero(builder);
            builder.AddMarkupContent(20, "\r\n\r\n    ");
            RenderSummary(builder);
            RenderContent(builder);
            builder.CloseElement();

            if (ShowEditor)
                RenderEditor(builder);

            if (ShowDeleteConfirm)
                RenderDeleteConfirm(builder);
        }

        /// <summary>
        /// Draws the header with a back link, links to the vendor and location pages, and the Add
        /// Assignment button that calls OpenAdd.
        /// </summary>
        private void RenderHero(RenderTreeBuilder builder)
        {
            builder.OpenElement(7, "section");
            builder.AddAttribute(8, "class", "pg-hero");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "pg-hero-row");
            builder.AddMarkupContent(11, "<div class=\"pg-hero-left\"><a class=\"vm-back-link\" href=\"/owner/vendors\"><i class=\"bi bi-arrow-left\"></i>\r\n                    <span>Back to Vendor Management</span></a>\r\n\r\n                <div><p class=\"pg-sub\">\r\n                        Assign vendors to locations for booth tracking, reporting, and rent handling.\r\n                        Use location defaults for standard pricing and overrides only when needed.\r\n                    </p></div></div>\r\n\r\n            ");

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "pg-hero-actions");
            builder.AddMarkupContent(14, "<a class=\"st-btn st-btn-outline\" href=\"/owner/vendors/list\"><i class=\"bi bi-people me-2\"></i>Vendors\r\n                </a>\r\n\r\n                ");
            builder.AddMarkupContent(15, "<a class=\"st-btn st-btn-outline\" href=\"/owner/locations\"><i class=\"bi bi-grid-3x3-gap me-2\"></i>Locations\r\n                </a>\r\n\r\n                ");
            builder.OpenElement(16, "button");
            builder.AddAttribute(17, "class", "st-btn st-btn-primary");
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAdd));
            builder.AddMarkupContent(19, "\r\n                    Add Assignment\r\n                ");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderSummary(RenderTreeBuilder builder)
        {
            // Summary counts are recomputed from Items on each render, so they follow every reload
            // without separate state.
            var now = DateTime.UtcNow;

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "as-summary");
            RenderSummaryCard(builder, 23, "Total", Items.Count);
            builder.AddMarkupContent(29, "\r\n\r\n        ");
            // Active means no end time or an end time after the current UTC instant, the same test
            // RenderAssignmentRow uses for its badge.
            RenderSummaryCard(builder, 30, "Active", Items.Count(x => x.EndUtc is null || x.EndUtc.Value > DateTime.UtcNow));
            builder.AddMarkupContent(36, "\r\n\r\n        ");
            RenderSummaryCard(builder, 37, "Primary", Items.Count(x => x.IsPrimary));
            builder.AddMarkupContent(43, "\r\n\r\n        ");
            // Only a positive override counts here. A row with an override of exactly zero is not
            // counted, even though its table row still says Override.
            RenderSummaryCard(builder, 44, "Using Override", Items.Count(x => x.MonthlyRentOverride.HasValue && x.MonthlyRentOverride.Value > 0m));
            builder.AddMarkupContent(50, "\r\n\r\n        ");
            // Ended needs an end time strictly before now.
            RenderSummaryCard(builder, 51, "Ended", Items.Count(x => x.EndUtc.HasValue && x.EndUtc.Value < DateTime.UtcNow));
            builder.CloseElement();
        }

        /// <summary>
        /// Uses six sequence numbers, from sequence to sequence + 5. For example, the Total card at
        /// 23 takes 23 to 28, which is why the caller's next markup uses 29 and the next card
        /// starts at 30. The label is concatenated into raw markup, and callers pass fixed strings.
        /// </summary>
        private static void RenderSummaryCard(RenderTreeBuilder builder, int sequence, string label, int value)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "as-summary-card");
            builder.AddMarkupContent(sequence + 2, "<div class=\"as-summary-label\">" + label + "</div>\r\n            ");
            builder.OpenElement(sequence + 3, "div");
            builder.AddAttribute(sequence + 4, "class", "as-summary-value");
            builder.AddContent(sequence + 5, value);
            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderContent(RenderTreeBuilder builder)
        {
            // The error banner is drawn independently of the branches below, so it can appear
            // above the loading text, the empty states or the table. After a failed load the lists
            // keep whatever they held before.
            if (!string.IsNullOrWhiteSpace(PageError))
            {
                builder.OpenElement(57, "div");
                builder.AddAttribute(58, "class", "st-card p-3 mb-3");
                builder.AddAttribute(59, "style", "border-color: rgba(239,68,68,0.35); background: rgba(239,68,68,0.08);");
                builder.AddMarkupContent(60, "<div style=\"font-weight:900; color: rgba(234,242,255,0.95);\">Error</div>\r\n            ");
                builder.OpenElement(61, "div");
                builder.AddAttribute(62, "class", "st-muted mt-2");
                builder.AddContent(63, PageError);
                builder.CloseElement();
                builder.CloseElement();
            }

            // The states are checked in order. Loading comes first. Next is not-ready, when either
            // option list is empty, and it shows even if assignments exist. Then comes the empty
            // list, and last the table.
            if (IsLoading)
            {
                builder.AddMarkupContent(64, "<div class=\"st-muted\">Loading assignments...</div>");
            }
            else if (VendorOptions.Count == 0 || LocationOptions.Count == 0)
            {
                builder.AddMarkupContent(65, "<div class=\"as-empty\"><div class=\"st-title h6 mb-2\">Assignments not ready</div>\r\n            <div class=\"st-muted\">\r\n                You need at least one vendor and one location before creating assignments.\r\n            </div>\r\n\r\n            <div class=\"d-flex gap-2 mt-3 flex-wrap\"><a class=\"st-btn st-btn-outline\" href=\"/owner/vendors\">Open Vendors</a>\r\n                <a class=\"st-btn st-btn-outline\" href=\"/owner/locations\">Open Locations</a></div></div>");
            }
            else if (Items.Count == 0)
            {
                builder.OpenElement(66, "div");
                builder.AddAttribute(67, "class", "as-empty");
                builder.AddMarkupContent(68, "<div class=\"st-title h6 mb-2\">No assignments yet</div>\r\n            ");
                builder.AddMarkupContent(69, "<div class=\"st-muted\">\r\n                Assign vendors to locations to begin tracking booth usage and rent.\r\n            </div>\r\n\r\n            ");
                builder.OpenElement(70, "button");
                builder.AddAttribute(71, "class", "st-btn st-btn-primary mt-3");
                builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAdd));
                builder.AddMarkupContent(73, "\r\n                Add First Assignment\r\n            ");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // Rows are produced inside the fragment passed as ChildContent, so they render
                // wherever the table component places its child content.
                builder.OpenComponent<DorderexTable>(74);
                builder.AddAttribute(75, "ChildContent", (RenderFragment)(table =>
                {
                    table.AddMarkupContent(76, "<thead><tr><th>Vendor</th>\r\n                    <th>Location</th>\r\n                    <th class=\"d-none d-lg-table-cell\">Tier</th>\r\n                    <th class=\"d-none d-xl-table-cell\">Type</th>\r\n                    <th class=\"d-none d-xl-table-cell\">Effective Rent</th>\r\n                    <th class=\"d-none d-lg-table-cell\">Start</th>\r\n                    <th class=\"d-none d-lg-table-cell\">End</th>\r\n                    <th>Status</th>\r\n                    <th class=\"text-end\" style=\"width:86px;\">Actions</th></tr></thead>\r\n            ");
                    table.OpenElement(77, "tbody");
                    // The same sequence numbers repeat for every row, which the render tree allows
                    // inside a loop. Rows carry no key, so they are matched by position when the
                    // list changes.
                    foreach (var row in Items)
                        RenderAssignmentRow(table, row);
                    table.CloseElement();
                }));
                builder.CloseComponent();
            }
        }

        /// <summary>
        /// Draws one table row. It computes its status and effective rent the same way as the
        /// summary and editor: override, then location default, then zero. A row whose location is
        /// not loaded shows zero rent and the label Location default.
        /// </summary>
        private void RenderAssignmentRow(RenderTreeBuilder builder, VendorLocationAssignment row)
        {
            var isActive = row.EndUtc is null || row.EndUtc.Value > DateTime.UtcNow;
            var effectiveRent = row.MonthlyRentOverride ?? row.Location?.DefaultMonthlyRent ?? 0m;
            // Any non-null override is labelled Override, including zero.
            var usesOverride = row.MonthlyRentOverride.HasValue;

            builder.OpenElement(78, "tr");

            builder.OpenElement(79, "td");
            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "class", "as-row-main");
            builder.AddContent(82, row.Vendor?.DisplayName);
            builder.CloseElement();
            if (row.IsPrimary)
                builder.AddMarkupContent(83, "<div class=\"as-row-sub\">Primary assignment</div>");
            builder.CloseElement();
            builder.AddMarkupContent(84, "\r\n\r\n                        ");

            builder.OpenElement(85, "td");
            builder.OpenElement(86, "div");
            builder.AddAttribute(87, "class", "as-row-main");
            builder.AddContent(88, row.Location?.LocationCode);
            builder.CloseElement();
            builder.AddMarkupContent(89, "\r\n                            ");
            builder.OpenElement(90, "div");
            builder.AddAttribute(91, "class", "as-meta");
            // Type and pricing tier appear as pills under the location code, because their own
            // columns are hidden below the large and extra-large Bootstrap breakpoints.
            if (!string.IsNullOrWhiteSpace(row.Location?.Type))
            {
                builder.OpenElement(92, "span");
                builder.AddAttribute(93, "class", "as-pill");
                builder.AddContent(94, row.Location!.Type);
                builder.CloseElement();
            }
            if (!string.IsNullOrWhiteSpace(row.Location?.PricingTier))
            {
                builder.OpenElement(95, "span");
                builder.AddAttribute(96, "class", "as-pill");
                builder.AddContent(97, row.Location!.PricingTier);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(98, "\r\n\r\n                        ");

            builder.OpenElement(99, "td");
            builder.AddAttribute(100, "class", "d-none d-lg-table-cell");
            builder.AddContent(101, !string.IsNullOrWhiteSpace(row.Location?.PricingTier) ? row.Location!.PricingTier : "—");
            builder.CloseElement();
            builder.AddMarkupContent(102, "\r\n\r\n                        ");

            builder.OpenElement(103, "td");
            builder.AddAttribute(104, "class", "d-none d-xl-table-cell");
            builder.AddContent(105, !string.IsNullOrWhiteSpace(row.Location?.Type) ? row.Location!.Type : "—");
            builder.CloseElement();
            builder.AddMarkupContent(106, "\r\n\r\n                        ");

            builder.OpenElement(107, "td");
            builder.AddAttribute(108, "class", "d-none d-xl-table-cell");
            builder.OpenElement(109, "div");
            builder.AddAttribute(110, "class", "as-row-main");
            builder.AddContent(111, effectiveRent.ToString("C"));
            builder.CloseElement();
            builder.AddMarkupContent(112, "\r\n                            ");
            builder.OpenElement(113, "div");
            builder.AddAttribute(114, "class", "as-row-sub");
            builder.AddContent(115, usesOverride ? "Override" : "Location default");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(116, "\r\n\r\n                        ");

            builder.OpenElement(117, "td");
            builder.AddAttribute(118, "class", "d-none d-lg-table-cell");
            // Stored dates are formatted as they are, with no time-zone conversion.
            builder.AddContent(119, row.StartUtc.ToString("MMM d, yyyy"));
            builder.CloseElement();
            builder.AddMarkupContent(120, "\r\n\r\n                        ");

            builder.OpenElement(121, "td");
            builder.AddAttribute(122, "class", "d-none d-lg-table-cell");
            builder.AddContent(123, row.EndUtc?.ToString("MMM d, yyyy") ?? "—");
            builder.CloseElement();
            builder.AddMarkupContent(124, "\r\n\r\n                        ");

            builder.OpenElement(125, "td");
            if (isActive)
                builder.AddMarkupContent(126, "<span class=\"st-badge st-badge-ok\">Active</span>");
            else
                builder.AddMarkupContent(127, "<span class=\"st-badge st-badge-warn\">Ended</span>");
            builder.CloseElement();
            builder.AddMarkupContent(128, "\r\n\r\n                        ");

            builder.OpenElement(129, "td");
            builder.AddAttribute(130, "class", "text-end");
            builder.OpenElement(131, "div");
            builder.AddAttribute(132, "class", "as-actions as-actions-icons");

            builder.OpenElement(133, "button");
            builder.AddAttribute(134, "type", "button");
            builder.AddAttribute(135, "class", "st-icon-btn st-icon-btn-outline");
            builder.AddAttribute(136, "title", "Edit assignment");
            builder.AddAttribute(137, "aria-label", "Edit assignment");
            // The lambda captures this iteration's row, since a C# foreach variable is new on each
            // pass, so each button acts on its own row.
            builder.AddAttribute(138, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEdit(row)));
            builder.AddMarkupContent(139, "<i class=\"bi bi-pencil-square\"></i>");
            builder.CloseElement();
            builder.AddMarkupContent(140, "\r\n\r\n                                ");

            builder.OpenElement(141, "button");
            builder.AddAttribute(142, "type", "button");
            builder.AddAttribute(143, "class", "st-icon-btn st-icon-btn-danger");
            builder.AddAttribute(144, "title", "Delete assignment");
            builder.AddAttribute(145, "aria-label", "Delete assignment");
            // Opens the confirmation dialog only. Nothing is removed until DeleteAsync runs from
            // that dialog.
            builder.AddAttribute(146, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AskDelete(row)));
            builder.AddMarkupContent(147, "<i class=\"bi bi-trash3\"></i>");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Draws the add and edit modal from the Edit* fields. The title depends on EditTarget, and
        /// Save calls SaveAsync, which keeps the modal open and fills ModalError when validation
        /// fails.
        /// </summary>
        private void RenderEditor(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(148, "<div class=\"st-overlay\"></div>");
            builder.OpenElement(149, "div");
            builder.AddAttribute(150, "class", "st-modal as-assignment-editor-modal");
            builder.AddAttribute(151, "role", "dialog");
            builder.AddAttribute(152, "aria-modal", "true");

            builder.OpenElement(153, "div");
            builder.AddAttribute(154, "class", "st-modal-header as-assignment-editor-header");
            builder.OpenElement(155, "div");
            builder.OpenElement(156, "h5");
            builder.AddAttribute(157, "class", "st-modal-title");
            builder.AddContent(158, EditTarget is null ? "Add Assignment" : "Edit Assignment");
            builder.CloseElement();
            builder.AddMarkupContent(159, "\r\n                ");
            builder.AddMarkupContent(160, "<div class=\"st-modal-subtitle\">\r\n                    Assign a vendor to a location for reporting, booth tracking, and rent handling.\r\n                </div>");
            builder.CloseElement();
            builder.AddMarkupContent(161, "\r\n\r\n            ");
            builder.OpenElement(162, "button");
            builder.AddAttribute(163, "type", "button");
            builder.AddAttribute(164, "class", "st-modal-close");
            builder.AddAttribute(165, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseEditor));
            builder.AddAttribute(166, "aria-label", "Close");
            builder.AddMarkupContent(167, "✕");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(168, "\r\n\r\n        ");

            builder.OpenElement(169, "div");
            builder.AddAttribute(170, "class", "st-modal-body as-assignment-editor-body");
            builder.OpenElement(171, "div");
            builder.AddAttribute(172, "class", "row g-3 as-modal-grid");

            builder.OpenElement(173, "div");
            builder.AddAttribute(174, "class", "col-md-6");
            builder.AddMarkupContent(175, "<div class=\"st-label\">Vendor</div>\r\n                    ");
            builder.OpenElement(176, "select");
            builder.AddAttribute(177, "class", "form-select st-select");
            // Two-way binding by hand: value writes the current id, and the onchange binder parses
            // the chosen option back into EditVendorId. SetUpdatesAttributeName tells the renderer
            // that the browser changes value itself.
            builder.AddAttribute(178, "value", BindConverter.FormatValue(EditVendorId, (CultureInfo?)null));
            builder.AddAttribute(179, "onchange", EventCallback.Factory.CreateBinder(this, (int? value) => EditVendorId = value, EditVendorId, (CultureInfo?)null));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(180, "option");
            // The placeholder option carries an empty value, which the nullable binder turns into
            // null, so choosing it clears the selection and SaveAsync then reports Vendor is
            // required.
            builder.AddAttribute(181, "value");
            builder.AddContent(182, "Select vendor");
            builder.CloseElement();
            foreach (var vendor in VendorOptions)
            {
                builder.OpenElement(183, "option");
                builder.AddAttribute(184, "value", vendor.Id);
                builder.AddContent(185, vendor.DisplayName);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(186, "\r\n\r\n                ");

            builder.OpenElement(187, "div");
            builder.AddAttribute(188, "class", "col-md-6");
            builder.AddMarkupContent(189, "<div class=\"st-label\">Location</div>\r\n                    ");
            builder.OpenElement(190, "select");
            builder.AddAttribute(191, "class", "form-select st-select");
            builder.AddAttribute(192, "value", BindConverter.FormatValue(EditLocationId, (CultureInfo?)null));
            builder.AddAttribute(193, "onchange", EventCallback.Factory.CreateBinder(this, (int? value) => EditLocationId = value, EditLocationId, (CultureInfo?)null));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(194, "option");
            builder.AddAttribute(195, "value");
            builder.AddContent(196, "Select location");
            builder.CloseElement();
            foreach (var location in LocationOptions)
            {
                builder.OpenElement(197, "option");
                builder.AddAttribute(198, "value", location.Id);
                builder.AddContent(199, location.LocationCode);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // The details box uses sequence numbers 200–224, which fit in the gap between the
            // location options at 199 and the start date at 225.
            if (SelectedLocation is not null)
                RenderLocationDetails(builder, SelectedLocation);

            builder.OpenElement(225, "div");
            builder.AddAttribute(226, "class", "col-md-6");
            builder.AddMarkupContent(227, "<div class=\"st-label\">Start Date</div>\r\n                    ");
            builder.OpenElement(228, "input");
            builder.AddAttribute(229, "class", "form-control st-input");
            builder.AddAttribute(230, "type", "date");
            // HTML date inputs exchange values as yyyy-MM-dd, so both formatting and parsing use
            // that pattern with the invariant culture, whatever the page culture.
            builder.AddAttribute(231, "value", BindConverter.FormatValue(EditStartDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.AddAttribute(232, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => EditStartDate = value, EditStartDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(233, "\r\n\r\n                ");

            builder.OpenElement(234, "div");
            builder.AddAttribute(235, "class", "col-md-6");
            builder.AddMarkupContent(236, "<div class=\"st-label\">End Date (optional)</div>\r\n                    ");
            builder.OpenElement(237, "input");
            builder.AddAttribute(238, "class", "form-control st-input");
            builder.AddAttribute(239, "type", "date");
            builder.AddAttribute(240, "value", BindConverter.FormatValue(EditEndDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            // A cleared end date binds to null, which means an ongoing assignment.
            builder.AddAttribute(241, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime? value) => EditEndDate = value, EditEndDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(242, "\r\n                    ");
            builder.AddMarkupContent(243, "<div class=\"st-help\">Leave blank for an active ongoing assignment.</div>");
            builder.CloseElement();
            builder.AddMarkupContent(244, "\r\n\r\n                ");

            builder.OpenElement(245, "div");
            builder.AddAttribute(246, "class", "col-md-6");
            builder.AddMarkupContent(247, "<div class=\"st-label\">Monthly Rent Override</div>\r\n                    ");
            builder.OpenElement(248, "input");
            builder.AddAttribute(249, "class", "form-control st-input");
            builder.AddAttribute(250, "type", "number");
            builder.AddAttribute(251, "step", "0.01");
            builder.AddAttribute(252, "min", "0");
            // Empty input binds to null, meaning the location default rent applies. The min and
            // step attributes only guide the browser. The invariant culture keeps the decimal
            // point as the separator.
            builder.AddAttribute(253, "value", BindConverter.FormatValue(EditMonthlyRentOverride, CultureInfo.InvariantCulture));
            builder.AddAttribute(254, "onchange", EventCallback.Factory.CreateBinder(this, (decimal? value) => EditMonthlyRentOverride = value, EditMonthlyRentOverride, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(255, "\r\n                    ");
            builder.AddMarkupContent(256, "<div class=\"st-help\">Leave blank to use the location default rent.</div>");
            builder.CloseElement();
            builder.AddMarkupContent(257, "\r\n\r\n                ");

            builder.OpenElement(258, "div");
            builder.AddAttribute(259, "class", "col-md-6");
            builder.AddMarkupContent(260, "<div class=\"st-label\">Effective Rent</div>\r\n                    ");
            builder.OpenElement(261, "input");
            builder.AddAttribute(262, "class", "form-control st-input");
            // Read-only preview, recomputed on each render from the current override and selected
            // location.
            builder.AddAttribute(263, "value", EffectiveRentPreview);
            builder.AddAttribute(264, "disabled");
            builder.CloseElement();
            builder.AddMarkupContent(265, "\r\n                    ");
            builder.OpenElement(266, "div");
            builder.AddAttribute(267, "class", "st-help");
            builder.AddContent(268, EffectiveRentSourceText);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(269, "\r\n\r\n                ");

            builder.OpenElement(270, "div");
            builder.AddAttribute(271, "class", "col-md-6");
            builder.AddMarkupContent(272, "<div class=\"st-label\">Primary Assignment</div>\r\n                    ");
            builder.OpenElement(273, "div");
            builder.AddAttribute(274, "class", "as-check");
            builder.OpenElement(275, "input");
            builder.AddAttribute(276, "id", "assignPrimary");
            builder.AddAttribute(277, "type", "checkbox");
            builder.AddAttribute(278, "class", "form-check-input");
            // The checkbox binds through the checked attribute rather than value.
            builder.AddAttribute(279, "checked", BindConverter.FormatValue(EditIsPrimary, (CultureInfo?)null));
            builder.AddAttribute(280, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => EditIsPrimary = value, EditIsPrimary, (CultureInfo?)null));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(281, "\r\n                        ");
            builder.AddMarkupContent(282, "<label for=\"assignPrimary\">Primary</label>");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // Validation and save errors from SaveAsync appear here while the editor stays open.
            if (!string.IsNullOrWhiteSpace(ModalError))
            {
                builder.OpenElement(283, "div");
                builder.AddAttribute(284, "class", "st-form-alert mt-3");
                builder.AddAttribute(285, "role", "alert");
                builder.AddMarkupContent(286, "<div class=\"st-form-alert-title\">Fix the issue below</div>\r\n                    ");
                builder.OpenElement(287, "div");
                builder.AddAttribute(288, "class", "st-form-alert-text");
                builder.AddContent(289, ModalError);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(290, "\r\n\r\n        ");

            builder.OpenElement(291, "div");
            builder.AddAttribute(292, "class", "st-modal-footer as-assignment-editor-footer");
            builder.OpenElement(293, "button");
            builder.AddAttribute(294, "type", "button");
            builder.AddAttribute(295, "class", "st-btn st-btn-outline");
            builder.AddAttribute(296, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseEditor));
            builder.AddContent(297, "Cancel");
            builder.CloseElement();
            builder.AddMarkupContent(298, "\r\n            ");
            builder.OpenElement(299, "button");
            builder.AddAttribute(300, "type", "button");
            builder.AddAttribute(301, "class", "st-btn st-btn-primary");
            builder.AddAttribute(302, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
            builder.AddContent(303, "Save Assignment");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Shows the selected location's type, tier and default rent. A null default rent shows as
        /// zero currency, and a missing type or tier shows a dash.
        /// </summary>
        private static void RenderLocationDetails(RenderTreeBuilder builder, Location location)
        {
            builder.OpenElement(200, "div");
            builder.AddAttribute(201, "class", "col-12");
            builder.OpenElement(202, "div");
            builder.AddAttribute(203, "class", "as-help-box");
            builder.AddMarkupContent(204, "<div class=\"as-help-title\">Selected Location Details</div>\r\n                            ");
            builder.OpenElement(205, "div");
            builder.AddAttribute(206, "class", "as-help-text");
            builder.AddMarkupContent(207, "\r\n                                Type: ");
            builder.OpenElement(208, "strong");
            builder.AddContent(209, location.Type ?? "—");
            builder.CloseElement();
            builder.AddMarkupContent(210, "\r\n                                &nbsp;|&nbsp;\r\n                                Tier: ");
            builder.OpenElement(211, "strong");
            builder.AddContent(212, location.PricingTier ?? "—");
            builder.CloseElement();
            builder.AddMarkupContent(213, "\r\n                                &nbsp;|&nbsp;\r\n                                Default Rent: ");
            builder.OpenElement(214, "strong");
            builder.AddContent(215, location.DefaultMonthlyRent.GetValueOrDefault().ToString("C"));
            builder.CloseElement();

            // Size appears only when both dimensions are set. For example, a width of 10 and a
            // depth of 12.5 print as 10 × 12.5 with 125 square feet, and the 0.## format drops
            // trailing zeros and keeps at most two decimals.
            if (location.WidthFeet.HasValue && location.DepthFeet.HasValue)
            {
                builder.OpenElement(216, "span");
                builder.AddMarkupContent(217, "\r\n                                        &nbsp;|&nbsp;\r\n                                        Size: ");
                builder.OpenElement(218, "strong");
                builder.AddContent(219, location.WidthFeet.Value.ToString("0.##"));
                builder.AddMarkupContent(220, " × ");
                builder.AddContent(221, location.DepthFeet.Value.ToString("0.##"));
                builder.CloseElement();
                builder.AddMarkupContent(222, "\r\n                                        &nbsp;|&nbsp;\r\n                                        Sq Ft: ");
                builder.OpenElement(223, "strong");
                builder.AddContent(224, (location.WidthFeet.Value * location.DepthFeet.Value).ToString("0.##"));
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Confirmation dialog for DeleteTarget. Cancel and the close button both call
        /// CloseDeleteConfirm, and the danger button runs DeleteAsync, which keeps the dialog open
        /// and fills DeleteError on failure.
        /// </summary>
        private void RenderDeleteConfirm(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(304, "<div class=\"st-overlay\"></div>");
            builder.OpenElement(305, "div");
            builder.AddAttribute(306, "class", "st-modal");
            builder.AddAttribute(307, "role", "dialog");
            builder.AddAttribute(308, "aria-modal", "true");

            builder.OpenElement(309, "div");
            builder.AddAttribute(310, "class", "st-modal-header");
            builder.AddMarkupContent(311, "<div><h5 class=\"st-modal-title\">Delete Assignment</h5>\r\n                <div class=\"st-modal-subtitle\">This will permanently remove this assignment record.</div></div>\r\n\r\n            ");
            builder.OpenElement(312, "button");
            builder.AddAttribute(313, "type", "button");
            builder.AddAttribute(314, "class", "st-modal-close");
            builder.AddAttribute(315, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDeleteConfirm));
            builder.AddAttribute(316, "aria-label", "Close");
            builder.AddMarkupContent(317, "✕");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(318, "\r\n\r\n        ");

            builder.OpenElement(319, "div");
            builder.AddAttribute(320, "class", "st-modal-body");
            builder.OpenElement(321, "div");
            builder.AddAttribute(322, "class", "st-delete-box");
            builder.OpenElement(323, "div");
            builder.AddAttribute(324, "class", "st-delete-name");
            builder.AddContent(325, DeleteTargetLabel);
            builder.CloseElement();
            builder.AddMarkupContent(326, "\r\n                ");
            builder.AddMarkupContent(327, "<div class=\"st-muted\">\r\n                    Delete should only be used if this assignment was created by mistake.\r\n                </div>");
            builder.CloseElement();
            if (!string.IsNullOrWhiteSpace(DeleteError))
            {
                builder.OpenElement(328, "div");
                builder.AddAttribute(329, "class", "st-form-alert mt-3");
                builder.AddAttribute(330, "role", "alert");
                builder.AddMarkupContent(331, "<div class=\"st-form-alert-title\">Unable to delete assignment</div>\r\n                    ");
                builder.OpenElement(332, "div");
                builder.AddAttribute(333, "class", "st-form-alert-text");
                builder.AddContent(334, DeleteError);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(335, "\r\n\r\n        ");

            builder.OpenElement(336, "div");
            builder.AddAttribute(337, "class", "st-modal-footer");
            builder.OpenElement(338, "button");
            builder.AddAttribute(339, "type", "button");
            builder.AddAttribute(340, "class", "st-btn st-btn-outline");
            builder.AddAttribute(341, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDeleteConfirm));
            builder.AddContent(342, "Cancel");
            builder.CloseElement();
            builder.AddMarkupContent(343, "\r\n            ");
            builder.OpenElement(344, "button");
            builder.AddAttribute(345, "type", "button");
            builder.AddAttribute(346, "class", "st-btn st-btn-danger");
            builder.AddAttribute(347, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteAsync));
            builder.AddContent(348, "Delete Assignment");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Shows the loading overlay, then checks in order: local mode, authentication, and vendor
        /// permission. Each failure redirects with a full page load and returns, and only a user
        /// who passes all three gets LoadAsync. The finally block hides the overlay on every path.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            LoadingState.Show("Dorderex is preparing your vendor assignments.");

            try
            {
                if (AppMode.IsLocal)
                {
                    // The true argument forces a full browser navigation instead of a client-side
                    // route change.
                    Nav.NavigateTo("/owner", true);
                    return;
                }

                var auth = await AuthProvider.GetAuthenticationStateAsync();
                var user = auth.User;

                if (user is null || user.Identity?.IsAuthenticated != true)
                {
                    Nav.NavigateTo("/login", true);
                    return;
                }

                // Checked in code on top of the role attribute. A user who passes the role check
                // but not this one is sent to the POS page.
                if (!DorderexPermissions.CanManageVendors(user))
                {
                    Nav.NavigateTo("/owner/pos", true);
                    return;
                }

                await LoadAsync();
            }
            finally
            {
                LoadingState.Hide();
            }
        }

        /// <summary>
        /// Reads the NameIdentifier claim and looks up the matching user row to get its workspace.
        /// It returns null when the claim is missing or blank, or when no user row matches. Every
        /// load, save and delete calls it again instead of caching the id.
        /// </summary>
        private async Task<Guid?> GetWorkspaceIdAsync(AppDbContext db)
        {
            var auth = await AuthProvider.GetAuthenticationStateAsync();
            var uid = auth.User.FindFirstValue(System.Security.Claims.ClaimTypes.NameIdentifier);

            if (string.IsNullOrWhiteSpace(uid))
                return null;

            var appUser = await db.Users
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Id == uid);

            return appUser?.WorkspaceId;
        }

        /// <summary>
        /// Reloads all three lists from the database and always sets IsLoading back to false.
        /// Errors are caught here and go to PageError, so callers such as SaveAsync and DeleteAsync
        /// never see a load failure as their own.
        /// </summary>
        private async Task LoadAsync()
        {
            IsLoading = true;
            PageError = null;

            try
            {
                // Each load gets its own context, disposed when the method exits, including on the
                // early return.
                await using var db = await DbFactory.CreateDbContextAsync();
                var wid = await GetWorkspaceIdAsync(db);

                // With no workspace, the lists are emptied, so the page shows this error banner
                // together with the not-ready message.
                if (wid is null)
                {
                    PageError = "Workspace not found.";
                    Items = new();
                    VendorOptions = new();
                    LocationOptions = new();
                    return;
                }

                VendorOptions = await db.Vendors
                    .AsNoTracking()
                    .Where(x => x.WorkspaceId == wid.Value)
                    .OrderBy(x => x.DisplayName)
                    .ToListAsync();

                LocationOptions = await db.Locations
                    .AsNoTracking()
                    .Where(x => x.WorkspaceId == wid.Value)
                    .OrderBy(x => x.SortOrder)
                    .ThenBy(x => x.LocationCode)
                    .ToListAsync();

                // The Include calls load the vendor name and location code shown in each row.
                // Assignments come newest start first, and ties are ordered by location id.
                Items = await db.VendorLocationAssignments
                    .AsNoTracking()
                    .Include(x => x.Vendor)
                    .Include(x => x.Location)
                    .Where(x => x.WorkspaceId == wid.Value)
                    .OrderByDescending(x => x.StartUtc)
                    .ThenBy(x => x.LocationId)
                    .ToListAsync();
            }
            catch (Exception ex)
            {
                // Shows the innermost exception's message, for example a database error wrapped in
                // an outer update exception.
                PageError = ex.GetBaseException().Message;
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Resets the form to add-mode defaults: no vendor or location, start date set to the
        /// server's local today, no end, no override, and marked primary.
        /// </summary>
        private void OpenAdd()
        {
            ModalError = null;
            EditTarget = null;
            EditVendorId = null;
            EditLocationId = null;
            EditStartDate = DateTime.Today;
            EditEndDate = null;
            EditMonthlyRentOverride = null;
            EditIsPrimary = true;
            ShowEditor = true;
        }

        /// <summary>
        /// Stored calendar dates are shown as they are for editing. EditTarget keeps the row so
        /// Save updates it instead of adding a new one.
        /// </summary>
        private void OpenEdit(VendorLocationAssignment row)
        {
            ModalError = null;
            EditTarget = row;
            EditVendorId = row.VendorId;
            EditLocationId = row.LocationId;
            // Date drops any time of day, so the date input gets a midnight value.
            EditStartDate = row.StartUtc.Date;
            EditEndDate = row.EndUtc?.Date;
            EditMonthlyRentOverride = row.MonthlyRentOverride;
            EditIsPrimary = row.IsPrimary;
            ShowEditor = true;
        }

        /// <summary>
        /// Hides the editor and clears its error without touching the Edit* fields. The next
        /// OpenAdd or OpenEdit overwrites them.
        /// </summary>
        private void CloseEditor()
        {
            ModalError = null;
            ShowEditor = false;
        }

        private void AskDelete(VendorLocationAssignment row)
        {
            DeleteError = null;
            DeleteTarget = row;
            ShowDeleteConfirm = true;
        }

        private void CloseDeleteConfirm()
        {
            DeleteError = null;
            DeleteTarget = null;
            ShowDeleteConfirm = false;
        }

        /// <summary>
        /// Deletes DeleteTarget and then reloads. Each failure, whether no workspace, no matching
        /// row or an exception, leaves the dialog open with DeleteError set. The loading overlay is
        /// hidden in the finally block on every path, including the return when no target is set.
        /// </summary>
        private async Task DeleteAsync()
        {
            DeleteError = null;
            LoadingState.Show("Deleting assignment...");

            try
            {
                if (DeleteTarget is null)
                    return;

                await using var db = await DbFactory.CreateDbContextAsync();
                var wid = await GetWorkspaceIdAsync(db);

                if (wid is null)
                {
                    DeleteError = "Workspace not found.";
                    return;
                }

                // Re-reads the row by id within the current workspace with a tracking query,
                // because the listed row is untracked and cannot be removed directly.
                var entity = await db.VendorLocationAssignments
                    .FirstOrDefaultAsync(x => x.Id == DeleteTarget.Id && x.WorkspaceId == wid.Value);

                if (entity is null)
                {
                    DeleteError = "Assignment was not found.";
                    return;
                }

                db.VendorLocationAssignments.Remove(entity);
                await db.SaveChangesAsync();

                // The dialog is closed before the reload, so a load failure shows up in PageError
                // rather than in the delete dialog.
                ShowDeleteConfirm = false;
                DeleteTarget = null;

                await LoadAsync();
            }
            catch (Exception ex)
            {
                DeleteError = ex.GetBaseException().Message;
            }
            finally
            {
                LoadingState.Hide();
            }
        }

        /// <summary>
        /// Validates the form, inserts or updates one assignment, moves the vendor's unplaced
        /// products to the default location, then closes the editor and reloads. Checks run in
        /// order: workspace, vendor, location, date order, vendor and location in this workspace,
        /// then the primary conflict. The first failure sets ModalError and returns with the editor
        /// still open.
        /// </summary>
        private async Task SaveAsync()
        {
            ModalError = null;
            LoadingState.Show("Saving assignment...");

            try
            {
                await using var db = await DbFactory.CreateDbContextAsync();
                var wid = await GetWorkspaceIdAsync(db);

                if (wid is null)
                {
                    ModalError = "Workspace not found.";
                    return;
                }

                if (EditVendorId is null)
                {
                    ModalError = "Vendor is required.";
                    return;
                }

                if (EditLocationId is null)
                {
                    ModalError = "Location is required.";
                    return;
                }

                // Time parts are dropped and the calendar dates are stored as they are in the
                // UTC-named columns.
                var startUtc = EditStartDate.Date;
                var endUtc = EditEndDate?.Date;

                // Equal dates pass, so a one-day assignment with the same start and end date is
                // allowed.
                if (endUtc.HasValue && endUtc.Value < startUtc)
                {
                    ModalError = "End date cannot be before start date.";
                    return;
                }

                // The ids must belong to the current workspace, not just exist, since the dropdown
                // values come back from the browser.
                var vendorExists = await db.Vendors.AnyAsync(x => x.Id == EditVendorId.Value && x.WorkspaceId == wid.Value);
                if (!vendorExists)
                {
                    ModalError = "Selected vendor was not found.";
                    return;
                }

                var locationExists = await db.Locations.AnyAsync(x => x.Id == EditLocationId.Value && x.WorkspaceId == wid.Value);
                if (!locationExists)
                {
                    ModalError = "Selected location was not found.";
                    return;
                }

                // Runs only when saving as primary. Another primary row for the same location
                // conflicts unless it ended before the new start date. For example, an existing
                // primary ending the day before the new start passes, but one ending on the start
                // day or with no end fails. The row being edited is excluded, so it never
                // conflicts with itself.
                if (EditIsPrimary)
                {
                    var primaryConflict = await db.VendorLocationAssignments
                        .AnyAsync(x =>
                            x.WorkspaceId == wid.Value &&
                            x.LocationId == EditLocationId.Value &&
                            x.IsPrimary &&
                            (EditTarget == null || x.Id != EditTarget.Id) &&
                            (x.EndUtc == null || x.EndUtc.Value >= startUtc));

                    if (primaryConflict)
                    {
                        ModalError = "That location already has another active primary assignment.";
                        return;
                    }
                }

                VendorLocationAssignment entity;
                // A null EditTarget means a new row, which gets its workspace and creation time
                // here. The shared fields are set below for both paths.
                if (EditTarget is null)
                {
                    entity = new VendorLocationAssignment
                    {
                        WorkspaceId = wid.Value,
                        CreatedUtc = DateTime.UtcNow
                    };

                    db.VendorLocationAssignments.Add(entity);
                }
                else
                {
                    // FirstAsync throws if the row was deleted or moved since it was listed. The
                    // catch below then shows that message in ModalError.
                    entity = await db.VendorLocationAssignments
                        .FirstAsync(x => x.Id == EditTarget.Id && x.WorkspaceId == wid.Value);
                }

                entity.VendorId = EditVendorId.Value;
                entity.LocationId = EditLocationId.Value;
                entity.StartUtc = startUtc;
                entity.EndUtc = endUtc;
                entity.MonthlyRentOverride = EditMonthlyRentOverride;
                entity.IsPrimary = EditIsPrimary;
                entity.UpdatedUtc = DateTime.UtcNow;

                // The assignment must be saved before the sync, because the sync's query reads the
                // database and would not see an added or changed row that is still pending.
                await db.SaveChangesAsync();

                // Runs only after a successful save and uses the same context. If it throws, the
                // assignment stays saved, but the editor stays open with ModalError set.
                await SyncUnassignedVendorProductsToDefaultLocationAsync(
                    db,
                    wid.Value,
                    entity.VendorId);

                // The editor closes only after both saves succeed.
                ShowEditor = false;

                await LoadAsync();
            }
            catch (Exception ex)
            {
                ModalError = ex.GetBaseException().Message;
            }
            finally
            {
                LoadingState.Hide();
            }
        }

        /// <summary>
        /// Gives every product of the vendor with no location the location of the vendor's current
        /// default assignment. An assignment is current when it starts on or before today's UTC
        /// date and has no end or ends on or after it. The primary current assignment wins, and
        /// among primaries the latest start wins. With no primary, a single current assignment is
        /// used, and otherwise nothing changes.
        /// </summary>
        private static async Task SyncUnassignedVendorProductsToDefaultLocationAsync(
    AppDbContext db,
    Guid workspaceId,
    int vendorId)
        {
            var todayUtc = DateTime.UtcNow.Date;

            var currentAssignments = await db.VendorLocationAssignments
                .AsNoTracking()
                .Where(x =>
                    x.WorkspaceId == workspaceId &&
                    x.VendorId == vendorId &&
                    x.StartUtc <= todayUtc &&
                    (x.EndUtc == null || x.EndUtc.Value >= todayUtc))
                .OrderByDescending(x => x.IsPrimary)
                .ThenByDescending(x => x.StartUtc)
                .ToListAsync();

            if (currentAssignments.Count == 0)
                return;

            // For example, two current assignments that are both non-primary give null and the
            // method stops, while three current ones with one primary pick that primary.
            var defaultAssignment =
                currentAssignments.FirstOrDefault(x => x.IsPrimary)
                ?? (currentAssignments.Count == 1 ? currentAssignments[0] : null);

            if (defaultAssignment is null)
                return;

            // Tracked query, so the location changes below are saved by the SaveChangesAsync that
            // follows. Products that already have a location are left alone.
            var unassignedProducts = await db.Products
                .Where(x =>
                    x.WorkspaceId == workspaceId &&
                    x.VendorId == vendorId &&
                    x.LocationId == null)
                .ToListAsync();

            if (unassignedProducts.Count == 0)
                return;

            // One timestamp is shared by all updated products.
            var now = DateTime.UtcNow;

            foreach (var product in unassignedProducts)
            {
                product.LocationId = defaultAssignment.LocationId;
                product.UpdatedUtc = now;
            }

            await db.SaveChangesAsync();
        }

        /// <summary>
        /// Render mode attribute applied to this page so it runs with interactive server rendering,
        /// which the button handlers and bindings need in order to reach these methods.
        /// </summary>
        private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
        {
            public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
        }
    }
}
