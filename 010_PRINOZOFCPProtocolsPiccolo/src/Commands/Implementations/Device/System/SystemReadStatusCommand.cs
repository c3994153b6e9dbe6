/*
 * Reads the device's system status as SystemStatusFlags by executing one parameterless
 * factory-built command and returning the processor's typed result.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.System
{
    ///<inheritdoc cref="ISystemReadStatusCommand" />
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.GetStatusV1 instead.")]
    public class SystemReadStatusCommand : ISystemReadStatusCommand
    {
        /// <summary>
        /// Marked [NeedsDependency] and not assigned in this class, so they must be set externally
        /// before use.
        /// </summary>
        [NeedsDependency] private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency] private readonly ISystemReadStatusCommandFactory _commandFactory;

        /// <inheritdoc />
        public byte CommandCode
            => _commandFactory.CommandCode;

        /// <inheritdoc />
        public int CapabilityBitIndex
            => _commandFactory.CapabilityBitIndex;

        /// <inheritdoc cref="ISystemReadStatusCommand.ReadSystemSubCommandStatusAsync" />
        public Task<SystemStatusFlags> ReadSystemSubCommandStatusAsync()
        {
            var command = _commandFactory.CreateCommand();
            // The processor's task is returned directly; this class adds no interpretation of the
            // flags.
            return _commandProcessor.ExecuteCommandAsync(command);
        }
    }
}
