/*
 * Builds a Letter-size PDF sheet of product labels with QuestPDF. ZXing encodes each product's
 * code as a Code 128 barcode or a QR code, rendered as SVG. The method first expands products into
 * one table cell per copy. It then derives the column count, cell size, a font size that fits and
 * the height left for the code from the options. Finally it lays out every cell in a fixed-width
 * table, stacking optional name and price lines, the code image and a human-readable code line.
 */
using Dorderex.Data.Entities;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using ZXing;
using ZXing.Common;
using ZXing.OneD;
using ZXing.QrCode;
using ZXing.Rendering;

namespace Dorderex.Core.Labels;

public sealed class QuestPdfLabelGenerator : ILabelPdfGenerator
{
    public byte[] BuildProductLabelsPdf(
        IReadOnlyList<Product> products,
        Func<int, int> copiesByProductId,
        BarcodeLabelOptions options,
        LabelCodeType codeType)
    {
        // Copies of the same product sit next to each other, in the order of the input list.
        var cells = new List<Product>();

        foreach (var p in products)
        {
            // Clamped to 1–999, so a callback returning zero or a negative number still prints one
            // label, and no product is skipped.
            var copies = Math.Clamp(copiesByProductId(p.Id), 1, 999);

            for (var i = 0; i < copies; i++)
                cells.Add(p);
        }

        // Letter width is 8.5 inches; minus the 0.25 inch page margin on each side, that leaves
        // 8.0.
        const float pageUsableWidthIn = 8.0f;

        // Label sizes below half an inch are raised to 0.5, and a negative gap becomes zero.
        var labelWIn = Math.Max(0.5f, (float)options.LabelWidthIn);
        var labelHIn = Math.Max(0.5f, (float)options.LabelHeightIn);
        var gapIn = Math.Max(0f, (float)options.GapIn);

        var requestedCols = Math.Max(1, options.Columns);

        // Limits columns to what fits across the page. With 2.0 inch labels, floor(8/2) = 4, so
        // the default request of 3 stands. With 3.0 inch labels, floor(2.67) = 2, so a request for
        // 3 yields 2.
        var fittedCols = Math.Max(
            1,
            (int)Math.Floor(pageUsableWidthIn / labelWIn));

        var cols = Math.Min(requestedCols, fittedCols);

        // The gap is carved out of each full-width column as padding. A single column therefore
        // gets no right gap, but every row gets a bottom gap.
        var padRightIn = cols == 1 ? 0f : gapIn;
        var padBottomIn = gapIn;

        // With the defaults, the cell is 2.0 − 0.1 = 1.9 inches wide and 1.0 − 0.1 = 0.9 inches
        // high.
        var cellWIn = Math.Max(0.25f, labelWIn - padRightIn);
        var cellHIn = Math.Max(0.25f, labelHIn - padBottomIn);

        var innerPadIn = 2f / 72f; // ~2 points
        // Subtracts the inner padding above and below. With the defaults this gives 0.9 − 0.056 ≈
        // 0.844 inches.
        var usableHIn = Math.Max(0.2f, cellHIn - (innerPadIn * 2f));

        var visibleTextLines = 0;

        if (options.ShowName)
            visibleTextLines++;

        if (options.ShowPrice)
            visibleTextLines++;

        // The human-readable code line is always counted, even when name and price are hidden.
        visibleTextLines++; // scan/value line

        // The pixel setting is used as a point size here, clamped to 7–16.
        var maxFontPt = Math.Clamp(options.FontSizePx, 7, 16);
        var lineGapIn = 0.30f;

        var fittedFontPt = maxFontPt;

        // Shrinks the font until the text lines (1.35 × font size leading each) plus a 0.30 inch
        // reserve fit the usable height, stopping at 6 even if they still do not fit. With the
        // defaults, 10pt gives 3 × 0.1875 + 0.30 = 0.8625, which exceeds 0.844. At 9pt the total
        // is 0.806, so 9pt is used.
        while (fittedFontPt > 6)
        {
            var textLineHIn = (fittedFontPt * 1.35f) / 72f;
            var totalTextHeightIn = (textLineHIn * visibleTextLines) + lineGapIn;

            if (totalTextHeightIn <= usableHIn)
                break;

            fittedFontPt--;
        }

        var lineHeightIn = Math.Max(0.10f, (fittedFontPt * 1.35f) / 72f);

        // The code value line is two points smaller than the fitted font, but never below 6 (7pt
        // with the defaults).
        var humanFontPt = Math.Max(6, fittedFontPt - 2);

        var nameLineHIn = options.ShowName ? lineHeightIn : 0f;
        var priceLineHIn = options.ShowPrice ? lineHeightIn : 0f;
        var humanLineHIn = lineHeightIn;

        var textBlockHIn = nameLineHIn + priceLineHIn + humanLineHIn;

        // The code gets whatever height the text leaves, at least 0.16 inches. With the defaults
        // this is about 0.844 − 0.506 = 0.338 inches.
        var codeAreaHIn = Math.Max(0.16f, usableHIn - textBlockHIn);

        // The QR side is the code area height or 45% of the cell width, whichever is smaller,
        // capped at 0.65 inches. With the defaults, 0.45 × 1.9 = 0.855, so the side is 0.338.
        var qrSizeIn = Math.Min(
            codeAreaHIn,
            Math.Max(0.18f, cellWIn * 0.45f));

        qrSizeIn = Math.Min(qrSizeIn, 0.65f);

        // One pair of writers and one SVG renderer are shared by every cell's drawing callback.
        var barcodeWriter = new Code128Writer();
        var qrWriter = new QRCodeWriter();

        var renderer = new SvgRenderer
        {
            FontName = "Arial",
            FontSize = 12
        };

        return Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.Letter);
                page.Margin(0.25f, Unit.Inch);

