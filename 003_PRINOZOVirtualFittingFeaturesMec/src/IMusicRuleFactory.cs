/*
 * Declares one factory method that builds a dedicated music rule for one preset and product
 * channel, from threshold value providers, target gains, the music feature and several gain
 * adjustments.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation
{
    /// <summary>
    /// Creates the rules that keep the gains of a dedicated music preset within what the music targets allow.
    /// </summary>
    public interface IMusicRuleFactory
    {
        /// <summary>
        /// Thresholds and the enable state arrive as delegates, so the rule gets them by calling
        /// back rather than from fixed copies; the last three parameters can be left out, which
        /// gives channel index 0 and a null adjustment and volume control.
        /// </summary>
        ILimitPositionDedicatedMusicRule CreateMusicRule(Func<IReadOnlyList<double>> softThresholdDigitalValuesProvider,
            Func<IReadOnlyList<double>> loudThresholdDigitalValuesProvider, IEnumerable<int> dspChannels, ITargetGainProvider targetProvider,
            IMusicFeature musicFeature, Action<IVirtualHearingAid> syncCloneWithSourceVirtualHearingAidUpdatesAction,
            InputLevelCategory inputLevelCategory, int presetIndex, int productChannelIndex, IReadOnlyList<IProductChannel> productChannels,
            Func<bool> isDedicatedMusicEnabled, IAdjustment<int> unconstrainedAdjustment, bool isAdjacentChannel,
            Func<IReadOnlyList<double>> oclThresholdValuesProvider, IAdjustment<int> theOtherAdjustment, IAdjustment<int> theOtherUnconstrainedAdjustment,
            IAdjustment<int> moderateAdjustment, IAdjustment<int> unconstrainedModerateAdjustment, IAdjustment<int> allGainAdjustment,
            int adjacentChannelIndex = default(int), IAdjustment<int> unconstrainedAdjacentAdjustment = null, IModelInputVolumeControl volumeControl = null);
    }
}
