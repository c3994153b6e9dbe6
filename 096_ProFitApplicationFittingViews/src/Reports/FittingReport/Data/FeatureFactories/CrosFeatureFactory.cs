/*
 * Reports the CROS mode of each non-custom preset of a virtual hearing aid as one feature with a
 * single CrosMode sub-feature. Create returns null when there is no hearing aid, no CROS
 * component, or the device type is None, so callers must handle a missing feature. Disabled
 * presets give the false marker, and enabled ones get their mode text from
 * GetStringForCrosAdjustment.
 */
#region

using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;

#endregion

namespace ProFit.Application.FittingViews.Reports.FittingReport.Data.FeatureFactories
{
    public class CrosFeatureFactory : FittingReportFeatureFactory
    {
        #region Fields
        private readonly IVirtualHearingAid _vha;
        #endregion

        #region Public Methods
        public CrosFeatureFactory(IVirtualHearingAid vha)
        {
            _vha = vha;
        }

        public override FittingReportFeature Create()
        {
            var crosFeature = _vha?.GetComponent<ICrosFeature>();
            // Null here means either no hearing aid was given or it has no CROS component.
            if (crosFeature == null)
            {
                return null;
            }

            if (crosFeature.CrosDeviceType == CrosDeviceType.None)
            {
                return null;
            }

            // Custom presets are dropped, so the value list has one entry per remaining preset in
            // FeaturePresets order.
            var subFeatureValues = crosFeature.FeaturePresets
                .Where(preset => !_vha.IsCustomPreset(preset.PresetIndex))
                .Select
                (
                    preset =>
                    {
                        if (!_vha.IsPresetEnabled(preset.PresetIndex))
                        {
                            return new StringValue {Value = FalseStringValue};
                        }

                        var crosModeForPreset = GetStringForCrosAdjustment(preset.CrosBiCrosMode);
                        return new StringValue {Value = crosModeForPreset};
                    }
                ).ToList();

            var subFeature = new FittingReportSubFeature
            {
                SubFeatureName = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.CrosMode),
                SubFeatureType = FittingReportSubFeatureType.CrosMode,
                Values = subFeatureValues
            };

            var subFeatures =  new List<FittingReportSubFeature> { subFeature };

            return new FittingReportFeature {FeatureName = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Cros), SubFeatures = subFeatures};
        }


        /// <summary>
        /// Maps a CROS/BiCROS adjustment to report text: a missing or disabled adjustment gives the
        /// n/a marker, HearingAidOnly gets a translated string, and any other position uses the
        /// label of its current position.
        /// </summary>
        private static string GetStringForCrosAdjustment(IAdjustment<CrosBiCrosMode> adjustment)
        {
            if (adjustment == null || !adjustment.Enabled)
            {
                return NotAvailableStringValue;
            }

            if (adjustment.Position == CrosBiCrosMode.HearingAidOnly)
            {
                return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.CrosHearingAidOnly);
            }

            return adjustment.GetCatLabelForCurrentPosition();
        }
        #endregion
    }
}
