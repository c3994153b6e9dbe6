using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Extensions.System;
using static PRINOZO.FCP.Protocols.Piccolo.Generated.PiccoloProtocolExtensions;

// ReSharper disable InconsistentNaming

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal partial class EmNoOpV1Command
    {
        #region Properties

        /// <summary>
        /// Emergency Management Service V1
        /// </summary>
        /// <remarks>Service 2</remarks>
        public static byte ServiceId { get; } = 2;

        /// <summary>
        /// No Op Version 1 (CmdId 24)
        /// </summary>
        public static byte CmdId { get; } = 24;

        /// <summary>
        /// No Op Version 1 (CmdId 24, SubCmdId 0)
        /// </summary>
        public static byte SubcmdId { get; } = 0;

        #endregion

        #region Methods

        /// <summary>
        /// Encodes a No Op Version 1 command to the specified buffer starting at the given buffer offset
        /// </summary>
        /// <returns>An array of bytes containing the encoded command</returns>
        public static IReadOnlyList<byte> ToBytes()
        {
            // Two-byte encoding, 24 then 0.
            return new List<byte>
            {
                // CmdId - Get Capabilities (0x18)
                24,

                // SubcmdId - No Op Version 1 (0x00)
                0
            };
        }

        /// <summary>
        /// Decodes a No Op Version 1 command from the specified buffer starting at the given buffer offset
        /// </summary>
        /// <param name="bytes">Buffer to decode</param>
        /// <param name="remainingBytes">Remaining bytes in buffer after decoded command</param>
        /// <exception cref="PiccoloProtocolCommandException">Thrown when buffer contains an unexpected CmdId or SubcmdId</exception>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Needs at least two bytes; a shorter segment fails on array indexing.
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");

            // Exactly two bytes leave the shared empty array; otherwise the remainder starts at
            // offset 2.
            remainingBytes = (bytes.Count > 2) ? bytes.Skip(2) : EmptyByteArray;
        }

        #endregion
    }
}
