using System.Collections.Generic;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    /// <summary>
    /// Specifies how to encode/decode and validate an byte value as an MDA element
    /// </summary>
    /// <seealso cref="ByteElementDefinition" />
    /// <seealso cref="IMdaElementDefinition" />
    public class ByteMdaElementDefinition : ByteElementDefinition, IMdaElementDefinition
    {
        /// <summary>
        /// Filled on first read of FirmwareElementKeys and reused after that; the filling is not
        /// synchronised between threads.
        /// </summary>
        private List<ElementKey> _firmwareElementKeys;

        /// <summary>
        /// Initializes a new instance of the <see cref="ByteMdaElementDefinition"/> class.
        /// </summary>
        /// <param name="contextIndex">Index of the context this element belongs to.</param>
        /// <param name="groupIndex">Index of the group this element belongs to.</param>
        /// <param name="parameterIndex">Index of the parameter this element belongs to.</param>
        /// <param name="elementIndex">Index of the element this definition is associated with.</param>
        /// <param name="bitIndex">Index of the bit in the overlaying MDA parameter.</param>
        public ByteMdaElementDefinition(int contextIndex, int groupIndex, int parameterIndex, int elementIndex, int bitIndex) :
            base(contextIndex, groupIndex, parameterIndex, elementIndex, 8, 0, 255)
        {
            // The base is fixed to 8 bits with the range 0 to 255, so every byte value is accepted
            // and the element is never read-only.
            this.BitIndex = bitIndex;
        }

        /// <inheritdoc cref="IMdaElementDefinition" />
        public int BitIndex { get; }

        /// <inheritdoc cref="IMdaElementDefinition" />
        public IReadOnlyList<ElementKey> FirmwareElementKeys => this._firmwareElementKeys ?? (this._firmwareElementKeys = MdaElementDefinitionExtensions.CreateFirmwareElements(this));
    }
}
