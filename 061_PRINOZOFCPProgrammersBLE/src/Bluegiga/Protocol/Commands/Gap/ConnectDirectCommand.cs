/*
 * Sends a direct-connect request to the Bluegiga adapter for one device address and then watches
 * the adapter's connection events to learn whether that link comes up.
 * ReserveConnectionHandleAndWaitForConnectionStatusAsync subscribes to the transaction agent's
 * EventReceived before executing itself. It reads the reserved handle from the immediate response
 * parsed by ParseImmediateResponseReturnValues and returns a separate task that completes when a
 * Connected status for that handle arrives. A disconnect for the handle, or no status within the
 * timeout, makes that task throw, but only after an End GAP procedure command has been sent. The
 * nested DirectConnectArguments struct serialises the request arguments.
 */
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.CommandIds;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.EventIds;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Enums;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Connection;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Gap;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Utilities;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.Gap
{
    using Serial.Transport;

    public class ConnectDirectCommand : CommandWithImmediateResponse, IConnectDirectCommand
    {
        private readonly DeviceAddress _address;
        private readonly IGetConnectionsStatusCommand _getConnectionsStatusCommand;
        private readonly IBluegigaCommandTransactionAgent _transactionAgent;
        private readonly ICategorizedLogger _log;
        private readonly int _connectionIntervalMilliseconds;

        /// <summary>
        /// Upper bound on the wait for a Connected status or a disconnect for the reserved handle;
        /// when it expires the wait throws and the connection attempt is cancelled.
        /// </summary>
        private readonly TimeSpan _fastConnectionTerminationTimeoutWithBuffer = TimeSpan.FromMilliseconds(3000);
        /// <summary>
        /// Pause after the End GAP procedure command in TryCancelConnectionAttemptAsync, so the
        /// failure reaches whoever awaits the status task only after this delay.
        /// </summary>
        private readonly TimeSpan _waitDurationRequiredAfterCancellingFailedConnection = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// Only these connection-class status and disconnect events pass the handler's first check;
        /// every other event from EventReceived is ignored before any parsing.
        /// </summary>
        private static readonly HashSet<ValueTuple<CommandClassId, byte>> ConnectionStatusEventIds = new HashSet<ValueTuple<CommandClassId, byte>>()
        {
            (CommandClassId.Connection, (byte)ConnectionEvent.ConnectionStatus),
            (CommandClassId.Connection, (byte)ConnectionEvent.Disconnected)
        };

        /// <summary>
        /// The address type byte is 0 for a public address and 1 otherwise, and
        /// DirectConnectArguments converts the interval, timeout and latency to protocol units.
        /// When no status command is injected, one is built on the same transaction agent.
        /// </summary>
        public ConnectDirectCommand(DeviceAddress address, bool isPublicAddress, double connectionIntervalMilliseconds, int supervisorTimeoutMilliseconds, int latency, IBluegigaCommandTransactionAgent transactionAgent, ICategorizedLogger log, IGetConnectionsStatusCommand getConnectionStatusCommandOverride = null) : base(CommandClassId.GenericAccessProfile, (byte)GapCommand.ConnectDirect, true, new DirectConnectArguments(address, isPublicAddress ? (byte)0 : (byte)1, connectionIntervalMilliseconds, supervisorTimeoutMilliseconds, latency))
        {
            _transactionAgent = transactionAgent.ThrowIfNull(nameof(transactionAgent));
            _log = log.ThrowIfNull(nameof(log));

            this._address = address;
            this._getConnectionsStatusCommand = getConnectionStatusCommandOverride ?? new GetConnectionStatusCommand(this._transactionAgent);
            // Convert.ToInt32 rounds to the nearest whole number, with halves going to the even
            // neighbour, and one is then added: 7.5 ms gives 8 + 1 = 9.
            _connectionIntervalMilliseconds = Convert.ToInt32(connectionIntervalMilliseconds) + 1;
        }

        public async Task<(int connectionHandle, Task<ConnectionStatusEvent> connectionStatusReceived)> ReserveConnectionHandleAndWaitForConnectionStatusAsync(CancellationToken cancellationToken = default)
        {
            // Stays at -1 until the immediate response arrives; adapter handles are read from a
            // single byte, so events handled before then can never match it.
            var connectionHandle = -1;

            // The first source completes on the Connected status or throws on an early disconnect.
            // The second only takes a disconnect that arrives after the first has finished,
            // because TrySetException returns false on a completed source.
            var connectionEstablishmentTask = new TaskCompletionSource<ConnectionStatusEvent>(TaskCreationOptions.RunContinuationsAsynchronously);
            var disconnectEventReceivedTask = new TaskCompletionSource<ConnectionStatusEvent>(TaskCreationOptions.RunContinuationsAsynchronously);

            void NotifyOfEventMessages(object sender, BluegigaMessage eventResponse)
            {
                var (commandClass, eventId) = eventResponse.GetCommandClassAndCode();

                if (!ConnectionStatusEventIds.Contains((commandClass, eventId)))
                    return;

                switch (eventId)
                {
                    case 4:
                        var disconnectEvent = new DisconnectedEvent(in eventResponse);

                        if (disconnectEvent.ConnectionHandle == connectionHandle)
                        {
                            var disconnectLostException = new BleProgrammerCommunicationException($"Received disconnect event for connection handle {disconnectEvent.ConnectionHandle} for {this._address}, reason: {disconnectEvent.DisconnectReason}");
                            if (!connectionEstablishmentTask.TrySetException(disconnectLostException))
                                disconnectEventReceivedTask.TrySetException(disconnectLostException);

                            // The handler detaches itself after a disconnect for the reserved
                            // handle, so no further events reach this attempt.
                            this._transactionAgent.EventReceived -= NotifyOfEventMessages;
                        }
                        break;
                    case 0:
                        var connectionUpdate = new ConnectionStatusEvent(eventResponse.Payload);

                        // Only a status event with the Connected flag set and the reserved handle
                        // completes the attempt; repeats are harmless because TrySetResult ignores
                        // all but the first.
                        if (connectionUpdate.StatusFlags.HasFlag(ConnectionStatusFlags.Connected) && connectionUpdate.ConnectionHandle == connectionHandle)
                        {
                            connectionEstablishmentTask.TrySetResult(connectionUpdate);

                            _log.Debug($"Received initial connection complete status for connection handle {connectionHandle}.");
                        }
                        break;
                    default:
                        break;
                }
            }

            async Task<ConnectionStatusEvent> WaitForConnectionStatusEvent()
            {
                _log.Info($"Waiting for connection handle {connectionHandle} to return a Connected status event.");

                try
                {

                    // Whichever completion source finishes first wins; WithTimeout throws if
                    // neither finishes within 3000 ms.
                    var resultEvent = (await Task.WhenAny(connectionEstablishmentTask.Task, disconnectEventReceivedTask.Task)
                                          .WithTimeout(_fastConnectionTerminationTimeoutWithBuffer).ConfigureAwait(false));

                    // Awaiting the disconnect source rethrows its stored communication exception
                    // into the catch below.
                    if (resultEvent == disconnectEventReceivedTask.Task)
                    {
                        await disconnectEventReceivedTask.Task.ConfigureAwait(false);
                    }

                    // Returns the Connected status, or rethrows the disconnect exception stored on
                    // the establishment source.
                    return await connectionEstablishmentTask.Task.ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    _log.Error($"Caught {e.Message} waiting for connection to {_address} to return a Connected status event for handle {connectionHandle} or disconnect.");

                    // A timeout or a disconnect both lead here: End GAP procedure is sent and 500
                    // ms pass before the original exception is rethrown. If the cancel command
                    // itself throws, its exception replaces the original.
                    await TryCancelConnectionAttemptAsync().ConfigureAwait(false);
                    throw;
                }
                finally
                {
                    // Runs on every exit, so after success the handler no longer receives events
                    // for this handle.
                    _transactionAgent.EventReceived -= NotifyOfEventMessages;
                }
            }

            try
            {
                // Subscribed before the command executes so that a status event following closely
                // on the immediate response is not lost.
                _transactionAgent.EventReceived += NotifyOfEventMessages;
            var connectResponse = await _transactionAgent.ExecuteSynchronousCommandAsync(this).ConfigureAwait(false);
            // The success payload kept by ParseImmediateResponseReturnValues is read here with the
            // handle in its first byte.
            connectionHandle = connectResponse.OptionalImmediateResponsePayload.Span[0];
                _log.Info($"Reserved connection handle {connectionHandle} for Bluegiga connection to address {_address}");

                // Runs separately so the caller gets the handle at once and awaits the connection
                // outcome on its own.
                var statusEventTask = Task.Run(WaitForConnectionStatusEvent);
                
                return (connectionHandle, statusEventTask);
            }
            catch
            {
                // If the command or the handle read fails, the status wait never started, so the
                // handler must be removed here.
                this._transactionAgent.EventReceived -= NotifyOfEventMessages;
                throw;
            }
            finally
            {
                // Every return and every throw from this method is held back by 150 ms.
                await Task.Delay(TimeSpan.FromMilliseconds(150)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Ends the adapter's pending GAP procedure, then waits the configured 500 ms before
        /// returning.
        /// </summary>
        private async Task TryCancelConnectionAttemptAsync()
        {
            var connectionTerminationCommand = new EndGapProcedureCommand();
            this._log.Debug("Sending required End GAP procedure command after a failed connection attempt.");
            await this._transactionAgent.ExecuteSynchronousCommandAsync(connectionTerminationCommand).ConfigureAwait(false);
            await Task.Delay(this._waitDurationRequiredAfterCancellingFailedConnection).ConfigureAwait(false);
        }

        public override int ParseImmediateResponseReturnValues(in BluegigaMessage response, out bool requestSucceeded, out ReadOnlyMemory<byte> resultPayloadIfAny)
        {
            resultPayloadIfAny = default;
            
            // The 2-byte result code is parsed from the first three payload bytes; 0 means the
            // request was accepted.
            var readOnlySpan = response.Payload.Slice(start: 0, length: 3);
            var result = readOnlySpan.ParseIntegerFromSpan(2, true);

            requestSucceeded = result == 0;
            
            if (requestSucceeded)
            {
                // Only on success is a result payload kept, taken at offset 1 from the end of the
                // payload.
                resultPayloadIfAny = response.GetPayloadAsReadOnlyMemoryFromEndOfPayloadOffset(1);
            }

            return result;
        }

        /// <summary>
        /// Fixed 15-byte request: 6 address bytes, 1 address-type byte and four 2-byte fields (6 +
        /// 1 + 8 = 15).
        /// </summary>
        private readonly struct DirectConnectArguments : IWriteToBuffer, IHasDataLength
        {
            public DeviceAddress Address { get; }
            public byte AddressType { get; }
            public ushort ConnectionInterval { get; }
            public ushort SupervisorTimeout { get; }
            public ushort Latency { get; }
            public int DataLength => 15;

            public DirectConnectArguments(DeviceAddress address, byte addressType, double connectionInterval, int supervisorTimeout, int latency)
            {
                Address = address;
                AddressType = addressType;
                // Converts to 1.25 ms and 10 ms steps with truncation: 30 ms gives 24, and a 4000
                // ms timeout gives 400.
                ConnectionInterval = (ushort)(connectionInterval / 1.25);
                SupervisorTimeout = (ushort)(supervisorTimeout / 10);
                Latency = (ushort)latency;
            }

            public void WriteToBuffer(in Span<byte> buffer)
            {
                Span<byte> sliceableBuffer;
                // Each write returns what is left of the span after its bytes, and the next field
                // continues from there.
                sliceableBuffer = SpanExtensions.WriteUnsignedLongToSpan(Address.ToUInt64(), in buffer, 6, false);
                sliceableBuffer[0] = AddressType;
                sliceableBuffer = sliceableBuffer.Slice(1);
                sliceableBuffer = SpanExtensions.WriteIntegerToSpan(10, in sliceableBuffer, 2, false);
                sliceableBuffer = SpanExtensions.WriteIntegerToSpan(40, in sliceableBuffer, 2, false);
                sliceableBuffer = SpanExtensions.WriteIntegerToSpan(SupervisorTimeout, in sliceableBuffer, 2, false);
                SpanExtensions.WriteIntegerToSpan(Latency, in sliceableBuffer, 2, false);
            }

            void IWriteToBuffer.WriteToBuffer(in Span<byte> buffer)
            {
                WriteToBuffer(in buffer);
            }
        }
    }
}
