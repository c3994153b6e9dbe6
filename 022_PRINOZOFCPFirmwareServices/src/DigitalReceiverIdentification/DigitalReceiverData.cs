using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Numerics;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.FirmwareServices.DigitalReceiverIdentification
{
    /// <summary>
    /// Represents a receiver's data area from EEPROM
    /// </summary>
    public class DigitalReceiverData : IDigitalReceiverData
    {
        private const int SerialNumberIndex = 6;
        private const int SerialNumberLength = 4;
        private const int LotNumberIndex = 4;
        private const int LotNumberLength = 2;

        private readonly ICategorizedLogger _log;
        /// <summary>
        /// Maps power level to (Output, Gain). Gains must stay unique, because inferring the power
        /// level uses Single on Gain. Levels that are not listed throw KeyNotFoundException when
        /// gain and output are looked up.
        /// </summary>
        private static readonly IReadOnlyDictionary<int, (int Output, int Gain)>
            _receiverDataAreaPowerLevelToGainAndOutputMap = new Dictionary<int, (int Output, int Gain)>()
            {
                {1, (107, 40)},
                {2, (115, 50)},
                {3, (120, 60)},
                {4, (130, 70)},
                {5, (123, 65)},
                {7, (114, 50)},
            };
        /// <summary>
        /// The common header for receiver data area containing keywords, data indexes and packed sizes
        /// </summary>
        public IReceiverDataAreaHeader Header { get; }
        /// <summary>
        /// True if the data was successfully parsed from the receiver data area,
        /// false if it was not programmed.
        /// </summary>
        public bool IsInitialized { get; private set; }
        /// <summary>
        /// Value parsed from the GAIN field
        /// </summary>
        public int MatrixGain { get; }
        /// <summary>
        /// Value parsed from the OUTPUT field
        /// </summary>
        public int MatrixOutput { get; }
        /// <summary>
        /// Value parsed from the RECEIVER_TYPE field
        /// </summary>
        public int ReceiverType { get; }
        /// <summary>
        /// Value parsed from the MANUFACTURER field
        /// </summary>
        public int Manufacturer { get; }
        /// <summary>
        /// Value parsed from the SIDE field
        /// </summary>
        public Side ReceiverSide { get; }
        /// <summary>
        /// Value parsed from the MANUFACTURING_DATA field as a scalar
        /// </summary>
        public string RawManufacturingData { get; }
        /// <summary>
        /// Value parsed from the MANUFACTURING_DATA field
        /// </summary>
        public int LotNumber { get; }
        /// <summary>
        /// Value parsed from MANUFACTURING_DATA
        /// </summary>
        public string SerialNumber { get; }
        /// <summary>
        /// Value parsed from the CABLE_SIZE field
        /// </summary>
        public int CableSize { get; }
        /// <summary>
        /// Value parsed from the POWER field
        /// </summary>
        public int PowerLevel { get; }
        /// <summary>
        /// Value parsed from the SENSOR_CAPABILITIES field
        /// </summary>
        public SensorCapabilityFlags SensorCapabilities { get; }
        /// <summary>
        /// Raw type length value fields that were successfully parsed from EEPROM.
        /// </summary>
        public IReadOnlyCollection<ReceiverDataAreaTypeLengthValue> RawTypeLengthValueFields { get; }
        /// <summary>
        /// Value parsed from the VENT_SIZE field
        /// </summary>
        public int? VentSize { get; }
        /// <summary>
        /// Receiver baseline sensitivity parsed from the RECEIVER_BASELINE_SENSITIVITY_OFFSETS EEPROM container.
        /// </summary>
        public double? ReceiverBaselineSensitivity { get; private set; }
        /// <summary>
        /// Microphone baseline sensitivity parsed from the MICROPHONE_BASELINE_SENSITIVITY_OFFSETS EEPROM container. 
        /// </summary>
        public double? MicrophoneBaselineSensitivity { get; private set; }
        /// <summary>
        /// Receiver sensitivity spectrum parsed from the RECEIVER_SENSITIVITY_OFFSETS EEPROM container.
        /// </summary>
        public Spectrum ReceiverSensitivitySpectrum { get; private set; }
        /// <summary>
        /// Microphone sensitivity spectrum parsed from the MICROPHONE_SENSITIVITY_OFFSETS EEPROM container.
        /// </summary>
        public Spectrum MicrophoneSensitivitySpectrum { get; private set; }


        /// <summary>
        /// Parses a collection of receiver data area TLVs from the receiver data area.
        /// </summary>
        /// <param name="header">The receiver data area's header values for keyword and version checking.</param>
        /// <param name="receiverDataAreaFields">The parsed set of receiver data area TLVs from the receiver data area.</param>
        /// <param name="log">Feedback/debugging.</param>
        /// <param name="allowUnprogrammedReceivers">Allow reading from receivers that have not been programmed yet,
        /// whose power level will be zero.</param>
        public DigitalReceiverData(IReceiverDataAreaHeader header,
            IReadOnlyCollection<ReceiverDataAreaTypeLengthValue> receiverDataAreaFields,
            ICategorizedLogger log,
            IReceiverDataTypeLengthValueCodecFactory tlvCodecFactory,
            bool allowUnprogrammedReceivers = false)
        {
            _log = log.ThrowIfNull(nameof(log));
            Header = header.ThrowIfNull(nameof(header));

            receiverDataAreaFields.ThrowIfNull(nameof(receiverDataAreaFields));
            tlvCodecFactory.ThrowIfNull(nameof(tlvCodecFactory));

            if (receiverDataAreaFields.Count == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(receiverDataAreaFields), "Set of parsed receiver data area TLV values was empty.");
            }

            //extract all the data that is parseable and available first.
            var powerLevel = receiverDataAreaFields.FirstOrDefault(field => field.DataAreaType == ReceiverDataAreaType.PowerLevel);
            // Without a PowerLevel field, the level is inferred from the first bytes of MatrixGain
            // and MatrixOutput.
            if (powerLevel == null)
            {
                //try inferring the power level from matrix gain and output:
                var matrixGain = receiverDataAreaFields.FirstOrDefault(field => field.DataAreaType == ReceiverDataAreaType.MatrixGain);
                var matrixOutput = receiverDataAreaFields.FirstOrDefault(field => field.DataAreaType == ReceiverDataAreaType.MatrixOutput);
                if (matrixGain != null && matrixOutput != null)
                {
                    log.Warn("The receiver does not have the Power Level TLV field; attempting to infer the power level from the matrix gain and output.");
                    // Single throws if no row of the table matches the stored gain and output
                    // bytes; gain 50 belongs to levels 2 and 7, so output tells them apart.
                    var powerLevelValue = _receiverDataAreaPowerLevelToGainAndOutputMap.Single(
                            row => row.Value.Gain == matrixGain.Value[0] && row.Value.Output == matrixOutput.Value[0])
                        .Key;
                    PowerLevel = powerLevelValue;
                    IsInitialized = true;
                }
                else
                {
                    // An unprogrammed receiver leaves IsInitialized false, and PowerLevel,
                    // MatrixGain and MatrixOutput stay 0.
                    if (allowUnprogrammedReceivers)
                    {
                        log.Info("Receiver has no Power, Gain, or Output fields, but allowing it since settings allow an unprogrammed receiver to be detected.");
                    }
                    else
                    {
                        log.Error("The receiver was missing the TLV field Power Level, and Gain or Output was null so we cannot infer it.");
                        throw new InvalidOperationException("The receiver data area did not have Matrix Gain and Output, or Power Level fields present.");
                    }
                }
            }
            else
            {
                PowerLevel = powerLevel.Value[0];
                IsInitialized = true;
            }

            if (IsInitialized)
            {
                // Gain and output always come from the table, even when the fields exist, so
                // stored MatrixGain and MatrixOutput values are never read directly.
                MatrixGain = _receiverDataAreaPowerLevelToGainAndOutputMap[PowerLevel].Gain;
                MatrixOutput = _receiverDataAreaPowerLevelToGainAndOutputMap[PowerLevel].Output;
            }

            // This must be set before ParseMicrophoneReceiverSensitivityFields, which searches
            // RawTypeLengthValueFields.
            RawTypeLengthValueFields = receiverDataAreaFields;

            // This records the field type currently being parsed so the catch block can name it in
            // the log.
            var currentType = ReceiverDataAreaType.None;

            // Parse bitpacked microphone/receiver sensitivity values
            ParseMicrophoneReceiverSensitivityFields(tlvCodecFactory);

            try
            {
                foreach (var field in receiverDataAreaFields)
                {
                    switch (currentType = field.DataAreaType)
                    {
                        case ReceiverDataAreaType.Manufacturer:
                            Manufacturer = field.Value[0];
                            break;
                        case ReceiverDataAreaType.ManufacturingData:
                            // The value is read big-endian; it is reversed on little-endian hosts
                            // because BitConverter follows host order. It needs at least 4 bytes.
                            var item = BitConverter.ToUInt32(BitConverter.IsLittleEndian ? field.Value.Reverse().ToArray() : field.Value.ToArray(), 0);
                            // The number is zero-padded to 10 digits so the fixed substring
                            // positions below are valid. Example: 12345678 gives "0012345678", lot
                            // 34 from index 4 and serial "5678" from index 6.
                            RawManufacturingData = item.ToString("D10", CultureInfo.InvariantCulture);
                            LotNumber = int.Parse(RawManufacturingData.Substring(LotNumberIndex, LotNumberLength), CultureInfo.InvariantCulture);
                            SerialNumber = RawManufacturingData.Substring(SerialNumberIndex, SerialNumberLength);
                            break;
                        case ReceiverDataAreaType.Side:
                            // Only 0 means Right; any other value is treated as Left.
                            ReceiverSide = field.Value[0] == 0 ? Side.Right : Side.Left;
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
                        case ReceiverDataAreaType.SensorCapabilities:
                            // This is a big-endian 16-bit value; it needs at least 2 bytes.
                            var value = BitConverter.ToUInt16(BitConverter.IsLittleEndian ? field.Value.Reverse().ToArray() : field.Value.ToArray(), 0);
                            SensorCapabilities = (SensorCapabilityFlags)value;
                            break;
                    }
                }
            }
            catch(Exception ex)
            {
                log.Error($"Caught exception attempting to parse TLV field type {currentType.ToString()}", ex);
                throw;
            }
        }

        /// <summary>
        ///      Parses microphone/receiver sensitivity bitpacked values
        /// </summary>
        private void ParseMicrophoneReceiverSensitivityFields(IReceiverDataTypeLengthValueCodecFactory tlvCodecFactory)
        {
            try
            {
                // Parse the receiver sensitivity fields
                var receiverSensitivityBaselineField = RawTypeLengthValueFields.FirstOrDefault(
                    field => field.DataAreaType == ReceiverDataAreaType.ReceiverBaselineSensitivity);
                if (receiverSensitivityBaselineField != null)
                {
                    // The baseline is a little-endian short in 0.1 dB units, so 950 becomes 95.0.
                    // The offsets field is decoded only when this baseline exists.
                    var receiverBaselineSensitivity = receiverSensitivityBaselineField.Value.GetShort(0, isBigEndian: false) / 10.0;
                    ReceiverBaselineSensitivity = receiverBaselineSensitivity;

                    var receiverSensitivityOffsetsField =
                        RawTypeLengthValueFields.FirstOrDefault(
                            field => field.DataAreaType == ReceiverDataAreaType.ReceiverSensitivityOffsets);

                    if (receiverSensitivityOffsetsField != null)
                    {
                        var receiverSensitivityValues = tlvCodecFactory.CreateBitpackedSensitivityCodec(receiverBaselineSensitivity)
                                    .Decode(receiverSensitivityOffsetsField.Value);

                        ReceiverSensitivitySpectrum = CreateSensitivitySpectrum(receiverSensitivityValues);
                    }
                }

                // Parse the microphone sensitivity fields
                var microphoneSensitivityBaselineField = RawTypeLengthValueFields.FirstOrDefault(
                    field => field.DataAreaType == ReceiverDataAreaType.MicrophoneBaselineSensitivity);
                if (microphoneSensitivityBaselineField != null)
                {
                    var microphoneBaselineSensitivity = microphoneSensitivityBaselineField.Value.GetShort(0, isBigEndian: false) / 10.0;
                    MicrophoneBaselineSensitivity = microphoneBaselineSensitivity;

                    var microphoneSensitivityOffsetsField =
                        RawTypeLengthValueFields.FirstOrDefault(
                            field => field.DataAreaType == ReceiverDataAreaType.MicrophoneSensitivityOffsets);

                    if (microphoneSensitivityOffsetsField != null)
                    {
                        var microphoneSensitivityValues =
                            tlvCodecFactory.CreateBitpackedSensitivityCodec(microphoneBaselineSensitivity)
                                .Decode(microphoneSensitivityOffsetsField.Value);

                        MicrophoneSensitivitySpectrum = CreateSensitivitySpectrum(microphoneSensitivityValues);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Caught exception attempting to parse TLV sensitivity fields.", ex);
                throw;
            }
        }

        /// <summary>
        ///     Creates a new spectrum with the default sensitivity frequency values and values, throwing an exception if the number of values do not correspond to the default expected count.
        /// </summary>
        private static Spectrum CreateSensitivitySpectrum(IReadOnlyCollection<double> sensitivityValues)
        {
            var definition = SpectrumDefinition.Broadband100;

            // Decoded values must match the Broadband100 definition; a codec built with a
            // different spectrum size fails here.
            if (sensitivityValues.Count != definition.Count)
            {
                throw new InvalidCastException($"The number of sensitivity values {sensitivityValues.Count}" +
                                               $" does not match" +
                                               $" the expected count of {definition.Count}.");
            }

            return new Spectrum(sensitivityValues, definition);
        }
    }
}
