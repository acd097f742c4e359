/*
 * Lets a vendor list, create, edit and delete their public events, scoped to the workspace and
 * vendor ids taken from the portal context. LoadAsync sets those ids and the website-active flag,
 * which every edit and delete path checks before touching data. When the website is inactive, the
 * list is emptied and the form reset. Each save or delete opens its own short-lived database
 * context and then reloads the list. The form holds local times, which become UTC on save and
 * local again on edit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Layout.Vendor;
using Dorderex.UI.Services;

namespace Dorderex.UI.Pages.Vendor.Pages;

public partial class VendorEvents : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private PageTitleService TitleService { get; set; } = default!;
    [Inject] private VendorPortalContextService VendorPortalContext { get; set; } = default!;
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;

    /// <summary>
    /// True only when a workspace is loaded and the current relative URL already carries a
    /// workspaceId query parameter (matched case-insensitively).
    /// </summary>
    private bool IsPublicBrandedPortal =>
        WorkspaceId != Guid.Empty &&
        Nav.ToBaseRelativePath(Nav.Uri).Contains("workspaceId=", StringComparison.OrdinalIgnoreCase);

    private string WithWorkspace(string url)
    {
        if (!IsPublicBrandedPortal)
            return url;

        // For example, "/events" becomes "/events?workspaceId=…" and "/events?x=1" becomes
        // "/events?x=1&workspaceId=…".
        var separator = url.Contains('?') ? "&" : "?";
        return $"{url}{separator}workspaceId={WorkspaceId}";
    }

    private Guid WorkspaceId;
    private int VendorId;
    private List<PublicEvent> Events = new();

    /// <summary>
    /// Null means the form creates a new event, and a value means it edits the event with that id.
    /// </summary>
    private int? EditingId;
    private string? Title = "";
    private string? Description;
    private string? LocationText;
    private DateTime StartsLocal = DateTime.Now.Date.AddHours(10);
    private DateTime? EndsLocal;
    private bool IsPublic = true;
    private bool IsActive = true;
    private string? Message;
    private bool MessageIsError;
    private PublicEvent? DeleteTarget;
    private bool VendorWebsiteActive;

    protected override async Task OnInitializedAsync()
    {
        TitleService.Set("Events");
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        var ctx = await VendorPortalContext.GetCurrentAsync();
        // With no portal context, the ids stay at their defaults, so SaveAsync later rejects
        // saving through its empty-workspace check.
        if (ctx is null) return;

        WorkspaceId = ctx.WorkspaceId;
        VendorId = ctx.VendorId;
        // Active needs the website enabled and either no paid-through date or one not yet passed.
        VendorWebsiteActive = ctx.Vendor.VendorWebsiteEnabled &&
            (!ctx.Vendor.VendorWebsitePaidThruUtc.HasValue || ctx.Vendor.VendorWebsitePaidThruUtc.Value >= DateTime.UtcNow);

        if (!VendorWebsiteActive)
        {
            Events = [];
            ResetForm();
            return;
        }

        await using var db = await DbFactory.CreateDbContextAsync();

        Events = await db.PublicEvents
            .AsNoTracking()
            .Where(x => x.WorkspaceId == WorkspaceId && x.VendorId == VendorId)
            .OrderByDescending(x => x.StartsUtc)
            .ToListAsync();
    }

    private async Task SaveAsync()
    {
        Message = null;
        MessageIsError = false;

        if (!VendorWebsiteActive)
        {
            Message = "Events unlock with an active vendor website.";
            MessageIsError = true;
            return;
        }

        if (WorkspaceId == Guid.Empty || VendorId <= 0 || string.IsNullOrWhiteSpace(Title))
        {
            Message = "Title is required.";
            MessageIsError = true;
            return;
        }

        await using var db = await DbFactory.CreateDbContextAsync();

        // The lookup also filters by workspace and vendor, so an id outside this vendor's events
        // yields null and nothing is saved.
        var item = EditingId.HasValue
            ? await db.PublicEvents.FirstOrDefaultAsync(x =>
                x.Id == EditingId.Value && x.WorkspaceId == WorkspaceId && x.VendorId == VendorId)
            : new PublicEvent { WorkspaceId = WorkspaceId, VendorId = VendorId };

        if (item is null)
            return;

        // Adding the entity before setting its fields still works, because the context tracks it
        // and picks up the values at SaveChangesAsync.
        if (!EditingId.HasValue)
            db.PublicEvents.Add(item);

        item.Title = Title.Trim();
        item.Description = Clean(Description, 700);
        item.LocationText = Clean(LocationText, 160);
        // The picked time is read as the server's local time and stored as UTC.
        item.StartsUtc = DateTime.SpecifyKind(StartsLocal, DateTimeKind.Local).ToUniversalTime();
        item.EndsUtc = EndsLocal is null
            ? null
            : DateTime.SpecifyKind(EndsLocal.Value, DateTimeKind.Local).ToUniversalTime();
        item.IsPublic = IsPublic;
        item.IsActive = IsActive;
        item.UpdatedUtc = DateTime.UtcNow;

        await db.SaveChangesAsync();

        // The message is set after ResetForm and is kept through LoadAsync, so the confirmation
        // stays visible.
        ResetForm();
        Message = "Event saved.";
        await LoadAsync();
    }

    private void Edit(PublicEvent item)
    {
        if (!VendorWebsiteActive)
            return;

        EditingId = item.Id;
        Title = item.Title;
        Description = item.Description;
        LocationText = item.LocationText;
        // This reverses the conversion in SaveAsync, showing stored UTC values in local time.
        StartsLocal = item.StartsUtc.ToLocalTime();
        EndsLocal = item.EndsUtc?.ToLocalTime();
        IsPublic = item.IsPublic;
        IsActive = item.IsActive;
    }

    private void AskDelete(PublicEvent item)
    {
        if (!VendorWebsiteActive)
            return;

        DeleteTarget = item;
    }

    private void CancelDelete()
    {
        DeleteTarget = null;
    }

    private async Task ConfirmDeleteAsync()
    {
        if (DeleteTarget is null)
            return;

        if (!VendorWebsiteActive)
            return;

        await using var db = await DbFactory.CreateDbContextAsync();

        // The event is reloaded by id within this workspace and vendor rather than removing
        // DeleteTarget directly. A target that is already gone is skipped without error.
        var item = await db.PublicEvents.FirstOrDefaultAsync(x =>
            x.Id == DeleteTarget.Id && x.WorkspaceId == WorkspaceId && x.VendorId == VendorId);

        if (item is not null)
        {
            db.PublicEvents.Remove(item);
            await db.SaveChangesAsync();
        }

        DeleteTarget = null;
        await LoadAsync();
    }

    private void ResetForm()
    {
        EditingId = null;
        Title = "";
        Description = null;
        LocationText = null;
        StartsLocal = DateTime.Now.Date.AddHours(10);
        EndsLocal = null;
        IsPublic = true;
        IsActive = true;
    }

    /// <summary>
    /// This trims the value, turns blank input into null and truncates to max characters. For
    /// example, an 800-character description is stored as its first 700.
    /// </summary>
    private static string? Clean(string? value, int max)
    {
        value = value?.Trim();

        if (string.IsNullOrWhiteSpace(value))
            return null;

        return value.Length <= max ? value : value[..max];
    }

    private static string TrimEventDescription(string value)
    {
        value = value.Trim();
        // For example, a 120-character value becomes its first 90 characters plus "...", which is
        // 93 in total.
        return value.Length <= 90 ? value : value[..90] + "...";
    }
}
