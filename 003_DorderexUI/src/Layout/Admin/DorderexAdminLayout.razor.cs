using Microsoft.AspNetCore.Components;
using Dorderex.UI.Layout;

namespace Dorderex.UI.Layout.Admin;

public partial class DorderexAdminLayout : LayoutComponentBase
{
}
