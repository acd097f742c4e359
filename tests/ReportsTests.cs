/*
 * Checks the owner reports against four hand-written sales. InitializeAsync signs up through
 * /setup with the HTTP client, writes a vendor and the sales straight into the database, and signs
 * the bUnit context in as that admin. Render opens a report at the fixed range, and CsvAsync also
 * presses Export CSV and returns the text handed to the download script.
 */
using Bunit;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Pages.Owner.Reports;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Dorderex.Tests;

/// <summary>
/// Owner reports in the Local start as it starts here (no licence activated), signed in as the Admin that /setup made, on sales written here:
/// two sales on the first day, one late on the range's last day, one the day after (outside).
/// </summary>
public sealed class ReportsTests : IAsyncLifetime
{
    private readonly BunitContext _ctx = new();
    private readonly LocalAppFactory _app = new();
    private HttpClient _client = default!;
    /// <summary>
    /// These are local midnights three and two days back, and the range runs from D1 through D2.
    /// </summary>
    private static readonly DateTime D1 = DateTime.Today.AddDays(-3), D2 = DateTime.Today.AddDays(-2);
    private static string Range => $"?from={D1:yyyy-MM-dd}&to={D2:yyyy-MM-dd}";

    public async Task InitializeAsync()
    {
        _client = _app.CreateClient(new() { AllowAutoRedirect = false });
        await AccountTests.PostAsync(_client, "/setup", "/setup/finish", "StoreName", "Corner Shop", "Email", "admin@shop.test",
            "Username", "admin", "Password", "password1", "ConfirmPassword", "password1");
        var sp = _app.Services.CreateScope().ServiceProvider;
        var db = sp.GetRequiredService<AppDbContext>();
        var admin = await db.Users.SingleAsync();
        var ws = admin.WorkspaceId;
        var vendor = new Vendor { WorkspaceId = ws, DisplayName = "Booth 7", CommissionPercent = 10m, MonthlyRent = 5m, IsActive = true };
        db.Add(vendor);
        await db.SaveChangesAsync();
        // Tax is a flat tenth of the taxable line totals, and the sale number is the local time to
        // the minute. For example, Lamp(2) plus a vase gives a subtotal of 40.00, tax of 2.00 and
        // a total of 42.00.
        Sale Sale(DateTime local, params SaleItem[] items)
        {
            var sub = items.Sum(i => i.LineTotal);
            var tax = items.Where(i => i.Taxable).Sum(i => i.LineTotal) / 10m;
            foreach (var i in items) i.WorkspaceId = ws;
            return new Sale
            {
                WorkspaceId = ws, SaleNumber = $"{local:yyyyMMddHHmm}", SaleUtc = local.ToUniversalTime(),
                Subtotal = sub, TaxTotal = tax, Total = sub + tax, Items = items.ToList(),
                Payments = [new SalePayment { WorkspaceId = ws, PaymentType = PaymentType.Cash, Amount = sub + tax, CreatedUtc = local.ToUniversalTime() }]
            };
        }
        SaleItem Lamp(int qty) => new() { NameSnapshot = "Lamp", BarcodeSnapshot = "A1", Quantity = qty, UnitPrice = 10m, LineTotal = 10m * qty, Taxable = true };
        SaleItem Vase() => new() { NameSnapshot = "Vase", BarcodeSnapshot = "V1", Quantity = 1, UnitPrice = 20m, LineTotal = 20m, VendorId = vendor.Id, CommissionPercentSnapshot = 10m };
        // The sale totals, in order, are 11.00 and 42.00 on D1, 20.00 at 23:30 on D2 (the vase is
        // untaxed), and 55.00 at 00:30 on the next day, outside the range.
        db.AddRange(Sale(D1.AddHours(10), Lamp(1)), Sale(D1.AddHours(11), Lamp(2), Vase()), Sale(D2.AddHours(23.5), Vase()), Sale(D2.AddDays(1).AddHours(0.5), Lamp(5)));
        await db.SaveChangesAsync();

        await SettingsTests.SignInAsync(_ctx, sp, admin);
    }

    public async Task DisposeAsync()
    {
        await _ctx.DisposeAsync();
        _app.Dispose();
    }

    private IRenderedComponent<T> Render<T>() where T : IComponent
    {
        // The page path comes from the type name: ReportsDaily becomes daily and ReportsProfit
        // becomes profit.
        var page = typeof(T).Name.Replace("Reports", "").ToLowerInvariant();
        _ctx.Services.GetRequiredService<NavigationManager>().NavigateTo($"/owner/reports/{page}{Range}");
        var cut = _ctx.Render<T>();
        cut.WaitForState(() => !cut.Markup.Contains("Loading report"));
        return cut;
    }

    /// <summary>Renders the report on the range, presses Export CSV and returns the file handed to downloads.js.</summary>
    private async Task<string> CsvAsync<T>() where T : IComponent
    {
        var cut = Render<T>();
        await cut.FindAll("button").First(b => b.TextContent.Contains("Export CSV")).ClickAsync(new());
        // The third argument of the single download call is the file's text.
        return (string)_ctx.JSInterop.Invocations["dorderexDownloadTextFile"].Single().Arguments[2]!;
    }

    [Fact]
    public async Task Daily_totals_per_day_count_a_sale_late_on_the_last_day_and_not_the_next_day()
        => Assert.Equal($"Date,Transactions,Revenue,AvgTicket\n{D2:yyyy-MM-dd},1,20.00,20.00\n{D1:yyyy-MM-dd},2,53.00,26.50\n",
            (await CsvAsync<ReportsDaily>()).ReplaceLineEndings("\n"));

    [Fact]
    public async Task Taxes_total_the_taxable_lines_and_tax_per_day()
        => Assert.Contains($"{D1:yyyy-MM-dd},2,30.00,3.00,0.1000", await CsvAsync<ReportsTaxes>());

    [Fact]
    public async Task Products_rank_quantities_and_revenue()
        => Assert.Equal("Item,Barcode,Units,Revenue,AvgPrice\n\"Vase\",\"V1\",2,40.00,20.00\n\"Lamp\",\"A1\",3,30.00,10.00\n",
            (await CsvAsync<ReportsProducts>()).ReplaceLineEndings("\n"));

    [Fact]
    public async Task Profit_is_net_sales_per_day()
        => Assert.Contains($"{D1:yyyy-MM-dd},2,50.00,3.00,0.00,50.00", await CsvAsync<ReportsProfit>());

    [Fact]
    public async Task Vendor_reports_stay_locked_on_the_hub_without_a_vendor_market_licence()
    {
        var hub = await _client.GetStringAsync("/owner/reports");
        Assert.Contains("href=\"/owner/reports/daily\"", hub);
        Assert.DoesNotContain("/owner/reports/vendors", hub);
    }

    [Fact]
    public async Task Overview_renders_through_the_layout_with_the_range_totals()
    {
        var html = System.Net.WebUtility.HtmlDecode(await _client.GetStringAsync("/owner/reports/overview" + Range));
        // 73.00 is the sum of the three in-range totals, 11.00 + 42.00 + 20.00, and 3.00 is their
        // tax. HtmlDecode turns encoded characters back before the match.
        Assert.Contains($"rp-summary-value\">{73m:C}", html);
        Assert.Contains($"rp-summary-value\">{3m:C}", html);
    }

}
