/*
 * Resolves the public workspace for the request's host name, then renders a newsletter signup page
 * whose wording switches between an owner-store variant and a vendor-market variant.
 * OnInitializedAsync stores the resolved context in Market and clears IsLoading. BuildRenderTree
 * then emits the title and head metadata on every render, followed by one of three bodies: a
 * loading card, an unavailable card, or the signup layout from RenderSignup. RenderSignup passes
 * the workspace id, a source label and the mode flag into NewsletterSignupBox. The embedded
 * stylesheet is written after whichever body was chosen.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Dorderex.App.Services;
using Dorderex.UI.Components.Shared;
using Dorderex.UI.Layout.Public;

namespace Dorderex.UI.Pages.Public
{
    [Layout(typeof(PublicMarketLayout))]
    [Route("/newsletter")]
    [Newsletter.InteractiveServerRenderMode]
    public class Newsletter : ComponentBase
    {
        /// <summary>
        /// Starts true so that a render before the awaited resolve finishes shows the loading card,
        /// not the unavailable message.
        /// </summary>
        private bool IsLoading = true;
        /// <summary>
        /// Stays null until resolution finishes, and also stays null if the resolver returns null.
        /// </summary>
        private PublicWorkspaceContext? Market;

        [Inject]
        private NavigationManager Nav { get; set; } = default!;

        [Inject]
        private PublicWorkspaceResolver PublicResolver { get; set; } = default!;

        /// <summary>
        /// The == true comparison turns a null Market into false, so every text property falls back
        /// to the market wording before resolution or when no workspace is found.
        /// </summary>
        private bool IsOwnerStoreMode => Market?.IsOwnerStoreMode == true;

        /// <summary>
        /// Shared by the plain description meta tag and og:description, so both always carry the
        /// same text.
        /// </summary>
        private string NewsletterMetaDescription =>
        IsOwnerStoreMode
        ? "Sign up for store updates, new products, announcements, events, and special updates."
        : "Sign up for vendor market updates, announcements, booth news, local events, and new arrivals.";

        private string NewsletterKicker =>
        IsOwnerStoreMode
        ? "Store Newsletter"
        : "Market Newsletter";

        /// <summary>
        /// With a null Market the name slot interpolates as empty, but this text is only rendered
        /// in the signup branch, where Market is non-null.
        /// </summary>
        private string NewsletterIntro =>
        IsOwnerStoreMode
        ? $"Sign up for new products, store announcements, local events, and special updates from {Market?.PublicName}."
        : $"Sign up for vendor updates, new arrivals, booth news, local market announcements, and special updates from {Market?.PublicName}.";

        private string HighlightOneIcon =>
        IsOwnerStoreMode
        ? "bi-shop"
        : "bi-shop-window";

        private string HighlightOneText =>
        IsOwnerStoreMode
        ? "Store updates"
        : "Vendor updates";

        private string HighlightThreeText =>
        IsOwnerStoreMode
        ? "Store announcements"
        : "Market announcements";

        /// <summary>
        /// Resolution is keyed on the host name alone, with no scheme, port or path. After the
        /// await, Blazor re-renders, and the cleared flag selects one of the other two bodies.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            Market = await PublicResolver.ResolveAsync(Nav.ToAbsoluteUri(Nav.Uri).Host);
            IsLoading = false;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The title lambda gets its own builder, so its sequence numbers start again at 0. It
            // shows "Newsletter Signup" until Market is set, then "<PublicName> Newsletter".
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
                title.AddContent(0, Market == null ? "Newsletter Signup" : $"{Market.PublicName} Newsletter")));
            builder.CloseComponent();

            builder.OpenComponent<HeadContent>(2);
            // Because the method group is wrapped as a RenderFragment, the head tags are rebuilt
            // on each render and pick up Market once it is assigned.
            builder.AddAttribute(3, "ChildContent", (RenderFragment)RenderHeadContent);
            builder.CloseComponent();

            // Each branch uses its own sequence number (4, 5 or 6), so the diff treats a switch
            // between bodies as a replacement and not as an in-place edit.
            if (IsLoading)
            {
                builder.AddMarkupContent(4,
                    "<main class=\"pn-page\"><section class=\"pn-card\">" +
                    "<div class=\"pn-muted\">Loading newsletter signup...</div>" +
                    "</section></main>");
            }
            else if (Market is null || !Market.WorkspaceId.HasValue)
            {
                // Covers two cases: the resolver returned nothing, or it returned a context
                // without a WorkspaceId. The signup box cannot be given an id in either case.
                builder.AddMarkupContent(5,
                    "<main class=\"pn-page\"><section class=\"pn-card\">" +
                    "<div class=\"pn-kicker\">Newsletter</div>" +
                    "<h1>Newsletter signup unavailable</h1>" +
                    "<p class=\"pn-sub\">This public market page could not be loaded.</p>" +
                    "</section></main>");
            }
            else
            {
                // The region gives RenderSignup its own sequence space, so its numbers from 0
                // upward do not collide with the 0–7 used in this method.
                builder.OpenRegion(6);
                RenderSignup(builder, Market);
                builder.CloseRegion();
            }

            // Emitted after every branch, so the loading and unavailable cards are styled as well.
            builder.AddMarkupContent(7, Styles);
        }

        private void RenderHeadContent(RenderTreeBuilder head)
        {
            head.OpenElement(0, "meta");
            head.AddAttribute(1, "name", "description");
            head.AddAttribute(2, "content", NewsletterMetaDescription);
            head.CloseElement();

            // The Open Graph tags need a name, so they appear only once Market is known. The
            // description tag above is always written, using the market wording before resolution.
            if (Market is not null)
            {
                head.OpenElement(3, "meta");
                head.AddAttribute(4, "property", "og:title");
                head.AddAttribute(5, "content", $"{Market.PublicName} Newsletter");
                head.CloseElement();

                head.OpenElement(6, "meta");
                head.AddAttribute(7, "property", "og:description");
                head.AddAttribute(8, "content", NewsletterMetaDescription);
                head.CloseElement();

                head.AddMarkupContent(9, "<meta property=\"og:type\" content=\"website\">");
            }
        }

        /// <summary>
        /// Requires market.WorkspaceId to have a value. The caller's else branch guarantees this,
        /// and the null-forgiving .Value further down depends on it.
        /// </summary>
        private void RenderSignup(RenderTreeBuilder builder, PublicWorkspaceContext market)
        {
            builder.OpenElement(0, "main");
            builder.AddAttribute(1, "class", "pn-page");

            builder.OpenElement(2, "section");
            builder.AddAttribute(3, "class", "pn-hero");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "pn-content");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "pn-kicker");
            builder.AddContent(8, NewsletterKicker);
            builder.CloseElement();

            builder.OpenElement(9, "h1");
            // The fixed prefix and the workspace name are separate text frames. AddContent inserts
            // the name as encoded text, not markup.
            builder.AddContent(10, "Stay connected with ");
            builder.AddContent(11, market.PublicName);
            builder.CloseElement();

            builder.OpenElement(12, "p");
            builder.AddAttribute(13, "class", "pn-sub");
            builder.AddContent(14, NewsletterIntro);
            builder.CloseElement();

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "pn-highlights");

            // The first highlight is built element by element because both its icon class and its
            // text vary with the mode.
            builder.OpenElement(17, "div");
            builder.OpenElement(18, "i");
            // The "bi " prefix plus the mode-specific icon class yields, for example, "bi bi-shop"
            // in owner-store mode.
            builder.AddAttribute(19, "class", "bi " + HighlightOneIcon);
            builder.CloseElement();
            builder.OpenElement(20, "span");
            builder.AddContent(21, HighlightOneText);
            builder.CloseElement();
            builder.CloseElement();

            // The second highlight never varies, so it is emitted as one static markup block.
            builder.AddMarkupContent(22, "<div><i class=\"bi bi-bag-heart\"></i>\n<span>New arrivals</span></div>");

            // The third highlight mixes a fixed calendar icon with mode-dependent text.
            builder.OpenElement(23, "div");
            builder.AddMarkupContent(24, "<i class=\"bi bi-calendar-event\"></i>\n");
            builder.OpenElement(25, "span");
            builder.AddContent(26, HighlightThreeText);
            builder.CloseElement();
            builder.CloseElement();

            // Closes the highlights grid and then the pn-content column, mirroring the order in
            // which they were opened.
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "pn-signup-card");
            // Component parameters are matched by name string, so these names must match the
            // signup box's parameter properties exactly; a mismatch only shows up at render time.
            builder.OpenComponent<NewsletterSignupBox>(29);
            builder.AddComponentParameter(30, "WorkspaceId", market.WorkspaceId!.Value);
            // A fixed label that marks this page as the origin of the signup.
            builder.AddComponentParameter(31, "Source", "public-newsletter-page");
            builder.AddComponentParameter(32, "IsOwnerStoreMode", market.IsOwnerStoreMode);
            builder.CloseComponent();
            builder.CloseElement();

            // Closes the hero section and then main, which completes the nesting opened at the top
            // of the method.
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// A raw string literal lets the CSS keep its quotes without escaping. The pm-newsletter
        /// selectors reach into markup rendered by the signup box, and !important makes the form
        /// fields stack full width over that box's own rules. Below 900px the hero collapses to one
        /// column; below 560px padding and corner radii shrink.
        /// </summary>
        private const string Styles = """
<style>
    .pn-page {
        width: 100%;
        max-width: 1180px;
        margin: 0 auto;
        padding: 1.25rem 1rem 2.5rem;
    }

    .pn-hero {
        display: grid;
        grid-template-columns: minmax(0, 1.05fr) minmax(340px, .95fr);
        gap: 1rem;
        align-items: stretch;
    }

    .pn-content,
    .pn-signup-card,
    .pn-card {
        border-radius: 28px;
        border: 1px solid rgba(15, 23, 42, .08);
        background: rgba(255,255,255,.76);
        backdrop-filter: blur(18px);
        box-shadow: 0 18px 48px rgba(15,23,42,.10);
    }

    .pn-content {
        padding: 2rem;
        display: flex;
        flex-direction: column;
        justify-content: center;
        min-height: 430px;
    }

    .pn-card {
        padding: 2rem;
    }

    .pn-kicker {
        color: #2563eb;
        font-size: .78rem;
        font-weight: 950;
        letter-spacing: .09em;
        text-transform: uppercase;
        margin-bottom: .65rem;
    }

    .pn-content h1,
    .pn-card h1 {
        margin: 0;
        color: #0f172a;
        font-size: clamp(2rem, 4vw, 3.45rem);
        font-weight: 950;
        line-height: 1.02;
        letter-spacing: -.04em;
    }

    .pn-sub {
        margin: 1rem 0 0;
        color: #475569;
        font-size: 1.05rem;
        font-weight: 760;
        line-height: 1.6;
        max-width: 62ch;
    }

    .pn-muted {
        color: #64748b;
        font-weight: 850;
    }

    .pn-highlights {
        display: grid;
        grid-template-columns: repeat(3, minmax(0, 1fr));
        gap: .65rem;
        margin-top: 1.5rem;
    }

        .pn-highlights div {
            display: flex;
            align-items: center;
            gap: .55rem;
            min-height: 44px;
            padding: .65rem .75rem;
            border-radius: 999px;
            border: 1px solid rgba(37,99,235,.12);
            background: rgba(37,99,235,.06);
            color: #1d4ed8;
            font-size: .88rem;
            font-weight: 900;
        }

        .pn-highlights i {
            font-size: 1rem;
        }

    .pn-signup-card {
        padding: 0;
        overflow: hidden;
    }

        .pn-signup-card .pm-newsletter {
            height: 100%;
            min-height: 430px;
            margin: 0;
            padding: 2rem;
            border: 0;
            border-radius: 28px;
            background: linear-gradient(135deg, rgba(255,255,255,.92), rgba(239,246,255,.84));
            box-shadow: none;
            display: flex;
            flex-direction: column;
            justify-content: center;
        }

        .pn-signup-card .pm-newsletter-title {
            font-size: 1.75rem;
        }

        .pn-signup-card .pm-newsletter-sub {
            font-size: 1rem;
            margin-bottom: 1.25rem;
        }

        .pn-signup-card .pm-newsletter-form {
            display: block !important;
            margin: 0 !important;
        }

        .pn-signup-card .pm-newsletter-fields {
            display: flex !important;
            flex-direction: column !important;
            gap: .85rem !important;
            margin-top: 1rem !important;
        }

        .pn-signup-card .pm-newsletter-input,
        .pn-signup-card .pm-newsletter-btn {
            width: 100% !important;
            max-width: 100% !important;
            min-height: 48px !important;
            box-sizing: border-box !important;
        }

        .pn-signup-card .pm-newsletter-btn {
            margin-top: .15rem !important;
        }

    @media (max-width: 900px) {
        .pn-hero {
            grid-template-columns: 1fr;
        }

        .pn-content,
        .pn-signup-card .pm-newsletter {
            min-height: auto;
        }

        .pn-highlights {
            grid-template-columns: 1fr;
        }
    }

    @media (max-width: 560px) {
        .pn-page {
            padding: .9rem .75rem 2rem;
        }

        .pn-content,
        .pn-signup-card .pm-newsletter,
        .pn-card {
            padding: 1.25rem;
            border-radius: 22px;
        }

        .pn-signup-card {
            border-radius: 22px;
        }
    }
</style>
""";

        /// <summary>
        /// Supplies the render mode through a nested attribute type; Mode always returns server
        /// interactivity.
        /// </summary>
        private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
        {
            public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
        }
    }
}
