/*
 * Parses and builds stream notifications: a stream id byte, a flags byte, a two-byte payload
 * length, then the payload. The constructor runs FromBytes, exposes the parsed fields and keeps
 * the raw bytes of this one notification for GetBytes. ToBytes writes the same layout from values.
 * The To... conversion methods check StreamId and re-parse the stored raw bytes as a
 * stream-specific notification type. The CanDeserialize overloads give a length-only check before
 * parsing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    
    internal class IssBaseStreamV1Notification: IIssBaseStreamV1Notification
    {
        private readonly IReadOnlyList<byte> _rawBytes;
        
        public IssBaseStreamV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var tuple = FromBytes(rawBytes, out remainingBytes);
            
            // When trailing bytes follow, only the consumed prefix is copied: 10 input bytes with
            // payload length 4 consume 8, so _rawBytes becomes an 8-byte array, while a list with
            // no trailing bytes is stored as given.
            this._rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>( rawBytes.Take(rawBytes.Count - remainingBytes.Count).ToArray(), 0, rawBytes.Count - remainingBytes.Count) : rawBytes;
            this.StreamId = tuple.streamId;
            this.Stopped = tuple.stopped;
            this.DataLoss = tuple.dataLoss;
            this.Length = tuple.length;
            this.Payload = tuple.payload;
        }
        
        public IssStreamIds StreamId { get; }
        public bool Stopped { get; }
        public bool DataLoss { get; }
        public ushort Length { get; }
        public IReadOnlyList<byte> Payload { get; }

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
        
        
        public static IReadOnlyList<byte> ToBytes(IssStreamIds streamId, bool stopped, bool dataLoss, IReadOnlyList<byte> payload)
        {
            var bytes = new List<byte>();
            
            bytes.AddRange(((int) streamId).ToBigEndianBytes(1));
            
            // Flags byte: bit 0 marks the stream stopped and bit 1 marks data loss; both set gives
            // 0x03.
            byte dataMask = 0x0;
            if(stopped)
                dataMask |= (byte)(0x01 <<0);
            if(dataLoss)
                dataMask |= (byte)(0x02 <<0);
            bytes.Add((byte)(dataMask));
            
            // The length field is derived from the payload, so callers never pass it and it always
            // matches the payload written after it.
            ushort length = (ushort) payload.Count;
            bytes.AddRange(length.ToBigEndianBytes(2));
            bytes.AddRange(payload);
            return bytes;
        }
        
        public static (IssStreamIds streamId, bool stopped, bool dataLoss, ushort length, IReadOnlyList<byte> payload) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            var streamId = (IssStreamIds)(bytes[0]);
            // The two flags share byte 1 and are read back by the same masks ToBytes sets.
            var stopped = (bytes[1] & 0x01) != 0;
            var dataLoss = (bytes[1] & 0x02) != 0;
            var length = bytes.GetUInt16(2, true);
            // Takes up to length bytes after the 4-byte header, and fewer if the list ends sooner.
            var payload = bytes.Count < 4 ? Array.Empty<byte>() : bytes.Skip(4).Take((int) length).ToArray();
            // Anything past the header and the declared payload is returned as a new slice for the
            // next notification.
            remainingBytes = bytes.Count > length + 4 ? bytes.SliceArray( length + 4, bytes.Count - (length + 4)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (streamId, stopped, dataLoss, length, payload);
        }
        
        /// <summary>
        /// This overload only requires 2 argument bytes.
        /// </summary>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if(notification.ArgumentBytes.Count < 2)
                return false;
            return true;
        }
        
        /// <summary>
        /// This overload requires all 4 header bytes that FromBytes reads.
        /// </summary>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            if(bytes.Count < 4)
                return false;
            return true;
        }

        public override string ToString()
        {
            var sb = new StringBuilder("IssBaseStreamV1Notification(");
            sb.Append($"StreamId: {StreamId}");
            sb.Append($", Stopped: {Stopped}");
            sb.Append($", DataLoss: {DataLoss}");
            sb.Append($", Length: {Length}");
            sb.Append($", Payload: [{Payload.Count}] {Payload.ToHexString(" ")}");
            sb.Append(")");
            return sb.ToString();
        }

        public IAudSoundLevelMeterStreamV1Notification? ToAudSoundLevelMeterStreamV1Notification()
        {
            // Returns null when the stream id does not match; otherwise the stored bytes are
            // parsed again by the target type.
            if(StreamId != IssStreamIds.AudSoundLevelMeter) return default;
            return new AudSoundLevelMeterStreamV1Notification(_rawBytes, out var _);
        }

        public IImuAccelerometerAndGyroscope26HzStreamV1Notification? ToImuAccelerometerAndGyroscope26HzStreamV1Notification()
        {
            if(StreamId != IssStreamIds.ImuAccelerometerAndGyroscope26Hz) return default;
            return new ImuAccelerometerAndGyroscope26HzStreamV1Notification(_rawBytes, out var _);
        }
    }
}
