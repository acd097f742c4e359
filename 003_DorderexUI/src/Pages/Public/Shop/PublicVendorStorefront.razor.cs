/*
 * Shows one vendor's public storefront for the market resolved from the request host: a hero card
 * plus a grid of up to 60 product cards linking to product pages. OnParametersSetAsync resolves
 * the market and, only when it has a workspace id, loads the active vendor and its current
 * discounts and products from one short-lived context. The discounts are reduced to labels in
 * VendorDiscountLabel and ProductDiscountLabels, which TryGetProductDiscountLabel reads per card
 * to choose a sale badge. BuildRenderTree picks the not-found, loading or storefront branch from
 * market, vendor and isLoading.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Dorderex.App.Services;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Layout.Public;
using Dorderex.UI.Services;

namespace Dorderex.UI.Pages.Public.Shop
{
    using Vendor = Dorderex.Data.Entities.Vendor;

    /// <summary>
    /// The int constraint means a non-numeric id such as /vendors/abc does not match this route.
    /// </summary>
    [Layout(typeof(PublicMarketLayout))]
    [Route("/vendors/{VendorId:int}")]
    [PublicVendorStorefront.InteractiveServerMode]
    public class PublicVendorStorefront : ComponentBase
    {
        [Inject] private NavigationManager Nav { get; set; } = default!;
        [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
        [Inject] private PublicWorkspaceResolver PublicResolver { get; set; } = default!;

        [Parameter] public int VendorId { get; set; }

        private PublicWorkspaceContext? market;
        private Vendor? vendor;
        private List<Product> products = [];
        /// <summary>
        /// Maps a product id to the label of that product's own best current discount. It is
        /// replaced as a whole each time a vendor loads.
        /// </summary>
        private Dictionary<int, string> ProductDiscountLabels = new();
        /// <summary>
        /// Label of the best current vendor-wide discount, or null when none applies. It serves as
        /// the badge for any product without its own label.
        /// </summary>
        private string? VendorDiscountLabel;
        private bool isLoading = true;

        /// <summary>
        /// Styles for the card links, hover lift and sale badge. They are emitted as raw markup
        /// after every branch, including the not-found cards.
        /// </summary>
        private const string StorefrontStyles = @"<style>
    .vendor-product-link {
        display: block;
        color: inherit;
        text-decoration: none;
        height: 100%;
    }

        .vendor-product-link:hover {
            color: inherit;
            text-decoration: none;
        }

    .vendor-product-card {
        height: 100%;
        cursor: pointer;
        transition: transform .15s ease, border-color .15s ease, box-shadow .15s ease;
        position: relative;
    }

    .vendor-sale-badge {
        position: absolute;
        top: .85rem;
        right: .85rem;
        display: inline-flex;
        align-items: center;
        gap: .35rem;
        border-radius: 999px;
        padding: .42rem .62rem;
        background: #be123c;
        color: #fff;
        border: 1px solid rgba(255,255,255,.72);
        font-size: .78rem;
        font-weight: 950;
        line-height: 1;
    }

    .vendor-product-link:hover .vendor-product-card {
        transform: translateY(-2px);
        border-color: rgba(37, 99, 235, .28);
        box-shadow: 0 18px 45px rgba(15, 23, 42, .12);
    }

    .vendor-product-link:focus-visible {
        outline: 3px solid rgba(37, 99, 235, .28);
        outline-offset: 4px;
        border-radius: 22px;
    }
</style>";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(2, vendor?.BusinessName ?? "Vendor");
                title.AddContent(3, " | ");
                title.AddContent(4, market?.PublicName ?? "Vendor Market");
            }));
            builder.CloseComponent();

            // market is null only when the host resolves to nothing. A market without a workspace
            // id skips loading, so vendor stays null with isLoading false, and the Vendor not
            // found card shows instead.
            if (market is null)
            {
                builder.AddMarkupContent(5,
                    "<div class=\"pm-card\"><h1 class=\"pm-section-title\">Market not found</h1>" +
                    "<p class=\"pm-muted\">This domain is not connected to a public Dorderex workspace yet.</p></div>");
            }
            else if (vendor is null && !isLoading)
            {
                builder.AddMarkupContent(6,
                    "<div class=\"pm-card\"><h1 class=\"pm-section-title\">Vendor not found</h1>" +
                    "<p class=\"pm-muted\">This vendor is not available publicly.</p></div>");
            }
            else
            {
                builder.OpenElement(7, "section");
                builder.AddAttribute(8, "class", "pm-section vendor-storefront-page");

                // The section wrapper opens even while loading, so the loading card sits inside
                // the same section the storefront later fills.
                if (isLoading)
                {
                    builder.AddMarkupContent(9, "<div class=\"pm-card\">Loading vendor...</div>");
                }
                else if (vendor is not null)
                {
                    builder.OpenElement(10, "div");
                    builder.AddAttribute(11, "class", "pm-hero-card");
                    builder.AddMarkupContent(12, "<div class=\"pm-kicker\">Vendor Storefront</div>");
                    builder.OpenElement(13, "h1");
                    builder.AddAttribute(14, "class", "pm-title");
                    builder.AddContent(15, vendor.BusinessName);
                    builder.CloseElement();
                    builder.AddMarkupContent(16, " ");
                    builder.AddMarkupContent(17, "<p class=\"pm-sub\">Browse public products from this vendor.</p>");
                    builder.CloseElement();

                    builder.OpenElement(18, "div");
                    builder.AddAttribute(19, "class", "pm-section");

                    if (!products.Any())
                    {
                        builder.AddMarkupContent(20,
                            "<div class=\"pm-card\"><h2 class=\"pm-section-title\">No public products yet</h2>" +
                            "<p class=\"pm-muted\">This vendor has not listed public products.</p></div>");
                    }
                    else
                    {
                        builder.OpenElement(21, "div");
                        builder.AddAttribute(22, "class", "pm-grid-3 vendor-products-grid");

                        foreach (var product in products)
                        {
                            builder.OpenElement(23, "a");
                            builder.AddAttribute(24, "class", "vendor-product-link");
                            builder.AddAttribute(25, "href", PublicProductUrl.Build(product));

                            builder.OpenElement(26, "article");
                            builder.AddAttribute(27, "class", "pm-card vendor-product-card");

                            // A product's own discount label takes priority over the vendor-wide
                            // one. When neither exists, no badge is drawn.
                            if (TryGetProductDiscountLabel(product, out var discountLabel))
                            {
                                builder.OpenElement(28, "div");
                                builder.AddAttribute(29, "class", "vendor-sale-badge");
                                builder.AddMarkupContent(30, "<i class=\"bi bi-tag-fill\"></i> ");
                                builder.OpenElement(31, "span");
                                builder.AddContent(32, discountLabel);
                                builder.CloseElement();
                                builder.CloseElement();
                            }

                            builder.AddMarkupContent(33, "<div class=\"pm-badge\">Product</div> ");
                            builder.OpenElement(34, "h3");
                            builder.AddAttribute(35, "class", "pm-card-title");
                            builder.AddContent(36, product.Name);
                            builder.CloseElement();
                            builder.AddMarkupContent(37, " ");
                            builder.OpenElement(38, "div");
                            builder.AddAttribute(39, "class", "pm-price");
                            // The C format follows the current culture, so the currency symbol and
                            // separators depend on the culture of the running request.
                            builder.AddContent(40, product.Price.ToString("C"));
                            builder.CloseElement();

                            if (product.Location is not null)
                            {
                                builder.OpenElement(41, "div");
                                builder.AddAttribute(42, "class", "pm-badge");
                                builder.AddAttribute(43, "style", "margin-top:.8rem;");
                                builder.AddMarkupContent(44, "Booth ");
                                builder.AddContent(45, product.Location.LocationCode);
                                builder.CloseElement();
                            }

                            builder.CloseElement();
                            builder.CloseElement();
                        }

                        builder.CloseElement();
                    }

                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.AddMarkupContent(46, StorefrontStyles);
        }

        protected override async Task OnParametersSetAsync()
        {
            market = await PublicResolver.ResolveAsync(Nav.ToAbsoluteUri(Nav.Uri).Host);

            // Evaluates to true both when market is null and when WorkspaceId has no value. When
            // market is null, the lifted negation yields null and ?? true applies. Only a resolved
            // workspace id continues to the queries.
            if (!market?.WorkspaceId.HasValue ?? true)
            {
                isLoading = false;
                return;
            }

            // One context per parameter set, disposed when the method returns. Every query is
            // AsNoTracking because nothing is saved.
            await using var db = await DbFactory.CreateDbContextAsync();

            // The vendor must belong to the resolved workspace and be active. An id from another
            // market, or an inactive vendor, renders as not found.
            vendor = await db.Vendors
                .AsNoTracking()
                .FirstOrDefaultAsync(x =>
                    x.Id == VendorId &&
                    x.WorkspaceId == market.WorkspaceId.Value &&
                    x.IsActive);

            if (vendor is not null)
            {
                // One timestamp is shared by both discount queries so they agree on which
                // promotions are current. A missing start or end date counts as open-ended.
                var nowUtc = DateTime.UtcNow;
                // Vendor-wide promotions have no ProductId. Descending order puts percent types
                // first, since true sorts above false, and then the larger Value. So a 5 percent
                // promotion is chosen over a 10 fixed one.
                var vendorDiscount = await db.DiscountPromotions
                    .AsNoTracking()
                    .Where(x => x.WorkspaceId == market.WorkspaceId.Value &&
                                x.VendorId == VendorId &&
                                !x.ProductId.HasValue &&
                                x.IsActive &&
                                (!x.StartsUtc.HasValue || x.StartsUtc.Value <= nowUtc) &&
                                (!x.EndsUtc.HasValue || x.EndsUtc.Value >= nowUtc))
                    .OrderByDescending(x => x.DiscountType == "percent")
                    .ThenByDescending(x => x.Value)
                    .FirstOrDefaultAsync();
                VendorDiscountLabel = vendorDiscount == null ? null : FormatPublicDiscountLabel(vendorDiscount);

                var productDiscounts = await db.DiscountPromotions
                    .AsNoTracking()
                    .Where(x => x.WorkspaceId == market.WorkspaceId.Value &&
                                x.VendorId == VendorId &&
                                x.ProductId.HasValue &&
                                x.IsActive &&
                                (!x.StartsUtc.HasValue || x.StartsUtc.Value <= nowUtc) &&
                                (!x.EndsUtc.HasValue || x.EndsUtc.Value >= nowUtc))
                    .ToListAsync();

                // Applies the same choice per product, in memory and with a case-insensitive type
                // check. The ProductId! is backed by the HasValue filter above. Promotions of 10
                // and 15 percent on product 7 give ProductDiscountLabels[7] = 15% off.
                ProductDiscountLabels = productDiscounts
                    .GroupBy(x => x.ProductId!.Value)
                    .ToDictionary(x => x.Key, x => FormatPublicDiscountLabel(x
                        .OrderByDescending(d => string.Equals(d.DiscountType, "percent", StringComparison.OrdinalIgnoreCase))
                        .ThenByDescending(d => d.Value)
                        .First()));

                // Decides the visibility rule below. If any active product of this vendor has
                // ShowOnline set, only those are listed; if none do, every active product is
                // listed.
                var hasExplicitPublicProducts = await db.Products
                    .AsNoTracking()
                    .AnyAsync(x => x.WorkspaceId == market.WorkspaceId.Value &&
                                   x.VendorId == VendorId &&
                                   x.IsActive &&
                                   x.ShowOnline);

                // Location is included because each card shows its booth code. Results are sorted
                // by name and capped at 60, so products past the first 60 alphabetically are not
                // shown.
                products = await db.Products
                    .AsNoTracking()
                    .Include(x => x.Location)
                    .Where(x => x.WorkspaceId == market.WorkspaceId.Value &&
                                x.VendorId == VendorId &&
                                x.IsActive &&
                                (x.ShowOnline || !hasExplicitPublicProducts))
                    .OrderBy(x => x.Name)
                    .Take(60)
                    .ToListAsync();
            }

            // On the first load the loading card shows until this point, including when no vendor
            // was found.
            isLoading = false;
        }

        /// <summary>
        /// Only a type of fixed, trimmed and lowercased first, gives a currency amount with no
        /// decimals: 5 becomes $5 off under en-US. Any other type, including null, is shown as a
        /// percent with at most one decimal, so 12.5 gives 12.5% off and 10 gives 10% off.
        /// </summary>
        private static string FormatPublicDiscountLabel(DiscountPromotion discount)
        {
            var type = (discount.DiscountType ?? "").Trim().ToLowerInvariant();
            return type == "fixed" ? $"{discount.Value:C0} off" : $"{discount.Value:0.#}% off";
        }

        /// <summary>
        /// Falls back to the vendor label when the product has no non-blank label of its own. It
        /// returns false with an empty label when neither exists, and that is what suppresses the
        /// badge.
        /// </summary>
        private bool TryGetProductDiscountLabel(Product product, out string label)
        {
            if (ProductDiscountLabels.TryGetValue(product.Id, out var productLabel) && !string.IsNullOrWhiteSpace(productLabel))
            {
                label = productLabel;
                return true;
            }

            label = VendorDiscountLabel ?? "";
            return !string.IsNullOrWhiteSpace(label);
        }

        /// <summary>
        /// Returns InteractiveServer so the class attribute above can set this component's render
        /// mode.
        /// </summary>
        private sealed class InteractiveServerModeAttribute : RenderModeAttribute
        {
            public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
        }
    }
}
