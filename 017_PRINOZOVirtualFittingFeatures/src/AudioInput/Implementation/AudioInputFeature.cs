/*
 * Builds the audio-input feature's adjustments from optional position maps and, once dependencies
 * are injected, wires rules that link them to environment presets, user controls and the automatic
 * telephone-response event. The constructor creates the GMR memory-index, telephone-response
 * event, GMRActiveE2E and release-time adjustments only for maps that are supplied, so each may
 * stay null. OnDependenciesResolved must run before the Update methods, because it fills the
 * per-environment rule dictionary and creates the two rule objects those methods check for. After
 * that, position, intent and ear-to-ear change events re-apply the rules, and the Update methods
 * replay them on request. Shaping-vector calls pass straight through to the injected calculator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AudioInput.Implementation.Rules;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.UserControls;

namespace PRINOZO.VirtualFitting.Features.AudioInput.Implementation
{
    public class AudioInputFeature : FeatureWithPresetsBase<IAudioInputFeaturePreset>, IAudioInputFeature, IDependencyResolutionListener, IAudioInputAccess
    {
        private readonly IIndexedAdjustment<int> _gmrMemoryIndexAdjustment;
        private readonly IIndexedAdjustment<AutomaticTelephoneResponseEvent> _automaticTelephoneResponseEvent;
        public IAdjustment<bool> GMRActiveE2E { get; }
        public IAdjustment<TelephoneReleaseTime> TelephoneReleaseTime { get; }

        /// <summary>
        /// Keyed by environment preset index, one rule per preset; filled only in
        /// OnDependenciesResolved and read back by UpdateGiantMagnetoResistanceState.
        /// </summary>
        private IDictionary<int, IAdjustmentPositionDependencyRule<EnvironmentName, int>> _gmrDependsOnEnvironmentRules =
            new Dictionary<int, IAdjustmentPositionDependencyRule<EnvironmentName, int>>();

        private UpdateGMRActiveE2ERule _updateGMRActiveE2ERule;
        private AutomaticTelephoneResponseEventDependsGmrMemoryIndexRule _automaticTelephoneResponseEventDependsGmrMemoryIndexRule;

        /// <summary>
        /// Stays at the int default of 0 unless the constructor's isPiccolo branch sets it.
        /// </summary>
        private readonly int _automaticTelephoneResponseEventPreferredIndex;

        [SubMembersNeedDependencies]
        private readonly IStreamingInputShapingVectorCalculator _streamShapingVectorCalculator;

        [NeedsDependency(Required = false)]
        private readonly ICrosFeature _crosFeature;

        [NeedsDependency(Required = false)]
        private readonly IUserControlsFeature _userControlsFeature;

        [NeedsDependency(Required = false)]
        private readonly IEnvironmentsFeature _environmentsFeature;

        [NeedsDependency]
        private readonly IPresetConfiguration _presetConfiguration;

        public AudioInputFeature(IEnumerable<IAudioInputFeaturePreset> featurePresets, IPositionMap<int> gmrMemoryIndexPosMap,
            IPositionMap<AutomaticTelephoneResponseEvent> automaticTelephoneResponseEventPosMap,
            IPositionMap<TelephoneReleaseTime> telephoneResponseTimePosMap, IAdjustmentFactory adjustmentFactory,
            IPositionMapFactory positionMapFactory, IPresetConfiguration presetConfiguration,
            Logger logger, IStreamingInputShapingVectorCalculator streamShapingVectorCalculator, bool isPiccolo)
            : base(featurePresets)
        {
            _streamShapingVectorCalculator = streamShapingVectorCalculator;
            _presetConfiguration = presetConfiguration;
            // The stream-shaping calculator and preset configuration are stored before this check,
            // so only the factory itself is validated here.
            adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));

            var categorizedLogger = logger.BindCategory(nameof(AudioInputFeature));

            // Each adjustment exists only if its position map was given; later methods test for
            // null before using it.
            if (gmrMemoryIndexPosMap != null)
            {
                _gmrMemoryIndexAdjustment = adjustmentFactory.CreateAdjustment<int>(gmrMemoryIndexPosMap, nameof(IAudioInputFeature),
                    nameof(_gmrMemoryIndexAdjustment), logger: categorizedLogger);
            }

            if (automaticTelephoneResponseEventPosMap != null)
            {
                IPositionMap<AutomaticTelephoneResponseEvent> finalAutomaticTelephoneResponseEventPosMap =
                    automaticTelephoneResponseEventPosMap;

                // The custom best-position function is used only for isPiccolo devices whose map
                // has more than one value per item; otherwise the map is used unchanged.
                if (isPiccolo && automaticTelephoneResponseEventPosMap.NumberOfValuesPerItem > 1)
                {
                    var gmrActiveParamId = new ParameterIdentifier("NormalLocalUiFeatureMap", "GmrFeatureIdGmrActive");
                    _automaticTelephoneResponseEventPreferredIndex =
                        automaticTelephoneResponseEventPosMap.GetParameterIndex(gmrActiveParamId.Name, gmrActiveParamId.Context);

                    // Best-position lookup matches string parameter values only and filters on the
                    // parameter index found above, so a search is narrowed by that one parameter.
                    var findBestPositionFunction = new FindBestPositionFunctionBuilder<AutomaticTelephoneResponseEvent>()
                        .WithStringMatchingOption(BestPositionStringMatchingOption.MatchingStringParameterValuesOnly)
                        .AddParameterIndexComparisonFilter(_automaticTelephoneResponseEventPreferredIndex)
                        .Build();

                    finalAutomaticTelephoneResponseEventPosMap = positionMapFactory.OverrideFindBestPositionBehavior(
                        automaticTelephoneResponseEventPosMap, findBestPositionFunction.FindBestPosition);
                }

                _automaticTelephoneResponseEvent = adjustmentFactory.CreateAdjustment<AutomaticTelephoneResponseEvent>(
                    finalAutomaticTelephoneResponseEventPosMap,
                    nameof(IAudioInputFeature), nameof(_automaticTelephoneResponseEvent), logger: categorizedLogger);

                // Both positions have empty value lists, so this map only gives the bool
                // adjustment two positions. It is built in the same block as the
                // telephone-response event, so GMRActiveE2E is non-null exactly when
                // _automaticTelephoneResponseEvent is.
                var gmrPosMap = new PositionMap<bool>(new Dictionary<bool, IPositionItem>
                {
                    { false, new PositionItem(Enumerable.Empty<object>()) },
                    { true, new PositionItem(Enumerable.Empty<object>()) }
                });
                GMRActiveE2E = adjustmentFactory.CreateAdjustment(gmrPosMap, nameof(IAudioInputFeature), nameof(GMRActiveE2E),
                    logger: categorizedLogger);
            }

            if (telephoneResponseTimePosMap != null)
            {
                TelephoneReleaseTime = adjustmentFactory.CreateAdjustment(telephoneResponseTimePosMap,
                    nameof(IAudioInputFeature), nameof(TelephoneReleaseTime), logger: categorizedLogger);
            }
        }

        public void OnDependenciesResolved()
        {
            // Needs both the environments feature and the memory-index adjustment; without either,
            // the dictionary stays empty.
            if (_environmentsFeature != null && _gmrMemoryIndexAdjustment != null)
            {
                foreach (var environmentsFeaturePreset in _environmentsFeature.FeaturePresets)
                {
                    var gmrDependsOnEnvironmentRule = new GmrMemoryIndexDependsOnEnvironment(environmentsFeaturePreset.PresetIndex);
                    _gmrMemoryIndexAdjustment.DependsOn(environmentsFeaturePreset.Environment, gmrDependsOnEnvironmentRule);
                    // Dictionary.Add throws on a repeated preset index, so two presets sharing an
                    // index, or a second call of this method, would fail here.
                    _gmrDependsOnEnvironmentRules.Add(environmentsFeaturePreset.PresetIndex, gmrDependsOnEnvironmentRule);
                }
            }


            // Both Register methods return early when a piece they need is missing, so either rule
            // field may remain null.
            RegisterAutomaticTelephoneResponseEventDependsGmrMemoryIndexRule();
            RegisterGMRActiveE2ERules();
        }

        private void RegisterAutomaticTelephoneResponseEventDependsGmrMemoryIndexRule()
        {
            // GMRActiveE2E is not tested here because it is always created together with
            // _automaticTelephoneResponseEvent, which is.
            if (_userControlsFeature == null ||
                _automaticTelephoneResponseEvent == null ||
                _gmrMemoryIndexAdjustment == null)
            {
                return;
            }

            // _crosFeature is marked Required = false; GetCrosDeviceType reports None for a
            // missing one.
            _automaticTelephoneResponseEventDependsGmrMemoryIndexRule = new AutomaticTelephoneResponseEventDependsGmrMemoryIndexRule(
                _crosFeature.GetCrosDeviceType(), _userControlsFeature, _automaticTelephoneResponseEvent, _gmrMemoryIndexAdjustment,
                GMRActiveE2E);

            // Three sources re-apply the same rule: the memory index, the ear-to-ear adjustment
            // and GMRActiveE2E. Each passes its deserializing flag on to the rule.
            _gmrMemoryIndexAdjustment.PositionChanged += (sender, args) =>
            {
                _automaticTelephoneResponseEventDependsGmrMemoryIndexRule.Apply(args.IsDeserializing);
            };

            _userControlsFeature.EarToEarAdjustmentChanged += (sender, args) =>
            {
                _automaticTelephoneResponseEventDependsGmrMemoryIndexRule.Apply(args.IsDeserializing);
            };

            GMRActiveE2E.PositionChanged += (sender, args) =>
            {
                _automaticTelephoneResponseEventDependsGmrMemoryIndexRule.Apply(args.IsDeserializing);
            };
        }

        private void RegisterGMRActiveE2ERules()
        {
            // A non-null GMRActiveE2E also implies a non-null _automaticTelephoneResponseEvent,
            // since both come from the same constructor block.
            if (GMRActiveE2E == null || _userControlsFeature == null || _environmentsFeature == null)
            {
                return;
            }

            _updateGMRActiveE2ERule = new UpdateGMRActiveE2ERule(this, _automaticTelephoneResponseEvent, _userControlsFeature,
                _crosFeature.GetCrosDeviceType(), _environmentsFeature);

            // An intent change re-applies the rule with no argument.
            _userControlsFeature.IntentChanged += (sender, args) => { _updateGMRActiveE2ERule.Apply(); };

            _userControlsFeature.EarToEarAdjustmentChanged += (sender, args) =>
            {
                // The flag is true only when the changed ear-to-ear adjustment's new position maps
                // to the E2E function type; e.g. a change to any other function passes false.
                _updateGMRActiveE2ERule.Apply(args.ChangedAdjustment.Position.ToUserControlFunctionType() ==
                                              UserControlFunctionType.E2E);
            };

            // Presets without an ear-to-ear phone streaming mode adjustment are skipped.
            foreach (var audioInputFeaturePreset in FeaturePresets.Where(x => x.Ear2EarPhoneStreamingMode != null))
            {
                audioInputFeaturePreset.Ear2EarPhoneStreamingMode.PositionChanged += (sender, args) =>
                {
                    _updateGMRActiveE2ERule.Apply();
                };
            }

            foreach (var environmentsFeaturePreset in _environmentsFeature.FeaturePresets)
            {
                environmentsFeaturePreset.Environment.PositionChanged += (sender, args) =>
                {
                    // True when the environment moves into or out of an automatic environment; a
                    // change between two non-automatic environments passes false.
                    _updateGMRActiveE2ERule.Apply(args.NewPosition.IsAutomaticEnvironment ||
                                                  args.OldPosition.IsAutomaticEnvironment);
                };
            }
        }

        public void UpdateAutomaticTelephoneResponseEventState()
        {
            // Both rules existing implies _environmentsFeature is non-null, because
            // _updateGMRActiveE2ERule is only created when it is.
            if (_updateGMRActiveE2ERule == null || _automaticTelephoneResponseEventDependsGmrMemoryIndexRule == null)
            {
                return;
            }

            // Replays the GMRActiveE2E rule once per environment preset, each time flagging
            // whether that preset is currently automatic, then re-applies the telephone-response
            // rule once.
            foreach (var environmentsFeaturePreset in _environmentsFeature.FeaturePresets)
            {
                _updateGMRActiveE2ERule.Apply(environmentsFeaturePreset.Environment.Position.IsAutomaticEnvironment);
            }

            _automaticTelephoneResponseEventDependsGmrMemoryIndexRule.Apply();
        }

        public void UpdateGiantMagnetoResistanceState(bool forceStateOff)
        {
            if (_gmrMemoryIndexAdjustment == null)
            {
                return;
            }

            // Forcing off sets the index and returns before any environment rule is replayed.
            if (forceStateOff)
            {
                _gmrMemoryIndexAdjustment.Position = 0;
                return;
            }

            // Without an environments feature there are no environment rules to replay.
            if (_environmentsFeature == null)
            {
                return;
            }

            // Disabled environments are skipped. The lookup below expects OnDependenciesResolved
            // to have added a rule for each preset index; a missing key makes the indexer throw
            // KeyNotFoundException.
            foreach (var environmentsFeaturePreset in _environmentsFeature.FeaturePresets)
            {
                if (environmentsFeaturePreset.Environment.Enabled)
                {
                    // Old and new position are both the current environment, so the rule
                    // recomputes the memory index as if the environment had just been set to its
                    // present value.
                    _gmrDependsOnEnvironmentRules[environmentsFeaturePreset.PresetIndex].Apply(environmentsFeaturePreset.Environment,
                        new PositionChangedEventArgs<EnvironmentName>(
                            environmentsFeaturePreset.Environment.Position,
                            environmentsFeaturePreset.Environment.Position, false),
                        _gmrMemoryIndexAdjustment);
                }
            }
        }

        /// <summary>
        /// The four shaping-vector members below hand the call and its vector to the calculator
        /// unchanged.
        /// </summary>
        public IReadOnlyList<double> GetMicShapingVector()
        {
            return _streamShapingVectorCalculator.GetMicShapingVector();
        }

        public void SetMicShapingVector(IReadOnlyList<double> micShapingVector)
        {
            _streamShapingVectorCalculator.SetMicShapingVector(micShapingVector);
        }

        public IReadOnlyList<double> GetStreamShapingVector()
        {
            return _streamShapingVectorCalculator.GetStreamShapingVector();
        }

        public void SetStreamShapingVector(IReadOnlyList<double> streamShapingVector)
        {
            _streamShapingVectorCalculator.SetStreamShapingVector(streamShapingVector);
        }
    }
}
