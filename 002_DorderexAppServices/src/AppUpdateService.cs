using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Velopack;

namespace Dorderex.App.Services
{
    public sealed class AppUpdateService
    {
        private readonly UpdateManager _mgr;
        private readonly IHostApplicationLifetime? _appLifetime;

        // Cache the info about a discovered update
        private UpdateInfo? _update;

        public string FeedUrl { get; }

        public string AppId => _mgr.AppId;
        public string? CurrentVersion => _mgr.CurrentVersion?.ToString();
        public bool IsInstalled => _mgr.IsInstalled;

        // delegate to the cached _update (nullable)
        public string? PendingUpdateVersion => _update?.TargetFullRelease.Version.ToString();
        public string? PendingUpdatePackageId => _update?.TargetFullRelease.PackageId;
        public string? PendingUpdateFileName => _update?.TargetFullRelease.FileName;

        public AppUpdateService(IConfiguration cfg, IHostApplicationLifetime? appLifetime = null)
        {
            // A missing key fails construction at startup, so every instance has a non-null feed
            // URL.
            var url = cfg["Updates:FeedUrl"]
                      ?? throw new InvalidOperationException("Updates:FeedUrl is not configured.");

            FeedUrl = url;
            _appLifetime = appLifetime;
            _mgr = new UpdateManager(url); // HTTP(S) feed
        }

        /// <summary>Return true if a newer version is available in the feed.</summary>
        public async Task<bool> IsUpdateAvailableAsync()
        {
            // Overwrites the cache, so a check that finds nothing clears a previously found
            // update.
            _update = await _mgr.CheckForUpdatesAsync();
            return _update is not null;
        }

        /// <summary>
        /// Download if needed, schedule the applier, then exit so it can install.
        /// </summary>
        public async Task DownloadAndRestartAsync(Action<int>? progress = null)
        {
            // If called without prior check, check now
            _update ??= await _mgr.CheckForUpdatesAsync();
            // Reached when neither the cached check nor a fresh one found a newer release.
            if (_update is null)
                throw new InvalidOperationException("No update is available to install.");

            // 1) Download (downloads the delta/full as needed)
            await _mgr.DownloadUpdatesAsync(_update, progress);

            // 2) Apply once this process has exited
            var restart = _mgr.UpdatePendingRestart ?? _update.TargetFullRelease;
            // Must run before the process exits: it starts the waiting applier, which only
            // installs once this process has gone.
            _mgr.WaitExitThenApplyUpdates(
                restart,
                silent: false,
                restart: true,             // <-- auto-restart into the new version
                restartArgs: null
            );

            // 3) Exit so the applier can swap binaries and relaunch
            _ = Task.Run(async () =>
            {
                // The delay lets this method return to its caller before shutdown begins; without
                // it the caller would lose its chance to finish, e.g. update the UI.
                await Task.Delay(750);
                // Prefer a graceful host shutdown so hosted services stop in order;
                // Environment.Exit is used only when no lifetime was injected.
                if (_appLifetime is not null)
                    _appLifetime.StopApplication();
                else
                    Environment.Exit(0);
            });
        }
    }
}
