/*
 * Analyze runs nine category checks in a fixed order. Each check appends Finding objects to one
 * shared list, and the list is then sorted so higher Severity values come first and Good entries
 * last. Score turns a findings list into one 0–100 number by subtracting a penalty for each
 * severity. WindowsSupport looks up servicing end dates in the build table; it is public and also
 * feeds the Windows check. The checks read only the RawData passed in and the current clock, and a
 * missing measurement (zero, null or empty) mostly produces no finding rather than a negative one.
 */
using PcInfo.Infrastructure;
using PcInfo.Models;

namespace PcInfo.Services;

/// <summary>
/// Turns raw measurements into plain-language findings. All thresholds and advice below are
/// editorial choices meant as rules of thumb for home PCs – never pass/fail verdicts.
/// No external APIs: everything is checked against rules fixed at build time.
/// </summary>
public static class Analyzer
{
    /// <summary>
    /// Bytes per binary gigabyte (2^30). It is used to round memory totals and for the 10 GB
    /// free-space floor, while the small-system-disk check uses decimal gigabytes (1e9) instead.
    /// </summary>
    private const double Gb = 1073741824d;

    // Official servicing-end dates per build family: (build, consumer end, Enterprise/Education end).
    private static readonly (int Build, DateTime HomeEnd, DateTime EduEnd)[] Windows11Lifecycle =
    [
        (22000, new DateTime(2023, 10, 10), new DateTime(2024, 10, 8)),   // 21H2
        (22621, new DateTime(2024, 10, 8), new DateTime(2025, 10, 14)),   // 22H2
        (22631, new DateTime(2025, 11, 11), new DateTime(2026, 11, 10)),  // 23H2
        (26100, new DateTime(2026, 10, 13), new DateTime(2027, 10, 12)),  // 24H2
        (26200, new DateTime(2027, 10, 12), new DateTime(2028, 10, 10)),  // 25H2
    ];
    /// <summary>
    /// Build of the last table row. This relies on the rows staying in ascending build order, which
    /// the lookup in WindowsSupport also assumes.
    /// </summary>
    private static int LatestKnownBuild => Windows11Lifecycle[^1].Build;

    /// <summary>
    /// Every check appends to the same list, so the call order sets the initial order of findings.
    /// </summary>
    public static List<Finding> Analyze(RawData r)
    {
        var f = new List<Finding>();
        Windows(r, f); Cpu(r, f); Memory(r, f); Storage(r, f); Graphics(r, f);
        Security(r, f); Firmware(r, f); Battery(r, f); Network(r, f);
        // Good is mapped to -1 so it sorts below every other severity, whatever its enum value;
        // the other severities sort by descending integer value. OrderByDescending is stable, so
        // two Warnings keep the order in which their checks added them.
        return f.OrderByDescending(x => x.Severity == Severity.Good ? -1 : (int)x.Severity).ToList();
    }

    /// <summary>Overall 0–100 score (higher is better) from the findings.</summary>
    public static int Score(List<Finding> findings)
    {
        // Example: one Critical, two Warnings and one Info give 100 − 15 − 14 − 2 = 69. Good, and
        // any severity not listed, costs nothing.
        int s = 100;
        foreach (var x in findings) s -= x.Severity switch
        {
            Severity.Critical => 15, Severity.Warning => 7, Severity.Info => 2, _ => 0,
        };
        // The score is never raised above 100, so only the lower bound matters: seven Criticals
        // reach 100 − 105 = −5, which is reported as 0.
        return Math.Clamp(s, 0, 100);
    }

    /// <summary>Windows support status. Unknown for Server editions and LTSC/IoT (Microsoft lifecycle allows longer);
    /// Supported without an end date when the build is newer than our lookup table (which is bundled at build time).</summary>
    public readonly record struct WindowsSupportInfo(SupportStatus Status, DateTime? End);
    /// <summary>
    /// The statuses are only compared by name in this class, never by their numeric value.
    /// </summary>
    public enum SupportStatus
    {
        /// <summary>No data available.</summary>
        Unknown,
        /// <summary>Current build receives updates.</summary>
        Supported,
        /// <summary>Support ends within 120 days.</summary>
        EndingSoon,
        /// <summary>Support has already ended.</summary>
        Ended,
    }

