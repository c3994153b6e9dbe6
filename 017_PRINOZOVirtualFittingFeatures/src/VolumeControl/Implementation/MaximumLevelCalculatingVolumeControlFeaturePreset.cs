/*
 * Runs the maximum applied volume calculation for a single preset, selected by a non-negative
 * preset index. Once dependencies are resolved, it takes that preset's all-gains adjustments from
 * the meco feature and listens to the preset's environment if an environments feature exists.
 * Entering a disabled environment resets the levels to the default, and leaving one recomputes
 * them from the current gains. ForceRefresh does the same check against the current environment.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Meco;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation
{
    public class MaximumLevelCalculatingVolumeControlFeaturePreset : MaximumAppliedVolumeCalculationBase, IAppliedMaximumLevelAccess
    {
        /// <summary>
        /// Optional, so it may stay null; CurrentEnvironment is then null as well.
        /// </summary>
        [Common.ComponentFramework.NeedsDependency(Required = false)]
        private readonly IEnvironmentsFeature _environmentsFeature;
        [Common.ComponentFramework.NeedsDependency]
        private readonly IMecoFeature _mecoFeature;

        public MaximumLevelCalculatingVolumeControlFeaturePreset(
            int presetIndex,
            IParameterValueProviderFactory parameterValueProviderFactory,
            IReadOnlyList<IProductChannel> mecoProductChannels,
            PRINOZO.Common.ComponentFramework.Data.ParameterIdentifier maxAppliedVolumeLevelParameterIdentifier,
            Common.Logging.Logger logger
            ) : base(parameterValueProviderFactory, mecoProductChannels, maxAppliedVolumeLevelParameterIdentifier, logger)
        {
            PresetIndex = presetIndex.ThrowIfNegative(nameof(presetIndex));
        }
      
        /// <summary>
        /// Each feature is used only if it was supplied; without the meco feature,
        /// AllGainsAdjustments stays unset.
        /// </summary>
        protected override void SetUpDependencies()
        {
            if (_mecoFeature != null)
            {
                AllGainsAdjustments = _mecoFeature.FeaturePresets[PresetIndex].AllGains;
            }

            if (_environmentsFeature != null)
            {
                // This class sets or clears channel maximum applied level
                _environmentsFeature.FeaturePresets[PresetIndex].Environment.PositionChanged += OnEnvironmentPositionChanged;
            }
        }

        private void OnEnvironmentPositionChanged(object sender,
            PositionChangedEventArgs<EnvironmentName> positionChangedEventArgs)
        {
            var oldEnvironment = positionChangedEventArgs.OldPosition;
            var newEnvironment = positionChangedEventArgs.NewPosition;
            // Only a change between an enabled and a disabled environment counts; a move between
            // two enabled or two disabled environments does nothing here.
            var enteringDisabledEnvironment = !oldEnvironment.IsDisabledEnvironment && newEnvironment.IsDisabledEnvironment;
            var leavingDisabledEnvironment = oldEnvironment.IsDisabledEnvironment && !newEnvironment.IsDisabledEnvironment;

            // When entering the disabled yuv environment we reset the channel max applied level to what it would be if
            // we were operating at the neutral position.
            if (enteringDisabledEnvironment)
            {
                SetDefaultChannelMaxAppliedVolumeLevel();
                return;
            }
            
            if (leavingDisabledEnvironment)
            {
                SetChannelMaxAppliedVolumeLevel();
            }
        }

        public int PresetIndex { get; }

        /// <summary>
        /// Null when there is no environments feature, or when the preset or its environment is
        /// null.
        /// </summary>
        protected override EnvironmentName CurrentEnvironment => _environmentsFeature?.FeaturePresets[PresetIndex]?.Environment?.Position;

        public void ForceRefresh()
        {
            // Without a current environment the level is recomputed.
            if (CurrentEnvironment?.IsDisabledEnvironment == true)
            {
                SetDefaultChannelMaxAppliedVolumeLevel();
                return;
            }
            
            SetChannelMaxAppliedVolumeLevel();
        }
    }
}
