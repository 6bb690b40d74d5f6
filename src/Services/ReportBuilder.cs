/*
 * Builds the PC report from collected system data. CreateAsync awaits SystemCollector for a
 * RawData snapshot, and Build turns that snapshot into the report. Build asks Analyzer for
 * findings and a score, then builds two views of the same data here: short summary tiles and
 * detailed sections of labelled rows. Each row may carry a Severity chosen from fixed thresholds
 * in this class, and a null severity leaves the row unmarked. Optional text parts go through Join
 * and OrDash, so missing values drop out or show a dash rather than leaving stray separators.
 */
using PcInfo.Models;
using PcInfo.Infrastructure;

namespace PcInfo.Services;

/// <summary>
/// Collects (async), then builds the report model: summary + detailed sections + findings.
/// Section content lives here; judgement lives in Analyzer.
/// </summary>
public static class ReportBuilder
{
    /// <summary>
    /// Collection runs first and analysis after it, so the progress callback sees the analysis
    /// message only once collection has finished. A null progress is allowed, and the
    /// null-conditional call skips reporting.
    /// </summary>
    public static async Task<PcReport> CreateAsync(IProgress<string>? progress = null)
    {
        var raw = await SystemCollector.CollectAsync(progress);
        progress?.Report("Analyserar…");
        return Build(raw);
    }

    /// <summary>
    /// Does no collecting, so it can rebuild a report from any RawData already in hand. Score is
    /// derived from the same findings list that is stored on the report, which keeps the two
    /// consistent.
    /// </summary>
    public static PcReport Build(RawData raw)
    {
        var findings = Analyzer.Analyze(raw);
        return new PcReport
        {
            Raw      = raw,
            Findings = findings,
            Score    = Analyzer.Score(findings),
            Summary  = BuildSummary(raw),
            Sections = BuildSections(raw)
        };
    }

    // ---------------------------------------------------------- summary (info tiles)

    private static List<SummaryItem> BuildSummary(RawData r)
    {
        var m = r.Machine;
        var list = new List<SummaryItem>();

        // When both parts are blank, Join gives an empty string and OrDash shows a dash. A blank
        // detail line stays empty.
        list.Add(new SummaryItem("system", "Dator",
            OrDash(Join(" ", m.Manufacturer, m.Model)),
            Join(" · ", m.ChassisType, m.ComputerName)));

        // The build part is added only when BuildNumber is positive. A zero build number means
        // unknown, so no "build 0.0" is shown.
        list.Add(new SummaryItem("system", "Windows",
            OrDash(m.OsName),
            Join(" · ", m.OsDisplayVersion,
                    m.BuildNumber > 0 ? $"build {m.BuildNumber}.{m.Ubr}" : "")));

        list.Add(new SummaryItem("cpu", "Processor",
            OrDash(r.Cpu.Name),
            r.Cpu.Cores > 0
                ? $"{r.Cpu.Cores} kärnor · {r.Cpu.Threads} trådar · {Format.Mhz(r.Cpu.MaxMhz)}"
                : ""));

        // Prefers the first non-virtual adapter and falls back to the first adapter of any kind.
        // With an empty list gpu is null, and the tile shows a dash with no detail.
        var gpu = r.Gpus.FirstOrDefault(g => !g.IsVirtual) ?? r.Gpus.FirstOrDefault();
        list.Add(new SummaryItem("gpu", "Grafik",
            gpu != null ? OrDash(gpu.Name) : "–",
            gpu == null ? "" : Join(" · ",
                gpu.MemoryBytes > 0 ? Format.Bytes(gpu.MemoryBytes) : "",
                gpu.Width > 0 ? $"{gpu.Width}×{gpu.Height}" : "")));

        // Modules reporting zero capacity are ignored for the type, the speed and, in
        // MemorySection, the slot count.
        var mods = r.Memory.Modules.Where(x => x.Capacity > 0).ToList();
        var memType = mods.Select(x => x.Type).FirstOrDefault(t => t.Length > 0) ?? "";
        // Each module contributes its configured speed, or its rated speed when none is
        // configured, and the highest value wins. DefaultIfEmpty(0) keeps Max from throwing when
        // no modules remain, and 0 then hides the speed part.
        var memSpeed = mods.Select(x => x.ConfiguredSpeed > 0 ? x.ConfiguredSpeed : x.Speed).DefaultIfEmpty(0).Max();
        list.Add(new SummaryItem("ram", "Minne",
            Format.Bytes(r.Memory.Total),
            Join(" · ", memType, memSpeed > 0 ? $"{memSpeed} MT/s" : "",
                Format.Percent(r.Memory.UsedPercent) + " används")));

        // Sums the raw sizes of all physical disks. An empty list gives 0, which shows as a dash
        // instead of "0 totalt".
        long diskSum = r.Disks.Sum(d => d.Size);
        var sysDisk = r.Disks.FirstOrDefault(d => d.IsSystemDisk);
        var sysVol  = r.Volumes.FirstOrDefault(v => v.IsSystem);
        list.Add(new SummaryItem("storage", "Lagring",
            diskSum > 0 ? Format.DiskSize(diskSum) + " totalt" : "–",
            Join(" · ", sysDisk == null ? "" : "System: " + OrDash(sysDisk.MediaType),
                        sysVol == null ? "" : Format.Bytes(sysVol.Free) + " ledigt på " + sysVol.Letter)));

        return list;
    }

