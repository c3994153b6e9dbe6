using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.Tinnitus
{
    /// <summary>
    /// Keeps tinnitus band positions and band parameter values in step.
    /// </summary>
    public interface ITinnitusBandAndParameterValueCalculator
    {
        void CalculateTinnitusBandPositionsOnAbsoluteMaxChanged(IReadOnlyList<int> absoluteMaxValues);
    }
}
