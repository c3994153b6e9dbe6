/*
 * Reads from the device the set of command codes its user interface supports. The injected factory
 * builds the command and the injected processor runs it. The command code and capability bit index
 * are not stored here; they are read from the factory on every access. Both collaborators come
 * from [NeedsDependency] fields initialised to null, so any member throws NullReferenceException
 * if those fields are never set.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.UserInterface;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.UserInterface;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.UserInterface
{
    /// <inheritdoc cref="IReadUserInterfaceCapabilitiesCommand"/>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.GetCapabilitiesV1 instead.")]
    public class ReadUserInterfaceCapabilitiesCommand : IReadUserInterfaceCapabilitiesCommand
    {
        /// <inheritdoc/>
        public byte CommandCode
        {
            get
            {
                // Not cached: each read asks the factory again, so this value comes from the same
                // object that builds the command.
                return _commandFactory.CommandCode;
            }
        }

        /// <inheritdoc/>
        public int CapabilityBitIndex
        {
            get
            {
                // This is passed through from the factory unchanged, and this class does not check
                // it.
                return _commandFactory.CapabilityBitIndex;
            }
        }

        /// <inheritdoc/>
        public async Task<ISet<int>> ReadSupportedCommandCodesAsync()
        {
            // Because the method is async, an exception thrown by CreateCommand is stored in the
            // returned task instead of escaping the call.
            IPiccoloCommand<ISet<int>> command = _commandFactory.CreateCommand();

            // The set is returned exactly as the processor produced it, with no copy made here,
            // and an empty set is returned as is.
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
        }

        /// <summary>
        /// Command processor that provides command execution.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor = default(IPiccoloCommandProcessor);

        /// <summary>
        /// Command factory.
        /// </summary>
        [NeedsDependency]
        private readonly IReadUserInterfaceCapabilitiesCommandFactory _commandFactory = default(IReadUserInterfaceCapabilitiesCommandFactory);
    }
}
