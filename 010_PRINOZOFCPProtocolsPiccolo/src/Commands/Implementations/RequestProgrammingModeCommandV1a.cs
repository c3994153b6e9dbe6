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
    public class RequestProgrammingModeCommandV1a : IRequestProgrammingModeCommandV1a
    {
        /// <summary>
        /// These fields are injected by the component framework; the factory is the V1a variant,
        /// which takes the extra timeout flag.
        /// </summary>
        [NeedsDependency] 
        private readonly IPiccoloCommandProcessor _commandProcessor;
        [NeedsDependency] 
        private readonly IRequestProgrammingModeCommandFactoryV1a _commandFactory;

        #region IHasCommandCode, IHasCapabilityBit Properties

        public byte CommandCode => this._commandFactory.CommandCode;
        public int CapabilityBitIndex => this._commandFactory.CapabilityBitIndex;

        #endregion

        /// <summary>
        /// Requests to enter programming mode.
        /// </summary>
        /// <param name="forceReinitOnWirelessReconnectionTimeout">A value indicating whether the aid's protocol driver should immediately
        ///  reset to its initial state if it times out waiting for a reconnect-token from the supervisor.</param>
        /// <param name="forceExitProgrammingModeOnWirelessInactivityTimeout">A value indicating whether the aid's protocol driver should return to
        ///  normal operation if it times out waiting for supervisor communication while extended wireless operation is enabled
        ///  in the control flags.</param>
        /// <param name="cancellationToken">A token which can be used to cancel the command.</param>
        /// <returns>
        /// Indication of whether or not the request was successful.
        /// </returns>
        public Task<bool> EnterProgrammingModeAsync(bool forceReinitOnWirelessReconnectionTimeout,
            bool forceExitProgrammingModeOnWirelessInactivityTimeout,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // Both timeout flags go straight to the factory; their order must match the factory's
            // parameter order, because two adjacent bools are easy to swap.
            var command = this._commandFactory.CreateEnterProgrammingModeCommand(
                forceReinitOnWirelessReconnectionTimeout, forceExitProgrammingModeOnWirelessInactivityTimeout);
            return this._commandProcessor.ExecuteCommandAsync(command, cancellationToken);
        }

        public async Task ExitProgrammingModeAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            var command = this._commandFactory.CreateExitProgrammingModeCommand();
            // The cancellation token is forwarded, so a cancelled exit ends with cancellation from
            // the processor rather than with the exception below.
            var success = await this._commandProcessor.ExecuteCommandAsync(command, cancellationToken).ConfigureAwait(false);

            // A false reply from the aid becomes InvalidOperationException, the same as in the
            // non-V1a class.
            if (!success)
            {
                throw new System.InvalidOperationException("The aid failed to exit programming mode.");
            }
        }
    }
}
