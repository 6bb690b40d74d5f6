// Stand-in for QuestPDF (not served by the package registry used here): only the types and members
// that PcInfo's PdfExporter calls. The layout itself lives in Layout.cs and draws with PDFsharp.
using QuestPDF.Infrastructure;

namespace QuestPDF
{
    public static class Settings
    {
        /// <summary>GeneratePdf refuses to run while this is unset.</summary>
        public static LicenseType? License { get; set; }
    }
}

namespace QuestPDF.Infrastructure
{
    public enum LicenseType { Community, Professional, Enterprise }

    /// <summary>A place in the layout that takes exactly one element.</summary>
    public interface IContainer { }

    /// <summary>Immutable text style; unset values are inherited from the enclosing default.</summary>
    public sealed class TextStyle
    {
        internal float? Size { get; init; }
        internal string? Color { get; init; }
        internal bool? Bold { get; init; }

        public TextStyle FontSize(float size) => new() { Size = size, Color = Color, Bold = Bold };
        public TextStyle FontColor(string color) => new() { Size = Size, Color = color, Bold = Bold };
        internal TextStyle Weight(bool bold) => new() { Size = Size, Color = Color, Bold = bold };

        internal TextStyle Over(TextStyle parent) =>
            new() { Size = Size ?? parent.Size, Color = Color ?? parent.Color, Bold = Bold ?? parent.Bold };
    }
}

namespace QuestPDF.Helpers
{
    public sealed class PageSize
    {
        internal PageSize(float width, float height) { Width = width; Height = height; }
        internal float Width { get; }
        internal float Height { get; }
    }

    public static class PageSizes
    {
        public static PageSize A4 { get; } = new(595.28f, 841.89f);
    }

    public static class Colors
    {
        public const string White = "#FFFFFF";
    }
}

namespace QuestPDF.Fluent
{
    using QuestPDF.Helpers;

    public sealed class Document
    {
        private readonly List<PageDescriptor> _pages = [];
        private Document() { }

        public static Document Create(Action<Document> handler)
        {
            var doc = new Document();
            handler(doc);
            return doc;
        }

        public void Page(Action<PageDescriptor> handler)
        {
            var page = new PageDescriptor();
            handler(page);
            _pages.Add(page);
        }

        public void GeneratePdf(string path)
        {
            if (Settings.License is null)
                throw new InvalidOperationException("QuestPDF: set QuestPDF.Settings.License before generating a document.");
            Renderer.Render(_pages, path);
        }
    }

    public sealed class PageDescriptor
    {
        internal PageSize PageSize = PageSizes.A4;
        internal float MarginSize;
        internal string Color = Colors.White;
        internal TextStyle Style = new();
        internal readonly Slot HeaderSlot = new(), ContentSlot = new(), FooterSlot = new();

        public void Size(PageSize size) => PageSize = size;
        public void Margin(float value) => MarginSize = value;
        public void PageColor(string color) => Color = color;
        public void DefaultTextStyle(Func<TextStyle, TextStyle> style) => Style = style(Style);
        public IContainer Header() => HeaderSlot;
        public IContainer Content() => ContentSlot;
        public IContainer Footer() => FooterSlot;
    }

    public sealed class RowDescriptor
    {
        internal readonly RowElement Row = new();

        public IContainer RelativeItem(float size = 1) => Row.Add(0, size);
        public IContainer ConstantItem(float size) => Row.Add(size, 0);
    }

    public sealed class ColumnDescriptor
    {
        internal readonly ColumnElement Column = new();

        public IContainer Item() => Column.Add();
        public void Spacing(float value) => Column.Gap = value;
    }

    public sealed class TableDescriptor
    {
        internal readonly TableElement Table = new();

        public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(new(Table));
        public IContainer Cell() => Table.Add();
    }

    public sealed class TableColumnsDefinitionDescriptor
    {
        private readonly TableElement _table;
        internal TableColumnsDefinitionDescriptor(TableElement table) => _table = table;

        public void ConstantColumn(float width) => _table.Columns.Add((width, 0));
        public void RelativeColumn(float size = 1) => _table.Columns.Add((0, size));
    }

    public sealed class TextDescriptor
    {
        internal readonly TextElement Text = new();

