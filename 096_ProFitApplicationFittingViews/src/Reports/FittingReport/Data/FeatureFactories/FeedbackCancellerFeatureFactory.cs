/*
 * Reports the feedback-cancellation mode of each non-custom preset of a fitting instrument's
 * virtual hearing aid as one feature with a single Feedback sub-feature. Instruments set up as
 * contralateral CROS devices get no feature, nor do hearing aids without a feedback-cancellation
 * component; in both cases Create returns null. Disabled presets show the false marker, and
 * enabled ones show the label of their current mode.
 */
#region

using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

#endregion

namespace ProFit.Application.FittingViews.Reports.FittingReport.Data.FeatureFactories
{
    public class FeedbackCancellerFeatureFactory : FittingReportFeatureFactory
    {
        #region Fields
        private readonly IFittingInstrument fittingInstrument;
        #endregion

        #region Public Methods
        public FeedbackCancellerFeatureFactory(IFittingInstrument fittingInstrument)
        {
            this.fittingInstrument = fittingInstrument;
        }

        public override FittingReportFeature Create()
        {
            var crosFeature = fittingInstrument.VirtualHearingAid?.GetComponent<ICrosFeature>();
            // Only a contralateral CROS device is skipped; a hearing aid with no CROS component,
            // or with any other CROS type, carries on.
            if (crosFeature != null && crosFeature.CrosDeviceType == CrosDeviceType.ContralateralCros)
            {
                return null;
            }

            var feedbackCancellationFeature = fittingInstrument.VirtualHearingAid.GetComponent<IFeedbackCancellationFeature>();
            if (feedbackCancellationFeature == null)
            {
                return null;
            }

            // One value per non-custom preset in FeaturePresets order, using the same preset
            // filter and disabled-preset rule as the CROS factory.
            var subFeatureValues = feedbackCancellationFeature.FeaturePresets
                .Where(preset => !fittingInstrument.VirtualHearingAid.IsCustomPreset(preset.PresetIndex))
                .Select
                (
                    preset =>
                    {
                        if (!fittingInstrument.VirtualHearingAid.IsPresetEnabled(preset.PresetIndex))
                        {
                            return new StringValue {Value = FalseStringValue};
                        }

                        var feedbackCancellationMode = preset.FeedbackCancellationMode;
                        return new StringValue {Value = feedbackCancellationMode.GetCatLabelForCurrentPosition()};
                    }
                ).ToList();

            var subFeature = new FittingReportSubFeature
            {
                SubFeatureName = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Feedback),
                SubFeatureType = FittingReportSubFeatureType.Feedback,
                Values = subFeatureValues
            };

            // Wraps the single sub-feature in a list, the type FittingReportFeature.SubFeatures
            // holds.
            var subFeatures = new[] {subFeature}.ToList();

            return new FittingReportFeature {FeatureName = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FeedbackCancellation), SubFeatures = subFeatures};
        }
        #endregion
    }
}
