using Dorderex.Data;
using Dorderex.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Dorderex.Tests;

public sealed class StartTests
{
    [Fact]
    public async Task The_Local_start_serves_the_activation_form()
    {
        // Each test builds and disposes its own Local start.
        using var app = new LocalAppFactory();

        var html = await app.CreateClient().GetStringAsync("/activate");

        Assert.Contains("Activate Dorderex Local", html);
        Assert.Contains("License key", html);
    }

    [Fact]
    public async Task A_sale_with_items_and_a_payment_round_trips_and_its_number_is_unique_per_workspace()
    {
        using var app = new LocalAppFactory();
        using var scope = app.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        var (a, b) = (new Workspace { Id = Guid.NewGuid(), Name = "A" }, new Workspace { Id = Guid.NewGuid(), Name = "B" });
        db.Workspaces.AddRange(a, b);
        // Every sale gets the same number, whatever the workspace.
        Sale New(Guid ws) => new()
        {
            WorkspaceId = ws, SaleNumber = "20260101-0001", SaleUtc = DateTime.UtcNow, Total = 5m,
            Items = { new SaleItem { WorkspaceId = ws, NameSnapshot = "Mug", Quantity = 1, UnitPrice = 5m, LineTotal = 5m } },
            Payments = { new SalePayment { WorkspaceId = ws, PaymentType = PaymentType.Cash, Amount = 5m } }
        };
        db.Sales.AddRange(New(a.Id), New(b.Id));
        // The same number in two workspaces saves without conflict.
        await db.SaveChangesAsync();
        // Cleared so the read below comes from the database, not from the tracked instances.
        db.ChangeTracker.Clear();

        var sale = await db.Sales.Include(s => s.Items).Include(s => s.Payments).SingleAsync(s => s.WorkspaceId == a.Id);
        Assert.Equal(("Mug", 5m), (sale.Items.Single().NameSnapshot, sale.Payments.Single().Amount));
        db.Sales.Add(New(a.Id));
        // A second sale with that number in workspace A fails on save.
        await Assert.ThrowsAsync<DbUpdateException>(() => db.SaveChangesAsync());
    }
}
