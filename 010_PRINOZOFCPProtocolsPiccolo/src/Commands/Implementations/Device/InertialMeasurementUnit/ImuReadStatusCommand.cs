/*
 * Reads the inertial measurement unit's status flags. It runs a parameterless factory command
 * through the processor and returns the ImuStatusFlags result unchanged.
 */
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.InertialMeasurementUnit;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.InertialMeasurementUnit;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.ThreadSynchronization;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.InertialMeasurementUnit
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.GetStatusV1 instead.")]
    public class ImuReadStatusCommand : IImuReadStatusCommand
    {

        /// <summary>
        /// Never assigned in this class, so it must be supplied before ReadImuStatusAsync is
        /// called.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private readonly IImuReadStatusCommandFactory _commandFactory;

        /// <summary>
        /// Forwarded to the factory on every read and not stored.
        /// </summary>
        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public async Task<ImuStatusFlags> ReadImuStatusAsync()
        {
            IPiccoloCommand<ImuStatusFlags> command = _commandFactory.CreateCommand();
            // ConfigureAwait(false) avoids resuming on the caller's context.
            return await _commandProcessor.ExecuteCommandAsync<ImuStatusFlags>(command).ConfigureAwait(false);
        }
    }
    
}
