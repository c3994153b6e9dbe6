/*
 * Checks how logical parameter elements are decoded from a device answer and encoded into a
 * context buffer. Each test gets its own temporary data directory, created by the constructor and
 * deleted with its contents by Dispose. The read test first writes firmware metadata into that
 * directory through InstallMetadata. It then builds a metadata provider and element definitions
 * over the same path and reads through LogicalElementAccess against a fake Device that returns
 * canned bits. The write test needs no stored metadata: it builds a context in memory and checks
 * the raw bytes of a three-byte buffer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess.DataUnits;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.Parameters.LogicalAccess;
using Xunit;

namespace ProFit.Tests.LogicalElementAccessReading
{
    /// <summary>
    /// Reading logical parameter elements of a device through LogicalElementAccess: the
    /// device answers with the encoded values of the elements in an order of its own, and each
    /// value comes back under its element's key.
    /// </summary>
    public sealed class LogicalElementAccessTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID in the folder name gives each test instance its own directory under the
        /// temp path.
        /// </summary>
        private readonly string _dataPath = Path.Combine(Path.GetTempPath(), "ProFitLogicalElementAccessTests-" + Guid.NewGuid().ToString("N"));

        public LogicalElementAccessTests() => Directory.CreateDirectory(_dataPath);

        /// <summary>
        /// The recursive delete also removes the metadata file and folder that InstallMetadata
        /// creates here.
        /// </summary>
        public void Dispose() => Directory.Delete(_dataPath, true);

        /// <summary>A memory context with a gain and a switch, and the manufacturer context the access requires.</summary>
        private LogicalFirmwareMetadata InstallMetadata(LogicalParameterInterfaceVersion version)
        {
            // Every parameter holds one element; the properties set its range and how many bits
            // its encoded value takes.
            static LogicalParameter Parameter(ushort id, ushort index, string name, ParameterType type, ParameterProperties properties)
            {
                var parameter = new LogicalParameter { Id = id, Index = index, Name = name, DecodedType = type, ElementCount = 1 };
                parameter.SetParameterProperties(properties);
                return parameter;
            }

            var fitting = new LogicalParameterGroup { Id = 7, Index = 0, Name = "Fitting", Cacheable = true };
            fitting.SetGroupParametersAndDirection(new List<LogicalParameter>
            {
                Parameter(10, 0, "Gain", ParameterType.Integer, new ParameterProperties { Min = -20, Max = 40, SignBitCount = 1, IntegerBitCount = 7, SizeInBits = 8 }),
                Parameter(11, 1, "Enable", ParameterType.Bool, new ParameterProperties { Min = 0, Max = 1, IntegerBitCount = 1, SizeInBits = 1 }),
            }, LogicalParameterGroupDirection.Bidirectional);
            var memory = new LogicalParameterContext { Id = 1, Index = 1, Name = "Memory1", IsPersistent = true };
            memory.SetContextGroups(new List<LogicalParameterGroup> { fitting });

            var identity = new LogicalParameterGroup { Id = 8, Index = 0, Name = "Identity", Cacheable = true };
            identity.SetGroupParametersAndDirection(new List<LogicalParameter>
            {
                Parameter(20, 0, "Serial", ParameterType.Integer, new ParameterProperties { Min = 0, Max = 255, SignBitCount = 0, IntegerBitCount = 8, SizeInBits = 8 }),
            }, LogicalParameterGroupDirection.Bidirectional);
            var manufacturer = new LogicalParameterContext { Id = 2, Index = 2, Name = "Manufacturer", IsPersistent = true };
            manufacturer.SetContextGroups(new List<LogicalParameterGroup> { identity });

            // The interface version given here becomes the file name below, and the read test asks
            // for its definitions with the same version.
            var metadata = new LogicalFirmwareMetadata { MutableLogicalParameterInterfaceVersion = version, MutableContexts = new List<LogicalParameterContext> { memory, manufacturer } };
            // The file sits in a subfolder named after the metadata data unit, under the data path
            // that the read test later hands to its provider.
            var directory = Path.Combine(_dataPath, LogicalFirmwareMetadataDataUnitDefinition.Common.Name);
            Directory.CreateDirectory(directory);
            LogicalFirmwareMetadataSerializer.CreateForEncryptedGpbSerialization(DiscardCategorizedLogger.Common)
                .SerializeToFile(metadata, Path.Combine(directory, version + ".md"));
            return metadata;
        }

        /// <summary>The device: it answers every read with the elements and bytes it was given.</summary>
        private sealed class Device : ICanReadLogicalParameters, ICanWriteLogicalParameters
        {
            private readonly IReadOnlyCollection<ElementKey> _answeredElements;
            private readonly byte[] _answer;

            /// <summary>
            /// The answer is fixed when the device is built; every read returns it unchanged,
            /// whatever keys are asked for.
            /// </summary>
            public Device(IReadOnlyCollection<ElementKey> answeredElements, byte[] answer)
            {
                _answeredElements = answeredElements;
                _answer = answer;
            }

            public Task<Tuple<IReadOnlyCollection<ElementKey>, byte[]>> ReadElementValuesAsync(IReadOnlyCollection<ElementKey> elementKeys, IContextPropertyProvider propertyProvider) =>
                Task.FromResult(Tuple.Create(_answeredElements, _answer));

            /// <summary>
            /// Writing is not supported here, because LogicalElementAccess takes this same object
            /// as both its reader and its writer.
            /// </summary>
            public Task WriteParameterValuesAsync(IReadOnlyCollection<ElementKey> elementsToWrite, byte[] elementData, IDictionary<ElementKey, byte> elementBitCounts, IContextPropertyProvider contextPropertyProvider) =>
                throw new NotSupportedException();
        }

        [Fact]
        public async Task EachValueTheDeviceSendsIsReadUnderItsOwnElement()
        {
            // Masking the hash with 0xFFFF keeps the last version component in 0..65535 and varies
            // it from run to run.
            var version = new LogicalParameterInterfaceVersion(3, 1, 2, 2, Guid.NewGuid().GetHashCode() & 0xFFFF);
            var metadata = InstallMetadata(version);
            var provider = new LocalLogicalFirmwareMetadataProvider(new CommonDataPath(_dataPath), DiscardCategorizedLogger.Common);
            var definitions = new ElementDefinitionStorage(new FirmwareDefinitionStateFactory(provider, new ElementDefinitionFactory(), 1, 0), version);
            // The keys follow the metadata's indexes: memory context index 1, Fitting group index
            // 0, then Gain as parameter 0 and Enable as parameter 1.
            var gain = new ElementKey(1, 0, 0, 0);
            var enable = new ElementKey(1, 0, 1, 0);
            // The switch first, then the gain: 1, 11111101 (-3), padding.
            var device = new Device(new[] { enable, gain }, new byte[] { 0xFE, 0x80 });
            // The property provider is built from the metadata object in memory, and the codec is
            // the non-compressed one that reads values bit by bit.
            var access = new LogicalElementAccess(device, device, definitions, new ContextPropertyProvider(metadata), new NonCompressedLogicalParameterCodec(Logger.Common()));

            // The keys are requested gain-first, the reverse of the device's order, so a lookup by
            // position would swap the two values.
            var values = await access.ReadElementValuesAsync(new[] { gain, enable });

            // 11111101 is 0xFD, which reads as -3 in 8-bit two's complement and falls inside
            // Gain's -20..40 range.
            Assert.Equal(-3, values[gain]);
            Assert.Equal(true, values[enable]);
        }

        /// <summary>
        /// A context's buffer holds each parameter after the earlier parameters of its group and
        /// each group after the earlier groups, so elements written through it keep their own bits.
        /// </summary>
        [Fact]
        public async Task ElementsWrittenThroughAContextBufferLandInTheirOwnBits()
        {
            static LogicalParameter Parameter(ushort id, ushort index, byte bits)
            {
                // Every parameter here is an unsigned integer from 0 to 255 whose size is the
                // given bit count.
                var parameter = new LogicalParameter { Id = id, Index = index, Name = "P" + id, DecodedType = ParameterType.Integer, ElementCount = 1 };
                parameter.SetParameterProperties(new ParameterProperties { Min = 0, Max = 255, IntegerBitCount = bits, SizeInBits = bits });
                return parameter;
            }

            var fitting = new LogicalParameterGroup { Id = 7, Index = 0, Name = "Fitting" };
            fitting.SetGroupParametersAndDirection(new List<LogicalParameter> { Parameter(10, 0, 8), Parameter(11, 1, 1) }, LogicalParameterGroupDirection.Bidirectional);
            var identity = new LogicalParameterGroup { Id = 8, Index = 1, Name = "Identity" };
            identity.SetGroupParametersAndDirection(new List<LogicalParameter> { Parameter(20, 0, 8) }, LogicalParameterGroupDirection.Bidirectional);
            var memory = new LogicalParameterContext { Id = 1, Index = 1, Name = "Memory1" };
            memory.SetContextGroups(new List<LogicalParameterGroup> { fitting, identity });
            // The metadata carries no version or file, so this test needs neither the data path
            // nor a provider.
            var properties = new ContextPropertyProvider(new LogicalFirmwareMetadata { MutableContexts = new List<LogicalParameterContext> { memory } });
            // The buffer is exactly three bytes: the Fitting group's 9 bits round up to two bytes,
            // and Identity takes the third.
            var context = new LogicalContextBufferBackedReaderWriter(memory, properties.GetProperties(1), DiscardCategorizedLogger.Common, new byte[3], true);

            // 0x2B, 1 and 0x5A one after another: 00101011 1 01011010.
            await context.WriteParameterValuesAsync(new[] { new ElementKey(1, 0, 0, 0), new ElementKey(1, 0, 1, 0), new ElementKey(1, 1, 0, 0) },
                new byte[] { 0x2B, 0xAD, 0x00 }, new Dictionary<ElementKey, byte>(), properties);

            // In the buffer, the switch bit lands at the top of byte 1 (0x80), its other 7 bits
            // stay zero, and Identity starts on byte 2.
            Assert.Equal(new byte[] { 0x2B, 0x80, 0x5A }, context.ReadBytesFromBuffer(0, 3));
        }
    }
}
