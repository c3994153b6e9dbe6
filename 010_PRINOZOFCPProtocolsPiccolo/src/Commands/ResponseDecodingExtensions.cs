using System;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// Checks on the bytes a chain of response decoders leaves behind.
    /// </summary>
    public static class ResponseDecodingExtensions
    {
        /// <summary>
        /// Throws when bytes are left after the last response was decoded: the device sent more than
        /// the commands asked for, so the replies and the commands disagree.
        /// </summary>
        public static void EnsureEntireResponseWasDecoded(this ArraySegment<byte> remainingBytes)
        {
            if (remainingBytes.Count > 0)
            {
                throw new InvalidOperationException("The aid returned more data than the commands' responses hold: " + remainingBytes.ToHexString(" "));
            }
        }
    }
}
