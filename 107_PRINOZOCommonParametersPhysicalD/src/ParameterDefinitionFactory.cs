/*
 * Builds ParameterDefinition objects that locate and read parameter values inside a memory bank's
 * byte image. A firmware parameter gets one definition per element, placed at a byte offset worked
 * out from the block and word offsets, with its class chosen by ParameterType. When there is more
 * than one element, the definitions are wrapped in a typed CollectionParameterDefinition.
 * Bit-indexed parameters are placed by bit position instead. Depending on their collection type
 * they yield one named definition, one named definition per element, or one combined collection.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions
{
    public class ParameterDefinitionFactory : IParameterDefinitionFactory
    {
        private static ParameterDefinitionFactory _common;
        /// <summary>
        /// Shared instance, created on first access through ThreadSafe.LazyInit and stored in
        /// _common.
        /// </summary>
        public static IParameterDefinitionFactory Common
        {
            get { return ThreadSafe.LazyInit(ref _common); }
        }

        public ParameterDefinition CreateParameterDefinition(MemoryBank bank, MemoryBlock block, FirmwareParameter parameter)
        {
            // The translator is resolved and stored on the incoming parameter before any element
            // is built. The Integer, UnsignedInt and FixedPoint definitions read
            // parameter.Translator, so building elements first would hand them whatever value was
            // there before.
            parameter.Translator = GetTranslator(parameter);

            var definitions = new List<ParameterDefinition>(parameter.Elements.Count);
            for (var i = 0; i < parameter.Elements.Count; i++)
            {
                var element = parameter.Elements[i];
                definitions.Add(CreateParameterDefinitionForElement(bank, block, parameter, element, block.BytesPerWord));
            }

            // A single-element parameter comes back as its element definition, not wrapped in a
            // collection.
            return CombineElementsIntoParameterDefinition(definitions, parameter.ParameterType);
        }

        public IEnumerable<Tuple<string, ParameterDefinition>> CreateBitIndexedParameterDefinitions(MemoryBank bank, MemoryBlock block, BitIndexedParameter parameter)
        {
            // block.Offset counts bank words, so multiplying by WordSize gives bytes. For example,
            // block offset 4, WordSize 2 and ByteOffset 3 give byte 11.
            var byteOffset = block.Offset * bank.WordSize + parameter.ByteOffset;

            // This method is an iterator, so nothing below runs until the result is enumerated. A
            // collection type with no case here yields an empty sequence.
            switch (parameter.CollectionType)
            {
                case BitIndexedCollectionType.None:
                    yield return Tuple.Create(parameter.Name, CreateBitIndexedDefinition(byteOffset, parameter, 0));
                    yield break;

                case BitIndexedCollectionType.PerMemory:
                    for (var i = 0; i < parameter.ElementCount; i++)
                    {
                        // Each element is named with a "~index " prefix in invariant culture, e.g.
                        // "~0 Gain" and "~1 Gain" for a two-element parameter named Gain.
                        yield return Tuple.Create(FormattableString.Invariant($"~{i} {parameter.Name}"), CreateBitIndexedDefinition(byteOffset, parameter, i));
                    }
                    yield break;

                case BitIndexedCollectionType.Array:
                    var definitions = new List<ParameterDefinition>();
                    for (var i = 0; i < parameter.ElementCount; i++)
                    {
                        definitions.Add(CreateBitIndexedDefinition(byteOffset, parameter, (byte)i));
                    }
                    yield return Tuple.Create(parameter.Name, CombineElementsIntoParameterDefinition(definitions, parameter.ParameterType));
                    yield break;
            }
        }

        private static ParameterDefinition CombineElementsIntoParameterDefinition(ICollection<ParameterDefinition> items, ParameterType parameterType)
        {
            // Only a single item is returned unwrapped. An empty list falls through to the typed
            // branches like any multi-item list.
            if (items.Count == 1)
            {
                return items.First();
            }

            switch (parameterType)
            {
                case ParameterType.Bool: return (CombineElementsIntoParameterDefinition<bool>(items));
                case ParameterType.Integer: return (CombineElementsIntoParameterDefinition<int>(items));

                // Fixed-point and floating-point elements are both combined as double.
                case ParameterType.FixedPoint:
                case ParameterType.FloatingPoint: return (CombineElementsIntoParameterDefinition<double>(items));

                case ParameterType.Byte: return (CombineElementsIntoParameterDefinition<byte>(items));
                case ParameterType.UnsignedInt: return (CombineElementsIntoParameterDefinition<uint>(items));

                default:
                    throw new NotSupportedException("Unsupported parameter type: " + parameterType);
            }
        }

        private static CollectionParameterDefinition<T> CombineElementsIntoParameterDefinition<T>(IEnumerable<ParameterDefinition> items)
        {
            // Cast<ParameterDefinition<T>> expects every item to be a ParameterDefinition of
            // exactly the T chosen by the caller's ParameterType switch.
            return new CollectionParameterDefinition<T>(items.Cast<ParameterDefinition<T>>(), null);
        }

        private static ParameterDefinition CreateParameterDefinitionForElement(
            MemoryBank memoryBank, 
            MemoryBlock block, 
            FirmwareParameter parameter, 
            ParameterElement element, 
            uint blockBytesPerWord)
        {
            // Block offset is in bank words, while the parameter and element offsets are in block
            // words. For example, block offset 10, WordSize 2, WordOffset 3, element offset 1 and
            // 2 bytes per word give 10*2 + (3+1)*2 = 28.
            var offset = block.Offset * memoryBank.WordSize + (parameter.WordOffset + element.Offset) * blockBytesPerWord;

            // The block's endianness flag is passed to every definition type built below.
            var needsReversal = (block.GetReverseEndianness());

            switch (parameter.ParameterType)
            {
                case ParameterType.Bool:
                    // Any nonzero element default becomes a true default.
                    return new BooleanParameterDefinition((int)offset, (int)element.Min, (int)element.Max, (int)blockBytesPerWord, element.Default != 0, element.Mask, needsReversal, parameter.IsReadOnly);

                case ParameterType.Integer:
                    return new IntegerParameterDefinition((int)offset, (int)element.Min, (int)element.Max, (parameter.SignBits != 0), (int)element.Default, (int)blockBytesPerWord, element.Mask, needsReversal, parameter.IsReadOnly, parameter.IntegerBits, parameter.Translator);

                case ParameterType.UnsignedInt:
                    return new UnsignedIntegerParameterDefinition((int)offset, element.Min.ToMobileCompliantUInt(), element.Max.ToMobileCompliantUInt(), element.Default.ToMobileCompliantUInt(), (int)blockBytesPerWord, element.Mask, needsReversal, parameter.IsReadOnly, parameter.IntegerBits, parameter.Translator);

                case ParameterType.FixedPoint: //fixed point
                    return new FixedPointParameterDefinition((int)offset, element.Min, element.Max, parameter.IntegerBits, parameter.FractionalBits, parameter.SignBits != 0, parameter.Translator, element.ScaleFactor, (double)element.Default, (int)blockBytesPerWord, element.Mask, needsReversal, parameter.IsReadOnly);

                case ParameterType.FloatingPoint: //floating point
                    return new FloatingPointParameterDefinition((int)offset, element.Min, element.Max, parameter.IntegerBits, parameter.FractionalBits, (double)element.Default, needsReversal, parameter.IsReadOnly);

                case ParameterType.Byte:
                    return new ByteParameterDefinition((int)offset, (byte)element.Min, (byte)element.Max, (byte)element.Default, (int)blockBytesPerWord, element.Mask, needsReversal, parameter.IsReadOnly, parameter.IntegerBits);

                default:
                    throw new NotSupportedException("Unsupported parameter type: " + parameter.ParameterType);
            }
        }

        private static ParameterDefinition CreateBitIndexedDefinition(uint byteOffsetFromBankStart, BitIndexedParameter parameter, int elementIndex)
        {
            var elementOffsetBits = (parameter.BitsPerElement + (int)parameter.UnusedBitsBetweenElements) * elementIndex;
            // Elements are packed downward from MostSignificantBitIndex, each taking
            // BitsPerElement plus the unused gap. Shifting by 7 - msb before dividing by 8 counts
            // how many whole bytes the element's top bit has moved past. Example: msb 5 and 2-bit
            // elements with no gap give element 2 an offset of 4 bits, so (7-5+4)/8 = 0 and its
            // msb is 1. Element 3 is offset 6 bits, so (7-5+6)/8 = 1 and its msb is 8+5-6 = 7, the
            // top bit of the next byte.
            var byteOffsetFromParameterStart = (7 - parameter.MostSignificantBitIndex + elementOffsetBits) / 8;

            var bitMsbIndexFromWordBoundary = (byte)(byteOffsetFromParameterStart * 8 + parameter.MostSignificantBitIndex - elementOffsetBits);

            // Absolute byte index from the start of the bank, combining the parameter's own start
            // with the byte step for this element.
            var byteOffsetFromStart = byteOffsetFromBankStart + byteOffsetFromParameterStart;
            switch (parameter.ParameterType)
            {
                case ParameterType.Bool:
                    // Bounds and defaults come from per-element arrays indexed by elementIndex.
                    // Those arrays must hold at least ElementCount entries, or index 0 alone for
                    // the None collection type. The Byte case reads none of them.
                    return new BitIndexedBooleanParameterDefinition((int)byteOffsetFromStart, bitMsbIndexFromWordBoundary, parameter.IsReadOnly, parameter.Mins[elementIndex].ToMobileCompliantUInt(), parameter.Maxes[elementIndex].ToMobileCompliantUInt());

                case ParameterType.Byte:
                    return new BitIndexedByteDefinition((int)byteOffsetFromStart, bitMsbIndexFromWordBoundary, parameter.IsReadOnly);

                case ParameterType.UnsignedInt:
                    return new UnsignedIntegerBitIndexedDefinition((int)byteOffsetFromStart, bitMsbIndexFromWordBoundary, parameter.IntegerBits, parameter.IsReadOnly, parameter.Mins[elementIndex].ToMobileCompliantUInt(), parameter.Maxes[elementIndex].ToMobileCompliantUInt(), parameter.Defaults[elementIndex].ToMobileCompliantUInt());

                case ParameterType.UnsignedLong: //64-bit unsigned
                    // The 64-bit bounds use plain ulong casts rather than ToMobileCompliantUInt,
                    // which the 32-bit unsigned case uses.
                    return new UnsignedLongBitIndexedDefinition((int)byteOffsetFromStart, bitMsbIndexFromWordBoundary, parameter.IntegerBits, parameter.IsReadOnly, (ulong)parameter.Mins[elementIndex], (ulong)parameter.Maxes[elementIndex], (ulong)parameter.Defaults[elementIndex]);

                case ParameterType.Integer:
                    return new SignedIntegerBitIndexedDefinition((int)byteOffsetFromStart, bitMsbIndexFromWordBoundary, parameter.IntegerBits, (int)parameter.Mins[elementIndex], (int)parameter.Maxes[elementIndex], parameter.IsReadOnly, (int)parameter.Defaults[elementIndex]);

                default:
                    throw new NotSupportedException("Unsupported parameter type: " + parameter.ParameterType);
            }
        }

        private static ITranslator GetTranslator(FirmwareParameter parameter)
        {
            // Explicit translator data takes precedence; TranslatorName is consulted only when
            // TranslatorData is null.
            if (parameter.TranslatorData != null)
            {
                return TranslatorLookup.FromTranslatorData(parameter.TranslatorData);
            }

            return TranslatorLookup.FromName(parameter.TranslatorName);
        }
    }
}
