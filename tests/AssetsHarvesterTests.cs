/*
 * Covers three parts of the assets harvester. The first group writes an EMM release file into a
 * fresh temporary folder and lists the definition files that discovery finds for each firmware
 * configuration. The second group runs a metadata alteration rule and two legacy conversion
 * helpers on small in-memory models. The last group drives differential DFU argument handling
 * against a proxy generator that records the build type of each diff it is asked for.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities.DifferentialDfu;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.FileConverters;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Transformations;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Differential;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile;
using Xunit;

namespace ProFit.Tests.AssetsHarvester
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own release folder, created
    /// in the constructor and deleted with all its contents in Dispose.
    /// </summary>
    public sealed class FirmwareDefinitionPathDiscoveryTests : IDisposable
    {
        private readonly string _release = Path.Combine(Path.GetTempPath(), "c9-release-" + Guid.NewGuid().ToString("N"));

        public FirmwareDefinitionPathDiscoveryTests()
        {
            Directory.CreateDirectory(_release);
        }

        public void Dispose()
        {
            Directory.Delete(_release, true);
        }

        /// <summary>
        /// Writes the release file, then runs discovery over the release folder; ToList makes the
        /// discovery run now, while the files are still there.
        /// </summary>
        private List<IFirmwareConversionSource> Discover(string emm)
        {
            File.WriteAllText(Path.Combine(_release, "release.emm"), emm);
            var context = new FirmwareDefinitionPathDiscoveryContext(SupportedSourceFormat.Emm, new[] { _release });
            return ((IEnumerable<IFirmwareConversionSource>)new FirmwareDefinitionPathDiscoveryFactory().CreateComponent(context)).ToList();
        }

        [Fact]
        public void AnEmmReleaseGivesEachConfigurationItsDefinitionFilesAndTheInferredSoundSpace()
        {
            // Only the encrypted copy of the parameter definitions ships; the wireless entry is no
            // definition file.
            File.WriteAllText(Path.Combine(_release, "params.fwdef.enc"), "x");
            // Only the encrypted parameter definitions exist, so discovery lists that copy, leaves
            // out the wireless entry, and appends the two inferred sound space files.
            var sources = Discover(
                "<FirmwareConfigurations>" +
                "<FirmwareConfiguration PlatformId=\"6\" PlatformVersion=\"2\" FirmwareId=\"21\" FittingBreakingVersion=\"1\" FittingCompatibleVersion=\"0\">" +
                "<ParameterDefinitions File=\"params.fwdef\"/><WirelessParameterDefinitions File=\"wireless.bin\"/>" +
                "</FirmwareConfiguration></FirmwareConfigurations>");

            var source = Assert.Single(sources);
            Assert.Equal(6, source.Version.PlatformID);
            Assert.Equal(new[] { "params.fwdef.enc", "Galteto1_Etna1_0_0_SubjectiveSpace.fwdef", "Galteto1_Etna11_0_0_SPTT.fwdef" },
                source.SourcePaths.Select(Path.GetFileName));
        }

        [Fact]
        public void AnEarlyEtnaConfigurationGetsNoInferredSoundSpace()
        {
            var sources = Discover(
                "<FirmwareConfigurations>" +
                "<FirmwareConfiguration PlatformId=\"5\" PlatformVersion=\"1\" FirmwareId=\"2\" FittingBreakingVersion=\"1\" FittingCompatibleVersion=\"0\">" +
                "<ParameterDefinitions File=\"params.fwdef\"/></FirmwareConfiguration></FirmwareConfigurations>");

            // No file is written here, so the plain definition name is kept, and no sound space
            // file is added.
            Assert.Equal(new[] { "params.fwdef" }, Assert.Single(sources).SourcePaths.Select(Path.GetFileName));
        }
    }

    public class HarvestedMetadataTests
    {
        [Fact]
        public void AMaskAlterationOfASpacedNameChangesTheSingleElementOfItsSlotCopy()
        {
            var alteration = new PhysicalDefinitionParameterAlterationEntity { WhenValue = "Gain Max", ElementCount = "1", InputMaskValue = "255", ResultMaskValue = "15" };
            var rule = new ParameterPropertyAlterationRule();
            // The rule gets its transformation entity, which holds the single alteration, through
            // DependencyResolver.
            DependencyResolver.Resolve(new object[] { rule, new PhysicalDefinitionTransformationEntity { ParameterAlterations = new() { alteration } } });
            // The parameter's name puts a "~0 " prefix in front of the spaced name that the
            // alteration matches on.
            var parameter = new FirmwareParameter { Name = "~0 Gain Max", Elements = { new ParameterElement { Mask = 255 } } };
            var metadata = new FirmwareMetadata { MemoryBanks = { new MemoryBank { Name = "E2", MemoryBlocks = { new MemoryBlock { Name = "Gains", Parameters = { parameter } } } } } };
            var context = new MetadataTransformationContext(metadata, new FirmwareConfigurationVersion(10, 3, 9, 2, 0));

            Assert.True(rule.IsApplicableTo(context));
            rule.Transform(context);
            // The one element's mask goes from the input mask 255 to the result mask 15.
            Assert.Equal(15u, parameter.Elements.Single().Mask);
        }

        [Fact]
        public void LegacyDefinitionsReadHexadecimalLimitsAndGrowABankWithAnAddressToItsLastBlockEnd()
        {
            // Hexadecimal "1F" reads as 31.
            Assert.Equal(31.0, LegacyFirmwareDefinitionEntityWrapper.ToDoubleFromFormat("hexadecimal", "1F"));

            var bank = new MemoryBank { Address = 0x100, WordSize = 2, SizeInBytes = 4 };
            // The block offset counts in words of the bank's word size: 10 words × 2 bytes = 20
            // bytes, plus 4 words × 16 bits = 8 bytes, gives 28, so the bank grows from 4 to 28
            // bytes.
            Assert.Equal(28u, EmmFirmwareDefinitionConverter.GetUpdatedSizeInBytes(bank, new MemoryBlock { Offset = 10, SizeInWords = 4, BitsPerWord = 16 }));
        }

        /// <summary>Records the build type each diff is restricted to.</summary>
        public class DiffGenerator : DispatchProxy
        {
            /// <summary>
            /// The third argument of every call to the proxy is recorded as that call's build type.
            /// </summary>
            public List<object> BuildTypes { get; } = new();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                BuildTypes.Add(args[2]);
                // Each call reports no diff results.
                return Array.Empty<DiffResultData>();
            }
        }

        [Fact]
        public void TheBuildTypeOfPromptedArgumentsReplacesThatOfRejectedOnes()
        {
            // The output folder has a unique name and is deleted in finally, even when processing
            // throws.
            var output = Path.Combine(Path.GetTempPath(), "ProFitDiffTests-" + Guid.NewGuid().ToString("N"));
            var generator = DispatchProxy.Create<IFirmwareUpdatePackageFilesDiffGenerator, DiffGenerator>();
            try
            {
                // S mode needs five arguments, so these four are rejected and the prompt is asked.
                new GenerateDifferentialDfuDifferenceFiles(generator, () => new[] { output, "S", "D", "source", "target" }, null, null)
                    .ProcessArgumentsAndGenerateFirmwareDifferenceFiles(new[] { output, "S", "P", "source" });
            }
            finally
            {
                Directory.Delete(output, true);
            }

            // Exactly one diff is asked for, and it carries the build type of the prompted "D"
            // arguments, not that of the rejected "P" ones.
            Assert.Equal(new object[] { FirmwareEncryptionType.Unencrypted }, ((DiffGenerator)(object)generator).BuildTypes);
        }
    }
}
