using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation;
using Xunit;

namespace ProFit.Tests.AssetsHarvester
{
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

            Assert.Equal(new[] { "params.fwdef" }, Assert.Single(sources).SourcePaths.Select(Path.GetFileName));
        }
    }
}
