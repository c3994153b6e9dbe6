/*
 * Requests compressed parameter data for a list of context requests and returns the raw bytes the
 * device sends back. The factory turns the request list into a command whose result type is
 * byte[], and the command processor runs it. The returned bytes are not decoded here. The command
 * code and capability bit come from the same factory.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.LPI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.LPI
{
    /// <summary>
    /// Implementation of IReadCompressedParametersCommand.
    /// </summary>
    /// <see cref="IReadCompressedParametersCommand"/>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetCompressedParametersV1 instead.")]
    public class ReadCompressedParametersCommand : IReadCompressedParametersCommand
    {
        #region Dependencies

        /// <summary>
        /// No constructor assigns this readonly field; the NeedsDependency attribute marks it for
        /// the component framework to fill.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private readonly IReadCompressedParametersCommandFactory _commandFactory;

        #endregion Dependencies

        #region IHasCommandCode Members

        public byte CommandCode => _commandFactory.CommandCode;

        #endregion IHasCommandCode Members

        #region IHasCapabilityBit Members

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        #endregion IHasCapabilityBit Members

        #region ILpiReadCompressedParameterValuesProvider Members

        /// <summary>
        /// Reads the compressed parameters.
        /// </summary>
        /// <param name="contexts">The contexts.</param>
        /// <returns>The result.</returns>
        public async Task<byte[]> ReadCompressedParametersAsync(IList<ProtocolContextRequest> contexts)
        {
            // The contexts list is handed to the factory as is; this class makes no null or empty
            // check.
            var commandAsync = _commandFactory.CreateCommand(contexts);
            // Awaited with ConfigureAwait(false), so the bytes are returned without resuming on
            // the caller's context.
            return await _commandProcessor.ExecuteCommandAsync(commandAsync).ConfigureAwait(continueOnCapturedContext: false);
        }
        #endregion ILpiReadCompressedParameterValuesProvider Members
    }
}
