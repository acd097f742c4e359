/*
 * Builds shop URLs for products from a slug of the product name. BuildSlug lowercases the name,
 * keeps letters and digits (accented ones too), and folds each run of other characters into a
 * single dash. Matches compares a given slug to the product's slug without regard to case.
 */
using Dorderex.Data.Entities;

namespace Dorderex.UI.Services;

public static class PublicProductUrl
{
    public static string Build(Product product)
    {
        return $"/shop/product/{BuildSlug(product.Name)}";
    }

    public static string BuildSlug(string? value)
    {
        // Example: "  Café Latte (Large)! " becomes "café-latte-large"; the dash left over from
        // ")!" is trimmed at the end.
        var raw = (value ?? string.Empty).Trim().ToLowerInvariant();
        if (string.IsNullOrWhiteSpace(raw))
        {
            return "product";
        }

        var chars = new System.Text.StringBuilder();
        var lastDash = false;

        foreach (var c in raw)
        {
            if (char.IsLetterOrDigit(c))
            {
                chars.Append(c);
                lastDash = false;
            }
            else if (!lastDash)
            {
                chars.Append('-');
                lastDash = true;
            }

            // Stops once 90 characters are collected; a dash left at the cut is trimmed below.
            if (chars.Length >= 90)
            {
                break;
            }
        }

        var slug = chars.ToString().Trim('-');
        // Names made only of symbols, such as "!!!", reduce to an empty slug and become "product".
        return string.IsNullOrWhiteSpace(slug) ? "product" : slug;
    }

    public static bool Matches(Product product, string? slug)
    {
        return string.Equals(
            BuildSlug(product.Name),
            (slug ?? string.Empty).Trim(),
            StringComparison.OrdinalIgnoreCase);
    }
}
