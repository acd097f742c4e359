using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Dorderex.UI.Layout.Owner;

namespace Dorderex.UI.Pages.Account.Settings;

[Authorize]
[Layout(typeof(OwnerPortalLayout))]
public partial class SettingsHardware : ComponentBase
{
}
