/*
 * Supplies the sample market page with a fixed, hard-coded set of fourteen booths, each pairing
 * display text with a style class and a row and column placement.
 */
using Microsoft.AspNetCore.Components;

namespace Dorderex.UI.Pages.Marketing.Map;

public partial class SampleMarket : ComponentBase
{
    private sealed record BoothVm(
        string Code,
        string Name,
        string Type,
        string Status,
        string Class,
        string Column,
        string Row);
    /// <summary>
    /// The expression body builds a new list on every read.
    /// </summary>
    private IReadOnlyList<BoothVm> Booths => new List<BoothVm>
    {
        new("A-01", "Front Finds", "10x10 booth", "Assigned", "booth", "1 / span 3", "1 / span 2"),
        new("A-04", "Open Space", "10x10 booth", "Available", "available", "5 / span 2", "1 / span 2"),
        new("A-12", "Vintage Corner", "Large booth", "Featured", "featured", "7 / span 2", "1 / span 2"),
        new("B-01", "Home Goods", "Standard booth", "Assigned", "booth", "10 / span 3", "1 / span 2"),

        new("C-07", "Collectible Case", "Glass case", "Assigned", "booth", "1 / span 2", "3"),
        new("C-09", "Small Treasures", "Glass case", "Assigned", "booth", "5 / span 2", "3"),
        new("W-03", "Wall Gallery", "Wall display", "Featured", "featured", "7 / span 2", "3"),
        new("B-08", "Open Table", "Table space", "Available", "available", "10 / span 2", "3"),

        new("S-02", "Shelf Market", "Shelf space", "Assigned", "booth", "1 / span 2", "5"),
        new("S-05", "Open Shelf", "Shelf space", "Available", "available", "5 / span 2", "5"),
        new("T-01", "Seasonal Table", "Table space", "Assigned", "booth", "7 / span 2", "5"),
        new("T-02", "Pop-Up Feature", "Feature table", "Featured", "featured", "10 / span 3", "5"),

        new("D-01", "Vendor Row", "Long booth", "Assigned", "booth", "1 / span 3", "6 / span 2"),
        new("D-04", "Market Goods", "Large booth", "Assigned", "booth", "5 / span 4", "6 / span 2")
    };
}