    // ---------------------------------------------------------- detailed sections

    private static List<InfoSection> BuildSections(RawData r)
    {
        // This list fixes the order of the detailed sections. Battery is appended last, and only
        // when a battery is present.
        var list = new List<InfoSection>
        {
            SystemSection(r),
            CpuSection(r),
            GpuSection(r),
            MemorySection(r),
            StorageSection(r),
            SecuritySection(r),
            NetworkSection(r)
        };
        if (r.Battery.Present) list.Add(BatterySection(r));
        return list;
    }

    private static InfoSection SystemSection(RawData r)
    {
        var m = r.Machine;
        var s = new InfoSection("system", "Dator & Windows",
            "Datorn, operativsystemet, moderkortet och firmware.", "\uE7F4");

        s.Groups.Add(new InfoGroup("Dator", "")
            .Add("Datornamn", m.ComputerName)
            .Add("Tillverkare", m.Manufacturer)
            .Add("Modell", m.Model)
            .Add("Typ", m.ChassisType)
            .Add("Inloggad användare", m.UserName)
            .Add("Domän / arbetsgrupp", m.Domain));

        // The support status drives both the Version severity and whether the end date reads as
        // already passed or still to come.
        var sup  = Analyzer.WindowsSupport(m);
        var upd  = m.LastUpdate;
        // Days since the last update decide the mark. For example, 60 days is not over 90 but is
        // over 45, so it gives Warning. More than 90 days gives Critical, and no known update date
        // gives no severity.
        var updateSev = upd == null ? (Severity?)null
            : (DateTime.Now - upd.Value).TotalDays > 90 ? Severity.Critical
            : (DateTime.Now - upd.Value).TotalDays > 45 ? Severity.Warning
            : null;
        // Add returns the group, so rows chain. A SupportStatus value other than the three tested
        // ones leaves the Version row unmarked.
        s.Groups.Add(new InfoGroup("Windows", "")
            .Add("Utgåva", m.OsName)
            .Add("Version", m.OsDisplayVersion,
                 sup.Status == Analyzer.SupportStatus.Ended ? Severity.Critical
                 : sup.Status == Analyzer.SupportStatus.EndingSoon ? Severity.Warning
                 : sup.Status == Analyzer.SupportStatus.Supported ? Severity.Good
                 : (Severity?)null)
            .Add("Säkerhetsuppdateringar",
                 sup.End is null ? ""
                 : sup.Status == Analyzer.SupportStatus.Ended
                     ? "Upphörde " + Format.Date(sup.End)
                     : "Till " + Format.Date(sup.End))
            .Add("Build", m.BuildNumber > 0 ? $"{m.BuildNumber}.{m.Ubr}" : "")
            .Add("Arkitektur", m.OsArchitecture)
            .Add("Språk", m.OsLanguage)
            .Add("Aktivering", m.Activated == null ? "" : (m.Activated.Value ? "Aktiverad" : "Inte aktiverad"),
                 m.Activated == false ? Severity.Warning : (Severity?)null)
            .Add("Installerad", m.InstallDate == null ? "" : Format.Date(m.InstallDate) + " (" + Format.Age(m.InstallDate) + ")")
            .Add("Senaste uppdatering", m.LastUpdate == null ? "" : Format.Date(m.LastUpdate) + " (" + Format.Age(m.LastUpdate) + ")" + (m.LastUpdateId is { Length: > 0 } ? " – " + m.LastUpdateId : ""), updateSev)
            .Add("Omstart väntar", m.PendingReboot ? "Ja – starta om datorn" : "Nej", m.PendingReboot ? Severity.Warning : (Severity?)null)
            .Add("Senast startad", Format.DateAndTime(m.LastBoot))
            .Add("Drifttid", Format.Duration(m.Uptime), m.Uptime is { TotalDays: > 14 } ? Severity.Info : (Severity?)null)
            .Add("Energischema", m.PowerPlan)
            .Add("Tidszon", m.TimeZone));

        // StartsWith is called directly on FirmwareType, so that value must not be null. Names
        // starting with "BIOS" are marked Warning.
        s.Groups.Add(new InfoGroup("Moderkort & firmware", "")
            .Add("Moderkort", Join(" ", m.BoardManufacturer, m.BoardProduct))
            .Add("BIOS/UEFI-tillverkare", m.BiosVendor)
            .Add("BIOS/UEFI-version", m.BiosVersion)
            .Add("Datum", m.BiosDate == null ? "" : Format.Date(m.BiosDate) + " (" + Format.Age(m.BiosDate) + ")")
            .Add("Startläge", m.FirmwareType, m.FirmwareType.StartsWith("BIOS") ? Severity.Warning : (Severity?)null)
            .Add("Secure Boot", Format.YesNo(m.SecureBoot, "På", "Av", "Okänt"),
                 m.SecureBoot == false ? Severity.Warning : m.SecureBoot == true ? Severity.Good : (Severity?)null));

        // The header counts only StartupItems. RunOnce entries are listed below them but are not
        // included in that count.
        var startup = new InfoGroup("Autostart", $"{m.StartupItems.Count} program startar med Windows");
        // Entries are sorted alphabetically, ignoring case, under the current culture, so the
        // order does not depend on how they were collected.
        foreach (var item in m.StartupItems.OrderBy(x => x, StringComparer.CurrentCultureIgnoreCase))
            startup.Add("Program", item);
        // An empty startup list still gets one placeholder row, so the group is never shown empty.
        if (m.StartupItems.Count == 0) startup.Add("Program", "Inga");
        foreach (var item in m.RunOnceItems.OrderBy(x => x, StringComparer.CurrentCultureIgnoreCase))
            startup.Add("Körs en gång", item);
        s.Groups.Add(startup);

        // Unlike the autostart group, this group is left out entirely when there are no startup
        // tasks.
        if (m.StartupTasks.Count > 0)
        {
            var tasks = new InfoGroup("Schemalagda uppgifter vid start",
                $"{m.StartupTasks.Count} uppgifter startar vid inloggning eller uppstart (syns i Schemaläggaren, inte i Aktivitetshanteraren)");
            foreach (var t in m.StartupTasks.OrderBy(x => x, StringComparer.CurrentCultureIgnoreCase))
                tasks.Add("Uppgift", t);
            s.Groups.Add(tasks);
        }
        return s;
    }

