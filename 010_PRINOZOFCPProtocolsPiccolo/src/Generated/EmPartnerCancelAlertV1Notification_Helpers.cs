using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.Common.Extensions.System;

using static PRINOZO.FCP.Protocols.Piccolo.Generated.PiccoloProtocolExtensions;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal partial class EmPartnerCancelAlertV1Notification
    {
        #region Properties

        /// <summary>
        /// Global identifier for notification (CmdId = 12, EventGroupId)
        /// <para>Command group 11, service , command group 11 (0xb), command notification event ids 9 (0x09)</para>
        /// </summary>
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.EmergencyManagement;

        /// <summary>Emergency Partner Cancel Alert Version 1 (EventId 9)</summary>
        public static Byte SubcmdId { get; } = 9;


        /// <summary>
        /// Length of data in response
        /// <para>[<c>Range 0-29</c>]</para>
        /// </summary>
        public Byte Length { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Gets bytes received from the accessory
        /// </summary>
        /// <returns>Raw encoded bytes received from accessory</returns>
        public IReadOnlyList<byte> GetBytes()
        {
            // The bytes of this notification only, without trailing data from the same buffer.
            return _rawBytes;
        }

        /// <summary>
        /// Encodes a Partner Cancel Alert Version 1 notification to the specified buffer starting at the given buffer offset
        /// </summary>
        /// <returns>An array of bytes containing the encoded notification</returns>
        public static IReadOnlyList<byte> ToBytes()
        {
            // Layout is group 12, event id, length; with no data the whole encoding is 0C 09 00.
            var rawBytes = new List<byte>();

            // CmdId - Ens Notification (0xc, 12)
            rawBytes.AddRange(12.ToBigEndianBytes(1));

            // Notification Id - Emergency Partner Cancel Alert Version 1 (9)
            rawBytes.Add(9);

            // Length
            Byte length = 0;
            // A zero length means the encoding ends here.
            rawBytes.Add(length);

            return rawBytes;
        }

        /// <summary>
        /// Decodes a Partner Cancel Alert Version 1 notification from the specified buffer starting at the given buffer offset
        /// </summary>
        /// <param name="bytes">Buffer to decode</param>
        /// <param name="remainingBytes">Remaining bytes in buffer after decoded response</param>
        /// <exception cref="PiccoloProtocolCommandException">Thrown when buffer contains an unexpected cmdId or subcmdId</exception>
        public static void FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Indexes three bytes without a size check; call CanDeserialize first, which requires
            // at least three.
            if (bytes[0] != 12)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");

            if (bytes[1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");

            // Data bytes are skipped, not decoded, so Length stays zero.
            var length = bytes[2];

            // With length 0, a 5-byte buffer leaves the 2 bytes from index 3 as the remainder; a
            // 3-byte buffer leaves the shared empty array.
            remainingBytes = bytes.Count > (length + 3)
                ? bytes.SliceArray(length + 3, bytes.Count - (length + 3))
                : EmptyByteArray;
        }

        /// <summary>
        /// Checks group and event id on an already parsed notification and demands at least one
        /// argument byte.
        /// </summary>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.EmergencyManagement)
                return false;

            if (notification.EventId != SubcmdId)
                return false;

            if (notification.ArgumentBytes.Count < 1)
                return false;

            return true;
        }

        /// <summary>
        /// Requires three bytes so FromBytes can read group, event id and length without indexing
        /// past the end.
        /// </summary>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            if (bytes.Count < 3)
                return false;

            if (bytes[0] != 12)
                return false;

            if (bytes[1] != SubcmdId)
                return false;

            return true;
        }

        /// <summary>
        /// Returns a human readable string about the object
        /// </summary>
        /// <returns>A human readable string</returns>
        public override string ToString()
        {
            // Length is never set from the decoded data, so it always prints as zero.
            var sb = new StringBuilder(nameof(EmPartnerCancelAlertV1Notification) + "(");

            sb.Append($"SubcmdId: {SubcmdId}");
            sb.Append($", Length: {Length}");

            sb.Append(")");

            return sb.ToString();
        }
        #endregion
    }
}
