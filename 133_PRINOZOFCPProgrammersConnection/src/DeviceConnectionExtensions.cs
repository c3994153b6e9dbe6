using PRINOZO.Common.Extensions.System;
using System;

namespace PRINOZO.FCP.Programmers.Connection
{
    public static class DeviceConnectionExtensions
    {
        /// <summary>
        /// Tears down a connection and reestablishes the connection.
        /// First, the existing connection is disconnected.
        /// Next, the same connection is reestablished.
        /// For example, after a restart, BLE aid connections are likely invalid and the connection must be reset.
        /// </summary>
        /// <param name="connection">Connection to be reset.</param>
        public static void ResetConnection(
            this IBleDeviceConnection connection)
        {
            // Throws if not connected, so this cannot be used to reconnect a dropped link.
            if (!connection.IsConnected())
                throw new InvalidOperationException(
                    "Currently there is no connection. Cannot reset connection if a connection is not established.");
            // Disconnect must finish before the same connection reconnects; both calls block.
            connection.Disconnect();
            connection.Connect();
        }
        
        /// <summary>Return this object as an <see cref="IBleSecurityManagerDeviceConnection"/> instance.</summary>
        /// <returns>This object as an <see cref="IBleSecurityManagerDeviceConnection"/>, or null if it is not castable to one.</returns>
        public static IBleSecurityManagerDeviceConnection AsBleSecurityManagerDeviceConnection(this IBleDeviceConnection bleDeviceConnection)
        {
            // Each As helper returns null rather than throwing when the instance lacks the
            // interface, so callers must null-check.
            return bleDeviceConnection as IBleSecurityManagerDeviceConnection;
        }
        
        /// <summary>Return this object as an <see cref="IBleConnectionParametersDeviceConnection"/> instance.</summary>
        /// <returns>This object as an <see cref="IBleConnectionParametersDeviceConnection"/>, or null if it is not castable to one.</returns>
        public static IBleConnectionParametersDeviceConnection AsBleConnectionParametersDeviceConnection(this IBleDeviceConnection bleDeviceConnection)
        {
            return bleDeviceConnection as IBleConnectionParametersDeviceConnection;
        }

        /// <summary>Return this object as an <see cref="IExtendedBleDeviceConnection"/> instance.</summary>
        /// <returns>This object as an <see cref="IExtendedBleDeviceConnection"/>, or null if it is not castable to one.</returns>
        public static IExtendedBleDeviceConnection AsExtendedBleDeviceConnection(this IBleDeviceConnection bleDeviceConnection)
        {
            return bleDeviceConnection as IExtendedBleDeviceConnection;
        }
        
        /// <summary>Returns an <see cref="IBleDeviceConnection"/> instance from an <see cref="IDeviceConnection"/> instance.</summary>
        public static IBleDeviceConnection AsBleDeviceConnection(this IDeviceConnection deviceConnection)
        {
            // Null input yields null.
            return deviceConnection as IBleDeviceConnection;
        }
    }
}
