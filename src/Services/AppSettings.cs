using System.IO;
using System.Text.Json;

namespace PcInfo.Services;

/// <summary>Inställningar som sparas mellan körningar, som JSON i programmets datamapp.</summary>
public sealed class AppSettings
{
    private static string FilePath => Path.Combine(AppInfo.DataFolder, "settings.json");
    private static AppSettings? _current;

    /// <summary>Read on first use; a missing or unreadable file gives empty settings.</summary>
    public static AppSettings Current => _current ??= Load();

    public string ReportFolder { get; set; } = "";
    public string UpdateUrl { get; set; } = "";

    private static AppSettings Load()
    {
        try { return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(FilePath)) ?? new(); }
        catch { return new(); }
    }

    public void Save()
    {
        Directory.CreateDirectory(AppInfo.DataFolder);
        File.WriteAllText(FilePath, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
    }
}
