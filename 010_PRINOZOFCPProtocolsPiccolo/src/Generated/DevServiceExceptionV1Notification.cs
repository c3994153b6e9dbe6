/*
 * Parses and builds the general device-group service exception notification, subcommand 5. After
 * the three header bytes it carries a service ID, a 16-bit exception type and a 16-bit exception
 * code. Unlike the error-ID variant, any exception type is accepted and stored per instance.
 * FromBytes tolerates short buffers by setting missing fields to 0, while CanDeserialize(bytes)
 * demands the full eight bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class DevServiceExceptionV1Notification : IDevServiceExceptionV1Notification
    {
        private readonly IReadOnlyList<byte> _rawBytes;

        public DevServiceExceptionV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var (subcmdId, serviceId, qpExceptionType, qpExceptionCode) = FromBytes(rawBytes, out remainingBytes);
            // Only the bytes of this message are kept for GetBytes when more data follows;
            // otherwise the input list is kept.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;
            
            ServiceId = serviceId;
            QpExceptionType = qpExceptionType;
            QpExceptionCode = qpExceptionCode;
            // The bounds 0 to 0xffff span every ushort value.
            QpExceptionCode.ThrowIfOutOfBounds(nameof(QpExceptionCode), (ushort)0, (ushort)0xffff);
        }

        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.Device;
        
        public static byte SubcmdId { get; } = 5;

        public byte Length { get; }

        public ServiceIds ServiceId { get; }

        public EzairoCm3QpExceptionTypes QpExceptionType { get; }

        public ushort QpExceptionCode { get; }

        public IReadOnlyList<byte> GetBytes() { return _rawBytes; }

        public static IReadOnlyList<byte> ToBytes(ServiceIds serviceId, EzairoCm3QpExceptionTypes qpExceptionType, ushort qpExceptionCode)
        {
            var bytes = new List<byte>();
            bytes.AddRange(0.ToBigEndianBytes(1)); // bytes[0] = Groupd ID //
            bytes.Add((byte)5); // bytes[1] = Subcmd ID //
            // A length of 5 is the 1-byte service ID plus the 2-byte type and code, so encoded
            // messages are always 8 bytes.
            const byte argumentsLength = (5); bytes.Add(argumentsLength);
            
            bytes.AddRange(((int)serviceId).ToBigEndianBytes(1)); // bytes[3] = serviceId //
            bytes.AddRange(((int)qpExceptionType).ToBigEndianBytes(2)); // bytes[4] = qpExceptionType //
            bytes.AddRange(qpExceptionCode.ToBigEndianBytes(2)); // bytes[6] = qpExceptionCode //
            return bytes;
        }

        public static (byte argumentsLength, ServiceIds serviceId, EzairoCm3QpExceptionTypes qpExceptionType, ushort qpExceptionCode) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes[0] != 0) { throw new PiccoloProtocolCommandException("Unexpected cmdId value"); }
            if (bytes[1] != SubcmdId) { throw new PiccoloProtocolCommandException("Unexpected subcmdId value"); }
            var argumentsLength = bytes[2];
            // Each field is read only when the buffer reaches it: under 4 bytes the service ID is
            // 0, under 6 the type is 0, and under 8 the code is 0. For example, a 6-byte buffer
            // yields a service ID and type but a code of 0.
            var serviceId = (ServiceIds)(bytes.Count >= 4 ? bytes[3] : 0);
            var qpExceptionType = (EzairoCm3QpExceptionTypes)(bytes.Count >= 6 ? bytes.GetUInt16(4, true) : 0);
            var qpExceptionCode = bytes.Count < 8 ? (ushort)0 : bytes.GetUInt16(6, true);
        
            // The length byte, not these defaults, decides how much is consumed. A length of 5
            // consumes 8 bytes.
            remainingBytes = bytes.Count > argumentsLength + 3 ? bytes.SliceArray(argumentsLength + 3, bytes.Count - (argumentsLength + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (argumentsLength, serviceId, qpExceptionType, qpExceptionCode);
        }
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.Device) { return false; }
            if (notification.EventId != SubcmdId) { return false; }
            // The type field is not inspected, so a notification that
            // DevServiceExceptionQpErrorV1Notification accepts also passes this check.
            if (notification.ArgumentBytes.Count < 6) { return false; }
            return true;
        }
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // Unlike FromBytes, this requires the full 8 bytes, so buffers that pass here never
            // hit the zero defaults.
            if (bytes.Count < 8) { return false; }
            if (bytes[0] != 0) { return false; }
            if (bytes[1] != SubcmdId) { return false; }
            return true;
        }
        public override string ToString()
        {
            var sb = new StringBuilder("DevServiceExceptionV1Notification(");
            sb.Append($"SubcmdId: {SubcmdId}");
            sb.Append($", Length: {Length}");
            sb.Append($", ServiceId: {ServiceId}");
            sb.Append($", QpExceptionType: {QpExceptionType}");
            sb.Append($", QpExceptionCode: {QpExceptionCode}");
            sb.Append(")");
            return sb.ToString();
        }
    }
}
