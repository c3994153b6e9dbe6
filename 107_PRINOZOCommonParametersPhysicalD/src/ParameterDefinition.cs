using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions
{
    /// <summary>
    /// Parameter definition base class that is not intrinsically tied to a value type.
    /// ParameterDefinition instances are immutable but can have side effects through
    /// a callback if they determine a value is an out of range condition.
    /// </summary>
    public abstract class ParameterDefinition
    {
        /// <summary>
        /// Decodes the value as an object type.
        /// </summary>
        /// <param name="memory">The memory which is read from.</param>
        /// <param name="outOfRange">The out of range callback.</param>
        /// <returns>The value.</returns>
        internal abstract object DecodeValueAsObject(IRandomAccessBuffer memory, OutOfRangeCallback outOfRange);

        /// <summary>
        /// Encodes the value in an object container which must be convertible
        /// to the value type of this parameter definition.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="outOfRange">The out of range handler.</param>
        /// <returns>The buffer segments containing this encoded value.</returns>
        internal abstract IBufferSegment[] EncodeValue(object value, OutOfRangeCallback outOfRange);

        /// <summary>
        /// Quantizes the value as if it were an object.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="outOfRangeCallback">
        /// The out of range Callback.
        /// </param>
        /// <returns>
        /// The quantized value.
        /// </returns>
        internal abstract object QuantizeValueAsObject(object value, ParameterDefinition.OutOfRangeCallback outOfRangeCallback);

        /// <summary>
        /// Gets the memory address which is byte-aligned.
        /// </summary>
        public abstract int ByteOffset { get; }

        /// <summary>
        /// Gets the number of bytes necessary to represent this parameter in memory.
        /// </summary>
        public abstract int ByteSize { get; }

        /// <summary>
        /// Gets the size of the smallest addressable unit of memory
        /// that the firmware can perform load or store operations on in bytes.
        /// On all current systems,
        /// this is equal to the maximum size that containers defined in C/C++
        /// can represent. For example, if an int is represented in 4 bytes, then
        /// a value of 4 should be returned here.
        /// </summary>
        public abstract int WordByteSize { get; }

        /// <summary>
        /// Gets the raw minimum value allowed for this parameter as an <c>object</c> type.
        /// The cast type is not guaranteed to be the same on all implementations.
        /// Where a raw minimum value is not possible, this is expected to
        /// be a rank-one array containing the minimum value allowed in each
        /// entry.
        /// </summary>
        internal abstract object RawMinValue { get; }

        /// <summary>
        /// Gets the raw maximum value allowed for this parameter as an <c>object</c> type.
        /// The cast type is not guaranteed to be the same on all implementations.
        /// Where a raw maximum value is not possible, this is expected to
        /// be a rank-one array containing the maximum value allowed in each
        /// entry.
        /// </summary>
        internal abstract object RawMaxValue { get; }

        /// <summary>
        /// Gets the raw default value allowed for this parameter as an <c>object</c> type.
        /// The cast type is not guaranteed to be the same on all implementations.
        /// Where a raw default value is not possible, this is expected to
        /// be a rank-one array containing the default value allowed in each
        /// entry.
        /// </summary>
        internal abstract object RawDefaultValue { get; }

        /// <summary>
        /// Gets the number of elements in the container. The string
        /// parameter type is the only parameter type which uses containers.
        /// </summary>
        public abstract int ElementCount { get; }

        /// <summary>
        /// Gets the quantum value as a non-generic object.
        /// </summary>
        public abstract object RawQuantumValue { get; }

        /// <summary>
        /// Allocates a new instance of the <see cref="ParameterDefinition"/> class.
        /// </summary>
        protected ParameterDefinition()
            : this(false)
        {
        }

        /// <summary>
        /// Allocates a new instance of the <see cref="ParameterDefinition"/> class.
        /// </summary>
        /// <param name="isReadOnly">
        /// if set to <c>true</c> [is read only].
        /// </param>
        protected ParameterDefinition(bool isReadOnly)
        {
            // IsReadOnly is fixed at construction. Subclasses can only override the getter.
            IsReadOnly = isReadOnly;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is read only.
        /// Some parameters may be marked read-only to indicate that
        /// they are not to be changed and may be inlined with IGORs
        /// that understand this extended syntax.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is read only; otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsReadOnly { get; }

        public virtual IEnumerable<AddressRange> GetAddressRanges()
        {
            // The default covers at least one full word, even when ByteSize is smaller.
            yield return new AddressRange(ByteOffset, Math.Max(WordByteSize, ByteSize));
        }

        /// <summary>
        /// Discards the out of range event.
        /// This is used as a default implementation in all parameter
        /// definitions.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="operation">
        /// The operation.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="minValue">
        /// The minimum value.
        /// </param>
        /// <param name="maxValue">
        /// The maximum value.
        /// </param>
        public static void DiscardOutOfRangeEvent(
           ParameterDefinition sender,
           OutOfRangeOperation operation,
           object value,
           object minValue,
           object maxValue)
        {
            // do nothing
        }

        /// <summary>
        /// Delegate used to indicate that a value of some kind is either out of range (for
        /// a set), or is a protection/lockout was invoked, in the case of a get.
        /// </summary>
        /// <param name="sender">
        /// The parameter definition instance which is invoking the callback
        /// </param>
        /// <param name="operation">
        /// Indicates whether the value was <c>Set</c> or <c>Read</c>
        /// </param>
        /// <param name="value">
        /// The value which was read or written to.
        /// </param>
        /// <param name="minValue">
        /// The minimum value who is used in range checking the <c>value</c>
        /// parameter.
        /// </param>
        /// <param name="maxValue">
        /// The maximum value who is used in range checking the <c>value</c>
        /// parameter.
        /// </param>
        public delegate void OutOfRangeCallback(
            ParameterDefinition sender,
            OutOfRangeOperation operation,
            object value,
            object minValue,
            object maxValue);

        /// <summary>
        /// Indicates whether the <see cref="OutOfRangeCallback"/> operation
        /// from a <c>set value</c>, or from a <c>read value</c>.
        /// </summary>
        public enum OutOfRangeOperation
        {
            /// <summary>
            /// When a <see cref="OutOfRangeCallback"/> was invoked from a
            /// set operation, this is the value that is used to
            /// describe it.
            /// </summary>
            Set = 0,

            /// <summary>
            /// When a <see cref="OutOfRangeCallback"/> was invoked from a
            /// read operation, this is the value that is used to
            /// describe it.
            /// </summary>
            Read
        }
    }

    /// <summary>
    /// Core class to describe a parameter of any type - be it an integer
    /// or floating point. Validation of ranges is expected when encoding
    /// or decoding values. An optional callback handles the cases where an out of range
    /// value is encountered.
    /// </summary>
    /// <typeparam name="T">
    /// The type of value contained in the parameter container. This must
    /// be an integer or floating-point type.
    /// </typeparam>
    public abstract class ParameterDefinition<T> : ParameterDefinition
    {
        /// <summary>
        /// Gets the minimum value allowed for this parameter.
        /// </summary>
        public abstract T MinValue { get; }

        /// <summary>
        /// Gets the maximum value allowed for this parameter.
        /// </summary>
        public abstract T MaxValue { get; }

        /// <summary>
        /// Gets the default value for this parameter after power-up.
        /// Where relevant, each element in an array is assumed to
        /// be equal to this value also.
        /// </summary>
        public abstract T DefaultValue { get; }

        /// <summary>
        /// Decodes the value.
        /// </summary>
        /// <param name="memory">
        /// The memory which is read from.
        /// </param>
        /// <param name="outOfRange">
        /// The out of range handler.
        /// </param>
        /// <returns>
        /// The decoded value.
        /// </returns>
        /// <summary>Decodes with out-of-range values clamped silently.</summary>
        public T DecodeValue(IRandomAccessBuffer memory) => DecodeValue(memory, DiscardOutOfRangeEvent);

        public abstract T DecodeValue(
           IRandomAccessBuffer memory,
            OutOfRangeCallback outOfRange);

        /// <summary>
        /// Encodes the value.
        /// </summary>
        /// <param name="value">
        /// The value to encode.
        /// </param>
        /// <param name="outOfRange">
        /// The out of range handler.
        /// </param>
        /// <returns>
        /// The buffer segments containing this encoded value.
        /// </returns>
        public abstract IBufferSegment[] EncodeValue(
            T value,
            OutOfRangeCallback outOfRange);

        /// <summary>
        /// Quantizes the value.
        /// Some implementations may constrain the value
        /// to its next tier value. If a given engineering unit value naturally cannot
        /// be represented by the raw value, the value to be encoded will be constrained
        /// to its nearest natural value before being encoded. This method returns
        /// effectively what value will be encoded for a given value.
        /// </summary>
        /// <param name="value">
        /// The value to quantize.
        /// </param>
        /// <param name="outOfRangeCallback">The callback to use if the constraints are applied</param>
        /// <returns>
        /// The quantized value
        /// </returns>
        public abstract T QuantizeValue(T value, OutOfRangeCallback outOfRangeCallback);

        /// <summary>
        /// Casts the specified object to the Value type of this parameter definition.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>
        /// The parameter value
        /// </returns>
        public abstract T Cast(object obj);

        /// <summary>
        /// Allocates a new instance of the <see cref="ParameterDefinition{T}"/> class.
        /// </summary>
        protected ParameterDefinition()
            : this(false)
        {
        }

        /// <summary>
        /// Allocates a new instance of the <see cref="ParameterDefinition{T}"/> class.
        /// </summary>
        /// <param name="isReadOnly">if set to <c>true</c> [is read only].</param>
        protected ParameterDefinition(bool isReadOnly)
            : base(isReadOnly)
        {
        }

        /// <summary>
        /// Gets the raw minimum value that is represented by the value type
        /// cast as an object.
        /// </summary>
        /// <value>
        /// The raw minimum value.
        /// </value>
        internal override object RawMinValue => MinValue;

        /// <summary>
        /// Gets the raw maximum value that is represented by the value type
        /// cast as an object.
        /// </summary>
        /// <value>
        /// The raw maximum value.
        /// </value>
        internal override object RawMaxValue => MaxValue;

        /// <summary>
        /// Gets the raw default value that is represented by the value type
        /// cast as an object.
        /// </summary>
        /// <value>
        /// The raw default value.
        /// </value>
        internal override object RawDefaultValue => DefaultValue;

        /// <summary>
        /// Gets the quantum value as a non-generic object.
        /// </summary>
        /// <value>
        /// The raw quantum value.
        /// </value>
        public override object RawQuantumValue => HasQuantumValue ? QuantumValue : null;

        /// <summary>
        /// Gets a value indicating whether this instance has a quantum value.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has a quantum value; otherwise, <c>false</c>.
        /// </value>
        public virtual bool HasQuantumValue { get; }

        /// <summary>
        /// Gets the value equivalent to the least-significant bit within
        /// the data representation.
        /// </summary>
        /// <value>
        /// The quantum value.
        /// </value>
        public virtual T QuantumValue => HasQuantumValue ? GenerateQuantumValue() : throw new InvalidOperationException(
                                             "A quantum value could not be computed for this parameter.");

        /// <summary>
        /// Generates the value equivalent to the least-significant bit within
        /// the data representation.
        /// </summary>
        /// <returns>
        /// The quantum value.
        /// </returns>
        protected virtual T GenerateQuantumValue()
        {
            // This default result is used only if a subclass reports HasQuantumValue without
            // overriding the method.
            return default(T);
        }

        /// <summary>
        /// Quantizes the value as if it were an object.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="outOfRangeCallback">
        /// The out of range Callback.
        /// </param>
        /// <returns>
        /// The quantized value.
        /// </returns>
        internal override object QuantizeValueAsObject(object value, OutOfRangeCallback outOfRangeCallback)
        {
            // Cast runs before quantizing, so a conversion failure throws before any callback is
            // invoked.
            return QuantizeValue(Cast(value), outOfRangeCallback);
        }

        /// <summary>
        /// Adjusts the input value to only accept values that can be represented
        /// in this type.
        /// </summary>
        /// <param name="input">
        /// The input value.
        /// </param>
        /// <returns>
        /// The value equal to the input value but adjusted so only the values that
        /// can be represented by this parameter definition are returned.
        /// </returns>
        public T AdjustToDefinitionPrecision(T input)
        {
            // The buffer is sized to ByteSize. The offset-independent buffer places the encoded
            // bytes at index 0 regardless of the parameter's ByteOffset.
            var buffer = new OffsetIndependentRandomAccessBuffer(ByteSize);
            // A read-only parameter encodes to no segments, so the decode reads an all-zero buffer
            // instead of the input.
            var segments = EncodeValue(input, DiscardOutOfRangeEvent);
            buffer.SetData(segments);
            // Out-of-range events are discarded in both directions, so adjustment never reports
            // clamping.
            return DecodeValue(buffer, DiscardOutOfRangeEvent);
        }

        /// <summary>
        /// Decodes the value as an object type.
        /// </summary>
        /// <param name="memory">The memory which is read from.</param>
        /// <param name="outOfRange">The out of range callback.</param>
        /// <returns>The value.</returns>
        internal override object DecodeValueAsObject(
            IRandomAccessBuffer memory,
            OutOfRangeCallback outOfRange)
        {
            // This throws on a null memory argument before dispatching to the typed decoder.
            memory.ThrowIfNull(nameof(memory));

            return DecodeValue(memory, outOfRange);
        }

        /// <summary>
        /// Encodes the value in an object container which must be convertible
        /// to the value type of this parameter definition.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="outOfRange">The out of range handler.</param>
        /// <returns>The buffer segments containing this encoded value.</returns>
        internal override IBufferSegment[] EncodeValue(object value, OutOfRangeCallback outOfRange)
        {
            value.ThrowIfNull(nameof(value));
            if (IsReadOnly)
            {
                // This matches the typed read-only behaviour: nothing is written, and no cast is
                // attempted.
                return new IBufferSegment[0];
            }

            return EncodeValue(Cast(value), outOfRange);
        }
    }
}
