/*
 * Builds a sticky settings sidebar by writing the Blazor render tree by hand. It renders a card
 * div with a title and NavLinks grouped under section headings, then appends an inline style block
 * after the card. Every link goes through AddNavLink, which wraps a NavLink component around a
 * label fragment. Most labels come from IconLabel; the Public Site link uses an inline lambda. The
 * Local section, with hardware and backup links, appears only when the injected app mode reports
 * local operation.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

using Dorderex.Core.AppMode;

namespace Dorderex.UI.Components.Shared
{
    public class SettingsNav : ComponentBase
    {
        /// <summary>
        /// Emitted as raw markup on every render. The .active rule styles the class that NavLink
        /// adds when its href matches the current URL.
        /// </summary>
        private const string Styles = @"<style>
    .settings-nav {
        position: sticky;
        top: 84px;
    }

    .sn-section {
        margin-top: 10px;
        padding: 8px 10px 6px 10px;
        font-size: .85rem;
        font-weight: 900;
        letter-spacing: .02em;
        color: rgba(234,242,255,0.70);
        border-top: 1px solid rgba(255,255,255,0.08);
    }

    .sn-link {
        display: flex;
        align-items: center;
        gap: 6px;
        padding: 10px 10px;
        border-radius: 12px;
        text-decoration: none;
        color: rgba(234,242,255,0.88);
        font-weight: 850;
    }

        .sn-link:hover {
            background: rgba(255,255,255,0.06);
            color: rgba(234,242,255,0.95);
        }

        .sn-link.active {
            background: rgba(56,189,248,0.10);
            border: 1px solid rgba(56,189,248,0.22);
            color: rgba(234,242,255,0.98);
        }

    .sn-plan-badge {
        display: inline-flex;
        align-items: center;
        justify-content: center;
        padding: 3px 7px;
        border-radius: 999px;
        font-size: .68rem;
        font-weight: 950;
        letter-spacing: .02em;
        color: #fdecc8;
        background: rgba(245,158,11,.10);
        border: 1px solid rgba(245,158,11,.22);
        white-space: nowrap;
    }
</style>";

        /// <summary>
        /// Read during rendering to decide whether the Local section is shown. The default!
        /// initializer only silences nullable warnings, since injection assigns the value before
        /// rendering.
        /// </summary>
        [Inject]
        private IAppMode AppMode { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "st-card p-2 settings-nav");
            builder.AddMarkupContent(2, "<div class=\"px-2 pt-2 pb-1\" style=\"font-weight:950;\">Settings</div>\r\n\r\n    ");

            // Match All keeps Overview active only on exactly /settings. Under NavLink's default
            // prefix match it would also light up on every /settings/... page.
            AddNavLink(builder, 3, "/settings", IconLabel("bi-grid-1x2", "Overview"), NavLinkMatch.All);

            builder.AddMarkupContent(9, "\r\n\r\n    ");
            builder.AddMarkupContent(10, "<div class=\"sn-section\">Workspace</div>\r\n\r\n    ");

            AddNavLink(builder, 11, "/settings/store", IconLabel("bi-shop", "Store"));
            builder.AddMarkupContent(16, "\r\n\r\n    ");
            AddNavLink(builder, 17, "/settings/taxes", IconLabel("bi-percent", "Taxes"));
            builder.AddMarkupContent(22, "\r\n\r\n    ");
            AddNavLink(builder, 23, "/settings/receipts", IconLabel("bi-receipt", "Receipts"));
            builder.AddMarkupContent(28, "\r\n\r\n    ");
            // Uses a custom fragment so a badge can sit beside the label. ms-auto pushes the badge
            // to the right edge of the flex link.
            AddNavLink(builder, 29, "/owner/settings/public-site", content =>
            {
                content.AddMarkupContent(0, "<i class=\"bi bi-globe2 me-2\"></i>\r\n        ");
                content.AddMarkupContent(1, "<span>Public Site</span>\r\n        ");
                content.AddMarkupContent(2, "<span class=\"sn-plan-badge ms-auto\">Marketplace</span>");
            });

            builder.AddMarkupContent(36, "\r\n\r\n    ");
            builder.AddMarkupContent(37, "<div class=\"sn-section\">Security</div>\r\n\r\n    ");

            AddNavLink(builder, 38, "/settings/users", IconLabel("bi-people", "Users"));
            builder.AddMarkupContent(43, "\r\n\r\n    ");
            AddNavLink(builder, 44, "/settings/roles", IconLabel("bi-shield-lock", "Roles"));

            // The sequence numbers inside this branch are fixed literals whether or not it runs.
            // This keeps frame positions stable for diffing when the mode differs.
            if (AppMode.IsLocal)
            {
                builder.AddMarkupContent(49, "<div class=\"sn-section\">Local</div>");
                AddNavLink(builder, 50, "/settings/hardware", IconLabel("bi-usb-symbol", "Hardware"));
                AddNavLink(builder, 55, "/settings/backups", IconLabel("bi-hdd", "Backups"));
            }

            // The style markup is added after this close, so it is a sibling of the card rather
            // than inside it.
            builder.CloseElement();
            builder.AddMarkupContent(60, "\r\n\r\n");
            builder.AddMarkupContent(61, Styles);
        }

        private static RenderFragment IconLabel(string icon, string label)
        {
            // Sequence numbering restarts at 0 here because each fragment has its own frame
            // sequence scope.
            return content => content.AddMarkupContent(0, $"<i class=\"bi {icon} me-2\"></i> {label}");
        }

        /// <summary>
        /// Uses five consecutive sequence slots, so callers space their base numbers at least five
        /// apart. For example, base 3 gives component 3, class 4, href 5, Match 6 and ChildContent
        /// 7, and the next literal is 9. Slot +3 is skipped when match is null, leaving NavLink's
        /// own default.
        /// </summary>
        private static void AddNavLink(RenderTreeBuilder builder, int sequence, string href, RenderFragment childContent, NavLinkMatch? match = null)
        {
            builder.OpenComponent<NavLink>(sequence);
            builder.AddComponentParameter(sequence + 1, "class", "sn-link");
            builder.AddComponentParameter(sequence + 2, "href", href);
            if (match.HasValue)
            {
                builder.AddComponentParameter(sequence + 3, "Match", match.Value);
            }
            builder.AddComponentParameter(sequence + 4, "ChildContent", childContent);
            builder.CloseComponent();
        }
    }
}
