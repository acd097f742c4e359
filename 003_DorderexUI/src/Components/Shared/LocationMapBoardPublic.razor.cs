/*
 * Draws a fixed-size booth map as absolutely positioned HTML: a grid layer, each active layout
 * marker, then one button per location item. Each booth box is sized from feet, placed from stored
 * layout coordinates and clamped to the board. Booth buttons carry an availability class from
 * GetStatusClass. Selecting a booth only raises SelectedLocationIdChanged with its Id, and the
 * is-selected highlight follows once the parent binds the new SelectedLocationId back.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Dorderex.Data.Entities;

namespace Dorderex.UI.Components.Shared;

public class LocationMapBoardPublic : ComponentBase
{
    /// <summary>
    /// Pixel margin between booth boxes and the board edges. It is also the fallback X and Y for
    /// booths without a position and the minimum marker coordinate.
    /// </summary>
    private const int BoardPadding = 16;

    [Parameter]
    public IReadOnlyList<LocationMapItem> Items { get; set; } = Array.Empty<LocationMapItem>();

    [Parameter]
    public IReadOnlyList<LayoutMarker> Markers { get; set; } = Array.Empty<LayoutMarker>();

    [Parameter]
    public int BoardWidth { get; set; } = 1600;

    [Parameter]
    public int BoardHeight { get; set; } = 1000;

    [Parameter]
    public bool ShowLegend { get; set; } = true;

    [Parameter]
    public bool ShowTypeLine { get; set; } = true;

    [Parameter]
    public bool ShowVendorName { get; set; }

    [Parameter]
    public int? SelectedLocationId { get; set; }

    [Parameter]
    public EventCallback<int> SelectedLocationIdChanged { get; set; }

    /// <summary>
    /// Each Open and Add call uses a constant sequence number so Blazor can diff the tree between
    /// renders. Loop iterations reuse those numbers, and with no keys their elements are matched by
    /// list position. The three closing calls at the end close board, wrap and shell in that order.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "st-location-map-shell");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "st-location-map-wrap");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "st-location-map-board");
        builder.AddAttribute(6, "style", $"width:{BoardWidth}px; height:{BoardHeight}px;");
        builder.AddMarkupContent(7, "<div class=\"st-location-map-grid\"></div>");

        foreach (var marker in Markers.Where(m => m.IsActive))
        {
            var markerLeft = GetMarkerLeft(marker);
            var markerTop = GetMarkerTop(marker);

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "lm-marker " + GetMarkerClass(marker));
            // Any rotation angle goes into the inline transform, while GetMarkerClass adds a class
            // only for 90.
            builder.AddAttribute(10, "style", $"left:{markerLeft}px; top:{markerTop}px; transform: rotate({marker.Rotation}deg);");
            builder.AddAttribute(11, "title", marker.Label);
            builder.OpenElement(12, "i");
            builder.AddAttribute(13, "class", GetMarkerIcon(marker));
            builder.CloseElement();
            builder.AddMarkupContent(14, "\r\n                    ");
            builder.OpenElement(15, "span");
            builder.AddContent(16, marker.Label);
            builder.CloseElement();
            builder.CloseElement();
        }

        foreach (var item in Items)
        {
            var boxWidth = GetBoxWidth(item);
            var boxHeight = GetBoxHeight(item);
            var left = GetLeft(item, boxWidth);
            var top = GetTop(item, boxHeight);
            var isSelected = SelectedLocationId == item.Id;

            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "type", "button");
            // When not selected, the empty string leaves a trailing space, which browsers ignore
            // in class lists.
            builder.AddAttribute(19, "class", "lmb-booth " + GetStatusClass(item) + " " + (isSelected ? "is-selected" : ""));
            builder.AddAttribute(20, "style", $"width:{boxWidth}px; height:{boxHeight}px; left:{left}px; top:{top}px;");
            builder.AddAttribute(21, "title", BuildTitle(item));
            // item is a new variable on each foreach iteration, so each button's callback selects
            // its own Id.
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectAsync(item.Id)));

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "st-location-map-box-content");

            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "st-location-map-box-code");
            builder.AddContent(27, item.LocationCode);
            builder.CloseElement();

            if (ShowTypeLine)
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "st-location-map-box-type");
                builder.AddContent(30, string.IsNullOrWhiteSpace(item.Type) ? "Location" : item.Type);
                builder.CloseElement();
            }

            builder.AddMarkupContent(31, "<div class=\"st-location-map-box-divider\"></div>\r\n\r\n                        ");

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "st-location-map-box-size");
            builder.AddContent(34, GetCornerSize(item));
            builder.CloseElement();

            if (!string.IsNullOrWhiteSpace(item.PricingTier))
            {
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "st-location-map-box-tier");
                builder.AddContent(37, item.PricingTier);
                builder.CloseElement();
            }

            if (ShowVendorName && !string.IsNullOrWhiteSpace(item.VendorDisplayName))
            {
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "st-location-map-box-vendor");
                builder.AddContent(40, item.VendorDisplayName);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Clicks are ignored unless the parent has bound a handler.
    /// </summary>
    private async Task SelectAsync(int id)
    {
        if (SelectedLocationIdChanged.HasDelegate)
        {
            await SelectedLocationIdChanged.InvokeAsync(id);
        }
    }

    /// <summary>
    /// Builds the tooltip from the code first, then type, pricing tier and vendor name when not
    /// blank, whether or not ShowVendorName is on. For example, B7 with tier Premium and nothing
    /// else gives B7 • Premium.
    /// </summary>
    private static string BuildTitle(LocationMapItem item)
    {
        var parts = new List<string> { item.LocationCode };

        if (!string.IsNullOrWhiteSpace(item.Type))
        {
            parts.Add(item.Type);
        }

        if (!string.IsNullOrWhiteSpace(item.PricingTier))
        {
            parts.Add(item.PricingTier);
        }

        if (!string.IsNullOrWhiteSpace(item.VendorDisplayName))
        {
            parts.Add(item.VendorDisplayName);
        }

        return string.Join(" • ", parts);
    }

    /// <summary>
    /// Feet map one to one onto pixels, clamped to 46..320 wide. A null WidthFeet uses 75, and 30.5
    /// ft rounds to 30.
    /// </summary>
    private int GetBoxWidth(LocationMapItem item)
    {
        return Math.Clamp((int)Math.Round(item.WidthFeet ?? 75), 46, 320);
    }

    /// <summary>
    /// Depth is clamped to 40..280 px, with 75 when null.
    /// </summary>
    private int GetBoxHeight(LocationMapItem item)
    {
        return Math.Clamp((int)Math.Round(item.DepthFeet ?? 75), 40, 280);
    }

    /// <summary>
    /// Clamps X so the box fits inside the padding. BoardWidth 1600 and a 120 px box give maxLeft
    /// 1464, so LayoutX 2000 draws at 1464 and -10 draws at 16. Math.Max keeps maxLeft at least 16
    /// for boards narrower than the box, because Math.Clamp throws when min exceeds max.
    /// </summary>
    private int GetLeft(LocationMapItem item, int boxWidth)
    {
        var rawLeft = (int)Math.Round(item.LayoutX ?? BoardPadding);
        var maxLeft = Math.Max(BoardPadding, BoardWidth - boxWidth - BoardPadding);
        return Math.Clamp(rawLeft, BoardPadding, maxLeft);
    }

    /// <summary>
    /// Same rule vertically: BoardHeight 1000 and a 40 px box give tops from 16 to 944.
    /// </summary>
    private int GetTop(LocationMapItem item, int boxHeight)
    {
        var rawTop = (int)Math.Round(item.LayoutY ?? BoardPadding);
        var maxTop = Math.Max(BoardPadding, BoardHeight - boxHeight - BoardPadding);
        return Math.Clamp(rawTop, BoardPadding, maxTop);
    }

    /// <summary>
    /// Markers use a fixed 180 px right reserve instead of a size, so BoardWidth 1600 allows lefts
    /// from 16 to 1420.
    /// </summary>
    private int GetMarkerLeft(LayoutMarker marker)
    {
        var rawLeft = (int)Math.Round(marker.LayoutX);
        var maxLeft = Math.Max(BoardPadding, BoardWidth - 180);
        return Math.Clamp(rawLeft, BoardPadding, maxLeft);
    }

    /// <summary>
    /// Uses a fixed 60 px bottom reserve, so BoardHeight 1000 allows tops from 16 to 940.
    /// </summary>
    private int GetMarkerTop(LayoutMarker marker)
    {
        var rawTop = (int)Math.Round(marker.LayoutY);
        var maxTop = Math.Max(BoardPadding, BoardHeight - 60);
        return Math.Clamp(rawTop, BoardPadding, maxTop);
    }

    /// <summary>
    /// Shows the stored feet, not the clamped box size, so a 400 by 30 ft booth reads 400x30 inside
    /// a 320 by 40 px box.
    /// </summary>
    private string GetCornerSize(LocationMapItem item)
    {
        return $"{FormatBoardDimension(item.WidthFeet)}x{FormatBoardDimension(item.DepthFeet)}";
    }

    /// <summary>
    /// Null, zero or negative values give 0. Positive values round half to even, so 2.5 gives 2.
    /// </summary>
    private static string FormatBoardDimension(decimal? value)
    {
        if (!value.HasValue || value.Value <= 0)
        {
            return "0";
        }

        var friendly = Math.Round(value.Value);
        return friendly.ToString("0");
    }

    /// <summary>
    /// MarkerType names must match exactly, case included; anything else, null included, falls to
    /// lm-marker-default. Both aisle kinds also get the walkway class.
    /// </summary>
    private static string GetMarkerClass(LayoutMarker marker)
    {
        var css = marker.MarkerType switch
        {
            "FrontDoor" => "lm-marker-door",
            "Register" => "lm-marker-register",
            "MainAisle" => "lm-marker-walkway lm-marker-main-aisle",
            "SideAisle" => "lm-marker-walkway lm-marker-side-aisle",
            "Walkway" => "lm-marker-walkway",
            "Restroom" => "lm-marker-restroom",
            "Exit" => "lm-marker-exit",
            "Office" => "lm-marker-office",
            "Storage" => "lm-marker-storage",
            _ => "lm-marker-default"
        };

        // Only a rotation of exactly 90 gets the rotated class.
        if (marker.Rotation == 90)
        {
            css += " rotated";
        }

        return css;
    }

    /// <summary>
    /// Inactivity is checked first, so an inactive booth assigned to the current vendor is
    /// booth-unavailable. An active assigned booth is booth-occupied, and every other active booth
    /// is booth-available.
    /// </summary>
    private string GetStatusClass(LocationMapItem item)
    {
        if (!item.IsActive)
        {
            return "booth-unavailable";
        }

        if (item.IsAssignedToCurrentVendor)
        {
            return "booth-occupied";
        }

        return "booth-available";
    }

    /// <summary>
    /// Bootstrap Icons classes keyed on the same MarkerType names, with a map pin as the fallback.
    /// </summary>
    private static string GetMarkerIcon(LayoutMarker marker)
    {
        return marker.MarkerType switch
        {
            "FrontDoor" => "bi bi-door-open",
            "Register" => "bi bi-cash-register",
            "MainAisle" => "bi bi-signpost-split",
            "SideAisle" => "bi bi-arrows",
            "Walkway" => "bi bi-arrows-move",
            "Restroom" => "bi bi-badge-wc",
            "Exit" => "bi bi-box-arrow-right",
            "Office" => "bi bi-building",
            "Storage" => "bi bi-box-seam",
            _ => "bi bi-pin-map"
        };
    }
}
