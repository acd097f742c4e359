// Stand-in for the QuestPDF library, drawing with PdfSharpCore: the layout elements and their drawing.
using System.Globalization;
using System.Text.RegularExpressions;
using PdfSharpCore.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

internal abstract class Element
{
    public abstract XSize Measure(double width, double height);

    public abstract void Draw(XGraphics g, XRect area);

    /// <summary>Draws what fits on one page and tells whether content is left for the next.</summary>
    public virtual bool DrawPage(XGraphics g, XRect area)
    {
        Draw(g, area);
        return false;
    }
}

internal class Container : Element, IContainer
{
    public Element? Child;

    public override XSize Measure(double width, double height) => Child?.Measure(width, height) ?? new XSize(0, 0);

    public override void Draw(XGraphics g, XRect area) => Child?.Draw(g, area);
}

internal sealed class Constrained : Container
{
    public double? Width, Height;

    public override XSize Measure(double width, double height)
    {
        var s = base.Measure(Width ?? width, Height ?? height);
        return new XSize(Width ?? s.Width, Height ?? s.Height);
    }

    public override void Draw(XGraphics g, XRect area) =>
        base.Draw(g, new XRect(area.X, area.Y, Width ?? area.Width, Height ?? area.Height));
}

internal sealed class Padding : Container
{
    public double Left, Top, Right, Bottom;

    public override XSize Measure(double width, double height)
    {
        var s = base.Measure(Math.Max(0, width - Left - Right), Math.Max(0, height - Top - Bottom));
        return new XSize(s.Width + Left + Right, s.Height + Top + Bottom);
    }

    public override void Draw(XGraphics g, XRect area) => base.Draw(g, new XRect(area.X + Left, area.Y + Top,
        Math.Max(0, area.Width - Left - Right), Math.Max(0, area.Height - Top - Bottom)));
}

/// <summary>Centres its child horizontally (AlignCenter) or vertically (AlignMiddle) at the child's measured size.</summary>
internal sealed class Align : Container
{
    public bool Horizontal;

    public override void Draw(XGraphics g, XRect area)
    {
        var s = base.Measure(area.Width, area.Height);
        var w = Horizontal ? Math.Min(s.Width, area.Width) : area.Width;
        var h = Horizontal ? area.Height : Math.Min(s.Height, area.Height);
        base.Draw(g, new XRect(area.X + (area.Width - w) / 2, area.Y + (area.Height - h) / 2, w, h));
    }
}

internal sealed class ColumnElement : Element
{
    public readonly List<Container> Items = new();

    public override XSize Measure(double width, double height)
    {
        double w = 0, h = 0;

        foreach (var item in Items)
        {
            var s = item.Measure(width, Math.Max(0, height - h));
            w = Math.Max(w, s.Width);
            h += s.Height;
        }

        return new XSize(w, h);
    }

    /// <summary>
    /// Draws everything in one pass with no page breaks, because the base DrawPage returns false. A
    /// QuestPDF Column continues onto later pages.
    /// </summary>
    public override void Draw(XGraphics g, XRect area)
    {
        var y = area.Y;

        foreach (var item in Items)
        {
            var h = item.Measure(area.Width, Math.Max(0, area.Bottom - y)).Height;
            item.Draw(g, new XRect(area.X, y, area.Width, h));
            y += h;
        }
    }
}

/// <summary>Cells fill rows left to right; rows that do not fit move to the next page.</summary>
internal sealed class TableElement : Element
{
    public readonly List<double> Columns = new();
    public readonly List<Container> Cells = new();
    private int _nextRow;

    private IEnumerable<Container[]> Rows => Cells.Chunk(Math.Max(1, Columns.Count));

    private double RowHeight(Container[] row, double height) =>
        row.Select((c, i) => c.Measure(Columns[i], height).Height).DefaultIfEmpty(0).Max();

    public override XSize Measure(double width, double height) =>
        new(Columns.Sum(), Rows.Sum(r => RowHeight(r, height)));

    public override void Draw(XGraphics g, XRect area)
    {
        _nextRow = 0;
        while (DrawPage(g, area)) { }
    }

    public override bool DrawPage(XGraphics g, XRect area)
    {
        var rows = Rows.ToList();
        var y = area.Y;
        var first = _nextRow;

        for (; _nextRow < rows.Count; _nextRow++)
        {
            var row = rows[_nextRow];
            var h = RowHeight(row, area.Height);

            if (y + h > area.Bottom && _nextRow > first)
                break;

            var x = area.X;

            for (var i = 0; i < row.Length; i++)
            {
                row[i].Draw(g, new XRect(x, y, Columns[i], h));
                x += Columns[i];
            }

            y += h;
        }

        return _nextRow < rows.Count;
    }
}

/// <summary>One line of text; with ClampLines it is cut to the width with an ellipsis.</summary>
internal sealed class TextElement : Element
{
    private static readonly XGraphics Measurer =
        XGraphics.CreateMeasureContext(new XSize(1000, 1000), XGraphicsUnit.Point, XPageDirection.Downwards);

    public string Value = "";
    public double Size = 12;
    public bool Bold, Clamp;

    private XFont Font => new("DejaVu Sans", Size, Bold ? XFontStyle.Bold : XFontStyle.Regular);

    private string Fit(XFont font, double width)
    {
        if (!Clamp || Measurer.MeasureString(Value, font).Width <= width)
            return Value;

        var s = Value;
        while (s.Length > 0 && Measurer.MeasureString(s + "…", font).Width > width)
            s = s[..^1];
        return s + "…";
    }

    public override XSize Measure(double width, double height)
    {
        var font = Font;
        return new XSize(Measurer.MeasureString(Fit(font, width), font).Width, font.GetHeight());
    }

    /// <summary>
    /// Draws a single line only and never wraps. QuestPDF text wraps across lines within the width,
    /// and its ClampLines can keep several lines.
    /// </summary>
    public override void Draw(XGraphics g, XRect area)
    {
        var font = Font;
        g.DrawString(Fit(font, area.Width), font, XBrushes.Black, area, XStringFormats.TopLeft);
    }
}

/// <summary>Fills the granted space with the SVG's rects (as ZXing writes them), scaled to fit and centred.</summary>
internal sealed class SvgElement : Element
{
    public Func<Size, string> Source = _ => "";

    public override XSize Measure(double width, double height) => new(width, height);

    private static double Attr(string tag, string name)
    {
        var m = Regex.Match(tag, $@"\s{name}=""([^""]*)""");
        return m.Success ? double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) : 0;
    }

    /// <summary>
    /// Draws only the SVG's rect elements, all in solid black, ignoring their fill and every other
    /// shape. QuestPDF's Svg renders the whole image.
    /// </summary>
    public override void Draw(XGraphics g, XRect area)
    {
        var svg = Source(new Size((float)area.Width, (float)area.Height));
        var box = Regex.Match(svg, @"viewBox=""([^""]*)""").Groups[1].Value
            .Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();

        if (box.Length != 4 || box[2] <= 0 || box[3] <= 0)
            return;

        var k = Math.Min(area.Width / box[2], area.Height / box[3]);
        var ox = area.X + (area.Width - box[2] * k) / 2 - box[0] * k;
        var oy = area.Y + (area.Height - box[3] * k) / 2 - box[1] * k;

        foreach (Match rect in Regex.Matches(svg, @"<rect\b[^>]*>"))
        {
            var t = rect.Value;
            g.DrawRectangle(XBrushes.Black, ox + Attr(t, "x") * k, oy + Attr(t, "y") * k, Attr(t, "width") * k, Attr(t, "height") * k);
        }
    }
}
