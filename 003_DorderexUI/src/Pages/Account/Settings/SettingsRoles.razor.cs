/*
 * Renders a fixed, read-only owner-portal page that explains three staff roles (Admin, Manager and
 * Cashier) and how their access compares. The class has no parameters, injected services, state or
 * event handlers. BuildRenderTree writes a page title and then two constant raw-string blocks as
 * literal markup: a style sheet and the page body. The style block defines the rl- and pg- classes
 * that the body uses, so a class renamed in one constant must be renamed in the other. Names such
 * as row, col-12, d-flex, st-btn and the bi icon classes are not defined in this block. The page
 * opts into interactive server rendering through a private nested attribute.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Dorderex.UI.Layout.Owner;

namespace Dorderex.UI.Pages.Account.Settings;

[Authorize]
[Layout(typeof(OwnerPortalLayout))]
[Route("/owner/settings/roles")]
[SettingsRoles.InteractiveServerRenderMode]
public class SettingsRoles : ComponentBase
{
    /// <summary>
    /// The style sheet is a raw string literal with no interpolation, so CSS braces stay literal
    /// and need no doubling. Indentation up to the closing quotes is stripped from every line. It
    /// is emitted as an ordinary &lt;style&gt; element rather than scoped CSS, so its rules apply
    /// to the whole document while this page is shown. The summary grid steps from four columns to
    /// two below 1100px and to one below 560px. The table keeps a 720px minimum width, and its
    /// wrapper scrolls sideways on narrower screens instead of squeezing the columns. The rl-yes,
    /// rl-no and rl-limited classes share one pill size (78px minimum width) and differ only in
    /// green, red and amber colouring.
    /// </summary>
    private const string Styles = """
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

            .rl-summary {
                display: grid;
                grid-template-columns: repeat(4, minmax(0, 1fr));
                gap: 10px;
                margin-bottom: 14px;
            }

            .rl-summary-card {
                border-radius: 16px;
                background: rgba(255,255,255,0.05);
                border: 1px solid rgba(255,255,255,0.12);
                padding: 12px 14px;
                box-shadow: 0 10px 26px rgba(0,0,0,.14);
                min-width: 0;
            }

            .rl-summary-label {
                font-size: .76rem;
                font-weight: 900;
                color: rgba(234,242,255,.60);
                text-transform: uppercase;
                letter-spacing: .06em;
                margin-bottom: 6px;
            }

            .rl-summary-value {
                font-size: 1.18rem;
                font-weight: 950;
                color: #fff;
                line-height: 1.1;
            }

            .rl-summary-sub {
                color: rgba(234,242,255,.68);
                font-weight: 760;
                font-size: .9rem;
                line-height: 1.35;
                margin-top: 4px;
            }

            .rl-card {
                border-radius: 18px;
                background: rgba(255,255,255,0.05);
                border: 1px solid rgba(255,255,255,0.12);
                box-shadow: 0 10px 26px rgba(0,0,0,.14);
                padding: 16px;
            }

            .rl-card-title {
                font-weight: 950;
                color: #fff;
                font-size: 1.05rem;
                margin-bottom: 4px;
            }

            .rl-card-sub {
                color: rgba(234,242,255,.70);
                font-weight: 760;
                line-height: 1.45;
                font-size: .94rem;
            }

            .rl-divider {
                height: 1px;
                background: rgba(255,255,255,0.12);
                margin: 14px 0;
            }

            .rl-badge-soft {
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

            .rl-role-card {
                border-radius: 16px;
                border: 1px solid rgba(255,255,255,0.10);
                background: rgba(255,255,255,0.04);
                padding: 14px;
                height: 100%;
            }

            .rl-role-icon {
                width: 42px;
                height: 42px;
                border-radius: 12px;
                display: inline-flex;
                align-items: center;
                justify-content: center;
                background: rgba(56,189,248,0.10);
                border: 1px solid rgba(56,189,248,0.18);
                color: rgba(234,242,255,0.96);
                font-size: 1.15rem;
                margin-bottom: 10px;
            }

            .rl-role-title {
                font-weight: 950;
                color: rgba(234,242,255,0.96);
                margin-bottom: 4px;
            }

            .rl-role-sub {
                color: rgba(234,242,255,0.72);
                font-weight: 750;
                line-height: 1.45;
                margin-bottom: 12px;
            }

            .rl-panel {
                border-radius: 14px;
                border: 1px solid rgba(255,255,255,0.10);
                background: rgba(255,255,255,0.04);
                padding: 14px;
                height: 100%;
            }

            .rl-panel-title {
                font-weight: 950;
                margin-bottom: 10px;
                color: rgba(234,242,255,0.94);
            }

            .rl-check-list {
                margin: 0;
                padding-left: 1.1rem;
                color: rgba(234,242,255,0.84);
            }

                .rl-check-list li {
                    margin-bottom: 8px;
                }

            .rl-table-wrap {
                overflow-x: auto;
            }

            .rl-table {
                width: 100%;
                border-collapse: collapse;
                min-width: 720px;
            }

                .rl-table thead th {
                    color: rgba(234,242,255,0.88);
                    font-weight: 900;
                    border-bottom: 1px solid rgba(255,255,255,0.10);
                    white-space: nowrap;
                    padding: 12px 10px;
                    text-align: left;
                }

                .rl-table tbody td {
                    color: rgba(234,242,255,0.84);
                    border-bottom: 1px solid rgba(255,255,255,0.06);
                    padding: 12px 10px;
                }

            .rl-yes,
            .rl-no,
            .rl-limited {
                display: inline-flex;
                align-items: center;
                justify-content: center;
                min-width: 78px;
                padding: 5px 10px;
                border-radius: 999px;
                font-weight: 900;
                font-size: .82rem;
            }

            .rl-yes {
                color: rgba(220,252,231,0.98);
                background: rgba(34,197,94,0.12);
                border: 1px solid rgba(34,197,94,0.22);
            }

            .rl-no {
                color: rgba(254,226,226,0.98);
                background: rgba(239,68,68,0.12);
                border: 1px solid rgba(239,68,68,0.22);
            }

            .rl-limited {
                color: rgba(254,243,199,0.98);
                background: rgba(245,158,11,0.12);
                border: 1px solid rgba(245,158,11,0.22);
            }

            @media (max-width: 1100px) {
                .rl-summary {
                    grid-template-columns: repeat(2, minmax(0, 1fr));
                }
            }

            @media (max-width: 560px) {
                .rl-summary {
                    grid-template-columns: 1fr;
                }

                .pg-hero-actions {
                    width: 100%;
                    margin-bottom: 12px;
                }

                    .pg-hero-actions .st-btn {
                        width: 100%;
                        justify-content: center;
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
    /// All page content is hard-coded text and is not read from any role or permission data. The
    /// figure 3 in the Roles card, the check lists and every Yes, No or Limited cell will stay as
    /// written even if the real role rules change elsewhere. The same facts appear in four places:
    /// the summary cards, the role cards, the comparison table and the recommended-use panels.
    /// These places must be edited together to stay consistent. In the table, each cell's state is
    /// shown only through its span class (rl-yes, rl-no or rl-limited), so changing a cell means
    /// changing both the word and the class. The two anchors are plain links to /owner/settings and
    /// /owner/settings/users.
    /// </summary>
    private const string Body = """
        <div class="db-shell">
            <div class="pg-hero-top">
                <div class="pg-hero-main">
                    <a href="/owner/settings" class="pg-back-link">
                        <i class="bi bi-arrow-left"></i>
                        <span>Back to Settings</span>
                    </a>

                    <p class="pg-sub">
                        Understand what each staff role can do in Dorderex and choose the simplest level of access that still fits the job.
                    </p>
                </div>

                <div class="pg-hero-actions">
                    <a href="/owner/settings/users" class="st-btn st-btn-primary">
                        <i class="bi bi-people me-2"></i>Manage Users
                    </a>
                </div>
            </div>

            <div class="rl-summary">
                <div class="rl-summary-card">
                    <div class="rl-summary-label">Roles</div>
                    <div class="rl-summary-value">3</div>
                    <div class="rl-summary-sub">Admin, Manager, and Cashier</div>
                </div>

                <div class="rl-summary-card">
                    <div class="rl-summary-label">POS Access</div>
                    <div class="rl-summary-value">All</div>
                    <div class="rl-summary-sub">Every role can use checkout tools</div>
                </div>

                <div class="rl-summary-card">
                    <div class="rl-summary-label">User Management</div>
                    <div class="rl-summary-value">Admin</div>
                    <div class="rl-summary-sub">Only Admin manages staff accounts</div>
                </div>

                <div class="rl-summary-card">
                    <div class="rl-summary-label">Permission Model</div>
                    <div class="rl-summary-value">Simple</div>
                    <div class="rl-summary-sub">Clear role-based access with less setup</div>
                </div>
            </div>

            <div class="rl-card p-3 mb-3">
                <div class="d-flex flex-wrap justify-content-between align-items-start gap-2">
                    <div>
                        <div class="rl-card-title">Role Overview</div>
                        <div class="rl-card-sub">
                            Dorderex uses simple staff roles so you can control access without extra setup complexity.
                        </div>
                    </div>

                    <div class="rl-badge-soft">
                        Current system
                    </div>
                </div>

                <div class="rl-divider"></div>

                <div class="row g-3">
                    <div class="col-12 col-md-4">
                        <div class="rl-role-card">
                            <div class="rl-role-icon"><i class="bi bi-shield-lock"></i></div>
                            <div class="rl-role-title">Admin</div>
                            <div class="rl-role-sub">
                                Full workspace access and account-level control.
                            </div>
                            <ul class="rl-check-list mb-0">
                                <li>Manage billing</li>
                                <li>Manage settings</li>
                                <li>Manage users</li>
                                <li>Access reports</li>
                                <li>Use POS and sales tools</li>
                            </ul>
                        </div>
                    </div>

                    <div class="col-12 col-md-4">
                        <div class="rl-role-card">
                            <div class="rl-role-icon"><i class="bi bi-person-gear"></i></div>
                            <div class="rl-role-title">Manager</div>
                            <div class="rl-role-sub">
                                Day-to-day operational access without full account ownership.
                            </div>
                            <ul class="rl-check-list mb-0">
                                <li>Use POS and sales tools</li>
                                <li>Manage products</li>
                                <li>View reports</li>
                                <li>Adjust settings where allowed</li>
                                <li>No account ownership tasks</li>
                            </ul>
                        </div>
                    </div>

                    <div class="col-12 col-md-4">
                        <div class="rl-role-card">
                            <div class="rl-role-icon"><i class="bi bi-person-badge"></i></div>
                            <div class="rl-role-title">Cashier</div>
                            <div class="rl-role-sub">
                                Front-counter sales access for checkout activity.
                            </div>
                            <ul class="rl-check-list mb-0">
                                <li>Use POS</li>
                                <li>Process sales</li>
                                <li>Search products</li>
                                <li>Use barcode workflows</li>
                                <li>No admin settings access</li>
                            </ul>
                        </div>
                    </div>
                </div>
            </div>

            <div class="rl-card p-3 mb-3">
                <div class="rl-card-title">Role Comparison</div>
                <div class="rl-card-sub mb-3">
                    Quick view of how the main staff roles differ.
                </div>

                <div class="rl-table-wrap">
                    <table class="rl-table">
                        <thead>
                            <tr>
                                <th>Permission</th>
                                <th>Admin</th>
                                <th>Manager</th>
                                <th>Cashier</th>
                            </tr>
                        </thead>
                        <tbody>
                            <tr>
                                <td>Use POS</td>
                                <td><span class="rl-yes">Yes</span></td>
                                <td><span class="rl-yes">Yes</span></td>
                                <td><span class="rl-yes">Yes</span></td>
                            </tr>
                            <tr>
                                <td>Manage products</td>
                                <td><span class="rl-yes">Yes</span></td>
                                <td><span class="rl-yes">Yes</span></td>
                                <td><span class="rl-no">No</span></td>
                            </tr>
                            <tr>
                                <td>View reports</td>
                                <td><span class="rl-yes">Yes</span></td>
                                <td><span class="rl-yes">Yes</span></td>
                                <td><span class="rl-no">No</span></td>
                            </tr>
                            <tr>
                                <td>Manage users</td>
                                <td><span class="rl-yes">Yes</span></td>
                                <td><span class="rl-no">No</span></td>
                                <td><span class="rl-no">No</span></td>
                            </tr>
                            <tr>
                                <td>Manage billing</td>
                                <td><span class="rl-yes">Yes</span></td>
                                <td><span class="rl-no">No</span></td>
                                <td><span class="rl-no">No</span></td>
                            </tr>
                            <tr>
                                <td>Change workspace settings</td>
                                <td><span class="rl-yes">Yes</span></td>
                                <td><span class="rl-limited">Limited</span></td>
                                <td><span class="rl-no">No</span></td>
                            </tr>
                        </tbody>
                    </table>
                </div>
            </div>

            <div class="rl-card p-3 mb-3">
                <div class="rl-card-title">Recommended Use</div>
                <div class="rl-card-sub mb-3">
                    Use the simplest role that still allows the person to do their job.
                </div>

                <div class="row g-3">
                    <div class="col-12 col-md-4">
                        <div class="rl-panel">
                            <div class="rl-panel-title">Admin</div>
                            <div class="rl-card-sub">
                                Owner, main operator, or trusted lead responsible for setup, billing, and account decisions.
                            </div>
                        </div>
                    </div>

                    <div class="col-12 col-md-4">
                        <div class="rl-panel">
                            <div class="rl-panel-title">Manager</div>
                            <div class="rl-card-sub">
                                Store manager or team lead who needs operational access without full billing control.
                            </div>
                        </div>
                    </div>

                    <div class="col-12 col-md-4">
                        <div class="rl-panel">
                            <div class="rl-panel-title">Cashier</div>
                            <div class="rl-card-sub">
                                Front-counter staff focused on sales, scanning, and checkout activity.
                            </div>
                        </div>
                    </div>
                </div>
            </div>

            <div class="rl-card p-3">
                <div class="rl-card-title">Coming Next</div>
                <div class="rl-card-sub mb-3">
                    More role controls can be added over time as Dorderex grows.
                </div>

                <ul class="rl-check-list mb-0">
                    <li>Role matrix with more detailed permissions</li>
                    <li>Permission flags by section</li>
                    <li>Default role templates</li>
                    <li>Stronger limits for reports and settings</li>
                    <li>Vendor-specific access options where needed</li>
                </ul>
            </div>
        </div>
        """;

    /// <summary>
    /// The render tree is built by hand instead of from Razor markup. The literal sequence numbers
    /// 0 to 5 let the renderer's diff match frames between renders. They must stay constant and in
    /// source order, and must not be computed at run time. Because every input is a constant, each
    /// render produces identical frames and the diff finds nothing to update.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // PageTitle sets the browser tab title. Its attributes must be added between OpenComponent
        // and CloseComponent, or the builder has no open component frame to attach them to.
        builder.OpenComponent<PageTitle>(0);
        // The cast gives the lambda a concrete RenderFragment delegate type, because AddAttribute
        // takes the value as an object here. The lambda receives its own builder, so sequence 2
        // belongs to that fragment's frames and does not clash with the outer sequence 1. The
        // title text passes through AddContent, which encodes it as text rather than markup.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Roles | Dorderex")));
        // This closes the PageTitle frame opened at sequence 0. Everything after it is a sibling
        // at the top level of this component's output.
        builder.CloseComponent();
        // This only inserts a line break as whitespace between the title component's output and
        // the style element. It has no visual effect, but it keeps its own sequence number so the
        // later frames keep theirs.
        builder.AddMarkupContent(3, "\r\n\r\n");
        // AddMarkupContent inserts the string as raw HTML. The plain AddContent overload would
        // encode it, and the <style> tags would appear on the page as visible text. Only the
        // constant Styles string is passed here, so no outside input reaches this markup.
        builder.AddMarkupContent(4, Styles);
        // The body goes in as one markup frame, just like the styles. The renderer treats it as a
        // single opaque block and never diffs inside it, which is enough because it never changes
        // between renders.
        builder.AddMarkupContent(5, Body);
    }

    /// <summary>
    /// A RenderModeAttribute subclass is needed to apply a render mode with an attribute on a class
    /// written in plain C#. The class-level [SettingsRoles.InteractiveServerRenderMode] refers to
    /// this type with the Attribute suffix dropped, as C# allows. Nesting it as private keeps the
    /// attribute available only inside this component.
    /// </summary>
    private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
    {
        /// <summary>
        /// The framework reads Mode when it decides how to host the component.
        /// RenderMode.InteractiveServer runs it on the server over a live circuit, with UI updates
        /// sent to the browser. This component declares no event handlers or state of its own, so
        /// the mode only decides where it is hosted.
        /// </summary>
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }
}
