/*
 * Picks a landing path by role, with Cashier checked first: a user who is both Cashier and Admin
 * lands on POS.
 */
using System.Security.Claims;

namespace Dorderex.UI.Security;

public sealed class RoleRedirectService
{
    public string GetHomePath(ClaimsPrincipal user)
    {
        if (user.IsInRole("Cashier"))
        {
            return "/owner/pos";
        }

        if (user.IsInRole("Admin") || user.IsInRole("Manager"))
        {
            return "/owner/dashboard";
        }

        return "/";
    }
}
