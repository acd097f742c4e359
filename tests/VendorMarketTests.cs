using System.Net;
using System.Net.Sockets;
using System.Security.Claims;
using System.Text;
using System.Text.RegularExpressions;
using Bunit;
using Dorderex.App.Services;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.Data.Services;
using Dorderex.UI.Pages.Owner.Reports;
using Dorderex.UI.Pages.Owner.VendorManagement;
using Dorderex.UI.Pages.Owner.VendorManagement.Payouts;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Dorderex.Tests;

/// <summary>
/// Owner vendor-market pages of the Web start, driven through bunit on the start's own services as a
/// workspace Admin; mail goes to an SMTP sink in the test.
/// </summary>
public sealed class VendorMarketTests : IClassFixture<WebAppFactory>, IAsyncLifetime
{
    /// <summary>
    /// Port 0 takes a free loopback port. Each test instance gets its own sink.
    /// </summary>
    private readonly TcpListener _smtp = new(IPAddress.Loopback, 0);
    private readonly WebApplicationFactory<Dorderex.Web.App> _app;
    private readonly BunitContext _ctx = new();
    private IServiceScope _scope = default!;
    private Guid _ws;

    public VendorMarketTests(WebAppFactory f)
    {
        _smtp.Start();
        // Mail from this start goes to the sink's port.
        _app = f.WithWebHostBuilder(b => b.UseSetting("Smtp:Port", ((IPEndPoint)_smtp.LocalEndpoint).Port.ToString()));
    }

    public async Task InitializeAsync()
    {
        _scope = _app.Services.CreateScope();
        var sp = _scope.ServiceProvider;
        _ws = await sp.GetRequiredService<WorkspaceProvisioningService>().CreateWorkspaceShellAsync("Market", "growth");
        await sp.GetRequiredService<Dorderex.Core.Services.IBillingGate>().EnsureTrialStartedAsync(_ws);
        var user = new ApplicationUser { UserName = $"{_ws}@x.test", Email = $"{_ws}@x.test", WorkspaceId = _ws };
        var users = sp.GetRequiredService<UserManager<ApplicationUser>>();
        Assert.True((await users.CreateAsync(user, "password123")).Succeeded);
        await users.AddToRoleAsync(user, "Admin");
        _ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        // Every confirm prompt is answered yes, so confirmed actions proceed.
        _ctx.JSInterop.Setup<bool>("confirm", _ => true).SetResult(true);
        var auth = _ctx.AddAuthorization();
        auth.SetAuthorized(user.UserName);
        auth.SetRoles("Admin");
        auth.SetClaims(new Claim(ClaimTypes.NameIdentifier, user.Id));
        _ctx.Services.AddFallbackServiceProvider(sp);
    }

    public async Task DisposeAsync()
    {
        // The bunit context goes first, since it falls back on the scope's services. The sink
        // stops last.
        await _ctx.DisposeAsync();
        _scope.Dispose();
        _smtp.Stop();
    }

    private AppDbContext Db() => _app.Services.GetRequiredService<IDbContextFactory<AppDbContext>>().CreateDbContext();

    /// <summary>
    /// Saves in its own context. The returned row carries the keys set on save.
    /// </summary>
    private async Task<T> Add<T>(T row) where T : class
    {
        await using var db = Db();
        db.Add(row);
        await db.SaveChangesAsync();
        return row;
    }

    private Task<Vendor> VendorAsync(string name) =>
        Add(new Vendor { WorkspaceId = _ws, DisplayName = name, Email = "vera@x.test", IsActive = true, CreatedUtc = DateTime.UtcNow });

    private static Task Click<T>(IRenderedComponent<T> cut, string text) where T : Microsoft.AspNetCore.Components.IComponent =>
        cut.FindAll("button").First(b => b.TextContent.Trim() == text).ClickAsync(new());