    /// <summary>
    /// Returns the support status and end date, in the order: data and edition checks, then the
    /// end-date lookup, then comparison with today.
    /// </summary>
    public static WindowsSupportInfo WindowsSupport(MachineData m)
    {
        // A non-positive build means no build was read. That case, Server editions and LTSC all
        // return Unknown before any date lookup.
        if (m.BuildNumber <= 0 || m.IsServer || m.IsLtsc)
            return new WindowsSupportInfo(SupportStatus.Unknown, null);

        DateTime? end = null;
        // Anything not flagged as Windows 11 is treated as Windows 10 and gets the single fixed
        // end date, whatever its build.
        if (!m.IsWindows11)
        {
            // Windows 10 22H2 is the last release – the same date applies to every Windows 10 edition.
            end = new DateTime(2025, 10, 14);
        }
        else
        {
            int latest = LatestKnownBuild;
            // Builds newer than the last row skip the lookup. end stays null, so the result is
            // Supported with no date.
            if (m.BuildNumber <= latest)
            {
                // Because the rows ascend, the last row with Build ≤ the machine's build is its
                // family; e.g. build 22635 matches the 22631 row, not 22621. If no row matches,
                // LastOrDefault returns the default tuple whose Build is 0, and the next check
                // rejects it.
                var row = Windows11Lifecycle.LastOrDefault(x => x.Build <= m.BuildNumber);
                // Enterprise/Education editions take the later of the row's two dates.
                if (row.Build > 0) end = m.IsEnterpriseOrEducation ? row.EduEnd : row.HomeEnd;
            }
        }
        if (end == null) return new WindowsSupportInfo(SupportStatus.Supported, null);

        // Compares against today's local date at midnight. On the end date itself, today > end is
        // false and 0 days remain, so the status is EndingSoon; from the next day it is Ended.
        // Example: 100 days left gives EndingSoon, 120 days gives Supported.
        var today = DateTime.Today;
        return new WindowsSupportInfo(
            today > end.Value ? SupportStatus.Ended
            : (end.Value - today).TotalDays < 120 ? SupportStatus.EndingSoon
            : SupportStatus.Supported, end);
    }

    // ---------------------------------------------------------------- Windows

