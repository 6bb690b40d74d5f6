/*
 * Saves the current report as a PDF or Word file through a save dialog, or copies it to the
 * clipboard as text. SaveAsync reads ReportStore.Current, asks the user for a path, stores the
 * chosen folder in AppSettings and runs the exporter on a worker thread under a wait cursor. It
 * then offers to open the file. Both entry points stop early when no report exists yet.
 */
using System.IO;
using PcInfo.Services;

namespace PcInfo.Export;

public static class ExportActions
{
    /// <summary>
    /// Returns the embedded icon bytes, or null when the resource is missing or reading fails, so a
    /// PDF can still be written without a logo.
    /// </summary>
    private static byte[]? LoadLogo()
    {
        try
        {
            var info = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Assets/AppIcon.png"));
            if (info is null) return null;
            using var ms = new MemoryStream();
            using (var s = info.Stream) s.CopyTo(ms);
            return ms.ToArray();
        }
        catch { return null; }
    }

    public static async Task SaveAsync(ExportFormat format)
    {
        var owner = System.Windows.Application.Current.MainWindow;
        var r = ReportStore.Current;
        // A null report means collection is still running, so the user is told to retry instead of
        // exporting nothing.
        if (r == null)
        {
            System.Windows.MessageBox.Show(owner, "Informationen samlas fortfarande in. Försök igen om en stund.", AppInfo.Name);
            return;
        }

        var pdf = format == ExportFormat.Pdf;
        // A computer name like A:B gives the file name PcInfo-A_B- followed by the creation date
        // as yyyy-MM-dd. The dialog opens in Documents when the remembered folder no longer
        // exists.
        var dlg = new Microsoft.Win32.SaveFileDialog
        {
            Title = pdf ? "Spara rapport som PDF" : "Spara rapport som Word",
            Filter = pdf ? "PDF-dokument (*.pdf)|*.pdf" : "Word-dokument (*.docx)|*.docx",
            DefaultExt = pdf ? ".pdf" : ".docx",
            FileName = $"PcInfo-{SafeName(r.ComputerName)}-{r.Created:yyyy-MM-dd}",
            InitialDirectory = Directory.Exists(AppSettings.Current.ReportFolder) ? AppSettings.Current.ReportFolder
                : Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            AddExtension = true, OverwritePrompt = true
        };
        if (dlg.ShowDialog(owner) != true) return;

        var path = dlg.FileName;
        var dir = Path.GetDirectoryName(path);
        // The saved folder becomes the starting directory of the next save dialog.
        if (!string.IsNullOrEmpty(dir)) { AppSettings.Current.ReportFolder = dir; AppSettings.Current.Save(); }

        // Only the PDF exporter takes a logo, so it is loaded for PDF alone and before the worker
        // thread starts.
        var logo = pdf ? LoadLogo() : null;
        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
        try
        {
            // The lambda captures r, path and logo, so the export works on these values and not on
            // ReportStore.
            await Task.Run(() => { if (pdf) PdfExporter.Save(r, path, logo); else WordExporter.Save(r, path); });
        }
        catch (IOException ex)
        {
            // Each catch resets the cursor before showing its modal message, so the box does not
            // appear under a wait cursor. The finally block resetting it again has no further
            // effect.
            System.Windows.Input.Mouse.OverrideCursor = null;
            System.Windows.MessageBox.Show(owner, "Filen kunde inte sparas. Är den öppen i ett annat program?\n\n" + ex.Message, AppInfo.Name, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            return;
        }
        catch (Exception ex)
        {
            System.Windows.Input.Mouse.OverrideCursor = null;
            System.Windows.MessageBox.Show(owner, "Rapporten kunde inte skapas:\n\n" + ex.Message, AppInfo.Name, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            return;
        }
        finally { System.Windows.Input.Mouse.OverrideCursor = null; }

        // Reached only after a successful save, because both catch blocks return.
        var open = System.Windows.MessageBox.Show(owner, $"Rapporten sparades:\n{path}\n\nVill du öppna den nu?",
            AppInfo.Name, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Information);
        if (open == System.Windows.MessageBoxResult.Yes) PcInfo.Infrastructure.Ui.OpenFile(path);
    }

    public static bool CopyText()
    {
        var r = ReportStore.Current;
        if (r == null) return false;
        // Returns false when the clipboard call throws, for example when another process holds the
        // clipboard.
        try { System.Windows.Clipboard.SetText(TextExporter.Create(r)); return true; } catch { return false; }
    }

    private static string SafeName(string s)
    {
        // Replaces every invalid file-name character with an underscore.
        foreach (var c in Path.GetInvalidFileNameChars()) s = s.Replace(c, '_');
        return s;
    }
}
