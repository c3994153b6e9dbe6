using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Tinnitus
{
    /// <summary>
    /// Keeps tinnitus band positions and band parameter values in step.
    /// </summary>
    public interface ITinnitusBandAndParameterValueCalculator
    {
        void CalculateTinnitusBandPositionsOnAbsoluteMaxChanged(IReadOnlyList<int> absoluteMaxValues);

        void CalculateTinnitusBandPositionsOnDeserializationComplete();

        void CalculateTinnitusBandPositionsOnReserveOutputChange(PositionChangedEventArgs<int> positionChangedEventArgs);
    }
}
