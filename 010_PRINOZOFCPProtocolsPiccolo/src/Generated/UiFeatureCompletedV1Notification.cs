/*
 * Parses and builds the UiFeatureCompletedV1 event that the user-interface group raises. The byte
 * form is 6, SubcmdId 4, an argument length, a return code, a two-byte feature id and a request
 * id. The two CanDeserialize overloads let a dispatcher test either an IPiccoloEventNotification
 * or a raw list before it calls the constructor. The constructor unpacks through FromBytes and
 * keeps only the consumed prefix as raw bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Command response implementation for command UiFeatureCompletedV1
    /// </summary>
    internal class UiFeatureCompletedV1Notification : IUiFeatureCompletedV1Notification
    {
        private readonly IReadOnlyList<byte> _rawBytes;

        public UiFeatureCompletedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var (length, returnCode, featureId, requestId) = FromBytes(rawBytes, out remainingBytes);
            // When a remainder exists, the first remainingBytes.Offset bytes are copied into a new
            // array and treated as this event's bytes; otherwise the whole input is kept.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;
            Length = length;
            ReturnCode = returnCode;
            FeatureId = featureId;
            RequestId = requestId;
            RequestId.ThrowIfOutOfBounds(nameof(RequestId), 0, 255);
        }
        
        /// <inheritdoc/>
        public byte Length { get; }
        /// <inheritdoc/>
        public UiEventReturnCodes ReturnCode { get; }
        /// <inheritdoc/>
        public FeatureIds FeatureId { get; }
        /// <inheritdoc/>
        public byte RequestId { get; }

        /// <inheritdoc/>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// With argument length 4 the result is 7 bytes: 6, 4, 4, the return code, two feature-id
        /// bytes and the request id.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(UiEventReturnCodes returnCode, FeatureIds featureId, byte requestId)
        {
            var bytes = new List<byte>();
            bytes.AddRange(6.ToBigEndianBytes(1));
            bytes.Add(SubcmdId);
            byte argumentLength = 4;
            bytes.Add(argumentLength);
            bytes.AddRange(((int) returnCode).ToBigEndianBytes(1));
            bytes.AddRange(((int) featureId).ToBigEndianBytes(2));
            bytes.AddRange(requestId.ToBigEndianBytes(1));
            return bytes;
        }

        public static (byte, UiEventReturnCodes, FeatureIds, byte) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // FromBytes reads indexes 0 to 2 with no length check. A mismatch in the first two
            // bytes throws, unlike CanDeserialize, which returns false.
            if (bytes[0] != 6)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes[1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // Here the whole byte is used as the argument length, with no four-bit mask.
            var cBytesInArgument = (byte) bytes[2];

            // Each later field defaults to zero when the list ends too early, so a 4-byte list
            // yields only a return code.
            var returnCode = bytes.Count >= 4 ? (UiEventReturnCodes) bytes[3] : default(UiEventReturnCodes);
            var featureId = bytes.Count >= 6 ? (FeatureIds) bytes.GetUInt16(4, true) : default(FeatureIds);
            var requestId = bytes.Count >= 7 ? (byte) bytes[6] : (byte) 0;
            // The remainder starts at the argument length plus 3. With length 4 and 9 bytes, 2
            // bytes remain, starting at index 7.
            remainingBytes = bytes.Count > cBytesInArgument + 3 ? bytes.SliceArray(cBytesInArgument+3, bytes.Count - (cBytesInArgument+3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (cBytesInArgument, returnCode, featureId, requestId);
        }

        /// <summary>
        /// Determines if bytes from a Piccolo event notification can be deserialized to this event notification
        /// </summary>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            // An event matches only if it is in the UserInterface group, has event id 4 and
            // carries at least 5 argument bytes.
            if (notification.GroupId != PiccoloEventGroupId.UserInterface)
            {
                return false;
            }
            if (notification.EventId != SubcmdId)
            {
                return false;
            }
            if (notification.ArgumentBytes.Count < 5)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Determines if the bytes can be deserialized to this event notification
        /// </summary>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // Ensure the array is the minimum length (can't determine actual length without parsing the bytes)
            if (bytes.Count < 7)
            {
                // Fewer than 7 bytes cannot hold the header and all four argument bytes, so the
                // list is rejected before any index is read.
                return false;
            }
            if (bytes[0] != 6)
            {
                return false;
            }
            if (bytes[1] != SubcmdId)
            {
                return false;
            }
            return true;
        }

	    public override string ToString()
	    {
		    var sb = new StringBuilder($"{nameof(UiFeatureCompletedV1Notification)}(");
		    sb.Append($"{nameof(SubcmdId)}: {SubcmdId}");
		    sb.Append($", {nameof(Length)}: {Length}");
		    sb.Append($", {nameof(ReturnCode)}: {ReturnCode}");
		    sb.Append($", {nameof(FeatureId)}: {FeatureId}");
		    sb.Append($", {nameof(RequestId)}: {RequestId}");
		    sb.Append(")");
		    return sb.ToString();
	    }

        /// <summary>
        /// CmdId is the UI event group here, while the byte form checks the literal 6 in the first
        /// position.
        /// </summary>
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.UI;
        public static byte SubcmdId { get; } = 4;
    }
}
