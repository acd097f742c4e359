/*
 * Creates an invite for a vendor and finds one by token, returning null when no valid invite
 * matches.
 */
using Dorderex.Data.Entities;

namespace Dorderex.Data.Services;

public interface IVendorInviteService
{
    Task<VendorInvite> CreateInviteAsync(Vendor vendor, string? email);
    Task<VendorInvite?> GetValidInviteAsync(string token);
}
