/*
 * Builds a Word .docx report from a PcReport with the Open XML SDK. Save creates the package,
 * registers the styles, then adds these in order: title and score lines, a summary table, a
 * findings table and one heading-and-table block per section group. It ends with the A4 page setup
 * and saves. The small helpers build runs, paragraphs, cells and tables. Widths are in DXA
 * (twentieths of a point), and each table's column widths add up to ContentWidth. Style ids passed
 * to Para must match the ones AddStyles defines: Title, Heading1 and Heading2.
 */
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using PcInfo.Infrastructure;
using PcInfo.Models;
using Format = PcInfo.Infrastructure.Format;

namespace PcInfo.Export;

/// <summary>Skapar en Word-rapport (.docx) utan externa beroenden – endast Open XML SDK.</summary>
public static class WordExporter
{
    /// <summary>
    /// Colors are six-digit hex with no '#', which is the form Open XML color and fill attributes
    /// take; that is why every Format hex value below is passed through TrimStart('#').
    /// </summary>
    private const string Ink = "111827", Muted = "6B7280", Accent = "3B82F6", LineColor = "E5E7EB", SoftBg = "F3F6FB";
    // A4 med 20 mm marginaler: 11906 × 16838 DXA, 9638 tillgänglig bredd.
    private const int PageWidth = 11906, PageHeight = 16838, Margin = 1134, ContentWidth = 9638;

    public static void Save(PcReport report, string path)
    {
        using var doc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document);
        var main = doc.AddMainDocumentPart();
        AddStyles(main);

        var body = new Body();
        main.Document = new Document(body);

        doc.PackageProperties.Title = $"Systemrapport – {report.ComputerName}";
        doc.PackageProperties.Creator = $"PcInfo {AppInfo.DisplayVersion}";
        // Created comes from the report, so the document metadata carries the report's time rather
        // than the moment the file was written.
        doc.PackageProperties.Created = report.Created;

        body.Append(Para("Systemrapport", "Title"));
        body.Append(Para(
            [RunText($"{report.ComputerName}  ·  skapad {Format.DateAndTime(report.Created)}  ·  PcInfo {AppInfo.DisplayVersion}",
                false, Muted)]));

        // Font sizes are in half-points, so 24 is 12 pt and 32 is 16 pt; the score run takes its
        // color from Format.ScoreHex.
        body.Append(Para(
            [
                RunText("Hälsopoäng: ", false, Muted, 24),
                RunText($"{report.Score}/100", true, Format.ScoreHex(report.Score).TrimStart('#'), 32),
                RunText($"   {report.Grade}", false, Muted, 24)
            ], spacingAfter: 60));
        // All four counts sit in one paragraph, each run colored by its own severity, with the
        // separators kept inside the run text.
        body.Append(Para(
            [
                RunText($"{report.Count(Severity.Critical)} allvarliga  ·  ", true, Format.SeverityHex(Severity.Critical).TrimStart('#')),
                RunText($"{report.Count(Severity.Warning)} varningar  ·  ", true, Format.SeverityHex(Severity.Warning).TrimStart('#')),
                RunText($"{report.Count(Severity.Info)} tips  ·  ", true, Format.SeverityHex(Severity.Info).TrimStart('#')),
                RunText($"{report.Count(Severity.Good)} styrkor", true, Format.SeverityHex(Severity.Good).TrimStart('#'))
            ]));

        // --- Sammanfattning ---
        body.Append(Para("Sammanfattning", "Heading1"));
        // Label column 1700 DXA and value column 9638 − 1700 = 7938 DXA; shaded: true removes all
        // borders, so rows are set apart only by the SoftBg fill on each cell.
        var sumTable = NewTable(new[] { 1700, ContentWidth - 1700 }, shaded: true);
        foreach (var item in report.Summary)
        {
            var value = new List<OpenXmlElement> { RunText(item.Value, true, Ink) };
            // Sub is read through .Length, so it must be non-null; an empty string simply leaves
            // out the muted second run.
            if (item.Sub.Length > 0) value.Add(RunText("   " + item.Sub, color: Muted));
            sumTable.Append(new TableRow(
                Cell(Para([RunText(item.Label, color: Muted)]), 1700, SoftBg),
                Cell(Para(value), ContentWidth - 1700, SoftBg)));
        }
        body.Append(sumTable);

        // --- Analys ---
        body.Append(Para("Analys och förbättringstips", "Heading1"));
        // The 1300 DXA first column is a severity badge: white centered text on a cell filled with
        // that severity's color.
        var findTable = NewTable(new[] { 1300, ContentWidth - 1300 }, shaded: false);
        foreach (var f in report.Findings)
        {
            string hex = Format.SeverityHex(f.Severity).TrimStart('#');
            var cellParas = new List<Paragraph>
            {
                Para([RunText(f.Title, true, Ink), RunText("   " + f.Category, color: Muted, size: 17)])
            };
            // Detail and Tip each add a paragraph only when non-empty, so a finding cell can be a
            // single title paragraph.
            if (f.Detail.Length > 0) cellParas.Add(Para([RunText(f.Detail)]));
            if (f.Tip.Length > 0) cellParas.Add(Para([RunText("Tips: ", true, Accent), RunText(f.Tip)]));
            findTable.Append(new TableRow(
                Cell(Para([RunText(Format.SeverityText(f.Severity), true, "FFFFFF", 17)], align: JustificationValues.Center),
                     1300, hex),
                Cell(cellParas, ContentWidth - 1300)));
        }
        body.Append(findTable);

