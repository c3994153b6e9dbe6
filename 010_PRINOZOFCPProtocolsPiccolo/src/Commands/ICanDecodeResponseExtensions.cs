/*
 * Decodes a whole byte array through a response decoder by wrapping it in an ArraySegment and
 * discarding any leftover bytes.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    public static class ICanDecodeResponseExtensions
    {
        public static T DecodeResponse<T>(this ICanDecodeResponse<T> canDecodeResponse, byte[] data)
        {
            return canDecodeResponse.DecodeResponse(new ArraySegment<byte>(data), out _);
        }
    }
}
