/*
 * Loads and derives the state the owner products page renders, with the Blazor warning about
 * assigning component parameters outside their component suppressed. On initialization it checks
 * authentication and the product-management permission and applies the tab from the URL. LoadAsync
 * then opens a database context, resolves the workspace, may redirect to onboarding, sets the plan
 * limit and vendor flags, and reads active vendors, active locations and all workspace products.
 * The All list feeds the category options and ApplyFilter, whose Filtered list drives paging, and
 * the computed properties read this shared state to gate vendor tags, CSV export and the product
 * limit.
 */
#pragma warning disable BL0005

using Dorderex.App.Services;
using Dorderex.Data;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.JSInterop;

namespace Dorderex.UI.Pages.Owner.Pages;

public partial class Products : ComponentBase
{
    /// <summary>
    /// Casting to double avoids integer division, and the result is at least one page: 45 filtered
    /// items with a PageSize of 20 give ceil(2.25) = 3, and 0 items give 1.
    /// </summary>
    private int TotalPages => Math.Max(1, (int)Math.Ceiling(Filtered.Count / (double)PageSize));
    /// <summary>
    /// Any label type other than Qr maps to the barcode query value.
    /// </summary>
    private string LabelPrintTypeQueryValue =>
    SelectedLabelPrintType == LabelPrintType.Qr ? "qr" : "barcode";

    /// <summary>
    /// Returns an empty string unless vendor tagging is allowed, vendors or locations exist, a
    /// location and a non-blank vendor item number are chosen, and that location is among the
    /// loaded ones; only then is the code built from the location code and item number.
    /// </summary>
    private string LookupCodePreview
    {
        get
        {
            // Urban+ does not support vendor tags
            if (!_canUseVendorTagging)
                return "";

            // Starter (or any plan with no vendors/locations configured)
            if (!HasVendorSetup)
                return "";

            // Paid plans without a selected vendor/location
            if (!EditLocationId.HasValue || string.IsNullOrWhiteSpace(EditVendorItemNumber))
                return "";

            // LocationOptions holds only active locations, so an edit location that is not among
            // them gives an empty preview.
            var loc = LocationOptions.FirstOrDefault(x => x.Id == EditLocationId.Value);
            if (loc is null)
                return "";

            return Dorderex.App.Services.VendorTagCode.Build(loc.LocationCode, EditVendorItemNumber);
        }
    }

    private bool HasCsvLoaded => CsvPreview.Count > 0;

    /// <summary>
    /// int.MaxValue serves as the marker for a plan with no product limit.
    /// </summary>
    private bool IsUnlimited => ProductLimit == int.MaxValue;

    /// <summary>
    /// Counts across All, not only the filtered list, and counts only products whose IsActive is
    /// true.
    /// </summary>
    private int ActiveProductCount =>
        All.Count(x => x.IsActive == true);

    private int ProductsRemaining
    {
        get
        {
            if (IsUnlimited)
                return int.MaxValue;

            // Clamped at zero, so 55 active products against a limit of 50 shows 0 rather than -5.
            return Math.Max(0, ProductLimit - ActiveProductCount);
        }
    }

    /// <summary>
    /// Unlimited plans are never at the limit, and reaching the limit exactly already counts as
    /// being at it.
    /// </summary>
    private bool IsAtProductLimit =>
        !IsUnlimited && ActiveProductCount >= ProductLimit;

    /// <summary>
    /// True only when the current URL carries a parseable, non-empty workspaceId query value.
    /// </summary>
    private bool IsPublicOwnerMode => GetWorkspaceIdFromUrl().HasValue;

