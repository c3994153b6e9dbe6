using System.Collections.Generic;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// Maps element keys to protocol requests; the result is a list, so callers may index or add to
    /// it.
    /// </summary>
    public interface IProtocolContextRequestFactory
    {
        /// <summary>
        /// Translate from Element Keys to protocol dependent context objects.
        /// </summary>
        /// <param name="elementKeys">Collections of element keys.</param>
        /// <returns>Using input element keys to create a collection of protocol context requests.</returns>
        IList<ProtocolContextRequest> CreateProtocolContextRequests(
            IEnumerable<ElementKey> elementKeys);
    }
}
