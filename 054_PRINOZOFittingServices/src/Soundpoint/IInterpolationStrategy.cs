using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.Fitting.Services.Soundpoint
{
    /// <summary>
    /// Blends the instrument values of response points by their distances into one value set.
    /// </summary>
    public interface IInterpolationStrategy
    {
        DigitalInstrumentValues Interpolate(IEnumerable<ResponsePointDistance> responsePointDistances);
    }
}
