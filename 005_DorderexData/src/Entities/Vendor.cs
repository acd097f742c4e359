/*
 * A vendor of a workspace, optionally linked to a user by UserId. It holds contact details, a
 * commission percent and optional monthly rent. It also has a public profile section (slug,
 * descriptions, images, social links, hours) and a separate vendor website section with its own
 * paid-thru date, Stripe customer id, colors, display toggles and social links.
 */
namespace Dorderex.Data.Entities;

public class Vendor
{
    public int Id { get; set; }
    public Guid WorkspaceId { get; set; }
    public string? UserId { get; set; }
    public string DisplayName { get; set; } = "";
    public string? BusinessName { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
    /// <summary>
    /// A plain percent number; SaleItem keeps its own commission percent snapshots per line.
    /// </summary>
    public decimal CommissionPercent { get; set; }
    public decimal? MonthlyRent { get; set; }
    public bool IsActive { get; set; }
    public string? Notes { get; set; }
    public string? LogoUrl { get; set; }
    public string? PublicSlug { get; set; }
    public string? Description { get; set; }
    /// <summary>
    /// A separate text from Description; neither is filled from the other here.
    /// </summary>
    public string? PublicDescription { get; set; }
    public bool PublicProfileEnabled { get; set; }
    public bool ShowProductsOnPublicProfile { get; set; }
    public string? BannerImageUrl { get; set; }
    public string? FacebookUrl { get; set; }
    public string? InstagramUrl { get; set; }
    public string? TikTokUrl { get; set; }
    public string? WebsiteUrl { get; set; }
    public string? PublicHours { get; set; }
    /// <summary>
    /// VendorWebsiteAllowed and VendorWebsiteEnabled are two independent flags; this class does not
    /// tie one to the other.
    /// </summary>
    public bool VendorWebsiteAllowed { get; set; }
    public bool VendorWebsiteEnabled { get; set; }
    public DateTime? VendorWebsitePaidThruUtc { get; set; }
    public string? VendorWebsiteStripeCustomerId { get; set; }
    public string? VendorWebsiteTitle { get; set; }
    public string? VendorWebsiteTagline { get; set; }
    public string? VendorWebsiteHeroImageUrl { get; set; }
    public string? VendorWebsitePrimaryColor { get; set; }
    public string? VendorWebsiteAccentColor { get; set; }
    public bool VendorWebsiteShowProducts { get; set; }
    public bool VendorWebsiteShowContactForm { get; set; }
    public bool VendorWebsiteShowPhone { get; set; }
    public bool VendorWebsiteShowEmail { get; set; }
    /// <summary>
    /// A second set of social links for the website, separate from the profile's FacebookUrl,
    /// InstagramUrl and TikTokUrl.
    /// </summary>
    public string? VendorWebsiteFacebookUrl { get; set; }
    public string? VendorWebsiteInstagramUrl { get; set; }
    public string? VendorWebsiteTikTokUrl { get; set; }
    public string? VendorWebsiteYouTubeUrl { get; set; }
    public DateTime CreatedUtc { get; set; }
    public DateTime UpdatedUtc { get; set; }
}
