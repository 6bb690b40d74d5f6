// Stand-in for QuestPDF (not served by the package registry used here): the layout behind Api.cs.
// Elements measure themselves, split between pages where the document allows it, and draw with
// PDFsharp.
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace QuestPDF;

internal abstract class Element
{
    protected const float Slack = 0.01f;

    /// <summary>Natural size when at most <paramref name="width"/> is available.</summary>
    internal abstract (float W, float H) Measure(float width);

    internal abstract void Draw(XGraphics g, float x, float y, float w, float h);

    /// <summary>The part that fits in <paramref name="room"/> and the part left for the next page;
    /// a null head means nothing fits.</summary>
    internal virtual (Element? Head, Element? Tail) Split(float width, float room) => Whole(width, room);

    /// <summary>All of the element, or nothing when it does not fit.</summary>
    protected (Element? Head, Element? Tail) Whole(float width, float room)
        => Measure(width).H <= room + Slack ? (this, null) : (null, this);

    internal virtual IEnumerable<Element> Children => [];

    /// <summary>Constant parts take their width; relative parts share the rest by weight.</summary>
    protected static float[] Share(List<(float Constant, float Weight)> parts, float width)
    {
        float weights = parts.Sum(p => p.Weight), free = Math.Max(0, width - parts.Sum(p => p.Constant));
        return parts.Select(p => p.Weight > 0 ? free * p.Weight / weights : p.Constant).ToArray();
    }

    /// <summary>"#RRGGBB" as a colour.</summary>
    internal static XColor ParseColor(string hex)
    {
        // Only six-digit "#RRGGBB" values come out as meant here. QuestPDF also takes shorter and
        // alpha-carrying hex forms; with eight digits this keeps just the low 24 bits, so the
        // alpha is dropped.
        var v = Convert.ToUInt32(hex.TrimStart('#'), 16);
        return XColor.FromArgb((int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255);
    }

    internal virtual void Inherit(TextStyle style)
    {
        foreach (var child in Children) child.Inherit(style);
    }
}

/// <summary>The container that the fluent calls fill; transparent in the layout.</summary>
internal sealed class Slot : Element, IContainer
{
    internal Element? Child;
    internal Element? Owner;

    /// <summary>
    /// A second element put into the same slot silently replaces the first here, whereas QuestPDF
    /// throws when a single-child container is given another child.
    /// </summary>
    internal void Set(Element e) => Child = e;
    internal override (float W, float H) Measure(float width) => Child?.Measure(width) ?? (0, 0);
    internal override void Draw(XGraphics g, float x, float y, float w, float h) => Child?.Draw(g, x, y, w, h);
    internal override (Element? Head, Element? Tail) Split(float width, float room) => Child?.Split(width, room) ?? (this, null);
    internal override IEnumerable<Element> Children => Child is null ? [] : [Child];
}

/// <summary>An element around one inner container, optionally inset from its box.</summary>
internal abstract class Wrapper : Element
{
    internal Slot Inner;
    protected Wrapper() => Inner = new Slot { Owner = this };

    protected virtual (float L, float T, float R, float B) Inset => (0, 0, 0, 0);

    internal override IEnumerable<Element> Children => [Inner];

    internal override (float W, float H) Measure(float width)
    {
        var (l, t, r, b) = Inset;
        var (w, h) = Inner.Measure(Math.Max(0, width - l - r));
        return (w + l + r, h + t + b);
    }

    internal override void Draw(XGraphics g, float x, float y, float w, float h)
    {
        var (l, t, r, b) = Inset;
        Inner.Draw(g, x + l, y + t, Math.Max(0, w - l - r), Math.Max(0, h - t - b));
    }

    internal override (Element? Head, Element? Tail) Split(float width, float room)
    {
        var (l, t, r, b) = Inset;
        var (head, tail) = Inner.Split(Math.Max(0, width - l - r), room - t - b);
        return (head is null ? null : With(head), tail is null ? null : With(tail));
    }