    private static InfoSection CpuSection(RawData r)
    {
        var c = r.Cpu;
        var s = new InfoSection("cpu", "Processor", "Processorns modell, kärnor, klockfrekvens och cache.", "\uE950");

        // A zero core count means unknown: it shows an empty value and no mark. Only one or two
        // known cores are marked Warning.
        var g = new InfoGroup(OrDash(c.Name), c.Manufacturer)
            .Add("Tillverkare", c.Manufacturer)
            .Add("Sockel", c.Socket)
            .Add("Arkitektur", c.Architecture)
            .Add("Antal processorer", c.Sockets > 1 ? $"{c.Sockets}" : "")
            .Add("Kärnor", c.Cores > 0 ? $"{c.Cores}" : "",
                 c.Cores > 0 && c.Cores <= 2 ? Severity.Warning : (Severity?)null)
            .Add("Logiska processorer (trådar)", c.Threads > 0 ? $"{c.Threads}" : "")
            .Add("Basfrekvens", Format.Mhz(c.MaxMhz))
            .Add("Aktuell frekvens", Format.Mhz(c.CurrentMhz))
            .Add("L2-cache", c.L2Kb > 0 ? Format.Bytes(c.L2Kb * 1024) : "")
            .Add("L3-cache", c.L3Kb > 0 ? Format.Bytes(c.L3Kb * 1024) : "")
            .Add("Virtualisering", Format.YesNo(c.VirtualizationEnabled, "Aktiverad", "Avstängd", "Okänt"),
                 c.VirtualizationEnabled == false ? Severity.Info : (Severity?)null);
        // The load bar is set only when a load value exists, so groups without one carry no usage.
        if (c.LoadPercent is { } lp) { g.Usage = lp; g.UsageText = $"Belastning {lp} %"; }
        s.Groups.Add(g);
        return s;
    }

