using System.Reflection;
using System.Security.Claims;
using Bunit;
using Bunit.TestDoubles;
using Dorderex.App.Services;
using Dorderex.Core.AppMode;
using Dorderex.Core.Services;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Components.Shared;
using Dorderex.UI.Layout.Vendor;
using Dorderex.UI.Pages.Owner.Pages;
using Dorderex.UI.Pages.Public.Vendor;
using Dorderex.UI.Pages.Vendor.Pages;
using Dorderex.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Dorderex.Tests;

/// <summary>
/// Slips seen when the jobs were run (#21), on the Web start with a workspace in its trial; pages run in
/// bunit on the start's services as the signed-in owner or vendor.
/// </summary>
public sealed class SlipTests : IClassFixture<WebAppFactory>, IAsyncLifetime
{
    private readonly WebApplicationFactory<Dorderex.Web.App> _app;
    private IServiceScope _scope = default!;
    private Guid _ws;
    /// <summary>
    /// Set by each As call; the teardown test flips this sign-in to pending and back while the
    /// layout is loading.
    /// </summary>
    private BunitAuthorizationContext _auth = default!;

    // Mail goes to a closed port: the apply page's confirmation fails and is only reported.
    public SlipTests(WebAppFactory f) => _app = f.WithWebHostBuilder(b => b.UseSetting("Smtp:Port", "1"));

    public async Task InitializeAsync()
    {
        // One scope per test. The services, the user manager and the pages' fallback provider all
        // resolve from it.
        _scope = _app.Services.CreateScope();
        // A new workspace per test keeps rows apart in the shared factory. Every query and user
        // name below is keyed on it.
        _ws = await Get<WorkspaceProvisioningService>().CreateWorkspaceShellAsync("Market", "growth");
        await Get<IBillingGate>().EnsureTrialStartedAsync(_ws);
        await using var db = Db();
        // Set straight in the database so the pages under test see a workspace whose setup is
        // finished.
        await db.Workspaces.Where(w => w.Id == _ws).ExecuteUpdateAsync(s => s.SetProperty(w => w.IsSetupComplete, true));
    }

    public Task DisposeAsync()
    {
        _scope.Dispose();
        return Task.CompletedTask;
    }

    private T Get<T>() where T : notnull => _scope.ServiceProvider.GetRequiredService<T>();
    /// <summary>
    /// A fresh context on each call, disposed by the caller, so reads see committed rows rather
    /// than tracked copies.
    /// </summary>
    private AppDbContext Db() => Get<IDbContextFactory<AppDbContext>>().CreateDbContext();

    private async Task<ApplicationUser> UserAsync(string name, string role)
    {
        // The user name doubles as the email. Callers put the workspace id in it so it stays
        // unique across tests.
        var user = new ApplicationUser { UserName = name, Email = name, WorkspaceId = _ws };
        // Creation must succeed for the rest to mean anything. The role call's result is not
        // checked.
        Assert.True((await Get<UserManager<ApplicationUser>>().CreateAsync(user, "password123")).Succeeded);
        await Get<UserManager<ApplicationUser>>().AddToRoleAsync(user, role);
        return user;
    }

    /// <summary>A bunit context signed in as the user, at the url; services that read the user take the test's sign-in.</summary>
    internal static BunitContext As(IServiceProvider app, ApplicationUser user, string role, string url, out BunitAuthorizationContext auth)
    {
        var ctx = new BunitContext();
        // Loose mode answers unplanned JS calls with defaults instead of failing the render.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        auth = ctx.AddAuthorization();
        auth.SetAuthorized(user.UserName!);
        auth.SetRoles(role);
        // The NameIdentifier claim carries the Identity user id, which is what the activity log is
        // expected to record as the actor.
        auth.SetClaims(new Claim(ClaimTypes.NameIdentifier, user.Id));
        // Built by hand so it reads the test's sign-in from bunit's provider while the database,
        // mode and services come from the app.
        ctx.Services.AddScoped(sp => new SetupStatusService(sp.GetRequiredService<AuthenticationStateProvider>(),
            app.GetRequiredService<IDbContextFactory<AppDbContext>>(), app.GetRequiredService<IAppMode>(), app));
        ctx.Services.AddScoped(sp => new VendorPortalContextService(app.GetRequiredService<IDbContextFactory<AppDbContext>>(),
            sp.GetRequiredService<AuthenticationStateProvider>(), sp.GetRequiredService<NavigationManager>()));
        // Anything not registered in bunit resolves from the app's provider.
        ctx.Services.AddFallbackServiceProvider(app);
        // Navigating before render lets the page read its path and query, such as tab=csv or
        // workspaceId, on first load.
        ctx.Services.GetRequiredService<NavigationManager>().NavigateTo(url);
        return ctx;
    }

    private BunitContext As(ApplicationUser user, string role, string url) => As(_scope.ServiceProvider, user, role, url, out _auth);

