using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Slave notifies one or more parameters changed
    /// </summary>
    internal class RicControlsChangedV1Notification : IRicControlsChangedV1Notification
    {
        /// <summary>
        /// Notification CommandId.
        /// </summary>
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.RIC;

        /// <summary>
        /// Notification SubcmdId.
        /// </summary>
        public static byte SubcmdId { get; } = (byte)0x02;

        private readonly IReadOnlyList<byte> _rawBytes;

        /// <summary>
        /// Constructs RicControlsChangedV1Notification.
        /// </summary>
        /// <param name="rawBytes">Bytes received from device.</param>
        /// <param name="remainingBytes">Bytes not used while constructing RicControlsChangedV1Notification.</param>
		public RicControlsChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (var fieldLength, var fieldInhibitKeywordCheck, var fieldForcePolling) = FromBytes(rawBytes, out remainingBytes);

            // A copy trimmed to this notification keeps GetBytes from exposing the bytes that
            // follow.
            _rawBytes = (remainingBytes.Count > 0) ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;

            Length = fieldLength;
            InhibitKeywordCheck = fieldInhibitKeywordCheck;
            ForcePolling = fieldForcePolling;

        }

        /// <summary>
        /// This is the received length byte, which counts payload bytes after itself. Encoding uses
        /// 2.
        /// </summary>
        public byte Length { get; }

        /// <summary>
        /// Inhibits Keyword Check
        /// </summary>
        public bool InhibitKeywordCheck { get; }

        /// <summary>
        /// Force to run GonRelease task.
        /// </summary>
        public bool ForcePolling { get; }

        /// <inheritdoc />
        public IReadOnlyList<byte> GetBytes() => _rawBytes;

        /// <summary>
        /// Encode RicControlsChangedV1Notification to byte array.
        /// </summary>
        /// <param name="inhibitKeywordCheck">Inhibits Keyword Check .</param>
        /// <param name="forcePolling">Force to run GonRelease task. .</param>
        /// <returns>Encoded RicControlsChangedV1Notification</returns>
        public static IReadOnlyList<byte> ToBytes(bool inhibitKeywordCheck, bool forcePolling)
        {
            // Layout: cmdId, subcmdId, length=2, a byte with bit 1 = inhibitKeywordCheck, then a
            // byte with bit 0 = forcePolling.
            var result = new List<byte>(); // Create response buffer

            // command id
            result.AddRange(((int)RicControlsChangedV1Notification.CmdId).ToBigEndianBytes(PiccoloProtocolExtensions.Sizes.byteLength1));

            // subcommand id
            result.Add(RicControlsChangedV1Notification.SubcmdId);

            // calculate length
            byte length = 0x02;

            // length
            result.Add(length);

            // force polling and inhibit keyword checking
            // Is optional
            var settings = (byte)0x00;
            if(inhibitKeywordCheck)
            {
                // Inhibit keyword check uses bit 1 (0x02) of the first settings byte.
                settings |= (byte)0x02;
            }
            result.Add(settings);

            // force polling
            // Is optional
            settings = (byte)0x00;
            if(forcePolling)
            {
                // Force polling uses bit 0 (0x01) of the second, separate settings byte, not the
                // same byte as inhibit.
                settings |= (byte)0x01;
            }
            result.Add(settings);
            return result;
        }

        /// <summary>
        /// Decode the RicControlsChangedV1Notification from byte array and returns its fields.
        /// Any remaining bytes is returned so that processing can continue.
        /// </summary>
        /// <param name="bytes">Encoded RicControlsChangedV1Notification</param>
        /// <param name="remainingBytes">Any remaining bytes after parsing this notification.</param>
        /// <exception cref="PiccoloProtocolCommandException">Thrown when command deserialization fails.</exception>
        public static (byte length, bool inhibitKeywordCheck, bool forcePolling) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // command id
            const int cmdIdIndex = 0;

            if (bytes[cmdIdIndex] != (int)RicControlsChangedV1Notification.CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            // subcommand id
            const int subcmdIdIndex = 1;

            if (bytes[subcmdIdIndex] != RicControlsChangedV1Notification.SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // length
            const int lengthIndex = 2;
            
            // length
            var length = bytes[lengthIndex];

            // force polling and inhibit keyword checking
            const int settingsIndex = lengthIndex + 1;

            const int settingsInhibitKeywordCheckIndex = settingsIndex;
            const byte settingsInhibitKeywordCheckMask = (byte)0x02;

            // inhibitKeywordCheck
            var inhibitKeywordCheck = (bytes.Count >= settingsInhibitKeywordCheckIndex + 1) && ((bytes[settingsInhibitKeywordCheckIndex] & settingsInhibitKeywordCheckMask) != 0);

            // forcePolling
            const int settingsForcePollingIndex = settingsIndex + 1;
            const byte settingsForcePollingMask = (byte)0x01;

            // forcePolling
            var forcePolling = (bytes.Count >= settingsForcePollingIndex + 1) && ((bytes[settingsForcePollingIndex] & settingsForcePollingMask) != 0);

            // Skipping is based on the declared length, not on the bytes actually read. With
            // length 2, the next message starts at index 5.
            remainingBytes = bytes.Count > lengthIndex + 1 + length ? bytes.SliceArray(lengthIndex + 1 + length, bytes.Count - (lengthIndex + 1 + length)) : PiccoloProtocolExtensions.EmptyByteArray;

            return (length, inhibitKeywordCheck, forcePolling);
        }

        /// <summary>
        /// Determine whether we can deserialize a RicControlsChangedV1Notification from the given notification.
        /// </summary>
        /// <param name="notification">Raw bytes to decode</param>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.Receiver)
            {
                return false;
            }

            if (notification.EventId != RicControlsChangedV1Notification.SubcmdId)
            {
                return false;
            }

            // Three argument bytes cover length plus the two settings bytes.
            if (notification.ArgumentBytes.Count < 3)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determine whether we can deserialize a RicControlsChangedV1Notification from the given raw bytes.
        /// </summary>
        /// <param name="bytes">Raw bytes to decode</param>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // Five bytes is the full encoded size: a 3-byte header plus two settings bytes.
            if (bytes.Count < 5)
            {
                return false;
            }

            const int cmdIdIndex = 0;

            if (bytes[cmdIdIndex] != (int)RicControlsChangedV1Notification.CmdId)
            {
                return false;
            }

            const int subcmdIdIndex = 1;

            if (bytes[subcmdIdIndex] != RicControlsChangedV1Notification.SubcmdId)
            {
                return false;
            }

            return true;
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder("RicControlsChangedV1Notification(");

            stringBuilder.Append($"SubcmdId: {RicControlsChangedV1Notification.SubcmdId}");
            stringBuilder.Append($", Length: {Length}");
            stringBuilder.Append($", InhibitKeywordCheck: {InhibitKeywordCheck}");
            stringBuilder.Append($", ForcePolling: {ForcePolling}");

            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }
    }
}
