/*
 * Turns raw numbers, dates, durations and severities into short Swedish display strings, all
 * formatted with the sv-SE culture so decimals use a comma. Sizes and speeds return a dash for
 * zero or negative input, and null dates and durations return an empty string.
 */
using System.Globalization;

namespace PcInfo.Infrastructure;

/// <summary>Visnings-formatering, konsekvent svensk ("Ja"/"Nej", mellanslag runt enhet).</summary>
public static class Format
{
    public static readonly CultureInfo Sv = CultureInfo.GetCultureInfo("sv-SE");

    public static string Bytes(long bytes)
    {
        if (bytes <= 0) return "–";
        string[] units = ["B", "kB", "MB", "GB", "TB", "PB"];
        double value = bytes;
        int i = 0;
        // Divides by 1024 until the value is below 1024 or the last unit is reached, so 1 572 864
        // becomes 1.5 with i = 2, giving "1,5 MB"; anything past PB stays in PB.
        while (value >= 1024 && i < units.Length - 1) { value /= 1024; i++; }
        // Plain bytes get no decimals, and values of 100 or more drop the decimal, so 150.3 shows
        // as "150 GB" while 15.3 shows as "15,3 GB".
        string fmt = i == 0 ? "0" : (value >= 100 ? "0" : "0.#");
        return value.ToString(fmt, Sv) + " " + units[i];
    }

    public static string DiskSize(long bytes)
    {
        if (bytes <= 0) return "–";
        // Uses decimal units (1e9) rather than 1024, so 500 107 862 016 bytes gives "500 GB" and
        // 2e12 gives "2 TB".
        double gb = bytes / 1e9;
        return gb < 1000 ? gb.ToString("0", Sv) + " GB" : (gb / 1000).ToString("0.#", Sv) + " TB";
    }

    public static string Mhz(int mhz)
    {
        if (mhz <= 0) return "–";
        return mhz >= 1000 ? (mhz / 1000.0).ToString("0.00", Sv) + " GHz" : $"{mhz} MHz";
    }

    public static string Percent(double p) => p.ToString("0", Sv) + " %";

    public static string Date(DateTime? d) => d is null ? "" : d.Value.ToString("yyyy-MM-dd", Sv);

    public static string DateAndTime(DateTime? d) => d is null ? "" : d.Value.ToString("yyyy-MM-dd HH:mm", Sv);

    public static string Duration(TimeSpan? t)
    {
        if (t is null) return "";
        var ts = t.Value;
        // Truncates TotalDays and adds the remaining hours, so 1 day 5 h 30 min gives "1 d 5 h"
        // and the minutes are dropped.
        if (ts.TotalDays >= 1) return $"{(int)ts.TotalDays} d {ts.Hours} h";
        if (ts.TotalHours >= 1) return $"{ts.Hours} h {ts.Minutes} min";
        return $"{ts.Minutes} min";
    }

    /// <summary>Hur gammal ett datum är, t.ex. "3 dagar sedan".</summary>
    public static string Age(DateTime? d)
    {
        if (d is null) return "";
        double days = (DateTime.Now - d.Value).TotalDays;
        if (days < 1) return "idag";
        if (days < 60) return $"{(int)days} dagar sedan";
        // Months are approximated as 30.4 days, so 100 days gives "3 månader sedan"; from 730 days
        // on, 800 days gives "2,2 år sedan".
        if (days < 730) return $"{(int)(days / 30.4)} månader sedan";
        return (days / 365.25).ToString("0.#", Sv) + " år sedan";
    }

    public static string YesNo(bool? b, string yes = "Ja", string no = "Nej", string unknown = "Okänt")
        => b is null ? unknown : (b.Value ? yes : no);

    public static string LinkSpeed(long bitsPerSecond)
    {
        if (bitsPerSecond <= 0) return "–";
        if (bitsPerSecond >= 1_000_000_000) return (bitsPerSecond / 1e9).ToString("0.#", Sv) + " Gbit/s";
        if (bitsPerSecond >= 1_000_000) return (bitsPerSecond / 1e6).ToString("0.#", Sv) + " Mbit/s";
        return (bitsPerSecond / 1e3).ToString("0.#", Sv) + " kbit/s";
    }

    public static string Mac(string raw)
    {
        if (string.IsNullOrEmpty(raw) || raw.Length < 12) return "";
        // Splits the string into two-character pairs joined by dashes, so "001A2B3C4D5E" becomes
        // "00-1A-2B-3C-4D-5E"; an odd trailing character is dropped.
        return string.Join("-", Enumerable.Range(0, raw.Length / 2).Select(i => raw.Substring(i * 2, 2)));
    }

    public static string SeverityText(Models.Severity s) => s switch
    {
        Models.Severity.Good => "Bra",
        Models.Severity.Info => "Tips",
        Models.Severity.Warning => "Varning",
        Models.Severity.Critical => "Allvarligt",
        _ => ""
    };

    public static string SeverityHex(Models.Severity s) => s switch
    {
        Models.Severity.Good => "#10B981",
        Models.Severity.Info => "#3B82F6",
        Models.Severity.Warning => "#F59E0B",
        Models.Severity.Critical => "#EF4444",
        _ => "#6B7280"
    };

    /// <summary>
    /// Same thresholds as Ui.ScoreBrush: 75 and up green, 50–74 amber, below 50 red.
    /// </summary>
    public static string ScoreHex(int score) => score >= 75 ? "#10B981" : score >= 50 ? "#F59E0B" : "#EF4444";
}
