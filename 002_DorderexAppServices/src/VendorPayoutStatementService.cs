/*
 * Builds and advances vendor payout statements through the states Draft, Finalized and Paid.
 * GenerateDraftAsync reads the vendor's sale items and active adjustments for a date range and
 * turns them into signed statement lines. It derives the statement totals from those lines and
 * saves the statement with a numbered draft inside a transaction. FinalizeAsync and MarkPaidAsync
 * each load one statement, check its current status and move it one step forward, so they must be
 * called in that order. Every method opens and disposes its own context from the factory, so no
 * tracked state is shared between calls.
 */
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;
using Dorderex.Data.Entities;

namespace Dorderex.App.Services;

public sealed class VendorPayoutStatementService
{
    private readonly IDbContextFactory<AppDbContext> _dbFactory;

    public VendorPayoutStatementService(IDbContextFactory<AppDbContext> dbFactory)
    {
        _dbFactory = dbFactory;
    }

    public async Task<long> GenerateDraftAsync(
        Guid workspaceId,
        int vendorId,
        DateTime periodStartUtc,
        DateTime periodEndUtc,
        string createdByUserId,
        CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);

        // Both bounds drop the time of day, and the end moves to the next midnight, so a period
        // ending at 15:00 on a day still includes every sale made later that day.
        var fromUtc = periodStartUtc.Date;
        var toUtcExclusive = periodEndUtc.Date.AddDays(1);

        // Sale items are filtered by workspace and vendor, but the date range is taken from the
        // parent sale's SaleUtc. A null commission snapshot becomes 0, which means that sale gets
        // no commission line.
        var saleItems = await db.SaleItems
            .Join(
                db.Sales,
                i => i.SaleId,
                s => s.Id,
                (i, s) => new { i, s })
            .Where(x =>
                x.i.WorkspaceId == workspaceId &&
                x.i.VendorId == vendorId &&
                x.s.SaleUtc >= fromUtc &&
                x.s.SaleUtc < toUtcExclusive)
            .Select(x => new
            {
                SaleItemId = x.i.Id,
                SaleId = x.s.Id,
                x.s.SaleUtc,
                ItemName = x.i.NameSnapshot,
                x.i.LineTotal,
                CommissionAmount = x.i.CommissionAmountSnapshot ?? 0m
            })
            .ToListAsync(cancellationToken);

        // Archived adjustments are skipped, and the same half-open range is applied to their
        // effective date.
        var adjustments = await db.VendorPayoutAdjustments
            .Where(x =>
                x.WorkspaceId == workspaceId &&
                x.VendorId == vendorId &&
                !x.IsArchived &&
                x.EffectiveDateUtc >= fromUtc &&
                x.EffectiveDateUtc < toUtcExclusive)
            .ToListAsync(cancellationToken);

        // The number is counted and the statement inserted in one transaction. On SQLite it takes
        // the write lock first, so two drafts generated at once do not take the same number.
        await using var transaction = await db.Database.BeginTransactionAsync(cancellationToken);
        var statement = new VendorPayoutStatement
        {
            WorkspaceId = workspaceId,
            VendorId = vendorId,
            PeriodStartUtc = fromUtc,
            PeriodEndUtc = periodEndUtc.Date,
            StatementNumber = await GenerateStatementNumberAsync(db, cancellationToken),
            Status = "Draft",
            CreatedUtc = DateTime.UtcNow,
            CreatedByUserId = createdByUserId
        };

        var lines = new List<VendorPayoutStatementLine>();
        // SortOrder starts at 1 and runs across all lines. Each sale is followed directly by its
        // commission line, and all adjustments come after the sales.
        var sort = 1;

        foreach (var item in saleItems)
        {
            lines.Add(new VendorPayoutStatementLine
            {
                WorkspaceId = workspaceId,
                VendorId = vendorId,
                EntryUtc = item.SaleUtc,
                Type = "Sale",
                Description = string.IsNullOrWhiteSpace(item.ItemName)
                    ? $"Sale #{item.SaleId}"
                    : item.ItemName,
                Amount = item.LineTotal,
                SaleId = item.SaleId,
                SaleItemId = item.SaleItemId,
                SortOrder = sort++
            });

            // Commission is stored as a negative line so that summing all lines gives the net
            // payout.
            if (item.CommissionAmount > 0m)
            {
                lines.Add(new VendorPayoutStatementLine
                {
                    WorkspaceId = workspaceId,
                    VendorId = vendorId,
                    EntryUtc = item.SaleUtc,
                    Type = "Commission",
                    Description = $"Commission withheld for sale #{item.SaleId}",
                    Amount = -item.CommissionAmount,
                    SaleId = item.SaleId,
                    SaleItemId = item.SaleItemId,
                    SortOrder = sort++
                });
            }
        }

