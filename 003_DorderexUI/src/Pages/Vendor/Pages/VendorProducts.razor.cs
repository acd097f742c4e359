/*
 * Holds the private state of an authorized vendor page at /vendor/products, rendered inside
 * VendorLayout. The fields cover product tabs, label printing, a price check modal, a product
 * editor with delete confirmation, a pending product photo, CSV import, separate page and modal
 * error messages, and the vendor's product count and limit.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.JSInterop;
using Microsoft.EntityFrameworkCore;  
using Dorderex.Core.Services;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Components;
using Dorderex.UI.Layout.Vendor;
using Dorderex.UI.Services;
using System.IO.Compression;

namespace Dorderex.UI.Pages.Vendor.Pages
{
    [Authorize]
    [Layout(typeof(VendorLayout))]
    [Route("/vendor/products")]
    public partial class VendorProducts : ComponentBase
    {
        /// <summary>
        /// Label options start hidden, with the barcode print type preselected.
        /// </summary>
        private bool ShowLabelOptions = false;
        private LabelPrintType SelectedLabelPrintType = LabelPrintType.Barcode;
        private ProductsTab Tab = ProductsTab.Products;

        private Dorderex.UI.Services.VendorPortalContext _vendorCtx = default!;
        private Guid _workspaceId;
        private int _vendorId;

        private bool ShowPriceCheckModal = false;
        private bool VendorWebsiteActive = false;

        private bool IsImportingCsv = false;

        private const int PageSize = 25;

        private Product? EditTarget;
        private bool ShowEditor = false;
        private bool ShowDelete = false;
        /// <summary>
        /// These edit values are held apart from EditTarget, so the product object keeps its own
        /// values while they change.
        /// </summary>
        private decimal EditPrice;
        private int EditOnHand;
        private int? EditLocationId;
        private bool EditShowOnVendorWebsite;
        private bool EditFeaturedOnVendorWebsite;
        /// <summary>
        /// Uploads are capped at 2 * 1024 * 1024 = 2,097,152 bytes; the long type matches the
        /// length of a browser file.
        /// </summary>
        private const long MaxImageBytes = 2 * 1024 * 1024;
        private const int MaxImageDimension = 900;
        /// <summary>
        /// The JPEG content type and the .jpg extension form a matching pair, so one should not
        /// change without the other.
        /// </summary>
        private const string ProductImageContentType = "image/jpeg";
        private const string ProductImageExtension = ".jpg";
        /// <summary>
        /// The pending photo fields are nullable, so null means no file, preview or error is
        /// waiting.
        /// </summary>
        private IBrowserFile? _pendingImageFile;
        private string? _pendingImagePreviewUrl;
        private string? _pendingImageError;
        private bool _isPhotoLoading;
        private bool _removeExistingImage;
        private IBrowserFile? SelectedFile;
        private int? CsvImportLocationId;
        private ElementReference NameInputRef;
        private bool _focusNameOnRender = false;
        private string? CsvStatusMessage;
        private string? ProductPageErrorMessage;
        private string? ProductModalErrorMessage;
        private int? DefaultVendorLocationId;
        private int _importBarcodeSeed;
        private int? VendorProductLimit;
        private int VendorProductCount;
    }
}
