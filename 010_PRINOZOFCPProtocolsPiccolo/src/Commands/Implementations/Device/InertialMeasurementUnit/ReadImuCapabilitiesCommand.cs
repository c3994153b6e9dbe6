/*
 * Asks the IMU which command codes it supports. A parameterless command from the factory is
 * executed by the processor, and the resulting set of integers is returned to the caller as is.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.InertialMeasurementUnit;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.InertialMeasurementUnit;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.ThreadSynchronization;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.InertialMeasurementUnit
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.InertialMeasurementUnit.GetCapabilitiesV1 instead.")]
    public class ReadImuCapabilitiesCommand : IReadImuCapabilitiesCommand
    {

        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// The factory type is IImuReadCapabilitiesCommandFactory, whose name does not mirror this
        /// class's name, so search for that name when tracing how the request is built.
        /// </summary>
        [NeedsDependency]
        private readonly IImuReadCapabilitiesCommandFactory _commandFactory;

        public byte CommandCode => _commandFactory.CommandCode;

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        public async Task<ISet<int>> ReadSupportedCommandCodesAsync()
        {
            IPiccoloCommand<ISet<int>> command = _commandFactory.CreateCommand();
            return await _commandProcessor.ExecuteCommandAsync<ISet<int>>(command).ConfigureAwait(false);
        }
    }
    
}
