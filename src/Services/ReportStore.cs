/*
 * Keeps one shared report and refreshes it in the background, handing callers during a refresh the
 * task already running; events report busy state, progress, a new report or a failure message.
 */
using PcInfo.Models;

namespace PcInfo.Services;

/// <summary>Delad rapport. Bakgrundskörd med BusyChanged.</summary>
public static class ReportStore
{
    public static PcReport? Current { get; private set; }
    private static Task? _running;
    public static bool IsBusy => _running is { IsCompleted: false };

    public static event Action? Changed;
    public static event Action<bool, string>? BusyChanged;
    public static event Action<string>? Failed;

    public static Task RefreshAsync()
    {
        // A call made while busy joins the running refresh instead of starting a second one.
        if (IsBusy) return _running!;
        _running = RunAsync();
        return _running;
    }

    private static async Task RunAsync()
    {
        BusyChanged?.Invoke(true, "Samlar in information…");
        try
        {
            Current = await ReportBuilder.CreateAsync(new Progress<string>(m => BusyChanged?.Invoke(true, m)));
            Changed?.Invoke();
        }
        catch (Exception ex) { Failed?.Invoke(ex.Message); }
        finally { BusyChanged?.Invoke(false, ""); }
    }
}
