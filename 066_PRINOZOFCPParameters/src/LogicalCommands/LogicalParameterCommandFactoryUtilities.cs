namespace PRINOZO.FCP.Parameters.LogicalCommands
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRINOZO.Common.Parameters.LogicalModel;
    using PRINOZO.Common.Parameters.MemoryModel;
    using PRINOZO.Common.Parameters.MemoryModel.Entity;
    using static System.FormattableString;

    /// <summary>
    /// Provides methods for working with logical parameter element keys.
    /// </summary>
    public static class LogicalParameterCommandFactoryUtilities
    {
        private const byte NumberOfBitsInByte = 8;

        /// <summary>
        /// Rounds up the specified bit count to the nearest byte.
        /// For example, passing in a value of 7 results in a return value of 8.
        /// </summary>
        /// <param name="bitCount">The number of bits to round up to the nearest byte.</param>
        /// <returns>An integral multiple of 8 greater than or equal to bitCount.</returns>
        public static int RoundUpToByte(int bitCount)
        {
            // GetByteCount rounds up, so 7 bits gives 1 byte and returns 8, while 9 bits gives 2
            // bytes and returns 16. A count that is already a multiple of 8 comes back unchanged.
            return AddressRange.GetByteCount(bitCount) * NumberOfBitsInByte;
        }

        /// <summary>
        /// Calculates the effective byte count for the specified element keys.
        /// </summary>
        /// <param name="elements">The element keys representing the element to calculate the byte count of.</param>
        /// <param name="contextProperties">The properties of the parameter context in which the parameters were encountered.</param>
        /// <returns>The effective byte count for the specified element keys.</returns>
        public static int CalculateEffectiveByteCount(IReadOnlyCollection<ElementKey> elements, IContextProperties contextProperties)
        {
            // The element sizes are summed in bits before rounding, so packed elements share
            // bytes. Three 3-bit elements make 9 bits, which is 2 bytes, not 3.
            return AddressRange.GetByteCount(elements.Sum(element => contextProperties.GetElementSizeInBits(element.GroupIndex, element.ParameterIndex, element.ElementIndex)));
        }

        /// <summary>
        /// Reads a subset of the parameter element represented by the specified key sequence, starting from the specified bit index.
        /// </summary>
        /// <param name="sourceBuffer">The source buffer of the parameter element data, which may contain other parameters.</param>
        /// <param name="elementKeys">The element keys representing the data to read.</param>
        /// <param name="contextProperties">The properties of the parameter context in which the parameter elements were encountered.</param>
        /// <param name="elementKeyIndex">The offset of the element within <paramref name="elementKeys"/> to start reading from.</param>
        /// <param name="sourceStartBitIndex">The offset of the source buffer to start reading from.</param>
        /// <param name="elementKeyCount">The number of contiguous element keys to read data for.</param>
        /// <param name="readBitCount">The number of bits read from <paramref name="sourceBuffer"/>.</param>
        /// <returns>The data for the specified element keys found in <paramref name="sourceBuffer"/>.</returns>
        public static byte[] ReadElementData(byte[] sourceBuffer, IReadOnlyList<ElementKey> elementKeys, IContextProperties contextProperties, int elementKeyIndex, int sourceStartBitIndex, int elementKeyCount, out int readBitCount)
        {
            // The size is taken from the context properties, not from the buffer. The buffer must
            // therefore hold every byte this loop indexes.
            readBitCount = elementKeys.CalculateElementDataSizeInBits(contextProperties, elementKeyIndex, elementKeyCount);

            var byteCount = AddressRange.GetByteCount(readBitCount);
            var readBuffer = new byte[byteCount];
            // This is the number of valid bits in the final output byte. When it is zero, the last
            // byte is fully used and needs no masking.
            var nonByteAlignedBitCount = readBitCount % NumberOfBitsInByte;

            // Bits are taken most significant first. Each output byte is the first source byte
            // shifted left by this offset, ORed with the second source byte shifted right by (8 -
            // offset).
            var startBitOffset = sourceStartBitIndex % NumberOfBitsInByte;
            var totalBitOffset = sourceStartBitIndex;

            // Copy data from the source buffer into the read buffer
            for (int totalBytesRead = 0; totalBytesRead < byteCount; totalBytesRead++)
            {
                // For example, a start bit of 3 and 10 bits to read give 2 output bytes. Byte 0 is
                // src[0] << 3 | src[1] >> 5. Byte 1 is src[1] << 3, masked with 0xC0 to keep only
                // its 2 valid bits.
                var isLastIteration = totalBytesRead == byteCount - 1;

                // Get the bytes that need to be merged to form the read value
                var firstByte = sourceBuffer[totalBitOffset / NumberOfBitsInByte];
                // The next source byte is read while more output bytes follow, or when the last
                // output byte's bits cross into it. Every such read needs sourceBuffer to extend
                // one byte past the current position.
                var secondByte = isLastIteration == false || startBitOffset + (nonByteAlignedBitCount == 0 ? NumberOfBitsInByte : nonByteAlignedBitCount) > NumberOfBitsInByte ? sourceBuffer[(totalBitOffset / NumberOfBitsInByte) + 1] : (byte)0;

                // Read the leading bits from the first byte
                readBuffer[totalBytesRead] |= (byte)(firstByte << startBitOffset);

                // Read the trailing bits from the second byte if any are needed
                readBuffer[totalBytesRead] |= (byte)(secondByte >> (NumberOfBitsInByte - startBitOffset));

                // Mask out bits at the end of the last index if needed
                if (isLastIteration && nonByteAlignedBitCount > 0)
                {
                    // This keeps the high nonByteAlignedBitCount bits. A count of 2 gives 0xFF <<
                    // 6, truncated to 0xC0.
                    var mask = (byte)(0xFF << (NumberOfBitsInByte - nonByteAlignedBitCount));
                    readBuffer[totalBytesRead] &= mask;
                }

                totalBitOffset += NumberOfBitsInByte;
            }

            return readBuffer;
        }

        /// <summary>
        /// Determines whether the specified element keys represent a value of the specified size.
        /// </summary>
        /// <param name="elementKeys">The element keys to check.</param>
        /// <param name="dataSize">The size in bytes of the parameter value.</param>
        /// <param name="contextProperties">The context of the parameters.</param>
        /// <returns><c>true</c> if the element keys represent a value of the specified size, <c>false</c> otherwise.</returns>
        public static bool DoElementsMatchDataSize(IReadOnlyList<ElementKey> elementKeys, int dataSize, IContextProperties contextProperties)
        {
            // The comparison is in whole bytes. A 12-bit element set matches a dataSize of 2.
            return AddressRange.GetByteCount(elementKeys.CalculateElementDataSizeInBits(contextProperties, 0, elementKeys.Count)) == dataSize;
        }

        /// <summary>
        /// Determines whether the specified element keys contain indices representing complete parameters.
        /// </summary>
        /// <param name="elementKeys">The collection element keys to check.</param>
        /// <param name="contextProperties">The context of the parameters.</param>
        /// <returns><c>true</c> if the element keys indexes contain complete parameters, <c>false</c> otherwise.</returns>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="elementKeys"/> is <c>null</c>.</exception>
        /// <exception cref="T:System.ArgumentOutOfRangeException"><paramref name="elementKeys"/> is an empty collection.</exception>
        public static bool DoElementsRepresentCompleteParameters(IReadOnlyList<ElementKey> elementKeys, IContextProperties contextProperties)
        {
            return DoElementsRepresentCompleteParameters(elementKeys, contextProperties, 0, elementKeys.Count);
        }

        /// <summary>
        /// Determines whether the specified collection of element keys represent indexes of complete parameters.
        /// </summary>
        /// <param name="elementKeys">The collection of element keys to check.</param>
        /// <param name="contextProperties">The context of the parameters.</param>
        /// <param name="index">The index to start from.</param>
        /// <param name="length">The number of element keys to verify.</param>
        /// <returns><c>true</c> if the collection of element keys represent indexes of complete parameters, <c>false</c> otherwise.</returns>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="elementKeys"/> is <c>null</c>.</exception>
        /// <exception cref="T:System.ArgumentOutOfRangeException">
        /// <paramref name="elementKeys"/> is an empty collection.
        /// -or-
        /// <paramref name="index"/> is out of range for the element keys collection.
        /// -or-
        /// <paramref name="length"/> is out of range for the element keys collection.
        /// </exception>
        public static bool DoElementsRepresentCompleteParameters(IReadOnlyList<ElementKey> elementKeys, IContextProperties contextProperties, int index, int length)
        {
            // The check walks parameter by parameter from the first key. Each parameter must be
            // covered by exactly its element count of consecutive keys.
            int max = index + length;
            while (index < max)
            {
                var groupIndex = elementKeys[index].GroupIndex;

                // The bound is the group's parameter count.
                // The inner loop stops early once all keys in the range are consumed.
                var parameterIndexMax = contextProperties.GetParameterCount(groupIndex);
                for (int i = elementKeys[index].ParameterIndex; i < parameterIndexMax; i++)
                {
                    // Running out of keys exactly on a parameter boundary counts as complete, even
                    // in the middle of a group.
                    if (max == index)
                    {
                        return true;
                    }

                    int elementCount = contextProperties.GetElementCount(groupIndex, i);
                    if (DoElementsInRangeRepresentCompleteParameter(elementKeys, index, elementCount) == false)
                    {
                        return false;
                    }

                    // This skips past the whole parameter just verified. The outer loop then
                    // re-reads the group from the key now at this position.
                    index += elementCount;
                }
            }

            return true;
        }

        /// <summary>
        /// Determines whether the specified collection of element keys represent an index of a complete parameter.
        /// </summary>
        /// <param name="elementKeys">The collection of element keys to check.</param>
        /// <param name="index">The index to start at.</param>
        /// <param name="elementCount">The number of element keys to verify.</param>
        /// <returns><c>true</c> if the specified element keys represent an index of a complete parameter, <c>false</c> otherwise.</returns>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="elementKeys"/> is <c>null</c>.</exception>
        public static bool DoElementsInRangeRepresentCompleteParameter(IReadOnlyList<ElementKey> elementKeys, int index, int elementCount)
        {
            var firstElementKey = elementKeys[index];
            var groupIndex = firstElementKey.GroupIndex;
            var contextIndex = firstElementKey.ContextIndex;
            var parameterIndex = firstElementKey.ParameterIndex;

            // A range that would run past the end of the list cannot hold the whole parameter.
            if (index + elementCount > elementKeys.Count)
            {
                return false;
            }

            for (int i = 0; i < elementCount; i++)
            {
                var elementKey = elementKeys[index];
                // Every key must share the first key's context, group and parameter. Element
                // indices must run 0, 1, 2… in order, so a parameter that starts at element 1 is
                // incomplete.
                if (contextIndex != elementKey.ContextIndex || groupIndex != elementKey.GroupIndex || parameterIndex != elementKey.ParameterIndex || i != elementKey.ElementIndex)
                {
                    return false;
                }

                index++;
            }

            return true;
        }

        /// <summary>
        /// Utility method that will determine whether the element keys represent parameter indices - not element indices - greater than one byte in magnitude.
        /// The element keys must be sorted.
        /// </summary>
        /// <param name="elementKeys">The read-only list of element keys.</param>
        /// <returns><c>true</c> if the group index, parameter indices and parameter index range can each be represented by one byte.</returns>
        public static bool CanParameterIndicesBeRepresentedByOneByte(IReadOnlyList<ElementKey> elementKeys)
        {
            // The list must be non-empty and sorted, because the range is taken from the first and
            // last keys only.
            var firstElement = elementKeys[0];
            ushort groupIndex = firstElement.GroupIndex;
            ushort parameterIndex = firstElement.ParameterIndex;

            // For example, parameter indices 10 through 20 give a range of 11. That passes,
            // because each value is at most 255.
            int parameterIndexRange = elementKeys[elementKeys.Count - 1].ParameterIndex - parameterIndex + 1;

            return groupIndex <= byte.MaxValue
                && parameterIndex <= byte.MaxValue
                && parameterIndexRange <= byte.MaxValue;
        }

        /// <summary>
        /// Utility method that will determine whether the element keys represent element values, context or group indices whose magnitude exceed one byte.
        /// The element keys must be sorted.
        /// </summary>
        /// <param name="elementKeys">The read-only list of element keys.</param>
        /// <returns><c>true</c> if the group, parameter and element indices and the element index range can each be represented by one byte.</returns>
        public static bool CanElementIndicesBeRepresentedByOneByte(IReadOnlyList<ElementKey> elementKeys)
        {
            var firstElement = elementKeys[0];
            ushort groupIndex = firstElement.GroupIndex;
            int elementIndex = firstElement.ElementIndex;
            ushort parameterIndex = firstElement.ParameterIndex;

            // As above, this relies on sorting, so the last key holds the highest element index.
            // Element 3 through element 260 gives a range of 258, which fails.
            int elementIndexRange = elementKeys[elementKeys.Count - 1].ElementIndex - elementIndex + 1;

            return groupIndex <= byte.MaxValue
                && elementIndex <= byte.MaxValue
                && parameterIndex <= byte.MaxValue
                && elementIndexRange <= byte.MaxValue;
        }

        /// <summary>
        /// Determines whether the specified element keys represent parameter and element indexes that run consecutively to each other.
        /// </summary>
        /// <param name="first">The first element.</param>
        /// <param name="second">The second element.</param>
        /// <param name="contextProperties">Properties of the parameter context.</param>
        /// <returns><c>true</c> of the indexes are consecutively run, <c>false</c> otherwise.</returns>
        public static bool AreElementsConsecutivelyIndexed(ElementKey first, ElementKey second, IContextProperties contextProperties)
        {
            return AreElementsConsecutivelyIndexed(new[] { first, second }, contextProperties, 0, 2, false);
        }

        /// <summary>
        /// Determines whether the specified collection of indexes represent parameter and element indexes that run consecutively to each other.
        /// </summary>
        /// <param name="elementKeys">The indexes to check.</param>
        /// <param name="contextProperties">Properties of the parameter context.</param>
        /// <param name="start">The index in the collection to start at.</param>
        /// <param name="length">The number of indexes to check against. If zero, the entire collection will be checked.</param>
        /// <param name="isFullContext">Flag indicating whether the index collection should span the entire parameter context.</param>
        /// <returns><c>true</c> of the indexes are consecutively run, <c>false</c> otherwise.</returns>
        public static bool AreElementsConsecutivelyIndexed(IReadOnlyList<ElementKey> elementKeys, IContextProperties contextProperties, int start = 0, int length = 0, bool isFullContext = false)
        {
            if (elementKeys.Count <= start)
            {
                throw new ArgumentOutOfRangeException(nameof(start), Invariant($"Start index is greater than the number of element keys."));
            }

            // A length of zero or less means everything from the start index to the end of the
            // list.
            if (length <= 0)
            {
                length = elementKeys.Count - start;
            }

            var index = start;

            var startKey = elementKeys[index];
            var endKey = elementKeys[start + length - 1];

            var contextIndex = startKey.ContextIndex;
            var groupIndexMax = endKey.GroupIndex;
            var groupIndex = startKey.GroupIndex;
            var elementIndex = startKey.ElementIndex;
            var parameterIndex = startKey.ParameterIndex;

            // In full-context mode the walk begins at group 0, parameter 0, element 0. It runs
            // through the last group of the context instead of starting from the first key.
            if (isFullContext)
            {
                groupIndex = 0;
                elementIndex = 0;
                parameterIndex = 0;
                groupIndexMax = (ushort)(contextProperties.ContextGroupCount - 1);
            }

            // Only the first group and parameter visited start at the start key's parameter and
            // element indices. Every later parameter and group starts from 0.
            var assignElementAndParameterIndex = true;
            for (var i = groupIndex; i <= groupIndexMax; i++)
            {
                // The nested loops enumerate the context layout in group, parameter, element
                // order. Each key must equal the next position in that layout.
                for (int j = assignElementAndParameterIndex ? parameterIndex : 0, paramCount = contextProperties.GetParameterCount(i); j < paramCount; j++)
                {
                    for (int k = assignElementAndParameterIndex ? elementIndex : 0, elementCount = contextProperties.GetElementCount(i, j); k < elementCount; k++)
                    {
                        // All elements checked.
                        if (elementKeys.Count == index)
                        {
                            // Running out of keys before the layout ends is a success for a
                            // partial run. For full context it means the keys fall short of the
                            // whole context.
                            return !isFullContext;
                        }

                        var key = elementKeys[index];
                        // A gap, a repeat, an out-of-order key or a context change all fail here.
                        if (contextIndex != key.ContextIndex || i != key.GroupIndex || j != key.ParameterIndex || k != key.ElementIndex)
                        {
                            return false;
                        }

                        index++;
                        assignElementAndParameterIndex = false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Determines whether the specified element keys are all in the same parameter.
        /// </summary>
        /// <param name="first">The first index of an element.</param>
        /// <param name="second">The second index of an element.</param>
        /// <returns><c>true</c> if the elements are in the same parameter, <c>false</c> otherwise.</returns>
        public static bool AreElementsInSameParameter(ElementKey first, ElementKey second)
        {
            return AreElementsInSameParameter(new[] { first, second }, 0, 2);
        }

        /// <summary>
        /// Determines whether the specified element keys are all in the same parameter.
        /// </summary>
        /// <param name="elementKeys">The element keys to check.</param>
        /// <param name="startIndex">The index in the collection to start at.</param>
        /// <param name="length">The number of indexes to check against. If zero, the entire collection will be checked.</param>
        /// <returns><c>true</c> if the elements are in the same parameter, <c>false</c> otherwise.</returns>
        public static bool AreElementsInSameParameter(IReadOnlyList<ElementKey> elementKeys, int startIndex, int length)
        {
            var first = elementKeys[startIndex];
            // Every key in the range is compared to the first one. A length of 1 (or less) returns
            // true without comparing anything.
            for (int i = startIndex + 1; i < startIndex + length; i++)
            {
                var second = elementKeys[i];
                if (first.ContextIndex != second.ContextIndex || first.GroupIndex != second.GroupIndex || first.ParameterIndex != second.ParameterIndex)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Determines whether the specified element keys are all in the same group.
        /// </summary>
        /// <param name="first">The first index of an element.</param>
        /// <param name="second">The second index of an element.</param>
        /// <returns><c>true</c> if the elements are in the same group, <c>false</c> otherwise.</returns>
        public static bool AreElementsInSameGroup(ElementKey first, ElementKey second)
        {
            return AreElementsInSameGroup(new[] { first, second }, 0, 2);
        }

        /// <summary>
        /// Determines whether the specified element keys are all in the same group.
        /// </summary>
        /// <param name="elementKeys">The element keys to check.</param>
        /// <param name="startIndex">The index in the collection to start at.</param>
        /// <param name="length">The number of indexes to check against. If zero, the entire collection will be checked.</param>
        /// <returns><c>true</c> if the elements are in the same group, <c>false</c> otherwise.</returns>
        public static bool AreElementsInSameGroup(IReadOnlyList<ElementKey> elementKeys, int startIndex, int length)
        {
            var first = elementKeys[startIndex];
            for (int i = startIndex + 1; i < startIndex + length; i++)
            {
                var second = elementKeys[i];
                // Parameter and element indices are ignored here. Only the context and the group
                // must match.
                if (first.ContextIndex != second.ContextIndex || first.GroupIndex != second.GroupIndex)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Creates a bit map representing the parameter indices of the specified element keys.
        /// </summary>
        /// <param name="elementKeys">The element keys for which to create a parameter usage mask for.</param>
        /// <param name="startIndex">The index of the collection to start at.</param>
        /// <param name="length">The number of element keys to process. If zero, the entire collection will be processed.</param>
        /// <returns>A byte array of flag values representing the parameter indices of the element keys collection.</returns>
        /// <exception cref="InvalidOperationException">
        /// <paramref name="elementKeys"/> contains indexes from multiple groups.
        /// </exception>
        public static byte[] CreateParameterMap(IReadOnlyList<ElementKey> elementKeys, int startIndex = 0, int length = 0)
        {
            // Unlike the consecutive check, only exactly zero means "to the end of the list". A
            // negative length is not replaced.
            if (length == 0)
            {
                length = elementKeys.Count - startIndex;
            }

            // Parameter indices are only unique within a group, so mixing groups would make bits
            // collide.
            if (AreElementsInSameGroup(elementKeys, startIndex, length) == false)
            {
                throw new InvalidOperationException("Cannot create a parameter map using element keys from different groups.");
            }

            return CreateBitMap(elementKeys, elementKey => elementKey.ParameterIndex, startIndex, length);
        }

        /// <summary>
        /// Creates a bit map representing the element indices of the specified element keys.
        /// </summary>
        /// <param name="elementKeys">The element keys for which to create an element usage mask for.</param>
        /// <param name="startIndex">The index of the collection to start at.</param>
        /// <param name="length">The number of element keys to process. If zero, the entire collection will be processed.</param>
        /// <returns>A byte array of flag values representing the element indices of the element keys collection.</returns>
        /// <exception cref="InvalidOperationException">
        /// <paramref name="elementKeys"/> contains indexes from multiple parameters.
        /// </exception>
        internal static byte[] CreateElementMap(IReadOnlyList<ElementKey> elementKeys, int startIndex = 0, int length = 0)
        {
            if (length == 0)
            {
                length = elementKeys.Count - startIndex;
            }

            // Element indices are only unique within a parameter, so a mixed range is rejected
            // before any bits are set.
            if (AreElementsInSameParameter(elementKeys, startIndex, length) == false)
            {
                throw new InvalidOperationException("Cannot create an element map using element keys from different parameters.");
            }

            return CreateBitMap(elementKeys, elementKey => elementKey.ElementIndex, startIndex, length);
        }

        /// <summary>
        /// Parses a map to retrieve a series of element indices.
        /// </summary>
        /// <param name="startIndex">The start index.</param>
        /// <param name="map">The byte array containing the indices represented by bit masks.</param>
        /// <returns>A read-only collection of flag elements indices.</returns>
        public static IReadOnlyList<ushort> GetIndicesFromMap(ushort startIndex, IReadOnlyList<byte> map)
        {
            // Bits are read most significant first, and bit n of the map stands for startIndex +
            // n. A map of { 0xA0 } with a start of 8 yields 8 and 10.
            var list = new List<ushort>(map.Count * NumberOfBitsInByte);
            // The map's bit count must fit in a ushort. Results above 65535 would wrap when added
            // to startIndex.
            for (ushort index = 0; index < map.Count * NumberOfBitsInByte; index++)
            {
                var shiftDistance = index % NumberOfBitsInByte;
                // Shifting the wanted bit up to bit 7 and masking with 0x80 tests one bit per
                // index.
                if ((byte)((byte)(map[index / NumberOfBitsInByte] << shiftDistance) & 0x80) == 0x80)
                {
                    var indexValue = (ushort)(startIndex + index);
                    list.Add(indexValue);
                }
            }

            return list;
        }

        /// <summary>
        /// This is the inverse of GetIndicesFromMap. The keys in the range must be sorted ascending
        /// by the selected index, since only the first and last keys size the array.
        /// </summary>
        private static byte[] CreateBitMap(IReadOnlyList<ElementKey> elementKeys, Func<ElementKey, int> indexSelector, int startIndex, int length)
        {
            var stopIndex = startIndex + length;
            var firstKey = elementKeys[startIndex];
            var lastKey = elementKeys[stopIndex - 1];

            // Working only with 1 group, get the subset from the element key collection and find out both the range and maximum index offset.
            // This will tell us the size of the needed flag array.
            var maxIndex = indexSelector(lastKey) - indexSelector(firstKey) + 1;
            // For example, selected indices 8, 10 and 15 give a span of 8. That needs 1 byte, and
            // the result is 0xA1.
            var flagArray = new byte[AddressRange.GetByteCount(maxIndex)];

            for (int i = startIndex; i < stopIndex; i++)
            {
                var key = elementKeys[i];

                // Find out the index that the indexSelector is touting and subtract it from the starting index of the subset.
                // This will give us the relative index to set a bit flag for using a static bitwise OR with trailing zeroes.
                // Example: index of 10 starting at 8 means the relative index is 2, so we set bit 2 relative to 00000000 = 00100000
                var index = indexSelector(key) - indexSelector(firstKey);

                // Find out which byte we need to adjust and make the necessary bit shifts.
                var byteIndex = index / NumberOfBitsInByte;
                // Relative index 9 goes to byte 1, bit 1, which sets 0x40 in that byte.
                var bitIndex = index % NumberOfBitsInByte;

                // Set the flag.
                // 10000000 is the byte representing bit #1.
                flagArray[byteIndex] |= (byte)(0x80 >> bitIndex);
            }

            return flagArray;
        }
    }
}
