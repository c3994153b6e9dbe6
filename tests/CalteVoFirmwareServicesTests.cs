/*
 * Two test classes. The first builds a firmware control for a simulated device from simulator
 * metadata written to a per-test temporary folder. Discovery offers only the hearing-aid
 * configuration access factory, and the product repository's every call throws. It then checks
 * that reading the configuration key is refused and that the backup service compares a stored code
 * version with the running assembly's. The second test class wires a receiver-info feature to
 * proxies answering as a digital-receiver aid and checks the status it reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using PRINOZO.CalteVo.FirmwareServices.FirmwareUpdate.Implementation.DeviceBackup;
using PRINOZO.CalteVo.FirmwareServices.HearingAidConfiguration;
using PRINOZO.CalteVo.FirmwareServices.HearingAidConfiguration.Factory;
using PRINOZO.CalteVo.FirmwareServices.ReceiverID;
using PRINOZO.CalteVo.FirmwareServices.ReceiverID.Factory;
using PRINOZO.Common.ComponentFramework;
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
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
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

        /// <summary>
        /// A new GUID in the name gives each test its own folder under the system temp path.
        /// </summary>
        private readonly string _basePath = Path.Combine(Path.GetTempPath(), "ProFitCalteVoTests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards, so each test's
        /// folder is deleted recursively when the test ends.
        /// </summary>
        public void Dispose() => Directory.Delete(_basePath, true);

        /// <summary>The product database is not asked in this path; any call fails the test.</summary>
        public class UnusedConfigurationProvider : DispatchProxy
        {
            /// <summary>
            /// Any call throws NotSupportedException carrying the method's name, so a test that
            /// reaches the product database fails and the name shows which member was asked for.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) => throw new NotSupportedException(targetMethod.Name);
        }

        [Fact]
        public async Task APrePiccoloAidWithoutTheProductFamilyParameterIsRefusedWhenItsConfigurationIsRead()
        {
            ProFit.Tests.FirmwareControl.FirmwareControlTests.WriteSimulatorMetadata(_basePath, Configuration, "10_3_9_2_0.md");
            // Only the configuration access factory is offered to discovery.
            var discovery = new ManualCommandDiscoveryMechanism(new DeviceComponentFactory[] { new HearingAidConfigurationAccessFactory() });
            // The repository holds nothing but the throwing provider proxy.
            var products = new RepositoryContainer(new object[] { DispatchProxy.Create<IInstrumentConfigurationProvider, UnusedConfigurationProvider>() }, DiscardCategorizedLogger.Common);

            using var control = SimulatorFirmwareControlCreationExtension.CreateFirmwareControlForSimulation(Configuration,
                new DefaultWritableDataPath(new CommonDataPath(_basePath)), _basePath, products, discovery);
            var access = control.GetComponent<IHearingAidConfigurationAccess>();

            // The refusal must come from the read itself, not from building the control or getting
            // the component.
            var refusal = await Assert.ThrowsAsync<InvalidOperationException>(() => access.ReadHearingAidConfigurationKeyAsync());
            // The message names the missing parameter.
            Assert.Contains("ProductFamilyID", refusal.Message);
        }

        [Fact]
        public void ABackupReportsTheCodeVersionChangedOnlyWhenAnotherVersionWroteIt()
        {
            Directory.CreateDirectory(_basePath);
            var file = Path.Combine(_basePath, "DeviceBackup-1.json");
            var serializer = new JsonSerializer<DeviceBackupEntity>(true);
            // Each call overwrites the same backup file with the given code version, then asks a
            // newly made service whether the version changed.
            bool ChangedSince(Version written)
            {
                serializer.SerializeToFile(new DeviceBackupEntity { CodeVersion = written, DigitalInstrumentValues = new DigitalInstrumentValues() }, file);
                return new DefaultBackupService(file, serializer, DirectoryService.Common, DiscardCategorizedLogger.Common).HasAssemblyVersionChanged();
            }

            // A version other than the running assembly's counts as changed.
            Assert.True(ChangedSince(new Version(0, 0, 1, 0)));
            // Writing the assembly's own version reports no change.
            Assert.False(ChangedSince(typeof(DefaultBackupService).Assembly.GetName().Version));
        }
    }

    public class ReceiverInfoFeatureTests
    {
        /// <summary>An aid that reports a digital receiver and has no new resistive id.</summary>
        public class DigitalReceiverAid : DispatchProxy
        {
            /// <summary>
            /// Only these four members are answered: GetReceiverType gives DigitalID, the
            /// IsNewReceiverIdAvailable getter gives false, and the two commands return null. Any
            /// other call throws with the member's name.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) => targetMethod.Name switch
            {
                "GetReceiverType" => ReceiverIDType.DigitalID,
                "get_IsNewReceiverIdAvailable" => false,
                "RefreshStatus" or "StartReceiverIdDetection" => null,
                _ => throw new NotSupportedException(targetMethod.Name)
            };
        }

        [Fact]
        public void ADigitalReceiverOnAnAidWithoutTheDigitalDataCommandIsReportedUndetermined()
        {
            var feature = new ReceiverInfoFeature();
            // The same proxy class serves all six interfaces the feature depends on.
            DependencyResolver.Resolve(new object[] { feature }, new object[]
            {
                DispatchProxy.Create<IRefreshStatusCommand, DigitalReceiverAid>(),
                DispatchProxy.Create<INewReceiverIdAvailableStatus, DigitalReceiverAid>(),
                DispatchProxy.Create<IGetReceiverIdCommand, DigitalReceiverAid>(),
                DispatchProxy.Create<IGetReceiverTypeCommand, DigitalReceiverAid>(),
                DispatchProxy.Create<IReceiverInfoProvider, DigitalReceiverAid>(),
                DispatchProxy.Create<IStartReceiverIdDetectionCommand, DigitalReceiverAid>()
            });

            feature.DetectReceiverId();
            // GetReceiverInfo is called with the default argument.
            Assert.Equal(ResistiveIDStatus.UnableToDetermineReceiver, feature.GetReceiverInfo(default).Status);
        }
    }
}
