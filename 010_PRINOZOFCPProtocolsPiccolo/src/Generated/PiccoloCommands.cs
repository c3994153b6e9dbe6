/*
 * Builds and parses the byte parameter blocks for several IMU-related Piccolo commands and one IMU
 * notification. Each command class reads a capability bit from the set passed to its constructor.
 * Its static ToBytes encodes the arguments into a list that starts with CmdId and SubcmdId, and
 * CreateCommand wraps that list in an extended packetization command for the injected processor to
 * send. The static FromBytes methods reverse ToBytes on an ArraySegment and hand back any trailing
 * bytes through remainingBytes, so a caller can keep parsing what follows. The notification class
 * is built from received bytes: it keeps only the bytes it consumed and exposes the decoded flags.
 * Only the respiratory-rate command decodes a reply, a one-byte request id; the others use a null
 * response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

using static PRINOZO.Common.Extensions.System.ReadOnlyListExtensions;
using static PRINOZO.Common.Extensions.System.IntExtensions;
using static PRINOZO.Common.Logging.ExtendCategorizedLogger;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	#region IMU_SET_CONTROL_FLAGS_V1a

    /// <summary>
    /// Implementation of IMU_SET_CONTROL_FLAGS_V1a Piccolo command
    /// using the ExtendedReplyHeader and ExtendedPacketization mapping
	/// </summary>
    internal class ImuSetControlFlagsV1aCommand : IImuSetControlFlagsV1aCommand, IIsSupportedCommand
    {
		#region Public static metadata.

    	// mobile capability bit index 12
		public const int CapabilityBitIndex = 12;
    
        /// <summary>
        /// ServiceId is cast to PiccoloServiceType when the command is built, while CmdId and
        /// SubcmdId become the first two bytes of the parameter block. The V1 class below uses the
        /// same three values, so the two classes differ only in payload layout and in which
        /// capability bit enables them.
        /// </summary>
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 21;
        public static byte SubcmdId { get; } = 4;
        #endregion
        
		#region Instance fields, constructors & public members.

		/// <summary>
		/// Receives every command this instance builds through the execute method; CreateCommand
		/// alone does not send anything.
		/// </summary>
		private readonly IPiccoloCommandProcessor _commandProcessor;

		private readonly ICategorizedLogger _logger;
    	
		/// <summary>
		/// Fixed at construction from the capability set and checked by CreateCommand on every
		/// call, so a later change to the set is not seen by this instance.
		/// </summary>
		public bool IsSupported { get; }
		
		/// <summary>
		/// Passed unchanged into every command this class creates.
		/// </summary>
		private readonly bool _isProgrammingLockRequired = true;

        public ImuSetControlFlagsV1aCommand(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
			_commandProcessor = commandProcessor;

			_logger = logger;

			// True only when the set contains bit index 12; capabilities must be non-null because
			// Contains is called on it directly.
			IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

		/// <summary>
		/// Executes IMU_SET_CONTROL_FLAGS_V1a command.
		/// This method does not provide access to the response header (responder ID/message number).
		/// </summary>
		public Task SetControlFlagsAsync(bool setBitsToOne, ImuSetControlFlagsV1aControlFlags controlFlags)
		{
            // CreateCommand runs before the log line, and because this method is not async, an
            // unsupported command throws straight to the caller instead of returning a faulted
            // task.
            var command = CreateCommand(setBitsToOne, controlFlags);
            _logger?.Debug($"Executing ImuSetControlFlagsV1a(setBitsToOne: {setBitsToOne}, controlFlags: ImuSetControlFlagsV1aControlFlags.{controlFlags})");
			// CancellationToken.None is passed, so the wait for the device cannot be cancelled
			// through this method.
			return _commandProcessor.ExecuteCommandAsync(command, CancellationToken.None);
		}

		/// <summary>
		/// Creates IMU_SET_CONTROL_FLAGS_V1a Piccolo command.
		/// </summary>
        /// <returns>IMU_SET_CONTROL_FLAGS_V1a Piccolo command</returns>
		public IPiccoloCommand<INullResponse> CreateCommand(bool setBitsToOne, ImuSetControlFlagsV1aControlFlags controlFlags)
		{
			// The support check comes first, so nothing is logged or encoded for an unsupported
			// command.
			if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");

            _logger?.Debug($"Creating ImuSetControlFlagsV1a(setBitsToOne: {setBitsToOne}, controlFlags: ImuSetControlFlagsV1aControlFlags.{controlFlags})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
				(PiccoloServiceType)ServiceId,
				ToBytes(setBitsToOne, controlFlags),
				_isProgrammingLockRequired);
		}

		#endregion

		#region `Encoding/Decoding methods.
		
		/// <summary>
		/// Creates parameter block for IMU_SET_CONTROL_FLAGS_V1a command.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(bool setBitsToOne, ImuSetControlFlagsV1aControlFlags controlFlags)
		{
			// Example: setBitsToOne true gives 21, 4, 3, 1 followed by the two control flag bytes,
			// six bytes in all.
			var result = new List<byte> { CmdId, SubcmdId };

			// The length byte counts the bytes after it: one flags byte plus two control flag
			// bytes.
			byte length = 3;
			result.Add(length);

			byte flags = 0;
			// setBitsToOne occupies bit 0 of the flags byte; the other seven bits stay zero.
			if (setBitsToOne) flags |= 1 << 0;
			result.Add(flags);

			// The enum is widened to int and only the two bytes produced by ToBigEndianBytes(2)
			// are appended.
			result.AddRange(((int)controlFlags).ToBigEndianBytes(2));
        
			return result;
		}
		
		/// <summary>
		/// Extract parameters from bytes returned by IMU_SET_CONTROL_FLAGS_V1a command.
		/// </summary>
		public static (byte length, bool setBitsToOne, ImuSetControlFlagsV1aControlFlags controlFlags) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
            // The first two bytes must match CmdId and SubcmdId or a
            // PiccoloProtocolCommandException is thrown; all reads go through Array plus Offset,
            // so positions are relative to the start of the segment.
            if (bytes.Array[bytes.Offset + 0] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");

			// Only the low four bits are kept: a byte of 0x13 yields length 3.
			byte length = (byte)(bytes.Array[bytes.Offset + 2] & 15);

			// A block shorter than four bytes decodes setBitsToOne as false rather than throwing.
			bool setBitsToOne = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & (1 << 0)) != 0;

			// Control flags are read with GetUInt16 at offset 4 only when at least six bytes are
			// present; otherwise they decode as zero.
			var controlFlags = (ImuSetControlFlagsV1aControlFlags)(bytes.Count >= 6 ? bytes.GetUInt16(4) : 0);

			// Trailing bytes begin after the three header bytes plus length: a nine-byte segment
			// with length 3 returns its last three bytes. If nothing follows, the shared empty
			// array is returned.
			remainingBytes = bytes.Count > length + 3
				? bytes.Skip(length + 3)
				: PiccoloProtocolExtensions.EmptyByteArray;

			return (length, setBitsToOne, controlFlags);
		}
		
		#endregion
	}
	#endregion
	#region IMU_SET_CONTROL_FLAGS_V1

    /// <summary>
    /// Implementation of IMU_SET_CONTROL_FLAGS_V1 Piccolo command
    /// using the ExtendedReplyHeader and ExtendedPacketization mapping
	/// </summary>
    internal class ImuSetControlFlagsV1Command : IImuSetControlFlagsV1Command, IIsSupportedCommand
    {
		#region Public static metadata.

    	// mobile capability bit index 4
		public const int CapabilityBitIndex = 4;
    
        /// <summary>
        /// Same service, command and sub-command bytes as the V1a class; this class is enabled by
        /// capability bit 4 and carries a one-byte control flag field followed by force.
        /// </summary>
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 21;
        public static byte SubcmdId { get; } = 4;
        #endregion
        
		#region Instance fields, constructors & public members.

		private readonly IPiccoloCommandProcessor _commandProcessor;

		private readonly ICategorizedLogger _logger;
    	
		public bool IsSupported { get; }
		
		private readonly bool _isProgrammingLockRequired = true;

        public ImuSetControlFlagsV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
			_commandProcessor = commandProcessor;

			_logger = logger;

			IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

		/// <summary>
		/// Executes IMU_SET_CONTROL_FLAGS_V1 command.
		/// This method does not provide access to the response header (responder ID/message number).
		/// </summary>
		public Task SetControlFlagsAsync(bool setBitsToOne, ImuSetControlFlagsV1ControlFlags controlFlags, byte force = 0)
		{
            // force defaults to 0 when the caller omits it, and that value is still written into
            // the block.
            var command = CreateCommand(setBitsToOne, controlFlags, force);
            _logger?.Debug($"Executing ImuSetControlFlagsV1(setBitsToOne: {setBitsToOne}, controlFlags: ImuSetControlFlagsV1ControlFlags.{controlFlags}, force: {force})");
			return _commandProcessor.ExecuteCommandAsync(command, CancellationToken.None);
		}

		/// <summary>
		/// Creates IMU_SET_CONTROL_FLAGS_V1 Piccolo command.
		/// </summary>
        /// <returns>IMU_SET_CONTROL_FLAGS_V1 Piccolo command</returns>
		public IPiccoloCommand<INullResponse> CreateCommand(bool setBitsToOne, ImuSetControlFlagsV1ControlFlags controlFlags, byte force = 0)
		{
			if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
			
			// The bounds span the whole byte range, so every force value passes this check.
			force.ThrowIfOutOfBounds(nameof(force), (byte)0, (byte)255);

            _logger?.Debug($"Creating ImuSetControlFlagsV1(setBitsToOne: {setBitsToOne}, controlFlags: ImuSetControlFlagsV1ControlFlags.{controlFlags}, force: {force})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
				(PiccoloServiceType)ServiceId,
				ToBytes(setBitsToOne, controlFlags, force),
				_isProgrammingLockRequired);
		}

		#endregion

		#region `Encoding/Decoding methods.
		
		/// <summary>
		/// Creates parameter block for IMU_SET_CONTROL_FLAGS_V1 command.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(bool setBitsToOne, ImuSetControlFlagsV1ControlFlags controlFlags, byte force)
		{
			// Example: setBitsToOne false, controlFlags 2 and force 5 give 21, 4, 3, 0, 2, 5.
			var result = new List<byte> { CmdId, SubcmdId };

			// Three bytes follow the length: flags, control flags and force.
			byte length = 3;
			result.Add(length);

			byte flags = 0;
			if (setBitsToOne) flags |= 1 << 0;
			result.Add(flags);

			// Here the control flags take a single byte, unlike the two bytes in the V1a layout.
			result.AddRange(((int)controlFlags).ToBigEndianBytes(1));

			result.AddRange(force.ToBigEndianBytes(1));
        
			return result;
		}
		
		/// <summary>
		/// Extract parameters from bytes returned by IMU_SET_CONTROL_FLAGS_V1 command.
		/// </summary>
		public static (byte length, bool setBitsToOne, ImuSetControlFlagsV1ControlFlags controlFlags, byte force) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
            if (bytes.Array[bytes.Offset + 0] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");

			// Masked to the low four bits, as in the V1a decoder.
			byte length = (byte)(bytes.Array[bytes.Offset + 2] & 15);

			bool setBitsToOne = bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & (1 << 0)) != 0;

			// Each field after the header is read only if the segment reaches it; a missing field
			// decodes as zero or false instead of throwing.
			var controlFlags = (ImuSetControlFlagsV1ControlFlags)(bytes.Count >= 5 ? bytes.Array[bytes.Offset + 4] : 0);

			byte force = bytes.Count < 6 ? (byte)0 : bytes.Array[bytes.Offset + 5];

			// Consumed size is the three header bytes plus length, so a six-byte block with length
			// 3 leaves the shared empty array.
			remainingBytes = bytes.Count > length + 3
				? bytes.Skip(length + 3)
				: PiccoloProtocolExtensions.EmptyByteArray;

			return (length, setBitsToOne, controlFlags, force);
		}
		
		#endregion
	}
	#endregion
	#region IMU_SET_TEST_MODE_V1

    /// <summary>
    /// Implementation of IMU_SET_TEST_MODE_V1 Piccolo command
    /// using the ExtendedReplyHeader and ExtendedPacketization mapping
	/// </summary>
    internal class ImuSetTestModeV1Command : IImuSetTestModeV1Command, IIsSupportedCommand
    {
		#region Public static metadata.

    	// mobile capability bit index 5
		public const int CapabilityBitIndex = 5;
    
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 21;
        /// <summary>
        /// Sub-command 5 separates this command from the control flag commands that share service 2
        /// and command 21.
        /// </summary>
        public static byte SubcmdId { get; } = 5;
        #endregion
        
		#region Instance fields, constructors & public members.

		private readonly IPiccoloCommandProcessor _commandProcessor;

		private readonly ICategorizedLogger _logger;
    	
		public bool IsSupported { get; }
		
		private readonly bool _isProgrammingLockRequired = true;

        public ImuSetTestModeV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
			_commandProcessor = commandProcessor;

			_logger = logger;

			IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

		/// <summary>
		/// Executes IMU_SET_TEST_MODE_V1 command.
		/// This method does not provide access to the response header (responder ID/message number).
		/// </summary>
		public Task SetTestModeAsync(
			ImuTestModes accelerometerMode,
			ImuTestModes gyroscopeMode,
			ImuOutputDataRates accelerometerDataRate,
			ImuOutputDataRates gyroscopeDataRate,
			ImuHighPerformanceModes accelerometerHighPerformanceMode,
			ImuHighPerformanceModes gyroscopeHighPerformanceMode,
			ImuAccelerometerFullScales accelerometerFullScale,
			ImuGyroscopeFullScales gyroscopeFullScale)
		{
            // Creation precedes logging, so an unsupported command throws before anything is
            // logged or sent.
            var command = CreateCommand(
				accelerometerMode,
				gyroscopeMode,
				accelerometerDataRate,
				gyroscopeDataRate,
				accelerometerHighPerformanceMode,
				gyroscopeHighPerformanceMode,
				accelerometerFullScale,
				gyroscopeFullScale);
            _logger?.Debug($"Executing ImuSetTestModeV1(accelerometerMode: ImuTestModes.{accelerometerMode}, gyroscopeMode: ImuTestModes.{gyroscopeMode}, accelerometerDataRate: ImuOutputDataRates.{accelerometerDataRate}, gyroscopeDataRate: ImuOutputDataRates.{gyroscopeDataRate}, accelerometerHighPerformanceMode: ImuHighPerformanceModes.{accelerometerHighPerformanceMode}, gyroscopeHighPerformanceMode: ImuHighPerformanceModes.{gyroscopeHighPerformanceMode}, accelerometerFullScale: ImuAccelerometerFullScales.{accelerometerFullScale}, gyroscopeFullScale: ImuGyroscopeFullScales.{gyroscopeFullScale})");

			return _commandProcessor.ExecuteCommandAsync(command, CancellationToken.None);
		}

		/// <summary>
		/// Creates IMU_SET_TEST_MODE_V1 Piccolo command.
		/// </summary>
        /// <returns>IMU_SET_TEST_MODE_V1 Piccolo command</returns>
		public IPiccoloCommand<INullResponse> CreateCommand(
			ImuTestModes accelerometerMode,
			ImuTestModes gyroscopeMode,
			ImuOutputDataRates accelerometerDataRate,
			ImuOutputDataRates gyroscopeDataRate,
			ImuHighPerformanceModes accelerometerHighPerformanceMode,
			ImuHighPerformanceModes gyroscopeHighPerformanceMode,
			ImuAccelerometerFullScales accelerometerFullScale,
			ImuGyroscopeFullScales gyroscopeFullScale)
		{
			if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");

            _logger?.Debug($"Creating ImuSetTestModeV1(accelerometerMode: ImuTestModes.{accelerometerMode}, gyroscopeMode: ImuTestModes.{gyroscopeMode}, accelerometerDataRate: ImuOutputDataRates.{accelerometerDataRate}, gyroscopeDataRate: ImuOutputDataRates.{gyroscopeDataRate}, accelerometerHighPerformanceMode: ImuHighPerformanceModes.{accelerometerHighPerformanceMode}, gyroscopeHighPerformanceMode: ImuHighPerformanceModes.{gyroscopeHighPerformanceMode}, accelerometerFullScale: ImuAccelerometerFullScales.{accelerometerFullScale}, gyroscopeFullScale: ImuGyroscopeFullScales.{gyroscopeFullScale})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
				(PiccoloServiceType)ServiceId,
				ToBytes(
					accelerometerMode,
					gyroscopeMode,
					accelerometerDataRate,
					gyroscopeDataRate,
					accelerometerHighPerformanceMode,
					gyroscopeHighPerformanceMode,
					accelerometerFullScale,
					gyroscopeFullScale),
				_isProgrammingLockRequired);
		}

		#endregion

		#region `Encoding/Decoding methods.
		
		/// <summary>
		/// Creates parameter block for IMU_SET_TEST_MODE_V1 command.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(
			ImuTestModes accelerometerMode,
			ImuTestModes gyroscopeMode,
			ImuOutputDataRates accelerometerDataRate,
			ImuOutputDataRates gyroscopeDataRate,
			ImuHighPerformanceModes accelerometerHighPerformanceMode,
			ImuHighPerformanceModes gyroscopeHighPerformanceMode,
			ImuAccelerometerFullScales accelerometerFullScale,
			ImuGyroscopeFullScales gyroscopeFullScale)
		{
			// No length byte follows the sub-command here; the block is always ten bytes, the two
			// ids then one byte per enum argument in parameter order.
			var result = new List<byte> { CmdId, SubcmdId };

			// Each enum value is written as one byte, so the order of these calls fixes the
			// positions FromBytes reads back.
			result.AddRange(((int)accelerometerMode).ToBigEndianBytes(1));

			result.AddRange(((int)gyroscopeMode).ToBigEndianBytes(1));

			result.AddRange(((int)accelerometerDataRate).ToBigEndianBytes(1));

			result.AddRange(((int)gyroscopeDataRate).ToBigEndianBytes(1));

			result.AddRange(((int)accelerometerHighPerformanceMode).ToBigEndianBytes(1));

			result.AddRange(((int)gyroscopeHighPerformanceMode).ToBigEndianBytes(1));

			result.AddRange(((int)accelerometerFullScale).ToBigEndianBytes(1));

			result.AddRange(((int)gyroscopeFullScale).ToBigEndianBytes(1));
        
			return result;
		}
		
		/// <summary>
		/// Extract parameters from bytes returned by IMU_SET_TEST_MODE_V1 command.
		/// </summary>
		public static (
			ImuTestModes accelerometerMode,
			ImuTestModes gyroscopeMode,
			ImuOutputDataRates accelerometerDataRate,
			ImuOutputDataRates gyroscopeDataRate,
			ImuHighPerformanceModes accelerometerHighPerformanceMode,
			ImuHighPerformanceModes gyroscopeHighPerformanceMode,
			ImuAccelerometerFullScales accelerometerFullScale,
			ImuGyroscopeFullScales gyroscopeFullScale) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
            if (bytes.Array[bytes.Offset + 0] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");

			// The segment must hold at least ten bytes; fields are read at fixed offsets 2 through
			// 9 with no presence defaults, unlike the length-prefixed decoders above.
			ImuTestModes accelerometerMode = (ImuTestModes)bytes.Array[bytes.Offset + 2];

			ImuTestModes gyroscopeMode = (ImuTestModes)bytes.Array[bytes.Offset + 3];

			ImuOutputDataRates accelerometerDataRate = (ImuOutputDataRates)bytes.Array[bytes.Offset + 4];

			ImuOutputDataRates gyroscopeDataRate = (ImuOutputDataRates)bytes.Array[bytes.Offset + 5];

			ImuHighPerformanceModes accelerometerHighPerformanceMode = (ImuHighPerformanceModes)bytes.Array[bytes.Offset + 6];

			ImuHighPerformanceModes gyroscopeHighPerformanceMode = (ImuHighPerformanceModes)bytes.Array[bytes.Offset + 7];

			ImuAccelerometerFullScales accelerometerFullScale = (ImuAccelerometerFullScales)bytes.Array[bytes.Offset + 8];

			ImuGyroscopeFullScales gyroscopeFullScale = (ImuGyroscopeFullScales)bytes.Array[bytes.Offset + 9];

			// Anything past the fixed ten bytes is handed back as remaining.
			remainingBytes = bytes.Count > 10 
				? bytes.Skip(10) 
				: PiccoloProtocolExtensions.EmptyByteArray;

			return (
				accelerometerMode,
				gyroscopeMode,
				accelerometerDataRate,
				gyroscopeDataRate,
				accelerometerHighPerformanceMode,
				gyroscopeHighPerformanceMode,
				accelerometerFullScale,
				gyroscopeFullScale
			);
		}
		
		#endregion
	}
	#endregion
	#region IMU_SLEEP_MONITORING_STATUS_CHANGED_V1

    /// <summary>
    /// Implementation of IMU_SLEEP_MONITORING_STATUS_CHANGED_V1 Piccolo notification
    /// using the ExtendedReplyHeader and ExtendedPacketization mapping
	/// </summary>
    internal class ImuSleepMonitoringStatusChangedV1Notification : IImuSleepMonitoringStatusChangedV1Notification
	{
		#region Public static metadata.

        /// <summary>
        /// The event group serves as the command byte; ToBytes writes it as one byte and FromBytes
        /// compares it as a byte.
        /// </summary>
        public static EnsEventGroupIds CmdId { get; } = EnsEventGroupIds.IMU;
    	
        public static byte SubcmdId { get; } = 3;
        #endregion
        
		#region Instance fields, constructors & public members.

		/// <summary>
		/// Holds exactly the bytes this notification consumed, as returned by GetBytes.
		/// </summary>
		private readonly IReadOnlyList<byte> _rawBytes;

        public ImuSleepMonitoringStatusChangedV1Notification(IReadOnlyList<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            // FromBytes checks the group and sub-command bytes and throws on a mismatch, so an
            // instance exists only for bytes that passed those checks.
            var fieldValues = FromBytes(rawBytes, out remainingBytes);

			// When bytes trail the notification, only the consumed prefix is copied into a new
			// array: six raw bytes with length 1 consume four, leave two, and keep a four-element
			// copy.
			_rawBytes = remainingBytes.Count == 0
				? rawBytes
				: new ArraySegment<byte>(rawBytes.Take(rawBytes.Count - remainingBytes.Count).ToArray(), 0, rawBytes.Count - remainingBytes.Count);
			
			SleepMonitoringOn = fieldValues.sleepMonitoringOn;
			OffDueToActivity = fieldValues.offDueToActivity;
        }

        public byte Length { get; }

        public bool SleepMonitoringOn { get; }

        public bool OffDueToActivity { get; }

        /// <summary>
        /// Returns either the original list or the trimmed copy, never the trailing bytes.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }

		/// <summary>
		/// Creates parameter block for IMU_SLEEP_MONITORING_STATUS_CHANGED_V1 notification.
		/// </summary>

		public static IReadOnlyList<byte> ToBytes(bool sleepMonitoringOn, bool offDueToActivity)
		{
			// Example: both flags true gives the IMU group byte, then 3, 1, 3.
			var result = new List<byte>();

			// The group id is written as a single byte, matching the byte comparisons in FromBytes
			// and CanDeserialize.
			result.AddRange(((int)EnsEventGroupIds.IMU).ToBigEndianBytes(1));

			result.Add(SubcmdId);

			// One argument byte, the flags, follows the length.
			byte length = 1;
			result.Add(length);

			byte flags = 0;
			if (sleepMonitoringOn) flags |= 1 << 0;
			// offDueToActivity occupies bit 1, so both flags set give a flags byte of 3.
			if (offDueToActivity) flags |= 1 << 1;
			result.Add(flags);
        
			return result;
		}

		/// <summary>
		/// Extract parameters from bytes returned by IMU_SLEEP_MONITORING_STATUS_CHANGED_V1 notification.
		/// </summary>
		public static (byte length, bool sleepMonitoringOn, bool offDueToActivity) FromBytes(IReadOnlyList<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
            // Indexes count from the start of the list, since this decoder takes the whole list
            // rather than a segment.
            if (bytes[0] != (byte)EnsEventGroupIds.IMU)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");

            if (bytes[1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");

			// Unlike the command decoders, the full length byte is used without masking.
			byte length = bytes[2];

			// Both flags come from byte 3 and decode as false when the list holds only the three
			// header bytes.
			bool sleepMonitoringOn = bytes.Count >= 4 && (bytes[3] & (1 << 0)) != 0;

			bool offDueToActivity = bytes.Count >= 4 && (bytes[3] & (1 << 1)) != 0;

			// With length 1 and six bytes, SliceArray returns the last two bytes as remaining.
			remainingBytes = bytes.Count > length + 3
				? bytes.SliceArray(length + 3, bytes.Count - (length + 3))
				: PiccoloProtocolExtensions.EmptyByteArray;

			return (length, sleepMonitoringOn, offDueToActivity);
		}
		
		/// <summary>
		/// Checks if byte array can be deserialized as IMU_SLEEP_MONITORING_STATUS_CHANGED_V1.
		/// </summary>
		public static bool CanDeserialize(IPiccoloEventNotification notification)
		{
			// This overload works on an already split notification, where group and event id are
			// separate properties, and it requires at least two argument bytes.
			if (notification.GroupId != PiccoloEventGroupId.IMU) return false;
			if (notification.EventId != SubcmdId) return false;
			if (notification.ArgumentBytes.Count < 2) return false;
			return true;
		}

		/// <summary>
		/// Checks if byte array can be deserialized as IMU_SLEEP_MONITORING_STATUS_CHANGED_V1.
		/// </summary>
		public static bool CanDeserialize(IReadOnlyList<byte> bytes)
		{
			// Requires the three header bytes plus the flags byte before checking the ids, so a
			// list that passes here always gives FromBytes a flags byte to read.
			if (bytes.Count < 4) return false;
			if (bytes[0] != (byte)EnsEventGroupIds.IMU) return false;
			if (bytes[1] != SubcmdId) return false;
			return true;
		}
		
		#endregion

		#region Misc.

		/// <summary>
		/// Implementation of ToString
		/// </summary>
		public override string ToString()
		{
			// Lists SubcmdId and then the properties in declaration order.
			var sb = new StringBuilder("ImuSleepMonitoringStatusChangedV1Notification(");
			sb.Append($"SubcmdId: {SubcmdId}");
			sb.Append($", Length: {Length}");
			sb.Append($", SleepMonitoringOn: {SleepMonitoringOn}");
			sb.Append($", OffDueToActivity: {OffDueToActivity}");
			sb.Append(")");
			return sb.ToString();
		}
		#endregion
	}
	#endregion
	#region IMU_START_RESPIRATORY_RATE_ON_DEMAND_REQUEST_V1

    /// <summary>
    /// Implementation of IMU_START_RESPIRATORY_RATE_ON_DEMAND_REQUEST_V1 Piccolo command
    /// using the ExtendedReplyHeader and ExtendedPacketization mapping
	/// </summary>
    internal class ImuStartRespiratoryRateOnDemandRequestV1Command : IImuStartRespiratoryRateOnDemandRequestV1Command, IIsSupportedCommand
    {
		#region Public static metadata.

    	// mobile capability bit index 8
		public const int CapabilityBitIndex = 8;
    
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 21;
        public static byte SubcmdId { get; } = 8;
        /// <summary>
        /// Sensor type and mode are fixed for this class and written into every parameter block, so
        /// callers choose only the sample count.
        /// </summary>
        public static ImuSensorTypes SensorType { get; } = ImuSensorTypes.RespiratoryRate;
        public static ImuSensorModes SensorMode { get; } = ImuSensorModes.OnDemand;
        #endregion
        
		#region Instance fields, constructors & public members.


		/// <summary>
		/// Executes IMU_START_RESPIRATORY_RATE_ON_DEMAND_REQUEST_V1 command.
		/// This method does not provide access to the response header (responder ID/message number).
		/// </summary>
        /// <returns>Byte containing the request ID for the measurement that has been initiated.</returns>
		public Task<byte> StartRespiratoryRateOnDemandRequestAsync(ushort numberOfSamples)
		{
			// The returned task completes with the request id that ResponseDecoder takes from the
			// reply.
			var command = CreateCommand(numberOfSamples);
			_logger?.Debug($"Executing ImuStartRespiratoryRateOnDemandRequestV1(numberOfSamples: {numberOfSamples})");
			return _commandProcessor.ExecuteCommandAsync(command, CancellationToken.None);
		}

		#endregion

		#region `Response decoder.

		/// <summary>
		/// Instance wrapper that lets the built command call the static decoder with this
		/// instance's logger.
		/// </summary>
		private byte ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
		{
			return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
		}
		
		/// <summary>
		/// Extract command response from bytes returned by Piccolo command.
		/// </summary>
		public static byte DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
		{
			// An empty reply raises ArgumentOutOfRangeException, because the request id is the
			// first byte.
			if (responseFromAid.Count < 1)
				throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to ImuStartRespiratoryRateOnDemandRequestV1");
			
			// At least one byte must be present, and it is used as the request id.
			if (responseFromAid.Count < 1)
				throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"Data contains less than the minimum number of bytes for ImuStartRespiratoryRateOnDemandRequestV1");
				
			byte requestId = responseFromAid.Array[responseFromAid.Offset + 0];

			logger?.Debug($"Decoded ImuStartRespiratoryRateOnDemandRequestV1Response(requestId: {requestId})");

			// Bytes after the request id are passed back as remaining; a one-byte reply leaves the
			// shared empty array.
			remainingBytes = responseFromAid.Count > 1
				? responseFromAid.Skip(1)
				: PiccoloProtocolExtensions.EmptyByteArray;
			
			return requestId;
		}
		
		#endregion
		#region Instance fields, constructors & public members.

		private readonly bool _isProgrammingLockRequired;

		private readonly IPiccoloCommandProcessor _commandProcessor;

		private readonly ICategorizedLogger _logger;
    	
		public bool IsSupported { get; }

        public ImuStartRespiratoryRateOnDemandRequestV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
			_commandProcessor = commandProcessor;

			_logger = logger;

			IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

		/// <summary>
		/// Creates IMU_START_RESPIRATORY_RATE_ON_DEMAND_REQUEST_V1 Piccolo command.
		/// </summary>
        /// <returns>IMU_START_RESPIRATORY_RATE_ON_DEMAND_REQUEST_V1 Piccolo command</returns>
		public IPiccoloCommand<byte> CreateCommand(ushort numberOfSamples)
		{
			if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
			
			// The bounds span the whole ushort range, so every sample count passes this check.
			numberOfSamples.ThrowIfOutOfBounds(nameof(numberOfSamples), (ushort)0, (ushort)65535);

            _logger?.Debug($"Creating ImuStartRespiratoryRateOnDemandRequestV1(numberOfSamples: {numberOfSamples})");
			// This is the only command here built with the generic command type and a decoder,
			// which lets the processor turn the reply into the byte result.
			return new ExtendedPacketizationPiccoloCommand<byte>(
				(PiccoloServiceType)ServiceId,
				ToBytes(numberOfSamples),
				_isProgrammingLockRequired,
				ResponseDecoder);
		}

		#endregion

		#region `Encoding/Decoding methods.
		
		/// <summary>
		/// Creates parameter block for IMU_START_RESPIRATORY_RATE_ON_DEMAND_REQUEST_V1 command.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(ushort numberOfSamples)
		{
			// Example: the block is 21, 8, 4, the sensor type byte, the sensor mode byte, then the
			// two sample-count bytes, seven bytes in all.
			var result = new List<byte> { CmdId, SubcmdId };

			// Four bytes follow the length: sensor type, sensor mode and the two-byte sample
			// count.
			byte length = 4;
			result.Add(length);

			result.AddRange(((int)SensorType).ToBigEndianBytes(1));

			result.AddRange(((int)SensorMode).ToBigEndianBytes(1));

			result.AddRange(numberOfSamples.ToBigEndianBytes(2));
        
			return result;
		}
		
		/// <summary>
		/// Extract parameters from bytes returned by IMU_START_RESPIRATORY_RATE_ON_DEMAND_REQUEST_V1 command.
		/// </summary>
		public static ushort FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
		{
			// Seven bytes are the three header bytes plus four argument bytes; shorter input
			// throws before any field is read.
			if (bytes.Count < 7)
				throw new ArgumentOutOfRangeException(nameof(bytes), $"Data contains less than the minimum number of bytes for ImuStartRespiratoryRateOnDemandRequestV1");

            if (bytes.Array[bytes.Offset + 0] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");

			byte length = bytes.Array[bytes.Offset + 2];

			// Bytes 3 and 4 must be zero, or decoding throws a PiccoloProtocolCommandException.
			if (bytes.Array[bytes.Offset + 3] != 0)
                throw new PiccoloProtocolCommandException("Unexpected sensorType value");

			if (bytes.Array[bytes.Offset + 4] != 0)
                throw new PiccoloProtocolCommandException("Unexpected sensorMode value");

			// After the check at the top the count is at least seven, so the sample count is
			// always read from offset 5.
			ushort numberOfSamples = bytes.Count >= 7 ? bytes.GetUInt16(5) : (ushort)0;

			// A seven-byte block with length 4 is consumed entirely and leaves the shared empty
			// array.
			remainingBytes = bytes.Count > length + 3
				? bytes.Skip(length + 3)
				: PiccoloProtocolExtensions.EmptyByteArray;

			return numberOfSamples;
		}
		
		#endregion
	}
	#endregion
}
