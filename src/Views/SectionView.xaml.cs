/*
 * Renders one report section, chosen by the key given at construction, as grouped label/value rows
 * plus the findings whose categories belong to that section. It re-renders on every ReportStore
 * change while loaded. Render converts the model into the nested view-model records below, working
 * out brushes, weights and visibilities in advance, and Copy_Click writes the same section to the
 * clipboard as indented plain text.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PcInfo.Infrastructure;
using PcInfo.Models;
using PcInfo.Services;

namespace PcInfo.Views;

public partial class SectionView : UserControl
{
    /// <summary>
    /// Maps a section key to the finding categories shown with it; a key missing here yields no
    /// findings.
    /// </summary>
    private static readonly Dictionary<string, string[]> CategoryMap = new()
    {
        ["system"] = ["Windows", "Firmware"],
        ["cpu"] = ["Processor"],
        ["gpu"] = ["Grafik"],
        ["ram"] = ["Minne"],
        ["storage"] = ["Lagring"],
        ["security"] = ["Säkerhet"],
        ["network"] = ["Nätverk"],
        ["battery"] = ["Batteri"],
    };

    private readonly string _key;

    public SectionView(string key)
    {
        _key = key;
        InitializeComponent();
        Loaded += (_, _) =>
        {
            ReportStore.Changed -= Render;
            ReportStore.Changed += Render;
            Render();
        };
        Unloaded += (_, _) => ReportStore.Changed -= Render;
    }

    private void Render()
    {
        var report = ReportStore.Current;
        var info = report?.Section(_key);
        // With no report yet, or no section for this key, only the empty text shows and both lists
        // are cleared.
        if (report is null || info is null)
        {
            EmptyText.Visibility = Visibility.Visible;
            Groups.ItemsSource = null;
            Findings.ItemsSource = null;
            return;
        }

        EmptyText.Visibility = Visibility.Collapsed;
        IconText.Text = info.Icon;
        TitleText.Text = info.Title;
        DescriptionText.Text = info.Description;
        var cats = CategoryMap.TryGetValue(_key, out var mapped) ? mapped : [];
        // Findings of severity None are dropped even when their category matches.
        Findings.ItemsSource = report.Findings
            .Where(f => cats.Contains(f.Category) && f.Severity != Severity.None)
            .Select(FindingVm.From).ToList();
        var text = Ui.Res("TextBrush");
        Groups.ItemsSource = info.Groups.Select(g => new GroupVm(
            g.Title, g.Subtitle, g.Subtitle.Length > 0 ? Visibility.Visible : Visibility.Collapsed,
            g.Usage ?? 0, g.UsageText, Ui.UsageBrush(g.Usage ?? 0),
            g.Usage.HasValue ? Visibility.Visible : Visibility.Collapsed,
            g.Rows.Select(r => new RowVm(
                r.Label, r.Value, r.Mark is null or Severity.Info ? text : Ui.SeverityBrush(r.Mark.Value),
                r.Mark is Severity.Warning or Severity.Critical ? FontWeights.SemiBold : FontWeights.Normal)).ToList()))
            .ToList();
    }

    private void Copy_Click(object sender, RoutedEventArgs e)
    {
        var info = ReportStore.Current?.Section(_key);
        if (info is null) return;
        var sb = new StringBuilder();
        sb.AppendLine(info.Title);
        foreach (var g in info.Groups)
        {
            sb.AppendLine();
            // A group titled Disk with subtitle C: prints as "Disk – C:", followed by each row
            // indented by two spaces.
            sb.AppendLine(g.Subtitle.Length > 0 ? $"{g.Title} – {g.Subtitle}" : g.Title);
            foreach (var r in g.Rows) sb.AppendLine($"  {r.Label}: {r.Value}");
        }
        // Any clipboard exception is ignored, so a failed copy shows no message.
        try { Clipboard.SetText(sb.ToString()); } catch { }
    }

    public sealed record RowVm(string Label, string Value, Brush Brush, FontWeight Weight);
    public sealed record GroupVm(
        string Title, string Subtitle, Visibility SubtitleVisibility,
        double Usage, string UsageText, Brush UsageBrush, Visibility UsageVisibility,
        List<RowVm> Rows);
    public sealed record FindingVm(string Title, string Tip, Visibility TipVisibility,
        string Icon, Brush Brush, Brush SoftBrush)
    {
        /// <summary>
        /// Critical and any other severity fall to the last glyph; the tip line collapses when the
        /// tip is empty.
        /// </summary>
        public static FindingVm From(Finding f) => new(f.Title, f.Tip,
            f.Tip.Length > 0 ? Visibility.Visible : Visibility.Collapsed,
            f.Severity switch
            {
                Severity.Good => "\uE73E",
                Severity.Info => "\uE946",
                Severity.Warning => "\uE7BA",
                _ => "\uEA39",
            },
            Ui.SeverityBrush(f.Severity),
            Ui.SeveritySoftBrush(f.Severity));
    }
}
