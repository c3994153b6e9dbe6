/*
 * Writes a block of parameter data to the device for a list of protocol contexts. The factory
 * builds the command from the contexts, the raw bytes and a context property provider, and the
 * injected processor executes it. Nothing is returned beyond completion.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands.LPI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.LPI
{
    /// <inheritdoc cref="IWriteParametersCommand"/>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetParametersV1 instead.")]
    public class WriteParametersCommand : IWriteParametersCommand
    {
        /// <inheritdoc/>
        public byte CommandCode
        {
            get
            {
                // This is read from the factory on every access, not stored.
                return _commandFactory.CommandCode;
            }
        }

        /// <inheritdoc/>
        public int CapabilityBitIndex
        {
            get
            {
                // Passed through from the factory unchanged.
                return _commandFactory.CapabilityBitIndex;
            }
        }

        /// <inheritdoc/>
        public async Task WriteParametersAsync(IList<ProtocolContextRequest> contexts, byte[] data, IContextPropertyProvider contextPropertyProvider)
        {
            // contexts, data and contextPropertyProvider go to the factory as given. This method
            // neither copies the byte array nor checks it against the contexts, and a null
            // argument is passed on as null.
            IPiccoloCommand<INullResponse> command = _commandFactory.CreateCommand(contexts, data, contextPropertyProvider);

            // The INullResponse result is dropped, and a processor failure surfaces to the caller
            // on await.
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false);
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
        private readonly IWriteParametersCommandFactory _commandFactory = default(IWriteParametersCommandFactory);
    }
}
