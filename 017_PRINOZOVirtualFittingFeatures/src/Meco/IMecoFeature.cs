using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Meco.Implementation;

namespace PRINOZO.VirtualFitting.Features.Meco
{
    /// <summary>
    /// Encapsulates the Multi-channel Equalized Comfortable Output feature.
    /// </summary>
    public interface IMecoFeature : IFeature, IHasFeaturePresets<IMecoFeaturePreset>, IMaximumMecoGainProvider
    {                    
        /// <summary>
        /// Gets whether dual compression is supported or not.
        /// </summary>
        bool SupportsDualCompression { get; }

        /// <summary> 
        /// Gets the change in dB per gain position.
        /// </summary>
        int ChangeInDbPerGainPosition { get; }

        /// <summary>
        /// Gets the default maximum compression ratio.
        /// </summary>
        double DefaultMaximumCompressionRatio { get; }

        /// <summary>
        /// Gets the lowest remaining noticeable gain from maximum for channel 0 of all enabled presets.
        /// </summary>
        int LowestRemainingNoticeableGainFromMaximumForEnabledPresets { get; }

        /// <summary>
        /// Gets the lowest remaining noticeable gain from maximum for channel 0 of all presets.
        /// </summary>
        int LowestRemainingNoticeableGainFromMaximum { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is mandarin adaptation ON/OFF.
        /// </summary>
        IAdjustment<bool> IsMandarinAdaptationEnabled { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is MPO Boost Enabled.
        /// </summary>
        IAdjustment<bool> IsMpoBoostEnabled { get; }

        /// <summary>
        /// Gets the fast compressor label value.
        /// </summary>
        MecoFastCompressorLabelOption FastCompressorLabel { get; }
    }
}
