/*
 * Parses an attclient find_information_found event into a connection handle, an attribute handle
 * and the UUID of the type found at that handle.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Utilities;
using PRINOZO.FCP.Programmers.Connection.Gatt;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Gatt
{
    public class AttClientFindInformationFoundEvent : IBluegigaEventResponse, IHasConnectionHandle
    {
        public AttClientFindInformationFoundEvent(in BluegigaMessage response)
        {
            var payload = response.Payload;
            ConnectionHandle = payload.ParseIntegerFromSpan(1);
            payload = payload.Slice(1);
            AttributeHandle = (ushort)payload.ParseIntegerFromSpan(2);
            payload = payload.Slice(2);
            // The bytes after the 1-byte connection handle and 2-byte attribute handle are taken
            // as memory from the message and wrapped as a BluegigaByteArray.
            var uuidRequestArray = new BluegigaByteArray(response.GetPayloadAsReadOnlyMemoryFromEndOfPayloadOffset(payload.Length));

            // With no UUID bytes, CharacteristicType keeps its default value.
            if (uuidRequestArray.DataLength > 0)
                CharacteristicType = uuidRequestArray.ToUuid();
        }

        public int ConnectionHandle { get; }
        public ushort AttributeHandle { get; }
        public Uuid CharacteristicType { get; }

        public CommandClassId CommandClass => CommandClassId.GattClient;
        public byte EventCommandCode => 0x04; // attclient/find_information_found (EVENT_ATTCLIENT_FIND_INFORMATION_FOUND)
    }
}
