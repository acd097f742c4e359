/*
 * Saves previewed product rows for a workspace in one batch. ImportAsync opens its own context and
 * loads the workspace's existing barcodes into a set. For each valid row it keeps or generates a
 * unique barcode, optionally numbers the item for a vendor and location, builds its lookup code
 * and adds the product. A single SaveChangesAsync at the end writes them all, and a summary
 * message is chosen from the counts. Duplicates are counted and skipped, not treated as errors.
 */
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;
using Dorderex.Data.Entities;

namespace Dorderex.App.Services;

public class ProductCsvImportService
{
    private readonly IDbContextFactory<AppDbContext> _dbFactory;

    public ProductCsvImportService(IDbContextFactory<AppDbContext> dbFactory)
    {
        _dbFactory = dbFactory;
    }

    public async Task<ImportResult> ImportAsync(
        Guid workspaceId,
        List<ProductCsvImportRowPreview> rows,
        int? vendorId = null,
        int? locationId = null)
    {
        // The context lives only for this call, so added products and the duplicate set are not
        // shared between imports.
        await using var db = await _dbFactory.CreateDbContextAsync();

        var result = new ImportResult();
        var skippedDuplicates = 0;

        var existingBarcodes = await db.Products
            .AsNoTracking()
            .Where(p => p.WorkspaceId == workspaceId &&
                        p.Barcode != null &&
                        p.Barcode != "")
            .Select(p => p.Barcode!)
            .ToListAsync();

        // Trimmed, case-insensitive comparison means " abc123" in the database blocks "ABC123"
        // from the file; barcodes added in this call join the set, so repeats within the file are
        // caught too.
        var seenBarcodes = new HashSet<string>(
            existingBarcodes.Select(x => x.Trim()),
            StringComparer.OrdinalIgnoreCase);

        // The seed is read once and then advanced locally, so generated barcodes need no further
        // queries.
        var barcodeSeed = await InternalBarcodeGenerator.GetNextSeedAsync(db, workspaceId);
        int? nextItemNumber = null;

        foreach (var row in rows)
        {
            // Invalid rows are dropped silently; they count neither as imported, as duplicates nor
            // as errors.
            if (!row.IsValid)
                continue;

            try
            {
                string barcode;

                if (!string.IsNullOrWhiteSpace(row.Barcode))
                {
                    barcode = row.Barcode.Trim();
                    if (!seenBarcodes.Add(barcode))
                    {
                        skippedDuplicates++;
                        continue;
                    }
                }
                else
                {
                    barcode = InternalBarcodeGenerator.Format(workspaceId, barcodeSeed++);
                    // A generated code that is already taken moves the seed on until a free one is
                    // found, e.g. if sequence 5 exists the next try is 6.
                    while (!seenBarcodes.Add(barcode))
                        barcode = InternalBarcodeGenerator.Format(workspaceId, barcodeSeed++);
                }

                String? itemNumber = null;
                if (vendorId.HasValue && locationId.HasValue)
                {
                    // The next vendor item number is queried only on the first row that needs it
                    // and then incremented in memory, e.g. 1001, 1002, 1003 for a fresh vendor and
                    // location.
                    nextItemNumber ??= int.Parse(await GetNextVendorItemNumberAsync(db, workspaceId, vendorId.Value, locationId.Value));
                    itemNumber = (nextItemNumber++).ToString();
                }

                // A lookup code needs an item number, so it is only built when both vendorId and
                // locationId were given.
                string? lookupCode = null;
                if (!string.IsNullOrWhiteSpace(itemNumber) && locationId.HasValue)
                {
                    var locCode = await db.Locations
                        .Where(x => x.Id == locationId.Value && x.WorkspaceId == workspaceId)
                        .Select(x => x.LocationCode)
                        .FirstOrDefaultAsync();

                    if (!string.IsNullOrWhiteSpace(locCode))
                    {
                        lookupCode = VendorTagCode.Build(locCode, itemNumber);
                        var dupLookup = await db.Products.AnyAsync(p =>
                            p.WorkspaceId == workspaceId && p.LookupCode == lookupCode);
                        // The item number and barcode are already taken at this point, so a row
                        // skipped here leaves a gap in both sequences.
                        if (dupLookup)
                        {
                            skippedDuplicates++;
                            continue;
                        }
                    }
                }

                var product = new Product
                {
                    Name = row.Name.Trim().Trim('"'),
                    Barcode = barcode,
                    Price = row.Price,
                    Category = row.Category,
                    Subcategory = row.Subcategory,
                    OnHand = row.OnHand,
                    QuantityOnHand = row.OnHand,
                    IsActive = row.IsActive,
                    ShowOnline = true,
                    Taxable = true,
                    VendorId = vendorId,
                    LocationId = locationId,
                    VendorItemNumber = itemNumber,
                    LookupCode = lookupCode,
                    WorkspaceId = workspaceId,
                    CreatedUtc = DateTime.UtcNow,
                    UpdatedUtc = DateTime.UtcNow
                };

                db.Products.Add(product);
                result.Imported++;
            }
            catch (Exception ex)
            {
                // An exception in one row is recorded and the loop moves on; failures in
                // SaveChangesAsync below are not caught here.
                result.Errors.Add("Row failed: " + ex.Message);
            }
        }

        await db.SaveChangesAsync();

        // Checked in order: imports with duplicates, imports only, duplicates only, errors only,
        // then nothing at all.
        if (result.Imported > 0 && skippedDuplicates > 0)
        {
            result.Message = $"Imported {result.Imported} products. Skipped {skippedDuplicates} duplicates.";
        }
        else if (result.Imported > 0)
        {
            result.Message = $"Imported {result.Imported} products.";
        }
        else if (skippedDuplicates > 0)
        {
            result.Message = $"No new products imported. Skipped {skippedDuplicates} duplicates.";
        }
        else if (result.Errors.Count > 0)
        {
            result.Message = "Import failed. Fix errors and try again.";
        }
        else
        {
            result.Message = "No products were imported.";
        }

        return result;
    }

    private async Task<string> GetNextVendorItemNumberAsync(
        AppDbContext db,
        Guid workspaceId,
        int vendorId,
        int locationId)
    {
        var existing = await db.Products
            .AsNoTracking()
            .Where(p => p.WorkspaceId == workspaceId &&
                        p.VendorId == vendorId &&
                        p.LocationId == locationId &&
                        p.VendorItemNumber != null)
            .Select(p => p.VendorItemNumber!)
            .ToListAsync();

        // Starting at 1000 makes the first number for a vendor and location 1001; stored numbers
        // that are not integers are ignored.
        var max = 1000;

        foreach (var value in existing)
        {
            if (int.TryParse(value, out var n) && n > max)
                max = n;
        }

        return (max + 1).ToString();
    }
}

/// <summary>
/// Imported counts products added to the context, before they are saved.
/// </summary>
public sealed class ImportResult
{
    public int Imported { get; set; }
    public string Message { get; set; } = "";
    public List<string> Errors { get; set; } = new();
}
