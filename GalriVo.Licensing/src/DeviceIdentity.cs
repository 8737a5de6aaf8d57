/*
 * Derives identifiers for the current machine from a SHA-256 hash of the Windows MachineGuid,
 * machine name, user name, first active non-loopback MAC address and process architecture.
 * DeviceFingerprint produces the full hash. ShortDeviceId and InstanceName each recompute it and
 * take a prefix for display or naming. Lookups that fail return empty strings and are dropped from
 * the hashed input.
 */
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace GalriVo.Licensing;

public static class DeviceIdentity
{
    public static string DeviceFingerprint()
    {
        var components = new[]
        {
            WindowsMachineGuid(),
            Environment.MachineName,
            Environment.UserName,
            PrimaryMacAddress(),
            RuntimeInformation.ProcessArchitecture.ToString()
        };
        // Empty parts are dropped before joining and the whole string is lowercased, so a missing
        // MAC or GUID shortens the input rather than leaving an empty field between separators.
        var raw = string.Join("|", components.Where(p => !string.IsNullOrEmpty(p))).ToLowerInvariant();
        // If every part is empty, the input falls back to the process id, which differs between
        // runs.
        if (string.IsNullOrEmpty(raw)) raw = $"fallback|{Environment.ProcessId}";
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(raw));
        // Yields 64 lowercase hex characters, which ShortDeviceId and InstanceName slice.
        return Convert.ToHexStringLower(hash);
    }

    /// <summary>Short public device id (e.g. PC-A1B2C3D4E5).</summary>
    public static string ShortDeviceId()
    {
        var fp = DeviceFingerprint();
        // Uses the first 10 of the 64 hex characters, upper-cased.
        return "PC-" + fp[..10].ToUpperInvariant();
    }

    /// <summary>Sanitized instance name for this machine.</summary>
    public static string InstanceName()
    {
        var safe = Environment.MachineName.Trim();
        if (safe.Length == 0) safe = "Windows-PC";
        // Any character other than a letter, digit, hyphen or underscore becomes a hyphen, e.g.
        // "Lab PC.01" becomes "Lab-PC-01".
        safe = new string(safe.Select(c => char.IsLetterOrDigit(c) || c is '-' or '_' ? c : '-').ToArray());
        // With the 8-character prefix, separator and 8 hex characters, the name is at most 45
        // characters.
        if (safe.Length > 28) safe = safe[..28];
        var fp = DeviceFingerprint();
        return $"GalriVo-{safe}-{fp[..8]}";
    }

    private static string WindowsMachineGuid()
    {
        if (!OperatingSystem.IsWindows()) return "";
        try
        {
            using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            // A missing key or a MachineGuid value that is not a string yields an empty string.
            return key?.GetValue("MachineGuid") as string ?? "";
        }
        catch (Exception ex) when (ex is System.Security.SecurityException or UnauthorizedAccessException or IOException)
        {
            return "";
        }
    }

    private static string PrimaryMacAddress()
    {
        try
        {
            // Takes the first interface, in the order the system lists them, that is up and not
            // loopback.
            var nic = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up
                                     && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            return nic?.GetPhysicalAddress().ToString() ?? "";
        }
        catch (NetworkInformationException)
        {
            return "";
        }
    }
}
