/*
 * Value type carrying leftover response bytes, the next response index and an optional index of
 * the first incomplete response, with field-by-field equality.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    public struct RemainingBytesAndChainedResponseResults
    {
        public ArraySegment<byte> RemainingResponseBytes { get; set; }
        public int NextResponseIndex { get; set; }
        public int? IndexOfFirstIncompleteResponse { get; set; }

        #region Overrides

        public override bool Equals(object obj)
        {
            if (obj is RemainingBytesAndChainedResponseResults)
            {
                RemainingBytesAndChainedResponseResults other = (RemainingBytesAndChainedResponseResults)obj;
                // ArraySegment equality compares the array reference, offset and count, not the
                // bytes, so two segments with equal contents over different arrays are unequal.
                return RemainingResponseBytes.Equals(other.RemainingResponseBytes) && NextResponseIndex == other.NextResponseIndex && IndexOfFirstIncompleteResponse == other.IndexOfFirstIncompleteResponse;
            }

            return false;
        }

        public static bool operator ==(RemainingBytesAndChainedResponseResults left, RemainingBytesAndChainedResponseResults right)
        {
            // Goes through Equals(object), so the right operand is boxed.
            return left.Equals(right);
        }

        public static bool operator !=(RemainingBytesAndChainedResponseResults left, RemainingBytesAndChainedResponseResults right)
        {
            return !(left == right);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = RemainingResponseBytes.GetHashCode();
                hashCode = hashCode ^ (NextResponseIndex.GetHashCode() * 397);
                // A null index hashes the same as 0, while Equals still tells them apart.
                hashCode = hashCode ^ ((IndexOfFirstIncompleteResponse.HasValue ? IndexOfFirstIncompleteResponse.GetValueOrDefault().GetHashCode() : 0) * 397);
                return hashCode;
            }
        }
        #endregion
    }
}
