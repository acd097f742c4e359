/*
 * Shows an amber maintenance notice when system settings enable it, reading the flag and message
 * once in OnInitializedAsync through the injected SystemSettingsService. The message is fetched
 * only after the flag comes back true. Until initialization finishes, and whenever the flag is
 * false, only the style block is rendered.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Dorderex.App.Services;

namespace Dorderex.UI.Components.Shared;

public class MaintenanceBanner : ComponentBase
{
    /// <summary>
    /// Always emitted, even while the banner is hidden. Rules under owner-public-shell and
    /// public-login-shell replace the translucent amber look with a light one inside those
    /// containers.
    /// </summary>
    private const string BannerStyles =
        "<style>\r\n    .sx-maintenance-banner {\r\n        display: flex;\r\n        align-items: flex-start;\r\n        gap: 12px;\r\n        margin: 0 0 16px;\r\n        padding: 12px 14px;\r\n        border-radius: 16px;\r\n        border: 1px solid rgba(245,158,11,.32);\r\n        background: rgba(245,158,11,.12);\r\n        color: #fff7ed;\r\n    }\r\n\r\n    .sx-maintenance-icon {\r\n        width: 38px;\r\n        height: 38px;\r\n        border-radius: 13px;\r\n        display: grid;\r\n        place-items: center;\r\n        background: rgba(245,158,11,.18);\r\n        color: #fde68a;\r\n        flex: 0 0 auto;\r\n    }\r\n\r\n    .sx-maintenance-copy strong {\r\n        display: block;\r\n        font-weight: 950;\r\n        color: #fff;\r\n        margin-bottom: 2px;\r\n    }\r\n\r\n    .sx-maintenance-copy span {\r\n        display: block;\r\n        color: rgba(255,247,237,.88);\r\n        font-weight: 760;\r\n        line-height: 1.45;\r\n    }\r\n\r\n    .owner-public-shell .sx-maintenance-banner,\r\n    .public-login-shell .sx-maintenance-banner {\r\n        background: #fffbeb;\r\n        border-color: #fcd34d;\r\n        color: #78350f;\r\n    }\r\n\r\n    .owner-public-shell .sx-maintenance-icon,\r\n    .public-login-shell .sx-maintenance-icon {\r\n        background: #fef3c7;\r\n        color: #b45309;\r\n    }\r\n\r\n    .owner-public-shell .sx-maintenance-copy strong,\r\n    .public-login-shell .sx-maintenance-copy strong {\r\n        color: #78350f;\r\n    }\r\n\r\n    .owner-public-shell .sx-maintenance-copy span,\r\n    .public-login-shell .sx-maintenance-copy span {\r\n        color: #92400e;\r\n    }\r\n</style>";

    [Inject]
    private SystemSettingsService Settings { get; set; } = default!;

    /// <summary>
    /// Both start hidden and empty, so any render before OnInitializedAsync completes shows nothing
    /// but the styles.
    /// </summary>
    private bool IsVisible;
    private string Message = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (IsVisible)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "sx-maintenance-banner");
            builder.AddMarkupContent(2, "<div class=\"sx-maintenance-icon\"><i class=\"bi bi-tools\"></i></div>\r\n\r\n        ");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "sx-maintenance-copy");
            builder.AddMarkupContent(5, "<strong>Maintenance notice</strong>\r\n            ");
            builder.OpenElement(6, "span");
            // AddContent renders Message as encoded text, so markup in the setting appears
            // literally.
            builder.AddContent(7, Message);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.AddMarkupContent(8, BannerStyles);
    }

    protected override async Task OnInitializedAsync()
    {
        // Read once per component instance, so a later settings change shows only after the
        // component is created again.
        IsVisible = await Settings.IsMaintenanceBannerEnabledAsync();

        if (IsVisible)
        {
            // Skipped when the banner is disabled, so Message stays empty and no second settings
            // call is made.
            Message = await Settings.GetMaintenanceMessageAsync();
        }
    }
}
