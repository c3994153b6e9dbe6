/*
 * Reads the 32-bit registry view under HKEY_LOCAL_MACHINE to find another installed host
 * application and choose the manufacturer to start it with. GetInspirePath derives an executable
 * name from the current process name inside the registered install directory and switches to a
 * second host name when the first candidate file is absent. GetInspireManufacturerToLaunch picks a
 * manufacturer subkey name.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;

namespace ProFit.Application.GlobalViews.Toast.ViewModels;

public static class PlatformUtilities
{
    private static readonly string InspireRegistryPath = @"SOFTWARE\Zenrovio Laboratories\PFS.NET";

    public static string GetInspirePath()
    {
        using RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32); using RegistryKey softwareKey = localKey.OpenSubKey(InspireRegistryPath); object installPath = softwareKey?.GetValue("InstallDir");
        // A missing key or InstallDir value yields an empty string rather than null.
        string path = installPath?.ToString() ?? string.Empty;
        if (string.IsNullOrEmpty(path))
        {
            return string.Empty;
        }

        string processName = Process.GetCurrentProcess().ProcessName;
        // The name is mapped as in this example: "ProFit.Host.Standalone" becomes
        // "Zenrovio.Inspire.Host.Standalone.exe".
        processName = processName.Replace("ProFit", "Inspire");
        processName = "Zenrovio." + processName;
        string finalPath = Path.Combine(path, processName + ".exe");
        // Only this first candidate is checked on disk; the fallback path below is returned
        // without a check.
        if (File.Exists(finalPath))
        {
            return finalPath;
        }
        // Other process names return the same unfound path again.
        if (processName.EndsWith("Host.Standalone"))
        {
            processName = processName.Replace("Standalone", "Noah4Host");
        }
        return Path.Combine(path, processName + ".exe");
    }

    /// <summary>
    /// Returns the requested manufacturer if it is registered, otherwise "Zenrovio", otherwise the
    /// first registered one.
    /// </summary>
    public static string GetInspireManufacturerToLaunch(string requestedManufacturer)
    {
        using RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32); using RegistryKey softwareKey = localKey.OpenSubKey(InspireRegistryPath); using RegistryKey manufacturers = softwareKey?.OpenSubKey("Manufacturers"); using RegistryKey manufacturerKey = manufacturers?.OpenSubKey(requestedManufacturer);
        if (manufacturerKey != null)
        {
            return requestedManufacturer;
        }

        using RegistryKey defaultManufacturerKey = manufacturers?.OpenSubKey("Zenrovio");
        // The last fallback takes the first subkey name, and a missing Manufacturers key yields
        // null.
        return defaultManufacturerKey != null ? "Zenrovio" : manufacturers?.GetSubKeyNames()[0];
    }
}
