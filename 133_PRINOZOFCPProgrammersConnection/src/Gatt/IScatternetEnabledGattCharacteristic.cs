/*
 * Declares a GATT characteristic of a hearing aid that lists the scatternet states it supports and
 * writes one, either as a chosen state or, through the obsolete call, as an on/off flag.
 */
using System.Threading.Tasks;
using System.Collections.Generic;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    /// <summary>
    /// Whether a hearing aid forms a scatternet, and how.
    /// </summary>
    public interface IScatternetEnabledGattCharacteristic : IGattCharacteristic
    {
        IReadOnlyCollection<ScatternetState> SupportedStates { get; }

        [System.Obsolete("Please start using SetScatternetStateAsync instead.")]
        Task SetScatternetEnabledAsync(bool scatternetEnabled);

        Task SetScatternetStateAsync(ScatternetState state);

        Task WriteValueWithoutCheckingSupportedStatesAsTemporaryBugWorkaround(ScatternetState state);
    }
}
