/*
 * Gathers machine, Windows, hardware, security, network and battery facts into one RawData on a
 * thread-pool task, reporting a Swedish progress line before each part. CollectAsync creates the
 * RawData and reads the Win32_OperatingSystem and Win32_ComputerSystem rows once, passing them to
 * the readers that need them. It then runs the eight readers in a fixed order, from machine to
 * battery, and each fills its own part of the result. Reads go through the Wmi and Native helpers,
 * the registry and .NET APIs, and the riskier calls are wrapped so a failing source leaves its
 * fields at their defaults. SystemDrive ties the disk, volume and BitLocker results to the volume
 * that holds Windows.
 */
using System.Globalization;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Win32;
using PcInfo.Infrastructure;
using PcInfo.Models;

namespace PcInfo.Services;

/// <summary>
/// Reads the PC's facts from WMI, the registry, Win32 calls and .NET's own APIs into a RawData.
/// Every source that cannot be read leaves its facts at their defaults, so a report is always built.
/// </summary>
public static class SystemCollector
{
    /// <summary>
    /// HKLM key that supplies the edition, the display version or ReleaseId, the build number and
    /// the UBR.
    /// </summary>
    private const string CurrentVersionKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
    /// <summary>
    /// Read in both hives and in both the 64-bit and 32-bit registry views.
    /// </summary>
    private const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
    /// <summary>
    /// Read in the same four hive and view passes as RunKey, but without the approval check.
    /// </summary>
    private const string RunOnceKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce";
    /// <summary>
    /// Ends in a backslash so that a list name such as Run, Run32 or StartupFolder can be appended
    /// directly.
    /// </summary>
    private const string StartupApprovedKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\";
    /// <summary>
    /// The profile subkey names DomainProfile, StandardProfile and PublicProfile are appended to
    /// this path.
    /// </summary>
    private const string FirewallKey = @"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\";
    /// <summary>
    /// AdapterMemory appends four-digit adapter subkeys such as 0000 and 0001 to this path.
    /// </summary>
    private const string DisplayClassKey = @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}\";
    /// <summary>
    /// Compared case-insensitively against the active plan's InstanceID to set PowerSaver.
    /// </summary>
    private const string PowerSaverGuid = "a1841308-3541-4fab-bc81-f71556f20b4a";

    /// <summary>Runs off the calling thread, with one progress line per part.</summary>
    public static Task<RawData> CollectAsync(IProgress<string>? progress = null) => Task.Run(() =>
    {
        // The single object that every reader fills; it is returned after all eight readers have
        // run.
        var raw = new RawData();
        progress?.Report("Läser dator och Windows…");
        // Both rows are fetched once and shared: os feeds Machine and Memory, and cs feeds Machine
        // and Cpu's hypervisor check.
        var os = Wmi.First("SELECT Caption, OSArchitecture, OSLanguage, InstallDate, TotalVisibleMemorySize, FreePhysicalMemory, TotalVirtualMemorySize, FreeVirtualMemory FROM Win32_OperatingSystem");
        var cs = Wmi.First("SELECT Manufacturer, Model, Domain, PartOfDomain, Workgroup, PCSystemType, HypervisorPresent FROM Win32_ComputerSystem");
        Machine(raw.Machine, os, cs);
        progress?.Report("Läser processor…");
        Cpu(raw.Cpu, cs);
        progress?.Report("Läser grafikkort och skärmar…");
        // Graphics and Storage take the whole RawData because they add to its lists (GPUs,
        // monitors, disks, volumes).
        Graphics(raw);
        progress?.Report("Läser minne…");
        Memory(raw.Memory, os);
        progress?.Report("Läser diskar och enheter…");
        Storage(raw);
        progress?.Report("Läser säkerhetsinställningar…");
        Security(raw.Security);
        progress?.Report("Läser nätverk…");
        Network(raw.Network);
        progress?.Report("Läser batteri…");
        Battery(raw.Battery);
        return raw;
    });

    /// <summary>"C:" for the volume that holds Windows.</summary>
    private static string SystemDrive =>
        Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.Windows))?.TrimEnd('\\') ?? "";

    // ---------------------------------------------------------------- Machine

    private static void Machine(MachineData m, ManagementBaseObject? os, ManagementBaseObject? cs)
    {
        m.ComputerName = Environment.MachineName;
        m.UserName = Environment.UserName;
        m.Manufacturer = Wmi.Str(cs, "Manufacturer");
        m.Model = Wmi.Str(cs, "Model");
        // When there is no computer-system row, Domain keeps its default instead of showing "
        // (arbetsgrupp)" with no name in front.
        if (cs is not null)
            m.Domain = Wmi.Bool(cs, "PartOfDomain") == true ? Wmi.Str(cs, "Domain") : Wmi.Str(cs, "Workgroup") + " (arbetsgrupp)";

        // ChassisTypes is an array, and only its first entry decides the type. A missing row or
        // property gives an empty array and type 0, which maps to an empty text.
        var chassis = Wmi.Raw(Wmi.First("SELECT ChassisTypes FROM Win32_SystemEnclosure"), "ChassisTypes") as ushort[] ?? [];
        int type = chassis.Length > 0 ? chassis[0] : 0;
        m.ChassisType = type switch
        {
            8 or 9 or 10 or 11 or 14 or 30 or 31 or 32 => "Bärbar",
            3 or 4 or 5 => "Skrivbordsdator",
            6 or 7 => "Tower",
            13 => "AIO",
            15 or 16 or 35 or 36 => "Mini",
            _ => "",
        };
        // PCSystemType 2 is a mobile PC, for enclosures that report no portable chassis type.
        m.IsLaptop = m.ChassisType == "Bärbar" || Wmi.Int(cs, "PCSystemType") == 2;

        // For example, a caption of "Microsoft Windows 11 Pro" becomes "Windows 11 Pro".
        m.OsName = Wmi.Str(os, "Caption").Replace("Microsoft ", "");
        m.OsEdition = Native.RegStr(RegistryHive.LocalMachine, CurrentVersionKey, "EditionID");
        // DisplayVersion is used when it is present and not empty; otherwise the older ReleaseId
        // value is used.
        m.OsDisplayVersion = Native.RegStr(RegistryHive.LocalMachine, CurrentVersionKey, "DisplayVersion") is { Length: > 0 } dv
            ? dv : Native.RegStr(RegistryHive.LocalMachine, CurrentVersionKey, "ReleaseId");
        // A missing or non-numeric build number gives 0.
        m.BuildNumber = int.TryParse(Native.RegStr(RegistryHive.LocalMachine, CurrentVersionKey, "CurrentBuildNumber"), out var build) ? build : 0;
        m.Ubr = Native.RegInt(RegistryHive.LocalMachine, CurrentVersionKey, "UBR") ?? 0;
        m.OsArchitecture = Wmi.Str(os, "OSArchitecture");
        // OSLanguage is a locale id; an unknown one leaves the language empty.
        if (Wmi.Int(os, "OSLanguage") is > 0 and var lcid)
            try { m.OsLanguage = CultureInfo.GetCultureInfo(lcid).NativeName; } catch (CultureNotFoundException) { }
        m.TimeZone = TimeZoneInfo.Local.DisplayName;
        m.InstallDate = Wmi.Date(os, "InstallDate");
        // The tick count is milliseconds since boot. For example, 90,000,000 ms gives an uptime of
        // 25 hours and a LastBoot 25 hours before now.
        m.Uptime = TimeSpan.FromMilliseconds(Environment.TickCount64);
        m.LastBoot = DateTime.Now - m.Uptime;

        // InstalledOn is text in the US form M/d/yyyy; the newest date is the last update.
        foreach (var qfe in Wmi.Query("SELECT HotFixID, InstalledOn FROM Win32_QuickFixEngineering"))
        {
            // Both formats are parsed with the invariant culture, and entries that match neither
            // are skipped. Only a strictly newer date replaces the current one, so with equal
            // dates the first hotfix seen keeps its id.
            if (DateTime.TryParseExact(Wmi.Str(qfe, "InstalledOn"), ["M/d/yyyy", "yyyyMMdd"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var on)
                && (m.LastUpdate is null || on > m.LastUpdate))
            {
                m.LastUpdate = on;
                m.LastUpdateId = Wmi.Str(qfe, "HotFixID");
            }
        }

        // Windows' own licence: 1 is licensed; no row means the state is unknown.
        var licences = Wmi.Query("SELECT LicenseStatus FROM SoftwareLicensingProduct WHERE ApplicationID = '55c92734-d682-4d71-983e-d6ec3f16059f' AND PartialProductKey IS NOT NULL");
        // With at least one row, the PC counts as activated when any row has LicenseStatus 1; with
        // no rows, Activated keeps its default.
        if (licences.Count > 0) m.Activated = licences.Any(l => Wmi.Int(l, "LicenseStatus") == 1);

        // The existence of either key is enough to flag a pending restart; the values under the
        // keys are not read.
        m.PendingReboot = Native.KeyExists(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\RebootPending")
                       || Native.KeyExists(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired");

        // Power plans live in their own WMI namespace, and only the plan marked active is read.
        var plan = Wmi.First("SELECT ElementName, InstanceID FROM Win32_PowerPlan WHERE IsActive = TRUE", @"root\cimv2\power");
        m.PowerPlan = Wmi.Str(plan, "ElementName");
        // PowerSaver is true only when the active plan's InstanceID contains PowerSaverGuid.
        m.PowerSaver = Wmi.Str(plan, "InstanceID").Contains(PowerSaverGuid, StringComparison.OrdinalIgnoreCase);

        var board = Wmi.First("SELECT Manufacturer, Product FROM Win32_BaseBoard");
        m.BoardManufacturer = Wmi.Str(board, "Manufacturer");
        m.BoardProduct = Wmi.Str(board, "Product");
        var bios = Wmi.First("SELECT Manufacturer, SMBIOSBIOSVersion, ReleaseDate FROM Win32_BIOS");
        m.BiosVendor = Wmi.Str(bios, "Manufacturer");
        m.BiosVersion = Wmi.Str(bios, "SMBIOSBIOSVersion");
        m.BiosDate = Wmi.Date(bios, "ReleaseDate");
        m.FirmwareType = Native.FirmwareType();
        // A missing state value gives null (unknown); zero gives false and any other value true.
        m.SecureBoot = Native.RegInt(RegistryHive.LocalMachine, @"SYSTEM\CurrentControlSet\Control\SecureBoot\State", "UEFISecureBootEnabled") is { } sb ? sb != 0 : null;

        // Four passes, one for each hive in its 64-bit and 32-bit view. AddDistinct drops names
        // that repeat across passes, ignoring case.
        foreach (var hive in new[] { RegistryHive.LocalMachine, RegistryHive.CurrentUser })
        foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
        {
            // Only HKLM has a separate 32-bit Run key, and Task Manager marks its entries under Run32.
            var approved = hive == RegistryHive.LocalMachine && view == RegistryView.Registry32 ? "Run32" : "Run";
            // Run entries that Task Manager has turned off are left out; RunOnce entries are
            // listed without that check.
            AddDistinct(m.StartupItems, ValueNames(hive, view, RunKey).Where(n => !TurnedOff(hive, approved, n)));
            AddDistinct(m.RunOnceItems, ValueNames(hive, view, RunOnceKey));
        }
        // The per-user Startup folder pairs with HKCU's StartupFolder approval list, and the
        // all-users folder with HKLM's.
        foreach (var (folder, hive) in new[] { (Environment.SpecialFolder.Startup, RegistryHive.CurrentUser), (Environment.SpecialFolder.CommonStartup, RegistryHive.LocalMachine) })
        {
            var dir = Environment.GetFolderPath(folder);
            // An empty or absent folder path is skipped. The approval check uses the full file
            // name with its extension, while the list gets the name without it, and desktop.ini is
            // dropped.
            if (dir.Length > 0 && Directory.Exists(dir))
                AddDistinct(m.StartupItems, Directory.GetFiles(dir).Select(Path.GetFileName).OfType<string>()
                    .Where(f => !f.Equals("desktop.ini", StringComparison.OrdinalIgnoreCase) && !TurnedOff(hive, "StartupFolder", f))
                    .Select(Path.GetFileNameWithoutExtension).OfType<string>());
        }

        // Tasks with a logon or boot trigger, outside Windows' own \Microsoft\ folder.
        foreach (var task in Wmi.Query("SELECT TaskName, TaskPath, Triggers FROM MSFT_ScheduledTask", @"root\Microsoft\Windows\TaskScheduler"))
        {
            var path = Wmi.Str(task, "TaskPath");
            // A task without triggers gives an empty array, so Any fails and the task is skipped.
            var triggers = Wmi.Raw(task, "Triggers") as ManagementBaseObject[] ?? [];
            // The stored entry is the folder path plus the task name, e.g. "\Tools\" and "Sync"
            // give "\Tools\Sync".
            if (!path.StartsWith(@"\Microsoft\", StringComparison.OrdinalIgnoreCase)
                && triggers.Any(t => t.ClassPath.ClassName is "MSFT_TaskLogonTrigger" or "MSFT_TaskBootTrigger"))
                m.StartupTasks.Add(path + Wmi.Str(task, "TaskName"));
        }
    }

    /// <summary>
    /// Opens the key in the given registry view so the 32-bit and 64-bit Run keys can be read
    /// separately. A missing key or any failure gives an empty list.
    /// </summary>
    private static IEnumerable<string> ValueNames(RegistryHive hive, RegistryView view, string path)
    {
        try
        {
            using var baseKey = RegistryKey.OpenBaseKey(hive, view);
            using var key = baseKey.OpenSubKey(path);
            // The unnamed default value has an empty name and is skipped. ToList builds the list
            // before the keys are disposed, which a lazy query would not survive.
            return key?.GetValueNames().Where(n => n.Length > 0).ToList() ?? [];
        }
        catch { return []; }
    }

    /// <summary>Task Manager turns an autostart entry off by setting the low bit of the first byte
    /// of its StartupApproved value, in the same hive as the entry; no value means it is on.</summary>
    private static bool TurnedOff(RegistryHive hive, string list, string name)
        => Native.Reg(hive, StartupApprovedKey + list, name) is byte[] { Length: > 0 } b && (b[0] & 1) != 0;

    /// <summary>
    /// Keeps the first spelling and order seen and compares without case, so "Sync" and "SYNC"
    /// count once. Each Contains scans the whole list.
    /// </summary>
    private static void AddDistinct(List<string> list, IEnumerable<string> items)
    {
        foreach (var item in items)
            if (!list.Contains(item, StringComparer.OrdinalIgnoreCase)) list.Add(item);
    }

    // -------------------------------------------------------------------- CPU

    private static void Cpu(CpuData c, ManagementBaseObject? cs)
    {
        var cpus = Wmi.Query("SELECT Name, Manufacturer, SocketDesignation, Architecture, NumberOfCores, NumberOfLogicalProcessors, MaxClockSpeed, CurrentClockSpeed, L2CacheSize, L3CacheSize, LoadPercentage, VirtualizationFirmwareEnabled FROM Win32_Processor");
        // With no processor rows, CpuData keeps all its defaults.
        if (cpus.Count == 0) return;
        // Name, clock speeds, socket and architecture come from the first row only, while cores,
        // threads and cache sizes are summed over every row.
        var first = cpus[0];
        c.Name = Wmi.Str(first, "Name");
        c.Manufacturer = Wmi.Str(first, "Manufacturer");
        c.Socket = Wmi.Str(first, "SocketDesignation");
        c.Architecture = Wmi.Int(first, "Architecture") switch { 0 => "x86", 5 => "ARM", 9 => "x64", 12 => "ARM64", _ => "" };
        c.Cores = cpus.Sum(p => Wmi.Int(p, "NumberOfCores"));
        c.Threads = cpus.Sum(p => Wmi.Int(p, "NumberOfLogicalProcessors"));
        c.Sockets = cpus.Count;
        c.MaxMhz = Wmi.Int(first, "MaxClockSpeed");
        c.CurrentMhz = Wmi.Int(first, "CurrentClockSpeed");
        // Cache sizes are summed in kB, as WMI reports them.
        c.L2Kb = cpus.Sum(p => Wmi.Long(p, "L2CacheSize"));
        c.L3Kb = cpus.Sum(p => Wmi.Long(p, "L3CacheSize"));
        // Rows without a load reading are dropped before averaging. For example, loads of 30 and
        // 45 give 37.5, which the int cast truncates to 37.
        var loads = cpus.Select(p => Wmi.IntOrNull(p, "LoadPercentage")).OfType<int>().ToList();
        if (loads.Count > 0) c.LoadPercent = (int)loads.Average();
        // A running hypervisor hides the firmware flag, yet virtualisation is plainly on.
        c.VirtualizationEnabled = Wmi.Bool(cs, "HypervisorPresent") == true ? true : Wmi.Bool(first, "VirtualizationFirmwareEnabled");
    }

    // --------------------------------------------------------------- Graphics

    private static void Graphics(RawData raw)
    {
        // Adds one GpuData for each video-controller row.
        foreach (var v in Wmi.Query("SELECT Name, AdapterCompatibility, VideoProcessor, DriverVersion, DriverDate, AdapterRAM, CurrentHorizontalResolution, CurrentVerticalResolution, CurrentRefreshRate, Status FROM Win32_VideoController"))
        {
            var name = Wmi.Str(v, "Name");
            var maker = Wmi.Str(v, "AdapterCompatibility");
            var both = name + " " + maker;
            // The vendor is the first of these names found in the adapter name or the maker text,
            // ignoring case. Otherwise AMD's long name or "ATI " gives AMD, and anything else
            // keeps the maker text.
            string[] vendors = ["NVIDIA", "AMD", "Intel", "Parallels", "VMware"];
            var vendor = vendors.FirstOrDefault(x => both.Contains(x, StringComparison.OrdinalIgnoreCase))
                         ?? (both.Contains("Advanced Micro Devices") || both.Contains("ATI ") ? "AMD" : maker);
            // MemoryBytes takes the larger of AdapterRAM and the driver key's size. IsBasicDriver
            // and IsVirtual are decided only by substrings of the adapter name.
            raw.Gpus.Add(new GpuData
            {
                Name = name,
                Vendor = vendor,
                Processor = Wmi.Str(v, "VideoProcessor"),
                DriverVersion = Wmi.Str(v, "DriverVersion"),
                DriverDate = Wmi.Date(v, "DriverDate"),
                MemoryBytes = Math.Max(Wmi.Long(v, "AdapterRAM"), AdapterMemory(name)),
                Width = Wmi.Int(v, "CurrentHorizontalResolution"),
                Height = Wmi.Int(v, "CurrentVerticalResolution"),
                RefreshRate = Wmi.Int(v, "CurrentRefreshRate"),
                Status = Wmi.Str(v, "Status"),
                IsBasicDriver = name.Contains("Basic Display", StringComparison.OrdinalIgnoreCase) || name.Contains("Basic Render", StringComparison.OrdinalIgnoreCase),
                IsVirtual = new[] { "Remote", "Virtual", "Indirect", "Mirror" }.Any(x => name.Contains(x, StringComparison.OrdinalIgnoreCase)),
            });
        }

        // Adds one MonitorData per row from the Wmi.RootWmi namespace. A year of 0 or less becomes
        // null.
        foreach (var mon in Wmi.Query("SELECT UserFriendlyName, ManufacturerName, YearOfManufacture FROM WmiMonitorID", Wmi.RootWmi))
        {
            var year = Wmi.IntOrNull(mon, "YearOfManufacture");
            raw.Monitors.Add(new MonitorData
            {
                Name = Chars(mon, "UserFriendlyName"),
                Manufacturer = Chars(mon, "ManufacturerName"),
                Year = year is > 0 ? year : null,
            });
        }
    }

    /// <summary>AdapterRAM stops at 4 GB; the adapter's driver key holds the full size.</summary>
    private static long AdapterMemory(string name)
    {
        // Scans subkeys 0000 to 0031 and uses the first whose DriverDesc exactly equals the
        // controller's name. Adapters with the same name therefore all get that first match's
        // size.
        for (int i = 0; i < 32; i++)
        {
            var key = DisplayClassKey + i.ToString("0000");
            if (Native.RegStr(RegistryHive.LocalMachine, key, "DriverDesc") != name) continue;
            // The 64-bit size can come back as a QWORD (long) or as 8 raw bytes. Failing both, the
            // 32-bit MemorySize value is read from its first four bytes as an unsigned number.
            return Native.Reg(RegistryHive.LocalMachine, key, "HardwareInformation.qwMemorySize") switch
            {
                long l => l,
                byte[] { Length: 8 } b => BitConverter.ToInt64(b),
                _ => Native.Reg(RegistryHive.LocalMachine, key, "HardwareInformation.MemorySize") is byte[] { Length: >= 4 } b4 ? BitConverter.ToUInt32(b4) : 0,
            };
        }
        // When no subkey matches, the result is 0, so Math.Max in Graphics falls back to
        // AdapterRAM.
        return 0;
    }

    /// <summary>WmiMonitorID keeps its texts as arrays of character codes, padded with zeros.</summary>
    private static string Chars(ManagementBaseObject o, string prop)
        => Wmi.Raw(o, prop) is ushort[] codes ? new string(codes.TakeWhile(c => c != 0).Select(c => (char)c).ToArray()).Trim() : "";

    // ----------------------------------------------------------------- Memory

    private static void Memory(MemoryData mem, ManagementBaseObject? os)
    {
        // Win32_OperatingSystem gives its sizes in kB.
        mem.Total = Wmi.Long(os, "TotalVisibleMemorySize") * 1024;
        mem.Available = Wmi.Long(os, "FreePhysicalMemory") * 1024;
        mem.CommitLimit = Wmi.Long(os, "TotalVirtualMemorySize") * 1024;
        // CommitTotal is derived from the other two values. For example, 32,000,000 kB total and
        // 12,000,000 kB free give 20,000,000 kB in use, which is then multiplied by 1024 to get
        // bytes.
        mem.CommitTotal = mem.CommitLimit - Wmi.Long(os, "FreeVirtualMemory") * 1024;

        // Only arrays with Use = 3 count, and slots and maximum capacity are summed over them.
        foreach (var array in Wmi.Query("SELECT MemoryDevices, MaxCapacity, MaxCapacityEx FROM Win32_PhysicalMemoryArray WHERE Use = 3"))
        {
            mem.Slots += Wmi.Int(array, "MemoryDevices");
            // MaxCapacityEx wins when it is larger than MaxCapacity. Both are treated as kB, hence
            // the multiplication by 1024.
            mem.MaxCapacity += Math.Max(Wmi.Long(array, "MaxCapacityEx"), Wmi.Long(array, "MaxCapacity")) * 1024;
        }

        // Adds one module per physical-memory row. Type and form-factor codes that are not in the
        // tables become empty texts.
        foreach (var mo in Wmi.Query("SELECT DeviceLocator, Capacity, Manufacturer, PartNumber, Speed, ConfiguredClockSpeed, SMBIOSMemoryType, FormFactor FROM Win32_PhysicalMemory"))
        {
            var type = Wmi.Int(mo, "SMBIOSMemoryType") switch
            {
                18 => "DDR", 19 => "DDR2", 24 => "DDR3", 26 => "DDR4", 27 => "LPDDR", 28 => "LPDDR2",
                29 => "LPDDR3", 30 => "LPDDR4", 34 => "DDR5", 35 => "LPDDR5", _ => "",
            };
            mem.Modules.Add(new MemoryModule
            {
                Slot = Wmi.Str(mo, "DeviceLocator"),
                Capacity = Wmi.Long(mo, "Capacity"),
                Manufacturer = Wmi.Str(mo, "Manufacturer"),
                PartNumber = Wmi.Str(mo, "PartNumber"),
                Speed = Wmi.Int(mo, "Speed"),
                ConfiguredSpeed = Wmi.Int(mo, "ConfiguredClockSpeed"),
                Type = type,
                // TSOP, SMD and the BGA forms are chips on the board itself.
                FormFactor = Wmi.Int(mo, "FormFactor") switch { 8 => "DIMM", 12 => "SO-DIMM", 9 or 14 or 21 or 22 => "Inlött", _ => "" },
            });
        }
    }

    // ---------------------------------------------------------------- Storage

    private static void Storage(RawData raw)
    {
        // Read once into a local, since the property rebuilds the path on every access.
        var systemDrive = SystemDrive;
        // The disk that holds the Windows partition; partitions and disks are matched in code.
        var systemDisk = Wmi.Query("SELECT DiskNumber, DriveLetter FROM MSFT_Partition", Wmi.Storage)
            .Where(p => systemDrive.Length > 0 && Wmi.Raw(p, "DriveLetter") is char c && char.ToUpperInvariant(c) == char.ToUpperInvariant(systemDrive[0]))
            .Select(p => Wmi.Int(p, "DiskNumber")).DefaultIfEmpty(-1).First();
        // The counters need an administrator; without one the query gives no rows.
        var counters = Wmi.Query("SELECT DeviceId, Temperature, Wear, PowerOnHours FROM MSFT_StorageReliabilityCounter", Wmi.Storage);

        // Adds one DiskData per physical disk. DeviceId is parsed as the disk number, so it links
        // to the partition query's DiskNumber and to the reliability counters.
        foreach (var d in Wmi.Query("SELECT DeviceId, FriendlyName, MediaType, BusType, Size, HealthStatus, FirmwareVersion FROM MSFT_PhysicalDisk", Wmi.Storage))
        {
            // A non-numeric DeviceId gives -1, and IsSystemDisk then stays false because it needs
            // a number of 0 or more.
            int number = int.TryParse(Wmi.Str(d, "DeviceId"), out var n) ? n : -1;
            // Bus type 17 takes precedence over the media code, so such a disk is labelled "NVMe
            // SSD" whatever MediaType says. Any health code other than 1 or 2 counts as healthy.
            int bus = Wmi.Int(d, "BusType"), media = Wmi.Int(d, "MediaType"), health = Wmi.Int(d, "HealthStatus");
            // Counters are matched by their DeviceId text. With no matching counter, counter is
            // null and the temperature, wear and power-on hours come from a null row; a
            // temperature of 0 or less becomes null.
            var counter = counters.FirstOrDefault(c => Wmi.Str(c, "DeviceId") == Wmi.Str(d, "DeviceId"));
            raw.Disks.Add(new DiskData
            {
                Number = number,
                Name = Wmi.Str(d, "FriendlyName"),
                MediaType = bus == 17 ? "NVMe SSD" : media == 4 ? "SSD" : media == 3 ? "HDD" : "",
                BusType = bus switch
                {
                    1 => "SCSI", 3 => "ATA", 6 => "Fibre Channel", 7 => "USB", 8 => "RAID", 10 => "SAS", 11 => "SATA",
                    12 => "SD", 13 => "MMC", 14 => "Virtuell", 15 => "Virtuell fil", 16 => "Lagringsutrymmen", 17 => "NVMe", _ => "",
                },
                Size = Wmi.Long(d, "Size"),
                Health = health switch { 0 => "Felfri", 1 => "Varning", 2 => "Felaktig", _ => "Okänd" },
                IsHealthy = health is not (1 or 2),
                HealthWarning = health == 1,
                Firmware = Wmi.Str(d, "FirmwareVersion"),
                IsSystemDisk = number >= 0 && number == systemDisk,
                TemperatureC = Wmi.IntOrNull(counter, "Temperature") is > 0 and var t ? t : null,
                WearPercent = Wmi.IntOrNull(counter, "Wear"),
                PowerOnHours = Wmi.Raw(counter, "PowerOnHours") is null ? null : Wmi.Long(counter, "PowerOnHours"),
            });
        }

        // Drives that are not ready are skipped. A drive that throws while its label, format or
        // sizes are read is dropped without stopping the loop.
        foreach (var drive in DriveInfo.GetDrives())
        {
            try
            {
                if (!drive.IsReady) continue;
                // "C:\" becomes "C:", the same form as SystemDrive, so the IsSystem comparison can
                // match.
                var letter = drive.Name.TrimEnd('\\');
                raw.Volumes.Add(new VolumeData
                {
                    Letter = letter,
                    Label = drive.VolumeLabel,
                    FileSystem = drive.DriveFormat,
                    DriveType = drive.DriveType switch
                    {
                        DriveType.Fixed => "Lokal disk", DriveType.Removable => "Flyttbar disk", DriveType.Network => "Nätverksenhet",
                        DriveType.CDRom => "CD/DVD", DriveType.Ram => "RAM-disk", _ => "Okänd",
                    },
                    Total = drive.TotalSize,
                    Free = drive.AvailableFreeSpace,
                    IsSystem = systemDrive.Length > 0 && letter.Equals(systemDrive, StringComparison.OrdinalIgnoreCase),
                });
            }
            catch { }
        }
    }

    // --------------------------------------------------------------- Security

    private static void Security(SecurityData s)
    {
        // productState: bits 12–15 say whether the product is on, bit 4 that its definitions are old.
        foreach (var av in Wmi.Query("SELECT displayName, productState FROM AntiVirusProduct", Wmi.SecurityCenter))
        {
            // For example, a state of 0x61100 has 0x1000 set, so Enabled is true, and 0x10 clear,
            // so UpToDate is true.
            long state = Wmi.Long(av, "productState");
            s.Antivirus.Add(new AvProduct { Name = Wmi.Str(av, "displayName"), Enabled = (state & 0x1000) != 0, UpToDate = (state & 0x10) == 0 });
        }
        // Firewall product names are added without duplicates, ignoring case.
        AddDistinct(s.FirewallProducts, Wmi.Query("SELECT displayName FROM FirewallProduct", Wmi.SecurityCenter).Select(f => Wmi.Str(f, "displayName")));

        var mp = Wmi.First("SELECT AntivirusEnabled, RealTimeProtectionEnabled, AntivirusSignatureAge, QuickScanAge FROM MSFT_MpComputerStatus", Wmi.Defender);
        s.DefenderEnabled = Wmi.Bool(mp, "AntivirusEnabled");
        s.DefenderRealtime = Wmi.Bool(mp, "RealTimeProtectionEnabled");
        // An age of 65535 days or more is Defender's way of saying "never".
        s.SignatureAgeDays = Wmi.IntOrNull(mp, "AntivirusSignatureAge") is < 65535 and var sa ? sa : null;
        s.QuickScanAgeDays = Wmi.IntOrNull(mp, "QuickScanAge") is < 65535 and var qa ? qa : null;

        // For each profile, a missing EnableFirewall value gives null, 0 gives false and any other
        // value true.
        s.FirewallDomain = Native.RegInt(RegistryHive.LocalMachine, FirewallKey + "DomainProfile", "EnableFirewall") is { } fd ? fd != 0 : null;
        s.FirewallPrivate = Native.RegInt(RegistryHive.LocalMachine, FirewallKey + "StandardProfile", "EnableFirewall") is { } fp ? fp != 0 : null;
        s.FirewallPublic = Native.RegInt(RegistryHive.LocalMachine, FirewallKey + "PublicProfile", "EnableFirewall") is { } fu ? fu != 0 : null;
        // EnableLUA follows the same rule: missing gives null, 0 gives false, and anything else
        // true.
        s.Uac = Native.RegInt(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System", "EnableLUA") is { } lua ? lua != 0 : null;

        (s.TpmPresent, s.TpmVersion) = Native.Tpm();
        s.IsAdmin = Native.IsAdmin();

        // The shell reads BitLocker's state without administrator rights, but only on an STA
        // thread; off Windows RunSta itself throws.
        int? bitLocker = null;
        // Any failure leaves bitLocker null, which the switch below maps to null and an empty
        // text. So do state codes the switch does not list.
        try { bitLocker = Native.RunSta(() => BitLockerProtection(SystemDrive)); } catch { }
        (s.BitLockerOn, s.BitLocker) = bitLocker switch
        {
            1 => (true, "På"),
            3 => (true, "Krypteras"),
            6 => (true, "Låst"),
            5 => (false, "Pausad"),
            4 => (false, "Dekrypteras"),
            0 or 2 => (false, "Av"),
            _ => ((bool?)null, ""),
        };
    }

    /// <summary>
    /// Reads the BitLocker protection property of the drive's root folder through late-bound shell
    /// COM. A missing ProgID or an empty drive gives null.
    /// </summary>
    private static int? BitLockerProtection(string drive)
    {
        var type = Type.GetTypeFromProgID("Shell.Application");
        if (type is null || drive.Length == 0) return null;
        dynamic shell = Activator.CreateInstance(type)!;
        // The root needs a trailing backslash, so "C:" becomes "C:\".
        var folder = shell.NameSpace(drive + "\\");
        // A null folder or property gives null; otherwise the value is converted to an int for the
        // state switch in Security.
        object? value = folder?.Self.ExtendedProperty("System.Volume.BitLockerProtection");
        return value is null ? null : Convert.ToInt32(value);
    }

    // ---------------------------------------------------------------- Network

    private static void Network(List<NetworkAdapterData> list)
    {
        NetworkInterface[] adapters;
        // If the adapter list itself cannot be read, the network list stays empty.
        try { adapters = NetworkInterface.GetAllNetworkInterfaces(); } catch { return; }
        foreach (var ni in adapters)
        {
            try
            {
                // Only adapters that are up are listed, and loopback and tunnel adapters are
                // skipped.
                if (ni.OperationalStatus != OperationalStatus.Up
                    || ni.NetworkInterfaceType is NetworkInterfaceType.Loopback or NetworkInterfaceType.Tunnel) continue;
                var ip = ni.GetIPProperties();
                static List<string> V4(IEnumerable<System.Net.IPAddress> addresses) => addresses
                    .Where(a => a.AddressFamily == AddressFamily.InterNetwork && !a.Equals(System.Net.IPAddress.Any))
                    .Select(a => a.ToString()).ToList();
                // IPv4 and Gateway take the first kept address or an empty text, DNS joins all of
                // them with commas, and a negative Speed becomes 0. An adapter that throws while
                // being read is dropped.
                list.Add(new NetworkAdapterData
                {
                    Name = ni.Name,
                    Description = ni.Description,
                    Type = ni.NetworkInterfaceType switch
                    {
                        NetworkInterfaceType.Wireless80211 => "Trådlöst (Wi-Fi)",
                        NetworkInterfaceType.Ethernet or NetworkInterfaceType.GigabitEthernet or NetworkInterfaceType.FastEthernetT => "Trådbundet (Ethernet)",
                        NetworkInterfaceType.Wwanpp or NetworkInterfaceType.Wwanpp2 => "Mobilt bredband",
                        NetworkInterfaceType.Ppp => "Uppringd anslutning (PPP)",
                        var other => other.ToString(),
                    },
                    Mac = ni.GetPhysicalAddress().ToString(),
                    IPv4 = V4(ip.UnicastAddresses.Select(a => a.Address)).FirstOrDefault() ?? "",
                    Gateway = V4(ip.GatewayAddresses.Select(g => g.Address)).FirstOrDefault() ?? "",
                    Dns = string.Join(", ", V4(ip.DnsAddresses)),
                    Speed = Math.Max(0, ni.Speed),
                    IsWireless = ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211,
                });
            }
            catch { }
        }
    }

    // ---------------------------------------------------------------- Battery

    private static void Battery(BatteryData b)
    {
        // Name, charge and status come from the first battery row. With no row, Present stays at
        // its default and no capacities are read.
        var battery = Wmi.First("SELECT Name, EstimatedChargeRemaining, BatteryStatus FROM Win32_Battery");
        if (battery is null) return;
        b.Present = true;
        b.Name = Wmi.Str(battery, "Name");
        b.ChargePercent = Wmi.IntOrNull(battery, "EstimatedChargeRemaining");
        // Codes 6 to 9 all count as charging, and codes that are not listed give an empty text.
        b.Status = Wmi.Int(battery, "BatteryStatus") switch
        {
            1 => "Laddas ur", 2 => "Ansluten till ström", 3 => "Fulladdat", 4 => "Låg laddning", 5 => "Kritiskt låg",
            6 or 7 or 8 or 9 => "Laddar", 11 => "Delvis laddat", _ => "",
        };
        // Capacities in mWh from the battery driver, summed over the batteries.
        long? Sum(string query, string prop) =>
            Wmi.Query(query, Wmi.RootWmi).Sum(o => Wmi.Long(o, prop)) is > 0 and var v ? v : null;
        // Sum adds the property over every row. A total of 0, which includes the case of no rows,
        // becomes null. For example, 45,000 and 24,000 mWh give 69,000.
        b.DesignCapacity = Sum("SELECT DesignedCapacity FROM BatteryStaticData", "DesignedCapacity");
        b.FullCapacity = Sum("SELECT FullChargedCapacity FROM BatteryFullChargedCapacity", "FullChargedCapacity");
        // The cycle count comes from the first row only, unlike the summed capacities.
        b.CycleCount = Wmi.IntOrNull(Wmi.First("SELECT CycleCount FROM BatteryCycleCount", Wmi.RootWmi), "CycleCount");
    }
}
