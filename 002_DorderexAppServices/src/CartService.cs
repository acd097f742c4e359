/*
 * Keeps an in-memory point-of-sale cart for one workspace and turns it into a stored sale. Scans
 * and manual entries fill Lines and ManualLines, while discount, tip and payment fields are set on
 * the same instance. ComputeTotalsAsync prices the cart with a tax rate that is read once from the
 * workspace settings row and cached until the workspace changes or the cache is cleared.
 * CompleteSaleAsync resolves the payment rows and reserves the next daily sale number through a
 * per-workspace, per-day counter row. It then writes the sale, its items, payments, stock changes
 * and an activity entry in one transaction, and clears the cart. SetWorkspace must come first;
 * most database-backed methods fail or return an error while the workspace id is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Dorderex.Core.POS;
using Dorderex.Data;
using Dorderex.Data.Entities;

namespace Dorderex.App.Services
{
    public sealed partial class CartService
    {
        /// <summary>
        /// Each database operation creates and disposes its own context from this factory; the cart
        /// itself lives only in this instance's lists and properties.
        /// </summary>
        private readonly IDbContextFactory<AppDbContext> _dbFactory;
        /// <summary>
        /// Guid.Empty means no workspace has been chosen. The catalog add, totals, settings and
        /// checkout paths check for it and fail or return an error before touching the database.
        /// </summary>
        private System.Guid _workspaceId = System.Guid.Empty;

        // POS discount
        public decimal DiscountPercent { get; private set; } = 0m;

        // POS tip
        public decimal TipAmount { get; private set; } = 0m;

        /// <summary>
        /// Catalog lines, most recently added or rescanned first, because new lines are inserted at
        /// index 0 and a rescan moves its line back to the top. The add methods keep at most one
        /// line per product id, since a rescan raises the existing line's quantity.
        /// </summary>
        public List<CartLine> Lines { get; } = new();
        /// <summary>
        /// Free-typed lines with no product row. Each is identified by its Key and is never merged
        /// with another, even when the descriptions match.
        /// </summary>
        public List<ManualCartLine> ManualLines { get; } = new();

        /// <summary>
        /// Text copies of the payment choice stored on the sale. CompleteSaleAsync trims them,
        /// falling back to Cash for a blank method and to null for a blank provider.
        /// </summary>
        public string PaymentMethod { get; set; } = "Cash";
        public string PaymentProvider { get; set; } = "Cash";
        /// <summary>
        /// Decides how payments are written: any value other than Split becomes one payment row for
        /// the whole total, while Split requires PaymentDrafts that add up to the total.
        /// </summary>
        public PaymentType PaymentType { get; set; }
        public string? ExternalPaymentReference { get; set; }
        /// <summary>
        /// Only the exact text Paid, after trimming, stamps PaidUtc on the sale; any other status
        /// leaves it null.
        /// </summary>
        public string PaymentStatus { get; set; } = "Paid";
        /// <summary>The signed-in user ringing up the sale, named on its activity log entry.</summary>
        public ClaimsPrincipal? Cashier { get; set; }

        public CartService(IDbContextFactory<AppDbContext> dbFactory)
        {
            _dbFactory = dbFactory;
        }

        public void SetWorkspace(System.Guid workspaceId)
        {
            // Setting the same id again returns early, so the cached tax rate is kept.
            if (_workspaceId == workspaceId) return;
            _workspaceId = workspaceId;
            // If we switch workspaces, old settings should not persist across shop logins.
            InvalidateSettingsCache();
        }

        public System.Guid WorkspaceId => _workspaceId;

        /// <summary>
        /// For example, -5 is stored as 0, 120 as 100, and 12.345678 as 12.3457.
        /// </summary>
        public void SetDiscountPercent(decimal percent)
        {
            if (percent < 0) percent = 0;
            if (percent > 100) percent = 100;
            // The percent is clamped to 0–100 and then rounded to 4 places, so a fixed-amount
            // discount turned into a percent still takes its amount off to the cent.
            DiscountPercent = decimal.Round(percent, 4, MidpointRounding.AwayFromZero);
        }

        public void ClearDiscount() => DiscountPercent = 0m;

        /// <summary>
        /// Negative tips become zero and others round to cents, so 2.345 is stored as 2.35.
        /// ComputeTotalsAsync adds the tip after tax, so it is neither discounted nor taxed.
        /// </summary>
        public void SetTip(decimal amount)
        {
            if (amount < 0) amount = 0;
            TipAmount = decimal.Round(amount, 2, MidpointRounding.AwayFromZero);
        }

        public void ClearTip() => TipAmount = 0m;

        /// <summary>
        /// Returns every cart field to its starting values, including split payment drafts.
        /// CompleteSaleAsync calls it only after the sale has committed, so a failed checkout keeps
        /// the cart for another try.
        /// </summary>
        public void Clear()
        {
            Lines.Clear();
            ManualLines.Clear();
            PaymentDrafts.Clear();
            PaymentMethod = "Cash";
            PaymentProvider = "Cash";
            PaymentType = PaymentType.Cash;
            ExternalPaymentReference = null;
            PaymentStatus = "Paid";
            TipAmount = 0m;
            DiscountPercent = 0m;
        }

        /// <summary>
        /// Adds one unit of the product matching the scanned text in the current workspace,
        /// returning a status message rather than throwing for input problems. An exact Barcode or
        /// LookupCode match is tried first. Only if none is found is the input compacted and
        /// compared with lookup codes that have dashes and spaces removed and are upper-cased, so a
        /// typed abc 12 can find ABC-12. Inactive products are still added.
        /// </summary>
        public async Task<(bool ok, string message)> AddByBarcodeAsync(string barcode)
        {
            var input = (barcode ?? "").Trim();
            if (string.IsNullOrWhiteSpace(input))
                return (false, "Empty barcode.");

            if (_workspaceId == System.Guid.Empty)
                return (false, "Workspace not set.");

            await using var db = await _dbFactory.CreateDbContextAsync();

            // 1) Primary lookup by Barcode or LookupCode (exact match keeps using index)
            var query = db.Products.AsNoTracking()
                .Include(x => x.Vendor)
                .Include(x => x.Location)
                .Where(x => x.WorkspaceId == _workspaceId);

            // There is no ordering here, so if several products share the code, the database
            // decides which one is returned.
            var p = await query.FirstOrDefaultAsync(x => x.Barcode == input || x.LookupCode == input);

            // 2) Fallback: compact lookup (ignores dashes/spaces/case) for items without barcodes
            if (p == null)
            {
                var compact = CompactLookupCode(input);

                // Input made only of punctuation compacts to an empty string, skips the second
                // query and ends in the unknown-code message.
                if (!string.IsNullOrWhiteSpace(compact))
                {
                    p = await query.FirstOrDefaultAsync(x =>
                        x.LookupCode != null &&
                        x.LookupCode.Replace("-", "").Replace(" ", "").ToUpper() == compact);
                }
            }

            if (p == null)
                return (false, $"Unknown tag, barcode, or lookup code: {input}");

            // A product already in the cart is merged: its quantity rises by one and it moves to
            // the top. The product row's current price and commission are not reread.
            var line = Lines.FirstOrDefault(x => x.ProductId == p.Id);

            if (line != null)
            {
                line.Quantity += 1;
                line.AddedUtc = System.DateTime.UtcNow;
                MoveProductLineToTop(line);
                return (true, $"{p.Name} x{line.Quantity}");
            }

            // Commission is snapshotted from the vendor at scan time, clamped to 0–100 and rounded
            // to two places; a missing vendor or vendor rate leaves it null. Catalog scans never
            // add the extra commission, so the total equals the standard rate.
            var commission = NormalizePercent(p.Vendor?.CommissionPercent);
            var standardCommission = commission;
            var extraCommission = 0m;
            var totalCommission = commission;

            Lines.Insert(0, new CartLine
            {
                ProductId = p.Id,
                Barcode = p.Barcode ?? "",
                Name = p.Name,
                UnitPrice = p.Price,
                Taxable = p.Taxable,
                Quantity = 1,
                AddedUtc = System.DateTime.UtcNow,
                VendorId = p.VendorId,
                VendorName = p.Vendor?.DisplayName,
                LocationId = p.LocationId,
                LocationCode = p.Location?.LocationCode,
                LookupCode = p.LookupCode,
                ImageUrl = p.ImageUrl,
                StandardCommissionPercentSnapshot = standardCommission,
                NoUploadExtraCommissionPercentSnapshot = extraCommission,
                TotalCommissionPercentSnapshot = totalCommission,
                IsManualVendorItem = false
            });

            // The line is already in the cart at this point; the inactive check only changes the
            // returned message.
            if (!p.IsActive)
            {
                var lookup = string.IsNullOrWhiteSpace(p.LookupCode) ? null : $" ({p.LookupCode})";
                return (true, $"Inactive item found and added: {p.Name}{lookup}");
            }

            var suffix = string.IsNullOrWhiteSpace(p.LookupCode) ? "" : $" ({p.LookupCode})";
            return (true, $"{p.Name} added{suffix}");
        }

        /// <summary>
        /// Raises the quantity by one without moving the line or updating AddedUtc, unlike a
        /// rescan. An unknown product id does nothing.
        /// </summary>
        public void Increment(int productId)
        {
            var line = Lines.FirstOrDefault(x => x.ProductId == productId);
            if (line == null) return;
            line.Quantity += 1;
        }

        /// <summary>
        /// Dropping to zero removes the line, so a line at quantity 1 disappears rather than
        /// staying at 0.
        /// </summary>
        public void Decrement(int productId)
        {
            var line = Lines.FirstOrDefault(x => x.ProductId == productId);
            if (line == null) return;

            line.Quantity -= 1;
            if (line.Quantity <= 0) Lines.Remove(line);
        }

        /// <summary>
        /// An unknown product id is ignored.
        /// </summary>
        public void Remove(int productId)
        {
            var line = Lines.FirstOrDefault(x => x.ProductId == productId);
            if (line == null) return;
            Lines.Remove(line);
        }

		// Tax rate cache
		private decimal? _cachedTaxRatePercent;

		/// <summary>
		/// Builds the settings row that is inserted when a workspace has none yet. The throw keeps
		/// a row from being created under an empty workspace id.
		/// </summary>
		private AppSetting DefaultSettings()
		{
            if (_workspaceId == System.Guid.Empty)
                throw new InvalidOperationException("Workspace not set on CartService.");

            return new AppSetting
			{
                WorkspaceId = _workspaceId,
				TaxRatePercent = 9.75m,
				ReceiptHeader = "Dorderex",
				ReceiptFooter = "Scan. Sell. Track.",
                NoUploadExtraCommissionPercent = 0m,
				UpdatedUtc = System.DateTime.UtcNow
			};
		}

        /// <summary>
        /// Returns the workspace's most recently updated settings row, inserting the default one if
        /// none exists. With trackEntity false the read is done without change tracking, but a
        /// created row is added to the context either way. A failed insert surfaces through
        /// SaveChangesWithBetterErrorAsync with the provider's inner message.
        /// </summary>
        private static async Task<AppSetting> GetOrCreateSettingsAsync(AppDbContext db, System.Guid workspaceId, Func<AppSetting> defaultFactory, bool trackEntity)
		{
            if (workspaceId == System.Guid.Empty)
                throw new InvalidOperationException("Workspace not set on CartService.");

            var baseQuery = db.AppSettings.Where(x => x.WorkspaceId == workspaceId);
            // Ordering by UpdatedUtc picks the newest row when a workspace has more than one.
            var existing = trackEntity
                ? await baseQuery.OrderByDescending(x => x.UpdatedUtc).FirstOrDefaultAsync()
                : await baseQuery.AsNoTracking().OrderByDescending(x => x.UpdatedUtc).FirstOrDefaultAsync();

			if (existing != null) return existing;

			var created = defaultFactory();
			db.AppSettings.Add(created);
			await SaveChangesWithBetterErrorAsync(db);
			return created;
		}

		/// <summary>
		/// Only the tax rate is cached. Clearing it makes the next EnsureSettingsCachedAsync
		/// reread, or create, the settings row.
		/// </summary>
		public void InvalidateSettingsCache() => _cachedTaxRatePercent = null;

        public async Task EnsureSettingsCachedAsync()
        {
            if (_workspaceId == System.Guid.Empty)
                throw new InvalidOperationException("Workspace not set on CartService.");

            // Once the rate is cached, later totals calls skip the database entirely. A changed
            // tax rate is therefore not seen until RefreshSettingsAsync, InvalidateSettingsCache
            // or a workspace switch.
            if (_cachedTaxRatePercent.HasValue) return;

            await using var db = await _dbFactory.CreateDbContextAsync();
            // Reading settings can itself write: a workspace with no row gets the default row
            // saved here on its first totals call.
            var s = await GetOrCreateSettingsAsync(db, _workspaceId, DefaultSettings, false);
            _cachedTaxRatePercent = s.TaxRatePercent;
        }

        public async Task RefreshSettingsAsync()
        {
            InvalidateSettingsCache();
            await EnsureSettingsCachedAsync();
        }


		/// <summary>
		/// Prices the cart as a discounted subtotal, tax on the discounted taxable part, and a
		/// total that includes the tip. Worked example at an 8% rate: items of 100.00, 60.00 of
		/// them taxable, with a 10% discount and a 2.00 tip. The discount is 10.00, so the subtotal
		/// is 90.00. The taxable 60.00 loses 6.00 to 54.00, tax is 4.32, and the total is 90.00 +
		/// 4.32 + 2.00 = 96.32.
		/// </summary>
		public async Task<CartTotals> ComputeTotalsAsync()
		{
            if (_workspaceId == System.Guid.Empty)
                throw new InvalidOperationException("Workspace not set on CartService.");

			await EnsureSettingsCachedAsync();

			// The stored rate is a percent, so 8.25 becomes 0.0825; a null cached rate falls back
			// to no tax.
			var taxRate = (_cachedTaxRatePercent ?? 0m) / 100m;

			var catalogSubtotal = Lines.Sum(x => x.LineSubtotal);
			var manualSubtotal = ManualLines.Sum(x => x.LineSubtotal);

			var subtotal = catalogSubtotal + manualSubtotal;

			// discount (no tip)
			var discPct = DiscountPercent;
			// Clamped again here so that a value outside 0–100 can never make the discount
			// negative.
			if (discPct < 0) discPct = 0;
			if (discPct > 100) discPct = 100;

			var discountAmt = decimal.Round(subtotal * (discPct / 100m), 2, MidpointRounding.AwayFromZero);
			// Caps the discount at the subtotal so the discounted subtotal never goes below zero.
			if (discountAmt > subtotal) discountAmt = subtotal;

			var newSubtotal = decimal.Round(subtotal - discountAmt, 2, MidpointRounding.AwayFromZero);

			// discount applied proportionally to the taxable base
			var taxableBaseBeforeDiscount =
				Lines.Where(x => x.Taxable).Sum(x => x.LineSubtotal) +
				ManualLines.Where(x => x.Taxable).Sum(x => x.LineSubtotal);

			// The taxable discount is worked out on its own from the same percent rather than
			// split off discountAmt. Each is rounded separately, so they can differ by a cent from
			// an exact proportion.
			var taxableDiscountPortion = decimal.Round(taxableBaseBeforeDiscount * (discPct / 100m), 2, MidpointRounding.AwayFromZero);
			if (taxableDiscountPortion > taxableBaseBeforeDiscount) taxableDiscountPortion = taxableBaseBeforeDiscount;

			var discountedTaxableBase = taxableBaseBeforeDiscount - taxableDiscountPortion;

			// tax calc + rounding
			var rawTax = decimal.Round(discountedTaxableBase, 2, MidpointRounding.AwayFromZero);
			// Tax rounds half to even, while discounts round half away from zero: a tax of exactly
			// 4.455 becomes 4.46, and 4.445 becomes 4.44.
			var taxAmount = decimal.Round(rawTax * taxRate, 2, MidpointRounding.ToEven);

			// tip is included in total
			var total = decimal.Round(newSubtotal + taxAmount + TipAmount, 2, MidpointRounding.ToEven);

			// Only the discounted subtotal, tax and total are returned; the discount amount and
			// the tip are not separate parts of the result.
			return new CartTotals(newSubtotal, taxAmount, total);
		}

        /// <summary>
        /// Hands out the next sale number as yyyyMMdd-NNNN for the UTC date and saves the advanced
        /// counter through the given context. CompleteSaleAsync already has a transaction open on
        /// the context when it calls this, so no separate transaction starts here and the counter
        /// change commits or rolls back with the sale.
        /// </summary>
        private async Task<string> NextSaleNumberAsync(AppDbContext db, System.Guid workspaceId, DateTime utcNow)
        {
            if (workspaceId == System.Guid.Empty)
                throw new InvalidOperationException("Workspace not set.");

            // The counter row is keyed by workspace and the date part of utcNow, so numbering
            // restarts each UTC day.
            var saleDate = utcNow.Date;
            var datePart = utcNow.ToString("yyyyMMdd");

            // SQLite needs a write lock before reading the counter. This prevents
            // the same counter row from handing out the same sequence to two
            // rapid checkouts on the same computer.
            // This opens a transaction on the connection only when none is active yet. The
            // counter read and update that follow then run under the write lock.
            await using var counterTransaction =
                db.Database.ProviderName?.Contains("Sqlite", StringComparison.OrdinalIgnoreCase) == true
                && db.Database.CurrentTransaction == null
                    ? await db.Database.BeginTransactionAsync()
                    : null;

            // SQLite busy or locked errors retry the whole read-and-reserve step after a growing
            // pause of 15, 30, 45 ms and so on. On the last attempt such an error propagates to
            // the caller.
            const int maxAttempts = 10;
            for (var attempt = 1; attempt <= maxAttempts; attempt++)
            {
                try
                {
                    var counter = await db.SaleNumberCounters
                        .SingleOrDefaultAsync(x => x.WorkspaceId == workspaceId && x.SaleDateUtc == saleDate);

                    // For example, if the day's sales already reach sequence 7, this returns a
                    // number ending -0008 and stores NextSequence 9, because the first number is
                    // handed out directly.
                    if (counter is null)
                    {
                        // Migration/existing data protection: if this workspace already has Sale rows for the date,
                        // start after the highest existing sequence instead of always starting at 0001.
                        var existingSequence = await GetMaxSaleSequenceForDateAsync(db, workspaceId, saleDate, datePart);
                        var firstSeq = Math.Max(1, existingSequence + 1);

                        counter = new SaleNumberCounter
                        {
                            WorkspaceId = workspaceId,
                            SaleDateUtc = saleDate,
                            NextSequence = firstSeq + 1,
                            UpdatedUtc = utcNow
                        };
                        db.SaleNumberCounters.Add(counter);

                        try
                        {
                            await db.SaveChangesAsync();
                        }
                        catch (DbUpdateException ex) when (IsPkOrUniqueViolation(ex))
                        {
                            // Another transaction may have inserted the same counter row just before this one.
                            // Detach the attempted insert and retry from a fresh read.
                            db.Entry(counter).State = EntityState.Detached;
                            // A counter-insert clash does not wait, but it still uses up one of
                            // the ten attempts.
                            continue;
                        }

                        // Commits only a transaction this method opened itself; an outer caller's
                        // transaction is left to that caller.
                        if (counterTransaction != null) await counterTransaction.CommitAsync();
                        return $"{datePart}-{firstSeq:0000}";
                    }

                    // Reserve sequence. If the candidate already exists, keep advancing.
                    for (var checks = 1; checks <= 1000; checks++)
                    {
                        // Math.Max guards against a stored zero or negative NextSequence, which
                        // would otherwise yield sequence 0000.
                        var seq = Math.Max(1, counter.NextSequence);
                        var candidate = $"{datePart}-{seq:0000}";

                        // The counter is advanced and saved before the existence check, so a
                        // number found already in use is skipped for good and the next pass tries
                        // the one after it.
                        counter.NextSequence = seq + 1;
                        counter.UpdatedUtc = utcNow;
                        await db.SaveChangesAsync();

                        // Protect against old rows or imported data that already used the number.
                        if (!await SaleNumberExistsAsync(db, workspaceId, candidate))
                        {
                            if (counterTransaction != null) await counterTransaction.CommitAsync();
                            return candidate;
                        }
                    }

                    // Reached only if 1000 consecutive candidates all exist in Sales. This
                    // exception is neither busy nor locked, so it leaves the retry loop at once.
                    throw new Exception("Unable to find an unused sale number after 1000 attempts.");
                }
                catch (Exception ex) when (IsSqliteBusyOrLocked(ex) && attempt < maxAttempts)
                {
                    await Task.Delay(15 * attempt);
                }
            }

            // Reached only when the tenth attempt ends in a counter-insert clash.
            throw new Exception("Unable to generate sale number after retries.");
        }

        /// <summary>
        /// Returns the highest sequence already used by this workspace's sales on the given UTC
        /// date, counting only numbers that carry that date part. When none parse it returns 0, so
        /// the new counter starts at 1.
        /// </summary>
        private static async Task<int> GetMaxSaleSequenceForDateAsync(AppDbContext db, System.Guid workspaceId, DateTime saleDate, string datePart)
        {
            // Pull that workspace/date's used numbers and parse in memory.
            // This is only done the first time a workspace/date has a counter row.
            var nextDate = saleDate.AddDays(1);
            var numbers = await db.Sales
                .AsNoTracking()
                .Where(x => x.WorkspaceId == workspaceId && x.SaleUtc >= saleDate && x.SaleUtc < nextDate)
                .Select(x => x.SaleNumber)
                .ToListAsync();

            var max = 0;
            foreach (var number in numbers)
            {
                if (TryParseDailySaleSequence(number, datePart, out var seq))
                    max = Math.Max(max, seq);
            }

            return max;
        }

        /// <summary>
        /// The check is made only within the workspace, so the same number may exist in another
        /// workspace.
        /// </summary>
        private static Task<bool> SaleNumberExistsAsync(AppDbContext db, System.Guid workspaceId, string saleNumber)
        {
            return db.Sales
                .AsNoTracking()
                .AnyAsync(x => x.WorkspaceId == workspaceId && x.SaleNumber == saleNumber);
        }

        /// <summary>
        /// Accepts only a number that starts with the exact date part and a dash, followed by a
        /// positive integer. For example, the date part followed by -0042 yields 42. An empty,
        /// differently dated or non-numeric number returns false.
        /// </summary>
        private static bool TryParseDailySaleSequence(string? saleNumber, string datePart, out int sequence)
        {
            sequence = 0;
            if (string.IsNullOrWhiteSpace(saleNumber)) return false;

            var prefix = datePart + "-";
            if (!saleNumber.StartsWith(prefix, StringComparison.Ordinal)) return false;

            var seqText = saleNumber[prefix.Length..];
            return int.TryParse(seqText, out sequence) && sequence > 0;
        }

        /// <summary>
        /// Decides whether the counter insert clashed with an existing row, inspecting only the
        /// direct inner exception. It matches SQL Server codes 2601 and 2627, SQLite's constraint
        /// code 19 and, for other providers, any message that mentions UNIQUE or constraint.
        /// </summary>
        private static bool IsPkOrUniqueViolation(DbUpdateException ex)
        {
            // SQL Server: 2627/2601 = unique index/constraint violation
            if (ex.InnerException is SqlException sqlEx)
                return sqlEx.Number is 2601 or 2627;

            if (ex.InnerException is SqliteException sqliteEx)
                return sqliteEx.SqliteErrorCode == 19;

            var message = ex.InnerException?.Message ?? ex.Message;
            return message.Contains("UNIQUE", StringComparison.OrdinalIgnoreCase)
                || message.Contains("constraint", StringComparison.OrdinalIgnoreCase);
        }


        /// <summary>
        /// Walks the whole inner-exception chain for SQLite's busy (5) or locked (6) result codes,
        /// so an error wrapped by EF Core still triggers a retry.
        /// </summary>
        private static bool IsSqliteBusyOrLocked(Exception ex)
        {
            var current = ex;
            while (current != null)
            {
                if (current is SqliteException sqliteEx && sqliteEx.SqliteErrorCode is 5 or 6)
                    return true;

                current = current.InnerException;
            }

            return false;
        }

        /// <summary>
        /// Unlike IsPkOrUniqueViolation, this walks the full inner-exception chain and has no
        /// message-text fallback. CompleteSaleAsync treats any unique or constraint failure matched
        /// here as a sale-number clash.
        /// </summary>
        private static bool IsUniqueSaleNumberViolation(Exception ex)
        {
            // SQL Server returns 2601 / 2627 for unique index / constraint violations.
            for (var cur = ex; cur is not null; cur = cur.InnerException!)
            {
                if (cur is SqlException sql)
                {
                    if (sql.Number is 2601 or 2627) return true;
                }
                else if (cur is SqliteException sqlite)
                {
                    if (sqlite.SqliteErrorCode == 19) return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Writes the cart as one sale with its items and payment rows under the next daily sale
        /// number, takes the sold quantities off stock and clears the cart. A clash on the sale
        /// number is retried with a fresh number.
        /// </summary>
        public async Task<(bool ok, string? err, long? saleId)> CompleteSaleAsync()
        {
            // An empty workspace or an empty cart is reported as an error. Invalid split payments
            // instead surface as an InvalidOperationException from ResolvePaymentDrafts before any
            // database work.
            if (_workspaceId == System.Guid.Empty)
                return (false, "Workspace not set.", null);

            if (Lines.Count == 0 && ManualLines.Count == 0)
                return (false, "Cart is empty.", null);

            // Totals and payment rows are fixed once here, so every retry below writes the same
            // amounts. The first totals call may also save a default settings row.
            var totals = await ComputeTotalsAsync();
            var payments = ResolvePaymentDrafts(totals.Total);

            // Each attempt uses a fresh context and transaction, so nothing from a failed save
            // carries over. A unique violation on attempt 1 or 2 retries; on the third it
            // propagates as a DbUpdateException and the cart is left intact.
            for (var attempt = 1; ; attempt++)
            {
                await using var db = await _dbFactory.CreateDbContextAsync();
                await using var tx = await db.Database.BeginTransactionAsync();
                var now = DateTime.UtcNow;
                var paymentStatus = CleanPaymentText(PaymentStatus, "Paid");

                // The number is taken inside the sale's own transaction, so a rollback also undoes
                // the counter advance.
                var sale = new Sale
                {
                    WorkspaceId = _workspaceId,
                    SaleNumber = await NextSaleNumberAsync(db, _workspaceId, now),
                    SaleUtc = now,
                    PaymentType = PaymentType,
                    PaymentMethod = CleanPaymentText(PaymentMethod, "Cash"),
                    PaymentProvider = CleanOptionalPaymentText(PaymentProvider),
                    ExternalPaymentReference = CleanOptionalPaymentText(ExternalPaymentReference),
                    PaymentStatus = paymentStatus,
                    PaidUtc = paymentStatus == "Paid" ? now : null,
                    Subtotal = totals.Subtotal,
                    TaxTotal = totals.Tax,
                    TipAmount = TipAmount,
                    Total = totals.Total
                };

                // Catalog lines copy their name, barcode, price and commission as snapshots, so
                // later product edits do not change the stored sale.
                foreach (var line in Lines)
                {
                    sale.Items.Add(new SaleItem
                    {
                        WorkspaceId = _workspaceId,
                        ProductId = line.ProductId,
                        VendorId = line.VendorId,
                        LocationId = line.LocationId,
                        BarcodeSnapshot = line.Barcode,
                        NameSnapshot = line.Name,
                        LookupCodeSnapshot = line.LookupCode,
                        Quantity = line.Quantity,
                        UnitPrice = line.UnitPrice,
                        Taxable = line.Taxable,
                        LineTotal = line.LineSubtotal,
                        StandardCommissionPercentSnapshot = line.StandardCommissionPercentSnapshot,
                        NoUploadExtraCommissionPercentSnapshot = line.NoUploadExtraCommissionPercentSnapshot,
                        TotalCommissionPercentSnapshot = line.TotalCommissionPercentSnapshot,
                        CommissionPercentSnapshot = line.CommissionPercentSnapshot,
                        CommissionAmountSnapshot = CommissionAmount(line.LineSubtotal, line.CommissionPercentSnapshot),
                        IsManualVendorItem = line.IsManualVendorItem
                    });

                    // Both stock fields drop by the sold quantity with no lower bound. A product
                    // no longer found in the workspace is skipped, but its sale item is still
                    // written.
                    var product = await db.Products.FirstOrDefaultAsync(x => x.Id == line.ProductId && x.WorkspaceId == _workspaceId);
                    if (product != null)
                    {
                        product.OnHand -= line.Quantity;
                        product.QuantityOnHand -= line.Quantity;
                        product.UpdatedUtc = now;
                    }
                }

                // Manual lines have no product, so stock is not touched. The location code goes
                // into the lookup-code snapshot, and the total commission also serves as the
                // commission percent.
                foreach (var line in ManualLines)
                {
                    sale.Items.Add(new SaleItem
                    {
                        WorkspaceId = _workspaceId,
                        VendorId = line.VendorId,
                        LocationId = line.LocationId,
                        BarcodeSnapshot = "",
                        NameSnapshot = line.Description,
                        LookupCodeSnapshot = line.LocationCode,
                        Quantity = line.Quantity,
                        UnitPrice = line.UnitPrice,
                        Taxable = line.Taxable,
                        LineTotal = line.LineSubtotal,
                        StandardCommissionPercentSnapshot = line.StandardCommissionPercent,
                        NoUploadExtraCommissionPercentSnapshot = line.NoUploadExtraCommissionPercent,
                        TotalCommissionPercentSnapshot = line.TotalCommissionPercent,
                        CommissionPercentSnapshot = line.TotalCommissionPercent,
                        CommissionAmountSnapshot = CommissionAmount(line.LineSubtotal, line.TotalCommissionPercent),
                        IsManualVendorItem = line.IsManualVendorItem
                    });
                }

                foreach (var payment in payments)
                {
                    sale.Payments.Add(new SalePayment
                    {
                        WorkspaceId = _workspaceId,
                        PaymentType = payment.PaymentType,
                        Amount = payment.Amount,
                        CreatedUtc = now
                    });
                }

                db.Sales.Add(sale);
                // The entry names the cashier from the NameIdentifier claim and the identity name;
                // both are null when Cashier is not set. The summary amount uses the current
                // culture's currency format.
                db.ActivityLogs.Add(new ActivityLog { WorkspaceId = _workspaceId, EntityType = "Sale", ActionType = "Completed", EntityId = sale.SaleNumber, ActorUserId = Cashier?.FindFirstValue(ClaimTypes.NameIdentifier), ActorName = Cashier?.Identity?.Name, Summary = $"Sale {sale.SaleNumber} completed: {sale.Total:C}", CreatedUtc = now });

                try
                {
                    // The commit happens only after every row has saved. On failure, disposing the
                    // transaction rolls it back, including the counter advance.
                    await db.SaveChangesAsync();
                    await tx.CommitAsync();
                }
                catch (DbUpdateException ex) when (IsUniqueSaleNumberViolation(ex) && attempt < 3)
                {
                    continue;
                }

                // The cart is cleared only after a successful commit, and the returned id is read
                // from the saved sale entity.
                Clear();
                return (true, null, sale.Id);
            }
        }

        /// <summary>
        /// A null percent gives null, meaning no commission is recorded. Otherwise, for example, a
        /// 25.00 line at 12.5% is 3.125, rounded away from zero to 3.13.
        /// </summary>
        private static decimal? CommissionAmount(decimal lineTotal, decimal? percent)
            => percent is null ? null : decimal.Round(lineTotal * percent.Value / 100m, 2, MidpointRounding.AwayFromZero);

        /// <summary>
        /// Split payment rows entered before checkout; checkout reads them only when PaymentType is
        /// Split.
        /// </summary>
        public List<SalePaymentDraft> PaymentDrafts { get; } = new();

        /// <summary>
        /// Replaces all drafts, rounding amounts half to even and dropping rows that are at or
        /// below zero after rounding, so 0.004 disappears. A null sequence just clears the list.
        /// </summary>
        public void SetPaymentDrafts(IEnumerable<SalePaymentDraft> payments)
        {
            PaymentDrafts.Clear();
            foreach (var payment in payments ?? Enumerable.Empty<SalePaymentDraft>())
            {
                var amount = decimal.Round(payment.Amount, 2, MidpointRounding.ToEven);
                if (amount <= 0m) continue;
                PaymentDrafts.Add(new SalePaymentDraft(payment.PaymentType, amount));
            }
        }

        /// <summary>
        /// Turns the payment choice into rows that must match the rounded total. For example, a
        /// 50.00 split into 30.00 cash and 20.00 card passes, while 30.00 and 19.99 throws because
        /// 49.99 differs from 50.00.
        /// </summary>
        private List<SalePaymentDraft> ResolvePaymentDrafts(decimal total)
        {
            total = decimal.Round(total, 2, MidpointRounding.ToEven);

            var drafts = PaymentDrafts
                .Where(x => x.Amount > 0m)
                .Select(x => new SalePaymentDraft(x.PaymentType, decimal.Round(x.Amount, 2, MidpointRounding.ToEven)))
                .ToList();

            // Non-split sales pay the whole total in one row of the chosen type, whatever drafts
            // exist; a zero or negative total is refused.
            if (PaymentType != PaymentType.Split)
            {
                if (total <= 0m) throw new InvalidOperationException("Sale total must be greater than zero.");
                return new List<SalePaymentDraft> { new(PaymentType, total) };
            }

            if (drafts.Count == 0)
                throw new InvalidOperationException("At least one split payment amount is required.");

            // Split is the mode, not a kind of tender, so a draft row of that type is rejected.
            if (drafts.Any(x => x.PaymentType == PaymentType.Split))
                throw new InvalidOperationException("Split cannot be used as a payment row type.");

            var paid = decimal.Round(drafts.Sum(x => x.Amount), 2, MidpointRounding.ToEven);
            if (paid != total)
                throw new InvalidOperationException($"Split payments must equal the sale total. Paid {paid:C}; total is {total:C}.");

            return drafts;
        }

        /// <summary>
        /// Blank or whitespace-only text falls back, so a PaymentMethod made only of spaces is
        /// stored as Cash.
        /// </summary>
        private static string CleanPaymentText(string? value, string fallback)
        {
            var cleaned = (value ?? "").Trim();
            return string.IsNullOrWhiteSpace(cleaned) ? fallback : cleaned;
        }

        /// <summary>
        /// Blank text becomes null, so optional columns never hold empty strings from here.
        /// </summary>
        private static string? CleanOptionalPaymentText(string? value)
        {
            var cleaned = (value ?? "").Trim();
            return string.IsNullOrWhiteSpace(cleaned) ? null : cleaned;
        }


        /// <summary>
        /// Rethrows a failed save as a plain Exception whose message carries the provider's inner
        /// message, keeping the original as its InnerException.
        /// </summary>
        private static async Task SaveChangesWithBetterErrorAsync(AppDbContext db)
        {
            try
            {
                await db.SaveChangesAsync();
            }
            catch (DbUpdateException ex)
            {
                var inner = ex.InnerException?.Message ?? "(no inner exception)";
                throw new Exception($"Save failed (DbUpdateException). Inner: {inner}", ex);
            }
		}

/// <summary>
/// Follows the same flow as AddByBarcodeAsync but is limited to one vendor's products and takes the
/// workspace as an argument. SetWorkspace runs before any validation, so even an empty barcode
/// switches the cart's workspace and, if it differs, drops the cached tax rate.
/// </summary>
public async Task<(bool ok, string message)> AddByBarcodeForVendorAsync(System.Guid workspaceId, int vendorId, string barcode)
{
    SetWorkspace(workspaceId);

    var input = (barcode ?? "").Trim();
    if (string.IsNullOrWhiteSpace(input)) return (false, "Empty barcode.");
    // Checked after SetWorkspace, so an empty id has already become the cart's workspace before
    // this error is returned.
    if (workspaceId == System.Guid.Empty) return (false, "Workspace not set.");

    await using var db = await _dbFactory.CreateDbContextAsync();

    var compactInput = CompactLookupCode(input);
    var products = db.Products
        .AsNoTracking()
        .Include(x => x.Vendor)
        .Include(x => x.Location)
        .Where(x => x.WorkspaceId == workspaceId && x.VendorId == vendorId);

    // The exact match comes first, then the compacted match below; both are limited to vendorId.
    var product = await products.FirstOrDefaultAsync(x => x.Barcode == input || x.LookupCode == input);

    if (product is null && !string.IsNullOrWhiteSpace(compactInput))
    {
        product = await products.FirstOrDefaultAsync(x =>
            x.LookupCode != null &&
            x.LookupCode.Replace("-", "").Replace(" ", "").ToUpper() == compactInput);
    }

    if (product is null) return (false, $"Unknown tag, barcode, or lookup code: {input}");

    // Merging is by product id across the whole cart, so a product already scanned through
    // AddByBarcodeAsync is incremented here too.
    var line = Lines.FirstOrDefault(x => x.ProductId == product.Id);

    if (line is not null)
    {
        line.Quantity += 1;
        line.AddedUtc = DateTime.UtcNow;
        MoveProductLineToTop(line);
        return (true, $"{product.Name} x{line.Quantity}");
    }

    // The commission snapshot works as in AddByBarcodeAsync: the vendor rate is normalized and no
    // extra commission is added.
    var commission = NormalizePercent(product.Vendor?.CommissionPercent);
    var standardCommission = commission;
    var extraCommission = 0m;
    var totalCommission = commission;

    Lines.Insert(0, new CartLine
    {
        ProductId = product.Id,
        Barcode = product.Barcode ?? "",
        Name = product.Name,
        UnitPrice = product.Price,
        Taxable = product.Taxable,
        Quantity = 1,
        AddedUtc = DateTime.UtcNow,
        VendorId = product.VendorId,
        VendorName = product.Vendor?.DisplayName,
        LocationId = product.LocationId,
        LocationCode = product.Location?.LocationCode,
        LookupCode = product.LookupCode,
        ImageUrl = product.ImageUrl,
        StandardCommissionPercentSnapshot = standardCommission,
        NoUploadExtraCommissionPercentSnapshot = extraCommission,
        TotalCommissionPercentSnapshot = totalCommission,
        IsManualVendorItem = false
    });

    if (!product.IsActive)
    {
        var lookup = string.IsNullOrWhiteSpace(product.LookupCode) ? null : $" ({product.LookupCode})";
        return (true, $"Inactive item found and added: {product.Name}{lookup}");
    }

    var suffix = string.IsNullOrWhiteSpace(product.LookupCode) ? "" : $" ({product.LookupCode})";
    return (true, $"{product.Name} added{suffix}");
}
/// <summary>
/// Wraps the synchronous method, so validation errors throw from the call itself rather than from
/// the returned task.
/// </summary>
public Task AddManualLineAsync(ManualCartLineInput input)
{
    AddManualLine(input);
    return Task.CompletedTask;
}

        /// <summary>
        /// Adds one free-typed line at the top after validating it. Bad input throws
        /// InvalidOperationException instead of returning a message as the scan methods do.
        /// </summary>
        public void AddManualLine(ManualCartLineInput input)
        {
            if (_workspaceId == System.Guid.Empty)
                throw new InvalidOperationException("Workspace not set.");

            if (input is null)
                throw new InvalidOperationException("Manual item input is required.");

            var description = (input.Description ?? "").Trim();
            if (string.IsNullOrWhiteSpace(description))
                throw new InvalidOperationException("Manual item description is required.");

            // Zero or negative prices are rejected before rounding, so 0.004 passes this check but
            // is stored as 0.00.
            if (input.UnitPrice <= 0)
                throw new InvalidOperationException("Manual item price must be > 0.");

            if (input.Quantity < 1)
                throw new InvalidOperationException("Manual item quantity must be >= 1.");

            decimal? totalCommission = null;
            decimal? standardCommission = null;
            decimal? extraCommission = null;

            // Commission is recorded only for lines tied to a vendor. For example, a 20% standard
            // rate plus a 5% extra with IsManualVendorItem gives 25%; without IsManualVendorItem
            // the extra is 0 and the total is 20%. A null standard rate counts as 0 in the total.
            if (input.VendorId.HasValue)
            {
                standardCommission = NormalizePercent(input.StandardCommissionPercent);
                extraCommission = input.IsManualVendorItem
                    ? NormalizePercent(input.NoUploadExtraCommissionPercent)
                    : 0m;
                totalCommission = decimal.Round((standardCommission ?? 0m) + (extraCommission ?? 0m), 2, MidpointRounding.AwayFromZero);
            }

            // A new Key on every call lets IncrementManual, DecrementManual and RemoveManual find
            // this exact line even when two lines look alike.
            ManualLines.Insert(0, new ManualCartLine
            {
                Key = Guid.NewGuid(),
                Description = description,
                UnitPrice = decimal.Round(input.UnitPrice, 2, MidpointRounding.AwayFromZero),
                Quantity = input.Quantity,
                AddedUtc = DateTime.UtcNow,
                Taxable = input.Taxable,
                VendorId = input.VendorId,
                VendorName = string.IsNullOrWhiteSpace(input.VendorName) ? null : input.VendorName.Trim(),
                LocationId = input.LocationId,
                LocationCode = string.IsNullOrWhiteSpace(input.LocationCode) ? null : input.LocationCode.Trim(),
                IsManualVendorItem = input.IsManualVendorItem,
                StandardCommissionPercent = standardCommission,
                NoUploadExtraCommissionPercent = extraCommission,
                TotalCommissionPercent = totalCommission
            });
        }
        /// <summary>
        /// An unknown key does nothing.
        /// </summary>
        public void IncrementManual(Guid key)
        {
            var line = ManualLines.FirstOrDefault(x => x.Key == key);
            if (line is null) return;
            line.Quantity += 1;
        }

        /// <summary>
        /// As with catalog lines, reaching zero removes the line.
        /// </summary>
        public void DecrementManual(Guid key)
        {
            var line = ManualLines.FirstOrDefault(x => x.Key == key);
            if (line is null) return;

            line.Quantity -= 1;
            if (line.Quantity <= 0) ManualLines.Remove(line);
        }

        public void RemoveManual(Guid key)
        {
            var line = ManualLines.FirstOrDefault(x => x.Key == key);
            if (line is null) return;
            ManualLines.Remove(line);
        }

        /// <summary>
        /// Keeps only letters and digits, upper-cased with the invariant culture, so ab-12 c
        /// becomes AB12C.
        /// </summary>
        private static string CompactLookupCode(string? value)
        {
            if (string.IsNullOrWhiteSpace(value)) return string.Empty;

            var builder = new StringBuilder(value.Length);
            foreach (var ch in value.Trim())
            {
                if (char.IsLetterOrDigit(ch))
                    builder.Append(char.ToUpperInvariant(ch));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Null stays null, so a missing rate is kept apart from 0. Other values are clamped to
        /// 0–100 and rounded to two places, so 150 becomes 100 and 12.345 becomes 12.35.
        /// </summary>
        private static decimal? NormalizePercent(decimal? value)
        {
            if (value is null) return null;
            var result = value.Value;
            if (result < 0m) result = 0m;
            if (result > 100m) result = 100m;
            return decimal.Round(result, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// A line that is already first (index 0) or is not in the list (-1) is left where it is.
        /// </summary>
        private void MoveProductLineToTop(CartLine line)
        {
            var index = Lines.IndexOf(line);
            if (index <= 0) return;

            Lines.RemoveAt(index);
            Lines.Insert(0, line);
        }
	}
}
