/*
 * Renders a fixed marketing page by writing the render tree by hand rather than from a Razor
 * template: a page title, head metadata, a nested hero block, a run of constant HTML sections,
 * then an inline style sheet and script. The only interactive part is the "View Pricing" button.
 * Its click runs ScrollToLocalPricing on the server, which calls through JS interop into the
 * scrollToId function that the ScrollScript markup defines on the window. That function scrolls to
 * the element with id "local-pricing", which sits in PricingMarkup. The id in PricingMarkup, the
 * function name in ScrollScript and the strings passed to InvokeVoidAsync must therefore stay in
 * step, or the button silently stops working or throws.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Dorderex.UI.Pages.Local
{
    /// <summary>
    /// The attribute below names the nested InteractiveServerRenderModeAttribute class; C# lets the
    /// "Attribute" suffix be dropped, and the class name is needed as a prefix because the
    /// attribute type is nested inside this component.
    /// </summary>
    [Route("/dorderex-local")]
    [DorderexLocal.InteractiveServerRenderMode]
    public class DorderexLocal : ComponentBase
    {
        /// <summary>
        /// Filled in by dependency injection before the component renders, so the default!
        /// initializer only silences the nullable warning. It is used only from the click handler,
        /// never during rendering, so no interop call is made while the page is being prerendered.
        /// </summary>
        [Inject] private IJSRuntime JS { get; set; } = default!;

        /// <summary>
        /// The integer on every builder call is a sequence number that the renderer uses to match
        /// frames between renders. They are literal constants rising from 0 to 41 in source order
        /// and must never be computed or reordered. A new frame needs a number that is not already
        /// taken, placed so the numbers still rise through the method. Every OpenElement or
        /// OpenComponent must be paired with a CloseElement or CloseComponent in strict nesting
        /// order. A missing or extra close changes the parent of everything after it.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // PageTitle sets the browser tab title. Its text is passed as a ChildContent
            // RenderFragment, a lambda that receives its own builder, so the sequence 2 inside it
            // belongs to that fragment's output.
            builder.OpenComponent<PageTitle>(0);
            // The cast to RenderFragment is needed because AddAttribute takes an object here, and
            // a bare lambda has no type until one is given.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Dorderex Local | Local License POS")));
            builder.CloseComponent();
            // Text frames such as this newline only reproduce the whitespace a template would emit
            // between components. They add nothing visible to the HTML.
            builder.AddMarkupContent(3, "\n");

            // HeadContent moves HeadMarkup into the document head. The framework does this only
            // when the app's root renders a HeadOutlet. Otherwise the meta and canonical tags
            // never reach the head.
            builder.OpenComponent<HeadContent>(4);
            // AddMarkupContent inserts the constant as raw HTML without encoding, which is why the
            // tag strings can be written verbatim. It also means anything placed in these
            // constants is emitted as live markup.
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(head => head.AddMarkupContent(6, HeadMarkup)));
            builder.CloseComponent();
            builder.AddMarkupContent(7, "\n");

            // Outermost page element; it is closed by the final CloseElement after
            // CallToActionMarkup. The style and script markup are added after that close, so they
            // sit outside main.
            builder.OpenElement(8, "main");
            builder.AddAttribute(9, "class", "st-marketing-page");
            builder.AddAttribute(10, "role", "main");

            // Shell wrapper for every section of the page. It is closed just before main, after
            // the call-to-action section.
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "st-shell st-home-stack");

            // First section: only the hero lives in it. It is closed right after the hero grid and
            // hero div close, before SyncOverviewMarkup is added.
            builder.OpenElement(13, "section");
            builder.AddAttribute(14, "class", "st-section st-section-plain");

            // Hero container. The kicker markup is added before the grid opens, so it spans the
            // whole hero width above both grid columns.
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "st-hero");
            builder.AddMarkupContent(17, HeroKickerMarkup);

            // Two-part grid. The first child is the hero-copy section opened next, and the second
            // is the BestForMarkup aside added after that section closes.
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "st-hero-grid");

            // Left-hand hero column. It holds the intro text, the action row and the highlight
            // tiles, in that order.
            builder.OpenElement(20, "section");
            builder.AddAttribute(21, "class", "st-hero-copy");
            builder.AddMarkupContent(22, HeroIntroMarkup);

            // Action row. Its three children, in order, are the Buy link, the View Pricing button
            // and the Download link, because the button is built between the two markup inserts.
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "st-hero-actions");
            // A plain anchor, so following it is ordinary browser navigation and not a component
            // event. Only the button below goes through an event handler.
            builder.AddMarkupContent(25, BuyLocalLinkMarkup);

            // Built as a real element, not as markup, because an event handler can only be
            // attached to an element the builder opens itself. Raw markup content cannot carry a
            // callback.
            builder.OpenElement(26, "button");
            // Declared as type "button" so the browser performs no default submit action, and the
            // click's only effect is the callback below.
            builder.AddAttribute(27, "type", "button");
            builder.AddAttribute(28, "class", "st-btn st-btn-outline");
            // The factory binds the handler to this component as receiver. When the returned task
            // completes, the framework re-renders this component. That re-render produces the same
            // tree, because nothing in it depends on state. The handler only runs while the
            // component is interactive, which depends on the render mode attribute.
            builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ScrollToLocalPricing));
            // Button label. The surrounding newlines are whitespace and do not change how the text
            // is displayed.
            builder.AddMarkupContent(30, "\n    View Pricing\n");
            builder.CloseElement();

            // Added after the button closes, so the Download link is the last item in the action
            // row.
            builder.AddMarkupContent(31, DownloadLinkMarkup);
            // Closes the action row opened at sequence 23, so the highlight tiles that follow sit
            // below the buttons, still inside the hero-copy column.
            builder.CloseElement();

            // Three highlight tiles under the action row. They are the last child of the hero-copy
            // section.
            builder.AddMarkupContent(32, HeroHighlightsMarkup);
            // Closes the hero-copy section. Anything added after this lands in the hero grid's
            // second column.
            builder.CloseElement();

            // The "Best for" aside becomes the second column of the hero grid. It must stay after
            // the hero-copy section closes and before the grid closes.
            builder.AddMarkupContent(33, BestForMarkup);
            // These three closes unwind, in order, the hero grid, the hero div and the first
            // section, leaving the builder inside the shell div.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Each remaining section is one constant added as raw markup directly under the shell
            // div. Their order here is the order on the page.
            builder.AddMarkupContent(34, SyncOverviewMarkup);
            builder.AddMarkupContent(35, HowItWorksMarkup);
            // PricingMarkup carries id "local-pricing", which both ScrollToLocalPricing and the
            // #local-pricing CSS rule refer to. It must be emitted exactly once on the page, or
            // getElementById picks the first match.
            builder.AddMarkupContent(36, PricingMarkup);
            builder.AddMarkupContent(37, ComparisonMarkup);
            builder.AddMarkupContent(38, CallToActionMarkup);

            // Closes the shell div and then main. These match the opens at sequences 11 and 8.
            builder.CloseElement();
            builder.CloseElement();

            // Separator text between the page body and the trailing style and script blocks.
            builder.AddMarkupContent(39, "\n\n");
            // The style element is emitted in the body and is not scoped to this component. Its
            // rules apply to any element on the page with the same class names or with id
            // "local-pricing".
            builder.AddMarkupContent(40, PageStyles);
            // The scroll function exists only once the browser has executed this script element.
            // Until then, the interop call from the button finds no function by that name and the
            // invocation fails.
            builder.AddMarkupContent(41, ScrollScript);
        }

        /// <summary>
        /// Awaits the interop call and does not catch its exceptions. A missing function or a
        /// dropped connection therefore surfaces as an exception from the click handler, in the
        /// framework's event handling.
        /// </summary>
        private async Task ScrollToLocalPricing()
        {
            // The identifier "DorderexLocal.scrollToId" is resolved as a path starting from
            // window, matching the object and member that ScrollScript assigns. The argument is
            // the section id, and scrollToId returns without scrolling if no element carries it.
            await JS.InvokeVoidAsync("DorderexLocal.scrollToId", "local-pricing");
        }

        /// <summary>
        /// Raw string literals strip the indentation of the closing quotes from every line. Content
        /// lines must therefore be indented at least as far as the closing """, or the code does
        /// not compile. The canonical and og:url paths end in the same segment as the Route
        /// attribute, so renaming the route means updating both tags here.
        /// </summary>
        private const string HeadMarkup = """
            <meta name="description" content="Dorderex Local is offline-first POS software with local checkout, inventory, receipts, optional Updates, and optional Sync for online access.">
            <link rel="canonical" href="https://www.market-pos.example/dorderex-local">

            <meta property="og:title" content="Dorderex Local | Vendor Market POS">
            <meta property="og:description" content="Run your store or vendor market locally with offline-first checkout, inventory, optional Updates, and optional Sync.">
            <meta property="og:type" content="website">
            <meta property="og:url" content="https://www.market-pos.example/dorderex-local">
            """;

        /// <summary>
        /// Kicker label at the top of the hero, with a Bootstrap Icons glyph. The trailing blank
        /// lines only add whitespace text to the output.
        /// </summary>
        private const string HeroKickerMarkup = """
            <div class="st-kicker"><i class="bi bi-pc-display"></i>
                Dorderex Local
            </div>


            """;

        /// <summary>
        /// The only h1 in this component's markup. Every later section title uses h2.
        /// </summary>
        private const string HeroIntroMarkup = """
            <h1 class="st-hero-title">
                Run your vendor market locally.
            </h1>

            <p class="st-hero-sub">
                Dorderex Local is a one-time local license for vendor markets that need dependable checkout,
                vendor tracking, booth/location management, inventory, receipts, and offline-first operation.
            </p>


            """;

        /// <summary>
        /// Signup link whose plan query value "license-local" is shared with the call-to-action
        /// section. The pricing cards use the more specific values "license-local-basic" and
        /// "license-local-vendor-market".
        /// </summary>
        private const string BuyLocalLinkMarkup = """
            <a class="st-btn st-btn-primary" href="/signup?plan=license-local">
                Buy Local
            </a>


            """;

        /// <summary>
        /// Download link. Its leading blank lines emit whitespace between it and the View Pricing
        /// button, so the two are separated just as adjacent inline elements in a template would
        /// be.
        /// </summary>
        private const string DownloadLinkMarkup = """


            <a class="st-btn st-btn-outline" href="/download">
                Download Installer
            </a>
            """;

        /// <summary>
        /// Three tiles, each an icon paired with a short label. The st-hero-mini-grid and
        /// st-hero-mini classes are not defined in PageStyles, so their layout comes from style
        /// sheets outside this component.
        /// </summary>
        private const string HeroHighlightsMarkup = """


            <div class="st-hero-mini-grid"><div class="st-hero-mini"><i class="bi bi-wifi-off"></i>
                    <span>Offline-first</span></div>

                <div class="st-hero-mini"><i class="bi bi-arrow-repeat"></i>
                    <span>Updates optional</span></div>

                <div class="st-hero-mini"><i class="bi bi-cloud-arrow-up"></i>
                    <span>Sync optional</span></div></div>
            """;

        /// <summary>
        /// Card with a heading block and a four-item feature list. It fills the hero grid's second
        /// column, beside the hero copy.
        /// </summary>
        private const string BestForMarkup = """


            <aside class="st-card-strong st-proof-list-card"><div class="st-card-head"><div class="st-card-title">Best for</div>
                    <div class="st-card-sub">
                        Stores and vendor markets that want local checkout control with the option to add Updates or Sync later.
                    </div></div>

                <ul class="st-feature-list"><li><span class="st-icon-box"><i class="bi bi-shop"></i></span>
                        <span><b>Vendor markets</b>
                            <small>Built for shared retail, booths, shelves, cases, and vendor sales.</small></span></li>

                    <li><span class="st-icon-box"><i class="bi bi-wifi-off"></i></span>
                        <span><b>Offline-first checkout</b>
                            <small>Keep selling locally when internet service is unreliable.</small></span></li>

                    <li><span class="st-icon-box"><i class="bi bi-key"></i></span>
                        <span><b>One-time license</b>
                            <small>Buy the local market system once and activate it with a license key.</small></span></li>

                    <li><span class="st-icon-box"><i class="bi bi-plug"></i></span>
                        <span><b>Optional Sync</b>
                            <small>Add vendor portals, public pages, sync, and vendor POS when needed.</small></span></li></ul></aside>
            """;

        /// <summary>
        /// Two summary cards in an st-grid-2 layout. The one-time and monthly prices here are
        /// repeated by hand in the matching PricingMarkup cards, so a price change has to be made
        /// in both constants. The local-quick-price class shares its rule with local-price in
        /// PageStyles.
        /// </summary>
        private const string SyncOverviewMarkup = """


            <section class="st-section st-section-accent"><div class="st-section-head"><div class="st-kicker">Sync</div>
                    <h2 class="st-section-title">Local is the core system. Sync adds the online layer.</h2>
                    <p class="st-section-sub">
                        Start with local checkout and operations. Add Sync when you need online access,
                        public pages, cloud backup, vendor portals, and connected tools.
                    </p></div>

                <div class="st-grid-2"><article class="st-card-accent"><div class="st-card-head"><div class="st-card-title">Local</div>
                            <p class="st-card-sub">
                                The one-time local license for checkout, products, inventory, sales, and reporting.
                            </p></div>

                        <div class="local-quick-price">$999</div>
                        <div class="st-card-sub">Local Basic one-time license</div>

                        <ul class="st-feature-list mt-3"><li><span class="st-icon-box"><i class="bi bi-pc-display"></i></span><span><b>Installed locally</b><small>Runs from your local Windows environment.</small></span></li>
                            <li><span class="st-icon-box"><i class="bi bi-wifi-off"></i></span><span><b>Offline-first POS</b><small>Checkout is not dependent on constant internet.</small></span></li>
                            <li><span class="st-icon-box"><i class="bi bi-box-seam"></i></span><span><b>Inventory operations</b><small>Track products, pricing, stock, and sales locally.</small></span></li></ul></article>

                    <article class="st-card-flat"><div class="st-card-head"><div class="st-card-title">Sync</div>
                            <p class="st-card-sub">
                                The monthly connected-services layer for local installs that need online access and public tools.
                            </p></div>

                        <div class="local-quick-price">$199</div>
                        <div class="st-card-sub">per month</div>

                        <ul class="st-feature-list mt-3"><li><span class="st-icon-box"><i class="bi bi-cloud-arrow-up"></i></span><span><b>Sync</b><small>Connect selected local data to Dorderex web services.</small></span></li>
                            <li><span class="st-icon-box"><i class="bi bi-person-badge"></i></span><span><b>Vendor portals</b><small>Give vendors online access to sales and inventory tools.</small></span></li>
                            <li><span class="st-icon-box"><i class="bi bi-globe"></i></span><span><b>Public market tools</b><small>Publish vendors, products, maps, and public pages.</small></span></li></ul></article></div></section>


            """;

        /// <summary>
        /// Four numbered step cards. local-step-grid shows them four across, two across at widths
        /// up to 1100px, and one per row at 640px and below.
        /// </summary>
        private const string HowItWorksMarkup = """
            <section class="st-section st-section-surface"><div class="st-section-head"><div class="st-kicker">How it works</div>
                    <h2 class="st-section-title">Install locally. Activate the license. Add updates or sync when needed.</h2>
                    <p class="st-section-sub">
                        Dorderex Local keeps the core market operation simple: install the system locally, activate your license,
                        then add Updates or Sync when your business needs them.
                    </p></div>

                <div class="local-step-grid"><article class="local-step-card"><div class="local-step-top"><span class="local-step-num">1</span>
                            <span class="st-icon-box"><i class="bi bi-download"></i></span></div>
                        <div class="st-card-title">Download</div>
                        <p class="st-card-sub">Download the Windows installer from the Dorderex website.</p></article>

                    <article class="local-step-card"><div class="local-step-top"><span class="local-step-num">2</span>
                            <span class="st-icon-box"><i class="bi bi-pc-display"></i></span></div>
                        <div class="st-card-title">Install</div>
                        <p class="st-card-sub">Install Dorderex Local on your checkout PC or local workstation.</p></article>

                    <article class="local-step-card"><div class="local-step-top"><span class="local-step-num">3</span>
                            <span class="st-icon-box"><i class="bi bi-key"></i></span></div>
                        <div class="st-card-title">Activate</div>
                        <p class="st-card-sub">Enter your local license key to unlock the local system.</p></article>

                    <article class="local-step-card"><div class="local-step-top"><span class="local-step-num">4</span>
                            <span class="st-icon-box"><i class="bi bi-plug"></i></span></div>
                        <div class="st-card-title">Add options</div>
                        <p class="st-card-sub">Add Updates for ongoing improvements or Sync for connected online tools.</p></article></div></section>


            """;

        /// <summary>
        /// The element carrying id "local-pricing" is the scroll target. Its four cards sit in
        /// local-pricing-grid, which has three columns, so at full width the fourth card wraps onto
        /// a second row. Each card is a flex column, and local-plan-actions takes margin-top auto.
        /// That pushes every buy button to the bottom of its card, so the buttons line up across a
        /// row whatever the list lengths. The badge and pill modifier classes recolour only the
        /// Updates and Sync cards.
        /// </summary>
        private const string PricingMarkup = """
            <section class="st-section st-section-dark" id="local-pricing"><div class="st-section-head"><div class="st-kicker">Local pricing</div>
                    <h2 class="st-section-title">Local licenses. Optional updates and Sync.</h2>
                    <p class="st-section-sub">
                        The local license runs the core installed system. Updates keep your install current, and Sync adds online services.
                    </p></div>

                <div class="local-pricing-grid local-pricing-grid-new"><article class="st-card-accent local-price-card local-price-featured"><div class="local-plan-badge">Core local system</div>

                        <div class="local-plan-top"><div><div class="st-card-title">Local Basic</div>
                                <p class="st-card-sub mt-2">
                                    One-time Windows license for offline POS, local inventory, sales tracking, barcode workflows, and local database control.
                                </p></div>

                            <span class="local-plan-pill">One-time</span></div>

                        <div class="local-price">$999</div>
                        <div class="st-card-sub">one-time local license</div>

                        <ul class="st-feature-list mt-3 local-list-reset"><li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><b>Windows install</b><small>Run Dorderex locally on your checkout PC.</small></span></li>
                            <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><b>Offline-first POS checkout</b><small>Sell items, scan barcodes, and print receipts locally.</small></span></li>
                            <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><b>Product and inventory management</b><small>Manage products, pricing, stock, and local sales history.</small></span></li>
                            <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><b>Owner-operated workflow</b><small>Best for stores selling their own products.</small></span></li>
                            <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><b>Core sales reporting</b><small>Review local sales and product performance.</small></span></li></ul>

                        <div class="local-plan-actions"><a class="st-btn st-btn-primary w-100" href="/signup?plan=license-local-basic">
                                Buy Local Basic
                            </a></div></article>

                    <article class="st-card-muted local-price-card"><div class="local-plan-badge">Vendor market local</div>

                        <div class="local-plan-top"><div><div class="st-card-title">Local Vendor Market</div>
                                <p class="st-card-sub mt-2">
                                    One-time Windows license for vendor-focused local operations, including offline POS, inventory, barcode workflows, vendor management, and market operations.
                                </p></div>

                            <span class="local-plan-pill">One-time</span></div>

                        <div class="local-price">$1,199</div>
                        <div class="st-card-sub">one-time local license</div>

                        <ul class="st-feature-list mt-3 local-list-reset"><li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><b>Vendor management</b><small>Track vendors, booth assignments, and market operations locally.</small></span></li>
                            <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><b>Offline POS</b><small>Run checkout, inventory, barcode workflows, and receipts from Windows.</small></span></li>
                            <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><b>Market reporting</b><small>Support local sales, vendor reporting, and payout workflows.</small></span></li></ul>

                        <div class="local-plan-actions"><a class="st-btn st-btn-outline w-100" href="/signup?plan=license-local-vendor-market">
                                Buy Vendor Market
                            </a></div></article>

                    <article class="st-card-muted local-price-card"><div class="local-plan-badge local-plan-badge-updates">Optional updates</div>

                        <div class="local-plan-top"><div><div class="st-card-title">Updates</div>
                                <p class="st-card-sub mt-2">
                                    Keep your local Dorderex install current with app updates, bug fixes, security improvements, and support access.
                                </p></div>

                            <span class="local-plan-pill local-plan-pill-updates">Yearly</span></div>

                        <div class="local-price">$199</div>
                        <div class="st-card-sub">per year</div>

                        <ul class="st-feature-list mt-3 local-list-reset"><li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><b>App updates</b><small>Receive ongoing Dorderex Local improvements.</small></span></li>
                            <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><b>Bug fixes</b><small>Keep your local install stable and current.</small></span></li>
                            <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><b>Security improvements</b><small>Stay current with important local app improvements.</small></span></li>
                            <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><b>POS enhancements</b><small>Get improvements to checkout, labels, reports, and workflows.</small></span></li>
                            <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><b>12 months of update access</b><small>Renew yearly if you want continued updates.</small></span></li></ul>

                        <div class="local-plan-note">
                            Updates are optional. Your local license remains yours permanently, but active updates keep your install current.
                        </div>

                        <div class="local-plan-actions"><a class="st-btn st-btn-outline w-100" href="/signup?plan=updates">
                                Add Updates
                            </a></div></article>

                    <article class="st-card-muted local-price-card"><div class="local-plan-badge local-plan-badge-secondary">Optional cloud layer</div>

                        <div class="local-plan-top"><div><div class="st-card-title">Sync</div>
                                <p class="st-card-sub mt-2">
                                    Add online services to your Local license.
                                </p></div>

                            <span class="local-plan-pill">Monthly</span></div>

                        <div class="local-price">$199</div>
                        <div class="st-card-sub">per month</div>

                        <ul class="st-feature-list mt-3 local-list-reset"><li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><b>Connected data sync</b><small>Connect local data to Dorderex online services.</small></span></li>
                            <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><b>Vendor portals</b><small>Give vendors online access to sales and inventory tools.</small></span></li>
                            <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><b>Vendor-run POS</b><small>Allow vendors to run checkout when enabled.</small></span></li>
                            <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><b>Public market pages</b><small>Publish products, vendors, maps, and public-facing pages.</small></span></li>
                            <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><b>Custom domain support</b><small>Use a public market domain when synced.</small></span></li>
                            <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><b>Remote owner access</b><small>Manage connected cloud tools away from the checkout PC.</small></span></li></ul>

                        <div class="local-plan-note">
                            Sync requires an active Local plan.
                        </div>

                        <div class="local-plan-actions"><a class="st-btn st-btn-outline w-100" href="/contact">
                                Ask About Sync
                            </a></div></article></div></section>


            """;

        /// <summary>
        /// Three comparison cards. local-compare-grid sets two columns, and local-compare-grid-3
        /// overrides that to three because it comes later with equal specificity. The media queries
        /// then take a width of 1000px to two columns and 800px to one column.
        /// </summary>
        private const string ComparisonMarkup = """
            <section class="st-section st-section-surface"><div class="st-section-head"><div class="st-kicker">Simple comparison</div>
                    <h2 class="st-section-title">Choose local only, updates, or Local + Sync.</h2>
                    <p class="st-section-sub">
                        If you only need checkout and in-market operations, start local. Add updates to keep the local install current.
                        Add Sync when you need online access, public pages, cloud backup, or vendor portals.
                    </p></div>

                <div class="local-compare-grid local-compare-grid-3"><article class="local-compare-card"><div class="st-card-title">Choose Local Only if...</div>
                        <ul class="st-feature-list mt-3"><li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><b>You want offline-first checkout</b><small>Run checkout from your local PC.</small></span></li>
                            <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><b>You want a one-time core license</b><small>Buy the local market system once.</small></span></li>
                            <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><b>You do not need vendor cloud access yet</b><small>Keep operations inside the market.</small></span></li></ul></article>

                    <article class="local-compare-card"><div class="st-card-title">Add Updates if...</div>
                        <ul class="st-feature-list mt-3"><li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><b>You want ongoing improvements</b><small>Keep Dorderex Local current after purchase.</small></span></li>
                            <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><b>You want bug fixes and security updates</b><small>Stay current with fixes and maintenance.</small></span></li>
                            <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><b>You want yearly update access</b><small>Renew only when you want continued updates.</small></span></li></ul></article>

                    <article class="local-compare-card local-compare-card-featured"><div class="st-card-title">Choose Local + Sync if...</div>
                        <ul class="st-feature-list mt-3"><li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><b>You need vendor portals</b><small>Let vendors view sales or manage uploads online.</small></span></li>
                            <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><b>You want public market pages</b><small>Publish vendors, products, maps, and storefront pages.</small></span></li>
                            <li><span class="st-icon-box"><i class="bi bi-check2"></i></span><span><b>You want vendor POS or sync</b><small>Add connected online services to the local system.</small></span></li></ul></article></div></section>


            """;

        /// <summary>
        /// Closing call to action. It repeats the hero's "license-local" signup link and adds a
        /// link to the general pricing page.
        /// </summary>
        private const string CallToActionMarkup = """
            <section class="st-cta-panel"><div><div class="st-cta-title">Want local checkout with optional updates and cloud tools?</div>
                    <div class="st-cta-sub">
                        Buy Local now, then add Updates or Sync when your business is ready.
                    </div></div>

                <div class="st-cta-actions"><a class="st-btn st-btn-primary" href="/signup?plan=license-local">
                        Buy Local
                    </a>
                    <a class="st-btn st-btn-outline" href="/pricing">
                        Compare All Pricing
                    </a></div></section>
            """;

        /// <summary>
        /// Media queries of equal specificity depend on source order. At 800px both the 1180px and
        /// 900px rules match, and the later 900px rule wins, giving one pricing column. The price
        /// font uses clamp with 5vw, assuming a 16px root. At a 1000px viewport, 5vw is 50px,
        /// inside the 32 to 51.2px range, so 50px is used. At 1400px, 5vw is 70px, capped to
        /// 3.2rem. scroll-margin-top on #local-pricing affects native fragment and scrollIntoView
        /// jumps only, not window.scrollTo, so the button's offset comes from the script's own
        /// arithmetic.
        /// </summary>
        private const string PageStyles = """
            <style>
                .local-step-grid {
                    display: grid;
                    grid-template-columns: repeat(4, minmax(0, 1fr));
                    gap: 16px;
                }

                .local-step-card {
                    min-height: 100%;
                    padding: 22px;
                    border: 1px solid rgba(148,163,184,.18);
                    border-radius: 24px;
                    background: radial-gradient(circle at top right, rgba(56,189,248,.14), transparent 34%), rgba(15,23,42,.78);
                    box-shadow: 0 18px 45px rgba(15,23,42,.18);
                }

                .local-step-top {
                    display: flex;
                    justify-content: space-between;
                    gap: 12px;
                    margin-bottom: 18px;
                }

                .local-step-num {
                    display: inline-flex;
                    align-items: center;
                    justify-content: center;
                    width: 34px;
                    height: 34px;
                    border-radius: 999px;
                    background: rgba(56,189,248,.14);
                    border: 1px solid rgba(56,189,248,.28);
                    color: #e0f2fe;
                    font-weight: 950;
                    font-size: .9rem;
                }

                .local-quick-price,
                .local-price {
                    margin-top: 18px;
                    color: #fff;
                    font-size: clamp(2rem, 5vw, 3.2rem);
                    line-height: 1;
                    font-weight: 950;
                    letter-spacing: -.05em;
                }

                .local-pricing-grid {
                    display: grid;
                    grid-template-columns: repeat(3, minmax(0, 1fr));
                    gap: 16px;
                }

                .local-pricing-grid-new {
                    align-items: stretch;
                }

                .local-price-card {
                    display: flex;
                    flex-direction: column;
                    min-height: 100%;
                }

                .local-price-featured {
                    position: relative;
                }

                .local-plan-badge {
                    display: inline-flex;
                    width: fit-content;
                    margin-bottom: 14px;
                    padding: 7px 10px;
                    border-radius: 999px;
                    border: 1px solid rgba(147,197,253,.30);
                    background: rgba(73,161,255,.12);
                    color: #bfdbfe;
                    font-size: .78rem;
                    font-weight: 900;
                }

                .local-plan-badge-secondary {
                    border-color: rgba(134,239,172,.28);
                    background: rgba(34,197,94,.12);
                    color: #bbf7d0;
                }

                .local-plan-badge-updates {
                    border-color: rgba(250,204,21,.28);
                    background: rgba(250,204,21,.10);
                    color: #fef3c7;
                }

                .local-plan-top {
                    display: flex;
                    justify-content: space-between;
                    gap: 14px;
                    align-items: flex-start;
                }

                .local-plan-pill {
                    display: inline-flex;
                    align-items: center;
                    padding: 7px 10px;
                    border-radius: 999px;
                    border: 1px solid rgba(134,239,172,.28);
                    background: rgba(34,197,94,.14);
                    color: #bbf7d0;
                    font-size: .78rem;
                    font-weight: 900;
                    white-space: nowrap;
                }

                .local-plan-pill-updates {
                    border-color: rgba(250,204,21,.28);
                    background: rgba(250,204,21,.12);
                    color: #fef3c7;
                }

                .local-list-reset {
                    margin-bottom: 0;
                }

                .local-plan-note {
                    margin-top: 18px;
                    padding: 12px 14px;
                    border-radius: 16px;
                    border: 1px solid rgba(250,204,21,.24);
                    background: rgba(250,204,21,.08);
                    color: #fef3c7;
                    font-size: .9rem;
                    font-weight: 800;
                    line-height: 1.45;
                }

                .local-plan-actions {
                    margin-top: auto;
                    padding-top: 18px;
                }

                    .local-plan-actions .st-btn {
                        width: 100%;
                    }

                .local-compare-grid {
                    display: grid;
                    grid-template-columns: repeat(2, minmax(0, 1fr));
                    gap: 16px;
                }

                .local-compare-grid-3 {
                    grid-template-columns: repeat(3, minmax(0, 1fr));
                }

                .local-compare-card {
                    padding: 22px;
                    border: 1px solid rgba(148,163,184,.18);
                    border-radius: 24px;
                    background: rgba(15,23,42,.72);
                    box-shadow: 0 18px 45px rgba(15,23,42,.18);
                }

                .local-compare-card-featured {
                    border-color: rgba(147,197,253,.32);
                    background: radial-gradient(circle at top right, rgba(73,161,255,.16), transparent 34%), rgba(15,23,42,.82);
                }

                #local-pricing {
                    scroll-margin-top: 110px;
                }

                @media (max-width: 1180px) {
                    .local-pricing-grid,
                    .local-compare-grid-3 {
                        grid-template-columns: repeat(2, minmax(0, 1fr));
                    }
                }

                @media (max-width: 1100px) {
                    .local-step-grid {
                        grid-template-columns: repeat(2, minmax(0, 1fr));
                    }
                }

                @media (max-width: 900px) {
                    .local-pricing-grid,
                    .local-compare-grid,
                    .local-compare-grid-3 {
                        grid-template-columns: 1fr;
                    }
                }

                @media (max-width: 640px) {
                    .local-step-grid {
                        grid-template-columns: 1fr;
                    }

                    .local-plan-top {
                        flex-direction: column;
                    }
                }
            </style>


            """;

        /// <summary>
        /// The script is emitted as raw markup inside the page, so it only defines
        /// DorderexLocal.scrollToId once this markup reaches the browser; the "window.DorderexLocal ||
        /// {}" guard keeps any other members already placed on that object when the markup is
        /// rendered again. The function quietly returns when no element has the given id, and
        /// otherwise subtracts the height of the first ".st-navbar" element (zero when there is
        /// none) plus 20 pixels from the element's page offset. For example, a section 1500 pixels
        /// down the page under a 70 pixel navbar scrolls to 1410.
        /// </summary>
        private const string ScrollScript = """
            <script>
                window.DorderexLocal = window.DorderexLocal || {};

                window.DorderexLocal.scrollToId = function (id) {
                    const el = document.getElementById(id);
                    if (!el) return;

                    const nav = document.querySelector(".st-navbar");
                    const navHeight = nav ? nav.offsetHeight : 0;
                    const top = el.getBoundingClientRect().top + window.pageYOffset - navHeight - 20;

                    window.scrollTo({
                        top: top,
                        behavior: "smooth"
                    });
                };
            </script>
            """;

        /// <summary>
        /// Private subclass of RenderModeAttribute that supplies the interactive server render
        /// mode. It is applied to this class through the DorderexLocal prefix, which places the
        /// render mode next to the component instead of depending on a shared attribute type.
        /// </summary>
        private sealed class InteractiveServerRenderModeAttribute : RenderModeAttribute
        {
            /// <summary>
            /// Read by the framework when it decides how to render the page. InteractiveServer runs
            /// event handlers on the server over a live connection, which lets the View Pricing
            /// click reach ScrollToLocalPricing and the injected IJSRuntime. Until that connection
            /// is established, the button does nothing.
            /// </summary>
            public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
        }
    }
}
