/*
 * Shared helpers that move adjustments by a position delta and turn the outcome into an
 * ExpertAssistantActionResult. Single adjustments go through SetAdjustmentClosestEnabled,
 * per-channel lists through AdjustmentDeltaByFrequency, and exact targets through
 * SetAdjustmentExact. Each reports DisabledActionResultStringKey when nothing it may touch is
 * enabled, AlreadySetActionResultStringKey when the position ends where it started, and a
 * successful result otherwise. Every helper changes, in place, the adjustment objects reached from
 * the feature presets of the IVirtualHearingAid.
 */
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.HearingAid;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant
{
    internal static class ExpertAssistantCommonFunctions
    {
        /// <summary>
        /// Increase or decrease the adjustment by the delta
        /// </summary>
        /// <param name="vha">Virtual hearing aid </param>
        /// <param name="presetIndex">Preset index.</param>
        /// <param name="deltaPosition">Delta position.</param>
        internal static ExpertAssistantActionResult FrequencyTranslationGainAdjustmentOffset(IVirtualHearingAid vha, int presetIndex, int deltaPosition)
        {
            // Both frequency translation helpers read the preset at presetIndex and shift one
            // integer adjustment through AdjustmentDelta, so their result key comes from
            // SetAdjustmentClosestEnabled.
            return AdjustmentDelta(vha.GetComponent<VirtualFitting.Features.FrequencyTranslation.IFrequencyTranslationFeature>()
                .FeaturePresets[presetIndex].FrequencyTranslationGain, deltaPosition);
        }

        /// <summary>
        /// Increase or decrease the adjustment by the delta
        /// </summary>
        /// <param name="vha">Virtual hearing aid </param>
        /// <param name="presetIndex">Preset index.</param>
        /// <param name="deltaPosition">Delta position.</param>
        internal static ExpertAssistantActionResult FrequencyTranslationRangeDeltaAdjustment(IVirtualHearingAid vha, int presetIndex, int deltaPosition)
        {
            return AdjustmentDelta(vha.GetComponent<VirtualFitting.Features.FrequencyTranslation.IFrequencyTranslationFeature>()
                .FeaturePresets[presetIndex].FrequencyTranslationBandwidth, deltaPosition);
        }

        /// <summary>
        /// Increase or decrease the adjustment by the delta
        /// </summary>
        /// <param name="vha">Virtual hearing aid </param>
        /// <param name="presetIndex">Preset index.</param>
        /// <param name="deltaPosition">Delta position.</param>
        internal static ExpertAssistantActionResult GainLoudDeltaAdjustment(IVirtualHearingAid vha, int presetIndex, int deltaPosition)
        {
            // Passing int.MinValue and int.MaxValue as the range lets every Meco product channel
            // pass the frequency filter, so the loud gain of all channels moves.
            // GainSoftDeltaAdjustment does the same for soft gain.
            return GainLoudDeltaAdjustmentByFrequency(vha, presetIndex, deltaPosition, int.MinValue, int.MaxValue);
        }

        /// <summary>
        /// Increase or decrease the adjustment by the delta
        /// </summary>
        /// <param name="vha">Virtual hearing aid </param>
        /// <param name="presetIndex">Preset index.</param>
        /// <param name="deltaPosition">Delta position.</param>
        internal static ExpertAssistantActionResult GainSoftDeltaAdjustment(IVirtualHearingAid vha, int presetIndex, int deltaPosition)
        {
            return GainSoftDeltaAdjustmentByFrequency(vha, presetIndex, deltaPosition, int.MinValue, int.MaxValue);
        }

        /// <summary>
        /// Increase or decrease the adjustment by the delta
        /// </summary>
        /// <param name="vha">Virtual hearing aid </param>
        /// <param name="presetIndex">Preset index.</param>
        /// <param name="deltaPosition">Delta position.</param>
        internal static ExpertAssistantActionResult QuietGainReductionAdjustmentOffset(IVirtualHearingAid vha, int presetIndex, int deltaPosition)
        {
            var preset = vha.GetComponent<VirtualFitting.Features.Meco.IMecoFeature>()
                .FeaturePresets[presetIndex];

            // The target is computed from the current Expansion position, so a delta of -1 from
            // position 3 asks for 2. If the adjustment still reads 3 afterwards, the result is
            // AlreadySet.
            return SetAdjustmentClosestEnabled(preset.Expansion, preset.Expansion.Position + deltaPosition);
        }

        /// <summary>
        /// Increase or decrease the adjustment by the delta
        /// </summary>
        /// <param name="vha">Virtual hearing aid </param>
        /// <param name="presetIndex">Preset index.</param>
        /// <param name="deltaPosition">Delta position.</param>
        internal static ExpertAssistantActionResult SingleMicrophoneNoiseReductionAdjustmentOffset(IVirtualHearingAid vha, int presetIndex, int deltaPosition)
        {
            var preset = vha.GetComponent<VirtualFitting.Features.AEC.IAdvancedEnvironmentClassificationFeature>()
                .FeaturePresets[presetIndex];

            // Follows the same pattern as the Expansion helper, applied to the
            // SpeechInNoiseGainReductionLevel adjustment of the preset in
            // IAdvancedEnvironmentClassificationFeature.
            return SetAdjustmentClosestEnabled(preset.SpeechInNoiseGainReductionLevel, preset.SpeechInNoiseGainReductionLevel.Position + deltaPosition);
        }

        internal static ExpertAssistantActionResult AllGainsDeltaAdjustmentByFrequency(IVirtualHearingAid vha, int presetIndex, int deltaPosition, int startingFrequency, int endingFrequency)
        {
            var meco = vha.GetComponent<VirtualFitting.Features.Meco.IMecoFeature>();

            // The four ByFrequency helpers differ only in which per-channel list of the Meco
            // preset they pass: AllGains, GainLoud, GainSoft or MaxOutput. That list is indexed by
            // channel Index further down.
            return AdjustmentDeltaByFrequency(vha, meco.FeaturePresets[presetIndex].AllGains, deltaPosition, startingFrequency, endingFrequency);
        }

        internal static ExpertAssistantActionResult GainLoudDeltaAdjustmentByFrequency(IVirtualHearingAid vha, int presetIndex, int deltaPosition, int startingFrequency, int endingFrequency)
        {
            var meco = vha.GetComponent<VirtualFitting.Features.Meco.IMecoFeature>();

            return AdjustmentDeltaByFrequency(vha, meco.FeaturePresets[presetIndex].GainLoud, deltaPosition, startingFrequency, endingFrequency);
        }

        internal static ExpertAssistantActionResult GainSoftDeltaAdjustmentByFrequency(IVirtualHearingAid vha, int presetIndex, int deltaPosition, int startingFrequency, int endingFrequency)
        {
            var meco = vha.GetComponent<VirtualFitting.Features.Meco.IMecoFeature>();

            return AdjustmentDeltaByFrequency(vha, meco.FeaturePresets[presetIndex].GainSoft, deltaPosition, startingFrequency, endingFrequency);
        }

        internal static ExpertAssistantActionResult MaxOutputDeltaAdjustmentByFrequency(IVirtualHearingAid vha, int presetIndex, int deltaPosition, int startingFrequency, int endingFrequency)
        {
            var meco = vha.GetComponent<VirtualFitting.Features.Meco.IMecoFeature>();

            return AdjustmentDeltaByFrequency(vha, meco.FeaturePresets[presetIndex].MaxOutput, deltaPosition, startingFrequency, endingFrequency);
        }

        /// <summary>
        /// Generic counterpart to SetAdjustmentClosestEnabled that assigns the target directly
        /// instead of asking for the closest enabled position. It compares with Equals so it works
        /// for any T.
        /// </summary>
        internal static ExpertAssistantActionResult SetAdjustmentExact<T>(IAdjustment<T> adjustment, T newPosition)
        {
            if (adjustment.Enabled)
            {
                if (adjustment.Position.Equals(newPosition))
                {
                    return new ExpertAssistantActionResult(ExpertAssistantService.AlreadySetActionResultStringKey);
                }
                else
                {
                    T originalValue = adjustment.Position;

                    adjustment.Position = newPosition;


                    // Compares again after the assignment, so an adjustment that keeps its old
                    // Position reports AlreadySet instead of success.
                    if (adjustment.Position.Equals(originalValue))
                    {
                        return new ExpertAssistantActionResult(ExpertAssistantService.AlreadySetActionResultStringKey);
                    }

                    return new ExpertAssistantActionResult();
                }
            }
            else
            {
                return new ExpertAssistantActionResult(ExpertAssistantService.DisabledActionResultStringKey);
            }
        }

        /// <summary>
        /// Returns true only when vha is not null, the feedback cancellation feature is supported,
        /// and the patient age group is not Pediatric. A missing patient information feature counts
        /// as not Pediatric.
        /// </summary>
        internal static bool FeedbackCancellerSupported(IVirtualHearingAid vha)
        {
            if (vha != null && vha.IsComponentSupported<VirtualFitting.Features.FeedbackCancellation.IFeedbackCancellationFeature>(false))
            {
                VirtualFitting.Features.PatientInfo.IPatientInformationFeature patientInformationFeature = vha?.GetComponent<VirtualFitting.Features.PatientInfo.IPatientInformationFeature>();

                if (patientInformationFeature == null)
                {
                    return true;
                }

                if (patientInformationFeature.PatientAgeGroup != VirtualFitting.ComponentFramework.Data.PatientAgeGroup.Pediatric)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Turns a relative delta into an absolute target, so position 4 with delta +2 becomes 6,
        /// and leaves the checks to SetAdjustmentClosestEnabled.
        /// </summary>
        private static ExpertAssistantActionResult AdjustmentDelta(IAdjustment<int> adjustment, int deltaPosition)
        {
            return SetAdjustmentClosestEnabled(adjustment, adjustment.Position + deltaPosition);
        }

        /// <summary>
        /// A disabled adjustment is left untouched and reports DisabledActionResultStringKey. A
        /// target equal to the current position returns AlreadySet without calling
        /// SetClosestEnabledPosition.
        /// </summary>
        private static ExpertAssistantActionResult SetAdjustmentClosestEnabled(IAdjustment<int> adjustment, int newPosition)
        {
            if (adjustment.Enabled)
            {
                if (adjustment.Position.Equals(newPosition))
                {
                    return new ExpertAssistantActionResult(ExpertAssistantService.AlreadySetActionResultStringKey);
                }
                else
                {
                    int prevPosition = adjustment.Position;

                    adjustment.SetClosestEnabledPosition(newPosition);

                    // Judges the outcome from Position after the call rather than from the
                    // requested target, so a call that leaves the position where it was reports
                    // AlreadySet.
                    if (adjustment.Position == prevPosition)
                    {
                        return new ExpertAssistantActionResult(ExpertAssistantService.AlreadySetActionResultStringKey);
                    }

                    return new ExpertAssistantActionResult();
                }
            }
            else
            {
                return new ExpertAssistantActionResult(ExpertAssistantService.DisabledActionResultStringKey);
            }
        }

        private static ExpertAssistantActionResult AdjustmentDeltaByFrequency(IVirtualHearingAid vha, IReadOnlyList<IAdjustment<int>> adjustmentList, int deltaPosition, int startingFrequency, int endingFrequency)
        {
            // Keeps only channels lying entirely inside the range: LowFrequency must be at least
            // startingFrequency and HighFrequency at most endingFrequency. With a range of 1875 to
            // 9750, a channel from 1000 to 2000 is skipped because it starts below 1875, while one
            // from 2000 to 4000 is kept. The query is evaluated lazily by the foreach below.
            IEnumerable<TeldeLia.Definition.ProductStructures.IProductChannel> productChannels = vha.ChannelConfiguration.MecoProductChannels.Where
                (pc => pc.LowFrequency >= startingFrequency && pc.HighFrequency <= endingFrequency);

            int newPosition;

            var availableAdjustments = false;
            var updatedPosition = false;

            foreach (TeldeLia.Definition.ProductStructures.IProductChannel pc in productChannels)
            {
                // Channel Index selects the matching entry of the adjustment list, so the list
                // needs an entry for every index the channel configuration reports. Each enabled
                // entry moves by the same delta from its own position.
                IAdjustment<int> adjustment = adjustmentList[pc.Index];

                if (adjustment.Enabled)
                {
                    availableAdjustments = true;

                    int prevPosition = adjustment.Position;

                    newPosition = adjustment.Position + deltaPosition;
                    adjustment.SetClosestEnabledPosition(newPosition);

                    if (prevPosition != adjustment.Position)
                    {
                        updatedPosition = true;
                    }
                }
            }

            // When no enabled adjustment lies in range, including a range that matches no channel,
            // the result is disabled. Otherwise AlreadySet means none moved, and one moved channel
            // is enough for success.
            if (!availableAdjustments)
            {
                return new ExpertAssistantActionResult(ExpertAssistantService.DisabledActionResultStringKey);
            }

            if (!updatedPosition)
            {
                return new ExpertAssistantActionResult(ExpertAssistantService.AlreadySetActionResultStringKey);
            }

            return new ExpertAssistantActionResult();
        }
    }
}
