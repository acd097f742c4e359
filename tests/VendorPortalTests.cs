/*
 * Checks the vendor portal on a freshly provisioned market with two vendors, each holding one
 * booth, one product and one sale. A vendor gets a login by accepting an invite over HTTP, and the
 * returned client keeps the sign-in cookie for page requests. Interactive pages are then rendered
 * with bunit as that signed-in user. xUnit builds a new instance per test, so each test gets its
 * own app through the _app field and disposes it afterwards. Several tests change assignments or
 * the plan before signing in, so that the page reads the changed state when it loads.
 */
using AngleSharp.Dom;
using Bunit;
using Dorderex.App.Services;
using Dorderex.Core.Services;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.Data.Services;
using Dorderex.UI.Pages.Vendor.Pages;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Dorderex.Tests;

/// <summary>
/// Vendor portal, a Web job (vendors are invited and paid from the Web edition's vendor pages), on the Web start
/// for a market on the growth trial its signup starts.
/// </summary>
public sealed class VendorPortalTests : IDisposable
{
    private const string Password = "Vendor-pass1";
    private readonly WebAppFactory _app = new();

    public void Dispose() => _app.Dispose();

    /// <summary>
    /// Every call resolves from a new scope, so services that hold per-scope state are not shared
    /// between calls.
    /// </summary>
    private T Get<T>() where T : notnull => _app.Services.CreateScope().ServiceProvider.GetRequiredService<T>();
    private AppDbContext Db() => Get<IDbContextFactory<AppDbContext>>().CreateDbContext();

    /// <summary>Vendors Ann (booth A1, "Ann Mug" ANN1) and Bob (booth B1, "Bob Vase" BOB1), each with one sale.</summary>
    private async Task<(Guid Ws, Vendor Ann, Vendor Bob)> SeedAsync()
    {
        // Creates the market on the growth plan and starts its trial. Vendor POS stays locked
        // until the marketplace plan is applied.
        var ws = await Get<WorkspaceProvisioningService>().CreateWorkspaceShellAsync("Market", "growth");
        await Get<IBillingGate>().EnsureTrialStartedAsync(ws);
        await using var db = Db();
        Vendor V(string name) => new() { WorkspaceId = ws, DisplayName = name, Email = $"{name.ToLower()}@vendors.test", CommissionPercent = 10m, IsActive = true };
        var (ann, bob) = (V("Ann"), V("Bob"));
        // EnableVendorPos is set here, so any POS lock seen in these tests comes from the plan.
        db.AddRange(ann, bob, new AppSetting { WorkspaceId = ws, EnableVendorPos = true, UpdatedUtc = DateTime.UtcNow });
        // Saved first so the loop below can use the vendors' saved keys through v.Id.
        await db.SaveChangesAsync();
        foreach (var (v, code, name) in new[] { (ann, "A1", "Ann Mug"), (bob, "B1", "Bob Vase") })
        {
            var loc = new Location { WorkspaceId = ws, LocationCode = code, IsActive = true };
            // The barcode is the upper-cased vendor name plus 1, giving ANN1 and BOB1.
            var p = new Product { WorkspaceId = ws, Name = name, Barcode = $"{v.DisplayName.ToUpper()}1", Price = 8m, IsActive = true, VendorId = v.Id, Location = loc };
            db.AddRange(new VendorLocationAssignment { WorkspaceId = ws, VendorId = v.Id, Location = loc, IsPrimary = true, StartUtc = DateTime.UtcNow.AddDays(-1) }, p,
                new Sale { WorkspaceId = ws, SaleNumber = $"S-{code}", SaleUtc = DateTime.UtcNow, PaymentMethod = "Cash", PaymentStatus = "Paid", Total = 8m,
                    Items = { new SaleItem { WorkspaceId = ws, Product = p, VendorId = v.Id, NameSnapshot = $"{name} sold", Quantity = 1, UnitPrice = 8m, LineTotal = 8m, CommissionAmountSnapshot = 0.8m } } });
        }
        await db.SaveChangesAsync();
        return (ws, ann, bob);
    }