    private static void Windows(RawData r, List<Finding> f)
    {
        MachineData m = r.Machine;
        var support = WindowsSupport(m);
        // Unknown has no case, so Server, LTSC or an unread build adds no support finding at all.
        switch (support.Status)
        {
            case SupportStatus.Ended:
                // The message depends on IsWindows11: Windows 10 is pointed at upgrading or ESU,
                // Windows 11 at installing the latest feature update.
                if (!m.IsWindows11)
                    f.Add(new(Severity.Critical, "Windows", "Windows 10 får inte längre säkerhetsuppdateringar",
                         $"Datorn kör {m.OsName} ({m.OsDisplayVersion}). Microsofts ordinarie support för Windows 10 upphörde {Format.Date(support.End)}.",
                         "Uppgradera till Windows 11 (gratis om datorn uppfyller kraven), eller anslut till Extended Security Updates (ESU) som tillfällig lösning."));
                else
                    f.Add(new(Severity.Critical, "Windows", "Windows 11-versionen får inte längre säkerhetsuppdateringar",
                         $"Version {m.OsDisplayVersion} (build {m.BuildNumber}) av {m.OsName} fick sin sista säkerhetsuppdatering {Format.Date(support.End)}.",
                         "Öppna Inställningar › Windows Update och installera den senaste funktionsuppdateringen. Den är gratis och dina filer och program finns kvar."));
                break;
            case SupportStatus.EndingSoon:
                f.Add(new(Severity.Warning, "Windows", "Windows-versionen når snart slutet av sin support",
                    $"Version {m.OsDisplayVersion} (build {m.BuildNumber}) får säkerhetsuppdateringar till {Format.Date(support.End)}.",
                    "Installera den senaste funktionsuppdateringen via Inställningar › Windows Update innan dess."));
                break;
            case SupportStatus.Supported:
                f.Add(new(Severity.Good, "Windows", "Windows-versionen får säkerhetsuppdateringar",
                    $"{m.OsName} {m.OsDisplayVersion} (build {m.BuildNumber}.{m.Ubr})."));
                break;
        }

        if (m.Activated == false)
            f.Add(new(Severity.Warning, "Windows", "Windows är inte aktiverat",
                "Ett oaktiverat Windows har begränsade anpassningsmöjligheter och visar påminnelser.",
                "Gå till Inställningar › System › Aktivering och ange en giltig produktnyckel eller logga in med det Microsoft-konto som licensen är kopplad till."));

        if (m.LastUpdate is { } last)
        {
            // Measured from the local current time. More than 90 days is Critical, more than 45 is
            // Warning, and 45 or fewer adds nothing; e.g. 60 days gives a Warning.
            double days = (DateTime.Now - last).TotalDays;
            if (days > 90)
                f.Add(new(Severity.Critical, "Windows", "Inga uppdateringar på länge",
                    $"Senaste installerade uppdateringen ({m.LastUpdateId}) är från {Format.Date(last)} – {Format.Age(last)}.",
                    "Kör Windows Update och kontrollera att uppdateringar inte är pausade."));
            else if (days > 45)
                f.Add(new(Severity.Warning, "Windows", "Windows Update kan ligga efter",
                    $"Senaste installerade uppdateringen är från {Format.Date(last)} ({Format.Age(last)}). Microsoft släpper säkerhetsuppdateringar varje månad.",
                    "Öppna Inställningar › Windows Update och sök efter uppdateringar."));
        }

        if (m.PendingReboot)
            f.Add(new(Severity.Warning, "Windows", "Omstart krävs",
                "Windows väntar på en omstart för att slutföra installationen av uppdateringar.",
                "Starta om datorn när det passar så att uppdateringarna börjar gälla."));

        // More than 14 days is required, so an uptime of 14.5 days already counts.
        if (m.Uptime is { } up && up.TotalDays > 14)
            f.Add(new(Severity.Info, "Windows", "Datorn har inte startats om på länge",
                "Drifttid: " + Format.Duration(up) + ". Snabbstart gör att \"Stäng av\" inte nollställer systemet helt.",
                "Välj Starta om (inte Stäng av) ibland – det frigör minne och slutför uppdateringar."));

        // More than 12 items gives a Warning, 8–12 gives Info, and 7 or fewer gives nothing.
        if (m.StartupItems.Count > 12)
            f.Add(new(Severity.Warning, "Windows", "Många program startar automatiskt",
                $"{m.StartupItems.Count} program startar med Windows, vilket ger längre uppstart och mer minne i bakgrunden.",
                "Öppna Aktivitetshanteraren › Autostartade appar och inaktivera det du inte behöver direkt vid start."));
        else if (m.StartupItems.Count > 7)
            f.Add(new(Severity.Info, "Windows", "Flera program startar automatiskt",
                $"{m.StartupItems.Count} program startar med Windows.",
                "Se över listan i Aktivitetshanteraren › Autostartade appar och stäng av det som inte behövs."));

        // Laptops are excluded, so the power-saver plan is only reported on machines not flagged
        // as laptops.
        if (m.PowerSaver && !m.IsLaptop)
            f.Add(new(Severity.Info, "Windows", "Energisparläge på en stationär dator",
                "Energischemat \"Energisparläge\" begränsar processorns prestanda.",
                "Välj Balanserat under Kontrollpanelen › Energialternativ om du vill ha full prestanda."));

        // The limit is 5 × 365 = 1825 days, ignoring leap days.
        if (m.InstallDate is { } inst && (DateTime.Now - inst).TotalDays > 5 * 365)
            f.Add(new(Severity.Info, "Windows", "Gammal Windows-installation",
                "Windows installerades " + Format.Date(inst) + ". Äldre installationer samlar ofta på sig program och inställningar som gör datorn långsammare.",
                "Överväg Inställningar › System › Återställning › \"Återställ den här datorn\" (behåll filer) om datorn känns trög."));
    }

    // ------------------------------------------------------------------- CPU

