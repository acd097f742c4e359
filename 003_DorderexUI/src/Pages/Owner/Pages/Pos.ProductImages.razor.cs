/*
 * Rebuilds the map of image URLs for the products in the current cart, reading them from the
 * database for this workspace only.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Dorderex.Data; // AppDbContext
using System.Linq;

namespace Dorderex.UI.Pages.Owner.Pages;

public partial class Pos
{
    private async Task RefreshProductImagesAsync()
    {
        var productIds = Cart.Lines.Select(x => x.ProductId).Distinct().ToList();
        // An empty cart clears the map and skips opening a database context.
        if (productIds.Count == 0)
        {
            _productImageMap.Clear();
            return;
        }

        await using var db = await DbFactory.CreateDbContextAsync();

        // This replaces the whole map, so products not found in this workspace get no entry.
        _productImageMap = await db.Products
            .AsNoTracking()
            .Where(x => x.WorkspaceId == _workspaceId && productIds.Contains(x.Id))
            .Select(x => new { x.Id, x.ImageUrl })
            .ToDictionaryAsync(x => x.Id, x => x.ImageUrl);
    }
}
