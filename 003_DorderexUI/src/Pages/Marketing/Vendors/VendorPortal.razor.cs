/*
 * Supplies the partial VendorPortal component with an injected IAppMode service.
 */
using Microsoft.AspNetCore.Components;
using Dorderex.Core.AppMode;

namespace Dorderex.UI.Pages.Marketing.Vendors;

public partial class VendorPortal
{
    /// <summary>
    /// Blazor sets this after construction, so constructors can't use it.
    /// </summary>
    [Inject]
    private IAppMode AppMode { get; set; } = default!;
}
