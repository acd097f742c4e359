/*
 * Integration tests for the account flows: first-run setup, signup, login with a right and a wrong
 * password, forgot password, setup progress, changing a password and confirming an email. They run
 * against a LocalAppFactory host that xUnit shares across the whole class through IClassFixture,
 * so each test uses its own store names and emails. Tests post real forms through PostAsync and
 * assert the redirect target. They then open a DI scope to check users, roles and rows directly,
 * or render a page with bUnit through SlipTests.As. The last test builds its own WebAppFactory and
 * swaps IEmailSender for Outbox so the mailed link can be followed.
 */
using System.Security.Claims;
using System.Text.RegularExpressions;
using Bunit;
using Dorderex.App.Services;
using Dorderex.Core.Services;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Dorderex.Tests;

public sealed class AccountTests(LocalAppFactory app) : IClassFixture<LocalAppFactory>
{
    /// <summary>
    /// Redirects are not followed, so each 302 comes back to the test with its Location header
    /// readable. A client reused across calls keeps its cookies, so a login on it carries over to
    /// later requests.
    /// </summary>
    HttpClient Client() => app.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

    /// <summary>Posts a form with the antiforgery token the page at <paramref name="page"/> issues; returns the redirect.</summary>
    internal static async Task<string?> PostAsync(HttpClient c, string page, string action, params string[] kv)
    {
        // The GET and the POST must go through the same client, because the token has to match the
        // antiforgery cookie issued with that page. The pattern expects the name attribute before
        // the value attribute inside the same tag. If no token is found, an empty token is posted.
        var token = Regex.Match(await c.GetStringAsync(page), "name=\"__RequestVerificationToken\"[^>]*value=\"([^\"]+)\"").Groups[1].Value;
        var form = new List<KeyValuePair<string, string>> { new("__RequestVerificationToken", token) };
        // kv holds alternating names and values, so ("email", "a", "password", "b") adds two
        // fields. An odd count throws when kv[i + 1] runs past the end.
        for (var i = 0; i < kv.Length; i += 2) form.Add(new(kv[i], kv[i + 1]));
        // The result is null when the response carries no Location header, which is the case for a
        // response that is not a redirect.
        return (await c.PostAsync(action, new FormUrlEncodedContent(form))).Headers.Location?.OriginalString;
    }

    [Fact]
    public async Task Setup_creates_workspace_and_its_admin()
    {
        var to = await PostAsync(Client(), "/setup", "/setup/finish", "StoreName", "Corner Shop", "Email", "admin@cornershop.com",
            "Username", "admin", "Password", "secret123", "ConfirmPassword", "secret123");
        Assert.Equal("/onboarding", to);

        // UserManager and AppDbContext are scoped services, so they are resolved from a scope
        // created here rather than from the root provider.
        using var scope = app.Services.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();
        var admin = (await users.FindByNameAsync("admin"))!;
        Assert.True(await users.IsInRoleAsync(admin, "Admin"));
        Assert.Equal("Corner Shop", (await scope.ServiceProvider.GetRequiredService<AppDbContext>().Workspaces.SingleAsync(w => w.Id == admin.WorkspaceId)).Name);
    }

    [Fact]
    public async Task Signup_then_login_with_right_and_wrong_password()
    {
        // formStartedUtcTicks is sent as the tick count of five seconds ago, so the form looks as
        // if it had been open for five seconds before it was submitted.
        var to = await PostAsync(Client(), "/signup", "/auth/signup", "workspaceName", "Second Shop", "email", "owner@secondshop.com",
            "password", "password1", "confirmPassword", "password1", "formStartedUtcTicks", DateTime.UtcNow.AddSeconds(-5).Ticks.ToString());
        Assert.Equal("/owner/dashboard", to);

        // Each call opens a new scope, so the stamp is read from the stored user rather than from
        // an entity already tracked by an earlier context.
        async Task<string?> Stamp()
        {
            using var scope = app.Services.CreateScope();
            return (await scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>().FindByEmailAsync("owner@secondshop.com"))!.SecurityStamp;
        }
        var stamp = await Stamp();
        var c = Client();
        to = await PostAsync(c, "/login", "/auth/login", "email", "owner@secondshop.com", "password", "wrong-password");
        Assert.StartsWith("/login?error=Invalid%20login%20attempt.", to);
        // A failed login must leave the user's security stamp exactly as it was.
        Assert.Equal(stamp, await Stamp());

        to = await PostAsync(c, "/login", "/auth/login", "email", "owner@secondshop.com", "password", "password1", "returnUrl", "/onboarding");
        // The returnUrl comes back URL-encoded as the target parameter of starting.html, so
        // /onboarding becomes %2Fonboarding.
        Assert.Equal("/starting.html?mode=start&target=%2Fonboarding", to);
        // The ping succeeds only because client c now holds the cookie that the successful login
        // set.
        Assert.True((await c.GetAsync("/auth/ping")).IsSuccessStatusCode);
    }

