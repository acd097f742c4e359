using Dorderex.App.Hosting;
using Dorderex.Core.AppMode;
using Dorderex.StandIns;
using Dorderex.UI.Services;
using Dorderex.Web;

// As Local: static web assets served outside Development (wwwroot/ holds the uploads).
var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();

builder.Services.AddDorderexCore(builder.Configuration);
builder.Services.AddSingleton<IAppMode, WebAppMode>();
builder.Services.AddScoped<VendorLoadingState>();
builder.Services.AddScoped<PageTitleService>();
builder.Services.AddScoped<VendorPortalContextService>();

var app = builder.Build();
await app.Services.InitializeDorderexDatabaseAsync();

app.UseDorderex<App>(typeof(Dorderex.UI.Pages.Owner.Pages.Pos).Assembly);
// Stand-ins for Stripe and the licence server (stubs/StandIns): billing answers unpaid, licensing refuses.
app.MapBillingStandIn();
app.MapLicensingStandIn();

app.Run();
