using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.FCP.Parameters.LogicalAccess
{
    /// <summary>
    /// Reads and writes decoded values of logical parameter elements on a device.
    /// </summary>
    public interface ILogicalElementAccess
    {
        Task<IDictionary<ElementKey, object>> ReadElementValuesAsync(IReadOnlyCollection<ElementKey> elementsToRead);

        Task WriteElementValuesAsync(IEnumerable<KeyValuePair<ElementKey, object>> elementValuesToWrite);
    }
}