                page.Content().Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        // Every column is the full label width; gaps come from cell padding inside
                        // it.
                        for (var i = 0; i < cols; i++)
                            columns.ConstantColumn(labelWIn, Unit.Inch);
                    });

                    // Cells fill each row left to right and wrap after `cols` cells; the table
                    // continues onto further pages as needed.
                    foreach (var p in cells)
                    {
                        var codeValue = ResolveBarcodeValue(p);

                        table.Cell()
                            .PaddingRight(padRightIn, Unit.Inch)
                            .PaddingBottom(padBottomIn, Unit.Inch)
                            .Height(cellHIn, Unit.Inch)
                            .Element(cell =>
                            {
                                cell.Padding(innerPadIn, Unit.Inch)
                                    .AlignMiddle()
                                    .AlignCenter()
                                    .Column(col =>
                                    {
                                        if (options.ShowName)
                                        {
                                            col.Item()
                                                .Height(nameLineHIn, Unit.Inch)
                                                .AlignCenter()
                                                .AlignMiddle()
                                                .Text(p.Name ?? "")
                                                .SemiBold()
                                                .FontSize(fittedFontPt)
                                                .ClampLines(1);
                                        }

                                        // The price is formatted as currency using the current
                                        // culture.
                                        if (options.ShowPrice)
                                        {
                                            col.Item()
                                                .Height(priceLineHIn, Unit.Inch)
                                                .AlignCenter()
                                                .AlignMiddle()
                                                .Text(p.Price.ToString("C"))
                                                .Bold()
                                                .FontSize(fittedFontPt)
                                                .ClampLines(1);
                                        }

                                        col.Item()
                                            .Height(codeAreaHIn, Unit.Inch)
                                            .AlignCenter()
                                            .AlignMiddle()
                                            .Element(code =>
                                            {
                                                // A QR code is given a fixed square box, while a
                                                // barcode stretches over the whole code area.
                                                if (codeType == LabelCodeType.QrCode)
                                                {
                                                    code.Width(qrSizeIn, Unit.Inch)
                                                        .Height(qrSizeIn, Unit.Inch)
                                                        .AlignCenter()
                                                        .AlignMiddle()
                                                        .Svg(size =>
                                                        {
                                                            // The size QuestPDF offers for the SVG is truncated
                                                            // to whole units (at least 1) and used as the
                                                            // encoding dimensions.
                                                            var w = Math.Max(1, (int)size.Width);
                                                            var h = Math.Max(1, (int)size.Height);

                                                            var matrix = qrWriter.encode(
                                                                codeValue,
                                                                BarcodeFormat.QR_CODE,
                                                                w,
                                                                h);

                                                            return renderer.Render(matrix, BarcodeFormat.QR_CODE, null).Content;
                                                        });
                                                }
                                                else
                                                {
                                                    code.AlignCenter()
                                                        .AlignMiddle()
                                                        .Svg(size =>
                                                        {
                                                            var w = Math.Max(1, (int)size.Width);
                                                            var h = Math.Max(1, (int)size.Height);

                                                            var matrix = barcodeWriter.encode(
                                                                codeValue,
                                                                BarcodeFormat.CODE_128,
                                                                w,
                                                                h);

                                                            return renderer.Render(matrix, BarcodeFormat.CODE_128, null).Content;
                                                        });
                                                }
                                            });

                                        col.Item()
                                            .Height(humanLineHIn, Unit.Inch)
                                            .AlignCenter()
                                            .AlignMiddle()
                                            .Text(codeValue)
                                            .FontSize(humanFontPt)
                                            .ClampLines(1);
                                    });

                                return cell;
                            });
                    }
                });
            });
        }).GeneratePdf();
    }

    /// <summary>
    /// Uses the trimmed Barcode value when it is not blank. Otherwise it builds "ST-" plus the ID
    /// padded to six digits, so ID 42 gives "ST-000042".
    /// </summary>
    private static string ResolveBarcodeValue(Product p)
    {
        var raw = (p.Barcode ?? "").Trim();

        return !string.IsNullOrWhiteSpace(raw)
            ? raw
            : $"ST-{p.Id:D6}";
    }
}
