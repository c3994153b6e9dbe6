/*
 * Creates RemoteProgrammableDevice instances through its internal constructor, reordering the
 * arguments to match it. No connection factory is passed, so each device falls back to a default
 * RemoteDeviceConnectionFactory, and the side, MTU and map are validated inside that constructor.
 */
namespace PRINOZO.FCP.Programmers.BLE.Remote.Device
{
    #region Using Statements
    using System.Collections.Generic;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Programmers.Connection.Gatt;
    #endregion

    /// <summary>Factory class for remote programmable devices.</summary>
    public class RemoteProgrammableDeviceFactory : IRemoteProgrammableDeviceFactory
    {
        public IRemoteProgrammableDevice GetProgrammableDevice(
            ICategorizedLogger logger, IRemoteProgrammerMessageHandler messageHandler, Side side, int mtu,
            IDictionary<Uuid, IEnumerable<Uuid>> serviceAndCharacteristicDictionary)
        {
            return new RemoteProgrammableDevice(logger, side, messageHandler, mtu, serviceAndCharacteristicDictionary);
        }
    }
}
