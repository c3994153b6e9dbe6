/*
 * Applies an environment adjustment to a preset by updating that preset's enabled flag. It reads
 * the preset's environment adjustment and sets the enabled adjustment to true unless the
 * environment position is Disabled.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Services.Environments.Implementation.SubServices;

namespace PRINOZO.VirtualFitting.Features.PresetEnabled.Implementation
{
    /// <summary>
    /// Overrides the Environment subservice to respect the isEnabled feature
    /// </summary>
    public class PresetEnabledEnvironmentSubService : EnvironmentsSubServiceBase
    {
        [Common.ComponentFramework.NeedsDependency]
        private IPresetEnabledFeature _presetEnabledFeature;

        /// <summary>
        /// Apply environment adjustments with consideration for the isEnabled feature
        /// </summary>
        public override void ApplyEnvironmentChanges(int targetPresetIndex, int starNormalPresetIndex, bool targetMatchOnly = false, bool allowPositionChanges = true)
        {
            // Presets that do not implement IPresetEnabledFeaturePresetInternal are left
            // untouched.
            if (!(_presetEnabledFeature.FeaturePresets[targetPresetIndex] is IPresetEnabledFeaturePresetInternal presetToActivate)) return;

            IAdjustment<bool> isEnabledAdjust = presetToActivate.IsPresetEnabled;
            var envAdj = GetEnvironmentAdjustment(targetPresetIndex, true);
            
            // For example, an environment of Disabled makes the flag false, and any other
            // environment makes it true.
            isEnabledAdjust.Position = !envAdj.Position.Equals(EnvironmentName.Disabled);
        }
    }
}
