using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <inheritdoc cref="IInternalDevServiceUnavailableV1Notification" />
    internal class InternalDevServiceUnavailableV1Notification : IInternalDevServiceUnavailableV1Notification
    {
        private readonly IReadOnlyList<byte> _rawBytes;

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalDevServiceUnavailableV1Notification" /> class.
        /// </summary>
        /// <param name="rawBytes">Raw bytes representation,</param>
        /// <param name="remainingBytes">Segment containing the bytes not used when decoding this notification.</param>
        public InternalDevServiceUnavailableV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            // FromBytes runs first because the slice kept below depends on where the decoded
            // message ends, which it reports through remainingBytes.
            var decoded = FromBytes(rawBytes, out remainingBytes);

            // When bytes follow this message, only the first remainingBytes.Offset bytes are
            // copied and kept, so GetBytes returns just this notification and not the trailing
            // data. When nothing follows, the caller's list is kept as given, with no copy.
            _rawBytes = remainingBytes.Count > 0
                            ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0,
                                                     remainingBytes.Offset)
                            : rawBytes;

            Length = decoded.Length;
            ServiceId = decoded.ServiceId;
            Reason = decoded.Reason;
            ClientIdValid = decoded.ClientIdValid;
            SameConnection = decoded.SameConnection;
            AccessPoint = decoded.AccessPoint;
            DeviceId = decoded.DeviceId;
        }

        /// <inheritdoc />
        public byte Length { get; }

        /// <inheritdoc />
        public ServiceIds ServiceId { get; }

        /// <inheritdoc />
        public ServiceUnavailableReasons Reason { get; }

        /// <inheritdoc />
        public bool ClientIdValid { get; }

        /// <inheritdoc />
        public bool SameConnection { get; }

        /// <inheritdoc />
        public AccessPoints AccessPoint { get; }

        /// <inheritdoc />
        public ConnectedDeviceIds DeviceId { get; }

        /// <inheritdoc />
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// Gets the bytes that represent this <see cref="InternalDevServiceUnavailableV1Notification" />.
        /// </summary>
        /// <param name="serviceId">ServiceIds.</param>
        /// <param name="reason">ServiceUnavailableReasons.</param>
        /// <param name="clientIdValid">ClientIdValid.</param>
        /// <param name="sameConnection">SameConnection.</param>
        /// <param name="accessPoint">AccessPoints.</param>
        /// <param name="deviceId">ConnectedDeviceIds.</param>
        /// <returns>The list of bytes that represent this <see cref="InternalDevServiceUnavailableV1Notification" />.</returns>
        public static IReadOnlyList<byte> ToBytes(ServiceIds serviceId, ServiceUnavailableReasons reason,
                                                  bool clientIdValid, bool sameConnection, AccessPoints accessPoint,
                                                  ConnectedDeviceIds deviceId)
        {
            var response = new List<byte>();

            // Group 0 is written as a single byte, matching the bytes[0] check in FromBytes.
            response.AddRange(0.ToBigEndianBytes(1));       // CmdId

            response.Add((byte)SubcmdId);

            // The length counts only the payload bytes after the three header bytes: service id,
            // reason, the flags byte and the access point/device byte.
            byte length = 4;
            response.Add(length);

            response.AddRange(((int)serviceId).ToBigEndianBytes(1));

            response.AddRange(((int)reason).ToBigEndianBytes(1));

            // The flags byte packs ClientIdValid into bit 0 and SameConnection into bit 1. The
            // other six bits are always zero.
            byte byteBooleans = 0;
            if (clientIdValid)
            {
                byteBooleans |= 1; // bit 0
            }

            if (sameConnection)
            {
                byteBooleans |= 2; // bit 1
            }

            response.Add(byteBooleans);

            // The fourth payload byte packs the access point into the low three bits and the
            // device id into the high five bits. Example: access point 3 with device 2 gives 3 |
            // (2 << 3) = 0x13.
            byteBooleans = 0;
            byteBooleans |= (byte)accessPoint; // bits 0-2
            // Bits 3 and up of the shifted device id that do not fit in the byte are dropped by
            // the cast. Access point values above 7 would spill into the device id bits.
            byteBooleans |= (byte)((int)deviceId << 3); // bits 3-7

            response.Add(byteBooleans);

            return response;
        }

        /// <summary>
        /// Decodes a byte array into the members of an <see cref="InternalDevServiceUnavailableV1Notification" />.
        /// </summary>
        /// <param name="bytes">Bytes representing this <see cref="InternalDevServiceUnavailableV1Notification" />.</param>
        /// <param name="remainingBytes">Remaining bytes after the decode.</param>
        /// <returns>.</returns>
        /// <exception cref="PiccoloProtocolCommandException"></exception>
        public static (byte Length, ServiceIds ServiceId, ServiceUnavailableReasons Reason, bool ClientIdValid,
            bool SameConnection, AccessPoints AccessPoint, ConnectedDeviceIds DeviceId) FromBytes(IReadOnlyList<byte> bytes,
            out ArraySegment<byte> remainingBytes)
        {
            // Indexing bytes[0..2] assumes at least three bytes. A shorter list throws from the
            // indexer rather than as a protocol exception.
            if (bytes[0] != 0)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes[1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            var length = bytes[2];

            // Payload fields missing from a short buffer decode as zero instead of failing, so a
            // truncated message still yields an object.
            var serviceId = (ServiceIds)(bytes.Count >= 4 ? bytes[3] : 0);

            var reason = (ServiceUnavailableReasons)(bytes.Count >= 5 ? bytes[4] : 0);

            var clientIdValid = bytes.Count >= 6 && (bytes[5] & 1)  != 0; // bit 0
            var sameConnection = bytes.Count >= 6 && (bytes[5] & 2) != 0; // bit 1

            var accessPoint = (AccessPoints)(bytes.Count >= 7 ? bytes[6] & 7 : 0); // bits 0-2
            var deviceId = (ConnectedDeviceIds)(bytes.Count < 7 ? 0 : (bytes[6] & 248) >> 3); // bits 3-7

            // The message ends after the 3-byte header plus the declared length. Example: length 4
            // means bytes 7 and up are returned as remaining. Any surplus is judged from the
            // length byte, not from how many fields were read.
            remainingBytes = bytes.Count > length + 3
                                 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3))
                                 : PiccoloProtocolExtensions.EmptyByteArray;

            return (length, serviceId, reason, clientIdValid, sameConnection, accessPoint, deviceId);
        }

        /// <summary>
        /// This call will check whether a notification is the one and if it could be deserialized.
        /// </summary>
        /// <param name="notification">Notification to check.</param>
        /// <returns>True if the notification is the message and can be deserialized, false otherwise.</returns>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if ((byte)notification.GroupId != 0x00)
            {
                return false;
            }

            if (notification.EventId != SubcmdId)
            {
                return false;
            }

            // This checks the argument count against 5, while the byte-list overload below
            // requires 7 bytes including the 2-byte header.
            return notification.ArgumentBytes.Count >= 5;
        }

        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // Seven bytes is the full header plus all four payload bytes that ToBytes writes.
            if (bytes.Count < 7)
            {
                return false;
            }

            if (bytes[0] != 0)
            {
                return false;
            }

            if (bytes[1] != SubcmdId)
            {
                return false;
            }

            return true;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            var response = new StringBuilder("DevServiceUnavailableV1Notification(");

            response.Append($"SubcmdId: {SubcmdId}");

            response.Append($", Length: {Length}");

            response.Append($", ServiceId: {ServiceId}");

            response.Append($", Reason: {Reason}");

            response.Append($", ClientIdValid: {ClientIdValid}");

            response.Append($", SameConnection: {SameConnection}");

            response.Append($", AccessPoint: {AccessPoint}");

            response.Append($", DeviceId: {DeviceId}");

            response.Append(")");

            return response.ToString();
        }

        /// <summary>
        /// CmdId for the InternalDevServiceUnavailableV1Notification.
        /// </summary>
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.Device;

        /// <summary>
        /// SubcmdId for the InternalDevServiceUnavailableV1Notification.
        /// </summary>
        public static byte SubcmdId { get; } = 0x07;
    }
}
