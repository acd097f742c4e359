/*
 * Shows a public vendor profile page found by a URL slug. Each time parameters are set, LoadAsync
 * clears earlier results and finds an active, publicly enabled vendor, limited to the market
 * workspace resolved from the request host when that workspace has an id. It then loads the
 * vendor's current locations, active discounts, upcoming public events and, if the vendor allows
 * it, online products. The remaining members are formatting helpers the markup uses to render
 * names, links, banner style, locations, event times and discount labels from that loaded state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Dorderex.App.Services;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Layout.Public;
using Dorderex.UI.Services;

namespace Dorderex.UI.Pages.Public;

[Layout(typeof(PublicMarketLayout))]
public partial class VendorProfile : ComponentBase
{
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private PublicWorkspaceResolver PublicResolver { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;

    [Parameter] public string? Slug { get; set; }

    private bool IsLoading = true;
    private Dorderex.Data.Entities.Vendor? Vendor;
    private List<Product> Products = new();
    private List<Location> AssignedLocations = new();
    private List<PublicEvent> UpcomingEvents = new();
    private PublicWorkspaceContext? Market;
    private Dictionary<int, string> ProductDiscountLabels = new();
    private string? VendorDiscountLabel;

    /// <summary>
    /// Runs on every parameter change, so moving to another slug reloads the page without
    /// rebuilding the component.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Resets all loaded state first, so an empty slug or unknown vendor leaves Vendor null
        // with no stale lists from an earlier slug.
        IsLoading = true;
        Vendor = null;
        Products.Clear();
        AssignedLocations.Clear();
        UpcomingEvents.Clear();
        ProductDiscountLabels.Clear();

        try
        {
            // Normalizes the slug before matching, e.g. " Green-Farm " becomes "green-farm".
            var slug = Slug?.Trim().ToLowerInvariant();
            if (string.IsNullOrWhiteSpace(slug))
            {
                return;
            }

            await using var db = await DbFactory.CreateDbContextAsync();
            Market = await PublicResolver.ResolveAsync(Nav.ToAbsoluteUri(Nav.Uri).Host);

            var vendorQuery = db.Vendors.AsNoTracking()
                .Where(x => x.PublicProfileEnabled && x.IsActive && x.PublicSlug == slug);

            // Without a resolved workspace id, the query matches the slug across all workspaces
            // and takes the first hit.
            if (Market?.WorkspaceId is Guid workspaceId)
            {
                vendorQuery = vendorQuery.Where(x => x.WorkspaceId == workspaceId);
            }

            Vendor = await vendorQuery.FirstOrDefaultAsync();
            if (Vendor == null)
            {
                return;
            }

            // Assignments count as current when they started on or before today's UTC date and
            // either have no end or end on or after it; primary assignments come first, then by
            // sort order and code.
            var today = DateTime.UtcNow.Date;
            AssignedLocations = await db.VendorLocationAssignments
                .AsNoTracking()
                .Include(x => x.Location)
                .Where(x => x.WorkspaceId == Vendor.WorkspaceId
                    && x.VendorId == Vendor.Id
                    && x.StartUtc <= today
                    && (x.EndUtc == null || x.EndUtc >= today)
                    && x.Location != null)
                .OrderByDescending(x => x.IsPrimary)
                .ThenBy(x => x.Location!.SortOrder)
                .ThenBy(x => x.Location!.LocationCode)
                .Select(x => x.Location!)
                .ToListAsync();

            var now = DateTime.UtcNow;
            // Picks one vendor-wide discount that is active now and not tied to a product,
            // preferring percent types and then the largest value.
            var vendorDiscount = await db.DiscountPromotions
                .AsNoTracking()
                .Where(x => x.WorkspaceId == Vendor.WorkspaceId
                    && x.VendorId == Vendor.Id
                    && x.ProductId == null
                    && x.IsActive
                    && (x.StartsUtc == null || x.StartsUtc.Value <= now)
                    && (x.EndsUtc == null || x.EndsUtc.Value >= now))
                .OrderByDescending(x => x.DiscountType == "percent")
                .ThenByDescending(x => x.Value)
                .FirstOrDefaultAsync();

            VendorDiscountLabel = vendorDiscount == null
                ? null
                : FormatPublicDiscountLabel(vendorDiscount);

            var productDiscounts = await db.DiscountPromotions
                .AsNoTracking()
                .Where(x => x.WorkspaceId == Vendor.WorkspaceId
                    && x.VendorId == Vendor.Id
                    && x.ProductId != null
                    && x.IsActive
                    && (x.StartsUtc == null || x.StartsUtc.Value <= now)
                    && (x.EndsUtc == null || x.EndsUtc.Value >= now))
                .ToListAsync();

            // Keeps one label per product, chosen by the same rule as the vendor discount: percent
            // first (compared without regard to case), then the highest value.
            ProductDiscountLabels = productDiscounts
                .GroupBy(x => x.ProductId!.Value)
                .ToDictionary(
                    x => x.Key,
                    x => FormatPublicDiscountLabel(x
                        .OrderByDescending(d => string.Equals(d.DiscountType, "percent", StringComparison.OrdinalIgnoreCase))
                        .ThenByDescending(d => d.Value)
                        .First()));

            // Midnight of the local today, converted to UTC. Events whose end, or start if there
            // is no end, falls on or after it are kept, and only the earliest four by start are
            // loaded.
            var visibleFromUtc = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Local).ToUniversalTime();
            UpcomingEvents = await db.PublicEvents
                .AsNoTracking()
                .Where(x => x.WorkspaceId == Vendor.WorkspaceId
                    && x.VendorId == Vendor.Id
                    && x.IsActive
                    && x.IsPublic
                    && ((x.EndsUtc ?? x.StartsUtc) >= visibleFromUtc))
                .OrderBy(x => x.StartsUtc)
                .Take(4)
                .ToListAsync();

            if (Vendor.ShowProductsOnPublicProfile)
            {
                Products = await db.Products
                    .AsNoTracking()
                    .Include(x => x.Location)
                    .Where(x => x.WorkspaceId == Vendor.WorkspaceId
                        && x.VendorId == Vendor.Id
                        && x.IsActive
                        && x.ShowOnline)
                    .OrderByDescending(x => x.IsFeatured)
                    .ThenBy(x => x.Name)
                    .Take(60)
                    .ToListAsync();

                // Products with neither a location nor a location id are shown at the first
                // assigned location, which is the primary one when present. The entities are
                // untracked, so this changes only what is displayed.
                var primaryLocation = AssignedLocations.FirstOrDefault();
                if (primaryLocation != null)
                {
                    foreach (var product in Products.Where(x => x.Location == null && x.LocationId == null))
                    {
                        product.Location = primaryLocation;
                    }
                }
            }
        }
        finally
        {
            // Runs on the early returns as well, so the loading state always ends.
            IsLoading = false;
        }
    }

    /// <summary>
    /// Falls back from DisplayName to BusinessName to "Vendor" when each is blank.
    /// </summary>
    private string VendorName =>
        Vendor == null
            ? "Vendor"
            : string.IsNullOrWhiteSpace(Vendor.DisplayName)
                ? string.IsNullOrWhiteSpace(Vendor.BusinessName) ? "Vendor" : Vendor.BusinessName
                : Vendor.DisplayName;

    private bool HasProfileLinks =>
        Vendor != null
        && (!string.IsNullOrWhiteSpace(Vendor.FacebookUrl)
            || !string.IsNullOrWhiteSpace(Vendor.InstagramUrl)
            || !string.IsNullOrWhiteSpace(Vendor.TikTokUrl)
            || !string.IsNullOrWhiteSpace(Vendor.WebsiteUrl));

    private string HeroStyle =>
        Vendor == null || string.IsNullOrWhiteSpace(Vendor.BannerImageUrl)
            ? ""
            : $"background-image:url('{EscapeCssUrl(Vendor.BannerImageUrl)}')";

    /// <summary>
    /// Percent-encodes quotes, backslash, parentheses, semicolon, angle brackets, control and
    /// whitespace characters by their code in hex, e.g. a space becomes %20 and ")" becomes %29, so
    /// the banner URL cannot end the CSS url('...') value early.
    /// </summary>
    private static string EscapeCssUrl(string url)
    {
        var builder = new System.Text.StringBuilder(url.Length);
        foreach (var ch in url.Trim())
        {
            if (ch is '\'' or '"' or '\\' or '(' or ')' or ';' or '<' or '>' || char.IsControl(ch) || char.IsWhiteSpace(ch))
            {
                builder.Append('%').Append(((int)ch).ToString("X2"));
            }
            else
            {
                builder.Append(ch);
            }
        }

        return builder.ToString();
    }

    /// <summary>
    /// Returns null for blank input or input with control characters. Values with no scheme are
    /// returned unchanged, e.g. "shop.example/a" is returned as is because "/" appears before any
    /// ":". Values with a scheme are kept only for http or https, so "mailto:x" yields null.
    /// </summary>
    private static string? LinkUrl(string? url)
    {
        if (string.IsNullOrWhiteSpace(url)) return null;
        var value = url.Trim();
        if (value.Any(char.IsControl)) return null;

        var schemeEnd = value.IndexOfAny(new[] { ':', '/', '?', '#' });
        if (schemeEnd < 0 || value[schemeEnd] != ':') return value;

        return Uri.TryCreate(value, UriKind.Absolute, out var uri)
            && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
            ? value
            : null;
    }

    /// <summary>
    /// Uses the first letters of the first and last words, e.g. "Green Leaf Farm" gives "GF"; a
    /// single word gives its first letter; a blank name gives "V".
    /// </summary>
    private static string GetInitials(string name)
    {
        if (string.IsNullOrWhiteSpace(name)) return "V";
        var parts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 1) return parts[0][..1].ToUpperInvariant();
        return $"{parts[0][0]}{parts[^1][0]}".ToUpperInvariant();
    }

    private static string FormatEventTime(PublicEvent item)
    {
        var start = item.StartsUtc.ToLocalTime();
        // Events without an end show only their start time.
        if (item.EndsUtc == null) return start.ToString("MMM d, yyyy h:mm tt");

        var end = item.EndsUtc.Value.ToLocalTime();
        // When both times fall on the same local date, the end shows only its time, e.g. "Mar 3,
        // 2024 9:00 AM - 1:00 PM".
        return start.Date == end.Date
            ? $"{start:MMM d, yyyy h:mm tt} - {end:h:mm tt}"
            : $"{start:MMM d, yyyy h:mm tt} - {end:MMM d, yyyy h:mm tt}";
    }

    /// <summary>
    /// Only a type of "fixed" is formatted as currency with no decimals in the current culture;
    /// every other type is shown as a percent with at most one decimal, e.g. 12.5 gives "12.5%
    /// off".
    /// </summary>
    private static string FormatPublicDiscountLabel(DiscountPromotion discount)
        => (discount.DiscountType ?? "").Trim().ToLowerInvariant() == "fixed"
            ? $"{discount.Value:C0} off"
            : $"{discount.Value:0.#}% off";

    private string FormatAssignedLocations()
        => AssignedLocations.Count == 0
            ? ""
            : string.Join(", ", AssignedLocations.Select(FormatLocation));

    /// <summary>
    /// Prefers LayoutLabel over LocationCode and uses "Booth" when Type is blank, e.g. code "A12"
    /// with no type gives "Booth A12".
    /// </summary>
    private static string FormatLocation(Location location)
    {
        var code = !string.IsNullOrWhiteSpace(location.LayoutLabel)
            ? location.LayoutLabel.Trim()
            : location.LocationCode.Trim();

        return string.IsNullOrWhiteSpace(location.Type)
            ? $"Booth {code}"
            : $"{location.Type.Trim()} {code}";
    }

    /// <summary>
    /// A product's own discount label wins; otherwise the vendor-wide label applies. Returns false
    /// only when neither is present.
    /// </summary>
    private bool TryGetProductDiscountLabel(Product product, out string label)
    {
        if (ProductDiscountLabels.TryGetValue(product.Id, out var productLabel)
            && !string.IsNullOrWhiteSpace(productLabel))
        {
            label = productLabel;
            return true;
        }

        label = VendorDiscountLabel ?? "";
        return !string.IsNullOrWhiteSpace(label);
    }

    private async Task ScrollToVendorEventsAsync()
    {
        // The optional chaining makes this do nothing when no element with id vendor-events is
        // rendered.
        await JS.InvokeVoidAsync("eval", "document.getElementById('vendor-events')?.scrollIntoView({ behavior: 'smooth', block: 'start' });");
    }
}
