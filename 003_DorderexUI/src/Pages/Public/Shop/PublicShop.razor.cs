/*
 * Serves the public product listing for whichever workspace the request's host name resolves to.
 * It loads up to 500 randomly ordered active products once, then filters, sorts and pages them in
 * memory. On initialization it resolves the market, reads filter state from the query string,
 * loads products, fills in booths for vendor products that have none and builds discount badge
 * labels, then runs ApplyFilters without touching the URL. After that, the filter and clear
 * handlers each write a field, call ApplyFilters to rebuild the products list, and UpdateUrl
 * mirrors the state into the query string by replacing the current history entry. BuildRenderTree
 * draws everything by hand from these fields and from derived properties that read allProducts,
 * products and Page on every render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.EntityFrameworkCore;
using Dorderex.App.Services;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Layout.Public;
using Dorderex.UI.Services;

namespace Dorderex.UI.Pages.Public.Shop;

/// <summary>
/// Routed page placed in the public market layout and run in interactive server mode through the
/// nested attribute class near the end of this class, so the event handlers below execute on the
/// server and the component re-renders after each handled UI event.
/// </summary>
[Layout(typeof(PublicMarketLayout))]
[Route("/shop")]
[PublicShop.InteractiveServerRenderMode]
public class PublicShop : ComponentBase
{
    /// <summary>
    /// Contexts are created on demand from the factory instead of being held for the component's
    /// lifetime; OnInitializedAsync opens one, hands it to both loading helpers, and disposes it
    /// when initialization ends.
    /// </summary>
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = null!;
    /// <summary>
    /// Maps the request host name to a public workspace context, and that result decides which of
    /// the three page states BuildRenderTree shows.
    /// </summary>
    [Inject] private PublicWorkspaceResolver PublicResolver { get; set; } = null!;
    /// <summary>
    /// Used on startup to read the host and the query string, and afterwards to rewrite the query
    /// string whenever filters or the page change.
    /// </summary>
    [Inject] private NavigationManager Nav { get; set; } = null!;

    /// <summary>
    /// Starts true so a render that happens before the awaited loads finish shows the loading card;
    /// both exit paths of OnInitializedAsync set it to false.
    /// </summary>
    private bool isLoading = true;

    /// <summary>
    /// Everything loaded for the workspace, at most 500 rows. Facet lists, price placeholders and
    /// the 'filtered from' total are computed from this list and not from the filtered result, so
    /// their counts ignore the current filters.
    /// </summary>
    private List<Product> allProducts = new();
    /// <summary>
    /// Filtered and sorted view of allProducts, replaced as a whole by ApplyFilters; the paging,
    /// the result count and the empty-result check all read from it.
    /// </summary>
    private List<Product> products = new();

    /// <summary>
    /// Both label maps are replaced by LoadShopDiscountLabelsAsync. Vendor labels are keyed by
    /// vendor id and product labels by product id, and a product label takes precedence when a
    /// badge is chosen.
    /// </summary>
    private Dictionary<int, string> VendorDiscountLabels = new();
    private Dictionary<int, string> ProductDiscountLabels = new();

    /// <summary>
    /// Null until the resolver answers, and it stays null when the host matches no workspace, which
    /// BuildRenderTree renders as 'Market not found'.
    /// </summary>
    private PublicWorkspaceContext? market;

    /// <summary>
    /// Filter state kept as raw strings, exactly as typed or as read from the query string, with an
    /// empty string meaning the filter is off. Vendor, location and price strings are parsed only
    /// inside ApplyFilters, so text that fails to parse applies no filter but still counts as
    /// active in HasFilters and is written back to the URL.
    /// </summary>
    private string SearchText = "";
    private string SelectedCategory = "";
    private string SelectedSubcategory = "";
    private string SelectedVendorId = "";
    private string SelectedLocationId = "";
    private string MinPriceText = "";
    private string MaxPriceText = "";

    /// <summary>
    /// Defaults to true, so products without an image are hidden unless the box is unticked or the
    /// URL carries images=all; because of that default, the unticked state is the one treated as an
    /// active filter.
    /// </summary>
    private bool ShowImagesOnly = true;
    /// <summary>
    /// Drives only the toggle label, the collapsed summary and the 'open' CSS class; the filter
    /// panel markup itself is rendered either way.
    /// </summary>
    private bool FiltersOpen;

    /// <summary>
    /// The Featured sort and Any availability are the defaults that UpdateUrl leaves out of the URL
    /// and HasFilters ignores; the view mode is held only in memory and resets to cards on reload.
    /// </summary>
    private SortOption SelectedSort = SortOption.Featured;
    private AvailabilityOption SelectedAvailability = AvailabilityOption.Any;
    private ProductViewMode ViewMode = ProductViewMode.Cards;

    /// <summary>
    /// One-based page index. PageSize fixes both the slice that PageItems takes and the count above
    /// which the pager is drawn.
    /// </summary>
    private int Page = 1;
    private const int PageSize = 24;

    /// <summary>
    /// Gates the min and max price inputs; it becomes true as soon as allProducts holds a single
    /// product.
    /// </summary>
    private bool HasAnyPrices =>
        allProducts.Any();

    /// <summary>
    /// Lowest loaded price, used only as placeholder text in the Min price input; it falls back to
    /// 0 when nothing is loaded, which keeps Min from throwing on an empty sequence.
    /// </summary>
    private decimal MinAvailablePrice =>
        allProducts.Any()
            ? allProducts.Min(x => x.Price)
            : 0;

    /// <summary>
    /// Highest loaded price, shown as the Max price placeholder, with the same empty-list fallback
    /// to 0 as the minimum.
    /// </summary>
    private decimal MaxAvailablePrice =>
        allProducts.Any()
            ? allProducts.Max(x => x.Price)
            : 0;

    /// <summary>
    /// True when any filter field differs from its default, including a non-default sort or an
    /// unticked images-only box. It enables the Clear filters button, shows the count badge, fills
    /// the chip row and adds the 'filtered from' note to the toolbar.
    /// </summary>
    private bool HasFilters =>
        !string.IsNullOrWhiteSpace(SearchText)
        || !string.IsNullOrWhiteSpace(SelectedCategory)
        || !string.IsNullOrWhiteSpace(SelectedSubcategory)
        || !string.IsNullOrWhiteSpace(SelectedVendorId)
        || !string.IsNullOrWhiteSpace(SelectedLocationId)
        || !string.IsNullOrWhiteSpace(MinPriceText)
        || !string.IsNullOrWhiteSpace(MaxPriceText)
        || SelectedAvailability != AvailabilityOption.Any
        || SelectedSort != SortOption.Featured
        || !ShowImagesOnly;

    /// <summary>
    /// Counts active filters for the badge and the collapsed summary, with the min and max price
    /// folded into one entry. Example: search text plus both prices plus a price sort gives 3,
    /// although four fields are set.
    /// </summary>
    private int ActiveFilterCount =>
        new[]
        {
            !string.IsNullOrWhiteSpace(SearchText),
            !string.IsNullOrWhiteSpace(SelectedCategory),
            !string.IsNullOrWhiteSpace(SelectedSubcategory),
            !string.IsNullOrWhiteSpace(SelectedVendorId),
            !string.IsNullOrWhiteSpace(SelectedLocationId),
            !ShowImagesOnly,
            !string.IsNullOrWhiteSpace(MinPriceText) || !string.IsNullOrWhiteSpace(MaxPriceText),
            SelectedAvailability != AvailabilityOption.Any,
            SelectedSort != SortOption.Featured
        }.Count(x => x);

    /// <summary>
    /// Ceiling of the match count over PageSize, never below 1. Example: 50 matches give ceil(50 /
    /// 24) = 3 pages, while 0 matches still give 1, so Page can be clamped to it without reaching
    /// 0.
    /// </summary>
    private int TotalPages =>
        Math.Max(1, (int)Math.Ceiling(products.Count / (double)PageSize));

    /// <summary>
    /// Slice of products for the current page. Example: Page 3 with 50 matches skips 48 and takes
    /// the remaining 2. It is rebuilt on each access, and both the toolbar and the card or table
    /// loop read it.
    /// </summary>
    private List<Product> PageItems =>
        products
            .Skip((Page - 1) * PageSize)
            .Take(PageSize)
            .ToList();

    /// <summary>
    /// Category facet: names are trimmed, blanks dropped, and spellings that differ only in case
    /// merged, with the group keeping the first trimmed spelling met in allProducts. Example:
    /// 'Shoes', 'shoes ' and 'SHOES' become one option 'Shoes' with count 3. The name also serves
    /// as the option value that ApplyFilters compares ignoring case.
    /// </summary>
    private List<FilterOption> Categories =>
        allProducts
            .Select(x => x.Category?.Trim())
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .GroupBy(x => x!, StringComparer.OrdinalIgnoreCase)
            .Select(g => new FilterOption(g.Key, g.Key, g.Count()))
            .OrderBy(x => x.Name)
            .ToList();

    /// <summary>
    /// Subcategory facet built the same way as Categories, but limited to products in the selected
    /// category when one is chosen; with no category selected it lists subcategories across all
    /// loaded products.
    /// </summary>
    private List<FilterOption> Subcategories =>
        allProducts
            .Where(x =>
                string.IsNullOrWhiteSpace(SelectedCategory)
                || string.Equals(x.Category?.Trim(), SelectedCategory, StringComparison.OrdinalIgnoreCase))
            .Select(x => x.Subcategory?.Trim())
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .GroupBy(x => x!, StringComparer.OrdinalIgnoreCase)
            .Select(g => new FilterOption(g.Key, g.Key, g.Count()))
            .OrderBy(x => x.Name)
            .ToList();

    /// <summary>
    /// Vendor facet: products with no positive VendorId or no loaded Vendor are left out, and each
    /// group takes its label from the first product's vendor, falling back from business name to
    /// display name to 'Vendor #id'. The option id is the vendor id as text, which ApplyFilters
    /// parses back to an int.
    /// </summary>
    private List<FilterOption> Vendors =>
        allProducts
            .Where(x => x.VendorId > 0 && x.Vendor is not null)
            .GroupBy(x => x.VendorId)
            .Select(g =>
            {
                var vendor = g.First().Vendor!;
                var name = vendor.BusinessName ?? vendor.DisplayName ?? $"Vendor #{g.Key}";
                return new FilterOption(g.Key.ToString(), name, g.Count());
            })
            .OrderBy(x => x.Name)
            .ToList();

    /// <summary>
    /// Booth facet keyed by location id and labeled with the location code; it also picks up booths
    /// set in memory by ApplyVendorLocationFallbacksAsync, because that step fills in both
    /// LocationId and Location.
    /// </summary>
    private List<FilterOption> Locations =>
        allProducts
            .Where(x => x.LocationId > 0 && x.Location is not null)
            .GroupBy(x => x.LocationId)
            .Select(g =>
            {
                var location = g.First().Location!;
                return new FilterOption(g.Key.ToString(), location.LocationCode, g.Count());
            })
            .OrderBy(x => x.Name)
            .ToList();

    /// <summary>
    /// Chip label for the selected vendor; when the selected id, for example one from the URL,
    /// matches no option, the generic text is shown instead.
    /// </summary>
    private string SelectedVendorName =>
        Vendors.FirstOrDefault(x => x.Id == SelectedVendorId)?.Name ?? "Selected vendor";

    /// <summary>
    /// Same lookup and fallback as SelectedVendorName, against the booth facet.
    /// </summary>
    private string SelectedLocationName =>
        Locations.FirstOrDefault(x => x.Id == SelectedLocationId)?.Name ?? "Selected booth";

    /// <summary>
    /// Draws the page in one of three states: no market, a market with public inventory off, or the
    /// product section. Sequence numbers are fixed literals per call site so the renderer can match
    /// frames between renders; calls inside loops reuse the same numbers for each item, and any
    /// added call needs its own number that keeps rising in source order.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The title reads 'Products | name' in owner store mode and 'Shop | name' otherwise, with
        // 'Vendor Market' as the name when no market resolved.
        RenderFragment titleContent = title =>
        {
            title.AddContent(2, (market?.IsOwnerStoreMode ?? false) ? "Products" : "Shop");
            title.AddContent(3, " | ");
            title.AddContent(4, market?.PublicName ?? "Vendor Market");
        };

        // The title fragment is passed to PageTitle as its ChildContent, so it sets the document
        // title instead of adding text to the page body.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", titleContent);
        builder.CloseComponent();

        // A market whose workspace id is null but whose inventory flag is on passes both checks
        // here; OnInitializedAsync loads nothing for it, so it lands in the 'No public products
        // yet' branch.
        if (market is null)
        {
            builder.AddMarkupContent(5,
                "<div class=\"pm-card\"><h1 class=\"pm-section-title\">Market not found</h1>\n" +
                "<p class=\"pm-muted\">This domain is not connected to a public Dorderex workspace yet.</p></div>");
        }
        else if (!market.PublicInventoryEnabled)
        {
            // Shown when the host resolved to a workspace that has public inventory switched off;
            // no products were loaded in that case.
            builder.AddMarkupContent(6,
                "<div class=\"pm-card\"><h1 class=\"pm-section-title\">Public inventory is not enabled</h1>\n" +
                "<p class=\"pm-muted\">This public site is not showing products yet.</p></div>");
        }
        else
        {
            // Everything for a live market sits inside one section element, closed after the
            // pager.
            builder.OpenElement(7, "section");
            builder.AddAttribute(8, "class", "pm-section");

            RenderSectionHead(builder, market);

            // Loading is checked before emptiness because allProducts is still empty while the
            // initial load is running.
            if (isLoading)
            {
                builder.AddMarkupContent(23, "<div class=\"pm-card\">Loading products...</div>");
            }
            else if (!allProducts.Any())
            {
                // An empty allProducts means no active products were loaded for the workspace at
                // all, as opposed to filters hiding every product, which the RenderEmptyResult
                // branch below handles.
                builder.AddMarkupContent(24,
                    "<div class=\"pm-card\"><h2 class=\"pm-section-title\">No public products yet</h2>\n" +
                    "<p class=\"pm-muted\">Products marked to show online will appear here.</p></div>");
            }
            else
            {
                // These controls render in a fixed order above the results and stay visible even
                // when the filters leave no matches, so the user can loosen them.
                RenderFilterToggle(builder);
                RenderFilterPanel(builder, market);
                RenderActiveFilters(builder);
                RenderViewToolbar(builder);

                // An empty filtered result shows a card with its own Clear filters button in place
                // of the cards or table.
                if (!products.Any())
                {
                    RenderEmptyResult(builder);
                }
                else if (ViewMode == ProductViewMode.Cards)
                {
                    // Cards and table read the same PageItems slice; switching the view mode only
                    // changes which renderer runs.
                    RenderProductCards(builder, market);
                }
                else
                {
                    RenderProductTable(builder, market);
                }

                // The pager appears only when there is more than one page: 25 matches give pages
                // of 24 and 1, while exactly 24 matches show no pager.
                if (products.Count > PageSize)
                {
                    RenderPager(builder);
                }
            }

            builder.CloseElement();
        }

        // The style block is emitted after the content on every render and in all three states,
        // with the highest sequence number in the component.
        builder.AddMarkupContent(439, ShopStyles);
    }

    /// <summary>
    /// Static header of the product section whose wording switches between a single-store catalog
    /// and a multi-vendor market according to IsOwnerStoreMode.
    /// </summary>
    private static void RenderSectionHead(RenderTreeBuilder builder, PublicWorkspaceContext site)
    {
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "pm-section-head");
        builder.OpenElement(11, "div");

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "pm-kicker");
        builder.AddContent(14, site.IsOwnerStoreMode ? "Product Catalog" : "Public Inventory");
        builder.CloseElement();

        builder.OpenElement(16, "h1");
        builder.AddAttribute(17, "class", "pm-title");
        // In market mode the heading includes the public name, e.g. 'Shop' followed by the
        // market's name; owner store mode shows just 'Products'.
        builder.AddContent(18, site.IsOwnerStoreMode ? "Products" : "Shop " + site.PublicName);
        builder.CloseElement();

        builder.OpenElement(20, "p");
        builder.AddAttribute(21, "class", "pm-sub");
        builder.AddContent(22, site.IsOwnerStoreMode
            ? "Browse products from this store before you visit."
            : "Browse public products from vendors before you visit.");
        builder.CloseElement();

        // Closes the inner wrapper div and then the pm-section-head div opened at the top.
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the show/hide button and, only while the panel is closed, a summary card with a
    /// second button that opens it. Both buttons call ToggleFilters.
    /// </summary>
    private void RenderFilterToggle(RenderTreeBuilder builder)
    {
        builder.OpenElement(25, "button");
        builder.AddAttribute(26, "type", "button");
        builder.AddAttribute(27, "class", "pm-filter-toggle-btn");
        builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleFilters));
        // aria-controls points at the id that RenderFilterPanel gives the panel, so the two ids
        // must stay identical.
        builder.AddAttribute(29, "aria-expanded", FiltersOpen);
        builder.AddAttribute(30, "aria-controls", "shop-filter-panel");
        builder.AddMarkupContent(31, "<i class=\"bi bi-sliders\"></i>\n");
        builder.AddContent(32, FiltersOpen ? "Hide filters" : "Show filters");

        // The badge number comes from ActiveFilterCount, which can be lower than the number of set
        // fields because the min and max price count once.
        if (HasFilters)
        {
            builder.OpenElement(33, "span");
            builder.AddContent(34, ActiveFilterCount);
            builder.CloseElement();
        }

        builder.CloseElement();

        // While the panel is open the summary card is skipped, since the panel itself takes its
        // place.
        if (FiltersOpen)
            return;

        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "pm-filter-collapsed-summary");

        builder.OpenElement(37, "div");
        builder.AddMarkupContent(38, "<strong>Find products faster</strong>\n");
        builder.OpenElement(39, "span");

        if (HasFilters)
        {
            builder.AddContent(40, ActiveFilterCount);
            builder.AddContent(41, " active filter");
            // Pluralizes the summary: a count of 1 reads '1 active filter applied.' and 3 reads '3
            // active filters applied.'.
            builder.AddContent(42, ActiveFilterCount == 1 ? "" : "s");
            builder.AddContent(43, " applied.");
        }
        else
        {
            builder.AddContent(44, "Search, category, vendor, price, and availability filters are ready when needed.");
        }

        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(45, "\n\n");

        builder.OpenElement(46, "button");
        builder.AddAttribute(47, "type", "button");
        builder.AddAttribute(48, "class", "pm-filter-collapsed-open");
        builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleFilters));
        builder.AddMarkupContent(50, "\nOpen filters\n");
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// The whole filter form is built on every render; the CSS shows .pm-filter-card only when the
    /// 'open' class is present, so closing it hides the form without removing its inputs. Each
    /// control writes one field through its handler, and each handler re-runs ApplyFilters.
    /// </summary>
    private void RenderFilterPanel(RenderTreeBuilder builder, PublicWorkspaceContext site)
    {
        builder.OpenElement(51, "div");
        // This id is the target of the toggle button's aria-controls attribute.
        builder.AddAttribute(52, "id", "shop-filter-panel");
        builder.AddAttribute(53, "class", "pm-filter-card " + (FiltersOpen ? "open" : ""));

        builder.OpenElement(54, "div");
        builder.AddAttribute(55, "class", "pm-filter-head");
        builder.AddMarkupContent(56,
            "<div><div class=\"pm-filter-title\">Find products</div>\n" +
            "<div class=\"pm-filter-subtitle\">\nSearch, filter, and sort products available in store.\n</div></div>\n\n");
        builder.OpenElement(57, "button");
        builder.AddAttribute(58, "type", "button");
        builder.AddAttribute(59, "class", "pm-filter-close");
        // The close button in the panel head uses the same ToggleFilters handler as the two open
        // buttons.
        builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleFilters));
        builder.AddAttribute(61, "title", "Close filters");
        builder.AddMarkupContent(62, "<i class=\"bi bi-x-lg\"></i>");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(63, "\n\n");

        builder.OpenElement(64, "div");
        builder.AddAttribute(65, "class", "pm-filter-grid");

        // Search
        builder.OpenElement(66, "div");
        builder.AddAttribute(67, "class", "pm-filter-wide");
        builder.AddMarkupContent(68, "<label class=\"pm-filter-label\">Search</label>\n");
        builder.OpenElement(69, "div");
        builder.AddAttribute(70, "class", "pm-search-wrap");
        builder.AddMarkupContent(71, "<i class=\"bi bi-search\"></i>\n");
        // The input is bound one way: its value comes from SearchText and oninput writes back, so
        // every keystroke refilters the list and rewrites the URL.
        builder.OpenElement(72, "input");
        builder.AddAttribute(73, "class", "pm-filter-input");
        builder.AddAttribute(74, "placeholder", "Search products, SKU, barcode, vendor item #...");
        builder.AddAttribute(75, "value", SearchText);
        builder.AddAttribute(76, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSearchChanged));
        // Escape clears the search through ClearSearch; other keys do nothing in that handler.
        builder.AddAttribute(77, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchKeyDown));
        builder.CloseElement();

        // The inline clear button is drawn only while there is non-blank search text.
        if (!string.IsNullOrWhiteSpace(SearchText))
        {
            builder.OpenElement(78, "button");
            builder.AddAttribute(79, "type", "button");
            builder.AddAttribute(80, "class", "pm-search-clear");
            builder.AddAttribute(81, "title", "Clear search");
            builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearSearch));
            builder.AddMarkupContent(83, "<i class=\"bi bi-x\"></i>");
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(84, "\n\n");

        // Sort
        builder.OpenElement(85, "div");
        builder.AddMarkupContent(86, "<label class=\"pm-filter-label\">Sort</label>\n");
        // The select's value is the current enum written as its name, and each option carries the
        // matching enum name, which OnSortChanged parses back with Enum.TryParse.
        builder.OpenElement(87, "select");
        builder.AddAttribute(88, "class", "pm-filter-select");
        builder.AddAttribute(89, "value", SelectedSort);
        builder.AddAttribute(90, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSortChanged));

        builder.OpenElement(91, "option");
        builder.AddAttribute(92, "value", SortOption.Featured);
        builder.AddContent(93, "Featured / mixed");
        builder.CloseElement();

        builder.OpenElement(95, "option");
        builder.AddAttribute(96, "value", SortOption.NameAsc);
        builder.AddMarkupContent(97, "Name A–Z");
        builder.CloseElement();

        builder.OpenElement(99, "option");
        builder.AddAttribute(100, "value", SortOption.PriceAsc);
        builder.AddContent(101, "Price low to high");
        builder.CloseElement();

        builder.OpenElement(103, "option");
        builder.AddAttribute(104, "value", SortOption.PriceDesc);
        builder.AddContent(105, "Price high to low");
        builder.CloseElement();

        builder.OpenElement(107, "option");
        builder.AddAttribute(108, "value", SortOption.Newest);
        builder.AddContent(109, "Newest");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(110, "\n\n");

        // Category
        builder.OpenElement(111, "div");
        builder.AddMarkupContent(112, "<label class=\"pm-filter-label\">Category</label>\n");
        // Picking a category also clears the subcategory in OnCategoryChanged, because the
        // subcategory list below is narrowed to the chosen category.
        builder.OpenElement(113, "select");
        builder.AddAttribute(114, "class", "pm-filter-select");
        builder.AddAttribute(115, "value", SelectedCategory);
        builder.AddAttribute(116, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnCategoryChanged));
        // This first option carries a bare value attribute, so choosing it sends an empty value
        // and the handler turns the category filter off.
        builder.OpenElement(117, "option");
        builder.AddAttribute(118, "value");
        builder.AddContent(119, "All categories");
        builder.CloseElement();

        // Options are listed in name order with counts over all loaded products, not over the
        // filtered result.
        foreach (var category in Categories)
        {
            builder.OpenElement(120, "option");
            builder.AddAttribute(121, "value", category.Name);
            builder.AddContent(122, category.Name);
            builder.AddContent(123, " (");
            builder.AddContent(124, category.Count);
            builder.AddContent(125, ")");
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        // Subcategory
        if (Subcategories.Any())
        {
            // The subcategory select only appears when the selected category, or with none
            // selected the whole catalog, has at least one named subcategory. Subcategories is
            // recomputed on each access, once for that check and again for the loop.
            builder.OpenElement(126, "div");
            builder.AddMarkupContent(127, "<label class=\"pm-filter-label\">Subcategory</label>\n");
            builder.OpenElement(128, "select");
            builder.AddAttribute(129, "class", "pm-filter-select");
            builder.AddAttribute(130, "value", SelectedSubcategory);
            builder.AddAttribute(131, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSubcategoryChanged));
            builder.OpenElement(132, "option");
            builder.AddAttribute(133, "value");
            builder.AddContent(134, "All subcategories");
            builder.CloseElement();

            // Counts here are per subcategory within the selected category, or across all
            // categories when none is selected.
            foreach (var subcategory in Subcategories)
            {
                builder.OpenElement(135, "option");
                builder.AddAttribute(136, "value", subcategory.Name);
                builder.AddContent(137, subcategory.Name);
                builder.AddContent(138, " (");
                builder.AddContent(139, subcategory.Count);
                builder.AddContent(140, ")");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        // Vendor
        if (site.IsVendorMarketMode && Vendors.Any())
        {
            // The vendor and booth selects appear only in vendor market mode, but ApplyFilters
            // applies SelectedVendorId and SelectedLocationId in any mode, so values arriving
            // through the URL still narrow the list while the select is hidden.
            builder.OpenElement(141, "div");
            builder.AddMarkupContent(142, "<label class=\"pm-filter-label\">Vendor</label>\n");
            builder.OpenElement(143, "select");
            builder.AddAttribute(144, "class", "pm-filter-select");
            builder.AddAttribute(145, "value", SelectedVendorId);
            builder.AddAttribute(146, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnVendorChanged));
            builder.OpenElement(147, "option");
            builder.AddAttribute(148, "value");
            builder.AddContent(149, "All vendors");
            builder.CloseElement();

            foreach (var vendor in Vendors)
            {
                builder.OpenElement(150, "option");
                // The option value is the vendor id as text, the same form stored in
                // SelectedVendorId and written to the URL.
                builder.AddAttribute(151, "value", vendor.Id);
                builder.AddContent(152, vendor.Name);
                builder.AddContent(153, " (");
                builder.AddContent(154, vendor.Count);
                builder.AddContent(155, ")");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        // Booth / location
        if (site.IsVendorMarketMode && Locations.Any())
        {
            // Booth options come from Locations, labeled by location code, including booths filled
            // in from vendor assignments during loading.
            builder.OpenElement(156, "div");
            builder.AddMarkupContent(157, "<label class=\"pm-filter-label\">Booth / Location</label>\n");
            builder.OpenElement(158, "select");
            builder.AddAttribute(159, "class", "pm-filter-select");
            builder.AddAttribute(160, "value", SelectedLocationId);
            builder.AddAttribute(161, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnLocationChanged));
            builder.OpenElement(162, "option");
            builder.AddAttribute(163, "value");
            builder.AddContent(164, "All booths");
            builder.CloseElement();

            // The option value is the location id as text, matching SelectedLocationId.
            foreach (var location in Locations)
            {
                builder.OpenElement(165, "option");
                builder.AddAttribute(166, "value", location.Id);
                builder.AddContent(167, location.Name);
                builder.AddContent(168, " (");
                builder.AddContent(169, location.Count);
                builder.AddContent(170, ")");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        // Price range
        if (HasAnyPrices)
        {
            // The price inputs use the loaded minimum and maximum as placeholders formatted with
            // '0.##', so 12.50 shows as '12.5' and 20.00 as '20'. Typed text is kept unparsed in
            // MinPriceText and MaxPriceText.
            builder.OpenElement(171, "div");
            builder.AddMarkupContent(172, "<label class=\"pm-filter-label\">Min price</label>\n");
            builder.OpenElement(173, "input");
            builder.AddAttribute(174, "class", "pm-filter-input");
            builder.AddAttribute(175, "type", "number");
            builder.AddAttribute(176, "min", "0");
            builder.AddAttribute(177, "step", "0.01");
            builder.AddAttribute(178, "placeholder", MinAvailablePrice.ToString("0.##"));
            builder.AddAttribute(179, "value", MinPriceText);
            builder.AddAttribute(180, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnMinPriceChanged));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(181, "div");
            builder.AddMarkupContent(182, "<label class=\"pm-filter-label\">Max price</label>\n");
            builder.OpenElement(183, "input");
            builder.AddAttribute(184, "class", "pm-filter-input");
            builder.AddAttribute(185, "type", "number");
            builder.AddAttribute(186, "min", "0");
            builder.AddAttribute(187, "step", "0.01");
            builder.AddAttribute(188, "placeholder", MaxAvailablePrice.ToString("0.##"));
            builder.AddAttribute(189, "value", MaxPriceText);
            builder.AddAttribute(190, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnMaxPriceChanged));
            builder.CloseElement();
            builder.CloseElement();
        }

        // Availability
        builder.OpenElement(191, "div");
        builder.AddMarkupContent(192, "<label class=\"pm-filter-label\">Availability</label>\n");
        // Availability options are enum names parsed by OnAvailabilityChanged; 'Limited quantity'
        // keeps products whose available quantity is from 1 to 3.
        builder.OpenElement(193, "select");
        builder.AddAttribute(194, "class", "pm-filter-select");
        builder.AddAttribute(195, "value", SelectedAvailability);
        builder.AddAttribute(196, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnAvailabilityChanged));

        builder.OpenElement(197, "option");
        builder.AddAttribute(198, "value", AvailabilityOption.Any);
        builder.AddContent(199, "Any availability");
        builder.CloseElement();

        builder.OpenElement(201, "option");
        builder.AddAttribute(202, "value", AvailabilityOption.Available);
        builder.AddContent(203, "Available in store");
        builder.CloseElement();

        builder.OpenElement(205, "option");
        builder.AddAttribute(206, "value", AvailabilityOption.Limited);
        builder.AddContent(207, "Limited quantity");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(208, "\n\n");

        // Display
        builder.OpenElement(209, "div");
        builder.AddMarkupContent(210, "<label class=\"pm-filter-label\">Display</label>\n\n");
        builder.OpenElement(211, "label");
        builder.AddAttribute(212, "class", "pm-simple-check");
        // For a checkbox the change event delivers a bool in ChangeEventArgs.Value, which
        // OnShowImagesOnlyChanged tests with 'is true'.
        builder.OpenElement(213, "input");
        builder.AddAttribute(214, "type", "checkbox");
        builder.AddAttribute(215, "checked", ShowImagesOnly);
        builder.AddAttribute(216, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnShowImagesOnlyChanged));
        builder.CloseElement();
        builder.AddMarkupContent(217, "\n\n");
        builder.AddMarkupContent(218, "<span>Show products with images only</span>");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(219, "\n\n");

        // Actions
        builder.OpenElement(220, "div");
        builder.AddAttribute(221, "class", "pm-filter-actions pm-filter-actions-full");
        // Disabled when nothing differs from the defaults; clicking it runs ClearFilters, which
        // also resets the sort, the page and the images-only box.
        builder.OpenElement(222, "button");
        builder.AddAttribute(223, "type", "button");
        builder.AddAttribute(224, "class", "pm-view-btn pm-clear-filters-btn");
        builder.AddAttribute(225, "disabled", !HasFilters);
        builder.AddAttribute(226, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearFilters));
        builder.AddMarkupContent(227, "<i class=\"bi bi-x-circle\"></i>\nClear filters\n");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders one removable chip per active filter, each wired to the clear handler for that
    /// filter alone. The sort and the images-only box get no chip even though they make HasFilters
    /// true, and the container div is drawn even when it holds nothing.
    /// </summary>
    private void RenderActiveFilters(RenderTreeBuilder builder)
    {
        builder.OpenElement(228, "div");
        builder.AddAttribute(229, "class", "pm-active-filters");

        if (HasFilters)
        {
            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                builder.OpenElement(230, "button");
                builder.AddAttribute(231, "type", "button");
                builder.AddAttribute(232, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearSearch));
                builder.AddContent(233, "Search: ");
                // The search chip shows the untrimmed text as stored, while filtering and the URL
                // use the trimmed form.
                builder.AddContent(234, SearchText);
                builder.AddMarkupContent(235, " <i class=\"bi bi-x\"></i>");
                builder.CloseElement();
            }

            if (!string.IsNullOrWhiteSpace(SelectedCategory))
            {
                builder.OpenElement(236, "button");
                builder.AddAttribute(237, "type", "button");
                builder.AddAttribute(238, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearCategory));
                builder.AddContent(239, "Category: ");
                builder.AddContent(240, SelectedCategory);
                builder.AddMarkupContent(241, " <i class=\"bi bi-x\"></i>");
                builder.CloseElement();
            }

            if (!string.IsNullOrWhiteSpace(SelectedSubcategory))
            {
                builder.OpenElement(242, "button");
                builder.AddAttribute(243, "type", "button");
                builder.AddAttribute(244, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearSubcategory));
                builder.AddContent(245, "Subcategory: ");
                builder.AddContent(246, SelectedSubcategory);
                builder.AddMarkupContent(247, " <i class=\"bi bi-x\"></i>");
                builder.CloseElement();
            }

            // The vendor chip shows the name resolved from the facet list rather than the raw id.
            if (!string.IsNullOrWhiteSpace(SelectedVendorId))
            {
                builder.OpenElement(248, "button");
                builder.AddAttribute(249, "type", "button");
                builder.AddAttribute(250, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearVendor));
                builder.AddContent(251, "Vendor: ");
                builder.AddContent(252, SelectedVendorName);
                builder.AddMarkupContent(253, " <i class=\"bi bi-x\"></i>");
                builder.CloseElement();
            }

            // The booth chip likewise shows the location code, not the stored id.
            if (!string.IsNullOrWhiteSpace(SelectedLocationId))
            {
                builder.OpenElement(254, "button");
                builder.AddAttribute(255, "type", "button");
                builder.AddAttribute(256, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearLocation));
                builder.AddContent(257, "Booth: ");
                builder.AddContent(258, SelectedLocationName);
                builder.AddMarkupContent(259, " <i class=\"bi bi-x\"></i>");
                builder.CloseElement();
            }

            // Min and max share a single chip, and ClearPrice empties both.
            if (!string.IsNullOrWhiteSpace(MinPriceText) || !string.IsNullOrWhiteSpace(MaxPriceText))
            {
                builder.OpenElement(260, "button");
                builder.AddAttribute(261, "type", "button");
                builder.AddAttribute(262, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearPrice));
                builder.AddMarkupContent(263, "Price range <i class=\"bi bi-x\"></i>");
                builder.CloseElement();
            }

            if (SelectedAvailability != AvailabilityOption.Any)
            {
                builder.OpenElement(264, "button");
                builder.AddAttribute(265, "type", "button");
                builder.AddAttribute(266, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearAvailability));
                builder.AddMarkupContent(267, "Availability <i class=\"bi bi-x\"></i>");
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Result count line plus the cards/table switch. Example: 50 matches on page 3 read 'Showing 2
    /// of 50 products'; with filters active it adds 'filtered from' and the loaded total.
    /// </summary>
    private void RenderViewToolbar(RenderTreeBuilder builder)
    {
        builder.OpenElement(268, "div");
        builder.AddAttribute(269, "class", "pm-view-toolbar");

        builder.OpenElement(270, "div");
        builder.AddAttribute(271, "class", "pm-view-count");
        builder.AddMarkupContent(272, "\nShowing ");
        builder.AddContent(273, PageItems.Count);
        builder.AddContent(274, " of ");
        builder.AddContent(275, products.Count);
        builder.AddContent(276, " product");
        // 'product' takes an 's' for every count except 1, including 0.
        builder.AddContent(277, products.Count == 1 ? "" : "s");

        if (HasFilters)
        {
            builder.OpenElement(278, "span");
            builder.AddAttribute(279, "class", "pm-filter-summary");
            builder.AddMarkupContent(280, "\nfiltered from ");
            // The total comes from allProducts, so it is the loaded sample size, at most 500, and
            // not a count of every product in the workspace.
            builder.AddContent(281, allProducts.Count);
            builder.CloseElement();
        }

        builder.CloseElement();

        builder.AddMarkupContent(282, "\n\n");

        builder.OpenElement(283, "div");
        builder.AddAttribute(284, "class", "pm-view-toggle");
        builder.AddAttribute(285, "role", "group");
        builder.AddAttribute(286, "aria-label", "Product view");

        builder.OpenElement(287, "button");
        builder.AddAttribute(288, "type", "button");
        builder.AddAttribute(289, "class", "pm-view-btn " + (ViewMode == ProductViewMode.Cards ? "active" : ""));
        // The view mode is switched inline without touching Page or the URL, so the current page
        // is kept and a reload returns to cards.
        builder.AddAttribute(290, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewMode = ProductViewMode.Cards; }));
        builder.AddMarkupContent(291, "<i class=\"bi bi-grid-3x3-gap\"></i>\nCards\n");
        builder.CloseElement();

        builder.AddMarkupContent(292, "\n\n");

        builder.OpenElement(293, "button");
        builder.AddAttribute(294, "type", "button");
        builder.AddAttribute(295, "class", "pm-view-btn " + (ViewMode == ProductViewMode.Table ? "active" : ""));
        builder.AddAttribute(296, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewMode = ProductViewMode.Table; }));
        builder.AddMarkupContent(297, "<i class=\"bi bi-table\"></i>\nTable\n");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Shown when the filters exclude every loaded product; its button clears all filters, not just
    /// the most recent one.
    /// </summary>
    private void RenderEmptyResult(RenderTreeBuilder builder)
    {
        builder.OpenElement(298, "div");
        builder.AddAttribute(299, "class", "pm-card pm-empty-filter-card");
        builder.AddMarkupContent(300, "<div class=\"pm-empty-icon\"><i class=\"bi bi-search\"></i></div>\n");
        builder.AddMarkupContent(301, "<h2 class=\"pm-section-title\">No matching products</h2>\n");
        builder.AddMarkupContent(302, "<p class=\"pm-muted\">Try clearing a filter or searching for something broader.</p>\n\n");
        builder.OpenElement(303, "button");
        builder.AddAttribute(304, "type", "button");
        builder.AddAttribute(305, "class", "pm-empty-clear-btn");
        builder.AddAttribute(306, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearFilters));
        builder.AddMarkupContent(307, "\nClear filters\n");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Draws the current page as a grid of linked cards, one anchor per product pointing at
    /// PublicProductUrl.Build. Each card stacks, in order: the image area with an optional discount
    /// badge, the vendor or featured badge beside availability, name, description, price, category
    /// tags and, in vendor market mode, the booth.
    /// </summary>
    private void RenderProductCards(RenderTreeBuilder builder, PublicWorkspaceContext site)
    {
        builder.OpenElement(308, "div");
        builder.AddAttribute(309, "class", "pm-grid-3");

        foreach (var product in PageItems)
        {
            builder.OpenElement(310, "a");
            builder.AddAttribute(311, "class", "pm-card pm-product-card pm-product-link");
            builder.AddAttribute(312, "href", PublicProductUrl.Build(product));

            builder.OpenElement(313, "div");
            builder.AddAttribute(314, "class", "pm-product-image-wrap");

            // The badge takes the product-specific label first and the vendor-wide one second;
            // products with neither get no badge.
            if (TryGetVendorDiscountLabel(product, out var discountLabel))
            {
                builder.OpenElement(315, "div");
                builder.AddAttribute(316, "class", "pm-product-sale-badge");
                builder.AddMarkupContent(317, "<i class=\"bi bi-tag-fill\"></i>\n");
                builder.OpenElement(318, "span");
                builder.AddContent(319, discountLabel);
                builder.CloseElement();
                builder.CloseElement();
            }

            // Products without an image only reach this point when the images-only box is off;
            // they get a placeholder block instead.
            if (!string.IsNullOrWhiteSpace(product.ImageUrl))
            {
                builder.OpenElement(320, "img");
                builder.AddAttribute(321, "src", product.ImageUrl);
                builder.AddAttribute(322, "alt", product.Name);
                builder.AddAttribute(323, "class", "pm-product-image");
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(324,
                    "<div class=\"pm-product-image-empty\"><i class=\"bi bi-image\"></i>\n<span>No image</span></div>");
            }

            builder.CloseElement();

            builder.AddMarkupContent(325, "\n\n");

            builder.OpenElement(326, "div");
            builder.AddAttribute(327, "class", "pm-product-card-top");

            // In vendor market mode the badge names the vendor, falling back to 'Market Item' when
            // no vendor is loaded; otherwise it marks featured products.
            if (site.IsVendorMarketMode)
            {
                builder.OpenElement(328, "div");
                builder.AddAttribute(329, "class", "pm-badge");
                builder.AddContent(330, product.Vendor?.BusinessName ?? product.Vendor?.DisplayName ?? "Market Item");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(331, "div");
                builder.AddAttribute(332, "class", "pm-badge");
                builder.AddContent(333, product.IsFeatured ? "Featured" : "Product");
                builder.CloseElement();
            }

            builder.OpenElement(334, "div");
            // The availability class and text both come from IsLimited, so the colour and the
            // wording agree.
            builder.AddAttribute(335, "class", "pm-availability " + GetAvailabilityCss(product));
            builder.AddContent(336, GetAvailabilityText(product));
            builder.CloseElement();

            builder.CloseElement();

            builder.AddMarkupContent(337, "\n\n");

            builder.OpenElement(338, "h3");
            builder.AddAttribute(339, "class", "pm-card-title");
            builder.AddContent(340, product.Name);
            builder.CloseElement();

            if (!string.IsNullOrWhiteSpace(product.Description))
            {
                builder.OpenElement(341, "p");
                builder.AddAttribute(342, "class", "pm-product-desc");
                builder.AddContent(343, product.Description);
                builder.CloseElement();
            }

            builder.OpenElement(344, "div");
            builder.AddAttribute(345, "class", "pm-price");
            // The price uses the 'C' currency format of the current culture.
            builder.AddContent(346, product.Price.ToString("C"));
            builder.CloseElement();

            // The tag row is left out when both category and subcategory are blank; each tag shows
            // the stored text, untrimmed.
            if (!string.IsNullOrWhiteSpace(product.Category) || !string.IsNullOrWhiteSpace(product.Subcategory))
            {
                builder.OpenElement(347, "div");
                builder.AddAttribute(348, "class", "pm-product-meta");

                if (!string.IsNullOrWhiteSpace(product.Category))
                {
                    builder.OpenElement(349, "span");
                    builder.AddContent(350, product.Category);
                    builder.CloseElement();
                }

                if (!string.IsNullOrWhiteSpace(product.Subcategory))
                {
                    builder.OpenElement(351, "span");
                    builder.AddContent(352, product.Subcategory);
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            // The booth pill needs Location, which is only included, or filled in by the fallback
            // step, in vendor market mode.
            if (site.IsVendorMarketMode && product.Location is not null)
            {
                builder.OpenElement(353, "div");
                builder.AddAttribute(354, "class", "pm-booth-pill");
                builder.AddMarkupContent(355, "<i class=\"bi bi-geo-alt\"></i>\nBooth ");
                builder.AddContent(356, product.Location.LocationCode);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Table form of the same page of products. The Vendor and Booth header cells sit under the
    /// same IsVendorMarketMode check as the matching row cells, so editing one check without the
    /// other would misalign the columns.
    /// </summary>
    private void RenderProductTable(RenderTreeBuilder builder, PublicWorkspaceContext site)
    {
        builder.OpenElement(357, "div");
        builder.AddAttribute(358, "class", "pm-card pm-product-table-card");
        builder.OpenElement(359, "div");
        builder.AddAttribute(360, "class", "pm-product-table-wrap");
        builder.OpenElement(361, "table");
        builder.AddAttribute(362, "class", "pm-product-table");

        builder.OpenElement(363, "thead");
        builder.OpenElement(364, "tr");
        builder.AddMarkupContent(365, "<th>Product</th>\n");
        builder.AddMarkupContent(366, "<th>Category</th>\n");
        builder.AddMarkupContent(367, "<th>Subcategory</th>\n");
        builder.AddMarkupContent(368, "<th>Availability</th>");

        if (site.IsVendorMarketMode)
        {
            builder.AddMarkupContent(369, "<th>Vendor</th>\n");
            builder.AddMarkupContent(370, "<th>Booth</th>");
        }

        // Price is the last column in both modes, right-aligned in header and rows.
        builder.AddMarkupContent(371, "<th class=\"text-end\">Price</th>");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(372, "\n\n");

        builder.OpenElement(373, "tbody");

        foreach (var product in PageItems)
        {
            builder.OpenElement(374, "tr");

            builder.OpenElement(375, "td");
            builder.OpenElement(376, "div");
            builder.AddAttribute(377, "class", "pm-table-product");

            // Each row shows a thumbnail, or an empty placeholder box with the same size class
            // when the product has no image.
            if (!string.IsNullOrWhiteSpace(product.ImageUrl))
            {
                builder.OpenElement(378, "img");
                builder.AddAttribute(379, "src", product.ImageUrl);
                builder.AddAttribute(380, "alt", product.Name);
                builder.AddAttribute(381, "class", "pm-table-thumb");
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(382,
                    "<div class=\"pm-table-thumb pm-table-thumb-empty\"><i class=\"bi bi-image\"></i></div>");
            }

            builder.OpenElement(383, "div");
            // In table view only the product name is a link, whereas in card view the whole card
            // is.
            builder.OpenElement(384, "a");
            builder.AddAttribute(385, "class", "pm-table-product-name pm-table-product-link");
            builder.AddAttribute(386, "href", PublicProductUrl.Build(product));
            builder.AddContent(387, product.Name);
            builder.CloseElement();

            // Same label precedence as the card view: the product-specific label first, then the
            // vendor-wide one.
            if (TryGetVendorDiscountLabel(product, out var discountLabel))
            {
                builder.OpenElement(388, "span");
                builder.AddAttribute(389, "class", "pm-table-sale-badge");
                builder.AddMarkupContent(390, "<i class=\"bi bi-tag-fill\"></i>\n");
                builder.AddContent(391, discountLabel);
                builder.CloseElement();
            }

            if (!string.IsNullOrWhiteSpace(product.Description))
            {
                builder.OpenElement(392, "div");
                builder.AddAttribute(393, "class", "pm-table-product-desc");
                builder.AddContent(394, product.Description);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(395, "\n\n");

            builder.OpenElement(396, "td");
            // A blank category or subcategory shows an em dash instead of an empty cell.
            builder.AddContent(397, string.IsNullOrWhiteSpace(product.Category) ? "—" : product.Category);
            builder.CloseElement();

            builder.AddMarkupContent(398, "\n");

            builder.OpenElement(399, "td");
            builder.AddContent(400, string.IsNullOrWhiteSpace(product.Subcategory) ? "—" : product.Subcategory);
            builder.CloseElement();

            builder.AddMarkupContent(401, "\n");

            builder.OpenElement(402, "td");
            builder.OpenElement(403, "span");
            builder.AddAttribute(404, "class", "pm-availability " + GetAvailabilityCss(product));
            builder.AddContent(405, GetAvailabilityText(product));
            builder.CloseElement();
            builder.CloseElement();

            if (site.IsVendorMarketMode)
            {
                builder.OpenElement(406, "td");
                builder.AddContent(407, product.Vendor?.BusinessName ?? product.Vendor?.DisplayName ?? "Market Item");
                builder.CloseElement();

                builder.AddMarkupContent(408, "\n");

                builder.OpenElement(409, "td");
                // The location comes either from the product row or from the vendor assignment
                // fallback; with neither the cell shows a dash.
                builder.AddContent(410, product.Location?.LocationCode ?? "—");
                builder.CloseElement();
            }

            builder.OpenElement(411, "td");
            builder.AddAttribute(412, "class", "text-end");
            builder.OpenElement(413, "strong");
            builder.AddContent(414, product.Price.ToString("C"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Shows 'Page n of TotalPages' with Prev and Next buttons, disabled at the ends; PrevPage and
    /// NextPage repeat the bounds check themselves.
    /// </summary>
    private void RenderPager(RenderTreeBuilder builder)
    {
        builder.OpenElement(415, "div");
        builder.AddAttribute(416, "class", "pm-pager");

        builder.OpenElement(417, "div");
        builder.AddAttribute(418, "class", "pm-pager-info");
        builder.AddMarkupContent(419, "\nPage ");
        builder.AddContent(420, Page);
        builder.AddContent(421, " of ");
        builder.AddContent(422, TotalPages);
        builder.CloseElement();

        builder.AddMarkupContent(423, "\n\n");

        builder.OpenElement(424, "div");
        builder.AddAttribute(425, "class", "pm-pager-actions");

        builder.OpenElement(426, "button");
        builder.AddAttribute(427, "type", "button");
        builder.AddAttribute(428, "class", "pm-view-btn");
        builder.AddAttribute(429, "disabled", Page <= 1);
        builder.AddAttribute(430, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PrevPage));
        builder.AddMarkupContent(431, "\nPrev\n");
        builder.CloseElement();

        builder.AddMarkupContent(432, "\n\n");

        builder.OpenElement(433, "button");
        builder.AddAttribute(434, "type", "button");
        builder.AddAttribute(435, "class", "pm-view-btn");
        builder.AddAttribute(436, "disabled", Page >= TotalPages);
        builder.AddAttribute(437, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPage));
        builder.AddMarkupContent(438, "\nNext\n");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Flips panel visibility only; filter state and the URL are untouched.
    /// </summary>
    private void ToggleFilters()
    {
        FiltersOpen = !FiltersOpen;
    }

    /// <summary>
    /// Paging changes Page and the URL but does not re-run ApplyFilters, because PageItems slices
    /// the existing products list on the next render.
    /// </summary>
    private void PrevPage()
    {
        if (Page > 1)
        {
            Page--;
            UpdateUrl();
        }
    }

    /// <summary>
    /// The upper bound comes from TotalPages of the current matches; with 50 matches Page stops at
    /// 3.
    /// </summary>
    private void NextPage()
    {
        if (Page < TotalPages)
        {
            Page++;
            UpdateUrl();
        }
    }

    /// <summary>
    /// A null value becomes an empty string, which turns the search off. Page is not reset here;
    /// ApplyFilters only pulls it back when it exceeds the new page count.
    /// </summary>
    private void OnSearchChanged(ChangeEventArgs e)
    {
        SearchText = e.Value?.ToString() ?? "";
        ApplyFilters();
    }

    /// <summary>
    /// Escape clears the whole search; other keys are ignored by this handler.
    /// </summary>
    private void OnSearchKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Escape")
        {
            ClearSearch();
        }
    }

    /// <summary>
    /// Enum.TryParse reads the option's enum name; when parsing fails the previous sort stays, yet
    /// the filters and the URL are refreshed anyway.
    /// </summary>
    private void OnSortChanged(ChangeEventArgs e)
    {
        if (Enum.TryParse<SortOption>(e.Value?.ToString(), out var value))
        {
            SelectedSort = value;
        }

        ApplyFilters();
    }

    /// <summary>
    /// The subcategory is cleared together with the category because the subcategory list is
    /// narrowed to the chosen category, and a leftover subcategory from another category would
    /// match nothing.
    /// </summary>
    private void OnCategoryChanged(ChangeEventArgs e)
    {
        SelectedCategory = e.Value?.ToString() ?? "";
        SelectedSubcategory = "";
        ApplyFilters();
    }

    /// <summary>
    /// Picking a subcategory leaves SelectedCategory as it is.
    /// </summary>
    private void OnSubcategoryChanged(ChangeEventArgs e)
    {
        SelectedSubcategory = e.Value?.ToString() ?? "";
        ApplyFilters();
    }

    /// <summary>
    /// Stores the option value: a vendor id as text, or empty for all vendors.
    /// </summary>
    private void OnVendorChanged(ChangeEventArgs e)
    {
        SelectedVendorId = e.Value?.ToString() ?? "";
        ApplyFilters();
    }

    /// <summary>
    /// Stores a location id as text, or empty for all booths.
    /// </summary>
    private void OnLocationChanged(ChangeEventArgs e)
    {
        SelectedLocationId = e.Value?.ToString() ?? "";
        ApplyFilters();
    }

    /// <summary>
    /// The text is stored as typed; ApplyFilters parses it with decimal.TryParse under the current
    /// culture and skips the bound when parsing fails.
    /// </summary>
    private void OnMinPriceChanged(ChangeEventArgs e)
    {
        MinPriceText = e.Value?.ToString() ?? "";
        ApplyFilters();
    }

    private void OnMaxPriceChanged(ChangeEventArgs e)
    {
        MaxPriceText = e.Value?.ToString() ?? "";
        ApplyFilters();
    }

    /// <summary>
    /// Same parse-or-keep rule as OnSortChanged.
    /// </summary>
    private void OnAvailabilityChanged(ChangeEventArgs e)
    {
        if (Enum.TryParse<AvailabilityOption>(e.Value?.ToString(), out var value))
        {
            SelectedAvailability = value;
        }

        ApplyFilters();
    }

    /// <summary>
    /// Called from the inline clear button, the search chip and the Escape key.
    /// </summary>
    private void ClearSearch()
    {
        SearchText = "";
        ApplyFilters();
    }

    /// <summary>
    /// Clearing the category also clears the subcategory, for the same reason as in
    /// OnCategoryChanged.
    /// </summary>
    private void ClearCategory()
    {
        SelectedCategory = "";
        SelectedSubcategory = "";
        ApplyFilters();
    }

    private void ClearSubcategory()
    {
        SelectedSubcategory = "";
        ApplyFilters();
    }

    private void ClearVendor()
    {
        SelectedVendorId = "";
        ApplyFilters();
    }

    private void ClearLocation()
    {
        SelectedLocationId = "";
        ApplyFilters();
    }

    /// <summary>
    /// Both price bounds are cleared together since they share one chip.
    /// </summary>
    private void ClearPrice()
    {
        MinPriceText = "";
        MaxPriceText = "";
        ApplyFilters();
    }

    private void ClearAvailability()
    {
        SelectedAvailability = AvailabilityOption.Any;
        ApplyFilters();
    }

    /// <summary>
    /// Restores every filter field to the default that HasFilters compares against, then sets Page
    /// to 1 before ApplyFilters, so the first page of the unfiltered list is shown and every
    /// managed parameter is removed from the URL.
    /// </summary>
    private void ClearFilters()
    {
        SearchText = "";
        SelectedCategory = "";
        SelectedSubcategory = "";
        SelectedVendorId = "";
        SelectedLocationId = "";
        MinPriceText = "";
        MaxPriceText = "";
        SelectedAvailability = AvailabilityOption.Any;
        SelectedSort = SortOption.Featured;
        Page = 1;
        ShowImagesOnly = true;
        ApplyFilters();
    }

    /// <summary>
    /// Rebuilds products from allProducts by chaining the active filters and then one sort, and
    /// materializes the result. The steps run lazily until ToList, so the order of the Where calls
    /// does not change the result. The page clamp must come after products is assigned because
    /// TotalPages reads it. updateUrl is false only for the initial call from OnInitializedAsync,
    /// so the first load does not rewrite the URL it just read.
    /// </summary>
    private void ApplyFilters(bool updateUrl = true)
    {
        // Keeps Page at least 1 before slicing; LoadFiltersFromUrl already ignores page values
        // below 1.
        Page = Math.Max(1, Page);

        IEnumerable<Product> query = allProducts.AsEnumerable();

        // Whitespace-only image URLs count as missing, the same test that the card and table
        // renderers use.
        if (ShowImagesOnly)
        {
            query = query.Where(x => !string.IsNullOrWhiteSpace(x.ImageUrl));
        }

        // The search is trimmed and matched as a case-insensitive substring against names, codes,
        // classification, vendor names and booth code; a match in any one field keeps the product.
        // Example: 'abc' matches a product whose SKU is 'XABC-1'.
        if (!string.IsNullOrWhiteSpace(SearchText))
        {
            var search = SearchText.Trim();

            query = query.Where(x =>
                Contains(x.Name, search)
                || Contains(x.Description, search)
                || Contains(x.Sku, search)
                || Contains(x.Barcode, search)
                || Contains(x.VendorItemNumber, search)
                || Contains(x.LookupCode, search)
                || Contains(x.Category, search)
                || Contains(x.Subcategory, search)
                || Contains(x.Vendor?.BusinessName, search)
                || Contains(x.Vendor?.DisplayName, search)
                || Contains(x.Location?.LocationCode, search));
        }

        // Category and subcategory compare the trimmed product value with the selected text,
        // ignoring case, the same way the facets group them.
        if (!string.IsNullOrWhiteSpace(SelectedCategory))
        {
            query = query.Where(x =>
                string.Equals(x.Category?.Trim(), SelectedCategory, StringComparison.OrdinalIgnoreCase));
        }

        if (!string.IsNullOrWhiteSpace(SelectedSubcategory))
        {
            query = query.Where(x =>
                string.Equals(x.Subcategory?.Trim(), SelectedSubcategory, StringComparison.OrdinalIgnoreCase));
        }

        // Empty or non-numeric ids fail TryParse and apply no filter. A product with no VendorId
        // never equals the parsed id, so it drops out once a vendor is chosen.
        if (int.TryParse(SelectedVendorId, out var vendorId))
        {
            query = query.Where(x => x.VendorId == vendorId);
        }

        // Same rule for booths: products without a LocationId drop out once a booth is chosen.
        if (int.TryParse(SelectedLocationId, out var locationId))
        {
            query = query.Where(x => x.LocationId == locationId);
        }

        // Bounds are inclusive. Example: min 10 and max 20 keep prices from 10.00 through 20.00;
        // with the min above the max nothing matches and the empty result card appears.
        if (decimal.TryParse(MinPriceText, out var minPrice))
        {
            query = query.Where(x => x.Price >= minPrice);
        }

        if (decimal.TryParse(MaxPriceText, out var maxPrice))
        {
            query = query.Where(x => x.Price <= maxPrice);
        }

        // "Available" tests IsActive; it does not look at quantity.
        query = SelectedAvailability switch
        {
            AvailabilityOption.Available => query.Where(IsAvailable),
            AvailabilityOption.Limited => query.Where(IsLimited),
            _ => query
        };

        // Featured is the default: featured products first, then newest, then by name. The other
        // sorts break ties by name, except NameAsc, where equal names keep the random load order
        // because LINQ ordering is stable.
        query = SelectedSort switch
        {
            SortOption.NameAsc => query.OrderBy(x => x.Name),
            SortOption.PriceAsc => query.OrderBy(x => x.Price).ThenBy(x => x.Name),
            SortOption.PriceDesc => query.OrderByDescending(x => x.Price).ThenBy(x => x.Name),
            SortOption.Newest => query.OrderByDescending(x => x.CreatedUtc).ThenBy(x => x.Name),
            _ => query
                .OrderByDescending(x => x.IsFeatured)
                .ThenByDescending(x => x.CreatedUtc)
                .ThenBy(x => x.Name)
        };

        // Materializing here fixes the result, so paging and counts do not re-run the filter chain
        // on each render.
        products = query.ToList();

        // Clamps Page when the result shrinks. Example: on page 3 of 50 matches, a filter leaving
        // 10 gives TotalPages 1, so Page drops to 1.
        if (Page > TotalPages)
        {
            Page = TotalPages;
        }

        if (updateUrl)
        {
            UpdateUrl();
        }
    }

    /// <summary>
    /// Null or whitespace fields never match; any other value gets an ordinal, case-insensitive
    /// substring test.
    /// </summary>
    private static bool Contains(string? value, string search)
    {
        return !string.IsNullOrWhiteSpace(value)
               && value.Contains(search, StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsAvailable(Product product)
    {
        return product.IsActive;
    }

    /// <summary>
    /// Limited means an available quantity from 1 to 3 inclusive; 0, negatives and 4 or more are
    /// not limited.
    /// </summary>
    private static bool IsLimited(Product product)
    {
        var quantity = GetAvailableQuantity(product);
        return quantity > 0 && quantity <= 3;
    }

    /// <summary>
    /// Prefers QuantityOnHand when it is positive and otherwise falls back to OnHand. Example:
    /// QuantityOnHand 0 and OnHand 2 give 2, which counts as limited; QuantityOnHand 5 gives 5,
    /// which does not.
    /// </summary>
    private static int GetAvailableQuantity(Product product)
    {
        return product.QuantityOnHand > 0 ? product.QuantityOnHand : product.OnHand;
    }

    /// <summary>
    /// Anything that is not limited is labeled available, including a quantity of 0.
    /// </summary>
    private static string GetAvailabilityText(Product product)
    {
        if (IsLimited(product))
            return "Limited quantity";

        return "Available in store";
    }

    /// <summary>
    /// CSS modifier paired with GetAvailabilityText; 'limited' and 'available' match the
    /// .pm-availability rules in ShopStyles.
    /// </summary>
    private static string GetAvailabilityCss(Product product)
    {
        if (IsLimited(product))
            return "limited";

        return "available";
    }

    /// <summary>
    /// Picks the badge text for a product: a non-blank product-specific label first, then a
    /// non-blank label for the product's vendor, and otherwise false with an empty label.
    /// </summary>
    private bool TryGetVendorDiscountLabel(Product product, out string label)
    {
        label = "";

        if (ProductDiscountLabels.TryGetValue(product.Id, out var productLabel) &&
            !string.IsNullOrWhiteSpace(productLabel))
        {
            label = productLabel;
            return true;
        }

        if (product.VendorId.HasValue &&
            VendorDiscountLabels.TryGetValue(product.VendorId.Value, out var vendorLabel) &&
            !string.IsNullOrWhiteSpace(vendorLabel))
        {
            label = vendorLabel;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Formats one promotion: a 'fixed' type, in any case and with surrounding spaces ignored,
    /// becomes a whole-currency amount such as '$5 off' in a US culture, and any other type, null
    /// included, becomes a percentage with at most one decimal, so 12.5 gives '12.5% off' and 15
    /// gives '15% off'.
    /// </summary>
    private static string FormatPublicDiscountLabel(DiscountPromotion discount)
    {
        var type = (discount.DiscountType ?? "").Trim().ToLowerInvariant();

        return type == "fixed"
            ? $"{discount.Value:C0} off"
            : $"{discount.Value:0.#}% off";
    }

    /// <summary>
    /// Reads filter state from the current query string before products load, using the keys
    /// UpdateUrl writes. Text values are taken as they are, sort and availability only when
    /// Enum.TryParse succeeds, and page only when it is a positive integer; otherwise the field
    /// defaults stay in place.
    /// </summary>
    private void LoadFiltersFromUrl()
    {
        var uri = Nav.ToAbsoluteUri(Nav.Uri);
        var query = QueryHelpers.ParseQuery(uri.Query);

        // Images-only stays on unless the value equals 'all' ignoring case; a missing value or any
        // other value keeps it on.
        var images = GetQuery(query, "images");
        ShowImagesOnly = string.IsNullOrWhiteSpace(images) ||
                         !string.Equals(images, "all", StringComparison.OrdinalIgnoreCase);

        SearchText = GetQuery(query, "q");
        SelectedCategory = GetQuery(query, "category");
        SelectedSubcategory = GetQuery(query, "subcategory");
        SelectedVendorId = GetQuery(query, "vendor");
        SelectedLocationId = GetQuery(query, "location");
        MinPriceText = GetQuery(query, "min");
        MaxPriceText = GetQuery(query, "max");

        if (Enum.TryParse<SortOption>(GetQuery(query, "sort"), out var sort))
        {
            SelectedSort = sort;
        }

        if (Enum.TryParse<AvailabilityOption>(GetQuery(query, "availability"), out var availability))
        {
            SelectedAvailability = availability;
        }

        // Page values of 0 or less, or values that are not integers, are ignored and Page stays 1;
        // values beyond the last page are clamped later by ApplyFilters.
        if (int.TryParse(GetQuery(query, "page"), out var page) && page > 0)
        {
            Page = page;
        }
    }

    /// <summary>
    /// Returns an empty string for a missing key; a key given more than once comes back with its
    /// values joined by commas through StringValues.ToString, so q=a&amp;q=b gives 'a,b'.
    /// </summary>
    private static string GetQuery(
        Dictionary<string, Microsoft.Extensions.Primitives.StringValues> query,
        string key)
    {
        return query.TryGetValue(key, out var values) ? values.ToString() : "";
    }

    /// <summary>
    /// Writes the non-default filter state to the query string, then adds each managed key that is
    /// still absent with a null value so GetUriWithQueryParameters removes it from the URI.
    /// Parameters outside that key list are left as they are. NavigateTo with replace set swaps the
    /// current history entry, so each search keystroke does not add a back-button step, and
    /// forceLoad false keeps the component alive.
    /// </summary>
    private void UpdateUrl()
    {
        var dict = new Dictionary<string, object?>();

        // Only the search text is trimmed before writing; the other text fields go out exactly as
        // stored.
        if (!string.IsNullOrWhiteSpace(SearchText))
            dict["q"] = SearchText.Trim();

        if (!string.IsNullOrWhiteSpace(SelectedCategory))
            dict["category"] = SelectedCategory;

        if (!string.IsNullOrWhiteSpace(SelectedSubcategory))
            dict["subcategory"] = SelectedSubcategory;

        if (!string.IsNullOrWhiteSpace(SelectedVendorId))
            dict["vendor"] = SelectedVendorId;

        if (!string.IsNullOrWhiteSpace(SelectedLocationId))
            dict["location"] = SelectedLocationId;

        if (!string.IsNullOrWhiteSpace(MinPriceText))
            dict["min"] = MinPriceText;

        if (!string.IsNullOrWhiteSpace(MaxPriceText))
            dict["max"] = MaxPriceText;

        // Sort and availability are written as enum names, the form LoadFiltersFromUrl parses
        // back.
        if (SelectedSort != SortOption.Featured)
            dict["sort"] = SelectedSort.ToString();

        if (SelectedAvailability != AvailabilityOption.Any)
            dict["availability"] = SelectedAvailability.ToString();

        // Page 1 is the default and is left out; page 3 writes page=3.
        if (Page > 1)
            dict["page"] = Page;

        // Images-only on is the default, so only the off state is written, as images=all, which
        // LoadFiltersFromUrl reads back as off.
        if (!ShowImagesOnly)
            dict["images"] = "all";

        // This key list must stay in step with the keys written above and read in
        // LoadFiltersFromUrl; a key left off it would linger in the URL after its filter is
        // cleared.
        foreach (var key in new[] { "q", "category", "subcategory", "vendor", "location", "min", "max", "sort", "availability", "page", "images" })
            dict.TryAdd(key, null);

        var targetUri = Nav.GetUriWithQueryParameters(dict);
        Nav.NavigateTo(targetUri, false, true);
    }

    /// <summary>
    /// Any value other than a boxed true, null included, turns images-only off.
    /// </summary>
    private void OnShowImagesOnlyChanged(ChangeEventArgs e)
    {
        ShowImagesOnly = e.Value is true;
        ApplyFilters();
    }

    /// <summary>
    /// Runs once per component instance: resolve the market from the host, read the URL filters,
    /// load up to 500 active products in random order, then fill in booth fallbacks and discount
    /// labels before the first ApplyFilters. The order matters, since ApplyFilters reads the fields
    /// set by LoadFiltersFromUrl and both helpers read allProducts.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Only the host name selects the market, so the same path on different domains shows
        // different workspaces.
        var host = Nav.ToAbsoluteUri(Nav.Uri).Host;
        market = await PublicResolver.ResolveAsync(host);

        // With no workspace id or with public inventory off, nothing is loaded, and
        // BuildRenderTree shows the not-found card, the disabled card or the empty state.
        if (market?.WorkspaceId is null || !market.PublicInventoryEnabled)
        {
            isLoading = false;
            return;
        }

        LoadFiltersFromUrl();

        // One context serves every query of this load and is disposed when the method returns.
        await using var db = await DbFactory.CreateDbContextAsync();

        // If any active product in the workspace is flagged to show online, only flagged products
        // are listed; if none is flagged, every active product is eligible. Example: 3 flagged out
        // of 40 active shows those 3, while 0 flagged makes all 40 eligible.
        var hasExplicitPublicProducts = await db.Products
            .AsNoTracking()
            .AnyAsync(x =>
                x.WorkspaceId == market.WorkspaceId.Value &&
                x.IsActive &&
                x.ShowOnline);

        var query = db.Products
            .AsNoTracking()
            .Where(x =>
                x.WorkspaceId == market.WorkspaceId.Value &&
                x.IsActive &&
                (x.ShowOnline || !hasExplicitPublicProducts));

        // Vendor and Location are requested with Include only in vendor market mode, the one mode
        // where the vendor and booth controls that read them are drawn.
        if (market.IsVendorMarketMode)
        {
            // Random order with Take(500) loads a new random sample whenever more than 500
            // products qualify, so the facets, price placeholders and totals describe that sample.
            // Later sorts reorder it; the random order survives only among ties.
            allProducts = await query
                .Include(x => x.Vendor)
                .Include(x => x.Location)
                .OrderBy(x => EF.Functions.Random())
                .Take(500)
                .ToListAsync();
        }
        else
        {
            allProducts = await query
                .OrderBy(x => EF.Functions.Random())
                .Take(500)
                .ToListAsync();
        }
        
        // Booth fallbacks run before ApplyFilters so that the booth filter, the search on booth
        // code and the booth column all see the filled-in locations.
        await ApplyVendorLocationFallbacksAsync(db);
        await LoadShopDiscountLabelsAsync(db);
        ApplyFilters(updateUrl: false);
        isLoading = false;
    }

    /// <summary>
    /// For vendor products loaded without a booth, borrows a booth from the vendor's location
    /// assignments active today and sets it on the in-memory product; no SaveChanges is called, and
    /// the entities come from a no-tracking query.
    /// </summary>
    private async Task ApplyVendorLocationFallbacksAsync(AppDbContext db)
    {
        if (market?.WorkspaceId is null || !market.IsVendorMarketMode || allProducts.Count == 0)
            return;

        // Only vendors owning at least one booth-less product are looked up, each id once.
        var vendorIds = allProducts
            .Where(x => x.VendorId.HasValue && !x.LocationId.HasValue)
            .Select(x => x.VendorId!.Value)
            .Distinct()
            .ToList();

        if (vendorIds.Count == 0)
            return;

        // 'today' is midnight UTC, so an assignment counts when it starts at or before that
        // midnight and ends at or after it. Example: one ending at 10:00 UTC today still counts,
        // while one starting at 09:00 UTC today does not yet.
        var today = DateTime.UtcNow.Date;

        // Sorted primary first, then latest start, so the first row per vendor is the booth
        // chosen. Example: a vendor with a primary assignment from last year and a non-primary one
        // from last week gets the primary one.
        var assignments = await db.VendorLocationAssignments
            .AsNoTracking()
            .Include(x => x.Location)
            .Where(x =>
                x.WorkspaceId == market.WorkspaceId.Value &&
                vendorIds.Contains(x.VendorId) &&
                x.StartUtc <= today &&
                (!x.EndUtc.HasValue || x.EndUtc.Value >= today) &&
                x.Location != null)
            .OrderByDescending(x => x.IsPrimary)
            .ThenByDescending(x => x.StartUtc)
            .ToListAsync();

        // GroupBy yields one group per vendor, so ToDictionary sees no duplicate keys, and First
        // takes the top row because grouping keeps the query's order within each group.
        var primaryLocationByVendorId = assignments
            .GroupBy(x => x.VendorId)
            .ToDictionary(
                x => x.Key,
                x => x.First().Location!);

        // Vendors with no current assignment are skipped, and their products stay without a booth.
        foreach (var product in allProducts.Where(x => x.VendorId.HasValue && !x.LocationId.HasValue))
        {
            if (!primaryLocationByVendorId.TryGetValue(product.VendorId!.Value, out var location))
                continue;

            product.LocationId = location.Id;
            product.Location = location;
        }
    }

    /// <summary>
    /// Builds the two badge label maps from promotions active now, scoped to this workspace and to
    /// the vendors of loaded products. Promotions with a ProductId feed the product map and count
    /// only when that product is loaded; the rest feed the vendor map. Both maps are reset first,
    /// so an early return leaves them empty.
    /// </summary>
    private async Task LoadShopDiscountLabelsAsync(AppDbContext db)
    {
        VendorDiscountLabels = new();
        ProductDiscountLabels = new();

        if (market?.WorkspaceId is null || allProducts.Count == 0)
            return;

        var vendorIds = allProducts
            .Where(x => x.VendorId.HasValue)
            .Select(x => x.VendorId!.Value)
            .Distinct()
            .ToList();

        // With no vendor among the loaded products no promotion can match, because the query
        // requires the promotion's vendor to be one of them; that covers product-specific
        // promotions too.
        if (vendorIds.Count == 0)
            return;

        var productIds = allProducts
            .Select(x => x.Id)
            .ToList();

        // Start and end bounds are inclusive, and a missing bound is treated as open, both checked
        // against the current UTC time.
        var now = DateTime.UtcNow;

        var discounts = await db.DiscountPromotions
            .AsNoTracking()
            .Where(x =>
                x.WorkspaceId == market.WorkspaceId.Value &&
                x.VendorId.HasValue &&
                vendorIds.Contains(x.VendorId.Value) &&
                x.IsActive &&
                (!x.StartsUtc.HasValue || x.StartsUtc.Value <= now) &&
                (!x.EndsUtc.HasValue || x.EndsUtc.Value >= now) &&
                (!x.ProductId.HasValue || productIds.Contains(x.ProductId.Value)))
            .ToListAsync();

        // When several promotions apply to one vendor, percent promotions are preferred over any
        // other type, then the largest value wins. Example: 10%, 20% and a fixed 15 give '20%
        // off'; with only fixed 5 and fixed 15 the label is '$15 off' in a US culture.
        VendorDiscountLabels = discounts
            .Where(x => !x.ProductId.HasValue)
            .GroupBy(x => x.VendorId!.Value)
            .ToDictionary(
                x => x.Key,
                x => FormatPublicDiscountLabel(x
                    .OrderByDescending(d => string.Equals(d.DiscountType, "percent", StringComparison.OrdinalIgnoreCase))
                    .ThenByDescending(d => d.Value)
                    .First()));

        // Product-level labels use the same selection rule, keyed by product id.
        ProductDiscountLabels = discounts
            .Where(x => x.ProductId.HasValue)
            .GroupBy(x => x.ProductId!.Value)
            .ToDictionary(
                x => x.Key,
                x => FormatPublicDiscountLabel(x
                    .OrderByDescending(d => string.Equals(d.DiscountType, "percent", StringComparison.OrdinalIgnoreCase))
                    .ThenByDescending(d => d.Value)
                    .First()));
    }

    /// <summary>
    /// Sort names are written to and read from the sort query parameter, so renaming a member
    /// changes links and makes existing ones fall back to Featured.
    /// </summary>
    private enum SortOption
    {
        Featured,
        NameAsc,
        PriceAsc,
        PriceDesc,
        Newest
    }

    /// <summary>
    /// Availability names travel in the availability parameter under the same rule; Any is the
    /// default that is left out of the URL.
    /// </summary>
    private enum AvailabilityOption
    {
        Any,
        Available,
        Limited
    }

    /// <summary>
    /// The view mode is held only in memory and is never written to the URL.
    /// </summary>
    private enum ProductViewMode
    {
        Cards,
        Table
    }

    /// <summary>
    /// One facet entry: Id is the option value the select sends back, Name the label, and Count the
    /// number of loaded products in the group. For categories and subcategories Id and Name hold
    /// the same text.
    /// </summary>
    private sealed record FilterOption(string Id, string Name, int Count);

    /// <summary>
    /// Attribute subclass that supplies the interactive server render mode; it is applied to
    /// PublicShop through the class-level attribute.
    /// </summary>
    private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }

    /// <summary>
    /// Inline stylesheet emitted at the end of every render. It holds the rule that hides
    /// .pm-filter-card until the 'open' class is added, the colours for the available and limited
    /// states, and breakpoints at 980px and 760px that narrow the filter grid to two columns and
    /// then one.
    /// </summary>
    private const string ShopStyles = """
        <style>
            .pm-product-card {
                overflow: hidden;
            }

            .pm-product-image-wrap {
                width: 100%;
                aspect-ratio: 4 / 3;
                border-radius: 18px;
                overflow: hidden;
                margin-bottom: 1rem;
                background: rgba(15, 23, 42, .06);
                border: 1px solid rgba(148, 163, 184, .28);
                position: relative;
            }

            .pm-product-image {
                width: 100%;
                height: 100%;
                display: block;
                object-fit: cover;
            }

            .pm-product-image-empty {
                height: 100%;
                display: grid;
                place-items: center;
                text-align: center;
                color: rgba(100, 116, 139, .95);
                font-weight: 800;
                gap: .35rem;
            }

            .pm-product-image-empty i {
                font-size: 2rem;
                opacity: .75;
            }

            .pm-product-image-empty span {
                font-size: .85rem;
            }

            .pm-product-sale-badge {
                position: absolute;
                top: .7rem;
                left: .7rem;
                z-index: 2;
                display: inline-flex;
                align-items: center;
                gap: .38rem;
                border-radius: 999px;
                padding: .45rem .65rem;
                border: 1px solid rgba(255,255,255,.72);
                background: #be123c;
                color: #fff;
                font-size: .78rem;
                font-weight: 950;
                line-height: 1;
            }

            .pm-table-sale-badge {
                display: inline-flex;
                align-items: center;
                gap: .3rem;
                margin-left: .45rem;
                border-radius: 999px;
                padding: .25rem .5rem;
                background: #fff1f2;
                color: #be123c;
                border: 1px solid rgba(190,18,60,.20);
                font-size: .74rem;
                font-weight: 950;
                vertical-align: middle;
                white-space: nowrap;
            }

            .pm-filter-toggle-btn {
                display: inline-flex;
                width: fit-content;
                min-height: 40px;
                margin-bottom: .75rem;
                border: 1px solid rgba(148, 163, 184, .34);
                border-radius: 999px;
                background: rgba(255, 255, 255, .9);
                color: #1e293b;
                padding: .58rem .9rem;
                font-weight: 950;
                align-items: center;
                justify-content: center;
                gap: .45rem;
                box-shadow: 0 8px 22px rgba(15, 23, 42, .05);
                transition: background .15s ease, border-color .15s ease, color .15s ease, box-shadow .15s ease;
            }

            .pm-filter-toggle-btn:hover {
                border-color: rgba(37, 99, 235, .28);
                background: rgba(37, 99, 235, .06);
                color: #1d4ed8;
                box-shadow: 0 10px 26px rgba(37, 99, 235, .08);
            }

            .pm-filter-toggle-btn span {
                display: inline-flex;
                min-width: 1.35rem;
                height: 1.35rem;
                align-items: center;
                justify-content: center;
                border-radius: 999px;
                background: rgba(37, 99, 235, .1);
                color: #1d4ed8;
                font-size: .76rem;
            }

            .pm-filter-collapsed-summary {
                display: flex;
                align-items: center;
                justify-content: space-between;
                gap: 1rem;
                margin-bottom: 1rem;
                padding: 1rem;
                border-radius: 20px;
                border: 1px solid rgba(148, 163, 184, .26);
                background: rgba(255, 255, 255, .78);
                box-shadow: 0 14px 34px rgba(15, 23, 42, .05);
            }

            .pm-filter-collapsed-summary strong,
            .pm-filter-collapsed-summary span {
                display: block;
            }

            .pm-filter-collapsed-summary strong {
                color: #0f172a;
                font-size: .98rem;
                font-weight: 950;
            }

            .pm-filter-collapsed-summary span {
                margin-top: .15rem;
                color: #475569;
                font-size: .9rem;
                font-weight: 750;
            }

            .pm-filter-collapsed-open {
                flex: 0 0 auto;
                min-height: 40px;
                border-radius: 999px;
                border: 1px solid rgba(37, 99, 235, .22);
                background: rgba(37, 99, 235, .08);
                color: #1d4ed8;
                padding: .6rem .95rem;
                font-size: .86rem;
                font-weight: 950;
            }

            .pm-filter-collapsed-open:hover {
                background: rgba(37, 99, 235, .14);
            }

            .pm-filter-card {
                display: none;
                margin-bottom: 1rem;
                padding: 1rem;
                border-radius: 22px;
                border: 1px solid rgba(148, 163, 184, .28);
                background: rgba(255, 255, 255, .82);
                box-shadow: 0 16px 40px rgba(15, 23, 42, .06);
            }

            .pm-filter-card.open {
                display: block;
            }

            .pm-filter-head {
                display: flex;
                justify-content: space-between;
                gap: 1rem;
                margin-bottom: .9rem;
            }

            .pm-filter-title {
                color: #0f172a;
                font-weight: 950;
                font-size: 1.05rem;
            }

            .pm-filter-subtitle {
                color: rgba(100, 116, 139, .95);
                font-weight: 700;
                font-size: .9rem;
                margin-top: .15rem;
            }

            .pm-filter-close {
                display: inline-flex;
                width: 2.35rem;
                height: 2.35rem;
                border-radius: 999px;
                border: 1px solid rgba(148, 163, 184, .32);
                background: #fff;
                color: #0f172a;
                align-items: center;
                justify-content: center;
            }

            .pm-filter-grid {
                display: grid;
                grid-template-columns: repeat(4, minmax(0, 1fr));
                gap: .85rem;
                align-items: end;
            }

            .pm-filter-wide {
                grid-column: span 2;
            }

            .pm-filter-label {
                display: block;
                margin-bottom: .35rem;
                color: rgba(51, 65, 85, .9);
                font-size: .78rem;
                font-weight: 950;
                text-transform: uppercase;
                letter-spacing: .06em;
            }

            .pm-filter-select,
            .pm-filter-input {
                width: 100%;
                min-height: 44px;
                border-radius: 999px;
                border: 1px solid rgba(148, 163, 184, .38);
                background: #fff;
                color: #0f172a;
                padding: .7rem .95rem;
                font-weight: 850;
                outline: none;
            }

            .pm-filter-select:focus,
            .pm-filter-input:focus {
                border-color: rgba(37, 99, 235, .55);
                box-shadow: 0 0 0 .2rem rgba(37, 99, 235, .12);
            }

            .pm-search-wrap {
                position: relative;
            }

            .pm-search-wrap > i {
                position: absolute;
                left: .95rem;
                top: 50%;
                transform: translateY(-50%);
                color: rgba(100, 116, 139, .9);
            }

            .pm-search-wrap .pm-filter-input {
                padding-left: 2.45rem;
                padding-right: 2.45rem;
            }

            .pm-search-clear {
                position: absolute;
                right: .4rem;
                top: 50%;
                transform: translateY(-50%);
                width: 2rem;
                height: 2rem;
                border-radius: 999px;
                border: 0;
                background: rgba(15, 23, 42, .06);
                color: #0f172a;
                display: inline-flex;
                align-items: center;
                justify-content: center;
            }

            .pm-filter-actions {
                display: flex;
                justify-content: flex-end;
                align-items: end;
            }

                .pm-filter-actions .pm-view-btn {
                    margin-left: auto;
                }

            .pm-active-filters {
                display: flex;
                flex-wrap: wrap;
                gap: .45rem;
                margin-bottom: 1rem;
            }

            .pm-active-filters button {
                border: 1px solid rgba(148, 163, 184, .32);
                background: rgba(15, 23, 42, .04);
                color: #0f172a;
                border-radius: 999px;
                padding: .42rem .7rem;
                font-weight: 850;
                display: inline-flex;
                align-items: center;
                gap: .35rem;
            }

            .pm-filter-summary {
                margin-left: .4rem;
                color: rgba(100, 116, 139, .8);
                font-weight: 750;
            }

            .pm-view-toolbar {
                display: flex;
                justify-content: space-between;
                align-items: center;
                gap: 1rem;
                margin-bottom: 1rem;
            }

            .pm-view-count {
                color: rgba(100, 116, 139, .95);
                font-weight: 800;
            }

            .pm-view-toggle {
                display: inline-flex;
                gap: .35rem;
                padding: .35rem;
                border-radius: 999px;
                border: 1px solid rgba(148, 163, 184, .28);
                background: rgba(15, 23, 42, .04);
            }

            .pm-view-btn {
                border: 0;
                border-radius: 999px;
                padding: .55rem .85rem;
                background: transparent;
                color: rgba(51, 65, 85, .9);
                font-weight: 900;
                display: inline-flex;
                align-items: center;
                gap: .4rem;
            }

            .pm-view-btn.active {
                background: #0f172a;
                color: #ffffff;
            }

            .pm-view-btn:disabled {
                opacity: .45;
                cursor: not-allowed;
            }

            .pm-product-card-top {
                display: flex;
                align-items: center;
                justify-content: space-between;
                gap: .65rem;
                margin-bottom: .55rem;
            }

            .pm-product-desc {
                color: rgba(100, 116, 139, .95);
                font-size: .9rem;
                font-weight: 650;
                line-height: 1.45;
                margin: .35rem 0 .75rem;
                display: -webkit-box;
                -webkit-line-clamp: 2;
                -webkit-box-orient: vertical;
                overflow: hidden;
            }

            .pm-product-meta {
                display: flex;
                flex-wrap: wrap;
                gap: .4rem;
                margin-top: .75rem;
            }

            .pm-product-meta span {
                display: inline-flex;
                align-items: center;
                border-radius: 999px;
                padding: .32rem .6rem;
                border: 1px solid rgba(148, 163, 184, .28);
                background: rgba(15, 23, 42, .035);
                color: rgba(51, 65, 85, .92);
                font-size: .78rem;
                font-weight: 850;
            }

            .pm-availability {
                display: inline-flex;
                align-items: center;
                white-space: nowrap;
                border-radius: 999px;
                padding: .32rem .58rem;
                font-size: .75rem;
                font-weight: 950;
                border: 1px solid transparent;
            }

            .pm-availability.available {
                color: #166534;
                background: rgba(34, 197, 94, .12);
                border-color: rgba(34, 197, 94, .24);
            }

            .pm-availability.limited {
                color: #92400e;
                background: rgba(245, 158, 11, .13);
                border-color: rgba(245, 158, 11, .25);
            }

            .pm-booth-pill {
                display: inline-flex;
                align-items: center;
                gap: .35rem;
                margin-top: .8rem;
                border-radius: 999px;
                padding: .4rem .65rem;
                background: rgba(37, 99, 235, .08);
                color: #1d4ed8;
                font-weight: 900;
                font-size: .82rem;
            }

            .pm-empty-filter-card {
                text-align: center;
                padding: 2.25rem;
            }

            .pm-empty-icon {
                width: 3.25rem;
                height: 3.25rem;
                margin: 0 auto 1rem;
                border-radius: 999px;
                display: grid;
                place-items: center;
                background: rgba(15, 23, 42, .06);
                color: #0f172a;
                font-size: 1.35rem;
            }

            .pm-empty-clear-btn {
                margin-top: 1rem;
                border: 0;
                border-radius: 999px;
                padding: .75rem 1rem;
                background: #0f172a;
                color: #fff;
                font-weight: 950;
            }

            .pm-product-table-card {
                padding: 0;
                overflow: hidden;
            }

            .pm-product-table-wrap {
                width: 100%;
                overflow-x: auto;
            }

            .pm-product-table {
                width: 100%;
                border-collapse: collapse;
                min-width: 980px;
            }

            .pm-product-table th,
            .pm-product-table td {
                padding: 1rem;
                border-bottom: 1px solid rgba(148, 163, 184, .22);
                vertical-align: middle;
            }

            .pm-product-table th {
                color: rgba(100, 116, 139, .95);
                font-size: .78rem;
                font-weight: 950;
                text-transform: uppercase;
                letter-spacing: .06em;
                background: rgba(15, 23, 42, .035);
            }

            .pm-product-table tbody tr:last-child td {
                border-bottom: 0;
            }

            .pm-table-product {
                display: flex;
                align-items: center;
                gap: .85rem;
                min-width: 0;
            }

            .pm-table-thumb {
                width: 54px;
                height: 54px;
                border-radius: 14px;
                object-fit: cover;
                border: 1px solid rgba(148, 163, 184, .28);
                background: rgba(15, 23, 42, .04);
                flex: 0 0 auto;
            }

            .pm-table-thumb-empty {
                display: flex;
                align-items: center;
                justify-content: center;
                color: rgba(100, 116, 139, .85);
            }

            .pm-table-product-name {
                font-weight: 950;
                color: #0f172a;
                line-height: 1.2;
            }

            .pm-table-product-desc {
                color: rgba(100, 116, 139, .95);
                font-size: .85rem;
                font-weight: 650;
                line-height: 1.35;
                margin-top: .2rem;
                max-width: 54ch;
                display: -webkit-box;
                -webkit-line-clamp: 2;
                -webkit-box-orient: vertical;
                overflow: hidden;
            }

            .pm-pager {
                display: flex;
                justify-content: space-between;
                align-items: center;
                gap: 1rem;
                margin-top: 1.25rem;
            }

            .pm-pager-info {
                color: rgba(100, 116, 139, .95);
                font-weight: 850;
            }

            .pm-pager-actions {
                display: flex;
                gap: .5rem;
            }

            .pm-product-link {
                display: block;
                color: inherit;
                text-decoration: none;
            }

            .pm-product-link:hover {
                color: inherit;
                text-decoration: none;
            }

            .pm-table-product-link {
                color: #0f172a;
                text-decoration: none;
            }

            .pm-table-product-link:hover {
                color: #1d4ed8;
                text-decoration: underline;
            }

            @media (max-width: 980px) {
                .pm-filter-grid {
                    grid-template-columns: repeat(2, minmax(0, 1fr));
                }

                .pm-filter-wide {
                    grid-column: span 2;
                }
            }

            @media (max-width: 760px) {
                .pm-filter-toggle-btn {
                    width: 100%;
                    margin-bottom: 1rem;
                    padding: .75rem 1rem;
                }

                .pm-filter-head {
                    align-items: flex-start;
                }

                .pm-filter-collapsed-summary {
                    align-items: stretch;
                    flex-direction: column;
                }

                .pm-filter-collapsed-open {
                    width: fit-content;
                }

                .pm-filter-grid {
                    grid-template-columns: 1fr;
                }

                .pm-filter-wide {
                    grid-column: span 1;
                }

                .pm-filter-actions {
                    justify-content: stretch;
                }

                .pm-filter-actions .pm-view-btn {
                    width: 100%;
                    justify-content: center;
                }

                .pm-view-toolbar {
                    align-items: stretch;
                    flex-direction: column;
                }

                .pm-view-toggle {
                    width: 100%;
                    justify-content: center;
                }

                .pm-view-toggle .pm-view-btn {
                    flex: 1;
                    justify-content: center;
                }

                .pm-pager {
                    align-items: stretch;
                    flex-direction: column;
                }

                .pm-pager-actions {
                    width: 100%;
                }

                .pm-pager-actions .pm-view-btn {
                    flex: 1;
                    justify-content: center;
                }

                .pm-product-card-top {
                    align-items: flex-start;
                    flex-direction: column;
                }
            }

            .pm-simple-check {
                display: flex;
                align-items: center;
                gap: .55rem;
                min-height: 44px;
                font-weight: 850;
                color: #0f172a;
                cursor: pointer;
            }

                .pm-simple-check input {
                    width: 18px;
                    height: 18px;
                    accent-color: #2563eb;
                    margin: 0;
                }

                .pm-simple-check span {
                    line-height: 1.2;
                }

            .pm-filter-actions-full {
                grid-column: 1 / -1;
                display: flex;
                justify-content: flex-end;
                align-items: center;
                padding-top: .25rem;
            }

            .pm-clear-filters-btn {
                margin-left: auto;
            }

            @media (max-width: 760px) {
                .pm-filter-actions-full {
                    grid-column: auto;
                    justify-content: stretch;
                }

                .pm-clear-filters-btn {
                    width: 100%;
                    justify-content: center;
                    margin-left: 0;
                }
            }
        </style>
        """;
}
