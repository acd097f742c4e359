/*
 * Holds a fixed schema.org JSON-LD document describing the industries page as a collection whose
 * main entity is an ordered list of five industry page URLs.
 */
namespace Dorderex.UI.Pages.Marketing.Industries;

public partial class Industries
{
    /// <summary>
    /// In this verbatim string each doubled quote becomes one JSON quote, and the indentation and
    /// line breaks are kept as written. The list positions run 1 to 5 in order, so a new entry
    /// takes the next number.
    /// </summary>
    private const string JsonLd = @"{
        ""@context"": ""https://schema.org"",
        ""@type"": ""CollectionPage"",
        ""name"": ""Industries | Dorderex"",
        ""description"": ""Browse Dorderex by industry: offline-first POS and inventory software for small retail, pop-up shops, seasonal sellers, flea markets, vendor malls, and flexible checkout workflows."",
        ""mainEntity"": {
        ""@type"": ""ItemList"",
        ""itemListElement"": [
            { ""@type"": ""ListItem"", ""position"": 1, ""url"": ""https://dorderex.example/pop-up-retail-inventory-tool"" },
            { ""@type"": ""ListItem"", ""position"": 2, ""url"": ""https://dorderex.example/flea-market-vendor-software"" },
            { ""@type"": ""ListItem"", ""position"": 3, ""url"": ""https://dorderex.example/simple-pos-with-barcode-scanner"" },
            { ""@type"": ""ListItem"", ""position"": 4, ""url"": ""https://dorderex.example/small-business-barcode-inventory"" },
            { ""@type"": ""ListItem"", ""position"": 5, ""url"": ""https://dorderex.example/fireworks-inventory-software"" }
        ]
        }
    }";

}
