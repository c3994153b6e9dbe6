/*
 * A dense matrix of doubles built on Matrix<double>. It provides row access as DoubleVector
 * copies, matrix–vector products, element-wise arithmetic, bitwise AND on truncated values,
 * transposition and comparison with a tolerance. Each operator reads its operands through the base
 * class's [row, column] indexer and writes a fresh result. That result goes either into a jagged
 * array from Allocate, which the private array constructor then wraps, or into a new matrix
 * through its indexer, so the operands are not modified. Equals, == and != treat elements within
 * DiffEpsilon of each other as equal, and the hash code uses only the dimensions so that it agrees
 * with that tolerance. Row-level work such as DotProduct and vector scaling goes through the row
 * indexer and DoubleVector's own operators.
 */
using System;
using JetBrains.Annotations;

namespace CYNORIA.FenleRel
{
    public sealed class DoubleMatrix : Matrix<double>
    {
        private const double SmallEpsilon = 5e-324;
        /// <summary>
        /// Per-element tolerance for Equals, == and !=. Cells differing by at most 0.00001 count as
        /// equal, so 1.0 and 1.000005 match but 1.0 and 1.00002 do not.
        /// </summary>
        private const double DiffEpsilon = 0.00001;

        #region Computational Methods
        /// <summary>
        /// Multiplies the matrix by a column vector. Entry i of the result is the dot product of
        /// row i, copied out by the row indexer, with the vector, so the result has RowCount
        /// entries. Example: [[1,2],[3,4]] times [1,1] gives [3,7]. The vector's length must equal
        /// ColumnCount.
        /// </summary>
        public static DoubleVector DotProduct([NotNull] DoubleMatrix matrix, [NotNull] DoubleVector vector)
        {
            if (ReferenceEquals(matrix, null))
                throw new ArgumentNullException("matrix");
            // This goes through DoubleVector's overloaded ==, which is true against null only when
            // the vector itself is null.
            if (vector == null)
                throw new ArgumentNullException("vector");
            if (matrix.ColumnCount != vector.Length)
                throw new ArgumentOutOfRangeException("vector");

            var ret = new DoubleVector(matrix.RowCount);
            for (var rowIndex = 0; rowIndex < matrix.RowCount; rowIndex++)
                ret[rowIndex] = DoubleVector.DotProduct(matrix[rowIndex], vector);

            return ret;
        }
        /// <summary>
        /// Whole-row access. Reading copies the row into a new DoubleVector, so changing the
        /// returned vector leaves the matrix untouched. Writing copies each element of the given
        /// vector into that row, and the vector must be non-null and exactly ColumnCount long.
        /// </summary>
        public DoubleVector this[int index]
        {
            get
            {
                if (index < 0 || index > RowCount)
                    throw new ArgumentOutOfRangeException("index");
                
                var ret = new DoubleVector(ColumnCount);
                for (var i = 0; i < ColumnCount; i++)
                    ret[i] = this[index, i];
                return ret;
            }
            set
            {
                if (index < 0 || index > RowCount)
                    throw new ArgumentOutOfRangeException("index");
                if (value == null)
                    throw new ArgumentNullException("value");
                if (value.Length != ColumnCount)
                    throw new ArgumentException("value has an invalid length.");
                for (var i = 0; i < ColumnCount; i++)
                    this[index, i] = value[i];
            }
        }

