/*
 * Returns the firmware configuration version fixed at construction, either directly or as an
 * already completed task.
 */
using System.Threading.Tasks;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SimulatorProtocol.Commands
{
    public class SimulatorFirmwareConfigurationCommand : IFirmwareConfigurationCommand
    {
        /// <summary>
        /// Set once in the constructor; both getters return this same value.
        /// </summary>
        private readonly FirmwareConfigurationVersion _firmwareConfigurationVersion;

        public SimulatorFirmwareConfigurationCommand(FirmwareConfigurationVersion firmwareConfigurationVersion)
        {
            _firmwareConfigurationVersion = firmwareConfigurationVersion;
        }

        /// <summary>
        /// forceRead is ignored, because there is no device to read from, so the stored value comes
        /// back every time.
        /// </summary>
        public FirmwareConfigurationVersion GetFirmwareConfigurationVersion(bool forceRead = false)
        {
            return _firmwareConfigurationVersion;
        }

        public Task<FirmwareConfigurationVersion> GetFirmwareConfigurationVersionAsync(bool forceRead = false)
        {
            return Task.FromResult(_firmwareConfigurationVersion);
        }
    }
}
