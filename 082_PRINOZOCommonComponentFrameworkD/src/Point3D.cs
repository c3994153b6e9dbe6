/*
 * Immutable three-coordinate point of any type T with value equality. Each coordinate is compared
 * with its own Equals, and the hash combines all three coordinates so that equal points hash
 * alike.
 */
namespace PRINOZO.Common.ComponentFramework.Data
{
    public class Point3D<T>
    {
        public T X { get; }

        public T Y { get; }

        public T Z { get; }

        public Point3D(T x, T y, T z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        private bool Equals(Point3D<T> other)
        {
            return X.Equals(other.X) && Y.Equals(other.Y) && Z.Equals(other.Z);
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
            return obj is Point3D<T> && Equals((Point3D<T>)obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply-and-add wrap on overflow instead of throwing, even in a
            // checked build.
            unchecked
            {
                var hashCode = -660660023;
                hashCode = hashCode * -1521134295 + X.GetHashCode();
                hashCode = hashCode * -1521134295 + Y.GetHashCode();
                return hashCode * -1521134295 + Z.GetHashCode();
            }
        }

        public static bool operator ==(Point3D<T> left, Point3D<T> right)
        {
            // Resolves to the static object.Equals, so two null points are equal and a null point
            // is unequal to any instance.
            return Equals(left, right);
        }

        public static bool operator !=(Point3D<T> left, Point3D<T> right)
        {
            return !Equals(left, right);
        }
    }
}
