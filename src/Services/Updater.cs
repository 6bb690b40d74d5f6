/*
 * Finds out whether a newer release exists, downloads its installer and launches it. CheckAsync
 * walks Sources in order (a URL from the settings alone, otherwise the own version file and then
 * the GitHub latest-release API) and returns the answer of the first source that does not throw,
 * where null means nothing newer. CheckSourceAsync reads either JSON shape into an UpdateInfo,
 * keeps only https download links and compares versions through IsNewer and Parse. DownloadAsync
 * empties the download folder, streams the file into it with progress and rejects a small or
 * non-"MZ" file. InstallAndExit saves settings, starts that file and ends the process.
 */
using System.IO;
using System.Net.Http;
using System.Text.Json;

namespace PcInfo.Services;

/// <summary>
/// One release found by CheckSourceAsync; Version and DownloadUrl must be given when it is created.
/// </summary>
public sealed class UpdateInfo
{
    public required string Version { get; init; }
    public required string DownloadUrl { get; init; }
    public string Notes { get; init; } = "";
    public string PageUrl { get; init; } = "";
}

/// <summary>
/// Kollar senaste version och installerar en ersättning.
///
/// Två källor, i tur och ordning:
///   1. version.json på vår egen webbplats — den vi publicerar själva.
///   2. GitHub Releases — reserv om den första inte går att läsa.
/// En adress i inställningarna ersätter båda.
/// </summary>
public static class Updater
{
    public const string GitHubLatest =
        "https://api.github.com/repos/mitetra-droid/PcInfo/releases/latest";
    public const string RalroDex =
        "https://ralrodex.se/program/pcinfo/version.json";
    /// <summary>
    /// A GitHub asset is picked only if its name starts with this text and ends with ".exe",
    /// ignoring case.
    /// </summary>
    private const string SetupPrefix = "PcInfo-Setup";

    /// <summary>
    /// DownloadAsync writes here and RemoveDownloads empties the same folder.
    /// </summary>
    private static string DownloadFolder =>
        Path.Combine(AppInfo.DataFolder, "uppdatering");

    /// <summary>Ordningen som ska prövas. Den egna källan först.</summary>
    private static IEnumerable<string> Sources
    {
        get
        {
            // A non-blank address from the settings is trimmed and tried alone; yield break keeps
            // the two built-in sources from being tried after it.
            if (!string.IsNullOrWhiteSpace(AppSettings.Current.UpdateUrl))
            {
                yield return AppSettings.Current.UpdateUrl.Trim();
                yield break;
            }
            yield return RalroDex;
            yield return GitHubLatest;
        }
    }

    private static HttpClient CreateClient(TimeSpan timeout)
    {
        // A new client per call, each with its own timeout, sending a User-Agent built from the
        // program name and the running version.
        var http = new HttpClient { Timeout = timeout };
        http.DefaultRequestHeaders.UserAgent.Add(
            new System.Net.Http.Headers.ProductInfoHeaderValue("PcInfo", AppInfo.Version));
        return http;
    }

    /// <summary>
    /// "v1.4.0" against "1.3.9" parses to 1.4.0 and 1.3.9, so the result is true; equal versions
    /// give false.
    /// </summary>
    public static bool IsNewer(string candidate, string current)
        => Parse(candidate) > Parse(current);

    private static Version Parse(string v)
    {
        // Strips a leading v and cuts at the first '-', '+' or space, so "v2.1.0-beta" becomes
        // 2.1.0; text that still won't parse becomes 0.0 and never counts as newer.
        v = v.Trim().TrimStart('v', 'V');
        var cut = v.IndexOfAny(['-', '+', ' ']);
        if (cut >= 0) v = v[..cut];
        return Version.TryParse(v, out var ver) ? ver : new Version(0, 0);
    }

    public static async Task<UpdateInfo?> CheckAsync(CancellationToken ct = default)
    {
        // Keeps the latest failure only so its message can go into the final error.
        Exception? last = null;
        foreach (var source in Sources)
        {
            try
            {
                // The first source that does not throw ends the loop, even when it returns null;
                // only an exception moves on to the next source.
                return await CheckSourceAsync(source, ct);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // Only a cancellation the caller asked for is rethrown; an
                // OperationCanceledException from an HttpClient timeout falls to the next catch
                // and the next source is tried.
                throw;
            }
            catch (Exception ex)
            {
                last = ex;
            }
        }
        // Reached only after every source threw.
        throw new InvalidOperationException(
            "Ingen versionsinformation kunde hämtas. " + last?.Message);
    }