    private static InfoSection GpuSection(RawData r)
    {
        var s = new InfoSection("gpu", "Grafik", "Grafikkort, drivrutiner och skärmar.", "\uE7F8");

        foreach (var g in r.Gpus)
        {
            // Virtual adapters show a fixed subtitle in place of the vendor. They are also exempt
            // from the old-driver mark below.
            var d = new InfoGroup(g.Name, g.IsVirtual ? "Virtuell skärmadapter" : g.Vendor)
                .Add("Tillverkare", g.Vendor)
                .Add("Grafikprocessor", g.Processor)
                .Add("Grafikminne", g.MemoryBytes > 0 ? Format.Bytes(g.MemoryBytes) : "")
                .Add("Drivrutin", g.IsBasicDriver ? "Saknas – Windows grunddrivrutin används" : g.DriverVersion,
                     g.IsBasicDriver ? Severity.Critical : (Severity?)null)
                .Add("Drivrutinsdatum", g.DriverDate == null ? "" : Format.Date(g.DriverDate) + " (" + Format.Age(g.DriverDate) + ")",
                     g.DriverDate is { } dd && (DateTime.Now - dd).TotalDays > 540 && !g.IsVirtual ? Severity.Info : (Severity?)null)
                .Add("Upplösning", g.Width > 0 ? $"{g.Width} × {g.Height}" : "")
                .Add("Uppdateringsfrekvens", g.RefreshRate > 1 ? $"{g.RefreshRate} Hz" : "");
            // An "OK" or empty status carries no mark. Any other status text is shown with
            // Warning.
            d.Add("Status", g.Status, g.Status is "OK" or "" ? (Severity?)null : Severity.Warning);
            s.Groups.Add(d);
        }
        // A placeholder group keeps the section from being empty when no adapters were found.
        if (r.Gpus.Count == 0) s.Groups.Add(new InfoGroup("Inga grafikkort hittades", ""));

        if (r.Monitors.Count > 0)
        {
            // The "a" suffix gives the plural form when more than one monitor is connected.
            var mon = new InfoGroup("Skärmar", $"{r.Monitors.Count} ansluten{(r.Monitors.Count > 1 ? "a" : "")}");
            int i = 1;
            // Monitors are numbered from 1 in list order. The manufacturer is dropped when it
            // equals the name, and Join removes it when it is empty.
            foreach (var mo in r.Monitors)
                mon.Add($"Skärm {i++}", Join(" · ", mo.Name,
                    mo.Manufacturer != mo.Name ? mo.Manufacturer : "",
                    mo.Year is { } yr ? $"tillverkad {yr}" : ""));
            s.Groups.Add(mon);
        }
        return s;
    }

