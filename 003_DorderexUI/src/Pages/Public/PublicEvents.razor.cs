/*
 * Renders the public events list for the workspace that the request's host name resolves to.
 * OnInitializedAsync resolves the workspace first, then loads at most 40 active, public events
 * ordered by start, keeping only those whose end (or start, when there is no end) falls on or
 * after local midnight today. BuildRenderTree reads the IsLoading, Market and Events fields. It
 * shows a loading card until loading finishes, a not-found card when the resolver returned null,
 * and otherwise a header followed by one card per event. Each card has a date badge, which sits
 * over the image when the event has one, a time range in server local time, and optional location,
 * vendor and description lines.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Dorderex.App.Services;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Layout.Public;

namespace Dorderex.UI.Pages.Public;

[Layout(typeof(PublicMarketLayout))]
[Route("/events")]
[PublicEvents.InteractiveServerRenderMode]
public class PublicEvents : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
    [Inject] private PublicWorkspaceResolver PublicResolver { get; set; } = default!;

    /// <summary>
    /// Starts empty, so a resolved workspace with no query result renders the "No upcoming public
    /// events" card instead of failing.
    /// </summary>
    private List<PublicEvent> Events = [];
    private PublicWorkspaceContext? Market;
    /// <summary>
    /// Starts true so the first render, which can happen before OnInitializedAsync finishes, shows
    /// the loading card rather than the not-found card.
    /// </summary>
    private bool IsLoading = true;

    /// <summary>
    /// Image cards widen the first grid column from 76px to 220px, and below 620px every card
    /// collapses to a single column.
    /// </summary>
    private const string PageStyles = """
        <style>
            .public-events-page {
                max-width: 980px;
                margin-inline: auto;
            }

            .public-events-grid {
                display: grid;
                gap: 1rem;
            }

            .public-event-card {
                display: grid;
                grid-template-columns: 76px minmax(0, 1fr);
                gap: 1rem;
                align-items: start;
            }

            .public-event-card-has-image {
                grid-template-columns: 220px minmax(0, 1fr);
            }

            .public-event-image {
                position: relative;
                min-height: 150px;
                border-radius: 16px;
                overflow: hidden;
                background: #e2e8f0;
            }

            .public-event-image img {
                width: 100%;
                height: 100%;
                min-height: 150px;
                object-fit: cover;
                display: block;
            }

            .public-event-date {
                display: grid;
                place-items: center;
                width: 76px;
                min-height: 76px;
                border-radius: 14px;
                background: #eff6ff;
                border: 1px solid rgba(37,99,235,.16);
                color: #1d4ed8;
                line-height: 1;
            }

            .public-event-date-overlay {
                position: absolute;
                left: .7rem;
                bottom: .7rem;
                background: rgba(255,255,255,.94);
                box-shadow: 0 12px 28px rgba(15,23,42,.16);
            }

            .public-event-date span {
                font-size: .72rem;
                font-weight: 950;
                letter-spacing: .08em;
                text-transform: uppercase;
            }

            .public-event-date strong {
                font-size: 1.65rem;
                font-weight: 950;
            }

            .public-event-copy h2 {
                margin: 0 0 .4rem;
                color: #0f172a;
                font-size: 1.25rem;
                font-weight: 950;
            }

            .public-event-copy .pm-muted {
                margin: .25rem 0 0;
                display: flex;
                gap: .4rem;
                align-items: center;
            }

            .public-event-description {
                margin: .7rem 0 0;
                color: #334155;
                font-weight: 700;
                line-height: 1.6;
                white-space: pre-wrap;
            }

            @media (max-width: 620px) {
                .public-event-card {
                    grid-template-columns: 1fr;
                }

                .public-event-card-has-image {
                    grid-template-columns: 1fr;
                }

                .public-event-date {
                    width: 76px;
                }
            }
        </style>
        """;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, "Events | ");
            // Falls back to "Dorderex" while Market is still null, e.g. during loading the title
            // reads "Events | Dorderex".
            title.AddContent(3, Market?.PublicName ?? "Dorderex");
        }));
        builder.CloseComponent();

        // Loading is checked before Market because Market is also null while the resolver is still
        // running.
        if (IsLoading)
        {
            builder.AddMarkupContent(4, """<div class="pm-card"><p class="pm-muted">Loading events...</p></div>""");
        }
        else if (Market is null)
        {
            builder.AddMarkupContent(5, """<div class="pm-card"><h1 class="pm-section-title">Events not found</h1> <p class="pm-muted">This public site is not connected to a Dorderex workspace yet.</p></div>""");
        }
        else
        {
            builder.OpenElement(6, "section");
            builder.AddAttribute(7, "class", "pm-section public-events-page");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "pm-section-head");
            builder.OpenElement(10, "div");
            builder.AddMarkupContent(11, """<span class="pm-badge">Events</span> """);
            builder.OpenElement(12, "h1");
            builder.AddAttribute(13, "class", "pm-section-title");
            builder.AddContent(14, Market.PublicName);
            builder.AddContent(15, " events");
            builder.CloseElement();
            builder.AddMarkupContent(16, " ");
            builder.OpenElement(17, "p");
            builder.AddAttribute(18, "class", "pm-muted");
            builder.AddContent(19, "Upcoming public events from this ");
            builder.AddContent(20, Market.IsOwnerStoreMode ? "store" : "market");
            builder.AddContent(21, " and its vendors.");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Also true when the resolved workspace has no WorkspaceId, because OnInitializedAsync
            // then returns without querying.
            if (Events.Count == 0)
            {
                builder.AddMarkupContent(22, """<div class="pm-card"><p class="pm-muted mb-0">No upcoming public events are listed yet.</p></div>""");
            }
            else
            {
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "public-events-grid");
                foreach (var item in Events)
                {
                    // A whitespace-only URL counts as no image, so the date badge is rendered
                    // standalone.
                    var hasImage = !string.IsNullOrWhiteSpace(item.ImageUrl);

                    builder.OpenElement(25, "article");
                    builder.AddAttribute(26, "class", "pm-card public-event-card " + (hasImage ? "public-event-card-has-image" : ""));

                    if (hasImage)
                    {
                        builder.OpenElement(27, "div");
                        builder.AddAttribute(28, "class", "public-event-image");
                        builder.OpenElement(29, "img");
                        builder.AddAttribute(30, "src", item.ImageUrl);
                        builder.AddAttribute(31, "alt", item.Title);
                        builder.CloseElement();
                        // The region gives RenderEventDate's own sequence numbers, which restart
                        // at 0, a separate scope so they cannot clash with this method's numbers;
                        // regions 32 and 33 keep the overlay and standalone placements distinct.
                        builder.OpenRegion(32);
                        RenderEventDate(builder, item, "public-event-date public-event-date-overlay");
                        builder.CloseRegion();
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenRegion(33);
                        RenderEventDate(builder, item, "public-event-date");
                        builder.CloseRegion();
                    }

                    builder.OpenElement(34, "div");
                    builder.AddAttribute(35, "class", "public-event-copy");
                    builder.OpenElement(36, "h2");
                    builder.AddContent(37, item.Title);
                    builder.CloseElement();
                    builder.OpenElement(38, "p");
                    builder.AddAttribute(39, "class", "pm-muted");
                    builder.AddContent(40, FormatEventTime(item));
                    builder.CloseElement();

                    if (!string.IsNullOrWhiteSpace(item.LocationText))
                    {
                        builder.OpenElement(41, "p");
                        builder.AddAttribute(42, "class", "pm-muted");
                        builder.AddMarkupContent(43, """<i class="bi bi-geo-alt"></i> """);
                        builder.AddContent(44, item.LocationText);
                        builder.CloseElement();
                    }

                    // Vendor is null when the included navigation has no row; the null-conditional
                    // check means the access below only runs with a non-empty name.
                    if (!string.IsNullOrWhiteSpace(item.Vendor?.DisplayName))
                    {
                        builder.OpenElement(45, "p");
                        builder.AddAttribute(46, "class", "pm-muted");
                        builder.AddMarkupContent(47, """<i class="bi bi-shop-window"></i> """);
                        builder.AddContent(48, item.Vendor.DisplayName);
                        builder.CloseElement();
                    }

                    if (!string.IsNullOrWhiteSpace(item.Description))
                    {
                        builder.OpenElement(49, "p");
                        builder.AddAttribute(50, "class", "public-event-description");
                        builder.AddContent(51, item.Description);
                        builder.CloseElement();
                    }

                    // Closes the public-event-copy div; the next line closes the article.
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // Emitted outside every branch so the styles are present in the loading and not-found
        // states as well.
        builder.AddMarkupContent(52, PageStyles);
    }

    /// <summary>
    /// Draws a month abbreviation above the day number; its sequence numbers are only valid because
    /// each caller wraps the call in a region.
    /// </summary>
    private static void RenderEventDate(RenderTreeBuilder builder, PublicEvent item, string cssClass)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", cssClass);
        builder.OpenElement(2, "span");
        builder.AddContent(3, EventMonth(item));
        builder.CloseElement();
        builder.AddMarkupContent(4, " ");
        builder.OpenElement(5, "strong");
        builder.AddContent(6, EventDay(item));
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        try
        {
            // Only the host part of the current absolute URI selects the workspace; a null result
            // leaves Market null and the not-found card is shown.
            Market = await PublicResolver.ResolveAsync(Nav.ToAbsoluteUri(Nav.Uri).Host);
            // A context without a WorkspaceId keeps Market non-null, so the header still renders,
            // just with an empty list.
            if (Market?.WorkspaceId is null)
                return;

            // Local midnight today converted to UTC; e.g. on a server at UTC+2 this is 22:00 UTC
            // on the previous day, so events that ended earlier today still appear.
            var visibleFromUtc = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Local).ToUniversalTime();
            // The context is disposed when the try block exits, after the list has been
            // materialized.
            await using var db = await DbFactory.CreateDbContextAsync();
            // Events without an end time are compared by their start, so a past single-point event
            // drops out once its start is before today's local midnight.
            Events = await db.PublicEvents
                .AsNoTracking()
                .Include(x => x.Vendor)
                .Where(x => x.WorkspaceId == Market.WorkspaceId.Value
                            && x.IsActive
                            && x.IsPublic
                            && (x.EndsUtc ?? x.StartsUtc) >= visibleFromUtc)
                .OrderBy(x => x.StartsUtc)
                .Take(40)
                .ToListAsync();
        }
        finally
        {
            // Clears loading even when resolution or the query throws; the exception still
            // propagates after this runs.
            IsLoading = false;
        }
    }

    /// <summary>
    /// With no end it shows the start only; when start and end share a local day the end shows time
    /// only, e.g. a 9:00 AM to 5:00 PM event ends in "- 5:00 PM", and otherwise both sides show
    /// month, day and time.
    /// </summary>
    private static string FormatEventTime(PublicEvent item)
    {
        var starts = item.StartsUtc.ToLocalTime();
        if (!item.EndsUtc.HasValue)
            return starts.ToString("MMM d, h:mm tt");

        var ends = item.EndsUtc.Value.ToLocalTime();
        // Dates are compared after local conversion, so the short form depends on the server's
        // time zone, not on UTC days.
        return starts.Date == ends.Date
            ? $"{starts:MMM d, h:mm tt} - {ends:h:mm tt}"
            : $"{starts:MMM d, h:mm tt} - {ends:MMM d, h:mm tt}";
    }

    /// <summary>
    /// Month abbreviation follows the current culture and is upper-cased for the badge.
    /// </summary>
    private static string EventMonth(PublicEvent item) =>
        item.StartsUtc.ToLocalTime().ToString("MMM").ToUpperInvariant();

    /// <summary>
    /// Day of month without a leading zero, in local time like the month.
    /// </summary>
    private static string EventDay(PublicEvent item) =>
        item.StartsUtc.ToLocalTime().Day.ToString();

    private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }
}
