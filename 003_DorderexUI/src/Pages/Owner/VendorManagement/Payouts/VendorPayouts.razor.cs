/*
 * Drives an owner page that reports what one vendor in the signed-in user's workspace is owed for
 * a date range. Startup resolves the workspace and vendor list, then LoadAsync queries sale lines,
 * non-archived adjustments and recent statements and derives every total and the combined row
 * list. Each action (changing the period, saving or archiving an adjustment, generating a
 * statement) ends by calling LoadAsync, which wipes and recomputes all derived state. WorkspaceId
 * and SelectedVendorId gate every query: while either is unset, loads return zeros and actions
 * stop with a message. Outcomes reach the user through SaveMessage and SaveSucceeded.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.EntityFrameworkCore;
using Dorderex.Core.AppMode;
using Dorderex.Data;
using Dorderex.App.Services;
using Dorderex.Data.Entities;
using Dorderex.UI.Layout.Owner;
using Dorderex.UI.Services;
using System.Security.Claims;


namespace Dorderex.UI.Pages.Owner.VendorManagement.Payouts;

public partial class VendorPayouts : ComponentBase
{
    [Inject] private IAppMode AppMode { get; set; } = default!;

    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private VendorPayoutStatementService StatementService { get; set; } = default!;
    [Inject] private AuthenticationStateProvider AuthStateProvider { get; set; } = default!;

    /// <summary>
    /// Each operation creates and disposes its own context from this factory, so separate UI events
    /// never share one context.
    /// </summary>
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
    /// <summary>
    /// Shared overlay; every Show in this component is matched by a Hide, either in a finally block
    /// or before an early return.
    /// </summary>
    [Inject] private VendorLoadingState LoadingState { get; set; } = default!;

    /// <summary>
    /// Confirmation state for archiving an adjustment: PromptDeleteAdjustment fills these fields,
    /// and CloseDeletePrompt and ConfirmDeleteAdjustmentAsync clear them.
    /// </summary>
    private bool ShowDeleteConfirm;
    private bool IsDeletingAdjustment;

    private int? DeleteAdjustmentId;
    private string? DeleteAdjustmentType;
    private string? DeleteAdjustmentNote;
    private bool IsGeneratingStatement;
    private bool IsLoading;
    private bool IsSavingAdjustment;
    private bool SaveSucceeded;

    private string? SaveMessage;
    private Guid WorkspaceId;
    private int SelectedVendorId;

    /// <summary>
    /// The initial preset matches the DateFrom and DateTo initializers: the first of the current
    /// month through today.
    /// </summary>
    private string SelectedPreset = "this-month";
    private DateTime DateFrom = new(DateTime.Today.Year, DateTime.Today.Month, 1);
    private DateTime DateTo = DateTime.Today;

    private List<VendorListItemVm> Vendors = new();
    private List<VendorPayoutAdjustment> Adjustments = new();
    private List<StatementRowVm> StatementRows = new();
    private PayoutAdjustmentInputModel AdjustmentModel = new();
    private string AdjustmentDirection = "deduction";
    /// <summary>
    /// Derived by LoadAsync and reset to zero at the start of every load, so a skipped load shows
    /// zeros rather than figures for a previous vendor or period.
    /// </summary>
    private decimal GrossSales;
    private decimal CommissionTotal;
    private decimal DeductionTotal;
    private decimal CreditTotal;
    private decimal NetPayout;
    private int SalesCount;
    private List<VendorPayoutStatement> Statements = new();

    /// <summary>
    /// Mirrors the guard inside GenerateStatementAsync, so the markup can disable the action before
    /// that method would reject it.
    /// </summary>
    private bool CanGenerateStatement =>
        !IsGeneratingStatement && WorkspaceId != Guid.Empty && SelectedVendorId > 0;

    protected override async Task OnInitializedAsync()
    {
        LoadingState.Show("Dorderex is preparing vendor payouts.");

        try
        {
            // In local mode the page forces a full reload to the owner home; the finally block
            // still hides the overlay.
            if (AppMode.IsLocal)
            {
                Nav.NavigateTo("/owner", true);
                return;
            }

            // Order matters: LoadAsync returns early unless WorkspaceId has already been resolved
            // here.
            await LoadWorkspaceAndVendorsAsync();
            ResetAdjustmentForm();
            await LoadAsync();
        }
        finally
        {
            LoadingState.Hide();
        }
    }

    private void PromptDeleteAdjustment(int id, string type, string? note)
    {
        DeleteAdjustmentId = id;
        // Blank values get fallbacks so the prompt always has a label to show, while a blank note
        // is dropped.
        DeleteAdjustmentType = string.IsNullOrWhiteSpace(type) ? "Adjustment" : type;
        DeleteAdjustmentNote = string.IsNullOrWhiteSpace(note) ? null : note;
        ShowDeleteConfirm = true;
    }

    private void CloseDeletePrompt()
    {
        ShowDeleteConfirm = false;
        DeleteAdjustmentId = null;
        DeleteAdjustmentType = null;
        DeleteAdjustmentNote = null;
    }

    private async Task ConfirmDeleteAdjustmentAsync()
    {
        if (DeleteAdjustmentId is null)
            return;

        IsDeletingAdjustment = true;
        LoadingState.Show("Deleting payout adjustment.");

        try
        {
            // The id is copied into a local and the prompt fields are cleared before awaiting, so
            // the dialog closes at once and a second confirm finds no id.
            ShowDeleteConfirm = false;

            var adjustmentId = DeleteAdjustmentId.Value;

            DeleteAdjustmentId = null;
            DeleteAdjustmentType = null;
            DeleteAdjustmentNote = null;

            // DeleteAdjustmentAsync reports its own outcome through SaveMessage and reloads the
            // page data.
            await DeleteAdjustmentAsync(adjustmentId);
            await InvokeAsync(StateHasChanged);
        }
        finally
        {
            IsDeletingAdjustment = false;
            LoadingState.Hide();
        }
    }

    private async Task GenerateStatementAsync()
    {
        SaveMessage = null;
        LoadingState.Show("Generating payout statement.");

        // This guard runs after Show, so it has to call Hide itself before returning.
        if (WorkspaceId == Guid.Empty || SelectedVendorId <= 0)
        {
            SaveSucceeded = false;
            SaveMessage = "Select a vendor first.";
            LoadingState.Hide();
            return;
        }

        IsGeneratingStatement = true;

        try
        {
            var state = await AuthStateProvider.GetAuthenticationStateAsync();
            // userId can be null when the claim is missing; it is passed to the service unchanged.
            var userId = state.User?.FindFirstValue(ClaimTypes.NameIdentifier);

            var statementId = await StatementService.GenerateDraftAsync(
                WorkspaceId,
                SelectedVendorId,
                DateFrom,
                DateTo,
                userId);

            SaveSucceeded = true;
            SaveMessage = "Statement created.";
            // LoadAsync clears SaveMessage, then navigation moves to the new statement's page
            // without a forced reload.
            await LoadAsync();

            Nav.NavigateTo($"/owner/vendors/payouts/{statementId}");
        }
        catch (Exception ex)
        {
            SaveSucceeded = false;
            // On failure the exception text is shown and navigation is skipped.
            SaveMessage = $"Failed to generate statement. {ex.Message}";
        }
        finally
        {
            IsGeneratingStatement = false;
            LoadingState.Hide();
        }
    }

    private sealed class VendorListItemVm
    {
        public int Id { get; set; }
        public string DisplayName { get; set; } = "";
    }

    private sealed class StatementRowVm
    {
        public DateTime DateUtc { get; set; }
        public string Type { get; set; } = "";
        public string Description { get; set; } = "";
        public decimal Amount { get; set; }
    }

    /// <summary>
    /// Amount holds a positive amount; SaveAdjustmentAsync applies the sign from
    /// AdjustmentDirection.
    /// </summary>
    private sealed class PayoutAdjustmentInputModel
    {
        public DateTime EffectiveDateUtc { get; set; } = DateTime.Today;
        public string Type { get; set; } = "Rent";
        public decimal Amount { get; set; }
        public string? Note { get; set; }
    }

    /// <summary>
    /// Every early return leaves WorkspaceId as Guid.Empty and Vendors empty, which makes later
    /// loads and actions stop at their guards.
    /// </summary>
    private async Task LoadWorkspaceAndVendorsAsync()
    {
        var state = await AuthStateProvider.GetAuthenticationStateAsync();
        var user = state.User;

        if (user?.Identity?.IsAuthenticated != true)
            return;

        var userId = user.FindFirstValue(ClaimTypes.NameIdentifier);

        if (string.IsNullOrWhiteSpace(userId))
            return;

        await using var db = await DbFactory.CreateDbContextAsync();

        var appUser = await db.Users
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.Id == userId);

        if (appUser is null || appUser.WorkspaceId == Guid.Empty)
            return;

        WorkspaceId = appUser.WorkspaceId;

        // Sorting uses the stored DisplayName, so vendors with blank names sort by that stored
        // value even though they are shown as "Vendor".
        Vendors = await db.Vendors
            .Where(v => v.WorkspaceId == WorkspaceId)
            .OrderBy(v => v.DisplayName)
            .Select(v => new VendorListItemVm
            {
                Id = v.Id,
                DisplayName = string.IsNullOrWhiteSpace(v.DisplayName) ? "Vendor" : v.DisplayName
            })
            .ToListAsync();

        await InvokeAsync(StateHasChanged);
    }
    private async Task OnPresetChangedAsync()
    {
        LoadingState.Show("Loading payout period.");

        try
        {
            // Example for last-month with today 15 March: thisMonthStart is 1 March, DateFrom is 1
            // February and DateTo is the last day of February. last-30 reaches back 29 days,
            // giving 30 days including today. An unknown preset leaves the dates unchanged, like
            // custom.
            switch (SelectedPreset)
            {
                case "this-month":
                    DateFrom = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                    DateTo = DateTime.Today;
                    break;

                case "last-month":
                    var thisMonthStart = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                    DateFrom = thisMonthStart.AddMonths(-1);
                    DateTo = thisMonthStart.AddDays(-1);
                    break;

                case "last-30":
                    DateFrom = DateTime.Today.AddDays(-29);
                    DateTo = DateTime.Today;
                    break;

                case "custom":
                    // Keep the selected DateFrom and DateTo.
                    break;
            }

            await LoadAsync();
        }
        finally
        {
            LoadingState.Hide();
        }
    }
    private async Task SetThisMonthAsync()
    {
        LoadingState.Show("Loading this month.");

        try
        {
            SelectedPreset = "this-month";
            DateFrom = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            DateTo = DateTime.Today;

            await LoadAsync();
        }
        finally
        {
            LoadingState.Hide();
        }
    }
    /// <summary>
    /// LoadAsync does not touch the overlay; its callers show and hide it. Failures are reported in
    /// SaveMessage rather than thrown.
    /// </summary>
    private async Task LoadAsync()
    {
        IsLoading = true;
        // Because the message is cleared here, callers that report success set SaveMessage after
        // this method returns.
        SaveMessage = null;

        GrossSales = 0;
        CommissionTotal = 0;
        DeductionTotal = 0;
        CreditTotal = 0;
        NetPayout = 0;
        SalesCount = 0;
        // The lists are emptied up front so that an early return or a failed query leaves no stale
        // rows.
        Adjustments.Clear();
        StatementRows.Clear();
        Statements.Clear();

        if (WorkspaceId == Guid.Empty || SelectedVendorId <= 0)
        {
            IsLoading = false;
            return;
        }

        try
        {
            // The inclusive DateTo becomes an exclusive bound at the next midnight. For example,
            // DateTo of 31 March gives a bound before 1 April 00:00, so the whole last day is
            // included.
            var fromUtc = DateFrom.Date;
            var toUtcExclusive = DateTo.Date.AddDays(1);

            await using var db = await DbFactory.CreateDbContextAsync();

            // Items are joined to their sales so the filter can use the sale timestamp. The result
            // has one row per item line, and a missing commission snapshot counts as zero.
            var saleLines = await db.SaleItems
                .Join(db.Sales,
                    i => i.SaleId,
                    s => s.Id,
                    (i, s) => new { i, s })
                .Where(x =>
                    x.i.WorkspaceId == WorkspaceId &&
                    x.i.VendorId == SelectedVendorId &&
                    x.s.SaleUtc >= fromUtc &&
                    x.s.SaleUtc < toUtcExclusive)
                .Select(x => new
                {
                    SaleDateUtc = x.s.SaleUtc,
                    SaleId = x.s.Id,
                    LineAmount = x.i.LineTotal,
                    CommissionAmount = x.i.CommissionAmountSnapshot ?? 0m
                })
                .ToListAsync();

            // SalesCount counts distinct sales rather than lines. For example, three lines spread
            // over two sales give 2.
            GrossSales = saleLines.Sum(x => x.LineAmount);
            CommissionTotal = saleLines.Sum(x => x.CommissionAmount);
            SalesCount = saleLines.Select(x => x.SaleId).Distinct().Count();

            foreach (var line in saleLines)
            {
                StatementRows.Add(new StatementRowVm
                {
                    DateUtc = line.SaleDateUtc,
                    Type = "Sale",
                    Description = "Vendor sale",
                    Amount = line.LineAmount
                });

                // Every line gets a sale row, but a commission row is added only when the
                // commission is positive, shown as a negative amount.
                if (line.CommissionAmount > 0)
                {
                    StatementRows.Add(new StatementRowVm
                    {
                        DateUtc = line.SaleDateUtc,
                        Type = "Commission",
                        Description = "Commission withheld",
                        Amount = -line.CommissionAmount
                    });
                }
            }

            // Archived adjustments are excluded, which is how archiving one takes it out of every
            // total. Newest come first, with ties broken by id.
            Adjustments = await db.VendorPayoutAdjustments
                .Where(x =>
                    x.WorkspaceId == WorkspaceId &&
                    x.VendorId == SelectedVendorId &&
                    !x.IsArchived &&
                    x.EffectiveDateUtc >= fromUtc &&
                    x.EffectiveDateUtc < toUtcExclusive)
                .OrderByDescending(x => x.EffectiveDateUtc)
                .ThenByDescending(x => x.Id)
                .ToListAsync();

            // Sign rule: a positive Amount is a deduction and a negative one is a credit. For
            // example, +50 rent and -20 credit give DeductionTotal 50 and CreditTotal 20.
            DeductionTotal = Adjustments
                .Where(x => x.Amount > 0)
                .Sum(x => x.Amount);

            CreditTotal = Adjustments
                .Where(x => x.Amount < 0)
                .Sum(x => Math.Abs(x.Amount));

            // Each row shows the negated amount, so a deduction appears as a reduction of payout.
            // Rows are not re-sorted: sale rows come first, then adjustments.
            foreach (var adjustment in Adjustments)
            {
                StatementRows.Add(new StatementRowVm
                {
                    DateUtc = adjustment.EffectiveDateUtc,
                    Type = adjustment.Type,
                    Description = string.IsNullOrWhiteSpace(adjustment.Note)
                        ? adjustment.Type
                        : adjustment.Note!,
                    Amount = -adjustment.Amount
                });
            }

            // Only the 20 most recently created statements for this vendor are listed, whatever
            // the selected period.
            Statements = await db.VendorPayoutStatements
                .Where(x =>
                    x.WorkspaceId == WorkspaceId &&
                    x.VendorId == SelectedVendorId)
                .OrderByDescending(x => x.CreatedUtc)
                .Take(20)
                .ToListAsync();

            // Example: gross 1000, commission 150, deductions 50 and credits 20 give 1000 - 150 -
            // 50 + 20 = 820.
            NetPayout = GrossSales - CommissionTotal - DeductionTotal + CreditTotal;
        }
        catch (Exception ex)
        {
            // If a later query fails, totals assigned before it keep their values while NetPayout
            // stays zero.
            SaveSucceeded = false;
            SaveMessage = $"Unable to load payout data. {ex.Message}";
        }
        finally
        {
            IsLoading = false;
        }
    }

    private async Task SaveAdjustmentAsync()
    {
        SaveMessage = null;
        LoadingState.Show("Saving payout adjustment.");

        // Both guards run after Show, so each calls Hide itself before returning.
        if (WorkspaceId == Guid.Empty || SelectedVendorId <= 0)
        {
            SaveSucceeded = false;
            SaveMessage = "Select a vendor before adding an adjustment.";
            LoadingState.Hide();
            return;
        }

        if (AdjustmentModel.Amount <= 0)
        {
            SaveSucceeded = false;
            SaveMessage = "Amount must be greater than zero.";
            LoadingState.Hide();
            return;
        }

        IsSavingAdjustment = true;

        try
        {
            await using var db = await DbFactory.CreateDbContextAsync();

            // Any direction other than "credit" is stored as a positive deduction; credits are
            // stored as negative amounts.
            var signedAmount = AdjustmentDirection == "credit"
                ? -Math.Abs(AdjustmentModel.Amount)
                : Math.Abs(AdjustmentModel.Amount);

            // The effective date is truncated to midnight, and the type and note are trimmed, with
            // blanks becoming "Manual Adjustment" and null.
            var entity = new VendorPayoutAdjustment
            {
                WorkspaceId = WorkspaceId,
                VendorId = SelectedVendorId,
                EffectiveDateUtc = AdjustmentModel.EffectiveDateUtc.Date,
                Type = string.IsNullOrWhiteSpace(AdjustmentModel.Type) ? "Manual Adjustment" : AdjustmentModel.Type.Trim(),
                Amount = signedAmount,
                Note = string.IsNullOrWhiteSpace(AdjustmentModel.Note) ? null : AdjustmentModel.Note.Trim(),
                CreatedUtc = DateTime.UtcNow,
                IsArchived = false
            };

            db.VendorPayoutAdjustments.Add(entity);
            await db.SaveChangesAsync();

            // The form is reset and the data reloaded before the success message is set, because
            // LoadAsync clears SaveMessage.
            ResetAdjustmentForm();
            await LoadAsync();

            SaveSucceeded = true;
            SaveMessage = "Adjustment added.";
        }
        catch (Exception ex)
        {
            SaveSucceeded = false;
            SaveMessage = $"Unable to save adjustment. {ex.Message}";
        }
        finally
        {
            IsSavingAdjustment = false;
            LoadingState.Hide();
        }
    }
    private async Task DeleteAdjustmentAsync(int id)
    {
        SaveMessage = null;

        try
        {
            await using var db = await DbFactory.CreateDbContextAsync();

            // The match is by id and workspace only, not vendor, and an already archived row can
            // still match and be archived again.
            var entity = await db.VendorPayoutAdjustments
                .FirstOrDefaultAsync(x =>
                    x.Id == id &&
                    x.WorkspaceId == WorkspaceId);

            if (entity is null)
            {
                SaveSucceeded = false;
                SaveMessage = "Adjustment not found.";
                return;
            }

            // Important: DO NOT hard delete.
            entity.IsArchived = true;

            // The row stays in the table; LoadAsync's IsArchived filter is what removes it from
            // view and totals.
            await db.SaveChangesAsync();

            await LoadAsync();

            SaveSucceeded = true;
            SaveMessage = "Adjustment removed.";
        }
        catch (Exception ex)
        {
            SaveSucceeded = false;
            SaveMessage = $"Unable to delete adjustment. {ex.Message}";
        }
    }

    private void ResetAdjustmentForm()
    {
        AdjustmentModel = new PayoutAdjustmentInputModel
        {
            EffectiveDateUtc = DateTime.Today,
            Type = "Rent",
            Amount = 0,
            Note = null
        };

        AdjustmentDirection = "deduction";
    }

    /// <summary>
    /// The "C" format follows the current culture's currency symbol and decimal places.
    /// </summary>
    private static string Money(decimal value)
        => value.ToString("C");

    /// <summary>
    /// The sign is inverted for display to match the payout effect. For example, -20 shows as "+"
    /// followed by 20 in currency format, and 50 shows as "-" followed by 50. Zero shows with a
    /// minus sign.
    /// </summary>
    private static string DisplayAdjustment(decimal value)
    {
        return value < 0
            ? $"+{Math.Abs(value):C}"
            : $"-{value:C}";
    }
}
