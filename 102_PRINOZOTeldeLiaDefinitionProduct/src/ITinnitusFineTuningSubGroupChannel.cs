/*
 * A tinnitus fine-tuning sub-group channel that lists its tinnitus product channel indexes.
 */
using System.Collections.Generic;

namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    public interface ITinnitusFineTuningSubGroupChannel : IChannel
    {
        IReadOnlyList<int> TinnitusProductChannelIndexes { get; }
    }
}