    [Fact]
    public async Task Forgot_password_with_unknown_email_gets_the_local_note()
    {
        var to = await PostAsync(Client(), "/forgot", "/auth/forgot-password", "email", "nobody@nowhere.com");
        Assert.Equal("/forgot?msg=Local%20mode%20does%20not%20support%20email%20password%20reset.", to);
    }

    [Fact]
    public async Task Setup_progress_for_a_new_and_a_set_up_workspace()
    {
        using var scope = app.Services.CreateScope();
        var sp = scope.ServiceProvider;
        // The workspace shell is created with an empty second argument, and no settings, products
        // or sales are added yet.
        var ws = await sp.GetRequiredService<WorkspaceProvisioningService>().CreateWorkspaceShellAsync("Progress Shop", "");
        var user = new ApplicationUser { UserName = "progress@progressshop.com", Email = "progress@progressshop.com", WorkspaceId = ws };
        await sp.GetRequiredService<UserManager<ApplicationUser>>().CreateAsync(user, "password1");
        ((IHostEnvironmentAuthenticationStateProvider)sp.GetRequiredService<AuthenticationStateProvider>()).SetAuthenticationState(Task.FromResult(
            new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.NameIdentifier, user.Id)], "test")))));

        var setup = sp.GetRequiredService<SetupStatusService>();
        await setup.RefreshAsync();
        Assert.True(setup.IsProvisioned);
        Assert.Equal(0, setup.ProgressPercent);
        Assert.False(setup.IsSetupComplete);

        var db = sp.GetRequiredService<AppDbContext>();
        db.AppSettings.Add(new AppSetting { WorkspaceId = ws, ReceiptHeader = "Progress Shop", UpdatedUtc = DateTime.UtcNow });
        db.Products.Add(new Product { WorkspaceId = ws, Name = "Mug", Barcode = "1001" });
        db.Sales.Add(new Sale { WorkspaceId = ws, SaleNumber = "S-1", SaleUtc = DateTime.UtcNow });
        await db.SaveChangesAsync();

        // The three rows just added (a setting, a product and a sale) take progress from 0 to 100,
        // and setup is complete once invalidation is followed by a refresh.
        await setup.InvalidateAndRefreshAsync();
        Assert.Equal(100, setup.ProgressPercent);
        Assert.True(setup.IsSetupComplete);

        await sp.GetRequiredService<UserManager<ApplicationUser>>().AddToRoleAsync(user, "Admin");
        var c = Client();
        await PostAsync(c, "/login", "/auth/login", "email", user.Email, "password", "password1");
        // Once setup is complete, an Admin who opens /onboarding is sent to the owner dashboard,
        // as an absolute URL on the test host.
        Assert.Equal("http://localhost/owner/dashboard", (await c.GetAsync("/onboarding")).Headers.Location?.OriginalString);
    }

    [Fact]
    public async Task Changing_the_password_on_the_account_page_reissues_the_sign_in_cookie()
    {
        using var scope = app.Services.CreateScope();
        var ws = await scope.ServiceProvider.GetRequiredService<WorkspaceProvisioningService>().CreateWorkspaceShellAsync("Key Shop", "");
        var user = new ApplicationUser { UserName = "key@keyshop.com", Email = "key@keyshop.com", WorkspaceId = ws };
        await scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>().CreateAsync(user, "password1");
        var c = Client();
        // Client c signs in with the old password before the page changes it, and the same cookie
        // is used for the refresh request below.
        await PostAsync(c, "/login", "/auth/login", "email", user.Email, "password", "password1");

        using var ctx = SlipTests.As(app.Services.CreateScope().ServiceProvider, user, "Admin", "/account", out _);
        var page = ctx.Render<Dorderex.UI.Pages.Account.Account>();
        // Card finds the first card whose text mentions Change Password. It throws until that card
        // is rendered, which is what the WaitForAssertion call below waits on.
        AngleSharp.Dom.IElement Card() => page.FindAll(".ac-card").First(x => x.TextContent.Contains("Change Password"));
        page.WaitForAssertion(() => Card());
        string[] typed = ["password1", "password2", "password2"];
        // The card's three inputs are filled in order with the current password, the new password
        // and its confirmation.
        for (var i = 0; i < 3; i++) Card().QuerySelectorAll("input")[i].Change(typed[i]);
        await Card().QuerySelector("form")!.SubmitAsync();
        page.WaitForAssertion(() => Assert.Contains("Password updated.", page.Markup));

        // After a successful change, the page calls fetch through JS interop with
        // /auth/refresh-signin. The test then makes that request itself on the HTTP client and
        // expects a new Identity application cookie in the response.
        Assert.Equal("/auth/refresh-signin", ctx.JSInterop.VerifyInvoke("fetch").Arguments[0]);
        var refreshed = await c.PostAsync("/auth/refresh-signin", null);
        Assert.Contains(refreshed.Headers.GetValues("Set-Cookie"), x => x.StartsWith(".AspNetCore.Identity.Application="));
    }

    [Fact]
    public async Task Web_login_resend_form_mails_a_link_that_confirms_the_account()
    {
        var outbox = new Outbox();
        using var web = new WebAppFactory();
        // This local app shadows the class fixture and uses the separate WebAppFactory. Outbox is
        // registered as the IEmailSender singleton, so every mail sent through it lands in
        // Outbox.Html.
        var app = web.WithWebHostBuilder(b => b.ConfigureTestServices(s => s.AddSingleton<IEmailSender>(outbox)));
        var sp = app.Services.CreateScope().ServiceProvider;
        var users = sp.GetRequiredService<UserManager<ApplicationUser>>();
        var ws = await sp.GetRequiredService<WorkspaceProvisioningService>().CreateWorkspaceShellAsync("Late Shop", "");
        var user = new ApplicationUser { UserName = "late@confirmshop.com", Email = "late@confirmshop.com", WorkspaceId = ws };
        await users.CreateAsync(user, "password1");

        var c = app.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        const string page = "/login?needsConfirm=1&email=late%40confirmshop.com";
        Assert.Contains("name=\"Resend.Email\" value=\"late@confirmshop.com\"", await c.GetStringAsync(page));
        // Posting with _handler=resend to the login page itself triggers the confirmation mail to
        // the given address.
        await PostAsync(c, page, page, "_handler", "resend", "Resend.Email", user.Email);

        // The first href in the mail is taken as the confirmation link. new Uri needs an absolute
        // URL here, and only its path and query are requested, so the call goes to the test
        // server.
        await c.GetAsync(new Uri(Regex.Match(outbox.Html, "href=\"([^\"]+)\"").Groups[1].Value).PathAndQuery);
        Assert.True((await app.Services.CreateScope().ServiceProvider.GetRequiredService<AppDbContext>().Users.SingleAsync(u => u.Id == user.Id)).EmailConfirmed);
    }

    /// <summary>
    /// Outbox holds only the most recent message body; each send overwrites Html and completes at
    /// once.
    /// </summary>
    sealed class Outbox : IEmailSender
    {
        public string Html = "";
        public Task SendAsync(string toEmail, string subject, string htmlBody, string? plainText = null) => Task.FromResult(Html = htmlBody);
    }
}
