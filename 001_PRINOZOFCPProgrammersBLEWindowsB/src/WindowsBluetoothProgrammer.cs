/*
 * Represents one BLE transceiver reachable through Windows Bluetooth as a programmer, identified
 * by its serial number. Opening builds a WindowsBluetoothProgrammerConnection from the transceiver
 * info, the stored OS version and a "WindowsBLE" logger, then awaits its OpenAsync. If opening
 * fails, the connection is disposed before the exception is rethrown, so the caller gets either an
 * open connection or the exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using System.Runtime.Versioning;

namespace PRINOZO.FCP.Programmers.BLE.WindowsBluetooth
{
    public class WindowsBluetoothProgrammer : BleProgrammer, IEquatable<WindowsBluetoothProgrammer>
    {
      private readonly WindowsOperatingSystemVersion _windowsOperatingSystemVersion;
      
      /// <summary>
      /// The null-forgiving operator only silences the compiler; a null cached version, as on a
      /// non-Windows system, still reaches ThrowIfNull in the constructor below.
      /// </summary>
      public WindowsBluetoothProgrammer() : this(null, WindowsBluetoothCompatibility.Common.WindowsVersion!)
      {
      }
      
        public WindowsBluetoothProgrammer(BleTransceiverInfo? transceiverInfo, WindowsOperatingSystemVersion windowsOperatingSystemVersion) : base(transceiverInfo, ProgrammerType.WindowsBluetooth)
        {
            _windowsOperatingSystemVersion = windowsOperatingSystemVersion.ThrowIfNull();
        }

        public override string Serial => TransceiverInfo.SerialNumber;

        /// <summary>
        /// Two programmers are equal when their serials match, whatever else differs.
        /// </summary>
        public bool Equals(WindowsBluetoothProgrammer? other) => other is not null && other.Serial == Serial;

        [SupportedOSPlatform("windows10.0.16299.0")]
        public override async Task<IProgrammerConnection?> OpenAsync(ICommonDataPath commonDataPath, Logger? logger, CancellationToken cancellationToken = default)
        {
          logger ??= Logger.Common();
          
          WindowsBluetoothProgrammerConnection programmerConnection = new (TransceiverInfo, _windowsOperatingSystemVersion, logger.BindCategory("WindowsBLE"));
          
          try
          {
            await programmerConnection.OpenAsync().ConfigureAwait(false);
            return programmerConnection;
          }
          catch
          {
            // Disposing before the bare rethrow keeps a half-opened connection from staying open
            // and keeps the original stack trace.
            await programmerConnection.DisposeAsync().ConfigureAwait(false);
            throw;
          }
        }
    }
}
