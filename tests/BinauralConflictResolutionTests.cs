using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.Framework.EventSuppression;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.Framework.Data;
using PRINOZO.Fitting.Binaural.HearingAid;
using PRINOZO.Fitting.Binaural.HearingAid.BinauralConflictResolution;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Environments.Factory;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.FittingConfiguration.Factory;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders;
using ProFit.Tests.Features;
using ProFit.Tests.HearingAid;
using Xunit;

namespace ProFit.Tests.BinauralConflictResolution
{
    /// <summary>
    /// Two virtual hearing aids with the features their factories make from their feature data, joined by
    /// <see cref="BinauralHearingAidConnector"/>, and their conflicts listed and resolved by the manager the start of a
    /// binaural fitting makes.
    /// </summary>
    public class BinauralConflictResolutionTests
    {
        /// <summary>Initial digital values of the test aid: the side, the environment of each preset, the fitting configuration's records.</summary>
        private sealed class InitialValues : IInitialParameterValueProvider
        {
            private readonly int _side;
            private readonly int[] _environmentPerPreset;

            public InitialValues(int side, params int[] environmentPerPreset)
            {
                _side = side;
                _environmentPerPreset = environmentPerPreset;
            }

            public DigitalInstrumentValues GetInitialDigitalInstrumentValues(IVirtualHearingAid virtualHearingAid,
                IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer)
            {
                var values = new DigitalInstrumentValues();
                foreach (var identifier in parameterIdentifiers)
                {
                    values[identifier] = identifier.Name switch
                    {
                        "Side" => _side,
                        "MemoryEnvironment" => _environmentPerPreset[identifier.Preset ?? 0],
                        "MDA_HearingAidLockCode" or "MDA_FirmwareUpdateStatus" => 0u,
                        "MDA_FittingTime" => DateTimeOffset.MinValue,
                        _ => false,
                    };
                }
                return values;
            }

            public ModeledInstrumentValues GetInitialModeledInstrumentValues(IVirtualHearingAid virtualHearingAid,
                IEnumerable<ParameterIdentifier> parameterIdentifiers, IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer) =>
                throw new NotSupportedException();
        }

        private static Dictionary<string, FeatureData> FeatureData(params (string Environment, string Value)[] environments) =>
            new Dictionary<string, FeatureData>
            {
                [EnvironmentsFeatureFactory.EnvironmentsFeatureKey] = new FeatureData
                {
                    AdjustmentDataDictionary = new Dictionary<string, AdjustmentData>
                    {
                        [EnvironmentsFeatureFactory.EnvironmentAdjustmentKey] = new AdjustmentData
                        {
                            Name = EnvironmentsFeatureFactory.EnvironmentAdjustmentKey,
                            PositionMapData = FeatureWiring.PositionMapDataFor("MemoryEnvironment", "int", ApplicablePreset.OneParameterPerPreset, null, environments),
                        },
                    },
                    Capabilities = new Dictionary<string, string>(),
                },
                ["Fitting Configuration"] = new FeatureData
                {
                    AdjustmentDataDictionary = new Dictionary<string, AdjustmentData>
                    {
                        ["Side"] = new AdjustmentData { PositionMapData = FeatureWiring.PositionMapDataFor("Side", "int", ("Left", "0"), ("Right", "1")) },
                    },
                    Capabilities = new Dictionary<string, string>(),
                },
            };

