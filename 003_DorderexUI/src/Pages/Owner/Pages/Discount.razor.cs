/*
 * Renders the owner page that lists a workspace's discount promotions and lets the owner create or
 * edit them in a modal editor. On initialization and on Refresh, LoadAsync finds the signed-in
 * user's workspace and replaces the Discounts list with that workspace's records, newest first.
 * BuildRenderTree draws summary counts and either a table or an empty message from that list.
 * NewDiscount and EditDiscount fill a shared set of form fields and open the editor.
 * SaveDiscountAsync checks those fields, writes a new or existing record through a fresh database
 * context, closes the editor and reloads the list, while the loading indicator is shown and then
 * hidden in finally blocks.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Layout.Owner;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

namespace Dorderex.UI.Pages.Owner.Pages
{
    /// <summary>
    /// The page is marked Authorize and routed at /owner/discounts inside OwnerPortalLayout.
    /// GetCurrentWorkspaceIdAsync separately returns Guid.Empty for a state that is not
    /// authenticated, and every caller handles that value.
    /// </summary>
    [Authorize]
    [Layout(typeof(OwnerPortalLayout))]
    [Route("/owner/discounts")]
    public class Discount : ComponentBase
    {
        /// <summary>
        /// Builds the page's markup on every render from the component's fields: the page title,
        /// the styles, the header actions, four metric tiles, the records table or the empty
        /// message, and the modal editor while ShowDiscountEditor is set. The integer passed to
        /// each builder call identifies that node's position so the diff between renders can match
        /// nodes. These numbers must stay unique and constant per call site, including inside the
        /// row loop.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
            __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
            {
                __builder2.AddContent(2, "Discounts | Dorderex");
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(3, "\r\n\r\n");
            // Page-scoped stylesheet sent inline with the markup. The media queries change the
            // metric grid from four columns to two below 992px and to one below 576px. On narrow
            // screens they also centre the editor modal in the viewport and let its body scroll
            // inside a height of 100dvh minus 148px.
            __builder.AddMarkupContent(4, @"<style>
    .db-shell {
        width: 100%;
        max-width: 1475px;
        margin: 0 auto;
    }

    .db-section + .db-section {
        margin-top: 18px;
    }

    .db-panel {
        border-radius: 22px;
        border: 1px solid rgba(255,255,255,.10);
        background: rgba(255,255,255,.03);
        padding: 18px;
    }

    .db-panel-head {
        display: flex;
        flex-wrap: wrap;
        justify-content: space-between;
        align-items: end;
        gap: 10px;
        margin-bottom: 12px;
    }

    .db-panel-title {
        margin: 0 0 4px;
        color: #fff;
        font-weight: 900;
        font-size: 1.08rem;
    }

    .db-panel-sub {
        margin: 0;
        color: rgba(234,242,255,.66);
        font-weight: 740;
        line-height: 1.4;
    }

    .db-hero {
        padding: 0;
    }

    .db-hero-compact {
        padding: 0 0 2px;
        margin-bottom: 2px;
    }

    .db-hero-top {
        display: flex;
        flex-wrap: wrap;
        justify-content: space-between;
        align-items: center;
        gap: 14px;
    }

    .db-hero-copy {
        flex: 1 1 520px;
        min-width: 0;
    }

    .db-sub {
        margin: 0;
        color: rgba(234,242,255,.72);
        font-weight: 760;
        line-height: 1.5;
        max-width: 70ch;
    }

    .db-sub-compact {
        font-size: .98rem;
        max-width: 62ch;
    }

    .db-hero-actions {
        display: flex;
        flex-wrap: wrap;
        gap: 10px;
        align-items: center;
        justify-content: flex-end;
    }

    .db-metric-grid {
        display: grid;
        grid-template-columns: repeat(4, 1fr);
        gap: 12px;
    }

    .db-metric {
        display: block;
        text-decoration: none;
        border-radius: 18px;
        border: 1px solid rgba(255,255,255,.10);
        background: rgba(255,255,255,.035);
        padding: 16px;
        min-height: 100%;
    }

    .db-metric-label {
        color: rgba(234,242,255,.66);
        font-weight: 760;
        margin-bottom: 6px;
    }

    .db-metric-value {
        color: #fff;
        font-weight: 950;
        font-size: 1.55rem;
        line-height: 1.1;
    }

    .discount-empty {
        border-radius: 18px;
        border: 1px dashed rgba(255,255,255,.12);
        background: rgba(255,255,255,.025);
        padding: 28px;
        color: rgba(234,242,255,.70);
        font-weight: 760;
        text-align: center;
    }

    .discount-name {
        color: #fff;
        font-weight: 900;
    }

    .discount-muted {
        color: rgba(234,242,255,.62);
        font-weight: 740;
        font-size: .9rem;
    }

    .discount-value {
        color: #fff;
        font-weight: 950;
    }

    .discount-badge {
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

    .discount-badge-percent {
        color: #d9f5ff;
        background: rgba(56,189,248,.14);
        border-color: rgba(56,189,248,.24);
    }

    .discount-badge-fixed {
        color: #ede9fe;
        background: rgba(168,85,247,.14);
        border-color: rgba(168,85,247,.24);
    }

    .discount-badge-active {
        color: #dcfce7;
        background: rgba(34,197,94,.14);
        border-color: rgba(34,197,94,.24);
    }

    .discount-badge-inactive {
        color: rgba(226,232,240,.86);
        background: rgba(148,163,184,.12);
        border-color: rgba(148,163,184,.20);
    }

    .discount-table-wrap {
        overflow-x: auto;
    }

    .st-modal.discount-editor-modal {
        top: 42% !important;
        transform: translate(-50%, -50%) !important;
    }

    @media (max-width: 991.98px) {
        .db-metric-grid {
            grid-template-columns: repeat(2, 1fr);
        }
    }

    @media (max-width: 575.98px) {
        .db-metric-grid {
            grid-template-columns: 1fr;
        }

        .db-hero-actions {
            width: 100%;
            justify-content: flex-start;
        }

        .st-modal {
            top: 50% !important;
            width: calc(100vw - 18px) !important;
            max-height: calc(100dvh - 18px) !important;
        }

        .st-modal.discount-editor-modal {
            top: 50% !important;
            transform: translate(-50%, -50%) !important;
            width: calc(100vw - 18px) !important;
            max-height: calc(100dvh - 18px) !important;
            overflow: hidden !important;
        }

        .discount-editor-modal .st-modal-body {
            overflow-y: auto;
            max-height: calc(100dvh - 148px);
        }
    }
</style>

");
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "db-shell");
            __builder.OpenElement(7, "section");
            __builder.AddAttribute(8, "class", "db-section db-hero db-hero-compact");
            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, "class", "db-hero-top");
            __builder.AddMarkupContent(11, "<div class=\"db-hero-copy\"><p class=\"db-sub db-sub-compact\">\r\n                    Create percentage or fixed discounts for checkout, with support for active, inactive, and vendor-specific promotions.\r\n                </p></div>\r\n\r\n            ");
            __builder.OpenElement(12, "div");
            __builder.AddAttribute(13, "class", "db-hero-actions");
            __builder.OpenElement(14, "button");
            __builder.AddAttribute(15, "type", "button");
            __builder.AddAttribute(16, "class", "st-btn st-btn-outline");
            // Refresh reloads the list through RefreshDiscounts. The EventCallback is tied to this
            // component, so the page re-renders after the awaited handler completes.
            __builder.AddAttribute(17, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, RefreshDiscounts));
            __builder.AddMarkupContent(18, "<i class=\"bi bi-arrow-clockwise me-2\"></i>\r\n                    Refresh\r\n                ");
            __builder.CloseElement();
            __builder.AddMarkupContent(19, "\r\n\r\n                ");
            __builder.OpenElement(20, "button");
            __builder.AddAttribute(21, "type", "button");
            __builder.AddAttribute(22, "class", "st-btn st-btn-primary");
            // New Discount resets the shared form fields to their defaults and opens the editor.
            __builder.AddAttribute(23, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, NewDiscount));
            __builder.AddMarkupContent(24, "<i class=\"bi bi-plus-circle me-2\"></i>\r\n                    New Discount\r\n                ");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(25, "\r\n\r\n    ");
            __builder.OpenElement(26, "section");
            __builder.AddAttribute(27, "class", "db-section");
            __builder.OpenElement(28, "div");
            __builder.AddAttribute(29, "class", "db-metric-grid");
            __builder.OpenElement(30, "div");
            __builder.AddAttribute(31, "class", "db-metric");
            __builder.AddMarkupContent(32, "<div class=\"db-metric-label\">Total Discounts</div>\r\n                ");
            __builder.OpenElement(33, "div");
            __builder.AddAttribute(34, "class", "db-metric-value");
            // Metric values are recomputed from the in-memory Discounts list on each render. They
            // reflect the last load, not edits still open in the editor.
            __builder.AddContent(35, Discounts.Count);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(36, "\r\n\r\n            ");
            __builder.OpenElement(37, "div");
            __builder.AddAttribute(38, "class", "db-metric");
            __builder.AddMarkupContent(39, "<div class=\"db-metric-label\">Active</div>\r\n                ");
            __builder.OpenElement(40, "div");
            __builder.AddAttribute(41, "class", "db-metric-value");
            // Counts the IsActive flag alone, without StartsUtc or EndsUtc, so an active record
            // outside its schedule still counts here.
            __builder.AddContent(42, Enumerable.Count<Dorderex.Data.Entities.DiscountPromotion>(Discounts, x => x.IsActive));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(43, "\r\n\r\n            ");
            __builder.OpenElement(44, "div");
            __builder.AddAttribute(45, "class", "db-metric");
            __builder.AddMarkupContent(46, "<div class=\"db-metric-label\">Percent</div>\r\n                ");
            __builder.OpenElement(47, "div");
            __builder.AddAttribute(48, "class", "db-metric-value");
            // The Percent and Fixed Amount tiles count case-insensitive matches on the stored type
            // string. A record whose type is neither is counted in neither tile, so those two
            // tiles need not add up to the total.
            __builder.AddContent(49, Enumerable.Count<Dorderex.Data.Entities.DiscountPromotion>(Discounts, x => IsPercent(x)));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(50, "\r\n\r\n            ");
            __builder.OpenElement(51, "div");
            __builder.AddAttribute(52, "class", "db-metric");
            __builder.AddMarkupContent(53, "<div class=\"db-metric-label\">Fixed Amount</div>\r\n                ");
            __builder.OpenElement(54, "div");
            __builder.AddAttribute(55, "class", "db-metric-value");
            __builder.AddContent(56, Enumerable.Count<Dorderex.Data.Entities.DiscountPromotion>(Discounts, x => IsFixed(x)));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(57, "\r\n\r\n    ");
            __builder.OpenElement(58, "section");
            __builder.AddAttribute(59, "class", "db-section db-panel");
            __builder.AddMarkupContent(60, "<div class=\"db-panel-head\"><div><h2 class=\"db-panel-title\">Discount records</h2>\r\n                <p class=\"db-panel-sub\">Checkout discounts and promotions configured for this workspace.</p></div></div>");
            // An empty list shows the placeholder. This also covers a user with no workspace,
            // because LoadAsync then sets an empty list.
            if (Discounts.Count == 0)
            {
                __builder.AddMarkupContent(61, "<div class=\"discount-empty\">\r\n                No discounts created yet.\r\n            </div>");
            }
            else
            {
                __builder.OpenElement(62, "div");
                __builder.AddAttribute(63, "class", "discount-table-wrap");
                // The header and body rows are passed to DorderexTable as child content. The
                // wrapper div lets the table scroll sideways on narrow screens.
                __builder.OpenComponent<Dorderex.UI.Components.Shared.DorderexTable>(64);
                __builder.AddAttribute(65, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
                {
                    __builder2.AddMarkupContent(66, "<thead><tr><th>Name</th>\r\n                            <th style=\"width: 140px;\">Type</th>\r\n                            <th style=\"width: 120px;\" class=\"text-end\">Value</th>\r\n                            <th style=\"width: 120px;\">Status</th>\r\n                            <th style=\"width: 170px;\">Schedule</th>\r\n                            <th style=\"width: 110px;\" class=\"text-end\">Actions</th></tr></thead>\r\n\r\n                    ");
                    __builder2.OpenElement(67, "tbody");
                    // One row per record, in the list's order, which LoadAsync sets to newest
                    // CreatedUtc first.
                    foreach (var d in Discounts)
                    {
                        __builder2.OpenElement(68, "tr");
                        __builder2.OpenElement(69, "td");
                        __builder2.OpenElement(70, "div");
                        __builder2.AddAttribute(71, "class", "discount-name");
                        __builder2.AddContent(72, d.Name);
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(73, "\r\n                                    ");
                        __builder2.OpenElement(74, "div");
                        __builder2.AddAttribute(75, "class", "discount-muted");
                        // A null VendorId marks a workspace-wide discount. Otherwise the number is
                        // shown, so VendorId 7 gives "Vendor-specific · Vendor #7".
                        __builder2.AddContent(76, d.VendorId.HasValue ? $"Vendor-specific · Vendor #{d.VendorId}" : "Workspace-wide");
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(77, "\r\n\r\n                                ");
                        __builder2.OpenElement(78, "td");
                        __builder2.OpenElement(79, "span");
                        // Badge class and label both come from IsPercent, so any type other than
                        // percent, including an unrecognised one, is styled and labelled as Fixed.
                        __builder2.AddAttribute(80, "class", "discount-badge " + GetDiscountTypeBadgeClass(d));
                        __builder2.AddContent(81, GetDiscountTypeDisplay(d));
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(82, "\r\n\r\n                                ");
                        __builder2.OpenElement(83, "td");
                        __builder2.AddAttribute(84, "class", "text-end");
                        __builder2.OpenElement(85, "span");
                        __builder2.AddAttribute(86, "class", "discount-value");
                        __builder2.AddContent(87, FormatDiscountValue(d));
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(88, "\r\n\r\n                                ");
                        __builder2.OpenElement(89, "td");
                        __builder2.OpenElement(90, "span");
                        // Status reflects only the stored IsActive flag; any schedule limits
                        // appear in the next column.
                        __builder2.AddAttribute(91, "class", "discount-badge " + (d.IsActive ? "discount-badge-active" : "discount-badge-inactive"));
                        __builder2.AddContent(92, d.IsActive ? "Active" : "Inactive");
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(93, "\r\n\r\n                                ");
                        __builder2.OpenElement(94, "td");
                        __builder2.OpenElement(95, "div");
                        __builder2.AddAttribute(96, "class", "discount-muted");
                        __builder2.AddContent(97, GetScheduleDisplay(d));
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(98, "\r\n\r\n                                ");
                        __builder2.OpenElement(99, "td");
                        __builder2.AddAttribute(100, "class", "text-end");
                        __builder2.OpenElement(101, "button");
                        __builder2.AddAttribute(102, "type", "button");
                        __builder2.AddAttribute(103, "class", "st-btn st-btn-sm st-btn-outline");
                        // The lambda captures the loop variable d. In C# each foreach iteration
                        // has its own d, so each Edit button opens the record of its own row.
                        __builder2.AddAttribute(104, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => EditDiscount(d)));
                        __builder2.AddMarkupContent(105, "\r\n                                        Edit\r\n                                    ");
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                    __builder2.CloseElement();
                }
                ));
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            // The editor is drawn inline after the page while ShowDiscountEditor is true, as an
            // overlay div followed by the dialog. NewDiscount and EditDiscount set the flag;
            // CloseDiscountEditor and a successful save clear it.
            if (ShowDiscountEditor)
            {
                __builder.AddMarkupContent(106, "<div class=\"st-overlay\"></div>");
                __builder.OpenElement(107, "div");
                __builder.AddAttribute(108, "class", "st-modal discount-editor-modal");
                __builder.AddAttribute(109, "role", "dialog");
                __builder.AddAttribute(110, "aria-modal", "true");
                __builder.OpenElement(111, "div");
                __builder.AddAttribute(112, "class", "st-modal-header");
                __builder.OpenElement(113, "div");
                __builder.OpenElement(114, "h5");
                __builder.AddAttribute(115, "class", "st-modal-title");
                // EditDiscountId picks the title. The same field tells SaveDiscountAsync whether
                // to update an existing record or insert a new one.
                __builder.AddContent(116, EditDiscountId.HasValue ? "Edit Discount" : "New Discount");
                __builder.CloseElement();
                __builder.AddMarkupContent(117, "\r\n                ");
                __builder.AddMarkupContent(118, "<div class=\"st-modal-subtitle\">\r\n                    Create a saved discount that can be used from POS checkout.\r\n                </div>");
                __builder.CloseElement();
                __builder.AddMarkupContent(119, "\r\n\r\n            ");
                __builder.OpenElement(120, "button");
                __builder.AddAttribute(121, "type", "button");
                __builder.AddAttribute(122, "class", "st-modal-close");
                __builder.AddAttribute(123, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseDiscountEditor));
                __builder.AddMarkupContent(124, "✕");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(125, "\n\n        ");
                __builder.OpenElement(126, "div");
                __builder.AddAttribute(127, "class", "st-modal-body");
                // Messages from SaveDiscountAsync appear here, and a null or blank
                // DiscountModalError hides the alert.
                if (!string.IsNullOrWhiteSpace(DiscountModalError))
                {
                    __builder.OpenElement(128, "div");
                    __builder.AddAttribute(129, "class", "st-form-alert mb-3");
                    __builder.AddMarkupContent(130, "<div class=\"st-form-alert-title\">Fix the issue below</div>\n                    ");
                    __builder.OpenElement(131, "div");
                    __builder.AddAttribute(132, "class", "st-form-alert-text");
                    __builder.AddContent(133, DiscountModalError);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.OpenElement(134, "div");
                __builder.AddAttribute(135, "class", "row g-3");
                __builder.OpenElement(136, "div");
                __builder.AddAttribute(137, "class", "col-12");
                __builder.AddMarkupContent(138, "<div class=\"st-label\">Discount Name</div>\n                    ");
                __builder.OpenElement(139, "input");
                __builder.AddAttribute(140, "class", "form-control st-input");
                __builder.AddAttribute(141, "placeholder", "e.g., Spring Sale, Vendor Promo, 10% Off");
                // Two-way binding: value writes DiscountName into the input, and the onchange
                // binder writes the text back once a change is committed rather than on each
                // keystroke. SetUpdatesAttributeName tells the renderer which attribute this event
                // updates, so a re-render does not overwrite what the user typed.
                __builder.AddAttribute(142, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(DiscountName));
                __builder.AddAttribute(143, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => DiscountName = __value, DiscountName));
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(144, "\r\n\n                ");
                __builder.OpenElement(145, "div");
                __builder.AddAttribute(146, "class", "col-md-6");
                __builder.AddMarkupContent(147, "<div class=\"st-label\">Type</div>\n                    ");
                __builder.OpenElement(148, "select");
                __builder.AddAttribute(149, "class", "form-select st-select");
                // The select binds to the DiscountType string. Its option values "percent" and
                // "fixed" are the only strings SaveDiscountAsync accepts, and EditDiscount
                // lower-cases stored types so the matching option is selected.
                __builder.AddAttribute(150, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(DiscountType));
                __builder.AddAttribute(151, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => DiscountType = __value, DiscountType));
                __builder.SetUpdatesAttributeName("value");
                __builder.OpenElement(152, "option");
                __builder.AddAttribute(153, "value", "percent");
                __builder.AddContent(154, "Percent");
                __builder.CloseElement();
                __builder.AddMarkupContent(155, "\n                        ");
                __builder.OpenElement(156, "option");
                __builder.AddAttribute(157, "value", "fixed");
                __builder.AddContent(158, "Fixed Amount");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(159, "\r\n\r\n                ");
                __builder.OpenElement(160, "div");
                __builder.AddAttribute(161, "class", "col-md-6");
                __builder.AddMarkupContent(162, "<div class=\"st-label\">Value</div>\r\n                    ");
                __builder.OpenElement(163, "input");
                __builder.AddAttribute(164, "class", "form-control st-input");
                __builder.AddAttribute(165, "type", "number");
                __builder.AddAttribute(166, "step", "0.01");
                __builder.AddAttribute(167, "min", "0");
                // The value is formatted and parsed with InvariantCulture so the decimal separator
                // is a dot, as a number input expects. The min and step attributes only guide the
                // browser; SaveDiscountAsync enforces a value above 0 and, for percent, at most
                // 100.
                __builder.AddAttribute(168, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(DiscountValue, global::System.Globalization.CultureInfo.InvariantCulture));
                __builder.AddAttribute(169, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => DiscountValue = __value, DiscountValue, global::System.Globalization.CultureInfo.InvariantCulture));
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(170, "\r\n\r\n                ");
                __builder.OpenElement(171, "div");
                __builder.AddAttribute(172, "class", "col-md-6");
                __builder.AddMarkupContent(173, "<div class=\"st-label\">Starts</div>\r\n                    ");
                __builder.OpenElement(174, "input");
                __builder.AddAttribute(175, "class", "form-control st-input");
                __builder.AddAttribute(176, "type", "datetime-local");
                // Start and end bind as nullable DateTime in the yyyy-MM-ddTHH:mm:ss form that
                // datetime-local inputs use. They hold local wall-clock times, converted from UTC
                // only in EditDiscount and back to UTC only in SaveDiscountAsync.
                __builder.AddAttribute(177, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(DiscountStartsLocal, "yyyy-MM-ddTHH:mm:ss", global::System.Globalization.CultureInfo.InvariantCulture));
                __builder.AddAttribute(178, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => DiscountStartsLocal = __value, DiscountStartsLocal, "yyyy-MM-ddTHH:mm:ss", global::System.Globalization.CultureInfo.InvariantCulture));
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(179, "\r\n\r\n                ");
                __builder.OpenElement(180, "div");
                __builder.AddAttribute(181, "class", "col-md-6");
                __builder.AddMarkupContent(182, "<div class=\"st-label\">Ends</div>\r\n                    ");
                __builder.OpenElement(183, "input");
                __builder.AddAttribute(184, "class", "form-control st-input");
                __builder.AddAttribute(185, "type", "datetime-local");
                __builder.AddAttribute(186, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(DiscountEndsLocal, "yyyy-MM-ddTHH:mm:ss", global::System.Globalization.CultureInfo.InvariantCulture));
                __builder.AddAttribute(187, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => DiscountEndsLocal = __value, DiscountEndsLocal, "yyyy-MM-ddTHH:mm:ss", global::System.Globalization.CultureInfo.InvariantCulture));
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(188, "\r\n\r\n                ");
                __builder.OpenElement(189, "div");
                __builder.AddAttribute(190, "class", "col-12");
                __builder.OpenElement(191, "div");
                __builder.AddAttribute(192, "class", "ol-check");
                __builder.OpenElement(193, "input");
                __builder.AddAttribute(194, "id", "discountActive");
                __builder.AddAttribute(195, "type", "checkbox");
                __builder.AddAttribute(196, "class", "form-check-input");
                // The checkbox binds through the checked attribute instead of value.
                __builder.AddAttribute(197, "checked", Microsoft.AspNetCore.Components.BindConverter.FormatValue(DiscountIsActive));
                __builder.AddAttribute(198, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => DiscountIsActive = __value, DiscountIsActive));
                __builder.SetUpdatesAttributeName("checked");
                __builder.CloseElement();
                __builder.AddMarkupContent(199, "\r\n                        ");
                __builder.AddMarkupContent(200, "<label for=\"discountActive\">Active</label>");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(201, "\n\r\n        ");
                __builder.OpenElement(202, "div");
                __builder.AddAttribute(203, "class", "st-modal-footer");
                __builder.OpenElement(204, "button");
                __builder.AddAttribute(205, "type", "button");
                __builder.AddAttribute(206, "class", "st-btn st-btn-outline");
                // Cancel closes the editor without saving. The form fields keep their values until
                // NewDiscount or EditDiscount overwrites them.
                __builder.AddAttribute(207, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseDiscountEditor));
                __builder.AddContent(208, "Cancel");
                __builder.CloseElement();
                __builder.AddMarkupContent(209, "\r\n            ");
                __builder.OpenElement(210, "button");
                __builder.AddAttribute(211, "type", "button");
                __builder.AddAttribute(212, "class", "st-btn st-btn-primary");
                // Save runs SaveDiscountAsync, which closes the editor only after a successful
                // write.
                __builder.AddAttribute(213, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, SaveDiscountAsync));
                __builder.AddContent(214, "Save Discount");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }

        /// <summary>
        /// Shared loading indicator. Each Show call in this component is paired with a Hide in a
        /// finally block.
        /// </summary>
        [Inject] private Services.VendorLoadingState LoadingState { get; set; } = default!;
        [Inject] private PageTitleService TitleService { get; set; } = default!;
        /// <summary>
        /// The factory gives each load and each save its own short-lived context, disposed when
        /// that method ends, instead of one context held for the component's lifetime.
        /// </summary>
        [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
        /// <summary>
        /// UserManager and AuthStateProvider together turn the current authentication state into
        /// the user's WorkspaceId in GetCurrentWorkspaceIdAsync.
        /// </summary>
        [Inject] private UserManager<ApplicationUser> UserManager { get; set; } = default!;
        [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; } = default!;

        /// <summary>
        /// Starts as an empty list, not null, so a render before the first load finishes can read
        /// Count and run the metric queries. LoadAsync replaces the whole list rather than changing
        /// it in place.
        /// </summary>
        private List<DiscountPromotion> Discounts = new();

        /// <summary>
        /// This field and those below are the editor's form state, shared by NewDiscount,
        /// EditDiscount, the bound inputs and SaveDiscountAsync.
        /// </summary>
        private bool ShowDiscountEditor;
        /// <summary>
        /// Null means the editor creates a new record; a value is the Id of the record being
        /// edited.
        /// </summary>
        private int? EditDiscountId;
        private string DiscountName = "";
        /// <summary>
        /// Holds the select's value. Anything other than "percent" or "fixed" is rejected on save.
        /// </summary>
        private string DiscountType = "percent";
        /// <summary>
        /// A percentage for percent discounts or a currency amount for fixed ones.
        /// </summary>
        private decimal DiscountValue;
        private bool DiscountIsActive = true;
        /// <summary>
        /// Local times entered in the editor. Null means no start limit, or no end limit for
        /// DiscountEndsLocal.
        /// </summary>
        private DateTime? DiscountStartsLocal;
        private DateTime? DiscountEndsLocal;
        /// <summary>
        /// Non-blank text shows the editor's alert. It is cleared when the editor opens or closes
        /// and when a save begins.
        /// </summary>
        private string? DiscountModalError;

        /// <summary>
        /// Sets the page title, then loads the list with the loading indicator shown. The finally
        /// block ensures Hide runs even if the load throws.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            TitleService.Set("Discounts");

            LoadingState.Show("Dorderex is preparing your discounts.");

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
        /// Replaces Discounts with the current workspace's records. Rows are read without change
        /// tracking because this list is only displayed; edits are saved through a separate context
        /// in SaveDiscountAsync.
        /// </summary>
        private async Task LoadAsync()
        {
            // await using disposes the context on every path, including the early return for a
            // missing workspace.
            await using var db = await DbFactory.CreateDbContextAsync();
            var workspaceId = await GetCurrentWorkspaceIdAsync();

            // No workspace yields an empty list, which the page shows as "No discounts created
            // yet."
            if (workspaceId == Guid.Empty)
            {
                Discounts = new();
                return;
            }

            // Only rows for the current workspace are read, newest CreatedUtc first. ToListAsync
            // builds a new list object, which takes the place of the previous one.
            Discounts = await db.Set<DiscountPromotion>()
                .AsNoTracking()
                .Where(x => x.WorkspaceId == workspaceId)
                .OrderByDescending(x => x.CreatedUtc)
                .ToListAsync();
        }

        /// <summary>
        /// Returns the signed-in user's WorkspaceId. It returns Guid.Empty when the state is not
        /// authenticated or the user lookup returns null, and both callers treat Guid.Empty as no
        /// workspace.
        /// </summary>
        private async Task<Guid> GetCurrentWorkspaceIdAsync()
        {
            var authState = await AuthStateProvider.GetAuthenticationStateAsync();

            // The null-conditional chain makes a missing principal or identity count as not
            // authenticated.
            if (authState.User?.Identity?.IsAuthenticated != true)
                return Guid.Empty;

            // Maps the claims principal to the stored ApplicationUser.
            var user = await UserManager.GetUserAsync(authState.User);

            return user?.WorkspaceId ?? Guid.Empty;
        }

        private static bool IsPercent(DiscountPromotion d)
        {
            // Case-insensitive, so "Percent" and "PERCENT" also match. Every display helper below
            // branches on this test.
            return string.Equals(d.DiscountType, "percent", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsFixed(DiscountPromotion d)
        {
            // Used only for the Fixed Amount tile. The display helpers treat everything that is
            // not percent as fixed.
            return string.Equals(d.DiscountType, "fixed", StringComparison.OrdinalIgnoreCase);
        }

        private static string FormatDiscountValue(DiscountPromotion d)
        {
            // Percent values print with up to two decimals and no trailing zeros, so 12.50 becomes
            // "12.5%" and 10 becomes "10%". Other types use the current culture's currency format,
            // so 5 becomes "$5.00" under en-US.
            return IsPercent(d)
                ? $"{d.Value:0.##}%"
                : d.Value.ToString("C");
        }

        private static string GetDiscountTypeDisplay(DiscountPromotion d)
        {
            return IsPercent(d) ? "Percent" : "Fixed";
        }

        private static string GetDiscountTypeBadgeClass(DiscountPromotion d)
        {
            return IsPercent(d) ? "discount-badge-percent" : "discount-badge-fixed";
        }

        /// <summary>
        /// Builds the schedule column from the UTC limits, converted to this process's local time
        /// and shown as month abbreviation and day without a year.
        /// </summary>
        private static string GetScheduleDisplay(DiscountPromotion d)
        {
            if (d.StartsUtc == null && d.EndsUtc == null)
                return "Always available";

            // With both limits set, the result is two month-and-day values joined by an en dash.
            if (d.StartsUtc != null && d.EndsUtc != null)
                return $"{d.StartsUtc.Value.ToLocalTime():MMM d} – {d.EndsUtc.Value.ToLocalTime():MMM d}";

            if (d.StartsUtc != null)
                return $"Starts {d.StartsUtc.Value.ToLocalTime():MMM d}";

            // Only the case where EndsUtc alone is set reaches this line, because the three checks
            // above cover every other combination. That is why the null-forgiving operator holds
            // here.
            return $"Ends {d.EndsUtc!.Value.ToLocalTime():MMM d}";
        }

        /// <summary>
        /// Resets every form field to its default and clears EditDiscountId so the save inserts a
        /// new record, then opens the editor.
        /// </summary>
        private void NewDiscount()
        {
            EditDiscountId = null;
            DiscountName = "";
            DiscountType = "percent";
            DiscountValue = 0;
            DiscountIsActive = true;
            DiscountStartsLocal = null;
            DiscountEndsLocal = null;
            DiscountModalError = null;
            ShowDiscountEditor = true;
        }

        /// <summary>
        /// Copies the record's values into the form fields rather than binding to the entity, so
        /// the displayed list is untouched until a save reloads it. Setting EditDiscountId marks
        /// the save as an update.
        /// </summary>
        private void EditDiscount(DiscountPromotion d)
        {
            EditDiscountId = d.Id;
            DiscountName = d.Name;
            // A blank stored type falls back to percent, and any other value is lower-cased so the
            // select can match an option. A stored type other than percent or fixed is kept as it
            // is and will fail the check on save.
            DiscountType = string.IsNullOrWhiteSpace(d.DiscountType)
                ? "percent"
                : d.DiscountType.ToLowerInvariant();
            DiscountValue = d.Value;
            DiscountIsActive = d.IsActive;
            // Stored UTC limits become local wall-clock times for the datetime-local inputs;
            // SaveDiscountAsync converts them back.
            DiscountStartsLocal = d.StartsUtc?.ToLocalTime();
            DiscountEndsLocal = d.EndsUtc?.ToLocalTime();
            DiscountModalError = null;
            ShowDiscountEditor = true;
        }

        /// <summary>
        /// Runs the same load as initialization with its own loading message. The editor's open
        /// state and fields are not touched.
        /// </summary>
        private async Task RefreshDiscounts()
        {
            LoadingState.Show("Refreshing discounts...");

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
        /// Hides the editor and clears its error. The other form fields keep their values.
        /// </summary>
        private void CloseDiscountEditor()
        {
            ShowDiscountEditor = false;
            DiscountModalError = null;
        }

        /// <summary>
        /// Checks the form in order and stops at the first failure, setting DiscountModalError and
        /// leaving the editor open. The order is workspace, name, type, value above 0, percent at
        /// most 100, and end not before start. On success it inserts or updates the record through
        /// a new context, closes the editor and reloads the list.
        /// </summary>
        private async Task SaveDiscountAsync()
        {
            // Clears any earlier message so that only this attempt's result shows.
            DiscountModalError = null;

            // The workspace is resolved again on every save, and the update lookup below is scoped
            // to it.
            var workspaceId = await GetCurrentWorkspaceIdAsync();

            if (workspaceId == Guid.Empty)
            {
                DiscountModalError = "Workspace not found.";
                return;
            }

            // The trimmed name is what gets stored, so leading and trailing spaces are dropped.
            var name = (DiscountName ?? "").Trim();
            if (string.IsNullOrWhiteSpace(name))
            {
                DiscountModalError = "Discount name is required.";
                return;
            }

            // Lower-cased so the stored value is always exactly "percent" or "fixed".
            var type = (DiscountType ?? "").Trim().ToLowerInvariant();
            if (type != "percent" && type != "fixed")
            {
                DiscountModalError = "Choose percent or fixed amount.";
                return;
            }

            // Zero and negative values are rejected for both types, whatever the input's min
            // attribute allowed.
            if (DiscountValue <= 0)
            {
                DiscountModalError = "Discount value must be greater than 0.";
                return;
            }

            // Percent is capped at 100 inclusive, so 100 passes and 100.01 fails. Fixed amounts
            // have no upper limit here.
            if (type == "percent" && DiscountValue > 100)
            {
                DiscountModalError = "Percent discount cannot be more than 100%.";
                return;
            }

            // Checked only when both limits are set. An equal start and end pass, and either limit
            // on its own is accepted.
            if (DiscountStartsLocal.HasValue && DiscountEndsLocal.HasValue &&
                DiscountEndsLocal.Value < DiscountStartsLocal.Value)
            {
                DiscountModalError = "End date cannot be before start date.";
                return;
            }

            // Every check above returns before the context is created and before the loading
            // indicator is shown, so those returns need no cleanup.
            await using var db = await DbFactory.CreateDbContextAsync();

            DiscountPromotion? entity;

            if (EditDiscountId.HasValue)
            {
                // The query is tracked, so SaveChangesAsync detects and writes the property
                // assignments below. Filtering on workspaceId means an Id from another workspace
                // is reported as not found.
                entity = await db.Set<DiscountPromotion>()
                    .FirstOrDefaultAsync(x => x.Id == EditDiscountId.Value && x.WorkspaceId == workspaceId);

                if (entity == null)
                {
                    DiscountModalError = "Discount was not found.";
                    return;
                }
            }
            else
            {
                // A new record gets the workspace and a UTC creation time. CreatedUtc is set only
                // here, so an edit keeps the original value and the record's place in the
                // newest-first list.
                entity = new DiscountPromotion
                {
                    WorkspaceId = workspaceId,
                    CreatedUtc = DateTime.UtcNow
                };

                // The record is added before its properties are set. The insert uses the values
                // present when SaveChangesAsync runs, so the assignments below are included.
                db.Set<DiscountPromotion>().Add(entity);
            }

            // The same assignments serve both the insert and the update.
            entity.Name = name;
            entity.DiscountType = type;
            entity.Value = DiscountValue;
            entity.IsActive = DiscountIsActive;
            // Entered values carry no time zone, and ToUniversalTime treats such a value as this
            // process's local time. This reverses the ToLocalTime in EditDiscount.
            entity.StartsUtc = DiscountStartsLocal?.ToUniversalTime();
            entity.EndsUtc = DiscountEndsLocal?.ToUniversalTime();

            // Shown only after every check has passed, so this Show is always matched by the Hide
            // in finally.
            LoadingState.Show("Saving discount...");

            try
            {
                await db.SaveChangesAsync();

                // The editor closes only after the write succeeds. If SaveChangesAsync throws,
                // this line is skipped and the editor stays open.
                ShowDiscountEditor = false;

                // Reloads through a new context in LoadAsync, so the list shows the saved record
                // as it now stands in the database.
                await LoadAsync();
            }
            finally
            {
                // Hides the indicator whether the save and reload succeed or throw.
                LoadingState.Hide();
            }
        }
    }
}
