using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.FCP.Parameters.LogicalAccess
{
    /// <summary>
    /// Access class that directly accesses a buffer to read and write parameter values for an entire context including all its groups.
    /// </summary>
    public class LogicalContextBufferBackedReaderWriter: BufferBackedLogicalEntityReaderWriter<ILogicalParameterContext>
        , ILogicalContextBufferBackedReaderWriter
    {
        /// <summary>
        /// The entity that this object performs read/writes on.
        /// </summary>
        private readonly ILogicalParameterContext _context;

        /// <summary>
        /// Group read/write accessors
        /// </summary>
        private readonly Dictionary<ushort, ILogicalGroupBufferBackedReaderWriter> _groupsByIndex;

        /// <summary>
        /// Create a new <see cref="LogicalContextBufferBackedReaderWriter"/>
        /// </summary>
        /// <param name="entity">The entity that this object performs read/writes on.</param>
        /// <param name="contextProperties">Context properties for the context.</param>
        /// <param name="logger">Logger instance to use to log operation details.</param>
        public LogicalContextBufferBackedReaderWriter(ILogicalParameterContext entity, IContextProperties contextProperties, ICategorizedLogger logger)
            : this(entity, contextProperties, logger, null, false, null)
        {
        }

        /// <summary>
        /// Create a new <see cref="LogicalContextBufferBackedReaderWriter"/>
        /// </summary>
        /// <param name="entity">The entity that this object performs read/writes on.</param>
        /// <param name="contextProperties">Context properties for the context.</param>
        /// <param name="logger">Logger instance to use to log operation details.</param>
        /// <param name="entityBuffer">Buffer that read/write requests will be performed again, shared by entities that comprise the cumulative accessor object.</param>
        /// <param name="isContextAlreadyReadIntoBuffer">True if the entity described by this accessor has already been read into the buffer.</param>
        /// <param name="populatedAddressRangesOfBuffer">Address ranges of elements we've read/written to heirarchy of entities (including this one) that we're operating on. 
        /// This allows us to manage the same shared buffer buffer for many entities and return the contents per request
        /// while verifying in this object that we've read actual data in to it.</param>
        /// <exception cref="ArgumentException">Thrown if the combination of parameterization for this object.</exception>
        public LogicalContextBufferBackedReaderWriter(ILogicalParameterContext entity, IContextProperties contextProperties, ICategorizedLogger logger, byte[] entityBuffer, bool isContextAlreadyReadIntoBuffer = false, AddressRangeCollection populatedAddressRangesOfBuffer = null) :
            base(entity, logger, entityBuffer ?? new byte[contextProperties.ContextSizeInBytes], new AddressRange(0, contextProperties.ContextSizeInBytes, AddressUnit.Byte), isContextAlreadyReadIntoBuffer, populatedAddressRangesOfBuffer)
        {
            // These checks run after the base constructor, which has already allocated a fresh
            // buffer for a null entityBuffer.
            _context = entity.ThrowIfNull(nameof(entity));
            // A freshly allocated buffer holds only zeros, so it cannot be marked as already read.
            if (entityBuffer == null && isContextAlreadyReadIntoBuffer)
            {
                throw new ArgumentException($"entityBuffer is null and by definition cannot contain the contents of context {entity.Name}", nameof(isContextAlreadyReadIntoBuffer));
            }
            if (entityBuffer == null && populatedAddressRangesOfBuffer != null)
            {
                throw new ArgumentException($"entityBuffer is null and by definition cannot contain any populated ranges specified in the non-null value of {nameof(populatedAddressRangesOfBuffer)}", nameof(populatedAddressRangesOfBuffer));
            }

            // The groups are laid out back to back in the order Groups.Values yields them. With
            // groups of 10 and 6 bytes, the ranges are 0 to 9 and 10 to 15.
            var accumulatedOffset = 0;
            _groupsByIndex = new Dictionary<ushort, ILogicalGroupBufferBackedReaderWriter>(_context.Groups.Count);
            foreach (var group in _context.Groups.Values)
            {
                var grpByteCount = group.GetByteCount();
                var entityAddressRange = new AddressRange(accumulatedOffset, grpByteCount, AddressUnit.Byte);
                accumulatedOffset += grpByteCount;
                // Every group accessor shares this context's buffer and populated-range
                // collection, so a write through either one is visible to the other.
                _groupsByIndex[group.Index] = new LogicalGroupBufferBackedReaderWriter(_context.Index,
                    group, logger, this.GetBuffer(),
                    entityAddressRange, isContextAlreadyReadIntoBuffer, EntityHeirarchyAddressRanges);
            }
        }

        /// <summary>
        /// Determines if an element with key <param name="elementKey" /> is a descendant of this entity. This is useful to determine if the element is contained
        /// within an instance of context/group.
        /// This method IS recursive.
        /// </summary>
        /// <param name="elementKey">The element for whom the indexes refer.</param>
        /// <returns>true if the instances referenced in the key are within this entity, false if not.</returns>
        public override bool GetIsElementADescendantOfEntity(ElementKey elementKey)
        {
            // A key whose group index is unknown to this context is treated as outside it, not as
            // an error.
            if (!_groupsByIndex.TryGetValue(elementKey.GroupIndex, out var groupAccessor))
            {
                return false;
            }

            return groupAccessor.GetIsElementADescendantOfEntity(elementKey);
        }

        /// <inheritdoc />
        public ILogicalGroupBufferBackedReaderWriter GetDescendentGroupLogicalEntityReaderWriter(int groupId)
        {
            // This matches on the group's Id, not its index key, and throws
            // InvalidOperationException when no group has that Id.
            return _groupsByIndex.First(grp => grp.Value.Entity.Id == groupId).Value;
        }
    }
}
