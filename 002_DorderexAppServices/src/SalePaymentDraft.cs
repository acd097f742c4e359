/*
 * Pairs a payment type with an amount as an immutable value record.
 */
using Dorderex.Data.Entities;

namespace Dorderex.App.Services;

public sealed record SalePaymentDraft(PaymentType PaymentType, decimal Amount);
