using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Parameters.MemoryModel.Entity;


namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// Used to decode the bitstream during a GET or CHECK operation.
    /// </summary>
    public class LpiBitstreamDecoder : ILpiBitstreamDecoder
    {
        /// <summary>
        /// Type of data being extracted from the bitstream.
        /// </summary>
        private enum Level
        {
            Context,
            Group,
            Parameter,
            Element
        }

        /// <summary>
        /// Small internal class to make things more readable
        /// </summary>
        private class PrivateBitstreamDecoder
        {
            /// <summary>
            /// Bytes are read MSB-first: bit 0 of the stream is the top bit of byte 0.
            /// </summary>
            private readonly IReadOnlyList<byte> _stream;

            private int _readBitPosition;

            public int ReadBitPosition => _readBitPosition;

            public PrivateBitstreamDecoder(IReadOnlyList<byte> stream)
            {
                _stream = stream;
            }

            /// <summary>
            /// Returns the next bitCount bits as an unsigned big-endian value and advances the
            /// position. If fewer bits remain, only the remaining ones are read and the result is
            /// padded with zeroes on the right, so a 12-bit read with 4 bits left returns those 4
            /// bits followed by 8 zero bits.
            /// </summary>
            private uint ReadBits(int bitCount)
            {
                if (bitCount < 1 || bitCount > 32)
                {
                    throw new ArgumentOutOfRangeException(nameof(bitCount), "Bit count must be between 1 and 32.");
                }

                // This is a bit of a hack.  Some items we may supply a larger length that is needed because of the way the codec is coded.
                int missingBits = 0;
                if (_readBitPosition + bitCount > _stream.Count * 8)
                {
                    // Shortens the read to what is left; the missing bits are filled with zeroes
                    // on the right before returning.
                    missingBits = (_readBitPosition + bitCount) - (_stream.Count * 8);
                    bitCount -= missingBits;
                }

                uint result = 0;
                int bitsRemaining = bitCount;
                while (bitsRemaining > 0)
                {
                    int byteIndex = _readBitPosition / 8;
                    int bitOffsetInStartingByte = _readBitPosition % 8;
                    
                    int availableBitsInCurrent = 8 - bitOffsetInStartingByte;
                    int bitsToReadNow = Math.Min(availableBitsInCurrent, bitsRemaining);
                    
                    var byteToReadFrom = _stream[byteIndex];
                    // Selects bitsToReadNow bits starting at the offset. For offset 3 and 4 bits:
                    // 0x1F & 0xFE = 0x1E, then a shift right by 1.
                    byte mask = (byte)((0xFF >> bitOffsetInStartingByte)
                                       & (0xFF << 8 - bitOffsetInStartingByte - bitsToReadNow));
                    byte extractedBits = (byte)((byteToReadFrom & mask) >> (8 - bitOffsetInStartingByte - bitsToReadNow));
                    
                    // Each chunk is appended below the bits already gathered, which keeps the
                    // big-endian order across byte boundaries.
                    result = (result << bitsToReadNow) | extractedBits;
                    
                    _readBitPosition += bitsToReadNow;
                    bitsRemaining -= bitsToReadNow;
                }

                return missingBits >= 32 ? 0u : result << missingBits;
            }

            private bool ReadBit() => ReadBits(1) == 1;

            /// <summary>
            /// Exp-Golomb-style code: n one-bits, then a zero, then n suffix bits, giving (2^n - 1)
            /// + suffix. "0" is 0; "10" plus suffix 1 is 2; "110" plus suffix 11 is 6. BitsRead
            /// counts every bit consumed, including the terminating zero.
            /// </summary>
            public (int MaxValue, int BitsRead) DecodeVlc()
            {
                int startBitPosition = _readBitPosition;
                int count = 0;
                while (_readBitPosition < _stream.Count * 8 && ReadBit()) count++;
                if (count == 0) return (0, 1);

                // Rejects counts over 31 because ReadBits takes at most 32 bits and 1L << count
                // must fit the int result checked below.
                if (count > 31)
                {
                    throw new InvalidOperationException("Variable length code exceeds the supported range.");
                }

                int toRead = count;
                uint res = 0;
                // If the suffix would run past the end, it is treated as zero instead of being
                // read.
                if (toRead > 0 && _readBitPosition + toRead <= _stream.Count * 8) res = ReadBits(toRead);

                long value = (1L << count) - 1 + res;
                if (value > int.MaxValue)
                {
                    throw new InvalidOperationException("Variable length code exceeds the supported range.");
                }

                return ((int)value, _readBitPosition - startBitPosition);
            }

            /// <summary>
            /// Reads a sequence of bits and returns them as a byte array.
            /// </summary>
            /// <param name="bitCount">Number of bits to read.</param>
            /// <returns>A byte array containing the extracted bits, packed optimally.</returns>
            public byte[] ReadDataBits(int bitCount)
            {
                if (bitCount <= 0)
                {
                    return Array.Empty<byte>();
                }

                // Rounds up to whole bytes: 13 bits need 2 bytes.
                int numBytesNeeded = (bitCount + 7) / 8;
                var resultBytes = new byte[numBytesNeeded];

                for (int byteIdx = 0; byteIdx < numBytesNeeded; byteIdx++)
                {
                    int bitsToRead = Math.Min(8, bitCount - byteIdx * 8);

                    if (bitsToRead <= 0)
                    {
                        break;
                    }

                    resultBytes[byteIdx] = (byte)ReadBits(bitsToRead);

                    if (bitsToRead < 8)
                    {
                        // A final partial byte is left-aligned. With 5 bits 10110, the byte
                        // becomes 10110000, matching the MSB-first layout of the source.
                        resultBytes[byteIdx] = (byte)(resultBytes[byteIdx] << 8 - bitsToRead);
                    }
                }

                return resultBytes;
            }

            /// <summary>
            /// Peeks a sequence of bits and returns them as a byte array without changing the bit position.
            /// </summary>
            /// <param name="bitCount">Number of bits to read.</param>
            /// <returns>A byte array containing the extracted bits, packed optimally.</returns>
            public byte[] PeekDataBits(int bitCount)
            {
                if (bitCount <= 0)
                {
                    return Array.Empty<byte>();
                }
                int originalBitPos = _readBitPosition;
                var pattern = ReadDataBits(bitCount);
                // ReadDataBits advances the position, so it is restored here to make this a pure
                // peek.
                _readBitPosition = originalBitPos; // Reset

                return pattern;
            }

            /// <summary>
            /// Skips a specific number of bits in the bitstream (positive or negative).
            /// </summary>
            /// <param name="bitCount">Bits to skip.</param>
            public void SkipBits(int bitCount)
            {
                // Negative counts move backwards, but never before bit 0 or past the end of the
                // stream.
                if (_readBitPosition + bitCount < 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(bitCount), "Cannot skip beyond the first element");
                }
                if (_readBitPosition + bitCount > _stream.Count * 8)
                {
                    throw new InvalidOperationException("Not enough bits remaining in the stream to skip.");
                }

                _readBitPosition += bitCount;
            }
        }

        /// <summary>
        /// Indices sent on the wire are cast to ushort later. This rejects a negative start or a
        /// last index (first + count - 1) above 65535 before that cast can silently wrap.
        /// </summary>
        private static void EnsureIndexRange(long firstIndex, long count)
        {
            if (firstIndex < 0 || firstIndex + count - 1 > ushort.MaxValue)
            {
                throw new InvalidOperationException("Item index exceeds the range of the protocol.");
            }
        }

        /// <summary>
        /// Reads one level of the sparse tree recursively. The first VLC is 0 for "all items at
        /// this level", reported as index -1 with no children read. Otherwise it is the first index
        /// + 1. Each run is a VLC of count - 1, followed by a VLC gap: 0 ends the level, and any
        /// other value is added to the index just past the run. Below the element level, each item
        /// in a run is followed by its own sub-level.
        /// </summary>
        private void ReadLevel(PrivateBitstreamDecoder decoder, Level level, Action<Level, int, int?> handleItemAtLevel)
        {
            (int maxValue, _) = decoder.DecodeVlc();
            if (maxValue > 0)
            {
                // The first index is sent as value + 1 so that 0 can mean "all".
                int itemIndex = maxValue - 1;
                while (true) // Once we are here, we are going to keep reading on this level.
                {
                    // Read how many elements are in this set at this level
                    (maxValue, _) = decoder.DecodeVlc();
                    EnsureIndexRange(itemIndex, (long)maxValue + 1);
                    int count = maxValue + 1;

                    if (level == Level.Element)
                    {
                        handleItemAtLevel(level, itemIndex, count);
                        // Elements are leaves, so a whole run is passed in one callback as (start,
                        // count) with no recursion.
                        itemIndex += count;
                    }
                    else
                    {
                        for (int i = 0; i < count; i++)
                        {
                            // The parent callback must run before recursing so that it sets up the
                            // lists the child level adds to.
                            handleItemAtLevel(level, itemIndex++, null);
                            ReadLevel(decoder, level + 1, handleItemAtLevel);
                        }
                    }

                    // Read if there is more
                    (maxValue, _) = decoder.DecodeVlc();
                    if (maxValue == 0)
                    {
                        break;
                    }
                    else
                    {
                        EnsureIndexRange((long)itemIndex + maxValue, 1);
                        // The gap is relative to the index just past the last run, so a gap of 1
                        // means the very next index, and adjacent runs are not merged.
                        itemIndex += maxValue;
                    }
                }
            }
            else
            {
                handleItemAtLevel(level, -1, null);
            }
        }

        public IReadOnlyList<ProtocolContextRequest> DecodeGetOrCheckRequestsFromBitstream(IReadOnlyList<byte> bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }

            var requests = new List<ProtocolContextRequest>();

            // The below actions create the structure of the set of information that we need to request, or check.
            var decoder = new PrivateBitstreamDecoder(bytes);

            List<ProtocolGroupRequest> currentGroups = null;
            List<ProtocolParameterRequest> currentParams = null;
            List<ProtocolElementRequest> currentElements = null;
            ReadLevel(decoder, Level.Context, (level, index, count) =>
            {
                // An "all" marker (-1) adds nothing here; the parent request is left with an empty
                // child list.
                if (index == -1)
                {
                    return;
                }
                switch (level)
                {
                    case Level.Context:
                        // The new lists are captured by the closure. Deeper callbacks append to
                        // whichever list the latest parent created, which relies on ReadLevel's
                        // depth-first order.
                        currentGroups = new List<ProtocolGroupRequest>();
                        var currentContext = new ProtocolContextRequest((ushort)index, currentGroups);
                        requests.Add(currentContext);
                        break;
                    case Level.Group:
                        currentParams = new List<ProtocolParameterRequest>();
                        var currentGroup = new ProtocolGroupRequest((byte)index, currentParams);
                        currentGroups.Add(currentGroup);
                        break;
                    case Level.Parameter:
                        currentElements = new List<ProtocolElementRequest>();
                        var currentParam = new ProtocolParameterRequest((ushort)index, currentElements);
                        currentParams.Add(currentParam);
                        break;
                    case Level.Element:
                        if ((count ?? 0) > 0)
                        {
                            for (int i = index; i < index + count.Value; i++)
                            {
                                currentElements.Add(new ProtocolElementRequest((ushort)i));
                            }
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(level), level, null);
                }
            });

            return requests;
        }

        public IReadOnlyList<Tuple<ElementKey, object>> DecodeGetResponseFromBitstream(
            IReadOnlyList<IElementDefinition> definitions,
            IReadOnlyList<byte> bytes,
            ILogicalParameterCodec codec)
        {
            var decodedValues = new List<Tuple<ElementKey, object>>();

            bytes.ThrowIfNull(nameof(bytes));
            definitions.ThrowIfNull(nameof(definitions));
            codec.ThrowIfNull(nameof(codec));

            // The whole response is decoded in one pass against the ordered definitions.
            var results = codec.DecodeParameters(bytes.ToArray(), definitions);

            // Here we need to order correctly as some of these are used in chunking and they need to be in the original requested order.
            foreach (var d in definitions)
            {
                if (results.TryGetValue(d,out var v))
                {
                    decodedValues.Add(new Tuple<ElementKey, object>(d.DefinitionKey,v.DecodedValue));
                }
                else
                {
                    throw new InvalidOperationException($"Did not find {d.DefinitionKey} in the decoded values. This is likely a bug in the codec or the definitions.");
                }
            }
            
            return decodedValues;
        }

        public IReadOnlyList<Tuple<ElementKey, object>> DecodeSetRequestFromBitstream(
            IReadOnlyList<byte> bytes,
            ILogicalParameterCodec codec,
            Func<ElementKey, IElementDefinition> getElementDefinition,
            Func<ushort, ILogicalParameterContext> getLpiContextDefinition
            )
        {
            var decodedValues = new List<Tuple<ElementKey, object>>();

            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }

            var decoder = new PrivateBitstreamDecoder(bytes);

            // Decodes the values for one batch of definitions from the current position. The codec
            // may use fewer bits than were read ahead, so the position is wound back afterwards.
            void HandleValues(IReadOnlyList<IElementDefinition> elementDefinitions)
            {
                int initialBitPos = decoder.ReadBitPosition;

                // We need to read out some plausible amount of data, but the exact is determined during the codec operation.  If we try to decode 
                // too few the returned bits are all zeroes.  If we try to decode too many, the end of the stream is filled with zeroes.
                int maybeNumberOfBits = elementDefinitions.Sum(ed => (int)(1.25 * ed.BitCount));

                byte[] bitsToDecode = decoder.ReadDataBits(maybeNumberOfBits);

                // This can be less than maybeNumberOfBits when the stream ends first, because
                // ReadBits shortens reads at the end.
                int numberOfUsedBits = decoder.ReadBitPosition - initialBitPos;

                int totalBitsUsed = 0;
                var results = codec.DecodeParameters(bitsToDecode,elementDefinitions);
                foreach (var ed in elementDefinitions)
                {
                    // The indexer throws if the codec left out a definition.
                    var decodedValue = results[ed];
                    totalBitsUsed += decodedValue.NumberOfBitsUsedInDecoding;
                    decodedValues.Add(new Tuple<ElementKey, object>(ed.DefinitionKey, decodedValue.DecodedValue));
                }

                // What remains here is what the value decoding has written back.  e.g. If we have a 15 bit field, we decode 18 bits as 18 bit groups or 16 and 8 bit groups.
                if (totalBitsUsed < numberOfUsedBits)
                {
                    // A negative skip rewinds over the bits that were read ahead but not used, so
                    // the next tree VLC starts right after the last value.
                    decoder.SkipBits(totalBitsUsed - numberOfUsedBits);
                }
            }

            ushort currentContextIndex = 0;
            ILogicalParameterContext currentContext = null;

            ushort currentGroupIndex = 0;
            ILogicalParameterGroup currentGroup = null;

            ushort currentParamIndex = 0;
            ILogicalParameter currentParameter = null;
            // Runs as the tree is walked. It tracks the current context, group and parameter, and
            // decodes the values wherever a level says "all" or an element run appears. Values are
            // inline in the stream, so the decode order must follow the tree order exactly.
            void ApplySetRequests(Level level, int index, int? count)
            {
                switch (level)
                {
                    case Level.Context:
                        currentContextIndex = (ushort)index;
                        currentContext = getLpiContextDefinition(currentContextIndex);
                        // A new context resets the deeper selections so that stale group or
                        // parameter state is not reused.
                        currentGroupIndex = 0;
                        currentGroup = null;
                        currentParamIndex = 0;
                        currentParameter = null;
                        break;
                    case Level.Group:
                        currentParamIndex = 0;
                        currentParameter = null;

                        if (index >= 0)
                        {
                            currentGroupIndex = (ushort)index;
                            // Groups and parameters are looked up by their Index property, not by
                            // dictionary key. The key is used as the id in ElementKey.
                            currentGroup = currentContext?.Groups.Values.FirstOrDefault(g => g.Index == index);
                        }
                        else
                        {
                            // "All groups" means every element of every parameter in the context,
                            // decoded together as one batch in dictionary enumeration order.
                            if (currentContext != null)
                            {
                                var elementsToRequest = new List<IElementDefinition>();
                                foreach (var gPair in currentContext.Groups)
                                {
                                    currentGroup = gPair.Value;
                                    currentGroupIndex = gPair.Value.Index;
                                    ushort groupId = gPair.Key;
                                    foreach (var pPair in currentGroup.Parameters)
                                    {
                                        currentParameter = pPair.Value;
                                        currentParamIndex = pPair.Value.Index;
                                        ushort paramId = pPair.Key;
                                        var param = pPair.Value;


                                        for (int ci = 0; ci < param.ElementCount; ci++)
                                        {
                                            var definition = getElementDefinition(new ElementKey(currentContextIndex, groupId, paramId, (ushort)ci));
                                            elementsToRequest.Add(definition);
                                            
                                            // If we are an MDA element definition we need to skip the indexes representing the other elements.
                                            if (definition is IMdaElementDefinition { FirmwareElementKeys: var keys })
                                            {
                                                // An MDA definition covers several firmware element
                                                // indices, so the loop jumps past the highest of
                                                // them. The loop's ++ then moves to the index after
                                                // it.
                                                ci = keys.Max(k => k.ElementIndex);
                                            }
                                        }
                                    }
                                }
                                // Runs even when the list is empty; with no definitions, nothing
                                // is read from the stream.
                                HandleValues(elementsToRequest);
                            }
                        }
                        break;
                    case Level.Parameter:
                        if (index >= 0)
                        {
                            currentParamIndex = (ushort)index;
                            currentParameter = currentGroup?.Parameters.Values.FirstOrDefault(p => p.Index == index);
                        }
                        else
                        {
                            // With no group selected, "all parameters" reads no values at all.
                            if (currentGroup != null)
                            {
                                var elementsToRequest = new List<IElementDefinition>();
                                foreach (var pPair in currentGroup.Parameters)
                                {
                                    currentParameter = pPair.Value;
                                    currentParamIndex = pPair.Value.Index;
                                    ushort paramId = pPair.Key;
                                    var param = pPair.Value;

                                    for (int ci = 0; ci < param.ElementCount; ci++)
                                    {
                                        var definition = getElementDefinition(new ElementKey(currentContextIndex, currentGroupIndex, paramId, ci));
                                        elementsToRequest.Add(definition);

                                        // If we are an MDA element definition we need to skip the indexes representing the other elements.
                                        if (definition is IMdaElementDefinition { FirmwareElementKeys: var keys })
                                        {
                                            ci = keys.Max(k => k.ElementIndex);
                                        }
                                    }
                                }

                                HandleValues(elementsToRequest);
                            }
                        }
                        break;
                    case Level.Element:
                        var elements = new List<IElementDefinition>();
                        if (index >= 0)
                        {
                            if ((count ?? 0) > 0)
                            {
                                for (int i = index; i < index + count.Value; i++)
                                {
                                    var definition = getElementDefinition(new ElementKey(currentContextIndex, currentGroupIndex, currentParamIndex, (ushort)i));
                                    elements.Add(definition);

                                    // If we are an MDA element definition we need to skip the indexes representing the other elements.
                                    if (definition is IMdaElementDefinition { FirmwareElementKeys: var keys })
                                    {
                                        i = keys.Max(k => k.ElementIndex);
                                    }
                                }
                            }
                        }
                        else if (currentParameter != null)
                        {
                            for (int i = 0; i < currentParameter.ElementCount; i++)
                            {
                                var definition = getElementDefinition(new ElementKey(currentContextIndex, currentGroupIndex, currentParamIndex, i));
                                elements.Add(definition);

                                // If we are an MDA element definition we need to skip the indexes representing the other elements.
                                if (definition is IMdaElementDefinition { FirmwareElementKeys: var keys })
                                {
                                    i = keys.Max(k => k.ElementIndex);
                                }
                            }
                        }
                        HandleValues(elements);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(level), level, null);
                }
            }

            ReadLevel(decoder, Level.Context, ApplySetRequests);

            return decodedValues;
        }
    }
}
