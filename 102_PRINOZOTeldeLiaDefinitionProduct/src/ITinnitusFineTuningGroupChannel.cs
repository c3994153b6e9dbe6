/*
 * A tinnitus fine-tuning group channel that lists its tinnitus sub-group channel indexes.
 */
using System.Collections.Generic;

namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    public interface ITinnitusFineTuningGroupChannel : IChannel
    {
        IReadOnlyList<int> TinnitusSubGroupChannelIndexes { get; }
    }
}
