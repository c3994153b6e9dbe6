using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.Commands.Implementations;

namespace PRINOZO.FCP.Protocols
{
    /// <summary>
    /// Provides common behavior for creating an <see cref="IIdentifyCommand"/> instance.
    /// </summary>
    public class IdentifyCommandFactory : IIdentifyCommandFactory
    {
        /// <summary>
        /// Backing variable for the <see cref="Common"/> property.
        /// </summary>
        private static IdentifyCommandFactory _common;

        /// <summary>
        /// Gets the common ID command factory.
        /// </summary>
        public static IIdentifyCommandFactory Common => ThreadSafe.LazyInit(ref _common);

        /// <summary>
        /// Creates an identify command for a generic <see cref="IDeviceConnection"/> instance.
        /// </summary>
        /// <param name="connection">The connection instance.</param>
        /// <param name="logger">The logger to use, if any.</param>
        /// <returns>An identify command if a valid one was found.</returns>
        public IIdentifyCommand CreateIdentifyCommandFor(IDeviceConnection connection, ICategorizedLogger logger = null)
        {
            // BLE GATT access is tried first; the wired attempt runs only when no GATT command is
            // available, and null comes back when neither applies.
            return CreateIdentifyCommandFor(connection as IBluetoothGattAccess) ??
                   CreateIdentifyCommandFor(connection as IWiredDeviceConnection, logger);
        }

        /// <summary>
        /// Creates an identify command for a <see cref="IBluetoothGattAccess"/> instance.
        /// </summary>
        /// <param name="bluetoothConnection">The connection.</param>
        /// <returns>An identify command if a valid one was found.</returns>
        public IIdentifyCommand CreateIdentifyCommandFor(IBluetoothGattAccess bluetoothConnection)
        {
            // Returns null when the connection is not GATT-capable or the device does not support
            // the version characteristic.
            return GattVersionNumberIdentifyCommand.CreateIfSupportedFor(bluetoothConnection);
        }

        /// <summary>
        /// Creates an identify command for a <see cref="IWiredDeviceConnection"/> instance.
        /// </summary>
        /// <param name="wiredConnection">The connection.</param>
        /// <param name="logger">The logger to use, if any.</param>
        /// <returns>An identify command if a valid one was found.</returns>
        public IIdentifyCommand CreateIdentifyCommandFor(IWiredDeviceConnection wiredConnection, ICategorizedLogger logger = null)
        {
            if (wiredConnection == null)
            {
                // A null connection yields null, not an exception, so the generic overload can
                // fall through.
                return null;
            }

            return new ReadWriteIdentifyCommand(wiredConnection, logger: logger);
        }
    }
}
