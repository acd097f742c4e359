/*
 * Renders the public /status page as a Blazor component whose render tree is built by hand in C#
 * rather than from markup. BuildRenderTree sets the browser title, then nests a main element and a
 * shell div. These hold a static hero block, a grid of cards generated from the Services list, and
 * further static sections inserted as raw markup. No state is read or changed beyond the fixed
 * Services list, so every render produces the same output, and every status shown is hard-coded
 * text.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Dorderex.UI.Pages
{
    /// <summary>
    /// The route attribute makes the component reachable at /status through the router; it takes no
    /// parameters, so nothing from the URL reaches the page.
    /// </summary>
    [Microsoft.AspNetCore.Components.Route("/status")]
    public class Status : Microsoft.AspNetCore.Components.ComponentBase
    {
        /// <summary>
        /// Holds the data for one card in the service grid: Icon is used verbatim as the CSS class
        /// of an i element, while Name and Description become encoded text content.
        /// </summary>
        private sealed record ServiceStatusItem(
            string Icon,
            string Name,
            string Description);

        /// <summary>
        /// Expression-bodied, so each read builds a fresh list of six items; BuildRenderTree reads
        /// it once per render in its foreach. Adding an entry here adds a card without touching the
        /// render code.
        /// </summary>
        private IReadOnlyList<ServiceStatusItem> Services =>
            new List<ServiceStatusItem>
            {
                new(
                    "bi bi-upc-scan",
                    "POS transactions",
                    "Checkout, cart, receipt preview, and completed sale workflows."),
    
                new(
                    "bi bi-person-badge",
                    "Owner portal",
                    "Dashboard, products, sales, vendors, reports, settings, and billing access."),
    
                new(
                    "bi bi-shop",
                    "Vendor portal",
                    "Vendor products, assigned locations, vendor sales, and vendor receipt views."),
    
                new(
                    "bi bi-receipt",
                    "Receipt lookup",
                    "Owner and vendor receipt search, transaction lookup, and printable receipt views."),
    
                new(
                    "bi bi-grid-3x3-gap",
                    "Layout maps",
                    "Location, booth, shelf, table, wall, and public map preview workflows."),
    
                new(
                    "bi bi-cloud",
                    "Cloud services",
                    "Cloud-hosted access for supported Dorderex subscription plans.")
            };

        /// <summary>
        /// Writes the tree in document order. Every OpenElement or OpenComponent must be matched by
        /// a CloseElement or CloseComponent in reverse nesting order. Each sequence number is a
        /// fixed literal tied to its source position, which Blazor uses to diff one render against
        /// the next.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // PageTitle sets the document title; its text is passed as the ChildContent render
            // fragment rather than as a string attribute.
            builder.OpenComponent<PageTitle>(0);
            // The lambda writes into the fragment's own builder, so sequence 2 there is counted
            // apart from the outer sequence numbers.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Status | Dorderex")));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n\r\n");

            // The main element and the shell div opened next stay open until the last two
            // CloseElement calls at the end of the method; everything else is nested inside them.
            builder.OpenElement(4, "main");
            builder.AddAttribute(5, "class", "st-marketing-page");
            builder.AddAttribute(6, "role", "main");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "st-shell st-home-stack");

            // Raw markup is inserted as one frame without encoding. The hero's operational wording
            // is literal text and does not depend on Services.
            builder.AddMarkupContent(9, "<section class=\"st-section st-section-plain\"><div class=\"st-hero\"><div class=\"st-kicker\"><i class=\"bi bi-shield-check\"></i>\r\n                    System status\r\n                </div>\r\n\r\n                <div class=\"st-hero-grid\"><section class=\"st-hero-copy\"><h1 class=\"st-hero-title\">\r\n                            Dorderex service status and reliability overview.\r\n                        </h1>\r\n\r\n                        <p class=\"st-hero-sub\">\r\n                            POS software needs to feel dependable. This page gives customers a simple place to check cloud service availability,\r\n                            platform reliability, and key operating areas.\r\n                        </p>\r\n\r\n                        <div class=\"st-hero-actions\"><a class=\"st-btn st-btn-outline\" href=\"/support\">Contact Support</a>\r\n                            <a class=\"st-btn st-btn-outline\" href=\"/help\">Help Center</a>\r\n                            <a class=\"st-btn st-btn-primary\" href=\"/pricing\">View Plans</a></div></section>\r\n\r\n                    <aside class=\"st-card-strong\"><div class=\"st-card-head\"><div class=\"st-card-title\">Current status</div>\r\n                            <div class=\"st-card-sub\">\r\n                                All listed Dorderex services are currently marked operational.\r\n                            </div></div>\r\n\r\n                        <div class=\"st-divider\"></div>\r\n\r\n                        <div class=\"st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-check2-circle\"></i></span>\r\n                            <div class=\"st-card-row-content\"><div class=\"st-card-title\">Operational</div>\r\n                                <p class=\"st-card-sub\">\r\n                                    No active service interruption is currently posted.\r\n                                </p></div></div></aside></div></div></section>\r\n\r\n        ");

            // This section and the grid div inside it are the only dynamic part of the page; both
            // are closed right after the loop.
            builder.OpenElement(10, "section");
            builder.AddAttribute(11, "class", "st-section st-section-accent");
            builder.AddMarkupContent(12, "<div class=\"st-section-head\"><div class=\"st-kicker\">Service areas</div>\r\n                <h2 class=\"st-section-title\">Platform components</h2>\r\n                <p class=\"st-section-sub\">\r\n                    These are the main parts of Dorderex customers care about during daily operations.\r\n                </p></div>\r\n\r\n            ");

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "st-grid-2");
            // Each iteration reuses sequence numbers 15 to 32, and Blazor matches the repeated
            // frames by position. Because no key is set, reordering the list would update the
            // existing cards in place rather than move them.
            foreach (var service in Services)
            {
                builder.OpenElement(15, "article");
                builder.AddAttribute(16, "class", "st-card-flat st-card-row");

                builder.OpenElement(17, "span");
                builder.AddAttribute(18, "class", "st-icon-box");
                builder.OpenElement(19, "i");
                // For the first item this yields an i element with class "bi bi-upc-scan".
                builder.AddAttribute(20, "class", service.Icon);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(21, "\r\n                        ");

                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "st-card-row-content");

                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "st-card-title");
                // AddContent encodes the text, so characters such as < or & in a name or
                // description show literally instead of forming tags.
                builder.AddContent(26, service.Name);
                builder.CloseElement();
                builder.AddMarkupContent(27, "\r\n                            ");

                builder.OpenElement(28, "p");
                builder.AddAttribute(29, "class", "st-card-sub");
                builder.AddContent(30, service.Description);
                builder.CloseElement();

                builder.AddMarkupContent(31, "\r\n\r\n                            <div class=\"st-divider\"></div>\r\n\r\n                            ");
                // The badge is the same literal for every card, so all items show Operational
                // whatever their data holds.
                builder.AddMarkupContent(32, "<span class=\"st-badge st-badge-ok\"><i class=\"bi bi-check-circle\"></i>\r\n                                Operational\r\n                            </span>");

                // Closes the row-content div from sequence 22, then the article from 15. The span
                // and the i were already closed before the content div opened.
                builder.CloseElement();
                builder.CloseElement();
            }
            // Closes the grid div, then the accent section, leaving main and the shell div open
            // for the static sections below.
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(33, "\r\n\r\n        ");
            // The remaining sections are static markup blocks, each a separate frame with its own
            // sequence number; changing their wording means editing these strings.
            builder.AddMarkupContent(34, "<section class=\"st-section st-section-dark\"><div class=\"st-section-head\"><div class=\"st-kicker\">Reliability notes</div>\r\n                <h2 class=\"st-section-title\">Designed for real-world retail confidence.</h2>\r\n                <p class=\"st-section-sub\">\r\n                    Dorderex supports both cloud and local workflows so different businesses can choose the reliability model that fits them.\r\n                </p></div>\r\n\r\n            <div class=\"st-grid-3\"><article class=\"st-card-muted st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-cloud-check\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Cloud access</div>\r\n                        <p class=\"st-card-sub\">\r\n                            Cloud plans support owner and vendor access from supported browsers and devices.\r\n                        </p></div></article>\r\n\r\n                <article class=\"st-card-muted st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-pc-display\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Local option</div>\r\n                        <p class=\"st-card-sub\">\r\n                            Local licensing is available for businesses that want an offline-ready Windows setup.\r\n                        </p></div></article>\r\n\r\n                <article class=\"st-card-muted st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-life-preserver\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Support path</div>\r\n                        <p class=\"st-card-sub\">\r\n                            If something feels wrong, customers can use support and help pages to get guidance.\r\n                        </p></div></article></div></section>\r\n\r\n        ");
            builder.AddMarkupContent(35, "<section class=\"st-section st-section-surface\"><div class=\"st-section-head\"><div class=\"st-kicker\">Incident history</div>\r\n                <h2 class=\"st-section-title\">Recent incidents</h2>\r\n                <p class=\"st-section-sub\">\r\n                    This section can be updated manually if a notable outage or maintenance event occurs.\r\n                </p></div>\r\n\r\n            <div class=\"st-card-strong st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-check2-circle\"></i></span>\r\n                <div class=\"st-card-row-content\"><div class=\"st-card-title\">No active incidents posted</div>\r\n                    <p class=\"st-card-sub\">\r\n                        There are no current incidents listed on this status page.\r\n                    </p></div></div></section>\r\n\r\n        ");
            builder.AddMarkupContent(36, "<section class=\"st-section st-section-dark\"><div class=\"st-section-head\"><div class=\"st-kicker\">Planned maintenance</div>\r\n                <h2 class=\"st-section-title\">Maintenance notices</h2>\r\n                <p class=\"st-section-sub\">\r\n                    Planned maintenance windows can be posted here so customers know what to expect.\r\n                </p></div>\r\n\r\n            <div class=\"st-card-muted st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-calendar-check\"></i></span>\r\n                <div class=\"st-card-row-content\"><div class=\"st-card-title\">No planned maintenance posted</div>\r\n                    <p class=\"st-card-sub\">\r\n                        No maintenance window is currently listed.\r\n                    </p></div></div></section>\r\n\r\n        ");
            builder.AddMarkupContent(37, "<section class=\"st-cta-panel\"><div><div class=\"st-cta-title\">Need help with your Dorderex workspace?</div>\r\n                <div class=\"st-cta-sub\">\r\n                    Visit support or the help center for setup, billing, POS, vendor, and account guidance.\r\n                </div></div>\r\n\r\n            <div class=\"st-cta-actions\"><a class=\"st-btn st-btn-outline\" href=\"/help\">Help Center</a>\r\n                <a class=\"st-btn st-btn-primary\" href=\"/support\">Contact Support</a></div></section>");

            // Closes the shell div from sequence 7, then main from sequence 4, balancing the first
            // two elements opened.
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
