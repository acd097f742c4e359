/*
 * Starts the local desktop host. It runs the Velopack hook, then registers the shared core
 * services along with the local app mode and the licensing, sync and update services. It builds
 * the app, prepares the database, maps the UI and a heartbeat endpoint, and serves requests.
 */
using Dorderex.App.Hosting;
using Dorderex.App.Services;
using Dorderex.App.Services.Sync;
using Dorderex.Core.AppMode;
using Dorderex.Core.Services;
using Dorderex.Local;
using Dorderex.Local.Licensing;
using Dorderex.Local.Services;
using Dorderex.UI.Services;
using Velopack;

// Runs before any host setup so that Velopack's install and update hooks are handled first.
VelopackApp.Build().Run();

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();
var config = builder.Configuration;

builder.Services.AddDorderexCore(config);
builder.Services.AddSingleton<IAppMode, LocalAppMode>();
builder.Services.AddScoped<VendorLoadingState>();
builder.Services.AddScoped<PageTitleService>();
builder.Services.AddScoped<VendorPortalContextService>();

builder.Services.AddSingleton<ILocalMachineFingerprintService, LocalMachineFingerprintService>();
builder.Services.AddSingleton<ILocalActivationStore, FileLocalActivationStore>();
builder.Services.AddHttpClient<ILocalLicensingApiClient, LocalLicensingApiClient>(c => c.BaseAddress = new Uri(config["Licensing:ServerUrl"]!));
builder.Services.AddScoped<ILocalLicenseRuntime, LocalLicenseRuntime>();
builder.Services.AddScoped<ILocalAccessStatusService, LocalAccessStatusService>();
builder.Services.AddHttpClient<IManualSyncService, ManualSyncService>(c => c.BaseAddress = new Uri(config["Sync:BaseUrl"]!));
builder.Services.AddSingleton<AppUpdateService>();

var app = builder.Build();
await app.Services.InitializeDorderexDatabaseAsync();

app.UseDorderex<App>(typeof(Dorderex.UI.Pages.Owner.Pages.Pos).Assembly);
// Answers 200 when the runtime reports that the heartbeat reached the licence server, and 503
// otherwise, including when the device has no activation record.
app.MapPost("/api/local/heartbeat", async (ILocalLicenseRuntime runtime) =>
    await runtime.SendHeartbeatAsync() ? Results.Ok() : Results.StatusCode(StatusCodes.Status503ServiceUnavailable));

app.Run();
