/*
 * Tests for the owner product pages, product lookup, CSV import, label PDFs and generated
 * barcodes. xUnit builds a new class instance for each test, so every test gets its own
 * LocalAppFactory and one long-lived DI scope, and Dispose releases both. AdminAsync provisions a
 * workspace already marked as set up, with an Admin user, and SignInAsync logs that user in over
 * HTTP. Component tests render pages with bUnit through SlipTests.As. Results are checked through
 * a fresh DbContext from NewDb.
 */
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Bunit;
using Dorderex.App.Services;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Pages.Owner.Pages;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using ZXing.OneD;

namespace Dorderex.Tests;

/// <summary>
/// Owner products, lookup and labels on the Local start as it starts here: no licence activated.
/// </summary>
public sealed class ProductsTests : IDisposable
{
    /// <summary>
    /// Every user created by AdminAsync gets this password, and SignInAsync logs in with it.
    /// </summary>
    private const string Password = "Passw0rd!x";
    private readonly LocalAppFactory _app = new();
    /// <summary>
    /// Scoped services such as UserManager and the import service are resolved from this one scope
    /// for the whole test.
    /// </summary>
    private readonly IServiceScope _scope;

    public ProductsTests() => _scope = _app.Services.CreateScope();

    public void Dispose()
    {
        // The scope is disposed before the factory, because it belongs to that factory's service
        // provider.
        _scope.Dispose();
        _app.Dispose();
    }

    /// <summary>
    /// Each call returns a new, untracked context from the factory, so reads see rows committed by
    /// the pages and services. The caller disposes it.
    /// </summary>
    private AppDbContext NewDb() => _app.Services.GetRequiredService<IDbContextFactory<AppDbContext>>().CreateDbContext();

    private async Task<ApplicationUser> AdminAsync(string email = "owner@store.test")
    {
        var ws = await _scope.ServiceProvider.GetRequiredService<WorkspaceProvisioningService>().CreateWorkspaceShellAsync("Test Store", "");
        // The setup-complete flag is written straight to the database with ExecuteUpdateAsync, so
        // no tracked entity is involved.
        await using (var db = NewDb())
            await db.Workspaces.Where(w => w.Id == ws).ExecuteUpdateAsync(s => s.SetProperty(w => w.IsSetupComplete, true));
        var user = new ApplicationUser { UserName = email, Email = email, WorkspaceId = ws };
        var users = _scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();
        // Creation is asserted here so that a rejected password or a reused email fails at this
        // point, not in a later step.
        Assert.True((await users.CreateAsync(user, Password)).Succeeded);
        await users.AddToRoleAsync(user, "Admin");
        return user;
    }

    private async Task<HttpClient> SignInAsync(ApplicationUser user)
    {
        var client = _app.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        // A successful login redirects through starting.html. The client keeps the sign-in cookie
        // for the test's later requests.
        Assert.Contains("starting.html", await AccountTests.PostAsync(client, "/login", "/auth/login", "email", user.Email!, "password", Password));
        return client;
    }

    /// <summary>
    /// Clicks the first button whose trimmed text equals text exactly. It throws if no such button
    /// exists.
    /// </summary>
    private static void Click(IRenderedComponent<Products> cut, string text) =>
        cut.FindAll("button").First(b => b.TextContent.Trim() == text).Click();

    [Fact]
    public async Task Owner_pages_render_for_a_signed_in_admin_with_the_pos_link_locked_until_activation()
    {
        var client = await SignInAsync(await AdminAsync());
        // Each page must return 200, show its own marker text, and render the topbar link with the
        // disabled class.
        foreach (var (url, text) in new[] { ("/owner/products", "Add product"), ("/owner/products?tab=csv", "Download template"), ("/owner/lookup", "Quick Add") })
        {
            var res = await client.GetAsync(url);
            Assert.Equal(HttpStatusCode.OK, res.StatusCode);
            var html = await res.Content.ReadAsStringAsync();
            Assert.Contains(text, html);
            Assert.Contains("st-owner-topbar-cta disabled", html);
        }
    }