    /// <summary>Answers one SMTP session and returns the message with its base64 parts decoded.</summary>
    private async Task<string> ReceiveMailAsync()
    {
        using var client = await _smtp.AcceptTcpClientAsync();
        var reader = new StreamReader(client.GetStream());
        var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
        var data = new StringBuilder();
        await writer.WriteLineAsync("220 sink");
        // Reads commands until QUIT or the client closes.
        for (string? line; (line = await reader.ReadLineAsync()) is not null && !line.StartsWith("QUIT");)
        {
            if (line == "DATA")
            {
                // After DATA, lines are gathered up to the lone "." that ends the message. That
                // terminator is answered by the 250 below.
                await writer.WriteLineAsync("354 go");
                while ((line = await reader.ReadLineAsync()) != ".") data.AppendLine(line);
            }
            // Every other command gets 250.
            await writer.WriteLineAsync("250 ok");
        }
        var text = data.ToString();
        // Decoded base64 bodies are appended after the raw text. For example, "base64" followed by
        // "SGk=" adds "Hi", so assertions can find text in encoded parts.
        foreach (Match m in Regex.Matches(text, @"base64\s+([\w+/=\s]+)"))
            text += Encoding.UTF8.GetString(Convert.FromBase64String(m.Groups[1].Value));
        return text;
    }

    [Fact]
    public async Task Invite_is_mailed_with_its_accept_link_and_expires_after_seven_days()
    {
        var vendor = await VendorAsync("Vera");
        // Started before the click and awaited after it, so the sink answers the session the click
        // opens.
        var mail = ReceiveMailAsync();
        var cut = _ctx.Render<VendorsList>();
        await cut.Find("button[title='Create portal invite']").ClickAsync(new());

        // Group 1 is the token.
        var link = Regex.Match(cut.Find(".ov-invite-link").TextContent, @"/vendor/accept-invite\?token=([\w-]+)");
        Assert.Contains(link.Value, await mail);
        var invites = _scope.ServiceProvider.GetRequiredService<IVendorInviteService>();
        var invite = await invites.GetValidInviteAsync(link.Groups[1].Value);
        Assert.Equal((vendor.Id, "vera@x.test"), (invite!.VendorId, invite.Email));
        // Expiry is about seven days out. The 6.99-day lower bound allows 0.01 day, about 14
        // minutes, of slack.
        Assert.InRange(invite.ExpiresUtc, DateTime.UtcNow.AddDays(6.99), DateTime.UtcNow.AddDays(7));
        await using var db = Db();
        // An expiry one second in the past makes the invite invalid.
        await db.VendorInvites.ExecuteUpdateAsync(s => s.SetProperty(x => x.ExpiresUtc, DateTime.UtcNow.AddSeconds(-1)));
        Assert.Null(await invites.GetValidInviteAsync(link.Groups[1].Value));
    }

    [Fact]
    public async Task Payout_statement_nets_two_sales_less_commission_and_rent_plus_a_credit()
    {
        var vendor = await VendorAsync("Pia");
        // Two sales of 40 and 60, with commissions of 4 and 6.
        foreach (var (total, commission) in new[] { (40m, 4m), (60m, 6m) })
            await Add(new Sale { WorkspaceId = _ws, SaleNumber = $"S{total}", SaleUtc = DateTime.Today, Items = { new SaleItem { WorkspaceId = _ws, VendorId = vendor.Id, LineTotal = total, CommissionAmountSnapshot = commission } } });
        var cut = _ctx.Render<VendorPayouts>();
        await cut.Find("select").ChangeAsync(new() { Value = vendor.Id.ToString() });

        // Booth rent is the form's default: a Rent deduction; then a credit back to the vendor.
        await cut.Find("form input[type=number]").ChangeAsync(new() { Value = "25" });
        await cut.Find("form").SubmitAsync();
        Assert.Contains("Adjustment added.", cut.Markup);
        await cut.FindAll("form select")[0].ChangeAsync(new() { Value = "Credit" });
        await cut.FindAll("form select")[1].ChangeAsync(new() { Value = "credit" });
        await cut.Find("form input[type=number]").ChangeAsync(new() { Value = "5" });
        await cut.Find("form").SubmitAsync();
        await Click(cut, "Generate Statement");

        await using var db = Db();
        var s = await db.VendorPayoutStatements.SingleAsync(x => x.VendorId == vendor.Id);
        // 100 gross minus 10 commission minus 25 rent plus 5 credit gives 70.
        Assert.Equal((100m, 10m, 25m, 5m, 70m), (s.GrossSales, s.CommissionTotal, s.DeductionTotal, s.CreditTotal, s.NetPayout));
        // Generating the statement navigates to its detail page.
        Assert.EndsWith($"/owner/vendors/payouts/{s.Id}", _ctx.Services.GetRequiredService<Microsoft.AspNetCore.Components.NavigationManager>().Uri);
        // The detail page shows the net in the current culture's currency format.
        Assert.Contains(70m.ToString("C"), _ctx.Render<VendorPayoutStatementDetail>(p => p.Add(x => x.Id, s.Id)).Markup);
    }

