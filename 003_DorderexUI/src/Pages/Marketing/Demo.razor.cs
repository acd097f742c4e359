/*
 * Runs an in-browser point-of-sale demo page. A workspace key picks one of four hard-coded product
 * catalogs. Scans typed into the input, clicked as samples or read by a phone-camera script all go
 * through ProcessBarcode, which looks the code up in the catalog and adds or increments a cart
 * line. Subtotal, tax and total are computed live from the cart; CompleteDemo copies them into the
 * Last* receipt fields before clearing the cart, and ShowReceiptPreview fills the same fields
 * without clearing it. Switching workspace clears the cart, rebuilds the catalog and reseeds the
 * fake dashboard metrics, and IsSwitching blocks scans and checkout while that runs. JavaScript
 * interop supplies beeps, scrolling, label printing and the scanner script, and several of those
 * calls swallow failures.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Dorderex.Core.AppMode;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;

namespace Dorderex.UI.Pages.Marketing;

[Route("/demo")]
public partial class Demo : ComponentBase, IDisposable
{
    [Inject] private IAppMode AppMode { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;

    // ✅ Default workspace = Vendor Market
    private string WorkspaceKey = "flea";

    /// <summary>
    /// Bound to the scan input. ProcessBarcode reads it on Enter and clears it after each scan that
    /// gets past its blank and switching checks.
    /// </summary>
    private string ScanCode = "";
    /// <summary>
    /// Cart lines are copies of catalog items, so raising a line's Qty never changes the catalog
    /// entry. ProcessBarcode keeps at most one line per product Code.
    /// </summary>
    private List<DemoItem> Cart = new();

    /// <summary>
    /// Keyed by product code with the case-insensitive comparer set in ResetCatalog. It is replaced
    /// wholesale on every reset, so products added through AddDemoProduct last only until the next
    /// workspace switch.
    /// </summary>
    private Dictionary<string, DemoItem> Catalog = new();

    // ----- "Add Product" -----
    private string NewName = "";
    private string NewBarcode = "";
    private string NewPrice = "";
    // ---------------------------------

    private string ScanFlashClass = "";

    /// <summary>
    /// Refers to the scan input only once it has rendered, which is why the first focus waits for
    /// OnAfterRenderAsync.
    /// </summary>
    private ElementReference _barcodeInput;
    /// <summary>
    /// Owns the timer for the current scan flash. FlashScanAsync cancels and replaces it on each
    /// scan, and Dispose cancels and releases the last one.
    /// </summary>
    private CancellationTokenSource? _flashCts;

    /// <summary>
    /// Serves as both a catalog entry and a cart line; the mutable Qty is only ever changed on cart
    /// copies.
    /// </summary>
    private record DemoItem(string Code, string Name, decimal Price, string Vendor)
    {
        public int Qty { get; set; } = 1;
    }

    /// <summary>
    /// Fixed snapshot of one cart line for the receipt, where LineTotal is Price times Qty; for
    /// example, 2 × 2.49 gives 4.98.
    /// </summary>
    private sealed record ReceiptLine(string Name, string Vendor, int Qty, decimal LineTotal);

    /// <summary>
    /// Filled by CompleteDemo or ShowReceiptPreview and kept after the cart is cleared.
    /// </summary>
    private List<ReceiptLine> LastReceiptLines = new();

    /// <summary>
    /// These defaults apply before any receipt is built; CompleteDemo and ShowReceiptPreview
    /// overwrite all four.
    /// </summary>
    private string LastPaymentMethod = "Cash";   // Cash or Card
    private string LastTransactionId = "";       // fake txn id
    private string LastCashier = "Demo User";     // fake cashier
    private string LastRegister = "POS-01";       // fake station id

    // ✅ Groups cart by Vendor for the vendor summary UI.
    private IEnumerable<IGrouping<string, DemoItem>> CartVendorGroups =>
        Cart
        .GroupBy(x => x.Vendor)
        .OrderBy(g => g.Key);

    // ✅ Friendly workspace name for receipt header
    private string WorkspaceName => WorkspaceKey switch
    {
        "pawn" => "Pawn & More",
        "fireworks" => "Fireworks Tent",
        "flea" => "Vendor Market",
        _ => "Corner Market"
    };

    // -------------------------
    // Receipt + totals (demo)
    // -------------------------
    private static readonly decimal TaxRate = 0.0975m;
    /// <summary>
    /// Recomputed from the cart on every read, so it drops to zero once the cart is cleared.
    /// Receipts must therefore copy it first.
    /// </summary>
    private decimal Subtotal => Cart.Sum(x => x.Price * x.Qty);
    /// <summary>
    /// Rounded to cents with the default midpoint-to-even rounding. Example: Soda 1.99 plus Chips
    /// 2.49 is 6.47, and 6.47 × 0.0975 = 0.630825, which becomes 0.63, giving a Total of 7.10.
    /// </summary>
    private decimal Tax => Math.Round(Subtotal * TaxRate, 2);
    private decimal Total => Subtotal + Tax;

    // ✅ UI-only: hide/show vendor-specific pieces based on workspace.
    private bool ShowVendorDemo =>
        WorkspaceKey is "flea" or "fireworks";

    /// <summary>
    /// Counts distinct vendors across the whole loaded catalog, not the cart. The flea catalog has
    /// booths A11, B2, C3 and D14, giving 4, while the pawn and default workspaces always report 1.
    /// </summary>
    private int VendorCount => WorkspaceKey switch
    {
        "flea" => Catalog.Values.Select(x => x.Vendor).Distinct().Count(),
        "fireworks" => Catalog.Values.Select(x => x.Vendor).Distinct().Count(),
        _ => 1
    };

    /// <summary>
    /// Builds the catalog and metrics for the default flea workspace before the first render, so
    /// the placeholder and counts have data immediately.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        ResetCatalog();
        SeedFakeMetrics();
        await Task.CompletedTask;
    }

    /// <summary>
    /// Picks the seed list for WorkspaceKey, with any unknown key falling to the four-item default
    /// list, and indexes it by Code. Codes within one list must be unique, because ToDictionary
    /// throws on duplicates. The OrdinalIgnoreCase comparer makes lookups ignore letter case, so
    /// b-2-1 finds B-2-1.
    /// </summary>
    private void ResetCatalog()
    {
        // ✅ Corner Market stays a balanced default demo for everyone.
        // ✅ Pawn shows value items.
        // ✅ Fireworks shows a multi-vendor tent setup.
        // ✅ Vendor Market shows multiple vendors/booths (the "cool" demo).
        Catalog = WorkspaceKey switch
        {
            "pawn" => new List<DemoItem>
            {
                new("11111","Gold Ring", 199.99m, "Front Counter"),
                new("22222","Pawn Loan Payment", 50.00m, "Service Desk"),
                new("33333","Game Console", 249.99m, "Electronics"),
                new("44444","Power Tool", 89.99m, "Tools"),
            }.ToDictionary(x => x.Code, StringComparer.OrdinalIgnoreCase),

            "fireworks" => new List<DemoItem>
            {
                new("90001","Roman Candles", 14.99m, "Red White Boom"),
                new("90002","Artillery Shells", 39.99m, "Skyline Pyro"),
                new("90003","Bottle Rockets", 9.99m, "Patriot Stand"),
                new("90004","Firecracker Pack", 6.99m, "Patriot Stand"),
            }.ToDictionary(x => x.Code, StringComparer.OrdinalIgnoreCase),

            "flea" => new List<DemoItem>
            {
                new("A-11-100","Vintage Lamp", 28.00m, "Booth A11"),
                new("A-11-101","Antique Clock", 65.00m, "Booth A11"),
                new("B-2-1","Handmade Soap Set", 12.50m, "Booth B2"),
                new("B-2-2","Leather Wallet", 22.00m, "Booth B2"),
                new("C-3-10","Cast Iron Skillet", 34.99m, "Booth C3"),
                new("D-14-7","Comic Book Bundle", 18.00m, "Booth D14")
            }.ToDictionary(x => x.Code, StringComparer.OrdinalIgnoreCase),

            _ => new List<DemoItem>
            {
                new("12345","Soda", 1.99m, "Store"),
                new("55555","Chips", 2.49m, "Store"),
                new("99999","Candy", 0.99m, "Store"),
                new("77777","Battery Pack", 6.99m, "Store")
            }.ToDictionary(x => x.Code, StringComparer.OrdinalIgnoreCase),
        };

        // UI-only: reset the "Add Product" messages
        AddProductOk = null;
        AddProductBad = null;
    }

    /// <summary>
    /// Sample-code buttons take the same path as a typed scan. Setting ScanCode first shows the
    /// code in the input until ProcessBarcode clears it.
    /// </summary>
    private async Task UseSampleCode(string code)
    {
        ScanCode = code;
        await ProcessBarcode(code);
    }

    /// <summary>
    /// Validates name, code and price in that order and stops at the first failure with a message
    /// in AddProductBad. On success it inserts the item into the live catalog, bumps the inventory
    /// counter and clears the form.
    /// </summary>
    private void AddDemoProduct()
    {
        AddProductOk = null;
        AddProductBad = null;

        // Null form values are treated as empty so the length checks below handle them.
        var name = (NewName ?? "").Trim();
        var barcode = (NewBarcode ?? "").Trim();
        var priceRaw = (NewPrice ?? "").Trim();

        // Names need at least two characters after trimming, so a single letter or only spaces is
        // rejected.
        if (name.Length < 2)
        {
            AddProductBad = "Enter a product name.";
            return;
        }

        // Codes need at least three characters; for example, 12 is rejected while 123 moves on to
        // the next check.
        if (barcode.Length < 3)
        {
            AddProductBad = "Enter a barcode or tag code.";
            return;
        }

        // ✅ For non-flea workspaces, keep it numeric barcode style (classic demo behavior)
        // ✅ For flea, allow booth/tag codes like A-11-100 etc.
        if (WorkspaceKey != "flea")
        {
            // Outside flea, a code such as A-11-100 fails here, while 12345 passes.
            if (!barcode.All(char.IsDigit))
            {
                AddProductBad = "Barcode must be digits only for this workspace.";
                return;
            }
        }

        // The first parse uses the invariant culture with thousands separators disallowed, so 1.99
        // parses directly. An input like 1,99 fails it and falls to the current-culture parse
        // below, whose result depends on that culture.
        if (!decimal.TryParse(priceRaw, NumberStyles.Number & ~NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var price))
        {
            if (!decimal.TryParse(priceRaw, out price))
            {
                AddProductBad = "Enter a valid price (example: 1.99).";
                return;
            }
        }

        // The check uses the catalog's case-insensitive comparer, so abc12 is refused when ABC12
        // already exists.
        if (Catalog.ContainsKey(barcode))
        {
            AddProductBad = $"Barcode {barcode} already exists in the demo catalog.";
            return;
        }

        // In flea, new items go to one shared placeholder booth, and elsewhere the vendor is the
        // workspace display name. In the flea and fireworks workspaces, the first such item adds
        // one to VendorCount.
        var vendor = (WorkspaceKey == "flea") ? "New Vendor Booth" : WorkspaceName;
        // The price is stored rounded to cents, so 1.234 becomes 1.23 and receipt line totals stay
        // in whole cents.
        Catalog[barcode] = new DemoItem(barcode, name, Math.Round(price, 2), vendor);
        // SeedFakeMetrics overwrites this counter on the next workspace switch, at the same time
        // as the catalog is rebuilt.
        InventoryProducts++;

        AddProductOk = $"Added demo product: {name} ({barcode})";
        NewName = "";
        NewBarcode = "";
        NewPrice = "";
    }

    /// <summary>
    /// Interop and element focus need the rendered page, so they run only after the first render.
    /// The extra render refreshes the page once they finish.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // ✅ Initialize the demo audio JS. Safe no-op if it fails.
            try { await JS.InvokeVoidAsync("DorderexDemo.audio.init"); }
            catch { /* ignore */ }

            await FocusScanAsync();
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Assigns fixed dashboard figures per workspace, with an unknown key getting the smallest set.
    /// It overwrites any increments AddDemoProduct made.
    /// </summary>
    private void SeedFakeMetrics()
    {
        var (invCount, lowCount, sales, tx) = WorkspaceKey switch
        {
            "pawn" => (420, 9, 812.40m, 22),
            "fireworks" => (980, 34, 3104.15m, 57),
            "flea" => (1260, 41, 1842.75m, 48),
            _ => (155, 6, 249.87m, 11),
        };

        InventoryProducts = invCount;
        LowStockCount = lowCount;
        TodaySales = sales;
        TodayTx = tx;
    }

    private async Task OnWorkspaceChanged(ChangeEventArgs e)
    {
        // A null event or a blank selected value falls back to the flea workspace.
        var v = e?.Value?.ToString();
        WorkspaceKey = string.IsNullOrWhiteSpace(v) ? "flea" : v;

        ResetCatalog();
        await SwitchWorkspaceAsync();
    }

    /// <summary>
    /// Scrolls to the element with id demo-pos and then focuses the scan input. Both calls sit in
    /// one try, so a failed scroll skips the focus too.
    /// </summary>
    private async Task ScrollToDemoPos()
    {
        // ✅ Uses the JS scroll helper defined on this page.
        // If it fails, we fail silently.
        try
        {
            await JS.InvokeVoidAsync("DorderexDemo.scrollToId", "demo-pos");
            await FocusScanAsync();
        }
        catch { }
    }

    /// <summary>
    /// Runs the switch in a fixed order: raise IsSwitching and clear status, empty the cart and
    /// rebuild the catalog, render the overlay, wait, reseed metrics, then lower the flag, render
    /// and refocus.
    /// </summary>
    private async Task SwitchWorkspaceAsync()
    {
        IsSwitching = true;
        StatusOk = null;
        StatusBad = null;

        Cart.Clear();
        ResetCatalog();
        await InvokeAsync(StateHasChanged);

        // Next has an exclusive upper bound, so the pause lasts 200 to 450 ms. ProcessBarcode,
        // CompleteDemo and ScanBarcodeWithPhoneAsync return early while IsSwitching is true.
        var delay = Random.Shared.Next(200, 451);
        await Task.Delay(delay);

        SeedFakeMetrics();

        IsSwitching = false;
        await InvokeAsync(StateHasChanged);
        await FocusScanAsync();
    }

    // -------------------------
    // UI Metrics (demo)
    // -------------------------
    private int InventoryProducts;
    private int LowStockCount;
    private decimal TodaySales;
    private int TodayTx;

    // -------------------------
    // STATUS / ERROR MESSAGES
    // -------------------------
    private string? StatusOk;
    /// <summary>
    /// The scan, checkout and switch paths clear both messages before setting one of them.
    /// </summary>
    private string? StatusBad;

    // -------------------------
    // ADD PRODUCT STATUS MESSAGES
    // -------------------------
    private string? AddProductOk;
    private string? AddProductBad;

    private async Task HandleScan(KeyboardEventArgs e)
    {
        // Other keys do nothing here; the typed text stays in ScanCode until Enter is pressed.
        if (e.Key == "Enter")
        {
            await ProcessBarcode(ScanCode);
        }
    }

    /// <summary>
    /// Trims the code and ignores it when blank or during a workspace switch. Otherwise it adds the
    /// product or reports it unknown, with a beep and a flash either way, then clears the input,
    /// refocuses it and renders.
    /// </summary>
    private async Task ProcessBarcode(string code)
    {
        code = (code ?? "").Trim();
        if (string.IsNullOrWhiteSpace(code) || IsSwitching) return;

        StatusOk = null;
        StatusBad = null;

        // The lookup ignores case, but the cart match below uses the catalog's own Code. Typing
        // b-2-1 or B-2-1 therefore raises the same line's Qty.
        if (Catalog.TryGetValue(code, out var product))
        {
            var existing = Cart.FirstOrDefault(x => x.Code == product.Code);

            if (existing != null)
            {
                existing.Qty += 1;
            }
            else
            {
                // A fresh copy starts at Qty 1 and leaves the catalog entry untouched.
                Cart.Add(new DemoItem(product.Code, product.Name, product.Price, product.Vendor));
            }

            // ✅ SUCCESS beep + flash
            try { await JS.InvokeVoidAsync("DorderexDemo.audio.beep", 880, 90, 0.04); } catch { }
            // The flash is awaited, so the status text shows only after the roughly 180 ms
            // highlight ends or is cancelled.
            await FlashScanAsync(ok: true);

            StatusOk = $"Added: {product.Name}";
        }
        else
        {
            // ✅ ERROR beep + flash
            try { await JS.InvokeVoidAsync("DorderexDemo.audio.beep", 220, 160, 0.06); } catch { }
            await FlashScanAsync(ok: false);

            StatusBad = $"Unknown barcode: {code}";
        }

        // Cleared for hits and misses alike, so the next scan starts from an empty field.
        ScanCode = "";

        await FocusScanAsync();
        await InvokeAsync(StateHasChanged);
    }
    /// <summary>
    /// Sets the ok or bad CSS class, renders, waits 180 ms and clears it. Because the previous
    /// token is cancelled first, a quick second scan ends the earlier wait; that wait's catch then
    /// skips the clear, so it cannot wipe the newer flash.
    /// </summary>
    private async Task FlashScanAsync(bool ok)
    {
        _flashCts?.Cancel();
        _flashCts = new CancellationTokenSource();
        var token = _flashCts.Token;

        ScanFlashClass = ok ? "scan-ok" : "scan-bad";
        await InvokeAsync(StateHasChanged);

        try
        {
            await Task.Delay(180, token);
            ScanFlashClass = "";
            await InvokeAsync(StateHasChanged);
        }
        catch
        {
            // ignore when cancelled
        }
    }

    private void Inc(string code)
    {
        // Callers must pass a code already in the cart, because First throws
        // InvalidOperationException otherwise.
        var item = Cart.First(x => x.Code == code);
        item.Qty += 1;
    }

    private void Dec(string code)
    {
        var item = Cart.First(x => x.Code == code);
        // Quantity never drops below 1 here; taking a line out is left to Remove.
        if (item.Qty > 1) item.Qty -= 1;
    }

    private void Remove(string code)
    {
        // Removes every line with that code and does nothing when none matches.
        Cart.RemoveAll(x => x.Code == code);
    }

    private async Task Clear()
    {
        // Also clears the status messages but leaves the last receipt data in place.
        Cart.Clear();
        StatusOk = null;
        StatusBad = null;
        await FocusScanAsync();
    }

    private async Task ClearScan()
    {
        ScanCode = "";
        await FocusScanAsync();
    }

    private void CompleteDemo()
    {
        // Refuses an empty cart or a pending switch. It then copies totals and lines before
        // Cart.Clear, because Subtotal, Tax and Total are computed from the cart and would read
        // zero afterwards.
        if (Cart.Count == 0 || IsSwitching) return;

        ReceiptUtc = DateTime.UtcNow;

        LastSubtotal = Subtotal;
        LastTax = Tax;
        LastTotal = Total;

        LastReceiptLines = Cart
            .Select(x => new ReceiptLine(x.Name, x.Vendor, x.Qty, x.Price * x.Qty))
            .ToList();

        // Next(0, 2) returns 0 or 1, so Cash and Card are equally likely.
        LastPaymentMethod = Random.Shared.Next(0, 2) == 0 ? "Cash" : "Card";

        // The id joins the UTC time to the second with a three-digit random suffix.
        LastTransactionId = $"TX-{DateTime.UtcNow:yyyyMMddHHmmss}-{Random.Shared.Next(100, 999)}";

        // Keyed on the display name rather than WorkspaceKey. A change to a WorkspaceName string
        // must be mirrored here, or the default cashier appears.
        LastCashier = WorkspaceName switch
        {
            "Pawn & More" => "Alex",
            "Fireworks Tent" => "Jordan",
            "Vendor Market" => "Morgan",
            _ => "Taylor"
        };

        LastRegister = WorkspaceKey switch
        {
            "pawn" => "POS-02",
            "fireworks" => "POS-03",
            "flea" => "FM-01",
            _ => "POS-01"
        };

        // No explicit render call is needed, since a component re-renders after an event handler
        // returns.
        ShowReceipt = true;

        Cart.Clear();
        StatusOk = "Sale completed (demo). Receipt ready.";
        StatusBad = null;
    }

    // -------------------------
    // Receipt preview (demo)
    // -------------------------
    private void ShowReceiptPreview()
    {
        // Builds a receipt without checking out: lines come from the cart when it has items,
        // otherwise from three fixed sample lines, and the cart is left as it is.
        ReceiptUtc = DateTime.UtcNow;

        // If demo cart is empty, create a small receipt anyway
        if (Cart.Count > 0)
        {
            LastReceiptLines = Cart
                .Select(x => new ReceiptLine(x.Name, x.Vendor, x.Qty, x.Price * x.Qty))
                .ToList();
        }
        else
        {
            LastReceiptLines = new List<ReceiptLine>
            {
                new("Soda","Store",1,1.99m),
                new("Chips","Store",2,4.98m),
                new("Candy","Store",1,0.99m)
            };
        }

        // Totals from last receipt lines
        LastSubtotal = LastReceiptLines.Sum(x => x.LineTotal);
        // Totals come from the receipt lines rather than the cart properties, so the sample
        // fallback is covered. For the sample, 1.99 + 4.98 + 0.99 = 7.96; tax of 0.7761 rounds to
        // 0.78, for a total of 8.74.
        LastTax = Math.Round(LastSubtotal * TaxRate, 2);
        LastTotal = LastSubtotal + LastTax;

        // The preview always uses fixed payment, cashier and register values instead of the
        // per-workspace choices made in CompleteDemo.
        LastPaymentMethod = "Cash";
        LastTransactionId = $"TX-{DateTime.UtcNow:yyyyMMddHHmmss}-{Random.Shared.Next(100, 999)}";
        LastCashier = "Demo User";
        LastRegister = "POS-01";

        ShowReceipt = true;
        StateHasChanged();
    }

    private async Task CloseReceipt()
    {
        // Hides the modal and returns focus to the scan input so scanning can resume.
        ShowReceipt = false;
        await FocusScanAsync();
    }

    private async Task ScanBarcodeWithPhoneAsync()
    {
        // Loads the camera scanner script on demand, asks it for a code and feeds any non-blank
        // result into ProcessBarcode. Any failure along the way, including a rejected load
        // promise, becomes a StatusBad message with the innermost exception's text.
        if (IsSwitching) return;

        StatusOk = null;
        StatusBad = null;

        try
        {
            await EnsureProductBarcodeScannerAsync();

            var scannedCode = await JS.InvokeAsync<string?>(
                "dorderexProductBarcodeScanner.scan");

            scannedCode = (scannedCode ?? "").Trim();

            // A null or blank result only refocuses the input and leaves the status unchanged.
            if (string.IsNullOrWhiteSpace(scannedCode))
            {
                await FocusScanAsync();
                return;
            }

            ScanCode = scannedCode;
            await ProcessBarcode(scannedCode);
        }
        catch (Exception ex)
        {
            // GetBaseException unwraps nested exceptions, so the message shown is the innermost
            // one.
            StatusBad = "Barcode scan failed: " + ex.GetBaseException().Message;
            await FocusScanAsync();
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Set once the scanner object is confirmed, so later scans skip both the check and the load.
    /// </summary>
    private bool _productScannerScriptLoaded;

    /// <summary>
    /// Checks for the global scanner object first. If it is missing, the method injects the script
    /// through an evaluated promise and checks again, throwing if the object is still not
    /// registered.
    /// </summary>
    private async Task EnsureProductBarcodeScannerAsync()
    {
        if (_productScannerScriptLoaded)
            return;

        var alreadyExists = await JS.InvokeAsync<bool>(
            "eval",
            "!!(window.dorderexProductBarcodeScanner && window.dorderexProductBarcodeScanner.scan)");

        if (alreadyExists)
        {
            _productScannerScriptLoaded = true;
            return;
        }

        // The promise resolves as soon as the scanner object exists. Before adding a new script it
        // removes any earlier tagged one, and it adds a Date.now() query value so each load
        // bypasses the browser cache. It tries the next URL on load error or missing registration,
        // and rejects once the list is exhausted.
        var scriptReadyExpression = """
    new Promise((resolve, reject) => {
        const urls = [
            "/_content/Dorderex.UI/js/barcode.js"
        ];

        let index = 0;

        const tryNext = () => {
            if (window.dorderexProductBarcodeScanner && window.dorderexProductBarcodeScanner.scan) {
                resolve(true);
                return;
            }

            if (index >= urls.length) {
                reject(new Error("Barcode scanner script loaded, but the scanner was not registered."));
                return;
            }

            const oldScript = document.querySelector(
                'script[data-dorderex-product-barcode-scanner]'
            );

            if (oldScript) {
                oldScript.remove();
            }

            const script = document.createElement("script");
            script.src = urls[index++] + "?v=" + Date.now();
            script.dataset.dorderexProductBarcodeScanner = "true";

            script.onload = () => {
                if (window.dorderexProductBarcodeScanner && window.dorderexProductBarcodeScanner.scan) {
                    resolve(true);
                } else {
                    tryNext();
                }
            };

            script.onerror = () => {
                tryNext();
            };

            document.body.appendChild(script);
        };

        tryNext();
    })
    """;

        // InvokeAsync waits for the returned promise, so a rejection surfaces here as an exception
        // that reaches the caller's catch.
        await JS.InvokeAsync<object>("eval", scriptReadyExpression);

        // The second check covers a promise that settled while the object is still absent.
        var registered = await JS.InvokeAsync<bool>(
            "eval",
            "!!(window.dorderexProductBarcodeScanner && window.dorderexProductBarcodeScanner.scan)");

        if (!registered)
        {
            throw new InvalidOperationException(
                "Barcode scanner script loaded, but the scanner was not registered.");
        }

        _productScannerScriptLoaded = true;
    }

    private async Task FocusScanAsync()
    {
        // Focusing can fail, for instance before the element has rendered; the empty catch lets
        // every caller carry on.
        try { await _barcodeInput.FocusAsync(); }
        catch { }
    }

    // -------------------------
    // Label sheet print (Demo)
    // Renders printable HTML in a hidden iframe and triggers print()
    // -------------------------
    private async Task PrintDemoLabels()
    {
        // Build labels from the currently loaded catalog for this workspace
        var labels = Catalog.Values
            .Select(x => new DemoLabelRow(x.Name, x.Code, x.Price))
            .OrderBy(x => x.Name)
            .ToList();

        // Create a printable HTML string that includes JsBarcode CDN
        var html = BuildDemoLabelSheetHtml(labels);

        // Hidden iframe printing (no new tab)
        await JS.InvokeVoidAsync("DorderexLabels.printHtmlInIframe", html);
    }

    // Build a simple 3-per-row adhesive label sheet for browser printing.
    // Barcodes are rendered by JsBarcode loaded from its CDN.
    private static string BuildDemoLabelSheetHtml(List<DemoLabelRow> labels)
    {
        // Builds a standalone page in a buffer sized for 16,384 characters. The page's load
        // handler draws the barcodes and then opens the print dialog.
        var sb = new StringBuilder(16 * 1024);

        sb.AppendLine("<!doctype html>");
        sb.AppendLine("<html>");
        sb.AppendLine("<head>");
        sb.AppendLine("<meta charset=\"utf-8\" />");
        sb.AppendLine("<meta name=\"viewport\" content=\"width=device-width,initial-scale=1\" />");
        sb.AppendLine("<title>Dorderex Demo Labels</title>");
        sb.AppendLine("<style>");
        sb.AppendLine("  @page { margin: 0.35in; }");

        // ensure consistent print colors
        sb.AppendLine("  html, body { background:#fff !important; color:#111 !important; }");

        sb.AppendLine("  body { font-family: Arial, sans-serif; margin: 0; }");
        // Three equal columns give three labels per row, filled in the name order set by the
        // caller.
        sb.AppendLine("  .sheet { display: grid; grid-template-columns: repeat(3, 1fr); gap: 10px; }");
        sb.AppendLine("  .lbl { background:#fff !important; border: 1px solid #ddd; border-radius: 10px; padding: 10px; min-height: 120px; display: grid; gap: 6px; align-content: start; }");
        sb.AppendLine("  .name { font-weight: 800; font-size: 12px; line-height: 1.1; }");
        sb.AppendLine("  .price { font-weight: 900; font-size: 12px; }");
        sb.AppendLine("  svg.barcode { width: 100%; height: 52px; }");
        sb.AppendLine("  .hint { font-size: 10px; color: #666; }");
        sb.AppendLine("</style>");
        sb.AppendLine("<script src=\"https://cdn.jsdelivr.net/npm/jsbarcode@3.11.6/dist/JsBarcode.all.min.js\"></script>");
        sb.AppendLine("</head>");
        sb.AppendLine("<body>");
        sb.AppendLine("<div class=\"sheet\">");

        foreach (var l in labels)
        {
            // Name, price and code are HTML-encoded, so markup characters in a user-added product
            // name print as plain text.
            var safeName = WebUtility.HtmlEncode(l.Name);
            // The C format uses the current culture's currency symbol and decimal places.
            var safePrice = WebUtility.HtmlEncode(l.Price.ToString("C"));
            var safeBarcode = WebUtility.HtmlEncode(l.Barcode);

            sb.AppendLine("<div class=\"lbl\">");
            sb.AppendLine($"  <div class=\"name\">{safeName}</div>");
            sb.AppendLine($"  <div class=\"price\">{safePrice}</div>");
            // JsBarcode reads the jsbarcode-* attributes when init runs. CODE128 accepts letters
            // and hyphens, so flea codes like A-11-100 encode as well as numeric ones.
            sb.AppendLine($"  <svg class=\"barcode\" jsbarcode-format=\"CODE128\" jsbarcode-value=\"{safeBarcode}\" jsbarcode-height=\"40\" jsbarcode-margin=\"0\" jsbarcode-displayvalue=\"true\"></svg>");
            sb.AppendLine("  <div class=\"hint\">Demo label (not saved)</div>");
            sb.AppendLine("</div>");
        }

        sb.AppendLine("</div>");

        sb.AppendLine("<script>");
        sb.AppendLine("(function(){");
        sb.AppendLine("  function go(){");
        // If the library failed to load or throws, barcode drawing is skipped and printing still
        // goes ahead.
        sb.AppendLine("    try { if (window.JsBarcode) { JsBarcode('.barcode').init(); } } catch(e) {}");
        // The 250 ms pause lets the drawn SVGs appear before print() is called.
        sb.AppendLine("    setTimeout(function(){ window.focus(); window.print(); }, 250);");
        sb.AppendLine("  }");
        // Waiting for the load event means the external script and all label markup are present
        // before go runs.
        sb.AppendLine("  window.addEventListener('load', go);");
        sb.AppendLine("})();");
        sb.AppendLine("</script>");

        sb.AppendLine("</body>");
        sb.AppendLine("</html>");

        return sb.ToString();
    }

    private sealed record DemoLabelRow(string Name, string Barcode, decimal Price);

    private string ScanPlaceholder
    {
        get
        {
            // Keep it short and aligned to your current catalog keys
            if (Catalog.Count == 0) return "SCAN BARCODE…";

            // Lists up to four codes in default string order; for the flea catalog that gives
            // A-11-100, A-11-101, B-2-1 and B-2-2.
            var examples = Catalog.Values.OrderBy(x => x.Code).Take(4).Select(x => x.Code);
            return "SCAN BARCODE…  (Try: " + string.Join("  ", examples) + ")";
        }
    }

    // ✅ UI-only: toggles the workspace-switching overlay.
    private bool IsSwitching;

    // ✅ Receipt Preview modal state (UI-only demo)
    private bool ShowReceipt = false;
    /// <summary>
    /// Both receipt paths set this to the moment the receipt is built.
    /// </summary>
    private DateTime ReceiptUtc = DateTime.UtcNow;

    /// <summary>
    /// Copied totals for the receipt, kept apart from the live cart-based properties.
    /// </summary>
    private decimal LastSubtotal;
    private decimal LastTax;
    private decimal LastTotal;

    public void Dispose()
    {
        // Cancels any pending flash so its delay ends early and its catch skips the post-delay
        // render, then releases the token source. Each step swallows its own exceptions.
        try { _flashCts?.Cancel(); } catch { }
        try { _flashCts?.Dispose(); } catch { }
    }
}
