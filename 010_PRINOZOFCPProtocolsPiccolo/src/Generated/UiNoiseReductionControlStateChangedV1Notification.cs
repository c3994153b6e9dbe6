/*
 * Encodes and decodes packets for the Piccolo UI group: five notification types and two outgoing
 * commands. Each notification is parsed by its constructor through its static FromBytes, which
 * checks the leading id bytes, reads the fields and splits off any bytes past the declared length.
 * The notification keeps only its own bytes for GetBytes. CanDeserialize lets a caller test a
 * packet before building the type, and ToBytes writes the layout that FromBytes reads. Four
 * notifications share subcmd 0x09 and differ only in the 16-bit big-endian object id at offset 3.
 * The commands take their support flag from a capability set, build their bytes in CreateCommand
 * and pass them to the command processor.
 */
#pragma warning disable CS1591

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;


namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	/// <summary>
	/// Noise reduction state notification. Its packet layout is cmd byte, subcmd byte, length byte,
	/// 2-byte big-endian object id, a flags byte and a strength byte, so a full packet is 7 bytes.
	/// </summary>
	internal class UiNoiseReductionControlStateChangedV1Notification : IUiNoiseReductionControlStateChangedV1Notification
	{
		/// <summary>
		/// Holds only the bytes of this notification, with any following packet data removed, so
		/// GetBytes can return exactly what was parsed.
		/// </summary>
		private readonly IReadOnlyList<byte> _rawBytes;

		/// <summary>
		/// Parses rawBytes and returns through remainingBytes whatever follows this notification,
		/// so a caller can go on to decode the next packet in the same buffer.
		/// </summary>
		public UiNoiseReductionControlStateChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
		{
			// The length byte from FromBytes is thrown away here and not stored in Length.
			var (_, flags, strength) = FromBytes(rawBytes, out remainingBytes);

			// Takes remainingBytes.Offset as the number of bytes this notification used. When
			// trailing data exists, that prefix is copied into a new array. Otherwise rawBytes is
			// kept as given.
			_rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;

			Flags = flags;
			Strength = strength;

			Flags.ThrowIfOutOfBounds(nameof(Flags), (byte)0x00, (byte)0xFF);
		}

		public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.UI;
		public static byte SubcmdId { get; } = 0x09;
		/// <summary>
		/// The object id is what tells this notification apart from the other subcmd 0x09
		/// notifications in this group.
		/// </summary>
		public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.NoiseReductionControl;

		/// <summary>
		/// Size of the response command excluding CmdId, SubcmdId, and Length byte.
		/// </summary>
		public byte Length { get; }
		public byte Flags { get; }
		public MnrBnrNoiseReductionStrengthSettings Strength { get; }

		/// <summary>
		/// Returns the bytes stored by the constructor, not bytes rebuilt by ToBytes.
		/// </summary>
		public IReadOnlyList<byte> GetBytes() => _rawBytes;

		/// <summary>
		/// Builds a 7-byte packet. For example, flags 0x01 and strength 2 give 0x06, 0x09, 0x04,
		/// the two object id bytes, 0x01 and 0x02.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(byte flags, MnrBnrNoiseReductionStrengthSettings strength)
		{
			var bytes = new List<byte>();
			// Adding cmdId, subcmdId, and objectId as big-endian
			bytes.AddRange(6.ToBigEndianBytes(1));
			bytes.Add(SubcmdId);
			// Length of the rest of the packet is the length of the flags and the strength in bytes + the length of the objectId in bytes
			var numBytes = (byte)(1 + 1 + 2);
			bytes.Add(numBytes);
			bytes.AddRange(((int)ObjectId).ToBigEndianBytes(2));
			// Adding the remaining parameters as big-endian
			bytes.AddRange(flags.ToBigEndianBytes(1));
			// Strength is written as a whole byte, but FromBytes keeps only its low three bits. A
			// value of 9 would therefore read back as 1.
			bytes.AddRange(((int)strength).ToBigEndianBytes(1));
			return bytes;
		}

		/// <summary>
		/// Throws PiccoloProtocolCommandException when the cmd, subcmd or object id does not match.
		/// Indexes 0 to 4 are read without a count check, so fewer than 5 bytes raise an indexing
		/// error instead.
		/// </summary>
		public static (byte Length, byte Flags, MnrBnrNoiseReductionStrengthSettings Strength) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			if (bytes[0] != 0x06)
			{
				throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			}
			if (bytes[1] != SubcmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
			}
			// The length byte is not checked against the bytes actually present. It is used only
			// to find where the trailing bytes start.
			var numBytes = bytes[2];
			if ((int)ObjectId != bytes.GetUInt16(3, isBigEndian: true))
			{
				throw new PiccoloProtocolCommandException("Unexpected objectId value");
			}
			// When the packet ends early, flags and strength default to 0 and no exception is
			// thrown.
			var flags = bytes.Count >= 6 ? bytes[5] : (byte)0;
			// Masking with 0x0007 keeps bits 0 to 2, so a raw byte of 0x0A becomes strength 2.
			var strength = (MnrBnrNoiseReductionStrengthSettings)((ushort)(bytes.Count >= 7 ? bytes[6] : (byte)0) & 0x0007);

			// Whatever lies past index numBytes + 3 is returned. For example, 9 input bytes with a
			// length byte of 4 leave the last 2 bytes, starting at index 7. Otherwise the shared
			// empty array is returned.
			remainingBytes = bytes.Count > numBytes + 3 ? bytes.SliceArray(numBytes + 3, bytes.Count - numBytes - 3) : PiccoloProtocolExtensions.EmptyByteArray;

			return (numBytes, flags, strength);
		}

		/// <summary>
		/// Checks a notification that has already been split into group, event id and argument
		/// bytes. In the argument bytes the object id is read at offset 1, whereas the raw-byte
		/// overload reads it at offset 3.
		/// </summary>
		public static bool CanDeserialize(IPiccoloEventNotification notification)
		{
			if (notification.GroupId != PiccoloEventGroupId.UserInterface) { return false; }
			if (notification.EventId != SubcmdId) { return false; }
			// The count check comes before GetUInt16 so that reading the 2-byte object id at
			// offsets 1 and 2 cannot run past the end.
			if (notification.ArgumentBytes.Count < 5) { return false; }
			if ((int)ObjectId != notification.ArgumentBytes.GetUInt16(1, isBigEndian: true)) { return false; }
			if (notification.ArgumentBytes.Count < 5) { return false; }

			return true;
		}

		/// <summary>
		/// Checks the full packet form. Requiring 7 bytes ensures that FromBytes can read both the
		/// flags and the strength bytes.
		/// </summary>
		public static bool CanDeserialize(IReadOnlyList<byte> bytes)
		{
			if (bytes.Count < 7) { return false; }
			if (bytes[0] != 0x06) { return false; }
			if (bytes[1] != SubcmdId) { return false; }
			if ((int)ObjectId != bytes.GetUInt16(3, isBigEndian: true)) { return false; }

			return true;
		}

		/// <summary>
		/// Produces a readable summary for logging. It uses the static ids and the parsed property
		/// values.
		/// </summary>
		public override string ToString()
		{
			var sb = new StringBuilder(nameof(UiNoiseReductionControlStateChangedV1Notification) + "(");
			sb.Append($"SubcmdId: {SubcmdId}");
			sb.Append($", Length: {Length}");
			sb.Append($", ObjectId: {ObjectId}");
			sb.Append($", Flags: {Flags}");
			sb.Append($", Strength: {Strength}");
			sb.Append(")");

			return sb.ToString();
		}
	}


	/// <summary>
	/// The UI no-op command has no parameters. Its payload is just the cmd and subcmd bytes, with
	/// no length byte.
	/// </summary>
	internal class UiNoOpV1Command : IUiNoOpV1Command, IIsSupportedCommand
	{
		/// <summary>
		/// Capability flags bit index of this command.
		/// </summary>
		public const int CapabilityBitIndex = 0;

		/// <summary>
		/// Set once, from whether the capability set passed to the constructor contains
		/// CapabilityBitIndex. CreateCommand refuses to build when it is false.
		/// </summary>
		public bool IsSupported { get; }

		private readonly bool _isProgrammingLockRequired;
		private readonly IPiccoloCommandProcessor _commandProcessor;
		private readonly Common.Logging.ICategorizedLogger _logger;

		/// <param name="capabilities">Capability flags.</param>
		public UiNoOpV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, Common.Logging.ICategorizedLogger logger)
		{
			_commandProcessor = commandProcessor;
			_logger = logger;
			IsSupported = capabilities.Contains(CapabilityBitIndex);
		}

		/// <summary>
		/// ServiceId is cast to PiccoloServiceType when the command is created. CmdId and SubcmdId
		/// make up the two payload bytes.
		/// </summary>
		public static byte ServiceId { get; } = 0x02;
		public static byte CmdId { get; } = 0x12;
		public static byte SubcmdId { get; } = 0x00;


		/// <summary>
		/// CreateCommand runs first, so an unsupported command throws before the "Executing" log
		/// line and before anything reaches the processor.
		/// </summary>
		public Task NoOpAsync()
		{
			var command = CreateCommand();
			_logger?.Debug("Executing UiNoOpV1()");
			return _commandProcessor.ExecuteCommandAsync(command);
		}

		/// <summary>
		/// Wraps the ToBytes payload in an ExtendedPacketizationPiccoloCommandWithNullResponse. No
		/// response data is expected back.
		/// </summary>
		public IPiccoloCommand<Piccolo.Commands.INullResponse> CreateCommand()
		{
			if (!IsSupported)
			{
				throw new PiccoloProtocolCommandException($"Command not supported");
			}

			_logger?.Debug("Creating UiNoOpV1()");
			var commandBytes = ToBytes();
			return new Piccolo.Commands.Implementations.ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, commandBytes, _isProgrammingLockRequired);
		}

		/// <summary>
		/// Returns exactly two bytes, 0x12 and 0x00.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes()
		{
			var bytes = new List<byte>();
			// Adding cmdId and subcmdId
			bytes.Add(CmdId);
			bytes.Add(SubcmdId);
			return bytes;
		}

		/// <summary>
		/// Reads through bytes.Array at bytes.Offset, so index 0 means the first byte of the
		/// segment, not of the whole array.
		/// </summary>
		public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			if (bytes.Array[bytes.Offset] != CmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			}
			if (bytes.Array[bytes.Offset + 1] != SubcmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
			}

			// Everything after the two id bytes is returned as remaining. Exactly two bytes yield
			// the shared empty array.
			remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;

			return;
		}
	}


	/// <summary>
	/// Command that posts a local UI event. Its payload is cmd, subcmd, length, a flags byte and a
	/// 2-byte big-endian event id.
	/// </summary>
	internal class UiPostEventV1Command : IUiPostEventV1Command, IIsSupportedCommand
	{
		/// <summary>
		/// Capability flags bit index of this command.
		/// </summary>
		public const int CapabilityBitIndex = 5;

		public bool IsSupported { get; }

		private readonly bool _isProgrammingLockRequired;
		private readonly IPiccoloCommandProcessor _commandProcessor;
		private readonly Common.Logging.ICategorizedLogger _logger;

		/// <param name="capabilities">Capability flags.</param>
		public UiPostEventV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, Common.Logging.ICategorizedLogger logger)
		{
			_commandProcessor = commandProcessor;
			_logger = logger;
			IsSupported = capabilities.Contains(CapabilityBitIndex);
		}

		public static byte ServiceId { get; } = 0x02;
		public static byte CmdId { get; } = 0x12;
		public static byte SubcmdId { get; } = 0x05;


		/// <summary>
		/// Builds the command, logs the flags and event id, then hands the command to the
		/// processor. The returned task completes as the processor's task does.
		/// </summary>
		public Task PostEventAsync(UiPostEventV1Flags flags, LocalUiEvents eventId)
		{
			var command = CreateCommand(flags, eventId);
			_logger?.Debug($"Executing UiPostEventV1(flags: UiPostEventV1Flags.{flags}, eventId: LocalUiEvents.{eventId})");
			return _commandProcessor.ExecuteCommandAsync(command);
		}

		public IPiccoloCommand<Piccolo.Commands.INullResponse> CreateCommand(UiPostEventV1Flags flags, LocalUiEvents eventId)
		{
			if (!IsSupported)
			{
				throw new PiccoloProtocolCommandException($"Command not supported");
			}

			_logger?.Debug($"Creating UiPostEventV1(flags: UiPostEventV1Flags.{flags}, eventId: LocalUiEvents.{eventId})");
			var commandBytes = ToBytes(flags, eventId);
			return new Piccolo.Commands.Implementations.ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, commandBytes, _isProgrammingLockRequired);
		}

		/// <summary>
		/// With length 3 the payload is 6 bytes. For example, flags value 1 and event id 0x0102
		/// give 0x12, 0x05, 0x03, 0x01, 0x01, 0x02.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(UiPostEventV1Flags flags, LocalUiEvents eventId)
		{
			var bytes = new List<byte>();
			// Adding cmdId and subcmdId
			bytes.Add(CmdId);
			bytes.Add(SubcmdId);
			// Length of the rest of the packet is the length of the flags in bytes + the length of the eventId in bytes
			var numBytes = (byte)(1 + 2);
			bytes.Add(numBytes);
			// Adding the remaining parameters as big-endian
			bytes.AddRange(((int)flags).ToBigEndianBytes(1));
			bytes.AddRange(((int)eventId).ToBigEndianBytes(2));
			return bytes;
		}

		public static (byte Length, UiPostEventV1Flags Flags, LocalUiEvents EventId) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			if (bytes.Array[bytes.Offset] != CmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			}
			if (bytes.Array[bytes.Offset + 1] != SubcmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
			}
			// Only the low four bits of the length byte are used, so 0x13 would give a length of
			// 3.
			var numBytes = (byte)(bytes.Array[bytes.Offset + 2] & 0x0F);
			// Flags default to 0 when byte 3 is missing. The 0x000F mask keeps the low four bits,
			// so a raw 0x1F becomes 0x0F.
			var flags = (UiPostEventV1Flags)((ushort)(bytes.Count >= 4 ? bytes.Array[bytes.Offset + 3] : (byte)0) & 0x000F);
			// The segment is cast to IReadOnlyList here, so index 4 counts from the segment start,
			// as the Array+Offset reads above do. Fewer than 6 bytes give event id 0.
			var eventId = (LocalUiEvents)(bytes.Count >= 6 ? (int)((IReadOnlyList<byte>)bytes).GetUInt16(4, isBigEndian: true) : 0);

			// Any bytes past numBytes + 3 are returned as remaining. With the usual length of 3,
			// anything after the sixth byte is remaining.
			remainingBytes = bytes.Count > numBytes + 3 ? bytes.Skip(numBytes + 3) : PiccoloProtocolExtensions.EmptyByteArray;

			return (numBytes, flags, eventId);
		}
	}


	/// <summary>
	/// Power state notification. Its packet is cmd, subcmd, length, 2-byte object id and one packed
	/// flags byte, 6 bytes in all.
	/// </summary>
	internal class UiPowerControlStateChangedV1Notification : IUiPowerControlStateChangedV1Notification
	{
		private readonly IReadOnlyList<byte> _rawBytes;

		public UiPowerControlStateChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
		{
			var (_, poweredOff, airplaneMode) = FromBytes(rawBytes, out remainingBytes);

			// As in the other notifications, the consumed prefix is copied out when trailing data
			// exists.
			_rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;

			PoweredOff = poweredOff;
			AirplaneMode = airplaneMode;
		}

		public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.UI;
		public static byte SubcmdId { get; } = 0x09;
		public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.PowerControl;

		/// <summary>
		/// Size of the response command excluding CmdId, SubcmdId, and Length byte.
		/// </summary>
		public byte Length { get; }
		public bool PoweredOff { get; }
		public bool AirplaneMode { get; }

		public IReadOnlyList<byte> GetBytes() => _rawBytes;

		/// <summary>
		/// Packs both booleans into one byte. For example, poweredOff true and airplaneMode true
		/// give flags 0x03 and the packet 0x06, 0x09, 0x03, object id hi, object id lo, 0x03.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(bool poweredOff, bool airplaneMode)
		{
			var bytes = new List<byte>();
			// Adding cmdId, subcmdId, and objectId as big-endian
			bytes.AddRange(6.ToBigEndianBytes(1));
			bytes.Add(SubcmdId);
			// Length of the rest of the packet is the length of the flags in bytes + the length of the objectId in bytes
			var numBytes = (byte)(1 + 2);
			bytes.Add(numBytes);
			bytes.AddRange(((int)ObjectId).ToBigEndianBytes(2));
			// Adding the remaining parameters as a packed flags byte
			byte flags = 0x00;
			if (poweredOff) { flags |= 0x01; }
			if (airplaneMode) { flags |= 0x02; }
			bytes.Add(flags);
			return bytes;
		}

		public static (byte Length, bool PoweredOff, bool AirplaneMode) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			if (bytes[0] != 0x06)
			{
				throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			}
			if (bytes[1] != SubcmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
			}
			var numBytes = bytes[2];
			if ((int)ObjectId != bytes.GetUInt16(3, isBigEndian: true))
			{
				throw new PiccoloProtocolCommandException("Unexpected objectId value");
			}
			// When byte 5 is missing, both values read as false instead of raising an error.
			var poweredOff = bytes.Count >= 6 && (bytes[5] & 0b00000001) != 0;
			var airplaneMode = bytes.Count >= 6 && (bytes[5] & 0b00000010) != 0;

			remainingBytes = bytes.Count > numBytes + 3 ? bytes.SliceArray(numBytes + 3, bytes.Count - numBytes - 3) : PiccoloProtocolExtensions.EmptyByteArray;

			return (numBytes, poweredOff, airplaneMode);
		}

		/// <summary>
		/// In the argument bytes the 4-byte minimum covers the object id at offsets 1 and 2 plus
		/// the flags byte.
		/// </summary>
		public static bool CanDeserialize(IPiccoloEventNotification notification)
		{
			if (notification.GroupId != PiccoloEventGroupId.UserInterface) { return false; }
			if (notification.EventId != SubcmdId) { return false; }
			if (notification.ArgumentBytes.Count < 4) { return false; }
			if ((int)ObjectId != notification.ArgumentBytes.GetUInt16(1, isBigEndian: true)) { return false; }
			if (notification.ArgumentBytes.Count < 4) { return false; }

			return true;
		}

		/// <summary>
		/// The 6-byte minimum matches the full packet that ToBytes writes.
		/// </summary>
		public static bool CanDeserialize(IReadOnlyList<byte> bytes)
		{
			if (bytes.Count < 6) { return false; }
			if (bytes[0] != 0x06) { return false; }
			if (bytes[1] != SubcmdId) { return false; }
			if ((int)ObjectId != bytes.GetUInt16(3, isBigEndian: true)) { return false; }

			return true;
		}

		public override string ToString()
		{
			var sb = new StringBuilder(nameof(UiPowerControlStateChangedV1Notification) + "(");
			sb.Append($"SubcmdId: {SubcmdId}");
			sb.Append($", Length: {Length}");
			sb.Append($", ObjectId: {ObjectId}");
			sb.Append($", PoweredOff: {PoweredOff}");
			sb.Append($", AirplaneMode: {AirplaneMode}");
			sb.Append(")");

			return sb.ToString();
		}
	}


	/// <summary>
	/// PVA control state notification. It has the same 6-byte layout as the power notification, but
	/// its single flags byte is exposed raw instead of as booleans.
	/// </summary>
	internal class UiPvaControlStateChangedV1Notification : IUiPvaControlStateChangedV1Notification
	{
		private readonly IReadOnlyList<byte> _rawBytes;

		public UiPvaControlStateChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
		{
			// FromBytes returns only the flags byte. The length byte it reads is not passed back.
			var flags = FromBytes(rawBytes, out remainingBytes);

			_rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;

			Flags = flags;

			Flags.ThrowIfOutOfBounds(nameof(Flags), (byte)0x00, (byte)0xFF);
		}

		public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.UI;
		public static byte SubcmdId { get; } = 0x09;
		public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.PvaControl;

		/// <summary>
		/// Size of the response command excluding CmdId, SubcmdId, and Length byte.
		/// </summary>
		public byte Length { get; }
		public byte Flags { get; }

		public IReadOnlyList<byte> GetBytes() => _rawBytes;

		/// <summary>
		/// With a flags value of 0x05, for example, this writes 0x06, 0x09, 0x03, the object id
		/// bytes and 0x05.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(byte flags)
		{
			var bytes = new List<byte>();
			// Adding cmdId, subcmdId, and objectId as big-endian
			bytes.AddRange(6.ToBigEndianBytes(1));
			bytes.Add(SubcmdId);
			// Length of the rest of the packet is the length of the flags in bytes + the length of the objectId in bytes
			var numBytes = (byte)(1 + 2);
			bytes.Add(numBytes);
			bytes.AddRange(((int)ObjectId).ToBigEndianBytes(2));
			// Adding the remaining parameters as big-endian
			bytes.AddRange(flags.ToBigEndianBytes(1));
			return bytes;
		}

		/// <summary>
		/// The validation order is cmd byte, subcmd byte, then object id. The first mismatch throws
		/// and the later checks are skipped.
		/// </summary>
		public static byte FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			if (bytes[0] != 0x06)
			{
				throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			}
			if (bytes[1] != SubcmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
			}
			var numBytes = bytes[2];
			if ((int)ObjectId != bytes.GetUInt16(3, isBigEndian: true))
			{
				throw new PiccoloProtocolCommandException("Unexpected objectId value");
			}
			// A packet that ends after the object id gives flags 0.
			var flags = bytes.Count >= 6 ? bytes[5] : (byte)0;

			remainingBytes = bytes.Count > numBytes + 3 ? bytes.SliceArray(numBytes + 3, bytes.Count - numBytes - 3) : PiccoloProtocolExtensions.EmptyByteArray;

			return flags;
		}

		/// <summary>
		/// Matches on user-interface group, event id 0x09 and this object id.
		/// </summary>
		public static bool CanDeserialize(IPiccoloEventNotification notification)
		{
			if (notification.GroupId != PiccoloEventGroupId.UserInterface) { return false; }
			if (notification.EventId != SubcmdId) { return false; }
			if (notification.ArgumentBytes.Count < 4) { return false; }
			if ((int)ObjectId != notification.ArgumentBytes.GetUInt16(1, isBigEndian: true)) { return false; }
			if (notification.ArgumentBytes.Count < 4) { return false; }

			return true;
		}

		public static bool CanDeserialize(IReadOnlyList<byte> bytes)
		{
			if (bytes.Count < 6) { return false; }
			if (bytes[0] != 0x06) { return false; }
			if (bytes[1] != SubcmdId) { return false; }
			if ((int)ObjectId != bytes.GetUInt16(3, isBigEndian: true)) { return false; }

			return true;
		}

		public override string ToString()
		{
			var sb = new StringBuilder(nameof(UiPvaControlStateChangedV1Notification) + "(");
			sb.Append($"SubcmdId: {SubcmdId}");
			sb.Append($", Length: {Length}");
			sb.Append($", ObjectId: {ObjectId}");
			sb.Append($", Flags: {Flags}");
			sb.Append(")");

			return sb.ToString();
		}
	}


	/// <summary>
	/// PVA request notification with no fields. It uses its own subcmd 0x0B and carries no object
	/// id.
	/// </summary>
	internal class UiPvaRequestTriggeredV1Notification : IUiPvaRequestTriggeredV1Notification
	{
		private readonly IReadOnlyList<byte> _rawBytes;

		public UiPvaRequestTriggeredV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
		{
			// Called only to validate the id bytes and to split off any trailing data. There are
			// no fields to store.
			FromBytes(rawBytes, out remainingBytes);

			_rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;
		}

		public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.UI;
		public static byte SubcmdId { get; } = 0x0B;

		/// <summary>
		/// Size of the response command excluding CmdId, SubcmdId, and Length byte.
		/// </summary>
		public byte Length { get; }

		public IReadOnlyList<byte> GetBytes() => _rawBytes;

		/// <summary>
		/// Always produces the 3 bytes 0x06, 0x0B, 0x00.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes()
		{
			var bytes = new List<byte>();
			// Adding cmdId and subcmdId as big-endian
			bytes.AddRange(6.ToBigEndianBytes(1));
			bytes.Add(SubcmdId);
			// The packet carries no parameters, so the length of the rest of the packet is zero
			var numBytes = (byte)0;
			bytes.Add(numBytes);
			return bytes;
		}

		/// <summary>
		/// Needs at least 3 bytes, because index 2 is read without a count check.
		/// </summary>
		public static void FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			if (bytes[0] != 0x06)
			{
				throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			}
			if (bytes[1] != SubcmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
			}
			var numBytes = bytes[2];

			// With a length byte of 0, remaining starts at index 3. A 5-byte input therefore
			// leaves its last 2 bytes.
			remainingBytes = bytes.Count > numBytes + 3 ? bytes.SliceArray(numBytes + 3, bytes.Count - numBytes - 3) : PiccoloProtocolExtensions.EmptyByteArray;

			return;
		}

		/// <summary>
		/// One argument byte is enough, since there is no object id to check.
		/// </summary>
		public static bool CanDeserialize(IPiccoloEventNotification notification)
		{
			if (notification.GroupId != PiccoloEventGroupId.UserInterface) { return false; }
			if (notification.EventId != SubcmdId) { return false; }
			if (notification.ArgumentBytes.Count < 1) { return false; }

			return true;
		}

		public static bool CanDeserialize(IReadOnlyList<byte> bytes)
		{
			// The 3-byte minimum covers cmd, subcmd and length.
			if (bytes.Count < 3) { return false; }
			if (bytes[0] != 0x06) { return false; }
			if (bytes[1] != SubcmdId) { return false; }

			return true;
		}

		public override string ToString()
		{
			var sb = new StringBuilder(nameof(UiPvaRequestTriggeredV1Notification) + "(");
			sb.Append($"SubcmdId: {SubcmdId}");
			sb.Append($", Length: {Length}");
			sb.Append(")");

			return sb.ToString();
		}
	}


	/// <summary>
	/// Self-check control state notification. It has the same 6-byte layout and raw flags byte as
	/// the PVA control notification and differs only in object id.
	/// </summary>
	internal class UiSelfCheckControlStateChangedV1Notification : IUiSelfCheckControlStateChangedV1Notification
	{
		private readonly IReadOnlyList<byte> _rawBytes;

		public UiSelfCheckControlStateChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
		{
			var flags = FromBytes(rawBytes, out remainingBytes);

			_rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Take(remainingBytes.Offset).ToArray(), 0, remainingBytes.Offset) : rawBytes;

			Flags = flags;

			Flags.ThrowIfOutOfBounds(nameof(Flags), (byte)0x00, (byte)0xFF);
		}

		public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.UI;
		public static byte SubcmdId { get; } = 0x09;
		public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.SelfCheckControl;

		/// <summary>
		/// Size of the response command excluding CmdId, SubcmdId, and Length byte.
		/// </summary>
		public byte Length { get; }
		public byte Flags { get; }

		public IReadOnlyList<byte> GetBytes() => _rawBytes;

		/// <summary>
		/// Writes cmd, subcmd, length 3, the 2-byte object id and the flags byte.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(byte flags)
		{
			var bytes = new List<byte>();
			// Adding cmdId, subcmdId, and objectId as big-endian
			bytes.AddRange(6.ToBigEndianBytes(1));
			bytes.Add(SubcmdId);
			// Length of the rest of the packet is the length of the flags in bytes + the length of the objectId in bytes
			var numBytes = (byte)(1 + 2);
			bytes.Add(numBytes);
			bytes.AddRange(((int)ObjectId).ToBigEndianBytes(2));
			// Adding the remaining parameters as big-endian
			bytes.AddRange(flags.ToBigEndianBytes(1));
			return bytes;
		}

		/// <summary>
		/// Throws on a wrong cmd, subcmd or object id. A missing flags byte reads as 0, and any
		/// data past index numBytes + 3 is returned as remaining.
		/// </summary>
		public static byte FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			if (bytes[0] != 0x06)
			{
				throw new PiccoloProtocolCommandException("Unexpected cmdId value");
			}
			if (bytes[1] != SubcmdId)
			{
				throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
			}
			var numBytes = bytes[2];
			if ((int)ObjectId != bytes.GetUInt16(3, isBigEndian: true))
			{
				throw new PiccoloProtocolCommandException("Unexpected objectId value");
			}
			var flags = bytes.Count >= 6 ? bytes[5] : (byte)0;

			remainingBytes = bytes.Count > numBytes + 3 ? bytes.SliceArray(numBytes + 3, bytes.Count - numBytes - 3) : PiccoloProtocolExtensions.EmptyByteArray;

			return flags;
		}

		/// <summary>
		/// Argument bytes must hold at least 4 bytes, with this object id at offsets 1 and 2.
		/// </summary>
		public static bool CanDeserialize(IPiccoloEventNotification notification)
		{
			if (notification.GroupId != PiccoloEventGroupId.UserInterface) { return false; }
			if (notification.EventId != SubcmdId) { return false; }
			if (notification.ArgumentBytes.Count < 4) { return false; }
			if ((int)ObjectId != notification.ArgumentBytes.GetUInt16(1, isBigEndian: true)) { return false; }
			if (notification.ArgumentBytes.Count < 4) { return false; }

			return true;
		}

		/// <summary>
		/// Requires the full 6-byte packet and the matching ids before the constructor is used.
		/// </summary>
		public static bool CanDeserialize(IReadOnlyList<byte> bytes)
		{
			if (bytes.Count < 6) { return false; }
			if (bytes[0] != 0x06) { return false; }
			if (bytes[1] != SubcmdId) { return false; }
			if ((int)ObjectId != bytes.GetUInt16(3, isBigEndian: true)) { return false; }

			return true;
		}

		/// <summary>
		/// Lists the subcmd, length, object id and flags for log output.
		/// </summary>
		public override string ToString()
		{
			var sb = new StringBuilder(nameof(UiSelfCheckControlStateChangedV1Notification) + "(");
			sb.Append($"SubcmdId: {SubcmdId}");
			sb.Append($", Length: {Length}");
			sb.Append($", ObjectId: {ObjectId}");
			sb.Append($", Flags: {Flags}");
			sb.Append(")");

			return sb.ToString();
		}
	}
}