        // Adjustments are ordered by effective date, with Id breaking ties, so the line order is
        // stable.
        foreach (var adjustment in adjustments.OrderBy(x => x.EffectiveDateUtc).ThenBy(x => x.Id))
        {
            lines.Add(new VendorPayoutStatementLine
            {
                WorkspaceId = workspaceId,
                VendorId = vendorId,
                EntryUtc = adjustment.EffectiveDateUtc,
                Type = adjustment.Type,
                Description = string.IsNullOrWhiteSpace(adjustment.Note)
                    ? adjustment.Type
                    : adjustment.Note,
                Amount = adjustment.Amount < 0m ? Math.Abs(adjustment.Amount) : -adjustment.Amount,
                VendorPayoutAdjustmentId = adjustment.Id,
                SortOrder = sort++
            });
        }

        // Worked example: lines of 100 (sale), -10 (commission), -20 and +5 (adjustments) give
        // GrossSales 100, CommissionTotal 10, DeductionTotal 20, CreditTotal 5 and NetPayout 75.
        statement.GrossSales = lines.Where(x => x.Type == "Sale").Sum(x => x.Amount);
        statement.CommissionTotal = Math.Abs(lines.Where(x => x.Type == "Commission").Sum(x => x.Amount));
        // Any negative line that is not a commission counts here, whatever its Type.
        statement.DeductionTotal = Math.Abs(lines.Where(x => x.Amount < 0m && x.Type != "Commission").Sum(x => x.Amount));
        statement.CreditTotal = lines.Where(x => x.Amount > 0m && x.Type != "Sale").Sum(x => x.Amount);
        statement.NetPayout = lines.Sum(x => x.Amount);
        statement.Lines = lines;

        db.VendorPayoutStatements.Add(statement);
        await db.SaveChangesAsync(cancellationToken);
        await transaction.CommitAsync(cancellationToken);

        // Id is read after SaveChangesAsync, once the saved row's key has been set on the entity.
        return statement.Id;
    }

    public async Task FinalizeAsync(
        long statementId,
        string finalizedByUserId,
        CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);

        // An unknown id throws rather than returning, so callers must handle
        // InvalidOperationException.
        var statement = await db.VendorPayoutStatements.FirstOrDefaultAsync(x => x.Id == statementId, cancellationToken);
        if (statement is null)
            throw new InvalidOperationException("Statement not found.");

        // The status check ignores case, but the new status is always written as "Finalized".
        if (!string.Equals(statement.Status, "Draft", StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("Only draft statements can be finalized.");

        statement.Status = "Finalized";
        statement.FinalizedUtc = DateTime.UtcNow;
        statement.FinalizedByUserId = finalizedByUserId;

        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task MarkPaidAsync(
        long statementId,
        DateTime paidUtc,
        string paymentMethod,
        string paymentReference,
        string paidByUserId,
        CancellationToken cancellationToken = default)
    {
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);

        var statement = await db.VendorPayoutStatements.FirstOrDefaultAsync(x => x.Id == statementId, cancellationToken);
        if (statement is null)
            throw new InvalidOperationException("Statement not found.");

        // Only a finalized statement can be paid, so a draft must go through FinalizeAsync first.
        if (!string.Equals(statement.Status, "Finalized", StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("Only finalized statements can be marked paid.");

        statement.Status = "Paid";
        // paidUtc is stored as passed in, unlike the other timestamps, which use the current UTC
        // time.
        statement.PaidUtc = paidUtc;
        // A blank or whitespace method or reference is stored as null, and any other value is
        // trimmed.
        statement.PaymentMethod = string.IsNullOrWhiteSpace(paymentMethod) ? null : paymentMethod.Trim();
        statement.PaymentReference = string.IsNullOrWhiteSpace(paymentReference) ? null : paymentReference.Trim();
        statement.PaidByUserId = paidByUserId;

        await db.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// The number is the current UTC date prefix plus one more than the count of existing numbers
    /// with that prefix. Statements in every workspace are counted, so the third statement of a day
    /// gets the suffix 0003. D4 pads the count to at least four digits, and counts above 9999
    /// simply get longer.
    /// </summary>
    private static async Task<string> GenerateStatementNumberAsync(
        AppDbContext db,
        CancellationToken cancellationToken)
    {
        var prefix = $"VPS-{DateTime.UtcNow:yyyyMMdd}-";
        var count = await db.VendorPayoutStatements
            .CountAsync(x => x.StatementNumber.StartsWith(prefix), cancellationToken);

        return prefix + (count + 1).ToString("D4");
    }
}
