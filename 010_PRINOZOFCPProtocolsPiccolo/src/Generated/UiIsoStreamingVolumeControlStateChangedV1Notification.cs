using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Linq;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <remarks>
    /// 
    /// CmdId:      ENS
    /// SubCmdId:   9
    /// 
    /// @version 1
    /// 
    /// Byte Field: Length
    /// Description: The number of bytes contained in the structure
    /// Minimum value: 6
    /// Maximum value: 6
    /// 
    /// UiControlObjectIds: ObjectId
    /// Description: No description
    /// Value is: IsoStreamingVolume
    /// 
    /// Bit Field: Flags.0
    /// Description: This flag is used to indicate whether iso streaming volume control is muted; set to 1 if muted.
    /// 
    /// Byte Field: Index
    /// Description: This property is used to indicate which isoStreamingVolumeControl settings that the AHA is currently using. The Index 0 is reserved to be the AHA Default. The Index 1 through 5 are user customizable
    /// Minimum value: 0
    /// Maximum value: 5
    /// 
    /// Byte Field: Level
    /// Description: Specifies the current volume level of the isoStreamingVolume control with respect to the Index value in "Index". So for instance, when "Index=2" and "Level=50%", the "Download" preset level will be 50%. When "Index=0", the AHA Default will be used, so if "AHADefault=25%", then the current level will be set to 25%. If one changes the AHA Default from to 50%, then the current control level will also change to 50%. This value may be clamped in the range specified by the command.
    /// Minimum value: 1
    /// Maximum value: 100
    /// 
    /// Byte Field: DefaultValue
    /// Description: Specifies the current AHA Default volume level of the control. This is the same value that is specified via Index=0 in the Level payload field. This value may be clamped in the range specified by the command.
    /// Minimum value: 1
    /// Maximum value: 100
    ///
    /// @version 1
    /// 
    /// Byte Field: Length
    /// Description: The number of bytes contained in the structure
    /// Minimum value: 6
    /// Maximum value: 6
    /// 
    /// UiControlObjectIds: ObjectId
    /// Description: No description
    /// Value is: IsoStreamingVolume
    /// 
    /// Bit Field: Flags.0
    /// Description: This flag is used to indicate whether iso streaming volume control is muted; set to 1 if muted.
    /// 
    /// Byte Field: Index
    /// Description: This property is used to indicate which isoStreamingVolumeControl settings that the AHA is currently using. The Index 0 is reserved to be the AHA Default. The Index 1 through 5 are user customizable
    /// Minimum value: 0
    /// Maximum value: 5
    /// 
    /// Byte Field: Level
    /// Description: Specifies the current volume level of the isoStreamingVolume control with respect to the Index value in "Index". So for instance, when "Index=2" and "Level=50%", the "Download" preset level will be 50%. When "Index=0", the AHA Default will be used, so if "AHADefault=25%", then the current level will be set to 25%. If one changes the AHA Default from to 50%, then the current control level will also change to 50%. This value may be clamped in the range specified by the command.
    /// Minimum value: 1
    /// Maximum value: 100
    /// 
    /// Byte Field: DefaultValue
    /// Description: Specifies the current AHA Default volume level of the control. This is the same value that is specified via Index=0 in the Level payload field. This value may be clamped in the range specified by the command.
    /// Minimum value: 1
    /// Maximum value: 100
    ///
    /// Severity: Info
    ///
    /// </remarks>
    internal class UiIsoStreamingVolumeControlStateChangedV1Notification : IUiIsoStreamingVolumeControlStateChangedV1Notification
    {
	    /// <summary>
	    /// Holds the consumed bytes, either copied out when trailing data exists or the input list
	    /// itself when it does not.
	    /// </summary>
	    private readonly IReadOnlyList<byte> _rawBytes;

        /// <summary>
        /// Layout: group, subcommand 9, length, 2-byte object id, flags, index, level, default
        /// value, 9 bytes when complete.
        /// </summary>
        public UiIsoStreamingVolumeControlStateChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            (var length, var muted, var index, var level, var defaultValue) = FromBytes(rawBytes, out remainingBytes);
            
            // Copies exactly the consumed bytes when a remainder follows, because the remainder's
            // Offset counts from the start of the input.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset)
                : rawBytes;

            Muted = muted;
            Index = index;
            Level = level;
            DefaultValue = defaultValue;

            // The fields are bytes, so these checks always pass; the documented ranges of 0 to 5
            // and 1 to 100 are not enforced.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Index, nameof(Index), 0, 255);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Level, nameof(Level), 0, 255);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(DefaultValue, nameof(DefaultValue), 0, 255);
        }
        /// <summary>
        ///
        /// @version 1
        /// 
        /// Byte Field
        /// The number of bytes contained in the structure
        /// Minimum value: 6
        /// Maximum value: 6
        ///
        /// </summary>
        /// <value></value>
        public byte Length { get; }
        /// <summary>
        /// 
        /// Bit Field
        /// Offset: Flags.0
        /// This flag is used to indicate whether iso streaming volume control is muted; set to 1 if muted.
        /// 
        /// </summary>
        /// <value></value>
        public bool Muted { get; }
        /// <summary>
        ///
        /// @version 1
        /// 
        /// Byte Field
        /// This property is used to indicate which isoStreamingVolumeControl settings that the AHA is currently using. The Index 0 is reserved to be the AHA Default. The Index 1 through 5 are user customizable
        /// Minimum value: 0
        /// Maximum value: 5
        ///
        /// </summary>
        /// <value></value>
        public byte Index { get; }
        /// <summary>
        ///
        /// @version 1
        /// 
        /// Byte Field
        /// Specifies the current volume level of the isoStreamingVolume control with respect to the Index value in "Index". So for instance, when "Index=2" and "Level=50%", the "Download" preset level will be 50%. When "Index=0", the AHA Default will be used, so if "AHADefault=25%", then the current level will be set to 25%. If one changes the AHA Default from to 50%, then the current control level will also change to 50%. This value may be clamped in the range specified by the command.
        /// Minimum value: 1
        /// Maximum value: 100
        ///
        /// </summary>
        /// <value></value>
        public byte Level { get; }
        /// <summary>
        ///
        /// @version 1
        /// 
        /// Byte Field
        /// Specifies the current AHA Default volume level of the control. This is the same value that is specified via Index=0 in the Level payload field. This value may be clamped in the range specified by the command.
        /// Minimum value: 1
        /// Maximum value: 100
        ///
        /// </summary>
        /// <value></value>
        public byte DefaultValue { get; }

		public IReadOnlyList<byte> GetBytes()
		{
			return _rawBytes;
		}

		/// <summary>
		/// The length of 6 counts the object id, flags, index, level, and default value that follow
		/// it, giving 9 bytes in total.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(bool muted, byte index, byte level, byte defaultValue)
		{
			var bytes = new List<byte>();
			bytes.AddRange(((int)EnsEventGroupIds.UI).ToBigEndianBytes(1));
            bytes.Add((byte)9);
            var length = (byte)6;
            bytes.Add(length);
            bytes.AddRange(((int)UiControlObjectIds.IsoStreamingVolume).ToBigEndianBytes(2));
            var flags = (byte)0;

            if(muted)
            {
                flags |= (byte)(1 << 0);
            }
            bytes.Add(flags);
            bytes.AddRange(PiccoloProtocolExtensions.ToBigEndianBytes(index, (byte)1));
            bytes.AddRange(PiccoloProtocolExtensions.ToBigEndianBytes(level, (byte)1));
            bytes.AddRange(PiccoloProtocolExtensions.ToBigEndianBytes(defaultValue, (byte)1));

			return bytes;
		}

        /// <summary>
        /// The object id is read without a count check, so input shorter than 5 bytes fails in the
        /// indexing before any of the defaulted fields are reached.
        /// </summary>
        public static (byte length, bool muted, byte index, byte level, byte defaultValue) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes[0] != (int)EnsEventGroupIds.UI)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes[1] != (Byte)SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            var length = bytes[2];
            if (bytes.GetUInt16(3) != (int)ObjectId)
            {
                throw new PiccoloProtocolCommandException("Unexpected objectId value");
            }
            // Fields past the end of the input read as 0 or false instead of throwing.
            var muted = bytes.Count >= 6 && (bytes[5] & 1 << 0) != 0;
            var index = bytes.Count < 7 ? (byte)0 : bytes[6];
            var level = bytes.Count < 8 ? (byte)0 : bytes[7];
            var defaultValue = bytes.Count < 9 ? (byte)0 : bytes[8];

            // The structure spans 3 header bytes plus the length. With a length of 6 it is 9
            // bytes, and anything after that is the remainder.
            if (bytes.Count > length + 3)
            {
                remainingBytes = bytes.SliceArray(length + 3, bytes.Count - (length + 3));
            }
            else
            {
                remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            }

            return (length, muted, index, level, defaultValue);
        }
        
		/// <summary>
		/// Argument bytes start at the length byte, so the object id sits at offset 1 and the full
		/// payload needs 7 bytes.
		/// </summary>
		public static bool CanDeserialize(IPiccoloEventNotification notification)
		{
			if (notification.GroupId != PiccoloEventGroupId.UserInterface)
			{
				return false;
			}

			if (notification.EventId != (Byte) SubcmdId)
			{
				return false;
			}

			if (notification.ArgumentBytes.Count < 7) // Header plus any non-strings in toplevel
			{
				return false;
			}

            // The 2-byte objectId value
            var objectId = notification.ArgumentBytes.GetUInt16(1);
			if (objectId != (int)ObjectId)
			{
				return false;
			}

			// This repeats the count check above, so it can never return false.
			if (notification.ArgumentBytes.Count < 7)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Requires all 9 bytes before the ids are compared, so FromBytes can read every field.
		/// </summary>
		public static bool CanDeserialize(IReadOnlyList<byte> bytes)
		{
			if (bytes.Count < 9) // Don't count toplevel strings
			{
				return false;
			}
			if (bytes[0] != (int)EnsEventGroupIds.UI)
			{
				return false;
			}
			if (bytes[1] != (Byte)SubcmdId)
			{
				return false;
			}

			// The object id follows the group, subcommand and length bytes, so it starts at offset
			// 3.
			var objectId = bytes.GetUInt16(3);
			if (objectId != (int)ObjectId)
			{
				return false;
			}

			return true;
		}

        public override string ToString()
        {
            var builder = new StringBuilder(nameof(UiIsoStreamingVolumeControlStateChangedV1Notification));
            builder.Append("(");
            builder.Append($"{nameof(SubcmdId)}: {SubcmdId}");
            builder.Append($", Length: {Length}");
            builder.Append($", ObjectId: {ObjectId}");
            builder.Append($", Muted: {Muted}");
            builder.Append($", Index: {Index}");
            builder.Append($", Level: {Level}");
            builder.Append($", DefaultValue: {DefaultValue}");
            builder.Append(")");
            return builder.ToString();
        }
        public static EnsEventGroupIds CmdId => EnsEventGroupIds.UI;
        public static Byte SubcmdId { get; } = 9;
        public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.IsoStreamingVolume;
    }
}
