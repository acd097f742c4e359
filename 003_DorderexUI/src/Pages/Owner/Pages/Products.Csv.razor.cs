/*
 * Backs the owner Products page with CSV export and import, label printing, barcode scanning,
 * product photo preparation and plan-limit lookup. Import runs in two steps: OnFileSelected parses
 * the chosen file into CsvPreview rows and CsvValidation flags, and ImportCsvAsync sends those
 * same rows to ImportService only if the flags pass and the plan limit allows the new active
 * products. Label printing reads SelectedProductIds and the per-product copy counts in
 * _labelCopies, which the selection and copy methods keep up to date. Plan helpers turn a
 * workspace billing record into a canonical plan key, then into ProductLimit and PlanName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Dorderex.App.Services;
using Dorderex.Core.AppMode;
using Dorderex.Core.Billing;
using Dorderex.Core.Labels;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Dorderex.UI.Layout.Owner;
using Dorderex.UI.Services;

namespace Dorderex.UI.Pages.Owner.Pages;

public partial class Products
{
    // ---------------------------
    // CSV import state
    // ---------------------------
    [Inject] private ProductCsvImportService ImportService { get; set; } = null!;

    // ---------------------------
    // Vendor/location helpers
    // ---------------------------
    private static async Task<int?> GetDefaultVendorLocationIdAsync(AppDbContext db, Guid workspaceId, int vendorId)
    {
        // Midnight UTC of the current day, so an assignment that starts later today is not yet
        // counted, while one that ends earlier today still is.
        var today = DateTime.UtcNow.Date;

        // Primary assignments come first (true sorts above false), then the most recent start; the
        // int? projection makes FirstOrDefaultAsync return null when the vendor has no current
        // assignment.
        return await db.VendorLocationAssignments
            .AsNoTracking()
            .Where(x => x.WorkspaceId == workspaceId
                        && x.VendorId == vendorId
                        && x.StartUtc <= today
                        && (x.EndUtc == null || x.EndUtc >= today))
            .OrderByDescending(x => x.IsPrimary)
            .ThenByDescending(x => x.StartUtc)
            .Select(x => (int?)x.LocationId)
            .FirstOrDefaultAsync();
    }

    // ---------------------------
    // Export
    // ---------------------------
    private async Task ExportProductsCsvAsync()
    {
        // Any failure, including the database query or the JS call, ends up in the page error
        // message instead of escaping the click handler.
        try
        {
            ProductPageErrorMessage = null;
            ProductModalErrorMessage = null;

            // Plan gate: below the Essential tier the export stops here without touching the
            // database.
            if (!CanExportCsv)
            {
                ProductPageErrorMessage = "CSV export is included with Essential and higher.";
                return;
            }

            using var db = await DbFactory.CreateDbContextAsync();

            // A null id means no workspace could be resolved for this context, so there is nothing
            // to export.
            var wid = await GetWorkspaceIdAsync(db);
            if (wid is null)
            {
                ProductPageErrorMessage = "Workspace not found.";
                return;
            }

            // Read-only query, so no change tracking; rows are sorted by name to give a stable
            // file order.
            var rows = await db.Products
                .AsNoTracking()
                .Where(p => p.WorkspaceId == wid.Value)
                .OrderBy(p => p.Name)
                .ToListAsync();

            var csv = new System.Text.StringBuilder();
            // Column order here matches the fallback indices used by OnFileSelected (Name 0
            // through IsActive 6), so an exported file can be imported again even if its header
            // were missing a name.
            csv.AppendLine("Name,Barcode,Price,Category,Subcategory,OnHand,IsActive");

            foreach (var p in rows)
            {
                csv.Append(EscapeCsv(p.Name)); csv.Append(',');
                csv.Append(EscapeCsv(p.Barcode ?? "")); csv.Append(',');
                // The "0.##" format drops trailing zeros and rounds to two places: 9.50 becomes
                // "9.5", 10.00 becomes "10", 9.999 becomes "10".
                csv.Append(p.Price.ToString("0.##")); csv.Append(',');
                csv.Append(EscapeCsv(p.Category ?? "")); csv.Append(',');
                csv.Append(EscapeCsv(p.Subcategory ?? "")); csv.Append(',');
                csv.Append(p.OnHand); csv.Append(',');
                // Lowercase "true"/"false" are accepted by bool.TryParse on import.
                csv.Append(p.IsActive ? "true" : "false");
                csv.AppendLine();
            }

            // UTC timestamp to the minute, e.g. Dorderex-products-20240101-0930.csv style names,
            // so repeated exports do not share a name within different minutes.
            var fileName = $"Dorderex-products-{DateTime.UtcNow:yyyyMMdd-HHmm}.csv";
            // The whole CSV text is handed to the browser-side downloadFile function, which
            // receives the file name and content.
            await JS.InvokeVoidAsync("downloadFile", fileName, csv.ToString());
        }
        catch (Exception ex)
        {
            ProductPageErrorMessage = "Export failed: " + ex.Message;
        }
    }

    /// <summary>
    /// Quotes a field only when it holds a comma, quote or line break, doubling inner quotes: a,b
    /// becomes "a,b" and He said "hi" becomes "He said ""hi""". Null is written as an empty field.
    /// </summary>
    private static string EscapeCsv(string? value)
    {
        value ??= "";

        var needsQuotes =
            value.Contains(',') ||
            value.Contains('"') ||
            value.Contains('\n') ||
            value.Contains('\r');

        if (!needsQuotes) return value;

        var escaped = value.Replace("\"", "\"\"");
        return $"\"{escaped}\"";
    }

    // ---------------------------
    // Label options modal
    // ---------------------------
    private void OpenLabelOptions()
    {
        // Clamps both values to at least 1 before the modal opens, so its inputs never start at
        // zero or below.
        DefaultCopies = Math.Max(1, DefaultCopies);
        LabelOptions.Columns = Math.Max(1, LabelOptions.Columns);
        ShowLabelOptions = true;
    }

    private void CloseLabelOptions() => ShowLabelOptions = false;

    // ---------------------------
    // Selection logic
    // ---------------------------
    private void ClearSelection() => SelectedProductIds.Clear();

    private void ToggleSelected(int productId, ChangeEventArgs e)
    {
        // Only a true checkbox value adds the id; false, a non-bool value or a null event all
        // remove it, and HashSet semantics make repeats harmless.
        if (e?.Value is bool b && b)
            SelectedProductIds.Add(productId);
        else
            SelectedProductIds.Remove(productId);
    }

    /// <summary>
    /// Fills a copy count only for products that have none yet, so counts the user already changed
    /// survive; a DefaultCopies of 0 is seeded as 1.
    /// </summary>
    private void SeedCopiesDefaults()
    {
        var defaultCopies = Math.Max(1, DefaultCopies);

        // All is walked rather than PageItems, so products on every page get a default.
        foreach (var p in All)
        {
            if (!_labelCopies.ContainsKey(p.Id))
                _labelCopies[p.Id] = defaultCopies;
        }
    }

    /// <summary>
    /// Affects only the products shown on the current page; selections made on other pages are left
    /// alone.
    /// </summary>
    private void ToggleSelectAllOnPage(ChangeEventArgs e)
    {
        if (e?.Value is bool b && b)
        {
            foreach (var p in PageItems)
                SelectedProductIds.Add(p.Id);
        }
        else
        {
            foreach (var p in PageItems)
                SelectedProductIds.Remove(p.Id);
        }
    }

    // ---------------------------
    // Printing
    // ---------------------------
    private void PrintOneLabel(Product p)
    {
        // The copies parameter uses an id=count pair, e.g. product 42 with 3 copies gives "42=3",
        // escaped to 42%3D3 in the query.
        var id = p.Id;
        var copiesVal = GetCopies(id);
        var copies = $"{id}={copiesVal}";

        var url =
            $"/labels/pdf?ids={id}&copies={Uri.EscapeDataString(copies)}&type={Uri.EscapeDataString(LabelPrintTypeQueryValue)}";

        // forceLoad makes the browser issue a real request, so the server endpoint can answer with
        // the PDF instead of in-app routing.
        Nav.NavigateTo(url, forceLoad: true);
    }

    private void PrintSelectedLabels()
    {
        // Selected ids are matched against All, so ids of products no longer loaded are dropped;
        // with nothing left no navigation happens.
        var items = All.Where(x => SelectedProductIds.Contains(x.Id)).ToList();
        if (items.Count == 0) return;

        var ids = string.Join(",", items.Select(x => x.Id));
        // Example: products 5 and 9 with 2 and 1 copies give ids "5,9" and copies "5=2,9=1", each
        // escaped as a single query value.
        var copies = string.Join(",", items.Select(x => $"{x.Id}={GetCopies(x.Id)}"));

        var url =
            $"/labels/pdf?ids={Uri.EscapeDataString(ids)}&copies={Uri.EscapeDataString(copies)}&type={Uri.EscapeDataString(LabelPrintTypeQueryValue)}";

        Nav.NavigateTo(url, forceLoad: true);
    }

    // ---------------------------
    // CSV import preview
    // ---------------------------
    private async Task OnFileSelected(InputFileChangeEventArgs e)
    {
        // Every new file choice resets the message, preview and validation flags so rows from an
        // earlier file never mix with the new one.
        CsvStatusMessage = null;
        SelectedFile = e.File;

        CsvPreview.Clear();
        CsvValidation = new CsvValidationState();

        if (SelectedFile is null)
            return;

        string text;
        try
        {
            // Reads at most 10 MB; read failures raised as IOException are shown as a status
            // message and leave an empty preview.
            await using var stream = SelectedFile.OpenReadStream(maxAllowedSize: 10 * 1024 * 1024);
            using var reader = new StreamReader(stream);

            text = await reader.ReadToEndAsync();
        }
        catch (IOException ex)
        {
            CsvStatusMessage = "Could not read the CSV file. " + ex.Message;
            return;
        }

        // Splitting on '\n' and trimming '\r' handles both LF and CRLF files; blank and
        // whitespace-only lines are discarded before row numbering.
        var rawLines = text.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        var lines = rawLines
            .Select(l => l.Trim().TrimEnd('\r'))
            .Where(l => !string.IsNullOrWhiteSpace(l))
            .ToList();

        if (lines.Count == 0)
            return;

        // The first non-blank line is always taken as the header, which is why HasHeader is set
        // without checking its content.
        var headerLine = lines[0];
        var header = ParseCsvLine(headerLine).ToArray();

        CsvValidation.HasHeader = true;
        // Only 3, 4, 5 or 7 header columns pass, e.g. Name,Barcode,Price (3) or the full export
        // header (7); a 6-column header fails this flag.
        CsvValidation.HasValidColumnCount = header.Length == 3 || header.Length == 4 || header.Length == 5 || header.Length == 7;

        // The map is case-insensitive, so a header of "name,price" satisfies both column checks.
        var headerMap = BuildHeaderMap(headerLine);
        CsvValidation.HasNameColumn = headerMap.ContainsKey("Name");
        CsvValidation.HasPriceColumn = headerMap.ContainsKey("Price");

        // Starts at 1 for the header so the first data row is reported as row 2, matching the
        // non-blank line count.
        var rowNumber = 1;
        foreach (var line in lines.Skip(1))
        {
            rowNumber++;
            var parts = ParseCsvLine(line).ToArray();

            // A header name wins over position; the fallback index is used only when the header
            // does not contain that column name.
            var name = GetCol(parts, headerMap, "Name", fallbackIndex: 0);
            var barcode = GetCol(parts, headerMap, "Barcode", fallbackIndex: 1);
            var priceRaw = GetCol(parts, headerMap, "Price", fallbackIndex: 2);
            var category = GetCol(parts, headerMap, "Category", fallbackIndex: 3);
            var subcategory = GetCol(parts, headerMap, "Subcategory", fallbackIndex: 4);
            var onHandRaw = GetCol(parts, headerMap, "OnHand", fallbackIndex: 5);
            var isActiveRaw = GetCol(parts, headerMap, "IsActive", fallbackIndex: 6);

            var previewRow = new ProductCsvImportRowPreview
            {
                RowNumber = rowNumber,
                LineNo = rowNumber,
                Name = name,
                Barcode = barcode,
                Category = string.IsNullOrWhiteSpace(category) ? null : category,
                Subcategory = string.IsNullOrWhiteSpace(subcategory) ? null : subcategory,
                IsValid = true
            };

            // Each later failing check overwrites Error, so a row shows only the last message
            // while IsValid stays false.
            if (string.IsNullOrWhiteSpace(previewRow.Name))
            {
                previewRow.IsValid = false;
                previewRow.Error = $"Row {rowNumber}: Missing product name";
            }

            // An empty or non-numeric price fails here; InvalidPriceCount is counted apart from
            // InvalidRows so the page can report price problems on their own.
            if (!decimal.TryParse(priceRaw, out var parsedPrice))
            {
                previewRow.IsValid = false;
                previewRow.Error = $"Row {rowNumber}: Invalid price '{priceRaw}' for '{previewRow.Name}'";
                CsvValidation.InvalidPriceCount++;
            }
            else
            {
                previewRow.Price = parsedPrice;
            }

            // A blank OnHand is allowed and leaves the default; a value like "3.5" or "abc" marks
            // the row invalid.
            if (!string.IsNullOrWhiteSpace(onHandRaw))
            {
                if (int.TryParse(onHandRaw, out var parsedOnHand))
                    previewRow.OnHand = parsedOnHand;
                else
                {
                    previewRow.IsValid = false;
                    previewRow.Error = "Invalid OnHand";
                }
            }

            // Blank IsActive means active; "true" in any case means active; "false" and
            // unparseable text such as "yes" both give inactive without marking the row invalid.
            previewRow.IsActive = string.IsNullOrWhiteSpace(isActiveRaw) || (bool.TryParse(isActiveRaw, out var parsedActive) && parsedActive);

            if (!previewRow.IsValid)
                CsvValidation.InvalidRows++;

            CsvPreview.Add(previewRow);
        }

        // The method awaited file reading, so a render is requested to show the new preview.
        StateHasChanged();
    }

    /// <summary>
    /// Splits one line on commas outside quotes; a quote toggles quoted mode and a doubled quote
    /// inside quotes yields one literal quote. Example: a,"b,c","d ""e""" gives [a] [b,c] [d "e"].
    /// Each field is trimmed.
    /// </summary>
    private static List<string> ParseCsvLine(string line)
    {
        var result = new List<string>();
        var sb = new StringBuilder();

        var inQuotes = false;
        for (int i = 0; i < line.Length; i++)
        {
            var ch = line[i];

            if (ch == '"')
            {
                // Look-ahead for the "" escape; i++ skips the second quote so it does not toggle
                // quoted mode.
                if (inQuotes && i + 1 < line.Length && line[i + 1] == '"')
                {
                    sb.Append('"');
                    i++;
                }
                else
                {
                    inQuotes = !inQuotes;
                }
                continue;
            }

            if (ch == ',' && !inQuotes)
            {
                result.Add(sb.ToString().Trim());
                sb.Clear();
                continue;
            }

            sb.Append(ch);
        }

        // The last field is always added, so n unquoted commas yield n+1 fields and an empty line
        // yields one empty field.
        result.Add(sb.ToString().Trim());
        return result;
    }

    private async Task ImportCsvAsync()
    {
        // The three guards run before any busy flag is set, so a rejected attempt leaves the page
        // idle with just a status message.
        if (_workspaceId is null)
        {
            CsvStatusMessage = "Import failed. Workspace not found.";
            return;
        }

        if (CsvPreview.Count == 0)
        {
            CsvStatusMessage = "Import failed. No preview rows found.";
            return;
        }

        // Blocks the import until the parsed file passes the page's overall validation state.
        if (!CsvValidation.IsValid)
        {
            CsvStatusMessage = "Fix CSV issues before importing.";
            return;
        }

        // Only valid, active rows count toward the plan limit, e.g. 10 rows with 2 invalid and 1
        // inactive count as 7.
        var incomingActiveCount = CsvPreview.Count(x => x.IsValid && x.IsActive);
        if (!CanAddProducts(incomingActiveCount, out var limitError))
        {
            CsvStatusMessage = limitError;
            return;
        }

        try
        {
            IsImportingCsv = true;
            CsvStatusMessage = null;

            // The preview rows are passed with the vendor and location chosen for the import.
            var result = await ImportService.ImportAsync(_workspaceId.Value, CsvPreview, CsvImportVendorId, CsvImportLocationId);

            CsvStatusMessage = result.Message;

            // The preview is cleared and products reloaded only when something was imported, so a
            // zero-import result keeps the rows on screen for correction.
            if (result.Imported > 0)
            {
                SelectedFile = null;
                CsvPreview.Clear();
                CsvValidation = new CsvValidationState();
                await LoadAsync();
            }

            // Appends at most five error texts after the service message to keep the status line
            // short.
            if (result.Errors.Count > 0)
            {
                var sampleErrors = string.Join(" ", result.Errors.Take(5));
                CsvStatusMessage = string.IsNullOrWhiteSpace(sampleErrors)
                    ? result.Message
                    : result.Message + " " + sampleErrors;
            }
        }
        catch (Exception ex)
        {
            // GetBaseException shows the innermost error, e.g. the database error under a wrapping
            // exception.
            CsvStatusMessage = "CSV import failed. " + ex.GetBaseException().Message;
        }
        finally
        {
            // Runs on success and failure, so the import button is re-enabled and the page
            // re-rendered either way.
            IsImportingCsv = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Tries up to maxAttempts candidates, skipping blanks, ones already used in this batch and
    /// ones already stored for the workspace. The winner is added to usedBarcodes, so the caller's
    /// set keeps later calls in the same import from reusing it; running out of attempts throws.
    /// </summary>
    private async Task<string> GenerateUniqueInternalBarcodeForImportAsync(AppDbContext db, HashSet<string> usedBarcodes, int maxAttempts = 50)
    {
        if (_workspaceId is null)
            throw new InvalidOperationException("Workspace not found.");

        for (var i = 0; i < maxAttempts; i++)
        {
            var candidate = await GenerateInternalBarcodeAsync(db, _workspaceId.Value);

            if (string.IsNullOrWhiteSpace(candidate))
                continue;

            if (usedBarcodes.Contains(candidate))
                continue;

            var exists = await db.Products
                .AsNoTracking()
                .AnyAsync(p => p.WorkspaceId == _workspaceId.Value && p.Barcode == candidate);

            if (exists)
                continue;

            usedBarcodes.Add(candidate);
            return candidate;
        }

        throw new InvalidOperationException("Unable to generate a unique internal barcode for import.");
    }

    /// <summary>
    /// Shows the modal error for 3.5 seconds, rendering before and after so the message appears and
    /// then disappears.
    /// </summary>
    private async Task ShowModalErrorAsync(string message)
    {
        ProductModalErrorMessage = message;
        StateHasChanged();

        await Task.Delay(3500);

        ProductModalErrorMessage = null;
        StateHasChanged();
    }

    /// <summary>
    /// Maps header names to column positions case-insensitively; blank header cells are skipped but
    /// still take up an index, and the first of any duplicate names wins. Example:
    /// "Name,,Price,name" gives Name=0, Price=2.
    /// </summary>
    private static Dictionary<string, int> BuildHeaderMap(string headerLine)
    {
        var map = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        var cols = ParseCsvLine(headerLine);

        for (var i = 0; i < cols.Count; i++)
        {
            var key = cols[i];
            if (string.IsNullOrWhiteSpace(key))
                continue;

            if (!map.ContainsKey(key))
                map[key] = i;
        }

        return map;
    }

    private void GoToLookup()
    {
        Nav.NavigateTo("/owner/lookup");
    }

    /// <summary>
    /// The scanner script is loaded on demand first; a null or blank scan result leaves EditBarcode
    /// unchanged.
    /// </summary>
    private async Task ScanBarcodeIntoEditorAsync()
    {
        try
        {
            ProductModalErrorMessage = null;
            await EnsureProductBarcodeScannerAsync();

            var barcode = await JS.InvokeAsync<string?>("dorderexProductBarcodeScanner.scan");

            if (!string.IsNullOrWhiteSpace(barcode))
            {
                EditBarcode = barcode.Trim();
            }
        }
        catch (Exception ex)
        {
            ProductModalErrorMessage = "Barcode scan failed: " + ex.Message;
        }
    }

    /// <summary>
    /// Checks for the global scanner object and, if absent, injects its script, trying an absolute
    /// then a relative path. Each try removes an earlier tagged script and adds a timestamp query
    /// so the browser cache is bypassed; the promise resolves once scan is registered and rejects
    /// after both paths fail.
    /// </summary>
    private async Task EnsureProductBarcodeScannerAsync()
    {
        var exists = await JS.InvokeAsync<bool>(
            "eval",
            "!!(window.dorderexProductBarcodeScanner && window.dorderexProductBarcodeScanner.scan)");

        if (exists)
            return;

        await JS.InvokeAsync<object>(
            "eval",
            """
            new Promise((resolve, reject) => {
                const urls = [
                    '/_content/Dorderex.UI/js/barcode.js',
                    '_content/Dorderex.UI/js/barcode.js'
                ];

                let index = 0;

                const tryNext = () => {
                    if (index >= urls.length) {
                        reject(new Error('Could not load barcode scanner script from published static assets.'));
                        return;
                    }

                    const existing = document.querySelector('script[data-dorderex-product-barcode-scanner]');
                    if (existing) existing.remove();

                    const script = document.createElement('script');
                    script.src = urls[index++] + '?v=' + Date.now();
                    script.dataset.dorderexProductBarcodeScanner = 'true';

                    script.onload = () => {
                        if (window.dorderexProductBarcodeScanner && window.dorderexProductBarcodeScanner.scan) {
                            resolve(true);
                        } else {
                            tryNext();
                        }
                    };

                    script.onerror = tryNext;
                    document.body.appendChild(script);
                };

                tryNext();
            })
            """);

        // Checked again after loading, so a script that loads without registering scan is reported
        // as a distinct error.
        var loaded = await JS.InvokeAsync<bool>(
            "eval",
            "!!(window.dorderexProductBarcodeScanner && window.dorderexProductBarcodeScanner.scan)");

        if (!loaded)
            throw new InvalidOperationException("Barcode scanner script loaded, but the scanner was not registered.");
    }

    private async Task OpenOwnerGalleryPicker()
    {
        // Clicks the hidden file input by id to open the gallery picker.
        await JS.InvokeVoidAsync("eval", "document.getElementById('ownerGalleryInput').click()");
    }

    private async Task OpenOwnerCameraPicker()
    {
        _pendingImageError = null;

        // The camera helper is pointed at the same input element, so camera and gallery images
        // arrive through one input.
        await JS.InvokeVoidAsync("dorderexProductPhotoCapture.startToInput", "ownerGalleryInput");
    }

    private async Task LoadPendingImageFromBrowserFileAsync(IBrowserFile file)
    {
        // State is reset before preparation, so if PrepareAsync throws no stale preview or file
        // from a previous pick remains.
        _pendingImageFile = null;
        _pendingImagePreviewUrl = null;
        _pendingImageError = null;
        _isPhotoLoading = false;

        var prepared = await BrowserImageUpload.PrepareAsync(
            file,
            MaxImageBytes,
            1600,
            1600,
            "product-photo");

        // Set only after preparation succeeded, so a new photo replaces the existing one rather
        // than being combined with a removal request.
        _removeExistingImage = false;
        _pendingImagePreviewUrl = prepared.PreviewDataUrl;
        _pendingImageFile = prepared.File;
    }

    /// <summary>
    /// A barcode with no usable characters falls back to "product", e.g. null with ".jpg" gives
    /// product.jpg, and "AB/12" gives AB-12.jpg.
    /// </summary>
    private static string BuildProductImageFileName(string? barcode, string extension)
    {
        var safe = SanitizeFileNameBase(barcode);
        if (string.IsNullOrWhiteSpace(safe)) safe = "product";
        return safe + extension;
    }

    /// <summary>
    /// Every character other than a letter, digit, '-', '.' or '_' becomes '-', then leading and
    /// trailing '-' and '.' are trimmed and the result is cut to 100 characters. Example: " 12 34 "
    /// gives "12-34", "..x.." gives "x".
    /// </summary>
    private static string SanitizeFileNameBase(string? value)
    {
        var invalid = Path.GetInvalidFileNameChars();
        var sb = new StringBuilder();
        foreach (var ch in (value ?? "").Trim())
        {
            if (invalid.Contains(ch)) sb.Append('-');
            else sb.Append(char.IsLetterOrDigit(ch) || ch is '-' or '.' or '_' ? ch : '-');
        }
        var clean = sb.ToString().Trim('-', '.');
        return clean.Length <= 100 ? clean : clean[..100];
    }

    /// <summary>
    /// When the header maps the name but the row is too short, "" is returned and the fallback
    /// index is not tried.
    /// </summary>
    private static string GetCol(string[] parts, Dictionary<string, int>? map, string name, int fallbackIndex = -1)
    {
        if (map is not null && map.TryGetValue(name, out var idx))
        {
            if (idx < 0 || idx >= parts.Length) return "";
            return (parts[idx] ?? "").Trim();
        }

        if (fallbackIndex >= 0 && fallbackIndex < parts.Length)
            return (parts[fallbackIndex] ?? "").Trim();

        return "";
    }

    /// <summary>
    /// Returns def for null, blank or non-integer text, e.g. "7" gives 7 and "7.5" gives 0.
    /// </summary>
    private static int ParseIntSafe(string? raw, int def = 0)
        => int.TryParse((raw ?? "").Trim(), out var n) ? n : def;

    /// <summary>
    /// Besides true/false in any case, accepts 1/yes/y as true and 0/no/n as false; blank or other
    /// text returns def.
    /// </summary>
    private static bool ParseBoolSafe(string? raw, bool def = true)
    {
        var s = (raw ?? "").Trim();
        if (string.IsNullOrWhiteSpace(s)) return def;
        if (bool.TryParse(s, out var b)) return b;

        if (s == "1" || s.Equals("yes", StringComparison.OrdinalIgnoreCase) || s.Equals("y", StringComparison.OrdinalIgnoreCase))
            return true;

        if (s == "0" || s.Equals("no", StringComparison.OrdinalIgnoreCase) || s.Equals("n", StringComparison.OrdinalIgnoreCase))
            return false;

        return def;
    }

    private static decimal ParseDecimalSafe(string? raw, decimal def = 0m)
        => decimal.TryParse((raw ?? "").Trim(), out var d) ? d : def;

    private async Task DownloadCsvTemplate()
    {
        // Same header as the export; the second example row leaves Barcode empty.
        var csv =
            "Name,Barcode,Price,Category,Subcategory,OnHand,IsActive\n" +
            "Example Product,123456789012,9.99,Fireworks,Roman Candles,12,true\n" +
            "Another Item,,4.50,Fireworks,Novelty,0,true\n";

        await JS.InvokeVoidAsync("downloadFile", "Dorderex-products-template.csv", csv);
    }

    /// <summary>
    /// Products without a stored count print one copy.
    /// </summary>
    private int GetCopies(int productId)
    => _labelCopies.TryGetValue(productId, out var v) ? v : 1;

    /// <summary>
    /// Non-numbers become 1 and values are clamped to 1..999: "0" gives 1, "1500" gives 999, "abc"
    /// gives 1.
    /// </summary>
    private void SetCopies(int productId, object raw)
    {
        var s = raw?.ToString() ?? "";

        if (!int.TryParse(s, out var v))
            v = 1;

        if (v < 1) v = 1;
        if (v > 999) v = 999;

        _labelCopies[productId] = v;
    }

    /// <summary>
    /// A local license ignores the paid, grace and trial dates: it returns the vendor-market sync
    /// key when cloud sync is paid past now or the monthly plan is a connection plan, otherwise the
    /// vendor-market license key. Other workspaces get their normalized monthly plan only while
    /// paid, in grace or trialing; otherwise, and for null billing, null.
    /// </summary>
    private static string? GetEffectivePlanKey(WorkspaceBilling? b)
    {
        if (b is null) return null;

        var monthlyPlan = NormalizePlanKey(b.MonthlyPlan);
        var now = DateTime.UtcNow;

        if (b.HasLocalLicense)
        {
            var connectionUnlocked = b.HasCloudSync &&
                                     b.CloudSyncPaidThruUtc.HasValue &&
                                     b.CloudSyncPaidThruUtc.Value > now;

            if (connectionUnlocked) return "local-vendor-market-plus-sync";
            if (IsMarketplaceConnectionPlan(monthlyPlan)) return "local-vendor-market-plus-sync";

            return "license-local-vendor-market";
        }

        var paidActive = b.PaidThruUtc.HasValue && b.PaidThruUtc.Value > now;
        var graceActive = b.GraceUntilUtc.HasValue && b.GraceUntilUtc.Value > now;
        var trialing = b.TrialEndsUtc.HasValue && b.TrialEndsUtc.Value > now;

        if (paidActive || graceActive || trialing)
            return monthlyPlan;

        return null;
    }

    private static string NormalizePlanKey(string? plan)
    {
        // Trimmed and lowercased first, so " Pro " matches "pro" and maps to "growth"; unknown
        // names pass through in that normalized form.
        var p = (plan ?? "").Trim().ToLowerInvariant();

        return p switch
        {
            "starter" => "essential",
            "pro" => "growth",
            "business" => "marketplace",

            "local" => "license-local-vendor-market",
            "local license" => "license-local-vendor-market",
            "local-license" => "license-local-vendor-market",
            "license-local" => "license-local-basic",

            "local basic" => "license-local-basic",
            "local-basic" => "license-local-basic",
            "license-local-basic" => "license-local-basic",

            "local vendor market" => "license-local-vendor-market",
            "local-vendor-market" => "license-local-vendor-market",
            "license-local-vendor-market" => "license-local-vendor-market",

            "local basic sync" => "local-basic-plus-sync",
            "local-basic-sync" => "local-basic-plus-sync",
            "local basic plus sync" => "local-basic-plus-sync",
            "local-basic-plus-sync" => "local-basic-plus-sync",
            "license-local-basic-plus-sync" => "local-basic-plus-sync",

            "local vendor market sync" => "local-vendor-market-plus-sync",
            "local-vendor-market-sync" => "local-vendor-market-plus-sync",
            "local vendor market plus sync" => "local-vendor-market-plus-sync",
            "local-vendor-market-plus-sync" => "local-vendor-market-plus-sync",
            "license-local-vendor-market-plus-sync" => "local-vendor-market-plus-sync",

            "marketplace connection" => "marketplace-connection",
            "marketplace-connection" => "marketplace-connection",
            "local marketplace connection" => "marketplace-connection",
            "local-marketplace-connection" => "marketplace-connection",
            "connected marketplace services" => "marketplace-connection",
            "connected-marketplace-services" => "marketplace-connection",
            "local connected" => "marketplace-connection",
            "local-connected" => "marketplace-connection",
            "local plus marketplace" => "local-plus-marketplace",
            "local-plus-marketplace" => "local-plus-marketplace",

            _ => p
        };
    }

    /// <summary>
    /// Normalizes first, so spelled variants such as "local connected" also count as connection
    /// plans.
    /// </summary>
    private static bool IsMarketplaceConnectionPlan(string? plan)
    {
        var p = NormalizePlanKey(plan);
        return p == "marketplace-connection" || p == "local-plus-marketplace" || p == "local-basic-plus-sync" || p == "local-vendor-market-plus-sync";
    }

    /// <summary>
    /// Null, blank and unknown plan keys fall to the default and become unlimited. Sync and
    /// connection plans are unlimited in local mode and capped at 75000 otherwise.
    /// </summary>
    private void ResolveProductLimit(string? planKey)
    {
        switch (NormalizePlanKey(planKey))
        {
            case "essential":
                ProductLimit = 1000;
                PlanName = "Essential";
                break;
            case "growth":
                ProductLimit = 5000;
                PlanName = "Growth";
                break;
            case "marketplace":
                ProductLimit = 75000;
                PlanName = "Marketplace";
                break;
            case "license-local-basic":
                ProductLimit = int.MaxValue;
                PlanName = "Local Basic";
                break;
            case "license-local-vendor-market":
                ProductLimit = int.MaxValue;
                PlanName = "Local Vendor Market";
                break;
            case "local-basic-plus-sync":
                ProductLimit = AppMode.IsLocal ? int.MaxValue : 75000;
                PlanName = "Local Basic + Sync";
                break;
            case "local-vendor-market-plus-sync":
                ProductLimit = AppMode.IsLocal ? int.MaxValue : 75000;
                PlanName = "Local Vendor Market + Sync";
                break;
            case "marketplace-connection":
            // "local-marketplace-sync" is not produced by NormalizePlanKey from any other
            // spelling, but an exact match passes through unchanged and lands here.
            case "local-marketplace-sync":
            case "local-plus-marketplace":
                ProductLimit = AppMode.IsLocal ? int.MaxValue : 75000;
                PlanName = "Local Vendor Market + Sync";
                break;
            default:
                ProductLimit = int.MaxValue;
                PlanName = "Unlimited";
                break;
        }
    }
}
