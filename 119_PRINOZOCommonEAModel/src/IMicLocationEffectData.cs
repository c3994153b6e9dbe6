/*
 * Exposes a settable sorted list that maps integer keys to double values.
 */
using System.Collections.Generic;

namespace PRINOZO.Common.EAModel
{
    public interface IMicLocationEffectData
    {
        SortedList<int, double> Data { get; set; }
    }
}
