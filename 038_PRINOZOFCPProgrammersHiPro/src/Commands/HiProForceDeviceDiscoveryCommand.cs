using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.Commands;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Programmers.HiPro.Commands
{
    /// <summary>
    /// Hands out a device on a side without checking that a device answers there.
    /// </summary>
    public class HiProForceDeviceDiscoveryCommand : IForceDeviceDiscoveryCommand
    {
        private readonly ICanOpenWiredDeviceConnection _programmerConnection;

        public HiProForceDeviceDiscoveryCommand(ICanOpenWiredDeviceConnection programmerConnection)
        {
            _programmerConnection = programmerConnection;
        }

        public IProgrammableDevice ForceDeviceDiscovery(Side side)
        {
            return new HiProProgrammableDevice(side, _programmerConnection);
        }
    }
}
