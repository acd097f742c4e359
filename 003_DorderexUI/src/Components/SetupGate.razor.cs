/*
 * Sends users to the right setup route. After each parameter set it refreshes the setup status
 * and, once that status is loaded and the user is authenticated, queues a redirect: to /setup
 * while the account is unprovisioned, or from /setup to /onboarding once it is provisioned. The
 * queued target is navigated to after the next render.
 */
using Microsoft.AspNetCore.Components;
using Dorderex.App.Services;

namespace Dorderex.UI.Components
{
    public partial class SetupGate: ComponentBase
    {
        [Inject] private SetupStatusService Setup { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;

        [Parameter] public RouteData? RouteData { get; set; }
        [Parameter] public Type? DefaultLayout { get; set; }

        private bool _ready = false;
        private string? _pendingNav;

        protected override async Task OnInitializedAsync()
        {
            try { await Setup.RefreshAsync(); }
            catch {  }
            // Set even if the refresh threw, so a failed refresh does not block the gate.
            _ready = true;           
        }

        protected override async Task OnParametersSetAsync()
        {
            try { await Setup.RefreshAsync(); }
            catch {  }

            if (!Setup.IsLoaded) return;
            if (!Setup.IsAuthed) return;

            var path = CurrentPath();

            if (!Setup.IsProvisioned)
            {
                if (!path.StartsWith("/setup", StringComparison.OrdinalIgnoreCase))
                    _pendingNav = "/setup";
                return;
            }

            if (path.StartsWith("/setup", StringComparison.OrdinalIgnoreCase))
                _pendingNav = "/onboarding";
        }

        protected override void OnAfterRender(bool firstRender)
        {
            if (_pendingNav is null) return;
            var dest = _pendingNav;
            // Cleared before navigating so each queued redirect runs only once.
            _pendingNav = null;

            Nav.NavigateTo(dest, forceLoad: false);
        }

        private string CurrentPath()
        {
            var baseUri = Nav.BaseUri.TrimEnd('/');
            var rel = Nav.Uri.Replace(baseUri, "");
            if (string.IsNullOrEmpty(rel)) rel = "/";
            if (!rel.StartsWith("/")) rel = "/" + rel;
            return rel;
        }

    }
}
