using System;
using System.Numerics;
using System.Text;

namespace CYNORIA.FenleRel
{
    /// <summary>
    /// Provides mathematical operations on a one-dimensional vector of Complex numbers.
    /// </summary>
    public sealed class ComplexVector : Vector<Complex>
    {
        /// <summary>
        /// Returns the dot product of the given complex vectors.
        /// </summary>
        /// <param name="lhs">The left-had-side ComplexVector object.</param>
        /// <param name="rhs">The right-had-side ComplexVector object.</param>
        /// <returns>The dot product of the given vectors.</returns>
        public static Complex DotProduct(ComplexVector lhs, ComplexVector rhs)
        {
            // This is a plain sum of lhs[i] * rhs[i] with no conjugation, so it is not the
            // Hermitian inner product. Both vectors must have equal length.
            if ((object)lhs == null)
                throw new ArgumentNullException(nameof(lhs));

            if ((object)rhs == null)
                throw new ArgumentNullException(nameof(rhs));

            if (rhs.Length != lhs.Length)
                throw new ArgumentOutOfRangeException(nameof(rhs));

            var result = new Complex(0.0, 0.0);

            // For empty vectors the result stays zero.
            for (var i = 0; i < lhs.Length; i++)
                result += lhs[i] * rhs[i];

            return result;
        }

        /// <summary>
        /// Calculates the maximum difference in magnitude of elements of two Complex Vector objects.
        /// </summary>
        /// <param name="lhs">The lhs Complex Vector object.</param>
        /// <param name="rhs">The RHS Complex Vector Object.</param>
        /// <returns>A tuple containing the max magnitude of difference and its index. 
        /// If both vectors are same, function returns a Tuple(0,-1).
        /// The -1 represents the index.
        /// <exception cref="ArgumentNullException"><paramref name="lhs"/>, <paramref name="rhs"/></exception>
        /// <exception cref="ArgumentException"><paramref name="lhs"/>and <paramref name="rhs"/> needs to have the same length.</exception>
        /// </returns>
        public static Tuple<Complex, int> MaxDifference(ComplexVector lhs, ComplexVector rhs)
        {
            if ((object)lhs == null)
                throw new ArgumentNullException(nameof(lhs));

            if ((object)rhs == null)
                throw new ArgumentNullException(nameof(rhs));

            if (lhs.Length != rhs.Length)
                throw new ArgumentException("The length of both vectors must be the same.");

            // When no element differs, including for empty vectors, the result is a magnitude of 0
            // with index -1.
            var indexofmax = -1;
            var max = 0.0;
            for (var i = 0; i < lhs.Length; i++)
            {
                var diff = Complex.Abs(lhs[i] - rhs[i]);
                // The strict comparison keeps the first index when several differences tie.
                if (diff > max)
                {
                    max = diff;
                    indexofmax = i;
                }
            }
            // The magnitude is returned as a Complex with a zero imaginary part.
            return new Tuple<Complex, int>((Complex) max,indexofmax);
        }