    private static InfoSection MemorySection(RawData r)
    {
        var mem = r.Memory;
        var s = new InfoSection("ram", "Minne", "Arbetsminne (RAM): storlek, användning och moduler.", "\uE964");

        var mods = r.Memory.Modules.Where(x => x.Capacity > 0).ToList();
        // The Totalt row is Critical when the known total falls below the fixed byte threshold. A
        // zero total means unknown and gets no mark.
        var g = new InfoGroup("Översikt", "")
            .Add("Totalt", Format.Bytes(mem.Total),
                 mem.Total > 0 && mem.Total < 8_053_063_680L ? Severity.Critical : (Severity?)null)
            .Add("Används", Format.Bytes(mem.Total - mem.Available))
            .Add("Tillgängligt", Format.Bytes(mem.Available))
            .Add("Allokerat (inkl. växlingsfil)", mem.CommitLimit > 0 ? Format.Bytes(mem.CommitTotal) + " av " + Format.Bytes(mem.CommitLimit) : "")
            .Add("Minnesplatser", mem.Slots > 0 ? $"{mods.Count} av {mem.Slots} används" : mods.Count > 0 ? $"{mods.Count} moduler" : "")
            .Add("Max som stöds", mem.MaxCapacity > 0 ? Format.Bytes(mem.MaxCapacity) : "")
            .Add("Kanaler", mods.Count == 1 && !mods[0].Type.StartsWith("LPDDR") && mods[0].FormFactor != "Inlött"
                 ? "Troligen enkelkanal (en modul)" : mods.Count >= 2 ? "Troligen dubbelkanal" : "",
                  mods.Count == 1 && !mods[0].Type.StartsWith("LPDDR") && mods[0].FormFactor != "Inlött"
                      ? Severity.Warning : (Severity?)null);
        // The usage bar is set only for a known total, avoiding a percentage from an unknown size.
        if (mem.Total > 0)
        {
            g.Usage = mem.UsedPercent;
            g.UsageText = Format.Percent(mem.UsedPercent) + " används";
        }
        s.Groups.Add(g);

        foreach (var mo in mods)
        {
            // Trim removes the trailing space when the module type is empty.
            s.Groups.Add(new InfoGroup((Format.Bytes(mo.Capacity) + " " + mo.Type).Trim(), mo.Slot)
                .Add("Plats", mo.Slot)
                .Add("Tillverkare", mo.Manufacturer)
                .Add("Artikelnummer", mo.PartNumber)
                .Add("Typ", Join(" ", mo.Type, mo.FormFactor))
                .Add("Märkhastighet", mo.Speed > 0 ? $"{mo.Speed} MT/s" : "")
                .Add("Körs i", mo.ConfiguredSpeed > 0 ? $"{mo.ConfiguredSpeed} MT/s" : "",
                     mo.Speed > 0 && mo.ConfiguredSpeed > 0 && mo.ConfiguredSpeed < mo.Speed * 0.9 ? Severity.Info : (Severity?)null));
        }
        return s;
    }

    private static InfoSection StorageSection(RawData r)
    {
        var s = new InfoSection("storage", "Lagring", "Fysiska diskar, hälsa och ledigt utrymme på enheterna.", "\uEDA2");

        foreach (var d in r.Disks)
        {
            // Disks are labelled "Disk n" by their number unless they hold Windows.
            s.Groups.Add(new InfoGroup(OrDash(d.Name), d.IsSystemDisk ? "Systemdisk (Windows)" : $"Disk {d.Number}")
                .Add("Typ", d.MediaType, d.IsSystemDisk && d.IsHdd ? Severity.Critical : (Severity?)null)
                .Add("Anslutning", d.BusType)
                .Add("Storlek", Format.DiskSize(d.Size))
                .Add("Hälsa", d.Health,
                     d.HealthKnown ? (d.IsHealthy ? Severity.Good : d.HealthWarning ? Severity.Warning : Severity.Critical) : (Severity?)null)
                .Add("Temperatur", d.TemperatureC is { } t ? $"{t} °C" : "",
                     d.TemperatureC is >= 70 ? Severity.Warning : (Severity?)null)
                .Add("Slitage", d.WearPercent is { } w ? $"{w} %" : "",
                     d.WearPercent is >= 80 ? Severity.Warning : (Severity?)null)
                .Add("Drifttimmar", d.PowerOnHours is { } h ? $"{h:N0} h".Replace(",", " ") : "")
                .Add("Firmware", d.Firmware));
        }

        foreach (var v in r.Volumes)
        {
            // Free percent below 5 gives Critical and below 15 gives Warning. For example, 10%
            // free gives Warning.
            var sev = v.FreePercent < 5 ? Severity.Critical : v.FreePercent < 15 ? Severity.Warning : (Severity?)null;
            // The title uses the volume label, or the drive type when there is no label.
            s.Groups.Add(new InfoGroup(v.Letter + " " + (v.Label.Length > 0 ? v.Label : v.DriveType),
                v.IsSystem ? "Enhet · Windows" : "Enhet")
                { Usage = v.UsedPercent, UsageText = Format.Bytes(v.Free) + " ledigt av " + Format.Bytes(v.Total) }
                .Add("Ledigt", Format.Bytes(v.Free) + " (" + Format.Percent(v.FreePercent) + ")", sev)
                .Add("Använt", Format.Bytes(v.Total - v.Free))
                .Add("Storlek", Format.Bytes(v.Total))
                .Add("Filsystem", v.FileSystem)
                .Add("Typ", v.DriveType));
        }
        return s;
    }

