/*
 * Fetches the device's LpiDefinition discovery information with a parameterless command. The
 * factory builds the command and supplies the command code and capability bit, and the command
 * processor executes it. Its typed result is returned as is. Nothing is cached, so each call
 * reaches the device.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.LPI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.LPI
{
    /// <summary>
    /// Implementation of IReadLpiDiscoveryInfoCommand.
    /// </summary>
    /// <see cref="IReadLpiDiscoveryInfoCommand"/>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetDiscoveryInfoV1 instead.")]
    public class ReadLpiDiscoveryInfoCommand : IReadLpiDiscoveryInfoCommand
    {
        #region Dependencies

        /// <summary>
        /// Filled by the component framework before use.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private readonly IReadLpiDiscoveryInfoCommandFactory _commandFactory;

        #endregion Dependencies

        #region IHasCommandCode Members

        public byte CommandCode => _commandFactory.CommandCode;

        #endregion IHasCommandCode Members

        #region IHasCapabilityBit Members

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        #endregion IHasCapabilityBit Members

        #region ILpiDiscoveryInfoQueryProvider Members

        /// <summary>
        /// Gets discovery information.
        /// </summary>
        /// <returns>Discovery information.</returns>
        public async Task<LpiDefinition> ReadLpiDiscoveryInfoAsync()
        {
            // The command takes no arguments; everything it needs comes from the factory.
            var command = _commandFactory.CreateCommand();
            // ConfigureAwait(false) keeps the continuation from resuming on the caller's context.
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(continueOnCapturedContext: false);
        }

        #endregion ILpiDiscoveryInfoQueryProvider Members
    }
}
