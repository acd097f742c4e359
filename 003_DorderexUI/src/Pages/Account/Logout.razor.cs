/*
 * Turns a visit to /signout into a full browser request to /logout. OnInitialized navigates there
 * while the page shows a short signing-out notice. Only signed-in users can reach this route.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Dorderex.UI.Pages.Account;

[Authorize]
[Route("/signout")]
[InteractiveServerMode]
public class Logout : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Logging out | Dorderex")));
        builder.CloseComponent();

        builder.AddMarkupContent(4, "<div class=\"container py-4\"><div class=\"text-muted\">Signing you out…</div></div>");
    }

    protected override void OnInitialized()
    {
        // forceLoad bypasses client-side routing, so the server handles /logout as a real HTTP
        // request.
        Nav.NavigateTo("/logout", forceLoad: true);
    }

    private sealed class InteractiveServerModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }
}
