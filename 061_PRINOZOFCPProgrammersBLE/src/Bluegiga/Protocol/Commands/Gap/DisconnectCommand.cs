/*
 * Asks the adapter to close one connection handle and, through PerformDisconnectAsync, waits for
 * the matching disconnect event. The event handler is attached before the command runs and removed
 * in every case. ParseImmediateResponseReturnValues checks the echoed handle and treats an
 * already-gone connection as success.
 */
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.CommandIds;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.EventIds;
using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Connection;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Utilities;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.Gap
{
    using Serial.Transport;

    internal class DisconnectCommand : CommandWithImmediateResponse, IDisconnectCommand
    {
        private readonly int _connectionHandle;
        private readonly IBluegigaCommandTransactionAgent _transactionAgent;

        /// <summary>
        /// The handle is sent as a single byte, so only its low 8 bits go out; 256 would be sent as
        /// 0 and then fail the echo check.
        /// </summary>
        public DisconnectCommand(IBluegigaCommandTransactionAgent transactionAgent, int connectionHandle) : base(CommandClassId.Connection, (byte) ConnectionCommand.Disconnect, true, new ByteRequestPayload(new byte[]{(byte)connectionHandle}))
        {
            _connectionHandle = connectionHandle;
            _transactionAgent = transactionAgent.ThrowIfNull(nameof(transactionAgent));
        }

        public override int ParseImmediateResponseReturnValues(in BluegigaMessage response, out bool requestSucceeded, out ReadOnlyMemory<byte> resultPayloadIfAny)
        {
            resultPayloadIfAny = default;
            // The first payload byte must echo the requested handle; a mismatch throws instead of
            // reporting a failed request.
            var returnedConnectionHandle = response.Payload[0];

            if (returnedConnectionHandle != _connectionHandle)
            { 
                throw new ArgumentOutOfRangeException(nameof(response), $"The immediate response contained connection handle value {returnedConnectionHandle} which does not equal the request's connection handle {_connectionHandle}");
            }
           
            // The 2-byte result code follows the handle byte.
            var returnValue = (ProtocolErrorId)(ushort) response.Payload.Slice(1).ParseIntegerFromSpan(2, true);

            requestSucceeded = returnValue == ProtocolErrorId.Success;

            // Note: if the connection ID is already closed, we still return true for a disconnect request
            if (returnValue == ProtocolErrorId.InvalidParameter || returnValue == ProtocolErrorId.InvalidConnectionHandle)
            {
                requestSucceeded = true;
            }
            
            // Returns the raw code, so the caller still sees a nonzero value even when
            // requestSucceeded was forced to true.
            return (ushort) returnValue;
        }

        public async Task PerformDisconnectAsync()
        {
            var disconnectEventReceived = new AsyncManualResetEvent();
            void NotifyOfEventMessages(object sender, BluegigaMessage message)
            {
                var (commandClassId, eventId) = message.GetCommandClassAndCode();
                if (commandClassId == CommandClassId.Connection && eventId == (byte) ConnectionEvent.Disconnected)
                {
                    var disconnectMessage = new DisconnectedEvent(in message);

                    if (disconnectMessage.ConnectionHandle != this._connectionHandle)
                        return;

                    disconnectEventReceived.Set();
                }
            }

            try
            {
                // Attached before sending so that a disconnect event arriving just after the
                // response is still caught.
                this._transactionAgent.EventReceived += NotifyOfEventMessages;
                var disconnectResponse = await _transactionAgent.ExecuteSynchronousCommandAsync(this).ConfigureAwait(false);

                // The method waits only when the return code is 0; the tolerated already-closed
                // codes return at once without waiting.
                if (disconnectResponse.ImmediateReturnCode == 0)
                {
                    // Waits up to 6 seconds; a timeout is swallowed below so the method completes
                    // either way, while other exceptions propagate.
                    await disconnectEventReceived.WaitAsync().WithTimeout(TimeSpan.FromSeconds(6)).ConfigureAwait(false);
                }
            }
            catch (TimeoutException)
            {
                //no-op
            }
            finally
            {
                this._transactionAgent.EventReceived -= NotifyOfEventMessages;
            }
        }
    }
}
