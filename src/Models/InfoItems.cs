namespace PcInfo.Models;

/// <summary>En rad i en punkt-lista i GUI:t (formaterad text, ev. statusprick).</summary>
public sealed record InfoRow(string Label, string Value, Severity? Mark = null);

/// <summary>En boxad grupp av rader (visas som ett kort).</summary>
public sealed class InfoGroup
{
    public InfoGroup(string title, string subtitle = "") { Title = title; Subtitle = subtitle; }

    public string Title { get; }
    public string Subtitle { get; }
    /// <summary>
    /// The list is exposed directly, so rows added here bypass the blank-value filter in Add.
    /// </summary>
    public List<InfoRow> Rows { get; } = new();

    /// <summary>Procent 0–100 som ska visas som en stapel (valfritt).</summary>
    public double? Usage { get; set; }
    public string UsageText { get; set; } = "";

    public InfoGroup Add(string label, string value, Severity? mark = null)
    {
        // Null or whitespace-only values are dropped and kept values are trimmed. Returning this
        // allows calls to be chained.
        if (!string.IsNullOrWhiteSpace(value)) Rows.Add(new InfoRow(label, value.Trim(), mark));
        return this;
    }
}

/// <summary>Kategori i navigeringen (Hårdvara, Operativsystem, …).</summary>
public sealed class InfoSection
{
    public InfoSection(string key, string title, string description, string icon)
    {
        Key = key; Title = title; Description = description; Icon = icon;
    }

    public string Key { get; }
    public string Title { get; }
    public string Description { get; }
    public string Icon { get; }
    public List<InfoGroup> Groups { get; } = new();
}

/// <summary>Översiktskort högst upp (Processor, Minne, Disk, …).</summary>
public sealed record SummaryItem(string Key, string Label, string Value, string Sub);
