/*
 * Shows the public home page for the workspace resolved from the request's host name, passing the
 * resolved context to PublicMarketHomeContent as its Market parameter. When the resolver returns
 * null, it shows an unavailable card instead.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Dorderex.App.Services;
using Dorderex.UI.Layout.Public;

namespace Dorderex.UI.Pages.Public;

[Layout(typeof(PublicMarketLayout))]
[Route("/public-home")]
public class PublicMarketHome : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private PublicWorkspaceResolver PublicResolver { get; set; } = default!;
    private PublicWorkspaceContext? _market;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // _market is also null before OnInitializedAsync completes, so the unavailable card can
        // appear on the first render until resolution finishes.
        if (_market is null)
        {
            builder.AddMarkupContent(0, """<section class="pm-section"><div class="pm-card"><h1 class="pm-section-title">Public site unavailable</h1> <p class="pm-muted">This Dorderex public address is not connected to a workspace yet.</p></div></section>""");
            return;
        }

        builder.OpenComponent<PublicMarketHomeContent>(1);
        builder.AddComponentParameter(2, "Market", _market);
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        _market = await PublicResolver.ResolveAsync(Nav.ToAbsoluteUri(Nav.Uri).Host);
    }
}
