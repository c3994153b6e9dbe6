using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// <para>
    /// <see cref="UiBalanceControlStateChangedV1Notification"/> - V1 Notification class.
    /// </para>
    /// </summary>
    internal class UiBalanceControlStateChangedV1Notification : IUiBalanceControlStateChangedV1Notification
    {
        /// <summary>
        /// <para>
        /// SubcmdId - SubcmdId of command.
        /// </para>
        /// </summary>
        public static byte SubcmdId { get; } = 9;

        /// <summary>
        /// Not set by the constructor; the wire length byte is returned by FromBytes as the first
        /// tuple member.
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
        /// ObjectId - ObjectId for current object type.
        /// </para>
        /// </summary>
        public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.Balance;

        /// <summary>
        /// <para>
        /// Muted - Muted.
        /// </para>
        /// </summary>
        public bool Muted { get; }

        /// <summary>
        /// <para>
        /// Index - Index.
        /// </para>
        /// </summary>
        public byte Index { get; }

        /// <summary>
        /// <para>
        /// Level - Level balance control, -128 the left of center and 127 to the right of center.
        /// </para>
        /// </summary>
        public byte Level { get; }

        /// <summary>
        /// <para>
        /// DefaultValue - Default value.
        /// </para>
        /// </summary>
        public byte DefaultValue { get; }

        /// <summary>
        /// Raw (binary) bytes representing the notification.
        /// </summary>
        private readonly IReadOnlyList<byte> _rawBytes;

        /// <summary>
        /// Create a new instance of the <see cref="UiBalanceControlStateChangedV1Notification"/> class.
        /// </summary>
        /// <param name="rawBytes">The raw byte buffer.</param>
        /// <param name="remainingBytes">
        /// The bytes remaining in the buffer after parsing all the bytes necessary to create
        /// the <see cref="IUiBalanceControlStateChangedV1Notification"/> object.
        /// </param>
        public UiBalanceControlStateChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte>                 remainingBytes)
       {

            // Parse first. FromBytes throws on a wrong group, event or object id, so no fields are
            // set from a message of another kind.
            var decomposeParameters = FromBytes(rawBytes, out remainingBytes);

            // When the buffer holds further messages, keep a copy of only this message's bytes. An
            // 11-byte buffer gives a 2-byte remainder at offset 9, so the first 9 bytes are
            // copied. Otherwise the caller's list is held as is.
            _rawBytes = remainingBytes.Count > 0
                            ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset)
                            : rawBytes;

            Muted = decomposeParameters.Muted;
            Index = decomposeParameters.Index;
            Level = decomposeParameters.Level;
            DefaultValue = decomposeParameters.DefaultValue;
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Index, "Index", 0, byte.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Level, "Level", 0, byte.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(DefaultValue, "DefaultValue", 0, byte.MaxValue);
       }

        /// <summary>
        /// Get the raw bytes representing this notification.
        /// </summary>
        /// <returns>
        /// An <see cref="IReadOnlyList{Byte}"/> representing this notification.
        /// </returns>
        public IReadOnlyList<byte> GetBytes()
        {
            // Returns the bytes this instance was parsed from, not a re-encoding of the
            // properties.
            return _rawBytes;
        }
        /// <summary>
        /// Build bytes from notification parameters.
        /// </summary>
        /// <param name="muted">
        /// Muted.
        /// </param>
        /// <param name="index">
        /// Index.
        /// </param>
        /// <param name="level">
        /// Level balance control, -128 the left of center and 127 to the right of center.
        /// </param>
        /// <param name="defaultValue">
        /// Default value.
        /// </param>
        /// <returns>
        /// An <see cref="IReadOnlyList{Byte}"/> representing this notification.
        /// </returns>
        public static IReadOnlyList<byte> ToBytes(bool muted, byte index, byte level, byte defaultValue)
        {
            // Layout is 9 bytes: group, event id, length, 2-byte object id, mute flags, index,
            // level, default value.
            var bytes = new List<byte>();

            // Group byte 6 is the value FromBytes and CanDeserialize require at offset 0.
            bytes.AddRange(6.ToBigEndianBytes(1));
            bytes.Add(UiBalanceControlStateChangedV1Notification.SubcmdId);

            // The length counts only the bytes after the 3-byte header: object id 2 + muted 1 +
            // index 1 + level 1 + default 1 = 6.
            bytes.Add(6);

            // Event id 9 is shared with the generic and equalizer state messages, so the object id
            // is what marks this one as balance.
            bytes.AddRange(((int)UiControlObjectIds.Balance).ToBigEndianBytes(2));
            // Mute is bit 0 of its own byte. The other bits are written as zero.
            byte localMuted = 0;
            if (muted == true)
            {
                localMuted = (byte)(localMuted | 1);
            }
            bytes.Add(localMuted);
            // Level is passed as an unsigned byte. Any signed left/right meaning is left to the
            // caller.
            bytes.AddRange(index.ToBigEndianBytes(1));
            bytes.AddRange(level.ToBigEndianBytes(1));
            bytes.AddRange(defaultValue.ToBigEndianBytes(1));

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
        public static (byte Length, bool Muted, byte Index, byte Level, byte DefaultValue) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Indexes 0 to 4 are read without a count check, so a buffer shorter than 5 bytes
            // throws an index exception rather than a protocol exception.
            if (bytes[0] != 6)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes[1] != UiBalanceControlStateChangedV1Notification.SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            // The length byte only decides where the remainder starts. Field reads below use fixed
            // offsets, not this value.
            byte length = bytes[2];

            var objectId = (UiControlObjectIds)bytes.GetUInt16(3);
            if (objectId != UiControlObjectIds.Balance)
            {
                throw new PiccoloProtocolCommandException("Unexpected objectId value");
            }

            // A field whose byte lies past the end of the buffer reads as false or 0 instead of
            // throwing.
            var muted0 = bytes.Count >= (5 +1) ? (bytes[5] & (1 << 0)) : 0;
            bool muted = muted0 != 0;
            var index0 = bytes.Count < (6 +1) ? 0 : bytes[6];
            byte index = (byte)index0;
            var level0 = bytes.Count < (7 +1) ? 0 : bytes[7];
            byte level = (byte)level0;
            var defaultValue0 = bytes.Count < (8 +1) ? 0 : bytes[8];
            byte defaultValue = (byte)defaultValue0;

            // The remainder starts at length + 3, the header size. With length 6 and a 12-byte
            // buffer, bytes 9 to 11 are returned. Otherwise the remainder is empty.
            remainingBytes = bytes.Count > (length + 3) ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, muted, index, level, defaultValue);
        }

        /// <summary>
        /// Check if a given notification can be deserialized to UiBalanceControlStateChangedV1Notification.
        /// </summary>
        /// <param name="notification">
        /// The notification to check for possibility to deserialize to UiBalanceControlStateChangedV1Notification.
        /// </param>
        /// <returns>
        /// True if the notification can be deserialized to UiBalanceControlStateChangedV1Notification, otherwise false.
        /// </returns>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            // The event form carries the group and event id outside ArgumentBytes, so
            // ArgumentBytes starts at the length byte.
            if (notification.GroupId != PiccoloEventGroupId.UserInterface)
            {
                return false;
            }
            if (notification.EventId != UiBalanceControlStateChangedV1Notification.SubcmdId)
            {
                return false;
            }
            // 7 argument bytes is the length byte plus the 6-byte body.
            if (notification.ArgumentBytes.Count < 7)
            {
                return false;
            }

            // The object id sits at argument offset 1, right after the length byte. It matches
            // buffer offset 3.
            var objectId = (UiControlObjectIds)notification.ArgumentBytes.GetUInt16(1);
            if (objectId != UiControlObjectIds.Balance)
            {
                return false;
            }
            if (notification.ArgumentBytes.Count < 7)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check if a given byte array can be deserialized to UiBalanceControlStateChangedV1Notification
        /// </summary>
        /// <param name="bytes">
        /// The notification bytes.
        /// </param>
        /// <returns>
        /// True if the notification can be deserialized to UiBalanceControlStateChangedV1Notification, otherwise false.
        /// </returns>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // 9 bytes is the full encoded size, which makes every fixed-offset read in FromBytes
            // land inside the buffer.
            if (bytes.Count < 9)
            {
                return false;
            }

            if (bytes[0] != 6)
            {
                return false;
            }
            if (bytes[1] != UiBalanceControlStateChangedV1Notification.SubcmdId)
            {
                return false;
            }

            // The object id check is needed because event id 9 alone also matches the equalizer
            // and generic state messages.
            var objectId = (UiControlObjectIds)bytes.GetUInt16(3);
            if (objectId != UiControlObjectIds.Balance)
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
            var retVal = new StringBuilder("UiBalanceControlStateChangedV1Notification(");
            retVal.Append(string.Format("SubcmdId: {0}", SubcmdId));
            retVal.Append(string.Format(", Length: {0}", Length));
            retVal.Append(string.Format(", ObjectId: {0}", ObjectId));
            retVal.Append(string.Format(", Muted: {0}", Muted));
            retVal.Append(string.Format(", Index: {0}", Index));
            retVal.Append(string.Format(", Level: {0}", Level));
            retVal.Append(string.Format(", DefaultValue: {0}", DefaultValue));
            retVal.Append(")");
            return retVal.ToString();
        }
    } // Class

} // Namespace
