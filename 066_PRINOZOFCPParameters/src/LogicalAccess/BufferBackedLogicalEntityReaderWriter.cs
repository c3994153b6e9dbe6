using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.FCP.Protocols.Piccolo;

namespace PRINOZO.FCP.Parameters.LogicalAccess
{
    /// <summary>
    /// Generic base class for an access class that directly accesses a buffer to read and write parameter values on a logical entity.
    /// </summary>
    /// <typeparam name="T">The type of entity to perform read and write operations on.</typeparam>
    public abstract class BufferBackedLogicalEntityReaderWriter<T> : IBufferBackedLogicalEntityReaderWriter<T> 
        where T : class, ILogicalParameterEntityInstance
    {
        /// <summary>
        /// Gets the logger.
        /// </summary>
        protected ICategorizedLogger Logger { get; }

        /// <summary>
        /// Address ranges of elements we've read/written to heirarchy of entities (including this one) that we're operating on. 
        /// This allows us to manage the same shared buffer buffer for many entities and return the contents per request
        /// while verifying in this object that we've read actual data in to it.
        /// </summary>
        protected AddressRangeCollection EntityHeirarchyAddressRanges { get; }

        /// <summary>
        /// Range of addresses where the entity that this object performs read/writes on resides within the buffer.
        /// </summary>
        protected AddressRange EntityAddressRange { get; }
        /// <inheritdoc />
        public IReadOnlyList<AddressRange> PopulatedAddressRanges => EntityHeirarchyAddressRanges.Intersect(EntityAddressRange);
        private readonly T _logicalEntityInstance;
        private readonly byte[] _buffer;

        /// <summary>
        /// Create a new <see cref="BufferBackedLogicalEntityReaderWriter{T}"/>
        /// </summary>
        /// <param name="entity">Entity that this buffer accessor performs read/writes on. The entity that this object performs read/writes on.</param>
        /// <param name="logger">Logger instance to use to log operation details.</param>
        /// <param name="buffer">Buffer that read/write requests will be performed again, shared by entities that comprise the cumulative accessor object.</param>
        /// <param name="entityAddressRange">Range of address where this entity resides within the buffer.</param>
        /// <param name="isEntityRangeAlreadyPopulatedInBuffer">True if the entity described by this accessor has already been read into the buffer.</param>
        /// <param name="knownPopulatedRangesInBuffer">(optional) Ranges known to be populated in the buffer.</param>
        /// <exception cref="ArgumentException">Thrown if the combination of parameterization for this object.</exception>
        public BufferBackedLogicalEntityReaderWriter(T entity, ICategorizedLogger logger, byte[] buffer, AddressRange entityAddressRange, bool isEntityRangeAlreadyPopulatedInBuffer, AddressRangeCollection knownPopulatedRangesInBuffer = null)
        {
            Entity = entity.ThrowIfNull(nameof(entity));
            _buffer = buffer.ThrowIfNull(nameof(buffer));
            EntityAddressRange = entityAddressRange.ThrowIfNull(nameof(entityAddressRange));
            Logger = logger.ThrowIfNull(nameof(logger));
            _logicalEntityInstance = entity.ThrowIfNull(nameof(entity));
            EntityHeirarchyAddressRanges = knownPopulatedRangesInBuffer ?? new AddressRangeCollection();
            if (isEntityRangeAlreadyPopulatedInBuffer)
            {
                AddPopulatedAddressRange(EntityAddressRange);
            }
        }

        /// <summary>
        /// Gets the entity instance whose parameters are read and written to by this accessor class.
        /// </summary>
        public T Entity { get; }

        public byte[] ReadBytesFromBuffer(int indexRelativeToEntityStart, int length)
        {
            length.ThrowIfLessThan(nameof(length), 1);
            indexRelativeToEntityStart.ThrowIfLessThan(nameof(indexRelativeToEntityStart), 0);
            // The requested range is shifted by the entity's start so both checks below work in
            // absolute buffer bytes; an entity starting at byte 40 asked for index 2, length 4,
            // yields bytes 42 to 45.
            var toRead = new AddressRange(indexRelativeToEntityStart + EntityAddressRange.ByteIndex, length, AddressUnit.Byte);
            // A range counts as readable only once it is recorded as populated, either at
            // construction or by a write through any accessor sharing this collection.
            if (!EntityHeirarchyAddressRanges.Contains(toRead))
            {
                throw new ArgumentException(string.Format("The range {0} is not populated in the buffer.", toRead));
            }

            // The populated check alone is not enough, because the shared collection also holds
            // ranges of sibling entities that lie outside this entity.
            if (!EntityAddressRange.Contains(toRead))
            {
                throw new ArgumentException(string.Format("The range {0} is out of bounds of the address range of entity {1}.", toRead, Entity.Name));
            }
            var bytes = new byte[length];
            
            // The caller gets a copy, so changes to the returned array never reach the shared
            // buffer.
            System.Array.Copy(_buffer, toRead.ByteIndex, bytes, 0, length);
            return bytes;
        }

        public void WriteBytesToBuffer(byte[] sourceBuffer, int sourceIndex, int length, int destinationIndexRelativeToEntityStart)
        {
            sourceBuffer.ThrowIfNull(nameof(sourceBuffer));
            // An empty source buffer fails here, because the upper bound becomes -1.
            sourceIndex.ThrowIfOutOfBounds(nameof(sourceIndex), 0, sourceBuffer.Length - 1);
            // The length must fit within what remains of the source after sourceIndex.
            length.ThrowIfOutOfBounds(nameof(length), 1, sourceBuffer.Length - sourceIndex);
            // The destination offset is not checked on its own; a negative offset is rejected only
            // if the shifted range falls outside the entity range.
            var entityRange = new AddressRange(destinationIndexRelativeToEntityStart + EntityAddressRange.ByteIndex, length, AddressUnit.Byte);
            if (!EntityAddressRange.Contains(entityRange))
            {
                throw new ArgumentException(string.Format("The provided index {0} and length {1} are out of range of the entity's address range {2}", sourceIndex, length, this.EntityAddressRange), nameof(sourceIndex));
            }

            Array.Copy(sourceBuffer, sourceIndex, _buffer, entityRange.ByteIndex, length);
            // Written bytes become readable at once through every accessor sharing the
            // populated-range collection.
            AddPopulatedAddressRange(entityRange);
        }

        /// <summary>
        /// Gets a collection of elements from a context's internal buffer. Callers must ensure that the buffer has already been populated.
        /// with the context's data before invoking the call, whether it be reading directly from hardware or providing a buffer in the constructor.
        /// This call is linked to <see cref="BufferBackedLogicalEntityReaderWriter{T}.WriteParameterValuesAsync" />
        /// </summary>
        /// <see cref="BufferBackedLogicalEntityReaderWriter{T}.WriteParameterValuesAsync(IReadOnlyCollection{ElementKey}, byte[],IDictionary{ElementKey, byte},IContextPropertyProvider)"/>
        /// <param name="elementKeys">A collection of elements to retrieve.</param>
        /// <returns>A task that contains a tuple where Item1 contains the elements requested and Item2 contains the byte contents of the usable bits in the element.
        /// <value>The element data is left aligned so the top bits correspond
        /// to the elements asked for.</value></returns>
        /// <exception cref="ArgumentException">Thrown when an element is specified that is not a descendant of this entity
        /// or whose range is not populated in the buffer.</exception>
        public Task<Tuple<IReadOnlyCollection<ElementKey>, byte[]>> ReadElementValuesAsync(
            IReadOnlyCollection<ElementKey> elementKeys, IContextPropertyProvider propertyProvider)
        {
            elementKeys.ThrowIfNull(nameof(elementKeys));
            propertyProvider.ThrowIfNull(nameof(propertyProvider));
            // With no keys, no context properties are looked up and nothing is read.
            if (elementKeys.Count == 0)
            {
                return Task.FromResult(
                    new Tuple<IReadOnlyCollection<ElementKey>, byte[]>(new ElementKey[0],
                        new byte[0]));
            }

            // All keys are checked before any bits are read, so one foreign key fails the whole
            // request with nothing returned.
            if (elementKeys.Any(x => !GetIsElementADescendantOfEntity(x)))
            {
                const string msg = nameof(ReadElementValuesAsync) + " was provided an element key that is not a descendant of this entity {0}:{1}";
                Logger.Error(string.Format(msg, Entity.Name, Entity.Id));
                throw new ArgumentException(string.Format(msg, Entity.Name, Entity.Id));
            }

            // Every key is sized with the first key's context properties, so callers are expected
            // to pass keys from a single context.
            var contextIndex = elementKeys.First().ContextIndex;
            var props = propertyProvider.GetProperties(contextIndex);
            var bitStream = new BitStream();
            foreach (var elementKey in elementKeys)
            {
                // The element's bit offset is measured from the start of this entity, so the
                // result is an absolute bit address in the shared buffer.
                var addressRangeInBuffer = GetElementAddressInBuffer(props, elementKey, EntityAddressRange);
                if (!EntityHeirarchyAddressRanges.Contains(addressRangeInBuffer))
                {
                    throw new ArgumentException(string.Format("The range {0} associated with element key {1} is not populated in the buffer.", addressRangeInBuffer, elementKey));
                }
                // The elements are packed back to back in key order, with no padding, so the
                // output is left aligned as it is consumed by WriteParameterValuesAsync.
                bitStream.AppendBits(_buffer, addressRangeInBuffer.BitIndex, addressRangeInBuffer.BitCount);
            }

            return Task.FromResult(new Tuple<IReadOnlyCollection<ElementKey>, byte[]>(elementKeys, bitStream.Stream.ToArray()));
        }

        /// <summary>
        /// Writes a collection of elements to the context's internal buffer. Callers must ensure that the buffer has already been populated.
        /// with the context's data before invoking the call, whether it be reading directly from hardware or providing a buffer in the constructor.
        /// This call is linked to <see cref="ReadElementValuesAsync"/>
        /// </summary>
        /// <param name="elementsToWrite">A collection of parameters to be written to the device. All other parameters
        /// not specified in this collection will retain their pre-existing values.</param>
        /// <param name="elementData">A byte array of element data that is sized large enough to hold data for each
        /// element in <paramref name="elementsToWrite"/>. The data is left aligned so the top bits correspond
        /// to the elements given.</param>
        public Task WriteParameterValuesAsync(IReadOnlyCollection<ElementKey> elementsToWrite, byte[] elementData, IDictionary<ElementKey, byte> elementBitCounts, IContextPropertyProvider contextPropertyProvider)
        {
            elementsToWrite.ThrowIfNull(nameof(elementsToWrite));
            elementData.ThrowIfNull(nameof(elementData));
            elementBitCounts.ThrowIfNull(nameof(elementBitCounts));
            contextPropertyProvider.ThrowIfNull(nameof(contextPropertyProvider));
            // elementData and elementBitCounts are not checked when the collection is empty;
            // elementBitCounts is otherwise never read, because sizes come from the context
            // properties.
            if (elementsToWrite.Count == 0)
            {
                return Task.CompletedTask;
            }

            // All keys are checked before any byte is changed, so a rejected request leaves the
            // buffer untouched.
            if (elementsToWrite.Any(x => !GetIsElementADescendantOfEntity(x)))
            {
                const string msg = nameof(WriteParameterValuesAsync) + " was provided an element key that is not a descendant of this entity {0}:{1}";
                Logger.Error(string.Format(msg, Entity.Name, Entity.Id));
                throw new ArgumentException(string.Format(msg, Entity.Name, Entity.Id));
            }

            // This is the running bit position in elementData. It advances by each element's
            // width, matching the packed layout that ReadElementValuesAsync produces.
            int elementDataBitIndex = 0;
            for (var elementIndex = 0; elementIndex < elementsToWrite.Count; ++elementIndex)
            {
                var keyOfElementToWrite = elementsToWrite.ElementAt(elementIndex);
                // Unlike the read path, each key here looks up the properties of its own context.
                var contextProperties = contextPropertyProvider.GetProperties(keyOfElementToWrite.ContextIndex);
                var addressRangeInBuffer = GetElementAddressInBuffer(contextProperties, elementsToWrite.ElementAt(elementIndex), EntityAddressRange);
                var bitStream = new BitStream();
                // An element may start partway into a byte. The bits already in the buffer before
                // it are copied first so that writing whole bytes keeps them unchanged.
                var offsetBit = addressRangeInBuffer.BitIndex % 8;
                if (offsetBit > 0)
                {
                    // snag the offset bits not included in the buffer's range
                    bitStream.AppendBits(_buffer, (addressRangeInBuffer.ByteIndex * 8), offsetBit);
                }

                // append the bits from the buffer we've been provided
                bitStream.AppendBits(elementData, elementDataBitIndex, addressRangeInBuffer.BitCount);

                // For example, BitIndex 13 and BitCount 6 give an offset of 5, so bits 8 to 12 are
                // kept. The end bit is 19, so bits 19 to 23 are kept and exactly byte 1 is
                // rewritten.
                var endBit = addressRangeInBuffer.EndBit;
                var endBitMod = endBit % 8;
                if (endBitMod != 0)
                {
                    // snag any end bits following the buffer's range not overwritten by this element's value
                    bitStream.AppendBits(_buffer, endBit, 8 - endBitMod);
                }

                // Only whole bytes can be copied back, so the leading and trailing bits gathered
                // above must fill out the byte span.
                Array.Copy(bitStream.Stream.ToArray(), 0, _buffer, addressRangeInBuffer.ByteIndex, addressRangeInBuffer.ByteCount);
                // The populated range is recorded at bit granularity, not as the whole bytes
                // rewritten.
                AddPopulatedAddressRange(addressRangeInBuffer);
                elementDataBitIndex += addressRangeInBuffer.BitCount;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Determines if an element with key <param name="elementKey" /> is a descendant of this entity. This is useful to determine if the element is contained
        /// within an instance of context/group.
        /// This method IS recursive.
        /// </summary>
        /// <param name="elementKey">The element for whom the indexes refer.</param>
        /// <returns>true if the instances referenced in the key are within this entity, false if not.</returns>
        public abstract bool GetIsElementADescendantOfEntity(ElementKey elementKey);

        /// <summary>
        /// Gets a reference to the backing byte buffer used in read/write access.
        /// </summary>
        protected byte[] GetBuffer()
        {
            return _buffer;
        }

        private void AddPopulatedAddressRange(AddressRange range)
        {
            EntityHeirarchyAddressRanges.Add(range);
        }

        private AddressRange GetElementAddressInBuffer(IContextProperties contextProperties, ElementKey elementKey, AddressRange entityAddressInBuffer)
        {
            // Within its parameter, the element follows the earlier elements of the same
            // parameter: element 0 starts at the parameter's first bit, and element 3 after
            // elements 0 to 2.
            var priorElementOffsets = Enumerable.Range(0, elementKey.ElementIndex).Sum(idx => contextProperties.GetElementSizeInBits(elementKey.GroupIndex, elementKey.ParameterIndex, idx));
            // The earlier parameters of the group come before it, packed bit by bit.
            var priorParameterOffsets = Enumerable.Range(0, elementKey.ParameterIndex).Sum(idx => contextProperties.GetParameterSizeInBits(elementKey.GroupIndex, idx));
            // A group entity starts at its group; a context entity also holds the earlier groups,
            // each a whole number of bytes.
            var priorGroupOffsets = Entity is ILogicalParameterContext ? Enumerable.Range(0, elementKey.GroupIndex).Sum(idx => contextProperties.GetGroupSizeInBytes(idx) * 8) : 0;
            return new AddressRange(entityAddressInBuffer.BitIndex + priorGroupOffsets + priorParameterOffsets + priorElementOffsets, contextProperties.GetElementSizeInBits(elementKey.GroupIndex, elementKey.ParameterIndex, elementKey.ElementIndex), AddressUnit.Bit);
        }

    }
}
