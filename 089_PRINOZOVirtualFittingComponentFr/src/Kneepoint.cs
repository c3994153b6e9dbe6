/*
 * Immutable value pair of an input level and a gain, compared field by field so it can serve as a
 * dictionary key or in equality checks. Equality uses double.Equals, so two NaN values count as
 * equal, unlike the == operator on doubles. The hash combines both fields, and the operators
 * delegate to Equals.
 */
using System;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    public struct Kneepoint : IEquatable<Kneepoint>
    {
        public Kneepoint(double inputLevel, double gain)
        {
            InputLevel = inputLevel;
            Gain = gain;
        }

        public double InputLevel
        {
            get;
        }

        public double Gain
        {
            get;
        }

        public bool Equals(Kneepoint other)
        {
            if (!InputLevel.Equals(other.InputLevel))
            {
                return false;
            }

            return Gain.Equals(other.Gain);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // A boxed value of any other type, including a different struct, is never equal.
            return obj is Kneepoint && Equals((Kneepoint)obj);
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than XOR, so the first field's hash is scaled by 397
            // before being XORed with the gain hash.
            return InputLevel.GetHashCode() * 397 ^ Gain.GetHashCode();
        }

        public static bool operator ==(Kneepoint left, Kneepoint right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Kneepoint left, Kneepoint right)
        {
            return !left.Equals(right);
        }
    }
}
