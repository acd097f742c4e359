/*
 * Holds the filter, paging, label-printing, product editor and CSV-import behaviour of the vendor
 * products page, as one part of the partial VendorProducts component. OnInitializedAsync resolves
 * the signed-in user's vendor, active membership workspace and display settings, then LoadAsync
 * fills All and LocationOptions, which the filter handlers, paging, label selection and editor all
 * read. SaveAsync and ConfirmDeleteAsync write through Ctx scoped to the resolved workspace and
 * vendor, notify subscribers when the vendor's online store is active, and reload the list. The
 * CSV path reads the upload into CsvBytes, previews it through ProductCsvImportService, and
 * imports only after the preview reports no mismatch and no invalid row.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Dorderex.App.Services.Vendors;
using Dorderex.Core.Models.Vendors;
using Dorderex.Core.Services;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.Data.Services.Products;
using System.Data;
using System.Globalization;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.JSInterop;

namespace Dorderex.UI.Pages.Vendor.Pages
{
    [Authorize]
    [Layout(typeof(Layout.Vendor.VendorLayout))]
    public partial class VendorProducts
    {
        /// <summary>
        /// Prefixes the workspace currency symbol to a two-decimal invariant-culture number, so
        /// 1234.5 becomes the symbol followed by "1,234.50" whatever the browser culture is.
        /// </summary>
        private string FormatMoney(decimal amount)
        => $"{_workspaceCurrencySymbol}{amount.ToString("N2", CultureInfo.InvariantCulture)}";
        // ----------------------------
        // Tabs
        // ----------------------------
        public enum ProductsTab
        {
            Products,
            Inventory,
            Csv
        }

        /// <summary>
        /// Selecting the tab that is already shown returns early, so any CSV preview in progress is
        /// kept; switching to a different tab clears the CSV import state before the tab changes.
        /// </summary>
        private void SetTab(ProductsTab next)
        {
            if (Tab == next) return;
            ResetCsvImportState();
            Tab = next;
        }

        /// <summary>
        /// True only while OpenEdit is opening the editor, so the markup can show a photo spinner
        /// for that one render pass.
        /// </summary>
        private bool _isPhotoLoading;

        // ----------------------------
        // Actions
        // ----------------------------
        private async Task PrintOneLabelAsync(Product p)
        {
            // Prints a label for a single product by passing it to PrintOne, which wraps it in a
            // one-element array for PrintLabelAsync.
            await PrintOne(p);
            return;
        }

        // ----------------------------
        // OnInitialized
        // ----------------------------
        protected override async Task OnInitializedAsync()
        {
            // Each step depends on the one before it: the user gives the vendor id, the vendor and
            // user give the active membership, the membership gives the workspace, and the
            // workspace row gives the UI context. Any failed step clears IsLoading and returns
            // without loading products, so the page shows empty rather than loading forever.
            var user = (await AuthStateTask)?.User;
            if (user is null || !user.Identity?.IsAuthenticated == true)
            {
                IsLoading = false;
                return;
            }

            _vendorId = await ResolveVendorIdAsync(user);
            if (_vendorId == 0)
            {
                IsLoading = false;
                return;
            }

            // Only an active VendorUsers row for this vendor and this user counts; an inactive or
            // missing membership leaves the workspace id empty and stops initialisation below.
            var membership = await Ctx.VendorUsers
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.VendorId == _vendorId && x.UserId == user.GetUserId() && x.IsActive);

            _workspaceId = membership?.WorkspaceId ?? Guid.Empty;

            if (_workspaceId == Guid.Empty)
            {
                IsLoading = false;
                return;
            }

            var workspace = await Ctx.Workspaces
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Id == _workspaceId);

            // The UI context supplies the shell mode, display time zone and currency symbol that
            // FormatMoney and date display read later.
            _uiContext = CreateVendorUiContext(_workspaceId, _vendorId, workspace);
            IsPublicVendorShell = _uiContext.IsPublicShell;

            _workspaceDisplayTimeZoneId = _uiContext.DisplayTimeZoneId;
            _workspaceCurrencySymbol = _uiContext.CurrencySymbol;

            // Prevent filter breakage
            ProductPageErrorMessage = string.Empty;
            // All is set to an empty list before loading, so filters that enumerate it never meet
            // null while the load is in flight.
            All = new List<Product>();

            // The product list is loaded before the plan limit; OpenAdd and SaveAsync call
            // LoadVendorProductLimitAsync again themselves, so the count stays current after later
            // changes.
            await LoadAsync();
            await LoadVendorProductLimitAsync();
        }

        // ----------------------------
        // Actions
        // ----------------------------
        private void OnSearchInput(ChangeEventArgs e)
        {
            // Every filter, sort and search handler resets Page to 1, because a narrower result
            // set can have fewer pages than the page being shown; each also clears the page error
            // message.
            Search = e.Value?.ToString() ?? string.Empty;
            Page = 1;
            ProductPageErrorMessage = string.Empty;
        }

        private void ClearSearch()
        {
            Search = string.Empty;
            Page = 1;
            ProductPageErrorMessage = string.Empty;
        }

        private void OnCategoryFilter(ChangeEventArgs e)
        {
            // A null event value falls back to "All", the same sentinel the filters use for no
            // filtering.
            CategoryFilter = e.Value?.ToString() ?? "All";
            // The subcategory is reset because a subcategory chosen under the previous category
            // may not exist under the new one.
            SubcategoryFilter = "All"; // reset subcategory
            Page = 1;
            ProductPageErrorMessage = string.Empty;
        }

        private void OnSubcategoryFilter(ChangeEventArgs e)
        {
            SubcategoryFilter = e.Value?.ToString() ?? "All";
            Page = 1;
            ProductPageErrorMessage = string.Empty;
        }

        private void OnStatusFilter(ChangeEventArgs e)
        {
            StatusFilter = e.Value?.ToString() ?? "All";
            Page = 1;
            ProductPageErrorMessage = string.Empty;
        }

        private void OnFeaturedFilter(ChangeEventArgs e)
        {
            FeaturedFilter = e.Value?.ToString() ?? "All";
            Page = 1;
            ProductPageErrorMessage = string.Empty;
        }

        private void OnOnlineFilter(ChangeEventArgs e)
        {
            OnlineFilter = e.Value?.ToString() ?? "All";
            Page = 1;
            ProductPageErrorMessage = string.Empty;
        }

        private void OnSort(ChangeEventArgs e)
        {
            // Sorting falls back to "name" when the event carries no value.
            Sort = e.Value?.ToString() ?? "name";
            Page = 1;
            ProductPageErrorMessage = string.Empty;
        }

        private void OnLocationFilter(ChangeEventArgs e)
        {
            var value = e.Value?.ToString() ?? string.Empty;

            // A blank or whitespace selection maps to "All"; otherwise the value is kept as the
            // location id in string form, which LoadAsync and OpenAdd later parse.
            if (string.IsNullOrWhiteSpace(value))
            {
                LocationFilter = "All";
            }
            else
            {
                LocationFilter = value;
            }

            Page = 1;
            ProductPageErrorMessage = string.Empty;
        }

        private void PrevPage()
        {
            // Paging stops at page 1 and at TotalPages; a click at either end changes nothing, not
            // even the error message.
            if (Page > 1)
            {
                Page--;
                ProductPageErrorMessage = string.Empty;
            }
        }

        private void NextPage()
        {
            if (Page < TotalPages)
            {
                Page++;
                ProductPageErrorMessage = string.Empty;
            }
        }

        // ----------------------------
        // Data load
        // ----------------------------
        private async Task LoadAsync()
        {
            // One unit of work is created for the whole load and passed to
            // LoadProductsPagePayloadAsync, and is disposed when the method returns.
            IsLoading = true;
            await using var uow = Uow.Create();

            // Without a resolved workspace and a positive vendor id, the lists are emptied and the
            // page re-renders instead of querying.
            var valid = _uiContext.HasResolvedWorkspace && _vendorId > 0;

            if (!valid)
            {
                All = new List<Product>();
                LocationOptions = new List<Location>();
                IsLoading = false;
                await InvokeAsync(StateHasChanged);
                return;
            }

            var (products, locations) = await LoadProductsPagePayloadAsync(
                uow,
                _uiContext.WorkspaceId,
                _vendorId);

            All = products;
            LocationOptions = locations;
            ProductPageErrorMessage = string.Empty;

            var allowedIds = LocationOptions.Select(l => l.Id).ToHashSet();
            // Selected ids whose product is no longer in All (for example after a delete or
            // import) are dropped, so printing never looks for missing products.
            SelectedProductIds.RemoveWhere(id => !All.Any(p => p.Id == id));
            // A location filter survives only if it is "All" or parses to an id among the loaded
            // locations. With locations 3 and 5 loaded, a filter of "17" becomes "All"; a
            // non-numeric filter parses to 0 and is kept only if a location with id 0 exists.
            LocationFilter = LocationFilter == "All" || allowedIds.Contains(int.TryParse(LocationFilter, out var lf) ? lf : 0)
                ? LocationFilter
                : "All";

            IsLoading = false;
            // NormalizePage runs after the list is replaced, since a shorter list can leave Page
            // beyond the last page.
            NormalizePage();
            await InvokeAsync(StateHasChanged);
        }

        private async Task LoadVendorProductLimitAsync()
        {
            // Without a workspace and vendor there is nothing to count, so the limit and count
            // keep their previous values.
            if (_workspaceId == Guid.Empty || _vendorId <= 0)
                return;

            // Picks the active plan with the latest effective date that is not in the future; with
            // plans effective last month and next month, last month's plan applies. No matching
            // plan leaves VendorProductLimit null.
            var plan = await Ctx.WorkspaceSubscriptionPlans
                .AsNoTracking()
                .Where(x =>
                    x.WorkspaceId == _workspaceId &&
                    x.IsActive &&
                    x.EffectiveDate <= DateTime.UtcNow)
                .OrderByDescending(x => x.EffectiveDate)
                .FirstOrDefaultAsync();

            VendorProductLimit = plan?.ProductLimit;

            // Soft-deleted products are excluded, so deleting a product frees a slot under the
            // limit.
            VendorProductCount = await Ctx.Products
                .AsNoTracking()
                .CountAsync(x =>
                    x.WorkspaceId == _workspaceId &&
                    x.VendorId == _vendorId &&
                    !x.IsDeleted);
        }

        // ----------------------------
        // Label selection / printing
        // ----------------------------
        private int GetCopies(int productId)
            => Copies.TryGetValue(productId, out var c) && c > 0 ? c : 1;

        /// <summary>
        /// Non-numeric, zero or negative input stores 1; larger values are clamped to 999, so
        /// "2500" stores 999 and "12" stores 12.
        /// </summary>
        private void SetCopies(int productId, object? val)
        {
            if (int.TryParse(val?.ToString(), out var n) && n > 0)
                Copies[productId] = Math.Clamp(n, 1, 999);
            else
                Copies[productId] = 1;
        }

        private void ToggleSelected(int productId, ChangeEventArgs e)
        {
            // Accepts either a real bool or a string that bool.TryParse reads as true, such as
            // "true" or "True"; anything else counts as unchecked.
            var isChecked = e?.Value is bool b && b
                || bool.TryParse(e?.Value?.ToString(), out var parsed) && parsed;

            if (isChecked)
            {
                // A product already holding a copy count keeps it; only a first check gets
                // DefaultCopies, with zero or negative defaults treated as 1.
                SelectedProductIds.Add(productId);

                // Default copies when first checked
                if (!Copies.ContainsKey(productId))
                    Copies[productId] = DefaultCopies <= 0 ? 1 : DefaultCopies;

                return;
            }

            // Unchecking also removes the copy count, so checking the product again starts over
            // from DefaultCopies.
            SelectedProductIds.Remove(productId);

            // Optional: reset copies when unchecked (keeps UI sane)
            Copies.Remove(productId);
        }

        private void ToggleSelectAllOnPage(ChangeEventArgs e)
        {
            // Only a bool value of true counts as checked here; unlike ToggleSelected, a string
            // value is not parsed.
            var isChecked = e?.Value is bool b && b;

            if (isChecked)
            {
                // Only products on the current page are added or removed; selections on other
                // pages stay as they are.
                foreach (var p in PageItems)
                {
                    SelectedProductIds.Add(p.Id);

                    if (!Copies.ContainsKey(p.Id))
                        Copies[p.Id] = DefaultCopies <= 0 ? 1 : DefaultCopies;
                }
            }
            else
            {
                foreach (var p in PageItems)
                {
                    SelectedProductIds.Remove(p.Id);
                    Copies.Remove(p.Id);
                }
            }
        }

        private void ApplyDefaultCopiesToSelection()
        {
            // Every selected product gets the default, overwriting counts set one by one; a
            // default of 0 or less becomes 1.
            var safeDefault = DefaultCopies <= 0 ? 1 : DefaultCopies;

            foreach (var id in SelectedProductIds)
                Copies[id] = safeDefault;
        }

        private void ClearSelection()
        {
            SelectedProductIds.Clear();
            Copies.Clear();
        }

        private void OpenLabelOptions() => ShowLabelOptions = true;
        private void CloseLabelOptions() => ShowLabelOptions = false;

        private static bool HasValue(string? value)
            => !string.IsNullOrWhiteSpace(value);

        /// <summary>
        /// Any non-blank barcode, internal or not, is returned trimmed; a product without one falls
        /// back to its lookup code, and only when both are blank is a code built from the agency
        /// prefix.
        /// </summary>
        private string GetLabelBarcodeValue(Product product)
        {
            // If the product already has a scannable barcode, use it.
            if (HasValue(product.Barcode) && !IsInternalDorderexCode(product.Barcode))
                return product.Barcode!.Trim();

            // If the existing barcode is one of our internal codes, use it consistently.
            if (HasValue(product.Barcode) && IsInternalDorderexCode(product.Barcode))
                return product.Barcode!.Trim();

            // Prefer lookup when barcode is missing or weak.
            if (HasValue(product.LookupCode))
                return product.LookupCode!.Trim();

            var prefix = Agency switch
            {
                Data.Enums.AgencySystemType.Camp => "CMP",
                Data.Enums.AgencySystemType.PetStore => "PET",
                Data.Enums.AgencySystemType.TicketSales => "TKT",
                _ => "SLX"
            };

            // Falls back to an agency prefix plus the product Id padded to eight digits, so Id 42
            // in a camp agency prints as "CMP-00000042". IsInternalDorderexCode recognises these
            // same four prefixes.
            return $"{prefix}-{product.Id:D8}";
        }

        private string GetLabelBarcodeDisplay(Product product)
        {
            // Labels show a non-internal barcode as is; for an internal or missing barcode the
            // lookup code is preferred, and only when that is blank does the text come from
            // GetLabelBarcodeValue.
            if (HasValue(product.Barcode) && !IsInternalDorderexCode(product.Barcode))
                return product.Barcode!.Trim();

            // For internal / missing values, prefer lookup on labels
            if (HasValue(product.LookupCode))
                return product.LookupCode!.Trim();

            return GetLabelBarcodeValue(product);
        }

        private bool IsInternalDorderexCode(string? code)
        {
            if (string.IsNullOrWhiteSpace(code)) return false;

            // The prefix check is case-insensitive and needs the hyphen, so "cmp-00000042" matches
            // while "CMP00000042" does not.
            return code.StartsWith("SLX-", StringComparison.OrdinalIgnoreCase)
                || code.StartsWith("CMP-", StringComparison.OrdinalIgnoreCase)
                || code.StartsWith("PET-", StringComparison.OrdinalIgnoreCase)
                || code.StartsWith("TKT-", StringComparison.OrdinalIgnoreCase);
        }

        private async Task PrintSelectedLabelsAsync()
        {
            if (SelectedProductIds.Count == 0)
                return;

            // Page items come first in the concatenation, so when a product appears both on the
            // page and in All, the page instance is the one kept; selected ids found in neither
            // list are skipped.
            var selected = PageItems
                .Concat(All)
                .Where(p => SelectedProductIds.Contains(p.Id))
                .GroupBy(p => p.Id)
                .Select(g => g.First())
                .ToList();

            // Printing runs only for the selection built above; an empty selection returned before
            // any lookup.
            await PrintLabelAsync(selected);
        }

        private async Task PrintOne(Product product)
        {
            await PrintLabelAsync(new[] { product });
        }

        // ----------------------------
        // Barcode generation
        // ----------------------------
        private string GenerateBarcode() => $"SLX{DateTime.UtcNow:yyyyMMddHHmmss}";

        // ----------------------------
        // Create / Edit / Delete
        // ----------------------------
        private async Task OpenAdd()
        {
            // The limit is reloaded before the check so products added or deleted since the page
            // opened are counted.
            ResetPendingImage();
            _isPhotoLoading = false;
            await LoadVendorProductLimitAsync();

            if (IsAtProductLimit)
            {
                ShowError("You have reached your product limit for this plan. Please contact your market owner to add more products.");
                return;
            }

            EditTarget = null;

            EditName = "";
            EditDescription = "";
            EditPrice = 0m;
            EditOnHand = 0;
            EditReorderLevel = 0;
            EditCategory = "";
            EditSubcategory = "";
            EditBarcode = "";
            // A new product starts at the location chosen in the filter; with "All" or a
            // non-numeric filter it starts with no location, which SaveAsync then refuses.
            EditLocationId = LocationFilter == "All" ? null : (int.TryParse(LocationFilter, out var lf) ? lf : null);
            EditVendorItemNumber = "";
            EditYouTubeUrl = "";
            EditShowOnVendorWebsite = true;
            EditFeaturedOnVendorWebsite = false;
            EditActive = true;

            ProductModalErrorMessage = "";

            ShowEditor = true;
        }

        private async Task OpenEdit(Product p)
        {
            // Any image picked in a previous editor session is discarded before loading this
            // product.
            ResetPendingImage();

            // show loading instantly
            _isPhotoLoading = true;
            // The spinner flag is set and rendered before the fields are copied, so the modal
            // shows loading at once.
            StateHasChanged();

            EditTarget = p;

            EditName = p.Name;
            EditDescription = p.Description ?? "";
            EditPrice = p.Price;
            EditOnHand = p.OnHand;
            EditReorderLevel = p.ReorderLevel;
            EditCategory = p.Category;
            EditSubcategory = p.Subcategory;
            EditBarcode = p.Barcode;
            EditLocationId = p.LocationId;
            EditLookupCode = p.LookupCode;
            EditRefCode = p.RefCode;
            EditVendorItemNumber = p.VendorItemNumber;
            EditYouTubeUrl = p.YouTubeUrl ?? "";
            EditShowOnVendorWebsite = p.ShowOnVendorWebsite;
            EditFeaturedOnVendorWebsite = p.FeaturedOnVendorWebsite;
            EditActive = p.IsActive;

            ProductModalErrorMessage = "";
            ShowEditor = true;

            // IMPORTANT: allow UI to actually paint the spinner
            await InvokeAsync(StateHasChanged);
            // Yielding lets the renderer paint the spinner before the flag is cleared and the page
            // renders again.
            await Task.Yield();
            // finish => hide loading
            _isPhotoLoading = false;
            StateHasChanged();
        }

        private void CloseEditor()
        {
            // Closing always drops the pending image, so an unsaved upload never carries into the
            // next product opened.
            ResetPendingImage();
            ShowEditor = false;
        }

        private int? NormalizeLookupNumber(string? value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;

            var trimmed = value.Trim();

            // Only digit strings are accepted; a sign, space or letter inside gives null, which
            // SaveAsync turns into an item number error.
            if (!trimmed.All(char.IsDigit))
                return null;

            var parsed = int.Parse(trimmed);

            // Leading zeros are dropped by parsing, then only the first six digits are kept:
            // "0001234567" parses to 1234567, which has seven digits, so the result is 123456,
            // while "007" gives 7. A digit string too large for int makes int.Parse throw, which
            // SaveAsync's catch shows as the modal error.
            return parsed.ToString().Length > 6
                ? int.Parse(parsed.ToString()[..6])
                : parsed;
        }

        private async Task ConfirmDeleteAsync()
        {
            if (EditTarget == null)
            {
                ProductModalErrorMessage = "No product was selected for deletion.";
                return;
            }

            try
            {
                await using var uow = Uow.Create();

                var id = EditTarget.Id;

                // The product must belong to this workspace and vendor and not already be deleted;
                // a tracked query is used so the changes below are saved.
                var product = await Ctx.Products
                    .FirstOrDefaultAsync(x =>
                        x.Id == id &&
                        x.WorkspaceId == _workspaceId &&
                        x.VendorId == _vendorId &&
                        !x.IsDeleted);

                if (product is null)
                {
                    ProductModalErrorMessage = "This product could not be found, so it was not deleted.";
                    return;
                }

                // The row is marked deleted and inactive rather than removed, which also takes it
                // out of the count used for the product limit.
                product.IsDeleted = true;
                product.IsActive = false;
                product.UpdatedAtUtc = DateTime.UtcNow;

                await Ctx.SaveChangesAsync();

                var vendorOnline = await Ctx.Vendors
                    .AsNoTracking()
                    .AnyAsync(x => x.Id == _vendorId && x.OnlineStoreActive);

                if (vendorOnline)
                {
                    // Subscribers matching the deleted product's category and subcategory are
                    // notified only when the vendor's online store is active.
                    await ComingSoonNotifier.NotifyMatchingSubscribersAsync(
                        _workspaceId,
                        _vendorId,
                        product.Category,
                        product.Subcategory);
                }

                ShowDelete = false;
                EditTarget = null;

                // The deleted id is removed from label selection and copy counts before the
                // reload.
                SelectedProductIds.Remove(id);
                Copies.Remove(id);

                await LoadAsync();
                NormalizePage();
            }
            catch (Exception ex)
            {
                // The inner exception's message is preferred because database errors usually carry
                // their detail there.
                ProductModalErrorMessage =
                    ex.InnerException?.Message
                    ?? ex.Message
                    ?? "This product could not be deleted.";
            }
        }

        private async Task SaveAsync()
        {
            ProductModalErrorMessage = "";
            // A product cannot be saved without a location; the check runs before any database
            // work.
            if (EditLocationId is null)
            {
                ProductModalErrorMessage =
                    "Select a booth or location before adding a product. New listings cannot be saved without one.";
                return;
            }

            await LoadVendorProductLimitAsync();

            // Only new products are blocked by the limit; edits to existing products always
            // proceed.
            if (EditTarget == null && IsAtProductLimit)
            {
                ProductModalErrorMessage = "You have reached your product limit for this plan. Please contact your market owner to add more products.";
                return;
            }

            try
            {
                await using var uow = Uow.Create();
                // A transaction is started only when none is open on the context; if one is
                // already open, tx stays null and committing is left to whoever opened it.
                // Disposing an uncommitted transaction rolls back the inserts made below.
                await using var tx = Ctx.Database.CurrentTransaction is null
                    ? await Ctx.Database.BeginTransactionAsync()
                    : null;

                Product p;

                if (EditTarget == null)
                {
                    p = new Product
                    {
                        WorkspaceId = _workspaceId,
                        VendorId = _vendorId
                    };

                    Ctx.Products.Add(p);

                    // The first save inserts the row so the database assigns its Id, which the
                    // codes below are built from.
                    await Ctx.SaveChangesAsync();

                    p.LookupCode = p.Id.ToString("D8");
                    // RefCode is the first ten hex characters of a new GUID in upper case. The D8
                    // lookup code set above is replaced later by the vendor item number.
                    p.RefCode = Guid.NewGuid().ToString("N")[..10].ToUpper();
                }
                else
                {
                    p = await Ctx.Products
                        .FirstAsync(x =>
                            x.Id == EditTarget.Id &&
                            x.WorkspaceId == _workspaceId &&
                            x.VendorId == _vendorId &&
                            !x.IsDeleted);
                }

                // ----------------------------
                // Apply Form Values
                // ----------------------------

                p.Name = EditName.Trim();

                p.Description = string.IsNullOrWhiteSpace(EditDescription)
                    ? null
                    : EditDescription.Trim();

                // Rounding uses the default banker's rounding, so 12.345 becomes 12.34 and 12.355
                // becomes 12.36.
                p.Price = Math.Round(EditPrice, 2);
                p.OnHand = EditOnHand;
                p.ReorderLevel = EditReorderLevel;

                p.Category = string.IsNullOrWhiteSpace(EditCategory)
                    ? "General"
                    : EditCategory.Trim();

                p.Subcategory = string.IsNullOrWhiteSpace(EditSubcategory)
                    ? null
                    : EditSubcategory.Trim();

                p.LocationId = EditLocationId;

                // ----------------------------
                // Vendor Item Number
                // ----------------------------
                if (string.IsNullOrWhiteSpace(EditVendorItemNumber))
                {
                    // A blank item number is filled with the next number for this vendor; a typed
                    // one goes through NormalizeLookupNumber.
                    p.VendorItemNumber = await VendorProductListFixer.GetNextVendorItemNumberAsync(
                        Ctx,
                        _workspaceId,
                        _vendorId);
                }
                else
                {
                    p.VendorItemNumber = NormalizeLookupNumber(EditVendorItemNumber);
                }

                if (p.VendorItemNumber == null)
                {
                    // The message is caught below and shown in the modal, and the whole save is
                    // rolled back.
                    throw new DataException("Item Number must contain between 1–6 numbers.");
                }

                // ----------------------------
                // Barcode Handling
                // ----------------------------
                var raw = EditBarcode?.Trim() ?? string.Empty;

                // A blank barcode field keeps an existing external barcode on edit. A new product,
                // or one whose barcode is blank or internal, gets its vendor item number as
                // barcode, so item number 42 gives barcode "42".
                if (string.IsNullOrWhiteSpace(raw))
                {
                    if (   string.IsNullOrWhiteSpace(p.Barcode)
                        || IsInternalDorderexCode(p.Barcode)
                        || EditTarget == null)
                    {
                        p.Barcode = p.VendorItemNumber.ToString();
                    }
                }
                else
                {
                    // A typed barcode is stored trimmed and replaces any earlier value.
                    p.Barcode = raw;
                }

                // ----------------------------
                // Lookup Code
                // ----------------------------
                p.LookupCode = p.VendorItemNumber.ToString();

                // ----------------------------
                // Product Video / Display Options
                // ----------------------------
                p.YouTubeUrl = string.IsNullOrWhiteSpace(EditYouTubeUrl)
                    ? null
                    : EditYouTubeUrl.Trim();

                p.ShowOnVendorWebsite = EditShowOnVendorWebsite;
                p.FeaturedOnVendorWebsite = EditFeaturedOnVendorWebsite;

                // ----------------------------
                // Status
                // ----------------------------
                p.IsActive = EditActive;

                p.IsDeleted = false;
                p.UpdatedAtUtc = DateTime.UtcNow;

                await Ctx.SaveChangesAsync();

                var vendorOnline = await Ctx.Vendors
                    .AsNoTracking()
                    .AnyAsync(x => x.Id == _vendorId && x.OnlineStoreActive);

                if (vendorOnline)
                {
                    // New or edited products whose category and subcategory match a subscription
                    // trigger a notification with the product name, only while the online store is
                    // active.
                    await ComingSoonNotifier.NotifyMatchingSubscribersAsync(
                        _workspaceId,
                        _vendorId,
                        p.Category,
                        p.Subcategory,
                        $"New matching product added: {p.Name}");
                }

                // ----------------------------
                // Image Upload
                // ----------------------------
                var image = await MediaStorageService.SaveImageAsync(
                    _pendingImageFile,
                    "products",
                    p.Id.ToString(),
                    _workspaceId);

                if (image is not null)
                {
                    p.ImageUrl = image.Url;
                    p.ImageCdnUrl = image.Url;
                    p.ImageStorageProvider = image.Provider;
                    p.ImageObjectKey = image.ObjectKey;
                    p.ImageContentType = image.ContentType;
                    p.ImageFileSize = image.FileSize;
                }

                await Ctx.SaveChangesAsync();
                // Commit happens only after all three saves and the image step succeed; any
                // exception above skips it.
                if (tx is not null) await tx.CommitAsync();
                await LoadAsync();
                ResetPendingImage();
                CloseEditor();
            }
            catch (Exception ex)
            {
                ProductModalErrorMessage =
                    ex.InnerException?.Message
                    ?? ex.Message
                    ?? "";
                // Clearing the change tracker drops the partly applied entity, so the next save
                // attempt starts clean.
                Ctx.ChangeTracker.Clear();
            }
        }

        // ----------------------------
        // CSV
        // ----------------------------
        private async Task DownloadCsvTemplate()
        {
            // The header order is name, barcode, price, category, on_hand, subcategory,
            // description, youtube_url; the sample rows show a blank barcode and a blank video
            // link are allowed.
            var csv =
                "name,barcode,price,category,on_hand,subcategory,description,youtube_url\r\n" +
                "Beef Tallow Soap,033389799482,12.99,Body Care,12,Bath & Body,Natural handmade soap,https://www.youtube.com/watch?v=dQw4w9WgXcQ\r\n" +
                "Unscented All-Natural Deodorant Tallow,012345678905,10.99,Beauty & Skincare,14,Body Care,New item,https://vimeo.com/123456789\r\n" +
                "French Twist Claw Clip – Goliath,,6.00,Accessories,30,Accessories,Hair clip,\r\n";

            // The template is UTF-8 encoded and then base64 encoded for the download helper, so
            // characters such as the en dash in the third row survive the download.
            var safe = (Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(csv)) ?? "");
            // The JS helper "stDownload" receives the file name, MIME type and base64 content.
            await JS.InvokeVoidAsync("stDownload", "vendor-products-template.csv", "text/csv;charset=utf-8", safe);
        }

        private async Task OnFileSelected(InputFileChangeEventArgs e)
        {
            // The import type is set before reading so the preview and import know which kind of
            // CSV this is.
            CsvType = "products";
            await LoadDummyCsvBytesAsync();
        }

        private async Task LoadDummyCsvBytesAsync()
        {
            // With no selected file, the preview runs over the CsvBytes already held rather than
            // reading a new file.
            if (SelectedFile is null)
            {
                await HandleFileUpload();
                return;
            }

            await using var uow = Uow.Create();

            // Reading stops at 25 MiB (26,214,400 bytes); IBrowserFile.OpenReadStream throws for a
            // larger file. The buffer is sized to the smaller of the file size and that limit.
            await using var stream = SelectedFile.OpenReadStream(25 * 1024 * 1024);
            await using var ms = new MemoryStream(capacity: (int)Math.Min(SelectedFile.Size, 25 * 1024 * 1024));
            await stream.CopyToAsync(ms);

            CsvBytes = ms.ToArray();

            // The preview is built before moving to step 2 so the step opens with its status
            // message and rows ready.
            await BuildCsvPreviewAsync();

            SelectedStep = 2;
        }

        private async Task BuildCsvPreviewAsync()
        {
            // All preview state is cleared first, so a message from a previous file never shows
            // beside a new preview.
            CsvMismatches = null;
            CsvPreview = null;
            CsvIsImporting = false;
            CsvHasCopied = false;
            CsvStatusMessage = "";

            if (CsvBytes is null || CsvBytes.Length == 0)
            {
                CsvStatusMessage = "CSV file is empty. Please upload a valid CSV.";
                return;
            }

            try
            {
                // The callback stores a whole-file error in CsvMismatches; that error takes
                // precedence over the row checks below.
                CsvPreview = await ProductCsvImportService.PreviewAsync(
                    Ctx,
                    CsvBytes,
                    _workspaceId,
                    _vendorId,
                    error => CsvMismatches = error);

                if (!string.IsNullOrWhiteSpace(CsvMismatches))
                {
                    CsvStatusMessage = $"CSV import blocked: {CsvMismatches}";
                    return;
                }

                if (CsvPreview is null || CsvPreview.Count == 0)
                {
                    CsvStatusMessage = "CSV loaded, but no product rows were found.";
                    return;
                }

                // Status is chosen in order: whole-file error, then no rows, then invalid rows,
                // then success. Ten rows with two invalid give "CSV loaded with 2 invalid row(s)".
                var invalidRows = CsvPreview.Count(x => !x.IsValid);

                if (invalidRows > 0)
                {
                    CsvStatusMessage = $"CSV loaded with {invalidRows} invalid row(s). Fix the highlighted rows before importing.";
                    return;
                }

                CsvStatusMessage = $"CSV validated successfully. {CsvPreview.Count} product row(s) ready to import.";
            }
            catch (Exception ex)
            {
                CsvMismatches =
                    ex.InnerException?.Message
                    ?? ex.Message
                    ?? "Unable to read CSV file.";

                CsvStatusMessage = $"CSV error: {CsvMismatches}";
            }
        }

        private async Task<List<ProductCsvImportRowPreview>> BuildCsvPreviewRowsAsync()
        {
            // Returns an empty list for missing bytes instead of calling the service;
            // ImportCsvAsync uses this when no preview exists yet.
            if (CsvBytes is null || CsvBytes.Length == 0)
            {
                return new List<ProductCsvImportRowPreview>();
            }

            return await ProductCsvImportService.PreviewAsync(
                Ctx,
                CsvBytes,
                _workspaceId,
                _vendorId,
                error => CsvMismatches = error);
        }

        private async Task HandleFileUpload()
        {
            // Follows the same status order as BuildCsvPreviewAsync but raises the _isImporting
            // flag and re-renders in finally whatever the outcome.
            _isImporting = true;
            CsvMismatches = null;
            CsvPreview = null;
            CsvIsImporting = false;
            CsvHasCopied = false;
            CsvStatusMessage = "";

            try
            {
                CsvPreview = await ProductCsvImportService.PreviewAsync(
                    Ctx,
                    CsvBytes,
                    _workspaceId,
                    _vendorId,
                    error => CsvMismatches = error);

                if (!string.IsNullOrWhiteSpace(CsvMismatches))
                {
                    CsvStatusMessage = $"CSV import blocked: {CsvMismatches}";
                    return;
                }

                if (CsvPreview is null || CsvPreview.Count == 0)
                {
                    CsvStatusMessage = "CSV loaded, but no product rows were found.";
                    return;
                }

                var invalidRows = CsvPreview.Count(x => !x.IsValid);

                if (invalidRows > 0)
                {
                    CsvStatusMessage = $"CSV loaded with {invalidRows} invalid row(s). Fix the highlighted rows before importing.";
                    return;
                }

                CsvStatusMessage = $"CSV validated successfully. {CsvPreview.Count} product row(s) ready to import.";
            }
            catch (Exception ex)
            {
                // Only the outer exception's message is shown here, unlike the other CSV handlers.
                CsvStatusMessage = $"CSV error: {ex.Message}";
            }
            finally
            {
                _isImporting = false;
                StateHasChanged();
                await Task.Yield();
            }
        }

        private async Task ImportCsvAsync()
        {
            // A second click while an import runs is ignored.
            if (CsvIsImporting)
                return;

            if (CsvBytes is null || CsvBytes.Length == 0)
            {
                CsvMismatches = "No CSV file selected.";
                return;
            }

            try
            {
                CsvIsImporting = true;
                CsvMismatches = null;
                CsvStatusMessage = "Importing products. Please wait...";
                StateHasChanged();

                await using var uow = Uow.Create();

                // The preview is always rebuilt just before importing, so rows are checked against
                // the current database rather than the state when the file was chosen.
                CsvPreview =
                    CsvPreview is { Count: > 0 }
                    ? await ProductCsvImportService.PreviewAsync(
                        Ctx,
                        CsvBytes,
                        _workspaceId,
                        _vendorId,
                        error => CsvMismatches = error)
                    : await BuildCsvPreviewRowsAsync();

                if (CsvPreview is null || CsvPreview.Count == 0)
                {
                    // The preview callback's error is kept when it set one; only when it stayed
                    // null is this general parsing message used.
                    CsvMismatches ??= "CSV parsing failed. No product rows were found. Check the header row and ensure product type is included.";
                    CsvStatusMessage = $"CSV import failed: {CsvMismatches}";
                    return;
                }

                if (!string.IsNullOrWhiteSpace(CsvMismatches))
                {
                    CsvStatusMessage = $"CSV import blocked: {CsvMismatches}";
                    StateHasChanged();
                    return;
                }

                if (CsvPreview.Any(x => !x.IsValid))
                {
                    CsvStatusMessage = "CSV import blocked: fix the highlighted rows before importing.";
                    StateHasChanged();
                    return;
                }

                // The import reports failure only through the callback, which sets both the error
                // and the status message; the check below reads it back.
                await ProductCsvImportService.ImportOrUpsertAsync(
                    Ctx,
                    CsvBytes,
                    _workspaceId,
                    _vendorId,
                    error =>
                    {
                        CsvMismatches = error;
                        CsvStatusMessage = $"CSV import failed: {error}";
                    });

                var importError = CsvMismatches;

                if (!string.IsNullOrWhiteSpace(importError))
                {
                    CsvMismatches = string.IsNullOrWhiteSpace(CsvMismatches)
                        ? importError
                        : CsvMismatches;
                    CsvStatusMessage = $"CSV import failed: {CsvMismatches}";
                    StateHasChanged();
                    return;
                }

                CsvStatusMessage = "Products imported successfully. Refreshing product list...";
                StateHasChanged();

                // The list reloads and the page normalises before the final success message.
                await LoadAsync();
                NormalizePage();

                CsvStatusMessage = "Products imported successfully.";
                _selectedFile = null;

                // Tab is assigned directly rather than through SetTab, so the CSV reset that
                // SetTab runs is not performed and the success message stays set.
                Tab = ProductsTab.Products;
            }
            catch (Exception ex)
            {
                CsvMismatches =
                    ex.InnerException?.Message
                    ?? ex.Message
                    ?? "CSV import failed.";

                CsvStatusMessage = $"CSV import failed: {CsvMismatches}";
            }
            finally
            {
                // The import flag is cleared in finally so a failed import never leaves the button
                // locked.
                CsvIsImporting = false;
                StateHasChanged();
            }
        }

        private async Task ConfirmMisMatchedCsvUploadAsync()
        {
            try
            {
                CsvStatusMessage = "Importing CSV. Please wait...";
                StateHasChanged();

                await using var uow = Uow.Create();

                // Mismatches are cleared first so only errors from this import count. Unlike
                // ImportCsvAsync, no preview or row check runs before writing.
                CsvMismatches = null;

                await ProductCsvImportService.ImportOrUpsertAsync(
                    Ctx,
                    CsvBytes,
                    _workspaceId,
                    _vendorId,
                    error => CsvMismatches = error);

                if (!string.IsNullOrWhiteSpace(CsvMismatches))
                {
                    CsvStatusMessage = $"CSV import failed: {CsvMismatches}";
                    StateHasChanged();
                    return;
                }

                CsvStatusMessage = "CSV imported successfully. Refreshing product list...";
                StateHasChanged();

                await LoadAsync();
                NormalizePage();

                CsvStatusMessage = "CSV imported successfully. Products are refreshed below.";
                _selectedFile = null;

                Tab = ProductsTab.Products;
            }
            catch (Exception ex)
            {
                CsvMismatches = ex.InnerException != null
                    ? ex.InnerException.Message
                    : ex.Message;

                CsvStatusMessage = $"CSV import failed: {CsvMismatches}";
                StateHasChanged();
            }
        }

        private async Task GoToProductLookup()
        {
            IsLookupLoading = true;
            StateHasChanged();

            try
            {
                var vendor = await Ctx.Vendors
                    .AsNoTracking()
                    .Select(x => new
                    {
                        x.Id,
                        x.BusinessName,
                        x.WorkspaceId
                    })
                    .FirstOrDefaultAsync(x => x.Id == _vendorId);

                // The code is the first four characters of the business name with spaces removed
                // and upper-cased, so "Blue Sky Farm" gives "BLUE" and "Ab" gives "AB"; a missing
                // vendor or name gives "VEND".
                var vendorCode =
                    vendor?.BusinessName?
                        .Trim()
                        .Replace(" ", string.Empty)
                        .ToUpper()
                        .Substring(0, Math.Min(vendor.BusinessName.Trim().Replace(" ", string.Empty).ToUpper().Length, 4))
                    ?? "VEND";

                // Without a vendor or workspace, the lookup page opens with no query parameters.
                if (vendor == null || vendor.WorkspaceId == Guid.Empty)
                {
                    Nav.NavigateTo("/lookup/products", forceLoad: true);
                    return;
                }

                var url =
                    $"/lookup/products" +
                    $"?locationId=All" +
                    $"&workspaceId={vendor.WorkspaceId}" +
                    $"&vendorId={vendor.Id}" +
                    $"&code={Uri.EscapeDataString(vendorCode)}";

                // forceLoad makes the browser do a full page load rather than in-app navigation.
                Nav.NavigateTo(url, forceLoad: true);
            }
            finally
            {
                // The loading flag is cleared in finally, so it is reset even when the query
                // throws.
                IsLookupLoading = false;
                StateHasChanged();
            }
        }
    }
}
