/*
 * Provides a vector of unsigned 32-bit integers on top of the generic Vector base. It adds
 * element-wise and scalar arithmetic, a bracketed text form, range accumulation and a deep copy.
 * Each arithmetic operator fills a fresh uint[] and returns it through the implicit uint[]
 * conversion, so the operands are never changed. Vector operands must have equal lengths.
 */
using System;
using System.Text;
using CYNORIA.FenleRel;

namespace CYNORIA.FenleRel
{
    public sealed class UnsignedIntegerVector : Vector<uint>
    {
        /// <summary>
        /// Starts with a new array of the given length, so every element is 0.
        /// </summary>
        public UnsignedIntegerVector(int length) : base(Allocate(length))
        {
        }

        /// <summary>
        /// Wraps the given array as it is, without copying it, so later writes through either
        /// reference are seen by both.
        /// </summary>
        private UnsignedIntegerVector(uint[] array) : base(array)
        {
        }

        /// <summary>
        /// Every operator below returns a raw uint[] and relies on this conversion to turn it into
        /// a vector that owns that new array.
        /// </summary>
        public static implicit operator UnsignedIntegerVector(uint[] array)
        {
            return new UnsignedIntegerVector(array);
        }

        /// <summary>
        /// Widens each element to double; the double[] becomes the result through an implicit
        /// conversion to DoubleVector.
        /// </summary>
        public static implicit operator DoubleVector(UnsignedIntegerVector vector)
        {
            var newArray = new double[vector.Length];
            for (var index = 0; index < newArray.Length; index++)
                newArray[index] = vector[index];
            return newArray;
        }

        /// <summary>
        /// Adds element by element: [1,2] + [3,4] gives [4,6]. Mismatched lengths throw before any
        /// array is allocated.
        /// </summary>
        public static UnsignedIntegerVector operator +(UnsignedIntegerVector vector1, UnsignedIntegerVector vector2)
        {
            if (vector1 == null)
                throw new ArgumentNullException(nameof(vector1));
            if (vector2 == null)
                throw new ArgumentNullException(nameof(vector2));
            if (vector1.Length != vector2.Length)
                throw new ArithmeticException("Cannot add two vectors of different length.");

            var newArray = new uint[vector1.Length];
            // The addition sits in no checked block, so under the default unchecked context a sum
            // above uint.MaxValue wraps around modulo 2^32.
            for (var index = 0; index < newArray.Length; index++) newArray[index] = vector1[index] + vector2[index];
            return newArray;
        }

        /// <summary>
        /// Adds the same scalar to every element and leaves the input vector unchanged.
        /// </summary>
        public static UnsignedIntegerVector operator +(UnsignedIntegerVector vector, uint value)
        {
            if (vector == null)
                throw new ArgumentNullException(nameof(vector));

            var newArray = new uint[vector.Length];
            for (var index = 0; index < newArray.Length; index++) newArray[index] = vector[index] + value;
            return newArray;
        }

        /// <summary>
        /// Reuses the vector-plus-scalar overload because addition is commutative, so its null
        /// check applies here too.
        /// </summary>
        public static UnsignedIntegerVector operator +(uint value, UnsignedIntegerVector vector)
        {
            return vector + value;
        }

        public static UnsignedIntegerVector operator -(UnsignedIntegerVector vector1, UnsignedIntegerVector vector2)
        {
            if (vector1 == null)
                throw new ArgumentNullException(nameof(vector1));
            if (vector2 == null)
                throw new ArgumentNullException(nameof(vector2));
            if (vector1.Length != vector2.Length)
                throw new ArithmeticException("Cannot add two vectors of different length.");

            var newArray = new uint[vector1.Length];
            // Unsigned subtraction cannot go negative: under the default unchecked context, 2 - 5
            // wraps to 4294967293.
            for (var index = 0; index < newArray.Length; index++) newArray[index] = vector1[index] - vector2[index];
            return newArray;
        }

        public static UnsignedIntegerVector operator -(UnsignedIntegerVector vector, uint value)
        {
            if (vector == null)
                throw new ArgumentNullException(nameof(vector));

            var newArray = new uint[vector.Length];
            for (var index = 0; index < newArray.Length; index++) newArray[index] = vector[index] - value;
            return newArray;
        }

        /// <summary>
        /// Not commutative, so the order is kept: each result element is value minus that element,
        /// e.g. 10 - [3,4] gives [7,6].
        /// </summary>
        public static UnsignedIntegerVector operator -(uint value, UnsignedIntegerVector vector)
        {
            if (vector == null)
                throw new ArgumentNullException(nameof(vector));

            var newArray = new uint[vector.Length];
            for (var index = 0; index < newArray.Length; index++) newArray[index] = value - vector[index];
            return newArray;
        }

