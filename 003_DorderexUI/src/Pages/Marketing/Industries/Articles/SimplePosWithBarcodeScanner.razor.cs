/*
 * Supplies a fixed schema.org FAQPage block in JSON-LD for this article page's partial class, as a
 * compile-time constant string with no runtime state or required call order.
 */
namespace Dorderex.UI.Pages.Marketing.Industries.Articles
{
	public partial class SimplePosWithBarcodeScanner
	{
		/// <summary>
		/// Raw string literal, so JSON quotes need no escaping, and the indentation of the closing
		/// quotes is stripped from every line. The text is never parsed or checked here, so each
		/// edit must keep it valid JSON: four Question entries, each with one acceptedAnswer.
		/// </summary>
		private const string FaqJsonLd = """
    {
        "@context": "https://schema.org",
        "@type": "FAQPage",
        "mainEntity": [
        {
            "@type": "Question",
            "name": "Does Dorderex work with USB barcode scanners?",
            "acceptedAnswer": {
            "@type": "Answer",
            "text": "Yes. Dorderex works with standard USB barcode scanners used in retail."
            }
        },
        {
            "@type": "Question",
            "name": "Does this POS require internet?",
            "acceptedAnswer": {
            "@type": "Answer",
            "text": "No. Dorderex is offline-first and runs locally on Windows. Sync is optional."
            }
        },
        {
            "@type": "Question",
            "name": "Does Dorderex track inventory automatically?",
            "acceptedAnswer": {
            "@type": "Answer",
            "text": "Yes. Inventory adjusts automatically when you complete a sale."
            }
        },
        {
            "@type": "Question",
            "name": "Where can I buy a barcode scanner?",
            "acceptedAnswer": {
            "@type": "Answer",
            "text": "Most standard USB barcode scanners work with Dorderex. See the Barcode Supplies page for options."
            }
        }
        ]
    }
    """;
	}
}
