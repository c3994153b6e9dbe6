/*
 * Writes one manufacturing data element to the device by passing the element identifier and its
 * bytes to the factory and executing the resulting command. The method returns no value, and the
 * returned task completes when the processor has finished.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.System
{
    ///<inheritdoc cref="ISystemWriteDeviceManufacturingDataCommand" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.WriteDeviceManufacturingDataV1 instead.")]
    public class SystemWriteDeviceManufacturingDataCommand : ISystemWriteDeviceManufacturingDataCommand
    {
        #region Private Fields

        /// <summary>
        /// Both fields rely on the [NeedsDependency] marker; no code here assigns them, so calling
        /// a member first dereferences null.
        /// </summary>
        [NeedsDependency] private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency] private readonly ISystemWriteDeviceManufacturingDataCommandFactory _commandFactory;

        #endregion Private Fields

        #region Public Properties

        /// <inheritdoc />
        public byte CommandCode
            => _commandFactory.CommandCode;

        /// <inheritdoc />
        public int CapabilityBitIndex
            => _commandFactory.CapabilityBitIndex;

        #endregion Public Properties

        #region Public Methods

        ///<inheritdoc cref="ISystemWriteDeviceManufacturingDataCommand.WriteDeviceManufacturingDataAsync" />
        public async Task WriteDeviceManufacturingDataAsync(DeviceManufacturingDataElement dataElement, IReadOnlyCollection<byte> data)
        {
            // The data collection goes to the factory as given; any length check for the chosen
            // element, including the empty-collection case, happens there.
            var command = _commandFactory.CreateCommand(dataElement, data);
            // ConfigureAwait(false) lets the continuation run without the caller's captured
            // context.
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }
        #endregion Public Methods
    }
}