        public static UnsignedIntegerVector operator *(UnsignedIntegerVector vector1, UnsignedIntegerVector vector2)
        {
            if (vector1 == null)
                throw new ArgumentNullException(nameof(vector1));
            if (vector2 == null)
                throw new ArgumentNullException(nameof(vector2));
            if (vector1.Length != vector2.Length)
                throw new ArithmeticException("Cannot add two vectors of different length.");

            var newArray = new uint[vector1.Length];
            // Multiplies element by element; products above uint.MaxValue wrap under the default
            // unchecked context.
            for (var index = 0; index < newArray.Length; index++) newArray[index] = vector1[index] * vector2[index];
            return newArray;
        }

        public static UnsignedIntegerVector operator *(UnsignedIntegerVector vector, uint value)
        {
            if (vector == null)
                throw new ArgumentNullException(nameof(vector));

            var newArray = new uint[vector.Length];
            for (var index = 0; index < newArray.Length; index++) newArray[index] = vector[index] * value;
            return newArray;
        }

        public static UnsignedIntegerVector operator *(uint value, UnsignedIntegerVector vector)
        {
            return vector * value;
        }

        public static UnsignedIntegerVector operator /(UnsignedIntegerVector vector1, UnsignedIntegerVector vector2)
        {
            if (vector1 == null)
                throw new ArgumentNullException(nameof(vector1));
            if (vector2 == null)
                throw new ArgumentNullException(nameof(vector2));
            if (vector1.Length != vector2.Length)
                throw new ArithmeticException("Cannot add two vectors of different length.");

            var newArray = new uint[vector1.Length];
            // Integer division drops the remainder (7 / 2 gives 3), and any zero element in
            // vector2 throws DivideByZeroException.
            for (var index = 0; index < newArray.Length; index++) newArray[index] = vector1[index] / vector2[index];
            return newArray;
        }

        public static UnsignedIntegerVector operator /(UnsignedIntegerVector vector, uint value)
        {
            if (vector == null)
                throw new ArgumentNullException(nameof(vector));

            var newArray = new uint[vector.Length];
            // A value of 0 throws DivideByZeroException once the vector has at least one element.
            for (var index = 0; index < newArray.Length; index++) newArray[index] = vector[index] / value;
            return newArray;
        }

        public static UnsignedIntegerVector operator /(uint value, UnsignedIntegerVector vector)
        {
            if (vector == null)
                throw new ArgumentNullException(nameof(vector));

            var newArray = new uint[vector.Length];
            // Divides the scalar by each element, e.g. 12 / [5,4] gives [2,3].
            for (var index = 0; index < newArray.Length; index++) newArray[index] = value / vector[index];
            return newArray;
        }

        /// <summary>
        /// Formats the elements as a comma-separated list in brackets with no spaces, e.g.
        /// [1,20,3].
        /// </summary>
        public override string Text
        {
            get
            {
                var stringValue = new StringBuilder();
                for (var index = 0; index < Length; index++)
                    if (index == 0)
                        stringValue.Append('[').Append(this[index]);
                    else
                        stringValue.AppendFormat(",{0}", this[index]);
                stringValue.Append(']');
                return stringValue.ToString();
            }
        }

        /// <summary>
        /// Adds a range of source into a range of this vector in place. For example, count 2 with
        /// destination 1 and source 0 gives this[1] += source[0] and this[2] += source[1].
        /// </summary>
        public override void Accumulate(int numberOfElements, int firstElementDestination, int firstElementSource,
            Vector<uint> source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (firstElementDestination >= Length)
                throw new ArgumentOutOfRangeException(nameof(firstElementDestination));
            if (firstElementSource >= source.Length)
                throw new ArgumentOutOfRangeException(nameof(firstElementSource));
            // Both ranges must end inside their own vectors; for Length 4, count 3 at offset 2
            // fails because 3 + 2 > 4.
            if (numberOfElements + firstElementDestination > Length ||
                numberOfElements + firstElementSource > source.Length)
                throw new ArgumentOutOfRangeException(nameof(numberOfElements));
            for (uint index = 0; index < numberOfElements; index++)
            {
                // The uint loop counter plus the int offset gives a long sum, so it is cast back
                // to int to index the vector.
                var thisIndex = (int) (index + firstElementDestination);
                this[thisIndex] = this[thisIndex] + source[(int) (index + firstElementSource)];
            }
        }

        /// <summary>
        /// Returns an independent copy. Its elements equal this vector's, but writes to either
        /// vector do not reach the other.
        /// </summary>
        public override Vector<uint> Clone()
        {
            var newArray = new uint[Length];
            // BlockCopy counts in bytes, so the length is multiplied by sizeof(uint), which is 4.
            Buffer.BlockCopy(Value, 0, newArray, 0, Length * sizeof(uint));
            return (UnsignedIntegerVector) newArray;
        }
    }
}
