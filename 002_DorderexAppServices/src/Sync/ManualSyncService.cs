/*
 * Pushes one workspace's local data to a web sync endpoint and records each attempt in a
 * SyncHistory row. A manual run first saves a Pending history row and then pings the server. Only
 * if the ping succeeds does it read the workspace's app settings, vendors, locations,
 * vendor-location assignments, products and up to 500 newest sales without tracking, bundle them
 * into one request and post it. Each handled outcome (failed ping, non-success status, exception
 * or success) updates that same tracked history row and saves it before returning a
 * ManualSyncResult. Reported counts prefer the server's numbers and fall back to local list sizes.
 */
using System.Net.Http.Json;
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;
using Dorderex.Data.Entities;

namespace Dorderex.App.Services.Sync;

/// <summary>
/// Each sync run opens its own short-lived context from the factory, while the injected HttpClient
/// and its BaseAddress are shared by the ping and the push.
/// </summary>
public sealed class ManualSyncService(
    IDbContextFactory<AppDbContext> dbFactory,
    HttpClient http) : IManualSyncService
{
    /// <summary>
    /// Maps the helper's result to a bool: null means the ping returned a success status, and any
    /// reason string, including one built from a caught exception or cancellation, gives false
    /// rather than throwing.
    /// </summary>
    public async Task<bool> CanReachWebAsync(CancellationToken cancellationToken = default)
        => await GetWebUnavailableReasonAsync(cancellationToken) is null;

    /// <summary>
    /// Returns null when the ping succeeds, otherwise a readable reason; every exception from the
    /// request is caught and turned into text.
    /// </summary>
    private async Task<string?> GetWebUnavailableReasonAsync(CancellationToken cancellationToken = default)
    {
        var baseAddress = http.BaseAddress ?? new Uri("https://dorderex.com");
        var pingUrl = new Uri(baseAddress, "/api/sync/ping");

        try
        {
            using var response = await http.GetAsync("/api/sync/ping", cancellationToken);

            if (response.IsSuccessStatusCode)
                return null;

            // The response body is appended so server-side error detail reaches the caller; a
            // blank body gives only the status code.
            var body = await response.Content.ReadAsStringAsync(cancellationToken);

            return string.IsNullOrWhiteSpace(body)
                ? $"Web sync ping failed at {pingUrl} with status code {(int)response.StatusCode}."
                : $"Web sync ping failed at {pingUrl} with status code {(int)response.StatusCode}. {body}";
        }
        catch (Exception ex)
        {
            // GetBaseException yields the innermost exception, so the message shows the underlying
            // cause rather than a wrapper.
            return $"Web sync ping failed at {pingUrl}. {ex.GetBaseException().Message}";
        }
    }

    public async Task<ManualSyncResult> RunManualSyncAsync(
        Guid workspaceId,
        CancellationToken cancellationToken = default)
    {
        var startTime = DateTime.UtcNow;

        // await using disposes the context on every return path and when an exception escapes.
        await using var db = await dbFactory.CreateDbContextAsync(cancellationToken);

        // The Pending row is written before any network work, so an attempt is recorded even if
        // later steps fail. If the run never reaches a later save, the row stays Pending.
        var history = new SyncHistory
        {
            WorkspaceId = workspaceId,
            Status = "Pending",
            StartedUtc = startTime,
            Message = "Manual sync started."
        };

        db.SyncHistory.Add(history);
        // After this save the entity remains tracked, so the later SaveChangesAsync calls write
        // status changes to the same row as updates.
        await db.SaveChangesAsync(cancellationToken);

        try
        {
            // The ping runs inside the try, so even an unexpected failure here is recorded on the
            // history row.
            var webUnavailableReason = await GetWebUnavailableReasonAsync(cancellationToken);

            if (webUnavailableReason is not null)
            {
                history.Status = "Failed";
                history.CompletedUtc = DateTime.UtcNow;
                history.Message = webUnavailableReason;

                await db.SaveChangesAsync(cancellationToken);

                // CompletedUtc was set just above, so .Value reads that time.
                return new ManualSyncResult
                {
                    Success = false,
                    CompletedUtc = history.CompletedUtc.Value,
                    Message = history.Message
                };
            }

            // No UpdatedUtc filter is applied, so every run sends all matching rows for the
            // workspace rather than only changes. Projecting to DTOs with AsNoTracking adds
            // nothing to the context, so the later saves only touch the history row.
            var appSettingsToPush = await db.AppSettings
                .AsNoTracking()
                .Where(x => x.WorkspaceId == workspaceId)
                .Select(x => new SyncAppSettingDto
                {
                    LocalId = x.Id,
                    WorkspaceId = x.WorkspaceId,
                    TaxRatePercent = x.TaxRatePercent,
                    IsTaxConfigured = x.IsTaxConfigured,
                    ApplyTax = x.ApplyTax,
                    NoUploadExtraCommissionPercent = x.NoUploadExtraCommissionPercent,
                    ReceiptHeader = x.ReceiptHeader,
                    ReceiptFooter = x.ReceiptFooter,
                    InventoryEntryMode = x.InventoryEntryMode,
                    EnableVendorPos = x.EnableVendorPos,
                    UpdatedUtc = x.UpdatedUtc
                })
                .ToListAsync(cancellationToken);

            var vendorsToPush = await db.Vendors
                .AsNoTracking()
                .Where(x => x.WorkspaceId == workspaceId)
                .Select(x => new SyncVendorDto
                {
                    LocalId = x.Id,
                    WorkspaceId = x.WorkspaceId,
                    UserId = x.UserId,
                    DisplayName = x.DisplayName,
                    BusinessName = x.BusinessName,
                    Email = x.Email,
                    Phone = x.Phone,
                    CommissionPercent = x.CommissionPercent,
                    MonthlyRent = x.MonthlyRent,
                    IsActive = x.IsActive,
                    Notes = x.Notes,
                    LogoUrl = x.LogoUrl,
                    CreatedUtc = x.CreatedUtc,
                    UpdatedUtc = x.UpdatedUtc
                })
                .ToListAsync(cancellationToken);

            var locationsToPush = await db.Locations
                .AsNoTracking()
                .Where(x => x.WorkspaceId == workspaceId)
                .Select(x => new SyncLocationDto
                {
                    LocalId = x.Id,
                    WorkspaceId = x.WorkspaceId,
                    LocationCode = x.LocationCode,
                    Type = x.Type,
                    PricingTier = x.PricingTier,
                    DefaultMonthlyRent = x.DefaultMonthlyRent,
                    WidthFeet = x.WidthFeet,
                    DepthFeet = x.DepthFeet,
                    Notes = x.Notes,
                    SortOrder = x.SortOrder,
                    LayoutX = x.LayoutX,
                    LayoutY = x.LayoutY,
                    LayoutWidth = x.LayoutWidth,
                    LayoutHeight = x.LayoutHeight,
                    LayoutShape = x.LayoutShape,
                    LayoutColorHex = x.LayoutColorHex,
                    LayoutLabel = x.LayoutLabel,
                    LayoutStatus = x.LayoutStatus,
                    LayoutSortOrder = x.LayoutSortOrder,
                    ShowOnMap = x.ShowOnMap,
                    CreatedUtc = x.CreatedUtc,
                    UpdatedUtc = x.UpdatedUtc
                })
                .ToListAsync(cancellationToken);

            var vendorLocationAssignmentsToPush = await db.VendorLocationAssignments
                .AsNoTracking()
                .Where(x => x.WorkspaceId == workspaceId)
                .Select(x => new SyncVendorLocationAssignmentDto
                {
                    LocalId = x.Id,
                    WorkspaceId = x.WorkspaceId,
                    VendorId = x.VendorId,
                    LocationId = x.LocationId,
                    IsPrimary = x.IsPrimary,
                    StartUtc = x.StartUtc,
                    EndUtc = x.EndUtc,
                    MonthlyRentOverride = x.MonthlyRentOverride,
                    CreatedUtc = x.CreatedUtc,
                    UpdatedUtc = x.UpdatedUtc
                })
                .ToListAsync(cancellationToken);

            var productsToPush = await db.Products
                .AsNoTracking()
                .Where(x => x.WorkspaceId == workspaceId)
                .Select(x => new SyncProductDto
                {
                    LocalId = x.Id,
                    WorkspaceId = x.WorkspaceId,
                    VendorId = x.VendorId,
                    LocationId = x.LocationId,
                    Barcode = x.Barcode,
                    LookupCode = x.LookupCode,
                    Name = x.Name,
                    Description = x.Description,
                    ImageUrl = x.ImageUrl,
                    Category = x.Category,
                    Subcategory = x.Subcategory,
                    Price = x.Price,
                    Taxable = x.Taxable,
                    OnHand = x.OnHand,
                    IsActive = x.IsActive,
                    ShowOnline = x.ShowOnline,
                    IsFeatured = x.IsFeatured,
                    UpdatedUtc = x.UpdatedUtc
                })
                .ToListAsync(cancellationToken);

            // Sales are sorted newest first and cut to 500. With 1,200 local sales, only the 500
            // with the latest SaleUtc are sent. Each sale carries its payments and items as nested
            // lists.
            var salesToPush = await db.Sales
                .AsNoTracking()
                .Where(x => x.WorkspaceId == workspaceId)
                .Include(x => x.Payments)
                .Include(x => x.Items)
                .OrderByDescending(x => x.SaleUtc)
                .Take(500)
                .Select(x => new SyncSaleDto
                {
                    LocalId = x.Id,
                    WorkspaceId = x.WorkspaceId,
                    SaleNumber = x.SaleNumber,
                    SaleUtc = x.SaleUtc,
                    PaymentType = x.PaymentType,
                    PaymentMethod = x.PaymentMethod,
                    PaymentProvider = x.PaymentProvider,
                    ExternalPaymentReference = x.ExternalPaymentReference,
                    PaidUtc = x.PaidUtc,
                    PaymentStatus = x.PaymentStatus,
                    Subtotal = x.Subtotal,
                    TaxTotal = x.TaxTotal,
                    Total = x.Total,
                    TipAmount = x.TipAmount,
                    Payments = x.Payments.Select(p => new SyncSalePaymentDto
                    {
                        PaymentType = p.PaymentType,
                        Amount = p.Amount,
                        CreatedUtc = p.CreatedUtc
                    }).ToList(),
                    Items = x.Items.Select(i => new SyncSaleItemDto
                    {
                        BarcodeSnapshot = i.BarcodeSnapshot,
                        LookupCodeSnapshot = i.LookupCodeSnapshot,
                        NameSnapshot = i.NameSnapshot,
                        Quantity = i.Quantity,
                        UnitPrice = i.UnitPrice,
                        Taxable = i.Taxable,
                        LineTotal = i.LineTotal,
                        ProductId = i.ProductId,
                        VendorId = i.VendorId,
                        LocationId = i.LocationId,
                        CommissionPercentSnapshot = i.CommissionPercentSnapshot,
                        StandardCommissionPercentSnapshot = i.StandardCommissionPercentSnapshot,
                        NoUploadExtraCommissionPercentSnapshot = i.NoUploadExtraCommissionPercentSnapshot,
                        TotalCommissionPercentSnapshot = i.TotalCommissionPercentSnapshot,
                        CommissionAmountSnapshot = i.CommissionAmountSnapshot,
                        IsManualVendorItem = i.IsManualVendorItem
                    }).ToList()
                })
                .ToListAsync(cancellationToken);

            // All six lists travel in a single request, so the server receives the workspace's
            // data in one push.
            var request = new SyncPushRequest
            {
                WorkspaceId = workspaceId,
                AppSettings = appSettingsToPush,
                Vendors = vendorsToPush,
                Locations = locationsToPush,
                VendorLocationAssignments = vendorLocationAssignmentsToPush,
                Products = productsToPush,
                Sales = salesToPush
            };

            // The request body is serialized as JSON, and the relative path is resolved against
            // BaseAddress in the same way as the ping.
            using var response = await http.PostAsJsonAsync("/api/sync/push", request, cancellationToken);

            // A non-success status stores the status code and response body in the history
            // message; the result then carries no counts.
            if (!response.IsSuccessStatusCode)
            {
                history.Status = "Failed";
                history.CompletedUtc = DateTime.UtcNow;

                var error = await response.Content.ReadAsStringAsync(cancellationToken);
                history.Message = $"Web sync failed with status code {(int)response.StatusCode}. {error}";

                await db.SaveChangesAsync(cancellationToken);

                return new ManualSyncResult
                {
                    Success = false,
                    CompletedUtc = history.CompletedUtc.Value,
                    Message = history.Message
                };
            }

            // The payload can be null, for example when the body is JSON null. Each use below then
            // falls back through ?. and ?? to the local list size.
            var payload = await response.Content.ReadFromJsonAsync<SyncPushResponse>(cancellationToken);

            history.Status = "Success";
            history.CompletedUtc = DateTime.UtcNow;
            // The server's count wins when present. If 42 products were sent but the server
            // reports 40, the history row records 40.
            history.ProductsPushed = payload?.ProductsReceived ?? productsToPush.Count;
            history.SalesPushed = payload?.SalesReceived ?? salesToPush.Count;
            // This flow only pushes, so RecordsPulled here and PulledCount below are always 0.
            history.RecordsPulled = 0;

            // A server-supplied message replaces the default summary text.
            history.Message = payload?.Message
                ?? $"Manual sync completed. {productsToPush.Count} products and {salesToPush.Count} sales pushed.";

            await db.SaveChangesAsync(cancellationToken);

            return new ManualSyncResult
            {
                Success = true,
                CompletedUtc = history.CompletedUtc.Value,
                AppSettingsPushed = payload?.AppSettingsReceived ?? appSettingsToPush.Count,
                VendorsPushed = payload?.VendorsReceived ?? vendorsToPush.Count,
                LocationsPushed = payload?.LocationsReceived ?? locationsToPush.Count,
                VendorLocationAssignmentsPushed = payload?.VendorLocationAssignmentsReceived ?? vendorLocationAssignmentsToPush.Count,
                ProductsPushed = history.ProductsPushed,
                SalesPushed = history.SalesPushed,
                PushedCount =
                    (payload?.AppSettingsReceived ?? appSettingsToPush.Count) +
                    (payload?.VendorsReceived ?? vendorsToPush.Count) +
                    (payload?.LocationsReceived ?? locationsToPush.Count) +
                    (payload?.VendorLocationAssignmentsReceived ?? vendorLocationAssignmentsToPush.Count) +
                    history.ProductsPushed +
                    history.SalesPushed,
                PulledCount = 0,
                Message = history.Message
            };
        }
        catch (Exception ex)
        {
            // Catches failures from the database reads, serialization, the push request and
            // cancellation, and marks the run Failed.
            history.Status = "Failed";
            history.CompletedUtc = DateTime.UtcNow;
            history.Message = ex.GetBaseException().Message;

            // This save reuses the caller's token; if that token is already canceled, the save can
            // throw, and the exception then leaves the method instead of a result.
            await db.SaveChangesAsync(cancellationToken);

            // The history row stores the bare exception message, while the returned message adds a
            // "Sync failed:" prefix.
            return new ManualSyncResult
            {
                Success = false,
                CompletedUtc = history.CompletedUtc.Value,
                Message = $"Sync failed: {history.Message}"
            };
        }
    }
}
