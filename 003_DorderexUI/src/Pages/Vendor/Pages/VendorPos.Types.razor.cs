/*
 * Holds the point-of-sale component's nested data shapes: printed receipt lines, cart lines for
 * catalog or manual items, and per-vendor commission settings.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System;using Dorderex.UI.Layout.Vendor;
namespace Dorderex.UI.Pages.Vendor.Pages;public partial class VendorPos:ComponentBase,IDisposable{
/// <summary>
/// A nullable ProductId and a nullable ManualKey let one cart line carry either a catalog product
/// id or a manual-entry key.
/// </summary>
private record ReceiptLine(string Name,int Qty,decimal LineTotal);private sealed class UiLine{public string Key{get;init;}="";public bool IsManual{get;init;}public int? ProductId{get;init;}public string Name{get;init;}="";public string Barcode{get;init;}="";public Guid? ManualKey{get;init;}public decimal UnitPrice{get;init;}public int Quantity{get;init;}public DateTime AddedUtc{get;init;}public bool Taxable{get;init;}public string VendorName{get;init;}public string LocationCode{get;init;}
/// <summary>
/// The subtotal is recomputed on each read and rounded to cents away from zero, so 0.125 × 3 =
/// 0.375 becomes 0.38.
/// </summary>
public string? LookupCode{get;init;}public decimal LineSubtotal=>Math.Round(UnitPrice*Quantity,2,MidpointRounding.AwayFromZero);}private sealed class DerivedVendorInfo{public int VendorId{get;init;}public string VendorName{get;init;}="";public string LocationCode{get;init;}="";public decimal StandardCommissionPercent{get;init;}public decimal NoUploadExtraCommissionPercent{get;init;}}
}
