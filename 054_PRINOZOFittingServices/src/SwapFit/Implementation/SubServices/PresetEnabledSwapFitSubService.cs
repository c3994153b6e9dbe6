/*
 * Swap-fits which presets are in rotation, returning early when the source lacks the
 * preset-enabled feature.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.PresetEnabled;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices
{
    public class PresetEnabledSwapFitSubService : SwapFitFeatureSubServiceBase
    {
        [NeedsDependency]
        private readonly IPresetEnabledFeature _presetEnabledFeature;

        public override void CopySettingsFrom(IVirtualHearingAid sourceVirtualHearingAid, bool isDuringReceiverChange)
        {
            var sourceFeature = sourceVirtualHearingAid.GetComponent<IPresetEnabledFeature>();
            if (sourceFeature == null)
            {
                return;
            }

            // A destination without the preset-four setting is left alone. One that has it, paired
            // with a source that does not, is set to false rather than copied.
            if (_presetEnabledFeature.IsPresetFourInRotation != null)
            {
                if (sourceFeature.IsPresetFourInRotation == null)
                {
                    _presetEnabledFeature.IsPresetFourInRotation.TrySetPosition(false);
                }
                else
                {
                    _presetEnabledFeature.IsPresetFourInRotation.SwapFromAdjustment(sourceFeature.IsPresetFourInRotation, false);
                }
            }
            // The custom preset flag is swapped whatever happened with preset four.
            _presetEnabledFeature.IsCustomPresetInRotation.SwapFromAdjustment(sourceFeature.IsCustomPresetInRotation, false);
        }
    }
}
