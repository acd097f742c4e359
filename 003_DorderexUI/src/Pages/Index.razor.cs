/*
 * Home page that works out the public workspace for the current request, using the cascaded one
 * when present or resolving one from the host name otherwise.
 */
using Microsoft.AspNetCore.Components;
using Dorderex.App.Services;

namespace Dorderex.UI.Pages;

[Route("/")]
public partial class Index
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private PublicWorkspaceResolver PublicResolver { get; set; } = default!;
    [CascadingParameter] public PublicWorkspaceContext? Market { get; set; }

    private PublicWorkspaceContext? ResolvedMarket;

    protected override async Task OnParametersSetAsync()
    {
        // Runs on every parameter update, so a cascaded context replaces any earlier host lookup.
        ResolvedMarket = Market ?? await PublicResolver.ResolveAsync(Nav.ToAbsoluteUri(Nav.Uri).Host);
    }
}
