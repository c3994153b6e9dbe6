namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.Common.Parameters.MemoryModel;
    using MemoryModel.Entity;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// This encoder does not do any compression to the bits used in the encoded values.  
    /// </summary>
    /// <seealso cref="PRINOZO.Common.Parameters.LogicalDefinitions.ILogicalParameterCodec" />
    public class NonCompressedLogicalParameterCodec : ILogicalParameterCodec, IElementValueIsOutOfRangeNotifier
    {
        #region Fields

        /// <summary>
        /// This is an all-ones 64-bit pattern, shifted to build the read masks.
        /// </summary>
        private const ulong ULongMax = 0xFFFFFFFFFFFFFFFF;
        private const byte LongBitLength = 64;
        private readonly ICategorizedLogger _logger;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="NonCompressedLogicalParameterCodec" /> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public NonCompressedLogicalParameterCodec(Logger logger)
        {
            // The logger is checked for null before BindCategory, so a null logger throws
            // ArgumentNullException rather than NullReferenceException.
            this._logger = logger.ThrowIfNull(nameof(logger)).BindCategory(typeof(NonCompressedLogicalParameterCodec));
        }

        #endregion
        #region Events

        /// <summary>
        /// Occurs when an element value is out of range for reading or setting.
        /// The arguments have detailed information about what was out of range.
        /// </summary>
        public event EventHandler<ElementValueIsOutOfRangeEventArgs> ElementValueIsOutOfRange;

        #endregion

        #region Methods

        /// <summary>
        /// Encodes the parameters into a Firmware Parameter Memory Region.
        /// </summary>
        /// <param name="elementValues">The element values.</param>
        /// <returns>
        /// The encoded parameter data as a new byte array.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// Unexpected error
        /// </exception>
        public (byte[] EncodedData, IDictionary<ElementKey, byte> ElementBitOffsets)

            EncodeParameters(IEnumerable<KeyValuePair<IElementDefinition, object>> elementValues)
        {
            // The input is materialized once, because it is enumerated by Any, Count and foreach.
            var enumeratedElementValues = elementValues.AsCollection();
            if (enumeratedElementValues.Any(x => x.Key is IMultiElementDefinition))
            {
                // Composite definitions can be decoded but not encoded, so any one of them aborts
                // the whole call before output is produced.
                throw new InvalidOperationException(
                    FormattableString.Invariant($"The parameter encoder does not support encoding or decoding definitions of type: {nameof(IMultiElementDefinition)}."));
            }

            // Despite its name, this dictionary stores each element's bit width, not its offset.
            // Add throws on a duplicate DefinitionKey.
            var bitOffsets = new Dictionary<ElementKey, byte>(enumeratedElementValues.Count);
            int currentBitOffsetInLong = 0;
            ulong currentValueInLong = 0;
            List<byte> encodedBytes = new List<byte>();

            foreach (var elementValue in enumeratedElementValues)
            {
                var elementDefinition = elementValue.Key;

                // The byte cast assumes BitCount is at most 255.
                bitOffsets.Add(elementDefinition.DefinitionKey, (byte)elementDefinition.BitCount);

                // Assume the element value is 0x4
                // the bigEndianValue is 0x0000000000000004 (64 bits)
                ulong bigEndianValue = elementDefinition
                                          .EncodeValue(elementValue.Value, this.GetOutOfRangeCallback(elementDefinition))
                                          .ToUIntBigEndian();

                // If %19[4bits] will create 01000000000
                currentValueInLong |= bigEndianValue << (LongBitLength - elementDefinition.BitCount) >> currentBitOffsetInLong;
                // Elements are packed MSB-first with no byte alignment. A 4-bit value of 0x4 at
                // offset 0 lands in bits 63 to 60 as 0x4000000000000000.
                currentBitOffsetInLong += elementDefinition.BitCount;

                // If one complete long integer value is packed, generate new long integer values.
                if (currentBitOffsetInLong >= LongBitLength)
                {
                    // A full 64-bit word is flushed in big-endian order, so the byte stream keeps
                    // the MSB-first bit order.
                    encodedBytes.AddRange(GetBigEndianBytes(currentValueInLong));

                    // After the modulo, the offset equals the number of the element's bits that
                    // spilled past the word boundary.
                    currentBitOffsetInLong %= LongBitLength;

                    // We start the empty field.
                    // If the value is %20[4b] %21[4b] %5[1b] %4[2b] %10[4b] %7[3b] %20[4b] ...
                    //                      Current Element ^                           ^One complete 64bits element we will create
                    //                      New Element in next round   ^ (Still need 2 bits to fill)
                    //                                           ^ The 2 bits for the new 64 bits bit value
                    //
                    // So the new value offset is 64 Bits - The remaining bits that from the current parameter element
                    if (currentBitOffsetInLong == 0)
                    {
                        // The element ended exactly on the boundary, so the next word starts
                        // empty.
                        currentValueInLong = 0;
                    }
                    else
                    {
                        // Shifting left by 64 minus the spill keeps only the element's low spill
                        // bits, moved to the top of the new word. A 4-bit value with 2 bits
                        // spilled keeps its lowest 2 bits.
                        currentValueInLong = bigEndianValue << (LongBitLength - currentBitOffsetInLong);
                    }
                }
            }

            // Check if we have the bits left (less than 64 bits)
            if (currentBitOffsetInLong > 0)
            {
                // Only the bytes that hold the remaining bits are written. 10 leftover bits give 2
                // bytes, and the unused low bits stay 0.
                encodedBytes.AddRange(GetBigEndianBytes(currentValueInLong, AddressRange.GetByteCount(currentBitOffsetInLong)));
            }

            // An empty input gives an empty array and an empty dictionary.
            return (encodedBytes.ToArray(), bitOffsets);
        }

        /// <summary>
        /// Decodes the parameters of FCR Media Driver.
        /// </summary>
        /// <param name="data">The encoded parameter data.</param>
        /// <param name="definitions">The parameter definitions.</param>
        /// <returns>
        /// A dictionary of element index to encoded element value.
        /// </returns>
        public IDictionary<IElementDefinition, DecodedElementInfo> DecodeParameters(byte[] data, IEnumerable<IElementDefinition> definitions)
        {
            // Definitions are decoded in the order given. It must match the encode order, because
            // offsets only accumulate.
            var definitionCollection = definitions.AsCollection();

            int currentDataOffset = 0;
            int bitOffsetWithinByte = 0;

            var results = new Dictionary<IElementDefinition, DecodedElementInfo>(definitionCollection.Count);

            foreach (var definition in definitionCollection)
            {
                // A composite definition reads its sub-elements one after another from the shared
                // cursor and reports their combined width.
                if (definition is IMultiElementDefinition multiDefinition)
                {
                    var values = new List<object>(multiDefinition.Definitions.Count);
                    var totalBits = 0;

                    foreach (var subDefinition in multiDefinition.Definitions)
                    {
                        var elementValue = this.GetElementValueFromBuffer(
                            data,
                            ref currentDataOffset,
                            ref bitOffsetWithinByte,
                            subDefinition);

                        totalBits += subDefinition.BitCount;

                        values.Add(elementValue);
                    }

                    // The result is keyed by the composite definition, not by its parts.
                    results.Add(
                        multiDefinition,
                        new DecodedElementInfo(
                            multiDefinition.DecodeElementValues(values),
                            totalBits));
                }
                else
                {
                    var elementValue = this.GetElementValueFromBuffer(
                        data,
                        ref currentDataOffset,
                        ref bitOffsetWithinByte,
                        definition);

                    // Add throws if the same definition appears twice.
                    results.Add(definition, new DecodedElementInfo(elementValue, definition.BitCount));
                }
            }

            return results;
        }

        /// <summary>
        /// Get one element value.
        /// </summary>
        /// <param name="data">Memory buffer</param>
        /// <param name="dataOffset">In: the byte offset from the the beginning of <paramref name="data" />.</param>
        /// <param name="bitOffsetWithinByte">In: bit offset in the memory at the specific byte. A packed value might start in the middle of a byte.</param>
        /// <param name="definition">Metadata of the element</param>
        /// <returns>ElementValue.</returns>
        private object GetElementValueFromBuffer(byte[] data, ref int dataOffset, ref int bitOffsetWithinByte, IElementDefinition definition)
        {
            // Find the byte count of this element value.
            int bitCountToRead = bitOffsetWithinByte + definition.BitCount;
            ulong value = NonCompressedLogicalParameterCodec.GetRightAlignedUnsignedLong(data, dataOffset, AddressRange.GetByteCount(Math.Min(bitCountToRead, LongBitLength)));

            // Left-align the element, taking its last bits from a ninth byte when it spans one.
            value <<= bitOffsetWithinByte;
            if (bitCountToRead > LongBitLength)
            {
                value |= (ulong)data[dataOffset + 8] >> (8 - bitOffsetWithinByte);
            }

            // Generate the bit mask for the element width.
            ulong mask = ULongMax << (LongBitLength - definition.BitCount);

            // Get the element bytes.
            var byteArray = GetBigEndianBytes((value & mask) >> (LongBitLength - definition.BitCount));

            // C# need the memory to be copied into a 8-byte array. If the element bit size is not a multiply of 8, we cannot direct convert it. We have to copy it into an new array first.
            var byteArrayNoExtraSpace = new byte[definition.SizeInBytes];
            // The window is read from the bytes that span the offset plus the width. Shifting left
            // clears the earlier bits, and the final shift right-aligns the element.
            Buffer.BlockCopy(byteArray, 8 - definition.SizeInBytes, byteArrayNoExtraSpace, 0, definition.SizeInBytes);

            // Update the offset with the new position
            dataOffset += (bitOffsetWithinByte + definition.BitCount) / 8;
            // For example, offset 6 plus 4 bits advances one byte and leaves 2 bits already used
            // in the next byte.
            bitOffsetWithinByte = (bitOffsetWithinByte + definition.BitCount) % 8;

            // The last SizeInBytes bytes of the 8-byte big-endian value carry the right-aligned
            // element. SizeInBytes must be between 1 and 8.
            return definition.DecodeValueAsObject(byteArrayNoExtraSpace, this.GetOutOfRangeCallback(definition));
        }

        /// <summary>
        /// Converts the value to its 8 big endian bytes and keeps the first <paramref name="length" /> of them.
        /// </summary>
        /// <param name="value">the value we want to convert to bytes</param>
        /// <param name="length">the bytes length we want in the array</param>
        /// <returns>The byte array in the big endian order</returns>
        public static byte[] GetBigEndianBytes(ulong value, int length = 8)
        {
            // The value is always made big-endian first, so that taking the leading bytes keeps
            // the most significant ones.
            var bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }

            if (length != 8)
            {
                var byteArrayNoExtraSpace = new byte[length];
                // Only the first length bytes are kept. A length above 8 would throw.
                Buffer.BlockCopy(bytes, 0, byteArrayNoExtraSpace, 0, length);
                return byteArrayNoExtraSpace;
            }
            else
            {
                return bytes;
            }
        }

        /// <summary>
        /// Gets the right aligned unsigned long value. For example, memory array {0x11, 0x22, 0x33}, set start position = 1, length = 2.
        /// The returned value is {0x22, 0x33, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00}.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="start">The start.</param>
        /// <param name="length">The length.</param>
        /// <returns>System.UInt64.</returns>
        public static ulong GetRightAlignedUnsignedLong(byte[] data, int start, int length)
        {
            ulong returnValue = 0;
            byte rightShiftLength = 7;

            for (int i = start; i < start + length; i++)
            {
                // The byte at start goes into the top byte, so at most 8 bytes fit. Reading past
                // the end of data throws IndexOutOfRangeException.
                returnValue |= (ulong)data[i] << ((rightShiftLength - (i - start)) * 8);
            }

            return returnValue;
        }

        private OutOfRangeCallback GetOutOfRangeCallback(IElementDefinition definition)
        {
            var definitionKey = definition.DefinitionKey;

            // Each callback captures the key of its definition, so the event reports which element
            // was clipped.
            return (sender, operation, val, minValue, maxValue) =>
            {
                var eventArgs = new ElementValueIsOutOfRangeEventArgs(
                    definitionKey,
                    operation == OutOfRangeOperation.Set,
                    val,
                    minValue,
                    maxValue);
                // The event is raised synchronously on the calling thread. With no subscribers,
                // clipping still happens but no notice is sent.
                this.ElementValueIsOutOfRange?.Invoke(this, eventArgs);
            };
        }

        #endregion
    }
}
