/*
 * Renders the owner-portal page that explains where data is kept and how to back it up. It picks a
 * local-install guide or a cloud guide from the injected app mode. BuildRenderTree writes the page
 * title, a style block and a header. It then hands off to one of the two static guide builders,
 * and last to the support checklist, which reads the mode again. All output is built by hand with
 * RenderTreeBuilder. Each section and helper call is wrapped in its own region, so helpers can
 * number their inner frames from zero without clashing with the caller. Fixed paths come from
 * constants and are written as encoded text, while static copy goes out as raw markup strings.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Dorderex.Core.AppMode;
using Dorderex.UI.Layout.Owner;

namespace Dorderex.UI.Pages.Account.Settings
{
    /// <summary>
    /// Only authenticated users can reach this route, and it renders inside the owner portal
    /// layout. The last attribute is the private nested class at the bottom, written without its
    /// Attribute suffix, and it sets interactive server rendering.
    /// </summary>
    [Authorize]
    [Layout(typeof(OwnerPortalLayout))]
    [Route("/owner/settings/backups")]
    [SettingsBackups.InteractiveServerRenderMode]
    public class SettingsBackups : ComponentBase
    {
        /// <summary>
        /// Filled by dependency injection before the first render; default! only silences the
        /// nullable warning. IsLocal is read twice per render: once to choose the guide and once to
        /// extend the checklist.
        /// </summary>
        [Inject] private IAppMode AppMode { get; set; } = default!;

        /// <summary>
        /// Absolute paths shown to the user as text; no code here opens, reads or checks these
        /// locations. Verbatim strings keep each backslash literal.
        /// </summary>
        private const string ProgramDataRoot = @"C:\ProgramData\Dorderex";
        private const string DatabaseFolder = @"C:\ProgramData\Dorderex\data";
        /// <summary>
        /// Used in four places: the summary card, the database card, the folder grid and backup
        /// step 3. Changing it here changes all of them.
        /// </summary>
        private const string DatabaseFile = @"C:\ProgramData\Dorderex\data\dorderex.db";
        private const string UpdatesFolder = @"C:\ProgramData\Dorderex\updates";
        private const string KeysFolder = @"C:\ProgramData\Dorderex\keys";
        private const string LogsFolder = @"C:\ProgramData\Dorderex\logs";
        /// <summary>
        /// Shown only as a suggestion; nothing here creates or inspects this folder.
        /// </summary>
        private const string RecommendedBackupFolder = @"C:\Backups\Dorderex";

        /// <summary>
        /// Emitted unencoded as raw markup on every render. The raw string literal strips the
        /// closing delimiter's indentation from each line. For layout, .bk-summary shows four cards
        /// per row, drops to two at a viewport width of 1100px or less, and drops to one at 560px
        /// or less. .bk-info-grid goes from two columns to one at 991.98px or less, so the six
        /// folder items show as three rows on wide screens and six rows on narrow ones.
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

                .pg-title {
                    margin: 0 0 5px;
                    color: #fff;
                    font-weight: 950;
                    font-size: clamp(1.7rem, 2.8vw, 2.25rem);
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

                .bk-summary {
                    display: grid;
                    grid-template-columns: repeat(4, minmax(0, 1fr));
                    gap: 10px;
                    margin-bottom: 14px;
                }

                .bk-summary-card {
                    border-radius: 16px;
                    background: rgba(255,255,255,0.05);
                    border: 1px solid rgba(255,255,255,0.12);
                    padding: 12px 14px;
                    box-shadow: 0 10px 26px rgba(0,0,0,.14);
                    min-width: 0;
                }

                .bk-summary-label {
                    font-size: .76rem;
                    font-weight: 900;
                    color: rgba(234,242,255,.60);
                    text-transform: uppercase;
                    letter-spacing: .06em;
                    margin-bottom: 6px;
                }

                .bk-summary-value {
                    font-size: 1.18rem;
                    font-weight: 950;
                    color: #fff;
                    line-height: 1.1;
                    word-break: break-word;
                }

                .bk-summary-sub {
                    color: rgba(234,242,255,.68);
                    font-weight: 760;
                    font-size: .9rem;
                    line-height: 1.35;
                    margin-top: 4px;
                }

                .bk-card {
                    border-radius: 18px;
                    background: rgba(255,255,255,0.05);
                    border: 1px solid rgba(255,255,255,0.12);
                    box-shadow: 0 10px 26px rgba(0,0,0,.14);
                    padding: 16px;
                }

                .bk-card-title {
                    font-weight: 950;
                    color: #fff;
                    font-size: 1.05rem;
                    margin-bottom: 4px;
                }

                .bk-card-sub {
                    color: rgba(234,242,255,.70);
                    font-weight: 760;
                    line-height: 1.45;
                    font-size: .94rem;
                }

                .bk-divider {
                    height: 1px;
                    background: rgba(255,255,255,0.12);
                    margin: 14px 0;
                }

                .bk-badge-soft {
                    display: inline-flex;
                    align-items: center;
                    padding: 6px 10px;
                    border-radius: 999px;
                    border: 1px solid rgba(56,189,248,0.22);
                    background: rgba(56,189,248,0.10);
                    color: rgba(234,242,255,0.92);
                    font-weight: 900;
                    font-size: .82rem;
                }

                .bk-kpi {
                    border-radius: 14px;
                    border: 1px solid rgba(255,255,255,0.10);
                    background: rgba(255,255,255,0.04);
                    padding: 12px;
                    height: 100%;
                }

                .bk-kpi-label {
                    font-size: .76rem;
                    font-weight: 900;
                    color: rgba(234,242,255,.60);
                    text-transform: uppercase;
                    letter-spacing: .06em;
                    margin-bottom: 6px;
                }

                .bk-kpi-value {
                    font-weight: 950;
                    color: #fff;
                    line-height: 1.2;
                    word-break: break-word;
                }

                .bk-path,
                .bk-inline-path {
                    font-family: ui-monospace, SFMono-Regular, Menlo, Consolas, monospace;
                    font-size: .94rem;
                    color: rgba(234,242,255,0.94);
                    word-break: break-word;
                }

                .bk-path {
                    margin-top: 4px;
                    padding: 9px 11px;
                    border-radius: 12px;
                    border: 1px solid rgba(255,255,255,0.10);
                    background: rgba(255,255,255,0.045);
                }

                .bk-info-grid {
                    display: grid;
                    grid-template-columns: repeat(2, minmax(0, 1fr));
                    gap: 12px;
                }

                .bk-info-item {
                    border-radius: 14px;
                    border: 1px solid rgba(255,255,255,0.10);
                    background: rgba(255,255,255,0.04);
                    padding: 12px;
                }

                .bk-info-title {
                    font-weight: 950;
                    margin-bottom: 6px;
                    color: rgba(234,242,255,0.94);
                }

                .bk-panel {
                    border-radius: 14px;
                    border: 1px solid rgba(255,255,255,0.10);
                    background: rgba(255,255,255,0.04);
                    padding: 14px;
                    height: 100%;
                }

                .bk-panel-title {
                    font-weight: 950;
                    margin-bottom: 10px;
                    color: rgba(234,242,255,0.94);
                }

                .bk-check-list {
                    margin: 0;
                    padding-left: 1.1rem;
                    color: rgba(234,242,255,0.84);
                }

                    .bk-check-list li {
                        margin-bottom: 8px;
                    }

                .bk-step-list {
                    display: grid;
                    gap: 12px;
                }

                .bk-step {
                    display: flex;
                    gap: 12px;
                    align-items: flex-start;
                    border-radius: 14px;
                    border: 1px solid rgba(255,255,255,0.10);
                    background: rgba(255,255,255,0.04);
                    padding: 12px;
                }

                .bk-step-num {
                    width: 32px;
                    height: 32px;
                    min-width: 32px;
                    border-radius: 999px;
                    display: flex;
                    align-items: center;
                    justify-content: center;
                    font-weight: 950;
                    color: rgba(234,242,255,0.96);
                    background: rgba(56,189,248,0.14);
                    border: 1px solid rgba(56,189,248,0.20);
                }

                .bk-step-title {
                    font-weight: 950;
                    color: rgba(234,242,255,0.95);
                }

                .bk-restore-box {
                    border-radius: 14px;
                    border: 1px solid rgba(255,255,255,0.10);
                    background: rgba(255,255,255,0.04);
                    padding: 14px;
                }

                .bk-restore-title {
                    font-weight: 950;
                    color: rgba(234,242,255,0.95);
                    margin-bottom: 10px;
                }

                .bk-ordered {
                    margin: 0;
                    padding-left: 1.2rem;
                    color: rgba(234,242,255,0.84);
                }

                    .bk-ordered li {
                        margin-bottom: 8px;
                    }

                .bk-note {
                    border-radius: 12px;
                    border: 1px solid rgba(250,204,21,0.22);
                    background: rgba(250,204,21,0.08);
                    color: rgba(252,244,203,0.94);
                    padding: 12px;
                    font-weight: 800;
                    line-height: 1.45;
                }

                .bk-note-blue {
                    border-radius: 12px;
                    border: 1px solid rgba(56,189,248,0.22);
                    background: rgba(56,189,248,0.08);
                    color: rgba(220,244,255,0.94);
                    padding: 12px;
                    font-weight: 800;
                    line-height: 1.45;
                }

                @media (max-width: 1100px) {
                    .bk-summary {
                        grid-template-columns: repeat(2, minmax(0, 1fr));
                    }
                }

                @media (max-width: 991.98px) {
                    .bk-info-grid {
                        grid-template-columns: 1fr;
                    }
                }

                @media (max-width: 560px) {
                    .bk-summary {
                        grid-template-columns: 1fr;
                    }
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
            </style>
            """;

        /// <summary>
        /// Sequence numbers here, 0 through 9, belong to fixed code positions because the renderer
        /// diffs frames by them. They must not be computed or reused. The two mode branches use
        /// different region numbers, 7 and 8. If the mode changes between renders, one region is
        /// removed and the other inserted, rather than mismatched frames being patched together.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // ChildContent is a render fragment that runs against its own builder, so its sequence
            // 2 is numbered apart from the outer frames 0, 1 and 3.
            builder.AddAttribute(1, nameof(PageTitle.ChildContent),
                (RenderFragment)(title => title.AddContent(2, "Backups & Data Protection | Dorderex")));
            builder.CloseComponent();

            // Raw markup is not HTML-encoded, so the style element reaches the DOM as written.
            // Because the string is constant, the frame compares equal between renders.
            builder.AddMarkupContent(3, PageStyles);

            // This shell div stays open until the final CloseElement and wraps the header, the
            // chosen guide and the checklist.
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "db-shell");
            // Static header markup with a back link to the settings page; nothing in it depends on
            // state, so it is a single markup frame.
            builder.AddMarkupContent(6,
                "<section class=\"pg-hero\"><div class=\"pg-hero-top\"><div class=\"pg-hero-main\">" +
                "<a class=\"pg-back-link\" href=\"/owner/settings\"><i class=\"bi bi-arrow-left\"></i> <span>Back to Settings</span></a>" +
                "<p class=\"pg-sub\">Understand where your data lives and how to protect it.</p>" +
                "</div></div></section>");

            // Only one guide is rendered per pass; the checklist below branches on the same flag,
            // so both agree within one render.
            if (AppMode.IsLocal)
            {
                // The region restarts numbering, so RenderLocalGuide can begin its own frames at 0
                // without colliding with the outer 0–9.
                builder.OpenRegion(7);
                RenderLocalGuide(builder);
                builder.CloseRegion();
            }
            else
            {
                builder.OpenRegion(8);
                RenderCloudGuide(builder);
                builder.CloseRegion();
            }

            // The checklist appears in both modes; only two of its items depend on the mode.
            builder.OpenRegion(9);
            RenderSupportChecklist(builder);
            builder.CloseRegion();

            // Closes the shell div opened at sequence 4; every Open above has a matching Close,
            // and the builder needs that balance.
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the local-install guide as eight cards in order: summary tiles, the key database
        /// file, an installation overview with two tiles, the folder grid, backup priorities,
        /// manual backup steps, restore steps and a backup routine. It is static because it uses
        /// only constants and never reads AppMode. Its sequence numbers 0–57 are local to the
        /// region opened by the caller.
        /// </summary>
        private static void RenderLocalGuide(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "bk-summary");
            // Each card passes its own sequence, 2 to 5, which AddSummaryCard turns into a region.
            // The helper's inner numbering therefore starts over for every card, even though all
            // four use the same inner numbers.
            AddSummaryCard(builder, 2, "Mode", "Local", "Data is stored on this computer");
            AddSummaryCard(builder, 3, "Highest Priority", "Database File", "This is the most important backup target");
            // Long path values wrap inside the card because the value class breaks words.
            AddSummaryCard(builder, 4, "Database Path", DatabaseFile, "Primary local data file");
            AddSummaryCard(builder, 5, "Recommended Backup Target", RecommendedBackupFolder, "Prefer a second drive or cloud-backed folder");
            builder.CloseElement();

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "bk-card p-3 mb-3");
            builder.AddMarkupContent(8,
                "<div class=\"bk-card-title\">What Matters Most</div>" +
                "<div class=\"bk-card-sub mb-3\">If you only back up one thing, back up your database file.</div>");
            // The path goes through AddContent inside the helper, so it is encoded as text rather
            // than parsed as HTML.
            AddTextDiv(builder, 9, "bk-path", DatabaseFile);
            builder.AddMarkupContent(10,
                "<div class=\"bk-note mt-3\">This file contains your products, sales, and settings. " +
                "If you lose it without a backup, your data cannot be recovered.</div>");
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "bk-card p-3 mb-3");
            // The title, description, badge and divider form one markup frame; the dynamic tiles
            // that follow are real elements, so they can carry the path constants as text.
            builder.AddMarkupContent(13,
                "<div class=\"d-flex flex-wrap justify-content-between align-items-start gap-2\"><div>" +
                "<div class=\"bk-card-title\">Local Installation Overview</div>" +
                "<div class=\"bk-card-sub\">Your Dorderex Local data is stored on this computer. You are responsible for backups " +
                "unless you also use a separate sync or server-based backup process.</div></div>" +
                "<div class=\"bk-badge-soft\">Local install</div></div>" +
                "<div class=\"bk-divider\"></div>");
            // The row holds two tiles; each AddKpi wraps itself in a column div with the col-12
            // and col-md-6 classes.
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "row g-2");
            AddKpi(builder, 16, "Program Data Root", ProgramDataRoot, "Shared local storage used by Dorderex Local");
            AddKpi(builder, 17, "Recommended Backup Target", RecommendedBackupFolder, "Prefer a second drive, external drive, or cloud-backed folder");
            // The first close ends the row opened at 14, the second the card opened at 11.
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "bk-card p-3 mb-3");
            builder.AddMarkupContent(20,
                "<div class=\"bk-card-title\">Common Dorderex Local Folders</div>" +
                "<div class=\"bk-card-sub mb-3\">These are the typical folders used by Dorderex Local on this PC.</div>");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "bk-info-grid");
            // Six path items fill the grid; each item's title, path and note are their own regions
            // inside AddPathItem.
            AddPathItem(builder, 23, "Program data", ProgramDataRoot, "Main shared folder for local Dorderex storage.");
            AddPathItem(builder, 24, "Database folder", DatabaseFolder, "Contains the active local database.");
            AddPathItem(builder, 25, "Database file", DatabaseFile, "Primary file to back up for local data protection.");
            AddPathItem(builder, 26, "Updates folder", UpdatesFolder, "Downloaded update and install package storage.");
            AddPathItem(builder, 27, "Data protection keys", KeysFolder, "Used for protected local app state and security data.");
            AddPathItem(builder, 28, "Logs", LogsFolder, "Useful when troubleshooting startup or update issues.");
            builder.CloseElement();
            builder.CloseElement();

            // A single markup frame. Its folder names are typed as literal text and are not linked
            // to the path constants, so changing a constant does not change these list items. In
            // this normal string, each doubled backslash produces one backslash.
            builder.AddMarkupContent(29,
                "<div class=\"bk-card p-3 mb-3\"><div class=\"bk-card-title\">What Should Be Backed Up</div>" +
                "<div class=\"bk-card-sub mb-3\">For Local installs, the most important backup is usually the local database file.</div>" +
                "<div class=\"row g-3\">" +
                "<div class=\"col-12 col-md-4\"><div class=\"bk-panel\"><div class=\"bk-panel-title\">Highest priority</div>" +
                "<ul class=\"bk-check-list\"><li><strong>Local database file</strong></li>" +
                "<li>Any exported CSV or report files</li>" +
                "<li>Local receipt or logo assets if stored on this PC</li></ul></div></div>" +
                "<div class=\"col-12 col-md-4\"><div class=\"bk-panel\"><div class=\"bk-panel-title\">Recommended</div>" +
                "<ul class=\"bk-check-list\"><li>ProgramData\\Dorderex\\data</li>" +
                "<li>ProgramData\\Dorderex\\keys</li>" +
                "<li>Important custom templates or local config</li></ul></div></div>" +
                "<div class=\"col-12 col-md-4\"><div class=\"bk-panel\"><div class=\"bk-panel-title\">Usually not required</div>" +
                "<ul class=\"bk-check-list\"><li>Update package cache</li>" +
                "<li>Temporary files</li>" +
                "<li>Installer EXE after install</li></ul></div></div>" +
                "</div></div>");

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "bk-card p-3 mb-3");
            builder.AddMarkupContent(32,
                "<div class=\"bk-card-title\">Manual Backup Guide</div>" +
                "<div class=\"bk-card-sub mb-3\">Use these steps before hardware changes, Windows reinstalls, or major Dorderex updates.</div>");
            // Steps 1 and 5 have no path, so they are plain markup. Steps 2 to 4 go through
            // AddPathStep to get a path box. All five share the .bk-step layout so they line up.
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "bk-step-list");
            builder.AddMarkupContent(35,
                "<div class=\"bk-step\"><div class=\"bk-step-num\">1</div>" +
                "<div><div class=\"bk-step-title\">Close Dorderex Local completely</div>" +
                "<div class=\"bk-card-sub\">Make sure the app is fully closed before copying the database file.</div></div></div>");
            // A null note makes AddPathStep skip the description line, so this step shows only its
            // title and path.
            AddPathStep(builder, 36, "2", "Open the database folder", DatabaseFolder, null);
            AddPathStep(builder, 37, "3", "Copy the database file", DatabaseFile,
                "Paste it into a dated folder on another drive or protected backup location.");
            AddPathStep(builder, 38, "4", "Optionally back up keys and config folders", KeysFolder,
                "Helpful if your setup uses protected local keys or stored local state.");
            // Step numbers are literal text in these strings and in the number arguments above, so
            // adding or removing a step means renumbering all of them by hand.
            builder.AddMarkupContent(39,
                "<div class=\"bk-step\"><div class=\"bk-step-num\">5</div>" +
                "<div><div class=\"bk-step-title\">Label the backup clearly</div>" +
                "<div class=\"bk-card-sub\">Example: <strong>DorderexBackup-2026-03-09</strong></div></div></div>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "bk-card p-3 mb-3");
            builder.AddMarkupContent(42,
                "<div class=\"bk-card-title\">Restore Guide</div>" +
                "<div class=\"bk-card-sub mb-3\">Restore should only be done when Dorderex Local is closed.</div>");
            // The restore box sits inside the card opened at 40; the warning note at 56 is added
            // after the box closes, so it sits below the box but still in the card.
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "bk-restore-box");
            builder.AddMarkupContent(45, "<div class=\"bk-restore-title\">Recommended restore sequence</div>");
            builder.OpenElement(46, "ol");
            builder.AddAttribute(47, "class", "bk-ordered");
            builder.AddMarkupContent(48, "<li>Close Dorderex Local.</li>");
            // This item is built from elements rather than markup so the folder constant can be
            // inserted as encoded text. The result is the text "Go to", the path in a monospace
            // span, and a full stop.
            builder.OpenElement(49, "li");
            builder.AddContent(50, "Go to ");
            builder.OpenElement(51, "span");
            builder.AddAttribute(52, "class", "bk-inline-path");
            builder.AddContent(53, DatabaseFolder);
            builder.CloseElement();
            builder.AddContent(54, ".");
            builder.CloseElement();
            // Four li elements in one markup frame; they land inside the ol because the ol is
            // closed only after this frame.
            builder.AddMarkupContent(55,
                "<li>Rename the current database file so you keep a fallback copy.</li>" +
                "<li>Copy your backup database into the same folder.</li>" +
                "<li>Rename the backup file to match the expected live database filename.</li>" +
                "<li>Open Dorderex Local and verify products, settings, and recent sales.</li>");
            // Closes the ol first, then the restore box.
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(56,
                "<div class=\"bk-note mt-3\">Keep both the old database and the restored backup until you confirm everything is working.</div>");
            // Closes the restore card opened at 40.
            builder.CloseElement();

            // The routine card is entirely static, so it is one markup frame with three panels in
            // a responsive row.
            builder.AddMarkupContent(57,
                "<div class=\"bk-card p-3 mb-3\"><div class=\"bk-card-title\">Recommended Backup Routine</div>" +
                "<div class=\"bk-card-sub mb-3\">A simple routine helps protect against drive failure, hardware issues, or accidental deletion.</div>" +
                "<div class=\"row g-3\">" +
                "<div class=\"col-12 col-md-4\"><div class=\"bk-panel\"><div class=\"bk-panel-title\">Daily</div>" +
                "<div class=\"bk-card-sub\">Back up the database after a day with sales activity.</div></div></div>" +
                "<div class=\"col-12 col-md-4\"><div class=\"bk-panel\"><div class=\"bk-panel-title\">Weekly</div>" +
                "<div class=\"bk-card-sub\">Copy a full backup to an external drive or cloud-backed folder.</div></div></div>" +
                "<div class=\"col-12 col-md-4\"><div class=\"bk-panel\"><div class=\"bk-panel-title\">Before major changes</div>" +
                "<div class=\"bk-card-sub\">Create a backup before updates, migrations, hardware swaps, or OS work.</div></div></div>" +
                "</div></div>");
        }

        /// <summary>
        /// Builds the cloud guide as four sections: summary tiles and three static markup cards. It
        /// uses none of the path constants, so nothing on this branch shows a local folder.
        /// </summary>
        private static void RenderCloudGuide(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "bk-summary");
            AddSummaryCard(builder, 2, "Mode", "Cloud", "Hosted experience");
            // "None" is a fixed label; no check of the local disk is made.
            AddSummaryCard(builder, 3, "Local DB File", "None", "No local dorderex.db on this PC");
            AddSummaryCard(builder, 4, "Best Practice", "Export Records", "Keep copies of important business data");
            AddSummaryCard(builder, 5, "Protection", "Access Control", "Users, roles, and login security matter most");
            builder.CloseElement();

            // Sequence numbers 6 to 8 are local to this method's region, so they may repeat
            // numbers used in RenderLocalGuide.
            builder.AddMarkupContent(6,
                "<div class=\"bk-card p-3 mb-3\"><div class=\"d-flex flex-wrap justify-content-between align-items-start gap-2\"><div>" +
                "<div class=\"bk-card-title\">Cloud / Web App Overview</div>" +
                "<div class=\"bk-card-sub\">You are using the Dorderex web experience. Data is not stored as a local desktop database " +
                "on this computer in the same way as Dorderex Local.</div></div>" +
                "<div class=\"bk-badge-soft\">Cloud app</div></div>" +
                "<div class=\"bk-divider\"></div>" +
                "<div class=\"bk-note-blue\">The Local install paths and manual database-file backup steps do not apply to the cloud version.</div>" +
                "</div>");

            builder.AddMarkupContent(7,
                "<div class=\"bk-card p-3 mb-3\"><div class=\"bk-card-title\">What This Means for Cloud Users</div>" +
                "<div class=\"bk-card-sub mb-3\">In the web version, your workspace data is managed through the hosted Dorderex environment " +
                "rather than a local ProgramData folder on this PC.</div>" +
                "<div class=\"row g-3\">" +
                "<div class=\"col-12 col-md-4\"><div class=\"bk-panel\"><div class=\"bk-panel-title\">No local database file</div>" +
                "<div class=\"bk-card-sub\">There is no local <span class=\"bk-inline-path\">dorderex.db</span> file to copy from this device.</div></div></div>" +
                "<div class=\"col-12 col-md-4\"><div class=\"bk-panel\"><div class=\"bk-panel-title\">Exports still matter</div>" +
                "<div class=\"bk-card-sub\">You should still export reports, CSVs, or key business records when needed.</div></div></div>" +
                "<div class=\"col-12 col-md-4\"><div class=\"bk-panel\"><div class=\"bk-panel-title\">Use account access controls</div>" +
                "<div class=\"bk-card-sub\">Protect your login, users, and permissions since access is cloud-based.</div></div></div>" +
                "</div></div>");

            builder.AddMarkupContent(8,
                "<div class=\"bk-card p-3 mb-3\"><div class=\"bk-card-title\">Recommended for Cloud Workspaces</div>" +
                "<div class=\"bk-card-sub mb-3\">Even though the app is hosted, it is still smart to keep copies of important business data.</div>" +
                "<ul class=\"bk-check-list mb-0\"><li>Export reports regularly for accounting or archive purposes</li>" +
                "<li>Keep copies of important CSV exports outside the app</li>" +
                "<li>Review user access and roles regularly</li>" +
                "<li>Keep billing and workspace contact details up to date</li></ul></div>");
        }

        /// <summary>
        /// Unlike the guide builders, this is an instance method because it reads AppMode. Four
        /// items appear in every mode, and local mode adds two more, so the list has six items in
        /// local mode and four in cloud mode.
        /// </summary>
        private void RenderSupportChecklist(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "bk-card p-3");
            builder.AddMarkupContent(2,
                "<div class=\"bk-card-title\">Support Checklist</div>" +
                "<div class=\"bk-card-sub mb-3\">If you ever need help, gather these details first.</div>");
            builder.OpenElement(3, "ul");
            builder.AddAttribute(4, "class", "bk-check-list mb-0");
            builder.AddMarkupContent(5, "<li>Current Dorderex version</li><li>Whether you are using Local or Cloud</li>");
            // Sequence 6 exists only in local mode. Leaving a gap is allowed, and since the number
            // is tied to this code position, the diff treats the pair as inserted or removed as a
            // unit.
            if (AppMode.IsLocal)
            {
                builder.AddMarkupContent(6, "<li>Path to the database file</li><li>Date of the most recent good backup</li>");
            }
            // Added after the optional items, so the local-only lines always appear in the middle
            // of the list.
            builder.AddMarkupContent(7, "<li>Whether you can open the app normally</li><li>What action you were taking when the issue happened</li>");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Writes one div with the given class and encoded text. The div is wrapped in a region
        /// under the caller's sequence number, so its fixed inner numbers 0 to 2 never collide with
        /// the caller's frames. The card, tile, item and step helpers all put their labels, values,
        /// paths and notes through this method.
        /// </summary>
        private static void AddTextDiv(RenderTreeBuilder builder, int sequence, string cssClass, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", cssClass);
            builder.AddContent(2, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Draws one summary tile. The caller's number becomes the outer region. Inside it, the div
        /// is frame 0 and its class is frame 1, then label, value and note are regions 2, 3 and 4.
        /// For example, the Mode card at 2 holds region 2 with div 0; its label is region 2 inside
        /// that, with its own div 0, class 1 and text 2. So the same small numbers repeat safely at
        /// each level.
        /// </summary>
        private static void AddSummaryCard(RenderTreeBuilder builder, int sequence, string label, string value, string note)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "bk-summary-card");
            AddTextDiv(builder, 2, "bk-summary-label", label);
            AddTextDiv(builder, 3, "bk-summary-value", value);
            AddTextDiv(builder, 4, "bk-summary-sub", note);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Draws one tile inside its own column div, so the caller only needs a row container. The
        /// note uses the description class plus a top margin, to match the path items.
        /// </summary>
        private static void AddKpi(RenderTreeBuilder builder, int sequence, string label, string value, string note)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12 col-md-6");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "bk-kpi");
            AddTextDiv(builder, 4, "bk-kpi-label", label);
            AddTextDiv(builder, 5, "bk-kpi-value", value);
            AddTextDiv(builder, 6, "bk-card-sub mt-2", note);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Draws one folder entry: a title, the path in a monospace box, and a note. The three
        /// pieces are regions 2 to 4 inside the item's div.
        /// </summary>
        private static void AddPathItem(RenderTreeBuilder builder, int sequence, string title, string path, string note)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "bk-info-item");
            AddTextDiv(builder, 2, "bk-info-title", title);
            AddTextDiv(builder, 3, "bk-path", path);
            AddTextDiv(builder, 4, "bk-card-sub mt-2", note);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Draws one numbered step with a path. The number is a string and is written into the
        /// round badge as plain text. The title, path and optional note sit in an inner div next to
        /// the badge. A null note skips sequence 6 entirely, but an empty string still renders an
        /// empty description div.
        /// </summary>
        private static void AddPathStep(RenderTreeBuilder builder, int sequence, string number, string title, string path, string? note)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "bk-step");
            AddTextDiv(builder, 2, "bk-step-num", number);
            builder.OpenElement(3, "div");
            AddTextDiv(builder, 4, "bk-step-title", title);
            AddTextDiv(builder, 5, "bk-path mt-1", path);
            // Only null is tested, so callers must pass null rather than an empty string to hide
            // the description.
            if (note != null)
            {
                AddTextDiv(builder, 6, "bk-card-sub mt-2", note);
            }
            // The first close ends the inner text div, the second the step container.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// A render mode attribute whose Mode is interactive server rendering. Applying it to the
        /// page makes the component's events and rerenders run on the server over a live
        /// connection. Because it is private and nested, only this class can apply it, which the
        /// class-level attribute above does through the class name.
        /// </summary>
        private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
        {
            public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
        }
    }
}
