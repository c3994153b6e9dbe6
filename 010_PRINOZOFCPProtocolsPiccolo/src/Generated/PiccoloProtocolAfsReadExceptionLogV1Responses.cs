/*
 * Decodes and encodes the 40-byte records of an AfsReadExceptionLogV1 response at fixed offsets,
 * using the GetUInt16, GetUInt24 and GetUInt32 readers and the ToBigEndianBytes writer. The
 * default frame decodes every field of a record, and its As methods check the exception group and
 * code, then parse the same raw bytes again as a more specific frame type or return null when the
 * pair does not match. The general frame is one such type, and it throws on bytes whose group is
 * not General. For each type, FromBytes turns a segment into a tuple, the constructor stores that
 * tuple and checks ranges, ToBytes lays the fields out again, and ArrayFromBytes cuts a buffer of
 * back-to-back records into frames. Frames are immutable and keep the segment they were built from
 * for GetBytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalDefinitions;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <inheritdoc />
    /// <summary>
    ///     Frame representing a default exception log record class.
    ///     <para />
    ///     Bit fields and formats are defined in MAS2008-350.
    /// </summary>
    internal class AfsReadExceptionLogV1DefaultRecordFrame : IAfsReadExceptionLogV1DefaultRecordFrame
    {
        /// <summary>
        /// The segment this frame was decoded from. GetBytes returns it, and each matching As
        /// method passes this same segment to the constructor of a more specific frame, which
        /// parses it again. More than one As method can match at once: group EzairoCm3 with code 4
        /// yields a Cm3 exception frame and three Qp frames. Each call builds a new object.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        ///     Constructs a new Frame
        /// </summary>
        /// <param name="rawBytes">Bytes of the the Frame</param>
        public AfsReadExceptionLogV1DefaultRecordFrame ( ArraySegment<byte> rawBytes )
        {
            (ExceptionGroups exceptionGroup, ushort exceptionCode, bool bootCountValid, byte bootCount, byte exceptionCount, uint upTime, uint onTime, (ushort minVoltage, ushort voltage, DateTimeOffset? dateTime)) = FromBytes( rawBytes );

            // The fields come from FromBytes before anything is stored. The bounds checks below
            // run on the stored properties, so a value out of range throws from the constructor
            // and no frame is produced.
            _rawBytes = rawBytes;
            ExceptionGroup = exceptionGroup;
            ExceptionCode = exceptionCode;
            BootCountValid = bootCountValid;
            BootCount = bootCount;
            ExceptionCount = exceptionCount;
            UpTime = upTime;
            OnTime = onTime;
            MinVoltage = minVoltage;
            Voltage = voltage;
            DateTime = dateTime;

            // The limits match the field widths in the layout. 65535 and 255 cover the whole
            // ushort and byte ranges, and 16777215 is the largest 24-bit value held by UpTime and
            // OnTime.
            ExceptionCode.ThrowIfOutOfBounds( "ExceptionCode", (ushort)0, (ushort)65535 );
            BootCount.ThrowIfOutOfBounds( "BootCount", (byte)0, (byte)255 );
            ExceptionCount.ThrowIfOutOfBounds( "ExceptionCount", (byte)0, (byte)255 );
            UpTime.ThrowIfOutOfBounds( "UpTime", 0U, 16777215U );
            OnTime.ThrowIfOutOfBounds( "OnTime", 0U, 16777215U );
            // The two voltages share the three bytes at offset 25, with minVoltage in the top 12
            // bits and voltage in the low 12 bits, so 4095 is the largest value either can take.
            MinVoltage.ThrowIfOutOfBounds( "MinVoltage", (ushort)0, (ushort)4095 );
            Voltage.ThrowIfOutOfBounds( "Voltage", (ushort)0, (ushort)4095 );
        }

        /// <summary>
        ///     Gets the exception group that this log entry was generated from
        /// </summary>
        public ExceptionGroups ExceptionGroup { get; }

        /// <inheritdoc />
        public ushort ExceptionCode { get; }

        /// <inheritdoc />
        public bool BootCountValid { get; }

        /// <inheritdoc />
        public byte BootCount { get; }

        /// <inheritdoc />
        public byte ExceptionCount { get; }

        /// <inheritdoc />
        public uint UpTime { get; }

        /// <inheritdoc />
        public uint OnTime { get; }

        /// <inheritdoc />
        public ushort MinVoltage { get; }

        /// <inheritdoc />
        public ushort Voltage { get; }

        /// <inheritdoc />
        public DateTimeOffset? DateTime { get; }

        /// <summary>
        ///     Translate the members of the Frame into an array of bytes
        /// </summary>
        public static IReadOnlyList<byte> ToBytes ( ExceptionGroups exceptionGroup, ushort exceptionCode, bool bootCountValid, byte bootCount, byte exceptionCount, uint upTime, uint onTime, ushort minVoltage, ushort voltage, DateTimeOffset? dateTime )
        {
            // Offsets written here are group 0–1, code 2–3, zeros 4–12, flag byte 13, boot count
            // 14, exception count 15, zero 16, up time 17–19, zero 20, on time 21–23, zero 24,
            // packed voltages 25–27, zeros 28–35, and seconds since the epoch 36–39. Each
            // multi-byte field goes through ToBigEndianBytes with the byte count shown.
            var bytes = new List<byte>();

            bytes.AddRange( ( (int)exceptionGroup ).ToBigEndianBytes( 2 ) );
            bytes.AddRange( exceptionCode.ToBigEndianBytes( 2 ) );
            // The nine zero bytes keep the flag byte at offset 13, where FromBytes looks for it.
            bytes.AddRange( new byte[9] );

            byte bootCountByte = 0;
            // Only bit 0 of the flag byte carries BootCountValid; the other seven bits are written
            // as zero.
            if( bootCountValid ) bootCountByte |= 0x01;

            bytes.Add( bootCountByte );
            bytes.AddRange( bootCount.ToBigEndianBytes( 1 ) );
            bytes.AddRange( exceptionCount.ToBigEndianBytes( 1 ) );
            // This single zero byte puts upTime at offset 17. The same kind of spacer puts onTime
            // at 21 and the voltages at 25.
            bytes.AddRange( new byte[] { 0 } );
            bytes.AddRange( upTime.ToBigEndianBytes( 3 ) );
            bytes.AddRange( new byte[] { 0 } );
            bytes.AddRange( onTime.ToBigEndianBytes( 3 ) );
            bytes.AddRange( new byte[] { 0 } );
            uint tmpUint = 0;
            // Example: minVoltage 0x123 and voltage 0x456 pack to 0x123456, which is written as
            // 0x12, 0x34, 0x56. FromBytes splits the value back with a 12-bit shift and the mask
            // 0x0FFF.
            tmpUint |= ( (uint)minVoltage << 12 );
            tmpUint |= (uint)voltage;
            bytes.AddRange( tmpUint.ToBigEndianBytes( 3 ) );
            bytes.AddRange( new byte[8] );
            // A null dateTime is written as the epoch itself, that is zero seconds. FromBytes
            // turns a decoded epoch back into null, so null survives a round trip.
            dateTime = dateTime ?? DateTimeElementDefinition.UtcEpoch;
            // The cast to uint drops any fraction of a second before the value is written as four
            // bytes, so sub-second precision is lost.
            bytes.AddRange( ( (uint)dateTime.Value.Subtract( DateTimeElementDefinition.UtcEpoch ).TotalSeconds ).ToBigEndianBytes( 4 ) );

            // Ensures at least 40 bytes, the length FromBytes needs before it decodes the
            // timestamp.
            if( bytes.Count < 40 )
            {
                bytes.AddRange( new byte[40 - bytes.Count] );
            }

            return bytes;
        }

        /// <summary>
        ///     Convert an array of bytes into a new Frame
        /// </summary>
        /// <param name="bytes">Bytes to parse</param>
        public static (ExceptionGroups exceptionGroup, ushort exceptionCode, bool bootCountValid, byte bootCount, byte exceptionCount, uint upTime, uint onTime, (ushort minVoltage, ushort voltage, DateTimeOffset? dateTime)) FromBytes ( ArraySegment<byte> bytes )
        {
            // Each field is decoded only when the segment is long enough to hold it, and is zero
            // otherwise, so a short segment yields a partial record rather than an exception. For
            // example, a 16-byte segment gives group, code, flag and counts, with times and
            // voltages zero and DateTime null.
            int exceptionGroupInt = bytes.Count >= 2 ? bytes.GetUInt16( 0 ) : 0;
            ushort exceptionCode = bytes.Count >= 4 ? bytes.GetUInt16( 2 ) : (ushort)0;
            // Byte 13 is read straight from the backing array, so bytes.Offset must be added to
            // turn the segment index into an array index.
            bool bootCountValid = bytes.Count >= 14 && ( bytes.Array[bytes.Offset + 13] & 0x01 ) != 0;
            byte bootCount = bytes.Count >= 15 ? bytes.Array[bytes.Offset + 14] : (byte)0;
            byte exceptionCount = bytes.Count >= 16 ? bytes.Array[bytes.Offset + 15] : (byte)0;
            // Offsets 17, 21 and 25 skip the spacer bytes at 16, 20 and 24 that ToBytes writes as
            // zero.
            uint upTime = bytes.Count >= 20 ? bytes.GetUInt24( 17 ) : 0;
            uint onTime = bytes.Count >= 24 ? bytes.GetUInt24( 21 ) : 0;
            uint tmpUint = bytes.Count >= 28 ? bytes.GetUInt24( 25 ) : 0;
            ushort minVoltage = (ushort)( tmpUint >> 12 );
            ushort voltage = (ushort)( tmpUint & 0x0FFF );
            // The timestamp needs the full 40 bytes, so anything shorter gives null. Otherwise the
            // four bytes at offset 36 are added to the epoch as seconds.
            DateTimeOffset? dateTime = bytes.Count >= 40 ? (DateTimeOffset?)( (DateTimeOffset)DateTimeElementDefinition.UtcEpoch ).AddSeconds( bytes.GetUInt32( 36 ) ) : null;

            // Zero seconds is how ToBytes encodes a null dateTime, so that value is mapped back to
            // null here.
            if( dateTime == DateTimeElementDefinition.UtcEpoch ) dateTime = null;

            // The int is cast to ExceptionGroups without checking that it names a defined member,
            // so an unknown group passes through as its numeric value.
            return ( (ExceptionGroups)exceptionGroupInt, exceptionCode, bootCountValid, bootCount, exceptionCount, upTime, onTime, ( minVoltage, voltage, dateTime ) );
        }

        /// <summary>
        ///     Convert an array of bytes into an array of new Frames
        /// </summary>
        /// <param name="bytes">Bytes to parse</param>
        /// <param name="numBytesPerFrame">Number of bytes to use for each frame</param>
        public static IAfsReadExceptionLogV1DefaultRecordFrame[] ArrayFromBytes ( ArraySegment<byte> bytes, ushort numBytesPerFrame )
        {
            // Integer division drops a trailing partial record. For example, 100 bytes at 30 per
            // frame give an array of 3, with frames starting at 0, 30 and 60, and the loop stops
            // at 90 where only 10 bytes remain. A numBytesPerFrame of zero throws
            // DivideByZeroException here.
            var arr = new AfsReadExceptionLogV1DefaultRecordFrame[bytes.Count / numBytesPerFrame];
            int carrIdx = 0;
            for( int bytesIdx = 0; bytesIdx < bytes.Count; bytesIdx += numBytesPerFrame )
            {
                // Stops the loop before a frame would be built from fewer than numBytesPerFrame
                // bytes.
                if( bytes.Count - bytesIdx < numBytesPerFrame ) break;
                ArraySegment<byte> subArray;
                // Records shorter than 40 bytes are copied into a zero-filled 40-byte buffer, so
                // FromBytes reads every field as present, with the missing ones zero. The zero
                // timestamp then decodes as null.
                if( numBytesPerFrame < 40 )
                {
                    var byteArray = new byte[40];
                    Array.Copy( bytes.Array, bytes.Offset + bytesIdx, byteArray, 0, numBytesPerFrame );
                    subArray = new ArraySegment<byte>( byteArray );
                }
                else
                {
                    // Records of 40 bytes or more are not copied. The frame's segment views the
                    // caller's array, including any bytes past offset 40, which FromBytes ignores
                    // but GetBytes returns.
                    subArray = new ArraySegment<byte>( bytes.Array, bytes.Offset + bytesIdx, numBytesPerFrame );
                }

                // carrIdx grows by one per frame and never passes the array length, because the
                // break above ends the loop before any partial record.
                arr[carrIdx++] = new AfsReadExceptionLogV1DefaultRecordFrame( subArray );
            }

            return arr;
        }

        /// <inheritdoc />
        public override bool Equals ( object obj )
        {
            // This pointers are the same, it MUST be the same object
            if( ReferenceEquals( this, obj ) ) return true;

            // Test to see if the object is the right type
            if( !( obj is AfsReadExceptionLogV1DefaultRecordFrame frame ) ) return false;


            // Compare the fields member by member
            if( ExceptionCode != frame.ExceptionCode ) return false;
            // Equality uses the decoded values, not the raw bytes, so frames whose spacer or
            // trailing bytes differ still compare equal. ExceptionGroup is not among the members
            // compared.
            if( BootCountValid != frame.BootCountValid ) return false;
            if( BootCount != frame.BootCount ) return false;
            if( ExceptionCount != frame.ExceptionCount ) return false;
            if( UpTime != frame.UpTime ) return false;
            if( OnTime != frame.OnTime ) return false;
            if( MinVoltage != frame.MinVoltage ) return false;
            if( Voltage != frame.Voltage ) return false;
            // DateTime is a nullable DateTimeOffset, so two null timestamps are equal and a null
            // never equals a set value. Set values are compared as instants, not by their offset.
            if( DateTime != frame.DateTime ) return false;

            return true;
        }

        /// <inheritdoc />
        public override int GetHashCode ()
        {
            // unchecked lets the multiplication by 397 wrap on overflow instead of throwing in a
            // checked build.
            unchecked
            {
                int result = 0;

                // Each member's hash is multiplied by the same 397 and XORed in. The hash covers
                // the same members that Equals compares, so equal frames get equal hash codes.
                result ^= ExceptionCode.GetHashCode() * 397;
                result ^= BootCountValid.GetHashCode() * 397;
                result ^= BootCount.GetHashCode() * 397;
                result ^= ExceptionCount.GetHashCode() * 397;
                result ^= UpTime.GetHashCode() * 397;
                result ^= OnTime.GetHashCode() * 397;
                result ^= MinVoltage.GetHashCode() * 397;
                result ^= Voltage.GetHashCode() * 397;
                // A null DateTime contributes the Nullable hash of zero.
                result ^= DateTime.GetHashCode() * 397;

                return result;
            }
        }

        /// <inheritdoc />
        public override string ToString ()
        {
            var builder = new StringBuilder( "AfsReadExceptionLogV1DefaultRecordFrame(" );

            builder.Append( $"ExceptionGroup: {ExceptionGroup}" );
            builder.Append( $", ExceptionCode: {ExceptionCode}" );
            builder.Append( $", BootCountValid: {BootCountValid}" );
            builder.Append( $", BootCount: {BootCount}" );
            builder.Append( $", ExceptionCount: {ExceptionCount}" );
            builder.Append( $", UpTime: {UpTime}" );
            builder.Append( $", OnTime: {OnTime}" );
            builder.Append( $", MinVoltage: {MinVoltage}" );
            builder.Append( $", Voltage: {Voltage}" );
            // The timestamp is left out of the text when it is null, which includes a stored value
            // of zero seconds.
            if( DateTime != null ) builder.Append( $", DateTime: {DateTime}" );

            builder.Append( ")" );

            return builder.ToString();
        }

        /// <summary>
        ///     Return the raw bytes used to construct the Frame
        /// </summary>
        public IReadOnlyList<byte> GetBytes ()
        {
            // Returns the ArraySegment given to the constructor, seen as IReadOnlyList<byte>. For
            // an ArrayFromBytes record shorter than 40 bytes, that is the padded 40-byte copy.
            return _rawBytes;
        }

        #region Branching methods

        /// <inheritdoc />
        public IAfsReadExceptionLogV1DefaultRecordFrame AsDefaultRecordFrame() => this as IAfsReadExceptionLogV1DefaultRecordFrame;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame AsBootloaderDoubleExceptionRecordFrame() => ExceptionGroup == ExceptionGroups.General && ExceptionCode == 2 ? new AfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame( _rawBytes ) : null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1CfxDoubleExceptionRecordFrame AsCfxDoubleExceptionRecordFrame() => ExceptionGroup == ExceptionGroups.EzairoCfx && ExceptionCode == 2 ? new AfsReadExceptionLogV1CfxDoubleExceptionRecordFrame( _rawBytes ) : null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1CfxExceptionRecordFrame AsCfxExceptionRecordFrame() => ExceptionGroup == ExceptionGroups.EzairoCfx ? new AfsReadExceptionLogV1CfxExceptionRecordFrame( _rawBytes ) : null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1CfxInterimWatchdogRecordFrame AsCfxInterimWatchdogRecordFrame() => ExceptionGroup == ExceptionGroups.EzairoCfx && ExceptionCode == 16 ? new AfsReadExceptionLogV1CfxInterimWatchdogRecordFrame( _rawBytes ) : null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1Cm3ExceptionRecordFrame AsCm3ExceptionRecordFrame() => ExceptionGroup == ExceptionGroups.EzairoCm3 ? new AfsReadExceptionLogV1Cm3ExceptionRecordFrame( _rawBytes ) : null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1Cm3HardwareWatchdogRecordFrame AsCm3HardwareWatchdogRecordFrame() => ExceptionGroup == ExceptionGroups.EzairoCm3 && ExceptionCode == 1 ? new AfsReadExceptionLogV1Cm3HardwareWatchdogRecordFrame( _rawBytes ) : null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1Cm3NvmWriteErrorFrame AsCm3NvmWriteErrorFrame() => ExceptionGroup == ExceptionGroups.EzairoCm3 && ExceptionCode == 19 ? new AfsReadExceptionLogV1Cm3NvmWriteErrorFrame( _rawBytes ) : null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1GeneralRecordFrame AsGeneralRecordFrame() => ExceptionGroup == ExceptionGroups.General ? new AfsReadExceptionLogV1GeneralRecordFrame( _rawBytes ) : null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1QpAssertionRecordFrame AsQpAssertionRecordFrame() => ExceptionGroup == ExceptionGroups.EzairoCm3 && ExceptionCode == 4 ? new AfsReadExceptionLogV1QpAssertionRecordFrame( _rawBytes ) : null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1QpErrorRecordFrame AsQpErrorRecordFrame() => ExceptionGroup == ExceptionGroups.EzairoCm3 && ExceptionCode == 4 ? new AfsReadExceptionLogV1QpErrorRecordFrame( _rawBytes ) : null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1QpExceptionRecordFrame AsQpExceptionRecordFrame() => ExceptionGroup == ExceptionGroups.EzairoCm3 && ExceptionCode == 4 ? new AfsReadExceptionLogV1QpExceptionRecordFrame( _rawBytes ) : null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1DefaultRecordBaseFrame AsDefaultRecordBaseFrame() => this as IAfsReadExceptionLogV1DefaultRecordBaseFrame;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordBaseFrame AsBootloaderDoubleExceptionRecordBaseFrame() => null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1CfxDoubleExceptionRecordBaseFrame AsCfxDoubleExceptionRecordBaseFrame() => null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1CfxExceptionRecordBaseFrame AsCfxExceptionRecordBaseFrame() => null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1CfxInterimWatchdogRecordBaseFrame AsCfxInterimWatchdogRecordBaseFrame() => null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1Cm3ExceptionRecordBaseFrame AsCm3ExceptionRecordBaseFrame() => null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1Cm3HardwareWatchdogRecordBaseFrame AsCm3HardwareWatchdogRecordBaseFrame() => null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1Cm3NvmWriteErrorBaseFrame AsCm3NvmWriteErrorBaseFrame() => null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1GeneralRecordBaseFrame AsGeneralRecordBaseFrame() => null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1QpAssertionRecordBaseFrame AsQpAssertionRecordBaseFrame() => null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1QpErrorRecordBaseFrame AsQpErrorRecordBaseFrame() => null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1QpExceptionRecordBaseFrame AsQpExceptionRecordBaseFrame() => null;
        #endregion
    }

    /// <inheritdoc />
    /// <summary>
    ///     Frame representing a general exception log record type.
    ///     <para />
    ///     Bit fields and formats are defined in MAS2008-350.
    /// </summary>
    internal class AfsReadExceptionLogV1GeneralRecordFrame : IAfsReadExceptionLogV1GeneralRecordFrame
    {
        /// <summary>
        /// The segment given to the constructor, returned unchanged by GetBytes.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        ///     Constructs a new Frame
        /// </summary>
        /// <param name="rawBytes">Bytes of the the Frame</param>
        public AfsReadExceptionLogV1GeneralRecordFrame ( ArraySegment<byte> rawBytes )
        {
            (GeneralExceptionCodes exceptionCode, bool bootCountValid, byte bootCount, byte exceptionCount) = FromBytes( rawBytes );

            // FromBytes runs first and throws PiccoloProtocolCommandException when the group is
            // not General, so every frame of this type comes from a General record.
            _rawBytes = rawBytes;
            ExceptionCode = exceptionCode;
            BootCountValid = bootCountValid;
            BootCount = bootCount;
            ExceptionCount = exceptionCount;

            BootCount.ThrowIfOutOfBounds( "BootCount", (byte)0, (byte)255 );
            ExceptionCount.ThrowIfOutOfBounds( "ExceptionCount", (byte)0, (byte)255 );
        }

        /// <summary>
        ///     Gets the exception group that this log entry was generated from
        /// </summary>
        public static ExceptionGroups ExceptionGroup => ExceptionGroups.General;

        /// <inheritdoc />
        public GeneralExceptionCodes ExceptionCode { get; }

        /// <inheritdoc />
        public bool BootCountValid { get; }

        /// <inheritdoc />
        public byte BootCount { get; }

        /// <inheritdoc />
        public byte ExceptionCount { get; }

        /// <summary>
        ///     Translate the members of the Frame into an array of bytes
        /// </summary>
        public static IReadOnlyList<byte> ToBytes ( GeneralExceptionCodes exceptionCode, bool bootCountValid, byte bootCount, byte exceptionCount )
        {
            var bytes = new List<byte>();

            // The group is written from the static ExceptionGroup, which is always General, so no
            // other group can be encoded through this type.
            bytes.AddRange( ( (int)ExceptionGroup ).ToBigEndianBytes( 2 ) );
            bytes.AddRange( ( (int)exceptionCode ).ToBigEndianBytes( 2 ) );
            // The offsets match the default record: group at 0, code at 2, nine zero bytes, the
            // flag byte at 13, boot count at 14 and exception count at 15.
            bytes.AddRange( new byte[9] );

            byte bootCountByte = 0;
            if( bootCountValid ) bootCountByte |= 0x01;

            bytes.Add( bootCountByte );
            bytes.AddRange( bootCount.ToBigEndianBytes( 1 ) );
            bytes.AddRange( exceptionCount.ToBigEndianBytes( 1 ) );

            // Only 16 bytes are written above, so 24 zero bytes follow to make up the 40-byte
            // record. A default frame parsing this output gets zero times and voltages and a null
            // DateTime.
            if( bytes.Count < 40 )
            {
                bytes.AddRange( new byte[40 - bytes.Count] );
            }

            return bytes;
        }

        /// <summary>
        ///     Convert an array of bytes into a new Frame
        /// </summary>
        /// <param name="bytes">Bytes to parse</param>
        public static (GeneralExceptionCodes exceptionCode, bool bootCountValid, byte bootCount, byte exceptionCount) FromBytes ( ArraySegment<byte> bytes )
        {
            // The group is checked first, since the remaining fields are read as a General record
            // only when the group says so.
            int exceptionGroupInt = bytes.GetUInt16( 0 );

            // Any group other than General throws, so code that builds this type from another
            // frame's bytes must test the group first. The default frame's AsGeneralRecordFrame
            // does this.
            if( exceptionGroupInt != (int)ExceptionGroup )
            {
                throw new PiccoloProtocolCommandException( "Unexpected exceptionGroup value", null );
            }

            // The code is cast to GeneralExceptionCodes without checking that it is a defined
            // member. Bytes that are missing give 0, as in the default frame.
            int exceptionCodeInt = bytes.Count >= 4 ? bytes.GetUInt16( 2 ) : 0;
            bool bootCountValid = bytes.Count >= 14 && ( bytes.Array[bytes.Offset + 13] & 0x01 ) != 0;
            byte bootCount = bytes.Count >= 15 ? bytes.Array[bytes.Offset + 14] : (byte)0;
            byte exceptionCount = bytes.Count >= 16 ? bytes.Array[bytes.Offset + 15] : (byte)0;

            return ( (GeneralExceptionCodes)exceptionCodeInt, bootCountValid, bootCount, exceptionCount );
        }

        /// <summary>
        ///     Convert an array of bytes into an array of new Frames
        /// </summary>
        /// <param name="bytes">Bytes to parse</param>
        /// <param name="numBytesPerFrame">Number of bytes to use for each frame</param>
        public static IAfsReadExceptionLogV1GeneralRecordFrame[] ArrayFromBytes ( ArraySegment<byte> bytes, ushort numBytesPerFrame )
        {
            // The slicing matches the default frame's ArrayFromBytes: whole records only, short
            // records padded to 40 bytes, and longer ones viewing the caller's array. A record
            // whose group is not General makes the constructor throw, and no array is returned.
            var arr = new AfsReadExceptionLogV1GeneralRecordFrame[bytes.Count / numBytesPerFrame];
            int carrIdx = 0;
            for( int bytesIdx = 0; bytesIdx < bytes.Count; bytesIdx += numBytesPerFrame )
            {
                if( bytes.Count - bytesIdx < numBytesPerFrame ) break;
                ArraySegment<byte> subArray;
                if( numBytesPerFrame < 40 )
                {
                    var byteArray = new byte[40];
                    Array.Copy( bytes.Array, bytes.Offset + bytesIdx, byteArray, 0, numBytesPerFrame );
                    subArray = new ArraySegment<byte>( byteArray );
                }
                else
                {
                    subArray = new ArraySegment<byte>( bytes.Array, bytes.Offset + bytesIdx, numBytesPerFrame );
                }

                arr[carrIdx++] = new AfsReadExceptionLogV1GeneralRecordFrame( subArray );
            }

            return arr;
        }

        /// <inheritdoc />
        public override bool Equals ( object obj )
        {
            // This pointers are the same, it MUST be the same object
            if( ReferenceEquals( this, obj ) ) return true;

            // Test to see if the object is the right type
            if( !( obj is AfsReadExceptionLogV1GeneralRecordFrame frame ) ) return false;


            // Compare the fields member by member
            if( ExceptionCode != frame.ExceptionCode ) return false;
            // ExceptionGroup is static and always General, so comparing the code, flag and counts
            // covers every decoded member.
            if( BootCountValid != frame.BootCountValid ) return false;
            if( BootCount != frame.BootCount ) return false;
            if( ExceptionCount != frame.ExceptionCount ) return false;

            return true;
        }

        /// <inheritdoc />
        public override int GetHashCode ()
        {
            // Uses the same XOR-with-397 scheme as the default frame, over the members Equals
            // compares. unchecked allows the products to wrap.
            unchecked
            {
                int result = 0;

                result ^= ExceptionCode.GetHashCode() * 397;
                result ^= BootCountValid.GetHashCode() * 397;
                result ^= BootCount.GetHashCode() * 397;
                result ^= ExceptionCount.GetHashCode() * 397;

                return result;
            }
        }

        /// <inheritdoc />
        public override string ToString ()
        {
            var builder = new StringBuilder( "AfsReadExceptionLogV1GeneralRecordFrame(" );

            // ExceptionGroup is the static property, so this always prints General.
            builder.Append( $"ExceptionGroup: {ExceptionGroup}" );
            builder.Append( $", ExceptionCode: {ExceptionCode}" );
            builder.Append( $", BootCountValid: {BootCountValid}" );
            builder.Append( $", BootCount: {BootCount}" );
            builder.Append( $", ExceptionCount: {ExceptionCount}" );

            builder.Append( ")" );

            return builder.ToString();
        }

        /// <summary>
        ///     Return the raw bytes used to construct the Frame
        /// </summary>
        public IReadOnlyList<byte> GetBytes ()
        {
            // Returns the constructor's segment. For an ArrayFromBytes record shorter than 40
            // bytes, that is the padded 40-byte copy.
            return _rawBytes;
        }

        #region Branching methods

        /// <inheritdoc />
        public IAfsReadExceptionLogV1GeneralRecordFrame AsGeneralRecordFrame() => this as IAfsReadExceptionLogV1GeneralRecordFrame;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame AsBootloaderDoubleExceptionRecordFrame() => null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1CfxDoubleExceptionRecordFrame AsCfxDoubleExceptionRecordFrame() => null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1CfxExceptionRecordFrame AsCfxExceptionRecordFrame() => null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1CfxInterimWatchdogRecordFrame AsCfxInterimWatchdogRecordFrame() => null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1Cm3ExceptionRecordFrame AsCm3ExceptionRecordFrame() => null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1Cm3HardwareWatchdogRecordFrame AsCm3HardwareWatchdogRecordFrame() => null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1Cm3NvmWriteErrorFrame AsCm3NvmWriteErrorFrame() => null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1DefaultRecordFrame AsDefaultRecordFrame() => null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1QpAssertionRecordFrame AsQpAssertionRecordFrame() => null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1QpErrorRecordFrame AsQpErrorRecordFrame() => null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1QpExceptionRecordFrame AsQpExceptionRecordFrame() => null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1GeneralRecordBaseFrame AsGeneralRecordBaseFrame() => this as IAfsReadExceptionLogV1GeneralRecordBaseFrame;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordBaseFrame AsBootloaderDoubleExceptionRecordBaseFrame() => null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1CfxDoubleExceptionRecordBaseFrame AsCfxDoubleExceptionRecordBaseFrame() => null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1CfxExceptionRecordBaseFrame AsCfxExceptionRecordBaseFrame() => null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1CfxInterimWatchdogRecordBaseFrame AsCfxInterimWatchdogRecordBaseFrame() => null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1Cm3ExceptionRecordBaseFrame AsCm3ExceptionRecordBaseFrame() => null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1Cm3HardwareWatchdogRecordBaseFrame AsCm3HardwareWatchdogRecordBaseFrame() => null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1Cm3NvmWriteErrorBaseFrame AsCm3NvmWriteErrorBaseFrame() => null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1DefaultRecordBaseFrame AsDefaultRecordBaseFrame() => null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1QpAssertionRecordBaseFrame AsQpAssertionRecordBaseFrame() => null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1QpErrorRecordBaseFrame AsQpErrorRecordBaseFrame() => null;

        /// <inheritdoc />
        public IAfsReadExceptionLogV1QpExceptionRecordBaseFrame AsQpExceptionRecordBaseFrame() => null;
        #endregion
    }
}
