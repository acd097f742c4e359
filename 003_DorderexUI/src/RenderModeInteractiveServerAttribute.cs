using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Dorderex.UI;

/// <summary>
/// Shared class-level render mode for pages written as plain classes: InteractiveServer.
/// </summary>
public sealed class RenderModeInteractiveServerAttribute : RenderModeAttribute
{
    public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
}