    private static void Cpu(RawData r, List<Finding> f)
    {
        CpuData c = r.Cpu;
        // Zero cores means no CPU data was read, and the whole check is skipped.
        if (c.Cores == 0) return;
        // Processors with 3–7 cores add no core-count finding.
        if (c.Cores <= 2)
            f.Add(new(Severity.Warning, "Processor", "Få processorkärnor",
                $"{c.Name} har {c.Cores} kärnor / {c.Threads} trådar. Moderna program och webbläsare drar nytta av fler kärnor.",
                "Begränsa antalet program som körs samtidigt. Vid nästa datorbyte: minst 6 kärnor rekommenderas."));
        else if (c.Cores >= 8)
            f.Add(new(Severity.Good, "Processor", "Kraftfull processor", $"{c.Cores} kärnor och {c.Threads} trådar."));

        // A null load never matches the relational pattern, so only a measured load above 85
        // counts.
        if (c.LoadPercent is > 85)
            f.Add(new(Severity.Info, "Processor", "Hög processorbelastning just nu",
                $"Processorn var belastad till {c.LoadPercent} % när informationen samlades in.",
                "Kontrollera i Aktivitetshanteraren vilka program som använder mest processor."));

        if (c.VirtualizationEnabled == false)
            f.Add(new(Severity.Info, "Processor", "Virtualisering är avstängd i BIOS/UEFI",
                "Krävs för t.ex. WSL, Windows-sandlåda, Hyper-V, Android-appar och vissa säkerhetsfunktioner (VBS).",
                "Aktivera Intel VT-x / AMD-V (SVM) i BIOS/UEFI om du behöver dessa funktioner."));
    }

    // ---------------------------------------------------------------- Memory

    private static void Memory(RawData r, List<Finding> f)
    {
        MemoryData mem = r.Memory;
        // A zero total means no memory data was read. The whole check is skipped, including the
        // module checks.
        if (mem.Total == 0) return;

        // Rounded to whole gigabytes before choosing a tier: a reported 7.6 GB rounds to 8 and
        // gets Info, not Critical; 15.7 rounds to 16 and gets Good.
        double gb = Math.Round(mem.Total / Gb);
        if (gb < 8)
            f.Add(new(Severity.Critical, "Minne", "För lite arbetsminne",
                $"Datorn har {Format.Bytes(mem.Total)} RAM. Windows 11 med webbläsare och vanliga program behöver minst 8 GB.",
                "Uppgradera till 16 GB om datorn har lediga minnesplatser eller utbytbara moduler."));
        else if (gb < 16)
            f.Add(new(Severity.Info, "Minne", "Arbetsminnet räcker för grundläggande användning",
                $"{Format.Bytes(mem.Total)} RAM. 16 GB ger bättre marginal för många flikar, foto och spel.",
                "Överväg 16 GB vid behov."));
        else
            f.Add(new(Severity.Good, "Minne", "Gott om arbetsminne", $"{Format.Bytes(mem.Total)} RAM."));

        if (mem.UsedPercent > 85)
            f.Add(new(Severity.Warning, "Minne", "Minnet är nästan fullt",
                $"{Format.Percent(mem.UsedPercent)} av minnet används just nu. Windows börjar då använda växlingsfilen, vilket gör datorn långsam.",
                "Stäng program och flikar du inte använder, eller utöka minnet."));

        // Zero-capacity entries are dropped. They therefore count neither as installed modules nor
        // in the size comparison, but they do leave slots counted as free.
        var mods = mem.Modules.Where(m => m.Capacity > 0).ToList();
        // Memory is treated as soldered if any module has the form-factor literal shown or an
        // LPDDR type. This suppresses the single-channel, speed and free-slot findings below.
        bool laptopSoldered = mods.Any(m => m.FormFactor == "Inlött") ||
                              mods.Any(m => m.Type.StartsWith("LPDDR"));

        // The advice names the exact module to match; the speed text is added only when the speed
        // is known (> 0).
        if (mods.Count == 1 && !laptopSoldered)
            f.Add(new(Severity.Warning, "Minne", "Minnet körs troligen i enkelkanal",
                "Endast en minnesmodul är installerad. Med två likadana moduler (dual channel) fördubblas minnesbandbredden, vilket märks särskilt med integrerad grafik.",
                $"Komplettera med en likadan modul ({Format.Bytes(mods[0].Capacity)} {mods[0].Type}{(mods[0].Speed > 0 ? $" {mods[0].Speed} MT/s" : "")})."));
        // Example: 8 GB + 16 GB gives two distinct capacities and Info; two 8 GB modules add
        // nothing.
        if (mods.Count >= 2 && mods.Select(m => m.Capacity).Distinct().Count() > 1)
            f.Add(new(Severity.Info, "Minne", "Minnesmoduler av olika storlek",
                "Moduler med olika kapacitet kan göra att delar av minnet körs i enkelkanal.",
                "Använd helst moduler i matchade par."));

        // Flags the first module configured below 90% of its rated speed: rated 3200 gives a
        // threshold of 2880, so 2666 is flagged and 3000 is not. Unknown speeds (0) are skipped.
        var slow = mods.FirstOrDefault(m => m.Speed > 0 && m.ConfiguredSpeed > 0 && m.ConfiguredSpeed < m.Speed * 0.9);
        if (slow != null && !laptopSoldered)
            f.Add(new(Severity.Info, "Minne", "Minnet körs under sin märkhastighet",
                $"Modulerna klarar {slow.Speed} MT/s men körs i {slow.ConfiguredSpeed} MT/s.",
                "Aktivera XMP (Intel) eller EXPO/DOCP (AMD) i BIOS/UEFI för att använda full hastighet – om moderkortet stöder det."));

        // Example: 4 slots with 2 modules gives "2 av 4". The text about maximum capacity is
        // appended only when that value is known.
        if (mem.Slots > mods.Count && mods.Count > 0 && !laptopSoldered)
            f.Add(new(Severity.Good, "Minne", "Lediga minnesplatser",
                $"{mem.Slots - mods.Count} av {mem.Slots} platser är lediga{(mem.MaxCapacity > 0 ? " – moderkortet stöder upp till " + Format.Bytes(mem.MaxCapacity) : "")}. Minnet kan enkelt utökas."));
    }

