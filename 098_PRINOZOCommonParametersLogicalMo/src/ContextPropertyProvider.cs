/*
 * Builds one ContextProperties per firmware context up front and serves them by context Index. A
 * lookup of an unknown Index throws with the list of known indexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Parameters.LogicalModel
{
    public class ContextPropertyProvider : IContextPropertyProvider
    {
        private readonly IDictionary<int, IContextProperties> _properties;

        public ContextPropertyProvider(ILogicalFirmwareMetadata firmwareMetadata)
        {
            firmwareMetadata.ThrowIfNull(nameof(firmwareMetadata));
            // ContextCount comes from the metadata list, so if two contexts share an Index, the
            // later one replaces the earlier in the dictionary and the count exceeds the entries
            // held.
            ContextCount = firmwareMetadata.Contexts.Count;
            _properties = new Dictionary<int, IContextProperties>(ContextCount);
            foreach (var context in firmwareMetadata.Contexts)
            {
                _properties[context.Index] = new ContextProperties(context);
            }
        }

        public int ContextCount { get; }

        public IContextProperties GetProperties(int contextIndex)
        {
            if (!_properties.TryGetValue(contextIndex, out var properties))
            {
                string knownContexts = string.Join(", ", _properties.Keys);
                throw new ArgumentOutOfRangeException(FormattableString.Invariant($"Unrecognized context index '{contextIndex}'. Only the following contexts are supported: {knownContexts}."));
            }

            return properties;
        }

        public IReadOnlyList<IContextProperties> GetAllContextProperties()
        {
            // Returns a new array in the dictionary's enumeration order, so callers cannot change
            // the provider's map through it.
            return _properties.Values.ToArray();
        }
    }
}
