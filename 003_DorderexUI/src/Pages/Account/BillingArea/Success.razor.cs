/*
 * Shows the page a buyer lands on after checkout and picks which next step to offer.
 * OnInitializedAsync reads the query string (returnUrl, session_id, plan, refreshed). If a session
 * id is present it asks /api/stripe/session-info for the real purchase details, which replace the
 * query values. BuildRenderTree then reads the fields it set and renders one of five states in a
 * fixed priority: loading, error, local one-time purchase, straight to dashboard, or onboarding.
 * For a subscription, the first visit forces one full browser reload with refreshed=1 added to the
 * URL, and the presence of that key stops a second reload.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.WebUtilities;

namespace Dorderex.UI.Pages.Account.BillingArea;

[Route("/billing/success")]
public class Success : ComponentBase
{
    /// <summary>
    /// Concatenated straight into raw markup strings in three places, so it must stay a plain path
    /// with no quotes or markup characters.
    /// </summary>
    private const string DownloadLocalUrl = "/download/local/start";

    /// <summary>
    /// Appended as raw markup after the main element on every render. There are three separate
    /// 768px media blocks, and where they set the same property on .st-success-check the later
    /// block applies by cascade order, so on narrow screens the circle ends up 92px.
    /// </summary>
    private const string PageStyles = """
<style>
    .st-success-hero {
        display: flex;
        align-items: center;
        gap: 22px;
        margin-bottom: 18px;
    }

    .st-success-text {
        display: flex;
        flex-direction: column;
        justify-content: center;
    }

    .st-success-check {
        width: 64px; /* smaller circle */
        height: 64px;
        border-radius: 999px;
        display: grid;
        place-items: center;
        background: linear-gradient(135deg, #22c55e, #16a34a);
        box-shadow: 0 14px 30px rgba(34, 197, 94, .28), inset 0 1px 0 rgba(255,255,255,.35);
    }

        .st-success-check i {
            font-size: 34px; /* slightly smaller */
            color: #ffffff;
            /* ?? makes the check look thicker */
            text-shadow: 0 0 0.5px #fff, 0 0 0.5px #fff, 0 0 0.5px #fff;
        }

    @media (max-width: 768px) {
        .st-success-check {
            width: 56px;
            height: 56px;
        }

            .st-success-check i {
                font-size: 30px;
            }
    }

    @media (max-width: 768px) {
        .st-success-check-wrap {
            justify-content: center;
        }

        .st-success-check {
            width: 92px;
            height: 92px;
            font-size: 48px;
        }
    }

    @media (max-width: 768px) {
        .st-success-hero {
            flex-direction: column;
            align-items: center;
            text-align: center;
        }
    }
