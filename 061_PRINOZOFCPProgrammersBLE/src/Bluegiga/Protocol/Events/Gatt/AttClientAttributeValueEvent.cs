/*
 * Parses an attclient attribute_value event: a 1-byte connection handle, a 2-byte attribute
 * handle, a 1-byte source, then the value bytes.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Utilities;
using PRINOZO.FCP.Programmers.Connection.Gatt;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Gatt
{
    public class AttClientAttributeValueEvent : IBluegigaEventResponse, IHasConnectionHandle
    {
        public AttClientAttributeValueEvent(in BluegigaMessage response)
        {
            var payload = response.Payload;
            ConnectionHandle = payload.ParseIntegerFromSpan(1);
            payload = payload.Slice(1);
            AttributeHandle = (ushort)payload.ParseIntegerFromSpan(2);
            payload = payload.Slice(2);
            ValueEventSource = payload[0];
            // After these 4 bytes are consumed, payload.Length is the count of value bytes left.
            payload = payload.Slice(1);

            // The value is the last payload.Length bytes of the message memory, so it shares the
            // message buffer. With a 9-byte payload, it starts at payload byte 4.
            AttributeValue = new BluegigaByteArray(response.GetPayloadAsReadOnlyMemoryFromEndOfPayloadOffset(payload.Length));
        }

        public int ConnectionHandle { get; }
        public ushort AttributeHandle { get; }
        public byte ValueEventSource { get; }
        public BluegigaByteArray AttributeValue { get; }
        public CommandClassId CommandClass => CommandClassId.GattClient;
        public byte EventCommandCode => 0x05; // attclient/attribute_value (EVENT_ATTCLIENT_ATTRIBUTE_VALUE)
    }
}
