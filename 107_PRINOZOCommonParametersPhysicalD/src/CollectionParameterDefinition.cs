/*
 * Builds one list-valued parameter out of an ordered set of element definitions, so that item i of
 * every value list always belongs to element definition i. Reads, writes, quantization and the
 * min, max and default lists fan out over the elements in that order and collect the results. The
 * memory layout is derived from the elements: the start is the smallest element offset and the
 * size stretches to the farthest element end. Writes and quantization check the list length before
 * touching any element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.Utilities;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions
{
    /// <summary>
    /// A multi-element parameter: one definition per element, its value a list with one item per
    /// element in the same order.
    /// </summary>
    public class CollectionParameterDefinition<T> : ParameterDefinition<List<T>>, IParameterDefinitionCollection
    {
        /// <summary>
        /// Order is significant, because list positions are matched to definitions by index.
        /// </summary>
        private readonly IReadOnlyList<ParameterDefinition<T>> _elementDefinitions;
        /// <summary>
        /// Used only by Cast.
        /// </summary>
        private readonly IListConverter _listConverter;

        /// <summary>
        /// ToList materializes the sequence once, so later Count and index lookups work on a fixed
        /// list.
        /// </summary>
        public CollectionParameterDefinition(IEnumerable<ParameterDefinition<T>> elementDefinitions, IListConverter listConverter = null)
            : this(elementDefinitions.ToList(), listConverter)
        {
        }

        private CollectionParameterDefinition(List<ParameterDefinition<T>> elementDefinitions, IListConverter listConverter)
            : base(elementDefinitions.Any(definition => definition.IsReadOnly))
        {
            _elementDefinitions = elementDefinitions;
            // A null converter falls back to ListConverter.Common.
            _listConverter = listConverter ?? ListConverter.Common;
        }

        public IEnumerable<ParameterDefinition> InternalParameterDefinitions => _elementDefinitions;

        public override List<T> MinValue => _elementDefinitions.Select(definition => definition.MinValue).ToList();

        public override List<T> MaxValue => _elementDefinitions.Select(definition => definition.MaxValue).ToList();

        public override List<T> DefaultValue => _elementDefinitions.Select(definition => definition.DefaultValue).ToList();

        public override int ElementCount => _elementDefinitions.Count;

        /// <summary>
        /// LINQ Min throws InvalidOperationException when there are no elements.
        /// </summary>
        public override int ByteOffset => _elementDefinitions.Min(definition => definition.ByteOffset);

        /// <summary>
        /// Any gaps between elements are included. For example, elements at offset 4 (size 2) and
        /// offset 10 (size 1) give a farthest end of 11 and a size of 11 - 4 = 7.
        /// </summary>
        public override int ByteSize => _elementDefinitions.Max(definition => definition.ByteOffset + definition.ByteSize) - ByteOffset;

        /// <summary>
        /// The first element's word size stands for the whole collection.
        /// </summary>
        public override int WordByteSize => _elementDefinitions[0].WordByteSize;

        /// <summary>
        /// Concatenates the element ranges in element order without merging them.
        /// </summary>
        public override IEnumerable<AddressRange> GetAddressRanges() => _elementDefinitions.SelectMany(definition => definition.GetAddressRanges());

        /// <summary>
        /// Each element decodes on its own, and out-of-range reports arrive per element.
        /// </summary>
        public override List<T> DecodeValue(IRandomAccessBuffer memory, OutOfRangeCallback outOfRange) =>
            _elementDefinitions.Select(definition => definition.DecodeValue(memory, outOfRange)).ToList();

        /// <summary>
        /// The length check runs before any element is encoded. The segments are then flattened in
        /// element order.
        /// </summary>
        public override IBufferSegment[] EncodeValue(List<T> value, OutOfRangeCallback outOfRange) =>
            CheckElementCount(value).SelectMany((item, i) => _elementDefinitions[i].EncodeValue(item, outOfRange)).ToArray();

        public override List<T> QuantizeValue(List<T> value, OutOfRangeCallback outOfRangeCallback) =>
            CheckElementCount(value).Select((item, i) => _elementDefinitions[i].QuantizeValue(item, outOfRangeCallback)).ToList();

        public override List<T> Cast(object obj) => _listConverter.AsList<T>(obj);

        /// <summary>
        /// Throws InvalidOperationException when the list length differs from the element count,
        /// and a null list throws at value.Count. The list is returned unchanged so the check can
        /// sit inline in a query.
        /// </summary>
        private List<T> CheckElementCount(List<T> value)
        {
            if (value.Count != _elementDefinitions.Count)
            {
                throw new InvalidOperationException(FormattableString.Invariant(
                    $"Error encoding multi-element parameter value. Expected {_elementDefinitions.Count} elements, but {value.Count} were specified."));
            }

            return value;
        }
    }
}
