/*
 * A Blazor page that confirms a Stripe checkout. It first renders a static confirmation card. On
 * the first render only, it resolves the public market from the request host and reads the
 * session_id query value. If a workspace was found, it removes that workspace's cart from browser
 * localStorage and signals the cart script. It then re-renders so the title and confirmation line
 * show the resolved values. The JS calls run in OnAfterRenderAsync because Blazor's JS interop is
 * not available during prerendering.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.JSInterop;
using Dorderex.App.Services;
using Dorderex.UI.Layout.Public;

namespace Dorderex.UI.Pages.Public.Shop;

[Layout(typeof(PublicMarketLayout))]
[Route("/shop/checkout/success")]
[PublicCheckoutSuccess.InteractiveServerRenderMode]
public class PublicCheckoutSuccess : ComponentBase
{
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private PublicWorkspaceResolver PublicResolver { get; set; } = default!;

    /// <summary>
    /// Stays null until OnAfterRenderAsync resolves it, and stays null if the resolver finds no
    /// market.
    /// </summary>
    private PublicWorkspaceContext? market;
    /// <summary>
    /// Starts empty, which keeps the confirmation block hidden until the query string has been
    /// read.
    /// </summary>
    private string SessionId = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, "Checkout Complete | ");
            // Before the market resolves, the title reads "Checkout Complete | Shop". Afterwards
            // it shows the market's public name.
            title.AddContent(3, market?.PublicName ?? "Shop");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\n\n");

        builder.OpenElement(5, "section");
        builder.AddAttribute(6, "class", "pm-section public-checkout-success");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "pm-card success-card");
        builder.AddMarkupContent(9, "<div class=\"success-icon\"><i class=\"bi bi-check2\"></i></div>\n\n        ");
        builder.AddMarkupContent(10, "<div class=\"pm-kicker\">Stripe Checkout</div>\n        ");
        builder.AddMarkupContent(11, "<h1 class=\"pm-title\">Order received</h1>\n        ");
        builder.AddMarkupContent(12,
            "<p class=\"pm-sub\">\n" +
            "            Your payment was completed through Stripe. Please keep your Stripe receipt for your records.\n" +
            "        </p>");

        // The confirmation block is absent from the first render, because SessionId is only set
        // after that render completes.
        if (!string.IsNullOrWhiteSpace(SessionId))
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "success-session");
            builder.AddMarkupContent(15, "\n                Confirmation: ");
            // AddContent HTML-encodes the string, so a session_id taken from the URL is shown as
            // text rather than parsed as markup.
            builder.AddContent(16, SessionId);
            builder.CloseElement();
        }

        builder.AddMarkupContent(17,
            "<div class=\"success-actions\"><a class=\"pm-btn pm-btn-primary\" href=\"/shop\">Continue shopping</a>\n" +
            "            <a class=\"pm-btn pm-btn-secondary\" href=\"/\">Back home</a></div>");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(18, "\n\n");

        builder.AddMarkupContent(19, """
            <style>
                .public-checkout-success {
                    display: grid;
                    place-items: center;
                    min-height: 52vh;
                }

                .success-card {
                    width: min(100%, 680px);
                    padding: 2rem;
                    text-align: center;
                }

                .success-icon {
                    width: 64px;
                    height: 64px;
                    margin: 0 auto 1rem;
                    display: grid;
                    place-items: center;
                    border-radius: 20px;
                    background: rgba(34,197,94,.12);
                    border: 1px solid rgba(34,197,94,.22);
                    color: #166534;
                    font-size: 2rem;
                }

                .success-session {
                    margin: 1rem auto 0;
                    width: fit-content;
                    max-width: 100%;
                    overflow-wrap: anywhere;
                    border-radius: 999px;
                    background: rgba(15,23,42,.04);
                    border: 1px solid rgba(148,163,184,.18);
                    color: #475569;
                    padding: .55rem .8rem;
                    font-size: .85rem;
                    font-weight: 850;
                }

                .success-actions {
                    display: flex;
                    flex-wrap: wrap;
                    justify-content: center;
                    gap: .7rem;
                    margin-top: 1.25rem;
                }
            </style>
            """);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Without this early return, the StateHasChanged call at the end would trigger another
        // render, which would resolve the market and clear the cart again in a loop.
        if (!firstRender)
        {
            return;
        }

        // Only the host is passed to the resolver, so the path, port and query play no part in
        // choosing the market.
        market = await PublicResolver.ResolveAsync(Nav.ToAbsoluteUri(Nav.Uri).Host);
        var uri = Nav.ToAbsoluteUri(Nav.Uri);
        var query = QueryHelpers.ParseQuery(uri.Query);
        // A missing session_id gives an empty string. Repeated values, such as
        // ?session_id=a&session_id=b, are joined by StringValues into "a,b".
        SessionId = query.TryGetValue("session_id", out var sid) ? sid.ToString() : "";

        // With no workspace, the cart is left alone, but the page still re-renders below.
        if (market?.WorkspaceId is not null)
        {
            // The key must match the one the cart widget writes. The "N" format gives 32 hex
            // digits with no hyphens, so a workspace key looks like dorderex_public_cart_ followed
            // by those 32 digits.
            await JS.InvokeVoidAsync(
                "localStorage.removeItem",
                $"dorderex_public_cart_{market.WorkspaceId.Value:N}");

            // Any failure of the notify call is ignored, so the cart removal above stands and the
            // re-render still happens.
            try
            {
                await JS.InvokeVoidAsync("DorderexPublicCart.notify");
            }
            catch
            {
            }
        }

        // InvokeAsync runs StateHasChanged on the renderer's dispatcher, which produces the second
        // render showing the market name and session id.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Used only by this page through the attribute on the class, and it always returns the
    /// InteractiveServer mode.
    /// </summary>
    private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }
}
