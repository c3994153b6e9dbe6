/*
 * Changes IMU control flags. The factory encodes the boolean and the flag set into one command,
 * and the processor's task is returned without being awaited.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.InertialMeasurementUnit;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.InertialMeasurementUnit;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.ThreadSynchronization;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.InertialMeasurementUnit
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.SetControlFlagsV1a instead.")]
    public class ImuSetControlFlagsCommand : IImuSetControlFlagsCommand
    {
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private readonly IImuSetControlFlagsCommandFactory _commandFactory;

        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <summary>
        /// Because the method is not async, an exception from CreateCommand is thrown synchronously
        /// to the caller rather than placed in the returned task. Both arguments pass through
        /// unchecked.
        /// </summary>
        public Task SetControlFlagsAsync(
            bool setControlFlagsToOne,
            ImuControlFlags controlFlags)
        {
            IPiccoloCommand<INullResponse> command = _commandFactory.CreateCommand(setControlFlagsToOne, controlFlags);
            return _commandProcessor.ExecuteCommandAsync<INullResponse>(command);
        }
    }
    
}