        /// <summary>
        /// Compares both matrices cell by cell and returns the largest absolute difference together
        /// with its row and column.
        /// </summary>
        [CanBeNull]
        public static Tuple<double, int, int> MaxDifference([NotNull] DoubleMatrix lhs, [NotNull] DoubleMatrix rhs)
        {
            if (ReferenceEquals(lhs, null))
                throw new ArgumentNullException("lhs");
            if (ReferenceEquals(rhs, null))
                throw new ArgumentNullException("rhs");
            if (lhs.RowCount != rhs.RowCount || lhs.ColumnCount != rhs.ColumnCount)
                throw new ArgumentException("The dimensions of both matrices must be the same.");

            // The row and column start at [0,0] and only a strictly greater difference moves them,
            // so ties keep the first position. A
            // matrix with no rows or columns fails at the [0,0] read.
            int maxRow = 0, maxCol = 0;
            double maxValue = Math.Abs(lhs[0, 0] - rhs[0, 0]);

            for (int rowIndex = 0; rowIndex < lhs.RowCount; rowIndex++)
            {
                for (int columnIndex = 0; columnIndex < lhs.ColumnCount; columnIndex++)
                {
                    var diff = Math.Abs(lhs[rowIndex, columnIndex] - rhs[rowIndex, columnIndex]);
                    if (diff > maxValue)
                    {
                        maxValue = diff;
                        maxRow = rowIndex;
                        maxCol = columnIndex;
                    }
                }
            }

            return new Tuple<double, int, int>(maxValue, maxRow, maxCol);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Builds a new ColumnCount × RowCount matrix in which cell [r, c] of this matrix lands at
        /// [c, r]. For example, a 2×3 matrix gives a 3×2 one, with [0,2] moved to [2,0].
        /// </summary>
        public DoubleMatrix TransposedMatrix
        {
            get
            {
                // transpose
                var ret = new DoubleMatrix(ColumnCount, RowCount);

                // we could have a more efficient implementation if we would work directly with
                // the _private data, but for now we don't need this matrix to be very fast.
                for (int rowIndex = 0; rowIndex < RowCount; rowIndex++)
                    for (int columnIndex = 0; columnIndex < ColumnCount; columnIndex++)
                        ret[columnIndex, rowIndex] = this[rowIndex, columnIndex];

                return ret;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// height is the row count and width the column count, matching how the other members pass
        /// RowCount and then ColumnCount here.
        /// </summary>
        public DoubleMatrix(int height, int width)
            : base(Allocate(height, width))
        {
        }

        #endregion

        #region Comparison Members

        /// <summary>
        /// Checks the dimensions first, then every cell against the DiffEpsilon tolerance,
        /// returning false at the first cell that differs by more.
        /// </summary>
        protected bool Equals(DoubleMatrix other)
        {
            if (ReferenceEquals(other, null))
                return false;
            if (ColumnCount != other.ColumnCount)
                return false;
            if (RowCount != other.RowCount)
                return false;
            for (var rowIndex = 0; rowIndex < RowCount; rowIndex++)
                for (var colIndex = 0; colIndex < ColumnCount; colIndex++)
                    if (Math.Abs(this[rowIndex, colIndex] - other[rowIndex, colIndex]) > DiffEpsilon)
                        return false;
            return true;
        }

        /// <summary>
        /// Only another DoubleMatrix can be equal. Because the class is sealed, the GetType check
        /// rules out every other type, including any other Matrix&lt;double&gt;.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            return obj.GetType() == GetType() && Equals((DoubleMatrix) obj);
        }

        /// <summary>
        /// The hash comes from the dimensions alone, since Equals compares values within a
        /// tolerance; two matrices that compare equal therefore hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return RowCount * 31 + ColumnCount;
        }
        #endregion

        #region Implicit Conversion Operator

        private DoubleMatrix(double[][] matrix)
            : base(matrix)
        {
        }

        /// <summary>
        /// Wraps a jagged array as a matrix through the private constructor. The arithmetic
        /// operators build their results through the same constructor.
        /// </summary>
        [NotNull]
        public static implicit operator DoubleMatrix([NotNull] double[][] matrix)
        {
            return new DoubleMatrix(matrix);
        } 

        #endregion

        #region Comparison Operators

        /// <summary>
        /// Either operand being null gives false, unless both are null.
        /// </summary>
        public static bool operator ==(DoubleMatrix matrix1, DoubleMatrix matrix2)
        {
            if (ReferenceEquals(matrix1, matrix2))
                return true;
            if (ReferenceEquals(matrix1, null) || ReferenceEquals(matrix2, null))
                return false;
            if (matrix1.ColumnCount != matrix2.ColumnCount || matrix1.RowCount != matrix2.RowCount)
                return false;

            for (var rowIndex = 0; rowIndex < matrix1.RowCount; rowIndex++)
                for (var colIndex = 0; colIndex < matrix1.ColumnCount; colIndex++)
                    if (Math.Abs(matrix1[rowIndex, colIndex] - matrix2[rowIndex, colIndex]) > DiffEpsilon)
                        return false;
            return true;
        }

        /// <summary>
        /// Returns the exact negation of ==, so two null operands count as equal.
        /// </summary>
        public static bool operator !=(DoubleMatrix matrix1, DoubleMatrix matrix2)
        {
            if (ReferenceEquals(matrix1, matrix2))
                return false;
            if (ReferenceEquals(matrix1, null) || ReferenceEquals(matrix2, null))
                return true;
            if (matrix1.ColumnCount != matrix2.ColumnCount || matrix1.RowCount != matrix2.RowCount)
                return true;

            for (var rowIndex = 0; rowIndex < matrix1.RowCount; rowIndex++)
                for (var colIndex = 0; colIndex < matrix1.ColumnCount; colIndex++)
                    if (Math.Abs(matrix1[rowIndex, colIndex] - matrix2[rowIndex, colIndex]) > DiffEpsilon)
                        return true;
            return false;
        }

        #endregion

        #region And Operators

        /// <summary>
        /// Truncates each element toward zero to int, ANDs the bits and stores the int back as a
        /// double. For example, 5.7 and 3.2 become 5 &amp; 3 = 1. Both operands must have the same
        /// dimensions.
        /// </summary>
        public static DoubleMatrix operator &(DoubleMatrix matrix1, DoubleMatrix matrix2)
        {
            if (ReferenceEquals(matrix1, null))
                throw new ArgumentNullException("matrix1");
            if (ReferenceEquals(matrix2, null))
                throw new ArgumentNullException("matrix2");
            if (matrix1.RowCount != matrix2.RowCount || matrix1.ColumnCount != matrix2.ColumnCount)
                throw new ArithmeticException("Cannot add two vectors of different length.");

            var ret = new DoubleMatrix(matrix1.RowCount, matrix1.ColumnCount);
            for (var rowIndex = 0; rowIndex < matrix1.RowCount; rowIndex++)
                for (var colIndex = 0; colIndex < matrix1.ColumnCount; colIndex++)
                    ret[rowIndex, colIndex] = ((int)matrix1[rowIndex, colIndex]) & ((int)matrix2[rowIndex, colIndex]);
            return ret;
        }

        /// <summary>
        /// The scalar is truncated to int before the AND, so &amp; 3.9 behaves like &amp; 3.
        /// </summary>
        public static DoubleMatrix operator &(DoubleMatrix matrix1, double value)
        {
            return matrix1 & ((int)value);
        }

        /// <summary>
        /// Applies the same truncate-and-AND with one mask for every element. For example, 6.9
        /// &amp; 4 gives 6 &amp; 4 = 4.
        /// </summary>
        public static DoubleMatrix operator &(DoubleMatrix matrix1, int value)
        {
            if (ReferenceEquals(matrix1, null))
                throw new ArgumentNullException("matrix1");

            var ret = new DoubleMatrix(matrix1.RowCount, matrix1.ColumnCount);
            for (var rowIndex = 0; rowIndex < matrix1.RowCount; rowIndex++)
                for (var colIndex = 0; colIndex < matrix1.ColumnCount; colIndex++)
                    ret[rowIndex, colIndex] = ((int)matrix1[rowIndex, colIndex]) & value;
            return ret;
        }

        #endregion

        #region Addition Operators

        /// <summary>
        /// Adds value to every element, writing into a fresh jagged array from Allocate that the
        /// private constructor then wraps.
        /// </summary>
        public static DoubleMatrix operator +(DoubleMatrix matrix, double value)
        {
            var ret = Allocate(matrix.RowCount, matrix.ColumnCount);
            for (var rowIndex = 0; rowIndex < matrix.RowCount; rowIndex++)
                for (var colIndex = 0; colIndex < matrix.ColumnCount; colIndex++)
                    ret[rowIndex][colIndex] = matrix[rowIndex, colIndex] + value;
            return new DoubleMatrix(ret);
        }

        /// <summary>
        /// Addition is commutative, so the scalar-first form delegates.
        /// </summary>
        public static DoubleMatrix operator +(double value, DoubleMatrix matrix)
        {
            return matrix + value;
        }

        /// <summary>
        /// Element-wise sum. Shapes must match exactly or InvalidOperationException is thrown.
        /// </summary>
        public static DoubleMatrix operator +(DoubleMatrix matrix1, DoubleMatrix matrix2)
        {
            if (matrix1.ColumnCount != matrix2.ColumnCount || matrix1.RowCount != matrix2.RowCount)
                throw new InvalidOperationException("Both matrices must have the same dimensions.");

            var ret = Allocate(matrix1.RowCount, matrix1.ColumnCount);
            for (var rowIndex = 0; rowIndex < matrix1.RowCount; rowIndex++)
                for (var colIndex = 0; colIndex < matrix1.ColumnCount; colIndex++)
                    ret[rowIndex][colIndex] = matrix1[rowIndex, colIndex] + matrix2[rowIndex, colIndex];
            return new DoubleMatrix(ret);
        }

        #endregion

        #region Subtraction Operators

        /// <summary>
        /// Subtracts value from every element, so [[5]] - 2 gives [[3]].
        /// </summary>
        public static DoubleMatrix operator -(DoubleMatrix matrix, double value)
        {
            var ret = Allocate(matrix.RowCount, matrix.ColumnCount);
            for (var rowIndex = 0; rowIndex < matrix.RowCount; rowIndex++)
                for (var colIndex = 0; colIndex < matrix.ColumnCount; colIndex++)
                    ret[rowIndex][colIndex] = matrix[rowIndex, colIndex] - value;
            return new DoubleMatrix(ret);
        }

        /// <summary>
        /// Order matters, so this computes value - element itself instead of delegating: 10 - [[3]]
        /// gives [[7]].
        /// </summary>
        public static DoubleMatrix operator -(double value, DoubleMatrix matrix)
        {
            var ret = Allocate(matrix.RowCount, matrix.ColumnCount);
            for (var rowIndex = 0; rowIndex < matrix.RowCount; rowIndex++)
                for (var colIndex = 0; colIndex < matrix.ColumnCount; colIndex++)
                    ret[rowIndex][colIndex] = value - matrix[rowIndex, colIndex];
            return new DoubleMatrix(ret);
        }

        /// <summary>
        /// Element-wise difference matrix1 - matrix2. Shapes must match.
        /// </summary>
        public static DoubleMatrix operator -(DoubleMatrix matrix1, DoubleMatrix matrix2)
        {
            if (matrix1.ColumnCount != matrix2.ColumnCount || matrix1.RowCount != matrix2.RowCount)
                throw new InvalidOperationException("Both matrices must have the same dimensions.");

            var ret = Allocate(matrix1.RowCount, matrix1.ColumnCount);
            for (var rowIndex = 0; rowIndex < matrix1.RowCount; rowIndex++)
                for (var colIndex = 0; colIndex < matrix1.ColumnCount; colIndex++)
                    ret[rowIndex][colIndex] = matrix1[rowIndex, colIndex] - matrix2[rowIndex, colIndex];
            return new DoubleMatrix(ret);
        }

        #endregion

        #region Multiplication Operators

        /// <summary>
        /// Multiplies every element by value into a fresh array, so [[1,2]] * 3 gives [[3,6]].
        /// </summary>
        public static DoubleMatrix operator *(DoubleMatrix matrix, double value)
        {
            var ret = Allocate(matrix.RowCount, matrix.ColumnCount);
            for (var rowIndex = 0; rowIndex < matrix.RowCount; rowIndex++)
                for (var colIndex = 0; colIndex < matrix.ColumnCount; colIndex++)
                    ret[rowIndex][colIndex] = matrix[rowIndex, colIndex] * value;
            return new DoubleMatrix(ret);
        }

        /// <summary>
        /// Scaling is commutative, so the scalar-first form delegates.
        /// </summary>
        public static DoubleMatrix operator *(double value, DoubleMatrix matrix)
        {
            return matrix * value;
        }

        /// <summary>
        /// Scales each row element-wise through DoubleVector's * operator, so column j of the
        /// result is column j of the matrix times vector[j]. This is not a matrix product, and the
        /// shape stays RowCount × ColumnCount. Example: vector [2,3] with row [1,1] yields row
        /// [2,3].
        /// </summary>
        public static DoubleMatrix operator *(DoubleVector vector, DoubleMatrix matrix)
        {
            if (ReferenceEquals(vector, null))
                throw new ArgumentNullException("vector");
            if (ReferenceEquals(matrix, null))
                throw new ArgumentNullException("matrix");
            if (vector.Length != matrix.ColumnCount)
                throw new ArgumentOutOfRangeException("matrix");

            var ret = new DoubleMatrix(matrix.RowCount, matrix.ColumnCount);
            for (var rowIndex = 0; rowIndex < matrix.RowCount; rowIndex++)
                ret[rowIndex] = vector * matrix[rowIndex];
            return ret;
        }

        /// <summary>
        /// Element-wise row scaling does not depend on operand order, so this delegates to the
        /// vector-first form.
        /// </summary>
        public static DoubleMatrix operator *(DoubleMatrix matrix, DoubleVector vector)
        {
            return vector * matrix;
        }

        #endregion

        #region Division Operators

        /// <summary>
        /// Divides every element by value with no special case for zero, so IEEE rules apply: 1 / 0
        /// gives positive infinity and 0 / 0 gives NaN. DoubleVector's scalar division, by
        /// contrast, replaces a zero divisor.
        /// </summary>
        public static DoubleMatrix operator /(DoubleMatrix matrix, double value)
        {
            var ret = Allocate(matrix.RowCount, matrix.ColumnCount);
            for (var rowIndex = 0; rowIndex < matrix.RowCount; rowIndex++)
                for (var colIndex = 0; colIndex < matrix.ColumnCount; colIndex++)
                    ret[rowIndex][colIndex] = matrix[rowIndex, colIndex] / value;
            return new DoubleMatrix(ret);
        }

        /// <summary>
        /// Computes value / element for each cell. A zero cell yields infinity, or NaN when value
        /// is also 0, by IEEE rules.
        /// </summary>
        public static DoubleMatrix operator /(double value, DoubleMatrix matrix)
        {
            var ret = Allocate(matrix.RowCount, matrix.ColumnCount);
            for (var rowIndex = 0; rowIndex < matrix.RowCount; rowIndex++)
                for (var colIndex = 0; colIndex < matrix.ColumnCount; colIndex++)
                    ret[rowIndex][colIndex] = value / matrix[rowIndex, colIndex];
            return new DoubleMatrix(ret);
        }

        #endregion

        #region Cloning
        public override Matrix<double> Clone()
        {
            return (DoubleMatrix) Value;
        }
        #endregion
    }
}
