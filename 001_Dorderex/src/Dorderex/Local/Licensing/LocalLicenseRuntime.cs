/*
 * Manages this device's licence. Activation and refresh send the key, machine fingerprint, label
 * and app version to the licence server, and only a granted answer is written to the activation
 * store. Status is computed only from the stored record, so it works offline. Refresh and
 * heartbeat reuse the stored key, label or licence id, turn every exception into false, and
 * ClearAsync only removes the stored record.
 */
namespace Dorderex.Local.Licensing;

/// <summary>
/// Activates through the licence server, keeps what it granted in the store and reports status offline from it.
/// </summary>
public sealed class LocalLicenseRuntime : ILocalLicenseRuntime
{
    /// <summary>
    /// Read once from the assembly version; an assembly without a version reports 0.0.0.
    /// </summary>
    private static readonly string AppVersion = typeof(LocalLicenseRuntime).Assembly.GetName().Version?.ToString() ?? "0.0.0";

    private readonly ILocalActivationStore _store;
    private readonly ILocalLicensingApiClient _api;
    private readonly ILocalMachineFingerprintService _fingerprint;

    public LocalLicenseRuntime(ILocalActivationStore store, ILocalLicensingApiClient api, ILocalMachineFingerprintService fingerprint)
    {
        _store = store;
        _api = api;
        _fingerprint = fingerprint;
    }

    public async Task<LocalLicenseStatus> GetStatusAsync(CancellationToken cancellationToken = default)
        => ToStatus(await _store.LoadAsync(cancellationToken));

    public async Task<LocalLicenseStatus> ActivateAsync(string licenseKey, string? machineLabel, CancellationToken cancellationToken = default)
    {
        // A blank or whitespace label falls back to the machine name, and this resolved label is
        // the one stored for later refreshes.
        var label = string.IsNullOrWhiteSpace(machineLabel) ? Environment.MachineName : machineLabel;
        var res = await RequestAsync(licenseKey, label, cancellationToken);
        // A refusal leaves any existing stored record untouched and returns a status with
        // IsActivated false that carries the server's message.
        if (!res.Success)
            return new LocalLicenseStatus { Message = res.Message ?? "The licence server refused the activation." };

        return ToStatus(await SaveAsync(res, licenseKey, label, cancellationToken));
    }

    public async Task<bool> TryRefreshAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var record = await _store.LoadAsync(cancellationToken);
            if (record is null)
                return false;

            // A record without a label takes the current machine name.
            var label = record.MachineLabel ?? Environment.MachineName;
            var res = await RequestAsync(record.LicenseKey, label, cancellationToken);
            if (!res.Success)
                return false;

            // The stored record is replaced with the server's new grant, including its new offline
            // deadline.
            await SaveAsync(res, record.LicenseKey, label, cancellationToken);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public async Task<bool> SendHeartbeatAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var record = await _store.LoadAsync(cancellationToken);
            if (record is null)
                return false;

            // The heartbeat identifies the device by licence id and fingerprint rather than by
            // key. Any failure of the call, including a non-success HTTP status, lands in the
            // catch and becomes false.
            await _api.HeartbeatAsync(new LocalHeartbeatRequest(record.LicenseId, _fingerprint.GetFingerprint(), AppVersion), cancellationToken);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public Task ClearAsync(CancellationToken cancellationToken = default) => _store.ClearAsync(cancellationToken);

    private Task<LocalActivateResponse> RequestAsync(string licenseKey, string label, CancellationToken cancellationToken)
        => _api.ActivateAsync(new LocalActivateRequest(licenseKey, _fingerprint.GetFingerprint(), label, AppVersion), cancellationToken);

    /// <summary>
    /// Called only after the server granted the activation, so a refusal never stores anything.
    /// </summary>
    private async Task<LocalActivationRecord> SaveAsync(LocalActivateResponse res, string licenseKey, string label, CancellationToken cancellationToken)
    {
        var record = new LocalActivationRecord
        {
            LicenseId = res.LicenseId,
            LicenseKey = licenseKey,
            Product = res.Product,
            UpdatesEnabled = res.UpdatesEnabled,
            UpdatesUntilUtc = res.UpdatesUntilUtc,
            CloudSyncEnabled = res.CloudSyncEnabled,
            ValidOfflineUntilUtc = res.ValidOfflineUntilUtc,
            MachineLabel = label
        };
        await _store.SaveAsync(record, cancellationToken);
        return record;
    }

    private static LocalLicenseStatus ToStatus(LocalActivationRecord? record)
    {
        if (record is null)
            return new LocalLicenseStatus { Message = "This device is not activated." };

        // A null ValidOfflineUntilUtc makes the lifted comparison false, so a record without a
        // deadline is activated but not usable. Example: a deadline one hour in the past gives
        // IsUsable false plus the refresh message.
        var usable = record.ValidOfflineUntilUtc > DateTime.UtcNow;
        return new LocalLicenseStatus
        {
            IsActivated = true,
            IsUsable = usable,
            Product = record.Product,
            UpdatesEnabled = UpdateEntitlementGuard.CanUpdate(record.UpdatesEnabled, record.UpdatesUntilUtc),
            CloudSyncEnabled = record.CloudSyncEnabled,
            ValidOfflineUntilUtc = record.ValidOfflineUntilUtc,
            Message = usable ? null : "The offline licence period has ended. Connect to the licence server and refresh."
        };
    }
}