    [Fact]
    public async Task Inquiries_list_only_the_workspace_s_own()
    {
        // The second inquiry belongs to another workspace and must not be listed.
        foreach (var (ws, name) in new[] { (_ws, "Ivy"), (Guid.NewGuid(), "Otto") })
            await Add(new PublicBoothInquiry { WorkspaceId = ws, Name = name, Email = "i@x.test", Status = "New", CreatedUtc = DateTime.UtcNow });
        var cut = _ctx.Render<VendorInquiries>();

        Assert.Contains("Ivy", cut.Markup);
        Assert.DoesNotContain("Otto", cut.Markup);
    }

    [Fact]
    public async Task Assignment_puts_a_vendor_on_a_location()
    {
        var vendor = await VendorAsync("Ada");
        var location = await Add(new Location { WorkspaceId = _ws, LocationCode = "A1", IsActive = true, CreatedUtc = DateTime.UtcNow });
        var cut = _ctx.Render<VendorAssignments>();
        await Click(cut, "Add Assignment");
        await cut.FindAll("select")[0].ChangeAsync(new() { Value = vendor.Id.ToString() });
        await cut.FindAll("select")[1].ChangeAsync(new() { Value = location.Id.ToString() });
        await Click(cut, "Save Assignment");

        await using var db = Db();
        // Saving from the form makes the assignment primary.
        Assert.True(await db.VendorLocationAssignments.AnyAsync(x => x.VendorId == vendor.Id && x.LocationId == location.Id && x.IsPrimary));
        Assert.Contains("A1", cut.FindAll("tr").Single(r => r.TextContent.Contains("Ada")).TextContent);
    }

    [Fact]
    public async Task Approved_application_becomes_a_vendor()
    {
        var app = await Add(new VendorApplication { WorkspaceId = _ws, ContactName = "Ann", BusinessName = "Ann's Art", Email = "ann@x.test", Status = "New", CreatedUtc = DateTime.UtcNow });
        var cut = _ctx.Render<VendorApplications>();
        await cut.Find("button[title='Approve application']").ClickAsync(new());
        await cut.Find("button[title='Create vendor']").ClickAsync(new());

        await using var db = Db();
        // The application's business name becomes the vendor's display name.
        Assert.Equal("Vendor Created", (await db.VendorApplications.FindAsync(app.Id))!.Status);
        Assert.True(await db.Vendors.AnyAsync(x => x.WorkspaceId == _ws && x.DisplayName == "Ann's Art" && x.Email == "ann@x.test" && x.IsActive));
    }

    [Fact]
    public async Task Vendor_report_splits_gross_into_commission_rent_and_net()
    {
        var vendor = await Add(new Vendor { WorkspaceId = _ws, DisplayName = "Booth 7", CommissionPercent = 10m, MonthlyRent = 5m, IsActive = true });
        await Add(new Sale { WorkspaceId = _ws, SaleNumber = "V40", SaleUtc = DateTime.UtcNow, Items = { new SaleItem { WorkspaceId = _ws, VendorId = vendor.Id, LineTotal = 40m } } });
        var cut = _ctx.Render<ReportsVendors>();
        // The report loads asynchronously, so wait for its rows.
        cut.WaitForState(() => cut.FindAll("tbody td").Count > 0);

        // The item has no commission snapshot. The report shows 10 percent of 40, which is 4, rent
        // of 5, and a net of 40 - 4 - 5 = 31.
        Assert.Equal(new[] { "Booth 7" }.Concat(new[] { 40m, 4m, 5m, 31m }.Select(x => x.ToString("C"))),
            cut.FindAll("tbody td").Select(td => td.TextContent.Trim()));
    }
}
