/*
 * Checks the public market site end to end, addressed by Host header the way a visitor reaches
 * {slug}.localhost or a verified custom domain. Each test seeds its own market under a distinct
 * slug, because the class fixture shares one started app and database across these tests. Plain
 * pages go through HTTP clients. Forms, the cart and checkout are rendered with bunit in a context
 * whose fallback services come from a scope where the resolver has already matched the market.
 * Cart tests feed localStorage calls back through bunit's JS interop so that state carries from
 * one render to the next.
 */
using System.Net;
using Bunit;
using Dorderex.App.Services;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.StandIns;
using Dorderex.UI.Pages.Public;
using Dorderex.UI.Pages.Public.Shop;
using Dorderex.UI.Pages.Public.Vendor;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Dorderex.Tests;

/// <summary>
/// The public market site of the Web start, on a workspace whose owner set up its site, reached as
/// {slug}.localhost (Public:RootHost). Interactive parts run through bunit on the start's services.
/// </summary>
public sealed class PublicSiteTests(WebAppFactory f) : IClassFixture<WebAppFactory>
{
    /// <summary>
    /// Each call opens a new scope and creates a context from its factory; callers dispose the
    /// context with await using.
    /// </summary>
    private AppDbContext Db() => f.Services.CreateScope().ServiceProvider.GetRequiredService<IDbContextFactory<AppDbContext>>().CreateDbContext();

