/*
 * Owner POS layout that shows either a public workspace view or the signed-in user's workspace
 * name. On initialization it subscribes to loading-state changes, resolves a public workspace
 * context and reads the user's name. It looks up the workspace name in the database only when
 * there is no public context. Dispose removes the loading-state subscription, and each change
 * re-renders through InvokeAsync, which runs it on the component's dispatcher whichever thread
 * raised the event.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Dorderex.UI.Components.Shared;
using Dorderex.Core.AppMode;
using Dorderex.Data;
using Dorderex.UI.Services;
using Microsoft.AspNetCore.Components.Authorization;
using Dorderex.App.Services;

namespace Dorderex.UI.Layout.Owner;

public partial class OwnerPosLayout : LayoutComponentBase, IDisposable
{
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
    [Inject] private IAppMode AppMode { get; set; } = default!;
    [Inject] private AuthenticationStateProvider AuthProvider { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private PublicWorkspaceResolver PublicResolver { get; set; } = default!;

    [Inject] private VendorLoadingState LoadingState { get; set; } = default!;

    private string UserName = "User";
    private string WorkspaceName = "POS";
    private PublicWorkspaceContext? Market;


    private ElementReference LayoutRef;

    /// <summary>
    /// A resolved public context switches on public mode, which adds the st-loading-public class
    /// and skips the workspace lookup.
    /// </summary>
    private bool IsPublicMode => Market is not null;

    private string LoadingCssClass =>
        IsPublicMode
            ? "st-loading-public"
            : "";


    protected override async Task OnInitializedAsync()
    {
        LoadingState.OnChange += HandleLoadingChanged;

        Market = await PublicResolver.ResolveAsync();

        var user = (await AuthProvider.GetAuthenticationStateAsync()).User;

        UserName = user.Identity?.Name ?? "User";

        if (!IsPublicMode)
        {
            WorkspaceName = await ResolveWorkspaceNameAsync(user);
        }
    }

    /// <summary>
    /// Joins the user row on WorkspaceId to Workspaces to read the workspace name. It falls back to
    /// "POS" for a blank user id, no match, a blank name or any exception.
    /// </summary>
    private async Task<string> ResolveWorkspaceNameAsync(ClaimsPrincipal user)
    {
        var userId = user.FindFirstValue(
            ClaimTypes.NameIdentifier
        );

        if (string.IsNullOrWhiteSpace(userId))
        {
            return "POS";
        }

        try
        {
            await using var db =
                await DbFactory.CreateDbContextAsync();

            var workspaceName =
                await db.Users
                    .AsNoTracking()
                    .Where(x => x.Id == userId)
                    .Join(
                        db.Workspaces.AsNoTracking(),
                        appUser => appUser.WorkspaceId,
                        workspace => workspace.Id,
                        (appUser, workspace) => workspace.Name)
                    .FirstOrDefaultAsync();

            return string.IsNullOrWhiteSpace(workspaceName)
                ? "POS"
                : workspaceName;
        }
        catch
        {
            return "POS";
        }
    }

    private async Task ToggleFullscreenAsync()
    {
        try
        {
            // Passes the layout element and the "#barcodeInput" selector to the JS function, and
            // ignores any interop error.
            await JS.InvokeVoidAsync(
                "Dorderex.toggleFullscreen",
                LayoutRef,
                "#barcodeInput"
            );
        }
        catch
        {
        }
    }

    private void HandleLoadingChanged()
    {
        // The returned task is discarded, so the event handler stays synchronous.
        _ = InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        LoadingState.OnChange -= HandleLoadingChanged;
    }
}
