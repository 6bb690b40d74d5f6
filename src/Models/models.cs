/*
 * Plain data holders for everything the report reads. RawData bundles one machine, CPU, memory,
 * security and battery object with lists of GPUs, monitors, disks, volumes and network adapters,
 * and stamps the local time it was created. Most properties are settable and default to an empty
 * string, zero or null, so a value that was never filled in stays blank rather than failing.
 * Several read-only properties derive flags and percentages from the stored fields and return 0 or
 * null where a divisor would be zero. Finding is an immutable record for one review result, and
 * its tip is optional.
 */
namespace PcInfo.Models;

/// <summary>Dators grundläggande data (mobo, BIOS, OS).</summary>
public sealed class MachineData
{
    public string  ComputerName   { get; set; } = "";
    public string  UserName       { get; set; } = "";
    public string  Domain         { get; set; } = "";
    public string  Manufacturer   { get; set; } = "";
    public string  Model          { get; set; } = "";
    public string  ChassisType    { get; set; } = "";   // Bärbar / Skrivbordsdator / Tower / AIO / Mini
    public string  OsName         { get; set; } = "";
    public string  OsDisplayVersion { get; set; } = "";
    public string  OsEdition      { get; set; } = "";
    public string  OsArchitecture { get; set; } = "";
    public string  OsLanguage     { get; set; } = "";
    public string  TimeZone       { get; set; } = "";
    public int     BuildNumber    { get; set; }
    public int     Ubr            { get; set; }   // Update Build Revision
    public DateTime? InstallDate  { get; set; }
    public DateTime? LastBoot     { get; set; }
    public TimeSpan? Uptime       { get; set; }
    /// <summary>
    /// Null means no value was set, which a reader must keep apart from false.
    /// </summary>
    public bool?    Activated     { get; set; }
    public DateTime? LastUpdate   { get; set; }
    public string? LastUpdateId   { get; set; }
    public bool    PendingReboot  { get; set; }
    public bool    PowerSaver     { get; set; }
    public string  PowerPlan      { get; set; } = "";
    public string  BoardManufacturer { get; set; } = "";
    public string  BoardProduct   { get; set; } = "";
    public string  BiosVendor     { get; set; } = "";
    public string  BiosVersion    { get; set; } = "";
    public DateTime? BiosDate     { get; set; }
    public string FirmwareType    { get; set; } = "";
    public bool?   SecureBoot     { get; set; }
    /// <summary>
    /// These lists are get-only and start empty, so fillers add to them rather than replace them;
    /// the same holds for the other get-only lists in these classes.
    /// </summary>
    public List<string> StartupItems { get; } = [];
    public List<string> RunOnceItems { get; } = [];
    public List<string> StartupTasks { get; } = [];
    public bool    IsLaptop       { get; set; }
    /// <summary>
    /// True when the edition starts with "Server" or the OS name contains it, ignoring case; an
    /// empty edition with the name "Windows Server Standard" still counts as a server.
    /// </summary>
    public bool    IsServer       => OsEdition.StartsWith("Server", StringComparison.OrdinalIgnoreCase)
                                   || OsName.Contains("Server", StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// A build of 22000 or higher counts only on a non-server system: build 22631 with a Pro
    /// edition gives true, while the same build with a Server edition gives false.
    /// </summary>
    public bool    IsWindows11    => BuildNumber >= 22000 && !IsServer;
    /// <summary>
    /// An edition containing "EnterpriseS" also contains "Enterprise", so every LTSC match is true
    /// for IsEnterpriseOrEducation as well.
    /// </summary>
    public bool    IsLtsc         => OsEdition.Contains("EnterpriseS", StringComparison.OrdinalIgnoreCase);
    public bool    IsEnterpriseOrEducation =>
        OsEdition.Contains("Enterprise", StringComparison.OrdinalIgnoreCase) ||
        OsEdition.Contains("Education", StringComparison.OrdinalIgnoreCase);
}

/// <summary>CPU.</summary>
public sealed class CpuData
{
    public string  Name              { get; set; } = "";
    public string  Manufacturer      { get; set; } = "";
    public string  Socket            { get; set; } = "";
    public string  Architecture      { get; set; } = "";  // x64 / ARM
    public int     Cores             { get; set; }
    public int     Threads           { get; set; }
    /// <summary>
    /// Starts at 1, so a CPU whose package count is never read still counts as one package.
    /// </summary>
    public int     Sockets           { get; set; } = 1;   // Fysiska paket
    public int     MaxMhz            { get; set; }
    public int     CurrentMhz        { get; set; }
    public long    L2Kb              { get; set; }
    public long    L3Kb              { get; set; }
    /// <summary>
    /// Null means the load was never read, which differs from an idle 0 percent.
    /// </summary>
    public int?    LoadPercent       { get; set; }
    public bool?   VirtualizationEnabled { get; set; }
}

/// <summary>GPU (flera stöds).</summary>
public sealed class GpuData
{
    public string  Name           { get; set; } = "";
    public string  Vendor         { get; set; } = "";  // NVIDIA / AMD / Intel / Parallels / VMware / generic
    public string  Processor      { get; set; } = "";
    public string  DriverVersion  { get; set; } = "";
    public DateTime? DriverDate   { get; set; }
    public long    MemoryBytes    { get; set; }
    public int     Width          { get; set; }
    public int     Height         { get; set; }
    public int     RefreshRate    { get; set; }
    public string  Status         { get; set; } = "";
    public bool    IsBasicDriver  { get; set; }        // Microsoft Basic Display
    public bool    IsVirtual      { get; set; }
}

/// <summary>Skärm/bildskärm.</summary>
public sealed class MonitorData
{
    public string  Name           { get; set; } = "";
    public string  Manufacturer   { get; set; } = "";
    public int?    Year           { get; set; }
}

/// <summary>RAM-modul.</summary>
public sealed class MemoryModule
{
    public string  Slot           { get; set; } = "";
    public long    Capacity       { get; set; }
    public string  Manufacturer   { get; set; } = "";
    public string  PartNumber     { get; set; } = "";
    public int     Speed          { get; set; }
    public int     ConfiguredSpeed { get; set; }
    public string  Type           { get; set; } = "";
    public string  FormFactor     { get; set; } = "";
}

/// <summary>Minnessummering.</summary>
public sealed class MemoryData
{
    public long    Total          { get; set; }
    public long    Available      { get; set; }
    public long    CommitTotal    { get; set; }
    public long    CommitLimit    { get; set; }
    public List<MemoryModule> Modules { get; } = [];
    public int     Slots          { get; set; }
    public long    MaxCapacity    { get; set; }
    /// <summary>
    /// Share of total memory in use: Total 16 GB with 4 GB available gives 75; a Total of 0 gives 0
    /// instead of dividing by zero.
    /// </summary>
    public double  UsedPercent    => Total > 0 ? 100.0 * (Total - Available) / Total : 0;
}

/// <summary>Disk/SSD/HDD.</summary>
public sealed class DiskData
{
    /// <summary>
    /// Starts at -1, so a disk whose number was never assigned cannot be mistaken for disk 0.
    /// </summary>
    public int     Number         { get; set; } = -1;
    public string  Name           { get; set; } = "";
    public string  MediaType      { get; set; } = "";     // HDD / SSD / NVMe SSD
    public string  BusType        { get; set; } = "";
    public long    Size           { get; set; }
    public string  Health         { get; set; } = "";
    /// <summary>
    /// Starts as true, so a disk counts as healthy unless a filler sets it otherwise.
    /// </summary>
    public bool    IsHealthy      { get; set; } = true;
    /// <summary>Sann om hälsotexten är känd, alltså varken tom eller "Okänd".</summary>
    public bool    HealthKnown    => Health is not "" and not "Okänd";
    public bool    HealthWarning  { get; set; }
    public int?    TemperatureC   { get; set; }
    public int?    WearPercent    { get; set; }
    public long?   PowerOnHours   { get; set; }
    public string  Firmware       { get; set; } = "";
    public bool    IsSystemDisk   { get; set; }
    /// <summary>
    /// Both checks compare exact, case-sensitive text: "NVMe SSD" counts as SSD, while an empty or
    /// other media type is neither HDD nor SSD.
    /// </summary>
    public bool    IsHdd          => MediaType == "HDD";
    public bool    IsSsd          => MediaType is "SSD" or "NVMe SSD";
}

/// <summary>Partition/volym.</summary>
public sealed class VolumeData
{
    public string  Letter         { get; set; } = "";
    public string  Label          { get; set; } = "";
    public string  FileSystem     { get; set; } = "";
    public string  DriveType      { get; set; } = "";
    public long    Total          { get; set; }
    public long    Free           { get; set; }
    /// <summary>
    /// Total 500 with 125 free gives 75 used and 25 free; both are 0 when Total is 0.
    /// </summary>
    public double  UsedPercent    => Total > 0 ? 100.0 * (Total - Free) / Total : 0;
    public double  FreePercent    => Total > 0 ? 100.0 * Free / Total : 0;
    public bool    IsSystem       { get; set; }
}

/// <summary>Antivirus / Firewall.</summary>
public sealed class SecurityData
{
    public List<AvProduct> Antivirus { get; } = [];
    public bool?   DefenderEnabled { get; set; }
    public bool?   DefenderRealtime { get; set; }
    public int?    SignatureAgeDays { get; set; }
    public int?    QuickScanAgeDays { get; set; }
    public List<string> FirewallProducts { get; } = [];
    public bool?   FirewallDomain  { get; set; }
    public bool?   FirewallPrivate { get; set; }
    public bool?   FirewallPublic  { get; set; }
    public bool?   Uac             { get; set; }
    public bool?   TpmPresent      { get; set; }
    public string  TpmVersion      { get; set; } = "";
    public bool?   BitLockerOn     { get; set; }
    public string  BitLocker       { get; set; } = "";
    public bool    IsAdmin         { get; set; }
}

/// <summary>
/// One antivirus entry in SecurityData.Antivirus, holding its name and whether it is enabled and up
/// to date.
/// </summary>
public sealed class AvProduct
{
    public string  Name           { get; set; } = "";
    public bool    Enabled        { get; set; }
    public bool    UpToDate       { get; set; }
}

/// <summary>Nätadapter.</summary>
public sealed class NetworkAdapterData
{
    public string  Name           { get; set; } = "";
    public string  Description    { get; set; } = "";
    public string  Type           { get; set; } = "";
    public string  Mac            { get; set; } = "";
    public string  IPv4           { get; set; } = "";
    public string  Gateway        { get; set; } = "";
    public string  Dns            { get; set; } = "";
    public long    Speed          { get; set; }
    public bool    IsWireless     { get; set; }
}

/// <summary>Batteri (bärbara).</summary>
public sealed class BatteryData
{
    public bool    Present        { get; set; }
    public int?    ChargePercent  { get; set; }
    public long?   DesignCapacity { get; set; }
    public long?   FullCapacity   { get; set; }
    public int?    CycleCount     { get; set; }
    /// <summary>
    /// Ratio of full to design capacity, only when both are above zero: design 50000 and full 42000
    /// give 84, full 52000 is capped at 100, and a missing or zero capacity gives null.
    /// </summary>
    public double? HealthPercent  => DesignCapacity is > 0 && FullCapacity is > 0
        ? Math.Min(100.0, 100.0 * FullCapacity.Value / DesignCapacity.Value)
        : null;
    public string  Name           { get; set; } = "";
    public string  Status         { get; set; } = "";
}

/// <summary>Allt som behövs för rapporten.</summary>
public sealed class RawData
{
    /// <summary>
    /// Set to local time when the object is constructed, not when collection finishes.
    /// </summary>
    public DateTime Collected     { get; set; } = DateTime.Now;
    /// <summary>
    /// Each part starts as an empty instance or list, so a part that was never collected is read as
    /// blank values rather than null.
    /// </summary>
    public MachineData   Machine  { get; set; } = new();
    public CpuData       Cpu      { get; set; } = new();
    public List<GpuData>  Gpus    { get; set; } = [];
    public List<MonitorData> Monitors { get; set; } = [];
    public MemoryData     Memory  { get; set; } = new();
    public List<DiskData>     Disks { get; set; } = [];
    public List<VolumeData>   Volumes { get; set; } = [];
    public SecurityData   Security { get; set; } = new();
    public List<NetworkAdapterData> Network { get; set; } = [];
    public BatteryData    Battery { get; set; } = new();
}

/// <summary>Ett granskningsfynd.</summary>
public sealed record Finding(Severity Severity, string Category, string Title, string Detail, string Tip = "");
