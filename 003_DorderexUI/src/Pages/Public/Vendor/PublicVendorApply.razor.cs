/*
 * Runs the public vendor signup page for the workspace that matches the request's host. On load it
 * counts rentable spaces, builds a pricing summary and a list of selectable spaces, and decides
 * whether a submission becomes a waitlist request. On submit it runs checks in order: a trap
 * field, a minimum form age, a per-client attempt limit and spam heuristics. It then normalizes
 * the input, rejects repeat emails, rechecks any requested space, saves either a waitlist request
 * or an application, and sends a confirmation email. OnInitializedAsync must run before
 * SubmitApplication, which reads the market, the render time and the client key it sets. The
 * attempt counters live in a static dictionary shared by every instance of the component in the
 * process.
 */
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.EntityFrameworkCore;
using Dorderex.App.Services;
using Dorderex.Core.Services;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Layout.Public;

namespace Dorderex.UI.Pages.Public.Vendor
{
    public partial class PublicVendorApply : ComponentBase
    {
        [Inject] private IHttpContextAccessor HttpContextAccessor { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;
        [Inject] private IAppEmailSender EmailSender { get; set; } = default!;
        /// <summary>
        /// Each operation creates its own context and disposes it at the end of the method through
        /// await using.
        /// </summary>
        [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;
        [Inject] private PublicWorkspaceResolver PublicResolver { get; set; } = default!;

        /// <summary>
        /// Stays null when the host resolves to no workspace; SubmitApplication then refuses to
        /// save anything.
        /// </summary>
        private PublicWorkspaceContext? market;

        /// <summary>
        /// Set only after a save succeeds, together with the contact name of the saved record.
        /// </summary>
        private bool submitted;
        private string submittedName = "";

        private bool isSubmitting;
        private string? errorMessage;

        /// <summary>
        /// Replaced with a fresh form after each successful save, which clears the entered values.
        /// </summary>
        private VendorApplicationForm model = new();
        private List<PublicSpacePricingRow> pricingRows = [];
        private List<AvailableSpaceOption> availableSpaceOptions = [];

        /// <summary>
        /// Computed once at load and never recomputed on submit; the requested space alone is
        /// rechecked against the database.
        /// </summary>
        private bool hasAvailableSpaces;
        private int availableSpaceCount;
        private bool wantsWaitlist;

        /// <summary>
        /// Outcome of the confirmation email, cleared at the start of every submit attempt.
        /// </summary>
        private string? confirmationEmail;
        private bool confirmationEmailSent;
        private string? confirmationEmailWarning;

        /// <summary>
        /// Set at load; PassesBotProtection rejects a submit that comes less than MinimumSubmitAge
        /// later.
        /// </summary>
        private DateTime formRenderedUtc;
        private string clientRateLimitKey = "";

        /// <summary>
        /// Keyed by client key, so counts from every circuit and request in the process are
        /// combined; the concurrent dictionary allows simultaneous submits.
        /// </summary>
        private static readonly ConcurrentDictionary<string, SubmissionWindow> SubmissionWindows = new();
        private static readonly TimeSpan MinimumSubmitAge = TimeSpan.FromSeconds(6);
        private static readonly TimeSpan RateLimitWindow = TimeSpan.FromMinutes(30);
        private static readonly TimeSpan DuplicateWindow = TimeSpan.FromMinutes(15);
        /// <summary>
        /// Together with RateLimitWindow this allows three attempts in a fixed 30-minute window
        /// that starts at the first attempt; rejected attempts count too.
        /// </summary>
        private const int MaxSubmissionsPerWindow = 3;

        protected override async Task OnInitializedAsync()
        {
            formRenderedUtc = DateTime.UtcNow;
            market = await PublicResolver.ResolveAsync(Nav.ToAbsoluteUri(Nav.Uri).Host);
            // Built even without a workspace; a null Guid formats as empty, so the key then starts
            // with a bare colon.
            clientRateLimitKey = BuildClientRateLimitKey(market?.WorkspaceId);

            // Returning here leaves both counts at zero and both flags false, and
            // SubmitApplication will reject any submit.
            if (market?.WorkspaceId is null)
                return;

            await using var db = await DbFactory.CreateDbContextAsync();

            var workspaceId = market.WorkspaceId.Value;

            // An assignment counts as active while EndUtc is null or in the future; Distinct
            // collapses locations that have several active assignments.
            var activeAssignedLocationIds = await db.VendorLocationAssignments
                .AsNoTracking()
                .Where(x => x.WorkspaceId == workspaceId)
                .Where(x => x.EndUtc == null || x.EndUtc > DateTime.UtcNow)
                .Select(x => x.LocationId)
                .Distinct()
                .ToListAsync();

            var assignedSet = activeAssignedLocationIds.ToHashSet();

            // Only active, map-visible locations of the five listed types are loaded; every later
            // count and list works from this one list.
            var locations = await db.Locations
    .AsNoTracking()
    .Where(x => x.WorkspaceId == workspaceId)
    .Where(x => x.IsActive)
    .Where(x => x.ShowOnMap)
    .Where(x => x.Type == "Booth" ||
                x.Type == "Shelf" ||
                x.Type == "Wall" ||
                x.Type == "Case" ||
                x.Type == "Table")
    .ToListAsync();

            // A space is available when it has no active assignment and its normalized status is
            // Available: with 10 loaded locations, 4 assigned and 2 marked "reserved", the count
            // is 4.
            availableSpaceCount = locations.Count(x => !assignedSet.Contains(x.Id) && NormalizeStatus(x.LayoutStatus, x.IsActive) == BoothStatus.Available);
            hasAvailableSpaces = availableSpaceCount > 0;
            // Waitlist mode applies when nothing is free or the URL asks for it, even if spaces
            // are free.
            wantsWaitlist = !hasAvailableSpaces || IsWaitlistRequested();

            pricingRows = BuildPricingRows(locations, assignedSet);
            availableSpaceOptions = BuildAvailableSpaceOptions(locations, assignedSet);
        }

        /// <summary>
        /// Groups priced locations by normalized type, tier and rent, so the same tier at two rents
        /// gives two rows. TotalCount includes assigned spaces. For example, three Booth/Standard
        /// locations at 100, one of them assigned, give Total 3 and Available 2.
        /// </summary>
        private static List<PublicSpacePricingRow> BuildPricingRows(List<Dorderex.Data.Entities.Location> locations,
            HashSet<int> assignedSet)
        {
            return locations
                .Where(x => x.DefaultMonthlyRent.HasValue && x.DefaultMonthlyRent.Value > 0)
                .GroupBy(x => new
                {
                    Type = NormalizeDisplay(x.Type, "Space"),
                    Tier = NormalizeDisplay(x.PricingTier, "Standard"),
                    Rent = x.DefaultMonthlyRent!.Value
                })
                .OrderBy(x => x.Key.Type)
                .ThenBy(x => x.Key.Tier)
                .ThenBy(x => x.Key.Rent)
                .Select(x =>
                {
                    var rows = x.ToList();
                    return new PublicSpacePricingRow
                    {
                        Type = x.Key.Type,
                        Tier = x.Key.Tier,
                        MonthlyRent = x.Key.Rent,
                        TotalCount = rows.Count,
                        AvailableCount = rows.Count(l => !assignedSet.Contains(l.Id) &&
                                                         NormalizeStatus(l.LayoutStatus, l.IsActive) == BoothStatus.Available)
                    };
                })
                .ToList();
        }

        /// <summary>
        /// Lists only priced, unassigned, available spaces. Null SortOrder values sort last through
        /// int.MaxValue, with ties ordered by code. The id is kept as a string because the form's
        /// RequestedLocationId is a string that is parsed back with int.TryParse.
        /// </summary>
        private static List<AvailableSpaceOption> BuildAvailableSpaceOptions(List<Dorderex.Data.Entities.Location> locations,
    HashSet<int> assignedSet)
        {
            return locations
                .Where(x => x.DefaultMonthlyRent.HasValue && x.DefaultMonthlyRent.Value > 0)
                .Where(x => !assignedSet.Contains(x.Id))
                .Where(x => NormalizeStatus(x.LayoutStatus, x.IsActive) == BoothStatus.Available)
                .OrderBy(x => x.SortOrder ?? int.MaxValue)
                .ThenBy(x => x.LocationCode)
                .Select(x => new AvailableSpaceOption
                {
                    LocationId = x.Id.ToString(),
                    DisplayLabel = BuildSpaceRequestLabel(x)
                })
                .ToList();
        }

        /// <summary>
        /// Joins code, type and tier, each with a fallback, then the rent and size when present. A
        /// code "B12", type "Booth", no tier, rent 150 and a 10 by 8 size give "B12 - Booth -
        /// Standard - $150/mo - 10 x 8 ft" in a US culture.
        /// </summary>
        private static string BuildSpaceRequestLabel(Dorderex.Data.Entities.Location location)
        {
            var parts = new List<string>
    {
        NormalizeDisplay(location.LocationCode, "Space"),
        NormalizeDisplay(location.Type, "Space"),
        NormalizeDisplay(location.PricingTier, "Standard")
    };

            // The pattern is false for both null and zero, so no rent part is added for either.
            if (location.DefaultMonthlyRent is > 0)
            {
                parts.Add($"{location.DefaultMonthlyRent.Value:C0}/mo");
            }

            var size = FormatSpaceSize(location);
            if (!string.IsNullOrWhiteSpace(size))
            {
                parts.Add(size);
            }

            return string.Join(" - ", parts);
        }

        /// <summary>
        /// Returns null unless both width and depth are set, so a half-known size is left out of
        /// the label.
        /// </summary>
        private static string? FormatSpaceSize(Dorderex.Data.Entities.Location location)
        {
            if (location.WidthFeet is null || location.DepthFeet is null)
                return null;

            return $"{FormatDecimal(location.WidthFeet.Value)} x {FormatDecimal(location.DepthFeet.Value)} ft";
        }

        /// <summary>
        /// Whole values print without decimals, and others keep up to two: 10.00 gives "10" and
        /// 7.456 gives "7.46".
        /// </summary>
        private static string FormatDecimal(decimal value)
        {
            return value % 1 == 0 ? value.ToString("0") : value.ToString("0.##");
        }

        /// <summary>
        /// Trims the value and falls back when it is null or blank, so "  " becomes the fallback
        /// and " Booth " becomes "Booth".
        /// </summary>
        private static string NormalizeDisplay(string? value, string fallback)
        {
            var clean = (value ?? "").Trim();
            return string.IsNullOrWhiteSpace(clean) ? fallback : clean;
        }

        private sealed class PublicSpacePricingRow
        {
            public string Type { get; set; } = "";
            public string Tier { get; set; } = "";
            public decimal MonthlyRent { get; set; }
            public int TotalCount { get; set; }
            public int AvailableCount { get; set; }
            /// <summary>
            /// Formats the rent as currency with no decimals in the current culture, followed by
            /// "/mo".
            /// </summary>
            public string RateDisplay => $"{MonthlyRent:C0}/mo";
        }

        /// <summary>
        /// True only for waitlist=1 or waitlist=true, ignoring case; any other value or a missing
        /// key gives false.
        /// </summary>
        private bool IsWaitlistRequested()
        {
            var uri = Nav.ToAbsoluteUri(Nav.Uri);
            var query = QueryHelpers.ParseQuery(uri.Query);

            return query.TryGetValue("waitlist", out var value) &&
                   (value.ToString() == "1" || string.Equals(value.ToString(), "true", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// An inactive location is always Unavailable. Otherwise the status is trimmed and
        /// lowercased, so " Open " gives Available, while null, empty or "reserved" give
        /// Unavailable.
        /// </summary>
        private static BoothStatus NormalizeStatus(string? layoutStatus, bool isActive)
        {
            if (!isActive)
                return BoothStatus.Unavailable;

            var s = (layoutStatus ?? "").Trim().ToLowerInvariant();

            return s switch
            {
                "available" or "open" or "vacant" => BoothStatus.Available,
                _ => BoothStatus.Unavailable
            };
        }

        private async Task SubmitApplication()
        {
            // This guard sits outside the try, so isSubmitting is never set for it.
            if (market?.WorkspaceId is null)
            {
                errorMessage = "This public site is not connected to a valid workspace.";
                return;
            }

            isSubmitting = true;
            errorMessage = null;
            confirmationEmail = null;
            confirmationEmailSent = false;
            confirmationEmailWarning = null;

            try
            {
                var workspaceId = market.WorkspaceId.Value;

                // A return inside the try still runs the finally block, so the busy flag is always
                // cleared.
                if (!PassesBotProtection())
                    return;

                // Must come before the duplicate check, which compares the trimmed, lowercased
                // email against stored values.
                NormalizeModel();

                await using var db = await DbFactory.CreateDbContextAsync();

                if (await HasRecentDuplicateAsync(db, workspaceId, model.Email))
                {
                    errorMessage = "We already received a recent request from that email address. Please wait a little before submitting again.";
                    return;
                }

                // Returns null both when no space is requested and when the request fails, so
                // failure is signalled only through errorMessage.
                var requestedSpaceNote = await BuildRequestedSpaceNoteAsync(db, workspaceId);
                if (errorMessage is not null)
                    return;

                // wantsWaitlist is set at load (no space available, or ?waitlist=1 from the map) and
                // never changed here, so a waitlist entry is made exactly in those two cases.
                if (!hasAvailableSpaces || wantsWaitlist)
                {
                    // Here the booth type is optional and blank becomes null, whereas an
                    // application stores it as given.
                    var waitlist = new VendorWaitlistRequest
                    {
                        WorkspaceId = workspaceId,
                        ContactName = model.ContactName.Trim(),
                        BusinessName = model.BusinessName.Trim(),
                        Email = model.Email.Trim(),
                        Phone = model.Phone.Trim(),
                        ProductsSold = model.ProductsSold.Trim(),
                        Category = model.Category.Trim(),
                        WebsiteOrSocial = string.IsNullOrWhiteSpace(model.WebsiteOrSocial) ? null : model.WebsiteOrSocial.Trim(),
                        PreferredBoothType = string.IsNullOrWhiteSpace(model.BoothType) ? null : model.BoothType.Trim(),
                        PreferredStartDate = model.PreferredStartDate,
                        Notes = BuildSubmittedNotes(requestedSpaceNote),
                        Status = "New",
                        CreatedUtc = DateTime.UtcNow
                    };

                    db.VendorWaitlistRequests.Add(waitlist);
                    // The record is saved before the email is sent, and email failures are caught
                    // inside the sender method, so a failed email never undoes a save or blocks
                    // the success state.
                    await db.SaveChangesAsync();

                    submittedName = waitlist.ContactName;
                    await SendApplicationUnderReviewEmailAsync(waitlist.Email, waitlist.ContactName, waitlist.BusinessName, isWaitlist: true);

                    submitted = true;
                    model = new VendorApplicationForm();
                    return;
                }

                // Built only when spaces are free and no waitlist was requested.
                var application = new VendorApplication
                {
                    WorkspaceId = workspaceId,
                    ContactName = model.ContactName.Trim(),
                    BusinessName = model.BusinessName.Trim(),
                    Email = model.Email.Trim(),
                    Phone = model.Phone.Trim(),
                    ProductsSold = model.ProductsSold.Trim(),
                    Category = model.Category.Trim(),
                    WebsiteOrSocial = string.IsNullOrWhiteSpace(model.WebsiteOrSocial) ? null : model.WebsiteOrSocial.Trim(),
                    BoothType = model.BoothType.Trim(),
                    PreferredStartDate = model.PreferredStartDate,
                    Notes = BuildSubmittedNotes(requestedSpaceNote),
                    Status = "New",
                    CreatedUtc = DateTime.UtcNow
                };

                db.VendorApplications.Add(application);
                await db.SaveChangesAsync();

                submittedName = application.ContactName;
                await SendApplicationUnderReviewEmailAsync(application.Email, application.ContactName, application.BusinessName, isWaitlist: false);

                submitted = true;
                model = new VendorApplicationForm();
            }
            catch
            {
                // Covers failures such as database errors; submitted stays false and the entered
                // form is kept so the user can retry.
                errorMessage = "Something went wrong while saving your request. Please try again.";
            }
            finally
            {
                isSubmitting = false;
            }
        }

        /// <summary>
        /// The trap field and the age check come before the attempt limit, so those rejections do
        /// not use up an attempt, but spam-flagged attempts do. Rejection messages are worded
        /// generically.
        /// </summary>
        private bool PassesBotProtection()
        {
            // CompanyWebsite is never saved or shown in the email; any non-blank value rejects the
            // submit.
            if (!string.IsNullOrWhiteSpace(model.CompanyWebsite))
            {
                errorMessage = "Application could not be submitted. Please try again.";
                return false;
            }

            // A submit 4 seconds after load is rejected. The render time is not reset, so a retry
            // after 6 seconds passes this check.
            if (DateTime.UtcNow - formRenderedUtc < MinimumSubmitAge)
            {
                errorMessage = "Please review the form and try submitting again.";
                return false;
            }

            if (!AllowSubmissionAttempt(clientRateLimitKey))
            {
                errorMessage = "Too many application attempts were submitted recently. Please wait before trying again.";
                return false;
            }

            // Runs before NormalizeModel, so it sees the raw input before trimming and truncation.
            if (LooksLikeSpam(model))
            {
                errorMessage = "Application could not be submitted. Please remove promotional links or unusual formatting and try again.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Trims each field and cuts it to the same length as its StringLength attribute, and
        /// lowercases the email. Required fields become empty strings at worst, and blank optional
        /// fields become null.
        /// </summary>
        private void NormalizeModel()
        {
            model.ContactName = CleanRequired(model.ContactName, 150);
            model.BusinessName = CleanRequired(model.BusinessName, 150);
            model.Email = CleanRequired(model.Email, 256).ToLowerInvariant();
            model.Phone = CleanRequired(model.Phone, 50);
            model.ProductsSold = CleanRequired(model.ProductsSold, 1000);
            model.Category = CleanRequired(model.Category, 100);
            model.WebsiteOrSocial = CleanOptional(model.WebsiteOrSocial, 300);
            model.BoothType = CleanRequired(model.BoothType, 100);
            model.Notes = CleanOptional(model.Notes, 1000);
            // Cut to 20 characters before it is parsed as an int.
            model.RequestedLocationId = CleanOptional(model.RequestedLocationId, 20);
        }

        /// <summary>
        /// Rechecks the chosen space against current data, because it may have been taken since the
        /// page loaded. It returns "Requested space: " plus the label on success. On failure it
        /// returns null and sets errorMessage, so a value such as "abc" fails at parsing.
        /// </summary>
        private async Task<string?> BuildRequestedSpaceNoteAsync(AppDbContext db, Guid workspaceId)
        {
            if (string.IsNullOrWhiteSpace(model.RequestedLocationId))
                return null;

            if (!int.TryParse(model.RequestedLocationId, out var locationId))
            {
                errorMessage = "Please select a valid available space.";
                return null;
            }

            // Uses the same active-assignment rule as OnInitializedAsync.
            var isAssigned = await db.VendorLocationAssignments
                .AsNoTracking()
                .AnyAsync(x =>
                    x.WorkspaceId == workspaceId &&
                    x.LocationId == locationId &&
                    (x.EndUtc == null || x.EndUtc > DateTime.UtcNow));

            // The workspace filter means an id that belongs to another workspace is not found and
            // is reported as no longer available.
            var location = await db.Locations
                .AsNoTracking()
                .Where(x => x.WorkspaceId == workspaceId)
                .Where(x => x.Id == locationId)
                .FirstOrDefaultAsync();

            if (location is null ||
                isAssigned ||
                !location.ShowOnMap ||
                location.DefaultMonthlyRent is null or <= 0 ||
                NormalizeStatus(location.LayoutStatus, location.IsActive) != BoothStatus.Available)
            {
                errorMessage = "That space is no longer available. Please choose another space or submit without a specific space request.";
                return null;
            }

            return "Requested space: " + BuildSpaceRequestLabel(location);
        }

        /// <summary>
        /// Puts the space note first and the user's notes after it, one per line, dropping blank
        /// parts. The combined text is capped at 1000 characters, so any truncation cuts the end of
        /// the user's notes. With both parts blank it returns null.
        /// </summary>
        private string? BuildSubmittedNotes(string? requestedSpaceNote)
        {
            var notes = new[]
            {
                requestedSpaceNote,
                model.Notes
            }
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Select(x => x!.Trim());

            var combined = string.Join(Environment.NewLine, notes);

            return string.IsNullOrWhiteSpace(combined)
                ? null
                : Limit(combined, 1000);
        }



        /// <summary>
        /// Flags the form on any of three rules: more than three link markers across all fields,
        /// any link in the name, business or phone fields, or a blocked phrase anywhere, ignoring
        /// case.
        /// </summary>
        private static bool LooksLikeSpam(VendorApplicationForm value)
        {
            var combined = string.Join(" ", new[]
            {
                value.ContactName,
                value.BusinessName,
                value.Email,
                value.Phone,
                value.ProductsSold,
                value.Category,
                value.WebsiteOrSocial,
                value.BoothType,
                value.Notes
            }.Where(x => !string.IsNullOrWhiteSpace(x)));

            if (CountLinks(combined) > 3)
                return true;

            if (ContainsLink(value.ContactName) || ContainsLink(value.BusinessName) || ContainsLink(value.Phone))
                return true;

            var lower = combined.ToLowerInvariant();
            var blockedPhrases = new[]
            {
                "[url=",
                "</a>",
                "viagra",
                "casino",
                "crypto investment",
                "loan offer"
            };

            return blockedPhrases.Any(lower.Contains);
        }

        /// <summary>
        /// Looks in applications first and then waitlist requests, for the same workspace and the
        /// exact email within the last 15 minutes. The match relies on the email having been
        /// lowercased before it was stored.
        /// </summary>
        private async Task<bool> HasRecentDuplicateAsync(AppDbContext db, Guid workspaceId, string email)
        {
            var cutoff = DateTime.UtcNow.Subtract(DuplicateWindow);

            var hasApplication = await db.VendorApplications
                .AsNoTracking()
                .AnyAsync(x => x.WorkspaceId == workspaceId && x.Email == email && x.CreatedUtc >= cutoff);

            if (hasApplication)
                return true;

            return await db.VendorWaitlistRequests
                .AsNoTracking()
                .AnyAsync(x => x.WorkspaceId == workspaceId && x.Email == email && x.CreatedUtc >= cutoff);
        }

        /// <summary>
        /// Starts a new key at 1. For an existing key it restarts at 1 once more than 30 minutes
        /// have passed since the window began, and otherwise adds 1. Attempts at 0, 5 and 10
        /// minutes are allowed, one at 20 minutes is refused, and one at 31 minutes restarts the
        /// window and is allowed.
        /// </summary>
        private bool AllowSubmissionAttempt(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
                key = "unknown";

            var now = DateTime.UtcNow;

            var window = SubmissionWindows.AddOrUpdate(
                key,
                _ => new SubmissionWindow(now, 1),
                (_, current) =>
                {
                    if (now - current.StartUtc > RateLimitWindow)
                        return new SubmissionWindow(now, 1);

                    // The record is immutable, so the with expression stores a new instance
                    // instead of changing the shared one.
                    return current with { Count = current.Count + 1 };
                });

            // Runs on every attempt and scans the whole dictionary.
            CleanupSubmissionWindows(now);

            return window.Count <= MaxSubmissionsPerWindow;
        }

        /// <summary>
        /// Removes windows that began more than 35 minutes ago, five minutes past the limit window.
        /// Removing entries while enumerating is allowed on a ConcurrentDictionary.
        /// </summary>
        private static void CleanupSubmissionWindows(DateTime now)
        {
            foreach (var item in SubmissionWindows)
            {
                if (now - item.Value.StartUtc > RateLimitWindow.Add(TimeSpan.FromMinutes(5)))
                    SubmissionWindows.TryRemove(item.Key, out _);
            }
        }

        /// <summary>
        /// Combines the workspace id as 32 hex digits, the client IP and the user agent cut to 120
        /// characters. The IP is the first entry of X-Forwarded-For, so "a, b" gives "a"; otherwise
        /// the connection address is used, and "unknown" when neither is present.
        /// </summary>
        private string BuildClientRateLimitKey(Guid? workspaceId)
        {
            var context = HttpContextAccessor.HttpContext;
            var forwardedFor = context?.Request.Headers["X-Forwarded-For"].ToString();
            var firstForwarded = forwardedFor?
                .Split(',', StringSplitOptions.RemoveEmptyEntries)
                .FirstOrDefault()
                ?.Trim();

            var remoteIp = firstForwarded;
            if (string.IsNullOrWhiteSpace(remoteIp))
                remoteIp = context?.Connection.RemoteIpAddress?.ToString() ?? "unknown";

            var userAgent = context?.Request.Headers.UserAgent.ToString() ?? "";
            return $"{workspaceId:N}:{remoteIp}:{Limit(userAgent, 120)}";
        }

        private static string CleanRequired(string? value, int maxLength)
        {
            return Limit((value ?? "").Trim(), maxLength);
        }

        private static string? CleanOptional(string? value, int maxLength)
        {
            var clean = Limit((value ?? "").Trim(), maxLength);
            return string.IsNullOrWhiteSpace(clean) ? null : clean;
        }

        /// <summary>
        /// Keeps the first maxLength characters, so "abcdef" with 3 gives "abc"; shorter strings
        /// are returned as they are.
        /// </summary>
        private static string Limit(string value, int maxLength)
        {
            return value.Length <= maxLength ? value : value[..maxLength];
        }

        /// <summary>
        /// Checks for the same three markers that CountLinks counts, ignoring case.
        /// </summary>
        private static bool ContainsLink(string? value)
        {
            return !string.IsNullOrWhiteSpace(value) &&
                   (value.Contains("http://", StringComparison.OrdinalIgnoreCase) ||
                    value.Contains("https://", StringComparison.OrdinalIgnoreCase) ||
                    value.Contains("www.", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Counts non-overlapping matches of each marker by moving past every hit, then adds the
        /// totals for all markers.
        /// </summary>
        private static int CountLinks(string value)
        {
            var count = 0;
            foreach (var marker in new[] { "http://", "https://", "www." })
            {
                var start = 0;
                while ((start = value.IndexOf(marker, start, StringComparison.OrdinalIgnoreCase)) >= 0)
                {
                    count++;
                    start += marker.Length;
                }
            }

            return count;
        }

        /// <summary>
        /// Records the address before trying, so the address is known even when sending fails. Any
        /// exception is turned into a warning rather than thrown, which keeps a completed save
        /// reported as successful.
        /// </summary>
        private async Task SendApplicationUnderReviewEmailAsync(string toEmail, string contactName, string businessName, bool isWaitlist)
        {
            confirmationEmail = toEmail;

            try
            {
                var marketName = market?.PublicName ?? "the market";
                // Only the HTML body is encoded; the subject and the plain-text body use the raw
                // values.
                var safeMarketName = HtmlEncoder.Default.Encode(marketName);
                var safeContactName = HtmlEncoder.Default.Encode(contactName);
                var safeBusinessName = HtmlEncoder.Default.Encode(businessName);
                var requestType = isWaitlist ? "waitlist request" : "vendor application";

                var subject = "Your " + marketName + " vendor application is under review";

                var html = $@"<div style=""font-family:Arial,Helvetica,sans-serif; background:#f8fafc; padding:24px;"">
  <div style=""max-width:620px; margin:0 auto; background:#ffffff; border:1px solid #e2e8f0; border-radius:18px; overflow:hidden;"">
    <div style=""padding:24px; background:#0f172a; color:#ffffff;"">
      <div style=""font-size:13px; font-weight:800; letter-spacing:.08em; text-transform:uppercase; color:#93c5fd;"">Application received</div>
      <h1 style=""margin:10px 0 0; font-size:24px; line-height:1.25;"">Your vendor application is under review</h1>
    </div>

    <div style=""padding:24px; color:#0f172a;"">
      <p style=""margin:0 0 14px; font-size:16px; line-height:1.55;"">Hi {safeContactName},</p>
      <p style=""margin:0 0 14px; font-size:16px; line-height:1.55;"">
        Thanks for applying to sell at <strong>{safeMarketName}</strong>. Your {requestType} for
        <strong>{safeBusinessName}</strong> has been received and is now under review.
      </p>
      <p style=""margin:0 0 18px; font-size:16px; line-height:1.55;"">
        The market owner will review your information and follow up with next steps.
      </p>

      <div style=""border:1px solid #e2e8f0; border-radius:14px; padding:16px; background:#f8fafc;"">
        <div style=""font-size:12px; font-weight:900; letter-spacing:.08em; text-transform:uppercase; color:#64748b; margin-bottom:8px;"">Submitted for</div>
        <div style=""font-size:16px; font-weight:900; color:#0f172a;"">{safeBusinessName}</div>
        <div style=""font-size:14px; color:#475569; margin-top:4px;"">{safeMarketName}</div>
      </div>
    </div>

    <div style=""padding:18px 24px; border-top:1px solid #e2e8f0; color:#64748b; font-size:13px; line-height:1.45;"">
      If you did not submit this request, you can ignore this email.
    </div>
  </div>
</div>";

                var text = $@"Application received

Hi {contactName},

Thanks for applying to sell at {marketName}. Your {requestType} for {businessName} has been received and is now under review.

The market owner will review your information and follow up with next steps.

If you did not submit this request, you can ignore this email.";

                await EmailSender.SendAsync(toEmail, subject, html, text);
                confirmationEmailSent = true;
                confirmationEmailWarning = null;
            }
            catch
            {
                confirmationEmailSent = false;
                confirmationEmailWarning = "Your request was saved, but the confirmation email could not be sent to " + toEmail + ".";
            }
        }

        private sealed class AvailableSpaceOption
        {
            public string LocationId { get; set; } = "";
            public string DisplayLabel { get; set; } = "";
        }
        /// <summary>
        /// The length limits match the truncation lengths in NormalizeModel. RequestedLocationId,
        /// CompanyWebsite and PreferredStartDate have no validation attributes.
        /// </summary>
        private sealed class VendorApplicationForm
        {
            [Required(ErrorMessage = "Contact name is required.")]
            [StringLength(150, ErrorMessage = "Contact name must be 150 characters or fewer.")]
            public string ContactName { get; set; } = "";

            [Required(ErrorMessage = "Business name is required.")]
            [StringLength(150, ErrorMessage = "Business name must be 150 characters or fewer.")]
            public string BusinessName { get; set; } = "";

            [Required(ErrorMessage = "Email is required.")]
            [EmailAddress(ErrorMessage = "Enter a valid email address.")]
            [StringLength(256, ErrorMessage = "Email must be 256 characters or fewer.")]
            public string Email { get; set; } = "";

            [Required(ErrorMessage = "Phone number is required.")]
            [StringLength(50, ErrorMessage = "Phone number must be 50 characters or fewer.")]
            public string Phone { get; set; } = "";

            [Required(ErrorMessage = "Please describe what you sell.")]
            [StringLength(1000, ErrorMessage = "Description must be 1,000 characters or fewer.")]
            public string ProductsSold { get; set; } = "";

            [Required(ErrorMessage = "Please select a category.")]
            [StringLength(100, ErrorMessage = "Category must be 100 characters or fewer.")]
            public string Category { get; set; } = "";

            [StringLength(300, ErrorMessage = "Website or social page must be 300 characters or fewer.")]
            public string? WebsiteOrSocial { get; set; }

            [Required(ErrorMessage = "Please select a booth type.")]
            [StringLength(100, ErrorMessage = "Booth type must be 100 characters or fewer.")]
            public string BoothType { get; set; } = "";

            public DateTime? PreferredStartDate { get; set; }

            [StringLength(1000, ErrorMessage = "Notes must be 1,000 characters or fewer.")]
            public string? Notes { get; set; }

            /// <summary>
            /// Holds the chosen space id as text; BuildRequestedSpaceNoteAsync parses it and checks
            /// it.
            /// </summary>
            public string? RequestedLocationId { get; set; }

            /// <summary>
            /// Read only by PassesBotProtection.
            /// </summary>
            public string? CompanyWebsite { get; set; }
        }

        private enum BoothStatus
        {
            Available,
            Unavailable
        }

        /// <summary>
        /// Start of the current fixed window and the number of attempts counted in it.
        /// </summary>
        private sealed record SubmissionWindow(DateTime StartUtc, int Count);
    }
}
