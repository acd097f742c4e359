using System.Threading;
using System.Threading.Tasks;
using Dorderex.Core.Services;              // Dorderex.Core: ILocalAccessStatusService
using Dorderex.Local.Licensing;

namespace Dorderex.Local.Services
{
    /// <summary>
    /// Dorderex.Core-facing service that exposes local access/licensing status.
    /// Reports true only when a license has been activated and is usable.
    /// </summary>
    public sealed class LocalAccessStatusService : ILocalAccessStatusService
    {
        private readonly ILocalLicenseRuntime _runtime;

        public LocalAccessStatusService(ILocalLicenseRuntime runtime)
            => _runtime = runtime;

        /// <summary>
        /// The token is accepted but not passed on, so cancellation cannot stop the status read.
        /// </summary>
        public async Task<bool> HasLocalAccessAsync(CancellationToken ct = default)
        {
            var st = await _runtime.GetStatusAsync();

            // Activated alone is not enough; an activated but unusable license reports no access.
            return st.IsActivated && st.IsUsable;
        }
    }
}
