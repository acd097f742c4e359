/*
 * Layout that renders each page's Body directly, with no surrounding markup.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Dorderex.UI.Layout.Vendor
{
    public class VendorAuthLayout: LayoutComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // One frame is emitted, so sequence number 0 suffices.
            builder.AddContent(0, Body);
        }
    }
}
