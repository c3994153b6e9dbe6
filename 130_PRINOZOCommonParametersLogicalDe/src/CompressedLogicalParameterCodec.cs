/*
 * Packs element values into one bit stream, most significant bit first, and unpacks them again. An
 * element that directly follows its predecessor (next element index, same parameter, group and
 * context) is stored as a delta from the previous value: a marker bit, a variable-length magnitude
 * and a sign bit. Any other element is stored raw at its full bit width. MDA definitions are split
 * into one single-bit element per firmware key. Encode and decode track a previous element and a
 * previous MDA bit in the same way, so both must get the definitions in the same order, or deltas
 * are applied to the wrong base.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

// ReSharper disable LoopCanBeConvertedToQuery

namespace PRINOZO.Common.Parameters.LogicalDefinitions
{
    /// <summary>
    /// Encodes/decodes parameters using a compression scheme. The CompressedLogicalParameterCodec has a calling convention requirement.
    /// When encoding and decoding parameters, the client must pass the parameters in the order that they were instantiated by the model.
    /// </summary>
    public class CompressedLogicalParameterCodec : ILogicalParameterCodec, IElementValueIsOutOfRangeNotifier
    {
        private const ulong ULongMax = 0xFF_FF_FF_FF_FF_FF_FF_FF;
        private const byte LongBitLength = 64;
        private const byte ByteBitLength = 8;

        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// The table is indexed by VLC width, so valid widths are 0 to 32 and larger widths throw
        /// IndexOutOfRangeException. When a computed payload would reach the width, both
        /// EncodeCompensatedVlc and DecodeCompensatedVlc take the prefix-one count from entry / 16
        /// and the payload width from width minus entry % 16, and drop the terminating zero, so
        /// both sides must read the same entry.
        /// </summary>
        private static readonly byte[] _maxBitsTable = new byte[]
        {
            0,  17,  34,  51,  68,  85,  48,  65,  64,  81,
            80,  97,  64,  81,  80, 80, 97, 96, 80, 80, 80, 97,
            96,  96,  80,  80,  97,  96,  96,  96,  80,  97,
            96,
        };

        public CompressedLogicalParameterCodec(Logger logger)
        {
            // Log entries are written under this codec's type as their category.
            _logger = logger.ThrowIfNull(nameof(logger)).BindCategory(typeof(CompressedLogicalParameterCodec));
        }

        /// <summary>
        /// Encodes an enumerable of element definitions and their values into a byte array, in the order given.
        /// </summary>
        /// <param name="elementValues">The enumerable of IElementDefinition objects and values to encode.</param>
        /// <returns>A byte array containing the binary encoded format of the parameters, and the encoded bit length of each element.</returns>
        /// <exception cref="System.InvalidOperationException">
        /// A definition of type IMultiElementDefinition was passed, or a difference between subsequent values exceeds the range of
        /// the definition's bit width.
        /// </exception>
        public (byte[] EncodedData, IDictionary<ElementKey, byte> ElementBitOffsets) EncodeParameters(IEnumerable<KeyValuePair<IElementDefinition, object>> elementValues)
        {
            // The input is materialised once because it is scanned for multi-element definitions
            // and then iterated, and its Count presizes the length dictionary.
            var elementValueCollection = elementValues.AsCollection();
            if (elementValueCollection.Any(x => x.Key is IMultiElementDefinition)) throw new InvalidOperationException($"The parameter encoder does not support encoding or decoding definitions of type: {nameof(IMultiElementDefinition)}.");

            // numberOfBitsToShift counts how many bits of the 64-bit accumulator
            // currentPackedValues are filled, starting from the most significant bit. PackElement
            // emits each full word and carries any overflow into the next one.
            var numberOfBitsToShift = 0;
            ulong currentPackedValues = 0;

            var packedParameters = new List<byte>();
            var elementLengths = new Dictionary<ElementKey, byte>(elementValueCollection.Count);
            // These are the delta bases. previousElementInfo is the last whole definition; for an
            // MDA definition it holds that definition's key with its full multi-bit value.
            // previousMdaElementInfo is the last single MDA bit. DecodeParameters updates both in
            // exactly the same way.
            ElementInfo? previousElementInfo = null;
            ElementInfo? previousMdaElementInfo = null;
            foreach (var elementValue in elementValueCollection)
            {
                var elementDefinition = elementValue.Key;

                // The definition's encoded bytes are read as a big-endian uint, so every element
                // value must fit in 32 bits. Out-of-range values are reported through the
                // ElementValueIsOutOfRange event.
                var currentElementValue = elementDefinition.EncodeValue(elementValue.Value, GetOutOfRangeCallback(elementDefinition)).ToUIntBigEndian();

                IEnumerable<byte> encodedElement;
                if (elementDefinition is IMdaElementDefinition mdaElementDefinition)
                {
                    encodedElement = PackMdaParameter(mdaElementDefinition, currentElementValue, elementLengths, ref previousMdaElementInfo, ref numberOfBitsToShift, ref currentPackedValues);
                }
                else
                {
                    // A non-MDA element ends the MDA run, so the first bit of the next MDA
                    // definition is stored raw rather than as a delta from an earlier run.
                    previousMdaElementInfo = null;
                    encodedElement = PackElement(elementDefinition.DefinitionKey, elementDefinition.BitCount, currentElementValue, elementLengths, previousElementInfo, ref numberOfBitsToShift, ref currentPackedValues);
                }

                packedParameters.AddRange(encodedElement);

                previousElementInfo = new ElementInfo(elementDefinition.DefinitionKey, currentElementValue);
            }

            // This flushes the partly filled last word through GetBigEndianBytes, using the byte
            // count AddressRange.GetByteCount gives for the remaining bit count.
            if (numberOfBitsToShift > 0)
            {
                packedParameters.AddRange(NonCompressedLogicalParameterCodec.GetBigEndianBytes(currentPackedValues, AddressRange.GetByteCount(numberOfBitsToShift)));
            }

            // elementLengths maps each packed key to its stored bit length; for an MDA definition
            // each firmware key gets its own entry. The length is the full width for raw elements
            // and the code length for deltas.
            return (packedParameters.ToArray(), elementLengths);
        }

        /// <summary>
        /// The value is split into single bits, most significant first: the first firmware key gets
        /// bit BitCount-1, the next gets bit BitCount-2, and so on. Each bit is packed as a 1-bit
        /// element and is delta-coded against the previous firmware bit when the keys are
        /// subsequent. At width 1 that code is a single bit: 0 for unchanged, 1 for changed.
        /// </summary>
        private static IEnumerable<byte> PackMdaParameter(IMdaElementDefinition mdaElementDefinition, uint currentElementValue, IDictionary<ElementKey, byte> elementLengths, ref ElementInfo? previousMdaElementInfo, ref int bitOffset, ref ulong packedValues)
        {
            var packedParameters = new List<byte>();
            var mask = 1u << (mdaElementDefinition.BitCount - 1);
            foreach (var firmwareElementKey in mdaElementDefinition.FirmwareElementKeys)
            {
                var value = (currentElementValue & mask) != 0 ? 1u : 0u;
                mask >>= 1;

                packedParameters.AddRange(PackElement(firmwareElementKey, 1, value, elementLengths, previousMdaElementInfo, ref bitOffset, ref packedValues));
                previousMdaElementInfo = new ElementInfo(firmwareElementKey, value);
            }

            return packedParameters;
        }

        /// <summary>
        /// Appends one element to the 64-bit accumulator and returns the bytes of any word it
        /// completes, which is either eight bytes or none. Each stored bit length is recorded, and
        /// Dictionary.Add throws if the same key is packed twice.
        /// </summary>
        private static IEnumerable<byte> PackElement(ElementKey currentElementKey, int bitCount, uint currentElementValue, IDictionary<ElementKey, byte> elementLengths, ElementInfo? previousElementInfo, ref int bitOffset, ref ulong packedValues)
        {
            var lengthVal = bitCount;
            var packedParameters = new List<byte>();
            var encodedBitValue = (ulong)currentElementValue;

            ElementKey? previousElementKey = previousElementInfo?.ElementKey;
            if (IsSubsequentElement(currentElementKey, previousElementKey))
            {
                (encodedBitValue, lengthVal) = EncodeDelta(currentElementValue, previousElementInfo.Value.ElementValue, bitCount);
            }

            // The code is left-aligned, then shifted below the bits already used. Example: with
            // bitOffset 8 and the 4-bit code 0x5, 0x5 << 60 gives 0x5000000000000000, and >> 8
            // gives 0x0050000000000000.
            packedValues |= encodedBitValue << LongBitLength - lengthVal >> bitOffset;
            bitOffset += lengthVal;

            // A code that crosses the word boundary loses its low bits in the shift above, and
            // they are restored at the top of the next word once the full word is written.
            // Example: bitOffset 60 plus an 8-bit code gives 68, so the word is emitted, bitOffset
            // becomes 4, and the code's low four bits are shifted into bits 63 to 60.
            if (bitOffset >= LongBitLength)
            {
                packedParameters.AddRange(NonCompressedLogicalParameterCodec.GetBigEndianBytes(packedValues, ByteBitLength));

                bitOffset %= LongBitLength;

                if (bitOffset == 0)
                {
                    packedValues = 0;
                }
                else
                {
                    packedValues = encodedBitValue << LongBitLength - bitOffset;
                }
            }

            elementLengths.Add(currentElementKey, (byte)lengthVal);

            return packedParameters;
        }

        private static bool IsSubsequentElement(ElementKey currentElementKey, ElementKey? previousElementKey)
        {
            // The first element, or the first one after a reset, has no base and is stored raw.
            if (!previousElementKey.HasValue) return false;

            var k = previousElementKey.Value;

            // The poorly formatted checks from below are needed to be 100% backwards compatible with the original ParameterCoding in which
            // these conditional checks were non-equality checks based off of the original Address class, where read only parameters
            // were automatically included when using the various instance methods. We can emulate the original comparisons using Key comparisons instead.

            // The original conditional used to check parameter context and element index, but also checked parameter group and
            // parameter indexes, and read only status. That was due to the Address class equality checks. Now, to maintain the same
            // logic using the newer model, we can emulate that equality by checking keys.
            var isSubsequentElement = currentElementKey.ElementIndex - 1 == k.ElementIndex && currentElementKey.ParameterIndex == k.ParameterIndex && currentElementKey.GroupIndex == k.GroupIndex && currentElementKey.ContextIndex == k.ContextIndex;

            return isSubsequentElement;
        }

        /// <summary>
        /// Codes current minus previous as a single 0 for no change, or a single 1 for any change
        /// when the width is 1. Otherwise the code is a 1 marker, then a compensated VLC of |delta|
        /// - 1 at width - 1, then a sign bit where 1 means negative. Example, width 8: delta +1
        /// gives 100 and delta -1 gives 101, each three bits long.
        /// </summary>
        private static (ulong encodedBitValue, int numberOfBits) EncodeDelta(long currentNumber, long previousNumber, int elementWidthInBits)
        {
            ulong encodedBitValue = 0;
            var numberOfEncodeBits = 1;

            var isPositive = true;

            var delta = currentNumber - previousNumber;
            var deltaNumber = (uint)Math.Abs(delta);

            // Both values normally fit the element width, so their difference cannot exceed
            // 2^width - 1, and any larger magnitude is rejected.
            if (elementWidthInBits != 0 && deltaNumber > MathExtensions.RaiseTwoToPower(elementWidthInBits) - 1)
            {
                throw new InvalidOperationException("Value exceeds the range of bit width.");
            }
            if (delta == 0)
            {
                return (encodedBitValue, numberOfEncodeBits);
            }

            if (elementWidthInBits == 1)
            {
                return (1, numberOfEncodeBits);
            }

            if (delta > 0) isPositive = true;
            else isPositive = false;

            ulong bitValue;
            int bitCount;
            if (elementWidthInBits > 0)
            {
                // Deltas are taken modulo 2^width, matching the mask in UnpackSubsequentElement,
                // so a long step one way becomes a short step the other way. Example, width 8,
                // previous 5, current 250: the delta 245 exceeds 128, so it becomes 11 with the
                // sign flipped, and decoding gives (5 - 11) & 255 = 250.
                if (deltaNumber > MathExtensions.RaiseTwoToPower(elementWidthInBits - 1))
                {
                    deltaNumber = (uint)(MathExtensions.RaiseTwoToPower(elementWidthInBits) - deltaNumber);
                    isPositive = !isPositive;
                }

                (bitValue, bitCount) = EncodeCompensatedVlc(deltaNumber - 1, elementWidthInBits - 1);
            }
            else
            {
                (bitValue, bitCount) = EncodeCompensatedVlc(deltaNumber - 1, 0);
                // With no width the VLC is used uncapped, with the 1 marker prepended and no sign
                // bit.
                return AddOneAtBeginningOfEncodedNumber(bitValue, bitCount);
            }

            var resultValue = bitValue;
            var resultLength = bitCount;

            // A magnitude of exactly 2^(width-1) is the same step in either direction modulo
            // 2^width, so no sign bit is written. DecodeDelta makes the same test before it reads
            // a sign.
            if (deltaNumber == MathExtensions.RaiseTwoToPower(elementWidthInBits - 1))
            {
                return AddOneAtBeginningOfEncodedNumber(resultValue, resultLength);
            }

            if (isPositive)
            {
                var vlcEncodeBitCount = bitCount + 2;
                // From high to low, the marker 1 sits at position bitCount+1, then the VLC bits,
                // then the sign in bit 0. The sign is 0 here and set to 1 in the negative case
                // below.
                return (resultValue << 1 | (1ul << vlcEncodeBitCount - 1), vlcEncodeBitCount);
            }

            var vlcEncodeBitCount2 = bitCount + 2;
            return (resultValue << 1 | (1ul << vlcEncodeBitCount2 - 1) | 1ul, vlcEncodeBitCount2);
        }

        /// <summary>
        /// Sets the bit just above the existing code, so the new top bit is 1. Example: the code 01
        /// of length 2 becomes 101 of length 3.
        /// </summary>
        private static (ulong encodedBitValue, int numberOfBits) AddOneAtBeginningOfEncodedNumber(ulong encodedBitValue, int encodedBitValueLength)
        {
            var newEncodedLength = encodedBitValueLength + 1;
            ulong newEncodedValue = (encodedBitValue | 1ul << encodedBitValueLength);

            return (newEncodedValue, newEncodedLength);
        }

        /// <summary>
        /// Reverses EncodeDelta at bitStartIndex. A leading 0 is a zero delta of one bit; otherwise
        /// the VLC after the marker is decoded and incremented to restore |delta|. It returns the
        /// signed delta and the total bits used, including the marker and any sign bit. For width 1
        /// the VLC is skipped and the magnitude becomes 1, which equals 2^0, so the result is one
        /// bit with value 1.
        /// </summary>
        private static (long decodedBitValue, int lengthOfDecodedBits) DecodeDelta(BitArray dataBitArray, int bitStartIndex, int elementDefinitionWidth)
        {
            long decodedBitValue;
            int lengthOfDecodedBits;
            if (CalculateNumberOfInitialOnes(dataBitArray, bitStartIndex) == 0)
            {
                return (0, 1);
            }
            else
            {
                if (elementDefinitionWidth > 1)
                {
                    (decodedBitValue, lengthOfDecodedBits) = DecodeCompensatedVlc(dataBitArray, bitStartIndex + 1, elementDefinitionWidth - 1);
                }
                else
                {
                    decodedBitValue = 0;
                    lengthOfDecodedBits = 0;
                }
            }

            decodedBitValue++;
            lengthOfDecodedBits++;

            if (elementDefinitionWidth != 0 && decodedBitValue == MathExtensions.RaiseTwoToPower(elementDefinitionWidth - 1))
            {
                return (decodedBitValue, lengthOfDecodedBits);
            }

            // The sign bit sits right after the marker and the VLC, and 1 means the delta is
            // negative.
            if (dataBitArray[bitStartIndex + lengthOfDecodedBits])
            {
                decodedBitValue = -1 * decodedBitValue;
            }


            return (decodedBitValue, lengthOfDecodedBits + 1);
        }

        //If next 64 bits starts with 1, checks how many1s exist in the starting block.
        //Eg: 235 => 11101011 will return 3.
        //Eg: 189 => 10111101 will return 1.
        //Eg: 64 => 01000000 will return 0.
        private static int CalculateNumberOfInitialOnes(BitArray dataBitArray, int bitStartIndex)
        {
            // The value -1 means no zero bit has been found yet. The scan stops after 64 bits or
            // at the end of the array. If every scanned bit is 1, the scanned length is returned,
            // so a longer run reads as 64 and a start at the very end reads as 0.
            var numberOfInitialOnes = -1;
            var decodeLength = dataBitArray.Length - bitStartIndex > LongBitLength
                ? LongBitLength
                : dataBitArray.Length - bitStartIndex;

            for (var i = bitStartIndex; i < bitStartIndex + decodeLength; i++)
            {
                if (!dataBitArray[i])
                {
                    numberOfInitialOnes = i - bitStartIndex;
                    break;
                }
            }

            if (numberOfInitialOnes == -1)
            {
                numberOfInitialOnes = decodeLength;
            }

            return numberOfInitialOnes;
        }

        //number=> value, elementWidth=> Can be read from Address Class directly.
        private static (ulong encodedBitValue, int numberOfEncodedBits) EncodeCompensatedVlc(uint number, int elementWidth)
        {
            // The code is shiftLen 1-bits, then a 0 terminator, then shiftLen * g payload bits
            // holding number - maxData, where g = elementWidth / 6 + 1. Level k covers 2^(g*k)
            // values, so with g = 2 level 1 holds 1 to 4 and level 2 holds 5 to 20. Zero is the
            // single bit 0.
            ulong encodedData = 0;
            var  bitLen = 1;
            if (number == 0)
            {
                return (encodedData, bitLen);
            }
            var wFlag = true;
            uint numWidthWithoutShiftWidth = (uint)elementWidth / 6 + 1;
            var numWidth = numWidthWithoutShiftWidth;
            uint shiftLen = 0;
            uint step = 1;
            uint maxData = 0;
            // Each pass moves up one level: maxData becomes the first value of that level and step
            // the count of values it holds. Example, elementWidth 7 (g = 2), number 6: the passes
            // leave maxData 5 and shiftLen 2, so the code is 11, then 0, then 0001, giving 1100001
            // in seven bits.
            while (number >= (maxData + step))
            {
                maxData += step;
                shiftLen++;

                // Stops before 1u << numWidth would shift by 32 or more.
                if (numWidth >= 32) break;

                step = (uint)1 << (int)(numWidth);
                numWidth += numWidthWithoutShiftWidth;
            }

            var wWidth = numWidthWithoutShiftWidth * shiftLen; //w_Width would be same as (uint)(shiftLen * (numWidth - sht_Width))
            // When the payload would reach the element width, the code is capped: no terminator is
            // written, and both the prefix count and the payload width come from _maxBitsTable.
            if (elementWidth > 0 && wWidth >= elementWidth)
            {
                wFlag = false;


                wWidth = (uint)elementWidth - (uint)(_maxBitsTable[elementWidth] % 16);
                shiftLen = (uint)(_maxBitsTable[elementWidth] / 16);
            }

              bitLen = (int)shiftLen + (wFlag == true ? 1 : 0) + (int)wWidth;
            var shiftOne = (1u << (int)(shiftLen)) - 1;
            encodedData |= shiftOne;
            encodedData <<= (int)(wWidth + (wFlag == true ? 1 : 0));
            // number - maxData is OR-ed into the low bits, and it fits the payload width because
            // level shiftLen holds 2^(g*shiftLen) values.
            encodedData |= number - maxData;
            return (encodedData, bitLen);
        }

        //If u9 then elementWidth= 9 and dataBitArray= 111110000000000000000000
        //E.g DecodeCompensatedVlc(dataBitArray, 3, 9) will return 256.
        private static (long decodedData, int lengthOfDecodedBits) DecodeCompensatedVlc(BitArray dataBitArray, int bitStartIndex, int elementDefinitionWidth)
        {
            // Reverses EncodeCompensatedVlc: it counts the leading ones for the level and skips
            // the 0 terminator, which is why decodedLength is 1. It then reads the payload MSB
            // first and adds the level's first value, 1 + 2^g + 2^(2g) + ... over the level count.
            // Example, width 7, bits 1100001: two ones and payload 0001 give base 1 + 4 = 5 and
            // result 6, using seven bits.
            var numWidthWithoutShiftWidth = elementDefinitionWidth / 6 + 1;
            var decodedLength = 1;
            var decodeNumWidth = CalculateNumberOfInitialOnes(dataBitArray, bitStartIndex);
            if (decodeNumWidth == 0)
            {
                return (0, 1);
            }
            var decodeWWidth = numWidthWithoutShiftWidth * decodeNumWidth;
            // This is the same cap as in the encoder: no terminator, and the counts from
            // _maxBitsTable replace the measured ones.
            if (elementDefinitionWidth != 0 && decodeWWidth >= elementDefinitionWidth)
            {
                decodedLength = 0;
                decodeWWidth = elementDefinitionWidth - (_maxBitsTable[elementDefinitionWidth] % 16);
                decodeNumWidth = _maxBitsTable[elementDefinitionWidth] / 16;
            }

            long decodedDataNestLevel;
            if (decodeWWidth == 0)
            {
                decodedDataNestLevel = 0;
            }
            else
            {
                decodedDataNestLevel = BitArrayToInt32(dataBitArray, bitStartIndex + decodeNumWidth + decodedLength,
                    decodeWWidth);
            }

            var originalData = (long)0;
            long step = 1;
            // Rebuilds the encoder's maxData for this level by summing the step counts.
            for (var i = decodeNumWidth; i > 0; i--)
            {
                originalData += step;
                step *= (1 << numWidthWithoutShiftWidth);
            }

            var decodedData = originalData + decodedDataNestLevel;

            return (decodedData, (decodeNumWidth + decodedLength + decodeWWidth));
        }

        //Eg: BitArrayToInt32(dataBitArray,5,  11); will convert the bits from 5 index uinto 11 length to their equalent decimal number.
        private static int BitArrayToInt32(BitArray binary, int startIndex, int length)
        {
            // The bit at startIndex becomes the most significant bit of the result. Example: the
            // bits 101 give 5.
            var result = 0;

            for (var i = startIndex; i < startIndex + length; ++i)
            {
                if (!binary[i]) continue;

                result |= 1 << (startIndex + length - 1 - i);
            }

            return result;
        }

        /// <summary>
        /// Decodes a byte array into a Dictionary of element definitions and their decoded values.
        /// </summary>
        /// <param name="data">A byte array containing the binary encoded format of the parameters to decode.</param>
        /// <param name="definitions">The element definitions to decode, in the order they were encoded.</param>
        /// <exception cref="InvalidOperationException">A definition of type IMultiElementDefinition was passed.</exception>
        /// <returns>A Dictionary of element definitions and DecodedElementInfo objects.</returns>
        public IDictionary<IElementDefinition, DecodedElementInfo> DecodeParameters(byte[] data, IEnumerable<IElementDefinition> definitions)
        {
            // BitArray(byte[]) puts the least significant bit of byte n at index 8n. Reversing
            // each byte's bits first puts the most significant bit there instead, so the indexes
            // follow the encoder's MSB-first order.
            BitArray dataBitArray;
            if (BitConverter.IsLittleEndian)
            {
                var reverse = new byte[data.Length];
                for (var i = 0; i < data.Length; i++)
                {
                    reverse[i] = ReverseBitsInByte(data[i]);
                }

                dataBitArray = new BitArray(reverse);
            }
            else
            {
                dataBitArray = new BitArray(data);
            }

            // The definitions are materialised once because they are checked for multi-element
            // definitions, used to presize the result and then iterated.
            var definitionCollection = definitions.AsCollection();
            if (definitionCollection.Any(x => x is IMultiElementDefinition)) throw new InvalidOperationException($"The parameter encoder does not support encoding or decoding definitions of type: {nameof(IMultiElementDefinition)}.");

            // The read cursor is a byte index plus a bit position inside that byte, counted from
            // its most significant bit. Every unpack advances it, so 8 * dataOffset +
            // bitOffsetWithinByte is always the next bit to read.
            var dataOffset = 0;
            var bitOffsetWithinByte = 0;

            var decodedElements = new Dictionary<IElementDefinition, DecodedElementInfo>(definitionCollection.Count);
            ElementInfo? previousElementInfo = null;
            // These delta bases are updated exactly as in EncodeParameters. A different order or
            // set of definitions applies deltas to the wrong base.
            ElementInfo? previousMdaElementInfo = null;
            foreach (var definition in definitionCollection)
            {
                var definitionKey = definition.DefinitionKey;

                uint currentElementValue;
                byte[] currentElementValueBytes;
                int lengthOfDecodedValueInBits;
                if (definition is IMdaElementDefinition mdaElementDefinition)
                {
                    currentElementValue = UnpackMdaParameter(mdaElementDefinition, data, dataBitArray, ref previousMdaElementInfo, ref dataOffset, ref bitOffsetWithinByte,
                        out lengthOfDecodedValueInBits);
                    // The MDA bits are reassembled into a uint and passed on as four big-endian
                    // bytes.
                    currentElementValueBytes = currentElementValue.ToBigEndianBytes(4);
                }
                else
                {
                    previousMdaElementInfo = null;
                    currentElementValueBytes = UnpackElement(definitionKey, definition.BitCount, definition.SizeInBytes, dataBitArray, data, 
                        previousElementInfo, 
                        ref dataOffset, ref bitOffsetWithinByte,
                        out currentElementValue, out lengthOfDecodedValueInBits);
                }

                // Dictionary.Add throws if an equal definition appears twice. For delta-coded
                // elements the reported bit length is the stored code length, not the definition
                // width.
                decodedElements.Add(definition, new DecodedElementInfo(definition.DecodeValueAsObject(currentElementValueBytes, GetOutOfRangeCallback(definition)), lengthOfDecodedValueInBits));

                // The raw uint, not the decoded object, is the base for the next delta, which
                // matches the encoder.
                previousElementInfo = new ElementInfo(definitionKey, currentElementValue);
            }

            return decodedElements;
        }

        /// <summary>
        /// Reads one 1-bit element per firmware key, either raw or as a delta from the previous MDA
        /// bit, and shifts each into the result. The first key therefore ends up most significant,
        /// as PackMdaParameter wrote it. The returned length is the sum of the bits each piece
        /// used.
        /// </summary>
        private static uint UnpackMdaParameter(IMdaElementDefinition mdaElementDefinition, byte[] data, BitArray dataBitArray, ref ElementInfo? previousMdaElementInfo, ref int dataOffset, ref int bitOffsetWithinByte, out int lengthOfDecodedValueInBits)
        {
            uint currentElementValue = 0;
            lengthOfDecodedValueInBits = 0;

            foreach (var firmwareElementKey in mdaElementDefinition.FirmwareElementKeys)
            {
                var unpackedMdaElementBytes = UnpackElement(firmwareElementKey, 1, 1, dataBitArray, data, previousMdaElementInfo, ref dataOffset, ref bitOffsetWithinByte,
                    out var currentUnpackedMdaElementValue, out var lengthOfDecodedUnpackedValueInBits);

                lengthOfDecodedValueInBits += lengthOfDecodedUnpackedValueInBits;

                // A one-bit element must come back as a single byte holding 0 or 1 before it is
                // shifted in; anything else throws ArgumentException.
                ValidateUnpackedMdaElement(unpackedMdaElementBytes);

                currentElementValue = (currentElementValue << 1) | unpackedMdaElementBytes[0];

                previousMdaElementInfo = new ElementInfo(firmwareElementKey, currentUnpackedMdaElementValue);
            }

            return currentElementValue;
        }

        private static void ValidateUnpackedMdaElement(byte[] unpackedMdaElement)
        {
            if (unpackedMdaElement?.Length != 1) throw new ArgumentException($"Invalid unpacked mda element length {unpackedMdaElement?.Length}.", nameof(unpackedMdaElement));
            if (unpackedMdaElement[0] > 1) throw new ArgumentException($"Invalid unpacked mda element value {unpackedMdaElement[0]}.", nameof(unpackedMdaElement));
        }

        /// <summary>
        /// Chooses raw or delta decoding with the same IsSubsequentElement test the encoder used. A
        /// raw element's stored length is its full bit width.
        /// </summary>
        private static byte[] UnpackElement(ElementKey currentElementKey, int bitCount, int sizeInBytes, BitArray dataBitArray, byte[] data, ElementInfo? previousElementInfo, ref int dataOffset, ref int bitOffsetWithinByte, out uint currentElementValue, out int lengthOfDecodedValueInBits)
        {
            ElementKey? previousElementKey = previousElementInfo?.ElementKey;
            byte[] currentElementValueBytes;
            if (IsSubsequentElement(currentElementKey, previousElementKey))
            {
                currentElementValueBytes = UnpackSubsequentElement(bitCount, sizeInBytes, dataBitArray, previousElementInfo.Value.ElementValue, ref dataOffset, ref bitOffsetWithinByte, out currentElementValue, out lengthOfDecodedValueInBits);
            }
            else
            {
                currentElementValueBytes = UnpackFirstElement(bitCount, sizeInBytes, data, ref dataOffset, ref bitOffsetWithinByte, out currentElementValue);
                lengthOfDecodedValueInBits = bitCount;
            }

            return currentElementValueBytes;
        }

        /// <summary>
        /// Reads bitCount bits starting bitOffsetWithinByte bits into byte dataOffset. The mask and
        /// shift select that window counted from the top of the 64-bit value. The value is then cut
        /// down to its sizeInBytes low-order bytes in big-endian order.
        /// </summary>
        private static byte[] UnpackFirstElement(int bitCount, int sizeInBytes, byte[] data, ref int dataOffset, ref int bitOffsetWithinByte, out uint currentElementValue)
        {
            var dataByteArray = NonCompressedLogicalParameterCodec.GetRightAlignedUnsignedLong(data, dataOffset, AddressRange.GetByteCount(bitOffsetWithinByte + bitCount));

            var mask = (ULongMax << LongBitLength - bitCount) >> bitOffsetWithinByte;
            var decodedValue = (dataByteArray & mask) >> (LongBitLength - bitCount - bitOffsetWithinByte);

            var tempBytes = NonCompressedLogicalParameterCodec.GetBigEndianBytes(decodedValue, 8);
            var currentElementValueBytes = new byte[sizeInBytes];
            Buffer.BlockCopy(tempBytes, 8 - sizeInBytes, currentElementValueBytes, 0, sizeInBytes);

            // Advances the cursor. Example: a bit offset of 5 plus 11 bits makes 16, so dataOffset
            // grows by 2 and the bit offset returns to 0.
            dataOffset += (bitOffsetWithinByte + bitCount) / 8;
            bitOffsetWithinByte = (bitOffsetWithinByte + bitCount) % 8;

            currentElementValue = currentElementValueBytes.ToUIntBigEndian();

            return currentElementValueBytes;
        }

        private static byte[] UnpackSubsequentElement(int bitCount, int sizeInBytes, BitArray dataBitArray, uint previousElementValue, ref int dataOffset, ref int bitOffsetWithinByte, out uint currentElementValue, out int lengthOfDecodedValueInBits)
        {
            var bitStartIndex = 8 * dataOffset + bitOffsetWithinByte;
            var (decodedDelta, lengthOfDecodedDelta) = DecodeDelta(dataBitArray, bitStartIndex, bitCount);
            lengthOfDecodedValueInBits = lengthOfDecodedDelta;

            dataOffset += (bitOffsetWithinByte + lengthOfDecodedValueInBits) / 8;
            bitOffsetWithinByte = (bitOffsetWithinByte + lengthOfDecodedValueInBits) % 8;

            // Applies the delta modulo 2^bitCount. Example, width 8: previous 5 plus delta -11
            // gives -6, which the mask turns into 250.
            currentElementValue = (uint)((previousElementValue + decodedDelta) & MathExtensions.RaiseTwoToPower(bitCount) - 1);
            if (currentElementValue > MathExtensions.RaiseTwoToPower(bitCount)) throw new System.InvalidOperationException("The decoded value is greater than value that can fit in the definition's width. Something went wrong.");

            return currentElementValue.ToBigEndianBytes(sizeInBytes);
        }

        /// <summary>
        /// Mirrors the bit order of one byte, so 00000001 becomes 10000000.
        /// </summary>
        private static byte ReverseBitsInByte(byte input)
        {
            byte output = 0;
            const int size = 8;
            for (var i = 0; i < size; i++)
            {
                output |= (byte)(((input >> i) & 0x01) << (size - 1 - i));
            }

            return output;
        }

        /// <summary>
        /// Each callback keeps the definition's key and raises ElementValueIsOutOfRange with this
        /// codec as sender, marking whether the report came from a Set operation.
        /// </summary>
        private OutOfRangeCallback GetOutOfRangeCallback(IElementDefinition definition)
        {
            var key = definition.DefinitionKey;

            return (sender, operation, val, minValue, maxValue) =>
            {
                var args = new ElementValueIsOutOfRangeEventArgs(key, operation == OutOfRangeOperation.Set, val, minValue, maxValue);
                ElementValueIsOutOfRange?.Invoke(this, args);
            };
        }

        public event EventHandler<ElementValueIsOutOfRangeEventArgs> ElementValueIsOutOfRange;

        /// <summary>
        /// Holds the key and raw uint value of the last packed or unpacked element, kept as the
        /// base for the next delta.
        /// </summary>
        private readonly struct ElementInfo
        {
            public ElementInfo(ElementKey elementKey, uint elementValue)
            {
                ElementKey = elementKey;
                ElementValue = elementValue;
            }

            public ElementKey ElementKey { get; }
            public uint ElementValue { get; }
        }
    }
}
