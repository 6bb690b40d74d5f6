/*
 * Runs WMI queries against named namespaces and reads properties from the results, turning
 * failures into defaults instead of exceptions. Query catches any error and returns an empty list,
 * so callers cannot tell a failed query from one with no rows. The typed readers all go through
 * Raw, which yields null for a null object or an unreadable property. Each reader maps that null
 * to "", 0 or null.
 */
using System.Management;

namespace PcInfo.Infrastructure;

/// <summary>WMI helpers with null-safe conversions.</summary>
public static class Wmi
{
    public const string Cimv2    = @"root\cimv2";
    public const string Storage  = @"root\Microsoft\Windows\Storage";
    public const string Defender = @"root\Microsoft\Windows\Defender";
    public const string SecurityCenter = @"root\SecurityCenter2";
    public const string RootWmi  = @"root\wmi";

    public static List<ManagementBaseObject> Query(string query, string scope = Cimv2, int timeoutSeconds = 15)
    {
        try
        {
            // Timeout limits waits during enumeration. ToList fills the list before the searcher
            // and the result collection are disposed.
            var opt = new EnumerationOptions { Timeout = TimeSpan.FromSeconds(timeoutSeconds), ReturnImmediately = true };
            using var searcher = new ManagementObjectSearcher(new ManagementScope(scope), new ObjectQuery(query), opt);
            using var results = searcher.Get();
            return results.Cast<ManagementBaseObject>().ToList();
        }
        catch { return new(); }
    }

    /// <summary>
    /// Null when the query fails or matches nothing. It always uses the default timeout.
    /// </summary>
    public static ManagementBaseObject? First(string query, string scope = Cimv2) => Query(query, scope).FirstOrDefault();

    public static object? Raw(ManagementBaseObject? o, string prop)
    {
        if (o is null) return null;
        // The indexer throws for a property name the object lacks, so an unknown name reads as
        // null.
        try { return o[prop]; } catch { return null; }
    }

    public static string Str(ManagementBaseObject? o, string prop) => Raw(o, prop)?.ToString()?.Trim() ?? "";
    public static long Long(ManagementBaseObject? o, string prop) { try { var v = Raw(o, prop); return v is null ? 0 : Convert.ToInt64(v); } catch { return 0; } }
    /// <summary>
    /// Large values are clamped, so 3000000000 becomes 2147483647. Values that cannot be converted
    /// give 0.
    /// </summary>
    public static int Int(ManagementBaseObject? o, string prop) { try { var v = Raw(o, prop); return v is null ? 0 : (int)Math.Min(int.MaxValue, Convert.ToInt64(v)); } catch { return 0; } }
    /// <summary>
    /// Like Int, but an absent or unconvertible value gives null, which keeps "missing" apart from
    /// zero.
    /// </summary>
    public static int? IntOrNull(ManagementBaseObject? o, string prop) { try { var v = Raw(o, prop); return v is null ? null : (int?)Math.Min(int.MaxValue, Convert.ToInt64(v)); } catch { return null; } }

    /// <summary>
    /// A value that cannot be converted to a boolean gives null, the same as an absent one.
    /// </summary>
    public static bool? Bool(ManagementBaseObject? o, string prop) { try { var v = Raw(o, prop); return v is null ? null : Convert.ToBoolean(v); } catch { return null; } }

    /// <summary>Parses a WMI datetime value. Returns null when the value is shorter than 14 characters or cannot be parsed.</summary>
    public static DateTime? Date(ManagementBaseObject? o, string prop)
    {
        var s = Str(o, prop);
        // Skips empty or truncated strings before they reach the converter.
        if (s.Length < 14) return null;
        try { return ManagementDateTimeConverter.ToDateTime(s); }
        catch { return null; }
    }
}
