/*
 * Filters, sorts and pages the in-memory product list, and handles the product editor, image
 * selection, deletion, the URL tab and barcode and vendor item number generation for the Products
 * page. ApplyFilter narrows All through the chip filters, dropdown filters, the inventory stock
 * filter and a token search, then sorts, stores the result in Filtered and slices PageItems for
 * the current page. Each filter handler stores its new value, resets Page to 1 and reruns
 * ApplyFilter; PrevPage and NextPage move Page and rerun it too. OpenAdd, OpenEditAsync and
 * AskDelete share EditTarget, which ClearPendingImage and ConfirmDeleteAsync later read.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Primitives;
using Dorderex.Data;
using Dorderex.Data.Entities;
using System.Security.Claims;
using Dorderex.App.Services;

namespace Dorderex.UI.Pages.Owner.Pages;

public partial class Products
{
    // =========================
    // Filtering / Search
    // =========================
    private void ApplyFilter(

    )
    {
        // Every step below is deferred LINQ over the in-memory list, so no predicate runs until
        // ToList near the end; each product is then tested once against the whole chain.
        IEnumerable<Product> q = All;

        // Category chip filter (exact match)
        if (!string.IsNullOrWhiteSpace(CategoryFilter))
        {
            // Both sides are trimmed and compared ignoring case, so " Drinks " matches "drinks"; a
            // null Category becomes "" and never matches a non-blank filter.
            q = q.Where(p =>
                string.Equals(
                    (p.Category ?? "").Trim(),
                    CategoryFilter.Trim(),
                    StringComparison.OrdinalIgnoreCase));
        }

        // Subcategory chip filter (exact match)
        if (!string.IsNullOrWhiteSpace(SubcategoryFilter))
        {
            q = q.Where(p =>
                string.Equals(
                    (p.Subcategory ?? "").Trim(),
                    SubcategoryFilter.Trim(),
                    StringComparison.OrdinalIgnoreCase));
        }

        // Vendor and location filters apply only when vendor setup exists and the value parses as
        // an int; an empty or non-numeric value leaves the list unfiltered.
        if (HasVendorSetup && int.TryParse(VendorFilter, out var vendorId))
        {
            q = q.Where(p => p.VendorId == vendorId);
        }

        if (HasVendorSetup && int.TryParse(LocationFilter, out var locationId))
        {
            q = q.Where(p => p.LocationId == locationId);
        }

        // An empty or unknown value takes the default arm and keeps every product; the featured
        // and online switches below follow the same rule.
        q = StatusFilter switch
        {
            "active" => q.Where(p => p.IsActive),
            "inactive" => q.Where(p => !p.IsActive),
            _ => q
        };

        q = FeaturedFilter switch
        {
            "featured" => q.Where(p => p.IsFeatured),
            "not_featured" => q.Where(p => !p.IsFeatured),
            _ => q
        };

        q = OnlineFilter switch
        {
            "online" => q.Where(p => p.ShowOnline),
            "hidden" => q.Where(p => !p.ShowOnline),
            _ => q
        };

        // The stock filter is honoured only on the inventory tab, so a value left over from that
        // tab has no effect on the other tabs.
        if (Tab == ProductsTab.Inventory)
        {
            // With ReorderLevel 5, OnHand 3 is "low" and OnHand 6 is "good"; with ReorderLevel
            // null the lifted comparison in "low" is false, while "good" treats null as 0, so
            // OnHand 1 counts as good.
            q = InventoryStockFilter switch
            {
                "low" => q.Where(p => p.OnHand > 0 && p.OnHand <= p.ReorderLevel),
                "out" => q.Where(p => p.OnHand <= 0),
                "good" => q.Where(p => p.OnHand > (p.ReorderLevel ?? 0)),
                _ => q
            };
        }

        // Token search
        var term = (Search ?? "").Trim();
        if (!string.IsNullOrWhiteSpace(term))
        {
            // Tokens come from splitting on single spaces and are combined with AND: a product
            // must satisfy every token, so "name:" followed by a space leaves an empty prefixed
            // token and the next word becomes a general search.
            var tokens = term.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

            q = q.Where(p =>
            {
                // Field texts are lowercased once per product and reused for every token, rather
                // than once per token.
                var name = (p.Name ?? "").ToLowerInvariant();
                var desc = (p.Description ?? "").ToLowerInvariant();
                var barcode = (p.Barcode ?? "").ToLowerInvariant();
                var cat = (p.Category ?? "").ToLowerInvariant();
                var sub = (p.Subcategory ?? "").ToLowerInvariant();
                var vendor = (p.Vendor?.DisplayName ?? "").ToLowerInvariant();
                var location = (p.Location?.LocationCode ?? "").ToLowerInvariant();
                var vendorItem = (p.VendorItemNumber ?? "").ToLowerInvariant();
                var lookupCode = (p.LookupCode ?? "").ToLowerInvariant();
                // The "0.##" format drops trailing zeros, so a price of 12.50 searches as "12.5"
                // and 12.00 as "12"; matching is by substring, so "12" also hits "112.5".
                var price = p.Price.ToString("0.##").ToLowerInvariant();
                var stock = p.OnHand.ToString().ToLowerInvariant();
                var active = p.IsActive;

                foreach (var tRaw in tokens)
                {
                    var t = tRaw.ToLowerInvariant();

                    // The words "active" and "inactive" are status keywords only; they test
                    // IsActive and are never searched as text.
                    if (t == "active") { if (!active) return false; continue; }
                    if (t == "inactive") { if (active) return false; continue; }

                    // Prefixed tokens search a single field; a prefix with nothing after it, such
                    // as "price:", places no condition on the product.
                    if (t.StartsWith("barcode:")) { var v = t["barcode:".Length..].Trim(); if (!string.IsNullOrWhiteSpace(v) && !barcode.Contains(v)) return false; continue; }
                    if (t.StartsWith("name:")) { var v = t["name:".Length..].Trim(); if (!string.IsNullOrWhiteSpace(v) && !name.Contains(v)) return false; continue; }
                    if (t.StartsWith("price:")) { var v = t["price:".Length..].Trim(); if (!string.IsNullOrWhiteSpace(v) && !price.Contains(v)) return false; continue; }
                    if (t.StartsWith("stock:")) { var v = t["stock:".Length..].Trim(); if (!string.IsNullOrWhiteSpace(v) && !stock.Contains(v)) return false; continue; }

                    // category prefix
                    if (t.StartsWith("cat:") || t.StartsWith("category:"))
                    {
                        // "category:" does not start with "cat:", so the shorter prefix is safe to
                        // test first; the same holds for "sub:" and "subcategory:" below.
                        var v = t.StartsWith("cat:")
                            ? t["cat:".Length..].Trim()
                            : t["category:".Length..].Trim();

                        if (!string.IsNullOrWhiteSpace(v) && !cat.Contains(v)) return false;
                        continue;
                    }

                    // subcategory prefix
                    if (t.StartsWith("sub:") || t.StartsWith("subcategory:"))
                    {
                        var v = t.StartsWith("sub:")
                            ? t["sub:".Length..].Trim()
                            : t["subcategory:".Length..].Trim();

                        if (!string.IsNullOrWhiteSpace(v) && !sub.Contains(v)) return false;
                        continue;
                    }

                    // A plain token matches when any field contains it; vendor name, location
                    // code, vendor item number and lookup code are searched only when vendor setup
                    // exists.
                    var match =
                        name.Contains(t) ||
                        desc.Contains(t) ||
                        barcode.Contains(t) ||
                        cat.Contains(t) ||
                        sub.Contains(t) ||
                        price.Contains(t) ||
                        stock.Contains(t) ||
                        (
                            HasVendorSetup &&
                            (
                                vendor.Contains(t) ||
                                location.Contains(t) ||
                                vendorItem.Contains(t) ||
                                lookupCode.Contains(t)
                            )
                        );

                    if (!match) return false;
                }

                return true;
            });
        }

        // Sort
        switch (Sort)
        {
            // Category sort orders by category, then subcategory, then name; products with a null
            // category come first under the default string comparer.
            case "category":
                q = q.OrderBy(p => p.Category).ThenBy(p => p.Subcategory).ThenBy(p => p.Name);
                break;
            // The price and newest sorts have no tiebreaker, so equal keys keep the order they had
            // in All, since LINQ ordering is stable.
            case "price_desc": q = q.OrderByDescending(p => p.Price); break;
            case "price_asc": q = q.OrderBy(p => p.Price); break;
            case "newest": q = q.OrderByDescending(p => p.CreatedUtc); break;
            case "stock_asc": q = q.OrderBy(p => p.OnHand).ThenBy(p => p.Name); break;
            case "stock_desc": q = q.OrderByDescending(p => p.OnHand).ThenBy(p => p.Name); break;
            // Any other value, including "name", sorts by name ascending.
            default: q = q.OrderBy(p => p.Name); break;
        }

        // Page is clamped after Filtered is refreshed, so narrowing the results while on a later
        // page lands on the last page; the outer Math.Max keeps Page at 1 even when TotalPages is
        // 0.
        Filtered = q.ToList();
        Page = Math.Max(1, Math.Min(Page, TotalPages));
        // With Page 3 and PageSize 20 this skips 40 products and takes the next 20.
        PageItems = Filtered.Skip((Page - 1) * PageSize).Take(PageSize).ToList();
    }

    // =========================
    // UI handlers
    // =========================
    private void OnSearchInput(ChangeEventArgs e)
    {
        // Resetting to page 1 keeps new search results from opening on a page that may no longer
        // exist.
        Search = e.Value?.ToString() ?? "";
        Page = 1;
        ApplyFilter();
    }

    private void ClearSearch()
    {
        Search = "";
        Page = 1;
        ApplyFilter();
    }

    private void OnSort(ChangeEventArgs e)
    {
        Sort = e.Value?.ToString() ?? "name";
        Page = 1;
        ApplyFilter();
    }

    private void OnCategoryFilter(ChangeEventArgs e)
    {
        // Subcategory options depend on the chosen category, so they are rebuilt before filtering;
        // the current SubcategoryFilter value is left as it is.
        CategoryFilter = e.Value?.ToString() ?? "";
        Page = 1;
        RebuildSubcategoryOptions();
        ApplyFilter();
    }

    private void OnSubcategoryFilter(ChangeEventArgs e)
    {
        SubcategoryFilter = e.Value?.ToString() ?? "";
        Page = 1;
        ApplyFilter();
    }

    private void OnVendorFilter(ChangeEventArgs e)
    {
        VendorFilter = e.Value?.ToString() ?? "";
        Page = 1;
        ApplyFilter();
    }

    private void OnLocationFilter(ChangeEventArgs e)
    {
        LocationFilter = e.Value?.ToString() ?? "";
        Page = 1;
        ApplyFilter();
    }

    private void OnStatusFilter(ChangeEventArgs e)
    {
        StatusFilter = e.Value?.ToString() ?? "";
        Page = 1;
        ApplyFilter();
    }

    private void OnFeaturedFilter(ChangeEventArgs e)
    {
        FeaturedFilter = e.Value?.ToString() ?? "";
        Page = 1;
        ApplyFilter();
    }

    private void OnOnlineFilter(ChangeEventArgs e)
    {
        OnlineFilter = e.Value?.ToString() ?? "";
        Page = 1;
        ApplyFilter();
    }

    private void OnInventoryStockFilter(ChangeEventArgs e)
    {
        InventoryStockFilter = e.Value?.ToString() ?? "";
        Page = 1;
        ApplyFilter();
    }

    /// <summary>
    /// Page changes rerun the whole filter rather than only re-slicing, so PageItems always
    /// reflects current data and clamping.
    /// </summary>
    private void PrevPage()
    {
        if (Page <= 1)
        {
            return;
        }

        Page -= 1;
        ApplyFilter();
    }

    private void NextPage()
    {
        if (Page >= TotalPages)
        {
            return;
        }

        Page += 1;
        ApplyFilter();
    }

    private bool IsRunningLocalHost
    {
        get
        {
            var host = (Nav.BaseUri ?? "").ToLowerInvariant();
            return host.Contains("://localhost") || host.Contains("://127.0.0.1") || host.Contains("://0.0.0.0");
        }
    }

    private void ResetPendingImageState()
    {
        _pendingImageFile = null;
        _pendingImagePreviewUrl = null;
        _pendingImageError = null;
        _isPhotoLoading = false;
        // Clearing this flag here means closing or reopening the editor discards any pending
        // removal of the stored image.
        _removeExistingImage = false;
    }

    // =========================
    // Create / Edit / Delete
    // =========================
    private void OpenAdd()
    {
        ProductPageErrorMessage = null;
        ProductModalErrorMessage = null;

        // At the product limit the message goes to the page-level error and the editor is never
        // opened.
        if (IsAtProductLimit)
        {
            ProductPageErrorMessage =
                $"Your current plan allows up to {ProductLimit:N0} products. Upgrade to add more products.";
            return;
        }

        // A null EditTarget marks a new product; ClearPendingImage relies on it to skip flagging
        // an existing image for removal.
        EditTarget = null;

        EditName = "";
        EditDescription = "";
        EditBarcode = "";
        EditPrice = 0m;
        EditOnHand = 0;
        EditActive = true;
        EditShowOnline = true;
        EditFeatured = false;
        EditCategory = "";
        EditSubcategory = "";
        EditVendorId = null;
        EditLocationId = null;
        EditVendorItemNumber = "";
        EditYouTubeUrl = "";
        ResetPendingImageState();

        ShowEditor = true;
        _focusNameOnRender = true;
    }

    private async Task OpenEditAsync(Product p)
    {
        ProductPageErrorMessage = null;
        ProductModalErrorMessage = null;

        EditTarget = p;

        EditName = p.Name;
        EditDescription = p.Description ?? "";
        EditBarcode = p.Barcode ?? "";
        EditPrice = p.Price;
        EditOnHand = p.OnHand;
        EditActive = p.IsActive;
        EditShowOnline = p.ShowOnline;
        EditFeatured = p.IsFeatured;
        EditCategory = p.Category ?? "";
        EditSubcategory = p.Subcategory ?? "";
        EditVendorId = p.VendorId;
        EditLocationId = p.LocationId;
        EditVendorItemNumber = p.VendorItemNumber ?? "";
        EditYouTubeUrl = p.YouTubeUrl ?? "";

        // A product with a vendor but no location gets that vendor's default location in the
        // editor only; the stored product is not changed here.
        if (HasVendorSetup && EditVendorId.HasValue && !EditLocationId.HasValue)
        {
            await using var db = await DbFactory.CreateDbContextAsync();
            var workspaceId = await GetWorkspaceIdAsync(db);
            if (workspaceId.HasValue)
            {
                EditLocationId = await GetDefaultVendorLocationIdAsync(db, workspaceId.Value, EditVendorId.Value);
            }
        }

        ResetPendingImageState();

        ShowEditor = true;
        _focusNameOnRender = true;
    }

    private void CloseEditor()
    {
        ProductModalErrorMessage = null;
        ResetPendingImageState();
        ShowEditor = false;
    }

    private async Task HandlePendingProductImageSelectedAsync(InputFileChangeEventArgs e)
    {
        _pendingImageError = null;
        var file = e.File;
        if (file is null)
        {
            return;
        }

        _isPhotoLoading = true;
        // The loading flag is rendered before the file is read, so the spinner shows during the
        // load.
        await InvokeAsync(StateHasChanged);

        try
        {
            // The extension comes from the file name; when there is none, it falls back to a
            // mapping from the content type.
            var extension = Path.GetExtension(file.Name)?.ToLowerInvariant();
            if (string.IsNullOrWhiteSpace(extension))
            {
                extension = file.ContentType switch
                {
                    ProductImageContentType => ProductImageExtension,
                    "image/png" => ".png",
                    "image/webp" => ".webp",
                    _ => string.Empty
                };
            }

            var hasImageMimeType = file.ContentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase);

            if ((string.IsNullOrWhiteSpace(extension) || !AllowedImageExtensions.Contains(extension)) &&
                !hasImageMimeType)
            {
                _pendingImageError = "Only JPG, JPEG, PNG, and WEBP images are allowed.";
                return;
            }

            await LoadPendingImageFromBrowserFileAsync(file);
        }
        catch (Exception ex)
        {
            // On failure the partial selection is dropped so no half-loaded preview stays on
            // screen.
            _pendingImageFile = null;
            _pendingImagePreviewUrl = null;
            _pendingImageError = $"Unable to preview image: {ex.Message}";
        }
        finally
        {
            // The finally block also runs after the early return for a bad type, so the spinner is
            // always cleared and the error is rendered.
            _isPhotoLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private void ClearPendingImage()
    {
        _pendingImageFile = null;
        _pendingImagePreviewUrl = null;
        _pendingImageError = null;

        // Clearing only flags the stored image for removal when editing a product that has one;
        // for a new product it just drops the pending file.
        if (EditTarget is not null && !string.IsNullOrWhiteSpace(EditTarget.ImageUrl))
        {
            _removeExistingImage = true;
        }
    }

    private static string? NormalizeProductVideoUrl(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return null;
        }

        url = url.Trim();
        // Only absolute http or https URLs survive, returned trimmed; "youtube.com/watch" without
        // a scheme, or an ftp link, yields null.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            return null;
        }

        if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
        {
            return null;
        }

        return url;
    }

    private void AskDelete(Product p)
    {
        ProductPageErrorMessage = null;
        ProductModalErrorMessage = null;

        // The delete target shares EditTarget with the editor, so opening the editor afterwards
        // replaces it.
        EditTarget = p;
        ShowDelete = true;
    }

    private async Task ConfirmDeleteAsync()
    {
        ProductPageErrorMessage = null;
        ProductModalErrorMessage = null;

        try
        {
            if (EditTarget == null)
            {
                ShowDelete = false;
                return;
            }

            await using var db = await DbFactory.CreateDbContextAsync();

            var wid = await GetWorkspaceIdAsync(db);
            if (wid is null)
            {
                ProductModalErrorMessage = "Workspace not found.";
                return;
            }

            // The lookup is scoped to the current workspace, so an id from another workspace is
            // treated as already gone.
            var tracked = await db.Products
                .FirstOrDefaultAsync(x => x.Id == EditTarget.Id && x.WorkspaceId == wid.Value);

            // A product already removed just closes the dialog and reloads the list.
            if (tracked is null)
            {
                ShowDelete = false;
                await LoadAsync();
                return;
            }

            // Products referenced by any sale item are deactivated rather than removed, and their
            // image folder is left in place.
            var hasRecords = await db.SaleItems.AsNoTracking().AnyAsync(x => x.ProductId == tracked.Id);
            if (hasRecords)
            {
                tracked.IsActive = false;
                tracked.UpdatedUtc = DateTime.UtcNow;

                await db.SaveChangesAsync();
                await RefreshSetupStatusAsync();

                ShowDelete = false;
                await LoadAsync();
                return;
            }

            db.Products.Remove(tracked);
            await db.SaveChangesAsync();

            await RefreshSetupStatusAsync();

            // The image root is Uploads:RootPath if set, else the web root plus "uploads", else
            // "wwwroot/uploads" under the app base directory.
            var imageRoot = Config["Uploads:RootPath"];
            if (string.IsNullOrWhiteSpace(imageRoot))
            {
                var webRoot = Env.WebRootPath;
                if (string.IsNullOrWhiteSpace(webRoot))
                {
                    webRoot = Path.Combine(AppContext.BaseDirectory, "wwwroot");
                }

                imageRoot = Path.Combine(webRoot, "uploads");
            }

            // Images sit under products/{workspace id}/{product id}, so the whole folder is
            // removed with the product.
            var imageFolder = Path.Combine(
                imageRoot,
                "products",
                wid.Value.ToString(),
                tracked.Id.ToString());

            // The folder is deleted after the row is saved; if deletion throws, the product is
            // already gone, the generic catch reports it and the dialog stays open.
            if (Directory.Exists(imageFolder))
            {
                Directory.Delete(imageFolder, true);
            }

            ShowDelete = false;
            await LoadAsync();
        }
        catch (DbUpdateException ex)
        {
            // The innermost exception usually carries the database's own reason for the failed
            // delete.
            var msg = ex.GetBaseException()?.Message ?? ex.InnerException?.Message ?? ex.Message;
            ProductModalErrorMessage = $"Delete failed: {msg}";
        }
        catch (Exception ex)
        {
            ProductModalErrorMessage = $"Delete failed: {ex.Message}";
        }
    }

    // =========================
    // TAB FROM URL
    // =========================
    private void ApplyTabFromUrl()
    {
        // Parse directly from the address bar: ...?tab=products | inventory | csv
        var uri = Nav.ToAbsoluteUri(Nav.Uri);
        var query = QueryHelpers.ParseQuery(uri.Query);

        // Without a tab parameter Tab keeps its current value; any unrecognised value selects the
        // products tab.
        if (query.TryGetValue("tab", out StringValues vals))
        {
            var t = (vals.ToString() ?? "").Trim().ToLowerInvariant();

            Tab = t switch
            {
                "inventory" => ProductsTab.Inventory,
                "csv" => ProductsTab.Csv,
                _ => ProductsTab.Products
            };
        }
    }

    // =========================
    // Barcode generation
    // =========================

    private async Task<string> GenerateInternalBarcodeAsync(
    AppDbContext db,
    Guid workspaceId)
    {
        // The seed comes from the database per workspace, and this method does not check that the
        // formatted barcode is unused.
        var nextSeed = await InternalBarcodeGenerator.GetNextSeedAsync(
            db,
            workspaceId);

        return InternalBarcodeGenerator.Format(
            workspaceId,
            nextSeed);
    }

    private async Task<string> GenerateUniqueInternalBarcodeAsync(
        AppDbContext db,
        Guid workspaceId,
        int maxAttempts = 5)
    {
        // Each candidate is checked against barcodes in the same workspace; after maxAttempts
        // collisions it throws, and a maxAttempts of 0 throws at once.
        for (var attempt = 0; attempt < maxAttempts; attempt++)
        {
            var candidate = await GenerateInternalBarcodeAsync(db, workspaceId);

            var exists = await db.Products
                .AsNoTracking()
                .AnyAsync(p => p.WorkspaceId == workspaceId && p.Barcode == candidate);

            if (!exists)
                return candidate;
        }

        throw new InvalidOperationException("Unable to generate a unique internal barcode.");
    }

    private static async Task<string> GetNextVendorItemNumberAsync(
        AppDbContext db,
        Guid workspaceId,
        int vendorId,
        int locationId)
    {
        // Only numbers already used for this workspace, vendor and location are considered, so
        // each vendor and location pair numbers its items on its own.
        var usedNumbers = await db.Products
            .AsNoTracking()
            .Where(x =>
                x.WorkspaceId == workspaceId &&
                x.VendorId == vendorId &&
                x.LocationId == locationId &&
                x.VendorItemNumber != null)
            .Select(x => x.VendorItemNumber)
            .ToListAsync();

        var usedNumberSet = new HashSet<int>();

        foreach (var value in usedNumbers)
        {
            // Blank, non-numeric and non-positive values are ignored, so "ABC" or "0" never block
            // a number.
            if (!string.IsNullOrWhiteSpace(value) &&
                int.TryParse(value.Trim(), out var parsed) &&
                parsed > 0)
            {
                usedNumberSet.Add(parsed);
            }
        }

        // The first gap from 1 is taken: with "001", "002" and "004" in use, the result is 3.
        var next = 1;
        while (usedNumberSet.Contains(next))
        {
            next++;
        }

        // D3 pads to three digits, giving "003"; past 999 it yields "1000" with no padding.
        return next.ToString("D3");
    }
}
