/*
 * Turns a nullable workspace id into a required one, throwing InvalidOperationException when it is
 * null or Guid.Empty, with the optional context appended to the message.
 */
namespace Dorderex.Core.Services;

public static class WorkspaceIdGuard
{
    public static Guid Require(Guid? workspaceId, string? context = null)
    {
        if (workspaceId.HasValue && workspaceId.Value != Guid.Empty)
            return workspaceId.Value;

        throw new InvalidOperationException(
            string.IsNullOrWhiteSpace(context)
                ? "WorkspaceId is missing."
                : $"WorkspaceId is missing ({context}).");
    }
}
