using System;
using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.FrequencyTranslation
{
    /// <summary>
    /// Contains parameters for configuring bandwidth translation.
    /// </summary>
    public struct BandwidthParameterSet : IEquatable<BandwidthParameterSet>, IComparable<BandwidthParameterSet>
    {
        /// <summary>
        /// Constructor for <see cref="BandwidthParameterSet"/>.
        /// </summary>
        /// <param name="kneeFrequency">The knee point in hertz, e.g. 1500 for 1500 Hz.</param>
        /// <param name="warpingRatio">The amount of frequency warping done.</param>
        /// <param name="splittingFrequency">The splitting frequency to be used.</param>
        /// <param name="target4KFrequency">The 50dBHL point in hertz.</param>
        public BandwidthParameterSet(int kneeFrequency, double warpingRatio, SplittingFrequency splittingFrequency, int target4KFrequency)
        {
            // None is rejected because the splitting frequency is cast to hertz in the
            // starting-frequency calculation.
            if (splittingFrequency == SplittingFrequency.None)
                throw new ArgumentOutOfRangeException(nameof(splittingFrequency), "None is not an allowed value");
            
            // The default struct (from Default or new) skips this constructor, so it holds zeros
            // and a splitting frequency of None.
            KneeFrequency = kneeFrequency;
            WarpingRatio = warpingRatio;
            SplittingFrequency = splittingFrequency;
            Target4kFrequency = target4KFrequency;
        }

        /// <summary>
        /// The knee frequency in hertz.
        /// </summary>
        public int KneeFrequency { get; }

        /// <summary>
        /// The warping ratio.
        /// </summary>
        public double WarpingRatio { get; }

        /// <summary>
        /// The splitting frequency.
        /// </summary>
        public SplittingFrequency SplittingFrequency { get; }

        /// <summary>
        /// The 4k point in hertz (the 50dB hearing loss point).
        /// </summary>
        public int Target4kFrequency { get; }

        /// <summary>
        /// Returns a copy of the current Default bandwidth parameter set.
        /// </summary>
        public static BandwidthParameterSet Default => new BandwidthParameterSet();
        
        /// <summary>
        /// Returns a copy of this parameter set with a new splitting frequency.
        /// </summary>
        /// <param name="newSplittingFrequency">The new splitting frequency for the copy.</param>
        /// <returns>The copy with the new splitting frequency.</returns>
        public BandwidthParameterSet Copy(SplittingFrequency newSplittingFrequency)
        {
            return new BandwidthParameterSet(KneeFrequency, WarpingRatio, newSplittingFrequency, Target4kFrequency);
        }

        #region IEquatable implementation

        /// <inheritdoc cref="object"/>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                // Boxing each field into a list allocates on every call; fields must match those
                // compared in Equals so equal values hash alike.
                var hashableFields = new List<object>
                {
                    KneeFrequency,
                    SplittingFrequency,
                    Target4kFrequency,
                    WarpingRatio
                };

                foreach (var field in hashableFields)
                {
                    // With unchecked, the multiplications wrap on overflow instead of throwing.
                    hash = hash * 31 + field.GetHashCode();
                }

                return hash;
            }
        }

        /// <inheritdoc cref="object"/>
        public override bool Equals(object obj)
        {
            if (obj is BandwidthParameterSet)
            {
                var bandwidthParameterSet = (BandwidthParameterSet)obj;
                return Equals(bandwidthParameterSet);
            }

            return false;
        }

        /// <inheritdoc cref="IEquatable{T}"/>
        public bool Equals(BandwidthParameterSet other)
        {
            // Warping ratios are compared exactly as doubles, so 5.7 and a computed 5.70000001 are
            // not equal.
            return KneeFrequency == other.KneeFrequency
                && SplittingFrequency == other.SplittingFrequency
                && Target4kFrequency == other.Target4kFrequency
                && WarpingRatio == other.WarpingRatio;
        }

        /// <inheritdoc cref="IComparable{T}"/>
        public int CompareTo(BandwidthParameterSet other)
        {
            // Ordering uses only the knee frequency, then the warping ratio; splitting frequency
            // and Target4kFrequency are ignored, so CompareTo can return 0 for sets that are not
            // Equal.
            var comparison = KneeFrequency.CompareTo(other.KneeFrequency);

            if (comparison == 0)
            {
                return WarpingRatio.CompareTo(other.WarpingRatio);
            }

            return comparison;
        }

        /// <summary>
        /// Compares two <seealso cref="BandwidthParameterSet"/> objects for equality.
        /// </summary>
        /// <param name="bps1">First operand</param>
        /// <param name="bps2">Second operand</param>
        /// <returns>True when objects are equal, else false.</returns>
        public static bool operator ==(BandwidthParameterSet bps1, BandwidthParameterSet bps2)
        {
            return bps1.Equals(bps2);
        }

        /// <summary>
        /// Compares two <seealso cref="BandwidthParameterSet"/> objects for equality.
        /// </summary>
        /// <param name="bps1">First operand</param>
        /// <param name="bps2">Second operand</param>
        /// <returns>True when objects are different, else false.</returns>
        public static bool operator !=(BandwidthParameterSet bps1, BandwidthParameterSet bps2)
        {
            return !bps1.Equals(bps2);
        }

        /// <summary>
        /// Checks whether the left <see cref="BandwidthParameterSet"/> is larger than the right one.
        /// </summary>
        /// <param name="bps1">First operand</param>
        /// <param name="bps2">Second operand</param>
        /// <returns>True when first operand is larger than second, else false.</returns>
        public static bool operator >(BandwidthParameterSet bps1, BandwidthParameterSet bps2)
        {
            // Relies on CompareTo returning exactly 1 or -1, which holds because int and double
            // CompareTo are used directly.
            return bps1.CompareTo(bps2) == 1;
        }

        /// <summary>
        /// Checks whether the left <see cref="BandwidthParameterSet"/> is smaller than the right one.
        /// </summary>
        /// <param name="bps1">First operand</param>
        /// <param name="bps2">Second operand</param>
        /// <returns>True when first operand is smaller than second, else false.</returns>
        public static bool operator <(BandwidthParameterSet bps1, BandwidthParameterSet bps2)
        {
            return bps1.CompareTo(bps2) == -1;
        }

        /// <summary>
        /// Checks whether the left <see cref="BandwidthParameterSet"/> is larger than or equal to the right one.
        /// </summary>
         /// <param name="bps1">First operand</param>
        /// <param name="bps2">Second operand</param>
        /// <returns>True when first operand is larger than or equal to second, else false.</returns>
        public static bool operator >=(BandwidthParameterSet bps1, BandwidthParameterSet bps2)
        {
            return bps1.CompareTo(bps2) >= 0;
        }

        /// <summary>
        /// Checks whether the left <see cref="BandwidthParameterSet"/> is smaller than or equal to the right one.
        /// </summary>
        /// <param name="bps1">First operand</param>
        /// <param name="bps2">Second operand</param>
        /// <returns>True when first operand is smaller than or equal to second, else false.</returns>
        public static bool operator <=(BandwidthParameterSet bps1, BandwidthParameterSet bps2)
        {
            return bps1.CompareTo(bps2) <= 0;
        }

        #endregion
    }
}
