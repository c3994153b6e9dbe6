/*
 * A fine-tuning group channel that lists the indexes of its sub-group channels.
 */
using System.Collections.Generic;

namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    public interface IFineTuningGroupChannel : IChannel
    {
        IReadOnlyList<int> SubGroupChannelIndexes { get; }
    }
}