    [Fact]
    public async Task Add_and_edit_a_product()
    {
        var user = await AdminAsync();
        using var ctx = SlipTests.As(_scope.ServiceProvider, user, "Admin", "/owner/products", out _);
        var cut = ctx.Render<Products>();
        // The product list loads asynchronously, so the test waits for its pager before clicking
        // anything.
        cut.WaitForAssertion(() => Assert.Contains("Page 1 of 1", cut.Markup));

        Click(cut, "Add product");
        cut.Find("#editName").Change("Widget");
        cut.Find("#editPrice").Change("4.25");
        cut.Find("#editOnHand").Change("7");
        Click(cut, "Save");
        cut.WaitForAssertion(() => Assert.Contains("Widget", cut.Find("tbody").TextContent));
        // Only one product exists, so the first Edit button is the Widget's.
        Click(cut, "Edit");
        cut.Find("#editPrice").Change("5.50");
        Click(cut, "Save");
        cut.WaitForAssertion(() => Assert.Contains("5.50", cut.Find("tbody").TextContent));
        Click(cut, "Inventory");
        // The stock filter is the one select that offers Any stock. With 7 on hand, Widget is
        // still listed under the good filter.
        cut.FindAll("select").Single(s => s.InnerHtml.Contains("Any stock")).Change("good");
        Assert.Contains("Widget", cut.Find("tbody").TextContent);

        await using var db = NewDb();
        var p = await db.Products.SingleAsync(x => x.WorkspaceId == user.WorkspaceId);
        Assert.Equal((5.50m, 7), (p.Price, p.OnHand));
        // No barcode was typed, so the saved product carries a generated one with the SLX- prefix.
        Assert.StartsWith("SLX-", p.Barcode);
    }

    [Fact]
    public async Task Lookup_quick_add_shows_its_message_and_enter_in_price_saves_the_typed_price()
    {
        var user = await AdminAsync();
        using var ctx = SlipTests.As(_scope.ServiceProvider, user, "Admin", "/owner/lookup", out _);
        var cut = ctx.Render<ProductsLookup>();

        cut.Find("input[placeholder='e.g., Blue Vase']").Change("Bowl");
        // The taxable select is identified by having an option whose value is false. Setting it to
        // false makes the product non-taxable.
        cut.FindAll("select").First(x => x.QuerySelector("option[value=false]") != null).Change("false");
        cut.FindAll("button").First(b => b.TextContent.Trim() == "Add Product").Click();
        cut.WaitForAssertion(() => Assert.Contains("Product added. Barcode: SLX-", cut.Find(".lk-message").TextContent));
        // The price field is the input with step 0.01, and Enter saves it. -1 is rejected with a
        // message; 7.25 is then stored.
        cut.Find("input[step='0.01']").Input("-1");
        cut.Find("input[step='0.01']").KeyDown(new KeyboardEventArgs { Key = "Enter" });
        cut.WaitForAssertion(() => Assert.Contains("Price cannot be negative.", cut.Find(".lk-message").TextContent));
        cut.Find("input[step='0.01']").Input("7.25");
        cut.Find("input[step='0.01']").KeyDown(new KeyboardEventArgs { Key = "Enter" });
        cut.WaitForAssertion(() => Assert.Contains("Product updated.", cut.Find(".lk-message").TextContent));

        await using var db = NewDb();
        var bowl = await db.Products.SingleAsync(x => x.WorkspaceId == user.WorkspaceId);
        Assert.Equal((7.25m, false), (bowl.Price, bowl.Taxable));
    }

    [Fact]
    public async Task Csv_preview_flags_a_bad_row_and_import_keeps_one_product_per_barcode()
    {
        var user = await AdminAsync();
        await using (var db = NewDb())
        {
            // The product seeded with barcode 111 is what makes the 111 row in the second upload a
            // duplicate.
            db.Products.Add(new Product { WorkspaceId = user.WorkspaceId, Name = "Old", Barcode = "111", Price = 1, IsActive = true });
            await db.SaveChangesAsync();
        }
        using var ctx = SlipTests.As(_scope.ServiceProvider, user, "Admin", "/owner/products?tab=csv", out _);
        var cut = ctx.Render<Products>();

        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("Name,Barcode,Price\nGood,222,2.50\nBad,333,abc\n", "p.csv"));
        cut.WaitForAssertion(() => Assert.Contains("Invalid price 'abc'", cut.Find("tr.table-danger").TextContent));
        // Any row marked invalid keeps the Import button disabled, so nothing from this first
        // upload is saved.
        Assert.True(cut.FindAll("button").Single(b => b.TextContent.Trim() == "Import").HasAttribute("disabled"));

