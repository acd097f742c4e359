/*
 * Builds the owner-portal page shell by hand: a sidebar with brand, workspace card and navigation,
 * a topbar with page title, utility links and plan pill, an optional setup banner, the routed page
 * body, a loading overlay and an inline style block. On initialization it resolves a public market
 * context, sets the title from the URL and refreshes setup status. It then loads license mode
 * before workspace details, because the workspace step reads the plan and connection flags the
 * license step leaves behind. The same sequence reruns on each navigation, and Dispose releases
 * every event handler subscribed here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;

using Dorderex.App.Services;
using Dorderex.Core.AppMode;
using Dorderex.Core.Services;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.Data.Entities.Licensing;
using Dorderex.UI.Components.Shared;
using Dorderex.UI.Services; // VendorLoadingState

namespace Dorderex.UI.Layout.Owner
{
    public partial class OwnerPortalLayout : LayoutComponentBase, IDisposable
    {
        /// <summary>
        /// Injected services. The resolver supplies Market, BillingGate supplies workspace
        /// entitlements, SetupStatus drives the setup lock, DbFactory gives each loader its own
        /// short-lived context, and Nav serves both the current URL and the location-change event.
        /// </summary>
        [Inject] private PublicWorkspaceResolver PublicResolver { get; set; } = default!;
        [Inject] private IBillingGate BillingGate { get; set; } = default!;
        [Inject] private IAppMode AppMode { get; set; } = default!;
        [Inject] private SetupStatusService SetupStatus { get; set; } = default!;
        [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
        [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;

        /// <summary>
        /// Shared loading state. Its OnChange event triggers a re-render of this layout, and
        /// IsLoading and Message decide whether the overlay at the end of the render tree appears
        /// and what it says.
        /// </summary>
        [Inject]
        private VendorLoadingState LoadingState { get; set; } = default!;

        /// <summary>
        /// Fallback name shown until LoadWorkspaceAsync replaces it. The same default is restored
        /// when no user is signed in or when loading fails.
        /// </summary>
        private string WorkspaceName { get; set; } = "Dorderex Workspace";
        /// <summary>
        /// Public subdomain slug. Null or blank hides the slug line in the workspace card.
        /// </summary>
        private string? WorkspacePublicSlug { get; set; }

        /// <summary>
        /// Topbar heading. UpdatePageMeta overwrites both title and subtitle on initialization and
        /// on every navigation.
        /// </summary>
        private string PageTitle { get; set; } = "Dashboard";
        private string PageSubtitle { get; set; } = "Manage products, vendors, locations, sales, and daily operations.";

        /// <summary>
        /// Display name of the local edition plan. LoadLicenseModeAsync sets it from the license,
        /// and resets it to empty at the start of each load and on failure.
        /// </summary>
        private string LocalEditionName = "";

        /// <summary>
        /// Flags filled by LoadLicenseModeAsync. HasMarketplaceConnection feeds the mode pill, the
        /// " + Sync" plan suffix and the setup lock. IsLocalOnlyUser hides the nav menu and the POS
        /// action and forces the Account heading.
        /// </summary>
        private bool IsLocalVendorMarket;
        private bool HasMarketplaceConnection;
        /// <summary>
        /// Normalized plan key from the newest active local license, or null when none was found.
        /// LoadWorkspaceAsync prefers it over the workspace's selected plan.
        /// </summary>
        private string? LocalLicensePlan;
        private bool IsLocalOnlyUser;

        /// <summary>
        /// Shared by both loaders' database calls, so Dispose can cancel queries still in flight.
        /// </summary>
        private CancellationTokenSource _cts = new();

        /// <summary>
        /// UI toggles for the mobile sidebar, the mobile more menu and the desktop sidebar
        /// collapse. The toggle methods keep the two mobile menus from being open at the same time.
        /// </summary>
        private bool IsMobileNavOpen = false;
        private bool IsMobileMoreMenuOpen = false;
        private bool IsOwnerNavCollapsed = false;

        /// <summary>
        /// Kicker shown above the page title. Local-only users see an account-oriented label
        /// instead of the owner label.
        /// </summary>
        private string TopbarKicker => IsLocalOnlyUser ? "Account Portal" : "Owner Portal";

        /// <summary>
        /// Full plan display name from FormatPlanName, possibly ending in " + Sync". It reads "—"
        /// until the first LoadWorkspaceAsync finishes, and it also serves as the pill's tooltip.
        /// </summary>
        private string CurrentPlanName { get; set; } = "—";

        /// <summary>
        /// Shorter label for the pill. The four local plan names lose their "Local " prefix, so
        /// "Local Basic + Sync" becomes "Basic + Sync"; any other name, including "Sync" or "No
        /// plan", passes through unchanged. GetPlanClass still reads the full CurrentPlanName.
        /// </summary>
        private string TopbarPlanName => CurrentPlanName switch
        {
            "Local Vendor Market + Sync" => "Vendor Market + Sync",
            "Local Basic + Sync" => "Basic + Sync",
            "Local Vendor Market" => "Vendor Market",
            "Local Basic" => "Basic",
            _ => CurrentPlanName
        };

        private string OwnerShellClass => IsPublicOwnerContext
            ? "owner-shell owner-public-shell"
            : "owner-shell owner-dorderex-shell";

        /// <summary>
        /// Result of resolving the public workspace for this request. A non-null value switches the
        /// shell into public mode: the extra stylesheet, the market logo and name, the market slug,
        /// the light-theme classes and the public overlay class.
        /// </summary>
        private Dorderex.App.Services.PublicWorkspaceContext? Market;
        private bool IsPublicOwnerMode => Market is not null;
        private bool IsPublicOwnerContext => IsPublicOwnerMode;

        /// <summary>
        /// Exact-path headings, looked up case-insensitively by UpdatePageMeta, so "/Owner/Sales"
        /// matches "/owner/sales". Keys are leading-slash paths without a query or fragment. Paths
        /// not listed here fall through to the prefix rules in UpdatePageMeta.
        /// </summary>
        private static readonly Dictionary<string, (string Title, string Subtitle)> PageMeta
            = new(StringComparer.OrdinalIgnoreCase)
            {
                ["/owner"] = ("Dashboard", "See today’s activity, quick actions, and a snapshot of market performance."),
                ["/owner/dashboard"] = ("Dashboard", "See today’s activity, quick actions, and a snapshot of market performance."),

                ["/owner/pos"] = ("Point of Sale", "Run checkout, scan items, and complete sales quickly from one place."),

                ["/owner/products"] = ("Products", "Manage inventory, pricing, barcodes, categories, and product details."),
                ["/owner/products/new"] = ("New Product", "Create a new product with pricing, barcode, category, and inventory details."),
                ["/owner/products/import"] = ("Import Products", "Bring products in by CSV and review inventory data before saving."),

                ["/owner/sales"] = ("Sales", "Review transactions, receipts, totals, and recent sales activity."),
                ["/owner/receipts"] = ("Receipts", "View and print saved sale receipts and receipt details."),
                ["/receipt"] = ("Receipt", "Review transaction details and print a clean customer receipt."),

                ["/owner/vendors"] = ("Vendor Management", "Manage vendors, contact details, rent settings, and marketplace access."),
                ["/owner/vendor-invites"] = ("Vendor Invites", "Send and manage vendor portal invitations for your marketplace."),
                ["/owner/vendor-assignments"] = ("Vendor Assignments", "Assign vendors to locations and organize space across your marketplace."),

                ["/owner/locations"] = ("Locations", "Set up booths, shelves, cases, tables, and layout structure for your space."),
                ["/owner/locations/layout"] = ("Layout Board", "Arrange vendor locations visually and manage placement across your floor layout."),

                ["/owner/reports"] = ("Reports", "View sales, product, vendor, and operational reports for your workspace."),
                ["/owner/reports/daily"] = ("Daily Sales Report", "Review daily transaction counts, revenue, and average ticket performance."),
                ["/owner/reports/products"] = ("Product Reports", "See top-selling items, units sold, and revenue by product."),
                ["/owner/reports/vendors"] = ("Vendor Reports", "Track vendor sales, activity, and performance across your marketplace."),
                ["/owner/reports/inventory"] = ("Inventory Reports", "Review stock levels, low inventory items, and product movement."),
                ["/owner/reports/taxes"] = ("Tax Reports", "Review taxable sales, collected tax totals, and reporting data."),
                ["/owner/reports/profit"] = ("Profit Reports", "Review profit, margin, and sales performance across your workspace."),
                ["/owner/activity"] = ("Activity", "Review recent owner, staff, product, sales, vendor, and workspace activity."),
                ["/owner/events"] = ("Public Events", "Create and manage events shown on your public site."),
                ["/owner/discounts"] = ("Discounts", "Create and manage checkout discounts for eligible sales and promotions."),

                ["/owner/settings"] = ("Settings", "Configure workspace details, taxes, receipts, users, roles, hardware, sync, and backups."),
                ["/owner/settings/store"] = ("Store Settings", "Manage business name, phone, and address details for your workspace."),
                ["/owner/settings/taxes"] = ("Tax Settings", "Configure tax rate behavior and how taxes are applied in sales."),
                ["/owner/settings/receipts"] = ("Receipt Settings", "Customize receipt header, footer, and printed customer output."),
                ["/owner/settings/branding"] = ("POS & Receipt Branding Settings", "Manage your branding for the POS and receipts."),
                ["/owner/settings/users"] = ("Users", "Invite users and manage access for your workspace."),
                ["/owner/settings/roles"] = ("Roles", "Review role types and permission structure for workspace users."),
                ["/map"] = ("Public Booth Preview", "Explore the public booth preview layout, vendor spaces, and available booth locations."),
                ["/owner/settings/hardware"] = ("Hardware", "Configure scanner, printer, and device settings for local use."),
                ["/owner/settings/backups"] = ("Backups", "Manage exports, restore workflow, and backup retention."),

                ["/owner/settings/public-site"] = ("Public Site", "Configure your public storefront, vendor market page, branding, features, and custom domains."),
                ["/owner/newsletter"] = ("Newsletter Signups", "Manage newsletter subscribers, public signup activity, and visitor email signups from your public market pages."),
                ["/newsletter"] = ("Newsletter Signup", "Sign up for vendor market updates, announcements, new arrivals, and local marketplace news."),

                ["/account"] = ("Account", "Manage your sign-in, security, access, exports, and account settings."),
                ["/billing"] = ("Billing", "Manage cloud plans, local licenses, Sync, invoices, and workspace access."),
                ["/support"] = ("Support", "Get help with billing, licensing, setup, Sync, and product questions."),
                ["/onboarding"] = ("Complete Setup", "Finish the required setup steps to unlock your owner portal.")
            };

        /// <summary>
        /// Hand-written render tree. Each builder call carries a fixed literal sequence number that
        /// the renderer uses to match output between renders. Numbers therefore stay unique per
        /// call site, even in branches that never render together, and a new element needs new
        /// numbers rather than reused ones. Open and Close calls must stay balanced: shell div,
        /// backdrop, sidebar and main area, with the optional overlay nested inside the shell, then
        /// the style block.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The extra public stylesheet link is emitted only for a resolved public market. It
            // comes before the shell element, and the inline styles at the end still apply on top
            // of it.
            if (IsPublicOwnerContext)
            {
                builder.AddMarkupContent(0, "<link rel=\"stylesheet\" href=\"/_content/Dorderex.UI/css/owner-public-portal.css\">");
            }

            builder.OpenElement(1, "div");
            // Shell classes: the public or standard variant, plus is-owner-nav-collapsed while
            // collapsed. The inline styles use that class to shift the collapse button.
            builder.AddAttribute(2, "class", "st-owner-shell " + (IsPublicOwnerMode ? "st-owner-shell-public" : "st-owner-shell-dorderex") + " " + (IsOwnerNavCollapsed ? "is-owner-nav-collapsed" : ""));

            builder.OpenElement(3, "div");
            // Mobile backdrop. It gains "show" while the sidebar is open, and a click on it closes
            // the sidebar.
            builder.AddAttribute(4, "class", "st-owner-mobile-overlay " + (IsMobileNavOpen ? "show" : ""));
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseMobileNav));
            builder.CloseElement();
            builder.AddMarkupContent(6, "\r\n\r\n    ");

            // Sidebar
            builder.OpenElement(7, "aside");
            // The sidebar gains "is-open" only while the mobile sidebar is open. The desktop
            // collapse state is carried by the shell class instead.
            builder.AddAttribute(8, "class", "st-owner-sidebar " + (IsMobileNavOpen ? "is-open" : ""));

            // One label feeds both aria-label and the tooltip, so both stay in step with the
            // chevron direction chosen below.
            var collapseLabel = IsOwnerNavCollapsed ? "Expand navigation" : "Collapse navigation";

            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "type", "button");
            builder.AddAttribute(11, "class", "st-owner-sidebar-collapse");
            // Collapse button. The inline styles hide it until the sidebar is hovered or focused,
            // and hide it entirely below desktop width.
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleOwnerNavCollapsed));
            builder.AddAttribute(13, "aria-label", collapseLabel);
            builder.AddAttribute(14, "aria-expanded", !IsOwnerNavCollapsed);
            builder.AddAttribute(15, "title", collapseLabel);
            builder.OpenElement(16, "i");
            builder.AddAttribute(17, "class", "bi " + (IsOwnerNavCollapsed ? "bi-chevron-double-right" : "bi-chevron-double-left"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(18, "\n\n        ");

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "st-owner-sidebar-mobile-top");
            // Close button inside the sidebar for the mobile view. It only clears IsMobileNavOpen.
            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "type", "button");
            builder.AddAttribute(23, "class", "st-owner-sidebar-close");
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseMobileNav));
            builder.AddAttribute(25, "aria-label", "Close navigation");
            builder.AddMarkupContent(26, "<i class=\"bi bi-x-lg\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(27, "\r\n\r\n        ");

            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "st-owner-brand");
            builder.OpenElement(30, "a");
            builder.AddAttribute(31, "class", "st-owner-brand-link");
            // Brand link to the owner home. In public mode BuildOwnerUrl adds the market's
            // workspace id, and a click also closes the mobile sidebar.
            builder.AddAttribute(32, "href", BuildOwnerUrl("/owner"));
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseMobileNav));

            // Market logo and name appear only in public mode with a non-blank logo URL. A public
            // market without a logo falls back to the standard logo in the else branch, and its
            // name still appears in the workspace card.
            if (IsPublicOwnerMode && !string.IsNullOrWhiteSpace(Market?.LogoUrl))
            {
                builder.OpenElement(34, "img");
                builder.AddAttribute(35, "src", Market!.LogoUrl);
                builder.AddAttribute(36, "alt", Market.PublicName);
                builder.AddAttribute(37, "class", "st-owner-logo st-owner-market-logo");
                builder.CloseElement();

                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "st-owner-public-brand-text");
                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "st-owner-public-brand-name");
                builder.AddContent(42, Market.PublicName);
                builder.CloseElement();
                builder.AddMarkupContent(43, "\r\n\r\n                        ");
                // Fixed sub-label under the market name, styled by the public brand classes in the
                // inline styles.
                builder.AddMarkupContent(44, "<div class=\"st-owner-public-brand-sub\">\r\n                            Owner Portal\r\n                        </div>");
                builder.CloseElement();
            }
            else
            {
                // Standard logo, also used for a public market that has no logo URL.
                builder.AddMarkupContent(45, "<img src=\"_content/Dorderex.UI/images/branding/logos/dorderex-logo-silver.png\" alt=\"Dorderex\" class=\"st-owner-logo\">");
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(46, "\r\n\r\n        ");

            // Workspace card
            builder.OpenElement(47, "div");
            // Workspace card: a label, the name from LoadWorkspaceAsync, an optional slug line and
            // the mode pill.
            builder.AddAttribute(48, "class", "st-owner-workspace-card");
            builder.AddMarkupContent(49, "<div class=\"st-owner-workspace-label\">Workspace</div>\r\n            ");
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "st-owner-workspace-name");
            builder.AddContent(52, WorkspaceName);
            builder.CloseElement();

            // The slug line is shown only when a slug exists. A blank slug would otherwise render
            // as ".dorderex.com".
            if (!string.IsNullOrWhiteSpace(WorkspacePublicSlug))
            {
                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "class", "st-owner-workspace-slug");
                // A fixed domain suffix is appended to the slug. In public mode the slug comes
                // from the market context, otherwise from the user's workspace.
                builder.AddContent(55, WorkspacePublicSlug + ".dorderex.com");
                builder.CloseElement();
            }

            builder.OpenElement(56, "div");
            // Class and label come from paired helpers that test the same conditions, so class
            // "local" always goes with the text "Local". The inline styles color each of the three
            // variants.
            builder.AddAttribute(57, "class", "st-owner-mode-pill " + GetWorkspaceModeClass());
            builder.AddMarkupContent(58, "<span class=\"st-owner-mode-dot\"></span>\r\n                ");
            builder.OpenElement(59, "span");
            builder.AddContent(60, GetWorkspaceModeLabel());
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Local-only users get no navigation menu. Everyone else gets it with the current
            // collapse state, so it can render its compact form.
            if (!IsLocalOnlyUser)
            {
                builder.OpenComponent<OwnerNavMenu>(61);
                builder.AddComponentParameter(62, "IsCollapsed", IsOwnerNavCollapsed);
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.AddMarkupContent(63, "\r\n\r\n    ");

            // Main area
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "st-owner-main");

            builder.OpenElement(66, "header");
            builder.AddAttribute(67, "class", "st-owner-topbar");

            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", "st-owner-topbar-left");
            builder.OpenElement(70, "button");
            builder.AddAttribute(71, "type", "button");
            // Hamburger button for the mobile sidebar. aria-expanded reflects IsMobileNavOpen.
            builder.AddAttribute(72, "class", "st-owner-topbar-menu");
            builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleMobileNav));
            builder.AddAttribute(74, "aria-label", "Open navigation");
            builder.AddAttribute(75, "aria-expanded", IsMobileNavOpen);
            builder.AddMarkupContent(76, "<i class=\"bi bi-list\"></i>");
            builder.CloseElement();
            builder.AddMarkupContent(77, "\r\n\r\n                ");

            builder.OpenElement(78, "div");
            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "st-owner-topbar-kicker");
            builder.AddContent(81, TopbarKicker);
            builder.CloseElement();
            builder.AddMarkupContent(82, "\r\n                    ");
            builder.OpenElement(83, "div");
            builder.AddAttribute(84, "class", "st-owner-topbar-title");
            // Heading text from UpdatePageMeta. On narrow screens the inline styles hide the
            // kicker and subtitle and keep only this title.
            builder.AddContent(85, PageTitle);
            builder.CloseElement();
            builder.AddMarkupContent(86, "\r\n                    ");
            builder.OpenElement(87, "div");
            builder.AddAttribute(88, "class", "st-owner-topbar-subtitle");
            builder.AddContent(89, PageSubtitle);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(90, "\r\n\r\n            ");

            builder.OpenElement(91, "div");
            builder.AddAttribute(92, "class", "st-owner-topbar-right");
            builder.OpenElement(93, "div");
            builder.AddAttribute(94, "class", "st-owner-topbar-actions");

            // The POS shortcut exists only for users who are not local-only. Whether it is usable
            // is decided by CanUseOwnerPortalNav.
            if (!IsLocalOnlyUser)
            {
                if (CanUseOwnerPortalNav())
                {
                    // Usable state: a plain link to the POS page.
                    builder.AddMarkupContent(95, "<a class=\"st-owner-topbar-cta\" href=\"/owner/pos\"><i class=\"bi bi-upc-scan me-2\"></i>POS\r\n                            </a>");
                }
                else
                {
                    // Blocked state: a faded span that ignores pointer events, so the shortcut
                    // cannot be clicked while setup or local activation is pending.
                    builder.AddMarkupContent(96, "<span class=\"st-owner-topbar-cta disabled\" style=\"opacity:.55; pointer-events:none;\"><i class=\"bi bi-upc-scan me-2\"></i>POS\r\n                            </span>");
                }
            }

            builder.OpenElement(97, "a");
            // Account and Billing links get "active" when the current path is that page or a page
            // below it, as decided by IsCurrentPath.
            builder.AddAttribute(98, "class", GetTopbarLinkClass("/account"));
            builder.AddAttribute(99, "href", "/account");
            builder.AddMarkupContent(100, "<i class=\"bi bi-person-circle me-2\"></i>Account\r\n                    ");
            builder.CloseElement();
            builder.AddMarkupContent(101, "\r\n\r\n                    ");

            builder.OpenElement(102, "a");
            builder.AddAttribute(103, "class", GetTopbarLinkClass("/billing"));
            builder.AddAttribute(104, "href", "/billing");
            builder.AddMarkupContent(105, "<i class=\"bi bi-credit-card-2-front me-2\"></i>Billing\r\n                    ");
            builder.CloseElement();
            builder.AddMarkupContent(106, "\r\n\r\n                    ");
            // Log out is a plain link to the sign-out path. The -desktop class lets the inline
            // styles hide it on the narrowest screens, where the more menu takes over.
            builder.AddMarkupContent(107, "<a class=\"st-owner-topbar-link st-owner-topbar-link-desktop\" href=\"/signout\"><i class=\"bi bi-box-arrow-right me-2\"></i>Log out\r\n                    </a>\r\n\r\n                    ");

            // More-menu block. The inline styles show it only below 576px, and its button toggles
            // IsMobileMoreMenuOpen.
            builder.OpenElement(108, "div");
            builder.AddAttribute(109, "class", "st-owner-topbar-more");
            builder.OpenElement(110, "button");
            builder.AddAttribute(111, "type", "button");
            builder.AddAttribute(112, "class", "st-owner-topbar-link st-owner-topbar-more-btn");
            builder.AddAttribute(113, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleMobileMoreMenu));
            builder.AddMarkupContent(114, "<i class=\"bi bi-three-dots-vertical\"></i>");
            builder.CloseElement();

            // The menu body is rendered only while open. A click in the content area, any
            // navigation, or opening the sidebar closes it again.
            if (IsMobileMoreMenuOpen)
            {
                builder.OpenElement(115, "div");
                builder.AddAttribute(116, "class", "st-owner-topbar-more-menu");

                builder.OpenElement(117, "a");
                builder.AddAttribute(118, "class", GetMoreMenuLinkClass("/account"));
                builder.AddAttribute(119, "href", "/account");
                builder.AddMarkupContent(120, "<i class=\"bi bi-person-circle\"></i> Account\r\n                                ");
                builder.CloseElement();
                builder.AddMarkupContent(121, "\r\n\r\n                                ");

                builder.OpenElement(122, "a");
                builder.AddAttribute(123, "class", GetMoreMenuLinkClass("/billing"));
                builder.AddAttribute(124, "href", "/billing");
                builder.AddMarkupContent(125, "<i class=\"bi bi-credit-card-2-front\"></i> Billing\r\n                                ");
                builder.CloseElement();
                builder.AddMarkupContent(126, "\r\n\r\n                                ");
                // Same sign-out link as the desktop one, with the more-menu styling and no active
                // state.
                builder.AddMarkupContent(127, "<a class=\"st-owner-topbar-more-link\" href=\"/signout\"><i class=\"bi bi-box-arrow-right\"></i> Log out\r\n                                </a>");

                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(128, "\r\n\r\n                ");

            builder.OpenElement(129, "div");
            // Plan pill. The tooltip holds the full CurrentPlanName, the visible value holds the
            // shortened TopbarPlanName, and the class comes from GetPlanClass. For example, "Local
            // Vendor Market + Sync" shows "Vendor Market + Sync" with plan-local-marketplace.
            builder.AddAttribute(130, "class", "st-owner-plan-row");
            builder.OpenElement(131, "div");
            builder.AddAttribute(132, "class", "st-owner-plan-pill " + GetPlanClass());
            builder.AddAttribute(133, "title", CurrentPlanName);
            builder.AddMarkupContent(134, "<span class=\"st-owner-plan-label\">Plan</span>\r\n                        ");
            builder.OpenElement(135, "span");
            builder.AddAttribute(136, "class", "st-owner-plan-value");
            builder.AddContent(137, TopbarPlanName);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // The setup banner sits between the topbar and the content. Its button leads to
            // onboarding, whose heading is listed in PageMeta.
            if (ShowOwnerSetupBanner())
            {
                builder.AddMarkupContent(138, "<div class=\"st-owner-setup-banner\" role=\"status\" aria-live=\"polite\"><div class=\"st-owner-setup-banner-icon\"><i class=\"bi bi-exclamation-triangle-fill\"></i></div>\r\n\r\n                <div class=\"st-owner-setup-banner-copy\"><div class=\"st-owner-setup-banner-title\">Setup incomplete</div>\r\n                    <div class=\"st-owner-setup-banner-sub\">\r\n                        Finish setup to unlock products, sales, vendors, locations, reports, and POS.\r\n                    </div></div>\r\n\r\n                <div class=\"st-owner-setup-banner-actions\"><a class=\"st-owner-setup-banner-btn\" href=\"/onboarding\">\r\n                        Complete setup\r\n                    </a></div></div>");
            }

            builder.OpenElement(139, "div");
            // Content wrapper. Clicks anywhere in the routed page bubble up to HandleContentClick
            // and close the more menu, and the maintenance banner renders above the page body.
            builder.AddAttribute(140, "class", "st-owner-content " + (IsPublicOwnerContext ? "owner-public-shell" : ""));
            builder.AddAttribute(141, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleContentClick));
            builder.OpenComponent<MaintenanceBanner>(142);
            builder.CloseComponent();
            builder.AddMarkupContent(143, "\r\n            ");
            // The routed page supplied to this layout.
            builder.AddContent(144, Body);
            builder.CloseElement();

            builder.CloseElement();

            // The overlay appears while the shared loading state reports loading, with its message
            // and, in public mode, the public class. OnChange re-renders this layout whenever that
            // state flips.
            if (LoadingState.IsLoading)
            {
                builder.OpenComponent<DorderexLoadingOverlay>(145);
                builder.AddComponentParameter(146, "Message", LoadingState.Message);
                builder.AddComponentParameter(147, "CssClass", LoadingCssClass);
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.AddMarkupContent(148, "\r\n\r\n\r\n");
            // Style block emitted last, as part of this component's output on every render.
            builder.AddMarkupContent(149, OwnerPortalStyles);
        }

        /// <summary>
        /// Adds the market's workspace id as a query parameter when a public market with a
        /// non-empty id is resolved; otherwise the path is returned unchanged. For example,
        /// "/owner" becomes "/owner?workspaceId=" followed by that id.
        /// </summary>
        private string BuildOwnerUrl(string path)
        {
            if (Market?.WorkspaceId == null || Market.WorkspaceId == Guid.Empty)
                return path;

            return $"{path}?workspaceId={Market.WorkspaceId}";
        }

        /// <summary>
        /// Three-way mode: outside local mode the label is "Cloud"; in local mode it is "Connected"
        /// with a marketplace connection and "Local" without. HasMarketplaceConnection is not
        /// consulted in cloud mode.
        /// </summary>
        private string GetWorkspaceModeLabel()
        {
            if (!AppMode.IsLocal) return "Cloud";
            if (!HasMarketplaceConnection) return "Local";

            return "Connected";
        }

        /// <summary>
        /// Same decision as GetWorkspaceModeLabel, returning the lowercase CSS class instead. The
        /// two must change together, or the pill's color and text will disagree.
        /// </summary>
        private string GetWorkspaceModeClass()
        {
            if (!AppMode.IsLocal) return "cloud";
            if (!HasMarketplaceConnection) return "local";

            return "connected";
        }

        /// <summary>
        /// Subscribes synchronously, so loading-state changes raised while the async loads run
        /// already trigger re-renders. Dispose removes this handler.
        /// </summary>
        protected override void OnInitialized()
        {
            LoadingState.OnChange += StateHasChanged;
        }

        /// <summary>
        /// Market is resolved first because IsPublicOwnerMode decides where LoadWorkspaceAsync
        /// takes the name and slug from. LoadLicenseModeAsync must run before LoadWorkspaceAsync,
        /// which reads LocalLicensePlan and HasMarketplaceConnection. UpdatePageMeta runs before
        /// the license load, so it sees IsLocalOnlyUser as it stands at that moment; it runs again
        /// on each navigation.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            Market = await PublicResolver.ResolveAsync(null);
            UpdatePageMeta();
            await SetupStatus.RefreshAsync();
            await LoadLicenseModeAsync();
            await LoadWorkspaceAsync();

            // Handlers are attached only after the first loads complete, so a navigation during
            // initialization does not start a second load sequence.
            SetupStatus.Changed += OnSetupChanged;
            Nav.LocationChanged += OnLocationChanged;
        }

        /// <summary>
        /// Extra overlay class in public mode, matching the light public overlay styles.
        /// </summary>
        private string LoadingCssClass => IsPublicOwnerMode ? "st-loading-public" : "";

        /// <summary>
        /// Setup status may raise Changed outside the renderer's synchronization context, so the
        /// re-render is marshalled through InvokeAsync. The returned task is discarded.
        /// </summary>
        private void OnSetupChanged()
        {
            _ = InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Runs on each navigation. It closes both mobile menus, resets the heading for the new
        /// URL, and reruns the three loads in the same order as initialization before re-rendering.
        /// LoadLicenseModeAsync and LoadWorkspaceAsync catch their own exceptions.
        /// </summary>
        private async void OnLocationChanged(object? sender, LocationChangedEventArgs e)
        {
            IsMobileNavOpen = false;
            IsMobileMoreMenuOpen = false;
            UpdatePageMeta();
            await SetupStatus.RefreshAsync();
            await LoadLicenseModeAsync();
            await LoadWorkspaceAsync();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Opening the sidebar closes the more menu, so only one mobile menu is open at a time.
        /// </summary>
        private void ToggleMobileNav()
        {
            IsMobileNavOpen = !IsMobileNavOpen;

            if (IsMobileNavOpen)
            {
                IsMobileMoreMenuOpen = false;
            }
        }

        /// <summary>
        /// Used by the backdrop, the sidebar close button and the brand link.
        /// </summary>
        private void CloseMobileNav()
        {
            IsMobileNavOpen = false;
        }

        /// <summary>
        /// Only flips the flag. The shell class, chevron icon, labels and the nav menu's
        /// IsCollapsed parameter follow on the next render.
        /// </summary>
        private void ToggleOwnerNavCollapsed()
        {
            IsOwnerNavCollapsed = !IsOwnerNavCollapsed;
        }

        /// <summary>
        /// Mirror of ToggleMobileNav: opening the more menu closes the sidebar.
        /// </summary>
        private void ToggleMobileMoreMenu()
        {
            IsMobileMoreMenuOpen = !IsMobileMoreMenuOpen;

            if (IsMobileMoreMenuOpen)
            {
                IsMobileNavOpen = false;
            }
        }

        /// <summary>
        /// Closes the more menu without touching the sidebar.
        /// </summary>
        private void CloseMobileMoreMenu()
        {
            IsMobileMoreMenuOpen = false;
        }

        /// <summary>
        /// Content clicks close only the more menu. The sidebar is closed through its own backdrop
        /// and close button.
        /// </summary>
        private void HandleContentClick()
        {
            if (IsMobileMoreMenuOpen)
            {
                IsMobileMoreMenuOpen = false;
            }
        }

        /// <summary>
        /// The setup lock applies only once setup status has loaded and reports an authenticated,
        /// provisioned user whose setup is incomplete, and only for users who are neither
        /// local-only nor marketplace-connected. Any false condition, including status not yet
        /// loaded, leaves the portal unlocked.
        /// </summary>
        private bool IsSetupLockActive()
        {
            return SetupStatus.IsLoaded
                && SetupStatus.IsAuthed
                && SetupStatus.IsProvisioned
                && !HasMarketplaceConnection
                && !IsLocalOnlyUser
                && !SetupStatus.IsSetupComplete;
        }

        private bool ShowOwnerSetupBanner()
        {
            // Local-only users should never be sent into owner/vendor marketplace setup.
            if (IsLocalOnlyUser)
            {
                return false;
            }

            // Do not show the setup banner while local activation is required.
            if (AppMode.IsLocal && SetupStatus.IsActivationRequired)
            {
                return false;
            }

            // Outside the two exemptions above, the banner shows exactly when the setup lock is
            // active.
            return IsSetupLockActive();
        }

        /// <summary>
        /// POS availability. It is denied to local-only users and during pending local activation,
        /// and otherwise allowed unless the setup lock holds. With activation pending, the POS
        /// action is disabled even though the banner stays hidden.
        /// </summary>
        private bool CanUseOwnerPortalNav()
        {
            if (IsLocalOnlyUser)
            {
                return false;
            }

            // A Local Edition user without a valid license must activate first.
            if (AppMode.IsLocal && SetupStatus.IsActivationRequired)
            {
                return false;
            }

            // The inverse of the lock, so the setup banner and a usable POS link never appear
            // together.
            return !IsSetupLockActive();
        }

        /// <summary>
        /// Recomputes the license flags from scratch on each call. The fields are reset first, so
        /// values from an earlier navigation or another account do not survive, and an
        /// unauthenticated user returns with these defaults.
        /// </summary>
        private async Task LoadLicenseModeAsync()
        {
            try
            {
                IsLocalOnlyUser = false;
                IsLocalVendorMarket = false;
                HasMarketplaceConnection = false;
                LocalEditionName = "";
                LocalLicensePlan = null;

                // The user id comes from the NameIdentifier claim. A missing or blank claim ends
                // the load with the reset values.
                var authState = await AuthStateProvider.GetAuthenticationStateAsync();
                var userId = authState.User?.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value;
                if (string.IsNullOrWhiteSpace(userId)) return;


                // A fresh context per load, disposed on exit. The shared token lets Dispose cancel
                // these queries.
                await using var db = await DbFactory.CreateDbContextAsync(_cts.Token);

                // Read-only projection of the workspace id and the workspace's selected plan. A
                // user without a workspace yields a null plan, and a missing user row yields null
                // overall.
                var user = await db.Users
                    .AsNoTracking()
                    .Where(x => x.Id == userId)
                    .Select(x => new
                    {
                        WorkspaceId = x.WorkspaceId,
                        SelectedPlan = x.Workspace != null ? x.Workspace.SelectedPlan : null
                    })
                    .FirstOrDefaultAsync(_cts.Token);

                // Guid.Empty stands for no workspace. The license query guards on it, so a license
                // can match by workspace only when the user actually has one.
                var workspaceId = user?.WorkspaceId ?? Guid.Empty;

                // Only active "Dorderex.Local" licenses count. When the user owns several, or owns
                // one and their workspace has another, the newest by CreatedUtc is used.
                var license = await db.Licenses
                    .AsNoTracking()
                    .Include(x => x.Entitlements)
                    .Where(x =>
                        (x.OwnerUserId == userId ||
                         (workspaceId != Guid.Empty && x.WorkspaceId == workspaceId)) &&
                        x.Product == "Dorderex.Local" &&
                        x.Status == "Active")
                    .OrderByDescending(x => x.CreatedUtc)
                    .FirstOrDefaultAsync(_cts.Token);

                // For a found license, the plan is normalized, the vendor-market flag is derived
                // from the normalized key, and the sync connection is read from the license
                // entitlements.
                if (license is not null)
                {
                    LocalLicensePlan = ResolveLocalPlanFromLicense(license);

                    IsLocalVendorMarket =
                        string.Equals(LocalLicensePlan, "license-local-vendor-market", StringComparison.OrdinalIgnoreCase);

                    // A null CloudSyncUntilUtc with sync enabled counts as connected with no end
                    // date. An until time already past counts as not connected, as does sync
                    // disabled or no entitlements at all.
                    HasMarketplaceConnection =
                        license.Entitlements?.CloudSyncEnabled == true &&
                        (license.Entitlements?.CloudSyncUntilUtc is null ||
                         license.Entitlements.CloudSyncUntilUtc > DateTime.UtcNow);

                    // LocalEditionName uses the same display mapping as the plan pill, so
                    // "license-local-vendor-market" becomes "Local Vendor Market".
                    LocalEditionName = FormatPlanName(LocalLicensePlan);
                }

                if (user != null)
                {
                    // Here the connection can only be turned on, never off. A selected plan
                    // recognized by IsMarketplaceConnectionPlan enables it even without a
                    // sync-enabled license.
                    HasMarketplaceConnection =
                        HasMarketplaceConnection ||
                        IsMarketplaceConnectionPlan(user.SelectedPlan);

                    // Marketplace services/connectivity check.
                    if (user.WorkspaceId != Guid.Empty)
                    {
                        try
                        {
                            var entitlements =
                                await BillingGate.GetEntitlementsAsync(user.WorkspaceId);

                            // Billing entitlements can also turn the connection on, through sync
                            // access or a monthly plan recognized as a connection plan. They never
                            // clear a connection found earlier.
                            HasMarketplaceConnection =
                                entitlements.HasMarketplaceSyncAccess ||
                                HasMarketplaceConnection ||
                                IsMarketplaceConnectionPlan(entitlements.MonthlyPlan);

                            // IsLocalOnlyUser is set only here. Without a workspace, or when this
                            // call throws, it stays false.
                            IsLocalOnlyUser = entitlements.IsLocalOnlyWithoutMarketplaceSync;
                        }
                        catch
                        {
                            // If entitlements cannot be resolved, keep the existing UI behavior.
                        }
                    }
                }
            }
            catch
            {
                // Any failure outside the entitlement call, including cancellation of the shared
                // token during Dispose, resets every license field to its default.
                IsLocalOnlyUser = false;
                IsLocalVendorMarket = false;
                HasMarketplaceConnection = false;
                LocalEditionName = "";
                LocalLicensePlan = null;
            }
        }

        /// <summary>
        /// Normalizes a license plan to one of two keys after trimming and lowercasing. For
        /// example, " Local Vendor Market " becomes "local vendor market" and maps to
        /// "license-local-vendor-market". Null or blank plans become the basic key. Any other value
        /// comes back trimmed and lowercased, so IsLocalVendorMarket is false for it and
        /// FormatPlanName shows it unchanged.
        /// </summary>
        private static string ResolveLocalPlanFromLicense(License license)
        {
            var plan = (license.Plan ?? "").Trim().ToLowerInvariant();

            return plan switch
            {
                "license-local-vendor-market" => "license-local-vendor-market",
                "local-vendor-market" => "license-local-vendor-market",
                "local vendor market" => "license-local-vendor-market",
                "license-local-basic" => "license-local-basic",
                "local-basic" => "license-local-basic",
                "local basic" => "license-local-basic",
                "license-local" => "license-local-basic",
                _ => string.IsNullOrWhiteSpace(plan)
                    ? "license-local-basic"
                    : plan
            };
        }

        /// <summary>
        /// Recognizes the plan names treated as a marketplace connection, comparing trimmed and
        /// lowercased text; null or blank is false. For example, " Marketplace-Sync " counts.
        /// </summary>
        private static bool IsMarketplaceConnectionPlan(string? plan)
        {
            if (string.IsNullOrWhiteSpace(plan)) return false;

            return plan.Trim().ToLowerInvariant() switch
            {
                "marketplace-connection" => true,
                "local-marketplace-connection" => true,
                "local-marketplace-sync" => true,
                "marketplace-sync" => true,
                "connected-marketplace-services" => true,
                "local-connected" => true,
                "local-plus-marketplace" => true,
                _ => false
            };
        }

        /// <summary>
        /// Fills the workspace card and the plan pill. Signed-out users get the default name, no
        /// slug and "No plan". Otherwise the name and slug come from the public market in public
        /// mode or from the user's workspace, and the plan name from the license plan, the selected
        /// plan or billing entitlements.
        /// </summary>
        private async Task LoadWorkspaceAsync()
        {
            try
            {
                var authState = await AuthStateProvider.GetAuthenticationStateAsync();

                var userId =
                    authState.User?.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value;

                if (string.IsNullOrWhiteSpace(userId))
                {
                    WorkspaceName = "Dorderex Workspace";
                    WorkspacePublicSlug = null;
                    CurrentPlanName = "No plan";
                    return;
                }

                // Own context and the shared cancellation token, as in LoadLicenseModeAsync.
                await using var db = await DbFactory.CreateDbContextAsync(_cts.Token);

                var user = await db.Users
                    .AsNoTracking()
                    .Where(x => x.Id == userId)
                    .Select(x => new
                    {
                        WorkspaceId = x.WorkspaceId,
                        WorkspaceName = x.Workspace != null ? x.Workspace.Name : null,
                        WorkspaceSlug = x.Workspace != null ? x.Workspace.PublicSlug : null,
                        SelectedPlan = x.Workspace != null ? x.Workspace.SelectedPlan : null
                    })
                    .FirstOrDefaultAsync(_cts.Token);

                // In public mode the market's public name wins, with a market fallback name when
                // it is blank. The slug is taken from the market as given, so a blank slug simply
                // hides the slug line.
                if (IsPublicOwnerMode)
                {
                 WorkspaceName = string.IsNullOrWhiteSpace(Market?.PublicName)
                  ? "Market Workspace"
                   : Market!.PublicName;

                  WorkspacePublicSlug = Market!.DorderexSubdomainSlug;
                }
                else
                {
                    // Outside public mode, a blank workspace name falls back to the default, and a
                    // blank slug is stored as null.
                    WorkspaceName = string.IsNullOrWhiteSpace(user?.WorkspaceName)
                        ? "Dorderex Workspace"
                        : user!.WorkspaceName!;

                    WorkspacePublicSlug = string.IsNullOrWhiteSpace(user?.WorkspaceSlug)
                        ? null
                        : user!.WorkspaceSlug;
                }

                // Local mode: the plan comes from the license plan, then the selected plan, then
                // the basic key, with " + Sync" appended when connected. The ?? operator skips
                // only null, so an empty selected plan formats to "No plan" rather than to the
                // basic fallback. For example, no license, a null selected plan and a connection
                // give "Local Basic + Sync", and the pill shows "Basic + Sync".
                if (AppMode.IsLocal)
                {
                 var localPlanName = FormatPlanName(LocalLicensePlan ?? user?.SelectedPlan ?? "license-local-basic");
                 CurrentPlanName = HasMarketplaceConnection ? $"{localPlanName} + Sync" : localPlanName;
                }
                else if (user != null)
                {
                    // Cloud mode with a workspace: entitlements choose among three cases. A local
                    // license with sync access gives the local plan plus " + Sync". Local-only
                    // without sync gives the local plan alone. Otherwise the monthly plan, or the
                    // selected plan when that is blank, is formatted, so "pro" shows "Growth".
                    if (user.WorkspaceId != Guid.Empty)
                    {
                        // If this call throws, control skips to the outer catch, which resets the
                        // name and slug as well as the plan.
                        var entitlements = await BillingGate.GetEntitlementsAsync(user.WorkspaceId);

                        var localPlanName = FormatPlanName(
                            LocalLicensePlan ?? user.SelectedPlan ?? "license-local-basic");

                        if (entitlements.HasLocalLicense && entitlements.HasMarketplaceSyncAccess)
                        {
                            CurrentPlanName = $"{localPlanName} + Sync";
                        }
                        else if (entitlements.IsLocalOnlyWithoutMarketplaceSync)
                        {
                            CurrentPlanName = localPlanName;
                        }
                        else
                        {
                            CurrentPlanName = FormatPlanName(
                                !string.IsNullOrWhiteSpace(entitlements.MonthlyPlan)
                                    ? entitlements.MonthlyPlan
                                    : user.SelectedPlan);
                        }
                    }
                    else
                    {
                        // No workspace: the selected plan is formatted as is, and a blank value
                        // gives "No plan".
                        CurrentPlanName = FormatPlanName(user.SelectedPlan);
                    }
                }
                else
                {
                    // Signed in, but no user row matches the claim.
                    CurrentPlanName = "No plan";
                }
            }
            catch
            {
                // On any failure, including cancellation, the card reverts to defaults and the
                // plan becomes "Local" or "No plan". "Local" is only produced here, and
                // GetPlanClass maps it to the local pill style.
                WorkspaceName = "Dorderex Workspace";
                WorkspacePublicSlug = null;
                CurrentPlanName = AppMode.IsLocal ? "Local" : "No plan";
            }
        }

        /// <summary>
        /// Maps plan keys and aliases to display names after trimming and lowercasing. Older names
        /// fold onto current tiers: "starter" to "Essential", "pro" to "Growth", "business" to
        /// "Marketplace". Blank gives "No plan", and unknown values come back trimmed in their
        /// original casing. The outputs must match the strings that GetPlanClass and TopbarPlanName
        /// switch on.
        /// </summary>
        private static string FormatPlanName(string? plan)
        {
            if (string.IsNullOrWhiteSpace(plan)) return "No plan";

            return plan.Trim().ToLowerInvariant() switch
            {
                "essential" => "Essential",
                "growth" => "Growth",
                "marketplace" => "Marketplace",
                "starter" => "Essential",
                "pro" => "Growth",
                "business" => "Marketplace",
                "license-local" => "Local Basic",
                "license-local-basic" => "Local Basic",
                "local basic" => "Local Basic",
                "local-basic" => "Local Basic",
                "license-local-vendor-market" => "Local Vendor Market",
                "local vendor market" => "Local Vendor Market",
                "local-vendor-market" => "Local Vendor Market",
                "marketplace-connection" => "Sync",
                "local-marketplace-connection" => "Sync",
                "local-marketplace-sync" => "Sync",
                "local-connected" => "Sync",
                "connected-marketplace-services" => "Sync",
                "marketplace-sync" => "Sync",
                "marketplace sync" => "Sync",
                "local-plus-marketplace" => "Local Vendor Market + Sync",
                _ => plan.Trim()
            };
        }

        /// <summary>
        /// Exact, case-sensitive match on the full display name. Any unlisted name, such as "No
        /// plan", "—" or a custom plan value, gets no extra class and keeps the default pill
        /// styling. Local plans share one class, connected local plans another.
        /// </summary>
        private string GetPlanClass()
        {
            return CurrentPlanName switch
            {
                "Marketplace" => "plan-marketplace",
                "Growth" => "plan-growth",
                "Essential" => "plan-essential",
                "Local" => "plan-local-vendor-market",
                "Local Basic" => "plan-local-vendor-market",
                "Local Vendor Market" => "plan-local-vendor-market",
                "Sync" => "plan-marketplace-connection",
                "Local Basic + Sync" => "plan-local-marketplace",
                "Local Vendor Market + Sync" => "plan-local-marketplace",
                _ => ""
            };
        }

        /// <summary>
        /// Resolves the heading in this order: exact PageMeta lookup, prefix rules, a generic
        /// fallback, then an override for local-only users. For example, a URL ending in
        /// "/owner/products/42?tab=stock" reduces to "/owner/products/42", has no exact key, and
        /// takes the products prefix heading.
        /// </summary>
        private void UpdatePageMeta()
        {
            // Base-relative path with the slashes trimmed and any query or fragment cut off. The
            // root becomes an empty string, which turns into "/" below.
            var relative = Nav.ToBaseRelativePath(Nav.Uri)
                .Trim('/')
                .Split(new[] { '?', '#' })[0];

            var path = "/" + relative;

            // The root maps to the dashboard entry.
            if (string.IsNullOrWhiteSpace(path) || path == "/")
                path = "/owner";

            if (PageMeta.TryGetValue(path, out var meta))
            {
                PageTitle = meta.Title;
                PageSubtitle = meta.Subtitle;
            }
            else if (path.StartsWith("/owner/products", StringComparison.OrdinalIgnoreCase))
            {
                PageTitle = "Products";
                PageSubtitle = "Manage inventory, pricing, barcodes, categories, and product details.";
            }
            else if (path.StartsWith("/owner/sales", StringComparison.OrdinalIgnoreCase))
            {
                PageTitle = "Sales";
                PageSubtitle = "Review transactions, receipts, totals, and recent sales activity.";
            }
            else if (path.StartsWith("/owner/receipts", StringComparison.OrdinalIgnoreCase) ||
                path.StartsWith("/receipt/", StringComparison.OrdinalIgnoreCase))
            {
                PageTitle = "Receipt";
                PageSubtitle = "Review transaction details and print a clean customer receipt.";
            }
            else if (path.StartsWith("/owner/pos", StringComparison.OrdinalIgnoreCase))
            {
                PageTitle = "Point of Sale";
                PageSubtitle = "Run checkout, scan items, and complete sales quickly from one place.";
            }
            else if (path.StartsWith("/owner/vendors", StringComparison.OrdinalIgnoreCase) ||
                path.StartsWith("/owner/vendor-invites", StringComparison.OrdinalIgnoreCase) ||
                path.StartsWith("/owner/vendor-assignments", StringComparison.OrdinalIgnoreCase))
            {
                PageTitle = "Vendor Management";
                PageSubtitle = "Manage vendors, assignments, invitations, rent settings, and marketplace access.";
            }
            else if (path.StartsWith("/owner/locations", StringComparison.OrdinalIgnoreCase))
            {
                PageTitle = "Locations";
                PageSubtitle = "Set up booths, shelves, cases, tables, and layout structure for your space.";
            }
            else if (path.StartsWith("/owner/reports", StringComparison.OrdinalIgnoreCase))
            {
                PageTitle = "Reports";
                PageSubtitle = "View sales, product, vendor, and operational reports for your workspace.";
            }
            else if (path.StartsWith("/owner/activity", StringComparison.OrdinalIgnoreCase))
            {
                PageTitle = "Activity";
                PageSubtitle = "Review recent owner, staff, product, sales, vendor, and workspace activity.";
            }
            else if (path.StartsWith("/owner/events", StringComparison.OrdinalIgnoreCase))
            {
                PageTitle = "Public Events";
                PageSubtitle = "Create and manage events shown on your public site.";
            }
            else if (path.StartsWith("/owner/discounts", StringComparison.OrdinalIgnoreCase))
            {
                PageTitle = "Discounts";
                PageSubtitle = "Create and manage checkout discounts for eligible sales and promotions.";
            }
            else if (path.StartsWith("/owner/settings/public-site", StringComparison.OrdinalIgnoreCase))
            {
                PageTitle = "Public Site";
                PageSubtitle = "Configure your public storefront, vendor market page, branding, features, newsletter signup, and custom domains.";
            }
            else if (path.StartsWith("/owner/settings/public-review", StringComparison.OrdinalIgnoreCase))
            {
                PageTitle = "Public Booth Preview";
                PageSubtitle = "Configure your public booth preview page, vendor inquiry details, and the shareable market preview link.";
            }
            else if (path.StartsWith("/owner/newsletter", StringComparison.OrdinalIgnoreCase))
            {
                PageTitle = "Newsletter Signups";
                PageSubtitle = "Manage newsletter subscribers, public signup activity, and visitor email signups from your public market pages.";
            }
            else if (path.StartsWith("/owner/settings", StringComparison.OrdinalIgnoreCase))
            {
                PageTitle = "Settings";
                PageSubtitle = "Configure workspace details, taxes, receipts, users, roles, hardware, sync, and backups.";
            }
            else if (path == "/account" || path.StartsWith("/account/", StringComparison.OrdinalIgnoreCase))
            {
                PageTitle = "Account";
                PageSubtitle = "Manage your sign-in, security, access, exports, and account settings.";
            }
            else if (path == "/billing" || path.StartsWith("/billing/", StringComparison.OrdinalIgnoreCase))
            {
                PageTitle = "Billing";
                PageSubtitle = "Manage cloud plans, local licenses, Sync, invoices, and workspace access.";
            }
            else if (path == "/support" || path.StartsWith("/support/", StringComparison.OrdinalIgnoreCase))
            {
                PageTitle = "Support";
                PageSubtitle = "Get help with billing, licensing, setup, Sync, and product questions.";
            }
            else if (path == "/onboarding" || path.StartsWith("/onboarding/", StringComparison.OrdinalIgnoreCase))
            {
                PageTitle = "Complete Setup";
                PageSubtitle = "Finish the required setup steps to unlock your owner portal.";
            }
            else
            {
                PageTitle = "Owner Portal";
                PageSubtitle = "Manage products, vendors, locations, sales, and daily operations.";
            }

            // Local-only users see the account heading on every page outside account, billing and
            // support, whatever was chosen above. This check uses prefixes without a trailing
            // slash.
            if (IsLocalOnlyUser &&
                !path.StartsWith("/account", StringComparison.OrdinalIgnoreCase) &&
                !path.StartsWith("/billing", StringComparison.OrdinalIgnoreCase) &&
                !path.StartsWith("/support", StringComparison.OrdinalIgnoreCase))
            {
                PageTitle = "Account";
                PageSubtitle = "Manage your local license, Sync, billing, support, and account settings.";
            }
        }

        /// <summary>
        /// Removes all three event handlers so the services stop calling into this component. It
        /// then cancels and disposes the token source, ending any queries still in flight;
        /// exceptions from that step are swallowed.
        /// </summary>
        public void Dispose()
        {
            LoadingState.OnChange -= StateHasChanged;
            SetupStatus.Changed -= OnSetupChanged;
            Nav.LocationChanged -= OnLocationChanged;
            try { _cts.Cancel(); _cts.Dispose(); } catch { }
        }

        /// <summary>
        /// Same normalization as UpdatePageMeta, except that the root stays "/" instead of mapping
        /// to "/owner". Used only for active-link highlighting.
        /// </summary>
        private string GetCurrentPath()
        {
            var relative = Nav.ToBaseRelativePath(Nav.Uri)
                .Trim('/')
                .Split(new[] { '?', '#' })[0];

            var path = "/" + relative;

            if (string.IsNullOrWhiteSpace(path) || path == "/")
                return "/";

            return path;
        }

        /// <summary>
        /// Matches the path itself or anything below it on a segment boundary, case-insensitively.
        /// With href "/billing", both "/billing" and "/Billing/invoices" match, but
        /// "/billing-history" does not.
        /// </summary>
        private bool IsCurrentPath(string href)
        {
            var path = GetCurrentPath();

            if (string.Equals(path, href, StringComparison.OrdinalIgnoreCase))
                return true;

            return path.StartsWith(href + "/", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Topbar utility links get "active" appended when IsCurrentPath holds. The -utility class
        /// lets the inline styles hide them on the narrowest screens.
        /// </summary>
        private string GetTopbarLinkClass(string href)
        {
            var baseClass = "st-owner-topbar-link st-owner-topbar-link-utility";
            return IsCurrentPath(href) ? $"{baseClass} active" : baseClass;
        }

        /// <summary>
        /// Same rule for the mobile more-menu links, using their own base class.
        /// </summary>
        private string GetMoreMenuLinkClass(string href)
        {
            var baseClass = "st-owner-topbar-more-link";
            return IsCurrentPath(href) ? $"{baseClass} active" : baseClass;
        }

        /// <summary>
        /// Inline stylesheet emitted as raw markup at the end of every render. It styles the
        /// classes this component computes: the setup banner, disabled nav links, the local, cloud
        /// and connected mode pills, the plan-pill classes from GetPlanClass, the light public
        /// shell, the import overlay and spinner, topbar wrapping and the collapse button.
        /// Breakpoints near 576, 768 and 992 pixels decide when the more menu replaces the utility
        /// links and when the collapse button is hidden. Inside this verbatim string, a doubled
        /// quote pair produces an empty CSS content value.
        /// </summary>
        private const string OwnerPortalStyles = @"<style>
    .st-owner-setup-banner {
        display: flex;
        align-items: center;
        gap: 1rem;
        margin: 1.25rem 1.5rem 0;
        padding: 1rem 1.1rem;
        border: 1px solid rgba(255, 193, 7, 0.22);
        background: linear-gradient(180deg, rgba(255, 193, 7, 0.10), rgba(255, 193, 7, 0.06));
        border-radius: 18px;
    }

    .st-owner-setup-banner-icon {
        width: 44px;
        height: 44px;
        border-radius: 14px;
        display: grid;
        place-items: center;
        flex: 0 0 auto;
        font-size: 1.1rem;
        color: #ffce57;
        background: rgba(255, 193, 7, 0.12);
    }

    .st-owner-setup-banner-copy {
        min-width: 0;
        flex: 1 1 auto;
    }

    .st-owner-setup-banner-title {
        color: #fff;
        font-weight: 700;
        line-height: 1.2;
    }

    .st-owner-setup-banner-sub {
        margin-top: .2rem;
        color: rgba(255, 255, 255, .76);
        font-size: .95rem;
        line-height: 1.45;
    }

    .st-owner-setup-banner-actions {
        flex: 0 0 auto;
    }

    .st-owner-setup-banner-btn {
        display: inline-flex;
        align-items: center;
        justify-content: center;
        padding: .72rem 1rem;
        border-radius: 12px;
        text-decoration: none;
        font-weight: 700;
        color: #111;
        background: #ffce57;
        border: 1px solid rgba(255,255,255,.08);
        transition: transform .15s ease, box-shadow .15s ease, opacity .15s ease;
    }

        .st-owner-setup-banner-btn:hover {
            color: #111;
            background: linear-gradient(180deg, #fcd34d, #f59e0b);
            border-color: rgba(245,158,11,.45);
            box-shadow: 0 10px 24px rgba(0, 0, 0, .18), 0 6px 16px rgba(245,158,11,.25), inset 0 1px 0 rgba(255,255,255,.35);
        }

    @media (max-width: 991.98px) {
        .st-owner-setup-banner {
            margin: 1rem 1rem 0;
            flex-wrap: wrap;
        }

        .st-owner-setup-banner-actions {
            width: 100%;
        }

        .st-owner-setup-banner-btn {
            width: 100%;
        }
    }

    .st-owner-nav-link.disabled,
    .st-owner-subnav-link.disabled {
        opacity: .5;
        cursor: not-allowed;
        pointer-events: none;
        color: rgba(255, 255, 255, .62);
        background: rgba(255, 255, 255, .02);
        border-color: transparent;
    }

        .st-owner-nav-link.disabled i,
        .st-owner-subnav-link.disabled i {
            color: rgba(255, 255, 255, .42);
        }

    .st-owner-nav-toggle.disabled {
        opacity: .72;
        color: rgba(255, 255, 255, .78);
    }

        .st-owner-nav-toggle.disabled .st-owner-nav-chevron {
            color: rgba(255, 255, 255, .42);
        }

    .st-owner-nav-section-label {
        letter-spacing: .08em;
    }

    .st-owner-subnav-wrap {
        position: relative;
    }

        .st-owner-subnav-wrap::before {
            content: """";
            position: absolute;
            top: .25rem;
            bottom: .25rem;
            left: .9rem;
            width: 1px;
            background: rgba(255,255,255,.06);
            pointer-events: none;
        }

    .st-owner-subnav-link {
        position: relative;
        padding-left: 2.1rem;
    }

        .st-owner-subnav-link::before {
            content: """";
            position: absolute;
            left: 1rem;
            top: 50%;
            width: .55rem;
            height: 1px;
            background: rgba(255,255,255,.10);
            transform: translateY(-50%);
        }

        .st-owner-subnav-link.disabled::before {
            background: rgba(255,255,255,.06);
        }

        .st-owner-nav-link.disabled span,
        .st-owner-subnav-link.disabled span {
            user-select: none;
        }

    @media (max-width: 991.98px) {
        .st-owner-nav-link.disabled,
        .st-owner-subnav-link.disabled {
            opacity: .58;
        }
    }

    .st-owner-topbar-link.active {
        color: #fff;
        background: rgba(255,255,255,.08);
        border-color: rgba(56,189,248,.30);
        box-shadow: inset 0 1px 0 rgba(255,255,255,.04);
    }

        .st-owner-topbar-link.active i {
            color: inherit;
        }

    .st-owner-topbar-more-link.active {
        color: #fff;
        background: rgba(255,255,255,.08);
    }

        .st-owner-topbar-more-link.active i {
            color: #fff;
        }

    .st-owner-workspace-card {
        position: relative;
    }

    .st-owner-mode-pill {
        position: absolute;
        top: 10px;
        right: 10px;
        display: inline-flex;
        align-items: center;
        gap: 6px;
        height: 22px;
        padding: 0 8px;
        border-radius: 999px;
        font-size: .68rem;
        font-weight: 900;
        letter-spacing: .05em;
        text-transform: uppercase;
        border: 1px solid rgba(255,255,255,.10);
    }

    .st-owner-mode-dot {
        width: 6px;
        height: 6px;
        border-radius: 999px;
    }

    .st-owner-mode-pill.local {
        border-color: rgba(34,197,94,.45);
        background: linear-gradient(180deg, rgba(22,163,74,.24), rgba(21,128,61,.18));
        color: #f0fdf4;
        box-shadow: 0 4px 10px rgba(0,0,0,.18), inset 0 1px 0 rgba(255,255,255,.06);
    }

        .st-owner-mode-pill.local .st-owner-mode-dot {
            background: #4ade80;
            box-shadow: 0 0 8px rgba(74,222,128,.55);
        }

    .st-owner-mode-pill.cloud {
        border-color: rgba(56,189,248,.42);
        background: linear-gradient(180deg, rgba(14,165,233,.24), rgba(2,132,199,.18));
        color: #f8fdff;
        box-shadow: 0 4px 10px rgba(0,0,0,.18), inset 0 1px 0 rgba(255,255,255,.06);
    }

        .st-owner-mode-pill.cloud .st-owner-mode-dot {
            background: #38bdf8;
            box-shadow: 0 0 8px rgba(56,189,248,.55);
        }

    .st-owner-mode-pill.connected {
        border-color: rgba(168,85,247,.44);
        background: linear-gradient(180deg, rgba(168,85,247,.24), rgba(126,34,206,.18));
        color: #faf5ff;
        box-shadow: 0 4px 10px rgba(0,0,0,.18), inset 0 1px 0 rgba(255,255,255,.06);
    }

        .st-owner-mode-pill.connected .st-owner-mode-dot {
            background: #c084fc;
            box-shadow: 0 0 8px rgba(192,132,252,.60);
        }

    .st-owner-nav-link.st-owner-nav-setup,
    .st-owner-nav-link.st-owner-nav-setup:hover,
    .st-owner-nav-link.st-owner-nav-setup:focus,
    .st-owner-nav-link.st-owner-nav-setup:active,
    .st-owner-nav-link.st-owner-nav-setup.active {
        color: #ffce57 !important;
        border-color: rgba(255, 193, 7, 0.28) !important;
        background: linear-gradient(180deg, rgba(255, 193, 7, 0.16), rgba(255, 193, 7, 0.10)) !important;
        box-shadow: none !important;
        transform: none !important;
    }

        .st-owner-nav-link.st-owner-nav-setup i,
        .st-owner-nav-link.st-owner-nav-setup:hover i,
        .st-owner-nav-link.st-owner-nav-setup:focus i,
        .st-owner-nav-link.st-owner-nav-setup:active i,
        .st-owner-nav-link.st-owner-nav-setup.active i,
        .st-owner-nav-link.st-owner-nav-setup span,
        .st-owner-nav-link.st-owner-nav-setup:hover span,
        .st-owner-nav-link.st-owner-nav-setup:focus span,
        .st-owner-nav-link.st-owner-nav-setup:active span,
        .st-owner-nav-link.st-owner-nav-setup.active span {
            color: #ffce57 !important;
        }

    .st-owner-topbar-right {
        display: flex;
        flex-direction: column;
        align-items: flex-end;
        gap: .45rem;
    }

    .st-owner-topbar-actions {
        display: flex;
        flex-wrap: wrap;
        align-items: center;
        justify-content: flex-end;
        gap: .55rem;
    }

    .st-owner-plan-row {
        display: flex;
        justify-content: flex-end;
        width: 100%;
    }

    .st-owner-plan-pill {
        display: inline-flex;
        align-items: center;
        gap: .42rem;
        width: auto;
        max-width: min(100%, 190px);
        padding: .34rem .62rem;
        border-radius: 999px;
        border: 1px solid rgba(56,189,248,.34);
        background: linear-gradient(180deg, rgba(56,189,248,.16), rgba(56,189,248,.075));
        box-shadow: 0 4px 12px rgba(0,0,0,.18), inset 0 1px 0 rgba(255,255,255,.05);
        color: #e6f6ff;
        font-size: .72rem;
        font-weight: 900;
        letter-spacing: .02em;
        white-space: nowrap;
    }

    .st-owner-plan-label {
        color: rgba(234,242,255,.68);
        text-transform: uppercase;
        font-size: .62rem;
    }

    .st-owner-plan-value {
        color: inherit;
        font-weight: 950;
        min-width: 0;
        overflow: hidden;
        text-overflow: ellipsis;
        white-space: nowrap;
    }

    .st-owner-plan-pill.plan-marketplace {
        border-color: rgba(168,85,247,.45);
        background: linear-gradient(180deg, rgba(168,85,247,.20), rgba(168,85,247,.09));
        color: #f3e8ff;
    }

        .st-owner-plan-pill.plan-marketplace .st-owner-plan-value {
            color: #f3e8ff;
        }

    .st-owner-plan-pill.plan-growth {
        border-color: rgba(34,197,94,.40);
        background: linear-gradient(180deg, rgba(34,197,94,.18), rgba(34,197,94,.075));
        color: #dcfce7;
    }

        .st-owner-plan-pill.plan-growth .st-owner-plan-value {
            color: #dcfce7;
        }

    .st-owner-plan-pill.plan-essential {
        border-color: rgba(148,163,184,.34);
        background: linear-gradient(180deg, rgba(148,163,184,.14), rgba(148,163,184,.06));
        color: #e5e7eb;
    }

        .st-owner-plan-pill.plan-essential .st-owner-plan-value {
            color: #e5e7eb;
        }

    .st-owner-plan-pill.plan-local-vendor-market {
        border-color: rgba(34,197,94,.42);
        background: linear-gradient(180deg, rgba(34,197,94,.18), rgba(34,197,94,.075));
        color: #dcfce7;
    }

        .st-owner-plan-pill.plan-local-vendor-market .st-owner-plan-value {
            color: #dcfce7;
        }

    .st-owner-plan-pill.plan-marketplace-connection,
    .st-owner-plan-pill.plan-local-marketplace {
        border-color: rgba(168,85,247,.45);
        background: linear-gradient(180deg, rgba(168,85,247,.20), rgba(168,85,247,.09));
        color: #f3e8ff;
    }

        .st-owner-plan-pill.plan-marketplace-connection .st-owner-plan-value,
        .st-owner-plan-pill.plan-local-marketplace .st-owner-plan-value {
            color: #f3e8ff;
        }

    @media (max-width: 767.98px) {
        .st-owner-topbar-right {
            align-items: flex-start;
            width: 100%;
        }

        .st-owner-topbar-actions {
            justify-content: flex-start;
        }

        .st-owner-plan-row {
            justify-content: flex-start;
        }
    }

    .st-owner-shell-public {
        background: #f8fafc;
    }

        .st-owner-shell-public .st-owner-sidebar {
            background: #ffffff;
            border-right: 1px solid #d7dee8;
            box-shadow: none;
            backdrop-filter: none;
        }

        .st-owner-shell-public .st-owner-main {
            background: transparent;
        }

        .st-owner-shell-public .st-owner-topbar {
            background: #ffffff;
            border-bottom: 1px solid #d7dee8;
            color: #0f172a;
            box-shadow: none;
            backdrop-filter: none;
        }

        .st-owner-shell-public .st-owner-topbar-title,
        .st-owner-shell-public .st-owner-workspace-name {
            color: #0f172a;
        }

        .st-owner-shell-public .st-owner-topbar-subtitle,
        .st-owner-shell-public .st-owner-topbar-kicker,
        .st-owner-shell-public .st-owner-workspace-label,
        .st-owner-shell-public .st-owner-workspace-slug {
            color: rgba(51,65,85,.78);
        }

        .st-owner-shell-public .st-owner-workspace-card {
            background: rgba(248,250,252,.90);
            border: 1px solid rgba(148,163,184,.24);
        }

        .st-owner-shell-public .st-owner-logo.st-owner-market-logo {
            max-height: 52px;
            width: auto;
            object-fit: contain;
        }

        .st-owner-shell-public .st-owner-content .db-panel,
        .st-owner-shell-public .st-owner-content .db-quick-card,
        .st-owner-shell-public .st-owner-content .db-metric {
            background: rgba(255,255,255,.92);
            border: 1px solid rgba(148,163,184,.24);
            box-shadow: 0 18px 50px rgba(15,23,42,.10);
        }

        .st-owner-shell-public .st-owner-content .db-panel-title,
        .st-owner-shell-public .st-owner-content .db-quick-title,
        .st-owner-shell-public .st-owner-content .db-metric-value {
            color: #0f172a;
        }

        .st-owner-shell-public .st-owner-content .db-panel-sub,
        .st-owner-shell-public .st-owner-content .db-quick-sub,
        .st-owner-shell-public .st-owner-content .db-metric-label,
        .st-owner-shell-public .st-owner-content .db-sub {
            color: rgba(51,65,85,.82);
        }

        .st-owner-shell-public .st-owner-brand {
            padding-bottom: .35rem;
            border-bottom: 1px solid rgba(148,163,184,.16);
            margin-bottom: .9rem;
        }

        .st-owner-shell-public .st-owner-brand-link {
            display: flex;
            align-items: center;
            gap: .8rem;
            text-decoration: none;
            color: inherit;
        }

            .st-owner-shell-public .st-owner-brand-link:hover {
                text-decoration: none;
                color: inherit;
            }

        .st-owner-shell-public .st-owner-market-logo {
            width: 46px;
            height: 46px;
            border-radius: 14px;
            object-fit: cover;
            border: 1px solid rgba(148,163,184,.24);
            background: rgba(255,255,255,.88);
            box-shadow: 0 10px 24px rgba(15,23,42,.08);
        }

        .st-owner-shell-public .st-owner-sidebar {
            color: #0f172a;
        }

        .st-owner-shell-public .st-owner-nav-link,
        .st-owner-shell-public .st-owner-subnav-link {
            color: rgba(30,41,59,.92);
        }

            .st-owner-shell-public .st-owner-nav-link i,
            .st-owner-shell-public .st-owner-subnav-link i {
                color: rgba(37,99,235,.88);
            }

            .st-owner-shell-public .st-owner-nav-link:hover,
            .st-owner-shell-public .st-owner-subnav-link:hover {
                background: rgba(37,99,235,.08);
                color: #0f172a;
            }

            .st-owner-shell-public .st-owner-nav-link.active,
            .st-owner-shell-public .st-owner-subnav-link.active {
                background: rgba(37,99,235,.12);
                color: #0f172a;
                border-color: rgba(37,99,235,.18);
            }

                .st-owner-shell-public .st-owner-nav-link.active i,
                .st-owner-shell-public .st-owner-subnav-link.active i {
                    color: #2563eb;
                }

        .st-owner-shell-public .st-owner-nav-section-toggle {
            color: rgba(71,85,105,.82);
        }

            .st-owner-shell-public .st-owner-nav-section-toggle:hover {
                color: #0f172a;
            }

        .st-owner-shell-public .st-owner-topbar-link {
            color: rgba(30,41,59,.88);
            border-color: rgba(148,163,184,.22);
            background: rgba(255,255,255,.68);
        }

            .st-owner-shell-public .st-owner-topbar-link:hover {
                background: rgba(37,99,235,.08);
                color: #0f172a;
            }

            .st-owner-shell-public .st-owner-topbar-link.active {
                background: #dbeafe;
                border-color: #93c5fd;
                color: #1e3a8a;
                box-shadow: none;
            }

                .st-owner-shell-public .st-owner-topbar-link.active i {
                    color: #1d4ed8 !important;
                }

        .st-owner-shell-public .st-owner-topbar-cta {
            background: linear-gradient(180deg, #2563eb, #1d4ed8);
            border-color: rgba(37,99,235,.22);
            color: #fff;
        }

            .st-owner-shell-public .st-owner-topbar-cta:hover {
                background: linear-gradient(180deg, #1d4ed8, #1e40af);
                color: #fff;
            }

        .st-owner-shell-public .st-owner-plan-pill {
            background: #ffffff;
            border: 1px solid #d7dee8;
            box-shadow: none;
            max-width: 172px;
        }

        .st-owner-shell-public .st-owner-plan-label {
            color: rgba(71,85,105,.72);
        }

        .st-owner-shell-public .st-owner-plan-value {
            color: #0f172a;
        }

    .st-owner-public-brand-text {
        display: flex;
        flex-direction: column;
        gap: 2px;
        min-width: 0;
    }

    .st-owner-public-brand-name {
        color: #0f172a;
        font-weight: 950;
        font-size: .95rem;
        line-height: 1.1;
        max-width: 180px;
        overflow: hidden;
        text-overflow: ellipsis;
        white-space: nowrap;
    }

    .st-owner-public-brand-sub {
        color: rgba(71,85,105,.82);
        font-size: .72rem;
        font-weight: 900;
        letter-spacing: .06em;
        text-transform: uppercase;
    }

    .st-owner-shell-public .st-owner-mode-pill {
        border-width: 1px;
        backdrop-filter: blur(10px);
    }

        .st-owner-shell-public .st-owner-mode-pill.cloud {
            background: #eff6ff;
            color: #0f172a;
            border-color: #bfdbfe;
            font-weight: 950;
            box-shadow: none;
            backdrop-filter: none;
        }

        .st-owner-shell-public .st-owner-mode-pill.local {
            background: #ecfdf5;
            color: #14532d;
            border-color: #bbf7d0;
            font-weight: 950;
            box-shadow: none;
            backdrop-filter: none;
        }

        .st-owner-shell-public .st-owner-mode-pill.connected {
            background: #faf5ff;
            color: #581c87;
            border-color: #e9d5ff;
            font-weight: 950;
            box-shadow: none;
            backdrop-filter: none;
        }

    .st-import-overlay {
        position: fixed;
        inset: 0;
        z-index: 99999;
        display: flex;
        align-items: center;
        justify-content: center;
        padding: 1.5rem;
        backdrop-filter: blur(16px);
        -webkit-backdrop-filter: blur(16px);
        animation: stFadeIn .18s ease;
    }

    .st-import-overlay-dorderex {
        background: radial-gradient(circle at top, rgba(56,189,248,.14), transparent 38%), rgba(2,6,23,.78);
    }

    .st-import-overlay-public {
        background: rgba(248,250,252,.88);
        backdrop-filter: none;
        -webkit-backdrop-filter: none;
    }

    .st-import-overlay-card {
        width: min(100%, 420px);
        border-radius: 30px;
        padding: 2.2rem 2rem;
        text-align: center;
        position: relative;
        overflow: hidden;
    }

    .st-import-overlay-dorderex .st-import-overlay-card {
        background: linear-gradient(180deg, rgba(15,23,42,.96), rgba(15,23,42,.92));
        border: 1px solid rgba(255,255,255,.08);
        box-shadow: 0 24px 80px rgba(0,0,0,.45), inset 0 1px 0 rgba(255,255,255,.04);
    }

    .st-import-overlay-public .st-import-overlay-card {
        background: #ffffff;
        border: 1px solid #d7dee8;
        box-shadow: none;
    }

    .st-import-overlay-icon {
        width: 76px;
        height: 76px;
        border-radius: 24px;
        margin: 0 auto 1.2rem;
        display: flex;
        align-items: center;
        justify-content: center;
        font-size: 2rem;
    }

    .st-import-overlay-dorderex .st-import-overlay-icon {
        background: rgba(56,189,248,.12);
        border: 1px solid rgba(56,189,248,.22);
        color: #7dd3fc;
    }

    .st-import-overlay-public .st-import-overlay-icon {
        background: #eff6ff;
        border: 1px solid #bfdbfe;
        color: #2563eb;
        box-shadow: none;
    }

    .st-import-overlay-spinner {
        width: 48px;
        height: 48px;
        margin: 0 auto 1.15rem;
        border-radius: 999px;
        border: 3px solid transparent;
        animation: stSpin .8s linear infinite;
    }

    .st-import-overlay-dorderex .st-import-overlay-spinner {
        border-top-color: #38bdf8;
        border-right-color: rgba(56,189,248,.35);
    }

    .st-import-overlay-public .st-import-overlay-spinner {
        border-top-color: #2563eb;
        border-right-color: rgba(37,99,235,.28);
    }

    .st-import-overlay-title {
        font-size: 1.15rem;
        font-weight: 950;
        margin-bottom: .55rem;
        line-height: 1.2;
    }

    .st-import-overlay-dorderex .st-import-overlay-title {
        color: #ffffff;
    }

    .st-import-overlay-dorderex .st-import-overlay-sub {
        color: rgba(226,232,240,.74);
    }

    .st-import-overlay-public .st-import-overlay-title {
        color: #0f172a;
    }

    .st-import-overlay-public .st-import-overlay-sub {
        color: #475569;
    }

    .st-import-overlay-sub {
        font-size: .96rem;
        font-weight: 700;
        line-height: 1.5;
    }

    @keyframes stSpin {
        to {
            transform: rotate(360deg);
        }
    }

    @keyframes stFadeIn {
        from {
            opacity: 0;
        }

        to {
            opacity: 1;
        }
    }

    .st-owner-shell-public .st-owner-workspace-card,
    .st-owner-shell-public .st-owner-topbar-cta,
    .st-owner-shell-public .st-owner-topbar-cta:hover,
    .st-owner-shell-public .st-owner-nav-pos,
    .st-owner-shell-public .st-owner-nav-pos:hover,
    .st-owner-shell-public .st-owner-nav-pos.active {
        box-shadow: none !important;
        filter: none !important;
        text-shadow: none !important;
    }

    .st-owner-shell-public .st-owner-workspace-card {
        background: #ffffff !important;
        border: 1px solid #d7dee8 !important;
    }

    .st-owner-shell-public .st-owner-topbar-cta {
        background: #1d4ed8 !important;
        border: 1px solid #1d4ed8 !important;
        color: #ffffff !important;
    }

        .st-owner-shell-public .st-owner-topbar-cta:hover {
            background: #1e40af !important;
            border-color: #1e40af !important;
            color: #ffffff !important;
            transform: none !important;
        }

    .st-owner-shell-public .st-owner-nav-pos {
        background: #eff6ff !important;
        border: 1px solid #bfdbfe !important;
        color: #1e40af !important;
    }

        .st-owner-shell-public .st-owner-nav-pos i,
        .st-owner-shell-public .st-owner-nav-pos span {
            color: #1e40af !important;
        }

        .st-owner-shell-public .st-owner-nav-pos:hover,
        .st-owner-shell-public .st-owner-nav-pos.active {
            background: #dbeafe !important;
            border-color: #93c5fd !important;
            color: #1e40af !important;
            transform: none !important;
        }

    .st-owner-content {
        width: 100%;
        padding: 1.25rem 1.5rem 2rem;
    }

        .st-owner-content > .db-shell {
            width: 100%;
            max-width: 1475px;
            margin: 0 auto;
        }

    .st-owner-shell-public .st-owner-content {
        padding: 1.25rem 1.5rem 2rem;
    }

    @media (max-width: 767.98px) {
        .st-owner-content {
            padding: 1rem 1rem 1.5rem;
        }
    }

    .st-owner-shell-public .st-owner-plan-pill {
        border-color: rgba(148,163,184,.28);
        box-shadow: none;
    }

        .st-owner-shell-public .st-owner-plan-pill .st-owner-plan-label {
            color: #475569 !important;
        }

        .st-owner-shell-public .st-owner-plan-pill.plan-marketplace,
        .st-owner-shell-public .st-owner-plan-pill.plan-marketplace-connection,
        .st-owner-shell-public .st-owner-plan-pill.plan-local-marketplace {
            background: linear-gradient(180deg, rgba(168,85,247,.16), rgba(168,85,247,.08));
            border-color: rgba(168,85,247,.28);
            color: #581c87 !important;
        }

            .st-owner-shell-public .st-owner-plan-pill.plan-marketplace .st-owner-plan-value,
            .st-owner-shell-public .st-owner-plan-pill.plan-marketplace-connection .st-owner-plan-value,
            .st-owner-shell-public .st-owner-plan-pill.plan-local-marketplace .st-owner-plan-value {
                color: #581c87 !important;
            }

        .st-owner-shell-public .st-owner-plan-pill.plan-growth,
        .st-owner-shell-public .st-owner-plan-pill.plan-local-vendor-market {
            background: linear-gradient(180deg, rgba(34,197,94,.14), rgba(34,197,94,.06));
            border-color: rgba(34,197,94,.24);
            color: #166534 !important;
        }

            .st-owner-shell-public .st-owner-plan-pill.plan-growth .st-owner-plan-value,
            .st-owner-shell-public .st-owner-plan-pill.plan-local-vendor-market .st-owner-plan-value {
                color: #166534 !important;
            }

        .st-owner-shell-public .st-owner-plan-pill.plan-essential {
            background: linear-gradient(180deg, rgba(148,163,184,.16), rgba(148,163,184,.08));
            border-color: rgba(148,163,184,.28);
            color: #334155 !important;
        }

            .st-owner-shell-public .st-owner-plan-pill.plan-essential .st-owner-plan-value {
                color: #334155 !important;
            }

    .st-owner-shell-public .st-owner-topbar-menu {
        background: #ffffff !important;
        border: 1px solid rgba(148,163,184,.34) !important;
        color: #0f172a !important;
        box-shadow: none !important;
    }

        .st-owner-shell-public .st-owner-topbar-menu i {
            color: #0f172a !important;
        }

        .st-owner-shell-public .st-owner-topbar-menu:hover {
            background: #eff6ff !important;
            border-color: #bfdbfe !important;
            color: #1d4ed8 !important;
        }

            .st-owner-shell-public .st-owner-topbar-menu:hover i {
                color: #1d4ed8 !important;
            }

    .st-owner-shell-public .st-owner-topbar-more-menu {
        background: #ffffff !important;
        border: 1px solid #d7dee8 !important;
        box-shadow: 0 18px 42px rgba(15,23,42,.12) !important;
        color: #0f172a !important;
    }

    .st-owner-shell-public .st-owner-topbar-more-link {
        color: #334155 !important;
        background: transparent !important;
    }

        .st-owner-shell-public .st-owner-topbar-more-link i {
            color: #2563eb !important;
        }

        .st-owner-shell-public .st-owner-topbar-more-link:hover,
        .st-owner-shell-public .st-owner-topbar-more-link.active {
            background: #eff6ff !important;
            color: #1e3a8a !important;
        }

            .st-owner-shell-public .st-owner-topbar-more-link:hover i,
            .st-owner-shell-public .st-owner-topbar-more-link.active i {
                color: #1d4ed8 !important;
            }

    .st-owner-shell-public .st-owner-topbar-more-btn {
        background: #ffffff !important;
        border-color: rgba(148,163,184,.34) !important;
        color: #0f172a !important;
    }

        .st-owner-shell-public .st-owner-topbar-more-btn i {
            color: #0f172a !important;
        }

    .st-owner-shell-public .st-owner-sidebar-close {
        background: #ffffff !important;
        border: 1px solid rgba(148,163,184,.34) !important;
        color: #0f172a !important;
        box-shadow: none !important;
    }

        .st-owner-shell-public .st-owner-sidebar-close i {
            color: #0f172a !important;
        }

        .st-owner-shell-public .st-owner-sidebar-close:hover {
            background: #eff6ff !important;
            border-color: #bfdbfe !important;
            color: #1d4ed8 !important;
        }

            .st-owner-shell-public .st-owner-sidebar-close:hover i {
                color: #1d4ed8 !important;
            }

    /* Keep the top portal actions on one row for as long as practical. */
    .st-owner-topbar {
        align-items: flex-start;
    }

    .st-owner-topbar-left {
        flex: 1 1 auto;
        min-width: 0;
        overflow: hidden;
    }

    .st-owner-topbar-left > div {
        min-width: 0;
    }

    .st-owner-topbar-title,
    .st-owner-topbar-subtitle {
        overflow: hidden;
        text-overflow: ellipsis;
    }

    .st-owner-topbar-right {
        flex: 0 0 auto;
        min-width: max-content;
    }

    .st-owner-topbar-actions {
        flex-wrap: nowrap !important;
        white-space: nowrap;
        min-width: max-content;
    }

    .st-owner-topbar-link,
    .st-owner-topbar-cta {
        flex: 0 0 auto;
        white-space: nowrap;
    }

    @media (max-width: 1280px) {
        .st-owner-topbar {
            gap: 12px;
            padding-inline: 20px;
        }

        .st-owner-topbar-actions {
            gap: .38rem;
        }

        .st-owner-topbar-link,
        .st-owner-topbar-cta {
            min-height: 38px;
            padding: 8px 10px;
            font-size: .88rem;
        }

        .st-owner-topbar-link i,
        .st-owner-topbar-cta i {
            margin-right: .35rem !important;
        }
    }

    @media (min-width: 768px) {
        .st-owner-topbar-link-utility,
        .st-owner-topbar-link-desktop {
            display: inline-flex !important;
        }

        .st-owner-topbar-more {
            display: none !important;
        }
    }

    @media (max-width: 767.98px) {
        .st-owner-topbar-actions {
            flex-wrap: nowrap !important;
            min-width: 0;
        }
    }

    @media (max-width: 575.98px) {
        .st-owner-topbar-right {
            min-width: 0;
        }

        .st-owner-topbar-link-utility,
        .st-owner-topbar-link-desktop {
            display: none !important;
        }

        .st-owner-topbar-more {
            display: block !important;
        }
    }

    /* Mobile portal topbar compact mode */
    @media (max-width: 767.98px) {
        .st-owner-topbar {
            align-items: center;
            gap: 8px;
            min-height: 0;
            padding: 8px 12px;
        }

        .st-owner-topbar-left {
            align-items: center;
        }

        .st-owner-topbar-menu {
            width: 36px;
            height: 36px;
            min-width: 36px;
            border-radius: 10px;
        }

        .st-owner-topbar-kicker,
        .st-owner-topbar-subtitle {
            display: none;
        }

        .st-owner-topbar-title {
            font-size: 1rem;
            line-height: 1.12;
        }

        .st-owner-topbar-right {
            gap: .28rem;
        }

        .st-owner-topbar-actions {
            gap: .28rem;
        }

        .st-owner-topbar-link,
        .st-owner-topbar-cta {
            min-height: 34px;
            padding: 6px 9px;
            border-radius: 10px;
            font-size: .82rem;
        }

        .st-owner-topbar-link i,
        .st-owner-topbar-cta i {
            margin-right: .25rem !important;
        }

        .st-owner-plan-pill {
            padding: .22rem .48rem;
            font-size: .66rem;
            max-width: 170px;
        }

        .st-owner-plan-label {
            font-size: .56rem;
        }
    }

    @media (max-width: 575.98px) {
        .st-owner-topbar {
            padding: 7px 10px;
        }
    }

    /* Desktop sidebar collapse hover control */
    .st-owner-sidebar {
        position: relative;
    }

    .st-owner-sidebar-collapse {
        position: absolute;
        top: 24px;
        left: 12px;
        z-index: 15;
        width: 34px;
        height: 34px;
        display: inline-flex;
        align-items: center;
        justify-content: center;
        border-radius: 12px;
        border: 1px solid rgba(148,163,184,.22);
        background: rgba(15,23,42,.94);
        color: rgba(226,232,240,.82);
        box-shadow: 0 12px 24px rgba(2,6,23,.24);
        opacity: 0;
        transform: translateX(-8px);
        pointer-events: none;
        transition: opacity .16s ease, transform .16s ease, background .16s ease, border-color .16s ease;
    }

    .st-owner-sidebar:hover .st-owner-sidebar-collapse,
    .st-owner-sidebar:focus-within .st-owner-sidebar-collapse,
    .st-owner-sidebar-collapse:focus-visible {
        opacity: 1;
        transform: translateX(0);
        pointer-events: auto;
    }

    .st-owner-sidebar-collapse:hover,
    .st-owner-sidebar-collapse:focus-visible {
        color: #ffffff;
        background: rgba(30,41,59,.98);
        border-color: rgba(56,189,248,.42);
        outline: none;
    }

    .st-owner-sidebar-collapse i {
        font-size: .82rem;
        line-height: 1;
    }

    .is-owner-nav-collapsed .st-owner-sidebar-collapse {
        left: 10px;
    }

    .st-owner-shell-public .st-owner-sidebar-collapse {
        background: #ffffff !important;
        border-color: rgba(148,163,184,.36) !important;
        color: #334155 !important;
        box-shadow: 0 12px 24px rgba(15,23,42,.10) !important;
    }

    .st-owner-shell-public .st-owner-sidebar-collapse:hover,
    .st-owner-shell-public .st-owner-sidebar-collapse:focus-visible {
        background: #eff6ff !important;
        border-color: #93c5fd !important;
        color: #1d4ed8 !important;
    }

    @media (max-width: 991.98px) {
        .st-owner-sidebar-collapse {
            display: none !important;
        }
    }
</style>";
    }
}