    private static async Task<UpdateInfo?> CheckSourceAsync(string source, CancellationToken ct)
    {
        using var http = CreateClient(TimeSpan.FromSeconds(20));
        // Appending t with the current tick count makes each request URL unique so a cached copy
        // is not returned; '&' is used when the address already has a query.
        using var resp = await http.GetAsync(
            source + (source.Contains('?') ? "&" : "?") + "t=" + DateTime.UtcNow.Ticks, ct);
        // A 404 throws so that CheckAsync tries the next source instead of returning null.
        if (resp.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            // Ingen publicerad version där ännu — nästa källa prövas.
            throw new InvalidOperationException("Versionsfilen finns inte (än).");
        }
        resp.EnsureSuccessStatusCode();
        var json = await resp.Content.ReadAsStringAsync(ct);

        using var doc = JsonDocument.Parse(json);
        var root = doc.RootElement;

        UpdateInfo info;
        // A tag_name property marks the GitHub response shape; anything else is read as the own
        // format.
        if (root.TryGetProperty("tag_name", out var tag))
        {
            // GitHub-format: taggen + nedladdningslänkarna
            string? url = null;
            if (root.TryGetProperty("assets", out var assets))
                foreach (var a in assets.EnumerateArray())
                {
                    var name = a.GetProperty("name").GetString() ?? "";
                    if (name.StartsWith(SetupPrefix, StringComparison.OrdinalIgnoreCase)
                        && name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                    {
                        url = a.GetProperty("browser_download_url").GetString();
                        break;
                    }
                }
            // No matching installer asset gives null, which CheckAsync returns as "nothing newer"
            // without trying another source.
            if (url is null) return null;
            info = new UpdateInfo
            {
                Version = (tag.GetString() ?? "").TrimStart('v'),
                DownloadUrl = url,
                Notes = root.TryGetProperty("body", out var b) ? b.GetString() ?? "" : "",
                PageUrl = root.TryGetProperty("html_url", out var h) ? h.GetString() ?? "" : "",
            };
        }
        else
        {
            // Eget format: { "version", "url", "notes", "page" }
            info = new UpdateInfo
            {
                Version = root.GetProperty("version").GetString() ?? "",
                DownloadUrl = root.GetProperty("url").GetString() ?? "",
                Notes = root.TryGetProperty("notes", out var n) ? n.GetString() ?? "" : "",
                PageUrl = root.TryGetProperty("page", out var p) ? p.GetString() ?? "" : "",
            };
        }
        // Only an https link is accepted; an empty, http or file link gives null.
        if (string.IsNullOrEmpty(info.DownloadUrl)
            || !info.DownloadUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            return null;   // bara https, aldrig http eller filsystemet
        // Compared with the running program's version, so an equal or older release gives null.
        return IsNewer(info.Version, AppInfo.Version) ? info : null;
    }

    /// <summary>
    /// Laddar ner installationsfilen. Filen kontrolleras: en svarssida som
    /// inte är ett exe kasseras. Innan nedladdningen tas eventuella
    /// tidigare filer i uppdateringsmappen bort.
    /// </summary>
    public static async Task<string> DownloadAsync(
        UpdateInfo info, IProgress<(double Fraction, string Status)> progress, CancellationToken ct)
    {
        // The folder is created before RemoveDownloads, and old installers are removed before the
        // new file is written.
        Directory.CreateDirectory(DownloadFolder);
        RemoveDownloads();
        var file = Path.Combine(DownloadFolder, $"PcInfo-Setup-{info.Version}.exe");

        using var http = CreateClient(TimeSpan.FromMinutes(30));
        // ResponseHeadersRead lets the body stream to disk instead of being buffered; total is -1
        // when the server sends no length.
        using var resp = await http.GetAsync(info.DownloadUrl, HttpCompletionOption.ResponseHeadersRead, ct);
        resp.EnsureSuccessStatusCode();
        var total = resp.Content.Headers.ContentLength ?? -1;

        await using (var src = await resp.Content.ReadAsStreamAsync(ct))
        await using (var dst = File.Create(file))
        {
            var buffer = new byte[64 * 1024];
            long read = 0;
            var sw = System.Diagnostics.Stopwatch.StartNew();
            int n;
            while ((n = await src.ReadAsync(buffer, ct)) > 0)
            {
                await dst.WriteAsync(buffer.AsMemory(0, n), ct);
                read += n;
                // Progress is reported at most about every 150 ms: 25 MB read of 100 MB gives
                // fraction 0.25, and an unknown length gives fraction 0 with only the megabytes
                // read.
                if (sw.ElapsedMilliseconds > 150)
                {
                    sw.Restart();
                    var mb = read / 1048576.0;
                    progress.Report(total > 0
                        ? ((double)read / total, $"Laddar ner … {mb:0} av {total / 1048576.0:0} MB")
                        : (0, $"Laddar ner … {mb:0} MB"));
                }
            }
        }

        // Portabel .exe och installerare är båda PE-filer som börjar med "MZ".
        // En HTML-felsida ska inte startas upp.
        var head = new byte[2];
        {
            // The block closes the file before its length is checked and before it may be deleted.
            await using var f = File.OpenRead(file);
            await f.ReadAsync(head, ct);
        }
        // A file under 1,000,000 bytes, or one whose first two bytes are not "MZ", is deleted and
        // the download fails.
        if (new FileInfo(file).Length < 1_000_000 || head[0] != 'M' || head[1] != 'Z')
        {
            File.Delete(file);
            throw new InvalidOperationException("Filen som laddades ner är inte en installationsfil.");
        }

        progress.Report((1, "Klart"));
        return file;
    }

    /// <summary>Tömmer uppdateringsmappen. Filer som används lämnas kvar.</summary>
    public static void RemoveDownloads()
    {
        try
        {
            if (!Directory.Exists(DownloadFolder)) return;
            foreach (var file in Directory.GetFiles(DownloadFolder))
            {
                // A file that cannot be deleted is left in place and the loop goes on with the
                // rest.
                try { File.Delete(file); } catch { /* ligger den och används rörs den inte */ }
            }
        }
        catch { }
    }

    /// <summary>Startar installationen tyst och avslutar. Inställningarna sparas först.</summary>
    public static void InstallAndExit(string setupFile)
    {
        // Settings are saved first because Environment.Exit ends the process right after the
        // installer starts.
        AppSettings.Current.Save();
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(setupFile)
        {
            UseShellExecute = true,
            Arguments = "/SILENT /SUPPRESSMSGBOXES /NORESTART /CLOSEAPPLICATIONS",
        });
        // Exits with code 0 without waiting for the installer.
        Environment.Exit(0);
    }
}
