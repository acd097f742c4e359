/*
 * Renders the Support page in a bUnit context whose missing services come from a scope of the
 * Local app, so a submitted message lands in that app's database. The home page is fetched over
 * HTTP from both the Local and the web starts. DisposeAsync disposes the context before the app
 * whose services it borrowed.
 */
using Bunit;
using Dorderex.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Dorderex.Tests;

/// <summary>
/// Marketing and support pages on the starts' own wiring.
/// </summary>
public sealed class MarketingTests : IAsyncLifetime
{
    private readonly LocalAppFactory _app = new();
    private readonly BunitContext _ctx = new();

    public Task InitializeAsync()
    {
        _ctx.AddAuthorization();
        // Anything the bUnit container does not register, such as the database context, is
        // resolved from this scope of the Local app.
        _ctx.Services.AddFallbackServiceProvider(_app.Services.CreateScope().ServiceProvider);
        return Task.CompletedTask;
    }

    public async Task DisposeAsync()
    {
        await _ctx.DisposeAsync();
        _app.Dispose();
    }

    [Fact]
    public async Task Support_form_refuses_an_empty_message_and_stores_a_filled_one()
    {
        var cut = _ctx.Render<Dorderex.UI.Pages.Support.Support>();
        await cut.Find("form").SubmitAsync();
        Assert.Contains("field is required", cut.Markup);

        foreach (var (i, text) in new[] { (0, "Ann"), (1, "ann@shop.test"), (2, "Scanner") }) cut.FindAll("input")[i].Change(text);
        cut.Find("textarea").Change("It beeps twice.");
        await Task.Delay(3100);
        await cut.Find("form").SubmitAsync();

        Assert.Contains("Thanks, Ann.", cut.Markup);
        // SingleAsync also shows that the empty submit stored nothing. Category and Status were
        // never typed, so General and New are the page's own values.
        var m = await _app.Services.CreateScope().ServiceProvider.GetRequiredService<AppDbContext>().SupportMessages.SingleAsync();
        Assert.Equal(("ann@shop.test", "Scanner", "General", "It beeps twice.", "New"), (m.Email, m.Subject, m.Category, m.Message, m.Status));
    }

    [Fact]
    public async Task Home_page_renders_from_both_starts_with_the_signup_link_only_on_the_web()
    {
        using var web = new WebAppFactory();
        var local = await _app.CreateClient().GetStringAsync("/");
        var cloud = await web.CreateClient().GetStringAsync("/");

        Assert.All([local, cloud], html => Assert.Contains("Run a full vendor market from one checkout.", html));
        Assert.DoesNotContain("intent=signup", local);
        Assert.Contains("intent=signup", cloud);
    }
}
