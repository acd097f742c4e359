/*
 * Renders the platform admin landing page: a page title, a hero banner, four count cards that link
 * to admin sections, a grid of action links, and an inline stylesheet. On initialization it first
 * confirms that the signed-in user holds the DorderexAdmin role, and redirects to /login with a
 * full reload if not. Only after that does it open a short-lived database context to count
 * workspaces, public address settings, domains and licenses into private fields. Setting IsLoading
 * to false then makes BuildRenderTree swap the loading placeholder for the cards and links. The
 * render tree is built by hand with RenderTreeBuilder calls rather than Razor markup.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;
using Dorderex.UI.Layout.Admin;

namespace Dorderex.UI.Pages.DorderexAdmin;

[Layout(typeof(DorderexAdminLayout))]
[Route("/dorderex-admin")]
[Authorize]
[RenderModeInteractiveServer]
public class AdminIndex : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private UserManager<ApplicationUser> UserManager { get; set; } = default!;
    [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; } = default!;
    /// <summary>
    /// A factory lets each load create and dispose its own context instead of holding one for the
    /// lifetime of the interactive circuit.
    /// </summary>
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;

    /// <summary>
    /// Starts true so renders before initialization finishes show the placeholder. It stays true if
    /// the admin check fails, because initialization returns before clearing it.
    /// </summary>
    private bool IsLoading = true;

    /// <summary>
    /// The counts below are filled once by OnInitializedAsync and stay zero until then.
    /// </summary>
    private int TotalWorkspaces;
    private int PendingPublicAddresses;
    private int ActivePublicAddresses;
    private int CustomDomains;
    private int TotalLicenses;

    /// <summary>
    /// Static HTML written as raw markup; it appears in both the loading and loaded states.
    /// </summary>
    private const string HeroMarkup = """
        <section class="sx-admin-hero"><div><div class="sx-kicker"><i class="bi bi-shield-lock"></i>
                        Dorderex Platform Admin
                    </div>
                    <h1>Admin Overview</h1>
                    <p>Manage customers, public addresses, domains, plans, and platform operations.</p></div></section>
        """;

    /// <summary>
    /// Added only after loading completes, below the stat cards.
    /// </summary>
    private const string ActionsMarkup = """
        <div class="sx-grid mt-3"><a class="sx-action-card" href="/dorderex-admin/customers"><i class="bi bi-buildings"></i>
                        <div><strong>Customers</strong>
                            <span>View all workspaces and customer accounts.</span></div></a>

                    <a class="sx-action-card" href="/dorderex-admin/public-addresses"><i class="bi bi-globe2"></i>
                        <div><strong>Public Addresses</strong>
                            <span>Confirm Dorderex public addresses after setup.</span></div></a>

                    <a class="sx-action-card" href="/dorderex-admin/domains"><i class="bi bi-link-45deg"></i>
                        <div><strong>Domains</strong>
                            <span>Manage customer custom domains and SSL status.</span></div></a>

                    <a class="sx-action-card" href="/dorderex-admin/billing"><i class="bi bi-credit-card"></i>
                        <div><strong>Billing</strong>
                            <span>Review Stripe customers, subscriptions, and plans.</span></div></a>

                    <a class="sx-action-card" href="/dorderex-admin/licenses"><i class="bi bi-key"></i>
                        <div><strong>Licenses</strong>
                            <span>Manage local licenses, activations, and revocations.</span></div></a>

                    <a class="sx-action-card" href="/dorderex-admin/activity"><i class="bi bi-activity"></i>
                        <div><strong>Activity</strong>
                            <span>Review platform audit logs and admin activity.</span></div></a>

                    <a class="sx-action-card" href="/dorderex-admin/system"><i class="bi bi-hdd-network"></i>
                        <div><strong>System</strong>
                            <span>Database, Stripe, environment, and health checks.</span></div></a></div>
        """;

    /// <summary>
    /// Emitted after the shell div on every render. The 900px media query collapses both the stat
    /// grid and the action grid to a single column.
    /// </summary>
    private const string StyleMarkup = """
        <style>
            .sx-admin-shell {
                width: 100%;
                max-width: 1475px;
                margin: 0 auto;
                padding: 10px 0 28px;
            }

            .sx-admin-hero {
                border-radius: 22px;
                border: 1px solid rgba(255,255,255,.10);
                background: linear-gradient(135deg, rgba(15,23,42,.92), rgba(30,64,175,.26));
                padding: 26px;
                margin-bottom: 16px;
                box-shadow: 0 18px 42px rgba(2,6,23,.18);
            }

            .sx-kicker {
                display: inline-flex;
                align-items: center;
                gap: 8px;
                color: #bfdbfe;
                font-weight: 950;
                margin-bottom: 8px;
            }

            .sx-admin-hero h1 {
                color: #fff;
                font-weight: 950;
                margin: 0 0 6px;
            }

            .sx-admin-hero p {
                color: rgba(234,242,255,.72);
                font-weight: 760;
                margin: 0;
            }

            .sx-stat-grid {
                display: grid;
                grid-template-columns: repeat(4, minmax(0, 1fr));
                gap: 12px;
            }

            .sx-card,
            .sx-stat-card,
            .sx-action-card {
                border-radius: 18px;
                border: 1px solid rgba(255,255,255,.10);
                background: linear-gradient(180deg, rgba(255,255,255,.055), rgba(255,255,255,.035));
                box-shadow: 0 16px 34px rgba(2,6,23,.14);
                text-decoration: none;
            }

            .sx-stat-card {
                padding: 18px;
                display: grid;
                gap: 4px;
            }

                .sx-stat-card span,
                .sx-stat-card small,
                .sx-action-card span {
                    color: rgba(234,242,255,.68);
                    font-weight: 800;
                }

                .sx-stat-card strong {
                    color: #fff;
                    font-size: 2rem;
                    font-weight: 950;
                    line-height: 1.1;
                }

            .sx-grid {
                display: grid;
                grid-template-columns: repeat(auto-fit, minmax(280px, 1fr));
                gap: 12px;
            }

            .sx-action-card {
                display: flex;
                gap: 14px;
                align-items: center;
                padding: 18px;
            }

                .sx-action-card i {
                    width: 46px;
                    height: 46px;
                    border-radius: 16px;
                    display: grid;
                    place-items: center;
                    background: rgba(59,130,246,.14);
                    color: #dbeafe;
                    font-size: 1.25rem;
                }

                .sx-action-card strong {
                    display: block;
                    color: #fff;
                    font-weight: 950;
                    margin-bottom: 2px;
                }

            @media (max-width: 900px) {
                .sx-stat-grid,
                .sx-grid {
                    grid-template-columns: 1fr;
                }
            }
        </style>
        """;

    /// <summary>
    /// Sequence numbers are fixed constants per call site so Blazor's diff can match frames across
    /// renders. The loading branch (6) and loaded branch (7 to 13) use distinct numbers, so
    /// switching states replaces content rather than patching it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // PageTitle takes its text through a ChildContent render fragment, which writes the
        // literal title.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Dorderex Admin")));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "sx-admin-shell");
        builder.AddMarkupContent(5, HeroMarkup);

        if (IsLoading)
        {
            builder.AddMarkupContent(6, "<div class=\"sx-card p-4\">Loading admin overview...</div>");
        }
        else
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "sx-stat-grid");
            // Each card takes its own outer sequence (9 to 12). AddStatCard restarts numbering at
            // 0 inside a region, so the four cards never share a sequence slot.
            AddStatCard(builder, 9, "/dorderex-admin/customers", "Total Customers", TotalWorkspaces, "All customer workspaces");
            AddStatCard(builder, 10, "/dorderex-admin/public-addresses", "Pending Public Addresses", PendingPublicAddresses, "Waiting for hosting confirmation");
            AddStatCard(builder, 11, "/dorderex-admin/domains", "Custom Domains", CustomDomains, "Customer-owned domains");
            AddStatCard(builder, 12, "/dorderex-admin/licenses", "Licenses", TotalLicenses, "Local installations and activations");
            builder.CloseElement();

            builder.AddMarkupContent(13, ActionsMarkup);
        }

        builder.CloseElement();
        // Placed outside the shell div, after it closes.
        builder.AddMarkupContent(14, StyleMarkup);
    }

    /// <summary>
    /// Wraps one anchor card in a region, which scopes sequences 0 to 6 to this call. For example,
    /// the card opened at outer sequence 10 has its own inner 0 to 6 that cannot clash with the
    /// card at 11. Label and caption go in as markup strings; the count goes in as content.
    /// </summary>
    private static void AddStatCard(RenderTreeBuilder builder, int sequence, string href, string label, int value, string caption)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "a");
        builder.AddAttribute(1, "class", "sx-stat-card");
        builder.AddAttribute(2, "href", href);
        builder.AddMarkupContent(3, $"<span>{label}</span>");
        builder.OpenElement(4, "strong");
        // Renders the integer's text form, e.g. 42 becomes "42".
        builder.AddContent(5, value);
        builder.CloseElement();
        builder.AddMarkupContent(6, $"<small>{caption}</small>");
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Runs three checks in order and stops at the first that fails. Any failure navigates to
    /// /login with forceLoad, so the browser makes a full request instead of routing on the client,
    /// and returns false. It returns true only for an authenticated principal that maps to a stored
    /// user in the DorderexAdmin role.
    /// </summary>
    private async Task<bool> EnsureDorderexAdminAsync()
    {
        var state = await AuthStateProvider.GetAuthenticationStateAsync();

        if (state.User?.Identity?.IsAuthenticated != true)
        {
            Nav.NavigateTo("/login", forceLoad: true);
            return false;
        }

        // Looks up the stored user from the principal's claims; the null case below is treated the
        // same as being signed out.
        var user = await UserManager.GetUserAsync(state.User);

        if (user is null)
        {
            Nav.NavigateTo("/login", forceLoad: true);
            return false;
        }

        var isAdmin = await UserManager.IsInRoleAsync(user, "DorderexAdmin");

        if (!isAdmin)
        {
            Nav.NavigateTo("/login", forceLoad: true);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Initialization runs the admin check before any database work, so the counts are never
    /// queried for a non-admin.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (!await EnsureDorderexAdminAsync())
            return;

        // await using disposes the context when the method exits, including after a failed query.
        await using var db = await DbFactory.CreateDbContextAsync();

        // The queries are awaited one after another on a single context, because an EF Core
        // context does not support concurrent operations.
        TotalWorkspaces = await db.Workspaces.CountAsync();

        // Pending means the slug is set, non-null and non-empty, but not yet active. For example,
        // slug "shop" with active false counts here. A row whose slug is null or empty falls into
        // neither this count nor the active one.
        PendingPublicAddresses = await db.WorkspacePublicSettings
            .CountAsync(x =>
                x.DorderexSubdomainSlug != null &&
                x.DorderexSubdomainSlug != "" &&
                !x.DorderexSubdomainActive);

        ActivePublicAddresses = await db.WorkspacePublicSettings
            .CountAsync(x =>
                x.DorderexSubdomainSlug != null &&
                x.DorderexSubdomainSlug != "" &&
                x.DorderexSubdomainActive);

        CustomDomains = await db.WorkspaceDomains.CountAsync();

        TotalLicenses = await db.Licenses.CountAsync();

        // Cleared last, so the re-render that follows initialization shows all the counts
        // together.
        IsLoading = false;
    }
}
