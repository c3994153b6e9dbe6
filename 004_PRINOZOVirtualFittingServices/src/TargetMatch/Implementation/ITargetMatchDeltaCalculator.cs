using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.TargetMatch.Implementation
{
    /// <summary>
    /// Measures how far a response lies from the target in a channel, and the gain step that brings it closer.
    /// </summary>
    public interface ITargetMatchDeltaCalculator
    {
        double CalculateRmsForChannelWidthPlusSiblings(Spectrum responseSpectrum, Spectrum targetSpectrum, int channelIndex, int siblingChannelDistance);

        int CalculateChannelNextMovement(Spectrum responseSpectrum, Spectrum targetSpectrum, int channelIndex);
    }
}
