// Stands in for the Dorderex cloud sync server (the web end of Local's "Sync now"): it accepts a push,
// keeps the latest one per workspace in memory and answers with the counts it received.
using System.Collections.Concurrent;
using System.Text.Json;

public static class SyncStandIn
{
    public sealed record SyncPushRequest(Guid WorkspaceId, List<JsonElement>? AppSettings, List<JsonElement>? Vendors,
        List<JsonElement>? Locations, List<JsonElement>? VendorLocationAssignments, List<JsonElement>? Products, List<JsonElement>? Sales);

    public static ConcurrentDictionary<Guid, SyncPushRequest> Received { get; } = new();

    public static IEndpointRouteBuilder MapSyncStandIn(this IEndpointRouteBuilder app)
    {
        app.MapGet("/api/sync/ping", () => Results.Ok());
        app.MapPost("/api/sync/push", (SyncPushRequest push) =>
        {
            var r = Received[push.WorkspaceId] = push;
            int products = r.Products?.Count ?? 0, sales = r.Sales?.Count ?? 0;
            return Results.Ok(new
            {
                Success = true,
                Message = $"Sync server received {products} products and {sales} sales.",
                AppSettingsReceived = r.AppSettings?.Count ?? 0,
                VendorsReceived = r.Vendors?.Count ?? 0,
                LocationsReceived = r.Locations?.Count ?? 0,
                VendorLocationAssignmentsReceived = r.VendorLocationAssignments?.Count ?? 0,
                ProductsReceived = products,
                SalesReceived = sales
            });
        });
        return app;
    }
}
