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
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.Common.Parameters.Translators;
using PRINOZO.Common.Parameters.Translators.ToneStructure;
using PRINOZO.Common.Serialization;
using Xunit;

namespace ProFit.Tests.Parameters
{
    /// <summary>
    /// Reading and writing hearing-aid parameters (job 9): a device's parameters are described by
    /// its firmware metadata (memory banks, blocks, parameters) or by its logical parameter
    /// interface (contexts, groups, parameters); values go to the bytes the device holds and come
    /// back through the program's definitions, translators and maps.
    /// </summary>
    public sealed class ParametersTests : IDisposable
    {
        private static readonly FirmwareConfigurationVersion Configuration = new FirmwareConfigurationVersion(10, 3, 7, 1, 0);

        private readonly string _dataPath = Path.Combine(Path.GetTempPath(), "ProFitParametersTests-" + Guid.NewGuid().ToString("N"));

        public ParametersTests() => Directory.CreateDirectory(_dataPath);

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
                    Name = MemoryIdentifier.Eeprom.Name,
                    SizeInBytes = 64,
                    WordSize = 2,
                    MemoryBlocks = new List<MemoryBlock>
                    {
                        new MemoryBlock
                        {
                            Name = "EEPROM_Memory1",
                            Offset = 4,
                            SizeInWords = 8,
                            BitsPerWord = 16,
                            Parameters = new List<FirmwareParameter>
                            {
                                new FirmwareParameter
                                {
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
        private ICommonDataPath InstallSsiMetadata(FirmwareMetadata metadata)
        {
            var directory = Path.Combine(_dataPath, FirmwareMetadataDataUnitDefinition.Common.Name);
            Directory.CreateDirectory(directory);
            FirmwareMetadataSerializer.CreateForEncryptedGpbSerialization(DiscardCategorizedLogger.Common)
                .SerializeToFile(metadata, Path.Combine(directory, "10_3_7_1_0.md"));
            return new CommonDataPath(_dataPath);
        }

        [Fact]
        public void ValuesWrittenIntoTheDeviceImageReadBackThroughTheMemoryMap()
        {
            var metadataProvider = new DefaultFirmwareMetadataProvider(InstallSsiMetadata(SsiMetadata()));
            var stateFactory = new ParameterStateFactory(metadataProvider, Logger.Common());
            var banks = new Dictionary<MemoryIdentifier, MemoryProperties> { [MemoryIdentifier.Eeprom] = new MemoryProperties(3, 2) };
            var translatorFactory = new InstrumentValueTranslatorFactory(
                new ManualComponentDiscoveryMechanism<CustomTranslatorFactory, ICustomTranslatorDiscoveryContext>(Enumerable.Empty<CustomTranslatorFactory>()),
                new ManualComponentDiscoveryMechanism<ParameterRenamingTranslatorFactory, IParameterRenamingTranslatorDiscoveryContext>(Enumerable.Empty<ParameterRenamingTranslatorFactory>()));
            var converterFactory = new DeviceImageConverterFactory(DefaultParameterNameResolver.Common, new CompositeComponentContainer(new[] { new DependencyResolvingContainer(Enumerable.Empty<object>()) }), stateFactory,
                FullyQualifiedParameterNameConflictResolver.Common, new ParameterMapFactory(), banks, translatorFactory, ids => new Dictionary<ParameterIdentifier, object>());

            var image = converterFactory.Create(Configuration).ConvertToDeviceImage(new DigitalInstrumentValues
            {
                [new ParameterIdentifier("Gain", 0)] = -3.5,
                [new ParameterIdentifier("Enable", 0)] = true,
                [new ParameterIdentifier("BandLevels", 0)] = new List<int> { 10, 20, 30 },
            });

            // The block starts at word 4 of a two-byte-word bank: byte 8. -3.5 dB is -7 half-decibel
            // steps, -14 with the fractional bit, 0xFFF2 in the little-endian host order.
            var memory = new ArrayBackedRandomAccessBuffer(image.BufferSegmentsFor(MemoryIdentifier.Eeprom));
            Assert.Equal(new byte[] { 0xF2, 0xFF, 0x01, 0x00, 0x00, 10, 0x00, 20, 0x00, 30 }, memory.Read(new AddressRange(8, 10)));

            var definitions = new ParameterDefinitionStorage(stateFactory, Configuration);
            var values = definitions.DecodeParameters(memory, definitions.AvailableParameters().Where(key => !key.IsMemoryBlock));
            Assert.Equal(-3.5, values[new ParameterKey("EEPROM", "EEPROM_Memory1", "Gain")]);
            Assert.Equal(true, values[new ParameterKey("EEPROM", "EEPROM_Memory1", "Enable")]);
            Assert.Equal(new List<int> { 10, 20, 30 }, values[new ParameterKey("EEPROM", "EEPROM_Memory1", "BandLevels")]);
        }
    }
}
