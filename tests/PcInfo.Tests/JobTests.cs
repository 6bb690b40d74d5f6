/*
 * Runs each job end to end through the entry points the program uses. ReportBuilder.Build judges
 * the sample laptop, the text, Word and PDF exporters write that report, ReportStore.RefreshAsync
 * collects data on this machine, and AppSettings saves and reloads settings. Export tests write to
 * uniquely named temp files and delete them in finally blocks. The refresh and settings tests
 * touch static state (store events, the cached settings field and the settings file) and put it
 * back. They rely on the assembly-wide switch that turns off parallel tests, because two tests
 * sharing this state at once would interfere.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using DocumentFormat.OpenXml.Packaging;
using PcInfo.Export;
using PcInfo.Models;
using PcInfo.Services;
using PdfSharp.Pdf.IO;

namespace PcInfo.Tests;

/// <summary>One test a job, through the program's own code as the window joins it.</summary>
public class JobTests
{
    [Fact]
    public void Judge_OldLaptop_GivesOrderedFindingsScoreAndMarkedRows()
    {
        var report = ReportBuilder.Build(Sample.OldLaptop());

        string[] expected =
        [
            "Windows 10 får inte längre säkerhetsuppdateringar", "För lite arbetsminne",
            "Windows ligger på en mekanisk hårddisk", "Inget aktivt virusskydd",
            "Få processorkärnor", "Minnet körs troligen i enkelkanal",
        ];
        Assert.All(expected, t => Assert.Contains(report.Findings, f => f.Title == t));
        // Good becomes -1 so that it sorts after every other severity. Other severities compare by
        // enum value. The list must equal its own descending sort, so findings come worst first.
        var order = report.Findings.Select(f => f.Severity == Severity.Good ? -1 : (int)f.Severity).ToList();
        Assert.Equal(order.OrderByDescending(x => x), order);
        Assert.Equal(Severity.Critical, report.Findings[0].Severity);
        // The expected score is 100 minus 15 per Critical, 7 per Warning and 2 per Info. For
        // example, one of each gives 76.
        Assert.Equal(100 - report.Findings.Sum(f => f.Severity switch
        {
            Severity.Critical => 15, Severity.Warning => 7, Severity.Info => 2, _ => 0,
        }), report.Score);
        Assert.Equal("Dåligt", report.Grade);

        // The seven section keys must come in exactly this order.
        Assert.Equal(["system", "cpu", "gpu", "ram", "storage", "security", "network"], report.Sections.Select(s => s.Key));
        var diskType = report.Section("storage")!.Groups[0].Rows.Single(r => r.Label == "Typ");
        // InfoRow compares by label, value and severity, so the HDD system disk's type row must
        // carry the Critical mark.
        Assert.Equal(new InfoRow("Typ", "HDD", Severity.Critical), diskType);
        // The raw MAC "001A2B3C4D5E" from the sample must appear in its dashed form.
        Assert.Contains(report.Section("network")!.Groups[0].Rows, r => r.Value == "00-1A-2B-3C-4D-5E");
    }

    [Fact]
    public void TextExport_HoldsHeaderSummaryFindingsAndSections()
    {
        var report = ReportBuilder.Build(Sample.OldLaptop());
        var text = TextExporter.Create(report);

        Assert.Contains($"Hälsopoäng: {report.Score}/100 ({report.Grade})", text);
        // The exact padded columns are asserted: labels left-aligned to 12 characters here and 30
        // for section rows. Changing either width in the exporter breaks this test.
        Assert.All(report.Summary, s => Assert.Contains($"{s.Label,-12} {s.Value}", text));
        Assert.All(report.Findings, f =>
        {
            Assert.Contains($"{f.Category}: {f.Title}", text);
            Assert.Contains(f.Detail, text);
            // A Tips line is only expected when the finding has a tip.
            if (f.Tip.Length > 0) Assert.Contains("Tips: " + f.Tip, text);
        });
        Assert.All(report.Sections.SelectMany(s => s.Groups).SelectMany(g => g.Rows),
            r => Assert.Contains($"{r.Label,-30} {r.Value}", text));
    }

    [Fact]
    public void WordExport_HoldsTitleScoreFindingsAndRows()
    {
        var report = ReportBuilder.Build(Sample.OldLaptop());
        // A Guid in the name keeps runs apart, and finally removes the file even when an assertion
        // fails.
        var path = Path.Combine(Path.GetTempPath(), $"pcinfo-{Guid.NewGuid()}.docx");
        try
        {
            WordExporter.Save(report, path);
            using var doc = WordprocessingDocument.Open(path, false);
            // InnerText joins all text without separators, so only containment can be checked.
            var text = doc.MainDocumentPart!.Document!.Body!.InnerText;
            Assert.Contains("Systemrapport", text);
            Assert.Contains($"{report.Score}/100", text);
            Assert.All(report.Findings, f => Assert.Contains(f.Title, text));
            Assert.All(report.Sections.SelectMany(s => s.Groups).SelectMany(g => g.Rows), r =>
            {
                Assert.Contains(r.Label, text);
                Assert.Contains(r.Value, text);
            });
        }
        finally { File.Delete(path); }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void PdfExport_WritesSeveralPages(bool withLogo)
    {
        // The test runs once with the app icon as the logo and once without one, to cover both
        // layouts.
        var logo = withLogo ? File.ReadAllBytes(RepoFile("src/Assets/AppIcon.png")) : null;
        var path = Path.Combine(Path.GetTempPath(), $"pcinfo-{Guid.NewGuid()}.pdf");
        try
        {
            // LongReport adds enough rows and findings to overflow one page, and the test asserts
            // more than one page.
            PdfExporter.Save(Sample.LongReport(), path, logo);
            using var pdf = PdfReader.Open(path, PdfDocumentOpenMode.Import);
            Assert.True(pdf.PageCount > 1);
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public async Task Collect_RefreshBuildsThisMachinesReport()
    {
        var busy = new List<(bool Busy, string Message)>();
        var failed = new List<string>();
        // The lock guards against BusyChanged being raised from more than one thread during
        // collection.
        void OnBusy(bool b, string m) { lock (busy) busy.Add((b, m)); }
        void OnFailed(string m) => failed.Add(m);
        ReportStore.BusyChanged += OnBusy;
        ReportStore.Failed += OnFailed;
        try
        {
            await ReportStore.RefreshAsync();
            // Progress lines are posted; give the last of them time to arrive.
            await Task.Delay(200);
        }
        finally
        {
            ReportStore.BusyChanged -= OnBusy;
            ReportStore.Failed -= OnFailed;
        }

        Assert.Empty(failed);
        Assert.False(ReportStore.IsBusy);
        // A (false, "") entry marks the end of the busy state.
        Assert.Contains((false, ""), busy);
        Assert.Contains(busy, b => b.Busy && b.Message == "Läser processor…");
        var report = ReportStore.Current!;
        Assert.Equal(Environment.MachineName, report.ComputerName);
        // Only the first seven keys are fixed. A real machine may add further sections after them.
        Assert.Equal(["system", "cpu", "gpu", "ram", "storage", "security", "network"], report.Sections.Take(7).Select(s => s.Key));
    }

    [Fact]
    public void Settings_SavedValuesComeBackAtNextStart()
    {
        var file = Path.Combine(AppInfo.DataFolder, "settings.json");
        // The existing settings file is saved so the finally block can restore it, or delete the
        // file when there was none before.
        var before = File.Exists(file) ? File.ReadAllText(file) : null;
        // Reflection reaches the private static cache. Setting it to null makes the next Current
        // read from disk, which simulates a fresh start.
        var cached = typeof(AppSettings).GetField("_current", BindingFlags.NonPublic | BindingFlags.Static)!;
        try
        {
            AppSettings.Current.ReportFolder = "/tmp/rapporter";
            AppSettings.Current.UpdateUrl = "http://localhost:1/version.json";
            AppSettings.Current.Save();

            cached.SetValue(null, null);
            Assert.Equal("/tmp/rapporter", AppSettings.Current.ReportFolder);
            Assert.Equal("http://localhost:1/version.json", AppSettings.Current.UpdateUrl);
        }
        finally
        {
            if (before is null) File.Delete(file); else File.WriteAllText(file, before);
            cached.SetValue(null, null);
        }
    }

    /// <summary>
    /// CallerFilePath gives this source file's path at compile time. Two levels up from its folder
    /// is the repository root.
    /// </summary>
    internal static string RepoFile(string relative, [CallerFilePath] string here = "")
        => Path.Combine(Path.GetDirectoryName(here)!, "..", "..", relative);
}
