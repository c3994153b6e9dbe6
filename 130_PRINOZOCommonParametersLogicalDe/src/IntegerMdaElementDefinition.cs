namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    using System.Collections.Generic;
    using MemoryModel.Entity;

    /// <summary>
    /// Documents an integer element with a bit index that maps onto firmware elements.
    /// </summary>
    public class IntegerMdaElementDefinition : IntegerElementDefinition, IMdaElementDefinition
    {
        /// <summary>
        /// This list is built lazily on the first read of FirmwareElementKeys and then reused.
        /// </summary>
        private List<ElementKey> _firmwareElementKeys;

        /// <summary>
        /// Initializes a new instance of the <see cref="IntegerMdaElementDefinition"/> class.
        /// </summary>
        /// <param name="contextIndex">Index of the context.</param>
        /// <param name="groupIndex">Index of the group.</param>
        /// <param name="parameterIndex">Index of the parameter.</param>
        /// <param name="elementIndex">The element index.</param>
        /// <param name="bitCount">The bit count.</param>
        /// <param name="isSigned">A value indicating whether this instance is signed.</param>
        /// <param name="bitIndex">Index of the bit.</param>
        /// <param name="minValue">The minimum value.</param>
        /// <param name="maxValue">The maximum value.</param>
        /// <param name="hasImpliedNegative">The presence of implied negative in this integer.</param>
        public IntegerMdaElementDefinition(
            int contextIndex,
            int groupIndex,
            int parameterIndex,
            int elementIndex,
            byte bitCount,
            bool isSigned,
            int bitIndex,
            int minValue,
            int maxValue,
            bool hasImpliedNegative)
            : base(contextIndex, groupIndex, parameterIndex, elementIndex, bitCount, isSigned, minValue, maxValue, hasImpliedNegative)
        {
            // BitIndex is kept alongside the base definition. Equality still uses only
            // DefinitionKey, so BitIndex does not affect it.
            this.BitIndex = bitIndex;
        }

        /// <summary>
        /// Gets the bit index.
        /// </summary>
        /// <value>The index of the bit.</value>
        public int BitIndex { get; }

        /// <inheritdoc />
        public IReadOnlyList<ElementKey> FirmwareElementKeys
        {
            // The list is created on the first access and cached. Concurrent first reads can each
            // build one, and the last assignment wins.
            get { return this._firmwareElementKeys ?? (this._firmwareElementKeys = this.CreateFirmwareElements()); }
        }
    }
}
