/*
 * Holds the signed-in user's setup state for the UI: whether they are authenticated, whether they
 * have local access, whether their workspace is provisioned, their settings, product and
 * first-sale progress, and a percentage. Set writes every value together and raises Changed only
 * when at least one value differs, so identical refreshes notify no one. InvalidateAndRefreshAsync
 * sets the invalidation flag and then awaits RefreshAsync.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

using Dorderex.Core.AppMode;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.Core.Services;

namespace Dorderex.App.Services;

public sealed partial class SetupStatusService
{
    private readonly IAppMode AppMode;
    private readonly IServiceProvider Services;
    private readonly AuthenticationStateProvider _auth;
    private readonly IDbContextFactory<AppDbContext> _dbFactory;
    private bool _forceNextRefresh;

    public bool IsAuthed { get; private set; }
    public bool IsLoaded { get; private set; }
    public bool HasLocalAccess { get; private set; }
    /// <summary>
    /// True only in local mode without access. In any other mode GetLocalAccessAsync reports true.
    /// </summary>
    public bool IsActivationRequired => AppMode.IsLocal && !HasLocalAccess;

    /// <summary>
    /// Starts as true until a load sets it otherwise.
    /// </summary>
    public bool IsSetupComplete { get; private set; } = true;

    public bool IsProvisioned { get; private set; }
    public Guid WorkspaceId { get; private set; }
    public bool SettingsComplete { get; private set; }
    public bool HasProducts { get; private set; }
    public bool HasFirstSale { get; private set; }
    public int ProgressPercent { get; private set; }

    public event Action? Changed;

    public SetupStatusService(
        AuthenticationStateProvider auth,
        IDbContextFactory<AppDbContext> dbFactory,
        IAppMode appMode,
        IServiceProvider services)
    {
        _auth = auth;
        _dbFactory = dbFactory;
        AppMode = appMode;
        Services = services;
    }

    private readonly SemaphoreSlim _gate = new(1, 1);
    private DateTime _lastRefreshUtc = DateTime.MinValue;
    private static readonly TimeSpan MinRefreshInterval = TimeSpan.FromSeconds(20);

    /// <summary>
    /// Only sets the flag and does no work itself.
    /// </summary>
    public void Invalidate()
    {
        _forceNextRefresh = true;
    }

    /// <summary>
    /// Only ever marks a workspace complete and never reverts it. SetupCompletedUtc is stamped the
    /// first time only, and saving happens only when a field changed, so ws must be tracked by db
    /// for the save to persist anything.
    /// </summary>
    private async Task SyncWorkspaceSetupCompletionAsync(AppDbContext db, Workspace ws, bool complete, CancellationToken ct)
    {
        var changed = false;

        if (!complete) return;

        if (!ws.IsSetupComplete)
        {
            ws.IsSetupComplete = true;
            changed = true;
        }

        if (!ws.SetupCompletedUtc.HasValue)
        {
            ws.SetupCompletedUtc = DateTime.UtcNow;
            changed = true;
        }

        if (changed)
            await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Outside local mode the answer is always true. In local mode, a missing service or any
    /// exception gives false. The service is resolved in its own scope, which is disposed after the
    /// call.
    /// </summary>
    private async Task<bool> GetLocalAccessAsync(CancellationToken ct)
    {
        if (!AppMode.IsLocal)
            return true;

        try
        {
            using var scope = Services.CreateScope();
            var service = scope.ServiceProvider.GetService<ILocalAccessStatusService>();

            if (service is null)
                return false;

            return await service.HasLocalAccessAsync(ct);
        }
        catch
        {
            return false;
        }
    }

    private void Set(
        bool authed,
        bool provisioned,
        bool hasLocalAccess,
        Guid workspaceId,
        bool settingsComplete,
        bool hasProducts,
        bool hasFirstSale,
        bool setupComplete,
        bool loaded,
        int progressPercent)
    {
        // Clamped before comparing, so 130 is stored as 100 and -5 as 0, and an out-of-range value
        // equal after clamping does not raise Changed.
        progressPercent = Math.Clamp(progressPercent, 0, 100);

        var changed =
            IsAuthed != authed
            || IsProvisioned != provisioned
            || HasLocalAccess != hasLocalAccess
            || WorkspaceId != workspaceId
            || SettingsComplete != settingsComplete
            || HasProducts != hasProducts
            || HasFirstSale != hasFirstSale
            || IsSetupComplete != setupComplete
            || IsLoaded != loaded
            || ProgressPercent != progressPercent;

        IsAuthed = authed;
        IsProvisioned = provisioned;
        HasLocalAccess = hasLocalAccess;
        WorkspaceId = workspaceId;
        SettingsComplete = settingsComplete;
        HasProducts = hasProducts;
        HasFirstSale = hasFirstSale;
        IsSetupComplete = setupComplete;
        IsLoaded = loaded;
        ProgressPercent = progressPercent;

        if (changed)
            Changed?.Invoke();
    }

    public async Task InvalidateAndRefreshAsync(CancellationToken ct = default)
    {
        Invalidate();
        await RefreshAsync(ct);
    }
}
