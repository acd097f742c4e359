/*
 * Renders a fixed marketing page at /solutions as a hand-written Blazor component with no
 * parameters and no state. BuildRenderTree emits four things in order: a browser title, head
 * content, the page body and a style block. The head content is a set of meta and link tags plus a
 * JSON-LD script. All of it comes from four string constants. Nothing is loaded, computed or
 * changed after the first render, so editing the page means editing those strings. The title and
 * head entries take effect only where the host app renders a head outlet.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Dorderex.UI.Pages.Marketing.Industries.Articles
{
    /// <summary>
    /// Makes the class routable. The path must stay in step with the canonical and og:url entries
    /// in HeadMarkup, which repeat it inside a full address.
    /// </summary>
    [Route("/solutions")]
    public class Solutions : ComponentBase
    {
        /// <summary>
        /// Structured data in schema.org FAQPage form: an object whose mainEntity array holds four
        /// Question items, each with one Answer under acceptedAnswer. The question names and answer
        /// texts repeat word for word the four FAQ cards near the end of PageMarkup, so a change to
        /// one copy needs the same change in the other. The string must stay valid JSON because it
        /// is written verbatim inside a script element. The \r\n sequences and spaces are only
        /// layout and do not change its meaning.
        /// </summary>
        private const string FaqJsonLd = "{\r\n        \"@context\": \"https://schema.org\",\r\n        \"@type\": \"FAQPage\",\r\n        \"mainEntity\": [\r\n        {\r\n            \"@type\": \"Question\",\r\n            \"name\": \"Does Dorderex require internet?\",\r\n            \"acceptedAnswer\": {\r\n            \"@type\": \"Answer\",\r\n            \"text\": \"No. Dorderex is offline-first and can run locally on Windows. Sync is optional.\"\r\n            }\r\n        },\r\n        {\r\n            \"@type\": \"Question\",\r\n            \"name\": \"Do I have to use barcode scanning?\",\r\n            \"acceptedAnswer\": {\r\n            \"@type\": \"Answer\",\r\n            \"text\": \"No. Dorderex can support barcode scanning, manual entry, tags, lookup codes, or booth-based workflows.\"\r\n            }\r\n        },\r\n        {\r\n            \"@type\": \"Question\",\r\n            \"name\": \"Can Dorderex work for vendor malls?\",\r\n            \"acceptedAnswer\": {\r\n            \"@type\": \"Answer\",\r\n            \"text\": \"Yes. Dorderex supports central checkout, vendor tracking, assigned spaces, and vendor portal workflows.\"\r\n            }\r\n        },\r\n        {\r\n            \"@type\": \"Question\",\r\n            \"name\": \"Does Dorderex process payments?\",\r\n            \"acceptedAnswer\": {\r\n            \"@type\": \"Answer\",\r\n            \"text\": \"Dorderex records sales. Run payments on your existing device, such as Square, PayPal, or another terminal.\"\r\n            }\r\n        }\r\n        ]\r\n    }";

        /// <summary>
        /// Head fragment written as raw markup into the document head: a description meta tag, a
        /// canonical link and four Open Graph properties (title, description, type, url). It holds
        /// no title element, because the title comes from the PageTitle component, and no script,
        /// which BuildRenderTree appends right after it. The trailing whitespace only separates
        /// these tags from that script.
        /// </summary>
        private const string HeadMarkup =
            "<meta name=\"description\" content=\"Explore Dorderex solutions for offline-first POS, flexible item lookup, vendor tracking, and inventory software built for small retail, pop-up shops, seasonal sellers, flea markets, and vendor malls.\">\r\n" +
            "    <link rel=\"canonical\" href=\"https://dorderex.example/solutions\">\r\n\r\n" +
            "    <meta property=\"og:title\" content=\"Solutions | Dorderex\">\r\n" +
            "    <meta property=\"og:description\" content=\"Offline-first POS and inventory solutions for small retail, pop-ups, seasonal sellers, flea markets, vendor malls, and flexible checkout workflows.\">\r\n" +
            "    <meta property=\"og:type\" content=\"website\">\r\n" +
            "    <meta property=\"og:url\" content=\"https://dorderex.example/solutions\">\r\n\r\n    ";

        /// <summary>
        /// Entire visible body as one raw HTML string, in order: a hero with links to features,
        /// pricing and demo; a grid of six cards that each link to their own route; four advantage
        /// cards; a three-card fit guide; four FAQ cards; and a closing call-to-action panel.
        /// Because it goes through AddMarkupContent, none of it is treated as Razor, so any
        /// component tag, binding or event handler typed into it would not take effect. Cards
        /// marked sol-link-card are whole anchors, styled by StyleMarkup.
        /// </summary>
        private const string PageMarkup =
            "<main class=\"st-marketing-page\" role=\"main\"><div class=\"st-shell st-home-stack\"><section class=\"st-section st-section-plain\"><div class=\"st-hero\"><div class=\"st-kicker\"><i class=\"bi bi-grid-1x2\"></i>\r\n                    Solutions\r\n                </div>\r\n\r\n" +
            "                <div class=\"st-hero-grid\"><section class=\"st-hero-copy\"><h1 class=\"st-hero-title\">\r\n                            Point of Sales solutions built around how your business actually operates and sells.\r\n                        </h1>\r\n\r\n" +
            "                        <p class=\"st-hero-sub\">\r\n                            Dorderex is built for flea markets, vendor malls, pop-up shops, and independent retailers\r\n                            that need fast checkout, barcode inventory, vendor workflows, offline-first selling,\r\n                            and flexible local or cloud setup.\r\n                        </p>\r\n\r\n" +
            "                        <div class=\"st-hero-actions\"><a class=\"st-btn st-btn-outline\" href=\"/features\">Explore Features</a>\r\n                            <a class=\"st-btn st-btn-primary\" href=\"/pricing\">View Pricing</a>\r\n                            <a class=\"st-btn st-btn-outline\" href=\"/demo\">View Demo</a></div>\r\n\r\n" +
            "                        <div class=\"st-hero-mini-grid\"><div class=\"st-hero-mini\"><i class=\"bi bi-lightning-charge\"></i>\r\n                                <span>Fast checkout</span></div>\r\n\r\n" +
            "                            <div class=\"st-hero-mini\"><i class=\"bi bi-shop\"></i>\r\n                                <span>Vendor-ready</span></div>\r\n\r\n" +
            "                            <div class=\"st-hero-mini\"><i class=\"bi bi-wifi-off\"></i>\r\n                                <span>Offline-first</span></div></div></section>\r\n\r\n" +
            "                    <aside class=\"st-card-strong st-proof-list-card\"><div class=\"st-card-head\"><div class=\"st-card-title\">Why solutions matter</div>\r\n                            <div class=\"st-card-sub\">\r\n                                Different retail workflows need different priorities. Dorderex focuses on fast checkout, inventory, reporting, and flexible selling.\r\n                            </div></div>\r\n\r\n" +
            "                        <ul class=\"st-feature-list\"><li><span class=\"st-icon-box\"><i class=\"bi bi-upc-scan\"></i></span>\r\n                                <span><b>Checkout stays practical</b>\r\n                                    <small>Use barcode scanning, lookup codes, manual entry, and receipt workflows.</small></span></li>\r\n\r\n" +
            "                            <li><span class=\"st-icon-box\"><i class=\"bi bi-box-seam\"></i></span>\r\n                                <span><b>Inventory stays connected</b>\r\n                                    <small>Track products, counts, sales history, and item movement in one system.</small></span></li>\r\n\r\n" +
            "                            <li><span class=\"st-icon-box\"><i class=\"bi bi-diagram-3\"></i></span>\r\n                                <span><b>Vendor workflows fit</b>\r\n                                    <small>Support shared spaces, vendor sales, assignments, and portal access.</small></span></li>\r\n\r\n" +
            "                            <li><span class=\"st-icon-box\"><i class=\"bi bi-wifi-off\"></i></span>\r\n                                <span><b>Offline-first options</b>\r\n                                    <small>Keep selling locally when internet access is slow, unstable, or unavailable.</small></span></li></ul></aside></div></div></section>\r\n\r\n        \r\n" +
            "        <section class=\"st-section st-section-accent\"><div class=\"st-section-head\"><div class=\"st-kicker\">Choose your fit</div>\r\n                <h2 class=\"st-section-title\">Start with the workflow closest to your business.</h2>\r\n                <p class=\"st-section-sub\">\r\n                    Each solution points to a focused page for that selling environment, while the core Dorderex workflow stays simple, fast, and practical.\r\n                </p></div>\r\n\r\n" +
            "            <div class=\"st-grid-3\"><a class=\"st-card-accent st-card-row sol-link-card\" href=\"/fireworks-inventory-software\"><span class=\"st-icon-box\"><i class=\"bi bi-stars\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Fireworks Inventory Software</div>\r\n                        <p class=\"st-card-sub\">\r\n                            Seasonal checkout and inventory for busy stands that need speed and reliability.\r\n                        </p>\r\n                        <span class=\"sol-read-link\">View solution ?</span></div></a>\r\n\r\n" +
            "                <a class=\"st-card-muted st-card-row sol-link-card\" href=\"/small-business-barcode-inventory\"><span class=\"st-icon-box\"><i class=\"bi bi-box-seam\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Small Retail Inventory</div>\r\n                        <p class=\"st-card-sub\">\r\n                            Replace spreadsheets with cleaner stock counts, barcode labels, and checkout.\r\n                        </p>\r\n                        <span class=\"sol-read-link\">View solution ?</span></div></a>\r\n\r\n" +
            "                <a class=\"st-card-muted st-card-row sol-link-card\" href=\"/simple-pos-with-barcode-scanner\"><span class=\"st-icon-box\"><i class=\"bi bi-upc-scan\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Barcode Scanner POS</div>\r\n                        <p class=\"st-card-sub\">\r\n                            Scan items, use lookup codes, print receipts, and keep lines moving.\r\n                        </p>\r\n                        <span class=\"sol-read-link\">View solution ?</span></div></a>\r\n\r\n" +
            "                <a class=\"st-card-muted st-card-row sol-link-card\" href=\"/pop-up-retail-inventory-tool\"><span class=\"st-icon-box\"><i class=\"bi bi-shop-window\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Pop-Up Retail</div>\r\n                        <p class=\"st-card-sub\">\r\n                            Fast setup for temporary retail, event booths, and mobile selling.\r\n                        </p>\r\n                        <span class=\"sol-read-link\">View solution ?</span></div></a>\r\n\r\n" +
            "                <a class=\"st-card-accent st-card-row sol-link-card\" href=\"/flea-market-vendor-software\"><span class=\"st-icon-box\"><i class=\"bi bi-shop\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Flea Markets & Vendor Malls</div>\r\n                        <p class=\"st-card-sub\">\r\n                            Central checkout, vendor tracking, assigned spaces, and portal workflows.\r\n                        </p>\r\n                        <span class=\"sol-read-link\">View solution ?</span></div></a>\r\n\r\n" +
            "                <a class=\"st-card-muted st-card-row sol-link-card\" href=\"/barcode-supplies\"><span class=\"st-icon-box\"><i class=\"bi bi-upc\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Barcode Supplies</div>\r\n                        <p class=\"st-card-sub\">\r\n                            Scanner and barcode hardware guidance for checkout-focused retail setups.\r\n                        </p>\r\n                        <span class=\"sol-read-link\">View supplies ?</span></div></a></div></section>\r\n\r\n        \r\n" +
            "        <section class=\"st-section st-section-surface\"><div class=\"st-section-head\"><div class=\"st-kicker\">Core advantages</div>\r\n                <h2 class=\"st-section-title\">One system for multiple selling environments.</h2>\r\n                <p class=\"st-section-sub\">\r\n                    Whether you sell from a shop, booth, event table, or seasonal counter, Dorderex keeps the core workflow focused and usable.\r\n                </p></div>\r\n\r\n" +
            "            <div class=\"st-grid-4\"><article class=\"st-card-muted st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-wifi-off\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Offline-first selling</div>\r\n                        <p class=\"st-card-sub\">\r\n                            Checkout keeps working locally when internet access is unreliable.\r\n                        </p></div></article>\r\n\r\n" +
            "                <article class=\"st-card-muted st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-keyboard\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Flexible item entry</div>\r\n                        <p class=\"st-card-sub\">\r\n                            Use scans, lookup codes, item tags, booth numbers, or manual entry.\r\n                        </p></div></article>\r\n\r\n" +
            "                <article class=\"st-card-muted st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-box-seam\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Cleaner inventory</div>\r\n                        <p class=\"st-card-sub\">\r\n                            Inventory updates as items sell, keeping stock easier to review.\r\n                        </p></div></article>\r\n\r\n" +
            "                <article class=\"st-card-accent st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-diagram-3\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Vendor workflows</div>\r\n                        <p class=\"st-card-sub\">\r\n                            Support vendor sales, assigned spaces, and portal access.\r\n                        </p></div></article></div></section>\r\n\r\n        \r\n" +
            "        <section class=\"st-section st-section-dark\"><div class=\"st-section-head\"><div class=\"st-kicker\">Quick fit guide</div>\r\n                <h2 class=\"st-section-title\">Match the solution to the way you sell.</h2>\r\n                <p class=\"st-section-sub\">\r\n                    Use this guide when you are deciding which Dorderex solution page fits your business best.\r\n                </p></div>\r\n\r\n" +
            "            <div class=\"st-grid-3\"><article class=\"st-card-accent st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-shop\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Vendor market or mall?</div>\r\n                        <p class=\"st-card-sub\">\r\n                            Start with vendor mall software when one checkout supports multiple sellers or spaces.\r\n                        </p></div></article>\r\n\r\n" +
            "                <article class=\"st-card-muted st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-shop-window\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Temporary setup?</div>\r\n                        <p class=\"st-card-sub\">\r\n                            Start with pop-up retail when selling at events, booths, or temporary locations.\r\n                        </p></div></article>\r\n\r\n" +
            "                <article class=\"st-card-muted st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-box-seam\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Standard retail shop?</div>\r\n                        <p class=\"st-card-sub\">\r\n                            Start with small business inventory for products, counts, checkout, and reports.\r\n                        </p></div></article></div></section>\r\n\r\n        \r\n" +
            "        <section class=\"st-section st-section-surface\"><div class=\"st-section-head\"><div class=\"st-kicker\">FAQ</div>\r\n                <h2 class=\"st-section-title\">Common questions about Dorderex solutions.</h2>\r\n                <p class=\"st-section-sub\">\r\n                    A few quick answers about internet access, barcode scanning, vendor markets, and payment workflows.\r\n                </p></div>\r\n\r\n" +
            "            <div class=\"st-grid-2\"><article class=\"st-card-muted st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-wifi-off\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Does Dorderex require internet?</div>\r\n                        <p class=\"st-card-sub\">\r\n                            No. Dorderex is offline-first and can run locally on Windows. Sync is optional.\r\n                        </p></div></article>\r\n\r\n" +
            "                <article class=\"st-card-muted st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-upc-scan\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Do I have to use barcode scanning?</div>\r\n                        <p class=\"st-card-sub\">\r\n                            No. Dorderex can support barcode scanning, manual entry, tags, lookup codes, or booth-based workflows.\r\n                        </p></div></article>\r\n\r\n" +
            "                <article class=\"st-card-accent st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-shop\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Can Dorderex work for vendor malls?</div>\r\n                        <p class=\"st-card-sub\">\r\n                            Yes. Dorderex supports central checkout, vendor tracking, assigned spaces, and vendor portal workflows.\r\n                        </p></div></article>\r\n\r\n" +
            "                <article class=\"st-card-muted st-card-row\"><span class=\"st-icon-box\"><i class=\"bi bi-credit-card\"></i></span>\r\n                    <div class=\"st-card-row-content\"><div class=\"st-card-title\">Does Dorderex process payments?</div>\r\n                        <p class=\"st-card-sub\">\r\n                            Dorderex records sales. Run payments on your existing device, such as Square, PayPal, or another terminal.\r\n                        </p></div></article></div></section>\r\n\r\n        \r\n" +
            "        <section class=\"st-cta-panel\"><div><div class=\"st-cta-title\">Choose the solution that fits how your business sells.</div>\r\n                <div class=\"st-cta-sub\">\r\n                    Start with your workflow, then explore pricing, features, and demo options from there.\r\n                </div></div>\r\n\r\n" +
            "            <div class=\"st-cta-actions\"><a class=\"st-btn st-btn-primary\" href=\"/pricing\">View Pricing</a>\r\n                <a class=\"st-btn st-btn-outline\" href=\"/demo\">View Demo</a>\r\n                <a class=\"st-btn st-btn-outline\" href=\"/industries\">See Industries</a></div></section></div></main>\r\n\r\n";

        private const string StyleMarkup =
            "<style>\r\n" +
            "    .sol-link-card {\r\n        text-decoration: none;\r\n        color: inherit;\r\n    }\r\n\r\n" +
            "        .sol-link-card:hover {\r\n            color: inherit;\r\n            text-decoration: none;\r\n        }\r\n\r\n" +
            "    .sol-read-link {\r\n        display: inline-flex;\r\n        margin-top: 10px;\r\n        color: #fff;\r\n        font-weight: 900;\r\n        font-size: .92rem;\r\n    }\r\n" +
            "</style>";

        /// <summary>
        /// Builds the whole page in one pass, emitting frames in a fixed order: title, head
        /// content, body markup, style. The sequence numbers are literal constants rising through
        /// the source, from 0 to 12 across both this builder and the nested fragments. The diffing
        /// step matches frames between renders by these numbers, so they should stay hard-coded and
        /// unique per source position rather than computed at run time.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // PageTitle sets the document title through the head outlet instead of writing a title
            // element at this spot. Its text is passed as ChildContent, the component's content
            // parameter.
            builder.OpenComponent<PageTitle>(0);
            // The cast turns the lambda into the RenderFragment delegate that ChildContent
            // expects. The lambda receives its own builder, so the frames it adds belong to the
            // fragment, not to this component's frame list.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder =>
            {
                // AddContent writes plain text, so any special characters in the title are encoded
                // rather than read as markup.
                titleBuilder.AddContent(2, "Solutions | Dorderex");
            }));
            builder.CloseComponent();
            // Whitespace-only frame between the title component and the head content; it has no
            // visible effect.
            builder.AddMarkupContent(3, "\r\n\r\n");

            // HeadContent moves its child content into the document head, so the meta tags and
            // JSON-LD script end up there even though they are declared inside a page component.
            builder.OpenComponent<HeadContent>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(headBuilder =>
            {
                // Added as raw markup so the tags in HeadMarkup are kept as elements instead of
                // being shown as literal text.
                headBuilder.AddMarkupContent(6, HeadMarkup);
                // The script element is built from frames instead of sitting in HeadMarkup, so its
                // type attribute and body are set separately below.
                headBuilder.OpenElement(7, "script");
                // Marks the script as JSON-LD, so the browser does not run its body as JavaScript
                // and readers of structured data can find it.
                headBuilder.AddAttribute(8, "type", "application/ld+json");
                // The MarkupString cast writes the JSON unencoded. As plain content its quotes
                // would be HTML-encoded in rendered output, and since entities are not decoded
                // inside a script element, the body would no longer be valid JSON.
                headBuilder.AddContent(9, (MarkupString)FaqJsonLd);
                headBuilder.CloseElement();
            }));
            // Pairs with OpenComponent at sequence 4; the head fragment is complete at this point.
            builder.CloseComponent();
            // Another whitespace-only separator, placed before the page body.
            builder.AddMarkupContent(10, "\r\n\r\n");

            // Body markup is added after the two head components. Order here sets order in the
            // body, so the style block that follows lands after all page content.
            builder.AddMarkupContent(11, PageMarkup);
            // Emitted as a style element at the end of the body. Once rendered, its rules apply to
            // the whole document, so this page needs no separate stylesheet entry for the two sol-
            // classes.
            builder.AddMarkupContent(12, StyleMarkup);
        }
    }
}
