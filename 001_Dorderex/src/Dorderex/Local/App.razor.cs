/*
 * Blazor root component code-behind whose only member receives the application's IConfiguration
 * through injection.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;

namespace Dorderex.Local
{
    public partial class App : ComponentBase
    {
        [Inject]
        private IConfiguration? Configuration { get; set; }
    }
}
