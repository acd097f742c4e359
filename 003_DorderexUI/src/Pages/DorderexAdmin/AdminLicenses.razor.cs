/*
 * Shows an admin page that lists licenses from the database and lets a user filter them and
 * extend, suspend or revoke each one. OnInitializedAsync calls LoadAsync, which reads every
 * license with a short-lived context, flattens each into a LicenseRow and computes its
 * DisplayStatus. BuildRenderTree reads the rows through FilteredRows, so the search box and status
 * dropdown narrow the table in memory without another query. Each row action opens its own
 * context, changes one license, saves, and then calls LoadAsync so the table shows the stored
 * state. The fields rows, search, statusFilter and isLoading are the state shared between
 * rendering and these handlers.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;
using Dorderex.UI.Layout.Admin;

namespace Dorderex.UI.Pages.DorderexAdmin;

/// <summary>
/// Any authenticated user may open this page, because no role or policy is named. The route and the
/// admin layout are fixed here rather than in markup.
/// </summary>
[Authorize]
[Layout(typeof(Dorderex.UI.Layout.Admin.DorderexAdminLayout))]
[Route("/dorderex-admin/licenses")]
public class AdminLicenses : ComponentBase
{
    /// <summary>
    /// A factory is used instead of one context so each load and each action gets its own context
    /// and disposes it when the method ends.
    /// </summary>
    [Inject]
    private IDbContextFactory<AppDbContext> DbFactory { get; set; } = null!;

    /// <summary>
    /// Starts true so the first render, which can happen before OnInitializedAsync finishes, shows
    /// the loading placeholder instead of an empty table.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// Bound to the search input and updated on every keystroke; empty or whitespace-only text
    /// means no text filter.
    /// </summary>
    private string search = "";
    /// <summary>
    /// Bound to the status dropdown; an empty value means all statuses, otherwise it must equal a
    /// row's DisplayStatus exactly.
    /// </summary>
    private string statusFilter = "";

    /// <summary>
    /// Holds the last loaded snapshot; LoadAsync replaces the whole list rather than editing it in
    /// place.
    /// </summary>
    private List<LicenseRow> rows = new();

    /// <summary>
    /// Lazy query over rows, so it is evaluated again on every access, including twice per render.
    /// A row passes the text filter if any of owner, product, key suffix, workspace GUID text or
    /// last email contains the search text, ignoring case; a null email simply does not match. For
    /// example, "ab12" matches a row whose key suffix is "AB12". The status test uses
    /// DisplayStatus, so computed "Expired" rows can be selected even though the database never
    /// stores that value here.
    /// </summary>
    private IEnumerable<LicenseRow> FilteredRows =>
        rows.Where(x =>
            (string.IsNullOrWhiteSpace(search) ||
             x.OwnerUserId.Contains(search, StringComparison.OrdinalIgnoreCase) ||
             x.Product.Contains(search, StringComparison.OrdinalIgnoreCase) ||
             x.LicenseKeyLast4.Contains(search, StringComparison.OrdinalIgnoreCase) ||
             x.WorkspaceId.ToString().Contains(search, StringComparison.OrdinalIgnoreCase) ||
             (x.LastLicenseEmailTo?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false)) &&
            (string.IsNullOrWhiteSpace(statusFilter) || x.DisplayStatus == statusFilter));

    /// <summary>
    /// Builds the markup by hand. Each sequence number is a fixed constant tied to its place in the
    /// code, so the renderer can diff one render against the next. Rows in a loop reuse the same
    /// numbers on every pass, and no key is set, so rows are matched by position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, "Local Licenses | Dorderex Admin");
        }));
        builder.CloseComponent();

        // This shell div stays open until the final CloseElement before the styles are appended,
        // so the head, filters and table all sit inside it.
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "sx-admin-shell");

        builder.OpenElement(5, "section");
        builder.AddAttribute(6, "class", "sx-admin-head");
        builder.AddMarkupContent(7,
            "<div><a class=\"sx-back\" href=\"/dorderex-admin\"><i class=\"bi bi-arrow-left\"></i>\n                Admin\n            </a>" +
            "<h1>Local Licenses</h1>" +
            "<p>\n                Review local licenses, activation limits, expiration,\n                revocation status, and heartbeat activity.\n            </p></div>");

        builder.OpenElement(8, "button");
        builder.AddAttribute(9, "class", "sx-refresh");
        // Refresh reruns the full query, so changes made outside this page become visible and
        // DisplayStatus is recomputed against the current time.
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
        builder.AddMarkupContent(11, "<i class=\"bi bi-arrow-clockwise\"></i>\n            Refresh\n        ");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "sx-card p-3 mb-3");
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "sx-filters");

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "sx-search");
        builder.AddMarkupContent(18, "<i class=\"bi bi-search\"></i>");
        builder.OpenElement(19, "input");
        builder.AddAttribute(20, "placeholder", "Search owner, product, license key, workspace...");
        // The value is written out formatted, and the oninput binder assigns each change to
        // search. SetUpdatesAttributeName marks that the event keeps the value attribute in sync,
        // which is the two-way bind pattern.
        builder.AddAttribute(21, "value", BindConverter.FormatValue(search));
        builder.AddAttribute(22, "oninput", EventCallback.Factory.CreateBinder(this, value => search = value, search));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(23, "select");
        builder.AddAttribute(24, "class", "sx-select");
        builder.AddAttribute(25, "value", BindConverter.FormatValue(statusFilter));
        // Uses onchange, so the filter applies once a choice is made, not while the list is open.
        builder.AddAttribute(26, "onchange", EventCallback.Factory.CreateBinder(this, value => statusFilter = value, statusFilter));
        builder.SetUpdatesAttributeName("value");

        builder.OpenElement(27, "option");
        builder.AddAttribute(28, "value");
        builder.AddContent(29, "All statuses");
        builder.CloseElement();

        // These options match the values GetDisplayStatus normally returns. A row whose stored
        // Status is some other value is passed through unchanged, so it appears only under All
        // statuses.
        foreach (var status in new[] { "Active", "Suspended", "Revoked", "Expired" })
        {
            builder.OpenElement(30, "option");
            builder.AddAttribute(31, "value", status);
            builder.AddContent(32, status);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // While loading, the table is replaced by a placeholder. An action's reload can also show
        // it briefly, because the renderer redraws when an event handler first yields.
        if (isLoading)
        {
            builder.AddMarkupContent(33, "<div class=\"sx-card p-4\">\n            Loading licenses...\n        </div>");
        }
        else
        {
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "sx-card p-3");
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "sx-table-wrap");
            builder.OpenElement(38, "table");
            builder.AddAttribute(39, "class", "sx-table");
            builder.AddMarkupContent(40,
                "<thead><tr><th>License</th><th>Owner</th><th>Status</th><th>Activations</th>" +
                "<th>Valid Until</th><th>Heartbeat</th><th>Last Email</th>" +
                "<th class=\"sx-actions-col\">Actions</th></tr></thead>");

            builder.OpenElement(41, "tbody");

            // Each iteration re-runs the search and status tests through FilteredRows.
            foreach (var row in FilteredRows)
            {
                builder.OpenElement(42, "tr");

                builder.OpenElement(43, "td");
                builder.OpenElement(44, "strong");
                builder.AddContent(45, row.Product);
                builder.CloseElement();
                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "class", "sx-muted");
                builder.AddMarkupContent(48, "\n                                        Key ending ");
                builder.AddContent(49, row.LicenseKeyLast4);
                builder.CloseElement();
                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "class", "sx-muted");
                // The workspace GUID is shown in its default string form, the same text the search
                // matches against.
                builder.AddContent(52, row.WorkspaceId);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(53, "td");
                builder.OpenElement(54, "strong");
                builder.AddContent(55, row.OwnerUserId);
                builder.CloseElement();
                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "sx-muted");
                // A null email shows a fallback label, which the search does not match against.
                builder.AddContent(58, row.LastLicenseEmailTo ?? "No email recorded");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(59, "td");
                builder.OpenElement(60, "span");
                // The pill colour comes from DisplayStatus, so an expired but otherwise Active
                // license is styled as Expired.
                builder.AddAttribute(61, "class", "sx-pill " + GetStatusClass(row.DisplayStatus));
                builder.AddContent(62, row.DisplayStatus);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(63, "td");
                builder.OpenElement(64, "span");
                builder.AddAttribute(65, "class", "sx-pill is-info");
                // Shows the activation count loaded with the row beside the stored maximum, for
                // example "2 / 5". Nothing here caps or compares them.
                builder.AddContent(66, row.ActivationCount);
                builder.AddContent(67, " / ");
                builder.AddContent(68, row.MaxActivations);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(69, "td");
                builder.AddContent(70, FormatDate(row.ValidUntilUtc));
                builder.CloseElement();

                builder.OpenElement(71, "td");
                builder.AddContent(72, FormatDate(row.LastHeartbeatUtc));
                builder.CloseElement();

                builder.OpenElement(73, "td");
                builder.OpenElement(74, "div");
                builder.AddAttribute(75, "class", "sx-muted");
                builder.AddContent(76, FormatDate(row.LastLicenseEmailSentUtc));
                builder.CloseElement();
                builder.OpenElement(77, "div");
                builder.AddAttribute(78, "class", "sx-muted");
                builder.AddContent(79, row.LastLicenseEmailStatus ?? "—");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(80, "td");
                builder.OpenElement(81, "div");
                builder.AddAttribute(82, "class", "sx-row-actions");

                builder.OpenElement(83, "button");
                builder.AddAttribute(84, "title", "Extend 30 days");
                // The lambda captures this iteration's row, so each button acts on its own license
                // id. The argument 30 is the number of days ExtendLicenseAsync adds.
                builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ExtendLicenseAsync(row.Id, 30)));
                builder.AddMarkupContent(86, "<i class=\"bi bi-calendar-plus\"></i>");
                builder.CloseElement();

                builder.OpenElement(87, "button");
                builder.AddAttribute(88, "title", "Extend 1 year");
                builder.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ExtendLicenseAsync(row.Id, 365)));
                builder.AddMarkupContent(90, "<i class=\"bi bi-calendar2-plus\"></i>");
                builder.CloseElement();

                builder.OpenElement(91, "button");
                builder.AddAttribute(92, "title", "Suspend");
                // Only a Revoked display status disables Suspend and Revoke. Suspended and Expired
                // rows can still be suspended or revoked, and the extend buttons are never
                // disabled.
                builder.AddAttribute(93, "disabled", row.DisplayStatus == "Revoked");
                builder.AddAttribute(94, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SuspendLicenseAsync(row.Id)));
                builder.AddMarkupContent(95, "<i class=\"bi bi-pause-circle\"></i>");
                builder.CloseElement();

                builder.OpenElement(96, "button");
                builder.AddAttribute(97, "title", "Revoke");
                builder.AddAttribute(98, "disabled", row.DisplayStatus == "Revoked");
                builder.AddAttribute(99, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RevokeLicenseAsync(row.Id)));
                builder.AddMarkupContent(100, "<i class=\"bi bi-slash-circle\"></i>");
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }

            // Enumerates the filter again. The placeholder row spans all 8 header columns and
            // shows both when no licenses exist and when filters exclude every row.
            if (!FilteredRows.Any())
            {
                builder.AddMarkupContent(101, "<tr><td colspan=\"8\" class=\"sx-empty\">\n                                    No licenses found.\n                                </td></tr>");
            }

            // Closes tbody, table, the scroll wrapper and the card, in the reverse order they were
            // opened.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();

        // The style block is emitted with the page on every render instead of living in a separate
        // stylesheet.
        builder.AddMarkupContent(102, PageStyles);
    }

    /// <summary>
    /// The initial load runs once when the component is first initialized. Later reloads come from
    /// Refresh or from the row actions.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadAsync();
    }

    /// <summary>
    /// Reads every license without tracking, newest created first, and projects only the fields the
    /// table needs. ActivationCount is computed by the query from the activations collection. If
    /// the query throws, isLoading is never set back to false and the placeholder stays on screen.
    /// </summary>
    private async Task LoadAsync()
    {
        isLoading = true;

        await using var db = await DbFactory.CreateDbContextAsync();

        rows = await db.Licenses
            .AsNoTracking()
            .Include(x => x.Activations)
            .OrderByDescending(x => x.CreatedUtc)
            .Select(x => new LicenseRow
            {
                Id = x.Id,
                OwnerUserId = x.OwnerUserId,
                WorkspaceId = x.WorkspaceId,
                Product = x.Product,
                Status = x.Status,
                LicenseKeyLast4 = x.LicenseKeyLast4,
                MaxActivations = x.MaxActivations,
                ActivationCount = x.Activations.Count,
                ValidUntilUtc = x.ValidUntilUtc,
                LastHeartbeatUtc = x.LastHeartbeatUtc,
                RevokedUtc = x.RevokedUtc,
                RevokeReason = x.RevokeReason,
                LastLicenseEmailSentUtc = x.LastLicenseEmailSentUtc,
                LastLicenseEmailTo = x.LastLicenseEmailTo,
                LastLicenseEmailStatus = x.LastLicenseEmailStatus
            })
            .ToListAsync();

        // DisplayStatus is computed in memory after loading, using the current time.
        foreach (var row in rows)
        {
            row.DisplayStatus = GetDisplayStatus(row);
        }

        isLoading = false;
    }

    /// <summary>
    /// Adds days to whichever is later, the stored expiry or now, so extending an expired license
    /// does not count the lapsed days. For example, an expiry 10 days ahead plus 30 gives 40 days
    /// from now; one that lapsed 5 days ago plus 30 gives 30 days from now. A missing expiry is
    /// treated like a lapsed one. A Suspended license becomes Active, while a Revoked one keeps its
    /// status and only gets a new date. If the id no longer exists, nothing is saved or reloaded.
    /// </summary>
    private async Task ExtendLicenseAsync(Guid id, int days)
    {
        await using var db = await DbFactory.CreateDbContextAsync();

        var license = await db.Licenses.FirstOrDefaultAsync(x => x.Id == id);

        if (license is null)
            return;

        var currentExpiry =
            license.ValidUntilUtc.HasValue && license.ValidUntilUtc.Value > DateTime.UtcNow
                ? license.ValidUntilUtc.Value
                : DateTime.UtcNow;

        license.ValidUntilUtc = currentExpiry.AddDays(days);

        if (license.Status == "Suspended")
        {
            license.Status = "Active";
        }

        license.UpdatedUtc = DateTime.UtcNow;

        await db.SaveChangesAsync();
        await LoadAsync();
    }

    /// <summary>
    /// Leaves a Revoked license untouched, so suspension can never undo a revocation.
    /// SaveChangesAsync still runs in that case but has no changes to write. After saving, the
    /// table is reloaded.
    /// </summary>
    private async Task SuspendLicenseAsync(Guid id)
    {
        await using var db = await DbFactory.CreateDbContextAsync();

        var license = await db.Licenses.FirstOrDefaultAsync(x => x.Id == id);

        if (license is null)
            return;

        if (license.Status != "Revoked")
        {
            license.Status = "Suspended";
            license.UpdatedUtc = DateTime.UtcNow;
        }

        await db.SaveChangesAsync();
        await LoadAsync();
    }

    /// <summary>
    /// Always sets Revoked and stamps RevokedUtc with the current time, even if the license was
    /// already revoked. An existing RevokeReason is kept, and the default text is used only when it
    /// is null.
    /// </summary>
    private async Task RevokeLicenseAsync(Guid id)
    {
        await using var db = await DbFactory.CreateDbContextAsync();

        var license = await db.Licenses.FirstOrDefaultAsync(x => x.Id == id);

        if (license is null)
            return;

        license.Status = "Revoked";
        license.RevokedUtc = DateTime.UtcNow;
        license.RevokeReason ??= "Admin revoked";
        license.UpdatedUtc = DateTime.UtcNow;

        await db.SaveChangesAsync();
        await LoadAsync();
    }

    /// <summary>
    /// Checks in a fixed order: Revoked, then Suspended, then expiry, then the stored value. A
    /// Suspended license past its expiry therefore shows Suspended, not Expired. An Active license
    /// whose ValidUntilUtc was yesterday shows Expired. A null ValidUntilUtc never expires here.
    /// </summary>
    private static string GetDisplayStatus(LicenseRow row)
    {
        if (row.Status == "Revoked")
            return "Revoked";

        if (row.Status == "Suspended")
            return "Suspended";

        if (row.ValidUntilUtc.HasValue && row.ValidUntilUtc.Value < DateTime.UtcNow)
            return "Expired";

        return row.Status;
    }

    /// <summary>
    /// Null shows a dash. Otherwise the value is converted to the local time zone of the process
    /// running the component and formatted as abbreviated month, unpadded day and four-digit year
    /// in the current culture. A value whose Kind is Unspecified is treated as UTC by ToLocalTime.
    /// </summary>
    private static string FormatDate(DateTime? value)
    {
        if (value is null)
            return "—";

        return value.Value.ToLocalTime().ToString("MMM d, yyyy");
    }

    /// <summary>
    /// Maps a display status to a pill modifier class. Suspended and Expired share the amber style,
    /// and any value not listed gets the muted style.
    /// </summary>
    private static string GetStatusClass(string status)
    {
        return status switch
        {
            "Active" => "is-active",
            "Suspended" => "is-pending",
            "Expired" => "is-pending",
            "Revoked" => "is-danger",
            _ => "is-muted"
        };
    }

    /// <summary>
    /// Styles for every sx- class used above. Under 900px wide, the header stacks vertically and
    /// the table keeps a 1100px minimum width, so the wrapper scrolls sideways instead of squeezing
    /// columns.
    /// </summary>
    private const string PageStyles = """
<style>
    .sx-admin-shell {
        width: 100%;
        max-width: 1475px;
        margin: 0 auto;
        padding-bottom: 28px;
    }

    .sx-admin-head {
        margin-bottom: 16px;
        display: flex;
        align-items: flex-start;
        justify-content: space-between;
        gap: 16px;
    }

        .sx-admin-head h1 {
            color: #fff;
            font-weight: 950;
            margin: 10px 0 4px;
        }

        .sx-admin-head p,
        .sx-muted {
            color: rgba(234,242,255,.66);
            font-weight: 760;
        }

    .sx-back {
        display: inline-flex;
        align-items: center;
        gap: 8px;
        color: rgba(234,242,255,.82);
        text-decoration: none;
        font-weight: 900;
    }

        .sx-back:hover {
            color: #fff;
        }

    .sx-refresh {
        border: 1px solid rgba(255,255,255,.12);
        border-radius: 14px;
        background: rgba(255,255,255,.07);
        color: #dbeafe;
        min-height: 42px;
        padding: 0 14px;
        display: inline-flex;
        align-items: center;
        gap: 8px;
        font-weight: 900;
    }

        .sx-refresh:hover {
            background: rgba(59,130,246,.18);
            border-color: rgba(96,165,250,.38);
            color: #fff;
        }

    .sx-card {
        border-radius: 18px;
        border: 1px solid rgba(255,255,255,.10);
        background: linear-gradient(180deg, rgba(255,255,255,.055), rgba(255,255,255,.035));
        box-shadow: 0 16px 34px rgba(2,6,23,.14);
    }

    .sx-filters {
        display: flex;
        align-items: center;
        gap: 10px;
        flex-wrap: wrap;
    }

    .sx-search {
        flex: 1;
        min-width: 280px;
        min-height: 44px;
        display: flex;
        align-items: center;
        gap: 10px;
        border-radius: 14px;
        border: 1px solid rgba(255,255,255,.10);
        background: rgba(15,23,42,.58);
        padding: 0 12px;
    }

        .sx-search i {
            color: rgba(191,219,254,.85);
        }

        .sx-search input {
            width: 100%;
            border: 0;
            outline: 0;
            background: transparent;
            color: #fff;
            font-weight: 800;
        }

            .sx-search input::placeholder {
                color: rgba(226,232,240,.48);
            }

    .sx-select {
        min-width: 170px;
        min-height: 44px;
        border-radius: 14px;
        border: 1px solid rgba(255,255,255,.10);
        background: rgba(15,23,42,.82);
        color: #fff;
        padding: 0 12px;
        font-weight: 850;
        outline: none;
    }

        .sx-select option {
            background: #0f172a;
            color: #fff;
        }

    .sx-table-wrap {
        overflow-x: auto;
    }

    .sx-table {
        width: 100%;
        border-collapse: collapse;
    }

        .sx-table th {
            color: rgba(234,242,255,.62);
            font-size: .8rem;
            text-transform: uppercase;
            letter-spacing: .04em;
            padding: 12px;
            border-bottom: 1px solid rgba(255,255,255,.10);
            white-space: nowrap;
        }

        .sx-table td {
            color: #fff;
            padding: 14px 12px;
            border-bottom: 1px solid rgba(255,255,255,.08);
            vertical-align: middle;
            font-weight: 780;
        }

            .sx-table td strong {
                color: #fff;
                font-weight: 950;
            }

        .sx-table tr:last-child td {
            border-bottom: 0;
        }

    .sx-pill {
        display: inline-flex;
        align-items: center;
        width: fit-content;
        border-radius: 999px;
        padding: 6px 10px;
        font-weight: 950;
        font-size: .84rem;
        white-space: nowrap;
    }

        .sx-pill.is-active {
            background: rgba(34,197,94,.13);
            border: 1px solid rgba(34,197,94,.32);
            color: #bbf7d0;
        }

        .sx-pill.is-pending {
            background: rgba(245,158,11,.13);
            border: 1px solid rgba(245,158,11,.32);
            color: #fde68a;
        }

        .sx-pill.is-danger {
            background: rgba(239,68,68,.13);
            border: 1px solid rgba(239,68,68,.32);
            color: #fecaca;
        }

        .sx-pill.is-muted {
            background: rgba(148,163,184,.10);
            border: 1px solid rgba(148,163,184,.22);
            color: #cbd5e1;
        }

        .sx-pill.is-info {
            background: rgba(59,130,246,.13);
            border: 1px solid rgba(59,130,246,.28);
            color: #dbeafe;
        }

    .sx-row-actions {
        display: flex;
        align-items: center;
        justify-content: flex-end;
        gap: 7px;
    }

        .sx-row-actions button {
            border: 1px solid rgba(255,255,255,.12);
            background: rgba(255,255,255,.06);
            color: #dbeafe;
            border-radius: 12px;
            min-width: 36px;
            height: 36px;
            display: inline-grid;
            place-items: center;
        }

            .sx-row-actions button:hover {
                background: rgba(59,130,246,.18);
                border-color: rgba(96,165,250,.38);
                color: #fff;
            }

            .sx-row-actions button:disabled {
                opacity: .38;
                cursor: not-allowed;
            }

    .sx-empty {
        text-align: center;
        color: rgba(234,242,255,.62) !important;
        padding: 28px !important;
    }

    @media (max-width: 900px) {
        .sx-admin-head {
            flex-direction: column;
        }

        .sx-table {
            min-width: 1100px;
        }
    }
</style>
""";

    /// <summary>
    /// Flat, in-memory view of one license built by LoadAsync. Every field except DisplayStatus
    /// comes from the query, and only the key's last four characters are ever loaded or shown.
    /// </summary>
    private sealed class LicenseRow
    {
        public Guid Id { get; set; }
        public string OwnerUserId { get; set; } = "";
        public Guid WorkspaceId { get; set; }
        public string Product { get; set; } = "";
        public string Status { get; set; } = "";
        /// <summary>
        /// Not read from the database. It is filled by GetDisplayStatus after loading and drives
        /// the filter, the pill and the disabled buttons.
        /// </summary>
        public string DisplayStatus { get; set; } = "";
        public string LicenseKeyLast4 { get; set; } = "";
        public int MaxActivations { get; set; }
        /// <summary>
        /// Counted by the query when rows load, so it can drift from the database until the next
        /// reload.
        /// </summary>
        public int ActivationCount { get; set; }
        public DateTime? ValidUntilUtc { get; set; }
        public DateTime? LastHeartbeatUtc { get; set; }
        public DateTime? RevokedUtc { get; set; }
        public string? RevokeReason { get; set; }
        
        public DateTime? LastLicenseEmailSentUtc { get; set; }
        public string? LastLicenseEmailTo { get; set; }
        public string? LastLicenseEmailStatus { get; set; }
    }
}