    // --------------------------------------------------------------- Storage

    private static void Storage(RawData r, List<Finding> f)
    {
        // Uses the first disk flagged as the system disk. With none, both the disk-type finding
        // and the small-disk check are skipped.
        var sys = r.Disks.FirstOrDefault(d => d.IsSystemDisk);
        if (sys != null)
        {
            // HDD takes precedence. The MediaType literal "NVMe SSD" is tested before IsSsd so
            // NVMe gets its own message; a disk that is neither adds nothing.
            if (sys.IsHdd)
                f.Add(new(Severity.Critical, "Lagring", "Windows ligger på en mekanisk hårddisk",
                    $"Systemdisken \"{sys.Name}\" är en HDD. Det är den vanligaste orsaken till långsam uppstart och tröga program.",
                    "Byt till en SSD – det är den uppgradering som ger mest märkbar skillnad för pengarna. Windows kan klonas över till den nya disken."));
            else if (sys.MediaType == "NVMe SSD")
                f.Add(new(Severity.Good, "Lagring", "Snabb systemdisk", $"Windows ligger på en NVMe SSD ({sys.Name})."));
            else if (sys.IsSsd)
                f.Add(new(Severity.Good, "Lagring", "Systemdisken är en SSD", $"{sys.Name} ({sys.BusType})."));
        }

        // Every disk is checked, the system disk included.
        foreach (var d in r.Disks)
        {
            // HealthWarning selects a Warning over a Critical for an unhealthy disk.
            if (!d.IsHealthy)
                f.Add(new(d.HealthWarning ? Severity.Warning : Severity.Critical, "Lagring",
                    "Disken \"" + d.Name + "\" rapporterar problem",
                    "Hälsostatus: " + d.Health + ". Disken kan vara på väg att gå sönder.",
                    "Säkerhetskopiera viktiga filer omedelbart och planera ett diskbyte."));
            // A null value never matches these patterns, so only measured wear of 80% or more and
            // 70 °C or more are reported.
            if (d.WearPercent is >= 80)
                f.Add(new(Severity.Warning, "Lagring", "SSD:n \"" + d.Name + "\" är sliten",
                    $"Slitage: {d.WearPercent} % av beräknad livslängd är förbrukad.", "Se till att du har säkerhetskopior och planera för ett byte."));
            if (d.TemperatureC is >= 70)
                f.Add(new(Severity.Warning, "Lagring", "Disken \"" + d.Name + "\" är varm", $"Temperatur: {d.TemperatureC} °C.",
                    "Kontrollera luftflödet i datorn. NVMe-diskar mår bra av en kylfläns."));
        }

        // Only volumes whose DriveType equals the local-disk literal are checked.
        foreach (var v in r.Volumes.Where(v => v.DriveType == "Lokal disk"))
        {
            string name = v.IsSystem ? "Systemenheten " + v.Letter : "Enheten " + v.Letter;
            // Critical below 5% free on any volume, or below 10 GB free on the system volume
            // whatever the percentage. Example: a 2 TB system volume with 8 GB free is Critical; 1
            // TB with 100 GB free (about 10%) is a Warning.
            if (v.FreePercent < 5 || (v.IsSystem && v.Free < 10.0 * Gb))
                f.Add(new(Severity.Critical, "Lagring", name + " är nästan full",
                    $"Bara {Format.Bytes(v.Free)} ledigt ({Format.Percent(v.FreePercent)})." + (v.IsSystem ? " Windows behöver utrymme för uppdateringar och växlingsfil." : ""),
                    "Kör Diskrensning / Lagringsinställningar (Inställningar › System › Lagring), töm papperskorgen och flytta stora filer."));
            else if (v.FreePercent < 15)
                f.Add(new(Severity.Warning, "Lagring", name + " börjar bli full",
                    $"{Format.Bytes(v.Free)} ledigt av {Format.Bytes(v.Total)} ({Format.Percent(v.FreePercent)}).",
                    "Aktivera Lagringsinkänning och rensa bort stora filer du inte behöver."));
        }

        // Only single-disk machines qualify. The size limit is decimal (3e11 bytes), so a 256 GB
        // disk qualifies and 500 GB does not, and the system volume must also be under 25% free.
        if (r.Disks.Count == 1 && sys != null && sys.Size < 300 * 1e9 && r.Volumes.Any(v => v.IsSystem && v.FreePercent < 25))
            f.Add(new(Severity.Info, "Lagring", "Liten systemdisk",
                "Systemdisken är på " + Format.DiskSize(sys.Size) + ".", "En större SSD (1 TB) ger utrymme för fler program och spel."));
    }

