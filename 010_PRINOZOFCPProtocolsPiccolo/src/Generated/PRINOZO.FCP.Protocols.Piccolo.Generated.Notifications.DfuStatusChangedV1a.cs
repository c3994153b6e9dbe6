using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Implements DFU Status Changed V1a notification.
    /// </summary>
    internal class DfuStatusChangedV1aNotification : IDfuStatusChangedV1aNotification
    {
        private readonly IReadOnlyList<byte> _rawBytes;

        /// <summary>
        /// Instantiate DfuStatusChangedV1aNotification from raw bytes.
        /// </summary>
        public DfuStatusChangedV1aNotification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var (lengthOfRequest, ready, requestInProgress, parcelWriteInProgress, state, error) = FromBytes(rawBytes, out remainingBytes);
            // When trailing bytes follow this notification, only the bytes before them are kept,
            // so GetBytes returns just this notification. This assumes remainingBytes.Offset is
            // the index where the trailing bytes start.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset)
                : rawBytes;
            Length = lengthOfRequest;
            Ready = ready;
            RequestInProgress = requestInProgress;
            ParcelWriteInProgress = parcelWriteInProgress;
            State = state;
            Error = error;
        }

        /// <summary>
        /// Gets the command id for this notification type.
        /// </summary>
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.DFU;
        /// <summary>
        /// Gets the sub-command id for this notification type.
        /// </summary>
        public static byte SubcmdId { get; } = 1;

        /// <summary>
        /// Gets the length of this notification.
        /// </summary>
        public byte Length { get; }

        /// <summary>
        /// Gets the ready member.
        /// </summary>
        public bool Ready { get; }

        /// <summary>
        /// Gets the RequestInProgress member.
        /// </summary>
        public bool RequestInProgress { get; }

        /// <summary>
        /// Gets the ParcelWriteInProgress member.
        /// </summary>
        public bool ParcelWriteInProgress { get; }

        /// <summary>
        /// Gets the State member.
        /// </summary>
        public DfuStatesV1 State { get; }

        /// <summary>
        /// Gets the Error member.
        /// </summary>
        public DfuErrors Error { get; }

        // Returns raw bytes of the notification
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

        /// <summary>
        /// Serializes notification parameters to bytes.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool ready, bool requestInProgress, bool parcelWriteInProgress, DfuStatesV1 state, DfuErrors error)
        {
            var data = new List<byte>();

            // Only the lowest byte of the group id is written as the first byte.
            data.AddRange(((int)EnsEventGroupIds.DFU).ToBigEndianBytes(1)); // commandId
            data.Add(0x01); // Subcmd
            // Length 3 covers the flag byte, state and error that follow the header.
            const byte lengthOfRequest = 3;
            data.Add(lengthOfRequest); // Length
            // Bit 0 is ready, bit 1 is request in progress, bit 2 is parcel write in progress;
            // e.g. ready plus parcel write gives 0x05.
            byte controlFlags = 0x0;
            if (ready) {
                controlFlags |= 0x1;
            }
            if (requestInProgress) {
                controlFlags |= 0x2;
            }
            if (parcelWriteInProgress) {
                controlFlags |= 0x4;
            }
            data.Add(controlFlags); // controlFlags
            data.AddRange(((int)state).ToBigEndianBytes(1)); // state
            data.AddRange(((int)error).ToBigEndianBytes(1)); // error

            return data;
        }

        /// <summary>
        /// Deserializes bytes to notification parameters; updating offset and remaining to match bytes decoded.
        /// </summary>
        public static (byte LengthOfRequest, bool Ready, bool RequestInProgress, bool ParcelWriteInProgress, DfuStatesV1 State, DfuErrors Error) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Indexes 0 to 2 are read without a length check, so input shorter than 3 bytes throws
            // from the indexer.
            if (bytes[0] != (int)EnsEventGroupIds.DFU)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            
            if (bytes[1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // Unlike the command decoders, the full length byte is used here, not just its low
            // four bits.
            var lengthOfRequest = (byte)(bytes[2]);
            // Missing flag, state or error bytes decode as false or 0 instead of throwing.
            var ready = bytes.Count >= 4 && ((bytes[3] & 0x1) != 0);
            var requestInProgress = bytes.Count >= 4 && ((bytes[3] & 0x2) != 0);
            var parcelWriteInProgress = bytes.Count >= 4 && ((bytes[3] & 0x4) != 0);
            var state = (DfuStatesV1)(bytes.Count >= 5 ? bytes[4] : 0);
            var error = (DfuErrors)(bytes.Count >= 6 ? bytes[5] : 0);

            // The remaining bytes that were not deserialized
            remainingBytes = bytes.Count > (lengthOfRequest + 3) ? bytes.SliceArray(lengthOfRequest + 3, bytes.Count - (lengthOfRequest + 3)) : PiccoloProtocolExtensions.EmptyByteArray;

            return (lengthOfRequest, ready, requestInProgress, parcelWriteInProgress, state, error);
        }
        /// <summary>
        /// Determines whether the serialized data matches the notification's request/response pattern.
        /// </summary>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            if (notification.GroupId != PiccoloEventGroupId.DFU)
            {
                return false;
            }

            if (notification.EventId != SubcmdId)
            {
                return false;
            }
            
            // Needs only four argument bytes, while the byte-list overload below needs six.
            if (notification.ArgumentBytes.Count < 4)
            {
                return false;
            }
                
            return true;
        }
        
        /// <summary>
        /// Determines whether the serialized data matches the notification's request/response pattern.
        /// Overloaded method for the instance where a notification event cannot be passed.
        /// This can happen when we try to deserialize a notification from a command response's return bytes.
        /// </summary>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // Six bytes is the full frame: group id, subcmd id, length, flags, state, error.
            if (bytes.Count < 6)
            {
                return false;
            }

            if (bytes[0] != (int)EnsEventGroupIds.DFU)
            {
                return false;
            }

            if (bytes[1] != SubcmdId)
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Includes SubcmdId but not CmdId, since CmdId is the same for every instance.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder("DfuStatusChangedV1aNotification(");
            builder.Append($"SubcmdId: {SubcmdId}");
            builder.Append($", Length: {Length}");
            builder.Append($", Ready: {Ready}");
            builder.Append($", RequestInProgress: {RequestInProgress}");
            builder.Append($", ParcelWriteInProgress: {ParcelWriteInProgress}");
            builder.Append($", State: {State}");
            builder.Append($", Error: {Error}");
            builder.Append(")");
            return builder.ToString();
        }
    }
}
