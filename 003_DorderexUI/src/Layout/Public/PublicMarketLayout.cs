/*
 * Lays out every public storefront page for a workspace chosen by the request's host name. On
 * initialization it resolves the workspace context, reads the site-wide checkout setting, checks
 * in the database whether the workspace can take payments, and reads the sign-in state; until all
 * of that finishes it shows only a loading card. Once loaded, it either wraps the page body in a
 * cascading workspace value between a header, a footer and a mobile bottom bar, or, when no
 * workspace matched, shows the body alone. The header, footer and mobile bar each decide which
 * links to show from the workspace's mode and feature flags, so the same conditions repeat across
 * them and must be kept in step. When checkout is available, a script cart helper is registered
 * after rendering, and the item count is read from browser storage under a per-workspace key
 * through a JS-invokable refresh method.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Dorderex.App.Services;
using Dorderex.UI.Components.Shared;

namespace Dorderex.UI.Layout.Public
{
    /// <summary>
    /// Derives from LayoutComponentBase so routed pages render inside it through Body. It has no
    /// markup file, so all output is built by hand in BuildRenderTree and the helper methods below.
    /// </summary>
    public class PublicMarketLayout : LayoutComponentBase
    {
        /// <summary>
        /// Read only once, during initialization, to choose between portal dashboard links and
        /// login links; later changes in sign-in state are not picked up.
        /// </summary>
        [Inject]
        private AuthenticationStateProvider AuthStateProvider { get; set; } = default!;

        /// <summary>
        /// Maps the request host to a workspace context. A null result puts the layout into its
        /// fallback branch, with no header, footer or mobile bar.
        /// </summary>
        [Inject]
        private PublicWorkspaceResolver PublicResolver { get; set; } = default!;

        [Inject]
        private NavigationManager Nav { get; set; } = default!;

        /// <summary>
        /// Supplies the site-wide switch for public product checkout, which gates the per-workspace
        /// database check in GetPublicCheckoutAvailableAsync.
        /// </summary>
        [Inject]
        private SystemSettingsService Settings { get; set; } = default!;

        /// <summary>
        /// A factory rather than a scoped context, so the checkout query gets its own short-lived
        /// context that is disposed as soon as the query ends.
        /// </summary>
        [Inject]
        private IDbContextFactory<Dorderex.Data.AppDbContext> DbFactory { get; set; } = default!;

        /// <summary>
        /// Used only for the cart helper: registering this component and reading the stored item
        /// count.
        /// </summary>
        [Inject]
        private IJSRuntime JS { get; set; } = default!;

        /// <summary>
        /// Set once in OnInitializedAsync and then read by every render helper. The helpers use the
        /// null-forgiving operator because BuildRenderTree calls them only when this is non-null.
        /// </summary>
        private PublicWorkspaceContext? market;

        /// <summary>
        /// Both portal links need a signed-in user and a known workspace id. A signed-in visitor on
        /// a workspace with an id gets the vendor dashboard path with that id as the workspaceId
        /// query value; anyone else gets the login path.
        /// </summary>
        private string VendorPortalHref =>
            IsAuthenticated && market?.WorkspaceId != null
                ? $"/vendor?workspaceId={market.WorkspaceId}"
                : "/vendor-login";

        /// <summary>
        /// Follows the same rule as VendorPortalHref but targets the owner area. The footer's owner
        /// login link uses it, and that link is shown in every mode.
        /// </summary>
        private string OwnerPortalHref =>
            IsAuthenticated && market?.WorkspaceId != null
                ? $"/owner?workspaceId={market.WorkspaceId}"
                : "/owner-login";

        /// <summary>
        /// Only the first address line decides whether the footer shows an address block and a maps
        /// link. A record with a city but no first line shows the "not listed" text instead.
        /// </summary>
        private bool HasAddress =>
            !string.IsNullOrWhiteSpace(market?.AddressLine1);

        /// <summary>
        /// Empty or whitespace parts are dropped before joining with single spaces, and the comma
        /// goes on the city only. City "Springfield", State "IL" and PostalCode "62701" give
        /// "Springfield, IL 62701". With no city the result is "IL 62701". With nothing set it is
        /// an empty string, which the footer skips.
        /// </summary>
        private string CityStatePostal =>
            string.Join(" ", new[]
            {
                string.IsNullOrWhiteSpace(market?.City) ? null : market.City + ",",
                market?.State,
                market?.PostalCode
            }.Where(x => !string.IsNullOrWhiteSpace(x)));

        /// <summary>
        /// Builds a maps search link from every non-empty address part, including the second line
        /// and the country, which CityStatePostal leaves out.
        /// </summary>
        private string GoogleMapsUrl
        {
            get
            {
                // Parts are joined with plain spaces and no commas, for example "12 Main St
                // Springfield IL 62701".
                var full = string.Join(" ",
                    new[]
                    {
                        market?.AddressLine1,
                        market?.AddressLine2,
                        market?.City,
                        market?.State,
                        market?.PostalCode,
                        market?.Country
                    }.Where(x => !string.IsNullOrWhiteSpace(x)));

                // EscapeDataString percent-encodes the whole query, so spaces become %20 and
                // characters such as '&' or '#' in an address cannot split the link's query
                // string.
                return "https://www.google.com/maps/search/?api=1&query=" + Uri.EscapeDataString(full);
            }
        }

        private string PhoneHref
        {
            get
            {
                // Keeps only digit characters for the tel: link, so "(555) 123-4567" becomes
                // "5551234567"; a leading plus sign is removed as well. A missing phone gives an
                // empty string, but the footer renders the link only when a phone is set.
                return new string((market?.Phone ?? "").Where(char.IsDigit).ToArray());
            }
        }

        /// <summary>
        /// Drives both the header nav's open class and the toggle button's icon. The toggle button
        /// flips it, and header links reset it so the menu closes after navigation.
        /// </summary>
        private bool MobileMenuOpen = false;
        /// <summary>
        /// Captured once during initialization. It sets the portal link targets and the vendor
        /// link's icon and label.
        /// </summary>
        private bool IsAuthenticated = false;
        /// <summary>
        /// The site-wide setting alone shows nothing. It only allows the per-workspace check that
        /// sets PublicCheckoutAvailable.
        /// </summary>
        private bool PublicCheckoutEnabled = false;
        /// <summary>
        /// True only when the site setting is on and the workspace is ready to take payments. It
        /// gates the cart links, the script cart registration and the cart count refresh.
        /// </summary>
        private bool PublicCheckoutAvailable = false;
        /// <summary>
        /// The last count read from browser storage. The badge renders only when it is above zero,
        /// and any failed read resets it to zero.
        /// </summary>
        private int CartItemCount = 0;
        /// <summary>
        /// Non-null once the cart helper has been registered. OnAfterRenderAsync uses it as the
        /// flag that stops a second registration.
        /// </summary>
        private DotNetObjectReference<PublicMarketLayout>? CartListenerReference;

        /// <summary>
        /// True from construction until OnInitializedAsync has finished all its awaits, so the
        /// first render shows only the loading card.
        /// </summary>
        private bool isLoading = true;

        /// <summary>
        /// Chooses one of three states: loading, no workspace, or a full page. Sequence numbers
        /// must stay fixed literals so the renderer can diff successive frames by position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "pm-shell");

            if (isLoading)
            {
                // While loading, Body is not added at all, so the routed page component is not
                // created until the workspace is known.
                builder.AddMarkupContent(2, "<main class=\"pm-main\"><div class=\"pm-card\"><p class=\"pm-muted\">Loading...</p></div></main>");
            }
            else if (market == null)
            {
                // No workspace matched the host. The page still renders with the maintenance
                // banner, but without header, footer, mobile bar or a cascaded workspace value, so
                // a cascading parameter of that type stays null in pages here.
                builder.OpenElement(3, "main");
                builder.AddAttribute(4, "class", "pm-main");
                builder.OpenComponent<MaintenanceBanner>(5);
                builder.CloseComponent();
                builder.AddContent(6, Body);
                builder.CloseElement();
            }
            else
            {
                // A region starts a new sequence scope, so RenderHeader can number its frames from
                // zero even though this method already uses those numbers.
                builder.OpenRegion(7);
                RenderHeader(builder);
                builder.CloseRegion();

                builder.OpenElement(8, "main");
                builder.AddAttribute(9, "class", "pm-main");
                // Pages and components below receive the resolved context as a cascading parameter
                // of type PublicWorkspaceContext and do not need to resolve the host again.
                builder.OpenComponent<CascadingValue<PublicWorkspaceContext>>(10);
                builder.AddComponentParameter(11, "Value", market);
                // The banner and body sit inside the cascading value. The fragment numbers its
                // frames from zero because it is built as separate child content.
                builder.AddComponentParameter(12, "ChildContent", (RenderFragment)(b =>
                {
                    b.OpenComponent<MaintenanceBanner>(0);
                    b.CloseComponent();
                    b.AddContent(1, Body);
                }));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenRegion(13);
                RenderFooter(builder);
                builder.CloseRegion();
            }

            // Tested on its own, outside the full-page branch, so it depends only on market being
            // set; in the no-workspace state the mobile bar is skipped.
            if (market != null)
            {
                builder.OpenRegion(14);
                RenderMobileNav(builder);
                builder.CloseRegion();
            }

            builder.CloseElement();

            // The style block is emitted in every state, after the shell closes, so its rules
            // apply to whatever the shell contains.
            builder.AddMarkupContent(15, PageStyles);
        }

        /// <summary>
        /// Builds the brand link, the mobile menu toggle and the main nav. Each link's presence
        /// follows the workspace's mode and feature flags, and RenderFooter and RenderMobileNav
        /// check the same flags, so a new flag needs matching changes in all three.
        /// </summary>
        private void RenderHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "header");
            builder.AddAttribute(1, "class", "pm-header");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "pm-header-inner");

            builder.OpenElement(4, "a");
            builder.AddAttribute(5, "class", "pm-brand");
            builder.AddAttribute(6, "href", "/");
            // Falls back to an initials mark from GetInitials when no logo URL is set, so the
            // brand always shows something beside the name.
            if (!string.IsNullOrWhiteSpace(market!.LogoUrl))
            {
                builder.OpenElement(7, "img");
                builder.AddAttribute(8, "src", market.LogoUrl);
                builder.AddAttribute(9, "alt", market.PublicName + " logo");
                builder.AddAttribute(10, "class", "pm-logo");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "pm-logo-mark");
                builder.AddContent(13, GetInitials(market.PublicName));
                builder.CloseElement();
            }

            builder.OpenElement(14, "div");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "pm-brand-name");
            builder.AddContent(17, market.PublicName);
            builder.CloseElement();
            if (!string.IsNullOrWhiteSpace(market.PublicTagline))
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "pm-brand-sub");
                builder.AddContent(20, market.PublicTagline);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "type", "button");
            builder.AddAttribute(23, "class", "pm-mobile-menu-btn");
            // The callback is bound to this component, so after a click the layout re-renders and
            // the nav's open class and the button icon follow the new MobileMenuOpen value.
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleMobileMenu));
            builder.AddAttribute(25, "aria-label", "Toggle menu");
            builder.OpenElement(26, "i");
            builder.AddAttribute(27, "class", "bi " + (MobileMenuOpen ? "bi-x-lg" : "bi-list"));
            builder.CloseElement();
            builder.AddMarkupContent(28, "\n<span>Menu</span>");
            builder.CloseElement();

            builder.OpenElement(29, "nav");
            // With the menu closed this gives "pm-nav " with a trailing space, which a class list
            // ignores.
            builder.AddAttribute(30, "class", "pm-nav " + (MobileMenuOpen ? "open" : ""));

            // Home and Shop use exact matching. With prefix matching, Home would be active on
            // every page because every path starts with "/", and Shop would also light up on
            // "/shop/cart".
            RenderNavLink(builder, 31, "/", true, true, b => b.AddContent(0, "Home"));
            RenderNavLink(builder, 32, "/events", false, true, b => b.AddContent(0, "Events"));

            if (market.PublicInventoryEnabled)
            {
                RenderNavLink(builder, 33, "/shop", true, true,
                    b => b.AddContent(0, market!.IsOwnerStoreMode ? "Products" : "Shop"));
            }

            // The cart link needs both public inventory and checkout availability, the same pair
            // of conditions the mobile bar uses.
            if (market.PublicInventoryEnabled && PublicCheckoutAvailable)
            {
                RenderNavLink(builder, 34, "/shop/cart", false, true, b =>
                {
                    b.OpenElement(0, "span");
                    b.AddAttribute(1, "class", "pm-cart-nav-label");
                    b.AddMarkupContent(2, "<i class=\"bi bi-cart3\"></i>\n<span>Cart</span>");
                    // At zero the badge span is left out entirely, so an empty cart shows only the
                    // icon and label.
                    if (CartItemCount > 0)
                    {
                        b.OpenElement(3, "span");
                        b.AddAttribute(4, "class", "pm-cart-count");
                        b.AddContent(5, CartItemCount);
                        b.CloseElement();
                    }
                    b.CloseElement();
                });
            }

            if (market.IsVendorMarketMode && market.VendorDirectoryEnabled)
            {
                RenderNavLink(builder, 35, "/vendors", false, true, b => b.AddContent(0, "Vendors"));
            }

            if (market.IsVendorMarketMode && market.PublicMapEnabled)
            {
                RenderNavLink(builder, 36, "/map", false, true, b => b.AddContent(0, "Map"));
            }

            // Vendor-market mode gets the Apply link and owner-store mode gets Contact. A
            // workspace in neither mode gets neither link.
            if (market.IsVendorMarketMode)
            {
                RenderNavLink(builder, 37, "/apply", false, true, b => b.AddContent(0, "Apply"));
            }
            else if (market.IsOwnerStoreMode)
            {
                RenderNavLink(builder, 38, "/contact", false, true, b => b.AddContent(0, "Contact"));
            }

            // The vendor portal link is a plain anchor, not a NavLink, so it never gets an active
            // class, but it still closes the mobile menu on click.
            if (market.IsVendorMarketMode)
            {
                builder.OpenElement(39, "a");
                builder.AddAttribute(40, "href", VendorPortalHref);
                builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseMobileMenu));
                builder.OpenElement(42, "i");
                builder.AddAttribute(43, "class", "bi " + (IsAuthenticated ? "bi-speedometer2" : "bi-person-badge"));
                builder.CloseElement();
                builder.AddMarkupContent(44, "\n");
                builder.AddContent(45, IsAuthenticated ? "Vendor Dashboard" : "Vendor Login");
                builder.CloseElement();
            }

            // These three closes end the nav, the inner header div and the header, in that order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "footer");
            builder.AddAttribute(1, "class", "pm-footer");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "pm-footer-inner pm-footer-grid");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "pm-footer-card pm-footer-brand-card");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "pm-footer-label");
            builder.AddContent(8, market!.IsOwnerStoreMode ? "About the Store" : "About the Market");
            builder.CloseElement();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "pm-footer-brand-row");
            builder.OpenElement(11, "strong");
            builder.AddContent(12, market.PublicName);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "pm-footer-desc");
            builder.AddMarkupContent(15, market.IsOwnerStoreMode
                ? "<span>Browse available products, store information, and updates before your visit.</span>"
                : "<span>Explore local vendors, browse products, view booth information, and stay connected with upcoming market updates.</span>");
            builder.CloseElement();

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "pm-footer-mini-links");
            // Home and Events are always listed. The footer's quick links leave out the cart,
            // Apply and Contact links.
            builder.AddMarkupContent(18, "<a href=\"/\">Home</a>\n<a href=\"/events\">Events</a>");
            if (market.PublicInventoryEnabled)
            {
                builder.OpenElement(19, "a");
                builder.AddAttribute(20, "href", "/shop");
                builder.AddContent(21, market.IsOwnerStoreMode ? "Products" : "Shop");
                builder.CloseElement();
            }
            if (market.IsVendorMarketMode && market.VendorDirectoryEnabled)
            {
                builder.AddMarkupContent(22, "<a href=\"/vendors\">Vendors</a>");
            }
            if (market.IsVendorMarketMode && market.PublicMapEnabled)
            {
                builder.AddMarkupContent(23, "<a href=\"/map\">Map</a>");
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "pm-footer-card pm-footer-location");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "pm-footer-location-head");
            builder.AddMarkupContent(28, "<div class=\"pm-footer-location-icon\"><i class=\"bi bi-geo-alt\"></i></div>");
            builder.OpenElement(29, "div");
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "pm-footer-label");
            builder.AddContent(32, market.IsOwnerStoreMode ? "Visit the Store" : "Visit the Market");
            builder.CloseElement();
            builder.AddMarkupContent(33, "<div class=\"pm-footer-location-sub\">Plan your visit or get directions.</div>");
            builder.CloseElement();
            builder.CloseElement();

            // Address parts are separated by line breaks. An optional line is skipped together
            // with its break, and the country line has no trailing break.
            if (HasAddress)
            {
                builder.OpenElement(34, "address");
                builder.AddAttribute(35, "class", "pm-footer-address");
                builder.AddContent(36, market.AddressLine1);
                builder.AddMarkupContent(37, "<br>");
                if (!string.IsNullOrWhiteSpace(market.AddressLine2))
                {
                    builder.AddContent(38, market.AddressLine2);
                    builder.AddMarkupContent(39, "<br>");
                }
                if (!string.IsNullOrWhiteSpace(CityStatePostal))
                {
                    builder.AddContent(40, CityStatePostal);
                    builder.AddMarkupContent(41, "<br>");
                }
                if (!string.IsNullOrWhiteSpace(market.Country))
                {
                    builder.AddContent(42, market.Country);
                }
                builder.CloseElement();

                // Opens the maps search in a new tab; rel=noopener keeps the opened page from
                // reaching back to this one through window.opener.
                builder.OpenElement(43, "a");
                builder.AddAttribute(44, "class", "pm-footer-action-link");
                builder.AddAttribute(45, "href", GoogleMapsUrl);
                builder.AddAttribute(46, "target", "_blank");
                builder.AddAttribute(47, "rel", "noopener");
                builder.AddMarkupContent(48, "<i class=\"bi bi-map\"></i>\nOpen in Maps");
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(49, "<div class=\"pm-footer-empty\">Address not listed yet.</div>");
            }

            // The visible text keeps the phone as entered, while the tel: target uses the
            // digits-only PhoneHref.
            if (!string.IsNullOrWhiteSpace(market.Phone))
            {
                builder.OpenElement(50, "a");
                builder.AddAttribute(51, "class", "pm-footer-action-link");
                builder.AddAttribute(52, "href", "tel:" + PhoneHref);
                builder.AddMarkupContent(53, "<i class=\"bi bi-telephone\"></i>\n");
                builder.AddContent(54, market.Phone);
                builder.CloseElement();
            }

            if (!string.IsNullOrWhiteSpace(market.FacebookUrl))
            {
                builder.OpenElement(55, "a");
                builder.AddAttribute(56, "class", "pm-footer-action-link");
                builder.AddAttribute(57, "href", market.FacebookUrl);
                builder.AddAttribute(58, "target", "_blank");
                builder.AddAttribute(59, "rel", "noopener");
                builder.AddMarkupContent(60, "<i class=\"bi bi-facebook\"></i>\nFacebook");
                builder.CloseElement();
            }

            if (!string.IsNullOrWhiteSpace(market.PublicHours))
            {
                builder.OpenElement(61, "div");
                builder.AddAttribute(62, "class", "pm-footer-hours");
                builder.AddMarkupContent(63, "<i class=\"bi bi-clock\"></i>\n");
                builder.OpenElement(64, "span");
                builder.AddContent(65, market.PublicHours);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "pm-footer-card pm-footer-newsletter-card");
            builder.OpenComponent<NewsletterSignupBox>(68);
            // Requires the resolved workspace to have a WorkspaceId: .Value throws
            // InvalidOperationException when it is null, which would abort the footer render.
            builder.AddComponentParameter(69, "WorkspaceId", market.WorkspaceId!.Value);
            builder.AddComponentParameter(70, "Source", "public-footer");
            builder.AddComponentParameter(71, "IsOwnerStoreMode", market.IsOwnerStoreMode);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "pm-footer-meta");
            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "pm-footer-meta-main");
            builder.OpenElement(76, "span");
            builder.AddAttribute(77, "class", "pm-footer-copy");
            // The year comes from DateTime.Now on the machine running the component, evaluated on
            // each render.
            builder.AddContent(78, $"© {DateTime.Now.Year} {market.PublicName}");
            builder.CloseElement();

            // The meta row repeats the phone and Facebook links from the location card, and each
            // one's dot separator is emitted only together with its link.
            if (!string.IsNullOrWhiteSpace(market.Phone))
            {
                builder.AddMarkupContent(79, "<span class=\"pm-footer-meta-dot\"></span>\n");
                builder.OpenElement(80, "a");
                builder.AddAttribute(81, "href", "tel:" + PhoneHref);
                builder.AddContent(82, market.Phone);
                builder.CloseElement();
            }

            if (!string.IsNullOrWhiteSpace(market.FacebookUrl))
            {
                builder.AddMarkupContent(83, "<span class=\"pm-footer-meta-dot\"></span>\n");
                builder.OpenElement(84, "a");
                builder.AddAttribute(85, "href", market.FacebookUrl);
                builder.AddAttribute(86, "target", "_blank");
                builder.AddAttribute(87, "rel", "noopener");
                builder.AddAttribute(88, "aria-label", "Facebook");
                builder.AddMarkupContent(89, "<i class=\"bi bi-facebook\"></i>");
                builder.CloseElement();
            }

            // The owner login link appears in every mode. OwnerPortalHref sends signed-in users to
            // the owner area instead of the login page.
            builder.AddMarkupContent(90, "<span class=\"pm-footer-meta-dot\"></span>\n");
            builder.OpenElement(91, "a");
            builder.AddAttribute(92, "href", OwnerPortalHref);
            builder.AddAttribute(93, "class", "pm-footer-login-link");
            builder.AddContent(94, market.IsOwnerStoreMode ? "Store owner login" : "Market owner login");
            builder.CloseElement();
            builder.CloseElement();

            // This link sits at the end of the meta row, outside the meta-main group, so the
            // margin-left:auto rule in the styles can push it to the right on wide screens.
            if (market.ShowPoweredByDorderex)
            {
                builder.AddMarkupContent(95, "<a href=\"https://dorderex.example\" target=\"_blank\" rel=\"noopener\" class=\"pm-powered pm-footer-powered-link\"><img src=\"_content/Dorderex.UI/images/branding/logos/X-logo.png\" alt=\"Dorderex\" class=\"pm-powered-icon\">\n<span>Powered by Dorderex</span></a>");
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Builds the bottom quick bar. Its links pass closesMenu as false because this bar is
        /// separate from the header menu. It also adds a Lookup link under public inventory that
        /// the header does not have.
        /// </summary>
        private void RenderMobileNav(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "nav");
            builder.AddAttribute(1, "class", "pm-mobile-bottom-nav");
            builder.AddAttribute(2, "aria-label", "Mobile quick navigation");

            RenderNavLink(builder, 3, "/events", false, false,
                b => b.AddMarkupContent(0, "<i class=\"bi bi-calendar-event\"></i>\n<span>Events</span>"));

            if (market!.PublicInventoryEnabled)
            {
                RenderNavLink(builder, 4, "/shop", true, false, b =>
                {
                    b.AddMarkupContent(0, "<i class=\"bi bi-bag\"></i>\n");
                    b.OpenElement(1, "span");
                    b.AddContent(2, market!.IsOwnerStoreMode ? "Products" : "Shop");
                    b.CloseElement();
                });

                RenderNavLink(builder, 5, "/lookup", false, false,
                    b => b.AddMarkupContent(0, "<i class=\"bi bi-upc-scan\"></i>\n<span>Lookup</span>"));
            }

            // Same gate as the header cart link. Here the badge sits inside an icon wrapper, and
            // the styles position it over the icon's corner.
            if (market.PublicInventoryEnabled && PublicCheckoutAvailable)
            {
                RenderNavLink(builder, 6, "/shop/cart", false, false, b =>
                {
                    b.OpenElement(0, "span");
                    b.AddAttribute(1, "class", "pm-mobile-cart-icon");
                    b.AddMarkupContent(2, "<i class=\"bi bi-cart3\"></i>");
                    if (CartItemCount > 0)
                    {
                        b.OpenElement(3, "span");
                        b.AddAttribute(4, "class", "pm-cart-count");
                        b.AddContent(5, CartItemCount);
                        b.CloseElement();
                    }
                    b.CloseElement();
                    b.AddMarkupContent(6, "\n<span>Cart</span>");
                });
            }

            if (market.IsVendorMarketMode && market.VendorDirectoryEnabled)
            {
                RenderNavLink(builder, 7, "/vendors", false, false,
                    b => b.AddMarkupContent(0, "<i class=\"bi bi-shop-window\"></i>\n<span>Vendors</span>"));
            }

            if (market.IsVendorMarketMode && market.PublicMapEnabled)
            {
                RenderNavLink(builder, 8, "/map", false, false,
                    b => b.AddMarkupContent(0, "<i class=\"bi bi-map\"></i>\n<span>Map</span>"));
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Wraps NavLink in a region keyed by the caller's sequence number, so the fixed inner
        /// numbers 0 to 4 stay unique on every call. href and onclick are not declared NavLink
        /// parameters; they pass through its additional attributes onto the rendered anchor.
        /// </summary>
        private void RenderNavLink(RenderTreeBuilder builder, int sequence, string href, bool matchAll, bool closesMenu, RenderFragment childContent)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<NavLink>(0);
            builder.AddComponentParameter(1, "href", href);
            // Leaving Match unset keeps NavLink's default prefix matching, so a link such as
            // "/events" stays active on its sub-paths too.
            if (matchAll)
            {
                builder.AddComponentParameter(2, "Match", NavLinkMatch.All);
            }
            if (closesMenu)
            {
                builder.AddComponentParameter(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseMobileMenu));
            }
            builder.AddComponentParameter(4, "ChildContent", childContent);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private void ToggleMobileMenu()
        {
            MobileMenuOpen = !MobileMenuOpen;
        }

        /// <summary>
        /// Attached to header nav links so that choosing a link on a small screen also folds the
        /// menu away.
        /// </summary>
        private void CloseMobileMenu()
        {
            MobileMenuOpen = false;
        }

        /// <summary>
        /// The order of awaits matters: GetPublicCheckoutAvailableAsync reads both market and
        /// PublicCheckoutEnabled, so both must be set first. isLoading is cleared only at the end,
        /// so the loading card covers every await.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Only the host name is used, without scheme, port or path, so every path on the same
            // host resolves to the same workspace.
            var host = Nav.ToAbsoluteUri(Nav.Uri).Host;

            market = await PublicResolver.ResolveAsync(host);
            PublicCheckoutEnabled = await Settings.IsPublicProductCheckoutEnabledAsync();
            PublicCheckoutAvailable = await GetPublicCheckoutAvailableAsync();

            var authState = await AuthStateProvider.GetAuthenticationStateAsync();
            // A missing user or identity counts as signed out.
            IsAuthenticated = authState.User?.Identity?.IsAuthenticated ?? false;

            isLoading = false;
        }

        /// <summary>
        /// firstRender cannot be used, because the first render happens while still loading, when
        /// PublicCheckoutAvailable is false. The null check on CartListenerReference instead allows
        /// registration on the first render after checkout is known to be available, and only once.
        /// When checkout is unavailable, nothing is registered.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (CartListenerReference != null || !PublicCheckoutAvailable)
                return;

            CartListenerReference = DotNetObjectReference.Create(this);
            // Hands script a reference to this component so it can call the JS-invokable
            // RefreshPublicCartCount. The count is then read straight away rather than waiting for
            // script to call.
            await JS.InvokeVoidAsync("DorderexPublicCart.register", CartListenerReference);
            await RefreshPublicCartCount();
        }

        /// <summary>
        /// Called from OnAfterRenderAsync and from script. It reads the count stored under the
        /// current workspace's key and re-renders through InvokeAsync, which moves the state change
        /// onto the renderer's context when the call comes from script.
        /// </summary>
        [JSInvokable]
        public async Task RefreshPublicCartCount()
        {
            // Without checkout or a workspace id there is no cart key to read, so the badge is
            // forced to zero.
            if (!PublicCheckoutAvailable || market?.WorkspaceId == null)
            {
                CartItemCount = 0;
                await InvokeAsync(StateHasChanged);
                return;
            }

            try
            {
                CartItemCount = await JS.InvokeAsync<int>(
                    "DorderexPublicCart.getCount",
                    GetCartStorageKey(market.WorkspaceId.Value));
            }
            catch
            {
                // Any failure of the script call, such as a missing helper or unreadable storage,
                // resets the badge to zero instead of letting the exception leave the callback.
                CartItemCount = 0;
            }

            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Returns true only when the site setting is on and the workspace row has online checkout
        /// enabled, charges enabled, payouts enabled and a non-blank connected account id. All four
        /// flags are checked in one projection inside the database query.
        /// </summary>
        private async Task<bool> GetPublicCheckoutAvailableAsync()
        {
            if (!PublicCheckoutEnabled || market?.WorkspaceId == null)
                return false;

            await using var db = await DbFactory.CreateDbContextAsync();

            // If no row matches the id, FirstOrDefaultAsync returns false, the default for bool,
            // so an unknown workspace counts as unavailable.
            return await db.Workspaces
                .Where(x => x.Id == market.WorkspaceId.Value)
                .Select(x =>
                    x.OnlineCheckoutEnabled &&
                    x.StripeChargesEnabled &&
                    x.StripePayoutsEnabled &&
                    !string.IsNullOrWhiteSpace(x.StripeConnectedAccountId))
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// The "N" format writes the Guid as 32 hex digits with no hyphens or braces. The key is
        /// therefore "dorderex_public_cart_" followed by those 32 characters, one cart per workspace.
        /// </summary>
        private static string GetCartStorageKey(Guid workspaceId)
        {
            return $"dorderex_public_cart_{workspaceId:N}";
        }

        /// <summary>
        /// Returns "M" for a blank name, the upper-cased first letter of a one-word name, or the
        /// first letters of the first and last words. "green valley market" gives "GM" and
        /// "harvest" gives "H". Only spaces split words, so tabs and hyphens do not.
        /// </summary>
        private static string GetInitials(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return "M";

            // RemoveEmptyEntries drops runs of spaces, so "  A  B " still splits into two parts,
            // and each part has at least one character to index.
            var parts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 1)
                return parts[0][0].ToString().ToUpperInvariant();

            return $"{parts[0][0]}{parts[^1][0]}".ToUpperInvariant();
        }

        /// <summary>
        /// Emitted as raw markup on every render, with breakpoints at 1050px and 720px. Several
        /// selectors are declared more than once, so later blocks and the !important rules decide
        /// the final look; editing an earlier rule may have no visible effect.
        /// </summary>
        private const string PageStyles = """
<style>
    .pm-footer-inner.pm-footer-grid {
        width: 100%;
        max-width: 1180px;
        margin: 0 auto;
        display: grid;
        grid-template-columns: minmax(0, 1fr) minmax(240px, .82fr) minmax(300px, 1fr);
        gap: .8rem;
        align-items: stretch;
    }

    .pm-footer-card {
        min-width: 0;
        align-self: stretch;
        border-radius: 12px;
        border: 1px solid rgba(15, 23, 42, .10);
        background: #ffffff;
        backdrop-filter: none;
        box-shadow: none;
        padding: 1rem;
    }

    .pm-footer-brand-card {
        display: flex;
        flex-direction: column;
        justify-content: flex-start;
        gap: .58rem;
    }

    .pm-footer-brand-row {
        display: flex;
        flex-wrap: wrap;
        align-items: center;
        gap: .45rem;
        justify-content: flex-start;
    }

        .pm-footer-brand-row strong {
            color: #0f172a;
            font-size: 1rem;
            font-weight: 950;
            line-height: 1.1;
        }

    .pm-footer-label {
        color: #0f172a;
        font-size: .74rem;
        font-weight: 950;
        letter-spacing: .08em;
        text-transform: uppercase;
    }

    .pm-footer-desc {
        color: #475569;
        font-size: .84rem;
        font-weight: 740;
        line-height: 1.32;
    }

    .pm-footer-mini-links {
        display: flex;
        flex-wrap: wrap;
        gap: .38rem;
        margin-top: 0;
    }

        .pm-footer-mini-links a {
            display: inline-flex;
            align-items: center;
            min-height: 26px;
            padding: .25rem .55rem;
            border-radius: 999px;
            border: 1px solid rgba(37,99,235,.10);
            background: rgba(37,99,235,.05);
            color: #1d4ed8;
            font-size: .76rem;
            font-weight: 900;
            text-decoration: none;
        }

            .pm-footer-mini-links a:hover {
                background: rgba(37,99,235,.10);
                color: #1e40af;
            }

    .pm-footer-location {
        display: flex;
        flex-direction: column;
        align-items: flex-start;
        justify-content: flex-start;
        gap: .45rem;
        height: auto !important;
    }

        .pm-footer-location > * {
            flex: 0 0 auto !important;
        }

    .pm-footer-location-head {
        display: flex;
        gap: .55rem;
        align-items: flex-start;
        margin: 0;
        padding: 0;
        line-height: 1.1;
    }

    .pm-footer-location-icon {
        width: 34px;
        height: 34px;
        border-radius: 12px;
        display: flex;
        align-items: center;
        justify-content: center;
        background: rgba(37,99,235,.08);
        border: 1px solid rgba(37,99,235,.12);
        color: #2563eb;
        font-size: .95rem;
        flex: 0 0 auto;
    }

    .pm-footer-location-sub {
        color: #64748b;
        font-size: .76rem;
        font-weight: 800;
        margin-top: 0;
        line-height: 1.1;
    }

    .pm-footer-address {
        margin: 0;
        padding: .5rem .6rem;
        border-radius: 12px;
        background: rgba(248,250,252,.82);
        border: 1px solid rgba(15,23,42,.05);
        color: #334155;
        font-style: normal;
        font-size: .8rem;
        font-weight: 760;
        line-height: 1.28;
    }

    .pm-footer-empty {
        color: #64748b;
        font-size: .92rem;
        font-weight: 800;
    }

    .pm-footer-action-link {
        display: inline-flex;
        align-items: center;
        justify-content: center;
        gap: .4rem;
        width: fit-content;
        min-height: 32px;
        padding: .42rem .68rem;
        border-radius: 999px;
        background: rgba(37,99,235,.06);
        border: 1px solid rgba(37,99,235,.10);
        color: #2563eb;
        font-size: .82rem;
        font-weight: 900;
        text-decoration: none;
    }

        .pm-footer-action-link:hover {
            background: rgba(37,99,235,.11);
            color: #1d4ed8;
        }

    .pm-footer-hours {
        display: inline-flex;
        align-items: flex-start;
        gap: .45rem;
        max-width: 100%;
        color: #334155;
        font-size: .86rem;
        font-weight: 850;
        line-height: 1.45;
    }

        .pm-footer-hours i {
            color: #2563eb;
            margin-top: .12rem;
        }

    .pm-footer-newsletter-card {
        padding: 0;
        overflow: hidden;
        display: flex;
        background: #ffffff;
    }

        .pm-footer-newsletter-card .pm-newsletter {
            width: 100%;
            height: 100%;
            margin: 0;
            padding: 1rem;
            border: 0;
            border-radius: 12px;
            background: #ffffff;
            box-shadow: none;
            display: flex;
            flex-direction: column;
            justify-content: center;
        }

    .pm-newsletter-kicker {
        display: block;
        margin: 0 0 .2rem;
        color: #2563eb;
        font-size: .66rem;
        font-weight: 950;
        letter-spacing: .08em;
        line-height: 1;
        text-transform: uppercase;
    }

    .pm-newsletter-title {
        margin: 0 0 .18rem;
        color: #0f172a;
        font-size: .92rem;
        font-weight: 950;
        line-height: 1.02;
    }

    .pm-newsletter-sub {
        margin: 0 0 .5rem;
        color: #475569;
        font-size: .78rem;
        font-weight: 730;
        line-height: 1.24;
    }
    
        .pm-newsletter-input::placeholder {
            color: #94a3b8;
        }

        .pm-newsletter-input:focus {
            border-color: rgba(37,99,235,.55);
            box-shadow: none;
            outline: 2px solid rgba(37,99,235,.25);
            outline-offset: 2px;
        }

    .pm-newsletter-message {
        margin: 0 0 .85rem;
        padding: .7rem .85rem;
        border-radius: 14px;
        font-size: .88rem;
        font-weight: 850;
        line-height: 1.35;
    }

        .pm-newsletter-message.success {
            background: rgba(34,197,94,.10);
            border: 1px solid rgba(34,197,94,.18);
            color: #166534;
        }

        .pm-newsletter-message.error {
            background: rgba(239,68,68,.08);
            border: 1px solid rgba(239,68,68,.16);
            color: #991b1b;
        }

    .pm-nav-cta-owner {
        background: rgba(15, 23, 42, .06);
        color: #0f172a;
        border: 1px solid rgba(15, 23, 42, .12);
    }

        .pm-nav-cta-owner:hover {
            background: rgba(37, 99, 235, .08);
            color: #0f172a;
            border-color: rgba(37, 99, 235, .20);
        }

    .pm-nav-cta-vendor {
        background: linear-gradient(180deg, #2563eb, #1d4ed8);
        color: #fff;
        border: 1px solid rgba(37, 99, 235, .24);
    }

        .pm-nav-cta-vendor:hover {
            background: linear-gradient(180deg, #1d4ed8, #1e40af);
            color: #fff;
        }

    .pm-cart-nav-label,
    .pm-mobile-cart-icon {
        position: relative;
        display: inline-flex;
        align-items: center;
        gap: .35rem;
    }

    .pm-cart-count {
        min-width: 18px;
        height: 18px;
        padding: 0 5px;
        border-radius: 999px;
        display: inline-flex;
        align-items: center;
        justify-content: center;
        background: #ef4444;
        color: #fff;
        font-size: .68rem;
        font-weight: 950;
        line-height: 1;
    }

    .pm-mobile-cart-icon .pm-cart-count {
        position: absolute;
        top: -8px;
        right: -11px;
    }

    @media (max-width: 1050px) {
        .pm-footer-inner.pm-footer-grid {
            grid-template-columns: 1fr 1fr;
        }

        .pm-footer-newsletter-card {
            grid-column: 1 / -1;
        }

            .pm-footer-newsletter-card .pm-newsletter-form {
                grid-template-columns: minmax(180px, 1fr) minmax(220px, 1.25fr) auto;
                gap: .8rem;
                align-items: center;
            }

            .pm-footer-newsletter-card .pm-newsletter-btn {
                width: auto;
                margin: 0;
            }
    }

    @media (max-width: 720px) {
        .pm-footer-inner.pm-footer-grid {
            grid-template-columns: 1fr;
        }

        .pm-footer-newsletter-card {
            grid-column: auto;
        }

            .pm-footer-newsletter-card .pm-newsletter-form {
                grid-template-columns: 1fr;
            }

            .pm-footer-newsletter-card .pm-newsletter-btn {
                width: 100%;
                margin-top: .1rem;
            }
    }

    /* Force newsletter spacing inside the footer card */
    .pm-footer-newsletter-card .pm-newsletter {
        display: flex;
        flex-direction: column;
    }

    .pm-footer-newsletter-card .pm-newsletter-form {
        display: flex !important;
        flex-direction: column !important;
        gap: 0 !important;
        margin-top: 1rem !important;
    }

    .pm-footer-newsletter-card .pm-newsletter-input {
        display: block !important;
        width: 100% !important;
        margin: 0 0 .75rem 0 !important;
        min-height: 44px;
    }

    .pm-footer-newsletter-card .pm-newsletter-btn {
        display: flex !important;
        width: 100% !important;
        margin-top: .1rem !important;
        min-height: 44px;
    }

    .pm-footer-newsletter-card .pm-newsletter-sub {
        margin-bottom: 1rem !important;
    }

    .pm-footer-newsletter-card .pm-newsletter {
        height: 100%;
        margin: 0;
        padding: 1.15rem;
        border: 0;
        border-radius: 22px;
        background: linear-gradient(135deg, rgba(255,255,255,.90), rgba(239,246,255,.80));
        box-shadow: none;
    }

    .pm-newsletter-form {
        display: block !important;
        margin: 0 !important;
    }

    .pm-newsletter-fields {
        display: flex !important;
        flex-direction: column !important;
        gap: .42rem !important;
        margin-top: .35rem !important;
    }

    .pm-newsletter-input {
        display: block !important;
        width: 100% !important;
        min-height: 34px !important;
        margin: 0 !important;
        border-radius: 10px !important;
        border: 1px solid rgba(148,163,184,.24) !important;
        background: rgba(255,255,255,.95) !important;
        color: #0f172a !important;
        padding: .48rem .7rem !important;
        outline: none !important;
        font-size: .82rem !important;
        font-weight: 780 !important;
        line-height: 1 !important;
    }

    .pm-newsletter-btn {
        display: flex !important;
        align-items: center !important;
        justify-content: center !important;
        width: 100% !important;
        min-height: 34px !important;
        margin: 0 !important;
        padding: .48rem .7rem !important;
        border-radius: 999px !important;
        border: 0 !important;
        background: linear-gradient(180deg, #2563eb, #1d4ed8) !important;
        color: #fff !important;
        font-size: .82rem !important;
        font-weight: 900 !important;
    }

    .pm-footer-meta {
        width: 100%;
        max-width: 1180px;
        margin: .85rem auto 0;
        padding: .85rem 0 1.15rem;
        border-top: 1px solid rgba(15,23,42,.08);
        display: flex;
        flex-wrap: wrap;
        align-items: center;
        gap: .55rem;
        color: #64748b;
        font-size: .82rem;
        font-weight: 780;
    }

    .pm-footer-meta-main {
        display: inline-flex;
        flex-wrap: wrap;
        align-items: center;
        gap: .55rem;
        min-width: 0;
    }

    .pm-footer-copy {
        color: #475569;
        font-weight: 850;
    }

        .pm-footer-meta a {
            color: #475569;
            text-decoration: none;
            font-weight: 850;
        }

            .pm-footer-meta a:hover {
                color: #0f172a;
                text-decoration: underline;
            }

    .pm-footer-login-link {
        display: inline;
        min-height: 0;
        padding: 0;
        border: 0;
        background: transparent;
        line-height: 1;
    }

        .pm-footer-login-link:hover {
            text-decoration: underline !important;
            color: #1d4ed8 !important;
        }

    .pm-footer-powered-link {
        display: inline-flex;
        align-items: center;
        gap: .32rem;
        margin-left: auto;
        padding: 0;
        border: 0;
        background: transparent;
        color: #475569;
        font-size: .82rem;
        font-weight: 850;
        line-height: 1;
    }

        .pm-footer-powered-link:hover {
            color: #0f172a;
            text-decoration: underline;
        }

        .pm-footer-powered-link .pm-powered-icon {
            width: 15px;
            height: 15px;
        }

    .pm-footer-meta-dot {
        width: 4px;
        height: 4px;
        border-radius: 999px;
        background: rgba(100,116,139,.55);
    }

    .pm-footer,
    .pm-footer * {
        box-shadow: none !important;
        text-shadow: none !important;
    }

    .pm-footer-card,
    .pm-footer-newsletter-card .pm-newsletter {
        background: #ffffff !important;
        backdrop-filter: none !important;
    }

    @media (max-width: 720px) {
        .pm-footer-newsletter-card, .pm-footer-newsletter-card .pm-newsletter, .pm-newsletter-form, .pm-newsletter-fields

    {
        width: 100% !important;
        max-width: 100% !important;
    }

    .pm-newsletter-fields {
        display: flex !important;
        flex-direction: column !important;
        gap: .8rem !important;
    }

    .pm-newsletter-input {
        width: 100% !important;
        min-width: 100% !important;
        max-width: 100% !important;
        box-sizing: border-box !important;
    }

    .pm-newsletter-btn {
        width: 100% !important;
        min-width: 100% !important;
        max-width: 100% !important;
        box-sizing: border-box !important;
    }

    .pm-footer-card {
        padding: 1rem !important;
    }

    .pm-footer-brand-row {
        align-items: flex-start;
    }

    .pm-footer-meta {
        flex-direction: column;
        align-items: center;
        gap: .55rem;
        text-align: center;
    }

    .pm-footer-meta-main {
        justify-content: center;
    }

    .pm-footer-meta-dot {
        display: none;
    }

    .pm-footer-copy {
        line-height: 1.3;
    }

    .pm-footer-login-link {
        width: auto;
    }

    .pm-footer-powered-link {
        margin-left: 0;
    }

    }
</style>
""";
    }
}