    // -------------------------------------------------------------- Graphics

    private static void Graphics(RawData r, List<Finding> f)
    {
        // Virtual adapters are skipped entirely.
        foreach (var g in r.Gpus.Where(g => !g.IsVirtual))
        {
            // A basic driver takes precedence; the driver age is only checked for real drivers.
            // 540 days is about 18 months.
            if (g.IsBasicDriver)
                f.Add(new(Severity.Critical, "Grafik", "Grafikdrivrutin saknas",
                    "Windows använder sin grundläggande skärmdrivrutin. Det ger låg upplösning, dålig prestanda och ingen hårdvaruacceleration.",
                    "Installera drivrutinen från tillverkaren (NVIDIA, AMD, Intel) eller via Windows Update › Avancerade alternativ › Valfria uppdateringar."));
            else if (g.DriverDate is { } dd && (DateTime.Now - dd).TotalDays > 540)
                f.Add(new(Severity.Info, "Grafik", "Gammal drivrutin för " + g.Name,
                    $"Drivrutinen ({g.DriverVersion}) är från {Format.Date(dd)} – {Format.Age(dd)}.",
                    "Hämta senaste drivrutinen från grafikkortstillverkarens webbplats. Nyare drivrutiner rättar fel och förbättrar prestanda i spel."));
        }
    }

    // --------------------------------------------------------------- Security

