/*
 * Reads parameter data for a list of context requests and returns it as one byte buffer. The
 * factory builds a byte[]-returning command from the requests, and the command processor executes
 * it. The buffer is not split into parameters here. The command code and capability bit are
 * forwarded from the factory.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.LPI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.LPI
{
    /// <summary>
    /// Implementation of IReadParametersCommand.
    /// </summary>
    /// <see cref="IReadParametersCommand"/>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetParametersV1 instead.")]
    public class ReadParametersCommand : IReadParametersCommand
    {
        #region Dependencies

        /// <summary>
        /// Filled by the component framework; no constructor assigns it.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private readonly IReadParametersCommandFactory _commandFactory;

        #endregion Dependencies

        #region IHasCommandCode Members

        public byte CommandCode => _commandFactory.CommandCode;

        #endregion IHasCommandCode Members

        #region IHasCapabilityBit Members

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        #endregion IHasCapabilityBit Members

        #region ILpiReadParametersProvider Members

        /// <summary>
        /// Reads the parameters (which must be arrays).
        /// </summary>
        /// <param name="contexts">The contexts.</param>
        /// <returns>The byte array of buffered data for all parameters.</returns>
        public async Task<byte[]> ReadParametersAsync(IList<ProtocolContextRequest> contexts)
        {
            // The request list is passed on unchecked; no null or empty check is made here.
            var commandAsync = _commandFactory.CreateCommand(contexts);
            // ConfigureAwait(false), so the continuation need not return to the caller's context.
            return await _commandProcessor.ExecuteCommandAsync(commandAsync).ConfigureAwait(continueOnCapturedContext: false);
        }

        #endregion ILpiReadParametersProvider Members
    }
}
