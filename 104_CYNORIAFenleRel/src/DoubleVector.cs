/*
 * A vector of doubles built on Vector<double>, with dot product, element-wise arithmetic against
 * another vector or a scalar, bitwise AND on truncated values, a max-difference search, in-place
 * accumulation, cloning and a bracketed text form. The binary operators check for null and equal
 * length, fill a new double array and return it as a DoubleVector, through either the private
 * array constructor or the implicit conversion. Among the members here, only Accumulate writes
 * into this vector. Comparison comes in two strengths: == and != allow DiffEpsilon per element,
 * while Equals allows only SmallEpsilon. Dividing by a vector or by a scalar replaces a zero
 * divisor with SmallEpsilon, but dividing a scalar by the vector does not.
 */
using System;
using System.Linq;
using System.Text;
using JetBrains.Annotations;

namespace CYNORIA.FenleRel
{
    public sealed class DoubleVector : Vector<double>
    {
        /// <summary>
        /// The smallest positive double, a subnormal. It is the tolerance in Equals and the value
        /// put in place of a zero divisor in division.
        /// </summary>
        private const double SmallEpsilon = 5e-324;
        /// <summary>
        /// Per-element tolerance for ==, != and IsZero, so 1.0 and 1.000005 compare equal under ==.
        /// </summary>
        private const double DiffEpsilon = 0.00001;

        #region Factory Methods & Computational Methods

        /// <summary>
        /// Multiplies the elements pairwise by index and sums them: [1,2]·[3,4] = 1·3 + 2·4 = 11.
        /// Two empty vectors give 0.
        /// </summary>
        public static double DotProduct([NotNull] DoubleVector lhs, [NotNull] DoubleVector rhs)
        {
            if (lhs == null)
                throw new ArgumentNullException("lhs");
            if (rhs == null)
                throw new ArgumentNullException("rhs");
            if (rhs.Length != lhs.Length)
                throw new ArgumentOutOfRangeException("rhs");

            return lhs.Select((t, i) => t*rhs[i]).Sum();
        } 
        #endregion

        #region Properties

        /// <summary>
        /// Lays the vector out as a single-row matrix of 1 × Length, with element i placed at [0,
        /// i].
        /// </summary>
        public DoubleMatrix TransposedMatrix
        {
            get
            {
                // transpose
                var ret = new DoubleMatrix(1, Length);

                for (var i = 0; i < Length; i++)
                    ret[0, i] = this[i];

                return ret;
            }
        }

        /// <summary>
        /// Returns the largest absolute element difference and its index. The index stays 0 when
        /// element 0 holds the maximum, because the loop starts at 1 and only a strictly greater
        /// difference moves it. An empty vector fails at the [0] read.
        /// </summary>
        [CanBeNull]
        public static Tuple<double, int> MaxDifference([NotNull] DoubleVector lhs, [NotNull] DoubleVector rhs)
        {
            if (ReferenceEquals(lhs, null))
                throw new ArgumentNullException("lhs");
            if (ReferenceEquals(rhs, null))
                throw new ArgumentNullException("rhs");
            if (lhs.Length != rhs.Length)
                throw new ArgumentException("The length of both vectors must be the same.");

            var index = 0;
            double maxValue = Math.Abs(lhs[0] - rhs[0]);

            for (var i = 1; i < lhs.Length; i++)
            {
                var diff = Math.Abs(lhs[i] - rhs[i]);
                if (diff > maxValue)
                {
                    maxValue = diff;
                    index = i;
                }
            }

            return new Tuple<double, int>(maxValue, index);
        } 
        #endregion

        #region Comparison Members

        /// <summary>
        /// Near-exact comparison: any element difference above SmallEpsilon fails, so a difference
        /// of 0.000001 makes the vectors unequal here even though == accepts it. Returns false at
        /// the first mismatch.
        /// </summary>
        private bool Equals(DoubleVector other)
        {
            if (ReferenceEquals(other, null))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            if (Length != other.Length)
                return false;

            for (var i = 0; i < Length; i++)
                if (Math.Abs(this[i] - other[i]) > SmallEpsilon)
                    return false;

            return true;
        }

        /// <summary>
        /// Only DoubleVector instances can be equal; another kind of Vector&lt;double&gt; never is.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            return ReferenceEquals(this, obj) || (obj is DoubleVector && Equals((DoubleVector) obj));
        }

        public override int GetHashCode()
        {
            // An empty vector hashes the same as double.NaN.
            if (Length == 0)
                return double.NaN.GetHashCode();

            var ret = this[0].GetHashCode();
            for (var i = 1; i < Length; i++)
                ret ^= this[1].GetHashCode();
            return ret;
        }
        #endregion

