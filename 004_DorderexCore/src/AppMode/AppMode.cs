/*
 * Defines whether the app runs in Web or Local mode, and an interface that reports the current
 * mode.
 */
namespace Dorderex.Core.AppMode;

public enum AppMode
{
    Web = 0,
    Local = 1
}

public interface IAppMode
{
    AppMode Mode { get; }
    string ModeLabel { get; }
    bool IsLocal { get; }
}
