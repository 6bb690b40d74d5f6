/*
 * Checks the Swedish display strings of the Format helpers at their edge cases. Zero shows a dash,
 * units change with size and use a decimal comma, a MAC string too short gives an empty result,
 * and ages and durations are cut to their larger units.
 */
using PcInfo.Infrastructure;

namespace PcInfo.Tests;

/// <summary>The Swedish display forms at their edges.</summary>
public class FormatTests
{
    /// <summary>
    /// Bytes uses binary steps: 1536 / 1024 = 1.5 gives "1,5 kB", and 161,061,274 / 1,048,576 ≈
    /// 153.6 is shown as a whole "154 MB".
    /// </summary>
    [Theory]
    [InlineData(0, "–")]
    [InlineData(1023, "1023 B")]
    [InlineData(1536, "1,5 kB")]
    [InlineData(161_061_274, "154 MB")]
    public void Bytes(long value, string expected) => Assert.Equal(expected, Format.Bytes(value));

    /// <summary>
    /// DiskSize uses decimal steps, unlike Bytes: 512,000,000,000 / 10^9 = 512 GB.
    /// </summary>
    [Theory]
    [InlineData(0, "–")]
    [InlineData(512_000_000_000, "512 GB")]
    [InlineData(2_000_000_000_000, "2 TB")]
    public void DiskSize(long value, string expected) => Assert.Equal(expected, Format.DiskSize(value));

    /// <summary>
    /// Twelve hex digits are split into dashed pairs, while six digits give an empty string rather
    /// than a partial address.
    /// </summary>
    [Theory]
    [InlineData("001A2B3C4D5E", "00-1A-2B-3C-4D-5E")]
    [InlineData("001A2B", "")]
    public void Mac(string raw, string expected) => Assert.Equal(expected, Format.Mac(raw));

    /// <summary>
    /// Ages are measured back from DateTime.Now. 800 days / 365 ≈ 2.19 is shown as "2,2 år".
    /// </summary>
    [Theory]
    [InlineData(0.5, "idag")]
    [InlineData(10, "10 dagar sedan")]
    [InlineData(90, "2 månader sedan")]
    [InlineData(800, "2,2 år sedan")]
    public void Age(double days, string expected) => Assert.Equal(expected, Format.Age(DateTime.Now.AddDays(-days)));

    /// <summary>
    /// 27·60+40 = 1660 minutes is 1 d 3 h 40 min, and the expected "1 d 3 h" shows that minutes are
    /// dropped once days appear.
    /// </summary>
    [Theory]
    [InlineData(5, "5 min")]
    [InlineData(90, "1 h 30 min")]
    [InlineData(27 * 60 + 40, "1 d 3 h")]
    public void Duration(int minutes, string expected) => Assert.Equal(expected, Format.Duration(TimeSpan.FromMinutes(minutes)));

    /// <summary>
    /// Link speeds use decimal steps: 2,500,000,000 bits is "2,5 Gbit/s".
    /// </summary>
    [Theory]
    [InlineData(0, "–")]
    [InlineData(54_000, "54 kbit/s")]
    [InlineData(100_000_000, "100 Mbit/s")]
    [InlineData(2_500_000_000, "2,5 Gbit/s")]
    public void LinkSpeed(long bits, string expected) => Assert.Equal(expected, Format.LinkSpeed(bits));
}
