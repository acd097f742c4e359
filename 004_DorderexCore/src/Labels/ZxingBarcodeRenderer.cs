/*
 * Renders a trimmed value as a Code 128 PNG. ZXing produces raw pixel data, and ImageSharp loads
 * it as RGBA and encodes it to PNG bytes.
 */
using ZXing;
using ZXing.Common;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.PixelFormats;

namespace Dorderex.Core.Labels;

public sealed class ZxingBarcodeRenderer : IBarcodeRenderer
{
    public byte[] RenderCode128Png(string value, int widthPx, int heightPx, int marginPx = 2)
    {
        value = (value ?? "").Trim();

        // Null or blank input returns an empty byte array instead of reaching the encoder.
        if (string.IsNullOrWhiteSpace(value))
            return Array.Empty<byte>();

        // Width and height are raised to at least 20 pixels and a negative margin becomes 0.
        // PureBarcode leaves the printed text out of the image.
        var writer = new BarcodeWriterPixelData
        {
            Format = BarcodeFormat.CODE_128,
            Options = new EncodingOptions
            {
                Width = Math.Max(20, widthPx),
                Height = Math.Max(20, heightPx),
                Margin = Math.Max(0, marginPx),
                PureBarcode = true
            }
        };

        var pixel = writer.Write(value);

        using var img = Image.LoadPixelData<Rgba32>(pixel.Pixels, pixel.Width, pixel.Height);
        using var ms = new MemoryStream();
        img.Save(ms, new PngEncoder());
        return ms.ToArray();
    }
}
