/*
 * Asks the device which command codes it supports and returns them as a set of ints. The factory
 * builds a parameterless command whose result is ISet<int>, and the command processor executes it.
 * The result is not cached here, so each call queries the device again. The command code and
 * capability bit are forwarded from the factory.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.LPI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.LPI
{
    /// <summary>
    /// Implementation of IReadParameterInterfaceCapabilitiesCommand.
    /// </summary>
    /// <see cref="IReadParameterInterfaceCapabilitiesCommand"/>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetCapabilitiesV1 instead.")]
    public class ReadParameterInterfaceCapabilitiesCommand : IReadParameterInterfaceCapabilitiesCommand
    {
        #region Dependencies

        /// <summary>
        /// Set by the component framework; no constructor assigns it.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private readonly IReadParameterInterfaceCapabilitiesCommandFactory _commandFactory;

        #endregion Dependencies

        #region IHasCommandCode Members

        /// <summary>
        /// The code of this query command itself, taken from the factory that builds it.
        /// </summary>
        public byte CommandCode => _commandFactory.CommandCode;

        #endregion IHasCommandCode Members

        #region IHasCapabilityBit Members

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        #endregion IHasCapabilityBit Members

        #region ILpiAidCapabilitiesProvider Members

        /// <summary>
        /// Gets the command codes supported.
        /// </summary>
        /// <returns>The command codes.</returns>
        public async Task<ISet<int>> ReadSupportedCommandCodesAsync()
        {
            // No input is needed; the factory alone decides the request.
            var commandAsync = _commandFactory.CreateCommand();
            // Returns the set the processor produces. ConfigureAwait(false) keeps the continuation
            // off the caller's context.
            return await _commandProcessor.ExecuteCommandAsync(commandAsync).ConfigureAwait(continueOnCapturedContext: false);
        }
        #endregion ILpiAidCapabilitiesProvider Members
    }
}
