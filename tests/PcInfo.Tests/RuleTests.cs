/*
 * Checks single Analyzer rules in isolation. Each case starts from a default RawData, sets only
 * the fields a rule reads, and inspects the findings. Find matches titles by substring and returns
 * the first match's severity, or null when nothing matches, so null means "no such finding".
 * Several cases assert an empty list or exactly one finding, which pins down that untouched
 * default data produces no findings of its own. WindowsSupport and Score are called directly with
 * hand-built inputs.
 */
using PcInfo.Models;
using PcInfo.Services;
using static PcInfo.Tests.Sample;

namespace PcInfo.Tests;

/// <summary>The rules that judging rests on, related cases grouped.</summary>
public class RuleTests
{
    /// <summary>
    /// Returns only the first matching finding's severity, so a second match with another severity
    /// would go unnoticed.
    /// </summary>
    private static Severity? Find(List<Finding> findings, string title) =>
        findings.FirstOrDefault(f => f.Title.Contains(title))?.Severity;

    // Every end date used here lies in the past, so the outcome does not move with today's date.
    [Theory]
    [InlineData("ServerStandard", 20348, Analyzer.SupportStatus.Unknown, null)]
    [InlineData("EnterpriseS", 19044, Analyzer.SupportStatus.Unknown, null)]
    [InlineData("Professional", 19045, Analyzer.SupportStatus.Ended, "2025-10-14")]
    [InlineData("Professional", 26300, Analyzer.SupportStatus.Supported, null)]
    [InlineData("Professional", 22621, Analyzer.SupportStatus.Ended, "2024-10-08")]
    [InlineData("Enterprise", 22621, Analyzer.SupportStatus.Ended, "2025-10-14")]
    [InlineData("Education", 22700, Analyzer.SupportStatus.Ended, "2026-11-10")]
    public void WindowsSupport(string edition, int build, Analyzer.SupportStatus status, string? end)
    {
        // Server and EnterpriseS editions give Unknown with no end date. Build 22621 ends on
        // different dates for Professional and Enterprise, so the end date depends on the edition
        // as well as the build. Build 26300 counts as Supported with no end date.
        var info = Analyzer.WindowsSupport(new MachineData { OsEdition = edition, BuildNumber = build });
        Assert.Equal(status, info.Status);
        // DateTime.Parse of a date-only string gives midnight, and End is compared against it
        // exactly.
        Assert.Equal(end is null ? null : DateTime.Parse(end), info.End);
    }

    [Fact]
    public void Score_TakesPointsPerSeverityAndStopsAtZero()
    {
        Finding F(Severity s) => new(s, "", "", "");
        // Good costs nothing: 100 − 15 − 7 − 2 = 76.
        Assert.Equal(100 - 15 - 7 - 2, Analyzer.Score([F(Severity.Critical), F(Severity.Warning), F(Severity.Info), F(Severity.Good)]));
        // Seven criticals would give 100 − 105 = −5, and the expected 0 shows the score is
        // clamped.
        Assert.Equal(0, Analyzer.Score(Enumerable.Repeat(F(Severity.Critical), 7).ToList()));
    }

    [Theory]
    [InlineData("DDR4", "DIMM", Severity.Warning)]
    [InlineData("DDR4", "Inlött", null)]
    [InlineData("LPDDR5", "", null)]
    public void Memory_OneModuleWarnsOfSingleChannelUnlessSoldered(string type, string form, Severity? expected)
    {
        // With a single 16 GiB module, a DIMM warns of single channel. A module marked "Inlött"
        // gives no such finding, and neither does LPDDR5 with an empty form factor.
        var f = Judge(r =>
        {
            r.Memory.Total = 16 * GiB;
            r.Memory.Modules.Add(new MemoryModule { Capacity = 16 * GiB, Type = type, FormFactor = form });
        });
        Assert.Equal(expected, Find(f, "enkelkanal"));
    }

    [Fact]
    public void Memory_MixedSizesSlowModulesAndFreeSlots()
    {
        // 16 + 8 GiB matches the 24 GiB total. Two modules in four slots should give a Good
        // finding for free slots and an Info finding for mixed sizes.
        var f = Judge(r =>
        {
            r.Memory.Total = 24 * GiB;
            r.Memory.Slots = 4;
            r.Memory.Modules.Add(new MemoryModule { Capacity = 16 * GiB, Speed = 3200, ConfiguredSpeed = 2933 });
            r.Memory.Modules.Add(new MemoryModule { Capacity = 8 * GiB, Speed = 3200, ConfiguredSpeed = 2400 });
        });
        Assert.Equal(Severity.Info, Find(f, "olika storlek"));
        // The detail names the lowest configured speed, 2400 from the second module, not the 2933
        // of the first.
        Assert.Equal("Modulerna klarar 3200 MT/s men körs i 2400 MT/s.", f.Single(x => x.Title.Contains("märkhastighet")).Detail);
        Assert.Equal(Severity.Good, Find(f, "Lediga minnesplatser"));
    }

    [Theory]
    [InlineData(true, 100, 8, Severity.Critical)]   // under the 10 GiB floor at 8 %
    [InlineData(false, 100, 8, Severity.Warning)]
    [InlineData(false, 100, 4, Severity.Critical)]
    [InlineData(false, 100, 20, null)]
    public void Storage_VolumeFreeSpace(bool system, long totalGiB, long freeGiB, Severity? expected)
    {
        // A system volume with 8 of 100 GiB free is Critical, but a non-system one at the same 8 %
        // is only a Warning. A non-system volume reaches Critical at 4 GiB, and 20 GiB gives
        // nothing.
        var f = Judge(r => r.Volumes.Add(new VolumeData { Letter = "C:", DriveType = "Lokal disk", IsSystem = system, Total = totalGiB * GiB, Free = freeGiB * GiB }));
        Assert.Equal(expected, f.SingleOrDefault()?.Severity);
    }

