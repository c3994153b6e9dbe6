/*
 * Parses an attclient procedure_completed event into a connection handle, a result code and the
 * attribute handle where the procedure ended. The event has value equality and a hash combined
 * from the same members.
 */
using System;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Utilities;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Gatt
{
    public readonly struct GattProcedureCompleteEvent : IBluegigaEventResponse, IEquatable<GattProcedureCompleteEvent>
    {
        public int ConnectionHandle { get; }
        public CommandClassId CommandClass => CommandClassId.GattClient;
        public byte EventCommandCode => 0x01; // attclient/procedure_completed

        public ushort ResultCode { get; }
        public ushort AttHandleAtProcedureEnd { get; }

        public GattProcedureCompleteEvent(in BluegigaMessage response)
        {
            // The layout is a 1-byte connection handle, a 2-byte result code and a 2-byte
            // attribute handle. Each read consumes its bytes, so the next read starts after them.
            var payload = response.Payload;
            ConnectionHandle = payload.ParseIntegerFromSpan(1);
            payload = payload.Slice(1);
            ResultCode = (ushort)payload.ParseIntegerFromSpan(2);
            payload = payload.Slice(2);
            AttHandleAtProcedureEnd = (ushort)payload.ParseIntegerFromSpan(2);
        }

        public override bool Equals(object obj) => obj is GattProcedureCompleteEvent @event && Equals(@event);
        /// <summary>
        /// CommandClass and EventCommandCode are constants and match for every instance, so only
        /// the three parsed fields decide equality.
        /// </summary>
        public bool Equals(GattProcedureCompleteEvent other) => ConnectionHandle == other.ConnectionHandle && CommandClass == other.CommandClass && EventCommandCode == other.EventCommandCode && ResultCode == other.ResultCode && AttHandleAtProcedureEnd == other.AttHandleAtProcedureEnd;

        public override int GetHashCode()
        {
            // The hash mixes the same members as Equals, so equal events hash alike.
            var hashCode = -980311468;
            hashCode = hashCode * -1521134295 + ConnectionHandle.GetHashCode();
            hashCode = hashCode * -1521134295 + CommandClass.GetHashCode();
            hashCode = hashCode * -1521134295 + EventCommandCode.GetHashCode();
            hashCode = hashCode * -1521134295 + ResultCode.GetHashCode();
            hashCode = hashCode * -1521134295 + AttHandleAtProcedureEnd.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(GattProcedureCompleteEvent left, GattProcedureCompleteEvent right) => left.Equals(right);
        public static bool operator !=(GattProcedureCompleteEvent left, GattProcedureCompleteEvent right) => !left.Equals(right);
    }
}
