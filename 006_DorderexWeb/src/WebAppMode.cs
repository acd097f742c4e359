using Dorderex.Core.AppMode;

namespace Dorderex.Web
{
    /// <summary>
    /// AppMode identity for the Web (cloud) Blazor Server shell.
    /// </summary>
    public sealed class WebAppMode : IAppMode
    {
        public AppMode Mode => AppMode.Web;

        public string ModeLabel => "Web Mode (Cloud)";
        public bool IsLocal => false;
    }
}
