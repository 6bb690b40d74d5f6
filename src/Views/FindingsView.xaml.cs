/*
 * Shows the findings of the shared report in ReportStore, filtered by four severity check boxes.
 * While loaded, the view subscribes to ReportStore.Changed and rebuilds its list on each change
 * and on each filter toggle. Each shown finding becomes a FindingVm record with ready-made text,
 * visibilities and brushes for binding.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PcInfo.Infrastructure;
using PcInfo.Models;
using PcInfo.Services;

namespace PcInfo.Views;

/// <summary>Lista alla fynd -- filtrerbara per allvarlighetsgrad.</summary>
public partial class FindingsView : UserControl
{
    public FindingsView()
    {
        InitializeComponent();
        Loaded += (_, _) =>
        {
            // Removing before adding keeps a single subscription when Loaded fires again, so one
            // report change never renders twice.
            ReportStore.Changed -= Render;
            ReportStore.Changed += Render;
            Render();
        };
        // Unsubscribing here stops a view that has left the visual tree from rendering on later
        // report changes.
        Unloaded += (_, _) => ReportStore.Changed -= Render;
    }

    private void Filter_Changed(object sender, RoutedEventArgs e)
    {
        // Toggles that arrive before the view has loaded are ignored, and the Loaded handler
        // renders once anyway.
        if (IsLoaded) Render();
    }

    private void Render()
    {
        var report = ReportStore.Current;
        // A missing report falls back to an empty list, so EmptyText is shown.
        var all = report?.Findings ?? [];

        // Every severity other than Critical, Warning and Info, Good included, follows ShowGood,
        // and an unchecked or indeterminate box hides it.
        bool ShowSeverity(Severity s) => s switch
        {
            Severity.Critical => ShowCritical.IsChecked == true,
            Severity.Warning => ShowWarning.IsChecked == true,
            Severity.Info => ShowInfo.IsChecked == true,
            _ => ShowGood.IsChecked == true,
        };

        var items = all.Where(f => ShowSeverity(f.Severity)).Select(FindingVm.From).ToList();
        FindingList.ItemsSource = items;
        EmptyText.Visibility = items.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    public sealed record FindingVm(
        Severity Severity,
        string SeverityText,
        string Category,
        string Title,
        string Detail,
        Visibility DetailVisibility,
        string Tip,
        Visibility TipVisibility,
        Brush Brush,
        Brush SoftBrush)
    {
        /// <summary>
        /// An empty Detail or Tip string collapses its row.
        /// </summary>
        public static FindingVm From(Finding f) => new(
            f.Severity,
            Format.SeverityText(f.Severity),
            f.Category,
            f.Title,
            f.Detail,
            f.Detail.Length > 0 ? Visibility.Visible : Visibility.Collapsed,
            f.Tip,
            f.Tip.Length > 0 ? Visibility.Visible : Visibility.Collapsed,
            Ui.SeverityBrush(f.Severity),
            Ui.SeveritySoftBrush(f.Severity));
    }
}
