namespace PcInfo.Models;

/// <summary>
/// Allvarlighetsgrad för fynd och markerade rader. Analyzer sorts by the numeric value, so Info,
/// Warning and Critical must stay in rising order.
/// </summary>
public enum Severity
{
    None,
    Good,
    Info,
    Warning,
    Critical,
}