        cut.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("Name,Barcode,Price\nOld again,111,9\nNew,222,2.50\n", "p.csv"));
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll("tr.table-danger")));
        Click(cut, "Import");
        // Row 111 is skipped because the workspace already has that barcode, and row 222 is
        // imported. The stored 111 keeps the name Old instead of taking Old again.
        cut.WaitForAssertion(() => Assert.Contains("Imported 1 products. Skipped 1 duplicates.", cut.Markup));

        await using var check = NewDb();
        var rows = await check.Products.Where(x => x.WorkspaceId == user.WorkspaceId).OrderBy(x => x.Barcode).ToListAsync();
        // Rows are ordered by barcode as strings, so 111 comes before 222.
        Assert.Equal(new[] { ("111", "Old"), ("222", "New") }, rows.Select(x => (x.Barcode, x.Name)));
    }

    [Fact]
    public async Task Label_pdf_for_two_products_draws_two_barcodes()
    {
        var user = await AdminAsync();
        var items = new[] { new Product { Name = "A", Barcode = "SLX-ABC-000001" }, new Product { Name = "B", Barcode = "0123456789" } };
        await using (var db = NewDb())
        {
            foreach (var p in items) { p.WorkspaceId = user.WorkspaceId; p.IsActive = true; db.Products.Add(p); }
            await db.SaveChangesAsync();
        }
        var client = await SignInAsync(user);

        // copies pairs each id with a count, written as id=1 with the equals sign encoded as %3D.
        var res = await client.GetAsync($"/labels/pdf?ids={items[0].Id},{items[1].Id}&copies={items[0].Id}%3D1,{items[1].Id}%3D1&type=barcode");
        var pdf = await res.Content.ReadAsByteArrayAsync();

        Assert.Equal("application/pdf", res.Content.Headers.ContentType?.MediaType);
        Assert.Equal("%PDF", Encoding.ASCII.GetString(pdf, 0, 4));
        // Each Code 128 bar is one filled rectangle in the page content: the two symbols' bars, no more.
        var bars = items.Sum(p => { var m = new Code128Writer().encode(p.Barcode); return Enumerable.Range(0, m.Length).Count(i => m[i] && (i == 0 || !m[i - 1])); });
        // Latin1 maps each byte to one char, so the stream bytes survive the round trip. Streams
        // that are not zlib data throw InvalidDataException and count as zero. In the inflated
        // content, each re operator draws one rectangle.
        var content = Regex.Matches(Encoding.Latin1.GetString(pdf), "stream\r?\n(.*?)\r?\nendstream", RegexOptions.Singleline).Sum(s =>
        {
            try { using var z = new ZLibStream(new MemoryStream(Encoding.Latin1.GetBytes(s.Groups[1].Value)), CompressionMode.Decompress); return Regex.Matches(new StreamReader(z, Encoding.Latin1).ReadToEnd(), @" re\s").Count; }
            catch (InvalidDataException) { return 0; }
        });
        Assert.Equal(bars, content);

        // Thirty labels of 1 in with the default 0.10 in gap fill ten rows of three on one Letter page.
        var thirty = await (await client.GetAsync($"/labels/pdf?ids={items[0].Id}&copies={items[0].Id}%3D30&type=barcode")).Content.ReadAsByteArrayAsync();
        // The \b after Page keeps the /Pages tree object from matching, so exactly one match means
        // one page.
        Assert.Single(Regex.Matches(Encoding.Latin1.GetString(thirty), @"/Type\s*/Page\b"));
    }

    [Fact]
    public async Task Internal_barcodes_are_unique_per_workspace()
    {
        var a = await AdminAsync("a@store.test");
        var b = await AdminAsync("b@store.test");
        var import = _scope.ServiceProvider.GetRequiredService<ProductCsvImportService>();
        // Workspace a imports the same two rows twice and workspace b once. Since no row has a
        // barcode, each of the six products gets a generated one and none is skipped.
        foreach (var ws in new[] { a.WorkspaceId, a.WorkspaceId, b.WorkspaceId })
            await import.ImportAsync(ws, new() { new() { Name = "One", Price = 1, IsValid = true, IsActive = true }, new() { Name = "Two", Price = 2, IsValid = true, IsActive = true } });

        await using var db = NewDb();
        var codes = await db.Products.Select(p => new { p.WorkspaceId, p.Barcode }).ToListAsync();
        Assert.Equal(6, codes.Select(c => c.Barcode).Distinct().Count());
        // Each generated barcode is SLX-, then the code of its own workspace, then a dash.
        Assert.All(codes, c => Assert.StartsWith("SLX-" + InternalBarcodeGenerator.GetWorkspaceCode(c.WorkspaceId) + "-", c.Barcode));
    }
}
