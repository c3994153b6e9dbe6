/*
 * Helpers over BluegigaMessage. One turns a system protocol_error event (class System, code 6)
 * into an exception. The other returns the tail of a payload as memory that shares the message's
 * buffer.
 */
using System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol
{
    public static class BluegigaMessageExtensions
    {
        public static bool TryGenerateExceptionForProtocolErrorEventIfRequired(this in BluegigaMessage message, ICategorizedLogger logger, out BluegigaProtocolException exception)
        {
            exception = null;
            if (message.Header.IsEvent && message.Header.CommandClass == CommandClassId.System && message.Header.CommandCode == 6) // system/protocol_error
            {
                var protocolErrorId = ProtocolErrorId.Unknown;
                // The error id is the first two payload bytes, little-endian, so 0x01, 0x02 gives
                // 0x0201. A payload shorter than two bytes keeps Unknown.
                if (message.Header.DataLength >= 2)
                {
                    var data = message.Payload;
                    protocolErrorId = (ProtocolErrorId)((data[1] << 8) + message.Payload[0]);
                }

                // The logger is optional, and a null one just skips logging.
                logger?.Error($"Receved a protocol error response event {protocolErrorId}");

                exception = new BluegigaProtocolException(protocolErrorId);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the last offsetFromEndOfPayload bytes. With a 10-byte payload and an offset of
        /// 3, the slice starts at 4 + 7 = 11.
        /// </summary>
        public static ReadOnlyMemory<byte> GetPayloadAsReadOnlyMemoryFromEndOfPayloadOffset(this in BluegigaMessage message, int offsetFromEndOfPayload) => message.HeaderAndMessageBytes.Slice(4 + (message.Payload.Length - offsetFromEndOfPayload));
    }
}
