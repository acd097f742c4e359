/*
 * Runs the vendor products page's label printing, list filtering and paging, tab switching and
 * product editor state. Label selection and per-product copy counts live in SelectedProductIds and
 * _labelCopies, and the print actions turn them into a /labels/pdf query followed by a full-page
 * navigation. ApplyFilter is where Filtered and PageItems get rebuilt from All, so the filter,
 * sort and paging handlers set their field, reset or move Page, and then call it. The editor
 * openers fill the Edit fields and set _focusNameOnRender, which OnAfterRenderAsync consumes once
 * the modal is visible.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms; 
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.EntityFrameworkCore;
using Dorderex.App.Services;
using Dorderex.Core.Labels;
using Dorderex.Data;
using Dorderex.Data.Billing;
using Dorderex.Data.Entities;
using Dorderex.UI.Layout.Vendor;
using Dorderex.UI.Services;

namespace Dorderex.UI.Pages.Vendor.Pages;

public partial class VendorProducts : ComponentBase
{
    /// <summary>
    /// A case-insensitive substring test over the whole URI, so the query string can match as well
    /// as the path.
    /// </summary>
    private bool IsPublicVendorShell =>
    Nav.Uri.Contains("/vendor-login", StringComparison.OrdinalIgnoreCase) ||
         Nav.Uri.Contains("workspaceId=", StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// Any print type other than Qr is sent as "barcode".
    /// </summary>
    private string LabelPrintTypeQueryValue =>
    SelectedLabelPrintType == LabelPrintType.Qr ? "qr" : "barcode";

    // =====================================
    // Label printing UI actions
    // =====================================
    private void OpenLabelOptions()
    {
        // light clamping
        DefaultCopies = Math.Max(1, DefaultCopies);
        // Both values are clamped to at least 1 before the dialog opens, so a zero or negative
        // value left from earlier input shows as 1.
        LabelOptions.Columns = Math.Max(1, LabelOptions.Columns);
        ShowLabelOptions = true;
    }

    private void CloseLabelOptions()
    {
        ShowLabelOptions = false;
    }

    private void ClearSelection()
    {
        SelectedProductIds.Clear();
    }

    private void ToggleSelected(int productId, ChangeEventArgs e)
    {
        // A null event or a non-bool value counts as unchecked, so the id is removed.
        var isChecked = e?.Value is bool b && b;
        if (isChecked) SelectedProductIds.Add(productId);
        else SelectedProductIds.Remove(productId);
    }

    private void ToggleSelectAllOnPage(ChangeEventArgs e)
    {
        // Only the current page's items are added or removed, and selections made on other pages
        // stay as they are.
        var isChecked = e?.Value is bool b && b;
        if (isChecked)
        {
            foreach (var p in PageItems)
                SelectedProductIds.Add(p.Id);
        }
        else
        {
            foreach (var p in PageItems)
                SelectedProductIds.Remove(p.Id);
        }
    }

    /// <summary>
    /// With no stored entry, the current default (at least 1) is written back, so the count stays
    /// fixed even if DefaultCopies changes later. For example, DefaultCopies 0 with no entry stores
    /// and returns 1.
    /// </summary>
    private int GetCopies(int productId)
    {
        if (_labelCopies.TryGetValue(productId, out var c))
            return Math.Max(1, c);

        var d = Math.Max(1, DefaultCopies);
        _labelCopies[productId] = d;
        return d;
    }

    private void SetCopies(int productId, object? value)
    {
        // Null or non-numeric input falls back to 1, and "-3" is also stored as 1.
        if (!int.TryParse(value?.ToString(), out var c)) c = 1;
        _labelCopies[productId] = Math.Max(1, c);
    }

    /// <summary>
    /// Fills in only products that have no entry, so counts the user already set are kept.
    /// </summary>
    private void SeedCopiesDefaults()
    {
        var d = Math.Max(1, DefaultCopies);
        foreach (var p in All)
        {
            if (!_labelCopies.ContainsKey(p.Id))
                _labelCopies[p.Id] = d;
        }
    }

    /// <summary>
    /// Unlike SeedCopiesDefaults, this overwrites existing counts, but only for selected ids.
    /// </summary>
    private void ApplyDefaultCopiesToSelection()
    {
        var d = Math.Max(1, DefaultCopies);
        foreach (var id in SelectedProductIds)
            _labelCopies[id] = d;
    }

    /// <summary>Appends <c>workspaceId</c> for product-site navigation; omit when empty.</summary>
    private string AddWorkspaceToUrl(string url)
    {
        var wid = _vendorCtx?.WorkspaceId;
        if (wid is null || wid.Value == Guid.Empty)
            return url;

        // For example, "/labels/pdf?ids=5" gets "&workspaceId=…", while "/vendor/products" gets
        // "?workspaceId=…".
        var separator = url.Contains('?') ? '&' : '?';
        return $"{url}{separator}workspaceId={wid.Value}";
    }

    private async Task PrintOneLabelAsync(Product p)
    {
        // Refreshes _vendorCtx so AddWorkspaceToUrl uses the current workspace, and prints nothing
        // when there is no context.
        if (!await EnsureVendorContextAsync())
            return;

        var copies = GetCopies(p.Id);
        // The copies value is "id=count" escaped. For example, product 42 with 3 copies gives
        // ids=42&copies=42%3D3&type=barcode.
        var url = $"/labels/pdf?ids={p.Id}&copies={Uri.EscapeDataString($"{p.Id}={copies}")}&type={Uri.EscapeDataString(LabelPrintTypeQueryValue)}";
        // forceLoad makes the browser issue a real request instead of routing inside the app, so
        // the PDF response replaces the page.
        Nav.NavigateTo(AddWorkspaceToUrl(url), forceLoad: true);
    }

    private async Task PrintSelectedLabelsAsync()
    {
        if (!await EnsureVendorContextAsync())
            return;

        // Iterates All instead of the selection, so selected ids not in the loaded list are
        // dropped and the order follows All.
        var selected = All.Where(x => SelectedProductIds.Contains(x.Id)).ToList();
        // An empty selection returns without navigating and without a message.
        if (selected.Count == 0)
            return;

        var ids = string.Join(",", selected.Select(x => x.Id));
        // For example, products 7 (2 copies) and 9 (1 copy) give ids "7,9" and copies "7=2,9=1",
        // and both are escaped before joining.
        var copies = string.Join(",", selected.Select(x => $"{x.Id}={GetCopies(x.Id)}"));

        var url = $"/labels/pdf?ids={Uri.EscapeDataString(ids)}&copies={Uri.EscapeDataString(copies)}&type={Uri.EscapeDataString(LabelPrintTypeQueryValue)}";
        Nav.NavigateTo(AddWorkspaceToUrl(url), forceLoad: true);
    }

    private string LookupCodePreview
    {
        get
        {
            // The preview stays empty until a location is chosen, the item number is not blank,
            // and that location exists in LocationOptions.
            if (!EditLocationId.HasValue)
                return "";

            if (string.IsNullOrWhiteSpace(EditVendorItemNumber))
                return "";

            var loc = LocationOptions.FirstOrDefault(x => x.Id == EditLocationId.Value);
            if (loc is null)
                return "";

            return VendorTagCode.Build(loc.LocationCode, EditVendorItemNumber.Trim());
        }
    }
    // Total pages calc
    private int TotalPages => Math.Max(1, (int)Math.Ceiling(Filtered.Count / (double)PageSize));
    private bool HasCsvLoaded => CsvPreview.Count > 0;

    /// <summary>
    /// All three step flags equal HasCsvLoaded, so step one is done and steps two and three are
    /// active as soon as one preview row exists.
    /// </summary>
    private bool CsvStep1Done => HasCsvLoaded;
    private bool CsvStep2Active => HasCsvLoaded;
    private bool CsvStep3Active => HasCsvLoaded;

    /// <summary>
    /// Only active products count toward the plan limit.
    /// </summary>
    private int ActiveVendorProductCount =>
        All.Count(x => x.IsActive);

    /// <summary>
    /// No limit means adding is always allowed. With a limit of 25 and 25 active products,
    /// CanAddMoreProducts is false and IsAtProductLimit is true.
    /// </summary>
    private bool CanAddMoreProducts =>
        !VendorProductLimit.HasValue || ActiveVendorProductCount < VendorProductLimit.Value;

    private bool IsAtProductLimit =>
        VendorProductLimit.HasValue && ActiveVendorProductCount >= VendorProductLimit.Value;

    /// <summary>
    /// Without a limit this returns int.MaxValue, and Math.Max keeps it at 0 when active products
    /// exceed the limit, for example 30 active against 25.
    /// </summary>
    private int ProductsRemaining =>
        VendorProductLimit.HasValue
            ? Math.Max(0, VendorProductLimit.Value - ActiveVendorProductCount)
            : int.MaxValue;

    /// <summary>
    /// "N0" adds the culture's group separator, so 1000 shows as "1,000" under en-US.
    /// </summary>
    private string VendorProductLimitLabel =>
        VendorProductLimit.HasValue
            ? VendorProductLimit.Value.ToString("N0")
            : "Unlimited";

    protected override async Task OnInitializedAsync()
    {
        // Tab is set from the query before LoadAsync runs.
        ApplyTabFromUrl();
        await LoadAsync();
    }

    protected override void OnInitialized()
    {
        // Blazor calls OnInitialized before OnInitializedAsync, so the title is set before any
        // loading starts.
        TitleService.Set("Products");
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // After the modal is rendered, move focus to Name input if requested
        if (_focusNameOnRender && ShowEditor)
        {
            // The flag is cleared before awaiting so later renders don't steal focus again, and
            // while the editor is hidden the request waits for a render where it is shown.
            _focusNameOnRender = false;
            await NameInputRef.FocusAsync();
        }
    }   
    private async Task<bool> EnsureVendorContextAsync()
    {
        // Overwrites _vendorCtx on every call, and a null result makes callers stop.
        _vendorCtx = await VendorPortalContext.GetCurrentAsync();
        return _vendorCtx is not null;
    }
    private void ApplyTabFromUrl()
    {
        // A missing "tab" keeps the current Tab, and unknown values select Products. For example,
        // "?tab= CSV" is trimmed and lowercased to Csv.
        var uri = Nav.ToAbsoluteUri(Nav.Uri);
        var query = QueryHelpers.ParseQuery(uri.Query);

        if (!query.TryGetValue("tab", out var tabValue))
            return;

        var tab = tabValue.ToString().Trim().ToLowerInvariant();

        Tab = tab switch
        {
            "inventory" => ProductsTab.Inventory,
            "csv" => ProductsTab.Csv,
            _ => ProductsTab.Products
        };
    }

    private void SetTab(ProductsTab tab)
    {
        // Switching tabs returns to page one, reapplies filters and clears both error messages.
        Tab = tab;
        Page = 1;
        ApplyFilter();
        ProductPageErrorMessage = null;
        ProductModalErrorMessage = null;

        var tabValue = tab switch
        {
            ProductsTab.Inventory => "inventory",
            ProductsTab.Csv => "csv",
            _ => "products"
        };

        // The Products tab uses the bare path, so the default view has no tab parameter.
        var url = tab == ProductsTab.Products
            ? "/vendor/products"
            : $"/vendor/products?tab={Uri.EscapeDataString(tabValue)}";

        if (ShouldPreserveWorkspaceIdInVendorUrls())
            url = AddWorkspaceToUrl(url);

        // replace: true overwrites the current history entry, so tab switches add no back-button
        // steps, and forceLoad false keeps component state.
        Nav.NavigateTo(url, forceLoad: false, replace: true);
    }

    /// <summary>
    /// Apex hosts rely on the vendor shell cookie, so <c>workspaceId</c> is only kept in URLs on other hosts.
    /// </summary>
    private bool ShouldPreserveWorkspaceIdInVendorUrls()
    {
        var host = Nav.ToAbsoluteUri(Nav.Uri).Host.ToLowerInvariant();
        if (host is "dorderex.com" or "www.dorderex.com" || host.Contains("localhost"))
            return false;

        // A null context still returns true, and in that case AddWorkspaceToUrl leaves the URL
        // unchanged. Only an empty Guid or the listed hosts return false.
        var ws = _vendorCtx?.WorkspaceId;
        return ws is null || ws.Value != Guid.Empty;
    }

    private void RebuildSubcategoryOptions()
    {
        // Options come from All, not the filtered list. Distinct keeps the first casing seen, and
        // the result is sorted with the default comparer.
        IEnumerable<Product> q = All;

        // Respect current category filter when choosing subcategory options
        if (!string.IsNullOrWhiteSpace(CategoryFilter))
            q = q.Where(x => string.Equals(x.Category, CategoryFilter, StringComparison.OrdinalIgnoreCase));

        SubcategoryOptions = q
            .Where(x => !string.IsNullOrWhiteSpace(x.Subcategory))
            .Select(x => x.Subcategory!.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(x => x)
            .ToList();
    }
    // =========================
    // Filtering / pagination / sorting
    // =========================
    private void ApplyFilter()
    {
        IEnumerable<Product> q = All;

        if (!string.IsNullOrWhiteSpace(Search))
        {
            // Search is a case-insensitive substring match on any of six fields, and null fields
            // never match.
            q = q.Where(p =>
                (p.Name?.Contains(Search, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (p.Description?.Contains(Search, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (p.Barcode?.Contains(Search, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (p.LookupCode?.Contains(Search, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (p.Category?.Contains(Search, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (p.Subcategory?.Contains(Search, StringComparison.OrdinalIgnoreCase) ?? false)
            );
        }

        if (!string.IsNullOrWhiteSpace(CategoryFilter))
            q = q.Where(p => string.Equals(p.Category, CategoryFilter, StringComparison.OrdinalIgnoreCase));

        if (!string.IsNullOrWhiteSpace(SubcategoryFilter))
            q = q.Where(p => string.Equals(p.Subcategory, SubcategoryFilter, StringComparison.OrdinalIgnoreCase));

        // A non-numeric LocationFilter is ignored, not treated as a failed match.
        if (!string.IsNullOrWhiteSpace(LocationFilter) && int.TryParse(LocationFilter, out var locationId))
            q = q.Where(p => p.LocationId == locationId);

        // Unrecognised values, including "", leave the list unfiltered, and the same holds for the
        // featured and online filters.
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

        // The default sort is by name, and the price and newest sorts have no tie-breaker.
        q = Sort switch
        {
            "category" => q.OrderBy(p => p.Category).ThenBy(p => p.Subcategory).ThenBy(p => p.Name),
            "price_desc" => q.OrderByDescending(p => p.Price),
            "price_asc" => q.OrderBy(p => p.Price),
            "newest" => q.OrderByDescending(p => p.CreatedUtc),
            "stock_asc" => q.OrderBy(p => p.OnHand).ThenBy(p => p.Name),
            "stock_desc" => q.OrderByDescending(p => p.OnHand).ThenBy(p => p.Name),
            _ => q.OrderBy(p => p.Name)
        };

        Filtered = q.ToList();
        // Clamps Page after filtering. With 23 results and PageSize 10, TotalPages is 3, so Page 5
        // becomes 3, and an empty list gives TotalPages 1 and Page 1.
        Page = Math.Max(1, Math.Min(Page, TotalPages));
        // Page 3 skips (3-1)*10 = 20 and takes the remaining 3 items.
        PageItems = Filtered.Skip((Page - 1) * PageSize).Take(PageSize).ToList();
    }

    private void OnSearchInput(ChangeEventArgs e)
    {
        Search = e.Value?.ToString() ?? "";
        Page = 1;
        ApplyFilter();
    }

    private void OnSort(ChangeEventArgs e)
    {
        // A null value becomes "name", which also falls to ApplyFilter's default branch.
        Sort = e.Value?.ToString() ?? "name";
        Page = 1;
        ApplyFilter();
    }

    private void OnCategoryFilter(ChangeEventArgs e)
    {
        CategoryFilter = e.Value?.ToString() ?? "";
        Page = 1;
        // Subcategory options are rebuilt for the new category, but SubcategoryFilter keeps its
        // value and still applies alongside it.
        RebuildSubcategoryOptions();
        ApplyFilter();
    }

    private void OnSubcategoryFilter(ChangeEventArgs e)
    {
        SubcategoryFilter = e.Value?.ToString() ?? "";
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

    private void OnLocationFilter(ChangeEventArgs e)
    {
        LocationFilter = e.Value?.ToString() ?? "";
        Page = 1;
        ApplyFilter();
    }

    private void PrevPage()
    {
        // Both paging handlers move only within 1..TotalPages and refilter so PageItems follows.
        if (Page > 1)
        {
            Page--;
            ApplyFilter();
        }
    }

    private void NextPage()
    {
        if (Page < TotalPages)
        {
            Page++;
            ApplyFilter();
        }
    }

    /// <summary>
    /// Case and whitespace are ignored: " Pro " becomes "growth", the three current names map to
    /// themselves, and anything else, null included, becomes "".
    /// </summary>
    private static string NormalizePlan(string? plan) =>
        (plan ?? "").Trim().ToLowerInvariant() switch
        {
            "starter" => "essential",
            "pro" => "growth",
            "business" => "marketplace",

            "essential" => "essential",
            "growth" => "growth",
            "marketplace" => "marketplace",

            _ => ""
        };

    private static int? GetVendorProductLimit(string normalizedPlan) =>
        PlanLimits.GetVendorProductLimit(normalizedPlan);

    /// <summary>
    /// Also clears the flag to remove the existing image, so a removal chosen in one editor session
    /// does not carry into the next.
    /// </summary>
    private void ResetPendingImageState()
    {
        _pendingImageFile = null;
        _pendingImagePreviewUrl = null;
        _pendingImageError = null;
        _isPhotoLoading = false;
        _removeExistingImage = false;
    }

    // =========================
    // Actions
    // =========================
    private void OpenAdd()
    {
        // The limit is checked before anything is reset, so at the limit the editor stays closed
        // and only the page-level message is shown.
        ProductModalErrorMessage = null;

        if (!CanAddMoreProducts)
        {
            ProductPageErrorMessage = $"You have reached the vendor product limit of {VendorProductLimitLabel} products for this plan.";
            return;
        }

        ProductPageErrorMessage = null;
        ProductModalErrorMessage = null;

        EditTarget = null;
        EditName = "";
        EditDescription = "";
        EditBarcode = "";
        EditPrice = 0m;
        EditOnHand = 0;
        EditActive = true;
        EditCategory = "";
        EditSubcategory = "";
        // New products start at the vendor's default location, which also feeds LookupCodePreview.
        EditLocationId = DefaultVendorLocationId;
        EditVendorItemNumber = "";
        EditYouTubeUrl = "";
        EditShowOnVendorWebsite = true;
        EditFeaturedOnVendorWebsite = false;

        // Photo picker reset for new product
        ResetPendingImageState();

        ShowEditor = true;

        // focus Name after modal renders
        _focusNameOnRender = true;
    }

    private void OpenEdit(Product p)
    {
        ProductPageErrorMessage = null;
        ProductModalErrorMessage = null;
        
        // Fields are copied into Edit buffers, so closing the editor leaves p as it was. A null
        // location falls back to the default location.
        EditTarget = p;
        EditName = p.Name ?? "";
        EditDescription = p.Description ?? "";
        EditBarcode = p.Barcode ?? "";
        EditPrice = p.Price;
        EditOnHand = p.OnHand;
        EditActive = p.IsActive;
        EditCategory = p.Category ?? "";
        EditSubcategory = p.Subcategory ?? "";
        EditLocationId = p.LocationId ?? DefaultVendorLocationId;
        EditVendorItemNumber = p.VendorItemNumber ?? "";
        EditYouTubeUrl = p.YouTubeUrl ?? "";
        EditShowOnVendorWebsite = p.ShowOnline;
        EditFeaturedOnVendorWebsite = p.IsFeatured;

        ResetPendingImageState();

        ShowEditor = true;
        _focusNameOnRender = true;
    }

    private void GoToProductLookup()
    {
        ShowPriceCheckModal = true;
    }

    private void ClosePriceCheckModal()
    {
        ShowPriceCheckModal = false;
    }
    private void AskDelete(Product p)
    {
        ProductModalErrorMessage = null;
        // Reuses EditTarget as the delete target, replacing any product the editor was holding.
        EditTarget = p;
        ShowDelete = true;
    }

    private void CloseEditor()
    {
        // EditTarget is left set, and only the modal error and the photo picker state are cleared.
        ShowEditor = false;
        ProductModalErrorMessage = null;
        ResetPendingImageState();
    }

    private void ClearSearch()
    {
        // Same path as a search input of "": back to page one with the filter reapplied.
        Search = "";
        Page = 1;
        ApplyFilter();
    }
}
