/*
 * Loads everything the vendor products page needs in one pass: the vendor context, whether the
 * vendor website is active, the billing plan and its product limit, the vendor's products, usable
 * locations and a default location, and category and subcategory choices. After these are built,
 * the subcategory list is rebuilt and the filter is applied. Any exception becomes a page error
 * message, and the loading overlay and flag are reset whether the load succeeds, fails or returns
 * early.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Dorderex.Core.Payments;
using Dorderex.Data;
using Dorderex.Data.Entities;

namespace Dorderex.UI.Pages.Vendor.Pages;

public partial class VendorProducts : ComponentBase
{
    /// <summary>
    /// Both error messages are cleared first so that errors from an earlier load do not stay on
    /// screen.
    /// </summary>
    private async Task LoadAsync()
    {
        LoadingState.Show("Dorderex is preparing your data.");
        ProductPageErrorMessage = null;
        ProductModalErrorMessage = null;
        IsLoading = true;

        try
        {
            // Returning here still runs the finally block, so the overlay is hidden.
            if (!await EnsureVendorContextAsync())
            {
                ProductPageErrorMessage = "Vendor context could not be resolved.";
                return;
            }

            await using var db = await DbFactory.CreateDbContextAsync();

            var wid = _vendorCtx.WorkspaceId;
            var vendorId = _vendorCtx.VendorId;
            _workspaceId = wid;
            _vendorId = vendorId;
            // Active means enabled and either no paid-through date or one not yet past; a null
            // date counts as active.
            VendorWebsiteActive =
                _vendorCtx.Vendor.VendorWebsiteEnabled &&
                (!_vendorCtx.Vendor.VendorWebsitePaidThruUtc.HasValue ||
                 _vendorCtx.Vendor.VendorWebsitePaidThruUtc.Value >= DateTime.UtcNow);

            BillingEntitlements entitlements = await BillingGate.GetEntitlementsAsync(wid);
            // The plan is normalized before it is used to look up the product limit.
            CurrentPlan = NormalizePlan(entitlements.MonthlyPlan);
            VendorProductLimit = GetVendorProductLimit(CurrentPlan);

            // Read-only query; each product carries its location, sorted by name.
            All = await db.Products.AsNoTracking()
                .Include(x => x.Location)
                .Where(x => x.WorkspaceId == wid && x.VendorId == vendorId)
                .OrderBy(x => x.Name)
                .ToListAsync();

            VendorProductCount = ActiveVendorProductCount;
            SeedCopiesDefaults();

            // Keeps unended assignments to active locations in this workspace, ordered primary
            // first, then newest start, then code, so if several are primary, the newest one
            // supplies the default.
            var assignmentRows = await db.Set<VendorLocationAssignment>()
                .Join(
                    db.Locations,
                    a => a.LocationId,
                    l => l.Id,
                    (a, l) => new
                    {
                        Assignment = a,
                        Location = l
                    })
                .AsNoTracking()
                .Where(x =>
                    x.Assignment.WorkspaceId == wid &&
                    x.Assignment.VendorId == vendorId &&
                    (x.Assignment.EndUtc == null || x.Assignment.EndUtc >= DateTime.UtcNow) &&
                    x.Location.WorkspaceId == wid &&
                    x.Location.IsActive)
                .OrderByDescending(x => x.Assignment.IsPrimary)
                .ThenByDescending(x => x.Assignment.StartUtc)
                .ThenBy(x => x.Location.LocationCode)
                .ToListAsync();

            // A location with several assignments appears only once, sorted again by code.
            LocationOptions = assignmentRows
                .Select(x => x.Location)
                .GroupBy(x => x.Id)
                .Select(x => x.First())
                .OrderBy(x => x.LocationCode)
                .ToList();

            var primary = assignmentRows.FirstOrDefault(x => x.Assignment.IsPrimary);
            // Falls back to the only option when there is no primary; with two options and no
            // primary this stays null.
            DefaultVendorLocationId =
                primary?.Location.Id ??
                (LocationOptions.Count == 1 ? LocationOptions[0].Id : null);

            // Values are trimmed and compared case-insensitively, so "Drinks" and "drinks " become
            // one entry with the first spelling kept.
            CategoryOptions = All
                .Where(x => !string.IsNullOrWhiteSpace(x.Category))
                .Select(x => x.Category!.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(x => x)
                .ToList();

            AllSubcategoryOptions = All
                .Where(x => !string.IsNullOrWhiteSpace(x.Subcategory))
                .Select(x => x.Subcategory!.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(x => x)
                .ToList();

            // Runs only after the full subcategory list has been built.
            RebuildSubcategoryOptions();
            ApplyFilter();
        }
        catch (Exception ex)
        {
            ProductPageErrorMessage = $"Unable to load vendor products. {ex.Message}";
        }
        finally
        {
            LoadingState.Hide();
            IsLoading = false;
        }
    }

    private enum ProductsTab
    {
        Products,
        Inventory,
        Csv,
    }

    private enum LabelPrintType
    {
        Barcode,
        Qr,
    }
}
