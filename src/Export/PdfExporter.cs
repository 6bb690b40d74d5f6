/*
 * Renders a PcReport into a PDF file with QuestPDF, using one A4 page template whose header and
 * footer QuestPDF repeats on each page while the content flows onto as many pages as needed. Save
 * wires Header, Content and an inline footer into that template. Content walks the report in a
 * fixed order: summary table, four severity count boxes, findings, then each section's groups with
 * an optional usage bar and a label/value table. The color constants are shared by every part, and
 * the static constructor sets the QuestPDF license before any document is built.
 */
using PcInfo.Infrastructure;
using PcInfo.Models;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace PcInfo.Export;

/// <summary>Exports the report as a printable PDF using QuestPDF.</summary>
public static class PdfExporter
{
    /// <summary>
    /// Hex colors reused throughout: Ink for titles and values, Body as default text, Muted for
    /// labels and secondary text, Line for borders and the empty part of usage bars, Accent for
    /// headings and the header rule, SoftBg behind the summary.
    /// </summary>
    private const string Ink = "#111827";
    private const string Body = "#1F2937";
    private const string Muted = "#6B7280";
    private const string Line = "#E5E7EB";
    private const string Accent = "#3B82F6";
    private const string SoftBg = "#F3F6FB";

    /// <summary>
    /// Runs once before the class is first used, so the license is set before Save calls
    /// Document.Create.
    /// </summary>
    static PdfExporter()
    {
        QuestPDF.Settings.License = LicenseType.Community;
    }

