/*
 * Exposes the firmware update commands of the Piccolo protocol as command objects that are created
 * on first use. All of them share one command processor, one logger and the device's capability
 * sets. Most properties build a command directly. RequestV1 and WriteParcelV1 instead return
 * public wrappers around the internal request and write-parcel commands; the wrappers fill in
 * defaults and check arguments before the internal command builds the protocol command. A parcel
 * write goes from WriteParcelAsync through CreateCommand, which checks length, sequence number and
 * parcel type and computes a missing CRC, then to the internal command, and the command processor
 * runs the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	internal class DeviceFirmwareUpdateSubsystem : IDeviceFirmwareUpdateSubsystem, IInternalDeviceFirmwareUpdateSubsystem
	{
		public DeviceFirmwareUpdateSubsystem(Version protocolVersion, IPiccoloCommandProcessor commandProcessor,
			ISet<int> deviceCapabilities, ISet<int> deviceFirmwareUpdateCapabilities, ICategorizedLogger logger)
		{
			_protocolVersion = protocolVersion;
			_commandProcessor = commandProcessor;
			_deviceCapabilities = deviceCapabilities;
			_deviceFirmwareUpdateCapabilities = deviceFirmwareUpdateCapabilities;
			_logger = logger;
		}

		/// <summary>
		/// Each command property creates its object on first read, stores it in its backing field
		/// and returns that same instance on later reads. Reading RequestV1 also creates
		/// InternalRequestV1, because the wrapper is built around it.
		/// </summary>
		public IDfuRequestV1Command RequestV1 => _dfuRequestV1 ?? (_dfuRequestV1 =
			new DfuRequestV1Command(InternalRequestV1, _commandProcessor));
		
		public IDfuWriteParcelV1Command WriteParcelV1 => _dfuWriteParcelV1Command ?? (_dfuWriteParcelV1Command =
			new DfuWriteParcelV1Command(InternalWriteParcelV1, _commandProcessor));
		
		public IDfuGetCapabilitiesV1Command GetCapabilitiesV1 => _getCapabilitiesV1Command ?? (_getCapabilitiesV1Command =
			new DfuGetCapabilitiesV1Command(_commandProcessor, _deviceFirmwareUpdateCapabilities, _logger));
		
		public IDfuGetControlFlagsV1Command GetControlFlagsV1 => _getControlFlagsV1Command ?? (_getControlFlagsV1Command =
			new DfuGetControlFlagsV1Command(_commandProcessor, _deviceFirmwareUpdateCapabilities, _logger));
		
		/// <summary>
		/// This command and GetRequestCapabilitiesV1 receive the general device capability set. The
		/// other directly built commands receive the firmware update capability set.
		/// </summary>
		public IDfuGetControlParcelCapabilitiesV1Command GetControlParcelCapabilitiesV1 => _getControlParcelCapabilitiesV1Command ?? (_getControlParcelCapabilitiesV1Command =
			new DfuGetControlParcelCapabilitiesV1Command(_commandProcessor, _deviceCapabilities, _logger));
		
		public IDfuGetPackageCapabilitiesV1Command GetPackageCapabilitiesV1 => _getPackageCapabilitiesV1Command ?? (_getPackageCapabilitiesV1Command =
			new DfuGetPackageCapabilitiesV1Command(_commandProcessor, _deviceFirmwareUpdateCapabilities, _logger));
		
		public IDfuGetPackageInfoV1Command GetPackageInfoV1 => _getPackageInfoV1Command ?? (_getPackageInfoV1Command =
			new DfuGetPackageInfoV1Command(_commandProcessor, _deviceFirmwareUpdateCapabilities, _logger));
		
		public IDfuGetPackageInfoV1aCommand GetPackageInfoV1a => _getPackageInfoV1aCommand ?? (_getPackageInfoV1aCommand =
			new DfuGetPackageInfoV1aCommand(_commandProcessor, _deviceFirmwareUpdateCapabilities, _logger));
		
		public IDfuGetRequestCapabilitiesV1Command GetRequestCapabilitiesV1 => _getRequestCapabilitiesV1Command ?? (_getRequestCapabilitiesV1Command =
			new DfuGetRequestCapabilitiesV1Command(_commandProcessor, _deviceCapabilities, _logger));
		
		public IDfuGetScriptCapabilitiesV1Command GetScriptCapabilitiesV1 => _getScriptCapabilitiesV1Command ?? (_getScriptCapabilitiesV1Command =
			new DfuGetScriptCapabilitiesV1Command(_commandProcessor, _deviceFirmwareUpdateCapabilities, _logger));
		
		public IDfuGetStatusV1Command GetStatusV1 => _getStatusV1Command ?? (_getStatusV1Command =
			new DfuGetStatusV1Command(_commandProcessor, _deviceFirmwareUpdateCapabilities, _logger));
		
		public IDfuGetStatusV1aCommand GetStatusV1a => _getStatusV1aCommand ?? (_getStatusV1aCommand =
			new DfuGetStatusV1aCommand(_commandProcessor, _deviceFirmwareUpdateCapabilities, _logger));
		
		public IDfuHashNvmBlockV1Command HashNvmBlockV1 => _hashNvmBlockV1Command ?? (_hashNvmBlockV1Command =
			new DfuHashNvmBlockV1Command(_commandProcessor, _deviceFirmwareUpdateCapabilities, _logger));
		
		public IDfuNoOpV1Command NoOpV1 => _noOpV1Command ?? (_noOpV1Command =
			new DfuNoOpV1Command(_commandProcessor, _deviceFirmwareUpdateCapabilities, _logger));
		
		public IDfuSetControlFlagsV1Command SetControlFlagsV1 => _setControlFlagsV1Command ?? (_setControlFlagsV1Command =
			new DfuSetControlFlagsV1Command(_commandProcessor, _deviceFirmwareUpdateCapabilities, _logger));
		
		public IDfuWriteParcelAsyncV1Command WriteParcelAsyncV1 => _writeParcelAsyncV1Command ?? (_writeParcelAsyncV1Command =
			new DfuWriteParcelAsyncV1Command(_commandProcessor, _deviceFirmwareUpdateCapabilities, _logger));
		
		/// <summary>
		/// The wrappers behind RequestV1 and WriteParcelV1 hold these same cached instances, so the
		/// public and internal paths reach one internal command object.
		/// </summary>
		public IInternalDfuRequestV1Command InternalRequestV1 => _internalRequestV1Command ?? (_internalRequestV1Command =
			new InternalDfuRequestV1Command(_commandProcessor, _deviceFirmwareUpdateCapabilities, _logger));
		
		public IInternalDfuWriteParcelV1Command InternalWriteParcelV1 => _internalWriteParcelV1Command ?? (_internalWriteParcelV1Command =
			new InternalDfuWriteParcelV1Command(_commandProcessor, _deviceFirmwareUpdateCapabilities, _logger));
		
		private readonly Version _protocolVersion;
		private readonly IPiccoloCommandProcessor _commandProcessor;
		/// <summary>
		/// Device capability codes, passed only to the control-parcel and request capability
		/// commands.
		/// </summary>
		private readonly ISet<int> _deviceCapabilities;
		/// <summary>
		/// Firmware update capability codes, passed to every other directly built command and to
		/// both internal commands.
		/// </summary>
		private readonly ISet<int> _deviceFirmwareUpdateCapabilities;
		private readonly ICategorizedLogger _logger;
		
		private IDfuRequestV1Command _dfuRequestV1;
		private DfuWriteParcelV1Command _dfuWriteParcelV1Command;
		private IDfuGetCapabilitiesV1Command _getCapabilitiesV1Command;
		private IDfuGetControlFlagsV1Command _getControlFlagsV1Command;
		private IDfuGetControlParcelCapabilitiesV1Command _getControlParcelCapabilitiesV1Command;
		private IDfuGetPackageCapabilitiesV1Command _getPackageCapabilitiesV1Command;
		private IDfuGetPackageInfoV1Command _getPackageInfoV1Command;
		private IDfuGetPackageInfoV1aCommand _getPackageInfoV1aCommand;
		private IDfuGetRequestCapabilitiesV1Command _getRequestCapabilitiesV1Command;
		private IDfuGetScriptCapabilitiesV1Command _getScriptCapabilitiesV1Command;
		private IDfuGetStatusV1Command _getStatusV1Command;
		private IDfuGetStatusV1aCommand _getStatusV1aCommand;
		private IDfuHashNvmBlockV1Command _hashNvmBlockV1Command;
		private IDfuNoOpV1Command _noOpV1Command;
		private IDfuSetControlFlagsV1Command _setControlFlagsV1Command;
		private IDfuWriteParcelAsyncV1Command _writeParcelAsyncV1Command;
		private IInternalDfuRequestV1Command _internalRequestV1Command;
		private IInternalDfuWriteParcelV1Command _internalWriteParcelV1Command;
		
		/// <summary>
		/// Takes support from the internal command and sends requests without a payload.
		/// </summary>
		private class DfuRequestV1Command : IDfuRequestV1Command
		{
			public DfuRequestV1Command(IInternalDfuRequestV1Command internalCommand, IPiccoloCommandProcessor commandProcessor)
			{
				_internalCommand = internalCommand;
				_commandProcessor = commandProcessor;
			}
			
			public bool IsSupported => _internalCommand.IsSupported;
			
			public async Task<DfuErrors> RequestAsync(DfuRequestsV1 request)
			{
				return await _commandProcessor
					.ExecuteCommandAsync(CreateCommand(request)).ConfigureAwait(false);
			}
			
			public IPiccoloCommand<DfuErrors> CreateCommand(DfuRequestsV1 request)
			{
				// The internal command also accepts a payload; this wrapper always passes an empty
				// byte array.
				return _internalCommand.CreateCommand(request, System.Array.Empty<byte>());
			}
			
			private readonly IInternalDfuRequestV1Command _internalCommand;
			private readonly IPiccoloCommandProcessor _commandProcessor;
		}
		
		/// <summary>
		/// Turns a byte list into a parcel size code and checks every argument before the internal
		/// write-parcel command sees them.
		/// </summary>
		public class DfuWriteParcelV1Command : IDfuWriteParcelV1Command
		{
			public DfuWriteParcelV1Command(IInternalDfuWriteParcelV1Command internalCommand, IPiccoloCommandProcessor commandProcessor)
			{
				_internalCommand = internalCommand;
				_commandProcessor = commandProcessor;
			}
			
			public bool IsSupported => _internalCommand.IsSupported;
			
			/// <summary>
			/// Builds the command through CreateCommand, so an invalid argument throws before
			/// anything is sent. It then awaits the processor's DfuErrors result.
			/// </summary>
			public async Task<DfuErrors> WriteParcelAsync(DfuParcelTypes headerParcelType, 
				uint sequenceNumber, IReadOnlyList<byte> parcelData, ushort? crc = null)
			{
				return await _commandProcessor
					.ExecuteCommandAsync(CreateCommand(headerParcelType, sequenceNumber, parcelData, crc))
					.ConfigureAwait(false);
			}
			
			/// <summary>
			/// Reads type, sequence number, data and checksum from the parcel. The type first goes
			/// through ToDfuParcelType, which throws for any value other than ControlParcel or
			/// DataParcel. The rest then goes through the same checks in CreateCommand.
			/// </summary>
			public async Task<DfuErrors> WriteParcelAsync(IDeviceFirmwareUpdateParcel parcel)
			{
				return await _commandProcessor
					.ExecuteCommandAsync(CreateCommand(
						parcel.Header.DfuParcelTypes.ToDfuParcelType(),
						(uint)parcel.Header.SequenceNumber,
						(IReadOnlyList<byte>)parcel.ParcelDataAndChecksum.ParcelData.ToList(0),
						parcel.ParcelDataAndChecksum.DataChecksum))
					.ConfigureAwait(false);
			}
			
			/// <summary>
			/// Checks run in this order: length, sequence number, then parcel type. The CRC is
			/// computed only after all of them pass, so a rejected call does no checksum work.
			/// </summary>
			public IPiccoloCommand<DfuErrors> CreateCommand(DfuParcelTypes parcelType, 
				uint sequenceNumber, IReadOnlyList<byte> parcelData, ushort? crc = null)
			{
				var parcelSizeValue = parcelData.Count;
				DfuParcelSizes parcelSize;
				// Only exact lengths of 16, 32, 64, 128 and 256 map to a size code. For example,
				// 64 bytes gives ParcelSize64, while 48 or 512 bytes throw.
				switch (parcelSizeValue)
				{
					case 16: 
						parcelSize = DfuParcelSizes.ParcelSize16; 
						break;
					case 32: 
						parcelSize = DfuParcelSizes.ParcelSize32; 
						break;
					case 64: 
						parcelSize = DfuParcelSizes.ParcelSize64; 
						break;
					case 128: 
						parcelSize = DfuParcelSizes.ParcelSize128; 
						break;
					case 256: 
						parcelSize = DfuParcelSizes.ParcelSize256; 
						break;
					default: 
						throw new ArgumentOutOfRangeException(
							nameof(parcelData), $"Invalid parcel data length {parcelSizeValue}. Must be a power of 2 of at least 16 and no greater than 256.");
				}
				
				// The mask covers the top 8 bits, so the sequence number must fit in 24 bits. For
				// example, 0x00FFFFFF (16777215) passes and 0x01000000 (16777216) throws.
				if ((sequenceNumber & ValidSequenceNumberMask) != 0)
				{
					throw new ArgumentOutOfRangeException(
						nameof(sequenceNumber), $"Sequence number cannot occupy more than 24 bits, received {sequenceNumber}.");
				}
				
				// Rejects the parcel type whenever HasUndefinedFlags returns true, putting the
				// value it reports through undefinedFlags into the exception message.
				if (parcelType.HasUndefinedFlags(out var undefinedFlags))
				{
					throw new ArgumentOutOfRangeException(
						nameof(parcelType), $"Unknown parcel size {undefinedFlags}");
				}
				// A CRC supplied by the caller is used as is and is not checked against the data.
				// Only when crc is null is one generated from parcelData with the common checksum
				// generator and cast to ushort.
				var parcelCrc = crc ?? (ushort)ChecksumGenerator.Common.GenerateChecksum(parcelData);
				return _internalCommand.CreateCommand(parcelSize, parcelType, sequenceNumber, parcelData, parcelCrc);
			}
			
			/// <summary>
			/// Applies the same checks as the argument overload, but here the parcel type is passed
			/// on without going through ToDfuParcelType.
			/// </summary>
			public IPiccoloCommand<DfuErrors> CreateCommand(IDeviceFirmwareUpdateParcel parcel)
			{
				return CreateCommand(
					parcel.Header.DfuParcelTypes, 
					(uint)parcel.Header.SequenceNumber, 
					parcel.ParcelDataAndChecksum?.ParcelData, 
					parcel.ParcelDataAndChecksum?.DataChecksum);
			}
			
			private readonly IInternalDfuWriteParcelV1Command _internalCommand;
			private readonly IPiccoloCommandProcessor _commandProcessor;
			private const uint ValidSequenceNumberMask = 0xFF000000;
		}
	}
	
	/// <summary>
	/// Maps the parcel enums to the values the write path accepts and throws for values that have
	/// no mapping.
	/// </summary>
	internal static class DfuProtocolExtensionMethods
	{
		/// <summary>
		/// Returns ControlParcel and DataParcel unchanged and throws for every other value, so only
		/// these two types pass.
		/// </summary>
		public static DfuParcelTypes ToDfuParcelType(this DfuParcelTypes parcelType)
		{
			switch (parcelType)
			{
				case DfuParcelTypes.ControlParcel: return DfuParcelTypes.ControlParcel;
				case DfuParcelTypes.DataParcel: return DfuParcelTypes.DataParcel;
				default: {
					throw new ArgumentOutOfRangeException(nameof(parcelType), parcelType, null);
				}
			}
		}
		
		/// <summary>
		/// Maps each defined data length to a size code, for example Sixteen to ParcelSize16. None
		/// and any value without a case throw.
		/// </summary>
		public static DfuParcelSizes ToDfuParcelSize(this ParcelDataByteLength parcelLength)
		{
			switch (parcelLength)
			{
				case ParcelDataByteLength.Sixteen: return DfuParcelSizes.ParcelSize16;
				case ParcelDataByteLength.ThirtyTwo: return DfuParcelSizes.ParcelSize32;
				case ParcelDataByteLength.SixtyFour: return DfuParcelSizes.ParcelSize64;
				case ParcelDataByteLength.OneTwentyEight: return DfuParcelSizes.ParcelSize128;
				case ParcelDataByteLength.TwoFiftySix: return DfuParcelSizes.ParcelSize256;
				case ParcelDataByteLength.None:
				default:
					throw new ArgumentOutOfRangeException(nameof(parcelLength), parcelLength, null);
			}
		}
	}
}
