/*
 * Holds label sheet layout and content settings. The defaults are 2 by 1 inch labels in three
 * columns with a 0.1 inch gap, showing name and price.
 */
namespace Dorderex.Core.Labels;

public sealed class BarcodeLabelOptions
{
    public decimal LabelWidthIn { get; set; } = 2.0m;
    public decimal LabelHeightIn { get; set; } = 1.0m;
    public int Columns { get; set; } = 3;
    public decimal GapIn { get; set; } = 0.10m;

    public bool ShowName { get; set; } = true;
    public bool ShowPrice { get; set; } = true;

    public int BarcodeHeightPx { get; set; } = 42;
    public int FontSizePx { get; set; } = 10;
}
