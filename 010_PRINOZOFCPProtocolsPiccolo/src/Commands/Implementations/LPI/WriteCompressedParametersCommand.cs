/*
 * Writes compressed parameter values for a list of context requests to the device. The caller
 * supplies the packed data, a bit-count map keyed by ElementKey and a context property provider.
 * All four inputs go to the factory, which builds the command, and the command processor sends it.
 * The method completes with no result once the processor's task finishes, and any failure from
 * that task propagates to the caller.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.FCP.Protocols.Piccolo.Commands.LPI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.LPI
{
    /// <summary>
    /// Implementation of IWriteCompressedParametersCommand.
    /// </summary>
    /// <see cref="IWriteCompressedParametersCommand"/>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetCompressedParametersV1a instead.")]
    public class WriteCompressedParametersCommand : IWriteCompressedParametersCommand
    {
        #region Dependencies

        /// <summary>
        /// Set by the component framework; no constructor assigns it.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// Builds the write command from all four inputs and also supplies the command code and
        /// capability bit.
        /// </summary>
        [NeedsDependency]
        private readonly IWriteCompressedParametersCommandFactory _commandFactory;

        #endregion Dependencies

        #region IHasCommandCode Members

        public byte CommandCode => _commandFactory.CommandCode;

        #endregion IHasCommandCode Members

        #region IHasCapabilityBit Members

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        #endregion IHasCapabilityBit Members

        #region ILpiWriteCompressedParameterValuesProvider Members

        /// <summary>
        /// Writes the compressed parameters.
        /// </summary>
        /// <param name="contexts">The contexts.</param>
        /// <param name="data">The data.</param>
        /// <param name="elementBitCounts">The bit counts of the elements.</param>
        /// <param name="contextPropertyProvider">The context property provider.</param>
        /// <returns>A <see cref="Task"/></returns>
        public async Task WriteCompressedParametersAsync(IList<ProtocolContextRequest> contexts, byte[] data, IDictionary<ElementKey, byte> elementBitCounts, IContextPropertyProvider contextPropertyProvider)
        {
            // None of the four arguments is checked here; each reaches the factory exactly as
            // given.
            var commandAsync = _commandFactory.CreateCommand(contexts, data, elementBitCounts, contextPropertyProvider);
            // Awaited so that exceptions from execution surface from this method.
            // ConfigureAwait(false) avoids resuming on the caller's context.
            await _commandProcessor.ExecuteCommandAsync(commandAsync).ConfigureAwait(continueOnCapturedContext: false);
        }

        #endregion ILpiWriteCompressedParameterValuesProvider Members
    }
}
