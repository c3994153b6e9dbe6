using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Parameters.MemoryModel
{
using MM = AddressRange;

/// <summary>
/// Keeps ranges sorted by start bit. Add merges overlapping or touching ranges, so a collection
/// built only through Add holds disjoint, non-touching ranges. The factory methods and OffsetBy
/// insert without merging, and the binary search relies on the sorted, disjoint order.
/// </summary>
public class AddressRangeCollection : ICollection<MM>, IReadOnlyList<MM>, ICloneable, IEquatable<AddressRangeCollection>
{
    enum Relation
    {
        Contained = 0,
        Adjacent = 1,
        Overlaps = 2,
        Separate = 3
    }

    private readonly List<MM> _addressRanges = new List<MM>(20);

    public AddressRangeCollection()
    {
    }

    public AddressRangeCollection(IEnumerable<MM> ranges)
    {
        this.AddRanges(ranges ?? Enumerable.Empty<MM>());
    }

    public AddressRangeCollection(MM range)
    {
        if (range != null)
            Add(range);
    }

    public AddressRangeCollection(BufferSegmentCollection bufferSegments)
    {
        // Segments are taken as they are, with no sorting or merging.
        _addressRanges.AddRange(bufferSegments.AddressRanges());
    }

    /// <summary>
    /// Create a collection of given ranges.
    /// These ranges are added without merging them.
    /// This is ment for applications that test singular ranges, e.g. unpacking single FWSE.
    /// </summary>
    public static AddressRangeCollection CreateFromDiscreteRanges(IEnumerable<AddressRange> ranges)
    {
        var answer = new AddressRangeCollection();
        // Sorted only by ByteIndex. Ranges that share a byte keep their input order, which is not
        // necessarily bit order.
        answer._addressRanges.AddRange(ranges.OrderBy(r => r.ByteIndex));
        return answer;
    }

    /// <summary>
    /// Create AddressRangeCollection from a bit mask, e.g. mask of 0xFFFFFFC7 will yield (if offset is 0) a range with bit index 0
    /// and bitlength 3 and a range with bit index 6 and bitlength 26.
    /// </summary>
    /// <param name="mask">Bitmask of the address ranges.</param>
    /// <param name="wordSizeInBytes">Size of tested word, must be a homogenous size.</param>
    /// <param name="byteOffset">Where in the memory is this word starting.</param>
    public static AddressRangeCollection CreateFromBitMask(uint mask, int wordSizeInBytes = 4, int byteOffset = 0)
    {
        var bitRanges = new List<MM>(16);
        int currentBit = MM.GetBitCount(byteOffset);
        int maxBit = MM.GetBitCount(byteOffset + wordSizeInBytes);

        // Each pass skips zero bits, then measures a run of ones. Runs are clipped at the end of
        // the word. Example: mask 0xFFFFFFC7 gives bits [0,3) and [6,32).
        while (mask != 0)
        {
            while ((mask & 1) != 1)
            {
                mask >>= 1;
                ++currentBit;
            }
            int startBit = currentBit;
            while ((mask & 1) == 1)
            {
                mask >>= 1;
                ++currentBit;
            }
            // A run that starts past the word end gives a length of zero or less. The loop stops
            // there.
            var bitLen = Math.Min(currentBit, maxBit) - startBit;
            if (bitLen <= 0)
            {
                break;
            }
            bitRanges.Add(new MM(startBit, bitLen, AddressUnit.Bit));
        }
        // An empty result returns null, not an empty collection.
        if (!bitRanges.Any())
        {
            return null;
        }

        // CreateFromDiscreteRanges does not merge ranges, meaning there can't be adjacent bit ranges
        return CreateFromDiscreteRanges(bitRanges);
    }

    public bool Contains(AddressUnit unit, int index)
    {
        // Tests a single bit or byte at the index, in the given unit.
        return Contains(new MM(index, 1, unit));
    }

    public bool Contains(MM subset)
    {
        return BinaryFindRelationFor(subset).Item1 == Relation.Contained;
    }

    public void CopyTo(MM[] array, int arrayIndex)
    {
        _addressRanges.CopyTo(array, arrayIndex);
    }

    public bool IsReadOnly => false;

    public bool Overlaps(AddressRangeCollection other)
    {
        // Compares every pair, which is quadratic in the collection sizes.
        return this.Any(r => other.Any(o => o.Overlaps(r)));
    }

        // Return value: (Found range Relation, Best matching address range index)
        private (Relation, int) BinaryFindRelationFor(MM subset)
        {
            int index;
            int lowIndex = 0;
            int highIndex = _addressRanges.Count - 1;
            if (highIndex == -1)
            {
                return (Relation.Separate, -1);
            }

            do
            {
                index = (highIndex + lowIndex) / 2;

                // The subset ends exactly where this entry starts. Check the previous entry before
                // reporting plain adjacency.
                if (subset.EndBit == _addressRanges[index].BitIndex)
                {
                    if (index == 0 || subset.BitIndex >= _addressRanges[index - 1].EndBit)
                    {
                        return (Relation.Adjacent, index);
                    }
                    else if (subset.BitIndex >= _addressRanges[index - 1].BitIndex &&
                             subset.EndBit <= _addressRanges[index - 1].EndBit)
                    {
                        return (Relation.Contained, index - 1);
                    }
                    else
                    {
                        return (Relation.Overlaps, index - 1);
                    }
                }
                if (subset.BitIndex == _addressRanges[index].EndBit)
                {
                    if (index == _addressRanges.Count - 1 ||
                        subset.EndBit <= _addressRanges[index + 1].BitIndex)
                    {
                        return (Relation.Adjacent, index);
                    }
                    else
                    {
                        return (Relation.Overlaps, index + 1);
                    }
                }

            // Strict comparisons here. Touching cases were already handled above, so what remains
            // does intersect this entry.
            if (subset.EndBit < _addressRanges[index].BitIndex)
            {
                highIndex = index - 1;
            }
            else if (subset.BitIndex > _addressRanges[index].EndBit)
            {
                lowIndex = index + 1;
            }
            else
            {
                // This range is within original
                if (subset.BitIndex >= _addressRanges[index].BitIndex)
                {
                    // This range is bigger or equal than the one that is already in the range
                    if (subset.EndBit <= _addressRanges[index].EndBit)
                    {
                        return (Relation.Contained, index);
                    }
                    else
                    {
                        return (Relation.Overlaps, index);
                    }
                }

                // This range starts before the other does and ends inside it
                return (Relation.Overlaps, index);
            }
            } while (lowIndex <= highIndex);

        // Not overlapping and not touching other ranges
        if (subset.EndBit < _addressRanges[index].BitIndex)
        {
            return (Relation.Separate, index - 1);
        }
        else
        {
            return (Relation.Separate, index);
        }
    }

    /// <summary>
    /// Add a range to this collection and do not merge them together since they could be adjacent.
    /// Instead insert overlapping addresses (if only one found on the sides it overlaps)
    /// into the collection and remove them from being housed in their own address range.
    /// </summary>
    /// <param name="subset">AddressRange to add to the collection.</param>
    public void Add(MM subset)
    {
        if (_addressRanges.Count == 0)
        {
            _addressRanges.Add(subset);
            return;
        }

        // The merged result is added again recursively. This lets it absorb further neighbours it
        // now touches or overlaps, so the list stays disjoint and sorted.
        var relationTuple = BinaryFindRelationFor(subset);

        switch (relationTuple.Item1)
        {
            case Relation.Contained:
                {
                    break;
                }
            case Relation.Separate:
                {
                    // Insert right after the returned index to keep the sort order.
                    _addressRanges.Insert(relationTuple.Item2 + 1, subset);
                    break;
                }
            case Relation.Adjacent:
            case Relation.Overlaps:
                {
                    var existingRange = _addressRanges[relationTuple.Item2];
                    _addressRanges.RemoveAt(relationTuple.Item2);
                    Add(subset.CombineWith(existingRange));
                    break;
                }
        }
    }

    public void AddRanges(IEnumerable<MM> addressRanges)
    {
        foreach (var address in addressRanges)
        {
            Add(address);
        }
    }

    public bool Remove(MM rangeToRemove)
    {
        bool rv = false;

        int i = 0;
        // Scans every entry, so all ranges the removed range touches are cut. The index skips past
        // the inserted pieces so they are not tested again.
        while (i < _addressRanges.Count)
        {
            var existingRange = _addressRanges[i];
            if (rangeToRemove.Overlaps(existingRange))
            {
                _addressRanges.RemoveAt(i);

                var newRanges = existingRange.Subtract(rangeToRemove);
                _addressRanges.InsertRange(i, newRanges);

                i += newRanges.Count;
                rv = true;
            }
            else
            {
                i += 1;
            }
        }
        return rv;
    }

    public void RemoveRange(IEnumerable<MM> addressRanges)
    {
        foreach (var address in addressRanges)
        {
            Remove(address);
        }
    }

    public AddressRangeCollection Except(IEnumerable<MM> addressRanges)
    {
        var rv = (AddressRangeCollection) Clone();
        rv.RemoveRange(addressRanges);

        return rv;
    }

    public AddressRangeCollection Intersect(AddressRangeCollection other)
    {
        var rv = new AddressRangeCollection();

        foreach (var entry in this._addressRanges)
        {
            // Each overlapping pair contributes its intersection. Add merges the results, so the
            // result stays normalized.
            rv.AddRanges(other.Where(b => entry.Overlaps(b)).Select(b => entry.IntersectWith(b)));
        }

        return rv;
    }

    public AddressRangeCollection Intersect(MM addressRange) => Intersect(new AddressRangeCollection(addressRange));

    public MM Combine()
    {
        // Spans from the first to the last range, including gaps. An empty collection returns
        // null.
        var rv = _addressRanges.FirstOrDefault();

        foreach (var r in _addressRanges.Skip(1))
            rv = rv.CombineWith(r);

        return rv;
    }

    public void Clear()
    {
        _addressRanges.Clear();
    }

    public IEnumerator<MM> GetEnumerator() => _addressRanges.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// Eliminate address ranges that are a specific byte distance apart.
    /// </summary>
    /// <param name="minAllowedGapSizeInBytes">Distance between ranges in bytes. Ranges that are closer are merged.</param>
    public AddressRangeCollection EliminateGaps(int minAllowedGapSizeInBytes)
    {
        minAllowedGapSizeInBytes.ThrowIfNegative(nameof(minAllowedGapSizeInBytes));

        // In these cases the same instance is returned, not a copy.
        if (minAllowedGapSizeInBytes == 0 || Count <= 1)
        {
            return this; // make no changes
        }

        int minAllowedGapSizeInBits = minAllowedGapSizeInBytes * 8;
        var addresses = this.ToList();
        addresses.Sort();

        var newAddresses = new List<MM>(addresses.Count);

        var currentRange = addresses.First();
        foreach (var range in addresses.Skip(1))
        {
            if (range.Overlaps(currentRange))
            {
                currentRange = currentRange.CombineWith(range);
            }
            else
            {
                var distInBits = range.GetDistanceInBits(currentRange);
                // Ranges whose gap is under the limit are merged, and so is the gap between them.
                // Example: a limit of 1 byte merges ranges up to 7 bits apart.
                if (distInBits < minAllowedGapSizeInBits)
                {
                    // Merge ranges since they are close enough
                    currentRange = currentRange.CombineWith(range);
                }
                else
                {
                    // Insert the current hypothesis since the new range is too far from it
                    newAddresses.Add(currentRange);
                    currentRange = range;
                }
            }
        }
        // Insert the last entry
        newAddresses.Add(currentRange);

        // Built with CreateFromDiscreteRanges, so touching results are not merged.
        return CreateFromDiscreteRanges(newAddresses);
    }

    /// <summary>
    /// Expand current ranges such that all their boundaries fit into memory words of a given word size.
    /// For example a range of BitIndex = 7 and BitCount = 2 expanded to 4 byte word size will result in
    /// range with BitIndex = 0 and BitCount = 32
    /// </summary>
    /// <param name="wordSizeInBytes">Size of tested word, must be a homogenous size.</param>
    /// <returns>Range containing expanded ranges</returns>
    public AddressRangeCollection ExpandRangesToWordBounds(int wordSizeInBytes)
    {
        if (wordSizeInBytes <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(wordSizeInBytes), "Must be a positive number");
        }

        var result = new AddressRangeCollection();
        foreach (var addr in this)
        {
            // Add merges widened ranges that now overlap or touch.
            result.Add(addr.ExpandToWordBounds(wordSizeInBytes));
        }

        return result;
    }

    /// <summary>
    /// Expand current ranges to fit into byte bounds.
    /// For example a range of BitIndex = 7 and BitCount = 2 expanded to byte bounds will result in
    /// range with BitIndex = 0 and BitCount = 16
    /// </summary>
    /// <returns>The converted range.</returns>
    public AddressRangeCollection ExpandRangesToByteBounds()
    {
        var result = new AddressRangeCollection();
        foreach (var addr in this)
        {
            result.Add(addr.ExpandToByteBounds());
        }

        return result;
    }

        /// <summary>
        /// Excludes addresses from current collection, which are bit level reserved in the
        /// <paramref name="bitsToExclude"/> param.
        /// Since this returns a set of <see cref="AddressRange" /> which are representing bit ranges of reserved bits.
        /// This means that one reserved bit is one address range in the collection.
        /// </summary>
        public AddressRangeCollection Except(byte[] bitsToExclude)
        {
            // The loop reads the original list while removals go to the clone, so iteration stays
            // valid.
            var result = (AddressRangeCollection)Clone();
            foreach (var range in _addressRanges)
            {
                int byteLen = range.ByteCount;
                int rangeByteIndex = range.ByteIndex;
                var resultMask = range.BitMask;

                var maskToApply = new byte[byteLen];
                // Bitmask | Reserved byte
                for (int i = 0; i < byteLen; ++i)
                {
                    // Limits the exclusion to the bits this range actually covers.
                    maskToApply[i] = (byte)(resultMask[i] & bitsToExclude[rangeByteIndex + i]);
                }

                var addressesToRemove = BufferBitmask.ConvertMaskToRanges(maskToApply, rangeByteIndex);
                result.RemoveRange(addressesToRemove);
            }

            return result;
        }

        /// <summary>
        /// Excludes addresses from current collection, which are bit level reserved in the
        /// <paramref name="bitsToExclude1"/> and <paramref name="bitsToExclude2"/> param.
        /// Since this returns a set of <see cref="AddressRange" /> which are representing bit ranges of reserved bits.
        /// This means that one reserved bit is one address range in the collection.
        /// </summary>
        public AddressRangeCollection Except(IReadOnlyList<byte> bitsToExclude1, IReadOnlyList<byte> bitsToExclude2)
        {
            var result = (AddressRangeCollection)Clone();
            foreach (var range in _addressRanges)
            {
                int byteLen = range.ByteCount;
                int rangeByteIndex = range.ByteIndex;
                var resultMask = range.BitMask;

                var maskToApply = new byte[byteLen];
                // Bitmask | reserved bytes together
                for (int i = 0; i < byteLen; ++i)
                {
                    maskToApply[i] = (byte)(resultMask[i] & (bitsToExclude1[rangeByteIndex + i] | bitsToExclude2[rangeByteIndex + i]));
                }

                var addressesToRemove = BufferBitmask.ConvertMaskToRanges(maskToApply, rangeByteIndex);
                result.RemoveRange(addressesToRemove);
            }

            return result;
        }

        public AddressRangeCollection OffsetBy(int offset, AddressUnit unitOfMeasurement = AddressUnit.Byte)
        {
            var bitOffset = MM.GetBitCount(offset, unitOfMeasurement);
            // Each shifted range must stay at or above bit 0, or OffsetByBits throws.
            return CreateFromDiscreteRanges(this.Select(r => r.OffsetByBits(bitOffset)));
        }

    public int Count => _addressRanges.Count;

    public override string ToString() => "{" + string.Join(",", _addressRanges) + "}";
    /// <summary>
    /// Copies the list without merging, so the clone keeps the exact entries.
    /// </summary>
    public object Clone() => CreateFromDiscreteRanges(_addressRanges);

    public bool Equals(AddressRangeCollection other)
    {
        if (ReferenceEquals(null, other))
            return false;

        if (ReferenceEquals(this, other))
            return true;

        // Compares element by element, in order.
        return this.SequenceEqual(other);
    }

    public override bool Equals(object obj) => obj != null && obj.GetType() == GetType() && Equals((AddressRangeCollection) obj);

    public override int GetHashCode()
    {
        unchecked
        {
            // Depends on order, which matches the ordered comparison in Equals.
            int sum = 19;
            foreach (var range in _addressRanges)
                {
                    sum = (sum * 31) + range.GetHashCode();
                }
            return sum;
        }
    }

    public MM this[int index] => _addressRanges[index];
}
}
