/*
 * Integration tests that run the web app in memory through the class fixture and drive it over
 * HTTP. Signup posts the form, then confirms the email with a token generated directly from
 * UserManager. The tests then check redirects, billing entitlements, admin pages, download logging
 * and static files. Every test shares the fixture's app and data, so each one signs up with its
 * own email.
 */
using System.Net;
using System.Text;
using Dorderex.Core.Services;
using Dorderex.Data;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;

namespace Dorderex.Tests;

public sealed class WebTests(WebAppFactory f) : IClassFixture<WebAppFactory>
{
    private const string Password = "password123";

    /// <summary>
    /// Auto-redirect is off so tests can read the Location header. Each call returns a client with
    /// its own cookies, which acts as a separate browser session.
    /// </summary>
    private HttpClient Client() => f.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

    /// <summary>
    /// Every call opens a new scope, so scoped services such as the DbContext are new instances
    /// that read current data.
    /// </summary>
    private T Get<T>() where T : notnull => f.Services.CreateScope().ServiceProvider.GetRequiredService<T>();

    /// <summary>Signs up through /auth/signup and opens the confirmation link the mail carries.</summary>
    private async Task<(ApplicationUser User, string? Next)> SignupAsync(HttpClient c, string email, string plan)
    {
        // The form timestamp is set one minute in the past.
        await AccountTests.PostAsync(c, "/signup", "/auth/signup", "workspaceName", "Market " + plan, "email", email, "password", Password,
            "confirmPassword", Password, "plan", plan, "formStartedUtcTicks", DateTime.UtcNow.AddMinutes(-1).Ticks.ToString());
        var users = Get<UserManager<ApplicationUser>>();
        var user = (await users.FindByEmailAsync(email))!;
        // Base64url encoding lets the token sit in the query string without escaping.
        var token = WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(await users.GenerateEmailConfirmationTokenAsync(user)));
        var confirm = await c.GetAsync($"/auth/confirm-email?userId={user.Id}&token={token}");
        // This is null when confirmation does not redirect.
        return (user, confirm.Headers.Location?.OriginalString);
    }

    private static Task<string?> LoginAsync(HttpClient c, string email)
        => AccountTests.PostAsync(c, "/login", "/auth/login", "email", email, "password", Password);

    [Fact]
    public async Task Signup_starts_the_trial_and_login_reaches_the_dashboard()
    {
        var c = Client();
        var (user, next) = await SignupAsync(c, "trial@shop-one.com", "growth");
        Assert.Equal("/owner/onboarding", next);
        var e = await Get<IBillingGate>().GetEntitlementsAsync(user.WorkspaceId);
        Assert.True(e.IsTrialActive);
        // The window allows a trial of 14 days minus up to 0.1 day (2.4 hours) for time spent
        // between signup and this check.
        Assert.InRange(e.TrialEndsUtc!.Value, DateTime.UtcNow.AddDays(13.9), DateTime.UtcNow.AddDays(14));
        // The dashboard target arrives URL-encoded inside the starting page's query.
        Assert.Equal("/starting.html?mode=start&target=%2Fowner%2Fdashboard", await LoginAsync(Client(), user.Email!));
    }

    [Fact]
    public async Task Checkout_through_the_stand_in_leaves_the_workspace_unpaid()
    {
        var c = Client();
        var (user, next) = await SignupAsync(c, "buyer@shop-two.com", "essential");
        Assert.StartsWith("/checkout?plan=essential", next);
        // The expected result is 402, with no access granted, and login sends the user back to
        // checkout.
        var r = await c.GetAsync("/billing/start-checkout?plan=essential&returnUrl=%2Fowner");
        Assert.Equal(HttpStatusCode.PaymentRequired, r.StatusCode);
        Assert.False((await Get<IBillingGate>().GetEntitlementsAsync(user.WorkspaceId)).HasAnyAccess);
        Assert.Equal("/checkout", await LoginAsync(Client(), user.Email!));
    }

    [Fact]
    public async Task Admin_index_refuses_an_owner_and_shows_customers_to_the_support_admin()
    {
        var owner = Client();
        var (user, _) = await SignupAsync(owner, "owner@shop-three.com", "growth");
        // A signed-in owner is redirected to the login page instead of seeing the admin index.
        Assert.EndsWith("/login", (await owner.GetAsync("/dorderex-admin")).Headers.Location?.OriginalString);

        // This account is created directly, bypassing signup, in the owner's workspace.
        var support = new ApplicationUser { UserName = "support@dorderex.example", Email = "support@dorderex.example", WorkspaceId = user.WorkspaceId };
        await Get<UserManager<ApplicationUser>>().CreateAsync(support, Password);
        var admin = Client();
        Assert.Equal("/dorderex-admin", await LoginAsync(admin, support.Email));
        Assert.Contains("Total Customers", await admin.GetStringAsync("/dorderex-admin"));
        Assert.Contains("Market growth", await admin.GetStringAsync($"/dorderex-admin/customer/{user.WorkspaceId}"));
        // A random id matches no workspace, so no account list may appear.
        Assert.DoesNotContain("Accounts tied to workspace", await admin.GetStringAsync($"/dorderex-admin/customer/{Guid.NewGuid()}"));
    }

    [Fact]
    public async Task Download_start_records_an_event()
    {
        var r = await Client().GetAsync("/download/local/start");
        Assert.Equal(HttpStatusCode.OK, r.StatusCode);
        // A fresh context reads what the request saved.
        Assert.Contains(Get<AppDbContext>().DownloadEvents, d => d.Product == "Dorderex.Local");
    }

    [Fact]
    public async Task Production_start_serves_the_static_files_its_pages_load()
    {
        // This builds a second host in the Production environment. GetByteArrayAsync throws on an
        // error status, so a missing file fails the test.
        var c = f.WithWebHostBuilder(b => b.UseEnvironment("Production")).CreateClient();
        foreach (var file in new[] { "/_framework/blazor.web.js", "/_content/Dorderex.UI/css/app.css", "/vendor/bootstrap/css/bootstrap.min.css", "/starting.html" })
            Assert.NotEmpty(await c.GetByteArrayAsync(file));
    }
}