        // --- Rådata per kategori ---
        foreach (var section in report.Sections)
        {
            body.Append(Para(section.Title, "Heading1"));
            foreach (var group in section.Groups)
            {
                var head = new List<OpenXmlElement> { RunText(group.Title) };
                if (group.Subtitle.Length > 0) head.Add(RunText("   " + group.Subtitle, color: Muted, size: 18));
                body.Append(Para(head, "Heading2"));

                // The usage line appears only when Usage is set and UsageText has text.
                if (group.Usage is not null && group.UsageText.Length > 0)
                    body.Append(Para([RunText(group.UsageText, color: Muted)]));

                // A group without rows still gets its heading and usage line, but no empty table
                // is emitted.
                if (group.Rows.Count == 0) continue;
                var t = NewTable(new[] { 3000, ContentWidth - 3000 }, shaded: false);
                foreach (var row in group.Rows)
                {
                    // Rows with no mark or an Info mark are plain ink text; any other mark turns
                    // the value bold in that severity's color.
                    var value = row.Mark is null or Severity.Info
                        ? RunText(row.Value, false, Ink)
                        : RunText(row.Value, true, Format.SeverityHex(row.Mark.Value).TrimStart('#'));
                    t.Append(new TableRow(
                        Cell(Para([RunText(row.Label, false, Muted)]), 3000),
                        Cell(Para([value]), ContentWidth - 3000)));
                }
                body.Append(t);
            }
        }

        // The body's final section properties set the page: A4 with 1134 DXA (20 mm) margins and
        // header/footer distances of 600 DXA. Left and Right are cast because those properties are
        // unsigned, while Top and Bottom are signed.
        body.Append(new SectionProperties(
            new PageSize { Width = PageWidth, Height = PageHeight },
            new PageMargin
            {
                Top = Margin, Bottom = Margin, Left = (uint)Margin, Right = (uint)Margin,
                Header = 600, Footer = 600, Gutter = 0,
            }));

