/*
 * Parses an attclient group_found event into a connection handle, the start and end attribute
 * handles of a group, and the group's service UUID when one is present.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Utilities;
using PRINOZO.FCP.Programmers.Connection.Gatt;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Gatt
{
    public class AttClientGroupFoundEvent : IBluegigaEventResponse, IHasConnectionHandle
    {
        public AttClientGroupFoundEvent(in BluegigaMessage response)
        {
            var payload = response.Payload;
            ConnectionHandle = payload.ParseIntegerFromSpan(1);
            payload = payload.Slice(1);
            StartHandle = (ushort)payload.ParseIntegerFromSpan(2);
            payload = payload.Slice(2);
            EndHandle = (ushort)payload.ParseIntegerFromSpan(2);
            payload = payload.Slice(2);
            // Whatever follows the 5 fixed bytes is taken as memory from the message, so the UUID
            // data starts at payload byte 5.
            var data = new BluegigaByteArray(response.GetPayloadAsReadOnlyMemoryFromEndOfPayloadOffset(payload.Length));

            // An empty UUID array leaves ServiceUuidIfFound at its default value.
            if (data.DataLength > 0)
                ServiceUuidIfFound = data.ToUuid();
        }

        public int ConnectionHandle { get; }
        public ushort StartHandle { get; }
        public ushort EndHandle { get; }
        public Uuid ServiceUuidIfFound { get; }

        public CommandClassId CommandClass => CommandClassId.GattClient;
        public byte EventCommandCode => 0x02; // attclient/group_found (EVENT_CLIENT_GROUP_FOUND)
    }
}
