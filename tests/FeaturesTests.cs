/*
 * Joins the feature framework in-process through FeatureWiring, where one
 * SerializationOrchestrator serves as registry, notifier and transaction factory, then drives
 * adjustments, rules, discovered features and view mediators against it. A test seeds values with
 * Deserialize, changes positions, and reads back what the orchestrator serializes or reports in
 * SerializationTransactionCompleted. Position maps are built from PositionMapData that first
 * passes a protobuf round trip, so they are read as stored feature data is. Other tests stand up
 * single features or rules over proxies from Answers.Create and set or read private members by
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Serialization;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Discovery;
using PRINOZO.VirtualFitting.Features.Framework.EventSuppression;
using PRINOZO.VirtualFitting.Features.Framework.MirrorChangesSuppression;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.VirtualFitting.Features.MobileCatchAll;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.Meco.Implementation;
using PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules;
using PRINOZO.VirtualFitting.Features.Accessories;
using PRINOZO.VirtualFitting.Features.AcousticOptions.Implementation;
using PRINOZO.VirtualFitting.Features.AcousticOptions.Implementation.FitType;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFitStringEnums;
using Xunit;

namespace ProFit.Tests.Features
{
    /// <summary>
    /// The feature framework joined as the virtual hearing aid factory joins it: one serialization orchestrator as
    /// parameter registry, deserialization notifier and transaction factory, the parameter value provider and
    /// adjustment factories over it, and a feature factory context handed to the discovered feature factories.
    /// </summary>
    internal sealed class FeatureWiring
    {
        /// <summary>
        /// The one orchestrator every other part of the wiring is given; tests seed values into it
        /// and read serialized values and transaction reports from it.
        /// </summary>
        public readonly SerializationOrchestrator Orchestrator = new SerializationOrchestrator(Logger.Common());
        /// <summary>
        /// Wraps Orchestrator with an empty list of parameter corrections; Deserialize below goes
        /// through this wrapper.
        /// </summary>
        public readonly FeatureCorrectingSerializationOrchestrator FeatureOrchestrator;
        public readonly ParameterValueProviderFactory ParameterValueProviderFactory;
        public readonly AdjustmentFactory AdjustmentFactory;
        /// <summary>
        /// Preset 0, a fitting preset, is the only preset until a test adds more; tests that need
        /// several presets must add them before building maps or contexts, since the preset lists
        /// are read from this dictionary.
        /// </summary>
        public readonly Presets Presets = new Presets { [0] = new PresetInfo { IsFitting = true } };

        /// <summary>
        /// Order matters: FeatureOrchestrator and ParameterValueProviderFactory must exist before
        /// AdjustmentFactory, which takes both.
        /// </summary>
        public FeatureWiring()
        {
            FeatureOrchestrator = new FeatureCorrectingSerializationOrchestrator(Orchestrator, new List<IParameterCorrection>());
            // The orchestrator fills three constructor slots at once, and NoQuantization reports
            // no parameter as quantizable.
            ParameterValueProviderFactory = new ParameterValueProviderFactory(Orchestrator, Orchestrator, Orchestrator, new NoQuantization());
            AdjustmentFactory = new AdjustmentFactory(Orchestrator, FeatureOrchestrator, ParameterValueProviderFactory,
                new ModelChangedEventSuppressor(), new TargetChangedEventSuppressor());
        }

        /// <summary>
        /// Without arguments the context gets firmware 12.1.1.1.0 and FactoryOptions.Fitting; the
        /// nulls leave the remaining context parts unset.
        /// </summary>
        public FeatureFactoryContext CreateContext(IReadOnlyDictionary<string, FeatureData> featureData, IHearingAidConfiguration hearingAidConfiguration,
            FirmwareConfigurationVersion firmwareConfigurationVersion = null, IFactoryOptions factoryOptions = null) =>
            new FeatureFactoryContext(featureData, null, hearingAidConfiguration, firmwareConfigurationVersion ?? new FirmwareConfigurationVersion(12, 1, 1, 1, 0), null, Presets, null, ParameterValueProviderFactory,
                AdjustmentFactory, PositionMapFactory.Common, null, null, factoryOptions ?? FactoryOptions.Fitting, Logger.Common());

        /// <summary>An int adjustment over one int parameter, its position map read from feature data as the features read it.</summary>
        public IIndexedAdjustment<int> CreateIntAdjustment(string parameterName, params (int Position, int Value)[] positions)
        {
            // Positions and values are turned into strings as stored feature data holds them, so
            // (3, 12) becomes position "3" with parameter value "12".
            var map = PositionMapFactory.Common.CreateNonStringBasedPositionMap<int>(
                PositionMapDataFor(parameterName, "int", positions.Select(p => (p.Position.ToString(), p.Value.ToString())).ToArray()), Presets, null);
            // Built by the factory wired to the orchestrator, so the adjustment's position follows
            // what Deserialize delivers and its position changes show up in the orchestrator's
            // serialized values.
            return AdjustmentFactory.CreateAdjustment(map, "ITest", parameterName, null);
        }

        /// <summary>
        /// Parses names such as "Memory1.Offsets" into identifiers, then hands them to the overload
        /// below.
        /// </summary>
        public void Deserialize(params (string Parameter, object Value)[] values) =>
            Deserialize(values.Select(v => (ParameterIdentifier.Parse(v.Parameter), v.Value)).ToArray());

        public void Deserialize(params (ParameterIdentifier Parameter, object Value)[] values)
        {
            // All pairs go into one ModeledInstrumentValues, so a single call delivers them
            // together rather than one by one.
            var instrumentValues = new ModeledInstrumentValues();
            foreach (var (parameter, value) in values)
            {
                instrumentValues[parameter] = value;
            }
            // Goes through the correcting wrapper rather than Orchestrator itself, as the feature
            // factory context would.
            FeatureOrchestrator.Deserialize(instrumentValues);
        }

        /// <summary>Position map data of one parameter, read back through the protobuf serializer that reads feature data.</summary>
        public static PositionMapData PositionMapDataFor(string parameterName, string parameterType, ApplicablePreset preset, int? presetIndex,
            params (string Position, string Value)[] positions) =>
            RoundTrip(new PositionMapData
            {
                Values = positions.Select(p => new PositionMapDataValue { Position = p.Position, LabelStringKey = p.Position, ParameterValues = new List<string> { p.Value } }).ToList(),
                ParameterDefinitions = new List<PositionMapDataParameter>
                {
                    new PositionMapDataParameter { ParameterName = parameterName, ParameterType = parameterType, ApplicablePreset = preset, PresetIndex = presetIndex },
                },
            });

        /// <summary>
        /// The short form: ApplicablePreset.None and no preset index, one parameter not tied to a
        /// preset.
        /// </summary>
        public static PositionMapData PositionMapDataFor(string parameterName, string parameterType, params (string Position, string Value)[] positions) =>
            PositionMapDataFor(parameterName, parameterType, ApplicablePreset.None, null, positions);

        /// <summary>
        /// Serializes into memory and reads back, so test data passes the same protobuf path as
        /// stored feature data; a value the serializer cannot carry fails here rather than later.
        /// </summary>
        public static T RoundTrip<T>(T value)
        {
            var serializer = new GpbSerializer<T>();
            using var stream = new MemoryStream();
            serializer.Serialize(value, stream);
            // Rewinding is needed; without it Deserialize would start reading at the end of what
            // was just written.
            stream.Position = 0;
            return serializer.Deserialize(stream);
        }
    }

    /// <summary>
    /// The preset lists are recomputed from the PresetInfo flags on every get, so presets a test
    /// adds later are seen.
    /// </summary>
    internal sealed class Presets : Dictionary<int, PresetInfo>, IPresetConfiguration
    {
        public IReadOnlyCollection<int> ProductPresets => Keys.ToList();
        /// <summary>
        /// With only preset 0 this is {0}; after a test adds preset 1 as fitting it is {0, 1}.
        /// </summary>
        public IReadOnlyCollection<int> FittingPresets => this.Where(p => p.Value.IsFitting).Select(p => p.Key).ToList();
        public IReadOnlyCollection<int> MobilePresets => this.Where(p => p.Value.IsMobile).Select(p => p.Key).ToList();
        public IReadOnlyCollection<int> AutoStreamingPresets => this.Where(p => p.Value.IsAutoStreaming).Select(p => p.Key).ToList();
    }

    /// <summary>A firmware without quantizable parameters.</summary>
    internal sealed class NoQuantization : IDigitalParameterValuesQuantizer
    {
        /// <summary>
        /// Values pass through unchanged and no quantum values exist, so adjustments see exactly
        /// the values written.
        /// </summary>
        public DigitalInstrumentValues QuantizeValues(DigitalInstrumentValues parameterValues) => parameterValues;
        public DigitalInstrumentValues GetQuantumValues(IEnumerable<ParameterIdentifier> parameterIdentifiers) => new DigitalInstrumentValues();
        public bool IsParameterQuantizable(ParameterIdentifier parameterIdentifier) => false;
    }

    /// <summary>
    /// Adjustments, position maps, rules and transactions, each test on a fresh FeatureWiring.
    /// </summary>
    public class FeaturesTests
    {
        [Fact]
        public void DiscoveredFeatureWritesTheParametersOfTheChosenPosition()
        {
            var wiring = new FeatureWiring();
            // A second fitting preset, so the per-preset CROS mode gets one parameter for preset 0
            // and one for preset 1.
            wiring.Presets[1] = new PresetInfo { IsFitting = true };
            // The whole dictionary is round-tripped so the feature reads it as it would stored
            // feature data.
            var featureData = FeatureWiring.RoundTrip<IDictionary<string, FeatureData>>(new Dictionary<string, FeatureData>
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
            });
            var context = wiring.CreateContext(new Dictionary<string, FeatureData>(featureData),
                new HearingAidConfiguration { CrosDeviceType = CrosDeviceType.Receiver });

            var discovered = new ReflectionFeatureDiscoveryMechanism().SupportedComponentFactories(context).ToList();
            // Assert.Single also fails if two discovered factories build ICrosFeature.
            var factory = Assert.Single(discovered, f => f.ComponentType == typeof(ICrosFeature));
            var feature = (ICrosFeature)factory.CreateComponent(context);
            // Preset 0 gets value 1 (CROS), preset 1 value 0 (hearing aid only); the balance
            // parameter has no preset index.
            wiring.Deserialize((new ParameterIdentifier("CrosMode", 0), 1), (new ParameterIdentifier("CrosMode", 1), 0),
                (ParameterIdentifier.Parse("CrosBalance"), 0));

            Assert.Equal(CrosBiCrosMode.Cros, feature.FeaturePresets[0].CrosBiCrosMode.Position);
            Assert.Equal(CrosBiCrosMode.HearingAidOnly, feature.FeaturePresets[1].CrosBiCrosMode.Position);

            ReadOnlyModeledInstrumentValues written = null;
            wiring.Orchestrator.SerializationTransactionCompleted += (_, e) => written = e.SerializedData;
            // Only preset 1's identifier is in the transaction report; Serialize still returns
            // preset 0's unchanged value 1.
            feature.FeaturePresets[1].CrosBiCrosMode.Position = CrosBiCrosMode.BiCros;

            Assert.Equal(2, written[new ParameterIdentifier("CrosMode", 1)]);
            Assert.False(written.ContainsKey(new ParameterIdentifier("CrosMode", 0)));
            Assert.Equal(1, wiring.Orchestrator.Serialize()[new ParameterIdentifier("CrosMode", 0)]);
            // Position 1 maps to value "6"; written holds the report of the latest transaction.
            feature.BiCrosBalance.Position = 1;
            Assert.Equal(6, written[ParameterIdentifier.Parse("CrosBalance")]);
        }

        // Fitting: choosing the first vent records the fit type of that vent, not of the Unknown vent it replaces.
        [Fact]
        public void FirstChosenVentSetsTheFitTypeOfThatVent()
        {
            var wiring = new FeatureWiring();
            // "Unknown" maps to FALSE and "Open" to TRUE on #ConsideredOpen.
            var vents = PositionMapFactory.Common.CreateStringBasedPositionMap<ModelingVent>(
                FeatureWiring.PositionMapDataFor("#ConsideredOpen", "string", ("Unknown", "FALSE"), ("Open", "TRUE")), wiring.Presets, null);
            var fitTypes = new List<object>();
            // Records the first argument of every SetFitType call and returns null.
            var processor = FittingServices.FittingServicesTests.Answers.Create<IFitTypeParameterProcessor>(("SetFitType", args => { fitTypes.Add(args[0]); return null; }));
            // Only the vent map, the fit type processor and the factories are supplied; the other
            // constructor slots are null, default or false.
            var feature = new AcousticOptionsFeature(new HearingAidConfiguration(), null, vents, null, null, null, null, null, null, processor,
                wiring.AdjustmentFactory, PositionMapFactory.Common, default, default, default, false, Logger.Common());
            // Starting at FALSE puts the vent on Unknown before the change.
            wiring.Deserialize(("#ConsideredOpen", "FALSE"));

            feature.ModelingVent.Position = ModelingVent.Open;

            // Exactly one SetFitType call, carrying FitType.Open.
            Assert.Equal(new object[] { FitType.Open }, fitTypes);
        }

        [Fact]
        public void AdjustmentRejectsPositionsItCannotTake()
        {
            var wiring = new FeatureWiring();
            // Three positions, 0 to 2, with values 0, 4 and 8.
            var gain = wiring.CreateIntAdjustment("TestGain", (0, 0), (1, 4), (2, 8));
            wiring.Deserialize(("TestGain", 0));

            // 5 is no position of the map, so InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => gain.Position = 5);
            gain.PositionMap[2].Enabled = false;
            // A disabled position is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => gain.Position = 2);
            gain.Position = 1;
            // The position the adjustment stands on cannot be disabled.
            Assert.Throws<InvalidOperationException>(() => gain.PositionMap[1].Enabled = false);
            // Index 3 is past the last of the three positions.
            Assert.Throws<ArgumentOutOfRangeException>(() => gain.PositionIndex = 3);
            // A disabled adjustment refuses every change and keeps position 1.
            gain.Enabled = false;
            Assert.Throws<InvalidOperationException>(() => gain.Position = 0);
            Assert.Equal(1, gain.Position);
        }

        [Fact]
        public void DeserializedValuesSelectTheClosestPositionAndAreForcedToIt()
        {
            var wiring = new FeatureWiring();
            var gain = wiring.CreateIntAdjustment("TestGain", (0, 0), (1, 4), (2, 8));
            var changes = new List<(int Old, int New, bool Deserializing)>();
            gain.PositionChanged += (_, e) => changes.Add((e.OldPosition, e.NewPosition, e.IsDeserializing));

            // 7 is no position's value; 8 is nearest, so position 2 is chosen and the stored value
            // is forced to 8.
            wiring.Deserialize(("TestGain", 7));

            Assert.Equal(2, gain.Position);
            Assert.Equal(8, wiring.Orchestrator.Serialize()[ParameterIdentifier.Parse("TestGain")]);
            // One change, from the initial position 0, flagged as a deserialization.
            Assert.Equal(new[] { (0, 2, true) }, changes);
        }

        /// <summary>
        /// A position map listed from its highest position down: the closest enabled position is found as in one listed upwards.
        /// </summary>
        [Fact]
        public void ClosestEnabledPositionIsFoundInAMapListedDownwards()
        {
            var wiring = new FeatureWiring();
            // The map lists 0 first and -12 last.
            var level = wiring.CreateIntAdjustment("TestLevel", (0, 0), (-3, -3), (-6, -6), (-9, -9), (-12, -12));
            wiring.Deserialize(("TestLevel", 0));

            // -9 is an enabled position, so it is taken as it is.
            level.SetClosestEnabledPosition(-9);

            Assert.Equal(-9, level.Position);
        }

        /// <summary>
        /// A session whose list parameter is empty, and one it leaves without a value, serializes back whole: the empty
        /// list as an empty list of its elements, the missing value as null.
        /// </summary>
        [Fact]
        public void EmptyAndMissingListParametersSerializeBack()
        {
            var wiring = new FeatureWiring();
            // Both list parameters are registered before any value arrives, so both are serialized
            // back.
            wiring.ParameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<double>>(ParameterIdentifier.Parse("Memory1.Offsets"));
            wiring.ParameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<double>>(ParameterIdentifier.Parse("Memory1.Shaping"));
            // One list is empty, the other is null.
            wiring.Deserialize(("Memory1.Offsets", new List<double>()), ("Memory1.Shaping", null));

            // The argument is includeValuesNotToBeWrittenToAnAid, so every registered value is
            // returned.
            var saved = wiring.Orchestrator.Serialize(true);

            Assert.Empty((IEnumerable<double>)saved[ParameterIdentifier.Parse("Memory1.Offsets")]);
            Assert.Null(saved[ParameterIdentifier.Parse("Memory1.Shaping")]);
        }

        [Fact]
        public void TransactionsReportTheirChangesOnceWhenTheOutermostEnds()
        {
            var wiring = new FeatureWiring();
            var first = wiring.CreateIntAdjustment("FirstGain", (0, 0), (1, 4));
            var second = wiring.CreateIntAdjustment("SecondGain", (0, 0), (1, 4));
            wiring.Deserialize(("FirstGain", 0), ("SecondGain", 0));
            var reports = new List<ReadOnlyModeledInstrumentValues>();
            wiring.Orchestrator.SerializationTransactionCompleted += (_, e) => reports.Add(e.SerializedData);

            // Both changes happen in one transaction; nothing is reported until the using block
            // disposes it.
            using (wiring.Orchestrator.BeginSerializationTransaction())
            {
                first.Position = 1;
                second.Position = 1;
                Assert.Empty(reports);
            }

            // One report carrying the values of both parameters.
            var report = Assert.Single(reports);
            Assert.Equal(4, report[ParameterIdentifier.Parse("FirstGain")]);
            Assert.Equal(4, report[ParameterIdentifier.Parse("SecondGain")]);
        }

        [Fact]
        public void ReadOnlyParametersAreNeitherChangedNorSerializedForTheHearingAid()
        {
            var wiring = new FeatureWiring();
            var identifier = ParameterIdentifier.Parse("SerialNumber");
            // Registered read-only, so its value comes only from Deserialize.
            var provider = wiring.ParameterValueProviderFactory.CreateParameterValueProvider<int>(identifier, ParameterPermission.ReadOnly);
            wiring.Deserialize(("SerialNumber", 42));

            Assert.Throws<InvalidOperationException>(() => provider.ParameterValue = 43);
            // A plain Serialize leaves the read-only value out.
            Assert.False(wiring.Orchestrator.Serialize().ContainsKey(identifier));
            // Only with includeValuesNotToBeWrittenToAnAid does the value appear.
            Assert.Equal(42, wiring.Orchestrator.Serialize(includeValuesNotToBeWrittenToAnAid: true)[identifier]);
            Assert.True(wiring.Orchestrator.GetIsParameterRegisteredAsReadOnly(identifier));
            // Registering the same identifier again throws ArgumentException.
            Assert.Throws<ArgumentException>(() => wiring.ParameterValueProviderFactory.CreateParameterValueProvider<int>(identifier));
        }

        [Fact]
        public void MirrorRuleFollowsTheOtherAdjustmentUnlessSuppressedOrDisabled()
        {
            var wiring = new FeatureWiring();
            var left = wiring.CreateIntAdjustment("LeftGain", (0, 0), (1, 4), (2, 8));
            var right = wiring.CreateIntAdjustment("RightGain", (0, 0), (1, 4), (2, 8));
            wiring.Deserialize(("LeftGain", 0), ("RightGain", 0));
            var suppressor = new Suppressor();
            // right follows left through the rule, which asks the local Suppressor whether
            // mirroring is held back.
            right.DependsOn(left, new MirrorPositionRule<int>(suppressor));

            // Left to 1 mirrors right to 1.
            left.Position = 1;
            Assert.Equal(1, right.Position);

            // While suppressed, left's move to 0 leaves right on 1.
            suppressor.AreMirrorChangesSuppressed = true;
            left.Position = 0;
            Assert.Equal(1, right.Position);

            suppressor.AreMirrorChangesSuppressed = false;
            // Right's position 2 is disabled, so left's move to 2 is not mirrored and right stays
            // on 1.
            right.PositionMap[2].Enabled = false;
            left.Position = 2;
            Assert.Equal(1, right.Position);
        }

        // Job: dedicated music ties a channel's soft and moderate gain positions together (MusicFeaturePreset).
        [Fact]
        public void DedicatedMusicTiesModerateGainToSoftGain()
        {
            var wiring = new FeatureWiring();
            var soft = wiring.CreateIntAdjustment("GainSoft", (0, 0), (1, 2), (2, 4));
            var moderate = wiring.CreateIntAdjustment("GainModerate", (0, 0), (1, 2), (2, 4));
            wiring.Deserialize(("GainSoft", 0), ("GainModerate", 0));
            var dedicatedMusic = false;
            // The rule asks the lambda each time it applies, so flipping dedicatedMusic changes
            // its behaviour without rebuilding anything.
            var tie = new TieAveragePositionToSoftPositionRule(() => dedicatedMusic);
            // The rule is registered in both directions, so either gain can lead.
            soft.DependsOn(moderate, tie);
            moderate.DependsOn(soft, tie);

            // While dedicatedMusic is false, moving soft leaves moderate on 0.
            soft.Position = 1;
            Assert.Equal(0, moderate.Position);

            dedicatedMusic = true;
            // Once true, moderate follows soft to 2, and soft then follows moderate back to 1.
            soft.Position = 2;
            Assert.Equal(2, moderate.Position);
            moderate.Position = 1;
            Assert.Equal(1, soft.Position);
        }

        [Fact]
        public void BatchedAdjustmentReportsOnePositionChangeForATransaction()
        {
            var wiring = new FeatureWiring();
            var source = wiring.CreateIntAdjustment("BatchedGain", (0, 0), (1, 4), (2, 8));
            var trigger = wiring.CreateIntAdjustment("TriggerGain", (0, 0), (1, 4), (2, 8));
            wiring.Deserialize(("BatchedGain", 0), ("TriggerGain", 0));
            // The batched adjustment wraps source and reports position changes through the
            // batcher.
            var batched = wiring.AdjustmentFactory.CreateNewEventBatcher().DecorateAdjustmentForBatch(source).BatchedAdjustment;
            var changes = new List<(int Old, int New)>();
            batched.PositionChanged += (_, e) => changes.Add((e.OldPosition, e.NewPosition));
            // StepThroughRule sets positions 1 and then 2 on the batched adjustment when the
            // trigger moves to 2, yet one change from 0 to 2 is reported.
            batched.DependsOn(trigger, new StepThroughRule());

            trigger.Position = 2;

            Assert.Equal(new[] { (0, 2) }, changes);
        }

        // The on/off view of a mode adjustment (096 additional configuration, LE Audio accessories) only reads
        // a mode that is neither of its two values as off.
        [Fact]
        public void OnOffViewLeavesAnInnerPositionOutsideItsTwoValuesAsItIs()
        {
            var wiring = new FeatureWiring();
            var mode = wiring.CreateIntAdjustment("TestMode", (0, 0), (1, 1), (2, 2));
            wiring.Deserialize(("TestMode", 0));
            // On is mode value 1, off is value 0.
            var onOff = new WrappedBooleanFittingAdjustment<int>(mode, 1, ProFitStringKeys.Common_On, 0, ProFitStringKeys.Common_Off);

            // Position 2 is neither of the two values; the mode keeps it and the boolean view
            // reads it as off.
            mode.Position = 2;

            Assert.Equal(2, mode.Position);
            Assert.False(onOff.Position);
        }

        [Fact]
        public void BestPositionMatchesStringsExactlyBeforeComparingNumbers()
        {
            // Two parameters per position: a string mode and a numeric level.
            var map = new PositionMap<int>(new[] { new ParameterIdentifier("Mode"), new ParameterIdentifier("Level") }, new[]
            {
                new KeyValuePair<int, IPositionItem>(0, new PositionItem(new object[] { "Omni", 0 })),
                new KeyValuePair<int, IPositionItem>(1, new PositionItem(new object[] { "Directional", 10 })),
                new KeyValuePair<int, IPositionItem>(2, new PositionItem(new object[] { "Omni", 20 })),
            });

            // "Omni" matches positions 0 and 2 exactly; 12 is nearer 20 than 0, so position 2.
            Assert.Equal(2, map.FindBestPositionForValues(new object[] { "Omni", 12 }));
            // Only position 1 is "Directional", though 19 is nearer the 20 of position 2.
            Assert.Equal(1, map.FindBestPositionForValues(new object[] { "Directional", 19 }));
            // No position has the string "Telecoil".
            Assert.Throws<InvalidOperationException>(() => map.FindBestPositionForValues(new object[] { "Telecoil", 0 }));
            // One value for a map of two parameters.
            Assert.Throws<ArgumentException>(() => map.FindBestPositionForValues(new object[] { "Omni" }));
        }

        [Fact]
        public void ParameterPresetOfFeatureDataNamesThePresetParameters()
        {
            var wiring = new FeatureWiring();
            wiring.Presets[1] = new PresetInfo { IsFitting = true };
            // Presets 0 and 1 are fitting, preset 2 is mobile.
            wiring.Presets[2] = new PresetInfo { IsMobile = true };
            // PresetN with index 1 names preset 1 alone.
            var secondPreset = PositionMapFactory.Common.CreateNonStringBasedPositionMap<int>(FeatureWiring.PositionMapDataFor("NoiseReduction", "int", ApplicablePreset.PresetN, 1, ("0", "0")), wiring.Presets, null);
            // AllFittingPresets takes the fitting presets, 0 and 1, and leaves mobile preset 2
            // out.
            var fittingPresets = PositionMapFactory.Common.CreateNonStringBasedPositionMap<int>(FeatureWiring.PositionMapDataFor("NoiseReduction", "int", ApplicablePreset.AllFittingPresets, null, ("0", "0")), wiring.Presets, null);

            Assert.Equal(new[] { 1 }, secondPreset.ParameterIdentifiers.Select(p => (int)p.Preset));
            Assert.Equal(new[] { 0, 1 }, fittingPresets.ParameterIdentifiers.Select(p => (int)p.Preset));
            // One value per named preset, so two per item.
            Assert.Equal(2, fittingPresets.NumberOfValuesPerItem);
        }

        /// <summary>
        /// Its flag is set directly by the test; transactions are not supported.
        /// </summary>
        private sealed class Suppressor : IMirrorChangesSuppressor
        {
            public bool AreMirrorChangesSuppressed { get; set; }
            public IDisposable BeginSuppressMirrorChangesTransaction() => throw new NotSupportedException();
        }

        /// <summary>Moves the affected adjustment through every position up to the changing one's.</summary>
        private sealed class StepThroughRule : IAdjustmentPositionDependencyRule<int, int>
        {
            /// <summary>
            /// Steps the affected adjustment one position at a time; from 0 towards 2 it sets 1,
            /// then 2, and an affected position already at or above the changing one is left as it
            /// is.
            /// </summary>
            public void Apply(IReadOnlyAdjustment<int> changingAdjustment, PositionChangedEventArgs<int> positionChangeInfo, IAdjustment<int> affectedAdjustment)
            {
                for (var position = affectedAdjustment.Position + 1; position <= changingAdjustment.Position; position++)
                {
                    affectedAdjustment.Position = position;
                }
            }
        }
    }

    /// <summary>
    /// Features built by discovery or by hand on FeatureWiring, and the rules, mediators and view
    /// models around them.
    /// </summary>
    public class FeatureJobsTests
    {
        /// <summary>
        /// Fails unless exactly one discovered factory builds T.
        /// </summary>
        private static T CreateThroughDiscovery<T>(FeatureFactoryContext context)
        {
            var factory = Assert.Single(new ReflectionFeatureDiscoveryMechanism().SupportedComponentFactories(context), f => f.ComponentType == typeof(T));
            return (T)factory.CreateComponent(context);
        }

        [Fact]
        public void DiscoveredMobileCatchAllRegistersTheParametersOfItsFirmwareForSerialization()
        {
            var wiring = new FeatureWiring();
            // Firmware 10.1.6.4.0 and no feature data.
            var context = wiring.CreateContext(new Dictionary<string, FeatureData>(), new HearingAidConfiguration(), new FirmwareConfigurationVersion(10, 1, 6, 4, 0));

            var feature = CreateThroughDiscovery<IMobileCatchAllFeature>(context);
            // Creating the feature registers nothing; registration waits for dependency
            // resolution.
            Assert.Empty(wiring.Orchestrator.RegisteredParameters);
            // A parameter the feature does not take, registered through an adjustment beforehand.
            wiring.CreateIntAdjustment("FBCMSGDirOn", (0, 0), (1, 1));
            // Resolving the feature against the orchestrator makes it register its parameters.
            DependencyResolver.Resolve(new object[] { feature }, new object[] { wiring.Orchestrator });

            Assert.Contains(new ParameterIdentifier("OCLGainReleaseTC", 5), wiring.Orchestrator.RegisteredParameters);
            Assert.DoesNotContain(ParameterIdentifier.Parse("FBCMSGDirOn"), feature.Parameters);
            // The registered set is the feature's parameters plus the one adjustment parameter.
            Assert.Equal(feature.Parameters.Count + 1, wiring.Orchestrator.RegisteredParameters.Count);
        }

        [Fact]
        public void MobileCatchAllTakesOnlyTheGroupsOfItsFirmwareVersionAndNoneForAnotherFirmware()
        {
            var wiring = new FeatureWiring();
            // A later firmware, 10.1.6.8.0, of the same line.
            var later = wiring.CreateContext(new Dictionary<string, FeatureData>(), new HearingAidConfiguration(), new FirmwareConfigurationVersion(10, 1, 6, 8, 0));
            var feature = CreateThroughDiscovery<IMobileCatchAllFeature>(later);
            DependencyResolver.Resolve(new object[] { feature }, new object[] { wiring.Orchestrator });

            Assert.DoesNotContain(new ParameterIdentifier("OCLGainReleaseTC", 0), feature.Parameters);
            Assert.DoesNotContain(ParameterIdentifier.Parse("TNRThreshodEnvelopeShift"), feature.Parameters);
            var unknown = wiring.CreateContext(new Dictionary<string, FeatureData>(), new HearingAidConfiguration(), new FirmwareConfigurationVersion(12, 1, 1, 1, 0));
            // For firmware 12.1.1.1.0 no factory for this feature is discovered.
            Assert.DoesNotContain(new ReflectionFeatureDiscoveryMechanism().SupportedComponentFactories(unknown), f => f.ComponentType == typeof(IMobileCatchAllFeature));
        }

        [Fact]
        public void SlotAccessoriesFeatureIsOfferedUpToLamarrAndLeftToLEAudioFromMozart()
        {
            var wiring = new FeatureWiring();
            var data = new Dictionary<string, FeatureData> { ["Accessories"] = new FeatureData { AdjustmentDataDictionary = new Dictionary<string, AdjustmentData>() } };
            // Discovers with the given firmware and reports whether any factory builds
            // IAccessoriesFeature.
            bool Offered(FirmwareConfigurationVersion version) => new ReflectionFeatureDiscoveryMechanism()
                .SupportedComponentFactories(wiring.CreateContext(data, new HearingAidConfiguration(), version))
                .Any(f => f.ComponentType == typeof(IAccessoriesFeature));

            Assert.True(Offered(new FirmwareConfigurationVersion(20, 1, 0, 13, 0)));
            Assert.False(Offered(new FirmwareConfigurationVersion(21, 0, 0, 9, 0)));
        }

        [Fact]
        public void DiscoveredEnvironmentsFeatureTakesTheLowestNormalMemoryAsStarNormal()
        {
            var wiring = new FeatureWiring();
            wiring.Presets[1] = new PresetInfo { IsFitting = true };
            // Presets 0, 1 and 2 are all fitting presets.
            wiring.Presets[2] = new PresetInfo { IsFitting = true };
            var environments = new FeatureData
            {
                AdjustmentDataDictionary = new Dictionary<string, AdjustmentData>
                {
                    ["Environment"] = new AdjustmentData
                    {
                        PositionMapData = FeatureWiring.PositionMapDataFor("MemoryEnvironment", "int", ApplicablePreset.OneParameterPerPreset, null,
                            ("Normal", "0"), ("Telephone", "1"), ("Disabled", "2")),
                    },
                },
            };
            var context = wiring.CreateContext(new Dictionary<string, FeatureData> { ["Environments"] = environments }, new HearingAidConfiguration(),
                new FirmwareConfigurationVersion(12, 1, 1, 1, 0));

            var feature = CreateThroughDiscovery<IEnvironmentsFeature>(context);
            // Zero for every registered parameter puts every preset's environment on Normal.
            wiring.Deserialize(wiring.Orchestrator.RegisteredParameters.Select(p => (p, (object)0)).ToArray());
            // Preset 0 moves to Telephone, so the lowest Normal preset is 1.
            feature.FeaturePresets[0].Environment.Position = EnvironmentName.Telephone;
            Assert.Equal(1, feature.GetStarNormalPresetIndex());

            // With every preset Disabled no Normal preset is left, and the lookup throws.
            foreach (var preset in feature.FeaturePresets)
            {
                preset.Environment.Position = EnvironmentName.Disabled;
            }
            Assert.Throws<InvalidOperationException>(() => feature.GetStarNormalPresetIndex());
        }

        [Fact]
        public void ExpansionFeatureIsMadeForPatientOptionsAndItsPresetWritesTheExpansionOfThePosition()
        {
            var wiring = new FeatureWiring();
            var meco = new Dictionary<string, FeatureData>
            {
                ["MECO"] = new FeatureData
                {
                    AdjustmentDataDictionary = new Dictionary<string, AdjustmentData>
                    {
                        ["Expansion"] = new AdjustmentData
                        {
                            PositionMapData = FeatureWiring.PositionMapDataFor("ER", "list:double", ApplicablePreset.OneParameterPerPreset, null, ("0", "1,1"), ("1", "1.5,1.5"), ("2", "2,3")),
                        },
                    },
                    Capabilities = new Dictionary<string, string>(),
                },
            };
            // Under the default Fitting options no expansion factory is offered.
            Assert.DoesNotContain(new ReflectionFeatureDiscoveryMechanism().SupportedComponentFactories(wiring.CreateContext(meco, new HearingAidConfiguration())),
                f => f.ComponentType == typeof(IExpansionFeature));

            // Patient options offer it.
            var feature = CreateThroughDiscovery<IExpansionFeature>(wiring.CreateContext(meco, new HearingAidConfiguration(), factoryOptions: FactoryOptions.Patient));
            // Preset 0 starts at the list 1, 1, the value of position 0.
            wiring.Deserialize((new ParameterIdentifier("ER", 0), (object)new List<object> { 1.0, 1.0 }));
            ReadOnlyModeledInstrumentValues written = null;
            wiring.Orchestrator.SerializationTransactionCompleted += (_, e) => written = e.SerializedData;
            // Position 2 maps to "2,3", read as the doubles 2.0 and 3.0.
            feature.FeaturePresets[0].Expansion.Position = 2;

            Assert.Equal(new object[] { 2.0, 3.0 }, ((System.Collections.IEnumerable)written[new ParameterIdentifier("ER", 0)]).Cast<object>());
        }

        /// <summary>
        /// Its event is private; SuppressableEvent reaches it only by name through reflection.
        /// </summary>
        private sealed class Raiser
        {
            private event EventHandler<AdjustmentChangedEventArgs> Changed;

            public void Raise(bool isDeserializing) => Changed?.Invoke(this, new AdjustmentChangedEventArgs(isDeserializing));
        }

        [Fact]
        public void SuppressableEventHandsOnHeldBackRaisesOnceWhenTheOutermostTransactionEnds()
        {
            var raiser = new Raiser();
            // The flags must include NonPublic, since the event is private.
            var suppressable = new SuppressableEvent<AdjustmentChangedEventArgs>(raiser, "Changed", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            var delivered = new List<int>();
            // Records how many held-back raises each delivery carries.
            suppressable.WrappedObjectEvent += (_, e) => delivered.Add(e.AllEventArgs.Count);

            // Outside any transaction the raise is delivered at once, carrying one.
            raiser.Raise(false);
            using (suppressable.BeginTransaction())
            {
                using (suppressable.BeginTransaction())
                {
                    // The inner transaction ends but the outer is still open, so this raise stays
                    // held back.
                    raiser.Raise(false);
                }
                raiser.Raise(true);
                Assert.True(suppressable.CurrentlySuppressing);
                Assert.Equal(new[] { 1 }, delivered);
            }

            // The outermost end delivers once, carrying both held-back raises.
            Assert.Equal(new[] { 1, 2 }, delivered);
            Assert.False(suppressable.CurrentlySuppressing);
            // An empty transaction delivers nothing.
            using (suppressable.BeginTransaction()) { }
            Assert.Equal(2, delivered.Count);
            // An event name the object lacks throws ArgumentException.
            Assert.Throws<ArgumentException>(() => new SuppressableEvent<AdjustmentChangedEventArgs>(raiser, "Missing", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic));
        }

        // Fitting: a binaural fitting where only the other aid has adaptive tuning links nothing on this side, and the ears
        // disconnect again without a fault.
        [Fact]
        public void AdaptiveTuningDisconnectsFromAnOtherSideThatAloneHasTheMode()
        {
            var wiring = new FeatureWiring();
            // Built with nulls for the first two arguments and bare proxies for the parameter
            // accessor and channel configuration.
            var feature = new AdaptiveTuningFeature(null, null, FittingServices.FittingServicesTests.Answers.Create<IAdaptiveTuningParametersAccessor>(),
                FittingServices.FittingServicesTests.Answers.Create<IChannelConfiguration>(), wiring.AdjustmentFactory, Logger.Common());
            // The other side's adaptive tuning mode adjustment is a bare proxy.
            var otherSide = FittingServices.FittingServicesTests.Answers.Create<IAdaptiveTuningFeature>(
                ("get_AdaptiveTuningMode", _ => FittingServices.FittingServicesTests.Answers.Create<IAdjustment<AdaptiveTuningMode>>()));
            // The private _otherSide field is set by reflection to the other side's feature.
            typeof(AdaptiveTuningFeature).GetField("_otherSide", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(feature, otherSide);

            ((PRINOZO.VirtualFitting.Binaural.Framework.IBinauralDependencyResolutionListener)feature).OnDependenciesResolved();
            // The test passes if resolving and then disconnecting throw nothing.
            feature.OnBinauralDisconnectReferences();
        }

        // Acoustic model: a measured vent correction set after a session is loaded is stored and written to the aid, and can be cleared.
        [Fact]
        public void MeasuredVentCorrectionIsStoredAfterALoad()
        {
            var wiring = new FeatureWiring();
            var index = PRINOZO.TeldeLia.Parameters.ManufacturerDataArea.Mda.VentOutCorrectionVectorIndex;
            var optimization = new PRINOZO.VirtualFitting.Features.MeasuredRealEarData.Implementation.AcousticModelOptimizationV1SubFeature(wiring.ParameterValueProviderFactory);
            // Starts at index 0 with the measured correction off.
            wiring.Deserialize((index, (object)0), (PRINOZO.TeldeLia.Parameters.ManufacturerDataArea.Mda.IsMeasuredVentCorrectionEnabled, (object)false));

            // Setting an index turns the correction on and writes the index 3.
            optimization.SetVentCorrectionVectorIndex(3);

            Assert.True(optimization.IsMeasuredVentCorrectionEnabled);
            Assert.Equal(3, wiring.Orchestrator.Serialize()[index]);
            // Clearing the measured data turns the correction off again.
            optimization.ClearAllMeasuredData();
            Assert.False(optimization.IsMeasuredVentCorrectionEnabled);
        }

        // Fitting: each volume-control gain window rule keeps its own equal-steps choice, though another product's rule was made later.
        [Fact]
        public void VolumeControlGainWindowRulesKeepTheirOwnEqualStepsChoice()
        {
            var wiring = new FeatureWiring();
            // 41 positions, 0 to 40, each with its own number as value.
            var positions = Enumerable.Range(0, 41).Select(p => (p, p)).ToArray();
            var gain = wiring.CreateIntAdjustment("VcGain", positions);
            var minimum = wiring.CreateIntAdjustment("VcMinimumGain", positions);
            var maximum = wiring.CreateIntAdjustment("VcMaximumGain", positions);
            // The gain starts at 38, both limits at 0.
            wiring.Deserialize(("VcGain", 38), ("VcMinimumGain", 0), ("VcMaximumGain", 0));
            var minimumRule = new PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules.MinimumGainDependsOnGainPositionRule(() => 10, false);
            var maximumRule = new PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules.MaximumGainDependsOnGainPositionRule(() => 10, false);
            _ = new PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules.MinimumGainDependsOnGainPositionRule(() => 10, true);
            _ = new PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules.MaximumGainDependsOnGainPositionRule(() => 10, true);

            // The rule is applied directly, not through DependsOn, with a change from 0 to 38.
            minimumRule.Apply(gain, new PositionChangedEventArgs<int>(0, 38), minimum);
            Assert.Equal(30, minimum.Position);
            gain.Position = 2;
            maximumRule.Apply(gain, new PositionChangedEventArgs<int>(38, 2), maximum);
            Assert.Equal(10, maximum.Position);
        }

        // Fitting: a volume-control change of 1 dB moves all gains by two positions of half a dB.
        [Fact]
        public void AllGainsFollowAVolumeChangeOverHalfDecibelPositions()
        {
            // Ten positions with values p * 0.5, so position 4 is 2.0 and 6 is 3.0.
            var map = new PositionMap<int>(new[] { new ParameterIdentifier("AllGains") },
                Enumerable.Range(0, 10).Select(p => new KeyValuePair<int, IPositionItem>(p, new PositionItem(new object[] { p * 0.5 }))).ToArray());
            // A proxy that answers the map and a current position of 4.
            var allGains = FittingServices.FittingServicesTests.Answers.Create<IAdjustment<int>>(("get_PositionMap", _ => map), ("get_Position", _ => 4));

            // Starting at position 4, a move of two half-dB positions ends at 6.
            new AllGainsDependsOnVolumeControlGainRule(null, null).Apply(null, new PositionChangedEventArgs<int>(3, 2), allGains);

            Assert.Equal(6, allGains.Position);
        }

        // Stored sessions: loading a session of an aid under digital rotary rules leaves the tinnitus step size locked.
        [Fact]
        public void TinnitusStepSizeStaysLockedByTheDigitalRotaryAfterALoad()
        {
            var stepSize = FittingServices.FittingServicesTests.Answers.Create<IAdjustment<int>>();
            var attenuationLimit = FittingServices.FittingServicesTests.Answers.Create<IAdjustment<int>>();
            // Follows the digital rotary rules.
            var tinnitus = FittingServices.FittingServicesTests.Answers.Create<PRINOZO.VirtualFitting.Features.Tinnitus.ITinnitusFeature>(("get_StepSize", _ => stepSize),
                ("get_AttenuationLimit", _ => attenuationLimit), ("get_ReserveOutput", _ => FittingServices.FittingServicesTests.Answers.Create<IAdjustment<int>>()),
                ("get_ShouldFollowDigitalRotaryRules", _ => true));
            // No gestures; the other side's tinnitus level function is enabled.
            var userControls = FittingServices.FittingServicesTests.Answers.Create<IUserControlsFeature>(("get_Gestures", _ => new Dictionary<UserControlGesture, IGestureAdjustment>()),
                ("get_OtherSideE2EFunctionEnableAdjustments", _ => new Dictionary<UserControlOtherSideE2EFunction, IAdjustment<bool>>
                {
                    [UserControlOtherSideE2EFunction.TinnitusLevel] = FittingServices.FittingServicesTests.Answers.Create<IAdjustment<bool>>(("get_Position", _ => true)),
                }));

            // Applied as during a load, with isDeserializing true.
            new PRINOZO.VirtualFitting.Features.Tinnitus.Implementation.Rules.TinnitusVolumeControlAdjustmentsEnableRule(tinnitus, userControls,
                FittingServices.FittingServicesTests.Answers.Create<PRINOZO.VirtualFitting.Features.Tinnitus.ITinnitusTransactionAccess>(), false).Apply(isDeserializing: true);

            Assert.True(attenuationLimit.Enabled);
            Assert.False(stepSize.Enabled);
        }

        // Fitting: fine tuning steps down from a position a restored session left disabled to the enabled position below it.
        [Fact]
        public void SteppingDownFromARestoredDisabledPositionGoesToTheEnabledPositionBelowIt()
        {
            var wiring = new FeatureWiring();
            var gain = wiring.CreateIntAdjustment("TestGain", (0, 0), (1, 4), (2, 8), (3, 12));
            // Position 2 is disabled before the value arrives.
            gain.PositionMap[2].Enabled = false;
            // 8 is position 2's value, so the restored gain stands on the disabled position.
            wiring.Deserialize(("TestGain", 8));

            // The next step down is the enabled position 1.
            Assert.Equal(1, new AdjustmentDecrementCommand<int>(new AdjustmentInfo<int>(gain, string.Empty)).NextPosition);
        }

        // Fitting: the step buttons of an adjustment whose memory's environment is Disabled change nothing, also when a
        // binaural step runs them beside the other ear's.
        [Fact]
        public void StepCommandsLeaveAnAdjustmentWhoseEnvironmentIsDisabled()
        {
            var wiring = new FeatureWiring();
            var gain = wiring.CreateIntAdjustment("TestGain", (0, 0), (1, 4), (2, 8));
            // 4 puts the gain on position 1.
            wiring.Deserialize(("TestGain", 4));
            // The environment proxy always answers Disabled.
            var environment = FittingServices.FittingServicesTests.Answers.Create<IAdjustment<EnvironmentName>>(("get_Position", _ => EnvironmentName.Disabled));
            var info = new AdjustmentInfo<int>(gain, string.Empty);

            new AdjustmentIncrementCommand<int>(info, environment).TryExecute();
            new AdjustmentDecrementCommand<int>(info, environment).TryExecute();

            // Neither the increment nor the decrement moved the gain off position 1.
            Assert.Equal(1, gain.Position);
        }

        // Fitting: the phone-support choices under a program selected on both ears show "both phones, Bluetooth off" as
        // selected only while no ear streams the phone, as the other Bluetooth-off choices; while one streams, only the
        // Bluetooth-on choices are.
        [Fact]
        public void BothPhonesBluetoothOffIsNotSelectedWhileAnEarStreamsThePhone()
        {
            var events = FittingServices.FittingServicesTests.Answers.Create<ProFit.Application.FittingViews.IEventTransactionManager>();
            // No fitting instrument on either side.
            var noInstruments = new ProFit.Framework.Components.Pair<ProFit.Application.FittingLogicCore.IFittingInstrument>(null, null);
            // Each ear's program adjustment stands on Telephone.
            static AdjustmentInfo<EnvironmentName> OnTelephone() => new(new FittingAdjustmentBase<EnvironmentName>(
                new[] { EnvironmentName.Telephone }, new[] { "Telephone" }) { Position = EnvironmentName.Telephone }, string.Empty);
            var programs = new ProFit.Framework.Components.Pair<AdjustmentInfo<EnvironmentName>>(OnTelephone(), OnTelephone());
            // The program mediator for both ears, each given preset 1.
            var program = new PhoneSupportPresetOptionAdjustmentMediator(() => false, noInstruments, programs,
                new ProFit.Framework.Components.Pair<int?>(1, 1), events, null);
            const System.Reflection.BindingFlags Internal = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            // Named by the adjustment's own labels: the preset names come from the instruments' aids.
            typeof(PresetEnvironmentOptionAdjustmentMediatorBase).GetProperty("IsNameMediated", Internal).SetValue(program, false);
            // A view model per side is created over the mediator before the choices are queried.
            foreach (var side in new[] { ProFit.Framework.Components.FittingSide.Left, ProFit.Framework.Components.FittingSide.Right })
            {
                _ = new OptionAdjustmentViewModel<EnvironmentName>(program, side, programs[side].Adjustment, ToolTipSource.Default, choices => choices);
            }

            // Five choices named "0_PhoneSupport" to "4_PhoneSupport".
            var phoneChoices = Enumerable.Range(0, 5).Select(i => new EnvironmentName(i + "_PhoneSupport")).ToArray();
            var phoneSupport = new AdjustmentInfo<EnvironmentName>(
                new FittingAdjustmentBase<EnvironmentName>(phoneChoices, phoneChoices.Select(c => c.Name).ToArray()), string.Empty);
            // The proxy mediator type is internal, so it is looked up by name and built with
            // Activator.
            var proxy = typeof(PhoneSupportPresetOptionAdjustmentMediator).Assembly
                .GetType("ProFit.Application.FittingViews.AdjustmentBinding.PhoneSideAndStreamingSubAdjustmentProxyMediator");
            // Builds a proxy for Telephone on preset 1 with the given streaming flag and asks
            // IsSelected for the binaural side.
            bool Selected(bool streaming, string choice) => (bool)proxy.GetMethod("IsSelected", Internal).Invoke(
                Activator.CreateInstance(proxy, program, new ProFit.Framework.Components.Pair<AdjustmentInfo<EnvironmentName>>(phoneSupport, phoneSupport),
                    noInstruments, events, EnvironmentName.Telephone, 1, streaming),
                new object[] { ProFit.Framework.Components.FittingSide.Binaural, new EnvironmentName(choice) });

            Assert.True(Selected(false, "2_PhoneSupport"));
            Assert.False(Selected(true, "2_PhoneSupport"));
            Assert.True(Selected(true, "3_PhoneSupport") && Selected(true, "4_PhoneSupport"));
        }

        // Fitting: the acoustic options screen is titled for a change BestFitPro made only when it made one.
        [Fact]
        public void AcousticOptionsTitleNamesBestFitProOnlyForItsChanges()
        {
            // Only the last flag, whether the change was made for this screen's optimization,
            // varies.
            static ProFitStringKeys InitialTitle(bool changedByBestFitPro) =>
                ProFit.Application.FittingViews.AcousticOptions.AcousticOptionsViewModel.GetTitleStringKey(true, false, false, changedByBestFitPro);

            Assert.Equal(ProFitStringKeys.AcousticOptionsBestFitProChangedTitleString, InitialTitle(true));
            Assert.Equal(ProFitStringKeys.AcousticOptionsOrdinaryTitleString, InitialTitle(false));
        }

        // A modeling service whose response at every level is ten times the preset index, over one channel spanning all frequencies.
        private static (PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.IModelingResponseService Service, IProductChannel[] Channels) PresetTimesTenModel() =>
            (FittingServices.FittingServicesTests.Answers.Create<PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.IModelingResponseService>(("GetModeledResponse",
                args => ((IReadOnlyList<int>)args[1]).ToDictionary(level => level, level => new Spectrum(10.0 * (int)args[0], SpectrumDefinition.WolaChannelCentersWithEndpoints)))),
             new[] { FittingServices.FittingServicesTests.Answers.Create<IProductChannel>(("get_LowFrequency", _ => 100), ("get_HighFrequency", _ => 10000)) });

        // Fitting: the modeled music gain asked for a preset is that preset's, also right after another preset's was asked.
        [Fact]
        public void ModeledMusicGainIsThatOfThePresetAskedFor()
        {
            var (service, channels) = PresetTimesTenModel();
            // Uses the model whose response at every level is ten times the preset index.
            var provider = new ModeledResponseProvider(service, channels, 65);

            // Preset 0 gives 0; asking preset 1 next gives 10, not the earlier answer.
            Assert.Equal(0, provider.GetModeled2ccAverageGainLevel(0, 0));
            Assert.Equal(10, provider.GetModeled2ccAverageGainLevel(1, 0));
        }

        // Fitting: adaptive tuning reads the modeled gain of the current *Normal preset once that preset changes.
        [Fact]
        public void AdaptiveTuningModeledGainFollowsTheStarNormalPreset()
        {
            var (service, channels) = PresetTimesTenModel();
            var starNormal = 0;
            // The provider asks the lambda for the *Normal preset on each call.
            var provider = new AdaptiveTuningModeledGainProvider(service, channels, () => starNormal);

            Assert.Equal(0, provider.GetModeled2ccGainsForProductChannel(0)[AdaptiveTuningGain.Normal]);
            starNormal = 2;
            // After the preset changes to 2 the answer is 20.
            Assert.Equal(20, provider.GetModeled2ccGainsForProductChannel(0)[AdaptiveTuningGain.Normal]);
        }
    }
}
