/*
 * Holds the state and helpers for an owner page that manages products: the injected services, the
 * product, vendor and location lists, the search, sort, filter and page values, the edit-modal
 * fields, the CSV import preview and its validation, and the barcode-label selection and layout.
 * Plan limits default to unlimited and are checked through CanAddProducts before products are
 * added. GetWorkspaceIdAsync ties the workspace to the signed-in user. GetEffectivePlanKeyAsync
 * picks the plan key from a local license and the workspace billing row.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;

using Microsoft.JSInterop;

using Dorderex.Core.AppMode;
using Dorderex.Core.Labels;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Services;
using Dorderex.App.Services;
using Microsoft.Extensions.Configuration;

using System.Security.Claims;
using Product = Dorderex.Data.Entities.Product;

namespace Dorderex.UI.Pages.Owner.Pages
{
    public partial class Products : ComponentBase
    {

        [global::Microsoft.AspNetCore.Components.InjectAttribute] private Dorderex.UI.Services.VendorLoadingState LoadingState { get; set; } = default!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private PageTitleService TitleService { get; set; } = default!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private Dorderex.Core.AppMode.IAppMode AppMode { get; set; } = default!;

        [global::Microsoft.AspNetCore.Components.InjectAttribute] private Microsoft.Extensions.Configuration.IConfiguration Config { get; set; } = default!;

        [global::Microsoft.AspNetCore.Components.InjectAttribute] private Microsoft.AspNetCore.Hosting.IWebHostEnvironment Env { get; set; } = default!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private Dorderex.App.Services.SetupStatusService SetupStatus { get; set; } = default!;


        [global::Microsoft.AspNetCore.Components.InjectAttribute] private NavigationManager Nav { get; set; } = default!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private IJSRuntime JS { get; set; } = default!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private AuthenticationStateProvider AuthProvider { get; set; } = default!;
        /// <summary>
        /// The helpers below take an AppDbContext argument rather than creating their own, so the
        /// caller owns the context's lifetime.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private Microsoft.EntityFrameworkCore.IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;

        private List<Product> All = new();
        private List<Product> Filtered = new();
        private List<Product> PageItems = new();
        private List<Dorderex.Data.Entities.Vendor> VendorOptions = new();
        private List<Location> LocationOptions = new();

        /// <summary>
        /// Starts true, so the page begins in its loading state before any data is read.
        /// </summary>
        private bool IsLoading = true;

        private string Search = "";
        /// <summary>
        /// Sorting defaults to "name". An empty filter string is the starting value for every
        /// filter.
        /// </summary>
        private string Sort = "name";
        private string CategoryFilter = "";
        private string SubcategoryFilter = "";
        private string VendorFilter = "";
        private string LocationFilter = "";
        private string StatusFilter = "";
        private string FeaturedFilter = "";
        private string OnlineFilter = "";
        private string InventoryStockFilter = "";

        private int Page = 1;

        // modal fields
        private string EditName = "";
        private string EditDescription = "";
        private string EditBarcode = "";
        private bool EditActive = true;
        private string EditCategory = "";
        private string EditSubcategory = "";
        private string EditVendorItemNumber = "";
        private string EditYouTubeUrl = "";

        private List<string> CategoryOptions = new();
        private List<string> SubcategoryOptions = new();
        private List<string> AllSubcategoryOptions = new();

        private List<ProductCsvImportRowPreview> CsvPreview = new();
        private CsvValidationState CsvValidation = new();

        /// <summary>
        /// A HashSet ignores a product id that is added twice. _labelCopies maps an int key to a
        /// copy count, and DefaultCopies starts at one.
        /// </summary>
        private readonly HashSet<int> SelectedProductIds = new();
        private readonly Dictionary<int, int> _labelCopies = new();
        private int DefaultCopies = 1;

        private BarcodeLabelOptions LabelOptions = new()
        {
            LabelWidthIn = 2.0m,
            LabelHeightIn = 1.0m,
            Columns = 3,
            GapIn = 0.10m,
            ShowName = true,
            ShowPrice = true,
            BarcodeHeightPx = 42,
            FontSizePx = 10
        };

        /// <summary>
        /// ProductLimit of int.MaxValue and the "Unlimited" name are the starting values, so there
        /// is no cap until they are changed.
        /// </summary>
        private int ProductLimit = int.MaxValue;
        private string PlanName = "Unlimited";

        /// <summary>
        /// Extensions are stored lowercase and include the leading dot.
        /// </summary>
        private static readonly string[] AllowedImageExtensions = [".jpg", ".jpeg", ".png", ".webp"];

        /// <summary>
        /// Wraps a byte array already held in memory so it can be used wherever an IBrowserFile is
        /// expected. Size is passed in separately and is not taken from the array's length.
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
            /// The limit check uses the declared Size, not the array's length. Each call returns a
            /// new MemoryStream over the same bytes, so the file can be read more than once.
            /// </summary>
            public Stream OpenReadStream(long maxAllowedSize = 512000, CancellationToken cancellationToken = default)
            {
                if (Size > maxAllowedSize)
                    throw new IOException($"File size {Size} exceeds the allowed size of {maxAllowedSize} bytes.");

                return new MemoryStream(_bytes);
            }
        }

        private sealed class CsvValidationState
        {
            public bool HasHeader { get; set; }
            public bool HasValidColumnCount { get; set; }
            public bool HasNameColumn { get; set; }
            public bool HasPriceColumn { get; set; }
            public int InvalidPriceCount { get; set; }
            public int InvalidRows { get; set; }
            /// <summary>
            /// InvalidPriceCount is not part of this check; only InvalidRows must be zero, along
            /// with all four flags being true.
            /// </summary>
            public bool IsValid => HasHeader && HasValidColumnCount && HasNameColumn && HasPriceColumn && InvalidRows == 0;
        }

        /// <summary>
        /// A count of zero or less, or an unlimited plan, passes with an empty reason. For example,
        /// with a limit of 100, 98 active products and 5 to add, 103 exceeds 100, so remaining is 2
        /// and the method returns false with a message. If the active count is already above the
        /// limit, remaining is clamped to 0.
        /// </summary>
        private bool CanAddProducts(int countToAdd, out string reason)
        {
            reason = "";
            if (countToAdd <= 0) return true;
            if (IsUnlimited) return true;

            if (ActiveProductCount + countToAdd <= ProductLimit)
                return true;

            var remaining = Math.Max(0, ProductLimit - ActiveProductCount);
            reason = $"Your current plan allows up to {ProductLimit:N0} products. You can add {remaining:N0} more products.";
            return false;
        }

        private async Task<Guid?> GetWorkspaceIdAsync(AppDbContext db)
        {
            var idFromUrl = GetWorkspaceIdFromUrl();

            var auth = await AuthProvider.GetAuthenticationStateAsync();
            var uid = auth.User.FindFirstValue(System.Security.Claims.ClaimTypes.NameIdentifier);

            // Without a NameIdentifier claim there is no user to look up, so no workspace is
            // returned.
            if (string.IsNullOrWhiteSpace(uid)) return null;

            var u = await db.Users.AsNoTracking().FirstOrDefaultAsync(x => x.Id == uid);
            // A workspace id in the URL must match the user's own workspace. A mismatch yields
            // null rather than the user's workspace. A user missing from the database also yields
            // null.
            return idFromUrl is null || idFromUrl == u?.WorkspaceId ? u?.WorkspaceId : null;
        }

        private async Task<string> GetEffectivePlanKeyAsync(AppDbContext db, Guid workspaceId)
        {
            // SingleOrDefaultAsync throws if more than one billing row exists for the workspace.
            // No row gives null, which is still passed to GetEffectivePlanKey.
            var billing = await db.WorkspaceBilling.AsNoTracking()
                .SingleOrDefaultAsync(x => x.WorkspaceId == workspaceId);

            var fallbackPlanKey = GetEffectivePlanKey(billing);
            var now = DateTime.UtcNow;

            // Prefer an active local license whose cloud sync is enabled and not expired.
            var localLicense = await db.Licenses.AsNoTracking()
                .Where(l => l.WorkspaceId == workspaceId
                         && l.Product == "Dorderex.Local"
                         && l.Status == "Active")
                .Select(l => new
                {
                    l.Plan,
                    HasMarketplaceSync = l.Entitlements != null
                        && l.Entitlements.CloudSyncEnabled
                        && (!l.Entitlements.CloudSyncUntilUtc.HasValue || l.Entitlements.CloudSyncUntilUtc.Value > now)
                })
                .OrderByDescending(l => l.HasMarketplaceSync)
                .FirstOrDefaultAsync();

            if (localLicense is not null)
            {
                var licensePlan = NormalizePlanKey(localLicense.Plan);

                // With active cloud sync, "license-local-basic" maps to the basic sync key, and
                // any other license plan maps to the vendor-market sync key.
                if (localLicense.HasMarketplaceSync)
                    return licensePlan == "license-local-basic"
                        ? "local-basic-plus-sync"
                        : "local-vendor-market-plus-sync";

                // Without sync, the license plan is used only when billing gives no key. For
                // example, a blank fallback and a "license-local-basic" license return
                // "license-local-basic", but a non-blank billing key wins over the license.
                if (string.IsNullOrWhiteSpace(fallbackPlanKey))
                    return licensePlan == "license-local-basic"
                        ? "license-local-basic"
                        : "license-local-vendor-market";
            }

            // Reached when no active local license exists, or when the license has no sync and
            // billing supplied a key.
            return fallbackPlanKey;
        }

    }
}