    /// <summary>
    /// Local host may always export; otherwise the plan name is matched case-insensitively against
    /// the listed names, and any other name, null included, denies export.
    /// </summary>
    private bool CanExportCsv
    {
        get
        {
            // Allow local host early access.
            if (IsRunningLocalHost) return true;

            // Allow paid plans
            return string.Equals(PlanName, "Essential", StringComparison.OrdinalIgnoreCase)
                || string.Equals(PlanName, "Growth", StringComparison.OrdinalIgnoreCase)
                || string.Equals(PlanName, "Marketplace", StringComparison.OrdinalIgnoreCase)

                // Local plans
                || string.Equals(PlanName, "Local", StringComparison.OrdinalIgnoreCase)
                || string.Equals(PlanName, "Local Basic", StringComparison.OrdinalIgnoreCase)
                || string.Equals(PlanName, "Local Vendor Market", StringComparison.OrdinalIgnoreCase)
                || string.Equals(PlanName, "Local Basic + Sync", StringComparison.OrdinalIgnoreCase)
                || string.Equals(PlanName, "Local Vendor Market + Sync", StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Both redirects force a full load and return before LoadAsync, so no data is read when the
    /// user is not signed in or lacks the product-management permission.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var authState = await AuthProvider.GetAuthenticationStateAsync();

        if (authState?.User?.Identity?.IsAuthenticated != true)
        {
            Nav.NavigateTo("/login", true);
            return;
        }

        if (!Dorderex.UI.Security.DorderexPermissions.CanManageProducts(authState.User))
        {
            Nav.NavigateTo(BuildOwnerUrl("/owner/pos"), true);
            return;
        }

        ApplyTabFromUrl();
        await LoadAsync();
    }

    /// <summary>
    /// Blazor runs this before OnInitializedAsync, so the title is set before the authentication
    /// check awaits.
    /// </summary>
    protected override void OnInitialized()
    {
        TitleService.Set("Products");
    }

    /// <summary>
    /// All three CSV step flags follow whether any preview rows have been loaded.
    /// </summary>
    private bool CsvStep1Done => HasCsvLoaded;
    private bool CsvStep2Active => HasCsvLoaded;
    private bool CsvStep3Active => HasCsvLoaded;

    /// <summary>
    /// Without vendor setup the label is Confirm Import; otherwise it names whichever of vendors
    /// and locations exist.
    /// </summary>
    private string CsvStep2Label
    {
        get
        {
            if (!HasVendorSetup) return "Confirm Import";

            var hasVendors = VendorOptions.Any();
            var hasLocations = LocationOptions.Any();

            if (hasVendors && hasLocations) return "Assign Vendor & Location";
            if (hasVendors) return "Assign Vendor";
            if (hasLocations) return "Assign Location";
            return "Confirm Import";
        }
    }

    /// <summary>
    /// The flag is cleared before awaiting so a render during the await does not focus again, and
    /// focus waits until the editor is shown and NameInputRef has been attached.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_focusNameOnRender && ShowEditor)
        {
            _focusNameOnRender = false;
            await NameInputRef.FocusAsync();
        }
    }

    /// <summary>
    /// Resets to page 1 and refilters, clears both error messages, and clears the CSV status only
    /// when returning to Products.
    /// </summary>
    private void SetTab(ProductsTab tab)
    {
        Tab = tab;
        Page = 1;
        ApplyFilter();

        ProductPageErrorMessage = null;
        ProductModalErrorMessage = null;
        if (tab == ProductsTab.Products) CsvStatusMessage = null;

        var tabValue = tab switch
        {
            ProductsTab.Inventory => "inventory",
            ProductsTab.Csv => "csv",
            _ => "products"
        };

        // Products uses the bare path; other tabs append the tab value with & when BuildOwnerUrl
        // already added workspaceId, giving for example /owner/products?workspaceId=...&tab=csv.
        var target = tab == ProductsTab.Products
            ? BuildOwnerUrl("/owner/products")
            : BuildOwnerUrl("/owner/products") + (BuildOwnerUrl("/owner/products").Contains('?') ? "&" : "?") + $"tab={Uri.EscapeDataString(tabValue)}";

        // Replacing the history entry without a forced load keeps the component alive and adds no
        // back-button step per tab switch.
        Nav.NavigateTo(target, forceLoad: false, replace: true);
    }

    /// <summary>
    /// Clicks the element with id csvUpload through JS interop so the browser opens its file
    /// picker.
    /// </summary>
    private async Task TriggerFileUpload()
    {
        await JS.InvokeVoidAsync("eval", "document.getElementById('csvUpload').click()");
    }

    /// <summary>
    /// A missing, unparseable or empty GUID all yield null.
    /// </summary>
    private Guid? GetWorkspaceIdFromUrl()
    {
        var uri = Nav.ToAbsoluteUri(Nav.Uri);
        var query = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(uri.Query);

        if (query.TryGetValue("workspaceId", out var raw) &&
            Guid.TryParse(raw.ToString(), out var workspaceId) &&
            workspaceId != Guid.Empty)
            return workspaceId;

        return null;
    }
    /// <summary>
    /// Adds workspaceId as the first query parameter, so the path must carry no query of its own;
    /// with no stored workspace the path is returned unchanged, which holds for links built before
    /// LoadAsync sets it.
    /// </summary>
    private string BuildOwnerUrl(string path)
    {
        if (_workspaceId is null || _workspaceId.Value == Guid.Empty)
            return path;

        return $"{path}?workspaceId={_workspaceId.Value}";
    }

    private async Task RefreshSetupStatusAsync()
    {
        try
        {
            await SetupStatus.RefreshAsync();
        }
        catch
        {
            // Best-effort only. Product loading should still continue if refresh fails.
        }
    }
    /// <summary>
    /// The finally block hides the overlay and resets IsLoading on every exit, including the early
    /// returns for a missing workspace and the onboarding redirect.
    /// </summary>
    private async Task LoadAsync()
    {
        ProductPageErrorMessage = null;
        ProductModalErrorMessage = null;

        IsLoading = true;
        LoadingState.Show("Dorderex is preparing your data.");

        try
        {
            // The context is disposed when the try block exits.
            await using var db = await DbFactory.CreateDbContextAsync();

            // A missing workspace stops loading with a page error and leaves the previously loaded
            // lists untouched.
            var workspaceId = await GetWorkspaceIdAsync(db);
            if (workspaceId is null)
            {
                ProductPageErrorMessage = "Workspace could not be determined for this user.";
                return;
            }

            _workspaceId = workspaceId.Value;

            // Re-check setup status on this page too, so fresh signups are redirected to setup
            // even if the layout cached an older state.
            await SetupStatus.InvalidateAndRefreshAsync();
            // A from=start query value lets a workspace with incomplete setup stay on this page
            // instead of being sent to onboarding.
            var cameFromStart =
    Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(Nav.ToAbsoluteUri(Nav.Uri).Query)
        .TryGetValue("from", out var fromValue) &&
    string.Equals(fromValue.ToString(), "start", StringComparison.OrdinalIgnoreCase);

            if (!SetupStatus.IsSetupComplete && !cameFromStart)
            {
                Nav.NavigateTo(BuildOwnerUrl("/onboarding"), true);
                return;
            }
            try
            {
                // If plan lookup or limit resolution throws, the catch applies the null plan and
                // the vendor flags keep whatever values they already held.
                var effectivePlanKey = await GetEffectivePlanKeyAsync(db, _workspaceId.Value);
                ResolveProductLimit(effectivePlanKey);

                // Vendor tags are allowed on all non-Urban plans.
                // Urban is the only tier without vendor tagging/accounting.
                _canUseVendorOps =
                    string.Equals(PlanName, "Essential", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(PlanName, "Growth", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(PlanName, "Marketplace", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(PlanName, "Local", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(PlanName, "Local Basic", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(PlanName, "Local Vendor Market", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(PlanName, "Local Basic + Sync", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(PlanName, "Local Vendor Market + Sync", StringComparison.OrdinalIgnoreCase);

                // Tagging uses the same plan check as vendor operations.
                _canUseVendorTagging = _canUseVendorOps;
            }
            catch
            {
                // Fail safe to Urban limits + no vendor tagging.
                ResolveProductLimit(null);
            }

            // Vendors (Active only)
            VendorOptions = await db.Vendors
                .AsNoTracking()
                .Where(x => x.WorkspaceId == _workspaceId.Value && x.IsActive)
                .OrderBy(x => x.DisplayName)
                .ToListAsync();

            // Locations (Active only)
            LocationOptions = await db.Locations
                .AsNoTracking()
                .Where(x => x.WorkspaceId == _workspaceId.Value && x.IsActive)
                .OrderBy(x => x.LocationCode)
                .ToListAsync();

            // Either active vendors or active locations count as vendor setup; with neither, both
            // filters are cleared before ApplyFilter runs.
            HasVendorSetup = VendorOptions.Count > 0 || LocationOptions.Count > 0;

            if (!HasVendorSetup)
            {
                VendorFilter = "";
                LocationFilter = "";
            }

            // Products
            All = await db.Products
                .AsNoTracking()
                .Include(p => p.Vendor)
                .Include(p => p.Location)
                .Where(p => p.WorkspaceId == _workspaceId.Value)
                .ToListAsync();

            // Order matters: category options come from the fresh All list and may clear a stale
            // subcategory filter before ApplyFilter uses it, and copy defaults are seeded last.
            BuildCategoryOptions();
            ApplyFilter();
            SeedCopiesDefaults();
        }
        catch (Exception ex)
        {
            // On failure all three lists are emptied so no stale rows show beside the error.
            ProductPageErrorMessage = $"Unable to load products: {ex.Message}";
            All = new();
            Filtered = new();
            PageItems = new();
        }
        finally
        {
            LoadingState.Hide();
            IsLoading = false;
        }
    }

    /// <summary>
    /// Values are trimmed, blanks dropped, duplicates removed ignoring case (the first spelling met
    /// is kept) and sorted with the default string comparer.
    /// </summary>
    private void BuildCategoryOptions()
    {
        CategoryOptions = All
            .Select(p => (p.Category ?? "").Trim())
            .Where(s => !string.IsNullOrWhiteSpace(s))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(s => s)
            .ToList();

        AllSubcategoryOptions = All
            .Select(p => (p.Subcategory ?? "").Trim())
            .Where(s => !string.IsNullOrWhiteSpace(s))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(s => s)
            .ToList();

        RebuildSubcategoryOptions();
    }

    /// <summary>
    /// With no category selected, the subcategory options and filter are cleared; otherwise only
    /// subcategories of products in that category, compared trimmed and case-insensitively, are
    /// offered.
    /// </summary>
    private void RebuildSubcategoryOptions()
    {
        var cat = (CategoryFilter ?? "").Trim();

        if (string.IsNullOrWhiteSpace(cat))
        {
            SubcategoryOptions = new();
            SubcategoryFilter = "";
            return;
        }

        SubcategoryOptions = All
            .Where(p => string.Equals((p.Category ?? "").Trim(), cat, StringComparison.OrdinalIgnoreCase))
            .Select(p => (p.Subcategory ?? "").Trim())
            .Where(s => !string.IsNullOrWhiteSpace(s))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(s => s)
            .ToList();

        // A selected subcategory not offered under the current category is reset, so switching
        // from Drinks to Snacks drops a Soda filter.
        if (!string.IsNullOrWhiteSpace(SubcategoryFilter) &&
            !SubcategoryOptions.Any(s => string.Equals(s, SubcategoryFilter, StringComparison.OrdinalIgnoreCase)))
        {
            SubcategoryFilter = "";
        }
    }
}
