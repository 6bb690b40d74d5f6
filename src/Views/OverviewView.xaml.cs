/*
 * Fills the overview page from ReportStore.Current: the score ring and grade, counts per severity,
 * summary cards and up to five findings that are not Good. Those findings reuse
 * FindingsView.FindingVm, so both views show them the same way. Like FindingsView, the page
 * subscribes to ReportStore.Changed only while it is loaded. Its buttons refresh the report,
 * export it as PDF or Word, or restart as administrator, and card clicks navigate through
 * MainWindow.NavigateTo with a string key.
 */
using System.Windows;
using System.Windows.Controls;
using PcInfo.Export;
using PcInfo.Infrastructure;
using PcInfo.Models;
using PcInfo.Services;

namespace PcInfo.Views;

/// <summary>Översikt: betygsatt score, summakort och de allvarligaste fynden --
/// allt läses direkt ur den delade rapporten i ReportStore.</summary>
public partial class OverviewView : UserControl
{
    /// <summary>Summakort. Nyckeln navigerar till motsvarande vy när kortet klickas.</summary>
    public sealed record SummaryVm(string Key, string Icon, string Label, string Value, string Sub);

    public OverviewView()
    {
        InitializeComponent();
        Loaded += (_, _) =>
        {
            // Removing before adding keeps a single subscription if Loaded fires more than once.
            ReportStore.Changed -= Render;
            ReportStore.Changed += Render;
            Render();
        };
        Unloaded += (_, _) => ReportStore.Changed -= Render;
    }

    private void Render()
    {
        var report = ReportStore.Current;
        // With no report, the controls keep whatever they last showed.
        if (report is null) return;

        SubtitleText.Text = report.ComputerName + " · insamlat " + Format.DateAndTime(report.Created);

        Ring.Value = report.Score;
        Ring.RingBrush = Ui.ScoreBrush(report.Score);
        GradeText.Text = report.Grade;

        CritCount.Text = report.Count(Severity.Critical).ToString();
        WarnCount.Text = report.Count(Severity.Warning).ToString();
        InfoCount.Text = report.Count(Severity.Info).ToString();
        GoodCount.Text = report.Count(Severity.Good).ToString();

        // The card offering a restart as administrator is visible only when the process lacks
        // admin rights.
        AdminCard.Visibility = report.Raw.Security.IsAdmin ? Visibility.Collapsed : Visibility.Visible;

        // The icon is chosen from the label, while the key is kept for navigation.
        SummaryCards.ItemsSource = report.Summary
            .Select(s => new SummaryVm(s.Key, IconFor(s.Label), s.Label, s.Value, s.Sub))
            .ToList();

        // These are the first five non-Good findings in the order report.Findings holds them. If
        // there are fewer, all are shown.
        var top = report.Findings.Where(f => f.Severity != Severity.Good).Take(5)
            .Select(FindingsView.FindingVm.From).ToList();
        TopFindings.ItemsSource = top;
        // NoProblems appears only when every finding is Good or there are none.
        NoProblems.Visibility = top.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Matching is exact and case-sensitive, and any label not listed gets the last, default glyph.
    /// </summary>
    private static string IconFor(string label) => label switch
    {
        "Dator"      => "\uE7F4",
        "Windows"    => "\uE782",
        "Processor"  => "\uE950",
        "Grafik"     => "\uE7F8",
        "Minne"      => "\uE964",
        "Lagring"    => "\uEDA2",
        _            => "\uE946",
    };

    private async void Refresh_Click(object sender, RoutedEventArgs e)
    {
        // Disabling the button blocks a second refresh while one is running. The finally block
        // re-enables it even if the refresh throws, though the exception still leaves this async
        // void handler.
        RefreshButton.IsEnabled = false;
        try { await ReportStore.RefreshAsync(); }
        finally { RefreshButton.IsEnabled = true; }
    }

    /// <summary>
    /// Being async void, any exception from the export goes to the dispatcher rather than to a
    /// caller.
    /// </summary>
    private async void SavePdf_Click(object sender, RoutedEventArgs e)
        => await ExportActions.SaveAsync(ExportFormat.Pdf);

    private async void SaveWord_Click(object sender, RoutedEventArgs e)
        => await ExportActions.SaveAsync(ExportFormat.Word);

    private void Admin_Click(object sender, RoutedEventArgs e) => Ui.RestartAsAdmin();

    private void Findings_Click(object sender, RoutedEventArgs e) => Go("findings");
    private void FindingsCard_Click(object sender, System.Windows.Input.MouseButtonEventArgs e) => Go("findings");

    private void Summary_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // Only a string Tag on the clicked element is used as the navigation key, and other
        // senders do nothing.
        if (sender is FrameworkElement { Tag: string key }) Go(key);
    }

    /// <summary>
    /// If the main window is not a MainWindow, the null-conditional call does nothing.
    /// </summary>
    private static void Go(string key)
        => (Application.Current.MainWindow as MainWindow)?.NavigateTo(key);
}