    /// <summary>Posts the invite form for the vendor; the client keeps the sign-in cookie.</summary>
    private async Task<(HttpClient Client, HttpResponseMessage Res, VendorInvite Invite)> AcceptInviteAsync(Vendor v)
    {
        // The invite goes to the vendor's own email, and its token is what the accept form posts.
        var invite = await Get<IVendorInviteService>().CreateInviteAsync(v, v.Email);
        // Redirects are off so the caller can read the accept response's Location header.
        var client = _app.CreateClient(new() { AllowAutoRedirect = false });
        var res = await client.PostAsync("/vendor/accept-invite-submit", new FormUrlEncodedContent(new Dictionary<string, string>
            { ["token"] = invite.Token, ["password"] = Password, ["confirmPassword"] = Password }));
        return (client, res, invite);
    }

    [Fact]
    public async Task An_accepted_invite_creates_the_vendors_login()
    {
        var (ws, ann, _) = await SeedAsync();

        var (_, res, invite) = await AcceptInviteAsync(ann);
        // A separate client with no cookie signs in with the new password, to show the login works
        // on its own.
        var login = await _app.CreateClient(new() { AllowAutoRedirect = false }).PostAsync("/vendor/login-submit?returnUrl=/vendor",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["email"] = ann.Email!, ["password"] = Password }));

        Assert.Equal("/vendor", res.Headers.Location?.OriginalString);
        var users = Get<UserManager<ApplicationUser>>();
        var user = await users.FindByEmailAsync(ann.Email!);
        // The new user must belong to the seeded workspace and hold the Vendor role.
        Assert.True(user!.WorkspaceId == ws && await users.IsInRoleAsync(user, "Vendor"));
        await using var db = Db();
        // Accepting the invite links the vendor record to the new user and stamps the invite as
        // accepted.
        Assert.Equal(user.Id, (await db.Vendors.SingleAsync(v => v.Id == ann.Id)).UserId);
        Assert.NotNull((await db.VendorInvites.SingleAsync(i => i.Id == invite.Id)).AcceptedUtc);
        Assert.Equal("/vendor", login.Headers.Location?.OriginalString);
    }

    [Fact]
    public async Task A_vendor_sees_only_its_own_products_and_sales()
    {
        var (_, ann, _) = await SeedAsync();
        var (client, _, _) = await AcceptInviteAsync(ann);

        var products = await client.GetStringAsync("/vendor/products");
        var sales = await client.GetStringAsync("/vendor/sales");

        Assert.Contains("Ann Mug", products);
        // Bob's product and sale sit in the same workspace, so their absence shows that filtering
        // is by vendor, not only by workspace.
        Assert.DoesNotContain("Bob Vase", products);
        Assert.Contains("Ann Mug sold", sales);
        Assert.DoesNotContain("Bob Vase sold", sales);
    }

    /// <summary>A bunit context at the url, signed in as the vendor's login from its accepted invite.</summary>
    private async Task<BunitContext> SignedInAsync(Vendor v, string url)
    {
        // The invite is accepted first so that a user with this email exists to be found.
        await AcceptInviteAsync(v);
        var user = await Get<UserManager<ApplicationUser>>().FindByEmailAsync(v.Email!);
        return SlipTests.As(_app.Services.CreateScope().ServiceProvider, user!, "Vendor", url, out _);
    }

    [Fact]
    public async Task A_product_added_in_the_vendor_editor_is_taxable()
    {
        var (ws, ann, _) = await SeedAsync();
        await using var ctx = await SignedInAsync(ann, "/vendor/products");
        var cut = ctx.Render<VendorProducts>();
        // The product list loads asynchronously, so the test retries until Ann's product appears
        // before using the editor.
        cut.WaitForAssertion(() => Assert.Contains("Ann Mug", cut.Markup));
        await cut.FindAll("button").First(b => b.TextContent.Trim() == "Add Product").ClickAsync(new());
        // Finds a field by its label's text and takes the element right after that label.
        IElement Field(string label) => cut.FindAll("div.st-label").First(d => d.TextContent.StartsWith(label)).NextElementSibling!;
        Field("Product name").Change("Cup");
        Field("Price").Change("4");
        await using var db = Db();
        // The location field takes the Guid of booth A1 as its value.
        Field("Location").Change((await db.Locations.SingleAsync(l => l.WorkspaceId == ws && l.LocationCode == "A1")).Id.ToString());
        await cut.FindAll("button").First(b => b.TextContent.Trim() == "Save Product").ClickAsync(new());

        // Taxable was never set in the editor, so the saved product must default to taxable.
        Assert.True((await db.Products.SingleAsync(p => p.WorkspaceId == ws && p.Name == "Cup")).Taxable);
    }

    [Fact]
    public async Task Vendor_lookup_quick_add_saves_an_untaxed_product()
    {
        var (ws, ann, _) = await SeedAsync();
        await using var ctx = await SignedInAsync(ann, "/vendor/lookup");
        var cut = ctx.Render<VendorLookup>();
        cut.WaitForAssertion(() => cut.Find("input[placeholder='e.g., Blue Vase']").Change("Tray"));
        // Picks the select that has an option with value "false" and chooses it, so the
        // quick-added product is saved untaxed.
        cut.FindAll("select").First(x => x.QuerySelector("option[value=false]") != null).Change("false");
        await cut.FindAll("button").First(b => b.TextContent.Trim() == "Add Product").ClickAsync(new());

        await using var db = Db();
        Assert.False((await db.Products.SingleAsync(p => p.WorkspaceId == ws && p.Name == "Tray")).Taxable);
    }

    [Fact]
    public async Task The_dashboard_does_not_count_an_ended_location_assignment()
    {
        var (_, ann, _) = await SeedAsync();
        await using (var db = Db())
            await db.VendorLocationAssignments.Where(a => a.VendorId == ann.Id).ExecuteUpdateAsync(s => s.SetProperty(a => a.EndUtc, DateTime.UtcNow.AddHours(-1)));
        var (client, _, _) = await AcceptInviteAsync(ann);

        Assert.Contains("No assigned location yet.", await client.GetStringAsync("/vendor"));
    }

    /// <summary>Gives Ann a second booth, A2, whose assignment ended an hour ago.</summary>
    private async Task<Location> EndedBoothAsync(Guid ws, Vendor ann)
    {
        await using var db = Db();
        var a2 = new Location { WorkspaceId = ws, LocationCode = "A2", IsActive = true, ShowOnMap = true };
        // A2 started nine days ago and ended an hour ago, and it is not primary.
        // Current-assignment views should leave it out.
        db.Add(new VendorLocationAssignment { WorkspaceId = ws, VendorId = ann.Id, Location = a2, StartUtc = DateTime.UtcNow.AddDays(-9), EndUtc = DateTime.UtcNow.AddHours(-1) });
        await db.SaveChangesAsync();
        return a2;
    }

    [Fact]
    public async Task A_booth_whose_assignment_ended_is_requestable_on_the_vendor_locations_page_and_the_request_is_confirmed()
    {
        var (ws, ann, _) = await SeedAsync();
        var a2 = await EndedBoothAsync(ws, ann);
        await using (var db = Db())
            await db.Locations.Where(l => l.WorkspaceId == ws && l.LocationCode == "A1").ExecuteUpdateAsync(s => s.SetProperty(l => l.WidthFeet, 10m).SetProperty(l => l.DepthFeet, 8m));
        await using var ctx = await SignedInAsync(ann, "/vendor/locations");
        var cut = ctx.Render<VendorLocations>();
        cut.WaitForAssertion(() => Assert.Contains("1 assigned", cut.Markup));
        // A2 is no longer held by anyone, so it is the one available space.
        Assert.Contains("1 available", cut.Markup);
        Assert.Equal("80", cut.FindAll(".vp-stat-card").Single(c => c.TextContent.Contains("Total Assigned Sq Ft")).QuerySelector(".vp-stat-value")!.TextContent);

        // Selects A2 by raising the map board's selection callback on the renderer's dispatcher,
        // as a click on the map would.
        await cut.InvokeAsync(() => cut.FindComponent<Dorderex.UI.Components.Shared.LocationMapBoard>().Instance.SelectedLocationIdChanged.InvokeAsync(a2.Id));
        // Only enabled request inputs are counted, so index 0 is the contact name and index 1 is
        // the email.
        cut.FindAll("input.vp-request-input:not([disabled])")[0].Change("Ann Lee");
        cut.FindAll("input.vp-request-input:not([disabled])")[1].Change("ann@vendors.test");
        await cut.Find("form").SubmitAsync();

        cut.WaitForAssertion(() => Assert.Contains("Your inquiry for space A2 was sent to the owner.", cut.Markup));
    }

    [Fact]
    public async Task Vendor_pos_offers_no_ended_booth_and_a_refused_add_to_inventory_says_why()
    {
        var (ws, ann, _) = await SeedAsync();
        await EndedBoothAsync(ws, ann);
        // Applying the marketplace plan unlocks Vendor POS, which the trial alone does not (see
        // the last locked-POS test).
        await Get<IBillingGate>().ApplyPlanSelectionAsync(ws, "marketplace");
        await using var ctx = await SignedInAsync(ann, "/vendor/pos");
        var pos = ctx.Render<VendorPos>();
        // Waits until the barcode box is enabled, which shows the POS has finished loading.
        pos.WaitForAssertion(() => Assert.False(pos.Find("#barcodeInput").HasAttribute("disabled")));
        pos.Find("#barcodeInput").Input("NEW1");
        // NEW1 matches no product, so entering it offers to add the item to inventory.
        await pos.Find("#barcodeInput").KeyDownAsync(Key.Enter);
        await pos.WaitForElement("button:contains('Add to Inventory')").ClickAsync(new());
        // Only the placeholder and A1 are offered; the ended A2 must not be listed.
        Assert.Equal(["Select location", "A1"], pos.FindAll("select").First(s => s.InnerHtml.Contains("Select location")).QuerySelectorAll("option").Select(o => o.TextContent));

        // "17" has two digits, which should be refused with the three-digit rule message.
        pos.Find("input[placeholder='e.g., 017']").Change("17");
        await pos.FindAll("button").First(b => b.TextContent.Contains("Save & Add")).ClickAsync(new());

        Assert.Contains("Vendor item number must be 3 digits.", pos.Find("[aria-label='Add Product']").TextContent);
    }

    [Fact]
    public async Task Vendor_pos_stays_locked_on_the_trial_until_the_marketplace_plan()
    {
        var (_, ann, _) = await SeedAsync();
        var (client, _, _) = await AcceptInviteAsync(ann);

        Assert.Contains("Vendor POS is available on the Marketplace plan.", await client.GetStringAsync("/vendor/pos"));
    }

    [Fact]
    public async Task The_vendors_payout_list_shows_the_owners_statement()
    {
        var (ws, ann, _) = await SeedAsync();
        // Three drafts for the same vendor and period are generated at the same time, each on its
        // own scope from Get. Their statement numbers must still differ.
        var ids = await Task.WhenAll(Enumerable.Range(0, 3).Select(_ => Task.Run(() => Get<VendorPayoutStatementService>().GenerateDraftAsync(ws, ann.Id, DateTime.UtcNow.AddDays(-7), DateTime.UtcNow, "owner"))));
        var (client, _, _) = await AcceptInviteAsync(ann);

        var html = await client.GetStringAsync("/vendor/payouts");

        await using var db = Db();
        var numbers = await db.VendorPayoutStatements.Where(s => ids.Contains(s.Id)).Select(s => s.StatementNumber).ToListAsync();
        // Distinct() over the three numbers must leave three values, so no two concurrent drafts
        // share a number.
        Assert.Equal(3, numbers.Distinct().Count());
        Assert.All(numbers, n => Assert.Contains(n, html));
    }
}
