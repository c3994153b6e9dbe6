using System;
using System.Collections.Generic;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Connection;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Utilities;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands
{
    /// <summary>
    ///     An abstract implementation of an Asynchronous Command which includes a connection handle in the payload to the
    ///     immediate response and can automatically parse the immediate response to get the connection handle and the
    ///     command error status flags
    /// </summary>
    /// <typeparam name="TEvent"></typeparam>
    public abstract class AsynchronousCommandWithConnectionHandle<TEvent> : AsynchronousCommand<TEvent>,
        IHasConnectionHandle
        where TEvent : IBluegigaEventResponse
    {
        /// <summary>
        ///     A constant value to indicate a connection handle isn't set
        /// </summary>
        public const int InvalidConnectionHandle = int.MinValue;

        /// <summary>
        ///     CTor
        /// </summary>
        /// <param name="asyncEventResponseFilterSet"></param>
        /// <param name="commandClass"></param>
        /// <param name="commandCode"></param>
        /// <param name="expectsResponse"></param>
        /// <param name="payload"></param>
        protected AsynchronousCommandWithConnectionHandle(int connectionHandle, CommandClassId commandClass,
            byte commandCode, bool expectsResponse,
            IReadOnlyCollection<(CommandClassId CommandClass, byte CommandCode)> asyncEventResponseFilterSet,
            params IWriteToBuffer[] payload) : base(commandClass, commandCode, expectsResponse, asyncEventResponseFilterSet,
            payload)
        {
            // Used both to validate the immediate response and to match disconnect events to this
            // transaction.
            ConnectionHandle = connectionHandle;
        }

        /// <inheritdoc />
        public int ConnectionHandle { get; }

        /// <inheritdoc />
        public override bool TreatsDisconnectAsTransactionError => true;

        /// <summary>
        ///     Parse the immediate response to the request to get the connection handle and the success/failure flag
        /// </summary>
        /// <param name="response"></param>
        /// <param name="requestSucceeded"></param>
        /// <param name="resultPayloadIfAny"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public override int ParseImmediateResponseReturnValues(in BluegigaMessage response, out bool requestSucceeded,
            out ReadOnlyMemory<byte> resultPayloadIfAny)
        {
            resultPayloadIfAny = default;
            // The response handle is a single byte at payload offset 0, so only a ConnectionHandle
            // in the range 0–255 can ever match it.
            var responseConnectionHandle = response.Payload[0];
            if (responseConnectionHandle != ConnectionHandle)
            {
                // A response carrying a different handle belongs to another transaction. It is
                // rejected with an exception rather than reported as a status.
                throw new ArgumentOutOfRangeException(nameof(response),
                    $"The immediate response contained connection handle value {responseConnectionHandle} which does not equal the request's connection handle {ConnectionHandle}");
            }

            // Payload bytes 1–2 hold the command error code. Zero means success; any other value
            // is returned as the status.
            var commandErrorCode = response.Payload[1..].ParseIntegerFromSpan(2);
            requestSucceeded = commandErrorCode == 0;
            return commandErrorCode;
        }

        /// <inheritdoc />
        protected override void FirstChanceDisconnectHandler(in DisconnectedEvent disconnectedEvent)
        {
            //if the disconnect applies to this transaction then fail it
            //otherwise ignore it and let something else fail it
            if (disconnectedEvent.ConnectionHandle == ConnectionHandle)
            {
                // Throwing here, inside event processing, ends the transaction. Disconnects for
                // other handles are ignored so that their own transactions can fail them.
                throw new BleProgrammerCommunicationException(
                    $"A disconnect event was received for connection handle {ConnectionHandle} while executing command {CommandClass}::{CommandCode}");
            }
        }
    }
}
