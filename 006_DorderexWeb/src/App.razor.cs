using Microsoft.AspNetCore.Components;

namespace Dorderex.Web
{
    /// <summary>
    /// Root component of the Web shell; App.razor holds its markup.
    /// </summary>
    public partial class App : ComponentBase
    {
    }
}
