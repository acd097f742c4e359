/*
 * Declares a Blazor component class that carries a fixed schema.org FAQPage structured-data block,
 * four question-and-answer pairs, as a private compile-time constant string.
 */
using Microsoft.AspNetCore.Components;

namespace Dorderex.UI.Pages.Marketing.Industries.Articles;

public partial class AntiqueMallPosSystem : ComponentBase
{
    /// <summary>
    /// The raw string literal lets the JSON's double quotes stand without escaping, and because the
    /// closing delimiter sits at column zero, no leading whitespace is stripped. The compiler does
    /// not check the JSON itself, so every edit must keep braces, commas and quoting valid by hand.
    /// </summary>
    private const string FaqJsonLd = """
{
  "@context": "https://schema.org",
  "@type": "FAQPage",
  "mainEntity": [
    {
      "@type": "Question",
      "name": "Does Dorderex work for antique malls?",
      "acceptedAnswer": {
        "@type": "Answer",
        "text": "Yes. Dorderex supports vendor management, booth assignments, location layout maps, tag-based checkout, receipts, and commission-related sales tracking."
      }
    },
    {
      "@type": "Question",
      "name": "Can I assign vendors to booth spaces?",
      "acceptedAnswer": {
        "@type": "Answer",
        "text": "Yes. Dorderex supports assigning vendors to locations such as booths, shelves, walls, or other spaces."
      }
    },
    {
      "@type": "Question",
      "name": "Does Dorderex support vendor tag checkout?",
      "acceptedAnswer": {
        "@type": "Answer",
        "text": "Yes. Dorderex supports tag-based checkout workflows for vendor markets and antique mall style selling."
      }
    },
    {
      "@type": "Question",
      "name": "Can vendors use a portal?",
      "acceptedAnswer": {
        "@type": "Answer",
        "text": "Yes. Vendor portal access can be enabled depending on plan and settings, allowing vendors to view relevant assigned spaces and activity."
      }
    }
  ]
}
""";
}
