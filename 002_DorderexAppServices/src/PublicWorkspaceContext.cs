using Dorderex.App.Services;

namespace Dorderex.App.Services;

/// <summary>
/// Public branding and settings of a workspace, used to render its public site.
/// </summary>
public class PublicWorkspaceContext
{
    public Guid?   WorkspaceId            { get; set; }
    public string  Hostname               { get; set; }
    /// <summary>
    /// This default matches the default workspace name in PublicVendorContext.
    /// </summary>
    public string  PublicName             { get; set; } = "Vendor Market";
    public bool    IsPublicDomain         { get; set; }

    public string? PublicTagline          { get; set; }
    public string? LogoUrl                { get; set; }
    public string? HeroImageUrl           { get; set; }
    public string? PrimaryColor           { get; set; }
    public string? AccentColor            { get; set; }

    public bool    PublicInventoryEnabled { get; set; }
    public bool    VendorDirectoryEnabled { get; set; }
    public bool    PublicMapEnabled       { get; set; }
    public bool    ShowEventsOnHome       { get; set; }
    public bool    ShowPublicSpacePricing { get; set; }
    public bool    ShowPoweredByDorderex   { get; set; }

    /// <summary>
    /// Only "VendorMarket" and "OwnerStore" are recognised. Any other value leaves both mode flags
    /// below false.
    /// </summary>
    public string  PublicSiteMode         { get; set; } = "VendorMarket";
    /// <summary>
    /// The mode is compared ignoring case, so "ownerstore" also selects owner-store mode.
    /// </summary>
    public bool    IsVendorMarketMode     => string.Equals(PublicSiteMode, "VendorMarket", StringComparison.OrdinalIgnoreCase);
    public bool    IsOwnerStoreMode       => string.Equals(PublicSiteMode, "OwnerStore",   StringComparison.OrdinalIgnoreCase);

    public string? AddressLine1           { get; set; }
    public string? AddressLine2           { get; set; }
    public string? City                   { get; set; }
    public string? State                  { get; set; }
    public string? PostalCode             { get; set; }
    public string? Country                { get; set; }

    public string? Phone                  { get; set; }
    public string? FacebookUrl            { get; set; }

    // Free-form text, shown as entered. Owners can
    // write "Mon–Sat 9am–6pm" or "By appointment" without us parsing it.
    public string? PublicHours            { get; set; }

    public string? DorderexSubdomainSlug   { get; set; }
    /// <summary>
    /// DorderexSubdomainUrl is built from the slug alone and does not read this flag. A slug that is
    /// set but inactive still yields a URL.
    /// </summary>
    public bool    DorderexSubdomainActive { get; set; }

    /// <summary>
    /// Computed: the subdomain URL if a subdomain slug is set, otherwise null.
    /// </summary>
    public string? DorderexSubdomainUrl    => string.IsNullOrWhiteSpace(DorderexSubdomainSlug)
        ? null
        : $"https://{DorderexSubdomainSlug}.dorderex.example";
}
