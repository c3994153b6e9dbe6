/*
 * One piece of firmware image data: the conditions it applies under, its target memory and
 * starting offset, and its bytes, which are fetched asynchronously.
 */
using PRINOZO.Common.Parameters.MemoryModel;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.FirmwareLoad
{
    public interface IImageSegmentDefinition
    {
        IReadOnlyList<Condition> Conditions { get; }
        MemoryIdentifier TargetMemory { get; }
        uint StartingOffset { get; }
        Task<IReadOnlyList<byte>> GetImageDataAsync();
    }
}