        /// <summary>
        /// An aid made as the virtual hearing aid tests make it (a plain configuration, the patient options), with
        /// the fitting configuration and environments features their factories make from the feature data, added as the
        /// aid factory adds them.
        /// </summary>
        private static VirtualHearingAid CreateAid(IReadOnlyDictionary<string, FeatureData> featureData, IInitialParameterValueProvider initialValues)
        {
            var wiring = new FeatureWiring();
            wiring.Presets[1] = new PresetInfo { IsFitting = true };
            var configuration = new HearingAidConfiguration();
            var firmware = new FirmwareConfigurationVersion(12, 1, 1, 1, 0);
            var access = new ParameterPropertyAndQuantizationAccessWrapper(new VirtualHearingAidTests.NoParameterProperties());
            var featureContext = new FeatureFactoryContext(featureData, null, configuration, firmware, null, wiring.Presets, null,
                wiring.ParameterValueProviderFactory, wiring.AdjustmentFactory, PositionMapFactory.Common, null, access, FactoryOptions.Patient, Logger.Common());
            var serviceContext = new VirtualFittingServiceFactoryContext(configuration, firmware, null, wiring.Presets, null, new IFeature[0],
                new Dictionary<string, ServiceData>(), null, null, Logger.Common(), null, ApplicationCache.Common, FactoryOptions.Patient);
            var creationData = new VirtualHearingAidCreationData(new FeatureFactory[0], new VirtualFittingServiceFactory[0], featureContext, serviceContext,
                null, null, null, access, initialValues, ApplicationCache.Common, Logger.Common());
            var aid = new VirtualHearingAid(new IFeature[0], new IStatelessVirtualFittingService[0], new IVirtualFittingService[0], null, null, new object[0],
                wiring.FeatureOrchestrator, new ModelChangedEventSuppressor(), new TargetChangedEventSuppressor(), configuration, firmware, null, 0,
                wiring.Presets, new VirtualHearingAidTests.NoChannels(), null, null, creationData, ApplicationCache.Common, Logger.Common());
            aid.AddComponentsIfNotPresent(new FeatureFactory[] { new FittingConfigurationFeatureFactory(), new EnvironmentsFeatureFactory() }, null);
            return aid;
        }

        private static EnvironmentName EnvironmentOf(IVirtualHearingAid aid, int presetIndex) =>
            aid.GetComponent<IEnvironmentsFeature>().FeaturePresets[presetIndex].Environment.Position;

        private static BinauralConflictManager ConnectedPair(VirtualHearingAid left, VirtualHearingAid right)
        {
            BinauralHearingAidConnector.ConnectAllBinauralReferences(left, right);
            return new BinauralConflictManager(left, right);
        }

        [Fact]
        public void DifferingPresetEnvironmentIsListedAsAMemoryConflictAndResolvedFromTheChosenSide()
        {
            var environments = new[] { ("Normal", "0"), ("Music", "1"), ("Telephone", "2") };
            var left = CreateAid(FeatureData(environments), new InitialValues(0, 0, 1));
            var right = CreateAid(FeatureData(environments), new InitialValues(1, 0, 0));
            var manager = ConnectedPair(left, right);

            var conflict = Assert.Single(manager.GetConflicts());
            Assert.Equal(AdjustmentName.EnvironmentName, conflict.AdjustmentName);
            Assert.Equal(PairingConflictCategory.Memories, conflict.PairingConflictCategory);
            Assert.Equal(1, conflict.PresetIndex);
            Assert.Equal("Music", conflict.GetValueBySide(Side.Left));

            manager.ResolveConflicts(Side.Left);

            Assert.Equal(EnvironmentName.Music, EnvironmentOf(right, 1));
            Assert.Equal(EnvironmentName.Music, EnvironmentOf(left, 1));
            Assert.Empty(manager.GetConflicts());
        }

        [Fact]
        public void TelephoneEnvironmentTheOtherAidLacksBecomesItsFirstDefaultTelephoneEnvironment()
        {
            var left = CreateAid(FeatureData(("Normal", "0"), ("Music", "1"), ("Telephone", "2")), new InitialValues(0, 0, 2));
            var right = CreateAid(FeatureData(("Normal", "0"), ("Music", "1"), ("Telecoil", "3")), new InitialValues(1, 0, 1));
            var manager = ConnectedPair(left, right);

            manager.ResolveConflicts(Side.Left);

            Assert.Equal(EnvironmentName.Telecoil, EnvironmentOf(right, 1));
            Assert.Equal(EnvironmentName.Telephone, EnvironmentOf(left, 1));
        }
    }
}
