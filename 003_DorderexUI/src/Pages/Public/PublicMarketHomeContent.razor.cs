/*
 * Loads and formats what a public market home page shows: upcoming market-level events, featured
 * products and discount labels for those products. Each time parameters are set,
 * OnParametersSetAsync clears all four collections and refills them from one short-lived database
 * context. It stops early when the market has no workspace, has public inventory turned off, or
 * lacks sync access through billing. LoadFeaturedDiscountsAsync must run after FeaturedProducts is
 * filled, because it takes its vendor and product ids from that list. The remaining members format
 * the address, map link, phone digits and event times for the markup.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Dorderex.App.Services;
using Dorderex.Core.Services;
using Dorderex.Data;
using Dorderex.Data.Entities;

namespace Dorderex.UI.Pages.Public;

public partial class PublicMarketHomeContent : ComponentBase
{
    [Parameter, EditorRequired]
    public PublicWorkspaceContext Market { get; set; } = default!;

    private List<Product> FeaturedProducts = new();
    private List<PublicEvent> UpcomingEvents = new();
    private Dictionary<int, string> FeaturedVendorDiscountLabels = new();
    private Dictionary<int, string> FeaturedProductDiscountLabels = new();

    [Inject] private Microsoft.JSInterop.IJSRuntime JS { get; set; } = default!;

    [Inject] private IBillingGate BillingGate { get; set; } = default!;
    [Inject] private Microsoft.EntityFrameworkCore.IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;

    private async Task ScrollFeaturedAsync(int direction)
    {
        // Runs a script through eval that finds the carousel and scrolls it by its visible width,
        // never less than 280 pixels; direction is pasted in as a multiplier, so -1 scrolls left
        // and 1 scrolls right.
        await JS.InvokeVoidAsync(
            "eval",
            $"(() => {{ const el = document.querySelector('[data-featured-carousel=\"true\"]'); if (!el) return; const amount = Math.max(el.clientWidth, 280); el.scrollBy({{ left: {direction} * amount, behavior: 'smooth' }}); }})()");
    }

    protected override async Task OnParametersSetAsync()
    {
        // Resetting before any early return keeps a previous market's products, events or labels
        // from lingering when the new market is missing or not eligible.
        FeaturedProducts = new();
        UpcomingEvents = new();
        FeaturedVendorDiscountLabels = new();
        FeaturedProductDiscountLabels = new();

        if (Market?.WorkspaceId is null)
            return;

        await using var db = await DbFactory.CreateDbContextAsync();
        // Midnight at the start of today in server local time, as UTC, so an event stays listed
        // through the whole day it ends, or starts when it has no end.
        var visibleFromUtc = DateTime.SpecifyKind(DateTime.Today, DateTimeKind.Local).ToUniversalTime();

        if (Market.ShowEventsOnHome)
        {
            // Only events with no vendor are taken, and only the three earliest by start time.
            UpcomingEvents = await db.PublicEvents
                .AsNoTracking()
                .Where(x =>
                    x.WorkspaceId == Market.WorkspaceId.Value &&
                    x.VendorId == null &&
                    x.IsActive &&
                    x.IsPublic &&
                    (x.EndsUtc ?? x.StartsUtc) >= visibleFromUtc)
                .OrderBy(x => x.StartsUtc)
                .Take(3)
                .ToListAsync();
        }

        if (!Market.PublicInventoryEnabled)
            return;

        var entitlements = await BillingGate.GetEntitlementsAsync(Market.WorkspaceId.Value);
        // A null plan becomes empty, and trimming and lowercasing let " Pro " match "pro".
        var plan = (entitlements.MonthlyPlan ?? "").Trim().ToLowerInvariant();

        // Either the explicit flag or a listed plan name grants access; an empty or unlisted plan
        // without the flag leaves no featured products.
        var canUseSync =
            entitlements.HasMarketplaceSyncAccess ||
            plan is "starter" or "essential" or "pro" or "growth" or "business" or "marketplace" or "local-marketplace-sync";

        if (!canUseSync)
            return;

        // At most eight products, those with the latest image change first, falling back to the
        // general update time when ImageUpdatedUtc is null.
        FeaturedProducts = await db.Products
            .AsNoTracking()
            .Where(x =>
                x.WorkspaceId == Market.WorkspaceId.Value &&
                x.IsActive &&
                x.ShowOnline &&
                x.IsFeatured)
            .OrderByDescending(x => x.ImageUpdatedUtc ?? x.UpdatedUtc)
            .Take(8)
            .ToListAsync();

        await LoadFeaturedDiscountsAsync(db);
    }

    private async Task LoadFeaturedDiscountsAsync(AppDbContext db)
    {
        // Products without a vendor add no id; when none have one, nothing loads, not even
        // product-specific promotions, since the query also filters on vendor.
        var vendorIds = FeaturedProducts
            .Where(x => x.VendorId.HasValue)
            .Select(x => x.VendorId!.Value)
            .Distinct()
            .ToList();

        if (Market?.WorkspaceId is null || vendorIds.Count == 0)
            return;

        var productIds = FeaturedProducts.Select(x => x.Id).ToList();
        var nowUtc = DateTime.UtcNow;

        // Promotions must be active and inside their start and end window now; a null bound is
        // open, and product-scoped ones count only for featured products.
        var discounts = await db.DiscountPromotions
            .AsNoTracking()
            .Where(x =>
                x.WorkspaceId == Market.WorkspaceId.Value &&
                x.VendorId != null &&
                vendorIds.Contains(x.VendorId.Value) &&
                x.IsActive &&
                (x.StartsUtc == null || x.StartsUtc.Value <= nowUtc) &&
                (x.EndsUtc == null || x.EndsUtc.Value >= nowUtc) &&
                (x.ProductId == null || productIds.Contains(x.ProductId.Value)))
            .ToListAsync();

        // Vendor-wide promotions, one label per vendor: percent types rank above all others, then
        // the higher value wins, so percent 10 beats fixed 15, and percent 20 beats percent 10.
        FeaturedVendorDiscountLabels = discounts
            .Where(x => x.ProductId == null)
            .GroupBy(x => x.VendorId!.Value)
            .ToDictionary(
                x => x.Key,
                x => FormatPublicDiscountLabel(x
                    .OrderByDescending(d => string.Equals(d.DiscountType, "percent", StringComparison.OrdinalIgnoreCase))
                    .ThenByDescending(d => d.Value)
                    .First()));

        // Same ranking, keyed by product id, for promotions tied to one product.
        FeaturedProductDiscountLabels = discounts
            .Where(x => x.ProductId != null)
            .GroupBy(x => x.ProductId!.Value)
            .ToDictionary(
                x => x.Key,
                x => FormatPublicDiscountLabel(x
                    .OrderByDescending(d => string.Equals(d.DiscountType, "percent", StringComparison.OrdinalIgnoreCase))
                    .ThenByDescending(d => d.Value)
                    .First()));
    }

    /// <summary>
    /// A product's own label wins over its vendor's; with neither, it returns false and an empty
    /// label.
    /// </summary>
    private bool TryGetFeaturedDiscountLabel(Product product, out string label)
    {
        label = "";

        if (FeaturedProductDiscountLabels.TryGetValue(product.Id, out var productLabel) &&
            !string.IsNullOrWhiteSpace(productLabel))
        {
            label = productLabel;
            return true;
        }

        if (product.VendorId.HasValue &&
            FeaturedVendorDiscountLabels.TryGetValue(product.VendorId.Value, out var vendorLabel) &&
            !string.IsNullOrWhiteSpace(vendorLabel))
        {
            label = vendorLabel;
            return true;
        }

        return false;
    }

    private static string FormatPublicDiscountLabel(DiscountPromotion discount)
    {
        // Only "fixed", in any case or padding, prints as whole currency such as "$5 off" under a
        // US culture; every other type, null included, prints as a percent with at most one
        // decimal, so 12.5 gives "12.5% off" and 10 gives "10% off".
        return (discount.DiscountType ?? "").Trim().ToLowerInvariant() == "fixed"
            ? $"{discount.Value:C0} off"
            : $"{discount.Value:0.#}% off";
    }

    private bool HasAddress => !string.IsNullOrWhiteSpace(Market?.AddressLine1);

    /// <summary>
    /// Blank parts are dropped and a comma follows the city only when a city exists.
    /// </summary>
    private string CityStatePostal =>
        string.Join(" ", new[]
        {
            string.IsNullOrWhiteSpace(Market?.City) ? null : Market!.City + ",",
            Market?.State,
            Market?.PostalCode
        }.Where(x => !string.IsNullOrWhiteSpace(x)));

    private string GoogleMapsUrl
    {
        get
        {
            // Blank address parts are dropped before the query is URL-escaped.
            var query = string.Join(" ", new[]
            {
                Market?.AddressLine1,
                Market?.AddressLine2,
                Market?.City,
                Market?.State,
                Market?.PostalCode,
                Market?.Country
            }.Where(x => !string.IsNullOrWhiteSpace(x)));

            return "https://www.google.com/maps/search/?api=1&query=" + Uri.EscapeDataString(query);
        }
    }

    /// <summary>
    /// Keeps digits only, so "(555) 123-4567" becomes "5551234567" and a leading plus is dropped.
    /// </summary>
    private string PhoneHref =>
        new string((Market?.Phone ?? "").Where(char.IsDigit).ToArray());

    private static string FormatEventTime(PublicEvent item)
    {
        // Stored UTC times are shown in server local time; an end on the same local day shows only
        // its time after the full start.
        var start = item.StartsUtc.ToLocalTime();

        if (item.EndsUtc == null)
            return start.ToString("MMM d, yyyy h:mm tt");

        var end = item.EndsUtc.Value.ToLocalTime();

        return start.Date == end.Date
            ? $"{start:MMM d, yyyy h:mm tt} - {end:h:mm tt}"
            : $"{start:MMM d, yyyy h:mm tt} - {end:MMM d, yyyy h:mm tt}";
    }
}
