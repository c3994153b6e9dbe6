/*
 * Turns a set of context indexes into a refresh request and sends it to the device through the
 * shared command processor. The factory builds the command object and also supplies the command
 * code and capability bit, so this class holds no protocol detail of its own. Both injected fields
 * must be set before any member is used. RefreshAllContextsAsync goes down the same path with an
 * empty index list.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands.LPI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.LPI
{
    /// <summary>
    /// Implementation of ILpiRefreshContextsCommand.
    /// </summary>
    /// <see cref="ILpiRefreshContextsCommand"/>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.RefreshContextsV1 instead.")]
    public class LpiRefreshContextsCommand : ILpiRefreshContextsCommand
    {
        #region Dependencies

        /// <summary>
        /// Executes the commands the factory builds; no constructor assigns it, and the
        /// NeedsDependency attribute marks it for the component framework to fill.
        /// </summary>
        [NeedsDependency]
        private IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private ILpiRefreshContextsCommandFactory _commandFactory;

        #endregion Dependencies

        #region IHasCommandCode Members

        /// <summary>
        /// Read from the factory on each access, so it always matches the command that factory
        /// builds.
        /// </summary>
        public byte CommandCode => _commandFactory.CommandCode;

        #endregion IHasCommandCode Members

        #region IHasCapabilityBit Members

        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        #endregion IHasCapabilityBit Members

        #region ILpiRefreshSupportedPropertiesProvider Members

        /// <summary>
        /// Refreshes all contexts in the device.
        /// </summary>
        /// <returns>A <see cref="Task"/>.</returns>
        public Task RefreshAllContextsAsync() => RefreshContextsAsync(System.Array.Empty<byte>());

        /// <summary>
        /// Refreshes the contexts.
        /// </summary>
        /// <param name="contextIndexes">The context indexes to refresh.</param>
        /// <returns>A <see cref="Task"/>.</returns>
        public async Task RefreshContextsAsync(IEnumerable<byte> contextIndexes)
        {
            // Null is rejected here before the factory sees it. An empty sequence passes through,
            // which RefreshAllContextsAsync relies on to mean all contexts.
            contextIndexes.ThrowIfNull(nameof(contextIndexes));
            var command = _commandFactory.CreateCommand(contextIndexes);
            // ConfigureAwait(false) lets the continuation run off the caller's synchronization
            // context.
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(continueOnCapturedContext: false);
        }

        #endregion ILpiRefreshSupportedPropertiesProvider Members
    }
}