    /// <summary>
    /// Matches the trimmed button text exactly. First throws when no button has that text.
    /// </summary>
    private static Task Click<T>(IRenderedComponent<T> cut, string text) where T : IComponent
        => cut.FindAll("button").First(b => b.TextContent.Trim() == text).ClickAsync(new());

    /// <summary>Vendor Ann, with a login, assigned to booth A1.</summary>
    private async Task<(ApplicationUser User, Location A1)> VendorAsync()
    {
        var user = await UserAsync($"ann-{_ws:N}@vendors.test", "Vendor");
        await using var db = Db();
        var a1 = new Location { WorkspaceId = _ws, LocationCode = "A1", Type = "Booth", IsActive = true };
        var ann = new Vendor { WorkspaceId = _ws, DisplayName = "Ann", Email = user.Email, UserId = user.Id, IsActive = true };
        // Saving the assignment also adds the vendor and booth through its navigations. StartUtc
        // is a day back so it has begun by now.
        db.AddRange(new VendorLocationAssignment { WorkspaceId = _ws, Vendor = ann, Location = a1, IsPrimary = true, StartUtc = DateTime.UtcNow.AddDays(-1) });
        await db.SaveChangesAsync();
        return (user, a1);
    }

    [Fact]
    public async Task A_product_save_and_a_pos_sale_name_the_signed_in_user_and_the_sale_lowers_both_stock_counts()
    {
        var owner = await UserAsync($"owner-{_ws:N}@shop.test", "Admin");
        await using var ctx = As(owner, "Admin", "/owner/products");
        var products = ctx.Render<Products>();
        // The pager text shows the list has loaded before the add form is opened.
        products.WaitForAssertion(() => Assert.Contains("Page 1 of 1", products.Markup));
        await Click(products, "Add product");
        products.Find("#editName").Change("Lamp");
        // A barcode is given explicitly so the POS scan below can find the product by it.
        products.Find("input[placeholder='Blank = internal barcode']").Change("LAMP1");
        products.Find("#editPrice").Change("20");
        products.Find("#editOnHand").Change("5");
        await Click(products, "Save");
        products.WaitForAssertion(() => Assert.Contains("LAMP1", products.Find("tbody").TextContent));

        ctx.Services.GetRequiredService<NavigationManager>().NavigateTo("/owner/pos");
        var pos = ctx.Render<Pos>();
        // The scan box is disabled until the POS is ready.
        pos.WaitForAssertion(() => Assert.False(pos.Find("#barcodeInput").HasAttribute("disabled")));
        pos.Find("#barcodeInput").Input("LAMP1");
        await pos.Find("#barcodeInput").KeyDownAsync(Key.Enter);
        pos.WaitForAssertion(() => Assert.Equal("Lamp", pos.Find(".pos-line-name").TextContent));
        // The payment select is picked out by its placeholder option.
        pos.FindAll("select").First(s => s.InnerHtml.Contains("Select payment type")).Change("Cash");
        await pos.Find(".pos-complete-btn").ClickAsync(new());

        await using var db = Db();
        var lamp = await db.Products.SingleAsync(p => p.WorkspaceId == _ws);
        // Stock starts at 5. One lamp sold leaves 4 in both counts.
        Assert.Equal((4, 4), (lamp.OnHand, lamp.QuantityOnHand));
        var logs = await db.ActivityLogs.Where(a => a.WorkspaceId == _ws).OrderBy(a => a.Id).ToListAsync();
        // Ordered by id: the product save is logged first, then the sale.
        Assert.Equal(["Product", "Sale"], logs.Select(a => a.EntityType));
        Assert.All(logs, a => Assert.Equal((owner.Id, owner.UserName), (a.ActorUserId, a.ActorName)));
    }

    [Fact]
    public async Task A_vendor_csv_import_into_a_location_numbers_each_new_row()
    {
        var (vendor, a1) = await VendorAsync();
        await using var ctx = As(vendor, "Vendor", "/vendor/products?tab=csv");
        var cut = ctx.Render<VendorProducts>();
        cut.WaitForAssertion(() => cut.FindComponent<InputFile>());
        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText(
            "Name,Barcode,Price,Category,Subcategory,OnHand,IsActive\nBowl,,12.50,Home,,4,true\nCup,,6,Home,,3,true\nVase,,15,Home,,2,true\n", "new.csv"));
        // Wait for booth A1 to appear as a choice before picking it.
        cut.WaitForAssertion(() => cut.Find("select.st-select option[value='" + a1.Id + "']"));
        // The location select is the one offering "No location".
        cut.FindAll("select.st-select").First(s => s.InnerHtml.Contains("No location")).Change(a1.Id.ToString());
        await Click(cut, "Import Products");

