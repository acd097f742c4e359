/*
 * Plain data shapes for pushing a workspace's records and for reporting the outcome.
 * SyncPushRequest carries one list for each kind of record, with each item tagged by WorkspaceId
 * and LocalId, and each sale nests its payments and line items. SyncPushResponse answers with a
 * received count for each list, and ManualSyncResult gathers the pushed and pulled totals of a
 * manual run. None of these types holds logic of its own.
 */
using Dorderex.Data.Entities;

namespace Dorderex.App.Services.Sync;

/// <summary>
/// PushedCount is a separate property and is not computed here from the counts for each kind.
/// </summary>
public sealed class ManualSyncResult
{
    public bool Success { get; set; }
    public string Message { get; set; } = "";
    /// <summary>
    /// The Utc suffix is only a name, because a DateTime property does not enforce its Kind.
    /// </summary>
    public DateTime CompletedUtc { get; set; }

    public int PushedCount { get; set; }
    public int AppSettingsPushed { get; set; }
    public int VendorsPushed { get; set; }
    public int LocationsPushed { get; set; }
    public int VendorLocationAssignmentsPushed { get; set; }
    public int ProductsPushed { get; set; }
    public int SalesPushed { get; set; }

    public int PulledCount { get; set; }
}

/// <summary>
/// The request carries its own WorkspaceId besides the one on each item, and nothing here relates
/// the two.
/// </summary>
public sealed class SyncPushRequest
{
    public Guid WorkspaceId { get; set; }

    /// <summary>
    /// Lists start empty, so a request built in code, or read without a given list, holds an empty
    /// list instead of null and can be iterated at once.
    /// </summary>
    public List<SyncAppSettingDto> AppSettings { get; set; } = [];
    public List<SyncVendorDto> Vendors { get; set; } = [];
    public List<SyncLocationDto> Locations { get; set; } = [];
    public List<SyncVendorLocationAssignmentDto> VendorLocationAssignments { get; set; } = [];
    public List<SyncProductDto> Products { get; set; } = [];
    public List<SyncSaleDto> Sales { get; set; } = [];
}

public sealed class SyncPushResponse
{
    public bool Success { get; set; }
    public string Message { get; set; } = "";

    /// <summary>
    /// Each count matches one request list, so a caller can compare what it sent with what arrived.
    /// </summary>
    public int AppSettingsReceived { get; set; }
    public int VendorsReceived { get; set; }
    public int LocationsReceived { get; set; }
    public int VendorLocationAssignmentsReceived { get; set; }
    public int ProductsReceived { get; set; }
    public int SalesReceived { get; set; }
}

public sealed class SyncAppSettingDto
{
    public int LocalId { get; set; }
    public Guid WorkspaceId { get; set; }
    public string ReceiptHeader { get; set; } = "";
    public string ReceiptFooter { get; set; } = "";
    public decimal TaxRatePercent { get; set; }
    public bool IsTaxConfigured { get; set; }
    public bool ApplyTax { get; set; }
    public decimal NoUploadExtraCommissionPercent { get; set; }
    public bool EnableVendorPos { get; set; }
    /// <summary>
    /// InventoryEntryMode is plain text that defaults to "Manual". It is not an enum, so any string
    /// passes through.
    /// </summary>
    public string InventoryEntryMode { get; set; } = "Manual";
    public DateTime UpdatedUtc { get; set; }
}

public sealed class SyncVendorDto
{
    public int LocalId { get; set; }
    public Guid WorkspaceId { get; set; }

    public string? UserId { get; set; }
    public string DisplayName { get; set; } = "";
    public string? BusinessName { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }

    public decimal CommissionPercent { get; set; }
    /// <summary>
    /// Nullable money fields tell an unset value apart from zero, for example a MonthlyRent of null
    /// versus 0.
    /// </summary>
    public decimal? MonthlyRent { get; set; }
    public bool IsActive { get; set; }
    public string? Notes { get; set; }
    public string? LogoUrl { get; set; }

    public DateTime CreatedUtc { get; set; }
    public DateTime UpdatedUtc { get; set; }
}

public sealed class SyncLocationDto
{
    public int LocalId { get; set; }
    public Guid WorkspaceId { get; set; }

    public string LocationCode { get; set; } = "";
    public string? Type { get; set; }
    public string? PricingTier { get; set; }
    public decimal? DefaultMonthlyRent { get; set; }
    public decimal? WidthFeet { get; set; }
    public decimal? DepthFeet { get; set; }
    public string? Notes { get; set; }
    public int? SortOrder { get; set; }

