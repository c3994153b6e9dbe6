/*
 * Exposes a device's system-service commands as objects created on first use, all sharing one
 * command processor and logger and each given either the device or the system capability set. Most
 * properties return a command built by a matching Initialize method, while a few public wrappers
 * (echo, timestamp, reboot, memory check, copy, erase, read and write, uptime) sit on top of
 * shared internal commands and add their own decoding, validation or chunking before the processor
 * runs them. Authentication fetches a challenge, transforms it with a caller-supplied key through
 * rounds of a table-driven checksum and sends the result back. Memory-target availability is
 * queried from the device once and then answered from a cached list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	/// <summary>
	/// Implements both the public and the internal subsystem interfaces, so the public wrapper
	/// commands can be built from the same shared internal command instances that the Internal*
	/// properties hand out.
	/// </summary>
	internal class SystemSubsystem : ISystemSubsystem, IInternalSystemSubsystem
	{
		/// <summary>
		/// Backing field passed by reference to ThreadSafe.LazyInit, so the EchoV1 wrapper is
		/// created on first read and the stored instance is returned afterwards; it wraps
		/// InternalEchoV1 rather than building its own command bytes.
		/// </summary>
		private SysEchoV1Command _echoV1Command;
		public ISysEchoV1Command EchoV1 => ThreadSafe.LazyInit(ref _echoV1Command, () => new SysEchoV1Command(InternalEchoV1, _commandProcessor));
		/// <summary>
		/// Holds the timestamp wrapper, which reuses InternalGetTimestampV1 for the command bytes
		/// but does its own response decoding.
		/// </summary>
		private GetTimestampV1Command _getTimestampV1Command;
		public ISysGetTimestampV1Command GetTimestampV1 => ThreadSafe.LazyInit(ref _getTimestampV1Command, () => new GetTimestampV1Command(InternalGetTimestampV1, _commandProcessor));
		/// <summary>
		/// Holds the reboot wrapper, which only converts the public boot mode into the internal
		/// boot-type enum before delegating.
		/// </summary>
		private RebootV1Command _rebootV1Command;
		public ISysRebootV1Command RebootV1 => ThreadSafe.LazyInit(ref _rebootV1Command, () => new RebootV1Command(InternalRebootV1, _commandProcessor));
		/// <summary>
		/// Set only after a successful device query, so it marks "already asked" independently of
		/// the list: a device that reports no targets leaves the list empty yet is not queried
		/// again.
		/// </summary>
		private bool _hasCheckedMemoryIds;
		/// <summary>
		/// Memory target ids the device reported as present, filled once by
		/// IsMemoryTargetAvailableAsync and never cleared while this subsystem lives.
		/// </summary>
		private readonly List<MemoryTargetIdsV1> _memoryTargetIds = new List<MemoryTargetIdsV1>();

		/// <summary>
		/// Answers whether a memory target exists on the device. The first call sends the
		/// memory-targets query and turns the returned bitmask into a list; later calls only search
		/// that list.
		/// </summary>
		public async Task<bool> IsMemoryTargetAvailableAsync(MemoryTargetIdsV1 memory)
		{
			if (!_hasCheckedMemoryIds)
			{
				// BitArray built from a byte array numbers bits from the least significant bit of
				// the first byte, so bit i stands for target id i; for example, a reply of {0x05}
				// sets bits 0 and 2.
				var memoryTargets = new BitArray(await GetMemoryTargetsV1.GetMemoryTargetsAsync().ConfigureAwait(false));

				for (var i = 0; i < memoryTargets.Length; i++)
				{
					if (memoryTargets[i])
					{
						// The bit index is cast straight to the enum, so a set bit with no named
						// enum member is still stored as its raw numeric id.
						_memoryTargetIds.Add((MemoryTargetIdsV1)i);
					}
				}

				// Set after the loop completes; if the await throws, the flag stays false and the
				// next call queries the device again.
				_hasCheckedMemoryIds = true;
			}

			// Linear search over the cached ids; an id the device did not flag, or any id on a
			// device that reported none, returns false.
			return _memoryTargetIds.Contains(memory);
		}

		/// <summary>
		/// The memory wrappers below receive this subsystem as their parent along with the matching
		/// internal command and the shared processor.
		/// </summary>
		private SysCheckMemoryV1Command _checkMemoryV1Command;
		public ISysCheckMemoryV1Command CheckMemoryV1 => ThreadSafe.LazyInit(ref _checkMemoryV1Command, () => new SysCheckMemoryV1Command(this, InternalCheckMemoryV1, _commandProcessor));
		private SysCopyMemoryV1Command _copyMemoryV1Command;
		public ISysCopyMemoryV1Command CopyMemoryV1 => ThreadSafe.LazyInit(ref _copyMemoryV1Command, () => new SysCopyMemoryV1Command(this, InternalCopyMemoryV1, _commandProcessor));
		private SysEraseMemoryV1Command _eraseMemoryV1Command;
		public ISysEraseMemoryV1Command EraseMemoryV1 => ThreadSafe.LazyInit(ref _eraseMemoryV1Command, () => new SysEraseMemoryV1Command(this, InternalEraseMemoryV1, _commandProcessor));
		private SysReadMemoryV1Command _readMemoryV1Command;
		public ISysReadMemoryV1Command ReadMemoryV1 => ThreadSafe.LazyInit(ref _readMemoryV1Command, () => new SysReadMemoryV1Command(this, InternalReadMemoryV1, _commandProcessor));
		private SysWriteMemoryV1Command _writeMemoryV1Command;
		/// <summary>
		/// The write wrapper also gets the maximum programming-service payload size, which it uses
		/// to split large writes into several commands.
		/// </summary>
		public ISysWriteMemoryV1Command WriteMemoryV1 => ThreadSafe.LazyInit(ref _writeMemoryV1Command, () => new SysWriteMemoryV1Command(this, InternalWriteMemoryV1, _commandProcessor, _maximumProgrammingServicePayloadSize));
		private SysGetUpTimeV1Command _getUpTimeV1Command;
		/// <summary>
		/// Holds the uptime wrapper, which turns the internal command's integer result into a
		/// TimeSpan in milliseconds.
		/// </summary>
		public ISysGetUpTimeV1Command GetUpTimeV1 => ThreadSafe.LazyInit(ref _getUpTimeV1Command, () => new SysGetUpTimeV1Command(InternalGetUpTimeV1, _commandProcessor));

		/// <summary>
		/// Runs a two-message exchange: request a challenge, transform it with secretKey through
		/// Encrypt, then send the result with the authenticate command. Both messages go through
		/// the same command processor in that order, because the answer depends on the challenge
		/// just received.
		/// </summary>
		public async Task AuthenticateAsync(byte[] secretKey)
		{
			var command = GetAuthenticationChallengeV1.CreateCommand();
			// Encrypt throws ArgumentOutOfRangeException unless the challenge is exactly 16 bytes,
			// so a short or long reply fails before the authenticate command is built.
			var response = Encrypt(await _commandProcessor.ExecuteCommandAsync(command).ConfigureAwait(false), secretKey);
			var authCommand = AuthenticateV1.CreateCommand(response);
			var responseCode = await _commandProcessor.ExecuteCommandAsync(authCommand).ConfigureAwait(false);
			// Any return code other than Success is turned into an InvalidOperationException; the
			// method returns normally only when the device accepts the answer.
			if (responseCode != AuthenticationReturnCodes.Success)
			{
				throw new InvalidOperationException("The hearing aid rejected an authentication attempt.");
			}
		}

		/// <summary>
		/// Transforms a 16-byte challenge in two phases of 16 DoRound calls each. Phase one
		/// repeatedly runs secretKey through rounds keyed by a fixed starting array; phase two uses
		/// the derived value as the key and runs the challenge through it. The output is always 16
		/// bytes.
		/// </summary>
		private static byte[] Encrypt(byte[] data, byte[] secretKey)
		{
			if (data.Length != 16)
			{
				throw new ArgumentOutOfRangeException(nameof(data), $"The authentication challenge received from the aid was {data.Length} bytes. Expected 16 bytes.");
			}

			// Starting key for phase one; DoRound rotates it left by one byte each round, and
			// after 16 rounds of a 16-byte array every byte has taken the lead position exactly
			// once.
			var encryptionKey = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

			// Phase one: each round replaces secretKey with 16 fresh checksum bytes, so after the
			// first round its length is 16 whatever length the caller passed in.
			for (var i = 0; i < 16; i++)
			{
				(encryptionKey, secretKey) = DoRound(encryptionKey, secretKey);
			}

			// Phase two: the derived secretKey is now the key, rotating one byte per round, while
			// the challenge is repeatedly replaced by the round output.
			for (var i = 0; i < 16; i++)
			{
				(secretKey, data) = DoRound(secretKey, data);
			}

			// The returned array is the output of the last round, a new array rather than the
			// caller's challenge buffer.
			return data;
		}

		/// <summary>
		/// One round: the key is cut into four 4-byte seeds at offsets 0, 4, 8 and 12, a checksum
		/// of the whole data block is computed from each seed, and the four 4-byte results are
		/// concatenated into 16 output bytes. The key is then rotated left by one byte and returned
		/// with that output.
		/// </summary>
		private static Tuple<byte[], byte[]> DoRound(byte[] key, byte[] data)
		{
			var sum = new List<byte>();
			for (var index = 0; index < 16; index += 4)
			{
				// Skip and Take never throw on short arrays, so a key shorter than 16 bytes yields
				// seeds shorter than four bytes here instead of failing.
				var current = key.Skip(index).Take(4).ToArray();
				sum.AddRange(CalculateCrc(data, current));
			}

			// Rotation keeps the key length: for a key [k0, k1, ..., k15] the next key is [k1,
			// ..., k15, k0]. Indexing key[0] requires a non-empty key.
			var tmp = new[] { key[0] };
			key = key.Skip(1).Concat(tmp).ToArray();
			return Tuple.Create(key, sum.ToArray());
		}

		/// <summary>
		/// Table-driven checksum over data that starts from the 4-byte seed and consumes each input
		/// byte as two 4-bit steps, high nibble first, returning the final 32-bit value as four
		/// little-endian bytes.
		/// </summary>
		private static byte[] CalculateCrc(byte[] data, byte[] seed)
		{
			// Sixteen entries, one for each possible 4-bit index produced in the loop below.
			var table = new uint[] 
			{
				0x00000000, 0x04C11DB7, 0x09823B6E, 0x0D4326D9,
				0x130476DC, 0x17C56B6B, 0x1A864DB2, 0x1E475005,
				0x2608EDB8, 0x22C9F00F, 0x2F8AD6D6, 0x2B4BCB61,
				0x350C9B64, 0x31CD86D3, 0x3C8EA00A, 0x384FBDBD
			};

			// The second argument selects the byte order GetUInt32 uses to read the seed; it
			// differs from the little-endian order the result is written in.
			var crc = seed.GetUInt32(0, false);
			foreach (var b in data)
			{
				// High-nibble step: the input byte's upper four bits are XORed with the checksum's
				// top four bits to pick an entry, then the checksum shifts left four and absorbs
				// that entry. For b = 0xA3 with top nibble 0x1, the index is 0xA ^ 0x1 = 0xB.
				var index = ((b >> 4) ^ (crc >> 28)) & 0x0f;
				crc = (crc << 4) ^ table[index];

				// Low-nibble step: the byte is not shifted here, and the mask keeps only its lower
				// four bits XORed with the new top nibble; continuing the example, 0x3 is combined
				// with the top nibble of the updated checksum.
				index = (b ^ (crc >> 28)) & 0x0f;
				crc = (crc << 4) ^ table[index];

				crc &= uint.MaxValue;
			}

			// For empty data the loop never runs and the seed value is returned, re-encoded in
			// little-endian order.
			return crc.ToLittleEndianBytes(4);
		}

		/// <summary>
		/// Sends the battery-status query on every call with no caching, so each result reflects
		/// the device's state at that moment.
		/// </summary>
		public async Task<bool> IsOnBatteryPowerAsync()
		{
			var status = await GetBatteryStatusV1.GetBatteryStatusAsync().ConfigureAwait(false);
			return status.IsOnBatteryPower();
		}

		/// <summary>
		/// Only stores its arguments and performs no checks; nothing is sent to the device here,
		/// and every command is built later from these stored values on first property access.
		/// </summary>
		public SystemSubsystem(
			Version protocolVersion,
			IPiccoloCommandProcessor commandProcessor,
			ISet<int> deviceCapabilities,
			ISet<int> systemCapabilities,
			ICategorizedLogger logger,
			int maximumProgrammingServicePayloadSize)
		{
			_protocolVersion = protocolVersion;
			_commandProcessor = commandProcessor;
			_deviceCapabilities = deviceCapabilities;
			_systemCapabilities = systemCapabilities;
			_logger = logger;
			_maximumProgrammingServicePayloadSize = maximumProgrammingServicePayloadSize;
		}

		/// <summary>
		/// The properties from here down all follow one pattern: a method group is passed as the
		/// factory and the instance is kept in the matching backing field declared further down, so
		/// each command is built at most once per field.
		/// </summary>
		public ISysAuthenticateV1Command AuthenticateV1 => ThreadSafe.LazyInit(ref _authenticateV1Command, InitializeAuthenticateV1Command);

		public ISysClearExceptionV1Command ClearExceptionV1 => ThreadSafe.LazyInit(ref _clearExceptionV1Command, InitializeClearExceptionV1Command);

		public ISysControlLedV1Command ControlLedV1 => ThreadSafe.LazyInit(ref _controlLedV1Command, InitializeControlLedV1Command);

		public ISysDelayV1Command DelayV1 => ThreadSafe.LazyInit(ref _delayV1Command, InitializeDelayV1Command);

		public ISysExecTestCmdV1Command ExecTestCmdV1 => ThreadSafe.LazyInit(ref _execTestCmdV1Command, InitializeExecTestCmdV1Command);

		public ISysGetAuthenticationChallengeV1Command GetAuthenticationChallengeV1 => ThreadSafe.LazyInit(ref _getAuthenticationChallengeV1Command, InitializeGetAuthenticationChallengeV1Command);

		public ISysGetBatteryStatusV1Command GetBatteryStatusV1 => ThreadSafe.LazyInit(ref _getBatteryStatusV1Command, InitializeGetBatteryStatusV1Command);

		/// <summary>
		/// GetCapabilitiesV1 is built with the system capability set, unlike the specific
		/// capability queries below, which are built with the device set.
		/// </summary>
		public ISysGetCapabilitiesV1Command GetCapabilitiesV1 => ThreadSafe.LazyInit(ref _getCapabilitiesV1Command, InitializeGetCapabilitiesV1Command);

		public ISysGetControlFlagsV1Command GetControlFlagsV1 => ThreadSafe.LazyInit(ref _getControlFlagsV1Command, InitializeGetControlFlagsV1Command);

		public ISysGetControlFlagsV1aCommand GetControlFlagsV1a => ThreadSafe.LazyInit(ref _getControlFlagsV1aCommand, InitializeGetControlFlagsV1aCommand);

		public ISysGetDateTimeV1Command GetDateTimeV1 => ThreadSafe.LazyInit(ref _getDateTimeV1Command, InitializeGetDateTimeV1Command);

		/// <summary>
		/// Capability-query commands like this one are constructed with _deviceCapabilities rather
		/// than _systemCapabilities; see the matching Initialize methods.
		/// </summary>
		public ISysGetDeviceManufacturingDataIdCapabilitiesV1Command GetDeviceManufacturingDataIdCapabilitiesV1 => ThreadSafe.LazyInit(ref _getDeviceManufacturingDataIdCapabilitiesV1Command, InitializeGetDeviceManufacturingDataIdCapabilitiesV1Command);

		public ISysGetDeviceManufacturingDataIdV2CapabilitiesV1Command GetDeviceManufacturingDataIdV2CapabilitiesV1 => ThreadSafe.LazyInit(ref _getDeviceManufacturingDataIdV2CapabilitiesV1Command, InitializeGetDeviceManufacturingDataIdV2CapabilitiesV1Command);

		public ISysGetLedFunctionCapabilitiesV1Command GetLedFunctionCapabilitiesV1 => ThreadSafe.LazyInit(ref _getLedFunctionCapabilitiesV1Command, InitializeGetLedFunctionCapabilitiesV1Command);

		public ISysGetLedPatternCapabilitiesV1Command GetLedPatternCapabilitiesV1 => ThreadSafe.LazyInit(ref _getLedPatternCapabilitiesV1Command, InitializeGetLedPatternCapabilitiesV1Command);

		public ISysGetLedTypeCapabilitiesV1Command GetLedTypeCapabilitiesV1 => ThreadSafe.LazyInit(ref _getLedTypeCapabilitiesV1Command, InitializeGetLedTypeCapabilitiesV1Command);

		public ISysGetLedTypesV1Command GetLedTypesV1 => ThreadSafe.LazyInit(ref _getLedTypesV1Command, InitializeGetLedTypesV1Command);

		/// <summary>
		/// Also used internally by IsMemoryTargetAvailableAsync, so the first availability check
		/// creates this command if nothing else has yet.
		/// </summary>
		public ISysGetMemoryTargetsV1Command GetMemoryTargetsV1 => ThreadSafe.LazyInit(ref _getMemoryTargetsV1Command, InitializeGetMemoryTargetsV1Command);

		public ISysGetPartitionCapabilitiesV1Command GetPartitionCapabilitiesV1 => ThreadSafe.LazyInit(ref _getPartitionCapabilitiesV1Command, InitializeGetPartitionCapabilitiesV1Command);

		public ISysGetPpsMemoryTargetIdCapabilitiesV1Command GetPpsMemoryTargetIdCapabilitiesV1 => ThreadSafe.LazyInit(ref _getPpsMemoryTargetIdCapabilitiesV1Command, InitializeGetPpsMemoryTargetIdCapabilitiesV1Command);

		public ISysGetProgrammingModeTimeoutV1Command GetProgrammingModeTimeoutV1 => ThreadSafe.LazyInit(ref _getProgrammingModeTimeoutV1Command, InitializeGetProgrammingModeTimeoutV1Command);

		public ISysGetProgrammingModeTimeoutV1aCommand GetProgrammingModeTimeoutV1a => ThreadSafe.LazyInit(ref _getProgrammingModeTimeoutV1aCommand, InitializeGetProgrammingModeTimeoutV1aCommand);

		public ISysGetRebootBootTypeCapabilitiesV1Command GetRebootBootTypeCapabilitiesV1 => ThreadSafe.LazyInit(ref _getRebootBootTypeCapabilitiesV1Command, InitializeGetRebootBootTypeCapabilitiesV1Command);

		public ISysGetReinitTargetMemoryCapabilitiesV1Command GetReinitTargetMemoryCapabilitiesV1 => ThreadSafe.LazyInit(ref _getReinitTargetMemoryCapabilitiesV1Command, InitializeGetReinitTargetMemoryCapabilitiesV1Command);

		public ISysGetStatusV1Command GetStatusV1 => ThreadSafe.LazyInit(ref _getStatusV1Command, InitializeGetStatusV1Command);

		public ISysGetVisibleIndicatorFeatureCapabilitiesV1Command GetVisibleIndicatorFeatureCapabilitiesV1 => ThreadSafe.LazyInit(ref _getVisibleIndicatorFeatureCapabilitiesV1Command, InitializeGetVisibleIndicatorFeatureCapabilitiesV1Command);

		public ISysGetWiCrosTxBatteryStatusV1Command GetWiCrosTxBatteryStatusV1 => ThreadSafe.LazyInit(ref _getWiCrosTxBatteryStatusV1Command, InitializeGetWiCrosTxBatteryStatusV1Command);

		public ISysNoOpV1Command NoOpV1 => ThreadSafe.LazyInit(ref _noOpV1Command, InitializeNoOpV1Command);

		public ISysPowerOffV1Command PowerOffV1 => ThreadSafe.LazyInit(ref _powerOffV1Command, InitializePowerOffV1Command);

		/// <summary>
		/// Separate from WriteMemoryV1: this command has no wrapper, so no chunking by payload size
		/// is applied to it here.
		/// </summary>
		public ISysProgramMemoryV1Command ProgramMemoryV1 => ThreadSafe.LazyInit(ref _programMemoryV1Command, InitializeProgramMemoryV1Command);

		public ISysReadI2cV1Command ReadI2cV1 => ThreadSafe.LazyInit(ref _readI2cV1Command, InitializeReadI2cV1Command);

		public ISysReadI3cV1Command ReadI3cV1 => ThreadSafe.LazyInit(ref _readI3cV1Command, InitializeReadI3cV1Command);

		public ISysReadPmicAnalogV1Command ReadPmicAnalogV1 => ThreadSafe.LazyInit(ref _readPmicAnalogV1Command, InitializeReadPmicAnalogV1Command);

		public ISysReinitV1Command ReinitV1 => ThreadSafe.LazyInit(ref _reinitV1Command, InitializeReinitV1Command);

		public ISysResetDataLogV1Command ResetDataLogV1 => ThreadSafe.LazyInit(ref _resetDataLogV1Command, InitializeResetDataLogV1Command);

		public ISysResetTimestampV1Command ResetTimestampV1 => ThreadSafe.LazyInit(ref _resetTimestampV1Command, InitializeResetTimestampV1Command);

		public ISysResetV1Command ResetV1 => ThreadSafe.LazyInit(ref _resetV1Command, InitializeResetV1Command);

		public ISysSetBootPartitionV1Command SetBootPartitionV1 => ThreadSafe.LazyInit(ref _setBootPartitionV1Command, InitializeSetBootPartitionV1Command);

		public ISysSetControlFlagsV1Command SetControlFlagsV1 => ThreadSafe.LazyInit(ref _setControlFlagsV1Command, InitializeSetControlFlagsV1Command);

		public ISysSetControlFlagsV1aCommand SetControlFlagsV1a => ThreadSafe.LazyInit(ref _setControlFlagsV1aCommand, InitializeSetControlFlagsV1aCommand);

		public ISysSetControlFlagsV1bCommand SetControlFlagsV1b => ThreadSafe.LazyInit(ref _setControlFlagsV1bCommand, InitializeSetControlFlagsV1bCommand);

		public ISysSetDateTimeV1Command SetDateTimeV1 => ThreadSafe.LazyInit(ref _setDateTimeV1Command, InitializeSetDateTimeV1Command);

		public ISysSetSubsystemV1Command SetSubsystemV1 => ThreadSafe.LazyInit(ref _setSubsystemV1Command, InitializeSetSubsystemV1Command);

		public ISysSetTestModeV1Command SetTestModeV1 => ThreadSafe.LazyInit(ref _setTestModeV1Command, InitializeSetTestModeV1Command);

		public ISysSetTestModeV1aCommand SetTestModeV1a => ThreadSafe.LazyInit(ref _setTestModeV1aCommand, InitializeSetTestModeV1aCommand);

		public ISysSetTestModeV1bCommand SetTestModeV1b => ThreadSafe.LazyInit(ref _setTestModeV1bCommand, InitializeSetTestModeV1bCommand);

		public ISysStartVisibleIndicatorV1Command StartVisibleIndicatorV1 => ThreadSafe.LazyInit(ref _startVisibleIndicatorV1Command, InitializeStartVisibleIndicatorV1Command);

		public ISysStopVisibleIndicatorV1Command StopVisibleIndicatorV1 => ThreadSafe.LazyInit(ref _stopVisibleIndicatorV1Command, InitializeStopVisibleIndicatorV1Command);

		public ISysWriteAdcOffsetTrim0Channel0Drive2V1Command WriteAdcOffsetTrim0Channel0Drive2V1 => ThreadSafe.LazyInit(ref _writeAdcOffsetTrim0Channel0Drive2V1Command, InitializeWriteAdcOffsetTrim0Channel0Drive2V1Command);

		public ISysWriteBleMacAddressV1Command WriteBleMacAddressV1 => ThreadSafe.LazyInit(ref _writeBleMacAddressV1Command, InitializeWriteBleMacAddressV1Command);

		public ISysWriteBleRecoveryMacAddressV1Command WriteBleRecoveryMacAddressV1 => ThreadSafe.LazyInit(ref _writeBleRecoveryMacAddressV1Command, InitializeWriteBleRecoveryMacAddressV1Command);

		public ISysWriteCalibrateMicrophoneSensitivityCompletedV1Command WriteCalibrateMicrophoneSensitivityCompletedV1 => ThreadSafe.LazyInit(ref _writeCalibrateMicrophoneSensitivityCompletedV1Command, InitializeWriteCalibrateMicrophoneSensitivityCompletedV1Command);

		public ISysWriteCircuitIdV1Command WriteCircuitIdV1 => ThreadSafe.LazyInit(ref _writeCircuitIdV1Command, InitializeWriteCircuitIdV1Command);

		public ISysWriteDeviceManufacturingDataV1Command WriteDeviceManufacturingDataV1 => ThreadSafe.LazyInit(ref _writeDeviceManufacturingDataV1Command, InitializeWriteDeviceManufacturingDataV1Command);

		public ISysWriteFrontMicAmpGainV1Command WriteFrontMicAmpGainV1 => ThreadSafe.LazyInit(ref _writeFrontMicAmpGainV1Command, InitializeWriteFrontMicAmpGainV1Command);

		public ISysWriteFrontMicDecimationFilterGainV1Command WriteFrontMicDecimationFilterGainV1 => ThreadSafe.LazyInit(ref _writeFrontMicDecimationFilterGainV1Command, InitializeWriteFrontMicDecimationFilterGainV1Command);

		public ISysWriteI2cV1Command WriteI2cV1 => ThreadSafe.LazyInit(ref _writeI2cV1Command, InitializeWriteI2cV1Command);

		public ISysWriteI3cV1Command WriteI3cV1 => ThreadSafe.LazyInit(ref _writeI3cV1Command, InitializeWriteI3cV1Command);

		public ISysWriteIdentityResolvingKeyV1Command WriteIdentityResolvingKeyV1 => ThreadSafe.LazyInit(ref _writeIdentityResolvingKeyV1Command, InitializeWriteIdentityResolvingKeyV1Command);

		public ISysWriteNfmiDeviceIdV1Command WriteNfmiDeviceIdV1 => ThreadSafe.LazyInit(ref _writeNfmiDeviceIdV1Command, InitializeWriteNfmiDeviceIdV1Command);

		public ISysWritePiccoloPrivateUniqueKeyV1Command WritePiccoloPrivateUniqueKeyV1 => ThreadSafe.LazyInit(ref _writePiccoloPrivateUniqueKeyV1Command, InitializeWritePiccoloPrivateUniqueKeyV1Command);

		public ISysWriteProvisionedSetIdentityResolvingKeyV1Command WriteProvisionedSetIdentityResolvingKeyV1 => ThreadSafe.LazyInit(ref _writeProvisionedSetIdentityResolvingKeyV1Command, InitializeWriteProvisionedSetIdentityResolvingKeyV1Command);

		public ISysWriteRearMicAmpGainV1Command WriteRearMicAmpGainV1 => ThreadSafe.LazyInit(ref _writeRearMicAmpGainV1Command, InitializeWriteRearMicAmpGainV1Command);

		public ISysWriteRearMicDecimationFilterGainV1Command WriteRearMicDecimationFilterGainV1 => ThreadSafe.LazyInit(ref _writeRearMicDecimationFilterGainV1Command, InitializeWriteRearMicDecimationFilterGainV1Command);

		public ISysWriteSerialNumberV1Command WriteSerialNumberV1 => ThreadSafe.LazyInit(ref _writeSerialNumberV1Command, InitializeWriteSerialNumberV1Command);

		public ISysWriteTelecoilAmpGainV1Command WriteTelecoilAmpGainV1 => ThreadSafe.LazyInit(ref _writeTelecoilAmpGainV1Command, InitializeWriteTelecoilAmpGainV1Command);

		public ISysWriteTelecoilDecimationFilterGainV1Command WriteTelecoilDecimationFilterGainV1 => ThreadSafe.LazyInit(ref _writeTelecoilDecimationFilterGainV1Command, InitializeWriteTelecoilDecimationFilterGainV1Command);

		/// <summary>
		/// The Internal* properties return the raw commands that the public wrappers delegate to;
		/// because they share backing fields, a wrapper and a direct internal caller use the same
		/// instance.
		/// </summary>
		public IInternalSysCheckMemoryV1Command InternalCheckMemoryV1 => ThreadSafe.LazyInit(ref _internalCheckMemoryV1Command, InitializeInternalCheckMemoryV1Command);

		public IInternalSysCopyMemoryV1Command InternalCopyMemoryV1 => ThreadSafe.LazyInit(ref _internalCopyMemoryV1Command, InitializeInternalCopyMemoryV1Command);

		public IInternalSysEchoV1Command InternalEchoV1 => ThreadSafe.LazyInit(ref _internalEchoV1Command, InitializeInternalEchoV1Command);

		public IInternalSysEraseMemoryV1Command InternalEraseMemoryV1 => ThreadSafe.LazyInit(ref _internalEraseMemoryV1Command, InitializeInternalEraseMemoryV1Command);

		public IInternalSysGetTimestampV1Command InternalGetTimestampV1 => ThreadSafe.LazyInit(ref _internalGetTimestampV1Command, InitializeInternalGetTimestampV1Command);

		public IInternalSysGetUpTimeV1Command InternalGetUpTimeV1 => ThreadSafe.LazyInit(ref _internalGetUpTimeV1Command, InitializeInternalGetUpTimeV1Command);

		public IInternalSysReadMemoryV1Command InternalReadMemoryV1 => ThreadSafe.LazyInit(ref _internalReadMemoryV1Command, InitializeInternalReadMemoryV1Command);

		public IInternalSysRebootV1Command InternalRebootV1 => ThreadSafe.LazyInit(ref _internalRebootV1Command, InitializeInternalRebootV1Command);

		/// <summary>
		/// Consumed only by SysWriteMemoryV1Command, which calls its CreateCommand once per chunk.
		/// </summary>
		public IInternalSysWriteMemoryV1Command InternalWriteMemoryV1 => ThreadSafe.LazyInit(ref _internalWriteMemoryV1Command, InitializeInternalWriteMemoryV1Command);

		/// <summary>
		/// Stored by the constructor alongside the other dependencies.
		/// </summary>
		private readonly Version _protocolVersion;
		/// <summary>
		/// Shared processor that every command, wrapper and the authentication exchange send
		/// through.
		/// </summary>
		private readonly IPiccoloCommandProcessor _commandProcessor;
		/// <summary>
		/// Passed only to the capability-query commands built in the Initialize methods below.
		/// </summary>
		private readonly ISet<int> _deviceCapabilities;
		/// <summary>
		/// Passed to every other command, including all internal commands and GetCapabilitiesV1.
		/// </summary>
		private readonly ISet<int> _systemCapabilities;
		private readonly ICategorizedLogger _logger;
		/// <summary>
		/// Upper bound on one programming-service payload, handed only to the write-memory wrapper
		/// for chunking.
		/// </summary>
		private readonly int _maximumProgrammingServicePayloadSize;

		/// <summary>
		/// Backing fields for the lazily built commands; each stays null until its property is
		/// first read.
		/// </summary>
		private ISysAuthenticateV1Command _authenticateV1Command;

		private ISysClearExceptionV1Command _clearExceptionV1Command;

		private ISysControlLedV1Command _controlLedV1Command;

		private ISysDelayV1Command _delayV1Command;

		private ISysExecTestCmdV1Command _execTestCmdV1Command;

		private ISysGetAuthenticationChallengeV1Command _getAuthenticationChallengeV1Command;

		private ISysGetBatteryStatusV1Command _getBatteryStatusV1Command;

		private ISysGetCapabilitiesV1Command _getCapabilitiesV1Command;

		private ISysGetControlFlagsV1Command _getControlFlagsV1Command;

		private ISysGetControlFlagsV1aCommand _getControlFlagsV1aCommand;

		private ISysGetDateTimeV1Command _getDateTimeV1Command;

		private ISysGetDeviceManufacturingDataIdCapabilitiesV1Command _getDeviceManufacturingDataIdCapabilitiesV1Command;

		private ISysGetDeviceManufacturingDataIdV2CapabilitiesV1Command _getDeviceManufacturingDataIdV2CapabilitiesV1Command;

		private ISysGetLedFunctionCapabilitiesV1Command _getLedFunctionCapabilitiesV1Command;

		private ISysGetLedPatternCapabilitiesV1Command _getLedPatternCapabilitiesV1Command;

		private ISysGetLedTypeCapabilitiesV1Command _getLedTypeCapabilitiesV1Command;

		private ISysGetLedTypesV1Command _getLedTypesV1Command;

		private ISysGetMemoryTargetsV1Command _getMemoryTargetsV1Command;

		private ISysGetPartitionCapabilitiesV1Command _getPartitionCapabilitiesV1Command;

		private ISysGetPpsMemoryTargetIdCapabilitiesV1Command _getPpsMemoryTargetIdCapabilitiesV1Command;

		private ISysGetProgrammingModeTimeoutV1Command _getProgrammingModeTimeoutV1Command;

		private ISysGetProgrammingModeTimeoutV1aCommand _getProgrammingModeTimeoutV1aCommand;

		private ISysGetRebootBootTypeCapabilitiesV1Command _getRebootBootTypeCapabilitiesV1Command;

		private ISysGetReinitTargetMemoryCapabilitiesV1Command _getReinitTargetMemoryCapabilitiesV1Command;

		private ISysGetStatusV1Command _getStatusV1Command;

		private ISysGetVisibleIndicatorFeatureCapabilitiesV1Command _getVisibleIndicatorFeatureCapabilitiesV1Command;

		private ISysGetWiCrosTxBatteryStatusV1Command _getWiCrosTxBatteryStatusV1Command;

		private ISysNoOpV1Command _noOpV1Command;

		private ISysPowerOffV1Command _powerOffV1Command;

		private ISysProgramMemoryV1Command _programMemoryV1Command;

		private ISysReadI2cV1Command _readI2cV1Command;

		private ISysReadI3cV1Command _readI3cV1Command;

		private ISysReadPmicAnalogV1Command _readPmicAnalogV1Command;

		private ISysReinitV1Command _reinitV1Command;

		private ISysResetDataLogV1Command _resetDataLogV1Command;

		private ISysResetTimestampV1Command _resetTimestampV1Command;

		private ISysResetV1Command _resetV1Command;

		private ISysSetBootPartitionV1Command _setBootPartitionV1Command;

		private ISysSetControlFlagsV1Command _setControlFlagsV1Command;

		private ISysSetControlFlagsV1aCommand _setControlFlagsV1aCommand;

		private ISysSetControlFlagsV1bCommand _setControlFlagsV1bCommand;

		private ISysSetDateTimeV1Command _setDateTimeV1Command;

		private ISysSetSubsystemV1Command _setSubsystemV1Command;

		private ISysSetTestModeV1Command _setTestModeV1Command;

		private ISysSetTestModeV1aCommand _setTestModeV1aCommand;

		private ISysSetTestModeV1bCommand _setTestModeV1bCommand;

		private ISysStartVisibleIndicatorV1Command _startVisibleIndicatorV1Command;

		private ISysStopVisibleIndicatorV1Command _stopVisibleIndicatorV1Command;

		private ISysWriteAdcOffsetTrim0Channel0Drive2V1Command _writeAdcOffsetTrim0Channel0Drive2V1Command;

		private ISysWriteBleMacAddressV1Command _writeBleMacAddressV1Command;

		private ISysWriteBleRecoveryMacAddressV1Command _writeBleRecoveryMacAddressV1Command;

		private ISysWriteCalibrateMicrophoneSensitivityCompletedV1Command _writeCalibrateMicrophoneSensitivityCompletedV1Command;

		private ISysWriteCircuitIdV1Command _writeCircuitIdV1Command;

		private ISysWriteDeviceManufacturingDataV1Command _writeDeviceManufacturingDataV1Command;

		private ISysWriteFrontMicAmpGainV1Command _writeFrontMicAmpGainV1Command;

		private ISysWriteFrontMicDecimationFilterGainV1Command _writeFrontMicDecimationFilterGainV1Command;

		private ISysWriteI2cV1Command _writeI2cV1Command;

		private ISysWriteI3cV1Command _writeI3cV1Command;

		private ISysWriteIdentityResolvingKeyV1Command _writeIdentityResolvingKeyV1Command;

		private ISysWriteNfmiDeviceIdV1Command _writeNfmiDeviceIdV1Command;

		private ISysWritePiccoloPrivateUniqueKeyV1Command _writePiccoloPrivateUniqueKeyV1Command;

		private ISysWriteProvisionedSetIdentityResolvingKeyV1Command _writeProvisionedSetIdentityResolvingKeyV1Command;

		private ISysWriteRearMicAmpGainV1Command _writeRearMicAmpGainV1Command;

		private ISysWriteRearMicDecimationFilterGainV1Command _writeRearMicDecimationFilterGainV1Command;

		private ISysWriteSerialNumberV1Command _writeSerialNumberV1Command;

		private ISysWriteTelecoilAmpGainV1Command _writeTelecoilAmpGainV1Command;

		private ISysWriteTelecoilDecimationFilterGainV1Command _writeTelecoilDecimationFilterGainV1Command;

		private IInternalSysCheckMemoryV1Command _internalCheckMemoryV1Command;

		private IInternalSysCopyMemoryV1Command _internalCopyMemoryV1Command;

		private IInternalSysEchoV1Command _internalEchoV1Command;

		private IInternalSysEraseMemoryV1Command _internalEraseMemoryV1Command;

		private IInternalSysGetTimestampV1Command _internalGetTimestampV1Command;

		private IInternalSysGetUpTimeV1Command _internalGetUpTimeV1Command;

		private IInternalSysReadMemoryV1Command _internalReadMemoryV1Command;

		private IInternalSysRebootV1Command _internalRebootV1Command;

		private IInternalSysWriteMemoryV1Command _internalWriteMemoryV1Command;

		/// <summary>
		/// Factory used only by the AuthenticateV1 property; AuthenticateAsync reaches it through
		/// that property and then builds the command from the challenge answer.
		/// </summary>
		private ISysAuthenticateV1Command InitializeAuthenticateV1Command()
		{
			return new SysAuthenticateV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysClearExceptionV1Command InitializeClearExceptionV1Command()
		{
			return new SysClearExceptionV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysControlLedV1Command InitializeControlLedV1Command()
		{
			return new SysControlLedV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysDelayV1Command InitializeDelayV1Command()
		{
			return new SysDelayV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysExecTestCmdV1Command InitializeExecTestCmdV1Command()
		{
			return new SysExecTestCmdV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		/// <summary>
		/// Used first by AuthenticateAsync to obtain the challenge it must answer.
		/// </summary>
		private ISysGetAuthenticationChallengeV1Command InitializeGetAuthenticationChallengeV1Command()
		{
			return new SysGetAuthenticationChallengeV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		/// <summary>
		/// Backs IsOnBatteryPowerAsync as well as direct callers of GetBatteryStatusV1.
		/// </summary>
		private ISysGetBatteryStatusV1Command InitializeGetBatteryStatusV1Command()
		{
			return new SysGetBatteryStatusV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysGetCapabilitiesV1Command InitializeGetCapabilitiesV1Command()
		{
			return new SysGetCapabilitiesV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysGetControlFlagsV1Command InitializeGetControlFlagsV1Command()
		{
			return new SysGetControlFlagsV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysGetControlFlagsV1aCommand InitializeGetControlFlagsV1aCommand()
		{
			return new SysGetControlFlagsV1aCommand(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysGetDateTimeV1Command InitializeGetDateTimeV1Command()
		{
			return new SysGetDateTimeV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		/// <summary>
		/// From here, the capability-query commands take _deviceCapabilities as their capability
		/// set instead of _systemCapabilities.
		/// </summary>
		private ISysGetDeviceManufacturingDataIdCapabilitiesV1Command InitializeGetDeviceManufacturingDataIdCapabilitiesV1Command()
		{
			return new SysGetDeviceManufacturingDataIdCapabilitiesV1Command(_commandProcessor, _deviceCapabilities, _logger);
		}

		private ISysGetDeviceManufacturingDataIdV2CapabilitiesV1Command InitializeGetDeviceManufacturingDataIdV2CapabilitiesV1Command()
		{
			return new SysGetDeviceManufacturingDataIdV2CapabilitiesV1Command(_commandProcessor, _deviceCapabilities, _logger);
		}

		private ISysGetLedFunctionCapabilitiesV1Command InitializeGetLedFunctionCapabilitiesV1Command()
		{
			return new SysGetLedFunctionCapabilitiesV1Command(_commandProcessor, _deviceCapabilities, _logger);
		}

		private ISysGetLedPatternCapabilitiesV1Command InitializeGetLedPatternCapabilitiesV1Command()
		{
			return new SysGetLedPatternCapabilitiesV1Command(_commandProcessor, _deviceCapabilities, _logger);
		}

		private ISysGetLedTypeCapabilitiesV1Command InitializeGetLedTypeCapabilitiesV1Command()
		{
			return new SysGetLedTypeCapabilitiesV1Command(_commandProcessor, _deviceCapabilities, _logger);
		}

		/// <summary>
		/// Although it sits among the LED capability queries, GetLedTypesV1 is built with the
		/// system capability set.
		/// </summary>
		private ISysGetLedTypesV1Command InitializeGetLedTypesV1Command()
		{
			return new SysGetLedTypesV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		/// <summary>
		/// Built with the system capability set; this is the command whose bitmask fills the
		/// memory-target cache.
		/// </summary>
		private ISysGetMemoryTargetsV1Command InitializeGetMemoryTargetsV1Command()
		{
			return new SysGetMemoryTargetsV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		/// <summary>
		/// Partition capabilities come from the device capability set, like the other capability
		/// queries.
		/// </summary>
		private ISysGetPartitionCapabilitiesV1Command InitializeGetPartitionCapabilitiesV1Command()
		{
			return new SysGetPartitionCapabilitiesV1Command(_commandProcessor, _deviceCapabilities, _logger);
		}

		private ISysGetPpsMemoryTargetIdCapabilitiesV1Command InitializeGetPpsMemoryTargetIdCapabilitiesV1Command()
		{
			return new SysGetPpsMemoryTargetIdCapabilitiesV1Command(_commandProcessor, _deviceCapabilities, _logger);
		}

		private ISysGetProgrammingModeTimeoutV1Command InitializeGetProgrammingModeTimeoutV1Command()
		{
			return new SysGetProgrammingModeTimeoutV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysGetProgrammingModeTimeoutV1aCommand InitializeGetProgrammingModeTimeoutV1aCommand()
		{
			return new SysGetProgrammingModeTimeoutV1aCommand(_commandProcessor, _systemCapabilities, _logger);
		}

		/// <summary>
		/// Reboot boot-type capabilities come from the device capability set, while the reboot
		/// command itself uses the system set through its internal command.
		/// </summary>
		private ISysGetRebootBootTypeCapabilitiesV1Command InitializeGetRebootBootTypeCapabilitiesV1Command()
		{
			return new SysGetRebootBootTypeCapabilitiesV1Command(_commandProcessor, _deviceCapabilities, _logger);
		}

		/// <summary>
		/// Like the other specific capability queries, built with the device capability set.
		/// </summary>
		private ISysGetReinitTargetMemoryCapabilitiesV1Command InitializeGetReinitTargetMemoryCapabilitiesV1Command()
		{
			return new SysGetReinitTargetMemoryCapabilitiesV1Command(_commandProcessor, _deviceCapabilities, _logger);
		}

		private ISysGetStatusV1Command InitializeGetStatusV1Command()
		{
			return new SysGetStatusV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		/// <summary>
		/// Last of the capability queries built with _deviceCapabilities; all factories after this
		/// use the system set.
		/// </summary>
		private ISysGetVisibleIndicatorFeatureCapabilitiesV1Command InitializeGetVisibleIndicatorFeatureCapabilitiesV1Command()
		{
			return new SysGetVisibleIndicatorFeatureCapabilitiesV1Command(_commandProcessor, _deviceCapabilities, _logger);
		}

		private ISysGetWiCrosTxBatteryStatusV1Command InitializeGetWiCrosTxBatteryStatusV1Command()
		{
			return new SysGetWiCrosTxBatteryStatusV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysNoOpV1Command InitializeNoOpV1Command()
		{
			return new SysNoOpV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysPowerOffV1Command InitializePowerOffV1Command()
		{
			return new SysPowerOffV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysProgramMemoryV1Command InitializeProgramMemoryV1Command()
		{
			return new SysProgramMemoryV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysReadI2cV1Command InitializeReadI2cV1Command()
		{
			return new SysReadI2cV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysReadI3cV1Command InitializeReadI3cV1Command()
		{
			return new SysReadI3cV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysReadPmicAnalogV1Command InitializeReadPmicAnalogV1Command()
		{
			return new SysReadPmicAnalogV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysReinitV1Command InitializeReinitV1Command()
		{
			return new SysReinitV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysResetDataLogV1Command InitializeResetDataLogV1Command()
		{
			return new SysResetDataLogV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysResetTimestampV1Command InitializeResetTimestampV1Command()
		{
			return new SysResetTimestampV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysResetV1Command InitializeResetV1Command()
		{
			return new SysResetV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysSetBootPartitionV1Command InitializeSetBootPartitionV1Command()
		{
			return new SysSetBootPartitionV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysSetControlFlagsV1Command InitializeSetControlFlagsV1Command()
		{
			return new SysSetControlFlagsV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysSetControlFlagsV1aCommand InitializeSetControlFlagsV1aCommand()
		{
			return new SysSetControlFlagsV1aCommand(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysSetControlFlagsV1bCommand InitializeSetControlFlagsV1bCommand()
		{
			return new SysSetControlFlagsV1bCommand(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysSetDateTimeV1Command InitializeSetDateTimeV1Command()
		{
			return new SysSetDateTimeV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysSetSubsystemV1Command InitializeSetSubsystemV1Command()
		{
			return new SysSetSubsystemV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysSetTestModeV1Command InitializeSetTestModeV1Command()
		{
			return new SysSetTestModeV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysSetTestModeV1aCommand InitializeSetTestModeV1aCommand()
		{
			return new SysSetTestModeV1aCommand(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysSetTestModeV1bCommand InitializeSetTestModeV1bCommand()
		{
			return new SysSetTestModeV1bCommand(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysStartVisibleIndicatorV1Command InitializeStartVisibleIndicatorV1Command()
		{
			return new SysStartVisibleIndicatorV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysStopVisibleIndicatorV1Command InitializeStopVisibleIndicatorV1Command()
		{
			return new SysStopVisibleIndicatorV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysWriteAdcOffsetTrim0Channel0Drive2V1Command InitializeWriteAdcOffsetTrim0Channel0Drive2V1Command()
		{
			return new SysWriteAdcOffsetTrim0Channel0Drive2V1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysWriteBleMacAddressV1Command InitializeWriteBleMacAddressV1Command()
		{
			return new SysWriteBleMacAddressV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysWriteBleRecoveryMacAddressV1Command InitializeWriteBleRecoveryMacAddressV1Command()
		{
			return new SysWriteBleRecoveryMacAddressV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysWriteCalibrateMicrophoneSensitivityCompletedV1Command InitializeWriteCalibrateMicrophoneSensitivityCompletedV1Command()
		{
			return new SysWriteCalibrateMicrophoneSensitivityCompletedV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysWriteCircuitIdV1Command InitializeWriteCircuitIdV1Command()
		{
			return new SysWriteCircuitIdV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysWriteDeviceManufacturingDataV1Command InitializeWriteDeviceManufacturingDataV1Command()
		{
			return new SysWriteDeviceManufacturingDataV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysWriteFrontMicAmpGainV1Command InitializeWriteFrontMicAmpGainV1Command()
		{
			return new SysWriteFrontMicAmpGainV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysWriteFrontMicDecimationFilterGainV1Command InitializeWriteFrontMicDecimationFilterGainV1Command()
		{
			return new SysWriteFrontMicDecimationFilterGainV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysWriteI2cV1Command InitializeWriteI2cV1Command()
		{
			return new SysWriteI2cV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysWriteI3cV1Command InitializeWriteI3cV1Command()
		{
			return new SysWriteI3cV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysWriteIdentityResolvingKeyV1Command InitializeWriteIdentityResolvingKeyV1Command()
		{
			return new SysWriteIdentityResolvingKeyV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysWriteNfmiDeviceIdV1Command InitializeWriteNfmiDeviceIdV1Command()
		{
			return new SysWriteNfmiDeviceIdV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysWritePiccoloPrivateUniqueKeyV1Command InitializeWritePiccoloPrivateUniqueKeyV1Command()
		{
			return new SysWritePiccoloPrivateUniqueKeyV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysWriteProvisionedSetIdentityResolvingKeyV1Command InitializeWriteProvisionedSetIdentityResolvingKeyV1Command()
		{
			return new SysWriteProvisionedSetIdentityResolvingKeyV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysWriteRearMicAmpGainV1Command InitializeWriteRearMicAmpGainV1Command()
		{
			return new SysWriteRearMicAmpGainV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysWriteRearMicDecimationFilterGainV1Command InitializeWriteRearMicDecimationFilterGainV1Command()
		{
			return new SysWriteRearMicDecimationFilterGainV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysWriteSerialNumberV1Command InitializeWriteSerialNumberV1Command()
		{
			return new SysWriteSerialNumberV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysWriteTelecoilAmpGainV1Command InitializeWriteTelecoilAmpGainV1Command()
		{
			return new SysWriteTelecoilAmpGainV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private ISysWriteTelecoilDecimationFilterGainV1Command InitializeWriteTelecoilDecimationFilterGainV1Command()
		{
			return new SysWriteTelecoilDecimationFilterGainV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		/// <summary>
		/// The internal command factories all use the system capability set, so each public wrapper
		/// reports IsSupported from that set.
		/// </summary>
		private IInternalSysCheckMemoryV1Command InitializeInternalCheckMemoryV1Command()
		{
			return new InternalSysCheckMemoryV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private IInternalSysCopyMemoryV1Command InitializeInternalCopyMemoryV1Command()
		{
			return new InternalSysCopyMemoryV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private IInternalSysEchoV1Command InitializeInternalEchoV1Command()
		{
			return new InternalSysEchoV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private IInternalSysEraseMemoryV1Command InitializeInternalEraseMemoryV1Command()
		{
			return new InternalSysEraseMemoryV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private IInternalSysGetTimestampV1Command InitializeInternalGetTimestampV1Command()
		{
			return new InternalSysGetTimestampV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private IInternalSysGetUpTimeV1Command InitializeInternalGetUpTimeV1Command()
		{
			return new InternalSysGetUpTimeV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private IInternalSysReadMemoryV1Command InitializeInternalReadMemoryV1Command()
		{
			return new InternalSysReadMemoryV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private IInternalSysRebootV1Command InitializeInternalRebootV1Command()
		{
			return new InternalSysRebootV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		private IInternalSysWriteMemoryV1Command InitializeInternalWriteMemoryV1Command()
		{
			return new InternalSysWriteMemoryV1Command(_commandProcessor, _systemCapabilities, _logger);
		}

		/// <summary>
		/// Public echo command that delegates encoding to the internal echo command and adds a
		/// length check on the reply.
		/// </summary>
		private class SysEchoV1Command : ISysEchoV1Command, IIsSupportedCommand
		{
			private readonly IInternalSysEchoV1Command _internalCommand;
			private readonly IPiccoloCommandProcessor _commandProcessor;
			public SysEchoV1Command(IInternalSysEchoV1Command internalCommand, IPiccoloCommandProcessor commandProcessor)
			{
				_internalCommand = internalCommand;
				_commandProcessor = commandProcessor;
			}
			/// <summary>
			/// Support is decided entirely by the internal command; the wrapper adds no condition
			/// of its own.
			/// </summary>
			public bool IsSupported => _internalCommand.IsSupported;

			/// <summary>
			/// Builds a fresh wrapped command per call and runs it through the shared processor,
			/// returning the decoded reply bytes.
			/// </summary>
			public async Task<byte[]> EchoAsync(IReadOnlyList<byte> inputData)
			{
				return await _commandProcessor.ExecuteCommandAsync(CreateCommand(inputData)).ConfigureAwait(false);
			}

			/// <summary>
			/// The input data is kept alongside the internal command so the decoder can compare the
			/// reply length with it.
			/// </summary>
			public IPiccoloCommand<byte[]> CreateCommand(IReadOnlyList<byte> inputData)
			{
				return new EchoPiccoloCommand(_internalCommand.CreateCommand(inputData), inputData);
			}

			/// <summary>
			/// Forwards service type, lock requirement and command bytes to the internal command;
			/// only response decoding is changed.
			/// </summary>
			private class EchoPiccoloCommand : IPiccoloCommand<byte[]>
			{
				private readonly IPiccoloCommand<byte[]> _internalCommand;
				private readonly IReadOnlyList<byte> _inputData;
				public EchoPiccoloCommand(IPiccoloCommand<byte[]> internalCommand, IReadOnlyList<byte> inputData)
				{
					_internalCommand = internalCommand;
					_inputData = inputData;
				}
				public byte[] DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
				{
					// The internal decoder runs first, and any exception it throws propagates
					// before the length check.
					var result = _internalCommand.DecodeResponse(responseFromAid, out remainingBytes);
					// A reply shorter than the data sent is rejected, and the message includes the
					// whole raw response as space-separated hex.
					if (result.Length < _inputData.Count())
					{
						throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to a command: " + responseFromAid.ToHexString(" "));
					}

					// Overrides whatever remaining bytes the internal decoder reported, skipping
					// exactly as many bytes as were sent; with 3 bytes sent and a 5-byte response,
					// the last 2 bytes remain.
					remainingBytes = responseFromAid.Skip(_inputData.Count());
					return result;
				}
				public PiccoloServiceType Service => _internalCommand.Service;
				public bool IsProgrammingLockRequired => _internalCommand.IsProgrammingLockRequired;
				public IReadOnlyList<byte> CommandBytes => _internalCommand.CommandBytes;
			}
		}
		/// <summary>
		/// Public timestamp command that reuses the internal command for its request bytes but
		/// decodes the reply itself.
		/// </summary>
		private class GetTimestampV1Command : ISysGetTimestampV1Command, IIsSupportedCommand
		{
			private readonly IInternalSysGetTimestampV1Command _internalCommand;
			private readonly IPiccoloCommandProcessor _commandProcessor;
			public GetTimestampV1Command(IInternalSysGetTimestampV1Command internalCommand, IPiccoloCommandProcessor commandProcessor)
			{
				_internalCommand = internalCommand;
				_commandProcessor = commandProcessor;
			}
			public bool IsSupported => _internalCommand.IsSupported;

			public async Task<TimeSpan> GetTimestampAsync()
			{
				return await _commandProcessor.ExecuteCommandAsync(CreateCommand()).ConfigureAwait(false);
			}

			public IPiccoloCommand<TimeSpan> CreateCommand()
			{
				// A new wrapper is created around a new internal command each time, so decoding
				// keeps no state between calls.
				return new GetTimestampPiccoloCommand(_internalCommand.CreateCommand());
			}

			/// <summary>
			/// The internal command's decoder is never called; only its service type, lock
			/// requirement and bytes are forwarded.
			/// </summary>
			private class GetTimestampPiccoloCommand : IPiccoloCommand<TimeSpan>
			{
				private readonly IPiccoloCommand<uint> _internalCommand;
				public GetTimestampPiccoloCommand(IPiccoloCommand<uint> internalCommand)
				{
					_internalCommand = internalCommand;
				}
				public TimeSpan DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
				{
					// At least four bytes are required; any extra bytes are passed on as remaining
					// rather than rejected.
					const int ExpectedSize = 4;
					var data = (IReadOnlyList<byte>)responseFromAid;
					if (data.Count < ExpectedSize)
					{
						throw new InvalidOperationException("Aid returned result of incorrect length: " + data.ToHexString(" "));
					}

					remainingBytes = responseFromAid.Skip(ExpectedSize);
					// The four bytes are read as an int and reinterpreted unchecked as uint so
					// large values stay positive, then multiplied by 10 ticks, making each unit
					// one microsecond; a raw 1,000,000 gives 10,000,000 ticks, which is one
					// second.
					return new TimeSpan(unchecked((uint)data.GetInt(0, true)) * 10L);
				}
				public PiccoloServiceType Service => _internalCommand.Service;
				public bool IsProgrammingLockRequired => _internalCommand.IsProgrammingLockRequired;
				public IReadOnlyList<byte> CommandBytes => _internalCommand.CommandBytes;
			}
		}
		/// <summary>
		/// Public reboot command that maps the public boot mode to the internal boot-type enum.
		/// </summary>
		private class RebootV1Command : ISysRebootV1Command, IIsSupportedCommand
		{
			private readonly IInternalSysRebootV1Command _internalCommand;
			private readonly IPiccoloCommandProcessor _commandProcessor;
			public RebootV1Command(IInternalSysRebootV1Command internalCommand, IPiccoloCommandProcessor commandProcessor)
			{
				_internalCommand = internalCommand;
				_commandProcessor = commandProcessor;
			}
			public bool IsSupported => _internalCommand.IsSupported;

			public async Task RebootAsync(BootMode bootType, RebootPartitionsV1 partition)
			{
				await _commandProcessor.ExecuteCommandAsync(CreateCommand(bootType, partition)).ConfigureAwait(false);
			}

			public IPiccoloCommand<INullResponse> CreateCommand(BootMode bootType, RebootPartitionsV1 partition)
			{
				// The enum conversion is a plain numeric cast, so the result depends on both enums
				// sharing values, and a BootMode value with no match passes through as its raw
				// number.
				return _internalCommand.CreateCommand((SysRebootV1BootType)bootType, partition);
			}
		}
		/// <summary>
		/// Public memory-check command; it forwards arguments unchanged and returns the internal
		/// command's 16-bit result.
		/// </summary>
		private class SysCheckMemoryV1Command : ISysCheckMemoryV1Command, IIsSupportedCommand
		{
			private readonly SystemSubsystem _parent;
			private readonly IInternalSysCheckMemoryV1Command _internalCommand;
			private readonly IPiccoloCommandProcessor _commandProcessor;
			public SysCheckMemoryV1Command(SystemSubsystem parent, IInternalSysCheckMemoryV1Command internalCommand, IPiccoloCommandProcessor commandProcessor)
			{
				_parent = parent;
				_internalCommand = internalCommand;
				_commandProcessor = commandProcessor;
			}
			public bool IsSupported => _internalCommand.IsSupported;

			/// <summary>
			/// Returns the processor's task directly instead of awaiting it, so exceptions from
			/// building the command are thrown synchronously.
			/// </summary>
			public Task<ushort> CheckMemoryAsync(MemoryTargetIdsV1 spaceId, uint length, uint address)
			{
				return _commandProcessor.ExecuteCommandAsync(CreateCommand(spaceId, length, address));
			}

			public IPiccoloCommand<ushort> CreateCommand(MemoryTargetIdsV1 spaceId, uint length, uint address)
			{
				return _internalCommand.CreateCommand(spaceId, length, address);
			}
		}
		/// <summary>
		/// Public memory-copy command that rejects disallowed source and target pairs before any
		/// command is built or sent.
		/// </summary>
		private class SysCopyMemoryV1Command : ISysCopyMemoryV1Command, IIsSupportedCommand
		{
			private readonly SystemSubsystem _parent;
			private readonly IInternalSysCopyMemoryV1Command _internalCommand;
			private readonly IPiccoloCommandProcessor _commandProcessor;
			public SysCopyMemoryV1Command(SystemSubsystem parent, IInternalSysCopyMemoryV1Command internalCommand, IPiccoloCommandProcessor commandProcessor)
			{
				_parent = parent;
				_internalCommand = internalCommand;
				_commandProcessor = commandProcessor;
			}
			public bool IsSupported => _internalCommand.IsSupported;

			public Task CopyMemoryAsync(CopyMemoryTargetIdsV1 sourceId, CopyMemoryTargetIdsV1 targetId, uint length, uint sourceAddress, uint targetAddress)
			{
				return _commandProcessor.ExecuteCommandAsync(CreateCommand(sourceId, targetId, length, sourceAddress, targetAddress));
			}

			public IPiccoloCommand<INullResponse> CreateCommand(CopyMemoryTargetIdsV1 sourceId, CopyMemoryTargetIdsV1 targetId, uint length, uint sourceAddress, uint targetAddress)
			{
				// Validation runs in CreateCommand, so both CopyMemoryAsync and callers that only
				// build the command get the exception before anything reaches the device.
				if (!IsCopyAllowed(sourceId, targetId))
				{
					throw new InvalidOperationException($"Cannot copy from '{sourceId}' memory to '{targetId}' memory.");
				}

				return _internalCommand.CreateCommand(sourceId, targetId, length, sourceAddress, targetAddress);
			}

			/// <summary>
			/// Rules: either id outside the defined enum values is refused; a copy within BleNvm or
			/// within NfmiNvm is refused; every other pair, including same-memory copies of other
			/// targets, is allowed. For example, (BleNvm, NfmiNvm) returns true, but (BleNvm,
			/// BleNvm) returns false.
			/// </summary>
			private static bool IsCopyAllowed(CopyMemoryTargetIdsV1 source, CopyMemoryTargetIdsV1 target)
			{
				if (!Enum.IsDefined(typeof(CopyMemoryTargetIdsV1), (int)source)
					|| !Enum.IsDefined(typeof(CopyMemoryTargetIdsV1), (int)target))
				{
					return false;
				}

				return (source, target) switch
				{
					(CopyMemoryTargetIdsV1.BleNvm, CopyMemoryTargetIdsV1.BleNvm) => false,
					(CopyMemoryTargetIdsV1.NfmiNvm, CopyMemoryTargetIdsV1.NfmiNvm) => false,
					_ => true,
				};
			}
		}
		/// <summary>
		/// Public memory-erase command; arguments go to the internal command unchanged and no range
		/// checks are made here.
		/// </summary>
		private class SysEraseMemoryV1Command : ISysEraseMemoryV1Command, IIsSupportedCommand
		{
			private readonly SystemSubsystem _parent;
			private readonly IInternalSysEraseMemoryV1Command _internalCommand;
			private readonly IPiccoloCommandProcessor _commandProcessor;
			public SysEraseMemoryV1Command(SystemSubsystem parent, IInternalSysEraseMemoryV1Command internalCommand, IPiccoloCommandProcessor commandProcessor)
			{
				_parent = parent;
				_internalCommand = internalCommand;
				_commandProcessor = commandProcessor;
			}
			public bool IsSupported => _internalCommand.IsSupported;

			public Task EraseMemoryAsync(EraseMemoryTargetIdsV1 spaceId, uint length, uint address)
			{
				return _commandProcessor.ExecuteCommandAsync(CreateCommand(spaceId, length, address));
			}

			public IPiccoloCommand<INullResponse> CreateCommand(EraseMemoryTargetIdsV1 spaceId, uint length, uint address)
			{
				return _internalCommand.CreateCommand(spaceId, length, address);
			}
		}
		/// <summary>
		/// Public memory-read command; the length is a 16-bit value, so one read can request at
		/// most 65,535 units.
		/// </summary>
		private class SysReadMemoryV1Command : ISysReadMemoryV1Command, IIsSupportedCommand
		{
			private readonly SystemSubsystem _parent;
			private readonly IInternalSysReadMemoryV1Command _internalCommand;
			private readonly IPiccoloCommandProcessor _commandProcessor;
			public SysReadMemoryV1Command(SystemSubsystem parent, IInternalSysReadMemoryV1Command internalCommand, IPiccoloCommandProcessor commandProcessor)
			{
				_parent = parent;
				_internalCommand = internalCommand;
				_commandProcessor = commandProcessor;
			}
			public bool IsSupported => _internalCommand.IsSupported;

			public Task<byte[]> ReadMemoryAsync(MemoryTargetIdsV1 spaceId, ushort length, uint address)
			{
				return _commandProcessor.ExecuteCommandAsync(CreateCommand(spaceId, length, address));
			}

			public IPiccoloCommand<byte[]> CreateCommand(MemoryTargetIdsV1 spaceId, ushort length, uint address)
			{
				return _internalCommand.CreateCommand(spaceId, length, address);
			}
		}
		/// <summary>
		/// Public memory-write command that splits data into payload-sized chunks, builds one
		/// internal write per chunk at an advancing word address, and sends them as a batch.
		/// </summary>
		private class SysWriteMemoryV1Command : ISysWriteMemoryV1Command, IIsSupportedCommand
		{
			private readonly SystemSubsystem _parent;
			private readonly IInternalSysWriteMemoryV1Command _internalCommand;
			private readonly IPiccoloCommandProcessor _commandProcessor;
			private readonly int _maximumProgrammingServicePayloadSize;

			/// <summary>
			/// Bytes of each payload reserved for the write's own fields, subtracted before
			/// computing how much data fits in one command.
			/// </summary>
			private const int SubCommandByteCount = 9;
			public SysWriteMemoryV1Command(SystemSubsystem parent, IInternalSysWriteMemoryV1Command internalCommand, IPiccoloCommandProcessor commandProcessor, int maximumProgrammingServicePayloadSize)
			{
				_parent = parent;
				_internalCommand = internalCommand;
				_commandProcessor = commandProcessor;
				_maximumProgrammingServicePayloadSize = maximumProgrammingServicePayloadSize;
			}
			public bool IsSupported => _internalCommand.IsSupported;

			/// <summary>
			/// All chunk commands are built before ExecuteCommandsAsync is called, so argument
			/// errors surface before anything is sent.
			/// </summary>
			public Task WriteMemoryAsync(MemoryTargetIdsV1 spaceId, uint address, IReadOnlyList<byte> data)
			{
				return _commandProcessor.ExecuteCommandsAsync(CreateCommands(spaceId, address, data));
			}

			/// <summary>
			/// Bytes per addressable word for each memory target. Any other target throws
			/// ArgumentOutOfRangeException, which happens in CreateCommands before any command is
			/// built.
			/// </summary>
			private static ushort GetWordSize(MemoryTargetIdsV1 id)
			{
				return id switch
				{
					MemoryTargetIdsV1.EzairoCfxXRam => 3,
					MemoryTargetIdsV1.EzairoCfxYRam => 3,
					MemoryTargetIdsV1.EzairoCfxPRam => 4,
					MemoryTargetIdsV1.EzairoEeprom => 1,
					MemoryTargetIdsV1.EzairoFlash => 1,
					MemoryTargetIdsV1.EzairoCm3Ram => 1,
					MemoryTargetIdsV1.BleNvm => 1,
					MemoryTargetIdsV1.RicNvm => 1,
					MemoryTargetIdsV1.BleRam => 1,
					MemoryTargetIdsV1.NfmiNvm => 4,
					_ => throw new ArgumentOutOfRangeException(nameof(id), id, null),
				};
			}

			/// <summary>
			/// Lazily yields copies of consecutive ranges, each a whole number of words. Example:
			/// payload 64 and 3-byte words give (64 - 9) / 3 = 18 words, so 54-byte chunks; 100
			/// bytes split into 54 and 46.
			/// </summary>
			private IEnumerable<List<byte>> ChunkData(IReadOnlyList<byte> data, int wordSizeInBytes)
			{
				var dataList = data.AsList();
				var wordsPerPayload = (_maximumProgrammingServicePayloadSize - SubCommandByteCount) / wordSizeInBytes;
				var maximumChunkSize = wordsPerPayload * wordSizeInBytes;
				// The final chunk takes whatever is left, so it can be shorter than the others and
				// is not forced to a whole number of words.
				for (var index = 0; index < dataList.Count; index += maximumChunkSize)
				{
					yield return dataList.GetRange(index, Math.Min(maximumChunkSize, dataList.Count - index));
				}
			}
			/// <summary>
			/// Data must hold at least one byte. Each chunk becomes one command whose address is
			/// the start address plus the words already written, so addresses count in words, not
			/// bytes.
			/// </summary>
			public IEnumerable<IPiccoloCommand<INullResponse>> CreateCommands(MemoryTargetIdsV1 spaceId, uint address, IReadOnlyList<byte> data)
			{
				if (data.Count < 1)
				{
					throw new ArgumentOutOfRangeException(nameof(data), "Data must contain at least one element.");
				}

				// Word offset from the start address, advanced after each chunk is turned into a
				// command.
				var offset = 0u;

				var wordSize = GetWordSize(spaceId);

				// Because ChunkData is an iterator, the Count() call below and the foreach each
				// enumerate it, and each enumeration copies the ranges again.
				var chunkedData = ChunkData(data, wordSize);

				var commands = new List<IPiccoloCommand<INullResponse>>(chunkedData.Count());
				foreach (var chunk in chunkedData)
				{
					commands.Add(_internalCommand.CreateCommand(spaceId, address + offset, chunk));
					// Advances by words with integer division: with 3-byte words, start 0x100 and
					// chunks of 54 and 46 bytes, the commands target 0x100 and 0x112, and the
					// trailing 46 bytes count as 15 words.
					offset += (uint)(chunk.Count / wordSize);
				}

				return commands;
			}
		}
		/// <summary>
		/// Public uptime command that keeps the internal decoding and only converts its integer
		/// result into a TimeSpan.
		/// </summary>
		private class SysGetUpTimeV1Command : ISysGetUpTimeV1Command, IIsSupportedCommand
		{
			private readonly IInternalSysGetUpTimeV1Command _internalCommand;
			private readonly IPiccoloCommandProcessor _commandProcessor;
			public SysGetUpTimeV1Command(IInternalSysGetUpTimeV1Command internalCommand, IPiccoloCommandProcessor commandProcessor)
			{
				_internalCommand = internalCommand;
				_commandProcessor = commandProcessor;
			}
			public bool IsSupported => _internalCommand.IsSupported;

			public Task<TimeSpan> GetUpTimeAsync()
			{
				return _commandProcessor.ExecuteCommandAsync(CreateCommand());
			}

			public IPiccoloCommand<TimeSpan> CreateCommand()
			{
				// The wrapper is recreated for each command, pairing the conversion with a fresh
				// internal command.
				return new WrappedCommand(_internalCommand.CreateCommand());
			}
			/// <summary>
			/// Forwards everything to the internal command, including remaining-byte handling; only
			/// the result type changes.
			/// </summary>
			private class WrappedCommand : IPiccoloCommand<TimeSpan>
			{
				private readonly IPiccoloCommand<uint> _internalCommand;
				public WrappedCommand(IPiccoloCommand<uint> internalCommand)
				{
					_internalCommand = internalCommand;
				}
				public TimeSpan DecodeResponse(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
				{
					// The decoded integer is taken as milliseconds, so a raw value of 1500 becomes
					// 1.5 seconds.
					return TimeSpan.FromMilliseconds(_internalCommand.DecodeResponse(responseFromAid, out remainingBytes));
				}
				public PiccoloServiceType Service => _internalCommand.Service;
				public bool IsProgrammingLockRequired => _internalCommand.IsProgrammingLockRequired;
				public IReadOnlyList<byte> CommandBytes => _internalCommand.CommandBytes;
			}
		}
	}
}
