/*
 * Renders a vendor-portal page, built by hand with a RenderTreeBuilder, that lists the discount
 * promotions the signed-in vendor can see and lets the vendor create or edit only its own.
 * OnInitializedAsync calls LoadAsync. LoadAsync resolves the workspace and vendor from the portal
 * context service, then loads the workspace-wide discounts (null VendorId) plus this vendor's
 * discounts, and this vendor's products for the product picker. BuildRenderTree composes the page
 * from BuildPageContent and BuildDiscountTable, and adds the BuildEditor modal when ShowEditor is
 * set; the modal's inputs are two-way bound to the Discount* editor fields. NewDiscount and
 * EditDiscount fill those fields and open the modal, and SaveDiscountAsync validates them, writes
 * through a fresh DbContext, then reloads through LoadAsync. WorkspaceId and VendorId, set by
 * LoadAsync, filter every query and are stamped on every new row.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Components.Shared;
using Dorderex.UI.Layout.Vendor;
using Dorderex.UI.Services;
using System.Globalization;

namespace Dorderex.UI.Pages.Vendor.Pages
{
    /// <summary>
    /// Page routed at /vendor/discounts inside the vendor layout. It requires an authenticated user
    /// and runs in interactive server mode through the nested attribute class at the end of the
    /// type, so its click and change handlers run on the server.
    /// </summary>
    [Authorize]
    [Layout(typeof(VendorLayout))]
    [Route("/vendor/discounts")]
    [InteractiveServerRenderMode]
    public class VendorDiscounts : ComponentBase
    {
        /// <summary>
        /// CSS emitted as raw markup on every render, with rules prefixed vd- for this page. The
        /// .st-vendor-shell-public rules use !important to swap the dark palette for a light one
        /// when an ancestor carries that class. The media queries reduce the four-column stat grid
        /// to two columns below 992px and to one column below 576px, where the action buttons also
        /// take the full width.
        /// </summary>
        private const string PageStyles = @"<style>
    .db-shell {
        width: 100%;
        max-width: 1475px;
        margin: 0 auto;
    }

    .vd-hero {
        display: flex;
        justify-content: space-between;
        align-items: flex-start;
        gap: 14px;
        flex-wrap: wrap;
        margin-bottom: 14px;
    }

    .vd-sub {
        margin: 0;
        color: rgba(234,242,255,.72);
        font-weight: 760;
        line-height: 1.5;
        max-width: 72ch;
    }

    .vd-actions {
        display: flex;
        flex-wrap: wrap;
        gap: 10px;
    }

    .vd-grid {
        display: grid;
        grid-template-columns: repeat(4, minmax(0, 1fr));
        gap: 12px;
        margin-bottom: 14px;
    }

    .vd-stat {
        border-radius: 18px;
        border: 1px solid rgba(255,255,255,.10);
        background: rgba(255,255,255,.035);
        padding: 16px;
    }

    .vd-stat-label {
        color: rgba(234,242,255,.62);
        font-weight: 850;
        font-size: .78rem;
        text-transform: uppercase;
        letter-spacing: .06em;
        margin-bottom: 6px;
    }

    .vd-stat-value {
        color: #fff;
        font-size: 1.55rem;
        font-weight: 950;
        line-height: 1.1;
    }

    .vd-panel {
        border-radius: 22px;
        border: 1px solid rgba(255,255,255,.10);
        background: rgba(255,255,255,.03);
        padding: 18px;
    }

    .vd-panel-head {
        display: flex;
        justify-content: space-between;
        align-items: flex-start;
        gap: 12px;
        flex-wrap: wrap;
        margin-bottom: 12px;
    }

    .vd-panel-title {
        color: #fff;
        font-weight: 950;
        font-size: 1.05rem;
        margin-bottom: 4px;
    }

    .vd-panel-sub {
        color: rgba(234,242,255,.66);
        font-weight: 740;
        line-height: 1.45;
    }

    .vd-empty {
        border-radius: 18px;
        border: 1px dashed rgba(255,255,255,.14);
        background: rgba(255,255,255,.025);
        padding: 28px;
        color: rgba(234,242,255,.72);
        font-weight: 760;
        text-align: center;
    }

    .vd-name {
        color: #fff;
        font-weight: 950;
    }

    .vd-muted {
        color: rgba(234,242,255,.62);
        font-weight: 740;
        font-size: .9rem;
        margin-top: 3px;
    }

    .vd-value {
        color: #fff;
        font-weight: 950;
    }

    .vd-badge {
        display: inline-flex;
        align-items: center;
        justify-content: center;
        border-radius: 999px;
        padding: .36rem .65rem;
        font-size: .76rem;
        font-weight: 900;
        border: 1px solid rgba(255,255,255,.10);
        background: rgba(255,255,255,.05);
        color: rgba(234,242,255,.88);
        white-space: nowrap;
    }

    .vd-badge-percent {
        color: #d9f5ff;
        background: rgba(56,189,248,.14);
        border-color: rgba(56,189,248,.24);
    }

    .vd-badge-fixed {
        color: #ede9fe;
        background: rgba(168,85,247,.14);
        border-color: rgba(168,85,247,.24);
    }

    .vd-badge-active {
        color: #dcfce7;
        background: rgba(34,197,94,.14);
        border-color: rgba(34,197,94,.24);
    }

    .vd-badge-inactive {
        color: rgba(226,232,240,.86);
        background: rgba(148,163,184,.12);
        border-color: rgba(148,163,184,.20);
    }

    .vd-badge-owner {
        color: #fef3c7;
        background: rgba(245,158,11,.12);
        border-color: rgba(245,158,11,.28);
    }

    .vd-alert {
        border-radius: 16px;
        padding: 13px 14px;
        font-weight: 760;
        margin-bottom: 14px;
    }

        .vd-alert.bad {
            border: 1px solid rgba(239,68,68,.32);
            background: rgba(239,68,68,.10);
            color: #ffd4d4;
        }

        .vd-alert.ok {
            border: 1px solid rgba(34,197,94,.28);
            background: rgba(34,197,94,.10);
            color: #dcfce7;
        }

    .vd-check {
        display: flex;
        align-items: center;
        gap: 10px;
        margin-top: 2px;
    }

        .vd-check label {
            margin: 0;
            color: rgba(234,242,255,.90);
            font-weight: 850;
            cursor: pointer;
        }

    .st-vendor-shell-public .vd-sub,
    .st-vendor-shell-public .vd-panel-sub,
    .st-vendor-shell-public .vd-muted,
    .st-vendor-shell-public .vd-empty {
        color: #475569 !important;
    }

    .st-vendor-shell-public .vd-name,
    .st-vendor-shell-public .vd-value,
    .st-vendor-shell-public .vd-stat-value,
    .st-vendor-shell-public .vd-panel-title {
        color: #0f172a !important;
    }

    .st-vendor-shell-public .vd-stat-label {
        color: #64748b !important;
    }

    .st-vendor-shell-public .vd-stat,
    .st-vendor-shell-public .vd-panel,
    .st-vendor-shell-public .vd-empty {
        background: #ffffff !important;
        border-color: #d7dee8 !important;
        box-shadow: none !important;
    }

    .st-vendor-shell-public .vd-badge {
        background: #f8fafc !important;
        border-color: #d7dee8 !important;
        color: #334155 !important;
    }

    .st-vendor-shell-public .vd-badge-percent {
        background: #e0f2fe !important;
        border-color: #bae6fd !important;
        color: #075985 !important;
    }

    .st-vendor-shell-public .vd-badge-fixed {
        background: #ede9fe !important;
        border-color: #ddd6fe !important;
        color: #5b21b6 !important;
    }

    .st-vendor-shell-public .vd-badge-active {
        background: #dcfce7 !important;
        border-color: #bbf7d0 !important;
        color: #166534 !important;
    }

    .st-vendor-shell-public .vd-badge-inactive {
        background: #f1f5f9 !important;
        border-color: #cbd5e1 !important;
        color: #475569 !important;
    }

    .st-vendor-shell-public .vd-badge-owner {
        background: #fef3c7 !important;
        border-color: #fde68a !important;
        color: #92400e !important;
    }

    .st-vendor-shell-public .vd-check label {
        color: #0f172a !important;
    }

    @media (max-width: 991.98px) {
        .vd-grid {
            grid-template-columns: repeat(2, minmax(0, 1fr));
        }
    }

    @media (max-width: 575.98px) {
        .vd-grid {
            grid-template-columns: 1fr;
        }

        .vd-actions,
        .vd-actions .st-btn {
            width: 100%;
        }
    }
</style>

";

        /// <summary>
        /// Set to true while SaveDiscountAsync does its database work and cleared in that method's
        /// finally block.
        /// </summary>
        private bool _loadingOverlay;

        /// <summary>
        /// Shared loading indicator. LoadAsync shows it before doing any work and hides it in its
        /// finally block, so it is cleared on success, on failure and on the login-redirect return.
        /// </summary>
        [Inject] private VendorLoadingState LoadingState { get; set; } = default!;
        [Inject] private PageTitleService TitleService { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;
        /// <summary>
        /// Supplies the current workspace id, vendor id and display name. A null context, an empty
        /// workspace or a non-positive vendor id sends the user to the vendor login.
        /// </summary>
        [Inject] private VendorPortalContextService VendorPortalContext { get; set; } = default!;
        /// <summary>
        /// Each load and each save creates its own context from this factory and disposes it with
        /// await using, so no context outlives a single handler.
        /// </summary>
        [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;

        /// <summary>
        /// Starts true so the first render, before OnInitializedAsync finishes, shows the loading
        /// text instead of an empty table and zero stats.
        /// </summary>
        private bool IsLoading = true;
        /// <summary>
        /// PageError replaces the whole page body, while ModalError appears only inside the editor.
        /// Both hold either a fixed validation message or the innermost exception message.
        /// </summary>
        private string? PageError;
        private string? ModalError;
        private string? Toast;
        /// <summary>
        /// Shown under the name of each discount the vendor owns, and falls back to "Vendor" when
        /// the context gives a blank name.
        /// </summary>
        private string VendorDisplayName = "Vendor";
        /// <summary>
        /// These hold Guid.Empty and 0 until LoadAsync succeeds, and SaveDiscountAsync refuses to
        /// save while either one still has that default.
        /// </summary>
        private Guid WorkspaceId;
        private int VendorId;

        /// <summary>
        /// Discounts is ordered newest first by CreatedUtc and mixes owner-wide rows with this
        /// vendor's rows. Products holds only this vendor's products, ordered by name, for the
        /// product select.
        /// </summary>
        private List<DiscountPromotion> Discounts = new();
        private List<Product> Products = new();
        /// <summary>
        /// ShowEditor controls whether the modal is rendered. EditDiscountId is null when creating
        /// and holds the discount's id when editing. The Discount* fields below are the form model,
        /// bound to the modal inputs and read by SaveDiscountAsync.
        /// </summary>
        private bool ShowEditor;
        private int? EditDiscountId;
        private string DiscountName = "";
        /// <summary>
        /// Holds the lower-case option values of the Type select, "percent" or "fixed", which are
        /// the only values SaveDiscountAsync accepts.
        /// </summary>
        private string DiscountType = "percent";
        private decimal DiscountValue;
        /// <summary>
        /// The product choice is kept as text because it binds to a select whose "All my products"
        /// option has an empty value. An empty string means vendor-wide, and any other value is
        /// parsed and its ownership checked at save time.
        /// </summary>
        private string DiscountProductIdText = "";
        private bool DiscountIsActive = true;
        /// <summary>
        /// Start and end as entered, in the server's local time. EditDiscount fills them from UTC
        /// with ToLocalTime, and SaveDiscountAsync converts them back with ToUniversalTime.
        /// </summary>
        private DateTime? DiscountStartsLocal;
        private DateTime? DiscountEndsLocal;

        /// <summary>
        /// Output order is the page title, the stylesheet, the VendorPage wrapper with the page
        /// body as its child content, and then the editor modal, which is a sibling after the
        /// wrapper rather than inside it. Sequence numbers are fixed literals for each source
        /// position so the renderer can match frames between renders, and they must not be computed
        /// from loop counters.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Discounts | Dorderex")));
            builder.CloseComponent();

            builder.AddMarkupContent(3, PageStyles);

            builder.OpenComponent<VendorPage>(4);
            // Title and Subtitle are passed empty, and the hero section in the body carries the
            // page description.
            builder.AddComponentParameter(5, "Title", "");
            builder.AddComponentParameter(6, "Subtitle", "");
            builder.AddAttribute(7, "ChildContent", (RenderFragment)BuildPageContent);
            builder.CloseComponent();

            if (ShowEditor)
                BuildEditor(builder);
        }

        /// <summary>
        /// The early returns give an error priority over loading. When PageError is set, only the
        /// red alert renders, with no buttons, stats or table.
        /// </summary>
        private void BuildPageContent(RenderTreeBuilder builder)
        {
            if (!string.IsNullOrWhiteSpace(PageError))
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "vd-alert bad");
                builder.AddContent(12, PageError);
                builder.CloseElement();
                return;
            }

            if (IsLoading)
            {
                builder.AddMarkupContent(13, "<div class=\"st-muted\">Loading discounts...</div>");
                return;
            }

            builder.OpenElement(14, "section");
            builder.AddAttribute(15, "class", "vd-hero");
            builder.AddMarkupContent(16,
                "<div><p class=\"vd-sub\">Create vendor discounts that can be used from Vendor POS. " +
                "Owner-created workspace discounts are visible here, but only your vendor discounts can be edited.</p></div>");

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "vd-actions");

            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "type", "button");
            builder.AddAttribute(21, "class", "st-btn st-btn-outline");
            // Refresh calls LoadAsync directly. EventCallback re-renders the component as the
            // handler's task progresses and when it completes, so the reloaded list appears
            // without a manual StateHasChanged.
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            builder.AddMarkupContent(23, "<i class=\"bi bi-arrow-clockwise me-2\"></i>\n                    Refresh");
            builder.CloseElement();

            builder.OpenElement(24, "button");
            builder.AddAttribute(25, "type", "button");
            builder.AddAttribute(26, "class", "st-btn st-btn-primary");
            builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NewDiscount));
            builder.AddMarkupContent(28, "<i class=\"bi bi-plus-circle me-2\"></i>\n                    New Discount");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            if (!string.IsNullOrWhiteSpace(Toast))
            {
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "vd-alert ok");
                builder.AddContent(31, Toast);
                builder.CloseElement();
            }

            builder.OpenElement(32, "section");
            builder.AddAttribute(33, "class", "vd-grid");
            // The four stats are counted from the loaded list on each render. For example, 2
            // owner-wide rows and 3 vendor rows, 4 of them active, give 5 visible, 3 vendor, 4
            // active and 2 owner-wide. Each BuildStat call uses six sequence slots, so the bases
            // 34, 40, 46 and 52 do not overlap.
            BuildStat(builder, 34, "Visible Discounts", Discounts.Count);
            BuildStat(builder, 40, "Vendor Discounts", Discounts.Count(x => x.VendorId == VendorId));
            BuildStat(builder, 46, "Active", Discounts.Count(x => x.IsActive));
            BuildStat(builder, 52, "Owner-Wide", Discounts.Count(x => x.VendorId == null));
            builder.CloseElement();

            builder.OpenElement(60, "section");
            builder.AddAttribute(61, "class", "vd-panel");
            builder.AddMarkupContent(62,
                "<div class=\"vd-panel-head\"><div><div class=\"vd-panel-title\">Discount records</div>\n" +
                "                    <div class=\"vd-panel-sub\">\n" +
                "                        Vendor-specific discounts are editable. Workspace-wide discounts are managed by the owner.\n" +
                "                    </div></div></div>");

            // An empty list shows a placeholder instead of the table. This also happens after a
            // load error, but that case never reaches here because PageError returns earlier.
            if (Discounts.Count == 0)
            {
                builder.AddMarkupContent(63, "<div class=\"vd-empty\">\n                    No discounts are available yet.\n                </div>");
            }
            else
            {
                builder.OpenElement(64, "div");
                builder.AddAttribute(65, "class", "table-responsive");
                builder.OpenComponent<DorderexTable>(66);
                builder.AddAttribute(67, "ChildContent", (RenderFragment)BuildDiscountTable);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Emits one stat card using sequence numbers from sequence through sequence+5, so callers
        /// space their bases at least six apart. The label is inserted as raw markup without
        /// encoding, while the count is added as encoded content.
        /// </summary>
        private static void BuildStat(RenderTreeBuilder builder, int sequence, string label, int value)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "vd-stat");
            builder.AddMarkupContent(sequence + 2, $"<div class=\"vd-stat-label\">{label}</div>");
            builder.OpenElement(sequence + 3, "div");
            builder.AddAttribute(sequence + 4, "class", "vd-stat-value");
            builder.AddContent(sequence + 5, value);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Supplies the thead and tbody as child content of the shared table component. The headers
        /// are a single markup block, so the eight cells built for each row must stay in the same
        /// order as those headers.
        /// </summary>
        private void BuildDiscountTable(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(100,
                "<thead><tr><th>Name</th>\n" +
                "                                <th style=\"width:140px;\">Type</th>\n" +
                "                                <th style=\"width:120px;\" class=\"text-end\">Value</th>\n" +
                "                                <th style=\"width:130px;\">Scope</th>\n" +
                "                                <th style=\"width:190px;\">Product</th>\n" +
                "                                <th style=\"width:120px;\">Status</th>\n" +
                "                                <th style=\"width:170px;\">Schedule</th>\n" +
                "                                <th style=\"width:110px;\" class=\"text-end\">Actions</th></tr></thead>");

            builder.OpenElement(101, "tbody");

            // Every row reuses sequence numbers 102 to 141 and sets no key, so rows are matched by
            // position from one render to the next.
            foreach (var d in Discounts)
            {
                // A row counts as the vendor's own only when its VendorId equals the current
                // vendor. Owner-wide rows have a null VendorId, and the lifted comparison with an
                // int is false for them.
                var isOwn = d.VendorId == VendorId;

                builder.OpenElement(102, "tr");

                builder.OpenElement(103, "td");
                builder.OpenElement(104, "div");
                builder.AddAttribute(105, "class", "vd-name");
                builder.AddContent(106, d.Name);
                builder.CloseElement();
                builder.OpenElement(107, "div");
                builder.AddAttribute(108, "class", "vd-muted");
                // Owned rows show the vendor's display name and owner-wide rows show a fixed
                // workspace caption.
                builder.AddContent(109, isOwn ? VendorDisplayName : "Owner-created workspace discount");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(110, "td");
                builder.OpenElement(111, "span");
                // Any type other than percent, case-insensitive, gets the fixed badge and the
                // "Fixed" label.
                builder.AddAttribute(112, "class", "vd-badge " + GetDiscountTypeBadgeClass(d));
                builder.AddContent(113, GetDiscountTypeDisplay(d));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(114, "td");
                builder.AddAttribute(115, "class", "text-end");
                builder.OpenElement(116, "span");
                builder.AddAttribute(117, "class", "vd-value");
                builder.AddContent(118, FormatDiscountValue(d));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(119, "td");
                if (isOwn)
                    builder.AddMarkupContent(120, "<span class=\"vd-badge\">Vendor</span>");
                else
                    builder.AddMarkupContent(121, "<span class=\"vd-badge vd-badge-owner\">Workspace</span>");
                builder.CloseElement();

                builder.OpenElement(122, "td");
                builder.OpenElement(123, "div");
                builder.AddAttribute(124, "class", "vd-muted");
                builder.AddContent(125, GetProductScopeDisplay(d));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(126, "td");
                builder.OpenElement(127, "span");
                builder.AddAttribute(128, "class", "vd-badge " + (d.IsActive ? "vd-badge-active" : "vd-badge-inactive"));
                builder.AddContent(129, d.IsActive ? "Active" : "Inactive");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(130, "td");
                builder.OpenElement(131, "div");
                builder.AddAttribute(132, "class", "vd-muted");
                builder.AddContent(133, GetScheduleDisplay(d));
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(134, "td");
                builder.AddAttribute(135, "class", "text-end");
                // Only owned rows get an Edit button, and the lambda captures this iteration's d
                // so each button opens its own discount. EditDiscount repeats the ownership check,
                // and SaveDiscountAsync re-queries by VendorId before updating.
                if (isOwn)
                {
                    builder.OpenElement(136, "button");
                    builder.AddAttribute(137, "type", "button");
                    builder.AddAttribute(138, "class", "st-btn st-btn-sm st-btn-outline");
                    builder.AddAttribute(139, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditDiscount(d)));
                    builder.AddContent(140, "Edit");
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(141, "<span class=\"vd-muted\">Read-only</span>");
                }
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Renders the overlay and the modal. Each field follows the manual two-way binding
        /// pattern: the value comes from BindConverter.FormatValue, an onchange binder writes the
        /// field, and SetUpdatesAttributeName tells the renderer which attribute the browser may
        /// change.
        /// </summary>
        private void BuildEditor(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(200, "<div class=\"st-overlay\"></div>");

            builder.OpenElement(201, "div");
            builder.AddAttribute(202, "class", "st-modal");
            builder.AddAttribute(203, "role", "dialog");
            builder.AddAttribute(204, "aria-modal", "true");

            builder.OpenElement(205, "div");
            builder.AddAttribute(206, "class", "st-modal-header");
            builder.OpenElement(207, "div");
            builder.OpenElement(208, "h5");
            builder.AddAttribute(209, "class", "st-modal-title");
            // The title switches on EditDiscountId, which NewDiscount clears and EditDiscount
            // sets.
            builder.AddContent(210, EditDiscountId.HasValue ? "Edit Discount" : "New Discount");
            builder.CloseElement();
            builder.AddMarkupContent(211, "<div class=\"st-modal-subtitle\">\n                    This discount will be available from your Vendor POS.\n                </div>");
            builder.CloseElement();
            builder.OpenElement(212, "button");
            builder.AddAttribute(213, "type", "button");
            builder.AddAttribute(214, "class", "st-modal-close");
            // The close button and Cancel both call CloseEditor. The form fields keep their values
            // until the next NewDiscount or EditDiscount overwrites them.
            builder.AddAttribute(215, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseEditor));
            builder.AddMarkupContent(216, "✕");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(217, "div");
            builder.AddAttribute(218, "class", "st-modal-body");
            builder.OpenElement(219, "div");
            builder.AddAttribute(220, "class", "row g-3");

            builder.OpenElement(221, "div");
            builder.AddAttribute(222, "class", "col-12");
            builder.AddMarkupContent(223, "<div class=\"st-label\">Discount Name</div>");
            builder.OpenElement(224, "input");
            builder.AddAttribute(225, "class", "form-control st-input");
            builder.AddAttribute(226, "placeholder", "e.g., 10% off, Vendor sale, Clearance");
            builder.AddAttribute(227, "value", BindConverter.FormatValue(DiscountName));
            // Binding on onchange rather than oninput means the name updates when the input
            // commits its value, not on every keystroke.
            builder.AddAttribute(228, "onchange", EventCallback.Factory.CreateBinder(this, value => DiscountName = value, DiscountName));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(229, "div");
            builder.AddAttribute(230, "class", "col-md-6");
            builder.AddMarkupContent(231, "<div class=\"st-label\">Type</div>");
            builder.OpenElement(232, "select");
            builder.AddAttribute(233, "class", "form-select st-input");
            builder.AddAttribute(234, "value", BindConverter.FormatValue(DiscountType));
            builder.AddAttribute(235, "onchange", EventCallback.Factory.CreateBinder(this, value => DiscountType = value, DiscountType));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(236, "option");
            builder.AddAttribute(237, "value", "percent");
            builder.AddContent(238, "Percent");
            builder.CloseElement();
            builder.OpenElement(239, "option");
            builder.AddAttribute(240, "value", "fixed");
            builder.AddContent(241, "Fixed Amount");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(242, "div");
            builder.AddAttribute(243, "class", "col-md-6");
            builder.AddMarkupContent(244, "<div class=\"st-label\">Value</div>");
            builder.OpenElement(245, "input");
            builder.AddAttribute(246, "class", "form-control st-input");
            builder.AddAttribute(247, "type", "number");
            builder.AddAttribute(248, "step", "0.01");
            builder.AddAttribute(249, "min", "0");
            // Number inputs use '.' as the decimal separator, so formatting and parsing use
            // InvariantCulture and 12.5 round-trips whatever the server culture is. The min and
            // step attributes only guide the browser, and SaveDiscountAsync enforces the value
            // rules.
            builder.AddAttribute(250, "value", BindConverter.FormatValue(DiscountValue, CultureInfo.InvariantCulture));
            builder.AddAttribute(251, "onchange", EventCallback.Factory.CreateBinder(this, value => DiscountValue = value, DiscountValue, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(252, "div");
            builder.AddAttribute(253, "class", "col-12");
            builder.AddMarkupContent(254, "<div class=\"st-label\">Discount applies to</div>");
            builder.OpenElement(255, "select");
            builder.AddAttribute(256, "class", "form-select st-input");
            builder.AddAttribute(257, "value", BindConverter.FormatValue(DiscountProductIdText));
            builder.AddAttribute(258, "onchange", EventCallback.Factory.CreateBinder(this, value => DiscountProductIdText = value, DiscountProductIdText));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(259, "option");
            // An attribute given with no value renders as present and empty, so choosing this
            // option posts an empty string, which SaveDiscountAsync treats as all products.
            builder.AddAttribute(260, "value");
            builder.AddContent(261, "All my products");
            builder.CloseElement();
            foreach (var product in Products)
            {
                builder.OpenElement(262, "option");
                // The int id becomes the option's value text, which the binder stores in
                // DiscountProductIdText for SaveDiscountAsync to parse.
                builder.AddAttribute(263, "value", product.Id);
                builder.AddContent(264, GetProductOptionLabel(product));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(265, "<div class=\"st-help mt-2\">\n                        Choose a single product for a product sale badge, or leave this as all products for a vendor-wide discount.\n                    </div>");
            builder.CloseElement();

            builder.OpenElement(266, "div");
            builder.AddAttribute(267, "class", "col-md-6");
            builder.AddMarkupContent(268, "<div class=\"st-label\">Starts</div>");
            builder.OpenElement(269, "input");
            builder.AddAttribute(270, "class", "form-control st-input");
            builder.AddAttribute(271, "type", "datetime-local");
            // The yyyy-MM-ddTHH:mm:ss format with InvariantCulture matches what datetime-local
            // inputs read and emit. Clearing the input binds back as null, which means no start
            // limit.
            builder.AddAttribute(272, "value", BindConverter.FormatValue(DiscountStartsLocal, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
            builder.AddAttribute(273, "onchange", EventCallback.Factory.CreateBinder(this, value => DiscountStartsLocal = value, DiscountStartsLocal, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(274, "div");
            builder.AddAttribute(275, "class", "col-md-6");
            builder.AddMarkupContent(276, "<div class=\"st-label\">Ends</div>");
            builder.OpenElement(277, "input");
            builder.AddAttribute(278, "class", "form-control st-input");
            builder.AddAttribute(279, "type", "datetime-local");
            builder.AddAttribute(280, "value", BindConverter.FormatValue(DiscountEndsLocal, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
            builder.AddAttribute(281, "onchange", EventCallback.Factory.CreateBinder(this, value => DiscountEndsLocal = value, DiscountEndsLocal, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(282, "div");
            builder.AddAttribute(283, "class", "col-12");
            builder.OpenElement(284, "div");
            builder.AddAttribute(285, "class", "vd-check");
            builder.OpenElement(286, "input");
            builder.AddAttribute(287, "id", "discountActive");
            builder.AddAttribute(288, "type", "checkbox");
            builder.AddAttribute(289, "class", "form-check-input");
            // A checkbox binds through the checked attribute, so the updated attribute name here
            // is "checked" rather than "value".
            builder.AddAttribute(290, "checked", BindConverter.FormatValue(DiscountIsActive));
            builder.AddAttribute(291, "onchange", EventCallback.Factory.CreateBinder(this, value => DiscountIsActive = value, DiscountIsActive));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(292, "<label for=\"discountActive\">Active</label>");
            builder.CloseElement();
            builder.CloseElement();

            // Validation and save errors render inside the form, so the user keeps the entered
            // values and can correct them.
            if (!string.IsNullOrWhiteSpace(ModalError))
            {
                builder.OpenElement(293, "div");
                builder.AddAttribute(294, "class", "col-12");
                builder.OpenElement(295, "div");
                builder.AddAttribute(296, "class", "vd-alert bad mb-0");
                builder.AddContent(297, ModalError);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(298, "div");
            builder.AddAttribute(299, "class", "st-modal-footer");
            builder.OpenElement(300, "button");
            builder.AddAttribute(301, "type", "button");
            builder.AddAttribute(302, "class", "st-btn st-btn-outline");
            builder.AddAttribute(303, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseEditor));
            builder.AddContent(304, "Cancel");
            builder.CloseElement();
            builder.OpenElement(305, "button");
            builder.AddAttribute(306, "type", "button");
            builder.AddAttribute(307, "class", "st-btn st-btn-primary");
            // Save stays enabled during the save, and every outcome either leaves ModalError set
            // or closes the editor.
            builder.AddAttribute(308, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveDiscountAsync));
            builder.AddContent(309, "Save Discount");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Sets the title and then loads. Until LoadAsync finishes, the page shows the loading text
        /// because IsLoading starts true.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            TitleService.Set("Discounts");
            await LoadAsync();
        }

        /// <summary>
        /// Called on initialization, by Refresh and after a successful save. It resets the flags,
        /// resolves the context, and runs the two queries one after the other on a single context.
        /// Any exception becomes PageError, using the innermost exception's message, with both
        /// lists emptied. The finally block always hides the indicator and clears IsLoading.
        /// </summary>
        private async Task LoadAsync()
        {
            LoadingState.Show("Dorderex is preparing your data.");

            IsLoading = true;
            PageError = null;
            Toast = null;

            try
            {
                var ctx = await VendorPortalContext.GetCurrentAsync();
                // forceLoad bypasses client-side routing and requests the login page from the
                // server. The return still runs the finally block.
                if (ctx is null || ctx.WorkspaceId == Guid.Empty || ctx.VendorId <= 0)
                {
                    Nav.NavigateTo("/vendor/login", forceLoad: true);
                    return;
                }

                WorkspaceId = ctx.WorkspaceId;
                VendorId = ctx.VendorId;
                // A blank display name falls back to "Vendor", which matches the field's initial
                // value.
                VendorDisplayName = string.IsNullOrWhiteSpace(ctx.VendorDisplayName)
                    ? "Vendor"
                    : ctx.VendorDisplayName;

                // The context is disposed when the try block exits, before the finally block runs.
                await using var db = await DbFactory.CreateDbContextAsync();

                // No tracking is needed because the rows are only displayed. Include loads Product
                // for the scope column. The second Where keeps owner-wide rows and this vendor's
                // rows and drops other vendors' discounts in the same workspace.
                Discounts = await db.Set<DiscountPromotion>()
                    .AsNoTracking()
                    .Include(x => x.Product)
                    .Where(x => x.WorkspaceId == WorkspaceId)
                    .Where(x => x.VendorId == null || x.VendorId == VendorId)
                    .OrderByDescending(x => x.CreatedUtc)
                    .ToListAsync();

                // Only this vendor's products in this workspace are offered, which is the same
                // condition SaveDiscountAsync checks before accepting a product id.
                Products = await db.Products
                    .AsNoTracking()
                    .Where(x => x.WorkspaceId == WorkspaceId && x.VendorId == VendorId)
                    .OrderBy(x => x.Name)
                    .ToListAsync();
            }
            catch (Exception ex)
            {
                // GetBaseException walks InnerException to the root cause, so a database error
                // wrapped by an outer exception shows its own message.
                PageError = ex.GetBaseException().Message;
                Discounts = new();
                Products = new();
            }
            finally
            {
                LoadingState.Hide();
                IsLoading = false;
            }
        }

        /// <summary>
        /// Opens the editor in create mode with defaults: percent, value 0, all products, active
        /// and no schedule. The zero value fails validation until the user enters a positive
        /// number.
        /// </summary>
        private void NewDiscount()
        {
            EditDiscountId = null;
            DiscountName = "";
            DiscountType = "percent";
            DiscountValue = 0m;
            DiscountProductIdText = "";
            DiscountIsActive = true;
            DiscountStartsLocal = null;
            DiscountEndsLocal = null;
            ModalError = null;
            Toast = null;
            ShowEditor = true;
        }

        /// <summary>
        /// Copies an owned row into the form and returns silently for any row the vendor does not
        /// own. The type is trimmed and lower-cased so the select finds a matching option: " Fixed
        /// " becomes "fixed", and a blank type becomes "percent".
        /// </summary>
        private void EditDiscount(DiscountPromotion d)
        {
            if (d.VendorId != VendorId)
                return;

            EditDiscountId = d.Id;
            DiscountName = d.Name;
            DiscountType = string.IsNullOrWhiteSpace(d.DiscountType)
                ? "percent"
                : d.DiscountType.Trim().ToLowerInvariant();
            DiscountValue = d.Value;
            // A null ProductId becomes an empty string, which selects the "All my products"
            // option.
            DiscountProductIdText = d.ProductId?.ToString() ?? "";
            DiscountIsActive = d.IsActive;
            // ToLocalTime treats a value of Unspecified kind as UTC, so stored times convert to
            // server local time for the inputs.
            DiscountStartsLocal = d.StartsUtc?.ToLocalTime();
            DiscountEndsLocal = d.EndsUtc?.ToLocalTime();
            ModalError = null;
            Toast = null;
            ShowEditor = true;
        }

        /// <summary>
        /// Closing clears the modal error so that the next open starts clean, and it leaves the
        /// form values and the list untouched.
        /// </summary>
        private void CloseEditor()
        {
            ModalError = null;
            ShowEditor = false;
        }

        /// <summary>
        /// Validates in a fixed order and stops at the first failure, setting ModalError with the
        /// editor left open: context, name, type, value, percent cap, date order, then product
        /// ownership against the database. On success it updates or inserts the row, saves, closes
        /// the editor and reloads through LoadAsync.
        /// </summary>
        private async Task SaveDiscountAsync()
        {
            ModalError = null;
            Toast = null;

            if (WorkspaceId == Guid.Empty || VendorId <= 0)
            {
                ModalError = "Vendor context was not found.";
                return;
            }

            // The name is stored trimmed, so "  Sale  " is saved as "Sale", and a name of only
            // spaces is rejected.
            var name = (DiscountName ?? "").Trim();
            if (string.IsNullOrWhiteSpace(name))
            {
                ModalError = "Discount name is required.";
                return;
            }

            var type = (DiscountType ?? "").Trim().ToLowerInvariant();
            if (type is not ("percent" or "fixed"))
            {
                ModalError = "Choose percent or fixed amount.";
                return;
            }

            // Both types need a value above zero. Only percent has an upper bound, so percent 150
            // is rejected while fixed 150 is accepted.
            if (DiscountValue <= 0m)
            {
                ModalError = "Discount value must be greater than 0.";
                return;
            }

            if (type == "percent" && DiscountValue > 100m)
            {
                ModalError = "Percent discount cannot be more than 100%.";
                return;
            }

            // Date order is checked only when both dates are set, and equal start and end pass.
            if (DiscountStartsLocal.HasValue &&
                DiscountEndsLocal.HasValue &&
                DiscountEndsLocal.Value < DiscountStartsLocal.Value)
            {
                ModalError = "End date cannot be before start date.";
                return;
            }

            try
            {
                _loadingOverlay = true;

                await using var db = await DbFactory.CreateDbContextAsync();

                int? productId = null;
                if (!string.IsNullOrWhiteSpace(DiscountProductIdText))
                {
                    // Non-numeric text or an id of zero or less is rejected before any database
                    // lookup.
                    if (!int.TryParse(DiscountProductIdText, out var parsedProductId) || parsedProductId <= 0)
                    {
                        ModalError = "Choose a valid product or all products.";
                        return;
                    }

                    // The product must belong to this workspace and this vendor, so an id for
                    // another vendor's product fails here.
                    var productExists = await db.Products
                        .AsNoTracking()
                        .AnyAsync(x =>
                            x.Id == parsedProductId &&
                            x.WorkspaceId == WorkspaceId &&
                            x.VendorId == VendorId);

                    if (!productExists)
                    {
                        ModalError = "That product was not found for this vendor.";
                        return;
                    }

                    productId = parsedProductId;
                }

                DiscountPromotion m;

                // This query is tracked, so changing the loaded entity's properties is enough for
                // SaveChangesAsync to write them. Filtering on VendorId makes owner-wide rows and
                // other vendors' ids come back as null.
                if (EditDiscountId.HasValue)
                {
                    var existing = await db.Set<DiscountPromotion>()
                        .FirstOrDefaultAsync(x =>
                            x.Id == EditDiscountId.Value &&
                            x.WorkspaceId == WorkspaceId &&
                            x.VendorId == VendorId);

                    if (existing is null)
                    {
                        ModalError = "Discount was not found or cannot be edited.";
                        return;
                    }

                    m = existing;
                }
                else
                {
                    // CreatedUtc is set only on creation and is what LoadAsync sorts by. Adding
                    // the entity before its properties are assigned still saves them, because the
                    // added entity's values are read when SaveChangesAsync runs.
                    m = new DiscountPromotion
                    {
                        WorkspaceId = WorkspaceId,
                        VendorId = VendorId,
                        CreatedUtc = DateTime.UtcNow
                    };
                    db.Set<DiscountPromotion>().Add(m);
                }

                m.Name = name;
                m.DiscountType = type;
                m.Value = DiscountValue;
                m.ProductId = productId;
                m.IsActive = DiscountIsActive;
                // Values bound from datetime-local have Unspecified kind, which ToUniversalTime
                // treats as local time. On a server at UTC+2, 09:00 entered is stored as 07:00
                // UTC.
                m.StartsUtc = DiscountStartsLocal.HasValue
                    ? DiscountStartsLocal.Value.ToUniversalTime()
                    : null;
                m.EndsUtc = DiscountEndsLocal.HasValue
                    ? DiscountEndsLocal.Value.ToUniversalTime()
                    : null;

                // A failure here is caught below and shown in ModalError, with the editor still
                // open.
                await db.SaveChangesAsync();

                ShowEditor = false;
                Toast = "Discount saved.";
                // Reloading refreshes the list and stats so the saved row appears in its place in
                // the newest-first order.
                await LoadAsync();
            }
            catch (Exception ex)
            {
                // Errors from the product check, the lookup or the save appear in the modal, not
                // as PageError, so the page body stays visible.
                ModalError = ex.GetBaseException().Message;
            }
            finally
            {
                _loadingOverlay = false;
            }
        }

        /// <summary>
        /// The comparison ignores case, so stored values such as "Percent" or "PERCENT" still count
        /// as percent.
        /// </summary>
        private static bool IsPercent(DiscountPromotion d)
        {
            return string.Equals(d.DiscountType, "percent", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsFixed(DiscountPromotion d)
        {
            return string.Equals(d.DiscountType, "fixed", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Percent values show up to two decimals followed by %: 12.50 gives "12.5%" and 10 gives
        /// "10%". Every other type uses the current culture's currency format, for example "$5.00"
        /// under en-US.
        /// </summary>
        private static string FormatDiscountValue(DiscountPromotion d)
        {
            if (IsPercent(d))
                return $"{d.Value:0.##}%";

            return d.Value.ToString("C");
        }

        private static string GetDiscountTypeDisplay(DiscountPromotion d)
        {
            return IsPercent(d) ? "Percent" : "Fixed";
        }

        private static string GetDiscountTypeBadgeClass(DiscountPromotion d)
        {
            return IsPercent(d) ? "vd-badge-percent" : "vd-badge-fixed";
        }

        /// <summary>
        /// A null ProductId means all products. If the product was not loaded or has a blank name,
        /// the id is shown instead, for example "Product #7".
        /// </summary>
        private static string GetProductScopeDisplay(DiscountPromotion d)
        {
            if (d.ProductId is null)
                return "All products";

            return string.IsNullOrWhiteSpace(d.Product?.Name)
                ? $"Product #{d.ProductId}"
                : d.Product.Name;
        }

        /// <summary>
        /// The lookup code is appended in parentheses only when it is non-blank, for example
        /// "Widget (A12)".
        /// </summary>
        private static string GetProductOptionLabel(Product product)
        {
            var label = product.Name;

            if (!string.IsNullOrWhiteSpace(product.LookupCode))
                label += $" ({product.LookupCode})";

            return label;
        }

        /// <summary>
        /// There are four cases: no dates, both dates, start only and end only. Dates are shown in
        /// server local time as an abbreviated month and a day, with no year or time. In the last
        /// case the end date is non-null because the earlier checks have returned for every other
        /// combination.
        /// </summary>
        private static string GetScheduleDisplay(DiscountPromotion d)
        {
            if (d.StartsUtc is null && d.EndsUtc is null)
                return "Always available";

            if (d.StartsUtc is not null && d.EndsUtc is not null)
                return $"{d.StartsUtc.Value.ToLocalTime():MMM d} – {d.EndsUtc.Value.ToLocalTime():MMM d}";

            if (d.StartsUtc is not null)
                return $"Starts {d.StartsUtc.Value.ToLocalTime():MMM d}";

            return $"Ends {d.EndsUtc!.Value.ToLocalTime():MMM d}";
        }

        /// <summary>
        /// Supplies the InteractiveServer render mode through RenderModeAttribute, so the class can
        /// carry [InteractiveServerRenderMode].
        /// </summary>
        private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
        {
            public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
        }
    }
}
