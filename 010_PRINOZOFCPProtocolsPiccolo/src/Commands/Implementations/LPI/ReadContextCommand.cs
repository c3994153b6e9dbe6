/*
 * Reads the raw bytes of one device context, selected by its index. The factory builds a
 * byte[]-returning command for that index, and the command processor executes it. The command code
 * and capability bit are taken from the factory.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.LPI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.LPI
{
    /// <summary>
    /// Implementation of IReadContextCommand.
    /// </summary>
    /// <see cref="IReadContextCommand"/>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetContextV1 instead.")]
    public class ReadContextCommand : IReadContextCommand
    {
        #region Dependencies

        /// <summary>
        /// Filled by the component framework; no constructor assigns it.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private readonly IReadContextCommandFactory _commandFactory;

        #endregion Dependencies

        #region IHasCommandCode Members

        public byte CommandCode => _commandFactory.CommandCode;

        #endregion IHasCommandCode Members

        #region IHasCapabilityBit Members

        /// <summary>
        /// Forwarded from the same factory that builds the command below.
        /// </summary>
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        #endregion IHasCapabilityBit Members

        #region ILpiReadContextCommand Members

        /// <summary>
        /// Reads the context. Each context index corresponds to a printer state.
        /// </summary>
        /// <param name="contextIndex">The index of the context.</param>
        /// <returns>The result.</returns>
        public Task<byte[]> ReadContextAsync(int contextIndex)
        {
            // No range check is made here; a negative or out-of-range index reaches the factory
            // unchanged.
            var commandAsync = _commandFactory.CreateCommand(contextIndex);
            // Returns the processor's task without awaiting it, so no ConfigureAwait is applied
            // and errors surface when the caller awaits.
            return _commandProcessor.ExecuteCommandAsync(commandAsync);
        }

        #endregion ILpiReadContextCommand Members
    }
}
