using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Commands.LPI;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.LPI
{
    /// <summary>
    /// Implementation of <see cref="IRefreshContextByIdCommand"/>.
    /// </summary>
    /// <seealso cref="IRefreshContextByIdCommand"/>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.RefreshContextById instead.")]
    public class RefreshContextByIdCommand : IRefreshContextByIdCommand
    {
        #region Dependencies

        /// <summary>
        /// Injected by the component framework; this class has no constructor that sets it.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private readonly IRefreshContextByIdCommandFactory _commandFactory;

        #endregion Dependencies

        #region ILpiRefreshSupportedPropertiesProvider Members

        /// <summary>
        /// Refreshes all contexts in the device.
        /// </summary>
        /// <returns>A <see cref="Task"/>.</returns>
        public async Task RefreshAllContextsAsync()
        {
            // Refreshing all contexts uses its own factory method here, not an empty index list as
            // LpiRefreshContextsCommand does.
            var command = _commandFactory.CreateRefreshAllContextsCommand();
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Refreshes the context with the specified ID.
        /// </summary>
        /// <param name="contextId">The context identifier to be refreshed.</param>
        /// <returns>A <see cref="Task"/>.</returns>
        public async Task RefreshContextByIdAsync(int contextId)
        {
            // The context ID goes to the factory unchecked.
            var command = _commandFactory.CreateRefreshContextByIdCommand(contextId);
            await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Tries to refresh all contexts.
        /// </summary>
        /// <returns>
        /// Whether the refresh completed successfully, and the error code.
        /// </returns>
        public async Task<(bool, Factories.Implementations.LpiErrorCode)> TryRefreshAllContextsByIdAsync()
        {
            // The Try form reports failure through the returned flag and error code instead of
            // throwing for a failed refresh.
            var command = _commandFactory.CreateTryRefreshAllContextsCommand();
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Tries to refresh the context with the specified ID.
        /// </summary>
        /// <param name="contextId">The identifier.</param>
        /// <returns>
        /// Whether the refresh completed successfully, and the error code.
        /// </returns>
        public async Task<(bool, Factories.Implementations.LpiErrorCode)> TryRefreshContextByIdAsync(int contextId)
        {
            // Returns the success flag together with the error code so the caller can branch on
            // why the refresh failed.
            var command = _commandFactory.CreateTryRefreshContextByIdCommand(contextId);
            return await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(continueOnCapturedContext: false);
        }

        #endregion ILpiRefreshSupportedPropertiesProvider Members

        #region IHasCapabilityBit Members

        /// <summary>
        /// Every refresh variant in this class shares this one capability bit, taken from the
        /// factory.
        /// </summary>
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        #endregion IHasCapabilityBit Members

        #region IHasCommandCode Members

        public byte CommandCode => _commandFactory.CommandCode;

        #endregion IHasCommandCode Members
    }
}
