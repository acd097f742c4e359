// Stand-in for the QuestPDF library, drawing with PdfSharpCore: the shared types.
namespace QuestPDF.Infrastructure;

public interface IContainer { }

public enum Unit { Point, Inch }

public readonly record struct Size(float Width, float Height);

internal static class Units
{
    public static double ToPoints(this float value, Unit unit) => unit == Unit.Inch ? value * 72d : value;
}
