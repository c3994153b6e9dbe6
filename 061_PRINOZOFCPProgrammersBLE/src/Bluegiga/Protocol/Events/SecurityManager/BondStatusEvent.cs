/*
 * Parses a security_manager bond_status event made of four single bytes: bond handle, key size,
 * the Mitm flag and the keys byte.
 */
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Utilities;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.SecurityManager
{
    internal readonly struct BondStatusEvent : IBluegigaEventResponse
    {
        public byte BondHandle { get; }
        public byte KeySize { get; }
        public bool Mitm { get; }
        public byte Keys { get; }

        public CommandClassId CommandClass => CommandClassId.SecurityManager;
        public byte EventCommandCode => 0x04; // security_manager/bond_status

        public BondStatusEvent(in BluegigaMessage eventResponse)
        {
            var payload = eventResponse.Payload;
            BondHandle = (byte)payload.ParseIntegerFromSpan(1);
            payload = payload.Slice(1);
            KeySize = (byte)payload.ParseIntegerFromSpan(1);
            payload = payload.Slice(1);
            // Any nonzero byte sets Mitm, and 0 clears it.
            Mitm = payload.ParseIntegerFromSpan(1) != 0;
            payload = payload.Slice(1);
            Keys = (byte)payload.ParseIntegerFromSpan(1);
        }
    }
}
