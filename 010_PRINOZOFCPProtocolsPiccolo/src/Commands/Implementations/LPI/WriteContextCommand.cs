/*
 * Writes a byte array into one device context chosen by index. The factory builds the command from
 * the index and the data, and the command processor executes it. No result is returned. The
 * command code and capability bit are forwarded from the same factory.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.LPI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.LPI
{
    /// <summary>
    /// Implementation of IWriteContextCommand.
    /// </summary>
    /// <see cref="IWriteContextCommand"/>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetContextV1 instead.")]
    public class WriteContextCommand : IWriteContextCommand
    {
        #region Dependencies

        /// <summary>
        /// Filled by the component framework; no constructor assigns it.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private readonly IWriteContextCommandFactory _commandFactory;

        #endregion Dependencies

        #region IHasCommandCode Members

        public byte CommandCode => _commandFactory.CommandCode;

        #endregion IHasCommandCode Members

        #region IHasCapabilityBit Members

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        #endregion IHasCapabilityBit Members

        #region ILpiWriteContextCommand Members

        /// <summary>
        /// Writes the context. Each context index corresponds to a printer state.
        /// </summary>
        /// <param name="contextIndex">The index of the context.</param>
        /// <param name="data">The data.</param>
        /// <returns>A <see cref="Task"/></returns>
        public async Task WriteContextAsync(int contextIndex, byte[] data)
        {
            // The index and the data are passed on unchecked; a negative index or a null or empty
            // array reaches the factory as is.
            var commandAsync = _commandFactory.CreateCommand(contextIndex, data);
            // Awaited with ConfigureAwait(false), so errors from the write surface from this call
            // rather than later.
            await _commandProcessor.ExecuteCommandAsync(commandAsync).ConfigureAwait(continueOnCapturedContext: false);
        }

        #endregion ILpiWriteContextCommand Members
    }
}
