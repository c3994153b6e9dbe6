using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Response from AID.
    /// 
    /// CZ rozhraní:
    /// 
    /// &lt;ufm:user_func_header&gt;
    /// 
    /// NAME: DebugGetControlFlagsV1
    /// 
    /// DESCRIPTION -------------------------------------------------------------
    /// 
    /// This command gets settings about control flags caused by DebugSendRampV1, DebugSendTreeV and DebugSendTreeAddressedV (e.g. hard inhibit before sending data over the link, ...)
    /// 
    /// 
    /// ARGUMENTS ---------------------------------------------------------------
    /// 
    ///   None       
    /// 
    /// RETURN VALUE-------------------------------------------------------------
    /// 
    /// DebugCommand | SubCommand | Inhibit    | Force
    /// 23           | 03         | 0x00/0x01  | 0x00/0x01
    /// 
    /// Inhibit: 0x00 -&gt; Do not send hard inhibit over the link before sending any data
    /// Inhibit: 0x01 -&gt; Send hard inhibit over the link before sending any data
    /// 
    /// Force: 0x00 -&gt; In  DebugSendPattern, DebugSendRampV1, some form of error correction checking is performed to identify whether the loss of ramping or error in data output happened. If the checking indicates ramping status or data incoherency then data are resent.
    /// 
    /// Force: 0x01 -&gt; No error correction is made by the AID-software after ramping.
    /// 
    /// ERROR CODES --------------------------------------------------------------
    /// 
    ///   As defined in Piccolo Supervisor specification, section 17.6.
    /// 
    /// ENVIRONMENT --------------------------------------------------------------
    /// 
    /// Hardware           PICOLO Aid, LPI IFAC board
    /// Firmware           DBG_CMD specification
    /// Memory restriction 5000 bytes in AID memory
    /// Multitasking       -
    /// Reentrancy         INTR_LOCKS = 1, TASK_STACK = 30
    /// Execution time     fixed
    /// 
    /// HISTORY ------------------------------------------------------------------
    /// 
    /// &lt;/ufm:user_func_header&gt;
    /// 
    /// </summary>
    internal class DebugGetControlFlagsV1Response : IDebugGetControlFlagsV1Response
    {
        private readonly ArraySegment<byte> _rawBytes;
        
        public DebugGetControlFlagsV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (byte length, byte inhibit, byte force) = FromBytes(rawBytes, out remainingBytes);
            // _rawBytes keeps only this reply's bytes. When trailing data exists, the slice ends
            // where remainingBytes starts. Example: offset 0, length byte 2, and 5 bytes in total
            // give remainingBytes at offset 3, so _rawBytes covers 3 bytes.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            Inhibit = inhibit;
            Force = force;
            
            // A byte always lies within 0..0xff, so these bounds checks can never throw.
            Inhibit.ThrowIfOutOfBounds(nameof(Inhibit), 0, 0xff);
            Force.ThrowIfOutOfBounds(nameof(Force), 0, 0xff);
        }

        /// <summary>
        /// Length has no setter and is never assigned from the decoded value, so it always reads 0,
        /// both here and in ToString.
        /// </summary>
        public byte Length { get; }
        public byte Inhibit { get; }
        public byte Force { get; }

        public static IReadOnlyList<byte> ToBytes(byte inhibit, byte force)
        {
            var bytes = new List<byte>();
            byte length = 0x02;
            bytes.Add(length);
            // Inhibit and force are one byte each, so the length prefix 0x02 counts exactly these
            // two payload bytes.
            bytes.AddRange(inhibit.ToBigEndianBytes(1));
            bytes.AddRange(force.ToBigEndianBytes(1));
            
            // The list already holds three bytes at this point, so this padding never runs.
            if (bytes.Count < 1)
            {
                bytes.AddRange(new byte[1 - bytes.Count]);
            }
            return bytes;
        }

        public static (byte length, byte inhibit, byte force) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for DebugGetControlFlagsV1");
            }

            // The first byte gives the payload length that follows. At least length + 1 bytes must
            // be present. For example, a length of 2 needs 3 bytes.
            byte length = bytes.Array[bytes.Offset];
            if (bytes.Count < length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for DebugGetControlFlagsV1");
            }
            
            // A missing field defaults to 0, but only when length allows a short reply. A length
            // of 0 with one byte decodes as inhibit 0 and force 0.
            byte inhibit = bytes.Count < 2 ? (byte) 0 : bytes.Array[bytes.Offset + 1];
            byte force = bytes.Count < 3 ? (byte) 0 : bytes.Array[bytes.Offset + 2];
            
            // Math.Max(1, length + 1) consumes the prefix plus the declared payload. Any extra
            // bytes are returned for the caller to parse next.
            remainingBytes = bytes.Count > Math.Max(1, length + 1) ? bytes.Skip(Math.Max(1, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, inhibit, force);
        }

        public override string ToString()
        {
            var sb = new StringBuilder("DebugGetControlFlagsV1Response(");
            sb.Append($"Length: {Length}");
            sb.Append($", Inhibit: {Inhibit}");
            sb.Append($", Force: {Force}");
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sb.Append(")");
            return sb.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
