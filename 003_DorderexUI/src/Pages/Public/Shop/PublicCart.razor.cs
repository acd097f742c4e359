/*
 * Shows a visitor's per-workspace shopping cart, lets them change quantities or remove lines, and
 * starts a Stripe checkout through a server API. After the first render, OnAfterRenderAsync
 * resolves the market from the request host. It checks the global setting and the workspace's
 * Stripe readiness, redirecting to /shop if either fails, and then loads the cart from browser
 * localStorage. BuildRenderTree draws from the items list and the flags. Each edit writes the list
 * back to localStorage and calls a JavaScript notify hook. Checkout posts only product ids and
 * quantities and sends the browser to the URL that comes back.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Dorderex.App.Services;
using Dorderex.Data;
using Dorderex.UI.Layout.Public;

namespace Dorderex.UI.Pages.Public.Shop;

/// <summary>
/// The page's render mode comes from a private nested attribute that returns
/// RenderMode.InteractiveServer; event handlers and the JS interop in OnAfterRenderAsync depend on
/// that interactivity.
/// </summary>
[Layout(typeof(PublicMarketLayout))]
[Route("/shop/cart")]
[PublicCart.InteractiveServerRenderMode]
public class PublicCart : ComponentBase
{
    [Inject]
    private HttpClient Http { get; set; } = default!;

    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    [Inject]
    private NavigationManager Nav { get; set; } = default!;

    [Inject]
    private SystemSettingsService Settings { get; set; } = default!;

    [Inject]
    private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;

    [Inject]
    private PublicWorkspaceResolver PublicResolver { get; set; } = default!;

    /// <summary>
    /// Starts true, so the first render shows the loading placeholder before localStorage can be
    /// read; it is cleared only when OnAfterRenderAsync finishes without redirecting.
    /// </summary>
    private bool isLoading = true;
    private PublicWorkspaceContext? market;
    /// <summary>
    /// Global switch read from SystemSettingsService; when it is false and a market exists, the
    /// page redirects to /shop.
    /// </summary>
    private bool PublicCheckoutEnabled = false;
    /// <summary>
    /// Stays false unless the workspace row passes all four Stripe and online-checkout checks in
    /// OnAfterRenderAsync.
    /// </summary>
    private bool WorkspaceCheckoutReady = false;
    private bool checkoutBusy = false;
    private string? errorMessage;

    /// <summary>
    /// Holds what was read from localStorage, including Name, Price and ImageUrl; the checkout
    /// request sends only ProductId and Quantity, so those other fields are used here for display
    /// alone.
    /// </summary>
    private List<CartStorageItem> items = [];

    /// <summary>
    /// Recomputed on each render from the stored prices; for example, 3 × 4.50 plus 1 × 10.00 gives
    /// 23.50.
    /// </summary>
    private decimal Subtotal =>
        items.Sum(x => x.Price * x.Quantity);

    /// <summary>
    /// checkoutBusy is part of the rule so the button turns off while a checkout request is in
    /// flight, which blocks a second submit.
    /// </summary>
    private bool CanCheckout =>
        PublicCheckoutEnabled
        && WorkspaceCheckoutReady
        && items.Any()
        && !checkoutBusy;

    /// <summary>
    /// Hand-written render tree: each sequence number must stay fixed for its call site. Rows
    /// inside the foreach reuse the same numbers with no key, so Blazor diffs rows by position.
    /// Gaps in the numbering are harmless.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, "Cart | ");
            title.AddContent(3, market?.PublicName ?? "Shop");
        }));
        builder.CloseComponent();

        // Three states: still loading, no market for this host, or the cart section with either an
        // empty message or the item list.
        if (isLoading)
        {
            builder.AddMarkupContent(4, "<div class=\"pm-card\">Loading cart...</div>");
        }
        else if (market == null)
        {
            builder.AddMarkupContent(5,
                "<div class=\"pm-card\"><h1 class=\"pm-section-title\">Market not found</h1>\n" +
                "        <p class=\"pm-muted\">This domain is not connected to a public Dorderex workspace yet.</p></div>");
        }
        else
        {
            builder.OpenElement(6, "section");
            builder.AddAttribute(7, "class", "pm-section public-cart-page");
            builder.AddMarkupContent(8,
                "<div class=\"pm-section-head\"><div><div class=\"pm-kicker\">Online Checkout</div>\n" +
                "                <h1 class=\"pm-title\">Cart</h1>\n" +
                "                <p class=\"pm-sub\">Review your items before continuing to Stripe Checkout.</p></div></div>");

            // An empty cart shows only a link back to /shop; the summary and checkout button are
            // rendered only when there are items.
            if (!items.Any())
            {
                builder.AddMarkupContent(9,
                    "<div class=\"pm-card cart-empty\"><h2 class=\"pm-section-title\">Your cart is empty</h2>\n" +
                    "                <p class=\"pm-muted\">Add products from the public catalog to start an online checkout.</p>\n" +
                    "                <a class=\"pm-btn pm-btn-primary\" href=\"/shop\">Browse products</a></div>");
            }
            else
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "cart-layout");

                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "pm-card cart-items");

                // Each foreach iteration gets its own item variable, so the lambdas below capture
                // the row they were built for.
                foreach (var item in items)
                {
                    builder.OpenElement(14, "div");
                    builder.AddAttribute(15, "class", "cart-row");

                    builder.OpenElement(16, "div");
                    builder.AddAttribute(17, "class", "cart-product");

                    // A missing or whitespace ImageUrl falls back to an icon placeholder of the
                    // same size.
                    if (!string.IsNullOrWhiteSpace(item.ImageUrl))
                    {
                        builder.OpenElement(18, "img");
                        builder.AddAttribute(19, "src", item.ImageUrl);
                        builder.AddAttribute(20, "alt", item.Name);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.AddMarkupContent(21, "<div class=\"cart-image-empty\"><i class=\"bi bi-image\"></i></div>");
                    }

                    builder.OpenElement(22, "div");
                    builder.OpenElement(23, "strong");
                    builder.AddContent(24, item.Name);
                    builder.CloseElement();
                    builder.OpenElement(26, "span");
                    // The "C" format uses the current culture's currency symbol and rounding, and
                    // so does every other money figure on the page.
                    builder.AddContent(27, item.Price.ToString("C"));
                    builder.AddContent(28, " each");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();

                    builder.OpenElement(30, "input");
                    builder.AddAttribute(31, "class", "cart-qty");
                    builder.AddAttribute(32, "type", "number");
                    builder.AddAttribute(33, "min", "1");
                    builder.AddAttribute(34, "max", "99");
                    // The value shows the quantity already clamped; after an edit it is
                    // re-rendered from items, so an out-of-range entry snaps back to the clamped
                    // number.
                    builder.AddAttribute(35, "value", item.Quantity);
                    // onchange fires when the field commits rather than on each keystroke; the raw
                    // text goes to ChangeQuantityAsync, which parses and clamps it.
                    builder.AddAttribute(36, "onchange",
                        EventCallback.Factory.Create<ChangeEventArgs>(
                            this,
                            e => ChangeQuantityAsync(item.ProductId, e.Value?.ToString())));
                    builder.CloseElement();

                    builder.OpenElement(38, "div");
                    builder.AddAttribute(39, "class", "cart-line-total");
                    builder.AddContent(40, (item.Price * item.Quantity).ToString("C"));
                    builder.CloseElement();

                    builder.OpenElement(42, "button");
                    builder.AddAttribute(43, "class", "cart-remove");
                    builder.AddAttribute(44, "type", "button");
                    builder.AddAttribute(45, "title", "Remove");
                    builder.AddAttribute(46, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(
                            this,
                            () => RemoveAsync(item.ProductId)));
                    builder.AddMarkupContent(47, "<i class=\"bi bi-trash\"></i>");
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.CloseElement();

                builder.OpenElement(49, "aside");
                builder.AddAttribute(50, "class", "pm-card cart-summary");
                builder.AddMarkupContent(51, "<div class=\"pm-kicker\">Summary</div>\n");

                builder.OpenElement(52, "div");
                builder.AddAttribute(53, "class", "cart-total-row");
                builder.AddMarkupContent(54, "<span>Subtotal</span>\n");
                builder.OpenElement(55, "strong");
                builder.AddContent(56, Subtotal.ToString("C"));
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(58,
                    "<p class=\"pm-muted\">\n" +
                    "                        Taxes, shipping, pickup details, and payment confirmation are handled in Stripe Checkout.\n" +
                    "                    </p>");

                // This alert appears only in the non-empty branch. A workspace that is not ready
                // is normally redirected away before the cart loads.
                if (!WorkspaceCheckoutReady)
                {
                    builder.AddMarkupContent(59,
                        "<div class=\"cart-alert\">\n" +
                        "                            This store is not ready for online checkout yet.\n" +
                        "                        </div>");
                }

                // The server's error text is added with AddContent, so it renders as plain encoded
                // text rather than markup.
                if (!string.IsNullOrWhiteSpace(errorMessage))
                {
                    builder.OpenElement(60, "div");
                    builder.AddAttribute(61, "class", "cart-alert is-error");
                    builder.AddContent(62, errorMessage);
                    builder.CloseElement();
                }

                builder.OpenElement(63, "button");
                builder.AddAttribute(64, "class", "pm-btn pm-btn-primary cart-checkout");
                builder.AddAttribute(65, "type", "button");
                // Blazor omits a boolean attribute whose value is false, so the button is enabled
                // only when CanCheckout is true.
                builder.AddAttribute(66, "disabled", !CanCheckout);
                builder.AddAttribute(67, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, BeginCheckoutAsync));
                builder.AddMarkupContent(68, "<i class=\"bi bi-credit-card\"></i>\n");
                builder.AddContent(69, checkoutBusy ? "Starting..." : "Checkout with Stripe");
                builder.CloseElement();

                builder.AddMarkupContent(71, "<a class=\"pm-btn pm-btn-secondary cart-continue\" href=\"/shop\">Continue shopping</a>");

                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // The style block is emitted in every state, including loading and market-not-found.
        builder.AddMarkupContent(72, CartStyles);
    }

    /// <summary>
    /// localStorage is reached through JS interop, which is not available during prerendering, so
    /// all loading happens after the first render. Order: resolve market, read the setting,
    /// redirect if disabled, check the workspace's Stripe readiness, redirect if not ready, then
    /// load the cart. With no market the checks are skipped and the not-found card is shown.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
            return;

        // Only the host name is used, without port or path, to look up the public workspace.
        var host = Nav.ToAbsoluteUri(Nav.Uri).Host;

        market = await PublicResolver.ResolveAsync(host);
        PublicCheckoutEnabled = await Settings.IsPublicProductCheckoutEnabledAsync();

        // A null market does not redirect here, so unknown domains fall through to the "Market not
        // found" card.
        if (market != null && !PublicCheckoutEnabled)
        {
            // replace: true keeps the cart page out of browser history, so Back does not return to
            // a page that would redirect again.
            Nav.NavigateTo("/shop", forceLoad: false, replace: true);
            return;
        }

        if (market?.WorkspaceId is { } workspaceIdForCartReadiness)
        {
            // A short-lived context from the factory is disposed at the end of this block rather
            // than being held for the circuit's lifetime.
            await using var db = await DbFactory.CreateDbContextAsync();

            // FirstOrDefaultAsync on a bool projection yields false when no workspace row matches,
            // so a missing workspace counts as not ready. All four conditions must hold.
            WorkspaceCheckoutReady = await db.Workspaces
                .AsNoTracking()
                .Where(x => x.Id == market.WorkspaceId.Value)
                .Select(x =>
                    x.OnlineCheckoutEnabled
                    && x.StripeChargesEnabled
                    && x.StripePayoutsEnabled
                    && !string.IsNullOrWhiteSpace(x.StripeConnectedAccountId))
                .FirstOrDefaultAsync();

            if (!WorkspaceCheckoutReady)
            {
                Nav.NavigateTo("/shop", forceLoad: false, replace: true);
                return;
            }

            await LoadCartAsync();
        }

        isLoading = false;
        // OnAfterRenderAsync does not trigger a render by itself, so this explicit StateHasChanged
        // is what replaces the loading placeholder with the loaded cart.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Reads the cart JSON stored under a key built from the workspace id, so each workspace on the
    /// same browser keeps a separate cart.
    /// </summary>
    private async Task LoadCartAsync()
    {
        if (market?.WorkspaceId is not { } workspaceId)
            return;

        var json = await JS.InvokeAsync<string?>(
            "localStorage.getItem",
            GetCartStorageKey(market.WorkspaceId.Value));

        // A null, empty or whitespace value becomes an empty list, and so does JSON that
        // deserializes to null. Property names use default case-sensitive matching, which fits
        // what SaveCartAsync writes.
        items = string.IsNullOrWhiteSpace(json)
            ? []
            : JsonSerializer.Deserialize<List<CartStorageItem>>(json) ?? [];

        // Drops lines with ProductId ≤ 0 or Quantity ≤ 0, then caps quantities at 99; for example,
        // 0 is dropped and 150 becomes 99. Lines with the same ProductId are not merged.
        items = items
            .Where(x => x.ProductId > 0 && x.Quantity > 0)
            .Select(x =>
            {
                x.Quantity = Math.Clamp(x.Quantity, 1, 99);
                return x;
            })
            .ToList();
    }

    /// <summary>
    /// Rewrites the whole list under the workspace key, then tells page scripts the cart changed.
    /// </summary>
    private async Task SaveCartAsync()
    {
        if (market?.WorkspaceId is not { } workspaceId)
            return;

        var json = JsonSerializer.Serialize(items);

        await JS.InvokeVoidAsync(
            "localStorage.setItem",
            GetCartStorageKey(market.WorkspaceId.Value),
            json);

        await NotifyCartChangedAsync();
    }

    /// <summary>
    /// Only the first line with this ProductId is changed. Text that does not parse, such as "" or
    /// "abc", becomes 1; "0" becomes 1 and "250" becomes 99.
    /// </summary>
    private async Task ChangeQuantityAsync(int productId, string? raw)
    {
        var item = items.FirstOrDefault(x => x.ProductId == productId);
        if (item == null)
            return;

        item.Quantity = int.TryParse(raw, out var quantity)
            ? Math.Clamp(quantity, 1, 99)
            : 1;

        // The event callback re-renders the component after this returns, so line totals and
        // Subtotal update without an explicit StateHasChanged.
        await SaveCartAsync();
    }

    private async Task RemoveAsync(int productId)
    {
        // RemoveAll drops every line with this ProductId, including duplicates that
        // ChangeQuantityAsync would not reach.
        items.RemoveAll(x => x.ProductId == productId);
        await SaveCartAsync();
    }

    /// <summary>
    /// Setting checkoutBusy before the first await lets the event pipeline render "Starting..." and
    /// a disabled button while the request runs. The finally block clears the flag on every exit:
    /// error body, missing URL, exception or redirect.
    /// </summary>
    private async Task BeginCheckoutAsync()
    {
        if (market?.WorkspaceId is not { } workspaceId)
            return;

        if (!CanCheckout)
            return;

        checkoutBusy = true;
        errorMessage = null;

        try
        {
            // The endpoint URL is made absolute from the app's base address. The body carries the
            // workspace id and one line per cart item, with only ProductId and Quantity.
            var response = await Http.PostAsJsonAsync(
                Nav.ToAbsoluteUri("/api/stripe/public-checkout"),
                new PublicCheckoutRequest(
                    market.WorkspaceId.Value,
                    items.Select(x =>
                        new PublicCheckoutLine(
                            x.ProductId,
                            x.Quantity)).ToList()));

            if (!response.IsSuccessStatusCode)
            {
                // The response body text is shown as is in the summary's error alert.
                errorMessage = await response.Content.ReadAsStringAsync();
                return;
            }

            // ReadFromJsonAsync uses web defaults with case-insensitive names, so a "url" property
            // maps to Url.
            var result = await response.Content.ReadFromJsonAsync<PublicCheckoutResponse>();

            if (string.IsNullOrWhiteSpace(result?.Url))
            {
                errorMessage = "Stripe did not return a checkout URL.";
                return;
            }

            // forceLoad performs a full browser navigation, which is needed to leave the Blazor
            // app for the external checkout page.
            Nav.NavigateTo(result.Url, forceLoad: true);
        }
        finally
        {
            checkoutBusy = false;
        }
    }

    /// <summary>
    /// Mutable class matching the JSON kept in localStorage; LoadCartAsync and ChangeQuantityAsync
    /// change Quantity in place.
    /// </summary>
    private sealed class CartStorageItem
    {
        public int ProductId { get; set; }
        public string Name { get; set; } = "";
        public decimal Price { get; set; }
        public string? ImageUrl { get; set; }
        public int Quantity { get; set; }
    }

    /// <summary>
    /// PostAsJsonAsync serializes this with web defaults, giving camelCase names such as
    /// workspaceId, lines, productId and quantity.
    /// </summary>
    private sealed record PublicCheckoutRequest(
        Guid WorkspaceId,
        List<PublicCheckoutLine> Lines);

    private sealed record PublicCheckoutLine(
        int ProductId,
        int Quantity);

    private sealed record PublicCheckoutResponse(string Url);

    /// <summary>
    /// The N format writes the Guid as 32 hex digits with no hyphens, for example
    /// dorderex_public_cart_0f8fad5bd9cb469fa16570867728950e.
    /// </summary>
    private static string GetCartStorageKey(Guid workspaceId)
        => $"dorderex_public_cart_{workspaceId:N}";

    /// <summary>
    /// Calls a global JavaScript function so other page scripts can react to cart changes. Any
    /// exception is swallowed, so the localStorage write that came before stands and the edit
    /// handler still completes.
    /// </summary>
    private async Task NotifyCartChangedAsync()
    {
        try
        {
            await JS.InvokeVoidAsync("DorderexPublicCart.notify");
        }
        catch
        {
        }
    }

    /// <summary>
    /// Private attribute that gives the page its interactive server render mode, used by the
    /// attribute on the class.
    /// </summary>
    private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }

    /// <summary>
    /// Inline styles for the cart. At 860px and below the layout becomes one column and the summary
    /// stops being sticky. At 640px and below each row uses three columns and the line total wraps
    /// onto its own full-width line.
    /// </summary>
    private const string CartStyles = """
    <style>
        .cart-layout {
            display: grid;
            grid-template-columns: minmax(0, 1fr) 340px;
            gap: 1rem;
            align-items: start;
        }

        .cart-items,
        .cart-summary,
        .cart-empty {
            padding: 1rem;
        }

        .cart-row {
            display: grid;
            grid-template-columns: minmax(0, 1fr) 82px 110px 42px;
            gap: .75rem;
            align-items: center;
            padding: .85rem 0;
            border-bottom: 1px solid rgba(148,163,184,.18);
        }

            .cart-row:last-child {
                border-bottom: 0;
            }

        .cart-product {
            display: flex;
            align-items: center;
            gap: .75rem;
            min-width: 0;
        }

            .cart-product img,
            .cart-image-empty {
                width: 64px;
                height: 64px;
                border-radius: 14px;
                object-fit: cover;
                flex: 0 0 auto;
                border: 1px solid rgba(148,163,184,.22);
                background: rgba(248,250,252,.9);
            }

        .cart-image-empty {
            display: grid;
            place-items: center;
            color: #94a3b8;
        }

        .cart-product strong {
            display: block;
            color: #0f172a;
            font-weight: 950;
            line-height: 1.2;
        }

        .cart-product span {
            display: block;
            margin-top: .2rem;
            color: #64748b;
            font-weight: 780;
            font-size: .88rem;
        }

        .cart-qty {
            width: 82px;
            min-height: 40px;
            border-radius: 12px;
            border: 1px solid rgba(148,163,184,.28);
            padding: .45rem .6rem;
            font-weight: 900;
        }

        .cart-line-total {
            color: #0f172a;
            font-weight: 950;
            text-align: right;
        }

        .cart-remove {
            width: 40px;
            height: 40px;
            border-radius: 12px;
            border: 1px solid rgba(239,68,68,.18);
            background: rgba(239,68,68,.06);
            color: #991b1b;
        }

        .cart-summary {
            position: sticky;
            top: 1rem;
            display: grid;
            gap: .85rem;
        }

        .cart-total-row {
            display: flex;
            align-items: center;
            justify-content: space-between;
            gap: 1rem;
            color: #0f172a;
            font-weight: 900;
            font-size: 1.05rem;
        }

            .cart-total-row strong {
                font-size: 1.3rem;
                font-weight: 950;
            }

        .cart-alert {
            border-radius: 14px;
            padding: .75rem .85rem;
            background: rgba(245,158,11,.10);
            border: 1px solid rgba(245,158,11,.22);
            color: #92400e;
            font-weight: 850;
        }

            .cart-alert.is-error {
                background: rgba(239,68,68,.08);
                border-color: rgba(239,68,68,.18);
                color: #991b1b;
            }

        .cart-checkout,
        .cart-continue {
            justify-content: center;
            width: 100%;
        }

        @media (max-width: 860px) {
            .cart-layout {
                grid-template-columns: 1fr;
            }

            .cart-summary {
                position: static;
            }
        }

        @media (max-width: 640px) {
            .cart-row {
                grid-template-columns: minmax(0, 1fr) 74px 38px;
            }

            .cart-line-total {
                grid-column: 1 / -1;
                text-align: left;
            }
        }
    </style>
    """;
}