    /// <summary>
    /// Redirects stay off so tests can read the Location header. The base address sets the Host
    /// header that the site uses to pick the workspace.
    /// </summary>
    private HttpClient Client(string host) => f.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false, BaseAddress = new Uri($"http://{host}") });

    /// <summary>Market "{slug}" with vendor Ann (booth A1), open booth B1, products Mug 8.00 and Vase 5.50.</summary>
    private async Task<(Guid Ws, Product Mug, Product Vase)> SeedAsync(string slug, bool checkout = false)
    {
        await using var db = Db();
        // One flag turns on online checkout together with both payment capability flags and a
        // connected account id; without it the account id is null.
        var ws = new Workspace { Id = Guid.NewGuid(), Name = slug, PublicSlug = slug, CreatedUtc = DateTime.UtcNow, OnlineCheckoutEnabled = checkout,
            StripeChargesEnabled = checkout, StripePayoutsEnabled = checkout, StripeConnectedAccountId = checkout ? "acct_test" : null };
        var v = new Vendor { WorkspaceId = ws.Id, DisplayName = "Ann", PublicSlug = "ann", PublicProfileEnabled = true, IsActive = true };
        var a1 = new Location { WorkspaceId = ws.Id, LocationCode = "A1", IsActive = true, ShowOnMap = true };
        // The barcode is prefixed with the slug so that markets seeded by different tests in the
        // shared database get different barcodes.
        Product P(string name, decimal price) => new() { WorkspaceId = ws.Id, Name = name, Barcode = slug + name, Price = price, IsActive = true, ShowOnline = true, ImageUrl = "/m.png", Vendor = v, Location = a1 };
        var (mug, vase) = (P("Mug", 8m), P("Vase", 5.5m));
        // B1 is an active booth with no vendor assignment and layout status "available", which is
        // the open booth in the summary.
        db.AddRange(ws, mug, vase, new Location { WorkspaceId = ws.Id, LocationCode = "B1", Type = "Booth", LayoutStatus = "available", IsActive = true, ShowOnMap = true },
            new WorkspacePublicSettings { WorkspaceId = ws.Id, DorderexSubdomainSlug = slug, PublicName = "Acme Market", PublicSiteMode = "VendorMarket",
                PublicInventoryEnabled = true, VendorDirectoryEnabled = true, PublicMapEnabled = true, CreatedUtc = DateTime.UtcNow },
            new VendorLocationAssignment { WorkspaceId = ws.Id, Vendor = v, Location = a1, IsPrimary = true, StartUtc = DateTime.UtcNow.AddDays(-1) });
        await db.SaveChangesAsync();
        return (ws.Id, mug, vase);
    }

    /// <summary>A bunit context on one scope of the start, whose resolver has found the market by its host, as a circuit would.</summary>
    private async Task<BunitContext> VisitAsync(string slug)
    {
        var sp = f.Services.CreateScope().ServiceProvider;
        // Fails fast if the host does not resolve, before any component renders.
        Assert.NotNull(await sp.GetRequiredService<PublicWorkspaceResolver>().ResolveAsync($"{slug}.localhost"));
        var ctx = new BunitContext();
        // Loose mode makes JS calls that have no setup return defaults instead of throwing.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddSingleton(f.CreateClient());
        // Services the bunit container lacks are taken from the same scope the resolver ran in, so
        // components see that scope's instances.
        ctx.Services.AddFallbackServiceProvider(sp);
        return ctx;
    }

    [Fact]
    public async Task Resolver_finds_the_market_by_subdomain_and_verified_custom_domain_and_refuses_an_unknown_host()
    {
        var (ws, _, _) = await SeedAsync("acme");
        await using (var db = Db())
        {
            // A verified hostname for the same workspace gives the market a second way in besides
            // the subdomain.
            db.Add(new WorkspaceDomain { WorkspaceId = ws, Hostname = "shop.acme.test", IsVerified = true, CreatedUtc = DateTime.UtcNow });
            await db.SaveChangesAsync();
        }
        Assert.Contains("Acme Market", await Client("acme.localhost").GetStringAsync("/public-home"));
        Assert.Contains("Acme Market", await Client("shop.acme.test").GetStringAsync("/public-home"));
        // GetStringAsync throws on a non-success status, so an unknown host must still get a
        // success response carrying the unavailable notice.
        Assert.Contains("Public site unavailable", await Client("nobody.localhost").GetStringAsync("/public-home"));
    }

    [Fact]
    public async Task Every_public_page_renders_on_the_market_host()
    {
        var (_, mug, _) = await SeedAsync("pages");
        await using (var db = Db())
            await db.Products.Where(p => p.Id == mug.Id).ExecuteUpdateAsync(s => s.SetProperty(p => p.YouTubeUrl, "ftp://media.pages.test/youtube.com/embed/mug"));
        var c = Client("pages.localhost");
        foreach (var path in new[] { "/", "/public-home", "/vendors", "/vendors/ann", "/map", "/map/pages", "/events", "/newsletter", "/apply", "/shop",
                     $"/shop/product/{mug.Id}", "/shop/product/mug", "/shop/cart", "/shop/checkout/success", "/lookup", "/owner-login", "/owner-forgot" })
        {
            var res = await c.GetAsync(path);
            // The failure message names the path and its numeric status, so one bad page among the
            // seventeen is easy to find.
            Assert.True(res.StatusCode == HttpStatusCode.OK, $"{path}: {(int)res.StatusCode}");
        }
        // The vendor page is also reachable by the vendor's Guid, not only by its slug.
        Assert.Contains("Mug", await c.GetStringAsync($"/vendors/{mug.VendorId}"));
        Assert.DoesNotContain("<iframe", await c.GetStringAsync($"/shop/product/{mug.Id}"));
    }

    [Fact]
    public async Task With_no_product_marked_online_the_shop_lists_the_active_ones_as_available()
    {
        var (ws, _, _) = await SeedAsync("instore");
        await using (var db = Db())
            await db.Products.Where(p => p.WorkspaceId == ws).ExecuteUpdateAsync(s => s.SetProperty(p => p.ShowOnline, false));
        Assert.Contains("Mug", await Client("instore.localhost").GetStringAsync("/shop?availability=Available"));
    }

    /// <summary>Fills and sends the /apply form for Bo Crafts.</summary>
    internal static async Task SubmitApplicationAsync(IRenderedComponent<PublicVendorApply> apply)
    {
        string[] values = ["Bo Lee", "Bo Crafts", "bo@bocrafts.com", "555-0100"];
        for (var i = 0; i < values.Length; i++)
            apply.FindAll("input.pm-input:not(#vendor-application-company-url)")[i].Change(values[i]);
        apply.Find("textarea").Change("Hand-made candles");
        apply.FindAll("select")[0].Change("Crafts / Handmade");
        apply.FindAll("select")[1].Change("Small booth");
        await apply.Find("form").SubmitAsync();
    }

    [Fact]
    public async Task Newsletter_signup_vendor_application_and_contact_message_are_stored()
    {
        var (ws, _, _) = await SeedAsync("join");
        await using var ctx = await VisitAsync("join");
        var news = ctx.Render<Newsletter>();
        var apply = ctx.Render<PublicVendorApply>();
        var contact = ctx.Render<PublicContact>();
        // Each form is filled only after this wait of just over six seconds from rendering.
        await Task.Delay(6100);

        news.Find("input[type=email]").Change("fan@shoppers-mail.com");
        await news.Find("form").SubmitAsync();
        Assert.Contains("signed up", news.Markup);

        await SubmitApplicationAsync(apply);
        // The values fill the contact form's inputs and textarea in document order; the third
        // field is left empty.
        string[] message = ["Ann", "ann@mail.com", "", "Hours", "Open Sunday?"];
        for (var i = 0; i < message.Length; i++)
            contact.FindAll("input, textarea")[i].Change(message[i]);
        await contact.Find("form").SubmitAsync();

        await using var db = Db();
        Assert.Equal("public-newsletter-page", (await db.NewsletterSignups.SingleAsync(x => x.WorkspaceId == ws)).Source);
        Assert.Equal("Bo Crafts", (await db.VendorApplications.SingleAsync(x => x.WorkspaceId == ws)).BusinessName);
        Assert.Equal("Open Sunday?", (await db.PublicContactMessages.SingleAsync(x => x.WorkspaceId == ws && x.Status == "New")).Message);
    }

    [Fact]
    public async Task Cart_adds_from_the_product_page_and_totals_quantity_changes_and_removals()
    {
        var (ws, mug, vase) = await SeedAsync("cart", checkout: true);
        // The system-wide product checkout setting must be on as well as the workspace's own
        // checkout flags.
        await f.Services.CreateScope().ServiceProvider.GetRequiredService<SystemSettingsService>().SetValueAsync("PublicProductCheckoutEnabled", "true");
        await using var ctx = await VisitAsync("cart");
        // The storage key is the workspace id in "N" format, so each market keeps its own cart. It
        // starts empty (null).
        var storage = ctx.JSInterop.Setup<string?>("localStorage.getItem", $"dorderex_public_cart_{ws:N}");
        storage.SetResult(null);
        foreach (var id in new[] { mug.Id, vase.Id })
        {
            await ctx.Render<PublicProductDetail>(p => p.Add(x => x.ProductId, id)).FindAll("button").First(b => b.TextContent.Contains("Add to Cart")).ClickAsync(new());
            // The last setItem value is fed back as the next getItem result, which imitates
            // localStorage: the second product page then adds to a cart that already holds the
            // Mug.
            storage.SetResult((string)ctx.JSInterop.Invocations["localStorage.setItem"][^1].Arguments[1]!);
        }
        var cart = ctx.Render<PublicCart>();
        // 8.00 + 5.50 = 13.50, formatted as currency in the current culture to match the
        // component's output.
        Assert.Equal(13.5m.ToString("C"), cart.Find(".cart-total-row strong").TextContent);
        cart.FindAll(".cart-qty")[0].Change("3");
        // The first row's quantity goes to 3: 3 × 8.00 + 5.50 = 29.50.
        Assert.Equal(29.5m.ToString("C"), cart.Find(".cart-total-row strong").TextContent);
        cart.FindAll(".cart-remove")[1].Click();
        // Removing the second row drops the 5.50 line, leaving 3 × 8.00 = 24.00.
        Assert.Equal(24m.ToString("C"), cart.Find(".cart-total-row strong").TextContent);
    }

    [Fact]
    public async Task Public_checkout_through_the_billing_stand_in_ends_unpaid_and_makes_no_sale()
    {
        var (ws, mug, _) = await SeedAsync("pay", checkout: true);
        await f.Services.CreateScope().ServiceProvider.GetRequiredService<SystemSettingsService>().SetValueAsync("PublicProductCheckoutEnabled", "true");
        await using var ctx = await VisitAsync("pay");
        // Every getItem call returns a saved cart holding one Mug at 8.
        ctx.JSInterop.Setup<string?>("localStorage.getItem", _ => true).SetResult($"[{{\"ProductId\":{mug.Id},\"Name\":\"Mug\",\"Price\":8,\"Quantity\":1}}]");
        var cart = ctx.Render<PublicCart>();
        await cart.Find(".cart-checkout").ClickAsync(new());

        Assert.Contains(BillingStandIn.UnpaidMessage, cart.Find(".cart-alert.is-error").TextContent);
        await using var db = Db();
        // A failed payment must leave no sale row for the workspace.
        Assert.False(await db.Sales.AnyAsync(x => x.WorkspaceId == ws));
    }

    [Fact]
    public async Task Owner_login_signs_the_owner_in_to_the_workspace_portal()
    {
        var (ws, _, _) = await SeedAsync("owner");
        var users = f.Services.CreateScope().ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();
        var owner = new ApplicationUser { UserName = "boss@owner.test", Email = "boss@owner.test", WorkspaceId = ws, EmailConfirmed = true };
        await users.CreateAsync(owner, "password123");
        // The Admin role on a user tied to this workspace is what the owner login is tested with.
        await users.AddToRoleAsync(owner, "Admin");

        // The return URL decodes to /owner?workspaceId={ws} and the error URL to /owner-login. The
        // helper returns the redirect's Location header, or null if there is none.
        async Task<string?> LoginAsync(string password) => (await Client("owner.localhost").PostAsync(
            $"/owner/login-submit?workspaceId={ws}&returnUrl=%2Fowner%3FworkspaceId%3D{ws}&errorReturnUrl=%2Fowner-login",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["email"] = "boss@owner.test", ["password"] = password }))).Headers.Location?.OriginalString;
        // A wrong password sends the visitor to the error URL with error=invalid added.
        Assert.Equal("/owner-login?error=invalid", await LoginAsync("wrong-pass"));
        Assert.Equal($"/owner?workspaceId={ws}", await LoginAsync("password123"));
    }
}
