/*
 * Decides, for one preset, which feedback-potential steps run and in what order. The record holds
 * three ready-made combinations of step flags. The service maps preferences to either all steps or
 * none, and skips mobile presets and cases where no environment-classification preset supports
 * monaural noise reduction. Otherwise it calculates gain-margin-impacted settings with the chosen
 * flags, and moves channel gains below maximum stable gain only when requested and the
 * potential-feedback service reports feedback potential.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using System.Linq;

namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices
{
    /// <summary>
    /// Properties have private init, so code outside the record can't set any flag; a plain new
    /// instance has all three flags false. As a record, instances compare by value.
    /// </summary>
    public record FeedbackPotentialManagementOperation
    {
        public bool CalculateMidFrequencyManagementSetting { get; private init; }

        public bool CalculateFastCompressorChannelMaskSetting { get; private init; }

        public bool MoveChannelGainsBelowMaxStableGain { get; private init; }

        /// <summary>
        /// Do NOT Calculate Gain Margin Impacted Setting nor MFM Setting nor Move Channel Gains Below Max Stable Gain
        /// </summary>
        public static FeedbackPotentialManagementOperation None { get; } = new FeedbackPotentialManagementOperation
        {
            CalculateMidFrequencyManagementSetting = false,
            CalculateFastCompressorChannelMaskSetting = false,
            MoveChannelGainsBelowMaxStableGain = false
        };

        /// <summary>
        /// Calculate Gain Margin Impacted Setting , MFM Setting , and Move Channel Gains Below Max Stable Gain
        /// </summary>
        public static FeedbackPotentialManagementOperation ManageAllSettingsAndFeatures { get; } = new FeedbackPotentialManagementOperation
        {
            CalculateMidFrequencyManagementSetting = true,
            CalculateFastCompressorChannelMaskSetting = true,
            MoveChannelGainsBelowMaxStableGain = true
        };

        /// <summary>
        /// Calculate Gain Margin Impacted Setting (Not MFM ( Programmer responsibility )),Do Not Move Channel Gains Below Max Stable Gain
        /// </summary>
        public static FeedbackPotentialManagementOperation CalculateGainMarginImpactedSettingsExcludingMfm { get; } = new FeedbackPotentialManagementOperation
        {
            CalculateMidFrequencyManagementSetting = false,
            CalculateFastCompressorChannelMaskSetting = true,
            MoveChannelGainsBelowMaxStableGain = false
        };
    }

    public class FeedbackPotentialBestFitSubService : IFeedbackPotentialBestFitSubService
    {
        [NeedsDependency]
        private readonly IPotentialFeedbackService _potentialFeedbackService;
        [NeedsDependency]
        private readonly IAdvancedEnvironmentClassificationFeature _advancedEnvironmentClassificationFeature;
        [NeedsDependency]
        private readonly IPresetConfiguration _presetConfiguration;

        public void ManageFeedbackPotentialForPreset(int presetIndex, BestFitPreferences preferences)
        {
            // A null preferences object, or a false flag, yields None.
            var managementOperation = preferences?.MoveChannelsBelowMaxStableGain == true 
                ? FeedbackPotentialManagementOperation.ManageAllSettingsAndFeatures 
                : FeedbackPotentialManagementOperation.None;
            ManageFeedbackPotentialForPreset(presetIndex, managementOperation);
        }

        public void ManageFeedbackPotentialForPreset(int presetIndex, FeedbackPotentialManagementOperation managementOperation)
        {
            // Mobile presets are skipped before any calculation.
            if (_presetConfiguration.MobilePresets.Contains(presetIndex))
            {
                // No Feedback Potential Management for Mobile
                return;
            }

            // The check spans all environment-classification presets, not just presetIndex: one
            // preset that supports monaural noise reduction enables management for every preset,
            // and null presets are ignored.
            bool canMoveChannelBelowMaxStableGain = CanMoveChannelsBelowMaxStableGain();

            if (!canMoveChannelBelowMaxStableGain)
            {
                return;
            }

            // Runs for every non-skipped preset, even with None, in which case both flags are
            // passed as false.
            _potentialFeedbackService.CalculateGainMarginImpactedSettingsForPreset(presetIndex, 
                managementOperation.CalculateMidFrequencyManagementSetting, 
                managementOperation.CalculateFastCompressorChannelMaskSetting);

            // The existence check comes after the settings calculation, so it sees the settings
            // just calculated.
            if (managementOperation.MoveChannelGainsBelowMaxStableGain && 
                _potentialFeedbackService.DoesFeedbackPotentialExistForPreset(presetIndex))
            {
                _potentialFeedbackService.MoveChannelsBelowMaxStableGain(presetIndex);

            }
        }

        private bool CanMoveChannelsBelowMaxStableGain()
        {
            return _advancedEnvironmentClassificationFeature.FeaturePresets.Any(p => p?.SupportsMonauralNoiseReduction == true);
        }
    }
}
