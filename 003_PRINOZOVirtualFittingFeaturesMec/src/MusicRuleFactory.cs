using System;
using System.Collections.Generic;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.TargetGeneration;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation
{
    /// <summary>
    /// Factory class use to create <see cref="IMusicRule" />
    /// </summary>
    /// <seealso cref="PRINOZO.VirtualFitting.Features.Meco.Implementation.IMusicRuleFactory" />
    public class MusicRuleFactory : IMusicRuleFactory
    {
        /// <summary>
        /// Held for the life of the factory and passed unchanged into every rule it creates, so
        /// every music rule built by one factory shares the same compression ratio cap.
        /// </summary>
        private double _defaultMaximumCompressionRatio;

        /// <summary>
        /// Initializes a new instance of the <see cref="MusicRuleFactory"/> class.
        /// </summary>
        /// <param name="defaultMaximumCompressionRatio">The default maximum compression ratio.</param>
        public MusicRuleFactory(double defaultMaximumCompressionRatio)
        {
            // The value is neither range-checked nor validated here; whatever is supplied becomes
            // the cap that every rule this factory creates receives.
            _defaultMaximumCompressionRatio = defaultMaximumCompressionRatio;
        }

        /// <summary>
        /// Creates the music rule.
        /// </summary>
        /// <param name="softThresholdDigitalValuesProvider">The soft threshold digital values provider.</param>
        /// <param name="loudThresholdDigitalValuesProvider">The loud threshold digital values provider.</param>
        /// <param name="dspChannels">The DSP channels.</param>
        /// <param name="targetProvider">The target provider.</param>
        /// <param name="musicFeature">The music feature.</param>
        /// <param name="syncCloneWithSourceVirtualHearingAidUpdatesAction">The synchronize clone VHA with source VHA updates action.</param>
        /// <param name="inputLevelCategory">The input level category.</param>
        /// <param name="presetIndex">Index of the preset.</param>
        /// <param name="productChannelIndex">Index of the product channel.</param>
        /// <param name="productChannels">The product channels.</param>
        /// <param name="isDedicatedMusicEnabled">Function to check if dedicated music is enabled.</param>
        /// <param name="unconstrainedAdjustment">The unconstrained adjustment.</param>
        /// <param name="isAdjacentChannel">If true this is an adjacent channel.</param>
        /// <param name="oclThresholdValuesProvider">The OCL threshold values provider.</param>
        /// <param name="theOtherAdjustment">The adjustment for the other channel.  For music it will be speech, for speech it will be dedicated music.</param>
        /// <param name="theOtherUnconstrainedAdjustment">Other unconstrained adjustment.</param>
        /// <param name="moderateAdjustment">The moderate adjustment.</param>
        /// <param name="unconstrainedModerateAdjustment">The unconstrained moderate adjustment.</param>
        /// <param name="allGainAdjustment">All music gain adjustment.</param>
        /// <param name="adjacentChannelIndex">Index of the adjacent channel.</param>
        /// <param name="unconstrainedAdjacentAdjustment">The unconstrained adjacent adjustment.</param>
        /// <param name="volumeControl">The volume control, only required for music offset rules.</param>
        /// <returns>New music rule.</returns>
        public ILimitPositionDedicatedMusicRule CreateMusicRule(
            Func<IReadOnlyList<double>> softThresholdDigitalValuesProvider,
            Func<IReadOnlyList<double>> loudThresholdDigitalValuesProvider,
            IEnumerable<int> dspChannels,
            ITargetGainProvider targetProvider,
            IMusicFeature musicFeature,
            Action<IVirtualHearingAid> syncCloneWithSourceVirtualHearingAidUpdatesAction,
            InputLevelCategory inputLevelCategory,
            int presetIndex,
            int productChannelIndex,
            IReadOnlyList<IProductChannel> productChannels,
            Func<bool> isDedicatedMusicEnabled,
            IAdjustment<int> unconstrainedAdjustment,
            bool isAdjacentChannel,
            Func<IReadOnlyList<double>> oclThresholdValuesProvider,
            IAdjustment<int> theOtherAdjustment,
            IAdjustment<int> theOtherUnconstrainedAdjustment,
            IAdjustment<int> moderateAdjustment,
            IAdjustment<int> unconstrainedModerateAdjustment,
            IAdjustment<int> allGainAdjustment,
            int adjacentChannelIndex = default(int),
            IAdjustment<int> unconstrainedAdjacentAdjustment = null,
            IModelInputVolumeControl volumeControl = null)
        {
            // Each call builds a fresh ModeledResponseProviderFactory, so no modeled-response
            // state is shared between the rules this factory returns.
            return new LimitPositionDedicatedMusicRule(
                softThresholdDigitalValuesProvider,
                loudThresholdDigitalValuesProvider,
                dspChannels,
                targetProvider,
                new ModeledResponseProviderFactory(),
                musicFeature,
                syncCloneWithSourceVirtualHearingAidUpdatesAction,
                inputLevelCategory,
                presetIndex,
                productChannelIndex,
                productChannels,
                isDedicatedMusicEnabled,
                unconstrainedAdjustment,
                isAdjacentChannel,
                oclThresholdValuesProvider,
                theOtherAdjustment,
                theOtherUnconstrainedAdjustment,
                moderateAdjustment,
                unconstrainedModerateAdjustment,
                allGainAdjustment,
                _defaultMaximumCompressionRatio,
                adjacentChannelIndex,
                unconstrainedAdjacentAdjustment,
                volumeControl);
        }
    }
}
