/*
 * Parses and builds the device-group notification with subcommand 5 whose exception-type field is
 * 1, carrying a service ID and a 16-bit error ID. After the three header bytes come a one-byte
 * service ID at index 3, the two-byte exception type at index 4 and the error ID at index 6, eight
 * bytes in all. The constructor checks and splits the input with FromBytes, then stores the
 * fields. QpExceptionType is static because this type represents only exception type 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class DevServiceExceptionQpErrorV1Notification : IDevServiceExceptionQpErrorV1Notification
    {
        private readonly IReadOnlyList<byte> _rawBytes;

        public DevServiceExceptionQpErrorV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var (subcmdId, serviceId, qpErrorId) = FromBytes(rawBytes, out remainingBytes);
            // Trailing bytes past this message are cut off, so GetBytes holds only this message.
            // Without trailing bytes the input list is kept.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;
            
            ServiceId = serviceId;
            QpErrorId = qpErrorId;
        }

        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.Device;
        
        public static byte SubcmdId { get; } = 5;

        public byte Length { get; }

        public ServiceIds ServiceId { get; }

        /// <summary>
        /// Subcommand 5 is shared with DevServiceExceptionV1Notification. This fixed type value is
        /// what the CanDeserialize overloads use to accept only the error-ID form.
        /// </summary>
        public static EzairoCm3QpExceptionTypes QpExceptionType { get; } = EzairoCm3QpExceptionTypes.ErrorId;

        public QpErrorIds QpErrorId { get; }

        public IReadOnlyList<byte> GetBytes() { return _rawBytes; }

        public static IReadOnlyList<byte> ToBytes(ServiceIds serviceId, QpErrorIds qpErrorId)
        {
            var bytes = new List<byte>();
            // The exception type is always written as 1, matching QpExceptionType, so callers
            // supply only the service and error IDs.
            const int qpExceptionType = 1;
            bytes.AddRange(0.ToBigEndianBytes(1)); // bytes[0] = Groupd ID //
            bytes.Add((byte)5); // bytes[1] = Subcmd ID //
            // A length of 5 covers the 1-byte service ID and the two 2-byte fields, making the
            // full message 8 bytes.
            const byte argumentsLength = (5); bytes.Add(argumentsLength);
            
            bytes.AddRange(((int)serviceId).ToBigEndianBytes(1)); // bytes[3] = serviceId //
            bytes.AddRange(qpExceptionType.ToBigEndianBytes(2)); // bytes[4] = qpExceptionType //
            bytes.AddRange(((int)qpErrorId).ToBigEndianBytes(2)); // bytes[6] = qpErrorId //
            return bytes;
        }

        public static (byte argumentsLength, ServiceIds serviceId, QpErrorIds qpErrorId) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes[0] != 0) { throw new PiccoloProtocolCommandException("Unexpected cmdId value"); }
            if (bytes[1] != SubcmdId) { throw new PiccoloProtocolCommandException("Unexpected subcmdId value"); }
            var argumentsLength = bytes[2];
            // Short buffers fall back to 0 for the service ID and error ID. The exception type at
            // index 4 is read without a count check and must equal 1, or
            // PiccoloProtocolCommandException is thrown.
            var serviceId = (ServiceIds)(bytes.Count >= 4 ? bytes[3] : 0);
            const ushort expectedQpExceptionType = 1; var qpExceptionType = bytes.GetUInt16(4, true);
            if (qpExceptionType != (int)expectedQpExceptionType) { throw new PiccoloProtocolCommandException("Unexpected qpExceptionType value"); }
            var qpErrorId = (QpErrorIds)(bytes.Count >= 8 ? bytes.GetUInt16(6, true) : 0);
        
            // The length byte, not the fixed 8, decides how much is consumed. A length of 5
            // consumes 8 bytes, and anything beyond that is returned as remaining.
            remainingBytes = bytes.Count > argumentsLength + 3 ? bytes.SliceArray(argumentsLength + 3, bytes.Count - (argumentsLength + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (argumentsLength, serviceId, qpErrorId);
        }
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.Device) { return false; }
            if (notification.EventId != SubcmdId) { return false; }
            if (notification.ArgumentBytes.Count < 6) { return false; }
            // Beyond group, event and size, the notification must carry exception type 1 to be
            // taken as this type rather than as the general service exception.
            var qpExceptionType = notification.ArgumentBytes.GetUInt16(2, true); if (qpExceptionType != (int)QpExceptionType) { return false; }
            if (notification.ArgumentBytes.Count < 6) { return false; }
            return true;
        }
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // A raw buffer needs all 8 bytes and exception type 1 at index 4 to qualify.
            if (bytes.Count < 8) { return false; }
            if (bytes[0] != 0) { return false; }
            if (bytes[1] != SubcmdId) { return false; }
            var expectedQpExceptionType = 1; var qpExceptionType = bytes.GetUInt16(4, true);
            if (qpExceptionType != expectedQpExceptionType) { return false; }
            return true;
        }
        public override string ToString()
        {
            var sb = new StringBuilder("DevServiceExceptionQpErrorV1Notification(");
            sb.Append($"SubcmdId: {SubcmdId}");
            sb.Append($", Length: {Length}");
            sb.Append($", ServiceId: {ServiceId}");
            sb.Append($", QpExceptionType: {QpExceptionType}");
            sb.Append($", QpErrorId: {QpErrorId}");
            sb.Append(")");
            return sb.ToString();
        }
    }
}
