/*
 * Takes the first of a preset's mobile presets as its mobile preset index, or the default value
 * zero when there are none.
 */
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    public static class PresetConfigurationExtensions
    {
        public static int GetMobilePresetIndex(this IPresetConfiguration preset)
        {
            return preset.MobilePresets.FirstOrDefault();
        }
    }
}
