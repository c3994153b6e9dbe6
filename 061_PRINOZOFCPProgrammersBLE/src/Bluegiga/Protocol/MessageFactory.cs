/*
 * Builds outgoing BluegigaMessages. It sizes one buffer for the header and all payload parts,
 * writes the header, then writes each part back to back.
 */
using System;
using System.Linq;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol
{
    internal static class MessageFactory
    {
        public static BluegigaMessage CreateMessageAndFillWithPayload(bool isEvent, CommandClassId commandClassId, byte eventOrCommandCode, params IWriteToBuffer[] payloads)
        {
            // Two parts of 2 and 3 bytes give a 9-byte buffer and data length 5. A null payloads
            // array gives a 4-byte, header-only buffer.
            Memory<byte> buffer = new byte[4 + (payloads?.Sum(p => p.DataLength) ?? 0)];
            var span = buffer.Span;
            var header = new BluegigaHeader(isEvent, buffer.Length - 4, commandClassId, eventOrCommandCode);
            header.WriteToBuffer(span);

            var payloadSpan = span.Slice(4);
            // When payloads is null the comparison is false, so the loop does not run; each part's
            // slice starts where the previous part ended.
            for (var i = 0; i < payloads?.Length; i++)
            {
                var payload = payloads[i];
                payload.WriteToBuffer(payloadSpan);
                payloadSpan = payloadSpan.Slice(payload.DataLength);
            }

            return new BluegigaMessage(header, buffer);
        }

        public static BluegigaMessage CreateMessage(bool isEvent, CommandClassId commandClassId, byte eventOrCommandCode) => CreateMessageAndFillWithPayload(isEvent, commandClassId, eventOrCommandCode, null);
    }
}
