using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Logging;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions
{
	/// <summary>parameter implementation for values that are natively represented in an integer
	/// form. The class allows for arbitrary masking within the natural data word
	/// size of the architecture. In certain cases (such as when the mask is entirely
	/// 1's), endianness reversal can be applied on the data if a mask is provided
	/// as well.</summary>
    /// <property name="MinValue">The minimum value allowed for this parameter</property>
    /// <property name="MaxValue">The maximum value allowed for this parameter</property>
    /// <property name="DefaultValue">The default value for this parameter after power-up</property>
    /// <property name="HasQuantumValue">Returns true if the instance's translator has a
    /// <c>IsLinear</c> equal to true</property>
    /// <property name="ByteOffset">Returns the memory address which is byte-aligned.</property>
    /// <property name="ByteSize">Returns the number of bytes necessary to represent this parameter in memory.</property>
    /// <property name="WordByteSize">Returns the size of the smallest addressable unit of memory
    ///   that the firmware can perform load or store operations on in bytes.
    ///   On all current systems, this is equal to the maximum size that containers defined in C/C++
    ///   can represent. For example, if an int is represented in 4 bytes, then
    ///   a value of 4 should be returned here.</property>
    /// <property name="ElementCount">Returns the number of elements in the container. The string
    ///   parameter type is the only parameter type which uses containers.</property>
    public class IntegerParameterDefinition : ParameterDefinition<int>
    {
        private readonly int _byteOffset;
        private readonly int _byteSize;
        private readonly bool _reverseEndianness;
        private readonly AddressRangeCollection _normalizedAddressRanges;
        private readonly AddressRangeCollection _addressRanges;
        private readonly int _wordByteSize;
        private readonly bool _signed;
        private readonly int _integerBits;
        private readonly ITranslator _translator;
        private readonly int _bitShiftWithinByte;
        private readonly int _bitShiftWithinWord;
        private readonly uint _mask;

        /// <summary>Allocates a new instance of the <see cref="IntegerParameterDefinition"/> class.</summary>
        /// <param name="byteOffset">The byte offset to the first element of this parameter</param>
        /// <param name="minValue">The minimum value allowed for this parameter
        /// </param>
        /// <param name="maxValue">The maximum value allowed for this parameter
        /// </param>
        /// <param name="signed">true if the value of this parameter is signed
        /// </param>
        /// <param name="defaultValue">The default value for this parameter after power-up
        /// </param>
        /// <param name="wordByteSize">
        ///   The size of the smallest addressable unit of memory that the firmware can
        ///   perform load or store operations on in bytes. On all current systems,
        ///   this is equal to the maximum size that containers defined in C/C++
        ///   can represent. For example, if an int is represented in 4 bytes, then
        ///   a value of 4 should be passed here.
        /// </param>
        /// <param name="mask">The mask which indicates which bits within the word (the natural addressable
        ///   unit of memory in system) where this value is stored. If the value
        ///   is not stored at a specific address, it is recommended to pass 4 which
        ///   is the size of the symbol <c>hiZ</c> that is used in Black Book as the hiZ
        ///   value for most all resources.
        /// </param>
        /// <param name="reverseEndianness">true if byte reversal needs to be applied before masking
        /// </param>
        /// <param name="isReadOnly">true if this value cannot be changed. This provides the compiler with
        ///   an expectation the value will not change and may be inlined when accessed.
        /// </param>
        /// <param name="integerBits">The number of integer bits in the data representation of this parameter.
        ///   Values other than 31 are only known to be used for specific instances to internal structures
        ///   not stored in RAM or ROM.</param>
        /// <param name="translator">The translator, if the internal value undergoes
        ///   a change before being stored in RAM or ROM or before being used externally.</param>
		public IntegerParameterDefinition(int byteOffset,
            int minValue,
            int maxValue,
            bool signed = true,
            int defaultValue = default(int),
            int wordByteSize = sizeof(uint),
            uint mask = uint.MaxValue,
            bool reverseEndianness = false,
            bool isReadOnly = false,
            int integerBits = 31,
            ITranslator translator = null)
            : base(isReadOnly)
        {
            ElementCount = 1;

            // Equal min and max values are accepted. Only an inverted range is rejected.
            if (minValue > maxValue)
            {
                throw new ArgumentException(
                    FormattableString.Invariant($"min value {minValue} must be less than max value {maxValue}"));
            }

            DefaultValue = defaultValue;
            MinValue = minValue;
            MaxValue = maxValue;

            _byteOffset = byteOffset;
            _reverseEndianness = reverseEndianness;
            _wordByteSize = wordByteSize;
            _signed = signed;
            _integerBits = integerBits;
            _translator = translator ?? MemoryModel.Translator.IdentityTranslator.Common;

            _mask = mask;
			// A mask with no set bits leaves the address ranges null. Decoding or encoding such a
			// parameter then throws InvalidOperationException.
			var normalizedRange = AddressRange.CreateFromBitMask(mask, _wordByteSize);
            if (normalizedRange != null)
            {
                // With reversed endianness, the masked range may become several byte ranges within
                // the word, so a collection is kept.
                _normalizedAddressRanges = _reverseEndianness ?
                    normalizedRange.ReverseEndianness(_wordByteSize) :
                    new AddressRangeCollection(normalizedRange);
                // _bitShiftWithinWord is the mask's lowest bit index within the whole word.
                // _bitShiftWithinByte is that index after normalizing the range to its first byte.
                _bitShiftWithinWord = normalizedRange.BitIndex;
                _bitShiftWithinByte = normalizedRange.Normalize().BitIndex;
                // These ranges are the normalized ranges moved to this parameter's byte offset,
                // giving absolute addresses.
                _addressRanges = new AddressRangeCollection(_normalizedAddressRanges.Select(
                    r => r.OffsetByBytes(_byteOffset)));
            }

            // ByteSize counts the bytes needed to hold the mask's highest set bit. A mask of 0xFF
            // gives 1, 0x1FF gives 2, and the default uint.MaxValue gives 4. Using a long shift
            // keeps 1 << 32 from wrapping.
            _byteSize = 1;
            while (mask >= 1L << (8 * _byteSize))
            {
                _byteSize++;
            }
        }


        public override int MinValue { get; }
        public override int MaxValue { get; }
        public override int DefaultValue { get; }
        
        /// <summary>Returns true if the instance's translator has a <c>IsLinear</c> equal to true.</summary>
        public override bool HasQuantumValue => _translator.IsLinear;

        /// <summary>
        /// Generates the value equivalent to the least-significant bit within
        /// the data representation.
        /// </summary>
        /// <returns>
        /// The quantum value.
        /// </returns>
        protected override int GenerateQuantumValue()
        {
            // This decodes raw 1 without a shift, so the quantum is the translator's value for one
            // least-significant step.
            return DecodeRawValue(1, false);
        }


        public override int ByteOffset => _byteOffset;

        public override int ByteSize => _byteSize;

        public override int WordByteSize => _wordByteSize;

        /// <summary>
        /// Gets the number of elements.
        /// </summary>
        /// <value>
        /// The element count.
        /// </value>
        public override int ElementCount { get; }

        /// <summary>
        /// Gets the address ranges used by this parameter.
        /// </summary>
        /// <returns>
        /// The address ranges.
        /// </returns>
        public override IEnumerable<AddressRange> GetAddressRanges()
        {
            return _addressRanges;
        }

        /// <summary>
        /// Decodes the value.
        /// </summary>
        /// <param name="memory">The memory which is read from.</param>
        /// <param name="outOfRange">The out of range handler.</param>
        /// <returns>
        /// The value.
        /// </returns>
        /// <exception cref="System.InvalidOperationException">Cannot read value of parameter with an empty mask. -
        /// _normalizedAddressRange</exception>
        public override int DecodeValue(
            IRandomAccessBuffer memory,
            ParameterDefinition.OutOfRangeCallback outOfRange)
        {
            // A null callback is replaced with the discarding handler, so it is never invoked as
            // null.
            outOfRange = outOfRange ?? DiscardOutOfRangeEvent;
            if (_normalizedAddressRanges == null)
            {
                throw new InvalidOperationException("Cannot read value of parameter with an empty mask.");
            }

            var value = memory.ReadWord(_normalizedAddressRanges, _byteOffset, _bitShiftWithinByte,
                _reverseEndianness);
            var ret = DecodeRawValue(value, false);

            // Values read from memory are clamped too. The callback is still told
            // OutOfRangeOperation.Set.
            ret = ConstrainValue(ret, outOfRange);

            return ret;
        }

        /// <summary>Decodes a raw (word-aligned) value into an engineering unit value.</summary>
        /// <param name="value">The raw value to decode</param>
        /// <param name="isShiftedWithinWord">true if the data has already been shifted to the correct bit
        /// positions. See <c>IntegerParameterDefinition</c> for usage details.</param>
        /// <returns>The engineering unit value</returns>
        private int DecodeRawValue(uint value, bool isShiftedWithinWord)
        {
            if (isShiftedWithinWord)
            {
                value >>= _bitShiftWithinWord;
            }

            // See https://stackoverflow.com/a/10743574 for an explanation of
            // why this works
            var base2 = 1 << _integerBits;
            if (_translator.ImpliedNegative || (_signed && (value & base2.ToMobileCompliantUInt()) != 0))
            {
                // This sign-extends from bit _integerBits. With the default of 31, only a value
                // with bit 31 already set is affected, and it stays unchanged.
                value |= uint.MaxValue << _integerBits;
            }

            // The translator's result is truncated back to int.
            return (int) _translator.DspToParam((int) value);
        }

        /// <summary>
        /// Encodes the value.
        /// </summary>
        /// <param name="value">The value to encode.</param>
        /// <param name="outOfRange">The out of range handler.</param>
        /// <returns>The buffer segments containing this encoded value.</returns>
        /// <exception cref="System.InvalidOperationException">Cannot set value for parameter with an empty mask. -
        /// _normalizedAddressRanges</exception>
        public override IBufferSegment[] EncodeValue(
            int value,
            ParameterDefinition.OutOfRangeCallback outOfRange)
        {
            if (_normalizedAddressRanges == null)
            {
                throw new InvalidOperationException("Cannot set value for parameter with an empty mask.");
            }

            // Read-only parameters produce no segments, so memory is left unchanged without
            // reporting an error.
            if (IsReadOnly)
            {
                return new IBufferSegment[0];
            }

            var logger = Logger.Common().BindCategory(this);
            logger.Debug(() => FormattableString.Invariant($"Encode value input: {value}"));
            // Clamping happens before encoding, so out-of-range inputs are written as MinValue or
            // MaxValue.
            value = ConstrainValue(value, outOfRange);
            logger.Debug(() => FormattableString.Invariant($"Encode value constrained: {value}"));


            // raw value is equal to the DSP value by default so da nothing special
            value = (int) EncodeToRawValue(value, false);
            logger.Debug(() => "Encoded raw value: " + value);

            // BitConverter uses the host byte order, which is little-endian on common platforms.
            // Byte reversal happens only afterwards, when requested.
            var newBytes = BitConverter.GetBytes(value);
            logger.Debug(() => "Encoded bytes: " + string.Join(",", newBytes));

            // word-align the bytes
			if (_wordByteSize < newBytes.Length)
            {
                // Truncating keeps the low-order bytes on a little-endian host. For example, a
                // 2-byte word keeps bytes 0 and 1 of the int.
                Array.Resize(ref newBytes, _wordByteSize);
            }
            logger.Debug(() => "Element value output encoded bytes: " + string.Join(",", newBytes));
			
            if (_reverseEndianness)
            {
                // This reversal must come after truncation, so that it swaps within the word size
                // rather than within all 4 bytes.
                Array.Reverse(newBytes);
            }
            logger.Debug(() => "Element value output encoded bytes: " + string.Join(",", newBytes));

            var ret = new IBufferSegment[_normalizedAddressRanges.Count];
            for (var i = 0; i < ret.Length; i++)
            {
                // Each segment copies only the bytes its range covers and is addressed at the
                // parameter's byte offset.
                ret[i] = CreateBufferSegment(_normalizedAddressRanges[i], newBytes);
            }

            return ret;
        }

        /// <summary>Encodes an engineering unit value to the raw value. This method is not part of
        /// the public API.</summary>
        /// <param name="value">The engineering unit value.</param>
        /// <param name="applyMask"></param>
        /// <returns>The raw value.</returns>
        private uint EncodeToRawValue(int value, bool applyMask)
        {
            // The value is shifted into its masked bit position. The mask is applied only when
            // asked, so EncodeValue leaves the bits unmasked.
            var ret = _translator.ParamToDsp(value).ToMobileCompliantUInt() << _bitShiftWithinWord;
			
			if (applyMask)
            {
                ret &= _mask;
            }

            return ret;
        }

        /// <summary>Quantizes the value.
        /// Some implementations may constrain the value
        /// to its next tier value. If a given engineering unit value naturally cannot
        /// be represented by the raw value, the value to be encoded will be constrained
        /// to its nearest natural value before being encoded. This method returns
        /// effectively what value will be encoded for a given value.</summary>
        /// <param name="value">The value.</param>
        /// <param name="outOfRangeCallback">The callback to use if the constraints are applied</param>
        /// <returns>The quantized value</returns>
        public override int QuantizeValue(int value, ParameterDefinition.OutOfRangeCallback outOfRangeCallback)
        {
            // The value is clamped, then round-tripped through the masked raw encoding, then
            // clamped again. The second clamp catches decoded values that truncation or the
            // translator pushed out of range.
            value = ConstrainValue(value, outOfRangeCallback);
            var rawValue = EncodeToRawValue(value, true);
            var decodedValue = DecodeRawValue(rawValue, true);
            return ConstrainValue(decodedValue, outOfRangeCallback);
        }

        /// <summary>Constrains the value and invokes the callback to indicate that the value was out of normal bounds.</summary>
        /// <param name="value">The engineering unit value.</param>
        /// <param name="outOfRangeCallback">The callback to use when the value is out of bounds.</param>
        /// <returns>The constrained value</returns>
        private int ConstrainValue(int value, ParameterDefinition.OutOfRangeCallback outOfRangeCallback)
        {
            outOfRangeCallback = outOfRangeCallback ?? DiscardOutOfRangeEvent;
            var ret = value;
            if (ret < MinValue)
            {
                // Only one of the two bounds can fire, so the callback runs at most once for each
                // call.
                outOfRangeCallback(this, OutOfRangeOperation.Set, ret, MinValue, MaxValue);
                ret = MinValue;
            }
            else if (ret > MaxValue)
            {
                outOfRangeCallback(this, OutOfRangeOperation.Set, ret, MinValue, MaxValue);
                ret = MaxValue;
            }

            return ret;
        }

        private IBufferSegment CreateBufferSegment(AddressRange range, byte[] newBytes)
        {
            var outputBytes = new byte[range.ByteCount];
            // This throws if the range extends beyond newBytes. Ranges are expected to fit within
            // the word size.
            Array.Copy(newBytes, range.ByteIndex, outputBytes, 0, range.ByteCount);
            return new BufferSegment(range.OffsetByBytes(_byteOffset), outputBytes, true);
        }

        /// <summary>Casts the specified object to the Value type of this parameter definition.</summary>
        /// <param name="obj">The object.</param>
        /// <returns>The parameter value</returns>
        public override int Cast(object obj)
        {
            return Convert.ToInt32(obj, CultureInfo.InvariantCulture);
        }
    }
}
