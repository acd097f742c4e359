/*
 * Sets up the state of an anonymous signup page. On initialization it reads the query string for
 * an error message, a return URL limited to local paths, a plan, and a prefilled email. The plan
 * is first canonicalized by NormalizePlan and is kept only if it appears in AllowedPlans. It also
 * gets an antiforgery request token, from the live HttpContext during prerendering or from
 * persisted antiforgery state otherwise, and sets an error when neither gives one. Computed
 * properties derive a label, a badge and category flags from SelectedPlan, and LoginUrl carries
 * the return URL on to login.
 */
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.WebUtilities;
using System.ComponentModel.DataAnnotations;
using Dorderex.Data;
using System.Net.Http.Json;
using System.Text.Encodings.Web;
using Microsoft.EntityFrameworkCore;

namespace Dorderex.UI.Pages.Account
{
    [AllowAnonymous]
    public partial class Signup : ComponentBase
    {

        [Inject] private IAntiforgery Antiforgery { get; set; } = default!;
        [Inject] private IHttpContextAccessor HttpContextAccessor { get; set; } = default!;
        [Inject] private AntiforgeryStateProvider AntiforgeryState { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;

        private string? _error;
        private readonly RegisterModel _model = new();
        /// <summary>
        /// Stays /onboarding unless a query value passes the local-path check in OnInitialized.
        /// </summary>
        private string ReturnUrl = "/onboarding";
        /// <summary>
        /// Empty means no plan is chosen; SelectedPlanLabel then returns null and SelectedPlanBadge
        /// returns "Selected".
        /// </summary>
        private string SelectedPlan = "";

        private string _antiToken = "";
        /// <summary>
        /// Set from DateTime.UtcNow each time OnInitialized runs.
        /// </summary>
        private long _formStartedUtcTicks;
        /// <summary>
        /// Case-insensitive set of the canonical names NormalizePlan produces, so an alias such as
        /// "pro" is accepted only after it is mapped to "growth".
        /// </summary>
        private static readonly HashSet<string> AllowedPlans = new(StringComparer.OrdinalIgnoreCase)
        {
            "essential","growth","marketplace",
            "local","license-local-basic","license-local-vendor-market",
            "local-marketplace-sync","updates"
        };

        public sealed class RegisterModel
        {
            /// <summary>
            /// Workspace name must be 2 to 120 characters and defaults to a non-empty value.
            /// </summary>
            [Required]
            [StringLength(120, MinimumLength = 2)]
            public string WorkspaceName { get; set; } = "My Business";

            [Required]
            [EmailAddress]
            public string Email { get; set; } = "";
        }

        private bool SelectedPlanHasTrial => false;

        /// <summary>
        /// A case-sensitive pattern match works here because SelectedPlan is only ever assigned
        /// lowercase output from NormalizePlan.
        /// </summary>
        private bool SelectedPlanIsLicense =>
            SelectedPlan is "local" or "license-local-basic" or "license-local-vendor-market";

        private bool SelectedPlanIsConnection =>
            string.Equals(SelectedPlan, "local-marketplace-sync", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// "local" and "license-local-basic" share one label, and any value not listed gives null.
        /// </summary>
        private string? SelectedPlanLabel => SelectedPlan.ToLowerInvariant() switch
        {
            "essential"               => "Essential — $79/month",
            "growth"                  => "Growth — $129/month",
            "marketplace"             => "Marketplace — $299/month",
            "local" or "license-local-basic" => "Local Basic — $999 one-time",
            "license-local-vendor-market"    => "Local Vendor Market — $1,199 one-time",
            "local-marketplace-sync"  => "Sync — $199/month",
            "updates"                 => "Yearly Updates — $199/year",
            _                         => null
        };

        private string SelectedPlanBadge => SelectedPlan.ToLowerInvariant() switch
        {
            "local" or "license-local-basic" or "license-local-vendor-market" => "One-time license",
            "growth"                  => "Monthly plan",
            "local-marketplace-sync"  => "Connected add-on",
            "updates"                 => "Yearly add-on",
            "essential" or "marketplace" => "Monthly plan",
            _                         => "Selected"
        };

        /// <summary>
        /// Escaping keeps the return path inside a single query value; for example, "/a?b=1"
        /// becomes "%2Fa%3Fb%3D1".
        /// </summary>
        private string LoginUrl => "/login?returnUrl=" + Uri.EscapeDataString(ReturnUrl);

        protected override void OnInitialized()
        {
            _formStartedUtcTicks = DateTime.UtcNow.Ticks;

            var uri = Nav.ToAbsoluteUri(Nav.Uri);
            var q = QueryHelpers.ParseQuery(uri.Query);

            if (q.TryGetValue("error", out var qErr) && !string.IsNullOrWhiteSpace(qErr))
                _error = qErr.ToString();

            if (q.TryGetValue("returnUrl", out var qReturnUrl) && !string.IsNullOrWhiteSpace(qReturnUrl))
            {
                var candidateReturnUrl = qReturnUrl.ToString().Trim();
                // Only site-rooted paths are accepted. "/x" passes, while "//host" and "/\host"
                // are rejected because browsers can treat them as links to another host. An
                // absolute URL fails the leading-slash test, and any rejected value leaves the
                // default in place.
                if (candidateReturnUrl.StartsWith("/", StringComparison.Ordinal) &&
                    !candidateReturnUrl.StartsWith("//", StringComparison.Ordinal) &&
                    !candidateReturnUrl.StartsWith("/\\", StringComparison.Ordinal))
                {
                    ReturnUrl = candidateReturnUrl;
                }
            }

            if (q.TryGetValue("plan", out var qPlan) && !string.IsNullOrWhiteSpace(qPlan))
            {
                // For example, " Pro " normalizes to "growth" and is kept. An unknown value such
                // as "gold" passes through lowercased, fails the set check, and SelectedPlan stays
                // empty.
                var normalizedPlan = NormalizePlan(qPlan.ToString());
                if (AllowedPlans.Contains(normalizedPlan))
                    SelectedPlan = normalizedPlan;
            }

            if (q.TryGetValue("email", out var qEmail) && !string.IsNullOrWhiteSpace(qEmail))
                _model.Email = qEmail.ToString().Trim();

            // The request token comes from the current HttpContext, which exists only during the
            // prerender request; under an interactive circuit it can be null, and the token
            // persisted during prerendering is used.
            if (string.IsNullOrWhiteSpace(_antiToken))
            {
                var http = HttpContextAccessor.HttpContext;
                if (http != null)
                {
                    // Also writes the matching cookie token to the response, so the request token
                    // can be validated against it when the form is posted.
                    var tokens = Antiforgery.GetAndStoreTokens(http);
                    _antiToken = tokens.RequestToken ?? "";
                }
                else
                {
                    _antiToken = AntiforgeryState.GetAntiforgeryToken()?.Value ?? "";
                }
            }

            // With no token from either source, this message replaces any error taken from the
            // query string.
            if (string.IsNullOrWhiteSpace(_antiToken))
            {
                _error = "Unable to initialize the form. Please refresh the page and try again.";
            }
        }

        /// <summary>
        /// Trims and lowercases the input, then maps known aliases to canonical names. Unrecognized
        /// input comes back trimmed and lowercased, and null becomes an empty string.
        /// </summary>
        private static string NormalizePlan(string? plan) =>
            (plan ?? "").Trim().ToLowerInvariant() switch
            {
                "starter" or "essential-monthly" => "essential",
                "pro" or "growth-monthly"        => "growth",
                "business" or "marketplace-monthly" => "marketplace",
                "license" or "local"         => "local",
                "license-local-basic" or "local-license" or "license-local" => "license-local-basic",
                "local-vendor-market" or "license-local-vendor-market" => "license-local-vendor-market",
                "marketplace-connection" or "local-plus-marketplace"
                    or "local-marketplace-connection" => "local-marketplace-sync",
                "addon-updates" or "license-updates" => "updates",
                _ => (plan ?? "").Trim().ToLowerInvariant()
            };
    }
}
