using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.EventIds;
using System.Collections.Generic;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Enums;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.SecurityManager;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using ConnectionStatusEvent = PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Gap.ConnectionStatusEvent;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.SecurityManager
{
    /// <summary>
    ///     Command to request that the bluegiga device attempt to pair with a connected remote device
    /// </summary>
    public class SecureConnectionCommand : AsynchronousCommandWithConnectionHandle<ConnectionStatusEvent>
    {
        /// <summary>
        ///     Connection status events are triggered
        ///     1) when the status of the connection changes (e.g. disconnect
        ///     2) when a security parameter like encryption or master pairing state changes
        ///     3) when connection update is requested
        ///     4) when a connection update initiated by the device is complete
        ///     Our need of the connection status event is to identify when the connection has been properly made
        ///     including proper bonding.  It is sent after the security datastructures for bonding are updated.
        ///     While handling the event there is nothing that needs to be done - we just need to know that we
        ///     got the event.
        ///     The device firmware is built with no callbacks, therefore the application doesn't receive callbacks, instead it
        ///     has to poll for a connection_status_evt.
        ///     This is unfortunate because otherwise we could enable callbacks and still just check if bonding was complete and
        ///     exit if it did.
        /// </summary>
        private static readonly HashSet<(CommandClassId CommandClass, byte CommandCode)> ConnectionStatusEventIds =
            new()
            {
                (CommandClassId.Connection, (byte) ConnectionEvent.ConnectionStatus),
                (CommandClassId.SecurityManager, (byte) SecurityManagerEvent.BondingFailed)
                //don't define any behavior on connection idle so that we iterate until we get the status event
            };

        /// <summary>
        ///     CTor
        /// </summary>
        /// <param name="connectionHandle"></param>
        /// <param name="bondWithDevice"></param>
        public SecureConnectionCommand(int connectionHandle, bool bondWithDevice) : base(connectionHandle,
            CommandClassId.SecurityManager, 0x00,
            true, ConnectionStatusEventIds,
            new ByteRequestPayload(
                new[]
                {
                    (byte) connectionHandle,
                    (byte) (bondWithDevice
                        ? 0x01
                        : 0x00) //and argument specifies whether to create or allow bonding to be created with the query when the connection is secured
                }
            ))
        {
        }

        /// <inheritdoc />
        protected override bool ParseAsyncEventMessagesForOperationUpdatesOrCompletion(in BluegigaMessage eventMessage,
            out ConnectionStatusEvent response, out int? finalStatusCode)
        {
            // These defaults are what is returned when the event is skipped.
            finalStatusCode = default;
            response = default;

            //a security manager event is treated as a security error, which fails the transaction only if it is for this connection handle
            var (commandClass, _) = eventMessage.GetCommandClassAndCode();
            // The one SecurityManager-class event that passes the filter, bonding-failed, is parsed
            // here as a protocol error.
            if (commandClass == CommandClassId.SecurityManager)
            {
                var errorEvent = new SecurityManagerProtocolErrorEvent(eventMessage);
                if (errorEvent.ConnectionHandle == ConnectionHandle)
                {
                    // Throwing ends the transaction with the device's error code attached.
                    throw new BleSecurityManagerProtocolException(
                        $"Received error code {errorEvent.ErrorCode} on connection handle {errorEvent.ConnectionHandle} attempting to secure the connection.",
                        (int) errorEvent.ErrorCode);
                }

                // An error for another connection handle is skipped, and waiting continues.
                return false;
            }

            //otherwise we need to parse the event and it better be a connection status event for the target connection with the encrypted flag set and the bond handle set
            response = new ConnectionStatusEvent(eventMessage.Payload);

            // All three conditions are required: the handle matches, a bond handle is present, and
            // the link is encrypted. A status event without encryption or bond keeps the
            // transaction waiting.
            if (response.ConnectionHandle == ConnectionHandle && response.BondHandle.HasValue &&
                response.StatusFlags.HasFlag(ConnectionStatusFlags.Encrypted))
            {
                // The bond handle becomes the final status code, so the caller receives it on
                // completion.
                finalStatusCode = response.BondHandle.Value;
                return true;
            }

            return false;
        }
    }
}
