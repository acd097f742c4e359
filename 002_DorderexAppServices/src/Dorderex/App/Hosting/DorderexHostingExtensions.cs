/*
 * Registers the app's services and builds its request pipeline at startup. AddDorderexCore reads
 * the 'Default' connection string, uses LooksLikeSqliteConnectionString to choose SQLite or SQL
 * Server, and registers the database context, domain services, Identity and MVC.
 * InitializeDorderexDatabaseAsync must run on a provider built from that registration, since it
 * resolves the context and the role manager from a fresh scope. UseDorderex then adds middleware
 * and endpoints in the order that sign-in and antiforgery checks depend on.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Dorderex.App.Services;
using Dorderex.Core.Labels;
using Dorderex.Core.Security;
using Dorderex.Core.Services;
using Microsoft.AspNetCore.Components;
using Dorderex.Data;
using Dorderex.Data.Entities;

namespace Dorderex.App.Hosting;

public static class DorderexHostingExtensions
{
    /// <summary>
    /// Returns the same collection so calls can be chained, and throws while services are being
    /// registered, before any request is served, if the connection string is absent.
    /// </summary>
    public static IServiceCollection AddDorderexCore(this IServiceCollection services, IConfiguration config)
    {
        services.AddRazorComponents()
            .AddInteractiveServerComponents();

        // 52_428_800 bytes is 50 × 1024 × 1024, the largest multipart body that is read as a form.
        services.Configure<Microsoft.AspNetCore.Http.Features.FormOptions>(o =>
        {
            // 50 MB upload limit
            o.MultipartBodyLengthLimit = 52_428_800;
        });

        var cs = config.GetConnectionString("Default")
                 ?? throw new InvalidOperationException("Missing connection string 'Default'.");

        // The provider is chosen once, so the pooled context and the factory below always use the
        // same one.
        var isSqlite = LooksLikeSqliteConnectionString(cs);

        // The pool keeps up to 1024 context instances for reuse. SQL Server migrations are looked
        // up in the Dorderex.App assembly instead of the assembly that declares AppDbContext.
        services.AddDbContextPool<AppDbContext>(opt =>
        {
            if (isSqlite)
                opt.UseSqlite(cs);
            else
                opt.UseSqlServer(cs, x => x.MigrationsAssembly("Dorderex.App"));
        }, poolSize: 1024);

        // A second, separate pool with the same options, for code that creates its own short-lived
        // contexts through IDbContextFactory instead of taking the scoped one.
        services.AddPooledDbContextFactory<AppDbContext>(opt =>
        {
            if (isSqlite)
                opt.UseSqlite(cs);
            else
                opt.UseSqlServer(cs, x => x.MigrationsAssembly("Dorderex.App"));
        }, poolSize: 1024);

        services.AddHttpContextAccessor();
        services.AddScoped<IBillingGate, BillingGate>();
        services.AddScoped<WorkspaceContext>();
        services.AddScoped<ProductsService>();
        services.AddScoped<CsvImportService>();
        services.AddScoped<WorkspaceProvisioningService>();
        services.AddScoped<CartService>();
        services.AddScoped<SetupStatusService>();
        services.AddScoped<Dorderex.Data.Services.IVendorInviteService, VendorInviteService>();
        services.AddScoped<IBarcodeRenderer, ZxingBarcodeRenderer>();
        services.AddScoped<ILabelPdfGenerator, QuestPdfLabelGenerator>();
        services.AddMemoryCache();
        services.AddScoped<WorkspaceSetupEvaluator>();
        services.AddScoped<WorkspaceSetupCache>();
        services.AddScoped<PublicWorkspaceContext>();
        services.AddScoped<PublicWorkspaceResolver>();
        services.AddScoped<SystemSettingsService>();
        services.AddScoped<ProductCsvImportService>();
        services.AddScoped<VendorPayoutStatementService>();
        services.AddScoped<EmailSender>();
        // Both interfaces resolve through the concrete registration, so within one scope they
        // share a single EmailSender instance.
        services.AddScoped<IEmailSender>(sp => sp.GetRequiredService<EmailSender>());
        services.AddScoped<IAppEmailSender>(sp => sp.GetRequiredService<EmailSender>());
        // Pages call their own server, also under a workspace's *.localhost name, which resolves to this machine.
        services.AddScoped(sp => new HttpClient(new SocketsHttpHandler
        {
            ConnectCallback = async (c, ct) =>
            {
                var socket = new System.Net.Sockets.Socket(System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp) { NoDelay = true };
                await socket.ConnectAsync(c.DnsEndPoint.Host.EndsWith(".localhost", StringComparison.OrdinalIgnoreCase)
                    ? new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, c.DnsEndPoint.Port) : c.DnsEndPoint, ct);
                // ownsSocket: true makes disposing the stream close the socket as well.
                return new System.Net.Sockets.NetworkStream(socket, ownsSocket: true);
            }
        }) { BaseAddress = new Uri(sp.GetRequiredService<NavigationManager>().BaseUri) });

        // Identity
        services.AddIdentity<ApplicationUser, IdentityRole>(options =>
    {
        // Only the minimum length of 8 is enforced, since every character-class rule is turned
        // off, and no two accounts may share an email.
        options.User.RequireUniqueEmail = true;
        options.Password.RequiredLength = 8;
        options.Password.RequireNonAlphanumeric = false;
        options.Password.RequireUppercase = false;
        options.Password.RequireLowercase = false;
        options.Password.RequireDigit = false;
    })
    .AddEntityFrameworkStores<AppDbContext>()
    .AddDefaultTokenProviders();

        // Redirect unauthenticated users to /login
        services.ConfigureApplicationCookie(options =>
        {
            options.LoginPath = "/login";
            options.LogoutPath = "/logout";
            // Requests that are denied go to the same login page as unauthenticated ones.
            options.AccessDeniedPath = "/login";
        });

        // Pick up controllers from this assembly too
        services.AddControllersWithViews().AddApplicationPart(typeof(DorderexHostingExtensions).Assembly);
        services.AddAntiforgery();

        services.AddAuthorization();
        services.AddCascadingAuthenticationState();

        return services;
    }

    /// <summary>
    /// Creates the database from the model on first start and the roles the code names.
    /// </summary>
    public static async Task InitializeDorderexDatabaseAsync(this IServiceProvider services)
    {
        // AppDbContext and RoleManager are registered as scoped, so they are resolved from a scope
        // created here.
        using var scope = services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        if (db.Database.IsSqlite())
        {
            // For a file database, the folder named in Data Source must exist before SQLite can
            // create the file. A bare file name gives an empty directory, and then nothing is
            // created.
            var dir = Path.GetDirectoryName(new Microsoft.Data.Sqlite.SqliteConnectionStringBuilder(db.Database.GetConnectionString()).DataSource);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
        }
        // EnsureCreated builds the schema from the model only if the database does not exist. An
        // existing database is left unchanged, and no migrations are applied.
        await db.Database.EnsureCreatedAsync();

        var roles = scope.ServiceProvider.GetRequiredService<RoleManager<IdentityRole>>();
        // Each role is created only if it is missing, so running this on every start adds nothing
        // twice. 'Vendor' is named by a literal.
        foreach (var role in new[] { DorderexRoles.Admin, DorderexRoles.Manager, DorderexRoles.Cashier, DorderexRoles.DorderexAdmin, "Vendor" })
        {
            if (!await roles.RoleExistsAsync(role))
                await roles.CreateAsync(new IdentityRole(role));
        }
    }

    /// <summary>
    /// The request pipeline both starts share: static files, sign-in, antiforgery, controllers and
    /// the interactive UI with the pages of Dorderex.UI.
    /// </summary>
    public static WebApplication UseDorderex<TApp>(this WebApplication app, params System.Reflection.Assembly[] uiAssemblies)
    {
        // Authentication runs before authorization so the user is known, antiforgery follows both,
        // and endpoints are mapped last.
        app.MapStaticAssets();
        app.UseStaticFiles();
        app.UseAuthentication();
        app.UseAuthorization();
        app.UseAntiforgery();
        app.MapControllers();
        // The extra assemblies let the router find routable components outside TApp's assembly.
        app.MapRazorComponents<TApp>()
            .AddInteractiveServerRenderMode()
            .AddAdditionalAssemblies(uiAssemblies);
        return app;
    }

    /// <summary>
    /// Any SQL Server style key rules SQLite out. Otherwise the string must start with Data Source=
    /// or Filename= and contain .db, .sqlite or :memory:. For example, 'Data Source=app.db' gives
    /// true, 'Data Source=srv;Initial Catalog=x' gives false, and 'Data Source=srv' gives false
    /// because it names no file type. Null or blank input gives false, which sends AddDorderexCore
    /// to SQL Server.
    /// </summary>
    public static bool LooksLikeSqliteConnectionString(string? connectionString)
    {
        if (string.IsNullOrWhiteSpace(connectionString))
            return false;

        var cs = connectionString.Trim();

        if (cs.Contains("Initial Catalog=", StringComparison.OrdinalIgnoreCase) ||
            cs.Contains("Trusted_Connection=", StringComparison.OrdinalIgnoreCase) ||
            cs.Contains("Integrated Security=", StringComparison.OrdinalIgnoreCase) ||
            cs.Contains("MultipleActiveResultSets=", StringComparison.OrdinalIgnoreCase) ||
            cs.Contains("TrustServerCertificate=", StringComparison.OrdinalIgnoreCase) ||
            cs.Contains("Encrypt=", StringComparison.OrdinalIgnoreCase) ||
            cs.Contains("User Id=", StringComparison.OrdinalIgnoreCase) ||
            cs.Contains("User ID=", StringComparison.OrdinalIgnoreCase) ||
            cs.Contains("User=", StringComparison.OrdinalIgnoreCase) ||
            cs.Contains("Password=", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        var startsLikeSqlite =
            cs.StartsWith("Data Source=", StringComparison.OrdinalIgnoreCase) ||
            cs.StartsWith("Filename=", StringComparison.OrdinalIgnoreCase);

        if (!startsLikeSqlite)
            return false;

        return cs.Contains(".db", StringComparison.OrdinalIgnoreCase) ||
               cs.Contains(".sqlite", StringComparison.OrdinalIgnoreCase) ||
               cs.Contains(":memory:", StringComparison.OrdinalIgnoreCase);
    }
}
