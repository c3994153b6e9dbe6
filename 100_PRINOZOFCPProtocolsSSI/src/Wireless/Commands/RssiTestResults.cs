using System;

namespace PRINOZO.FCP.Protocols.SSI.Wireless.Commands
{
    /// <summary>
    /// Results of an RSSI test.
    /// </summary>
    public struct RssiTestResults : IEquatable<RssiTestResults>
    {
        /// <summary>
        /// The sync word result.
        /// </summary>
        public byte SyncWord;

        /// <summary>
        /// The no signal result.
        /// </summary>
        public byte NoSig;

        /// <inheritdoc />
        public bool Equals(RssiTestResults other)
        {
            // Two results are equal only if both bytes match.
            return SyncWord == other.SyncWord && NoSig == other.NoSig;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Boxed values of other types, and null, never compare equal.
            return obj is RssiTestResults results && Equals(results);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Multiplying by the odd constant 397 before the XOR keeps swapped field values from
            // always colliding; for example (1,2) and (2,1) differ.
            return (SyncWord.GetHashCode() * 397) ^ NoSig.GetHashCode();
        }

        /// <summary>
        /// Equality operator.
        /// </summary>
        public static bool operator ==(RssiTestResults left, RssiTestResults right)
        {
            // Value equality is used, so two separately read results with the same bytes are
            // equal.
            return left.Equals(right);
        }

        /// <summary>
        /// Inequality operator.
        /// </summary>
        public static bool operator !=(RssiTestResults left, RssiTestResults right)
        {
            return !left.Equals(right);
        }
    }
}
