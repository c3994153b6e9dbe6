/*
 * Keeps a hearing aid's indicators, both the feature-level ones and those of each preset, and
 * wires the rules that keep their adjustments consistent. The constructor groups the indicators.
 * When dependencies resolve, the class builds a default-level calculator if patient, fitting and
 * hearing-aid data are all present. It then subscribes rules to adjustment PositionChanged and
 * deserialization events. When the other side's dependencies resolve, each indicator that exists
 * on both sides has its style, frequency, phrase and pre-cue linked to the other side's match, and
 * each disposable link is kept so that a binaural disconnect can drop it. Preset-movement and
 * session-connect transactions set flags that the mirror rules and the deserialization handler
 * read back from this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess.VoiceIndicatorLanguage;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.Accessories;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.MirrorChangesSuppression;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.Features.TouchToneOnDemand;
using PRINOZO.VirtualFitting.Features.UserControls;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation
{
    /// <summary>
    /// Subclasses supply the maximum tone level per indicator, the transmitter indicator lookup and
    /// whether input-referred speech indicators are supported. They can hook in through the virtual
    /// register and after-resolution methods, which run in the fixed order set by the two
    /// OnDependenciesResolved methods.
    /// </summary>
    public abstract class IndicatorsFeatureBase : FeatureWithPresetsBase<IIndicatorsFeaturePreset>, IIndicatorsFeatureInternal, IPresetMovementListener, IIndicatorPhraseChanging, ISpeechLanguageDownloadListener, IBinauralDependencyResolutionListener, IDependencyResolutionListener, IMatrixChangeListener, ISessionConnectListener
    {
        /// <summary>
        /// Phrase mirror rules of memory-change indicators, keyed by preset index; the indexer
        /// assignment keeps only the last rule per preset. The map is emptied on binaural
        /// disconnect.
        /// </summary>
        private readonly IDictionary<int,IndicatorPhraseMirrorOrSetDefaultRule> _indicatorPhraseMirrorRules = new Dictionary<int, IndicatorPhraseMirrorOrSetDefaultRule>();
        /// <summary>
        /// Style mirror rules keyed by indicator event and preset index (null preset for
        /// feature-level indicators). Entries are added with Dictionary.Add, so a key must be
        /// registered only once between disconnects, or Add throws ArgumentException.
        /// </summary>
        private readonly IDictionary<IndicatorKey, IIndicatorStyleMirrorRule> _indicatorStyleMirrorRules = new Dictionary<IndicatorKey, IIndicatorStyleMirrorRule>();
        /// <summary>
        /// Disposables returned by DependsOn for every binaural link; disposing them is how
        /// OnBinauralDisconnectReferences removes the links before the next pairing.
        /// </summary>
        protected readonly IList<IDisposable> BinauralAdjustmentDependencies = new List<IDisposable>();
        /// <summary>
        /// Dependencies marked Required = false may stay null, so most of the code below checks
        /// them for null before use.
        /// </summary>
        [NeedsDependency(Required = false)] protected readonly IPatientInformationFeature _patientInformationFeature;
        [NeedsDependency(Required = false)] protected readonly IFittingConfigurationFeature _fittingConfigurationFeature;
        [NeedsDependency(Required = false)] protected readonly IHearingAidConfiguration _hearingAidConfiguration;
        [NeedsDependency(Required = false)] protected readonly IAccessoriesFeature _accessoriesFeature;
        [NeedsDependency(Required = false)] private readonly ITouchToneOnDemandFeature _touchToneOnDemandFeature;
        [NeedsDependency(Required = false)] protected readonly ICrosFeature _crosFeature;
        [NeedsDependency(Required = false)] protected readonly IModelInputReceiverData _receiverData;
        [NeedsDependency(Required = false)] protected readonly IModelInputAcousticPlumbingData _acousticPlumbingData;
        [NeedsDependency(Required = false)] protected readonly IDeserializationNotifier _deserializationNotifier;
        [NeedsDependency(Required = false)] protected readonly IEnvironmentsFeature _environmentsFeature;
        [NeedsDependency(Required = false)] protected readonly ITinnitusFeature TinnitusFeature;
        [NeedsDependency(Required = false)] protected readonly IUserControlsFeature UserControlsFeature;
        /// <summary>
        /// Binaural dependencies are filled from the other hearing aid and stay null when there is
        /// no partner side.
        /// </summary>
        [NeedsBinauralDependency(Required = false)] protected readonly IUserControlsFeature OtherSideUserControlsFeature;
        [NeedsDependency] protected readonly Framework.MirrorChangesSuppression.IMirrorChangesSuppressor MirrorChangesSuppressor;
        [NeedsBinauralDependency(Required = false)] protected readonly IIndicatorsFeature OtherSideIndicatorsFeature;
        [NeedsBinauralDependency(Required = false)] protected readonly IEnvironmentsFeature _otherSideEnvironmentsFeature;
        [NeedsBinauralDependency(Required = false)] protected readonly IPatientInformationFeature _otherSidePatientInformationFeature;

        /// <summary>
        /// Created only when patient information, fitting configuration and hearing aid
        /// configuration are all resolved; otherwise GetDefaultLevels returns null and the
        /// cache-clearing handlers do nothing.
        /// </summary>
        private IndicatorDefaultLevelCalculator _defaultLevelCalculator;

        /// <summary>
        /// Created only when receiver data and a deserialization notifier exist; AfterMatrixChanged
        /// skips it while it is null.
        /// </summary>
        private SetIndicatorLevelRangeRule _setIndicatorLevelRangeRule;
        /// <summary>
        /// Built at most once; the null check in RegisterPreCueEnabledRules stops a second set of
        /// handlers being attached.
        /// </summary>
        private EnablePreCueIndicatorRule _enablePreCueIndicatorRule;

        /// <summary>
        /// Counts DeserializationCompleted notifications, so the handler can treat the first two as
        /// the initial load.
        /// </summary>
        private int _deserializationCount;

        [SubMembersNeedDependencies]
        public IReadOnlyDictionary<IndicatorEvent, IIndicator> Indicators { get; }

        /// <summary>
        /// Feature-level indicators first, then every preset's indicators in preset order, rebuilt
        /// lazily on each enumeration.
        /// </summary>
        public IEnumerable<IIndicator> AllIndicators => Indicators.Values.Concat(FeaturePresets.SelectMany(x => x.Indicators.Values));

        public IDictionary<IndicatorKey, IIndicator> AllIndicatorsWithIndicatorKeys
        {
            get
            {
                // Each indicator is paired with its preset index (null at feature level), so
                // T2Wake at feature level becomes key (T2Wake, null) and in preset 1 becomes
                // (T2Wake, 1). ToDictionary throws if two indicators of one level share a type.
                return Indicators.Values
                    .Select(x => new Tuple<IIndicator, int?>(x, null))
                    .Concat(FeaturePresets.SelectMany(x => x.Indicators.Values
                        .Select(i => new Tuple<IIndicator, int?>(i, x.PresetIndex))))
                    .ToDictionary(x => new IndicatorKey(x.Item1.IndicatorType, x.Item2), x => x.Item1);
            }
        }

        /// <summary>
        /// Holds only the group ids that at least one indicator belongs to; built in the
        /// constructor.
        /// </summary>
        public Dictionary<IndicatorGroupId, IIndicatorGroup> IndicatorGroups { get; protected set; }

        protected abstract void OnDependenciesResolvedInBase();
        protected abstract int GetMaxToneLevel(IIndicator indicator, int? presetIndex);
        public abstract IIndicator GetTransmitterIndicator(IndicatorEvent indicator);
        public IAdjustment<IndicatorSpeechLanguage> SpeechLanguageAdjustment { get; }
        public event EventHandler SpeechLanguageDownloadStarted;
        public event EventHandler<LanguageDownloadCompleteEventArgs> SpeechLanguageDownloadComplete;
        /// <summary>
        /// Null unless a subclass overrides it, so callers must expect no volume-control scheme.
        /// </summary>
        public virtual IAdjustment<IndicatorVolumeControlScheme> VolumeControlSchemeAdjustment => null;
        public IAdjustment<bool> AutomaticLevelChangeEnabledAdjustment { get; }

        public virtual IAdjustment<bool> IsLedEnabled => null;

        /// <summary>
        /// Read-only view of the phrase mirror rules for subclasses, reflecting whatever is
        /// registered at the time of the call.
        /// </summary>
        protected PRINOZO.Common.ComponentFramework.ReadOnlyDictionary<int, IndicatorPhraseMirrorOrSetDefaultRule> IndicatorPhraseMirrorRules =>
            _indicatorPhraseMirrorRules?.ToReadOnlyDictionary();

        public abstract bool SupportsInputReferredSpeechIndicators { get; }

        /// <summary>
        /// The base constructor runs first, so FeaturePresets is available when AllIndicators is
        /// enumerated below to build the groups.
        /// </summary>
        protected IndicatorsFeatureBase(IReadOnlyDictionary<IndicatorEvent, IIndicator> indicators,
                                        IAdjustment<IndicatorSpeechLanguage> voiceSetAdjustment,
                                        IFeaturePresetCollection<IIndicatorsFeaturePreset> featurePresets,
                                        IAdjustment<bool> enableAutomaticLevelChangeAdjustment,
                                        FirmwareConfigurationVersion firmwareConfigurationVersion) : base(featurePresets)
        {
            // Checked before AllIndicators reads it in the group loop.
            indicators.ThrowIfNull(nameof(indicators));

            _firmwareConfigurationVersion = firmwareConfigurationVersion.ThrowIfNull(nameof(firmwareConfigurationVersion));
            Indicators = indicators;
            SpeechLanguageAdjustment = voiceSetAdjustment;
            AutomaticLevelChangeEnabledAdjustment = enableAutomaticLevelChangeAdjustment;
            IndicatorGroups = new Dictionary<IndicatorGroupId, IIndicatorGroup>();
            // Walks every IndicatorGroupId value except None and creates a group only if some
            // feature-level or preset indicator reports membership.
            foreach (IndicatorGroupId indicatorGroupId in Enum.GetValues(typeof(IndicatorGroupId)))
            {
                if( indicatorGroupId != IndicatorGroupId.None
                   && AllIndicators.Any(x => x.IsInGroup(indicatorGroupId)) )
                {
                    IndicatorGroups.Add(indicatorGroupId, new IndicatorGroup(this, indicatorGroupId));
                }
            }
        }

        /// <summary>
        /// Rules are registered after the calculator is created, since SetDefaultLevelRule is given
        /// this instance and default levels come from the calculator. The subclass hook runs last,
        /// so it sees every base rule already in place.
        /// </summary>
        public void OnDependenciesResolved()
        {
            if (_patientInformationFeature != null && _fittingConfigurationFeature != null && _hearingAidConfiguration != null)
            {
                _defaultLevelCalculator = new IndicatorDefaultLevelCalculator(this,
                                                                              _patientInformationFeature,
                                                                              _fittingConfigurationFeature,
                                                                              _hearingAidConfiguration,
                                                                              _firmwareConfigurationVersion);
            }

            RegisterSetLevelWhenEnabledRule();
            RegisterT2Rules();
            RegisterTinnitusRules();
            RegisterCrosStreamRules();
            RegisterCrosBalanceRule();
            RegisterEnableFrequencyRules();
            RegisterIndicatorLevelRangeRules();
            RegisterSetLevelWhenIndicatorStyleCategoryChangedRule();
            RegisterPreCueEnabledRules();
            // Default levels are cached in the calculator, so any change to the audiogram, patient
            // age group or fitted side clears the cache and the next lookup recomputes.
            if (_patientInformationFeature != null)
            {
                _patientInformationFeature.AudiogramChanged += AudiogramChanged;
                _patientInformationFeature.PatientAgeGroupChanged += PatientAgeGroupChanged;
            }
            if (_fittingConfigurationFeature != null)
            {
                _fittingConfigurationFeature.Side.PositionChanged += SideChanged;
            }

            // Subscribed once here; the handler counts notifications to tell the initial load from
            // later ones.
            if (_deserializationNotifier != null)
            {
                _deserializationNotifier.DeserializationCompleted += DeserializationNotifier_DeserializationCompleted;
            }

            OnDependenciesResolvedInBase();
        }

        /// <summary>
        /// Runs when the other side is paired. The other side's audiogram also drives the cache, so
        /// it is subscribed and the cache cleared at once.
        /// </summary>
        void IBinauralDependencyResolutionListener.OnDependenciesResolved()
        {
            if (_otherSidePatientInformationFeature != null)
            {
                _otherSidePatientInformationFeature.AudiogramChanged += AudiogramChanged;
                _defaultLevelCalculator?.ClearCache();
            }
            
            // Without the other side's indicators feature no mirror rules are built and
            // OnBinauralDependenciesResolvedInBase is not called.
            if (OtherSideIndicatorsFeature == null)
                return;

            // Feature-level indicators are linked with a null preset index; preset indicators
            // follow below.
            RegisterBinauralSyncRules(Indicators, OtherSideIndicatorsFeature.Indicators, null);
            foreach (var featurePreset in FeaturePresets)
            {
                // Only presets that exist on both sides are linked; for example, preset 3 present
                // only here gets no binaural rules.
                if (OtherSideIndicatorsFeature.FeaturePresets.PresetIndexes
                                              .Contains(featurePreset.PresetIndex))
                {
                    RegisterBinauralSyncRules(featurePreset.Indicators,
                                                  OtherSideIndicatorsFeature.FeaturePresets[featurePreset.PresetIndex]
                                                                          .Indicators,
                                                  featurePreset.PresetIndex);
                }
            }

            RegisterSyncLanguageBinaurallyRule();
            RegisterSyncAutomaticLevelChangeBinaurallyRule();
            OnBinauralDependenciesResolvedInBase();
        }

        private void SideChanged(object sender, PositionChangedEventArgs<HearingAidSide> e)
        {
            _defaultLevelCalculator?.ClearCache();
        }

        private void AudiogramChanged(object sender, AudiogramChangedEventArgs e)
        {
            _defaultLevelCalculator?.ClearCache();
        }

        private void PatientAgeGroupChanged(object sender, EventArgs e)
        {
            _defaultLevelCalculator?.ClearCache();
        }

        /// <summary>
        /// For example, the first notification sets count 1 and runs the initialisation; the second
        /// sets count 2, marks initial deserialization complete and runs it again. From the third
        /// on, it runs only while a session connect is in progress.
        /// </summary>
        private void DeserializationNotifier_DeserializationCompleted(object sender, EventArgs e)
        {
            _deserializationCount++;
            if (_deserializationCount <= 2 || IsSessionConnectInProgress)
            {
                if (_deserializationCount == 2)
                {
                    IsInitialDeserializationCompleted = true;
                }

                // OfType skips any group not of the concrete IndicatorGroup type, and the HaulMode
                // group is excluded from initial tone and speech levels.
                foreach (var group in IndicatorGroups.Values.OfType<IndicatorGroup>()
                                                     .Where(x => x.IndicatorGroupId != IndicatorGroupId.HaulMode))
                {
                    group.SetInitialToneAndSpeechLevels();
                }

                // During a session connect the groups are reset but the subclass completion hook
                // is held back.
                if (!IsSessionConnectInProgress)
                {
                    InitialDeserializationTransactionCompleted();
                }
            }
        }

        /// <summary>
        /// Empty in the base; subclasses override it to act after an initial deserialization
        /// outside a session connect.
        /// </summary>
        protected virtual void InitialDeserializationTransactionCompleted()
        {
            
        }

        public bool IsInitialDeserializationCompleted { get; private set; }

        /// <summary>
        /// Returns false when no style mirror rule exists for the key, for example before pairing
        /// or after a disconnect.
        /// </summary>
        public bool IsIndicatorStyleMirrorRunning(IndicatorKey indicatorKey)
        {
            return _indicatorStyleMirrorRules.ContainsKey(indicatorKey) &&
                   _indicatorStyleMirrorRules[indicatorKey].IsIndicatorStyleMirrorRunning;
        }

        protected virtual void OnBinauralDependenciesResolvedInBase()
        {
        }

        /// <summary>
        /// Disposes each binaural link, detaches the other side's audiogram handler and empties
        /// both rule maps. Emptying the maps lets a later pairing register the same keys again
        /// without Add throwing.
        /// </summary>
        public virtual void OnBinauralDisconnectReferences()
        {
            foreach (var bond in BinauralAdjustmentDependencies)
            {
                bond.Dispose();
            }
            BinauralAdjustmentDependencies.Clear();

            if (_otherSidePatientInformationFeature != null)
            {
                _otherSidePatientInformationFeature.AudiogramChanged -= AudiogramChanged;
                _defaultLevelCalculator?.ClearCache();
            }

            _indicatorStyleMirrorRules.Clear();
            _indicatorPhraseMirrorRules.Clear();
        }

        /// <summary>
        /// Returns null when the calculator was not created because a dependency was missing.
        /// </summary>
        public IndicatorDefaultLevels GetDefaultLevels(IIndicator indicator)
        {
            return _defaultLevelCalculator?.GetDefaultLevels(indicator);
        }

        /// <summary>
        /// Relays the download start to subscribers of this feature; nothing happens when there are
        /// none.
        /// </summary>
        public void OnSpeechLanguageDownloadStarted()
        {
            SpeechLanguageDownloadStarted?.Invoke(this, EventArgs.Empty);
        }

        public void OnSpeechLanguageDownloadComplete(bool downloadSucceeded)
        {
            var args = new LanguageDownloadCompleteEventArgs(downloadSucceeded);
            SpeechLanguageDownloadComplete?.Invoke(this, args);
        }

        /// <summary>
        /// Enabling or disabling an indicator that has a level resets that level through
        /// SetDefaultLevelRule, but not while deserializing, so that loaded levels stay as saved.
        /// </summary>
        private void RegisterSetLevelWhenEnabledRule()
        {
            foreach (var indicator in AllIndicators
                .Where(x => x.Level != null && x.Enabled != null))
            {
                var rule = new SetDefaultLevelRule(indicator, this);
                indicator.Enabled.PositionChanged += (sender, args) =>
                {
                    if (!args.IsDeserializing)
                    {
                        rule.Apply();
                    }
                };
            }
        }

        private void RegisterT2Rules()
        {
            // The touch-tone-on-demand adjustment wins; the user-controls adjustment is used only
            // when the first feature or its adjustment is null. With neither, no T2 rule is
            // registered.
            var dtmfEnabled = _touchToneOnDemandFeature?.IsAnyTouchToneEnabled ?? 
                              UserControlsFeature?.IsTouchToneRemoteControlEnabled;
            if (dtmfEnabled == null)
                return;

            // Only feature-level T2Wake and DtmfLock indicators depend on the DTMF setting; preset
            // indicators are not touched.
            if (Indicators.TryGetValue(IndicatorEvent.T2Wake, out var wakeIndicator))
            {
                wakeIndicator.Enabled?.DependsOn(dtmfEnabled, UpdateT2IndicatorRule.Common);
            }

            if (Indicators.TryGetValue(IndicatorEvent.DtmfLock, out var lockIndicator))
            {
                lockIndicator.Enabled?.DependsOn(dtmfEnabled, UpdateT2IndicatorRule.Common);
            }
        }

        /// <summary>
        /// One shared rule decides whether the feature-level tinnitus indicators are enabled, and
        /// is re-run when any of its inputs changes, passing on the deserializing flag.
        /// </summary>
        protected virtual void RegisterTinnitusRules()
        {
            if (TinnitusFeature == null)
                return;

            var rule = new EnableTinnitusIndicatorsRule(TinnitusFeature, UserControlsFeature,
                                                        Indicators.Values.Where(x => x.IndicatorType.IsTinnitusIndicator));

            // Each tinnitus preset's stimulus mode is watched; presets without that adjustment are
            // skipped.
            foreach (var tinnitusAdjustment in TinnitusFeature.FeaturePresets.Select(x => x.TinnitusStimulusMode))
            {
                if (tinnitusAdjustment != null)
                {
                    tinnitusAdjustment.PositionChanged += (sender, args) => rule.Apply(args.IsDeserializing);
                }
            }

            if (TinnitusFeature.ReserveOutput != null)
            {
                TinnitusFeature.ReserveOutput.PositionChanged += (sender, args) => rule.Apply(args.IsDeserializing);
            }

            if (TinnitusFeature.AttenuationLimit != null)
            {
                TinnitusFeature.AttenuationLimit.PositionChanged += (sender, args) => rule.Apply(args.IsDeserializing);
            }

            if (UserControlsFeature != null)
            {
                // Applies when a control moves away from or onto tinnitus stimulus delivery; if
                // both old and new are that function, the rule runs twice.
                UserControlsFeature.IntentChanged += (sender, args) =>
                {
                    if (args.OldUserControlFunctionType == UserControlFunctionType.DeliverTinnitusStimulus)
                    {
                        rule.Apply(args.IsDeserilaizing);
                    }

                    if (args.NewUserControlFunctionType == UserControlFunctionType.DeliverTinnitusStimulus)
                    {
                        rule.Apply(args.IsDeserilaizing);
                    }
                };

                // The event args carry no deserializing flag, so the notifier supplies it, treated
                // as false when no notifier exists.
                UserControlsFeature.OtherSideE2EFunctionChanged += (sender, args) =>
                    rule.Apply(_deserializationNotifier?.IsDeserializing ?? false);

                if (UserControlsFeature.IsTouchToneRemoteControlEnabled != null)
                {
                    UserControlsFeature.IsTouchToneRemoteControlEnabled.PositionChanged +=
                        (sender, args) => rule.Apply(args.IsDeserializing);
                }
            }
        }

        /// <summary>
        /// The CROS stream start and stop indicators are re-evaluated whenever any CROS preset's
        /// mode changes.
        /// </summary>
        protected virtual void RegisterCrosStreamRules()
        {
            if (_crosFeature == null)
                return;

            var rule = new EnableCrosStreamIndicatorsRule(_crosFeature, Indicators.Values.Where(x =>
                                                                                                    x.IndicatorType ==
                                                                                                    IndicatorEvent
                                                                                                        .CrosStreamStart ||
                                                                                                    x.IndicatorType ==
                                                                                                    IndicatorEvent
                                                                                                        .CrosStreamStop));
            foreach (var preset in _crosFeature.FeaturePresets.Select(x => x.CrosBiCrosMode))
            {
                preset.PositionChanged += (sender, args) => rule.Apply(args.IsDeserializing);
            }
        }

        /// <summary>
        /// The feature-level balance max and min indicators have their Enabled adjustment tied to
        /// the BiCROS balance, each with its own rule instance.
        /// </summary>
        protected virtual void RegisterCrosBalanceRule()
        {
            if (_crosFeature == null)
                return;

            var maxIndicator = Indicators.Values.FirstOrDefault(x => x.IndicatorType == IndicatorEvent.BalanceMax);
            var minIndicator = Indicators.Values.FirstOrDefault(x => x.IndicatorType == IndicatorEvent.BalanceMin);

            maxIndicator?.Enabled.DependsOn(_crosFeature.BiCrosBalance, new EnableCrosBalanceIndicatorsRule(maxIndicator));
            minIndicator?.Enabled.DependsOn(_crosFeature.BiCrosBalance, new EnableCrosBalanceIndicatorsRule(minIndicator));
        }

        /// <summary>
        /// Any indicator with both a style and a frequency has its frequency made dependent on the
        /// style through the common rule.
        /// </summary>
        private void RegisterEnableFrequencyRules()
        {
            foreach (var indicator in AllIndicators)
            {
                if (indicator.IndicatorStyle != null && indicator.Frequency != null)
                {
                    indicator.Frequency.DependsOn(indicator.IndicatorStyle, EnableFrequencyAdjustmentByStyleRule.Common);
                }
            }
        }

        /// <summary>
        /// Level ranges need receiver data and a deserialization notifier; without either, no range
        /// rule exists and AfterMatrixChanged applies none.
        /// </summary>
        private void RegisterIndicatorLevelRangeRules()
        {
            if (_receiverData == null || _deserializationNotifier == null)
                return;

            // The rule receives the negated input-referred speech support and the subclass's
            // GetMaxToneLevel as a delegate, so maximum levels are computed at each apply rather
            // than now.
            _setIndicatorLevelRangeRule =
                new SetIndicatorLevelRangeRule(!SupportsInputReferredSpeechIndicators, GetMaxToneLevel);

            // The range rule reads each indicator's style, so an indicator without one gets none.
            foreach (var kvp in AllIndicatorsWithIndicatorKeys.Where(x => x.Value.IndicatorStyle != null))
            {
                // Copied into locals per iteration so each handler below keeps its own indicator
                // and preset index.
                var indicator = kvp.Value;
                var presetIndex = kvp.Key.PresetIndex;

                // Force applying the rule once the deserialization is completed, because the deserialization of indicators
                // is not always setting the level of indicators looking at the price/feature level of the firmware used, but
                // it is using the level of the firmware in which the influence approach was implemented for either single-system
                // featurelevels or for the both-sides for binaurals
                _deserializationNotifier.DeserializationCompleted += (sender, args) =>
                {
                    _setIndicatorLevelRangeRule.Apply(indicator, presetIndex);
                };

                if (indicator.Frequency != null)
                {
                    // A frequency change outside deserialization first lets the subclass update
                    // its private frequency, then re-applies the range with the new value in
                    // place.
                    indicator.Frequency.PositionChanged += (sender, args) =>
                    {
                        if (!args.IsDeserializing)
                        {
                            UpdatePrivateIndicatorFrequency(indicator);
                            _setIndicatorLevelRangeRule.Apply(indicator, presetIndex);
                        }
                    };
                }

                // A style change outside deserialization also re-applies the level range for that
                // indicator and preset.
                indicator.IndicatorStyle.PositionChanged += (sender, args) =>
                {
                    if (!args.IsDeserializing)
                    {
                        _setIndicatorLevelRangeRule.Apply(indicator, presetIndex);
                    }
                };
            }
        }

        /// <summary>
        /// Resets the level only when the style moves to a different category; a change between two
        /// styles of the same category keeps the level.
        /// </summary>
        private void RegisterSetLevelWhenIndicatorStyleCategoryChangedRule()
        {
            foreach (var indicator in
                            AllIndicators.Where(x => x.Level != null && x.IndicatorStyle != null))
            {
                var rule = new SetDefaultLevelRule(indicator, this);
                indicator.IndicatorStyle.PositionChanged += (sender, args) =>
                {
                    if (!args.IsDeserializing && args.NewPosition.Category != args.OldPosition.Category)
                    {
                        rule.Apply();
                    }
                };
            }
        }

        /// <summary>
        /// Requires the environments feature; without it no pre-cue rule exists.
        /// </summary>
        private void RegisterPreCueEnabledRules()
        {
            if (_environmentsFeature != null && _enablePreCueIndicatorRule == null)
            {
                _enablePreCueIndicatorRule = new EnablePreCueIndicatorRule(this, _environmentsFeature);

                // Precue should only be applied when style and enabled become a certain value, it is not needed for port/compass,
                // so only register for speech indicators
                foreach (IIndicator indicator in AllIndicators.Where(x => x.PreCueEnabled != null &&
                                                                          x.IndicatorStyle != null &&
                                                                          x.Enabled != null &&
                                                                          x.IndicatorType.HasSpeechStyle(this as PiccoloIndicatorsFeature != null)))
                {
                    // Both a style change and an enabled change re-evaluate pre-cue for the
                    // indicator, passing on the deserializing flag.
                    indicator.IndicatorStyle.PositionChanged += (adjustment, args) =>
                        _enablePreCueIndicatorRule.Apply(indicator, args.IsDeserializing);

                    indicator.Enabled.PositionChanged += (adjustment, args) =>
                        _enablePreCueIndicatorRule.Apply(indicator, args.IsDeserializing);
                }
            }
        }

        protected virtual void UpdatePrivateIndicatorFrequency(IIndicator indicator)
        {
        }

        /// <summary>
        /// Links each indicator whose event key exists on both sides. Memory-change indicators get
        /// rules that take the environment, preset and transaction state into account, and every
        /// other indicator gets a plain mirror rule.
        /// </summary>
        protected virtual void RegisterBinauralSyncRules(IReadOnlyDictionary<IndicatorEvent, IIndicator> thisSideIndicators, 
                                             IReadOnlyDictionary<IndicatorEvent, IIndicator> otherSideIndicators, 
                                             int? presetIndex)
        {
            foreach (var thisSideIndicatorKvp in thisSideIndicators)
            {
                if (otherSideIndicators.TryGetValue(thisSideIndicatorKvp.Key, out var otherSideIndicator))
                {
                    var thisIndicator = thisSideIndicatorKvp.Value;
                    bool isMemoryChangeIndicator = thisIndicator.IndicatorType == IndicatorEvent.MemoryChange;

                    // Feature-level links use no environment; preset links use the other side's
                    // environments preset with the same index.
                    var otherSideEnvironment = presetIndex == null
                        ? null
                        : _otherSideEnvironmentsFeature.FeaturePresets[presetIndex.Value];

                    // These three casts are of the other side's feature, not this one, and give
                    // null when that feature does not implement the interface.
                    var thisAsPhraseChanger = OtherSideIndicatorsFeature as IIndicatorPhraseChanging;

                    var thisAsPresetMovementListener = OtherSideIndicatorsFeature as IPresetMovementListener;

                    var otherSessionConnect = OtherSideIndicatorsFeature as ISessionConnectListener;

                    if (thisIndicator.IndicatorStyle != null && otherSideIndicator.IndicatorStyle != null)
                    {
                        var mirrorStylerule = isMemoryChangeIndicator
                            ? new IndicatorStyleMirrorOrSetDefaultRule(otherSideEnvironment,
                                                                       thisAsPhraseChanger,
                                                                       thisAsPresetMovementListener,
                                                                       this,
                                                                       presetIndex,
                                                                       SidesCanHaveDifferentEnvironments,
                                                                       MirrorChangesSuppressor)
                            : CreateMirrorIndicatorStyleRuleForNonMemoryIndicator(thisIndicator);

                        // Recorded so that IsIndicatorStyleMirrorRunning can query the rule by
                        // event and preset.
                        _indicatorStyleMirrorRules.Add(new IndicatorKey(thisSideIndicatorKvp.Key, presetIndex), mirrorStylerule);

                        BinauralAdjustmentDependencies.Add(
                            thisIndicator.IndicatorStyle.DependsOn(otherSideIndicator.IndicatorStyle, mirrorStylerule));
                    }

                    // Always mirror frequency, even when memory structure has different frequencies.
                    // MFG takes care of where the user can make changes based on this.
                    if (thisIndicator.Frequency != null && otherSideIndicator.Frequency != null)
                    {
                        // Memory-change frequency uses the environment-aware mirror rule; other
                        // indicators copy the position, skipping deserialization and disabled
                        // targets.
                        var rule = isMemoryChangeIndicator ?
                            new IndicatorFrequencyMirrorRule(otherSideEnvironment,
                                                             thisAsPhraseChanger,
                                                             thisAsPresetMovementListener,
                                                             this,
                                                             presetIndex,
                                                             MirrorChangesSuppressor) :
                            new MirrorPositionRule<int>(MirrorChangesSuppressor)
                               .IgnoreWhenDeserializing()
                               .IgnoreWhenAffectedAdjustmentDisabled();

                        BinauralAdjustmentDependencies.Add(
                            thisIndicator.Frequency.DependsOn(otherSideIndicator.Frequency, rule));
                    }

                    // Always mirror phrase
                    if (thisIndicator.IndicatorPhrase != null && otherSideIndicator.IndicatorPhrase != null)
                    {
                        IAdjustmentPositionDependencyRule<IndicatorPhrase, IndicatorPhrase> rule;
                        if (isMemoryChangeIndicator)
                        {
                            var indicatorRule = new IndicatorPhraseMirrorOrSetDefaultRule(otherSideEnvironment,
                                                                                          thisAsPhraseChanger,
                                                                                          thisAsPresetMovementListener,
                                                                                          this,
                                                                                          this,
                                                                                          otherSessionConnect,
                                                                                          presetIndex,
                                                                                          SidesCanHaveDifferentEnvironments,
                                                                                          MirrorChangesSuppressor);
                            // Only preset-level phrase rules are stored for lookup; a
                            // feature-level memory-change rule is linked but not kept in the map.
                            if (presetIndex != null)
                            {
                                _indicatorPhraseMirrorRules[presetIndex.Value] = indicatorRule;                                
                            }

                            rule = indicatorRule;
                        }
                        else
                        {
                            rule = new MirrorPositionRule<IndicatorPhrase>(MirrorChangesSuppressor)
                                .IgnoreWhenDeserializing()
                                .IgnoreWhenAffectedAdjustmentDisabled();
                        }

                        BinauralAdjustmentDependencies.Add(thisIndicator.IndicatorPhrase.DependsOn(otherSideIndicator.IndicatorPhrase, rule));                        
                    }

                    // Always mirror precue enabled
                    if (thisIndicator.PreCueEnabled != null && otherSideIndicator.PreCueEnabled != null)
                    {
                        // The pre-cue rule gets both features and the indicator key, so it can
                        // look up state on either side for this exact indicator.
                        var preCueEnabledRule = new IndicatorPreCueEnabledMirrorRule(this, OtherSideIndicatorsFeature as IIndicatorsFeatureInternal, new IndicatorKey(thisSideIndicatorKvp.Key, presetIndex), MirrorChangesSuppressor);
                        BinauralAdjustmentDependencies.Add(thisIndicator.PreCueEnabled.DependsOn(otherSideIndicator.PreCueEnabled, preCueEnabledRule));
                    }
                }
            }
        }

        /// <summary>
        /// True when the configuration reports any one of the three connectivity flags.
        /// </summary>
        protected bool AidCanBeControlledByBluetooth
        {
            get
            {
                return _hearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.MasterSlaveSupported) ||
                        _hearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.CanControlSlave) ||
                        _hearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.ZenrovioBluetooth);
            }
        }

        /// <summary>
        /// Environments may differ between sides only when neither aid can be controlled over
        /// Bluetooth; this flag goes to the memory-change mirror rules.
        /// </summary>
        private bool SidesCanHaveDifferentEnvironments => !AidCanBeControlledByBluetooth;

        /// <summary>
        /// A virtual hook, so a subclass can pick a style mirror rule per indicator.
        /// </summary>
        protected virtual IIndicatorStyleMirrorRule CreateMirrorIndicatorStyleRuleForNonMemoryIndicator(IIndicator indicator)
        {
            return new IndicatorStyleMirrorRuleForNonMemoryIndicator(MirrorChangesSuppressor);
        }

        /// <summary>
        /// Both sides must expose a language adjustment; the common mirror rule then copies the
        /// language, but not during deserialization.
        /// </summary>
        private void RegisterSyncLanguageBinaurallyRule()
        {
            if (SpeechLanguageAdjustment == null || OtherSideIndicatorsFeature?.SpeechLanguageAdjustment == null)
                return;

            BinauralAdjustmentDependencies.Add(
                SpeechLanguageAdjustment.DependsOn(OtherSideIndicatorsFeature.SpeechLanguageAdjustment,
                                                   MirrorPositionRule<IndicatorSpeechLanguage>.Common
                                                      .IgnoreWhenDeserializing()));
        }

        /// <summary>
        /// Same pattern as the language link: the automatic level change flag is mirrored unless
        /// either side lacks it or a deserialization is running.
        /// </summary>
        private void RegisterSyncAutomaticLevelChangeBinaurallyRule()
        {
            if (AutomaticLevelChangeEnabledAdjustment == null ||
                OtherSideIndicatorsFeature?.AutomaticLevelChangeEnabledAdjustment == null)
                return;

            BinauralAdjustmentDependencies.Add(
                AutomaticLevelChangeEnabledAdjustment.DependsOn(OtherSideIndicatorsFeature
                                                                   .AutomaticLevelChangeEnabledAdjustment,
                                                                MirrorPositionRule<bool>.Common
                                                                   .IgnoreWhenDeserializing()));
        }

        /// <summary>
        /// The base keeps no voice phrases, so it returns an empty list, and the matching restore
        /// method does nothing.
        /// </summary>
        public virtual IReadOnlyList<IndicatorVoicePhraseData> GetIndicatorVoicePhrases()
        {
            return Array.Empty<IndicatorVoicePhraseData>();
        }

        public virtual void RestoreDisabledIndicatorVoicePhrases(IReadOnlyList<IndicatorVoicePhraseData> voicePhrases)
        {
        }

        /// <summary>
        /// The range rule is reapplied to all indicators because a new receiver or configuration
        /// can change the allowed maximum levels. Nothing is applied when the range rule was not created.
        /// </summary>
        public void AfterMatrixChanged(IHearingAidConfiguration newHearingAidConfiguration, RicReceiverType newReceiver)
        {
            foreach (var kvp in AllIndicatorsWithIndicatorKeys.Where(x => x.Value.IndicatorStyle != null))
            {
                // The null-conditional skips everything when the range rule was never created.
                _setIndicatorLevelRangeRule?.Apply(kvp.Value, kvp.Key.PresetIndex);
            }
        }

        /// <summary>
        /// Saves the current flags, sets new ones and restores the saved values on dispose, so
        /// nested transactions unwind correctly. For example, an outer external move followed by an
        /// inner internal one reads IsCopyFromExternal true again once the inner one is disposed.
        /// </summary>
        public System.IDisposable BeginPresetMovementTransaction(int presetIndex, bool isExternal)
        {
            bool currentIsPresetMovementInProgress = IsPresetMovementInProgress;
            IsPresetMovementInProgress = true;

            bool currentIsCopyFromExternal = IsCopyFromExternal;
            IsCopyFromExternal = isExternal;

            return new DisposableTransaction(() =>
            {
                IsPresetMovementInProgress = currentIsPresetMovementInProgress;
                IsCopyFromExternal = currentIsCopyFromExternal;
            });
        }

        public bool IsPresetMovementInProgress { get; private set; }

        public bool IsCopyFromExternal { get; private set; }

        /// <summary>
        /// The base never reports setting a default phrase; subclasses override it per preset.
        /// </summary>
        public virtual bool SettingDefaultIndicatorPhrase(int? presetIndex)
        {
            return false;
        }

        /// <summary>
        /// Same save-and-restore pattern as preset movement; while the flag is set,
        /// DeserializationCompleted re-runs initialisation beyond the first two notifications.
        /// </summary>
        public System.IDisposable BeginSessionConnectTransaction()
        {
            bool currentIsSessionConnectInProgress = IsSessionConnectInProgress;
            IsSessionConnectInProgress = true;

            return new DisposableTransaction(() =>
            {
                IsSessionConnectInProgress = currentIsSessionConnectInProgress;
            });
        }

        public bool IsSessionConnectInProgress { get; private set; }
        /// <summary>
        /// Set once in the constructor and passed to the default-level calculator.
        /// </summary>
        private readonly FirmwareConfigurationVersion _firmwareConfigurationVersion;
    }
}
