/*
 * Holds the structured data for a Blazor page component as one private constant: a schema.org
 * FAQPage object with four questions and their answers. Because the class is partial, the
 * component's markup belongs to the same class and can read this private field.
 */
using Microsoft.AspNetCore.Components;

namespace Dorderex.UI.Pages.Marketing.Industries.Articles
{
    public partial class PopUpRetailInventoryTool : ComponentBase
    {
        /// <summary>
        /// A raw string literal keeps the JSON as written, with no escaping. The closing quotes'
        /// indentation is stripped from every line, so each content line must be indented at least
        /// that far or the file won't compile. Any edit must still leave valid JSON.
        /// </summary>
        private const string FaqJsonLd = """
    {
            "@context": "https://schema.org",
            "@type": "FAQPage",
            "mainEntity": [
            {
                "@type": "Question",
                "name": "Can I use Dorderex for a weekend pop-up event?",
                "acceptedAnswer": {
                "@type": "Answer",
                "text": "Yes. Dorderex is designed for quick setup and works well for short-term retail events."
                }
            },
            {
                "@type": "Question",
                "name": "Do I need internet or venue Wi-Fi?",
                "acceptedAnswer": {
                "@type": "Answer",
                "text": "No. Dorderex is offline-first and runs locally on Windows. Internet is optional."
                }
            },
            {
                "@type": "Question",
                "name": "Can I scan items and print receipts?",
                "acceptedAnswer": {
                "@type": "Answer",
                "text": "Yes. Dorderex supports barcode scanning and receipt generation or printing."
                }
            },
            {
                "@type": "Question",
                "name": "Where can I buy a barcode scanner for pop-up events?",
                "acceptedAnswer": {
                "@type": "Answer",
                "text": "Most standard USB barcode scanners work with Dorderex. If you need hardware, see the Barcode Supplies page."
                }
            }
            ]
        }
    """;
    }
}
