using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Dorderex.Tests;

/// <summary>
/// The Local start as Program.cs wires it, on a database and activation file of its own.
/// </summary>
public sealed class LocalAppFactory : WebApplicationFactory<Dorderex.Local.App>
{
    public string DataDir { get; } = Directory.CreateTempSubdirectory("dorderex-test-").FullName;

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:Default", $"Data Source={Path.Combine(DataDir, "test.db")}");
        builder.UseSetting("Licensing:ActivationStorePath", Path.Combine(DataDir, "activation.json"));
    }
}
