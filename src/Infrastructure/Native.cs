/*
 * Wraps a few Windows calls (admin check, firmware type, TPM lookup through the TPM Base Services
 * library, registry reads and running work on an STA thread) so that callers get a plain value
 * instead of an exception. Each public method catches failures and falls back to false, "", null
 * or default.
 */
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace PcInfo.Infrastructure;

/// <summary>Lättviktiga systemanrop (kernel32/advapi/tbs) + registerhjälp.</summary>
public static class Native
{
    [DllImport("kernel32.dll")]
    private static extern bool GetFirmwareType(out int firmwareType);

    [StructLayout(LayoutKind.Sequential)]
    private struct TpmDeviceInfo
    {
        public uint StructVersion;
        public uint TpmVersion;       // 1 = 1.2, 2 = 2.0
        public uint TpmInterfaceType;
        public uint TpmImpRevision;
    }

    [DllImport("tbs.dll")]
    private static extern uint Tbsi_GetDeviceInfo(uint size, ref TpmDeviceInfo info);

    public static bool IsAdmin()
    {
        try
        {
            using var id = System.Security.Principal.WindowsIdentity.GetCurrent();
            var p = new System.Security.Principal.WindowsPrincipal(id);
            return p.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }
        catch { return false; }
    }

    /// <summary>Firmware-typ via kernel32.</summary>
    public static string FirmwareType()
    {
        try
        {
            // GetFirmwareType reports 1 for legacy BIOS and 2 for UEFI, and any other value maps
            // to "".
            if (GetFirmwareType(out int ft))
                return ft == 2 ? "UEFI" : ft == 1 ? "BIOS (Legacy)" : "";
        }
        catch { }
        return "";
    }

    /// <summary>TPM utan WMI: finns den och vilken version.</summary>
    public static (bool? Present, string Version) Tpm()
    {
        try
        {
            var info = new TpmDeviceInfo { StructVersion = 1 };
            uint r = Tbsi_GetDeviceInfo((uint)Marshal.SizeOf<TpmDeviceInfo>(), ref info);
            // Gives a three-state answer: result 0 means a TPM is present, the not-found code
            // means none, and any other failure returns null for unknown.
            if (r == 0)
            {
                return (true, info.TpmVersion == 2 ? "2.0" : info.TpmVersion == 1 ? "1.2" : "");
            }
            if (r == 0x8028400F) // TBS_E_TPM_NOT_FOUND
                return (false, "");
        }
        catch { }
        return (null, "");
    }

    /// <summary>Läser ett registervärde, som standard i 64-bitarsvyn.</summary>
    public static object? Reg(RegistryHive hive, string path, string name, RegistryView view = RegistryView.Registry64)
    {
        try
        {
            using var baseKey = RegistryKey.OpenBaseKey(hive, view);
            // OpenSubKey returns null for a missing key, and key?. turns that into a null result
            // without an exception.
            using var key = baseKey.OpenSubKey(path);
            return key?.GetValue(name);
        }
        catch { return null; }
    }

    public static string RegStr(RegistryHive hive, string path, string name)
        => Reg(hive, path, name)?.ToString()?.Trim() ?? "";

    public static int? RegInt(RegistryHive hive, string path, string name)
    {
        try
        {
            var v = Reg(hive, path, name);
            // Convert.ToInt32 accepts DWORD values and numeric strings; a non-numeric value throws
            // and is returned as null.
            return v is null ? null : Convert.ToInt32(v);
        }
        catch { return null; }
    }

    public static bool KeyExists(RegistryHive hive, string path)
    {
        try
        {
            // Always reads the 64-bit view, whereas Reg lets the caller choose the view.
            using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
            using var key = baseKey.OpenSubKey(path);
            return key is not null;
        }
        catch { return false; }
    }

    /// <summary>Kör en funktion i en tråd med STA-apartment.</summary>
    public static T? RunSta<T>(Func<T?> func, int timeoutMs = 8000)
    {
        T? result = default;
        // An exception from func is swallowed inside the thread and leaves result at default, and
        // IsBackground keeps a hung thread from holding the process open.
        var t = new Thread(() => { try { result = func(); } catch { } }) { IsBackground = true };
        t.SetApartmentState(ApartmentState.STA);
        t.Start();
        // On timeout the caller gets default while the thread keeps running, and its late result
        // is discarded.
        return t.Join(timeoutMs) ? result : default;
    }
}