    /// <summary>
    /// Every Layout field is optional, and ShowOnMap, a plain bool, defaults to false.
    /// </summary>
    public decimal? LayoutX { get; set; }
    public decimal? LayoutY { get; set; }
    public decimal? LayoutWidth { get; set; }
    public decimal? LayoutHeight { get; set; }
    public string? LayoutShape { get; set; }
    public string? LayoutColorHex { get; set; }
    public string? LayoutLabel { get; set; }
    public string? LayoutStatus { get; set; }
    public int? LayoutSortOrder { get; set; }
    public bool ShowOnMap { get; set; }

    public DateTime CreatedUtc { get; set; }
    public DateTime UpdatedUtc { get; set; }
}

public sealed class SyncVendorLocationAssignmentDto
{
    public int LocalId { get; set; }
    public Guid WorkspaceId { get; set; }

    /// <summary>
    /// VendorId and LocationId are bare integers, not nested objects, so an assignment refers to
    /// other records by number alone.
    /// </summary>
    public int VendorId { get; set; }
    public int LocationId { get; set; }

    public bool IsPrimary { get; set; }
    public DateTime? StartUtc { get; set; }
    public DateTime? EndUtc { get; set; }
    public decimal? MonthlyRentOverride { get; set; }

    public DateTime CreatedUtc { get; set; }
    public DateTime UpdatedUtc { get; set; }
}

public sealed class SyncProductDto
{
    public int LocalId { get; set; }
    public Guid WorkspaceId { get; set; }

    public int? VendorId { get; set; }
    public int? LocationId { get; set; }

    public string? Barcode { get; set; }
    public string? LookupCode { get; set; }
    public string Name { get; set; } = "";
    public string? Description { get; set; }
    public string? ImageUrl { get; set; }

    public string? Category { get; set; }
    public string? Subcategory { get; set; }

    public decimal Price { get; set; }
    public bool Taxable { get; set; }
    public int OnHand { get; set; }
    public bool IsActive { get; set; }
    /// <summary>
    /// ShowOnline and IsFeatured are nullable, so a product can leave them unset instead of false.
    /// </summary>
    public bool? ShowOnline { get; set; }
    public bool? IsFeatured { get; set; }

    public DateTime UpdatedUtc { get; set; }
}

public sealed class SyncSaleDto
{
    /// <summary>
    /// Sales use a long LocalId, while every other record kind here uses int.
    /// </summary>
    public long LocalId { get; set; }
    public Guid WorkspaceId { get; set; }

    public string SaleNumber { get; set; } = "";
    /// <summary>
    /// A sale built without setting these fields gets Cash and Paid.
    /// </summary>
    public string PaymentMethod { get; set; } = "Cash";
    public string PaymentStatus { get; set; } = "Paid";
    /// <summary>
    /// PaymentType sits on the sale as well as on each entry in Payments, so one sale can record
    /// several payments.
    /// </summary>
    public PaymentType PaymentType { get; set; }
    public string? PaymentProvider { get; set; }
    public string? ExternalPaymentReference { get; set; }
    public DateTime? PaidUtc { get; set; }

    public decimal Subtotal { get; set; }
    public decimal TaxTotal { get; set; }
    public decimal Total { get; set; }
    public decimal TipAmount { get; set; }
    public DateTime SaleUtc { get; set; }

    public List<SyncSalePaymentDto> Payments { get; set; } = [];
    public List<SyncSaleItemDto> Items { get; set; } = [];
}

public sealed class SyncSalePaymentDto
{
    public PaymentType PaymentType { get; set; }
    public decimal Amount { get; set; }
    public DateTime CreatedUtc { get; set; }
}

public sealed class SyncSaleItemDto
{
    /// <summary>
    /// ProductId is nullable, so a line can exist without a product. The snapshot fields keep the
    /// barcode, name and lookup code on the line itself.
    /// </summary>
    public int? ProductId { get; set; }
    public string BarcodeSnapshot { get; set; } = "";
    public string NameSnapshot { get; set; } = "";
    public string? LookupCodeSnapshot { get; set; }

    public int Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public bool Taxable { get; set; }
    /// <summary>
    /// LineTotal is stored as given and is not computed here from Quantity and UnitPrice.
    /// </summary>
    public decimal LineTotal { get; set; }

    public int? VendorId { get; set; }
    public int? LocationId { get; set; }

    /// <summary>
    /// Each commission value is optional and stored separately. This type does not derive the total
    /// percent or the amount from the others.
    /// </summary>
    public decimal? CommissionPercentSnapshot { get; set; }
    public decimal? StandardCommissionPercentSnapshot { get; set; }
    public decimal? NoUploadExtraCommissionPercentSnapshot { get; set; }
    public decimal? TotalCommissionPercentSnapshot { get; set; }
    public decimal? CommissionAmountSnapshot { get; set; }
    public bool IsManualVendorItem { get; set; }
}
