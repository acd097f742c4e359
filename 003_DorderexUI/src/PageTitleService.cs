/// <summary>
/// Holds a page title; Set replaces it, then raises OnChange even when unchanged.
/// </summary>
public class PageTitleService
{
    public string Title { get; private set; } = "Dorderex";

    public event Action? OnChange;

    public void Set(string title)
    {
        Title = title;
        OnChange?.Invoke();
    }
}
