using System.Collections.Generic;

namespace PRINOZO.Common.EAModel.Constants
{
    /// <summary>
    /// The lowest digital output limit threshold of each channel.
    /// </summary>
    public interface IOCLThresholdDigitalMinimum
    {
        IEnumerable<double> OCLThresholdMinValues { get; }
    }
}