    private Wrapper With(Element child)
    {
        var copy = (Wrapper)MemberwiseClone();
        copy.Inner = new Slot { Owner = copy, Child = child };
        return copy;
    }
}

internal sealed class PaddingElement(float l, float t, float r, float b) : Wrapper
{
    protected override (float L, float T, float R, float B) Inset => (l, t, r, b);
}

internal sealed class BackgroundElement(string color) : Wrapper
{
    internal override void Draw(XGraphics g, float x, float y, float w, float h)
    {
        g.DrawRectangle(new XSolidBrush(ParseColor(color)), x, y, w, h);
        base.Draw(g, x, y, w, h);
    }
}

/// <summary>Lines drawn inside the edges of the box, over the content.</summary>
internal sealed class BorderElement(float l, float t, float r, float b) : Wrapper
{
    internal string Color = "#000000";

    internal override void Draw(XGraphics g, float x, float y, float w, float h)
    {
        base.Draw(g, x, y, w, h);
        var brush = new XSolidBrush(ParseColor(Color));
        if (l > 0) g.DrawRectangle(brush, x, y, l, h);
        if (t > 0) g.DrawRectangle(brush, x, y, w, t);
        if (r > 0) g.DrawRectangle(brush, x + w - r, y, r, h);
        if (b > 0) g.DrawRectangle(brush, x, y + h - b, w, b);
    }
}

/// <summary>Gives the inner element its natural width or height and places it in the box by the
/// given fraction (0 start, 0.5 centre, 1 end).</summary>
internal sealed class AlignElement(float? horizontal = null, float? vertical = null) : Wrapper
{
    internal override void Draw(XGraphics g, float x, float y, float w, float h)
    {
        var (nw, nh) = Inner.Measure(w);
        if (horizontal is { } fx) { x += (w - nw) * fx; w = nw; }
        if (vertical is { } fy) { y += (h - nh) * fy; h = nh; }
        Inner.Draw(g, x, y, w, h);
    }
}

internal sealed class HeightElement(float height) : Wrapper
{
    internal override (float W, float H) Measure(float width) => (Inner.Measure(width).W, height);
    internal override void Draw(XGraphics g, float x, float y, float w, float h) => Inner.Draw(g, x, y, w, Math.Min(h, height));
    internal override (Element? Head, Element? Tail) Split(float width, float room) => Whole(width, room);
}

/// <summary>Never split: what does not fit moves to the next page whole.</summary>
internal sealed class ShowEntireElement : Wrapper
{
    internal override (Element? Head, Element? Tail) Split(float width, float room) => Whole(width, room);
}

/// <summary>Moves to the next page when less than the given height remains and it does not fit.</summary>
internal sealed class EnsureSpaceElement(float min) : Wrapper
{
    internal override (Element? Head, Element? Tail) Split(float width, float room)
        => Measure(width).H <= room + Slack ? (this, null) : room < min ? (null, this) : base.Split(width, room);
}

internal sealed class RowElement : Element
{
    private readonly List<(float Constant, float Weight, Slot Item)> _items = [];

    internal Slot Add(float constant, float weight)
    {
        var slot = new Slot();
        _items.Add((constant, weight, slot));
        return slot;
    }

    internal override IEnumerable<Element> Children => _items.Select(i => i.Item);

    private float[] Widths(float width) => Share(_items.Select(i => (i.Constant, i.Weight)).ToList(), width);

    internal override (float W, float H) Measure(float width)
    {
        var widths = Widths(width);
        float h = _items.Select((i, n) => i.Item.Measure(widths[n]).H).DefaultIfEmpty(0).Max();
        return (_items.Any(i => i.Weight > 0) ? width : widths.Sum(), h);
    }

    internal override void Draw(XGraphics g, float x, float y, float w, float h)
    {
        var widths = Widths(w);
        for (int n = 0; n < _items.Count; n++)
        {
            _items[n].Item.Draw(g, x, y, widths[n], h);
            x += widths[n];
        }
    }
}

internal sealed class ColumnElement : Element
{
    internal List<Element> Items = [];
    internal float Gap;

