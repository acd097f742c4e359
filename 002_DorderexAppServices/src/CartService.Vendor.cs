/*
 * Vendor-specific cart and product operations. They check that a lookup code or barcode is free
 * within a workspace, add a manual vendor line, and create a product that is then added to the
 * cart by barcode. A typed tag is resolved to one of the vendor's active assigned locations by the
 * longest matching location-code prefix, and the rest of the tag becomes the item number. Each
 * method opens its own short-lived context from the factory.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;
using Dorderex.Data.Entities;

namespace Dorderex.App.Services
{
    public sealed partial class CartService
    {
        public async Task<(bool Ok, string Message)> IsLookupCodeAvailableAsync(System.Guid workspaceId, string lookupCode)
        {
            // A null code is treated as empty; the trimmed original is kept for the message.
            var code = (lookupCode ?? "").Trim();
            var compact = CompactLookupCode(code);
            await using var db = await _dbFactory.CreateDbContextAsync();
            // Stored codes are compared with hyphens and spaces removed and upper-cased, against
            // the compacted input, and the check is limited to the workspace.
            return await db.Products.AnyAsync(x => x.WorkspaceId == workspaceId && x.LookupCode != null
                    && x.LookupCode.Replace("-", "").Replace(" ", "").ToUpper() == compact)
                ? (false, $"Lookup code {code} is already in use.")
                : (true, "");
        }

        public async Task<(bool Ok, string Message)> IsBarcodeAvailableAsync(System.Guid workspaceId, string barcode)
        {
            var code = (barcode ?? "").Trim();
            await using var db = await _dbFactory.CreateDbContextAsync();
            // Barcodes match exactly after the input is trimmed, unlike lookup codes.
            return await db.Products.AnyAsync(x => x.WorkspaceId == workspaceId && x.Barcode == code)
                ? (false, "That barcode already exists.")
                : (true, "");
        }

        /// <summary>
        /// Adds a manual vendor line whose tag (location code + item number) names one of the
        /// vendor's assigned booths.
        /// </summary>
        public async Task<(bool ok, string message)> AddManualItemForVendorAsync(System.Guid workspaceId, int vendorId, string name, decimal price, bool taxable, string lookupCode)
        {
            SetWorkspace(workspaceId);
            await using var db = await _dbFactory.CreateDbContextAsync();
            var (vendor, location, itemNumber) = await FindVendorLocationAsync(db, workspaceId, vendorId, lookupCode);
            // Fails when the vendor is absent, inactive or in another workspace, or when no active
            // assigned location code prefixes the tag.
            if (vendor is null || location is null) return (false, "Selected location is not valid for this vendor.");

            // Only NoUploadExtraCommissionPercent is taken from the workspace settings, and it is
            // stored on the line next to the vendor's standard commission.
            var extra = (await GetOrCreateSettingsAsync(db, workspaceId, DefaultSettings, false)).NoUploadExtraCommissionPercent;
            // A tag equal to just the location code leaves an empty item number, so the location
            // code alone becomes the tag; otherwise VendorTagCode.Build joins the two. A blank
            // name falls back to this tag as the description.
            var tag = itemNumber == "" ? location.LocationCode : VendorTagCode.Build(location.LocationCode, itemNumber);
            var desc = string.IsNullOrWhiteSpace(name) ? tag : name.Trim();
            try
            {
                AddManualLine(new ManualCartLineInput
                {
                    Description = desc,
                    UnitPrice = price,
                    Taxable = taxable,
                    VendorId = vendor.Id,
                    VendorName = vendor.DisplayName,
                    LocationId = location.Id,
                    LocationCode = tag,
                    IsManualVendorItem = true,
                    StandardCommissionPercent = vendor.CommissionPercent,
                    NoUploadExtraCommissionPercent = extra
                });
            }
            catch (InvalidOperationException ex)
            {
                // An InvalidOperationException from AddManualLine becomes a failed result carrying
                // its message instead of propagating.
                return (false, ex.Message);
            }
            return (true, $"{desc} added");
        }

        /// <summary>
        /// Saves a new product for the vendor at the booth its tag names, then adds it to the cart.
        /// </summary>
        public async Task<(bool ok, string message)> CreateProductAndAddToCartAsync(System.Guid workspaceId, int vendorId, string barcode, string name, decimal price, bool taxable, string lookupCode)
        {
            // The product is committed and this context disposed before the cart step, which finds
            // the product again by barcode.
            await using (var db = await _dbFactory.CreateDbContextAsync())
            {
                var (vendor, location, itemNumber) = await FindVendorLocationAsync(db, workspaceId, vendorId, lookupCode);
                if (vendor is null || location is null) return (false, "Selected location is not valid for this vendor.");

                db.Products.Add(new Product
                {
                    WorkspaceId = workspaceId,
                    Name = name.Trim(),
                    Barcode = barcode.Trim(),
                    Price = price,
                    Taxable = taxable,
                    IsActive = true,
                    ShowOnline = true,
                    VendorId = vendor.Id,
                    LocationId = location.Id,
                    VendorItemNumber = itemNumber == "" ? null : itemNumber,
                    LookupCode = itemNumber == "" ? null : VendorTagCode.Build(location.LocationCode, itemNumber),
                    CreatedUtc = DateTime.UtcNow,
                    UpdatedUtc = DateTime.UtcNow
                });
                await db.SaveChangesAsync();
            }

            // If the cart step fails, the product stays saved and only the returned message
            // reports the failure.
            var (ok, msg) = await AddByBarcodeForVendorAsync(workspaceId, vendorId, barcode);
            return ok ? (true, "Added to inventory and cart.") : (false, msg);
        }

        /// <summary>
        /// The vendor and the assigned booth whose code starts the tag; the rest of the tag is the
        /// item number.
        /// </summary>
        private static async Task<(Vendor? vendor, Location? location, string itemNumber)> FindVendorLocationAsync(AppDbContext db, System.Guid workspaceId, int vendorId, string lookupCode)
        {
            var tag = (lookupCode ?? "").Trim();
            // The vendor must be active and in the workspace. Locations come from the vendor's
            // assignments joined to active locations, so the two lookups are independent and
            // either result may be null.
            var vendor = await db.Vendors.AsNoTracking().FirstOrDefaultAsync(x => x.Id == vendorId && x.WorkspaceId == workspaceId && x.IsActive);
            var locations = await db.VendorLocationAssignments.AsNoTracking()
                .Where(a => a.WorkspaceId == workspaceId && a.VendorId == vendorId)
                .Join(db.Locations.Where(l => l.IsActive), a => a.LocationId, l => l.Id, (a, l) => l)
                .ToListAsync();
            // The prefix match ignores case, the longest code wins, and empty codes are skipped
            // because every tag starts with "". Example: tag B127 with assigned codes B1 and B12
            // picks B12 and leaves item number 7.
            var location = locations
                .Where(l => l.LocationCode != "" && tag.StartsWith(l.LocationCode, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(l => l.LocationCode.Length)
                .FirstOrDefault();
            // The item number is the trimmed rest of the tag after the matched code, and it is
            // empty when no location matched.
            return (vendor, location, location is null ? "" : tag[location.LocationCode.Length..].Trim());
        }
    }
}
