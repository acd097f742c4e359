/*
 * Selects whether each label carries a linear barcode or a QR code.
 */
namespace Dorderex.Core.Labels;

public enum LabelCodeType
{
    Barcode = 0,
    QrCode = 1
}
