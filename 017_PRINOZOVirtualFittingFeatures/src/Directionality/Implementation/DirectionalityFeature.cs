/*
 * Owns the directionality adjustments and wires them to other features and to the other ear once
 * dependencies are resolved. The constructor creates up to three adjustments, one for each
 * position map it is given. The monaural handler may build the ear-to-ear rule that follows
 * advanced environment classification, and it subscribes to deserialization completion. The
 * binaural handler branches on whether that rule exists: it either forces ear-to-ear on and locks
 * it, or passes the other ear's references to the rule. It then mirrors directional switching
 * across ears and turns off DNN directionality when the other ear lacks it. Binaural disconnect
 * releases the switching link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.Features.Directionality.Implementation.Rules;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.Meco;

namespace PRINOZO.VirtualFitting.Features.Directionality.Implementation
{
    public class DirectionalityFeature : FeatureWithPresetsBase<IDirectionalityFeaturePreset>,
                                         IDirectionalityFeature,
                                         IBinauralDependencyResolutionListener,
                                         IDependencyResolutionListener
    {
        #region fields
        [NeedsDependency(Required = false)]
        private IAdvancedEnvironmentClassificationFeature _aecFeature;
        /// <summary>
        /// The matching feature on the other ear; when it is null, the binaural handler skips
        /// switching sync and treats DNN directionality as unsupported.
        /// </summary>
        [NeedsBinauralDependency(Required = false)]
        private readonly IDirectionalityFeature _otherSide;
        [NeedsDependency]
        private readonly IPresetConfiguration _presetConfiguration;
        [NeedsDependency(Required = false)]
        private readonly IAdaptiveTuningFeature _adaptiveTuningFeature;
        [NeedsDependency(Required = false)]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
        [NeedsBinauralDependency]
        private readonly IAdvancedEnvironmentClassificationFeature _otherSideAecFeature;
        [NeedsDependency(Required = false)]
        private readonly IDeserializationNotifier _deserializationNotifier;

        /// <summary>
        /// Created only by the monaural handler when always-on ear-to-ear is unsupported; whether
        /// it is null decides which branch the binaural handler takes.
        /// </summary>
        private DirectionalEarToEarDependsOnBinauralNoiseReductionEnabledRule _directionalityE2ERule;
        private bool _isAlwaysOnE2EDirectionalitySupported;
        /// <summary>
        /// Handle for the mirror link between the two ears' DirectionalSwitching adjustments, kept
        /// so binaural disconnect can dispose it.
        /// </summary>
        private IDisposable _directionalSwitchingBinauralDependency;
        #endregion

        #region construction

        public DirectionalityFeature(IEnumerable<IDirectionalityFeaturePreset> featurePresets,
            IPositionMap<int> directionalSwitchingPositionMap,
            IPositionMap<int> directionalTimeConstantPositionMap,
            IPositionMap<bool> directionalEarToEarPositionMap,
            IAdjustmentFactory adjustmentFactory,
            bool isHighFrequencyDirectionalitySupported,
            bool isSyncOfDirectionalityAdjustmentsSupported,
            bool isAlwaysOnE2EDirectionalitySupported,
            Logger logger) : base(featurePresets)
        {
            adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));
            #region SupportsXXX property assignments

            SupportsHighFrequencyDirectionality = isHighFrequencyDirectionalitySupported;
            SupportsSyncOfDirectionalityAdjustments = isSyncOfDirectionalityAdjustmentsSupported;
            _isAlwaysOnE2EDirectionalitySupported = isAlwaysOnE2EDirectionalitySupported;
            #endregion
            var logger1 = logger.BindCategory("DirectionalityFeature");
            // Each adjustment exists only when its map is supplied, so the three adjustment
            // properties can stay null and later code tests them before use.
            if (directionalSwitchingPositionMap != null)
            {
                DirectionalSwitching = adjustmentFactory.CreateAdjustment(directionalSwitchingPositionMap, typeof(IDirectionalityFeature).Name, "DirectionalSwitching", logger1);
            }

            if (directionalTimeConstantPositionMap != null)
            {
                DirectionalTimeConstant = adjustmentFactory.CreateAdjustment(directionalTimeConstantPositionMap, typeof(IDirectionalityFeature).Name, "DirectionalTimeConstant", logger1);
            }

            if (directionalEarToEarPositionMap != null)
            {
                IsDirectionalityEarToEarEnabled = adjustmentFactory.CreateAdjustment(directionalEarToEarPositionMap, typeof(IDirectionalityFeature).Name, "IsDirectionalityEarToEarEnabled", logger1);
            }
        }

        public IAdjustment<int> DirectionalSwitching { get; }
        public IAdjustment<int> DirectionalTimeConstant { get; }
        public IAdjustment<bool> IsDirectionalityEarToEarEnabled { get; }
        public bool SupportsHighFrequencyDirectionality { get; }
        /// <summary>
        /// True when any preset exposes a DNN-based directionality setting; a null preset list
        /// makes the comparison with true give false.
        /// </summary>
        public bool SupportsDnnBasedDirectionality() => FeaturePresets?.Any(preset => preset?.DnnBasedDirectionalityEnabled != null) == true;
        public bool SupportsSyncOfDirectionalityAdjustments { get; }
        #endregion

        #region dependency resolution
        public void OnDependenciesResolved()
        {
            // The rule is built only when always-on ear-to-ear is unsupported, an AEC feature and
            // the ear-to-ear adjustment both exist, and the first AEC preset has the binaural
            // speech-in-noise reduction adjustment.
            if (!_isAlwaysOnE2EDirectionalitySupported && _aecFeature != null && IsDirectionalityEarToEarEnabled != null && _aecFeature.FeaturePresets[0].IsBinauralSpeechInNoiseGainReductionEnabled != null)
            {
                _directionalityE2ERule = new DirectionalEarToEarDependsOnBinauralNoiseReductionEnabledRule(IsDirectionalityEarToEarEnabled, _aecFeature, _presetConfiguration);
                foreach (var preset in _aecFeature.FeaturePresets)
                {
                    // Every AEC preset's reduction toggle feeds the one shared rule, so a change
                    // on any preset reapplies it to the single ear-to-ear adjustment.
                    preset.IsBinauralSpeechInNoiseGainReductionEnabled.PositionChanged += (sender, args) =>
                         {
                             _directionalityE2ERule.Apply(args);
                         };
                }
            }

            if (_deserializationNotifier != null)
            {
                _deserializationNotifier.DeserializationCompleted += DeserializationNotifier_DeserializationCompleted;
            }
        }

        private void DeserializationNotifier_DeserializationCompleted(object sender, EventArgs e)
        {
            // After a load, an ear-to-ear setting that is on gets locked when the wireless
            // configuration reports the aid as paired; any null link in that chain leaves the
            // adjustment as it was.
            if (_isAlwaysOnE2EDirectionalitySupported)
            {
                if (IsDirectionalityEarToEarEnabled?.Position == true)
                {
                    if (_fittingConfigurationFeature?.WirelessConfiguration?.IsAidPaired() == true)
                    {
                        IsDirectionalityEarToEarEnabled.Enabled = false;
                    }
                }
            }
        }

        void IBinauralDependencyResolutionListener.OnDependenciesResolved()
        {
            // This branch needs always-on support, no monaural rule and the ear-to-ear adjustment
            // on both ears; only the first preset's mode map is consulted below.
            if (_isAlwaysOnE2EDirectionalitySupported && _directionalityE2ERule == null && IsDirectionalityEarToEarEnabled != null
                && _otherSide?.IsDirectionalityEarToEarEnabled != null)
            {
                var directionalityModeMap = FeaturePresets[0].DirectionalityMode.PositionMap;

                // The lock applies when the modes offer Adaptive or Dynamic, or when an adaptive
                // tuning feature is present.
                if (directionalityModeMap.ContainsPosition(DirectionalityMode.Adaptive)
                    || directionalityModeMap.ContainsPosition(DirectionalityMode.Dynamic)
                    || _adaptiveTuningFeature != null)
                {
                    // SetPositionEvenIfDisabled writes true whether or not the adjustment is
                    // enabled, and disabling it afterwards holds it there.
                    IsDirectionalityEarToEarEnabled.SetPositionEvenIfDisabled(true);
                    IsDirectionalityEarToEarEnabled.Enabled = false;
                }
            }
            else if (_directionalityE2ERule != null)
            {
                // The other ear's AEC feature and ear-to-ear adjustment are only available at
                // binaural resolution, so the monaural rule receives them here.
                _directionalityE2ERule.OtherSideAecFeature = _otherSideAecFeature;
                _directionalityE2ERule.OtherSideDirectionalityEarToEarAdjustment = _otherSide?.IsDirectionalityEarToEarEnabled;
            }

            // Syncing requires support on both sides; without an other side it is skipped.
            if (SupportsSyncOfDirectionalityAdjustments && _otherSide?.SupportsSyncOfDirectionalityAdjustments == true
                && _otherSide.DirectionalSwitching != null)
            {
                // If this side has no DirectionalSwitching, the null-conditional call leaves the
                // handle null and disconnect has nothing to dispose.
                _directionalSwitchingBinauralDependency = DirectionalSwitching?.DependsOn(_otherSide.DirectionalSwitching, MirrorPositionRule<int>.Common);
            }

            // DNN directionality is kept only when the other ear exists and supports it; otherwise
            // every preset here has DNN directionality, and DNN spatial awareness forced to false,
            // switched off.
            if (_otherSide == null || !_otherSide.SupportsDnnBasedDirectionality())
            {
                foreach (var preset in FeaturePresets)
                {
                    preset.DisableDnnDirectionality();
                    preset?.IsDnnBasedSpatialAwarenessEnabled?.ForcePositionAndDisable(false);
                }
            }
        }

        public void OnBinauralDisconnectReferences()
        {
            _directionalSwitchingBinauralDependency?.Dispose();
            // Clearing the handle after disposing means a repeated disconnect calls nothing.
            _directionalSwitchingBinauralDependency = null;
        }
        #endregion
    }
}
