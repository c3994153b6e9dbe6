/*
 * Builds a RemoteDeviceConnection from the given side, MTU, service-to-characteristic map, message
 * handler and logger, reordering them for its constructor, which rejects Side.None and checks the
 * other arguments, so invalid input throws from this call.
 */
namespace PRINOZO.FCP.Programmers.BLE.Remote.Device
{
    using System.Collections.Generic;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Programmers.Connection.Gatt;

    /// <summary>Factory class for creating connections to remote programmers.</summary>
    public class RemoteDeviceConnectionFactory : IRemoteDeviceConnectionFactory
    {
        public IRemoteDeviceConnection GetRemoteDeviceConnection(ICategorizedLogger logger, IRemoteProgrammerMessageHandler messageHandler, Side side, int mtu, IDictionary<Uuid, IEnumerable<Uuid>> servicesAndCharacteristics)
        {
            return new RemoteDeviceConnection(side, mtu, servicesAndCharacteristics, messageHandler, logger);
        }
    }
}
