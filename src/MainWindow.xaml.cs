using System.Windows;
using System.Windows.Controls;
using PcInfo.Infrastructure;
using PcInfo.Services;
using PcInfo.Views;

namespace PcInfo;

/// <summary>Huvudfönstret: navigering till vyerna, insamlingens förlopp och uppdateringskollen.</summary>
public partial class MainWindow : Window
{
    public sealed record NavItem(string Key, string Title, string Icon);

    private string _shownKey = "";

    public MainWindow()
    {
        InitializeComponent();
        ReportStore.BusyChanged += (busy, message) => ShowStatus(busy, message);
        ReportStore.Failed += message => MessageBox.Show(this,
            "Informationen kunde inte samlas in:\n\n" + message, AppInfo.Name, MessageBoxButton.OK, MessageBoxImage.Warning);
        // The section entries follow the current report, so the list is rebuilt when it changes.
        ReportStore.Changed += BuildNavigation;
        BuildNavigation();
    }

    private void Window_SourceInitialized(object? sender, EventArgs e) => TaskbarIcon.Apply(this);

    private async void Window_Loaded(object sender, RoutedEventArgs e)
    {
        _ = CheckForUpdateAsync();
        await ReportStore.RefreshAsync();
    }

    /// <summary>Översikt, Fynd, one entry per section of the current report, and Rapport.</summary>
    private void BuildNavigation()
    {
        var items = new List<NavItem> { new("overview", "Översikt", "\uE80F"), new("findings", "Fynd", "\uE7BA") };
        items.AddRange((ReportStore.Current?.Sections ?? []).Select(s => new NavItem(s.Key, s.Title, s.Icon)));
        items.Add(new("report", "Rapport", "\uE8A5"));
        Nav.ItemsSource = items;
        // The shown entry stays selected; at start, or when its section is gone, the overview.
        Nav.SelectedItem = items.FirstOrDefault(i => i.Key == _shownKey) ?? items[0];
    }

    /// <summary>Väljer posten med nyckeln och visar dess vy; okända nycklar ignoreras.</summary>
    public void NavigateTo(string key)
    {
        var item = Nav.Items.OfType<NavItem>().FirstOrDefault(i => i.Key == key);
        if (item is not null) Nav.SelectedItem = item;
    }

    private void Nav_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Rebuilding the list reselects the shown entry; its view stays and renders the new report
        // itself.
        if (Nav.SelectedItem is not NavItem item || item.Key == _shownKey) return;
        _shownKey = item.Key;
        Main.Content = item.Key switch
        {
            "overview" => new OverviewView(),
            "findings" => new FindingsView(),
            "report" => new ReportView(),
            _ => new SectionView(item.Key),
        };
    }

    /// <summary>Shows the status line; without a fraction the bar runs without an end.</summary>
    private void ShowStatus(bool visible, string text, double? fraction = null)
    {
        StatusBar.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        StatusText.Text = text;
        StatusProgress.IsIndeterminate = fraction is not > 0;
        StatusProgress.Value = fraction ?? 0;
    }

    private async Task CheckForUpdateAsync()
    {
        Updater.RemoveDownloads();
        UpdateInfo? info;
        // No source within reach is normal offline and is not shown.
        try { info = await Updater.CheckAsync(); }
        catch { return; }
        if (info is null) return;

        var notes = info.Notes.Length > 0 ? "\n\n" + info.Notes : "";
        if (MessageBox.Show(this, $"Version {info.Version} av {AppInfo.Name} finns (du har {AppInfo.Version}).{notes}\n\nVill du installera den nu?",
                AppInfo.Name, MessageBoxButton.YesNo, MessageBoxImage.Information) != MessageBoxResult.Yes) return;
        try
        {
            var file = await Updater.DownloadAsync(info,
                new Progress<(double Fraction, string Status)>(p => ShowStatus(true, p.Status, p.Fraction)), CancellationToken.None);
            Updater.InstallAndExit(file);
        }
        catch (Exception ex)
        {
            ShowStatus(false, "");
            MessageBox.Show(this, "Uppdateringen kunde inte laddas ner:\n\n" + ex.Message, AppInfo.Name,
                MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
