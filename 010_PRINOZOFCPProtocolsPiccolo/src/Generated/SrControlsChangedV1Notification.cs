#pragma warning disable 1591
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	/// <summary>
	/// Contains the SrControlsChanged notification sent as above
	/// </summary>
	/// <remarks>
	/// - For Portable SR users with a Portable SR pump, indicates that the user has changed settings such that bolus can no longer be delivered immediately
	/// - For Portable SR users with a Portable SR pump, indicates that the user's previously existing bolus rate change has lapsed
	/// - For Home Auto SR users with a Home Auto SR pump, indicates that the user has changed settings such that Smart Bolus Reminder dialog will never show
	/// - For Home Auto SR users with a Home Auto SR pump, indicates that the user has started an SBR dialog that they will not complete
	/// </remarks>
	internal class SrControlsChangedV1Notification : ISrControlsChangedV1Notification
	{
		private readonly IReadOnlyList<byte> _rawBytes;
		
		/// <summary>
		/// _rawBytes keeps only this notification's own bytes, so GetBytes leaves out any trailing
		/// message.
		/// </summary>
		public SrControlsChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
		{
			var (length, inhibitSmartReminders, force) = FromBytes(rawBytes, out remainingBytes);
			
			_rawBytes = remainingBytes.Count > 0
			                 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset)
			                 : rawBytes;
			
			Length = length;
			InhibitSmartReminders = inhibitSmartReminders;
			Force = force;
			
			// Force is a byte, so this check can never fail.
			Force.ThrowIfOutOfBounds(nameof(Force), (byte)0, (byte)255);
		}
		
		public byte Length { get; }
		
		/// <summary>
		/// InhibitSmartReminders
		/// </summary>
		public bool InhibitSmartReminders { get; }
		
		/// <summary>
		/// Set when Force of Habit (SBR annotation) is turned off. The meaning of this field depends on the value of Inhibit Smart Reminders. If Inhibit Smart Reminders is 0, Force is the number of SBR annotations used. If Inhibit Smart Reminders is 1, Force indicates if an SBR annotation is in progress.
		/// </summary>
		public byte Force { get; }
		
		public IReadOnlyList<byte> GetBytes()
		{
			return _rawBytes;
		}

		public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.SmartReminders;
		public static byte SubcmdId { get; } = 2;
		
		public static IReadOnlyList<byte> ToBytes(bool inhibitSmartReminders, byte force)
		{
			var bytes = new List<byte>();
			
			// The frame is the group byte 17, then the event id 2, then a length byte, then the
			// length bytes of arguments.
			bytes.AddRange(17.ToBigEndianBytes(1));
			bytes.Add(2);
			
			
			byte length = 2;
			bytes.Add(length);
			
			byte inhibitSmartRemindersValue = 0;
			if (inhibitSmartReminders)
			{
				inhibitSmartRemindersValue |= 0b0000_0001;
			}
			bytes.Add(inhibitSmartRemindersValue);
			bytes.AddRange(force.ToBigEndianBytes(1));
			return bytes;
		}
		
		public static (byte length, bool inhibitSmartReminders, byte force) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			// bytes[0..2] are read without a count check, so callers should pass frames that
			// CanDeserialize(bytes) accepted.
			if (bytes[0] != 17)
			{
				throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			}
			if (bytes[1] != SubcmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
			}
			
			var length = bytes[2];
			// Missing argument bytes decode as false and 0 rather than throwing.
			var inhibitSmartReminders = (bytes.Count >= 4) && ((bytes[3] & 0b0000_0001) != 0);
			var force = bytes.Count < 5 ? (byte) 0 : bytes[4];
			// The body ends after the three header bytes plus the declared length. With length 2,
			// the next message starts at index 5.
			remainingBytes = bytes.Count <= length + 3
				? PiccoloProtocolExtensions.EmptyByteArray
				: bytes.SliceArray(length + 3, bytes.Count - (length + 3));
			
			return (
				length,
				inhibitSmartReminders,
				force
			);
		}

		public static bool CanDeserialize(IPiccoloEventNotification notification)
		{
			if (notification.GroupId != PiccoloEventGroupId.SmartReminders)
				return false;
			
			if (notification.EventId != SubcmdId)
				return false;
			
			// This overload needs only 3 argument bytes, while the raw-bytes overload below needs
			// 5.
			if (notification.ArgumentBytes.Count < 3)
				return false;

			return true;
		}

		public static bool CanDeserialize(IReadOnlyList<byte> bytes)
		{
			// Five bytes cover the header plus both the flags byte and the Force byte.
			if (bytes.Count < 5)
				return false;
			
			if (bytes[0] != 17)
				return false;
			
			if (bytes[1] != SubcmdId)
				return false;

			return true;
		}
		
		public override string ToString()
		{
			
			var sb = new StringBuilder(nameof(SrControlsChangedV1Notification) + "(");

			sb.Append($"SubcmdId: {SubcmdId}");
			sb.Append($", Length: {Length}");
			sb.Append($", InhibitSmartReminders: {InhibitSmartReminders}");
			sb.Append($", Force: {Force}");
			
			sb.Append(")");
			return sb.ToString();
		}
	}
}