        /// <summary>
        /// Determines whether the specified <see cref="ComplexVector" /> is equal to this instance.
        /// </summary>
        /// <param name="other">The Complex vector object to compare with this object.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="ComplexVector" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException"></exception>
        protected bool Equals(ComplexVector other)
        {
            // Elements are compared exactly, with no tolerance. A null argument throws here rather
            // than returning false.
            if ((object)other == null)
                throw new ArgumentNullException(nameof(other));

            if (Length != other.Length)
                return false;

            for (var i = 0; i < Length; i++)
            {
                if (this[i] != other[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(Object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // Only an object of exactly the same runtime type can be equal.
            if (obj.GetType() != GetType())
                return false;

            return Equals((ComplexVector) obj);
        }

        /// <summary>
        /// Returns a hash code for the Complex vector object.
        /// </summary>
        /// <returns>
        /// A hash code for the Complex vector object.
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 17;
                for (var i = 0; i < Length; i++)
                    hash = hash * 31 + this[i].GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ComplexVector"/> class.
        /// </summary>
        /// <param name="length">The length of the underlying data array.</param>
        public ComplexVector(Int32 length) : base(Allocate(length))
        {
            // Each slot is explicitly set to the zero Complex value.
            for (var i = 0; i < length; i++)
            {
                Value[i] = new Complex();
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ComplexVector"/> class.
        /// </summary>
        /// <param name="array">The array of elements in the vector.</param>
        private ComplexVector(Complex[] array) : base(array)
        {

        }



        /// <summary>
        /// Gets a value indicating whether all elements in the vector are 0.
        /// </summary>
        public Boolean IsZero
        {
            get
            {
                for (var i = 0; i < Length; i++)
                {
                    var complex = this[i];
                    // double.Epsilon is the smallest positive double, so only exact zeros and
                    // subnormal values count as zero.
                    if (Math.Abs(complex.Real) > double.Epsilon || Math.Abs(complex.Imaginary) > double.Epsilon)
                        return false;
                }

                return true;
            }
        }
        /// <summary>
        /// Returns a new vector with every imaginary part negated. This vector is not changed.
        /// </summary>
        public ComplexVector ConjugateVector {
            get {
                var conjugate = new ComplexVector(Length);

                for (var i = 0; i < Length; i++)
                {
                    conjugate[i] = new Complex(this[i].Real, -1 * this[i].Imaginary);
                }

                return conjugate;
            }
        }

        /// <summary>
        /// Produces a 1-by-Length matrix that holds the elements as its single row.
        /// </summary>
        public ComplexMatrix TransposedMatrix {
            get {
                var transmatrix = new ComplexMatrix(1,Length);
                for (var i = 0; i < Length; i++)
                {
                    transmatrix[0,i] = this[i];
                }
                return transmatrix;
            }
        }


        /// <summary>
        /// Returns the string representation of this instance.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        public override String Text
        {
            get
            {
                // The format is "[a,b,c]" with no spaces, using the default formatting of Complex.
                var builder = new StringBuilder();

                for (var i = 0; i < Length; i++)
                {
                    if (i == 0)
                        builder.Append('[').Append(this[i]);
                    else
                        builder.AppendFormat(",{0}", this[i]);
                }

                builder.Append(']');

                return builder.ToString();
            }
        }

        /// <summary>
        /// Adds the given number of source elements to the corresponding elements of this vector.
        /// </summary>
        /// <param name="numberOfElements">The number of elements to accumulate.</param>
        /// <param name="firstElementDestination">The first destination element.</param>
        /// <param name="firstElementSource">The first source element.</param>
        /// <param name="source">The source vector.</param>
        public override void Accumulate(Int32 numberOfElements, Int32 firstElementDestination, Int32 firstElementSource, Vector<Complex> source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            // The destination and source ranges must both fit within their vectors, and
            // numberOfElements elements are added in place.
            if (firstElementDestination >= Length)
                throw new ArgumentOutOfRangeException(nameof(firstElementDestination));

            if (firstElementSource >= source.Length)
                throw new ArgumentOutOfRangeException(nameof(firstElementSource));

            if (numberOfElements + firstElementDestination > Length || numberOfElements + firstElementSource > source.Length)
                throw new ArgumentOutOfRangeException(nameof(numberOfElements));

            // The loop counter is unsigned, so the sums are cast back to Int32 for indexing.
            for (var i = 0U; i < numberOfElements; i++)
            {
                var destinationIndex = (Int32) (i + firstElementDestination);
                // Only this vector is modified, and the source is only read.
                this[destinationIndex] = this[destinationIndex] + source[(Int32) (i + firstElementSource)];
            }
        }

        /// <summary>
        /// Converts the given array to a ComplexVector instance
        /// </summary>
        /// <param name="array">The array to convert</param>
        public static implicit operator ComplexVector(Complex[] array)
        {
            // The implicit conversion wraps the caller's array.
            return new ComplexVector(array);
        }


        /// <summary>
        /// Defines the AND '&amp;' operation of two Complex vectors element-wise. 
        /// AND is casted to an integer vector for operation,
        /// then inserted in to a temporary Complex vector which is then returned.
        /// </summary>
        /// <param name="vector1">The first Complx vector Object</param>
        /// <param name="vector2">The second Complex vector Object to and with.</param>
        /// <returns>The result of ANDing two Complex vectors element-wise.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArithmeticException">
        ///     Cannot and two vectors of different length. AND two Complex vectors element-wise
        /// </exception>
        public static ComplexVector operator &(ComplexVector vector1, ComplexVector vector2)
        {
            if ((object)vector1 == null)
                throw new ArgumentNullException(nameof(vector1));

            if ((object)vector2 == null)
                throw new ArgumentNullException(nameof(vector2));

            if (vector1.Length != vector2.Length)
                throw new ArithmeticException("Cannot add two vectors of different length.");

            var values = new ComplexVector(vector1.Length);

            for (var i = 0; i < vector1.Length; i++)
            {
                // Only the truncated real parts are ANDed, and the imaginary parts are dropped.
                // Example: 7.8 & 2.1 becomes 7 & 2, which is 2.
                values[i] = (int)vector1[i].Real & (int)vector2[i].Real;
            }

            return values;
        }
        /// <summary>
        /// Defines the AND '&amp;' operation of a Complex vector with a double value element-wise.
        /// This operator calls the <see cref="&amp;(CYNORIA.FenleRel.ComplexVector, int)"/>
        /// </summary>
        /// <param name="vector1">The Complex vector Object</param>
        /// <param name="value">The double value to AND with.</param>
        /// <returns>The result of ANDing a Complex vector with a double value element-wise.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static ComplexVector operator &(ComplexVector vector1, double value)
        {
            // The double is truncated toward zero to an int first.
            return vector1 & (int) value;
        }
        /// <summary>
        /// Defines the AND '&amp;' operation of a Complex vector with a 32-bit integer value element-wise. 
        /// The real part of each element is casted to an integer before the operation is carried out, and the result is then casted back to Complex.
        /// </summary>
        /// <param name="vector1">The Complex vector Object</param>
        /// <param name="value">The 32-bit integer value to AND with.</param>
        /// <returns>The result of ANDing a Complex vector with a 32-bit integer element-wise.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static ComplexVector operator &(ComplexVector vector1, int value)
        {
            if ((object)vector1 == null) 
                throw new ArgumentNullException(nameof(vector1));

            var values = new ComplexVector(vector1.Length);

            for (var i = 0; i < vector1.Length; i++)
            {
                // The real part is truncated to an int and ANDed with the value. The result has a
                // zero imaginary part.
                values[i] = (int)vector1[i].Real & value;
            }

            return values;
        }

        /// <summary>
        /// Defines the Addition '+' operation of two vectors element-wise.
        /// </summary>
        /// <param name="vector1">The first vector Object</param>
        /// <param name="vector2">The second vector Object to add with.</param>
        /// <returns>The result of adding two Complex vectors element-wise.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArithmeticException">
        ///     Cannot add two vectors of different length. Add two Complex vectors element-wise
        /// </exception>
        public static ComplexVector operator +(ComplexVector vector1, ComplexVector vector2)
        {
            if ((object)vector1 == null)
                throw new ArgumentNullException(nameof(vector1));

            if ((object)vector2 == null)
                throw new ArgumentNullException(nameof(vector2));

            if (vector1.Length != vector2.Length)
                throw new ArithmeticException("Cannot add two vectors of different length.");

            // Every element-wise operator builds a new array, so neither operand is changed.
            var values = new Complex[vector1.Length];

            for (var i = 0; i < values.Length; i++)
            {
                values[i] = vector1[i] + vector2[i];
            }

            return new ComplexVector(values);
        }
        /// <summary>
        /// Defines the Addition '+' operation of a Complex vector with a Complex value element-wise.
        /// </summary>
        /// <param name="vector">The vector Object</param>
        /// <param name="value">The Complex value to add to.</param>
        /// <returns>The result of adding a Complex vector with a Complex value element-wise.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static ComplexVector operator +(ComplexVector vector, Complex value)
        {
            if ((object)vector == null)
                throw new ArgumentNullException(nameof(vector));

            var values = new Complex[vector.Length];

            for (var i = 0; i < values.Length; i++)
            {
                values[i] = vector[i] + value;
            }

            return new ComplexVector(values);
        }
        /// <summary>
        /// Defines the Addition '+' operation of a Complex vector with a double value element-wise.
        /// Double is type casted to Complex before operation is carried out.
        /// </summary>
        /// <param name="vector">The Complex vector Object</param>
        /// <param name="value">The double value to add to.</param>
        /// <returns>The result of adding a Complex vector with a double value element-wise.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static ComplexVector operator +(ComplexVector vector, double value)
        {
            if ((object)vector == null)
                throw new ArgumentNullException(nameof(vector));

            var values = new Complex[vector.Length];

            for (var i = 0; i < values.Length; i++)
            {
                // The double is promoted to a Complex with a zero imaginary part.
                values[i] = vector[i] + value;
            }

            return new ComplexVector(values);
        }

        /// <summary>
        /// Defines the Addition '+' operation of a Complex value with a Complex vector element-wise.
        /// </summary>
        /// <param name="value">The Complex value</param>
        /// <param name="vector">The Complex vector.</param>
        /// <returns>The result of adding a Complex value with a Complex vector element-wise.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static ComplexVector operator +(Complex value, ComplexVector vector)
        {
            if ((object)vector == null)
                throw new ArgumentNullException(nameof(vector));

            var values = new Complex[vector.Length];

            for (var i = 0; i < values.Length; i++)
            {
                values[i] = value + vector[i];
            }

            return new ComplexVector(values);
        }
        /// <summary>
        /// Defines the Addition '+' operation of a double value with a Complex vector element-wise.
        /// This operator calls <see cref="+(CYNORIA.FenleRel.ComplexVector, double)"/>operator.
        /// </summary>
        /// <param name="value">The double value to add</param>
        /// <param name="vector">The Complex vector.</param>
        /// <returns>The result of adding a double value with a Complex vector element-wise.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static ComplexVector operator +(double value, ComplexVector vector)
        {
            if ((object)vector == null)
                throw new ArgumentNullException(nameof(vector));

            return vector + value;
        }


        /// <summary>
        /// Defines the Subtraction '-' operation of two vectors element-wise.
        /// </summary>
        /// <param name="vector1">The first vector Object</param>
        /// <param name="vector2">The second vector Object to subtract with.</param>
        /// <returns>The result of subtracting two vectors element-wise.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArithmeticException">
        ///     Cannot subtract two vectors of different length. Subtract two Complex vectors element-wise
        /// </exception>
        public static ComplexVector operator -(ComplexVector vector1, ComplexVector vector2)
        {
            if ((object)vector1 == null)
                throw new ArgumentNullException(nameof(vector1));

            if ((object)vector2 == null)
                throw new ArgumentNullException(nameof(vector2));

            if (vector1.Length != vector2.Length)
                throw new ArithmeticException("Cannot add two vectors of different length.");

            var values = new Complex[vector1.Length];

            for (var i = 0; i < values.Length; i++)
            {
                values[i] = vector1[i] - vector2[i];
            }

            return new ComplexVector(values);
        }
        /// <summary>
        /// Defines the Subtract '-' operation of a Complex vector with a Complex value element-wise.
        /// </summary>
        /// <param name="vector">The vector Object</param>
        /// <param name="value">The Complex value to subtract with.</param>
        /// <returns>The result of subtracting a Complex vector with a Complex value element-wise.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static ComplexVector operator -(ComplexVector vector, Complex value)
        {
            if ((object)vector == null)
                throw new ArgumentNullException(nameof(vector));

            var values = new Complex[vector.Length];

            for (var i = 0; i < values.Length; i++)
            {
                values[i] = vector[i] - value;
            }

            return new ComplexVector(values);
        }
        /// <summary>
        /// Defines the Subtraction '-' operation of a Complex vector with a double value element-wise.
        /// Double is casted to Complex before operation is carried out.
        /// </summary>
        /// <param name="vector">The Complex vector Object</param>
        /// <param name="value">The double value to subtract with.</param>
        /// <returns>The result of subtracting a Complex vector and a double value element-wise.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static ComplexVector operator -(ComplexVector vector, double value)
        {
            if ((object)vector == null)
                throw new ArgumentNullException(nameof(vector));

            var values = new Complex[vector.Length];

            for (var i = 0; i < values.Length; i++)
            {
                values[i] = vector[i] - value;
            }

            return new ComplexVector(values);
        }
        /// <summary>
        /// Defines the Subtract '-' operation of a Complex value with a Complex vector element-wise.
        /// </summary>
        /// <param name="value">The Complex value</param>
        /// <param name="vector">The Complex vector.</param>
        /// <returns>The result of subtracting a Complex value with a Complex vector element-wise.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static ComplexVector operator -(Complex value, ComplexVector vector)
        {
            if ((object)vector == null)
                throw new ArgumentNullException(nameof(vector));

            var values = new Complex[vector.Length];

            for (var i = 0; i < values.Length; i++)
            {
                values[i] = value - vector[i];
            }

            return new ComplexVector(values);
        }
        /// <summary>
        /// Defines the Subtraction '-' operation of a double value with a Complex vector element-wise.
        /// Double is casted to Complex before operation is carried out.
        /// </summary>
        /// <param name="value">The double value</param>
        /// <param name="vector">The Complex vector.</param>
        /// <returns>The result of subtracting a double value with a Complex vector element-wise.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static ComplexVector operator -(double value, ComplexVector vector)
        {
            if ((object)vector == null)
                throw new ArgumentNullException(nameof(vector));

            var values = new Complex[vector.Length];

            for (var i = 0; i < values.Length; i++)
            {
                values[i] = value - vector[i];
            }

            return new ComplexVector(values);
        }


        /// <summary>
        /// Defines the Multiplication '*' operation of two vectors element-wise.
        /// </summary>
        /// <param name="vector1">The first vector Object</param>
        /// <param name="vector2">The second vector Object to multiply with.</param>
        /// <returns>The result of multiplying two Complex vectors element-wise.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArithmeticException">
        ///     Cannot multiply two vectors of different length. Multiply two vectors element-wise
        /// </exception>
        public static ComplexVector operator *(ComplexVector vector1, ComplexVector vector2)
        {
            if ((object)vector1 == null)
                throw new ArgumentNullException(nameof(vector1));

            if ((object)vector2 == null)
                throw new ArgumentNullException(nameof(vector2));

            if (vector1.Length != vector2.Length)
                throw new ArithmeticException("Cannot multiply two vectors of different length.");

            var values = new Complex[vector1.Length];

            for (var i = 0; i < values.Length; i++)
            {
                values[i] = vector1[i] * vector2[i];
            }

            return new ComplexVector(values);
        }
        /// <summary>
        /// Defines the Multiplication '*' operation of a Complex vector with a Complex value element-wise.
        /// </summary>
        /// <param name="vector">The vector Object</param>
        /// <param name="value">The Complex value to multiply with.</param>
        /// <returns>The result of multiplying a Complex vector with a Complex value element-wise.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static ComplexVector operator *(ComplexVector vector, Complex value)
        {
            if ((object)vector == null)
                throw new ArgumentNullException(nameof(vector));

            var values = new Complex[vector.Length];

            for (var i = 0; i < values.Length; i++)
            {
                values[i] = vector[i] * value;
            }

            return new ComplexVector(values);
        }
        /// <summary>
        /// Defines the Multiplication '*' operation of a Complex vector with a double valu element-wise.
        /// Double is casted to Complex before operation is carried out.
        /// </summary>
        /// <param name="vector">The Complex vector Object</param>
        /// <param name="value">The double value to multiply with.</param>
        /// <returns>The result of multiplying a Complex vector with a double value element-wise.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static ComplexVector operator *(ComplexVector vector, double value)
        {
            if ((object)vector == null)
                throw new ArgumentNullException(nameof(vector));

            var values = new Complex[vector.Length];

            for (var i = 0; i < values.Length; i++)
            {
                values[i] = vector[i] * value;
            }

            return new ComplexVector(values);
        }

        /// <summary>
        /// Defines the Multiplication '*' operation of a Complex value with a Complex vector element-wise.
        /// </summary>
        /// <param name="value">The Complex value</param>
        /// <param name="vector">The Complex vector.</param>
        /// <returns>The result of multiplying a Complex value with a Complex vector element-wise.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static ComplexVector operator *(Complex value, ComplexVector vector)
        {
            if ((object)vector == null)
                throw new ArgumentNullException(nameof(vector));

            return vector * value;
        }
        /// <summary>
        /// Defines the Multiplication '*' operation of a double value with a Complex vector element-wise.
        /// This is equivalent to calling the <see cref="*(CYNORIA.FenleRel.ComplexVector, double)"/> operator.
        /// </summary>
        /// <param name="value">The double value</param>
        /// <param name="vector">The Complex vector.</param>
        /// <returns>The result of multiplying a double value with a Complex vector element-wise.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static ComplexVector operator *(double value, ComplexVector vector)
        {
            if ((object)vector == null)
                throw new ArgumentNullException(nameof(vector));

            return vector * value;
        }


        /// <summary>
        /// Defines the Division '/' operation of two vectors element-wise.
        /// </summary>
        /// <param name="vector1">The first vector Object</param>
        /// <param name="vector2">The second vector Object to divide with.</param>
        /// <returns>The result of Dividing two vectors element-wise.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArithmeticException">
        ///     Cannot divide two vectors of different length. Divide two vectors element-wise
        /// </exception>
        public static ComplexVector operator /(ComplexVector vector1, ComplexVector vector2)
        {
            if ((object)vector1 == null)
                throw new ArgumentNullException(nameof(vector1));

            if ((object)vector2 == null)
                throw new ArgumentNullException(nameof(vector2));

            if (vector1.Length != vector2.Length)
                throw new ArithmeticException("Cannot add two vectors of different length.");

            var values = new Complex[vector1.Length];

            for (var i = 0; i < values.Length; i++)
            {
                // Element-wise division follows System.Numerics rules when a divisor is zero.
                values[i] = vector1[i] / vector2[i];
            }

            return new ComplexVector(values);
        }
        /// <summary>
        /// Defines the Divison '/' operation of a Complex vector with a Complex value element-wise.
        /// </summary>
        /// <param name="vector">The vector Object</param>
        /// <param name="value">The Complex value to divide with.</param>
        /// <returns>The result of dividing a Complex vector with a Complex value element-wise.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static ComplexVector operator /(ComplexVector vector, Complex value)
        {
            if ((object)vector == null)
                throw new ArgumentNullException(nameof(vector));

            var values = new Complex[vector.Length];

            for (var i = 0; i < values.Length; i++)
            {
                values[i] = vector[i] / value;
            }

            return new ComplexVector(values);
        }
        /// <summary>
        /// Defines the Division '/' operation of a Complex vector with a double value element-wise.
        /// Double is casted to Complex before operation is carried out.
        /// </summary>
        /// <param name="vector">The Complex vector Object</param>
        /// <param name="value">The double value to divide with.</param>
        /// <returns>The result of dividing a Complex vector with a double value element-wise.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static ComplexVector operator /(ComplexVector vector, double value)
        {
            if ((object)vector == null)
                throw new ArgumentNullException(nameof(vector));

            var values = new Complex[vector.Length];

            for (var i = 0; i < values.Length; i++)
            {
                values[i] = vector[i] / value;
            }

            return new ComplexVector(values);
        }

        /// <summary>
        /// Defines the Division '/' operation of a Complex value with a Complex vector element-wise.
        /// </summary>
        /// <param name="value">The Complex value</param>
        /// <param name="vector">The Complex vector.</param>
        /// <returns>The result of dividing a Complex value with a Complex vector element-wise.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static ComplexVector operator /(Complex value, ComplexVector vector)
        {
            if ((object)vector == null)
                throw new ArgumentNullException(nameof(vector));

            var values = new Complex[vector.Length];

            for (var i = 0; i < values.Length; i++)
            {
                values[i] = value / vector[i];
            }

            return new ComplexVector(values);
        }
        /// <summary>
        /// Defines the Division '/' operation of a double value with a Complex vector element-wise.
        /// Double is casted to Complex before operation is carried out.
        /// </summary>
        /// <param name="value">The double value</param>
        /// <param name="vector">The Complex vector.</param>
        /// <returns>The result of dividing a double value with a Complex vector element-wise.</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static ComplexVector operator /(double value, ComplexVector vector)
        {
            if ((object)vector == null)
                throw new ArgumentNullException(nameof(vector));

            var values = new Complex[vector.Length];

            for (var i = 0; i < values.Length; i++)
            {
                values[i] = value / vector[i];
            }

            return new ComplexVector(values);
        }


        /// <summary>
        /// Converts the given real vector to a Complex vector.
        /// </summary>
        /// <param name="doubleVector">The DoubleVector object to convert.</param>
        public static explicit operator ComplexVector(DoubleVector doubleVector)
        {
            if ((object)doubleVector == null)
                throw new ArgumentNullException(nameof(doubleVector));

            var values = new Complex[doubleVector.Length];

            for (var i = 0; i < values.Length; i++)
            {
                // Each real element gets a zero imaginary part.
                values[i] = new Complex(doubleVector[i], 0);
            }
            return (ComplexVector)values;
        }

        /// <summary>
        /// Converts the given real array to a Complex vector.
        /// </summary>
        /// <param name="doubleArray">The Double array to convert.</param>
        public static explicit operator ComplexVector(Double[] doubleArray)
        {
            if (doubleArray == null)
                throw new ArgumentNullException(nameof(doubleArray));

            var values = new Complex[doubleArray.Length];

            for (var i = 0; i < values.Length; i++)
            {
                values[i] = new Complex(doubleArray[i],0);
            }
            return (ComplexVector)values;
        }

        /// <summary>
        /// Converts the given Complex vector to a real vector.
        /// </summary>
        /// <param name="complexVector">The Complex vector object to convert.</param>
        public static explicit operator DoubleVector(ComplexVector complexVector)
        {
            if ((object)complexVector == null)
                throw new ArgumentNullException(nameof(complexVector));

            var values = new double[complexVector.Length];

            for (var i = 0; i < values.Length; i++)
            {
                // Only real parts are kept, and imaginary parts are discarded.
                values[i] = complexVector[i].Real;
            }
            return (DoubleVector)values;
        }
        /// <summary>
        /// Defines the equality( =) between two complex vectors.
        /// </summary>
        /// <param name="lhs">The left hand vector.</param>
        /// <param name="rhs">The right hand side vector.</param>
        /// <returns>
        ///   <c>true</c> if lengths of vectors are equal and elements are corresponding equal; otherwise, <c>false</c>.
        /// </returns>
        public static bool operator ==(ComplexVector lhs, ComplexVector rhs)
        {
            // Two null sides are equal, and a null side never equals a non-null vector.
            if ((object)lhs == null)
                return (object)rhs == null;

            if ((object)rhs == null)
                return false;

            if (lhs.Length != rhs.Length)
                return false;

            for (var i = 0; i < lhs.Length; i++)
            {
                if (lhs[i] != rhs[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Defines the NOT Equal(!=) operation between two complex vectors.
        /// </summary>
        /// <param name="lhs">The left hand vector.</param>
        /// <param name="rhs">The right hand side vector.</param>
        /// <returns>
        ///   TRUE if lengths of vectors are not equal or elements are not corresponding equal; otherwise, FALSE.
        /// </returns>
        public static bool operator !=(ComplexVector lhs, ComplexVector rhs)
        {
            // Two null sides are equal, and a null side always differs from a non-null vector.
            if ((object)lhs == null)
                return (object)rhs != null;

            if ((object)rhs == null)
                return true;

            if (lhs.Length != rhs.Length)
                return true;

            for (var i = 0; i < lhs.Length; i++)
            {
                if (lhs[i] != rhs[i])
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Creates and returns a new instance that is a clone of this instance
        /// </summary>
        /// <returns>A clone of this instance</returns>
        public override Vector<Complex> Clone()
        {
            // The element values are copied into a new array, so the clone does not share storage
            // with this vector.
            var clone = new Complex[Length];

            for (var i = 0; i < clone.Length; i++)
            {
                clone[i] = this[i];
            }

            return (ComplexVector)clone;
        }
    }
}
