/*
 * Holds a schema.org FAQPage description, as JSON-LD, for the page routed at
 * /small-business-barcode-inventory. It is a single compile-time constant on the partial class, so
 * any part of that class can read it. It carries five question-and-answer pairs about scanners,
 * offline use, label printing, QR lookup and buying hardware.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Dorderex.UI.Pages.Marketing.Industries.Articles;

[Route("/small-business-barcode-inventory")]
public partial class SmallBusinessBarcodeInventory
{
    /// <summary>
    /// Because this is a raw string literal, the JSON's double quotes need no escaping. The closing
    /// delimiter's indentation is stripped from every line, so each edited line must stay indented
    /// at least that far or the code will not compile.
    /// </summary>
    private const string FaqJsonLd = """
    {
        "@context": "https://schema.org",
        "@type": "FAQPage",
        "mainEntity": [
        {
            "@type": "Question",
            "name": "Does Dorderex work with my barcode scanner?",
            "acceptedAnswer": {
                "@type": "Answer",
                "text": "Yes. Dorderex works with standard USB barcode scanners."
            }
        },
        {
            "@type": "Question",
            "name": "Do I need internet to track inventory?",
            "acceptedAnswer": {
                "@type": "Answer",
                "text": "No. Dorderex is offline-first and runs locally. Sync is optional depending on the setup."
            }
        },
        {
            "@type": "Question",
            "name": "Can I print barcode labels?",
            "acceptedAnswer": {
                "@type": "Answer",
                "text": "Yes. Dorderex supports optional barcode label printing to help organize products, shelves, bins, and backstock."
            }
        },
        {
            "@type": "Question",
            "name": "Does Dorderex support QR codes?",
            "acceptedAnswer": {
                "@type": "Answer",
                "text": "Yes. Dorderex can support QR-style product lookup workflows along with traditional barcode-based checkout."
            }
        },
        {
            "@type": "Question",
            "name": "Where can I buy a barcode scanner?",
            "acceptedAnswer": {
                "@type": "Answer",
                "text": "Most standard USB barcode scanners work with Dorderex. If you need hardware, see the Barcode Supplies page."
            }
        }
        ]
    }
    """;
}
