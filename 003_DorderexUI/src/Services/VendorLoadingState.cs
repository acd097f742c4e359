/*
 * Shared loading flag and message that raise OnChange whenever they change, so subscribed
 * components can show or hide an overlay.
 */
namespace Dorderex.UI.Services;

public sealed class VendorLoadingState
{
    public event Action? OnChange;

    public bool IsLoading { get; private set; }
    public string Message { get; private set; } = "Dorderex is preparing your data.";

    public void Show(string? message = null)
    {
        // Blank or null messages reset to the default, so the text of an earlier call never
        // carries over.
        Message = string.IsNullOrWhiteSpace(message)
            ? "Dorderex is preparing your data."
            : message;

        IsLoading = true;
        OnChange?.Invoke();
    }

    public void Hide()
    {
        // Only the flag is cleared; the message stays until the next Show.
        IsLoading = false;
        OnChange?.Invoke();
    }
}
