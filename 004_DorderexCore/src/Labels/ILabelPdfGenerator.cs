/*
 * Declares building a PDF of product labels, with each product's copy count supplied by a callback
 * keyed by product ID.
 */
using Dorderex.Data.Entities;

namespace Dorderex.Core.Labels;

public interface ILabelPdfGenerator
{
    byte[] BuildProductLabelsPdf(
        IReadOnlyList<Product> products,
        Func<int, int> copiesByProductId,
        BarcodeLabelOptions options,
        LabelCodeType codeType);
}
