/*
 * Reports a fixed firmware version as a completed task: all zeros by default, or the value passed
 * to the second constructor.
 */
using System.Threading.Tasks;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SimulatorProtocol.Commands
{
    public class SimulatorFirmwareVersionCommand : IFirmwareVersionCommand
    {
        private readonly FirmwareVersion _firmwareVersion = new FirmwareVersion(0, 0, 0, 0, 0);

        public SimulatorFirmwareVersionCommand() { }

        /// <summary>
        /// Replaces the field initializer's zero version. forceRead in the getter has no effect on
        /// which value is returned.
        /// </summary>
        public SimulatorFirmwareVersionCommand(FirmwareVersion firmwareVersion)
        {
            _firmwareVersion = firmwareVersion;
        }

        public Task<FirmwareVersion> GetFirmwareVersionAsync(bool forceRead = false)
        {
            return Task.FromResult(_firmwareVersion);
        }
    }
}
