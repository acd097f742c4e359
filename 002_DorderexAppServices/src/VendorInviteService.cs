/*
 * Creates and validates vendor portal invites. Each invite gets a URL-safe token from 32 random
 * bytes and expires seven days after creation. A token is valid only while it is unexpired and not
 * yet accepted.
 */
using System.Security.Cryptography;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.Data.Services;

namespace Dorderex.App.Services;

/// <summary>
/// Vendor portal invites: a random token that stays valid for 7 days until accepted.
/// </summary>
public sealed class VendorInviteService : IVendorInviteService
{
    private readonly IDbContextFactory<AppDbContext> _dbFactory;

    public VendorInviteService(IDbContextFactory<AppDbContext> dbFactory) => _dbFactory = dbFactory;

    public async Task<VendorInvite> CreateInviteAsync(Vendor vendor, string? email)
    {
        await using var db = await _dbFactory.CreateDbContextAsync();
        var now = DateTime.UtcNow;
        var invite = new VendorInvite
        {
            WorkspaceId = vendor.WorkspaceId,
            VendorId = vendor.Id,
            Email = email,
            Token = WebEncoders.Base64UrlEncode(RandomNumberGenerator.GetBytes(32)),
            CreatedUtc = now,
            ExpiresUtc = now.AddDays(7)
        };
        db.VendorInvites.Add(invite);
        await db.SaveChangesAsync();
        return invite;
    }

    public async Task<VendorInvite?> GetValidInviteAsync(string token)
    {
        // Blank tokens return null without a database query.
        if (string.IsNullOrWhiteSpace(token))
            return null;

        await using var db = await _dbFactory.CreateDbContextAsync();
        var now = DateTime.UtcNow;
        return await db.VendorInvites.AsNoTracking()
            .FirstOrDefaultAsync(x => x.Token == token && x.AcceptedUtc == null && x.ExpiresUtc > now);
    }
}
