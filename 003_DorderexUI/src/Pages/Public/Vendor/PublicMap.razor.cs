/*
 * Renders a public booth map for the workspace resolved from the request host. Initialization
 * resolves the market and, only when it exists and has its public map enabled, loads active map
 * locations and layout markers into lists that back the map, a booth table and grouped pricing
 * rows. A booth counts as available only if no current vendor assignment holds it and its layout
 * status reads as available. Picking a booth opens an inquiry form, and submitting stores a
 * PublicBoothInquiry with a snapshot of the market and booth.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Dorderex.App.Services;
using Dorderex.Data.Entities;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Components.Forms;
using Dorderex.Data;

namespace Dorderex.UI.Pages.Public.Vendor;

public partial class PublicMap : ComponentBase
{
    /// <summary>
    /// Starts true so the page shows its loading state until initialization either finds no usable
    /// market or finishes loading the map.
    /// </summary>
    private bool isLoading = true;

    private PublicWorkspaceContext? market;

    /// <summary>
    /// These lists are cleared and refilled in place by LoadMapAsync; _mapItems and _locations get
    /// one entry per loaded location, in the same order.
    /// </summary>
    private readonly List<LocationMapItem> _mapItems = new();
    private readonly List<LayoutMarker> _layoutMarkers = new();
    private readonly List<PublicLocationView> _locations = new();
    private readonly List<PublicSpacePricingRow> _pricingRows = new();

    /// <summary>
    /// Replaced with a fresh instance after each successful or silently accepted submit, which
    /// clears every typed field.
    /// </summary>
    private InquiryForm _form = new();
    /// <summary>
    /// True only while the save runs; CloseInquiryModal checks it so the dialog can't be dismissed
    /// mid-submit.
    /// </summary>
    private bool _submitting;

    private int? _selectedLocationId;
    private PublicLocationView? _selectedLocation;

    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
    [Inject] private PublicWorkspaceResolver PublicResolver { get; set; } = default!;
    private bool _showInquiryModal;
    private string? _formSuccess;
    private string? _formError;

    /// <summary>
    /// False on an empty map as well as when every booth is taken.
    /// </summary>
    private bool HasAvailableSpaces =>
        _locations.Any(x => x.Status == BoothStatus.Available);

    protected override async Task OnInitializedAsync()
    {
        // Only the host name is used, so port and path have no effect on which market is resolved.
        var host = Nav.ToAbsoluteUri(Nav.Uri).Host;

        market = await PublicResolver.ResolveAsync(host);

        // Leaves every list empty, so a missing workspace and a disabled public map render the
        // same way.
        if (market?.WorkspaceId is null || !market.PublicMapEnabled)
        {
            isLoading = false;
            return;
        }

        await LoadMapAsync();
    }

    private async Task LoadMapAsync()
    {
        isLoading = true;
        _mapItems.Clear();
        _layoutMarkers.Clear();
        _locations.Clear();
        _pricingRows.Clear();

        await using var db = await DbFactory.CreateDbContextAsync();

        // The null-forgiving operators rely on OnInitializedAsync having returned earlier when
        // market or its WorkspaceId is null; any other caller must keep that precondition.
        var workspaceId = market!.WorkspaceId!.Value;

        // An assignment counts as current when it has no end or ends after now; start dates are
        // not checked. Distinct keeps one id per location even with several overlapping
        // assignments.
        var assignedLocationIds = await db.VendorLocationAssignments
            .AsNoTracking()
            .Where(x => x.WorkspaceId == workspaceId)
            .Where(x => x.EndUtc == null || x.EndUtc > DateTime.UtcNow)
            .Select(x => x.LocationId)
            .Distinct()
            .ToListAsync();

        var assignedSet = assignedLocationIds.ToHashSet();

        // The sort key falls back from LayoutSortOrder to SortOrder to 0, so orders (null, 5) and
        // (2, null) sort as 5 and 2; ties are broken by LocationCode.
        var locations = await db.Locations
            .AsNoTracking()
            .Where(x => x.WorkspaceId == workspaceId)
            .Where(x => x.IsActive)
            .Where(x => x.ShowOnMap)
            .OrderBy(x => x.LayoutSortOrder ?? x.SortOrder ?? 0)
            .ThenBy(x => x.LocationCode)
            .ToListAsync();

        var layoutMarkers = await db.LayoutMarkers
            .AsNoTracking()
            .Where(x => x.WorkspaceId == workspaceId)
            .Where(x => x.IsActive)
            .OrderBy(x => x.MarkerType)
            .ThenBy(x => x.Label)
            .ToListAsync();

        _layoutMarkers.AddRange(layoutMarkers);

        foreach (var location in locations)
        {
            // Blank or whitespace layout labels fall back to the code, e.g. a LayoutLabel of
            // spaces with code A12 shows as A12.
            var displayLabel = !string.IsNullOrWhiteSpace(location.LayoutLabel)
                ? location.LayoutLabel!
                : location.LocationCode;

            // A current assignment overrides the layout status. Because the query kept only active
            // locations, NormalizeStatus here always receives true and decides by layout status
            // alone.
            var normalizedStatus = assignedSet.Contains(location.Id)
                ? BoothStatus.Unavailable
                : NormalizeStatus(location.LayoutStatus, location.IsActive);

            _mapItems.Add(new LocationMapItem
            {
                Id = location.Id,
                LocationCode = displayLabel,
                Type = location.Type,
                PricingTier = location.PricingTier,
                WidthFeet = location.WidthFeet,
                DepthFeet = location.DepthFeet,
                LayoutX = location.LayoutX,
                LayoutY = location.LayoutY,
                IsActive = normalizedStatus == BoothStatus.Available,
                IsAssignedToCurrentVendor = false,
                VendorDisplayName = null
            });

            _locations.Add(new PublicLocationView
            {
                Id = location.Id,
                LocationCode = location.LocationCode,
                DisplayLabel = displayLabel,
                Type = location.Type,
                PricingTier = location.PricingTier,
                WidthFeet = location.WidthFeet,
                DepthFeet = location.DepthFeet,
                Notes = location.Notes,
                DefaultMonthlyRent = location.DefaultMonthlyRent,
                Status = normalizedStatus
            });
        }

        // Must run after the loop, since it reads _locations.
        RebuildPricingRows();

        // Clears any previous selection so a reload can't leave the dialog pointing at a booth
        // object from the old list.
        _selectedLocation = null;
        _selectedLocationId = null;
        _showInquiryModal = false;

        isLoading = false;
    }

    private void RebuildPricingRows()
    {
        _pricingRows.Clear();

        // Booths with no rent, or rent of zero or less, are left out. Groups key on normalized
        // type and tier plus exact rent, so the same type at 250 and at 300 gives two rows.
        var rows = _locations
            .Where(x => x.DefaultMonthlyRent.HasValue && x.DefaultMonthlyRent.Value > 0)
            .GroupBy(x => new
            {
                Type = NormalizeDisplay(x.Type, "Space"),
                Tier = NormalizeDisplay(x.PricingTier, "Standard"),
                Rent = x.DefaultMonthlyRent!.Value
            })
            .OrderBy(x => x.Key.Type)
            .ThenBy(x => x.Key.Tier)
            .ThenBy(x => x.Key.Rent)
            .Select(x =>
            {
                // Example: six booths labelled A1 to A6 in one group give TotalCount 6 and
                // Examples "A1, A2, A3, A4 +2 more"; four or fewer list every label with no
                // suffix.
                var all = x.OrderBy(l => l.DisplayLabel).ToList();

                return new PublicSpacePricingRow
                {
                    Type = x.Key.Type,
                    Tier = x.Key.Tier,
                    MonthlyRent = x.Key.Rent,
                    TotalCount = all.Count,
                    AvailableCount = all.Count(l => l.Status == BoothStatus.Available),
                    Examples = string.Join(", ", all
                            .Take(4)
                            .Select(l => l.DisplayLabel))
                        + (all.Count > 4 ? $" +{all.Count - 4} more" : "")
                };
            })
            .ToList();

        _pricingRows.AddRange(rows);
    }

    private static string NormalizeDisplay(string? value, string fallback)
    {
        // Trims before the blank check, so null, empty and whitespace all yield the fallback, and
        // kept values come back trimmed.
        var normalized = (value ?? "").Trim();

        return string.IsNullOrWhiteSpace(normalized)
            ? fallback
            : normalized;
    }

    /// <summary>
    /// An id not in _locations still sets _selectedLocationId but leaves _selectedLocation null and
    /// the dialog closed.
    /// </summary>
    private Task OnSelectedLocationChanged(int locationId)
    {
        _selectedLocationId = locationId;
        _selectedLocation = _locations.FirstOrDefault(x => x.Id == locationId);

        _formSuccess = null;
        _formError = null;

        if (_selectedLocation is not null)
        {
            // Selecting a booth overwrites any message typed earlier; only available booths get a
            // prefilled one, and submitting for the others is refused anyway.
            if (_selectedLocation.Status == BoothStatus.Available)
            {
                _form.Message =
                    $"Hello, I’m interested in booth {_selectedLocation.DisplayLabel} " +
                    $"({_selectedLocation.LocationCode}). Please send me more information about availability, pricing, and rental terms.";
            }
            else
            {
                _form.Message = "";
            }

            _showInquiryModal = true;
        }

        return Task.CompletedTask;
    }

    private void CloseInquiryModal()
    {
        // Ignored while a save is running; _formSuccess is kept, and only the next selection
        // clears it.
        if (_submitting)
            return;

        _showInquiryModal = false;
        _formError = null;
    }

    private async Task SubmitInquiryAsync()
    {
        _formSuccess = null;
        _formError = null;

        // Checks stop at the first failure; each reports through _formError and leaves the form
        // contents untouched.
        if (market?.WorkspaceId is null || _selectedLocation is null)
        {
            _formError = "This market or booth could not be resolved.";
            return;
        }

        // Uses the status computed at load time, so a booth assigned after the page loaded still
        // passes.
        if (_selectedLocation.Status != BoothStatus.Available)
        {
            _formError = "Only available booths can be requested.";
            return;
        }

        // A filled Website field reports success and resets the form but never touches the
        // database; the field has no validation attributes.
        if (!string.IsNullOrWhiteSpace(_form.Website))
        {
            _formSuccess = "Thanks. Your inquiry has been received.";
            _form = new InquiryForm();
            return;
        }

        try
        {
            // Set inside try so the finally block clears it even when creating the context or
            // saving throws.
            _submitting = true;

            await using var db = await DbFactory.CreateDbContextAsync();

            // Market name and booth label are copied into the record as text; Name and Email are
            // trimmed, and blank optional fields are stored as null rather than empty.
            var entity = new PublicBoothInquiry
            {
                WorkspaceId = market.WorkspaceId.Value,
                LocationId = _selectedLocation.Id,
                MarketNameSnapshot = market.PublicName ?? "",
                BoothLabelSnapshot = _selectedLocation.DisplayLabel,
                Name = (_form.Name ?? "").Trim(),
                Email = (_form.Email ?? "").Trim(),
                Phone = string.IsNullOrWhiteSpace(_form.Phone) ? null : _form.Phone.Trim(),
                BusinessName = string.IsNullOrWhiteSpace(_form.BusinessName) ? null : _form.BusinessName.Trim(),
                Message = BuildStoredMessage(),
                Status = "New",
                CreatedUtc = DateTime.UtcNow
            };

            db.PublicBoothInquiries.Add(entity);
            await db.SaveChangesAsync();

            _formSuccess = $"Thanks. Your inquiry for booth {_selectedLocation.DisplayLabel} was sent.";
            _form = new InquiryForm();
        }
        catch (Exception ex)
        {
            // The form keeps what the user typed, so a retry resubmits the same data.
            _formError = "Unable to send your inquiry right now. " + ex.GetBaseException().Message;
        }
        finally
        {
            _submitting = false;
        }
    }

    private string BuildStoredMessage()
    {
        var message = (_form.Message ?? "").Trim();

        if (_selectedLocation is null)
            return message;

        // Example: a booth labelled Corner 3 with code B07 and message "Hi" stores three booth
        // lines, a blank line, then Hi; a blank message stores only the three lines.
        var boothBlock =
            $"Requested Booth: {_selectedLocation.DisplayLabel}" + Environment.NewLine +
            $"Booth Code: {_selectedLocation.LocationCode}" + Environment.NewLine +
            $"Booth Status: {_selectedLocation.StatusDisplay}";

        return string.IsNullOrWhiteSpace(message)
            ? boothBlock
            : boothBlock + Environment.NewLine + Environment.NewLine + message;
    }

    /// <summary>
    /// Inactive locations are unavailable. Otherwise the value is trimmed and lowercased, so " Open
    /// " and "VACANT" count as available, while null, empty or any other word does not.
    /// </summary>
    private static BoothStatus NormalizeStatus(string? layoutStatus, bool isActive)
    {
        if (!isActive)
            return BoothStatus.Unavailable;

        var normalized = (layoutStatus ?? "").Trim().ToLowerInvariant();

        return normalized switch
        {
            "available" => BoothStatus.Available,
            "open" => BoothStatus.Available,
            "vacant" => BoothStatus.Available,
            _ => BoothStatus.Unavailable
        };
    }

    /// <summary>
    /// The Display properties replace a missing type, tier or size with a dash.
    /// </summary>
    private sealed class PublicLocationView
    {
        public int Id { get; set; }
        public string LocationCode { get; set; } = "";
        public string DisplayLabel { get; set; } = "";
        public string? Type { get; set; }
        public string? PricingTier { get; set; }
        public decimal? WidthFeet { get; set; }
        public decimal? DepthFeet { get; set; }
        public decimal? DefaultMonthlyRent { get; set; }
        public string? Notes { get; set; }
        public BoothStatus Status { get; set; }

        public string TypeDisplay =>
            string.IsNullOrWhiteSpace(Type) ? "—" : Type!;

        public string PricingTierDisplay =>
            string.IsNullOrWhiteSpace(PricingTier) ? "—" : PricingTier!;

        /// <summary>
        /// Both dimensions are required; the 0.## format drops trailing zeros, so 10.00 by 12.50
        /// shows as 10 × 12.5.
        /// </summary>
        public string SizeDisplay =>
            WidthFeet is null || DepthFeet is null
                ? "—"
                : $"{WidthFeet.Value:0.##} × {DepthFeet.Value:0.##}";

        public string StatusDisplay =>
            Status switch
            {
                BoothStatus.Available => "Available",
                _ => "Unavailable"
            };

        public string StatusCssClass =>
            Status switch
            {
                BoothStatus.Available => "public-map-status available",
                _ => "public-map-status unavailable"
            };
    }

    private sealed class PublicSpacePricingRow
    {
        public string Type { get; set; } = "";
        public string Tier { get; set; } = "";
        public decimal MonthlyRent { get; set; }
        public int TotalCount { get; set; }
        public int AvailableCount { get; set; }
        public string Examples { get; set; } = "";

        /// <summary>
        /// C0 uses the current culture's currency with no decimals, e.g. 300 shows as $300/mo under
        /// en-US.
        /// </summary>
        public string RateDisplay =>
            $"{MonthlyRent:C0}/mo";
    }

    private sealed class InquiryForm
    {
        [Required]
        [MaxLength(120)]
        public string Name { get; set; } = "";

        [Required]
        [EmailAddress]
        [MaxLength(160)]
        public string Email { get; set; } = "";

        [MaxLength(40)]
        public string? Phone { get; set; }

        [MaxLength(120)]
        public string? BusinessName { get; set; }

        [MaxLength(2000)]
        public string? Message { get; set; }

        public string? Website { get; set; }
    }

    /// <summary>
    /// Every unrecognized layout status and every assigned booth maps to Unavailable.
    /// </summary>
    private enum BoothStatus
    {
        Available,
        Unavailable
    }
}
