/*
 * Decides once per process whether the running Windows can host BLE programming, and exposes the
 * OS version it read to decide. The version comes from RtlGetVersion through a native call, with
 * the update build revision added from the registry when it can be read. The static lazy fields
 * cache the version, the overall verdict and the API probe, so the native call, the registry read
 * and each probe run at most once. DetermineIfWindowsMeetsTheMinimumRequirementsForThisProgrammer
 * checks the version first, then probes for version 6 of the UniversalApiContract and for the BLE
 * pairing property, and logs the outcome. All cached state is static, so every instance, including
 * the shared one from Common, reports the same values.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using Microsoft.Win32;
using Windows.Foundation.Metadata;
namespace PRINOZO.FCP.Programmers.BLE.WindowsBluetooth
{
    public class WindowsBluetoothCompatibility : IWindowsBluetoothCompatibility
    {
      /// <summary>
      /// The two type checks come first and short-circuit, so the property probe runs only once
      /// both types are known to exist; the whole probe is evaluated only if the contract check
      /// succeeds.
      /// </summary>
      private static readonly Lazy<bool> _wasSecureConnectionUsedForPairingPropertyPresent = new (() => ApiInformation.IsTypePresent("Windows.Devices.Bluetooth.BluetoothAdapter")
                                                                                                                                 && ApiInformation.IsTypePresent("Windows.Devices.Bluetooth.BluetoothLEDevice")
                                                                                                                                 && ApiInformation.IsPropertyPresent("Windows.Devices.Bluetooth.BluetoothLEDevice", "WasSecureConnectionUsedForPairing"));
      public bool IsEnabled { get; init; } = true;

      private static WindowsBluetoothCompatibility? _common;

      public static IWindowsBluetoothCompatibility Common
      {
        get
        {
            return ThreadSafe.LazyInit(ref _common);
        }
      }

      /// <summary>
      /// Lazy&lt;T&gt; defaults to ExecutionAndPublication, so concurrent first reads still run the
      /// factory once and all see the same cached verdict.
      /// </summary>
      private static readonly Lazy<bool> _getIsWindowsRecentEnoughToSupportBleProgramming = new(DetermineIfWindowsMeetsTheMinimumRequirementsForThisProgrammer);

      private static readonly Lazy<WindowsOperatingSystemVersion> _windowsVersion = new (GetWindowsOperatingSystemVersion);

      public bool IsWindowsRecentEnoughToSupportBleProgramming => _getIsWindowsRecentEnoughToSupportBleProgramming.Value;
      /// <summary>
      /// Null when the process is not on Windows or RtlGetVersion failed; the value is read once
      /// and never refreshed.
      /// </summary>
      public WindowsOperatingSystemVersion WindowsVersion => _windowsVersion.Value;


      /// <summary>
      /// Worked cases: 6.3 fails the major check; 10.0.15063 fails the build check; 10.0.19045
      /// passes on build; any version with major 10 or more and a nonzero minor passes without
      /// looking at the build.
      /// </summary>
      private static bool GetIsOperatingSystemPlatformAndVersionSupported(ICategorizedLogger? log = null)
      {
        if (_windowsVersion.Value is null)
        {
            log?.Info("This operating system isn't Windows or the call to RtlGetVersion failed, we cannot retrieve version information.");
            return false;
        }

        if (_windowsVersion.Value.Major < 10)
        {
            log?.Info($"The Major Version of Windows is {_windowsVersion.Value.Major} which precedes Windows 10.");
            return false;
        }

        // A nonzero minor is accepted outright; with minor 0, as on every 10.x release, only the
        // build number decides.
        if (_windowsVersion.Value.Major >= 10 && _windowsVersion.Value.Minor > 0)
        {
            return true;
        }

        //Windows 10 1709 (RS3) or later
        return _windowsVersion.Value.Build >= 16299 ? true : false;
      }


      /// <summary>
      /// The version gate runs first, so the contract and type probes are attempted only on a build
      /// that already passed it.
      /// </summary>
      private static bool DetermineIfWindowsMeetsTheMinimumRequirementsForThisProgrammer()
      {
        ICategorizedLogger log = Logger.Common().BindCategory("WindowsBLE");

        if (!GetIsOperatingSystemPlatformAndVersionSupported(log))
        {
            return false;
        }
        
        
        // Gathers the result of each probe so that a single log line reports them all together.
        System.Text.StringBuilder compatTypePresentResults = new (64);
        bool allContractRequiredTypesRegistered = ApiInformation.IsApiContractPresent("Windows.Foundation.UniversalApiContract", 6);
        compatTypePresentResults.AppendLine($"System supports major version {6} of the UniversalApiContract: {allContractRequiredTypesRegistered}");

        if (allContractRequiredTypesRegistered)
        {
            // Passing the contract check is not enough by itself; the result is replaced by the
            // secure-pairing property probe.
            allContractRequiredTypesRegistered = _wasSecureConnectionUsedForPairingPropertyPresent.Value;
            compatTypePresentResults.AppendLine($"\tSystem supports sufficient BLE types for PRINOZO's use: {allContractRequiredTypesRegistered}");
        }

        log.Info($"Windows BLE support result: {allContractRequiredTypesRegistered}{System.Environment.NewLine}\t{compatTypePresentResults}");

        return allContractRequiredTypesRegistered;
      }

      /// <summary>
      /// Returns null when the value is absent, has an unexpected type, or the read throws, so a
      /// missing revision never stops version detection. A REG_DWORD comes back boxed as int, hence
      /// the cast to uint.
      /// </summary>
      private static uint? TryGetUpdateBuildRevisionFromRegistry(ICategorizedLogger? log = null)
      {
        try
        {
            object? ubr = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "UBR", null);
            return ubr switch
                   {
                       int ubrAsInt => (uint)ubrAsInt,
                       uint ubrAsUint => ubrAsUint,
                       _ => null
                   };
        }
        catch (Exception readUbrException)
        {
            log?.Debug("Caught " + readUbrException.Message + " attempting to read the UBR from the registry", readUbrException);
            return null;
        }
      }

      /// <summary>
      /// Returns null rather than throwing on every failure path, and the caller treats null as
      /// unsupported.
      /// </summary>
      private static WindowsOperatingSystemVersion? GetWindowsOperatingSystemVersion()
      {
        ICategorizedLogger? log = Logger.Common().BindCategory("WindowsBLE");

        if (!OperatingSystem.IsWindows())
        {
            log?.Info("The operating system is not Windows, Windows Bluetooth is not supported.");
            return null;
        }

        // dwOSVersionInfoSize must hold the struct size before the call, as RtlGetVersion
        // requires.
        Vanara.PInvoke.Kernel32.OSVERSIONINFOEX osVersionInfo = new ()
                                                                {
                                                                    dwOSVersionInfoSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf<Vanara.PInvoke.Kernel32.OSVERSIONINFOEX>()
                                                                };

        Vanara.PInvoke.NTStatus rtlGetVersionCallResult = NativeMethods.NtDllRtlGetVersion(ref osVersionInfo);

        if (!rtlGetVersionCallResult.Succeeded)
        {
            log?.Info($"The call to RtlGetVersion returned {rtlGetVersionCallResult.Code} instead of success, we cannot retrieve version information.");
            return null;
        }

        uint? updateBuildRevisionNumber = TryGetUpdateBuildRevisionFromRegistry(log);
        // The revision is logged even when it is null, in which case it shows as empty after the
        // last dot.
        log?.Info($"Windows Major.Minor.Build.(UBR) Version: {osVersionInfo.dwMajorVersion}.{osVersionInfo.dwMinorVersion}.{osVersionInfo.dwBuildNumber}.{updateBuildRevisionNumber}, Product Type: {osVersionInfo.wProductType}");

        //see https://learn.microsoft.com/en-us/windows/win32/api/winnt/ns-winnt-osversioninfoexw
        return new WindowsOperatingSystemVersion(osVersionInfo.dwMajorVersion,
                                                 osVersionInfo.dwMinorVersion,
                                                 osVersionInfo.dwBuildNumber,
                                                 updateBuildRevisionNumber, //Optional
                                                 osVersionInfo.wServicePackMajor,
                                                 osVersionInfo.wServicePackMinor);
      }
    }
}
