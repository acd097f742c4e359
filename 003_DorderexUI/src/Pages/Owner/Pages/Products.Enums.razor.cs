/*
 * Declares private enums nested in the Products component, naming its tabs and label print
 * formats.
 */
using Microsoft.AspNetCore.Components;

namespace Dorderex.UI.Pages.Owner.Pages;

public partial class Products : ComponentBase
{
    private enum ProductsTab
    {
        Products,
        Inventory,
        Csv
    }

    private enum LabelPrintType
    {
        Barcode,
        Qr
    }
}
