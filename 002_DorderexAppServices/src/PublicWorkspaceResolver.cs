/*
 * Works out which workspace, and optionally which vendor, a public request belongs to, from the
 * request host or from values passed in. ResolveAsync reads a host under the configured root host
 * as a workspace slug and reads any other host as a verified custom domain. It merges the
 * workspace row with its optional public settings in BuildContext, then copies the result into the
 * injected PublicWorkspaceContext, so later calls on the same instance return that object without
 * querying. ResolveVendorAsync finds the workspace slug and vendor slug from overrides, the query
 * string or a two-level subdomain, and builds a separate PublicVendorContext. Each slug lookup
 * tries an exact match first, then a unique letters-and-digits-only match.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;
using Dorderex.Data.Entities;

namespace Dorderex.App.Services;

public class PublicWorkspaceResolver
{
    private readonly IDbContextFactory<AppDbContext> _dbFactory;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly PublicWorkspaceContext _currentContext;
    /// <summary>
    /// Trimmed and lowercased, with "dorderex.com" used when the setting is absent. Hosts are
    /// lowercased by NormalizeHost before the EndsWith and equality checks against this value.
    /// </summary>
    private readonly string _rootHost;

    public PublicWorkspaceResolver(
        IDbContextFactory<AppDbContext> dbFactory,
        IHttpContextAccessor httpContextAccessor,
        PublicWorkspaceContext currentContext,
        IConfiguration config)
    {
        _dbFactory = dbFactory;
        _httpContextAccessor = httpContextAccessor;
        _currentContext = currentContext;
        _rootHost = (config["Public:RootHost"] ?? "dorderex.com").Trim().ToLowerInvariant();
    }

    /// <summary>
    /// Returns null when there is no usable host, the slug matches no workspace, or the custom
    /// domain is unknown or unverified. A non-empty hostOverride takes priority over the request's
    /// own host.
    /// </summary>
    public async Task<PublicWorkspaceContext?> ResolveAsync(string? hostOverride = null)
    {
        // Once the shared context is marked public and has a workspace id, it is returned
        // unchanged, and hostOverride is ignored for the rest of that instance's life.
        if (_currentContext.IsPublicDomain && _currentContext.WorkspaceId.HasValue)
            return _currentContext;

        // A blank or malformed override normalizes to null, so the request host is used instead.
        // With no HttpContext both are null and the method returns null.
        var host = NormalizeHost(hostOverride) ?? NormalizeHost(_httpContextAccessor.HttpContext?.Request.Host.Host);
        if (string.IsNullOrWhiteSpace(host))
            return null;

        await using var db = await _dbFactory.CreateDbContextAsync();

        // Any host under the platform domain except the apex and www is treated as a subdomain
        // slug, e.g. "acme.dorderex.com" gives slug "acme"; everything else falls through to the
        // custom-domain lookup.
        if (host.EndsWith("." + _rootHost, StringComparison.OrdinalIgnoreCase) &&
            host != _rootHost &&
            host != "www." + _rootHost)
        {
            // Everything before the root host becomes the slug. A deeper host such as
            // "bob.acme.dorderex.com" gives "bob.acme", which can match only exactly or through
            // its compact form "bobacme".
            var slug = host[..^(_rootHost.Length + 1)];
            // Subdomain slugs in the public settings are checked first. Only when none matches is
            // the workspace's own PublicSlug tried.
            var subdomainSettings = await ResolveSettingsBySlugAsync(db, slug);

            var workspace = subdomainSettings == null
                ? await ResolveWorkspaceByPublicSlugAsync(db, slug)
                : await db.Workspaces
                    .AsNoTracking()
                    .FirstOrDefaultAsync(x => x.Id == subdomainSettings.WorkspaceId);

            if (workspace == null)
                return null;

            // When the workspace was found by PublicSlug, its settings row is still loaded so that
            // branding applies. The row may not exist, and BuildContext then fills in defaults.
            subdomainSettings ??= await db.WorkspacePublicSettings
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.WorkspaceId == workspace.Id);

            return SetCurrentContext(BuildContext(workspace.Id, host, workspace, subdomainSettings));
        }

        // Custom domains need an exact hostname match and IsVerified set. Include loads the
        // workspace in the same query.
        var domain = await db.WorkspaceDomains
            .AsNoTracking()
            .Include(x => x.Workspace)
            .FirstOrDefaultAsync(x => x.Hostname == host && x.IsVerified);

        if (domain?.Workspace == null)
            return null;

        var settings = await db.WorkspacePublicSettings
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.WorkspaceId == domain.WorkspaceId);

        return SetCurrentContext(BuildContext(domain.WorkspaceId, host, domain.Workspace, settings));
    }

    /// <summary>
    /// Returns null unless both slugs are found, the workspace resolves, and an active vendor with
    /// that slug belongs to it. The shared workspace context is neither read nor written.
    /// </summary>
    public async Task<PublicVendorContext?> ResolveVendorAsync(
        string? hostOverride = null,
        string? workspaceSlugOverride = null,
        string? vendorSlugOverride = null)
    {
        var host = NormalizeHost(hostOverride) ?? NormalizeHost(_httpContextAccessor.HttpContext?.Request.Host.Host);
        // Explicit overrides come first. Blank overrides become null, so the ??= below can fill
        // them from the query string.
        var workspaceSlug = NormalizeSlug(workspaceSlugOverride);
        var vendorSlug = NormalizeSlug(vendorSlugOverride);

        if (string.IsNullOrWhiteSpace(workspaceSlug) || string.IsNullOrWhiteSpace(vendorSlug))
        {
            var request = _httpContextAccessor.HttpContext?.Request;
            if (request != null)
            {
                workspaceSlug ??= NormalizeSlug(request.Query["workspace"].ToString());
                vendorSlug ??= NormalizeSlug(request.Query["vendor"].ToString());
            }
        }

        // Host form "vendor.workspace.{root host}" needs two dots more than the root host, e.g.
        // "bob.acme.dorderex.com" gives vendor "bob", workspace "acme". When it applies it replaces
        // both slugs, including one already found.
        if ((string.IsNullOrWhiteSpace(workspaceSlug) || string.IsNullOrWhiteSpace(vendorSlug)) &&
            !string.IsNullOrWhiteSpace(host) &&
            host.EndsWith("." + _rootHost, StringComparison.OrdinalIgnoreCase) &&
            host.Count(x => x == '.') >= _rootHost.Count(x => x == '.') + 2)
        {
            // Parts beyond the first two are ignored. For example, "x.bob.acme.dorderex.com" gives
            // parts ["x","bob","acme"], so the vendor is "x" and the workspace is "bob".
            var parts = host[..^(_rootHost.Length + 1)].Split('.', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length >= 2)
            {
                vendorSlug = NormalizeSlug(parts[0]);
                workspaceSlug = NormalizeSlug(parts[1]);
            }
        }

        if (string.IsNullOrWhiteSpace(workspaceSlug) || string.IsNullOrWhiteSpace(vendorSlug))
            return null;

        await using var db = await _dbFactory.CreateDbContextAsync();

        // The workspace is resolved by the same rules as the subdomain branch of ResolveAsync.
        var settings = await ResolveSettingsBySlugAsync(db, workspaceSlug);
        var workspace = settings == null
            ? await ResolveWorkspaceByPublicSlugAsync(db, workspaceSlug)
            : await db.Workspaces
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Id == settings.WorkspaceId);

        if (workspace == null)
            return null;

        settings ??= await db.WorkspacePublicSettings
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.WorkspaceId == workspace.Id);

        // The vendor slug must match exactly, with no compact fallback, and the vendor must be
        // active and in the resolved workspace.
        var vendor = await db.Vendors
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.WorkspaceId == workspace.Id
                && x.IsActive
                && x.PublicSlug == vendorSlug);

        if (vendor == null)
            return null;

        // Where ?? is used, the vendor-website field wins and the plain vendor field is the
        // fallback. The workspace slug prefers the settings' subdomain slug over
        // Workspace.PublicSlug.
        return new PublicVendorContext
        {
            WorkspaceId = workspace.Id,
            WorkspacePublicSlug = settings?.DorderexSubdomainSlug ?? workspace.PublicSlug,
            WorkspacePublicName = settings?.PublicName ?? workspace.Name,
            VendorId = vendor.Id,
            VendorSlug = vendor.PublicSlug,
            VendorDisplayName = vendor.DisplayName,
            VendorBusinessName = vendor.BusinessName,
            LogoUrl = vendor.LogoUrl,
            Description = vendor.PublicDescription ?? vendor.Description,
            WebsiteTitle = vendor.VendorWebsiteTitle,
            WebsiteTagline = vendor.VendorWebsiteTagline,
            HeroImageUrl = vendor.VendorWebsiteHeroImageUrl ?? vendor.BannerImageUrl,
            PrimaryColor = vendor.VendorWebsitePrimaryColor,
            AccentColor = vendor.VendorWebsiteAccentColor,
            ShowProducts = vendor.VendorWebsiteShowProducts,
            ShowContactForm = vendor.VendorWebsiteShowContactForm,
            ShowPhone = vendor.VendorWebsiteShowPhone,
            ShowEmail = vendor.VendorWebsiteShowEmail,
            Phone = vendor.Phone,
            Email = vendor.Email,
            PublicHours = vendor.PublicHours,
            FacebookUrl = vendor.VendorWebsiteFacebookUrl ?? vendor.FacebookUrl,
            InstagramUrl = vendor.VendorWebsiteInstagramUrl ?? vendor.InstagramUrl,
            TikTokUrl = vendor.VendorWebsiteTikTokUrl ?? vendor.TikTokUrl,
            YouTubeUrl = vendor.VendorWebsiteYouTubeUrl,
            IsWebsiteEnabled = vendor.VendorWebsiteEnabled,
            PaidThruUtc = vendor.VendorWebsitePaidThruUtc
        };
    }

    /// <summary>
    /// Copies each field into the injected instance instead of replacing it, so any other holder of
    /// that same object sees the resolved values. Returns the shared instance, not the argument.
    /// </summary>
    private PublicWorkspaceContext SetCurrentContext(PublicWorkspaceContext resolved)
    {
        _currentContext.WorkspaceId = resolved.WorkspaceId;
        _currentContext.Hostname = resolved.Hostname;
        _currentContext.IsPublicDomain = resolved.IsPublicDomain;

        _currentContext.PublicName = resolved.PublicName;
        _currentContext.PublicTagline = resolved.PublicTagline;
        _currentContext.LogoUrl = resolved.LogoUrl;
        _currentContext.HeroImageUrl = resolved.HeroImageUrl;
        _currentContext.PrimaryColor = resolved.PrimaryColor;
        _currentContext.AccentColor = resolved.AccentColor;

        _currentContext.AddressLine1 = resolved.AddressLine1;
        _currentContext.AddressLine2 = resolved.AddressLine2;
        _currentContext.City = resolved.City;
        _currentContext.State = resolved.State;
        _currentContext.PostalCode = resolved.PostalCode;
        _currentContext.Country = resolved.Country;
        _currentContext.Phone = resolved.Phone;
        _currentContext.FacebookUrl = resolved.FacebookUrl;
        _currentContext.PublicHours = resolved.PublicHours;

        _currentContext.PublicSiteMode = resolved.PublicSiteMode;
        _currentContext.PublicInventoryEnabled = resolved.PublicInventoryEnabled;
        _currentContext.VendorDirectoryEnabled = resolved.VendorDirectoryEnabled;
        _currentContext.PublicMapEnabled = resolved.PublicMapEnabled;
        _currentContext.ShowEventsOnHome = resolved.ShowEventsOnHome;
        _currentContext.ShowPublicSpacePricing = resolved.ShowPublicSpacePricing;
        _currentContext.ShowPoweredByDorderex = resolved.ShowPoweredByDorderex;
        _currentContext.DorderexSubdomainSlug = resolved.DorderexSubdomainSlug;
        _currentContext.DorderexSubdomainActive = resolved.DorderexSubdomainActive;

        return _currentContext;
    }

    private static string? NormalizeHost(string? host)
    {
        host = (host ?? "").Trim().ToLowerInvariant();

        if (string.IsNullOrWhiteSpace(host))
            return null;

        host = host.Replace("https://", "").Replace("http://", "");

        var slash = host.IndexOf('/');
        if (slash >= 0)
            host = host[..slash];

        var port = host.IndexOf(':');
        if (port >= 0)
            host = host[..port];

        host = host.Trim().TrimEnd('.');

        return string.IsNullOrWhiteSpace(host) ? null : host;
    }

    /// <summary>
    /// Tries an exact DorderexSubdomainSlug match first. Otherwise every settings row with a
    /// non-empty slug is loaded and compared in memory by compact form, and a row is returned only
    /// if exactly one matches. For example, "acme-market" compacts to "acmemarket" and matches a
    /// stored "Acme Market". Two such rows give null, and Take(2) is enough to detect that.
    /// </summary>
    private static async Task<WorkspacePublicSettings?> ResolveSettingsBySlugAsync(AppDbContext db, string slug)
    {
        var exact = await db.WorkspacePublicSettings
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.DorderexSubdomainSlug == slug);

        if (exact != null)
            return exact;

        var compactSlug = CompactSlug(slug);

        // A slug made only of punctuation, such as "--", compacts to empty and cannot match
        // anything.
        if (string.IsNullOrWhiteSpace(compactSlug))
            return null;

        var matches = (await db.WorkspacePublicSettings
                .AsNoTracking()
                .Where(x => x.DorderexSubdomainSlug != null && x.DorderexSubdomainSlug != "")
                .ToListAsync())
            .Where(x => CompactSlug(x.DorderexSubdomainSlug) == compactSlug)
            .Take(2)
            .ToList();

        return matches.Count == 1 ? matches[0] : null;
    }

    /// <summary>
    /// Uses the same exact-then-unique-compact rule as ResolveSettingsBySlugAsync, applied to
    /// Workspace.PublicSlug.
    /// </summary>
    private static async Task<Workspace?> ResolveWorkspaceByPublicSlugAsync(AppDbContext db, string slug)
    {
        var exact = await db.Workspaces
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.PublicSlug == slug);

        if (exact != null)
            return exact;

        var compactSlug = CompactSlug(slug);

        if (string.IsNullOrWhiteSpace(compactSlug))
            return null;

        var matches = (await db.Workspaces
                .AsNoTracking()
                .Where(x => x.PublicSlug != null && x.PublicSlug != "")
                .ToListAsync())
            .Where(x => CompactSlug(x.PublicSlug) == compactSlug)
            .Take(2)
            .ToList();

        return matches.Count == 1 ? matches[0] : null;
    }

    /// <summary>
    /// Keeps only letters and digits after lowercasing, so " Acme-Co 2 " becomes "acmeco2".
    /// </summary>
    private static string CompactSlug(string? value)
    {
        return new string((value ?? "").Trim().ToLowerInvariant().Where(char.IsLetterOrDigit).ToArray());
    }

    /// <summary>
    /// Trims and lowercases, and turns blank input into null so callers can treat it as missing.
    /// </summary>
    private static string? NormalizeSlug(string? value)
    {
        value = (value ?? "").Trim().ToLowerInvariant();
        return string.IsNullOrWhiteSpace(value) ? null : value;
    }

    /// <summary>
    /// Without a settings row, the site mode is "VendorMarket", inventory, directory, map and
    /// powered-by are on, events-on-home, space pricing and the subdomain are off, and the name and
    /// logo come from the workspace. Contact and address fields always come from the workspace.
    /// </summary>
    private static PublicWorkspaceContext BuildContext(
        Guid workspaceId,
        string host,
        Workspace workspace,
        WorkspacePublicSettings? settings)
    {
        return new PublicWorkspaceContext
        {
            WorkspaceId = workspaceId,
            Hostname = host,
            IsPublicDomain = true,

            PublicName = settings?.PublicName ?? workspace.Name,
            PublicTagline = settings?.PublicTagline,
            LogoUrl = settings?.LogoUrl ?? workspace.LogoUrl,
            HeroImageUrl = settings?.HeroImageUrl,
            PrimaryColor = settings?.PrimaryColor,
            AccentColor = settings?.AccentColor,
            PublicSiteMode = settings?.PublicSiteMode ?? "VendorMarket",
            PublicInventoryEnabled = settings?.PublicInventoryEnabled ?? true,
            VendorDirectoryEnabled = settings?.VendorDirectoryEnabled ?? true,
            PublicMapEnabled = settings?.PublicMapEnabled ?? true,
            ShowEventsOnHome = settings?.ShowEventsOnHome ?? false,
            ShowPublicSpacePricing = settings?.ShowPublicSpacePricing ?? false,
            ShowPoweredByDorderex = settings?.ShowPoweredByDorderex ?? true,

            Phone = workspace.Phone,
            FacebookUrl = workspace.FacebookUrl,
            PublicHours = workspace.PublicHours,

            AddressLine1 = workspace.AddressLine1,
            AddressLine2 = workspace.AddressLine2,
            City = workspace.City,
            State = workspace.State,
            PostalCode = workspace.PostalCode,
            Country = workspace.Country,

            DorderexSubdomainSlug = settings?.DorderexSubdomainSlug,
            DorderexSubdomainActive = settings?.DorderexSubdomainActive ?? false
        };
    }
}
