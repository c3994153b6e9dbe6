/*
 * String-backed enumeration of vent sizes, with one helper that picks a default vent from an
 * audiogram. GetDefaultVent averages the air-conduction thresholds at 500 and 1000 Hz and maps the
 * average to Large, Medium or Small. Unknown, Occluded and Open are never returned by that helper.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    public class ModelingVent : StringEnumerationBase<ModelingVent>
    {
        public ModelingVent()
        {
        }

        public ModelingVent(string vent)
            : base(vent)
        {
        }

        public static ModelingVent Unknown { get; } = new ModelingVent("Unknown");
        public static ModelingVent Occluded { get; } = new ModelingVent("Occluded");
        public static ModelingVent Small { get; } = new ModelingVent("Small");
        public static ModelingVent Medium { get; } = new ModelingVent("Medium");
        public static ModelingVent Large { get; } = new ModelingVent("Large");
        public static ModelingVent Open { get; } = new ModelingVent("Open");

        public static ModelingVent GetDefaultVent(IAudiogram audiogram)
        {
            audiogram.ThrowIfNull(nameof(audiogram));
            // The lookups below index 500 and 1000 directly, so they rely on the filled spectrum
            // containing both frequencies.
            var normalizedThresholds = AudiogramSpectrum.FillPotentiallyMissingAudiogramDataForAcousticOptions(audiogram.AirConductionThresholds);
            double defaultVentingFrequency = (normalizedThresholds[500].Value + normalizedThresholds[1000].Value) / 2;
            // For example, 30 and 50 average to 40, which is Large. An average of exactly 55 falls
            // through to Small. Anything strictly between 40 and 55, such as 50, is Medium.
            if (defaultVentingFrequency <= 40)
            {
                return ModelingVent.Large;
            }
            else if (defaultVentingFrequency > 40 && defaultVentingFrequency < 55)
            {
                return ModelingVent.Medium;
            }
            else
            {
                return ModelingVent.Small;
            }
        }
    }
}
