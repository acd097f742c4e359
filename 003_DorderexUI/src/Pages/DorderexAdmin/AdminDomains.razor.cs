/*
 * An admin page that lists every custom-domain record with its workspace, lets the user narrow the
 * list with a free-text search and two dropdown filters, and changes a record's verification
 * state, SSL state or notes. OnInitializedAsync and the Refresh button call LoadAsync, which
 * replaces the domains list with fresh DomainRow projections. BuildRenderTree draws that list
 * through FilteredDomains, which applies the three filter fields in memory without another query.
 * Each change handler opens its own database context, loads the entity by Id, edits it, saves, and
 * then calls LoadAsync so the table shows stored values. Notes editing is two steps: EditNotes
 * sets editingNotesId and notesDraft, and SaveNotesAsync or CancelNotes clears them.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Dorderex.Data;

namespace Dorderex.UI.Pages.DorderexAdmin;

/// <summary>
/// Access requires an authenticated user. The nested InteractiveServerRenderMode attribute makes
/// the page run interactively on the server, so the button and input handlers below run there.
/// </summary>
[Authorize]
[Layout(typeof(Dorderex.UI.Layout.Admin.DorderexAdminLayout))]
[Route("/dorderex-admin/domains")]
[AdminDomains.InteractiveServerRenderMode]
public class AdminDomains : ComponentBase
{
    /// <summary>
    /// Used only to open a browser tab and to write to the clipboard.
    /// </summary>
    [Inject] private IJSRuntime JS { get; set; } = default!;
    /// <summary>
    /// A factory is used instead of one injected context, so each load or update creates and
    /// disposes its own short-lived context.
    /// </summary>
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;

    /// <summary>
    /// Starts true so that any render before the first LoadAsync finishes shows the loading card,
    /// not the "No custom domains found" row.
    /// </summary>
    private bool isLoading = true;

    /// <summary>
    /// An empty or whitespace value turns the text search off. Otherwise FilteredDomains keeps rows
    /// where it appears in the hostname, workspace name, status or SSL status.
    /// </summary>
    private string search = "";
    /// <summary>
    /// Holds the selected option value of the status dropdown. An empty string means all statuses;
    /// any other value must equal Status exactly.
    /// </summary>
    private string statusFilter = "";
    /// <summary>
    /// Works like statusFilter but is compared against SslStatus.
    /// </summary>
    private string sslFilter = "";

    /// <summary>
    /// The Id of the single row whose notes cell shows the editor. When null, every row shows its
    /// note as a link button.
    /// </summary>
    private int? editingNotesId;
    /// <summary>
    /// Bound to the open textarea and written to the entity by SaveNotesAsync. It is seeded from
    /// the row's saved notes when editing starts.
    /// </summary>
    private string? notesDraft;

    /// <summary>
    /// A snapshot from the last LoadAsync. Each load replaces the whole list, so local edits to
    /// rows never survive a reload.
    /// </summary>
    private List<DomainRow> domains = new();

    /// <summary>
    /// Sequence numbers are fixed literals tied to positions in the markup, so the renderer can
    /// match frames between renders. Rows repeat the same numbers 78–163 on every loop pass. The
    /// output order is: title, header with Refresh, filter bar, then either the loading card or the
    /// table, and finally the style block.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Custom Domains | Dorderex Admin")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "sx-admin-shell");

        builder.OpenElement(6, "section");
        builder.AddAttribute(7, "class", "sx-admin-head");
        builder.AddMarkupContent(8, "<div><a class=\"sx-back\" href=\"/dorderex-admin\"><i class=\"bi bi-arrow-left\"></i>\r\n                Admin\r\n            </a>\r\n\r\n            <h1>Custom Domains</h1>\r\n            <p>Review customer custom domains, verification status, SSL status, and workspace attachment.</p></div>\r\n\r\n        ");
        builder.OpenElement(9, "button");
        builder.AddAttribute(10, "class", "sx-refresh");
        // The handler returns a Task, so the component re-renders once LoadAsync completes and the
        // new list appears.
        builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
        builder.AddMarkupContent(12, "<i class=\"bi bi-arrow-clockwise\"></i>\r\n            Refresh\r\n        ");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(13, "\r\n\r\n    ");

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "sx-card p-3 mb-3");
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "sx-filters");

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "sx-search");
        builder.AddMarkupContent(20, "<i class=\"bi bi-search\"></i>\r\n                ");
        builder.OpenElement(21, "input");
        builder.AddAttribute(22, "placeholder", "Search domain, workspace, status...");
        // The value is written through BindConverter, and oninput updates search on every
        // keystroke. Each keystroke therefore re-renders the table through FilteredDomains.
        builder.AddAttribute(23, "value", BindConverter.FormatValue(search));
        builder.AddAttribute(24, "oninput", EventCallback.Factory.CreateBinder(this, value => search = value, search));
        // This tells the renderer that the preceding event handler updates the "value" attribute,
        // so the DOM value and search stay in step.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(25, "\r\n\r\n            ");

        builder.OpenElement(26, "select");
        builder.AddAttribute(27, "class", "sx-select");
        builder.AddAttribute(28, "value", BindConverter.FormatValue(statusFilter));
        // Bound on change rather than input, so statusFilter updates when a new option is picked.
        builder.AddAttribute(29, "onchange", EventCallback.Factory.CreateBinder(this, value => statusFilter = value, statusFilter));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(30, "option");
        // This attribute has no value. It makes the "All statuses" option select the empty filter
        // value, which FilteredDomains treats as no status filter.
        builder.AddAttribute(31, "value");
        builder.AddContent(32, "All statuses");
        builder.CloseElement();
        builder.AddMarkupContent(33, "\r\n                ");
        builder.OpenElement(34, "option");
        // These option values must match stored Status strings exactly, because the filter
        // compares with ==. "Pending" and "Verified" also drive GetDomainStatusClass.
        builder.AddAttribute(35, "value", "Pending");
        builder.AddContent(36, "Pending");
        builder.CloseElement();
        builder.AddMarkupContent(37, "\r\n                ");
        builder.OpenElement(38, "option");
        builder.AddAttribute(39, "value", "Verified");
        builder.AddContent(40, "Verified");
        builder.CloseElement();
        builder.AddMarkupContent(41, "\r\n                ");
        builder.OpenElement(42, "option");
        builder.AddAttribute(43, "value", "Failed");
        builder.AddContent(44, "Failed");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(45, "\r\n\r\n            ");

        // The SSL dropdown is built the same way. Its values are compared with == against
        // SslStatus, and "All SSL" maps to the empty filter.
        builder.OpenElement(46, "select");
        builder.AddAttribute(47, "class", "sx-select");
        builder.AddAttribute(48, "value", BindConverter.FormatValue(sslFilter));
        builder.AddAttribute(49, "onchange", EventCallback.Factory.CreateBinder(this, value => sslFilter = value, sslFilter));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(50, "option");
        builder.AddAttribute(51, "value");
        builder.AddContent(52, "All SSL");
        builder.CloseElement();
        builder.AddMarkupContent(53, "\r\n                ");
        builder.OpenElement(54, "option");
        builder.AddAttribute(55, "value", "Unknown");
        builder.AddContent(56, "Unknown");
        builder.CloseElement();
        builder.AddMarkupContent(57, "\r\n                ");
        builder.OpenElement(58, "option");
        builder.AddAttribute(59, "value", "Pending");
        builder.AddContent(60, "Pending");
        builder.CloseElement();
        builder.AddMarkupContent(61, "\r\n                ");
        builder.OpenElement(62, "option");
        builder.AddAttribute(63, "value", "Active");
        builder.AddContent(64, "Active");
        builder.CloseElement();
        builder.AddMarkupContent(65, "\r\n                ");
        builder.OpenElement(66, "option");
        builder.AddAttribute(67, "value", "Failed");
        builder.AddContent(68, "Failed");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        // While loading, the table is replaced entirely, so filters stay visible but there are no
        // rows to act on.
        if (isLoading)
        {
            builder.AddMarkupContent(69, "<div class=\"sx-card p-4\">Loading domains...</div>");
        }
        else
        {
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "sx-card p-3");
            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "sx-table-wrap");
            builder.OpenElement(74, "table");
            builder.AddAttribute(75, "class", "sx-table");
            builder.AddMarkupContent(76, "<thead><tr><th>Domain</th>\r\n                            <th>Workspace</th>\r\n                            <th>Status</th>\r\n                            <th>SSL</th>\r\n                            <th>Primary</th>\r\n                            <th>Last Checked</th>\r\n                            <th>Notes</th>\r\n                            <th class=\"sx-actions-col\">Actions</th></tr></thead>\r\n\r\n                    ");
            builder.OpenElement(77, "tbody");

            // FilteredDomains is a lazy query, so this loop runs the Where over the current
            // domains list with the filter values as they are at render time.
            foreach (var d in FilteredDomains)
            {
                builder.OpenElement(78, "tr");

                builder.OpenElement(79, "td");
                builder.OpenElement(80, "strong");
                builder.AddContent(81, d.Hostname);
                builder.CloseElement();
                builder.AddMarkupContent(82, "\r\n                                    ");
                builder.OpenElement(83, "div");
                builder.AddAttribute(84, "class", "sx-muted");
                builder.AddContent(85, "Added ");
                // CreatedUtc is not nullable, so FormatDate always returns a formatted time here,
                // never the dash.
                builder.AddContent(86, FormatDate(d.CreatedUtc));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(87, "\r\n\r\n                                ");

                builder.OpenElement(88, "td");
                builder.OpenElement(89, "strong");
                // WorkspaceName is null when the projection found no related workspace. The Guid
                // in WorkspaceId is still shown below it.
                builder.AddContent(90, d.WorkspaceName ?? "Unknown");
                builder.CloseElement();
                builder.AddMarkupContent(91, "\r\n                                    ");
                builder.OpenElement(92, "div");
                builder.AddAttribute(93, "class", "sx-muted");
                builder.AddContent(94, d.WorkspaceId);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(95, "\r\n\r\n                                ");

                builder.OpenElement(96, "td");
                builder.OpenElement(97, "span");
                // Builds the pill class from the status. For example, "Verified" gives "sx-pill
                // is-active" and "Failed" gives "sx-pill is-danger".
                builder.AddAttribute(98, "class", "sx-pill " + GetDomainStatusClass(d.Status));
                builder.AddContent(99, d.Status);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(100, "\r\n\r\n                                ");

                builder.OpenElement(101, "td");
                builder.OpenElement(102, "span");
                // The same pattern as the status pill, using the SSL mapping in GetSslStatusClass.
                builder.AddAttribute(103, "class", "sx-pill " + GetSslStatusClass(d.SslStatus));
                builder.AddContent(104, d.SslStatus);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(105, "\r\n\r\n                                ");

                builder.OpenElement(106, "td");
                if (d.IsPrimary)
                    builder.AddMarkupContent(107, "<span class=\"sx-pill is-info\">Primary</span>");
                else
                    builder.AddMarkupContent(108, "<span class=\"sx-muted\">—</span>");
                builder.CloseElement();
                builder.AddMarkupContent(109, "\r\n\r\n                                ");

                builder.OpenElement(110, "td");
                // LastCheckedUtc can be null, and FormatDate shows a dash for it.
                builder.AddContent(111, FormatDate(d.LastCheckedUtc));
                builder.CloseElement();
                builder.AddMarkupContent(112, "\r\n\r\n                                ");

                builder.OpenElement(113, "td");
                // Only the row whose Id equals editingNotesId gets the editor. Starting an edit on
                // another row moves the editor there.
                if (editingNotesId == d.Id)
                {
                    builder.OpenElement(114, "div");
                    builder.AddAttribute(115, "class", "sx-notes-edit");
                    builder.OpenElement(116, "textarea");
                    builder.AddAttribute(117, "value", BindConverter.FormatValue(notesDraft));
                    // The textarea binds on change, which the browser raises when the textarea
                    // loses focus, not on each keystroke.
                    builder.AddAttribute(118, "onchange", EventCallback.Factory.CreateBinder(this, value => notesDraft = value, notesDraft));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.AddMarkupContent(119, "\r\n\r\n                                            ");
                    builder.OpenElement(120, "div");
                    builder.AddAttribute(121, "class", "sx-note-actions");
                    builder.OpenElement(122, "button");
                    builder.AddAttribute(123, "class", "sx-mini-btn is-primary");
                    // Each row's lambda captures that row's d, so Save writes to the Id of the row
                    // it appears in.
                    builder.AddAttribute(124, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SaveNotesAsync(d.Id)));
                    builder.AddMarkupContent(125, "\r\n                                                    Save\r\n                                                ");
                    builder.CloseElement();
                    builder.AddMarkupContent(126, "\r\n\r\n                                                ");
                    builder.OpenElement(127, "button");
                    builder.AddAttribute(128, "class", "sx-mini-btn");
                    builder.AddAttribute(129, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelNotes));
                    builder.AddMarkupContent(130, "\r\n                                                    Cancel\r\n                                                ");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(131, "button");
                    builder.AddAttribute(132, "class", "sx-link-btn");
                    // The whole row is passed so that EditNotes can seed the draft from the notes
                    // already loaded.
                    builder.AddAttribute(133, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditNotes(d)));
                    // Null, empty or whitespace-only notes show "Add note" as the button text.
                    builder.AddContent(134, string.IsNullOrWhiteSpace(d.Notes) ? "Add note" : d.Notes);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(135, "\r\n\r\n                                ");

                builder.OpenElement(136, "td");
                builder.OpenElement(137, "div");
                builder.AddAttribute(138, "class", "sx-row-actions");

                builder.OpenElement(139, "button");
                builder.AddAttribute(140, "title", "Open domain");
                // The hostname is passed as stored. OpenDomainAsync adds the scheme.
                builder.AddAttribute(141, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenDomainAsync(d.Hostname)));
                builder.AddMarkupContent(142, "<i class=\"bi bi-box-arrow-up-right\"></i>");
                builder.CloseElement();
                builder.AddMarkupContent(143, "\r\n\r\n                                        ");

                builder.OpenElement(144, "button");
                builder.AddAttribute(145, "title", "Copy domain");
                builder.AddAttribute(146, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyAsync(d.Hostname)));
                builder.AddMarkupContent(147, "<i class=\"bi bi-copy\"></i>");
                builder.CloseElement();
                builder.AddMarkupContent(148, "\r\n\r\n                                        ");

                builder.OpenElement(149, "button");
                builder.AddAttribute(150, "title", "Mark verified");
                // A bool attribute value lets the renderer drop disabled when false, so only
                // already-verified rows get a disabled button.
                builder.AddAttribute(151, "disabled", d.IsVerified);
                builder.AddAttribute(152, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MarkVerifiedAsync(d.Id)));
                builder.AddMarkupContent(153, "<i class=\"bi bi-check2-circle\"></i>");
                builder.CloseElement();
                builder.AddMarkupContent(154, "\r\n\r\n                                        ");

                builder.OpenElement(155, "button");
                builder.AddAttribute(156, "title", "Mark failed");
                // No condition is applied, so the button is available on every row, including rows
                // already marked Failed.
                builder.AddAttribute(157, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MarkFailedAsync(d.Id)));
                builder.AddMarkupContent(158, "<i class=\"bi bi-x-circle\"></i>");
                builder.CloseElement();
                builder.AddMarkupContent(159, "\r\n\r\n                                        ");

                builder.OpenElement(160, "button");
                builder.AddAttribute(161, "title", "SSL active");
                // Only "Active" can be set from this page. The SSL dropdown's other values come
                // from stored data or from MarkVerifiedAsync.
                builder.AddAttribute(162, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetSslActiveAsync(d.Id)));
                builder.AddMarkupContent(163, "<i class=\"bi bi-shield-check\"></i>");
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }

            // Enumerates FilteredDomains a second time to decide whether to show the empty-state
            // row that spans all eight columns.
            if (!FilteredDomains.Any())
            {
                builder.AddMarkupContent(164, "<tr><td colspan=\"8\" class=\"sx-empty\">No custom domains found.</td></tr>");
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.AddMarkupContent(165, "\r\n\r\n");
        // The style block is emitted as raw markup after the page content. Its classes all start
        // with "sx-".
        builder.AddMarkupContent(166, PageStyles);
    }

    /// <summary>
    /// Table and layout styles for this page. Under 900px the header stacks and the table keeps a
    /// 1080px minimum width, so the surrounding sx-table-wrap scrolls sideways.
    /// </summary>
    private const string PageStyles = @"<style>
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
        min-width: 155px;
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

    .sx-empty {
        text-align: center;
        color: rgba(234,242,255,.62) !important;
        padding: 28px !important;
    }

    .sx-actions-col {
        text-align: right;
    }

    .sx-row-actions {
        display: flex;
        align-items: center;
        justify-content: flex-end;
        gap: 7px;
    }

        .sx-row-actions button,
        .sx-mini-btn {
            border: 1px solid rgba(255,255,255,.12);
            background: rgba(255,255,255,.06);
            color: #dbeafe;
            border-radius: 12px;
            min-width: 36px;
            height: 36px;
            display: inline-grid;
            place-items: center;
        }

            .sx-row-actions button:hover,
            .sx-mini-btn:hover {
                background: rgba(59,130,246,.18);
                border-color: rgba(96,165,250,.38);
                color: #fff;
            }

            .sx-row-actions button:disabled {
                opacity: .38;
                cursor: not-allowed;
            }

    .sx-link-btn {
        padding: 0;
        border: 0;
        background: transparent;
        color: #bfdbfe;
        font-weight: 850;
        text-align: left;
    }

        .sx-link-btn:hover {
            color: #fff;
            text-decoration: underline;
        }

    .sx-notes-edit {
        display: grid;
        gap: 8px;
        min-width: 220px;
    }

        .sx-notes-edit textarea {
            width: 100%;
            min-height: 70px;
            border-radius: 12px;
            border: 1px solid rgba(255,255,255,.12);
            background: rgba(15,23,42,.76);
            color: #fff;
            padding: 10px;
            outline: none;
        }

    .sx-note-actions {
        display: flex;
        gap: 8px;
    }

    .sx-mini-btn.is-primary {
        background: rgba(37,99,235,.82);
        border-color: rgba(96,165,250,.55);
        color: #fff;
        padding: 0 12px;
    }

    @media (max-width: 900px) {
        .sx-admin-head {
            flex-direction: column;
        }

        .sx-table {
            min-width: 1080px;
        }
    }
</style>";

    /// <summary>
    /// The component renders once with isLoading true while this awaits, and renders again after
    /// the list is filled.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadAsync();
    }

    /// <summary>
    /// A row passes only if all three tests hold. Search is a case-insensitive substring match,
    /// while the dropdowns are exact, case-sensitive equality. For example, search "pend" with
    /// statusFilter "" keeps rows whose Status is "Pending". With statusFilter "Verified", a row
    /// with Status "verified" would be dropped.
    /// </summary>
    private IEnumerable<DomainRow> FilteredDomains =>
        domains.Where(x =>
            (string.IsNullOrWhiteSpace(search) ||
                x.Hostname.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                (x.WorkspaceName?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false) ||
                x.Status.Contains(search, StringComparison.OrdinalIgnoreCase) ||
                x.SslStatus.Contains(search, StringComparison.OrdinalIgnoreCase)) &&
            (string.IsNullOrWhiteSpace(statusFilter) || x.Status == statusFilter) &&
            (string.IsNullOrWhiteSpace(sslFilter) || x.SslStatus == sslFilter)
        );

    /// <summary>
    /// Reloads every domain row, newest first by CreatedUtc. The query is read-only (AsNoTracking)
    /// and projected into DomainRow, so only the listed columns are carried into the page. The
    /// projection's null check on Workspace gives a null WorkspaceName when no workspace is
    /// attached.
    /// </summary>
    private async Task LoadAsync()
    {
        // Set before the query so renders that happen during the await show the loading card.
        isLoading = true;

        await using var db = await DbFactory.CreateDbContextAsync();

            // ToListAsync runs the query and materializes the results before the context is
            // disposed at the end of the method.
            domains = await db.WorkspaceDomains
            .AsNoTracking()
            .Include(x => x.Workspace)
            .OrderByDescending(x => x.CreatedUtc)
            .Select(x => new DomainRow
            {
                Id = x.Id,
                WorkspaceId = x.WorkspaceId,
                WorkspaceName = x.Workspace != null ? x.Workspace.Name : null,
                Hostname = x.Hostname,
                IsPrimary = x.IsPrimary,
                IsVerified = x.IsVerified,
                Status = x.Status,
                SslStatus = x.SslStatus,
                Notes = x.Notes,
                CreatedUtc = x.CreatedUtc,
                LastCheckedUtc = x.LastCheckedUtc
            })
            .ToListAsync();

        // Reached only when the query completes. The next render then draws the table from the new
        // list.
        isLoading = false;
    }

    /// <summary>
    /// Loads the tracked entity so SaveChangesAsync writes only the changed columns. If no row has
    /// this Id, it returns without saving or reloading.
    /// </summary>
    private async Task MarkVerifiedAsync(int id)
    {
        await using var db = await DbFactory.CreateDbContextAsync();

        var row = await db.WorkspaceDomains.FirstOrDefaultAsync(x => x.Id == id);
        if (row is null)
            return;

        // IsVerified and Status are set together, so the disabled check on the button and the
        // status pill agree after the reload.
        row.IsVerified = true;
        row.Status = "Verified";
        row.LastCheckedUtc = DateTime.UtcNow;
        row.UpdatedUtc = DateTime.UtcNow;

        // Only "Unknown" is moved to "Pending". Any other SSL value, such as "Active" or "Failed",
        // is left unchanged.
        if (row.SslStatus == "Unknown")
            row.SslStatus = "Pending";

        await db.SaveChangesAsync();
        await LoadAsync();
    }

    /// <summary>
    /// Mirrors MarkVerifiedAsync but clears IsVerified and sets Status to "Failed". It leaves
    /// SslStatus untouched.
    /// </summary>
    private async Task MarkFailedAsync(int id)
    {
        await using var db = await DbFactory.CreateDbContextAsync();

        var row = await db.WorkspaceDomains.FirstOrDefaultAsync(x => x.Id == id);
        if (row is null)
            return;

        row.IsVerified = false;
        row.Status = "Failed";
        row.LastCheckedUtc = DateTime.UtcNow;
        row.UpdatedUtc = DateTime.UtcNow;

        await db.SaveChangesAsync();
        await LoadAsync();
    }

    /// <summary>
    /// Writes whatever status string it receives, together with both timestamps. Within this page
    /// it is called only by SetSslActiveAsync with "Active".
    /// </summary>
    private async Task SetSslAsync(int id, string status)
    {
        await using var db = await DbFactory.CreateDbContextAsync();

        var row = await db.WorkspaceDomains.FirstOrDefaultAsync(x => x.Id == id);
        if (row is null)
            return;

        row.SslStatus = status;
        row.LastCheckedUtc = DateTime.UtcNow;
        row.UpdatedUtc = DateTime.UtcNow;

        await db.SaveChangesAsync();
        await LoadAsync();
    }

    private async Task SetSslActiveAsync(int id)
    {
        await SetSslAsync(id, "Active");
    }

    /// <summary>
    /// Only one edit is tracked at a time, so opening another row replaces notesDraft and drops any
    /// unsaved text from the previous row.
    /// </summary>
    private void EditNotes(DomainRow domain)
    {
        editingNotesId = domain.Id;
        notesDraft = domain.Notes;
    }

    /// <summary>
    /// Clears both fields so every row shows its saved note again. Nothing is written to the
    /// database.
    /// </summary>
    private void CancelNotes()
    {
        editingNotesId = null;
        notesDraft = null;
    }

    /// <summary>
    /// Saves notesDraft to the entity with the given Id. That draft may be null, for example when
    /// the row had no notes and the textarea was never changed.
    /// </summary>
    private async Task SaveNotesAsync(int id)
    {
        await using var db = await DbFactory.CreateDbContextAsync();

        var row = await db.WorkspaceDomains.FirstOrDefaultAsync(x => x.Id == id);
        // If the row no longer exists, the method returns before clearing editingNotesId, so the
        // editor stays open.
        if (row is null)
            return;

        row.Notes = notesDraft;
        row.UpdatedUtc = DateTime.UtcNow;

        await db.SaveChangesAsync();

        // The editor state is cleared after a successful save and before the reload, so the
        // refreshed row shows the saved text as a link button.
        editingNotesId = null;
        notesDraft = null;

        await LoadAsync();
    }

    private async Task OpenDomainAsync(string hostname)
    {
        var url = "https://" + hostname;
        await JS.InvokeVoidAsync("open", url, "_blank");
    }

    private async Task CopyAsync(string value)
    {
        // Calls the browser Clipboard API with the raw hostname.
        await JS.InvokeVoidAsync("navigator.clipboard.writeText", value);
    }

    /// <summary>
    /// A null value gives an em dash. Otherwise the value is converted with ToLocalTime, which uses
    /// the time zone of the machine running this code. It is then formatted as abbreviated month,
    /// day, four-digit year and a 12-hour time with the AM/PM designator, in the current culture.
    /// </summary>
    private static string FormatDate(DateTime? value)
    {
        if (!value.HasValue)
            return "—";

        var local = value.Value.ToLocalTime();
        return local.ToString("MMM d, yyyy h:mm tt");
    }

    /// <summary>
    /// Only "Verified" and "Failed" have their own classes. "Pending" and any other value fall
    /// through to "is-pending".
    /// </summary>
    private static string GetDomainStatusClass(string status)
        => status switch
        {
            "Verified" => "is-active",
            "Failed" => "is-danger",
            _ => "is-pending"
        };

    /// <summary>
    /// Unlike the status mapping, unmatched values such as "Unknown" get the neutral "is-muted"
    /// pill instead of "is-pending".
    /// </summary>
    private static string GetSslStatusClass(string status)
        => status switch
        {
            "Active" => "is-active",
            "Failed" => "is-danger",
            "Pending" => "is-pending",
            _ => "is-muted"
        };

    /// <summary>
    /// A flat view model filled by the LoadAsync projection, which sets every property. The
    /// defaults here apply only to instances created some other way.
    /// </summary>
    private sealed class DomainRow
    {
        public int Id { get; set; }
        public Guid WorkspaceId { get; set; }
        public string? WorkspaceName { get; set; }
        public string Hostname { get; set; } = "";
        public bool IsPrimary { get; set; }
        public bool IsVerified { get; set; }
        public string Status { get; set; } = "Pending";
        public string SslStatus { get; set; } = "Unknown";
        public string? Notes { get; set; }
        public DateTime CreatedUtc { get; set; }
        public DateTime? LastCheckedUtc { get; set; }
    }

    /// <summary>
    /// Lets the class above declare server interactivity as an attribute, the same effect as the
    /// interactive server render mode in markup.
    /// </summary>
    private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }
}
