#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Serializer and de-serializer for notification <em>ImuAccelerometerAndGyroscope26HzStreamV1Notification</em>.
    /// </summary>
    /// <remarks>
    /// Indicates 26Hz accelerometer (on 3 axes) and gyroscope (on 3 axes) data.
    /// This is streamed data, so it can be sent as multiple notification messages.
    /// To determine the start and end of the streamed data (since there may be missing notification
    /// messages in between - e.g. if the AID was busy executing another command while streaming),
    /// the MSB of the notification message indicates the last message in the stream if set.
    /// </remarks>
    internal class ImuAccelerometerAndGyroscope26HzStreamV1Notification : IImuAccelerometerAndGyroscope26HzStreamV1Notification
    {
        private readonly IReadOnlyList<byte> _rawBytes;

        /// <summary>
        /// Logical constructor for this notification wrapping a piccolo event notification.
        /// </summary>
        /// <param name="rawBytes">The notification bytes.</param>
        /// <param name="remainingBytes">
        /// Any remaining bytes in <paramref name="rawBytes"/> not used when de-serializing.
        /// </param>
        public ImuAccelerometerAndGyroscope26HzStreamV1Notification(
            IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (bool stopped, bool dataLoss, ushort length, IReadOnlyList<IImuAccelerometerAndGyroscope26HzStreamV1NotificationFrame> frame) = FromBytes(rawBytes, out remainingBytes);
            // Trailing bytes that belong to later notifications are dropped from the stored copy,
            // so GetBytes returns only this notification.
            _rawBytes = remainingBytes.Count <= 0 ? rawBytes : new ArraySegment<byte>(rawBytes.Take(rawBytes.Count - remainingBytes.Count).ToArray(), 0, rawBytes.Count - remainingBytes.Count);
            Stopped = stopped;
            DataLoss = dataLoss;
            Length = length;
            Frame = frame;
        }

        /// <summary>
        /// If returns false, then the IMU streaming continuing (in the future), else IMU streaming has stopped.
        /// </summary>
        public bool Stopped { get; }

        /// <summary>
        /// Indicates if some of the IMU data was not sent over the air due to lack of bandwidth.
        /// </summary>
        public bool DataLoss { get; }

        /// <summary>
        /// Length in bytes of the Frame list.
        /// </summary>
        public ushort Length { get; }

        /// <summary>
        /// List of one or more accelerometer and gyroscope frames.
        /// </summary>
        public IReadOnlyList<IImuAccelerometerAndGyroscope26HzStreamV1NotificationFrame> Frame { get; }

        /// <summary>
        /// Returns the notification as an array of bytes.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// Serializes the notification for <em>ImuAccelerometerAndGyroscope26HzStreamV1Notification</em>
        /// </summary>
        /// <param name="stopped">If returns false, then the IMU streaming continuing (in the future), else IMU streaming has stopped.</param>
        /// <param name="dataLoss">Indicates if some of the IMU data was not sent over the air due to lack of bandwidth.</param>
        /// <param name="frame">List of one or more accelerometer and gyroscope frames.</param>
        public static IReadOnlyList<byte> ToBytes(
            bool stopped,
            bool dataLoss,
            IReadOnlyList<IImuAccelerometerAndGyroscope26HzStreamV1NotificationFrame> frame)
        {
            List<byte> bytes = new();
            // The stream id is written as one byte, so it has to fit in 8 bits for the decoder's
            // comparison to match.
            bytes.AddRange(((int)StreamId).ToBigEndianBytes(1));
            byte flags = 0;
            if (stopped)
            {
                // Bit 0 marks the last message of the stream, and bit 1 marks data dropped for
                // lack of bandwidth; the decoder reads the same positions.
                flags |= (1 << 0);
            }
            if (dataLoss)
            {
                flags |= (1 << 1);
            }
            bytes.Add(flags);
            // The length counts bytes, not frames: each frame is 12 bytes, so more than 5461
            // frames overflow the 16-bit field.
            ushort length = (ushort)(frame.Count * 12);
            bytes.AddRange(length.ToBigEndianBytes(2));
            foreach (IImuAccelerometerAndGyroscope26HzStreamV1NotificationFrame item1 in frame)
            {
                bytes.AddRange(ImuAccelerometerAndGyroscope26HzStreamV1NotificationFrame.ToBytes(item1.AccelerometerX, item1.AccelerometerY, item1.AccelerometerZ, item1.GyroscopeX, item1.GyroscopeY, item1.GyroscopeZ));
            }
            return bytes;
        }

        /// <summary>
        /// De-serializes the notification for <em>ImuAccelerometerAndGyroscope26HzStreamV1Notification</em>.
        /// </summary>
        /// <param name="bytes">The notification bytes to de-serialize.</param>
        /// <param name="remainingBytes">
        /// Any remaining bytes in <paramref name="bytes"/> not used when de-serializing.
        /// </param>
        /// <returns>
        /// 0: If returns false, then the IMU streaming continuing (in the future), else IMU streaming has stopped.
        /// 1: Indicates if some of the IMU data was not sent over the air due to lack of bandwidth.
        /// 2: Length in bytes of the Frame list.
        /// 3: List of one or more accelerometer and gyroscope frames.
        /// </returns>
        public static (bool stopped, bool dataLoss, ushort length, IReadOnlyList<IImuAccelerometerAndGyroscope26HzStreamV1NotificationFrame> frame) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The caller must supply at least four bytes, the stream id, flags and two-byte
            // length; CanDeserialize on raw bytes checks this.
            if (bytes[0] != (byte)StreamId)
            {
                throw new PiccoloProtocolCommandException("Unexpected streamId value");
            }
            bool stopped = (bytes[1] & (1 << 0)) != 0;
            bool dataLoss = (bytes[1] & (1 << 1)) != 0;
            // The length is a big-endian 16-bit value in bytes 2 and 3, so two frames give 00 18
            // (24 bytes).
            ushort length = bytes.GetUInt16(2, true);
            // Frames are 12 bytes each and are read only from the declared length; a length that
            // is not a multiple of 12 depends on how ArrayFromBytes treats the leftover bytes.
            IImuAccelerometerAndGyroscope26HzStreamV1NotificationFrame[] frame = ImuAccelerometerAndGyroscope26HzStreamV1NotificationFrame.ArrayFromBytes(length <= 0 ? PiccoloProtocolExtensions.EmptyByteArray : bytes.SliceArray(4, length));
            // The next notification starts after the four header bytes plus the frame bytes; for
            // two frames that is offset 28.
            remainingBytes = bytes.Count > length + 4 ? bytes.SliceArray(length + 4, bytes.Count - (length + 4)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (stopped, dataLoss, length, frame);
        }

        /// <summary>
        /// Returns <c>true</c> if the notification can be de-serialized, other <c>false</c>.
        /// </summary>
        /// <param name="notification">The <see cref="IPiccoloEventNotification"/> to evaluate.</param>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.AFS)
            {
                return false;
            }
            // The event form needs at least the flags byte and one length byte; the stream id is
            // not compared here.
            if (notification.ArgumentBytes.Count < 2)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns <c>true</c> if the notification can be de-serialized, other <c>false</c>.
        /// </summary>
        /// <param name="bytes">The notification bytes to evaluate.</param>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // Four bytes are the minimum header; the frame bytes of the declared length must also
            // have arrived.
            if (bytes.Count < 4 || bytes.Count < 4 + bytes.GetUInt16(2, true))
            {
                return false;
            }
            if (bytes[0] != (byte)StreamId)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The notification as a human-readable string.
        /// </summary>
        public override string ToString()
        {
            return ToString(true);
        }

        /// <summary>
        /// The notification as a human-readable string.
        /// </summary>
        public string ToString(bool includeFrames)
        {
            StringBuilder builder = new($"ImuAccelerometerAndGyroscope26HzStreamV1Notification(");
            builder.Append($"StreamId: {StreamId}");
            builder.Append($", Stopped: {Stopped}");
            builder.Append($", DataLoss: {DataLoss}");
            builder.Append($", Length: {Length}");
            if (includeFrames)
            {
                // AppendLine puts each frame on its own line, so the full form is multi-line;
                // ToString(false) gives a single line.
                builder.AppendLine($", Frame: {Frame.Count}");
                for (int ii = 0; ii < Frame.Count; ii += 1)
                {
                    builder.Append($"[{ii}]: ");
                    builder.AppendLine(Frame[ii].ToString());
                }
            }
            builder.Append(")");
            return builder.ToString();
        }

        /// <summary>
        /// Stream id (byte 0 of the notification, typically the first byte in the event bytes in an AID to DORMEREX/FAM message).
        /// </summary>
        public static IssStreamIds StreamId { get; } = IssStreamIds.ImuAccelerometerAndGyroscope26Hz;
    }
}
