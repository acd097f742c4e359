/*
 * Renders a market's public store home page: a hero with the name, tagline and action links, an
 * optional grid of up to six featured products, and three fixed info cards. OnParametersSetAsync
 * queries the database for featured products in the market's workspace and records which workspace
 * it loaded, so later parameter sets for the same workspace skip the query. BuildRenderTree only
 * reads FeaturedProducts. On the first load that list is still empty while the query is awaited,
 * so the featured section first appears in the render that follows the query's completion.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.EntityFrameworkCore;
using Dorderex.App.Services;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Services;

namespace Dorderex.UI.Pages.Public.Owner;

public class PublicOwnerStoreHomeContent : ComponentBase
{
    /// <summary>
    /// Must be set by the parent, because every render helper and OnParametersSetAsync dereference
    /// it without a null check.
    /// </summary>
    [Parameter]
    public PublicWorkspaceContext Market { get; set; } = default!;

    /// <summary>
    /// Starts empty so the first render, before the query finishes, leaves out the featured
    /// section.
    /// </summary>
    private List<Product> FeaturedProducts = [];
    /// <summary>
    /// Holds the workspace whose products are currently in FeaturedProducts and is compared with
    /// Market.WorkspaceId to skip repeat loads.
    /// </summary>
    private Guid? LoadedWorkspaceId;

    /// <summary>
    /// Sequence numbers are divided by helper (hero 0–25, featured 30–45, product card 50–67, info
    /// cards 70) so that none collide within the tree.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        RenderHero(builder);

        if (FeaturedProducts.Count > 0)
        {
            RenderFeatured(builder);
        }

        builder.AddMarkupContent(70,
            "<section class=\"pm-section owner-store-cards\"><div class=\"pm-grid-3\">" +
            "<div class=\"pm-card\"><span class=\"pm-badge\">Products</span>\n" +
            "<h3 class=\"pm-card-title\">Browse inventory</h3>\n" +
            "<p class=\"pm-muted\">See products available from this store.</p></div>\n" +
            "<div class=\"pm-card\"><span class=\"pm-badge\">Visit</span>\n" +
            "<h3 class=\"pm-card-title\">Shop in person</h3>\n" +
            "<p class=\"pm-muted\">Use the online catalog to plan your visit.</p></div>\n" +
            "<div class=\"pm-card\"><span class=\"pm-badge\">Contact</span>\n" +
            "<h3 class=\"pm-card-title\">Ask about an item</h3>\n" +
            "<p class=\"pm-muted\">Contact the store for availability and details.</p></div>" +
            "</div></section>");
    }

    private void RenderHero(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "pm-hero owner-store-home");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "pm-hero-card");
        builder.AddMarkupContent(4, "<div class=\"pm-kicker\"><i class=\"bi bi-bag\"></i>\nOnline Product Catalog\n</div>\n");

        builder.OpenElement(5, "h1");
        builder.AddAttribute(6, "class", "pm-title");
        builder.AddContent(7, Market.PublicName);
        builder.CloseElement();

        builder.OpenElement(8, "p");
        builder.AddAttribute(9, "class", "pm-sub");
        // Only a null tagline falls back to the fixed text; an empty string is rendered as it is.
        builder.AddContent(10, Market.PublicTagline ?? "Browse products from our store before you visit.");
        builder.CloseElement();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "pm-actions");
        // The Browse Products link appears only when public inventory is enabled, while Contact
        // Store always appears.
        if (Market.PublicInventoryEnabled)
        {
            builder.AddMarkupContent(13, "<a class=\"pm-btn pm-btn-primary\" href=\"/shop\"><i class=\"bi bi-bag\"></i>\nBrowse Products\n</a>");
        }
        builder.AddMarkupContent(14, "<a class=\"pm-btn pm-btn-secondary\" href=\"/contact\"><i class=\"bi bi-chat-dots\"></i>\nContact Store\n</a>");
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "pm-card pm-visual");
        if (!string.IsNullOrWhiteSpace(Market.HeroImageUrl))
        {
            builder.OpenElement(17, "img");
            builder.AddAttribute(18, "src", Market.HeroImageUrl);
            builder.AddAttribute(19, "alt", Market.PublicName);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "pm-visual-placeholder");
            builder.OpenElement(22, "div");
            builder.OpenElement(23, "strong");
            builder.AddContent(24, Market.PublicName);
            builder.CloseElement();
            builder.AddMarkupContent(25, "\n<p>Browse our products online before you visit.</p>");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderFeatured(RenderTreeBuilder builder)
    {
        builder.OpenElement(30, "section");
        builder.AddAttribute(31, "class", "pm-section owner-store-featured");
        builder.AddAttribute(32, "aria-label", "Featured products");

        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "pm-section-head");
        builder.OpenElement(35, "div");
        builder.AddMarkupContent(36, "<span class=\"pm-badge\">Featured</span>\n");
        builder.AddMarkupContent(37, "<h2 class=\"pm-section-title\">Featured products</h2>\n");
        builder.OpenElement(38, "p");
        builder.AddAttribute(39, "class", "pm-muted");
        builder.AddContent(40, "Selected products from ");
        builder.AddContent(41, Market.PublicName);
        builder.AddContent(42, ".");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(43, "\n<a class=\"pm-btn pm-btn-secondary\" href=\"/shop\">Browse all</a>");
        builder.CloseElement();

        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "pm-grid-3");
        // Every card emits the same sequence numbers 50–67, and with no key set, Blazor matches
        // the cards between renders by their position in the list.
        foreach (var product in FeaturedProducts)
        {
            RenderProductCard(builder, product);
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    private static void RenderProductCard(RenderTreeBuilder builder, Product product)
    {
        // Prefers the thumbnail and falls back to the full image; if the chosen value is null or
        // blank, the "No image" placeholder renders instead.
        var imageUrl = product.ImageThumbUrl ?? product.ImageUrl;

        builder.OpenElement(50, "a");
        builder.AddAttribute(51, "class", "pm-card pm-product-card pm-product-link");
        // The whole card is a single link to the URL returned by PublicProductUrl.Build.
        builder.AddAttribute(52, "href", PublicProductUrl.Build(product));

        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "class", "pm-product-image-wrap");
        builder.AddMarkupContent(55, "<div class=\"pm-product-sale-badge\"><i class=\"bi bi-star-fill\"></i>\n<span>Featured</span></div>");
        if (!string.IsNullOrWhiteSpace(imageUrl))
        {
            builder.OpenElement(56, "img");
            builder.AddAttribute(57, "src", imageUrl);
            builder.AddAttribute(58, "alt", product.Name);
            builder.AddAttribute(59, "class", "pm-product-image");
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(60, "<div class=\"pm-product-image-empty\"><i class=\"bi bi-image\"></i>\n<span>No image</span></div>");
        }
        builder.CloseElement();

        builder.AddMarkupContent(61, "\n<div class=\"pm-product-card-top\"><div class=\"pm-badge\">Featured</div></div>\n");

        builder.OpenElement(62, "h3");
        builder.AddAttribute(63, "class", "pm-card-title");
        builder.AddContent(64, product.Name);
        builder.CloseElement();

        builder.OpenElement(65, "div");
        builder.AddAttribute(66, "class", "pm-price");
        // The "C" format uses the current culture's currency, so 12.5 prints as $12.50 under
        // en-US.
        builder.AddContent(67, product.Price.ToString("C"));
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Skips the query when there is no workspace, when that workspace is already loaded, or
        // when public inventory is off; in each of these cases FeaturedProducts keeps whatever it
        // already held.
        if (!Market.WorkspaceId.HasValue || LoadedWorkspaceId == Market.WorkspaceId || !Market.PublicInventoryEnabled)
            return;

        // Recorded before the await, so a parameter set for the same workspace that arrives while
        // the query runs returns early instead of starting a second query.
        LoadedWorkspaceId = Market.WorkspaceId;

        // Creates a short-lived context from the factory, and await using disposes it when the
        // method ends.
        await using var db = await DbFactory.CreateDbContextAsync();

        // Selects only this workspace's products that are active, shown online and featured,
        // sorted newest CreatedUtc first with Name breaking ties, and capped at six. AsNoTracking
        // is used because the entities are only displayed.
        FeaturedProducts = await db.Products
            .AsNoTracking()
            .Where(x => x.WorkspaceId == Market.WorkspaceId.Value && x.IsActive && x.ShowOnline && x.IsFeatured)
            .OrderByDescending(x => x.CreatedUtc)
            .ThenBy(x => x.Name)
            .Take(6)
            .ToListAsync();
    }

    /// <summary>
    /// A factory is injected instead of a context so that each load creates and disposes its own
    /// context.
    /// </summary>
    [Inject]
    private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
}
