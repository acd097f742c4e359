/*
 * Tracks three workspace setup milestones; IsComplete is true only when all three are met.
 */
namespace Dorderex.Core.Setup
{
    public sealed record WorkspaceSetupState(bool SettingsComplete, bool HasProducts, bool HasFirstSale)
    {
        public bool IsComplete => SettingsComplete && HasProducts && HasFirstSale;
    }
}
