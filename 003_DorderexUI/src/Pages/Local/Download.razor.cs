/*
 * Renders the download page as a Blazor component that builds its render tree by hand rather than
 * from markup. The page title and the head description go out through the PageTitle and
 * HeadContent components. The page then reads the injected app mode once and uses its IsLocal flag
 * to choose two things: either a disabled installed badge or a link to the installer start route,
 * and the matching note under the buttons. Everything else is fixed markup: a requirements card,
 * four install steps, a license call to action and a page-scoped style block. A nested attribute
 * gives the page the interactive server render mode.
 */
using Dorderex.Core.AppMode;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Dorderex.UI.Pages.Local
{
    /// <summary>
    /// The page answers only this route. The installer link it renders points to a different route,
    /// which serves the status page before the download starts.
    /// </summary>
    [Route("/download")]
    [InteractiveServerMode]
    public class Download : ComponentBase
    {
        /// <summary>
        /// Filled in by the dependency injection container before the first render. Only its
        /// IsLocal flag is read, inside BuildRenderTree.
        /// </summary>
        [Inject]
        IAppMode AppMode { get; set; }

        /// <summary>
        /// Each OpenElement or OpenComponent call must be matched by a CloseElement or
        /// CloseComponent call in the same order, or the tree is malformed. Sequence numbers are
        /// fixed per call site so the renderer can diff one render against the next. A new call
        /// needs its own number rather than a reused one.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // The attribute name must match the ChildContent parameter of PageTitle. The fragment
            // passed here writes the title text into the document title.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
                title.AddContent(2, "Download Dorderex Local | Windows Installer")));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n\r\n");

            builder.OpenComponent<HeadContent>(4);
            // HeadContent places this meta description and canonical link into the document head
            // rather than into the page body.
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(head =>
                head.AddMarkupContent(6, "<meta name=\"description\" content=\"Download Dorderex Local for Windows. Offline-first POS and inventory software for local retail operations.\">\r\n    <link rel=\"canonical\" href=\"https://dorderex.com/download\">")));
            builder.CloseComponent();
            builder.AddMarkupContent(7, "\r\n\r\n");

            // The flag is read once into a local, so both branches below always agree within a
            // single render.
            bool isLocal = AppMode.IsLocal;

            // The elements are nested as main, then the shell div, then the hero section, hero
            // div, grid div and copy section. The close calls further down unwind them in reverse
            // order.
            builder.OpenElement(8, "main");
            builder.AddAttribute(9, "class", "st-marketing-page");
            builder.AddAttribute(10, "role", "main");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "st-shell st-home-stack");

            builder.OpenElement(13, "section");
            builder.AddAttribute(14, "class", "st-section st-section-plain");

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "st-hero");
            // The kicker label is raw markup, so it sits directly inside the hero div, before the
            // grid.
            builder.AddMarkupContent(17, "<div class=\"st-kicker\"><i class=\"bi bi-download\"></i>\r\n                    Download\r\n                </div>\r\n\r\n                ");

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "st-hero-grid");

            builder.OpenElement(20, "section");
            builder.AddAttribute(21, "class", "st-hero-copy");
            builder.AddMarkupContent(22, "<h1 class=\"st-hero-title\">\r\n                            Download Dorderex Local.\r\n                        </h1>\r\n\r\n                        ");
            builder.AddMarkupContent(23, "<p class=\"st-hero-sub\">\r\n                            Install Dorderex Local on a Windows PC and activate your license when ready.\r\n                            The local edition is designed for offline-first checkout, barcode inventory, and simple retail operation.\r\n                        </p>\r\n\r\n                        ");

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "st-hero-actions");
            // The two branches use different sequence numbers, 26 and 27, so a change in mode
            // between renders replaces the frame instead of patching one into the other.
            if (isLocal)
            {
                // A span rather than a link, styled by the st-btn-disabled rule at the end of the
                // page, so nothing can be clicked on a local install.
                builder.AddMarkupContent(26, "<span class=\"st-btn st-btn-disabled\"><i class=\"bi bi-check-circle\"></i>\r\n                                    Local install detected\r\n                                </span>");
            }
            else
            {
                builder.AddMarkupContent(27, "<a class=\"st-btn st-btn-primary\" href=\"/download/local/start\"><i class=\"bi bi-windows\"></i>\n                                    Download Windows Installer\n                                </a>");
            }
            // The two outline links are rendered in both modes, after whichever primary action was
            // chosen.
            builder.AddMarkupContent(28, "<a class=\"st-btn st-btn-outline\" href=\"/dorderex-local\">\r\n                                Learn About Local\r\n                            </a>\r\n\r\n                            ");
            builder.AddMarkupContent(29, "<a class=\"st-btn st-btn-outline\" href=\"/support\">\r\n                                Installation Help\r\n                            </a>");
            // Closes the actions div.
            builder.CloseElement();

            // The same flag, tested the other way round, picks the note under the buttons. It uses
            // sequence numbers 30 and 31 for the same diffing reason as above.
            if (!isLocal)
            {
                builder.AddMarkupContent(30, "<p class=\"st-muted\">\r\n                                You will see a download status page first, then the Windows installer download will begin.\n                            </p>");
            }
            else
            {
                builder.AddMarkupContent(31, "<p class=\"st-muted\">\r\n                                Dorderex Local is already installed on this workstation.\r\n                            </p>");
            }
            // Closes the hero copy section, so the aside that follows becomes its sibling inside
            // the hero grid.
            builder.CloseElement();

            builder.AddMarkupContent(32, "\r\n\r\n                    ");
            builder.AddMarkupContent(33, "<aside class=\"st-card-strong st-proof-list-card\"><div class=\"st-card-head\"><div class=\"st-card-title\">Before installing</div>\r\n                            <div class=\"st-card-sub\">\r\n                                Make sure your checkout PC is ready.\r\n                            </div></div>\r\n\r\n                        <ul class=\"st-feature-list\"><li><span class=\"st-icon-box\"><i class=\"bi bi-windows\"></i></span><span><b>Windows PC</b><small>Install on a supported Windows workstation.</small></span></li>\r\n                            <li><span class=\"st-icon-box\"><i class=\"bi bi-upc-scan\"></i></span><span><b>Barcode scanner</b><small>Standard USB scanners usually work well.</small></span></li>\r\n                            <li><span class=\"st-icon-box\"><i class=\"bi bi-printer\"></i></span><span><b>Receipt printer</b><small>Use your preferred local receipt setup.</small></span></li>\r\n                            <li><span class=\"st-icon-box\"><i class=\"bi bi-key\"></i></span><span><b>License key</b><small>Activate after install when ready.</small></span></li></ul></aside>");
            // These three calls close the grid div, the hero div and the hero section, in that
            // order.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(34, "\r\n\r\n        ");
            // The install steps section is a child of the shell div, after the hero section. Its
            // four cards use the download-step classes defined in the style block below.
            builder.AddMarkupContent(35, "<section class=\"st-section st-section-surface\"><div class=\"st-section-head\"><div class=\"st-kicker\">Install steps</div>\r\n                <h2 class=\"st-section-title\">Get started in a few steps.</h2></div>\r\n\r\n            <div class=\"download-step-grid\"><article class=\"download-step-card\"><div class=\"download-step-num\">1</div>\r\n                    <div class=\"st-card-title\">Download installer</div>\r\n                    <p class=\"st-card-sub\">Save the Dorderex Local installer to your PC.</p></article>\r\n\r\n                <article class=\"download-step-card\"><div class=\"download-step-num\">2</div>\r\n                    <div class=\"st-card-title\">Run setup</div>\r\n                    <p class=\"st-card-sub\">Open the installer and follow the Windows setup prompts.</p></article>\r\n\r\n                <article class=\"download-step-card\"><div class=\"download-step-num\">3</div>\r\n                    <div class=\"st-card-title\">Open Dorderex</div>\r\n                    <p class=\"st-card-sub\">Launch Dorderex Local from your desktop or start menu.</p></article>\r\n\r\n                <article class=\"download-step-card\"><div class=\"download-step-num\">4</div>\r\n                    <div class=\"st-card-title\">Activate license</div>\r\n                    <p class=\"st-card-sub\">Enter your local license key to unlock the system.</p></article></div></section>\r\n\r\n        ");
            builder.AddMarkupContent(36, "<section class=\"st-cta-panel\"><div><div class=\"st-cta-title\">Need a local license?</div>\r\n                <div class=\"st-cta-sub\">\r\n                    Review local licensing or contact support for help.\r\n                </div></div>\r\n\r\n            <div class=\"st-cta-actions\"><a class=\"st-btn st-btn-primary\" href=\"/local-license\">View Local License</a>\r\n                <a class=\"st-btn st-btn-outline\" href=\"/support\">Contact Support</a></div></section>");
            // Closes the shell div and then the main element. After this point nothing else is
            // left open.
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(37, "\r\n\r\n");
            // The style block is written into the body on every render, after main. The step grid
            // uses four columns, then two at 1100px wide or less, then one at 640px or less. The
            // st-btn-disabled rule turns off pointer events and dims the installed badge.
            builder.AddMarkupContent(38, "<style>\r\n    .download-step-grid {\r\n        display: grid;\r\n        grid-template-columns: repeat(4, minmax(0, 1fr));\r\n        gap: 16px;\r\n    }\r\n\r\n    .download-step-card {\r\n        padding: 22px;\r\n        border-radius: 24px;\r\n        border: 1px solid rgba(148,163,184,.18);\r\n        background: rgba(15,23,42,.78);\r\n    }\r\n\r\n    .download-step-num {\r\n        display: inline-flex;\r\n        align-items: center;\r\n        justify-content: center;\r\n        width: 34px;\r\n        height: 34px;\r\n        margin-bottom: 16px;\r\n        border-radius: 999px;\r\n        background: rgba(56,189,248,.14);\r\n        border: 1px solid rgba(56,189,248,.28);\r\n        color: #e0f2fe;\r\n        font-weight: 950;\r\n    }\r\n\r\n    @media (max-width: 1100px) {\r\n        .download-step-grid {\r\n            grid-template-columns: repeat(2, minmax(0, 1fr));\r\n        }\r\n    }\r\n\r\n    @media (max-width: 640px) {\r\n        .download-step-grid {\r\n            grid-template-columns: 1fr;\r\n        }\r\n    }\r\n\r\n    .st-btn-disabled {\r\n        pointer-events: none;\r\n        opacity: .72;\r\n        cursor: default;\r\n        border: 1px solid rgba(148,163,184,.22);\r\n        background: rgba(15,23,42,.72);\r\n        color: rgba(226,232,240,.82);\r\n        box-shadow: none;\r\n    }\r\n</style>");
        }

        /// <summary>
        /// A private subclass of RenderModeAttribute, so the page can be marked with the render
        /// mode it needs as an attribute.
        /// </summary>
        private sealed class InteractiveServerModeAttribute : RenderModeAttribute
        {
            /// <summary>
            /// Supplies the built-in interactive server mode, so the page renders interactively
            /// over a server connection.
            /// </summary>
            public override IComponentRenderMode Mode => RenderMode.InteractiveServer;
        }
    }
}
