/*
 * Builds a receiver description from a data area header and a set of TLV fields. The power level
 * comes from the PowerLevel field's first byte, or is inferred from the MatrixGain and
 * MatrixOutput bytes through the static map. Once a level is known, gain and output are looked up
 * from the map by that level. Then one pass over all fields fills the remaining properties by
 * field type. With allowUnprogrammedReceivers set, a receiver without any power information is
 * accepted and IsInitialized stays false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.FirmwareServices.DigitalRecieverIdentification
{
    public class DigitalReceiverData : IDigitalReceiverData
    {
		/// <summary>
		/// Positions within the ten-digit RawManufacturingData string; serial 6..9 and lot 4..5
		/// both end within its length of ten.
		/// </summary>
		private const int SerialNumberIndex = 6;
		private const int SerialNumberLength = 4;
		
		private const int LotNumberIndex = 4;
		private const int LotNumberLength = 2;

		private readonly ICategorizedLogger _log;
		
		public IReceiverDataAreaHeader Header { get; }

		/// <summary>
		/// True only once a power level has been read or inferred; a receiver accepted as
		/// unprogrammed leaves it false with PowerLevel, MatrixGain and MatrixOutput at 0.
		/// </summary>
		public bool IsInitialized { get; private set; } = false;

		public int MatrixGain { get; }

		public int MatrixOutput { get; }

		public int ReceiverType { get; }

		public int Manufacturer { get; }

		public Side ReceiverSide { get; }

		public string RawManufacturingData { get; }

		public int LotNumber { get; }

		public string SerialNumber { get; }

		public int CableSize { get; }

		public int PowerLevel { get; }

		public IReadOnlyCollection<ReceiverDataAreaTypeLengthValue> RawTypeLengthValueFields { get; }

		/// <summary>
		/// Nullable, so it stays null when no VentSize field is present, unlike the int properties
		/// that fall back to 0.
		/// </summary>
		public int? VentSize { get; }

		/// <summary>
		/// Keys are power levels and values are output and gain; there is no row for level 6.
		/// </summary>
		private static readonly IReadOnlyDictionary<int, (int Output, int Gain)> ReceiverDataAreaPowerLevelToGainAndOutputMap =
			new Dictionary<int, (int Output, int Gain)>
			{
				{ 1, (107, 40) },
				{ 2, (115, 50) },
				{ 3, (120, 60) },
				{ 4, (130, 70) },
				{ 5, (123, 65) },
				{ 7, (114, 50) },
			};

		public DigitalReceiverData(
			IReceiverDataAreaHeader header,
			IReadOnlyCollection<ReceiverDataAreaTypeLengthValue> receiverDataAreaFields,
			ICategorizedLogger log,
			bool allowUnprogrammedReceivers = false)
		{
			_log = log.ThrowIfNull(nameof(log));
			this.Header = header.ThrowIfNull(nameof(header));
			
			receiverDataAreaFields.ThrowIfNull(nameof(receiverDataAreaFields));
			// An empty set is rejected even when unprogrammed receivers are allowed.
			if (receiverDataAreaFields.Count == 0)
			{
				throw new ArgumentOutOfRangeException(nameof(receiverDataAreaFields), "Set of parsed receiver data area TLV values was empty.");
			}

			// When several fields share a type, only the first one found is used.
			var powerLevelField = receiverDataAreaFields.FirstOrDefault(field => field.FieldType == (int)ReceiverDataAreaType.PowerLevel);
			if (powerLevelField == null)
			{
				var gainField = receiverDataAreaFields.FirstOrDefault(field => field.FieldType == (int)ReceiverDataAreaType.MatrixGain);
				var outputField = receiverDataAreaFields.FirstOrDefault(field => field.FieldType == (int)ReceiverDataAreaType.MatrixOutput);

				if (gainField != null && outputField != null)
				{
					_log.Warn("The receiver does not have the Power Level TLV field; attempting to infer the power level from the matrix gain and output.");

					// Single throws when the gain and output bytes match no row; gain 50 belongs
					// to both levels 2 and 7, so output tells them apart. Only the first value
					// byte of each field is compared.
					var inferredPowerLevel = ReceiverDataAreaPowerLevelToGainAndOutputMap.Single(row => row.Value.Gain == gainField.Value[0] && row.Value.Output == outputField.Value[0]).Key;
					PowerLevel = inferredPowerLevel;
					IsInitialized = true;

				}
				else
				{
					const string PowerLevelNotPresentRarelyOdd = "The receiver data area did not have Matrix Gain and Output, or Power Level fields present.";

					// Without permission a receiver lacking both sources of power level cannot be
					// built.
					if (allowUnprogrammedReceivers == false)
					{
						_log.Error("The receiver was missing the TLV field Power Level, and Gain or Output was null so we cannot infer it.");
						throw new InvalidOperationException(PowerLevelNotPresentRarelyOdd);
					}
					else
					{
						_log.Info("Reciver has no Power, Gain, or Output fields, but allowing it since settings allow an upgrammed receiver to be detected.");
					}
				}
			}
			else
			{
				// Only the first value byte is used, so a value of 3 gives gain 60 and output 120
				// below.
				PowerLevel = powerLevelField.Value[0];
				IsInitialized = true;
			}

			if(IsInitialized)
			{
				// The indexer throws KeyNotFoundException when PowerLevel has no map row, for
				// example a PowerLevel byte of 6.
				MatrixGain = ReceiverDataAreaPowerLevelToGainAndOutputMap[PowerLevel].Gain;
				MatrixOutput = ReceiverDataAreaPowerLevelToGainAndOutputMap[PowerLevel].Output;
			}

			// The caller's collection is kept as passed, including power and matrix fields.
			this.RawTypeLengthValueFields = receiverDataAreaFields;
			
			// Parse all of the TLV Fields
			var currentValueBeingParsed = ReceiverDataAreaType.None;

			try
			{
				foreach (var field in receiverDataAreaFields)
				{
					var type = field.FieldType;
					// Recorded before the switch so the catch block can name the field whose value
					// failed to parse.
					currentValueBeingParsed = (ReceiverDataAreaType)type;

					switch ((ReceiverDataAreaType)type)
					{
						case ReceiverDataAreaType.Manufacturer:
							Manufacturer = field.Value[0];
							break;

						case ReceiverDataAreaType.ManufacturingData:
							// Reversed on little-endian hosts so ToUInt32 reads the bytes as
							// big-endian; bytes 00 BC 61 4E give 12345678. Fewer than four bytes
							// make ToUInt32 throw.
							var manufacturingDataValue = BitConverter.IsLittleEndian
															 ? field.Value.Reverse().ToArray()
															 : field.Value.ToArray();

							var manufacturingDataValueInteger = BitConverter.ToUInt32(manufacturingDataValue, 0);
							// Padded to ten digits, for example 12345678 gives "0012345678",
							// lot number 34 from positions 4 and 5 and serial "5678" from
							// positions 6 to 9.
							RawManufacturingData = manufacturingDataValueInteger.ToString("D10", CultureInfo.InvariantCulture);

							LotNumber = int.Parse(RawManufacturingData.Substring(LotNumberIndex, LotNumberLength), CultureInfo.InvariantCulture);
							SerialNumber = RawManufacturingData.Substring(SerialNumberIndex, SerialNumberLength);

							break;

						case ReceiverDataAreaType.Side:
							// Any nonzero byte is taken as Right.
							this.ReceiverSide = field.Value[0] == 0 ? Side.Left : Side.Right;
							break;

						case ReceiverDataAreaType.CableSize:
							CableSize = field.Value[0];
							break;

						case ReceiverDataAreaType.VentSize:
							VentSize = field.Value[0];
							break;

						case ReceiverDataAreaType.ReceiverType:
							ReceiverType = field.Value[0];
							break;

						// With no default case, PowerLevel, MatrixGain, MatrixOutput and unknown
						// types pass through without effect.
						case ReceiverDataAreaType.SensorType:
						case ReceiverDataAreaType.SensorCapabilities:
						case ReceiverDataAreaType.TraceabilityData:
						case ReceiverDataAreaType.AdditionalTraceabilityData:
							// These TLV fields are not implemented yet
							break;
					}
				}
			}
			catch (Exception ex)
			{
				_log.Error($"Caught exception attempting to parse TLV field type {currentValueBeingParsed}", ex);
				// A bare throw keeps the original exception and its stack trace for the caller.
				throw;
			}
		}
    }
}
