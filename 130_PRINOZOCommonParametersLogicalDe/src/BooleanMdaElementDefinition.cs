using System.Collections.Generic;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    /// <summary>
    /// Specifies how to encode/decode and validate a bool value as an MDA element
    /// </summary>
    /// <seealso cref="BooleanElementDefinition" />
    /// <seealso cref="IMdaElementDefinition" />
    public class BooleanMdaElementDefinition : BooleanElementDefinition, IMdaElementDefinition
    {
        /// <summary>
        /// Filled on first read of FirmwareElementKeys and reused after that; the filling is not
        /// synchronised between threads.
        /// </summary>
        private List<ElementKey> _firmwareElementKeys;

        /// <summary>
        /// Initializes a new instance of the <see cref="BooleanMdaElementDefinition"/> class.
        /// </summary>
        /// <param name="contextIndex">Index of the context this element belongs to.</param>
        /// <param name="groupIndex">Index of the group this element belongs to.</param>
        /// <param name="parameterIndex">Index of the parameter this element belongs to.</param>
        /// <param name="elementIndex">Index of the element this definition is associated with.</param>
        /// <param name="bitIndex">Index of the bit in the overlaying MDA parameter.</param>
        /// <param name="minValue">The minimum value of the parameter, false = 0, true = 1.</param>
        /// <param name="maxValue">The maximum value of the parameter, true = 1.</param>
        public BooleanMdaElementDefinition(int contextIndex, int groupIndex, int parameterIndex, int elementIndex, int bitIndex, int minValue = 0, int maxValue = 1) : base(contextIndex, groupIndex, parameterIndex, elementIndex, minValue, maxValue)
        {
            // The read-only flag is not passed on, so this definition is always writable.
            this.BitIndex = bitIndex;
        }

        /// <inheritdoc cref="IMdaElementDefinition" />
        public int BitIndex { get; }

        /// <inheritdoc cref="IMdaElementDefinition" />
        public IReadOnlyList<ElementKey> FirmwareElementKeys => _firmwareElementKeys ?? (_firmwareElementKeys = MdaElementDefinitionExtensions.CreateFirmwareElements(this));
    }
}
