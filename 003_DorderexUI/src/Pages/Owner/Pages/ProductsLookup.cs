/*
 * Provides an owner-portal page, built by hand as a render tree, for finding one product in the
 * signed-in user's workspace, editing its common fields, quick-adding new products and attaching a
 * photo. Initialization resolves the workspace id and the owner-store flag. The first render then
 * starts loading location options and focuses the search box. A lookup copies a database row into
 * EditModel, the form writes into that model, and the save methods copy it back onto a freshly
 * loaded tracked entity. Photos arrive from a hidden file input or from browser script, are held
 * in memory as a pending file, and are written under the web root when saved.
 */
using System.Globalization;
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Dorderex.App.Services;
using Dorderex.Core.Services;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Layout.Owner;
using Dorderex.UI.Services;

namespace Dorderex.UI.Pages.Owner.Pages;

/// <summary>
/// Access is limited to the Admin and Manager roles, and the page renders inside the owner portal
/// layout at /owner/lookup. The nested attribute declared below selects interactive server
/// rendering, which the event callbacks, element references and JavaScript interop on this page
/// need in order to run at all.
/// </summary>
[Authorize(Roles = "Admin,Manager")]
[Layout(typeof(OwnerPortalLayout))]
[Route("/owner/lookup")]
[ProductsLookup.InteractiveServerRenderMode]
public class ProductsLookup : ComponentBase, IDisposable
{
    /// <summary>
    /// Injected by the framework before OnInitializedAsync runs; the default! initializers only
    /// silence nullable warnings, so none of these can be used from a constructor.
    /// </summary>
    [Inject] private PageTitleService TitleService { get; set; } = default!;
    [Inject] private UserManager<ApplicationUser> UserManager { get; set; } = default!;
    [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; } = default!;
    [Inject] private IBillingGate BillingGate { get; set; } = default!;
    /// <summary>
    /// Every database operation creates and disposes its own short-lived context from this factory
    /// rather than holding one for the component's lifetime, so the unawaited location load and a
    /// lookup each work on a separate context.
    /// </summary>
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
    [Inject] private IWebHostEnvironment Env { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;

    /// <summary>
    /// Workspace of the signed-in user, set once in OnInitializedAsync. Guid.Empty means no user
    /// record was found; every method that queries the database checks for it first or is reached
    /// only after such a check, and returns early on it.
    /// </summary>
    private Guid WorkspaceId;

    private ElementReference SearchInput;
    /// <summary>
    /// Bound with oninput, so it changes on every keystroke and LookupAsync, started by Enter
    /// through HandleKeyDown, reads the text as typed so far rather than a value committed on blur.
    /// </summary>
    private string Search = "";
    /// <summary>
    /// CSS modifier appended to the lk-message box; SetSuccess, SetNotFound and SetError set it to
    /// success, warning or error, matching the .lk-message rules in PageStyles.
    /// </summary>
    private string MessageTone = "success";

    /// <summary>
    /// Chooses the empty-state text when EditModel is null: false shows the ready prompt, true the
    /// not-found prompt. LookupAsync sets it only after a non-blank term passes validation, and
    /// clearing or a successful save resets it.
    /// </summary>
    private bool HasSearched;
    /// <summary>
    /// IsBusy disables the page's buttons while a save, lookup, scan or capture runs. IsLookupBusy
    /// guards only LookupAsync against re-entry, because Enter in the search box reaches
    /// LookupAsync without passing through a disabled button.
    /// </summary>
    private bool IsBusy;
    private bool IsLookupBusy;
    private string? Message;

    /// <summary>
    /// Working copy of the product found by the last lookup; null means no result card is shown.
    /// Form inputs write straight into it, and nothing reaches the database until
    /// SaveExistingProductAsync or SaveProductPhotoAsync copies fields onto an entity loaded again
    /// from the database.
    /// </summary>
    private ProductEditVm? EditModel;
    private bool IsLoadingLocations;
    /// <summary>
    /// True when the workspace's public site mode is OwnerStore. In that mode the location pickers
    /// are not rendered and saves store null for both location and vendor; otherwise the chosen
    /// location also decides the vendor.
    /// </summary>
    private bool IsOwnerStoreMode;
    /// <summary>
    /// Active locations of the workspace, replaced as a whole by LoadLocationOptionsAsync; a failed
    /// load also leaves an empty list here.
    /// </summary>
    private List<LocationOptionVm> LocationOptions = new();
    /// <summary>
    /// Set by Dispose so the location load, which is not awaited and may finish after the user has
    /// left the page, stops before assigning options or requesting a render.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Quick-add form values, bound with onchange. Their initial values are the defaults
    /// ResetQuickAdd restores: empty name, zero price, stock of 1, taxable, and no barcode, lookup
    /// code, location or category.
    /// </summary>
    private string NewName = "";
    private decimal NewPrice;
    private int NewOnHand = 1;
    private string? NewBarcode;
    private string? NewLookupCode;
    private int? NewLocationId;
    private string? NewCategory;
    private bool NewTaxable = true;

    /// <summary>
    /// Element references captured during rendering and used only for focus: the price input after
    /// a lookup, and the quick-add name or price input after ScrollToQuickAddAsync.
    /// </summary>
    private ElementReference PriceInput;
    private ElementReference QuickAddNameInput;
    private ElementReference QuickAddPriceInput;
    /// <summary>
    /// Set by LookupAsync when a product is found and consumed once in OnAfterRenderAsync, because
    /// the price input exists only after the render that shows the result card.
    /// </summary>
    private bool _focusPriceAfterRender;

    /// <summary>
    /// Upper limit for a pending photo, 2 × 1024 × 1024 = 2,097,152 bytes. It is compared with the
    /// reported size of script captures, passed to the browser-file preparation, and used as the
    /// read limit when the photo is written to disk.
    /// </summary>
    private const long MaxImageBytes = 2 * 1024 * 1024;
    private const int MaxImageDimension = 900;
    /// <summary>
    /// Content type given to a script capture that arrives with an empty content type.
    /// </summary>
    private const string ProductImageContentType = "image/jpeg";
    private const string ProductImageExtension = ".jpg";
    /// <summary>
    /// Extensions accepted for a pending photo. Each check lower-cases the extension of the file
    /// name before comparing, so "Photo.JPG" passes as ".jpg", and the saved file keeps the
    /// extension of the file name.
    /// </summary>
    private static readonly string[] AllowedImageExtensions = [".jpg", ".jpeg", ".png", ".webp"];

    /// <summary>
    /// Photo chosen or captured but not yet saved, its preview data URL, and the error shown in the
    /// photo panel. ClearPendingImage resets all three together.
    /// </summary>
    private IBrowserFile? _pendingImageFile;
    private string? _pendingImagePreviewUrl;
    private string? _pendingImageError;
    /// <summary>
    /// Drives the spinner overlay on the photo stage while a file from the file input is being
    /// prepared.
    /// </summary>
    private bool _isPhotoLoading;

    /// <summary>
    /// ShowLookupCamera renders the camera dialog with its video element; LookupCameraError is
    /// shown inside that dialog, apart from the photo panel's own error line.
    /// </summary>
    private bool ShowLookupCamera;
    private string? LookupCameraError;
    private DotNetObjectReference<ProductsLookup>? _lookupPhotoRef;

    /// <summary>
    /// Shape of a photo handed over from script: file name, content type, byte size and the image
    /// bytes as Base64 without a data-URL prefix. The capture function in PageScript returns an
    /// object with the same names in camelCase, which the interop deserializer maps onto these
    /// properties.
    /// </summary>
    public sealed class FileInputFileInfo
    {
        public string Name { get; set; } = "";
        public string ContentType { get; set; } = "";
        public long Size { get; set; }
        public string Base64 { get; set; } = "";
    }

    /// <summary>
    /// Wraps a photo already held as a byte array so it can follow the same IBrowserFile path as a
    /// file picked in the browser. Size is the value supplied by the caller rather than the array
    /// length, and LastModified is the moment of wrapping.
    /// </summary>
    private sealed class InMemoryBrowserFile : IBrowserFile
    {
        private readonly byte[] _bytes;

        public InMemoryBrowserFile(string name, string contentType, long size, byte[] bytes)
        {
            Name = name;
            ContentType = contentType;
            Size = size;
            _bytes = bytes;
            LastModified = DateTimeOffset.UtcNow;
        }

        public DateTimeOffset LastModified { get; }
        public string Name { get; }
        public long Size { get; }
        public string ContentType { get; }

        /// <summary>
        /// Applies the IBrowserFile size rule: the stored Size is compared with the limit (512,000
        /// bytes by default, the 2 MiB limit when SavePendingProductImageAsync reads it) and an
        /// IOException is thrown before any stream exists. Each call returns a new stream over the
        /// same array, so the photo can be read more than once.
        /// </summary>
        public Stream OpenReadStream(long maxAllowedSize = 512000, CancellationToken cancellationToken = default)
        {
            if (Size > maxAllowedSize)
                throw new IOException($"File size {Size} exceeds the allowed size of {maxAllowedSize} bytes.");

            return new MemoryStream(_bytes);
        }
    }

    /// <summary>
    /// Render-mode attribute nested in the page and applied to it above; it returns the framework's
    /// interactive server mode.
    /// </summary>
    private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }

    /// <summary>
    /// Builds the page in document order: title, inline styles, hero, status message, search card,
    /// a two-column grid holding the result card and the quick-add card, the optional camera
    /// dialog, and finally the inline script. Every sequence number is a fixed literal tied to one
    /// source position, which lets the renderer diff conditional blocks and loops; a new element
    /// needs its own unused numbers rather than borrowed ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Quick Product Lookup | Dorderex")));
        builder.CloseComponent();

