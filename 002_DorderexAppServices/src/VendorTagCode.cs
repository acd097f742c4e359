namespace Dorderex.App.Services;

/// <summary>
/// Normalized vendor display tag: <c>{LOCATION_CODE}-{ITEM_NUMBER}</c>.
/// </summary>
public static class VendorTagCode
{
    /// <summary>Shared location code for items on no booth.</summary>
    public const string BoothNone = "000";

    /// <summary>Location code of a vendor's own default spot, e.g. vendor 7 gives "V7".</summary>
    public static string OwnDefaultLocationCode(int vendorId) => $"V{vendorId}";

    public static string NormalizePart(string? value) =>
        (value ?? string.Empty).Trim().ToUpperInvariant();

    /// <returns>Normalized tag, or empty if either part is missing.</returns>
    public static string Build(string locationCode, string? itemNumber)
    {
        // Both parts are trimmed and upper-cased, so " ab " and "AB" give the same tag, e.g. "ab",
        // "12" gives "AB-12".
        var loc = NormalizePart(locationCode);
        var item = NormalizePart(itemNumber);
        // Either part blank after trimming yields an empty tag rather than a dangling dash.
        if (string.IsNullOrWhiteSpace(loc) || string.IsNullOrWhiteSpace(item))
            return string.Empty;
        return $"{loc}-{item}";
    }
}
