/*
 * Builds a plain-text system report from a PcReport in one StringBuilder pass: a header with
 * version, computer name, creation time and score, then the summary, then the findings with their
 * tips, then every section's groups and rows, returned as one string.
 */
using System.Text;
using PcInfo.Infrastructure;
using PcInfo.Models;

namespace PcInfo.Export;

/// <summary>Enkel textrapport (.txt).</summary>
public static class TextExporter
{
    public static string Create(PcReport report)
    {
        var sb = new StringBuilder();
        sb.AppendLine($"PcInfo {AppInfo.DisplayVersion} – Systemrapport");
        sb.AppendLine($"Dator: {report.ComputerName}   Skapad: {Format.DateAndTime(report.Created)}");
        sb.AppendLine($"Hälsopoäng: {report.Score}/100 ({report.Grade})");
        sb.AppendLine(new string('=', 60));
        sb.AppendLine();

        sb.AppendLine("SAMMANFATTNING");
        foreach (SummaryItem s in report.Summary)
            sb.AppendLine($"  {s.Label,-12} {s.Value}{(s.Sub.Length > 0 ? "  (" + s.Sub + ")" : "")}");
        sb.AppendLine();

        sb.AppendLine("ANALYS OCH TIPS");
        foreach (Finding f in report.Findings)
        {
            sb.AppendLine($"  [{Format.SeverityText(f.Severity)}] {f.Category}: {f.Title}");
            // Empty detail or tip text writes no line, so a finding can take one to three lines.
            if (f.Detail.Length > 0) sb.AppendLine($"      {f.Detail}");
            if (f.Tip.Length > 0) sb.AppendLine($"      Tips: {f.Tip}");
        }
        sb.AppendLine();

        foreach (InfoSection section in report.Sections)
        {
            sb.AppendLine(section.Title.ToUpperInvariant());
            foreach (InfoGroup g in section.Groups)
            {
                sb.AppendLine($"  {g.Title}{(g.Subtitle.Length > 0 ? " – " + g.Subtitle : "")}");
                foreach (InfoRow r in g.Rows)
                    sb.AppendLine($"    {r.Label,-30} {r.Value}");
            }
            sb.AppendLine();
        }
        return sb.ToString();
    }
}
