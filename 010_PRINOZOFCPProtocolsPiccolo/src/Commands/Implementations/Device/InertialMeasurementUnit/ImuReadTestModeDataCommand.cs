/*
 * Reads IMU test mode data. The caller's accelerometer and gyroscope counts go into the factory's
 * command, and the processor runs it. The resulting ImuTestModeData is returned unchanged.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.InertialMeasurementUnit;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.InertialMeasurementUnit;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.ThreadSynchronization;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.InertialMeasurementUnit
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.ReadTestModeDataV1 instead.")]
    public class ImuReadTestModeDataCommand : IImuReadTestModeDataCommand
    {

        /// <summary>
        /// Must be supplied from outside, because the class never assigns it.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private readonly IImuReadTestModeDataCommandFactory _commandFactory;

        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <summary>
        /// Neither count is checked here. Zero, negative or oversized values pass straight to the
        /// factory, which decides how they shape the request.
        /// </summary>
        public async Task<ImuTestModeData> ReadImuTestDataAsync(
            int accelerometerCount,
            int gyroscopeCount)
        {
            IPiccoloCommand<ImuTestModeData> command = _commandFactory.CreateCommand(accelerometerCount, gyroscopeCount);
            return await _commandProcessor.ExecuteCommandAsync<ImuTestModeData>(command).ConfigureAwait(false);
        }
    }
    
}
