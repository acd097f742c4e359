/*
 * Holds one vendor's public website settings together with its owning workspace's public identity.
 * Two computed properties sit on top of the stored values: whether the site is live now, and which
 * name to show.
 */
namespace Dorderex.App.Services;

public sealed class PublicVendorContext
{
    public Guid   WorkspaceId         { get; set; }
    public string WorkspacePublicSlug { get; set; }
    /// <summary>Display name for the owning workspace.</summary>
    public string WorkspacePublicName { get; set; } = "Vendor Market";

    public int    VendorId            { get; set; }
    public string VendorSlug          { get; set; }
    public string VendorDisplayName   { get; set; } = "Vendor";
    public string VendorBusinessName  { get; set; }

    public string? LogoUrl            { get; set; }
    public string? Description        { get; set; }

    public string? WebsiteTitle       { get; set; }
    public string? WebsiteTagline     { get; set; }
    public string? HeroImageUrl       { get; set; }
    public string? PrimaryColor       { get; set; }
    public string? AccentColor        { get; set; }

    public string? Phone              { get; set; }
    public string? Email              { get; set; }
    public string? PublicHours        { get; set; }

    public string? FacebookUrl        { get; set; }
    public string? InstagramUrl       { get; set; }
    public string? TikTokUrl          { get; set; }
    public string? YouTubeUrl         { get; set; }

    /// <summary>
    /// These flags default to true, so each section shows unless it is turned off.
    /// </summary>
    public bool ShowProducts          { get; set; } = true;
    public bool ShowContactForm       { get; set; } = true;
    public bool ShowPhone             { get; set; } = true;
    public bool ShowEmail             { get; set; } = true;

    public bool IsWebsiteEnabled      { get; set; }
    public DateTime? PaidThruUtc      { get; set; }

    /// <summary>
    /// With the site enabled, a null PaidThruUtc means no expiry; otherwise the site stays active
    /// until that UTC time has passed.
    /// </summary>
    public bool IsActiveNow =>
        IsWebsiteEnabled && (PaidThruUtc is null || PaidThruUtc.Value >= DateTime.UtcNow);

    /// <summary>
    /// Uses the first non-blank value of WebsiteTitle, VendorBusinessName, then VendorDisplayName;
    /// a blank title and business name give "Vendor" by default.
    /// </summary>
    public string DisplayName => string.IsNullOrWhiteSpace(WebsiteTitle) ? (string.IsNullOrWhiteSpace(VendorBusinessName) ? VendorDisplayName : VendorBusinessName) : WebsiteTitle;
}
