/*
 * Shows an interactive server-rendered page of public contact messages for the signed-in user's
 * workspace, grouped by a status of New, Reviewed or Archived. On first load, OnInitializedAsync
 * resolves the user's workspace and then reads that workspace's messages into a list.
 * BuildRenderTree draws three summary buttons, a header for the selected status and one card per
 * matching message. Clicking a summary button changes only the filter. Clicking a card action
 * writes the new status, reloads the list and switches the filter to that status. The fields
 * workspaceId, messages, selectedStatus and isLoading are shared by all methods. workspaceId must
 * be set before any load or update can do anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Layout.Owner;
using Dorderex.UI.Services;

namespace Dorderex.UI.Pages.Owner.VendorManagement
{
    /// <summary>
    /// Authorize lets only authenticated users reach the page. The render mode attribute uses the
    /// nested InteractiveServerModeAttribute declared at the end of the class.
    /// </summary>
    [Authorize]
    [Layout(typeof(OwnerPortalLayout))]
    [Route("/owner/contact-messages")]
    [PublicContactMessages.InteractiveServerMode]
    public class PublicContactMessages : ComponentBase
    {
        /// <summary>
        /// The page's CSS is kept as raw markup and appended once at the end of the render tree.
        /// The class names here must match the literal class strings the builder code writes.
        /// </summary>
        private const string StyleMarkup = @"<style>
    .db-shell {
        width: 100%;
        max-width: 1475px;
        margin: 0 auto;
    }

    .pg-hero {
        padding: 4px 0 2px;
        margin-bottom: 14px;
    }

    .pg-hero-row {
        display: flex;
        align-items: flex-start;
        justify-content: space-between;
        gap: 16px;
        flex-wrap: wrap;
    }

    .pg-hero-left {
        display: flex;
        flex-direction: column;
        gap: 6px;
        max-width: 760px;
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
        align-items: center;
        gap: 10px;
        flex-wrap: wrap;
    }

    .vm-back-link {
        display: inline-flex;
        align-items: center;
        gap: .4rem;
        text-decoration: none;
        color: rgba(234,242,255,.60);
        font-size: .88rem;
        font-weight: 800;
        transition: color .15s ease, transform .15s ease;
    }

        .vm-back-link i {
            font-size: .85rem;
            opacity: .75;
            transition: transform .15s ease;
        }

        .vm-back-link:hover {
            color: #fff;
        }

            .vm-back-link:hover i {
                transform: translateX(-2px);
                opacity: 1;
            }

    .as-summary {
        display: grid;
        grid-template-columns: repeat(3, 1fr);
        gap: 10px;
        margin-bottom: 14px;
    }

    .as-summary-card {
        border-radius: 16px;
        background: rgba(255,255,255,0.05);
        border: 1px solid rgba(255,255,255,0.12);
        padding: 12px;
        box-shadow: none;
    }

    .as-summary-label {
        font-size: .75rem;
        font-weight: 900;
        color: rgba(234,242,255,.60);
        text-transform: uppercase;
        letter-spacing: .03em;
    }

    .as-summary-value {
        font-size: 1.2rem;
        font-weight: 950;
        color: #fff;
        line-height: 1.15;
    }

    .cm-summary-button {
        text-align: left;
        cursor: pointer;
        appearance: none;
        width: 100%;
    }

        .cm-summary-button.active {
            border-color: rgba(56,189,248,.38);
            background: rgba(56,189,248,.12);
        }

    .cm-content-head {
        display: flex;
        justify-content: space-between;
        align-items: center;
        gap: 12px;
        flex-wrap: wrap;
        margin-bottom: 12px;
        padding: 0 2px;
    }

        .cm-content-head h2 {
            margin: 0;
            color: #fff;
            font-size: 1.2rem;
            font-weight: 950;
        }

    .cm-eyebrow {
        color: rgba(125,211,252,.92);
        font-size: .74rem;
        font-weight: 950;
        letter-spacing: .08em;
        text-transform: uppercase;
        margin-bottom: 2px;
    }

    .cm-count-pill {
        display: inline-flex;
        align-items: center;
        border-radius: 999px;
        padding: .42rem .72rem;
        background: rgba(255,255,255,.05);
        border: 1px solid rgba(255,255,255,.10);
        color: rgba(234,242,255,.84);
        font-size: .8rem;
        font-weight: 900;
    }

    .cm-list {
        display: grid;
        gap: 12px;
    }

  

    .cm-card-head {
        display: flex;
        justify-content: space-between;
        align-items: flex-start;
        gap: 14px;
        margin-bottom: 14px;
    }

    .cm-card-title-area {
        min-width: 0;
    }

    .cm-card-head h3 {
        margin: .45rem 0 .3rem;
        color: #fff;
        font-size: 1.05rem;
        font-weight: 900;
        line-height: 1.25;
    }

    .cm-meta {
        display: flex;
        flex-wrap: wrap;
        gap: .8rem;
        color: rgba(234,242,255,.65);
        font-weight: 800;
        font-size: .88rem;
    }

        .cm-meta span {
            display: inline-flex;
            align-items: center;
            gap: .4rem;
        }

    .cm-status {
        display: inline-flex;
        align-items: center;
        border-radius: 999px;
        padding: .36rem .62rem;
        font-size: .74rem;
        font-weight: 950;
        letter-spacing: .04em;
        text-transform: uppercase;
        border: 1px solid transparent;
    }

    .cm-status-new {
        color: #dbeafe;
        background: rgba(37,99,235,.18);
        border-color: rgba(96,165,250,.26);
    }

    .cm-status-reviewed {
        color: #d1fae5;
        background: rgba(16,185,129,.16);
        border-color: rgba(110,231,183,.24);
    }

    .cm-status-archived {
        color: #e2e8f0;
        background: rgba(148,163,184,.14);
        border-color: rgba(203,213,225,.18);
    }

    .cm-email-pill {
        display: inline-flex;
        align-items: center;
        gap: .42rem;
        border-radius: 999px;
        padding: .52rem .75rem;
        color: rgba(224,242,254,.96);
        background: rgba(56,189,248,.10);
        border: 1px solid rgba(56,189,248,.20);
        text-decoration: none;
        font-weight: 900;
        white-space: nowrap;
    }

        .cm-email-pill:hover {
            color: #fff;
            background: rgba(56,189,248,.16);
            border-color: rgba(56,189,248,.32);
        }

    .cm-details {
        display: grid;
        grid-template-columns: repeat(2, minmax(0, 1fr));
        gap: .75rem;
        margin-bottom: .75rem;
    }

    .cm-panel {
        border-radius: 16px;
        background: transparent;
        border: none;
        padding: 0;
        box-shadow: none;
    }

    .cm-message-card {
        border-radius: 16px;
        background: rgba(255,255,255,0.05);
        border: 1px solid rgba(255,255,255,0.12);
        padding: 14px;
        box-shadow: none;
    }

    .cm-details div,
    .cm-block {
        border-radius: 14px;
        background: rgba(255,255,255,0.03);
        border: 1px solid rgba(255,255,255,0.08);
        padding: .85rem;
        box-shadow: none;
    }

            .cm-details span,
            .cm-block span {
                display: block;
                color: rgba(234,242,255,.60);
                font-weight: 900;
                font-size: .72rem;
                text-transform: uppercase;
                letter-spacing: .055em;
                margin-bottom: .25rem;
            }

        .cm-details strong {
            color: rgba(248,250,252,.96);
            font-weight: 900;
            word-break: break-word;
        }

    .cm-block p {
        margin: 0;
        color: rgba(226,232,240,.88);
        font-weight: 720;
        line-height: 1.58;
        white-space: pre-wrap;
    }

    .cm-actions {
        display: flex;
        flex-wrap: wrap;
        gap: .55rem;
        justify-content: flex-end;
        margin-top: .9rem;
        padding-top: .9rem;
        border-top: 1px solid rgba(255,255,255,.08);
    }

    .cm-empty {
        border-radius: 16px;
        border: 1px solid rgba(255,255,255,0.12);
        background: rgba(255,255,255,0.04);
        padding: 18px;
        box-shadow: none;
    }

    .cm-empty-title {
        color: #fff;
        font-weight: 900;
        margin-bottom: 4px;
    }

    .cm-empty-sub {
        color: rgba(234,242,255,.70);
        font-weight: 760;
        line-height: 1.45;
    }

    @media (max-width: 980px) {
        .as-summary {
            grid-template-columns: repeat(2, 1fr);
        }
    }

    @media (max-width: 900px) {
        .cm-card-head {
            flex-direction: column;
        }

        .cm-email-pill {
            width: fit-content;
        }
    }

    @media (max-width: 700px) {
        .cm-details {
            grid-template-columns: 1fr;
        }

        .cm-actions {
            justify-content: stretch;
        }

            .cm-actions .st-btn {
                flex: 1 1 100%;
                justify-content: center;
            }
    }

    @media (max-width: 560px) {
        .as-summary {
            grid-template-columns: 1fr;
        }
    }
</style>";

        /// <summary>
        /// Starts true so the first render shows the loading placeholder and a disabled Refresh
        /// button until LoadMessages finishes or finds no workspace.
        /// </summary>
        private bool isLoading = true;
        /// <summary>
        /// Compared with each message's Status by exact, case-sensitive string equality. It drives
        /// the filter, the highlighted summary card and the heading text.
        /// </summary>
        private string selectedStatus = "New";
        /// <summary>
        /// Stays null when no user record is found for the current principal. LoadMessages and
        /// UpdateStatus both return early in that case.
        /// </summary>
        private Guid? workspaceId;
        /// <summary>
        /// Holds every message of the workspace in all statuses, newest first. Both the summary
        /// counts and the filtered list are computed from it on each render.
        /// </summary>
        private List<PublicContactMessage> messages = new();

        [Inject]
        private PageTitleService TitleService { get; set; } = default!;

        /// <summary>
        /// Each load or update creates its own short-lived context instead of holding one for the
        /// component's lifetime.
        /// </summary>
        [Inject]
        private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;

        [Inject]
        private UserManager<ApplicationUser> UserManager { get; set; } = default!;

        [Inject]
        private AuthenticationStateProvider AuthStateProvider { get; set; } = default!;

        /// <summary>
        /// Every async operation brackets its work with Show and Hide, and Hide sits in a finally
        /// block, so the overlay is cleared even when the work throws.
        /// </summary>
        [Inject]
        private VendorLoadingState LoadingState { get; set; } = default!;

        /// <summary>
        /// Re-evaluated on each enumeration, so it always reflects the current messages and
        /// selectedStatus. A render enumerates it several times: twice for Count, once for Any,
        /// once for the loop.
        /// </summary>
        private IEnumerable<PublicContactMessage> FilteredMessages =>
            messages.Where(x => x.Status == selectedStatus);

        /// <summary>
        /// Builds the page by hand with fixed literal sequence numbers so the renderer can match
        /// elements between renders. Any new element needs its own unused number at this level.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Contact Messages | Dorderex")));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "db-shell owner-contact-messages-page");

            builder.OpenElement(5, "section");
            builder.AddAttribute(6, "class", "pg-hero");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "pg-hero-row");
            builder.AddMarkupContent(9,
                "<div class=\"pg-hero-left\"><a class=\"vm-back-link\" href=\"/owner/vendors\"><i class=\"bi bi-arrow-left\"></i> " +
                "<span>Back to Vendor Management</span></a> " +
                "<p class=\"pg-sub\">Review messages submitted from your public contact page and keep track of new, " +
                "reviewed, and archived inquiries.</p></div>");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "pg-hero-actions");
            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "class", "st-btn st-btn-outline");
            // Wired to RefreshMessages, and disabled while isLoading is true, so a click is not
            // accepted while a load is in flight.
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RefreshMessages));
            builder.AddAttribute(15, "disabled", isLoading);
            builder.AddMarkupContent(16, "<i class=\"bi bi-arrow-clockwise me-2\"></i> ");
            builder.AddContent(17, isLoading ? "Refreshing..." : "Refresh");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "as-summary");
            // The three statuses are fixed here. Each card gets its own outer sequence number, and
            // RenderSummaryCard opens a region, so the numbers inside restart at zero.
            RenderSummaryCard(builder, 20, "New");
            RenderSummaryCard(builder, 21, "Reviewed");
            RenderSummaryCard(builder, 22, "Archived");
            builder.CloseElement();

            builder.OpenElement(23, "section");
            builder.AddAttribute(24, "class", "cm-panel");

            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "cm-content-head");
            builder.OpenElement(27, "div");
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "cm-eyebrow");
            // Both the eyebrow and the heading echo the raw status string. Selecting "Reviewed"
            // gives the heading "Reviewed messages".
            builder.AddContent(30, selectedStatus);
            builder.CloseElement();
            builder.OpenElement(31, "h2");
            builder.AddContent(32, selectedStatus);
            builder.AddContent(33, " messages");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "cm-count-pill");
            // The count and its noun come from the same filter. A count of 1 renders "1 message",
            // while 0 or 3 render "0 messages" or "3 messages".
            builder.AddContent(36, FilteredMessages.Count());
            builder.AddMarkupContent(37, " ");
            builder.AddContent(38, FilteredMessages.Count() == 1 ? "message" : "messages");
            builder.CloseElement();
            builder.CloseElement();

            // The loading placeholder takes priority over the data. The empty notice shows only
            // after loading ends with no message matching the selected status.
            if (isLoading)
            {
                builder.AddMarkupContent(39,
                    "<div class=\"cm-empty\"><div class=\"cm-empty-title\">Loading messages...</div> " +
                    "<div class=\"cm-empty-sub\">Checking for the latest contact messages.</div></div>");
            }
            else if (!FilteredMessages.Any())
            {
                builder.AddMarkupContent(40,
                    "<div class=\"cm-empty\"><div class=\"cm-empty-title\">No messages found</div> " +
                    "<div class=\"cm-empty-sub\">No contact messages match this status.</div></div>");
            }
            else
            {
                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "cm-list");
                // Every card reuses sequence 43, which works because RenderMessageCard wraps each
                // card in its own region. Cards are matched between renders by their position in
                // the list.
                foreach (var msg in FilteredMessages)
                {
                    RenderMessageCard(builder, 43, msg);
                }
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            // The style block is added after the page's outer div closes, as a sibling of it.
            builder.AddMarkupContent(44, StyleMarkup);
        }

        /// <summary>
        /// Renders one clickable count card. The count comes from the full messages list, not the
        /// filtered one. For statuses New, New and Reviewed, the cards show New 2, Reviewed 1 and
        /// Archived 0.
        /// </summary>
        private void RenderSummaryCard(RenderTreeBuilder builder, int sequence, string status)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            // Adds "active" only to the card whose status equals selectedStatus, which gives it
            // the highlighted border and background.
            builder.AddAttribute(2, "class", "as-summary-card cm-summary-button " + (selectedStatus == status ? "active" : ""));
            // The lambda captures this call's status argument, so each card switches the filter to
            // its own status.
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetStatus(status)));
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "as-summary-label");
            builder.AddContent(6, status);
            builder.CloseElement();
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "as-summary-value");
            builder.AddContent(9, GetStatusCount(status));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders one message as an article with a head (status pill, subject, sender, time, reply
        /// link), details, body and actions. A region keeps the inner sequence numbers local.
        /// </summary>
        private void RenderMessageCard(RenderTreeBuilder builder, int sequence, PublicContactMessage msg)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "article");
            builder.AddAttribute(1, "class", "cm-message-card");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "cm-card-head");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "cm-card-title-area");
            builder.OpenElement(6, "span");
            // A status of Reviewed or Archived gets its own style. Any other value, including New
            // or an unknown string, gets the New style.
            builder.AddAttribute(7, "class", "cm-status " + GetStatusClass(msg.Status));
            builder.AddContent(8, msg.Status);
            builder.CloseElement();
            builder.OpenElement(9, "h3");
            builder.AddContent(10, msg.Subject);
            builder.CloseElement();
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "cm-meta");
            builder.OpenElement(13, "span");
            builder.AddMarkupContent(14, "<i class=\"bi bi-person\"></i> ");
            builder.AddContent(15, msg.Name);
            builder.CloseElement();
            builder.OpenElement(16, "span");
            builder.AddMarkupContent(17, "<i class=\"bi bi-calendar3\"></i> ");
            // CreatedUtc is converted with ToLocalTime. Because the component runs on the server,
            // this uses the server's time zone, then formats as abbreviated month, unpadded day,
            // year and a 12-hour time with AM/PM.
            builder.AddContent(18, msg.CreatedUtc.ToLocalTime().ToString("MMM d, yyyy h:mm tt"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(19, "a");
            builder.AddAttribute(20, "class", "cm-email-pill");
            // The header pill and the footer button both link to a mailto address built from the
            // message's Email.
            builder.AddAttribute(21, "href", "mailto:" + msg.Email);
            builder.AddMarkupContent(22, "<i class=\"bi bi-reply\"></i> Reply ");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "cm-details");
            builder.OpenElement(25, "div");
            builder.AddMarkupContent(26, "<span>Email</span> ");
            builder.OpenElement(27, "strong");
            builder.AddContent(28, msg.Email);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(29, "div");
            builder.AddMarkupContent(30, "<span>Phone</span> ");
            builder.OpenElement(31, "strong");
            // Only a null phone shows "Not provided". An empty string renders as a blank value.
            builder.AddContent(32, msg.Phone ?? "Not provided");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "cm-block");
            builder.AddMarkupContent(35, "<span>Message</span> ");
            builder.OpenElement(36, "p");
            builder.AddContent(37, msg.Message);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "cm-actions");
            // Actions depend on status. New shows Mark reviewed and Archive, Reviewed shows only
            // Archive, and Archived shows neither. The reply link is always present.
            if (msg.Status == "New")
            {
                builder.OpenElement(40, "button");
                builder.AddAttribute(41, "class", "st-btn st-btn-primary");
                // The lambda captures this message's Id, so the click updates that row even if the
                // list changes before the handler runs.
                builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UpdateStatus(msg.Id, "Reviewed")));
                builder.AddMarkupContent(43, "<i class=\"bi bi-check2 me-2\"></i> Mark reviewed ");
                builder.CloseElement();
            }

            if (msg.Status != "Archived")
            {
                builder.OpenElement(44, "button");
                builder.AddAttribute(45, "class", "st-btn st-btn-outline");
                builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UpdateStatus(msg.Id, "Archived")));
                builder.AddMarkupContent(47, "<i class=\"bi bi-archive me-2\"></i> Archive ");
                builder.CloseElement();
            }

            builder.OpenElement(48, "a");
            builder.AddAttribute(49, "class", "st-btn st-btn-outline");
            builder.AddAttribute(50, "href", "mailto:" + msg.Email);
            builder.AddMarkupContent(51, "<i class=\"bi bi-envelope me-2\"></i> Reply by email ");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The workspace must be resolved before LoadMessages, because LoadMessages returns early
        /// while workspaceId is null. The title is set and the overlay shown before any awaiting.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            TitleService.Set("Contact Messages");
            LoadingState.Show("Dorderex is preparing your contact messages.");

            try
            {
                await LoadWorkspaceAsync();
                await LoadMessages();
            }
            finally
            {
                LoadingState.Hide();
            }
        }

        /// <summary>
        /// Reads the current principal from the authentication state and looks up its user record.
        /// If no user is found, workspaceId is set to null.
        /// </summary>
        private async Task LoadWorkspaceAsync()
        {
            var authState = await AuthStateProvider.GetAuthenticationStateAsync();
            var user = await UserManager.GetUserAsync(authState.User);
            workspaceId = user?.WorkspaceId;
        }

        /// <summary>
        /// Reloads the list under its own loading message without re-resolving the workspace. It
        /// relies on the workspaceId captured at initialization.
        /// </summary>
        private async Task RefreshMessages()
        {
            LoadingState.Show("Refreshing contact messages.");

            try
            {
                await LoadMessages();
            }
            finally
            {
                LoadingState.Hide();
            }
        }

        /// <summary>
        /// Replaces messages with a fresh read from the database. With no workspace, it only clears
        /// isLoading, so the list keeps its current contents and the page shows the empty state.
        /// </summary>
        private async Task LoadMessages()
        {
            if (workspaceId is null)
            {
                isLoading = false;
                return;
            }

            isLoading = true;

            await using var db = await DbFactory.CreateDbContextAsync();

            // The read is untracked because the entities are only displayed. Updates re-fetch a
            // tracked copy in their own context. Rows are limited to the workspace and sorted
            // newest first.
            messages = await db.PublicContactMessages
                .AsNoTracking()
                .Where(x => x.WorkspaceId == workspaceId.Value)
                .OrderByDescending(x => x.CreatedUtc)
                .ToListAsync();

            isLoading = false;
        }

        /// <summary>
        /// Changes only the filter, with no database call. Blazor re-renders after the click
        /// handler, so the list and active card update from data already in memory.
        /// </summary>
        private void SetStatus(string status)
        {
            selectedStatus = status;
        }

        /// <summary>
        /// Counts exact status matches over all loaded messages. A message whose status is none of
        /// the three names is counted by no card.
        /// </summary>
        private int GetStatusCount(string status)
        {
            return messages.Count(x => x.Status == status);
        }

        /// <summary>
        /// Changes one message's status and shows it under its new status. The lookup matches both
        /// the id and the current workspace, so a message from another workspace is not found. When
        /// nothing matches, nothing is saved and the filter stays as it was.
        /// </summary>
        private async Task UpdateStatus(int id, string status)
        {
            if (workspaceId is null)
                return;

            LoadingState.Show("Updating contact message...");

            try
            {
                await using var db = await DbFactory.CreateDbContextAsync();

                var entity = await db.PublicContactMessages
                    .FirstOrDefaultAsync(x => x.Id == id && x.WorkspaceId == workspaceId.Value);

                if (entity is not null)
                {
                    entity.Status = status;
                    // Stamps the change time in UTC, matching the UTC convention of CreatedUtc.
                    entity.UpdatedUtc = DateTime.UtcNow;
                    await db.SaveChangesAsync();
                    // Reloading after the save means the counts and list come from the database,
                    // not from a local edit. Marking a New message reviewed lowers the New count
                    // by one and raises Reviewed by one.
                    await LoadMessages();
                    // Switching the filter to the new status keeps the message just changed in
                    // view instead of letting it vanish from the current list.
                    selectedStatus = status;
                }
            }
            finally
            {
                LoadingState.Hide();
            }
        }

        /// <summary>
        /// Maps a status to its pill CSS class. Any status other than Reviewed or Archived falls
        /// through to the New class.
        /// </summary>
        private static string GetStatusClass(string status)
        {
            return status switch
            {
                "Reviewed" => "cm-status-reviewed",
                "Archived" => "cm-status-archived",
                _ => "cm-status-new"
            };
        }

        /// <summary>
        /// Lets the page declare its render mode as an attribute on the class. Interactive server
        /// rendering is what lets the onclick handlers run over the live connection.
        /// </summary>
        private sealed class InteractiveServerModeAttribute : RenderModeAttribute
        {
            public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
        }
    }
}