        main.Document.Save();
    }

    // -- Hjälpmetoder -------------------------------------------------------

    private static Run RunText(string text, bool bold = false, string? color = null, int? size = null)
    {
        // Bold, color and size are appended in this order, which is the order the run-properties
        // schema expects for these elements.
        var props = new RunProperties();
        if (bold) props.Append(new Bold());
        if (color != null) props.Append(new DocumentFormat.OpenXml.Wordprocessing.Color { Val = color });
        if (size != null) props.Append(new FontSize { Val = size.Value.ToString() });
        // Preserve keeps leading spaces such as the "   " prefix on subtitles, which Word would
        // otherwise collapse.
        return new Run(props, new Text(text) { Space = SpaceProcessingModeValues.Preserve });
    }

    /// <summary>
    /// Plain-text variant for styled headings: there is no spacing override, so the style's own
    /// before/after spacing applies.
    /// </summary>
    private static Paragraph Para(string text, string style) => new(
        new ParagraphProperties(new ParagraphStyleId { Val = style }),
        new Run(new Text(text)));

    /// <summary>
    /// Because a style is given, the forwarded spacingAfter of 0 is never used; the style's spacing
    /// wins.
    /// </summary>
    private static Paragraph Para(IEnumerable<OpenXmlElement> runs, string style)
        => Para(runs, null, 0, style);

    private static Paragraph Para(IEnumerable<OpenXmlElement> runs, JustificationValues? align = null,
                                  int spacingAfter = 0, string? style = null)
    {
        var props = new ParagraphProperties();
        if (style != null) props.Append(new ParagraphStyleId { Val = style });
        // A named style keeps its own spacing. Otherwise Before is forced to 0, and After defaults
        // to 0, so runs of paragraphs and table cells sit tight. Only spacingAfter opens a gap.
        if (style == null) props.Append(new SpacingBetweenLines { Before = "0", After = spacingAfter.ToString() });
        // Justification comes after spacing to match the paragraph-properties element order.
        if (align != null) props.Append(new Justification { Val = align.Value });
        var p = new Paragraph(props);
        foreach (var run in runs) p.Append(run);
        return p;
    }

    /// <summary>
    /// Builds an empty fixed-layout table that is exactly ContentWidth wide; callers append the
    /// rows after the grid. Unshaded tables get 0.5 pt lines (Size 4 is in eighths of a point)
    /// between rows and below the last row. Cell padding is 50 DXA top and bottom and 100 DXA left
    /// and right.
    /// </summary>
    private static Table NewTable(int[] widths, bool shaded)
    {
        var border = shaded ? BorderValues.None : BorderValues.Single;
        var table = new Table(new TableProperties(
            new TableWidth { Width = ContentWidth.ToString(), Type = TableWidthUnitValues.Dxa },
            new TableBorders(
                new TopBorder { Val = BorderValues.None },
                new LeftBorder { Val = BorderValues.None },
                new BottomBorder { Val = border, Size = 4, Color = LineColor },
                new RightBorder { Val = BorderValues.None },
                new InsideHorizontalBorder { Val = border, Size = 4, Color = LineColor },
                new InsideVerticalBorder { Val = BorderValues.None }),
            new TableLayout { Type = TableLayoutValues.Fixed },
            new TableCellMarginDefault(
                new TopMargin { Width = "50", Type = TableWidthUnitValues.Dxa },
                new TableCellLeftMargin { Width = 100, Type = TableWidthValues.Dxa },
                new BottomMargin { Width = "50", Type = TableWidthUnitValues.Dxa },
                new TableCellRightMargin { Width = 100, Type = TableWidthValues.Dxa })));
        var grid = new TableGrid();
        // One grid column per width, so widths must match the number of cells each row gets and
        // should add up to ContentWidth.
        foreach (var w in widths) grid.Append(new GridColumn { Width = w.ToString() });
        table.Append(grid);
        return table;
    }

    private static TableCell Cell(Paragraph p, int width, string? fill = null)
        => Cell(new[] { p }, width, fill);

    /// <summary>
    /// Every caller passes at least one paragraph, which a Word table cell needs to be valid.
    /// </summary>
    private static TableCell Cell(IEnumerable<Paragraph> paragraphs, int width, string? fill = null)
    {
        var props = new TableCellProperties(new TableCellWidth
        {
            Width = width.ToString(),
            Type = TableWidthUnitValues.Dxa
        });
        // A Clear pattern with a Fill color paints a solid background; Color auto only affects the
        // unused pattern.
        if (fill != null)
            props.Append(new Shading { Val = ShadingPatternValues.Clear, Color = "auto", Fill = fill });
        props.Append(new TableCellVerticalAlignment { Val = TableVerticalAlignmentValues.Top });
        var cell = new TableCell(props);
        foreach (var p in paragraphs) cell.Append(p);
        return cell;
    }

    private static void AddStyles(MainDocumentPart main)
    {
        var part = main.AddNewPart<StyleDefinitionsPart>();
        var styles = new Styles();

        // Document defaults: Segoe UI, color 1F2937, 19 half-points (9.5 pt), Swedish proofing, 40
        // DXA after each paragraph, and line spacing 264/240 = 1.1 lines.
        styles.Append(new DocDefaults(
            new RunPropertiesDefault(new RunPropertiesBaseStyle(
                new RunFonts { Ascii = "Segoe UI", HighAnsi = "Segoe UI", ComplexScript = "Segoe UI", EastAsia = "Segoe UI" },
                new DocumentFormat.OpenXml.Wordprocessing.Color { Val = "1F2937" },
                new FontSize { Val = "19" },
                new FontSizeComplexScript { Val = "19" },
                new Languages { Val = "sv-SE" })),
            new ParagraphPropertiesDefault(new ParagraphPropertiesBaseStyle(
                new SpacingBetweenLines { After = "40", Line = "264", LineRule = LineSpacingRuleValues.Auto }))));

        // Normal is marked as the default paragraph style; the headings are based on it and return
        // to it for the next paragraph.
        styles.Append(new Style(new StyleName { Val = "Normal" }, new PrimaryStyle())
        {
            Type = StyleValues.Paragraph,
            StyleId = "Normal",
            Default = true
        });
        // Title is 22 pt with 60 DXA after; Heading1 is 14 pt accent with 360/120 spacing at
        // outline level 0; Heading2 is 11 pt at level 1. Outline levels place the headings in
        // Word's navigation pane.
        styles.Append(Heading("Title", "Title", 44, Ink, 0, 60));
        styles.Append(Heading("Heading1", "heading 1", 28, Accent, 360, 120, outline: 0));
        styles.Append(Heading("Heading2", "heading 2", 22, Ink, 220, 60, outline: 1));

        part.Styles = styles;
        part.Styles.Save();
    }

    private static Style Heading(string id, string name, int halfPoints, string color,
                                 int before, int after, int? outline = null)
    {
        // KeepNext keeps a heading on the same page as the paragraph or table that follows it.
        var p = new StyleParagraphProperties(new KeepNext(),
            new SpacingBetweenLines { Before = before.ToString(), After = after.ToString() });
        if (outline != null) p.Append(new OutlineLevel { Val = outline.Value });
        return new Style(new StyleName { Val = name }, new BasedOn { Val = "Normal" },
            new NextParagraphStyle { Val = "Normal" }, new PrimaryStyle(), p,
            new StyleRunProperties(new Bold(), new DocumentFormat.OpenXml.Wordprocessing.Color { Val = color },
                new FontSize { Val = halfPoints.ToString() },
                new FontSizeComplexScript { Val = halfPoints.ToString() }))
        {
            Type = StyleValues.Paragraph,
            StyleId = id
        };
    }
}
