// Stand-in for the QuestPDF library, drawing with PdfSharpCore: the fluent API the label generator calls.
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using QuestPDF.Elements;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

public sealed class Document
{
    private readonly List<PageDescriptor> _pages = new();

    public static Document Create(Action<Document> handler)
    {
        var document = new Document();
        handler(document);
        return document;
    }

    public void Page(Action<PageDescriptor> handler)
    {
        var page = new PageDescriptor();
        handler(page);
        _pages.Add(page);
    }

    public byte[] GeneratePdf()
    {
        using var pdf = new PdfDocument();

        foreach (var p in _pages)
        {
            bool more;

            do
            {
                var page = pdf.AddPage();
                page.Width = XUnit.FromPoint(p.PageSize.Width);
                page.Height = XUnit.FromPoint(p.PageSize.Height);

                using var g = XGraphics.FromPdfPage(page);
                var area = new XRect(p.MarginPt, p.MarginPt, p.PageSize.Width - 2 * p.MarginPt, p.PageSize.Height - 2 * p.MarginPt);
                more = p.Root.Child?.DrawPage(g, area) ?? false;
            }
            while (more);
        }

        using var ms = new MemoryStream();
        pdf.Save(ms);
        return ms.ToArray();
    }
}

public sealed class PageDescriptor
{
    internal PageSize PageSize = PageSizes.Letter;
    internal double MarginPt;
    internal readonly Container Root = new();

    public void Size(PageSize size) => PageSize = size;

    public void Margin(float value, Unit unit = Unit.Point) => MarginPt = value.ToPoints(unit);

    public IContainer Content() => Root;
}

public sealed class ColumnDescriptor
{
    internal readonly ColumnElement Column = new();

    public IContainer Item()
    {
        var item = new Container();
        Column.Items.Add(item);
        return item;
    }
}

public sealed class TableDescriptor
{
    internal readonly TableElement Table = new();

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(new TableColumnsDefinitionDescriptor(Table));

    public IContainer Cell()
    {
        var cell = new Container();
        Table.Cells.Add(cell);
        return cell;
    }
}

public sealed class TableColumnsDefinitionDescriptor
{
    private readonly TableElement _table;

    internal TableColumnsDefinitionDescriptor(TableElement table) => _table = table;

    public void ConstantColumn(float width, Unit unit = Unit.Point) => _table.Columns.Add(width.ToPoints(unit));
}

public sealed class TextBlockDescriptor
{
    private readonly TextElement _text;

    internal TextBlockDescriptor(TextElement text) => _text = text;

    /// <summary>
    /// SemiBold sets the same flag as Bold here, so the text draws fully bold. QuestPDF instead
    /// uses a semi-bold weight, lighter than Bold.
    /// </summary>
    public TextBlockDescriptor SemiBold() { _text.Bold = true; return this; }

    public TextBlockDescriptor Bold() { _text.Bold = true; return this; }

    public TextBlockDescriptor FontSize(float value) { _text.Size = value; return this; }

    /// <summary>
    /// This stub ignores maxLines and only sets a clamp flag. QuestPDF cuts the text off after that
    /// many lines.
    /// </summary>
    public TextBlockDescriptor ClampLines(int maxLines) { _text.Clamp = true; return this; }
}

public static class ContainerExtensions
{
    private static T Put<T>(IContainer container, T element) where T : Element
    {
        ((Container)container).Child = element;
        return element;
    }

    public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);

    public static IContainer Element(this IContainer container, Func<IContainer, IContainer> handler) => handler(container);

    public static IContainer Width(this IContainer container, float value, Unit unit = Unit.Point) =>
        Put(container, new Constrained { Width = value.ToPoints(unit) });

    public static IContainer Height(this IContainer container, float value, Unit unit = Unit.Point) =>
        Put(container, new Constrained { Height = value.ToPoints(unit) });

    public static IContainer Padding(this IContainer container, float value, Unit unit = Unit.Point)
    {
        var pt = value.ToPoints(unit);
        return Put(container, new Padding { Left = pt, Top = pt, Right = pt, Bottom = pt });
    }

    public static IContainer PaddingRight(this IContainer container, float value, Unit unit = Unit.Point) =>
        Put(container, new Padding { Right = value.ToPoints(unit) });

    public static IContainer PaddingBottom(this IContainer container, float value, Unit unit = Unit.Point) =>
        Put(container, new Padding { Bottom = value.ToPoints(unit) });

    public static IContainer AlignCenter(this IContainer container) => Put(container, new Align { Horizontal = true });

    public static IContainer AlignMiddle(this IContainer container) => Put(container, new Align());

    public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
    {
        var descriptor = new ColumnDescriptor();
        handler(descriptor);
        Put(container, descriptor.Column);
    }

    public static void Table(this IContainer container, Action<TableDescriptor> handler)
    {
        var descriptor = new TableDescriptor();
        handler(descriptor);
        Put(container, descriptor.Table);
    }

    public static TextBlockDescriptor Text(this IContainer container, string text) =>
        new(Put(container, new TextElement { Value = text }));

    public static void Svg(this IContainer container, Func<Size, string> svg) => Put(container, new SvgElement { Source = svg });
}
