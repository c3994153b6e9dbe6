/*
 * Maintains one adaptive tuning gain-offset rule and one compression-ratio rule per Meco product
 * channel, and reapplies all of them whenever something that feeds them changes.
 * OnDependenciesResolved has to run first: it reads the Star Normal preset index, caches that
 * preset's Meco preset, builds the rules and subscribes to model, deserialization and feedback
 * cancellation events. The rules are built with callbacks into this class, so they read the
 * current Star Normal index, Meco preset and gain limit each time they apply, not the values from
 * when they were created. SuppressAdaptiveTuning blocks every apply path until its returned object
 * ends the transaction. The binaural listener mirrors the mode adjustments from the other ear and
 * keeps the returned disposables so they can be released on disconnect.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.Common.Extensions.System;
using System.Linq;
using System.Collections.Generic;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation
{
    /// <summary>
    /// The explicitly implemented IBinauralDependencyResolutionListener.OnDependenciesResolved
    /// below compiles only because IAdaptiveTuningFeature includes that interface.
    /// </summary>
    public class AdaptiveTuningFeature : IAdaptiveTuningFeature
    {
        /// <summary>
        /// These dependency fields are never assigned in this class and are read only from
        /// OnDependenciesResolved onward. Before use, the code null-checks _mecoFeature,
        /// _modelingResponseService and _feedbackCancellationFeature.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IMecoFeature _mecoFeature;
        [NeedsDependency(Required = false)]
        private readonly IEnvironmentsFeature _environmentsFeature;
        [NeedsDependency(Required = false)]
        private readonly IModelingResponseService _modelingResponseService;
        [NeedsDependency(Required = false)]
        private readonly IFeedbackCancellationFeature _feedbackCancellationFeature;
        [NeedsDependency(Required = false)]
        private readonly IDeserializationNotifier _deserializationNotifier;
        /// <summary>
        /// The same feature on the opposite ear. It is read only in the binaural listener, which
        /// checks it for null.
        /// </summary>
        [NeedsBinauralDependency(Required = false)]
        private readonly IAdaptiveTuningFeature _otherSide;

        /// <summary>
        /// Only UpdateAdaptiveTuningValues, and OnStarNormalPresetIndexChanged through it, honour
        /// this flag. The event handlers call ApplyAllRulesIfNotSuppressed directly, so they still
        /// run the rules when it is true.
        /// </summary>
        private readonly bool                                    _skipUpdatingAdaptiveTuningValues;
        private readonly IChannelConfiguration                   _channelConfiguration;
        private readonly IAdaptiveTuningParametersAccessor       _adaptiveTuningParametersAccessor;
        private readonly ICategorizedLogger                      _categorizedLogger;
        /// <summary>
        /// Keeps InitializeAdaptiveTuningRules from filling the dictionaries a second time. The
        /// constructor also sets it when override rules are supplied, so the default rules are then
        /// never created.
        /// </summary>
        private          bool                                    _adaptiveTuningRulesCreated;
        /// <summary>
        /// This is a single flag, not a count. Any EndTransactionCallback clears it, even if
        /// another suppression is still outstanding.
        /// </summary>
        private          bool                                    _suppressAdaptiveTuningRules;
        /// <summary>
        /// Stays 0 until OnDependenciesResolved reads the real index. The rules read it indirectly
        /// through GetAdaptiveTuningSourcePresetIndex and GetGainLimitForProductChannel.
        /// </summary>
        private          int                                     _starNormalPresetIndex;
        private          IMecoFeaturePreset                      _starNormalMecoPreset;
        /// <summary>
        /// Stays null until UpdateGetMaxStableGainWithMostFeedbackPotentialSpectrumFunc is called.
        /// While null, every gain limit falls back to 300.
        /// </summary>
        private          Func<int, Spectrum>                     _getGainsLimitsSpectrumFunc;
        /// <summary>
        /// Backing field for the ModeledGainProvider property, filled on first access.
        /// </summary>
        private          IAdaptiveTuningModeledGainProvider      _modeledGainProvider;

        /// <summary>
        /// Keyed by IProductChannel.Index. The compression rule for a channel is built on the gain
        /// rule stored under the same key in the first dictionary.
        /// </summary>
        private readonly IDictionary<int, IAdaptiveTuningOffsetDependsOnGainRule> _gainRulesPerProductChannel;
        private readonly IDictionary<int, IAdaptiveTuningOffsetDependsOnGainRule> _compressionRulesPerProductChannel;

        /// <summary>
        /// Can hold null entries, because AdaptiveTuningMode?.DependsOn or
        /// AlwaysOnAdaptiveTuning?.DependsOn yields null when this side's adjustment is missing.
        /// </summary>
        private readonly IList<IDisposable> _binauralDependencies = new List<IDisposable>();

        public AdaptiveTuningFeature(
            IPositionMap<AdaptiveTuningMode>  adaptiveTuningModePosMap,
            IPositionMap<bool>                alwaysOnAdaptiveTuningPosMap,
            IAdaptiveTuningParametersAccessor adaptiveTuningParametersAccessor,
            IChannelConfiguration             channelConfiguration,
            IAdjustmentFactory                adjustmentFactory,
            Logger                            logger,
            bool                              skipUpdatingAdaptiveTuningValues = false,
            IDictionary<int, IAdaptiveTuningOffsetDependsOnGainRule> gainRulesOverride = null,
            IDictionary<int, IAdaptiveTuningOffsetDependsOnGainRule> compressionRulesOverride = null
            )
        {
            adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));
            logger.ThrowIfNull(nameof(logger));

            _categorizedLogger = logger.BindCategory("AdaptiveTuningFeature");
            _channelConfiguration = channelConfiguration.ThrowIfNull(nameof(channelConfiguration));
            _adaptiveTuningParametersAccessor =
                adaptiveTuningParametersAccessor.ThrowIfNull(nameof(adaptiveTuningParametersAccessor));
            _skipUpdatingAdaptiveTuningValues = skipUpdatingAdaptiveTuningValues;

            // These empty dictionaries are used unless both overrides are given, in which case the
            // override instances are stored by reference.
            _gainRulesPerProductChannel = new Dictionary<int, IAdaptiveTuningOffsetDependsOnGainRule>();
            _compressionRulesPerProductChannel = new Dictionary<int, IAdaptiveTuningOffsetDependsOnGainRule>();

            // Without a position map, AdaptiveTuningMode stays null. That is why the binaural code
            // reaches it with ?. .
            if (adaptiveTuningModePosMap != null)
            {
                AdaptiveTuningMode = adjustmentFactory.CreateAdjustment(
                    adaptiveTuningModePosMap, nameof(IAdaptiveTuningFeature), nameof(AdaptiveTuningMode));
            }

            // Overrides count only as a pair. If just one of them is non-null, both are ignored
            // and the rules are created normally from OnDependenciesResolved.
            if (gainRulesOverride != null && compressionRulesOverride != null)
            {
                _gainRulesPerProductChannel = gainRulesOverride;
                _compressionRulesPerProductChannel = compressionRulesOverride;
                _adaptiveTuningRulesCreated = true;
            }

            if (alwaysOnAdaptiveTuningPosMap != null)
            {
                AlwaysOnAdaptiveTuning = adjustmentFactory.CreateAdjustment(alwaysOnAdaptiveTuningPosMap,
                    nameof(IAdaptiveTuningFeature), nameof(AlwaysOnAdaptiveTuning));

                AlwaysOnAdaptiveTuning?.DependsOn(AdaptiveTuningMode, AlwaysOnAdaptiveTuningEnabledRule.Common);
            }
        }

        #region IAdaptiveTuningFeature Implementation

        public IAdjustment<AdaptiveTuningMode> AdaptiveTuningMode { get; }

        public IAdjustment<bool> AlwaysOnAdaptiveTuning { get; }
        public IAdaptiveTuningParametersAccessor AdaptiveTuningParametersAccessor => _adaptiveTuningParametersAccessor;

        public IDisposable SuppressAdaptiveTuning()
        {
            // The flag is set before the transaction object is returned, so from this point on
            // every apply path returns early.
            _suppressAdaptiveTuningRules = true;

            // EndTransactionCallback only clears the flag. Nothing reapplies the rules when
            // suppression ends, so they next run on the following model change, feedback
            // cancellation change, deserialization completion or update call.
            return new DisposableTransaction(EndTransactionCallback);
        }

        public void UpdateAdaptiveTuningValues()
        {
            PRINOZO.Common.Logging.ExtendCategorizedLogger.Debug(_categorizedLogger, $"Attempting to run the Adaptive Tuning rules on *Normal preset {_starNormalPresetIndex}.");

            if (_skipUpdatingAdaptiveTuningValues)
            {
                PRINOZO.Common.Logging.ExtendCategorizedLogger.Debug(_categorizedLogger, "Adaptive Tuning rules were skipped because the consumer is mobile.");
                return;
            }

            // The isDeserializing argument defaults to false, so each rule applies as a normal
            // fitting change here.
            ApplyAllRulesIfNotSuppressed();
        }
      
        /// <summary>
        /// This method is responsible for serializing all the adaptive tuning parameters.
        /// This method does not serialize existing Adaptive Tuning Adjustments. 
        /// It does however, reach into the already serialized instrument 
        /// and read the values needed for the adaptive tuning parameters and serialize these too.
        /// </summary>
        public ReadOnlyModeledInstrumentValues SerializeAdaptiveTuningParameters()
        {
            return _adaptiveTuningParametersAccessor.Serialize();
        }

        public void UpdateGetMaxStableGainWithMostFeedbackPotentialSpectrumFunc(Func<int, Spectrum> getGainLimitsFunc)
        {
            // The function is later invoked with the Star Normal preset index, not a channel
            // index. It returns one spectrum that covers all channels.
            _getGainsLimitsSpectrumFunc = getGainLimitsFunc.ThrowIfNull(nameof(getGainLimitsFunc));
        }

        /// <summary>
        /// Method called once all dependencies are ACTUALLY resolved and before anyone calls IHasDependencies.OnlyDependenciesResolved().
        /// Initializes all Adaptive Tuning rules. Subscribes to deserialization, model changed and feedback cancellation events.
        /// If rules are already instantiated (by calling Initialize) then no rule are initialized when this method is called.
        /// </summary>
        public void OnDependenciesResolved()
        {
            // Everything after this depends on the index: the cached Meco preset, the rule
            // callbacks and the event filters all compare against or read through it.
            _starNormalPresetIndex = _environmentsFeature.GetStarNormalPresetIndex();

            if (_mecoFeature != null)
            {
                // FeaturePresets is indexed by preset index, so this caches the Meco preset that
                // GetAdaptiveTuningMecoFeaturePreset hands to every rule.
                _starNormalMecoPreset = _mecoFeature.FeaturePresets[_starNormalPresetIndex];
            }

            // Rules and subscriptions both need the modeling service. Without _mecoFeature, the
            // subscriptions still happen but the dictionaries stay empty unless overrides were
            // given, so applying does nothing.
            if (_adaptiveTuningParametersAccessor != null && _modelingResponseService != null)
            {
                if (_mecoFeature != null)
                {
                    // Gives no protection if override rules were supplied, because the created
                    // flag is already true in that case.
                    InitializeAdaptiveTuningRules();
                }

                // Once deserialization completes, the rules run again with isDeserializing false,
                // which is why they are applied a final time after the notifier finishes.
                _deserializationNotifier.DeserializationCompleted += OnDeserializationCompleted;

                SubscribeToModelChangedEvent();
                SubscribeToFeedbackCancellationFeatureChanges();
            }
        }

        #endregion

        #region Internal Methods

        private void InitializeAdaptiveTuningRules()
        {
            // A second call returns at once, so each product channel gets exactly one rule pair.
            if (_adaptiveTuningRulesCreated) return;

            foreach (IProductChannel productChannel in _channelConfiguration.MecoProductChannels)
            {
                CreateAdaptiveTuningRulesForChannel(productChannel);
            }
           
            _adaptiveTuningRulesCreated = true;
        }

        /// <summary>
        /// Creates an AdaptiveTuningGainOffsetRule and an AdaptiveTuningCompressionRatioRule for a given
        /// product channel. Also adds the rules to the dictionaries containing the dependency rules.
        /// </summary>
        private void CreateAdaptiveTuningRulesForChannel(IProductChannel productChannel)
        {
            // The gain rule is built first because the compression rule below receives it. Reading
            // ModeledGainProvider here creates the shared provider on the first channel, and every
            // later rule reuses that instance.
            var gainRule = new AdaptiveTuningGainOffsetRule(productChannel,
                                                            GetAdaptiveTuningMecoFeaturePreset,
                                                            _adaptiveTuningParametersAccessor,
                                                            ModeledGainProvider,
                                                            GetGainLimitForProductChannel,
                                                            _mecoFeature.DefaultMaximumCompressionRatio);
            // Dictionary.Add throws if two Meco product channels share an Index.
            _gainRulesPerProductChannel.Add(productChannel.Index, gainRule);

            var compressionRatioRule = new AdaptiveTuningCompressionRatioRule(productChannel,
                                                                              GetAdaptiveTuningMecoFeaturePreset,
                                                                              _adaptiveTuningParametersAccessor,
                                                                              ModeledGainProvider,
                                                                              GetGainLimitForProductChannel,
                                                                              gainRule,
                                                                              _mecoFeature.DefaultMaximumCompressionRatio);
            _compressionRulesPerProductChannel.Add(productChannel.Index, compressionRatioRule);
        }

        #region Lazy Resolvers

        /// <summary>
        /// Gets and lazy initializes the modeled gain provider all Adaptive Tuning rules rely upon to
        /// retrieve Star Normal's and Star Loud's modeled gains.
        /// </summary>
        private IAdaptiveTuningModeledGainProvider ModeledGainProvider
        {
            get
            {
                // The provider gets GetAdaptiveTuningSourcePresetIndex rather than a fixed index,
                // so it follows Star Normal preset changes made after it was created.
                return ThreadSafe.LazyInit(ref _modeledGainProvider,
                    () => new AdaptiveTuningModeledGainProvider(_modelingResponseService,
                                                                _channelConfiguration.MecoProductChannels,
                                                                GetAdaptiveTuningSourcePresetIndex));
            }
        }
        #endregion

        /// <summary>
        /// Applies all Adaptive Tuning rules if they weren't suppressed (for example when deserializing).
        /// During deserialization Adaptive Tuning rules are still executed (by calling Apply(isDeserializing: true).
        /// This allows checking if a dependency update was called during deserialization and restore the value that was serialized.
        /// </summary>
        private void ApplyAllRulesIfNotSuppressed(bool isDeserializing = false)
        {
            // This check comes before the loops, so a suppressed call neither applies the rules
            // nor logs that they were applied.
            if (_suppressAdaptiveTuningRules)
            {
                PRINOZO.Common.Logging.ExtendCategorizedLogger.Debug(_categorizedLogger, "Adaptive Tuning rules were skipped because the rules are currently being suppressed.");
                return;
            }

            // Every gain rule is applied before any compression rule runs.
            foreach (IAdaptiveTuningOffsetDependsOnGainRule gainRule in _gainRulesPerProductChannel.Values)
            {
                gainRule.Apply(isDeserializing);
            }

            // Each compression rule was constructed with its own channel's gain rule, which has
            // already been applied in the loop above.
            foreach (IAdaptiveTuningOffsetDependsOnGainRule compressionRule in _compressionRulesPerProductChannel.Values)
            {
                compressionRule.Apply(isDeserializing);
            }

            PRINOZO.Common.Logging.ExtendCategorizedLogger.Debug(_categorizedLogger, $"Adaptive Tuning rules have been applied based on *Normal preset {_starNormalPresetIndex}.");
        }

        #region Subscribe to Events

        private void SubscribeToModelChangedEvent()
        {
            PRINOZO.Common.Logging.ExtendCategorizedLogger.Debug(_categorizedLogger, "Subscribing to model changed events.");
            // This handler and the one in AdaptiveTuningModeledGainProvider both listen to the
            // same ModelChanged event.
            _modelingResponseService.ModelChanged += OnModelChanged;
        }

        private void SubscribeToFeedbackCancellationFeatureChanges()
        {
            if (_feedbackCancellationFeature == null) return;

            foreach (IFeedbackCancellationFeaturePreset feedbackCancellationFeaturePreset in _feedbackCancellationFeature.FeaturePresets)
            {
                // Copied into a loop-local so that each lambda below keeps its own preset index.
                int presetIndex = feedbackCancellationFeaturePreset.PresetIndex;

                feedbackCancellationFeaturePreset.FeedbackCancellationMode.PositionChanged += (sender, args) => OnFeedbackCancellationModePositionChanged(presetIndex, args);
                // Some presets have no mid-frequency management adjustment, so a handler is
                // attached only where it exists.
                if (feedbackCancellationFeaturePreset.MidFrequencyManagementEnabled != null)
                {
                    feedbackCancellationFeaturePreset.MidFrequencyManagementEnabled.PositionChanged += (sender, args) => OnMidFrequencyManagementPositionChanged(presetIndex, args);
                }
            }
        }

        #endregion

        #region Lazy Resolvers

        /// <summary>
        /// Gets the Star Normal preset index while it's processing Star Normal values (from OnModelChanged or UpdateAdaptiveTuningValues).
        /// </summary>
        private int GetAdaptiveTuningSourcePresetIndex()
        {
            return _starNormalPresetIndex;
        }
        #endregion

        #region Events

        /// <summary>
        /// Update the Adaptive Tuning rules when a model changed with no input source or with an input source matching the Star Normal preset's model source.
        /// </summary>
        private void OnModelChanged(object sender, ModelChangedEventArgs args)
        {
            // A default input source is treated as affecting every preset. For example, with Star
            // Normal at index 2, a change sourced from preset 3 is ignored, while one sourced from
            // preset 2 or with no source reapplies the rules.
            if (args.ModelInputSource == default(MecoModelInputSource) || args.ModelInputSource.ToOptionalPresetIndex() == _starNormalPresetIndex)
            {
                // The isDeserializing value is taken from the notifier because the model event
                // does not carry it.
                ApplyAllRulesIfNotSuppressed(_deserializationNotifier.IsDeserializing);
            }
        }

        /// <summary>
        /// Toggles the adaptive tuning rules depending on the Star Normal's model
        /// feedback cancellation mode being on or off.
        /// </summary>
        private void OnFeedbackCancellationModePositionChanged(int presetIndex, PositionChangedEventArgs<FeedbackCancellationMode> args)
        {
            // Changes on presets other than Star Normal are ignored.
            if (presetIndex == _starNormalPresetIndex)
            {
                // Only transitions into or out of Off matter. A change between two modes that are
                // both not Off does not reapply the rules.
                if (args.OldPosition == FeedbackCancellationMode.Off || args.NewPosition == FeedbackCancellationMode.Off)
                {
                    ApplyAllRulesIfNotSuppressed(args.IsDeserializing);
                }
            }
        }

        /// <summary>
        /// Toggles the adaptive tuning rules depending on the Star Normal's model
        /// mid-frequency management enabled flag.
        /// </summary>
        private void OnMidFrequencyManagementPositionChanged(int presetIndex, PositionChangedEventArgs<bool> args)
        {
            if (presetIndex == _starNormalPresetIndex)
            {
                ApplyAllRulesIfNotSuppressed(args.IsDeserializing);
            }
        }

        private void OnDeserializationCompleted(object sender, EventArgs e)
        {
            // The rules run without the deserializing flag, so they treat the loaded state as a
            // normal fitting state.
            ApplyAllRulesIfNotSuppressed();
        }

        /// <summary>
        /// Method called when the FittingStateTransaction that suppresses Adaptive Tuning rules ends.
        /// </summary>
        private void EndTransactionCallback()
        {
            _suppressAdaptiveTuningRules = false;
        }

        #endregion

        #region IVsVirtualFittingEnvironment Events Implementation

        /// <summary>
        /// Reacts to the Star Normal preset index being changed. When the index differs from the current one,
        /// the Star Normal Meco preset is refreshed and the Adaptive Tuning values are updated.
        /// </summary>
        public void OnStarNormalPresetIndexChanged(int newStarNormalPresetIndex)
        {
            // An unchanged index returns here, so the rules are not rerun.
            if (newStarNormalPresetIndex == _starNormalPresetIndex) return;

            _starNormalPresetIndex = newStarNormalPresetIndex;

            if (_mecoFeature != null)
            {
                // This refresh must happen before the update, because the rules fetch the Meco
                // preset through GetAdaptiveTuningMecoFeaturePreset while applying.
                _starNormalMecoPreset = _mecoFeature.FeaturePresets[_starNormalPresetIndex];
            }

            // Routing through UpdateAdaptiveTuningValues means both the skip flag and suppression
            // can stop this reapply.
            UpdateAdaptiveTuningValues();
        }

        #endregion

        #region Get Rule Methods

        private IMecoFeaturePreset GetAdaptiveTuningMecoFeaturePreset()
        {
            // Returns null if no Meco feature was resolved. In that case rules exist only when
            // overrides were supplied.
            return _starNormalMecoPreset;
        }

        /// <summary>
        /// Invokes the function provided to get the Max Stable Gain with Most Feedback Potential from the provided product 
        /// channel ID. If a function wasn't provided to get the Max Stable Gain with Most Feedback Potential it returns 300.
        /// </summary>
        private double GetGainLimitForProductChannel(int productChannelIndex)
        {
            // The spectrum is fetched for the Star Normal preset, and the channel index then
            // selects a level from it.
            Spectrum gainsLimitSpectrum = _getGainsLimitsSpectrumFunc?.Invoke(_starNormalPresetIndex);

            if (gainsLimitSpectrum == null || gainsLimitSpectrum.Count == 0)
            {
                // Used both when no function has been set and when it returns an empty spectrum.
                // For example, before the update method is called, every channel's limit is 300.
                return 300;
            }

            // Levels is read by product channel index. A non-empty spectrum returning channel 4's
            // limit reads Levels[4].
            return gainsLimitSpectrum.Levels[productChannelIndex];
        }

        #endregion  
        #endregion

        #region IBinauralDependencyResolutionListener impl

        void IBinauralDependencyResolutionListener.OnDependenciesResolved() {
            // This side's mode mirrors the other side's mode, except while deserializing or while
            // this side's adjustment is disabled.
            if (_otherSide?.AdaptiveTuningMode != null) {
                _binauralDependencies.Add(AdaptiveTuningMode?.DependsOn(
                    _otherSide.AdaptiveTuningMode,
                    MirrorPositionRule<AdaptiveTuningMode>.Common.IgnoreWhenDeserializing().IgnoreWhenAffectedAdjustmentDisabled()));
            }

            // When the other ear has no always-on adjustment, this side's adjustment is set to
            // false and then disabled, instead of being mirrored.
            if (_otherSide?.AlwaysOnAdaptiveTuning != null) {
                _binauralDependencies.Add(AlwaysOnAdaptiveTuning?.DependsOn(
                    _otherSide.AlwaysOnAdaptiveTuning,
                    MirrorPositionRule<bool>.Common.IgnoreWhenDeserializing().IgnoreWhenAffectedAdjustmentDisabled()));
            } else if (AlwaysOnAdaptiveTuning != null) {
                AlwaysOnAdaptiveTuning.SetPositionEvenIfDisabled(false);
                AlwaysOnAdaptiveTuning.Enabled = false;
            }
        }

        public void OnBinauralDisconnectReferences() {
            // Entries can be null because of the ?. calls above. Clearing the list afterwards lets
            // a later resolution add fresh dependencies without disposing the old ones twice.
            foreach (IDisposable binauralDependency in _binauralDependencies) {
                binauralDependency?.Dispose();
            }
            _binauralDependencies.Clear();
        }

        #endregion
    }
}
