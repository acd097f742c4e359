using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Dorderex.Tests;

/// <summary>
/// The Web start as Program.cs wires it, on a database of its own.
/// </summary>
public sealed class WebAppFactory : WebApplicationFactory<Dorderex.Web.App>
{
    public string DataDir { get; } = Directory.CreateTempSubdirectory("dorderex-web-test-").FullName;

    protected override void ConfigureWebHost(IWebHostBuilder builder)
        => builder.UseSetting("ConnectionStrings:Default", $"Data Source={Path.Combine(DataDir, "test.db")}");
}
