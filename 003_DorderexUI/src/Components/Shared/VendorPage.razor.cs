/*
 * Builds a Blazor page wrapper by hand in the render tree: an outer div, an optional header, and a
 * body div holding the child content. The header appears only when there is a non-blank title or
 * subtitle, or an actions fragment, so a bare page renders just the body. PublicMode adds one more
 * CSS class to the outer div.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Dorderex.UI.Components.Shared;

public class VendorPage : ComponentBase
{
    [Parameter] public string Title { get; set; } = "";
    [Parameter] public string? Subtitle { get; set; }
    [Parameter] public RenderFragment? Actions { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public bool PublicMode { get; set; } = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A whitespace-only title such as "  " counts as absent, so no title div is rendered.
        var hasTitle = !string.IsNullOrWhiteSpace(Title);
        var hasSubtitle = !string.IsNullOrWhiteSpace(Subtitle);
        var hasActions = Actions != null;

        // Sequence numbers are fixed per source position so Blazor's diffing can match elements
        // between renders; keep them constant literals.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "st-vendor-page " + (PublicMode ? "vp-public-page" : ""));

        if (hasTitle || hasSubtitle || hasActions)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "st-vendor-page-head");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "st-vendor-page-heading");
            if (hasTitle)
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "st-vendor-page-title");
                builder.AddContent(8, Title);
                builder.CloseElement();
            }
            if (hasSubtitle)
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "st-vendor-page-subtitle");
                builder.AddContent(11, Subtitle);
                builder.CloseElement();
            }
            // The heading div is emitted even when only Actions is set, leaving it empty.
            builder.CloseElement();

            if (hasActions)
            {
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "st-vendor-page-actions");
                builder.AddContent(14, Actions);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "st-vendor-page-body");
        builder.AddContent(17, ChildContent);
        builder.CloseElement();

        // Closes the outer div; every OpenElement needs a matching CloseElement.
        builder.CloseElement();
    }
}
