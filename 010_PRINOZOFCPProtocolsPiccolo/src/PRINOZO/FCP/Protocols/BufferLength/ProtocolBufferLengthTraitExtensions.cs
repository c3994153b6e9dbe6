/*
 * Adds a connection-imposed cap to a buffer length when the connection also implements
 * IConnectionMaximumMessageLengthTrait. Otherwise the input trait is returned unchanged; a maximum
 * of zero makes the limit constructor throw.
 */
using System;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Protocols.BufferLength {
    public static class ProtocolBufferLengthTraitExtensions {
        public static IProtocolBufferLengthTrait LimitBufferSizeDueToConnection<T>(this IProtocolBufferLengthTrait bufferLength, T connection) {
            if (!(connection is IConnectionMaximumMessageLengthTrait hasMaximumMessageLength))
                return bufferLength;

            // The maximum is clamped to int.MaxValue before the cast, so a larger connection limit
            // cannot wrap to a negative int.
            return new LimitedProtocolBufferLength(bufferLength, (int)Math.Min(hasMaximumMessageLength.MaximumMessageLengthBytes, int.MaxValue));
        }
    }
}
