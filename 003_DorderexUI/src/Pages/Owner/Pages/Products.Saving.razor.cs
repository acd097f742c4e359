/*
 * Validates and persists the product editor's state, covering both creating a new product and
 * updating an existing one. It resolves the workspace and plan limit, then normalizes the Edit*
 * fields and checks vendor tags, lookup codes and barcodes for uniqueness within the workspace. It
 * then inserts or updates the Product, writes an activity log and saves. The image is written or
 * removed on disk afterwards, because a new product needs its database Id for the folder path, and
 * a second save stores the image fields. EditTarget being null means create, and _pendingImageFile
 * with _removeExistingImage carry the image choice from the editor.
 */
namespace Dorderex.UI.Pages.Owner.Pages;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.EntityFrameworkCore;
using System.Security.Claims;
using Dorderex.App.Services;
using Dorderex.Data;
using Dorderex.Data.Entities;

public partial class Products : ComponentBase
{
    /// <summary>
    /// Every validation failure returns early with a modal message and leaves the editor open, and
    /// exceptions are turned into ProductModalErrorMessage rather than rethrown.
    /// </summary>
    private async Task SaveAsync()
    {
        // Clears both messages so an error from an earlier attempt isn't left on screen when this
        // attempt succeeds.
        ProductPageErrorMessage = null;
        ProductModalErrorMessage = null;

        try
        {
            await using var db = await DbFactory.CreateDbContextAsync();

            var wid = await GetWorkspaceIdAsync(db);
            if (wid is null)
            {
                await ShowModalErrorAsync("Could not determine workspace. Try refreshing.");
                return;
            }

            // Any exception while reading the plan is swallowed and the limit is resolved from
            // null instead, so a plan lookup failure doesn't stop the save.
            try
            {
                var effectivePlanKey = await GetEffectivePlanKeyAsync(db, wid.Value);
                ResolveProductLimit(effectivePlanKey);
            }
            catch
            {
                ResolveProductLimit(null);
            }

            // Only new products are checked here, asking whether one more product fits; edits skip
            // this limit check.
            if (EditTarget is null && !CanAddProducts(1, out var limitMessage))
            {
                ProductModalErrorMessage = limitMessage;
                return;
            }

            var name = (EditName ?? "").Trim();
            if (string.IsNullOrWhiteSpace(name))
            {
                await ShowModalErrorAsync("Product name is required.");
                return;
            }

            var barcode = (EditBarcode ?? "").Trim();
            if (string.IsNullOrWhiteSpace(barcode))
            {
                // A blank barcode is replaced with a generated internal one, so every saved
                // product gets a barcode.
                barcode = await GenerateUniqueInternalBarcodeAsync(db, wid.Value, 5);
            }

            // Blank optional text is stored as null rather than as an empty or whitespace string.
            var category = string.IsNullOrWhiteSpace(EditCategory) ? null : EditCategory.Trim();
            var subcategory = string.IsNullOrWhiteSpace(EditSubcategory) ? null : EditSubcategory.Trim();
            var youTubeUrl = NormalizeProductVideoUrl(EditYouTubeUrl);
            var description = string.IsNullOrWhiteSpace(EditDescription) ? null : EditDescription.Trim();

            int? vendorId = null;
            int? locationId = null;
            string? vendorItemNumber = null;
            string? lookupCode = null;

            // Without vendor setup all four vendor values stay null, so an edit in that mode
            // clears any vendor, location, item number and lookup code the product had.
            if (HasVendorSetup)
            {
                vendorId = EditVendorId;
                locationId = EditLocationId;

                // A vendor chosen without a location falls back to that vendor's default location.
                if (vendorId is not null && locationId is null)
                {
                    locationId = await GetDefaultVendorLocationIdAsync(db, wid.Value, vendorId.Value);
                }

                // Operators should never pick a location without a vendor.
                if (locationId is not null && vendorId is null)
                {
                    await ShowModalErrorAsync("Select a vendor when assigning a location.");
                    return;
                }

                // This only triggers when no default location was found above and an item number
                // was typed.
                if (vendorId is not null && locationId is null && !string.IsNullOrWhiteSpace(EditVendorItemNumber))
                {
                    await ShowModalErrorAsync("Select a location for this vendor-tag item.");
                    return;
                }

                // The location is loaded with the workspace filter, so an Id from another
                // workspace reads as not found.
                if (locationId is not null && vendorId is not null)
                {
                    var loc = await db.Locations
                        .AsNoTracking()
                        .FirstOrDefaultAsync(x => x.Id == locationId.Value && x.WorkspaceId == wid.Value);

                    if (loc is null)
                    {
                        await ShowModalErrorAsync("Selected location was not found.");
                        return;
                    }

                    // New products with a blank item number get the next number for this vendor
                    // and location, while edits with a blank field keep the number already stored.
                    if (EditTarget is null)
                    {
                        vendorItemNumber = string.IsNullOrWhiteSpace(EditVendorItemNumber)
                            ? await GetNextVendorItemNumberAsync(db, wid.Value, vendorId.Value, locationId.Value)
                            : EditVendorItemNumber.Trim();
                    }
                    else
                    {
                        vendorItemNumber = string.IsNullOrWhiteSpace(EditVendorItemNumber)
                            ? EditTarget.VendorItemNumber
                            : EditVendorItemNumber.Trim();
                    }

                    if (!string.IsNullOrWhiteSpace(vendorItemNumber))
                    {
                        // The lookup code is built from the location code and item number. It must
                        // be unique in the workspace, and the product being edited is excluded so
                        // it doesn't collide with itself.
                        lookupCode = VendorTagCode.Build(loc.LocationCode, vendorItemNumber);

                        var exists = await db.Products
                            .AsNoTracking()
                            .AnyAsync(x =>
                                x.WorkspaceId == wid.Value &&
                                x.LookupCode == lookupCode &&
                                (EditTarget == null || x.Id != EditTarget.Id));

                        if (exists)
                        {
                            await ShowModalErrorAsync($"Lookup code '{lookupCode}' is already assigned to another product.");
                            return;
                        }
                    }
                }
            }

            // Change detection ignores case: editing a product with barcode "abc1" and entering
            // "ABC1" counts as unchanged, so the uniqueness query is skipped.
            var originalBarcode = (EditTarget?.Barcode ?? "").Trim();
            var barcodeChanged = EditTarget == null || !string.Equals(barcode, originalBarcode, StringComparison.OrdinalIgnoreCase);

            if (!string.IsNullOrWhiteSpace(barcode) && barcodeChanged)
            {
                var barcodeExists = await db.Products
                    .AsNoTracking()
                    .AnyAsync(x =>
                        x.WorkspaceId == wid.Value &&
                        x.Barcode != null &&
                        x.Barcode == barcode &&
                        (EditTarget == null || x.Id != EditTarget.Id));

                if (barcodeExists)
                {
                    await ShowModalErrorAsync("That barcode is already assigned to another product.");
                    return;
                }
            }

            // Negative values are clamped to zero on the editor fields themselves before they are
            // copied to the product.
            if (EditPrice < 0)
            {
                EditPrice = 0;
            }

            if (EditOnHand < 0)
            {
                EditOnHand = 0;
            }

            // Featured should also be shown online.
            var showOnline = EditShowOnline || EditFeatured;
            var isFeatured = EditFeatured;

            Product? product;
            if (EditTarget is null)
            {
                // This separate count covers active products only. For example, with a limit of 50
                // and 50 active products, a new active product is refused, but a new inactive one
                // still saves.
                var activeCount = await db.Products
                    .AsNoTracking()
                    .CountAsync(x => x.WorkspaceId == wid.Value && x.IsActive);

                if (EditActive && !IsUnlimited && activeCount >= ProductLimit)
                {
                    await ShowModalErrorAsync($"Your current plan allows up to {ProductLimit:N0} products. Upgrade to add more products.");
                    return;
                }

                // OnHand and QuantityOnHand both receive the same value, and new products always
                // start taxable.
                product = new Product
                {
                    Name = name,
                    Description = description,
                    Barcode = barcode,
                    Category = category,
                    Subcategory = subcategory,
                    YouTubeUrl = youTubeUrl,
                    VendorId = vendorId,
                    LocationId = locationId,
                    VendorItemNumber = vendorItemNumber,
                    LookupCode = lookupCode,
                    Price = EditPrice,
                    OnHand = EditOnHand,
                    QuantityOnHand = EditOnHand,
                    IsActive = EditActive,
                    ShowOnline = showOnline,
                    IsFeatured = isFeatured,
                    Taxable = true,
                    WorkspaceId = wid.Value,
                    CreatedUtc = DateTime.UtcNow,
                    UpdatedUtc = DateTime.UtcNow
                };

                db.Products.Add(product);

                // The onboarding timestamp is set only when it is still empty, so it records the
                // first product and is not overwritten later.
                var ob = await db.WorkspaceOnboardings
                    .SingleOrDefaultAsync(x => x.WorkspaceId == wid.Value);

                if (ob is not null && ob.FirstProductCreatedUtc is null)
                {
                    ob.FirstProductCreatedUtc = DateTime.UtcNow;
                    ob.UpdatedUtc = DateTime.UtcNow;
                }
            }
            else
            {
                // The product is re-read as a tracked entity, again filtered by workspace, so the
                // property assignments below are written by SaveChangesAsync.
                product = await db.Products.FirstOrDefaultAsync(x => x.Id == EditTarget.Id && x.WorkspaceId == wid.Value);
                if (product is null)
                {
                    await ShowModalErrorAsync("Product not found (it may have been deleted).");
                    return;
                }

                product.Name = name;
                product.Description = description;
                product.Barcode = barcode;
                product.Category = category;
                product.Subcategory = subcategory;
                product.VendorId = vendorId;
                product.LocationId = locationId;
                product.VendorItemNumber = vendorItemNumber;
                product.LookupCode = lookupCode;
                product.Price = EditPrice;

                product.OnHand = EditOnHand;
                product.QuantityOnHand = EditOnHand;

                product.IsActive = EditActive;
                product.ShowOnline = showOnline;
                product.IsFeatured = isFeatured;
                product.UpdatedUtc = DateTime.UtcNow;
                product.YouTubeUrl = youTubeUrl;
            }

            // The activity log is added before the save, so it is committed in the same
            // SaveChangesAsync as the product change.
            var actor = (await AuthProvider.GetAuthenticationStateAsync()).User;
            db.ActivityLogs.Add(new ActivityLog { WorkspaceId = wid.Value, ActorUserId = actor.FindFirstValue(ClaimTypes.NameIdentifier), ActorName = actor.Identity?.Name, EntityType = "Product", ActionType = EditTarget is null ? "Created" : "Updated", Summary = $"Product {name} saved", CreatedUtc = DateTime.UtcNow });
            // This first save assigns the Id of a new product, and the image folder path below
            // depends on that Id.
            await db.SaveChangesAsync();

            // ✅ Save image to:
            // wwwroot/uploads/products/{workspace}/{productid}/{code}.ext
            var root = Config["Uploads:RootPath"];
            // The upload root comes from configuration if set, otherwise the web root plus
            // "uploads", and if there is no web root then a wwwroot folder under the app base
            // directory.
            if (string.IsNullOrWhiteSpace(root))
            {
                var webRoot = Env.WebRootPath;
                if (string.IsNullOrWhiteSpace(webRoot))
                    webRoot = Path.Combine(AppContext.BaseDirectory, "wwwroot");

                root = Path.Combine(webRoot, "uploads");
            }

            Directory.CreateDirectory(root);

            // Both wid and product are non-null here, because every path that left them null
            // returned earlier.
            var productFolder = Path.Combine(root, "products", wid!.Value.ToString(), product!.Id.ToString());

            // Removal applies only when no new file is pending. It deletes every file in the
            // product's folder and is the only place ImageThumbUrl is cleared.
            if (_removeExistingImage && _pendingImageFile == null)
            {
                if (Directory.Exists(productFolder))
                {
                    foreach (var existingFile in Directory.GetFiles(productFolder))
                    {
                        File.Delete(existingFile);
                    }
                }

                product.ImageUrl = null;
                product.ImageThumbUrl = null;
                product.ImageUpdatedUtc = DateTime.UtcNow;
            }

            if (_pendingImageFile != null)
            {
                var ext = Path.GetExtension(_pendingImageFile.Name)?.ToLowerInvariant() ?? ".png";

                Directory.CreateDirectory(productFolder);

                // The folder is emptied first so it holds only the newly uploaded image.
                foreach (var existingFile in Directory.GetFiles(productFolder))
                {
                    File.Delete(existingFile);
                }

                // The file name is built from the final barcode, including a generated one.
                var fileName = BuildProductImageFileName(barcode, ext);
                var savePath = Path.Combine(productFolder, fileName);

                // OpenReadStream enforces MaxImageBytes. If the copy throws, the product row is
                // already saved by the first SaveChangesAsync, and the error appears through the
                // general catch.
                await using (var src = _pendingImageFile.OpenReadStream(MaxImageBytes))
                await using (var dst = new FileStream(savePath, FileMode.Create, FileAccess.Write, FileShare.None))
                    await src.CopyToAsync(dst);

                // The URL mirrors the folder layout under the uploads root, which assumes that
                // root is served at /uploads.
                product.ImageUrl = $"/uploads/products/{wid.Value}/{product.Id}/{fileName}";
                product.ImageUpdatedUtc = DateTime.UtcNow;
                product.UpdatedUtc = DateTime.UtcNow;
            }

            // The second save stores the image fields changed by either the removal or the upload
            // branch.
            await db.SaveChangesAsync();
            await RefreshSetupStatusAsync();

            ProductModalErrorMessage = null;
            // Editor and image state are reset only after both saves succeed, so a failure keeps
            // the pending file for another try.
            ResetPendingImageState();
            ShowEditor = false;
            await LoadAsync();
        }
        catch (DbUpdateException ex)
        {
            // GetBaseException returns the innermost exception, which usually carries the database
            // provider's own message rather than the generic update error.
            var msg = ex.GetBaseException()?.Message ?? ex.InnerException?.Message ?? ex.Message;
            ProductModalErrorMessage = $"Save failed: {msg}";
        }
        catch (Exception ex)
        {
            ProductModalErrorMessage = $"Save failed: {ex.Message}";
        }
    }
}
