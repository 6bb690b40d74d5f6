using PcInfo.Models;
using PcInfo.Services;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PcInfo.Tests;

/// <summary>Raw data as the collector would hand it on, for the jobs that judge and export.</summary>
internal static class Sample
{
    internal const long GiB = 1L << 30;

    /// <summary>A Windows 10 22H2 laptop with an HDD system disk, 4 GB RAM in one module and Defender off.</summary>
    internal static RawData OldLaptop()
    {
        var raw = new RawData();
        raw.Machine.ComputerName = "KONTOR-PC";
        raw.Machine.OsName = "Windows 10 Pro";
        raw.Machine.OsEdition = "Professional";
        raw.Machine.OsDisplayVersion = "22H2";
        raw.Machine.BuildNumber = 19045;
        raw.Machine.Ubr = 3803;
        raw.Machine.ChassisType = "Bärbar";
        raw.Machine.IsLaptop = true;
        raw.Machine.Domain = "WORKGROUP (arbetsgrupp)";
        raw.Cpu.Name = "Intel Core i3-7100U";
        raw.Cpu.Cores = 2;
        raw.Cpu.Threads = 4;
        raw.Memory.Total = 4 * GiB;
        raw.Memory.Available = 2 * GiB;
        raw.Memory.Modules.Add(new MemoryModule { Capacity = 4 * GiB, Type = "DDR4", FormFactor = "SO-DIMM", Slot = "DIMM A" });
        raw.Disks.Add(new DiskData { Number = 0, Name = "WDC WD5000", MediaType = "HDD", Size = 500_000_000_000, Health = "Felfri", IsSystemDisk = true });
        raw.Volumes.Add(new VolumeData { Letter = "C:", DriveType = "Lokal disk", Total = 465 * GiB, Free = 200 * GiB, IsSystem = true });
        raw.Security.DefenderEnabled = false;
        raw.Security.DefenderRealtime = false;
        raw.Network.Add(new NetworkAdapterData { Name = "Ethernet", Type = "Trådbundet (Ethernet)", Mac = "001A2B3C4D5E", Gateway = "192.0.2.1", Speed = 1_000_000_000 });
        return raw;
    }

    /// <summary>The old laptop with enough findings, modules and volumes to fill several PDF pages.</summary>
    internal static PcReport LongReport()
    {
        var raw = OldLaptop();
        for (int i = 0; i < 20; i++) raw.Machine.StartupItems.Add($"Program nummer {i} med ett långt namn som får raden att brytas");
        for (int i = 0; i < 6; i++)
        {
            raw.Memory.Modules.Add(new MemoryModule { Capacity = (i + 1) * GiB, Type = "DDR4", Speed = 3200, ConfiguredSpeed = 2133, Slot = $"DIMM {i}" });
            raw.Volumes.Add(new VolumeData { Letter = $"{(char)('D' + i)}:", DriveType = "Lokal disk", Total = 100 * GiB, Free = GiB * i });
            raw.Disks.Add(new DiskData { Number = i + 1, Name = $"Disk {i}", IsHealthy = false, Health = "Felaktig", TemperatureC = 75 });
        }
        return ReportBuilder.Build(raw);
    }

    /// <summary>Judges the default raw data after <paramref name="set"/> has changed it.</summary>
    internal static List<Finding> Judge(Action<RawData> set)
    {
        var raw = new RawData();
        set(raw);
        return Analyzer.Analyze(raw);
    }
}
