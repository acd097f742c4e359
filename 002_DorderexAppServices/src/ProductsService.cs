/*
 * Reads and writes products with Entity Framework Core, and every query is filtered by workspace
 * id, so callers pass the workspace with each product id. Read methods use AsNoTracking and return
 * detached entities. Write methods load tracked rows, change them and save once per call.
 * GetPagedAsync builds one filtered and sorted query, then uses it for both the total count and
 * the page of items.
 */
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;
using Dorderex.Data.Entities;

namespace Dorderex.App.Services;

public sealed class ProductsService
{
    private readonly AppDbContext _db;
    public ProductsService(AppDbContext db) => _db = db;

    public sealed record Query(Guid WorkspaceId, string Search, string Sort, int Page, int PageSize, bool ActiveOnly = false);
    public sealed record PagedResult<T>(IReadOnlyList<T> Items, int TotalCount);

    public async Task<PagedResult<Product>> GetPagedAsync(Query q)
    {
        // Values below 1 are replaced with a `with` copy, so Page 0 becomes 1 and PageSize -5
        // becomes 25; there is no upper limit on PageSize.
        if (q.Page < 1) q = q with { Page = 1 };
        if (q.PageSize < 1) q = q with { PageSize = 25 };

        IQueryable<Product> query = _db.Products.AsNoTracking()
            .Where(p => p.WorkspaceId == q.WorkspaceId);

        if (q.ActiveOnly) query = query.Where(p => p.IsActive);

        if (!string.IsNullOrWhiteSpace(q.Search))
        {
            // The trimmed text is wrapped in % for a substring match on Name or Barcode, and rows
            // whose Barcode is null match on Name only.
            var s = q.Search.Trim();
            query = query.Where(p => EF.Functions.Like(p.Name, $"%{s}%")
                                  || (p.Barcode != null && EF.Functions.Like(p.Barcode, $"%{s}%")));
        }

        // A null or unknown Sort falls back to name ascending; both price sorts use Name to break
        // ties.
        query = q.Sort switch
        {
            "name_desc"  => query.OrderByDescending(p => p.Name),
            "price_asc"  => query.OrderBy(p => p.Price).ThenBy(p => p.Name),
            "price_desc" => query.OrderByDescending(p => p.Price).ThenBy(p => p.Name),
            "newest"     => query.OrderByDescending(p => p.CreatedUtc),
            _            => query.OrderBy(p => p.Name)
        };

        // The count runs on the full filtered query before Skip and Take, so TotalCount covers all
        // matches; for example, Page 3 with PageSize 25 skips 50 rows.
        var total = await query.CountAsync();
        var items = await query
            .Skip((q.Page - 1) * q.PageSize)
            .Take(q.PageSize)
            .ToListAsync();

        return new PagedResult<Product>(items, total);
    }

    public Task<Product?> GetByIdAsync(Guid workspaceId, int id) =>
        _db.Products.AsNoTracking().FirstOrDefaultAsync(p => p.WorkspaceId == workspaceId && p.Id == id);

    public async Task<int> CreateAsync(Guid workspaceId, Product p)
    {
        // Whatever the caller set for workspace and timestamps is overwritten, and the id read
        // back after saving is the one the database assigned.
        p.WorkspaceId = workspaceId;
        p.CreatedUtc = DateTime.UtcNow;
        p.UpdatedUtc = DateTime.UtcNow;
        _db.Products.Add(p);
        await _db.SaveChangesAsync();
        return p.Id;
    }

    public async Task UpdateAsync(Guid workspaceId, Product updated)
    {
        // Only the fields below are copied, so CreatedUtc and WorkspaceId keep their stored
        // values; an id from another workspace counts as not found.
        var row = await _db.Products.FirstOrDefaultAsync(p => p.WorkspaceId == workspaceId && p.Id == updated.Id)
                  ?? throw new InvalidOperationException("Product not found.");
        row.Name        = updated.Name;
        row.Barcode     = updated.Barcode;
        row.Price       = updated.Price;
        row.Taxable     = updated.Taxable;
        row.OnHand      = updated.OnHand;
        row.IsActive    = updated.IsActive;
        row.UpdatedUtc  = DateTime.UtcNow;
        await _db.SaveChangesAsync();
    }

    public async Task DeleteAsync(Guid workspaceId, int id)
    {
        var row = await _db.Products.FirstOrDefaultAsync(x => x.WorkspaceId == workspaceId && x.Id == id);
        // A missing id, or an id from another workspace, returns without error.
        if (row is null) return;
        _db.Products.Remove(row);
        await _db.SaveChangesAsync();
    }

    public Task<bool> BarcodeExistsAsync(Guid workspaceId, string barcode, int? excludingId = null)
    {
        var q = _db.Products.AsNoTracking()
            .Where(p => p.WorkspaceId == workspaceId && p.Barcode == barcode);
        // Passing the edited product's own id keeps an unchanged barcode from counting as a
        // duplicate of itself.
        if (excludingId is int id) q = q.Where(p => p.Id != id);
        return q.AnyAsync();
    }

    public async Task ApplyBulkAsync(Guid workspaceId, int[] ids, Action<Product> mutate)
    {
        // An empty array returns before any query; ids outside the workspace are skipped without
        // error, and all changes from mutate are saved together.
        if (ids.Length == 0) return;
        var rows = await _db.Products
            .Where(p => p.WorkspaceId == workspaceId && ids.Contains(p.Id))
            .ToListAsync();
        foreach (var r in rows) { mutate(r); r.UpdatedUtc = DateTime.UtcNow; }
        await _db.SaveChangesAsync();
    }
}
