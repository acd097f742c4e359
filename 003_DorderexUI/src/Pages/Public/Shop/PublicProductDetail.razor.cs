/*
 * Renders a public shop page for one product of a workspace, where the workspace is picked by the
 * request's host name. The page carries social-sharing meta tags, a video embed, vendor and booth
 * details, and optional add-to-cart controls. OnInitializedAsync resolves the workspace, loads the
 * product by numeric id or by name slug, borrows a booth location from a vendor assignment when
 * the product has none, picks a discount label and reads the two checkout switches;
 * BuildRenderTree then draws only from those fields. The cart lives in browser localStorage under
 * a per-workspace key, read and written through JS interop as a JSON list of CartStorageItem, and
 * the render tree is built by hand with fixed sequence numbers at each call site.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Dorderex.App.Services;
using Dorderex.Data;
using Dorderex.UI.Layout.Public;
using Dorderex.UI.Services;
using System.Globalization;
using System.Text.Json;

namespace Dorderex.UI.Pages.Public.Shop
{
    /// <summary>
    /// Routable interactive-server component with two routes. The int-constrained route takes a
    /// purely numeric segment as ProductId, and any other segment falls through to the slug route
    /// as ProductSlug, so a request sets only one of the two parameters.
    /// </summary>
    [Layout(typeof(PublicMarketLayout))]
    [Route("/shop/product/{ProductId:int}")]
    [Route("/shop/product/{ProductSlug}")]
    [RenderModeInteractiveServer]
    public class PublicProductDetail : ComponentBase
    {
        /// <summary>
        /// Set only by the numeric route. A value above zero takes priority over ProductSlug, both
        /// when loading and in CurrentProductPath.
        /// </summary>
        [Parameter] public int ProductId { get; set; }

        /// <summary>
        /// Set only by the slug route. It is trimmed and matched, ignoring case, against slugs
        /// built from the names of visible products.
        /// </summary>
        [Parameter] public string? ProductSlug { get; set; }

        [Inject] private NavigationManager Nav { get; set; } = default!;
        [Inject] private IJSRuntime JS { get; set; } = default!;

        /// <summary>
        /// Workspace resolved from the host. It stays null when none is found, and the render tree
        /// then shows "Market not found".
        /// </summary>
        private PublicWorkspaceContext? market;
        /// <summary>
        /// Loaded without tracking. ApplyVendorLocationFallbackAsync may overwrite its Location
        /// fields in memory, and nothing here saves them back.
        /// </summary>
        private Dorderex.Data.Entities.Product? product;
        /// <summary>
        /// True until OnInitializedAsync finishes or returns early, so the first render shows only
        /// the loading card, plus the title, head tags and styles.
        /// </summary>
        private bool isLoading = true;
        /// <summary>
        /// Site-wide setting. Together with WorkspaceCheckoutReady it gates both the cart controls
        /// in the render tree and the guard at the top of AddToCart.
        /// </summary>
        private bool PublicCheckoutEnabled;
        /// <summary>
        /// True only when the workspace row has online checkout on, Stripe charges and payouts
        /// enabled, and a non-blank connected account id. It is false when the row is missing.
        /// </summary>
        private bool WorkspaceCheckoutReady;
        /// <summary>
        /// Bound to the quantity input and only clamped to 1–99 when AddToCart runs, so a typed 150
        /// stays in the field until a click turns it into 99.
        /// </summary>
        private int CartQuantity = 1;
        /// <summary>
        /// Set after an add and not cleared anywhere in this component, so the note stays for the
        /// rest of the component's life.
        /// </summary>
        private string? CartMessage;
        /// <summary>
        /// Null when no active promotion applies. The sale badge is drawn only when this is
        /// non-blank.
        /// </summary>
        private string? DiscountLabel;

        [Inject]
        private SystemSettingsService Settings { get; set; } = default!;

        /// <summary>
        /// Absolute canonical link used by the canonical tag, og:url and every share link. Once a
        /// product is loaded it comes from PublicProductUrl.Build, so a product reached by id and
        /// the same product reached by slug share one link; before loading, or when nothing was
        /// found, it falls back to the path that was requested.
        /// </summary>
        private string ProductUrl
        {
            get
            {
                return Nav.ToAbsoluteUri(
                    product is null
                        ? CurrentProductPath
                        : PublicProductUrl.Build(product))
                    .ToString();
            }
        }

        private string CurrentProductPath
        {
            get
            {
                // Rebuilds the requested route from whichever parameter is set. With neither set,
                // it yields "/shop/product/" followed by an empty slug.
                if (ProductId > 0)
                    return $"/shop/product/{ProductId}";

                return $"/shop/product/{ProductSlug}";
            }
        }

        [Inject]
        private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;

        [Inject]
        private PublicWorkspaceResolver PublicResolver { get; set; } = default!;

        /// <summary>
        /// Drives the short-lived "Link copied" note; CopyShareLink raises it for 2.2 seconds.
        /// </summary>
        private bool _shareCopied;

        /// <summary>
        /// Title for og:title and twitter:title. For a product "Honey" in a workspace publicly
        /// named "Green Street" it gives "Honey | Green Street"; without a product it reads as the
        /// public name followed by "Product".
        /// </summary>
        private string SocialTitle =>
            product is not null
                ? $"{product.Name} | {market?.PublicName ?? "Dorderex"}"
                : $"{market?.PublicName ?? "Dorderex"} Product";

        private string SocialDescription => BuildSocialDescription();

        /// <summary>
        /// Resolved to an absolute URL because sharing tags need one. It is null when the product
        /// has no image, which drops all image meta tags.
        /// </summary>
        private string? SocialImageUrl => BuildAbsoluteUrl(product?.ImageUrl);

        private string SocialImageAlt => product?.Name ?? "Product image";

        /// <summary>
        /// Picks the large-image card only when an absolute image URL exists, and the plain summary
        /// card otherwise.
        /// </summary>
        private string TwitterCardType =>
            string.IsNullOrWhiteSpace(SocialImageUrl)
                ? "summary"
                : "summary_large_image";

        /// <summary>
        /// Share links carry ProductUrl encoded with Uri.EscapeDataString, so its own slashes,
        /// colons and query characters travel as a single query value.
        /// </summary>
        private string FacebookShareUrl =>
            "https://www.facebook.com/sharer/sharer.php?u="
            + Uri.EscapeDataString(ProductUrl);

        /// <summary>
        /// The X intent link also passes the product name as prefilled text, with "Product" as the
        /// fallback.
        /// </summary>
        private string XShareUrl =>
            "https://twitter.com/intent/tweet?url="
            + Uri.EscapeDataString(ProductUrl)
            + "&text="
            + Uri.EscapeDataString(product?.Name ?? "Product");

        /// <summary>
        /// Copies ProductUrl to the clipboard through the browser's navigator.clipboard.writeText,
        /// shows the copied note, waits 2.2 seconds, then hides it again.
        /// </summary>
        private async Task CopyShareLink()
        {
            _shareCopied = false;

            await JS.InvokeVoidAsync(
                "navigator.clipboard.writeText",
                ProductUrl);

            _shareCopied = true;
            // Blazor's automatic re-render after the first await has already happened with the
            // flag still false. Without this call the note would only be drawn when the whole
            // handler finishes, delay included, by which time the flag is false again.
            StateHasChanged();

            // Fixed display time of 2200 ms for the note.
            await Task.Delay(2200);

            _shareCopied = false;

            // The final render goes through InvokeAsync so that, after the delay's continuation,
            // it runs on the component's dispatcher.
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Recomputed on every read from the product's YouTubeUrl field, which may hold a YouTube
        /// or a Vimeo link.
        /// </summary>
        private string? ProductVideoEmbedUrl =>
            GetProductVideoEmbedUrl(product?.YouTubeUrl);



        /// <summary>
        /// Loads everything the page draws in one pass, using one DbContext from the factory that
        /// is disposed at the end. Order matters: the product must be loaded before the location
        /// fallback and the discount lookup, which both return early on a null product, and
        /// isLoading is cleared last so the product section never renders half-filled.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Only the host part of the current absolute URL goes to the resolver, so port, path
            // and query play no part in choosing the workspace.
            market = await PublicResolver.ResolveAsync(Nav.ToAbsoluteUri(Nav.Uri).Host);

            // With no workspace, or with public inventory switched off, the page stops here and
            // product stays null. The render tree then picks the matching message from market and
            // its flag.
            if (market?.WorkspaceId is null || !market.PublicInventoryEnabled)
            {
                isLoading = false;
                return;
            }

            await using var db = await DbFactory.CreateDbContextAsync();

            // Decides this workspace's visibility rule. If any active product is marked
            // ShowOnline, only ShowOnline products are public; if none is, every active product is
            // public. For example, with 10 active products and none flagged, all 10 show, but
            // flagging one hides the other 9.
            var hasExplicitPublicProducts = await db.Products
                .AsNoTracking()
                .AnyAsync(x =>
                    x.WorkspaceId == market.WorkspaceId.Value &&
                    x.IsActive &&
                    x.ShowOnline);

            // Numeric route: one query with Vendor and Location included. It is scoped to the
            // workspace, so an id that belongs to another workspace yields null.
            if (ProductId > 0)
            {
                product = await db.Products
                    .AsNoTracking()
                    .Include(x => x.Vendor)
                    .Include(x => x.Location)
                    .FirstOrDefaultAsync(x =>
                        x.Id == ProductId &&
                        x.WorkspaceId == market.WorkspaceId.Value &&
                        x.IsActive &&
                        (x.ShowOnline || !hasExplicitPublicProducts));
            }
            else if (!string.IsNullOrWhiteSpace(ProductSlug))
            {
                // Slug route: fetches only the id and name of every visible product, ordered by
                // id. The slug of each name is then built in memory with
                // PublicProductUrl.BuildSlug.
                var products = await db.Products
                    .AsNoTracking()
                    .Where(x =>
                        x.WorkspaceId == market.WorkspaceId.Value &&
                        x.IsActive &&
                        (x.ShowOnline || !hasExplicitPublicProducts))
                    .OrderBy(x => x.Id)
                    .Select(x => new ProductSlugCandidate(x.Id, x.Name))
                    .ToListAsync();

                // The first match wins, so when two visible names produce the same slug, the one
                // with the lower id is shown.
                var match = products.FirstOrDefault(x =>
                    string.Equals(
                        PublicProductUrl.BuildSlug(x.Name),
                        ProductSlug.Trim(),
                        StringComparison.OrdinalIgnoreCase));

                if (match is not null)
                {
                    // Reloads the matched row with Vendor and Location, repeating the same
                    // workspace, active and visibility filters.
                    product = await db.Products
                        .AsNoTracking()
                        .Include(x => x.Vendor)
                        .Include(x => x.Location)
                        .FirstOrDefaultAsync(x =>
                            x.Id == match.Id &&
                            x.WorkspaceId == market.WorkspaceId.Value &&
                            x.IsActive &&
                            (x.ShowOnline || !hasExplicitPublicProducts));
                }
            }

            // Runs even when no product was found; the helper returns at once in that case.
            await ApplyVendorLocationFallbackAsync(db);

            await LoadDiscountLabelAsync(db);

            // Site-wide switch from the settings service, combined with the workspace check below
            // to decide whether checkout is offered.
            PublicCheckoutEnabled =
                await Settings.IsPublicProductCheckoutEnabledAsync();

            // Projects the readiness check into a single boolean inside the query.
            // FirstOrDefaultAsync gives false when the workspace row does not exist.
            WorkspaceCheckoutReady = await db.Workspaces
                .AsNoTracking()
                .Where(x => x.Id == market.WorkspaceId.Value)
                .Select(x =>
                    x.OnlineCheckoutEnabled &&
                    x.StripeChargesEnabled &&
                    x.StripePayoutsEnabled &&
                    !string.IsNullOrWhiteSpace(x.StripeConnectedAccountId))
                .FirstOrDefaultAsync();

            // Set last, after every field the page draws has been filled.
            isLoading = false;
        }

        /// <summary>
        /// Light projection used for slug matching, so a full product row with includes is fetched
        /// only for the one match.
        /// </summary>
        private sealed record ProductSlugCandidate(int Id, string Name);

        /// <summary>
        /// In vendor-market mode, gives a product with no booth of its own the booth of its
        /// vendor's current assignment. It returns without changes outside vendor-market mode, when
        /// the product is null, when it already has a Location or LocationId, or when it has no
        /// vendor.
        /// </summary>
        private async Task ApplyVendorLocationFallbackAsync(AppDbContext db)
        {
            if (market?.WorkspaceId is null ||
                !market.IsVendorMarketMode ||
                product is null ||
                product.Location is not null ||
                product.LocationId is not null ||
                product.VendorId is null)
            {
                return;
            }

            // Date part only, that is, today at 00:00 UTC; StartUtc and EndUtc are compared
            // against that instant.
            var todayUtc = DateTime.UtcNow.Date;

            // Picks among assignments that are active today and have a location: primary ones
            // first, then the most recent start. For example, a non-primary assignment from last
            // week and a primary one from last month yield the primary one.
            var assignment = await db.VendorLocationAssignments
                .AsNoTracking()
                .Include(x => x.Location)
                .Where(x =>
                    x.WorkspaceId == market.WorkspaceId.Value &&
                    x.VendorId == product.VendorId.Value &&
                    x.StartUtc <= todayUtc &&
                    (x.EndUtc == null || x.EndUtc.Value >= todayUtc) &&
                    x.Location != null)
                .OrderByDescending(x => x.IsPrimary)
                .ThenByDescending(x => x.StartUtc)
                .FirstOrDefaultAsync();

            // When no assignment matches, the product keeps no booth, and the booth lines are not
            // drawn.
            if (assignment?.Location is null)
                return;

            // Both the id and the navigation are set, so later checks on either field agree.
            product.LocationId = assignment.LocationId;
            product.Location = assignment.Location;
        }

        /// <summary>
        /// Target of the "Sold by" pill: the vendor's public profile when it has a public slug, and
        /// the shop listing otherwise.
        /// </summary>
        private string ProductVendorProfileHref
        {
            get
            {
                if (product?.Vendor is null ||
                    string.IsNullOrWhiteSpace(product.Vendor.PublicSlug))
                {
                    return "/shop";
                }

                return $"/vendors/{product.Vendor.PublicSlug}";
            }
        }

        /// <summary>
        /// Finds the single best active promotion for this product's vendor and turns it into a
        /// badge label. Products without a vendor get no label.
        /// </summary>
        private async Task LoadDiscountLabelAsync(AppDbContext db)
        {
            // Reset first, so a run that finds nothing leaves no stale label.
            DiscountLabel = null;

            if (market?.WorkspaceId is null || product?.VendorId is null)
                return;

            // Uses the full timestamp, unlike the date-only check in the location fallback. A null
            // start or end counts as open-ended.
            var nowUtc = DateTime.UtcNow;

            // The database filter keeps active promotions for this vendor that are inside their
            // window and either target this product or target no product, meaning vendor-wide.
            // Ranking happens in memory after ToListAsync: product-specific before vendor-wide,
            // then percent before other types, then the larger Value. For example, a vendor-wide
            // 20 percent and a product-specific fixed 5 give the product-specific fixed one.
            var discount = (await db.DiscountPromotions
                .AsNoTracking()
                .Where(x => x.WorkspaceId == market.WorkspaceId.Value
                         && x.VendorId == product.VendorId.Value
                         && x.IsActive
                         && (x.StartsUtc == null || x.StartsUtc <= nowUtc)
                         && (x.EndsUtc == null || x.EndsUtc >= nowUtc)
                         && (x.ProductId == null || x.ProductId == product.Id))
                .ToListAsync())
                .OrderByDescending(x => x.ProductId == product.Id)
                .ThenByDescending(x => string.Equals(x.DiscountType, "percent", StringComparison.OrdinalIgnoreCase))
                .ThenByDescending(x => x.Value)
                .FirstOrDefault();

            if (discount is not null)
                DiscountLabel = FormatPublicDiscountLabel(discount);
        }

        /// <summary>
        /// Only a type of "fixed" (trimmed, any case) is shown as currency; every other type, null
        /// included, is shown as a percent. Currency uses the current culture with no decimals. The
        /// percent keeps at most one decimal, so 12.5 gives "12.5% off" and 10 gives "10% off".
        /// </summary>
        private static string FormatPublicDiscountLabel(Dorderex.Data.Entities.DiscountPromotion discount)
        {
            return (discount.DiscountType ?? "").Trim().ToLowerInvariant() == "fixed"
                ? $"{discount.Value:C0} off"
                : $"{discount.Value:0.#}% off";
        }

        /// <summary>
        /// Merges the chosen quantity into the workspace's browser cart. It does nothing unless a
        /// workspace and a product are loaded and both checkout switches are on, the same
        /// conditions under which the buttons are drawn.
        /// </summary>
        private async Task AddToCart()
        {
            if (market?.WorkspaceId is null ||
                product is null ||
                !PublicCheckoutEnabled ||
                !WorkspaceCheckoutReady)
            {
                return;
            }

            // Writes the clamped value back to the field, so the input shows the adjusted number
            // on the next render; for example, 0 becomes 1.
            CartQuantity = Math.Clamp(CartQuantity, 1, 99);

            var key = GetCartStorageKey(market.WorkspaceId.Value);

            // The whole cart is one JSON array stored under a single localStorage key per
            // workspace, so carts from different workspaces never mix.
            var json = await JS.InvokeAsync<string?>("localStorage.getItem", key);

            // Missing or blank storage, or a stored JSON null, starts an empty list.
            var cart = string.IsNullOrWhiteSpace(json)
                ? new List<CartStorageItem>()
                : JsonSerializer.Deserialize<List<CartStorageItem>>(json) ?? new List<CartStorageItem>();

            // At most one line per product id is kept; adding the same product again raises its
            // quantity instead of adding a line.
            var existing = cart.FirstOrDefault(x => x.ProductId == product.Id);

            if (existing is null)
            {
                // A new line takes a snapshot of name, price and image at add time. Later adds of
                // the same product change only the quantity, so the stored price stays the one
                // from the first add.
                cart.Add(new CartStorageItem(
                    product.Id,
                    product.Name,
                    product.Price,
                    product.ImageUrl,
                    CartQuantity));
            }
            else
            {
                // The sum is clamped as well: 95 already in the cart plus 10 gives 99.
                existing.Quantity = Math.Clamp(existing.Quantity + CartQuantity, 1, 99);
            }

            // Serialized with default options, so property names are written exactly as declared
            // on CartStorageItem.
            await JS.InvokeVoidAsync(
                "localStorage.setItem",
                key,
                JsonSerializer.Serialize(cart));

            // Tells page script that the cart changed. It is called after the write, so listeners
            // see the new contents.
            await NotifyCartChangedAsync();

            CartMessage = "Added to cart.";
        }

        /// <summary>
        /// Adds to the cart, then sends the browser to the cart page.
        /// </summary>
        private async Task BuyNow()
        {
            await AddToCart();
            Nav.NavigateTo("/shop/cart");
        }

        /// <summary>
        /// One key per workspace. The "N" format writes the Guid as 32 hex digits without hyphens.
        /// </summary>
        private static string GetCartStorageKey(Guid workspaceId)
        {
            return $"dorderex_public_cart_{workspaceId:N}";
        }

        /// <summary>
        /// Calls the page's cart notification function and ignores any failure, so an error there
        /// does not surface after the cart has already been saved.
        /// </summary>
        private async Task NotifyCartChangedAsync()
        {
            try
            {
                await JS.InvokeVoidAsync("DorderexPublicCart.notify");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Turns a YouTube or Vimeo page link into an iframe-ready embed URL. It returns null when
        /// the link is blank, is not an absolute http or https URL, or no id can be found.
        /// </summary>
        private static string? GetProductVideoEmbedUrl(string? url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return null;

            url = url.Trim();

            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
                return null;

            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                return null;

            // A substring test on the whole trimmed string, so links that already point to an
            // embed path pass through unchanged, query string included.
            if (url.Contains("youtube.com/embed/", StringComparison.OrdinalIgnoreCase))
                return url;

            if (url.Contains("player.vimeo.com/video/", StringComparison.OrdinalIgnoreCase))
                return url;

            string? videoId = null;

            if (uri.Host.Contains("youtu.be", StringComparison.OrdinalIgnoreCase))
            {
                videoId = uri.AbsolutePath.Trim('/');
            }
            else if (uri.Host.Contains("youtube.com", StringComparison.OrdinalIgnoreCase))
            {
                var query = QueryHelpers.ParseQuery(uri.Query);

                if (query.TryGetValue("v", out var watchId))
                    videoId = watchId.ToString();

                // Shorts have no v value, so the last path segment is used; "/shorts/abc123" gives
                // "abc123".
                if (string.IsNullOrWhiteSpace(videoId) &&
                    uri.AbsolutePath.Contains("/shorts/", StringComparison.OrdinalIgnoreCase))
                {
                    videoId = uri.AbsolutePath
                        .Split('/', StringSplitOptions.RemoveEmptyEntries)
                        .LastOrDefault();
                }
            }
            else if (uri.Host.Contains("vimeo.com", StringComparison.OrdinalIgnoreCase))
            {
                // Takes the last all-digit path segment, so a path of "/channels/picks/123456"
                // gives "123456". A path with no such segment falls through to null.
                var vimeoId = uri.AbsolutePath
                    .Split('/', StringSplitOptions.RemoveEmptyEntries)
                    .Where(x => x.All(char.IsDigit))
                    .LastOrDefault();

                if (!string.IsNullOrWhiteSpace(vimeoId))
                    return $"https://player.vimeo.com/video/{vimeoId}";
            }

            // Only reached with a videoId from one of the YouTube branches, since the Vimeo branch
            // returns on its own.
            if (!string.IsNullOrWhiteSpace(videoId))
                return $"https://www.youtube.com/embed/{videoId}";

            return null;
        }

        /// <summary>
        /// Text for the description, og:description and twitter:description tags. It uses the
        /// product description with whitespace collapsed, or a generated sentence naming product
        /// and market when that is empty, and caps the result through TruncateMetaText at 180
        /// characters.
        /// </summary>
        private string BuildSocialDescription()
        {
            var description = NormalizeMetaText(product?.Description);

            if (string.IsNullOrWhiteSpace(description))
            {
                description =
                    $"{product?.Name ?? "This product"} is available from {market?.PublicName ?? "this Dorderex store"}.";
            }

            return TruncateMetaText(description, 180);
        }

        /// <summary>
        /// Turns an image path into an absolute URL against the current page. Absolute URLs are
        /// returned normalized, protocol-relative ones get the page's scheme, and anything else is
        /// treated as a site path; for example, "img/a.jpg" becomes "/img/a.jpg" and is then
        /// resolved against the site base.
        /// </summary>
        private string? BuildAbsoluteUrl(string? url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return null;

            url = url.Trim();

            if (Uri.TryCreate(url, UriKind.Absolute, out var absolute))
                return absolute.ToString();

            // A value starting with two slashes takes the current page's scheme, giving "https:"
            // followed by the value on an https page.
            if (url.StartsWith("//", StringComparison.Ordinal))
                return Nav.ToAbsoluteUri(Nav.Uri).Scheme + ":" + url;

            var relative = url.StartsWith("/")
                ? url
                : "/" + url;

            return Nav.ToAbsoluteUri(relative).ToString();
        }

        /// <summary>
        /// Collapses any run of whitespace, line breaks included, into one space, and drops leading
        /// and trailing whitespace. Passing a null separator to Split means splitting on whitespace
        /// characters. Null or blank input gives an empty string.
        /// </summary>
        private static string NormalizeMetaText(string? value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return "";

            return string.Join(
                " ",
                value.Split(
                    (char[]?)null,
                    StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Cuts to maxLength, then backs up to the last space so a word is not split, but only when
        /// that space lies past index 80, which keeps the cut from dropping most of the text. For
        /// example, with 180, a 250-character text whose last space within the first 180 characters
        /// is at index 172 becomes 172 characters plus "...", 175 in all.
        /// </summary>
        private static string TruncateMetaText(string value, int maxLength)
        {
            if (value.Length <= maxLength)
                return value;

            var trimmed = value[..maxLength].TrimEnd();

            var lastSpace = trimmed.LastIndexOf(' ');

            if (lastSpace > 80)
                trimmed = trimmed[..lastSpace].TrimEnd();

            return trimmed + "...";
        }

        /// <summary>
        /// Builds the whole page by hand. The title and head tags are emitted on every render,
        /// including while loading; then exactly one body branch follows (loading, no market,
        /// inventory off, product missing, or the product section), and the style block always
        /// comes last.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The page title reads like "Honey | Green Street", with "Product" and "Vendor Market"
            // as fallbacks before anything is loaded.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(2, product?.Name ?? "Product");
                title.AddContent(3, " | ");
                title.AddContent(4, market?.PublicName ?? "Vendor Market");
            }));
            builder.CloseComponent();

            // While loading, the head tags carry fallback text, which is replaced on the render
            // after data arrives.
            builder.OpenComponent<HeadContent>(5);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)BuildHeadContent);
            builder.CloseComponent();

            // Branch order matters: loading is tested before market, so the first render never
            // shows "Market not found".
            if (isLoading)
            {
                builder.AddMarkupContent(7,
                    "<div class=\"pm-card\"><p class=\"pm-muted\">Loading product...</p></div>");
            }
            else if (market is null)
            {
                builder.AddMarkupContent(8,
                    "<div class=\"pm-card\"><h1 class=\"pm-section-title\">Market not found</h1>\n" +
                    "        <p class=\"pm-muted\">This domain is not connected to a public Dorderex workspace yet.</p></div>");
            }
            else if (!market.PublicInventoryEnabled)
            {
                builder.AddMarkupContent(9,
                    "<div class=\"pm-card\"><h1 class=\"pm-section-title\">Public inventory is not enabled</h1>\n" +
                    "        <p class=\"pm-muted\">This public site is not showing products yet.</p></div>");
            }
            else if (product is null)
            {
                builder.AddMarkupContent(10,
                    "<div class=\"pm-card\"><h1 class=\"pm-section-title\">Product not found</h1>\n" +
                    "        <p class=\"pm-muted\">This product is not available publicly.</p>\n" +
                    "        <a class=\"pm-btn pm-btn-secondary\" href=\"/shop\">Back to products</a></div>");
            }
            else
            {
                BuildProductSection(builder, market, product);
            }

            // Sequence 900 is above every number the branches use, so the style block keeps a
            // stable frame whichever branch is drawn.
            builder.AddMarkupContent(900, ProductDetailStyles);
        }

        /// <summary>
        /// Fills the head fragment. This builder is separate from the body, so its sequence numbers
        /// may overlap those in BuildProductSection. Steps of 10 leave room for the three sequences
        /// each AddMetaTag call uses.
        /// </summary>
        private void BuildHeadContent(RenderTreeBuilder head)
        {
            AddMetaTag(head, 0, "name", "description", SocialDescription);

            head.OpenElement(10, "link");
            head.AddAttribute(11, "rel", "canonical");
            head.AddAttribute(12, "href", ProductUrl);
            head.CloseElement();

            // The og:type tag never changes, so it is emitted as fixed markup.
            head.AddMarkupContent(20, "<meta property=\"og:type\" content=\"product\">");

            AddMetaTag(head, 30, "property", "og:title", SocialTitle);
            AddMetaTag(head, 40, "property", "og:description", SocialDescription);
            AddMetaTag(head, 50, "property", "og:url", ProductUrl);
            AddMetaTag(head, 60, "property", "og:site_name", market?.PublicName ?? "Dorderex");
            AddMetaTag(head, 70, "name", "twitter:card", TwitterCardType);
            AddMetaTag(head, 80, "name", "twitter:title", SocialTitle);
            AddMetaTag(head, 90, "name", "twitter:description", SocialDescription);

            // Read once and reused for the five image tags, since each read of the property
            // rebuilds the URL.
            var imageUrl = SocialImageUrl;

            if (!string.IsNullOrWhiteSpace(imageUrl))
            {
                AddMetaTag(head, 100, "property", "og:image", imageUrl);
                AddMetaTag(head, 110, "property", "og:image:secure_url", imageUrl);
                AddMetaTag(head, 120, "property", "og:image:alt", SocialImageAlt);
                AddMetaTag(head, 130, "name", "twitter:image", imageUrl);
                AddMetaTag(head, 140, "name", "twitter:image:alt", SocialImageAlt);
            }
        }

        /// <summary>
        /// Emits one meta element with the given key attribute ("name" or "property" at the call
        /// sites here) and its content, using sequence, sequence+1 and sequence+2. Callers must
        /// therefore space their sequences at least 3 apart.
        /// </summary>
        private static void AddMetaTag(
            RenderTreeBuilder builder,
            int sequence,
            string keyAttribute,
            string key,
            string? content)
        {
            builder.OpenElement(sequence, "meta");
            builder.AddAttribute(sequence + 1, keyAttribute, key);
            builder.AddAttribute(sequence + 2, "content", content);
            builder.CloseElement();
        }

        /// <summary>
        /// Draws the loaded product in two parts: an upper two-column layout with the image card
        /// and the info card, and a lower grid with an optional video card and a side card. Each
        /// opened element is closed in reverse order at the end of its block, and the final three
        /// CloseElement calls close the aside, the lower grid and the section.
        /// </summary>
        private void BuildProductSection(
            RenderTreeBuilder builder,
            PublicWorkspaceContext currentMarket,
            Dorderex.Data.Entities.Product currentProduct)
        {
            builder.OpenElement(100, "section");
            builder.AddAttribute(101, "class", "pm-section product-detail-page");
            builder.AddMarkupContent(102,
                "<a class=\"product-back-link\" href=\"/shop\"><i class=\"bi bi-arrow-left\"></i>\n" +
                "            Back to products\n" +
                "        </a>");

            builder.OpenElement(103, "div");
            builder.AddAttribute(104, "class", "product-detail-layout");

            builder.OpenElement(105, "div");
            builder.AddAttribute(106, "class", "pm-card product-media-card");
            // With no image URL, a placeholder block stands in and keeps the card's 4:3 box.
            if (!string.IsNullOrWhiteSpace(currentProduct.ImageUrl))
            {
                builder.OpenElement(107, "img");
                builder.AddAttribute(108, "src", currentProduct.ImageUrl);
                builder.AddAttribute(109, "alt", currentProduct.Name);
                builder.AddAttribute(110, "class", "product-detail-image");
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(111,
                    "<div class=\"product-detail-image-empty\"><i class=\"bi bi-image\"></i>\n" +
                    "                        <span>No product image</span></div>");
            }
            builder.CloseElement();

            builder.OpenElement(112, "div");
            builder.AddAttribute(113, "class", "pm-card product-info-card");

            builder.OpenElement(114, "div");
            builder.AddAttribute(115, "class", "pm-kicker");
            // The kicker text depends only on vendor-market mode.
            builder.AddContent(116, currentMarket.IsVendorMarketMode ? "Vendor Product" : "Product");
            builder.CloseElement();

            builder.OpenElement(117, "h1");
            builder.AddAttribute(118, "class", "pm-title product-detail-title");
            builder.AddContent(119, currentProduct.Name);
            builder.CloseElement();

            if (!string.IsNullOrWhiteSpace(DiscountLabel))
            {
                builder.OpenElement(120, "div");
                builder.AddAttribute(121, "class", "product-detail-sale-badge");
                builder.AddMarkupContent(122, "<i class=\"bi bi-tag-fill\"></i>\n                        ");
                builder.OpenElement(123, "span");
                builder.AddContent(124, DiscountLabel);
                builder.CloseElement();
                builder.CloseElement();
            }

            // The "Sold by" pill needs both vendor-market mode and a loaded vendor. The booth chip
            // inside it also needs a location, which may come from the fallback.
            if (currentMarket.IsVendorMarketMode && currentProduct.Vendor is not null)
            {
                builder.OpenElement(125, "a");
                builder.AddAttribute(126, "class", "product-vendor-pill");
                builder.AddAttribute(127, "href", ProductVendorProfileHref);
                builder.AddMarkupContent(128,
                    "<span class=\"product-vendor-label\">\n" +
                    "                            Sold by\n" +
                    "                        </span>\n\n                        ");

                builder.OpenElement(129, "span");
                builder.AddAttribute(130, "class", "product-vendor-name");
                builder.AddContent(131, currentProduct.Vendor.BusinessName);
                builder.CloseElement();

                if (currentProduct.Location is not null)
                {
                    builder.OpenElement(132, "span");
                    builder.AddAttribute(133, "class", "product-vendor-booth");
                    builder.AddMarkupContent(134, "\n                                Booth ");
                    builder.AddContent(135, currentProduct.Location.LocationCode);
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.OpenElement(136, "div");
            builder.AddAttribute(137, "class", "product-detail-price");
            // The "C" format uses the current culture's currency symbol and decimals.
            builder.AddContent(138, currentProduct.Price.ToString("C"));
            builder.CloseElement();

            // Same condition as the guard in AddToCart, so the buttons only appear when a click
            // can take effect.
            if (PublicCheckoutEnabled && WorkspaceCheckoutReady)
            {
                builder.OpenElement(139, "div");
                builder.AddAttribute(140, "class", "product-cart-actions");

                builder.OpenElement(141, "label");
                builder.AddAttribute(142, "class", "product-qty");
                builder.AddMarkupContent(143, "<span>Qty</span>\n                            ");
                builder.OpenElement(144, "input");
                builder.AddAttribute(145, "type", "number");
                builder.AddAttribute(146, "min", "1");
                builder.AddAttribute(147, "max", "99");
                // The value and the parser both use the invariant culture, so the number
                // round-trips the same way whatever the server culture is.
                builder.AddAttribute(148, "value",
                    BindConverter.FormatValue(CartQuantity, CultureInfo.InvariantCulture));
                // Two-way binding written out by hand. The binder parses the changed text into
                // CartQuantity, and SetUpdatesAttributeName tells the renderer that this handler
                // updates the value attribute.
                builder.AddAttribute(149, "onchange",
                    EventCallback.Factory.CreateBinder(
                        this,
                        (int value) => CartQuantity = value,
                        CartQuantity,
                        CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(150, "button");
                builder.AddAttribute(151, "class", "pm-btn pm-btn-secondary");
                builder.AddAttribute(152, "type", "button");
                builder.AddAttribute(153, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, AddToCart));
                builder.AddMarkupContent(154,
                    "<i class=\"bi bi-cart-plus\"></i>\n                            Add to Cart\n                        ");
                builder.CloseElement();

                builder.OpenElement(155, "button");
                builder.AddAttribute(156, "class", "pm-btn pm-btn-primary");
                builder.AddAttribute(157, "type", "button");
                builder.AddAttribute(158, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, BuyNow));
                builder.AddMarkupContent(159,
                    "<i class=\"bi bi-credit-card\"></i>\n                            Buy Now\n                        ");
                builder.CloseElement();

                builder.CloseElement();

                // Drawn only inside the checkout block, so the note disappears if either switch
                // turns off.
                if (!string.IsNullOrWhiteSpace(CartMessage))
                {
                    builder.OpenElement(160, "p");
                    builder.AddAttribute(161, "class", "product-checkout-note is-ok");
                    builder.AddContent(162, CartMessage);
                    builder.CloseElement();
                }
            }

            // The description is added as text content, so any markup in it is encoded rather than
            // rendered.
            if (!string.IsNullOrWhiteSpace(currentProduct.Description))
            {
                builder.OpenElement(163, "p");
                builder.AddAttribute(164, "class", "product-detail-desc");
                builder.AddContent(165, currentProduct.Description);
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(166,
                    "<p class=\"product-detail-desc muted\">\n" +
                    "                        No product description has been added yet.\n" +
                    "                    </p>");
            }

            builder.OpenElement(167, "div");
            builder.AddAttribute(168, "class", "product-meta-grid");

            // In vendor-market mode the vendor cell always appears, showing "Market Item" when no
            // vendor is loaded.
            if (currentMarket.IsVendorMarketMode)
            {
                builder.OpenElement(169, "div");
                builder.AddMarkupContent(170, "<span>Vendor</span>\n                            ");
                builder.OpenElement(171, "strong");
                builder.AddContent(172, currentProduct.Vendor?.BusinessName ?? "Market Item");
                builder.CloseElement();
                builder.CloseElement();
            }

            if (currentMarket.IsVendorMarketMode && currentProduct.Location is not null)
            {
                builder.OpenElement(173, "div");
                builder.AddMarkupContent(174, "<span>Booth</span>\n                            ");
                builder.OpenElement(175, "strong");
                builder.AddContent(176, currentProduct.Location.LocationCode);
                builder.CloseElement();
                builder.CloseElement();
            }

            // The availability text is fixed and does not depend on any stock data.
            builder.AddMarkupContent(177,
                "<div><span>Availability</span>\n" +
                "                        <strong>Available in store</strong></div>");
            builder.CloseElement();

            builder.OpenElement(178, "div");
            builder.AddAttribute(179, "class", "product-inline-share");
            builder.AddMarkupContent(180,
                "<div class=\"product-inline-share-label\">\n" +
                "                        Share this product\n" +
                "                    </div>\n\n                    ");

            builder.OpenElement(181, "div");
            builder.AddAttribute(182, "class", "product-inline-share-buttons");

            // Share links open in a new tab.
            builder.OpenElement(183, "a");
            builder.AddAttribute(184, "class", "product-inline-share-btn");
            builder.AddAttribute(185, "target", "_blank");
            builder.AddAttribute(186, "href", FacebookShareUrl);
            builder.AddMarkupContent(187, "<i class=\"bi bi-facebook\"></i>");
            builder.CloseElement();

            builder.OpenElement(188, "a");
            builder.AddAttribute(189, "class", "product-inline-share-btn");
            builder.AddAttribute(190, "target", "_blank");
            builder.AddAttribute(191, "href", XShareUrl);
            builder.AddMarkupContent(192, "<i class=\"bi bi-twitter-x\"></i>");
            builder.CloseElement();

            // The copy button runs CopyShareLink; its flag controls the note drawn just after the
            // button group.
            builder.OpenElement(193, "button");
            builder.AddAttribute(194, "class", "product-inline-share-btn");
            builder.AddAttribute(195, "type", "button");
            builder.AddAttribute(196, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, CopyShareLink));
            builder.AddMarkupContent(197, "<i class=\"bi bi-link-45deg\"></i>");
            builder.CloseElement();

            builder.CloseElement();

            if (_shareCopied)
            {
                builder.AddMarkupContent(198,
                    "<div class=\"product-inline-share-copied\">\n" +
                    "                            Link copied\n" +
                    "                        </div>");
            }

            builder.CloseElement();

            // These two calls close the info card and the upper layout. The lower grid follows as
            // a sibling inside the section.
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(199, "div");
            builder.AddAttribute(200, "class", "product-detail-lower-grid");

            // Read once. A null or blank embed URL drops the whole video card, leaving the side
            // card alone in the lower grid.
            var videoUrl = ProductVideoEmbedUrl;

            if (!string.IsNullOrWhiteSpace(videoUrl))
            {
                builder.OpenElement(201, "div");
                builder.AddAttribute(202, "class", "pm-card product-video-card");
                builder.AddMarkupContent(203,
                    "<div class=\"product-card-head\"><div><div class=\"pm-kicker\">Product Video</div>\n" +
                    "                            <h2 class=\"pm-section-title\">Watch before you visit</h2></div></div>\n\n                    ");

                builder.OpenElement(204, "div");
                builder.AddAttribute(205, "class", "product-video-frame");
                builder.OpenElement(206, "iframe");
                builder.AddAttribute(207, "src", videoUrl);
                builder.AddAttribute(208, "title", currentProduct.Name + " video");
                // Permissions granted to the embedded player frame.
                builder.AddAttribute(209, "allow",
                    "accelerometer; autoplay; clipboard-write; encrypted-media; gyroscope; picture-in-picture; web-share");
                builder.AddAttribute(210, "allowfullscreen");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.OpenElement(211, "aside");
            builder.AddAttribute(212, "class", "pm-card product-side-card");

            builder.OpenElement(213, "span");
            builder.AddAttribute(214, "class", "pm-badge");
            // The wording switches on owner-store mode; any other mode uses the market wording.
            builder.AddContent(215, currentMarket.IsOwnerStoreMode ? "Visit the store" : "Visit the market");
            builder.CloseElement();

            builder.OpenElement(216, "div");
            builder.AddAttribute(217, "class", "product-side-list");
            builder.AddMarkupContent(218,
                "<div><strong>See it in person</strong>\n" +
                "                        <p class=\"pm-muted\">\n" +
                "                            Use the product details to find the item before you visit.\n" +
                "                        </p></div>");

            // The booth hint uses the same condition as the booth cell in the meta grid.
            if (currentMarket.IsVendorMarketMode && currentProduct.Location is not null)
            {
                builder.OpenElement(219, "div");
                builder.AddMarkupContent(220, "<strong>Find the booth</strong>\n                            ");
                builder.OpenElement(221, "p");
                builder.AddAttribute(222, "class", "pm-muted");
                builder.AddMarkupContent(223, "\n                                Look for booth ");
                builder.AddContent(224, currentProduct.Location.LocationCode);
                builder.AddMarkupContent(225, " inside the market.\n                            ");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(226, "div");
            builder.OpenElement(227, "strong");
            builder.AddContent(228,
                currentMarket.IsOwnerStoreMode ? "Check with the store" : "Check with the market owner");
            builder.CloseElement();
            builder.AddMarkupContent(229,
                "<p class=\"pm-muted\">\n" +
                "                            Pricing and availability may change before you arrive.\n" +
                "                        </p>");
            builder.CloseElement();

            builder.CloseElement();

            // The map link appears only in vendor-market mode with the public map enabled.
            if (currentMarket.IsVendorMarketMode && currentMarket.PublicMapEnabled)
            {
                builder.AddMarkupContent(230,
                    "<a class=\"pm-btn pm-btn-secondary product-side-btn\" href=\"/map\">\n" +
                    "                        View market map\n" +
                    "                    </a>");
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Page-scoped CSS emitted as a style element on every render. Below 1000px wide, both
        /// two-column grids stack into one column and the side card stops being sticky; below
        /// 640px, the meta grid also goes to one column and card padding shrinks.
        /// </summary>
        private const string ProductDetailStyles = @"<style>
    .product-detail-page {
        width: 100%;
    }

    .product-back-link {
        display: inline-flex;
        align-items: center;
        gap: .45rem;
        margin-bottom: 1rem;
        color: #2563eb;
        font-weight: 900;
        text-decoration: none;
    }

        .product-back-link:hover {
            color: #1d4ed8;
            text-decoration: underline;
        }

    .product-detail-layout {
        display: grid;
        grid-template-columns: minmax(0, .95fr) minmax(0, 1.05fr);
        gap: 1.25rem;
        align-items: stretch;
    }

    .product-media-card,
    .product-info-card,
    .product-video-card,
    .product-side-card {
        padding: 1.25rem;
    }

    .product-media-card {
        overflow: hidden;
    }

    .product-detail-image {
        width: 100%;
        aspect-ratio: 4 / 3;
        display: block;
        object-fit: cover;
        border-radius: 22px;
        border: 1px solid rgba(148, 163, 184, .24);
        background: rgba(15, 23, 42, .04);
    }

    .product-detail-image-empty {
        width: 100%;
        aspect-ratio: 4 / 3;
        display: grid;
        place-items: center;
        gap: .5rem;
        text-align: center;
        border-radius: 22px;
        border: 1px solid rgba(148, 163, 184, .24);
        background: rgba(15, 23, 42, .045);
        color: #64748b;
        font-weight: 850;
    }

        .product-detail-image-empty i {
            font-size: 2.5rem;
            color: #94a3b8;
        }

    .product-info-card {
        display: flex;
        flex-direction: column;
        justify-content: center;
    }

    .product-detail-title {
        max-width: 18ch;
    }

    .product-detail-price {
        margin-top: 1rem;
        color: #0f172a;
        font-size: clamp(1.8rem, 3vw, 2.45rem);
        font-weight: 950;
        letter-spacing: -.04em;
    }

    .product-detail-sale-badge {
        width: fit-content;
        display: inline-flex;
        align-items: center;
        gap: .4rem;
        margin-top: .85rem;
        padding: .48rem .72rem;
        border-radius: 999px;
        border: 1px solid rgba(255,255,255,.72);
        background: #be123c;
        color: #fff;
        font-size: .82rem;
        font-weight: 950;
        line-height: 1;
    }

    .product-cart-actions {
        display: flex;
        align-items: end;
        flex-wrap: wrap;
        gap: .7rem;
        margin-top: 1rem;
    }

    .product-qty {
        display: grid;
        gap: .32rem;
        color: #64748b;
        font-size: .72rem;
        font-weight: 900;
        letter-spacing: .055em;
        text-transform: uppercase;
    }

        .product-qty input {
            width: 78px;
            min-height: 42px;
            border-radius: 12px;
            border: 1px solid rgba(148,163,184,.28);
            background: rgba(255,255,255,.92);
            color: #0f172a;
            padding: .55rem .7rem;
            font-weight: 900;
            outline: none;
        }

    .product-checkout-note {
        margin: .7rem 0 0;
        color: #64748b;
        font-size: .9rem;
        font-weight: 800;
    }

        .product-checkout-note.is-ok {
            color: #166534;
        }

    .product-detail-desc {
        margin: 1rem 0 0;
        max-width: 72ch;
        color: #475569;
        font-size: 1rem;
        font-weight: 700;
        line-height: 1.6;
    }

        .product-detail-desc.muted {
            color: #64748b;
        }

    .product-meta-grid {
        display: grid;
        grid-template-columns: repeat(3, minmax(0, 1fr));
        gap: .75rem;
        margin-top: 1.25rem;
    }

        .product-meta-grid > div {
            padding: .85rem;
            border-radius: 16px;
            background: rgba(248, 250, 252, .92);
            border: 1px solid rgba(148, 163, 184, .22);
        }

        .product-meta-grid span {
            display: block;
            color: #64748b;
            font-size: .72rem;
            font-weight: 900;
            letter-spacing: .055em;
            text-transform: uppercase;
        }

        .product-meta-grid strong {
            display: block;
            margin-top: .25rem;
            color: #0f172a;
            font-weight: 950;
        }

    .product-detail-lower-grid {
        display: grid;
        grid-template-columns: minmax(0, 1fr) 360px;
        gap: 1.25rem;
        margin-top: 1.25rem;
        align-items: start;
    }

    .product-card-head {
        margin-bottom: 1rem;
    }

    .product-video-frame {
        width: 100%;
        aspect-ratio: 16 / 9;
        border-radius: 22px;
        overflow: hidden;
        background: #0f172a;
        border: 1px solid rgba(148, 163, 184, .24);
    }

        .product-video-frame iframe {
            width: 100%;
            height: 100%;
            border: 0;
            display: block;
        }

    .product-video-empty {
        min-height: 260px;
        border-radius: 22px;
        border: 1px dashed rgba(148, 163, 184, .36);
        background: rgba(248, 250, 252, .86);
        display: grid;
        place-items: center;
        text-align: center;
        padding: 2rem;
    }

        .product-video-empty i {
            color: #2563eb;
            font-size: 2.5rem;
            margin-bottom: .4rem;
        }

        .product-video-empty strong {
            color: #0f172a;
            font-weight: 950;
        }

        .product-video-empty p {
            max-width: 52ch;
            margin: .35rem auto 0;
        }

    .product-side-card {
        position: sticky;
        top: 1rem;
    }

    .product-side-list {
        display: grid;
        gap: 1rem;
        margin-top: 1rem;
    }

        .product-side-list strong {
            display: block;
            margin-bottom: .25rem;
            color: #0f172a;
            font-weight: 950;
        }

        .product-side-list p {
            margin-bottom: 0;
        }

    .product-side-btn {
        margin-top: 1.1rem;
    }

    @media (max-width: 1000px) {
        .product-detail-layout, .product-detail-lower-grid {
            grid-template-columns: 1fr;
        }

        .product-side-card {
            position: static;
        }

        .product-detail-title {
            max-width: none;
        }
    }

    @media (max-width: 640px) {
        .product-meta-grid {
            grid-template-columns: 1fr;
        }

        .product-media-card,
        .product-info-card,
        .product-video-card,
        .product-side-card {
            padding: 1rem;
        }
    }

    .product-inline-share {
        margin-top: 1.15rem;
        display: flex;
        flex-wrap: wrap;
        align-items: center;
        gap: .85rem;
    }

    .product-inline-share-label {
        color: #64748b;
        font-size: .72rem;
        font-weight: 900;
        letter-spacing: .06em;
        text-transform: uppercase;
    }

    .product-inline-share-buttons {
        display: flex;
        align-items: center;
        gap: .55rem;
    }

    .product-inline-share-btn {
        width: 40px;
        height: 40px;
        border-radius: 12px;
        border: 1px solid rgba(148,163,184,.24);
        background: rgba(248,250,252,.92);
        color: #0f172a;
        display: inline-flex;
        align-items: center;
        justify-content: center;
        text-decoration: none;
        font-size: .95rem;
        transition: background .15s ease, border-color .15s ease, color .15s ease;
    }

        .product-inline-share-btn:hover {
            background: rgba(37,99,235,.08);
            border-color: rgba(37,99,235,.24);
            color: #2563eb;
        }

    .product-inline-share-copied {
        color: #2563eb;
        font-size: .82rem;
        font-weight: 800;
    }

    .product-info-card .pm-kicker {
        display: inline-flex;
        width: fit-content;
        align-self: flex-start;
    }

    .product-vendor-pill {
        display: inline-flex;
        align-items: center;
        flex-wrap: wrap;
        gap: .55rem;
        width: fit-content;
        margin-top: 1rem;
        padding: .65rem .85rem;
        border-radius: 16px;
        background: rgba(37,99,235,.08);
        border: 1px solid rgba(37,99,235,.16);
        text-decoration: none;
        transition: background .15s ease, border-color .15s ease, transform .15s ease;
    }

        .product-vendor-pill:hover {
            background: rgba(37,99,235,.12);
            border-color: rgba(37,99,235,.24);
            transform: translateY(-1px);
            text-decoration: none;
        }

    .product-vendor-label {
        color: #64748b;
        font-size: .72rem;
        font-weight: 900;
        letter-spacing: .06em;
        text-transform: uppercase;
    }

    .product-vendor-name {
        color: #0f172a;
        font-size: .95rem;
        font-weight: 950;
        letter-spacing: -.02em;
    }

    .product-vendor-booth {
        display: inline-flex;
        align-items: center;
        padding: .28rem .55rem;
        border-radius: 999px;
        background: rgba(255,255,255,.8);
        border: 1px solid rgba(148,163,184,.22);
        color: #1d4ed8;
        font-size: .72rem;
        font-weight: 900;
    }
</style>";

        /// <summary>
        /// Shape of one stored cart line; the JSON array in localStorage is a list of these.
        /// </summary>
        private sealed class CartStorageItem
        {
            /// <summary>
            /// Used by JsonSerializer when reading a stored cart back into objects; the properties
            /// are then filled through their setters.
            /// </summary>
            public CartStorageItem()
            {
            }

            /// <summary>
            /// Used by AddToCart when a product is not yet in the cart.
            /// </summary>
            public CartStorageItem(
                int productId,
                string name,
                decimal price,
                string? imageUrl,
                int quantity)
            {
                ProductId = productId;
                Name = name;
                Price = price;
                ImageUrl = imageUrl;
                Quantity = quantity;
            }

            /// <summary>
            /// Merge key: AddToCart keeps at most one line per product id.
            /// </summary>
            public int ProductId { get; set; }
            public string Name { get; set; } = "";
            public decimal Price { get; set; }
            public string? ImageUrl { get; set; }
            /// <summary>
            /// Kept within 1–99 by AddToCart on this page.
            /// </summary>
            public int Quantity { get; set; }
        }
    }
}
