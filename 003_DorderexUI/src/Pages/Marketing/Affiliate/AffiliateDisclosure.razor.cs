/*
 * Serves a static marketing page that explains affiliate links and commissions, rendered in
 * interactive server mode. BuildRenderTree builds the page by hand. It sets the tab title and
 * pushes meta and canonical tags into the document head. It then wraps fixed HTML blocks, held in
 * constants, inside a main element and a shell div. The only live control is a button wired to
 * GoBack, which uses the injected NavigationManager to ask the browser to step back in history;
 * every other control is a plain anchor.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Dorderex.UI.Pages.Marketing.Affiliate;

/// <summary>
/// The route attribute maps this class to its path without a .razor template. The nested attribute
/// applied below supplies the interactive server render mode, which the button's click handler
/// needs in order to reach the component.
/// </summary>
[Route("/affiliate-disclosure")]
[AffiliateDisclosure.InteractiveServerRenderModeAttribute]
public class AffiliateDisclosure : ComponentBase
{
    /// <summary>
    /// The framework's dependency injection sets this before the first render. The default!
    /// initializer only silences the nullable warning, so the property must not be read from a
    /// constructor.
    /// </summary>
    [Inject] private NavigationManager Nav { get; set; } = default!;

    /// <summary>
    /// This raw string literal is injected unchanged into the document head. The indentation up to
    /// the closing quotes is stripped, so the HTML starts flush left.
    /// </summary>
    private const string HeadMarkup = """
        <meta name="description" content="Affiliate disclosure for Dorderex. We may earn commissions from qualifying purchases through affiliate links.">
        <link rel="canonical" href="https://dorderex.example/affiliate-disclosure">
        """;

    /// <summary>
    /// AddMarkupContent inserts this unencoded, so any text edited here must already be valid,
    /// escaped HTML, for example &amp; written as &amp;amp;.
    /// </summary>
    private const string HeroSection = """
        <section class="st-section st-section-plain">
            <div class="st-hero">
                <div class="st-kicker">
                    <i class="bi bi-megaphone-fill"></i>
                    Affiliate Disclosure
                </div>

                <div class="st-hero-grid">
                    <section class="st-hero-copy">
                        <h1 class="st-hero-title">
                            Clear disclosure about affiliate links and commissions.
                        </h1>

                        <p class="st-hero-sub">
                            Transparency matters. Some links on Dorderex may earn a commission when qualifying purchases are made,
                            at no extra cost to you.
                        </p>

                        <div class="st-hero-mini-grid">
                            <div class="st-hero-mini">
                                <i class="bi bi-check-circle"></i>
                                <span>Clear disclosure</span>
                            </div>

                            <div class="st-hero-mini">
                                <i class="bi bi-cash-coin"></i>
                                <span>No added cost</span>
                            </div>

                            <div class="st-hero-mini">
                                <i class="bi bi-shield-check"></i>
                                <span>Transparency first</span>
                            </div>
                        </div>
                    </section>

                    <aside class="st-card-strong st-proof-list-card">
                        <div class="st-card-head">
                            <div class="st-card-title">Quick summary</div>
                            <div class="st-card-sub">
                                Some links on Dorderex are affiliate links. If you make a qualifying purchase,
                                Dorderex may earn a commission at no additional cost to you.
                            </div>
                        </div>

                        <ul class="st-feature-list">
                            <li>
                                <span class="st-icon-box"><i class="bi bi-check2-circle"></i></span>
                                <span>
                                    <b>No added cost</b>
                                    <small>Your price does not change.</small>
                                </span>
                            </li>

                            <li>
                                <span class="st-icon-box"><i class="bi bi-link-45deg"></i></span>
                                <span>
                                    <b>Optional support</b>
                                    <small>You are never required to use these links.</small>
                                </span>
                            </li>

                            <li>
                                <span class="st-icon-box"><i class="bi bi-tools"></i></span>
                                <span>
                                    <b>Supports development</b>
                                    <small>Helps fund ongoing updates and improvements.</small>
                                </span>
                            </li>
                        </ul>
                    </aside>
                </div>
            </div>
        </section>
        """;

    /// <summary>
    /// Like the other section constants, this is a fixed string, so changing its wording needs no
    /// change to BuildRenderTree.
    /// </summary>
    private const string DisclosureSection = """
        <section class="st-section st-section-surface">
            <div class="st-section-head">
                <div class="st-kicker">Disclosure</div>
                <h2 class="st-section-title">How affiliate links work on Dorderex</h2>
                <p class="st-section-sub">
                    Some pages on this site contain affiliate links. If you click an affiliate link and make a purchase,
                    Dorderex may earn a commission at <strong>no additional cost to you</strong>.
                </p>
            </div>

            <div class="st-grid-2">
                <article class="st-card-muted st-card-row">
                    <span class="st-icon-box"><i class="bi bi-link-45deg"></i></span>
                    <div class="st-card-row-content">
                        <div class="st-card-title">Affiliate links</div>
                        <p class="st-card-sub">
                            Affiliate links help support Dorderex and ongoing product development.
                            They do not increase the price you pay.
                        </p>
                    </div>
                </article>

                <article class="st-card-muted st-card-row">
                    <span class="st-icon-box"><i class="bi bi-bag-check"></i></span>
                    <div class="st-card-row-content">
                        <div class="st-card-title">Qualifying purchases</div>
                        <p class="st-card-sub">
                            As an <strong>Amazon Associate</strong>, Dorderex earns from qualifying purchases.
                        </p>
                    </div>
                </article>
            </div>
        </section>
        """;

    private const string ApproachSection = """
        <section class="st-section st-section-accent">
            <div class="st-section-head">
                <div class="st-kicker">Our approach</div>
                <h2 class="st-section-title">What this means for recommendations</h2>
            </div>

            <div class="st-grid-2">
                <article class="st-card-flat st-card-row">
                    <span class="st-icon-box"><i class="bi bi-currency-dollar"></i></span>
                    <div class="st-card-row-content">
                        <div class="st-card-title">No hidden markup</div>
                        <p class="st-card-sub">
                            Affiliate links never increase your purchase price.
                        </p>
                    </div>
                </article>

                <article class="st-card-flat st-card-row">
                    <span class="st-icon-box"><i class="bi bi-stars"></i></span>
                    <div class="st-card-row-content">
                        <div class="st-card-title">Value first</div>
                        <p class="st-card-sub">
                            Dorderex only aims to recommend tools and products believed to be useful for users.
                        </p>
                    </div>
                </article>
            </div>

            <div class="st-alert st-alert-info mt-3">
                We aim to recommend tools and products that are practical and useful for real Dorderex users.
            </div>
        </section>
        """;

    /// <summary>
    /// This is not a whole section. BuildRenderTree opens the st-cta-panel section itself, places
    /// this markup as its first child, and adds the actions div after it.
    /// </summary>
    private const string CtaText = """
        <div>
            <div class="st-cta-title">Need to go back or return home?</div>
            <div class="st-cta-sub">
                Use the options below to return to the previous page or go back to the Dorderex home page.
            </div>
        </div>
        """;

    /// <summary>
    /// This is placed after the back button inside the same actions div and navigates as an
    /// ordinary anchor.
    /// </summary>
    private const string HomeLink = """
        <a class="st-btn st-btn-primary" href="/">
            Back Home
        </a>
        """;

    /// <summary>
    /// Sequence numbers 0 to 24 are fixed literals that rise in source order, because the diff
    /// matches frames across renders by these numbers. New frames need new unique literals, and
    /// every Open call needs a matching Close.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // AddContent encodes the string as text, so the pipe appears literally in the tab title.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Affiliate Disclosure | Dorderex")));
        builder.CloseComponent();

        builder.OpenComponent<HeadContent>(3);
        // HeadContent moves its child markup into the document head rather than leaving it inside
        // main.
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(head => head.AddMarkupContent(5, HeadMarkup)));
        builder.CloseComponent();

        // The main element and the shell div opened next stay open until the last two CloseElement
        // calls, so every section becomes a child of the shell div.
        builder.OpenElement(6, "main");
        builder.AddAttribute(7, "class", "st-marketing-page");
        builder.AddAttribute(8, "role", "main");

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "st-shell st-home-stack");

        builder.AddMarkupContent(11, HeroSection);
        builder.AddMarkupContent(12, DisclosureSection);
        builder.AddMarkupContent(13, ApproachSection);

        // The CTA panel is built from frames because it holds a button that needs a live C#
        // callback, which raw markup cannot carry.
        builder.OpenElement(14, "section");
        builder.AddAttribute(15, "class", "st-cta-panel");
        builder.AddMarkupContent(16, CtaText);

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "st-cta-actions");

        builder.OpenElement(19, "button");
        builder.AddAttribute(20, "class", "st-btn st-btn-outline");
        builder.AddAttribute(21, "type", "button");
        // Creating the callback with this as the receiver routes the click through the component,
        // which re-renders after GoBack returns. GoBack takes no MouseEventArgs.
        builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
        builder.AddContent(23, "Back to Previous Page");
        builder.CloseElement();

        builder.AddMarkupContent(24, HomeLink);

        // These close in reverse order of opening: the actions div, the CTA section, the shell
        // div, then main.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Passes a javascript: URI with forceLoad false, asking the browser to run history.back(). The
    /// page shown then depends on the browser's session history, not on any route here.
    /// </summary>
    private void GoBack()
    {
        Nav.NavigateTo("javascript:history.back()", forceLoad: false);
    }

    private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
    {
        public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
    }
}