    private static InfoSection SecuritySection(RawData r)
    {
        var sec = r.Security;
        var s = new InfoSection("security", "Säkerhet", "Virusskydd, brandvägg, kryptering och skydd i firmware.", "\uE72E");

        var av = new InfoGroup("Virusskydd", "");
        // A disabled product shows as off but carries no mark. Only enabled products are rated,
        // Good when up to date and Warning otherwise.
        foreach (var p in sec.Antivirus)
            av.Add(p.Name, p.Enabled ? (p.UpToDate ? "Aktivt · uppdaterat" : "Aktivt · inaktuellt") : "Avstängt",
                   p.Enabled ? (p.UpToDate ? Severity.Good : Severity.Warning) : (Severity?)null);
        // The Defender rows are only shown when the Defender state could be read at all; the
        // state itself is not displayed.
        if (sec.DefenderEnabled is not null)
        {
            av.Add("Defender realtidsskydd", Format.YesNo(sec.DefenderRealtime, "På", "Av", "Okänt"),
                   sec.DefenderRealtime == true ? Severity.Good : (Severity?)null);
            // Age 0 gets its own wording. More than 7 days gives Warning, and a null age never
            // matches the comparison.
            av.Add("Definitioner", sec.SignatureAgeDays is { } sa ? (sa == 0 ? "Uppdaterade idag" : $"{sa} dagar gamla") : "",
                   sec.SignatureAgeDays > 7 ? Severity.Warning : (Severity?)null);
            av.Add("Senaste snabbsökning", sec.QuickScanAgeDays is { } qa ? (qa == 0 ? "Idag" : $"{qa} dagar sedan") : "");
        }
        // Runs after the product and Defender rows, so the placeholder appears only when neither
        // source added any row.
        if (av.Rows.Count == 0) av.Add("Status", "Kunde inte läsas");
        s.Groups.Add(av);

        // The domain firewall row carries no severity, unlike the private and public rows.
        var fw = new InfoGroup("Brandvägg", "")
            .Add("Privat nätverk", Format.YesNo(sec.FirewallPrivate, "På", "Av", "Okänt"),
                 sec.FirewallPrivate == true ? Severity.Good : sec.FirewallPrivate == false ? Severity.Warning : (Severity?)null)
            .Add("Offentligt nätverk", Format.YesNo(sec.FirewallPublic, "På", "Av", "Okänt"),
                 sec.FirewallPublic == true ? Severity.Good : sec.FirewallPublic == false ? Severity.Warning : (Severity?)null)
            .Add("Domännätverk", Format.YesNo(sec.FirewallDomain, "På", "Av", "Okänt"));
        foreach (var p in sec.FirewallProducts)
            fw.Add("Brandväggsprogram", p);
        s.Groups.Add(fw);

        var m = r.Machine;
        s.Groups.Add(new InfoGroup("System", "")
            .Add("Användarkontokontroll (UAC)", Format.YesNo(sec.Uac, "På", "Av", "Okänt"),
                 sec.Uac == true ? Severity.Good : sec.Uac == false ? Severity.Warning : (Severity?)null)
            .Add("TPM", sec.TpmPresent == null ? "Okänt" : sec.TpmPresent.Value ? "Ja" + (sec.TpmVersion.Length > 0 ? " – version " + sec.TpmVersion : "") : "Hittades inte",
                 sec.TpmPresent == false ? Severity.Warning : sec.TpmVersion == "2.0" ? Severity.Good : (Severity?)null)
            .Add("Secure Boot", Format.YesNo(m.SecureBoot, "På", "Av", "Okänt"),
                 m.SecureBoot == false ? Severity.Warning : m.SecureBoot == true ? Severity.Good : (Severity?)null)
            .Add("BitLocker (systemenhet)", sec.BitLocker.Length > 0 ? sec.BitLocker : "Okänt",
                 sec.BitLockerOn == true ? Severity.Good : (Severity?)null)
            .Add("Körs som administratör", sec.IsAdmin ? "Ja" : "Nej"));

        return s;
    }

