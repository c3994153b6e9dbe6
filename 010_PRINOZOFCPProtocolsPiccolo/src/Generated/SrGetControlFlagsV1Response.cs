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
	/// Contains response bytes returned from the SR_CONTROLS_RSP command
	/// </summary>
	/// <remarks>
	/// - Minimum 1 byte (empty)
	/// - Inhibit Smart Reminders (0: enable, 1: disable), and Force affect all Smart Reminders except Basal
	/// </remarks>
	internal class SrGetControlFlagsV1Response : ISrGetControlFlagsV1Response
	{
		private readonly ArraySegment<byte> _rawBytes;
		
		public SrGetControlFlagsV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
		{
			var (length, inhibitSmartReminders, force) = FromBytes(rawBytes, out remainingBytes);
			
			// When more data follows, _rawBytes is narrowed to this response's prefix in the same
			// array, from the segment's start up to where the remaining bytes begin.
			_rawBytes = remainingBytes.Count > 0
			                 ? new ArraySegment<byte>(rawBytes.Array!, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
			                 : rawBytes;
			
			Length = length;
			InhibitSmartReminders = inhibitSmartReminders;
			Force = force;
			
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
		
		public static IReadOnlyList<byte> ToBytes(bool inhibitSmartReminders, byte force)
		{
			var bytes = new List<byte>();
			
			
			// The length byte counts the bytes after it: the flags byte and Force.
			byte length = 2;
			bytes.Add(length);
			
			byte inhibitSmartRemindersValue = 0;
			if (inhibitSmartReminders)
			{
				inhibitSmartRemindersValue |= 0b0000_0001;
			}
			bytes.Add(inhibitSmartRemindersValue);
			bytes.AddRange(force.ToBigEndianBytes(1));
			
			// Pad up to the minimum length.
			if (bytes.Count < 1)
			{
				bytes.AddRange(new byte[1 - bytes.Count]);
			}
			
			return bytes;
		}
		
		public static (byte length, bool inhibitSmartReminders, byte force) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			if (bytes.Count < 1)
			{
				throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for SrGetControlFlagsV1");
			}
			var length = bytes.Array![bytes.Offset];
			
			// The length byte plus its declared length must all be present. For example, length 2
			// needs at least 3 bytes.
			if (bytes.Count < (length + 1))
			{
				throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for SrGetControlFlagsV1");
			}
			
			// Flags or Force that are absent, as when length is 0, decode as false and 0.
			var inhibitSmartReminders = (length >= 1) && ((bytes.Array![bytes.Offset + 1] & 0b0000_0001) != 0);
			var force = length < 2 ? (byte) 0 : (byte) bytes.Array![bytes.Offset + 2];
			// Max(1, …) makes the length byte always consumed. With length 2 the rest starts at
			// offset 3, and with length 0 it starts at offset 1.
			remainingBytes = bytes.Count <= Math.Max(1, length + 1)
				? PiccoloProtocolExtensions.EmptyByteArray
				: bytes.Skip(Math.Max(1, length + 1));
			
			return (
				length,
				inhibitSmartReminders,
				force
			);
		}

		public override string ToString()
		{
			
			var sb = new StringBuilder(nameof(SrGetControlFlagsV1Response) + "(");
			
			sb.Append($"Length: {Length}");
			sb.Append($", InhibitSmartReminders: {InhibitSmartReminders}");
			sb.Append($", Force: {Force}");
			sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
			sb.Append(")");
			
			return sb.ToString();
			
		}

		public IReadOnlyList<byte> GetBytes()
		{
			return _rawBytes;
		}
		
	}
}
