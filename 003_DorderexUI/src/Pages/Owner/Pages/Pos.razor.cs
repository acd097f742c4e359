/*
 * Holds the state of a point-of-sale Blazor page served at /owner/pos, which only users in the
 * Admin, Manager or Cashier roles may open and which renders inside OwnerPosLayout. Most fields
 * are flags that show or hide modals (tip, add product, quick key, manual add, price check,
 * discount, image preview, receipt, confirm new sale), together with the values typed into them
 * and an error string for each. ElementReference fields sit beside request flags for moving focus
 * to inputs. A DotNetObjectReference and script-loaded flags track JavaScript interop.
 */
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Dorderex.App.Services;
using Dorderex.Core.Services;
using Dorderex.Data.Entities;
using Dorderex.UI.Layout.Owner;

namespace Dorderex.UI.Pages.Owner.Pages;

[Authorize(Roles = "Admin,Manager,Cashier")]
[Layout(typeof(OwnerPosLayout))]
[Route("/owner/pos")]
public partial class Pos : ComponentBase, IDisposable
{
    private string? QuickKeyError;

    private string? _pageError = null!;

    // ---- Add product new image state ---------------------------------------

    private const long MaxNewProductImageBytes = 5 * 1024 * 1024;
    private const int MaxPosProductImageDimension = 1000;
    private IBrowserFile? NewProductImageFile;
    private string? NewProductImageError = null!;
    private bool _isNewProductPhotoLoading;

    private bool HasVendorSetup = false;
    private ElementReference _manualDescRef;
    private ElementReference _manualLocationRef;

    private bool IsMobileDevice;
    private CancellationTokenSource? _flashCts;

    private bool ShowTipModal;
    private decimal? TipInput;

    private StatusMsg? _status;

    private bool ShowNotFoundActions = false;

    private bool IsCompleting;

    private bool IsBusy;

    private PaymentType? SelectedPaymentType;

    /// <summary>
    /// Payment modes are plain string constants, separate from the typed PaymentType in
    /// SelectedPaymentType, so any comparison against them depends on exact spelling.
    /// </summary>
    private const string PaymentModeCash = "Cash";
    private const string PaymentModeSquareManual = "SquareManual";
    private const string PaymentModeOther = "Other";
    private const string PaymentModeSplit = "Split";

    private bool ShowAddModal;
    private decimal NewProductPrice;
    private string? NewProductError;
    private int? NewProductLocationId;

    private string LogoUrl = "";

    private const string QuickKeyCode = "999";
    private bool ShowQuickKeyModal;
    private decimal QuickKeyPrice;
    private int? QuickKeyLocationId;
    private ElementReference _quickKeyDescRef;
    private bool _focusQuickKeyRequested;

    private string? VendorItemError;

    private int? SelectedDiscountId;

    private PublicWorkspaceContext? Market;
    /// <summary>
    /// Computed on every read rather than stored: the page is in public mode exactly when Market is
    /// non-null, so setting or clearing Market switches the mode with no second flag to keep in
    /// step.
    /// </summary>
    private bool IsPublicMode => Market is not null;
    private bool _isOwnerStoreMode;

    // ---- Image preview ----------------------------------------------------

    private bool ShowImagePreviewModal;
    private string? ImagePreviewUrl;

    // ---- Manual add / scanner -------------------------------------------

    private bool ShowManualAddModal;
    private decimal ManualPrice;
    private int? ManualLocationId;
    private string? ManualMissingScanCode;
    private UiLine? LastScannedLine;

    private bool ShowReceipt;

    /// <summary>
    /// An ElementReference is only assigned once its element has rendered, so the reference below
    /// cannot be used before the first render.
    /// </summary>
    private bool _focusScanRequested;
    private ElementReference _barcodeRef;

    private bool _jsReady;
    private bool _kioskInstalled;
    private bool ShowCameraScanner;
    private string? CameraError;

    /// <summary>
    /// Lets JavaScript call .NET methods on this component instance, and keeps that instance
    /// reachable from the JavaScript side until the reference is disposed.
    /// </summary>
    private DotNetObjectReference<Pos>? _dotNetRef;
    private bool _productScannerScriptLoaded;

    private ElementReference _quickKeyPriceRef;

    // ---- Price Check modal -----------------------------------------------

    private bool ShowPriceCheckModal;
    private bool _focusManualLocationRequested;

    private bool ShowDiscountModal;
    private decimal DiscountInput;
    private decimal DiscountPercent;
    private decimal DiscountAmount;

    private bool ShowConfirmNewSale;
}