    private static void Security(RawData r, List<Finding> f)
    {
        SecurityData s = r.Security;
        var activeAv = s.Antivirus.Where(a => a.Enabled).ToList();
        // True when Defender is enabled and real-time protection is not explicitly false. It does
        // not require that no other product is active.
        bool defenderOnly = s.DefenderEnabled == true && s.DefenderRealtime != false;
        // Critical requires no enabled product, no Defender-based protection, and some data at
        // all. With an empty product list and DefenderEnabled null, nothing is reported.
        if (activeAv.Count == 0 && !defenderOnly && (s.Antivirus.Count > 0 || s.DefenderEnabled != null))
            f.Add(new(Severity.Critical, "Säkerhet", "Inget aktivt virusskydd",
                "Varken Microsoft Defender eller något annat antivirusprogram är påslaget.",
                "Öppna Windows-säkerhet › Skydd mot virus och hot och slå på realtidsskyddet."));
        else if (activeAv.Count > 0 || defenderOnly)
        {
            // Lists the enabled products by name, or falls back to Defender when none is listed.
            string names = activeAv.Count > 0 ? string.Join(", ", activeAv.Select(a => a.Name)) : "Microsoft Defender";
            f.Add(new(Severity.Good, "Säkerhet", "Virusskydd aktivt", names));
        }
        // All is true on an empty list, so this also fires when no product is listed as active. An
        // active product whose name lacks "Defender" suppresses it.
        if (s.DefenderRealtime == false && s.DefenderEnabled == true &&
            activeAv.All(a => a.Name.Contains("Defender")))
            f.Add(new(Severity.Warning, "Säkerhet", "Realtidsskyddet är avstängt",
                "Defender är aktivt men skannar inte filer löpande.",
                "Slå på Realtidsskydd i Windows-säkerhet."));
        // Fires for any enabled product that is not up to date, or for Defender-based protection
        // whose signatures are more than 7 days old. The detail text shows the signature age only
        // when it is positive.
        if (s.Antivirus.Any(a => a.Enabled && !a.UpToDate) ||
            (defenderOnly && s.SignatureAgeDays is > 7))
            f.Add(new(Severity.Warning, "Säkerhet", "Virusdefinitionerna är inaktuella",
                s.SignatureAgeDays is > 0 ? $"Defenders definitioner är {s.SignatureAgeDays} dagar gamla." : "Antivirusprogrammet rapporterar inaktuella definitioner.",
                "Kör Windows Update eller uppdatera antivirusprogrammet manuellt."));

        // Collects the names of the profiles whose firewall is explicitly off.
        var fw = new List<string>();
        if (s.FirewallPrivate == false) fw.Add("privat");
        if (s.FirewallPublic == false) fw.Add("offentligt");
        // The domain profile counts only when the machine has a domain name that does not contain
        // the workgroup literal.
        if (s.FirewallDomain == false && r.Machine.Domain.Length > 0 && !r.Machine.Domain.Contains("arbetsgrupp")) fw.Add("domän");
        // Any registered firewall product suppresses this warning.
        if (fw.Count > 0 && s.FirewallProducts.Count == 0)
            f.Add(new(Severity.Warning, "Säkerhet", "Brandväggen är avstängd",
                "Windows-brandväggen är av för nätverksprofil: " + string.Join(", ", fw) + ".",
                "Slå på brandväggen i Windows-säkerhet › Brandvägg och nätverksskydd."));

        if (s.Uac == false)
            f.Add(new(Severity.Warning, "Säkerhet", "Användarkontokontroll (UAC) är avstängd",
                "Program kan då göra ändringar i systemet utan att fråga.",
                "Slå på UAC under Kontrollpanelen › Användarkonton › Ändra inställningar för Användarkontokontroll."));

        // An absent TPM gives a Warning, version "1.2" gives Info, and any other version adds
        // nothing.
        if (s.TpmPresent == false)
            f.Add(new(Severity.Warning, "Säkerhet", "Ingen TPM hittades",
                "TPM 2.0 krävs för Windows 11 och används av BitLocker och Windows Hello.",
                "Många datorer har en firmware-TPM (Intel PTT / AMD fTPM) som kan aktiveras i BIOS/UEFI."));
        else if (s.TpmPresent == true && s.TpmVersion == "1.2")
            f.Add(new(Severity.Info, "Säkerhet", "Äldre TPM (1.2)", "Windows 11 kräver TPM 2.0.",
                "Kontrollera om en BIOS-uppdatering kan uppgradera TPM till 2.0."));

        // An unencrypted disk is reported only on laptops, while an encrypted one is reported as
        // Good on any machine.
        if (s.BitLockerOn == false && r.Machine.IsLaptop)
            f.Add(new(Severity.Info, "Säkerhet", "Systemdisken är inte krypterad",
                "Om en bärbar dator blir stulen kan någon läsa filerna genom att flytta disken till en annan dator.",
                "Aktivera BitLocker eller Enhetskryptering (Inställningar › Sekretess och säkerhet › Enhetskryptering) om din Windows-utgåva stöder det. Spara återställningsnyckeln säkert."));
        else if (s.BitLockerOn == true)
            f.Add(new(Severity.Good, "Säkerhet", "Systemdisken är krypterad", "BitLocker skyddar filerna om datorn blir stulen."));
    }

