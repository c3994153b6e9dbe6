using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Tinnitus
{
    /// <summary>
    /// The band adjustments of a tinnitus preset and the sub-band shaping that their positions give on a hardware.
    /// </summary>
    public interface ITinnitusBandGainProvider
    {
        ITinnitusBandAndParameterValueCalculator BandAndParameterValueCalculator { get; }

        IReadOnlyList<IIndexedAdjustment<int>> Bands { get; }

        IEnumerable<int> TinnitusTherapySubBandShaping { get; }

        IReadOnlyList<int> MaximumBandValues { get; }

        void UpdateAbsoluteMaximumValues(IReadOnlyList<int> absoluteMaximumValues);
    }
}
