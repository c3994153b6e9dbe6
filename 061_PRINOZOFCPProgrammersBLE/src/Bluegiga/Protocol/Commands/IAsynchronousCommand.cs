/*
 * Layers the command contracts. Every request carries its class, its code, whether it expects a
 * response, its prepared message and a parser for the immediate response. Asynchronous commands
 * add parsing of each incoming event into a typed result or a final status code, and state whether
 * a disconnect fails the transaction.
 */
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.CommandIds;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Utilities;
using System;
using System.Runtime.CompilerServices;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands
{
    public interface IBluegigaRequestWithImmediateResponse : IHasCommandClass, IHasCommandCode, IHasExpectsResponse
    {
        int ParseImmediateResponseReturnValues(in BluegigaMessage response, out bool requestSucceeded, out ReadOnlyMemory<byte> resultPayloadIfAny);
        BluegigaMessage Request { get; }
    }

    public interface IAsynchronousCommand<TEvent> : IBluegigaRequestWithImmediateResponse, ITreatsDisconnectAsError where TEvent : IBluegigaEventResponse
    {
        bool TryParseEventResponseOrGetFinalStatusCode(in BluegigaMessage eventMessage, out TEvent parsedResponse, out int? finalStatusCode);
    }

    public interface ITreatsDisconnectAsError
    {
        bool TreatsDisconnectAsTransactionError { get; }
    }
}
