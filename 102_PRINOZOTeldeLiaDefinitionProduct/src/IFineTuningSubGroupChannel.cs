/*
 * A fine-tuning sub-group channel that lists the product channel indexes it covers.
 */
using System.Collections.Generic;

namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    public interface IFineTuningSubGroupChannel : IChannel
    {
        IReadOnlyList<int> ProductChannelIndexes { get; }
    }
}
