using Dorderex.Local.Licensing;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;

namespace Dorderex.Tests;

public sealed class LocalLicensingTests
{
    [Fact]
    public async Task Activation_is_refused_by_the_licence_server_and_nothing_is_stored()
    {
        var sb = WebApplication.CreateBuilder();
        sb.WebHost.UseTestServer();
        // Routes are mapped on the built app before StartAsync, so the in-memory server answers
        // them from the first request.
        await using var standIn = sb.Build();
        standIn.MapLicensingStandIn();
        await standIn.StartAsync();
        using var local = new LocalAppFactory();
        var factory = local.WithWebHostBuilder(b => b.ConfigureServices(s => s
            .AddHttpClient<ILocalLicensingApiClient, LocalLicensingApiClient>()
            .ConfigurePrimaryHttpMessageHandler(() => standIn.GetTestServer().CreateHandler())));
        using var scope = factory.Services.CreateScope();

        var status = await scope.ServiceProvider.GetRequiredService<ILocalLicenseRuntime>().ActivateAsync("SLX-AAAA-BBBB-CCCC-DDDD", null);

        // Fails if either flag is set.
        Assert.False(status.IsActivated || status.IsUsable);
        Assert.Equal(LicensingStandIn.RefusalMessage, status.Message);
        Assert.Null(await scope.ServiceProvider.GetRequiredService<ILocalActivationStore>().LoadAsync());
    }

    [Fact]
    public async Task Status_is_not_usable_past_the_stored_offline_window()
    {
        using var factory = new LocalAppFactory();
        using var scope = factory.Services.CreateScope();
        await scope.ServiceProvider.GetRequiredService<ILocalActivationStore>()
            .SaveAsync(new LocalActivationRecord { LicenseId = Guid.NewGuid(), ValidOfflineUntilUtc = DateTime.UtcNow.AddDays(-1) });

        var expired = await scope.ServiceProvider.GetRequiredService<ILocalLicenseRuntime>().GetStatusAsync();

        // The stored record alone makes the status activated. Only usability depends on the
        // offline window.
        Assert.True(expired.IsActivated);
        Assert.False(expired.IsUsable);
    }

    [Fact]
    public void Updates_run_only_when_enabled_and_not_past_their_end()
    {
        // A null end means there is no end date, so the enabled flag alone decides.
        Assert.False(UpdateEntitlementGuard.CanUpdate(false, null));
        Assert.True(UpdateEntitlementGuard.CanUpdate(true, null));
        Assert.True(UpdateEntitlementGuard.CanUpdate(true, DateTime.UtcNow.AddDays(1)));
        Assert.False(UpdateEntitlementGuard.CanUpdate(true, DateTime.UtcNow.AddDays(-1)));
    }
}
