using System;
using System.Threading.Tasks;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Strategies
{
    /// <summary>
    /// A prepared write; transactions order by their estimated overhead, and the cheapest is committed.
    /// </summary>
    public interface IWriteTransaction : IComparable<IWriteTransaction>
    {
        double EstimatedExecutionOverhead { get; }
        BufferSegmentCollection Commit();
        Task<BufferSegmentCollection> CommitAsync();
    }
}
