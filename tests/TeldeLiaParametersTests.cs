using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.TeldeLia.Parameters.FirmwareStructures;
using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;
using PRINOZO.TeldeLia.Parameters.Transformations;
using PRINOZO.TeldeLia.Parameters.Transformations.Implementation;
using ProFit.Tests.OfficeSystem;
using Xunit;

namespace ProFit.Tests.TeldeLiaParameters
{
    /// <summary>
    /// Part 135: the firmware version constraints of stored alterations, the logical parameter
    /// transformations and the manufacturer data area placed in a firmware's memory block.
    /// </summary>
    public class TeldeLiaParametersTests
    {
        /// <summary>
        /// One firmware version shared by the transformation context and the metadata calls, so the
        /// tests vary only the data under test.
        /// </summary>
        private static readonly FirmwareConfigurationVersion Firmware = new FirmwareConfigurationVersion(20, 3, 4, 5, 6);

        [Fact]
        public void AVersionConstraintMatchesWholeVersionsOnly()
        {
            // Two alternatives: one exact version and one whose last part is a wildcard.
            var constraint = new VersionConstraint("20.3.4.5.6,20.3.4.9.*");

            // Matches the second alternative through its wildcard.
            Assert.True(constraint.IsWithinConstraint("20.3.4.9.1"));
            // Must not match the exact alternative 20.3.4.5.6 just because it is a text prefix of
            // 20.3.4.5.60.
            Assert.False(constraint.IsWithinConstraint("20.3.4.5.60"));
            // Must not match merely because it ends with text that fits an alternative; the first
            // part 120 differs from 20.
            Assert.False(constraint.IsWithinConstraint("120.3.4.9.1"));
        }

        [Fact]
        public void CombinedParametersOfDifferentSizesKeepTheirOwnBits()
        {
            // Mode replaces High (index 0, 4 bits) and Low (index 1, 8 bits), so each component
            // keeps its own width inside the combined value.
            var rules = new ManualLogicalTransformationRuleCollection(new ILogicalParameterTransformRule[] { new CombineParametersRule() },
                new ParameterTransformationEntity { CombineParameters = new() { new ParameterTransformationCombineParametersEntity { ReplacementParameter = "Mode", ParameterComponents = new[]
                {
                    new ParameterTransformationParameterComponentsEntity { Index = 0, Name = "High", SizeInBits = 4 },
                    new ParameterTransformationParameterComponentsEntity { Index = 1, Name = "Low", SizeInBits = 8 },
                } } } });
            // One memory holding the two component values; the final null is a further context
            // argument this test does not use.
            var context = new ParameterTransformationContext(Firmware, new Dictionary<string, IEnumerable<KeyValuePair<string, object>>>
            {
                ["Memory1"] = new List<KeyValuePair<string, object>> { new("High", 1), new("Low", 2) },
            }, null);

            rules.ApplyTo(context);

            // High sits above Low's 8 bits: 1 × 256 + 2 = 258 = 0x102. The two components are
            // removed and only Mode remains.
            Assert.Equal(new KeyValuePair<string, object>("Mode", 0x102), Assert.Single(context.Memories["Memory1"]));
        }

        [Fact]
        public void AManufacturerDataAreaFillingItsBlockKeepsTheBlockSize()
        {
            // Four 16-bit words, named like the data area block so the definition can find it in
            // the metadata.
            var firmwareBlock = new MemoryBlock { Name = "MDA", BitsPerWord = 16, SizeInWords = 4 };
            var metadata = new FirmwareMetadata { MemoryBanks = new List<MemoryBank> { new MemoryBank { MemoryBlocks = new List<MemoryBlock> { firmwareBlock } } } };
            // Serial starts at word 3 and spans 16 bits, exactly the last of the block's four
            // words.
            var mdaBlock = new MemoryBlock { Name = "MDA", Parameters = { new FirmwareParameter { Name = "Serial", WordOffset = 3, IntegerBits = 16 } } };
            var definition = new ManufacturerDataAreaDefinition(MdaIdentity.Fitting,
                OfficeSystemTests.Answering<IMdaBlockProvider>.With((name, args) => mdaBlock),
                OfficeSystemTests.Answering<ICompatibleMdaVersionProvider>.With((name, args) => new Version(1, 0)),
                OfficeSystemTests.Answering<IFirmwareMetadataProvider>.With((name, args) => metadata));

            definition.GetFirmwareMetadata(Firmware, DiscardCategorizedLogger.Common);

            Assert.Equal(4u, firmwareBlock.SizeInWords);
        }

        [Fact]
        public void AManufacturerDataAreaEndingOnAWholeByteTakesTheWordsUpToThatByte()
        {
            // Eight bits from the top bit of byte 5: the last of them is in byte 5, word 2.
            var firmwareBlock = new MemoryBlock { Name = "MDA", BitsPerWord = 16, SizeInWords = 8 };
            var metadata = new FirmwareMetadata { MemoryBanks = new List<MemoryBank> { new MemoryBank { MemoryBlocks = new List<MemoryBlock> { firmwareBlock } } } };
            // Byte 5 with 16-bit words: bytes 0–1 are word 0, 2–3 word 1 and 4–5 word 2.
            var mdaBlock = new MemoryBlock { Name = "MDA", BitIndexedParameters = { new BitIndexedParameter("Level", 5, 7, 8) } };
            var definition = new ManufacturerDataAreaDefinition(MdaIdentity.Fitting,
                OfficeSystemTests.Answering<IMdaBlockProvider>.With((name, args) => mdaBlock),
                OfficeSystemTests.Answering<ICompatibleMdaVersionProvider>.With((name, args) => new Version(1, 0)),
                OfficeSystemTests.Answering<IFirmwareMetadataProvider>.With((name, args) => metadata));

            definition.GetFirmwareMetadata(Firmware, DiscardCategorizedLogger.Common);

            // Words 0 through 2 are three words, so the eight-word firmware block is cut down to
            // 3.
            Assert.Equal(3u, firmwareBlock.SizeInWords);
        }
    }
}