</style>
""";

    /// <summary>
    /// JS is used only for the clipboard copy, Http only for the session-info lookup, and Nav for
    /// reading the query string and forcing the reload.
    /// </summary>
    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    [Inject]
    private HttpClient Http { get; set; } = default!;

    [Inject]
    private NavigationManager Nav { get; set; } = default!;

    /// <summary>
    /// Starts true so any render made while OnInitializedAsync awaits shows the "finalizing" text;
    /// only the finally block clears it.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Set only in the catch block; any non-blank value takes priority over every other branch
    /// except loading, in both the hero text and the next-step section.
    /// </summary>
    private string? _error;

    /// <summary>
    /// Holds a normalized plan key; left empty when neither the query nor the server supplies one,
    /// which the summary displays as "unknown".
    /// </summary>
    private string _plan = "";
    /// <summary>
    /// Replaced only by a return URL that passed SanitizeReturnUrl, so the primary link stays a
    /// site-relative path.
    /// </summary>
    private string _returnUrl = "/onboarding";
    /// <summary>
    /// True when the server flags a one-time local purchase or the plan is "local" or
    /// "license-local".
    /// </summary>
    private bool _isLocalOneTime;

    /// <summary>
    /// Comes only from the server response; the query string cannot set it.
    /// </summary>
    private bool _setupComplete;
    private string? _sessionId;

    /// <summary>
    /// Rendered in the activation section only for local one-time purchases and only when not
    /// blank.
    /// </summary>
    private string? _licenseKey;
    private string? _customerEmail;

    /// <summary>
    /// A marketplace-sync plan always goes to the dashboard, even when the server marks it one-time
    /// local. Any other plan goes there only if it is not local one-time and either setup is
    /// complete or returnUrl points at the owner or dashboard area. Example: plan "growth", setup
    /// incomplete, returnUrl "/owner/billing" gives true, while plan "local" with returnUrl
    /// "/owner" gives false.
    /// </summary>
    private bool _goStraightToDashboard
        => IsMarketplaceSyncPlan(_plan) ||
           (!_isLocalOneTime && (_setupComplete || IsDashboardReturnUrl(_returnUrl)));

    private string PrimaryActionText =>
        _goStraightToDashboard ? "Go to Dashboard" : "Continue to Onboarding";

    /// <summary>
    /// Either the fixed dashboard path or the sanitized return URL, never a value taken raw from
    /// the query.
    /// </summary>
    private string PrimaryActionUrl =>
        _goStraightToDashboard ? "/owner" : _returnUrl;

    /// <summary>
    /// Writes the render tree by hand. Each sequence number is a fixed constant, and each branch
    /// uses its own range so the diff can match elements between renders. When editing, keep the
    /// numbers unique and unchanging, and keep every Open paired with a Close.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, "Billing Success | Dorderex");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");

        builder.OpenElement(4, "main");
        builder.AddAttribute(5, "class", "st-marketing-page");
        builder.AddAttribute(6, "role", "main");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "st-shell st-home-stack");

        // Hero with purchase summary
        builder.OpenElement(9, "section");
        builder.AddAttribute(10, "class", "st-section st-section-plain");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "st-hero");
        builder.AddMarkupContent(13,
            "<div class=\"st-kicker\"><i class=\"bi bi-check-circle\"></i>\r\n                    Billing Success\r\n                </div>\r\n\r\n                ");

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "st-hero-grid");

        builder.OpenElement(16, "section");
        builder.AddAttribute(17, "class", "st-hero-copy");
        builder.AddMarkupContent(18,
            "<div class=\"st-success-hero\"><div class=\"st-success-check\"><i class=\"bi bi-check2\"></i></div>\r\n\r\n                            <div class=\"st-success-text\"><h1 class=\"st-hero-title\">\r\n                                    Payment successful.\r\n                                </h1></div></div>");

        // The order of these checks sets priority: while loading, nothing else shows, and an error
        // outranks the local, dashboard and onboarding texts.
        if (_loading)
        {
            builder.AddMarkupContent(19,
                "<p class=\"st-hero-sub\">\r\n                                Finalizing your purchase and preparing your next step.\r\n                            </p>");
        }
        else if (!string.IsNullOrWhiteSpace(_error))
        {
            builder.AddMarkupContent(20,
                "<p class=\"st-hero-sub\">\r\n                                Your payment appears successful, but Dorderex could not fully verify every purchase detail on this page.\r\n                            </p>");
        }
        else if (_isLocalOneTime)
        {
            builder.AddMarkupContent(21,
                "<p class=\"st-hero-sub\">\r\n                                Your local purchase completed successfully. Download Dorderex Local, install it on your Windows PC,\r\n                                then activate it with your license key.\r\n                            </p>");
        }
        else if (_goStraightToDashboard)
        {
            builder.AddMarkupContent(22,
                "<p class=\"st-hero-sub\">\r\n                                Your payment was confirmed and your workspace is already set up. Go straight to your Dorderex dashboard.\r\n                            </p>");
        }
        else
        {
            builder.AddMarkupContent(23,
                "<p class=\"st-hero-sub\">\r\n                                Your checkout completed successfully. Continue to onboarding to finish your store setup before using Dorderex.\r\n                            </p>");
        }

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "st-hero-actions");
        // The local download link is fixed markup, while the other case is built as an element so
        // its href and text can come from the computed properties and be encoded by the renderer.
        if (_isLocalOneTime)
        {
            builder.AddMarkupContent(26,
                "<a class=\"st-btn st-btn-primary\" href=\"" + DownloadLocalUrl + "\">\r\n                                    Download Dorderex Local\r\n                                </a>");
        }
        else
        {
            builder.OpenElement(27, "a");
            builder.AddAttribute(28, "class", "st-btn st-btn-primary");
            builder.AddAttribute(29, "href", PrimaryActionUrl);
            builder.AddContent(30, PrimaryActionText);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(31, "\r\n\r\n                        ");

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "st-hero-mini-grid");

        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "st-hero-mini");
        builder.AddMarkupContent(36, "<i class=\"bi bi-credit-card-2-front\"></i>\r\n                                ");
        builder.OpenElement(37, "span");
        // Shows the friendly plan name, or the lowercased raw key for a plan it does not
        // recognise.
        builder.AddContent(38, GetPlanDisplayName(_plan));
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(39, "\r\n\r\n                            ");
        builder.AddMarkupContent(40,
            "<div class=\"st-hero-mini\"><i class=\"bi bi-shield-check\"></i>\r\n                                <span>Payment confirmed</span></div>\r\n\r\n                            ");

        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "st-hero-mini");
        builder.AddMarkupContent(43, "<i class=\"bi bi-arrow-right-circle\"></i>\r\n                                ");
        builder.OpenElement(44, "span");
        // Follows the same local, dashboard, onboarding order as the body sections below.
        builder.AddContent(45, GetNextStepLabel());
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement(); // mini grid
        builder.CloseElement(); // hero copy
        builder.AddMarkupContent(46, "\r\n\r\n                    ");

        builder.OpenElement(47, "aside");
        builder.AddAttribute(48, "class", "st-card-strong st-proof-list-card");
        builder.AddMarkupContent(49,
            "<div class=\"st-card-head\"><div class=\"st-card-title\">Purchase summary</div>\r\n                            <div class=\"st-card-sub\">\r\n                                Your checkout result and recommended next step.\r\n                            </div></div>\r\n\r\n                        ");

        builder.OpenElement(50, "ul");
        builder.AddAttribute(51, "class", "st-feature-list");

        builder.OpenElement(52, "li");
        builder.AddMarkupContent(53, "<span class=\"st-icon-box\"><i class=\"bi bi-box-seam\"></i></span>\r\n                                ");
        builder.OpenElement(54, "span");
        builder.AddMarkupContent(55, "<b>Plan</b>\r\n                                    ");
        builder.OpenElement(56, "small");
        builder.AddContent(57, GetPlanDisplayName(_plan));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The session row appears only when a session id came in the query, cut to twelve
        // characters by ShortSession.
        if (!string.IsNullOrWhiteSpace(_sessionId))
        {
            builder.OpenElement(58, "li");
            builder.AddMarkupContent(59, "<span class=\"st-icon-box\"><i class=\"bi bi-receipt\"></i></span>\r\n                                    ");
            builder.OpenElement(60, "span");
            builder.AddMarkupContent(61, "<b>Session</b>\r\n                                        ");
            builder.OpenElement(62, "small");
            builder.AddContent(63, ShortSession(_sessionId));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(64, "li");
        builder.AddMarkupContent(65, "<span class=\"st-icon-box\"><i class=\"bi bi-arrow-repeat\"></i></span>\r\n                                ");
        builder.OpenElement(66, "span");
        builder.AddMarkupContent(67, "<b>Type</b>\r\n                                    ");
        builder.OpenElement(68, "small");
        builder.AddContent(69, _isLocalOneTime ? "One-time local purchase" : "Subscription");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Local one-time purchases have no workspace, so this row is left out for them.
        if (!_isLocalOneTime)
        {
            builder.OpenElement(70, "li");
            builder.AddMarkupContent(71, "<span class=\"st-icon-box\"><i class=\"bi bi-house-check\"></i></span>\r\n                                    ");
            builder.OpenElement(72, "span");
            builder.AddMarkupContent(73, "<b>Workspace</b>\r\n                                        ");
            builder.OpenElement(74, "small");
            builder.AddContent(75, _goStraightToDashboard ? "Setup complete" : "Setup required");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // These five closes match the list, the aside, the hero grid, the st-hero div and the
        // outer section, in that order.
        builder.CloseElement(); // ul
        builder.CloseElement(); // aside
        builder.CloseElement(); // hero grid
        builder.CloseElement(); // hero
        builder.CloseElement(); // section

        // Next step sections
        if (_loading)
        {
            builder.AddMarkupContent(76,
                "<section class=\"st-section st-section-surface\"><article class=\"st-card-muted st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-hourglass-split\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Finalizing purchase</div>\r\n                        <p class=\"st-card-sub\">\r\n                            Dorderex is checking your checkout session and preparing your next step.\r\n                        </p></div></article></section>");
        }
        else if (!string.IsNullOrWhiteSpace(_error))
        {
            // The error message is added as text content, so it is HTML-encoded rather than
            // injected as markup.
            builder.OpenElement(77, "section");
            builder.AddAttribute(78, "class", "st-section st-section-accent");
            builder.OpenElement(79, "article");
            builder.AddAttribute(80, "class", "st-card-flat st-card-row");
            builder.AddMarkupContent(81, "<span class=\"st-icon-box\"><i class=\"bi bi-exclamation-triangle\"></i></span>\r\n                    ");

            builder.OpenElement(82, "div");
            builder.AddAttribute(83, "class", "st-card-row-content");
            builder.AddMarkupContent(84, "<div class=\"st-card-title\">Purchase details need review</div>\r\n                        ");
            builder.OpenElement(85, "p");
            builder.AddAttribute(86, "class", "st-card-sub");
            builder.AddContent(87, _error);
            builder.CloseElement();
            builder.AddMarkupContent(88, "\r\n\r\n                        ");

            builder.OpenElement(89, "div");
            builder.AddAttribute(90, "class", "st-cta-actions mt-3");
            // Even after a failed lookup the buyer still gets a way forward, either the download
            // or the computed primary action.
            if (_isLocalOneTime)
            {
                builder.AddMarkupContent(91,
                    "<a class=\"st-btn st-btn-primary\" href=\"" + DownloadLocalUrl + "\">Download Dorderex Local</a>");
            }
            else
            {
                builder.OpenElement(92, "a");
                builder.AddAttribute(93, "class", "st-btn st-btn-primary");
                builder.AddAttribute(94, "href", PrimaryActionUrl);
                builder.AddContent(95, PrimaryActionText);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_isLocalOneTime)
        {
            // The activation key section needs a key from the server, but the download panel below
            // shows either way.
            if (!string.IsNullOrWhiteSpace(_licenseKey))
            {
                builder.OpenElement(96, "section");
                builder.AddAttribute(97, "class", "st-section st-section-surface");
                builder.AddMarkupContent(98,
                    "<div class=\"st-section-head\"><div class=\"st-kicker\">Activation key</div>\r\n                        <h2 class=\"st-section-title\">Save your Dorderex Local activation key.</h2>\r\n                        <p class=\"st-section-sub\">\r\n                            You will use this key to activate Dorderex Local after installing it on your Windows PC.\r\n                        </p></div>\r\n\r\n                    ");

                builder.OpenElement(99, "article");
                builder.AddAttribute(100, "class", "st-card-muted");

                builder.OpenElement(101, "div");
                builder.AddAttribute(102, "class", "st-license-key-box");
                builder.AddContent(103, _licenseKey);
                builder.CloseElement();
                builder.AddMarkupContent(104, "\r\n\r\n                        ");

                builder.OpenElement(105, "div");
                builder.AddAttribute(106, "class", "st-cta-actions mt-3");
                builder.OpenElement(107, "button");
                builder.AddAttribute(108, "type", "button");
                builder.AddAttribute(109, "class", "st-btn st-btn-outline");
                // The EventCallback is bound to this component, so the component re-renders after
                // the copy finishes.
                builder.AddAttribute(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyKeyAsync));
                builder.AddMarkupContent(111, "\r\n                                Copy Key\r\n                            ");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }

            builder.AddMarkupContent(112,
                "<section class=\"st-cta-panel\"><div><div class=\"st-cta-title\">Download Dorderex Local next.</div>\r\n                    <div class=\"st-cta-sub\">\r\n                        Install the app, then activate it with your license key.\r\n                    </div></div>\r\n\r\n                <div class=\"st-cta-actions\"><a class=\"st-btn st-btn-primary\" href=\"" + DownloadLocalUrl + "\">Download Dorderex Local</a></div></section>");
        }
        else if (_goStraightToDashboard)
        {
            // Static markup for the ready-workspace case; only the call-to-action link below uses
            // computed values.
            builder.AddMarkupContent(113,
                "<section class=\"st-section st-section-dark\"><div class=\"st-section-head\"><div class=\"st-kicker\">Workspace ready</div>\r\n                    <h2 class=\"st-section-title\">Your subscription is active.</h2>\r\n                    <p class=\"st-section-sub\">\r\n                        Your workspace was already set up, so you can return directly to your Dorderex dashboard.\r\n                    </p></div>\r\n\r\n                <div class=\"st-grid-3\"><article class=\"st-card-accent st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-house-door\"></i></span>\r\n                        <div class=\"st-card-row-content\"><div class=\"st-card-title\">Dashboard ready</div>\r\n                            <p class=\"st-card-sub\">\r\n                                Continue back to your owner dashboard and keep using Dorderex.\r\n                            </p></div></article>\r\n\r\n                    <article class=\"st-card-accent st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-shield-check\"></i></span>\r\n                        <div class=\"st-card-row-content\"><div class=\"st-card-title\">Payment confirmed</div>\r\n                            <p class=\"st-card-sub\">\r\n                                Your billing update has been completed successfully.\r\n                            </p></div></article>\r\n\r\n                    <article class=\"st-card-accent st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-arrow-clockwise\"></i></span>\r\n                        <div class=\"st-card-row-content\"><div class=\"st-card-title\">Access restored</div>\r\n                            <p class=\"st-card-sub\">\r\n                                Your subscription status should now reflect the updated plan.\r\n                            </p></div></article></div></section>");

            builder.OpenElement(114, "section");
            builder.AddAttribute(115, "class", "st-cta-panel");
            builder.AddMarkupContent(116,
                "<div><div class=\"st-cta-title\">Go back to your dashboard.</div>\r\n                    <div class=\"st-cta-sub\">\r\n                        Your payment is confirmed and your workspace is ready.\r\n                    </div></div>\r\n\r\n                ");
            builder.OpenElement(117, "div");
            builder.AddAttribute(118, "class", "st-cta-actions");
            builder.OpenElement(119, "a");
            builder.AddAttribute(120, "class", "st-btn st-btn-primary");
            builder.AddAttribute(121, "href", PrimaryActionUrl);
            builder.AddContent(122, PrimaryActionText);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            // The onboarding case, where PrimaryActionUrl is the sanitized return URL (by default
            // "/onboarding").
            builder.AddMarkupContent(123,
                "<section class=\"st-section st-section-dark\"><div class=\"st-section-head\"><div class=\"st-kicker\">Next steps</div>\r\n                    <h2 class=\"st-section-title\">Finish setup and start using Dorderex.</h2>\r\n                    <p class=\"st-section-sub\">\r\n                        Continue to onboarding, complete the setup checklist, and begin using your Dorderex workspace.\r\n                    </p></div></section>");

            builder.OpenElement(124, "section");
            builder.AddAttribute(125, "class", "st-cta-panel");
            builder.AddMarkupContent(126,
                "<div><div class=\"st-cta-title\">Continue into Dorderex.</div>\r\n                    <div class=\"st-cta-sub\">\r\n                        Finish setup and start running your workspace.\r\n                    </div></div>\r\n\r\n                ");
            builder.OpenElement(127, "div");
            builder.AddAttribute(128, "class", "st-cta-actions");
            builder.OpenElement(129, "a");
            builder.AddAttribute(130, "class", "st-btn st-btn-primary");
            builder.AddAttribute(131, "href", PrimaryActionUrl);
            builder.AddContent(132, PrimaryActionText);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement(); // shell
        builder.CloseElement(); // main

        builder.AddMarkupContent(133, "\r\n\r\n\r\n");
        // Emitted after main closes, so the style block sits outside the page structure but still
        // applies to it.
        builder.AddMarkupContent(134, PageStyles);
    }

    /// <summary>
    /// Fills the page state in a fixed order: the query values first, then the server response over
    /// them, then a local-purchase fallback. Any exception leaves the query-derived plan in place
    /// and sets _error. The finally block clears _loading even on the early return after the
    /// reload.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var query = QueryHelpers.ParseQuery(Nav.ToAbsoluteUri(Nav.Uri).Query);

        // Only the key's presence matters; its value is never read.
        var alreadyRefreshed = query.ContainsKey("refreshed");

        if (query.TryGetValue("returnUrl", out var returnUrlValue))
        {
            // A return URL rejected by the sanitizer falls back to "/onboarding" rather than
            // keeping the previous value.
            _returnUrl = SanitizeReturnUrl(returnUrlValue.ToString()) ?? "/onboarding";
        }

        if (query.TryGetValue("session_id", out var sessionIdValue))
        {
            _sessionId = sessionIdValue.ToString();
        }

        if (query.TryGetValue("plan", out var planValue))
        {
            _plan = NormalizePlan(planValue.ToString());
        }

        try
        {
            _plan = NormalizePlan(_plan);

            if (!string.IsNullOrWhiteSpace(_sessionId))
            {
                // GetFromJsonAsync throws on a non-success status or unreadable JSON, which sends
                // control to the catch block. The session id is escaped so it cannot change the
                // query string.
                var info = await Http.GetFromJsonAsync<CheckoutSessionInfoDto>(
                    $"/api/stripe/session-info?session_id={Uri.EscapeDataString(_sessionId)}");

                if (info is not null)
                {
                    // Server values fully replace those from the query, including the plan, even
                    // when the server's plan is blank.
                    _plan = NormalizePlan(info.Plan);
                    _isLocalOneTime = info.IsOneTimeLocal;
                    _customerEmail = info.CustomerEmail;
                    _licenseKey = info.LicenseKey;
                    _setupComplete = info.SetupComplete;

                    // Reloads at most once: only on the first visit, only for subscriptions, and
                    // only when the server named a plan. Example:
                    // ".../billing/success?session_id=cs_1&plan=growth" becomes
                    // "...&plan=growth&refreshed=1". After a 750 ms pause a forced load fetches
                    // the page again from the browser. The return skips the line below, but the
                    // finally block still runs.
                    if (!alreadyRefreshed && !_isLocalOneTime && !string.IsNullOrWhiteSpace(info.Plan))
                    {
                        var separator = Nav.Uri.Contains('?') ? "&" : "?";
                        var refreshedUrl = Nav.Uri + separator + "refreshed=1";

                        await Task.Delay(750);
                        Nav.NavigateTo(refreshedUrl, true);
                        return;
                    }
                }
            }

            // Combined with OR so either the server flag or a local plan name is enough to treat
            // the purchase as local one-time.
            _isLocalOneTime = IsLocalOneTimePlan(_plan) || _isLocalOneTime;
        }
        catch
        {
            // Only the plan name can mark the purchase as local here, because the server's flag is
            // never copied when the lookup fails.
            _isLocalOneTime = IsLocalOneTimePlan(_plan);
            _error = "We could not fully verify your purchase details, but your payment appears successful.";
        }
        finally
        {
            _loading = false;
        }
    }

    private async Task CopyKeyAsync()
    {
        // Does nothing without a key, since the button is only rendered when one exists.
        if (string.IsNullOrWhiteSpace(_licenseKey))
            return;

        // Calls the browser clipboard API through JS interop; the page shows no confirmation
        // afterwards.
        await JS.InvokeVoidAsync("navigator.clipboard.writeText", _licenseKey);
    }

    private string GetNextStepLabel()
    {
        if (_isLocalOneTime) return "Download next";
        return _goStraightToDashboard ? "Dashboard next" : "Setup next";
    }

    /// <summary>
    /// Trims and lowercases, then maps the single alias "license" to "license-local". Any other
    /// value, known or not, passes through in its lowercased form. Examples: " License " becomes
    /// "license-local", "Pro" becomes "pro", null becomes "".
    /// </summary>
    private static string NormalizePlan(string? plan)
    {
        var value = (plan ?? "").Trim().ToLowerInvariant();

        return value switch
        {
            "essential" => "essential",
            "growth" => "growth",
            "marketplace" => "marketplace",
            "local" => "local",
            "local-marketplace-sync" => "local-marketplace-sync",
            "license-local" => "license-local",
            "license" => "license-local",
            "updates" => "updates",
            "license-updates" => "license-updates",
            _ => value
        };
    }

    /// <summary>
    /// Only "local" and "license-local" count; "license-updates" and "local-marketplace-sync" are
    /// not treated as one-time local purchases.
    /// </summary>
    private static bool IsLocalOneTimePlan(string plan)
    {
        var p = NormalizePlan(plan);
        return p == "local" || p == "license-local";
    }

    /// <summary>
    /// Used by _goStraightToDashboard, where it outranks the local one-time flag.
    /// </summary>
    private static bool IsMarketplaceSyncPlan(string plan)
    {
        var p = NormalizePlan(plan);
        return p == "local-marketplace-sync";
    }

    /// <summary>
    /// Both "local" and "license-local" show as "Local". An empty key shows "unknown", and an
    /// unrecognised key such as "pro" is shown as is.
    /// </summary>
    private static string GetPlanDisplayName(string plan)
    {
        var p = NormalizePlan(plan);

        return p switch
        {
            "essential" => "Essential",
            "growth" => "Growth",
            "marketplace" => "Marketplace",
            "local" => "Local",
            "local-marketplace-sync" => "Sync",
            "license-local" => "Local",
            "license-updates" => "Local + 1 Year Updates",
            "updates" => "Updates",
            _ => string.IsNullOrWhiteSpace(p) ? "unknown" : p
        };
    }

    /// <summary>
    /// Keeps the first twelve UTF-16 characters and adds an ellipsis; a twenty-character id becomes
    /// twelve characters plus "…".
    /// </summary>
    private static string ShortSession(string s)
    {
        if (string.IsNullOrWhiteSpace(s)) return "";
        return s.Length <= 12 ? s : s.Substring(0, 12) + "…";
    }

    /// <summary>
    /// Returns the input unchanged or null, and null makes the caller fall back to "/onboarding".
    /// It rejects blank input, anything that parses as an absolute URI, anything not starting with
    /// "/", a second character of "/" or "\" (protocol-relative forms like "//host"), and any
    /// control character.
    /// </summary>
    private static string? SanitizeReturnUrl(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
            return null;

        if (Uri.TryCreate(url, UriKind.Absolute, out _))
            return null;

        if (!url.StartsWith("/"))
            return null;

        if (url.Length > 1 && (url[1] == '/' || url[1] == '\\'))
            return null;

        foreach (var c in url)
        {
            if (char.IsControl(c))
                return null;
        }

        return url;
    }

    /// <summary>
    /// Trims and lowercases before matching. Example: " /Owner/Settings " matches, but "/owners"
    /// does not, because only an exact "/owner" or "/dashboard", or one of them followed by "/",
    /// counts.
    /// </summary>
    private static bool IsDashboardReturnUrl(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
            return false;

        var value = url.Trim().ToLowerInvariant();

        return value == "/owner" ||
               value.StartsWith("/owner/") ||
               value == "/dashboard" ||
               value.StartsWith("/dashboard/");
    }

    /// <summary>
    /// Shape of the session-info JSON, read with the web serializer defaults used by
    /// GetFromJsonAsync. Only Plan, IsOneTimeLocal, CustomerEmail, LicenseKey and SetupComplete are
    /// copied into the page's state.
    /// </summary>
    private sealed record CheckoutSessionInfoDto(
        string SessionId,
        string Plan,
        bool IsOneTimeLocal,
        string? CustomerEmail,
        string? PaymentStatus,
        string? Mode,
        string? LicenseKey,
        bool SetupComplete);
}
