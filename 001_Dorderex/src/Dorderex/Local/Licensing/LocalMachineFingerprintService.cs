/*
 * Builds a machine fingerprint by pipe-joining a fixed prefix, the machine name, user domain, OS
 * version string and, on Windows, the registry MachineGuid, each trimmed.
 */
using Microsoft.Win32;

namespace Dorderex.Local.Licensing;

public sealed class LocalMachineFingerprintService : ILocalMachineFingerprintService
{
    public string GetFingerprint()
    {
        var machineName = Environment.MachineName ?? "";
        var domainName = Environment.UserDomainName ?? "";
        var osVersion = Environment.OSVersion.VersionString ?? "";
        var machineGuid = GetMachineGuid() ?? "";

        var raw = string.Join("|",
            "Dorderex.Local",
            machineName.Trim(),
            domainName.Trim(),
            osVersion.Trim(),
            machineGuid.Trim()
        );

        // The raw joined text is returned unhashed, so changing any part changes the fingerprint.
        return raw;
    }

    private static string? GetMachineGuid()
    {
        try
        {
            // Non-Windows systems and any registry error yield null, which leaves the last segment
            // empty.
            if (!OperatingSystem.IsWindows())
                return null;

            using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            return key?.GetValue("MachineGuid")?.ToString();
        }
        catch
        {
            return null;
        }
    }
}
