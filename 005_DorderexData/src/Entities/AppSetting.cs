/*
 * Per-workspace settings for tax, receipt header and footer, an extra commission percent for items
 * not uploaded, inventory entry mode and vendor point of sale.
 */
namespace Dorderex.Data.Entities;

public class AppSetting
{
    public int Id { get; set; }
    public Guid WorkspaceId { get; set; }
    public Workspace? Workspace { get; set; }
    public decimal TaxRatePercent { get; set; }
    public string ReceiptHeader { get; set; } = "";
    public string ReceiptFooter { get; set; } = "";
    public decimal NoUploadExtraCommissionPercent { get; set; }
    /// <summary>
    /// Separate from ApplyTax, so whether tax is set up and whether it is applied are two
    /// independent flags.
    /// </summary>
    public bool IsTaxConfigured { get; set; }
    public bool ApplyTax { get; set; }
    public string InventoryEntryMode { get; set; } = "";
    public bool EnableVendorPos { get; set; }
    public DateTime UpdatedUtc { get; set; }
}
