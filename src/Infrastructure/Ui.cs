/*
 * Maps severity, score and usage levels to theme brushes looked up in the application's XAML
 * resources, with gray used when a key is missing, and wraps shell launches that ignore failures.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;

namespace PcInfo.Infrastructure;

/// <summary>UI-hjälp: uppslag av XAML-resurser på färg och öppna filer.</summary>
public static class Ui
{
    /// <summary>
    /// Depends on Application.Current, so it only works while the WPF application is running; a
    /// resource that is not a Brush also gives gray.
    /// </summary>
    public static Brush Res(string key) => (Application.Current.TryFindResource(key) as Brush) ?? Brushes.Gray;

    public static Brush SeverityBrush(Models.Severity s) => s switch
    {
        Models.Severity.Good => Res("GoodBrush"),
        Models.Severity.Info => Res("InfoBrush"),
        Models.Severity.Warning => Res("WarnBrush"),
        Models.Severity.Critical => Res("BadBrush"),
        _ => Res("MutedBrush")
    };

    public static Brush SeveritySoftBrush(Models.Severity s) => s switch
    {
        Models.Severity.Good => Res("GoodSoftBrush"),
        Models.Severity.Info => Res("InfoSoftBrush"),
        Models.Severity.Warning => Res("WarnSoftBrush"),
        Models.Severity.Critical => Res("BadSoftBrush"),
        _ => Res("Surface2Brush")
    };

    public static Brush ScoreBrush(int score) => score >= 75 ? Res("GoodBrush") : score >= 50 ? Res("WarnBrush") : Res("BadBrush");

    /// <summary>
    /// 90 and above is red and 80–89 is amber, so 85 gives WarnBrush; anything lower uses the
    /// accent gradient.
    /// </summary>
    public static Brush UsageBrush(double percent) => percent >= 90 ? Res("BadBrush") : percent >= 80 ? Res("WarnBrush") : Res("AccentGradient");

    public static void OpenFile(string path)
    {
        try { Process.Start(new ProcessStartInfo(path) { UseShellExecute = true }); }
        catch { }
    }

    public static void ShowInFolder(string path)
    {
        // The path is quoted so that spaces survive, and explorer opens the folder with the file
        // selected.
        try { Process.Start("explorer.exe", "/select,\"" + path + "\""); } catch { }
    }

    /// <summary>Startar om som administratör via UAC och avslutar den nuvarande instansen.</summary>
    public static void RestartAsAdmin()
    {
        var exe = Environment.ProcessPath;
        if (string.IsNullOrEmpty(exe)) return;
        try
        {
            Process.Start(new ProcessStartInfo(exe) { UseShellExecute = true, Verb = "runas" });
            // Shutdown runs only if Process.Start did not throw, so declining the UAC prompt keeps
            // this instance running.
            Application.Current.Shutdown();
        }
        catch { }
    }
}
