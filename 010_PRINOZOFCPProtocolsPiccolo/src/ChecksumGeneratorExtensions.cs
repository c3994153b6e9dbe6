/*
 * Computes a 16-bit checksum over a packet header followed by its payload, truncating the
 * generator's result to a ushort.
 */
using System.Collections.Generic;

using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    public static class ChecksumGeneratorExtensions
    {
        public static ushort GenerateChecksum(this IChecksumGenerator self, PacketHeader header, IReadOnlyList<byte> payload)
        {
            byte[] combinedBytes = header.AsCollection().Concat(payload.AsCollection());

            return (ushort)self.GenerateChecksum(combinedBytes);
        }
    }
}
