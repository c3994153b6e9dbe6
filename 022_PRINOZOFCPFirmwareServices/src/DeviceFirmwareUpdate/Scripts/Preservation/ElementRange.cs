/*
 * Describes a contiguous run of parameter element indexes as a start index and a count. Two ranges
 * are equal, and hash alike, when both their start and count match.
 */
using PRINOZO.Common.Extensions.System;
using System;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation
{
    public struct ElementRange : IEquatable<ElementRange>
    {
        public int Index { get; }
        public int Count { get; }
        /// <summary>
        /// Inclusive end of the range: a range (2, 3) ends at 4.
        /// </summary>
        private int LastIndex => this.Index + this.Count - 1;

        public ElementRange(int index, int count)
        {
            this.Index = index.ThrowIfNegative(nameof(index));
            // The count is checked against 1 through int.MaxValue, so a constructed range is never
            // empty. A default-initialized struct skips this check and has a Count of 0.
            this.Count = count.ThrowIfOutOfBounds(nameof(count), 1, int.MaxValue);
        }

        public bool ContainsElementIndex(int elementIndex)
        {
            // Both bounds are inclusive: (2, 3) contains 2, 3 and 4 but not 5.
            return elementIndex >= this.Index && elementIndex <= this.LastIndex;
        }

        public override bool Equals(object obj)
        {
            return obj is ElementRange range && this.Equals(range);
        }

        public bool Equals(ElementRange other)
        {
            return this.Index == other.Index &&
                   this.Count == other.Count;
        }

        public override int GetHashCode()
        {
            var hashCode = 1655212439;
            hashCode = (hashCode * -1521134295) + this.Index.GetHashCode();
            hashCode = (hashCode * -1521134295) + this.Count.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(ElementRange left, ElementRange right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ElementRange left, ElementRange right)
        {
            return !(left == right);
        }
    }
}
