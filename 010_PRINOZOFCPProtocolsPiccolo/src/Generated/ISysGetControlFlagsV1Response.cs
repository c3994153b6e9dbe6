using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated {
    /// <summary>
    /// SysGetControlFlags query response interface
    /// </summary>
    public partial interface ISysGetControlFlagsV1Response {
        /// <summary>
        /// First byte of the reply; it counts the bytes that follow it, not counting itself.
        /// </summary>
        byte Length { get; }
    
        /// <summary>
        /// Inhibit NVM Update
        /// shall be asserted to inhibit the entry of the BDM to modify the NVM
        /// </summary>
        bool InhibitNvmUpdate { get; }
    
        /// <summary>
        /// Inhibit NVM Health Check
        /// shall be asserted to inhibit the NVM Healthcheck
        /// </summary>
        bool InhibitNvmHealthCheck { get; }
    
        /// <summary>
        /// Force
        /// specifies the mechanism that will force the VCU takes to exit the BDM
        /// </summary>
        byte Force { get; }
    }

    /// <summary>
    /// SysGetControlFlags query response
    /// </summary>
    /// <seealso cref="SysGetControlFlagsV1Command"/>
    internal class SysGetControlFlagsV1Response : ISysGetControlFlagsV1Response {
        /// <summary>
        /// Holds only the bytes this response consumed, so GetBytes and ToString leave out any
        /// trailing data.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Construct new response instance based on AID response
        /// </summary>
        /// <seealso cref="SysGetControlFlagsV1Response"/>
        /// <exception cref="PiccoloProtocolCommandException">Thrown when an error occurs in communicating the command to the VCU</exception>
        public SysGetControlFlagsV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes) {
            var result = FromBytes(rawBytes, out remainingBytes);
            // When bytes follow, the segment is cut where the remainder starts. Example: Offset 10
            // with remainder at 13 keeps 3 bytes.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            Length = result.length;
            InhibitNvmUpdate = result.inhibitNvmUpdate;
            InhibitNvmHealthCheck = result.inhibitNvmHealthCheck;
            Force = result.force;

            // A byte is always in the range 0 to 255, so this check can never fail as written.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Force, nameof(Force), (byte)0,
                         (byte)255);
        }

        /// <summary>
        /// Whatever length the device sent, even if it differs from the 2 that ToBytes writes.
        /// </summary>
        public byte Length { get; }

        /// <summary>
        /// shall be asserted to inhibit the entry of the BDM to modify the NVM
        /// </summary>
        public bool InhibitNvmUpdate { get; }

        /// <summary>
        /// shall be asserted to inhibit the NVM Healthcheck
        /// </summary>
        public bool InhibitNvmHealthCheck { get; }

        /// <summary>
        /// specifies the mechanism that will force the VCU takes to exit the BDM
        /// </summary>
        public byte Force { get; }

        /// <summary>
        /// Generate byte Collection of query response parameters
        /// </summary>
        /// <returns>Byte collection representation of this object</returns>
        public static IReadOnlyList<byte> ToBytes(
            bool inhibitNvmUpdate, bool inhibitNvmHealthCheck, byte force) {
            var bytes = new List<byte>();

            // Two payload bytes follow: the flags byte and the force byte.
            byte length = 2;
            bytes.Add(length);
            byte inhibitNvmUpdateHealthCheck = 0;
            // Both flags share one byte, bit 0 for InhibitNvmUpdate and bit 1 for
            // InhibitNvmHealthCheck. Example: both set gives 0x03.
            if (inhibitNvmUpdate) inhibitNvmUpdateHealthCheck |= 0x01;
            if (inhibitNvmHealthCheck) inhibitNvmUpdateHealthCheck |= 0x02;
            bytes.Add(inhibitNvmUpdateHealthCheck);
            bytes.AddRange(force.ToBigEndianBytes(1));
            // The list already holds three bytes at this point, so this padding never adds
            // anything.
            if (bytes.Count < 1) bytes.AddRange(new byte[1 - bytes.Count]);

            return bytes;
        }

        /// <summary>
        /// Decode query response
        /// </summary>
        public static (byte length, bool inhibitNvmUpdate, bool inhibitNvmHealthCheck, byte force) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes) {
            // At least the length byte must be present.
            if (bytes.Count < 1)
                throw new ArgumentOutOfRangeException(nameof(bytes),
                         "Data contains less than the minimum number of bytes for SysGetControlFlagsV1");
            var length = bytes.Array[bytes.Offset];
            // The declared payload must fit. Example: length 2 needs 3 bytes in total.
            if (bytes.Count < (length + 1))
                throw new ArgumentOutOfRangeException(nameof(bytes),
                         "The aid returned insufficient data for SysGetControlFlagsV1");
            // The flags are read by bytes present, not by the declared length, so a length of 0
            // still decodes any bytes that follow.
            var inhibitNvmUpdate = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & 0x01) != 0;
            var inhibitNvmHealthCheck = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & 0x02) != 0;
            // A missing force byte decodes as 0 rather than throwing.
            var force = bytes.Count < 3 ? (byte) 0 : bytes.Array[bytes.Offset + 2];
            // Consumes one byte plus the declared length, and at least one byte; any further bytes
            // are left for the caller.
            remainingBytes = bytes.Count > Math.Max(1, length + 1)
                                       ? bytes.Skip(Math.Max(1, length + 1))
                                       : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, inhibitNvmUpdate, inhibitNvmHealthCheck, force);
        }
        
        /// <summary>
        /// Create access string representation of object.
        /// </summary>
        /// <returns>string representation of this object</returns>
        public override string ToString() {
            var sbResponse = new StringBuilder(nameof(SysGetControlFlagsV1Response));
            sbResponse.Append('(');
            sbResponse.Append($"Length: {Length}");
            sbResponse.Append($", InhibitNvmUpdate: {InhibitNvmUpdate}");
            sbResponse.Append($", InhibitNvmHealthCheck: {InhibitNvmHealthCheck}");
            sbResponse.Append($", Force: {Force}");
            sbResponse.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sbResponse.Append(')');
            return sbResponse.ToString();
        }
        
        /// <summary>
        /// Return bytes from which this response instance was created
        /// </summary>
        /// <seealso cref="SysGetControlFlagsV1Response"/>
        public IReadOnlyList<byte> GetBytes() => _rawBytes;
    }
}
