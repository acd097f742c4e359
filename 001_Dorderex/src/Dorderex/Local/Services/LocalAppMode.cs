using Dorderex.Core.AppMode;

namespace Dorderex.Local.Services
{
    /// <summary>
    /// AppMode identity for the Local Blazor Server shell.
    /// </summary>
    public sealed class LocalAppMode : IAppMode
    {
        /// <summary>
        /// Fixed identity: this shell always reports Local mode, whatever the license state.
        /// </summary>
        public AppMode Mode => AppMode.Local;

        public string ModeLabel => "Local Mode (Offline)";
        public bool IsLocal => true;
    }
}
