using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation
{
    /// <summary>
    /// The average 2cc target gain of a product channel at an input level.
    /// </summary>
    public interface ITargetGainProvider
    {
        double GetTargetAverage2ccGainLevel(InputLevelCategory inputLevelCategory, int productChannelIndex);
    }
}
