/*
 * Reads and writes key/value rows in the system settings table. Each call opens its own
 * short-lived context from the factory, so the service keeps no database state between calls. The
 * flag getters count a setting as on only when its stored text is "true", ignoring case. The
 * message getter falls back to built-in text when no usable value is stored. SetValueAsync inserts
 * the row if none exists, otherwise it updates it.
 */
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;
using Dorderex.Data.Entities;

namespace Dorderex.App.Services;

public sealed class SystemSettingsService
{
    private readonly IDbContextFactory<AppDbContext> _dbFactory;

    public SystemSettingsService(IDbContextFactory<AppDbContext> dbFactory)
    {
        _dbFactory = dbFactory;
    }

    public async Task<bool> IsMaintenanceBannerEnabledAsync()
    {
        var value = await GetValueAsync("MaintenanceBannerEnabled");
        // A missing row reads as null, which never equals "true", so the flag is off by default;
        // "TRUE" turns it on, but "1" or "yes" do not.
        return string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
    }

    public async Task<string> GetMaintenanceMessageAsync()
    {
        var value = await GetValueAsync("MaintenanceMessage");
        // Both a missing row and a blank or whitespace-only value give the default text.
        return string.IsNullOrWhiteSpace(value)
            ? "Dorderex is being updated. Please save your work. The site may reconnect briefly."
            : value;
    }

    public async Task<bool> IsPublicProductCheckoutEnabledAsync()
    {
        var value = await GetValueAsync("PublicProductCheckoutEnabled");
        return string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
    }

    public async Task SetValueAsync(string key, string value)
    {
        await using var db = await _dbFactory.CreateDbContextAsync();
        // The lookup matches the key exactly as passed in, with no trimming or case folding.
        var row = await db.SystemSettings.FirstOrDefaultAsync(x => x.Key == key);
        if (row is null)
        {
            // A new row gets the same current UTC time for both timestamps, and its key is stored
            // trimmed.
            row = new SystemSetting
            {
                Key = key.Trim(),
                Value = value,
                CreatedUtc = DateTime.UtcNow,
                UpdatedUtc = DateTime.UtcNow
            };
            db.SystemSettings.Add(row);
        }
        else
        {
            row.Value = value;
            row.UpdatedUtc = DateTime.UtcNow;
        }

        // A single save writes either the insert or the update.
        await db.SaveChangesAsync();
    }

    private async Task<string?> GetValueAsync(string key)
    {
        await using var db = await _dbFactory.CreateDbContextAsync();
        // Read-only query with no tracking; returns null when no row has this key.
        return await db.SystemSettings
            .AsNoTracking()
            .Where(x => x.Key == key)
            .Select(x => x.Value)
            .FirstOrDefaultAsync();
    }
}
