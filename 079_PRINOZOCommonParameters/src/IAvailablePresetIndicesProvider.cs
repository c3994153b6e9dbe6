/*
 * Exposes the preset indices an implementer reports as available, as a read-only list.
 */
using System.Collections.Generic;

namespace PRINOZO.Common.Parameters
{
    public interface IAvailablePresetIndicesProvider
    {
        IReadOnlyList<int> AvailablePresetIndices { get; }
    }
}
