/*
 * Works out three setup flags for a workspace: whether a receipt header is set, whether any
 * product exists, and whether any sale exists. It runs three separate read-only queries on the
 * injected context.
 */
using Microsoft.EntityFrameworkCore;
using Dorderex.Core.Setup;
using Dorderex.Data;

namespace Dorderex.App.Services;

public sealed class WorkspaceSetupEvaluator
{
    private readonly AppDbContext _db;

    public WorkspaceSetupEvaluator(AppDbContext db)
    {
        _db = db;
    }

    public async Task<WorkspaceSetupState> EvaluateAsync(Guid workspaceId, CancellationToken ct = default)
    {
        // Where several settings rows exist, the most recently updated one decides; only its
        // ReceiptHeader is loaded.
        var settings = await _db.AppSettings.AsNoTracking()
            .Where(x => x.WorkspaceId == workspaceId)
            .OrderByDescending(x => x.UpdatedUtc)
            .Select(x => new { x.ReceiptHeader })
            .FirstOrDefaultAsync(ct);

        // No settings row, or a blank header, counts as no receipt.
        var hasReceipt = settings is not null && !string.IsNullOrWhiteSpace(settings.ReceiptHeader);

        var hasProduct = await _db.Products.AsNoTracking()
            .AnyAsync(p => p.WorkspaceId == workspaceId, ct);

        var hasSale = await _db.Sales.AsNoTracking()
            .AnyAsync(s => s.WorkspaceId == workspaceId, ct);

        return new WorkspaceSetupState(hasReceipt, hasProduct, hasSale);
    }
}
