/*
 * Tests the owner POS on the Local start. SeedAsync writes a workspace, its settings, two products
 * and an Admin user. Cart resolves a cart for that workspace, and SellAsync scans barcodes and
 * completes the sale, failing on any refusal. Some sales are instead driven through the rendered
 * POS page, and one receipt is fetched over HTTP. Results are read back through Db, on the scope
 * the constructor opens.
 */
using Bunit;
using Dorderex.App.Services;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Pages.Owner.Pages;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Dorderex.Tests;

/// <summary>
/// Owner POS on the Local start as it starts here (no licence activated): the cart service as the POS page drives it, and the pages it leads to.
/// </summary>
public sealed class PosTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own temporary data
    /// directory and database.
    /// </summary>
    private readonly LocalAppFactory _app = new();
    private readonly IServiceScope _scope;
    private AppDbContext Db => _scope.ServiceProvider.GetRequiredService<AppDbContext>();
    private static string Today => DateTime.UtcNow.ToString("yyyyMMdd");

    public PosTests() => _scope = _app.Services.CreateScope();

    public void Dispose()
    {
        _scope.Dispose();
        _app.Dispose();
    }

    /// <summary>A workspace with 10% tax, a taxable 10.00 item "A1" and an untaxed 5.00 item "B2".</summary>
    private async Task<(Guid Ws, string Email)> SeedAsync()
    {
        var ws = new Workspace { Id = Guid.NewGuid(), Name = "Shop", IsSetupComplete = true, CreatedUtc = DateTime.UtcNow };
        // The user name and email come from the workspace id, so the two SeedAsync calls in one
        // test make distinct users.
        var user = new ApplicationUser { UserName = $"{ws.Id:N}@test.local", Email = $"{ws.Id:N}@test.local", WorkspaceId = ws.Id };
        Db.AddRange(ws, new AppSetting { WorkspaceId = ws.Id, TaxRatePercent = 10m, ReceiptHeader = "Shop", UpdatedUtc = DateTime.UtcNow },
            new Product { WorkspaceId = ws.Id, Name = "Lamp", Barcode = "A1", Price = 10m, Taxable = true, OnHand = 3, IsActive = true },
            new Product { WorkspaceId = ws.Id, Name = "Book", Barcode = "B2", Price = 5m, Taxable = false, OnHand = 3, IsActive = true });
        await Db.SaveChangesAsync();
        var users = _scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();
        await users.CreateAsync(user, "password1");
        await users.AddToRoleAsync(user, "Admin");
        return (ws.Id, user.Email!);
    }

    private CartService Cart(Guid ws)
    {
        // Each cart comes from a new scope, apart from the one behind Db, and is pointed at the
        // workspace before use.
        var cart = _app.Services.CreateScope().ServiceProvider.GetRequiredService<CartService>();
        cart.SetWorkspace(ws);
        return cart;
    }

    private static async Task<long> SellAsync(CartService cart, params string[] codes)
    {
        foreach (var code in codes) Assert.True((await cart.AddByBarcodeAsync(code)).ok);
        var (ok, err, saleId) = await cart.CompleteSaleAsync();
        Assert.True(ok, err);
        return saleId!.Value;
    }

    [Fact]
    public async Task A_cash_sale_of_two_items_writes_the_sale_its_items_payment_and_number_with_tax_from_settings()
    {
        var (ws, _) = await SeedAsync();

        var id = await SellAsync(Cart(ws), "A1", "B2");

        var sale = await Db.Sales.Include(s => s.Items).Include(s => s.Payments).SingleAsync(s => s.Id == id);
        Assert.Equal($"{Today}-0001", sale.SaleNumber);
        // A1 costs 10.00 taxed and B2 costs 5.00 untaxed. That gives a subtotal of 15.00, tax of
        // 10% of 10.00 = 1.00, and a total of 16.00.
        Assert.Equal((15m, 1m, 16m), (sale.Subtotal, sale.TaxTotal, sale.Total));
        Assert.Equal(["Book", "Lamp"], sale.Items.Select(i => i.NameSnapshot).Order());
        // With no payment type chosen, the sale is paid in cash, as one payment of the full total.
        Assert.Equal((PaymentType.Cash, 16m), (sale.Payments.Single().PaymentType, sale.Payments.Single().Amount));
        // Selling A1 once takes its stock from 3 to 2. AsNoTracking reads the saved row instead of
        // the instance this context tracked when seeding, which still holds 3.
        Assert.Equal(2, (await Db.Products.AsNoTracking().FirstAsync(p => p.Barcode == "A1" && p.WorkspaceId == ws)).OnHand);
        Assert.Equal("Sale", (await Db.ActivityLogs.SingleAsync(a => a.WorkspaceId == ws)).EntityType);
    }

    [Fact]
    public async Task A_split_payment_that_does_not_cover_the_total_is_refused()
    {
        var (ws, _) = await SeedAsync();
        var cart = Cart(ws);
        await cart.AddByBarcodeAsync("A1");
        cart.PaymentType = PaymentType.Split;
        // The total is 11.00 (10.00 plus 10% tax), but the drafts cover only 10.00, so they fall
        // 1.00 short.
        cart.SetPaymentDrafts([new SalePaymentDraft(PaymentType.Cash, 5m), new SalePaymentDraft(PaymentType.Square, 5m)]);

        // The refusal comes as an exception rather than a false ok, and no sale row is written.
        await Assert.ThrowsAsync<InvalidOperationException>(cart.CompleteSaleAsync);
        Assert.False(await Db.Sales.AnyAsync(s => s.WorkspaceId == ws));
    }

    [Fact]
    public async Task A_discount_promotion_changes_the_total()
    {
        var (ws, _) = await SeedAsync();
        Db.DiscountPromotions.Add(new DiscountPromotion { WorkspaceId = ws, Name = "Spring", DiscountType = "percent", Value = 50m, IsActive = true });
        await Db.SaveChangesAsync();
        var cart = Cart(ws);
        await cart.AddByBarcodeAsync("A1");

        // The promotion is not applied by itself; its value of 50 is passed in as a percent. The
        // discount comes off before tax: 10.00 halves to 5.00, tax is 0.50, and the total is 5.50.
        cart.SetDiscountPercent((await Db.DiscountPromotions.SingleAsync(d => d.WorkspaceId == ws)).Value);

        Assert.Equal(new Dorderex.Core.POS.CartTotals(5m, 0.5m, 5.5m), await cart.ComputeTotalsAsync());
    }

    [Fact]
    public async Task An_untaxed_item_added_to_inventory_on_the_pos_page_and_a_fixed_saved_discount_ring_up_to_the_cent()
    {
        var (ws, email) = await SeedAsync();
        Db.DiscountPromotions.Add(new DiscountPromotion { WorkspaceId = ws, Name = "Five Off", DiscountType = "fixed", Value = 5m, IsActive = true });
        await Db.SaveChangesAsync();
        var user = await Db.Users.SingleAsync(u => u.Email == email);
        await using var ctx = SlipTests.As(_scope.ServiceProvider, user, "Admin", "/owner/pos", out _);
        var pos = ctx.Render<Pos>();
        pos.WaitForAssertion(() => Assert.False(pos.Find("#barcodeInput").HasAttribute("disabled")));
        // NEW1 matches no product, so pressing Enter brings up the not-found choices, and their
        // primary button opens the new-item form.
        pos.Find("#barcodeInput").Input("NEW1");
        await pos.Find("#barcodeInput").KeyDownAsync(Key.Enter);
        await pos.WaitForElement(".pos-not-found-primary").ClickAsync(new());
        pos.Find("input[placeholder='0.00']").Change("1494.50");
        pos.Find("input[placeholder='e.g., Misc Item']").Change("Desk");
        // The select that offers "No (no tax)" is the taxable choice, and false makes Desk
        // untaxed.
        pos.FindAll("select").Single(s => s.InnerHtml.Contains("No (no tax)")).Change("false");
        await pos.FindAll("button").First(b => b.TextContent.Contains("Save & Add")).ClickAsync(new());
        pos.WaitForAssertion(() => Assert.Equal("Desk", pos.Find(".pos-line-name").TextContent), TimeSpan.FromSeconds(5));
        await pos.Find(".pos-inline-action").ClickAsync(new());
        await pos.FindAll("button").First(b => b.TextContent.Contains("Five Off")).ClickAsync(new());
        // Saving the window's echo of the saved discount takes off the same $5.00.
        await pos.FindAll("button").First(b => b.TextContent.Contains("Save Discount")).ClickAsync(new());

        // 1494.50 less the fixed 5.00 gives 1489.50, and the untaxed line leaves tax at 0.00.
        // Spaces and newlines are stripped so the grid's text compares as one run.
        Assert.Contains($"Subtotal{1489.50m:C}Tax{0m:C}", pos.Find(".pos-totals-grid").TextContent.Replace(" ", "").Replace("\n", ""));
    }

    [Fact]
    public async Task Sale_numbers_run_per_workspace_and_day()
    {
        var (ws1, _) = await SeedAsync();
        var (ws2, _) = await SeedAsync();
        // A counter for yesterday that already stands at 9 must not carry into today, so today's
        // numbers still start at 0001.
        Db.SaleNumberCounters.Add(new SaleNumberCounter { WorkspaceId = ws1, SaleDateUtc = DateTime.UtcNow.Date.AddDays(-1), NextSequence = 9 });
        await Db.SaveChangesAsync();

        // Two sales in ws1 get 0001 and 0002, then ws2 starts again at 0001.
        long[] ids = [await SellAsync(Cart(ws1), "A1"), await SellAsync(Cart(ws1), "A1"), await SellAsync(Cart(ws2), "A1")];

        var numbers = await Db.Sales.Where(s => ids.Contains(s.Id)).OrderBy(s => s.Id).Select(s => s.SaleNumber).ToListAsync();
        Assert.Equal([$"{Today}-0001", $"{Today}-0002", $"{Today}-0001"], numbers);
    }

    [Fact]
    public async Task The_receipt_page_shows_the_sale()
    {
        var (ws, email) = await SeedAsync();
        var id = await SellAsync(Cart(ws), "A1");
        // Redirects are not followed. The client keeps the cookie from the login for the receipt
        // request.
        var client = _app.CreateClient(new() { AllowAutoRedirect = false });
        await AccountTests.PostAsync(client, "/login", "/auth/login", "email", email, "password", "password1");

        var html = await client.GetStringAsync($"/receipt/{id}");

        Assert.Contains($"{Today}-0001", html);
        Assert.Contains("Lamp", html);
    }
}
