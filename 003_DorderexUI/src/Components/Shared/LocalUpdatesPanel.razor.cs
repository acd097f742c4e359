/*
 * Renders a hand-built Blazor panel that shows the running app's version and lets the user check
 * for and install updates through an AppUpdateService taken from the service provider. The style
 * block is emitted on every render, but the card itself appears only when the app mode reports
 * local. Initialization resolves the service and queues a background check. The Check now and
 * Update & Restart buttons call CheckUpdates and Install, which set shared flags (checking,
 * installing, error, update available) that the badge properties and the render branches read
 * back. Exceptions become user-facing text through FriendlyUpdateError, which sorts them into
 * missing feed, offline or general failure.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Dorderex.App.Services;
using Dorderex.Core.AppMode;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Authentication;

namespace Dorderex.UI.Components.Shared;

/// <summary>
/// Panel that shows version + updates.
/// Shows version + update controls only for Dorderex.Local.
/// </summary>
public class LocalUpdatesPanel : ComponentBase
{
    /// <summary>
    /// Raw CSS for the update-available alert, added as markup at the start of each render. The
    /// second half restyles the same classes in a light palette when an ancestor carries
    /// public-theme, st-public or portal-public.
    /// </summary>
    private const string PanelStyles = """
<style>
    .st-update-available-alert {
        display: flex;
        align-items: flex-start;
        gap: 12px;
        padding: 14px;
        border-radius: 16px;
        border: 1px solid rgba(14,165,233,.42);
        background: linear-gradient(135deg, rgba(14,165,233,.18), rgba(34,197,94,.12));
        box-shadow: 0 14px 30px rgba(14,165,233,.12);
    }

    .st-update-available-icon {
        display: inline-flex;
        align-items: center;
        justify-content: center;
        width: 38px;
        height: 38px;
        border-radius: 999px;
        background: rgba(14,165,233,.22);
        color: #e0f2fe;
        font-size: 1.15rem;
        flex: 0 0 auto;
    }

    .st-update-available-title {
        color: #fff;
        font-size: 1.05rem;
        font-weight: 950;
        line-height: 1.2;
    }

    .st-update-available-sub {
        margin-top: 4px;
        color: rgba(234,242,255,.86);
        font-weight: 800;
        line-height: 1.35;
    }

    .public-theme .st-update-available-alert,
    .st-public .st-update-available-alert,
    .portal-public .st-update-available-alert {
        border-color: rgba(37,99,235,.24);
        background: linear-gradient(135deg, rgba(239,246,255,.98), rgba(236,253,245,.96));
        box-shadow: 0 12px 28px rgba(37,99,235,.10);
    }

    .public-theme .st-update-available-icon,
    .st-public .st-update-available-icon,
    .portal-public .st-update-available-icon {
        background: rgba(37,99,235,.12);
        color: #1d4ed8;
    }

    .public-theme .st-update-available-title,
    .st-public .st-update-available-title,
    .portal-public .st-update-available-title {
        color: #0f172a;
    }

    .public-theme .st-update-available-sub,
    .st-public .st-update-available-sub,
    .portal-public .st-update-available-sub {
        color: #334155;
    }
</style>
""";

    [Inject]
    private IServiceProvider Services { get; set; } = default!;

    [Inject]
    private IAppMode AppMode { get; set; } = default!;

    // Resolve from DI in OnInitializedAsync (works even when not injected)
    private AppUpdateService? UpdateService;

    /// <summary>
    /// These fields are the panel's whole state. OnInitializedAsync, CheckUpdates and Install write
    /// them, and the render reads them. A non-empty UpdateError outranks updateAvailable in both
    /// the badge and the status text, because it is tested first.
    /// </summary>
    private bool updateAvailable = false;
    private bool IsCheckingUpdates = false;
    private bool IsInstallingUpdate = false;
    private int? InstallProgress = null;
    private string? UpdateError = null;
    private string? InstallStatusText = null;
    private string? LastCheckMessage = null;
    private DateTimeOffset? LastCheckedAt = null;

    private string CurrentAppVersion
        => UpdateService?.CurrentVersion
           ?? (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly())
               .GetName().Version?.ToString()
           ?? "0.0.0";

    /// <summary>
    /// Debug/Release build-folder runs are not treated as installed.
    /// </summary>
    private bool IsInstalledApp => IsVelopackInstalledApp();

    /// <summary>
    /// Both the process-path heuristic and the service must agree. A null service makes this false,
    /// which disables the Check now button.
    /// </summary>
    private bool CanCheckUpdates => IsInstalledApp && (UpdateService?.IsInstalled ?? false);

    /// <summary>
    /// Detection rests on the wording FriendlyUpdateError produces ("Offline." ...), so changing
    /// that text changes the badge and the status styling.
    /// </summary>
    private bool IsOfflineUpdateStatus
        => !string.IsNullOrWhiteSpace(UpdateError)
           && UpdateError.Contains("offline", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Matches the 404 message from FriendlyUpdateError. The badge tests this before the offline
    /// case.
    /// </summary>
    private bool IsUpdateFeedNotFoundStatus
        => !string.IsNullOrWhiteSpace(UpdateError)
           && UpdateError.Contains("update feed was not found", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The checks run top to bottom and the first match wins. For example, an error containing
    /// "update feed was not found" gives "FEED" even though it is also a non-empty error.
    /// UpdateBadgeClass repeats this exact order, so the two must be edited together.
    /// </summary>
    private string UpdateBadgeText
    {
        get
        {
            if (!IsInstalledApp)
                return "DEV RUN";

            if (UpdateService is null)
                return "ERROR";

            if (!UpdateService.IsInstalled)
                return "NOT INSTALLED";

            if (IsInstallingUpdate)
                return "INSTALLING";

            if (IsCheckingUpdates)
                return "CHECKING";

            if (IsUpdateFeedNotFoundStatus)
                return "FEED";

            if (IsOfflineUpdateStatus)
                return "OFFLINE";

            if (!string.IsNullOrWhiteSpace(UpdateError))
                return "ERROR";

            if (updateAvailable)
                return "UPDATE";

            return "OK";
        }
    }

    /// <summary>
    /// Same precedence as UpdateBadgeText. A missing feed and offline map to warning, other errors
    /// to danger, and an update or in-progress work to info.
    /// </summary>
    private string UpdateBadgeClass
    {
        get
        {
            if (!IsInstalledApp)
                return "st-badge-warning";

            if (UpdateService is null)
                return "st-badge-danger";

            if (!UpdateService.IsInstalled)
                return "st-badge-danger";

            if (IsInstallingUpdate)
                return "st-badge-info";

            if (IsCheckingUpdates)
                return "st-badge-info";

            if (IsUpdateFeedNotFoundStatus)
                return "st-badge-warning";

            if (IsOfflineUpdateStatus)
                return "st-badge-warning";

            if (!string.IsNullOrWhiteSpace(UpdateError))
                return "st-badge-danger";

            if (updateAvailable)
                return "st-badge-info";

            return "st-badge-success";
        }
    }

    /// <summary>
    /// Builds the markup by hand. The sequence numbers are fixed literals per source position so
    /// Blazor's diff can match frames between renders. New frames need numbers not already used
    /// here, and an existing number should not move to a different element.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, PanelStyles);

        // Returning here after the style block means non-local modes render only the styles and no
        // card.
        if (!AppMode.IsLocal)
            return;

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "st-card p-3 mb-3");

        // Header
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "d-flex justify-content-between align-items-start gap-2");
        // Static heading markup. Only the badge next to it changes between renders.
        builder.AddMarkupContent(5, "<div><div class=\"st-title h5 mb-1\">Version & Updates</div>\n<div class=\"st-muted\">Status for Dorderex.Local</div></div>\n");
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "st-badge " + UpdateBadgeClass);
        builder.AddAttribute(8, "style", "font-weight:950;");
        builder.AddContent(9, UpdateBadgeText);
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(10, "<div class=\"st-divider\"></div>");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "row g-2");

        // Current version
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "col-6");
        builder.AddMarkupContent(15, "<div class=\"st-muted\" style=\"font-weight:900; margin-bottom:4px;\">Current version</div>");
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "style", "font-weight:950;");
        builder.AddContent(18, CurrentAppVersion);
        builder.CloseElement();
        builder.CloseElement();

        // Run mode
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "col-6");
        builder.AddMarkupContent(22, "<div class=\"st-muted\" style=\"font-weight:900; margin-bottom:4px;\">Run mode</div>");
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "style", "font-weight:900;");
        builder.AddContent(25, IsInstalledApp ? "Installed" : "Dev / Visual Studio");
        builder.CloseElement();
        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "st-muted");
        builder.AddAttribute(29, "style", "margin-top:4px; font-weight:750;");
        builder.AddContent(30, CanCheckUpdates ? "Velopack checks enabled." : "Update checks are not ready for this run.");
        builder.CloseElement();
        builder.CloseElement();

        // Update status
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "col-12");
        builder.AddMarkupContent(34, "<div class=\"st-muted\" style=\"font-weight:900; margin-bottom:4px;\">Update status</div>");

        // These branches follow the same order as the badge properties, so the status text and the
        // badge describe the same case.
        if (!IsInstalledApp)
        {
            builder.AddMarkupContent(35, "<div class=\"st-muted\" style=\"font-weight:850;\">Not checking for updates (dev run).</div>");
        }
        else if (UpdateService is null)
        {
            builder.AddMarkupContent(36, "<div class=\"st-inline-error\">Update service is not available.</div>");
        }
        else if (!UpdateService.IsInstalled)
        {
            builder.AddMarkupContent(37, "<div class=\"st-inline-error\">Velopack does not recognize this as an installed app.</div>");
        }
        else if (IsInstallingUpdate)
        {
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "style", "font-weight:900;");
            // InstallStatusText is updated by Install and its progress callback while the download
            // runs.
            builder.AddContent(40, InstallStatusText);
            builder.CloseElement();
            builder.AddMarkupContent(42, "<div class=\"st-muted\" style=\"font-weight:750; margin-top:4px;\">\n    Dorderex Local will close, apply the update, and reopen.\n</div>");
        }
        else if (IsCheckingUpdates)
        {
            builder.AddMarkupContent(43, "<div class=\"st-muted\" style=\"font-weight:850;\">Checking…</div>");
        }
        else if (!string.IsNullOrWhiteSpace(UpdateError))
        {
            builder.OpenElement(44, "div");
            // Offline errors are shown in muted text rather than as an inline error, matching the
            // warning badge.
            builder.AddAttribute(45, "class", IsOfflineUpdateStatus ? "st-muted" : "st-inline-error");
            builder.AddAttribute(46, "style", "font-weight:850;");
            builder.AddContent(47, UpdateError);
            builder.CloseElement();
        }
        else if (updateAvailable)
        {
            // When the pending version is null or empty, the sentence falls back to a generic one
            // without a number.
            var pendingVersion = UpdateService?.PendingUpdateVersion;

            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "st-update-available-alert");
            builder.AddMarkupContent(50, "<div class=\"st-update-available-icon\"><i class=\"bi bi-arrow-up-circle-fill\"></i></div>\n");
            builder.OpenElement(51, "div");
            builder.AddMarkupContent(52, "<div class=\"st-update-available-title\">\n    Update available\n</div>\n");
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "st-update-available-sub");
            builder.AddContent(55, !string.IsNullOrEmpty(pendingVersion)
                ? $"Version {pendingVersion} is ready. Click Update & Restart to install it."
                : "A new Dorderex Local version is ready. Click Update & Restart to install it.");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "st-muted");
            builder.AddAttribute(58, "style", "font-weight:850;");
            // Before any check finishes, LastCheckMessage is null and "Up to date" is shown. After
            // a check, RecordCheckResult's message is shown instead.
            builder.AddContent(59, LastCheckMessage ?? "Up to date");
            builder.CloseElement();
        }

        builder.CloseElement();

        // Update details
        if (UpdateService is not null)
        {
            // The details column appears whenever the service was resolved, including dev runs, so
            // the feed and app id stay visible for diagnosis.
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "col-12");
            builder.AddMarkupContent(62, "<div class=\"st-muted\" style=\"font-weight:900; margin-bottom:4px;\">Update details</div>");

            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "st-muted");
            builder.AddAttribute(65, "style", "font-weight:750;");
            builder.AddMarkupContent(66, "\n    Feed: ");
            builder.AddContent(67, UpdateService.FeedUrl);
            builder.CloseElement();

            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "st-muted");
            builder.AddAttribute(71, "style", "font-weight:750;");
            builder.AddMarkupContent(72, "\n    App: ");
            builder.AddContent(73, UpdateService.AppId ?? "Unknown");
            builder.AddMarkupContent(74, " |\n    Installed: ");
            builder.AddContent(75, UpdateService.CurrentVersion ?? "Unknown");
            builder.CloseElement();

            if (LastCheckedAt.HasValue)
            {
                builder.OpenElement(76, "div");
                builder.AddAttribute(77, "class", "st-muted");
                builder.AddAttribute(78, "style", "font-weight:750;");
                builder.AddMarkupContent(79, "\n    Last checked: ");
                // Stored as a DateTimeOffset and shown in local time with the "g" short date and
                // time pattern of the current culture.
                builder.AddContent(80, LastCheckedAt.Value.ToLocalTime().ToString("g"));
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();

        builder.AddMarkupContent(81, "<div class=\"st-divider\"></div>");

        // Actions
        builder.OpenElement(82, "div");
        builder.AddAttribute(83, "class", "d-flex flex-wrap gap-2 justify-content-end");

        builder.OpenElement(84, "button");
        builder.AddAttribute(85, "class", "st-btn st-btn-outline");
        builder.AddAttribute(86, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CheckUpdates));
        // Checking is allowed only when the app counts as installed and no check or install is
        // already in progress.
        builder.AddAttribute(87, "disabled", !CanCheckUpdates || IsCheckingUpdates || IsInstallingUpdate);
        builder.AddContent(88, IsCheckingUpdates ? "Checking..." : "Check now");
        builder.CloseElement();

        builder.OpenElement(90, "button");
        builder.AddAttribute(91, "class", "st-btn st-btn-primary");
        builder.AddAttribute(92, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Install));
        // Install becomes possible only after a check has set updateAvailable. A failed check
        // resets it to false, which disables this button again.
        builder.AddAttribute(93, "disabled", !updateAvailable || IsInstallingUpdate || IsCheckingUpdates);
        builder.AddContent(94, IsInstallingUpdate ? InstallButtonText : "Update & Restart");
        builder.CloseElement();

        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Service resolution uses GetService, so an unregistered AppUpdateService leaves the field
    /// null and the panel shows "ERROR" instead of throwing. The update check is queued rather than
    /// awaited, so initialization returns at once and the first render happens before the check
    /// completes.
    /// </summary>
    protected override Task OnInitializedAsync()
    {
        try
        {
            UpdateService = Services.GetService<AppUpdateService>();
        }
        catch (Exception ex)
        {
            // FriendlyUpdateError can return null for "not installed" messages, in which case no
            // error is shown.
            UpdateError = FriendlyUpdateError(ex, includeDetails: true);
        }

        // The queued delegate repeats the guards from CheckUpdates. Its finally block calls
        // StateHasChanged because it runs outside any event handler, and nothing else would
        // re-render the panel when it ends.
        InvokeAsync(async () =>
        {
            if (!AppMode.IsLocal)
                return;

            if (!CanCheckUpdates || UpdateService is null)
                return;

            IsCheckingUpdates = true;

            try
            {
                updateAvailable = await UpdateService.IsUpdateAvailableAsync();
                RecordCheckResult();
            }
            catch (Exception ex)
            {
                updateAvailable = false;
                UpdateError = FriendlyUpdateError(ex, includeDetails: true);
            }
            finally
            {
                IsCheckingUpdates = false;
                StateHasChanged();
            }
        });

        return Task.CompletedTask;
    }

    /// <summary>
    /// Guards mirror the button's disabled condition, so a stale click or a direct call does
    /// nothing. There is no explicit StateHasChanged here, because Blazor re-renders after an event
    /// callback's task completes.
    /// </summary>
    private async Task CheckUpdates()
    {
        if (!AppMode.IsLocal)
            return;

        if (!CanCheckUpdates || UpdateService is null)
            return;

        if (IsCheckingUpdates)
            return;

        // Clearing the old error and message first keeps a previous failure from showing beside a
        // new result.
        UpdateError = null;
        LastCheckMessage = null;
        IsCheckingUpdates = true;

        try
        {
            updateAvailable = await UpdateService.IsUpdateAvailableAsync();
            RecordCheckResult();
        }
        catch (Exception ex)
        {
            updateAvailable = false;
            UpdateError = FriendlyUpdateError(ex, includeDetails: true);
        }
        finally
        {
            IsCheckingUpdates = false;
        }
    }

    /// <summary>
    /// On success IsInstallingUpdate is never reset, so both buttons stay disabled and the status
    /// keeps its closing message. Only the catch block returns the panel to an idle state.
    /// </summary>
    private async Task Install()
    {
        if (!AppMode.IsLocal)
            return;

        if (UpdateService is null)
            return;

        if (IsInstallingUpdate)
            return;

        UpdateError = null;
        IsInstallingUpdate = true;
        InstallProgress = null;
        InstallStatusText = "Preparing update...";

        try
        {
            // The progress callback goes through InvokeAsync with a discarded task, so the
            // re-render is queued on the component's dispatcher and the downloader is not held up
            // waiting for it.
            await UpdateService.DownloadAndRestartAsync(progress =>
            {
                InstallProgress = progress;
                InstallStatusText = $"Downloading update... {progress}%";
                _ = InvokeAsync(StateHasChanged);
            });

            InstallStatusText = "Update downloaded. Closing Dorderex Local to install...";
        }
        catch (Exception ex)
        {
            IsInstallingUpdate = false;
            InstallProgress = null;
            UpdateError = FriendlyUpdateError(ex, includeDetails: true);
        }
        finally
        {
            // Awaited in finally so the panel re-renders after either outcome.
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Before the first progress report the button reads "Preparing..."; a report of 42 turns it
    /// into "Downloading 42%".
    /// </summary>
    private string InstallButtonText
    {
        get
        {
            if (!InstallProgress.HasValue)
                return "Preparing...";

            return $"Downloading {InstallProgress.Value}%";
        }
    }

    /// <summary>
    /// Called only after a successful check. For example, a pending version 2.1.0 with file name
    /// pkg.nupkg gives "Update 2.1.0 found (pkg.nupkg).". Without a pending version, the message
    /// reports the installed version instead.
    /// </summary>
    private void RecordCheckResult()
    {
        LastCheckedAt = DateTimeOffset.Now;

        var pendingVersion = UpdateService?.PendingUpdateVersion;
        if (!string.IsNullOrEmpty(pendingVersion))
        {
            LastCheckMessage = $"Update {pendingVersion} found ({UpdateService?.PendingUpdateFileName ?? "package ready"}).";
        }
        else
        {
            var installedVersion = UpdateService?.CurrentVersion ?? "unknown";
            LastCheckMessage = $"No update found. Velopack reports installed version {installedVersion}.";
        }
    }

    /// <summary>
    /// Walks to the innermost exception and judges mainly by its type. For example, an outer
    /// wrapper around a SocketException returns true right away.
    /// </summary>
    private static bool IsLikelyOfflineOrUnreachable(Exception ex)
    {
        var inner = ex;
        while (inner.InnerException != null)
            inner = inner.InnerException;

        // An HttpRequestException that carries a status code means the server answered, so it
        // returns false at once and the message keywords below are never checked.
        if (inner is HttpRequestException http)
        {
            if (http.StatusCode.HasValue)
                return false;
        }

        if (inner is HttpRequestException)
            return true;

        if (inner is SocketException)
            return true;

        if (inner is TaskCanceledException)
            return true;

        if (inner is TimeoutException)
            return true;

        if (inner is AuthenticationException)
            return true;

        // Fallback for other exception types: the outer and innermost messages are joined,
        // lowercased and searched for network and TLS keywords, so certificate and handshake
        // failures also count as unreachable.
        var message = (ex.Message + " " + inner.Message).ToLowerInvariant();

        return message.Contains("no such host")
               || message.Contains("could not resolve")
               || message.Contains("name or service not known")
               || message.Contains("connection refused")
               || message.Contains("failed to connect")
               || message.Contains("timed out")
               || message.Contains("timeout")
               || message.Contains("network is unreachable")
               || message.Contains("ssl")
               || message.Contains("tls")
               || message.Contains("certificate")
               || message.Contains("handshake");
    }

    /// <summary>
    /// The order matters: a 404 is tested before the offline heuristic, so a reachable server with
    /// a wrong path gets the feed message. When includeDetails is set, the raw message is appended
    /// in parentheses, for example "... later. (Bad gateway)".
    /// </summary>
    private static string? FriendlyUpdateError(Exception ex, bool includeDetails = false)
    {
        // Messages containing "not installed" produce null, so callers store no error and no error
        // text is shown.
        if (ex.Message.Contains("not installed", StringComparison.OrdinalIgnoreCase))
            return null;

        var details = includeDetails && !string.IsNullOrWhiteSpace(ex.Message)
            ? $" ({ex.Message})"
            : "";

        if (IsHttpNotFound(ex))
            return "The update feed was not found. Dorderex reached the update server, but the configured update path returned 404. Verify the feed URL and published release files." + details;

        if (IsLikelyOfflineOrUnreachable(ex))
            return "Offline. Can’t check for updates right now. You may be offline (or the update server can’t be reached)." + details;

        return "Update check failed. Please try again later." + details;
    }

    /// <summary>
    /// Unlike the offline check, this tests every exception in the chain. A level matches either by
    /// a typed NotFound status or by a message containing both "404" and "not found".
    /// </summary>
    private static bool IsHttpNotFound(Exception ex)
    {
        var current = ex;

        while (current is not null)
        {
            if (current is HttpRequestException http && http.StatusCode == HttpStatusCode.NotFound)
                return true;

            if (current.Message.Contains("404", StringComparison.OrdinalIgnoreCase) &&
                current.Message.Contains("not found", StringComparison.OrdinalIgnoreCase))
                return true;

            current = current.InnerException;
        }

        return false;
    }

    /// <summary>
    /// The decision rests only on the process path. For example,
    /// C:\src\Dorderex\bin\Debug\net9.0\Dorderex.exe returns false. An unknown path becomes an empty
    /// string and counts as installed.
    /// </summary>
    private static bool IsVelopackInstalledApp()
    {
        var processPath = Environment.ProcessPath ?? "";

        // Dev/debug/build-folder runs should not claim Velopack is installed.
        if (processPath.Contains(@"\bin\Debug\", StringComparison.OrdinalIgnoreCase))
            return false;

        // Release build folders are excluded just like Debug. Both checks look for
        // backslash-separated segments, so they match Windows-style paths.
        if (processPath.Contains(@"\bin\Release\", StringComparison.OrdinalIgnoreCase))
            return false;

        return true;
    }
}
