/*
 * Decodes and encodes one envelope-dynamics upon-trigger modality record. Its byte layout and
 * parsing match the short-period modality class, apart from the identifier byte. FromBytes splits
 * a segment into the record's fields and returns the bytes that follow it. The constructor stores
 * those fields as read-only properties, keeps the record's own slice in _rawBytes for GetBytes and
 * ToString, and hands the rest back so several records can be read one after another from one
 * buffer. ToBytes produces the identifier, a big-endian length, two packed flag bytes, sequence
 * number, timestamp, valid-frame count and frame bytes.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Collections.Generic;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class MmsEnvelopeDynamicsUponTriggerModalityV1 : IMmsEnvelopeDynamicsUponTriggerModalityV1, IMmsBaseModalityV1
    {
        /// <summary>
        /// The part of the input array this record occupies; it is the whole input segment when
        /// nothing follows the record.
        /// </summary>
        ArraySegment<byte> _rawBytes;

        public MmsEnvelopeDynamicsUponTriggerModalityV1( ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes )
        {
            (var _length, var _lastAvailableRecord, var _recordToFollow, var _interrupted, var _requestId, var _firstFrameAfterPowerup, var _dataVolatile, 
                var _bootCount, var _sequenceNumber, var _timestamp, var _numberOfValidFrames, var _frameBytes ) = FromBytes( rawBytes, out remainingBytes );
            // Trims the input to the record's own bytes. With 30 input bytes and a length field of
            // 20, the record spans 23 bytes and 7 bytes remain.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>( rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset ) : rawBytes;

            Length = _length;
            LastAvailableRecord = _lastAvailableRecord;
            RecordToFollow = _recordToFollow;
            Interrupted = _interrupted;
            RequestId = _requestId;
            FirstFrameAfterPowerup = _firstFrameAfterPowerup;
            DataVolatile = _dataVolatile;
            BootCount = _bootCount;
            SequenceNumber = _sequenceNumber;
            Timestamp = _timestamp;
            NumberOfValidFrames = _numberOfValidFrames;
            FrameBytes = _frameBytes;

            // Both of these fields come from five-bit slices of a flag byte, hence the limit of
            // 31.
            RequestId.ThrowIfOutOfBounds( nameof( RequestId ), 0, 31 );
            BootCount.ThrowIfOutOfBounds( nameof( BootCount ), 0, 31 );
            SequenceNumber.ThrowIfOutOfBounds( nameof( SequenceNumber ), 0U, uint.MaxValue );
            Timestamp.ThrowIfOutOfBounds( nameof( Timestamp ), 0U, uint.MaxValue );
            NumberOfValidFrames.ThrowIfOutOfBounds( nameof( NumberOfValidFrames ), ( ushort )0, ushort.MaxValue );
        }

        public ushort Length { get; }
        public bool LastAvailableRecord { get; }
        public bool RecordToFollow { get; }
        public bool Interrupted { get; }
        public byte RequestId { get; }
        public bool FirstFrameAfterPowerup { get; }
        public bool DataVolatile { get; }
        public byte BootCount { get; }
        public uint SequenceNumber { get; }
        public uint Timestamp { get; }
        public ushort NumberOfValidFrames { get; }
        public IReadOnlyList<byte> FrameBytes { get; }

        public static IReadOnlyList<byte> ToBytes(bool lastAvailableRecord, bool recordToFollow, bool interrupted, byte requestId, bool firstFrameAfterPowerup, bool dataVolatile, byte bootCount, uint sequenceNumber, uint timestamp, ushort numberOfValidFrames, IReadOnlyList<byte> frameBytes )
        {
            var bytes = new List<byte>();
            // Written as a single byte; FromBytes throws unless the first byte equals this
            // identifier.
            bytes.AddRange( ( ( int )ModalityIdentifiers.EnvelopeDynamicsUponTrigger ).ToBigEndianBytes( 1 ) );
            // 12 fixed bytes after the length field plus the frame bytes. The identifier and the
            // two length bytes are excluded, which is why FromBytes adds 3 to find the record's
            // end.
            var len = ( ushort )( 12+frameBytes.Count );
            bytes.AddRange( len.ToBigEndianBytes( 2 ) );
            var argValue = ( byte )0;
            if( lastAvailableRecord ) argValue |= ( byte )0x1;
            if( recordToFollow ) argValue |= ( byte )0x2;
            if( interrupted ) argValue |= ( byte )0x4;
            // requestId is shifted above the three flag bits (0–2) into bits 3–7; values over 31
            // lose their high bits when cast to byte.
            argValue |= ( byte )( requestId<<3 );
            bytes.Add( argValue );
            argValue = 0;
            if( firstFrameAfterPowerup ) argValue |= ( byte )0x1;
            if( dataVolatile ) argValue |= ( byte )0x2;
            // The two flags use bits 0 and 1, bootCount uses bits 2–6, and bit 7 stays clear.
            argValue |= ( byte )( bootCount<<2 );
            bytes.Add( argValue );
            bytes.AddRange( sequenceNumber.ToBigEndianBytes( 4 ) );
            bytes.AddRange( timestamp.ToBigEndianBytes( 4 ) );
            bytes.AddRange( numberOfValidFrames.ToBigEndianBytes( 2 ) );
            bytes.AddRange( frameBytes );
            if( bytes.Count<3 )
            {
                bytes.AddRange( new byte[3-bytes.Count] );
            }
            return bytes;
        }

        public static (ushort Length, bool LastAvailableRecord, bool RecordToFollow, bool Interrupted, byte RequestId, bool FirstFrameAfterPowerup, bool DataVolatile, byte BootCount, uint SequenceNumber, uint Timestamp, ushort NumberOfValidFrames, IReadOnlyList<byte> FrameBytes) FromBytes( ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes )
        {
            // Three bytes, identifier plus length, is the minimum. Later fields default to false
            // or 0 when the segment is too short to hold them.
            if( bytes.Count<3 ) throw new ArgumentOutOfRangeException( nameof( bytes ), "Data contains less than the minimum number of bytes for MmsEnvelopeDynamicsUponTriggerModalityV1" );
            if( bytes.Array[ bytes.Offset ]!=( int )ModalityIdentifiers.EnvelopeDynamicsUponTrigger ) throw new PiccoloProtocolCommandException( "Unexpected cmdId value" );
            var length = bytes.GetUInt16( 1 );
            var lastAvailableRecord = bytes.Count>=4 && ( bytes.Array[ bytes.Offset+3 ]&0x1 )!=0;
            var recordToFollow = bytes.Count>=4 && ( bytes.Array[ bytes.Offset+3 ]&0x2 )!=0;
            var interrupted = bytes.Count>=4 && ( bytes.Array[ bytes.Offset+3 ]&0x4 )!=0;
            var requestId = bytes.Count<4 ? ( byte )0 : ( byte )( ( bytes.Array[ bytes.Offset+3 ]&0xF8 )>>3 );
            var firstFrameAfterPowerup = bytes.Count>=5 && ( bytes.Array[ bytes.Offset+4 ]&0x1 )!=0;
            var dataVolatile = bytes.Count>=5 && ( bytes.Array[ bytes.Offset+4 ]&0x2 )!=0;
            // Mask 0x7C keeps bits 2–6. For example, a byte of 0x0D (0000 1101) gives
            // FirstFrameAfterPowerup true, DataVolatile false and BootCount 3.
            var bootCount = bytes.Count<5 ? ( byte )0 : ( byte )( ( bytes.Array[ bytes.Offset+4 ]&0x7C )>>2 );
            var sequenceNumber = bytes.Count<9 ? 0U : bytes.GetUInt32( 5 );
            var timestamp = bytes.Count<13 ? 0U : bytes.GetUInt32( 9 );
            var numberOfValidFrames = bytes.Count<15 ? ( ushort )0 : bytes.GetUInt16( 13 );
            // Checked only when frames are declared, so a truncated header-only record is still
            // accepted with zeros.
            if( length>12 && bytes.Count<length+3 ) throw new ArgumentOutOfRangeException( nameof( bytes ), "Data contains fewer bytes than the length field of MmsEnvelopeDynamicsUponTriggerModalityV1 specifies" );
            // Frame bytes begin after the 15 header bytes and point into the caller's array
            // without copying; a length of 12 or less gives an empty list.
            var frameBytes = ( length-12 )<=0 ? PiccoloProtocolExtensions.EmptyByteArray : new ArraySegment<byte>( bytes.Array, bytes.Offset+15, ( length-12 ) );
            // Skips past this record's length+3 bytes; with nothing after the record, an empty
            // segment is returned.
            remainingBytes = bytes.Count>length+3 ? bytes.Skip( length+3 ) : PiccoloProtocolExtensions.EmptyByteArray;
            return ( length, lastAvailableRecord, recordToFollow, interrupted, requestId, firstFrameAfterPowerup, dataVolatile, bootCount, sequenceNumber, timestamp, numberOfValidFrames, frameBytes );
        }

        public override string ToString()
        {
            // The parameterless form always includes the frame bytes.
            return this.ToString( true );
        }

        public string ToString( bool includeFrames )
        {
            var sb = new StringBuilder( "MmsEnvelopeDynamicsUponTriggerModalityV1(" );
            sb.Append( $"Length: {Length}" );
            sb.Append( $", LastAvailableRecord: {LastAvailableRecord}" );
            sb.Append( $", RecordToFollow: {RecordToFollow}" );
            sb.Append( $", Interrupted: {Interrupted}" );
            sb.Append( $", RequestId: {RequestId}" );
            sb.Append( $", FirstFrameAfterPowerup: {FirstFrameAfterPowerup}" );
            sb.Append( $", DataVolatile: {DataVolatile}" );
            sb.Append( $", BootCount: {BootCount}" );
            sb.Append( $", SequenceNumber: {SequenceNumber}" );
            sb.Append( $", Timestamp: {Timestamp}" );
            sb.Append( $", NumberOfValidFrames: {NumberOfValidFrames}" );
            if( includeFrames )
            {
                // The frame count comes first, then each frame byte as 0x followed by two hex
                // digits.
                sb.Append( $", FrameBytes: {FrameBytes.Count}" );
                for( var i = 0; i<FrameBytes.Count; i++ )
                {
                    sb.Append( " 0x"+FrameBytes[ i ].ToString( "X2" ) );
                }
            }
            // Always ends with the record's raw bytes in hex, even when frames are left out.
            sb.Append( $", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString( " " )}" );
            sb.Append( ")" );
            return sb.ToString();
        }

        /// <summary>
        /// Gives back the record's slice of the received bytes, not a fresh encoding.
        /// </summary>
        public IReadOnlyList<byte> GetBytes() => _rawBytes;

        public static ModalityIdentifiers CmdId { get; } = ModalityIdentifiers.EnvelopeDynamicsUponTrigger;
    }
}
