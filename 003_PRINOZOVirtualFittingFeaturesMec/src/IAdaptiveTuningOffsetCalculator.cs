using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation
{
    /// <summary>
    /// Works out the adaptive tuning offset of the moderate gain of a firmware channel.
    /// </summary>
    public interface IAdaptiveTuningOffsetCalculator
    {
        double GetModerateOffset(AdaptiveTuningEnvironment atEnvironment, int firmwareChannelIndex, double gainLimit, Dictionary<AdaptiveTuningGain, double> modeled2ccGain);
    }
}
