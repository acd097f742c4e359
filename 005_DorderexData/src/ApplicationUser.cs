/*
 * Identity user extended with the workspace it belongs to, by id and by object.
 */
using Dorderex.Data.Entities;
using Microsoft.AspNetCore.Identity;

namespace Dorderex.Data;

public class ApplicationUser : IdentityUser
{
    public Guid WorkspaceId { get; set; }
    public Workspace? Workspace { get; set; }
}
