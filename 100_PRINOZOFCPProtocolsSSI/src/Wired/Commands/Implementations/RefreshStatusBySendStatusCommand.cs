/*
 * Refreshes the shared status buffer by sending a single status command code, storing the response
 * in the buffer, and then logging the buffer as hex. RefreshStatus blocks on RefreshStatusAsync.
 * The connection and the buffer come from the constructor or from dependency injection. Both are
 * dereferenced without null checks, so each must be present before any refresh.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;

using JetBrains.Annotations;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <exclude />
    public class RefreshStatusBySendStatusCommand : IRefreshStatusCommand
    {
        #region properties

        /// <summary>
        /// Fixed at construction, this is the only byte of each status request.
        /// </summary>
        public readonly byte SendStatusCommandCode;

        #endregion

        #region Services

        [NeedsDependency]
        [SuppressMessage("Microsoft.Reliability", "CA2006:UseSafeHandleToEncapsulateNativeResources", Justification = "Not owned by this type")]
        [CanBeNull]
        private readonly PRINOZO.FCP.Programmers.Connection.IDeviceExchangeConnection _connection;

        [NeedsDependency]
        [CanBeNull]
        private readonly IStatusBuffer _statusBuffer;

        [NeedsDependency]
        private readonly PRINOZO.Common.Logging.ICategorizedLogger _logger;

        #endregion

        /// <summary>
        /// Null arguments leave these fields null unless the dependency framework supplies them.
        /// </summary>
        public RefreshStatusBySendStatusCommand(byte sendStatusCommandCode, [CanBeNull] PRINOZO.FCP.Programmers.Connection.IDeviceExchangeConnection connection = null, [CanBeNull] IStatusBuffer statusBuffer = null)
        {
            this._connection = connection;
            this._statusBuffer = statusBuffer;
            this.SendStatusCommandCode = sendStatusCommandCode;
        }

        public void RefreshStatus()
        {
            this.RefreshStatusAsync().AwaitSynchronously();
        }

        public async Task RefreshStatusAsync()
        {
            // Requests as many bytes as the buffer currently holds, then hands the whole response
            // to SetBufferState.
            byte[] response = await this._connection.ExchangeDataAsync(new byte[] { this.SendStatusCommandCode }, this._statusBuffer.Length).ConfigureAwait(false);
            this._statusBuffer.SetBufferState(response);

            // Logs the buffer state after the update rather than the raw response.
            this._logger.Debug(() => FormattableString.Invariant($"Get Status -> {this._statusBuffer.BufferState.ToHexString(" ")}"));
        }
    }
}
