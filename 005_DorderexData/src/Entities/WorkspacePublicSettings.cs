/*
 * Controls how a workspace's public site looks and what it shows. It holds a subdomain slug with
 * request and activation times, name, tagline, images, colors and site mode, plus toggles for
 * inventory, vendor directory, map, events, space pricing and the powered-by note, and a label for
 * manual card payments.
 */
namespace Dorderex.Data.Entities;

public class WorkspacePublicSettings
{
    public int Id { get; set; }
    public Guid WorkspaceId { get; set; }
    public string? DorderexSubdomainSlug { get; set; }
    public bool DorderexSubdomainActive { get; set; }
    public DateTime? DorderexSubdomainRequestedUtc { get; set; }
    public DateTime? DorderexSubdomainActivatedUtc { get; set; }
    public string? PublicName { get; set; }
    public string? PublicTagline { get; set; }
    /// <summary>
    /// A separate field from Workspace.LogoUrl; the two are not linked here.
    /// </summary>
    public string? LogoUrl { get; set; }
    public string? HeroImageUrl { get; set; }
    public string? PrimaryColor { get; set; }
    public string? AccentColor { get; set; }
    public string? PublicSiteMode { get; set; }
    public bool PublicInventoryEnabled { get; set; }
    public bool VendorDirectoryEnabled { get; set; }
    public bool PublicMapEnabled { get; set; }
    public bool ShowEventsOnHome { get; set; }
    public bool ShowPublicSpacePricing { get; set; }
    public bool ShowPoweredByDorderex { get; set; }
    public string? ManualCardPaymentName { get; set; }
    public DateTime CreatedUtc { get; set; }
    public DateTime UpdatedUtc { get; set; }
}
