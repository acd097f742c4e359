/*
 * Holds the state fields of an authorized Blazor point-of-sale page served at /vendor/pos inside
 * VendorPosLayout. The fields cover vendor settings, busy flags, payment and discount choices,
 * flags for several modals, element references used for focus, and a camera scanner with its
 * JavaScript bridge. The class implements IDisposable, so its owner disposes it when the page is
 * torn down.
 */
using System;
using System.Net.Mail;
using System.Threading;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.JSInterop;
using Dorderex.App.Services;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Layout.Vendor;

namespace Dorderex.UI.Pages.Vendor.Pages
{
    [Microsoft.AspNetCore.Authorization.Authorize]
    [Layout(typeof(VendorPosLayout))]
    [Route("/vendor/pos")]
    public partial class VendorPos : ComponentBase, IDisposable
    {
        private int _vendorId;
        private bool _vendorPosEnabled;
        private string _pageError;

        private bool HasVendorSetup;

        private string LogoUrl;

        /// <summary>
        /// Nullable, so there may be no source to cancel.
        /// </summary>
        private CancellationTokenSource? _flashCts;
        private ElementReference _barcodeRef;
        private ElementReference _manualDescRef;
        private ElementReference _manualLocationRef;
        private ElementReference _quickKeyDescRef;

        private bool _focusScanRequested;
        private bool _focusManualLocationRequested;
        private bool _focusQuickKeyRequested;

        private bool _jsReady;
        private bool _kioskInstalled;

        private bool IsMobileDevice;
        private bool IsBusy;
        private bool IsCompleting;

        /// <summary>
        /// A nullable enum, so it can hold no selection.
        /// </summary>
        private PaymentType? SelectedPaymentType;

        private StatusMsg _status;

        private bool ShowNotFoundActions;

        private bool ShowTipModal;
        /// <summary>
        /// Nullable, so an empty tip box stays distinct from a tip of zero.
        /// </summary>
        private decimal? TipInput;
        private bool ShowDiscountModal;
        /// <summary>
        /// The percent and the fixed amount are stored in separate fields.
        /// </summary>
        private decimal DiscountPercent;
        private decimal DiscountAmount;
        private decimal? DiscountInput;
        private int? SelectedDiscountId;

        private bool ShowReceipt;

        private bool ShowAddModal;
        private decimal NewProductPrice;
        private int? NewProductLocationId;

        private bool ShowManualAddModal;
        private decimal ManualPrice;
        private int? ManualLocationId;

        private bool ShowCameraScanner;
        private string CameraError;
        /// <summary>
        /// This lets JavaScript call back into this component instance. It is null until a
        /// reference is created.
        /// </summary>
        private DotNetObjectReference<VendorPos>? _dotNetRef;
        private bool _productScannerScriptLoaded;

        private bool ShowConfirmNewSale;

        private const string PaymentModeCash = "Cash";
        private const string PaymentModeSquareManual = "SquareManual";
        private const string PaymentModeOther = "Other";
        private const string PaymentModeSplit = "Split";

        private string VendorItemError;

        private const string QuickKeyCode = "999";
        private bool ShowQuickKeyModal;
        private string QuickKeyError;
        private decimal QuickKeyPrice;
        private int? QuickKeyLocationId;

        private bool ShowPriceCheckModal;
    }
}
