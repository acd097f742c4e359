/*
 * Defines a routable Blazor page component, served at /fireworks-inventory-software, that holds a
 * fixed schema.org FAQPage description of six questions and their answers as a JSON-LD string.
 */
using Microsoft.AspNetCore.Components;

namespace Dorderex.UI.Pages.Marketing.Industries.Articles;

[Route("/fireworks-inventory-software")]
public partial class FireworksInventorySoftware : ComponentBase
{
    /// <summary>
    /// A raw string literal: the compiler removes the whitespace before the closing quotes from
    /// every line, so the JSON starts at column zero, and braces need no escaping because nothing
    /// is interpolated. Each entry in mainEntity is a Question whose acceptedAnswer is an Answer
    /// with a text field. A new entry must be comma-separated from its neighbours, because the
    /// compiler never checks that the JSON is valid.
    /// </summary>
    private const string FaqJsonLd = """
    {
      "@context": "https://schema.org",
      "@type": "FAQPage",
      "mainEntity": [
        {
          "@type": "Question",
          "name": "Does this fireworks POS require internet?",
          "acceptedAnswer": {
            "@type": "Answer",
            "text": "No. Dorderex runs locally and is designed for offline-first checkout workflows."
          }
        },
        {
          "@type": "Question",
          "name": "Does it support barcode scanners?",
          "acceptedAnswer": {
            "@type": "Answer",
            "text": "Yes. Dorderex works with standard USB barcode scanners."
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
          "name": "Can I use Dorderex at a temporary fireworks tent?",
          "acceptedAnswer": {
            "@type": "Answer",
            "text": "Yes. Dorderex is designed for temporary retail setups including roadside tents, seasonal fireworks stands, parking lot retail, and pop-up sales locations."
          }
        },
        {
          "@type": "Question",
          "name": "What barcode scanner should I use for a fireworks stand?",
          "acceptedAnswer": {
            "@type": "Answer",
            "text": "Most standard USB barcode scanners work well. If you need hardware, see the Barcode Supplies page for wired and wireless options."
          }
        },
        {
          "@type": "Question",
          "name": "Is this only for fireworks?",
          "acceptedAnswer": {
            "@type": "Answer",
            "text": "No. It works for many seasonal, temporary, pop-up, and barcode-based retail operations."
          }
        }
      ]
    }
    """;
}
