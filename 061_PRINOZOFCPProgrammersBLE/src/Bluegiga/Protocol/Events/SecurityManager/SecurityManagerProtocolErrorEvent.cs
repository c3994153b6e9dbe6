/*
 * Parses a security manager protocol error event into a 1-byte connection handle and a 2-byte
 * error code, and compares events by those two values.
 */
using System;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Utilities;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.SecurityManager
{
    /// <summary>
    /// Unlike the other event types here, it does not implement IBluegigaEventResponse and exposes
    /// no class or event code.
    /// </summary>
    public readonly struct SecurityManagerProtocolErrorEvent : IEquatable<SecurityManagerProtocolErrorEvent>
    {
        public byte ConnectionHandle { get; }
        public ushort ErrorCode { get; }

        public SecurityManagerProtocolErrorEvent(in BluegigaMessage eventResponse)
        {
            var payload = eventResponse.Payload;
            ConnectionHandle = (byte)payload.ParseIntegerFromSpan(1);
            payload = payload.Slice(1);
            // The error code starts right after the handle byte.
            ErrorCode = (ushort)payload.ParseIntegerFromSpan(2);
        }

        public override bool Equals(object obj) => obj is SecurityManagerProtocolErrorEvent eventResponse && Equals(eventResponse);
        public bool Equals(SecurityManagerProtocolErrorEvent other) => ConnectionHandle == other.ConnectionHandle && ErrorCode == other.ErrorCode;

        public override int GetHashCode()
        {
            var hashCode = -371097785;
            hashCode = hashCode * -1521134295 + ConnectionHandle.GetHashCode();
            hashCode = hashCode * -1521134295 + ErrorCode.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(SecurityManagerProtocolErrorEvent left, SecurityManagerProtocolErrorEvent right) => left.Equals(right);
        public static bool operator !=(SecurityManagerProtocolErrorEvent left, SecurityManagerProtocolErrorEvent right) => !left.Equals(right);
    }
}
