/*
 * Adds a product typed in by the vendor to the workspace inventory and then puts it in the current
 * cart. It checks the barcode, name and price, and, when vendor setup exists, it also needs a
 * booth location. A lookup code is built from that location's code and an optional vendor item
 * number. It rejects a barcode or lookup code already used in the workspace, saves the product,
 * adds it to the cart by barcode and recomputes the totals.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Dorderex.App.Services;
using Dorderex.Core.POS;
using Dorderex.Data;

namespace Dorderex.UI.Pages.Vendor.Pages;

[VendorPos.RenderModeServer]
public partial class VendorPos :  ComponentBase, IDisposable
{
    /// <summary>
    /// When applied to the partial class, this nested attribute makes the POS page run with
    /// interactive server rendering.
    /// </summary>
    private sealed class RenderModeServerAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }

    /* ===================== Manual product add ===================== */
    private async Task CreateProductAndAdd()
    {
        // Stops a second run while another operation is busy or a sale is completing. The flag is
        // set before any await, so double clicks are ignored.
        if (IsBusy || IsCompleting) return;

        IsBusy = true;
        ClearStatus();

        try
        {
            var barcode = (NewProductBarcode ?? "").Trim();
            var name = (NewProductName ?? "").Trim();

            if (string.IsNullOrWhiteSpace(barcode))
            {
                SetStatusBad("Barcode is required.");
                return;
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                SetStatusBad("Product name is required.");
                return;
            }

            // Both zero and negative prices are rejected.
            if (NewProductPrice <= 0m)
            {
                SetStatusBad("Enter a valid price.");
                return;
            }

            int? finalLocationId = null;
            string? finalVendorItemNumber = null;
            string? finalLookupCode = null;

            // Vendor builds its own lookup code from the selected location + vendor item number.
            if (HasVendorSetup)
            {
                // With vendor setup, a location is required but the vendor item number is
                // optional.
                if (!NewProductLocationId.HasValue)
                {
                    SetStatusBad("Select a location / booth.");
                    return;
                }

                // The id is resolved against the location options already loaded on the page, not
                // the database. An id missing from that list gives the "not found" message.
                var location = _locationOptions.FirstOrDefault(x => x.Id == NewProductLocationId.Value);

                if (location is null)
                {
                    SetStatusBad("Selected location was not found.");
                    return;
                }

                finalLocationId = location.Id;

                finalVendorItemNumber = string.IsNullOrWhiteSpace(NewProductVendorItemNumber)
                    ? null
                    : NewProductVendorItemNumber.Trim();

                // Without an item number, no lookup code is built and the product is saved with a
                // null lookup code.
                if (!string.IsNullOrWhiteSpace(finalVendorItemNumber))
                {
                    finalLookupCode = VendorTagCode.Build(location.LocationCode, finalVendorItemNumber);
                }
            }

            await using var db = await DbFactory.CreateDbContextAsync();

            // Barcode uniqueness applies only within this workspace. The check is a separate query
            // from the insert below.
            var exists = await db.Products.AnyAsync(x =>
                x.WorkspaceId == _workspaceId &&
                x.Barcode == barcode);

            if (exists)
            {
                SetStatusBad("That barcode already exists.");
                return;
            }

            // The lookup code is checked only when one was computed, because null lookup codes are
            // never compared.
            if (!string.IsNullOrWhiteSpace(finalLookupCode))
            {
                var lookupExists = await db.Products.AnyAsync(x =>
                    x.WorkspaceId == _workspaceId &&
                    x.LookupCode == finalLookupCode);

                if (lookupExists)
                {
                    SetStatusBad("That lookup code already exists.");
                    return;
                }
            }

            var p = new Dorderex.Data.Entities.Product
            {
                WorkspaceId = _workspaceId,
                Name = name,
                Barcode = barcode,
                Price = NewProductPrice,
                Taxable = NewProductTaxable,
                OnHand = 0,

                IsActive = true,
                ShowOnline = true,

                // Vendor assignment plus optional location + vendor item number / computed lookup code.
                VendorId = _vendorId,
                LocationId = finalLocationId,
                VendorItemNumber = finalVendorItemNumber,
                LookupCode = finalLookupCode,

                CreatedUtc = DateTime.UtcNow,
                UpdatedUtc = DateTime.UtcNow
            };

            db.Products.Add(p);
            await db.SaveChangesAsync();

            // The cart is pointed at this workspace before the new product is looked up by its
            // barcode.
            Cart.SetWorkspace(_workspaceId);

            // The product is already saved at this point, so a failed cart add still leaves it in
            // inventory. The service's message is shown, or a default one when the message is
            // blank.
            var (ok, msg) = await Cart.AddByBarcodeForVendorAsync(_workspaceId, _vendorId, barcode);

            // The modal closes whatever the cart outcome was.
            ShowAddModal = false;

            if (ok) SetStatusOk("Added to inventory and cart.");
            else SetStatusBad(string.IsNullOrWhiteSpace(msg) ? "Saved product, but it was not added to the cart." : msg);

            // Totals and discount display are refreshed after the cart changes.
            Totals = await Cart.ComputeTotalsAsync();
            RecalcDiscountUi();
        }
        finally
        {
            // Runs on every early validation return as well, so the page is never left busy. Focus
            // goes back to the scanner, and the page re-renders through InvokeAsync.
            IsBusy = false;
            RequestScanFocus();
            await InvokeAsync(StateHasChanged);
        }
    }
}
