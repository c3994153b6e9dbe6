using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols
{
  /// <summary>
  /// Builds identify commands per connection kind. The Bluetooth overload takes
  /// IBluetoothGattAccess and has no logger parameter, unlike the general and wired overloads,
  /// which accept an optional logger that may be null.
  /// </summary>
  public interface IIdentifyCommandFactory
  {
    /// <summary>
    /// Create an IIdentifyCommand that is tailored to the device implementing it.
    /// </summary>
    /// <param name="connection">The IDeviceConnection that the factory will use for the identify command with</param>
    /// <param name="logger">An optional logger that can be passed to the connection</param>
    /// <returns>An IIdentifyCommand</returns>
    IIdentifyCommand CreateIdentifyCommandFor( IDeviceConnection connection, ICategorizedLogger logger = null );

    /// <summary>
    /// Create an IIdentifyCommand that is tailored to the Bluetooth device implementing it.
    /// </summary>
    /// <param name="bluetoothConnection">The IBluetoothGattAccess that the factory will use for the identify command with</param>
    /// <returns>An IIdentifyCommand</returns>
    IIdentifyCommand CreateIdentifyCommandFor(IBluetoothGattAccess bluetoothConnection);

    /// <summary>
    /// Create an IIdentifyCommand that is tailored to the wired device implementing it.
    /// </summary>
    /// <param name="wiredConnection">The IWiredDeviceConnection that the factory will use for the identify command with</param>
    /// <param name="logger">An optional logger that can be passed to the connection</param>
    /// <returns>An IIdentifyCommand</returns>
    IIdentifyCommand CreateIdentifyCommandFor(IWiredDeviceConnection wiredConnection, ICategorizedLogger logger = null);
  }
}
