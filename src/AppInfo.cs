using System.IO;
using System.Reflection;

namespace PcInfo;

/// <summary>Programmets namn, version och datamapp.</summary>
public static class AppInfo
{
    public const string Name = "PcInfo";

    /// <summary>Three parts (e.g. "1.0.0"), as Updater compares and sends it.</summary>
    public static string Version { get; } =
        (Assembly.GetExecutingAssembly().GetName().Version ?? new Version(1, 0, 0)).ToString(3);

    public static string DisplayVersion => "v" + Version;

    /// <summary>%LOCALAPPDATA%\PcInfo, the folder TaskbarIcon already writes to.</summary>
    public static string DataFolder { get; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Name);
}
