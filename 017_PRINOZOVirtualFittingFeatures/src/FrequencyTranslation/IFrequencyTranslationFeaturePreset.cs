using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.FrequencyTranslation
{
    /// <summary>
    /// Frequency Translation settings for a preset.
    /// </summary>
    public interface IFrequencyTranslationFeaturePreset : IFeaturePreset
    {
        /// <summary>   
        /// Gets the current bandwidth parameter set.
        /// </summary>
        BandwidthParameterSet CurrentBandwidthParameterSet { get; }

        /// <summary>
        /// Gets a value indicating whether this feature is enabled.
        /// </summary>
        IAdjustment<bool> IsFrequencyTranslationEnabled { get; }

        /// <summary>
        /// Gets the gain value of the frequency translation system.
        /// </summary>
        IAdjustment<int> FrequencyTranslationGain { get; }

        /// <summary>
        /// Gets the bandwidth value of the frequency translation system.
        /// </summary>
        IAdjustment<int> FrequencyTranslationBandwidth { get; }

        /// <summary>
        /// Accesses the internal adaptive tuning parameters including the frequencies for the spectra.
        /// </summary>
        IFrequencyTranslationAdaptiveTuningParametersAccessor AdaptiveTuningParameterAccessor { get; }
    }
}
