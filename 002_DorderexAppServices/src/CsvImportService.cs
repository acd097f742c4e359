/*
 * Turns CSV text into validated product rows without touching the database. ParseRaw splits the
 * text into records of fields and honours double quotes. The first record is the header, which
 * BuildHeaderIndex maps to column positions. ParseProducts then reads Name, Barcode and Price from
 * each later record through Cell. It collects one error message per rejected line rather than
 * throwing. A missing Name column stops the parse before any data row is read, while the Barcode
 * and Price columns may be absent.
 */
using System.Text;

namespace Dorderex.App.Services;

/// <summary>
/// Simple CSV importer (no third-party dependency).
/// Expected headers (case-insensitive): Name, Barcode, Price
/// Example: Name,Barcode,Price
/// </summary>
public sealed class CsvImportService
{
    /// <summary>
    /// Parses & validates CSV text into rows.
    /// Returns rows + errors. Does NOT touch the database.
    /// </summary>
    public List<Row> ParseProducts(string csvText, out List<string> errors)
    {
        errors = new();

        // Text that is empty or holds only blank lines yields no records, because ParseRaw drops
        // trailing empty records, so it is reported here as empty.
        var rawRows = ParseRaw(csvText);
        if (rawRows.Count == 0)
        {
            errors.Add("CSV file is empty.");
            return new List<Row>();
        }

        var header = rawRows[0];
        var headerIndex = BuildHeaderIndex(header);

        // Required: Name
        if (!headerIndex.TryGetValue("name", out var nameIdx))
            errors.Add("Missing required column: Name");

        // Optional
        if (!headerIndex.TryGetValue("barcode", out var barcodeIdx))
            barcodeIdx = -1;
        // An absent optional column gets index -1, which the reads below test for so they yield
        // null instead of reading a cell.
        if (!headerIndex.TryGetValue("price", out var priceIdx))
            priceIdx = -1;

        // At this point the only possible error is the missing Name column, so no rows are
        // returned and the caller sees just that message.
        if (errors.Count > 0)
            return new List<Row>();

        var rows = new List<Row>();

        // Data starts at row index 1
        for (var i = 1; i < rawRows.Count; i++)
        {
            var line = rawRows[i];
            if (IsRowEmpty(line))
                continue;

            var lineNo = i + 1; // human-readable (1-based + header)
            // Cell returns null for a record shorter than the Name column, which becomes an empty
            // name and is rejected below.
            var name = Cell(line, nameIdx)?.Trim() ?? "";

            var barcode = barcodeIdx >= 0 ? Cell(line, barcodeIdx)?.Trim() : null;
            var priceText = priceIdx >= 0 ? Cell(line, priceIdx)?.Trim() : null;

            if (string.IsNullOrWhiteSpace(name))
            {
                errors.Add($"Line {lineNo}: Name is required.");
                continue;
            }

            // A blank or absent price leaves 0; only non-blank text that fails to parse rejects
            // the line.
            decimal price = 0m;
            if (!string.IsNullOrWhiteSpace(priceText) &&
                !TryParsePrice(priceText, out price))
            {
                errors.Add($"Line {lineNo}: Invalid price '{priceText}'.");
                continue;
            }

            // Math.Round with no mode rounds midpoints to even, so 2.345 becomes 2.34 and 2.355
            // becomes 2.36.
            rows.Add(new Row(
                LineNo: lineNo,
                Name: NormalizeName(name),
                Barcode: NormalizeBarcode(barcode),
                Price: Math.Round(price, 2)
            ));
        }

        return rows;
    }

    // ------------------------------------------------------------
    // Parsing helpers (tiny CSV logic)
    // ------------------------------------------------------------