    internal Slot Add()
    {
        var slot = new Slot();
        Items.Add(slot);
        return slot;
    }

    internal override IEnumerable<Element> Children => Items;

    internal override (float W, float H) Measure(float width)
    {
        var sizes = Items.Select(i => i.Measure(width)).ToList();
        return (sizes.Select(s => s.W).DefaultIfEmpty(0).Max(), sizes.Sum(s => s.H) + Gap * Math.Max(0, Items.Count - 1));
    }

    internal override void Draw(XGraphics g, float x, float y, float w, float h)
    {
        foreach (var item in Items)
        {
            var ih = item.Measure(w).H;
            item.Draw(g, x, y, w, ih);
            y += ih + Gap;
        }
    }

    /// <summary>Breaks between items, or inside the first item that does not fit.</summary>
    internal override (Element? Head, Element? Tail) Split(float width, float room)
    {
        float used = 0;
        for (int n = 0; n < Items.Count; n++)
        {
            float gap = n > 0 ? Gap : 0, ih = Items[n].Measure(width).H;
            if (used + gap + ih <= room + Slack) { used += gap + ih; continue; }
            var (head, tail) = Items[n].Split(width, room - used - gap);
            var headItems = Items.Take(n).Concat(head is null ? [] : [head]).ToList();
            var tailItems = (tail is null ? [] : new[] { tail }).Concat(Items.Skip(n + 1)).ToList();
            if (headItems.Count == 0) return (null, this);
            return (With(headItems), tailItems.Count == 0 ? null : With(tailItems));
        }
        return (this, null);
    }

    private ColumnElement With(List<Element> items) => new() { Items = items, Gap = Gap };
}

internal sealed class TableElement : Element
{
    internal readonly List<(float Constant, float Weight)> Columns = [];
    private List<Slot> _cells = [];

    internal Slot Add()
    {
        var slot = new Slot();
        _cells.Add(slot);
        return slot;
    }

    internal override IEnumerable<Element> Children => _cells;

    private float[] Widths(float width) => Share(Columns, width);

    /// <summary>The cells fill the columns row by row; each row is as high as its highest cell.</summary>
    private List<(List<Slot> Cells, float H)> Rows(float width)
    {
        var widths = Widths(width);
        return _cells.Chunk(Math.Max(1, Columns.Count))
            .Select(r => (r.ToList(), r.Select((c, n) => c.Measure(widths[n]).H).Max())).ToList();
    }

    internal override (float W, float H) Measure(float width) => (width, Rows(width).Sum(r => r.H));

    internal override void Draw(XGraphics g, float x, float y, float w, float h)
    {
        var widths = Widths(w);
        foreach (var (cells, rh) in Rows(w))
        {
            float cx = x;
            for (int n = 0; n < cells.Count; n++) { cells[n].Draw(g, cx, y, widths[n], rh); cx += widths[n]; }
            y += rh;
        }
    }

    /// <summary>Breaks between rows.</summary>
    internal override (Element? Head, Element? Tail) Split(float width, float room)
    {
        var rows = Rows(width);
        int fit = 0;
        for (float used = 0; fit < rows.Count && used + rows[fit].H <= room + Slack; fit++) used += rows[fit].H;
        if (fit == rows.Count) return (this, null);
        if (fit == 0) return (null, this);
        return (With(rows.Take(fit)), With(rows.Skip(fit)));
    }

    private TableElement With(IEnumerable<(List<Slot> Cells, float H)> rows)
    {
        var t = new TableElement { _cells = rows.SelectMany(r => r.Cells).ToList() };
        t.Columns.AddRange(Columns);
        return t;
    }
}

/// <summary>A PNG scaled into its box with its proportions kept.</summary>
internal sealed class ImageElement(byte[] png) : Element
{
    private readonly XImage _image = XImage.FromStream(new MemoryStream(png));

