/*
 * Immutable pair of double coordinates with value equality: two points are equal when both X and Y
 * match under double.Equals, so NaN equals NaN.
 */
namespace PRINOZO.Common.ComponentFramework.Data
{
    public class Point2D
    {
        public Point2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }

        public double Y { get; }

        private bool Equals(Point2D other)
        {
            return X.Equals(other.X) && Y.Equals(other.Y);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            return obj is Point2D && Equals((Point2D)obj);
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than XOR, so this is (X hash * 397) ^ Y hash, with the
            // multiplier applied only to the X hash.
            return X.GetHashCode() * 397 ^ Y.GetHashCode();
        }

        public static bool operator ==(Point2D left, Point2D right)
        {
            // Calls the static object.Equals, which returns true for two nulls, false when one
            // side is null, and otherwise calls the override above.
            return Equals(left, right);
        }

        public static bool operator !=(Point2D left, Point2D right)
        {
            return !Equals(left, right);
        }
    }
}
