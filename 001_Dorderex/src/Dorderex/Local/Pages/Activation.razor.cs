/*
 * Razor page logic that activates or refreshes the local license through ILocalLicenseRuntime and
 * shows the result. On load it fetches the current status and fills the machine label from the
 * computer's name. Activation and refresh each clear old messages, set busy flags while the call
 * runs, and store the status that comes back. Exceptions become the error text. A successful
 * activation, or the continue action, goes to the owner settings page with a full reload.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Dorderex.Local.Licensing;

namespace Dorderex.Local.Pages
{
    public partial class Activation : ComponentBase
    {
        [Inject]
        private ILocalLicenseRuntime LicenseRuntime { get; set; } = null!;

        [Inject]
        private NavigationManager Nav { get; set; } = null!;

        private ActivationVm _model = new();
        /// <summary>
        /// True while either action runs. Refresh also sets _busyRefresh so the two actions can be
        /// told apart, and the finally blocks reset both flags.
        /// </summary>
        private bool _busy;
        private bool _busyRefresh;
        private string? _error;
        private string? _success;
        private LocalLicenseStatus? _status;

        protected override async Task OnInitializedAsync()
        {
            _status = await LicenseRuntime.GetStatusAsync();
            _model.MachineLabel = Environment.MachineName;
        }

        private async Task ActivateAsync()
        {
            _busy = true;
            _error = null;
            _success = null;

            try
            {
                // A null key is passed on as an empty string, which leaves validation to the
                // runtime.
                _status = await LicenseRuntime.ActivateAsync(_model.LicenseKey ?? "", _model.MachineLabel);

                // Both flags are required, which matches the rule LocalAccessStatusService uses to
                // grant access.
                if (_status.IsActivated && _status.IsUsable)
                {
                    _success = "Activation successful.";

                    // Small delay lets the success state become visible before switching pages.
                    await Task.Delay(500);

                    // forceLoad makes the browser load the page again instead of navigating within
                    // the running app.
                    Nav.NavigateTo("/owner/settings", forceLoad: true);
                }
                else
                {
                    _error = _status.Message ?? "Activation did not complete.";
                }
            }
            catch (Exception ex)
            {
                _error = ex.Message;
            }
            finally
            {
                _busy = false;
            }
        }

        private async Task RefreshAsync()
        {
            _busy = true;
            _busyRefresh = true;
            _error = null;
            _success = null;

            try
            {
                var refreshed = await LicenseRuntime.TryRefreshAsync();
                // The status is read again even after a failed refresh, so the page shows what the
                // runtime now holds.
                _status = await LicenseRuntime.GetStatusAsync();

                if (!refreshed)
                {
                    _error = "License refresh did not complete. Make sure this computer can reach Dorderex.example, or paste the license key and activate again.";
                }
                else
                {
                    _success = _status.CloudSyncEnabled
                        ? "License refreshed. Sync is enabled."
                        : "License refreshed, but Sync is still not enabled on this license.";
                }
            }
            catch (Exception ex)
            {
                _error = ex.Message;
            }
            finally
            {
                _busyRefresh = false;
                _busy = false;
            }
        }

        private Task ContinueAsync()
        {
            Nav.NavigateTo("/owner/settings", forceLoad: true);
            return Task.CompletedTask;
        }

        private sealed class ActivationVm
        {
            public string? LicenseKey { get; set; }
            public string? MachineLabel { get; set; }
        }
    }
}
