/*
 * Tests how parameter values travel between the program's values and the bytes or bitstream a
 * device holds. Each test builds firmware or logical metadata in memory and serializes it,
 * encrypted, into a directory private to this test instance. It then loads the metadata through a
 * provider, encodes values and checks the exact bytes, and decodes those bytes back to the same
 * values. The metadata must be installed before the provider or definition storage that reads it
 * is built. Other tests exercise the remaining pieces: version ordering, named translators,
 * refusal of metadata of the wrong data unit, name resolution, enumeration and string elements,
 * and tone structure translators.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.DataAccess.DataUnits;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Parameters.NameResolvers;
using PRINOZO.Common.Parameters.ParameterMapping;
using PRINOZO.Common.Parameters.ParameterProperties;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.Common.Parameters.Translators;
using PRINOZO.Common.Parameters.Translators.ToneStructure;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation;
using PRINOZO.FCP.Parameters.FirmwareMetadataProvider.Fixes;
using Xunit;

namespace ProFit.Tests.Parameters
{
    /// <summary>
    /// Reading and writing hearing-aid parameters: a device's parameters are described by
    /// its firmware metadata (memory banks, blocks, parameters) or by its logical parameter
    /// interface (contexts, groups, parameters); values go to the bytes the device holds and come
    /// back through the program's definitions, translators and maps.
    /// </summary>
    public sealed class ParametersTests : IDisposable
    {
        /// <summary>
        /// The default metadata file name "10_3_7_1_0.md" spells out these five numbers. Tests that
        /// change the metadata pass their own configuration and their own file name instead.
        /// </summary>
        private static readonly FirmwareConfigurationVersion Configuration = new FirmwareConfigurationVersion(10, 3, 7, 1, 0);

        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens. xUnit builds a new class instance
        /// for each test, so each test writes into its own directory.
        /// </summary>
        private readonly string _dataPath = Path.Combine(Path.GetTempPath(), "ProFitParametersTests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The data unit subdirectories are created later, inside this root, by the install
        /// helpers.
        /// </summary>
        public ParametersTests() => Directory.CreateDirectory(_dataPath);

        /// <summary>
        /// The recursive delete removes the installed metadata files as well. xUnit calls it after
        /// each test because the class is IDisposable.
        /// </summary>
        public void Dispose() => Directory.Delete(_dataPath, true);

        /// <summary>
        /// An EEPROM holding the first memory's block: a gain in half-decibel steps (fixed point,
        /// read through the "Linear" translator with a scale of 0.5), a switch, and a band of
        /// three levels in the high byte of three words.
        /// </summary>
        private static FirmwareMetadata SsiMetadata() => new FirmwareMetadata
        {
            FirmwareConfigurationVersion = Configuration,
            MemoryBanks = new List<MemoryBank>
            {
                new MemoryBank
                {
                    // The bank's name becomes the first part of every ParameterKey read back, for
                    // example "EEPROM". Its 2-byte words are why a word offset doubles into a byte
                    // address.
                    Name = MemoryIdentifier.Eeprom.Name,
                    SizeInBytes = 64,
                    WordSize = 2,
                    MemoryBlocks = new List<MemoryBlock>
                    {
                        new MemoryBlock
                        {
                            // This block name is the middle part of the keys the tests decode, as
                            // in ("EEPROM", "EEPROM_Memory1", "Gain").
                            Name = "EEPROM_Memory1",
                            Offset = 4,
                            SizeInWords = 8,
                            BitsPerWord = 16,
                            Parameters = new List<FirmwareParameter>
                            {
                                new FirmwareParameter
                                {
                                    // Min -20 and Max 40 are the limits that the clamping test
                                    // hits. There, 52.0 is written and 40.0 is read back.
                                    Name = "Gain", WordOffset = 0, SignBits = 1, IntegerBits = 7, FractionalBits = 1, ParameterType = ParameterType.FixedPoint,
                                    TranslatorData = new TranslatorData
                                    {
                                        TranslatorName = "Linear",
                                        TranslatorType = "Double",
                                        TranslatorProperties = new Dictionary<string, object> { ["Implementation"] = "Linear", ["Scale"] = 0.5, ["Intercept"] = 0.0 },
                                    },
                                    Elements = new List<ParameterElement> { new ParameterElement { Mask = 0xFFFF, ScaleFactor = 1, Min = -20, Max = 40 } },
                                },
                                new FirmwareParameter
                                {
                                    Name = "Enable", WordOffset = 1, IntegerBits = 1, ParameterType = ParameterType.Bool, TranslatorName = "IdentityTranslator",
                                    Elements = new List<ParameterElement> { new ParameterElement { Mask = 0x0001, ScaleFactor = 1, Min = 0, Max = 1 } },
                                },
                                new FirmwareParameter
                                {
                                    Name = "BandLevels", WordOffset = 2, IntegerBits = 8, ParameterType = ParameterType.Integer, TranslatorName = "IdentityTranslator",
                                    Elements = Enumerable.Range(0, 3).Select(i => new ParameterElement { Offset = (uint)i, Mask = 0xFF00, ScaleFactor = 1, Min = 0, Max = 200 }).ToList(),
                                },
                            },
                        },
                    },
                },
            },
        };

        /// <summary>Installs the metadata as the program finds it: an encrypted data unit named after the configuration.</summary>
        private ICommonDataPath InstallSsiMetadata(FirmwareMetadata metadata, string fileName = "10_3_7_1_0.md")
        {
            // The provider looks for metadata files in a subdirectory named after the data unit
            // definition, so the file must be placed there.
            var directory = Path.Combine(_dataPath, FirmwareMetadataDataUnitDefinition.Common.Name);
            Directory.CreateDirectory(directory);
            // The same encrypted GPB form the provider expects to read. Writing plain GPB would
            // not be found as this data unit.
            FirmwareMetadataSerializer.CreateForEncryptedGpbSerialization(DiscardCategorizedLogger.Common)
                .SerializeToFile(metadata, Path.Combine(directory, fileName));
            // The returned path is what DefaultFirmwareMetadataProvider is given, so it reads only
            // this test's directory.
            return new CommonDataPath(_dataPath);
        }

        /// <summary>
        /// Writes three values through the device image converter, then checks both the raw bytes
        /// and the values decoded by the parameter definitions.
        /// </summary>
        [Fact]
        public void ValuesWrittenIntoTheDeviceImageReadBackThroughTheMemoryMap()
        {
            var metadataProvider = new DefaultFirmwareMetadataProvider(InstallSsiMetadata(SsiMetadata()));
            // The same state factory is later passed to ParameterDefinitionStorage, so writing and
            // reading share one view of the metadata.
            var stateFactory = new ParameterStateFactory(metadataProvider, Logger.Common());
            // Only the EEPROM bank is described here. It is the only bank the metadata declares.
            var banks = new Dictionary<MemoryIdentifier, MemoryProperties> { [MemoryIdentifier.Eeprom] = new MemoryProperties(3, 2) };
            // Neither the custom nor the renaming discovery finds any factory, so the values reach
            // the device image without structure translation.
            var translatorFactory = new InstrumentValueTranslatorFactory(
                new ManualComponentDiscoveryMechanism<CustomTranslatorFactory, ICustomTranslatorDiscoveryContext>(Enumerable.Empty<CustomTranslatorFactory>()),
                new ManualComponentDiscoveryMechanism<ParameterRenamingTranslatorFactory, IParameterRenamingTranslatorDiscoveryContext>(Enumerable.Empty<ParameterRenamingTranslatorFactory>()));
            // The final lambda answers every lookup with an empty dictionary, so the conversion
            // relies only on the values given below.
            var converterFactory = new DeviceImageConverterFactory(DefaultParameterNameResolver.Common, new CompositeComponentContainer(new[] { new DependencyResolvingContainer(Enumerable.Empty<object>()) }), stateFactory,
                FullyQualifiedParameterNameConflictResolver.Common, new ParameterMapFactory(), banks, translatorFactory, ids => new Dictionary<ParameterIdentifier, object>());

            // Each key is the parameter name with index 0. BandLevels takes a list, one entry per
            // element of the parameter.
            var image = converterFactory.Create(Configuration).ConvertToDeviceImage(new DigitalInstrumentValues
            {
                [new ParameterIdentifier("Gain", 0)] = -3.5,
                [new ParameterIdentifier("Enable", 0)] = true,
                [new ParameterIdentifier("BandLevels", 0)] = new List<int> { 10, 20, 30 },
            });

            // The block starts at word 4 of a two-byte-word bank: byte 8. -3.5 dB is -7 half-decibel
            // steps, -14 with the fractional bit, 0xFFF2 in the little-endian host order.
            var memory = new ArrayBackedRandomAccessBuffer(image.BufferSegmentsFor(MemoryIdentifier.Eeprom));
            // These 10 bytes cover bytes 8 to 17: the gain word, the enable word (mask 0x0001 sets
            // the low bit), then three band words. Mask 0xFF00 puts each level in the word's high
            // byte, which is the second byte in little-endian order. For example, 20 lands at byte
            // 15.
            Assert.Equal(new byte[] { 0xF2, 0xFF, 0x01, 0x00, 0x00, 10, 0x00, 20, 0x00, 30 }, memory.Read(new AddressRange(8, 10)));

            var definitions = new ParameterDefinitionStorage(stateFactory, Configuration);
            // Memory-block keys are left out so only the three parameters are decoded, one entry
            // each.
            var values = definitions.DecodeParameters(memory, definitions.AvailableParameters().Where(key => !key.IsMemoryBlock));
            Assert.Equal(-3.5, values[new ParameterKey("EEPROM", "EEPROM_Memory1", "Gain")]);
            Assert.Equal(true, values[new ParameterKey("EEPROM", "EEPROM_Memory1", "Enable")]);
            Assert.Equal(new List<int> { 10, 20, 30 }, values[new ParameterKey("EEPROM", "EEPROM_Memory1", "BandLevels")]);
        }

        /// <summary>
        /// A bit-indexed parameter added to the same block is encoded alone and read back from the
        /// two bytes it spans.
        /// </summary>
        [Fact]
        public void ASignedBitFieldAcrossTwoBytesIsWrittenWhereItIsReadBack()
        {
            // A sign and three bits from bit 2 of the block's byte 10 (byte 18 of the bank): -3 is 1101,
            // its first three bits the low bits of byte 18, its last the top bit of byte 19.
            var configuration = new FirmwareConfigurationVersion(10, 3, 7, 3, 0);
            // A fresh copy with its own configuration and file name, so it does not collide with
            // the metadata installed for 10.3.7.1.0.
            var metadata = SsiMetadata();
            metadata.FirmwareConfigurationVersion = configuration;
            // mins -8 and maxes 7 are the full range of one sign bit plus three integer bits.
            metadata.MemoryBanks[0].MemoryBlocks[0].BitIndexedParameters.Add(new BitIndexedParameter("Offset", 10, 2, 3, mins: new[] { -8.0 }, maxes: new[] { 7.0 }, parameterType: ParameterType.Integer) { SignBits = 1 });
            var definitions = new ParameterDefinitionStorage(new ParameterStateFactory(new DefaultFirmwareMetadataProvider(InstallSsiMetadata(metadata, "10_3_7_3_0.md")), Logger.Common()), configuration);
            var offset = new ParameterKey("EEPROM", "EEPROM_Memory1", "Offset");

            // EncodeParameter returns buffer segments for this one key only. Wrapping them lets
            // Read address them by bank byte.
            var memory = new ArrayBackedRandomAccessBuffer(definitions.EncodeParameter(new KeyValuePair<ParameterKey, object>(offset, -3)));

            // Byte 18 is the block's start at byte 8 plus the parameter's byte offset 10.
            Assert.Equal(new byte[] { 0x06, 0x80 }, memory.Read(new AddressRange(18, 2)));
            Assert.Equal(-3, definitions.DecodeParameters(memory, new[] { offset })[offset]);
        }

        /// <summary>
        /// Builds the feedback canceller stimulus through the chain of providers and checks its
        /// per-word definitions and their encoding.
        /// </summary>
        [Fact]
        public void TeslaFeedbackCancellerStimulusIsBuiltAsFixedPointAndReadBackAsDoubles()
        {
            // The feedback canceller's block in XRAM, as the Tesla provider expects it; the provider
            // adds the 320-word stimulus to it, wrapped as TeslaFeedbackCancellerBase wraps it. A
            // configuration of its own: the program caches metadata by configuration.
            var teslaConfiguration = new FirmwareConfigurationVersion(10, 3, 7, 2, 0);
            var metadata = SsiMetadata();
            metadata.FirmwareConfigurationVersion = teslaConfiguration;
            // 640 bytes are 320 two-byte words, the block's SizeInWords. The block declares no
            // parameters; FBC_Stimulus is only expected because the provider adds it.
            metadata.MemoryBanks.Add(new MemoryBank
            {
                Name = MemoryIdentifier.Xram.Name, SizeInBytes = 640, WordSize = 2, IsVolatile = true,
                MemoryBlocks = new List<MemoryBlock> { new MemoryBlock { Name = "RAM_FeedbackCancellerInitialization2", SizeInWords = 320, BitsPerWord = 16, Parameters = new List<FirmwareParameter>() } },
            });
            // Each provider wraps the next, so the default provider's installed file is the base
            // that the outer ones extend.
            var provider = new TeslaFirmwareProvider(new BluetoothPairingMetadataProvider(new VoiceNotificationMetadataProvider(
                new DefaultFirmwareMetadataProvider(InstallSsiMetadata(metadata, "10_3_7_2_0.md")))));
            var definitions = new ParameterDefinitionStorage(provider, teslaConfiguration, DiscardCategorizedLogger.Common, ApplicationCache.Common, "DPA");
            var stimulus = new ParameterKey("XRAM", "RAM_FeedbackCancellerInitialization2", "FBC_Stimulus");

            // The stimulus definition is a collection with one internal definition per word. The
            // checks below require 320 of them, all fixed point.
            var elements = ((IParameterDefinitionCollection)definitions.DefinitionFor(stimulus)).InternalParameterDefinitions.ToList();
            Assert.Equal(320, elements.Count);
            Assert.All(elements, element => Assert.IsType<FixedPointParameterDefinition>(element));

            // Q15 words (15 integer bits, a sign bit, scale factor 0x8000) through the identity-like
            // "Linear" translator: 0.5 is 0x4000, -0.25 is 0xE000, little-endian.
            var written = Enumerable.Range(0, 320).Select(i => (i - 160) / 256.0).ToList();
            // The first two entries are replaced so the byte check below has simple known words.
            // The rest stay multiples of 1/256.
            written[0] = 0.5;
            written[1] = -0.25;
            // Multiples of 1/256 are whole multiples of 1/32768, so they are exact in Q15. That is
            // why the decoded list can equal the written one exactly.
            var memory = new ArrayBackedRandomAccessBuffer(definitions.EncodeParameter(new KeyValuePair<ParameterKey, object>(stimulus, written)));
            // 0.5 times 0x8000 is 0x4000, stored as 00 40. -0.25 is -0x2000, whose 16-bit form
            // 0xE000 is stored as 00 E0.
            Assert.Equal(new byte[] { 0x00, 0x40, 0x00, 0xE0 }, memory.Read(new AddressRange(0, 4)));
            Assert.Equal(written, definitions.DecodeParameters(memory, new[] { stimulus })[stimulus]);
        }

        /// <summary>
        /// A logical interface with one group in the first memory's context: a signed 8-bit gain,
        /// a 1-bit switch and a 2-bit mode enumeration.
        /// </summary>
        private static LogicalFirmwareMetadata LogicalMetadata(LogicalParameterInterfaceVersion version)
        {
            // Each logical parameter holds a single element, so the codec packs one value per
            // parameter.
            static LogicalParameter Parameter(ushort id, ushort index, string name, ParameterType type, ParameterProperties properties)
            {
                var parameter = new LogicalParameter { Id = id, Index = index, Name = name, DecodedType = type, ElementCount = 1 };
                parameter.SetParameterProperties(properties);
                return parameter;
            }

            // This group holds the three parameters in the order they are listed. That order is
            // the order of bits in the encoded stream below.
            var group = new LogicalParameterGroup { Id = 7, Index = 0, Name = "Fitting", Cacheable = true };
            group.SetGroupParametersAndDirection(new List<LogicalParameter>
            {
                Parameter(10, 0, "Gain", ParameterType.Integer, new ParameterProperties { Min = -20, Max = 40, SignBitCount = 1, IntegerBitCount = 7, SizeInBits = 8 }),
                Parameter(11, 1, "Enable", ParameterType.Bool, new ParameterProperties { Min = 0, Max = 1, IntegerBitCount = 1, SizeInBits = 1 }),
                Parameter(12, 2, "Mode", ParameterType.Enumeration, new ParameterProperties
                {
                    Min = 0, Max = 2, SizeInBits = 2, EnumerationId = 5,
                    Values = new Dictionary<string, EnumerationItemIdentifiers>
                    {
                        ["Off"] = new EnumerationItemIdentifiers(0, 100), ["On"] = new EnumerationItemIdentifiers(1, 101), ["Auto"] = new EnumerationItemIdentifiers(2, 102),
                    },
                }),
            }, LogicalParameterGroupDirection.Bidirectional);
            // The context name "Memory1" is what ParameterIdentifier("Memory1", name) looks
            // parameters up by.
            var context = new LogicalParameterContext { Id = 1, Index = 1, Name = "Memory1", IsPersistent = true };
            context.SetContextGroups(new List<LogicalParameterGroup> { group });
            return new LogicalFirmwareMetadata { MutableLogicalParameterInterfaceVersion = version, MutableContexts = new List<LogicalParameterContext> { context } };
        }

        /// <summary>Installs the logical metadata as the program finds it: an encrypted data unit named after the interface version.</summary>
        private LocalLogicalFirmwareMetadataProvider InstallLogicalMetadata(LogicalFirmwareMetadata metadata)
        {
            // Mirrors InstallSsiMetadata for the logical data unit. Its directory and file name
            // come from the data unit definition and the interface version.
            var directory = Path.Combine(_dataPath, LogicalFirmwareMetadataDataUnitDefinition.Common.Name);
            Directory.CreateDirectory(directory);
            LogicalFirmwareMetadataSerializer.CreateForEncryptedGpbSerialization(DiscardCategorizedLogger.Common)
                .SerializeToFile(metadata, Path.Combine(directory, metadata.LogicalParameterInterfaceVersion + ".md"));
            return new LocalLogicalFirmwareMetadataProvider(new CommonDataPath(_dataPath), DiscardCategorizedLogger.Common);
        }

        /// <summary>
        /// Masking the GUID's hash to 16 bits gives a last component from 0 to 65535. Each test
        /// then uses its own version, and its file name follows from that.
        /// </summary>
        private static LogicalParameterInterfaceVersion UniqueVersion() => new LogicalParameterInterfaceVersion(3, 1, 2, 2, Guid.NewGuid().GetHashCode() & 0xFFFF);

        [Fact]
        public void LogicalParametersEncodeToTheInterfaceBitstreamAndDecodeBack()
        {
            var version = UniqueVersion();
            var provider = InstallLogicalMetadata(LogicalMetadata(version));
            // The storage is keyed by the same version the file was installed under. A different
            // version would not find the metadata.
            var definitions = new ElementDefinitionStorage(new FirmwareDefinitionStateFactory(provider, new ElementDefinitionFactory(), 1, 0), version);
            var codec = new NonCompressedLogicalParameterCodec(Logger.Common());
            // Definitions are taken in bitstream order, and the encoded bytes depend on that
            // order.
            var elements = new[] { "Gain", "Enable", "Mode" }.Select(name => definitions.GetDefinitionFor(new ParameterIdentifier("Memory1", name))).ToArray();

            // The mode is given as "auto"; decoding returns the listed name "Auto", so the name is
            // matched without regard to case.
            var encoded = codec.EncodeParameters(elements.Zip(new object[] { -3, true, "auto" }, (d, v) => new KeyValuePair<IElementDefinition, object>(d, v)));

            // Packed most significant bit first: 11111101 (-3), 1, 10 (Auto is the third item), padding.
            Assert.Equal(new byte[] { 0xFD, 0xC0 }, encoded.EncodedData);
            // The second byte 0xC0 is 1 (Enable), 10 (Mode) and five zero bits, giving 11000000.
            // The whole stream is 11 bits long.
            var decoded = codec.DecodeParameters(encoded.EncodedData, elements);
            Assert.Equal(new object[] { -3, true, "Auto" }, elements.Select(e => decoded[e].DecodedValue));

            // Quantizing goes the same way: what the device would store, an out-of-range gain clamped.
            var quantizer = new PiccoloParameterPropertyAndQuantizationAccess(definitions, codec, Logger.Common());
            // 45 is above Gain's Max of 40, so quantizing returns the limit rather than the value
            // asked for.
            var quantized = quantizer.QuantizeValues(new DigitalInstrumentValues { [new ParameterIdentifier("Memory1", "Gain")] = 45 });
            Assert.Equal(40, quantized[new ParameterIdentifier("Memory1", "Gain")]);
        }

        [Fact]
        public void OutOfRangeValuesAreClampedToTheDefinitionAndReported()
        {
            var metadataProvider = new DefaultFirmwareMetadataProvider(InstallSsiMetadata(SsiMetadata()));
            // This storage is built with a logger, and it raises ParameterValueIsOutOfRange when a
            // value is clamped.
            var definitions = new ParameterDefinitionStorage(new ParameterStateFactory(metadataProvider, Logger.Common()), Configuration, Logger.Common());
            var reports = new List<ParameterValueIsOutOfRangeEventArgs>();
            definitions.ParameterValueIsOutOfRange += (sender, e) => reports.Add(e);
            var gain = new ParameterKey("EEPROM", "EEPROM_Memory1", "Gain");

            // 52.0 is above Gain's Max of 40 in SsiMetadata, so the stored value is the clamped
            // one.
            var memory = new ArrayBackedRandomAccessBuffer(definitions.EncodeParameter(new KeyValuePair<ParameterKey, object>(gain, 52.0)));

            Assert.Equal(40.0, definitions.DecodeParameters(memory, new[] { gain })[gain]);
            // Exactly one report, and it is raised while setting the value, not while decoding it.
            Assert.Equal(new[] { true }, reports.Select(r => r.IsSetOperation));
            // The reported identifier's name is the key's string form, not just the parameter
            // name.
            Assert.Equal(gain.ToString(), reports.Single().ParameterIdentifier.Name);
        }

        [Fact]
        public void InterfaceVersionsAndPlatformsOrderAsTheirNumbers()
        {
            // A version parses from a dotted string of five numbers, and it survives a round trip
            // through its Int64 form.
            var yellowstone = new LogicalParameterInterfaceVersion("0.2.5.1.0");
            Assert.Equal(yellowstone, LogicalParameterInterfaceVersion.FromInt64(yellowstone.AsInt64()));
            // The comparison is made through the interface type, with 0.2.4.9.9 ordering below
            // 0.2.5.1.0.
            Assert.True((ILogicalParameterInterfaceVersion)new LogicalParameterInterfaceVersion("0.2.4.9.9") < yellowstone);
            // In these cases, versions sharing 0.2 count as one family, and 0.1 does not.
            Assert.True(yellowstone.AreLpiVersionsTheSameFamily(new LogicalParameterInterfaceVersion(0, 2, 9, 0, 0)));
            Assert.False(yellowstone.AreLpiVersionsTheSameFamily(new LogicalParameterInterfaceVersion(0, 1, 5, 1, 0)));
            // A component that is not a number is refused with an ArgumentException.
            Assert.Throws<ArgumentException>(() => new LogicalParameterInterfaceVersion("0.2.x.1.0"));

            // Logical-interface (Piccolo) devices are the platforms from Lamarr on.
            Assert.True(new FirmwareConfigurationVersion(21, 1, 0, 0, 0).FirmwarePlatform.IsPiccolo());
            // Configuration major 21 counts as Piccolo and 11 does not. Major 99 maps to no
            // platform and throws.
            Assert.False(new FirmwareConfigurationVersion(11, 1, 0, 0, 0).FirmwarePlatform.IsPiccolo());
            Assert.Equal(FirmwarePlatform.Lamarr, new FirmwareVersion(6, 6, 0, 0, 0).FirmwarePlatform);
            Assert.Throws<ArgumentException>(() => new FirmwareConfigurationVersion(99, 1, 0, 0, 0).FirmwarePlatform.IsPiccolo());
        }

        [Fact]
        public void NamedTranslatorsConvertStoredValuesBothWays()
        {
            // Only Scale is given, so each translator runs with that scale and the lookup's other
            // settings.
            static ITranslator Translator(string name, double scale) => TranslatorLookup.FromTranslatorData(new TranslatorData
            {
                TranslatorName = name, TranslatorType = "Double", TranslatorProperties = new Dictionary<string, object> { ["Scale"] = scale },
            });

            var decibels = Translator("LinearToDecibel", 1.0);
            // With scale 1.0, 100 reads as 20 × log10(100) = 40, and 40 writes back as 100.
            Assert.Equal(40.0, decibels.DspToParam(100), 9);
            Assert.Equal(100.0, decibels.ParamToDsp(40), 9);
            Assert.False(decibels.IsLinear);
            // The logarithm of zero has no value: the stored zero reads as NaN instead of failing.
            Assert.True(double.IsNaN(decibels.DspToParam(0)));
            // The Linear translator multiplies by its scale: 30 × 0.25 = 7.5.
            Assert.Equal(7.5, Translator("Linear", 0.25).DspToParam(30));
            // An unknown translator name fails when the translator is looked up, not when it is
            // first used.
            Assert.Throws<NotSupportedException>(() => Translator("Cubic", 1.0));
        }

        [Fact]
        public void MetadataFilesOfAnotherFormatVersionOrDataUnitAreRefused()
        {
            var version = UniqueVersion();
            var directory = Path.Combine(_dataPath, LogicalFirmwareMetadataDataUnitDefinition.Common.Name);
            Directory.CreateDirectory(directory);
            var file = Path.Combine(directory, version + ".md");
            // Written under the logical data unit's own name, but with a major version one higher.
            new DataUnitSerializer<LogicalFirmwareMetadata>(new OtherVersion(), new GpbSerializer<LogicalFirmwareMetadata>(), DiscardCategorizedLogger.Common)
                .WithEncryption().SerializeToFile(LogicalMetadata(version), file);
            var provider = new LocalLogicalFirmwareMetadataProvider(new CommonDataPath(_dataPath), DiscardCategorizedLogger.Common);

            // The provider does not take the file, because its data unit version differs.
            Assert.False(provider.IsSupportedFilePresent(version));
            // Loading reports a missing file, wrapped in an InvalidOperationException.
            Assert.IsType<FileNotFoundException>(Assert.Throws<InvalidOperationException>(() => provider.GetFirmwareMetadata(version)).InnerException);

            var quantizableParameters = new DataUnitSerializer<LogicalFirmwareMetadata>(QuantizableParametersDataUnitDefinition.Common, new GpbSerializer<LogicalFirmwareMetadata>(), DiscardCategorizedLogger.Common);
            using var stream = new MemoryStream();
            // The stream is written as the QuantizableParameters data unit, unencrypted, with the
            // same content type.
            quantizableParameters.Serialize(LogicalMetadata(version), stream);
            // Rewinding is needed, because the serializer leaves the stream at its end.
            stream.Position = 0;
            // Read as the logical metadata data unit, the mismatched header is refused with
            // InvalidDataException.
            Assert.Throws<InvalidDataException>(() => new DataUnitSerializer<LogicalFirmwareMetadata>(LogicalFirmwareMetadataDataUnitDefinition.Common,
                new GpbSerializer<LogicalFirmwareMetadata>(), DiscardCategorizedLogger.Common).Deserialize(stream));
        }

        private sealed class OtherVersion : IDataUnitDefinition
        {
            /// <summary>
            /// Taking the real definition's name and major keeps this definition in step with it,
            /// always one major version ahead.
            /// </summary>
            public string Name => LogicalFirmwareMetadataDataUnitDefinition.Common.Name;

            public int Major => LogicalFirmwareMetadataDataUnitDefinition.Common.Major + 1;

            public int Minor => 0;
        }

        // A block-qualified name matching a parameter and its "~" variant of one type resolves as an unqualified one does.
        [Fact]
        public void ABlockQualifiedNameMatchingAParameterAndItsVariantResolves()
        {
            var metadata = SsiMetadata();
            // The "~1" variant of Gain, with the same parameter type, sits next to the original in
            // the same block.
            metadata.MemoryBanks[0].MemoryBlocks[0].Parameters.Add(new FirmwareParameter { Name = "~1 Gain", ParameterType = ParameterType.FixedPoint });

            // "Block:Parameter" resolves to the plain Gain, not its variant. The error callback
            // rethrows, so any lookup error fails the test.
            Assert.Equal("Gain", NonVolatileParameterPropertyProvider.GetNonVolatileFirmwareParameter("EEPROM_Memory1:Gain", metadata, e => throw e).Name);
        }

        [Fact]
        public void EnumerationsAndStringsRefuseValuesTheyCannotHold()
        {
            var reports = new List<OutOfRangeOperation>();
            // Only the kind of operation is recorded, so the check below counts reports, not
            // values.
            void Report(IElementDefinition sender, OutOfRangeOperation operation, object value, object min, object max) => reports.Add(operation);
            var mode = new EnumElementDefinition(1, 0, 2, 0, 0, 2, 2, new Dictionary<string, int> { ["Off"] = 0, ["On"] = 1, ["Auto"] = 2 });
            // "AUTO" matches "Auto" regardless of case and encodes to its value, 2, in four bytes.
            Assert.Equal(new byte[] { 0, 0, 0, 2 }, mode.EncodeValue("AUTO", Report));
            Assert.Throws<InvalidOperationException>(() => mode.EncodeValue("Turbo", Report));
            // Across both calls, exactly one report is recorded, and it is a Set.
            Assert.Equal(new[] { OutOfRangeOperation.Set }, reports);

            // Four one-byte elements give the string room for four bytes.
            var name = new Utf8MultiElementDefinition(Enumerable.Range(0, 4).Select(i => new ByteElementDefinition(1, 0, 3, i, 8, 0, 255)));
            // "Hi" fills two bytes, and the remaining two are zero padding.
            Assert.Equal(new byte[] { (byte)'H', (byte)'i', 0, 0 }, name.EncodeMultiElementParameterValue("Hi"));
            // Decoding stops at the first zero byte, so the trailing 'x' is not part of the
            // result.
            Assert.Equal("Hi", name.DecodeElementValues(new object[] { (byte)'H', (byte)'i', (byte)0, (byte)'x' }));
            // "Hello" needs five bytes, more than the four elements hold, so it is refused.
            Assert.Throws<InvalidOperationException>(() => name.EncodeMultiElementParameterValue("Hello"));
        }

        [Fact]
        public void ToneStructuresAreBuiltFromTheirLevelAndFrequencyAndSplitBack()
        {
            var level = new ParameterIdentifier("IndicatorToneLevel", 0);
            var frequency = new ParameterIdentifier("IndicatorToneFrequency", 0);
            var tone = new ParameterIdentifier("IndicatorTone", 0);
            var context = new DelegateStructureTranslatorDiscoveryContext(id => 1, () => new[] { level, frequency }, false);
            // The only renaming factory here is the one that joins a frequency and a level into a
            // tone.
            var translator = (IInstrumentValueTranslator)new InstrumentValueTranslatorFactory(
                    new ManualComponentDiscoveryMechanism<CustomTranslatorFactory, ICustomTranslatorDiscoveryContext>(Enumerable.Empty<CustomTranslatorFactory>()),
                    new ManualComponentDiscoveryMechanism<ParameterRenamingTranslatorFactory, IParameterRenamingTranslatorDiscoveryContext>(new ParameterRenamingTranslatorFactory[] { new FrequencyAndLevelToToneTranslatorFactory() }))
                .CreateComponent(new InstrumentValueTranslatorCreationContext(null, context));

            // The two separate values come back as a single tone key; the level and frequency keys
            // no longer appear.
            var read = translator.DeserializeCustomParameters(new DigitalInstrumentValues { [level] = -12.0, [frequency] = 2000 });
            Assert.Equal(new[] { tone }, read.Keys);
            // The tone is built from the frequency (2000) and the level (-12).
            Assert.Equal(new Tone(2000, -12), read[tone]);

            // Writing splits the tone again. The level goes back as a double and the frequency as
            // an int.
            var written = translator.SerializeCustomParameters(new DigitalInstrumentValues { [tone] = new Tone(500, -6) }, ids => new Dictionary<ParameterIdentifier, object>());
            Assert.Equal(-6.0, written[level]);
            Assert.Equal(500, written[frequency]);
            // Without the frequency value, building the tone fails with an InvalidCastException.
            Assert.Throws<InvalidCastException>(() => translator.DeserializeCustomParameters(new DigitalInstrumentValues { [level] = -12.0 }));
        }

        // A custom conversion of a tone, or of the level it is built from, is undone on writing as reading did it.
        [Fact]
        public void CustomConversionsOfAToneOrOfItsLevelRoundTrip()
        {
            var level = new ParameterIdentifier("IndicatorToneLevel", 0);
            var frequency = new ParameterIdentifier("IndicatorToneFrequency", 0);
            var tone = new ParameterIdentifier("IndicatorTone", 0);
            var context = new DelegateStructureTranslatorDiscoveryContext(id => 1, () => new[] { level, frequency }, false);
            // The same halving conversion is applied in turn to the whole tone and to its level
            // alone.
            foreach (var (id, conversion) in new (ParameterIdentifier, CustomTranslator)[]
                     {
                         (tone, new Conversion<Tone>(t => new Tone(t.Frequency, t.Level / 2), t => new Tone(t.Frequency, t.Level * 2))),
                         (level, new Conversion<double>(v => v / 2, v => v * 2))
                     })
            {
                var associations = new CustomTranslatorAssociations();
                associations.Associations.Add(id, conversion);
                // The custom association is combined with the tone associations from the factory.
                var translator = new CommonInstrumentValueTranslator(associations, new FrequencyAndLevelToToneTranslatorFactory().CreateTranslatorAssociations(context));

                // For the tone: the tone is built as (2000, -12) and read as (2000, -6). For the
                // level: -12 is halved to -6 before it reaches the tone.
                var read = translator.DeserializeCustomParameters(new DigitalInstrumentValues { [level] = -12.0, [frequency] = 2000 });
                // Serializing doubles it back, so in both cases the level written is -12.0 again.
                var written = translator.SerializeCustomParameters(read, ids => new Dictionary<ParameterIdentifier, object>());
                Assert.Equal(-12.0, written[level]);
                Assert.Equal(2000, written[frequency]);
            }
        }

        /// <summary>
        /// A custom translator whose type is the same on both sides. Deserialize applies the read
        /// function and Serialize applies the write function.
        /// </summary>
        private sealed class Conversion<T> : CustomTranslator<T, T>
        {
            private readonly Func<T, T> _read;
            private readonly Func<T, T> _write;

            public Conversion(Func<T, T> read, Func<T, T> write)
            {
                _read = read;
                _write = write;
            }

            public override T Deserialize(T src) => _read(src);

            public override T Serialize(T src) => _write(src);
        }

        [Fact]
        public void AnUnsignedValueWithinItsLimitsIsStoredThroughItsTranslatorUnclamped()
        {
            // Byte counts 8 to 100 stored as 4-byte words: 12 bytes are 3 words, below the limit 8
            // only in stored units.
            var definition = new UnsignedIntegerParameterDefinition(0, 8, 100, 8,
                translator: new PRINOZO.Common.Parameters.MemoryModel.Translator.ByteToWordTranslator(4));

            // 12 bytes divided by 4 give 3 words, stored as a little-endian 4-byte word.
            Assert.Equal(new byte[] { 3, 0, 0, 0 }, definition.EncodeValue(12u, null)[0].Data.ToArray());
            // The limit check works in parameter units, so 12 stays 12 even though the stored 3 is
            // below 8.
            Assert.Equal(12u, definition.QuantizeValue(12u, null));
        }
    }
}
