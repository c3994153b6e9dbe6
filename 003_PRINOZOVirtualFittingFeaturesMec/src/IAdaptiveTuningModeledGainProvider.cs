using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation
{
    /// <summary>
    /// The modeled 2cc gains of a product channel at the levels that adaptive tuning offsets.
    /// </summary>
    public interface IAdaptiveTuningModeledGainProvider
    {
        Dictionary<AdaptiveTuningGain, double> GetModeled2ccGainsForProductChannel(int productChannelIndex);
    }
}