        #region Constructors

        public DoubleVector(int length)
			: base(Allocate(length))
		{
		}

        /// <summary>
        /// Only a value whose magnitude is above DiffEpsilon counts as non-zero. An empty vector
        /// reports zero.
        /// </summary>
        public bool IsZero
        {
            get
            {
                for (var i = 0; i < Length; i++)
                    if (Math.Abs(this[i]) > DiffEpsilon)
                        return false;
                return true;
            }
        }

        #endregion

        #region Implicit Conversion Operator

        private DoubleVector(double[] array)
            : base(array)
        {
        }

        /// <summary>
        /// Lets a double[] be returned where a DoubleVector is expected, as the &amp; operators do,
        /// by wrapping the array through the private constructor.
        /// </summary>
        public static implicit operator DoubleVector(double[] array)
        {
            return new DoubleVector(array);
        } 

        #endregion

        #region Arithmetic Operators (+,-,*,/)

        #region Comparison Operators

        /// <summary>
        /// Either operand being null gives false, unless both are null. Elements may differ by
        /// up to DiffEpsilon.
        /// </summary>
        public static bool operator ==(DoubleVector vector1, DoubleVector vector2)
        {
            if (ReferenceEquals(vector1, vector2))
                return true;
            if (ReferenceEquals(vector1, null) || ReferenceEquals(vector2, null))
                return false;
            if (vector1.Length != vector2.Length)
                return false;

            var ret = true;
            for (var i = 0; i < vector1.Value.Count(); i++)
            {
                if (Math.Abs(vector1[i] - vector2[i]) > DiffEpsilon)
                {
                    ret = false;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Mirror of ==: a length mismatch, exactly one null operand, or any element differing by
        /// more than DiffEpsilon gives true. Two nulls give false.
        /// </summary>
        public static bool operator !=(DoubleVector vector1, DoubleVector vector2)
        {
            if (ReferenceEquals(vector1, vector2))
                return false;
            if (ReferenceEquals(vector1, null) || ReferenceEquals(vector2, null))
                return true;
            if (vector1.Length != vector2.Length)
                return true;

            var ret = false;
            for (var i = 0; i < vector1.Value.Count(); i++)
            {
                if (Math.Abs(vector1[i] - vector2[i]) > DiffEpsilon)
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        #endregion

        #region And Operators

        /// <summary>
        /// Truncates each pair toward zero to int and ANDs them, so [5.7, 12] &amp; [3.2, 10] gives
        /// [5 &amp; 3, 12 &amp; 10] = [1, 8].
        /// </summary>
        public static DoubleVector operator &(DoubleVector vector1, DoubleVector vector2)
        {
            if (ReferenceEquals(vector1, null))
                throw new ArgumentNullException("vector1");
            if (ReferenceEquals(vector2, null))
                throw new ArgumentNullException("vector2");
            if (vector1.Length != vector2.Length)
                throw new ArithmeticException("Cannot add two vectors of different length.");

            var ret = new double[vector1.Length];
            for (var i = 0; i < vector1.Length; i++)
            {
                ret[i] = ((int)vector1[i]) & ((int)vector2[i]);
            }
            return ret;
        }

        /// <summary>
        /// The scalar is truncated before the AND, so &amp; 3.9 behaves as &amp; 3.
        /// </summary>
        public static DoubleVector operator &(DoubleVector vector1, double value)
        {
            return vector1 & ((int)value);
        }

        /// <summary>
        /// Applies one int mask to every truncated element. For example, [7.5, 2] &amp; 6 gives [6,
        /// 2].
        /// </summary>
        public static DoubleVector operator &(DoubleVector vector1, int value)
        {
            if (ReferenceEquals(vector1, null))
                throw new ArgumentNullException("vector1");

            var ret = new double[vector1.Length];
            for (var i = 0; i < vector1.Length; i++)
            {
                ret[i] = ((int)vector1[i]) & value;
            }
            return ret;
        }
        #endregion

        #region Addition Operators
        /// <summary>
        /// Element-wise sum into a new array. Lengths must match or ArithmeticException is thrown.
        /// </summary>
        [NotNull]
        public static DoubleVector operator +([NotNull] DoubleVector vector1, [NotNull] DoubleVector vector2)
        {
            if (ReferenceEquals(vector1, null))
                throw new ArgumentNullException("vector1");
            if (ReferenceEquals(vector2, null))
                throw new ArgumentNullException("vector2");
            if (vector1.Length != vector2.Length)
                throw new ArithmeticException("Cannot add two vectors of different length.");

            var ret = new double[vector1.Length];
            for (var i = 0; i < ret.Length; i++)
            {
                ret[i] = vector1[i] + vector2[i];
            }
            return new DoubleVector(ret);
        }

        /// <summary>
        /// Adds value to every element. An empty vector yields an empty result.
        /// </summary>
        [NotNull]
        public static DoubleVector operator +([NotNull] DoubleVector vector, double value)
        {
            if (ReferenceEquals(vector, null))
                throw new ArgumentNullException("vector");

            var ret = new double[vector.Length];
            for (var i = 0; i < ret.Length; i++)
            {
                ret[i] = vector[i] + value;
            }
            return new DoubleVector(ret);
        }

        /// <summary>
        /// Addition is commutative, so the scalar-first form delegates.
        /// </summary>
        [NotNull]
        public static DoubleVector operator +(double value, [NotNull] DoubleVector vector)
        {
            return vector + value;
        }

        #endregion

        #region Subtraction Operators


        /// <summary>
        /// Element-wise vector1 - vector2, so [5,3] - [1,1] gives [4,2].
        /// </summary>
        [NotNull]
        public static DoubleVector operator -([NotNull] DoubleVector vector1, [NotNull] DoubleVector vector2)
        {
            if (ReferenceEquals(vector1, null))
                throw new ArgumentNullException("vector1");
            if (ReferenceEquals(vector2, null))
                throw new ArgumentNullException("vector2");
            if (vector1.Length != vector2.Length)
                throw new ArithmeticException("Cannot add two vectors of different length.");

            var ret = new double[vector1.Length];
            for (var i = 0; i < ret.Length; i++)
            {
                ret[i] = vector1[i] - vector2[i];
            }
            return new DoubleVector(ret);
        }
        /// <summary>
        /// Subtracts value from each element.
        /// </summary>
        [NotNull]
        public static DoubleVector operator -([NotNull] DoubleVector vector, double value)
        {
            if (ReferenceEquals(vector, null))
                throw new ArgumentNullException("vector");

            var ret = new double[vector.Length];
            for (var i = 0; i < ret.Length; i++)
            {
                ret[i] = vector[i] - value;
            }
            return new DoubleVector(ret);
        }

        /// <summary>
        /// Computes value - element, so 10 - [3, 4] gives [7, 6]. It cannot delegate because
        /// subtraction is not commutative.
        /// </summary>
        [NotNull]
        public static DoubleVector operator -(double value, [NotNull] DoubleVector vector)
        {
            if (ReferenceEquals(vector, null))
                throw new ArgumentNullException("vector");
            var ret = new double[vector.Length];
            for (var i = 0; i < ret.Length; i++)
            {
                ret[i] = value - vector[i];
            }
            return new DoubleVector(ret);
        }


        #endregion

        #region Multiplication Operators


        #region Vector / Vector
        /// <summary>
        /// Element-wise (Hadamard) product, not a dot product: [1,2] * [3,4] gives [3,8].
        /// DotProduct returns the sum of these same products.
        /// </summary>
        [NotNull]
        public static DoubleVector operator *([NotNull] DoubleVector vector1, [NotNull] DoubleVector vector2)
        {
            if (ReferenceEquals(vector1, null))
                throw new ArgumentNullException("vector1");
            if (ReferenceEquals(vector2, null))
                throw new ArgumentNullException("vector2");
            if (vector1.Length != vector2.Length)
                throw new ArithmeticException("Cannot add two vectors of different length.");

            var ret = new double[vector1.Length];
            for (var i = 0; i < ret.Length; i++)
            {
                ret[i] = vector1[i]*vector2[i];
            }
            return new DoubleVector(ret);

        }
        #endregion

        #region scaling

        /// <summary>
        /// Multiplies each element by value, so [1,2] * 3 gives [3,6].
        /// </summary>
        [NotNull]
        public static DoubleVector operator *([NotNull] DoubleVector vector, double value)
        {
            if (ReferenceEquals(vector, null))
                throw new ArgumentNullException("vector");
            var ret = new double[vector.Length];
            for (var i = 0; i < ret.Length; i++)
            {
                ret[i] = vector[i]*value;
            }
            return new DoubleVector(ret);

        }


        /// <summary>
        /// Scaling is commutative, so the scalar-first form delegates.
        /// </summary>
        [NotNull]
        public static DoubleVector operator *(double value, [NotNull] DoubleVector vector)
        {
            return vector*value;
        }
        #endregion
        #endregion

        #region Division Operators

        /// <summary>
        /// Element-by-element quotient vector1[i] / vector2[i], with lengths required to match.
        /// </summary>
        [NotNull]
        public static DoubleVector operator /([NotNull] DoubleVector vector1, [NotNull] DoubleVector vector2)
        {
            if (ReferenceEquals(vector1, null))
                throw new ArgumentNullException("vector1");
            if (ReferenceEquals(vector2, null))
                throw new ArgumentNullException("vector2");
            if (vector1.Length != vector2.Length)
                throw new ArithmeticException("Cannot add two vectors of different length.");

            var ret = new double[vector1.Length];
            for (var i = 0; i < ret.Length; i++)
            {
                var v2 = vector2[i];
                // Only an exact zero, including -0.0, has a magnitude below SmallEpsilon, so only
                // zero is replaced. Then 0 / 0 gives 0 instead of NaN, while 1 / 0 becomes 1 /
                // 5e-324, which overflows to positive infinity.
                ret[i] = vector1[i] / (Math.Abs(v2) < SmallEpsilon ? SmallEpsilon : v2);
            }
            return new DoubleVector(ret);

        }

        /// <summary>
        /// A zero divisor, which also matches -0.0, is replaced by SmallEpsilon. Zero elements then
        /// stay 0, and elements above about 8.9e-16 in magnitude become infinite.
        /// </summary>
        [NotNull]
        public static DoubleVector operator /([NotNull] DoubleVector vector, double value)
        {
            if (ReferenceEquals(vector, null))
                throw new ArgumentNullException("vector");
            var ret = new double[vector.Length];
            for (var i = 0; i < ret.Length; i++)
            {
                ret[i] = vector[i] / (value == 0 ? SmallEpsilon : value);
            }
            return new DoubleVector(ret);
                
        }


        /// <summary>
        /// No zero replacement here: a zero element gives an infinite result, or NaN when value is
        /// also 0.
        /// </summary>
        [NotNull]
        public static DoubleVector operator /(double value, [NotNull] DoubleVector vector)
        {
            if (ReferenceEquals(vector, null))
                throw new ArgumentNullException("vector");

            var ret = new double[vector.Length];
            for (var i = 0; i < ret.Length; i++)
            {
                ret[i] = value/vector[i];
            }
            return new DoubleVector(ret);
                
        }
        #endregion
        #endregion

        #region Overriden Methods

    	/// <summary>
    	/// Formats as [a,b,c] with no spaces. For example, elements 1.5 and 2 give [1.5,2] when the
    	/// current culture uses a period as decimal separator, since both Append and AppendFormat
    	/// use the current culture.
    	/// </summary>
    	[NotNull]
        public override string Text
        {
            get
            {
                var ret = new StringBuilder();
                for (int i = 0; i < Length; i++)
                {
                    if (i == 0)
                        ret.Append('[').Append(this[i]);
                    else ret.AppendFormat( ",{0}", this[i]);
                }
                ret.Append(']');
                return ret.ToString();
            }
        }
        /// <summary>
        /// Adds numberOfElements elements of source, starting at firstElementSource, onto this
        /// vector starting at firstElementDestination, in place. Example: this [1,1,1], source
        /// [5,6], count 2, destination 1, source start 0 gives [1,6,7]. Both start positions must
        /// lie inside their vectors even when the count is 0, and both ranges must fit.
        /// </summary>
        public override  void Accumulate(int numberOfElements, int firstElementDestination,
            int firstElementSource, Vector<double> source)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (firstElementDestination >= Length)
                throw new ArgumentOutOfRangeException("firstElementDestination");
            if (firstElementSource >= source.Length)
                throw new ArgumentOutOfRangeException("firstElementSource");
            if ((numberOfElements + firstElementDestination > Length)
                || (numberOfElements + firstElementSource > source.Length))
                throw new ArgumentOutOfRangeException("numberOfElements");

            for (int i = 0; i < numberOfElements; i++)
            {
                var d = i + firstElementDestination;
                this[d] = this[d] + (source[i + firstElementSource]);
            }
        }
        #endregion

        #region Cloning
        /// <summary>
        /// Copies element by element into a new vector, so later writes to either vector do not
        /// affect the other.
        /// </summary>
        public override Vector<double> Clone()
        {
            var ret = new DoubleVector(Length);
            for (int i = 0; i < Length; i++)
                ret[i] = this[i];
            return ret;
        } 
        #endregion
    }
}
