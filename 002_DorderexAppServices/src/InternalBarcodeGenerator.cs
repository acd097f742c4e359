/*
 * Builds internal barcodes made of a prefix, a six-character workspace code and a six-digit
 * sequence, and finds the next free sequence for a workspace. GetNextSeedAsync scans the
 * workspace's prefixed barcodes and returns one past the highest sequence TryGetSequence can read.
 * GenerateUniqueAsync starts from that seed and probes the database until it finds an unused
 * candidate.
 */
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;

namespace Dorderex.App.Services;

/// <summary>
/// Generates scanner-safe internal barcodes for catalog items that do not already have a barcode.
/// Format: SLX-{6 workspace code}-000123
/// </summary>
public static class InternalBarcodeGenerator
{
    private const string Prefix = "SLX-";
    private const int WorkspaceCodeLength = 6;

    public static string GetWorkspaceCode(Guid workspaceId)
    {
        // The "N" format gives 32 hex digits without hyphens, so the code is always the first six,
        // uppercased.
        var token = workspaceId.ToString("N").ToUpperInvariant();
        return token.Length <= WorkspaceCodeLength
            ? token
            : token[..WorkspaceCodeLength];
    }

    /// <summary>
    /// Sequences below 1 are raised to 1, and D6 pads to six digits, so 42 gives SLX-ABCDEF-000042,
    /// while 1234567 keeps all seven digits.
    /// </summary>
    public static string Format(Guid workspaceId, int sequence)
        => $"{Prefix}{GetWorkspaceCode(workspaceId)}-{Math.Max(1, sequence):D6}";

    public static async Task<int> GetNextSeedAsync(AppDbContext db, Guid workspaceId)
    {
        var existing = await db.Products
            .AsNoTracking()
            .Where(p => p.WorkspaceId == workspaceId &&
                        p.Barcode != null &&
                        p.Barcode.StartsWith(Prefix))
            .Select(p => p.Barcode!)
            .ToListAsync();

        var max = 0;
        foreach (var barcode in existing)
        {
            if (TryGetSequence(barcode, workspaceId, out var n) && n > max)
                max = n;
        }

        // With no readable sequence the seed is 1.
        return max + 1;
    }

    public static async Task<string> GenerateUniqueAsync(
        AppDbContext db,
        Guid workspaceId,
        int maxAttempts = 20)
    {
        var start = await GetNextSeedAsync(db, workspaceId);

        // Each attempt runs one database query; when every candidate exists, or maxAttempts is 0
        // or less, the method throws.
        for (var attempt = 0; attempt < maxAttempts; attempt++)
        {
            var candidate = Format(workspaceId, start + attempt);
            var exists = await db.Products
                .AsNoTracking()
                .AnyAsync(p => p.WorkspaceId == workspaceId && p.Barcode == candidate);

            if (!exists)
                return candidate;
        }

        throw new InvalidOperationException("Unable to generate a unique internal barcode.");
    }

    private static bool TryGetSequence(string barcode, Guid workspaceId, out int sequence)
    {
        sequence = 0;
        var value = (barcode ?? "").Trim();

        if (!value.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase))
            return false;

        var workspacePrefix = Prefix + GetWorkspaceCode(workspaceId) + "-";
        if (value.StartsWith(workspacePrefix, StringComparison.OrdinalIgnoreCase))
        {
            return int.TryParse(value[workspacePrefix.Length..], out sequence);
        }

        // Legacy SLX-000001 values: take the numeric suffix.
        var suffix = value[Prefix.Length..];
        // A barcode like SLX-000001 yields 1; a suffix carrying another workspace code contains
        // non-digits and is ignored, and an empty suffix fails int.TryParse.
        return suffix.All(char.IsDigit) && int.TryParse(suffix, out sequence);
    }
}
