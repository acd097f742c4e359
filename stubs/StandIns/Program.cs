// Stands in for Dorderex's outside servers on this machine; each Map...StandIn file says what it replaces.
var app = WebApplication.CreateBuilder(args).Build();
app.MapLicensingStandIn();
app.MapSyncStandIn();
app.Run("http://127.0.0.1:5090");
