/*
 * Parses and builds the RIC event reporting that a sensor mode request finished. The layout is a
 * first byte of 10, event id 3 and a length byte, then request id, command, sensor type, sensor
 * mode and status, one byte each. The constructor decodes a byte list through FromBytes, stores
 * the consumed prefix as its raw bytes, and returns the unread tail through remainingBytes. The
 * two CanDeserialize overloads let a caller test either a received event notification or a raw
 * byte list before constructing. ToBytes produces the eight-byte layout that the byte-list
 * overload and FromBytes accept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo;
#pragma warning disable 618

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class RicSensorModeRequestCompletedV1Notification : IRicSensorModeRequestCompletedV1Notification
    {
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.RIC;

        public static byte SubcmdId { get; } = 3;

        private readonly IReadOnlyList<byte> _rawBytes;

        public RicSensorModeRequestCompletedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var decoded = FromBytes(rawBytes, out remainingBytes);
            // An out parameter cannot be captured by the local function below, so its value is
            // copied to a local first.
            var remainingBytesCopy = remainingBytes;
            // When bytes remain, the first remainingBytes.Offset entries of rawBytes are copied
            // into a new array. This counts that offset from the start of rawBytes. With no tail,
            // rawBytes itself is kept.
            IReadOnlyList<byte> helper_rawBytes() { if (remainingBytesCopy.Count <= 0) return rawBytes; else { IReadOnlyList<byte> helpertmp1 = new ArraySegment<byte>(Enumerable.Take(rawBytes, remainingBytesCopy.Offset).ToArray(), 0, remainingBytesCopy.Offset); return helpertmp1; } }
            _rawBytes = helper_rawBytes();
            Length = decoded.Length;
            RequestId = decoded.RequestId;
            Command = decoded.Command;
            SensorType = decoded.SensorType;
            SensorMode = decoded.SensorMode;
            Status = decoded.Status;
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(RequestId, "RequestId", (byte)0, (byte)255);
        }

        public byte Length { get; }
        public byte RequestId { get; }
        public RicSensorCommands Command { get; }
        public RicSensorTypes SensorType { get; }
        public RicSensorModes SensorMode { get; }
        public RicSensorStatuses Status { get; }

        public IReadOnlyList<byte> GetBytes() => _rawBytes;

        /// <summary>
        /// Writes 10, event id 3, length 5 and the five one-byte fields, eight bytes in all. Each
        /// enum is cast to int and written as one byte.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(byte requestId, RicSensorCommands command, RicSensorTypes sensorType, RicSensorModes sensorMode, RicSensorStatuses status)
        {
            var bytes = new List<byte>();
            bytes.AddRange(IntExtensions.ToBigEndianBytes(10, 1));
            bytes.Add(3);
            var Length = (byte)5;
            bytes.Add(Length);
            bytes.AddRange(requestId.ToBigEndianBytes(1));
            bytes.AddRange(IntExtensions.ToBigEndianBytes((int)command, 1));
            bytes.AddRange(IntExtensions.ToBigEndianBytes((int)sensorType, 1));
            bytes.AddRange(IntExtensions.ToBigEndianBytes((int)sensorMode, 1));
            bytes.AddRange(IntExtensions.ToBigEndianBytes((int)status, 1));
            return bytes;
        }

        /// <summary>
        /// The first three bytes are read without bounds checks, so at least three are required.
        /// Later fields default to 0 when the list ends early. For example, a four-byte list yields
        /// its request id and zero for command, sensor type, mode and status.
        /// </summary>
        public static (byte Length, byte RequestId, RicSensorCommands Command, RicSensorTypes SensorType, RicSensorModes SensorMode, RicSensorStatuses Status) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes[0] != 10)
                throw new PiccoloProtocolCommandException($"Unexpected cmdId value");
            if (bytes[1] != SubcmdId)
                throw new PiccoloProtocolCommandException($"Unexpected subcmdId value");
            var Length = bytes[2];
            var requestId = bytes.Count < 4 ? (byte)0 : bytes[3];
            var helperFromBytesint1 = bytes.Count >= 5 ? bytes[4] : 0;
            RicSensorCommands command = (RicSensorCommands)helperFromBytesint1;
            var helperFromBytesint2 = bytes.Count >= 6 ? bytes[5] : 0;
            RicSensorTypes sensorType = (RicSensorTypes)helperFromBytesint2;
            var helperFromBytesint3 = bytes.Count >= 7 ? bytes[6] : 0;
            RicSensorModes sensorMode = (RicSensorModes)helperFromBytesint3;
            var helperFromBytesint4 = bytes.Count >= 8 ? bytes[7] : 0;
            RicSensorStatuses status = (RicSensorStatuses)helperFromBytesint4;
            // Length counts the bytes after the first three, so a length of 5 in a ten-byte list
            // returns the last two as remainingBytes.
            remainingBytes = bytes.Count > Length + 3 ? bytes.SliceArray(Length + 3, bytes.Count - (Length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (Length, requestId, command, sensorType, sensorMode, status);
        }

        /// <summary>
        /// Checks a notification that has already been split into group, event id and arguments. It
        /// requires the receiver group, event id 3 and at least six argument bytes.
        /// </summary>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.Receiver)
                return false;
            if (notification.EventId != SubcmdId)
                return false;
            if (notification.ArgumentBytes.Count < 6)
                return false;
            return true;
        }

        /// <summary>
        /// Requires the full eight-byte layout. A shorter list that FromBytes would accept with
        /// defaulted fields is rejected here.
        /// </summary>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            if (bytes.Count < 8)
                return false;
            if (bytes[0] != 10)
                return false;
            if (bytes[1] != SubcmdId)
                return false;
            return true;
        }

        public override string ToString()
        {
            // Lists the decoded fields only; the raw bytes are not included in this text.
            var description = new StringBuilder("RicSensorModeRequestCompletedV1Notification(");
            description.Append($"SubcmdId: {SubcmdId}");
            description.Append($", Length: {Length}");
            description.Append($", RequestId: {RequestId}");
            description.Append($", Command: {Command}");
            description.Append($", SensorType: {SensorType}");
            description.Append($", SensorMode: {SensorMode}");
            description.Append($", Status: {Status}");
            description.Append(")");
            return description.ToString();
        }
    }
}
