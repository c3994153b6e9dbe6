using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.PhysicalDefinitions;

namespace PRINOZO.CalteVo.FirmwareControl
{
    /// <summary>
    /// <see cref="ParameterDefinition{T}"/>ion that forces the decoding value result from <see cref="ParameterDefinition{T}.DecodeValue"/> to a specified value.
    /// </summary>
    /// <typeparam name="T">The primitive type of value in the definition.</typeparam>
    public class ForcedDecodingParameterDefinition<T> : ParameterDefinition<T>
    {
        #region Fields
        /// <summary>
        /// The function to transform the outcome of out <see cref="_wrappedDefinition"/> decoding to our desired already decoded value.
        /// </summary>
        private readonly Func<T, object> _decodeResultTransformFunc;
        /// <summary>
        /// The wrapped <see cref="ParameterDefinition{T}"/> to forward all requests to.
        /// </summary>
        private readonly ParameterDefinition<T> _wrappedDefinition;
        #endregion

        #region Constructors
        /// <summary>
        ///     Instantiate a <see cref="ForcedDecodingParameterDefinition{T}"/>.
        /// </summary>
        /// <param name="wrappedDefinition">The parameter definition to wrap. All calls will be forwarded to it.</param>
        /// <param name="decodeResultTransformFunc">The transform function to call after decoding to override the result of the decoding.</param>
        public ForcedDecodingParameterDefinition(ParameterDefinition<T> wrappedDefinition, Func<T, object> decodeResultTransformFunc)
        {
            // Both arguments are checked in the constructor, so a missing delegate or definition
            // fails here instead of later inside DecodeValue. Every member except DecodeValue
            // simply forwards to the wrapped definition. That means offsets, sizes, ranges,
            // encoding and quantization all stay identical to the real parameter.
            _decodeResultTransformFunc = decodeResultTransformFunc.ThrowIfNull(nameof(decodeResultTransformFunc));
            _wrappedDefinition = wrappedDefinition.ThrowIfNull(nameof(wrappedDefinition));
        }
        #endregion

        #region Parameter Access
        /// <summary>
        ///     Byte offset from the start of the block for this parameter.
        /// </summary>
        public override Int32 ByteOffset => _wrappedDefinition.ByteOffset;
        /// <inheritdoc />
        public override Int32 ByteSize => _wrappedDefinition.ByteSize;
        /// <inheritdoc cref="ParameterDefinition.WordByteSize"/>
        public override Int32 WordByteSize => _wrappedDefinition.WordByteSize;
        /// <inheritdoc />
        public override Int32 ElementCount => _wrappedDefinition.ElementCount;
        /// <inheritdoc />
        public override T MinValue => _wrappedDefinition.MinValue;
        /// <inheritdoc />
        public override T MaxValue => _wrappedDefinition.MaxValue;
        /// <inheritdoc />
        public override T DefaultValue => _wrappedDefinition.DefaultValue;

        /// <inheritdoc />
        public override T DecodeValue(IRandomAccessBuffer memory, OutOfRangeCallback outOfRange)
        {
            // The real decode still runs first, so the buffer is read and the out-of-range
            // callback can fire exactly as it would for the unwrapped definition. Only the
            // returned value is replaced afterwards.
            var decodedValue = _wrappedDefinition.DecodeValue(memory, outOfRange);
            // The transform returns object and is cast back to T here. If the boxed result is not
            // exactly T, this line throws InvalidCastException. For example, a boxed Int32 cannot
            // be unboxed as Byte, even when the value would fit.
            return (T)_decodeResultTransformFunc(decodedValue);
        }

        /// <inheritdoc />
        public override IBufferSegment[] EncodeValue(T value, OutOfRangeCallback outOfRange) => _wrappedDefinition.EncodeValue(value, outOfRange);

        /// <inheritdoc />
        public override T QuantizeValue(T value, OutOfRangeCallback outOfRangeCallback) => _wrappedDefinition.QuantizeValue(value, outOfRangeCallback);

        /// <inheritdoc />
        public override T Cast(Object obj) => _wrappedDefinition.Cast(obj);
        #endregion
    }
}
