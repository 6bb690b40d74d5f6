/*
 * Apply needs a window that already has a handle. The first time it succeeds, it copies the
 * embedded icon to a file, loads a large and a small handle sized for that window's DPI, and
 * caches them in static fields. Later calls reuse those handles for any window. Failures are
 * swallowed and leave the existing icon in place.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace PcInfo.Infrastructure;

/// <summary>
/// Sätter ikonen direkt på fönstrets Win32-handtag med WM_SETICON (båda storlekarna)
/// plus fönsterklassens ikon.
///
/// Ikonfilen extraheras till en fil och PcInfo.ico laddas i systemets ikonstorlekar
/// (SM_CXICON/SM_CXSMICON) för fönstrets DPI.
/// </summary>
public static class TaskbarIcon
{
    private const string ResourceUri = "pack://application:,,,/Assets/PcInfo.ico";

    private const int WM_SETICON = 0x0080;
    private const int ICON_SMALL = 0;
    private const int ICON_BIG = 1;
    private const int IMAGE_ICON = 1;
    private const uint LR_LOADFROMFILE = 0x0010;

    private const int SM_CXICON = 11;
    private const int SM_CXSMICON = 49;

    private const int GCLP_HICON = -14;
    private const int GCLP_HICONSM = -34;

    /// <summary>
    /// Handles shared by every window. They are loaded once, never released, and stay zero if
    /// loading failed.
    /// </summary>
    private static IntPtr _big, _small;

    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern IntPtr LoadImage(IntPtr hinst, string name, int type, int cx, int cy, uint fuLoad);

    [DllImport("user32.dll")]
    private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll", EntryPoint = "SetClassLongPtrW")]
    private static extern IntPtr SetClassLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

    [DllImport("user32.dll")]
    private static extern uint GetDpiForWindow(IntPtr hwnd);

    [DllImport("user32.dll")]
    private static extern int GetSystemMetricsForDpi(int nIndex, uint dpi);

    [DllImport("user32.dll")]
    private static extern int GetSystemMetrics(int nIndex);

    public static void Apply(Window window)
    {
        try
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            // A window that has not yet been shown has no handle, so the call does nothing and
            // must be repeated once the handle exists.
            if (hwnd == IntPtr.Zero) return;

            // Only _big is checked, so if the large icon failed to load, extraction and both loads
            // are repeated on each call.
            if (_big == IntPtr.Zero)
            {
                string? path = ExtractIconFile();
                if (path is null) return;
                // 96 is the baseline DPI, and it is kept when GetDpiForWindow is unavailable or
                // throws.
                uint dpi = 96;
                try { dpi = GetDpiForWindow(hwnd); } catch { }
                int big = Metric(SM_CXICON, dpi), small = Metric(SM_CXSMICON, dpi);
                _big = LoadImage(IntPtr.Zero, path, IMAGE_ICON, big, big, LR_LOADFROMFILE);
                _small = LoadImage(IntPtr.Zero, path, IMAGE_ICON, small, small, LR_LOADFROMFILE);
            }

            // SetClassLongPtr changes the icon of the window class itself, which affects every
            // window of that class, not just this one.
            if (_big != IntPtr.Zero) { SendMessage(hwnd, WM_SETICON, (IntPtr)ICON_BIG, _big); SetClassLongPtr(hwnd, GCLP_HICON, _big); }
            if (_small != IntPtr.Zero) { SendMessage(hwnd, WM_SETICON, (IntPtr)ICON_SMALL, _small); SetClassLongPtr(hwnd, GCLP_HICONSM, _small); }
        }
        catch { }
    }

    /// <summary>Extraherar PcInfo.ico (pack-URI) till en fil som LoadImage kan öppna. Filen sparas
    /// per app-version och skrivs bara om när storleken skiljer.</summary>
    private static string? ExtractIconFile()
    {
        var info = Application.GetResourceStream(new Uri(ResourceUri));
        if (info is null) return null;

        using var ms = new MemoryStream();
        using (var stream = info.Stream)
            stream.CopyTo(ms);
        byte[] data = ms.ToArray();

        var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PcInfo");
        Directory.CreateDirectory(dir);
        var path = Path.Combine(dir, "app-" + AppInfo.Version + ".ico");
        if (!File.Exists(path) || new FileInfo(path).Length != data.Length)
            File.WriteAllBytes(path, data);
        return path;
    }

    private static int Metric(int index, uint dpi)
    {
        // If the DPI-aware call is unavailable, this falls back to the system-wide metric, which
        // ignores the window's DPI.
        try { return GetSystemMetricsForDpi(index, dpi); }
        catch { return GetSystemMetrics(index); }
    }
}
