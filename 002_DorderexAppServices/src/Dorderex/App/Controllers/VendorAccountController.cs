/*
 * Handles the vendor portal's two form posts. Accepting an invite checks the passwords, then looks
 * up a valid invite and its vendor in the invite's workspace. It creates an account from the
 * invite email with the Vendor role, links it to the vendor, stamps the invite accepted and signs
 * in. Signing in checks the password with lockout and then the Vendor role; both posts send
 * failures back with an error code in the query string.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;
using Dorderex.Data.Services;

namespace Dorderex.App.Controllers;

/// <summary>
/// Form posts of the vendor portal: accepting an invite and signing in.
/// </summary>
[AllowAnonymous]
public sealed class VendorAccountController : Controller
{
    private readonly UserManager<ApplicationUser> _users;
    private readonly SignInManager<ApplicationUser> _signIn;
    private readonly IVendorInviteService _invites;
    private readonly AppDbContext _db;

    public VendorAccountController(UserManager<ApplicationUser> users, SignInManager<ApplicationUser> signIn, IVendorInviteService invites, AppDbContext db)
    {
        _users = users;
        _signIn = signIn;
        _invites = invites;
        _db = db;
    }

    /// <summary>
    /// Creates the invited vendor's login (invite email, Vendor role, linked to the vendor row),
    /// marks the invite accepted and signs the vendor in.
    /// </summary>
    [HttpPost("/vendor/accept-invite-submit")]
    public async Task<IActionResult> AcceptInvite([FromForm] string? token, [FromForm] string? password, [FromForm] string? confirmPassword)
    {
        // Error redirects always return to the accept page and carry the token back so the form
        // can be retried; the message entry is dropped when it is null.
        IActionResult Back(string error, string? message = null) => Redirect(QueryHelpers.AddQueryString("/vendor/accept-invite",
            new Dictionary<string, string?> { ["token"] = token ?? "", ["error"] = error, ["message"] = message }.Where(x => x.Value != null)));

        // The password checks come before the invite lookup, so bad input never reaches the
        // database.
        if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(confirmPassword)) return Back("missing");
        if (password.Length < 6) return Back("short");
        if (password != confirmPassword) return Back("mismatch");

        var invite = await _invites.GetValidInviteAsync(token ?? "");
        // The vendor must exist in the invite's workspace. It is loaded tracked so that the UserId
        // change below is saved.
        var vendor = invite is null ? null : await _db.Vendors.FirstOrDefaultAsync(x => x.Id == invite.VendorId && x.WorkspaceId == invite.WorkspaceId);
        if (invite is null || vendor is null) return Back("invalid");

        // The invite email becomes both user name and email, already confirmed; a null email
        // becomes empty and is left to CreateAsync to accept or reject.
        var email = (invite.Email ?? "").Trim();
        var user = new ApplicationUser { UserName = email, Email = email, WorkspaceId = invite.WorkspaceId, EmailConfirmed = true, LockoutEnabled = true };
        var create = await _users.CreateAsync(user, password);
        // Identity's error descriptions are joined into one message for the page.
        if (!create.Succeeded) return Back("account", string.Join(" ", create.Errors.Select(e => e.Description)));
        await _users.AddToRoleAsync(user, "Vendor");

        // The vendor link and the invite's AcceptedUtc are saved together after the account
        // exists. Setting AcceptedUtc makes GetValidInviteAsync reject the token from then on.
        vendor.UserId = user.Id;
        (await _db.VendorInvites.FirstAsync(x => x.Id == invite.Id)).AcceptedUtc = DateTime.UtcNow;
        await _db.SaveChangesAsync();

        // Sign-in after an invite is always persistent, unlike the login form, which follows
        // rememberMe.
        await _signIn.SignInAsync(user, isPersistent: true);
        return LocalRedirect("/vendor");
    }

    /// <summary>
    /// Signs in an account holding the Vendor role. Errors go back to errorReturnUrl (a local path
    /// or this host) with an error code and the email.
    /// </summary>
    [HttpPost("/vendor/login-submit")]
    public async Task<IActionResult> Login([FromForm] string? email, [FromForm] string? password, [FromForm] bool rememberMe, [FromQuery] string? returnUrl, [FromQuery] string? errorReturnUrl)
    {
        email = (email ?? "").Trim();
        IActionResult Back(string error)
        {
            var back = errorReturnUrl ?? "";
            // An absolute URL is accepted only when its authority equals the request host.
            // Otherwise only root-relative paths that are not "//" or "/\" forms pass, and
            // anything else becomes /vendor/login.
            var sameHost = Uri.TryCreate(back, UriKind.Absolute, out var abs) && abs.Authority == Request.Host.Value;
            if (!sameHost && !(back.StartsWith('/') && !back.StartsWith("//") && !back.StartsWith("/\\"))) back = "/vendor/login";
            // The trimmed email is sent back along with the error code so the form can refill it.
            return Redirect(QueryHelpers.AddQueryString(back, new Dictionary<string, string?> { ["error"] = error, ["email"] = email }));
        }

        if (email.Length == 0 || string.IsNullOrEmpty(password)) return Back("missing");

        var user = await _users.FindByEmailAsync(email);
        if (user == null || !(await _signIn.CheckPasswordSignInAsync(user, password, lockoutOnFailure: true)).Succeeded)
            return Back("invalid");
        // The role is checked after the password, and an account without the Vendor role gets
        // "notvendor".
        if (!await _users.IsInRoleAsync(user, "Vendor")) return Back("notvendor");

        await _signIn.SignInAsync(user, rememberMe);
        var target = returnUrl ?? "";
        // Any root-relative return path is followed here, not only paths under /vendor.
        return LocalRedirect(target.StartsWith('/') && !target.StartsWith("//") && !target.StartsWith("/\\") ? target : "/vendor");
    }
}
