/*
 * Tests Updater against a local HttpListener that serves fixed bodies by path. Each check first
 * points the shared AppSettings.Current.UpdateUrl at one path. The paths cover a manifest in the
 * app's own format, a GitHub release, an older version, a plain-http download link, a binary
 * starting with "MZ" and a large HTML page. Any other path gets a 404 with an empty body. xUnit
 * constructs the class once per test, so the constructor starts a fresh listener each time.
 * Dispose restores the saved URL and closes the listener.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using PcInfo.Services;

namespace PcInfo.Tests;

/// <summary>The update job as the window runs it, against a version source on this machine.</summary>
public sealed class UpdaterTests : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly string _base;
    /// <summary>
    /// The URL is captured before any test changes it, so Dispose can put it back.
    /// </summary>
    private readonly string _savedUrl = AppSettings.Current.UpdateUrl;

    public UpdaterTests()
    {
        // Binding to port 0 lets the operating system choose a free port. Stopping the probe
        // releases that port for HttpListener.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _base = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(_base);
        _listener.Start();
        // The serve loop runs in the background and is not awaited.
        _ = Task.Run(Serve);
    }

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext ctx;
            // GetContextAsync throws once Dispose closes the listener, and that throw ends the
            // loop.
            try { ctx = await _listener.GetContextAsync(); } catch { return; }
            byte[] body = ctx.Request.Url!.AbsolutePath switch
            {
                "/own.json" => Json("""{"version":"9.0.0","url":"https://example.invalid/PcInfo-Setup-9.0.0.exe","notes":"Nytt"}"""),
                "/github.json" => Json("""{"tag_name":"v9.1.0","body":"Rättelser","assets":[{"name":"notes.txt","browser_download_url":"https://example.invalid/n"},{"name":"PcInfo-Setup-9.1.0.exe","browser_download_url":"https://example.invalid/s.exe"}]}"""),
                "/old.json" => Json("""{"version":"0.9.0","url":"https://example.invalid/PcInfo-Setup-0.9.0.exe"}"""),
                "/http.json" => Json("""{"version":"9.0.0","url":"http://example.invalid/PcInfo-Setup-9.0.0.exe"}"""),
                "/setup.exe" => [(byte)'M', (byte)'Z', .. new byte[1_200_000]],
                "/page.html" => Encoding.UTF8.GetBytes("<html>" + new string(' ', 1_200_000) + "</html>"),
                _ => [],
            };
            // An empty body doubles as the not-found marker.
            ctx.Response.StatusCode = body.Length == 0 ? 404 : 200;
            await ctx.Response.OutputStream.WriteAsync(body);
            ctx.Response.Close();
        }
    }

    private static byte[] Json(string s) => Encoding.UTF8.GetBytes(s);

    /// <summary>
    /// This changes process-wide settings, which is one reason tests must not run in parallel.
    /// </summary>
    private Task<UpdateInfo?> Check(string path)
    {
        AppSettings.Current.UpdateUrl = _base + path;
        return Updater.CheckAsync();
    }

    [Fact]
    public async Task Check_ReadsBothFormatsAndRefusesOldOrPlainHttp()
    {
        var own = await Check("own.json");
        Assert.Equal(("9.0.0", "https://example.invalid/PcInfo-Setup-9.0.0.exe", "Nytt"), (own!.Version, own.DownloadUrl, own.Notes));
        var github = await Check("github.json");
        // The leading "v" is stripped from the tag. The .exe asset is chosen even though notes.txt
        // is listed first.
        Assert.Equal(("9.1.0", "https://example.invalid/s.exe"), (github!.Version, github.DownloadUrl));
        Assert.Null(await Check("old.json"));
        Assert.Null(await Check("http.json"));
        // A 404 from the version source must surface as InvalidOperationException, not as a null
        // result.
        await Assert.ThrowsAsync<InvalidOperationException>(() => Check("missing.json"));
    }

    [Fact]
    public async Task Download_KeepsAnInstallerAndDiscardsAnythingElse()
    {
        var progress = new Progress<(double, string)>();
        var file = await Updater.DownloadAsync(new UpdateInfo { Version = "9.0.0", DownloadUrl = _base + "setup.exe" }, progress, default);
        // The served body is 1,200,002 bytes beginning with "MZ", and the saved file must keep
        // both its size and its header.
        Assert.True(new FileInfo(file).Length >= 1_000_000);
        Assert.Equal("MZ"u8.ToArray(), File.ReadAllBytes(file)[..2]);

        var page = new UpdateInfo { Version = "9.0.1", DownloadUrl = _base + "page.html" };
        await Assert.ThrowsAsync<InvalidOperationException>(() => Updater.DownloadAsync(page, progress, default));
        // The test expects the HTML download to be rejected and the folder that received the first
        // installer to end up with no files at all.
        Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(file)!));
    }

    public void Dispose()
    {
        AppSettings.Current.UpdateUrl = _savedUrl;
        _listener.Close();
    }
}
