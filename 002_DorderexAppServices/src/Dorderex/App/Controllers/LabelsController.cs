/*
 * Builds a PDF label sheet for a signed-in user. The user's workspace is looked up from their id
 * claim, and the ids and copies query strings are parsed. The matching workspace products are then
 * handed to the label generator in the order the ids were given.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Dorderex.Core.Labels;
using Dorderex.Data;

namespace Dorderex.App.Controllers;

[Authorize]
public sealed class LabelsController : Controller
{
    private readonly AppDbContext _db;
    private readonly ILabelPdfGenerator _labels;

    public LabelsController(AppDbContext db, ILabelPdfGenerator labels)
    {
        _db = db;
        _labels = labels;
    }

    /// <summary>
    /// The label sheet the products pages open: ids=1,2, copies=1=3,2=1, type=barcode|qr. Only
    /// products of the signed-in user's workspace are printed.
    /// </summary>
    [HttpGet("/labels/pdf")]
    public async Task<IActionResult> Pdf(string? ids, string? copies, string? type)
    {
        var userId = User.FindFirstValue(ClaimTypes.NameIdentifier);
        // FirstOrDefaultAsync returns the default workspace id when no user row matches the claim.
        var workspaceId = await _db.Users.AsNoTracking().Where(u => u.Id == userId).Select(u => u.WorkspaceId).FirstOrDefaultAsync();

        // Non-numeric, zero and negative ids are dropped and duplicates removed; "3,x,3,-1,5"
        // gives [3,5].
        var idList = (ids ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(s => int.TryParse(s, out var n) ? n : 0).Where(n => n > 0).Distinct().ToList();
        var copyMap = new Dictionary<int, int>();
        foreach (var pair in (copies ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            var kv = pair.Split('=');
            // Malformed pairs are skipped, and a repeated id keeps its last count; "1=3,1=2" maps
            // 1 to 2.
            if (kv.Length == 2 && int.TryParse(kv[0], out var id) && int.TryParse(kv[1], out var n))
                copyMap[id] = n;
        }

        var products = await _db.Products.AsNoTracking()
            .Where(p => p.WorkspaceId == workspaceId && idList.Contains(p.Id))
            .ToListAsync();
        // Returns 404 when no requested id belongs to the workspace, including when ids is empty.
        if (products.Count == 0)
            return NotFound();

        var pdf = _labels.BuildProductLabelsPdf(
            products.OrderBy(p => idList.IndexOf(p.Id)).ToList(),
            id => copyMap.TryGetValue(id, out var n) ? n : 1,
            new BarcodeLabelOptions(),
            string.Equals(type, "qr", StringComparison.OrdinalIgnoreCase) ? LabelCodeType.QrCode : LabelCodeType.Barcode);

        return File(pdf, "application/pdf");
    }
}
