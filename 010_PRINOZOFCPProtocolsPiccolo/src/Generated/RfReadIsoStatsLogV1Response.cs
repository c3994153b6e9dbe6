/*
 * Holds the decoded statistics log reply: a return code, connection handle and type, event and
 * error counters, three RSSI counters, a 60-entry RSSI histogram and a 40-entry channel histogram.
 * The constructor runs the static FromBytes, keeps the slice of input this reply occupied, copies
 * the fields into read-only properties and checks the histogram sizes. ToBytes writes the same
 * layout that FromBytes reads: a length byte followed by 222 bytes of fields. ToString and
 * GetBytes expose the decoded values and the raw slice for logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;


namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    
    
    internal class RfReadIsoStatsLogV1Response : IRfReadIsoStatsLogV1Response
    {
        /// <summary>
        /// Covers only this reply's bytes, without any trailing data left for the caller. GetBytes
        /// returns it and ToString dumps it.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// The first tuple element, the length byte, is not stored by the constructor. Every other
        /// value comes from FromBytes, including the nested tuple that carries the RSSI counters
        /// and histograms.
        /// </summary>
        public RfReadIsoStatsLogV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (var byte0, var devReturnCodes1, var unsignedInt2, var rfStatsIsoConnectionTypes3, var unsignedInt4, var unsignedInt5, var unsignedInt6, var restOfThings) = FromBytes(rawBytes, out remainingBytes);

            // When bytes follow the reply, the slice ends where the remainder begins. For example,
            // if the input is 230 bytes at offset 0 with length 222, the remainder starts at
            // offset 223, so the slice keeps 223 bytes. When nothing follows, the whole input is
            // kept.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            
            this.ReturnCode = devReturnCodes1;
            this.ConnectionHandle = unsignedInt2;
            this.ConnectionType = rfStatsIsoConnectionTypes3;
            this.EventCount = unsignedInt4;
            this.TxErrorCount = unsignedInt5;
            this.RxErrorCount = unsignedInt6;
            ushort unsignedInt7 = restOfThings.Item1;
            ushort unsignedInt8 = restOfThings.Item2;
            ushort unsignedInt9 = restOfThings.Item3;
            IReadOnlyList<ushort> ushortArray10 = restOfThings.Item4;
            IReadOnlyList<ushort> ushortArray11 = restOfThings.Item5;
            this.RssiVeryHighCount = unsignedInt7;
            this.RssiVeryLowCount = unsignedInt8;
            this.RssiInvalidCount = unsignedInt9;
            this.RssiHistogram = ushortArray10;
            this.ChannelHistogram = ushortArray11;
            this.ConnectionHandle.ThrowIfOutOfBounds(nameof(this.ConnectionHandle), (ushort)0, (ushort)65535);
            this.EventCount.ThrowIfOutOfBounds(nameof(this.EventCount), (uint)0, (uint)4294967295U);
            this.TxErrorCount.ThrowIfOutOfBounds(nameof(this.TxErrorCount), (uint)0, (uint)4294967295U);
            this.RxErrorCount.ThrowIfOutOfBounds(nameof(this.RxErrorCount), (uint)0, (uint)4294967295U);
            this.RssiVeryHighCount.ThrowIfOutOfBounds(nameof(this.RssiVeryHighCount), (ushort)0, (ushort)65535);
            this.RssiVeryLowCount.ThrowIfOutOfBounds(nameof(this.RssiVeryLowCount), (ushort)0, (ushort)65535);
            this.RssiInvalidCount.ThrowIfOutOfBounds(nameof(this.RssiInvalidCount), (ushort)0, (ushort)65535);
            // The histograms must hold exactly 60 and 40 entries, matching the iteration counts of
            // the two loops in FromBytes.
            if (this.RssiHistogram.Count != 60) {
                throw new ArgumentOutOfRangeException(nameof(this.RssiHistogram), System.FormattableString.Invariant($"Invalid data length of '{this.RssiHistogram.Count}'. The buffer should have at least 60 byte(s) and at most 60 byte(s)."));
            }
            if (this.ChannelHistogram.Count != 40) {
                throw new ArgumentOutOfRangeException(nameof(this.ChannelHistogram), System.FormattableString.Invariant($"Invalid data length of '{this.ChannelHistogram.Count}'. The buffer should have at least 40 byte(s) and at most 40 byte(s)."));
            }
        }

        /// <summary>
        /// Length of remainder of command after length field.
        /// </summary>
        public byte Length { get; }
        
        /// <summary>
        /// Success or Error Code
        /// </summary>
        public DevReturnCodes ReturnCode { get; }
        
        /// <summary>
        /// Connection Handle
        /// </summary>
        public ushort ConnectionHandle { get; }
        
        /// <summary>
        /// Connection type discriminator
        /// </summary>
        public RfStatsIsoConnectionTypes ConnectionType { get; }
        
        /// <summary>
        /// Successful connection events since connection establishment
        /// </summary>
        public uint EventCount { get; }
        
        /// <summary>
        /// Count of Tx-related errors rfTest encountered since connection establishment.
        /// </summary>
        public uint TxErrorCount { get; }
        
        /// <summary>
        /// Count of Rx-related errors rfTest encountered since connection establishment.
        /// </summary>
        public uint RxErrorCount { get; }
        
        /// <summary>
        /// Count of Rssi &gt; -30dBm
        /// </summary>
        public ushort RssiVeryHighCount { get; }
        
        /// <summary>
        /// Count of Rssi &lt; -90dBm
        /// </summary>
        public ushort RssiVeryLowCount { get; }
        
        /// <summary>
        /// Count of Rssi == -32768dBm
        /// </summary>
        public ushort RssiInvalidCount { get; }
        
        /// <summary>
        /// Histogram values of measured rssi level during a connection in 2dBm steps, from -30 - -90Bm
        /// </summary>
        public IReadOnlyList<ushort> RssiHistogram { get;}
        
        /// <summary>
        /// Histogram values of the received data channels by rfTest each time packet is received by the radio from a remote.
        /// </summary>
        public IReadOnlyList<ushort> ChannelHistogram { get;}
        /// <summary>
        /// Writes the length byte 222, which is the sum of the field widths that follow:
        /// 1+2+1+4+4+4+2+2+2+120+80. Each field is then written big-endian at the offsets FromBytes
        /// reads.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(DevReturnCodes returnCode, ushort connectionHandle, RfStatsIsoConnectionTypes connectionType, uint eventCount, uint txErrorCount, uint rxErrorCount, ushort rssiVeryHighCount, ushort rssiVeryLowCount, ushort rssiInvalidCount, IReadOnlyList<ushort> rssiHistogram, IReadOnlyList<ushort> channelHistogram)
        {
            var byteArrayInternal = new List<byte>();
            byteArrayInternal.Add((byte)(222));
            byteArrayInternal.AddRange(((int)(returnCode)).ToBigEndianBytes((int)1));
            byteArrayInternal.AddRange((connectionHandle).ToBigEndianBytes((int)2));
            byteArrayInternal.AddRange(((int)(connectionType)).ToBigEndianBytes((int)1));
            byteArrayInternal.AddRange((eventCount).ToBigEndianBytes((int)4));
            byteArrayInternal.AddRange((txErrorCount).ToBigEndianBytes((int)4));
            byteArrayInternal.AddRange((rxErrorCount).ToBigEndianBytes((int)4));
            byteArrayInternal.AddRange((rssiVeryHighCount).ToBigEndianBytes((int)2));
            byteArrayInternal.AddRange((rssiVeryLowCount).ToBigEndianBytes((int)2));
            byteArrayInternal.AddRange((rssiInvalidCount).ToBigEndianBytes((int)2));
             // Each of the 60 RSSI entries becomes 2 bytes, so this section is 120 bytes, at
             // offsets 23 to 142.
             if (rssiHistogram.Count != 60) {
                throw new ArgumentOutOfRangeException(nameof(rssiHistogram), System.FormattableString.Invariant($"Invalid data length of '{rssiHistogram.Count}'. The buffer should have at least 60 byte(s) and at most 60 byte(s)."));
            }
            var byteArrayInternalRssiHistogram = new List<byte>();
            foreach (ushort element in rssiHistogram)
            {
                byteArrayInternalRssiHistogram.AddRange(element.ToBigEndianBytes((int)2));
            }

            byteArrayInternal.AddRange(byteArrayInternalRssiHistogram);

            if (rssiHistogram.Count < 60)
            {
                byteArrayInternal.AddRange(new byte[60 - rssiHistogram.Count * 2]);
            }
            // Each of the 40 channel entries becomes 2 bytes, so this section is 80 bytes, at
            // offsets 143 to 222.
            if (channelHistogram.Count != 40) {
                throw new ArgumentOutOfRangeException(nameof(channelHistogram), System.FormattableString.Invariant($"Invalid data length of '{channelHistogram.Count}'. The buffer should have at least 40 byte(s) and at most 40 byte(s)."));
            }
            var byteArrayInternalChannelHistogram = new List<byte>();
            foreach (ushort element in channelHistogram)
            {
                byteArrayInternalChannelHistogram.AddRange(element.ToBigEndianBytes((int)2));
            }

            byteArrayInternal.AddRange(byteArrayInternalChannelHistogram);

            if (byteArrayInternal.Count < 2)
            {
                byteArrayInternal.AddRange(new byte[2 - byteArrayInternal.Count]);
            }
            return byteArrayInternal;
        }
        /// <summary>
        /// Returns the length byte and every field. The last five fields are nested in an inner
        /// tuple.
        /// </summary>
        public static (byte, DevReturnCodes, ushort, RfStatsIsoConnectionTypes, uint, uint, uint, (ushort, ushort, ushort, IReadOnlyList<ushort>, IReadOnlyList<ushort>)) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The minimum of 2 bytes covers the length byte plus the return code.
            if (bytes.Count < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for RfReadIsoStatsLogV1");
            }

            var length = bytes.Array[bytes.Offset];
            
            // The declared length must be at least 1 and fully present. For example, a length of
            // 222 needs a Count of at least 223, and a 100-byte buffer with that length throws
            // here.
            if (length < 1 || bytes.Count < length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for RfReadIsoStatsLogV1");
            }
            // The per-field count guards only give defaults when the buffer is short. The
            // histogram loops use the same guards and read up to offset 222.
            DevReturnCodes returnCode = (DevReturnCodes)(bytes.Count >= 2 ? bytes.Array[bytes.Offset + 1] : 0);
            // The fields sit at these offsets: handle 2–3, type 4, event count 5–8, Tx errors
            // 9–12, Rx errors 13–16, then the three RSSI counters at 17, 19 and 21. Any field
            // lying past the end of the buffer becomes 0.
            ushort connectionHandle = (ushort)(bytes.Count >= 4 ? bytes.GetUInt16(2, true) : (ushort)0);
            RfStatsIsoConnectionTypes connectionType = (RfStatsIsoConnectionTypes)(bytes.Count >= 5 ? bytes.Array[bytes.Offset + 4] : 0);
            uint eventCount = (uint)(bytes.Count >= 9 ? bytes.GetUInt32(5, true) : 0);
            uint txErrorCount = (uint)(bytes.Count >= 13 ? bytes.GetUInt32(9, true) : 0);
            uint rxErrorCount = (uint)(bytes.Count >= 17 ? bytes.GetUInt32(13, true) : 0);
            ushort rssiVeryHighCount = (ushort)(bytes.Count >= 19 ? bytes.GetUInt16(17, true) : (ushort)0);
            ushort rssiVeryLowCount = (ushort)(bytes.Count >= 21 ? bytes.GetUInt16(19, true) : (ushort)0);
            ushort rssiInvalidCount = (ushort)(bytes.Count >= 23 ? bytes.GetUInt16(21, true) : (ushort)0);
            var ushortListInternalRssiHistogram = new List<ushort>();
            // Entry i is read from offset 23 + 2i. The first entry needs a Count of at least 25,
            // and the last (loopCounter 118, offset 141) needs at least 143.
            for (int loopCounter = (int)0; loopCounter < (int)120; loopCounter += 2) {
                ushortListInternalRssiHistogram.Add((ushort)(bytes.Count >= loopCounter + 25 ? bytes.GetUInt16(loopCounter + 23, true) : (ushort)0));
            }
            ushort[] rssiHistogram = ushortListInternalRssiHistogram.ToArray();
            var ushortListInternalChannelHistogram = new List<ushort>();
            // Entry i is read from offset 143 + 2i. The first entry needs a Count of at least 145,
            // and the last (loopCounter 78, offset 221) needs at least 223.
            for (int loopCounter = (int)0; loopCounter < (int)80; loopCounter += 2) {
                ushortListInternalChannelHistogram.Add((ushort)(bytes.Count >= loopCounter + 145 ? bytes.GetUInt16(loopCounter + 143, true) : (ushort)0));
            }
            ushort[] channelHistogram = ushortListInternalChannelHistogram.ToArray();
            // The remainder skips the length byte plus the declared length. With length 222 and a
            // 230-byte buffer, it skips 223 bytes and 7 are left.
            remainingBytes = (bytes.Count > Math.Max(2, length + 1)) ? bytes.Skip(Math.Max(2, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, returnCode, connectionHandle, connectionType, eventCount, txErrorCount, rxErrorCount, (rssiVeryHighCount, rssiVeryLowCount, rssiInvalidCount, rssiHistogram, channelHistogram));
        }

        /// <summary>
        /// Output is for logging. It shows each field, then every histogram entry and the raw
        /// response bytes in hex.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("RfReadIsoStatsLogV1Response(");
            sb.Append($"Length: {this.Length}");
            sb.Append($", ReturnCode: {this.ReturnCode}");
            sb.Append($", ConnectionHandle: {this.ConnectionHandle}");
            sb.Append($", ConnectionType: {this.ConnectionType}");
            sb.Append($", EventCount: {this.EventCount}");
            sb.Append($", TxErrorCount: {this.TxErrorCount}");
            sb.Append($", RxErrorCount: {this.RxErrorCount}");
            sb.Append($", RssiVeryHighCount: {this.RssiVeryHighCount}");
            sb.Append($", RssiVeryLowCount: {this.RssiVeryLowCount}");
            sb.Append($", RssiInvalidCount: {this.RssiInvalidCount}");
            sb.Append($", RssiHistogram: [{this.RssiHistogram.Count}]");
            sb.Append(" ");
            // Each histogram entry is printed as hex padded to eight digits.
            for (int counter660 = 0; counter660 < this.RssiHistogram.Count; counter660++) {
                sb.Append($" 0x{this.RssiHistogram[counter660]:X8}");
            }
            sb.Append($", ChannelHistogram: [{this.ChannelHistogram.Count}]");
            sb.Append(" ");
            for (int counter660 = 0; counter660 < this.ChannelHistogram.Count; counter660++) {
                sb.Append($" 0x{this.ChannelHistogram[counter660]:X8}");
            }
            sb.Append($", ResponseBytes: [{this._rawBytes.Count}] {this._rawBytes.ToHexString(" ")}");
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Returns the slice kept by the constructor. It is a view over the decoded input's array,
        /// not a new array.
        /// </summary>
        public IReadOnlyList<byte> GetBytes() => this._rawBytes;
    }
}
