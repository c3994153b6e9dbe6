using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Piccolo.Factories;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations
{
    /// <summary>
    /// Protocol class to request enter or exit programming mode from the aid.
    /// </summary>
    /// <remarks>Use the new services. The name of the corresponding services can be obtained by removing "Command" from
    ///          the name of this class and appending "Async".</remarks>
    [System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.EnterProgrammingModeAsync instead.")]
    public class RequestProgrammingModeCommand : IRequestProgrammingModeCommand
    {
        /// <summary>
        /// These fields are injected by the component framework; entering and exiting both build
        /// their commands from this one factory.
        /// </summary>
        [NeedsDependency]
        private readonly IPiccoloCommandProcessor _commandProcessor;

        [NeedsDependency]
        private readonly IRequestProgrammingModeCommandFactory _commandFactory;

        #region IHasCommandCode, IHasCapabilityBit Properties

        /// <summary>
        /// Gets the command code of the request programming mode command.
        /// </summary>
        /// <value>
        /// The command code.
        /// </value>
        public byte CommandCode => this._commandFactory.CommandCode;

        /// <summary>
        /// Gets the capability bit index of the request programming mode command.
        /// </summary>
        /// <value>
        /// The capability bit index.
        /// </value>
        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;
        #endregion

        /// <summary>
        /// Requests to enter programming mode.
        /// </summary>
        /// <param name="forceReinitOnWirelessReconnectionTimeout">A value indicating whether the aid's protocol driver should immediately
        ///  reset to its initial state if it times out waiting for a reconnect-token from the supervisor.</param>
        /// <param name="cancellationToken">A token which can be used to cancel the command.</param>
        /// <returns>
        /// Indication of whether or not the request was successful.
        /// </returns>
        public Task<bool> EnterProgrammingModeAsync(bool forceReinitOnWirelessReconnectionTimeout,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // This overload offers no inactivity-timeout option; RequestProgrammingModeCommandV1a
            // is the variant that does.
            var command = this._commandFactory.CreateEnterProgrammingModeCommand(forceReinitOnWirelessReconnectionTimeout);
            // The cancellation token goes to the processor, so cancelling abandons the wait for a
            // reply. Whether the aid has already switched mode is not known at that point.
            return this._commandProcessor.ExecuteCommandAsync(command, cancellationToken);
        }
        
        public async Task ExitProgrammingModeAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var command = this._commandFactory.CreateExitProgrammingModeCommand();
            var success = await this._commandProcessor.ExecuteCommandAsync(command, cancellationToken).ConfigureAwait(false);

            // Exiting turns a false reply into an exception, while entering returns the bool to
            // the caller. A failed exit therefore cannot be mistaken for success.
            if (!success)
            {
                throw new System.InvalidOperationException("The aid failed to exit programming mode.");
            }
        }

        #region Obsolete Interface

        /// <summary>
        /// This path always enters with the reconnection-timeout reinit set to false, and a failed
        /// exit returns false here instead of throwing.
        /// </summary>
        [System.Obsolete("Use the EnterProgrammingModeAsync and ExitProgrammingModeAsync methods instead.")]
        public Task<bool> RequestProgrammingModeAsync(bool isEntryRequest, CancellationToken cancellationToken = default(CancellationToken))
        {
            IPiccoloCommand<bool> command;
            if (isEntryRequest)
            {
                command = this._commandFactory.CreateEnterProgrammingModeCommand(false);
            }
            else
            {
                command = this._commandFactory.CreateExitProgrammingModeCommand();
            }

            return this._commandProcessor.ExecuteCommandAsync(command, cancellationToken);
        }

        #endregion
    }
}
