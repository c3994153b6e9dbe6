using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.Commands;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Programmers.NoahLinkWired.Commands
{
    /// <summary>
    /// Hands out a device on a side without checking that a device answers there.
    /// </summary>
    public class NoahLinkForceDeviceDiscoveryCommand : IForceDeviceDiscoveryCommand
    {
        private readonly ICanOpenWiredDeviceConnection _programmerConnection;

        public NoahLinkForceDeviceDiscoveryCommand(ICanOpenWiredDeviceConnection programmerConnection)
        {
            _programmerConnection = programmerConnection;
        }

        public IProgrammableDevice ForceDeviceDiscovery(Side side)
        {
            return new NoahLinkProgrammableDevice(side, _programmerConnection);
        }
    }
}
