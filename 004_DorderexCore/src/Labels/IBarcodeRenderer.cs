/*
 * Declares rendering a value as a Code 128 barcode PNG at a given pixel size and margin.
 */
namespace Dorderex.Core.Labels;

public interface IBarcodeRenderer
{
    byte[] RenderCode128Png(string value, int widthPx, int heightPx, int marginPx = 2);
}
