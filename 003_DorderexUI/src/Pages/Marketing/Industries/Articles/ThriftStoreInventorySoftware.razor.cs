/*
 * Holds a schema.org FAQPage JSON-LD document as a compile-time string on a Blazor component,
 * using the schema.org vocabulary for question-and-answer pages. The constant is private, so only
 * this component's own code can read it.
 */
using Microsoft.AspNetCore.Components;

namespace Dorderex.UI.Pages.Marketing.Industries.Articles;

public partial class ThriftStoreInventorySoftware : ComponentBase
{
    /// <summary>
    /// The raw string literal keeps its quotes and braces without escaping. Because the closing
    /// delimiter sits at column zero, no indentation is trimmed, and the line breaks just after the
    /// opening and before the closing quotes are left out. The compiler does not check the JSON, so
    /// edits must keep it valid. Each of the six Question entries pairs a name with an
    /// acceptedAnswer text.
    /// </summary>
    private const string FaqJsonLd = """
{
  "@context": "https://schema.org",
  "@type": "FAQPage",
  "mainEntity": [
    {
      "@type": "Question",
      "name": "Does Dorderex work for thrift stores?",
      "acceptedAnswer": {
        "@type": "Answer",
        "text": "Yes. Dorderex supports barcode checkout, product lookup, receipts, inventory tracking, and sales history for thrift stores, resale shops, and secondhand retail."
      }
    },
    {
      "@type": "Question",
      "name": "Can thrift stores use barcode scanners?",
      "acceptedAnswer": {
        "@type": "Answer",
        "text": "Yes. Dorderex supports standard barcode scanning for faster checkout and product lookup."
      }
    },
    {
      "@type": "Question",
      "name": "Can Dorderex track donated or resale inventory?",
      "acceptedAnswer": {
        "@type": "Answer",
        "text": "Yes. Dorderex can be used to track resale products, tagged inventory, and secondhand retail items using barcode-based workflows."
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
      "name": "Can I use Dorderex without vendor tracking?",
      "acceptedAnswer": {
        "@type": "Answer",
        "text": "Yes. Dorderex can be used for standard product-based retail checkout, and vendor tools can be used when needed."
      }
    },
    {
      "@type": "Question",
      "name": "Does Dorderex keep receipt history?",
      "acceptedAnswer": {
        "@type": "Answer",
        "text": "Yes. Dorderex keeps sales and receipt history so transactions can be reviewed later."
      }
    }
  ]
}
""";
}
