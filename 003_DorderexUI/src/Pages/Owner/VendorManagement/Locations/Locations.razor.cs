/*
 * Runs an owner page for managing one workspace's rentable locations: a per-location table, a
 * grouped rental price editor, and modal dialogs for adding, editing, bulk-creating and deleting
 * locations. Initialization checks the signed-in user, derives map access from the workspace's
 * billing entitlements, and then calls LoadAsync, which fills Items and asks
 * RebuildRentalPricingRows to derive the grouped price rows from them. Each save or delete opens
 * its own short-lived database context, resolves the workspace again through GetWorkspaceIdAsync,
 * writes, and then calls LoadAsync so the summary cards, the table and the price rows all reflect
 * the database again. Page state lives in private fields that the hand-written render tree reads
 * and the bound inputs write. HasMapAccess both hides the map controls and decides whether map
 * fields are stored or cleared on save.
 */
using System.Globalization;
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Dorderex.Core.AppMode;
using Dorderex.Core.Payments;
using Dorderex.Core.Services;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Components.Shared;
using Dorderex.UI.Layout.Owner;
using Dorderex.UI.Security;
using Dorderex.UI.Services;

namespace Dorderex.UI.Pages.Owner.VendorManagement.Locations
{
    /// <summary>
    /// The role check runs before the component starts, and OnInitializedAsync adds a second check
    /// through CanManageVendors, so a user must pass both to see the page; a user who fails only
    /// the second check is sent to the POS page instead.
    /// </summary>
    [Authorize(Roles = "Admin,Manager")]
    [Layout(typeof(OwnerPortalLayout))]
    [Route("/owner/locations")]
    [Locations.InteractiveServerRenderMode]
    public class Locations : ComponentBase
    {
        /// <summary>
        /// Read only once, during initialization, to turn the workspace's entitlements into
        /// HasMapAccess; no save or render path asks it again.
        /// </summary>
        [Inject] private IBillingGate BillingGate { get; set; } = default!;
        [Inject] private IAppMode AppMode { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;
        [Inject] private Microsoft.AspNetCore.Components.Authorization.AuthenticationStateProvider AuthProvider { get; set; } = default!;
        /// <summary>
        /// Each operation creates and disposes its own context from this factory instead of holding
        /// one for the component's lifetime, so separate event handlers never share a context and
        /// every load starts from a fresh one.
        /// </summary>
        [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
        /// <summary>
        /// Shared overlay service; the guarded operations call Show before their work and Hide in a
        /// finally block, so an exception inside the work still clears the overlay.
        /// </summary>
        [Inject] private VendorLoadingState LoadingState { get; set; } = default!;

        /// <summary>
        /// The workspace's locations as last loaded, ordered by SortOrder then LocationCode. The
        /// summary cards, the locations table, the option lists and the price grouping all read it.
        /// It is loaded without tracking, so changing an entry here writes nothing back to the
        /// database.
        /// </summary>
        private List<Location> Items = new();
        /// <summary>
        /// Derived from Items by RebuildRentalPricingRows, and the price editor inputs write
        /// straight into these objects. The list is rebuilt after every successful load, so edits
        /// typed into rows that were not saved are replaced by values from the database.
        /// </summary>
        private List<RentalPricingRow> RentalPricingRows = new();

        /// <summary>
        /// Starts true so that the first render shows the loading text rather than the "No
        /// locations yet" prompt before any data has been read.
        /// </summary>
        private bool IsLoading = true;
        /// <summary>
        /// PageError is shown above the table for load failures; ModalError is shown inside the
        /// single-location editor and is cleared each time the editor opens or closes.
        /// </summary>
        private string? PageError;
        private string? ModalError;
        /// <summary>
        /// One feedback line for the price card, shared by the public-pricing toggle, row saves and
        /// bulk creation; PricingMessageIsError only picks the error or success style for whichever
        /// message was written last.
        /// </summary>
        private string? PricingMessage;
        private bool PricingMessageIsError;
        /// <summary>
        /// Disables the public-pricing checkbox and every row Save button while a pricing write is
        /// in progress, so a second click cannot start an overlapping update.
        /// </summary>
        private bool IsPricingBusy;
        /// <summary>
        /// Mirrors the stored setting. When the workspace has no settings row, the bool projection
        /// returns its default, false, so the toggle shows as hidden.
        /// </summary>
        private bool ShowPublicSpacePricing;

        private bool ShowEditor = false;
        /// <summary>
        /// Null means the editor is adding a new location. Otherwise it holds the untracked
        /// instance from Items, whose Id SaveAsync uses both to find the row to update and to leave
        /// that row out of the duplicate-code check.
        /// </summary>
        private Location? EditTarget;

        /// <summary>
        /// Form buffer for the single-location editor. OpenAdd and OpenEdit fill it, the bound
        /// inputs change it, and SaveAsync copies it onto an entity, so nothing reaches the
        /// database until Save is pressed.
        /// </summary>
        private string EditLocationCode = "";
        private string? EditType;
        private string? EditPricingTier;
        private int? EditSortOrder;
        private decimal? EditDefaultMonthlyRent;
        private decimal? EditWidthFeet;
        private decimal? EditDepthFeet;
        private string? EditNotes;
        private bool EditIsActive = true;
        private bool EditShowOnMap = true;
        private string? EditLayoutLabel;
        private string? EditLayoutStatus;
        private string? EditLayoutShape;

        /// <summary>
        /// True when the lowercased request host contains none of three fixed fragments: a domain,
        /// localhost, or the loopback address. For a host such as market.example.org it is true,
        /// and for localhost:5001 it is false. Its only use is choosing the CSS class on the price
        /// card, which changes the colour of the info text.
        /// </summary>
        private bool IsPublicOwnerContext
        {
            get
            {
                var host = Nav.ToAbsoluteUri(Nav.Uri).Host.ToLowerInvariant();

                return !host.Contains("dorderex.com")
                    && !host.Contains("localhost")
                    && !host.Contains("127.0.0.1");
            }
        }

        /// <summary>
        /// Form buffer for the bulk "Add Rental Spaces" dialog. The initial values here are
        /// replaced by OpenAddRentalSpaces each time the dialog opens.
        /// </summary>
        private bool ShowAddRentalSpaces = false;
        private string? AddRentalSpacesError;
        private string NewSpaceType = "Booth";
        private string NewPricingTier = "Standard";
        private decimal? NewMonthlyRent;
        private int NewSpaceCount = 1;
        private int NewStartNumber = 1;
        private string NewCodePrefix = "B-";
        private decimal? NewWidthFeet;
        private decimal? NewDepthFeet;
        private bool NewIsActive = true;
        private bool NewShowOnMap = true;

        /// <summary>
        /// ShowDeleteConfirm and DeleteTarget are set together by AskDelete and cleared together on
        /// close or after a successful delete.
        /// </summary>
        private bool ShowDeleteConfirm = false;
        private Location? DeleteTarget;
        private string? DeleteError;

        /// <summary>
        /// Yields an empty string when no target is set, so the confirm dialog can render without a
        /// null check.
        /// </summary>
        private string DeleteTargetCode => DeleteTarget?.LocationCode ?? "";
        /// <summary>
        /// Loaded by LoadAsync. When it is null or blank, the warning card appears and
        /// GetPublicMapUrl returns "#" instead of a map path.
        /// </summary>
        private string? WorkspacePublicSlug;
        /// <summary>
        /// Set once in OnInitializedAsync from the user's own workspace. Besides hiding the map
        /// controls, SaveAsync and SaveAddRentalSpacesAsync read it to decide whether map fields
        /// are written or blanked.
        /// </summary>
        private bool HasMapAccess;

        private string NewSpaceCodePreview
        {
            get
            {
                // The clamp keeps the preview readable while the input holds an out-of-range
                // count; SaveAddRentalSpacesAsync rejects counts outside 1 to 200 on its own.
                // Example: prefix "B-", start 5, count 3 gives "B-005 through B-007"; a count of 0
                // previews as the single code "B-005".
                var count = Math.Clamp(NewSpaceCount, 1, 200);
                var first = BuildLocationCode(NewCodePrefix, NewStartNumber);
                var last = BuildLocationCode(NewCodePrefix, NewStartNumber + count - 1);

                return count == 1 ? first : $"{first} through {last}";
            }
        }

        /// <summary>
        /// Shows width times depth with at most two decimals, or a dash until both are filled.
        /// Example: 10 and 8.5 give "85"; 3.333 and 3 give 9.999, which formats as "10".
        /// </summary>
        private string EditSquareFeetDisplay =>
            EditWidthFeet.HasValue && EditDepthFeet.HasValue
                ? (EditWidthFeet.Value * EditDepthFeet.Value).ToString("0.##")
                : "—";

        /// <summary>
        /// Merges the labels already used in Items with five built-in types, drops duplicates
        /// ignoring case, and sorts the result. Because the item labels come first, an existing
        /// "booth" keeps its own casing and the built-in "Booth" is dropped. Blank types appear as
        /// "Space".
        /// </summary>
        private List<string> SpaceTypeOptions =>
            Items
                .Select(x => NormalizeRentalLabel(x.Type, "Space"))
                .Concat(new[] { "Booth", "Wall", "Case", "Table", "Shelf" })
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(x => x)
                .ToList();

        /// <summary>
        /// Same merge as SpaceTypeOptions for tiers, with blank tiers shown as "Standard". With no
        /// locations, the sorted list is Deluxe, End Cap, Premium, Standard.
        /// </summary>
        private List<string> PricingTierOptions =>
            Items
                .Select(x => NormalizeRentalLabel(x.PricingTier, "Standard"))
                .Concat(new[] { "Standard", "Premium", "Deluxe", "End Cap" })
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(x => x)
                .ToList();

        /// <summary>
        /// Runs the gate checks in order: local app mode, then authentication, then vendor
        /// permission, and redirects on the first one that fails. Only after all three pass does it
        /// set HasMapAccess and load data, so HasMapAccess is known before the first full render of
        /// the map controls.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            LoadingState.Show("Dorderex is preparing your locations.");

            // In local app mode the page is not used; a forced load leaves the component entirely
            // rather than rendering anything.
            if (AppMode.IsLocal)
            {
                Nav.NavigateTo("/owner", forceLoad: true);
                return;
            }

            try
            {
                var auth = await AuthProvider.GetAuthenticationStateAsync();
                var user = auth.User;

                // forceLoad makes the browser do a full request to the login page instead of
                // navigating inside the client.
                if (user == null || user.Identity?.IsAuthenticated != true)
                {
                    Nav.NavigateTo("/login", forceLoad: true);
                    return;
                }

                // Authenticated users who lack vendor management rights go to the POS page rather
                // than seeing an error.
                if (!DorderexPermissions.CanManageVendors(user))
                {
                    Nav.NavigateTo("/owner/pos", forceLoad: true);
                    return;
                }

                var workspaceId = await GetWorkspaceIdForUserAsync(user);
                // With no workspace for the user, the billing service is not asked and map access
                // stays off.
                HasMapAccess = workspaceId == null
                    ? false
                    : IsMapPlan(await BillingGate.GetEntitlementsAsync(workspaceId.Value));

                // Runs inside the try so that the finally below hides the overlay even if loading
                // throws before its own handler.
                await LoadAsync();
            }
            finally
            {
                LoadingState.Hide();
            }
        }
        /// <summary>
        /// Looks up the user's workspace from the name-identifier claim alone, without looking at
        /// the URL. It is used only to decide map access. An empty Guid becomes null, so
        /// entitlements are never requested for it.
        /// </summary>
        private async Task<Guid?> GetWorkspaceIdForUserAsync(System.Security.Claims.ClaimsPrincipal user)
        {
            var userId = user.FindFirstValue(System.Security.Claims.ClaimTypes.NameIdentifier);

            if (string.IsNullOrWhiteSpace(userId))
                return null;

            await using var db = await DbFactory.CreateDbContextAsync();

            var workspaceId = await db.Users
                .AsNoTracking()
                .Where(x => x.Id == userId)
                .Select(x => x.WorkspaceId)
                .FirstOrDefaultAsync();

            return workspaceId == Guid.Empty ? null : workspaceId;
        }
        /// <summary>
        /// Resolves the workspace that every load and write works on. It returns null when the user
        /// has no id claim, when no user row matches, or when the URL names a workspaceId different
        /// from the user's own. Callers treat null as "Workspace not found." Example: user in
        /// workspace A, URL with ?workspaceId=A, returns A; URL with ?workspaceId=B, returns null;
        /// no query value, returns A.
        /// </summary>
        private async Task<Guid?> GetWorkspaceIdAsync(AppDbContext db)
        {
            var auth = await AuthProvider.GetAuthenticationStateAsync();
            var uid = auth.User.FindFirstValue(ClaimTypes.NameIdentifier);

            if (string.IsNullOrWhiteSpace(uid))
                return null;

            // The null-conditional yields null when no user row matches the id, and that null
            // flows to the caller unless the URL check below returns first.
            var userWorkspaceId = (await db.Users.AsNoTracking().FirstOrDefaultAsync(x => x.Id == uid))?.WorkspaceId;

            var urlWorkspaceId = GetWorkspaceIdFromUrl();
            // A workspaceId in the URL is only accepted when it equals the user's own, so changing
            // the query string cannot point the page at another workspace's data.
            if (urlWorkspaceId.HasValue && urlWorkspaceId != userWorkspaceId)
                return null;

            return userWorkspaceId;
        }
        /// <summary>
        /// Reads a single workspaceId query value. A missing value, an unparsable value or the
        /// empty Guid all give null. A repeated key is joined by StringValues into a
        /// comma-separated string, which does not parse as a Guid, so it also gives null.
        /// </summary>
        private Guid? GetWorkspaceIdFromUrl()
        {
            var uri = Nav.ToAbsoluteUri(Nav.Uri);

            var query = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(uri.Query);

            if (query.TryGetValue("workspaceId", out var wid) &&
                Guid.TryParse(wid.ToString(), out var parsed) &&
                parsed != Guid.Empty)
            {
                return parsed;
            }

            return null;
        }

        /// <summary>
        /// Carries the current workspaceId query value onto owner links, so navigation keeps the
        /// same workspace context. Example: on /owner/locations?workspaceId=X, the path
        /// "/owner/vendors" becomes "/owner/vendors?workspaceId=X"; without the query value it is
        /// returned unchanged.
        /// </summary>
        private string BuildOwnerUrl(string path)
        {
            var workspaceId = GetWorkspaceIdFromUrl();

            if (!workspaceId.HasValue || workspaceId.Value == Guid.Empty)
                return path;

            return $"{path}?workspaceId={workspaceId.Value}";
        }

        /// <summary>
        /// Example: slug "north-hall" gives "/map/north-hall". A blank slug gives "#", so the map
        /// links stay on the current page instead of opening a broken path.
        /// </summary>
        private string GetPublicMapUrl()
        {
            if (string.IsNullOrWhiteSpace(WorkspacePublicSlug))
                return "#";

            return $"/map/{WorkspacePublicSlug}";
        }

        /// <summary>
        /// Marketplace sync access grants map access on its own. Otherwise the plan name is trimmed
        /// and lowercased before it is matched against the listed names, so " Growth " counts,
        /// while a null plan becomes "" and falls to false.
        /// </summary>
        private static bool IsMapPlan(BillingEntitlements entitlements)
        {
            if (entitlements.HasMarketplaceSyncAccess)
                return true;

            return (entitlements.MonthlyPlan ?? "").Trim().ToLowerInvariant() switch
            {
                "starter" => true,
                "essential" => true,
                "growth" => true,
                "marketplace" => true,
                "pro" => true,
                "business" => true,
                "local-marketplace-sync" => true,
                _ => false
            };
        }
        /// <summary>
        /// Reloads everything the page shows from the database: the public slug, the public pricing
        /// flag and the location list, and then the derived price rows. Every successful write
        /// calls it, so the screen always returns to stored values. Errors go to PageError and are
        /// not rethrown.
        /// </summary>
        private async Task LoadAsync()
        {
            IsLoading = true;
            PageError = null;

            try
            {
                await using var db = await DbFactory.CreateDbContextAsync();

                var wid = await GetWorkspaceIdAsync(db);
                if (wid == null)
                {
                    // Clearing both lists makes sure an earlier workspace's rows are not left on
                    // screen beside the error.
                    PageError = "Workspace not found.";
                    Items = new();
                    RentalPricingRows = new();
                    return;
                }

                // Read on every load, so a slug set elsewhere in settings shows up after the next
                // save or refresh.
                WorkspacePublicSlug = await db.Workspaces
            .AsNoTracking()
            .Where(x => x.Id == wid.Value)
            .Select(x => x.PublicSlug)
            .FirstOrDefaultAsync();

                ShowPublicSpacePricing = await db.WorkspacePublicSettings
            .AsNoTracking()
            .Where(x => x.WorkspaceId == wid.Value)
            .Select(x => x.ShowPublicSpacePricing)
            .FirstOrDefaultAsync();

                // Ordered in the query so that the table, the examples text and the price rows
                // follow the same SortOrder, then LocationCode, sequence.
                Items = await db.Locations
                    .AsNoTracking()
                    .Where(x => x.WorkspaceId == wid.Value)
                    .OrderBy(x => x.SortOrder)
                    .ThenBy(x => x.LocationCode)
                    .ToListAsync();

                // Must run after Items is replaced, because the price rows are computed only from
                // the in-memory list.
                RebuildRentalPricingRows();
            }
            catch (Exception ex)
            {
                // Shows the innermost exception's message, which for database failures is usually
                // the provider's own error text rather than a wrapper message.
                PageError = ex.GetBaseException().Message;
            }
            finally
            {
                // Cleared in finally so that a failed load shows the error and the empty state
                // instead of staying on "Loading locations...".
                IsLoading = false;
            }
        }

        /// <summary>
        /// Groups Items by normalized type and tier, so blank values fall into "Space" and
        /// "Standard", and produces one editable price row per group, sorted by type then tier.
        /// Keys compare exactly, so labels that differ only in case form separate rows. Each row
        /// records its original key, the counts shown in the table and a short list of example
        /// codes.
        /// </summary>
        private void RebuildRentalPricingRows()
        {
            RentalPricingRows = Items
                .GroupBy(x => new
                {
                    Type = NormalizeRentalLabel(x.Type, "Space"),
                    Tier = NormalizeRentalLabel(x.PricingTier, "Standard")
                })
                .OrderBy(x => x.Key.Type)
                .ThenBy(x => x.Key.Tier)
                .Select(x =>
                {
                    // Sorts within the group the same way as the page, so the example codes come
                    // out in display order.
                    var rows = x.OrderBy(l => l.SortOrder).ThenBy(l => l.LocationCode).ToList();

                    // Distinct rent values in the group, with null counted as a value of its own.
                    // Example: rents 100, 100 and null give {100, null}.
                    var rents = rows
                        .Select(l => l.DefaultMonthlyRent)
                        .Distinct()
                        .ToList();

                    var hasMixedRent = rents.Count > 1;
                    // One distinct value prefills the input with it; two or more leave the input
                    // empty and set HasMixedRent. Example: {100} prefills 100; {100, null} leaves
                    // it empty and shows "Mixed prices".
                    var editRent = hasMixedRent ? null : rents.SingleOrDefault();

                    return new RentalPricingRow
                    {
                        OriginalType = x.Key.Type,
                        OriginalTier = x.Key.Tier,
                        Type = x.Key.Type,
                        Tier = x.Key.Tier,
                        EditType = x.Key.Type,
                        EditTier = x.Key.Tier,
                        EditMonthlyRent = editRent,
                        HasMixedRent = hasMixedRent,
                        TotalCount = rows.Count,
                        ActiveCount = rows.Count(l => l.IsActive),
                        PublicCount = rows.Count(l => l.ShowOnMap),
                        HiddenCount = rows.Count(l => !l.ShowOnMap),
                        Examples = string.Join(", ", rows.Take(4).Select(l => l.LocationCode)) +
                                   (rows.Count > 4 ? $" +{rows.Count - 4} more" : "")
                    };
                })
                .ToList();
        }

        /// <summary>
        /// Trims the value and substitutes the fallback when nothing is left. Example: "  Wall "
        /// gives "Wall"; null or "   " with fallback "Space" gives "Space". The same rule is used
        /// for grouping, for matching on save and for option lists, so a blank label is treated the
        /// same way everywhere.
        /// </summary>
        private static string NormalizeRentalLabel(string? value, string fallback)
        {
            var trimmed = (value ?? "").Trim();
            return string.IsNullOrWhiteSpace(trimmed) ? fallback : trimmed;
        }

        /// <summary>
        /// Appends the number to the trimmed prefix, padded to at least three digits; numbers below
        /// 1 are raised to 1. Example: "B-" with 7 gives "B-007", with 1234 gives "B-1234", and
        /// with 0 gives "B-001".
        /// </summary>
        private static string BuildLocationCode(string? prefix, int number)
        {
            var cleanPrefix = (prefix ?? "").Trim();
            var cleanNumber = Math.Max(1, number);

            return $"{cleanPrefix}{cleanNumber:000}";
        }

        /// <summary>
        /// Saves the public pricing flag for the workspace, creating the settings row first if none
        /// exists, and updates the page's copy only after the save succeeds.
        /// </summary>
        private async Task TogglePublicSpacePricingAsync(ChangeEventArgs e)
        {
            PricingMessage = null;
            PricingMessageIsError = false;

            // The change event value can arrive as a bool or as text. Text is parsed, and anything
            // that is not "true" in any casing counts as false.
            var enabled = e.Value is bool b
                        ? b
                        : bool.TryParse(e.Value?.ToString(), out var parsed) && parsed;

            IsPricingBusy = true;

            try
            {
                await using var db = await DbFactory.CreateDbContextAsync();

                var wid = await GetWorkspaceIdAsync(db);
                if (wid == null)
                {
                    PricingMessage = "Workspace not found.";
                    PricingMessageIsError = true;
                    return;
                }

                var settings = await db.WorkspacePublicSettings
                    .FirstOrDefaultAsync(x => x.WorkspaceId == wid.Value);

                // The first toggle for a workspace creates its public settings with the listed
                // defaults, using the workspace name as the public name and "Vendor Market" when
                // that name is blank.
                if (settings == null)
                {
                    var workspaceName = await db.Workspaces
                        .AsNoTracking()
                        .Where(x => x.Id == wid.Value)
                        .Select(x => x.Name)
                        .FirstOrDefaultAsync();

                    settings = new WorkspacePublicSettings
                    {
                        WorkspaceId = wid.Value,
                        PublicName = string.IsNullOrWhiteSpace(workspaceName) ? "Vendor Market" : workspaceName,
                        PublicInventoryEnabled = true,
                        VendorDirectoryEnabled = true,
                        PublicMapEnabled = true,
                        ShowPoweredByDorderex = true,
                        CreatedUtc = DateTime.UtcNow
                    };

                    db.WorkspacePublicSettings.Add(settings);
                }

                // The change is tracked on the loaded or new entity, so the single
                // SaveChangesAsync below writes either an insert or an update.
                settings.ShowPublicSpacePricing = enabled;
                settings.UpdatedUtc = DateTime.UtcNow;

                await db.SaveChangesAsync();

                // The flag and message are set only after a successful save; on failure the catch
                // shows the error and ShowPublicSpacePricing keeps its previous value.
                ShowPublicSpacePricing = enabled;
                PricingMessage = enabled
                    ? "Public rental pricing is visible on the public map and application pages."
                    : "Public rental pricing is hidden.";
            }
            catch (Exception ex)
            {
                PricingMessage = ex.GetBaseException().Message;
                PricingMessageIsError = true;
            }
            finally
            {
                IsPricingBusy = false;
            }
        }

        /// <summary>
        /// Builds a code prefix from up to four letters or digits of the type, uppercased, with a
        /// dash. Example: "Booth" gives "BOOT-", "End Cap" gives "ENDC-", and a blank type becomes
        /// "Space" and then "SPAC-". A type with no letters or digits, such as "---", falls back to
        /// "SP-".
        /// </summary>
        private static string BuildDefaultCodePrefix(string? type)
        {
            var cleaned = new string(NormalizeRentalLabel(type, "Space")
                .Where(char.IsLetterOrDigit)
                .Take(4)
                .ToArray())
                .ToUpperInvariant();

            return string.IsNullOrWhiteSpace(cleaned) ? "SP-" : cleaned + "-";
        }

        /// <summary>
        /// Resets the editor buffer for a new location. The map status and shape defaults are the
        /// same ones bulk creation writes, and the map fields are only stored when HasMapAccess is
        /// true.
        /// </summary>
        private void OpenAdd()
        {
            ModalError = null;
            EditTarget = null;

            EditLocationCode = "";
            EditType = "";
            EditPricingTier = "";
            EditSortOrder = null;
            EditDefaultMonthlyRent = null;
            EditWidthFeet = null;
            EditDepthFeet = null;
            EditNotes = "";
            EditIsActive = true;
            EditShowOnMap = true;
            EditLayoutLabel = "";
            EditLayoutStatus = "Available";
            EditLayoutShape = "Rect";

            ShowEditor = true;
        }

        /// <summary>
        /// Copies the chosen row into the buffer. The Items entry itself is not changed, so
        /// cancelling leaves the table exactly as loaded.
        /// </summary>
        private void OpenEdit(Location l)
        {
            ModalError = null;
            EditTarget = l;

            EditLocationCode = l.LocationCode;
            EditType = l.Type;
            EditPricingTier = l.PricingTier;
            EditSortOrder = l.SortOrder;
            EditDefaultMonthlyRent = l.DefaultMonthlyRent;
            EditWidthFeet = l.WidthFeet;
            EditDepthFeet = l.DepthFeet;
            EditNotes = l.Notes;
            EditIsActive = l.IsActive;
            EditShowOnMap = l.ShowOnMap;
            EditLayoutLabel = l.LayoutLabel;
            EditLayoutStatus = l.LayoutStatus;
            EditLayoutShape = l.LayoutShape;

            ShowEditor = true;
        }

        /// <summary>
        /// Leaves the buffer as it is; the next OpenAdd or OpenEdit overwrites every field.
        /// </summary>
        private void CloseEditor()
        {
            ModalError = null;
            ShowEditor = false;
        }

        /// <summary>
        /// Prefills the bulk form from the current option lists. Example: with no locations, the
        /// first type that is not "Space" is "Booth", so the prefix becomes "BOOT-"; the first
        /// sorted tier is "Deluxe".
        /// </summary>
        private void OpenAddRentalSpaces()
        {
            AddRentalSpacesError = null;

            NewSpaceType = SpaceTypeOptions
                .FirstOrDefault(x => !string.Equals(x, "Space", StringComparison.OrdinalIgnoreCase)) ?? "Booth";

            NewPricingTier = PricingTierOptions.FirstOrDefault() ?? "Standard";
            NewMonthlyRent = null;
            NewSpaceCount = 1;
            NewStartNumber = 1;
            NewCodePrefix = BuildDefaultCodePrefix(NewSpaceType);
            NewWidthFeet = null;
            NewDepthFeet = null;
            NewIsActive = true;
            NewShowOnMap = true;

            ShowAddRentalSpaces = true;
        }

        private void CloseAddRentalSpaces()
        {
            AddRentalSpacesError = null;
            ShowAddRentalSpaces = false;
        }

        /// <summary>
        /// Only records the target and opens the dialog; nothing is removed until DeleteAsync runs.
        /// </summary>
        private void AskDelete(Location l)
        {
            DeleteError = null;
            DeleteTarget = l;
            ShowDeleteConfirm = true;
        }

        /// <summary>
        /// Clearing DeleteTarget here means a later DeleteAsync call without a new AskDelete
        /// returns at once.
        /// </summary>
        private void CloseDeleteConfirm()
        {
            DeleteError = null;
            DeleteTarget = null;
            ShowDeleteConfirm = false;
        }

        /// <summary>
        /// Validates the editor buffer, inserts or updates one location in the resolved workspace,
        /// and on success closes the editor and reloads. Each failure path leaves the editor open
        /// with ModalError set, and the finally block clears the overlay on every path.
        /// </summary>
        private async Task SaveAsync()
        {
            ModalError = null;
            LoadingState.Show("Saving location...");

            try
            {
                await using var db = await DbFactory.CreateDbContextAsync();

                var wid = await GetWorkspaceIdAsync(db);
                if (wid == null)
                {
                    ModalError = "Workspace not found.";
                    return;
                }

                // Codes are trimmed and uppercased before the check and the save. Example: " b-12
                // " is stored as "B-12".
                var code = (EditLocationCode ?? "").Trim().ToUpperInvariant();
                if (string.IsNullOrWhiteSpace(code))
                {
                    ModalError = "Location Code is required.";
                    return;
                }

                // The same code may not appear twice in one workspace. When editing, the row's own
                // Id is excluded, so saving a location without changing its code does not collide
                // with itself.
                var exists = await db.Locations.AnyAsync(x =>
                    x.WorkspaceId == wid.Value &&
                    x.LocationCode == code &&
                    (EditTarget == null || x.Id != EditTarget.Id));

                if (exists)
                {
                    ModalError = $"Location code '{code}' already exists.";
                    return;
                }

                // Width and depth may be left empty, but a value below zero is rejected; the
                // browser's min attribute is only a hint.
                if (EditWidthFeet.HasValue && EditWidthFeet.Value < 0)
                {
                    ModalError = "Width cannot be negative.";
                    return;
                }

                if (EditDepthFeet.HasValue && EditDepthFeet.Value < 0)
                {
                    ModalError = "Depth cannot be negative.";
                    return;
                }

                Location entity;

                // A new location is added with its workspace and creation time. An existing one is
                // loaded again by Id and workspace; FirstAsync throws if it no longer matches, and
                // the catch shows that as ModalError.
                if (EditTarget == null)
                {
                    entity = new Location
                    {
                        WorkspaceId = wid.Value,
                        CreatedUtc = DateTime.UtcNow
                    };

                    db.Locations.Add(entity);
                }
                else
                {
                    entity = await db.Locations
                        .FirstAsync(x => x.Id == EditTarget.Id && x.WorkspaceId == wid.Value);
                }

                entity.LocationCode = code;
                // Blank text fields are stored as null, not as empty strings, which is what the
                // table's IsNullOrWhiteSpace checks expect.
                entity.Type = string.IsNullOrWhiteSpace(EditType) ? null : EditType.Trim();
                entity.PricingTier = string.IsNullOrWhiteSpace(EditPricingTier) ? null : EditPricingTier.Trim();
                entity.SortOrder = EditSortOrder;
                entity.DefaultMonthlyRent = EditDefaultMonthlyRent;
                entity.WidthFeet = EditWidthFeet;
                entity.DepthFeet = EditDepthFeet;
                entity.Notes = string.IsNullOrWhiteSpace(EditNotes) ? null : EditNotes.Trim();
                entity.IsActive = EditIsActive;

                // With map access, the map fields come from the buffer, trimmed, with blanks
                // stored as null. Without it, ShowOnMap and all layout fields are cleared, so
                // saving a location under a plan without map access removes any map setup it
                // already had.
                if (HasMapAccess)
                {
                    entity.ShowOnMap = EditShowOnMap;
                    entity.LayoutLabel = string.IsNullOrWhiteSpace(EditLayoutLabel) ? null : EditLayoutLabel.Trim();
                    entity.LayoutStatus = string.IsNullOrWhiteSpace(EditLayoutStatus) ? null : EditLayoutStatus.Trim();
                    entity.LayoutShape = string.IsNullOrWhiteSpace(EditLayoutShape) ? null : EditLayoutShape.Trim();
                }
                else
                {
                    entity.ShowOnMap = false;
                    entity.LayoutLabel = null;
                    entity.LayoutStatus = null;
                    entity.LayoutShape = null;
                }
                entity.UpdatedUtc = DateTime.UtcNow;

                await db.SaveChangesAsync();

                // The editor is closed before the reload, so a failure during LoadAsync appears as
                // PageError rather than in the closed dialog.
                ShowEditor = false;
                await LoadAsync();
            }
            catch (Exception ex)
            {
                ModalError = ex.GetBaseException().Message;
            }
            finally
            {
                LoadingState.Hide();
            }
        }

        /// <summary>
        /// Applies one price row to every location in its group: all matching locations receive the
        /// new type, tier and monthly rent. Validation failures return before the overlay appears,
        /// so only the database part runs inside the try and finally.
        /// </summary>
        private async Task SaveRentalPricingRowAsync(RentalPricingRow row)
        {
            PricingMessage = null;
            PricingMessageIsError = false;

            // Blank edits fall back to "Space" and "Standard", so clearing a type or tier input
            // regroups those locations under the default label.
            var newType = NormalizeRentalLabel(row.EditType, "Space");
            var newTier = NormalizeRentalLabel(row.EditTier, "Standard");

            if (string.IsNullOrWhiteSpace(newType))
            {
                PricingMessage = "Space type is required.";
                PricingMessageIsError = true;
                return;
            }

            if (string.IsNullOrWhiteSpace(newTier))
            {
                PricingMessage = "Pricing tier is required.";
                PricingMessageIsError = true;
                return;
            }

            // A negative rent is refused. An empty rent is allowed and sets every matching
            // location's rent to null.
            if (row.EditMonthlyRent.HasValue && row.EditMonthlyRent.Value < 0)
            {
                PricingMessage = "Monthly rent cannot be negative.";
                PricingMessageIsError = true;
                return;
            }

            IsPricingBusy = true;
            LoadingState.Show("Updating rental prices...");

            try
            {
                await using var db = await DbFactory.CreateDbContextAsync();

                var wid = await GetWorkspaceIdAsync(db);
                if (wid == null)
                {
                    PricingMessage = "Workspace not found.";
                    PricingMessageIsError = true;
                    return;
                }

                // Loads the whole workspace's locations and filters in memory, so the same
                // NormalizeRentalLabel rule used when grouping decides which rows belong to the
                // group.
                var allRows = await db.Locations
                    .Where(x => x.WorkspaceId == wid.Value)
                    .ToListAsync();

                // Matches on the row's original key, not on the edited values, ignoring case.
                // Example: renaming the row Booth/Standard to Booth/Premium still selects the
                // locations that were Booth/Standard when the page loaded, including those stored
                // with a blank type or tier.
                var matches = allRows
                    .Where(x =>
                        string.Equals(NormalizeRentalLabel(x.Type, "Space"), row.OriginalType, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(NormalizeRentalLabel(x.PricingTier, "Standard"), row.OriginalTier, StringComparison.OrdinalIgnoreCase))
                    .ToList();

                // Every match receives the same rent, so a group marked "Mixed prices" becomes
                // uniform after saving. Example: rents 100 and 120 saved with 110 become 110 and
                // 110.
                foreach (var location in matches)
                {
                    location.Type = newType;
                    location.PricingTier = newTier;
                    location.DefaultMonthlyRent = row.EditMonthlyRent;
                    location.UpdatedUtc = DateTime.UtcNow;
                }

                await db.SaveChangesAsync();

                // Example: three matches saved as Booth and Premium give "Updated 3 Booth /
                // Premium spaces."; a single match drops the plural "s".
                PricingMessage = $"Updated {matches.Count} {newType} / {newTier} space{(matches.Count == 1 ? "" : "s")}.";
                await LoadAsync();
            }
            catch (Exception ex)
            {
                PricingMessage = ex.GetBaseException().Message;
                PricingMessageIsError = true;
            }
            finally
            {
                IsPricingBusy = false;
                LoadingState.Hide();
            }
        }

        /// <summary>
        /// Validates the bulk form, generates a run of sequential codes, refuses the whole batch if
        /// any code already exists in the workspace, and otherwise inserts every space in one save.
        /// On success the dialog closes and the confirmation appears in the price card's message
        /// line.
        /// </summary>
        private async Task SaveAddRentalSpacesAsync()
        {
            AddRentalSpacesError = null;

            var type = NormalizeRentalLabel(NewSpaceType, "Space");
            var tier = NormalizeRentalLabel(NewPricingTier, "Standard");
            // Only trimmed; unlike SaveAsync this path does not uppercase, so a prefix "b-"
            // produces codes such as "b-001".
            var prefix = (NewCodePrefix ?? "").Trim();

            if (string.IsNullOrWhiteSpace(type))
            {
                AddRentalSpacesError = "Space type is required.";
                return;
            }

            if (string.IsNullOrWhiteSpace(tier))
            {
                AddRentalSpacesError = "Pricing tier is required.";
                return;
            }

            if (string.IsNullOrWhiteSpace(prefix))
            {
                AddRentalSpacesError = "Code prefix is required.";
                return;
            }

            // The upper limit of 200 matches the max attribute on the "How Many" input and the
            // clamp in NewSpaceCodePreview.
            if (NewSpaceCount < 1 || NewSpaceCount > 200)
            {
                AddRentalSpacesError = "Create between 1 and 200 spaces at a time.";
                return;
            }

            if (NewStartNumber < 1)
            {
                AddRentalSpacesError = "Start number must be 1 or higher.";
                return;
            }

            if (NewMonthlyRent.HasValue && NewMonthlyRent.Value < 0)
            {
                AddRentalSpacesError = "Monthly rent cannot be negative.";
                return;
            }

            if (NewWidthFeet.HasValue && NewWidthFeet.Value < 0)
            {
                AddRentalSpacesError = "Width cannot be negative.";
                return;
            }

            if (NewDepthFeet.HasValue && NewDepthFeet.Value < 0)
            {
                AddRentalSpacesError = "Depth cannot be negative.";
                return;
            }

            // Example: start 5, count 3, prefix "B-" gives B-005, B-006 and B-007.
            var codes = Enumerable.Range(NewStartNumber, NewSpaceCount)
                .Select(number => BuildLocationCode(prefix, number))
                .ToList();

            if (codes.Distinct(StringComparer.OrdinalIgnoreCase).Count() != codes.Count)
            {
                AddRentalSpacesError = "Generated location codes must be unique.";
                return;
            }

            LoadingState.Show("Creating rental spaces...");

            try
            {
                await using var db = await DbFactory.CreateDbContextAsync();

                var wid = await GetWorkspaceIdAsync(db);
                if (wid == null)
                {
                    AddRentalSpacesError = "Workspace not found.";
                    return;
                }

                // One query checks every generated code against the workspace; the comparison is
                // done by the database, with codes sent as a list.
                var existingCodes = await db.Locations
                    .AsNoTracking()
                    .Where(x => x.WorkspaceId == wid.Value && codes.Contains(x.LocationCode))
                    .Select(x => x.LocationCode)
                    .ToListAsync();

                // Lists at most six clashing codes. Example: eight clashes show the first six,
                // then "...", then the period.
                if (existingCodes.Count > 0)
                {
                    AddRentalSpacesError = "These location codes already exist: " +
                                           string.Join(", ", existingCodes.Take(6)) +
                                           (existingCodes.Count > 6 ? "..." : "") +
                                           ".";
                    return;
                }

                // One timestamp is used for the whole batch, so every created row has identical
                // CreatedUtc and UpdatedUtc.
                var now = DateTime.UtcNow;

                foreach (var code in codes)
                {
                    // Without map access each new space is hidden from the map with empty layout
                    // fields. With access, its map label defaults to its code, status to
                    // "Available" and shape to "Rect", the same defaults that OpenAdd uses.
                    db.Locations.Add(new Location
                    {
                        WorkspaceId = wid.Value,
                        LocationCode = code,
                        Type = type,
                        PricingTier = tier,
                        DefaultMonthlyRent = NewMonthlyRent,
                        WidthFeet = NewWidthFeet,
                        DepthFeet = NewDepthFeet,
                        IsActive = NewIsActive,
                        ShowOnMap = HasMapAccess && NewShowOnMap,
                        LayoutLabel = HasMapAccess ? code : null,
                        LayoutStatus = HasMapAccess ? "Available" : null,
                        LayoutShape = HasMapAccess ? "Rect" : null,
                        CreatedUtc = now,
                        UpdatedUtc = now
                    });
                }

                // A single SaveChangesAsync writes the whole batch, which EF Core runs in one
                // transaction by default on relational providers.
                await db.SaveChangesAsync();

                // The confirmation goes to the price card rather than the dialog, because the
                // dialog is closed on the next line; after the reload the card exists, since the
                // batch just created at least one row.
                PricingMessage = $"Created {codes.Count} {type} / {tier} space{(codes.Count == 1 ? "" : "s")}.";
                PricingMessageIsError = false;
                ShowAddRentalSpaces = false;

                await LoadAsync();
            }
            catch (Exception ex)
            {
                AddRentalSpacesError = ex.GetBaseException().Message;
            }
            finally
            {
                LoadingState.Hide();
            }
        }

        /// <summary>
        /// Deletes the location chosen by AskDelete from the resolved workspace and reloads. The
        /// early return for a missing target sits inside the try, so the overlay shown above is
        /// still hidden in finally.
        /// </summary>
        private async Task DeleteAsync()
        {
            DeleteError = null;
            LoadingState.Show("Deleting location...");

            try
            {
                if (DeleteTarget == null) return;

                await using var db = await DbFactory.CreateDbContextAsync();

                var wid = await GetWorkspaceIdAsync(db);
                if (wid == null)
                {
                    DeleteError = "Workspace not found.";
                    return;
                }

                // Matching on both Id and workspace keeps the delete inside the current workspace;
                // a row that was removed or moved meanwhile is reported as not found.
                var entity = await db.Locations
                    .FirstOrDefaultAsync(x => x.Id == DeleteTarget.Id && x.WorkspaceId == wid.Value);

                if (entity == null)
                {
                    DeleteError = "Location was not found.";
                    return;
                }

                db.Locations.Remove(entity);
                await db.SaveChangesAsync();

                // Closed only after a successful delete; on failure the dialog stays open and
                // shows DeleteError.
                ShowDeleteConfirm = false;
                DeleteTarget = null;

                await LoadAsync();
            }
            catch (Exception ex)
            {
                DeleteError = ex.GetBaseException().Message;
            }
            finally
            {
                LoadingState.Hide();
            }
        }

        /// <summary>
        /// Builds the whole page by hand with fixed sequence numbers, which the renderer uses to
        /// match elements between renders. Each helper opens a region with its own numbering from
        /// zero, so the number passed to it only has to be unique among its siblings here. Branches
        /// that render different content use different numbers so the differ does not mistake one
        /// for the other.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Owner Locations | Dorderex")));
            builder.CloseComponent();

            // Inserts the page's style block as raw markup on every render.
            builder.AddMarkupContent(4, PageStyles);

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "db-shell");

            builder.OpenElement(7, "section");
            builder.AddAttribute(8, "class", "pg-hero");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "pg-hero-row");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "pg-hero-left");
            builder.OpenElement(13, "a");
            builder.AddAttribute(14, "class", "vm-back-link");
            // BuildOwnerUrl keeps the workspaceId query value on the back link.
            builder.AddAttribute(15, "href", BuildOwnerUrl("/owner/vendors"));
            builder.AddMarkupContent(16, "<i class=\"bi bi-arrow-left\"></i>\n");
            builder.AddMarkupContent(17, "<span>Back to Vendor Management</span>");
            builder.CloseElement();
            builder.AddMarkupContent(19, "<div><p class=\"pg-sub\">Manage booth, shelf, wall, and case locations with pricing tiers, dimensions, default rent, and public booth preview visibility.</p></div>");
            builder.CloseElement();

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "pg-hero-actions");
            // With map access these are real links. Without it, the same buttons appear as
            // disabled spans, so the layout of the action row stays the same.
            if (HasMapAccess)
            {
                builder.OpenElement(23, "a");
                builder.AddAttribute(24, "href", BuildOwnerUrl("/owner/locations/layout"));
                builder.AddAttribute(25, "class", "st-btn st-btn-outline");
                builder.AddMarkupContent(26, "<i class=\"bi bi-grid-3x3-gap me-2\"></i>Layout Board");
                builder.CloseElement();

                builder.OpenElement(27, "a");
                builder.AddAttribute(28, "href", GetPublicMapUrl());
                builder.AddAttribute(29, "class", "st-btn st-btn-outline");
                builder.AddAttribute(30, "target", "_blank");
                builder.AddAttribute(31, "rel", "noopener noreferrer");
                builder.AddMarkupContent(32, "<i class=\"bi bi-map me-2\"></i>Public Booth Preview");
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(33, "<span class=\"st-btn st-btn-outline is-disabled\" title=\"Available with Essential and higher\"><i class=\"bi bi-grid-3x3-gap me-2\"></i>Layout Board</span>");
                builder.AddMarkupContent(34, "<span class=\"st-btn st-btn-outline is-disabled\" title=\"Available with Essential and higher\"><i class=\"bi bi-map me-2\"></i>Public Booth Preview</span>");
            }
            builder.OpenElement(35, "button");
            builder.AddAttribute(36, "class", "st-btn st-btn-primary");
            builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAdd));
            builder.AddMarkupContent(38, "<i class=\"bi bi-plus-lg me-2\"></i>Add Location");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            if (!HasMapAccess)
            {
                builder.AddMarkupContent(39, "<div class=\"pg-hero-upgrade-note\">Layout board and public booth preview are included with Essential and higher.</div>");
            }
            builder.CloseElement();

            // Shown whenever the loaded slug is blank, which is also the case after a failed load,
            // since the slug is then never set.
            if (string.IsNullOrWhiteSpace(WorkspacePublicSlug))
            {
                builder.AddMarkupContent(40,
                    "<div class=\"st-card p-3 mb-3\" style=\"border-color: rgba(250,204,21,0.35); background: rgba(250,204,21,0.08);\">" +
                    "<div style=\"font-weight:900; color: rgba(234,242,255,0.95);\">Public map not available</div>" +
                    "<div class=\"st-muted mt-2\">Set a public slug in workspace settings to enable your public map URL.</div></div>");
            }

            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "ol-summary");
            // Every card counts over Items. "With Rent Set" counts only rents above zero, so a
            // stored rent of 0 is counted neither there nor anywhere else; "With Dimensions" needs
            // both width and depth.
            RenderSummaryCard(builder, 43, "Total Locations", Items.Count);
            RenderSummaryCard(builder, 50, "Active", Items.Count(x => x.IsActive));
            RenderSummaryCard(builder, 57, "Inactive", Items.Count(x => !x.IsActive));
            RenderSummaryCard(builder, 64, "On Public Map", Items.Count(x => x.ShowOnMap));
            RenderSummaryCard(builder, 71, "With Rent Set", Items.Count(x => x.DefaultMonthlyRent.HasValue && x.DefaultMonthlyRent.Value > 0));
            RenderSummaryCard(builder, 78, "With Dimensions", Items.Count(x => x.WidthFeet.HasValue && x.DepthFeet.HasValue));
            builder.CloseElement();

            // The pricing card, including its "Add Spaces" button, only renders once at least one
            // location exists, so an empty workspace can only start through "Add Location".
            if (RentalPricingRows.Count > 0)
            {
                builder.OpenElement(84, "div");
                builder.AddAttribute(85, "class", "ol-public-pricing-toggle-card");
                builder.AddMarkupContent(86, "<div><div class=\"ol-tier-title\">Public Rental Pricing</div><div class=\"ol-pricing-info\">Show a clean pricing table on the public map and vendor application pages using the monthly rent values below.</div></div>");
                builder.OpenElement(87, "label");
                builder.AddAttribute(88, "class", "ol-public-pricing-toggle");
                builder.OpenElement(89, "input");
                builder.AddAttribute(90, "type", "checkbox");
                builder.AddAttribute(91, "class", "form-check-input");
                // checked reflects the stored flag, and the handler saves straight away; there is
                // no separate save step for this setting.
                builder.AddAttribute(92, "checked", ShowPublicSpacePricing);
                builder.AddAttribute(93, "disabled", IsPricingBusy);
                builder.AddAttribute(94, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, TogglePublicSpacePricingAsync));
                builder.CloseElement();
                builder.OpenElement(96, "span");
                builder.AddContent(97, ShowPublicSpacePricing ? "Visible publicly" : "Hidden publicly");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(98, "div");
                // Picks the info text colour by host through IsPublicOwnerContext.
                builder.AddAttribute(99, "class", "ol-tier-card " + (IsPublicOwnerContext ? "ol-public-context" : "ol-dorderex-context"));
                builder.OpenElement(100, "div");
                builder.AddAttribute(101, "class", "ol-pricing-head");
                builder.AddMarkupContent(102, "<div><div class=\"ol-tier-title\">Rental Price Setup</div><div class=\"ol-pricing-info\">Maintain owner-managed monthly rent for booths, walls, cases, tables, shelves, and other market spaces. Saving a row updates every matching space.</div></div>");
                builder.OpenElement(103, "div");
                builder.AddAttribute(104, "class", "ol-pricing-head-actions");
                builder.AddMarkupContent(105, "<span class=\"ol-pricing-note\"><i class=\"bi bi-cash-coin\"></i>Offline payment</span>");
                builder.OpenElement(106, "button");
                builder.AddAttribute(107, "type", "button");
                builder.AddAttribute(108, "class", "st-btn st-btn-primary");
                builder.AddAttribute(109, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAddRentalSpaces));
                builder.AddMarkupContent(110, "<i class=\"bi bi-plus-lg me-2\"></i>Add Spaces");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // Shows whichever message the last pricing toggle, row save or bulk creation
                // wrote.
                if (!string.IsNullOrWhiteSpace(PricingMessage))
                {
                    builder.OpenElement(111, "div");
                    builder.AddAttribute(112, "class", "ol-pricing-alert " + (PricingMessageIsError ? "error" : "success"));
                    builder.AddContent(113, PricingMessage);
                    builder.CloseElement();
                }

                // The shared table component receives the price rows as its child content,
                // rendered by RenderPricingTable.
                builder.OpenComponent<DorderexTable>(114);
                builder.AddAttribute(115, "ChildContent", (RenderFragment)RenderPricingTable);
                builder.CloseComponent();
                builder.CloseElement();
            }

            // PageError is rendered above the table, so a load failure still shows the empty state
            // or the last list underneath it.
            if (!string.IsNullOrWhiteSpace(PageError))
            {
                builder.OpenElement(170, "div");
                builder.AddAttribute(171, "class", "st-card p-3 mb-3");
                builder.AddAttribute(172, "style", "border-color: rgba(239,68,68,0.35); background: rgba(239,68,68,0.08);");
                builder.AddMarkupContent(173, "<div style=\"font-weight:900; color: rgba(234,242,255,0.95);\">Error</div>");
                builder.OpenElement(174, "div");
                builder.AddAttribute(175, "class", "st-muted mt-2");
                builder.AddContent(176, PageError);
                builder.CloseElement();
                builder.CloseElement();
            }

            // Loading text, the empty prompt and the table are exclusive, checked in that order.
            if (IsLoading)
            {
                builder.AddMarkupContent(177, "<div class=\"st-muted\">Loading locations...</div>");
            }
            else if (Items.Count == 0)
            {
                builder.OpenElement(178, "div");
                builder.AddAttribute(179, "class", "ol-empty");
                builder.AddMarkupContent(180, "<div class=\"ol-empty-title\">No locations yet</div>");
                builder.AddMarkupContent(181, "<div class=\"ol-empty-sub\">Add your first booth, shelf, wall, or case location so vendor assignments, dimensions, rent pricing, and public map visibility can be managed more cleanly.</div>");
                builder.OpenElement(182, "button");
                builder.AddAttribute(183, "class", "st-btn st-btn-primary");
                builder.AddAttribute(184, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAdd));
                builder.AddContent(185, "Add First Location");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenComponent<DorderexTable>(186);
                builder.AddAttribute(187, "ChildContent", (RenderFragment)RenderLocationsTable);
                builder.CloseComponent();
            }

            builder.CloseElement();

            // These datalists give suggestions, by id, to both the price editor inputs and the
            // modal text fields; they are built from the same options the dialogs prefill from.
            builder.OpenElement(275, "datalist");
            builder.AddAttribute(276, "id", "spaceTypeOptions");
            foreach (var option in SpaceTypeOptions)
            {
                builder.OpenElement(277, "option");
                builder.AddAttribute(278, "value", option);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(280, "datalist");
            builder.AddAttribute(281, "id", "pricingTierOptions");
            foreach (var option in PricingTierOptions)
            {
                builder.OpenElement(282, "option");
                builder.AddAttribute(283, "value", option);
                builder.CloseElement();
            }
            builder.CloseElement();

            // Dialogs are rendered last so their overlays sit after the page content in the
            // markup.
            if (ShowEditor)
                RenderEditor(builder);

            if (ShowAddRentalSpaces)
                RenderAddRentalSpaces(builder);

            if (ShowDeleteConfirm)
                RenderDeleteConfirm(builder);
        }

        /// <summary>
        /// One table row per price group. The type, tier and rent inputs write straight into that
        /// row's object, and Save applies them through SaveRentalPricingRowAsync.
        /// </summary>
        private void RenderPricingTable(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(116, "<thead><tr><th>Space Type</th><th>Pricing Tier</th><th>Monthly Rent</th><th>Spaces</th><th>Public Map</th><th>Example Codes</th><th class=\"text-end\">Apply</th></tr></thead>");
            builder.OpenElement(117, "tbody");

            foreach (var row in RentalPricingRows)
            {
                builder.OpenElement(118, "tr");

                builder.OpenElement(119, "td");
                builder.OpenElement(120, "input");
                builder.AddAttribute(121, "class", "form-control st-input ol-pricing-input");
                builder.AddAttribute(122, "list", "spaceTypeOptions");
                builder.AddAttribute(123, "value", BindConverter.FormatValue(row.EditType));
                // The binder assigns the text as typed; trimming and the blank fallback happen
                // only when the row is saved.
                builder.AddAttribute(124, "onchange", EventCallback.Factory.CreateBinder(this, value => row.EditType = value!, row.EditType));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(126, "td");
                builder.OpenElement(127, "input");
                builder.AddAttribute(128, "class", "form-control st-input ol-pricing-input");
                builder.AddAttribute(129, "list", "pricingTierOptions");
                builder.AddAttribute(130, "value", BindConverter.FormatValue(row.EditTier));
                builder.AddAttribute(131, "onchange", EventCallback.Factory.CreateBinder(this, value => row.EditTier = value!, row.EditTier));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(133, "td");
                // For a mixed group the rent input is empty, because RebuildRentalPricingRows
                // leaves EditMonthlyRent null there; saving it empty sets every matching rent to
                // null.
                if (row.HasMixedRent)
                {
                    builder.AddMarkupContent(134, "<div class=\"st-muted small mb-1\">Mixed prices</div>");
                }
                builder.OpenElement(135, "input");
                builder.AddAttribute(136, "class", "form-control st-input ol-pricing-input");
                builder.AddAttribute(137, "type", "number");
                builder.AddAttribute(138, "min", "0");
                builder.AddAttribute(139, "step", "0.01");
                // Invariant culture keeps the decimal point as ".", which number inputs require,
                // whatever the server culture is.
                builder.AddAttribute(140, "value", BindConverter.FormatValue(row.EditMonthlyRent, CultureInfo.InvariantCulture));
                builder.AddAttribute(141, "onchange", EventCallback.Factory.CreateBinder(this, value => row.EditMonthlyRent = value, row.EditMonthlyRent, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(143, "td");
                builder.AddContent(144, row.TotalCount);
                builder.OpenElement(146, "div");
                builder.AddAttribute(147, "class", "st-muted small");
                builder.AddContent(148, row.ActiveCount);
                builder.AddContent(149, " active");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(151, "td");
                builder.AddContent(152, row.PublicCount);
                builder.AddMarkupContent(153, " shown");
                builder.OpenElement(154, "div");
                builder.AddAttribute(155, "class", "st-muted small");
                builder.AddContent(156, row.HiddenCount);
                builder.AddContent(157, " hidden");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(159, "td");
                builder.AddContent(160, row.Examples);
                builder.CloseElement();

                builder.OpenElement(162, "td");
                builder.AddAttribute(163, "class", "text-end");
                builder.OpenElement(164, "button");
                builder.AddAttribute(165, "type", "button");
                builder.AddAttribute(166, "class", "st-btn st-btn-primary ol-pricing-save");
                builder.AddAttribute(167, "disabled", IsPricingBusy);
                // Each Save button's lambda captures its own loop row, so it applies that row's
                // edits and original key.
                builder.AddAttribute(168, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SaveRentalPricingRowAsync(row)));
                builder.AddMarkupContent(169, "Save");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// One row per location. Several columns use responsive classes so that they only appear on
        /// large or extra-large screens, while the code, status and actions columns always show.
        /// </summary>
        private void RenderLocationsTable(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(188, "<thead><tr><th>Location</th><th class=\"d-none d-lg-table-cell\">Type</th><th class=\"d-none d-lg-table-cell\">Tier</th><th class=\"d-none d-xl-table-cell\">Size</th><th class=\"d-none d-xl-table-cell\">Sq Ft</th><th class=\"d-none d-xl-table-cell\">Map</th><th class=\"d-none d-xl-table-cell\">Default Rent</th><th>Status</th><th class=\"text-end\" style=\"width:126px;\">Actions</th></tr></thead>");
            builder.OpenElement(189, "tbody");

            foreach (var l in Items)
            {
                // Size and square feet are only shown when both dimensions are set; with only one,
                // both columns show a dash.
                var hasSize = l.WidthFeet.HasValue && l.DepthFeet.HasValue;

                builder.OpenElement(190, "tr");

                builder.OpenElement(191, "td");
                builder.OpenElement(192, "div");
                builder.AddAttribute(193, "class", "ol-row-code");
                builder.AddContent(194, l.LocationCode);
                builder.CloseElement();
                if (!string.IsNullOrWhiteSpace(l.Notes))
                {
                    builder.OpenElement(195, "div");
                    builder.AddAttribute(196, "class", "ol-row-sub");
                    builder.AddContent(197, l.Notes);
                    builder.CloseElement();
                }
                builder.OpenElement(198, "div");
                builder.AddAttribute(199, "class", "ol-meta");
                if (!string.IsNullOrWhiteSpace(l.Type))
                {
                    builder.OpenElement(200, "span");
                    builder.AddAttribute(201, "class", "ol-pill");
                    builder.AddContent(202, l.Type);
                    builder.CloseElement();
                }
                if (!string.IsNullOrWhiteSpace(l.PricingTier))
                {
                    builder.OpenElement(203, "span");
                    builder.AddAttribute(204, "class", "ol-pill");
                    builder.AddContent(205, l.PricingTier);
                    builder.CloseElement();
                }
                if (l.ShowOnMap)
                {
                    builder.AddMarkupContent(206, "<span class=\"ol-pill ol-pill-map\">Shown on map</span>");
                }
                if (!string.IsNullOrWhiteSpace(l.LayoutLabel))
                {
                    builder.OpenElement(207, "span");
                    builder.AddAttribute(208, "class", "ol-pill");
                    builder.AddContent(209, "Label: ");
                    builder.AddContent(210, l.LayoutLabel);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(212, "td");
                builder.AddAttribute(213, "class", "d-none d-lg-table-cell");
                builder.AddContent(214, !string.IsNullOrWhiteSpace(l.Type) ? l.Type : "—");
                builder.CloseElement();

                builder.OpenElement(216, "td");
                builder.AddAttribute(217, "class", "d-none d-lg-table-cell");
                builder.AddContent(218, !string.IsNullOrWhiteSpace(l.PricingTier) ? l.PricingTier : "—");
                builder.CloseElement();

                builder.OpenElement(220, "td");
                builder.AddAttribute(221, "class", "d-none d-xl-table-cell");
                // Example: width 10 and depth 8.5 show "10 × 8.5" here and "85" in the next
                // column.
                builder.AddContent(222, hasSize ? $"{l.WidthFeet:0.##} × {l.DepthFeet:0.##}" : "—");
                builder.CloseElement();

                builder.OpenElement(224, "td");
                builder.AddAttribute(225, "class", "d-none d-xl-table-cell");
                builder.AddContent(226, hasSize ? (l.WidthFeet!.Value * l.DepthFeet!.Value).ToString("0.##") : "—");
                builder.CloseElement();

                builder.OpenElement(228, "td");
                builder.AddAttribute(229, "class", "d-none d-xl-table-cell");
                if (l.ShowOnMap)
                {
                    builder.OpenElement(230, "div");
                    // Map label falls back to the location code, and map status falls back to
                    // "Visible" when blank.
                    builder.AddContent(231, !string.IsNullOrWhiteSpace(l.LayoutLabel) ? l.LayoutLabel : l.LocationCode);
                    builder.CloseElement();
                    builder.OpenElement(233, "div");
                    builder.AddAttribute(234, "class", "st-muted small");
                    builder.AddContent(235, !string.IsNullOrWhiteSpace(l.LayoutStatus) ? l.LayoutStatus : "Visible");
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(236, "<span class=\"st-muted\">Hidden</span>");
                }
                builder.CloseElement();

                builder.OpenElement(238, "td");
                builder.AddAttribute(239, "class", "d-none d-xl-table-cell");
                // A missing rent shows as zero in the server culture's currency format, so it
                // looks the same as a rent stored as 0.
                builder.AddContent(240, l.DefaultMonthlyRent.GetValueOrDefault().ToString("C"));
                builder.CloseElement();

                builder.OpenElement(242, "td");
                if (l.IsActive)
                {
                    builder.AddMarkupContent(243, "<span class=\"st-badge st-badge-ok\">Active</span>");
                }
                else
                {
                    builder.AddMarkupContent(244, "<span class=\"st-badge st-badge-danger\">Inactive</span>");
                }
                builder.CloseElement();

                builder.OpenElement(246, "td");
                builder.AddAttribute(247, "class", "text-end");
                builder.OpenElement(248, "div");
                builder.AddAttribute(249, "class", "ol-actions-icons");
                if (HasMapAccess)
                {
                    builder.OpenElement(250, "a");
                    builder.AddAttribute(251, "class", "st-icon-btn st-icon-btn-outline");
                    builder.AddAttribute(252, "href", GetPublicMapUrl());
                    builder.AddAttribute(253, "target", "_blank");
                    builder.AddAttribute(254, "rel", "noopener noreferrer");
                    builder.AddAttribute(255, "title", "Open public map");
                    builder.AddAttribute(256, "aria-label", "Open public map");
                    builder.AddMarkupContent(257, "<i class=\"bi bi-map\"></i>");
                    builder.CloseElement();
                }
                else
                {
                    builder.AddMarkupContent(258, "<span class=\"st-icon-btn st-icon-btn-outline is-disabled\" title=\"Available with Essential and higher\" aria-label=\"Public map locked\"><i class=\"bi bi-map\"></i></span>");
                }
                builder.OpenElement(259, "button");
                builder.AddAttribute(260, "type", "button");
                builder.AddAttribute(261, "class", "st-icon-btn st-icon-btn-outline");
                builder.AddAttribute(262, "title", "Edit location");
                builder.AddAttribute(263, "aria-label", "Edit location");
                // Passes the untracked instance from Items, which becomes EditTarget.
                builder.AddAttribute(264, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenEdit(l)));
                builder.AddMarkupContent(265, "<i class=\"bi bi-pencil-square\"></i>");
                builder.CloseElement();
                builder.OpenElement(267, "button");
                builder.AddAttribute(268, "type", "button");
                builder.AddAttribute(269, "class", "st-icon-btn st-icon-btn-danger");
                builder.AddAttribute(270, "title", "Delete location");
                builder.AddAttribute(271, "aria-label", "Delete location");
                builder.AddAttribute(272, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AskDelete(l)));
                builder.AddMarkupContent(273, "<i class=\"bi bi-trash3\"></i>");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Draws the single-location editor for both adding and editing; the title switches on
        /// EditTarget. Map fields and the public map checkbox only appear with map access, and
        /// SaveAsync also ignores the buffered map values without it.
        /// </summary>
        private void RenderEditor(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(284, "<div class=\"st-overlay\"></div>");
            builder.OpenElement(285, "div");
            builder.AddAttribute(286, "class", "st-modal ol-location-editor-modal");
            builder.AddAttribute(287, "role", "dialog");
            builder.AddAttribute(288, "aria-modal", "true");

            builder.OpenElement(289, "div");
            builder.AddAttribute(290, "class", "st-modal-header ol-location-editor-header");
            builder.OpenElement(291, "div");
            builder.OpenElement(292, "h5");
            builder.AddAttribute(293, "class", "st-modal-title");
            builder.AddContent(294, EditTarget == null ? "Add Location" : "Edit Location");
            builder.CloseElement();
            builder.AddMarkupContent(296, "<div class=\"st-modal-subtitle\">Set up a booth, shelf, wall, or case code with tier, dimensions, default rent, and public map options.</div>");
            builder.CloseElement();
            RenderModalClose(builder, 298, CloseEditor);
            builder.CloseElement();

            builder.OpenElement(305, "div");
            builder.AddAttribute(306, "class", "st-modal-body ol-location-editor-body");
            builder.OpenElement(307, "div");
            builder.AddAttribute(308, "class", "row g-3 ol-modal-grid");

            // Each text field gets its own region number, spaced widely enough that the helpers'
            // internal numbers never need to line up with the page's.
            RenderTextField(builder, 309, "col-md-6", "Location Code", EditLocationCode, value => EditLocationCode = value!);
            RenderTextField(builder, 317, "col-md-6", "Type", EditType, value => EditType = value, "spaceTypeOptions", "Booth, Shelf, Wall, Case");
            RenderTextField(builder, 327, "col-md-6", "Pricing Tier", EditPricingTier, value => EditPricingTier = value, "pricingTierOptions", "Standard, Premium, Deluxe");

            builder.OpenElement(337, "div");
            builder.AddAttribute(338, "class", "col-md-6");
            builder.AddMarkupContent(339, "<div class=\"st-label\">Sort Order</div>");
            builder.OpenElement(340, "input");
            builder.AddAttribute(341, "class", "form-control st-input");
            builder.AddAttribute(342, "type", "number");
            builder.AddAttribute(343, "step", "1");
            builder.AddAttribute(344, "value", BindConverter.FormatValue(EditSortOrder, CultureInfo.InvariantCulture));
            builder.AddAttribute(345, "onchange", EventCallback.Factory.CreateBinder(this, value => EditSortOrder = value, EditSortOrder, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            RenderDecimalField(builder, 347, "col-md-4", "Width (ft)", EditWidthFeet, value => EditWidthFeet = value);
            RenderDecimalField(builder, 358, "col-md-4", "Depth (ft)", EditDepthFeet, value => EditDepthFeet = value);
            RenderReadOnlyField(builder, 369, "col-md-4", "Square Feet", EditSquareFeetDisplay);
            RenderDecimalField(builder, 377, "col-md-6", "Default Rent", EditDefaultMonthlyRent, value => EditDefaultMonthlyRent = value);

            // Hidden without map access; even if the buffer held map values, SaveAsync would still
            // clear them on that plan.
            if (HasMapAccess)
            {
                RenderTextField(builder, 387, "col-md-6", "Map Label", EditLayoutLabel, value => EditLayoutLabel = value, placeholder: "Optional display label for public map");
                RenderTextField(builder, 395, "col-md-6", "Map Status", EditLayoutStatus, value => EditLayoutStatus = value, placeholder: "Available, Occupied, Reserved");
                RenderTextField(builder, 403, "col-md-6", "Map Shape", EditLayoutShape, value => EditLayoutShape = value, placeholder: "Rect");
            }

            builder.OpenElement(411, "div");
            builder.AddAttribute(412, "class", "col-12");
            builder.AddMarkupContent(413, "<div class=\"st-label\">Notes</div>");
            builder.OpenElement(414, "textarea");
            builder.AddAttribute(415, "class", "form-control st-input");
            builder.AddAttribute(416, "rows", "4");
            builder.AddAttribute(417, "value", BindConverter.FormatValue(EditNotes));
            builder.AddAttribute(418, "onchange", EventCallback.Factory.CreateBinder(this, value => EditNotes = value, EditNotes));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            RenderCheckField(builder, 420, "locActive", "Active", EditIsActive, value => EditIsActive = value);

            if (HasMapAccess)
            {
                RenderCheckField(builder, 432, "locShowOnMap", "Show on public map", EditShowOnMap, value => EditShowOnMap = value);
            }

            builder.CloseElement();

            if (!string.IsNullOrWhiteSpace(ModalError))
            {
                RenderFormAlert(builder, 444, "Fix the issue below", ModalError);
            }
            builder.CloseElement();

            // Cancel closes without saving; the confirm button awaits SaveAsync, which decides for
            // itself whether to close the dialog.
            RenderModalFooter(builder, 452, "st-modal-footer ol-location-editor-footer", CloseEditor, "st-btn st-btn-primary", "Save Location", SaveAsync);

            builder.CloseElement();
        }

        /// <summary>
        /// Draws the bulk creation dialog. The code preview updates as the prefix, start number and
        /// count inputs change, since each change re-renders the component.
        /// </summary>
        private void RenderAddRentalSpaces(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(465, "<div class=\"st-overlay\"></div>");
            builder.OpenElement(466, "div");
            builder.AddAttribute(467, "class", "st-modal ol-location-editor-modal");
            builder.AddAttribute(468, "role", "dialog");
            builder.AddAttribute(469, "aria-modal", "true");

            builder.OpenElement(470, "div");
            builder.AddAttribute(471, "class", "st-modal-header ol-location-editor-header");
            builder.AddMarkupContent(472, "<div><h5 class=\"st-modal-title\">Add Rental Spaces</h5><div class=\"st-modal-subtitle\">Create booth, wall, case, shelf, or table spots for the rental price setup.</div></div>");
            RenderModalClose(builder, 473, CloseAddRentalSpaces);
            builder.CloseElement();

            builder.OpenElement(480, "div");
            builder.AddAttribute(481, "class", "st-modal-body ol-location-editor-body");
            builder.OpenElement(482, "div");
            builder.AddAttribute(483, "class", "row g-3 ol-modal-grid");

            RenderTextField(builder, 484, "col-md-6", "Space Type", NewSpaceType, value => NewSpaceType = value!, "spaceTypeOptions", "Booth, Wall, Case, Table");
            RenderTextField(builder, 494, "col-md-6", "Pricing Tier", NewPricingTier, value => NewPricingTier = value!, "pricingTierOptions", "Standard, Premium, Deluxe");
            RenderDecimalField(builder, 504, "col-md-4", "Monthly Rent", NewMonthlyRent, value => NewMonthlyRent = value);
            // The max of 200 matches the server-side limit; the start number has no browser
            // maximum.
            RenderCountField(builder, 515, "col-md-4", "How Many", NewSpaceCount, value => NewSpaceCount = value, "200");
            RenderCountField(builder, 527, "col-md-4", "Start Number", NewStartNumber, value => NewStartNumber = value, null);
            RenderTextField(builder, 538, "col-md-6", "Code Prefix", NewCodePrefix, value => NewCodePrefix = value!, placeholder: "B-, W-, CASE-");
            // Read-only; its text comes from NewSpaceCodePreview and is never sent back.
            RenderReadOnlyField(builder, 547, "col-md-6", "Code Preview", NewSpaceCodePreview);
            RenderDecimalField(builder, 555, "col-md-6", "Width (ft)", NewWidthFeet, value => NewWidthFeet = value);
            RenderDecimalField(builder, 566, "col-md-6", "Depth (ft)", NewDepthFeet, value => NewDepthFeet = value);
            RenderCheckField(builder, 577, "newSpacesActive", "Active", NewIsActive, value => NewIsActive = value);

            if (HasMapAccess)
            {
                RenderCheckField(builder, 589, "newSpacesShowOnMap", "Show on public map", NewShowOnMap, value => NewShowOnMap = value);
            }

            builder.CloseElement();

            if (!string.IsNullOrWhiteSpace(AddRentalSpacesError))
            {
                RenderFormAlert(builder, 601, "Fix the issue below", AddRentalSpacesError);
            }
            builder.CloseElement();

            RenderModalFooter(builder, 609, "st-modal-footer ol-location-editor-footer", CloseAddRentalSpaces, "st-btn st-btn-primary", "Create Spaces", SaveAddRentalSpacesAsync);

            builder.CloseElement();
        }

        /// <summary>
        /// Confirmation dialog showing the target's code; DeleteAsync runs only from its confirm
        /// button.
        /// </summary>
        private void RenderDeleteConfirm(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(622, "<div class=\"st-overlay\"></div>");
            builder.OpenElement(623, "div");
            builder.AddAttribute(624, "class", "st-modal");
            builder.AddAttribute(625, "role", "dialog");
            builder.AddAttribute(626, "aria-modal", "true");

            builder.OpenElement(627, "div");
            builder.AddAttribute(628, "class", "st-modal-header");
            builder.AddMarkupContent(629, "<div><h5 class=\"st-modal-title\">Delete Location</h5><div class=\"st-modal-subtitle\">This will permanently remove this location record.</div></div>");
            RenderModalClose(builder, 630, CloseDeleteConfirm);
            builder.CloseElement();

            builder.OpenElement(637, "div");
            builder.AddAttribute(638, "class", "st-modal-body");
            builder.OpenElement(639, "div");
            builder.AddAttribute(640, "class", "st-delete-box");
            builder.OpenElement(641, "div");
            builder.AddAttribute(642, "class", "st-delete-name");
            builder.AddContent(643, DeleteTargetCode);
            builder.CloseElement();
            builder.AddMarkupContent(645, "<div class=\"st-muted\">Delete should only be used when a location was created by mistake.</div>");
            builder.CloseElement();

            if (!string.IsNullOrWhiteSpace(DeleteError))
            {
                RenderFormAlert(builder, 646, "Unable to delete location", DeleteError);
            }
            builder.CloseElement();

            RenderModalFooter(builder, 654, "st-modal-footer", CloseDeleteConfirm, "st-btn st-btn-danger", "Delete Location", DeleteAsync);

            builder.CloseElement();
        }

        /// <summary>
        /// A region gives each card its own sequence numbering, so the same helper can be called
        /// several times in a row.
        /// </summary>
        private static void RenderSummaryCard(RenderTreeBuilder builder, int sequence, string label, int value)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ol-summary-card");
            builder.AddMarkupContent(2, $"<div class=\"ol-summary-label\">{label}</div>");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "ol-summary-value");
            builder.AddContent(5, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Text input with optional datalist and placeholder. The binder hands the raw text to the
        /// setter on change, and SetUpdatesAttributeName tells the renderer that the browser edits
        /// "value", so the two stay in step.
        /// </summary>
        private void RenderTextField(RenderTreeBuilder builder, int sequence, string column, string label,
            string? value, Action<string?> setter, string? list = null, string? placeholder = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", column);
            builder.AddMarkupContent(2, $"<div class=\"st-label\">{label}</div>");
            builder.OpenElement(3, "input");
            builder.AddAttribute(4, "class", "form-control st-input");
            if (list != null)
                builder.AddAttribute(5, "list", list);
            if (placeholder != null)
                builder.AddAttribute(6, "placeholder", placeholder);
            builder.AddAttribute(7, "value", BindConverter.FormatValue(value));
            builder.AddAttribute(8, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The min of 0 and step of 0.01 are only browser hints; negative checks in the save
        /// methods are what actually refuse bad values. An empty input binds as null.
        /// </summary>
        private void RenderDecimalField(RenderTreeBuilder builder, int sequence, string column, string label,
            decimal? value, Action<decimal?> setter)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", column);
            builder.AddMarkupContent(2, $"<div class=\"st-label\">{label}</div>");
            builder.OpenElement(3, "input");
            builder.AddAttribute(4, "class", "form-control st-input");
            builder.AddAttribute(5, "type", "number");
            builder.AddAttribute(6, "step", "0.01");
            builder.AddAttribute(7, "min", "0");
            builder.AddAttribute(8, "value", BindConverter.FormatValue(value, CultureInfo.InvariantCulture));
            builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder(this, setter, value, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Whole-number input with a minimum of 1; the max attribute is added only when given,
        /// which is why the start number has none.
        /// </summary>
        private void RenderCountField(RenderTreeBuilder builder, int sequence, string column, string label,
            int value, Action<int> setter, string? max)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", column);
            builder.AddMarkupContent(2, $"<div class=\"st-label\">{label}</div>");
            builder.OpenElement(3, "input");
            builder.AddAttribute(4, "class", "form-control st-input");
            builder.AddAttribute(5, "type", "number");
            builder.AddAttribute(6, "step", "1");
            builder.AddAttribute(7, "min", "1");
            if (max != null)
                builder.AddAttribute(8, "max", max);
            builder.AddAttribute(9, "value", BindConverter.FormatValue(value, CultureInfo.InvariantCulture));
            builder.AddAttribute(10, "onchange", EventCallback.Factory.CreateBinder(this, setter, value, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Disabled and unbound, so it only reflects values computed elsewhere, such as square feet
        /// or the code preview.
        /// </summary>
        private static void RenderReadOnlyField(RenderTreeBuilder builder, int sequence, string column, string label, string value)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", column);
            builder.AddMarkupContent(2, $"<div class=\"st-label\">{label}</div>");
            builder.OpenElement(3, "input");
            builder.AddAttribute(4, "class", "form-control st-input");
            builder.AddAttribute(5, "value", value);
            builder.AddAttribute(6, "disabled");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The id links the label to the checkbox, so ids must be unique within a dialog. The
        /// binder and SetUpdatesAttributeName both use "checked" rather than "value".
        /// </summary>
        private void RenderCheckField(RenderTreeBuilder builder, int sequence, string id, string label, bool value, Action<bool> setter)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "ol-check");
            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "id", id);
            builder.AddAttribute(6, "type", "checkbox");
            builder.AddAttribute(7, "class", "form-check-input");
            builder.AddAttribute(8, "checked", BindConverter.FormatValue(value));
            builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddMarkupContent(10, $"<label for=\"{id}\">{label}</label>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The title is inserted as markup while the message is added as text content; callers pass
        /// only fixed titles here.
        /// </summary>
        private static void RenderFormAlert(RenderTreeBuilder builder, int sequence, string title, string? message)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "st-form-alert mt-3");
            builder.AddAttribute(2, "role", "alert");
            builder.AddMarkupContent(3, $"<div class=\"st-form-alert-title\">{title}</div>");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "st-form-alert-text");
            builder.AddContent(6, message);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Closing runs the given action only; the dialogs' state is reset by their Close methods.
        /// </summary>
        private void RenderModalClose(RenderTreeBuilder builder, int sequence, Action onClose)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", "st-modal-close");
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClose));
            builder.AddAttribute(4, "aria-label", "Close");
            builder.AddContent(5, "×");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Cancel runs a plain action, while the confirm button awaits the given task, and the
        /// component re-renders after it completes.
        /// </summary>
        private void RenderModalFooter(RenderTreeBuilder builder, int sequence, string footerClass, Action onCancel,
            string confirmClass, string confirmText, Func<Task> onConfirm)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", footerClass);
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "type", "button");
            builder.AddAttribute(4, "class", "st-btn st-btn-outline");
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onCancel));
            builder.AddContent(6, "Cancel");
            builder.CloseElement();
            builder.AddMarkupContent(7, " ");
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "type", "button");
            builder.AddAttribute(10, "class", confirmClass);
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onConfirm));
            builder.AddContent(12, confirmText);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Styles for this page only, inserted by BuildRenderTree. The media queries reduce the
        /// summary grid from six columns to three, two and then one as the screen narrows, and turn
        /// the editor dialogs into near full-screen sheets below 576 pixels.
        /// </summary>
        private const string PageStyles = """
            <style>
                .db-shell {
                    width: 100%;
                    max-width: 1475px;
                    margin: 0 auto;
                }

                .pg-hero {
                    padding: 4px 0 2px;
                    margin-bottom: 14px;
                }

                .pg-sub {
                    margin: 0;
                    color: rgba(234,242,255,.72);
                    font-weight: 760;
                    line-height: 1.5;
                    max-width: 74ch;
                }

                .pg-hero-row {
                    display: flex;
                    align-items: flex-start;
                    justify-content: space-between;
                    gap: 16px;
                    flex-wrap: wrap;
                }

                .pg-hero-left {
                    display: flex;
                    flex-direction: column;
                    gap: 6px;
                    max-width: 760px;
                }

                .pg-hero-actions {
                    display: flex;
                    align-items: center;
                    gap: 10px;
                    flex-wrap: wrap;
                }

                .pg-hero-upgrade-note {
                    margin-top: 10px;
                    color: rgba(234,242,255,.68);
                    font-weight: 800;
                    font-size: .88rem;
                    line-height: 1.4;
                }

                .vm-back-link {
                    display: inline-flex;
                    align-items: center;
                    gap: .4rem;
                    text-decoration: none;
                    color: rgba(234,242,255,.60);
                    font-size: .88rem;
                    font-weight: 800;
                    transition: color .15s ease, transform .15s ease;
                }

                    .vm-back-link i {
                        font-size: .85rem;
                        opacity: .75;
                        transition: transform .15s ease;
                    }

                    .vm-back-link:hover {
                        color: #fff;
                    }

                        .vm-back-link:hover i {
                            transform: translateX(-2px);
                            opacity: 1;
                        }

                .ol-summary {
                    display: grid;
                    grid-template-columns: repeat(6, minmax(0, 1fr));
                    gap: 10px;
                    margin-bottom: 14px;
                }

                .ol-summary-card {
                    border-radius: 16px;
                    background: rgba(255,255,255,0.05);
                    border: 1px solid rgba(255,255,255,0.12);
                    padding: 12px 14px;
                    box-shadow: 0 10px 26px rgba(0,0,0,.14);
                    min-width: 0;
                }

                .ol-summary-label {
                    font-size: .76rem;
                    font-weight: 900;
                    color: rgba(234,242,255,.60);
                    text-transform: uppercase;
                    letter-spacing: .06em;
                    margin-bottom: 6px;
                }

                .ol-summary-value {
                    font-size: 1.18rem;
                    font-weight: 950;
                    color: #fff;
                    line-height: 1.1;
                }

                .ol-empty {
                    border-radius: 16px;
                    border: 1px solid rgba(255,255,255,0.12);
                    background: rgba(255,255,255,0.04);
                    padding: 18px;
                }

                .ol-empty-title {
                    color: #fff;
                    font-weight: 900;
                    margin-bottom: 4px;
                }

                .ol-empty-sub {
                    color: rgba(234,242,255,.70);
                    font-weight: 760;
                    line-height: 1.45;
                    margin-bottom: 14px;
                }

                .ol-row-code {
                    font-weight: 900;
                    color: #fff;
                    line-height: 1.2;
                }

                .ol-row-sub {
                    color: rgba(234,242,255,.68);
                    font-weight: 760;
                    font-size: .9rem;
                    line-height: 1.35;
                    margin-top: 4px;
                }

                .ol-meta {
                    display: flex;
                    flex-wrap: wrap;
                    gap: 6px;
                    margin-top: 6px;
                }

                .ol-pill {
                    display: inline-flex;
                    align-items: center;
                    padding: 4px 8px;
                    border-radius: 999px;
                    border: 1px solid rgba(255,255,255,0.12);
                    background: rgba(255,255,255,0.05);
                    color: rgba(234,242,255,0.85);
                    font-size: .78rem;
                    font-weight: 800;
                    width: auto;
                }

                .ol-pill-map {
                    border-color: rgba(56,189,248,0.30);
                    background: rgba(56,189,248,0.12);
                    color: rgba(224,242,254,0.96);
                }

                .ol-tier-card {
                    border-radius: 16px;
                    background: rgba(10,18,38,.92);
                    border: 1px solid rgba(255,255,255,.10);
                    padding: 14px;
                    margin-bottom: 14px;
                    box-shadow: 0 10px 26px rgba(0,0,0,.25);
                }

                .ol-public-pricing-toggle-card {
                    display: flex;
                    align-items: center;
                    justify-content: space-between;
                    gap: 14px;
                    flex-wrap: wrap;
                    border-radius: 16px;
                    background: rgba(10,18,38,.92);
                    border: 1px solid rgba(96,165,250,.22);
                    padding: 14px;
                    margin-bottom: 14px;
                }

                .ol-public-pricing-toggle {
                    display: inline-flex;
                    align-items: center;
                    gap: 10px;
                    min-height: 42px;
                    padding: 9px 12px;
                    border-radius: 999px;
                    border: 1px solid rgba(148,163,184,.24);
                    background: rgba(15,23,42,.72);
                    color: rgba(234,242,255,.92);
                    font-weight: 900;
                    cursor: pointer;
                    white-space: nowrap;
                }

                    .ol-public-pricing-toggle input {
                        cursor: pointer;
                    }

                .ol-tier-title {
                    color: #fff;
                    font-weight: 900;
                    margin-bottom: 8px;
                }

                .ol-pricing-head {
                    display: flex;
                    align-items: flex-start;
                    justify-content: space-between;
                    gap: 14px;
                    flex-wrap: wrap;
                    margin-bottom: 12px;
                }

                .ol-pricing-head-actions {
                    display: flex;
                    align-items: center;
                    gap: 10px;
                    flex-wrap: wrap;
                    justify-content: flex-end;
                }

                .ol-pricing-info {
                    margin-top: 8px;
                    max-width: 78ch;
                    font-weight: 800;
                    font-size: .92rem;
                    line-height: 1.5;
                    padding: 10px 12px 10px 0;
                }

                .ol-dorderex-context .ol-pricing-info {
                    color: rgba(234,242,255,.82) !important;
                }

                .ol-public-context .ol-pricing-info {
                    color: #334155 !important;
                }

                .ol-pricing-muted {
                    color: #dbe7ff !important;
                    font-weight: 850;
                    font-size: .88rem;
                    line-height: 1.35;
                }

                .ol-pricing-note {
                    display: inline-flex;
                    align-items: center;
                    gap: 8px;
                    border-radius: 999px;
                    border: 1px solid rgba(251,191,36,.55);
                    background: rgba(120, 73, 8, .55);
                    color: #fff7d6 !important;
                    padding: 7px 10px;
                    font-size: .78rem;
                    font-weight: 950;
                    white-space: nowrap;
                    box-shadow: inset 0 1px 0 rgba(255,255,255,.10);
                }

                .ol-pricing-input {
                    max-width: 150px;
                    min-height: 38px;
                    font-weight: 900;
                }

                .ol-pricing-actions {
                    display: flex;
                    align-items: center;
                    justify-content: flex-end;
                    gap: 8px;
                    white-space: nowrap;
                }

                .ol-pricing-save {
                    min-height: 38px;
                    padding: .45rem .75rem;
                }

                .ol-pricing-alert {
                    border-radius: 14px;
                    padding: 10px 12px;
                    margin-bottom: 12px;
                    font-weight: 850;
                    line-height: 1.4;
                }

                    .ol-pricing-alert.success {
                        border: 1px solid rgba(34,197,94,.28);
                        background: rgba(34,197,94,.10);
                        color: #dcfce7;
                    }

                    .ol-pricing-alert.error {
                        border: 1px solid rgba(239,68,68,.32);
                        background: rgba(239,68,68,.10);
                        color: #fee2e2;
                    }

                .ol-actions-icons {
                    display: inline-flex;
                    gap: 6px;
                    justify-content: flex-end;
                    flex-wrap: nowrap;
                    white-space: nowrap;
                }

                .st-icon-btn {
                    width: 34px;
                    height: 34px;
                    min-width: 34px;
                    border-radius: 10px;
                    padding: 0;
                    display: inline-flex;
                    align-items: center;
                    justify-content: center;
                    border: 1px solid rgba(255,255,255,0.14);
                    background: rgba(255,255,255,0.04);
                    color: rgba(234,242,255,0.92);
                    transition: all .15s ease;
                    text-decoration: none;
                }

                    .st-icon-btn:hover {
                        background: rgba(255,255,255,0.07);
                        border-color: rgba(56,189,248,0.35);
                        color: #fff;
                        transform: translateY(-1px);
                    }

                    .st-icon-btn i {
                        font-size: .95rem;
                        line-height: 1;
                    }

                .st-icon-btn-outline {
                    border-color: rgba(255,255,255,0.14);
                }

                .st-icon-btn-danger {
                    border-color: rgba(248,113,113,0.26);
                    background: rgba(127,29,29,0.22);
                    color: rgba(254,226,226,0.96);
                }

                    .st-icon-btn-danger:hover {
                        border-color: rgba(248,113,113,0.40);
                        background: rgba(127,29,29,0.32);
                        color: #fff;
                    }

                .st-form-alert {
                    border: 1px solid rgba(239, 68, 68, 0.35);
                    background: rgba(239, 68, 68, 0.08);
                    border-radius: 10px;
                    padding: 12px 14px;
                }

                .st-form-alert-title {
                    font-weight: 900;
                    color: rgba(234, 242, 255, 0.95);
                    font-size: 0.95rem;
                    margin-bottom: 4px;
                }

                .st-form-alert-text {
                    color: rgba(234, 242, 255, 0.75);
                    font-weight: 700;
                    font-size: 0.9rem;
                }

                .ol-modal-grid .st-label {
                    margin-bottom: 6px;
                }

                .ol-check {
                    display: flex;
                    align-items: center;
                    gap: 10px;
                    margin-top: 2px;
                }

                    .ol-check label {
                        margin: 0;
                        font-weight: 800;
                        cursor: pointer;
                    }

                    .ol-check input {
                        cursor: pointer;
                    }

                .st-delete-box {
                    border-radius: 14px;
                    border: 1px solid rgba(239,68,68,0.26);
                    background: rgba(239,68,68,0.08);
                    padding: 14px;
                }

                .st-delete-name {
                    font-weight: 900;
                    color: rgba(234,242,255,0.95);
                    margin-bottom: 4px;
                }

                .is-disabled {
                    opacity: .5;
                    cursor: not-allowed;
                    pointer-events: none;
                }

                .st-btn.is-disabled {
                    background: rgba(255,255,255,.035);
                    border-color: rgba(255,255,255,.10);
                    color: rgba(234,242,255,.62);
                    transform: none !important;
                }

                .st-icon-btn.is-disabled {
                    background: rgba(255,255,255,.035);
                    border-color: rgba(255,255,255,.10);
                    color: rgba(234,242,255,.55);
                    transform: none !important;
                }

                .ol-location-editor-header {
                    flex: 0 0 auto;
                }

                .ol-location-editor-modal {
                    position: fixed;
                    top: clamp(20px, 5vh, 70px);
                    left: 50%;
                    transform: translateX(-50%);
                    margin: 0;
                    width: min(920px, calc(100vw - 40px));
                    max-width: 920px;
                    max-height: calc(100vh - 40px);
                    display: flex;
                    flex-direction: column;
                    overflow: hidden;
                    padding: 0 !important;
                }

                .ol-location-editor-body {
                    flex: 1 1 auto;
                    overflow-y: auto;
                    overflow-x: hidden;
                    min-height: 0;
                    padding-bottom: 12px;
                    -webkit-overflow-scrolling: touch;
                }

                .ol-location-editor-footer {
                    flex: 0 0 auto;
                    display: flex;
                    justify-content: flex-end;
                    gap: 10px;
                    margin: 0 !important;
                    padding: 12px 14px;
                    background: rgba(10,18,38,0.98);
                    backdrop-filter: blur(6px);
                    border-top: 1px solid var(--st-border, rgba(255,255,255,.10));
                }

                    .ol-location-editor-footer .st-btn {
                        margin-bottom: 0 !important;
                    }

                @media (max-width: 1200px) {
                    .ol-summary {
                        grid-template-columns: repeat(3, minmax(0, 1fr));
                    }
                }

                @media (max-width: 980px) {
                    .ol-summary {
                        grid-template-columns: repeat(2, minmax(0, 1fr));
                    }
                }

                @media (max-width: 767.98px) {
                    .pg-hero-actions {
                        width: 100%;
                    }
                }

                @media (max-width: 560px) {
                    .ol-summary {
                        grid-template-columns: 1fr;
                    }
                }

                @media (max-width: 575.98px) {
                    .ol-location-editor-modal {
                        top: 8px !important;
                        left: 50% !important;
                        bottom: 0 !important;
                        width: calc(100vw - 16px) !important;
                        max-width: calc(100vw - 16px) !important;
                        height: calc(100dvh - 8px) !important;
                        max-height: none !important;
                        transform: translateX(-50%) !important;
                        border-radius: 18px 18px 0 0 !important;
                        padding: 0 !important;
                        margin: 0 !important;
                        overflow: hidden !important;
                    }

                    .ol-location-editor-footer {
                        display: flex;
                        gap: 8px;
                        padding: 12px !important;
                    }

                        .ol-location-editor-footer .st-btn {
                            flex: 1 1 0;
                            width: 100% !important;
                            justify-content: center;
                            margin: 0 !important;
                        }
                }

                .ol-tier-card,
                .ol-pricing-head,
                .ol-pricing-head > div,
                .ol-pricing-info {
                    opacity: 1 !important;
                    filter: none !important;
                }
            </style>
            """;

        /// <summary>
        /// One editable price group produced by RebuildRentalPricingRows. The Original values are
        /// the group key used to find locations when saving; the Edit values are what the inputs
        /// change.
        /// </summary>
        private sealed class RentalPricingRow
        {
            /// <summary>
            /// Kept unchanged after creation, so a renamed row still updates the locations it was
            /// built from.
            /// </summary>
            public string OriginalType { get; set; } = "";
            public string OriginalTier { get; set; } = "";
            public string Type { get; set; } = "";
            public string Tier { get; set; } = "";
            /// <summary>
            /// Bound to the table inputs and normalized only when the row is saved.
            /// </summary>
            public string EditType { get; set; } = "";
            public string EditTier { get; set; } = "";
            /// <summary>
            /// Null both when the group has no rent and when rents are mixed; HasMixedRent tells
            /// the two cases apart.
            /// </summary>
            public decimal? EditMonthlyRent { get; set; }
            public bool HasMixedRent { get; set; }
            /// <summary>
            /// Counts over the group's locations; PublicCount and HiddenCount always add up to
            /// TotalCount.
            /// </summary>
            public int TotalCount { get; set; }
            public int ActiveCount { get; set; }
            public int PublicCount { get; set; }
            public int HiddenCount { get; set; }
            public string Examples { get; set; } = "";
        }

        /// <summary>
        /// Render mode attribute applied to Locations above, selecting interactive server
        /// rendering.
        /// </summary>
        private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
        {
            public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
        }
    }
}
