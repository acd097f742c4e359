/*
 * Holds the state for the owner products page at /owner/products, which only users in the Admin or
 * Manager role may open. The state covers the active tab, CSV import choices, the product being
 * edited and its editable values, a pending product image, label print options and the page and
 * modal error messages.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Dorderex.Data.Entities;
using Dorderex.UI.Layout.Owner;
using Route = Microsoft.AspNetCore.Components.RouteAttribute;

namespace Dorderex.UI.Pages.Owner.Pages;

[Authorize(Roles = "Admin,Manager")]
[Layout(typeof(OwnerPortalLayout))]
[@Route("/owner/products")]
public partial class Products : ComponentBase
{
    private ProductsTab Tab = ProductsTab.Products;
    /// <summary>
    /// Starts true, so vendor setup counts as present until something sets it false.
    /// </summary>
    private bool HasVendorSetup = true;
    private const int PageSize = 25;
    private IBrowserFile? SelectedFile;
    /// <summary>
    /// Nullable, so no vendor or location is chosen for a CSV import until one is assigned.
    /// </summary>
    private int? CsvImportVendorId;
    private int? CsvImportLocationId;
    private Product? EditTarget;
    private bool ShowEditor;
    private bool ShowDelete;
    private decimal EditPrice;
    private int EditOnHand;
    private bool EditShowOnline;
    private bool EditFeatured;
    private int? EditVendorId;
    private int? EditLocationId;
    /// <summary>
    /// 2 * 1024 * 1024 works out to 2,097,152 bytes, which is 2 MiB.
    /// </summary>
    private const long MaxImageBytes = 2 * 1024 * 1024;
    private const int MaxImageDimension = 900;
    private const string ProductImageContentType = "image/jpeg";
    private const string ProductImageExtension = ".jpg";
    private IBrowserFile? _pendingImageFile;
    private string? _pendingImagePreviewUrl;
    private string? _pendingImageError;
    private bool _isPhotoLoading;
    private bool _removeExistingImage;
    private LabelPrintType SelectedLabelPrintType = LabelPrintType.Barcode;
    private ElementReference NameInputRef;
    private bool _focusNameOnRender;
    private string? CsvStatusMessage;
    private string? ProductPageErrorMessage;
    private string? ProductModalErrorMessage;
    private bool ShowLabelOptions;
    private Guid? _workspaceId;
    private bool IsImportingCsv;
    private bool _canUseVendorTagging;
    private bool _canUseVendorOps;
}
