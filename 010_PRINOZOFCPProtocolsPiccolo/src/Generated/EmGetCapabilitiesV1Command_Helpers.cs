using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Extensions.System;
using static PRINOZO.FCP.Protocols.Piccolo.Generated.PiccoloProtocolExtensions;

// ReSharper disable InconsistentNaming

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal partial class EmGetCapabilitiesV1Command
    {
        #region Properties

        /// <summary>
        /// Emergency Management Service V1
        /// </summary>
        /// <remarks>Service 2</remarks>
        public static byte ServiceId { get; } = 2;

        /// <summary>
        /// Get Capabilities Version 1 (CmdId 24)
        /// </summary>
        public static byte CmdId { get; } = 24;

        /// <summary>
        /// Get Capabilities Version 1 (CmdId 24, SubCmdId 1)
        /// </summary>
        public static byte SubcmdId { get; } = 1;

        #endregion

        #region Methods

        /// <summary>
        /// Encodes a Get Capabilities Version 1 command to the specified buffer starting at the given buffer offset
        /// </summary>
        /// <returns>An array of bytes containing the encoded command</returns>
        public static IReadOnlyList<byte> ToBytes()
        {
            // The encoding is exactly two bytes, CmdId then SubcmdId, with no length or payload;
            // for this command that is 24, 1.
            return new List<byte>
            {
                // CmdId - Get Capabilities (0x18)
                24,

                // SubcmdId - Get Capabilities Version 1 (0x01)
                1
            };
        }

        /// <summary>
        /// Decodes a Get Capabilities Version 1 command from the specified buffer starting at the given buffer offset
        /// </summary>
        /// <param name="bytes">Buffer to decode</param>
        /// <param name="remainingBytes">Remaining bytes in buffer after decoded command</param>
        /// <exception cref="PiccoloProtocolCommandException">Thrown when buffer contains an unexpected CmdId or SubcmdId</exception>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Reads at least two bytes without checking Count, so a segment shorter than two bytes
            // throws from the array index rather than with a protocol exception.
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");

            // For a segment of 5 bytes at offset 0 the remainder is the 3 bytes from offset 2; a
            // segment of exactly 2 bytes yields the shared empty array.
            remainingBytes = (bytes.Count > 2) ? bytes.Skip(2) : EmptyByteArray;
        }

        #endregion
    }
}
