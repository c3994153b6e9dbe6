using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    /// <summary>
    /// Provides an interface for encoding/decoding a multi-element parameter that spans MDA bits.
    /// </summary>
    /// <seealso cref="CollectionElementDefinition{T}" />
    /// <seealso cref="IMultiMdaElementDefinition" />
    public class CollectionMdaElementDefinition<T> : CollectionElementDefinition<T>, IMultiMdaElementDefinition
    {
        /// <summary>
        /// Filled on first read of FirmwareElementKeys and reused after that; the filling is not
        /// synchronised between threads.
        /// </summary>
        private List<ElementKey> _firmwareElementKeys;

        /// <summary>
        /// Initializes a new instance of the <see cref="CollectionMdaElementDefinition{T}"/> class.
        /// </summary>
        /// <param name="elementDefinitions">A collection of MDA element definitions contained within this collection.</param>
        public CollectionMdaElementDefinition(IEnumerable<IMdaElementDefinition> elementDefinitions) : base(elementDefinitions?.Cast<ElementDefinition<T>>())
        {
        }

        /// <inheritdoc cref="IMdaElementDefinition" />
        public int BitIndex => ((IMdaElementDefinition)this.Definitions.First()).BitIndex;

        /// <inheritdoc cref="IMdaElementDefinition" />
        public IReadOnlyList<ElementKey> FirmwareElementKeys => _firmwareElementKeys ?? (_firmwareElementKeys = MdaElementDefinitionExtensions.CreateFirmwareElements(this));
    }
}
