using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// <para>
    /// <see cref="UiEqualizerBassControlStateChangedV1Notification"/> - V1 Notification class.
    /// </para>
    /// </summary>
    internal class UiEqualizerBassControlStateChangedV1Notification : IUiEqualizerBassControlStateChangedV1Notification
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
        /// ObjectId - ObjectId for current object type.
        /// </para>
        /// </summary>
        public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.EqualizerBassControl;

        /// <summary>
        /// <para>
        /// Flags - Equalizer control flags.
        /// </para>
        /// </summary>
        public byte Flags { get; }

        /// <summary>
        /// <para>
        /// Level - Level.
        /// </para>
        /// </summary>
        public byte Level { get; }

        /// <summary>
        /// Raw (binary) bytes representing the notification.
        /// </summary>
        private readonly IReadOnlyList<byte> _rawBytes;

        /// <summary>
        /// Create a new instance of the <see cref="UiEqualizerBassControlStateChangedV1Notification"/> class.
        /// </summary>
        /// <param name="rawBytes">The raw byte buffer.</param>
        /// <param name="remainingBytes">
        /// The bytes remaining in the buffer after parsing all the bytes necessary to create
        /// the <see cref="IUiEqualizerBassControlStateChangedV1Notification"/> object.
        /// </param>
        public UiEqualizerBassControlStateChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte>                 remainingBytes)
       {

            // Parse first. A wrong group, event id or object id throws before anything is stored.
            var decomposeParameters = FromBytes(rawBytes, out remainingBytes);

            // When more bytes follow, copy only this message. With length 4, the first 7 bytes are
            // kept.
            _rawBytes = remainingBytes.Count > 0
                            ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset)
                            : rawBytes;

            Flags = decomposeParameters.Flags;
            Level = decomposeParameters.Level;
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Flags, "Flags", 0, byte.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Level, "Level", 0, byte.MaxValue);
       }

        /// <summary>
        /// Get the raw bytes representing this notification.
        /// </summary>
        /// <returns>
        /// An <see cref="IReadOnlyList{Byte}"/> representing this notification.
        /// </returns>
        public IReadOnlyList<byte> GetBytes()
        {
            // Returns the parsed bytes, not a re-encoding of flags and level.
            return _rawBytes;
        }
        /// <summary>
        /// Build bytes from notification parameters.
        /// </summary>
        /// <param name="flags">
        /// Equalizer control flags.
        /// </param>
        /// <param name="level">
        /// Level.
        /// </param>
        /// <returns>
        /// An <see cref="IReadOnlyList{Byte}"/> representing this notification.
        /// </returns>
        public static IReadOnlyList<byte> ToBytes(byte flags, byte level)
        {
            // Layout is 7 bytes: group, event id, length, 2-byte object id, flags, level.
            var bytes = new List<byte>();

            bytes.AddRange(6.ToBigEndianBytes(1));
            bytes.Add(UiEqualizerBassControlStateChangedV1Notification.SubcmdId);

            // The length counts the bytes after the header: object id 2 + flags 1 + level 1 = 4.
            bytes.Add(4);

            // The object id is what tells this apart from the other messages with event id 9.
            bytes.AddRange(((int)UiControlObjectIds.EqualizerBassControl).ToBigEndianBytes(2));
            // Flags are copied as a whole byte. No bit meaning is applied here.
            bytes.AddRange(flags.ToBigEndianBytes(1));
            bytes.AddRange(level.ToBigEndianBytes(1));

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
        public static (byte Length, byte Flags, byte Level) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Indexes 0 to 4 are read without a count check, so fewer than 5 bytes throws an index
            // exception.
            if (bytes[0] != 6)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes[1] != UiEqualizerBassControlStateChangedV1Notification.SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            // The length only positions the remainder. Flags and level are read at fixed offsets 5
            // and 6.
            byte length = bytes[2];

            var objectId = (UiControlObjectIds)bytes.GetUInt16(3);
            if (objectId != UiControlObjectIds.EqualizerBassControl)
            {
                throw new PiccoloProtocolCommandException("Unexpected objectId value");
            }

            // A missing flags or level byte reads as 0 instead of throwing.
            var flags0 = bytes.Count < (5 +1) ? 0 : bytes[5];
            byte flags = (byte)flags0;
            var level0 = bytes.Count < (6 +1) ? 0 : bytes[6];
            byte level = (byte)level0;

            // The remainder starts at length + 3. With length 4 and 10 bytes, bytes 7 to 9 are
            // returned.
            remainingBytes = bytes.Count > (length + 3) ? bytes.SliceArray(length + 3, bytes.Count - (length + 3)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, flags, level);
        }

        /// <summary>
        /// Check if a given notification can be deserialized to UiEqualizerBassControlStateChangedV1Notification.
        /// </summary>
        /// <param name="notification">
        /// The notification to check for possibility to deserialize to UiEqualizerBassControlStateChangedV1Notification.
        /// </param>
        /// <returns>
        /// True if the notification can be deserialized to UiEqualizerBassControlStateChangedV1Notification, otherwise false.
        /// </returns>
        public static bool CanDeserialize(IPiccoloEventNotification notification)
        {
            // ArgumentBytes starts at the length byte, because the group and event id are carried
            // separately.
            if (notification.GroupId != PiccoloEventGroupId.UserInterface)
            {
                return false;
            }
            if (notification.EventId != UiEqualizerBassControlStateChangedV1Notification.SubcmdId)
            {
                return false;
            }
            // 5 argument bytes is the length byte plus the 4-byte body.
            if (notification.ArgumentBytes.Count < 5)
            {
                return false;
            }

            // The object id sits at argument offset 1, matching buffer offset 3.
            var objectId = (UiControlObjectIds)notification.ArgumentBytes.GetUInt16(1);
            if (objectId != UiControlObjectIds.EqualizerBassControl)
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
        /// Check if a given byte array can be deserialized to UiEqualizerBassControlStateChangedV1Notification
        /// </summary>
        /// <param name="bytes">
        /// The notification bytes.
        /// </param>
        /// <returns>
        /// True if the notification can be deserialized to UiEqualizerBassControlStateChangedV1Notification, otherwise false.
        /// </returns>
        public static bool CanDeserialize(IReadOnlyList<byte> bytes)
        {
            // 7 bytes is the full encoded size, which keeps the object id, flags and level reads
            // inside the buffer.
            if (bytes.Count < 7)
            {
                return false;
            }

            if (bytes[0] != 6)
            {
                return false;
            }
            if (bytes[1] != UiEqualizerBassControlStateChangedV1Notification.SubcmdId)
            {
                return false;
            }

            // Event id 9 alone also matches the balance, middle equalizer and generic state
            // messages.
            var objectId = (UiControlObjectIds)bytes.GetUInt16(3);
            if (objectId != UiControlObjectIds.EqualizerBassControl)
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
            var retVal = new StringBuilder("UiEqualizerBassControlStateChangedV1Notification(");
            retVal.Append(string.Format("SubcmdId: {0}", SubcmdId));
            retVal.Append(string.Format(", Length: {0}", Length));
            retVal.Append(string.Format(", ObjectId: {0}", ObjectId));
            retVal.Append(string.Format(", Flags: {0}", Flags));
            retVal.Append(string.Format(", Level: {0}", Level));
            retVal.Append(")");
            return retVal.ToString();
        }
    } // Class

} // Namespace
