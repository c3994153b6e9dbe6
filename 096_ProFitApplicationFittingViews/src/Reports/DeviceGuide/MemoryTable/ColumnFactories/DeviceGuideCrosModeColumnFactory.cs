/*
 * Fills the CROS mode column with one value per preset. A disabled preset shows the "none" text. A
 * preset whose CROS feature has BiCROS mode enabled shows the label of that setting's current
 * position. Every other preset shows a "no adjust" text if it is an auto-streaming preset, and
 * "program not used" otherwise.
 */
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingViews.Reports.DeviceGuide.Translation;
using ProFit.Framework.Utils;

namespace ProFit.Application.FittingViews.Reports.DeviceGuide.MemoryTable.ColumnFactories
{
    public class DeviceGuideCrosModeColumnFactory : ProgramTableColumnFactory
    {
        protected override string ColumnName => DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.CrosTable_CrosModeLabel);

        protected override string GetValue(int presetIndex, IVirtualHearingAid vha)
        {
            if (!vha.IsPresetEnabled(presetIndex))
            {
                return DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceGuide_None);
            }

            // The null-conditional makes an aid without a CROS component yield null here, so it
            // falls through to the streaming check.
            var preset = vha.GetComponent<ICrosFeature>()?.FeaturePresets[presetIndex];
            if (preset != null && preset.CrosBiCrosMode.Enabled)
            {
                return preset.CrosBiCrosMode.GetCatLabelForCurrentPosition();
            }

            // Reached when there is no CROS preset or BiCROS mode is disabled.
            return vha.IsAutoStreamingPreset(presetIndex)
                ? DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceGuide_CrosModeNoAdjust)
                : DeviceGuideTranslator.GetString(ProFitStringEnums.ProFitStringKeys.DeviceGuide_ProgramNotUsed);
        }
    }
}
