/*
 * Renders and runs the vendor's storefront settings page as a Blazor component with a hand-written
 * render tree. On first load it resolves the current vendor through the portal context, reads the
 * vendor and workspace rows, and copies the stored values into a private form model. That model
 * feeds an EditForm: a valid submit runs SaveAsync, which trims the values, caps their length and
 * writes them back. A hero-image upload stores the file under the web root and then reuses
 * SaveAsync to persist the new URL. Shared fields such as VendorId, WorkspaceId, IsSaving and
 * Message tie loading, saving, uploading and rendering together.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Authorization;
using Dorderex.Data;
using Dorderex.UI.Components.Shared;
using Dorderex.UI.Services;
using Dorderex.UI.Layout.Vendor;

namespace Dorderex.UI.Pages.Vendor.Pages;

/// <summary>
/// Only authorized users reach this page at /vendor/website. It renders inside VendorLayout, and
/// the nested attribute declared at the bottom of the class makes it run in interactive server
/// mode.
/// </summary>
[Authorize]
[Route("/vendor/website")]
[Layout(typeof(VendorLayout))]
[VendorWebsite.InteractiveServerRenderMode]

public class VendorWebsite : ComponentBase
{
    /// <summary>
    /// The cap is 2 × 1024 × 1024 = 2,097,152 bytes. The same value goes to the image-preparation
    /// step and to OpenReadStream, so both apply the same 2 MB limit.
    /// </summary>
    const long MaxHeroBytes = 2 * 1024 * 1024;

    [Inject] NavigationManager Nav { get; set; } = default!;
    [Inject] IWebHostEnvironment Env { get; set; } = default!;
    [Inject] PageTitleService TitleService { get; set; } = default!;
    [Inject] VendorLoadingState LoadingState { get; set; } = default!;
    [Inject] VendorPortalContextService VendorPortalContext { get; set; } = default!;
    /// <summary>
    /// LoadAsync, SaveAsync and UploadHeroAsync each create a short-lived context from this
    /// factory. No DbContext is held for the life of the component.
    /// </summary>
    [Inject] IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;

    /// <summary>
    /// This starts as true because the first render happens while OnInitializedAsync is still
    /// awaiting LoadAsync. That first render therefore shows the loading panel.
    /// </summary>
    bool IsLoading = true;
    /// <summary>
    /// A value of 0 means no usable vendor. LoadAsync sets it when the context is null, the vendor
    /// row is missing or loading fails. Rendering then shows the "no vendor" panel, and uploads
    /// return early.
    /// </summary>
    int VendorId;
    /// <summary>
    /// Used as a database filter next to VendorId, and also placed in the billing-portal and return
    /// URLs.
    /// </summary>
    Guid WorkspaceId;
    /// <summary>
    /// Set by both SaveAsync and UploadHeroAsync. While it is true, the file input and the submit
    /// button are disabled.
    /// </summary>
    bool IsSaving;
    bool IsWebsiteEnabled;
    bool VendorWebsiteAllowed;
    /// <summary>
    /// A null value means no end date, so an enabled website stays active indefinitely (see
    /// IsWebsiteActive).
    /// </summary>
    DateTime? PaidThruUtc;
    /// <summary>
    /// Computed in LoadAsync. It is true only when the website is enabled and the vendor has a
    /// non-blank Stripe customer id. It decides whether the Manage Billing link appears.
    /// </summary>
    bool CanManageWebsiteBilling;
    /// <summary>
    /// Both slugs must be non-blank for PreviewUrl to produce an address.
    /// </summary>
    string? PublicSlug;
    string? WorkspaceSlug;

    /// <summary>
    /// When non-blank, this is rendered as an alert above every state branch, including the panel
    /// shown after a failed load.
    /// </summary>
    string? Message;
    bool MessageIsError;

    /// <summary>
    /// Holds the defaults of WebsiteModel until LoadAsync replaces the whole instance with the
    /// stored vendor values.
    /// </summary>
    WebsiteModel Model = new();

    string VendorWebsiteCheckoutHref => "/checkout?plan=vendor-website-starter&returnUrl=/vendor/website";

    /// <summary>
    /// The return URL is escaped because it can carry its own query. For example,
    /// "/vendor/website?workspaceId=X" becomes "%2Fvendor%2Fwebsite%3FworkspaceId%3DX", so it
    /// survives as one parameter value.
    /// </summary>
    string VendorBillingPortalHref =>
        $"/vendor/billing/start-portal?returnUrl={Uri.EscapeDataString(VendorWebsiteReturnUrl)}&workspaceId={WorkspaceId}";

    /// <summary>
    /// Keeps the workspaceId query on the way back only when the page was opened with one, so the
    /// visitor returns to the same branded view.
    /// </summary>
    string VendorWebsiteReturnUrl =>
        IsPublicBrandedPortal ? $"/vendor/website?workspaceId={WorkspaceId}" : "/vendor/website";

    /// <summary>
    /// An enabled site is active when it has no paid-through date or that date is not yet past. For
    /// example, enabled with PaidThruUtc one day ago gives false; enabled with null gives true;
    /// disabled is always false.
    /// </summary>
    bool IsWebsiteActive =>
        IsWebsiteEnabled &&
        (!PaidThruUtc.HasValue || PaidThruUtc.Value >= DateTime.UtcNow);

    /// <summary>
    /// Only shown when IsWebsiteActive is false. An enabled but inactive site can only have a past
    /// PaidThruUtc, which is why it reads "Expired". A site that is not enabled reads "Disabled".
    /// </summary>
    string WebsiteStatusText => IsWebsiteEnabled ? "Expired" : "Disabled";

    /// <summary>
    /// Checks the current URL, relative to the base URI, for a "workspaceId=" query, ignoring case.
    /// It also requires a loaded workspace. For example, "vendor/website?WorkspaceId=..." counts
    /// once WorkspaceId is set.
    /// </summary>
    bool IsPublicBrandedPortal =>
        WorkspaceId != Guid.Empty &&
        Nav.ToBaseRelativePath(Nav.Uri).Contains("workspaceId=", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Returns null unless both slugs are present. The render code uses null to hide the Preview
    /// control entirely.
    /// </summary>
    string? PreviewUrl =>
        !string.IsNullOrWhiteSpace(PublicSlug) && !string.IsNullOrWhiteSpace(WorkspaceSlug)
            ? $"https://{PublicSlug}.{WorkspaceSlug}.storefront.example"
            : null;

    /// <summary>
    /// Sequence numbers are fixed literals so Blazor's diff can match frames between renders. The
    /// page title goes first, then the VendorPage wrapper whose child content is RenderPageContent,
    /// then the inline style block.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, "Vendor Online Store | Dorderex")));
        builder.CloseComponent();

        builder.OpenComponent<VendorPage>(3);
        // Title and subtitle are passed empty because RenderPageContent draws its own heading
        // block.
        builder.AddComponentParameter(4, "Title", "");
        builder.AddComponentParameter(5, "Subtitle", "");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)RenderPageContent);
        builder.CloseComponent();

        builder.AddMarkupContent(7, PageStyles);
    }

    /// <summary>
    /// Builds the page body. It shows the heading with the status pill, an optional alert, and then
    /// exactly one of: loading, no vendor, or the vendor branch. The vendor branch holds a gating
    /// notice or billing panel followed by the settings form.
    /// </summary>
    void RenderPageContent(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "vendor-website-page vendor-website-settings vp-public-page");

        b.OpenElement(2, "div");
        b.AddAttribute(3, "class", "st-vendor-page-head vendor-website-head");
        b.AddMarkupContent(4,
            "<div><div class=\"st-vendor-page-title\">Vendor Online Store</div>" +
            "<div class=\"st-vendor-page-subtitle\">Manage your dedicated storefront content, product catalog visibility, social links, and contact options.</div></div>");
        b.OpenElement(5, "div");
        // The pill's class, icon and text all follow IsWebsiteActive. When inactive, the text
        // comes from WebsiteStatusText.
        b.AddAttribute(6, "class", "vendor-website-status " + (IsWebsiteActive ? "active" : "inactive"));
        b.OpenElement(7, "i");
        b.AddAttribute(8, "class", "bi " + (IsWebsiteActive ? "bi-check-circle-fill" : "bi-slash-circle"));
        b.CloseElement();
        b.OpenElement(9, "span");
        b.AddContent(10, IsWebsiteActive ? "Active" : WebsiteStatusText);
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();

        if (!string.IsNullOrWhiteSpace(Message))
        {
            b.OpenElement(11, "div");
            b.AddAttribute(12, "class", "vendor-website-alert " + (MessageIsError ? "error" : "success"));
            b.OpenElement(13, "i");
            b.AddAttribute(14, "class", "bi " + (MessageIsError ? "bi-exclamation-triangle" : "bi-check-circle"));
            b.CloseElement();
            b.OpenElement(15, "span");
            b.AddContent(16, Message);
            b.CloseElement();
            b.CloseElement();
        }

        // Loading is checked before VendorId. While loading, VendorId is still 0, and this order
        // keeps the "no vendor" message from flashing.
        if (IsLoading)
        {
            b.AddMarkupContent(17,
                "<section class=\"vendor-website-panel vendor-website-loading\"><i class=\"bi bi-arrow-repeat\"></i>\n" +
                "<span>Loading website settings...</span></section>");
        }
        else if (VendorId == 0)
        {
            // Reached after a null portal context, a vendor row that does not match both the id
            // and the workspace, or an exception in LoadAsync. In the exception case, the alert
            // above also shows the error text.
            b.AddMarkupContent(18,
                "<section class=\"vendor-website-panel vendor-website-alert error\"><i class=\"bi bi-exclamation-triangle\"></i>\n" +
                "<span>No vendor account is linked to your login yet.</span></section>");
        }
        else
        {
            // Permission is checked before activity. A vendor who is not allowed sees only the
            // notice, even if IsWebsiteEnabled is true. The form below is still rendered in every
            // vendor case.
            if (!VendorWebsiteAllowed)
            {
                b.AddMarkupContent(19,
                    "<div class=\"vendor-website-disabled\">\n" +
                    "Your public profile is still available. Dedicated vendor websites must be allowed by the market owner before you can activate one.\n" +
                    "</div>");
            }
            else if (!IsWebsiteActive)
            {
                // Allowed but inactive, meaning disabled or expired: offers the fixed checkout
                // link and a disabled placeholder button.
                b.OpenElement(20, "div");
                b.AddAttribute(21, "class", "vendor-website-disabled");
                b.AddMarkupContent(22, "\nYour free public profile is still available. Upgrade to a dedicated vendor website for $15/month. Online store checkout is coming soon.\n");
                b.OpenElement(23, "div");
                b.AddAttribute(24, "class", "vendor-website-upgrade-actions");
                b.OpenElement(25, "a");
                b.AddAttribute(26, "class", "st-btn st-btn-secondary");
                b.AddAttribute(27, "href", VendorWebsiteCheckoutHref);
                b.AddMarkupContent(28, "<i class=\"bi bi-window-sidebar me-2\"></i> Website $15/mo\n");
                b.CloseElement();
                b.AddMarkupContent(29, "\n");
                b.AddMarkupContent(30,
                    "<span class=\"st-btn st-btn-outline disabled\" aria-disabled=\"true\"><i class=\"bi bi-bag-check me-2\"></i> Online Store Coming Soon\n</span>");
                b.CloseElement();
                b.CloseElement();
            }
            else
            {
                // Active branch. The billing link appears only when CanManageWebsiteBilling is
                // true. Otherwise an explanatory note is added after the actions block.
                b.OpenElement(31, "div");
                b.AddAttribute(32, "class", "vendor-website-upgrade-note");
                b.AddMarkupContent(33,
                    "<div><strong>Website active</strong>\n" +
                    "<span>Manage your vendor website subscription, invoices, and payment method from Stripe.</span></div>\n");
                b.OpenElement(34, "div");
                b.AddAttribute(35, "class", "vendor-website-upgrade-actions");

                if (CanManageWebsiteBilling)
                {
                    b.OpenElement(36, "a");
                    b.AddAttribute(37, "class", "st-btn st-btn-secondary");
                    b.AddAttribute(38, "href", VendorBillingPortalHref);
                    b.AddMarkupContent(39, "<i class=\"bi bi-credit-card me-2\"></i> Manage Billing\n");
                    b.CloseElement();
                }

                b.AddMarkupContent(40,
                    "<span class=\"st-btn st-btn-outline disabled\" aria-disabled=\"true\">\nOnline Store Coming Soon\n</span>");
                b.CloseElement();
                b.CloseElement();

                if (!CanManageWebsiteBilling)
                {
                    b.AddMarkupContent(41,
                        "<div class=\"vendor-website-upgrade-note vendor-website-billing-note\"><div><strong>Billing portal unavailable</strong>\n" +
                        "<span>This website appears active, but no Stripe customer is linked yet. This can happen for manually enabled vendors or older test subscriptions.</span></div></div>");
                }
            }

            // OnValidSubmit runs SaveAsync only after the EditContext reports no validation
            // errors. The form content is produced by RenderForm for the current EditContext.
            b.OpenComponent<EditForm>(42);
            b.AddComponentParameter(43, "Model", Model);
            b.AddComponentParameter(44, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SaveAsync));
            b.AddAttribute(45, "ChildContent", (RenderFragment<EditContext>)RenderForm);
            b.CloseComponent();
        }

        b.CloseElement();
    }

    RenderFragment RenderForm(EditContext context) => b =>
    {
        // Registers data-annotation validation on the EditContext, so any attributes on
        // WebsiteModel are checked before submit.
        b.OpenComponent<DataAnnotationsValidator>(0);
        b.CloseComponent();

        b.OpenElement(1, "section");
        b.AddAttribute(2, "class", "vendor-website-panel");
        b.AddMarkupContent(3,
            "<div class=\"vendor-website-section-title\"><i class=\"bi bi-window-sidebar\"></i>\n" +
            "<span>Website Details</span></div>");

        b.OpenElement(4, "div");
        b.AddAttribute(5, "class", "row g-3");

        // Each helper call gets its own outer sequence number. The helper opens a region, so its
        // inner numbers restart at 0 without clashing with this builder's numbers.
        RenderTextField(b, 6, "col-md-6", "Website title", Model.Title, v => Model.Title = v, () => Model.Title);
        RenderTextField(b, 7, "col-md-6", "Website tagline", Model.Tagline, v => Model.Tagline = v, () => Model.Tagline);

        b.OpenElement(8, "div");
        b.AddAttribute(9, "class", "col-12");
        b.AddMarkupContent(10, "<label class=\"form-label fw-bold\">Description</label>\n");
        // The text area is bound by hand. Value supplies the current text, ValueChanged writes the
        // edit back to Model.Description, and ValueExpression tells the EditContext which field
        // this input represents.
        b.OpenComponent<InputTextArea>(11);
        b.AddComponentParameter(12, "class", "form-control st-input");
        b.AddComponentParameter(13, "rows", "5");
        b.AddComponentParameter(14, "Value", Model.Description);
        b.AddComponentParameter(15, "ValueChanged", EventCallback.Factory.Create<string?>(this, v => Model.Description = v));
        b.AddComponentParameter(16, "ValueExpression", (Expression<Func<string?>>)(() => Model.Description));
        b.CloseComponent();
        b.CloseElement();

        b.OpenElement(17, "div");
        b.AddAttribute(18, "class", "col-12");
        b.AddMarkupContent(19, "<label class=\"form-label fw-bold\">Hero image</label>");

        // The preview box is drawn only when a hero URL is stored or was just uploaded. It shows
        // the image as a CSS background.
        if (!string.IsNullOrWhiteSpace(Model.HeroImageUrl))
        {
            b.OpenElement(20, "div");
            b.AddAttribute(21, "class", "vendor-website-hero-preview");
            b.AddAttribute(22, "style", "background-image:url('" + Model.HeroImageUrl + "')");
            b.CloseElement();
        }

        // The upload starts as soon as a file is chosen, not on form submit. The input is disabled
        // while IsSaving is true.
        b.OpenComponent<InputFile>(23);
        b.AddComponentParameter(24, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, UploadHeroAsync));
        b.AddComponentParameter(25, "accept", ".png,.jpg,.jpeg,.webp,image/png,image/jpeg,image/webp");
        b.AddComponentParameter(26, "class", "form-control st-input");
        b.AddComponentParameter(27, "disabled", IsSaving);
        b.CloseComponent();
        b.AddMarkupContent(28, "<div class=\"st-muted mt-2\">Upload a wide banner image. JPG, PNG, or WEBP. Maximum size: 2 MB.</div>");
        b.CloseElement();

        // The placeholders only suggest the expected "#rrggbb" form. CleanColor decides what is
        // actually stored.
        RenderTextField(b, 29, "col-md-6", "Primary color", Model.PrimaryColor, v => Model.PrimaryColor = v, () => Model.PrimaryColor, "#2563eb");
        RenderTextField(b, 30, "col-md-6", "Accent color", Model.AccentColor, v => Model.AccentColor = v, () => Model.AccentColor, "#0f172a");

        b.OpenElement(31, "div");
        b.AddAttribute(32, "class", "col-12");
        b.OpenElement(33, "div");
        b.AddAttribute(34, "class", "vendor-website-checks");
        // Each toggle writes straight into Model. The values reach the database only on the next
        // save.
        RenderCheckbox(b, 35, "Show products", Model.ShowProducts, v => Model.ShowProducts = v, () => Model.ShowProducts);
        RenderCheckbox(b, 36, "Show contact form", Model.ShowContactForm, v => Model.ShowContactForm = v, () => Model.ShowContactForm);
        RenderCheckbox(b, 37, "Show phone", Model.ShowPhone, v => Model.ShowPhone = v, () => Model.ShowPhone);
        RenderCheckbox(b, 38, "Show email", Model.ShowEmail, v => Model.ShowEmail = v, () => Model.ShowEmail);
        b.CloseElement();
        b.CloseElement();

        RenderTextField(b, 39, "col-md-6", "Facebook URL", Model.FacebookUrl, v => Model.FacebookUrl = v, () => Model.FacebookUrl);
        RenderTextField(b, 40, "col-md-6", "Instagram URL", Model.InstagramUrl, v => Model.InstagramUrl = v, () => Model.InstagramUrl);
        RenderTextField(b, 41, "col-md-6", "TikTok URL", Model.TikTokUrl, v => Model.TikTokUrl = v, () => Model.TikTokUrl);
        RenderTextField(b, 42, "col-md-6", "YouTube URL", Model.YouTubeUrl, v => Model.YouTubeUrl = v, () => Model.YouTubeUrl);

        b.CloseElement();

        b.OpenElement(43, "div");
        b.AddAttribute(44, "class", "vendor-website-actions");
        b.OpenElement(45, "button");
        b.AddAttribute(46, "class", "st-btn st-btn-primary");
        b.AddAttribute(47, "type", "submit");
        b.AddAttribute(48, "disabled", IsSaving);
        b.AddContent(49, IsSaving ? "Saving..." : "Save Website");
        b.CloseElement();

        // Three cases: an active site with a preview address gets a link opening in a new tab; an
        // address without an active site gets a disabled button; no address renders nothing.
        if (IsWebsiteActive && !string.IsNullOrWhiteSpace(PreviewUrl))
        {
            b.OpenElement(50, "a");
            b.AddAttribute(51, "class", "st-btn st-btn-secondary");
            b.AddAttribute(52, "href", PreviewUrl);
            b.AddAttribute(53, "target", "_blank");
            b.AddAttribute(54, "rel", "noopener");
            b.AddMarkupContent(55, "<i class=\"bi bi-box-arrow-up-right me-2\"></i> Preview\n");
            b.CloseElement();
        }
        else if (!string.IsNullOrWhiteSpace(PreviewUrl))
        {
            b.AddMarkupContent(56,
                "<button class=\"st-btn st-btn-secondary\" type=\"button\" disabled title=\"Vendor website is disabled\"><i class=\"bi bi-box-arrow-up-right me-2\"></i> Preview\n</button>");
        }

        b.CloseElement();
        b.CloseElement();
    };

    /// <summary>
    /// Draws one labelled InputText column. OpenRegion gives the inner frames their own sequence
    /// space, so the same literals 0–8 can be reused at every call site. The sequence argument must
    /// still differ between calls within the caller.
    /// </summary>
    void RenderTextField(
        RenderTreeBuilder b,
        int sequence,
        string columnClass,
        string label,
        string? value,
        Action<string?> setValue,
        Expression<Func<string?>> valueExpression,
        string? placeholder = null)
    {
        b.OpenRegion(sequence);
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", columnClass);
        b.AddMarkupContent(2, $"<label class=\"form-label fw-bold\">{label}</label>\n");
        b.OpenComponent<InputText>(3);
        b.AddComponentParameter(4, "class", "form-control st-input");

        // Sequence 5 is simply skipped when there is no placeholder. Sequence numbers only need to
        // be consistent and increasing, not contiguous.
        if (placeholder is not null)
            b.AddComponentParameter(5, "placeholder", placeholder);

        b.AddComponentParameter(6, "Value", value);
        // The callback is created with this component as receiver, so the component re-renders
        // after the setter updates Model.
        b.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create(this, setValue));
        b.AddComponentParameter(8, "ValueExpression", valueExpression);
        b.CloseComponent();
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>
    /// Same region pattern as RenderTextField, for a checkbox followed by its label text.
    /// </summary>
    void RenderCheckbox(
        RenderTreeBuilder b,
        int sequence,
        string label,
        bool value,
        Action<bool> setValue,
        Expression<Func<bool>> valueExpression)
    {
        b.OpenRegion(sequence);
        b.OpenElement(0, "label");
        b.OpenComponent<InputCheckbox>(1);
        b.AddComponentParameter(2, "Value", value);
        b.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create(this, setValue));
        b.AddComponentParameter(4, "ValueExpression", valueExpression);
        b.CloseComponent();
        b.AddContent(5, " ");
        // The label is inserted as raw markup. Every call in this class passes a literal string.
        b.AddMarkupContent(6, $"<span>{label}</span>");
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>
    /// The title is set synchronously, before the async load starts, so it is in place for the
    /// first render.
    /// </summary>
    protected override void OnInitialized()
    {
        TitleService.Set("Website");
    }

    /// <summary>
    /// The component renders once while this await is pending, with IsLoading true, and again when
    /// LoadAsync completes.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await LoadAsync();
    }

    /// <summary>
    /// Resolves the vendor from the portal context, confirms the row exists within that workspace,
    /// reads the workspace slug, and fills the status fields and a fresh Model. Every early exit or
    /// failure leaves VendorId at 0.
    /// </summary>
    async Task LoadAsync()
    {
        IsLoading = true;
        Message = null;

        try
        {
            var ctx = await VendorPortalContext.GetCurrentAsync();

            // With no portal context, WorkspaceId keeps its previous value. VendorId is still
            // forced to 0.
            if (ctx is null)
            {
                VendorId = 0;
                return;
            }

            VendorId = ctx.VendorId;
            WorkspaceId = ctx.WorkspaceId;

            await using var db = await DbFactory.CreateDbContextAsync();

            // A read-only query without change tracking. Matching both Id and WorkspaceId means a
            // context vendor that belongs to another workspace is treated as missing.
            var vendor = await db.Vendors
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Id == VendorId && x.WorkspaceId == WorkspaceId);

            if (vendor is null)
            {
                VendorId = 0;
                return;
            }

            // Yields null when the workspace row is absent. PreviewUrl then becomes null and the
            // Preview control disappears.
            WorkspaceSlug = await db.Workspaces
                .AsNoTracking()
                .Where(x => x.Id == WorkspaceId)
                .Select(x => x.PublicSlug)
                .FirstOrDefaultAsync();

            PublicSlug = vendor.PublicSlug;
            IsWebsiteEnabled = vendor.VendorWebsiteEnabled;
            VendorWebsiteAllowed = vendor.VendorWebsiteAllowed;
            PaidThruUtc = vendor.VendorWebsitePaidThruUtc;
            CanManageWebsiteBilling =
                IsWebsiteEnabled && !string.IsNullOrWhiteSpace(vendor.VendorWebsiteStripeCustomerId);

            // A new instance replaces the old Model, so the form binds to the stored values.
            // Description comes from PublicDescription, the same column SaveAsync writes.
            Model = new WebsiteModel
            {
                Title = vendor.VendorWebsiteTitle,
                Tagline = vendor.VendorWebsiteTagline,
                Description = vendor.PublicDescription,
                HeroImageUrl = vendor.VendorWebsiteHeroImageUrl,
                PrimaryColor = vendor.VendorWebsitePrimaryColor,
                AccentColor = vendor.VendorWebsiteAccentColor,
                ShowProducts = vendor.VendorWebsiteShowProducts,
                ShowContactForm = vendor.VendorWebsiteShowContactForm,
                ShowPhone = vendor.VendorWebsiteShowPhone,
                ShowEmail = vendor.VendorWebsiteShowEmail,
                FacebookUrl = vendor.VendorWebsiteFacebookUrl,
                InstagramUrl = vendor.VendorWebsiteInstagramUrl,
                TikTokUrl = vendor.VendorWebsiteTikTokUrl,
                YouTubeUrl = vendor.VendorWebsiteYouTubeUrl
            };
        }
        catch (Exception ex)
        {
            // GetBaseException returns the innermost exception, so the alert shows the root
            // cause's message. Setting VendorId to 0 hides the form.
            Message = "Unable to load website settings. " + ex.GetBaseException().Message;
            MessageIsError = true;
            VendorId = 0;
        }
        finally
        {
            // Runs on the early returns too, so the loading panel is always replaced.
            IsLoading = false;
        }
    }

    /// <summary>
    /// Reads the vendor again with tracking, copies the cleaned Model values onto it and saves.
    /// Success or failure ends up in Message, and exceptions are caught here rather than propagated
    /// to the caller.
    /// </summary>
    async Task SaveAsync()
    {
        Message = null;
        MessageIsError = false;
        IsSaving = true;
        // Paired with Hide in the finally block, so the loading overlay is cleared on every path,
        // including the not-found return.
        LoadingState.Show("Dorderex is saving your vendor website.");

        try
        {
            await using var db = await DbFactory.CreateDbContextAsync();

            // No AsNoTracking here: the entity must be tracked so that SaveChangesAsync writes the
            // assignments below.
            var vendor = await db.Vendors
                .FirstOrDefaultAsync(x => x.Id == VendorId && x.WorkspaceId == WorkspaceId);

            if (vendor is null)
            {
                Message = "Vendor account was not found.";
                MessageIsError = true;
                return;
            }

            // Limits: 160 for title, 220 for tagline, 1200 for description, 500 for the hero URL
            // and 300 per social URL. Longer input is cut, not rejected, and blank input is stored
            // as null.
            vendor.VendorWebsiteTitle = Clean(Model.Title, 160);
            vendor.VendorWebsiteTagline = Clean(Model.Tagline, 220);
            vendor.PublicDescription = Clean(Model.Description, 1200);
            vendor.VendorWebsiteHeroImageUrl = Clean(Model.HeroImageUrl, 500);
            // An invalid color is stored as null rather than raising an error. For example, "blue"
            // and "#12345" both become null.
            vendor.VendorWebsitePrimaryColor = CleanColor(Model.PrimaryColor);
            vendor.VendorWebsiteAccentColor = CleanColor(Model.AccentColor);
            vendor.VendorWebsiteShowProducts = Model.ShowProducts;
            vendor.VendorWebsiteShowContactForm = Model.ShowContactForm;
            vendor.VendorWebsiteShowPhone = Model.ShowPhone;
            vendor.VendorWebsiteShowEmail = Model.ShowEmail;
            vendor.VendorWebsiteFacebookUrl = Clean(Model.FacebookUrl, 300);
            vendor.VendorWebsiteInstagramUrl = Clean(Model.InstagramUrl, 300);
            vendor.VendorWebsiteTikTokUrl = Clean(Model.TikTokUrl, 300);
            vendor.VendorWebsiteYouTubeUrl = Clean(Model.YouTubeUrl, 300);
            // Stamped on every successful save, even when no field changed.
            vendor.UpdatedUtc = DateTime.UtcNow;

            await db.SaveChangesAsync();
            // MessageIsError was reset at the start, so this message renders with the success
            // style.
            Message = "Website settings saved.";
        }
        catch (Exception ex)
        {
            Message = ex.GetBaseException().Message;
            MessageIsError = true;
        }
        finally
        {
            LoadingState.Hide();
            IsSaving = false;
        }
    }

    /// <summary>
    /// Prepares the chosen file, writes it to a per-vendor folder under the web root, points
    /// Model.HeroImageUrl at it, and saves immediately. The new image is persisted without pressing
    /// Save.
    /// </summary>
    async Task UploadHeroAsync(InputFileChangeEventArgs e)
    {
        // Without a loaded vendor and workspace there is no folder to write to and no row to
        // update, so the selection is ignored.
        if (VendorId <= 0 || WorkspaceId == Guid.Empty)
            return;

        IsSaving = true;
        LoadingState.Show("Dorderex is uploading your hero image.");

        try
        {
            // The file, the byte cap, a 1800×900 bound and a fallback name go to the helper. Its
            // result supplies the file that is named and streamed below.
            var prepared = await BrowserImageUpload.PrepareAsync(
                e.File,
                MaxHeroBytes,
                maxWidth: 1800,
                maxHeight: 900,
                fallbackName: "vendor-website-hero");

            // The path is wwwroot/uploads/vendors/{VendorId}. CreateDirectory does nothing if the
            // folder already exists.
            var dir = Path.Combine(Env.WebRootPath, "uploads", "vendors", VendorId.ToString());
            Directory.CreateDirectory(dir);

            // The name is fixed per vendor; only the extension follows the prepared file. For
            // example, "banner.JPG" becomes "website-hero.JPG", and a later upload with the same
            // extension replaces it.
            var fileName = $"website-hero{Path.GetExtension(prepared.File.Name)}";
            var path = Path.Combine(dir, fileName);

            await using var input = prepared.File.OpenReadStream(MaxHeroBytes);
            // FileMode.Create truncates an existing file. FileShare.None blocks other access while
            // the copy runs.
            await using var output = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
            await input.CopyToAsync(output);

            // The Unix-seconds "v" query changes the URL on each upload, for example
            // "...website-hero.png?v=1700000000". This makes the browser fetch the replaced file
            // instead of a cached copy.
            Model.HeroImageUrl = $"/uploads/vendors/{VendorId}/{fileName}?v={DateTimeOffset.UtcNow.ToUnixTimeSeconds()}";
            // SaveAsync catches its own errors and reports them through Message, so save failures
            // do not reach the catch below. Its finally already hides the overlay and clears
            // IsSaving before this method's finally repeats both steps.
            await SaveAsync();
        }
        catch (Exception ex)
        {
            Message = ex.GetBaseException().Message;
            MessageIsError = true;
        }
        finally
        {
            LoadingState.Hide();
            IsSaving = false;
        }
    }

    /// <summary>
    /// Trims the value, maps null or blank to null, and cuts anything longer than maxLength. For
    /// example, "  Hello  " with maxLength 3 gives "Hel", and "   " gives null.
    /// </summary>
    static string? Clean(string? value, int maxLength)
    {
        value = (value ?? "").Trim();

        if (string.IsNullOrWhiteSpace(value))
            return null;

        return value.Length <= maxLength ? value : value[..maxLength];
    }

    /// <summary>
    /// Accepts only "#" followed by 3 or 6 hex digits, in either case. For example, "#0F172a" and
    /// "#abc" are kept, while "123456" (no #) and "#ggg" return null.
    /// </summary>
    static string? CleanColor(string? value)
    {
        value = (value ?? "").Trim();

        if (string.IsNullOrWhiteSpace(value))
            return null;

        if ((value.Length == 4 || value.Length == 7) &&
            value[0] == '#' &&
            value.Skip(1).All(Uri.IsHexDigit))
        {
            return value;
        }

        return null;
    }

    /// <summary>
    /// The four display toggles default to true, so they appear checked before the stored values
    /// replace them.
    /// </summary>
    sealed class WebsiteModel
    {
        public string? Title { get; set; }
        public string? Tagline { get; set; }
        public string? Description { get; set; }
        public string? HeroImageUrl { get; set; }
        public string? PrimaryColor { get; set; }
        public string? AccentColor { get; set; }
        public bool ShowProducts { get; set; } = true;
        public bool ShowContactForm { get; set; } = true;
        public bool ShowPhone { get; set; } = true;
        public bool ShowEmail { get; set; } = true;
        public string? FacebookUrl { get; set; }
        public string? InstagramUrl { get; set; }
        public string? TikTokUrl { get; set; }
        public string? YouTubeUrl { get; set; }
    }

    /// <summary>
    /// Applied to the page class, this runs the component interactively on the server. That is what
    /// lets OnChange, ValueChanged and OnValidSubmit reach the C# handlers.
    /// </summary>
    sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }

    /// <summary>
    /// Emitted with every render. The unprefixed rules give the dark default look, the
    /// .st-vendor-shell-public rules override them with light colors when that wrapper class is
    /// present, and below 640px wide the notes and buttons stack to full width.
    /// </summary>
    const string PageStyles = """
        <style>
            .vendor-website-settings {
                display: grid;
                gap: 16px;
            }

            .vendor-website-head {
                padding: 4px 0 2px;
            }

            .vendor-website-status {
                display: inline-flex;
                align-items: center;
                justify-content: center;
                gap: .42rem;
                width: fit-content;
                min-height: 34px;
                line-height: 1;
                border-radius: 999px;
                padding: .42rem .75rem;
                font-size: .84rem;
                font-weight: 950;
                letter-spacing: 0;
                white-space: nowrap;
                border: 1px solid rgba(148,163,184,.24);
            }

            .vendor-website-status i {
                font-size: .95rem;
            }

            .vendor-website-status.active {
                color: #dcfce7;
                background: rgba(22, 101, 52, .22);
                border-color: rgba(34,197,94,.34);
            }

            .vendor-website-status.inactive {
                color: #fde68a;
                background: rgba(146, 64, 14, .20);
                border-color: rgba(245,158,11,.34);
            }

            .vendor-website-disabled {
                color: #fde68a;
                background: rgba(146, 64, 14, .16);
                border: 1px solid rgba(245,158,11,.34);
                border-radius: 16px;
                padding: 14px 16px;
                font-weight: 900;
                line-height: 1.45;
            }

            .vendor-website-upgrade-actions {
                display: flex;
                flex-wrap: wrap;
                gap: 10px;
                margin-top: 12px;
            }

            .vendor-website-upgrade-actions .st-btn i,
            .vendor-website-actions .st-btn i {
                color: currentColor !important;
            }

            .vendor-website-upgrade-actions .st-btn-primary,
            .vendor-website-upgrade-actions .st-btn-primary:hover,
            .vendor-website-upgrade-actions .st-btn-primary:focus-visible {
                color: #ffffff !important;
            }

            .vendor-website-upgrade-actions .st-btn-primary:hover i,
            .vendor-website-upgrade-actions .st-btn-primary:focus-visible i {
                color: #0f172a !important;
            }

            .vendor-website-upgrade-actions a.st-btn.st-btn-primary:hover > i.bi,
            .vendor-website-upgrade-actions a.st-btn.st-btn-primary:focus-visible > i.bi,
            .st-vendor-shell-public .vendor-website-upgrade-actions a.st-btn.st-btn-primary:hover > i.bi,
            .st-vendor-shell-public .vendor-website-upgrade-actions a.st-btn.st-btn-primary:focus-visible > i.bi {
                color: #0f172a !important;
                -webkit-text-fill-color: #0f172a !important;
                opacity: 1 !important;
            }

            .vendor-website-upgrade-note {
                display: flex;
                align-items: center;
                justify-content: space-between;
                gap: 14px;
                border: 1px solid rgba(59,130,246,.28);
                border-radius: 16px;
                padding: 14px 16px;
                background: rgba(30,64,175,.12);
                color: rgba(234,242,255,.94);
            }

            .vendor-website-panel {
                border: 1px solid rgba(148,163,184,.22);
                border-radius: 16px;
                background: rgba(15,23,42,.92);
                color: rgba(234,242,255,.92);
                padding: clamp(16px, 2vw, 22px);
            }

            .vendor-website-section-title {
                display: flex;
                align-items: center;
                gap: 10px;
                margin-bottom: 16px;
                color: #fff;
                font-size: 1.02rem;
                font-weight: 950;
            }

            .vendor-website-section-title i {
                color: #7dd3fc;
            }

            .vendor-website-actions {
                display: flex;
                flex-wrap: wrap;
                gap: 10px;
                margin-top: 18px;
                padding-bottom: 4px;
            }

            .vendor-website-alert,
            .vendor-website-loading {
                display: flex;
                align-items: flex-start;
                gap: 10px;
                border-radius: 14px;
                padding: 12px 14px;
                font-weight: 850;
                border: 1px solid rgba(148,163,184,.22);
            }

            .vendor-website-alert.success {
                color: #bbf7d0;
                background: rgba(22,101,52,.16);
                border-color: rgba(34,197,94,.28);
            }

            .vendor-website-alert.error {
                color: #fecaca;
                background: rgba(127,29,29,.20);
                border-color: rgba(248,113,113,.30);
            }

            .vendor-website-loading {
                color: rgba(203,213,225,.82);
            }

            .vendor-website-upgrade-note strong,
            .vendor-website-upgrade-note span {
                display: block;
            }

            .vendor-website-upgrade-note strong {
                color: #fff;
                font-weight: 950;
            }

            .vendor-website-upgrade-note span {
                margin-top: 2px;
                color: rgba(203,213,225,.82);
                font-weight: 750;
            }

            .vendor-website-hero-preview {
                width: 100%;
                aspect-ratio: 16 / 6;
                border-radius: 14px;
                background-size: cover;
                background-position: center;
                border: 1px solid rgba(148,163,184,.28);
                margin-bottom: .75rem;
            }

            .vendor-website-checks {
                display: flex;
                flex-wrap: wrap;
                gap: .75rem 1rem;
            }

            .vendor-website-checks label {
                display: inline-flex;
                align-items: center;
                gap: .45rem;
                font-weight: 850;
            }

            .st-vendor-shell-public .vendor-website-page {
                max-width: 980px;
                margin-inline: auto;
                color: #0f172a !important;
            }

            .st-vendor-shell-public .vendor-website-panel,
            .st-vendor-shell-public .vendor-website-disabled,
            .st-vendor-shell-public .vendor-website-upgrade-note,
            .st-vendor-shell-public .vendor-website-alert {
                border-radius: 18px;
                border: 1px solid rgba(148, 163, 184, .24) !important;
                background: rgba(255,255,255,.96) !important;
                color: #0f172a !important;
            }

            .st-vendor-shell-public .vendor-website-section-title,
            .st-vendor-shell-public .vendor-website-section-title i,
            .st-vendor-shell-public .vendor-website-page .form-label,
            .st-vendor-shell-public .vendor-website-checks label {
                color: #0f172a !important;
            }

            .st-vendor-shell-public .vendor-website-page .st-muted,
            .st-vendor-shell-public .vendor-website-page .st-help {
                color: rgba(51, 65, 85, .86) !important;
            }

            .st-vendor-shell-public .vendor-website-page .st-input,
            .st-vendor-shell-public .vendor-website-page .form-control {
                border-radius: 15px;
                border: 1px solid rgba(148, 163, 184, .32) !important;
                background: rgba(255, 255, 255, .92) !important;
                color: #0f172a !important;
                font-weight: 750;
            }

            .st-vendor-shell-public .vendor-website-hero-preview {
                border-radius: 22px;
                border-color: rgba(148, 163, 184, .24);
                background-color: #f1f5f9;
            }

            .st-vendor-shell-public .vendor-website-checks label {
                border: 1px solid rgba(148, 163, 184, .22);
                border-radius: 18px;
                background: rgba(15, 23, 42, .035);
                padding: .75rem .9rem;
            }

            .st-vendor-shell-public .vendor-website-disabled {
                color: #92400e !important;
                background: rgba(254, 243, 199, .92) !important;
                border-color: rgba(245, 158, 11, .34) !important;
            }

            .st-vendor-shell-public .vendor-website-upgrade-note {
                background: rgba(239,246,255,.96);
                border-color: rgba(37,99,235,.24);
                color: #0f172a;
            }

            .st-vendor-shell-public .vendor-website-upgrade-note strong {
                color: #0f172a;
            }

            .st-vendor-shell-public .vendor-website-upgrade-note span {
                color: rgba(51,65,85,.86);
            }

            .st-vendor-shell-public .vendor-website-status.active {
                color: #166534;
                background: rgba(220, 252, 231, .92);
                border-color: rgba(34, 197, 94, .32);
            }

            .st-vendor-shell-public .vendor-website-status.inactive {
                color: #92400e;
                background: rgba(254, 243, 199, .92);
                border-color: rgba(245, 158, 11, .34);
            }

            @media (max-width: 640px) {
                .vendor-website-head {
                    align-items: stretch;
                }

                .vendor-website-upgrade-note {
                    align-items: stretch;
                    flex-direction: column;
                }

                .vendor-website-upgrade-actions > *,
                .vendor-website-upgrade-note > .st-btn,
                .vendor-website-actions > * {
                    width: 100%;
                    justify-content: center;
                }
            }
        </style>
        """;
}
