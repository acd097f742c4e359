/*
 * Draws a fixed-size floor board as absolutely positioned HTML: a grid layer, then each active
 * layout marker, then one button per location item sized from its feet dimensions and placed from
 * its layout coordinates. Computed sizes and positions are clamped to the board. A click raises
 * SelectedLocationIdChanged with the item's Id, and the highlight moves only when the parent
 * passes the new SelectedLocationId back in.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Dorderex.Data.Entities;

namespace Dorderex.UI.Components.Shared;

public class LocationMapBoard : ComponentBase
{
    /// <summary>
    /// Pixel gap kept between item boxes and the board edges. It is also the fallback coordinate
    /// for items without a layout position and the lower bound for marker positions.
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
    /// Sequence numbers are fixed per call site, not counters, so Blazor's diff can match elements
    /// across renders. Loop bodies reuse them, and with no keys set their elements are matched by
    /// list position. The three final CloseElement calls end the board, wrap and shell divs in that
    /// order.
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
            // Vendor ownership wins, so an item assigned to the current vendor gets is-mine even
            // when it is inactive.
            var stateClass = item.IsAssignedToCurrentVendor ? "is-mine" : item.IsActive ? "is-active" : "is-inactive";

            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "type", "button");
            builder.AddAttribute(19, "class", "st-location-map-box " + stateClass + " " + (isSelected ? "is-selected" : null));
            builder.AddAttribute(20, "style", $"left:{left}px; top:{top}px; width:{boxWidth}px; height:{boxHeight}px;");
            builder.AddAttribute(21, "title", BuildTitle(item));
            // The foreach variable is fresh on each iteration in C#, so each button's lambda
            // reports its own Id.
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
    /// With no parent handler bound, clicks do nothing.
    /// </summary>
    private async Task SelectAsync(int id)
    {
        if (SelectedLocationIdChanged.HasDelegate)
        {
            await SelectedLocationIdChanged.InvokeAsync(id);
        }
    }

    /// <summary>
    /// Joins the code with whichever of type, tier and vendor name are not blank, whether or not
    /// ShowVendorName is on. For example, code A12, type Booth, no tier and vendor V1 give A12 •
    /// Booth • V1.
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
    /// One foot maps to one pixel: the rounded width is clamped to 46..320, with 75 when WidthFeet
    /// is null. For example, 10 ft gives 46 and 500 ft gives 320.
    /// </summary>
    private int GetBoxWidth(LocationMapItem item)
    {
        return Math.Clamp((int)Math.Round(item.WidthFeet ?? 75), 46, 320);
    }

    private int GetBoxHeight(LocationMapItem item)
    {
        return Math.Clamp((int)Math.Round(item.DepthFeet ?? 75), 40, 280);
    }

    /// <summary>
    /// Keeps the whole box inside the padded board. BoardWidth 1600 and a 75 px box give maxLeft
    /// 1509, so LayoutX 1550 draws at 1509. Math.Max stops maxLeft dropping below 16 on a board
    /// narrower than the box, because Math.Clamp throws when min exceeds max.
    /// </summary>
    private int GetLeft(LocationMapItem item, int boxWidth)
    {
        var rawLeft = (int)Math.Round(item.LayoutX ?? BoardPadding);
        var maxLeft = Math.Max(BoardPadding, BoardWidth - boxWidth - BoardPadding);
        return Math.Clamp(rawLeft, BoardPadding, maxLeft);
    }

    /// <summary>
    /// Vertical counterpart: BoardHeight 1000 and a 280 px box allow tops from 16 to 704.
    /// </summary>
    private int GetTop(LocationMapItem item, int boxHeight)
    {
        var rawTop = (int)Math.Round(item.LayoutY ?? BoardPadding);
        var maxTop = Math.Max(BoardPadding, BoardHeight - boxHeight - BoardPadding);
        return Math.Clamp(rawTop, BoardPadding, maxTop);
    }

    /// <summary>
    /// Markers have no computed width, so a fixed 180 px is reserved at the right edge. BoardWidth
    /// 1600 allows lefts from 16 to 1420.
    /// </summary>
    private int GetMarkerLeft(LayoutMarker marker)
    {
        var rawLeft = (int)Math.Round(marker.LayoutX);
        var maxLeft = Math.Max(BoardPadding, BoardWidth - 180);
        return Math.Clamp(rawLeft, BoardPadding, maxLeft);
    }

    private int GetMarkerTop(LayoutMarker marker)
    {
        var rawTop = (int)Math.Round(marker.LayoutY);
        var maxTop = Math.Max(BoardPadding, BoardHeight - 60);
        return Math.Clamp(rawTop, BoardPadding, maxTop);
    }

    /// <summary>
    /// The label uses raw feet, not the clamped pixels. A 500 by 20 ft item reads 500x20 inside a
    /// 320 by 40 px box. A null width reads 0 while its box is drawn 75 px wide.
    /// </summary>
    private string GetCornerSize(LocationMapItem item)
    {
        return $"{FormatBoardDimension(item.WidthFeet)}x{FormatBoardDimension(item.DepthFeet)}";
    }

    /// <summary>
    /// Null, zero and negative values print 0. Other values round half to even, so 10.5 prints 10
    /// and 11.5 prints 12.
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
    /// MarkerType must match exactly, case included; null or unknown values get lm-marker-default.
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

        // Only exactly 90 adds the rotated class; other angles rotate solely through the inline
        // style.
        if (marker.Rotation == 90)
        {
            css += " rotated";
        }

        return css;
    }

    /// <summary>
    /// Bootstrap Icons classes keyed on the same MarkerType names, with a map pin for anything
    /// else.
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
