/*
 * Holds one three-axis reading of unsigned 16-bit values, with equality, ordering and a hash all
 * built from X, Y and Z.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    public struct ImuTestReading
    {
        public ImuTestReading(ushort xAxis, ushort yAxis, ushort zAxis)
        {
            XAxis = xAxis;
            YAxis = yAxis;
            ZAxis = zAxis;
        }

        public ushort XAxis { get; }
        public ushort YAxis { get; }
        public ushort ZAxis { get; }

        /// <summary>
        /// Equality is defined through CompareTo, so two readings are equal only when all three
        /// axes match.
        /// </summary>
        public bool Equals(ImuTestReading other)
        {
            return CompareTo(other) == 0;
        }

        /// <summary>
        /// Orders by X, then Y, then Z, stopping at the first axis that differs; for example
        /// (1,9,9) sorts before (2,0,0).
        /// </summary>
        public int CompareTo(ImuTestReading other)
        {
            var retVal = XAxis.CompareTo(other.XAxis);
            if (retVal != 0) { return retVal; }
            retVal = YAxis.CompareTo(other.YAxis);
            if (retVal != 0) { return retVal; }
            return ZAxis.CompareTo(other.ZAxis);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is ImuTestReading)) { return false; }
            return Equals((ImuTestReading) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Seeded multiply-by-397 and XOR over the three axes, wrapping on overflow under
                // unchecked.
                var hashCode = 1073676287;
                hashCode = (hashCode * 397) ^ XAxis.GetHashCode();
                hashCode = (hashCode * 397) ^ YAxis.GetHashCode();
                hashCode = (hashCode * 397) ^ ZAxis.GetHashCode();
                return hashCode;
            }
        }

        public static bool operator ==(ImuTestReading left, ImuTestReading right) { return left.Equals(right); }
        public static bool operator !=(ImuTestReading left, ImuTestReading right) { return !(left == right); }
    }
}
