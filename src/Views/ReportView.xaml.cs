/*
 * Shows the current report as plain text with save and copy actions. While loaded it re-renders on
 * each ReportStore change, and it hands saving and copying to ExportActions.
 */
using System.Windows;
using System.Windows.Controls;
using PcInfo.Export;
using PcInfo.Services;

namespace PcInfo.Views;

public partial class ReportView : UserControl
{
    public ReportView()
    {
        InitializeComponent();
        // Removing before adding keeps a single handler if Loaded fires again; Unloaded detaches
        // it so the static event stops holding this view.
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
        Preview.Text = ReportStore.Current is { } r ? TextExporter.Create(r) : "Informationen samlas in…";
    }

    private async void SavePdf_Click(object sender, RoutedEventArgs e)
        => await ExportActions.SaveAsync(ExportFormat.Pdf);

    private async void SaveWord_Click(object sender, RoutedEventArgs e)
        => await ExportActions.SaveAsync(ExportFormat.Word);

    private async void Copy_Click(object sender, RoutedEventArgs e)
    {
        // The confirmation appears only after a successful copy and hides two seconds later.
        if (!ExportActions.CopyText()) return;
        CopiedText.Visibility = Visibility.Visible;
        await Task.Delay(2000);
        CopiedText.Visibility = Visibility.Collapsed;
    }
}
