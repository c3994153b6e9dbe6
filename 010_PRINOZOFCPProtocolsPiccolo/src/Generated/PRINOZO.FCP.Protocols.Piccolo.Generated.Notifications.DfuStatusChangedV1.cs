using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Implements DFU Status Changed V1 notification.
    /// </summary>
    internal class DfuStatusChangedV1Notification : IDfuStatusChangedV1Notification
    {
        /// <summary>
        /// Holds only the bytes of this notification; any trailing bytes are returned through
        /// remainingBytes instead.
        /// </summary>
        private readonly IReadOnlyList<byte> _rawBytes;

        /// <summary>
        /// Instantiate DfuStatusChangedV1Notification from raw bytes.
        /// </summary>
        public DfuStatusChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var (lengthOfRequest, ready, requestInProgress, state, error) = FromBytes(rawBytes, out remainingBytes);
            // Copies just the bytes before the remainder when more data follows, e.g. 9 input
            // bytes with 3 remaining keep the first 6. It relies on remainingBytes.Offset being
            // the index where the trailing bytes start.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset)
                : rawBytes;
            Length = lengthOfRequest;
            Ready = ready;
            RequestInProgress = requestInProgress;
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
        public static IReadOnlyList<byte> ToBytes(bool ready, bool requestInProgress, DfuStatesV1 state, DfuErrors error)
        {
            var data = new List<byte>();

            // Only the lowest byte of the group id is written.
            data.AddRange(((int)EnsEventGroupIds.DFU).ToBigEndianBytes(1)); // commandId
            data.Add(0x01); // Subcmd
            // Length 3 covers the flag byte, state and error; the header is not counted.
            const byte lengthOfRequest = 3;
            data.Add(lengthOfRequest); // Length
            // Bit 0 is ready and bit 1 is request in progress; bit 2, used by the V1a layout, is
            // never set here.
            byte controlFlags = 0x0;
            if (ready) {
                controlFlags |= 0x1;
            }
            if (requestInProgress) {
                controlFlags |= 0x2;
            }
            data.Add(controlFlags); // controlFlags
            data.AddRange(((int)state).ToBigEndianBytes(1)); // state
            data.AddRange(((int)error).ToBigEndianBytes(1)); // error

            return data;
        }

        /// <summary>
        /// Deserializes bytes to notification parameters; updating offset and remaining to match bytes decoded.
        /// </summary>
        public static (byte LengthOfRequest, bool Ready, bool RequestInProgress, DfuStatesV1 State, DfuErrors Error) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Bytes 0 to 2 are read with no count check, so input under 3 bytes throws from the
            // indexer.
            if (bytes[0] != (int)EnsEventGroupIds.DFU)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            
            // This layout shares group and sub-command ids with the V1a notification, so these
            // checks alone cannot tell the two apart.
            if (bytes[1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            var lengthOfRequest = (byte)(bytes[2]);
            // Flag bits beyond bits 0 and 1 are ignored.
            var ready = bytes.Count >= 4 && ((bytes[3] & 0x1) != 0);
            var requestInProgress = bytes.Count >= 4 && ((bytes[3] & 0x2) != 0);
            // State and error fall back to 0 when the input is shorter than 5 or 6 bytes.
            var state = (DfuStatesV1)(bytes.Count >= 5 ? bytes[4] : 0);
            var error = (DfuErrors)(bytes.Count >= 6 ? bytes[5] : 0);

            // The remaining bytes that were not deserialized
            remainingBytes = bytes.Count > (lengthOfRequest + 3) ? bytes.SliceArray(lengthOfRequest + 3, bytes.Count - (lengthOfRequest + 3)) : PiccoloProtocolExtensions.EmptyByteArray;

            return (lengthOfRequest, ready, requestInProgress, state, error);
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
            
            // Checks for four argument bytes, while the overload taking a byte list requires six.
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
            // Requires the full six-byte frame, so truncated input is rejected here even though
            // FromBytes would accept it with defaults.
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
        
        public override string ToString()
        {
            var builder = new StringBuilder("DfuStatusChangedV1Notification(");
            builder.Append($"SubcmdId: {SubcmdId}");
            builder.Append($", Length: {Length}");
            builder.Append($", Ready: {Ready}");
            builder.Append($", RequestInProgress: {RequestInProgress}");
            builder.Append($", State: {State}");
            builder.Append($", Error: {Error}");
            builder.Append(")");
            return builder.ToString();
        }
    }
}