        public void DefaultTextStyle(Func<TextStyle, TextStyle> style) => Text.Style = style(Text.Style);
        public TextSpanDescriptor Span(string text) => Text.Add(text, SpanKind.Plain);
        public void CurrentPageNumber() => Text.Add("", SpanKind.PageNumber);
        public void TotalPages() => Text.Add("", SpanKind.TotalPages);
    }

    public sealed class TextSpanDescriptor
    {
        internal readonly TextSpan Span;
        internal TextSpanDescriptor(TextSpan span) => Span = span;

        public TextSpanDescriptor FontSize(float size) { Span.Style = Span.Style.FontSize(size); return this; }
        public TextSpanDescriptor FontColor(string color) { Span.Style = Span.Style.FontColor(color); return this; }
        public TextSpanDescriptor Bold() { Span.Style = Span.Style.Weight(true); return this; }
        /// <summary>
        /// QuestPDF's SemiBold gives weight 600, between regular and bold; this stub has only
        /// regular and bold faces, so semi-bold text comes out fully bold.
        /// </summary>
        public TextSpanDescriptor SemiBold() => Bold();
    }

    /// <summary>The fluent calls on a container: each puts one element in it and hands on the
    /// container inside that element.</summary>
    public static class ContainerExtensions
    {
        private static IContainer Put(IContainer c, Wrapper w) { ((Slot)c).Set(w); return w.Inner; }

        public static void Element(this IContainer c, Action<IContainer> handler) => handler(c);

        public static IContainer Padding(this IContainer c, float v) => Put(c, new PaddingElement(v, v, v, v));
        public static IContainer PaddingTop(this IContainer c, float v) => Put(c, new PaddingElement(0, v, 0, 0));
        public static IContainer PaddingBottom(this IContainer c, float v) => Put(c, new PaddingElement(0, 0, 0, v));
        public static IContainer PaddingLeft(this IContainer c, float v) => Put(c, new PaddingElement(v, 0, 0, 0));
        public static IContainer PaddingVertical(this IContainer c, float v) => Put(c, new PaddingElement(0, v, 0, v));

        public static IContainer Background(this IContainer c, string color) => Put(c, new BackgroundElement(color));
        public static IContainer Border(this IContainer c, float v) => Put(c, new BorderElement(v, v, v, v));
        public static IContainer BorderBottom(this IContainer c, float v) => Put(c, new BorderElement(0, 0, 0, v));

        /// <summary>Colours the border that this container sits in.</summary>
        public static IContainer BorderColor(this IContainer c, string color)
        {
            if (((Slot)c).Owner is BorderElement border) border.Color = color;
            return c;
        }

        public static IContainer AlignRight(this IContainer c) => Put(c, new AlignElement(horizontal: 1));
        public static IContainer AlignCenter(this IContainer c) => Put(c, new AlignElement(horizontal: 0.5f));
        public static IContainer AlignMiddle(this IContainer c) => Put(c, new AlignElement(vertical: 0.5f));
        public static IContainer AlignTop(this IContainer c) => Put(c, new AlignElement(vertical: 0));

        public static IContainer Height(this IContainer c, float v) => Put(c, new HeightElement(v));
        public static IContainer ShowEntire(this IContainer c) => Put(c, new ShowEntireElement());
        public static IContainer EnsureSpace(this IContainer c, float v) => Put(c, new EnsureSpaceElement(v));

        public static void Row(this IContainer c, Action<RowDescriptor> handler)
        {
            var d = new RowDescriptor();
            handler(d);
            ((Slot)c).Set(d.Row);
        }

        public static void Column(this IContainer c, Action<ColumnDescriptor> handler)
        {
            var d = new ColumnDescriptor();
            handler(d);
            ((Slot)c).Set(d.Column);
        }

        public static void Table(this IContainer c, Action<TableDescriptor> handler)
        {
            var d = new TableDescriptor();
            handler(d);
            ((Slot)c).Set(d.Table);
        }

        public static void Image(this IContainer c, byte[] png) => ((Slot)c).Set(new ImageElement(png));

        public static TextSpanDescriptor Text(this IContainer c, string text)
        {
            var d = new TextDescriptor();
            ((Slot)c).Set(d.Text);
            return d.Span(text);
        }

        public static void Text(this IContainer c, Action<TextDescriptor> handler)
        {
            var d = new TextDescriptor();
            handler(d);
            ((Slot)c).Set(d.Text);
        }
    }
}
