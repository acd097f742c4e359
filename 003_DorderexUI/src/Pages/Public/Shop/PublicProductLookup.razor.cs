/*
 * Resolves the public workspace from the request host, then lets a visitor type or scan a code and
 * navigates to the matching public product page. Enter and scan both end in LookupAsync. It first
 * checks whether the value is already a shop product path, then searches the workspace's active
 * products by barcode or lookup code. The scanner script is injected on the first scan and is not
 * injected again once that succeeds. Errors are shown through the shared message and
 * messageIsError fields.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Dorderex.App.Services;
using Dorderex.Data;
using Dorderex.UI.Services;
using System.Text;

namespace Dorderex.UI.Pages.Public.Shop;

public partial class PublicProductLookup : ComponentBase
{
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
    [Inject] private PublicWorkspaceResolver PublicResolver { get; set; } = default!;

    private PublicWorkspaceContext? market;
    private ElementReference LookupInput;

    private string term = "";
    private string? message;
    private bool messageIsError;
    private bool isBusy;
    private bool scannerScriptLoaded;

    protected override async Task OnInitializedAsync()
    {
        // A null result is allowed here; LookupAsync then returns without doing anything.
        market = await PublicResolver.ResolveAsync(Nav.ToAbsoluteUri(Nav.Uri).Host);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Any exception from focusing is ignored, so a focus failure cannot break the first
            // render.
            try { await LookupInput.FocusAsync(); } catch { }
        }
    }

    private void OnTermChanged(ChangeEventArgs e)
    {
        term = e.Value?.ToString() ?? "";
        // Clears any earlier message as soon as the text changes.
        message = null;
    }

    private async Task HandleKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Enter")
            await LookupAsync();
    }

    private async Task ScanAsync()
    {
        message = null;
        try
        {
            await EnsureProductBarcodeScannerAsync();
            var scannedValue = await JS.InvokeAsync<string?>("dorderexProductBarcodeScanner.scan");
            scannedValue = (scannedValue ?? "").Trim();
            // An empty scan result gives focus back to the input and shows no error.
            if (string.IsNullOrWhiteSpace(scannedValue))
            {
                await LookupInput.FocusAsync();
                return;
            }

            term = scannedValue;
            await LookupAsync();
        }
        catch (Exception ex)
        {
            // GetBaseException gives the innermost message, for example the text of a rejected
            // JavaScript promise.
            SetError("Scan failed: " + ex.GetBaseException().Message);
        }
    }

    private async Task LookupAsync()
    {
        // With no workspace, or with public inventory turned off, lookups do nothing and show no
        // message.
        if (market?.WorkspaceId is null || !market.PublicInventoryEnabled)
            return;

        var raw = (term ?? "").Trim();

        if (string.IsNullOrWhiteSpace(raw))
        {
            SetError("Enter or scan a barcode, QR code, tag, or lookup code.");
            return;
        }

        if (TryNavigateScannedProductUrl(raw))
            return;

        isBusy = true;
        message = null;

        try
        {
            await using var db = await DbFactory.CreateDbContextAsync();

            var compact = CompactLookupCode(raw);
            // If any active product is marked ShowOnline, only ShowOnline products can match.
            // Otherwise every active product in the workspace is eligible.
            var hasExplicitPublicProducts = await db.Products
                .AsNoTracking()
                .AnyAsync(x => x.WorkspaceId == market.WorkspaceId.Value && x.IsActive && x.ShowOnline);

            // Typed "ab-12 c" compacts to "AB12C" and matches a stored LookupCode "AB-12C". The
            // stored side drops only hyphens and spaces, while the typed side drops every
            // non-alphanumeric character. Ordering by Name makes the pick stable when several
            // products match.
            var product = await db.Products
                .AsNoTracking()
                .Where(x => x.WorkspaceId == market.WorkspaceId.Value
                            && x.IsActive
                            && (x.ShowOnline || !hasExplicitPublicProducts)
                            && (
                                x.Barcode == raw ||
                                x.LookupCode == raw ||
                                (x.LookupCode != null && x.LookupCode.Replace("-", "").Replace(" ", "").ToUpper() == compact)))
                .OrderBy(x => x.Name)
                .FirstOrDefaultAsync();

            if (product is null)
            {
                SetError("No public product found for: " + raw);
                return;
            }

            Nav.NavigateTo(PublicProductUrl.Build(product), forceLoad: false);
        }
        finally
        {
            // Runs even when the query throws; the exception still reaches the caller.
            isBusy = false;
        }
    }

    private bool TryNavigateScannedProductUrl(string value)
    {
        if (!Uri.TryCreate(value, UriKind.RelativeOrAbsolute, out var uri))
            return false;

        // A relative value is split as written, so "shop/product/x" and "/shop/product/x" both
        // match. Segments after the third are ignored.
        var parts = (uri.IsAbsoluteUri ? uri.AbsolutePath : value)
            .Split('/', StringSplitOptions.RemoveEmptyEntries);

        if (parts.Length >= 3 &&
            string.Equals(parts[0], "shop", StringComparison.OrdinalIgnoreCase) &&
            string.Equals(parts[1], "product", StringComparison.OrdinalIgnoreCase))
        {
            Nav.NavigateTo($"/shop/product/{parts[2]}");
            return true;
        }

        return false;
    }

    private async Task EnsureProductBarcodeScannerAsync()
    {
        if (scannerScriptLoaded)
            return;

        // The scanner global may already be on the page, in which case nothing is injected.
        var hasScanner = await JS.InvokeAsync<bool>(
            "eval",
            "!!(window.dorderexProductBarcodeScanner && window.dorderexProductBarcodeScanner.scan)");

        if (hasScanner)
        {
            scannerScriptLoaded = true;
            return;
        }

        // The script removes any earlier tag and appends the file with a timestamp query. It
        // resolves once the global is registered and rejects after the URL list runs out. The
        // rejection surfaces as an exception that ScanAsync catches.
        const string script = """
new Promise((resolve, reject) => {
    const urls = [
        '/_content/Dorderex.UI/js/barcode.js'
    ];

    let index = 0;

    const tryNext = () => {
        if (window.dorderexProductBarcodeScanner && window.dorderexProductBarcodeScanner.scan) {
            resolve(true);
            return;
        }

        if (index >= urls.length) {
            reject(new Error('Barcode scanner script loaded, but the scanner was not registered.'));
            return;
        }

        const existing = document.querySelector('script[data-dorderex-product-barcode-scanner]');
        if (existing) existing.remove();

        const script = document.createElement('script');
        script.src = urls[index++] + '?v=' + Date.now();
        script.dataset.dorderexProductBarcodeScanner = 'true';
        script.onload = () => {
            if (window.dorderexProductBarcodeScanner && window.dorderexProductBarcodeScanner.scan) resolve(true);
            else tryNext();
        };
        script.onerror = tryNext;
        document.body.appendChild(script);
    };

    tryNext();
})
""";

        await JS.InvokeAsync<object>("eval", script);
        scannerScriptLoaded = true;
    }
    /// <summary>
    /// Keeps only letters and digits, upper-cased invariantly. For example, " x-9 7" becomes "X97".
    /// </summary>
    private static string CompactLookupCode(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return string.Empty;

        var compact = new StringBuilder(value.Length);
        foreach (var ch in value.Trim())
        {
            if (char.IsLetterOrDigit(ch))
                compact.Append(char.ToUpperInvariant(ch));
        }

        return compact.ToString();
    }

    /// <summary>
    /// Leaves clearing to the callers, which reset message before each attempt.
    /// </summary>
    private void SetError(string value)
    {
        message = value;
        messageIsError = true;
    }
}
