using System;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands
{
    /// <summary>
    ///     A simple implementation of a Bluegiga required for commands with responses, providing some common members which is
    ///     required for any IBluegigaRequestWithImmediateResponse
    /// </summary>
    public abstract class CommandWithImmediateResponse : IBluegigaRequestWithImmediateResponse
    {
        /// <summary>
        ///     ctor
        /// </summary>
        /// <param name="commandClass"></param>
        /// <param name="commandCode"></param>
        /// <param name="payload"></param>
        public CommandWithImmediateResponse(CommandClassId commandClass, byte commandCode, bool expectsResponse = true,
            params IWriteToBuffer[] payload)
        {
            CommandClass = commandClass;
            CommandCode = commandCode;
            ExpectsResponse = expectsResponse;
            // CommandClass and CommandCode must already be assigned, because they are read here.
            // The request message is built once, so the command's identity cannot change
            // afterwards.
            Request = MessageFactory.CreateMessageAndFillWithPayload(false, CommandClass, CommandCode, payload);
        }

        /// <inheritdoc />
        public CommandClassId CommandClass { get; }

        /// <inheritdoc />
        public byte CommandCode { get; }

        /// <inheritdoc />
        public BluegigaMessage Request { get; }

        /// <inheritdoc />
        public bool ExpectsResponse { get; }

        /// <inheritdoc />
        public abstract int ParseImmediateResponseReturnValues(in BluegigaMessage response,
            out bool requestSucceeded, out ReadOnlyMemory<byte> resultPayloadIfAny);
    }
}
