using System.Collections.Generic;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Protocols
{
    /// <summary>
    /// Memory bank property provider that uses a provided collection of memory bank properties.
    /// </summary>
    public class SuppliedMemoryBankPropertyProvider : IMemoryBankPropertyProvider
    {
        /// <summary>
        /// The dictionary is stored by reference. Later changes made by the supplier are seen
        /// through MemoryBankProperties.
        /// </summary>
        public SuppliedMemoryBankPropertyProvider(IDictionary<MemoryIdentifier, MemoryProperties> properties) => MemoryBankProperties = properties;

        public IDictionary<MemoryIdentifier, MemoryProperties> MemoryBankProperties { get; private set; }
    }
}
