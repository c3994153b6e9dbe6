using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// <para>
    /// <see cref="UiControlStateChangedV1Notification"/> - V1 Notification class.
    /// </para>
    /// </summary>
    internal class UiControlStateChangedV1Notification : IUiControlStateChangedV1Notification
    {
        /// <summary>
        /// <para>
        /// SubcmdId - SubcmdId of command.
        /// </para>
        /// </summary>
        public static byte SubcmdId { get; } = 9;

        /// <summary>
        /// Not set by the constructor. The parsed length byte comes back only from FromBytes.
        /// </summary>
        public byte Length { get; }

        /// <summary>
        /// <para>
        /// CmdId - CmdId of command.
        /// </para>
        /// </summary>
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.UI;

        /// <summary>
        /// <para>
        /// ObjectId - Unique ObjectId.
        /// </para>
        /// </summary>
        public UiControlObjectIds ObjectId { get; }

        /// <summary>
        /// <para>
        /// ObjectState - Unique ObjectState for this object, owned by UI.
        /// </para>
        /// </summary>
        public uint ObjectState { get; }

        /// <summary>
        /// Raw (binary) bytes representing the notification.
        /// </summary>
        private readonly IReadOnlyList<byte> _rawBytes;

        /// <summary>
        /// Create a new instance of the <see cref="UiControlStateChangedV1Notification"/> class.
        /// </summary>
        /// <param name="rawBytes">The raw byte buffer.</param>
        /// <param name="remainingBytes">
        /// The bytes remaining in the buffer after parsing all the bytes necessary to create
        /// the <see cref="IUiControlStateChangedV1Notification"/> object.
        /// </param>
        public UiControlStateChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte>                 remainingBytes)
       {

            // Parse first, so that a wrong group or event id throws before anything is stored.
            var decomposeParameters = FromBytes(rawBytes, out remainingBytes);

            // When more bytes follow, copy only this message. With length 6, the first 9 bytes are
            // kept.
            _rawBytes = remainingBytes.Count > 0
                            ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset)
                            : rawBytes;

            // Unlike the balance and equalizer messages, any object id is accepted and stored as
            // read.
            ObjectId = decomposeParameters.ObjectId;
            ObjectState = decomposeParameters.ObjectState;
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(ObjectState, "ObjectState", 0, Convert.ToUInt32(uint.MaxValue));
       }

        /// <summary>
        /// Get the raw bytes representing this notification.
        /// </summary>
        /// <returns>
        /// An <see cref="IReadOnlyList{Byte}"/> representing this notification.
        /// </returns>
        public IReadOnlyList<byte> GetBytes()
        {
            // Returns the parsed bytes, not a re-encoding of the fields.
            return _rawBytes;
        }
        /// <summary>
        /// Build bytes from notification parameters.
        /// </summary>
        /// <param name="objectId">
        /// Unique ObjectId.
        /// </param>
        /// <param name="objectState">
        /// Unique ObjectState for this object, owned by UI.
        /// </param>
        /// <returns>
        /// An <see cref="IReadOnlyList{Byte}"/> representing this notification.
        /// </returns>
        public static IReadOnlyList<byte> ToBytes(UiControlObjectIds objectId, uint objectState)
        {
            // Layout is 9 bytes: group, event id, length, 2-byte object id, 4-byte state.
            var bytes = new List<byte>();

            bytes.AddRange(6.ToBigEndianBytes(1));
            bytes.Add(UiControlStateChangedV1Notification.SubcmdId);

            // The length counts the bytes after the header: object id 2 + state 4 = 6.
            bytes.Add(6);

            bytes.AddRange(((int)objectId).ToBigEndianBytes(2));
            // The state is written high byte first. For example, 0x01020304 becomes 01 02 03 04.
            bytes.AddRange(((uint)objectState).ToBigEndianBytes(4));

            return bytes;
        }

        /// <summary>
        /// Parse a command from an array of bytes.
        /// </summary>
        /// <param name="bytes">
        /// An array of bytes representing this command.
        /// </param>
        /// <param name="remainingBytes">
        /// The bytes remaining in the array after parsing the command.
        /// </param>
        /// <returns>
        /// A ValueTuple of with members in sequence representing the fields of this command.
        /// </returns>
        /// <exception cref="PiccoloProtocolCommandException">
        /// The first two bytes, representing the CmdId and SubcmdId identifiers, did not have the expected values.
        /// </exception>
        public static (byte Length, UiControlObjectIds ObjectId, uint ObjectState) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Indexes 0 to 2 are read without a count check, so fewer than 3 bytes throws an index
            // exception.
            if (bytes[0] != 6)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes[1] != UiControlStateChangedV1Notification.SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            byte length = bytes[2];

            // An object id that is not fully present reads as 0 instead of throwing.
            var objectId0 = bytes.Count >= (4 +1) ? bytes.GetUInt16(3) : 0;
            UiControlObjectIds objectId = (UiControlObjectIds)objectId0;
            // The state needs bytes 5 to 8. A buffer of 8 bytes or fewer gives state 0.
            var objectState0 = bytes.Count < (8 +1) ? 0 : bytes.GetUInt32(5);
            uint objectState = (uint)objectState0;

            // The remainder starts at length + 3. Otherwise it is empty.
            remainingBytes = bytes.Count > (length + 3) ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, objectId, objectState);
        }

        /// <summary>
        /// Check if a given notification can be deserialized to UiControlStateChangedV1Notification.
        /// </summary>
        /// <param name="notification">
        /// The notification to check for possibility to deserialize to UiControlStateChangedV1Notification.
        /// </param>
        /// <returns>
        /// True if the notification can be deserialized to UiControlStateChangedV1Notification, otherwise false.
        /// </returns>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            // Event id 9 is shared with the balance and equalizer messages, and the object id is
            // not checked here, so those messages pass too.
            if (notification.GroupId != PiccoloEventGroupId.UserInterface)
            {
                return false;
            }
            if (notification.EventId != UiControlStateChangedV1Notification.SubcmdId)
            {
                return false;
            }
            // 7 argument bytes is the length byte plus object id 2 plus state 4.
            if (notification.ArgumentBytes.Count < 7)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check if a given byte array can be deserialized to UiControlStateChangedV1Notification
        /// </summary>
        /// <param name="bytes">
        /// The notification bytes.
        /// </param>
        /// <returns>
        /// True if the notification can be deserialized to UiControlStateChangedV1Notification, otherwise false.
        /// </returns>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // 9 bytes is the full encoded size. Only the group and event id are checked after
            // that.
            if (bytes.Count < 9)
            {
                return false;
            }

            if (bytes[0] != 6)
            {
                return false;
            }
            if (bytes[1] != UiControlStateChangedV1Notification.SubcmdId)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A string representation of the object.
        /// </summary>
        /// <returns>
        /// The string containing the object's data.
        /// </returns>
        public override string ToString()
        {
            // Length prints the property, not the parsed wire length byte.
            var retVal = new StringBuilder("UiControlStateChangedV1Notification(");
            retVal.Append(string.Format("SubcmdId: {0}", SubcmdId));
            retVal.Append(string.Format(", Length: {0}", Length));
            retVal.Append(string.Format(", ObjectId: {0}", ObjectId));
            retVal.Append(string.Format(", ObjectState: {0}", ObjectState));
            retVal.Append(")");
            return retVal.ToString();
        }
    } // Class

} // Namespace
