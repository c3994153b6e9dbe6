/*
 * Exposes the equalizer channel grouping as a read-only list of integers that callers can read but
 * not set.
 */
using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Meco
{
    public interface IEqualizerProvider
    {
        IReadOnlyList<int> EqualizerChannelGrouping { get; }
    }
}
