/*
 * Supplies a device for the requested side without probing the bus. The returned
 * SpeedportProgrammableDevice is built from the side and the stored wired connection, whether or
 * not anything answers on that channel.
 */
using PRINOZO.FCP.Programmers.Commands;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Programmers.SpeedPort.Commands
{
    public class SpeedportForceDeviceDiscoveryCommand : IForceDeviceDiscoveryCommand
    {
        private readonly ICanOpenWiredDeviceConnection _programmerConnection;

        public SpeedportForceDeviceDiscoveryCommand(ICanOpenWiredDeviceConnection programmerConnection)
        {
            _programmerConnection = programmerConnection;
        }

        public IProgrammableDevice ForceDeviceDiscovery(PRINOZO.Common.ComponentFramework.Data.Side side)
        {
            return new SpeedportProgrammableDevice(side, _programmerConnection);
        }
    }
}
