using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.VolumeControl
{
    /// <summary>
    /// The gain parameters that a volume control gain adjustment writes.
    /// </summary>
    public interface IVolumeControlGainAccess
    {
        IEnumerable<ParameterIdentifier> GainParameterIdentifiers { get; }

        IIndexedAdjustment<int> Gain { get; }

        int GetCurrentGainParameterValue();

        int GetGainParameterValueForPosition(int position);
    }
}
