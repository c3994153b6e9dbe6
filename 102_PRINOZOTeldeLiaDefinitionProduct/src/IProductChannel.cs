/*
 * A product channel that lists the firmware channel indexes it maps to.
 */
using System.Collections.Generic;

namespace PRINOZO.TeldeLia.Definition.ProductStructures
{
    public interface IProductChannel : IChannel
    {
        IReadOnlyList<int> FirmwareChannelIndexes { get; }
    }
}
