/*
 * Extension methods that turn the Admin, Manager and Cashier role checks into named capability
 * checks for UI code. Admin passes every check. Manager passes every check except user management
 * and billing. Cashier passes only the POS check and its own role check. A user with none of these
 * roles fails all of them.
 */
using System.Security.Claims;

namespace Dorderex.UI.Security;

public static class DorderexPermissions
{
    public static bool IsAdmin(this ClaimsPrincipal user)
        => user.IsInRole("Admin");

    public static bool IsManager(this ClaimsPrincipal user)
        => user.IsInRole("Manager");

    public static bool IsCashier(this ClaimsPrincipal user)
        => user.IsInRole("Cashier");

    /// <summary>
    /// Most owner-area checks share this Admin-or-Manager rule, so widening one area means editing
    /// only that method.
    /// </summary>
    public static bool CanAccessOwnerDashboard(this ClaimsPrincipal user)
        => user.IsInRole("Admin") || user.IsInRole("Manager");

    public static bool CanUsePos(this ClaimsPrincipal user)
        => user.IsInRole("Admin")
           || user.IsInRole("Manager")
           || user.IsInRole("Cashier");

    public static bool CanManageProducts(this ClaimsPrincipal user)
        => user.IsInRole("Admin") || user.IsInRole("Manager");

    public static bool CanViewSalesArea(this ClaimsPrincipal user)
        => user.IsInRole("Admin") || user.IsInRole("Manager");

    public static bool CanManageVendors(this ClaimsPrincipal user)
        => user.IsInRole("Admin") || user.IsInRole("Manager");

    public static bool CanViewReports(this ClaimsPrincipal user)
        => user.IsInRole("Admin") || user.IsInRole("Manager");

    public static bool CanManageSettings(this ClaimsPrincipal user)
        => user.IsInRole("Admin") || user.IsInRole("Manager");

    public static bool CanManageUsers(this ClaimsPrincipal user)
        => user.IsInRole("Admin");

    public static bool CanManageBilling(this ClaimsPrincipal user)
        => user.IsInRole("Admin");
}
