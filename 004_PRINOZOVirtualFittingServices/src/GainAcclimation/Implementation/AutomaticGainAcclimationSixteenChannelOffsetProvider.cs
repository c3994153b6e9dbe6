using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.GainAcclimation;

namespace PRINOZO.VirtualFitting.Services.GainAcclimation.Implementation
{
    /// <summary>
    /// The automatic gain acclimation offsets of products with fewer than 24 channels, by experience level,
    /// pure tone average and product channel count. No offset table of the automatic acclimation is part of
    /// this source, so it holds no entry: every level has no offset (null, which the position change
    /// calculator reads as no change).
    /// </summary>
    public class AutomaticGainAcclimationSixteenChannelOffsetProvider : IGainAcclimationOffsetProvider
    {
        public AutomaticGainAcclimationSixteenChannelOffsetProvider(int productChannelCount, IPureToneAverageProvider pureToneAverageProvider)
        {
            productChannelCount.ThrowIfNegative(nameof(productChannelCount));
            pureToneAverageProvider.ThrowIfNull(nameof(pureToneAverageProvider));
        }

        public SpectrumDefinition SpectrumDefinition => SpectrumDefinition.Broadband16;

        public Spectrum GetOffset(GainExperience experienceLevel) => null;
    }
}