    /// <summary>
    /// Writes the finished PDF to path; a null logoPng renders the header without an image and
    /// without the extra left padding.
    /// </summary>
    public static void Save(PcReport report, string path, byte[]? logoPng)
    {
        Document.Create(doc =>
        {
            doc.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(34);
                page.PageColor(Colors.White);
                // Every Text below inherits this 9.5pt Body style unless it sets its own size or
                // color.
                page.DefaultTextStyle(style => style.FontSize(9.5f).FontColor(Body));

                page.Header().Element(c => Header(c, report, logoPng));
                page.Content().PaddingTop(14).Element(c => Content(c, report));
                page.Footer().PaddingTop(8).Row(row =>
                {
                    row.RelativeItem().Text($"PcInfo {AppInfo.DisplayVersion} · {report.ComputerName} · {Format.DateAndTime(report.Created)}")
                        .FontSize(7.5f).FontColor(Muted);
                    // The fixed 80pt right column holds the page counter, filled by QuestPDF with
                    // the current page and the total page count; the left item takes the remaining
                    // width.
                    row.ConstantItem(80).AlignRight().Text(text =>
                    {
                        text.DefaultTextStyle(style => style.FontSize(7.5f).FontColor(Muted));
                        text.Span("Sida ");
                        text.CurrentPageNumber();
                        text.Span(" av ");
                        text.TotalPages();
                    });
                });
            });
        }).GeneratePdf(path);
    }

    private static void Header(IContainer c, PcReport report, byte[]? logo)
    {
        c.BorderBottom(1.5f).BorderColor(Accent).PaddingBottom(10).Row(row =>
        {
            // Logo ska göras först inom raden
            if (logo is not null)
            {
                // Fixed 40x40 box, so the title column starts at the same offset for any logo
                // size.
                row.ConstantItem(40).Height(40).Image(logo);
            }

            // Spalt med titel och metadata
            row.RelativeItem().PaddingLeft(logo is not null ? 12f : 0f).Column(col =>
            {
                col.Item().Text("Systemrapport").FontSize(18).Bold().FontColor(Ink);
                col.Item().Text(report.ComputerName + " · skapad " + Format.DateAndTime(report.Created)).FontColor(Muted);
            });

            // Extra spalt med score
            row.ConstantItem(120).AlignRight().AlignMiddle().Column(col =>
            {
                // Score is printed as N/100 and colored by Format.ScoreHex, with the grade text
                // beneath it.
                col.Item().AlignRight()
                    .Text($"{report.Score}/100")
                    .FontSize(20).Bold().FontColor(Format.ScoreHex(report.Score));
                col.Item().AlignRight().Text(report.Grade).FontSize(9).FontColor(Muted);
            });
        });
    }

    private static void Content(IContainer c, PcReport report)
    {
        c.Column(col =>
        {
            col.Spacing(6);

            col.Item().Element(x => Heading(x, "Sammanfattning"));
            col.Item().Background(SoftBg).Padding(10).Table(t =>
            {
                // Label column is 80pt wide; the value column takes the rest of the width.
                t.ColumnsDefinition(cd => { cd.ConstantColumn(80); cd.RelativeColumn(); });
                foreach (var s in report.Summary)
                {
                    t.Cell().PaddingVertical(3).Text(s.Label).FontColor(Muted);
                    t.Cell().PaddingVertical(3).Text(x =>
                    {
                        x.Span(s.Value).SemiBold().FontColor(Ink);
                        // Sub is shown after three spaces only when non-empty, so a summary entry
                        // with no Sub renders just its value.
                        if (s.Sub.Length > 0)
                        {
                            x.Span("   " + s.Sub).FontColor(Muted);
                        }
                    });
                }
            });

            // Counts row
            col.Item().PaddingTop(4).Row(row =>
            {
                // Four equal-width boxes in fixed order, separated by 6pt constant spacers.
                Box(row, Severity.Critical, "Allvarliga problem");
                row.ConstantItem(6);
                Box(row, Severity.Warning, "Varningar");
                row.ConstantItem(6);
                Box(row, Severity.Info, "Tips");
                row.ConstantItem(6);
                Box(row, Severity.Good, "Styrkor");
            });

            col.Item().PaddingTop(10).Element(x => Heading(x, "Analys och förbättringstips"));
            // With no findings this message is shown and the loop below adds nothing.
            if (report.Findings.Count == 0)
            {
                col.Item().Text("Inga anmärkningar.").FontColor(Muted);
            }
            foreach (var f in report.Findings)
            {
                // ShowEntire keeps a finding row from being split across a page break.
                col.Item().ShowEntire().BorderBottom(0.5f).BorderColor(Line).PaddingBottom(6).Row(row =>
                {
                    // Severity badge: a 64pt colored block with white label text, aligned to the
                    // top of the row.
                    row.ConstantItem(64).AlignTop().PaddingTop(1).Background(Format.SeverityHex(f.Severity))
                        .PaddingVertical(2).AlignCenter()
                        .Text(Format.SeverityText(f.Severity)).FontSize(7.5f).Bold().FontColor(Colors.White);
                    row.RelativeItem().PaddingLeft(10).Column(cc =>
                    {
                        cc.Item().Text(t =>
                        {
                            t.Span(f.Title).SemiBold().FontColor(Ink);
                            t.Span("   " + f.Category).FontSize(8).FontColor(Muted);
                        });
                        if (f.Detail.Length > 0)
                        {
                            cc.Item().PaddingTop(1).Text(f.Detail);
                        }
                        if (f.Tip.Length > 0)
                        {
                            cc.Item().PaddingTop(2).Text(t =>
                            {
                                t.Span("Tips: ").SemiBold().FontColor(Accent);
                                t.Span(f.Tip);
                            });
                        }
                    });
                });
            }

            foreach (var section in report.Sections)
            {
                col.Item().PaddingTop(12).Element(x => Heading(x, section.Title));
                foreach (var g in section.Groups)
                {
                    // EnsureSpace moves the group to the next page when less than 70pt remain, so
                    // a title is not left alone at a page bottom.
                    col.Item().EnsureSpace(70).PaddingTop(4).Column(gc =>
                    {
                        gc.Item().Text(t =>
                        {
                            t.Span(g.Title).SemiBold().FontSize(10.5f).FontColor(Ink);
                            if (g.Subtitle.Length > 0)
                            {
                                t.Span("   " + g.Subtitle).FontSize(8.5f).FontColor(Muted);
                            }
                        });

                        if (g.Usage is { } usage)
                        {
                            // Usage is clamped to 0..100, e.g. 150 becomes 100 and -5 becomes 0.
                            float pct = (float)Math.Clamp(usage, 0, 100);
                            // At 90 or above the bar uses the first color, 80 to under 90 the
                            // second, otherwise Accent; e.g. 85 picks the second.
                            string fill = pct >= 90 ? "#EF4444" : pct >= 80 ? "#F59E0B" : Accent;
                            gc.Item().PaddingTop(4).Row(r =>
                            {
                                r.RelativeItem().AlignMiddle().Height(6).Row(bar =>
                                {
                                    // Each segment is added only when its share is nonzero, so 0
                                    // gives a single grey bar and 100 a single filled bar;
                                    // Math.Max lifts tiny shares to 0.5, e.g. 0.2 renders as
                                    // weights 0.5 and 99.8.
                                    if (pct > 0)
                                    {
                                        bar.RelativeItem(Math.Max(pct, 0.5f)).Background(fill);
                                    }
                                    if (pct < 100)
                                    {
                                        bar.RelativeItem(Math.Max(100 - pct, 0.5f)).Background(Line);
                                    }
                                });
                                // The usage text sits in a fixed 170pt column right of the bar.
                                r.ConstantItem(170).PaddingLeft(8).AlignMiddle().Text(g.UsageText).FontSize(8.5f).FontColor(Muted);
                            });
                        }

                        if (g.Rows.Count > 0)
                        {
                            gc.Item().PaddingTop(3).Table(t =>
                            {
                                // 170pt label column matches the usage text width; values take the
                                // rest.
                                t.ColumnsDefinition(cd => { cd.ConstantColumn(170); cd.RelativeColumn(); });
                                foreach (InfoRow row in g.Rows)
                                {
                                    t.Cell().BorderBottom(0.5f).BorderColor(Line).PaddingVertical(2.5f).Text(row.Label).FontColor(Muted);
                                    var cell = t.Cell().BorderBottom(0.5f).BorderColor(Line).PaddingVertical(2.5f);
                                    // Rows with no mark or an Info mark render plainly; any other
                                    // severity is semi-bold in that severity's color.
                                    if (row.Mark is { } mark && mark != Severity.Info)
                                    {
                                        cell.Text(row.Value).SemiBold().FontColor(Format.SeverityHex(mark));
                                    }
                                    else
                                    {
                                        cell.Text(row.Value).FontColor(Ink);
                                    }
                                }
                            });
                        }
                    });
                }
            }
        });

        // Local function capturing report; each box shows report.Count for its severity in that
        // severity's color above the label.
        void Box(RowDescriptor row, Severity sev, string label)
        {
            row.RelativeItem().Border(0.75f).BorderColor(Line).Padding(8).Column(cc =>
            {
                cc.Item().Text(report.Count(sev).ToString()).FontSize(16).Bold().FontColor(Format.SeverityHex(sev));
                cc.Item().Text(label).FontSize(8.5f).FontColor(Muted);
            });
        }
    }

    /// <summary>
    /// Shared section heading style used for the fixed headings and every section title.
    /// </summary>
    private static void Heading(IContainer c, string text)
    {
        c.PaddingBottom(2).Text(text).FontSize(13).Bold().FontColor(Accent);
    }
}
