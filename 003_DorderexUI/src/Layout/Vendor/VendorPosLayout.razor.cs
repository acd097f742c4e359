/*
 * Vendor point-of-sale layout that shows the vendor's display name from the portal context and
 * toggles fullscreen through a JavaScript helper, passing it the layout element and the barcode
 * input selector.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Dorderex.UI.Services;

namespace Dorderex.UI.Layout.Vendor;

public partial class VendorPosLayout : LayoutComponentBase
{
    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    [Inject]
    private VendorPortalContextService VendorPortalContext { get; set; } = default!;

    [Inject]
    private AuthenticationStateProvider AuthProvider { get; set; } = default!;

    [Inject]
    private NavigationManager Nav { get; set; } = default!;

    /// <summary>
    /// Stays "Vendor" when the context is null or its display name is blank.
    /// </summary>
    private string VendorName = "Vendor";
    private ElementReference LayoutRef;
    protected override async Task OnInitializedAsync()
    {
        var ctx = await VendorPortalContext.GetCurrentAsync();

        if (!string.IsNullOrWhiteSpace(ctx?.VendorDisplayName))
        {
            VendorName = ctx.VendorDisplayName!;
        }
    }

    private async Task ToggleFullscreenAsync()
    {
        try
        {
            // Every exception is swallowed, so a refused request never reaches the caller.
            await JS.InvokeVoidAsync(
                "Dorderex.toggleFullscreen",
                LayoutRef,
                "#barcodeInput");
        }
        catch
        {
            // Browsers can block fullscreen without a real user gesture.
        }
    }
}
