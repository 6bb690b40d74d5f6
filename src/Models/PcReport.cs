/*
 * Holds one finished report and derives display values from it: the time and computer name come
 * from the raw data, the grade is a band of the score, and the counts and lookups scan the lists.
 */
namespace PcInfo.Models;

/// <summary>Helhetsbilden av datorn: sammanfattning + kategorier + iakttagelser + poäng.</summary>
public sealed class PcReport
{
    public required RawData Raw { get; init; }
    public required List<SummaryItem> Summary { get; init; }
    public required List<InfoSection> Sections { get; init; }
    public required List<Finding> Findings { get; init; }
    public required int Score { get; init; }

    public DateTime Created => Raw.Collected;
    public string ComputerName => Raw.Machine.ComputerName;

    /// <summary>
    /// Bands are checked from the top down, so 80 gives "Bra" and 39 gives "Dåligt".
    /// </summary>
    public string Grade => Score switch
    {
        >= 90 => "Utmärkt",
        >= 75 => "Bra",
        >= 60 => "Godkänt",
        >= 40 => "Behöver åtgärdas",
        _ => "Dåligt"
    };

    public int Count(Severity s) => Findings.Count(f => f.Severity == s);

    public InfoSection? Section(string key) => Sections.FirstOrDefault(s => s.Key == key);
}
