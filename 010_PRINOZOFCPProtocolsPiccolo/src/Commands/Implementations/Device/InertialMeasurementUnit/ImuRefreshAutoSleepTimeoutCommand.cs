/*
 * Sends the IMU command for refreshing its auto-sleep timeout. The factory builds a parameterless
 * command with no response data, and the method completes once the processor's task completes.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.InertialMeasurementUnit;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.InertialMeasurementUnit;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.ThreadSynchronization;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.InertialMeasurementUnit
{

    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.RefreshAutoSleepTimeoutV1 instead.")]
    public class ImuRefreshAutoSleepTimeoutCommand : IImuRefreshAutoSleepTimeoutCommand
    {

        /// <summary>
        /// Neither this field nor the factory is assigned in the class, so both must be supplied
        /// before any member runs.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private readonly IImuRefreshAutoSleepTimeoutCommandFactory _commandFactory;

        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public async Task RefreshAutoSleepTimeoutAsync()
        {
            IPiccoloCommand<INullResponse> command = _commandFactory.CreateCommand();
            // The await rethrows any fault from the processor here.
            await _commandProcessor.ExecuteCommandAsync<INullResponse>(command).ConfigureAwait(false);
        }
    }
    
}
