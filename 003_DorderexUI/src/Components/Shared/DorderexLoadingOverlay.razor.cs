/*
 * Parameters for a loading overlay, each with a default title, message and logo that a parent can
 * override; a page-title service is injected alongside them.
 */
using Microsoft.AspNetCore.Components;
using Dorderex.UI.Services;

namespace Dorderex.UI.Components.Shared;

public partial class DorderexLoadingOverlay
{
    [Parameter]
    public string? CssClass { get; set; }

    [Inject]
    private PageTitleService TitleService { get; set; } = default!;

    [Parameter]
    public string Title { get; set; } = "Loading…";

    [Parameter]
    public string Message { get; set; } = "Dorderex is preparing your workspace.";

    [Parameter]
    public string LogoSrc { get; set; } = "_content/Dorderex.UI/images/branding/logos/X-logo.png";

    [Parameter]
    public string LogoAlt { get; set; } = "Dorderex loading";
}
