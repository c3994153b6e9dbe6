/*
 * Decodes and encodes a fixed-layout fault-log response: a three-byte length header followed by
 * version, standby, source-location, reset-status, reset-count, register, hard-fault, ECC and
 * one-byte fields at fixed offsets. The constructor runs FromBytes over a byte segment, keeps only
 * the slice that was consumed, copies each decoded value into a read-only property, and returns
 * the rest of the segment through remainingBytes so the caller can go on parsing. ToBytes writes
 * the same layout from separate values, with the fields at the offsets FromBytes reads. ToString
 * and GetBytes only read state fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Immutable once built: every property is get-only and is set in the constructor from one
    /// FromBytes call.
    /// </summary>
    internal class AfsReadBleFaultLogV1FaultLogV1Response : IAfsReadBleFaultLogV1FaultLogV1Response
    {
        /// <summary>
        /// Holds the slice of the input that this response consumed, not the caller's trailing
        /// bytes. As an ArraySegment it is a view over the caller's array, so later changes to that
        /// array show through here.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Throws ArgumentOutOfRangeException from FromBytes when the segment is shorter than 3
        /// bytes or shorter than the length header plus one. A short segment that passes that check
        /// still builds, with zero for every field it cannot reach.
        /// </summary>
        public AfsReadBleFaultLogV1FaultLogV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            // The tuple order must match FromBytes' return list position by position, because
            // deconstruction binds by position and not by name.
            var (
                lengthRead, 
                version, 
                standbyPreventAllowed, 
                standbyPreventRequest, 
                standbyAllowAllowed, 
                standbyAllowRequest, 
                fileNum, 
                lineNum, 
                miscInfo, 
                activeImage, 
                digResetStatus, 
                acsResetStatus, 
                acsResetCount, 
                cm3SwResetCount, 
                watchdogResetCount, 
                lockupResetCount, 
                porResetCount, 
                vddcResetCount, 
                vddmResetCount, 
                vddaResetCount, 
                clkDetResetCount, 
                timeoutResetCount, 
                lr, 
                pc, 
                hardFault, 
                eccAddr, 
                eccUncorrectedCount, 
                eccCorrectedCount, 
                eccStoredCount, 
                mfiChipFaultLog
            ) = FromBytes(rawBytes, out remainingBytes);
            // When trailing bytes remain, the consumed part runs from the start of rawBytes up to
            // where remainingBytes begins. For example, at offset 10 with remainingBytes at offset
            // 148, it is 138 bytes. This depends on remainingBytes sharing rawBytes' array. When
            // nothing remains, the whole input counts as consumed.
            var consumedLength = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            _rawBytes = consumedLength;
            LengthRead = lengthRead;
            Version = version;
            StandbyPreventAllowed = standbyPreventAllowed;
            StandbyPreventRequest = standbyPreventRequest;
            StandbyAllowAllowed = standbyAllowAllowed;
            StandbyAllowRequest = standbyAllowRequest;
            FileNum = fileNum;
            LineNum = lineNum;
            MiscInfo = miscInfo;
            ActiveImage = activeImage;
            DigResetStatus = digResetStatus;
            AcsResetStatus = acsResetStatus;
            AcsResetCount = acsResetCount;
            Cm3SwResetCount = cm3SwResetCount;
            WatchdogResetCount = watchdogResetCount;
            LockupResetCount = lockupResetCount;
            PorResetCount = porResetCount;
            VddcResetCount = vddcResetCount;
            VddmResetCount = vddmResetCount;
            VddaResetCount = vddaResetCount;
            ClkDetResetCount = clkDetResetCount;
            TimeoutResetCount = timeoutResetCount;
            Lr = lr;
            Pc = pc;
            HardFault = hardFault;
            EccAddr = eccAddr;
            EccUncorrectedCount = eccUncorrectedCount;
            EccCorrectedCount = eccCorrectedCount;
            EccStoredCount = eccStoredCount;
            MfiChipFaultLog = mfiChipFaultLog;
            
            // Each check spans the full range of its type, so it accepts any decoded value.
            version.ThrowIfOutOfBounds(nameof(Version), 0u, uint.MaxValue);
            standbyPreventAllowed.ThrowIfOutOfBounds(nameof(StandbyPreventAllowed), 0u, uint.MaxValue);
            standbyPreventRequest.ThrowIfOutOfBounds(nameof(StandbyPreventRequest), 0u, uint.MaxValue);
            standbyAllowAllowed.ThrowIfOutOfBounds(nameof(StandbyAllowAllowed), 0u, uint.MaxValue);
            standbyAllowRequest.ThrowIfOutOfBounds(nameof(StandbyAllowRequest), 0u, uint.MaxValue);
            fileNum.ThrowIfOutOfBounds(nameof(FileNum), (ushort)0, ushort.MaxValue);
            lineNum.ThrowIfOutOfBounds(nameof(LineNum), (ushort)0, ushort.MaxValue);
            miscInfo.ThrowIfOutOfBounds(nameof(MiscInfo), 0u, uint.MaxValue);
            activeImage.ThrowIfOutOfBounds(nameof(ActiveImage), (ushort)0, ushort.MaxValue);
            digResetStatus.ThrowIfOutOfBounds(nameof(DigResetStatus), 0u, uint.MaxValue);
            acsResetStatus.ThrowIfOutOfBounds(nameof(AcsResetStatus), 0u, uint.MaxValue);
            acsResetCount.ThrowIfOutOfBounds(nameof(AcsResetCount), 0u, uint.MaxValue);
            cm3SwResetCount.ThrowIfOutOfBounds(nameof(Cm3SwResetCount), 0u, uint.MaxValue);
            watchdogResetCount.ThrowIfOutOfBounds(nameof(WatchdogResetCount), 0u, uint.MaxValue);
            lockupResetCount.ThrowIfOutOfBounds(nameof(LockupResetCount), 0u, uint.MaxValue);
            porResetCount.ThrowIfOutOfBounds(nameof(PorResetCount), 0u, uint.MaxValue);
            vddcResetCount.ThrowIfOutOfBounds(nameof(VddcResetCount), 0u, uint.MaxValue);
            vddmResetCount.ThrowIfOutOfBounds(nameof(VddmResetCount), 0u, uint.MaxValue);
            vddaResetCount.ThrowIfOutOfBounds(nameof(VddaResetCount), 0u, uint.MaxValue);
            clkDetResetCount.ThrowIfOutOfBounds(nameof(ClkDetResetCount), 0u, uint.MaxValue);
            timeoutResetCount.ThrowIfOutOfBounds(nameof(TimeoutResetCount), 0u, uint.MaxValue);
            lr.ThrowIfOutOfBounds(nameof(Lr), 0u, uint.MaxValue);
            pc.ThrowIfOutOfBounds(nameof(Pc), 0u, uint.MaxValue);
            // HardFault must hold exactly eight words. FromBytes always returns eight, filling any
            // it cannot reach with zero.
            if (HardFault.Count != 8) { throw new ArgumentOutOfRangeException(nameof(HardFault), FormattableString.Invariant($"Invalid data length of '{HardFault.Count}'. The buffer should have at least {8} byte(s) and at most {8} byte(s).")); }
            eccAddr.ThrowIfOutOfBounds(nameof(EccAddr), 0u, uint.MaxValue);
            eccUncorrectedCount.ThrowIfOutOfBounds(nameof(EccUncorrectedCount), 0u, uint.MaxValue);
            eccCorrectedCount.ThrowIfOutOfBounds(nameof(EccCorrectedCount), 0u, uint.MaxValue);
            eccStoredCount.ThrowIfOutOfBounds(nameof(EccStoredCount), 0u, uint.MaxValue);
            mfiChipFaultLog.ThrowIfOutOfBounds(nameof(MfiChipFaultLog), (byte)0, byte.MaxValue);
        }

        #region From Bytes

        /// <summary>
        /// The 24-bit header from the first three bytes. FromBytes treats it as the count of bytes
        /// after the header when it decides where the remaining bytes start.
        /// </summary>
        public uint LengthRead { get; }

        /// <summary>
        /// The four bytes at offset 3, or zero when the segment has fewer than 7 bytes. Each later
        /// field follows the same pattern at its own offset.
        /// </summary>
        public uint Version { get; }

        public uint StandbyPreventAllowed { get; }

        public uint StandbyPreventRequest { get; }

        public uint StandbyAllowAllowed { get; }

        public uint StandbyAllowRequest { get; }

        /// <summary>
        /// The two bytes at offset 23, or zero when the segment is shorter than 25 bytes.
        /// </summary>
        public ushort FileNum { get; }

        public ushort LineNum { get; }

        public uint MiscInfo { get; }

        /// <summary>
        /// The two bytes at offset 31. This is the last 16-bit field; everything from offset 33 on
        /// is 32-bit except the final byte.
        /// </summary>
        public ushort ActiveImage { get; }

        public uint DigResetStatus { get; }

        public uint AcsResetStatus { get; }

        public uint AcsResetCount { get; }

        public uint Cm3SwResetCount { get; }

        public uint WatchdogResetCount { get; }

        public uint LockupResetCount { get; }

        public uint PorResetCount { get; }

        public uint VddcResetCount { get; }

        public uint VddmResetCount { get; }

        public uint VddaResetCount { get; }

        public uint ClkDetResetCount { get; }

        public uint TimeoutResetCount { get; }

        public uint Lr { get; }

        public uint Pc { get; }

        /// <summary>
        /// Eight 32-bit words read from offsets 89 through 120.
        /// </summary>
        public IReadOnlyList<uint> HardFault { get; }

        public uint EccAddr { get; }

        public uint EccUncorrectedCount { get; }

        public uint EccCorrectedCount { get; }

        public uint EccStoredCount { get; }

        /// <summary>
        /// The single byte at offset 137, the last byte of a full 138-byte response.
        /// </summary>
        public byte MfiChipFaultLog { get; }

        #endregion

        /// <summary>
        /// Builds a full response as a new list: the three-byte header, then every field in
        /// FromBytes' order. Throws ArgumentOutOfRangeException when hardFault does not hold
        /// exactly eight values.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(
            uint version, 
            uint standbyPreventAllowed, 
            uint standbyPreventRequest, 
            uint standbyAllowAllowed, 
            uint standbyAllowRequest, 
            ushort fileNum, 
            ushort lineNum, 
            uint miscInfo, 
            ushort activeImage, 
            uint digResetStatus, 
            uint acsResetStatus, 
            uint acsResetCount, 
            uint cm3SwResetCount, 
            uint watchdogResetCount, 
            uint lockupResetCount, 
            uint porResetCount, 
            uint vddcResetCount, 
            uint vddmResetCount, 
            uint vddaResetCount, 
            uint clkDetResetCount, 
            uint timeoutResetCount, 
            uint lr, 
            uint pc, 
            IReadOnlyList<uint> hardFault, 
            uint eccAddr, 
            uint eccUncorrectedCount, 
            uint eccCorrectedCount, 
            uint eccStoredCount, 
            byte mfiChipFaultLog)
        {
            // Grows in field order. The position of each AddRange fixes the offset FromBytes reads
            // that field from.
            var data = new List<byte>();
            // 135 equals the bytes written after the header. There are 20 for the four standby
            // fields and version, 4 for the file and line numbers, 4 for miscInfo and 2 for
            // activeImage, which makes 30. Fourteen 32-bit status, count and register fields add
            // 56 (86), the hard-fault words add 32 (118), the four ECC fields add 16 (134), and
            // the final byte makes 135. FromBytes reads it back as LengthRead, and 3 + 135 = 138
            // bytes are consumed.
            uint dataCodeField = 135u;
            // Only the low three bytes of the value are written, matching the 24-bit header
            // FromBytes reads at offset 0.
            data.AddRange(dataCodeField.ToBigEndianBytes(3));
            data.AddRange(version.ToBigEndianBytes(4));
            data.AddRange(standbyPreventAllowed.ToBigEndianBytes(4));
            data.AddRange(standbyPreventRequest.ToBigEndianBytes(4));
            data.AddRange(standbyAllowAllowed.ToBigEndianBytes(4));
            data.AddRange(standbyAllowRequest.ToBigEndianBytes(4));
            // 16-bit fields take two bytes each, so fileNum sits at offset 23 and lineNum at
            // offset 25.
            data.AddRange(fileNum.ToBigEndianBytes(2));
            data.AddRange(lineNum.ToBigEndianBytes(2));
            data.AddRange(miscInfo.ToBigEndianBytes(4));
            data.AddRange(activeImage.ToBigEndianBytes(2));
            data.AddRange(digResetStatus.ToBigEndianBytes(4));
            data.AddRange(acsResetStatus.ToBigEndianBytes(4));
            data.AddRange(acsResetCount.ToBigEndianBytes(4));
            data.AddRange(cm3SwResetCount.ToBigEndianBytes(4));
            data.AddRange(watchdogResetCount.ToBigEndianBytes(4));
            data.AddRange(lockupResetCount.ToBigEndianBytes(4));
            data.AddRange(porResetCount.ToBigEndianBytes(4));
            data.AddRange(vddcResetCount.ToBigEndianBytes(4));
            data.AddRange(vddmResetCount.ToBigEndianBytes(4));
            data.AddRange(vddaResetCount.ToBigEndianBytes(4));
            data.AddRange(clkDetResetCount.ToBigEndianBytes(4));
            data.AddRange(timeoutResetCount.ToBigEndianBytes(4));
            data.AddRange(lr.ToBigEndianBytes(4));
            data.AddRange(pc.ToBigEndianBytes(4));
            // The count is checked before any word is written, so a wrong-sized list never
            // produces a partial buffer.
            if (hardFault.Count != 8) { throw new ArgumentOutOfRangeException(nameof(hardFault), FormattableString.Invariant($"Invalid data length of '{hardFault.Count}'. The buffer should have at least {8} byte(s) and at most {8} byte(s).")); }
            var hardFaultBytes = new List<byte>();
            // The words go out in list order, four bytes each, landing at offsets 89, 93, and so
            // on up to 117.
            foreach (var value in hardFault)
            {
                hardFaultBytes.AddRange(value.ToBigEndianBytes(4));
            }
            data.AddRange(hardFaultBytes);
            if (hardFault.Count < 8)
            {
                data.AddRange(new byte[(8 - hardFault.Count) * 4]);
            }
            data.AddRange(eccAddr.ToBigEndianBytes(4));
            data.AddRange(eccUncorrectedCount.ToBigEndianBytes(4));
            data.AddRange(eccCorrectedCount.ToBigEndianBytes(4));
            data.AddRange(eccStoredCount.ToBigEndianBytes(4));
            // The one-byte field closes the buffer at offset 137, giving 138 bytes in all.
            data.AddRange(mfiChipFaultLog.ToBigEndianBytes(1));
            if (data.Count < 3)
            {
                data.AddRange(new byte[3 - data.Count]);
            }
            // The list itself is returned as the read-only view.
            return data;
        }

        /// <summary>
        /// Reads every field at a fixed offset from the start of the segment. A field is read only
        /// when the segment reaches its last byte; otherwise it takes zero. Field reads are limited
        /// by the segment's length, not by the length header, so bytes past the header's count are
        /// still decoded as fields when present.
        /// </summary>
        public static
          (
          uint lengthRead, 
          uint version, 
          uint standbyPreventAllowed, 
          uint standbyPreventRequest, 
          uint standbyAllowAllowed, 
          uint standbyAllowRequest, 
          ushort fileNum, 
          ushort lineNum, 
          uint miscInfo, 
          ushort activeImage, 
          uint digResetStatus, 
          uint acsResetStatus, 
          uint acsResetCount, 
          uint cm3SwResetCount, 
          uint watchdogResetCount, 
          uint lockupResetCount, 
          uint porResetCount, 
          uint vddcResetCount, 
          uint vddmResetCount, 
          uint vddaResetCount, 
          uint clkDetResetCount, 
          uint timeoutResetCount, 
          uint lr, 
          uint pc, 
          IReadOnlyList<uint> hardFault, 
          uint eccAddr, 
          uint eccUncorrectedCount, 
          uint eccCorrectedCount, 
          uint eccStoredCount, 
          byte mfiChipFaultLog
          ) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Three bytes is the minimum: the length header.
            if (bytes.Count < 3) { throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for AfsReadBleFaultLogV1"); }
            // The header value decides where the remaining bytes start, and whether the next check
            // passes.
            var lengthRead = bytes.GetUInt24(0);
            // Rejects a segment with fewer than lengthRead + 1 bytes. For example, a header of 135
            // needs at least 136 bytes here.
            if (lengthRead < 0 || bytes.Count < ( lengthRead + 1 ))
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for AfsReadBleFaultLogV1");
            }
            // Each guard equals the field's offset plus its width. Here that is 3 + 4 = 7, so a
            // 6-byte segment yields Version zero.
            var version = bytes.Count < 7 ? 0 : bytes.GetUInt32(3);
            var standbyPreventAllowed = bytes.Count < 11 ? 0 : bytes.GetUInt32(7);
            var standbyPreventRequest = bytes.Count < 15 ? 0 : bytes.GetUInt32(11);
            var standbyAllowAllowed = bytes.Count < 19 ? 0 : bytes.GetUInt32(15);
            var standbyAllowRequest = bytes.Count < 23 ? 0 : bytes.GetUInt32(19);
            // 16-bit fields use default(ushort), which is zero, when the segment stops short.
            var fileNum = bytes.Count < 25 ? default(ushort) : bytes.GetUInt16(23);
            var lineNum = bytes.Count < 27 ? default(ushort) : bytes.GetUInt16(25);
            var miscInfo = bytes.Count < 31 ? 0 : bytes.GetUInt32(27);
            var activeImage = bytes.Count < 33 ? default(ushort) : bytes.GetUInt16(31);
            var digResetStatus = bytes.Count < 37 ? 0 : bytes.GetUInt32(33);
            var acsResetStatus = bytes.Count < 41 ? 0 : bytes.GetUInt32(37);
            var acsResetCount = bytes.Count < 45 ? 0 : bytes.GetUInt32(41);
            var cm3SwResetCount = bytes.Count < 49 ? 0 : bytes.GetUInt32(45);
            var watchdogResetCount = bytes.Count < 53 ? 0 : bytes.GetUInt32(49);
            var lockupResetCount = bytes.Count < 57 ? 0 : bytes.GetUInt32(53);
            var porResetCount = bytes.Count < 61 ? 0 : bytes.GetUInt32(57);
            var vddcResetCount = bytes.Count < 65 ? 0 : bytes.GetUInt32(61);
            var vddmResetCount = bytes.Count < 69 ? 0 : bytes.GetUInt32(65);
            var vddaResetCount = bytes.Count < 73 ? 0 : bytes.GetUInt32(69);
            var clkDetResetCount = bytes.Count < 77 ? 0 : bytes.GetUInt32(73);
            var timeoutResetCount = bytes.Count < 81 ? 0 : bytes.GetUInt32(77);
            var lr = bytes.Count < 85 ? 0 : bytes.GetUInt32(81);
            var pc = bytes.Count < 89 ? 0 : bytes.GetUInt32(85);
            // Always collects exactly eight words, whatever the segment length, so HardFault's
            // count is fixed at eight.
            var hardFaultValues = new List<uint>();
            for (var i = 0; i < 32; i += 4)
            {
                // Word i/4 sits at offset 89 + i and is read only when its last byte, at 92 + i,
                // is inside the segment. For example, with 100 bytes the first two words (offsets
                // 89 and 93) are read and the other six are zero.
                hardFaultValues.Add(bytes.Count < i + 93 ? 0u : bytes.GetUInt32(i + 89));
            }
            // Copied to an array so the list is not exposed and cannot be changed through the
            // property.
            var hardFaultArray = hardFaultValues.ToArray();
            // The ECC fields follow the hard-fault block at offsets 121, 125, 129 and 133.
            var eccAddr = bytes.Count < 125 ? 0 : bytes.GetUInt32(121);
            var eccUncorrectedCount = bytes.Count < 129 ? 0 : bytes.GetUInt32(125);
            var eccCorrectedCount = bytes.Count < 133 ? 0 : bytes.GetUInt32(129);
            var eccStoredCount = bytes.Count < 137 ? 0 : bytes.GetUInt32(133);
            // Indexes the underlying array directly, adding the segment's offset to reach byte 137
            // of this segment.
            var mfiChipFaultLog = bytes.Count < 138 ? default(byte) : bytes.Array[bytes.Offset + 137];
            // Everything up to 3 + lengthRead bytes, and never less than 3, counts as this
            // response. For example, with a header of 135 and 140 bytes, the last 2 bytes are
            // returned. With exactly 138 bytes or fewer, the shared empty array is returned.
            remainingBytes = bytes.Count > Math.Max(3, lengthRead + 3) ? bytes.Skip(Math.Max(3, (int)lengthRead + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (
                lengthRead,
                version,
                standbyPreventAllowed,
                standbyPreventRequest,
                standbyAllowAllowed,
                standbyAllowRequest,
                fileNum,
                lineNum,
                miscInfo,
                activeImage,
                digResetStatus,
                acsResetStatus,
                acsResetCount,
                cm3SwResetCount,
                watchdogResetCount,
                lockupResetCount,
                porResetCount,
                vddcResetCount,
                vddmResetCount,
                vddaResetCount,
                clkDetResetCount,
                timeoutResetCount,
                lr,
                pc,
                hardFaultArray,
                eccAddr,
                eccUncorrectedCount,
                eccCorrectedCount,
                eccStoredCount,
                mfiChipFaultLog
            );
        }
        
        /// <summary>
        /// Lists every property in declaration order, followed by the consumed bytes.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder("AfsReadBleFaultLogV1FaultLogV1Response(");
            builder.Append(string.Format("LengthRead: {0}", LengthRead));
            builder.Append(string.Format(", Version: {0}", Version));
            builder.Append(string.Format(", StandbyPreventAllowed: {0}", StandbyPreventAllowed));
            builder.Append(string.Format(", StandbyPreventRequest: {0}", StandbyPreventRequest));
            builder.Append(string.Format(", StandbyAllowAllowed: {0}", StandbyAllowAllowed));
            builder.Append(string.Format(", StandbyAllowRequest: {0}", StandbyAllowRequest));
            builder.Append(string.Format(", FileNum: {0}", FileNum));
            builder.Append(string.Format(", LineNum: {0}", LineNum));
            builder.Append(string.Format(", MiscInfo: {0}", MiscInfo));
            builder.Append(string.Format(", ActiveImage: {0}", ActiveImage));
            builder.Append(string.Format(", DigResetStatus: {0}", DigResetStatus));
            builder.Append(string.Format(", AcsResetStatus: {0}", AcsResetStatus));
            builder.Append(string.Format(", AcsResetCount: {0}", AcsResetCount));
            builder.Append(string.Format(", Cm3SwResetCount: {0}", Cm3SwResetCount));
            builder.Append(string.Format(", WatchdogResetCount: {0}", WatchdogResetCount));
            builder.Append(string.Format(", LockupResetCount: {0}", LockupResetCount));
            builder.Append(string.Format(", PorResetCount: {0}", PorResetCount));
            builder.Append(string.Format(", VddcResetCount: {0}", VddcResetCount));
            builder.Append(string.Format(", VddmResetCount: {0}", VddmResetCount));
            builder.Append(string.Format(", VddaResetCount: {0}", VddaResetCount));
            builder.Append(string.Format(", ClkDetResetCount: {0}", ClkDetResetCount));
            builder.Append(string.Format(", TimeoutResetCount: {0}", TimeoutResetCount));
            builder.Append(string.Format(", Lr: {0}", Lr));
            builder.Append(string.Format(", Pc: {0}", Pc));
            // HardFault prints its count in brackets, then each word as 0x plus eight upper-case
            // hex digits. Because of the extra space appended next, the first word is preceded by
            // two spaces.
            builder.Append(string.Format(", HardFault: [{0}]", HardFault.Count));
            builder.Append(" ");
            for (int i = 0; i < HardFault.Count; i++)
            {
                builder.Append(string.Format(" 0x{0:X8}", HardFault[i]));
            }
            builder.Append(string.Format(", EccAddr: {0}", EccAddr));
            builder.Append(string.Format(", EccUncorrectedCount: {0}", EccUncorrectedCount));
            builder.Append(string.Format(", EccCorrectedCount: {0}", EccCorrectedCount));
            builder.Append(string.Format(", EccStoredCount: {0}", EccStoredCount));
            builder.Append(string.Format(", MfiChipFaultLog: {0}", MfiChipFaultLog));
            // Shows the length and hex dump of the consumed slice only, so trailing bytes passed
            // to the constructor do not appear.
            builder.Append(string.Format(", ResponseBytes: [{0}] {1}", _rawBytes.Count, _rawBytes.ToHexString(" ")));
            builder.Append(")");
            return builder.ToString();
        }

        /// <summary>
        /// Returns the consumed slice itself rather than a copy, so it shares the caller's array
        /// and excludes the bytes handed back through remainingBytes.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