        cut.WaitForAssertion(() => Assert.Contains("Imported 3 products. Skipped 0 duplicates.", cut.Markup));
        await using var db = Db();
        // Lookup codes are numbered within the location, one per new row. Zero padding keeps the
        // string order the same as the numeric order.
        Assert.Equal(["A1-001", "A1-002", "A1-003"], await db.Products.Where(p => p.WorkspaceId == _ws).OrderBy(p => p.LookupCode).Select(p => p.LookupCode).ToListAsync());
    }

    [Fact]
    public async Task The_vendor_layout_torn_down_while_loading_for_a_navigation_leaves_the_connection_up()
    {
        var (vendor, _) = await VendorAsync();
        await using var ctx = As(vendor, "Vendor", $"/vendor/receipts?workspaceId={_ws}");
        ctx.Render<VendorLayout>(p => p.Add(x => x.Body, b => b.AddContent(0, "receipts")));
        // Holds the first exception the dispatcher reports.
        var unhandled = new TaskCompletionSource<object>();
        // The dispatcher's unhandled-exception event is the one a circuit ends on.
        typeof(Dispatcher).GetEvent("UnhandledException", BindingFlags.Instance | BindingFlags.NonPublic)!.AddMethod!
            .Invoke(ctx.Renderer.Dispatcher, [new UnhandledExceptionEventHandler((_, e) => unhandled.TrySetResult(e.ExceptionObject))]);
        // Sign-in becomes pending, so the layout's next reload blocks on it.
        _auth.SetAuthorizing();

        // The layout's reload for the navigation waits on the sign-in while the layout is torn down, then carries on.
        ctx.Services.GetRequiredService<NavigationManager>().NavigateTo($"/vendor/receipt/1?workspaceId={_ws}");
        // The layout is torn down while its reload is still waiting.
        await ctx.DisposeComponentsAsync();
        // Releases the waiting reload, which then runs against a torn-down layout.
        _auth.SetAuthorized(vendor.UserName!);

        // Passes only if no unhandled exception arrives within two seconds.
        Assert.NotSame(unhandled.Task, await Task.WhenAny(unhandled.Task, Task.Delay(2000)));
    }

    [Fact]
    public async Task The_maps_waitlist_link_makes_a_waitlist_request_while_a_booth_is_free_and_a_booth_request_is_confirmed()
    {
        await using (var db = Db())
        {
            db.AddRange(new WorkspacePublicSettings { WorkspaceId = _ws, DorderexSubdomainSlug = $"m{_ws:N}", PublicName = "Market", PublicSiteMode = "VendorMarket",
                    PublicMapEnabled = true, CreatedUtc = DateTime.UtcNow },
                new Location { WorkspaceId = _ws, LocationCode = "B1", Type = "Booth", LayoutStatus = "available", IsActive = true, ShowOnMap = true });
            // The workspace slug and the subdomain slug are the same per-test value, so the host
            // below resolves to this workspace.
            await db.Workspaces.Where(w => w.Id == _ws).ExecuteUpdateAsync(s => s.SetProperty(w => w.PublicSlug, $"m{_ws:N}"));
            await db.SaveChangesAsync();
        }
        // Guards the setup: the host must resolve before the public pages can be tested.
        Assert.NotNull(await Get<PublicWorkspaceResolver>().ResolveAsync($"m{_ws:N}.localhost"));
        // No sign-in here: the public pages are visited anonymously.
        await using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddFallbackServiceProvider(_scope.ServiceProvider);
        ctx.Services.GetRequiredService<NavigationManager>().NavigateTo("/apply?waitlist=1");
        var apply = ctx.Render<PublicVendorApply>();
        await Task.Delay(6100);

        // The confirmation mail fails against the closed port, but the request is still saved.
        await PublicSiteTests.SubmitApplicationAsync(apply);

        await using var check = Db();
        // With waitlist=1, a waitlist request is saved even though booth B1 is free, and no
        // application is made.
        Assert.Equal("Bo Crafts", (await check.VendorWaitlistRequests.SingleAsync(x => x.WorkspaceId == _ws)).BusinessName);
        Assert.False(await check.VendorApplications.AnyAsync(x => x.WorkspaceId == _ws));

        ctx.Services.GetRequiredService<NavigationManager>().NavigateTo("/map");
        var map = ctx.Render<PublicMap>();
        map.WaitForAssertion(() => map.FindComponent<LocationMapBoard>());
        // Selects the booth through the board's callback, inside the renderer's dispatcher. B1 is
        // the only location in this workspace.
        await map.InvokeAsync(() => map.FindComponent<LocationMapBoard>().Instance.SelectedLocationIdChanged.InvokeAsync(check.Locations.Single(l => l.WorkspaceId == _ws).Id));
        // Only enabled inputs count: the first is the name, the second the email.
        map.FindAll("input.public-map-form-input:not([disabled])")[0].Change("Bo Lee");
        map.FindAll("input.public-map-form-input:not([disabled])")[1].Change("bo@bocrafts.com");
        await map.Find("form").SubmitAsync();
        map.WaitForAssertion(() => Assert.Contains("Your inquiry for booth", map.Markup));
    }
}
