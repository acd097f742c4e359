/*
 * Collects system health and two persisted switches for a Blazor component. Initialization reads
 * the environment name, the assembly version and configuration values, then opens a fresh database
 * context for each of four steps: a connectivity test, the newest license heartbeat, and the two
 * stored settings. Each check or save catches its own exceptions and turns them into a flag plus a
 * message, so one failure leaves the other sections filled in. The maintenance banner and public
 * checkout switches are stored as "true"/"false" strings in the SystemSetting key/value table, and
 * each save upserts them and commits with one SaveChangesAsync.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.Data.Entities.Licensing;
using Dorderex.UI.Layout.Admin;
using System.Reflection;

#nullable enable

namespace Dorderex.UI.Pages.DorderexAdmin;

public partial class AdminSystem : ComponentBase
{
    [Inject] private IConfiguration Config { get; set; } = default!;
    [Inject] private IWebHostEnvironment Env { get; set; } = default!;
    /// <summary>
    /// Every operation asks the factory for its own short-lived context and disposes it, so no
    /// context is shared across the awaits in this component.
    /// </summary>
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;

    /// <summary>
    /// Each status flag is paired with a message string below, and every check sets both together.
    /// </summary>
    private bool databaseOk;
    private bool stripeConfigured;
    private string? stripeSecretKey;
    private string? stripeWebhookSecret;
    private bool publicResolverReady;
    private string? configuredPublicHost;
    private bool backgroundServicesOk;
    private bool licenseHeartbeatOk;

    private string databaseMessage = "Not checked";
    private string environmentName = "";
    private string appVersion = "";
    private string stripeMessage = "";
    private string publicResolverMessage = "";
    private string backgroundServicesMessage = "";
    private string licenseHeartbeatMessage = "";
    private string latestLicenseHeartbeatText = "—";

    private bool maintenanceBannerEnabled;
    private string maintenanceMessage = "";
    /// <summary>
    /// The Saving flag is raised for the length of a save and lowered in finally. A null
    /// SaveMessage clears the result of the previous save.
    /// </summary>
    private bool maintenanceSaving;
    private string? maintenanceSaveMessage;
    private bool maintenanceSaveIsError;

    private bool publicCheckoutEnabled;
    private bool publicCheckoutSaving;
    private string? publicCheckoutSaveMessage;
    private bool publicCheckoutSaveIsError;

    protected override async Task OnInitializedAsync()
    {
        await LoadAsync();
    }

    /// <summary>
    /// The configuration checks run synchronously first. The four database steps are then awaited
    /// one after another, and a failing step falls back to its own defaults without stopping the
    /// later ones.
    /// </summary>
    private async Task LoadAsync()
    {
        environmentName = Env.EnvironmentName;
        // The assembly version can be null, and in that case "Unknown" is shown.
        appVersion = Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "Unknown";

        stripeSecretKey = Config["Stripe:SecretKey"];
        stripeWebhookSecret = Config["Stripe:WebhookSecret"];

        // Both keys must be non-blank. For example, a set SecretKey with an empty WebhookSecret
        // gives false.
        stripeConfigured =
            !string.IsNullOrWhiteSpace(stripeSecretKey) &&
            !string.IsNullOrWhiteSpace(stripeWebhookSecret);

        stripeMessage = stripeConfigured
            ? "Stripe keys are present."
            : "Stripe SecretKey or WebhookSecret is missing.";

        // The first key that is not null wins. An empty string under Public:RootHost therefore
        // stops the chain and then fails the blank check below.
        configuredPublicHost =
            Config["Public:RootHost"] ??
            Config["Public:BaseHost"] ??
            Config["Dorderex:PublicRootHost"];

        publicResolverReady = !string.IsNullOrWhiteSpace(configuredPublicHost);

        publicResolverMessage = publicResolverReady
            ? $"Public host configured: {configuredPublicHost}"
            : "No public root host was found in configuration.";

        backgroundServicesOk = true;
        backgroundServicesMessage = "No failed background service state is currently stored.";

        await CheckDatabaseAsync();
        await CheckLicenseHeartbeatAsync();
        await LoadMaintenanceSettingsAsync();
        await LoadPublicCheckoutSettingsAsync();
    }

    private async Task LoadMaintenanceSettingsAsync()
    {
        try
        {
            await using var db = await DbFactory.CreateDbContextAsync();

            var enabled = await GetSystemSettingAsync(db, "MaintenanceBannerEnabled");
            // Only "true" in any letter case enables the banner. A missing row (null) or any other
            // text gives false.
            maintenanceBannerEnabled =
                string.Equals(enabled, "true", StringComparison.OrdinalIgnoreCase);

            var message = await GetSystemSettingAsync(db, "MaintenanceMessage");

            // The default text is used only when no row exists. A stored empty string is kept,
            // because ?? tests only for null.
            maintenanceMessage = message
                ?? "Dorderex is being updated. Please save your work. The site may reconnect briefly during the update.";
        }
        catch
        {
            // On any failure the banner is shown as disabled, with the default text.
            maintenanceBannerEnabled = false;
            maintenanceMessage = "Dorderex is being updated. Please save your work. The site may reconnect briefly during the update.";
        }
    }


    private async Task LoadPublicCheckoutSettingsAsync()
    {
        try
        {
            await using var db = await DbFactory.CreateDbContextAsync();

            var enabled = await GetSystemSettingAsync(db, "PublicProductCheckoutEnabled");
            publicCheckoutEnabled =
                string.Equals(enabled, "true", StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            // A read failure shows public checkout as disabled.
            publicCheckoutEnabled = false;
        }
    }

    private async Task SaveMaintenanceAsync()
    {
        maintenanceSaving = true;
        maintenanceSaveMessage = null;
        maintenanceSaveIsError = false;

        try
        {
            // Both settings are staged in one context and committed together by a single
            // SaveChangesAsync.
            await using var db = await DbFactory.CreateDbContextAsync();

            await SetSystemSettingAsync(
                db,
                "MaintenanceBannerEnabled",
                maintenanceBannerEnabled ? "true" : "false");

            await SetSystemSettingAsync(
                db,
                "MaintenanceMessage",
                string.IsNullOrWhiteSpace(maintenanceMessage)
                    ? "Dorderex is being updated. Please save your work. The site may reconnect briefly during the update."
                    : maintenanceMessage.Trim());

            await db.SaveChangesAsync();

            maintenanceSaveMessage = "Maintenance settings saved.";
            maintenanceSaveIsError = false;
        }
        catch (Exception ex)
        {
            // GetBaseException reaches the innermost exception, so the database error itself is
            // shown rather than the wrapper's message.
            maintenanceSaveMessage = "Save failed: " + ex.GetBaseException().Message;
            maintenanceSaveIsError = true;
        }
        finally
        {
            maintenanceSaving = false;
        }
    }


    private async Task SavePublicCheckoutAsync()
    {
        publicCheckoutSaving = true;
        publicCheckoutSaveMessage = null;
        publicCheckoutSaveIsError = false;

        try
        {
            await using var db = await DbFactory.CreateDbContextAsync();

            await SetSystemSettingAsync(
                db,
                "PublicProductCheckoutEnabled",
                publicCheckoutEnabled ? "true" : "false");

            await db.SaveChangesAsync();

            publicCheckoutSaveMessage = "Public checkout setting saved.";
            publicCheckoutSaveIsError = false;
        }
        catch (Exception ex)
        {
            publicCheckoutSaveMessage = "Save failed: " + ex.GetBaseException().Message;
            publicCheckoutSaveIsError = true;
        }
        finally
        {
            // Runs on both success and failure, so the Saving flag cannot stay stuck on.
            publicCheckoutSaving = false;
        }
    }

    /// <summary>
    /// Reads without tracking and returns null when no row has the key. If several rows share a
    /// key, one of them is returned.
    /// </summary>
    private static async Task<string?> GetSystemSettingAsync(AppDbContext db, string key)
    {
        return await db.Set<SystemSetting>()
            .AsNoTracking()
            .Where(x => x.Key == key)
            .Select(x => x.Value)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Upserts the row but only stages the change, so the caller must call SaveChangesAsync. The
    /// query is tracked so that edits to an existing row are detected on save.
    /// </summary>
    private static async Task SetSystemSettingAsync(AppDbContext db, string key, string value)
    {
        var row = await db.Set<SystemSetting>()
            .FirstOrDefaultAsync(x => x.Key == key);

        if (row is null)
        {
            row = new SystemSetting
            {
                Key = key,
                Value = value,
                CreatedUtc = DateTime.UtcNow,
                UpdatedUtc = DateTime.UtcNow
            };

            db.Set<SystemSetting>().Add(row);
            // Returns early so that a newly added row is not updated a second time.
            return;
        }

        row.Value = value;
        row.UpdatedUtc = DateTime.UtcNow;
    }

    private async Task CheckDatabaseAsync()
    {
        try
        {
            await using var db = await DbFactory.CreateDbContextAsync();
            // A failed connection normally comes back as false, while any thrown error is caught
            // below and its message is shown.
            databaseOk = await db.Database.CanConnectAsync();

            databaseMessage = databaseOk
                ? "Database connection succeeded."
                : "Database connection failed.";
        }
        catch (Exception ex)
        {
            databaseOk = false;
            databaseMessage = ex.Message;
        }
    }

    private async Task CheckLicenseHeartbeatAsync()
    {
        try
        {
            await using var db = await DbFactory.CreateDbContextAsync();

            // Takes the newest non-null LastHeartbeatUtc across all licenses. The projected value
            // is nullable, so null means no license has a heartbeat at all.
            var latest = await db.Licenses
                .AsNoTracking()
                .Where(x => x.LastHeartbeatUtc != null)
                .OrderByDescending(x => x.LastHeartbeatUtc)
                .Select(x => x.LastHeartbeatUtc)
                .FirstOrDefaultAsync();

            if (latest is null)
            {
                latestLicenseHeartbeatText = "No heartbeat recorded.";
                licenseHeartbeatOk = false;
                licenseHeartbeatMessage = "No license heartbeat has been recorded yet.";
                return;
            }

            // The text is formatted in the server's local time zone.
            latestLicenseHeartbeatText = latest.Value.ToLocalTime().ToString("MMM d, yyyy h:mm tt");
            // A heartbeat counts as recent within the last 7 days, compared against UtcNow. For
            // example, at noon on the 10th, a heartbeat at 11:00 on the 3rd is older than 7 days
            // and so is not OK.
            licenseHeartbeatOk = latest.Value >= DateTime.UtcNow.AddDays(-7);

            licenseHeartbeatMessage = licenseHeartbeatOk
                ? $"Latest heartbeat was {latestLicenseHeartbeatText}."
                : $"Latest heartbeat is older than 7 days: {latestLicenseHeartbeatText}.";
        }
        catch (Exception ex)
        {
            licenseHeartbeatOk = false;
            latestLicenseHeartbeatText = "Unable to check.";
            licenseHeartbeatMessage = ex.Message;
        }
    }

    /// <summary>
    /// Maps true to "is-active" and false to "is-danger".
    /// </summary>
    private static string GetStatusClass(bool ok)
        => ok ? "is-active" : "is-danger";

    private static string GetStatusIconClass(bool ok)
        => ok ? "is-active" : "is-danger";

    /// <summary>
    /// Blank values give "Missing", and values of up to 8 characters give only "Configured". Longer
    /// values show their first and last 4 characters, so a 12-character "abcdefghijkl" becomes
    /// "abcd...ijkl".
    /// </summary>
    private static string MaskConfig(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return "Missing";

        if (value.Length <= 8)
            return "Configured";

        return value[..4] + "..." + value[^4..];
    }
}
