/*
 * Decodes a command's response from a byte array. One overload passes the leftover bytes to a
 * check that the whole response was decoded; the other hands them back to the caller.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    public static class PiccoloCommandExtensions
    {
        public static T DecodeResponse<T>(this IPiccoloCommand<T> command, byte[] responseFromAid)
        {
            var responseSegment = new ArraySegment<byte>(responseFromAid);
            var decodeResponse = command.DecodeResponse(responseSegment, out var remainingBytes);
            remainingBytes.EnsureEntireResponseWasDecoded();
            return decodeResponse;
        }

        /// <summary>
        /// Use this overload when the array holds more than one response, since it returns the
        /// unread remainder instead of checking it.
        /// </summary>
        public static T DecodeResponse<T>(this IPiccoloCommand<T> command, byte[] responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return command.DecodeResponse(new ArraySegment<byte>(responseFromAid), out remainingBytes);
        }
    }
}