        // Emitted as markup on every render rather than from a stylesheet, so these rules exist in
        // the document only while this page is shown.
        builder.AddMarkupContent(3, PageStyles);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "db-shell lk-page");
        builder.AddMarkupContent(6,
            "<section class=\"lk-hero\"><div>" +
            "<a class=\"lk-back-link\" href=\"/owner/products\"><i class=\"bi bi-arrow-left\"></i> <span>Back to Products</span></a>" +
            "<h1 class=\"lk-page-title\">Quick Product Lookup</h1>" +
            "<p class=\"lk-page-sub\">Scan or search, update the price or stock, and get right back to the next item.</p>" +
            "</div></section>");

        if (!string.IsNullOrWhiteSpace(Message))
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "lk-message " + MessageTone);
            builder.AddContent(9, Message);
            builder.CloseElement();
        }

        // Search card
        builder.OpenElement(10, "section");
        builder.AddAttribute(11, "class", "lk-card");
        builder.AddMarkupContent(12,
            "<div class=\"lk-card-title\">Find product</div>" +
            "<div class=\"lk-card-sub\">Scan or type. Press Enter to open the result.</div>");

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "lk-search-row");

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "lk-search-wrap");
        builder.AddMarkupContent(17, "<i class=\"bi bi-search lk-search-icon\"></i>");

        builder.OpenElement(18, "input");
        builder.AddAttribute(19, "class", "form-control st-input lk-input-search");
        builder.AddAttribute(20, "placeholder", "Scan barcode, enter lookup code, or type product name...");
        // Enter runs LookupAsync through HandleKeyDown, the value and oninput binder pair keeps
        // Search in step with each keystroke, and the captured reference is what
        // OnAfterRenderAsync, ClearSearch and the save methods focus.
        builder.AddAttribute(21, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
        builder.AddAttribute(22, "value", BindConverter.FormatValue(Search));
        builder.AddAttribute(23, "oninput", EventCallback.Factory.CreateBinder(this, value => Search = value, Search));
        builder.SetUpdatesAttributeName("value");
        builder.AddElementReferenceCapture(24, element => SearchInput = element);
        builder.CloseElement();

        // The clear button appears only while there is search text; it resets the result, message
        // and pending photo as well as the text.
        if (!string.IsNullOrWhiteSpace(Search))
        {
            builder.OpenElement(25, "button");
            builder.AddAttribute(26, "type", "button");
            builder.AddAttribute(27, "class", "lk-clear-btn");
            builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearSearch));
            builder.AddAttribute(29, "title", "Clear search");
            builder.AddMarkupContent(30, "<i class=\"bi bi-x-lg\"></i>");
            builder.CloseElement();
        }

        builder.CloseElement();

        builder.OpenElement(31, "button");
        builder.AddAttribute(32, "type", "button");
        builder.AddAttribute(33, "class", "st-btn st-btn-primary");
        builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LookupAsync));
        builder.AddAttribute(35, "disabled", IsBusy);
        builder.AddMarkupContent(36, "<i class=\"bi bi-search me-2\"></i> Search");
        builder.CloseElement();

        builder.OpenElement(37, "button");
        builder.AddAttribute(38, "type", "button");
        builder.AddAttribute(39, "class", "st-btn st-btn-outline");
        builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ScanSearchBarcodeAsync));
        builder.AddAttribute(41, "disabled", IsBusy);
        builder.AddMarkupContent(42, "<i class=\"bi bi-upc-scan me-2\"></i> Scan");
        builder.CloseElement();

        builder.OpenElement(43, "button");
        builder.AddAttribute(44, "type", "button");
        builder.AddAttribute(45, "class", "st-btn st-btn-outline");
        // Quick Add passes no message, so PrefillQuickAddFromSearchAsync uses its own ready texts
        // and copies the current search term into the quick-add form.
        builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PrefillQuickAddFromSearchAsync()));
        builder.AddAttribute(47, "disabled", IsBusy);
        builder.AddMarkupContent(48, "<i class=\"bi bi-plus-circle me-2\"></i> Quick Add");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "lk-grid");

        // Product result card
        builder.OpenElement(51, "section");
        builder.AddAttribute(52, "class", "lk-card");
        // ScrollToQuickAddAsync finds this element by id and scrolls it into view.
        builder.AddAttribute(53, "id", "lookupQuickAddPanel");
        builder.AddMarkupContent(54,
            "<div class=\"lk-card-title\">Product result</div>" +
            "<div class=\"lk-card-sub\">Edit the most common fields without opening the full product page.</div>");

        // With a result, the card shows the product header, the edit form, the photo panel and the
        // save button; without one, HasSearched picks between the not-found and ready texts at the
        // end of this block.
        if (EditModel is not null)
        {
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "lk-product-head");

            builder.OpenElement(57, "div");

            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "lk-product-name");
            builder.AddContent(60, EditModel.Name);
            builder.CloseElement();

            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "lk-pill-row");

            builder.OpenElement(63, "span");
            builder.AddAttribute(64, "class", "st-badge " + (EditModel.IsActive ? "st-badge-ok" : "st-badge-danger"));
            builder.AddContent(65, EditModel.IsActive ? "Active" : "Inactive");
            builder.CloseElement();

            builder.OpenElement(66, "span");
            builder.AddAttribute(67, "class", "st-inline-muted");
            builder.AddContent(68, "Stock: ");
            builder.AddContent(69, EditModel.OnHand);
            builder.CloseElement();

            if (!string.IsNullOrWhiteSpace(EditModel.Barcode))
            {
                builder.OpenElement(70, "span");
                builder.AddAttribute(71, "class", "st-inline-muted");
                builder.AddContent(72, EditModel.Barcode);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "lk-price-big");
            // Formatted with "C" under the current thread culture, so the currency symbol and
            // separators follow the server culture, while the price input below always uses the
            // invariant culture.
            builder.AddContent(75, EditModel.Price.ToString("C"));
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "lk-form-grid");

            builder.OpenElement(78, "div");
            builder.AddAttribute(79, "class", "full");
            builder.AddMarkupContent(80, "<div class=\"lk-label\">Product name</div>");
            builder.OpenElement(81, "input");
            builder.AddAttribute(82, "class", "form-control st-input");
            builder.AddAttribute(83, "value", BindConverter.FormatValue(EditModel.Name));
            // The text fields of the edit form bind with onchange, so the model sees a value only
            // when the browser commits it, typically when the input loses focus.
            builder.AddAttribute(84, "onchange", EventCallback.Factory.CreateBinder(this, value => EditModel!.Name = value, EditModel.Name));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(85, "div");
            builder.AddMarkupContent(86, "<div class=\"lk-label\">Price</div>");
            builder.OpenElement(87, "input");
            builder.AddAttribute(88, "class", "form-control st-input");
            builder.AddAttribute(89, "type", "number");
            builder.AddAttribute(90, "step", "0.01");
            builder.AddAttribute(91, "min", "0");
            // Unlike the other edit fields, price binds with oninput under the invariant culture,
            // so the decimal separator is always '.', and EditModel.Price already holds the typed
            // value when Enter reaches HandlePriceKeyDown.
            builder.AddAttribute(92, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandlePriceKeyDown));
            builder.AddAttribute(93, "value", BindConverter.FormatValue(EditModel.Price, CultureInfo.InvariantCulture));
            builder.AddAttribute(94, "oninput", EventCallback.Factory.CreateBinder(this, value => EditModel!.Price = value, EditModel.Price, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.AddElementReferenceCapture(95, element => PriceInput = element);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(96, "div");
            builder.AddMarkupContent(97, "<div class=\"lk-label\">Stock</div>");
            builder.OpenElement(98, "input");
            builder.AddAttribute(99, "class", "form-control st-input");
            builder.AddAttribute(100, "type", "number");
            builder.AddAttribute(101, "step", "1");
            builder.AddAttribute(102, "value", BindConverter.FormatValue(EditModel.OnHand, CultureInfo.InvariantCulture));
            builder.AddAttribute(103, "onchange", EventCallback.Factory.CreateBinder(this, value => EditModel!.OnHand = value, EditModel.OnHand, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(104, "div");
            builder.AddMarkupContent(105, "<div class=\"lk-label\">Barcode</div>");
            builder.OpenElement(106, "input");
            builder.AddAttribute(107, "class", "form-control st-input");
            builder.AddAttribute(108, "value", BindConverter.FormatValue(EditModel.Barcode));
            builder.AddAttribute(109, "onchange", EventCallback.Factory.CreateBinder(this, value => EditModel!.Barcode = value, EditModel.Barcode));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(110, "div");
            builder.AddMarkupContent(111, "<div class=\"lk-label\">Lookup Code</div>");
            builder.OpenElement(112, "input");
            builder.AddAttribute(113, "class", "form-control st-input");
            builder.AddAttribute(114, "value", BindConverter.FormatValue(EditModel.LookupCode));
            builder.AddAttribute(115, "onchange", EventCallback.Factory.CreateBinder(this, value => EditModel!.LookupCode = value, EditModel.LookupCode));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            // The location picker exists only outside owner-store mode; a save in owner-store mode
            // ignores EditModel.LocationId anyway.
            if (!IsOwnerStoreMode)
            {
                builder.OpenElement(116, "div");
                builder.AddMarkupContent(117, "<div class=\"lk-label\">Location / Booth</div>");
                builder.OpenElement(118, "select");
                builder.AddAttribute(119, "class", "form-select st-input");
                builder.AddAttribute(120, "value", BindConverter.FormatValue(EditModel.LocationId));
                // The empty option binds to a null LocationId, which a save stores as no location
                // and which leaves the vendor as it was.
                builder.AddAttribute(121, "onchange", EventCallback.Factory.CreateBinder(this, value => EditModel!.LocationId = value, EditModel.LocationId));
                builder.SetUpdatesAttributeName("value");

                builder.OpenElement(122, "option");
                builder.AddAttribute(123, "value");
                builder.AddContent(124, "No location");
                builder.CloseElement();

                // A disabled placeholder option appears only while LoadLocationOptionsAsync runs;
                // the real options are drawn from LocationOptions after it.
                if (IsLoadingLocations)
                {
                    builder.OpenElement(125, "option");
                    builder.AddAttribute(126, "value");
                    builder.AddAttribute(127, "disabled");
                    builder.AddContent(128, "Loading locations...");
                    builder.CloseElement();
                }

                foreach (var location in LocationOptions)
                {
                    builder.OpenElement(129, "option");
                    builder.AddAttribute(130, "value", location.Id);
                    builder.AddContent(131, FormatLocationOption(location));
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(132, "div");
            builder.AddMarkupContent(133, "<div class=\"lk-label\">Category</div>");
            builder.OpenElement(134, "input");
            builder.AddAttribute(135, "class", "form-control st-input");
            builder.AddAttribute(136, "value", BindConverter.FormatValue(EditModel.Category));
            builder.AddAttribute(137, "onchange", EventCallback.Factory.CreateBinder(this, value => EditModel!.Category = value, EditModel.Category));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(138, "div");
            builder.AddMarkupContent(139, "<div class=\"lk-label\">Subcategory</div>");
            builder.OpenElement(140, "input");
            builder.AddAttribute(141, "class", "form-control st-input");
            builder.AddAttribute(142, "value", BindConverter.FormatValue(EditModel.Subcategory));
            builder.AddAttribute(143, "onchange", EventCallback.Factory.CreateBinder(this, value => EditModel!.Subcategory = value, EditModel.Subcategory));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(144, "div");
            builder.AddMarkupContent(145, "<div class=\"lk-label\">Taxable</div>");
            builder.OpenElement(146, "select");
            builder.AddAttribute(147, "class", "form-select st-input");
            builder.AddAttribute(148, "value", EditModel.Taxable ? "true" : "false");
            // The select works with strings, so the binder turns the chosen option into a bool by
            // comparing it with "true".
            builder.AddAttribute(149, "onchange", EventCallback.Factory.CreateBinder(this, value => EditModel!.Taxable = value == "true", EditModel.Taxable ? "true" : "false"));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(150, "option");
            builder.AddAttribute(151, "value", "true");
            builder.AddContent(152, "Yes");
            builder.CloseElement();
            builder.OpenElement(153, "option");
            builder.AddAttribute(154, "value", "false");
            builder.AddContent(155, "No");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(156, "div");
            builder.AddMarkupContent(157, "<div class=\"lk-label\">Status</div>");
            builder.OpenElement(158, "label");
            builder.AddAttribute(159, "class", "lk-check-row");
            builder.OpenElement(160, "input");
            builder.AddAttribute(161, "type", "checkbox");
            builder.AddAttribute(162, "class", "form-check-input");
            // The checkbox binds through the checked attribute instead of value, so
            // SetUpdatesAttributeName names checked.
            builder.AddAttribute(163, "checked", BindConverter.FormatValue(EditModel.IsActive));
            builder.AddAttribute(164, "onchange", EventCallback.Factory.CreateBinder(this, value => EditModel!.IsActive = value, EditModel.IsActive));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(165, "<span>Active</span>");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // Product photo panel
            builder.OpenElement(166, "div");
            builder.AddAttribute(167, "class", "lk-image-panel");

            builder.OpenElement(168, "div");
            builder.AddAttribute(169, "class", "lk-image-stage");

            // The stage shows, in order of priority, the unsaved pending preview, the stored image
            // URL, or a placeholder, and lays the spinner over it while a chosen file is still
            // being prepared.
            if (!string.IsNullOrWhiteSpace(_pendingImagePreviewUrl))
            {
                builder.OpenElement(170, "img");
                builder.AddAttribute(171, "class", "lk-image-preview");
                builder.AddAttribute(172, "src", _pendingImagePreviewUrl);
                builder.AddAttribute(173, "alt", "Pending product photo");
                builder.CloseElement();
            }
            else if (!string.IsNullOrWhiteSpace(EditModel.ImageUrl))
            {
                builder.OpenElement(174, "img");
                builder.AddAttribute(175, "class", "lk-image-preview");
                builder.AddAttribute(176, "src", EditModel.ImageUrl);
                builder.AddAttribute(177, "alt", EditModel.Name);
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(178, "<div class=\"lk-image-empty\"><i class=\"bi bi-camera\"></i> <span>No photo</span></div>");
            }

            if (_isPhotoLoading)
            {
                builder.AddMarkupContent(179, "<div class=\"lk-photo-loading\" aria-label=\"Preparing photo\"><div class=\"lk-photo-spinner\"></div></div>");
            }

            builder.CloseElement();

            builder.OpenElement(180, "div");
            builder.AddMarkupContent(181,
                "<div class=\"lk-card-title\">Product photo</div>" +
                "<div class=\"lk-card-sub\">Take a photo for this existing product. It saves with the product barcode as the image filename.</div>");

            // Hidden file input; OpenLookupGalleryPicker clicks it by this id,
            // OpenLookupCameraAsync passes the same id to the capture script, and a selection
            // lands in HandlePendingProductImageSelectedAsync.
            builder.OpenComponent<InputFile>(182);
            builder.AddAttribute(183, "id", "lookupProductGalleryInput");
            builder.AddAttribute(184, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, HandlePendingProductImageSelectedAsync));
            builder.AddAttribute(185, "accept", "image/*");
            builder.AddAttribute(186, "style", "display:none;");
            builder.CloseComponent();

            builder.OpenElement(187, "div");
            builder.AddAttribute(188, "class", "lk-image-actions");

            builder.OpenElement(189, "button");
            builder.AddAttribute(190, "type", "button");
            builder.AddAttribute(191, "class", "st-btn st-btn-primary");
            builder.AddAttribute(192, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenLookupCameraAsync));
            builder.AddAttribute(193, "disabled", IsBusy);
            builder.AddMarkupContent(194, "<i class=\"bi bi-camera-fill me-2\"></i> Take Photo");
            builder.CloseElement();

            builder.OpenElement(195, "button");
            builder.AddAttribute(196, "type", "button");
            builder.AddAttribute(197, "class", "st-btn st-btn-outline");
            builder.AddAttribute(198, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenLookupGalleryPicker));
            builder.AddAttribute(199, "disabled", IsBusy);
            builder.AddMarkupContent(200, "<i class=\"bi bi-image me-2\"></i> Choose Photo");
            builder.CloseElement();

            // Save Photo and Clear Photo appear only while a pending photo exists. Save Photo
            // stores the image alone, whereas Save Changes stores the image together with the form
            // fields.
            if (_pendingImageFile is not null)
            {
                builder.OpenElement(201, "button");
                builder.AddAttribute(202, "type", "button");
                builder.AddAttribute(203, "class", "st-btn st-btn-primary");
                builder.AddAttribute(204, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveProductPhotoAsync));
                builder.AddAttribute(205, "disabled", IsBusy);
                builder.AddContent(206, "Save Photo");
                builder.CloseElement();

                builder.OpenElement(207, "button");
                builder.AddAttribute(208, "type", "button");
                builder.AddAttribute(209, "class", "st-btn st-btn-outline");
                builder.AddAttribute(210, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearPendingImage));
                builder.AddAttribute(211, "disabled", IsBusy);
                builder.AddContent(212, "Clear Photo");
                builder.CloseElement();
            }

            builder.CloseElement();

            if (!string.IsNullOrWhiteSpace(_pendingImageError))
            {
                builder.OpenElement(213, "div");
                builder.AddAttribute(214, "class", "lk-message error mt-3");
                builder.AddContent(215, _pendingImageError);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            // Save Changes writes every form field and, when one is pending, the photo in a single
            // SaveChangesAsync.
            builder.OpenElement(216, "div");
            builder.AddAttribute(217, "class", "lk-actions");
            builder.OpenElement(218, "button");
            builder.AddAttribute(219, "type", "button");
            builder.AddAttribute(220, "class", "st-btn st-btn-primary");
            builder.AddAttribute(221, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveExistingProductAsync));
            builder.AddAttribute(222, "disabled", IsBusy);
            builder.AddContent(223, IsBusy ? "Saving..." : "Save Changes");
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (HasSearched)
        {
            builder.AddMarkupContent(224, "<div class=\"lk-empty\">No product found. Use the Quick Add panel to create it now.</div>");
        }
        else
        {
            builder.AddMarkupContent(225, "<div class=\"lk-empty\">Ready. Scan or search to edit an existing product.</div>");
        }

        builder.CloseElement();

        // Quick add card
        builder.OpenElement(226, "section");
        // The quick-add card is rendered regardless of the lookup result and binds to the New
        // fields, so it keeps its values across lookups.
        builder.AddAttribute(227, "class", "lk-card");
        builder.AddMarkupContent(228,
            "<div class=\"lk-card-title\">Quick add product</div>" +
            "<div class=\"lk-card-sub\">Add the essentials now. More details can wait.</div>");

        builder.OpenElement(229, "div");
        builder.AddAttribute(230, "class", "lk-form-grid");

        builder.OpenElement(231, "div");
        builder.AddAttribute(232, "class", "full");
        builder.AddMarkupContent(233, "<div class=\"lk-label\">Product name</div>");
        builder.OpenElement(234, "input");
        builder.AddAttribute(235, "class", "form-control st-input");
        builder.AddAttribute(236, "placeholder", "e.g., Blue Vase");
        builder.AddAttribute(237, "value", BindConverter.FormatValue(NewName));
        builder.AddAttribute(238, "onchange", EventCallback.Factory.CreateBinder(this, value => NewName = value, NewName));
        builder.SetUpdatesAttributeName("value");
        builder.AddElementReferenceCapture(239, element => QuickAddNameInput = element);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(240, "div");
        builder.AddMarkupContent(241, "<div class=\"lk-label\">Price</div>");
        builder.OpenElement(242, "input");
        builder.AddAttribute(243, "class", "form-control st-input");
        builder.AddAttribute(244, "type", "number");
        builder.AddAttribute(245, "step", "0.01");
        builder.AddAttribute(246, "min", "0");
        builder.AddAttribute(247, "value", BindConverter.FormatValue(NewPrice, CultureInfo.InvariantCulture));
        builder.AddAttribute(248, "onchange", EventCallback.Factory.CreateBinder(this, value => NewPrice = value, NewPrice, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.AddElementReferenceCapture(249, element => QuickAddPriceInput = element);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(250, "div");
        builder.AddMarkupContent(251, "<div class=\"lk-label\">Stock</div>");
        builder.OpenElement(252, "input");
        builder.AddAttribute(253, "class", "form-control st-input");
        builder.AddAttribute(254, "type", "number");
        builder.AddAttribute(255, "step", "1");
        builder.AddAttribute(256, "min", "0");
        builder.AddAttribute(257, "value", BindConverter.FormatValue(NewOnHand, CultureInfo.InvariantCulture));
        builder.AddAttribute(258, "onchange", EventCallback.Factory.CreateBinder(this, value => NewOnHand = value, NewOnHand, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(259, "div");
        builder.AddMarkupContent(260, "<div class=\"lk-label\">Barcode</div>");
        builder.OpenElement(261, "input");
        builder.AddAttribute(262, "class", "form-control st-input");
        builder.AddAttribute(263, "placeholder", "Scan or type barcode");
        builder.AddAttribute(264, "value", BindConverter.FormatValue(NewBarcode));
        builder.AddAttribute(265, "onchange", EventCallback.Factory.CreateBinder(this, value => NewBarcode = value, NewBarcode));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        // The help text refers to QuickAddProductAsync, which generates a unique internal barcode
        // when this field is blank.
        builder.AddMarkupContent(266, "<div class=\"st-help\">Blank auto-generates internal barcode.</div>");
        builder.CloseElement();

        builder.OpenElement(267, "div");
        builder.AddMarkupContent(268, "<div class=\"lk-label\">Lookup Code</div>");
        builder.OpenElement(269, "input");
        builder.AddAttribute(270, "class", "form-control st-input");
        builder.AddAttribute(271, "placeholder", "Optional");
        builder.AddAttribute(272, "value", BindConverter.FormatValue(NewLookupCode));
        builder.AddAttribute(273, "onchange", EventCallback.Factory.CreateBinder(this, value => NewLookupCode = value, NewLookupCode));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        // Same owner-store rule as the edit form: no picker, and QuickAddProductAsync stores null
        // location and vendor.
        if (!IsOwnerStoreMode)
        {
            builder.OpenElement(274, "div");
            builder.AddMarkupContent(275, "<div class=\"lk-label\">Location / Booth</div>");
            builder.OpenElement(276, "select");
            builder.AddAttribute(277, "class", "form-select st-input");
            builder.AddAttribute(278, "value", BindConverter.FormatValue(NewLocationId));
            builder.AddAttribute(279, "onchange", EventCallback.Factory.CreateBinder(this, value => NewLocationId = value, NewLocationId));
            builder.SetUpdatesAttributeName("value");

            builder.OpenElement(280, "option");
            builder.AddAttribute(281, "value");
            builder.AddContent(282, "No location");
            builder.CloseElement();

            if (IsLoadingLocations)
            {
                builder.OpenElement(283, "option");
                builder.AddAttribute(284, "value");
                builder.AddAttribute(285, "disabled");
                builder.AddContent(286, "Loading locations...");
                builder.CloseElement();
            }

            foreach (var location in LocationOptions)
            {
                builder.OpenElement(287, "option");
                builder.AddAttribute(288, "value", location.Id);
                builder.AddContent(289, FormatLocationOption(location));
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(290, "div");
        builder.AddMarkupContent(291, "<div class=\"lk-label\">Category</div>");
        builder.OpenElement(292, "input");
        builder.AddAttribute(293, "class", "form-control st-input");
        builder.AddAttribute(294, "placeholder", "Optional");
        builder.AddAttribute(295, "value", BindConverter.FormatValue(NewCategory));
        builder.AddAttribute(296, "onchange", EventCallback.Factory.CreateBinder(this, value => NewCategory = value, NewCategory));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(297, "div");
        builder.AddMarkupContent(298, "<div class=\"lk-label\">Taxable</div>");
        builder.OpenElement(299, "select");
        builder.AddAttribute(300, "class", "form-select st-input");
        builder.AddAttribute(301, "value", NewTaxable ? "true" : "false");
        builder.AddAttribute(302, "onchange", EventCallback.Factory.CreateBinder(this, value => NewTaxable = value == "true", NewTaxable ? "true" : "false"));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(303, "option");
        builder.AddAttribute(304, "value", "true");
        builder.AddContent(305, "Yes");
        builder.CloseElement();
        builder.OpenElement(306, "option");
        builder.AddAttribute(307, "value", "false");
        builder.AddContent(308, "No");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(309, "div");
        builder.AddAttribute(310, "class", "lk-actions");

        builder.OpenElement(311, "button");
        builder.AddAttribute(312, "type", "button");
        builder.AddAttribute(313, "class", "st-btn st-btn-outline");
        // Clear resets only the quick-add fields; the search text and the current result stay.
        builder.AddAttribute(314, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetQuickAdd));
        builder.AddAttribute(315, "disabled", IsBusy);
        builder.AddContent(316, "Clear");
        builder.CloseElement();

        builder.OpenElement(317, "button");
        builder.AddAttribute(318, "type", "button");
        builder.AddAttribute(319, "class", "st-btn st-btn-primary");
        builder.AddAttribute(320, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, QuickAddProductAsync));
        builder.AddAttribute(321, "disabled", IsBusy);
        builder.AddContent(322, IsBusy ? "Adding..." : "Add Product");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        // The dialog holds the video element whose id, lookupPhotoVideo, CaptureLookupPhotoAsync
        // passes to the capture script; Cancel stops the stream through CloseLookupCameraAsync.
        if (ShowLookupCamera)
        {
            builder.OpenElement(323, "div");
            builder.AddAttribute(324, "class", "lk-camera-backdrop");
            builder.AddAttribute(325, "role", "dialog");
            builder.AddAttribute(326, "aria-modal", "true");
            builder.AddAttribute(327, "aria-label", "Take product photo");

            builder.OpenElement(328, "div");
            builder.AddAttribute(329, "class", "lk-camera-modal");
            builder.AddMarkupContent(330, "<video id=\"lookupPhotoVideo\" class=\"lk-camera-video\" autoplay muted playsinline></video>");

            if (!string.IsNullOrWhiteSpace(LookupCameraError))
            {
                builder.OpenElement(331, "div");
                builder.AddAttribute(332, "class", "lk-message error mt-3");
                builder.AddContent(333, LookupCameraError);
                builder.CloseElement();
            }

            builder.OpenElement(334, "div");
            builder.AddAttribute(335, "class", "lk-camera-actions");

            builder.OpenElement(336, "button");
            builder.AddAttribute(337, "type", "button");
            builder.AddAttribute(338, "class", "st-btn st-btn-outline");
            builder.AddAttribute(339, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseLookupCameraAsync));
            builder.AddAttribute(340, "disabled", IsBusy);
            builder.AddContent(341, "Cancel");
            builder.CloseElement();

            builder.OpenElement(342, "button");
            builder.AddAttribute(343, "type", "button");
            builder.AddAttribute(344, "class", "st-btn st-btn-primary");
            builder.AddAttribute(345, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CaptureLookupPhotoAsync));
            builder.AddAttribute(346, "disabled", IsBusy);
            builder.AddContent(347, IsBusy ? "Capturing..." : "Use Photo");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Emitted last on every render; it defines the global helpers that OnAfterRenderAsync and
        // CaptureLookupPhotoAsync call through JavaScript interop.
        builder.AddMarkupContent(348, PageScript);
    }

    /// <summary>
    /// Sets the shared page title, resolves the signed-in user and takes their workspace id,
    /// falling back to Guid.Empty when no user record is found. The public-site mode is read
    /// afterwards because its query needs the workspace id, and it has to be known before the first
    /// render decides whether location pickers appear.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        TitleService.Set("Quick Product Lookup");

        var authState = await AuthStateProvider.GetAuthenticationStateAsync();
        var user = await UserManager.GetUserAsync(authState.User);

        WorkspaceId = user?.WorkspaceId ?? Guid.Empty;
        await LoadPublicSiteModeAsync();
    }

    /// <summary>
    /// On the first render it starts the location load without awaiting it and focuses the search
    /// box. After a render that follows a successful lookup it selects the text in the price input
    /// through dorderexSelectInput, so a new price can be typed straight over the old one. Focus
    /// and interop failures are caught and ignored, so a missed focus never surfaces as an error.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Skipped in owner-store mode, where no location picker is rendered.
            if (!IsOwnerStoreMode)
                _ = LoadLocationOptionsAsync();

            try
            {
                await SearchInput.FocusAsync();
            }
            catch
            {
            }
        }

        if (_focusPriceAfterRender && EditModel is not null)
        {
            // Cleared before the call so the price selection happens once per lookup and not on
            // every later render.
            _focusPriceAfterRender = false;

            try
            {
                // dorderexSelectInput is defined in PageScript, which is rendered on this page, so
                // the call needs the page markup to be present.
                await JS.InvokeVoidAsync("dorderexSelectInput", PriceInput);
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Loads the workspace's active locations ordered by sort order and then code, projected
    /// straight into LocationOptionVm. It returns at once for an empty workspace, a load already
    /// running, or a disposed page. Any failure leaves an empty list, and the finally block always
    /// clears the loading flag and, unless the page was disposed, requests a render so the
    /// placeholder option disappears.
    /// </summary>
    private async Task LoadLocationOptionsAsync()
    {
        if (WorkspaceId == Guid.Empty)
            return;

        if (IsLoadingLocations)
            return;

        if (_disposed)
            return;

        try
        {
            try
            {
                IsLoadingLocations = true;
                // Shows the loading option before the query starts; InvokeAsync routes the render
                // request through the component's dispatcher because this method runs unawaited.
                await InvokeAsync(StateHasChanged);

                await using var db = await DbFactory.CreateDbContextAsync();

                var options = await db.Locations.AsNoTracking()
                    .Where(x => x.WorkspaceId == WorkspaceId && x.IsActive)
                    .OrderBy(x => x.SortOrder)
                    .ThenBy(x => x.LocationCode)
                    .Select(x => new LocationOptionVm
                    {
                        Id = x.Id,
                        Type = x.Type,
                        LocationCode = x.LocationCode
                    })
                    .ToListAsync();

                // The page may have been disposed while the query ran; returning here skips the
                // assignment, and the finally block then skips the render too.
                if (_disposed)
                    return;

                LocationOptions = options;
            }
            catch
            {
                LocationOptions = new List<LocationOptionVm>();
            }
        }
        finally
        {
            IsLoadingLocations = false;

            if (!_disposed)
                await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Only Enter starts a lookup; every other key just edits the bound text.
    /// </summary>
    private async Task HandleKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Enter")
        {
            await LookupAsync();
        }
    }

    /// <summary>
    /// Makes sure the scanner script is loaded, asks it for a code, and treats a blank result as a
    /// cancelled scan that changes nothing. A scanned code replaces the search text, trimmed, and
    /// runs a normal lookup. LookupAsync clears Message on entry, so the success hint is set
    /// afterwards and only when a product was found. Failures while loading the script or scanning
    /// become an error message.
    /// </summary>
    private async Task ScanSearchBarcodeAsync()
    {
        Message = null;

        try
        {
            IsBusy = true;

            await EnsureProductBarcodeScannerAsync();

            var scanned = await JS.InvokeAsync<string?>("dorderexProductBarcodeScanner.scan");
            if (string.IsNullOrWhiteSpace(scanned))
                return;

            Search = scanned.Trim();

            await LookupAsync();

            if (EditModel is not null)
            {
                SetSuccess("Product found. You can take or choose a photo, then save it to this product.");
            }
        }
        catch (Exception ex)
        {
            SetError("Barcode scan failed: " + ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Returns at once when window.dorderexProductBarcodeScanner.scan already exists. Otherwise it
    /// injects a script tag and awaits a promise that tries an absolute path first and then a
    /// relative one, removing the previous tag before each try and adding a timestamp query so the
    /// browser fetches the file again. A path counts as loaded only if the global registers its
    /// scan function; when both paths fail the promise rejects and the interop call throws.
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
            "new Promise((resolve, reject) => {" +
            "const urls = ['/_content/Dorderex.UI/js/barcode.js', '_content/Dorderex.UI/js/barcode.js'];" +
            "let index = 0;" +
            "const tryNext = () => {" +
            "if (index >= urls.length) { reject(new Error('Could not load barcode scanner script from published static assets.')); return; }" +
            "const existing = document.querySelector('script[data-dorderex-product-barcode-scanner]');" +
            "if (existing) existing.remove();" +
            "const script = document.createElement('script');" +
            "script.src = urls[index++] + '?v=' + Date.now();" +
            "script.dataset.dorderexProductBarcodeScanner = 'true';" +
            "script.onload = () => window.dorderexProductBarcodeScanner && window.dorderexProductBarcodeScanner.scan ? resolve(true) : tryNext();" +
            "script.onerror = tryNext;" +
            "document.body.appendChild(script);" +
            "};" +
            "tryNext();" +
            "})");

        // Checked again after loading, so a script that loaded without registering the scanner is
        // reported with its own message rather than failing later inside the scan call.
        var ready = await JS.InvokeAsync<bool>(
            "eval",
            "!!(window.dorderexProductBarcodeScanner && window.dorderexProductBarcodeScanner.scan)");

        if (!ready)
            throw new InvalidOperationException("Barcode scanner script loaded, but the scanner was not registered.");
    }

    /// <summary>
    /// Returns the page to its ready state: search text, result, searched flag, message and pending
    /// photo are all reset and focus goes back to the search box. Quick-add values are left as they
    /// are.
    /// </summary>
    private async Task ClearSearch()
    {
        Search = "";
        EditModel = null;
        HasSearched = false;
        Message = null;
        ResetPendingImageState();

        await SearchInput.FocusAsync();
    }

    /// <summary>
    /// Finds at most one product in the workspace, trying in order an exact barcode or lookup-code
    /// match, then a lookup-code match that ignores case, spaces and dashes, then a name containing
    /// the term. A hit is copied into EditModel; a miss with three or more characters prefills
    /// Quick Add instead. The previous result and message are cleared first, so a failed or empty
    /// lookup never leaves the old product on screen.
    /// </summary>
    private async Task LookupAsync()
    {
        if (IsLookupBusy)
            return;

        Message = null;
        EditModel = null;

        // A blank or whitespace-only term clears the searched flag and shows the ready prompt
        // without querying.
        var term = (Search ?? "").Trim();

        if (WorkspaceId == Guid.Empty)
        {
            SetError("Workspace could not be resolved.");
            return;
        }

        if (string.IsNullOrWhiteSpace(term))
        {
            HasSearched = false;
            return;
        }

        HasSearched = true;

        try
        {
            IsLookupBusy = true;
            IsBusy = true;

            await using var db = await DbFactory.CreateDbContextAsync();

            // The compacted term keeps only letters and digits, upper-cased, so "ab 12-c" becomes
            // "AB12C"; input made only of punctuation compacts to empty and skips the second
            // query.
            var compactTerm = CompactLookupCode(term);

            var productByBarcodeOrLookup = await db.Products.AsNoTracking()
                .Where(p => p.WorkspaceId == WorkspaceId)
                .Where(p => p.Barcode == term || p.LookupCode == term)
                .FirstOrDefaultAsync();

            // Runs only when the exact match failed. The database side removes dashes and spaces
            // from the stored code and upper-cases it, so a stored "AB-12 C" also compares as
            // "AB12C" and matches the term from the example above.
            var productByCompactLookup = productByBarcodeOrLookup is not null || string.IsNullOrWhiteSpace(compactTerm)
                ? null
                : await db.Products.AsNoTracking()
                    .Where(p => p.WorkspaceId == WorkspaceId)
                    .Where(p => p.LookupCode != null)
                    .Where(p =>
                        p.LookupCode!
                            .Replace("-", "")
                            .Replace(" ", "")
                            .ToUpper() == compactTerm)
                    .FirstOrDefaultAsync();

            var product = productByBarcodeOrLookup ?? productByCompactLookup;

            // Name search needs at least three characters and matches the term anywhere in the
            // name through LIKE; when several names match, the alphabetically first wins. With
            // "Vas", both "Blue Vase" and "Vase Set" match and "Blue Vase" is returned.
            if (product is null && term.Length >= 3)
            {
                product = await db.Products.AsNoTracking()
                .Where(p => p.WorkspaceId == WorkspaceId)
                .Where(p => EF.Functions.Like(p.Name, $"%{term}%"))
                .OrderBy(p => p.Name)
                .FirstOrDefaultAsync();
            }

            if (product is null)
            {
                // A term shorter than three characters never reaches the name search, so a miss
                // gets a hint to type more instead of prefilling Quick Add.
                if (term.Length < 3)
                {
                    SetError("Type at least 3 characters to search by product name, or enter the full barcode or lookup code.");
                    return;
                }

                await PrefillQuickAddFromSearchAsync("No product found. Quick Add is ready.");
                return;
            }

            // Outside owner-store mode the form shows the product's own location or, when it has
            // none but has a vendor, that vendor's current default location. Only the form is
            // prefilled; the stored row keeps its null location until the user saves.
            var resolvedLocationId = IsOwnerStoreMode
                ? null
                : product.LocationId ?? (product.VendorId.HasValue
                    ? await GetDefaultVendorLocationIdAsync(db, product.VendorId.Value)
                    : null);

            EditModel = new ProductEditVm
            {
                Id = product.Id,
                Name = product.Name,
                Barcode = product.Barcode,
                LookupCode = product.LookupCode,
                VendorId = product.VendorId,
                Category = product.Category,
                Subcategory = product.Subcategory,
                Price = product.Price,
                OnHand = product.OnHand,
                Taxable = product.Taxable,
                IsActive = product.IsActive,
                ImageUrl = product.ImageUrl,
                LocationId = resolvedLocationId
            };

            // A new result drops any photo pending for the previous one and asks
            // OnAfterRenderAsync to select the price input after the next render.
            ResetPendingImageState();
            _focusPriceAfterRender = true;
        }
        catch (Exception ex)
        {
            // GetBaseException gives the innermost exception, so a database error is shown with
            // its own message rather than a wrapper's.
            SetError("Lookup failed. " + ex.GetBaseException().Message);
        }
        finally
        {
            IsLookupBusy = false;
            IsBusy = false;
        }
    }

    /// <summary>
    /// Copies the search term into the quick-add form: a term made only of digits is taken as a
    /// barcode, anything else as the name, so "012345" fills NewBarcode while "0123 45" and "Blue
    /// Vase" fill NewName. Only that one field is written and the other quick-add values stay. It
    /// then shows a warning-toned message and scrolls to the panel, focusing price when a name was
    /// filled and the name box otherwise.
    /// </summary>
    private async Task PrefillQuickAddFromSearchAsync(string? message = null)
    {
        var term = (Search ?? "").Trim();
        var namePrefilled = false;

        if (!string.IsNullOrWhiteSpace(term) && term.All(char.IsDigit))
        {
            NewBarcode = term;
        }
        else if (!string.IsNullOrWhiteSpace(term))
        {
            NewName = term;
            namePrefilled = true;
        }

        SetNotFound(message ?? (string.IsNullOrWhiteSpace(term)
            ? "Quick Add is ready."
            : "No matching product found. Quick Add is ready."));

        await ScrollToQuickAddAsync(focusPrice: namePrefilled);
    }

    /// <summary>
    /// Requests a render and waits 40 milliseconds so the updated markup is in place before the
    /// script looks up lookupQuickAddPanel and scrolls it into view; the optional chaining in that
    /// script does nothing when the element is absent. Errors from the focus calls are ignored,
    /// while errors from the scroll call are not caught here.
    /// </summary>
    private async Task ScrollToQuickAddAsync(bool focusPrice)
    {
        await InvokeAsync(StateHasChanged);
        await Task.Delay(40);

        await JS.InvokeVoidAsync("eval",
            "document.getElementById('lookupQuickAddPanel')?.scrollIntoView({ behavior: 'smooth', block: 'start' });");

        try
        {
            if (focusPrice)
            {
                await QuickAddPriceInput.FocusAsync();
            }
            else
            {
                await QuickAddNameInput.FocusAsync();
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Validates the form, loads the product again as a tracked entity scoped to the workspace, and
    /// copies the edited fields onto it so that one SaveChangesAsync writes them all. Blank barcode
    /// and lookup code become null and other values are trimmed; either is refused when another
    /// product in the workspace already uses it. On success the result closes and focus returns to
    /// search; on any failure EditModel and the pending photo stay so the user can retry.
    /// </summary>
    private async Task SaveExistingProductAsync()
    {
        if (EditModel is null)
            return;

        if (WorkspaceId == Guid.Empty)
        {
            SetError("Workspace could not be resolved.");
            return;
        }

        var name = (EditModel.Name ?? "").Trim();

        if (string.IsNullOrWhiteSpace(name))
        {
            SetError("Product name is required.");
            return;
        }

        // Zero is accepted; only a negative price is refused.
        if (EditModel.Price < 0)
        {
            SetError("Price cannot be negative.");
            return;
        }

        try
        {
            IsBusy = true;

            await using var db = await DbFactory.CreateDbContextAsync();

            // Loaded without AsNoTracking, so the assignments below are change-tracked; the
            // workspace condition means an id outside the current workspace is reported as not
            // found.
            var product = await db.Products
                .FirstOrDefaultAsync(p =>
                    p.WorkspaceId == WorkspaceId &&
                    p.Id == EditModel.Id);

            if (product is null)
            {
                SetError("Product was not found.");
                return;
            }

            var barcode = string.IsNullOrWhiteSpace(EditModel.Barcode)
                ? null
                : EditModel.Barcode.Trim();

            var lookupCode = string.IsNullOrWhiteSpace(EditModel.LookupCode)
                ? null
                : EditModel.LookupCode.Trim();

            // The duplicate checks exclude the product itself, so saving with its own unchanged
            // barcode or lookup code passes; both compare the trimmed value exactly.
            if (!string.IsNullOrWhiteSpace(barcode))
            {
                var duplicateBarcode = await db.Products.AnyAsync(p =>
                    p.WorkspaceId == WorkspaceId &&
                    p.Id != product.Id &&
                    p.Barcode == barcode);

                if (duplicateBarcode)
                {
                    SetError("Another product already uses that barcode.");
                    return;
                }
            }

            if (!string.IsNullOrWhiteSpace(lookupCode))
            {
                var duplicateLookup = await db.Products.AnyAsync(p =>
                    p.WorkspaceId == WorkspaceId &&
                    p.Id != product.Id &&
                    p.LookupCode == lookupCode);

                if (duplicateLookup)
                {
                    SetError("Another product already uses that lookup code.");
                    return;
                }
            }

            product.Name = name;
            product.Barcode = barcode;
            product.LookupCode = lookupCode;
            product.Category = EditModel.Category;
            product.Subcategory = EditModel.Subcategory;

            if (IsOwnerStoreMode)
            {
                product.LocationId = null;
                product.VendorId = null;
            }
            else
            {
                product.LocationId = EditModel.LocationId;
                // The vendor follows the chosen location's current assignment when one exists;
                // otherwise the form's vendor, or failing that the stored one, is kept.
                product.VendorId = await ResolveVendorIdForLocationAsync(
                    db,
                    EditModel.LocationId,
                    EditModel.VendorId ?? product.VendorId);
            }

            product.Price = EditModel.Price;
            product.OnHand = EditModel.OnHand;
            product.Taxable = EditModel.Taxable;
            product.IsActive = EditModel.IsActive;
            product.UpdatedUtc = DateTime.UtcNow;

            // A pending photo needs a barcode because the barcode becomes its file name. The
            // return below happens before SaveChangesAsync, so none of the field edits are stored
            // either.
            var savedPhoto = _pendingImageFile is not null;
            if (_pendingImageFile is not null)
            {
                if (string.IsNullOrWhiteSpace(barcode))
                {
                    SetError("Add a barcode before saving a product photo.");
                    return;
                }

                // The file is written to disk first and its URL set on the same tracked entity, so
                // the following SaveChangesAsync stores the image fields together with the form
                // fields; the thumbnail URL is cleared.
                var imageUrl = await SavePendingProductImageAsync(product.Id, barcode, _pendingImageFile);
                product.ImageUrl = imageUrl;
                product.ImageThumbUrl = null;
                product.ImageUpdatedUtc = DateTime.UtcNow;
                EditModel.ImageUrl = imageUrl;
            }

            await db.SaveChangesAsync();
            ResetPendingImageState();

            Search = "";
            EditModel = null;
            HasSearched = false;

            SetSuccess(savedPhoto ? "Product and photo updated." : "Product updated.");

            // The focus is queued through InvokeAsync after a 40 millisecond wait so the
            // re-rendered search box is in place when it is focused.
            await InvokeAsync(async () =>
            {
                await Task.Delay(40);
                await SearchInput.FocusAsync();
            });
        }
        catch (Exception ex)
        {
            SetError("Unable to save. " + ex.GetBaseException().Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Enter in the price field saves, then clears the result and refocuses search. A failed save
    /// keeps the form (EditModel) and its pending photo, so the user can correct and retry.
    /// </summary>
    private async Task HandlePriceKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Enter")
        {
            await SaveExistingProductAsync();

            if (EditModel is not null)
                return;

            Search = "";
            EditModel = null;
            HasSearched = false;

            await SearchInput.FocusAsync();
        }
    }

    /// <summary>
    /// Creates a product from the quick-add form, then opens it through a normal lookup. A blank
    /// barcode is replaced by a generated unique one, a barcode or lookup code already used in the
    /// workspace is refused, and so is any addition once the count of active products reaches the
    /// plan's limit. New products start active and shown online, with both timestamps read from the
    /// UTC clock.
    /// </summary>
    private async Task QuickAddProductAsync()
    {
        if (WorkspaceId == Guid.Empty)
        {
            SetError("Workspace could not be resolved.");
            return;
        }

        var name = (NewName ?? "").Trim();
        var barcode = string.IsNullOrWhiteSpace(NewBarcode) ? null : NewBarcode.Trim();
        var lookupCode = string.IsNullOrWhiteSpace(NewLookupCode) ? null : NewLookupCode.Trim();

        if (string.IsNullOrWhiteSpace(name))
        {
            SetError("Product name is required.");
            return;
        }

        if (NewPrice < 0)
        {
            SetError("Price cannot be negative.");
            return;
        }

        try
        {
            IsBusy = true;

            await using var db = await DbFactory.CreateDbContextAsync();

            if (string.IsNullOrWhiteSpace(barcode))
            {
                barcode = await GenerateUniqueInternalBarcodeAsync(db);
            }

            // This check covers both a typed barcode and a generated one.
            if (!string.IsNullOrWhiteSpace(barcode))
            {
                var barcodeExists = await db.Products.AnyAsync(p =>
                    p.WorkspaceId == WorkspaceId &&
                    p.Barcode == barcode);

                if (barcodeExists)
                {
                    SetError("A product with that barcode already exists.");
                    return;
                }
            }

            if (!string.IsNullOrWhiteSpace(lookupCode))
            {
                var lookupExists = await db.Products.AnyAsync(p =>
                    p.WorkspaceId == WorkspaceId &&
                    p.LookupCode == lookupCode);

                if (lookupExists)
                {
                    SetError("A product with that lookup code already exists.");
                    return;
                }
            }

            // Only active products count toward the plan: with a limit of 100 and 99 active
            // products the addition goes through, while with 100 active ones it is refused.
            // Inactive products never count.
            var entitlements = await BillingGate.GetEntitlementsAsync(WorkspaceId);
            var productLimit = entitlements.CloudPlan.MaxProducts;

            var productCount = await db.Products.AsNoTracking()
                .CountAsync(p => p.WorkspaceId == WorkspaceId && p.IsActive);

            if (productCount >= productLimit)
            {
                SetError($"Your current plan allows up to {productLimit:N0} products. Upgrade to add more products.");
                return;
            }

            // Location and vendor follow the same owner-store rule as editing; here the vendor
            // comes only from the chosen location's current assignment, with no fallback vendor.
            var p = new Product
            {
                WorkspaceId = WorkspaceId,
                Name = name,
                Barcode = barcode,
                LookupCode = lookupCode,

                LocationId = IsOwnerStoreMode
                    ? null
                    : NewLocationId,

                VendorId = IsOwnerStoreMode
                    ? null
                    : await ResolveVendorIdForLocationAsync(db, NewLocationId, null),

                Category = NewCategory,

                Price = NewPrice,
                OnHand = NewOnHand,

                Taxable = NewTaxable,
                IsActive = true,
                ShowOnline = true,

                CreatedUtc = DateTime.UtcNow,
                UpdatedUtc = DateTime.UtcNow
            };

            db.Products.Add(p);

            await db.SaveChangesAsync();

            // The search box gets the stored barcode when there is one, else the name, so the
            // lookup below can find the new product by exact barcode.
            Search = !string.IsNullOrWhiteSpace(barcode) ? barcode : name;

            // Clearing happens before the lookup, so a lookup that misses can still prefill the
            // form from the search text afterwards.
            ResetQuickAdd();

            // The lookup clears Message on entry, so the message is set after it returns. The
            // barcode in the message is the one stored, which may have been generated.
            await LookupAsync();
            SetSuccess("Product added. Barcode: " + barcode);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Asks InternalBarcodeGenerator for the workspace's next seed and formats it together with the
    /// workspace id; uniqueness is left to the caller.
    /// </summary>
    private async Task<string> GenerateInternalBarcodeAsync(AppDbContext db)
    {
        var seed = await InternalBarcodeGenerator.GetNextSeedAsync(db, WorkspaceId);
        return InternalBarcodeGenerator.Format(WorkspaceId, seed);
    }

    /// <summary>
    /// Tries up to maxAttempts candidates, five by default, and returns the first one that no
    /// product in the workspace uses. It throws InvalidOperationException when every candidate
    /// collides; with maxAttempts of 0 it throws without trying.
    /// </summary>
    private async Task<string> GenerateUniqueInternalBarcodeAsync(AppDbContext db, int maxAttempts = 5)
    {
        for (var i = 0; i < maxAttempts; i++)
        {
            var candidate = await GenerateInternalBarcodeAsync(db);

            var exists = await db.Products
                .AsNoTracking()
                .AnyAsync(p =>
                    p.WorkspaceId == WorkspaceId &&
                    p.Barcode == candidate);

            if (!exists)
                return candidate;
        }

        throw new InvalidOperationException("Unable to generate a unique internal barcode.");
    }

    /// <summary>
    /// Clears the old photo error and clicks the hidden InputFile through script to open the
    /// browser's file chooser; the selection then arrives in
    /// HandlePendingProductImageSelectedAsync.
    /// </summary>
    private async Task OpenLookupGalleryPicker()
    {
        _pendingImageError = null;
        await JS.InvokeVoidAsync("eval", "document.getElementById('lookupProductGalleryInput')?.click()");
    }

    /// <summary>
    /// Hands the hidden file input's id to the dorderexProductPhotoCapture.startToInput script
    /// function. A busy page ignores the call, a script failure becomes a photo-panel error, and a
    /// render is requested in every case.
    /// </summary>
    private async Task OpenLookupCameraAsync()
    {
        if (IsBusy)
            return;

        _pendingImageError = null;
        LookupCameraError = null;

        try
        {
            try
            {
                await JS.InvokeVoidAsync("dorderexProductPhotoCapture.startToInput", "lookupProductGalleryInput");
            }
            catch (Exception ex)
            {
                _pendingImageError = "Photo could not be captured: " + ex.Message;
            }
        }
        finally
        {
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Callable from script with the photo as a JSON string. Names are matched case-insensitively,
    /// so camelCase JSON fills FileInputFileInfo. Missing image data becomes an error; malformed
    /// JSON or Base64 also clears any pending photo. The render goes through InvokeAsync because
    /// the call comes from script rather than from a component event.
    /// </summary>
    [JSInvokable]
    public async Task OnLookupPhotoCapturedJson(string json)
    {
        _pendingImageError = null;
        LookupCameraError = null;

        try
        {
            var file = JsonSerializer.Deserialize<FileInputFileInfo>(json, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });

            if (file is null || string.IsNullOrWhiteSpace(file.Base64))
            {
                _pendingImageError = "Photo was captured, but no image data was received.";
                return;
            }

            await LoadPendingImageFromJsFileAsync(file);
        }
        catch (Exception ex)
        {
            _pendingImageFile = null;
            _pendingImagePreviewUrl = null;
            _pendingImageError = "Photo could not be captured: " + ex.Message;
        }
        finally
        {
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Same as the JSON callback with the fields passed as separate arguments; it also holds IsBusy
    /// for its whole run, so the page's buttons stay disabled while the photo is decoded.
    /// </summary>
    [JSInvokable]
    public async Task OnLookupPhotoCaptured(string name, string contentType, long size, string base64)
    {
        IsBusy = true;
        _pendingImageError = null;
        LookupCameraError = null;

        try
        {
            var file = new FileInputFileInfo
            {
                Name = name,
                ContentType = contentType,
                Size = size,
                Base64 = base64
            };

            await LoadPendingImageFromJsFileAsync(file);
        }
        catch (Exception ex)
        {
            _pendingImageFile = null;
            _pendingImagePreviewUrl = null;
            _pendingImageError = "Photo could not be captured: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Lets script release the busy state when a capture is abandoned, then re-renders so the
    /// buttons are enabled again.
    /// </summary>
    [JSInvokable]
    public async Task OnLookupPhotoCanceled()
    {
        IsBusy = false;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Grabs a frame from the lookupPhotoVideo element through dorderexLookupPhoto.capture, which
    /// returns a JPEG at most 640 pixels on its longer side, and loads it as the pending photo. The
    /// dialog closes only when loading reported no error. A thrown error is shown inside the
    /// dialog, while validation errors from loading appear in the photo panel.
    /// </summary>
    private async Task CaptureLookupPhotoAsync()
    {
        if (IsBusy)
            return;

        IsBusy = true;
        _pendingImageError = null;
        LookupCameraError = null;

        try
        {
            var file = await JS.InvokeAsync<FileInputFileInfo>("dorderexLookupPhoto.capture", "lookupPhotoVideo");
            await LoadPendingImageFromJsFileAsync(file);

            if (string.IsNullOrWhiteSpace(_pendingImageError))
                await CloseLookupCameraAsync();
        }
        catch (Exception ex)
        {
            LookupCameraError = "Photo could not be captured: " + ex.Message;
        }
        finally
        {
            IsBusy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Hides the dialog and clears its error before stopping the camera, and ignores script errors
    /// so the dialog closes even when stopping the stream fails.
    /// </summary>
    private async Task CloseLookupCameraAsync()
    {
        ShowLookupCamera = false;
        LookupCameraError = null;
        try { await JS.InvokeVoidAsync("dorderexLookupPhoto.stop"); } catch { }
        await InvokeAsync(StateHasChanged);
    }
    /// <summary>
    /// Shows the spinner, then validates and prepares the chosen file. A file passes when its
    /// extension is in the list or, failing that, when its content type starts with image/:
    /// "notes.txt" typed text/plain is refused, while "IMG_1.heic" typed image/heic goes on to
    /// preparation. Any exception clears the pending photo and becomes an error, and the spinner is
    /// always removed.
    /// </summary>
    private async Task HandlePendingProductImageSelectedAsync(InputFileChangeEventArgs e)
    {
        _pendingImageError = null;
        _isPhotoLoading = true;
        await InvokeAsync(StateHasChanged);

        var file = e.File;
        // The change event can carry no file; the spinner is removed and the current pending photo
        // is left alone.
        if (file is null)
        {
            _isPhotoLoading = false;
            await InvokeAsync(StateHasChanged);
            return;
        }

        try
        {
            // A name without an extension gives an empty string, which fails the list check and
            // leaves the decision to the content type.
            var extension = Path.GetExtension(file.Name)?.ToLowerInvariant();
            var contentTypeOk = file.ContentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase);

            if (string.IsNullOrWhiteSpace(extension) || !AllowedImageExtensions.Contains(extension))
            {
                if (!contentTypeOk)
                {
                    _pendingImageError = "Only JPG, JPEG, PNG, and WEBP images are allowed.";
                    return;
                }
            }

            await LoadPendingImageFromBrowserFileAsync(file);
        }
        catch (Exception ex)
        {
            _pendingImageFile = null;
            _pendingImagePreviewUrl = null;
            _pendingImageError = "Unable to preview image: " + ex.Message;
        }
        finally
        {
            _isPhotoLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Turns a FileInputFileInfo into the pending photo. Unlike the file-input path, the extension
    /// alone decides, and the size check uses the reported Size rather than the decoded length. An
    /// empty content type defaults to image/jpeg. The Base64 text becomes the preview data URL as
    /// is and, once decoded, the bytes of an InMemoryBrowserFile; invalid Base64 throws
    /// FormatException to the caller.
    /// </summary>
    private async Task LoadPendingImageFromJsFileAsync(FileInputFileInfo file)
    {
        _pendingImageError = null;
        _pendingImageFile = null;
        _pendingImagePreviewUrl = null;

        var extension = Path.GetExtension(file.Name)?.ToLowerInvariant();
        if (string.IsNullOrWhiteSpace(extension) || !AllowedImageExtensions.Contains(extension))
        {
            _pendingImageError = "Only JPG, JPEG, PNG, and WEBP images are allowed.";
            return;
        }

        // A reported size of 2,097,152 bytes passes; 2,097,153 bytes is refused.
        if (file.Size > MaxImageBytes)
        {
            _pendingImageError = "Image must be 2 MB or smaller.";
            return;
        }

        var contentType = string.IsNullOrWhiteSpace(file.ContentType)
            ? ProductImageContentType
            : file.ContentType;

        var bytes = Convert.FromBase64String(file.Base64);
        _pendingImagePreviewUrl = $"data:{contentType};base64,{file.Base64}";
        _pendingImageFile = new InMemoryBrowserFile(file.Name, contentType, file.Size, bytes);
    }

    /// <summary>
    /// Clears the pending state, then has BrowserImageUpload.PrepareAsync read the file with the 2
    /// MiB limit, bounds of 1600 by 1600 pixels and "product-photo" as the fallback name; its
    /// preview data URL and file become the pending photo. Exceptions propagate to
    /// HandlePendingProductImageSelectedAsync.
    /// </summary>
    private async Task LoadPendingImageFromBrowserFileAsync(IBrowserFile file)
    {
        _pendingImageFile = null;
        _pendingImagePreviewUrl = null;
        _pendingImageError = null;

        var prepared = await BrowserImageUpload.PrepareAsync(
            file,
            maxBytes: MaxImageBytes,
            maxWidth: 1600,
            maxHeight: 1600,
            fallbackName: "product-photo");

        _pendingImagePreviewUrl = prepared.PreviewDataUrl;
        _pendingImageFile = prepared.File;
    }

    /// <summary>
    /// Stores only the pending photo on the current product: image URL, cleared thumbnail and both
    /// update times. Other edits in the form are not written, and the file name comes from the
    /// barcode currently typed in the form, trimmed, which may differ from the stored one. On
    /// success the result closes and focus returns to search, as after a full save.
    /// </summary>
    private async Task SaveProductPhotoAsync()
    {
        if (EditModel is null || _pendingImageFile is null)
        {
            SetError("Take or choose a photo before saving.");
            return;
        }

        if (WorkspaceId == Guid.Empty)
        {
            SetError("Workspace could not be resolved.");
            return;
        }

        var barcode = (EditModel.Barcode ?? "").Trim();
        if (string.IsNullOrWhiteSpace(barcode))
        {
            SetError("Add a barcode before saving a product photo.");
            return;
        }

        try
        {
            IsBusy = true;

            await using var db = await DbFactory.CreateDbContextAsync();
            var product = await db.Products
                .FirstOrDefaultAsync(p => p.WorkspaceId == WorkspaceId && p.Id == EditModel.Id);

            if (product is null)
            {
                SetError("Product was not found.");
                return;
            }

            var imageUrl = await SavePendingProductImageAsync(product.Id, barcode, _pendingImageFile);
            product.ImageUrl = imageUrl;
            product.ImageThumbUrl = null;
            product.ImageUpdatedUtc = DateTime.UtcNow;
            product.UpdatedUtc = DateTime.UtcNow;

            await db.SaveChangesAsync();

            EditModel.ImageUrl = imageUrl;
            ResetPendingImageState();
            Search = "";
            EditModel = null;
            HasSearched = false;
            SetSuccess("Product photo saved.");

            await InvokeAsync(async () =>
            {
                await Task.Delay(40);
                await SearchInput.FocusAsync();
            });
        }
        catch (Exception ex)
        {
            SetError("Unable to save photo. " + ex.GetBaseException().Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Drops the pending photo, its preview and its error together; the stored image URL is
    /// untouched.
    /// </summary>
    private void ClearPendingImage()
    {
        _pendingImageFile = null;
        _pendingImagePreviewUrl = null;
        _pendingImageError = null;
    }

    /// <summary>
    /// Does exactly what ClearPendingImage does; it is the call used wherever the result changes or
    /// a save completes.
    /// </summary>
    private void ResetPendingImageState()
    {
        ClearPendingImage();
    }


    /// <summary>
    /// Writes the photo under the web root at uploads/products/{workspace}/{product}/, falling back
    /// to wwwroot under the app base directory when WebRootPath is empty, and returns the matching
    /// site-relative URL. The extension is checked again from the file name. Example: product 42
    /// with barcode "ABC 123" and file "x.PNG" is written as ABC-123.png and returned as
    /// /uploads/products/{workspace id}/42/ABC-123.png.
    /// </summary>
    private async Task<string> SavePendingProductImageAsync(int productId, string barcode, IBrowserFile file)
    {
        var extension = Path.GetExtension(file.Name)?.ToLowerInvariant();
        if (string.IsNullOrWhiteSpace(extension) || !AllowedImageExtensions.Contains(extension))
            throw new InvalidOperationException("Only JPG, JPEG, PNG, and WEBP images are allowed.");

        var webRoot = Env.WebRootPath;
        if (string.IsNullOrWhiteSpace(webRoot))
            webRoot = Path.Combine(AppContext.BaseDirectory, "wwwroot");

        Directory.CreateDirectory(webRoot);

        var relativeDirectory = Path.Combine("uploads", "products", WorkspaceId.ToString(), productId.ToString());
        var uploadDirectory = Path.Combine(webRoot, relativeDirectory);
        Directory.CreateDirectory(uploadDirectory);

        // One product has one stored product image. Clear any existing files so
        // scanner-driven lookup does not show stale photos if a new one is saved.
        foreach (var existingFile in Directory.GetFiles(uploadDirectory))
            File.Delete(existingFile);

        // The stem comes from the sanitized barcode, so two saves for the same barcode and
        // extension produce the same file name.
        var fileName = SanitizeFileNameBase(barcode) + extension;
        var filePath = Path.Combine(uploadDirectory, fileName);

        // Read with the 2 MiB limit, so an InMemoryBrowserFile reporting a larger size throws
        // before any bytes are copied; FileMode.Create creates the file or truncates an existing
        // one.
        await using var readStream = file.OpenReadStream(MaxImageBytes);
        await using var writeStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
        await readStream.CopyToAsync(writeStream);

        return $"/uploads/products/{WorkspaceId}/{productId}/{fileName}";
    }

    private void ResetQuickAdd()
    {
        NewName = "";
        NewPrice = 0;
        NewOnHand = 1;
        NewBarcode = null;
        NewLookupCode = null;
        NewLocationId = null;
        NewCategory = null;
        NewTaxable = true;
    }

    /// <summary>
    /// Returns the vendor assigned to a location today, or currentVendorId when no location is
    /// given or no assignment is active. An assignment is active when it started on or before
    /// midnight of today's UTC date and has no end or ends at or after it. Among several, a primary
    /// assignment wins, then the latest start, so a primary one beats a non-primary one that
    /// started later.
    /// </summary>
    private async Task<int?> ResolveVendorIdForLocationAsync(AppDbContext db, int? locationId, int? currentVendorId)
    {
        if (locationId is null)
            return currentVendorId;

        var todayUtc = DateTime.UtcNow.Date;

        var assignedVendorId = await db.VendorLocationAssignments.AsNoTracking()
            .Where(x =>
                x.WorkspaceId == WorkspaceId &&
                x.LocationId == locationId.Value &&
                x.StartUtc <= todayUtc &&
                (x.EndUtc == null || x.EndUtc.Value >= todayUtc))
            .OrderByDescending(x => x.IsPrimary)
            .ThenByDescending(x => x.StartUtc)
            .Select(x => (int?)x.VendorId)
            .FirstOrDefaultAsync();

        return assignedVendorId ?? currentVendorId;
    }

    /// <summary>
    /// Reads the workspace's public site mode and turns on owner-store mode only for "OwnerStore"
    /// in any letter case. A missing settings row yields null, which does not match, and a query
    /// error also falls back to false, so location pickers are shown by default.
    /// </summary>
    private async Task LoadPublicSiteModeAsync()
    {
        if (WorkspaceId == Guid.Empty)
            return;

        try
        {
            await using var db = await DbFactory.CreateDbContextAsync();

            var mode = await db.WorkspacePublicSettings.AsNoTracking()
                .Where(x => x.WorkspaceId == WorkspaceId)
                .Select(x => x.PublicSiteMode)
                .FirstOrDefaultAsync();

            IsOwnerStoreMode = string.Equals(mode, "OwnerStore", StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            IsOwnerStoreMode = false;
        }
    }

    /// <summary>
    /// Uses the same active-assignment rule and ordering as ResolveVendorIdForLocationAsync from
    /// the vendor's side, returning that assignment's location or null when the vendor has none
    /// today.
    /// </summary>
    private async Task<int?> GetDefaultVendorLocationIdAsync(AppDbContext db, int vendorId)
    {
        var todayUtc = DateTime.UtcNow.Date;

        return await db.VendorLocationAssignments.AsNoTracking()
            .Where(x =>
                x.WorkspaceId == WorkspaceId &&
                x.VendorId == vendorId &&
                x.StartUtc <= todayUtc &&
                (x.EndUtc == null || x.EndUtc.Value >= todayUtc))
            .OrderByDescending(x => x.IsPrimary)
            .ThenByDescending(x => x.StartUtc)
            .Select(x => (int?)x.LocationId)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Prefixes the trimmed type when present: type " Booth " with code "A12" shows as "Booth A12",
    /// while a blank type shows just "A12".
    /// </summary>
    private static string FormatLocationOption(LocationOptionVm location)
    {
        if (!string.IsNullOrWhiteSpace(location.Type))
            return $"{location.Type.Trim()} {location.LocationCode}";

        return location.LocationCode;
    }

    /// <summary>
    /// The three setters pair a message with its tone; each replaces whatever message was shown
    /// before.
    /// </summary>
    private void SetSuccess(string message)
    {
        Message = message;
        MessageTone = "success";
    }

    private void SetNotFound(string message)
    {
        Message = message;
        MessageTone = "warning";
    }

    private void SetError(string message)
    {
        Message = message;
        MessageTone = "error";
    }

    /// <summary>
    /// Form copy of the product fields this page edits. VendorId has no input; it is carried over
    /// from the lookup so a save can fall back to it when the chosen location has no current
    /// vendor.
    /// </summary>
    private sealed class ProductEditVm
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public string? Barcode { get; set; }
        public string? LookupCode { get; set; }
        public int? VendorId { get; set; }
        public string? Category { get; set; }
        public string? Subcategory { get; set; }
        public decimal Price { get; set; }
        public int OnHand { get; set; }
        public bool Taxable { get; set; }
        public bool IsActive { get; set; }
        public string? ImageUrl { get; set; }
        public int? LocationId { get; set; }
    }

    /// <summary>
    /// One entry of the location pickers: the id is the option value, and type and code form the
    /// label through FormatLocationOption.
    /// </summary>
    private sealed class LocationOptionVm
    {
        public int Id { get; set; }
        public string? Type { get; set; }
        public string LocationCode { get; set; } = "";
    }

    /// <summary>
    /// Normalizes a lookup code for comparison: trims, keeps only letters and digits and
    /// upper-cases them with invariant rules. " ab-12.c " becomes "AB12C"; null, empty or
    /// whitespace gives an empty string.
    /// </summary>
    private static string CompactLookupCode(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return string.Empty;

        var sb = new System.Text.StringBuilder(value.Length);

        foreach (var ch in value.Trim())
        {
            if (char.IsLetterOrDigit(ch))
                sb.Append(char.ToUpperInvariant(ch));
        }

        return sb.ToString();
    }


    /// <summary>
    /// Builds a file-name stem from a barcode: characters invalid in file names, and anything other
    /// than letters, digits, '-', '.' and '_', become '-', then leading and trailing '-' and '.'
    /// are trimmed and the result is cut to 100 characters. "ABC/12 3" becomes "ABC-12-3"; a value
    /// that reduces to nothing becomes "product".
    /// </summary>
    private static string SanitizeFileNameBase(string? value)
    {
        var invalid = Path.GetInvalidFileNameChars();
        var builder = new System.Text.StringBuilder();

        foreach (var ch in (value ?? "").Trim())
        {
            if (invalid.Contains(ch))
                builder.Append('-');
            else
                builder.Append(char.IsLetterOrDigit(ch) || ch == '-' || ch == '.' || ch == '_' ? ch : '-');
        }

        var safe = builder.ToString().Trim('-', '.');
        return string.IsNullOrWhiteSpace(safe) ? "product" : safe[..Math.Min(safe.Length, 100)];
    }

    /// <summary>
    /// Marks the page disposed for the unawaited location load and disposes the .NET object
    /// reference when one exists.
    /// </summary>
    public void Dispose()
    {
        _disposed = true;
        _lookupPhotoRef?.Dispose();
    }

    /// <summary>
    /// Page-scoped CSS emitted into the markup. The lk-message success, warning and error rules
    /// match the tones set by the message setters, the media rule collapses the grids to one column
    /// on narrow screens, and the owner-public-shell and public-login-shell rules switch titles,
    /// labels, messages and the clear button to dark text for light backgrounds.
    /// </summary>
    private const string PageStyles = """
<style>
    .db-shell {
        width: 100%;
        max-width: 1475px;
        margin: 0 auto;
    }

    .lk-page {
        display: grid;
        gap: 14px;
    }

    .lk-hero {
        display: flex;
        justify-content: space-between;
        align-items: flex-start;
        gap: 14px;
        flex-wrap: wrap;
    }

    .lk-back-link {
        display: inline-flex;
        align-items: center;
        gap: .4rem;
        text-decoration: none;
        color: rgba(234,242,255,.60);
        font-size: .88rem;
        font-weight: 800;
        margin-bottom: 8px;
    }

        .lk-back-link:hover {
            color: #fff;
        }

    .lk-page-title {
        margin: 0 0 5px;
        color: #fff;
        font-weight: 950;
        letter-spacing: -.02em;
        font-size: clamp(1.8rem, 2.9vw, 2.35rem);
        line-height: 1.05;
    }

    .lk-page-sub {
        margin: 0;
        color: rgba(234,242,255,.72);
        font-weight: 760;
        line-height: 1.5;
        max-width: 78ch;
    }

    .lk-card {
        border-radius: 18px;
        border: 1px solid rgba(255,255,255,.10);
        background: rgba(255,255,255,.045);
        padding: 16px;
        box-shadow: 0 18px 38px rgba(2,6,23,.16);
    }

    .lk-card-title {
        color: #fff;
        font-weight: 950;
        font-size: 1.05rem;
        margin-bottom: 4px;
    }

    .lk-card-sub {
        color: rgba(234,242,255,.68);
        font-weight: 760;
        line-height: 1.45;
        margin-bottom: 12px;
    }

    .lk-search-row {
        display: grid;
        grid-template-columns: minmax(0, 1fr) auto auto auto;
        gap: 10px;
        align-items: center;
    }

    .lk-search-wrap {
        position: relative;
    }

    .lk-search-icon {
        position: absolute;
        left: 14px;
        top: 50%;
        transform: translateY(-50%);
        color: rgba(234,242,255,.58);
        pointer-events: none;
    }

    .lk-input-search {
        height: 50px;
        padding-left: 42px;
        padding-right: 48px;
        font-weight: 850;
    }

    .lk-clear-btn {
        position: absolute;
        right: 10px;
        top: 50%;
        transform: translateY(-50%);
        width: 30px;
        height: 30px;
        border-radius: 999px;
        border: 1px solid rgba(255,255,255,.14);
        background: rgba(255,255,255,.08);
        color: rgba(234,242,255,.78);
        display: inline-flex;
        align-items: center;
        justify-content: center;
    }

        .lk-clear-btn:hover {
            background: rgba(255,255,255,.13);
            color: #fff;
        }

    .lk-grid {
        display: grid;
        grid-template-columns: minmax(0, 1.2fr) minmax(360px, .8fr);
        gap: 14px;
        align-items: start;
    }

    .lk-form-grid {
        display: grid;
        grid-template-columns: repeat(2, minmax(0, 1fr));
        gap: 12px;
    }

        .lk-form-grid .full {
            grid-column: 1 / -1;
        }

    .lk-label {
        color: rgba(234,242,255,.72);
        font-weight: 900;
        font-size: .84rem;
        margin-bottom: 6px;
    }

    .lk-check-row {
        min-height: 42px;
        display: flex;
        align-items: center;
        gap: 10px;
        padding: 9px 12px;
        border: 1px solid rgba(148,163,184,.2);
        border-radius: 12px;
        background: rgba(15,23,42,.58);
        color: rgba(234,242,255,.9);
        font-weight: 900;
        cursor: pointer;
    }

        .lk-check-row input {
            cursor: pointer;
        }

    .lk-product-head {
        display: flex;
        justify-content: space-between;
        gap: 12px;
        flex-wrap: wrap;
        margin-bottom: 14px;
    }

    .lk-product-name {
        color: #fff;
        font-size: 1.45rem;
        font-weight: 950;
        line-height: 1.1;
    }

    .lk-price-big {
        color: #fff;
        font-size: 2rem;
        font-weight: 950;
        line-height: 1;
    }

    .lk-pill-row {
        display: flex;
        flex-wrap: wrap;
        gap: 8px;
        margin-top: 8px;
    }

    .lk-message {
        border-radius: 14px;
        padding: 11px 13px;
        font-weight: 850;
        line-height: 1.4;
    }

        .lk-message.success {
            border: 1px solid rgba(34,197,94,.28);
            background: rgba(34,197,94,.10);
            color: #dcfce7;
        }

        .lk-message.warning {
            border: 1px solid rgba(245,158,11,.36);
            background: rgba(245,158,11,.12);
            color: #fef3c7;
        }

        .lk-message.error {
            border: 1px solid rgba(239,68,68,.32);
            background: rgba(239,68,68,.10);
            color: #fee2e2;
        }

    .lk-empty {
        padding: 16px;
        border-radius: 16px;
        border: 1px dashed rgba(255,255,255,0.22);
        background: rgba(255,255,255,0.05);
        color: rgba(234,242,255,.68);
        font-weight: 750;
    }

    .lk-actions {
        display: flex;
        flex-wrap: wrap;
        justify-content: flex-end;
        gap: 10px;
        margin-top: 14px;
    }

    .lk-image-panel {
        display: grid;
        grid-template-columns: 140px minmax(0, 1fr);
        gap: 14px;
        align-items: center;
        margin-top: 14px;
        padding: 14px;
        border-radius: 16px;
        border: 1px solid rgba(255,255,255,.10);
        background: rgba(255,255,255,.04);
    }

    .lk-image-preview {
        width: 140px;
        height: 140px;
        border-radius: 14px;
        object-fit: contain;
        border: 1px solid rgba(255,255,255,.12);
        background: rgba(255,255,255,.05);
    }

    .lk-image-stage {
        position: relative;
        width: 140px;
        height: 140px;
    }

    .lk-photo-loading {
        position: absolute;
        inset: 0;
        border-radius: 14px;
        border: 1px solid rgba(125,211,252,.30);
        background: rgba(15,23,42,.72);
        display: flex;
        align-items: center;
        justify-content: center;
        backdrop-filter: blur(2px);
    }

    .lk-photo-spinner {
        width: 28px;
        height: 28px;
        border-radius: 999px;
        border: 3px solid rgba(255,255,255,.20);
        border-top-color: rgba(125,211,252,.95);
        animation: lk-photo-spin .8s linear infinite;
    }

    @keyframes lk-photo-spin {
        to {
            transform: rotate(360deg);
        }
    }

    .lk-image-empty {
        width: 140px;
        height: 140px;
        border-radius: 14px;
        border: 1px dashed rgba(255,255,255,.22);
        background: rgba(255,255,255,.05);
        color: rgba(234,242,255,.60);
        display: flex;
        flex-direction: column;
        align-items: center;
        justify-content: center;
        gap: 6px;
        font-weight: 850;
    }

        .lk-image-empty i {
            font-size: 1.55rem;
        }

    .lk-image-actions {
        display: flex;
        flex-wrap: wrap;
        gap: 10px;
        margin-top: 10px;
    }

    .lk-camera-backdrop {
        position: fixed;
        inset: 0;
        z-index: 1400;
        background: rgba(2,6,23,.82);
        backdrop-filter: blur(4px);
        display: flex;
        align-items: center;
        justify-content: center;
        padding: 18px;
    }

    .lk-camera-modal {
        width: min(620px, 100%);
        border-radius: 18px;
        border: 1px solid rgba(255,255,255,.14);
        background: #0f172a;
        padding: 14px;
        box-shadow: 0 28px 80px rgba(0,0,0,.42);
    }

    .lk-camera-video {
        width: 100%;
        aspect-ratio: 4 / 3;
        max-height: 68vh;
        border-radius: 14px;
        background: #020617;
        object-fit: contain;
        border: 1px solid rgba(255,255,255,.12);
    }

    .lk-camera-actions {
        display: flex;
        flex-wrap: wrap;
        justify-content: flex-end;
        gap: 10px;
        margin-top: 12px;
    }

    @media (max-width: 991.98px) {
        .lk-grid,
        .lk-search-row,
        .lk-form-grid,
        .lk-image-panel {
            grid-template-columns: 1fr;
        }
    }

    /* Public-domain owner portal skin */
    .owner-public-shell .lk-page-title,
    .public-login-shell .lk-page-title {
        color: #0f172a !important;
    }

    .owner-public-shell .lk-page-sub,
    .public-login-shell .lk-page-sub {
        color: #475569 !important;
    }

    .owner-public-shell .lk-card-title,
    .public-login-shell .lk-card-title {
        color: #0f172a !important;
    }

    .owner-public-shell .lk-card-sub,
    .public-login-shell .lk-card-sub,
    .owner-public-shell .lk-label,
    .public-login-shell .lk-label {
        color: #475569 !important;
    }

    .owner-public-shell .lk-product-name,
    .public-login-shell .lk-product-name,
    .owner-public-shell .lk-price-big,
    .public-login-shell .lk-price-big {
        color: #0f172a !important;
    }

    .owner-public-shell .lk-empty,
    .public-login-shell .lk-empty {
        color: #475569 !important;
        border-color: rgba(148,163,184,.35);
        background: rgba(248,250,252,.92);
    }

    .owner-public-shell .lk-message.success,
    .public-login-shell .lk-message.success {
        background: #dcfce7 !important;
        border: 1px solid #86efac !important;
        color: #166534 !important;
        -webkit-text-fill-color: #166534 !important;
    }

    .owner-public-shell .lk-message.warning,
    .public-login-shell .lk-message.warning {
        background: #fffbeb !important;
        border: 1px solid #fcd34d !important;
        color: #92400e !important;
        -webkit-text-fill-color: #92400e !important;
    }

    .owner-public-shell .lk-message.error,
    .public-login-shell .lk-message.error {
        background: #fee2e2 !important;
        border: 1px solid #fca5a5 !important;
        color: #991b1b !important;
        -webkit-text-fill-color: #991b1b !important;
    }

    .owner-public-shell .lk-clear-btn,
    .public-login-shell .lk-clear-btn {
        background: #ffffff !important;
        border-color: rgba(15,23,42,.16) !important;
        color: #0f172a !important;
    }

        .owner-public-shell .lk-clear-btn:hover,
        .public-login-shell .lk-clear-btn:hover {
            background: #e0ecff !important;
            border-color: rgba(37,99,235,.28) !important;
            color: #1d4ed8 !important;
        }
</style>
""";

    /// <summary>
    /// Inline script defining two globals. dorderexSelectInput focuses an element and selects its
    /// text on the next animation frame. dorderexLookupPhoto keeps one stream and video element in
    /// closure state: start stops any earlier stream, requests the environment-facing camera at up
    /// to 640 by 480 and waits up to 7 seconds for metadata; capture waits up to 3.5 seconds for a
    /// frame, scales so a 1280 × 720 frame becomes 640 × 360, and returns a 0.68-quality JPEG whose
    /// size is estimated as three quarters of the Base64 length; stop pauses the video and ends
    /// every track.
    /// </summary>
    private const string PageScript = """
<script>
    window.dorderexSelectInput = (el) => {
        if (!el)
            return;

        el.focus();

        requestAnimationFrame(() => {
            try {
                el.select();
            }
            catch {
            }
        });
    };

    window.dorderexLookupPhoto = (() => {
        let stream = null;
        let activeVideo = null;

        const stop = () => {
            if (activeVideo) {
                try {
                    activeVideo.pause();
                    activeVideo.srcObject = null;
                    activeVideo.removeAttribute("src");
                    activeVideo.load?.();
                }
                catch {
                }

                activeVideo = null;
            }

            if (!stream)
                return;

            for (const track of stream.getTracks())
                track.stop();

            stream = null;
        };

        const wait = (ms) => new Promise(resolve => window.setTimeout(resolve, ms));

        const waitForMetadata = (video) => new Promise((resolve, reject) => {
            if (video.readyState >= 1 && video.videoWidth > 0 && video.videoHeight > 0) {
                resolve();
                return;
            }

            const timeout = window.setTimeout(() => {
                cleanup();
                reject(new Error("Camera preview did not become ready."));
            }, 7000);

            const cleanup = () => {
                window.clearTimeout(timeout);
                video.removeEventListener("loadedmetadata", onReady);
                video.removeEventListener("canplay", onReady);
                video.removeEventListener("error", onError);
            };

            const onReady = () => {
                cleanup();
                resolve();
            };

            const onError = () => {
                cleanup();
                reject(new Error("Camera preview failed to load."));
            };

            video.addEventListener("loadedmetadata", onReady, { once: true });
            video.addEventListener("canplay", onReady, { once: true });
            video.addEventListener("error", onError, { once: true });
        });

        const safePlay = async (video) => {
            try {
                await video.play();
            }
            catch (err) {
                if (err?.name === "AbortError")
                    return;

                const message = err?.message || "";
                if (message.includes("interrupted by a new load request"))
                    return;

                throw err;
            }
        };

        const waitForFrame = async (video) => {
            if (video.paused)
                await safePlay(video);

            if (video.readyState >= 2 && video.videoWidth > 0 && video.videoHeight > 0) {
                await wait(120);
                return;
            }

            await new Promise((resolve, reject) => {
                let done = false;

                const finish = () => {
                    if (done)
                        return;

                    done = true;
                    window.clearTimeout(timeout);
                    resolve();
                };

                const timeout = window.setTimeout(() => {
                    if (done)
                        return;

                    done = true;
                    reject(new Error("Camera frame was not ready. Try again."));
                }, 3500);

                if (video.requestVideoFrameCallback) {
                    video.requestVideoFrameCallback(() => finish());
                    return;
                }

                const check = () => {
                    if (done)
                        return;

                    if (video.readyState >= 2 && video.videoWidth > 0 && video.videoHeight > 0) {
                        finish();
                        return;
                    }

                    requestAnimationFrame(check);
                };

                requestAnimationFrame(check);
            });
        };

        return {
            start: async (videoId) => {
                stop();

                const video = document.getElementById(videoId);
                if (!video)
                    throw new Error("Camera preview was not found.");

                if (!navigator.mediaDevices?.getUserMedia)
                    throw new Error("This browser does not support direct camera capture.");

                stream = await navigator.mediaDevices.getUserMedia({
                    audio: false,
                    video: {
                        facingMode: { ideal: "environment" },
                        width: { ideal: 640, max: 640 },
                        height: { ideal: 480, max: 480 }
                    }
                });

                activeVideo = video;
                video.muted = true;
                video.playsInline = true;
                video.autoplay = false;
                video.srcObject = stream;

                await waitForMetadata(video);
                await safePlay(video);
            },

            capture: async (videoId) => {
                const video = document.getElementById(videoId);
                if (!video || !video.videoWidth || !video.videoHeight)
                    throw new Error("Camera is not ready yet.");

                await waitForFrame(video);

                const maxDimension = 640;
                const scale = Math.min(1, maxDimension / Math.max(video.videoWidth, video.videoHeight));
                const width = Math.max(1, Math.round(video.videoWidth * scale));
                const height = Math.max(1, Math.round(video.videoHeight * scale));

                const canvas = document.createElement("canvas");
                canvas.width = width;
                canvas.height = height;

                const ctx = canvas.getContext("2d", { alpha: false, desynchronized: true });
                if (!ctx)
                    throw new Error("Photo capture is not available on this device.");

                ctx.drawImage(video, 0, 0, width, height);

                const dataUrl = canvas.toDataURL("image/jpeg", 0.68);
                const commaIndex = dataUrl.indexOf(",");
                const base64 = commaIndex >= 0 ? dataUrl.substring(commaIndex + 1) : dataUrl;

                return {
                    name: `lookup-photo-${Date.now()}.jpg`,
                    contentType: "image/jpeg",
                    size: Math.ceil(base64.length * 0.75),
                    base64
                };
            },

            stop
        };
    })();
</script>
""";
}
