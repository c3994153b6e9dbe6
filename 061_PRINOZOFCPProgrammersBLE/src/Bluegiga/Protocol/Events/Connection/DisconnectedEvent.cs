/*
 * Parses a connection/disconnected event from a BluegigaMessage payload into a connection handle
 * and a disconnect reason. It gives the event value equality over those two fields.
 */
using System;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Utilities;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Connection
{
    using static CommandClassId;

    /// <summary>
    /// Payload: a 1-byte connection handle, then the 2-byte little-endian disconnect reason.
    /// </summary>
    public readonly struct DisconnectedEvent : IBluegigaEventResponse, IEquatable<DisconnectedEvent>
    {
        public CommandClassId CommandClass => Connection;
        public byte EventCommandCode => 0x04; // connection/disconnected (EVENT_CONNECTION_DISCONNECTED)

        public DisconnectedEvent(in BluegigaMessage eventMessage)
        {
            var payload = eventMessage.Payload;
            // Each field is parsed from the front of the span, which is then sliced past it, so
            // the reason starts at payload byte 1.
            ConnectionHandle = payload.ParseIntegerFromSpan(1);
            payload = payload.Slice(1);
            DisconnectReason = payload.ParseIntegerFromSpan(2);
        }

        public int ConnectionHandle { get; }
        public int DisconnectReason { get; }

        /// <summary>
        /// CommandClass and EventCommandCode are constant, so only the two parsed fields take part
        /// in equality and the hash.
        /// </summary>
        public override bool Equals(object obj) => obj is DisconnectedEvent @event && ConnectionHandle == @event.ConnectionHandle && DisconnectReason == @event.DisconnectReason;
        public bool Equals(DisconnectedEvent other) => ConnectionHandle == other.ConnectionHandle && DisconnectReason == other.DisconnectReason;

        public override int GetHashCode()
        {
            var hashCode = -1977053442;
            hashCode = hashCode * -1521134295 + ConnectionHandle.GetHashCode();
            hashCode = hashCode * -1521134295 + DisconnectReason.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(DisconnectedEvent left, DisconnectedEvent right) => left.Equals(right);
        public static bool operator !=(DisconnectedEvent left, DisconnectedEvent right) => !left.Equals(right);
    }
}
