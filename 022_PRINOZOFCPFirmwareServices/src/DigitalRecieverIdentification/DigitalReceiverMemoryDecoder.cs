using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.FCP.FirmwareServices.DigitalRecieverIdentification
{
    /// <summary>
    /// Reads the receiver data area from user EEPROM 1 as a header followed by type-length-value
    /// fields, and can append permanent power, label and model fields.
    /// </summary>
    public class DigitalReceiverMemoryDecoder : IDigitalReceiverMemoryDecoder
    {
		private readonly ICategorizedLogger _logger;
		private readonly ISysReadMemoryV1Command _readSystemMemoryCommand;
		private readonly ISysWriteMemoryV1Command _writeSystemMemoryCommand;
		private const int MinimumTLVFieldLength = 5;

		public int ReceiverDataAreaMinimumSupportedMajorVersion { get; }
		public int HeaderKeywordMagicValue { get; }

		public DigitalReceiverMemoryDecoder(ISysReadMemoryV1Command readSystemMemoryCommand, ISysWriteMemoryV1Command writeSystemMemoryCommand, ICategorizedLogger logger = null)
		{
			// This equals ReceiverDataAreaHeader.DefinedKeywordValue, 0x64A9; both must change
			// together.
			HeaderKeywordMagicValue = 25769;
			
			_readSystemMemoryCommand = readSystemMemoryCommand.ThrowIfNull(nameof(readSystemMemoryCommand));
			_writeSystemMemoryCommand = writeSystemMemoryCommand.ThrowIfNull(nameof(writeSystemMemoryCommand));
			_logger = logger ?? DiscardCategorizedLogger.Common;
		}
		
		private async Task<IReceiverDataAreaHeader> ReadReceiverDataAreaHeaderAsync(int startingOffset = 0)
		{
			var targetId = MemoryTargetIdsV1.UserEeprom1; //Receiver Data Area
			// Matches ReceiverDataAreaHeader.MinimumHeaderLength, which the header constructor
			// requires.
			const ushort maximumHeaderLength = 17;
			var offset = (ushort)startingOffset;

			var headerData = await _readSystemMemoryCommand.ReadMemoryAsync(targetId, maximumHeaderLength, offset).ConfigureAwait(false);

			var keywordValue = headerData.GetUInt16(0);
			if (keywordValue != HeaderKeywordMagicValue)
			{
				throw new InvalidOperationException($"Receiver EEPROM returned value of {keywordValue} instead of {HeaderKeywordMagicValue} as the keyword value.");
			}

			return new ReceiverDataAreaHeader(headerData);
		}
		
		public async Task<IDigitalReceiverData> ReadReceiverIdentificationAsync(params ReceiverDataAreaType[] requiredReceiverDataAreaValueTypes)
		{
			const int startingOffset = 0; // Data area header is located at the beginning of the memory
			var targetId = MemoryTargetIdsV1.UserEeprom1; // Receiver Data Area

			var header = await this.ReadReceiverDataAreaHeaderAsync(startingOffset).ConfigureAwait(false);
			var headerDataLength = header.DataLength;
			var headerDataStartOffset = (ushort)header.DataStartOffset;
			
			// Read all of the TLV data
			var dataLength = (ushort)(headerDataLength - headerDataStartOffset);
			var tieLengthFieldData = await _readSystemMemoryCommand.ReadMemoryAsync(targetId, dataLength, headerDataStartOffset).ConfigureAwait(false);

			var index = 0;
			
			var parsedValues = new Dictionary<ReceiverDataAreaType, ReceiverDataAreaTypeLengthValue>(tieLengthFieldData.Length / MinimumTLVFieldLength + 1);
			// Fewer than five bytes left cannot hold a type, a length and one value byte, so any
			// trailing bytes are ignored.
			while (tieLengthFieldData.Length - index >= MinimumTLVFieldLength)
			{
				var tlvFieldType = (ReceiverDataAreaType)tieLengthFieldData.GetUInt16(index, true);
				index += 2;

				// For a duplicate type the first occurrence is kept and later ones are skipped,
				// though their length is still consumed to stay aligned with the next field.
				var isDuplicateValueType = parsedValues.ContainsKey(tlvFieldType);
				if (isDuplicateValueType)
				{
					_logger.Info($"Receiver Data Area had duplicate value type {tlvFieldType}");
				}

				var fieldValueLength = tieLengthFieldData.GetUInt16(index, true);
				index += 2;

				var bytesRemainingInTLVData = tieLengthFieldData.Length - index;
				// A length that runs past the read data stops parsing; fields parsed before it are
				// kept.
				if (bytesRemainingInTLVData < fieldValueLength)
				{
					_logger.Info($"Invalid Receiver Data Area values, entry reports value length of {fieldValueLength} but only {bytesRemainingInTLVData} bytes remain.");
					break;
				}

				var lastEntry = !isDuplicateValueType;
				if (lastEntry)
				{
					var fieldValue = tieLengthFieldData.Skip(index).Take(fieldValueLength).AsReadOnlyCollection();
					var tlv = new ReceiverDataAreaTypeLengthValue((int)tlvFieldType, fieldValue);

					parsedValues[tlvFieldType] = tlv;
				}

				index += fieldValueLength;
			}

			// Requesting any of power level, gain or output makes a receiver without them an error
			// in DigitalReceiverData; otherwise such a receiver is accepted as unprogrammed.
			var powerLevelSpecified = requiredReceiverDataAreaValueTypes.Any(r => r == ReceiverDataAreaType.PowerLevel || r == ReceiverDataAreaType.MatrixOutput || r == ReceiverDataAreaType.MatrixGain);
			var allowUnprogrammedReceivers = false;
			
			if (powerLevelSpecified == false)
			{
				// If the power level is not specified then we should support the detection of unprogrammed receivers in order to
				// detect them and program them automatically.
				allowUnprogrammedReceivers = true;
			}
			
			foreach (var typeId in requiredReceiverDataAreaValueTypes)
			{
				if (parsedValues.ContainsKey(typeId) == false)
				{
					// Power level may be absent when gain is present because DigitalReceiverData
					// infers it from gain; gain or output may be absent when power level is
					// present because both come from the table.
					if (typeId == ReceiverDataAreaType.PowerLevel
					    && parsedValues.ContainsKey(ReceiverDataAreaType.MatrixGain))
					{
						_logger.Warn($"The receiver data area did not contain the required field {ReceiverDataAreaType.PowerLevel}, but we can infer it from the Matrix Gain field.");
					}
					else if (/*Only Gain and Output required*/
						(typeId == ReceiverDataAreaType.MatrixGain
						 || typeId == ReceiverDataAreaType.MatrixOutput)
					    && parsedValues.ContainsKey(ReceiverDataAreaType.PowerLevel))
					{
						_logger.Warn($"The receiver data area did not contain the required field {ReceiverDataAreaType.MatrixGain} or {ReceiverDataAreaType.MatrixOutput}, but we can infer it from the Power Level field.");
					}
					else
					{
						_logger.Error($"The required Receiver Data Area field type {typeId} was not present on the device.");
						throw new InvalidOperationException($"The device did not contain the receiver data area field type ID {typeId}");
					}
				}
			}

			return new DigitalReceiverData(header, parsedValues.Values?.AsReadOnlyCollection(), _logger, allowUnprogrammedReceivers);
		}

		public Task<IDigitalReceiverData> ReadReceiverIdentificationAsync()
		{
			// Default identification needs power level, so unprogrammed receivers are rejected by
			// this overload.
			return ReadReceiverIdentificationAsync(
				ReceiverDataAreaType.PowerLevel,
				ReceiverDataAreaType.ReceiverType,
				ReceiverDataAreaType.Side,
				ReceiverDataAreaType.CableSize,
				ReceiverDataAreaType.Manufacturer,
				ReceiverDataAreaType.ManufacturingData);
		}
		
		/// <summary>
		/// This method will write receiver power level, label, and model number attributes to the receiver EEPROM.
		/// The receiver must not already have a power level, label, or model assigned.
		/// If those conditions are not met an exception will be thrown.
		/// All modifications take place as a single EERPOM write, preventing a corrupt state in the case of write failure.
		/// These settings can not be overwritten on the receiver and are permanent.
		/// <br></br>
		/// <b>IMPORTANT: This method makes modifications to a Zenrovio Piccolo receiver EEPROM that cannot be overwritten. It should be
		/// called sparingly and for very specific reasons that are okay for the Zenrovio product to live with forever.</b>
		/// </summary>
		/// <param name="digitalReceiverData">The current receiver</param>
		/// <param name="powerLevel">The "Power" level to use as a product output limiter. Consumers of this library must select the power level against the specified procedures.</param>
		/// <param name="model">The "Model" used for custom cased receivers.</param>
		/// <returns></returns>
		public async Task InitializeCustomCasedReceiverPowerSettingAsync(IDigitalReceiverData digitalReceiverData, ReceiverPowerLevel powerLevel, CustomCasedReceiverModel model)
		{
			var targetId = MemoryTargetIdsV1.UserEeprom1; // Receiver Data Area

			// Build TLVs
			var powerLevelTLV = GetReceiverPowerTLV(powerLevel);
			if (powerLevelTLV == null)
			{
				throw new ArgumentOutOfRangeException(nameof(powerLevel), $"Unsupported power level {powerLevel}");
			}

			var powerLevelLabelTLV = GetRecviverPowerLabelTLV(powerLevel);
			if (powerLevelLabelTLV == null)
			{
				throw new ArgumentOutOfRangeException(nameof(powerLevel), $"Unsupported power level {powerLevel}");
			}
			
			var modelTLV = GetReceiverModelTLV(model);
			if (modelTLV == null)
			{
				throw new ArgumentOutOfRangeException(nameof(model), $"Unsupported custom cased model {model}");
			}

			// Verify data area TLV fields do not already have a power, label, or model setting.
			var alreadySet = digitalReceiverData.RawTypeLengthValueFields.Any(f => f.FieldType == (int)ReceiverDataAreaType.PowerLevel ||
			                                                                  f.FieldType == (int)ReceiverDataAreaType.PowerLabel ||
			                                                                  f.FieldType == (int)ReceiverDataAreaType.MacroModel);
			if (alreadySet)
			{
				throw new InvalidOperationException("Receiver already contains a power level, power label fields, and/or Model fields.");
			}

			// Append them to the end of the current data area.
			var header = digitalReceiverData.Header;
			// Reads from offset zero through the header's data length, so the buffer holds the
			// header and all current fields and the new fields land right after the last one.
			var currentFieldsBytes = new List<byte>(await _readSystemMemoryCommand.ReadMemoryAsync(targetId, (ushort)header.DataLength, 0).ConfigureAwait(false));
			currentFieldsBytes.AddRange(powerLevelTLV.EncodeAsBigEndianArray());
			currentFieldsBytes.AddRange(powerLevelLabelTLV.EncodeAsBigEndianArray());
			currentFieldsBytes.AddRange(modelTLV.EncodeAsBigEndianArray());
			
			// Update the receiver EEPROM data area header to reflect the new length.
			var dataAreaNewLengthBytes = (header.DataLength + (uint) powerLevelTLV.RecordLength + (uint)powerLevelLabelTLV.RecordLength + (uint)modelTLV.RecordLength).ToBigEndianBytes(3);
			for (var i = 0; i < dataAreaNewLengthBytes.Length; i++)
			{
				// Bytes 5 to 7 are the 24-bit data length in the header, after the 2-byte keyword
				// and 3-byte revision.
				currentFieldsBytes[5 + i] = dataAreaNewLengthBytes[i];
			}
			
			// Header and fields are written back in one call from offset zero.
			await _writeSystemMemoryCommand.WriteMemoryAsync(targetId, 0, currentFieldsBytes).ConfigureAwait(false);
		}

		private ReceiverDataAreaTypeLengthValue GetReceiverPowerTLV(ReceiverPowerLevel powerLevel)
		{
			// Marco SSI,1 Field: 0x000E (Type: 14), Data: 0x01 Where SSI,1 is the device level described in Section 6.7.2
			var level = (string)powerLevel;
			if (level == (string)ReceiverPowerLevel.L)
			{
				return new ReceiverDataAreaTypeLengthValue((int)ReceiverDataAreaType.PowerLevel, new byte[]{0x01});
			}
			if (level == (string)ReceiverPowerLevel.M)
			{
				return new ReceiverDataAreaTypeLengthValue((int)ReceiverDataAreaType.PowerLevel, new byte[]{0x02});
			}
			if (level == (string)ReceiverPowerLevel.P)
			{
				return new ReceiverDataAreaTypeLengthValue((int)ReceiverDataAreaType.PowerLevel, new byte[]{0x03});
			}
			if (level == (string)ReceiverPowerLevel.Up)
			{
				return new ReceiverDataAreaTypeLengthValue((int)ReceiverDataAreaType.PowerLevel, new byte[]{0x04});
			}
			if (level == (string)ReceiverPowerLevel.UpMinus)
			{
				return new ReceiverDataAreaTypeLengthValue((int)ReceiverDataAreaType.PowerLevel, new byte[]{0x05});
			}
			
			return null;
		}

		/// <summary>
		/// Each label is four bytes of ASCII padded with zero bytes.
		/// </summary>
		private ReceiverDataAreaTypeLengthValue GetRecviverPowerLabelTLV(ReceiverPowerLevel powerLevel)
		{
			// Macro Product Label, Field: 0x0012 Data: String Test bed setup options are Level L, Level M, Level P, Level UP, and Level UP-. Where End value is 0x00
			var level = (string)powerLevel;
			//						"L\0\0\0"       76, 0, 0, 0
			if (level == (string)ReceiverPowerLevel.L)
			{
				return new ReceiverDataAreaTypeLengthValue((int)ReceiverDataAreaType.PowerLabel, new byte[]{0x4c, 0x0, 0x0, 0x0});
			}
			if (level == (string)ReceiverPowerLevel.M)
			{
				return new ReceiverDataAreaTypeLengthValue((int)ReceiverDataAreaType.PowerLabel, new byte[]{0x4d, 0x0, 0x0, 0x0});
			}
			if (level == (string)ReceiverPowerLevel.P)
			{
				return new ReceiverDataAreaTypeLengthValue((int)ReceiverDataAreaType.PowerLabel, new byte[]{0x50, 0x0, 0x0, 0x0});
			}
			if (level == (string)ReceiverPowerLevel.Up)
			{
				return new ReceiverDataAreaTypeLengthValue((int)ReceiverDataAreaType.PowerLabel, new byte[]{0x55, 0x50, 0x0, 0x0});
			}
			if (level == (string)ReceiverPowerLevel.UpMinus)
			{
				return new ReceiverDataAreaTypeLengthValue((int)ReceiverDataAreaType.PowerLabel, new byte[]{0x55, 0x50, 0x2d, 0x0});
			}
			
			return null;
		}
		
		private ReceiverDataAreaTypeLengthValue GetReceiverModelTLV(CustomCasedReceiverModel model)
		{
			var modelName = (string)model;
			if (modelName == (string)CustomCasedReceiverModel.L)
			{
				return new ReceiverDataAreaTypeLengthValue((int)ReceiverDataAreaType.MacroModel, new byte[]{0x0, 0x01});
			}
			if (modelName == (string)CustomCasedReceiverModel.M)
			{
				return new ReceiverDataAreaTypeLengthValue((int)ReceiverDataAreaType.MacroModel, new byte[]{0x0, 0x05});
			}
			if (modelName == (string)CustomCasedReceiverModel.P)
			{
				return new ReceiverDataAreaTypeLengthValue((int)ReceiverDataAreaType.MacroModel, new byte[]{0x0, 0x03});
			}
			if (modelName == (string)CustomCasedReceiverModel.UP)
			{
				return new ReceiverDataAreaTypeLengthValue((int)ReceiverDataAreaType.MacroModel, new byte[]{0x0, 0x04});
			}
			if (modelName == (string)CustomCasedReceiverModel.UPMinus)
			{
				return new ReceiverDataAreaTypeLengthValue((int)ReceiverDataAreaType.MacroModel, new byte[]{0x0, 0x06});
			}
			if (modelName == (string)CustomCasedReceiverModel.UPW)
			{
				return new ReceiverDataAreaTypeLengthValue((int)ReceiverDataAreaType.MacroModel, new byte[]{0x0, 0x08});
			}

			return null;
		}
	}
}
