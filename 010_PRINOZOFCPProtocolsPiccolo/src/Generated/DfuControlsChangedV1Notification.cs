using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <inheritdoc cref="IDfuControlsChangedV1Notification" />
    internal class DfuControlsChangedV1Notification : IDfuControlsChangedV1Notification
    {
        /// <summary>
        /// This holds only this message's bytes, trimmed in the constructor when more data
        /// followed.
        /// </summary>
        private readonly IReadOnlyList<byte> _rawBytes;

        /// <summary>
        /// Initializes a new instance of the <see cref="DfuControlsChangedV1Notification" /> class.
        /// </summary>
        /// <param name="rawBytes">Raw bytes representation,</param>
        /// <param name="remainingBytes">Segment containing the bytes not used when decoding this notification.</param>
        public DfuControlsChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var decoded = FromBytes(rawBytes, out remainingBytes);

            // The message portion is copied out when a remainder exists, so GetBytes never
            // includes bytes belonging to the next message.
            _rawBytes = remainingBytes.Count > 0
                            ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0,
                                                     remainingBytes.Offset)
                            : rawBytes;

            Length = decoded.Length;
            Inhibit = decoded.Inhibit;
            Force = decoded.Force;

            // Inhibit and Force are bytes, so these full-range checks always pass.
            Inhibit.ThrowIfOutOfBounds(nameof(Inhibit), 0x00, 0xFF);
            Force.ThrowIfOutOfBounds(nameof(Force), 0x00, 0xFF);
        }

        /// <inheritdoc />
        public byte Length { get; }

        /// <inheritdoc />
        public byte Inhibit { get; }

        /// <inheritdoc />
        public byte Force { get; }

        /// <inheritdoc />
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// Gets the bytes that represent this <see cref="DfuControlsChangedV1Notification" />.
        /// </summary>
        /// <param name="inhibit">Inhibit.</param>
        /// <param name="force">Force.</param>
        /// <returns>The list of bytes that represent this <see cref="DfuControlsChangedV1Notification" />.</returns>
        public static IReadOnlyList<byte> ToBytes(byte inhibit, byte force)
        {
            var response = new List<byte>();

            // This group uses 0x0E, unlike the group 0 device notifications. FromBytes checks the
            // same value, written in decimal as 14.
            response.AddRange(0x0E.ToBigEndianBytes(1));       // CmdId

            response.Add((byte)SubcmdId);

            // The payload is two bytes, inhibit then force, following the three header bytes.
            byte length = 2;
            response.Add(length);


            response.AddRange(inhibit.ToBigEndianBytes(1));

            response.AddRange(force.ToBigEndianBytes(1));

            return response;
        }

        /// <summary>
        /// Decodes a byte array into the members of an <see cref="DfuControlsChangedV1Notification" />.
        /// </summary>
        /// <param name="bytes">Bytes representing this <see cref="DfuControlsChangedV1Notification" />.</param>
        /// <param name="remainingBytes">Remaining bytes after the decode.</param>
        /// <returns>.</returns>
        /// <exception cref="PiccoloProtocolCommandException"></exception>
        public static (byte Length, byte Inhibit, byte Force) FromBytes(IReadOnlyList<byte> bytes,
                                                                        out ArraySegment<byte> remainingBytes)
        {
            // 14 is the same group value that ToBytes writes as 0x0E. Changing one without the
            // other breaks round-tripping.
            if (bytes[0] != 14)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes[1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            var length = bytes[2];

            // Missing fields in a short buffer decode as zero instead of throwing.
            var inhibit = (byte)(bytes.Count < 4 ? 0 : bytes[3]);

            var force = (byte)(bytes.Count < 5 ? 0 : bytes[4]);

            // The header plus the declared length marks the end of the message. Example: length 2
            // means bytes from index 5 on are remaining.
            remainingBytes = bytes.Count > length + 3
                                 ? bytes.SliceArray(length + 3, bytes.Count - (length + 3))
                                 : PiccoloProtocolExtensions.EmptyByteArray;

            return (length, inhibit, force);
        }

        /// <summary>
        /// This call will check whether a notification is the one and if it could be deserialized.
        /// </summary>
        /// <param name="notification">Notification to check.</param>
        /// <returns>True if the notification is the message and can be deserialized, false otherwise.</returns>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            // Unlike the device notifications, which compare the raw group byte to zero, this one
            // matches the group against the DFU enum member.
            if (notification.GroupId != PiccoloEventGroupId.DFU)
            {
                return false;
            }

            if (notification.EventId != SubcmdId)
            {
                return false;
            }

            return notification.ArgumentBytes.Count >= 3;
        }

        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // Five bytes is the 3-byte header plus the inhibit and force bytes.
            if (bytes.Count < 5)
            {
                return false;
            }

            if (bytes[0] != 0x0E)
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
            var response = new StringBuilder("DfuControlsChangedV1Notification(");

            response.Append($"SubcmdId: {SubcmdId}");

            response.Append($", Length: {Length}");

            response.Append($", Inhibit: {Inhibit}");

            response.Append($", Force: {Force}");

            response.Append(")");

            return response.ToString();
        }

        /// <summary>
        /// CmdId for the DfuControlsChangedV1Notification.
        /// </summary>
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.DFU;

        /// <summary>
        /// SubcmdId for the DfuControlsChangedV1Notification.
        /// </summary>
        public static byte SubcmdId { get; } = 0x02;
    }
}
