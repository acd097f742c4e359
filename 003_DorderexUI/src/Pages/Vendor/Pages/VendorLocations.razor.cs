/*
 * Code-behind for the vendor Locations page. It loads the signed-in vendor's workspace, current
 * assignments, visible locations and active layout markers, then turns each location into a map
 * item and, where relevant, a card. LoadAsync must run first: it resets every list and selection,
 * and only then fills them. Choosing a card looks it up in the assigned and available lists,
 * pre-fills an inquiry message and opens the request modal. SubmitInquiryAsync then saves a
 * PublicBoothInquiry row whose message is prefixed with the space code and status.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;
using Dorderex.UI.Layout.Vendor;
using Dorderex.UI.Services;
using Dorderex.Data.Entities;
using System.ComponentModel.DataAnnotations;

namespace Dorderex.UI.Pages.Vendor.Pages;

[Authorize]
[Layout(typeof(VendorLayout))]
[Route("/vendor/locations")]
public partial class VendorLocations : ComponentBase
{
    /// <summary>
    /// Starts true so the page counts as loading before LoadAsync finishes; the finally block in
    /// LoadAsync sets it false on every path.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// True only while SubmitInquiryAsync runs; CloseRequestModal ignores close requests while it
    /// is set.
    /// </summary>
    private bool _submittingInquiry;
    /// <summary>
    /// Set when no vendor is linked or loading throws; in the second case the exception message is
    /// appended.
    /// </summary>
    private string? _accessError;
    private string? _workspaceName;
    /// <summary>
    /// LoadAsync copies these from the workspace and does not clear them at its start, so a reload
    /// that finds no workspace keeps earlier values.
    /// </summary>
    private string? _ownerInquiryEmail;
    private string? _ownerInquiryPhone;

    private string? _formSuccess;
    private string? _formError;
    private string? _requestFormAnchorMessage;

    /// <summary>
    /// View model for one location, built in LoadAsync. Its display members all give assignment
    /// precedence over normalized status.
    /// </summary>
    private sealed class VendorLocationCard
    {
        public int LocationId { get; set; }
        public string LocationCode { get; set; } = "";
        public string Title { get; set; } = "";
        public string Subtitle { get; set; } = "Location";
        public string? Type { get; set; }
        public string? PricingTier { get; set; }
        public decimal? WidthFeet { get; set; }
        public decimal? DepthFeet { get; set; }
        public decimal? SquareFeet { get; set; }
        public decimal? MonthlyRent { get; set; }
        public decimal? LayoutX { get; set; }
        public decimal? LayoutY { get; set; }
        public string? Notes { get; set; }
        public bool IsActive { get; set; }
        public string? LayoutStatus { get; set; }
        public BoothStatus NormalizedStatus { get; set; }
        public bool IsAssignedToCurrentVendor { get; set; }

        /// <summary>
        /// Missing or blank values show as an em dash.
        /// </summary>
        public string TypeDisplay => string.IsNullOrWhiteSpace(Type) ? "—" : Type!;
        public string PricingTierDisplay => string.IsNullOrWhiteSpace(PricingTier) ? "—" : PricingTier!;
        /// <summary>
        /// Needs both dimensions. Width 10 and depth 12.50 give "10 × 12.5", because the 0.##
        /// format drops trailing zeros and rounds to two decimals.
        /// </summary>
        public string SizeDisplay =>
            WidthFeet.HasValue && DepthFeet.HasValue
                ? $"{WidthFeet.Value:0.##} × {DepthFeet.Value:0.##}"
                : "—";

        public string SquareFeetDisplay =>
            SquareFeet.HasValue
                ? $"{SquareFeet.Value:0.##}"
                : "—";

        /// <summary>
        /// The "C" format uses the current culture's currency symbol and rules.
        /// </summary>
        public string MonthlyRentDisplay =>
            MonthlyRent.HasValue
                ? MonthlyRent.Value.ToString("C")
                : "—";

        /// <summary>
        /// An assigned location reads "Assigned" even when its layout status is "occupied";
        /// otherwise the normalized status picks between the other two labels.
        /// </summary>
        public string StatusDisplay =>
            IsAssignedToCurrentVendor
                ? "Assigned"
                : NormalizedStatus == BoothStatus.Available
                    ? "Available"
                    : "Unavailable";

        public string AvailabilityCssClass =>
            IsAssignedToCurrentVendor
                ? "vp-location-status assigned"
                : NormalizedStatus == BoothStatus.Available
                    ? "vp-location-status available"
                    : "vp-location-status unavailable";

        public string CardStatusClass =>
            IsAssignedToCurrentVendor
                ? "assigned"
                : NormalizedStatus == BoothStatus.Available
                    ? "available"
                    : "unavailable";

        /// <summary>
        /// Same test as the page's CanRequestSelectedSpace: the space must be unassigned to this
        /// vendor and normalize to Available.
        /// </summary>
        public bool CanRequestOwner =>
            !IsAssignedToCurrentVendor && NormalizedStatus == BoothStatus.Available;

        public string NextStepText =>
            IsAssignedToCurrentVendor
                ? "This space is already linked to your vendor account."
                : NormalizedStatus == BoothStatus.Available
                    ? "This space is open. You can request it directly from this page."
                    : "This space is not currently open for request.";
    }

    /// <summary>
    /// The data-annotation limits apply only where a validator uses them. SubmitInquiryAsync itself
    /// only trims the values and turns blank optional fields into null.
    /// </summary>
    private sealed class BoothInquiryInput
    {
        [Required, MaxLength(120)]
        public string Name { get; set; } = "";

        [Required, EmailAddress, MaxLength(160)]
        public string Email { get; set; } = "";

        [MaxLength(40)]
        public string? Phone { get; set; }

        [MaxLength(120)]
        public string? BusinessName { get; set; }

        [MaxLength(2000)]
        public string? Message { get; set; }
    }

    /// <summary>
    /// NormalizeStatus maps free-text layout statuses onto these two values.
    /// </summary>
    private enum BoothStatus
    {
        Available = 0,
        Unavailable = 1
    }

    /// <summary>
    /// The two card lists are disjoint. An unassigned location that normalizes to Unavailable gets
    /// a map item but no card in either list.
    /// </summary>
    private readonly List<VendorLocationCard> _assignedLocations = new();
    private readonly List<VendorLocationCard> _availableLocations = new();
    private readonly List<LocationMapItem> _mapItems = new();
    /// <summary>
    /// Replaced rather than cleared on reset, so every input field returns to its default.
    /// </summary>
    private BoothInquiryInput _inquiryModel = new();
    private readonly List<LayoutMarker> _layoutMarkers = new();

    private VendorLocationCard? _selectedLocation;
    /// <summary>
    /// SelectLocation stores this id even when no card matches, which leaves _selectedLocation
    /// null.
    /// </summary>
    private int? _selectedLocationId;
    private bool _showRequestModal;
    private bool _showLocationSummary;

    /// <summary>
    /// Gate for sending an inquiry, checked at the start of SubmitInquiryAsync.
    /// </summary>
    private bool CanRequestSelectedSpace =>
        _selectedLocation is not null &&
        !_selectedLocation.IsAssignedToCurrentVendor &&
        _selectedLocation.NormalizedStatus == BoothStatus.Available;

    [Inject] private VendorLoadingState LoadingState { get; set; } = default!;
    [Inject] private PageTitleService TitleService { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private VendorPortalContextService VendorPortalContext { get; set; } = default!;
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;

    protected override void OnInitialized()
    {
        // Runs synchronously, so the title is set before the async load starts.
        TitleService.Set("Locations");
    }

    protected override async Task OnInitializedAsync()
    {
        await LoadAsync();
    }

    /// <summary>
    /// Clears all lists, the selection and the form before querying. Without this, a second call
    /// would append duplicate cards and map items.
    /// </summary>
    private async Task LoadAsync()
    {
        LoadingState.Show("Dorderex is preparing your data.");
        _loading = true;
        _accessError = null;
        _formSuccess = null;
        _formError = null;
        _requestFormAnchorMessage = null;

        _assignedLocations.Clear();
        _availableLocations.Clear();
        _mapItems.Clear();
        _layoutMarkers.Clear();
        _selectedLocation = null;
        _selectedLocationId = null;
        _inquiryModel = new BoothInquiryInput();

        try
        {
            var vendor = await VendorPortalContext.GetCurrentAsync();
            // The early return still reaches the finally block, so the loading overlay is hidden.
            if (vendor is null)
            {
                _accessError = "No vendor account is linked to your login.";
                return;
            }

            // Each operation gets its own short-lived context from the factory, disposed at the
            // end of the method.
            await using var db = await DbFactory.CreateDbContextAsync();

            var workspace = await db.Workspaces
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Id == vendor.WorkspaceId);

            if (workspace is not null)
            {
                _workspaceName = workspace.Name;
                _ownerInquiryEmail = workspace.PublicInquiryEmail;
                _ownerInquiryPhone = workspace.PublicInquiryPhone ?? workspace.Phone;
            }

            // An assignment counts as current when it has no end time or ends at or after now.
            var assignments = await db.Set<VendorLocationAssignment>()
                .AsNoTracking()
                .Where(x => x.VendorId == vendor.VendorId && x.WorkspaceId == vendor.WorkspaceId)
                .Where(x => x.EndUtc == null || x.EndUtc >= DateTime.UtcNow)
                .Include(x => x.Location)
                .ToListAsync();

            // Assignments whose Location did not load are skipped. The remaining ids are
            // deduplicated into a set used both in the next query and in the per-location checks.
            var assignedLocationIds = assignments
                .Where(x => x.Location is not null)
                .Select(x => x.LocationId)
                .Distinct()
                .ToHashSet();

            // Includes locations flagged ShowOnMap plus assigned locations even when they are
            // hidden from the map.
            var allVisibleWorkspaceLocations = await db.Locations
                .AsNoTracking()
                .Where(x => x.WorkspaceId == vendor.WorkspaceId)
                .Where(x => x.ShowOnMap || assignedLocationIds.Contains(x.Id))
                .OrderBy(x => x.LocationCode)
                .ToListAsync();

            // Only active markers are loaded, ordered by marker type and then label.
            var markers = await db.LayoutMarkers
                .AsNoTracking()
                .Where(x => x.WorkspaceId == vendor.WorkspaceId && x.IsActive)
                .OrderBy(x => x.MarkerType)
                .ThenBy(x => x.Label)
                .ToListAsync();

            _layoutMarkers.AddRange(markers);

            foreach (var location in allVisibleWorkspaceLocations)
            {
                var isAssigned = assignedLocationIds.Contains(location.Id);
                var normalized = NormalizeStatus(location.LayoutStatus, location.IsActive);

                // The map label uses LayoutLabel when it is set and falls back to LocationCode; no
                // vendor name is attached to map items.
                _mapItems.Add(new LocationMapItem
                {
                    Id = location.Id,
                    LocationCode = string.IsNullOrWhiteSpace(location.LayoutLabel)
                        ? location.LocationCode
                        : location.LayoutLabel,
                    Type = location.Type,
                    PricingTier = location.PricingTier,
                    WidthFeet = location.WidthFeet,
                    DepthFeet = location.DepthFeet,
                    LayoutX = location.LayoutX,
                    LayoutY = location.LayoutY,
                    IsActive = location.IsActive,
                    IsAssignedToCurrentVendor = isAssigned,
                    VendorDisplayName = null
                });

                var card = new VendorLocationCard
                {
                    LocationId = location.Id,
                    LocationCode = location.LocationCode,
                    Title = location.LocationCode,
                    Subtitle = BuildSubtitle(location, isAssigned),
                    Type = location.Type,
                    PricingTier = location.PricingTier,
                    WidthFeet = location.WidthFeet,
                    DepthFeet = location.DepthFeet,
                    SquareFeet = location.SquareFeet,
                    MonthlyRent = location.DefaultMonthlyRent,
                    Notes = location.Notes,
                    IsActive = location.IsActive,
                    LayoutX = location.LayoutX,
                    LayoutY = location.LayoutY,
                    LayoutStatus = location.LayoutStatus,
                    NormalizedStatus = normalized,
                    IsAssignedToCurrentVendor = isAssigned
                };

                // An assigned location goes to the assigned list whatever its status; an
                // unassigned one is listed only if it normalizes to Available.
                if (isAssigned)
                {
                    _assignedLocations.Add(card);
                }
                else if (normalized == BoothStatus.Available)
                {
                    _availableLocations.Add(card);
                }
            }

            // Ordinal, case-insensitive sorting, so "A10" comes before "a2" because '1' sorts
            // before '2' character by character.
            _assignedLocations.Sort((a, b) => string.Compare(a.LocationCode, b.LocationCode, StringComparison.OrdinalIgnoreCase));
            _availableLocations.Sort((a, b) => string.Compare(a.LocationCode, b.LocationCode, StringComparison.OrdinalIgnoreCase));

            // The default selection is the first assigned card, otherwise the first available
            // card, otherwise none.
            _selectedLocation = _assignedLocations.FirstOrDefault()
                               ?? _availableLocations.FirstOrDefault();

            _selectedLocationId = _selectedLocation?.LocationId;
        }
        catch (Exception ex)
        {
            // The exception text is shown to the user as part of the error.
            _accessError = $"Unable to load vendor locations. {ex.Message}";
        }
        finally
        {
            // Runs on success, on failure and on the no-vendor return.
            LoadingState.Hide();
            _loading = false;
        }
    }

    /// <summary>
    /// Opens the modal for any matched card, assigned ones included. The message is pre-filled only
    /// when the space can be requested and the user has not already typed one.
    /// </summary>
    private Task OnSelectedLocationChanged(int locationId)
    {
        SelectLocation(locationId);

        _formSuccess = null;
        _formError = null;

        if (_selectedLocation is not null)
        {
            if (CanRequestSelectedSpace && string.IsNullOrWhiteSpace(_inquiryModel.Message))
            {
                _inquiryModel.Message =
                    $"Hello, I’m interested in space {_selectedLocation.LocationCode}. Please send me more information about availability, pricing, and rental terms.";
            }

            _showRequestModal = true;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Looks only in the card lists, so ids of unlisted map items select nothing.
    /// </summary>
    private void SelectLocation(int locationId)
    {
        _selectedLocationId = locationId;
        _selectedLocation =
            _assignedLocations.FirstOrDefault(x => x.LocationId == locationId)
            ?? _availableLocations.FirstOrDefault(x => x.LocationId == locationId);
    }

    /// <summary>
    /// A success message survives closing; only the error is cleared.
    /// </summary>
    private void CloseRequestModal()
    {
        if (_submittingInquiry)
            return;

        _showRequestModal = false;
        _formError = null;
    }

    private async Task SubmitInquiryAsync()
    {
        _formSuccess = null;
        _formError = null;

        // This check runs before the busy flag is set, so a rejected attempt never marks the form
        // as submitting.
        if (!CanRequestSelectedSpace)
        {
            _formError = "Select an available space before sending an inquiry.";
            return;
        }

        try
        {
            _submittingInquiry = true;

            // Re-resolves the vendor instead of reusing the loaded one, and takes the workspace id
            // from this fresh result.
            var ctx = await VendorPortalContext.GetCurrentAsync();
            if (ctx is null)
            {
                _formError = "Vendor context could not be resolved.";
                return;
            }

            await using var db = await DbFactory.CreateDbContextAsync();

            // The market name and booth code are stored as snapshots at request time; blank phone
            // and business name become null.
            var inquiry = new PublicBoothInquiry
            {
                WorkspaceId = ctx.WorkspaceId,
                LocationId = _selectedLocation?.LocationId,
                MarketNameSnapshot = _workspaceName ?? "",
                BoothLabelSnapshot = _selectedLocation?.LocationCode ?? "",
                Name = (_inquiryModel.Name ?? "").Trim(),
                Email = (_inquiryModel.Email ?? "").Trim(),
                Phone = string.IsNullOrWhiteSpace(_inquiryModel.Phone) ? null : _inquiryModel.Phone.Trim(),
                BusinessName = string.IsNullOrWhiteSpace(_inquiryModel.BusinessName) ? null : _inquiryModel.BusinessName.Trim(),
                Message = BuildStoredInquiryMessage(),
                Status = "New",
                CreatedUtc = DateTime.UtcNow
            };

            db.PublicBoothInquiries.Add(inquiry);
            await db.SaveChangesAsync();

            // The success text names the space whenever a card is selected.
            _formSuccess = _selectedLocation is null
                ? "Thanks. Your inquiry was sent to the owner."
                : $"Thanks. Your inquiry for space {_selectedLocation.LocationCode} was sent to the owner.";

            // The form is reset only after a successful save, so failed attempts keep what the
            // user typed.
            ResetInquiryForm();
        }
        catch (Exception ex)
        {
            _formError = $"Unable to send your inquiry right now. {ex.Message}";
        }
        finally
        {
            // Cleared on every path, including the early return when no vendor context is found.
            _submittingInquiry = false;
        }
    }

    /// <summary>
    /// With code B12, status "Available" and message "Hi", the result is "Requested Space: B12",
    /// "Space Status: Available", a blank line, then "Hi". With an empty message, only the two
    /// header lines remain, with no trailing newline.
    /// </summary>
    private string BuildStoredInquiryMessage()
    {
        var baseMessage = (_inquiryModel.Message ?? "").Trim();

        if (_selectedLocation is null)
            return baseMessage;

        var lines = new List<string>
        {
            $"Requested Space: {_selectedLocation.LocationCode}",
            $"Space Status: {_selectedLocation.StatusDisplay}"
        };

        var prefix = string.Join(Environment.NewLine, lines) + Environment.NewLine;

        return string.IsNullOrWhiteSpace(baseMessage)
            ? prefix.Trim()
            : prefix + Environment.NewLine + baseMessage;
    }

    private void ResetInquiryForm()
    {
        _inquiryModel = new BoothInquiryInput();
        _requestFormAnchorMessage = null;
    }

    /// <summary>
    /// An assigned location of type "Corner" with no pricing tier yields "Assigned · Corner"; with
    /// no parts at all, the result is "Location".
    /// </summary>
    private static string BuildSubtitle(Location location, bool isAssignedToCurrentVendor)
    {
        var parts = new List<string>();
        if (isAssignedToCurrentVendor)
            parts.Add("Assigned");
        if (!string.IsNullOrWhiteSpace(location.Type))
            parts.Add(location.Type!);
        if (!string.IsNullOrWhiteSpace(location.PricingTier))
            parts.Add(location.PricingTier!);

        return parts.Count == 0 ? "Location" : string.Join(" · ", parts);
    }

    /// <summary>
    /// Adds up every assigned card with a known area, inactive ones included.
    /// </summary>
    private decimal GetTotalAssignedSquareFeet()
        => _assignedLocations
            .Where(x => x.SquareFeet.HasValue)
            .Sum(x => x.SquareFeet!.Value);

    /// <summary>
    /// Only active cards with a rent count. A total of zero or less shows the em dash instead of a
    /// currency value.
    /// </summary>
    private string GetTotalAssignedMonthlyRentDisplay()
    {
        var total = _assignedLocations
            .Where(x => x.IsActive && x.MonthlyRent.HasValue)
            .Sum(x => x.MonthlyRent!.Value);

        return total <= 0 ? "—" : total.ToString("C");
    }

    /// <summary>
    /// The status is trimmed and lower-cased first, so " Vacant " maps to Available. Empty or
    /// unrecognized statuses fall back to the IsActive flag.
    /// </summary>
    private static BoothStatus NormalizeStatus(string? layoutStatus, bool isActive)
    {
        var normalized = (layoutStatus ?? "").Trim().ToLowerInvariant();

        return normalized switch
        {
            "available" => BoothStatus.Available,
            "open" => BoothStatus.Available,
            "vacant" => BoothStatus.Available,

            "reserved" => BoothStatus.Unavailable,
            "pending" => BoothStatus.Unavailable,
            "occupied" => BoothStatus.Unavailable,
            "rented" => BoothStatus.Unavailable,
            "leased" => BoothStatus.Unavailable,

            _ => isActive ? BoothStatus.Available : BoothStatus.Unavailable
        };
    }
}
