/*
 * Lists space kinds with explicit values starting at 1, including the two vendor website tiers
 * that plan IDs map to.
 */
namespace Dorderex.Core.Spaces;

public enum SpaceType
{
    Booth = 1,
    Showcase = 2,
    OutdoorSpace = 3,
    StorageSpace = 4,
    VendorWebsite = 5,
    VendorWebsitePro = 6,
    Sponsorship = 7
}
