/*
 * Holds one parsed CSV product row for preview before import: the parsed fields, plus whether the
 * row is valid and, when it is not, its error text.
 */
namespace Dorderex.App.Services;

public sealed class ProductCsvImportRowPreview
{
    public int RowNumber { get; set; }
    public int LineNo { get; set; }
    public string Name { get; set; } = "";
    public string Barcode { get; set; } = "";
    public string Category { get; set; } = "";
    public string Subcategory { get; set; } = "";
    public decimal Price { get; set; }
    public int OnHand { get; set; }
    public bool IsActive { get; set; }
    public bool IsValid { get; set; }
    public string Error { get; set; } = "";
}
