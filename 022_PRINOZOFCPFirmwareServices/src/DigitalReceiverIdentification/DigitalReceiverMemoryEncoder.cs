/*
 * Writes receiver data area records into RicNvm memory through a read-modify-write cycle. Each
 * public encoder method first turns its inputs into a map from record type to value bytes, either
 * sensitivity figures and their encoded offset spectra or fixed power and model values. It then
 * hands the map to one shared upsert routine. That routine reads the area's header and current
 * contents, parses the existing type-length-value records, merges the new values over them, and
 * writes the whole rebuilt image back from address 0. The header class parses the fixed header
 * layout, and the factory supplies the codec that packs sensitivity spectra.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.FCP.FirmwareServices.DigitalReceiverIdentification
{
    /// <summary>
    /// Holds no per-call state, so the two public operations can run in any order; each one
    /// re-reads memory before it writes.
    /// </summary>
    public class DigitalReceiverMemoryEncoder : DigitalReceiverMemoryCodecBase, IDigitalReceiverMemoryEncoder
    {
        /// <summary>
        /// The reader lives in the base class; these are the writer, the logger and the source of
        /// spectrum codecs.
        /// </summary>
        private readonly ICategorizedLogger _logger;
        private readonly ISysWriteMemoryV1Command _writeSystemMemoryCommand;
        private readonly IReceiverDataTypeLengthValueCodecFactory _tlvCodecFactory;

        /// <summary>
        /// The read command goes to the base class, which uses it for header reads; the other three
        /// dependencies are null-checked here.
        /// </summary>
        public DigitalReceiverMemoryEncoder(
            ISysWriteMemoryV1Command writeSystemMemoryCommand,
            ISysReadMemoryV1Command readSystemMemoryCommand,
            ICategorizedLogger logger,
            IReceiverDataTypeLengthValueCodecFactory tlvCodecFactory) : base(readSystemMemoryCommand)
        {
            _logger = logger.ThrowIfNull(nameof(logger));
            _writeSystemMemoryCommand = writeSystemMemoryCommand.ThrowIfNull(nameof(writeSystemMemoryCommand));
            _tlvCodecFactory = tlvCodecFactory.ThrowIfNull(nameof(tlvCodecFactory));
        }

        public async Task WriteReceiverAndMicrophoneSensitivityDataAsync(
            double receiverBaseline,
            double microphoneBaseline,
            IReadOnlyCollection<double> receiverSpectrum,
            IReadOnlyCollection<double> microphoneSpectrum)
        {
            // These checks sit outside the try block, so a null or empty spectrum throws without
            // being logged.
            receiverSpectrum.ThrowIfNullOrEmpty(nameof(receiverSpectrum));
            microphoneSpectrum.ThrowIfNullOrEmpty(nameof(microphoneSpectrum));

            try
            {
                // Each baseline is scaled by ten before conversion and stored in two bytes, so
                // 105.3 becomes 1053 before ToMobileCompliantUInt, keeping one decimal place.
                var fields = new Dictionary<ReceiverDataAreaType, byte[]>
                {
                    [ReceiverDataAreaType.ReceiverBaselineSensitivity] = (receiverBaseline * 10).ToMobileCompliantUInt().ToBigEndianBytes(2),
                    [ReceiverDataAreaType.MicrophoneBaselineSensitivity] = (microphoneBaseline * 10).ToMobileCompliantUInt().ToBigEndianBytes(2),
                };

                // Each spectrum gets its own codec, built from its own baseline, because the
                // packed offsets are measured relative to that baseline.
                var receiverTlvCodec = _tlvCodecFactory.CreateBitpackedSensitivityCodec(receiverBaseline);
                fields[ReceiverDataAreaType.ReceiverSensitivityOffsets] = receiverTlvCodec
                    .Encode(receiverSpectrum)
                    .AsArray();
                var microphoneTlvCodec = _tlvCodecFactory.CreateBitpackedSensitivityCodec(microphoneBaseline);
                fields[ReceiverDataAreaType.MicrophoneSensitivityOffsets] = microphoneTlvCodec
                    .Encode(microphoneSpectrum)
                    .AsArray();

                // No header is passed, so the upsert reads the header from memory first.
                await UpsertReceiverDataAreaFields(fields).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Logs and rethrows with a bare throw, so the caller still sees the original
                // exception and stack trace.
                _logger.Error("Failed to write receiver and microphone sensitivity data to RicNvm memory", ex);
                throw;
            }

        }

        public async Task InitializeCustomCasedReceiverPowerSettingAsync(
            IDigitalReceiverData digitalReceiverData,
            ReceiverPowerLevel powerLevel,
            CustomCasedReceiverModel model)
        {
            // All three lookups run before any memory access, so an unsupported power level or
            // model throws and leaves memory untouched.
            var powerTlv = GetReceiverPowerTLV(powerLevel) ?? throw new ArgumentOutOfRangeException(nameof(powerLevel), $"Unsupported power level {powerLevel}");
            var powerLabelTlv = GetReceiverPowerLabelTLV(powerLevel) ?? throw new ArgumentOutOfRangeException(nameof(powerLevel), $"Unsupported power level {powerLevel}");
            var modelTlv = GetReceiverModelTLV(model) ?? throw new ArgumentOutOfRangeException(nameof(model), $"Unsupported custom cased model {model}");

            var fields = new Dictionary<ReceiverDataAreaType, byte[]>
            {
                [ReceiverDataAreaType.Model] = modelTlv.Value.AsArray(),
                [ReceiverDataAreaType.PowerLevel] = powerTlv.Value.AsArray(),
                [ReceiverDataAreaType.PowerLevelLabel] = powerLabelTlv.Value.AsArray(),
            };

            // The caller's already-read header is passed in, so the upsert skips its own header
            // read.
            await UpsertReceiverDataAreaFields(fields, digitalReceiverData.Header).ConfigureAwait(false);
        }

        /// <summary>
        /// Rebuilds the whole data area in memory and rewrites it, because records are variable
        /// length and changing one value can shift every record after it.
        /// </summary>
        private async Task UpsertReceiverDataAreaFields(IDictionary<ReceiverDataAreaType, byte[]> data, IReceiverDataAreaHeader header = null)
        {
            if (header == null)
            {
                header = await ReadReceiverDataAreaHeaderAsync().ConfigureAwait(false);
            }

            // Reads DataLength bytes from address 0, so the read covers the header and the data
            // records, not just the data.
            var rdaData = await ReadSystemMemoryCommand.ReadMemoryAsync(
                MemoryTargetIdsV1.RicNvm,
                (ushort)header.DataLength,
                address: 0)
                .ConfigureAwait(false);

            // Parsing starts at DataStartOffset, which skips past the header bytes.
            var rdaFieldRangesByType = BuildRdaFieldRangeLookup(rdaData, (int)header.DataStartOffset);

            //Perform Update of specified RDA values
            var buffer = new List<byte>(rdaData.Take((int)header.DataStartOffset));

            // Records are written in the enum's declaration order, not their order in memory. A
            // stored record whose type is not a defined enum value is left out of the rewrite.
            foreach (ReceiverDataAreaType areaType in Enum.GetValues(typeof(ReceiverDataAreaType)))
            {
                // A type is written when it already exists in memory or is being set now; a value
                // in the new map replaces the stored one.
                if (rdaFieldRangesByType.ContainsKey(areaType) || data.ContainsKey(areaType))
                {
                    byte[] valueBytes;

                    if (data.ContainsKey(areaType))
                    {
                        valueBytes = data[areaType];
                    }
                    else
                    {
                        // Add 4 for the key + length header bytes
                        const int HeaderLength = 2 + 2;
                        // Given a stored record at start 20 with end 27, the value begins at 24
                        // and spans 27 - 24 = 3 bytes, which equals the stored length.
                        var valueStart = rdaFieldRangesByType[areaType].start + HeaderLength;
                        valueBytes = rdaData
                            .Skip(valueStart)
                            .Take(rdaFieldRangesByType[areaType].end - valueStart)
                            .ToArray();
                    }

                    // Each record is rewritten as a 2-byte type key, a 2-byte length and then the
                    // value, matching the layout that BuildRdaFieldRangeLookup parses.
                    var valueLength = valueBytes.Length.ToBigEndianBytes(2);
                    var recordKey = ((int)areaType).ToBigEndianBytes(2);

                    buffer.AddRange(recordKey);
                    buffer.AddRange(valueLength);
                    buffer.AddRange(valueBytes);
                }
            }

            // Holds the total byte count of the rebuilt image, header prefix included, encoded in
            // the header's 3-byte DataLength width.
            var recordCount = buffer.Count.ToBigEndianBytes(ReceiverDataAreaHeader.DataLengthSize);

            // Patches the DataLength field in the copied header. This needs DataStartOffset to be
            // at least 8 (offset 5 plus 3 bytes); otherwise the buffer index goes out of range.
            for (var i = 0; i < recordCount.Length; i++)
            {
                buffer[ReceiverDataAreaHeader.DataLengthOffset + i] = recordCount[i];
            }

            await _writeSystemMemoryCommand.WriteMemoryAsync(
                MemoryTargetIdsV1.RicNvm,
                address: 0,
                buffer.ToArray()).ConfigureAwait(false);
        }

        /// <summary>
        /// Maps each record type to the range from its key's first byte to just past its value,
        /// with the end exclusive.
        /// </summary>
        private IDictionary<ReceiverDataAreaType, (int start, int end)> BuildRdaFieldRangeLookup(byte[] receiverData, int offset)
        {
            var currentOffset = offset;
            // The capacity estimate assumes records of at least 5 bytes, the smallest size the
            // loop accepts.
            var resultsByType = new Dictionary<ReceiverDataAreaType, (int start, int end)>(receiverData.Length/5 + 1);

            // Parsing continues only while 5 or more bytes remain, room for a key, a length and
            // one value byte. A trailing zero-length record of exactly 4 bytes is therefore not
            // read.
            while (receiverData.Length - currentOffset >= 5)
            {
                var recordStartOffset = currentOffset;
                var receiverDataAreaType = (ReceiverDataAreaType)receiverData.GetUInt16(currentOffset);
                currentOffset += 2;
                var fieldLength = receiverData.GetUInt16(currentOffset);
                currentOffset += 2;
                var recordEndOffset = currentOffset + fieldLength;

                // A record whose stated length runs past the data ends parsing there, so it and
                // any later records are left out of the lookup.
                if (receiverData.Length - currentOffset < fieldLength)
                {
                    _logger.Info($"Invalid Receiver Data Area values, entry reports value length of {fieldLength} but only {receiverData.Length - currentOffset} bytes remain.");
                    break;
                }

                // When a type appears twice, the first occurrence wins and later ones are only
                // logged, so the rewrite keeps just the first.
                if (!resultsByType.ContainsKey(receiverDataAreaType))
                {
                    resultsByType[receiverDataAreaType] = (recordStartOffset, recordEndOffset);
                }
                else
                {
                    _logger.Info($"Duplicate Receiver Data Area field type {receiverDataAreaType} found at {recordStartOffset} and {resultsByType[receiverDataAreaType].end}.");
                }

                currentOffset += fieldLength;
            }

            return resultsByType;
        }

        /// <summary>
        /// Compares by string conversion and returns null for an unlisted level; the caller turns
        /// that null into ArgumentOutOfRangeException. Every level maps to field 14 with a one-byte
        /// value from 1 to 5.
        /// </summary>
        private ReceiverDataAreaTypeLengthValue GetReceiverPowerTLV(ReceiverPowerLevel powerLevel)
        {
            var powerLevelValue = (string)powerLevel;
            if (powerLevelValue == (string)ReceiverPowerLevel.L)
            {
                return new ReceiverDataAreaTypeLengthValue(
                    14,
                    new byte[] { 1 });
            }
            else if (powerLevelValue == (string)ReceiverPowerLevel.M)
            {
                return new ReceiverDataAreaTypeLengthValue(
                    14,
                    new byte[] { 2 });
            }
            else if (powerLevelValue == (string)ReceiverPowerLevel.P)
            {
                return new ReceiverDataAreaTypeLengthValue(
                    14,
                    new byte[] { 3 });
            }
            else if (powerLevelValue == (string)ReceiverPowerLevel.Up)
            {
                return new ReceiverDataAreaTypeLengthValue(
                    14,
                    new byte[] { 4 });
            }
            else if (powerLevelValue == (string)ReceiverPowerLevel.UpMinus)
            {
                return new ReceiverDataAreaTypeLengthValue(
                    14,
                    new byte[] { 5 });
            }

            return null;
        }

        /// <summary>
        /// Same level matching as GetReceiverPowerTLV, but for field 18, whose value is always four
        /// bytes with unused trailing bytes set to zero.
        /// </summary>
        private ReceiverDataAreaTypeLengthValue GetReceiverPowerLabelTLV(ReceiverPowerLevel powerLevel)
        {
            var powerLevelValue = (string)powerLevel;
            if (powerLevelValue == (string)ReceiverPowerLevel.L)
            {
                return new ReceiverDataAreaTypeLengthValue(
                    18,
                    new byte[] { 0x4C, 0, 0, 0 });
            }
            else if (powerLevelValue == (string)ReceiverPowerLevel.M)
            {
                return new ReceiverDataAreaTypeLengthValue(18,
                    new byte[] { 0x4D, 0, 0, 0 });
            }
            else if (powerLevelValue == (string)ReceiverPowerLevel.P)
            {
                return new ReceiverDataAreaTypeLengthValue(18,
                    new byte[] { 0x50, 0, 0, 0 });
            }
            else if (powerLevelValue == (string)ReceiverPowerLevel.Up)
            {
                return new ReceiverDataAreaTypeLengthValue(18,
                    new byte[] { 0x55, 0x50, 0, 0 });
            }
            else if (powerLevelValue == (string)ReceiverPowerLevel.UpMinus)
            {
                return new ReceiverDataAreaTypeLengthValue(18,
                    new byte[] { 0x55, 0x50, 0x2D, 0 });
            }
            return null;
        }

        /// <summary>
        /// Maps each model to field 12 with a two-byte value and returns null for any model not
        /// listed.
        /// </summary>
        private ReceiverDataAreaTypeLengthValue GetReceiverModelTLV(CustomCasedReceiverModel model)
        {
            var modelValue = (string)model;
            if (modelValue == (string)CustomCasedReceiverModel.L)
            {
                return new ReceiverDataAreaTypeLengthValue(12, new byte[] { 0, 1 });
            }
            else if (modelValue == (string)CustomCasedReceiverModel.M)
            {
                return new ReceiverDataAreaTypeLengthValue(12, new byte[] { 0, 5 });
            }
            else if (modelValue == (string)CustomCasedReceiverModel.P)
            {
                return new ReceiverDataAreaTypeLengthValue(12, new byte[] { 0, 3 });
            }
            else if (modelValue == (string)CustomCasedReceiverModel.UP)
            {
                return new ReceiverDataAreaTypeLengthValue(12, new byte[] { 0, 4 });
            }
            else if (modelValue == (string)CustomCasedReceiverModel.UPMinus)
            {
                return new ReceiverDataAreaTypeLengthValue(12, new byte[] { 0, 6 });
            }
            else if (modelValue == (string)CustomCasedReceiverModel.UPW)
            {
                return new ReceiverDataAreaTypeLengthValue(12, new byte[] { 0, 8 });
            }
            return null;
        }
    }

    /// <summary>
    /// Parses the fixed receiver data area header. For offset 0, its fields lie at keyword 0–1,
    /// major 2, minor 3–4, data length 5–7, data start 8–9, memory size 10–12, page size 13–14,
    /// type 15 and write time 16, which is 17 bytes in all.
    /// </summary>
    public class ReceiverDataAreaHeader : IReceiverDataAreaHeader
    {
        public const int MinimumHeaderLength = KeywordSize + MajorVersionSize + MinorVersionSize + DataLengthSize + DataStartOffsetSize + MemorySizeSize + MemoryPageSizeSize + MemoryTypeSize + MemoryPageWriteTimeSize;
        public const ushort DefinedKeywordValue = 0x64A9;

        private const int KeywordSize = 2;
        private const int MajorVersionSize = 1;
        private const int MinorVersionSize = 2;
        /// <summary>
        /// DataLengthOffset is measured from the header start, and the upsert relies on the header
        /// sitting at address 0.
        /// </summary>
        internal const int DataLengthOffset = 5;
        internal const int DataLengthSize = 3;
        private const int DataStartOffsetSize = 2;
        private const int MemorySizeSize = 3;
        private const int MemoryPageSizeSize = 2;
        private const int MemoryTypeSize = 1;
        private const int MemoryPageWriteTimeSize = 1;

        public int Keyword { get; }

        public int MajorVersion { get; }

        public int MinorVersion { get; }

        public uint DataLength { get; }

        // Offset from the start of this header (SS) to the start of the data portion
        public uint DataStartOffset { get; }

        // Length, in bytes, of the RIC_NVM memory area
        public uint TotalMemorySize { get; }

        // Byte size of a single memory page of the RIC_NVM memory region
        public uint MemoryPageSize { get; }

        public int MemoryType { get; }

        // Milliseconds. 0 force the default
        public int MemoryPageWriteTimeMilliseconds { get; }

        public ReceiverDataAreaHeader(byte[] headerData, int offset = 0)
        {
            if (headerData == null)
            {
                throw new ArgumentNullException(nameof(headerData));
            }
            // Checks only the header's own 17 bytes; the data records after it are not validated
            // here.
            if (headerData.Length - offset < MinimumHeaderLength)
            {
                throw new ArgumentOutOfRangeException(nameof(headerData), $"Expected at least {MinimumHeaderLength} bytes but received only {headerData.Length - offset}");
            }

            this.Keyword = headerData.GetUInt16(offset);
            offset += KeywordSize;
            this.MajorVersion = headerData[offset++];
            this.MinorVersion = headerData.GetUInt16(offset);
            offset += MinorVersionSize;
            // A 24-bit field is read as 32 bits starting one byte early and masked to its low 24
            // bits; this works because offset has already moved past at least one byte.
            this.DataLength = headerData.GetUInt32(offset - 1) & 0x00FFFFFF; // convert 24 bit value so it can be parsed as 32bit
            offset += DataLengthSize;
            this.DataStartOffset = headerData.GetUInt16(offset);
            offset += DataStartOffsetSize;
            this.TotalMemorySize = headerData.GetUInt32(offset - 1) & 0x00FFFFFF; // convert 24 bit value so it can be parsed as 32bit
            offset += MemorySizeSize;
            this.MemoryPageSize = headerData.GetUInt16(offset);
            offset += MemoryPageSizeSize;
            this.MemoryType = headerData[offset];
            offset += MemoryTypeSize;
            this.MemoryPageWriteTimeMilliseconds = headerData[offset];
        }
    }

    /// <summary>
    /// Holds one record's type and value bytes and can serialize the record in the same key,
    /// length, value layout the encoder writes to memory.
    /// </summary>
    public class ReceiverDataAreaTypeLengthValue
    {
        private readonly byte[] _value;

        public int FieldType { get; }
        public ReceiverDataAreaType DataAreaType => (ReceiverDataAreaType)FieldType;
        /// <summary>
        /// RecordLength adds the 2-byte key and 2-byte length to the value length, so a one-byte
        /// value gives a 5-byte record.
        /// </summary>
        public int Length => _value?.Length ?? 1;
        public IReadOnlyList<byte> Value => _value;

        public int RecordLength => Length + KeyAndLengthLength;

        private const int KeyAndLengthLength = 4;

        public ReceiverDataAreaTypeLengthValue(int fieldId, IReadOnlyCollection<byte> value)
        {
            this.FieldType = fieldId;

            // A null value is stored as a single zero byte, while an empty collection stays empty
            // with length 0.
            if (value == null)
            {
                value = new byte[1];
            }
            // Copies the input, so later changes to the caller's collection do not affect the
            // record.
            _value = value.ToArray();
        }

        public byte[] EncodeAsBigEndianArray()
        {
            var result = new List<byte>();
            var valueLength = Length.ToBigEndianBytes(2);

            result.AddRange(FieldType.ToBigEndianBytes(2));
            result.AddRange(valueLength);
            result.AddRange(_value);

            return result.ToArray();
        }
    }

    /// <summary>
    /// Creates the codec used for the packed sensitivity spectra. Common returns one shared
    /// instance created through ThreadSafe.LazyInit.
    /// </summary>
    public class ReceiverDataTypeLengthValueCodecFactory : IReceiverDataTypeLengthValueCodecFactory
    {
        private static ReceiverDataTypeLengthValueCodecFactory _common;
        public static ReceiverDataTypeLengthValueCodecFactory Common => ThreadSafe.LazyInit(ref _common);

        /// <summary>
        /// By default a codec covers 100 spectrum points with an offset of 50 from the baseline;
        /// both sizes must be at least 1, and the baseline itself is not checked.
        /// </summary>
        public IReceiverDataTypeLengthValueCodec<IReadOnlyCollection<double>> CreateBitpackedSensitivityCodec(double baselineValue, int spectrumSize = 100, int offsetFromBaseline = 50)
        {
            spectrumSize.ThrowIfLessThan(nameof(spectrumSize), 1);
            offsetFromBaseline.ThrowIfLessThan(nameof(offsetFromBaseline), 1);
            return new BitpackedReceiverMicrophoneSensitivityCodec(baselineValue, spectrumSize, offsetFromBaseline);
        }
    }
}
