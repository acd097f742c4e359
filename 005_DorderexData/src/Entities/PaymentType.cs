/*
 * Payment kinds used by Sale and SalePayment. The default value is Cash, the first member.
 */
namespace Dorderex.Data.Entities;

public enum PaymentType
{
    Cash,
    Card,
    Split,
    Square,
    SquareManual,
    Other
}
