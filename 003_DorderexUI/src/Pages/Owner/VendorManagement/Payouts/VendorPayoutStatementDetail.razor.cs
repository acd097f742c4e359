/*
 * Shows one vendor payout statement and its lines, limited to the signed-in user's workspace, and
 * lets the user move it from Draft to Finalized to Paid, or cancel it. OnInitializedAsync either
 * redirects in local mode or calls LoadAsync, which goes from the identity claim to the app user,
 * then to the workspace, then to the statement and its lines. Each action first checks the loaded
 * status through the Is* flags and then hands a lambda to ExecuteUpdateAsync. That method opens a
 * fresh context, applies the change and reloads the page state on success.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Dorderex.Core.AppMode;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Layout.Owner;
using System.Security.Claims;

namespace Dorderex.UI.Pages.Owner.VendorManagement.Payouts
{
    [Authorize]
    [Layout(typeof(OwnerPortalLayout))]
    [Route("/owner/vendors/payouts/{Id:long}")]
    public partial class VendorPayoutStatementDetail : ComponentBase
    {
        /// <summary>
        /// Bound from the route segment; the long constraint means a non-numeric segment does not
        /// match this page.
        /// </summary>
        [Parameter] public long Id { get; set; }

        [Inject] private IAppMode AppMode { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;
        [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; } = default!;
        [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;

        /// <summary>
        /// Starts true and is cleared only in LoadAsync's finally block, so the local-mode redirect
        /// path leaves it true.
        /// </summary>
        private bool IsLoading = true;
        private bool IsSaving;
        private bool SaveSucceeded;
        private string? SaveMessage;
        private string? ErrorMessage;

        private VendorPayoutStatement? Statement;
        private List<VendorPayoutStatementLine> Lines = new();

        /// <summary>
        /// Editable copies of the payment fields, seeded by LoadAsync; MarkPaidAsync is the only
        /// code that writes them back.
        /// </summary>
        private string? PaymentMethod;
        private string? PaymentReference;

        /// <summary>
        /// The comparison ignores case; while no statement is loaded, all four flags are false
        /// because a null status never equals a literal.
        /// </summary>
        private bool IsDraft => string.Equals(Statement?.Status, "Draft", StringComparison.OrdinalIgnoreCase);
        private bool IsFinalized => string.Equals(Statement?.Status, "Finalized", StringComparison.OrdinalIgnoreCase);
        private bool IsPaid => string.Equals(Statement?.Status, "Paid", StringComparison.OrdinalIgnoreCase);
        private bool IsCancelled => string.Equals(Statement?.Status, "Cancelled", StringComparison.OrdinalIgnoreCase);

        protected override async Task OnInitializedAsync()
        {
            // In local mode the page forces a full reload to /owner and loads no data.
            if (AppMode.IsLocal)
            {
                Nav.NavigateTo("/owner", true);
                return;
            }

            await LoadAsync();
        }

        private async Task LoadAsync()
        {
            // Everything is reset before each load so a failed reload never shows a stale
            // statement; each early return below leaves Statement null with only ErrorMessage set.
            IsLoading = true;
            ErrorMessage = null;
            Statement = null;
            Lines.Clear();

            try
            {
                var authState = await AuthStateProvider.GetAuthenticationStateAsync();
                var user = authState.User;

                if (user == null || user.Identity?.IsAuthenticated != true)
                {
                    ErrorMessage = "You must be signed in to view this statement.";
                    return;
                }

                var userId = user.FindFirstValue(ClaimTypes.NameIdentifier);
                if (string.IsNullOrWhiteSpace(userId))
                {
                    ErrorMessage = "User context could not be loaded.";
                    return;
                }

                await using var db = await DbFactory.CreateDbContextAsync();

                var appUser = await db.Users
                    .AsNoTracking()
                    .FirstOrDefaultAsync(x => x.Id == userId);

                // An empty Guid is treated the same as having no workspace.
                if (appUser == null || appUser.WorkspaceId == Guid.Empty)
                {
                    ErrorMessage = "Workspace context could not be loaded.";
                    return;
                }

                // The workspace filter means an Id that belongs to another workspace produces
                // "Statement not found."
                Statement = await db.VendorPayoutStatements
                    .AsNoTracking()
                    .FirstOrDefaultAsync(x =>
                        x.Id == Id &&
                        x.WorkspaceId == appUser.WorkspaceId);

                if (Statement == null)
                {
                    ErrorMessage = "Statement not found.";
                    return;
                }

                // A line must match the statement's id, workspace and vendor. Lines with equal
                // SortOrder, for example two with 1, fall back to EntryUtc order.
                Lines = await db.VendorPayoutStatementLines
                    .AsNoTracking()
                    .Where(x =>
                        x.VendorPayoutStatementId == Statement.Id &&
                        x.WorkspaceId == Statement.WorkspaceId &&
                        x.VendorId == Statement.VendorId)
                    .OrderBy(x => x.SortOrder)
                    .ThenBy(x => x.EntryUtc)
                    .ToListAsync();

                PaymentMethod = Statement.PaymentMethod;
                PaymentReference = Statement.PaymentReference;
            }
            catch (Exception ex)
            {
                ErrorMessage = "Unable to load payout statement. " + ex.Message;
            }
            finally
            {
                // This runs on the early returns too, so loading always ends.
                IsLoading = false;
            }
        }

        private async Task FinalizeAsync()
        {
            // Finalizing is allowed only from Draft, judged by the status last loaded, not by the
            // database row.
            if (Statement == null || !IsDraft) return;

            await ExecuteUpdateAsync(async db =>
            {
                var entity = await db.VendorPayoutStatements.FirstOrDefaultAsync(x => x.Id == Statement.Id);
                if (entity == null) throw new InvalidOperationException("Statement not found.");

                entity.Status = "Finalized";
                entity.FinalizedUtc = DateTime.UtcNow;
                // The user id is read from the auth state again at save time and may be null.
                entity.FinalizedByUserId = await GetCurrentUserIdAsync();

                await db.SaveChangesAsync();
            }, "Statement finalized.");
        }

        private async Task MarkPaidAsync()
        {
            if (Statement == null || !IsFinalized) return;

            await ExecuteUpdateAsync(async db =>
            {
                var entity = await db.VendorPayoutStatements.FirstOrDefaultAsync(x => x.Id == Statement.Id);
                if (entity == null) throw new InvalidOperationException("Statement not found.");

                entity.Status = "Paid";
                entity.PaidUtc = DateTime.UtcNow;
                entity.PaidByUserId = await GetCurrentUserIdAsync();
                // Input is trimmed before saving, so "  Wire " is stored as "Wire" and "   " is
                // stored as null.
                entity.PaymentMethod = string.IsNullOrWhiteSpace(PaymentMethod) ? null : PaymentMethod.Trim();
                entity.PaymentReference = string.IsNullOrWhiteSpace(PaymentReference) ? null : PaymentReference.Trim();

                await db.SaveChangesAsync();
            }, "Statement marked paid.");
        }

        private async Task CancelAsync()
        {
            // Cancelling is allowed from any loaded status except Paid or Cancelled, which
            // includes Draft and Finalized.
            if (Statement == null || IsPaid || IsCancelled) return;

            await ExecuteUpdateAsync(async db =>
            {
                var entity = await db.VendorPayoutStatements.FirstOrDefaultAsync(x => x.Id == Statement.Id);
                if (entity == null) throw new InvalidOperationException("Statement not found.");

                entity.Status = "Cancelled";
                await db.SaveChangesAsync();
            }, "Statement cancelled.");
        }

        /// <summary>
        /// Any exception from the action is turned into a failure message instead of being
        /// rethrown. LoadAsync never touches SaveMessage, so the success text survives the reload.
        /// </summary>
        private async Task ExecuteUpdateAsync(Func<AppDbContext, Task> action, string successMessage)
        {
            SaveMessage = null;
            IsSaving = true;

            try
            {
                await using var db = await DbFactory.CreateDbContextAsync();
                await action(db);

                SaveSucceeded = true;
                SaveMessage = successMessage;
                // The reload brings in the new status, so the Is* flags and the action guards
                // reflect the change; LoadAsync catches its own errors, so a failed reload still
                // counts as a successful save.
                await LoadAsync();
            }
            catch (Exception ex)
            {
                SaveSucceeded = false;
                SaveMessage = "Unable to update statement. " + ex.Message;
            }
            finally
            {
                IsSaving = false;
            }
        }

        private async Task<string?> GetCurrentUserIdAsync()
        {
            var authState = await AuthStateProvider.GetAuthenticationStateAsync();
            var user = authState.User;
            // This returns null when there is no principal or no NameIdentifier claim.
            return user?.FindFirstValue(ClaimTypes.NameIdentifier);
        }

        /// <summary>
        /// The "C" format uses the current culture's currency symbol and decimal places.
        /// </summary>
        private static string Money(decimal value) => value.ToString("C");

        private static string GetStatusClass(string? status)
        {
            // The status is trimmed and lowercased, so " Paid " yields "ps-status paid"; unknown
            // or null values get the bare base class.
            var s = (status ?? "").Trim().ToLowerInvariant();

            return s switch
            {
                "draft" => "ps-status draft",
                "finalized" => "ps-status finalized",
                "paid" => "ps-status paid",
                "cancelled" => "ps-status cancelled",
                _ => "ps-status"
            };
        }

        private static string GetStatusIcon(string? status)
        {
            // The same normalization is used as for the CSS class; any unrecognized status gets
            // the generic document icon.
            var s = (status ?? "").Trim().ToLowerInvariant();

            return s switch
            {
                "draft" => "bi bi-pencil-square",
                "finalized" => "bi bi-check2-circle",
                "paid" => "bi bi-cash-coin",
                "cancelled" => "bi bi-x-circle",
                _ => "bi bi-file-earmark-text"
            };
        }
    }
}