    private static InfoSection NetworkSection(RawData r)
    {
        var s = new InfoSection("network", "Nätverk", "Aktiva nätverkskort och adresser.", "\uE968");
        foreach (var n in r.Network)
        {
            // An adapter with a gateway gets "used for internet" in its subtitle.
            s.Groups.Add(new InfoGroup(n.Name, n.Gateway.Length > 0 ? n.Type + " · används för internet" : n.Type)
                .Add("Beskrivning", n.Description)
                .Add("Länkhastighet", Format.LinkSpeed(n.Speed),
                     !n.IsWireless && n.Speed is > 0 and <= 100_000_000 && n.Gateway.Length > 0 ? Severity.Info : (Severity?)null)
                .Add("IPv4-adress", n.IPv4)
                .Add("Gateway", n.Gateway)
                .Add("DNS", n.Dns)
                .Add("MAC-adress", Format.Mac(n.Mac)));
        }
        // The placeholder group keeps the section non-empty when no active adapters were found.
        if (r.Network.Count == 0) s.Groups.Add(new InfoGroup("Inga aktiva nätverkskort", ""));
        return s;
    }

    private static InfoSection BatterySection(RawData r)
    {
        var b = r.Battery;
        var s = new InfoSection("battery", "Batteri", "Laddning och batteriets hälsa.", "\uE83F");
        // Falls back to a generic title when the battery reports no name.
        var g = new InfoGroup(b.Name.Length > 0 ? b.Name : "Batteri", "")
            .Add("Laddning", b.ChargePercent is { } cp ? $"{cp} %" : "")
            .Add("Status", b.Status)
            .Add("Hälsa", b.HealthPercent is { } h ? Format.Percent(h) + " av ursprunglig kapacitet" : "",
                 b.HealthPercent is < 60 ? Severity.Warning : b.HealthPercent is < 80 ? Severity.Info : b.HealthPercent != null ? Severity.Good : (Severity?)null)
            .Add("Ursprunglig kapacitet", b.DesignCapacity is { } dc ? $"{dc:N0} mWh".Replace(",", " ") : "")
            .Add("Full laddning nu", b.FullCapacity is { } fc ? $"{fc:N0} mWh".Replace(",", " ") : "")
            .Add("Laddcykler", b.CycleCount?.ToString());
        // The charge bar is shown only when a charge percentage was read.
        if (b.ChargePercent is { } p) { g.Usage = p; g.UsageText = $"Laddat till {p} %"; }
        s.Groups.Add(g);
        return s;
    }

    /// <summary>
    /// Drops null, empty and whitespace-only parts before joining, so separators never double up.
    /// For example, Join(" · ", "", "Laptop") gives "Laptop".
    /// </summary>
    private static string Join(string sep, params string[] parts)
        => string.Join(sep, parts.Where(p => !string.IsNullOrWhiteSpace(p)));
    /// <summary>
    /// Declared as an extension but called here as a plain method. Any blank value becomes a dash.
    /// </summary>
    private static string OrDash(this string s) => string.IsNullOrWhiteSpace(s) ? "–" : s;
}
