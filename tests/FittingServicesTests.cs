/*
 * Tests fitting services by building each through its factory and a FittingServiceFactoryContext,
 * handing it dependencies with DependencyResolver or by reflection, then calling one method and
 * checking its result or the calls it made. The dependencies are DispatchProxy objects: Answers
 * returns a per-test delegate for each member name, BandsAid records every call in order, and
 * NoFeature throws on any call. Answers is nested and public so other test files reach it as
 * FittingServicesTests.Answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.Fitting.Services.AnsiTest;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.ParameterTransformations.Factory;
using PRINOZO.Fitting.Services.SelfCheck.Implementation;
using PRINOZO.Fitting.Services.Tinnitus;
using PRINOZO.Fitting.Services.VentRecommendation;
using PRINOZO.Fitting.Services.VentRecommendation.Factory;
using PRINOZO.Fitting.Services.VentRecommendation.Implementation;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.Services.Environments.Implementation.SubServices;
using PRINOZO.VirtualFitting.Services.Framework.Data;
using PRINOZO.VirtualFitting.Services.StatelessEnvironments.Implementation.SubServices;
using PRINOZO.VirtualFitting.Services.TargetMatch.Implementation;
using Xunit;

namespace ProFit.Tests.FittingServices
{
    public class FittingServicesTests
    {
        /// <summary>Answers reads with the stored band levels and records the writes and commits.</summary>
        public class BandsAid : DispatchProxy
        {
            /// <summary>
            /// Returned as the value of whichever single identifier ReadValuesAsync is asked for;
            /// it must be set before the service reads.
            /// </summary>
            public List<double> Bands { get; set; }
            /// <summary>
            /// Every invocation is appended before the switch, so even an unsupported call appears
            /// here before its NotSupportedException.
            /// </summary>
            public List<(string Name, object[] Args)> Calls { get; } = new();

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                Calls.Add((targetMethod.Name, args));
                switch (targetMethod.Name)
                {
                    case "ReadValuesAsync":
                        // Single() throws unless exactly one identifier is requested, so reading
                        // several parameters in one call fails the test.
                        var id = ((IEnumerable<ParameterIdentifier>)args[0]).Single();
                        return Task.FromResult(new DigitalInstrumentValues { [id] = Bands });
                    case "WriteValues":
                        // WriteValues is answered as void; its argument stays in Calls for the
                        // test to inspect.
                        return null;
                    case "CommitWritesAsync":
                        // A completed task lets the awaiting service continue at once.
                        return Task.CompletedTask;
                    default:
                        // Any other member throws instead of returning a default, so an unexpected
                        // call breaks the test.
                        throw new NotSupportedException(targetMethod.Name);
                }
            }
        }

        /// <summary>
        /// Given where a dependency must be supplied: any call to it throws, which fails the test
        /// unless the service catches it.
        /// </summary>
        public class NoFeature : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args) => throw new NotSupportedException(targetMethod.Name);
        }

        [Fact]
        public async Task TinnitusWizardMutesBandsInTheAidsRamAndCommits()
        {
            // Only the firmware version and empty service and feature lists are supplied; every
            // other constructor argument is null.
            var context = new FittingServiceFactoryContext(null, new FirmwareConfigurationVersion(20, 1, 1, 1, 0), null, null, null,
                Array.Empty<PRINOZO.VirtualFitting.Services.Framework.IVirtualFittingService>(), Array.Empty<PRINOZO.VirtualFitting.Features.Framework.IFeature>(), null, null, null, null);
            var service = (ITinnitusRamUpdateService)new TinnitusRamUpdateServiceFactory().CreateComponent(context);
            // DispatchProxy.Create returns a generated class that derives from BandsAid and
            // implements the interface, so the cast through object reaches Bands and Calls.
            var access = DispatchProxy.Create<IDigitalParameterAccess, BandsAid>();
            var aid = (BandsAid)(object)access;
            // Sixteen bands, all at -10.0.
            aid.Bands = Enumerable.Repeat(-10.0, 16).ToList();
            DependencyResolver.Resolve(new object[] { service }, new object[] { access, DispatchProxy.Create<ITinnitusFeature, NoFeature>() });

            // Mutes bands at indices 2 and 5.
            await service.MuteTinnitusStimulusBandsAsync(new[] { 2, 5 });

            // Checks the exact order: one read, one write, one commit; a second read or a missing
            // commit fails.
            Assert.Equal(new[] { "ReadValuesAsync", "WriteValues", "CommitWritesAsync" }, aid.Calls.Select(c => c.Name));
            // Calls[1] is WriteValues, and its argument must hold exactly one entry.
            var written = ((DigitalInstrumentValues)aid.Calls[1].Args[0]).Single();
            Assert.Equal(new ParameterIdentifier("LiveControl", "TinnitusTherapySubBandShaping"), written.Key);
            // Doubles are read but ints are expected written: -10 everywhere except -127 at
            // indices 2 and 5.
            Assert.Equal(Enumerable.Range(0, 16).Select(i => i == 2 || i == 5 ? -127 : -10), (IEnumerable<int>)written.Value);
        }

        [Fact]
        public void SelfCheckGradeReadsTheAidsGradeNumbers()
        {
            // Grades "1" to "3" give 0, 50 and 100 percent; "0" gives -1.
            Assert.Equal(0, "1".ToSelfCheckGrade().ToPercent());
            Assert.Equal(50, "2".ToSelfCheckGrade().ToPercent());
            Assert.Equal(100, "3".ToSelfCheckGrade().ToPercent());
            Assert.Equal(-1, "0".ToSelfCheckGrade().ToPercent());
        }

        // ANSI test: merging the shipping settings into a saved aid state keeps the saved values and gains the missing ones,
        // and leaves the shipping state as it was.
        [Fact]
        public void MergingAnAidStateKeepsItsValuesAndLeavesTheOtherStateAsItWas()
        {
            var gain = new ParameterIdentifier("Memory1", "Gain");
            var ocl = new ParameterIdentifier("Memory1", "OclThreshold");
            var aidState = new VirtualFittingAidState(new ReadOnlyModeledInstrumentValues { [gain] = 10 });
            var shipSettings = new VirtualFittingAidState(new ReadOnlyModeledInstrumentValues { [gain] = 0, [ocl] = 5 });

            // Gain is in both states (10 against 0) and the OCL threshold only in the shipping
            // settings, so each identifier checks one rule.
            aidState.AddIfNotPresent(shipSettings);

            Assert.Equal(10, aidState.ToReadOnlyModeledInstrumentValues()[gain]);
            Assert.Equal(5, aidState.ToReadOnlyModeledInstrumentValues()[ocl]);
            // Reading the shipping state after the merge shows it did not take the saved 10.
            Assert.Equal(0, shipSettings.ToReadOnlyModeledInstrumentValues()[gain]);
        }

        /// <summary>
        /// Answers each member by name (a property by its getter, get_X; a generic method first by Name&lt;TypeArgument&gt;) from
        /// Values, else with the default; a setter with no answer of its own keeps its value for the getter.
        /// </summary>
        public class Answers : DispatchProxy
        {
            /// <summary>
            /// Keys are member names such as get_X or Name&lt;T&gt;; setters without their own
            /// answer also add get_ entries at run time.
            /// </summary>
            public Dictionary<string, Func<object[], object>> Values { get; } = new();

            /// <summary>
            /// Assigning by indexer means a later tuple for the same member replaces an earlier
            /// one.
            /// </summary>
            public static T Create<T>(params (string Member, Func<object[], object> Answer)[] answers)
            {
                var proxy = DispatchProxy.Create<T, Answers>();
                foreach (var answer in answers)
                {
                    ((Answers)(object)proxy).Values[answer.Member] = answer.Answer;
                }

                return proxy;
            }

            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                // Only the first type argument's short Name is used: a call M<string>() looks for
                // "M<String>", then falls back to "M"; overloads sharing a name share one answer.
                if ((targetMethod.IsGenericMethod && Values.TryGetValue($"{targetMethod.Name}<{targetMethod.GetGenericArguments()[0].Name}>", out var answer))
                    || Values.TryGetValue(targetMethod.Name, out answer))
                {
                    // The delegate receives the raw argument array.
                    return answer(args);
                }

                if (targetMethod.Name.StartsWith("set_"))
                {
                    var value = args[0];
                    // For example set_Position(5) makes get_Position return 5 until the next set;
                    // a setter with its own answer returns above and stores nothing.
                    Values["get_" + targetMethod.Name.Substring(4)] = _ => value;
                    return null;
                }

                // Value-type returns get their default (0, false, the zero enum value); void and
                // every reference type, Task included, get null, so an async member without an
                // answer hands back a null task.
                return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
            }
        }

        /// <summary>
        /// Supplies configuration, firmware version, features, service data and a logger; the
        /// remaining arguments are null.
        /// </summary>
        private static FittingServiceFactoryContext Context(IHearingAidConfiguration configuration, FirmwareConfigurationVersion version,
            IEnumerable<PRINOZO.VirtualFitting.Features.Framework.IFeature> features, IReadOnlyDictionary<string, ServiceData> serviceData) =>
            new FittingServiceFactoryContext(configuration, version, null, null, null,
                Array.Empty<PRINOZO.VirtualFitting.Services.Framework.IVirtualFittingService>(), features, serviceData, null, PRINOZO.Common.Logging.Logger.Common(), null);

        /// <summary>
        /// Implements both provider interfaces so one object fills both
        /// VentAlgorithmCandidateService arguments.
        /// </summary>
        private class MeasuredData : IVentRecommendationDataProvider, IVentRecommendationMachineLearningDataProvider
        {
            // Two candidate vent sizes; the second weighs channel n by n, so it predicts the larger vent effect.
            public IReadOnlyList<IReadOnlyList<double>> PredictionModelValues { get; } =
                Enumerable.Range(0, 21).Select(row => (IReadOnlyList<double>)new double[] { 1, row }).ToList();

            /// <summary>
            /// Two biases, as each model row has two values.
            /// </summary>
            public IReadOnlyList<double> PredictionModelBiasValues { get; } = new double[] { 10, -10 };

            /// <summary>
            /// A one-sample zero signal; the coherence function in the test ignores it.
            /// </summary>
            public Task<IReadOnlyList<double>> GetFeedbackCancellerStimulusAsync() => Task.FromResult<IReadOnlyList<double>>(new double[1]);

            public Task<IReadOnlyList<double>> GetMicrophoneResponseToFeedbackCancellerStimulusAsync() => Task.FromResult<IReadOnlyList<double>>(new double[1]);

            /// <summary>
            /// Twenty-six gains, 100 to 125, on the WOLA channel centres with endpoints.
            /// </summary>
            public Spectrum GetMaxStableGain() => new Spectrum(Enumerable.Range(100, 26).Select(i => (double)i), SpectrumDefinition.WolaChannelCentersWithEndpoints);
        }

        [Fact]
        public async Task VentRecommendationPicksTheLargestPredictedVentEffectAndKnowsWhenTheAidAlreadyUsesIt()
        {
            // Captured by the getter's lambda, so setting it to 0 later changes what the
            // sub-feature reports without rebuilding anything.
            var ventVectorIndex = 1;
            var optimization = Answers.Create<IAcousticModelOptimizationV1SubFeature>(("get_IsMeasuredVentCorrectionEnabled", _ => true), ("get_MeasuredVentVectorIndex", _ => ventVectorIndex));
            var feature = Answers.Create<IMeasuredRealEarDataFeature>(("get_SupportedAcousticModelOptimizationType", _ => AcousticModelOptimizationType.Custom),
                                                                        ("get_AcousticModelOptimizationSubFeature", _ => optimization));
            var configuration = Answers.Create<IHearingAidConfiguration>(("get_Side", _ => Side.Left), ("get_Style", _ => Style.RIC312));
            var context = Context(configuration, new FirmwareConfigurationVersion(20, 1, 1, 1, 0), new[] { feature }, null);
            var factory = new VentRecommendationServiceFactory();
            // The factory must accept this context before a component is created.
            Assert.True(factory.IsComponentSupportedFor(context));
            var service = (IVentRecommendationService)factory.CreateComponent(context);
            DependencyResolver.Resolve(new object[] { service }, new object[] { feature, configuration });
            var data = new MeasuredData();
            // Returns 2048 values of 0.25 whatever the stimulus and response.
            CoherenceCalculationFunction coherence = (stimulus, response) => Enumerable.Repeat(0.25, 2048).ToList();

            var optimized = await service.DetermineVentOutRecommendationOnThisSideAsync(new VentAlgorithmCandidateService(data, data), coherence);
            ventVectorIndex = 0;
            // Same candidates as before; only the index the aid reports has changed.
            var notOptimized = await service.DetermineVentOutRecommendationOnThisSideAsync(new VentAlgorithmCandidateService(data, data), coherence);

            // Both runs recommend index 1; it counts as already optimized only while the aid
            // reports that same index.
            Assert.Equal((1, true), (optimized.VentCorrectionVectorIndex, optimized.IsCurrentVentOutModelingAlreadyOptimized));
            Assert.Equal((1, false), (notOptimized.VentCorrectionVectorIndex, notOptimized.IsCurrentVentOutModelingAlreadyOptimized));

            // The shipped (empty) model of the aid's style predicts no vent effect: no recommendation, the side the caller skips.
            Assert.Null(await service.DetermineVentOutRecommendationOnThisSideAsync(null, coherence));
        }

        [Fact]
        public void AppleChangeNotificationRaisesTheProgramVersionOnlyWhenMemoriesAreEnabledOrDisabled()
        {
            var version = new ParameterIdentifier("HIP_ProgramDataVersion");
            var context = Context(null, new FirmwareConfigurationVersion(8, 1, 1, 1, 0), Array.Empty<PRINOZO.VirtualFitting.Features.Framework.IFeature>(),
                new Dictionary<string, ServiceData> { ["AppleChangeNotificationParameterTransformingService"] = new ServiceData() });
            var factory = new AppleChangeNotificationParameterTransformingServiceFactory();
            Assert.True(factory.IsComponentSupportedFor(context));
            var service = (IParameterTransformingFittingService)factory.CreateComponent(context);
            // The aid lists the version parameter as available and reads it as 6.
            var access = Answers.Create<IDigitalParameterAccess>(("get_AvailableSimpleParameterNames", _ => new[] { version }),
                                                                 ("ReadValues", args => new DigitalInstrumentValues { [version] = 6 }));
            DependencyResolver.Resolve(new object[] { service }, new object[] { access });

            // Enabling memory 2 is the change that should raise the version.
            var memoryEnabled = service.TransformParameters(new ReadOnlyModeledInstrumentValues { [new ParameterIdentifier("MemoryEnable", 2)] = true });
            // A gain change on memory 2 should leave the version out of the result.
            var gainChanged = service.TransformParameters(new ReadOnlyModeledInstrumentValues { [new ParameterIdentifier("GTK1", 2)] = 3 });

            // Two entries, one of them the version raised from 6 to 7.
            Assert.Equal(2, memoryEnabled.Count);
            Assert.Equal(7, memoryEnabled[version]);
            Assert.False(gainChanged.ContainsKey(version));
        }

        // Fitting: the tinnitus match of an aid without preset linking (an optional feature) and of a patient with no audiogram
        // for the side falls back to a quarter of each band's range, as the canned noises do, instead of a crash.
        [Fact]
        public void TinnitusAudiogramShapedMatchWithoutPresetLinkingOrAudiogramSetsAQuarterOfTheRange()
        {
            // Gathers every set_Position on the band adjustments, in call order.
            var positions = new List<int>();
            // All four bands share this map of 30 positions: a quarter of 30 is 7.5, and the
            // assertion expects 8.
            var map = Answers.Create<IPositionMap<int>>(("get_Count", _ => 30));
            var bands = Enumerable.Range(0, 4).Select(_ => Answers.Create<IAdjustment<int>>(("get_PositionMap", _ => map),
                ("set_Position", args => { positions.Add((int)args[0]); return null; }))).ToList();
            var mode = Answers.Create<IAdjustment<TinnitusStimulusMode>>(("get_Position", _ => TinnitusStimulusMode.AudiogramShaped));
            var preset = Answers.Create<ITinnitusFeaturePreset>(("get_TinnitusStimulusMode", _ => mode), ("get_Bands", _ => bands));
            // get_Item answers for any index, so every preset lookup gets this same preset.
            var presets = Answers.Create<IFeaturePresetCollection<ITinnitusFeaturePreset>>(("get_Item", _ => preset));
            var side = Answers.Create<IAdjustment<HearingAidSide>>(("get_Position", _ => HearingAidSide.Left));
            var service = new TinnitusTargetMatchService(Answers.Create<ITinnitusAudiogramShapedTarget>(), Answers.Create<ITinnitusCustomStimulusValidation>(),
                PRINOZO.Common.Logging.Logger.Common(), false);
            // The three dependencies go straight into private fields; the patient information
            // proxy answers every member with null or a default, so any audiogram it is asked for
            // is null.
            foreach (var (field, value) in new (string, object)[] { ("_tinnitusFeature", Answers.Create<ITinnitusFeature>(("get_FeaturePresets", _ => presets))),
                         ("_fittingConfigurationFeature", Answers.Create<IFittingConfigurationFeature>(("get_Side", _ => side))),
                         ("_patientInformationFeature", Answers.Create<IPatientInformationFeature>()) })
            {
                // GetField returns null for a name the service does not declare, and SetValue then
                // throws, so these names must match its fields exactly.
                typeof(TinnitusTargetMatchService).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(service, value);
            }

            service.MatchTinnitusBandsUsingAudiogram(1);

            // One position set per band, four bands.
            Assert.Equal(new[] { 8, 8, 8, 8 }, positions);
        }

        // Fitting: a soft-gain offset of a stateless environment stops at the channel's maximum gain (40 dB), though the
        // compression ratio alone would let the soft gain reach 43.3 dB.
        [Fact]
        public void MecoSoftGainOffsetStaysWithinTheChannelsMaximumGain()
        {
            ParameterIdentifier Id(string name) => new ParameterIdentifier(name);
            // Maps the three kneepoint and three gain identifiers to short names the values below
            // use.
            var ids = Answers.Create<IMecoControlsParameterIdentifierProvider>(("get_ThresholdKneepoint1Parameter", _ => Id("TK1")),
                ("get_ThresholdKneepoint2Parameter", _ => Id("TK2")), ("get_ThresholdKneepoint3Parameter", _ => Id("TK3")),
                ("get_GainAtThresholdKneepoint1Parameter", _ => Id("G1")), ("get_GainAtThresholdKneepoint2Parameter", _ => Id("G2")),
                ("get_GainAtThresholdKneepoint3Parameter", _ => Id("G3")));
            // One channel with kneepoints at 40, 60 and 80 and gains of 36, 30 and 24 at them.
            var values = new DigitalInstrumentValues
            {
                [Id("TK1")] = new List<double> { 40 }, [Id("TK2")] = new List<double> { 60 }, [Id("TK3")] = new List<double> { 80 },
                [Id("G1")] = new List<double> { 36 }, [Id("G2")] = new List<double> { 30 }, [Id("G3")] = new List<double> { 24 },
            };
            // A single product channel, index 0, on firmware channel 0.
            var channel = Answers.Create<IProductChannel>(("get_Index", _ => 0), ("get_FirmwareChannelIndexes", _ => new[] { 0 }));
            var channels = Answers.Create<IChannelConfiguration>(("get_MecoProductChannels", _ => new[] { channel }));
            // Gain positions 0 to 20.
            var gainsMap = Answers.Create<IPositionMap<int>>(("get_OrderedPositions", _ => Enumerable.Range(0, 21).ToList()));
            // The final array holds 40.0 for the single channel; G1 is expected to end at exactly
            // that value.
            var rules = new MecoGainCompressionRules(gainsMap, 2, 3, values, ids, channels, new[] { 40.0 });

            // Only the soft gain gets an offset, 10; every other category is 0.
            rules.ApplyMecoChanges(new Dictionary<MecoGainOffsetCategory, int[]>
            {
                [MecoGainOffsetCategory.AllGains] = new[] { 0 }, [MecoGainOffsetCategory.SoftGain] = new[] { 10 },
                [MecoGainOffsetCategory.ModerateGain] = new[] { 0 }, [MecoGainOffsetCategory.LoudGain] = new[] { 0 },
            }.ToReadOnlyDictionary());

            // The values dictionary is changed in place: G1 rises from 36 to 40 while G2 and G3
            // stay at 30 and 24.
            Assert.Equal(new[] { 40.0, 30, 24 }, new[] { "G1", "G2", "G3" }.Select(name => ((List<double>)values[Id(name)])[0]));
        }
    }
}