    private List<List<string>> ParseRaw(string text)
    {
        // Streaming-ish parser supporting quotes. Good enough for most Excel CSV.
        var rows = new List<List<string>>();
        var current = new List<string>();
        var sb = new StringBuilder();

        bool inQuotes = false;

        // Quote characters switch quoted mode on and off and are not kept, so commas and newlines
        // inside quotes stay part of the field; inside quotes a doubled quote emits one quote.
        for (int i = 0; i < text.Length; i++)
        {
            var ch = text[i];

            if (inQuotes)
            {
                if (ch == '"')
                {
                    // Escaped quote ("")
                    if (i + 1 < text.Length && text[i + 1] == '"')
                    {
                        sb.Append('"');
                        i++; // skip next
                    }
                    else
                    {
                        inQuotes = false;
                    }
                }
                else
                {
                    sb.Append(ch);
                }

                continue;
            }

            // Not in quotes
            if (ch == '"')
            {
                inQuotes = true;
                continue;
            }

            if (ch == ',')
            {
                current.Add(sb.ToString());
                sb.Clear();
                continue;
            }

            if (ch == '\r')
                continue; // ignore CR (Windows newlines)

            // A newline ends both the current field and the current record.
            if (ch == '\n')
            {
                current.Add(sb.ToString());
                sb.Clear();

                rows.Add(current);
                current = new List<string>();
                continue;
            }

            sb.Append(ch);
        }

        // last field
        current.Add(sb.ToString());
        // The final field and record are always added, so text without a trailing newline keeps
        // its last line; empty text becomes one record holding one empty field, which the loop
        // below then removes.
        rows.Add(current);

        // remove trailing empty row if user ended file with newline
        while (rows.Count > 0 && IsRowEmpty(rows[^1]))
            rows.RemoveAt(rows.Count - 1);

        return rows;
    }

    private Dictionary<string, int> BuildHeaderIndex(List<string> header)
    {
        var dict = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < header.Count; i++)
        {
            // Names are trimmed and lowercased, and the dictionary also ignores case, so "Price"
            // and " PRICE " both map to "price"; blank header cells are skipped.
            var h = (header[i] ?? "").Trim().Trim('"').ToLowerInvariant();
            if (string.IsNullOrWhiteSpace(h)) continue;
            // When a header name repeats, the first column with that name wins.
            if (!dict.ContainsKey(h))
                dict[h] = i;
        }
        return dict;
    }

    private static string? Cell(List<string> row, int idx)
    {
        // A negative index (absent column) and an index past the record's end both give null.
        if (idx < 0 || idx >= row.Count) return null;
        return row[idx];
    }

    /// <summary>
    /// A record whose cells are all blank or whitespace counts as empty, and such rows are skipped
    /// without any error.
    /// </summary>
    private static bool IsRowEmpty(List<string> row)
        => row.All(c => string.IsNullOrWhiteSpace(c));

    // ------------------------------------------------------------
    // Normalization helpers
    // ------------------------------------------------------------

    private static string NormalizeName(string name)
    {
        // Trim & keep it simple: no weird filters, just trim.
        return name.Trim();
    }

    private static string? NormalizeBarcode(string? barcode)
    {
        // Blank barcodes become null, so an empty cell and an absent column look the same to
        // callers.
        if (string.IsNullOrWhiteSpace(barcode))
            return null;

        // Keep as-is trimmed (no capitalization toggles).
        return barcode.Trim();
    }

    /// <summary>
    /// Dollar signs and commas are stripped before parsing with the invariant culture, so
    /// "$1,250.00" parses as 1250.00; NumberStyles.Number still allows surrounding whitespace, a
    /// leading sign and a decimal point.
    /// </summary>
    private static bool TryParsePrice(string input, out decimal price)
    {
        // Accept "12.50", "1,250.00", "$12.50"
        input = input.Replace("$", "").Replace(",", "").Trim();

        return decimal.TryParse(
            input,
            System.Globalization.NumberStyles.Number,
            System.Globalization.CultureInfo.InvariantCulture,
            out price
        );
    }

    /// <summary>
    /// LineNo carries the same numbering that the error messages use.
    /// </summary>
    public sealed record Row(int LineNo, string Name, string? Barcode, decimal Price);
}
