/*
 * Copies two CROS settings from a source hearing aid: the feature-wide BiCrosBalance adjustment
 * and the per-preset CrosBiCrosMode. Which of the two is copied first depends on the destination's
 * current BiCrosBalance state, so the two helpers are kept separate and can be called in either
 * order. Nothing changes when the source aid lacks the CROS component.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices
{
    public class CrosSwapFitSubService : FeatureWithPresetsSwapFitSubServiceBase
    {
        [NeedsDependency]
        private readonly ICrosFeature _crosFeature;

        public override void CopySettingsFrom(IVirtualHearingAid sourceVirtualHearingAid, IReadOnlyList<PresetMapping> presetMap, bool isDuringReceiverChange)
        {
            var sourceFeature = sourceVirtualHearingAid.GetComponent<ICrosFeature>();
            if (sourceFeature == null)
            {
                return;
            }

            // A null BiCrosBalance counts as disabled. When it is enabled, the balance is copied
            // before the presets; otherwise the presets go first and the balance last.
            bool biCrosBalanceEnabled = _crosFeature.BiCrosBalance?.Enabled ?? false;

            if (biCrosBalanceEnabled)
            {
                CopyProperties(sourceFeature, _crosFeature);
                CopyPresets(sourceFeature, _crosFeature, isDuringReceiverChange, presetMap);
            }
            else
            {
                CopyPresets(sourceFeature, _crosFeature, isDuringReceiverChange, presetMap);
                CopyProperties(sourceFeature, _crosFeature);
            }
        }

        /// <summary>
        /// Each destination preset chosen by ForEachSupportedPreset takes CrosBiCrosMode from the
        /// source preset at the mapped index.
        /// </summary>
        private void CopyPresets(ICrosFeature sourceFeature, ICrosFeature destFeature, bool isDuringReceiverChange, IReadOnlyList<PresetMapping> presetMap)
        {
            ForEachSupportedPreset(destFeature, (ICrosFeaturePreset destPreset, int sourceIndex) =>
            {
                var fromPreset = sourceFeature.FeaturePresets[sourceIndex];
                destPreset.CrosBiCrosMode.SwapFromAdjustment(fromPreset.CrosBiCrosMode);
            }, isDuringReceiverChange, presetMap);
        }

        private static void CopyProperties(ICrosFeature sourceFeature, ICrosFeature destFeature)
        {
            destFeature.BiCrosBalance.SwapFromAdjustment(sourceFeature.BiCrosBalance);
        }
    }
}
