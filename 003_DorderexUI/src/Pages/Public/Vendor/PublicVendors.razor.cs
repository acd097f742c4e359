/*
 * Shows a public directory of the vendors in the workspace that the request host resolves to. On
 * initialization it resolves the host to a market context. When that context has a workspace and
 * its vendor directory is enabled, it uses one database context to load up to 250 public vendors,
 * a count of online products per vendor, and how many of those vendors have a current discount.
 * The search, sort and checkbox handlers each update one field and rerun ApplyVendorFilters. That
 * method rebuilds the visible list in memory from the cached vendors and counts, with no further
 * queries.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Dorderex.App.Services;
using Dorderex.Data;
using Dorderex.UI.Layout.Public;

namespace Dorderex.UI.Pages.Public.Vendor;

[Layout(typeof(PublicMarketLayout))]
[Route("/vendors")]
public partial class PublicVendors : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
    [Inject] private PublicWorkspaceResolver PublicResolver { get; set; } = default!;

    private PublicWorkspaceContext? market;
    private int VendorsWithActiveDiscountsCount { get; set; }

    private bool isLoading = true;
    private List<Data.Entities.Vendor> allVendors = new();      
    private List<Data.Entities.Vendor> vendors = new();    
    private Dictionary<int, int> VendorProductCounts = new();

    private string VendorSearch = "";
    private string VendorSort = "name";
    private bool OnlyWithProducts = false;
    private bool OnlyWithWebsite = false;

    protected override async Task OnInitializedAsync()
    {
        var host = Nav.ToAbsoluteUri(Nav.Uri).Host;
        market = await PublicResolver.ResolveAsync(host);

        // When the host does not resolve to a workspace or the directory is off, loading ends with
        // empty lists and a zero discount count.
        if (market?.WorkspaceId is null || !market.VendorDirectoryEnabled)
        {
            isLoading = false;
            return;
        }

        // The vendor, product-count and discount queries below share this one context, which is
        // disposed when the method returns.
        await using var db = await DbFactory.CreateDbContextAsync();

        allVendors = await db.Vendors
            .AsNoTracking()
            .Where(x =>
                x.WorkspaceId == market.WorkspaceId.Value &&
                x.IsActive &&
                x.PublicProfileEnabled &&
                x.PublicSlug != null &&
                x.PublicSlug != "")
            .Take(250)
            .ToListAsync();

        // Only active, online products that have a vendor are counted. A vendor without such
        // products gets no key, which the filter and the sort below both treat as zero.
        VendorProductCounts = await db.Products
            .AsNoTracking()
            .Where(x =>
                x.WorkspaceId == market.WorkspaceId.Value &&
                x.IsActive &&
                x.ShowOnline &&
                x.VendorId.HasValue)
            .GroupBy(x => x.VendorId!.Value)
            .Select(x => new
            {
                VendorId = x.Key,
                Count = x.Count()
            })
            .ToDictionaryAsync(x => x.VendorId, x => x.Count);

        // Must run after allVendors is filled, because it returns zero for an empty list and only
        // counts vendors in that list.
        await LoadActiveDiscountVendorCountAsync(db);

        // isLoading is cleared only after the first filter pass, so the first loaded render
        // already has the list.
        ApplyVendorFilters();
        isLoading = false;
    }

    private void OnVendorSearchChanged(ChangeEventArgs e)
    {
        VendorSearch = e.Value?.ToString() ?? "";
        ApplyVendorFilters();
    }

    private void OnVendorSortChanged(ChangeEventArgs e)
    {
        VendorSort = e.Value?.ToString() ?? "name";
        ApplyVendorFilters();
    }

    private void OnOnlyWithProductsChanged(ChangeEventArgs e)
    {
        // Only a boolean true checks the box; a null or non-boolean value reads as unchecked.
        OnlyWithProducts = e.Value is bool b && b;
        ApplyVendorFilters();
    }

    private void OnOnlyWithWebsiteChanged(ChangeEventArgs e)
    {
        OnlyWithWebsite = e.Value is bool b && b;
        ApplyVendorFilters();
    }

    /// <summary>
    /// Each step wraps the previous sequence lazily, so all filters and the sort run together in
    /// one pass when ToList is called.
    /// </summary>
    private void ApplyVendorFilters()
    {
        IEnumerable<Data.Entities.Vendor> filtered = allVendors;

        var search = (VendorSearch ?? "").Trim();

        if (!string.IsNullOrWhiteSpace(search))
        {
            filtered = filtered.Where(x =>
                Contains(x.BusinessName, search) ||
                Contains(x.DisplayName, search) ||
                Contains(x.Description, search) ||
                Contains(x.PublicDescription, search));
        }

        if (OnlyWithProducts)
        {
            filtered = filtered.Where(x =>
                VendorProductCounts.TryGetValue(x.Id, out var count) &&
                count > 0);
        }

        if (OnlyWithWebsite)
        {
            filtered = filtered.Where(VendorHasWebsite);
        }

        // Any sort value other than "products" or "newest" falls back to name order. A null
        // BusinessName sorts by DisplayName. In "products" order, vendors with equal counts are
        // ordered by name.
        filtered = VendorSort switch
        {
            "products" => filtered
                .OrderByDescending(x =>
                    VendorProductCounts.TryGetValue(x.Id, out var count) ? count : 0)
                .ThenBy(x => x.BusinessName ?? x.DisplayName),

            "newest" => filtered
                .OrderByDescending(x => x.CreatedUtc),

            _ => filtered
                .OrderBy(x => x.BusinessName ?? x.DisplayName)
        };

        // At most 100 vendors are shown, even when more match.
        vendors = filtered.Take(100).ToList();
    }

    private static bool Contains(string? value, string search)
    {
        // Blank fields never match. Matching is ordinal and ignores case, so "bak" matches
        // "Bakery".
        return !string.IsNullOrWhiteSpace(value) &&
               value.Contains(search, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A vendor counts as discounted through a vendor-level promotion or through a promotion on one
    /// of its online products. Either way the promotion must be active, and a null start or end
    /// leaves that side of the date window open.
    /// </summary>
    private async Task LoadActiveDiscountVendorCountAsync(AppDbContext db)
    {
        if (market?.WorkspaceId is null || allVendors.Count == 0)
        {
            VendorsWithActiveDiscountsCount = 0;
            return;
        }

        var workspaceId = market.WorkspaceId.Value;
        var now = DateTime.UtcNow;
        var publicVendorIds = allVendors.Select(x => x.Id).ToHashSet();

        var vendorDiscountIds = await db.DiscountPromotions
            .AsNoTracking()
            .Where(x =>
                x.WorkspaceId == workspaceId &&
                x.IsActive &&
                x.VendorId != null &&
                (x.StartsUtc == null || x.StartsUtc <= now) &&
                (x.EndsUtc == null || x.EndsUtc >= now))
            .Select(x => x.VendorId!.Value)
            .Distinct()
            .ToListAsync();

        var productDiscountVendorIds = await db.DiscountPromotions
            .AsNoTracking()
            .Where(x =>
                x.WorkspaceId == workspaceId &&
                x.IsActive &&
                x.ProductId != null &&
                (x.StartsUtc == null || x.StartsUtc <= now) &&
                (x.EndsUtc == null || x.EndsUtc >= now))
            .Join(
                db.Products.AsNoTracking().Where(p =>
                    p.WorkspaceId == workspaceId &&
                    p.IsActive &&
                    p.ShowOnline &&
                    p.VendorId != null),
                d => d.ProductId!.Value,
                p => p.Id,
                (d, p) => p.VendorId!.Value)
            .Distinct()
            .ToListAsync();

        // Merges both sources, keeps only vendors in the loaded public list and counts each once.
        // For example, if vendor 7 is in both lists and vendor 9 is not public, the result is 1.
        VendorsWithActiveDiscountsCount = vendorDiscountIds
            .Concat(productDiscountVendorIds)
            .Where(publicVendorIds.Contains)
            .Distinct()
            .Count();
    }

    private static bool VendorHasWebsite(Data.Entities.Vendor vendor)
        => vendor.VendorWebsiteAllowed &&
           vendor.VendorWebsiteEnabled &&
           !string.IsNullOrWhiteSpace(vendor.PublicSlug);

    /// <summary>
    /// Uses the uppercased first character of the trimmed business name. DisplayName is ignored, so
    /// a vendor with only a display name gets "V".
    /// </summary>
    private static string GetVendorInitial(Data.Entities.Vendor vendor)
    {
        if (!string.IsNullOrWhiteSpace(vendor.BusinessName))
            return vendor.BusinessName.Trim()[0].ToString().ToUpperInvariant();

        return "V";
    }

    /// <summary>
    /// A blank or whitespace logo URL comes back as null.
    /// </summary>
    private static string? GetVendorLogoUrl(Data.Entities.Vendor vendor)
    {
        if (!string.IsNullOrWhiteSpace(vendor.LogoUrl))
            return vendor.LogoUrl;

        return null;
    }
}