    internal override (float W, float H) Measure(float width)
        => (width, (float)(width * _image.PixelHeight / _image.PixelWidth));

    internal override void Draw(XGraphics g, float x, float y, float w, float h)
    {
        double scale = Math.Min(w / (double)_image.PixelWidth, h / (double)_image.PixelHeight);
        double dw = _image.PixelWidth * scale, dh = _image.PixelHeight * scale;
        g.DrawImage(_image, x + (w - dw) / 2, y + (h - dh) / 2, dw, dh);
    }
}

internal enum SpanKind { Plain, PageNumber, TotalPages }

internal sealed class TextSpan(string text, SpanKind kind)
{
    internal TextStyle Style = new();
    internal string Resolve() => kind switch
    {
        SpanKind.PageNumber => Renderer.PageNumber.ToString(),
        SpanKind.TotalPages => Renderer.TotalPages.ToString(),
        _ => text,
    };
}

/// <summary>Spans wrapped at word boundaries inside the box, each in its own style.</summary>
internal sealed class TextElement : Element
{
    private static readonly XGraphics Measurer =
        XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);
    private readonly List<TextSpan> _spans = [];
    internal TextStyle Style = new();
    private TextStyle _base = new() { Size = 12, Color = "#000000", Bold = false };

    internal TextSpanDescriptor Add(string text, SpanKind kind)
    {
        var span = new TextSpan(text, kind);
        _spans.Add(span);
        return new TextSpanDescriptor(span);
    }

    internal override void Inherit(TextStyle style) => _base = Style.Over(style).Over(_base);

    private sealed record Piece(string Text, XFont Font, string Color, double X, double W);
    private sealed record Line(List<Piece> Pieces, double Height, double Ascent);

    /// <summary>
    /// Every span is set in Segoe UI (resolved to Segoe UI or DejaVu Sans), at 12 points by
    /// default. QuestPDF's default family is Lato, so line widths, wrapping and page breaks can
    /// differ from the real library.
    /// </summary>
    private XFont Font(TextStyle s) =>
        new("Segoe UI", s.Size ?? 12, s.Bold == true ? XFontStyleEx.Bold : XFontStyleEx.Regular);

    private List<Line> Layout(float width)
    {
        var lines = new List<Line>();
        var pieces = new List<Piece>();
        double x = 0;
        var baseFont = Font(_base);
        void Break()
        {
            var fonts = pieces.Select(p => p.Font).DefaultIfEmpty(baseFont).ToList();
            lines.Add(new Line(pieces, fonts.Max(f => f.GetHeight()),
                fonts.Max(f => f.Size * f.Metrics.Ascent / f.Metrics.UnitsPerEm)));
            pieces = [];
            x = 0;
        }

        foreach (var span in _spans)
        {
            var style = span.Style.Over(_base);
            var font = Font(style);
            var words = span.Resolve().Split(' ');
            for (int n = 0; n < words.Length; n++)
            {
                var word = words[n] + (n < words.Length - 1 ? " " : "");
                if (word.Length == 0) continue;
                if (x > 0 && x + Measurer.MeasureString(word.TrimEnd(), font).Width > width + Slack) Break();
                // A word longer than the whole line is cut where the line ends.
                while (word.Length > 1 && Measurer.MeasureString(word.TrimEnd(), font).Width > width + Slack)
                {
                    int cut = word.Length - 1;
                    while (cut > 1 && Measurer.MeasureString(word[..cut], font).Width > width) cut--;
                    pieces.Add(new Piece(word[..cut], font, style.Color!, 0, Measurer.MeasureString(word[..cut], font).Width));
                    Break();
                    word = word[cut..];
                }
                double w = Measurer.MeasureString(word, font).Width;
                pieces.Add(new Piece(word, font, style.Color!, x, w));
                x += w;
            }
        }
        Break();
        return lines;
    }

