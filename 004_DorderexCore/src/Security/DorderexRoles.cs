/*
 * Defines role name constants and comma-joined groups of them. For example, AllStaff is
 * "Admin,Manager,Cashier", while PlatformOnly holds only DorderexAdmin.
 */
namespace Dorderex.Core.Security;

public static class DorderexRoles
{
    public const string Admin = "Admin";
    public const string Manager = "Manager";
    public const string Cashier = "Cashier";

    public const string DorderexAdmin = "DorderexAdmin";

    public const string AdminOnly = Admin;
    public const string OwnerOps = Admin + "," + Manager;
    public const string AllStaff = Admin + "," + Manager + "," + Cashier;

    public const string PlatformOnly = DorderexAdmin;
}
