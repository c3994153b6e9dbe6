/*
 * Tests how a virtual hearing aid takes on features after it is built, what its creation data then
 * records, and how Meco-clone creation data is derived. Each test joins a FeatureWiring with
 * creation data from CreationData and an aid from CreateAid. Both share the same CROS-receiver
 * configuration, firmware version and presets. The CROS factory is found by reflection over that
 * creation data's feature context. The initial value provider decides the outcome:
 * CrosInitialValues lets the feature be added, while the empty provider makes the add fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Discovery;
using PRINOZO.VirtualFitting.Features.Framework.EventSuppression;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid.Factory;
using PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.Framework.Data;
using ProFit.Tests.Features;
using Xunit;

namespace ProFit.Tests.HearingAid
{
    /// <summary>
    /// The virtual hearing aid as its factory joins it (features over the serialization orchestrator of
    /// <see cref="FeatureWiring"/>, its creation data), and the creation data of its Meco clones.
    /// </summary>
    public class VirtualHearingAidTests
    {
        /// <summary>
        /// Firmware version given to both factory contexts, the aid and the kneepoint name
        /// provider, so all resolve names against one firmware.
        /// </summary>
        private static readonly FirmwareConfigurationVersion Firmware = new FirmwareConfigurationVersion(12, 1, 1, 1, 0);
        private static readonly HearingAidConfiguration CrosReceiver = new HearingAidConfiguration { CrosDeviceType = CrosDeviceType.Receiver };

        /// <summary>Digital initial values of the test: the CROS mode and balance the aid asks for, nothing else.</summary>
        private sealed class CrosInitialValues : IInitialParameterValueProvider
        {
            /// <summary>
            /// Answers only requested identifiers named CrosMode or CrosBalance, giving CrosMode 1
            /// and CrosBalance 0; any other requested identifier gets no entry.
            /// </summary>
            public DigitalInstrumentValues GetInitialDigitalInstrumentValues(IVirtualHearingAid virtualHearingAid,
                IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer)
            {
                var values = new DigitalInstrumentValues();
                foreach (var identifier in parameterIdentifiers.Where(p => p.Name == "CrosMode" || p.Name == "CrosBalance"))
                {
                    // CrosMode 1 is the CROS position in the map built by CrosFeatureData, which
                    // is why the first test expects CrosBiCrosMode.Cros; balance 0 maps to
                    // position 0.
                    values[identifier] = identifier.Name == "CrosMode" ? 1 : 0;
                }
                return values;
            }

            /// <summary>
            /// Throws, so any path asking this provider for modeled values fails the test.
            /// </summary>
            public ModeledInstrumentValues GetInitialModeledInstrumentValues(IVirtualHearingAid virtualHearingAid,
                IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer) =>
                throw new NotSupportedException();
        }

        /// <summary>Digital initial values of the test: its own value of each asked parameter it holds.</summary>
        private sealed class StoredInitialValues : IInitialParameterValueProvider
        {
            private readonly DigitalInstrumentValues _values;

            public StoredInitialValues(ParameterIdentifier identifier, double value) =>
                _values = new DigitalInstrumentValues { [identifier] = new[] { value } };

            /// <summary>
            /// Keeps only stored entries whose key was requested, so an identifier it does not hold
            /// gets no entry rather than a default.
            /// </summary>
            public DigitalInstrumentValues GetInitialDigitalInstrumentValues(IVirtualHearingAid virtualHearingAid,
                IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer) =>
                new DigitalInstrumentValues(_values.Where(value => parameterIdentifiers.Contains(value.Key)));

            public ModeledInstrumentValues GetInitialModeledInstrumentValues(IVirtualHearingAid virtualHearingAid,
                IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer) =>
                throw new NotSupportedException();
        }

        /// <summary>Parameter access of the test: values pass unquantized, no parameter has properties.</summary>
        internal sealed class NoParameterProperties : IParameterPropertyAndQuantizationAccess
        {
            /// <summary>
            /// Hands the same values back; with IsParameterQuantizable false, nothing is ever
            /// quantized.
            /// </summary>
            public DigitalInstrumentValues QuantizeValues(DigitalInstrumentValues parameterValues) => parameterValues;
            public DigitalInstrumentValues GetQuantumValues(IEnumerable<ParameterIdentifier> parameterIdentifiers) => new DigitalInstrumentValues();
            /// <summary>
            /// No parameter has a default, minimum or maximum: each TryGet returns false and leaves
            /// the out value at its type's default.
            /// </summary>
            public bool TryGetDefaultValue<T>(ParameterIdentifier parameterName, out T value) { value = default; return false; }
            public bool TryGetMinValue<T>(ParameterIdentifier parameterName, out T value) { value = default; return false; }
            public bool TryGetMaxValue<T>(ParameterIdentifier parameterName, out T value) { value = default; return false; }
            /// <summary>
            /// Every parameter counts as one element, and Contains accepts any identifier, so none
            /// is rejected as unknown.
            /// </summary>
            public int ElementCount(ParameterIdentifier parameterName) => 1;
            public bool IsParameterQuantizable(ParameterIdentifier parameterIdentifier) => false;
            public bool Contains(ParameterIdentifier parameterIdentifier) => true;
            public IEnumerable<ParameterIdentifier> AvailableSimpleParameterNames => new ParameterIdentifier[0];
        }

        /// <summary>A product with no channels: the features of these tests read none.</summary>
        internal sealed class NoChannels : IChannelConfiguration
        {
            public IReadOnlyList<IProductChannel> MecoProductChannels => new IProductChannel[0];
            public IReadOnlyList<IChannel> MecoFirmwareChannels => new IChannel[0];
            public IReadOnlyList<IProductChannel> TinnitusProductChannels => new IProductChannel[0];
            public IReadOnlyList<IProductChannel> VerifyComfortProductChannels => new IProductChannel[0];
            public IReadOnlyList<IFineTuningSubGroupChannel> FineTuningSubGroupChannels => new IFineTuningSubGroupChannel[0];
            public IReadOnlyList<IFineTuningGroupChannel> FineTuningChannels => new IFineTuningGroupChannel[0];
            public IReadOnlyList<IFineTuningSubGroupChannel> MusicFineTuningSubGroupChannels => new IFineTuningSubGroupChannel[0];
            public IReadOnlyList<IFineTuningGroupChannel> MusicFineTuningChannels => new IFineTuningGroupChannel[0];
            public IReadOnlyDictionary<QuickFitChannelType, IReadOnlyList<IProductChannel>> QuickFitChannels => null;
            public IReadOnlyDictionary<MusicQuickFitChannelType, IReadOnlyList<IProductChannel>> MusicQuickFitChannels => null;
            public int MecoFirmwareChannelCount => 0;
            public int TinnitusFirmwareChannelCount => 0;
            public IReadOnlyList<IRealTimeDataChannel> RealTimeDataChannels => new IRealTimeDataChannel[0];
            public IReadOnlyList<ITinnitusFineTuningGroupChannel> TinnitusFineTuningChannels => new ITinnitusFineTuningGroupChannel[0];
            public IReadOnlyList<ITinnitusFineTuningSubGroupChannel> TinnitusFineTuningSubGroupChannels => new ITinnitusFineTuningSubGroupChannel[0];
        }

        /// <summary>
        /// Passes the CROS/BiCROS feature data through FeatureWiring.RoundTrip and copies the
        /// result into a new Dictionary, so each call returns its own instance. CrosMode, one
        /// parameter per preset, puts HearingAidOnly, CROS and BiCROS at 0, 1 and 2; CrosBalance
        /// puts positions -1, 0 and 1 at -6, 0 and 6.
        /// </summary>
        private static Dictionary<string, FeatureData> CrosFeatureData() => new Dictionary<string, FeatureData>(
            FeatureWiring.RoundTrip<IDictionary<string, FeatureData>>(new Dictionary<string, FeatureData>
            {
                ["CROS/BiCROS"] = new FeatureData
                {
                    AdjustmentDataDictionary = new Dictionary<string, AdjustmentData>
                    {
                        ["CrosBiCrosMode"] = new AdjustmentData
                        {
                            Name = "CrosBiCrosMode",
                            PositionMapData = FeatureWiring.PositionMapDataFor("CrosMode", "int", ApplicablePreset.OneParameterPerPreset, null,
                                ("HearingAidOnly", "0"), ("CROS", "1"), ("BiCROS", "2")),
                        },
                        ["BiCrosBalance"] = new AdjustmentData
                        {
                            Name = "BiCrosBalance",
                            PositionMapData = FeatureWiring.PositionMapDataFor("CrosBalance", "int", ("-1", "-6"), ("0", "0"), ("1", "6")),
                        },
                    },
                    Capabilities = new Dictionary<string, string>(),
                },
            }));

        /// <summary>
        /// One wrapper over NoParameterProperties serves both the feature context and the creation
        /// data, so features and aid see the same parameter access. The creation data starts with
        /// no feature or service factories and a service context listing no features, so the tests
        /// see exactly what adding a feature records.
        /// </summary>
        internal static VirtualHearingAidCreationData CreationData(FeatureWiring wiring, IReadOnlyDictionary<string, FeatureData> featureData,
            IInitialParameterValueProvider initialValues)
        {
            var access = new ParameterPropertyAndQuantizationAccessWrapper(new NoParameterProperties());
            var featureContext = new FeatureFactoryContext(featureData, null, CrosReceiver, Firmware, null, wiring.Presets, new NoChannels(),
                wiring.ParameterValueProviderFactory, wiring.AdjustmentFactory, PositionMapFactory.Common, null, access, FactoryOptions.Fitting, Logger.Common());
            var serviceContext = new VirtualFittingServiceFactoryContext(CrosReceiver, Firmware, null, wiring.Presets, null, new IFeature[0],
                new Dictionary<string, ServiceData>(), null, null, Logger.Common(), null, ApplicationCache.Common, FactoryOptions.Fitting);
            return new VirtualHearingAidCreationData(new FeatureFactory[0], new VirtualFittingServiceFactory[0], featureContext, serviceContext,
                null, null, null, access, initialValues, ApplicationCache.Common, Logger.Common());
        }

        /// <summary>
        /// Builds an aid with no features or services yet, driven by the wiring's feature
        /// orchestrator and fresh event suppressors; it keeps the given creation data, whose
        /// initial value provider decides whether a later add succeeds.
        /// </summary>
        internal static VirtualHearingAid CreateAid(FeatureWiring wiring, VirtualHearingAidCreationData creationData) =>
            new VirtualHearingAid(new IFeature[0], new IStatelessVirtualFittingService[0], new IVirtualFittingService[0], null, null, new object[0],
                wiring.FeatureOrchestrator, new ModelChangedEventSuppressor(), new TargetChangedEventSuppressor(), CrosReceiver, Firmware, null, 0,
                wiring.Presets, new NoChannels(), null, null, creationData, ApplicationCache.Common, Logger.Common());

        /// <summary>
        /// Discovers the factories the feature context supports and picks the one building
        /// ICrosFeature; Single throws if there is none or more than one.
        /// </summary>
        private static FeatureFactory CrosFactory(VirtualHearingAidCreationData creationData) =>
            new ReflectionFeatureDiscoveryMechanism().SupportedComponentFactories(creationData.FeatureFactoryContext)
                .Single(f => f.ComponentType == typeof(ICrosFeature));

        [Fact]
        public void AddedFeatureTakesItsInitialValuesAndIsRecordedInTheCreationData()
        {
            var wiring = new FeatureWiring();
            var aid = CreateAid(wiring, CreationData(wiring, CrosFeatureData(), new CrosInitialValues()));
            var crosFactory = CrosFactory(aid.VirtualHearingAidCreationData);

            // The second call with the same factory must change nothing: the single-element
            // asserts below fail if the feature or its factory were recorded twice.
            aid.AddComponentsIfNotPresent(new[] { crosFactory }, null);
            aid.AddComponentsIfNotPresent(new[] { crosFactory }, null);

            var cros = aid.GetComponent<ICrosFeature>();
            Assert.Equal(CrosBiCrosMode.Cros, cros.FeaturePresets[0].CrosBiCrosMode.Position);
            // Adding updates the creation data in place: the factory joins FeatureFactories, and
            // the service factory context lists the feature and reports it supported.
            Assert.Same(crosFactory, Assert.Single(aid.VirtualHearingAidCreationData.FeatureFactories));
            Assert.Same(cros, Assert.Single(aid.VirtualHearingAidCreationData.ServiceFactoryContext.Features));
            Assert.True(aid.VirtualHearingAidCreationData.ServiceFactoryContext.IsFeatureSupported<ICrosFeature>());
        }

        [Fact]
        public void FeatureWhoseInitialValuesAreMissingIsRefusedWithoutChangingTheAid()
        {
            var wiring = new FeatureWiring();
            // The empty provider supplies no initial values, so the CROS feature gets no value for
            // CrosMode.
            var aid = CreateAid(wiring, CreationData(wiring, CrosFeatureData(), new EmptyInitialParameterValueProvider()));

            var error = Assert.Throws<InvalidOperationException>(() =>
                aid.AddComponents(new[] { CrosFactory(aid.VirtualHearingAidCreationData) }, null));

            Assert.Contains("CrosMode", error.Message);
            // A refused add leaves nothing behind: the aid does not support the feature, the
            // creation data records no factory, and the orchestrator holds no registered
            // parameters.
            Assert.False(aid.IsComponentSupported<ICrosFeature>());
            Assert.Empty(aid.VirtualHearingAidCreationData.FeatureFactories);
            Assert.Empty(wiring.Orchestrator.RegisteredParameters);
        }

        // The simulation's composite gives the kneepoints from the parameter set first; the music kneepoint is then
        // answered from the simulated kneepoint, and the parameter set's kneepoint stays.
        [Fact]
        public void MusicKneepointIsSimulatedWhereAnEarlierProviderGaveTheKneepoint()
        {
            var wiring = new FeatureWiring();
            var aid = CreateAid(wiring, CreationData(wiring, CrosFeatureData(), new EmptyInitialParameterValueProvider()));
            // The firmware's name for the first threshold kneepoint at index 0, the identifier
            // both stored providers hold.
            var kneepoint = ParameterIdentifier.Create(new ThresholdKneepointParameterNameProvider(Firmware).ThresholdKneepoint1ParameterName, 0);
            var music = ParameterIdentifier.Create("AECMusicTK1", 0);
            // Neither stored provider holds AECMusicTK1; the aid's own provider is empty, so that
            // value can only come from the simulation.
            var provider = new CompositeInitialParameterValueProvider(new StoredInitialValues(kneepoint, 40),
                new AdaptiveMusicTKSimulatingInitialParameterValueProvider(new StoredInitialValues(kneepoint, 50)));

            var values = provider.GetInitialDigitalInstrumentValues(aid, new[] { kneepoint, music }, null);

            // Worked through: the kneepoint stays at 40 from the first provider though the
            // simulated one saw 50, while the music kneepoint takes that 50, each as a one-element
            // double array.
            Assert.Equal(new[] { 40.0 }, (double[])values[kneepoint]);
            Assert.Equal(new[] { 50.0 }, (double[])values[music]);
        }

        [Fact]
        public void MecoCloneCreationDataMarksOnlyTheMecoFeatureAndStacksOnce()
        {
            var mecoData = new FeatureData { Capabilities = new Dictionary<string, string> { ["Bands"] = "16" } };
            var crosData = new FeatureData { Capabilities = new Dictionary<string, string>() };
            var original = CreationData(new FeatureWiring(), new Dictionary<string, FeatureData> { ["MECO"] = mecoData, ["CROS/BiCROS"] = crosData },
                new EmptyInitialParameterValueProvider());

            // The music clone change runs first and the Meco clone change runs on its result,
            // stacking both markers on the MECO feature data.
            var musicClone = new ModifyCreationDataForMusicMecoCloneHearingAid().GetModifiedCreationDataForMecoClonedHearingAid(original);
            var clone = new ModifyCreationDataForMecoClonedHearingAid().GetModifiedCreationDataForMecoClonedHearingAid(musicClone);

            // MECO capabilities keep Bands and gain the music marker, then the Meco marker, while
            // the original MECO data still has only Bands, so the clone works on its own copy.
            Assert.Equal(new[] { "Bands", "MusicMecoClone", "MecoClone" }, clone.FeatureDataDictionary["MECO"].Capabilities.Keys);
            Assert.Equal(new[] { "Bands" }, mecoData.Capabilities.Keys);
            // Feature data other than MECO and the service factory context carry over as the same
            // instances.
            Assert.Same(crosData, clone.FeatureDataDictionary["CROS/BiCROS"]);
            Assert.Same(original.ServiceFactoryContext, clone.ServiceFactoryContext);
            // Applying the Meco clone change to data already carrying its marker throws an
            // ArgumentException, so it stacks at most once.
            Assert.Throws<ArgumentException>(() =>
                new ModifyCreationDataForMecoClonedHearingAid().GetModifiedCreationDataForMecoClonedHearingAid(clone));
        }
    }
}