    [Fact]
    public void Storage_OnlyLocalDisksSmallSingleDiskAndUnhealthyDisks()
    {
        // A removable volume gives no findings even with 1 of 100 GiB free, because only local
        // disks are judged.
        Assert.Empty(Judge(r => r.Volumes.Add(new VolumeData { Letter = "E:", DriveType = "Flyttbar disk", Total = 100 * GiB, Free = GiB })));

        void SmallSystem(RawData r)
        {
            r.Disks.Add(new DiskData { Name = "SSD", MediaType = "SSD", Size = 256_000_000_000, IsSystemDisk = true });
            r.Volumes.Add(new VolumeData { Letter = "C:", DriveType = "Lokal disk", IsSystem = true, Total = 238 * GiB, Free = 40 * GiB });
        }
        // A lone 256 GB system SSD is flagged as small. Adding a 2 TB disk, as on the next line,
        // removes that finding.
        Assert.Equal(Severity.Info, Find(Judge(SmallSystem), "Liten systemdisk"));
        Assert.Null(Find(Judge(r => { SmallSystem(r); r.Disks.Add(new DiskData { Size = 2_000_000_000_000 }); }), "Liten systemdisk"));

        var f = Judge(r =>
        {
            // An unhealthy disk with HealthWarning set gives a Warning, and one without it gives a
            // Critical. Each title quotes the disk name.
            r.Disks.Add(new DiskData { Name = "A", IsHealthy = false, HealthWarning = true });
            r.Disks.Add(new DiskData { Name = "B", IsHealthy = false });
        });
        Assert.Equal(Severity.Warning, Find(f, "\"A\" rapporterar"));
        Assert.Equal(Severity.Critical, Find(f, "\"B\" rapporterar"));
    }

    [Fact]
    public void Security_ProtectionIsJudgedOnlyFromWhatWasRead()
    {
        // Defender on gives Good, and Defender left unread gives no finding at all. Defender off
        // gives Critical. Signatures 8 days old give a Warning, while 7 days old give nothing.
        Assert.Equal(Severity.Good, Find(Judge(r => r.Security.DefenderEnabled = true), "Virusskydd aktivt"));
        Assert.Empty(Judge(_ => { }));
        Assert.Equal(Severity.Critical, Find(Judge(r => r.Security.DefenderEnabled = false), "Inget aktivt virusskydd"));
        Assert.Equal(Severity.Warning, Find(Judge(r => { r.Security.DefenderEnabled = true; r.Security.SignatureAgeDays = 8; }), "inaktuella"));
        Assert.Null(Find(Judge(r => { r.Security.DefenderEnabled = true; r.Security.SignatureAgeDays = 7; }), "inaktuella"));
    }

    [Theory]
    [InlineData("WORKGROUP (arbetsgrupp)", true, false, false, null)]
    [InlineData("corp.example", true, false, false, "domän")]
    [InlineData("WORKGROUP (arbetsgrupp)", false, true, false, "privat")]
    [InlineData("WORKGROUP (arbetsgrupp)", false, true, true, null)]
    public void Security_Firewall(string domain, bool privateOn, bool domainOn, bool thirdParty, string? named)
    {
        var f = Judge(r =>
        {
            // The public profile is always on, so only the private and domain profiles vary
            // between cases.
            r.Machine.Domain = domain;
            (r.Security.FirewallPrivate, r.Security.FirewallPublic, r.Security.FirewallDomain) = (privateOn, true, domainOn);
            if (thirdParty) r.Security.FirewallProducts.Add("Annan brandvägg");
        });
        var warning = f.SingleOrDefault(x => x.Title == "Brandväggen är avstängd");
        // The detail's text after ": " with the final period trimmed is the name of the disabled
        // profile. The cases check four things. A workgroup machine ignores its domain profile. A
        // domain-joined machine with the domain profile off names "domän". A workgroup machine
        // with the private profile off names "privat". Any third-party firewall product suppresses
        // the warning.
        Assert.Equal(named, warning?.Detail.Split(": ")[1].TrimEnd('.'));
    }

    [Theory]
    [InlineData(false, 100_000_000, "192.0.2.1", Severity.Info)]
    [InlineData(false, 1_000_000_000, "192.0.2.1", null)]
    [InlineData(true, 54_000_000, "192.0.2.1", null)]
    [InlineData(false, 100_000_000, "", null)]
    public void Network_SlowWiredInternetLink(bool wireless, long speed, string gateway, Severity? expected)
    {
        // Only a wired 100 Mbit/s link with a gateway gives Info. A 1 Gbit/s link, a wireless
        // adapter, or an adapter without a gateway gives nothing.
        var f = Judge(r => r.Network.Add(new NetworkAdapterData { Name = "Nät", IsWireless = wireless, Speed = speed, Gateway = gateway }));
        Assert.Equal(expected, f.SingleOrDefault()?.Severity);
    }

    [Theory]
    [InlineData(50_000, Severity.Warning)]
    [InlineData(70_000, Severity.Info)]
    [InlineData(90_000, Severity.Good)]
    public void Battery_HealthBands(long full, Severity expected)
    {
        // The ratio of full to design capacity gives the band: 50 % is Warning, 70 % is Info and
        // 90 % is Good.
        var f = Judge(r => { r.Battery.Present = true; r.Battery.DesignCapacity = 100_000; r.Battery.FullCapacity = full; });
        Assert.Equal(expected, f.Single().Severity);
    }
}
