using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DigitalReceiverIdentification
{
    /// <summary>
    /// Class for reading and optionally version-checking receiver identification information from the EEPROM.
    /// </summary>
    public class DigitalReceiverMemoryDecoder : DigitalReceiverMemoryCodecBase, IDigitalReceiverMemoryDecoder
    {
        private readonly ICategorizedLogger _logger;
        private readonly IReceiverDataTypeLengthValueCodecFactory _tlvCodecFactory;


        /// <summary>
        /// The minimum major version of the receiver data area value that must be used as data type.
        /// </summary>
        public int ReceiverDataAreaMinimumSupportedMajorVersion { get; }

        /// <summary>
        /// Coinstructs an instance of the class with the given dependencies, logger defaults to Discard.
        /// </summary>
        /// <param name="readSystemMemoryCommand"></param>
        /// <param name="logger"></param>
        /// <param name="tlvCodecFactory"></param>
        public DigitalReceiverMemoryDecoder(
            ISysReadMemoryV1Command readSystemMemoryCommand,
            ICategorizedLogger logger = null,
            IReceiverDataTypeLengthValueCodecFactory tlvCodecFactory = null) : base(readSystemMemoryCommand)
        {
            _logger = logger ?? DiscardCategorizedLogger.Common;
            _tlvCodecFactory = tlvCodecFactory ?? ReceiverDataTypeLengthValueCodecFactory.Common;
        }

        /// <summary>
        /// Reads a receiver data area's header and all of its data and parses out the value for the given types only.
        /// </summary>
        /// <param name="requiredReceiverDataAreaValueTypes">The receiver data area types to read.</param>
        /// <returns></returns>
        public async Task<IDigitalReceiverData> ReadReceiverIdentificationAsync(
            params ReceiverDataAreaType[] requiredReceiverDataAreaValueTypes)
        {
            var header = await ReadReceiverDataAreaHeaderAsync().ConfigureAwait(false);

            var rawTlvValues = await ReadSystemMemoryCommand
                        .ReadMemoryAsync(MemoryTargetIdsV1.RicNvm, (ushort)(header.DataLength - header.DataStartOffset),
                            (ushort)header.DataStartOffset)
                        .ConfigureAwait(false);

            // This capacity is an upper bound on entry count, since each entry is at least
            // MinimumTLVFieldLength bytes.
            var parsedTlvValues = new Dictionary<ReceiverDataAreaType, ReceiverDataAreaTypeLengthValue>(rawTlvValues.Length / MinimumTLVFieldLength + 1);
            var rawTlvIndex = 0;

            // Parsing stops when fewer than a minimal entry's bytes remain, so trailing padding is
            // ignored.
            while (rawTlvValues.Length - rawTlvIndex >= MinimumTLVFieldLength)
            {
                var type = (ReceiverDataAreaType) rawTlvValues.GetUInt16(rawTlvIndex);
                rawTlvIndex += 2;
                var isDuplicate = parsedTlvValues.ContainsKey(type);
                if (isDuplicate)
                {
                    _logger.Info($"Receiver Data Area had duplicate value type {type.ToString()}");
                }
                var length = rawTlvValues.GetUInt16(rawTlvIndex);
                rawTlvIndex += 2;
                // A declared length running past the buffer ends parsing; entries read up to this
                // point are kept.
                if (rawTlvValues.Length - rawTlvIndex < length)
                {
                    _logger.Info(
                        $"Invalid Receiver Data Area values, entry reports value length of {length} but only {rawTlvValues.Length - rawTlvIndex} bytes remain.");
                    break;
                }
                //if received fields must contain a duplicate type, then skip this one.
                if (!isDuplicate)
                {
                    var value = rawTlvValues.Skip(rawTlvIndex).Take(length).AsReadOnlyCollection();
                    var rawTlv = new ReceiverDataAreaTypeLengthValue((int) type, value);
                    parsedTlvValues[type] = rawTlv;
                }
                rawTlvIndex += length;
            }

            var powerLevelViaMatrixPermitted = false;
            // Unprogrammed receivers are allowed only when the caller requires none of the power,
            // gain or output fields.
            if (!requiredReceiverDataAreaValueTypes.Any(r =>
                r == ReceiverDataAreaType.PowerLevel || r == ReceiverDataAreaType.MatrixOutput ||
                r == ReceiverDataAreaType.MatrixGain))
            {
                powerLevelViaMatrixPermitted = true;
            }
            //check all required keys are present, and log those that are not
            foreach (var requiredDataType in requiredReceiverDataAreaValueTypes)
            {
                if (!parsedTlvValues.ContainsKey(requiredDataType))
                {
                    // A missing PowerLevel is accepted when MatrixGain exists, because
                    // DigitalReceiverData infers the level from gain. Note that that inference
                    // also requires MatrixOutput.
                    if (requiredDataType == ReceiverDataAreaType.PowerLevel &&
                        parsedTlvValues.ContainsKey(ReceiverDataAreaType.MatrixGain))
                    {
                        _logger.Warn($"The receiver data area did not contain the required field" +
                                          $" {ReceiverDataAreaType.PowerLevel}, but we can infer it from the Matrix Gain field.");
                        continue;
                    }

                    if (requiredDataType == ReceiverDataAreaType.MatrixGain ||
                        requiredDataType == ReceiverDataAreaType.MatrixOutput)
                    {
                        if (parsedTlvValues.ContainsKey(ReceiverDataAreaType.PowerLevel))
                        {
                            _logger.Warn($"The receiver data area did not contain the required field" +
                                              $" {ReceiverDataAreaType.MatrixGain} or {ReceiverDataAreaType.MatrixOutput}," +
                                              $" but we can infer it from the Power Level field.");
                            continue;
                        }
                    }
                    
                     _logger.Error(
                        $"The required Receiver Data Area field type {requiredDataType} was not present on the device.");
                    throw new InvalidOperationException(
                        $"The device did not contain the receiver data area field type ID {requiredDataType}");
                }
            }

            // The collection passed on may be empty, in which case DigitalReceiverData throws
            // ArgumentOutOfRangeException.
            return new DigitalReceiverData(header,
                parsedTlvValues.Values?.AsReadOnlyCollection(),
                _logger,
                _tlvCodecFactory,
                powerLevelViaMatrixPermitted);
        }
        
        /// <summary>
        /// Reads a receiver data area's header and all of its data and parses out the value for the most relevant types, power level, cable size, manufacturing data, side, type, and hardware version
        /// </summary>
        /// <returns></returns>
        public Task<IDigitalReceiverData> ReadReceiverIdentificationAsync()
        {
            return ReadReceiverIdentificationAsync(new[]
                {
                    ReceiverDataAreaType.PowerLevel,
                    ReceiverDataAreaType.ReceiverType,
                    ReceiverDataAreaType.Side,
                    ReceiverDataAreaType.CableSize,
                    ReceiverDataAreaType.Manufacturer,
                    ReceiverDataAreaType.ManufacturingData
                });
        }
    }
}
