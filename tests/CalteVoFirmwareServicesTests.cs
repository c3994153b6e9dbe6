using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using PRINOZO.CalteVo.FirmwareServices.HearingAidConfiguration;
using PRINOZO.CalteVo.FirmwareServices.HearingAidConfiguration.Factory;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.FirmwareControl.SimCreation;
using PRINOZO.TeldeLia.DataAccess;
using Xunit;

namespace ProFit.Tests.CalteVoFirmwareServices
{
    /// <summary>
    /// The hearing-aid configuration access that the CalteVo firmware services offer, made by its
    /// factory through the discovery of a firmware control the program builds for a simulated device.
    /// </summary>
    public sealed class CalteVoFirmwareServicesTests : IDisposable
    {
        /// <summary>Platform 10 is Faraday, before the Piccolo generations: the V1 serialization applies.</summary>
        private static readonly FirmwareConfigurationVersion Configuration = new FirmwareConfigurationVersion(10, 3, 9, 2, 0);

        private readonly string _basePath = Path.Combine(Path.GetTempPath(), "ProFitCalteVoTests-" + Guid.NewGuid().ToString("N"));

        public void Dispose() => Directory.Delete(_basePath, true);

        /// <summary>The product database is not asked in this path; any call fails the test.</summary>
        public class UnusedConfigurationProvider : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args) => throw new NotSupportedException(targetMethod.Name);
        }

        [Fact]
        public async Task APrePiccoloAidWithoutTheProductFamilyParameterIsRefusedWhenItsConfigurationIsRead()
        {
            ProFit.Tests.FirmwareControl.FirmwareControlTests.WriteSimulatorMetadata(_basePath, Configuration, "10_3_9_2_0.md");
            var discovery = new ManualCommandDiscoveryMechanism(new DeviceComponentFactory[] { new HearingAidConfigurationAccessFactory() });
            var products = new RepositoryContainer(new object[] { DispatchProxy.Create<IInstrumentConfigurationProvider, UnusedConfigurationProvider>() }, DiscardCategorizedLogger.Common);

            using var control = SimulatorFirmwareControlCreationExtension.CreateFirmwareControlForSimulation(Configuration,
                new DefaultWritableDataPath(new CommonDataPath(_basePath)), _basePath, products, discovery);
            var access = control.GetComponent<IHearingAidConfigurationAccess>();

            var refusal = await Assert.ThrowsAsync<InvalidOperationException>(() => access.ReadHearingAidConfigurationKeyAsync());
            Assert.Contains("ProductFamilyID", refusal.Message);
        }
    }
}
