/*
 * Handles the owner sign-in form post. It validates the input, checks the password with lockout
 * counting, and requires the account to belong to the requested workspace when one is given and to
 * hold the Admin, Manager or Cashier role. It then signs in and redirects under /owner; every
 * failure redirects back with an error code.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.WebUtilities;
using Dorderex.Core.Security;
using Dorderex.Data;

namespace Dorderex.App.Controllers;

/// <summary>
/// The market-branded owner sign-in form of /owner-login. Errors go back to errorReturnUrl with
/// the codes that page reads (missing, invalid, notowner).
/// </summary>
[AllowAnonymous]
public sealed class PublicOwnerLoginController : Controller
{
    private readonly UserManager<ApplicationUser> _users;
    private readonly SignInManager<ApplicationUser> _signIn;

    public PublicOwnerLoginController(UserManager<ApplicationUser> users, SignInManager<ApplicationUser> signIn)
    {
        _users = users;
        _signIn = signIn;
    }

    [HttpPost("/owner/login-submit")]
    public async Task<IActionResult> Login([FromForm] string? email, [FromForm] string? password, [FromForm] bool rememberMe,
        [FromQuery] Guid? workspaceId, [FromQuery] string? returnUrl, [FromQuery] string? errorReturnUrl)
    {
        email = (email ?? "").Trim();
        IActionResult Back(string error)
        {
            var back = errorReturnUrl ?? "";
            // Only root-relative paths are accepted as the error page; "//host" and "/\host" forms
            // fall back to /owner-login. Example: "/m/login" becomes "/m/login?error=invalid".
            if (!back.StartsWith('/') || back.StartsWith("//") || back.StartsWith("/\\")) back = "/owner-login";
            return Redirect(QueryHelpers.AddQueryString(back, "error", error));
        }

        if (email.Length == 0 || string.IsNullOrEmpty(password)) return Back("missing");

        var user = await _users.FindByEmailAsync(email);
        // An unknown email and a wrong password give the same "invalid" code, and failed checks
        // count toward lockout.
        if (user == null || !(await _signIn.CheckPasswordSignInAsync(user, password, lockoutOnFailure: true)).Succeeded)
            return Back("invalid");
        // Workspace and role are checked only after the password succeeds, so "notowner" is shown
        // only to someone who knows the password.
        if ((workspaceId.HasValue && user.WorkspaceId != workspaceId.Value)
            || !(await _users.GetRolesAsync(user)).Any(r => r is DorderexRoles.Admin or DorderexRoles.Manager or DorderexRoles.Cashier))
            return Back("notowner");

        await _signIn.SignInAsync(user, rememberMe);

        var target = returnUrl ?? "";
        // Only return paths starting with /owner are followed; anything else goes to /owner, and
        // LocalRedirect throws on a non-local URL.
        return LocalRedirect(target.StartsWith("/owner", StringComparison.OrdinalIgnoreCase) && !target.StartsWith("//") ? target : "/owner");
    }
}
