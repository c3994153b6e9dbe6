using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions
{
    /// <summary>
    ///     Provides a definition that encapsulates two other parameters -- maintaining their ordering to act as a kind of
    ///      aggregator -- providing access to both but via this single definition, form a single parameter as interpretted
    ///      by an <see cref="IParameterAccessor"/> implementation.
    /// </summary>
    /// <typeparam name="T">The logical type expected.</typeparam>
    public class SplitSourceParameter<T> : ParameterDefinition<T>, IParameterDefinitionCollection
    {
        private readonly ParameterDefinition<T> _firstParameter;
        private readonly ParameterDefinition<T> _secondParameter;
        private readonly Func<T, T, T> _aggregatorFunc;
        private readonly Func<T, Tuple<T, T>> _splitFunc;

        /// <summary>
        /// Gets the canonical, unfiltered collection of <see cref="ParameterDefinition"/> instances which
        ///  represent the internal parameter definitions used by this collection format.
        /// </summary>
        public IEnumerable<ParameterDefinition> InternalParameterDefinitions
        {
            get
            {
                yield return this._firstParameter;
                yield return this._secondParameter;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SplitSourceParameter{T}"/> class.
        /// </summary>
        /// <param name="firstParameter">The first parameter containing read/write access.</param>
        /// <param name="secondParameter">The second parameter containing read/write access.</param>
        /// <param name="aggregatorFunc">The function to use when returning values decoded from specific
        ///     parameters from those actual, decoded values.</param>
        /// <param name="splitFunc">The function to use when containing data, which is provided through
        ///     <see cref="EncodeValue(T, OutOfRangeCallback)"/>, meant for aggregation.</param>
        public SplitSourceParameter(ParameterDefinition<T> firstParameter, ParameterDefinition<T> secondParameter, Func<T, T, T> aggregatorFunc, Func<T, Tuple<T, T>> splitFunc)
        {
            // Both parts must use the same word size because this definition reports a single word
            // size, taken from the first part.
            if (firstParameter.WordByteSize != secondParameter.WordByteSize)
            {
                throw new InvalidOperationException($"{nameof(SplitSourceParameter<T>)} elements must share word byte sizes.");
            }

            this._firstParameter = firstParameter;
            this._secondParameter = secondParameter;
            this._aggregatorFunc = aggregatorFunc;
            this._splitFunc = splitFunc;
        }

        /// <inheritdoc/>
        public override T MinValue => this._aggregatorFunc(this._firstParameter.MinValue, this._secondParameter.MinValue);

        /// <inheritdoc/>
        public override T MaxValue => this._aggregatorFunc(this._firstParameter.MaxValue, this._secondParameter.MaxValue);

        /// <inheritdoc/>
        public override T DefaultValue => this._aggregatorFunc(this._firstParameter.DefaultValue, this._secondParameter.DefaultValue);

        /// <inheritdoc/>
        public override T DecodeValue(IRandomAccessBuffer memory, OutOfRangeCallback outOfRange)
        {
            // Each part is decoded and clamped against its own range before the two are joined.
            var first = this._firstParameter.DecodeValue(memory, outOfRange);
            var second = this._secondParameter.DecodeValue(memory, outOfRange);
            return this._aggregatorFunc(first, second);
        }

        /// <inheritdoc/>
        public override IBufferSegment[] EncodeValue(T value, OutOfRangeCallback outOfRange)
        {
            var splitValues = this._splitFunc(value);
            var bufferSegments = this._firstParameter.EncodeValue(splitValues.Item1, outOfRange);
            // Segments are kept in order, first part before second.
            bufferSegments = bufferSegments.Concat(this._secondParameter.EncodeValue(splitValues.Item2, outOfRange));
            return bufferSegments;
        }

        /// <inheritdoc/>
        public override T QuantizeValue(T value, OutOfRangeCallback? outOfRangeCallback)
        {
            var splitValue = this._splitFunc(value);
            // Each half is quantized on its own, so any clamping applies per part, not to the
            // whole value.
            return this._aggregatorFunc(this._firstParameter.QuantizeValue(splitValue.Item1, outOfRangeCallback), this._secondParameter.QuantizeValue(splitValue.Item2, outOfRangeCallback));
        }

        /// <inheritdoc/>
        public override int ByteOffset => Math.Min(this._firstParameter.ByteOffset, this._secondParameter.ByteOffset);

        /// <inheritdoc/>
        public override int ByteSize => Math.Max(this._firstParameter.ByteOffset + this._firstParameter.ByteSize, this._secondParameter.ByteOffset + this._secondParameter.ByteSize) - this.ByteOffset;

        /// <inheritdoc/>
        public override int WordByteSize => this._firstParameter.WordByteSize;

        /// <inheritdoc/>
        public override int ElementCount
        {
            get
            {
                // A string is enumerable but counts as one value, so it is left out of this check.
                if (typeof(IEnumerable).IsAssignableFrom(typeof(T)) && typeof(T) != typeof(string))
                {
                    throw new NotSupportedException($"Split Source Parameter Definition needs support for enumerables for {nameof(this.ElementCount)}.");
                }

                return 1;
            }
        }

        /// <inheritdoc />
        public override T Cast(object obj)
        {
            // A value already of type T is returned without conversion.
            if (obj is T tObj)
            {
                return tObj;
            }

            return (T)Convert.ChangeType(obj, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
