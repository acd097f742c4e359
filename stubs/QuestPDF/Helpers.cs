// Stand-in for the QuestPDF library, drawing with PdfSharpCore: page sizes in points.
namespace QuestPDF.Helpers;

public sealed record PageSize(float Width, float Height);

public static class PageSizes
{
    public static PageSize Letter => new(612, 792);
}