    internal override (float W, float H) Measure(float width)
    {
        var lines = Layout(width);
        double w = lines.Select(l => l.Pieces.Select(p => p.X + Measurer.MeasureString(p.Text.TrimEnd(), p.Font).Width)
            .DefaultIfEmpty(0).Max()).Max();
        return ((float)Math.Min(width, w), (float)lines.Sum(l => l.Height));
    }

    internal override void Draw(XGraphics g, float x, float y, float w, float h)
    {
        double top = y;
        foreach (var line in Layout(w))
        {
            foreach (var p in line.Pieces)
                g.DrawString(p.Text, p.Font, new XSolidBrush(ParseColor(p.Color)), x + p.X, top + line.Ascent, XStringFormats.BaseLineLeft);
            top += line.Height;
        }
    }
}

/// <summary>Pages the content between header and footer, then draws every page.</summary>
internal static class Renderer
{
    internal static int PageNumber, TotalPages;

    static Renderer()
    {
        GlobalFontSettings.FontResolver ??= new SystemFontResolver();
    }

    internal static void Render(List<PageDescriptor> descriptors, string path)
    {
        var pages = new List<(PageDescriptor D, Element Body)>();
        foreach (var d in descriptors)
        {
            foreach (var slot in new[] { d.HeaderSlot, d.ContentSlot, d.FooterSlot }) slot.Inherit(d.Style);
            var (width, room) = Box(d);
            Element? rest = d.ContentSlot;
            while (rest is not null)
            {
                var (head, tail) = rest.Split(width, room);
                // Content that does not fit even on an empty page is drawn as it is rather than
                // moved on for ever.
                if (head is null) (head, tail) = (rest, null);
                // QuestPDF instead throws a DocumentLayoutException when an element cannot fit
                // even on an empty page. Here the oversized part is put on its own page, and its
                // drawing height is capped at the room.
                pages.Add((d, head));
                rest = tail;
            }
        }

        TotalPages = pages.Count;
        PageNumber = 0;
        using var pdf = new PdfDocument();
        foreach (var (d, body) in pages)
        {
            PageNumber++;
            var page = pdf.AddPage();
            page.Width = XUnit.FromPoint(d.PageSize.Width);
            page.Height = XUnit.FromPoint(d.PageSize.Height);
            using var g = XGraphics.FromPdfPage(page);
            g.DrawRectangle(new XSolidBrush(Element.ParseColor(d.Color)), 0, 0, d.PageSize.Width, d.PageSize.Height);
            var (width, room) = Box(d);
            float m = d.MarginSize, hh = d.HeaderSlot.Measure(width).H, fh = d.FooterSlot.Measure(width).H;
            d.HeaderSlot.Draw(g, m, m, width, hh);
            body.Draw(g, m, m + hh, width, Math.Min(room, body.Measure(width).H));
            d.FooterSlot.Draw(g, m, d.PageSize.Height - m - fh, width, fh);
        }
        pdf.Save(path);
    }

    /// <summary>The content's width and the height left between header and footer.</summary>
    private static (float Width, float Room) Box(PageDescriptor d)
    {
        float width = d.PageSize.Width - 2 * d.MarginSize;
        return (width, d.PageSize.Height - 2 * d.MarginSize - d.HeaderSlot.Measure(width).H - d.FooterSlot.Measure(width).H);
    }
}

/// <summary>Every family resolves to one regular and one bold TrueType face from the system's
/// fonts: Segoe UI under Windows, DejaVu Sans (Debian's fonts-dejavu-core) elsewhere.</summary>
internal sealed class SystemFontResolver : IFontResolver
{
    public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) => new(bold ? "bold" : "regular");

    public byte[] GetFont(string faceName)
    {
        bool bold = faceName == "bold";
        var file = OperatingSystem.IsWindows()
            ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), bold ? "segoeuib.ttf" : "segoeui.ttf")
            : Path.Combine("/usr/share/fonts/truetype/dejavu", bold ? "DejaVuSans-Bold.ttf" : "DejaVuSans.ttf");
        return File.ReadAllBytes(file);
    }
}
