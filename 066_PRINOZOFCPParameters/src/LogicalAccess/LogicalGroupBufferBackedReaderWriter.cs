/*
 * Reads and writes one logical parameter group of a given context through a byte buffer, with the
 * buffer handling done by the base class. The short constructor allocates a buffer of the group's
 * byte count and covers it from offset 0, marking the group contents as not yet present. The full
 * constructor accepts a caller's buffer, the group's range within it and the ranges already
 * populated.
 */
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.FCP.Parameters.LogicalAccess
{
    public class LogicalGroupBufferBackedReaderWriter : BufferBackedLogicalEntityReaderWriter<ILogicalParameterGroup>, ILogicalGroupBufferBackedReaderWriter
    {
        private readonly ILogicalParameterGroup _group;

        private readonly int _contextIndex;

        public LogicalGroupBufferBackedReaderWriter(
            int contextIndex,
            ILogicalParameterGroup groupLogicalEntity,
            ICategorizedLogger logger)
            : this(contextIndex, groupLogicalEntity, logger, new byte[groupLogicalEntity.GetByteCount()], new AddressRange(0, groupLogicalEntity.GetByteCount()), false)
        {
        }

        /// <summary>
        /// The buffer, the range and the populated ranges are passed unchanged to the base class;
        /// only the group and the context index are kept here.
        /// </summary>
        public LogicalGroupBufferBackedReaderWriter(
            int contextIndex,
            ILogicalParameterGroup groupLogicalEntity,
            ICategorizedLogger logger,
            byte[] entityBuffer,
            AddressRange groupAddressRelativeToBufferStart,
            bool areGroupContentsInBuffer,
            AddressRangeCollection populatedAddressRangesOfBuffer = null)
            : base(
                  groupLogicalEntity,
                  logger,
                  entityBuffer,
                  groupAddressRelativeToBufferStart,
                  areGroupContentsInBuffer,
                  populatedAddressRangesOfBuffer)
        {
            _group = groupLogicalEntity.ThrowIfNull(nameof(groupLogicalEntity));
            // The context index is checked against the bounds 0 and ushort.MaxValue.
            _contextIndex = contextIndex.ThrowIfOutOfBounds(nameof(contextIndex), 0, ushort.MaxValue);
        }

        /// <summary>
        /// The context, the group index, the parameter index and an element index below the
        /// element count are compared. A negative element index, which stands for the whole
        /// parameter, therefore also matches a parameter of the group.
        /// </summary>
        public override bool GetIsElementADescendantOfEntity(ElementKey elementKey) 
            => _contextIndex == elementKey.ContextIndex && _group.Index == elementKey.GroupIndex && _group.Parameters.Values.Any(param => param.Index == elementKey.ParameterIndex && param.ElementCount > elementKey.ElementIndex);
    }
}
