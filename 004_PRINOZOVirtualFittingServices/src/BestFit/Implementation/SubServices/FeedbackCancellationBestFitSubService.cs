/*
 * For each preset it handles, refreshes the feedback cancellation mode and, if a sensitivity
 * calculator is registered for that preset index, its sensitivity. ApplyBestFitSingle does this
 * for one preset. ApplyBestFitAll runs the base implementation first and then repeats the same
 * pair of updates for every affected index.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices
{
    public class FeedbackCancellationBestFitSubService : BestFitSubServiceBase
    {
        [NeedsDependency]
        private readonly IFeedbackCancellationFeature _feedbackCancellationFeature;
        [NeedsDependency]
        private readonly IReadOnlyList<IFeedbackCancellationSensitivityCalculator> _feedbackCancellationSensitivityCalculators;

        public override void ApplyBestFitSingle(int presetIndex, ITarget target, PatientAgeGroup patientAgeGroup, BestFitSideContext bestFitSideContext, BestFitPreferences preferences)
        {
            // Negative indexes throw before any preset is touched.
            presetIndex.ThrowIfNegative(nameof(presetIndex));
            // Mode first, then sensitivity; a null preset entry skips only the mode update.
            _feedbackCancellationFeature.FeaturePresets[presetIndex]?.UpdateFeedbackCancellationMode();
            GetFeedbackCancellationSensitivityCalculator(presetIndex)?.UpdateFeedbackCancellationSensitivity();
        }

        public override void ApplyBestFitAll(int starNormalPresetIndex, IReadOnlyCollection<int> affectedPresetIndexes, ITarget target, PatientAgeGroup patientAgeGroup, BestFitSideContext bestFitSideContext, BestFitPreferences preferences)
        {
            // The base behaviour runs before the per-preset loop, so the mode and sensitivity
            // updates here come after it.
            base.ApplyBestFitAll(starNormalPresetIndex, affectedPresetIndexes, target, patientAgeGroup, bestFitSideContext, preferences);

            // Only the affected indexes are updated; starNormalPresetIndex is used only in the
            // base call.
            foreach (var presetIndex in affectedPresetIndexes)
            {
                _feedbackCancellationFeature.FeaturePresets[presetIndex].UpdateFeedbackCancellationMode();
                GetFeedbackCancellationSensitivityCalculator(presetIndex)?.UpdateFeedbackCancellationSensitivity();
            }
        }

        /// <summary>
        /// Linear search returning the first calculator with a matching PresetIndex, or null when
        /// the list is null or has no match.
        /// </summary>
        private IFeedbackCancellationSensitivityCalculator GetFeedbackCancellationSensitivityCalculator(int presetIndex) => _feedbackCancellationSensitivityCalculators?.FirstOrDefault(x => x.PresetIndex == presetIndex);
    }
}