    // --------------------------------------------------------------- Firmware

    private static void Firmware(RawData r, List<Finding> f)
    {
        MachineData m = r.Machine;
        // A "BIOS" prefix means legacy boot. Secure Boot is only checked otherwise, so a legacy
        // machine gets one firmware finding, not two.
        if (m.FirmwareType.StartsWith("BIOS"))
            f.Add(new(Severity.Warning, "Firmware", "Datorn startar i äldre BIOS-läge",
                "Legacy-BIOS saknar Secure Boot och krävs inte av något modernt system. Windows 11 kräver UEFI.",
                "Disken kan konverteras från MBR till GPT med verktyget mbr2gpt, därefter kan UEFI-läge väljas i BIOS. Gör en säkerhetskopia först."));
        else if (m.SecureBoot == false)
            f.Add(new(Severity.Warning, "Firmware", "Secure Boot är avstängt",
                "Secure Boot skyddar mot skadlig kod som startar före Windows (rootkits).", "Aktivera Secure Boot i UEFI-inställningarna."));

        // The limit is 3 × 365 = 1095 days. The advice names the board maker, falling back to the
        // machine manufacturer when that is empty.
        if (m.BiosDate is { } bios && (DateTime.Now - bios).TotalDays > 3 * 365)
            f.Add(new(Severity.Info, "Firmware", "BIOS/UEFI är gammalt",
                $"Firmware-versionen {m.BiosVersion} är från {Format.Date(bios)} ({Format.Age(bios)}).",
                "Se om " + (m.BoardManufacturer.Length > 0 ? m.BoardManufacturer : m.Manufacturer) + " har en nyare version. BIOS-uppdateringar rättar ofta säkerhetshål och stabilitetsproblem – följ tillverkarens instruktioner noga."));
    }

    // ---------------------------------------------------------------- Battery

    private static void Battery(RawData r, List<Finding> f)
    {
        var b = r.Battery;
        // Skipped when no battery is present or no health value exists.
        if (!b.Present || b.HealthPercent is not { } h) return;
        // Below 60 gives a Warning, 60 up to 80 gives Info, and 80 or more gives Good; e.g. 72
        // gives Info.
        if (h < 60)
            f.Add(new(Severity.Warning, "Batteri", "Batteriet är kraftigt slitet", "Batteriet rymmer bara " + Format.Percent(h) + " av sin ursprungliga kapacitet.",
                "Ett nytt batteri ger tillbaka den ursprungliga drifttiden."));
        else if (h < 80)
            f.Add(new(Severity.Info, "Batteri", "Batteriet har tappat kapacitet",
                "Batteriet rymmer " + Format.Percent(h) + " av sin ursprungliga kapacitet.",
                "Undvik att ha datorn laddad till 100 % och varm under lång tid – många tillverkare har en laddgräns (t.ex. 80 %) i sitt verktyg."));
        else
            f.Add(new(Severity.Good, "Batteri", "Batteriet är i gott skick", Format.Percent(h) + " av ursprunglig kapacitet."));
    }

    // ---------------------------------------------------------------- Network

    private static void Network(RawData r, List<Finding> f)
    {
        // Only the first adapter with a gateway is checked; all others are ignored.
        var adapter = r.Network.FirstOrDefault(n => n.Gateway.Length > 0);
        if (adapter == null) return;
        // Wired links at 1 to 100,000,000 inclusive are reported; a gigabit link or an unknown (0
        // or null) speed adds nothing.
        if (!adapter.IsWireless && adapter.Speed is > 0 and <= 100_000_000)
            f.Add(new(Severity.Info, "Nätverk", "Nätverkskabeln går i 100 Mbit/s",
                $"\"{adapter.Name}\" är ansluten med {Format.LinkSpeed(adapter.Speed)}. Det begränsar internet över 100 Mbit/s.",
                "Byt till en Cat5e/Cat6-kabel och kontrollera att routern/switchen stöder gigabit."));
    }
}
